/*
 * Models a breakable block that hangs until a hurtful pillar impact strikes it, then falls under
 * gravity and breaks on a solid floor row, on its impact object reporting a hit, or on striking
 * the player, a ridden cat or a ridden bee. Initialize spawns a companion oEnemyImpact, and every
 * Update writes the block's position into that object's target and marks it hurtful while falling.
 * Breaking starts a short count of updates that spawns debris on its first update and destroys
 * both objects on a later one. Internal_UpdateWithCollisions records the frame's start position
 * and splits the move into Core.NumberOfCollisionSteps equal parts. Internal_PrepareForCollision
 * rewinds to that start and Internal_DoCollisionStepMovement replays one part, so
 * Internal_CheckForCollisions can resolve tiles and dispatch object contacts step by step.
 */
using Microsoft.Xna.Framework;
using Quail2D;
using System;

namespace TinyBarbarianDX
{
    public struct oDropBlock : IGameObject<oDropBlock>
    {
        /// <summary>
        /// Layer the block lives on, assigned in Internal_Initialize before Initialize runs; it
        /// supplies the tile map for the floor test, the pillar scan and the debris sprite choice.
        /// </summary>
        public cLayer Layer;

        /// <summary>
        /// Multiplier of 3 applied to every size, speed and tile step, so a 16-unit sprite tile
        /// becomes 48 units in the world.
        /// </summary>
        private int scale;

        /// <summary>
        /// Cleared at the start of every Update; Collide returns at once while it is true.
        /// </summary>
        private bool handled;

        /// <summary>
        /// Elapsed time copied from Core.TimeElapsed at the start of each Update and used both to
        /// add gravity to vspeed and to advance Location.Y.
        /// </summary>
        float time;

        private cSprite sprite;

        private int hitNum;

        private int impactNum;

        private float hitTimer;

        /// <summary>
        /// Knockback handed to GetHit on the player, cat or bee; with scale 3 it is (300, -300),
        /// the same value given to the impact object.
        /// </summary>
        private Vector2 power;

        /// <summary>
        /// Starts at 4 and is only read by the bee case in Collide, which requires it to be above
        /// zero.
        /// </summary>
        private int hp;

        /// <summary>
        /// Added to vspeed, scaled by elapsed time, on each falling update; 500 * 3 = 1500.
        /// </summary>
        private float gravity;

        /// <summary>
        /// Starts at zero and only ever grows, so the launch sound in Update plays on the first
        /// falling update alone.
        /// </summary>
        private float vspeed;

        /// <summary>
        /// Upper limit for vspeed, 400 * 3 = 1200, applied before the position is advanced.
        /// </summary>
        private float maxFall;

        /// <summary>
        /// Set by a hurtful pillar impact in Collide or when the block breaks; while true and not
        /// broken the block falls and its attack objects are hurtful.
        /// </summary>
        private bool hit;

        /// <summary>
        /// Once true the block stops gaining speed, is no longer drawn, ignores further breaking
        /// triggers and counts breakFrame up each update.
        /// </summary>
        private bool breakApart;

        /// <summary>
        /// Counts updates since breaking: debris spawns when it first reaches 1, and Destroy is set
        /// when it reads 3 at the check, which is the fourth update after the break.
        /// </summary>
        private int breakFrame;

        /// <summary>
        /// Index into attackCollection, with -1 meaning none; every use is guarded by a check for
        /// zero or more.
        /// </summary>
        private int myAttack;

        /// <summary>
        /// Index of the companion oEnemyImpact returned by AddGameObject, used to reach that object
        /// inside enemyImpactCollection.
        /// </summary>
        private int myImpact;

        /// <summary>
        /// Latch so the pillar scan in Update runs once per block.
        /// </summary>
        private bool generatePillar;

        private cGameObjectCollection<oDropBlock> ParentCollection;

        /// <summary>
        /// Starts at -1 and is stored and returned only through the interface accessors.
        /// </summary>
        private int PrevObjectIndex;
        /// <summary>
        /// One collision step's share of this frame's movement, or zero when the block did not
        /// move.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public Vector2 Location;
        public BoundingBox2D BoundingBox, CollisionBox;
        /// <summary>
        /// Position at the start of the current frame; Internal_PrepareForCollision rewinds to it,
        /// and tile checks are skipped when Location still equals it.
        /// </summary>
        private Vector2 OldLocation;
        /// <summary>
        /// Teleport starts true so the first collision update treats the spawn position as a jump,
        /// with no sweep from the default zero position.
        /// </summary>
        public bool Destroy, Teleport;

