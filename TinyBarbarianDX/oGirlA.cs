using System;
using System.Linq;
using Quail2D;
using Microsoft.Xna.Framework;

namespace TinyBarbarianDX
{
    public struct oGirlA : IGameObject<oGirlA>
    {
        public cSprite sprite;
        int scale;
        bool playerDead;
        bool handled;
        float time;
        int hitNum, impactNum;
        public bool hit;
        float alpha;
        Vector2 power;
        float walkSpeed, jumpSpeed;
        public int facing;
        float jumpPower;
        float pauseTime;
        float turnTime;
        float maxFall;
        bool jumpPause;
        float resistX;
        float resistY;
        public bool jump;
        bool dead;
        public bool spawnGob;
        public float vspeed;
        float hspeed;
        float gravity;
        int myImpact;
        float hitTime;
        public Vector2 moveTarget;
        public float minDistFromTarget;
        float idleTime;
        float walkAccel;
        public bool getOnCat;
        bool gotOnCat;
        public int myCat;
        public Vector2 mountLocation;
        public Vector2 rideLocation;
        public int rideAnim;
        bool lookBack;
        float lookBackTime;

        cGameObjectCollection<oGirlA> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        private void Initialize()
        {
            sprite = default(cSprite);
            sprite.Init(Game1.instance.girlA, 0f, 0f, 0);
            alpha = 3f;
            scale = 3;
            hitNum = -1;
            impactNum = -1;
            myImpact = -1;
            power.Y = -60*scale;
            power.X = 40*scale;
            resistX = -10*scale;
            resistY = -30*scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;
            walkAccel = 90 * scale;
            walkSpeed = 40 * scale;
            jumpPower = 150 * scale;
            jumpSpeed = 40 * scale;

            if ( Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                facing = -1;
            else
                facing = 1;

            CollisionBox = new BoundingBox2D(-3 * scale, -15 * scale, 3 * scale, 0);
            
        }

        private void Update()
        {
            time = Core.TimeElapsed;
            handled = false;

            if (gotOnCat)
            {
                lookBackTime += time;
                if (lookBackTime >= 6)
                {
                    lookBack = !lookBack;
                    lookBackTime = 0;
                }
            }

            if (hitTime > 0)
            {
                
                hitTime -= time;
            }

            
            if ( Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }

            if (getOnCat)
            {
                Teleport = true;
                Game1.instance.catCollection.GameObjectsList[myCat].girlRides = true;
                if (gotOnCat == false && sprite.AnimationSequence != 3)
                {
                    sprite.RunAnimation(3);
                }

                if (sprite.AnimationSequence == 3 && !sprite.IsAnimating())
                {
                    gotOnCat = true;
                }

                Location = mountLocation;

                sprite.SpriteTransform.Origin = rideLocation - Location;

                if (gotOnCat)
                {
                    if (rideAnim == 5 && lookBack == true)
                    {
                        rideAnim = 7;
                    }
                    sprite.RunAnimation(rideAnim);

                }
            }

            else // NOT ON CAT

            {
                if (Game1.instance.currentLevelName == "dun_g")
                {
                    gravity = 0;
                    moveTarget = Game1.instance.tinyBCollection.GameObjectsList[0].Location;

                    if (moveTarget.X < Layer.TileMap.Width * 16 * scale - 16.5f*scale*16)
                    {
                        moveTarget.X = Layer.TileMap.Width * 16 * scale - 16.5f * scale * 16;
                    }
                    if (moveTarget.X > Layer.TileMap.Width * 16 * scale - 14.5f * scale * 16)
                    {
                        moveTarget.X = Layer.TileMap.Width * 16 * scale - 14.5f * scale * 16;
                    }
                    minDistFromTarget = 8*scale;
                }

                //stand on floor
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed >= 0) && vspeed >= 0)
                {
                    vspeed = 0;
                    jump = false;
                }
                else
                {
                    vspeed += gravity * time;
                    jump = true;
                }

                if (Layer.IsTileColumnSolid(Location.X + (facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + 2 * scale * facing, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3))
                {

                    if (Layer.IsTileSolid((int)Location.X + facing * 16 * scale, (int)Location.Y- 16 * scale) || (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X && facing == 1 || Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X && facing == -1))
                    {
                        hspeed = 0;
                    }

                    else if (jump == false)
                    {
                        vspeed -= jumpPower;
                    }

                }

                if (Location.X < moveTarget.X - minDistFromTarget)
                {
                    hspeed += walkAccel * time;
                    if (hspeed > walkSpeed)
                    {
                        hspeed = walkSpeed;
                    }
                }
                else if (Location.X > moveTarget.X + minDistFromTarget)
                {
                    hspeed -= walkAccel * time;
                    if (hspeed < -walkSpeed)
                    {
                        hspeed = -walkSpeed;
                    }
                }
                else
                {
                    if (hspeed > 0)
                    {
                        hspeed -= walkAccel * time;
                        if (hspeed <= 0)
                        {
                            hspeed = 0;
                        }
                    }
                    if (hspeed < 0)
                    {
                        hspeed += walkAccel * time;
                        if (hspeed >= 0)
                        {
                            hspeed = 0;
                        }
                    }
                }

                if (hspeed != 0)
                {
                    idleTime = 0;
                }

                if (hspeed > 0)
                {
                    facing = 1;
                }
                if (hspeed < 0)
                {
                    facing = -1;
                }

                if (facing == 1)
                {
                    sprite.HorzFlip = true;
                }
                else
                {
                    sprite.HorzFlip = false;
                }

                if (vspeed > maxFall)
                {
                    vspeed = maxFall;
                }

                if (hspeed != 0)
                {
                    sprite.RunAnimation(0);
                }
                if (hspeed == 0 && vspeed == 0)
                {
                    idleTime += time;

                    if (idleTime > 5)
                    {
                        if (sprite.AnimationSequence == 2 && !sprite.IsAnimating())
                        {
                            sprite.RunAnimation(1);
                            idleTime = 0;
                        }
                        else
                        {
                            sprite.RunAnimation(2);
                        }
                    }
                    else
                    {
                        sprite.RunAnimation(1);
                    }


                }

            }

            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            if (Destroy && myImpact >= 0)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
               
            }

