#region File Description
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using Quail2D; 
#endregion

namespace TinyBarbarianDX
{
    /// <summary>
    /// A spike hazard held by value in its collection; hits are handed to other objects through
    /// Collide.
    /// </summary>
    public struct oSpike : IGameObject<oSpike>
    {
        #region Fields
        private int scale;
        public Vector2 power;
        private bool handled; 

        public bool ceiling,spikeBush;
        cSprite sprite;
        #endregion

        #region GameObject Members
        private cGameObjectCollection<oSpike> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;
        private Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;
        #endregion

        #region Custom Methods
        private void Initialize()
        {
            scale = Game1.instance.scale;

            // Knockback handed to whatever is hit; with scale 2 this is (80, -100).
            power = new Vector2(40*scale, -50*scale); 

            // Floor spike box: with scale 2 it spans -14..14 across and -16..0 down, so it sits
            // above Location.
            CollisionBox = new BoundingBox2D(-7 * scale, -8 * scale, 7 * scale, 0);
            if (ceiling)
            {
                // A ceiling spike's box hangs below Location, and it gives no vertical knockback.
                CollisionBox = new BoundingBox2D(-7 * scale, 0, 7 * scale, 4*scale);
                power.Y = 0;  
            }
            // Checked after ceiling, so a bush always uses this box, whatever ceiling is set to.
            if (spikeBush)
            {
                CollisionBox = new BoundingBox2D(-14 * scale, -14 * scale, 14 * scale, 14 * scale);
                // Needs Layer to be set first, which Internal_Initialize does before calling
                // Initialize. The cell is found by dividing Location by 48.
                Layer.TileMap.Map[(int)Location.X / 48, (int)Location.Y / 48].TileID =0; 
                sprite = new cSprite();
                sprite.Init(Game1.instance.objects48x48, 0, 0, 6); 
            }
        }

        private void Update()
        {
            // Reset each update so a spike hits oTinyB at most once per update. Once set, every
            // later Collide call that update returns early, cats and bees included.
            handled = false; 
            if (spikeBush)
            {
                sprite.Update();
                sprite.SetBoundingBox(ref BoundingBox); 
            }
        }

        private void Draw()
        {
            if (spikeBush)
            {
                sprite.Draw(); 
            }
            BoundingBox2D DrawCollisionBox = CollisionBox + Display.LocalLocation.GetValueOrDefault();
        }

        private void Collide<U>(ref U GameObject, int ObjectIndex)
            where U : struct, IGameObject<U>
        {
            if (handled)
            {
                return; 
            }

            if (GameObject.GetType() == typeof(oTinyB))
            {
                // Only hits when the target is not invincible, not already hit and not dead.
                if(!Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible &&
                !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit &&
                !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead ) 
                {
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power,Location); 
                handled = true;  
                }
            }

            if (GameObject.GetType() == typeof(oCat))
            {
                // Cats and bees are hit only while ride is true. Their hits do not set handled, so
                // they can be hit again in the same update.
                if (Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location); 
                }
            }
            if (GameObject.GetType() == typeof(oBee))
            {
                if (Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }
        }
        #endregion

        #region Interface for cGameObject to access private data members
        /// <summary>
        /// Internal_GetPrevObjectIndex: 
        /// Returns the index of the game object that this game object
        /// replaced/reused. For instance, if GameObjectCollection.AddGameObject()
        /// swaps the positions of two objects so that the new object is in the
        /// position of an old object, this would return the index of the game
        /// object that was at the position in the list that this object had been
        /// moved to. If it returns -1, this game object hasn't replaced another one.
        /// </summary>
        /// <returns>Returns the index of the game object that this game object
        /// replaced and caused this game object to be moved.</returns>
        public int Internal_GetPrevObjectIndex()
        {
            return PrevObjectIndex;
        }

        /// <summary>
        /// Internal_SetPrevObjectIndex: 
        /// Sets the index of the game object that this game object
        /// replaced/reused. For instance, if GameObjectCollection.AddGameObject()
        /// swaps the positions of two objects so that the new object is in the
        /// position of an old object, this would be the index of the game
        /// object that was at the position in the list that this object has been
        /// moved to. The default value is -1, meaning this game object hasn't 
        /// replaced another one, and this method would only change this.
        /// </summary>
        /// <param name="PrevObjectIndex">The object's index value</param>
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
        {
            this.PrevObjectIndex = PrevObjectIndex;
        }

