/*
 * Flies an arrow along a gravity arc and handles what happens when it meets the player or a sword
 * box. Until it is deflected, each Update places it by evaluating the projectile formula at the
 * accumulated time from origin, vel, angle and gravity. It then picks a sprite frame from the
 * resulting vertical speed. After a sword box deflects it, Update instead integrates the knockback
 * velocity that Collide stored. Internal_UpdateWithCollisions splits the frame's motion into
 * CollisionStepMovement slices, which the rewind, step and check methods replay against tiles and
 * listed object types.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oArcArrow : IGameObject<oArcArrow>
    {
        /// <summary>
        /// While flying, the frame is forced from the vertical speed; the sprite only animates on
        /// its own after a deflection.
        /// </summary>
        cSprite sprite;
        public Vector2 target;
        /// <summary>
        /// Launch point. The flight position is recomputed from it every frame rather than
        /// accumulated, so per-frame rounding does not build up.
        /// </summary>
        public Vector2 origin;
        /// <summary>
        /// Acceleration that increases Y over time. In flight it enters the arc as half g t
        /// squared; after a deflection it is added to vspeed, scaled by elapsed time.
        /// </summary>
        public float gravity;
        /// <summary>
        /// Launch speed along angle; together with angle and gravity it fixes the whole undeflected
        /// path.
        /// </summary>
        public float vel;
        /// <summary>
        /// In radians, as passed to Math.Cos and Math.Sin. A positive sine moves the arrow toward
        /// smaller Y, that is upward, at launch.
        /// </summary>
        public float angle;
        /// <summary>
        /// Fixed at 3 by Initialize and used to scale the knockback and the collision box.
        /// </summary>
        int scale;
        /// <summary>
        /// Horizontal sign, expected to be 1 or -1. It multiplies the X offset in flight and hspeed
        /// after a deflection, and -1 mirrors the sprite.
        /// </summary>
        public float facing;
        /// <summary>
        /// Y before this frame's arc step, kept only to derive vspeed.
        /// </summary>
        float oldY;

        /// <summary>
        /// In flight, vspeed is the measured displacement divided by elapsed time and is negative
        /// while rising. After a deflection both hold velocities set by Collide, and vspeed then
        /// gains gravity.
        /// </summary>
        float vspeed, hspeed;

        /// <summary>
        /// Latched true by the first hurtful sword box contact. From then on the arrow neither
        /// deflects again nor hurts the player, and it moves by integration.
        /// </summary>
        bool hit;
        /// <summary>
        /// Knockback handed to the player's GetHit; the negative Y component pushes upward.
        /// </summary>
        Vector2 power;
        /// <summary>
        /// Added to the sword box's power on deflection; the X part takes the same away-from-player
        /// sign.
        /// </summary>
        float resistX, resistY;

        /// <summary>
        /// Time since the first Update. The arc formula is evaluated at this value, so the
        /// undeflected path depends only on it and the launch fields.
        /// </summary>
        float totalTime;
        /// <summary>
        /// This frame's elapsed time. vspeed divides by it, so it must be non-zero for vspeed and
        /// the frame choice to be meaningful.
        /// </summary>
        float time;

        /// <summary>
        /// Cleared at the start of each Update; Collide does nothing while it is true.
        /// </summary>
        bool handled;


        /// <summary>
        /// Called once from Internal_Initialize before OldLocation is captured, so everything set
        /// here is in place for the first step.
        /// </summary>
        void Initialize()
        {
            sprite = new cSprite();
            scale = 3;
            sprite.Init(Game1.instance.arrow, 0, 0, 1);

            // With scale 3 this is 5 * 8 * 3 = 120 sideways and -50 * 3 = -150 vertically.
            power = new Vector2(5 * 8 * scale, -50 * scale);

            // With scale 3 the arguments become -6, -18, 6 and 18, giving a box symmetric about
            // Location.
            CollisionBox = new BoundingBox2D(-2 * scale, -6 * scale, 2 * scale, 6 * scale);
        }

        void Update()
        {
            // The arc formula needs the total flight time, while vspeed and the post-deflection
            // integration need the frame delta, so both are kept.
            time = Core.TimeElapsed;
            totalTime += time;

            handled = false;

            // Only ever sets the flip; a facing other than -1 leaves the sprite's current flip as
            // it is.
            if (facing == -1)
                sprite.HorzFlip = true;

            // Tested on the position from the previous frame, before this frame's move. A solid
            // tile under Location, or being more than 630 below the camera's Y, marks the arrow
            // for removal.
            if ((Layer.IsTileSolid((int)Location.X, (int)Location.Y)
                || Location.Y > Game1.instance.mainCamera.CameraPosition.Y + 630))
                Destroy = true;

            if (!hit)
            {
                oldY = Location.Y;
                // Example with vel 100, angle π/4, facing 1 and totalTime 0.5: X = origin.X + 100
                // * 0.707 * 0.5 ≈ origin.X + 35.4.
                Location.X = origin.X + (float)(vel * Math.Cos(angle) * totalTime) * facing;
                // Continuing the example with gravity 200: the rise of 35.4 minus 0.5 * 200 * 0.25
                // = 25 gives Y ≈ origin.Y - 10.4, still above the launch point. Once the gravity
                // term outgrows the rise, Y passes below origin.Y.
                Location.Y = origin.Y - (float)(vel * Math.Sin(angle) * totalTime - 0.5f * gravity * Math.Pow(totalTime, 2));
                // Negative while rising, because Y grows downward.
                vspeed = (Location.Y - oldY) / time;

                // The tests run in order and later ones overwrite earlier ones, so the strongest
                // matching threshold wins. For example, vspeed -400 passes -80, -150 and -350 and
                // ends on frame 3. Speeds from 40 to 80 in size match nothing and keep the
                // previous frame. Frame 6 is level flight, frames 5 down to 1 rise faster, and
                // frames 7 up to 11 fall faster.
                if (vspeed < 40 && vspeed > -40)
                    sprite.ForceAnimationFrame(6);
                if (vspeed < -80)
                    sprite.ForceAnimationFrame(5);
                if (vspeed < -150)
                    sprite.ForceAnimationFrame(4);
                if (vspeed < -350)
                    sprite.ForceAnimationFrame(3);
                if (vspeed < -600)
                    sprite.ForceAnimationFrame(2);
                if (vspeed < -800)
                    sprite.ForceAnimationFrame(1);
                if (vspeed > 80)
                    sprite.ForceAnimationFrame(7);
                if (vspeed > 150)
                    sprite.ForceAnimationFrame(8);
                if (vspeed > 350)
                    sprite.ForceAnimationFrame(9);
                if (vspeed > 600)
                    sprite.ForceAnimationFrame(10);
                if (vspeed > 800)
                    sprite.ForceAnimationFrame(11);
                
            }
            else
            {
                // Deflected: runs animation 0 and integrates velocity before position, so gravity
                // already affects this frame's move.
                sprite.RunAnimation(0);
                vspeed += gravity * time;
                // hspeed already carries the away-from-player sign from Collide and is multiplied
                // by facing again here.
                Location.X += hspeed * time * facing;
                Location.Y += vspeed * time;
            }

            // The sprite animates only after a deflection; in flight the frame stays as forced
            // above.
            if (hit)
                sprite.Update();

            // Refreshes BoundingBox from the sprite after movement.
            sprite.SetBoundingBox(ref this.BoundingBox);
        }

        /// <summary>
        /// Internal_Draw sets Display.LocalLocation to Location before this runs.
        /// </summary>
        void Draw()
        {
            sprite.Draw();
        }

        #region IGameObject<oArcArrow> Members

        /// <summary>
        /// Source of the CollideWithTileMap flag and the CollideWithObjectTypes list read in
        /// Internal_CheckForCollisions.
        /// </summary>
        cGameObjectCollection<oArcArrow> ParentCollection;
        /// <summary>
        /// Tile map queried for solidity in Update and swept in Internal_CheckForCollisions;
        /// Collide also adds hit stars to this layer.
        /// </summary>
        public cLayer Layer;

        /// <summary>
        /// Set to -1 on initialization; only read and written through the two accessors below.
        /// </summary>
        int PrevObjectIndex;
        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }

        public bool Internal_GetDestroy() { return Destroy; }
        public bool Internal_GetTeleport() { return Teleport; }

        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }

        /// <summary>
        /// Position at the start of the frame; Internal_PrepareForCollision rewinds Location to it.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// One slice of this frame's motion, (Location - OldLocation) /
        /// Core.NumberOfCollisionSteps, or zero if the object did not move.
        /// </summary>
        public Vector2 CollisionStepMovement;


        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }

        /// <summary>
        /// Initialize runs before OldLocation is taken, so the first frame starts from the placed
        /// position. Teleport makes that first frame produce no step movement.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oArcArrow> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;

            this.PrevObjectIndex = -1;
            this.Teleport = true;

            Initialize();

            OldLocation = Location;
        }

        public void Internal_Kill() { }


        /// <summary>
        /// Rewinds so the stepped movement replays the frame from its start.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            Location = OldLocation;
        }

        /// <summary>
        /// Advances one slice; a tile check after it may push Location back out of walls.
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        /// <summary>
        /// Resolves the current slice against solid and one-way tiles. It pushes the box out along
        /// the axis that needs the smaller share of a step to back out, and rescans until a pass
        /// makes no correction. It then hands collisions with object types to their collections.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {

            // Collision box moved to world space at Location; rebuilt after each correction.
            BoundingBox2D tempCollisionBox = new BoundingBox2D(ref CollisionBox, ref Location);

            if (ParentCollection.CollideWithTileMap)
            {
                // With no tile map, or no movement this frame, there is nothing to sweep.
                if (Layer.TileMap != null && Location != OldLocation)
                {
                    cTileMap tileMap = Layer.TileMap;
                    cTileSet tileSet = tileMap.TileSet;
                    int squareWidth = tileSet.TileWidth;
                    int squareHeight = tileSet.TileHeight;

                    bool collisionChecked = false;
                    while (!collisionChecked)
                    {
                        // Integer division maps box edges to tile indices. With 16-wide tiles, X1
                        // = 37 gives column 2 and X2 = 49 gives column 3.
                        int squareLeft = (int)tempCollisionBox.X1 / squareWidth;
                        int squareTop = (int)tempCollisionBox.Y1 / squareHeight;
                        int squareRight = (int)tempCollisionBox.X2 / squareWidth;
                        int squareBottom = (int)tempCollisionBox.Y2 / squareHeight;

                        // Clamping keeps every index inside the map, so the Map lookups below stay
                        // in range for boxes partly off the map.
                        if (squareLeft < 0) squareLeft = 0;
                        if (squareTop < 0) squareTop = 0;
                        if (squareRight >= tileMap.Width) squareRight = tileMap.Width - 1;
                        if (squareBottom >= tileMap.Height) squareBottom = tileMap.Height - 1;

                        // At most one column plus one row is gathered, so a box covering 2 rows by
                        // 3 columns needs up to 5 entries. The shared Core.TilesToCheck buffer is
                        // grown when too small.
                        int squaresToCheck = ((squareBottom - squareTop) + 1) + ((squareRight - squareLeft) + 1);
                        if (Core.TilesToCheck.Length < squaresToCheck)
                            Core.TilesToCheck = new Point[squaresToCheck];
                        int squaresAdded = 0;

                        //right and left
                        if (CollisionStepMovement.X > 0)
                        {
                            // When moving right, only the leading column squareRight can be newly
                            // entered.
                            for (int h = squareTop; h <= squareBottom; h++)
                                Core.TilesToCheck[squaresAdded++] = new Point(squareRight, h);
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int h = squareTop; h <= squareBottom; h++)
                                Core.TilesToCheck[squaresAdded++] = new Point(squareLeft, h);
                        }

                        //up and down
                        if (CollisionStepMovement.Y > 0)
                        {
                            // When also moving sideways, the corner tile is already in the column
                            // list. So the row drops squareRight when X > 0 and squareLeft when X
                            // < 0; with no X motion it covers the full width.
                            for (int w = (CollisionStepMovement.X >= 0 ? squareLeft : squareLeft + 1); w <= (CollisionStepMovement.X <= 0 ? squareRight : squareRight - 1); w++)
                                Core.TilesToCheck[squaresAdded++] = new Point(w, squareBottom);
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int w = (CollisionStepMovement.X >= 0 ? squareLeft : squareLeft + 1); w <= (CollisionStepMovement.X <= 0 ? squareRight : squareRight - 1); w++)
                                Core.TilesToCheck[squaresAdded++] = new Point(w, squareTop);
                        }



                        // Assumed clear until a correction. Setting it false ends the for loop and
                        // reruns the while loop with the moved box.
                        collisionChecked = true;

                        for (int i = 0; i < squaresAdded && collisionChecked != false; i++)
                        {
                            int squareX = Core.TilesToCheck[i].X;
                            int squareY = Core.TilesToCheck[i].Y;

                            if (tileMap.Map[squareX, squareY].TileID != cTileMap.BLANK_TILE)
                            {
                                eTileSolidity solidity = tileSet.TileList[tileMap.Map[squareX, squareY].TileID].Solidity;
                                if (solidity == eTileSolidity.Solid)
                                {
                                    // Penetration depth on each axis, signed to push back against
                                    // the motion. Moving right with X2 = 50 into column 3 of
                                    // 16-wide tiles gives -(50 - 48) = -2.
                                    float collisionMovementX;
                                    if (CollisionStepMovement.X > 0)
                                        collisionMovementX = -(tempCollisionBox.X2 - squareX * squareWidth);
                                    else
                                        collisionMovementX = ((squareX + 1) * squareWidth) - tempCollisionBox.X1;

                                    float collisionMovementY;
                                    if (CollisionStepMovement.Y > 0)
                                        collisionMovementY = -(tempCollisionBox.Y2 - squareY * squareHeight);
                                    else
                                        collisionMovementY = ((squareY + 1) * squareHeight) - tempCollisionBox.Y1;

                                    // Share of one step that each push undoes. With step (4, 2)
                                    // and depths -2 and -6, this is 0.5 and 3, so X is resolved.
                                    // An axis with no motion gets MaxValue, so it is never chosen.
                                    float percentOfXMovement = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(collisionMovementX / CollisionStepMovement.X);
                                    float percentOfYMovement = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(collisionMovementY / CollisionStepMovement.Y);

                                    // If the tile on the side the box came from vertically is also
                                    // solid, the face hit is a wall, so a vertical push is ruled
                                    // out. This keeps diagonal motion along a wall from catching
                                    // on tile seams.
                                    if (CollisionStepMovement.X != 0)
                                    {
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            if (squareY - 1 >= 0)
                                            {
                                                if (tileMap.Map[squareX, squareY - 1].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity solidityCheck = tileSet.TileList[tileMap.Map[squareX, squareY - 1].TileID].Solidity;
                                                    if (solidityCheck == eTileSolidity.Solid)
                                                        percentOfYMovement = float.MaxValue;
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.Y < 0)
                                        {
                                            if (squareY + 1 < tileMap.Height)
                                            {
                                                if (tileMap.Map[squareX, squareY + 1].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity solidityCheck = tileSet.TileList[tileMap.Map[squareX, squareY + 1].TileID].Solidity;
                                                    if (solidityCheck == eTileSolidity.Solid)
                                                        percentOfYMovement = float.MaxValue;
                                                }
                                            }
                                        }
                                    }

                                    // The same test sideways: a solid neighbour on the side the
                                    // box came from means the face is a floor or ceiling, so only
                                    // a vertical push remains.
                                    if (CollisionStepMovement.Y != 0)
                                    {
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            if (squareX - 1 >= 0)
                                            {
                                                if (tileMap.Map[squareX - 1, squareY].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity solidityCheck = tileSet.TileList[tileMap.Map[squareX - 1, squareY].TileID].Solidity;
                                                    if (solidityCheck == eTileSolidity.Solid)
                                                        percentOfXMovement = float.MaxValue;
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.X < 0)
                                        {
                                            if (squareX + 1 < tileMap.Width)
                                            {
                                                if (tileMap.Map[squareX + 1, squareY].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity solidityCheck = tileSet.TileList[tileMap.Map[squareX + 1, squareY].TileID].Solidity;
                                                    if (solidityCheck == eTileSolidity.Solid)
                                                        percentOfXMovement = float.MaxValue;
                                                }
                                            }
                                        }
                                    }

                                    // The bias leaves the box just outside the tile, so the next
                                    // scan does not find it touching again.
                                    if (percentOfXMovement < percentOfYMovement)
                                        Location.X += collisionMovementX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    else
                                        Location.Y += collisionMovementY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                                    collisionChecked = false;

                                    // The box has moved, so the scan stops; the while loop
                                    // rebuilds the box and scans again.
                                    break;
                                }
                                else if (solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && squareY == squareBottom)
                                {
                                    // Lands only if the box bottom was at or above the tile top
                                    // before this slice, so a box already below the top passes
                                    // through.
                                    if (!(tempCollisionBox.Y2 - CollisionStepMovement.Y > squareY * squareHeight))
                                    {
                                        // Back-projects X to where the bottom edge crossed the
                                        // tile top, using the step's X-per-Y ratio times the
                                        // overshoot.
                                        float collisionX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (tempCollisionBox.Y2 - squareY * squareHeight);
                                        // Requires horizontal overlap with the tile at that
                                        // crossing point.
                                        if (collisionX + CollisionBox.X1 < (squareX + 1) * squareWidth && collisionX + CollisionBox.X2 > squareX * squareWidth)
                                        {
                                            // Snaps the bottom edge to the tile top, less the
                                            // bias.
                                            Location.Y = (squareY * squareHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                            collisionChecked = false;
                                        }
                                    }
                                }
                            }

                        }

                        // Refreshes the box for the next pass.
                        tempCollisionBox.Set(ref CollisionBox, ref Location);
                    }
                }
            }

            // Object collisions are delegated to the collection of each listed type, which
            // receives this struct by reference along with its index and layer.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type t in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[t].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
            }

        }


        /// <summary>
        /// Runs game logic without recording OldLocation or a step vector.
        /// </summary>
        public void Internal_Update()
        {

            Update();
        }
        public void Internal_LateUpdate() { }

        /// <summary>
        /// Records the pre-Update position, runs Update, then derives the slice. With 4 collision
        /// steps, moving (8, -4) gives (2, -1).
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;
            Update();

            // A teleport counts as no motion, so the jump is not swept through tiles; the flag
            // clears after one frame.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }

            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        /// <summary>
        /// Sets the local draw origin to Location before drawing.
        /// </summary>
        public void Internal_Draw()
        {
            Display.LocalLocation = Location;
            Draw();


        }

        /// <summary>
        /// Entry point for overlaps; forwards to Collide.
        /// </summary>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide<U>(ref GameObject, ObjectIndex);
        }

        #endregion



        #region code for Game (not for engine)

        /// <summary>
        /// Public so that spawning code can place the arrow and the engine can read the flags;
        /// Update raises Destroy.
        /// </summary>
        public Vector2 Location;
        public bool Destroy, Teleport;
        public Quail2D.BoundingBox2D BoundingBox, CollisionBox;


        /// <summary>
        /// GetType on the overlapping struct decides which Game1 collection ObjectIndex refers to.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
                return;

            if (GameObject.GetType() == typeof(TinyBarbarianDX.oSwordBox))
            {
                // The first hurtful sword box contact deflects the arrow away from the player at
                // index 0 of tinyBCollection. For example, with power.X 200 and the arrow right of
                // the player, hspeed becomes 200 plus resistX. power.Y plus resistY becomes the
                // new vspeed.
                if (!hit && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful)
                {
                    hspeed = (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1)) + (resistX * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1));
                    vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;

                    // The hit star goes at the point GetStarLoc computes from both boxes.
                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, this.Location,
                        Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);
                    oHitStar hs = new oHitStar()
                    {
                        Location = starLoc
                    };
                    Core.GameObjects.AddGameObject(ref hs, Layer);

                    Game1.SFX.Play(Game1.SFX.attackDeflected);
                    // Latches the deflection.
                    hit = true;
                }
            }
            if (GameObject.GetType() == typeof(TinyBarbarianDX.oTinyB))
            {
                // Only an undeflected arrow hurts, and only a player who is not invincible, not
                // already hit and not dead.
                if (!hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, this.Location);
            }
        }
        #endregion
    }
}