        /// <summary>
        /// Sets scale before gravity, maxFall and CollisionBox because all three are multiplied by
        /// it. The box spans -48 to 48 on both axes around Location. The impact object starts at
        /// the block's Location, so Location must already hold the spawn point. Its box, power, id
        /// and damage are written through enemyImpactCollection at the returned index rather than
        /// on the local enemyImpact.
        /// </summary>
        void Initialize()
        {
            sprite = new cSprite();
            sprite.Init(Game1.instance.objects32x32, 0, 0, 0);
            scale = 3;
            hp = 4;
            hitNum = -1;
            myAttack = -1;
            hitTimer = 0.01f;
            gravity = 500 * scale;
            maxFall = 400 * scale;
            CollisionBox = new BoundingBox2D(-16 * scale, -16 * scale, 16 * scale, 16 * scale);
            oEnemyImpact enemyImpact = new oEnemyImpact();
            enemyImpact.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject(ref enemyImpact, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = new Vector2(100 * scale, -100 * scale);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].sDamage = 5;
            power = new Vector2(100 * scale, -100 * scale);
        }

        /// <summary>
        /// Runs each frame in a fixed order: pillar scan, gravity while falling, break detection,
        /// the break countdown and debris, the speed cap, movement, and then syncing the impact and
        /// attack objects to the new Location.
        /// </summary>
        void Update()
        {
            time = Core.TimeElapsed;
            handled = false;
            // On level Pal_Z, once the block is within 1300 units right of the camera's X, scans
            // its own tile column. For example, X = 1000 gives column 1000 / 48 = 20. Each row
            // holding tile 204 spawns an oSmashPillar centred in that cell, so its X is 20 * 48 +
            // 24 = 984.
            if (Game1.instance.currentLevelName == "Pal_Z" && !generatePillar && Location.X <= Game1.instance.mainCamera.CameraPosition.X + 1300)
            {
                generatePillar = true;
                int tileColumn = (int)(Location.X / (16 * scale));
                for (int h = 0; h < Layer.TileMap.Height; h++)
                {
                    if (Layer.TileMap.Map[tileColumn, h].TileID == 204)
                    {
                        oSmashPillar smashPillar = new oSmashPillar();
                        smashPillar.Location = new Vector2(tileColumn * 16 * scale + 8 * scale, h * 16 * scale + 8 * scale);
                        Core.GameObjects.AddGameObject(ref smashPillar, Layer);
                    }
                }
            }

            // While falling, the impact object, and the attack object when present, stay hurtful
            // so contacts during the fall deal damage.
            if (hit && !breakApart)
            {
                if (vspeed == 0)
                {
                    Game1.SFX.Play(Game1.SFX.fanaticLaunch);
                }
                vspeed += gravity * time;
                if (myAttack >= 0) { Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = true; }
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;

            }
            // The floor test looks at the row the bottom edge will reach after this update's
            // movement, across the box's full width. It also runs before the block is hit, when
            // vspeed is zero and it tests the row at the current bottom edge. A hit reported by
            // the impact object also breaks the block, and that flag is cleared here so it is not
            // read again.
            if (((Layer.IsTileRowSolidAtAll(Location.Y + CollisionBox.Y2 + vspeed * time, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2)) && !breakApart) || (Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hitSomething && !breakApart))
            {
                breakApart = true;
                hit = true;
                if (Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hitSomething)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hitSomething = false;
                }
            }

