/*
 * Moves a projectile each frame, removes it when it strikes a wall or leaves the screen, and lets
 * a hurtful sword box knock it back. Update adds together a facing-signed hspeed, a gravity-driven
 * vspeed and a velocity set by angle and speed. Collide turns a sword-box hit into a deflection,
 * or passes power to the player, a ridden cat or a ridden bee. Internal_UpdateWithCollisions
 * records OldLocation and splits the frame's move into CollisionStepMovement.
 * Internal_PrepareForCollision then rewinds to OldLocation, so that repeated
 * Internal_DoCollisionStepMovement and Internal_CheckForCollisions calls can replay the move in
 * steps and push the shot out of tiles.
 */
using System;
using Quail2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace TinyBarbarianDX
{
    /// <summary>
    /// A value type, so the collection's GameObjectsList holds copies; the Collide code changes
    /// other objects through their collection list entries rather than through the ref parameter.
    /// </summary>
    public struct oShot : IGameObject<oShot>
    {

        // My stuff
        public cSprite sprite;

        /// <summary>
        /// Added to vspeed once per unit of Core.TimeElapsed; a deflection resets it to 500 *
        /// scale.
        /// </summary>
        public float gravity;
        /// <summary>
        /// Before a deflection, hspeed is multiplied by facing when the shot moves. After a
        /// deflection it already carries its own sign.
        /// </summary>
        public float hspeed, vspeed;
        /// <summary>
        /// Copied from Game1.instance.scale in Initialize; it multiplies particle speed and
        /// deflection gravity.
        /// </summary>
        int scale;

        /// <summary>
        /// angle is in degrees (it goes through MathHelper.ToRadians) and sets both the polar move
        /// direction and the sprite rotation; speed is that polar move's magnitude.
        /// </summary>
        public float angle, speed;
        /// <summary>
        /// Used as a ±1 multiplier on hspeed and on breakLoc.X. A deflection sets it from the sign
        /// of the new hspeed.
        /// </summary>
        public float facing;
        public cSpriteSheet sheet;
        public int spriteSeq;
        /// <summary>
        /// Set once a sword box deflects the shot. From then on it stops harming the player or a
        /// cat, changes how walls are handled, and makes the shot spin.
        /// </summary>
        bool hit;
        /// <summary>
        /// Passed to GetHit on the player, cat or bee that the shot touches.
        /// </summary>
        public Vector2 power;
        /// <summary>
        /// Added to the sword box's power when computing the velocity after a deflection.
        /// </summary>
        public float resistX, resistY;

        /// <summary>
        /// Offset of the forward wall probe; only X is used, mirrored by facing.
        /// </summary>
        public Vector2 breakLoc;

        float totalTime, time;

        bool handled;
        public bool goesThruWalls;
        /// <summary>
        /// Becomes true the first time the shot is within 50 units of the screen. Off-screen
        /// removal waits for it, so a shot spawned off screen survives until it comes into view.
        /// </summary>
        bool active;
        public bool canDeflect;
        /// <summary>
        /// When true, a wall hit spawns a hit star and dust particles. A deflection clears it.
        /// </summary>
        public bool dust;

        void Initialize()
        {
            // Must run after sheet and spriteSeq are assigned, since Init reads both.
            sprite = new cSprite();
            scale = Game1.instance.scale;
            sprite.Init(sheet, 0f, 0f, spriteSeq);
        }

        void Update()
        {
            time = Core.TimeElapsed;
            totalTime += time;
            handled = false;

            // Only sets the flip for facing 1; nothing here clears it.
            if (facing == 1)
                sprite.HorzFlip = true;

            if (!active && !Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
                active = true;

            // Probes two tile points: the forward point at Location.X + breakLoc.X * facing, and
            // the shot's own location. Either one being solid counts as a wall hit.
            if (!goesThruWalls && (Layer.IsTileSolid((int)(Location.X + breakLoc.X * facing), (int)Location.Y, false) || Layer.IsTileSolid((int)Location.X, (int)Location.Y, false)))
            {
                // A deflected shot without dust is not removed here. It keeps flying through walls
                // until it goes off screen.
                if (dust || !hit)
                {
                    if (dust)
                    {
                        oHitStar s = new oHitStar();
                        s.Location = Location;
                        Core.GameObjects.AddGameObject(ref s, Layer);
                        // adding hit star particles 
                        for (int i = 0; i < 15; i++)
                        {
                            pParticle p = new pParticle();
                            p.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5), Location.Y - 24);
                            p.sheet = Game1.instance.objects16x16;
                            p.spriteSeq = 11;
                            // Fans the 15 particles across angles 240 to 296 degrees, 4 degrees
                            // apart (240, 244, … 296), which points them upward because screen Y
                            // grows downward.
                            p.angle = 240 + 4 * i;
                            p.speed = Core.RandomFloat(40, 60) * scale;
                            p.alpha = 275.0f;
                            p.alphaDecay = Core.RandomFloatRange(250.0f, 350.0f);
                            // The returned index is used to reach the new particle inside
                            // particleCollection and give it a random horizontal and vertical
                            // flip.
                            int index = Core.GameObjects.AddGameObject(ref p, Layer);
                            Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50.0f);
                            Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50.0f);
                        }
                    }
                    Destroy = true;
                }
            }

            if (active && Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
            {
                Destroy = true;
            }

            // Spins the deflected sprite at 1000 degrees per unit of time, in the direction of
            // hspeed. Because a deflection zeroes speed, this rotation does not change the path.
            if (canDeflect && hit)
                angle += 1000 * ((hspeed > 0) ? 1 : -1) * time;

            vspeed += gravity * time;

            // Before a hit, facing gives the direction. After a hit, hspeed's own sign does.
            Location.X += hspeed * time * ((hit) ? 1 : facing);
            Location.Y += vspeed * time;


            // Polar velocity: for example angle 90 and speed 100 moves the shot 100 * time down
            // the screen, with nothing added to X.
            Location.X += (float)Math.Cos(
                                 MathHelper.ToRadians(angle)) * speed * time;
            Location.Y += (float)Math.Sin(
                                 MathHelper.ToRadians(angle)) * speed * time;
            sprite.SpriteTransform.Rotation = angle;

            sprite.Update();
            // Refreshes BoundingBox from the sprite; the off-screen checks earlier in Update use
            // the previous frame's box.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        void Draw()
        {
            sprite.Draw();
            BoundingBox2D BB = CollisionBox + Display.LocalLocation.Value;
        }

        // Collision and other events
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
                return;
            // A deflection needs all of the following: a sword box that is hurtful, a shot marked
            // canDeflect, and a shot not already deflected. So each shot can be deflected only
            // once.
            if (GameObject.GetType() == typeof(oSwordBox) && !hit && canDeflect && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful)
            {
                speed = 0;
                // The sign is +1 when the shot is right of the player at index 0, so the shot is
                // always pushed away from the player. For example, power.X 200 and resistX -50
                // with the shot on the right give hspeed 150 and facing 1.
                hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * ((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : -1) + resistX * ((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : -1);
                vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                if (hspeed > 0)
                    facing = 1;
                else
                    facing = -1;
                Game1.SFX.Play(Game1.SFX.attackDeflected);
                // The hit star is placed at a point computed from both objects' locations and
                // collision boxes.
                Vector2 loc = Game1.instance.GetStarLoc(
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,
                    Location,
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox,
                    CollisionBox);
                oHitStar s = new oHitStar();
                s.Location = loc;
                Core.GameObjects.AddGameObject(ref s, Layer);
                hit = true;
                gravity = 500 * scale;
                dust = false;
            }
            // Harms the player only when the player is not invincible, not already hit and not
            // dead, and only if the shot has not been deflected.
            if (GameObject.GetType() == typeof(oTinyB) && !hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible
                && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
            {
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(this.power, Location);
            }
            if (GameObject.GetType() == typeof(oCat) && !hit &&
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
            // Unlike the cat branch, this does not check hit, so a deflected shot still strikes a
            // ridden bee.
            if (GameObject.GetType() == typeof(oBee) &&
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
        }

        // MUST BE PRESENT IN EVERY OBJECT
        // These are all used by the object collection to manage all objects 

        #region IGameObject Functions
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

        public void Internal_Initialize(cGameObjectCollection<oShot> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            // Set prev object index to -1, this is INTERNALLY used so don't touch
            PrevObjectIndex = -1;
            // Teleport makes the first Internal_UpdateWithCollisions treat the spawn position as a
            // jump, not as movement to be collision-stepped.
            Teleport = true;
            this.Initialize();
            // Set after Initialize so OldLocation starts at the spawn point.
            OldLocation = Location;
        }

        public void Internal_Kill()
        {
        }

        public void Internal_PrepareForCollision()
        {
            // Rewinds to the position from before this frame's Update. The collision steps then
            // replay the move one CollisionStepMovement at a time.
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // Collision with
            BoundingBox2D CollisionBox = new BoundingBox2D(ref this.CollisionBox, ref Location);
            // World collision
            if (ParentCollection.CollideWithTileMap)
            {
                // Tile resolution is skipped when the shot has not moved or the layer has no tile
                // map.
                if (Layer.TileMap != null && Location != OldLocation)
                {
                    cTileMap TileMap = Layer.TileMap;
                    cTileSet TileSet = TileMap.TileSet;
                    int Width = TileSet.TileWidth;
                    int Height = TileSet.TileHeight;
                    bool Success = false;
                    // Each time a tile pushes the shot, Success goes false, and the loop rebuilds
                    // the box and scans again until a full pass moves nothing.
                    while (!Success)
                    {
                        int MinWidth = (int)CollisionBox.X1 / Width;
                        int MinHeight = (int)CollisionBox.Y1 / Height;
                        int MaxWidth = (int)CollisionBox.X2 / Width;
                        int MaxHeight = (int)CollisionBox.Y2 / Height;
                        if (MinWidth < 0) MinWidth = 0;
                        if (MinHeight < 0) MinHeight = 0;
                        if (MaxWidth >= TileMap.Width) MaxWidth = TileMap.Width - 1;
                        if (MaxHeight >= TileMap.Height) MaxHeight = TileMap.Height - 1;
                        // Enough slots for one full leading column plus one full leading row; the
                        // shared Core.TilesToCheck buffer only ever grows.
                        int TilesToCheckLength = (MaxHeight - MinHeight + 1) + (MaxWidth - MinWidth + 1);
                        if (Core.TilesToCheck.Length < TilesToCheckLength)
                            Core.TilesToCheck = new Point[TilesToCheckLength];
                        int TileCount = 0;
                        // The leading column is the right edge when moving right and the left edge
                        // when moving left.
                        if (CollisionStepMovement.X > 0)
                        {
                            for (int i = MinHeight; i <= MaxHeight; i++)
                                Core.TilesToCheck[TileCount++] = new Point(MaxWidth, i);
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int i = MinHeight; i <= MaxHeight; i++)
                                Core.TilesToCheck[TileCount++] = new Point(MinWidth, i);
                        }
                        if (CollisionStepMovement.Y > 0)
                        {
                            // When X also moves, this skips the corner tile already added by the
                            // column loop, so no tile is tested twice.
                            for (int i = CollisionStepMovement.X >= 0 ? MinWidth : MinWidth + 1;
                                i <= (CollisionStepMovement.X <= 0 ? MaxWidth : MaxWidth - 1); i++)
                                Core.TilesToCheck[TileCount++] = new Point(i, MaxHeight);
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int i = CollisionStepMovement.X >= 0 ? MinWidth : MinWidth + 1;
                                i <= (CollisionStepMovement.X <= 0 ? MaxWidth : MaxWidth - 1); i++)
                                Core.TilesToCheck[TileCount++] = new Point(i, MinHeight);
                        }
                        Success = true;
                        for (int i = 0; i < TileCount && Success != false; i++)
                        {
                            int x = Core.TilesToCheck[i].X;
                            int y = Core.TilesToCheck[i].Y;
                            // ushort.MaxValue marks an empty cell.
                            if (TileMap.Map[x, y].TileID == (ushort.MaxValue))
                                continue;
                            eTileSolidity ts = TileSet.TileList[(int)TileMap.Map[x, y].TileID].Solidity;
                            if (ts == eTileSolidity.Solid)
                            {
                                float xDif;
                                // xDif is the push that clears the tile edge. For example, moving
                                // right with X2 at 35 into tile column 2 of width 16 gives -(35 -
                                // 32) = -3. A zero X step is treated like a move to the left.
                                if (CollisionStepMovement.X > 0)
                                    xDif = -(CollisionBox.X2 - x * Width);
                                else
                                    xDif = (x + 1) * Width - CollisionBox.X1;
                                float yDif;
                                if (CollisionStepMovement.Y > 0)
                                    yDif = -(CollisionBox.Y2 - y * Height);
                                else
                                    yDif = (y + 1) * Height - CollisionBox.Y1;
                                // Penetration measured in steps: a smaller value means that axis
                                // was crossed more recently, so it is the side of the tile that
                                // was hit. For example, xDif -1 and yDif -2 with step (2, 1) give
                                // 0.5 and 2, so X is resolved.
                                float xDifMag = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(xDif / CollisionStepMovement.X);
                                float yDifMag = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(yDif / CollisionStepMovement.Y);
                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        // When moving down and the tile above is also solid, the
                                        // shot cannot have entered from the top. Vertical
                                        // resolution is ruled out, which stops it catching on the
                                        // seams of a wall.
                                        if (y - 1 >= 0 && TileMap.Map[x, y - 1].TileID != (ushort.MaxValue))
                                        {
                                            eTileSolidity ts2 = TileSet.TileList[(int)TileMap.Map[x, y - 1].TileID].Solidity;
                                            if (ts2 == eTileSolidity.Solid) yDifMag = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (y + 1 < TileMap.Height && TileMap.Map[x, y + 1].TileID != (ushort.MaxValue))
                                        {
                                            eTileSolidity ts2 = TileSet.TileList[(int)TileMap.Map[x, y + 1].TileID].Solidity;
                                            if (ts2 == eTileSolidity.Solid) yDifMag = float.MaxValue;
                                        }
                                    }
                                }
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        // Same idea sideways: if the neighbour on the approach
                                        // side is solid, horizontal resolution is ruled out, so
                                        // the shot slides along floors and ceilings.
                                        if (x - 1 >= 0 && TileMap.Map[x - 1, y].TileID != (ushort.MaxValue))
                                        {
                                            eTileSolidity ts2 = TileSet.TileList[(int)TileMap.Map[x - 1, y].TileID].Solidity;
                                            if (ts2 == eTileSolidity.Solid) xDifMag = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (x + 1 < TileMap.Width && TileMap.Map[x + 1, y].TileID != (ushort.MaxValue))
                                        {
                                            eTileSolidity ts2 = TileSet.TileList[(int)TileMap.Map[x + 1, y].TileID].Solidity;
                                            if (ts2 == eTileSolidity.Solid) xDifMag = float.MaxValue;
                                        }
                                    }
                                }
                                // The bias pushes a little past the edge, away from the tile, so
                                // the box does not touch the tile on the next scan.
                                if (xDifMag < yDifMag) Location.X += xDif +
                                    (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                else Location.Y += yDif +
                                    (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                Success = false;
                                break;
                            }
                            else if (ts == eTileSolidity.OneWayTop)
                            {
                                // A one-way top tile only blocks a shot that is moving down, sits
                                // in the bottom row, and had its bottom at or above the tile top
                                // before this step.
                                if (CollisionStepMovement.Y > 0 && y == MaxHeight && CollisionBox.Y2 - CollisionStepMovement.Y <= y * Height)
                                {
                                    // Backs X along the step direction to where the bottom edge
                                    // crossed the tile top. This lets an overlap test decide
                                    // whether the shot really landed on this tile.
                                    float StepX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (CollisionBox.Y2 - y * Height);
                                    if ((StepX + this.CollisionBox.X1) < (x + 1) * Width && (StepX + this.CollisionBox.X2) > x * Width)
                                    {
                                        // Places the box bottom just above the tile top.
                                        // this.CollisionBox here is the local box offset, not the
                                        // world box.
                                        Location.Y = y * Height - this.CollisionBox.Y2 - Core.CollisionResponseBias;
                                        Success = false;
                                    }
                                }
                            }
                        }
                        // Rebuilds the world box from the corrected Location for the next pass.
                        CollisionBox.Set(ref this.CollisionBox, ref Location);
                    }
                }
            }
            // Collision with other objects
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Passes this shot by reference to the layer collision check of every collection
                // type listed for its parent collection.
                for (int i = 0; i < ParentCollection.CollideWithObjectTypes.Count; i++)
                {
                    Core.GameObjects.GameObjectCollections[
                        ParentCollection.CollideWithObjectTypes[i]].CollisionCheckOnLayer(
                        ref this, ObjectIndex, LayerIndex);
                }
            }
        }

        public void Internal_Update()
        {
            this.Update();
        }

        public void Internal_LateUpdate()
        {
        }

        public void Internal_UpdateWithCollisions()
        {
            // Saves the start of the frame's move before Update changes Location.
            OldLocation = Location;
            this.Update();
            if (Teleport)
            {
                Teleport = false;
                // After a teleport, no step movement is produced, so the jump never sweeps through
                // tiles.
                OldLocation = Location;
            }
            // Splits the frame's move into equal steps. For example, a 12-unit move with 4
            // collision steps gives 3 units per step.
            CollisionStepMovement = (Location != OldLocation) ?
                (Location - OldLocation) / Core.NumberOfCollisionSteps :
                Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Sets the shared draw position before Draw runs, so drawing happens at this shot's
            // location.
            Display.LocalLocation = Location;
            this.Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            this.Collide(ref GameObject, ObjectIndex);
        }

        #endregion

        // Variables
        #region Object Variables

        cGameObjectCollection<oShot> ParentCollection;
        /// <summary>
        /// Used for tile tests, off-screen checks and as the layer for every object this shot
        /// spawns.
        /// </summary>
        public cLayer Layer;
        int PrevObjectIndex;
        Vector2 OldLocation;
        /// <summary>
        /// The per-step share of this frame's move. Its signs choose the leading edges and push
        /// directions in the tile check.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy, Teleport;

        public Vector2 Location;
        public BoundingBox2D BoundingBox, CollisionBox;

        #endregion
    }
}
