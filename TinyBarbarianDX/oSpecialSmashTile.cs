/*
 * Acts as a breakable tile that waits for a level-specific event read from shared game state, or
 * for its hit points to reach zero, and then smashes. On smashing it flags itself for removal,
 * blanks its tile-map cell in some cases, plays the smash sound and spawns hit stars, dust
 * particles or a replacement block. Internal_UpdateWithCollisions saves OldLocation, runs Update
 * and splits the frame's movement into equal steps. Internal_PrepareForCollision rewinds to
 * OldLocation and each Internal_DoCollisionStepMovement adds one step. Internal_CheckForCollisions
 * then pushes the box out of solid tiles and lets other collections test against it, which reaches
 * Collide.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quail2D;
using System;

namespace TinyBarbarianDX
{
    public struct oSpecialSmashTile : IGameObject<oSpecialSmashTile>
    {
        #region Declarations

        #region IGameObject

        /// <summary>
        /// Holding collection, set in Internal_Initialize; its CollideWithTileMap and
        /// CollideWithObjectTypes settings decide which checks Internal_CheckForCollisions runs.
        /// </summary>
        private cGameObjectCollection<oSpecialSmashTile> ParentCollection;
        /// <summary>
        /// Layer whose TileMap is blanked when the tile smashes and is scanned for solid tiles; new
        /// hit stars, particles and blocks are added to this same layer.
        /// </summary>
        public cLayer Layer;

        /// <summary>
        /// Starts at -1 in Internal_Initialize and is otherwise only stored and returned through
        /// the get and set pair below.
        /// </summary>
        private int PrevObjectIndex;

        /// <summary>
        /// Location at the start of the frame; the collision pass rewinds to it and measures this
        /// frame's movement from it.
        /// </summary>
        private Vector2 OldLocation;
        /// <summary>
        /// One equal slice of this frame's movement, computed in Internal_UpdateWithCollisions; its
        /// signs choose which tile edges are tested during collision.
        /// </summary>
        public Vector2 CollisionStepMovement;

        #endregion
        #region Public

        /// <summary>
        /// Set by Update once a smash trigger fires and reported to the engine through
        /// Internal_GetDestroy.
        /// </summary>
        public bool Destroy;
        /// <summary>
        /// Set in Internal_Initialize so the first collision update starts from the object's actual
        /// position, with no sweep from a previous one.
        /// </summary>
        public bool Teleport;

        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        #endregion
        #region Private
        cSprite sprite;
        int scale;
        Boolean handled;
        float time;
        /// <summary>
        /// Together with hitNum and hitTimer, this sets up hit state; of these, Update only counts
        /// hitTimer down.
        /// </summary>
        int hitNum;
        int impactNum;
        float hitTimer;
        /// <summary>
        /// Accumulates elapsed time only on level "Pal_B", where the tile smashes once the total
        /// passes 1.
        /// </summary>
        float handyTimer;
        /// <summary>
        /// Hit points; starts at 4 in Initialize, and Collide sets it straight to 0 when a
        /// oDirtmasterDeathBomb touches the tile.
        /// </summary>
        int hp;
        float gravity;

        #endregion

        #endregion

        #region Methods

        #region Private

        /// <summary>
        /// Sets fixed values scaled by 3; for example, gravity becomes 500 * 3 = 1500.
        /// </summary>
        private void Initialize()
        {
            scale = 3;

            hp = 4;

            hitNum = -1;
            hitTimer = .01f;
            gravity = 500 * scale;

            // Box offsets relative to Location: -21 to 21 on each axis, so a 42 by 42 square
            // centred on the tile.
            CollisionBox = new BoundingBox2D(-7 * scale, -7 * scale, 7 * scale, 7 * scale);
        }

        /// <summary>
        /// Runs once a frame and checks each level's trigger in turn. Each trigger that fires sets
        /// Destroy and adds its effects. Nothing stops a later check in the same pass, such as the
        /// hp check, from firing as well.
        /// </summary>
        private void Update()
        {
            // Frame time is cached here so the timers below all advance by the same amount.
            time = Core.TimeElapsed;
            // Cleared each frame so that Collide, which returns early when handled is set, can act
            // again.
            handled = false;
            if (hitTimer > 0) { hitTimer -= time; }

            if (Game1.instance.currentLevelName == "Court_2" || Game1.instance.currentLevelName == "palace_A" || Game1.instance.currentLevelName == "cliff_I")
            {
                // On Court_2 the trigger is the first tree rules object's handyTimer reaching 4.
                // On palace_A it is the bomb, found at that object's myBomb index in
                // bombCollection, being flagged Destroy. On cliff_I this test never holds, so that
                // level relies only on its own check further down.
                if ((Game1.instance.currentLevelName == "Court_2" && Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].handyTimer >= 4) || (Game1.instance.currentLevelName == "palace_A" && Game1.instance.bombCollection.GameObjectsList[Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].myBomb].Destroy))
                {
                    Destroy = true;
                    // Dividing by 48 gives the grid cell; for example, Location (120, 200) maps to
                    // column 2, row 4, and that cell is set to BLANK_TILE.
                    Layer.TileMap.Map[(int)(Location.X / 48), (int)(Location.Y / 48)].TileID = cTileMap.BLANK_TILE;
                    Game1.SFX.Play(Game1.SFX.smashBlock);
                    Vector2 loc = Location;
                    // The hit star and every particle spawn at a copy of Location taken before the
                    // loops.
                    oHitStar hitStar = new oHitStar() { Location = loc };
                    Core.GameObjects.AddGameObject(ref hitStar, Layer);
                    // Fifteen puffs use sprite sequence 11 with angles 0, 25, 50 and so on up to
                    // 350, so they fan out around the tile.
                    for (int j = 0; j < 15; j++)
                    {
                        pParticle puffs = new pParticle() { Location = loc, sheet = Game1.instance.objects16x16, spriteSeq = 11, angle = 25 * j, speed = Core.RandomFloat(30, 45) * scale, alpha = 300, alphaDecay = Core.RandomFloatRange(280, 350) };
                        // AddGameObject returns an index into particleCollection; the flips are
                        // set on the entry reached through that index.
                        int m = Core.GameObjects.AddGameObject(ref puffs, Layer);
                        Game1.instance.particleCollection.GameObjectsList[m].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[m].sprite.VertFlip = Core.RandomChance(50);
                    }
                    for (int j = 0; j < 2; j++)
                    {
                        // Two dirt chips use sprite sequences 37 to 40, from truncating a value in
                        // 37..40.99. Each gets a random sideways speed with a random sign, an
                        // upward vspeed and gravity, so it arcs and falls.
                        pParticle smallDirts = new pParticle() { Location = loc, sheet = Game1.instance.objects16x16, spriteSeq = (int)Core.RandomFloat(37, 40.99f), hspeed = (Core.RandomFloat(-60 * scale, 60) * scale * (Core.RandomChance(50) ? 1 : -1)), vspeed = Core.RandomFloat(-100, -70) * scale, gravity = 500 * scale, alpha = 400, alphaDecay = Core.RandomFloatRange(260, 300) };
                        int m = Core.GameObjects.AddGameObject(ref smallDirts, Layer);
                        Game1.instance.particleCollection.GameObjectsList[m].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[m].sprite.VertFlip = Core.RandomChance(50);
                    }
                }
            }

            if (Game1.instance.currentLevelName == "dun_E")
            {
                // On dun_E the trigger is the first platform rising to Y 696 or higher up the
                // screen, since 224 * 3 + 8 * 3 = 696 and Y shrinks upward. The tile-map cell is
                // left as it is.
                if (Game1.instance.platCollection.GameObjectsList[0].Location.Y <= 224 * scale + 8 * scale)
                {
                    Destroy = true;
                    Game1.SFX.Play(Game1.SFX.smashBlock);

                    // The loop uses <= 2, so three chips spawn, taken from sequences 28 to 31.
                    for (int j = 0; j <= 2; j++)
                    {
                        pParticle smallDirts = new pParticle() { Location = Location, sheet = Game1.instance.objects16x16, spriteSeq = (int)Core.RandomFloat(28, 31.99f), hspeed = (Core.RandomFloat(-60, 60) * scale * (Core.RandomChance(50) ? 1 : -1)), vspeed = Core.RandomFloat(-100, -70) * scale, gravity = 500 * scale, alpha = 400, alphaDecay = Core.RandomFloatRange(260, 300) };
                        int m = Core.GameObjects.AddGameObject(ref smallDirts, Layer);
                        Game1.instance.particleCollection.GameObjectsList[m].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[m].sprite.VertFlip = Core.RandomChance(50);
                    }
                    // A oSmashTile is placed at the same Location to carry on the breaking.
                    oSmashTile smashTile = new oSmashTile() { Location = Location };
                    Core.GameObjects.AddGameObject(ref smashTile, Layer);
                }
            }

            if (Game1.instance.currentLevelName == "cliff_I")
            {
                // On cliff_I the first xanadu rules object's handyTrigger1 swaps this tile for a
                // oSmashTile, with no sound or particles.
                if (Game1.instance.xanaduRulesCollection.GameObjectsList[0].handyTrigger1)
                {
                    Destroy = true;
                    oSmashTile smashTile = new oSmashTile() { Location = Location };
                    Core.GameObjects.AddGameObject(ref smashTile, Layer);
                }
            }

            if (Game1.instance.currentLevelName == "Pal_B")
            {
                // Only this level advances handyTimer, so the one-unit delay counts from the first
                // frame this tile updates on Pal_B.
                handyTimer += time;
                if (handyTimer > 1)
                {
                    Destroy = true;
                    Layer.TileMap.Map[(int)(Location.X / 48), (int)(Location.Y / 48)].TileID = cTileMap.BLANK_TILE;
                    Game1.SFX.Play(Game1.SFX.smashBlock);
                    Vector2 loc = Location;
                    oHitStar hitStar = new oHitStar() { Location = loc };
                    Core.GameObjects.AddGameObject(ref hitStar, Layer);
                    for (int j = 0; j < 15; j++)
                    {
                        pParticle puffs = new pParticle() { Location = loc, sheet = Game1.instance.objects16x16, spriteSeq = 11, angle = 25 * j, speed = Core.RandomFloat(30, 45) * scale, alpha = 300, alphaDecay = Core.RandomFloatRange(280, 350) };
                        int m = Core.GameObjects.AddGameObject(ref puffs, Layer);
                        Game1.instance.particleCollection.GameObjectsList[m].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[m].sprite.VertFlip = Core.RandomChance(50);
                    }
                    for (int j = 0; j < 2; j++)
                    {
                        pParticle smallDirts = new pParticle() { Location = loc, sheet = Game1.instance.objects16x16, spriteSeq = (int)Core.RandomFloat(37, 40.99f), hspeed = (Core.RandomFloat(-60 * scale, 60) * scale * (Core.RandomChance(50) ? 1 : -1)), vspeed = Core.RandomFloat(-100, -70) * scale, gravity = 500 * scale, alpha = 400, alphaDecay = Core.RandomFloatRange(260, 300) };
                        int m = Core.GameObjects.AddGameObject(ref smallDirts, Layer);
                        Game1.instance.particleCollection.GameObjectsList[m].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[m].sprite.VertFlip = Core.RandomChance(50);
                    }
                    // A oFlyingBlock is sent sideways from the same spot. Its hspeed is
                    // RandomFloat(300, 300) times scale and its vspeed is RandomFloat(-20, -20).
                    oFlyingBlock flyingBlock = new oFlyingBlock() { Location = loc, hspeed = Core.RandomFloat(300, 300) * scale, vspeed = Core.RandomFloat(-20, -20) };
                    Core.GameObjects.AddGameObject(ref flyingBlock, Layer);
                }
            }

            // The hit-point path; Collide reaches it by setting hp to 0. It blanks the cell and
            // spawns a hit star and three chips from sequences 28 to 31.
            if (hp <= 0)
            {
                Destroy = true;
                Layer.TileMap.Map[(int)(Location.X / 48), (int)(Location.Y / 48)].TileID = cTileMap.BLANK_TILE;
                Game1.SFX.Play(Game1.SFX.smashBlock);
                Vector2 loc = Location;
                oHitStar hitStar = new oHitStar() { Location = loc };
                Core.GameObjects.AddGameObject(ref hitStar, Layer);
                for (int j = 0; j <= 2; j++)
                {
                    pParticle smallDirts = new pParticle() { Location = loc, sheet = Game1.instance.objects16x16, spriteSeq = (int)Core.RandomFloat(28, 31.99f), hspeed = (Core.RandomFloat(-60, 60) * scale * (Core.RandomChance(50) ? 1 : -1)), vspeed = Core.RandomFloat(-100, -70) * scale, gravity = 500 * scale, alpha = 400, alphaDecay = Core.RandomFloatRange(260, 300) };
                    int m = Core.GameObjects.AddGameObject(ref smallDirts, Layer);
                    Game1.instance.particleCollection.GameObjectsList[m].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[m].sprite.VertFlip = Core.RandomChance(50);
                }
            }
        }

        private void Draw()
        {
        }

        /// <summary>
        /// Only a oDirtmasterDeathBomb has any effect, and it breaks the tile outright. The hit is
        /// applied on the next Update, when the hp check fires.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex)
            where U : struct, IGameObject<U>
        {
            if (handled) { return; }

            if (GameObject.GetType() == typeof(oDirtmasterDeathBomb))
            {
                hp = 0;
                // ObjectIndex is used as the bomb's index in dmDeathBombCollection. The bomb's
                // location and box, with this tile's, go to GetStarLoc to place the hit star.
                Vector2 sLoc = Game1.instance.GetStarLoc(Game1.instance.dmDeathBombCollection.GameObjectsList[ObjectIndex].Location, Location,
                    Game1.instance.dmDeathBombCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                oHitStar hitStar = new oHitStar() { Location = sLoc };
                Core.GameObjects.AddGameObject(ref hitStar, Layer);
            }
        }

        #endregion
        #region Public

        public int Internal_GetPrevObjectIndex()
        {
            return PrevObjectIndex;
        }

        public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
        {
            this.PrevObjectIndex = PrevObjectIndex;
        }

        public bool Internal_GetDestroy()
        {
            return Destroy;
        }

        public bool Internal_GetTeleport()
        {
            return Teleport;
        }

        public void Internal_GetLocation(out Vector2 Location)
        {
            Location = this.Location;
        }

        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox)
        {
            BoundingBox = this.BoundingBox;
        }

        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox)
        {
            CollisionBox = this.CollisionBox;
        }

        public cGameObjectCollectionBase Internal_GetParentCollection()
        {
            return ParentCollection;
        }

        /// <summary>
        /// Called once before any update. It links the tile to its collection and layer, sets
        /// Teleport, runs Initialize, and then seeds OldLocation so the first comparisons are
        /// against a valid position.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oSpecialSmashTile> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            PrevObjectIndex = -1;

            Teleport = true;

            Initialize();

            OldLocation = Location;
        }

        public void Internal_Kill()
        {
        }

        public void Internal_PrepareForCollision()
        {
            // Rewinds to the frame-start position so that the step movements replay this frame's
            // movement from its beginning.
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            // Advances by one equal slice; after all steps the total equals the movement made
            // during Update, less any collision pushes.
            Location += CollisionStepMovement;
        }

        /// <summary>
        /// Resolves overlaps with solid and one-way tiles for the current step, then lets each
        /// listed object type test against this object on the given layer.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            #region Check for collisions with blocks

            // Calculate the bounding box dimensions first
            BoundingBox2D Box = new BoundingBox2D(ref CollisionBox, ref Location);

            if (ParentCollection.CollideWithTileMap)
            {
                if (Layer.TileMap != null)
                {
                    // A tile that has not moved this frame skips the tile scan.
                    if (Location != OldLocation)
                    {
                        cTileMap TileMap = Layer.TileMap;
                        cTileSet TileSet = TileMap.TileSet;
                        int TileWidth = TileSet.TileWidth;
                        int TileHeight = TileSet.TileHeight;

                        // Repeat until we have cleared all collisions with blocks
                        bool Recheck = false;
                        // Recheck is set to true before each scan and set back to false whenever a
                        // push is made. The loop therefore repeats with the moved box until a scan
                        // finds nothing left to resolve.
                        while (!Recheck)
                        {
                            // Determine the tile indices to check
                            int TileX1 = (int)(Box.X1 / TileWidth);
                            // Integer division gives the grid range covered by the box; for
                            // example, with 48-wide tiles, X1 100 and X2 150 cover columns 2 to 3.
                            int TileY1 = (int)(Box.Y1 / TileHeight);
                            int TileX2 = (int)(Box.X2 / TileWidth);
                            int TileY2 = (int)(Box.Y2 / TileHeight);

                            // The range is clamped to the map so the array reads below stay in
                            // bounds for a box partly off the map.
                            if (TileX1 < 0) { TileX1 = 0; }
                            if (TileY1 < 0) { TileY1 = 0; }

                            if (TileX2 >= TileMap.Width)
                            {
                                TileX2 = TileMap.Width - 1;
                            }
                            if (TileY2 >= TileMap.Height)
                            {
                                TileY2 = TileMap.Height - 1;
                            }

                            // Create an array of the tiles to check
                            int TilesToCheckLength = ((TileY2 - TileY1) + 1) + ((TileX2 - TileX1) + 1);

                            // Core.TilesToCheck is a shared buffer that is only replaced when too
                            // small, so it can be longer than this scan uses.
                            if (Core.TilesToCheck.Length < TilesToCheckLength)
                            {
                                Core.TilesToCheck = new Point[TilesToCheckLength];
                            }

                            int TilesToCheckCount = 0;

                            // Only the leading edge is tested: the right column when moving right,
                            // the left column when moving left, and nothing when X movement is 0.
                            if (CollisionStepMovement.X > 0)
                            {
                                for (int Y = TileY1; Y <= TileY2; Y++)
                                {
                                    Core.TilesToCheck[TilesToCheckCount++] = new Point(TileX2, Y);
                                }
                            }
                            else if (CollisionStepMovement.X < 0)
                            {
                                for (int Y = TileY1; Y <= TileY2; Y++)
                                {
                                    Core.TilesToCheck[TilesToCheckCount++] = new Point(TileX1, Y);
                                }
                            }

                            if (CollisionStepMovement.Y > 0)
                            {
                                // The corner tile already added by the column pass is skipped.
                                // When moving right the row stops at TileX2 - 1, and when moving
                                // left it starts at TileX1 + 1.
                                int X = CollisionStepMovement.X >= 0 ? TileX1 : TileX1 + 1;
                                for (; X <= (CollisionStepMovement.X <= 0 ? TileX2 : TileX2 - 1); X++)
                                {
                                    Core.TilesToCheck[TilesToCheckCount++] = new Point(X, TileY2);
                                }
                            }
                            else if (CollisionStepMovement.Y < 0)
                            {
                                int X = CollisionStepMovement.X >= 0 ? TileX1 : TileX1 + 1;
                                for (; X <= (CollisionStepMovement.X <= 0 ? TileX2 : TileX2 - 1); X++)
                                {
                                    Core.TilesToCheck[TilesToCheckCount++] = new Point(X, TileY1);
                                }
                            }


                            // Check for collisions with all tiles that are in the collision direction
                            // AND blocked by a solid or platformed tile
                            // AND not outside the tile map
                            Recheck = true;
                            // The scan stops at the first push, because the box has changed and
                            // the while loop rebuilds the list.
                            for (int i = 0; i < TilesToCheckCount && Recheck != false; i++)
                            {
                                int TileX = Core.TilesToCheck[i].X;
                                int TileY = Core.TilesToCheck[i].Y;

                                if (TileMap.Map[TileX, TileY].TileID != cTileMap.BLANK_TILE)
                                {
                                    // Only tiles that are not blank are looked up in the tile set,
                                    // by their TileID.
                                    eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;

                                    if (TileSolidity == eTileSolidity.Solid)
                                    {
                                        float OverlapX;
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            // The overlap is signed as the push needed; for
                                            // example, a tile left edge at 192 and Box.X2 at 200
                                            // give -8, moving the box left.
                                            OverlapX = -(Box.X2 - (TileX * TileWidth));
                                        }
                                        else
                                        {
                                            OverlapX = ((TileX + 1) * TileWidth) - Box.X1;
                                        }
                                        float OverlapY;
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            OverlapY = -(Box.Y2 - (TileY * TileHeight));
                                        }
                                        else
                                        {
                                            OverlapY = ((TileY + 1) * TileHeight) - Box.Y1;
                                        }

                                        // Time is the number of steps needed to back out along
                                        // each axis; for example, an overlap of 8 with a step of 4
                                        // gives 2. An axis with no movement gets float.MaxValue so
                                        // it is never chosen.
                                        float TimeX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(OverlapX / CollisionStepMovement.X);
                                        float TimeY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(OverlapY / CollisionStepMovement.Y);

                                        // Temporarily clear X or Y collisions due to a neighboring solid tile
                                        if (CollisionStepMovement.X != 0)
                                        {
                                            if (CollisionStepMovement.Y > 0)
                                            {
                                                if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity NeighborSolidity = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;
                                                    if (NeighborSolidity == eTileSolidity.Solid)
                                                    {
                                                        TimeY = float.MaxValue;
                                                    }
                                                }
                                            }
                                            else if (CollisionStepMovement.Y < 0)
                                            {
                                                if (TileY + 1 < TileMap.Height && TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity NeighborSolidity = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;
                                                    if (NeighborSolidity == eTileSolidity.Solid)
                                                    {
                                                        TimeY = float.MaxValue;
                                                    }
                                                }
                                            }
                                        }
                                        if (CollisionStepMovement.Y != 0)
                                        {
                                            if (CollisionStepMovement.X > 0)
                                            {
                                                if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity NeighborSolidity = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;
                                                    if (NeighborSolidity == eTileSolidity.Solid)
                                                    {
                                                        TimeX = float.MaxValue;
                                                    }
                                                }
                                            }
                                            else if (CollisionStepMovement.X < 0)
                                            {
                                                if (TileX + 1 < TileMap.Width && (TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE))
                                                {
                                                    eTileSolidity NeighborSolidity = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;
                                                    if (NeighborSolidity == eTileSolidity.Solid)
                                                    {
                                                        TimeX = float.MaxValue;
                                                    }
                                                }
                                            }
                                        }

                                        // The box is pushed out along the axis needing fewer
                                        // steps, with Core.CollisionResponseBias added away from
                                        // the tile so it does not start the next check still
                                        // touching.
                                        if (TimeX < TimeY)
                                        {
                                            Location.X += OverlapX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                        }
                                        else
                                        {
                                            Location.Y += OverlapY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                        }

                                        Recheck = false;

                                        break; // This breaks out of the TilesToChecKCount loop
                                    }
                                    else if ((TileSolidity == eTileSolidity.OneWayTop) && (CollisionStepMovement.Y > 0) && (TileY == TileY2))
                                    {
                                        // A one-way top tile only blocks a box moving down whose
                                        // bottom was at or above the tile's top before this step,
                                        // so the box can still pass up through it.
                                        if (Box.Y2 - CollisionStepMovement.Y <= (TileY * TileHeight))
                                        {
                                            // This backs Location along the step to where the
                                            // bottom met the tile top. For example, a step of (2,
                                            // 4) with 2 pixels of depth gives X minus 1; the
                                            // landing counts only if the box spans the tile at
                                            // that X.
                                            float XIntersect = Location.X - ((CollisionStepMovement.X / CollisionStepMovement.Y) * (Box.Y2 - (TileY * TileHeight)));
                                            if ((XIntersect + CollisionBox.X1 < (TileX + 1) * TileWidth) && (XIntersect + CollisionBox.X2 > TileX * TileWidth))
                                            {
                                                Location.Y = (TileY * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                                Recheck = false;
                                            }
                                        }
                                    }
                                }
                            }                            
                            // The box is rebuilt from the possibly pushed Location before the
                            // while loop tests Recheck again.
                            Box.Set(ref CollisionBox, ref Location);
                        }
                    }
                }
            }

            #endregion
            #region Check for collisions with a game object in the specified layer
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes)
                {
                    // Each listed type's collection does the pairwise test against this object
                    // passed by ref; hits come back through Internal_Collide.
                    Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
                }
            }

            #endregion
        }

        public void Internal_Update()
        {
            Update();
        }

        public void Internal_LateUpdate()
        {
        }

        /// <summary>
        /// Runs Update between saving and comparing Location, so any movement made in Update
        /// becomes this frame's collision movement.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            // Perform main update
            OldLocation = Location;
            Update();

            // On the first frame after Internal_Initialize, OldLocation is reset to the current
            // Location, so the frame moves nothing and the flag is then cleared.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }

            // Calculate changes in location for collision steps
            if (Location != OldLocation)
            {
                // The frame's displacement is split evenly; for example, (12, 0) over 4 steps
                // gives (3, 0) per step.
                CollisionStepMovement = (Location - OldLocation) / Core.NumberOfCollisionSteps;
            }
            else
            {
                CollisionStepMovement = Vector2.Zero;
            }
        }

        // Draw
        public void Internal_Draw()
        {
            // Display.LocalLocation is given this tile's Location just before Draw runs.
            Display.LocalLocation = Location;
            Draw();
        }

        // Collide
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide<U>(ref GameObject, ObjectIndex);
        }
        
        #endregion
        #endregion
    }
}