            // The Destroy check comes before the increment, so the block and its impact object
            // survive two more updates after the debris update.
            if (breakApart)
            {
                if (breakFrame == 3)
                {
                    Destroy = true;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
                }
                breakFrame++;

                if (breakFrame == 1)
                {
                    Game1.SFX.Play(Game1.SFX.dropBlockBreak);
                    // Debris sprite range follows the layer's tile set; for any other tile set,
                    // spriteSeq keeps its default. Horizontal speed is a random magnitude times a
                    // random sign, and each piece flips at random.
                    for (int i = 0; i <= (int)Core.RandomFloat(10, 10); i++)
                    {
                        pParticle particle = new pParticle();
                        particle.Location = new Vector2(Location.X + Core.RandomFloat(CollisionBox.X1, CollisionBox.X2), Location.Y + Core.RandomFloat(CollisionBox.Y1, CollisionBox.Y2));
                        particle.sheet = Game1.instance.objects16x16;
                        if (Layer.TileMap.TileSet == Core.TileSets["Dung_fore"])
                        {
                            particle.spriteSeq = (int)Core.RandomFloat(28, 31.99f);
                        }
                        if (Layer.TileMap.TileSet == Core.TileSets["Woe_foreground"])
                        {
                            particle.spriteSeq = (int)Core.RandomFloat(37, 40.99f);
                        }
                        particle.hspeed = Core.RandomFloat(-60, 60) * scale * ((Core.RandomChance(50) ? 1 : -1));
                        particle.vspeed = Core.RandomFloat(-100, -70) * scale;
                        particle.gravity = 500 * scale;
                        particle.alpha = 400;
                        particle.alphaDecay = Core.RandomFloatRange(300, 400);
                        int bParticle = Core.GameObjects.AddGameObject(ref particle, Layer);
                        Game1.instance.particleCollection.GameObjectsList[bParticle].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[bParticle].sprite.VertFlip = Core.RandomChance(50);
                    }
                    // Seven pieces fan out at angles 210, 225 and onward to 300, in steps of 15,
                    // from just around the block's centre.
                    for (int i = 0; i < 7; i++)
                    {
                        pParticle particle = new pParticle();
                        particle.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5), Location.Y);
                        particle.sheet = Game1.instance.objects16x16;
                        particle.spriteSeq = 11;
                        particle.angle = (210 + 15 * i);
                        particle.speed = Core.RandomFloat(30, 45) * scale;
                        particle.alpha = 200;
                        particle.alphaDecay = Core.RandomFloatRange(340, 380);
                        int bParticle = Core.GameObjects.AddGameObject(ref particle, Layer);
                        Game1.instance.particleCollection.GameObjectsList[bParticle].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[bParticle].sprite.VertFlip = Core.RandomChance(50);
                    }
                }
            }
            // Clamping before the move keeps each update's drop at or below maxFall times the
            // elapsed time.
            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }
            Location.Y += vspeed * time;
            // Keeps the impact object's target, and the attack object's master location when
            // present, equal to the block's updated position.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
            if (myAttack >= 0) { Game1.instance.attackCollection.GameObjectsList[myAttack].masterLoc = Location; }
            sprite.Update();
            sprite.SetBoundingBox(ref BoundingBox);

        }

        /// <summary>
        /// Once the block breaks its sprite is hidden while the countdown finishes; the box
        /// computed after that is offset by Display.LocalLocation, which Internal_Draw sets to
        /// Location.
        /// </summary>
        void Draw()
        {
            if (!breakApart)
            {
                sprite.Draw();
            }
            BoundingBox2D location = CollisionBox + Display.LocalLocation.Value;
        }


        /// <summary>
        /// Picks a reaction from the other object's runtime type and reads that object from its
        /// collection at ObjectIndex. A hurtful pillar impact only starts the fall, once, with a
        /// burst of debris. The player, a ridden cat and a ridden bee each take knockback, get a
        /// hit star at the contact point and break the block, under different conditions.
        /// </summary>
        private void Collide<u>(ref u GameObject, int ObjectIndex) where u : struct, IGameObject<u>
        {
            if (handled)
            {
                return;
            }
            // Only the first hurtful pillar contact counts, because hit stays true after it; the
            // fall itself begins in the next Update.
            if (GameObject.GetType() == typeof(oPillarImpact) && Game1.instance.pillarImpactCollection.GameObjectsList[ObjectIndex].hurtful)
            {
                if (!hit)
                {
                    for (int i = 0; i <= (int)Core.RandomFloat(5, 5); i++)
                    {
                        pParticle particle = new pParticle();
                        particle.Location = this.Location;
                        particle.sheet = Game1.instance.objects16x16;
                        if (Layer.TileMap.TileSet == Core.TileSets["Dung_fore"])
                        {
                            particle.spriteSeq = (int)Core.RandomFloat(28, 31.99f);
                        }
                        if (Layer.TileMap.TileSet == Core.TileSets["Woe_foreground"])
                        {
                            particle.spriteSeq = (int)Core.RandomFloat(37, 40.99f);
                        }
                        particle.hspeed = Core.RandomFloat(-60, 60) * scale * ((Core.RandomChance(50) ? 1 : -1));
                        particle.vspeed = Core.RandomFloat(-100, -70) * scale;
                        particle.gravity = 500 * scale;
                        particle.alpha = 400;
                        particle.alphaDecay = Core.RandomFloatRange(300, 400);
                        int bParticle = Core.GameObjects.AddGameObject(ref particle, Layer);
                        Game1.instance.particleCollection.GameObjectsList[bParticle].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[bParticle].sprite.VertFlip = Core.RandomChance(50);

                    }
                    for (int i = 0; i < 7; i++)
                    {
                        pParticle particle = new pParticle();
                        particle.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5), Location.Y);
                        particle.sheet = Game1.instance.objects16x16;
                        particle.spriteSeq = 11;
                        particle.angle = (210 + 15 * i);
                        particle.speed = Core.RandomFloat(30, 45) * scale;
                        particle.alpha = 200;
                        particle.alphaDecay = Core.RandomFloatRange(340, 380);
                        int bParticle = Core.GameObjects.AddGameObject(ref particle, Layer);
                        Game1.instance.particleCollection.GameObjectsList[bParticle].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[bParticle].sprite.VertFlip = Core.RandomChance(50);
                    }
                    hit = true;
                }
            }
            // The player is only struck by a block that is falling and not yet broken, and not
            // while the player is invincible, already hit, dead or riding.
            if (GameObject.GetType() == typeof(oTinyB))
            {
                if (hit && !breakApart && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    Vector2 star = Game1.instance.GetStarLoc(Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                    oHitStar hitStar = new oHitStar();
                    hitStar.Location = star;
                    Core.GameObjects.AddGameObject(ref hitStar, Layer);
                    breakApart = true;
                }
            }
            // A cat is only struck while it is being ridden, by a falling block that has not
            // broken.
            if (GameObject.GetType() == typeof(oCat))
            {
                if (Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride && hit && !breakApart)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    Vector2 star = Game1.instance.GetStarLoc(Game1.instance.catCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.catCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                    oHitStar hitStar = new oHitStar();
                    hitStar.Location = star;
                    Core.GameObjects.AddGameObject(ref hitStar, Layer);
                    breakApart = true;
                }
            }
            // A ridden bee is struck while the block still hangs, before hit is set, and breaks it
            // without a fall.
            if (GameObject.GetType() == typeof(oBee))
            {
                if (!hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    Vector2 star = Game1.instance.GetStarLoc(Game1.instance.beeCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.beeCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                    oHitStar hitStar = new oHitStar();
                    hitStar.Location = star;
                    Core.GameObjects.AddGameObject(ref hitStar, Layer);
                    breakApart = true;
                }
            }
        }
        #region internal methods
        int IGameObject<oDropBlock>.Internal_GetPrevObjectIndex()
        {
            return this.PrevObjectIndex;
        }

        void IGameObject<oDropBlock>.Internal_SetPrevObjectIndex(
            int PrevObjectIndex)
        {
            this.PrevObjectIndex = PrevObjectIndex;
        }

        bool IGameObject<oDropBlock>.Internal_GetDestroy()
        {
            return this.Destroy;
        }

        bool IGameObject<oDropBlock>.Internal_GetTeleport()
        {
            return this.Teleport;
        }

        void IGameObject<oDropBlock>.Internal_GetLocation(out Vector2 Location)
        {
            Location = this.Location;
        }

        void IGameObject<oDropBlock>.Internal_GetBoundingBox(
            out BoundingBox2D BoundingBox)
        {
            BoundingBox = this.BoundingBox;
        }

        void IGameObject<oDropBlock>.Internal_GetCollisionBox(
            out BoundingBox2D CollisionBox)
        {
            CollisionBox = this.CollisionBox;
        }

        cGameObjectCollectionBase IGameObject<oDropBlock>.Internal_GetParentCollection()
        {
            return this.ParentCollection;
        }

        /// <summary>
        /// ParentCollection and Layer are assigned first because Initialize adds the impact object
        /// to Layer. OldLocation is copied afterwards so it holds the spawn position.
        /// </summary>
        void IGameObject<oDropBlock>.Internal_Initialize(
            cGameObjectCollection<oDropBlock> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            this.PrevObjectIndex = -1;
            this.Teleport = true;
            this.Initialize();
            this.OldLocation = this.Location;
        }

        void IGameObject<oDropBlock>.Internal_Kill()
        {
        }

        /// <summary>
        /// Rewinds to the frame's starting position so the stepped movement can be replayed from
        /// there.
        /// </summary>
        void IGameObject<oDropBlock>.Internal_PrepareForCollision()
        {
            this.Location = this.OldLocation;
        }

        /// <summary>
        /// Advances by one collision step; after Core.NumberOfCollisionSteps calls from OldLocation
        /// the block is back at the position Update produced.
        /// </summary>
        void IGameObject<oDropBlock>.Internal_DoCollisionStepMovement()
        {
            this.Location += this.CollisionStepMovement;
        }

        /// <summary>
        /// Tile resolution only runs when the collection collides with tiles, the layer has a map
        /// and the block has moved this frame. Each pass collects the tiles on the leading edges of
        /// the box and pushes the box out of the first solid tile it finds. The pass then repeats
        /// with the moved box until one pass finds nothing. Object collisions are dispatched
        /// afterwards.
        /// </summary>
        void IGameObject<oDropBlock>.Internal_CheckForCollisions(int ObjectIndex,
            int LayerIndex)
        {
            BoundingBox2D CollisionBoxWorldLocation = new BoundingBox2D(ref this.CollisionBox,
                ref this.Location);
            if (ParentCollection.CollideWithTileMap == true && Layer.TileMap != null &&
                this.Location != this.OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth, TileHeight = TileSet.TileHeight;
                bool enoughCollisions = false;
                while (enoughCollisions == false)
                {
                    // Integer division turns world edges into tile indices, for example X1 = 100
                    // and X2 = 196 with 48-wide tiles cover columns 2 through 4. The range is
                    // clamped into the map before indexing.
                    int CollisionWestTile = (int)CollisionBoxWorldLocation.X1 / TileWidth,
                        CollisionNorthTile = (int)CollisionBoxWorldLocation.Y1 / TileHeight,
                        CollisionEastTile = (int)CollisionBoxWorldLocation.X2 / TileWidth,
                        CollisionSouthTile = (int)CollisionBoxWorldLocation.Y2 / TileHeight;
                    if (CollisionWestTile < 0) { CollisionWestTile = 0; }
                    if (CollisionNorthTile < 0) { CollisionNorthTile = 0; }
                    if (CollisionEastTile >= TileMap.Width)
                    { CollisionEastTile = TileMap.Width - 1; }
                    if (CollisionSouthTile >= TileMap.Height)
                    { CollisionSouthTile = TileMap.Height - 1; }
                    // Room for one full column plus one full row; the shared Core.TilesToCheck
                    // buffer only grows when a pass needs more.
                    int NumTilesToCheck = (CollisionSouthTile - CollisionNorthTile + 1) +
                        (CollisionEastTile - CollisionWestTile + 1);
                    if (Core.TilesToCheck.Length < NumTilesToCheck)
                    {
                        Core.TilesToCheck = new Microsoft.Xna.Framework.Point[NumTilesToCheck];
                    }
                    int i = 0;
                    // Adds the column on the side the step moves toward: the east column when
                    // moving right, the west column when moving left, or none when horizontal
                    // movement is zero.
                    if (CollisionStepMovement.X > 0.0f)
                    {
                        for (int ty = CollisionNorthTile; ty <= CollisionSouthTile; ty++)
                        {
                            Core.TilesToCheck[i++] =
                                new Microsoft.Xna.Framework.Point(CollisionEastTile, ty);
                        }
                    }
                    else if (CollisionStepMovement.X < 0.0f)
                    {
                        for (int ty = CollisionNorthTile; ty <= CollisionSouthTile; ty++)
                        {
                            Core.TilesToCheck[i++] =
                                new Microsoft.Xna.Framework.Point(CollisionWestTile, ty);
                        }
                    }
                    if (CollisionStepMovement.Y > 0.0f)
                    {
                        // When a column was added, its corner tile is already in the list, so the
                        // row skips that end. Moving right and down gives columns West to East -
                        // 1; moving left gives West + 1 to East.
                        for (int tx = (CollisionStepMovement.X >= 0.0f) ?
                            CollisionWestTile : CollisionWestTile + 1;
                            tx <= ((CollisionStepMovement.X <= 0.0f) ?
                            CollisionEastTile : CollisionEastTile - 1);
                            tx++)
                        {
                            Core.TilesToCheck[i++] =
                                new Microsoft.Xna.Framework.Point(tx, CollisionSouthTile);
                        }
                    }
                    else if (CollisionStepMovement.Y < 0.0f)
                    {
                        for (int tx = (CollisionStepMovement.X >= 0.0f) ?
                            CollisionWestTile : CollisionWestTile + 1;
                            tx <= ((CollisionStepMovement.X <= 0.0f) ?
                            CollisionEastTile : CollisionEastTile - 1);
                            tx++)
                        {
                            Core.TilesToCheck[i++] =
                                new Microsoft.Xna.Framework.Point(tx, CollisionNorthTile);
                        }
                    }
                    enoughCollisions = true;
                    // Only the first solid or landable tile in a pass is resolved; the break ends
                    // the pass, and the outer loop rebuilds the list from the moved box.
                    for (int which = 0; which < i && enoughCollisions != false; which++)
                    {
                        int tx = Core.TilesToCheck[which].X, ty = Core.TilesToCheck[which].Y;
                        if (TileMap.Map[tx, ty].TileID != cTileMap.BLANK_TILE)
                        {
                            eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[tx, ty].TileID].Solidity;
                            if (TileSolidity == eTileSolidity.Solid)
                            {
                                // Overlaps are the signed distances that move the box back out of
                                // the tile, negative when the step moves in the positive
                                // direction.
                                float xOverlap;
                                if (CollisionStepMovement.X > 0.0f)
                                {
                                    xOverlap = -(CollisionBoxWorldLocation.X2 - tx * TileWidth);
                                }
                                else
                                {
                                    xOverlap = (tx + 1) * TileWidth - CollisionBoxWorldLocation.X1;
                                }
                                float yOverlap;
                                if (CollisionStepMovement.Y > 0.0f)
                                {
                                    yOverlap = -(CollisionBoxWorldLocation.Y2 - ty * TileHeight);
                                }
                                else
                                {
                                    yOverlap = (ty + 1) * TileHeight - CollisionBoxWorldLocation.Y1;
                                }
                                // Each overlap is divided by that axis's step length, and an axis
                                // with no movement gets the largest float so it is never chosen.
                                // For a step of (10, 10) with overlaps of -4 and -8 the ratios are
                                // 0.4 and 0.8, so the box is pushed back on X.
                                float xOverlapRatio =
                                    (CollisionStepMovement.X == 0.0f) ? float.MaxValue :
                                    Math.Abs(xOverlap / CollisionStepMovement.X);
                                float yOverlapRatio =
                                    (CollisionStepMovement.Y == 0.0f) ? float.MaxValue :
                                    Math.Abs(yOverlap / CollisionStepMovement.Y);
                                // When the neighbouring tile on the side the box came from is also
                                // solid, the face between them is internal. Pushing out across it
                                // is therefore ruled out by setting that axis's ratio to the
                                // largest float.
                                if (CollisionStepMovement.X != 0.0f)
                                {
                                    if (CollisionStepMovement.Y > 0.0f)
                                    {
                                        if (ty - 1 >= 0 && TileMap.Map[tx, ty - 1].TileID !=
                                            cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileSolidityB =
                                                TileSet.TileList[TileMap.Map[tx, ty - 1].TileID].Solidity;
                                            if (TileSolidityB == eTileSolidity.Solid)
                                            {
                                                yOverlapRatio = float.MaxValue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (ty + 1 < TileMap.Height && TileMap.Map[tx, ty + 1].TileID
                                            != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileSolidityB =
                                                TileSet.TileList[TileMap.Map[tx, ty + 1].TileID].Solidity;
                                            if (TileSolidityB == eTileSolidity.Solid)
                                            {
                                                yOverlapRatio = float.MaxValue;
                                            }
                                        }
                                    }
                                }
                                if (CollisionStepMovement.Y != 0.0f)
                                {
                                    if (CollisionStepMovement.X > 0.0f)
                                    {
                                        if (tx - 1 >= 0 && TileMap.Map[tx - 1, ty].TileID !=
                                            cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileSolidityB =
                                                TileSet.TileList[TileMap.Map[tx - 1, ty].TileID].Solidity;
                                            if (TileSolidityB == eTileSolidity.Solid)
                                            {
                                                xOverlapRatio = float.MaxValue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (tx + 1 < TileMap.Width && TileMap.Map[tx + 1, ty].TileID
                                            != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileSolidityB =
                                                TileSet.TileList[TileMap.Map[tx + 1, ty].TileID].Solidity;
                                            if (TileSolidityB == eTileSolidity.Solid)
                                            {
                                                xOverlapRatio = float.MaxValue;
                                            }
                                        }
                                    }
                                }
                                // Pushes out along the axis with the smaller ratio, adding
                                // Core.CollisionResponseBias against the direction of travel so
                                // the box ends just clear of the tile.
                                if (xOverlapRatio < yOverlapRatio)
                                {
                                    this.Location.X += xOverlap + ((CollisionStepMovement.X > 0.0f) ?
                                        -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                else
                                {
                                    this.Location.Y += yOverlap + ((CollisionStepMovement.Y > 0.0f) ?
                                        -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                enoughCollisions = false;
                                break;
                            }
                            else
                            if (TileSolidity == eTileSolidity.OneWayTop)
                            {
                                if (CollisionStepMovement.Y > 0.0f &&
                                    ty == CollisionSouthTile &&
                                    !(CollisionBoxWorldLocation.Y2 -
                                    CollisionStepMovement.Y > ty * TileHeight))
                                {
                                    // Walks X back along the step to where the bottom edge met the
                                    // tile's top. For a step of (4, 8) that went 2 units past the
                                    // top, OldX is Location.X - 1. The block lands only if the box
                                    // overlapped the tile horizontally at that point.
                                    float OldX = this.Location.X - CollisionStepMovement.X /
                                        CollisionStepMovement.Y *
                                        (CollisionBoxWorldLocation.Y2 - ty * TileHeight);
                                    if (OldX + CollisionBox.X1 < (tx + 1) * TileWidth &&
                                        OldX + CollisionBox.X2 > (tx) * TileWidth)
                                    {
                                        Location.Y = ty * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                        enoughCollisions = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Refreshes the world-space box after a push so the next pass tests the
                    // corrected position.
                    CollisionBoxWorldLocation.Set(ref this.CollisionBox, ref this.Location);
                }
            }
            // Each listed type's collection checks this block, passed by reference, against its
            // own objects on this layer; contacts come back through Internal_Collide.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type otherType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[otherType].
                        CollisionCheckOnLayer<oDropBlock>(ref this, ObjectIndex, LayerIndex);
                }
            }
        }

        /// <summary>
        /// Plain update with none of the bookkeeping that stepped collision needs.
        /// </summary>
        void IGameObject<oDropBlock>.Internal_Update()
        {
            this.Update();
        }

        void IGameObject<oDropBlock>.Internal_LateUpdate()
        {
        }

        /// <summary>
        /// Stores the start position, runs Update, then sets the per-step movement. For example, a
        /// move from (0, 0) to (0, 12) with 4 steps gives (0, 3) per step. While Teleport is set,
        /// the start is moved to the new position, so no movement is swept that frame.
        /// </summary>
        void IGameObject<oDropBlock>.Internal_UpdateWithCollisions()
        {
            this.OldLocation = this.Location;
            this.Update();
            if (this.Teleport == true)
            {
                this.Teleport = false;
                this.OldLocation = this.Location;
            }
            this.CollisionStepMovement =
                (this.Location != this.OldLocation) ?
                (this.Location - this.OldLocation) /
                Core.NumberOfCollisionSteps :
                Vector2.Zero;
        }

        /// <summary>
        /// Sets Display.LocalLocation to the block's position before Draw, which reads it.
        /// </summary>
        void IGameObject<oDropBlock>.Internal_Draw()
        {
            Display.LocalLocation = this.Location;
            this.Draw();
        }

        /// <summary>
        /// Forwards contacts from other collections to Collide, keeping the other object's type as
        /// the generic argument.
        /// </summary>
        void IGameObject<oDropBlock>.Internal_Collide<u>(ref u GameObject,
            int ObjectIndex)
        {
            this.Collide<u>(ref GameObject, ObjectIndex);
        }
        #endregion
    }
}
