/*
 * A sword hitbox game object for the Quail2D engine. Each update it jumps straight to the point
 * held in target. While it is hurtful, its pushback is copied to the player object it belongs to,
 * and each new hurtful period gets a fresh attack number. The engine calls these methods in a
 * fixed order. Internal_Initialize runs once. Internal_UpdateWithCollisions records where the box
 * started and how far it moved. The engine then rewinds it with Internal_PrepareForCollision and
 * moves it in steps, with Internal_CheckForCollisions pushing the box out of solid tiles and then
 * testing it against other object types.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oSwordBox : Quail2D.IGameObject<oSwordBox>
    {
        # region global variables
        public cSprite sprite;
        /// <summary>
        /// While true the box counts as dealing damage; when false, Update zeroes pushback and lets
        /// a new attack number be issued next time it turns true.
        /// </summary>
        public bool hurtful;
        /// <summary>
        /// An id for the current hurtful period, raised once at the start of each period so hits
        /// can be grouped per swing.
        /// </summary>
        public int attackNum;
        /// <summary>
        /// The attackNum value last seen while the box was not hurtful; a difference from attackNum
        /// means the current period already has its id.
        /// </summary>
        private int oldAttackNum;
        /// <summary>
        /// World position the box snaps to on every Update.
        /// </summary>
        public Vector2 target;
        /// <summary>
        /// Index of the owning object in tinyBCollection; -1 after Initialize means no owner.
        /// </summary>
        public int myMaster;
        public Vector2 power;
        public int sDamage;
        public float pushback;
        public bool canBreak;
        public bool hitSomething;
        #endregion
        #region required by engine
        private cGameObjectCollection<oSwordBox> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;
        private Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// Set this to true in the Update to teleport this game object, instead of the default behavior of doing a smooth transition between points
        /// </summary>
        public bool Teleport;
        /// <summary>
        /// Location of this game object
        /// </summary>
        public Vector2 Location;
        /// <summary>
        /// Area each instance occupies in it's respective layer
        /// </summary>
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;
        #endregion
        #region Default Function Code

        /// <summary>
        /// Runs from Internal_Initialize before OldLocation is recorded.
        /// </summary>
        private void Initialize()
        {
            this.myMaster = -1;
            this.oldAttackNum = -1;
            // A zero-size collision box until something else sizes it, so the world box covers
            // only the single point at Location.
            this.CollisionBox = new BoundingBox2D(0f, 0f, 0f, 0f);
        }
        
        /// <summary>
        /// Update always sets Teleport, so the box never slides between frames;
        /// Internal_UpdateWithCollisions then leaves it with zero step movement.
        /// </summary>
        private void Update()
        {
           
                Teleport = true;
                Location = target;
                if (hurtful == false)
                {
                    this.pushback = 0;
                }
                // Only a nonzero pushback is copied, so the owner's own pushback is left alone
                // between swings.
                if (this.pushback != 0 && myMaster == 0) { Game1.instance.tinyBCollection.GameObjectsList[this.myMaster].pushback = pushback; } //Can only control one player right now

                // Example: attackNum 5 and oldAttackNum 5. The first hurtful frame raises
                // attackNum to 6. Later hurtful frames see 6 against 5 and leave it unchanged. The
                // first non-hurtful frame sets oldAttackNum to 6, ready for the next swing.
                // Because oldAttackNum starts at -1, a hurtful frame before any non-hurtful one
                // issues no new id.
                if (hurtful==true && attackNum==oldAttackNum)
            {
                attackNum += 1;
            }
            else if (hurtful==false)
            {
                oldAttackNum = attackNum;
            }
            // Wraps the counter back to 0 once it passes 999999, keeping it far from int overflow.
            if (attackNum > 999999)
            {
                attackNum = 0;
            }
        }

        private void Draw()
        {
            _ = this.CollisionBox + Display.LocalLocation.Value;
        }
        #endregion
        #region Engine Code - DO NOT MODIFY!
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

        public void Internal_GetLocation (out Vector2 Location)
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

        public void Internal_Initialize(cGameObjectCollection<oSwordBox> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            this.PrevObjectIndex = -1;
            this.Teleport = true;
            // Initialize runs after Teleport is set and before OldLocation is taken, so any
            // location it sets counts as the starting point.
            Initialize();
            this.OldLocation = this.Location;
        }

        public void Internal_Kill()
        {
            

        }

        public void Internal_PrepareForCollision()
        {
            // Rewinds to the position from before Update so the stepped movement can be replayed
            // from the start.
            this.Location=this.OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            this.Location += this.CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // World-space box: CollisionBox offset by Location.
            BoundingBox2D BoundingBox = new BoundingBox2D(ref this.CollisionBox, ref this.Location);
            // Tile resolution runs only when the parent collection asks for it, the layer has a
            // tile map, and the box actually moved this step.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap cTileMap = Layer.TileMap;
                cTileSet cTileSet = cTileMap.TileSet;
                int cTileMap_Width = cTileSet.TileWidth;
                int cTileMap_Height = cTileSet.TileHeight;
                // Each push-out changes the box, so the tile scan repeats until a full pass finds
                // nothing to resolve.
                bool Resolved = false;
                while (!Resolved)
                {
                    // Box edges become tile indices by truncating division, then are clamped to
                    // the map. Example with 16-pixel tiles and a box from (10,5) to (40,20):
                    // columns 0 to 2, rows 0 to 1.
                    int xSmall = (int)BoundingBox.X1 / cTileMap_Width;
                    int ySmall = (int)BoundingBox.Y1 / cTileMap_Height;
                    int xBig = (int)BoundingBox.X2 / cTileMap_Width;
                    int yBig = (int)BoundingBox.Y2 / cTileMap_Height;
                    if (xSmall < 0)
                        xSmall = 0;
                    if (ySmall < 0)
                        ySmall = 0;
                    if (xBig >= cTileMap.Width)
                        xBig = cTileMap.Width - 1;
                    if (yBig >= cTileMap.Height)
                        yBig = cTileMap.Height - 1;

                    // Only the leading column and leading row are checked, so rows plus columns is
                    // enough room. In the example that is 2 + 3 = 5 slots, and moving right and
                    // down uses 4 of them.
                    int TilesToCheckCount = (yBig - ySmall + 1) + (xBig - xSmall + 1);
                    // Core.TilesToCheck is a shared buffer that only grows and is reused across
                    // objects.
                    if (Core.TilesToCheck.Length < TilesToCheckCount)
                        Core.TilesToCheck = new Point[TilesToCheckCount];

                    int NumberOfTilesToCheck = 0;
                    if (this.CollisionStepMovement.X > 0)
                    {
                        for (int yCheck = ySmall; yCheck <= yBig; yCheck++)
                            Core.TilesToCheck[NumberOfTilesToCheck++] = new Point(xBig, yCheck);
                    }
                    else if (this.CollisionStepMovement.X < 0)
                    {
                        for (int yCheck = ySmall; yCheck <= yBig; yCheck++)
                            Core.TilesToCheck[NumberOfTilesToCheck++] = new Point(xSmall, yCheck);
                    }
                    // When moving sideways as well, the corner tile is already in the column list,
                    // so the row loop leaves it out. In the example it covers columns 0 to 1 of
                    // row 1.
                    if (this.CollisionStepMovement.Y > 0)
                        for (int xCheck = (this.CollisionStepMovement.X >= 0 ? xSmall : xSmall + 1); xCheck <= (this.CollisionStepMovement.X <= 0 ? xBig : xBig - 1); xCheck++)
                            Core.TilesToCheck[NumberOfTilesToCheck++] = new Point(xCheck, yBig);
                    else if (this.CollisionStepMovement.Y < 0)
                        for (int xCheck = (this.CollisionStepMovement.X >= 0 ? xSmall : xSmall + 1); xCheck <= (this.CollisionStepMovement.X <= 0 ? xBig : xBig - 1); xCheck++)
                            Core.TilesToCheck[NumberOfTilesToCheck++] = new Point(xCheck, ySmall);

                    Resolved = true;
                    // The scan stops at the first tile that forces a push-out.
                    for (int i = 0; i < NumberOfTilesToCheck && Resolved != false; i++)
                    {
                        int xCheck = Core.TilesToCheck[i].X;
                        int yCheck = Core.TilesToCheck[i].Y;
                        if (cTileMap.Map[xCheck, yCheck].TileID != cTileMap.BLANK_TILE)
                        {
                            eTileSolidity eTileSolidity = cTileSet.TileList[(int)cTileMap.Map[xCheck, yCheck].TileID].Solidity;
                            if (eTileSolidity == Quail2D.eTileSolidity.Solid)
                            {
                                // Distance needed to move the box edge to the tile edge. Example:
                                // moving right with X2 = 40 into column 2 of 16-pixel tiles gives
                                // -(40 - 32) = -8.
                                float diffX;
                                if (this.CollisionStepMovement.X > 0)
                                    diffX = -(BoundingBox.X2 - xCheck * cTileMap_Width);
                                else
                                    diffX = (xCheck + 1) * cTileMap_Width - BoundingBox.X1;

                                float diffY;
                                if (this.CollisionStepMovement.Y > 0)
                                    diffY = -(BoundingBox.Y2 - yCheck * cTileMap_Height);
                                else
                                    diffY = (yCheck + 1) * cTileMap_Height - BoundingBox.Y1;

                                // How many steps of the current movement the overlap is worth on
                                // each axis; the axis with the smaller value is the one that gets
                                // resolved. An axis with no movement is never chosen.
                                float distanceX = this.CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(diffX / this.CollisionStepMovement.X);
                                float distanceY = this.CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(diffY / this.CollisionStepMovement.Y);

                                if (this.CollisionStepMovement.X != 0)
                                {
                                    if (this.CollisionStepMovement.Y > 0)
                                    {
                                        // If a solid tile sits directly above the one hit while
                                        // moving down, the hit is against a wall face, so vertical
                                        // resolution is ruled out.
                                        if (yCheck - 1 >= 0 && cTileMap.Map[xCheck, yCheck - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileSolidityTop = cTileSet.TileList[(int)cTileMap.Map[xCheck, yCheck - 1].TileID].Solidity;
                                            if (TileSolidityTop == Quail2D.eTileSolidity.Solid)
                                            {
                                                distanceY = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (this.CollisionStepMovement.Y < 0)
                                    {
                                        if (yCheck + 1 < cTileMap.Height && cTileMap.Map[xCheck, yCheck + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileSolidityBottom = cTileSet.TileList[(int)cTileMap.Map[xCheck, yCheck + 1].TileID].Solidity;
                                            if (TileSolidityBottom == Quail2D.eTileSolidity.Solid)
                                            {
                                                distanceY = float.MaxValue;
                                            }
                                        }
                                    }
                                }
                                if (this.CollisionStepMovement.Y != 0)
                                {
                                    if (this.CollisionStepMovement.X > 0)
                                    {
                                        // Same idea on the other axis: a solid neighbour on the
                                        // side the box comes from means a floor or ceiling
                                        // surface, so horizontal resolution is ruled out.
                                        if (xCheck - 1 >= 0 && cTileMap.Map[xCheck - 1, yCheck].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileSolidityLeft = cTileSet.TileList[(int)cTileMap.Map[xCheck - 1, yCheck].TileID].Solidity;
                                            if (TileSolidityLeft == Quail2D.eTileSolidity.Solid)
                                            {
                                                distanceX = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (this.CollisionStepMovement.X < 0)
                                    {
                                        if (xCheck + 1 < cTileMap.Width && cTileMap.Map[xCheck + 1, yCheck].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileSolidityRight = cTileSet.TileList[(int)cTileMap.Map[xCheck + 1, yCheck].TileID].Solidity;
                                            if (TileSolidityRight == Quail2D.eTileSolidity.Solid)
                                            {
                                                distanceX = float.MaxValue;
                                            }
                                        }
                                    }
                                }
                                // Pushes the box out along the chosen axis, going
                                // CollisionResponseBias further so it ends just clear of the tile.
                                if (distanceX < distanceY)
                                    this.Location.X += diffX + (this.CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                else
                                    this.Location.Y += diffY + (this.CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                                // The box has moved, so the scan starts again with a rebuilt
                                // bounding box.
                                Resolved = false;
                                break;
                            }
                            else if (eTileSolidity == Quail2D.eTileSolidity.OneWayTop &&
                                this.CollisionStepMovement.Y > 0 && yCheck == yBig && BoundingBox.Y2 - this.CollisionStepMovement.Y <= yCheck * cTileMap_Height)
                            {
                                // Traces the movement back to find the X position at the moment
                                // the box bottom crossed the tile top, so landing is judged at the
                                // point of contact rather than the end of the step.
                                float Xat = this.Location.X - (this.CollisionStepMovement.X / this.CollisionStepMovement.Y) * (BoundingBox.Y2 - yCheck * cTileMap_Height);
                                if (Xat + this.CollisionBox.X1 < cTileMap_Width * (xCheck + 1) && Xat + this.CollisionBox.X2 > cTileMap_Width * xCheck)
                                {
                                    // Puts the box bottom just above the tile top.
                                    this.Location.Y = yCheck * cTileMap_Height - this.CollisionBox.Y2 - Core.CollisionResponseBias;
                                    Resolved = false;
                                }
                            }
                        }
                    }
                    // Rebuilds the world box from the updated Location for the next pass.
                    BoundingBox.Set(ref CollisionBox, ref Location);
                }
            }

            // Object collisions are handed to the collection of each listed type, passing this box
            // by reference.
            if (ParentCollection.CollideWithObjectTypes != null)
                foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer<oSwordBox>(ref this, ObjectIndex, LayerIndex);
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
            // Location before Update, used to measure how far Update moved the box.
            this.OldLocation = this.Location;
            
            Update();

            // A teleport drops the travelled distance, so no stepped movement or tile sweep
            // happens on the jump.
            if (Teleport)
            {
                Teleport = false;
                this.OldLocation = this.Location;
        }
        
            // Splits the move into equal steps. Example: a 12-pixel move with 4 collision steps
            // gives 3 pixels per step.
            CollisionStepMovement = (this.Location != OldLocation ? (this.Location - this.OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero);
        }

        public void Internal_Draw()
        {
            // Set before Draw so drawing code can read the object's position through Display.
            Display.LocalLocation = this.Location;       
            Draw();
        }
        #endregion
        #region Add your own methods here!
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, Quail2D.IGameObject<U>
        {
        }
        #endregion
    }
}
