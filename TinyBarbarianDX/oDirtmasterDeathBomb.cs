/*
 * Drives a value-type game object that gives out a new attack number each time its hurtful flag
 * turns on, together with the engine code that moves it through a tile map and past other objects.
 * The collision methods fit together in this sequence. Internal_UpdateWithCollisions saves
 * OldLocation, runs Update and divides the movement into CollisionStepMovement.
 * Internal_PrepareForCollision rewinds to OldLocation, and each Internal_DoCollisionStepMovement
 * then Internal_CheckForCollisions pair advances one slice, pushes the box out of solid and
 * one-way tiles, and then lets other collections test against it. Internal_Initialize has to run
 * before these, because the collision checks read the ParentCollection and Layer it stores.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;
//GLOBAL_USINGS
//END_GLOBAL_USINGS
namespace TinyBarbarianDX
{
	public struct oDirtmasterDeathBomb : IGameObject<oDirtmasterDeathBomb>
	{


//USER_CODE_INIT

		


        public Vector2 target;
        public Vector2 power;
        public int sDamage;



        public cSprite sprite;

        /// <summary>
        /// When Update sees this switch from false to true, it bumps attackNum by one.
        /// </summary>
        public bool hurtful;
        public int attackNum;
        /// <summary>
        /// Holds attackNum as of the last non-hurtful frame. Because it starts at -1, a first
        /// hurtful phase that begins before any non-hurtful frame leaves attackNum unchanged, since
        /// the two values can't match.
        /// </summary>
        private int oldAttackNum;

        public int id;

        /// <summary>
        /// Runs from Internal_Initialize before OldLocation is captured. The zero-size CollisionBox
        /// makes tile checks look only at the tile under Location.
        /// </summary>
        void Initialize()
        {
            oldAttackNum = -1;
            CollisionBox = new BoundingBox2D(0f, 0f, 0f, 0f);
        }

        void Update()
        {

            

            
            

            // Example: attackNum 5 while not hurtful sets oldAttackNum to 5. The first hurtful
            // frame finds them equal and makes attackNum 6. Later hurtful frames see 6 against 5
            // and leave it alone, until a non-hurtful frame copies 6 across and the next hurtful
            // frame yields 7.
            if (hurtful && attackNum == oldAttackNum)
                attackNum += 1;
            else if (!hurtful)
            {
                oldAttackNum = attackNum;
            }

            // Bounds the counter: once it passes 999999 it restarts at 0.
            if(attackNum > 999999)
            {
                attackNum = 0;
            }

        }

        /// <summary>
        /// Internal_Draw sets Display.LocalLocation to Location just before calling this.
        /// </summary>
        void Draw()
        {


            _ = CollisionBox + Display.LocalLocation.Value;
			
		
		}
        
//END_USER_CODE
        //Used by game-library code.  Shouldn't be modified directly.
        private cGameObjectCollection<oDirtmasterDeathBomb> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Position at the start of the frame's movement. It is the rewind target for
        /// Internal_PrepareForCollision, and tile checks only run while Location differs from it.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// One slice of the frame's movement, (Location - OldLocation) /
        /// Core.NumberOfCollisionSteps. Its signs decide which tile edges are tested and which way
        /// a push goes.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// When set, the next Internal_UpdateWithCollisions treats the move as a jump and clears
        /// the flag.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        /// <summary>
        /// Offsets from Location, with X2,Y2 as the right and bottom edges and Y growing downward,
        /// as the tile code assumes. Internal_CheckForCollisions adds Location to these offsets to
        /// get world coordinates.
        /// </summary>
        public BoundingBox2D CollisionBox;

        //Methods implemented for IGameObject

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
        /// Binds the collection and layer that the collision code dereferences and resets
        /// PrevObjectIndex to -1. It also sets Teleport so the first Internal_UpdateWithCollisions
        /// does not sweep from the default position.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oDirtmasterDeathBomb> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            PrevObjectIndex = -1;
            Teleport = true;

            Initialize();

            // Taken after Initialize, so any Location that Initialize sets counts as the starting
            // point.
            OldLocation = Location;
        }
        public void Internal_Kill()
        {
        }
        public void Internal_PrepareForCollision()
        {
            // Rewinds to the frame's start. Adding CollisionStepMovement NumberOfCollisionSteps
            // times afterwards lands back where Update left the object, so the sweep covers the
            // same path in slices.
            Location = OldLocation;
        }
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // World-space box: CollisionBox offsets plus Location. Tile resolution below runs only
            // when the collection enables it, the layer has a map, and the object is away from
            // OldLocation.
            BoundingBox2D tmpCollisionBox = new BoundingBox2D(Location.X + CollisionBox.X1, Location.Y + CollisionBox.Y1, Location.X + CollisionBox.X2, Location.Y + CollisionBox.Y2);


            //Do collisions with the tile map
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {

                //Do tile collisions
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;

                bool NoMoreCollisions = false;
                // Each pass rebuilds the tile range from the current box and applies at most one
                // push. Passes repeat until one pushes nothing.
                while (NoMoreCollisions == false)
                {
                    // The cast comes before the division, so this is integer division: an X1 of
                    // 37.9 with 16-pixel tiles gives 37 / 16, which is column 2. Small negative
                    // coordinates also give 0, because the cast truncates toward zero.
                    int TileX1 = (int)tmpCollisionBox.X1 / TileWidth;
                    int TileY1 = (int)tmpCollisionBox.Y1 / TileHeight;
                    int TileX2 = (int)tmpCollisionBox.X2 / TileWidth;
                    int TileY2 = (int)tmpCollisionBox.Y2 / TileHeight;

                    // Raises the low ends and lowers the high ends so the indices stay inside the
                    // map.
                    if (TileX1 < 0)
                        TileX1 = 0;
                    if (TileY1 < 0)
                        TileY1 = 0;
                    if (TileX2 >= TileMap.Width)
                        TileX2 = TileMap.Width - 1;
                    if (TileY2 >= TileMap.Height)
                        TileY2 = TileMap.Height - 1;

                    // The selection below queues at most one column plus one row, and the scratch
                    // buffer is sized for that.
                    int TilesToCheckLength = ((TileY2 - TileY1) + 1) + ((TileX2 - TileX1) + 1);
                    // Grows the Core scratch array only when it is too small; it is never shrunk
                    // here.
                    if (Core.TilesToCheck.Length < TilesToCheckLength)
                        Core.TilesToCheck = new Point[TilesToCheckLength];

                    int TilesToCheckIndex = 0;

                    //Determine which tiles should be checked
                    //Push right
                    if (CollisionStepMovement.X > 0)
                    {

                        // Moving right, only the leading column at TileX2 is queued; moving left,
                        // only TileX1.
                        for (int TileY = TileY1; TileY <= TileY2; TileY++)
                            Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileX2, TileY);

                    }
                    //Push left
                    else if (CollisionStepMovement.X < 0)
                    {

                        for (int TileY = TileY1; TileY <= TileY2; TileY++)
                            Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileX1, TileY);

                    }

                    //Push down
                    if (CollisionStepMovement.Y > 0)
                    {

                        // When the object also moves sideways, the row skips the corner tile the
                        // column already queued. Example: columns 3..5 and rows 7..8, moving right
                        // and down, queues (5,7) and (5,8), then (3,8) and (4,8).
                        int TmpTileX1 = CollisionStepMovement.X >= 0 ? TileX1 : TileX1 + 1;
                        for (int TileX = TmpTileX1; TileX <= (CollisionStepMovement.X <= 0 ? TileX2 : TileX2 - 1); TileX++)
                            Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileX, TileY2);

                    }
                    //Push up
                    else if (CollisionStepMovement.Y < 0)
                    {

                        int TmpTileX1 = CollisionStepMovement.X >= 0 ? TileX1 : TileX1 + 1;
                        for (int TileX = TmpTileX1; TileX <= (CollisionStepMovement.X <= 0 ? TileX2 : TileX2 - 1); TileX++)
                            Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileX, TileY1);

                    }

                    //Do collisions
                    NoMoreCollisions = true;
                    // The loop condition stops the scan as soon as any tile has pushed the object.
                    for (int i = 0; i < TilesToCheckIndex && NoMoreCollisions != false; i++)
                    {
                        int TileX = Core.TilesToCheck[i].X;
                        int TileY = Core.TilesToCheck[i].Y;

                        // Blank tiles are skipped before TileList is indexed by their ID.
                        if (TileMap.Map[TileX, TileY].TileID != cTileMap.BLANK_TILE)
                        {

                            eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;
                            if (TileSolidity == eTileSolidity.Solid)
                            {

                                //Determine which side to move the object to
                                float BestDistanceX;
                                // Distance that brings the box's leading edge to the tile's near
                                // edge. It is negative when moving right or down and positive
                                // otherwise: a right edge at 33 against a tile starting at 32
                                // gives -1.
                                if (CollisionStepMovement.X > 0)
                                    BestDistanceX = -(tmpCollisionBox.X2 - (TileX * TileWidth));
                                else
                                    BestDistanceX = ((TileX + 1) * TileWidth) - tmpCollisionBox.X1;

                                float BestDistanceY;
                                if (CollisionStepMovement.Y > 0)
                                    BestDistanceY = -(tmpCollisionBox.Y2 - (TileY * TileHeight));
                                else
                                    BestDistanceY = ((TileY + 1) * TileHeight) - tmpCollisionBox.Y1;

                                // Divides each distance by that axis's step, giving how many steps
                                // the push would undo; the axis with the smaller value is pushed.
                                // An axis with no movement gets float.MaxValue. Example: step (2,
                                // 4) with distances -1 and -3 gives 0.5 and 0.75, so the push is
                                // horizontal.
                                float ScaledDistanceX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(BestDistanceX / CollisionStepMovement.X);
                                float ScaledDistanceY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(BestDistanceY / CollisionStepMovement.Y);

                                //Don't push in certain directions (to avoid pushing off walls)
                                if (CollisionStepMovement.X != 0)
                                {
                                    // A solid tile directly above a tile hit while moving down, or
                                    // directly below one hit while moving up, would sit where a
                                    // vertical push ends. So the vertical push is ruled out, and
                                    // the horizontal one is used.
                                    if (CollisionStepMovement.Y > 0)
                                    {

                                        if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileAboveSolidity = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;
                                            if (TileAboveSolidity == eTileSolidity.Solid)
                                                ScaledDistanceY = float.MaxValue;
                                        }

                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {

                                        if (TileY + 1 < TileMap.Height && TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileBelowSolidity = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;
                                            if (TileBelowSolidity == eTileSolidity.Solid)
                                                ScaledDistanceY = float.MaxValue;
                                        }

                                    }
                                }
                                // The same rule sideways: while moving vertically, a solid
                                // neighbour on the side the horizontal push heads toward rules
                                // that push out.
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {

                                        if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileLeftSolidity = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;
                                            if (TileLeftSolidity == eTileSolidity.Solid)
                                                ScaledDistanceX = float.MaxValue;
                                        }

                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {

                                        if (TileX + 1 < TileMap.Width && TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileRightSolidity = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;
                                            if (TileRightSolidity == eTileSolidity.Solid)
                                                ScaledDistanceX = float.MaxValue;
                                        }

                                    }
                                }

                                // Ties go to the vertical axis. The bias is applied against the
                                // direction of movement, so the box ends CollisionResponseBias
                                // clear of the tile edge.
                                if (ScaledDistanceX < ScaledDistanceY)
                                {
                                    Location.X += BestDistanceX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                else
                                {
                                    Location.Y += BestDistanceY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                NoMoreCollisions = false;
                                // After one push the tile range is out of date, so the scan stops
                                // and the while loop rebuilds the box and starts over.
                                break;

                            }
                            else if (TileSolidity == eTileSolidity.OneWayTop)
                            {

                                // A one-way tile stops only downward motion. It does so only when
                                // the tile is in the bottom row of the range and the box's bottom
                                // edge was at or above the tile top before this step. Example:
                                // step Y 4, bottom 50, tile top 48 gives 46 <= 48, so the box
                                // lands.
                                if (CollisionStepMovement.Y > 0 && TileY == TileY2 && (tmpCollisionBox.Y2 - CollisionStepMovement.Y) <= (TileY * TileHeight))
                                {

                                    // Backs X up along the step direction to where the bottom edge
                                    // crossed the tile top: step (2, 4) with a 2-pixel overshoot
                                    // gives Location.X - 1. The landing counts only if the box at
                                    // that X overlaps the tile horizontally.
                                    float CollisionX = Location.X - ((CollisionStepMovement.X / CollisionStepMovement.Y) * (tmpCollisionBox.Y2 - (TileY * TileHeight)));
                                    if (((CollisionX + CollisionBox.X1) < ((TileX + 1) * TileWidth)) && ((CollisionX + CollisionBox.X2) > (TileX * TileWidth)))
                                    {

                                        // Puts the bottom edge CollisionResponseBias above the
                                        // tile top and leaves X as it is. Clearing
                                        // NoMoreCollisions ends the for scan and forces another
                                        // while pass.
                                        Location.Y = (TileY * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                        NoMoreCollisions = false;

                                    }
                                }
                            }
                        }
                    }

                    // Recomputes the world box from the possibly moved Location before the next
                    // pass.
                    tmpCollisionBox.Set(ref CollisionBox, ref Location);
                }
            }

            //Do collision with other game objects
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Each listed type's collection receives this instance by ref, so any change it
                // makes lands on this object rather than on a copy.
                foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer<oDirtmasterDeathBomb>(ref this, ObjectIndex, LayerIndex);
            }

            

            
        }
        /// <summary>
        /// Runs Update without touching OldLocation or CollisionStepMovement, so neither value
        /// reflects moves made here.
        /// </summary>
        public void Internal_Update()
        {
            Update();
        }
        public void Internal_LateUpdate()
        {

        }
        public void Internal_UpdateWithCollisions()
        {
            // Captured before Update so that the movement Update makes can be measured.
            OldLocation = Location;

            Update();

            // A teleport collapses the move: OldLocation catches up, the step becomes zero, and
            // the jump is not swept through tiles. Clearing the flag limits this to one frame.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }

            // Example: a move of (12, -6) with NumberOfCollisionSteps 3 gives steps of (4, -2).
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }
        public void Internal_Draw()
        {
            // Lets Draw work relative to the object's own position.
            Display.LocalLocation = Location;
            Draw();
        }
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
        }
	}
}
