/*
 * Stands in for a breakable map tile that loses hp when sword-box objects or snake-boss objects
 * touch it, spawning hit stars, debris particles and a sound. Update advances the crack frame.
 * Once hp reaches zero, Update blanks the matching cell of the layer's tile map, spawns whatever
 * rewards the public flags select, and sets Destroy. A warp tile instead pulses warpSprite's alpha
 * while Game1's warpTime is positive and fades out after it runs down. The core reaches the struct
 * through the Internal_ methods: Internal_Initialize stores the collection and layer and runs
 * Initialize, Internal_UpdateWithCollisions runs Update and splits movement into
 * CollisionStepMovement, and Internal_CheckForCollisions resolves tile overlap and then has the
 * listed collections call back into Collide.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oSmashTile : IGameObject<oSmashTile>
    {
        cSprite sprite;

        cSprite warpSprite;

        int scale;
        bool handled;
        float time;
        /// <summary>
        /// Reward flags that are read when hp reaches zero. More than one may be set, and each set
        /// flag spawns its own item or bomb. warp is also read in Initialize, so it must already be
        /// set when Internal_Initialize runs.
        /// </summary>
        public bool bigFood, food, coins, diamond, bomber, warp;
        /// <summary>
        /// attackNum of the last sword box that damaged this tile. It starts at -1 so the first
        /// attack counts, and a later attack is only counted when its number differs.
        /// </summary>
        int hitNum;
        int impactNum;
        float hitTimer;
        /// <summary>
        /// Hits remaining: 4 normally and 1 for warp tiles. It drives the crack frame (4 - hp) and,
        /// at 0 or below, removal.
        /// </summary>
        int hp;
        int myStartFrame;
        public float warpTime;
        /// <summary>
        /// Alpha change per second for warpSprite. It flips between +100 and -100 so that alpha
        /// bounces between 50 and 180.
        /// </summary>
        float alphaSpeed;
        float alpha;
        float gravity;

        cGameObjectCollection<oSmashTile> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;


        void Initialize()
        {
            // Put any initialization that needs to happen when the object is created here.
            // Initializing variables to some value is NOT required, since that happens
            // automatically during creation.  It is a convenient place to load sprites, however.

            sprite = new cSprite();
            // The tile sprite's sequence comes from Game1's current smashTileSeq, so every tile
            // created while that value is set shares its look.
            sprite.Init(Game1.instance.objects16x16, 0.0f, 0.0f, Game1.instance.smashTileSeq);

            // The warp overlay frame follows smashTileSeq: 58 selects 77, 59 selects 78, and any
            // other value keeps 76.
            int s = 76;

            if (Game1.instance.smashTileSeq == 58)
            {
                s = 77;
            }

            if (Game1.instance.smashTileSeq == 59)
            {
                s = 78;
            }
            warpSprite = new cSprite();

            warpSprite.Init(Game1.instance.objects16x16, 0.0f, 0.0f, s);




            myStartFrame = 0;

            scale = 3;

            hp = 4;

            // A warp tile breaks on its first damaging hit because hp starts at 1, and its crack
            // frame is 4 - 1 = 3.
            if (warp == true)
            {
                hp = 1;
            }

            hitNum = -1;
            hitTimer = 0.01f;
            // Gravity scales with the drawing scale like every other speed here. With scale 3 it
            // is 1500.
            gravity =  (500 * scale);

            // With scale 3 the collision box spans -24..24 on both axes, a 48x48 square centred on
            // Location. It matches one 16x16 tile drawn at triple size.
            CollisionBox = new BoundingBox2D(-8 * scale, -8 * scale, 8 * scale, 8 * scale); // The BoundingBox uses cSprite location as (0,0).  To offset that, do something like this: CollisionBox = new BoundingBox2D(ref CollisionBox, new cVector2(X, Y));
        }

        void Update()
        {
            // Put game logic here.
            // At the end, don't forget to update the cSprite, if you have one.
            time = Core.TimeElapsed;
            handled = false;


            // alphaSpeed and alpha start at 0, so the first frame picks +100 and fades in. At 60
            // fps alpha rises by about 1.67 per frame and reverses at 180.
            if (warp == true)
            {
                if (alpha <= 50.0f)
                {
                    alphaSpeed = 100.0f;
                }

                if (alpha >= 180.0f)
                {
                    alphaSpeed = -100.0f;
                }

                // This check comes after the bounce checks, so once warpTime runs out it overrides
                // a +100 set by the alpha <= 50 check and the fade only goes down.
                if (Game1.instance.warpTime <= 0.0f)
                {
                    alphaSpeed = -100.0f;
                }

                alpha += alphaSpeed * time;
            }


            // A warp tile is removed only after the fade-out has brought alpha to 0 or below, not
            // the moment warpTime ends.
            if (Game1.instance.warpTime <= 0.0f && alpha <= 0.0f && warp == true)
            {
                Destroy = true;
            }
            
            if (hitTimer > 0.0f)
            {
                hitTimer -= time;
            }
 
            // This block runs on the first Update after a hit brings hp to 0 or below, including
            // the hp = 0 that a snake-boss contact sets in Collide.
            if (hp <= 0)
            {
                Destroy = true;
                // The map cell is found by dividing Location by 48 (16-pixel tiles at scale 3):
                // Location (264, 120) gives Map[5, 2]. Setting it to BLANK_TILE makes tile
                // collision, which skips blank cells, stop treating this spot as solid.
                this.Layer.TileMap.Map[(int)((this.Location.X) / 48), (int)((this.Location.Y) / 48)].TileID = cTileMap.BLANK_TILE;

                if (coins == true)
                {

                    // Seven coins burst upward with random spread: i = 4 and 5 become big coins
                    // and the other five are small. With scale 3, hspeed falls in -150..150 and
                    // vspeed in -120..-75.
                    for (int i = 0; i < 7; ++i)
                    {
                        oItem item;
                        item = new oItem();

                        item.Location = new Vector2(Location.X, Location.Y);
                        item.hspeed = Core.RandomFloat(-50.0f * scale, 50.0f * scale);
                        item.vspeed = Core.RandomFloat(-40.0f * scale, -25.0f * scale);

                        if (i == 4 || i == 5)
                        {
                            item.bigCoin = true;
                        }
                        else
                        {
                            item.smallCoin = true;
                        }
                        Core.GameObjects.AddGameObject(ref item, Layer);
                    }
                }

                if (bigFood == true)
                {
                    oItem item;
                    item = new oItem();

                    item.Location = Location;
                    item.bigMeat = true;
                    item.vspeed = (-60.0f) * scale;

                    Core.GameObjects.AddGameObject(ref item, Layer);
                }

                if (food == true)
                {
                    oItem item;
                    item = new oItem();

                    item.Location = Location;
                    item.smallMeat = true;
                    item.vspeed = (-60.0f) * scale;

                    Core.GameObjects.AddGameObject(ref item, Layer);
                }

                if (diamond == true)
                {
                    oItem item;
                    item = new oItem();

                    item.Location = Location;
                    item.diamond = true;
                    // Gravity 0 keeps the diamond where the tile was instead of letting it drop.
                    item.gravity = 0;

                    Core.GameObjects.AddGameObject(ref item, Layer);
                }

                if (warp == true)
                {
                    oItem item;
                    item = new oItem();

                    item.Location = Location;
                    item.warp = true;
                    item.gravity = 0;

                    Core.GameObjects.AddGameObject(ref item, Layer);
                }

                if (bomber == true)
                {
                    oBomb bomb;
                    bomb = new oBomb();

                    bomb.directType = true;
                    bomb.Location = Location;
                    bomb.gravity = 500 * scale;
                    bomb.vspeed = (-100.0f) * scale;
                    // The sign depends on the first object in tinyBCollection: +1 when it is left
                    // of this tile, otherwise -1. With scale 3 the bomb gets hspeed 180 or -180,
                    // and vspeed -300.
                    bomb.hspeed = (60.0f * scale) * (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < this.Location.X ? 1 : -1);
                    bomb.angleType = false;
                    bomb.directType = false;                    

                    Core.GameObjects.AddGameObject(ref bomb, Layer);
                }

                // Seven debris particles fan out at angles 210, 225, ..., 300 (210 + 15 * i), with
                // speed 90..135 at scale 3.
                for (int i = 0; i < 7; ++i)
                {
                    pParticle part;
                    part = new pParticle();

                    part.Location = new Vector2(Location.X + Core.RandomFloat(-5.0f, 5.0f), Location.Y);
                    part.sheet = Game1.instance.objects16x16;
                    part.spriteSeq = 11;
                    part.angle = 210 + 15 * i;
                    part.speed = Core.RandomFloat(30.0f, 45.0f) * scale;
                    part.alpha = 200;
                    part.alphaDecay = Core.RandomFloatRange(340.0f, 380.0f);

                    // AddGameObject returns the particle's index in particleCollection. The flips
                    // are set on the stored copy at that index because the local part is a
                    // separate struct value.
                    int index = Core.GameObjects.AddGameObject(ref part, Layer);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50);
                }
            }

            // The crack frame only updates while the tile still has hp: hp 4 shows frame 0 and hp
            // 1 shows frame 3.
            if (hp > 0)
            {
                sprite.ForceAnimationFrame(4 - hp);
            }

            // The bounding box is refreshed from the sprite after the frame change, so it matches
            // what Draw shows this frame.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        void Draw()
        {
            // Put drawing logic here.
            // At the end, don't forget to draw the cSprite, if you have one.

            warpSprite.TintColor.A = (byte)alpha;

            // The normal tile sprite is hidden for warp tiles and once hp reaches 0. A warp tile
            // shows only warpSprite.
            if (hp > 0 && warp == false)
            {
                sprite.Draw();
            }

            if (warp == true)
            {
                warpSprite.Draw();
            }
        }

        void Collide<T>(ref T GameObject, int ObjectIndex) where T : struct, IGameObject<T>
        {
            // handled is cleared at the start of every Update. While it is true, Collide returns
            // before any contact is processed.
            if (handled)
                return;

            // ObjectIndex is used to read the live sword box from swordBoxCollection rather than
            // the GameObject copy. A hit counts only when the box is hurtful and canBreak is true,
            // and its attackNum differs from the last one recorded, so one attack that overlaps
            // for several frames damages the tile once.
            if (GameObject.GetType() == typeof(oSwordBox) && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful == true && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].canBreak == true)
            {
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                // GetStarLoc receives both locations and both collision boxes and returns where
                // the hit star is placed.
                Vector2 Loc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, this.Location,
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                oHitStar star;
                star = new oHitStar();

                star.Location = Loc;

                Core.GameObjects.AddGameObject(ref star, Layer);

                Game1.SFX.Play(Game1.SFX.smashBlock);

                // The upper bound is re-rolled on every iteration, so the number of debris
                // particles changes from hit to hit.
                for (int i = 0; i <= (int)Core.RandomFloat(2, 4.35f); ++i)
                {
                    pParticle part;
                    part = new pParticle();

                    part.Location = new Vector2(Location.X, Location.Y);
                    part.sheet = Game1.instance.objects16x16;

                    // Debris frames depend on which named tile set the layer uses. With none of
                    // these four, spriteSeq stays at its default.
                    if (Layer.TileMap.TileSet == Core.TileSets["Dung_fore"])
                    {
                        part.spriteSeq = (int)Core.RandomFloat(28, 31.99f);
                    }

                    if (Layer.TileMap.TileSet == Core.TileSets["Woe_foreground"])
                    {
                        part.spriteSeq = (int)Core.RandomFloat(37, 40.99f);
                    }

                    if (Layer.TileMap.TileSet == Core.TileSets["cliff_foreground"])
                    {
                        part.spriteSeq = (int)Core.RandomFloat(28, 31.99f);
                    }

                    if (Layer.TileMap.TileSet == Core.TileSets["heroes_fore"])
                    {
                        part.spriteSeq = (int)Core.RandomFloat(67, 70.99f);
                    }

                    // The random sign flip on top of the already symmetric -60..60 range gives a
                    // horizontal speed of at most 180 either way at scale 3.
                    part.hspeed = Core.RandomFloat(-60, 60) * scale * ((Core.RandomChance(50)) ? 1 : -1);
                    part.vspeed = Core.RandomFloat(-100, -70) * scale;

                    part.gravity = 500 * scale;
                    part.alpha = 400;
                    part.alphaDecay = Core.RandomFloatRange(300, 400);

                    int index = Core.GameObjects.AddGameObject(ref part, Layer);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50);
                }

                // sDamage from the sword box comes off hp. Breaking and reward spawning wait for
                // the next Update.
                hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                // The flag is set on the stored sword box, not on the GameObject copy, so the
                // owning collection sees that the hit landed.
                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
            }


            // A snake boss or its dummy smashes the tile outright. There is no attack-number
            // check, so this runs on every contact until the tile is destroyed.
            if (GameObject.GetType() == typeof(oSnakeBoss) || GameObject.GetType() == typeof(oSnakeBossDummy))
            {
                Game1.SFX.Play(Game1.SFX.smashBlock);
                // This repeats the sword-hit debris but covers only three tile sets. The heroes
                // set is not checked, so its particles keep spriteSeq 0.
                for (int i = 0; i <= Core.RandomFloat(2, 4.35f); ++i)
                {
                    pParticle part;
                    part = new pParticle();

                    part.Location = new Vector2(Location.X, Location.Y);
                    part.sheet = Game1.instance.objects16x16;

                    if (Layer.TileMap.TileSet == Core.TileSets["Dung_fore"])
                    {
                        part.spriteSeq = (int)Core.RandomFloat(28, 31.99f);
                    }

                    if (Layer.TileMap.TileSet == Core.TileSets["Woe_foreground"])
                    {
                        part.spriteSeq = (int)Core.RandomFloat(37, 40.99f);
                    }

                    if (Layer.TileMap.TileSet == Core.TileSets["cliff_foreground"])
                    {
                        part.spriteSeq = (int)Core.RandomFloat(28, 31.99f);
                    }

                    part.hspeed = Core.RandomFloat(-60, 60) * scale * ((Core.RandomChance(50)) ? 1 : -1);
                    part.vspeed = Core.RandomFloat(-100, -70) * scale;

                    part.gravity = 500 * scale;
                    part.alpha = 400;
                    part.alphaDecay = Core.RandomFloatRange(300, 400);

                    int index = Core.GameObjects.AddGameObject(ref part, Layer);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50);
                }
                // hp = 0 hands removal and reward spawning to the next Update.
                hp = 0;
            }
        }


        // FUNCTIONS CALLED BY THE INTERNAL CORE
        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }
        public bool Internal_GetDestroy() { return Destroy; }
        public bool Internal_GetTeleport() { return Teleport; }
        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }
        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }
        public void Internal_Initialize(cGameObjectCollection<oSmashTile> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            // -1 marks that no previous index has been stored yet.
            PrevObjectIndex = -1;
            // Teleport = true makes the first Internal_UpdateWithCollisions treat the spawn
            // position as a jump. OldLocation is resynced there, so no collision step movement
            // comes from the move to the spawn point.
            Teleport = true;
            Initialize();
            // OldLocation is taken after Initialize so that it starts at the position the tile was
            // created with.
            OldLocation = Location;
        }
        public void Internal_Kill() { }
        public void Internal_PrepareForCollision()
        {
            // Collision resolution rewinds to last frame's position and then re-applies the
            // frame's movement through Internal_DoCollisionStepMovement.
            Location = OldLocation;
        }
        public void Internal_DoCollisionStepMovement()
        {
            // Each call advances by one share of this frame's movement, as computed in
            // Internal_UpdateWithCollisions.
            Location += CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // The collision box is moved to world space at the current Location before it is
            // compared with tile coordinates.
            BoundingBox2D TempCollisionBox = new BoundingBox2D(ref CollisionBox, ref Location);

            // Tile checks run only when the collection enables them, the layer has a tile map, and
            // the tile moved this frame. A stationary smash tile skips this block.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;
                bool DoneChecking = false;
                while (DoneChecking == false)
                {
                    // The box edges are turned into tile columns and rows, then clamped into the
                    // map so that indexing stays in range.
                    int LeftTile = (int)(TempCollisionBox.X1 / (float)TileWidth);
                    int TopTile = (int)(TempCollisionBox.Y1 / (float)TileHeight);
                    int RightTile = (int)(TempCollisionBox.X2 / (float)TileWidth);
                    int BottomTile = (int)(TempCollisionBox.Y2 / (float)TileHeight);
                    if (LeftTile < 0) LeftTile = 0;
                    if (TopTile < 0) TopTile = 0;
                    if (RightTile >= TileMap.Width) RightTile = TileMap.Width - 1;
                    if (BottomTile >= TileMap.Height) BottomTile = TileMap.Height - 1;

                    // One column plus one row is the most the leading-edge scan can add.
                    // TilesToCheck is a shared buffer in Core that only grows.
                    int NumToCheck = ((BottomTile - TopTile + 1) + (RightTile - LeftTile + 1));
                    if (Core.TilesToCheck.Length < NumToCheck)
                        Core.TilesToCheck = new Point[NumToCheck];
                    int TilesToCheckCount = 0;

                    // Foreground Tiles
                    if (CollisionStepMovement.X > 0)
                    {
                        // When moving right, only the rightmost column the box touches can hold a
                        // new wall, so only that column is queued.
                        for (int y = TopTile; y <= BottomTile; y++)
                            Core.TilesToCheck[TilesToCheckCount++] = new Point(RightTile, y);
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int y = TopTile; y <= BottomTile; y++)
                            Core.TilesToCheck[TilesToCheckCount++] = new Point(LeftTile, y);
                    }
                    if (CollisionStepMovement.Y > 0)
                    {
                        /* Prevents infinite loop.  Guaranteed to be slower in the normal cases where
                         * a crater doesn't occur... */
                        int StartTile = (CollisionStepMovement.X >= 0 ? LeftTile : LeftTile + 1);
                        int EndTile = (CollisionStepMovement.X <= 0 ? RightTile : RightTile - 1);

                        for (int x = StartTile; x <= EndTile; x++)
                            Core.TilesToCheck[TilesToCheckCount++] = new Point(x, BottomTile);
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        /* Prevents infinite loop.  Guaranteed to be slower in the normal cases where
                         * a crater doesn't occur... */
                        int StartTile = (CollisionStepMovement.X >= 0 ? LeftTile : LeftTile + 1);
                        int EndTile = (CollisionStepMovement.X <= 0 ? RightTile : RightTile - 1);

                        for (int x = StartTile; x <= EndTile; x++)
                            Core.TilesToCheck[TilesToCheckCount++] = new Point(x, TopTile);
                    }

                    // The scan stops at the first blocking tile. After that tile is resolved,
                    // DoneChecking is false again and the loop restarts with the moved box.
                    DoneChecking = true;
                    for (int i = 0; i < TilesToCheckCount && DoneChecking == true; i++)
                    {
                        int x = Core.TilesToCheck[i].X;
                        int y = Core.TilesToCheck[i].Y;
                        if (TileMap.Map[x, y].TileID != cTileMap.BLANK_TILE)
                        {
                            // Solidity comes from the tile set's entry for the cell's TileID.
                            eTileSolidity Solidity = TileSet.TileList[TileMap.Map[x, y].TileID].Solidity;
                            if (Solidity == eTileSolidity.Solid)
                            {
                                /* Collision on both axis might actually be more than one Tile away from
                                 * the object, so it's not appropriate to simply step there  */

                                float XMoveToStep;
                                // Each MoveToStep is the signed distance that pushes the box edge
                                // back to the tile face it crossed on that axis.
                                if (CollisionStepMovement.X > 0)
                                    XMoveToStep = -(TempCollisionBox.X2 - x * TileWidth);
                                else
                                    XMoveToStep = ((x + 1) * TileWidth) - TempCollisionBox.X1;

                                float YMoveToStep;
                                if (CollisionStepMovement.Y > 0)
                                    YMoveToStep = -(TempCollisionBox.Y2 - y * TileHeight);
                                else
                                    YMoveToStep = ((y + 1) * TileHeight) - TempCollisionBox.Y1;

                                /* Make sure, Timestep doesn't suddenly become negative or crazy as we FIX this */
                                float XStepAfter = (CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(XMoveToStep / CollisionStepMovement.X));
                                float YStepAfter = (CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(YMoveToStep / CollisionStepMovement.Y));

                                /* Prevent false collisions from walls */
                                if (CollisionStepMovement.X != 0)
                                {
                                    // A solid tile above the hit tile while falling means the hit
                                    // is on the side of a wall column, not on a floor. Y
                                    // resolution is ruled out so the box slides along the wall
                                    // instead of catching on it. The next block applies the same
                                    // rule for horizontal neighbours.
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if ((y - 1) >= 0 && TileMap.Map[x, y - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity AboveSolidity = TileSet.TileList[TileMap.Map[x, y - 1].TileID].Solidity;
                                            if (AboveSolidity == eTileSolidity.Solid) YStepAfter = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if ((y + 1) < TileMap.Height && TileMap.Map[x, y + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity BelowSolidity = TileSet.TileList[TileMap.Map[x, y + 1].TileID].Solidity;
                                            if (BelowSolidity == eTileSolidity.Solid) YStepAfter = float.MaxValue;
                                        }
                                    }
                                }
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if ((x - 1) >= 0 && TileMap.Map[x - 1, y].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity LeftSolidity = TileSet.TileList[TileMap.Map[x - 1, y].TileID].Solidity;
                                            if (LeftSolidity == eTileSolidity.Solid) XStepAfter = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if ((x + 1) < TileMap.Width && TileMap.Map[x + 1, y].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity RightSolidity = TileSet.TileList[TileMap.Map[x + 1, y].TileID].Solidity;
                                            if (RightSolidity == eTileSolidity.Solid) XStepAfter = float.MaxValue;
                                        }
                                    }
                                }


                                // Only the axis with the smaller StepAfter is pushed back, plus
                                // CollisionResponseBias, which leaves the box just outside the
                                // tile face.
                                if (XStepAfter < YStepAfter)
                                    Location.X += XMoveToStep + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                else
                                    Location.Y += YMoveToStep + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                DoneChecking = false;
                                break;
                            }

                            else if (Solidity == eTileSolidity.OneWayTop)
                            {
                                // One-way tiles block only movement downward onto them. Rising or
                                // sideways movement passes through.
                                if (CollisionStepMovement.Y <= 0)
                                    continue;
                                // greater than or equal causes staircasing
                                if (y != BottomTile || TempCollisionBox.Y2 - CollisionStepMovement.Y > (y * TileHeight))
                                    continue;
                                // XValue back-projects Location.X to the moment the box bottom
                                // reached the tile top. The landing only counts when the box
                                // overlapped the tile's columns at that moment.
                                float XValue = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (TempCollisionBox.Y2 - y * TileHeight);
                                if (XValue + CollisionBox.X1 < (x + 1) * TileWidth && XValue + CollisionBox.X2 > x * TileWidth)
                                {
                                    // The box is snapped so its bottom rests CollisionResponseBias
                                    // above the tile top.
                                    Location.Y = y * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                    DoneChecking = false;
                                    break; //Stop checking collisions for this step, since I found the answer (weird with while set to false)
                                }
                            }
                        }
                    }
                    // This runs after every pass, including a break out of the for loop, so the
                    // next pass checks the corrected position.
                    TempCollisionBox.Set(ref CollisionBox, ref Location); /* Check Tile Collision Again with new location */
                }
            }

            // Each type listed in CollideWithObjectTypes tests its objects on this layer against
            // this tile. Any contacts come back through Internal_Collide.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type GameObjectType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[GameObjectType].CollisionCheckOnLayer<oSmashTile>(ref this, ObjectIndex, LayerIndex);
                    /* No collision response required, since this type does not ForcePalCollisionOnThisObject - this saves us from calling virtual functions */
                }
            }
        }
        public void Internal_Update() { Update(); }
        public void Internal_LateUpdate() { }
        public void Internal_UpdateWithCollisions()
        {
            // OldLocation stores the position before Update, so CollisionStepMovement covers only
            // this frame's change.
            OldLocation = Location;
            Update();

            // A teleport discards the frame's movement by syncing OldLocation, so collision does
            // not sweep the path between the two positions.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            // The frame's movement is split evenly. For example, 12 px with four steps gives 3 px
            // per step, and no movement gives zero.
            CollisionStepMovement = (Location != OldLocation ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero);
        }
        public void Internal_Draw()
        {
            // The display's local origin is set to Location first, so Draw's sprite calls are
            // placed at the tile.
            Display.LocalLocation = Location;
            Draw();
        }
        public void Internal_Collide<T>(ref T GameObject, int ObjectIndex) where T : struct, IGameObject<T>
        {
            Collide(ref GameObject, ObjectIndex);
        }
    }
}
