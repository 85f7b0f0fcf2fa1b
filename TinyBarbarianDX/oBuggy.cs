/*
 * Drives a vehicle steered by two boosters. Holding left or right builds that side's thrust and
 * turn rate; the difference in turn rates rotates the heading, the combined thrust raises speed up
 * to a cap, and drag slows it. Initialize loads the sprite, sets tuning values, and turns off the
 * first camera's focus. Each Update moves along the heading, aims that camera at the buggy, and
 * rotates the sprite. With cheats on, K puts the first tinyBCollection object at the buggy's
 * position and removes the buggy; the engine callbacks at the bottom handle swept tile and object
 * collision.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oBuggy : IGameObject<oBuggy>
    {
        // Declare your variables here
        cSprite sprite;
        /// <summary>
        /// Game scale copied from Game1; linear tuning values are multiplied by it.
        /// </summary>
        private int scale;

        /// <summary>
        /// Rate at which a held booster's thrust builds. It equals maxBoosterSpeed, so a booster
        /// reaches full thrust after one unit of elapsed time.
        /// </summary>
        private float accel;
        private float topSpeed;
        private float maxBoosterSpeed;
        private float hspeed;
        private float vspeed;
        /// <summary>
        /// Forward speed along the heading. Booster thrust is added and drag subtracted once per
        /// update.
        /// </summary>
        private float speed;
        /// <summary>
        /// Heading in degrees, converted to radians for cos and sin: 0 points along +X and 90 along
        /// +Y.
        /// </summary>
        private float angle;
        private float maxTurnSpeed;
        /// <summary>
        /// Net turn rate: the right booster's turn speed minus the left's.
        /// </summary>
        private float turnSpeed;
        private float turnAccel;
        /// <summary>
        /// Per-side thrust, clamped between 0 and maxBoosterSpeed.
        /// </summary>
        private float leftBoosterSpeed;
        private float rightBoosterSpeed;
        /// <summary>
        /// Per-side turn rate, clamped between 0 and maxBoosterTurnSpeed.
        /// </summary>
        private float leftTurnSpeed;
        private float rightTurnSpeed;
        private float maxBoosterTurnSpeed;

        /// <summary>
        /// Taken from speed once per update, not scaled by frame time.
        /// </summary>
        private float drag;
        private float boosterDecay;
        private float turnDecay;

        private float time;
        /// <summary>
        /// Cleared at the start of every Update and read by Collide.
        /// </summary>
        private bool handled;

        private cGameObjectCollection<oBuggy> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;
        private Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;


        private void Initialize()
        {
            // Add your initialization code here
            sprite = new cSprite();
            sprite.Init(Game1.instance.objects16x16, 0, 0, 2);
            scale = Game1.instance.scale;

            topSpeed = 200* scale;
            maxBoosterSpeed = 10 * scale;
            maxTurnSpeed = 360;

            // A turn acceleration of 1440 fills a side's turn speed to 180 in 0.125 time units,
            // and turnDecay drains it just as fast.
            turnAccel = 360 * 4;
            accel = 10 * scale;
            drag = 1 * scale;
            // Decay is ten times accel, so a released booster drops from full thrust to zero in a
            // tenth of a time unit.
            boosterDecay = 100 * scale;
            turnDecay = 360 * 4;

            maxBoosterTurnSpeed = 180;

            // 12 by 12 unscaled units, centred on Location.
            CollisionBox = new BoundingBox2D(-6 * scale, -6 * scale, 6 * scale, 6 * scale);

            // Turns off the first camera's camFocus while the buggy drives; Update then steers
            // that camera through camTarget.
            Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
        }


        private void Update()
        {
            // Elapsed frame time from Core; the rate-based changes and movement below use it.
            time = Core.TimeElapsed;

            handled = false;

            // Cheat exit on K: moves the first tinyBCollection object to the buggy, clears its
            // freezeControls, restores camera focus, and flags the buggy for removal. The rest of
            // this update still runs.
            if (Keyboard.GetState().IsKeyDown(Keys.K) && Game1.instance.cheats)
            {
                Game1.instance.tinyBCollection.GameObjectsList[0].Location = Location;
                Game1.instance.tinyBCollection.GameObjectsList[0].freezeControls = false;
                Game1.instance.cameraCollection.GameObjectsList[0].camFocus = true;
                Destroy = true;
            }

            //Player Controls
            {
                if (Game1.instance.left && Game1.instance.right)
                {
                    speed = speed;
                }

                // Holding left lifts speed to 20 if it is at or below 1. The braced block after
                // that if is not an else, so it runs on every held frame and raises the left
                // thrust and turn speed toward their caps.
                if (Game1.instance.left)
                {
                    if (speed <= 1)
                    {
                        speed = 20f;
                    }
                    {
                        leftBoosterSpeed += accel * time;
                        if (leftBoosterSpeed > maxBoosterSpeed)
                        {
                            leftBoosterSpeed = maxBoosterSpeed;
                        }

                        leftTurnSpeed += turnAccel * time;
                        if (leftTurnSpeed > maxBoosterTurnSpeed)
                        {
                            leftTurnSpeed = maxBoosterTurnSpeed;
                        }
                    }
                }
                else
                {
                    // A released booster loses thrust and turn speed, both clamped at zero.
                    leftBoosterSpeed -= boosterDecay * time;

                    if (leftBoosterSpeed <= 0)
                    {
                        leftBoosterSpeed = 0;
                    }

                    leftTurnSpeed -= turnDecay * time;
                    if (leftTurnSpeed < 0)
                    {
                        leftTurnSpeed = 0;
                    }
                }

                // Same handling for the right side.
                if (Game1.instance.right)
                {
                    if (speed <= 1)
                    {
                        speed = 20f;
                    }
                    {
                        rightBoosterSpeed += accel * time;
                        if (rightBoosterSpeed > maxBoosterSpeed)
                        {
                            rightBoosterSpeed = maxBoosterSpeed;
                        }

                        rightTurnSpeed += turnAccel * time;
                        if (rightTurnSpeed > maxBoosterTurnSpeed)
                        {
                            rightTurnSpeed = maxBoosterTurnSpeed;
                        }
                    }
                }
                else
                {
                    rightBoosterSpeed -= boosterDecay * time;

                    if (rightBoosterSpeed <= 0)
                    {
                        rightBoosterSpeed = 0;
                    }

                    rightTurnSpeed -= turnDecay * time;
                    if (rightTurnSpeed < 0)
                    {
                        rightTurnSpeed = 0;
                    }
                }


                // Holding both sides gives equal turn speeds that cancel, so the buggy goes
                // straight. Holding only right at full rate turns 180 degrees per time unit.
                turnSpeed = rightTurnSpeed - leftTurnSpeed;
                angle += turnSpeed * time;

                //Final movement calculations
                float topAccel = topSpeed;
                // Speed builds all the way to topSpeed only while both boosters have thrust; with
                // either at zero, boosting stops at half topSpeed.
                if (leftBoosterSpeed == 0 || rightBoosterSpeed == 0)
                {
                    topAccel = topSpeed / 2;
                }

                if (speed < topAccel)
                {
                    // Thrust is added once per update, not scaled by time. At scale 2 with both
                    // boosters full, each adds 20, so speed rises 40 a frame until it is clamped
                    // at 400; drag then leaves it at 398.
                    speed += leftBoosterSpeed + rightBoosterSpeed;
                }

                if (speed > topSpeed)
                {
                    speed = topSpeed;
                }

                // Drag acts only on positive speed and never takes it below zero.
                if (speed > 0)
                {
                    speed -= drag;

                    if (speed < 0)
                    {
                        speed = 0;
                    }
                }

                if (speed > topSpeed)
                {
                    speed = topSpeed;
                }

                // Moves along the heading by speed times elapsed time: angle 90, speed 100 and
                // time 0.5 move about 50 along +Y.
                Location.X += (float)Math.Cos(MathHelper.ToRadians(angle)) * speed * time;
                Location.Y += (float)Math.Sin(MathHelper.ToRadians(angle)) * speed * time;

                Location.X += hspeed * time;
                Location.Y += vspeed * time;
            }

            // On every update, aims the first camera at the buggy and sets that camera's follow
            // speed to 300 * scale.
            Game1.instance.cameraCollection.GameObjectsList[0].camTarget = Location;
            Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 300 * scale;

            // The sprite's rotation is given the heading value as is.
            sprite.SpriteTransform.Rotation = angle;
            sprite.Update();

            // BoundingBox is filled from the sprite after its update.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        private void Draw()
        {
            sprite.Draw();

            // Use the following information to offset things to local location
            BoundingBox2D LocalCollisionBox = CollisionBox + Display.LocalLocation.Value;
        }

        private void Collide<U>(ref U GameObject, int ObjectIndex)
    where U : struct, IGameObject<U>
        {
            if (!handled)
            {
               
            }
        }


        /// <summary>
        /// This is used by the engine, do not mess with these
        /// </summary>
        #region "Internal Functions"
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
        /// Stores the collection and layer, marks the first update as a teleport, runs Initialize,
        /// and then copies Location into OldLocation so setup positions become the baseline.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oBuggy> ParentCollection, cLayer Layer)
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
            // Rewinds to the start-of-frame position before the engine replays the movement one
            // CollisionStepMovement at a time.
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // Collision box moved into world space; it is rebuilt at the bottom of each pass.
            BoundingBox2D CollisionRegion = new BoundingBox2D(ref CollisionBox, ref Location);

            // The tile pass runs only if the collection collides with tiles, the layer has a map,
            // and the buggy actually moved.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;
                bool CollisionFixed = false;

                // Passes repeat until one finds no tile to resolve; each resolving pass moves
                // Location once.
                while (!CollisionFixed)
                {
                    // Tile indices from integer division, then clamped to the map bounds.
                    int StartX = (int)CollisionRegion.X1 / TileWidth;
                    int StartY = (int)CollisionRegion.Y1 / TileHeight;
                    int EndX = (int)CollisionRegion.X2 / TileWidth;
                    int EndY = (int)CollisionRegion.Y2 / TileHeight;

                    if (StartX < 0) StartX = 0;
                    if (StartY < 0) StartY = 0;
                    if (EndX >= TileMap.Width) EndX = TileMap.Width - 1;
                    if (EndY >= TileMap.Height) EndY = TileMap.Height - 1;

                    int NumTiles = (EndY - StartY + 1) + (EndX - StartX + 1);
                    // Grows the shared Core.TilesToCheck buffer only when this pass needs more
                    // room.
                    if (Core.TilesToCheck.Length < NumTiles) Core.TilesToCheck = new Point[NumTiles];

                    int TileIndex = 0;

                    // Go through the pushing edge first
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int y = StartY; y <= EndY; y++)
                        {
                            Core.TilesToCheck[TileIndex++] = new Point(EndX, y);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int y = StartY; y <= EndY; y++)
                        {
                            Core.TilesToCheck[TileIndex++] = new Point(StartX, y);
                        }
                    }
                    if (CollisionStepMovement.Y > 0)
                    {
                        // Leading row for vertical movement, leaving out the corner column the
                        // column pass already added.
                        for (int x = (CollisionStepMovement.X < 0 ? StartX + 1 : StartX); x <= (CollisionStepMovement.X > 0 ? EndX - 1 : EndX) ; x++)
                        {
                            Core.TilesToCheck[TileIndex++] = new Point(x, EndY);
                        }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int x = (CollisionStepMovement.X < 0 ? StartX + 1 : StartX); x <= (CollisionStepMovement.X > 0 ? EndX - 1 : EndX); x++)
                        {
                            Core.TilesToCheck[TileIndex++] = new Point(x, StartY);
                        }
                    }

                    CollisionFixed = true;
                    for (int i = 0; i < TileIndex && CollisionFixed != false; i++)
                    {
                        int x = Core.TilesToCheck[i].X;
                        int y = Core.TilesToCheck[i].Y;

                        // Empty cells, marked by UInt16.MaxValue, are skipped.
                        if (TileMap.Map[x, y].TileID != UInt16.MaxValue)
                        {
                            eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[x, y].TileID].Solidity;

                            if (TileSolidity == eTileSolidity.Solid)
                            {
                                float X1Depth;
                                if (CollisionStepMovement.X > 0)
                                {
                                    // Moving right, the overlap is how far the region's right edge
                                    // passes the tile's left edge, negated to push left: X2 37
                                    // against column 2 of width 16 gives -(37 - 32) = -5.
                                    X1Depth = -(CollisionRegion.X2 - x * TileWidth);
                                }
                                else
                                {
                                    // Otherwise the push is rightward: the tile's right edge minus
                                    // the region's left edge.
                                    X1Depth = (x + 1) * TileWidth - CollisionRegion.X1;
                                }

                                float Y1Depth;
                                if (CollisionStepMovement.Y > 0)
                                {
                                    // Same rule vertically: moving down gives a negative depth
                                    // that pushes up; otherwise the depth pushes down.
                                    Y1Depth = -(CollisionRegion.Y2 - y * TileHeight);
                                }
                                else
                                {
                                    Y1Depth = (y + 1) * TileHeight - CollisionRegion.Y1;
                                }

                                // Ratio of overlap to one step's movement on each axis; an axis
                                // without movement gets float.MaxValue.
                                float XDepthPercent = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(X1Depth / CollisionStepMovement.X);
                                float YDepthPercent = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(Y1Depth / CollisionStepMovement.Y);

                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        // If the tile above is also solid while moving down, the
                                        // top face is an inner seam, so vertical resolution is
                                        // ruled out.
                                        if (y - 1 >= 0 && TileMap.Map[x, y - 1].TileID != UInt16.MaxValue)
                                        {
                                            eTileSolidity TopTileSolidity = TileSet.TileList[TileMap.Map[x, y - 1].TileID].Solidity;
                                            if (TopTileSolidity == eTileSolidity.Solid)
                                            {
                                                YDepthPercent = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0 && y + 1 < TileMap.Height)
                                    {
                                        if (TileMap.Map[x, y + 1].TileID != UInt16.MaxValue)
                                        {
                                            eTileSolidity TopTileSolidity = TileSet.TileList[TileMap.Map[x, y + 1].TileID].Solidity;
                                            if (TopTileSolidity == eTileSolidity.Solid)
                                            {
                                                YDepthPercent = float.MaxValue;
                                            }
                                        }
                                    }
                                }

                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        // If the neighbouring tile on the side the buggy comes
                                        // from is also solid, that face is an inner seam of a
                                        // floor or ceiling, so horizontal resolution is ruled out.
                                        if (x - 1 >= 0 && TileMap.Map[x - 1, y].TileID != UInt16.MaxValue)
                                        {
                                            eTileSolidity SideTileSolidity = TileSet.TileList[TileMap.Map[x - 1, y].TileID].Solidity;
                                            if (SideTileSolidity == eTileSolidity.Solid)
                                            {
                                                XDepthPercent = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0 && x + 1 < TileMap.Width)
                                    {
                                        if (TileMap.Map[x + 1, y].TileID != UInt16.MaxValue)
                                        {
                                            eTileSolidity SideTileSolidity = TileSet.TileList[TileMap.Map[x + 1, y].TileID].Solidity;
                                            if (SideTileSolidity == eTileSolidity.Solid)
                                            {
                                                XDepthPercent = float.MaxValue;
                                            }
                                        }
                                    }
                                }

                                // Resolves along the axis with the smaller ratio. On a tie, or
                                // with both at float.MaxValue, the vertical push is used.
                                if (XDepthPercent < YDepthPercent)
                                {
                                    Location.X += X1Depth + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                else
                                {
                                    Location.Y += Y1Depth + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }

                                // After one push, breaking out sends control back to the while
                                // loop, which rebuilds the tile list from the moved region.
                                CollisionFixed = false;
                                break;
                            }
                            else if (TileSolidity == eTileSolidity.OneWayTop && !(CollisionStepMovement.Y <= 0) && y == EndY && !(CollisionRegion.Y2 - CollisionStepMovement.Y > y * TileHeight))
                            {
                                // A one-way top catches the buggy only when moving down with its
                                // previous bottom at or above the tile top. The X position is
                                // traced back to the moment the bottom met that top before
                                // checking horizontal overlap with the tile.
                                float XLocationAtY = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (CollisionRegion.Y2 - y * TileHeight);
                                if (XLocationAtY + CollisionBox.X1 < ((x + 1) * TileWidth) && XLocationAtY + CollisionBox.X2 > x * TileWidth)
                                {
                                    // Snaps the box bottom just above the tile top, less the
                                    // response bias.
                                    Location.Y = y * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                    CollisionFixed = false;
                                }
                            }
                        }
                    }
                    CollisionRegion.Set(ref CollisionBox, ref Location);
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type objType in ParentCollection.CollideWithObjectTypes)
                {
                    // Hands this buggy by ref to each listed type's collection for
                    // object-versus-object checks on this layer.
                    Core.GameObjects.GameObjectCollections[objType].CollisionCheckOnLayer<oBuggy>(ref this, ObjectIndex, LayerIndex);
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
            // The position before Update; the difference after Update becomes the swept movement.
            OldLocation = Location;
            Update();
            // The first update after initialization counts as a jump, so the buggy's starting move
            // is not swept.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            // Splits the frame's movement evenly: moving (10, -6) with 2 collision steps gives (5,
            // -3) per step.
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Sets the draw origin to Location before the sprite draws.
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex)
            where U : struct, IGameObject<U>
        {
            // Forwards engine collision callbacks to the private Collide.
            Collide(ref GameObject, ObjectIndex);
        }

        #endregion
    }
}
