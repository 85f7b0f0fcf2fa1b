/*
 * A bouncing ball that falls under gravity, rebounds off the tile rows and columns of its layer,
 * gets knocked away by sword boxes and hurts the player object when it touches it.
 * Internal_Initialize stores the owning collection and layer, then runs Initialize and records the
 * spawn point as OldLocation. Internal_UpdateWithCollisions saves OldLocation, runs Update's
 * physics, and splits the resulting move into CollisionStepMovement. Internal_PrepareForCollision
 * and Internal_DoCollisionStepMovement let the ball replay that move in steps, while
 * Internal_CheckForCollisions pushes it out of solid tiles and dispatches object checks that end
 * in Collide. Collide reads and writes other objects through the shared Game1.instance
 * collections.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using Quail2D;


namespace TinyBarbarianDX
{
    /// <summary>
    /// A value type driven through the IGameObject members at the bottom, which forward to the
    /// private Initialize, Update, Draw and Collide methods.
    /// </summary>
    public struct oAngryBall : IGameObject<oAngryBall>
    {
        cSprite sprite;
        /// <summary>
        /// scale multiplies every size, speed and acceleration (3 here). hitNum holds the attackNum
        /// of the last sword swing that struck the ball, so one swing cannot hit twice. hitTimer
        /// counts down each Update, and the ball can hurt the player only once it is below zero.
        /// </summary>
        int scale; bool handled; float time; int hitNum; float hitTimer;
        /// <summary>
        /// Knockback handed to the player in GetHit. Y is fixed at -180, and X tracks hspeed but
        /// never drops below 120.
        /// </summary>
        Vector2 power;
        /// <summary>
        /// Speeds in pixels per second, positive meaning right and down; gravity is 1500 pixels per
        /// second squared once scaled.
        /// </summary>
        float vspeed, hspeed, gravity;
        cGameObjectCollection<oAngryBall> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        Vector2 OldLocation;
        /// <summary>
        /// One slice of this frame's move, equal to the total move divided by
        /// Core.NumberOfCollisionSteps.
        /// </summary>
        public Vector2 CollisionStepMovement;


        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// With scale 3 the collision box values are -24, 0, 24 and 24, so the box reaches below
        /// and to both sides of Location. hitTimer starts at 0.01, which delays the ball's first
        /// hit on the player by that long after it spawns.
        /// </summary>
        void Initialize() {
            sprite = new cSprite();
            sprite.Init(Game1.instance.objects16x16, 0, 0, 2);
            scale = 3;
            hitNum = -1;
            hitTimer = 0.01f;
            power.Y = -60 * scale;
            gravity = 500 * scale;
            CollisionBox = new BoundingBox2D(-8 * scale, 0, 8 * scale, 8 * scale);


        }
        void Update() {
            time = Core.TimeElapsed;
            handled = false;
            if(hitTimer > 0) {
                hitTimer -= time;
            }
            // Ground test: the tile row one pixel under the box bottom, across the box's full
            // width, counts only while the ball is falling or at rest.
            if(Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) && vspeed >= 0) {
                // Bounce with 30% loss above 30 px/s, so 200 becomes -140. At or below 30 the ball
                // settles, which ends the bounce series.
                if(vspeed > 10 * scale) {
                    vspeed = -vspeed * 0.7f;
                } else {
                    vspeed = 0;
                }

                // Ground friction on each landing frame: more than 30 px/s either way is scaled by
                // 0.7, and anything slower stops.
                if(hspeed > 10 * scale || hspeed < -10 * scale) {
                    hspeed *= 0.7f;
                } else {
                    hspeed = 0;
                }
            } else {
                // Airborne, speed grows by gravity times frame time; at 1/60 s that adds 25 px/s
                // per frame.
                vspeed += gravity * time;
            }
            // The signed hspeed is compared here, so a ball rolling left still pushes with the 120
            // minimum.
            if(hspeed > 40 * scale) {
                power.X = hspeed;
            } else {
                power.X = 40 * scale;
            }

          // Ceiling test one pixel above the box top while rising reverses vspeed with no loss.
          if(Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) && vspeed < 0) {
                vspeed = -vspeed;
            }

          // && binds tighter than ||, so this fires for a wall on the right while moving right or
          // a wall on the left while moving left.
          if(Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0 || Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0) {
                // Wall rebound at 70% plus an upward kick equal to the new horizontal speed. For
                // example, hspeed 100 becomes -70 and vspeed drops by 70.
                hspeed = -hspeed * 0.7f;
                vspeed -= Math.Abs(hspeed);
            }
            Location.X += hspeed * time;
            Location.Y += vspeed * time;
            sprite.Update();
            // BoundingBox comes from the sprite and is what Internal_GetBoundingBox reports;
            // physics uses CollisionBox instead.
            sprite.SetBoundingBox(ref BoundingBox);





        }


        /// <summary>
        /// Internal_Draw sets Display.LocalLocation to Location just before this runs.
        /// </summary>
        void Draw() {
            sprite.Draw();
            var localBB = CollisionBox + Display.LocalLocation.Value;


        }


        /// <summary>
        /// The other object's data is read from Game1.instance collections using ObjectIndex, not
        /// from the GameObject argument.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U> {

            if(handled) return;

            // A sword box counts only while it is hurtful and its attackNum differs from the last
            // one recorded, so a held swing hits once.
            if(GameObject.GetType() == typeof(oSwordBox) && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum!=Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum) {
                // The sign is +1 when the ball is right of the first tinyB object, else -1, so the
                // ball flies away from it. For example, power.X 300, hspeed 100 and the ball on
                // the right give 300 + 50 = 350, while hspeed -100 gives 250.
                hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X?1:-1) + hspeed*0.5f*(Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y;
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                float collisionResultY, collisionResultX;

                // World-space edges of the sword box (obj1) and then the ball (obj2), used to
                // place the hit star.
                float obj1Top = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location.Y + Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox.Y1;
                float obj1Bot = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location.Y + Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox.Y2;
                float obj1Left = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location.X + Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox.X1;
                float obj1Right = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location.X + Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox.X2;

                float obj1Height = obj1Bot - obj1Top;
                float obj1MidY = obj1Bot - obj1Height / 2;

                float obj1Width = obj1Right - obj1Left;
                float obj1MidX = obj1Right - obj1Width / 2;

                float obj2Top = Location.Y + CollisionBox.Y1;
                float obj2Bot = Location.Y + CollisionBox.Y2;
                float obj2Left = Location.X + CollisionBox.X1;
                float obj2Right = Location.X + CollisionBox.X2;

                float obj2Height = obj2Bot - obj2Top;
                float obj2MidY = obj2Bot - obj2Height / 2;

                float obj2Width = obj2Right - obj2Left;
                float obj2MidX = obj2Right - obj2Width / 2;



                // Contact Y: the sword's bottom if the ball's top lies inside it, the sword's top
                // if the ball's bottom does, and otherwise the middle of whichever box is shorter.
                if (obj2Top < obj1Bot && obj2Top > obj1Top)
                {
                    collisionResultY = obj1Bot;
                }
                else if (obj2Bot < obj1Bot && obj2Bot > obj1Top)
                {
                    collisionResultY = obj1Top;
                }
                else { collisionResultY = (obj2Height > obj1Height ? obj1MidY : obj2MidY); }

                // Contact X is the centre of the horizontal overlap. For example, ball left 100
                // inside a sword whose right edge is 140 gives 120.
                if (obj2Left < obj1Right && obj2Left > obj1Left)
                {
                    collisionResultX = (obj2Left + Math.Abs((obj2Left - obj1Right)) / 2);
                }
                else if (obj2Right > obj1Left && obj2Right < obj1Right)
                {
                    collisionResultX = (obj2Right - Math.Abs((obj2Right - obj1Left)) / 2);
                }
                else { collisionResultX = (obj2Width > obj1Width ? obj1MidX : obj2MidX); }
             
                // Keeps the freshly struck ball from hurting the player for a quarter second.
                hitTimer = 0.25f;
                oHitStar hs; hs = new oHitStar();
                hs.Location = new Vector2(collisionResultX, collisionResultY);
                // The star is added to the ball's own layer at the computed contact point.
                Core.GameObjects.AddGameObject(ref hs, Layer);
                
            }
            // Damage needs an expired hitTimer and a player that is not invincible, not already
            // hit and not dead.
            if(GameObject.GetType() == typeof(oTinyB) && hitTimer<0&&!Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible&&!Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit&&!Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead) {
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power,Location);
            }

        }

        #region IGameObject Members.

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
        /// PrevObjectIndex starts at -1, and Teleport makes the first UpdateWithCollisions treat
        /// the spawn position as a jump rather than a sweep. Initialize runs before OldLocation is
        /// copied, so Location must already be set by the caller.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oAngryBall> ParentCollection, cLayer Layer)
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

        /// <summary>
        /// Rewinds to the pre-Update position. After Core.NumberOfCollisionSteps calls to
        /// Internal_DoCollisionStepMovement, the ball is back where Update put it unless tile
        /// pushes changed Location along the way.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // CBCopy is the collision box placed in world coordinates; each resolution pass
            // rebuilds it from Location.
            BoundingBox2D CBCopy = new BoundingBox2D(ref CollisionBox, ref Location);

            // Check for tile collisions if object moved and if objects collide with tile map
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                // Create local references to some values
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileW = TileSet.TileWidth;
                int TileH = TileSet.TileHeight;
                bool Resolved = false;

                while (!Resolved)
                {
                    // Calculate range of tiles around collision box that we will need to check for collision
                    int MinTileX = (int)CBCopy.X1 / TileW;
                    int MinTileY = (int)CBCopy.Y1 / TileH;
                    int MaxTileX = (int)CBCopy.X2 / TileW;
                    int MaxTileY = (int)CBCopy.Y2 / TileH;

                    if (MinTileX < 0) MinTileX = 0;
                    if (MinTileY < 0) MinTileY = 0;
                    if (MaxTileX >= TileMap.Width) MaxTileX = TileMap.Width - 1;
                    if (MaxTileY >= TileMap.Height) MaxTileY = TileMap.Height - 1;

                    // Determine number of tiles to add to TilesToCheck array
                    int TotalTiles =
                        (MaxTileY - MinTileY + 1) * 2 + (MaxTileX - MinTileX + 1) * 2;

                    // Resize TilesToCheck array if needed
                    if (Core.TilesToCheck.Length < TotalTiles)
                    {
                        Core.TilesToCheck = new Point[TotalTiles];
                    }

                    // Fill range of tiles in direction of object movement, else use tile ranges representing invalid tile indices
                    int NumTilesToCheck = 0;
                    // Only the leading column in the direction of horizontal motion is queued.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int ty = MinTileY; ty <= MaxTileY; ++ty)
                        {
                            Core.TilesToCheck[NumTilesToCheck++] = new Point(MaxTileX, ty);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int ty = MinTileY; ty <= MaxTileY; ++ty)
                        {
                            Core.TilesToCheck[NumTilesToCheck++] = new Point(MinTileX, ty);
                        }
                    }

                    if (CollisionStepMovement.Y > 0)
                    {
                        // When horizontal motion already queued the corner column, the row loop
                        // starts or ends one tile short so the corner is not checked twice.
                        for (int tx = (CollisionStepMovement.X >= 0 ? MinTileX : MinTileX + 1);
                            tx <= (CollisionStepMovement.X <= 0 ? MaxTileX : MaxTileX - 1); ++tx)
                        {
                            Core.TilesToCheck[NumTilesToCheck++] = new Point(tx, MaxTileY);
                        }

                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int tx = (CollisionStepMovement.X >= 0 ? MinTileX : MinTileX + 1);
                            tx <= (CollisionStepMovement.X <= 0 ? MaxTileX : MaxTileX - 1); ++tx)
                        {
                            Core.TilesToCheck[NumTilesToCheck++] = new Point(tx, MinTileY);
                        }
                    }

                    // Assume no collsions for now
                    Resolved = true;

                    // Stops at the first solid hit. That hit pushes the ball and breaks out, and
                    // the while loop retries with the moved box until a pass finds nothing.
                    for (int i = 0; i < NumTilesToCheck && Resolved != false; ++i)
                    {
                        int TileX = Core.TilesToCheck[i].X;
                        int TileY = Core.TilesToCheck[i].Y;

                        // Cannot collide with air tiles. Continue to check for next potential collision.
                        if (TileMap.Map[TileX, TileY].TileID == cTileMap.BLANK_TILE) continue;

                        // Get reference to tile to determine its solidity
                        cTile Tile = TileSet.TileList[TileMap.Map[TileX, TileY].TileID];
                        eTileSolidity TileSolidity = Tile.Solidity;

                        // If collision occurs with solid tile
                        if (TileSolidity == eTileSolidity.Solid)
                        {
                            // Calculate direction to correct distance
                            float DeltaX;
                            if (CollisionStepMovement.X > 0)
                            {
                                // Penetration into the tile's near edge, negative when moving
                                // right or down. For example, X2 100 against tile column 6 with
                                // 16-pixel tiles gives -(100 - 96) = -4.
                                DeltaX = -(CBCopy.X2 - TileX * TileW);
                            }
                            else
                            {
                                DeltaX = (TileX + 1) * TileW - CBCopy.X1;
                            }

                            float DeltaY;
                            if (CollisionStepMovement.Y > 0)
                            {
                                DeltaY = -(CBCopy.Y2 - TileY * TileH);
                            }
                            else
                            {
                                DeltaY = (TileY + 1) * TileH - CBCopy.Y1;
                            }

                            // The fraction of this step needed to undo each axis; the smaller one
                            // is treated as the axis actually crossed. An axis with no movement
                            // gets MaxValue and is never chosen.
                            float XMag = (CollisionStepMovement.X == 0) ? float.MaxValue : Math.Abs(DeltaX / CollisionStepMovement.X);
                            float YMag = (CollisionStepMovement.Y == 0) ? float.MaxValue : Math.Abs(DeltaY / CollisionStepMovement.Y);

                            // Do not use X distance if colliding with wall that has tile that extends beyond wall.
                            if (CollisionStepMovement.X != 0)
                            {
                                if (CollisionStepMovement.Y > 0)
                                {
                                    if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                    {
                                        cTile TileSticking = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID];
                                        eTileSolidity TileStickingSolidity = TileSticking.Solidity;

                                        if (TileStickingSolidity == eTileSolidity.Solid)
                                        {
                                            YMag = float.MaxValue;
                                        }
                                    }
                                }

                                else if (CollisionStepMovement.Y < 0)
                                {
                                    if (TileY + 1 < TileMap.Height && TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                    {
                                        cTile TileSticking = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID];
                                        eTileSolidity TileStickingSolidity = TileSticking.Solidity;

                                        if (TileStickingSolidity == eTileSolidity.Solid)
                                        {
                                            YMag = float.MaxValue;
                                        }
                                    }
                                }
                            }

                            // The same test for floors: a solid tile behind the horizontal motion
                            // rules out the horizontal push, so the ball is not snagged on seams
                            // between floor tiles.
                            if (CollisionStepMovement.Y != 0)
                            {
                                if (CollisionStepMovement.X > 0)
                                {
                                    if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                    {
                                        cTile TileSticking = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID];
                                        eTileSolidity TileStickingSolidity = TileSticking.Solidity;

                                        if (TileStickingSolidity == eTileSolidity.Solid)
                                        {
                                            XMag = float.MaxValue;
                                        }
                                    }
                                }

                                else if (CollisionStepMovement.X < 0)
                                {
                                    if (TileX + 1 < TileMap.Width && TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
                                    {
                                        cTile TileSticking = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID];
                                        eTileSolidity TileStickingSolidity = TileSticking.Solidity;

                                        if (TileStickingSolidity == eTileSolidity.Solid)
                                        {
                                            XMag = float.MaxValue;
                                        }
                                    }
                                }
                            }

                            // Move object by smallest value to correct collision.
                            if (XMag < YMag)
                            {
                                // Core.CollisionResponseBias pushes slightly past the tile edge so
                                // the corrected box no longer touches it.
                                Location.X += DeltaX + ((CollisionStepMovement.X > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }
                            else
                            {
                                Location.Y += DeltaY + ((CollisionStepMovement.Y > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }

                            Resolved = false;
                            break;
                        }

                        else if (TileSolidity == eTileSolidity.OneWayTop)
                        {
                            // Do not do y slope up check if moving up or horizontally
                            if (CollisionStepMovement.Y <= 0) continue;

                            // Do not do y slope up check if not below lowest part of tile
                            if (TileY != MaxTileY) continue;
                            // One-way tiles catch the ball only while it descends, on the bottom
                            // tile row, and only if the box bottom was at or above the tile top
                            // before this step.
                            if (CBCopy.Y2 - CollisionStepMovement.Y > TileY * TileH) continue;

                            // Back-projects X to the moment the box bottom crossed the tile top.
                            // For example, step (4, 8) with 2 pixels of penetration gives X - 1.
                            float EstimatedX = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (CBCopy.Y2 - TileY * TileH);

                            if ((EstimatedX + CollisionBox.X1 < ((TileX + 1) * TileW)) && (EstimatedX + CollisionBox.X2) > TileX * TileW)
                            {
                                // Snaps the ball onto the tile top. Clearing Resolved ends the for
                                // loop and forces another pass.
                                Location.Y = TileY * TileH - CollisionBox.Y2 - Core.CollisionResponseBias;
                                Resolved = false;
                            }
                        }

                    }

                    CBCopy.Set(ref CollisionBox, ref Location);
                }
            }


            // Do collision checks against each type we can collide with in this collection.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Each listed type's collection checks its objects on this layer against this
                // ball, passing it by ref.
                foreach (Type t in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[t].CollisionCheckOnLayer(ref this,
                        ObjectIndex, LayerIndex);
                }
            }

        }

        public void Internal_Update()
        {
            Update();
        }

        public void Internal_LateUpdate()
        {
        }

        public void Internal_UpdateWithCollisions()
        {
            // OldLocation must be captured before Update moves the ball, because the step size is
            // derived from the difference.
            OldLocation = Location;
            Update();
            // A teleport, including the spawn frame, zeroes the move so no collision sweep runs
            // across the jump.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            // For example, a move of (12, -6) with 4 collision steps gives (3, -1.5) per step.
            CollisionStepMovement = (Location != OldLocation) ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Display.LocalLocation is set before Draw so the sprite is drawn at the ball's
            // position.
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide<U>(ref GameObject, ObjectIndex);
        }

        #endregion

    }


}
