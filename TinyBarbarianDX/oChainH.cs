/*
 * Two sprite objects that plug into the engine's game-object collections and share the same
 * movement and collision machinery. Internal_Initialize stores the owning collection and layer,
 * runs the type's own Initialize, and marks the object as teleporting. Each frame,
 * Internal_UpdateWithCollisions saves the start position, runs Update, and splits the frame's
 * movement into equal collision steps. Internal_CheckForCollisions resolves overlaps with solid
 * and one-way tiles and then hands the object to the collections of any listed object types. Both
 * types reuse the static Core.TilesToCheck buffer, so tile checks for different objects share one
 * array.
 */
using System;
using Quail2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Chain object whose collision box is widened when beeChain is set; its collision code matches
    /// oChainV.
    /// </summary>
    public struct oChainH : IGameObject<oChainH>
    {
		#region Private Fields

		cSprite sprite;
		/// <summary>
		/// Scale factor applied to every collision-box coordinate; it is set to 3 in Initialize.
		/// </summary>
		int scale;

		#endregion

		#region Publicly Accessible Fields

		public bool draw;
		/// <summary>
		/// Read only inside Initialize, so its value at initialization decides the collision box,
		/// and changing it later does not resize the box.
		/// </summary>
		public bool beeChain;

		#endregion

        #region Hidden Fields

         cGameObjectCollection<oChainH> ParentCollection;
         public cLayer Layer;

         /// <summary>
         /// Starts at -1 after Internal_Initialize and is otherwise only stored and returned for
         /// the collection.
         /// </summary>
         int PrevObjectIndex;

         /// <summary>
         /// Position at the start of the frame. Internal_PrepareForCollision restores Location to
         /// it before the collision steps replay the movement.
         /// </summary>
         Vector2 OldLocation;
         /// <summary>
         /// One slice of this frame's movement; it is zero when the object did not move or
         /// teleported.
         /// </summary>
         public Vector2 CollisionStepMovement;

         public bool Destroy;

         /// <summary>
         /// Set true by Internal_Initialize so the first update skips the collision sweep; cleared
         /// after it is consumed.
         /// </summary>
         public bool Teleport;

         public Vector2 Location;
         public BoundingBox2D BoundingBox;

         /// <summary>
         /// Offsets relative to Location, not world coordinates. Internal_CheckForCollisions adds
         /// Location to them to get the world box.
         /// </summary>
         public BoundingBox2D CollisionBox;

         #endregion

        #region State Defining Methods

		void Initialize()
		{
			scale = 3;
			sprite = new cSprite();
			// The sprite draws from the objects17x17 sheet with the R_vine frame definition.
			sprite.Init( Game1.instance.objects17x17, 0, 0, (int)Game1.Objects17x17spriteDefinition.R_vine );


			// With scale 3 the box is (-12, -24, 12, 12): 24 wide and 36 tall around Location.
			CollisionBox = new BoundingBox2D(-4 * scale, -8 * scale, 4 * scale, 4 * scale);
			// The beeChain box is (-24, -24, 24, 12), twice as wide with the same height.
			if (beeChain)
				CollisionBox = new BoundingBox2D(-8 * scale, -8 * scale, 8 * scale, 4 * scale);
		}

		void Update()
		{
			sprite.Update();

			// Copies the sprite's current bounds into BoundingBox by reference, so the object's
			// BoundingBox follows the sprite's animation.
			sprite.SetBoundingBox(ref BoundingBox);
		} 
		void Draw()
		{
			if (draw) { sprite.Draw(); }
            // Display.LocalLocation is set by Internal_Draw just before this call.
            BoundingBox2D DisplayCollisionBox = CollisionBox + Display.LocalLocation.Value;
		} 

        #endregion

        #region IGameObject Implementation

        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }

        public bool Internal_GetDestroy() { return Destroy; }

        public bool Internal_GetTeleport() { return Teleport; }

        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }

        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }

        /// <summary>
        /// Setup order matters: parent and layer first, then the flags, then Initialize, and only
        /// then OldLocation, so that OldLocation matches the finished Location.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oChainH> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;

            PrevObjectIndex = -1;

            Teleport = true;

            Initialize();

            // Starts with no pending movement, so the first collision check sees Location equal to
            // OldLocation.
            OldLocation = Location;
        }

        public void Internal_Kill() { }

        /// <summary>
        /// Rewinds to the frame's start so Internal_DoCollisionStepMovement can re-apply the
        /// movement one slice at a time.
        /// </summary>
        public void Internal_PrepareForCollision() { Location = OldLocation; }
        /// <summary>
        /// Each call advances by one slice, and tile collisions are resolved between slices.
        /// </summary>
        public void Internal_DoCollisionStepMovement() { Location += CollisionStepMovement; }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // This local shadows the field. It is the world-space box (local offsets plus
            // Location), while this.CollisionBox below still means the local offsets.
            BoundingBox2D CollisionBox = new BoundingBox2D(ref this.CollisionBox, ref Location);



            // Tile collision runs only when the collection asks for it, the layer has a tile map,
            // and the object actually moved.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && (Location != OldLocation))
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;

                bool Resolved = false;

                // Each pass pushes the box out of at most one tile and then rebuilds the box. The
                // loop ends only after a pass that finds nothing to fix.
                while (Resolved == false)
                {
                    // Integer division truncates toward zero, so small negative coordinates land
                    // on tile 0; the clamps below keep start indices from going negative.
                    int StartTileX = (int)CollisionBox.X1 / TileWidth;  // Must be rounded down, so cast to an int.
                    int StartTileY = (int)CollisionBox.Y1 / TileHeight; // Must be rounded down, so cast to an int.

                    int EndTileX = (int)CollisionBox.X2 / TileWidth;    // Must be rounded down, so cast to an int.
                    int EndTileY = (int)CollisionBox.Y2 / TileHeight;   // Must be rounded down, so cast to an int.

                    if (StartTileX < 0) { StartTileX = 0; }
                    if (StartTileY < 0) { StartTileY = 0; }

                    // End indices are capped at the last row and column, so the box's far edge
                    // never indexes past the map.
                    if (EndTileX >= TileMap.Width) { EndTileX = TileMap.Width - 1; }
                    if (EndTileY >= TileMap.Height) { EndTileY = TileMap.Height - 1; }


                    // This is the row count plus the column count, which is an upper bound on the
                    // tiles queued. For example, a box spanning columns 2..4 and rows 5..6
                    // reserves 3 + 2 = 5 slots.
                    int TotalCount = ((EndTileY - StartTileY) + 1) + ((EndTileX - StartTileX) + 1);
                    // The shared buffer only ever grows; it is reused across objects and passes,
                    // and a smaller request keeps the existing array.
                    if (Core.TilesToCheck.Length < TotalCount) { Core.TilesToCheck = new Point[TotalCount]; }

                    int TilesToCheckCount = 0;

                    // Only the leading edge is checked. Moving right queues the rightmost column,
                    // and moving left queues the leftmost column, one entry per row.
                    if (CollisionStepMovement.X > 0f)
                    {
                        for (int TileY = StartTileY; TileY <= EndTileY; ++TileY)
                        { Core.TilesToCheck[TilesToCheckCount++] = new Point(EndTileX, TileY); }
                    }
                    else if (CollisionStepMovement.X < 0f)
                    {
                        for (int TileY = StartTileY; TileY <= EndTileY; ++TileY)
                        { Core.TilesToCheck[TilesToCheckCount++] = new Point(StartTileX, TileY); }
                    }

                    // The leading row skips the corner tile that the column already queued. In the
                    // 2..4 by 5..6 example, moving right and down queues column 4 for rows 5 and
                    // 6, then row 6 for columns 2 and 3, which is 4 entries.
                    if (CollisionStepMovement.Y > 0f)
                    { for (int TileX = (CollisionStepMovement.X >= 0f ? StartTileX : (StartTileX + 1)); TileX <= (CollisionStepMovement.X <= 0f ? EndTileX : (EndTileX - 1)); ++TileX) { Core.TilesToCheck[TilesToCheckCount++] = new Point(TileX, EndTileY); } }
                    else if (CollisionStepMovement.Y < 0f)
                    { for (int TileX = (CollisionStepMovement.X >= 0f ? StartTileX : (StartTileX + 1)); TileX <= (CollisionStepMovement.X <= 0f ? EndTileX : (EndTileX - 1)); ++TileX) { Core.TilesToCheck[TilesToCheckCount++] = new Point(TileX, StartTileY); } }


                    // If no tile in this pass forces a correction, the while loop exits.
                    Resolved = true;


                    for (int TilesToCheckIndex = 0; TilesToCheckIndex < TilesToCheckCount && Resolved != false; ++TilesToCheckIndex)
                    {
                        int TilesX = Core.TilesToCheck[TilesToCheckIndex].X;
                        int TilesY = Core.TilesToCheck[TilesToCheckIndex].Y;

                        // Blank tiles are skipped before the tile set lookup.
                        if (TileMap.Map[TilesX, TilesY].TileID != cTileMap.BLANK_TILE)
                        {
                            eTileSolidity TileToCheckSolidity = TileSet.TileList[TileMap.Map[TilesX, TilesY].TileID].Solidity;

                            if (TileToCheckSolidity == eTileSolidity.Solid) // A solid tile. Do MTV.
                            {
                                // Calc MTV per axis.
                                float MTV_X;
                                // The depth needed to back out along each axis, signed against the
                                // motion. Moving right with tile width 16 into tile 4 (left edge
                                // 64) with X2 at 66 gives MTV_X = -2.
                                if (CollisionStepMovement.X > 0f) // Moving Right
                                { MTV_X = -(CollisionBox.X2 - (TilesX * TileWidth)); }
                                else // Moving Left
                                { MTV_X = ((TilesX + 1) * TileWidth) - CollisionBox.X1; }

                                float MTV_Y;
                                // A zero Y step falls into the upward branch; its ratio is then
                                // forced to MaxValue below, so this value is never chosen.
                                if (CollisionStepMovement.Y > 0f) // Moving Down
                                { MTV_Y = -(CollisionBox.Y2 - (TilesY * TileHeight)); }
                                else // Moving Up
                                { MTV_Y = ((TilesY + 1) * TileHeight) - CollisionBox.Y1; }




                                // The depth measured in steps. The axis with the smaller ratio was
                                // crossed most recently, so it gets the correction. With a step of
                                // (4, 2), MTV_X = -2 and MTV_Y = -3 give RatioX 0.5 and RatioY
                                // 1.5, so the box is pushed along X.
                                float RatioX = (CollisionStepMovement.X == 0f) ? float.MaxValue : Math.Abs(MTV_X / CollisionStepMovement.X);
                                float RatioY = (CollisionStepMovement.Y == 0f) ? float.MaxValue : Math.Abs(MTV_Y / CollisionStepMovement.Y);

                                // When moving diagonally, if the tile on the near side vertically
                                // is also solid, the horizontal face between them is internal. Y
                                // resolution is disabled so the box is not caught on a seam
                                // between stacked tiles.
                                if (CollisionStepMovement.X != 0f)
                                {
                                    if (CollisionStepMovement.Y > 0f)
                                    {
                                        if (TilesY - 1 >= 0 && TileMap.Map[TilesX, TilesY - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileAboveSolidity = TileSet.TileList[TileMap.Map[TilesX, TilesY - 1].TileID].Solidity;

                                            if (TileAboveSolidity == eTileSolidity.Solid)
                                            { RatioY = float.MaxValue; }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0f)
                                        if (TilesY + 1 < TileMap.Height && TileMap.Map[TilesX, TilesY + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileBelowSolidity = TileSet.TileList[TileMap.Map[TilesX, TilesY + 1].TileID].Solidity;

                                            if (TileBelowSolidity == eTileSolidity.Solid)
                                            { RatioY = float.MaxValue; }
                                        }
                                }
                                // The same internal-face test for the side: a solid neighbour on
                                // the approach side disables X resolution so the box slides along
                                // a flat wall.
                                if (CollisionStepMovement.Y != 0f)
                                {
                                    if (CollisionStepMovement.X > 0f)
                                    {
                                        if (TilesX - 1 >= 0 && TileMap.Map[TilesX - 1, TilesY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileLeftSolidity = TileSet.TileList[TileMap.Map[TilesX - 1, TilesY].TileID].Solidity;

                                            if (TileLeftSolidity == eTileSolidity.Solid)
                                            { RatioX = float.MaxValue; }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0f)
                                        if (TilesX + 1 < TileMap.Width && TileMap.Map[TilesX + 1, TilesY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileRightSolidity = TileSet.TileList[TileMap.Map[TilesX + 1, TilesY].TileID].Solidity;

                                            if (TileRightSolidity == eTileSolidity.Solid)
                                            { RatioX = float.MaxValue; }
                                        }
                                }




                                // Ties and the case where both ratios are MaxValue resolve along
                                // Y. The bias is applied against the motion so the box ends
                                // slightly outside the tile; without it the edge would sit exactly
                                // on the boundary, and truncation would queue the same tile again.
                                if (RatioX < RatioY)
                                { Location.X += (MTV_X + (CollisionStepMovement.X > 0f ? -Core.CollisionResponseBias : Core.CollisionResponseBias)); }
                                else
                                { Location.Y += (MTV_Y + (CollisionStepMovement.Y > 0f ? -Core.CollisionResponseBias : Core.CollisionResponseBias)); }

                                // Breaking out restarts the scan with the corrected box, because
                                // the tile ranges and queue depend on it.
                                Resolved = false;
                                break;
                            }
                            else if (TileToCheckSolidity == eTileSolidity.OneWayTop) // A platform tile. Only do MTV along the Y axis if the object is hitting the platform from above.
                            {
                                // A one-way tile only stops downward motion, and only through the
                                // bottom row of the box; any other contact passes through.
                                if (CollisionStepMovement.Y > 0f)
                                {
                                    if (TilesY == EndTileY)
                                    {
                                        // The bottom edge must have been at or above the tile's
                                        // top before this step. A box that was already inside the
                                        // platform falls through instead of snapping up.
                                        if (CollisionBox.Y2 - CollisionStepMovement.Y <= (TilesY * TileHeight))
                                        {
                                            // Steps X back along the movement slope to where the
                                            // bottom crossed the tile top. For a step of (2, 4)
                                            // that is 2 pixels into the tile, X moves back by 1.
                                            float X_AtIntersect = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (CollisionBox.Y2 - (TilesY * TileHeight));

                                            // Uses the local offsets at the back-projected X to
                                            // test whether the box actually overlapped the tile
                                            // horizontally when it crossed the top.
                                            if ((X_AtIntersect + this.CollisionBox.X1 < (TilesX + 1) * TileWidth) && (X_AtIntersect + this.CollisionBox.X2 > TilesX * TileWidth))
                                            {
                                                // Places the bottom edge exactly one bias above the
                                                // platform top.
                                                Location.Y = (TilesY * TileHeight) - this.CollisionBox.Y2 - Core.CollisionResponseBias;

                                                Resolved = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // Rebuilds the world box from the corrected Location for the next pass.
                    CollisionBox.Set(ref this.CollisionBox, ref Location);
                }
            }

            // After tile resolution, this struct is passed by reference to each listed type's
            // collection, along with its index and layer.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
                }
            }
        }

        public void Internal_Update() { Update(); }
        public void Internal_LateUpdate() { }

        /// <summary>
        /// Movement is measured between here and after Update, so only what Update changes this
        /// frame becomes collision steps.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;

            Update();

            // A teleport sets OldLocation to the new position, so the jump produces no step
            // movement and is never swept against tiles.
            if (Teleport)
            {
                Teleport = false;

                OldLocation = Location;
            }

            // Splits the frame's movement evenly across the collision steps. If
            // Core.NumberOfCollisionSteps were 3, a move from (0, 0) to (12, 6) would give (4, 2)
            // per step.
            CollisionStepMovement = (Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Must come before Draw, which reads Display.LocalLocation.
            Display.LocalLocation = Location;

            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
        }

        #endregion
    }

    /// <summary>
    /// Chain object whose Update sets cantgrab from a tile-row test; its collision code matches
    /// oChainH.
    /// </summary>
    public struct oChainV : IGameObject<oChainV>
    {
		#region Private Fields

		cSprite sprite;
		int scale;

		#endregion

		#region Publicly Accessible Fields

		public bool draw;
		public bool swingChain;
		public bool noCollision;
		/// <summary>
		/// Recomputed every Update. It is true when Layer.IsTileRowSolid reports the tested row
		/// span as solid.
		/// </summary>
		public bool cantgrab;

		public int myMasterVine;

		#endregion

        #region Hidden Fields

         cGameObjectCollection<oChainV> ParentCollection;
         public cLayer Layer;

         int PrevObjectIndex;

         Vector2 OldLocation;
         public Vector2 CollisionStepMovement;

         public bool Destroy;

         public bool Teleport;

         public Vector2 Location;
         public BoundingBox2D BoundingBox;

         public BoundingBox2D CollisionBox;

         #endregion

        #region State Defining Methods

		/// <summary>
		/// Starts as the F_vine_start frame; a set swingChain then replaces both the sprite and the
		/// box, so swingChain must be set before initialization to take effect.
		/// </summary>
		void Initialize()
		{
			scale = 3;
			sprite = new cSprite();
			sprite.Init( Game1.instance.objects17x17, 0, 0, (int)Game1.Objects17x17spriteDefinition.F_vine_start );


			// With scale 3 the box is (-6, -18, 6, 15): 12 wide and 33 tall.
			CollisionBox = new BoundingBox2D(-2 * scale, -6 * scale, 2 * scale, 5 * scale);

			// The swinging variant re-initialises the sprite from the objects16x16 sheet, uses a
			// 12x12 box centred on Location, and forces drawing on regardless of the earlier draw
			// value.
			if (swingChain)
			{
				sprite.Init (Game1.instance.objects16x16, 0, 0, (int)Game1.Objects16x16spriteDefinition.VwVinie01);
				CollisionBox = new BoundingBox2D(-2 * scale, -2 * scale, 2 * scale, 2 * scale);
				draw = true;
			}
		}

		void Update()
		{
			// Tests the row at the Y of the first object in tinyBCollection, spanning 12 pixels
			// either side of this object's X.
			if (Layer.IsTileRowSolid (Game1.instance.tinyBCollection.GameObjectsList [0].Location.Y, Location.X - 4 * scale, Location.X + 4 * scale, false))
				cantgrab = true;
			else
				cantgrab = false;
			
			sprite.Update();

			// Copies the sprite's bounds into BoundingBox by reference after the animation
			// advances.
			sprite.SetBoundingBox(ref BoundingBox);
		} 
		void Draw()
		{
			if (draw) { sprite.Draw(); }
            BoundingBox2D DisplayCollisionBox = CollisionBox + Display.LocalLocation.Value;
		} 

        #endregion

        #region IGameObject Implementation

        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }

        public bool Internal_GetDestroy() { return Destroy; }

        public bool Internal_GetTeleport() { return Teleport; }

        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }

        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }

        /// <summary>
        /// The same setup order as oChainH: parent and layer, then flags, then Initialize, then
        /// OldLocation.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oChainV> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;

            PrevObjectIndex = -1;

            Teleport = true;

            Initialize();

            OldLocation = Location;
        }

        public void Internal_Kill() { }

        /// <summary>
        /// Rewinds to the frame's start so the step movement can be replayed slice by slice.
        /// </summary>
        public void Internal_PrepareForCollision() { Location = OldLocation; }
        public void Internal_DoCollisionStepMovement() { Location += CollisionStepMovement; }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // The same world-space shadow of the local box as in oChainH; this.CollisionBox still
            // means the local offsets.
            BoundingBox2D CollisionBox = new BoundingBox2D(ref this.CollisionBox, ref Location);



            // The same sweep as oChainH: it runs only when tile collision is enabled, a tile map
            // exists, and the object moved.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && (Location != OldLocation))
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;

                bool Resolved = false;

                while (Resolved == false)
                {
                    int StartTileX = (int)CollisionBox.X1 / TileWidth;  // Must be rounded down, so cast to an int.
                    int StartTileY = (int)CollisionBox.Y1 / TileHeight; // Must be rounded down, so cast to an int.

                    int EndTileX = (int)CollisionBox.X2 / TileWidth;    // Must be rounded down, so cast to an int.
                    int EndTileY = (int)CollisionBox.Y2 / TileHeight;   // Must be rounded down, so cast to an int.

                    if (StartTileX < 0) { StartTileX = 0; }
                    if (StartTileY < 0) { StartTileY = 0; }

                    if (EndTileX >= TileMap.Width) { EndTileX = TileMap.Width - 1; }
                    if (EndTileY >= TileMap.Height) { EndTileY = TileMap.Height - 1; }


                    // Upper bound of rows plus columns for the shared Core.TilesToCheck buffer,
                    // which is grown but never shrunk.
                    int TotalCount = ((EndTileY - StartTileY) + 1) + ((EndTileX - StartTileX) + 1);
                    if (Core.TilesToCheck.Length < TotalCount) { Core.TilesToCheck = new Point[TotalCount]; }

                    int TilesToCheckCount = 0;

                    if (CollisionStepMovement.X > 0f)
                    {
                        for (int TileY = StartTileY; TileY <= EndTileY; ++TileY)
                        { Core.TilesToCheck[TilesToCheckCount++] = new Point(EndTileX, TileY); }
                    }
                    else if (CollisionStepMovement.X < 0f)
                    {
                        for (int TileY = StartTileY; TileY <= EndTileY; ++TileY)
                        { Core.TilesToCheck[TilesToCheckCount++] = new Point(StartTileX, TileY); }
                    }

                    // The leading row again omits the corner tile already queued by the leading
                    // column.
                    if (CollisionStepMovement.Y > 0f)
                    { for (int TileX = (CollisionStepMovement.X >= 0f ? StartTileX : (StartTileX + 1)); TileX <= (CollisionStepMovement.X <= 0f ? EndTileX : (EndTileX - 1)); ++TileX) { Core.TilesToCheck[TilesToCheckCount++] = new Point(TileX, EndTileY); } }
                    else if (CollisionStepMovement.Y < 0f)
                    { for (int TileX = (CollisionStepMovement.X >= 0f ? StartTileX : (StartTileX + 1)); TileX <= (CollisionStepMovement.X <= 0f ? EndTileX : (EndTileX - 1)); ++TileX) { Core.TilesToCheck[TilesToCheckCount++] = new Point(TileX, StartTileY); } }


                    Resolved = true;


                    // Stops at the first tile that needs a correction, then restarts the pass with
                    // the moved box.
                    for (int TilesToCheckIndex = 0; TilesToCheckIndex < TilesToCheckCount && Resolved != false; ++TilesToCheckIndex)
                    {
                        int TilesX = Core.TilesToCheck[TilesToCheckIndex].X;
                        int TilesY = Core.TilesToCheck[TilesToCheckIndex].Y;

                        if (TileMap.Map[TilesX, TilesY].TileID != cTileMap.BLANK_TILE)
                        {
                            eTileSolidity TileToCheckSolidity = TileSet.TileList[TileMap.Map[TilesX, TilesY].TileID].Solidity;

                            if (TileToCheckSolidity == eTileSolidity.Solid) // A solid tile. Do MTV.
                            {
                                // Calc MTV per axis.
                                float MTV_X;
                                if (CollisionStepMovement.X > 0f) // Moving Right
                                { MTV_X = -(CollisionBox.X2 - (TilesX * TileWidth)); }
                                else // Moving Left
                                { MTV_X = ((TilesX + 1) * TileWidth) - CollisionBox.X1; }

                                float MTV_Y;
                                if (CollisionStepMovement.Y > 0f) // Moving Down
                                { MTV_Y = -(CollisionBox.Y2 - (TilesY * TileHeight)); }
                                else // Moving Up
                                { MTV_Y = ((TilesY + 1) * TileHeight) - CollisionBox.Y1; }




                                // The smaller depth-per-step ratio picks the axis to push along; a
                                // zero step on an axis makes that axis ineligible.
                                float RatioX = (CollisionStepMovement.X == 0f) ? float.MaxValue : Math.Abs(MTV_X / CollisionStepMovement.X);
                                float RatioY = (CollisionStepMovement.Y == 0f) ? float.MaxValue : Math.Abs(MTV_Y / CollisionStepMovement.Y);

                                // Solid neighbours behind the hit face mark it as internal, which
                                // forces resolution along the other axis.
                                if (CollisionStepMovement.X != 0f)
                                {
                                    if (CollisionStepMovement.Y > 0f)
                                    {
                                        if (TilesY - 1 >= 0 && TileMap.Map[TilesX, TilesY - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileAboveSolidity = TileSet.TileList[TileMap.Map[TilesX, TilesY - 1].TileID].Solidity;

                                            if (TileAboveSolidity == eTileSolidity.Solid)
                                            { RatioY = float.MaxValue; }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0f)
                                        if (TilesY + 1 < TileMap.Height && TileMap.Map[TilesX, TilesY + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileBelowSolidity = TileSet.TileList[TileMap.Map[TilesX, TilesY + 1].TileID].Solidity;

                                            if (TileBelowSolidity == eTileSolidity.Solid)
                                            { RatioY = float.MaxValue; }
                                        }
                                }
                                if (CollisionStepMovement.Y != 0f)
                                {
                                    if (CollisionStepMovement.X > 0f)
                                    {
                                        if (TilesX - 1 >= 0 && TileMap.Map[TilesX - 1, TilesY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileLeftSolidity = TileSet.TileList[TileMap.Map[TilesX - 1, TilesY].TileID].Solidity;

                                            if (TileLeftSolidity == eTileSolidity.Solid)
                                            { RatioX = float.MaxValue; }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0f)
                                        if (TilesX + 1 < TileMap.Width && TileMap.Map[TilesX + 1, TilesY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileRightSolidity = TileSet.TileList[TileMap.Map[TilesX + 1, TilesY].TileID].Solidity;

                                            if (TileRightSolidity == eTileSolidity.Solid)
                                            { RatioX = float.MaxValue; }
                                        }
                                }




                                // Ties resolve along Y, and the bias leaves the box just outside
                                // the tile so it is not queued again.
                                if (RatioX < RatioY)
                                { Location.X += (MTV_X + (CollisionStepMovement.X > 0f ? -Core.CollisionResponseBias : Core.CollisionResponseBias)); }
                                else
                                { Location.Y += (MTV_Y + (CollisionStepMovement.Y > 0f ? -Core.CollisionResponseBias : Core.CollisionResponseBias)); }

                                Resolved = false;
                                break;
                            }
                            else if (TileToCheckSolidity == eTileSolidity.OneWayTop) // A platform tile. Only do MTV along the Y axis if the object is hitting the platform from above.
                            {
                                if (CollisionStepMovement.Y > 0f)
                                {
                                    if (TilesY == EndTileY)
                                    {
                                        // Snapping onto the platform needs the bottom edge to have
                                        // started this step at or above the tile top.
                                        if (CollisionBox.Y2 - CollisionStepMovement.Y <= (TilesY * TileHeight))
                                        {
                                            // Back-projects X along the step to the crossing
                                            // point, then tests horizontal overlap there using the
                                            // local offsets.
                                            float X_AtIntersect = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (CollisionBox.Y2 - (TilesY * TileHeight));

                                            if ((X_AtIntersect + this.CollisionBox.X1 < (TilesX + 1) * TileWidth) && (X_AtIntersect + this.CollisionBox.X2 > TilesX * TileWidth))
                                            {
                                                Location.Y = (TilesY * TileHeight) - this.CollisionBox.Y2 - Core.CollisionResponseBias;

                                                Resolved = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // Refreshes the world box from the corrected Location before the next pass.
                    CollisionBox.Set(ref this.CollisionBox, ref Location);
                }
            }

            // Hands this struct by reference to each listed type's collection for
            // object-versus-object checks.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
                }
            }
        }

        public void Internal_Update() { Update(); }
        public void Internal_LateUpdate() { }

        public void Internal_UpdateWithCollisions()
        {
            // Captures the start position before Update, so only Update's changes become movement.
            OldLocation = Location;

            Update();

            // A teleport clears the pending movement so the jump is not swept for collisions.
            if (Teleport)
            {
                Teleport = false;

                OldLocation = Location;
            }

            // Divides the frame's movement evenly by Core.NumberOfCollisionSteps, or gives zero if
            // nothing moved.
            CollisionStepMovement = (Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Draw reads Display.LocalLocation, so it is set first.
            Display.LocalLocation = Location;

            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
		}
        #endregion
    }
}