            if (!dead && myImpact >= 0)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
            }

            sprite.TintColor = new Color(1, 1, 1, alpha);

            sprite.Update();

            sprite.SetBoundingBox(ref BoundingBox);
        }

        private void Draw()
        {

            sprite.Draw();

            BoundingBox2D CollB = CollisionBox + Display.LocalLocation.Value;
            
        }

        private void LateUpdate()
        {
            if( getOnCat)
            {
                Game1.instance.catCollection.GameObjectsList[ myCat ].girlRides = true;

            Location = mountLocation;

            sprite.SpriteTransform.Origin = rideLocation - Location;

            }
            
        }

        #region All below this line is just for the IGameObject interface; do not edit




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


        public void Internal_Initialize(cGameObjectCollection<oGirlA> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            this.PrevObjectIndex = -1;
            Teleport = true;
            Initialize();
            OldLocation = Location;
        }

        public void Internal_Kill()
        {
            
        }


        public void Internal_PrepareForCollision()
        { // Set the Location to be that in the previous step
            Location = OldLocation;
        }


        public void Internal_DoCollisionStepMovement()
        { Location += CollisionStepMovement; }


        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D CollisionBoundingBox = new BoundingBox2D(ref CollisionBox, ref Location);

            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null)
            {
                if (Location != OldLocation)
                {
                    cTileMap TileMap = Layer.TileMap;
                    cTileSet TileSet = TileMap.TileSet;
                    int TileWidth = TileSet.TileWidth;
                    int TileHeight = TileSet.TileHeight;

                    // Run through the checks again and again until everything is sorted out
                    bool Ready = false;
                    while (Ready == false)
                    {
                        // Make some temporary variables to stop us re-calculating things
                        int X1 = (int)CollisionBoundingBox.X1 / TileWidth;
                        int Y1 = (int)CollisionBoundingBox.Y1 / TileHeight;
                        int X2 = (int)CollisionBoundingBox.X2 / TileWidth;
                        int Y2 = (int)CollisionBoundingBox.Y2 / TileHeight;

                        // Restrict to the dimensions of the TileMap
                        if (X1 < 0)
                            X1 = 0;
                        if (Y1 < 0)
                            Y1 = 0;
                        if (X2 >= TileMap.Width)
                            X2 = TileMap.Width - 1;
                        if (Y2 >= TileMap.Height)
                            Y2 = TileMap.Height - 1;

                        // Allocate enough room for the tiles that this object could occupy
                        int NumTilesToCheck = (Y2 - Y1 + 1) + (X2 - X1 + 1);
                        if (Core.TilesToCheck.Length < NumTilesToCheck)
                        {
                            Core.TilesToCheck = new Point[NumTilesToCheck];
                        }

                        // Put the 4-side-adjacent tiles into the array
                        int TilesChecked = 0;
                        if (CollisionStepMovement.X > 0)
                        {
                            for (int Y = Y1; Y <= Y2; Y++)
                            {
                                Core.TilesToCheck[TilesChecked++] = new Point(X2, Y);
                            }
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int Y = Y1; Y <= Y2; Y++)
                            {
                                Core.TilesToCheck[TilesChecked++] = new Point(X1, Y);
                            }
                        }
                        if (CollisionStepMovement.Y > 0)
                        {
                            for (int X = (CollisionStepMovement.X >= 0 ? X1 : X1 + 1); X <= (CollisionStepMovement.X <= 0 ? X2 : X2 - 1); X++)
                            {
                                Core.TilesToCheck[TilesChecked++] = new Point(X, Y2);
                            }
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int X = (CollisionStepMovement.X >= 0 ? X1 : X1 + 1); X <= (CollisionStepMovement.X <= 0 ? X2 : X2 - 1); X++)
                            {
                                Core.TilesToCheck[TilesChecked++] = new Point(X, Y1);
                            }
                        }

                        // Assume we're ready to finish unless we find we need to move some objects
                        Ready = true;

                        // Go through each of these tiles in turn.  As soon as we move an object again, stop all the loops.
                        for (int TileToCheckIndex = 0; TileToCheckIndex < TilesChecked && Ready != false; TileToCheckIndex++)
                        {
                            // Find out which tile we're dealing with, on a temp variables
                            int TileX = Core.TilesToCheck[TileToCheckIndex].X;
                            int TileY = Core.TilesToCheck[TileToCheckIndex].Y;

                            // Check for this tile id, and continue on to the next tile if we find nothing here
                            if (TileMap.Map[TileX, TileY].TileID != cTileMap.BLANK_TILE)
                            {
                                // Since we have the tile here, find out how it's solid
                                eTileSolidity Solidity = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;

                                // If the tile is all solid
                                if (Solidity == eTileSolidity.Solid)
                                {
                                    // Decide whether to move in the x our y direction
                                    // Work out the x and y distances needed to move to not collide with this tile
                                    float XDist;
                                    if (CollisionStepMovement.X > 0)
                                        XDist = -(CollisionBoundingBox.X2 - (TileX + 0) * TileWidth);
                                    else
                                        XDist = +((TileX + 1) * TileWidth - CollisionBoundingBox.X1);
                                    float YDist;
                                    if (CollisionStepMovement.Y > 0)
                                        YDist = -(CollisionBoundingBox.Y2 - (TileY + 0) * TileHeight);
                                    else
                                        YDist = +((TileY + 1) * TileHeight - CollisionBoundingBox.Y1);

                                    // Work out the movement in each axis needed to undo the
                                    // collision in that direction, so we can decide which axis
                                    // to move in.  Use large values if there is no movement in
                                    // that direction.
                                    float XMoveNeeded = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(XDist / CollisionStepMovement.X);
                                    float YMoveNeeded = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(YDist / CollisionStepMovement.Y);

                                    // Make "unavailable" any axes that we are moving along, where the narrowest
                                    // wall seems possible, but is not present because the tile isn't filled
                                    // in the movement direction (i.e. if we're moving left, but there's no
                                    // filled tile to the left of this one)
                                    if (CollisionStepMovement.X != 0)
                                    {
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity NeighbourSolidity = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;
                                                if (NeighbourSolidity == eTileSolidity.Solid)
                                                    YMoveNeeded = float.MaxValue;
                                            }
                                        }
                                        else if (CollisionStepMovement.Y < 0)
                                        {
                                            if (TileY + 1 < TileMap.Height && TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity Tile2Solidity = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;
                                                if (Tile2Solidity == eTileSolidity.Solid)
                                                    YMoveNeeded = float.MaxValue;
                                            }
                                        }
                                    }
                                    if (CollisionStepMovement.Y != 0)
                                    {
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity NeighbourSolidity = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;
                                                if (NeighbourSolidity == eTileSolidity.Solid)
                                                    XMoveNeeded = float.MaxValue;
                                            }
                                        }
                                        else if (CollisionStepMovement.X < 0)
                                        {
                                            if (TileX + 1 < TileMap.Width && TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity Tile2Solidity = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;
                                                if (Tile2Solidity == eTileSolidity.Solid)
                                                    XMoveNeeded = float.MaxValue;
                                            }
                                        }
                                    }

                                    // Move in the most appropriate direction), and continue with the loops
                                    if (XMoveNeeded < YMoveNeeded)
                                        Location.X += XDist + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    else
                                        Location.Y += YDist + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    Ready = false;

                                    // Escape these loops so that we recalculate from the start
                                    // (just the tile loop, not all loops, to allow for object
                                    // collision checking too)
                                    break;
                                }

                                // Else, if the tile is solid from the top only, give the object a push if it's close enough to the top...
                                else if (Solidity == eTileSolidity.OneWayTop)
                                {
                                    // If the object is moving down
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        // ...and we're checking the bottom-most tile of those occupied...
                                        if (TileY == Y2)
                                        {
                                            // ...and the bounding box is above the height of that tile in the tile map (with some headroom)...
                                            if (CollisionBoundingBox.Y2 - CollisionStepMovement.Y <= TileY * TileHeight)
                                            {
                                                // ...then push the object, "furniture-left" style, up
                                                // onto the top of this tile, if they're horizontally
                                                // intersecting enough.  First estimate where the object should
                                                // be on the X axis.
                                                float EstX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (CollisionBoundingBox.Y2 - TileY * TileHeight);
                                                if (EstX + CollisionBox.X1 < (TileX + 1) * TileWidth && EstX + CollisionBox.X2 > TileX * TileWidth)
                                                {
                                                    Location.Y = TileY * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;

                                                    // Escape these loops so that we recalculate from the start
                                                    // (just the tile loop, not all, to allow for object
                                                    // collision checking too)
                                                    Ready = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Now recalculate the collision box
                        CollisionBoundingBox.Set(ref CollisionBox, ref Location);
                    }
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null)
                foreach (Type TypeChosenToCheckAgainst in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[TypeChosenToCheckAgainst].CollisionCheckOnLayer<oGirlA>(ref this, ObjectIndex, LayerIndex);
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

        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;
            Update();
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }


        public void Internal_Draw()
        {
            Quail2D.Display.LocalLocation = Location;
            Draw();
        }


        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U> { }

        #endregion
    }
}
