/*
 * A thrown egg that flies until it touches solid tiles or is struck, then bursts into an
 * oHoopSnake and particles. Each frame it adds gravity to vspeed, moves by hspeed times facing
 * plus a speed vector along angle, and probes one pixel past each side of its collision box for
 * solid tiles. A hurtful oSwordBox contact in Collide sets hit, and the next Update bursts the
 * egg; contact with oTinyB, or with a ridden oCat or oBee, calls their GetHit with power. The
 * Internal_ methods plug the struct into its collection: Internal_UpdateWithCollisions records
 * OldLocation, runs Update and splits the move into collision steps, and
 * Internal_CheckForCollisions pushes the egg out of solid tiles. State is shared through
 * Game1.instance collections, and the wrap rule is read from the first object in
 * treeOfWoeRulesCollection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oSnakeEgg : IGameObject<oSnakeEgg>
    {
        #region variables

        cSprite sprite;
        /// <summary>
        /// gravity is added to vspeed every frame. hspeed is multiplied by facing, so its sign
        /// comes from facing.
        /// </summary>
        public float gravity, hspeed, vspeed;
        int scale;
        /// <summary>
        /// angle is in degrees and sets both the extra velocity along cos/sin and the sprite
        /// rotation; speed is the size of that velocity.
        /// </summary>
        public float angle, speed;
        /// <summary>
        /// Used as a sign multiplier on hspeed; a value of exactly 1 flips the sprite horizontally.
        /// </summary>
        public float facing;
        public cSpriteSheet sheet;
        public int spriteSeq;

        /// <summary>
        /// Set by a hurtful sword box in Collide; it makes the next Update burst the egg, and it
        /// stops later hits and damage from the egg.
        /// </summary>
        bool hit;

        /// <summary>
        /// Knockback passed to GetHit on whatever the egg hurts.
        /// </summary>
        public Vector2 power;

        float resistX, resistY;

        /// <summary>
        /// time is this frame's elapsed time from Core.TimeElapsed and scales all movement;
        /// totalTime accumulates it.
        /// </summary>
        float totalTime, time;

        /// <summary>
        /// Cleared at the start of each Update; Collide returns at once while it is true.
        /// </summary>
        bool handled;

        public bool goesThruWalls;
        /// <summary>
        /// Becomes true the first time the egg is within 50 of the screen, so eggs spawned
        /// off-screen are not destroyed before they appear.
        /// </summary>
        bool active;

        public bool dust;

        /// <summary>
        /// Makes the wrap shift happen once per period in which snakeChaseWrap is on.
        /// </summary>
        bool wrapped;

        #endregion

        #region Template Variables

        private cGameObjectCollection<oSnakeEgg> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;
        /// <summary>
        /// Position before this frame's Update; collision handling rewinds to it and replays the
        /// move in steps.
        /// </summary>
        private Vector2 OldLocation;

        /// <summary>
        /// One step's share of this frame's movement, computed in Internal_UpdateWithCollisions.
        /// </summary>
        public Vector2 CollisionStepMovement;

        /// <summary>
        /// Teleport skips the swept move for one frame, so a jump in Location is not treated as
        /// travel through tiles.
        /// </summary>
        public bool Destroy, Teleport;

        public Vector2 Location;
        public BoundingBox2D BoundingBox, CollisionBox;

        #endregion

        #region JDoc: Initialize

        /// <summary>
        /// Loads the sprite from the hoopSnake sheet and builds a square collision box centred on
        /// Location, 16 pixels per unit of scale; with scale 3 it spans -24 to 24 on both axes.
        /// </summary>
        private void Initialize()
        {
            sprite = new cSprite();
            scale = Game1.instance.scale;
            sprite.Init(Game1.instance.hoopSnake, 0, 0, 8);
            
            CollisionBox = new BoundingBox2D(-8 * scale, -8 * scale, 8 * scale, 8 * scale);
        }

        #endregion

        #region JDoc: Update

        private void Update()
        {
            time = Core.TimeElapsed;
            totalTime += time;
            handled = false;

            // The flip is only ever set here, never cleared, so it stays on once facing has been
            // 1.
            if (facing == 1f)
            {
                sprite.HorzFlip = true;
            }

            if (!active && !Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50)) active = true;

            // While the wrap rule is on, an on-screen egg is shifted once by 336 - (TileMap.Width
            // * 48 - 1440); for a 100-wide map that is 336 - 3360 = -3024 on X. Teleport stops
            // that jump from being swept through tiles.
            if (Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].snakeChaseWrap && !Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50) && !wrapped)
            {
                Teleport = true;
                Location.X = 336 + Location.X - (Layer.TileMap.Width * 48 - 1440);
                wrapped = true;
            }
            // Clearing wrapped when the rule turns off lets a later wrap period shift the egg
            // again.
            if (wrapped && !Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].snakeChaseWrap)
            {
                wrapped = false;
            }

            // Each probe tests the row or column one pixel outside a side of the collision box, so
            // touching a wall, floor or ceiling counts even when collision resolution keeps the
            // box just clear of it; a sword hit also reaches this branch.
            if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, true) ||
                Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, true) ||
                Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) ||
                Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) || hit)
            {
                // When hit is set, Collide has already placed a star at the sword contact point,
                // so only a tile impact adds one here.
                if (!hit)
                {
                    oHitStar hitstar = new oHitStar();
                    hitstar.Location = Location;
                    Core.GameObjects.AddGameObject(ref hitstar, Layer);
                }

                // The snake spawns 30 below the egg, or 30 above it when the probe under the egg
                // finds a solid row, so it does not appear inside the floor.
                oHoopSnake hoop = new oHoopSnake();
                hoop.Location = new Vector2(Location.X, Location.Y + 30);
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, true))
                {
                    hoop.Location.Y = Location.Y - 30;
                }
                hoop.startJump = true;
                hoop.spawned = true;
                Core.GameObjects.AddGameObject(ref hoop, Layer);


                // Two shell halves share one particle value: the second add reuses sheet, gravity
                // and alpha settings and changes only location, sequence and direction, -30*scale
                // to the left and +30*scale to the right.
                pParticle particle = new pParticle();
                particle.Location = new Vector2(Location.X - 5 * scale, Location.Y);
                particle.sheet = Game1.instance.hoopSnake;
                particle.spriteSeq = 9;


                particle.gravity = 500 * scale;
                particle.hspeed = -30 * scale;
                particle.alpha = 250f;
                particle.alphaDecay = 300;

                Core.GameObjects.AddGameObject(ref particle, Layer);

                particle.Location = new Vector2(Location.X + 5 * scale, Location.Y);
                particle.spriteSeq = 10;

                particle.hspeed = 30 * scale;

                Core.GameObjects.AddGameObject(ref particle, Layer);

                // Fifteen debris particles with angles from 240 to 296 degrees in steps of 4, each
                // with random speed and fade.
                for (int i = 0; i < 15; i++)
                {
                    particle = new pParticle();
                    particle.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5), Location.Y - 24);
                    particle.sheet = Game1.instance.objects16x16;
                    particle.spriteSeq = 11;
                    particle.angle = 240 + (4f * i);
                    particle.speed = Core.RandomFloat(40, 60) * scale;
                    particle.alpha = 275f;
                    particle.alphaDecay = Core.RandomFloatRange(250, 350f);
                    // The index returned by AddGameObject is used to reach the stored particle in
                    // particleCollection and set its random flips.
                    int index = Core.GameObjects.AddGameObject(ref particle, Layer);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50);


                }
                // The egg ends on any impact; with Destroy set, Internal_GetDestroy reports it to
                // the collection.
                Destroy = true;
            }

            // Once active, leaving the screen by more than 50 destroys the egg, unless the wrap
            // rule is on, which keeps it alive.
            if (active && Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50) && !Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].snakeChaseWrap)
            {
                Destroy = true;
            }
            // Speed is updated before position, so this frame's gravity already moves it; with
            // gravity 1500 and time 0.016, vspeed grows by 24 before being applied.
            vspeed += gravity * time;
            Location.X += (hspeed * time * facing);

            Location.Y += (vspeed * time);

            // The angle and speed velocity is added on top of the hspeed and vspeed motion.
            Location.X += (float)Math.Cos(MathHelper.ToRadians(angle)) * speed * time;
            Location.Y += (float)Math.Sin(MathHelper.ToRadians(angle)) * speed * time;

            sprite.SpriteTransform.Rotation = angle;
            sprite.Update();
            // The sprite's bounding box is what the off-screen checks read on the next frame.
            sprite.SetBoundingBox(ref BoundingBox);

        }

        #endregion

        #region JDoc: Draw

        private void Draw()
        {
            sprite.Draw();

            BoundingBox2D CollisionBox2 = CollisionBox + Display.LocalLocation.Value;

        }

        #endregion

        #region Collide

        /// <summary>
        /// Called for each object the egg overlaps. ObjectIndex indexes the collection of the
        /// matching type, so each branch reads from its own collection, not from the GameObject
        /// copy.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled) return;
            // Only a sword box marked hurtful breaks the egg: it places a star between the two
            // boxes, plays the hit sound and sets hit, and the burst itself waits for the next
            // Update.
            if (GameObject.GetType() == typeof(oSwordBox) && !hit && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful)
            {
                Vector2 newloc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                oHitStar hitStar = new oHitStar();
                hitStar.Location = newloc;
                Core.GameObjects.AddGameObject(ref hitStar, Layer);


                Game1.SFX.Play(Game1.SFX.enemyHit);

                hit = true;
            }

            // The player is hurt only when it is not invincible, not already hit and not dead, and
            // only while this egg has not been hit.
            if (GameObject.GetType() == typeof(oTinyB) && !hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible
                && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
            {
               Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);          
            }

            // Cat and bee take the hit only while their ride flag is set.
            if (GameObject.GetType() == typeof(oCat) && !hit && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            if (GameObject.GetType() == typeof(oBee) && !hit && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

        }

        #endregion

        #region Template Functions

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
        /// Teleport starts true so the first frame's move is not swept. OldLocation is taken after
        /// Initialize, and PrevObjectIndex -1 marks no earlier index.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oSnakeEgg> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;

            PrevObjectIndex = -1;
            Teleport = true;

            Initialize();
            OldLocation = Location;
        }

        public void Internal_Kill()
        {

        }

        /// <summary>
        /// Rewinds to the start of the frame; each later call of Internal_DoCollisionStepMovement
        /// adds one step, so NumberOfCollisionSteps calls reach the Update position unless tiles
        /// push the egg back.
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
        /// Resolves the swept box against the tile map, then hands the egg to the collections of
        /// each type listed for object collision.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D BoundingBox = new BoundingBox2D(ref CollisionBox, ref Location);
            
            // Tile checks run only when the egg moved this frame.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth, TileHeight = TileSet.TileHeight;
                
                bool Done = false;
                while (!Done)
                {
                    // Tile range covered by the box, clamped to the map so edge tiles never index
                    // outside it.
                    int MinTileX = (int)BoundingBox.X1 / TileWidth, MinTileY = (int)BoundingBox.Y1 / TileHeight,
                        MaxTileX = (int)BoundingBox.X2 / TileWidth, MaxTileY = (int)BoundingBox.Y2 / TileHeight;

                    if (MinTileX < 0) MinTileX = 0;
                    if (MinTileY < 0) MinTileY = 0;
                    if (MaxTileX >= TileMap.Width) MaxTileX = TileMap.Width - 1;
                    if (MaxTileY >= TileMap.Height) MaxTileY = TileMap.Height - 1;

                    // At most one column and one row are checked, so this many points is enough
                    // for Core.TilesToCheck.
                    int TilesToCheckLength = MaxTileY - MinTileY + 1 + MaxTileX - MinTileX + 1;
                    if (Core.TilesToCheck.Length < TilesToCheckLength) Core.TilesToCheck = new Point[TilesToCheckLength];

                    int TilesToCheckIndex = 0;
                    // Only the leading column is checked, the rightmost one when moving right and
                    // the leftmost when moving left.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int y = MinTileY; y <= MaxTileY; y++) Core.TilesToCheck[TilesToCheckIndex++] = new Point(MaxTileX, y);
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int y = MinTileY; y <= MaxTileY; y++) Core.TilesToCheck[TilesToCheckIndex++] = new Point(MinTileX, y);
                    }
                    if (CollisionStepMovement.Y > 0)
                    {
                        // The leading row skips the corner tile the column pass already added;
                        // moving right and down, x runs from MinTileX to MaxTileX - 1.
                        for (int x = (CollisionStepMovement.X >= 0 ? MinTileX : (MinTileX + 1)); x <= (CollisionStepMovement.X <= 0 ? MaxTileX : (MaxTileX - 1)); x++)
                            Core.TilesToCheck[TilesToCheckIndex++] = new Point(x, MaxTileY);
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int x = (CollisionStepMovement.X >= 0 ? MinTileX : (MinTileX + 1)); x <= (CollisionStepMovement.X <= 0 ? MaxTileX : (MaxTileX - 1)); x++)
                            Core.TilesToCheck[TilesToCheckIndex++] = new Point(x, MinTileY);
                    }
                    Done = true;
                    // After the first solid hit is resolved, the loop breaks and the outer loop
                    // reruns with the moved box, until a full pass pushes nothing.
                    for (int TileIndex = 0; TileIndex < TilesToCheckIndex && Done != false; TileIndex++)
                    {
                        int TileX = Core.TilesToCheck[TileIndex].X, TileY = Core.TilesToCheck[TileIndex].Y;

                        if (TileMap.Map[TileX, TileY].TileID != cTileMap.BLANK_TILE)
                        {
                            eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;
                            if (TileSolidity == eTileSolidity.Solid)
                            {
                                float TileOffsetX;
                                // Penetration needed to back out of the tile; with X2 = 100 in
                                // tile 2 of width 48, the tile edge is 96 and TileOffsetX is -4.
                                if (CollisionStepMovement.X > 0) TileOffsetX = -(BoundingBox.X2 - TileX * TileWidth);
                                else TileOffsetX = (TileX + 1) * TileWidth - BoundingBox.X1;

                                float TileOffsetY;
                                if (CollisionStepMovement.Y > 0) TileOffsetY = -(BoundingBox.Y2 - TileY * TileHeight);
                                else TileOffsetY = (TileY + 1) * TileHeight - BoundingBox.Y1;

                                // Left and Right are how many steps' worth of X or Y movement the
                                // penetration equals; the axis needing less backing out is taken
                                // as the entry side. Offset -4 with step X 2 gives 2.
                                float Left = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(TileOffsetX / CollisionStepMovement.X);
                                float Right = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(TileOffsetY / CollisionStepMovement.Y);

                                // If the tile next to the hit tile, on the side the egg came from
                                // vertically, is also solid, the face between them is inside the
                                // wall, so Y is ruled out and the push goes along X.
                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if (TileY - 1 >= 0)
                                        {
                                            if (TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity TileU = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;
                                                if (TileU == eTileSolidity.Solid) Right = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (TileY + 1 < TileMap.Height && TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileD = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;
                                            if (TileD == eTileSolidity.Solid) Right = float.MaxValue;
                                        }
                                    }
                                }
                                // Same check on the horizontal neighbour: a solid tile on the
                                // entry side rules out X.
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (TileX - 1 >= 0)
                                        {
                                            if (TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity TileL = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;
                                                if (TileL == eTileSolidity.Solid) Left = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (TileX + 1 < TileMap.Width && TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileR = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;
                                            if (TileR == eTileSolidity.Solid) Left = float.MaxValue;
                                        }
                                    }
                                }
                                // The push lands on the tile face plus Core.CollisionResponseBias
                                // away from it, so the box ends just clear and the next pass does
                                // not find the same tile.
                                if (Left < Right)
                                {
                                    Location.X += TileOffsetX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                else
                                {
                                    Location.Y += TileOffsetY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                Done = false;
                                break;
                            }
                            else if (TileSolidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && TileY == MaxTileY)
                            {
                                if (BoundingBox.Y2 - CollisionStepMovement.Y <= TileY * TileHeight)
                                {
                                    // Y here holds the X position where the box bottom crossed the
                                    // tile top, traced back along the step; the egg lands only if
                                    // the box overlapped the tile horizontally there.
                                    float Y = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (BoundingBox.Y2 - TileY * TileHeight);
                                    if (Y + CollisionBox.X1 < (TileX + 1) * TileWidth && Y + CollisionBox.X2 > TileX * TileWidth)
                                    {
                                        Location.Y = TileY * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                        Done = false;
                                    }
                                }
                            }
                        }
                    }
                    // The box is rebuilt from the corrected Location before the next pass.
                    BoundingBox.Set(ref CollisionBox, ref Location);
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type GameObjectCollectionType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[GameObjectCollectionType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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
            // Runs Update from a recorded start point, then splits the move into equal steps; a
            // move of (6, -3) over 3 steps gives (2, -1) per step.
            OldLocation = Location;
            Update();
            
            // After a teleport the start point is reset to the new Location, so the step movement
            // is zero and the jump is not swept.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }

            CollisionStepMovement = (Location != OldLocation) ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Display.LocalLocation is set before Draw so drawing happens at the egg's position.
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide<U>(ref GameObject, ObjectIndex);
        }
        #endregion
    }

}
