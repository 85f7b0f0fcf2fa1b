/*
 * Turns a room-edge trigger into either a passage to the next level or an invisible wall, as a
 * Quail2D game object whose collision box is 16 by 80 pixels times the game scale and stands
 * upward from its Location. Initialize reads Game1.instance.scale and the layer's tile map size to
 * set the blocker and vert flags from where the exit sits. Collide then reacts by object type: the
 * player is either held back or, on a real exit, has vspeed, height above the exit, hp and mount
 * state written into shared Game1.instance fields before a level's nextLevel flag is raised. Cats
 * and bees are only pushed back, and the Internal_ methods carry the engine's sub-stepped tile
 * collision and object-type collision dispatch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Quail2D;

namespace TinyBarbarianDX
{
    /*
    	Use this struct to create a new object.
    */
    public struct oRoomExit : Quail2D.IGameObject<oRoomExit>
    {
        /// <summary>
        /// When true, touching the player sets Game1.instance.roomExit and goes on to store the
        /// player's state for the next level; when false, the object only pushes the player back,
        /// or does nothing if blocker is set.
        /// </summary>
        public bool exit;
        /// <summary>
        /// Copied from Game1.instance.scale in Initialize; every pixel offset in this struct is
        /// multiplied by it.
        /// </summary>
        int scale;
        /// <summary>
        /// Set only by Initialize; on a non-exit it stops the player from being pushed back.
        /// </summary>
        public bool blocker;
        /// <summary>
        /// Set by Initialize when the exit lies near the top or bottom of the map; it forces a
        /// small exitHeight and zero speed and sets Game1.instance.fromBottom.
        /// </summary>
        public bool vert;

        /// <summary>
        /// Assigned in Internal_Initialize; its CollideWithTileMap and CollideWithObjectTypes
        /// settings decide which collision passes Internal_CheckForCollisions runs.
        /// </summary>
        cGameObjectCollection<oRoomExit> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Position at the start of the current update; Internal_PrepareForCollision rewinds
        /// Location to it before collision stepping.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// One equal part of this update's movement, set by Internal_UpdateWithCollisions; its sign
        /// on each axis picks which tile edges are tested and which way a push goes.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// Set by Internal_Initialize so the first update treats the spawn position as a jump
        /// rather than movement.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        #region Initialize
        /// <summary>
        /// Must run after Layer is assigned, since both flag tests read Layer.TileMap.
        /// </summary>
        void Initialize()
        {
            scale = Game1.instance.scale;

            // Marks exits that lie more than six tiles in from both the left and right map edges;
            // with scale 2 and a 50-tile-wide map that is X between 192 and 1408.
            if (Location.X > 16 * scale * 6 &&
                Location.X < Layer.TileMap.Width * 16 * scale - 6 * 16 * scale)
            {
                // Either of these Y tests is enough to set blocker, so within the horizontal range
                // above any exit for which one of them holds is marked.
                if (Location.Y > 17 * scale ||
                    Location.Y < Layer.TileMap.Height * 16 - 33 * scale)
                {
                    blocker = true;
                }
            }

            // Exits within 18 scaled pixels of the map top, or within 34 scaled pixels of its
            // bottom, are treated as vertical passages.
            if (Location.Y < 18 * scale ||
                Location.Y > Layer.TileMap.Height * 16 * scale - 34 * scale)
            {
                vert = true;
            }

            // Offsets are relative to Location: with scale 2 the box spans X -16 to 16 and Y -160
            // to 0, so Location marks the bottom centre.
            CollisionBox = new BoundingBox2D
                       (
                       -8 * scale, //x1
                       -80 * scale, //y1
                       8 * scale, //x2
                       0 * scale //y2
                       );
        }
        #endregion
        #region Collide
        /// <summary>
        /// Dispatches on the runtime type of the other object but reads and writes that object
        /// through the shared Game1.instance collections, using ObjectIndex for the player and bees
        /// and index 0 for the cat.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {            
            if (GameObject.GetType() == typeof(oTinyB))
            {
                // A player who touches the exit after a Tree of Woe level change has already been
                // raised, or who has no hp left, is ignored.
                if (!Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].nextLevel)
                {
                    if (Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hp <= 0)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // In the hall, any touch by the player ends the level straight away, with no state
                // stored.
                if (Game1.instance.hall)
                {
                    Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].nextLevel =
                        true;
                    return;
                }

                // A real exit sets roomExit and falls through to store the player's state below.
                if (exit)
                {
                    Game1.instance.roomExit = true;
                }
                else
                {
                    if (!blocker)
                    {
                        // The 640 threshold is unscaled; exits left of it push the player to the
                        // box's right edge and others push to its left edge, so the player stays
                        // inside the room. With scale 2 and the exit at X 100, a player at X 110
                        // is moved to 116.
                        if (Location.X < 40 * 16)
                        {
                            if (Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].Location.X
                            < Location.X + CollisionBox.X2)
                            {
                                Game1.instance.tinyBCollection
                                    .GameObjectsList[ObjectIndex].Location.X =
                                    Location.X + CollisionBox.X2;
                            }
                        }
                        else if(Game1.instance.tinyBCollection.
                            GameObjectsList[ObjectIndex].Location.X > Location.X + CollisionBox.X1)
                        {
                            Game1.instance.tinyBCollection
                                    .GameObjectsList[ObjectIndex].Location.X =
                                    Location.X + CollisionBox.X1;
                        }
                    }
                    // Non-exit objects never reach the state storing below.
                    return;
                }
                
                // exitHeight is how far the player stands above the exit's base, so the next room
                // can place them at the same height; e.g. exit Y 400 and player Y 330 give 70.
                Game1.instance.storeVspeed = Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].vspeed;
                Game1.instance.exitHeight = Location.Y - Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].Location.Y;

                // A player falling within 48 pixels of the base is put down at height 5 with no
                // falling speed; e.g. player Y 360 gives 40, which becomes 5.
                if (Game1.instance.exitHeight <= 48 && Game1.instance.storeVspeed > 0)
                {
                    Game1.instance.exitHeight = 5;
                    Game1.instance.storeVspeed = 0;
                }

                // A player below the exit's base also gets height 5.
                if(Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].Location.Y > Location.Y)
                {
                    Game1.instance.exitHeight = 5;
                }

                // Vertical exits always enter the next room at height 5 and at rest, and
                // fromBottom tells the next room which way the player came.
                if (vert)
                {
                    Game1.instance.exitHeight = 5;
                    Game1.instance.storeVspeed = 0;
                    Game1.instance.fromBottom = true;
                }
                else
                {
                    Game1.instance.fromBottom = false;
                }
                

                Game1.instance.storeHp =
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hp;

                // Both level flags are tested independently, so if both treeOfWoe and xanadu are
                // set both rule objects are told to change level.
                if (Game1.instance.treeOfWoe)
                {
                    Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].nextLevel =
                        true;
                    
                }
                if (Game1.instance.xanadu)
                {
                    Game1.instance.xanaduRulesCollection.GameObjectsList[0].nextLevel =
                        true;
                   
                }
                // Riding a cat or bee is remembered for the next room and raises exitHeight by one
                // scale step per mount; with scale 2, height 70 on a cat becomes 72.
                if (Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].rideCat)
                {
                    Game1.instance.storeCat = true;
                    Game1.instance.exitHeight += scale;
                }
                else
                {
                    Game1.instance.storeCat = false;
                }
                if (Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].rideBee)
                {
                    Game1.instance.storeBee= true;
                    Game1.instance.exitHeight += scale;
                }
                else
                {
                    Game1.instance.storeBee = false;
                }
            }
            // The cat is held inside the room the same way as the player, but only while neither
            // level rule has a level change raised; its side threshold is four scaled tiles rather
            // than 640 pixels.
            if (GameObject.GetType() == typeof(oCat))
            {
                if(!Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].nextLevel &&
                    !Game1.instance.xanaduRulesCollection.GameObjectsList[0].nextLevel)
                {
                    if (Location.X < 4 * scale * 16)
                    {
                        if (Game1.instance.catCollection.
                            GameObjectsList[0].Location.X < Location.X + CollisionBox.X2)
                        {
                            Game1.instance.catCollection
                                .GameObjectsList[0].Location.X = Location.X + CollisionBox.X2;
                        }
                    }
                    else if(Game1.instance.catCollection.GameObjectsList[0].Location.X > Location.X + CollisionBox.X1)
                    {
                        Game1.instance.catCollection.GameObjectsList[0].Location.X = Location.X + CollisionBox.X1;
                    }
                }
                return;
            }
            // Bees that follow waypoints are left alone; a dead bee takes the else branch and is
            // clamped to the left edge whatever side the exit is on.
            if (GameObject.GetType() == typeof(oBee))
            {
                if (!Game1.instance.beeCollection.GameObjectsList[ObjectIndex].followWayPoints &&
                    !Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].nextLevel &&
                    !Game1.instance.xanaduRulesCollection.GameObjectsList[0].nextLevel)
                {
                    if (Location.X < 4 * scale * 16 &&
                        !Game1.instance.beeCollection.GameObjectsList[ObjectIndex].dead)
                    {
                        if(Game1.instance.beeCollection.
                            GameObjectsList[ObjectIndex].Location.X < Location.X + CollisionBox.X2)
                        {
                            Game1.instance.beeCollection.
                                GameObjectsList[ObjectIndex].Location.X =
                                Location.X + CollisionBox.X2;
                        }
                    }
                    else
                    {
                        if(Game1.instance.beeCollection.GameObjectsList[ObjectIndex].Location.X >
                        Location.X + CollisionBox.X1)
                        {
                            Game1.instance.beeCollection.
                                GameObjectsList[ObjectIndex].Location.X =
                                Location.X + CollisionBox.X1;
                        }
                    }
                }
            }
        }
        
        #endregion
        #region Draw
        /// <summary>
        /// Bounds is the collision box moved to the display-local location that Internal_Draw sets
        /// just before this call; nothing is drawn.
        /// </summary>
        void Draw()
        {
            var Bounds = CollisionBox + Display.LocalLocation.Value;
        }
        #endregion
        #region Internal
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
        /// Parent and layer are stored before Initialize because it reads Layer.TileMap, and
        /// OldLocation is taken afterwards so it matches the final spawn Location.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oRoomExit> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            // -1 is the starting value returned by Internal_GetPrevObjectIndex.
            PrevObjectIndex = -1;
            Teleport = true;
            Initialize();
            OldLocation = Location;
        }

        public void Internal_Kill()
        {
        }

        /// <summary>
        /// Rewinds to the start of the update so Internal_DoCollisionStepMovement can replay the
        /// move in equal parts.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            Location = OldLocation;
        }

        /// <summary>
        /// Each call adds one part computed in Internal_UpdateWithCollisions;
        /// Core.NumberOfCollisionSteps parts add up to the whole move.
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        /// <summary>
        /// Blank tiles are checked first because BLANK_TILE is tested before TileID is used to
        /// index the tile set.
        /// </summary>
        static bool IsSolidTile(cTileMap tileMap, cTileSet tileSet, int tileX, int tileY)
        {
            if (tileMap.Map[tileX, tileY].TileID == cTileMap.BLANK_TILE)
            {
                return false;
            }
            return tileSet.TileList[tileMap.Map[tileX, tileY].TileID].Solidity == eTileSolidity.Solid;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // World-space box: CollisionBox offsets placed at Location.
            BoundingBox2D box = new BoundingBox2D(ref CollisionBox, ref Location);

            // Tile collision runs only when the parent collection asks for it, the layer has a
            // tile map, and the object has moved this update.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap tileMap = Layer.TileMap;
                cTileSet tileSet = tileMap.TileSet;
                int tileWidth = tileSet.TileWidth;
                int tileHeight = tileSet.TileHeight;
                bool resolved = false;

                // Each pass resolves at most one solid tile, rebuilds the box and repeats until a
                // pass finds nothing to push against.
                while (!resolved)
                {
                    // Integer division maps pixel edges to tile indices; with 16-pixel tiles a box
                    // from X 40 to 72 covers columns 2 to 4.
                    int left = (int)box.X1 / tileWidth;
                    int top = (int)box.Y1 / tileHeight;
                    int right = (int)box.X2 / tileWidth;
                    int bottom = (int)box.Y2 / tileHeight;

                    // Indices are clamped to the map so the Map lookups below stay in range.
                    if (left < 0)
                    {
                        left = 0;
                    }
                    if (top < 0)
                    {
                        top = 0;
                    }
                    if (right >= tileMap.Width)
                    {
                        right = tileMap.Width - 1;
                    }
                    if (bottom >= tileMap.Height)
                    {
                        bottom = tileMap.Height - 1;
                    }

                    // One column plus one row is the most tiles the leading edges can add, so the
                    // shared Core.TilesToCheck buffer is grown to at least that size.
                    int maxTiles = bottom - top + 1 + right - left + 1;
                    if (Core.TilesToCheck.Length < maxTiles)
                    {
                        Core.TilesToCheck = new Point[maxTiles];
                    }

                    int tileCount = 0;

                    // Only the leading column is tested: the right one when moving right, the left
                    // one when moving left.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int row = top; row <= bottom; row++)
                        {
                            Core.TilesToCheck[tileCount++] = new Point(right, row);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int row = top; row <= bottom; row++)
                        {
                            Core.TilesToCheck[tileCount++] = new Point(left, row);
                        }
                    }

                    // The leading row is added next; when moving sideways its corner tile is
                    // already in the list, so that column is skipped. Moving right and down over
                    // columns 3 to 4 and rows 5 to 7 gives (4,5), (4,6), (4,7) and then (3,7).
                    if (CollisionStepMovement.Y != 0)
                    {
                        int rowToCheck = CollisionStepMovement.Y > 0 ? bottom : top;
                        int firstColumn = CollisionStepMovement.X >= 0 ? left : left + 1;
                        int lastColumn = CollisionStepMovement.X <= 0 ? right : right - 1;
                        for (int column = firstColumn; column <= lastColumn; column++)
                        {
                            Core.TilesToCheck[tileCount++] = new Point(column, rowToCheck);
                        }
                    }

                    resolved = true;

                    for (int index = 0; index < tileCount && resolved; index++)
                    {
                        int tileX = Core.TilesToCheck[index].X;
                        int tileY = Core.TilesToCheck[index].Y;

                        if (tileMap.Map[tileX, tileY].TileID == cTileMap.BLANK_TILE)
                        {
                            continue;
                        }

                        eTileSolidity solidity = tileSet.TileList[tileMap.Map[tileX, tileY].TileID].Solidity;

                        if (solidity == eTileSolidity.Solid)
                        {
                            // pushX and pushY are the moves that take the box's leading edge back
                            // out of the tile on each axis; moving right with box.X2 at 50 into
                            // column 3 of 16-pixel tiles gives pushX -2.
                            float pushX = CollisionStepMovement.X > 0
                                ? -(box.X2 - tileX * tileWidth)
                                : (tileX + 1) * tileWidth - box.X1;
                            float pushY = CollisionStepMovement.Y > 0
                                ? -(box.Y2 - tileY * tileHeight)
                                : (tileY + 1) * tileHeight - box.Y1;

                            // Dividing by the step size counts how many steps ago the box crossed
                            // that face; the axis crossed more recently, with fewer steps, is the
                            // side the tile was hit from. An axis with no movement can never be
                            // chosen this way.
                            float stepsX = CollisionStepMovement.X == 0
                                ? float.MaxValue
                                : Math.Abs(pushX / CollisionStepMovement.X);
                            float stepsY = CollisionStepMovement.Y == 0
                                ? float.MaxValue
                                : Math.Abs(pushY / CollisionStepMovement.Y);

                            // A solid neighbour on the pushing side means that edge is inside a wall.
                            if (CollisionStepMovement.X != 0)
                            {
                                // When moving diagonally, a solid tile just behind the hit face on
                                // the Y axis means that face is buried, so Y cannot be the side of
                                // entry.
                                if (CollisionStepMovement.Y > 0)
                                {
                                    if (tileY - 1 >= 0 && IsSolidTile(tileMap, tileSet, tileX, tileY - 1))
                                    {
                                        stepsY = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.Y < 0 && tileY + 1 < tileMap.Height &&
                                    IsSolidTile(tileMap, tileSet, tileX, tileY + 1))
                                {
                                    stepsY = float.MaxValue;
                                }
                            }

                            // The same test for the X face: a solid tile just behind it on the
                            // approach side rules out an X push.
                            if (CollisionStepMovement.Y != 0)
                            {
                                if (CollisionStepMovement.X > 0)
                                {
                                    if (tileX - 1 >= 0 && IsSolidTile(tileMap, tileSet, tileX - 1, tileY))
                                    {
                                        stepsX = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.X < 0 && tileX + 1 < tileMap.Width &&
                                    IsSolidTile(tileMap, tileSet, tileX + 1, tileY))
                                {
                                    stepsX = float.MaxValue;
                                }
                            }

                            // Ties go to Y; e.g. stepsX 1 against stepsY 2 pushes on X. The bias
                            // moves the box slightly past the edge in the push direction.
                            if (stepsX < stepsY)
                            {
                                Location.X += pushX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }
                            else
                            {
                                Location.Y += pushY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }

                            // After any push the tile list is stale, so the scan stops and the
                            // outer loop rebuilds it from the new Location.
                            resolved = false;
                            break;
                        }

                        // A one-way-top tile only stops a falling box whose bottom row it is in
                        // and whose bottom edge was at or above the tile's top before this step.
                        if (solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 &&
                            tileY == bottom && !(box.Y2 - CollisionStepMovement.Y > tileY * tileHeight))
                        {
                            // Traces back along the step to the X position where the box's bottom
                            // met the tile's top, so a box that only clips the tile's corner while
                            // falling past is not landed.
                            float landingX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y *
                                (box.Y2 - tileY * tileHeight);
                            if (landingX + CollisionBox.X1 < (tileX + 1) * tileWidth &&
                                landingX + CollisionBox.X2 > tileX * tileWidth)
                            {
                                // Sets the box's bottom just above the tile top, by the bias, and
                                // rescans.
                                Location.Y = tileY * tileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                resolved = false;
                            }
                        }
                    }

                    // Brings the world-space box up to date with any push before the next pass.
                    box.Set(ref CollisionBox, ref Location);
                }
            }

            // After tile collisions, each listed object type's collection runs its layer check
            // against this object.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type objectType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[objectType]
                        .CollisionCheckOnLayer<oRoomExit>(ref this, ObjectIndex, LayerIndex);
                }
            }
        }

        public void Internal_Update()
        {
        }

        public void Internal_LateUpdate()
        {
        }

        /// <summary>
        /// OldLocation is set to Location before the teleport test, and the teleport flag is
        /// cleared after the first update.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            // The move is split into Core.NumberOfCollisionSteps equal parts, or zero when the
            // object has not moved.
            CollisionStepMovement = Location != OldLocation
                ? (Location - OldLocation) / Core.NumberOfCollisionSteps
                : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Draw reads Display.LocalLocation, so it is set first.
            Display.LocalLocation = Location;
            Draw();
        }

        /// <summary>
        /// The engine's entry point for a hit, passed straight to Collide with the same object and
        /// index.
        /// </summary>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide<U>(ref GameObject, ObjectIndex);
        }
        #endregion
    }
}
