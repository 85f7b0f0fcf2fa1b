/*
 * A sword-breakable basket enemy, run by the Quail2D object framework through the Internal_
 * methods. Internal_Initialize calls Initialize once, which creates a companion oEnemyImpact. Each
 * frame the update bobs the basket on a sine wave and, once it has come on screen, plays a spawn
 * animation that releases an oHoopSnake. The update also keeps the impact object's target and
 * destroy flag in step with the basket. A hurtful sword box knocks it away under gravity and
 * awards points once. The basket then breaks into a star, particles and a sound when its centre
 * reaches a solid tile, while the tile sweep in Internal_CheckForCollisions pushes it out of solid
 * and one-way tiles.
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
    /// A struct, so the framework keeps copies in its collection lists; the basket's own state
    /// lives in these fields, and the companion impact object is reached only through the myImpact
    /// index.
    /// </summary>
    public struct oSnakeBasket : IGameObject<oSnakeBasket>
    {
        private cSprite sprite;
        public float gravity;
        public float hspeed, vspeed;
        private int scale;
        private int points;
        public int facing;
        public cSpriteSheet sheet;
        public int spriteSeq;
        private bool hit;
        public Vector2 power;
        private float resistX;
        private float resistY;
        /// <summary>
        /// Accumulated but not read by any code in this struct.
        /// </summary>
        private float totalTime;
        private float time;
        private bool handled;
        /// <summary>
        /// Seconds since the last snake spawn; Initialize seeds it with snakeDelay, so the first
        /// frame in which the basket is active and not hit starts a spawn at once.
        /// </summary>
        private float snakeTime;
        /// <summary>
        /// Seconds between spawns; it must be set before Initialize runs, because Initialize
        /// divides by it to get circleAngleSpeed.
        /// </summary>
        public float snakeDelay;
        /// <summary>
        /// Stays false until the basket is within 50 units of the screen, which keeps off-screen
        /// baskets from spawning snakes.
        /// </summary>
        private bool active;
        private float circleAngle;
        private float circleAngleSpeed;
        /// <summary>
        /// Centre line of the bob, taken from Location.Y at initialization; Update recomputes Y
        /// from this value instead of adding to it, so the bob does not drift.
        /// </summary>
        private float cy;
        private float radius;
        /// <summary>
        /// Index of the companion oEnemyImpact in Game1.instance.enemyImpactCollection, set from
        /// the index that AddGameObject returns.
        /// </summary>
        private int myImpact;
        /// <summary>
        /// Set when the spawn animation starts and cleared when the snake is created, so each spawn
        /// cycle releases one snake.
        /// </summary>
        private bool needSnake;
        
        #region IGameObject
        private cGameObjectCollection<oSnakeBasket> ParentCollection; public cLayer Layer; int PrevObjectIndex; Vector2 OldLocation; public Vector2 CollisionStepMovement;
        public bool Destroy, Teleport; public Vector2 Location; public BoundingBox2D BoundingBox; public BoundingBox2D CollisionBox;
        #endregion

        /// <summary>
        /// Relies on Location, Layer and snakeDelay already being set. Internal_Initialize sets
        /// Layer just before this call.
        /// </summary>
        private void Initialize()
        {
            sprite = new cSprite();
            scale = Game1.instance.scale;
            sprite.Init(Game1.instance.basket, 0, 0, 0);
           
            cy = Location.Y;
            radius = 5 * scale;
            // The angle grows 540 degrees per snakeDelay seconds, which is one and a half sine
            // periods for each spawn interval; with snakeDelay 3 it turns 180 degrees per second.
            circleAngleSpeed = 540f / snakeDelay;
            // At 90 degrees the sine is 1, so the first update places the basket at cy + radius,
            // the lowest point of the bob in screen coordinates.
            circleAngle = 90;
            points = 250;
            snakeTime = snakeDelay;

            power = new Vector2(40, -60);
            // The box is relative to Location; at scale 2 it spans -14..14 horizontally and
            // -10..20 vertically.
            CollisionBox = new BoundingBox2D(-7 * scale, -5 * scale, 7 * scale, 10 * scale);

            oEnemyImpact impact = new oEnemyImpact();
            impact.Location = new Vector2(Location.X, Location.Y);

            // The impact object gets the same collision box and power as the basket, so contact
            // with it hurts as the basket does; its location is updated every frame in Update.
            myImpact = Core.GameObjects.AddGameObject(ref impact, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }

        private void Update()
        {
            time = Core.TimeElapsed;
            totalTime += time;
            handled = false;

            // facing 1 mirrors the sprite; every other value draws it unflipped.
            if (facing == 1)
                sprite.HorzFlip = true;
            else
                sprite.HorzFlip = false;

            if (!active)
            {
                if (!Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
                    active = true;
            }

            // After a hit the sine bob stops, and the knockback speeds set in Collide move the
            // basket instead.
            if (!hit)
            {
                circleAngle = circleAngle + circleAngleSpeed * time;
                Location.Y = cy + radius * (float)Math.Sin((double)MathHelper.ToRadians(circleAngle));
            }

            // Sends the sprite back to the idle sequence 0 when the spawn sequence 1 has finished.
            // It is skipped once hit, because sequence 2 then takes over.
            if (sprite.AnimationSequence == 1 && !sprite.IsAnimating() && !hit)
            {
                sprite.RunAnimation(0);
            }
            
            if (hit)
            {
                // Marks the companion impact as hurtful once the basket has been knocked back.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                sprite.RunAnimation(2);
                // Breaks only when the centre point, not the collision box, is inside a solid
                // tile; the third argument passes whether the basket is falling.
                if (Layer.IsTileSolid((int)Location.X, (int)Location.Y, (vspeed > 0)))
                {
                    oHitStar star = new oHitStar();
                    star.Location = Location;
                    Core.GameObjects.AddGameObject(ref star, Layer);

                    for (int i = 0; i < 3; i ++)
                    {
                        pParticle part = new pParticle();
                        // Three shards spread up to 7 units (times scale) either side and pop
                        // upward, with random sideways speed, a 50 percent choice between
                        // sequences 3 and 4, and a fading alpha.
                        part.Location = new Vector2(Location.X + Core.RandomFloat(-7, 7) * scale, Location.Y);
                        part.sheet = Game1.instance.basket;
                        part.spriteSeq =Core.RandomChance(50)?  3 : 4;
                        part.gravity = 500 * scale;
                        part.hspeed = Core.RandomFloat(-50, 50) * scale;
                        part.vspeed = -100 * scale;
                        part.alpha = 250;
                        part.alphaDecay = 300;
                        Core.GameObjects.AddGameObject(ref part, Layer);
                    }

                    Game1.SFX.Play(Game1.SFX.potBreak);
                    Destroy = true;
                }
            }
            
            // The timer keeps counting while hit or inactive, but a spawn only starts when the
            // basket is both active and not hit.
            snakeTime = snakeTime + time;
            if (snakeTime >= snakeDelay && active && !hit)
            {
                snakeTime = 0;
                sprite.RunAnimation(1);
                needSnake = true;
            }

            // The snake appears on frame 1 of the spawn sequence rather than when the sequence
            // starts, and it inherits the basket's facing.
            if (sprite.AnimationSequence == 1 && needSnake && sprite.AnimationFrame == 1)
            {
                oHoopSnake snake = new oHoopSnake();
                snake.Location = new Vector2(Location.X, Location.Y);
                snake.startJump = true;
                snake.basket = true;
                snake.facing = facing;
                Core.GameObjects.AddGameObject(ref snake, Layer);
                needSnake = false;
            }

            // Gravity and the speeds stay 0 until Collide sets them, so before a hit this
            // integration does nothing and only the bob moves the basket.
            vspeed = vspeed + gravity * time;
            Location.X = Location.X + hspeed * time;
            Location.Y = Location.Y + vspeed * time;

            // Forwards destruction to the companion impact, or else moves it to the basket's
            // position for this frame.
            if (Destroy)
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            else
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            sprite.Update();
            // The visual BoundingBox comes from the sprite here, and it is what the on-screen
            // check uses on the next frame.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        private void Draw()
        {
            sprite.Draw();

            BoundingBox2D box = CollisionBox + Display.LocalLocation.Value;
        }

        /// <summary>
        /// Called for each object the basket overlaps. The type checks compare runtime types, and
        /// the matching collection is indexed with ObjectIndex to read that object's live state.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled == true) { return; }
            // Only a sword box flagged hurtful counts, and only the first time, because hit then
            // stays true.
            if (GameObject.GetType() == typeof(oSwordBox) && !hit && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful)
            {
                Game1.SFX.Play(Game1.SFX.enemyHit);
                Vector2 loc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location,
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                oHitStar star = new oHitStar();
                star.Location = loc;
                Core.GameObjects.AddGameObject(ref star, Layer );

                // The sign is +1 when the basket is to the right of the player at index 0 in
                // tinyBCollection, so it is always pushed away. For example, with sword power.X 40
                // and resistX 0, a basket right of the player gets hspeed 40 and then facing -1.
                hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1) + resistX*(Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                
                if (hspeed > 0)
                    facing = -1;
                else
                    facing = 1;
                
                gravity = 500 * scale;
                hit = true;

                // points is zeroed after it is paid, so the score, pending score and boss tally
                // each grow by 250 no more than once per basket.
                if (points > 0)
                {
                    Game1.instance.currentScore = Game1.instance.currentScore + points;
                    Game1.instance.pointsToAddToScore = Game1.instance.pointsToAddToScore + points;
                    Game1.instance.bossPoints = Game1.instance.bossPoints + points;

                    pScoreItem item = new pScoreItem();
                    item.points = points;
                    item.Location = loc;
                    Core.GameObjects.AddGameObject(ref item, Layer);

                    points = 0;
                }
            }


            // Before it is hit, the basket itself hurts the player, unless the player is
            // invincible, already hit or dead; the knockback uses the basket's own power.
            if (GameObject.GetType() == typeof(oTinyB) && !hit &&
                  !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible &&
                  !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit &&
                  !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
            {
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
            
            // Cats and bees are hurt only while ride is true on them.
            if (GameObject.GetType() == typeof(oCat) && !hit && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            if (GameObject.GetType() == typeof(oBee) && !hit && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
        }

        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }
        public bool Internal_GetDestroy() { return Destroy; }
        public bool Internal_GetTeleport() { return Teleport; }
        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }
        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }

        /// <summary>
        /// Setting Teleport makes the first UpdateWithCollisions treat the starting position as a
        /// jump, so no sweep runs from the default location.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oSnakeBasket> ParentCollection, cLayer Layer) { this.ParentCollection = ParentCollection; this.Layer = Layer; PrevObjectIndex = -1; Teleport = true; Initialize(); OldLocation = Location; }
        public void Internal_Kill() { }
        /// <summary>
        /// Moves the basket back to its position before the update, so the collision pass can
        /// replay the movement in CollisionStepMovement increments.
        /// </summary>
        public void Internal_PrepareForCollision() { Location = OldLocation; }
        public void Internal_DoCollisionStepMovement() { Location += CollisionStepMovement; }
        /// <summary>
        /// The tile sweep repeats until no tile pushes the basket. Each pass lists the tiles along
        /// the leading edges, resolves the first solid or one-way tile it finds, rebuilds the box,
        /// and checks again.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D Box = new BoundingBox2D(ref CollisionBox, ref Location);
            // The sweep is skipped when the basket did not move this frame.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet Set = TileMap.TileSet;
                int TileWidth = Set.TileWidth;
                int TileHeight = Set.TileHeight;
                bool Resolved = false;
                while (!Resolved)
                {
                    int LocX = (int)Box.X1 / TileWidth;
                    int LocY = (int)Box.Y1 / TileHeight;
                    int ImpactX = (int)Box.X2 / TileWidth;
                    int ImpactY = (int)Box.Y2 / TileHeight;
                    // Tile indices are clamped to the map, so a box partly outside the map only
                    // checks the tiles inside it.
                    if (LocX < 0) { LocX = 0; }
                    if (LocY < 0) { LocY = 0; }
                    if (ImpactX >= TileMap.Width) { ImpactX = TileMap.Width - 1; }
                    if (ImpactY >= TileMap.Height) { ImpactY = TileMap.Height - 1; }
                    // One leading column plus one leading row. For example, a box over tile
                    // columns 2..3 and rows 5..7 needs at most 3 + 2 = 5 slots; the shared buffer
                    // grows only when it is too small.
                    int MaxLocations = (ImpactY - LocY + 1) + (ImpactX - LocX + 1);
                    if (Core.TilesToCheck.Length < MaxLocations)
                        Core.TilesToCheck = new Point[MaxLocations];
                    int TotalLocations = 0;
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int i = LocY; i <= ImpactY; i++)
                            Core.TilesToCheck[TotalLocations++] = new Point(ImpactX, i);
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int i = LocY; i <= ImpactY; i++)
                            Core.TilesToCheck[TotalLocations++] = new Point(LocX, i);
                    }
                    if (CollisionStepMovement.Y > 0)
                    {
                        // When moving on both axes, the row loop skips the corner column that the
                        // column loop has already added. Moving right and down over columns 2..3
                        // and rows 5..7 gives column 3 rows 5..7 plus row 7 column 2, which is 4
                        // tiles.
                        for (int i = (CollisionStepMovement.X >= 0 ? LocX : LocX + 1); i <= (CollisionStepMovement.X <= 0 ? ImpactX : ImpactX - 1); i++)
                            Core.TilesToCheck[TotalLocations++] = new Point(i, ImpactY);
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int i = (CollisionStepMovement.X >= 0 ? LocX : LocX + 1); i <= (CollisionStepMovement.X <= 0 ? ImpactX : ImpactX - 1); i++)
                            Core.TilesToCheck[TotalLocations++] = new Point(i, LocY);
                    }
                    Resolved = true;
                    for (int i = 0; i < TotalLocations && Resolved != false; i++)
                    {
                        int TileX = Core.TilesToCheck[i].X;
                        int TileY = Core.TilesToCheck[i].Y;
                        if (TileMap.Map[TileX, TileY].TileID == cTileMap.BLANK_TILE) { continue; }
                        eTileSolidity Solidity = Set.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;
                        if (Solidity == eTileSolidity.Solid)
                        {
                            // XClip and YClip are the signed distances needed to move the box back
                            // out of the tile on each axis.
                            float XClip;
                            if (CollisionStepMovement.X > 0)
                                XClip = -(Box.X2 - TileX * TileWidth);	// Collided on left side
                            else
                                XClip = (TileX + 1) * TileWidth - Box.X1;	// Collided on right side
                            float YClip;
                            if (CollisionStepMovement.Y > 0)
                                YClip = -(Box.Y2 - TileY * TileHeight);	// Collided on top side
                            else
                                YClip = (TileY + 1) * TileHeight - Box.Y1;	// Collided on bottom side
                            // The number of steps of this frame's movement needed to back out on
                            // each axis; a zero component means that axis cannot be the one that
                            // collided.
                            float XSteps = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(XClip / CollisionStepMovement.X);
                            float YSteps = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(YClip / CollisionStepMovement.Y);
                            if (CollisionStepMovement.X != 0)
                            {
                                if (CollisionStepMovement.Y > 0)
                                {
                                    // If the tile on the side the basket came from vertically is
                                    // also solid, the face between them is internal, so only an X
                                    // push-out is allowed. The same rule is applied to X below.
                                    if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity BlockingTile = Set.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;
                                        if (BlockingTile == eTileSolidity.Solid)
                                            YSteps = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.Y < 0)
                                {
                                    if (TileY + 1 < TileMap.Height && TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity BlockingTile = Set.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;
                                        if (BlockingTile == eTileSolidity.Solid)
                                            YSteps = float.MaxValue;
                                    }
                                }
                            }
                            if (CollisionStepMovement.Y != 0)
                            {
                                if (CollisionStepMovement.X > 0)
                                {
                                    if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity BlockingTile = Set.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;
                                        if (BlockingTile == eTileSolidity.Solid)
                                            XSteps = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.X < 0)
                                {
                                    if (TileX + 1 < TileMap.Width && TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity BlockingTile = Set.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;
                                        if (BlockingTile == eTileSolidity.Solid)
                                            XSteps = float.MaxValue;
                                    }
                                }
                            }
                            // Pushes out along the axis that was entered most recently, meaning
                            // the fewer steps back, plus the response bias away from the tile. It
                            // then rescans because the box has moved.
                            if (XSteps < YSteps)
                                Location.X = Location.X + (XClip + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));
                            else
                                Location.Y = Location.Y + (YClip + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));
                            Resolved = false;
                            break;
                        }
                        else if (Solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && TileY == ImpactY && Box.Y2 - CollisionStepMovement.Y <= TileY * TileHeight)
                        {
                            // Projects back along the step direction to the X position where the
                            // bottom edge crossed the tile top, then checks that the box overlaps
                            // the tile horizontally at that point.
                            float XCollideLoc = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (Box.Y2 - TileY * TileHeight);
                            if (XCollideLoc + CollisionBox.X1 < (TileX + 1) * TileWidth && XCollideLoc + CollisionBox.X2 > TileX * TileWidth)
                            {
                                Location.Y = TileY * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                Resolved = false;
                            }
                        }
                    }
                    Box.Set(ref CollisionBox, ref Location);
                }
            }
            // After the tiles, the basket is tested against every object type the collection is
            // set to collide with, and each hit arrives through Internal_Collide.
            if (ParentCollection.CollideWithObjectTypes != null)
                foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer<oSnakeBasket>(ref this, ObjectIndex, LayerIndex);
        }

        public void Internal_Update() { Update(); }
        public void Internal_LateUpdate() { }
        public void Internal_UpdateWithCollisions()
        {
            // OldLocation records the position before the update, so the frame's full movement is
            // Location - OldLocation.
            OldLocation = Location;
            Update();
            if (Teleport) { Teleport = false; OldLocation = Location; }
            // The movement is split into NumberOfCollisionSteps equal parts for the stepped
            // collision pass; a frame with no movement gives a zero step.
            CollisionStepMovement = Location != OldLocation ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero;
        }
        /// <summary>
        /// Draw reads Display.LocalLocation, so it is set to the basket's position first.
        /// </summary>
        public void Internal_Draw() { Display.LocalLocation = Location; Draw(); }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            this.Collide<U>(ref GameObject, ObjectIndex);
        }
    }
}
