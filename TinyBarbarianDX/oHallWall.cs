/*
 * Paints one of three text panels on a hall wall: a column of up to twelve hero names taken from a
 * shared list, a best-score and best-time table, or a fixed four-line inscription, chosen by the
 * score and sign flags. Initialize runs once from Internal_Initialize. It sizes the object to 8.5
 * tiles square from the game scale and, for a name panel, advances a cursor kept on the first
 * heroes object, so walls initialized one after another show consecutive slices of the list. Draw
 * prints every line twice, one scale unit apart in two colors, to give the text a raised look. The
 * remaining members implement the engine interface: Internal_UpdateWithCollisions splits the
 * frame's movement into equal steps, and Internal_CheckForCollisions pushes the collision box out
 * of solid and one-way tiles and then passes the object to the collections of the types it
 * collides with.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// A value type, so the engine keeps instances inline in a cGameObjectCollection and reaches
    /// them by ref; copies of it do not share field changes.
    /// </summary>
    public struct oHallWall : IGameObject<oHallWall>
    {
        /// <summary>
        /// Read only by Collide, where a true value makes it return before any response.
        /// </summary>
        bool handled;
        /// <summary>
        /// Names shown by a name panel, filled in Initialize; the array has 12 slots, but only the
        /// first numOfHeroes are drawn.
        /// </summary>
        public string[] myHeroes;
        /// <summary>
        /// Count of names Draw prints; trimmed below 12 when the shared list runs out.
        /// </summary>
        int numOfHeroes;

        /// <summary>
        /// Pixel multiplier copied from the game instance; a tile is 16 units wide before scaling.
        /// </summary>
        int scale;
        int tileSize;
        BoundingBox2D box;

        /// <summary>
        /// Panel selectors: neither flag set means a name panel, score means the record table, and
        /// sign alone means the inscription; score wins if both are set.
        /// </summary>
        public bool score, sign;

        /// <summary>
        /// Must run before any Draw, since it sets tileSize and, for name panels, fills myHeroes.
        /// </summary>
        private void Initialize()
        {
            
            scale = Game1.instance.scale;
            tileSize = scale * 16;

            // Example: with scale 3 a tile is 48 pixels, so the box is 408 by 408.
            box = new BoundingBox2D(0, 0, 8.5f * tileSize, 8.5f * tileSize);
            BoundingBox = box;

            // Only name panels take names from the shared list; score and sign panels leave the
            // cursor untouched.
            if (!score && !sign)
            {
                // getThisNum is the index of the next unused name and heroNum the last valid
                // index, so a cursor already past heroNum means every name has been placed and
                // this wall marks itself for destruction.
                if (Game1.instance.heroesCollection.GameObjectsList[0].getThisNum > Game1.instance.heroesCollection.GameObjectsList[0].heroNum) { Destroy = true; }
                numOfHeroes = 12;
                myHeroes = new string[numOfHeroes];
                for (int i = 0; i < numOfHeroes; i++)
                {
                    // Once the cursor passes heroNum, the remaining iterations skip, so the wall
                    // never reads past the end of the list.
                    if(Game1.instance.heroesCollection.GameObjectsList[0].getThisNum <= Game1.instance.heroesCollection.GameObjectsList[0].heroNum)
                    {
                        myHeroes[i] = Game1.instance.heroesCollection.GameObjectsList[0].heroes[Game1.instance.heroesCollection.GameObjectsList[0].getThisNum];
                        // Advancing the shared cursor hands the next slice to the next wall that
                        // initializes.
                        Game1.instance.heroesCollection.GameObjectsList[0].getThisNum++;
                        // Example: heroNum 20 and cursor 12 on entry; indices 12 to 20 fill slots
                        // 0 to 8, the cursor reaches 21 at i = 8, and numOfHeroes becomes 9.
                        if (Game1.instance.heroesCollection.GameObjectsList[0].getThisNum > Game1.instance.heroesCollection.GameObjectsList[0].heroNum) { numOfHeroes = i+1; }
                    }
                }
            }
        }

        private void Update()
        {
        }

        /// <summary>
        /// All positions are Location plus offsets in tile or scale units; rows are iTextHeight
        /// pixels apart, and each line is drawn first in the lighter color one scale unit lower,
        /// then in the darker color on top.
        /// </summary>
        private void Draw()
        {
            Color iTimerColor = Color.White;
            iTimerColor.A = 200;
            int iTextHeight = 30;
            Color scrollColor = Color.Navy;
            scrollColor.A = 150;

            if (!score && !sign)
            {
                // Row i sits at Location.Y + 16*scale + 30*i for the light pass and one scale unit
                // higher for the dark pass; e.g. with scale 3, row 2 is at Y + 108 and Y + 105.
                for (int i = 0; i < numOfHeroes; i++)
                {
                    // Selects the horizontal column, in tiles from Location.X, that centers the
                    // name.
                    int heroOffset = (i < 20) ? 4 : 12;
                    Color myColor = Color.White;
                    myColor = Game1.instance.SetTextColor(106, 112, 101, 255);
                    // Light pass first so the dark pass overlaps it, leaving the light copy
                    // showing as an edge below.
                    Display.DrawText(myHeroes[i], Game1.instance.mainFont, new Vector2(Location.X + heroOffset * tileSize, Location.Y + (16) * scale + iTextHeight * i), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                    myColor = Game1.instance.SetTextColor(46, 55, 48, 255);
                    Display.DrawText(myHeroes[i], Game1.instance.mainFont, new Vector2(Location.X + heroOffset * tileSize, Location.Y + (15) * scale + iTextHeight * i), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                }
            }
            else if (score)
            {
                // The table is centered 2.5 tiles from the left edge.
                float tableOffset = 2.5f;
                int startLocation = 4;
                // Starts the table at row 6 (8 - 4/2), so the title, score and time land on rows
                // 6, 7 and 8.
                int heightOffset = 8 - startLocation / 2;
                Color myColor = Color.White;
                myColor = Game1.instance.SetTextColor(106, 112, 101, 255);
                Display.DrawText("The Serpent Lord", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (16) * scale + iTextHeight * (heightOffset)), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                myColor = Game1.instance.SetTextColor(46, 55, 48, 255);
                Display.DrawText("The Serpent Lord", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (15) * scale + iTextHeight * (heightOffset)), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                heightOffset++;
                myColor = Game1.instance.SetTextColor(106, 112, 101, 255);
                // A best score of zero or less counts as no score yet and shows "Unchallenged".
                Display.DrawText((Game1.instance.bestWoeScore > 0) ? "Top Score: " + Game1.instance.bestWoeScore : "Unchallenged", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (16) * scale + iTextHeight * heightOffset), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                myColor = Game1.instance.SetTextColor(46, 55, 48, 255);
                Display.DrawText((Game1.instance.bestWoeScore > 0) ? "Top Score: " + Game1.instance.bestWoeScore : "Unchallenged", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (15) * scale + iTextHeight * heightOffset), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                heightOffset++;
                // Splits the stored best time in seconds into hours, minutes and seconds; the
                // fractional part is dropped by the cast.
                int seconds = (int)Game1.instance.bestWoeTime;
                int hours = seconds / 3600;
                int minutes = (seconds / 60) % 60;
                int addZero = seconds % 60;
                string sec = addZero.ToString();
                string min = minutes.ToString();
                string hrs = hours.ToString();
                // Hours and their colon appear only when non-zero, and minutes get a leading zero
                // only after hours. Example: 3725 s gives "1:02:05"; 125 s gives "2:05".
                string thisTime = ((hours > 0) ? hrs + ":" : null) + ((hours > 0 && minutes < 10) ? "0" : null) + min + ":" + ((addZero < 10) ? "0" : null) + sec;
                // A best time of 1e12 or more counts as no time recorded.
                if (Game1.instance.bestWoeTime >= 1e12f)
                {
                    thisTime = "n/a";
                }
                myColor = Game1.instance.SetTextColor(106, 112, 101, 255);
                // The same threshold picks "Undefeated" over the formatted time, so the "n/a" text
                // is not shown.
                Display.DrawText((Game1.instance.bestWoeTime < 1e12f) ? "Best Time: " + thisTime : "Undefeated", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (16) * scale + iTextHeight * heightOffset), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                myColor = Game1.instance.SetTextColor(46, 55, 48, 255);
                Display.DrawText((Game1.instance.bestWoeTime < 1e12f) ? "Best Time: " + thisTime : "Undefeated", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (15) * scale + iTextHeight * heightOffset), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                heightOffset += 2;
            }
            else if (sign)
            {
                // The inscription uses the same 2.5-tile center as the table but starts at row 2,
                // taking rows 2 to 5.
                float tableOffset = 2.5f;
                int heightOffset = 2;
                Color myColor = Color.White;
                myColor = Game1.instance.SetTextColor(106, 112, 101, 255);
                Display.DrawText("Here are Named", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (16) * scale + iTextHeight * (heightOffset)), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                myColor = Game1.instance.SetTextColor(46, 55, 48, 255);
                Display.DrawText("Here are Named", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (15) * scale + iTextHeight * (heightOffset)), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                heightOffset++;
                myColor = Game1.instance.SetTextColor(106, 112, 101, 255);
                Display.DrawText("Those Heroes & Giants", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (16) * scale + iTextHeight * (heightOffset)), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                myColor = Game1.instance.SetTextColor(46, 55, 48, 255);
                Display.DrawText("Those Heroes & Giants", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (15) * scale + iTextHeight * (heightOffset)), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                heightOffset++;
                myColor = Game1.instance.SetTextColor(106, 112, 101, 255);
                Display.DrawText("Who Made Possible", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (16) * scale + iTextHeight * (heightOffset)), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                myColor = Game1.instance.SetTextColor(46, 55, 48, 255);
                Display.DrawText("Who Made Possible", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (15) * scale + iTextHeight * (heightOffset)), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                heightOffset++;
                myColor = Game1.instance.SetTextColor(106, 112, 101, 255);
                Display.DrawText("This World", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (16) * scale + iTextHeight * (heightOffset)), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                myColor = Game1.instance.SetTextColor(46, 55, 48, 255);
                Display.DrawText("This World", Game1.instance.mainFont, new Vector2(Location.X + tableOffset * tileSize, Location.Y + (15) * scale + iTextHeight * (heightOffset)), myColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(.5f));
                heightOffset++;
            }
        }


        /// <summary>
        /// Position in the engine's object list from the previous pass; -1 after initialization.
        /// </summary>
        int PrevObjectIndex;
        /// <summary>
        /// Location at the start of the current frame; the collision pass rewinds to it before
        /// stepping.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// One equal slice of this frame's movement, set in Internal_UpdateWithCollisions; its
        /// signs also decide which tile edges the collision sweep tests.
        /// </summary>
        public Vector2 CollisionStepMovement;
        /// <summary>
        /// Destroy asks the engine to remove the object; Teleport marks the next movement as a jump
        /// that is not swept for collisions.
        /// </summary>
        public bool Destroy, Teleport;
        cGameObjectCollection<oHallWall> ParentCollection;
        public cLayer Layer;

        public Vector2 Location;
        /// <summary>
        /// BoundingBox is the drawing extent set in Initialize; CollisionBox is an offset box that
        /// is added to Location to give the box used for collisions.
        /// </summary>
        public BoundingBox2D BoundingBox, CollisionBox;


        // All of these methods are within IGameObject, but need to be rewritten here so
        // that the compiler can successfully compile this struct into pure machine code.
        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }
        public bool Internal_GetDestroy() { return Destroy; }
        public bool Internal_GetTeleport() { return Teleport; }
        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }
        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }

        /// <summary>
        /// Runs once when the collection adds the object; the order matters, because Initialize may
        /// move the object, and OldLocation must be taken afterwards.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oHallWall> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            this.PrevObjectIndex = -1;
            // Makes the first movement a teleport, so placement from the origin is not swept
            // through the tile map.
            this.Teleport = true;
            Initialize();
            this.OldLocation = Location;
        }

        public void Internal_Kill()
        {
        }

        /// <summary>
        /// Rewinds to the frame's start so the step movements below replay the motion from there.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            Location = OldLocation;
        }

        /// <summary>
        /// Each call advances one step; after NumberOfCollisionSteps calls from the rewound point,
        /// Location is back at the frame's target.
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // I found that if we don't create a new BoundingBox2D here, C# will actually create one
            // anyway behind the scenes and write a reference to the new one here. In order to avoid that,
            // we need to have this line do its complicated calculations in its own frame, so the runtime
            // can create the new BoundingBox2D on the frame and pass it by reference to the variable below.
            BoundingBox2D CIObjectBox = new BoundingBox2D(ref CollisionBox, ref Location);

            // Tile checks run only when the collection enables them, the layer has a map, and the
            // object actually moved this frame.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                // Tile Map Collision Checks:

                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth, TileHeight = TileSet.TileHeight;
                bool Resolved = false;

                // Each pass pushes the box out of at most one tile, then rebuilds the box and
                // rescans, until a scan finds nothing to resolve.
                while (Resolved == false)
                {
                    // Converts the box corners to tile coordinates by integer division; e.g. X1 =
                    // 50 with 16-pixel tiles gives column 3.
                    int StartX = (int)(CIObjectBox.X1 / TileWidth);
                    int StartY = (int)(CIObjectBox.Y1 / TileHeight);
                    int EndX = (int)(CIObjectBox.X2 / TileWidth);
                    int EndY = (int)(CIObjectBox.Y2 / TileHeight);

                    // Make sure the rectangle defining which tiles the game should check is inbounds of the TileLayer.
                    // Without these checks, we run the risk of throwing an IndexOutOfRangeException.
                    if (StartX < 0) { StartX = 0; }
                    if (StartY < 0) { StartY = 0; }
                    if (EndX >= TileMap.Width) { EndX = TileMap.Width - 1; }
                    if (EndY >= TileMap.Height) { EndY = TileMap.Height - 1; }

                    // Update the TilesToCheck array with the latest information. Make sure
                    // we allocate a large enough array to hold all the tiles we need to check.
                    int NumberOfTilesToCheck = (EndY - StartY + 1) + (EndX - StartX + 1);
                    // The sweep adds at most one column and one row, so rows plus columns slots
                    // suffice; the shared Core buffer only grows and is reused across objects.
                    if (Core.TilesToCheck.Length < NumberOfTilesToCheck)
                    { Core.TilesToCheck = new Point[NumberOfTilesToCheck]; }

                    int TilesChecked = 0;

                    // Check the cells at our edges in the direction we're moving.
                    if (CollisionStepMovement.X > 0)
                    {
                        // Moving right tests the rightmost column of the box's tiles; moving left
                        // tests the leftmost.
                        for (int j = StartY; j <= EndY; j++)
                        {
                            Core.TilesToCheck[TilesChecked++] = new Point(EndX, j);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int j = StartY; j <= EndY; j++)
                        {
                            Core.TilesToCheck[TilesChecked++] = new Point(StartX, j);
                        }
                    }
                    if (CollisionStepMovement.Y > 0)
                    {
                        // The row skips the corner tile already added by the column scan. Example:
                        // moving right and down over columns 3 to 5 tests column 5 (rows 2 to 4),
                        // then row 4 for columns 3 to 4 only.
                        for (int j = (CollisionStepMovement.X >= 0 ? StartX : StartX + 1);
                             j <= (CollisionStepMovement.X <= 0 ? EndX : EndX - 1); j++)
                        {
                            Core.TilesToCheck[TilesChecked++] = new Point(j, EndY);
                        }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int j = (CollisionStepMovement.X >= 0 ? StartX : StartX + 1);
                             j <= (CollisionStepMovement.X <= 0 ? EndX : EndX - 1); j++)
                        {
                            Core.TilesToCheck[TilesChecked++] = new Point(j, StartY);
                        }
                    }

                    // By default, assume we won't have to run the check again.
                    Resolved = true;

                    // Check the tiles and resolve collisions.
                    for (int i = 0; i < TilesChecked && Resolved != false; i++)
                    {
                        // Tiles come from the scan above, so they are already within map bounds.
                        int TileX = Core.TilesToCheck[i].X;
                        int TileY = Core.TilesToCheck[i].Y;

                        // Make sure we're not checking open space.
                        if (TileMap.Map[TileX, TileY].TileID == cTileMap.BLANK_TILE)
                        {
                            continue;
                        }

                        // Solidity is looked up in the tile set by the map cell's tile ID.
                        eTileSolidity TileType = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;

                        // Solid Tiles
                        if (TileType == eTileSolidity.Solid)
                        {
                            float DistanceX, DistanceY;

                            // Calculate how far we need to go to get flush with this tile.
                            if (CollisionStepMovement.X > 0)
                            {
                                // Negative distance back to the tile's left edge when moving
                                // right; otherwise the distance forward to the tile's right edge.
                                // The Y branches follow the same pattern for top and bottom.
                                DistanceX = -(CIObjectBox.X2 - (TileX * TileWidth));
                            }
                            else
                            {
                                DistanceX = ((TileX + 1) * TileWidth) - CIObjectBox.X1;
                            }

                            if (CollisionStepMovement.Y > 0)
                            {
                                DistanceY = -(CIObjectBox.Y2 - (TileY * TileHeight));
                            }
                            else
                            {
                                DistanceY = ((TileY + 1) * TileHeight) - CIObjectBox.Y1;
                            }

                            // Time is how many steps back along each axis reach the flush
                            // position; an axis with no movement gets float.MaxValue, so the other
                            // axis is always chosen.
                            float TimeX = CollisionStepMovement.X == 0 ? float.MaxValue :
                                Math.Abs(DistanceX / CollisionStepMovement.X),
                                  TimeY = CollisionStepMovement.Y == 0 ? float.MaxValue :
                                Math.Abs(DistanceY / CollisionStepMovement.Y);

                            // These ifs are located in two seperate blocks, rather than nested like
                            // they could be, because we don't want to artificially increase TimeX
                            // because TimeY was greater than TimeX just because TimeY was a special case.
                            // It's all so that we still move at appropriate angles.
                            if (CollisionStepMovement.X != 0)
                            {
                                // These ifs check whether the cells we're about to move into are also solid.
                                if (CollisionStepMovement.Y > 0)
                                {
                                    // Moving down with a solid tile directly above the hit one
                                    // means the hit face is a wall, so pushing up would land
                                    // inside solid tiles; TimeY is ruled out to force a sideways
                                    // push.
                                    if ((TileY - 1 >= 0) && (TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE))
                                    {
                                        eTileSolidity CheckingType = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;
                                        if (CheckingType == eTileSolidity.Solid)
                                        {
                                            TimeY = float.MaxValue;
                                        }
                                    }
                                }
                                else if (CollisionStepMovement.Y < 0)
                                {
                                    if ((TileY + 1 < TileMap.Height) && (TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE))
                                    {
                                        eTileSolidity CheckingType = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;
                                        if (CheckingType == eTileSolidity.Solid)
                                        {
                                            TimeY = float.MaxValue;
                                        }
                                    }
                                }
                            }
                            if (CollisionStepMovement.Y != 0)
                            {
                                if (CollisionStepMovement.X > 0)
                                {
                                    // Likewise, when moving right, a solid tile to the left of the
                                    // hit one makes it part of a floor or ceiling, so TimeX is
                                    // ruled out.
                                    if ((TileX - 1 >= 0) && (TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE))
                                    {
                                        eTileSolidity CheckingType = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;
                                        if (CheckingType == eTileSolidity.Solid)
                                        {
                                            TimeX = float.MaxValue;
                                        }
                                    }
                                }
                                else if (CollisionStepMovement.X < 0)
                                {
                                    if ((TileX + 1 < TileMap.Width) && (TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE))
                                    {
                                        eTileSolidity CheckingType = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;
                                        if (CheckingType == eTileSolidity.Solid)
                                        {
                                            TimeX = float.MaxValue;
                                        }
                                    }
                                }
                            }

                            // The axis reached in fewer steps back is corrected, and a tie goes to
                            // Y; the bias pushes slightly past flush so the box no longer touches
                            // the tile.
                            if (TimeX < TimeY)
                            {
                                Location.X += DistanceX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }
                            else
                            {
                                Location.Y += DistanceY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }

                            // Any solid hit ends this scan and forces a rescan from the corrected
                            // box.
                            Resolved = false;
                            break;
                        }

                        // Platformer Tiles
                        if (TileType == eTileSolidity.OneWayTop)
                        {
                            // A one-way tile stops the box only when moving down, on the bottom
                            // row of the scanned range, and when the box bottom was at or above
                            // the tile top before this step.
                            if (CollisionStepMovement.Y > 0 && TileY == EndY &&
                                CIObjectBox.Y2 - CollisionStepMovement.Y <= TileY * TileHeight)
                            {
                                // Backs Location.X up along the step to where the bottom edge met
                                // the tile top. Example: step (2,4) and a 2-pixel overlap give
                                // HitLocation = Location.X - 1.
                                float HitLocation = Location.X - CollisionStepMovement.X /
                                    CollisionStepMovement.Y * (CIObjectBox.Y2 - (TileY * TileHeight));
                                // Lands only if the box's horizontal span at that point overlaps
                                // the tile.
                                if ((HitLocation + CollisionBox.X1 < (TileX + 1) * TileWidth) &&
                                    (HitLocation + CollisionBox.X2 > TileX * TileWidth))
                                {
                                    Location.Y = (TileY * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                    // Clearing Resolved also ends the for loop through its
                                    // condition, so the box is rebuilt and scanned again.
                                    Resolved = false;
                                }
                            }
                        }
                    }

                    // Rebuilds the world-space box from the corrected Location before the next
                    // pass.
                    CIObjectBox.Set(ref CollisionBox, ref Location);
                }
            }

            // Object Collision Checks:

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Each listed type's collection runs its own check against this object on the same
                // layer, passing it by ref so changes reach the stored instance.
                foreach (Type CollisionObjectType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[CollisionObjectType]
                        .CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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

        /// <summary>
        /// Takes the pre-update location, applies Update, then derives the per-step movement.
        /// Example: a move from (0,0) to (8,4) with 4 steps gives (2,1) per step.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;
            Update();
            // A teleport clears itself and makes the move count as no movement, so the next sweep
            // starts at the new position.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            CollisionStepMovement = Location == OldLocation ? Vector2.Zero :
                (Location - OldLocation) / Core.NumberOfCollisionSteps;
        }

        public void Internal_Draw()
        {
            // Hands the location to Display before Draw; Draw also adds Location to every text
            // position itself.
            Display.LocalLocation = Location;
            Draw();
        }

        /// <summary>
        /// Entry point used by other collections to deliver a collision with an object of type U.
        /// </summary>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide(ref GameObject, ObjectIndex);
        }
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            // Returns early once handled is set, before any collision response.
            if (handled) { return; }

        }
    }
}
