using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Falling block that explodes on contact. It owns a companion oEnemyImpact, reached through
    /// myImpact, which carries its hitbox and damage and is destroyed whenever this block is.
    /// </summary>
    public struct oFlyingBlock : IGameObject<oFlyingBlock>
    {
        public cSprite sprite;
        private int scale; //declare scale variable
        private bool handled;
        private float time;
        public float vspeed;
        public float hspeed;
        public float speed; //declare speed variable
        public float alpha;
        public float speedDecay; //declare decay speeds
        public float alphaDecay;
        public float gravity;
        private float cx;
        private float cy;
        public float angle; //declare angles and rotations
        public float angleAccel;
        public float maxAngleSpeed;
        public float startAngle;
        public float startSpeed;
        public bool perm;
        public bool dieAfterAnimating;
        public cSpriteSheet sheet;
        public int spriteSeq;
        private int forceFrame;
        public int myImpact;
        //bullet animation variables
        private int facing;

        private bool explode;
        
        private float handyTimer;

        private void Initialize()
        {
            sprite = new cSprite();
            sprite.Init(Game1.instance.objects32x32, 0, 0, 2);
            // The cast truncates, so the fixed frame is 0, 1 or 2.
            forceFrame = (int)Core.RandomFloatRange(0, 2.99f);
            scale = Game1.instance.scale; //get game scale and apply
            // A 16x16 box centred on Location, before scaling; at scale 3 it spans -24 to 24 on
            // each axis.
            CollisionBox = new BoundingBox2D((float)-8 * scale, (float)-8 * scale, (float)8 * scale, (float)8 * scale);
            gravity = 500 * scale;
            oEnemyImpact newEnemyImpact = new oEnemyImpact();
            newEnemyImpact.Location = this.Location;
            // Location must already be set before this object is added, because the impact is
            // placed at it here. The returned index is kept to reach the impact in
            // enemyImpactCollection.
            myImpact = Core.GameObjects.AddGameObject(ref newEnemyImpact, this.Layer);
            //set hitbox
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = this.CollisionBox;
            //define knockback power
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = new Vector2((float)70 * scale, (float)-70 * scale);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].sDamage = 6;
            // The impact stores its own index, matching myImpact.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = this.myImpact;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
        }

        private void Update()
        {
            time = Core.TimeElapsed;
            handled = false;
            handyTimer += time;
            // Leaving the screen by more than the margin only marks Destroy. The rest of the
            // update still runs, so the impact is also destroyed this frame.
            if (Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50)) //check if out of bounds
            {
                Destroy = true;
            }
            // Each probe looks one pixel past a box edge, and only on the side it is moving
            // toward. A vspeed of exactly 0 counts as downward, so resting on ground counts as a
            // hit. A hit reported by the impact also counts. For the first 0.05 s of life nothing
            // explodes, so a block spawned touching a wall survives.
            if ((Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) && vspeed >= 0)
    || (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) && vspeed < 0)
    || (Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0)
    || (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0)
    || Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hitSomething)
            { if(handyTimer > 0.05f) { explode = true;} } //explode on hit
            // One star burst and three debris particles, then the block is removed.
            if (explode)
            {
                oHitStar newHitStar = new oHitStar();
                newHitStar.Location = Location; //starburst around
                Core.GameObjects.AddGameObject(ref newHitStar, Layer);
                for (int i = 0; i < 3; i++)
                {
                    pParticle newParticle = new pParticle();
                    newParticle.Location = Location;
                    newParticle.sheet = Game1.instance.objects16x16;
                    // The truncation gives sprite sequences 37 to 40.
                    newParticle.spriteSeq = (int)Core.RandomFloat(37, 40.99f);
                    newParticle.hspeed = Core.RandomFloat(-40 * scale, 40) * scale * ((Core.RandomChance(50f)) ? 1 : -1);
                    newParticle.vspeed = Core.RandomFloat(-100, -70) * scale;
                    newParticle.gravity = 500 * scale;
                    newParticle.alpha = 400;
                    newParticle.alphaDecay = Core.RandomFloatRange(300, 400);
                    int id = Core.GameObjects.AddGameObject(ref newParticle, Layer);
                    Game1.instance.particleCollection.GameObjectsList[id].sprite.HorzFlip = Core.RandomChance(50f);
                    Game1.instance.particleCollection.GameObjectsList[id].sprite.VertFlip = Core.RandomChance(50f);
                }
                Destroy = true;
            }
            // Covers both the off-screen case and the explosion, so the impact never outlives the
            // block.
            if (Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }
            // Only downward speed is capped, at 500 * scale; upward speed is not limited.
            vspeed += gravity * time;
            if (vspeed > 500 * scale)
            {
                vspeed = 500 * scale;
            }
            // The position uses the velocity already updated by gravity this frame.
            Location.X += hspeed * time;
            Location.Y += vspeed * time;
            // When hspeed is 0, facing keeps its last value. It starts at 0, so the sprite is
            // unflipped until the block first moves.
            if (hspeed < 0) { facing = -1; }
            if (hspeed > 0) { facing = 1; }
            if (facing == 1)
            {
                sprite.HorzFlip = true;
            }
            else
            {
                sprite.HorzFlip = false;
            }
            // This runs after the move, so the impact hitbox matches this frame's position.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
            // This is forced before sprite.Update so the randomly chosen frame is kept.
            sprite.ForceAnimationFrame(forceFrame);
            sprite.Update(); //update sprite
            // The off-screen test on the next frame reads this box.
            sprite.SetBoundingBox(ref BoundingBox); //update bounding box    
        }

        private void Draw()
        {
            sprite.Draw(); //draw sprite
            BoundingBox2D drawnBox = CollisionBox + (Vector2)Display.LocalLocation;
        }

        #region IGameObjectMembers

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

        public void Internal_GetLocation(out Microsoft.Xna.Framework.Vector2 Location)
        {
            Location = this.Location;
        }

        public void Internal_GetBoundingBox(out Quail2D.BoundingBox2D BoundingBox)
        {
            BoundingBox = this.BoundingBox;
        }

        public void Internal_GetCollisionBox(out Quail2D.BoundingBox2D CollisionBox)
        {
            CollisionBox = this.CollisionBox;
        }

        public Quail2D.cGameObjectCollectionBase Internal_GetParentCollection()
        {
            return ParentCollection;
        }

        public void Internal_Initialize(Quail2D.cGameObjectCollection<oFlyingBlock> ParentCollection, Quail2D.cLayer Layer)
        {
            //Copy variables to struct
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;

            //Set default variables
            PrevObjectIndex = -1;
            // Teleport makes the first UpdateWithCollisions reset OldLocation, so there is no
            // sweep from a stale position.
            Teleport = true;

            //Call initializer
            Initialize();

            //Set old location to prevent erroneous collisions
            OldLocation = Location;
        }

        public void Internal_Kill()
        {
            //no need to remove anything
        }

        /// <summary>
        /// Each collision pass starts from the pre-update position. Adding CollisionStepMovement
        /// NumberOfCollisionSteps times brings it back to the updated position unless tiles push
        /// it.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            //Roll back to old location
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D Box = new BoundingBox2D(ref CollisionBox, ref Location);

            // Tile resolution is skipped when the object has not moved this frame.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                //Get references to the tilemap and tileset for ease of access
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;

                //Cache the width and height of a tile - we'll use this a few times
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;

                //Enter a loop that will loop until no more tiles are hit
                bool resolved = false;
                while (!resolved)
                {
                    //Work out the tiles to check

                    //Compute the tiles that will contain the bounding box at this time
                    int minX = (int)Box.X1 / TileWidth;
                    int minY = (int)Box.Y1 / TileHeight;
                    int maxX = (int)Box.X2 / TileWidth;
                    int maxY = (int)Box.Y2 / TileHeight;

                    //Check to see if they're outside the bounds of the tilemap and if so correct them
                    if (minX < 0)
                        minX = 0;
                    if (minY < 0)
                        minY = 0;
                    if (maxX >= TileMap.Width)
                        maxX = TileMap.Width - 1;
                    if (maxY >= TileMap.Height)
                        maxY = TileMap.Height - 1;

                    //Now compute the number of tiles that could be involved
                    int NumTilesToCheck = (maxY - minY + 1) + (maxX - minX + 1);

                    //Check to make sure the array we store the experimentally checked tiles in is large enough
                    //And if not, create a new one which is and store it on the core for later use
                    if (Core.TilesToCheck.Length < NumTilesToCheck)
                        Core.TilesToCheck = new Point[NumTilesToCheck];

                    //Fill out the tiles to check array, focussing on the edge of the bounding box that the movement will first cross
                    int CurrentTilesToCheckIndex = 0;
                    // maxX is the leading column when moving in +X; minX is the leading column
                    // when moving in -X.
                    if (CollisionStepMovement.X > 0)
                    {
                        //Moving to the right, so check LHS - OR won't get here if motion is 0
                        for (int i = minY; i <= maxY; ++i)
                            Core.TilesToCheck[CurrentTilesToCheckIndex++] = new Point(maxX, i);
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        //Moving to the left so check the RHS - OR won't get here if motion is 0
                        for (int i = minY; i <= maxY; ++i)
                            Core.TilesToCheck[CurrentTilesToCheckIndex++] = new Point(minX, i);
                    }

                    // Y grows in the direction gravity pulls, so +Y movement checks the maxY row.
                    if (CollisionStepMovement.Y > 0)
                    {
                        //Moving up, so check LHS - OR won't get here if motion is 0
                        for (int i = (CollisionStepMovement.X >= 0 ? minX : minX + 1); i <= (CollisionStepMovement.X <= 0 ? maxX : maxX - 1); ++i)
                            Core.TilesToCheck[CurrentTilesToCheckIndex++] = new Point(i, maxY);
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        //Moving down, so check RHS - OR won't get here if motion is 0
                        for (int i = (CollisionStepMovement.X >= 0 ? minX : minX + 1); i <= (CollisionStepMovement.X <= 0 ? maxX : maxX - 1); ++i)
                            Core.TilesToCheck[CurrentTilesToCheckIndex++] = new Point(i, minY);
                    }

                    //Assume the collision will be handled after this loop round
                    resolved = true;

                    //Loop through the tiles we need to check
                    for (int i = 0; i < CurrentTilesToCheckIndex && resolved != false; ++i)
                    {
                        //Grab the x and y coordinates of the tile to check
                        int TileX = Core.TilesToCheck[i].X;
                        int TileY = Core.TilesToCheck[i].Y;

                        //Check to see if the tile is not an empty one, and needs to be checked
                        if (TileMap.Map[TileX, TileY].TileID != cTileMap.BLANK_TILE)
                        {
                            //If it is solid, check the direction we're coming from can collide and bounce if so
                            eTileSolidity tileSolidity = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;
                            if (tileSolidity == eTileSolidity.Solid)
                            {
                                //Work out the correct position of the bounding box and store it in the gameobject
                                float cX = 0;
                                float cY = 0;

                                //Make sure we're not stationary on the x axis
                                if (CollisionStepMovement.X > 0)
                                    cX = -(Box.X2 - (TileX * TileWidth));
                                else
                                    cX = ((TileX + 1) * TileWidth) - Box.X1;

                                //Make sure we're not stationary on the y axis
                                if (CollisionStepMovement.Y > 0)
                                    cY = -(Box.Y2 - (TileY * TileHeight));
                                else
                                    cY = ((TileY + 1) * TileHeight) - Box.Y1;

                                //Convert the collision to time - i.e. how many seconds of movement until the collision will have occured
                                //It is possible this is infinity or NaN if the motion is 0. This is fine, as float > Inf/NaN is always false
                                float XOverlapTime = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(cX / CollisionStepMovement.X);
                                // Penetration divided by step speed. With cX -2 and step X 4 the
                                // value is 0.5; with cY -6 and step Y 3 it is 2. The smaller value
                                // is chosen, so X is corrected.
                                float YOverlapTime = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(cY / CollisionStepMovement.Y);

                                //Perform tile face checks
                                if (CollisionStepMovement.X != 0)
                                {
                                    // If the neighbouring tile on the Y side is solid, this tile's
                                    // Y face is internal, so a Y correction is ruled out. This
                                    // stops snagging on seams between adjacent tiles.
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        //Moving up, check for solid block below
                                        if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity NewTileSolidity = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;
                                            if (NewTileSolidity == eTileSolidity.Solid)
                                            {
                                                YOverlapTime = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        //Moving down, check for solid block above
                                        if (TileY + 1 < TileMap.Height && TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity NewTileSolidity = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;
                                            if (NewTileSolidity == eTileSolidity.Solid)
                                            {
                                                YOverlapTime = float.MaxValue;
                                            }
                                        }
                                    }
                                }
                                // The same check for X: a solid neighbour on the trailing X side
                                // makes this X face internal.
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        //Moving right, check for solid block to left
                                        if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity NewTileSolidity = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;
                                            if (NewTileSolidity == eTileSolidity.Solid)
                                            {
                                                XOverlapTime = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        //Moving left, check for solid block to right
                                        if (TileX + 1 < TileMap.Width && TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity NewTileSolidity = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;
                                            if (NewTileSolidity == eTileSolidity.Solid)
                                            {
                                                XOverlapTime = float.MaxValue;
                                            }
                                        }
                                    }
                                }

                                //Make the least movement correction - if we're moving at all on x axis, do x axis as a special case
                                if (XOverlapTime < YOverlapTime)
                                {
                                    // The bias leaves a small gap so the next pass does not find
                                    // the same tile overlapping again.
                                    Location.X += cX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                else
                                {
                                    Location.Y += cY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }

                                //Say this has been handled - this will cause us to break
                                resolved = false;
                                break;
                            }
                            //Check to see if the tile is a one way platform and we're coming from the top
                            else if (tileSolidity == eTileSolidity.OneWayTop
                                      && CollisionStepMovement.Y > 0
                                      && TileY == maxY
                                      && Box.Y2 - CollisionStepMovement.Y <= (TileY * TileHeight))
                            {
                                //Check to see if this tile was included in the bounding box check
                                //i.e. it was lined up with the edges of the gameobject at the current moment
                                //This alone is not sufficient to decide a collision will definitely happen
                                if (Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * ((Box.Y2) - (TileY * TileHeight)) + CollisionBox.X1 < ((TileX + 1) * TileWidth))
                                {
                                    if (Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * ((Box.Y2) - (TileY * TileHeight)) + CollisionBox.X2 > (TileX * TileWidth))
                                    {
                                        //Make the correct change to the object
                                        Location.Y = (TileY * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;

                                        //Say this has been handled - this will cause us to break
                                        resolved = false;
                                    }
                                }
                            }
                        }
                    }

                    //Recalculate the box
                    Box.Set(ref CollisionBox, ref Location);
                }
            }

            // Object collisions run after tile resolution and use the resolved Location.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                //Iterate over the objects we'll need to check
                foreach (Type type in ParentCollection.CollideWithObjectTypes)
                {
                    // This passes ref this, so the collision code works on this object itself
                    // rather than a copy.
                    Core.GameObjects.GameObjectCollections[type].CollisionCheckOnLayer<oFlyingBlock>(ref this, ObjectIndex, LayerIndex);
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
        /// OldLocation is taken before Update, so the whole frame's movement can be split into
        /// collision steps.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            //keep old location to revert to if colliding
            OldLocation = Location;

            //Update
            Update();

            //Check whether teleported, and clear flag
            if (Teleport)
            {
                Teleport = false;
                // A teleport sets OldLocation to Location, which makes the step movement zero and
                // prevents sweeping across the jump.
                OldLocation = Location;
            }

            //Compute the movement to do during the collision step per collision
            if (Location != OldLocation)
                CollisionStepMovement = (Location - OldLocation) / Core.NumberOfCollisionSteps;
            else
                CollisionStepMovement = Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // The sprite draw and the box in Draw read Display.LocalLocation, so it is set first.
            Display.LocalLocation = Location;
            Draw();
        }

        /// <summary>
        /// Hits on others are reported through the impact's hitSomething, which Update reads, not
        /// through this callback.
        /// </summary>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            //default should be empty
        }
        #endregion

        //Variables used internally by Quail2D
        int PrevObjectIndex;
        Vector2 OldLocation;
        public Vector2 CollisionStepMovement;

        //Variables used internally on every object
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        //Reference to the parent collection
        cGameObjectCollection<oFlyingBlock> ParentCollection;

        //Layer this GameObject belongs to
        public cLayer Layer;
    }
}
