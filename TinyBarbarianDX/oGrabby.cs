using System;
using Quail2D;
using Microsoft.Xna.Framework;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Hand hazard. It rises out of hiding when the player comes near, hurts on contact, then hides
    /// for grabDelay seconds.
    /// </summary>
    public struct oGrabby : IGameObject<oGrabby>
    {
        #region Enums and Structures


        #endregion

        // Fields and properties
        cSprite sprite;
        int scale;
        public int hp;              // hit points
        bool handled;
        float time;
        int hitNum;
        int impactNum;
        public bool hit;
        float alpha;
        Vector2 power;
        bool drawMe;
        float grabTimer;
        float grabDelay;
        public int facing;
        bool dead;
        int myImpact;
        bool trigger;


        #region Data Members - Variables (these will be set automatically)

        /// <summary>
        /// The collection of this GameObject.
        /// </summary>
        cGameObjectCollection<oGrabby> ParentCollection;

        #endregion

        #region Data Members - Settable in Object Settings Window

        /// <summary>
        /// The current layer of this GameObject.
        /// </summary>
        public cLayer Layer;

        #endregion

        #region Data Members - Settable in Code



        #endregion

        #region Data Members - Read-only

        /// <summary>
        /// The previous index of this GameObject.
        /// </summary>
        int PrevObjectIndex;

        /// <summary>
        /// The location of this GameObject in the last step of the previous update.
        /// </summary>
        Vector2 OldLocation;

        /// <summary>
        /// The amount of movement during the current collision step.
        /// </summary>
        public Vector2 CollisionStepMovement;

        #endregion

        #region Data Members - Special

        /// <summary>
        /// This member will automatically be set to true when you call kill() on this GameObject. 
        /// Once set to true, this member cannot be set back to false.
        /// </summary>
        public bool Destroy;

        /// <summary>
        /// If set to true, the object will not update its CollisionStepMovement this update. 
        /// This member will be automatically set to false at the beginning of each new Update so set it to true every update to let it take effect.
        /// </summary>
        public bool Teleport;

        /// <summary>
        /// This variable controls the location of the GameObject.
        /// </summary>
        public Vector2 Location;

        /// <summary>
        /// The bounding box of this GameObject takes up in the world.
        /// </summary>
        public BoundingBox2D BoundingBox;

        /// <summary>
        /// The collision box of this GameObject. If a cCollisionSystem2D is set to not use CollisionBoxes, 
        /// this member will be automatically updated to reflect the BoundingBox.
        /// </summary>
        public BoundingBox2D CollisionBox;

        #endregion

        #region Setup functions

        void Initialize()
        {
            /// Write code you would normally put in a constructor, and it will be run when the object is created.
            sprite = new cSprite();
            sprite.Init(Game1.instance.hand, 0, 0, 0);
            alpha = 3f;
            hp = 1;
            // Scale comes from the game here, not a fixed 3 as in oGobbo.
            scale = Game1.instance.scale;
            hitNum = -1;
            impactNum = -1;
            // grabTimer starts at 0, so the first grab can fire as soon as the player is within
            // range.
            grabDelay = 2.5f;
            
            

            // Contact power is passed to GetHit: 60*scale upward and 40*scale across.
            power.Y = -1f * 60f * scale;
            power.X = 1f * 40f * scale;
            
            // Y2 is 0, so the box grows up from Location. Y1 is reset on each animation frame in
            // Update.
            CollisionBox = new BoundingBox2D(-3 * scale, -11 * scale, 5 * scale, 0);
        }

        #endregion

        #region Update functions

        void Update()
        {
            time = Core.TimeElapsed;
            handled = false;       // true if a hit has already been registered
            // After a grab the timer goes negative and stays there until the next grab resets it.
            grabTimer -= time;      // count down

            // check the time and also if close enough to the player to hit
            if (grabTimer <= 0f && drawMe == false && (Math.Abs(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X - this.Location.X) < (48 * scale)))
            {
                // A grab needs the hand hidden, the timer at or below zero, and the player within
                // 48*scale horizontally. Clearing hit makes it harmful again.
                hit = false;
                drawMe = true;
                sprite.RunAnimation(0);
                sprite.ForceAnimationFrame(0);
                trigger = true;
            }

            // play the grab sound once the hand reaches frame 4, if on screen
            if (sprite.AnimationFrame == 4 && trigger == true && !Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
            {
                // trigger lets the sound play once per grab even if frame 4 lasts several updates.
                // The 50-pixel margin lets it play just off screen too.
                Game1.SFX.Play(Game1.SFX.grabbyHand);
                trigger = false;
            }
            if (drawMe)
            {
                // set hand size for hits on tinyb
                switch (sprite.AnimationFrame)
                {
                    // The box top follows the drawn hand height for each frame. Frames past 7 keep
                    // the last value set.
                    case 0:
                        this.CollisionBox.Y1 = -7 * scale;
                        break;
                    case 1:
                        this.CollisionBox.Y1 = -11 * scale;
                        break;
                    case 2:
                        this.CollisionBox.Y1 = -12 * scale;
                        break;
                    case 3:
                        this.CollisionBox.Y1 = -13 * scale;
                        break;
                    case 4:
                        this.CollisionBox.Y1 = -6 * scale;
                        break;
                    case 5:
                        this.CollisionBox.Y1 = -3 * scale;
                        break;
                    case 6:
                        this.CollisionBox.Y1 = -2 * scale;
                        break;
                    case 7:
                        this.CollisionBox.Y1 = -2 * scale;
                        break;
                    
                }
                // Frames 7 and up are the retreat and deal no damage.
                if (sprite.AnimationFrame > 6)
                {
                    hit = true;
                }

                // When the animation ends, hide the hand and restart the delay. hit stays true, so
                // it cannot hurt while hidden until the next grab clears it.
                if (sprite.IsAnimating() == false)
                {
                    hit = true;                 // reset animation
                    drawMe = false;
                    grabTimer = grabDelay;
                }
            }






            sprite.TintColor = new Microsoft.Xna.Framework.Color(1.0f, 1.0f, 1.0f, alpha);
            sprite.Update();
            sprite.SetBoundingBox(ref this.BoundingBox);
        }

        #endregion

        #region Collision functions

        /// <summary>
        /// Hits are only dealt out here. Nothing in this method changes the hand's own state.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (this.handled == true)
            {
                return;
            }            

            // tinyB
            if (GameObject.GetType() == typeof(oTinyB))
            {
                // deliver the damage to tinyb

                if (this.hit == false && this.hp > 0 && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible == false && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit == false && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead == false)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    
                }
            }

            //Cat
            if (GameObject.GetType() == typeof(oCat))
            {
               
                // The cat and bee are only hit while ridden.
                if (this.hit == false && this.hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride == true)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                   
                }
            }
            //Bee
            if (GameObject.GetType() == typeof(oBee))
            {
                
                if (this.hit == false && this.hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride == true)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);

                }
            }
        }





        #endregion

        #region Interface-required functions

        #region Gets



        /// <summary>
        /// Returns the PrevObjectIndex of this GameObject.
        /// </summary>
        public int Internal_GetPrevObjectIndex()
        {
            return PrevObjectIndex;
        }

        /// <summary>
        /// Sets the PrevObjectIndex of this GameObject.
        /// </summary>
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
        {
            this.PrevObjectIndex = PrevObjectIndex;
        }

        /// <summary>
        /// Returns the Destroy of this GameObject.
        /// </summary>
        public bool Internal_GetDestroy()
        {
            return Destroy;
        }

        /// <summary>
        /// Returns the Teleport of this GameObject.
        /// </summary>
        public bool Internal_GetTeleport()
        {
            return Teleport;
        }

        /// <summary>
        /// Returns the Location of this GameObject.
        /// </summary>
        public void Internal_GetLocation(out Vector2 Location)
        {
            Location = this.Location;
        }

        /// <summary>
        /// Returns the BoundingBox of this GameObject.
        /// </summary>
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox)
        {
            BoundingBox = this.BoundingBox;
        }

        /// <summary>
        /// Returns the CollisionBox of this GameObject.
        /// </summary>
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox)
        {
            CollisionBox = this.CollisionBox;
        }

        /// <summary>
        /// Returns the ParentCollection of this GameObject.
        /// </summary>
        public cGameObjectCollectionBase Internal_GetParentCollection()
        {
            return ParentCollection;
        }

        #endregion

        #region Internal functions

        /// <summary>
        /// Initializes this GameObject.
        /// </summary>
        /// <param name="ParentCollection">The collection of this GameObject.</param>
        /// <param name="Layer">The initial layer of this GameObject.</param>
        public void Internal_Initialize(cGameObjectCollection<oGrabby> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;

            this.Layer = Layer;

            this.PrevObjectIndex = -1;

            // Teleport makes the first UpdateWithCollisions take no sweep from a zero OldLocation.
            Teleport = true;

            Initialize();

            // Set after Initialize so the first collision pass starts from the spawn point.
            OldLocation = Location;
        }

        /// <summary>
        /// Kills this GameObject.
        /// </summary>
        public void Internal_Kill()
        {
        }

        /// <summary>
        /// Moves this GameObject back to its location before the update, ready for the collision steps.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            // Rewinds to the start of this update so the collision steps replay the movement piece
            // by piece.
            Location = OldLocation;
        }

        /// <summary>
        /// Applies the CollisionStepMovement given to this GameObject.
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        #endregion

        #endregion

        #region Kind-Specific functions

        #endregion

        #region Update Functions

        /// <summary>
        /// Checks for collisions with this GameObject.
        /// </summary>
        /// <param name="ObjectIndex">The index of this GameObject in the cGameObjectCollection.</param>
        /// <param name="LayerIndex">The index of this layer in the cGameObjectCollection.</param>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D CollisionLocationBox = new BoundingBox2D(ref CollisionBox, ref Location);
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;

                int TileWidth = TileSet.TileWidth, TileHeight = TileSet.TileHeight;

                bool DoneColliding = false;

                while (!DoneColliding)
                {
                    // Integer division turns pixel edges into tile indices. The clamps below keep
                    // them inside the map.
                    int fromTileX = (int)CollisionLocationBox.X1 / TileWidth, fromTileY = (int)CollisionLocationBox.Y1 / TileHeight,
                        toTileX = (int)CollisionLocationBox.X2 / TileWidth, toTileY = (int)CollisionLocationBox.Y2 / TileHeight;

                    #region Make sure tiles we are going to check are all on the tile map.

                    if (fromTileX < 0) fromTileX = 0;

                    if (fromTileY < 0) fromTileY = 0;

                    if (toTileX >= TileMap.Width) toTileX = TileMap.Width - 1;

                    if (toTileY >= TileMap.Height) toTileY = TileMap.Height - 1;

                    #endregion

                    // Room for one full column plus one full row, which is the most the leading
                    // edges can add.
                    int NumTilesToCheck = 1 + toTileY - fromTileY;

                    NumTilesToCheck += 1 + toTileX - fromTileX;

                    if (Core.TilesToCheck.Length < NumTilesToCheck) Core.TilesToCheck = new Point[NumTilesToCheck];

                    int NumTilesToCheckIndex = 0;

                    #region Get tiles that the object is potentially colliding with.

                    // Only the tiles on the leading side are tested. Tiles it is moving away from
                    // cannot block it.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int y = fromTileY; y <= toTileY; y++)
                        {
                            Core.TilesToCheck[NumTilesToCheckIndex++] = new Point(toTileX, y);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int y = fromTileY; y <= toTileY; y++)
                        {
                            Core.TilesToCheck[NumTilesToCheckIndex++] = new Point(fromTileX, y);
                        }
                    }

                    if (CollisionStepMovement.Y > 0)
                    {
                        // When moving left, the leftmost tile of the row was already added as part
                        // of the column, so the row starts one further right. When moving right,
                        // the right end is shortened the same way.
                        int x = CollisionStepMovement.X >= 0 ? fromTileX : 1 + fromTileX;
                        while (x <= (CollisionStepMovement.X <= 0 ? toTileX : toTileX - 1))
                        {
                            Core.TilesToCheck[NumTilesToCheckIndex++] = new Point(x, toTileY);
                            x++;
                        }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        int x = CollisionStepMovement.X >= 0 ? fromTileX : 1 + fromTileX;
                        while (x <= (CollisionStepMovement.X <= 0 ? toTileX : toTileX - 1))
                        {
                            Core.TilesToCheck[NumTilesToCheckIndex++] = new Point(x, fromTileY);
                            x++;
                        }
                    }

                    #endregion

                    DoneColliding = true;

                    for (int i = 0; i < NumTilesToCheckIndex && DoneColliding != false; i++)
                    {
                        int x = Core.TilesToCheck[i].X, y = Core.TilesToCheck[i].Y;
                        if (TileMap.Map[x, y].TileID != cTileMap.BLANK_TILE)
                        {
                            eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[x, y].TileID].Solidity;

                            if (TileSolidity == eTileSolidity.Solid)
                            {
                                float CollisionX;

                                // Signed distance to push the box back out of this tile on each
                                // axis, away from the direction of travel.
                                if (CollisionStepMovement.X > 0) CollisionX = -(CollisionLocationBox.X2 - x * TileWidth);
                                else CollisionX = (x + 1) * TileWidth - CollisionLocationBox.X1;

                                float CollisionY;

                                if (CollisionStepMovement.Y > 0) CollisionY = -(CollisionLocationBox.Y2 - y * TileHeight);
                                else CollisionY = (y + 1) * TileHeight - CollisionLocationBox.Y1;

                                // Converts the push into step counts. The axis needing fewer steps
                                // back is the one it entered through. An axis with no movement
                                // never wins.
                                float MostX = CollisionStepMovement.X == 0 ? float.MaxValue :
                                    Math.Abs(CollisionX / CollisionStepMovement.X);
                                float MostY = CollisionStepMovement.Y == 0 ? float.MaxValue :
                                    Math.Abs(CollisionY / CollisionStepMovement.Y);

                                // If the tile next to this one, across the face being tested, is
                                // solid, that face is internal, and pushing along it would snag on
                                // seams.
                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if (y - 1 >= 0 && TileMap.Map[x, y - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileUpSolidity = TileSet.TileList[TileMap.Map[x, y - 1].TileID].Solidity;

                                            if (TileUpSolidity == eTileSolidity.Solid)
                                            {
                                                MostY = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (y + 1 < TileMap.Height && TileMap.Map[x, y + 1].TileID != cTileMap.BLANK_TILE)

                                        {
                                            eTileSolidity TileDownSolidity = TileSet.TileList[TileMap.Map[x, y + 1].TileID].Solidity;

                                            if (TileDownSolidity == eTileSolidity.Solid)
                                            {
                                                MostY = float.MaxValue;
                                            }
                                        }
                                    }
                                }

                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (x - 1 >= 0 && TileMap.Map[x - 1, y].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileLeftSolidity = TileSet.TileList[TileMap.Map[x - 1, y].TileID].Solidity;

                                            if (TileLeftSolidity == eTileSolidity.Solid)
                                            {
                                                MostX = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (x + 1 < TileMap.Width && TileMap.Map[x + 1, y].TileID != cTileMap.BLANK_TILE)

                                        {
                                            eTileSolidity TileRightSolidity = TileSet.TileList[TileMap.Map[x + 1, y].TileID].Solidity;

                                            if (TileRightSolidity == eTileSolidity.Solid)
                                            {
                                                MostX = float.MaxValue;
                                            }
                                        }
                                    }
                                }

                                // The bias leaves a small gap so the next pass does not find the
                                // box touching the same tile.
                                if (MostX < MostY)
                                {
                                    Location.X += CollisionX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                else
                                {
                                    Location.Y += CollisionY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }

                                // After a solid push the tile list is rebuilt from the moved box,
                                // so the loop runs until no tile overlaps.
                                DoneColliding = false;
                                break;
                            }
                            else if (TileSolidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0)
                            {
                                // A one-way tile only catches a downward move whose bottom edge
                                // was at or above the tile top before this step.
                                if (y == toTileY && CollisionLocationBox.Y2 - CollisionStepMovement.Y <= y * TileHeight)
                                {
                                    // Back-projects X to the moment the bottom crossed the tile
                                    // top, so a diagonal fall only lands if it was over the tile
                                    // then.
                                    float CollisionX = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) *
                                        (CollisionLocationBox.Y2 - y * TileHeight);

                                    if (CollisionX + CollisionBox.X1 < (x + 1) * TileWidth &&
                                        CollisionX + CollisionBox.X2 > x * TileWidth)
                                    {
                                        Location.Y = y * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;

                                        DoneColliding = false;
                                    }
                                }
                            }
                        }
                    }

                    // Re-place the box at the corrected Location before the next pass.
                    CollisionLocationBox.Set(ref CollisionBox, ref Location);
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
                }
            }
        }

        /// <summary>
        /// Updates this GameObject without moving it.
        /// </summary>
        public void Internal_Update()
        {
            Update();
        }

        /// <summary>
        /// Updates this GameObject after it has moved due to collisions.
        /// </summary>
        public void Internal_LateUpdate()
        {
        }

        /// <summary>
        /// Updates this GameObject and calculates movement from collisions.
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

            // Movement is split evenly over the collision steps. For example, (12, -6) over 3
            // steps is (4, -2) per step.
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        #endregion

        #region Draw functions

        /// <summary>
        /// Draws this GameObject.
        /// </summary>
        public void Internal_Draw()
        {
            Display.LocalLocation = Location;

            Draw();
        }

        #endregion

        #region Main Draw function

        void Draw()
        {
            // While hidden nothing is drawn.
            if(drawMe)
            {
                sprite.Draw();
            }

            BoundingBox2D DrawLocation = CollisionBox + Display.LocalLocation.Value;
        }

        #endregion

        /// <summary>
        /// Is called when this GameObject collides with another GameObject.
        /// </summary>
        /// <param name="GameObject">The source of the collision.</param>
        /// <param name="ObjectIndex">The index of the source GameObject.</param>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            #region Collide with self

            this.Collide(ref GameObject, ObjectIndex);

            #endregion
        }
    }
}