        /// <summary>
        /// Internal_GetDestroy: returns whether or not this game object should 
        /// be destroyed.
        /// </summary>
        /// <returns>Returns whether or not to destroy this object.</returns>
        public bool Internal_GetDestroy()
        {
            return Destroy;
        }

        /// <summary>
        /// Internal_GetTeleport: returns whether or not this game object has 
        /// been teleported (its location changes manually).
        /// </summary>
        /// <returns>Returns whether or not it's been teleported.</returns>
        public bool Internal_GetTeleport()
        {
            return Teleport;
        }

        /// <summary>
        /// Internal_GetLocation: returns this game object's location.
        /// </summary>
        /// <param name="Location">This game object's location</param>
        public void Internal_GetLocation(out Vector2 Location)
        {
            Location = this.Location;
        }

        /// <summary>
        /// Internal_GetBoundingBox: returns this game object's bounding box.
        /// </summary>
        /// <param name="BoundingBox">This game object's bounding box</param>
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox)
        {
            BoundingBox = this.BoundingBox;
        }

        /// <summary>
        /// Internal_GetCollisionBox: returns this game object's collision box.
        /// </summary>
        /// <param name="CollisionBox">This game object's collision box.</param>
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox)
        {
            CollisionBox = this.CollisionBox;
        }

        /// <summary>
        /// Internal_GetParentCollection: returns the collection that this game
        /// object belongs to.
        /// </summary>
        /// <returns>Returns the collection that this game object belongs to</returns>
        public cGameObjectCollectionBase Internal_GetParentCollection()
        {
            return ParentCollection;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Internal_Initialize: initializes to a default state.
        /// </summary>
        /// <param name="ParentCollection">The game object collection
        /// that this game object belongs to</param>
        /// <param name="Layer">The layer that this game object is on</param>
        public void Internal_Initialize(cGameObjectCollection<oSpike> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;

            // -1 means this object has not replaced another one.
            PrevObjectIndex = -1;

            // Makes the first Internal_UpdateWithCollisions reset OldLocation to Location, so the
            // first step movement is zero instead of a jump from the earlier stored location.
            Teleport = true;

            Initialize();

            // Matching OldLocation to Location keeps the tile check from running until the spike
            // actually moves.
            OldLocation = this.Location;
        }

        /// <summary>
        /// Internal_Kill: the method that gets called when this object is killed,
        /// whether it's just removed or whatever
        /// </summary>
        public void Internal_Kill()
        {

        }

        public void Internal_PrepareForCollision()
        {
            // Rewinds to the start of the update so the movement can be replayed in collision
            // steps.
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            // Called once per collision step; NumberOfCollisionSteps calls add back the whole
            // movement.
            Location += CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {           
            BoundingBox2D BoundingBoxAfterCollisionStepMovement = new BoundingBox2D(ref CollisionBox, ref Location);
            // Tile checks only run when the spike moved since the last update.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;

                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;

                bool Resolved = false;
                // Repeats until a pass finds nothing to push out of.
                while (!Resolved)
                {
                    // Casting then dividing truncates toward zero, so with 48-pixel tiles an edge
                    // at -5 maps to column 0 while one at -50 maps to -1; the clamps below catch
                    // the second case.
                    int CollisionBoxLeft = (int)BoundingBoxAfterCollisionStepMovement.X1 / TileWidth;
                    int CollisionBoxTop = (int)BoundingBoxAfterCollisionStepMovement.Y1 / TileHeight;
                    int CollisionBoxRight = (int)BoundingBoxAfterCollisionStepMovement.X2 / TileWidth;
                    int CollisionBoxBottom = (int)BoundingBoxAfterCollisionStepMovement.Y2 / TileHeight;

                    if (CollisionBoxLeft < 0)
                    {
                        CollisionBoxLeft = 0;
                    }
                    if (CollisionBoxTop < 0)
                    {
                        CollisionBoxTop = 0;
                    }
                    if (CollisionBoxRight >= TileMap.Width)
                    {
                        CollisionBoxRight = TileMap.Width - 1;
                    }
                    if (CollisionBoxBottom >= TileMap.Height)
                    {
                        CollisionBoxBottom = TileMap.Height - 1;
                    }

                    // Slots for one full column plus one full row of the box; a box over columns
                    // 2..3 and rows 5..7 needs 3 + 2 = 5. The shared buffer only ever grows.
                    int NumTilesToCheck = (CollisionBoxBottom - CollisionBoxTop + 1) + (CollisionBoxRight - CollisionBoxLeft + 1);
                    if (Core.TilesToCheck.Length < NumTilesToCheck)
                    {
                        Core.TilesToCheck = new Point[NumTilesToCheck];
                    }
                    int NextIndex = 0;
                    if (CollisionStepMovement.X > 0)
                    {
                        //Check collisions with tiles on the right edge
                        for (int y = CollisionBoxTop; y <= CollisionBoxBottom; y++)
                        {
                            Core.TilesToCheck[NextIndex++] = new Point(CollisionBoxRight, y);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        //Check collisions with tiles on the left edge
                        for (int y = CollisionBoxTop; y <= CollisionBoxBottom; y++)
                        {
                            Core.TilesToCheck[NextIndex++] = new Point(CollisionBoxLeft, y);
                        }
                    }
                    if (CollisionStepMovement.Y > 0)
                    {
                        //Check collisions with tiles on the bottom edge
                        for (int x = (CollisionStepMovement.X >= 0) ? CollisionBoxLeft : CollisionBoxLeft + 1; x <= ((CollisionStepMovement.X <= 0) ? CollisionBoxRight : CollisionBoxRight - 1); x++)
                        {
                            Core.TilesToCheck[NextIndex++] = new Point(x, CollisionBoxBottom);
                        }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        //Check collisions with tiles on the top edge
                        for (int x = (CollisionStepMovement.X >= 0) ? CollisionBoxLeft : CollisionBoxLeft + 1; x <= ((CollisionStepMovement.X <= 0) ? CollisionBoxRight : CollisionBoxRight - 1); x++)
                        {
                            Core.TilesToCheck[NextIndex++] = new Point(x, CollisionBoxTop);
                        }
                    }

                    Resolved = true;
                    for (int i = 0; i < NextIndex && Resolved != false; i++)
                    {
                        //Check collisions with tiles
                        int TileX = Core.TilesToCheck[i].X;
                        int TileY = Core.TilesToCheck[i].Y;
                        if (TileMap.Map[TileX, TileY].TileID != cTileMap.BLANK_TILE)
                        {
                            //Tile isn't empty; Does it have collision?
                            eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;
                            if (TileSolidity == eTileSolidity.Solid)
                            {
                                //Solid tile!
                                //Step back so that our leading edge is right at its edge
                                float XDistToTile;
                                // Moving right, this is negative and backs the right edge onto the
                                // tile's left edge: X2 = 100, TileX = 2, TileWidth = 48 gives
                                // -(100 - 96) = -4.
                                if (CollisionStepMovement.X > 0)
                                {
                                    //Use right corners
                                    XDistToTile = -(BoundingBoxAfterCollisionStepMovement.X2 - TileX * TileWidth);
                                }
                                else
                                {
                                    //Use left corners
                                    XDistToTile = ((TileX + 1) * TileWidth) - BoundingBoxAfterCollisionStepMovement.X1;
                                }
                                float YDistToTile;
                                if (CollisionStepMovement.Y > 0)
                                {
                                    //Use bottom corners
                                    YDistToTile = -(BoundingBoxAfterCollisionStepMovement.Y2 - TileY * TileHeight);
                                }
                                else
                                {
                                    //Use top corners
                                    YDistToTile = ((TileY + 1) * TileHeight) - BoundingBoxAfterCollisionStepMovement.Y1;
                                }

                                // Distance divided by per-step movement gives how many steps ago
                                // each edge was crossed; an axis with no movement gets
                                // float.MaxValue so it is never chosen. On a tie the Y branch
                                // below wins.
                                float XStepsToTile = (CollisionStepMovement.X == 0) ? float.MaxValue : Math.Abs(XDistToTile / CollisionStepMovement.X);
                                float YStepsToTile = (CollisionStepMovement.Y == 0) ? float.MaxValue : Math.Abs(YDistToTile / CollisionStepMovement.Y);

                                //Check to see if we're moving in to a corner, and if so, we need to adjust our side
                                if (CollisionStepMovement.X != 0)
                                {
                                    // Moving down into a tile with solid ground directly above it
                                    // means the hit is on its side, so the Y push-out is ruled out
                                    // and X is resolved instead.
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity AboveSolidity = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;
                                            if (AboveSolidity == eTileSolidity.Solid)
                                            {
                                                YStepsToTile = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (TileY + 1 < TileMap.Height)
                                        {
                                            if (TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity BelowSolidity = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;
                                                if (BelowSolidity == eTileSolidity.Solid)
                                                {
                                                    YStepsToTile = float.MaxValue;
                                                }
                                            }
                                        }
                                    }
                                }

                                if (CollisionStepMovement.Y != 0)
                                {
                                    // Moving sideways into a tile whose left neighbour is solid
                                    // means the box is landing on a floor, so the X push-out is
                                    // ruled out and Y is resolved instead.
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity LeftSolidity = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;
                                            if (LeftSolidity == eTileSolidity.Solid)
                                            {
                                                XStepsToTile = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (TileX + 1 < TileMap.Width)
                                        {
                                            if (TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity RightSolidity = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;
                                                if (RightSolidity == eTileSolidity.Solid)
                                                {
                                                    XStepsToTile = float.MaxValue;
                                                }
                                            }
                                        }
                                    }
                                }


                                //Hit this tile first, so set to edge of tile
                                if (XStepsToTile < YStepsToTile)    //X collision occurs first
                                {
                                    //Adjust so it's right on the X edge
                                    Location.X += XDistToTile + ((CollisionStepMovement.X > 0) ? -Core.CollisionResponseBias : (Core.CollisionResponseBias));
                                }
                                else    //Y collision occurs first
                                {
                                    //Adjust so it's right on the Y edge
                                    Location.Y += YDistToTile + ((CollisionStepMovement.Y > 0) ? -Core.CollisionResponseBias : (Core.CollisionResponseBias));
                                }
                                // CollisionResponseBias leaves a small gap so the next pass does
                                // not find this same tile again. Resolved false forces another
                                // pass with the rebuilt box, as one push-out can uncover a
                                // different tile.
                                Resolved = false;
                                break;
                            }
                            else if (TileSolidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && TileY == CollisionBoxBottom)
                            {
                                //Check if it started above tile
                                if (BoundingBoxAfterCollisionStepMovement.Y2 - CollisionStepMovement.Y <= TileY * TileHeight)
                                {
                                    //Check whether or not it hit the tile
                                    float CollisionBoxX = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (BoundingBoxAfterCollisionStepMovement.Y2 - TileY * TileHeight);
                                    // The X position at the moment the box bottom crossed the tile
                                    // top, found by tracing back along the step. Y movement is
                                    // known to be positive here, so the division is never by zero.
                                    if (CollisionBoxX + CollisionBox.X1 < (TileX + 1) * TileWidth && CollisionBoxX + CollisionBox.X2 > TileX * TileWidth)
                                    {
                                        //Process collision
                                        Location.Y = (TileY * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                        // Unlike the solid case there is no break, so the rest of
                                        // this pass still checks the remaining tiles against the
                                        // snapped location.
                                        Resolved = false;
                                    }
                                }
                            }
                        }
                    }
                    // Location may have moved, so the world-space box is rebuilt before the next
                    // pass.
                    BoundingBoxAfterCollisionStepMovement.Set(ref CollisionBox, ref Location);
                }
            }
            // Object collisions are run by each target type's collection, which is given this
            // spike by reference.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type CollectionType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[CollectionType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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
            // Taken before Update so the difference afterwards is exactly the movement Update
            // made.
            OldLocation = Location;
            Update();

            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            // Movement split into equal steps: moving (12, -6) with 3 collision steps gives (4,
            // -2) per step.
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Draw reads Display.LocalLocation, so it must be set before Draw runs.
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide(ref GameObject, ObjectIndex);
        }
        #endregion
    }
}
