/*
 * Represents a fading, moving sprite particle as a value-type game object. Internal_Initialize
 * stores the owning collection and layer, builds the sprite and marks the object as teleported, so
 * it must run before the other members, which read ParentCollection, Layer and OldLocation. Each
 * frame, Update fades alpha, applies gravity and moves the particle, setting Destroy when a kill
 * rule fires; Internal_UpdateWithCollisions also records OldLocation and splits the frame's
 * displacement into CollisionStepMovement. The collision members rewind to OldLocation, advance by
 * that step, and push the collision box out of solid and one-way tiles before handing the particle
 * to other object collections.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Being a struct, the whole particle is a value: the object-type pass hands it on with ref
    /// this, so any change made there lands on this instance rather than on a copy.
    /// </summary>
    public struct pParticleBehind : IGameObject<pParticleBehind>
    {
        public cSprite sprite;
        int scale;
        bool handled;
        /// <summary>
        /// Frame delta read from Core.TimeElapsed at the start of each Update; every rate field
        /// below is multiplied by it, so each rate is per unit of elapsed time.
        /// </summary>
        float time;

        public float vspeed;
        public float hspeed;
        /// <summary>
        /// Magnitude of a second velocity directed along angle, added on top of hspeed and vspeed.
        /// </summary>
        public float speed;

        /// <summary>
        /// Opacity on the 0–255 byte scale once Draw clamps it; values above 255 still draw fully
        /// opaque, and falling to zero or below ends the particle unless perm is set.
        /// </summary>
        public float alpha;
        public float speedDecay;
        public float alphaDecay;
        /// <summary>
        /// Added to vspeed every Update, scaled by the frame time.
        /// </summary>
        public float gravity;

        float cx;
        float cy;

        /// <summary>
        /// Direction in degrees, converted with MathHelper.ToRadians before the cosine and sine.
        /// </summary>
        public float angle;
        public float angleAccel;
        public float maxAngleSpeed;
        public float startAngle;
        public float startSpeed;

        //kill type
        public bool alphaDie;
        /// <summary>
        /// Shields the particle only from the fade-out and off-screen checks; alphaDie, aliveTime
        /// and dieAfterAnimating still set Destroy.
        /// </summary>
        public bool perm;
        public bool dieAfterAnimating;

        /// <summary>
        /// Uniform sprite scale written every Update; Initialize resets it to 1, so a value
        /// assigned before Internal_Initialize is lost.
        /// </summary>
        public float myScale;
        /// <summary>
        /// Lifetime limit checked against totalTime; zero or less turns the limit off.
        /// </summary>
        public float aliveTime;
        /// <summary>
        /// Sum of the frame times passed through Update; nothing in this struct resets it.
        /// </summary>
        float totalTime;

        //either
        public cSpriteSheet sheet;
        public int spriteSeq;

        cGameObjectCollection<pParticleBehind> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Position before this frame's movement; the collision pass rewinds to it and steps
        /// forward from it.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// One collision step's share of the frame's displacement, computed in
        /// Internal_UpdateWithCollisions.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        /// <summary>
        /// Offsets relative to Location; the tile pass combines them with Location to get the box
        /// it tests against tiles.
        /// </summary>
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// Only Internal_Initialize calls this; it rebuilds the sprite from sheet and spriteSeq, so
        /// those two must be set beforehand.
        /// </summary>
        void Initialize()
        {
            myScale = 1;
            sprite = default(cSprite);
            sprite.Init(sheet, 0, 0, spriteSeq);
            scale = Game1.instance.scale;
        }
        /// <summary>
        /// Advances one frame: fades, checks the kill rules, then moves. Setting Destroy does not
        /// stop the rest, so a dying particle still moves and animates this frame.
        /// </summary>
        void Update()
        {
            time = Core.TimeElapsed;
            handled = false;
            totalTime += time;

            alpha -= alphaDecay * time;
            // The off-screen test, given a margin of 50, reads BoundingBox as left by the previous
            // Update's SetBoundingBox call, since the box is refreshed only at the end of this
            // method.
            if (alpha <= 0 || Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
            {
                if (!perm)
                    Destroy = true;
            }
            // Example: alpha 255 with alphaDecay 510 reaches 0 after frame times summing to 0.5,
            // which destroys the particle through alphaDie even when perm is set; aliveTime 2
            // destroys it once totalTime reaches 2.
            if ((alphaDie && alpha <= 0) || (aliveTime > 0 && totalTime >= aliveTime))
                Destroy = true;
            // With dieAfterAnimating, the particle ends once the sprite reports it is no longer
            // animating, checked before this frame's sprite.Update.
            if (dieAfterAnimating && !sprite.IsAnimating())
            {
                Destroy = true;
            }

            // Gravity changes vspeed before the position step, so this frame's move already
            // includes it.
            vspeed += gravity * time;

            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            // Polar component: angle 0 with speed 100 and frame time 0.1 adds 10 to X and nothing
            // to Y; angle 90 adds 10 to Y instead.
            Location.X += (float)(Math.Cos(MathHelper.ToRadians(angle)) * speed) * time;
            Location.Y += (float)(Math.Sin(MathHelper.ToRadians(angle)) * speed) * time;

            sprite.SpriteTransform.Scale = new Vector2(myScale); //can be different for x and y
            sprite.Update();
            // Refreshed after sprite.Update so the box matches the frame just advanced; the next
            // Update's off-screen check uses it.
            sprite.SetBoundingBox(ref BoundingBox);
        }
        void Draw()
        {
            // Clamp before the byte cast, which only holds values up to 255; below that the cast
            // truncates, so alpha 127.9 gives A 127.
            if (alpha >= 255)
                sprite.TintColor.A = 255;
            else
                sprite.TintColor.A = (byte)alpha;

            // A faded particle is skipped entirely rather than drawn with zero alpha.
            if (alpha > 0)
                sprite.Draw();
        }
        #region Internal Methods

        #region IGameObject<pParticleBehind> Members

        /// <summary>
        /// The accessors below expose fields through IGameObject; the out versions return copies of
        /// the value-type fields.
        /// </summary>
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
        /// Must run before the other members: it stores ParentCollection and Layer, which the
        /// update and collision code read, and builds the sprite through Initialize.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<pParticleBehind> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            PrevObjectIndex = -1;
            // Starting as teleported makes the first Internal_UpdateWithCollisions resync
            // OldLocation after moving, so the first frame produces no collision step.
            Teleport = true;
            this.Initialize();

            // Taken after Initialize so OldLocation matches whatever Location the particle starts
            // with.
            OldLocation = Location;
        }
        /// <summary>
        /// Empty body: removal is signalled through Destroy, and nothing is released here.
        /// </summary>
        public void Internal_Kill()
        {

        }
        /// <summary>
        /// Rewinds to the pre-frame position; Internal_DoCollisionStepMovement then advances by
        /// CollisionStepMovement, and Core.NumberOfCollisionSteps such steps add back the frame's
        /// full displacement.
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
        /// Resolves overlap with the layer's tile map by nudging Location, then hands the particle
        /// to each collection listed in CollideWithObjectTypes.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            //define the current collision box for this object
            BoundingBox2D ThisCollisionBox = new BoundingBox2D(ref this.CollisionBox, ref this.Location);

            #region Collision with TileMap
            if (this.ParentCollection.CollideWithTileMap && this.Layer.TileMap != null)
            {
                // No movement since OldLocation means no tile test at all, which also covers the
                // teleport frame where CollisionStepMovement is zero.
                if (this.Location != this.OldLocation)
                {
                    cTileMap TileMap = this.Layer.TileMap;

                    cTileSet TileSet = TileMap.TileSet;
                    int TileWidth = TileSet.TileWidth;
                    int TileHeight = TileSet.TileHeight;

                    bool Done = false;
                    // Repeats until a full pass finds no solid or one-way hit; each hit moves
                    // Location, rebuilds the box at the bottom of the loop and starts the scan
                    // again.
                    while (!Done)
                    {
                        //get a list of tiles that must be checked for collisions
                        int cxStart = (int)ThisCollisionBox.X1 / TileWidth;
                        // Tile indices come from the box edges: with TileWidth 16, X1 35 and X2 50
                        // span columns 2 to 3; the cast to int happens before the integer
                        // division.
                        int cyStart = (int)ThisCollisionBox.Y1 / TileHeight;
                        int cxEnd = (int)ThisCollisionBox.X2 / TileWidth;
                        int cyEnd = (int)ThisCollisionBox.Y2 / TileHeight;

                        // Clamp to the map so indexing never leaves it; the box may hang past any
                        // edge.
                        if (cxStart < 0)
                            cxStart = 0;
                        if (cyStart < 0)
                            cyStart = 0;

                        if (cxEnd >= TileMap.Width)
                            cxEnd = TileMap.Width - 1;
                        if (cyEnd >= TileMap.Height)
                            cyEnd = TileMap.Height - 1;

                        // Upper bound on the tiles queued, one column plus one row; the shared
                        // Core.TilesToCheck buffer is enlarged only when it is too small.
                        int Count = (cyEnd - cyStart + 1) + (cxEnd - cxStart + 1);
                        if (Core.TilesToCheck.Length < Count)
                            Core.TilesToCheck = new Point[Count];


                        int NumTilesToCheck = 0;
                        // Only the leading edge is queued: the right column when moving right, the
                        // left column when moving left; with zero X movement no column is added.
                        if (this.CollisionStepMovement.X > 0) //moving to the right
                        {
                            for (int y = cyStart; y <= cyEnd; y++)
                                Core.TilesToCheck[NumTilesToCheck++] = new Point(cxEnd, y);
                        }
                        else if (this.CollisionStepMovement.X < 0) //moving to the left
                        {
                            for (int y = cyStart; y <= cyEnd; y++)
                                Core.TilesToCheck[NumTilesToCheck++] = new Point(cxStart, y);
                        }

                        // The row on the leading vertical edge skips the corner already queued by
                        // the column pass: moving right and down, the column adds (cxEnd, cyEnd),
                        // so this row stops at cxEnd - 1, keeping the total within Count.
                        if (this.CollisionStepMovement.Y > 0) //moving down
                        {
                            //dont double add
                            for (int x = (this.CollisionStepMovement.X >= 0 ? cxStart : cxStart + 1);
                                 x <= (this.CollisionStepMovement.X <= 0 ? cxEnd : cxEnd - 1);
                                 x++)
                                Core.TilesToCheck[NumTilesToCheck++] = new Point(x, cyEnd);

                        }
                        else if (this.CollisionStepMovement.Y < 0) //moving up
                        {
                            //dont double add
                            for (int x = (this.CollisionStepMovement.X >= 0 ? cxStart : cxStart + 1);
                                 x <= (this.CollisionStepMovement.X <= 0 ? cxEnd : cxEnd - 1);
                                 x++)
                                Core.TilesToCheck[NumTilesToCheck++] = new Point(x, cyStart);
                        }


                        //check each tile for collisions
                        Done = true;
                        // The first hit breaks out of this scan, so at most one tile is resolved
                        // per pass.
                        for (int c = 0; c < NumTilesToCheck && Done != false; c++)
                        {
                            int x = Core.TilesToCheck[c].X;
                            int y = Core.TilesToCheck[c].Y;

                            if (TileMap.Map[x, y].TileID != cTileMap.BLANK_TILE)
                            {
                                eTileSolidity Solidity = TileSet.TileList[TileMap.Map[x, y].TileID].Solidity;
                                // Solid tiles push the box out along one axis; OneWayTop tiles are
                                // handled below, and other solidities are ignored.
                                if (Solidity == eTileSolidity.Solid)
                                {
                                    //find how far into this square were are
                                    float px, py;
                                    // px and py are the signed pushes that clear this tile on each
                                    // axis. Example with TileWidth 16: column 3 starts at 48, so
                                    // moving right with X2 50 gives px -2; moving left with X1 62
                                    // against its right edge 64 gives px 2. With no X movement the
                                    // left-moving formula is used.
                                    if (this.CollisionStepMovement.X > 0)
                                        px = -(ThisCollisionBox.X2 - (x * TileWidth)); //moving right
                                    else
                                        px = ((x + 1) * TileWidth) - ThisCollisionBox.X1; //moving left

                                    if (this.CollisionStepMovement.Y > 0)
                                        py = -(ThisCollisionBox.Y2 - (y * TileHeight)); //moving down
                                    else
                                        py = ((y + 1) * TileHeight) - ThisCollisionBox.Y1; //moving up





                                    //find the time required to move out if we move in y or x directions
                                    float xtime = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(px / CollisionStepMovement.X);
                                    // Each time is the fraction of one step needed to back out
                                    // along that axis; zero movement on an axis makes it unusable
                                    // through float.MaxValue.
                                    float ytime = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(py / CollisionStepMovement.Y);

                                    // Moving diagonally into a tile whose neighbour on the side we
                                    // came from vertically is also solid means the contact is a
                                    // wall face, so the vertical push is ruled out and the
                                    // horizontal one wins.
                                    if (this.CollisionStepMovement.X != 0)
                                    {
                                        if (this.CollisionStepMovement.Y > 0) //moving down
                                        {
                                            if (y - 1 >= 0 && TileMap.Map[x, y - 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[x, y - 1].TileID].Solidity;
                                                if (Solidity2 == eTileSolidity.Solid) ytime = float.MaxValue; //wont move in this dirction
                                            }
                                        }
                                        else if (this.CollisionStepMovement.Y < 0) //moving up
                                        {
                                            if (y + 1 < TileMap.Height && TileMap.Map[x, y + 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[x, y + 1].TileID].Solidity;
                                                if (Solidity2 == eTileSolidity.Solid) ytime = float.MaxValue; //wont move in this dirction
                                            }
                                        }
                                    }
                                    // Same rule for the other axis: a solid neighbour on the side
                                    // we came from horizontally means a floor or ceiling surface,
                                    // so the horizontal push is ruled out.
                                    if (this.CollisionStepMovement.Y != 0)
                                    {
                                        if (this.CollisionStepMovement.X > 0) //moving right
                                        {
                                            if (x - 1 >= 0 && TileMap.Map[x - 1, y].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[x - 1, y].TileID].Solidity;
                                                if (Solidity2 == eTileSolidity.Solid) xtime = float.MaxValue; //wont move in this dirction
                                            }
                                        }
                                        else if (this.CollisionStepMovement.X < 0) //moving left
                                        {
                                            if (x + 1 < TileMap.Width && TileMap.Map[x + 1, y].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[x + 1, y].TileID].Solidity;
                                                if (Solidity2 == eTileSolidity.Solid) xtime = float.MaxValue; //wont move in this dirction
                                            }
                                        }
                                    }



                                    // The cheaper axis wins. Example: step (2, 1), px -2 and py
                                    // -0.5 give xtime 1 and ytime 0.5, so Y moves by -0.5 minus
                                    // CollisionResponseBias, leaving the box just clear of the
                                    // tile.
                                    if (xtime < ytime)
                                        this.Location.X += (px) + (this.CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias); //move it back legally
                                    else
                                        this.Location.Y += (py) + (this.CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias); //move it back legally

                                    // Restart the scan from the corrected position, since the push
                                    // may have moved the box into another tile.
                                    Done = false;
                                    break;
                                }
                                else if (Solidity == eTileSolidity.OneWayTop)
                                {
                                    // One-way tiles stop only downward motion, and only from the
                                    // row at the box bottom, so upward motion passes through them.
                                    if (CollisionStepMovement.Y > 0) //moving down
                                    {
                                        if (y == cyEnd) //our last check for this y
                                        {
                                            // Only if the bottom edge was at or above the tile top
                                            // before this step. Example with TileHeight 16 and row
                                            // 5: the top is 80, so Y2 81 with step Y 2 had a
                                            // previous bottom of 79 and counts as crossing.
                                            if (ThisCollisionBox.Y2 - CollisionStepMovement.Y <= y * TileHeight)
                                            {
                                                //find the point at which we crossed the 'plane' of the object
                                                //                               dist for y   /   dist for x   *    dist we want (dist above)
                                                float x0 = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (ThisCollisionBox.Y2 - y * TileHeight);
                                                // x0 back-projects Location.X to where the bottom
                                                // met the tile top; with Location.X 100 and step (1,
                                                // 2) in the example, x0 = 100 - 0.5 * (81 - 80) =
                                                // 99.5, and the box placed there must overlap the
                                                // tile column.
                                                if ((x0 + CollisionBox.X1) < (x + 1) * TileWidth &&
                                                    (x0 + CollisionBox.X2 > x * TileWidth))
                                                {
                                                    //we have crossed the 'plane' of the jumpthrough object, and where we crossed it makes it so that we are currently colliding
                                                    this.Location.Y = y * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;

                                                    // Location.Y was just set so the box bottom sits
                                                    // CollisionResponseBias above the tile top; rescan
                                                    // from there.
                                                    Done = false;
                                                    break;
                                                }

                                            }
                                        }
                                    }

                                }
                            }
                        }

                        //Redefine our bounding box
                        (ThisCollisionBox).Set(ref this.CollisionBox, ref this.Location);
                    }
                }
            }
            #endregion


            #region Collision with Object-Types
            //Get a list of the object-types and perform collisions with them, and call their Handle functions
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Each listed type's collection is looked up in Core.GameObjects and given this
                // particle by ref, with its object and layer indices.
                foreach (Type t in this.ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[t].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
                }


            }
            #endregion

        }
        /// <summary>
        /// Moves the particle without touching OldLocation or CollisionStepMovement.
        /// </summary>
        public void Internal_Update()
        {
            //Update the object
            this.Update();
        }
        public void Internal_LateUpdate()
        {
        }
        /// <summary>
        /// OldLocation is captured before Update so the difference is exactly this frame's motion.
        /// Example: a move from (0, 0) to (10, 4) with four collision steps gives a step of (2.5,
        /// 1).
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            //Set our old location to where we were currently.
            this.OldLocation = this.Location;


            //Update the object
            this.Update();


            //If we have just been teleported, then dont do any collisions, just update our Old Location
            if (this.Teleport == true)
            {
                // Teleport is a one-frame flag: it is cleared here and OldLocation jumps to the
                // new position, so the step below comes out zero.
                this.Teleport = false;
                this.OldLocation = this.Location;
            }


            //calculate the movement required for each collision step
            this.CollisionStepMovement = (this.Location != this.OldLocation) ?
                                         ((1.0f / Core.NumberOfCollisionSteps) * (this.Location - this.OldLocation))
                                         : (new Vector2(0));
        }
        /// <summary>
        /// Display.LocalLocation is set to Location before Draw runs.
        /// </summary>
        public void Internal_Draw()
        {
            Display.LocalLocation = this.Location;
            Draw();
        }
        /// <summary>
        /// Empty body: a collision reported to this particle from another object has no effect on
        /// it.
        /// </summary>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex)
            where U : struct, IGameObject<U>
        {
        }
        #endregion




        #endregion
    }
}
