/*
 * Drives the game's main camera as a game object that never moves itself but rewrites
 * Game1.instance.mainCamera.CameraPosition every frame. Update records the frame time and, the
 * first time forced scrolling is on, builds a waypoint path from layer 0's tile map. LateUpdate
 * then picks a target (the player, a remote target or the current waypoint), eases the view toward
 * it, clamps or pans it into the level or custom bounds, and advances along the path. After that
 * it applies level-specific limits and a vertical shake. The remaining Internal_ members are the
 * framework's step-wise tile and object collision plumbing, which works on Location rather than on
 * the camera position.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oCamera : IGameObject<oCamera>
    {
        #region Specific Variables

        #region Private
        /// <summary>
        /// Pixel scale copied from Game1 in Initialize; every tile size, dead zone, speed and shake
        /// amount is multiplied by it.
        /// </summary>
        private int scale;

        /// <summary>
        /// Seconds in the current frame, set in Update and used by LateUpdate for every follow, pan
        /// and shake-timer step, so Update must run first each frame.
        /// </summary>
        private float time;
        private float totalTime;
        #endregion

        #region Public

        /// <summary>
        /// When set, LateUpdate keeps the camera's bottom edge (CameraPosition.Y + 600) at least
        /// 32*scale pixels above the bottom of the tile map.
        /// </summary>
        public bool bottomless;

        #region Camera Follow

        /// <summary>
        /// When set, LateUpdate aims at the first object in tinyBCollection and keeps it inside a
        /// dead zone instead of centring on it exactly; forced scrolling clears it every frame.
        /// </summary>
        public bool camFocus;

        /// <summary>
        /// With camFocus on, a set flag leaves that axis of camTarget as set from outside while the
        /// other axis follows the player. With both set, camTarget is left entirely untouched, and
        /// camSpeed is only reset to 300*scale when neither is set.
        /// </summary>
        public bool remoteCamTargetX;
        public bool remoteCamTargetY;

        /// <summary>
        /// Target is in the same centre-of-view space as the 640/300-offset camera position used in
        /// LateUpdate. The speed is in pixels per second.
        /// </summary>
        public Vector2 camTarget;
        public float camSpeed;
        #endregion
        #region Camera Shake

        /// <summary>
        /// Shake requests are consumed one burst at a time when shakeTime has run out. unshake
        /// flips after each burst, so successive offsets alternate in sign.
        /// </summary>
        public bool camShakeV;
        public bool unshake;
        public float shakeTime;

        public bool camShakeH;

        public bool elboShake;
        #endregion
        #region Camera Bounds

        /// <summary>
        /// Custom limits set by NewCamBounds, in level pixels for the view's outer edges;
        /// LateUpdate shrinks them by 640/300 to get limits for the centre.
        /// </summary>
        BoundingBox2D camBounds;

        public bool useCamBounds;

        /// <summary>
        /// True per axis right after NewCamBounds. While true, following on that axis is suspended
        /// and the view pans at panSpeed toward the new limits instead of snapping; each flag
        /// clears once its axis is inside.
        /// </summary>
        bool outOfNewBoundsX;
        bool outOfNewBoundsY;

        public float panSpeed;
        #endregion

        /// <summary>
        /// Vertical dead-zone extents around the player in unscaled pixels, set to 48 and 16 by
        /// Initialize. See the Y follow in LateUpdate for how they bound the camera centre.
        /// </summary>
        public float yPlayerTopEdge;
        public float yPlayerBottomEdge;

        #region Forced Scroll

        public bool forcedScroll;

        /// <summary>
        /// Tile-centre pixel positions of path markers, filled once in Update; maxWayPoints is how
        /// many were found.
        /// </summary>
        Vector2[] wayPoints;
        int maxWayPoints;

        int tileSize;
        /// <summary>
        /// Index of the waypoint currently used as camTarget. Zero also means "path not built yet",
        /// so Update builds it once and starts at index 1, skipping the first marker as a target.
        /// </summary>
        int myPoint;

        /// <summary>
        /// Chooses the test for reaching the current waypoint: passing its X going right, or
        /// passing its Y upward (nextPointAbove) or downward.
        /// </summary>
        bool nextPointHorz;
        bool nextPointAbove;

        public float finalSnapX;
        public float finalSnapY;

        #endregion

        #endregion

        #endregion

        #region Device Independence
        /// <summary>
        /// Called once from Internal_Initialize. With scale 2, tileSize is 32.
        /// </summary>
        private void Initialize()
        {
            scale = Game1.instance.scale;
            tileSize = scale * 16;

            yPlayerBottomEdge = 48f;
            yPlayerTopEdge = 16f;
        }
        private void Update()
        {
            time = Core.TimeElapsed;
            totalTime += Core.TimeElapsed;
            #region Forced Scroll

            // Runs only once while myPoint is still 0, so setting forcedScroll later starts the
            // path on the next Update. LateUpdate reads wayPoints[myPoint] and depends on this
            // having run.
            if (myPoint == 0 && forcedScroll)
            {

                nextPointHorz = true;

                myPoint = 1;

                // Capacity is 50. x is the outer loop, so markers are stored column by column left
                // to right, and top to bottom within a column; the scroll path follows that order.
                wayPoints = new Vector2[50];

                maxWayPoints = 0;

                for (int x = 0; x < Game1.instance.myLevel.Layers[0].TileMap.Width; x++)
                {
                    for (int y = 0; y < Game1.instance.myLevel.Layers[0].TileMap.Height; y++)
                    {
                        if (Game1.instance.myLevel.Layers[0].TileMap.Map[x, y].TileID == 40)
                        {
                            // Stores the marker tile's centre. For example, with tileSize 32, tile
                            // (3,5) gives (3*32+16, 5*32+16) = (112,176).
                            wayPoints[maxWayPoints++] = new Vector2(x * tileSize + tileSize / 2, y * tileSize + tileSize / 2);
                        }
                    }
                }
            }

            #endregion
        }
        private void Draw()
        {
        }
        #endregion

        #region Specific Methods

        #region Camera Bounds
        /// <summary>
        /// Sets new camera limits and starts a smooth pan into them at pan pixels per second.
        /// Passing X1 equal to X2 switches custom bounds off, and LateUpdate falls back to the
        /// whole layer.
        /// </summary>
        public void NewCamBounds(float X1, float X2, float Y1, float Y2, float pan)
        {
            useCamBounds = true;

            // BoundingBox2D takes X1, Y1, X2, Y2, so the arguments are reordered here.
            camBounds = new BoundingBox2D(X1, Y1, X2, Y2);

            if (camBounds.X1 == camBounds.X2)
            {
                useCamBounds = false;
            }
            else
            {
                // Both axes start in panning mode; LateUpdate clears each flag as soon as that
                // axis of the view is inside the new box.
                outOfNewBoundsX = true;
                outOfNewBoundsY = true;
            }

            panSpeed = pan;
        }

        #endregion

        #endregion

        #region Default Methods

        /// <summary>
        /// Order matters: choose the target, follow it, apply bounds, advance the path, write the
        /// position back, then apply the bottomless, narrow-map and elevator overrides, and shake
        /// last so the shake offset is not clamped away the same frame.
        /// </summary>
        private void LateUpdate()
        {
            // Forced scroll overrides player focus entirely; the target becomes the current
            // waypoint.
            if (forcedScroll)
            {
                camFocus = false;

                camTarget = wayPoints[myPoint];
            }
            #region Camera Follow
            #region Camera Focus Calculations
            if (camFocus)
            {
                if (!remoteCamTargetY && !remoteCamTargetX)
                {
                    // Neither axis is remote, so the target is the player's Location and the
                    // follow speed is reset to 300*scale.
                    camTarget = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
                    camSpeed = 300 * scale;
                }

                if (remoteCamTargetX && !remoteCamTargetY)
                {
                    camTarget.Y = Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y;
                }

                if (remoteCamTargetY && !remoteCamTargetX)
                {
                    camTarget.X = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X;
                }
            }
            #endregion
            #endregion

            // CameraPosition is the view's top-left; adding 640/300 makes every following
            // comparison work on the view centre, and the offset is removed again before writing
            // back.
            Vector2 newCamPos = Game1.instance.mainCamera.CameraPosition;
            newCamPos.X += 640;
            newCamPos.Y += 300;

            // Default limits for the centre are the layer size inset by 640 and 300, so the view
            // edges never leave the layer.
            BoundingBox2D camStopBox = new BoundingBox2D(640, 300, Layer.Size.X - 640, Layer.Size.Y - 300);

            if (useCamBounds)
                camStopBox = new BoundingBox2D(camBounds.X1 + 640, camBounds.Y1 + 300, camBounds.X2 - 640, camBounds.Y2 - 300);

            #region Camera Follow
            #region Camera Follow Implementation
            // Following is skipped on an axis that is still panning into new bounds.
            if (!outOfNewBoundsX)
            {
                // With camFocus the target may sit 32*scale either side of the centre before the
                // camera moves, and each move is clamped so it stops exactly at the dead-zone
                // edge. For example, with scale 2, target X 1000 and centre X 900, the centre
                // moves right by camSpeed*time but never past 936.
                if (newCamPos.X < camTarget.X - (camFocus ? 32 : 0) * scale)
                {
                    newCamPos.X += camSpeed * time;

                    if (newCamPos.X > camTarget.X - (camFocus ? 32 : 0) * scale)
                        newCamPos.X = camTarget.X - (camFocus ? 32 : 0) * scale;
                }
                else if (newCamPos.X > camTarget.X + (camFocus ? 32 : 0) * scale)
                {
                    newCamPos.X -= camSpeed * time;

                    if (newCamPos.X < camTarget.X + (camFocus ? 32 : 0) * scale)
                        newCamPos.X = camTarget.X + (camFocus ? 32 : 0) * scale;
                }
            }

            if (!outOfNewBoundsY)
            {
                // Vertical dead zone is asymmetric: the centre is kept between target −
                // yPlayerBottomEdge*scale and target + yPlayerTopEdge*scale. With scale 2 and
                // target Y 500, that range is 404 to 532.
                if (newCamPos.Y < camTarget.Y - (camFocus ? yPlayerBottomEdge : 0) * scale)
                {
                    newCamPos.Y += camSpeed * time;
                    if (newCamPos.Y > camTarget.Y - (camFocus ? yPlayerBottomEdge : 0) * scale)
                        newCamPos.Y = camTarget.Y - (camFocus ? yPlayerBottomEdge : 0) * scale;
                }
                else if (newCamPos.Y > camTarget.Y + (camFocus ? yPlayerTopEdge : 0) * scale)
                {
                    newCamPos.Y -= camSpeed * time;
                    if (newCamPos.Y < camTarget.Y + (camFocus ? yPlayerTopEdge : 0) * scale)
                        newCamPos.Y = camTarget.Y + (camFocus ? yPlayerTopEdge : 0) * scale;
                }
            }
            #endregion
            #endregion
            #region Camera Bounds
            #region Camera Bounds Implementation
            // Outside the limits an axis either pans back at panSpeed (after NewCamBounds) and
            // clears its flag on arrival, or is snapped straight to the edge.
            if (newCamPos.X < camStopBox.X1)
            {
                if (outOfNewBoundsX)
                {
                    newCamPos.X += panSpeed * time;
                    if (newCamPos.X > camStopBox.X1)
                    {
                        newCamPos.X = camStopBox.X1;
                        outOfNewBoundsX = false;
                    }
                }
                else
                    newCamPos.X = camStopBox.X1;
            }
            if (newCamPos.X > camStopBox.X2)
            {
                if (outOfNewBoundsX)
                {
                    newCamPos.X -= panSpeed * time;
                    if (newCamPos.X < camStopBox.X2)
                    {
                        newCamPos.X = camStopBox.X2;
                        outOfNewBoundsX = false;
                    }
                }
                else
                    newCamPos.X = camStopBox.X2;
            }
            if (newCamPos.Y < camStopBox.Y1)
            {
                if (outOfNewBoundsY)
                {
                    newCamPos.Y += panSpeed * time;
                    if (newCamPos.Y > camStopBox.Y1)
                    {
                        newCamPos.Y = camStopBox.Y1;
                        outOfNewBoundsY = false;
                    }
                }
                else
                    newCamPos.Y = camStopBox.Y1;
            }
            if (newCamPos.Y > camStopBox.Y2)
            {
                if (outOfNewBoundsY)
                {
                    newCamPos.Y -= panSpeed * time;
                    if (newCamPos.Y < camStopBox.Y2)
                    {
                        newCamPos.Y = camStopBox.Y2;
                        outOfNewBoundsY = false;
                    }
                }
                else
                    newCamPos.Y = camStopBox.Y2;
            }

            // Clears a panning flag once the centre is already inside, for example when new bounds
            // were set around the current view, so following resumes at once.
            if (outOfNewBoundsY && newCamPos.Y >= camStopBox.Y1 && newCamPos.Y <= camStopBox.Y2)
                outOfNewBoundsY = false;

            if (outOfNewBoundsX && newCamPos.X >= camStopBox.X1 && newCamPos.X <= camStopBox.X2)
                outOfNewBoundsX = false;
            #endregion
            #endregion

            #region Forced Scroll

            // Advances to the next waypoint once the current one has been passed; the last
            // waypoint (maxWayPoints − 1) is never passed, so the camera rests there.
            if (forcedScroll)
            {
                if (myPoint < maxWayPoints - 1)
                {
                    if (nextPointHorz ? newCamPos.X >= wayPoints[myPoint].X : nextPointAbove ? newCamPos.Y <= wayPoints[myPoint].Y : newCamPos.Y >= wayPoints[myPoint].Y)
                    {
                        myPoint++;
                        // The next leg is horizontal only when the waypoint lies further to the
                        // right than it is above or below. Otherwise it is vertical, and
                        // nextPointAbove records whether it lies above, which picks the passing
                        // test used next frame.
                        if (wayPoints[myPoint].X - newCamPos.X > Math.Abs(wayPoints[myPoint].Y - newCamPos.Y))
                        {
                            nextPointHorz = true;
                        }
                        else
                        {
                            nextPointHorz = false;
                            if (wayPoints[myPoint].Y < newCamPos.Y)
                            {
                                nextPointAbove = true;
                            }
                            else
                            {
                                nextPointAbove = false;
                            }
                        }
                    }
                }
            }
            #endregion

            // Converts the centre back to top-left before writing to the main camera.
            newCamPos.X -= 640;
            newCamPos.Y -= 300;
            Game1.instance.mainCamera.CameraPosition = newCamPos;

            if (bottomless)
            {
                newCamPos = Game1.instance.mainCamera.CameraPosition;
                newCamPos.Y += 600;

                // Caps the view's bottom at map height minus two tiles. With 40 rows and scale 2:
                // 40*16*2 − 64 = 1216, so CameraPosition.Y is at most 1216 − 600 = 616.
                if (newCamPos.Y > Layer.TileMap.Height * 16 * scale - 32 * scale)
                {
                    newCamPos.Y = Layer.TileMap.Height * 16 * scale - 32 * scale;
                    newCamPos.Y -= 600;

                    Game1.instance.mainCamera.CameraPosition = newCamPos;
                }
            }

            // Maps 27 tiles wide or narrower lock the camera horizontally at X 16, overriding
            // follow and bounds.
            if (Layer.TileMap.Width <= 27)
                Game1.instance.mainCamera.CameraPosition.X = 16f;

            #region Dun E Elevator Fix
            // Level-specific clamp: in dun_E, while the elevator recorded by the first
            // treeOfWoeRules object is stopped, the camera may not go below Y 490.
            if (Game1.instance.currentLevelName == "dun_E" && Game1.instance.platCollection.GameObjectsList[Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].myElevator].eleStopped && Game1.instance.mainCamera.CameraPosition.Y >= 490f)
                Game1.instance.mainCamera.CameraPosition.Y = 490f;
            #endregion

            #region Camera Shaking

            // A burst fires only when the timer has run out and some shake flag is set. The flags
            // are cleared, so a single request gives a single offset; if several are set, the last
            // shakeTime assignment wins.
            if (shakeTime <= 0)
            {
                if (elboShake || camShakeH || camShakeV)
                {
                    if (elboShake)
                    {

                        // Fixed 4*scale vertical jump; with scale 2 that is ±8 pixels, its sign
                        // taken from unshake.
                        Game1.instance.mainCamera.CameraPosition.Y += 4 * scale * (unshake ? 1 : -1);

                        elboShake = false;

                        shakeTime = 0.1f;

                    }
                    if (camShakeV)
                    {

                        // Random vertical offset between scale and 2*scale pixels, signed by
                        // unshake.
                        Game1.instance.mainCamera.CameraPosition.Y += Core.RandomFloat(scale, 2 * scale) * (unshake ? 1 : -1);

                        camShakeV = false;

                        shakeTime = 0.125f;

                    }

                    if (camShakeH)
                    {

                        Game1.instance.mainCamera.CameraPosition.Y += Core.RandomFloat(scale, 2 * scale) * (unshake ? 1 : -1);

                        camShakeH = false;

                        shakeTime = 0.125f;


                    }

                    // The return skips the timer decrement on the frame a burst fires, so the full
                    // shakeTime elapses before the next one.
                    unshake = !unshake;
                    return;
                }
            }
            shakeTime -= time;
            #endregion


        }

        #endregion

        #region IGameObject<oCamera> Members

        /// <summary>
        /// Framework bookkeeping index; Internal_Initialize sets it to −1.
        /// </summary>
        int PrevObjectIndex;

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

        cGameObjectCollection<oCamera> ParentCollection;
        public Quail2D.cLayer Layer;

        public cGameObjectCollectionBase Internal_GetParentCollection()
        {
            return ParentCollection;
        }

        /// <summary>
        /// Called once by the owning collection before any update. Teleport is set so the first
        /// Internal_UpdateWithCollisions reports no movement, and OldLocation is synced after
        /// Initialize.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oCamera> ParentCollection, Quail2D.cLayer Layer)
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

        Vector2 OldLocation;
        public Vector2 CollisionStepMovement;

        /// <summary>
        /// Rewinds to the pre-update position so movement can be replayed in CollisionStepMovement
        /// increments by Internal_DoCollisionStepMovement.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        /// <summary>
        /// Resolves tile overlap for one movement step by repeatedly finding the first solid or
        /// one-way tile on the leading edges, pushing Location out of it and rebuilding the box. It
        /// loops until a pass finds nothing. It then lets each listed object type run its own
        /// collision check against this object.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D BB = new BoundingBox2D(ref CollisionBox, ref Location);

            // Collide with tile map
            if (ParentCollection.CollideWithTileMap &&
                Layer.TileMap != null &&
                Location != OldLocation)
            {
                cTileMap Map = Layer.TileMap;
                cTileSet TileSet = Map.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;

                bool Resolved = false;

                while (!Resolved)
                {
                    // Converts the world bounding box to an inclusive tile range, clamped to the
                    // map so indexing stays in range.
                    int TX1 = (int)(BB.X1) / TileWidth;
                    int TY1 = (int)(BB.Y1) / TileHeight;
                    int TX2 = (int)(BB.X2) / TileWidth;
                    int TY2 = (int)(BB.Y2) / TileHeight;

                    if (TX1 < 0)
                        TX1 = 0;

                    if (TY1 < 0)
                        TY1 = 0;

                    if (TX2 >= Map.Width)
                        TX2 = Map.Width - 1;

                    if (TY2 >= Map.Height)
                        TY2 = Map.Height - 1;

                    // Rows for a vertical edge plus columns for a horizontal edge bound how many
                    // tiles are queued, and the shared Core.TilesToCheck buffer is grown only when
                    // too small.
                    int count = (TY2 - TY1 + 1) + (TX2 - TX1 + 1);

                    if (Core.TilesToCheck.Length < count)
                        Core.TilesToCheck = new Point[count];

                    int count2 = 0;

                    // Only the edges facing the direction of travel are checked: the right or left
                    // column, then the bottom or top row.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int Y = TY1; Y <= TY2; Y++)
                        {
                            Core.TilesToCheck[count2++] = new Point(TX2, Y);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int Y = TY1; Y <= TY2; Y++)
                        {
                            Core.TilesToCheck[count2++] = new Point(TX1, Y);
                        }
                    }

                    if (CollisionStepMovement.Y > 0)
                    {
                        // The row skips the corner tile already queued by the column pass. For
                        // example, moving right and down skips TX2 here.
                        for (int X = CollisionStepMovement.X >= 0 ? TX1 : TX1 + 1; X <= (CollisionStepMovement.X <= 0 ? TX2 : TX2 - 1); X++)
                        {
                            Core.TilesToCheck[count2++] = new Point(X, TY2);
                        }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int X = CollisionStepMovement.X >= 0 ? TX1 : TX1 + 1; X <= (CollisionStepMovement.X <= 0 ? TX2 : TX2 - 1); X++)
                        {
                            Core.TilesToCheck[count2++] = new Point(X, TY1);
                        }
                    }

                    Resolved = true;

                    // Stops at the first solid hit because Location changes and the tile range
                    // must be recomputed.
                    for (int i = 0; i < count2 && Resolved != false; i++)
                    {
                        int X = Core.TilesToCheck[i].X;
                        int Y = Core.TilesToCheck[i].Y;
                        if (Map.Map[X, Y].TileID == cTileMap.BLANK_TILE)
                            continue;

                        int TileIndex = Map.Map[X, Y].TileID;
                        eTileSolidity Solidity = TileSet.TileList[TileIndex].Solidity;
                        if (Solidity == eTileSolidity.Solid)
                        {
                            float DistX;
                            if (CollisionStepMovement.X > 0)
                                DistX = -((BB.X2) - (X * TileWidth));
                            else
                                DistX = ((X + 1) * TileWidth) - (BB.X1);

                            float DistY;
                            if (CollisionStepMovement.Y > 0)
                                DistY = -((BB.Y2) - (Y * TileHeight));
                            else
                                DistY = ((Y + 1) * TileHeight) - (BB.Y1);

                            // Time is the fraction of this step needed to back out along each
                            // axis; an axis with no movement can never be the one chosen.
                            float timeX = (CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(DistX / CollisionStepMovement.X));
                            float timeY = (CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(DistY / CollisionStepMovement.Y));

                            // If the neighbouring tile behind this one on the other axis is also
                            // solid, pushing out along that axis would only hit it. That axis is
                            // ruled out so the object slides along flat runs of tiles.
                            if (CollisionStepMovement.X != 0)
                            {
                                if (CollisionStepMovement.Y > 0)
                                {
                                    if (Y - 1 >= 0 &&
                                        Map.Map[X, Y - 1].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity PreviousSolidity = TileSet.TileList[Map.Map[X, Y - 1].TileID].Solidity;
                                        if (PreviousSolidity == eTileSolidity.Solid)
                                            timeY = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.Y < 0)
                                {
                                    if (Y + 1 < Map.Height &&
                                        Map.Map[X, Y + 1].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity NextSolidity = TileSet.TileList[Map.Map[X, Y + 1].TileID].Solidity;
                                        if (NextSolidity == eTileSolidity.Solid)
                                            timeY = float.MaxValue;
                                    }
                                }
                            }

                            if (CollisionStepMovement.Y != 0)
                            {
                                if (CollisionStepMovement.X > 0)
                                {
                                    if (X - 1 >= 0 &&
                                        Map.Map[X - 1, Y].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity PreviousSolidity = TileSet.TileList[Map.Map[X - 1, Y].TileID].Solidity;
                                        if (PreviousSolidity == eTileSolidity.Solid)
                                            timeX = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.X < 0)
                                {
                                    if (X + 1 < Map.Width &&
                                        Map.Map[X + 1, Y].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity NextSolidity = TileSet.TileList[Map.Map[X + 1, Y].TileID].Solidity;
                                        if (NextSolidity == eTileSolidity.Solid)
                                            timeX = float.MaxValue;
                                    }
                                }
                            }

                            // Pushes out along the axis reached first, with
                            // Core.CollisionResponseBias added so the box ends just clear of the
                            // tile.
                            if (timeX < timeY)
                                Location.X += (DistX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));

                            else
                                Location.Y += (DistY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));

                            Resolved = false;
                            break;
                        }
                        else if (Solidity == eTileSolidity.OneWayTop)
                        {
                            // One-way tiles block only downward movement whose bottom edge started
                            // the step at or above the tile's top, and only on the bottom row of
                            // the range.
                            if (CollisionStepMovement.Y <= 0) continue;

                            if ((BB.Y2) - CollisionStepMovement.Y > Y * TileHeight) continue;

                            if (Y != TY2) continue;

                            // Traces the step back to where the bottom edge crossed the tile top,
                            // and ignores the tile if the box's X extent did not overlap it at
                            // that moment.
                            float CollidedX = Location.X - ((CollisionStepMovement.X / CollisionStepMovement.Y) * (BB.Y2 - Y * TileHeight));

                            if (CollidedX + CollisionBox.X1 >= (X + 1) * TileWidth ||
                                CollidedX + CollisionBox.X2 <= X * TileWidth)
                                continue;

                            Location.Y = Y * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                            Resolved = false;
                        }
                    }

                    // Rebuilds the world box from the adjusted Location for the next pass.
                    BB.Set(ref CollisionBox, ref Location);
                }
            }

            // Collide with another object type
            if (ParentCollection.CollideWithObjectTypes != null)
                foreach (Type CollisionType in ParentCollection.CollideWithObjectTypes)
                {
                    // Each listed type's collection tests this camera against its own objects on
                    // the same layer, passed by reference so they can change it.
                    Core.GameObjects.GameObjectCollections[CollisionType].CollisionCheckOnLayer<oCamera>(ref this, ObjectIndex, LayerIndex);
                }
        }

        public void Internal_Update()
        {
            Update();
        }

        public void Internal_LateUpdate()
        {
            LateUpdate();
        }

        /// <summary>
        /// Records the start position and runs Update. A pending Teleport cancels this frame's
        /// movement, so a jump in Location is not swept through tiles.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;

            Update();

            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }

            // Splits the frame's movement into Core.NumberOfCollisionSteps equal parts; applying
            // it that many times after Internal_PrepareForCollision restores the full move.
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        /// <summary>
        /// Positions the display at Location before the empty Draw runs.
        /// </summary>
        public void Internal_Draw()
        {
            Display.LocalLocation = Location;
            Draw();
        }

        #endregion

        #region IGameObject<oCamera> Collision Implementation

        public bool Destroy;
        public bool Teleport;

        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// Object collisions need no response from the camera, so this does nothing.
        /// </summary>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
        }

        #endregion
    }
}
