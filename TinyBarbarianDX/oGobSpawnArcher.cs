/*
 * A goblin archer enemy that rises to a set height, fires one arcing arrow at the player, then
 * sinks back down and is removed once it leaves the screen. Update runs a small state machine: a
 * knocked-back bounce while hit, a fading death once hp is gone, and otherwise rise, shoot and
 * descend. Collide takes knockback and damage from sword boxes and from other enemies' impact
 * objects, and hurts the player on contact. An oEnemyImpact made in Initialize follows the goblin
 * every frame, so a goblin flung fast enough damages other enemies. The Internal_ methods let the
 * engine save the old position, run Update, then sweep the move against the tile map in steps.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oGobSpawnArcher : IGameObject<oGobSpawnArcher>
    {
        cSprite sprite;
        int scale;
        int hp;
        bool handled;
        float time;
        /// <summary>
        /// Attack number of the last sword swing that landed; a swing with the same attackNum is
        /// ignored, so one swing deals damage only once.
        /// </summary>
        int hitNum;
        /// <summary>
        /// Same role as hitNum, but for impacts from other enemies.
        /// </summary>
        int impactNum;
        bool hit;
        /// <summary>
        /// Starts at 3 and only drops while dying; the XNA float Color constructor clamps alpha to
        /// 1, so the sprite stays opaque until alpha falls below 1.
        /// </summary>
        float alpha;
        /// <summary>
        /// Knockback given to the player on touch and copied into the impact object; while the
        /// goblin is flying, X tracks its horizontal speed.
        /// </summary>
        Vector2 power;
        float liftSpeed;
        public float targetY;       //gob stops rising at this y position
        bool arrowLaunched;
        /// <summary>
        /// 1 means facing right (sprite flipped), -1 means facing left.
        /// </summary>
        public int facing;
        float maxFall;
        float pauseTime;
        /// <summary>
        /// Negative resist values are scaled by the push direction in Collide and shrink the
        /// horizontal knockback from every hit.
        /// </summary>
        float resistX;
        float resistY;
        bool jump;
        bool dead;
        public bool spawnGob;
        public float vspeed;
        float hspeed;
        float gravity;
        /// <summary>
        /// Index of this goblin's own oEnemyImpact in enemyImpactCollection; it is also stored as
        /// that object's id so Collide can skip self-impacts.
        /// </summary>
        int myImpact;

        private cGameObjectCollection<oGobSpawnArcher> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;
        /// <summary>
        /// Position before this frame's Update; the collision step movement is measured from here.
        /// </summary>
        private Vector2 OldLocation;
        /// <summary>
        /// One slice of this frame's movement, i.e. the full move divided by
        /// Core.NumberOfCollisionSteps.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// Set on spawn so the first frame's move is not swept from a stale OldLocation.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// Runs from Internal_Initialize after Layer is set, so Location must already hold the
        /// spawn point. Every speed is multiplied by scale 3, e.g. gravity 1500, lift 60 and
        /// terminal fall 1200 per unit of elapsed time.
        /// </summary>
        private void Initialize()
        {
            sprite = new cSprite();
            sprite.Init(Game1.instance.gobArmor, 0, 0, 8);
            alpha = 3;
            scale = 3;
            hitNum = -1;
            impactNum = -1;
            hp = 5;
            liftSpeed = (20 * scale);
            power.Y = -(60 * scale);
            power.X = (40 * scale);
            resistX = -(10 * scale);
            resistY = -(30 * scale);
            gravity = (500 * scale);
            maxFall = (400 * scale);
            // The player is taken to be element 0 of tinyBCollection here and in every other
            // player lookup below.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                facing = -1;
            else facing = 1;
            // Box spans from 18 left to 21 right of Location and 45 up to Location's own height,
            // so Location is the feet.
            CollisionBox = new BoundingBox2D(-(6 * scale), -(15 * scale), (7 * scale), 0);

            // The impact object is what lets a flung goblin hurt other enemies; its index is kept
            // so Update can move, arm and destroy it later.
            oEnemyImpact i = new oEnemyImpact();
            i.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject(ref i, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }

        private void Update()
        {
            // Elapsed time for this frame; every speed and the fade below are scaled by it.
            time = Core.TimeElapsed;
            handled = false;
            // Leaving the screen by more than the 50 margin only removes the goblin after it has
            // fired or while it is being knocked about, so one still rising off screen survives.
            if (Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
            {
                if (arrowLaunched || hit)
                {
                    Destroy = true;
                }
            }
            // The knocked-back state is checked first, so a goblin whose hp hit zero keeps
            // bouncing until it settles and only then starts its death.
            if (hit)
            {
                // Probes the tile row one pixel below the box bottom; landing counts only when not
                // moving up.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, (vspeed > 0)) && vspeed >= 0)
                {
                    // Landing faster than 390 bounces back up at half speed, e.g. 600 becomes
                    // -300; anything slower stops the fall and ends the hit.
                    if (vspeed > 130 * scale)
                    {
                        vspeed = -vspeed / 2;
                    }
                    else
                    {
                        vspeed = 0;
                        hit = false;
                    }
                    // Each landing halves horizontal speed while it is above 120; at or below that
                    // it stops, which also ends the hit.
                    if (hspeed > 40 * scale || hspeed < -40 * scale)
                    {
                        hspeed /= 2;
                    }
                    else
                    {
                        hspeed = 0;
                        hit = false;
                    }
                }
                else 
                { 
                    vspeed += gravity * time;
                }
                // The impact's knockback follows the flying speed, but never drops under the base
                // 120.
                if (hspeed > 40 * scale)
                    power.X = hspeed;
                else power.X = 40 * scale;
                // Head bump: the row one pixel above the box top flips an upward speed to
                // downward.
                if(Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1-1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, (vspeed > 0)) && vspeed < 0)
                {
                    vspeed = -vspeed;
                }

                // Probes the column one pixel beyond the leading side, only in the direction of
                // travel.
                if (Layer.IsTileColumnSolid(Location.X+CollisionBox.X2+1, Location.Y+CollisionBox.Y1, Location.Y+CollisionBox.Y2)&&hspeed>0||
                    Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0)
                {
                    if (Math.Abs(hspeed) >= 40)
                    {
                        // A wall halves and reverses the horizontal speed and turns that amount
                        // into extra lift, e.g. hspeed 300 becomes -150 and vspeed drops by 150.
                        hspeed = -hspeed / 2;
                        vspeed -= Math.Abs(hspeed);
                    }
                    else hspeed = 0;
                }


                // Disarmed by default each frame; it only hurts others while the goblin moves
                // sideways faster than 300.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                if (Math.Abs(hspeed) > 100*scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                    // Sequence 5 is only played when the flight is mostly sideways, and the goblin
                    // then faces against its travel.
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(5);
                        if (hspeed < 0)
                        {
                            facing = 1;
                        }
                        else { facing = -1; }
                    }
                }
                else if(sprite.AnimationSequence!=4)sprite.RunAnimation(4);
                // The bounce has settled this frame: stop the fall, face the player again and
                // disarm the impact, so the next frame goes to the death or normal branch.
                if (!hit)
                {
                    vspeed = 0;
                    pauseTime = 0;
                    if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                        facing = -1;
                    else facing = 1;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }
            else if (hp <= 0)
            {
                // Marks the goblin so Collide ignores further hits.
                dead = true;
                if(sprite.AnimationSequence!=7 && sprite.AnimationSequence != 8)
                sprite.RunAnimation((int)Core.RandomFloat(7.4f, 9));
                hspeed = 0;
                vspeed = 0;
                // At 0.1 per unit of elapsed time alpha goes from 3 to 0 in 30 units, the first 20
                // drawn fully opaque due to clamping.
                alpha -= .1f * time;
                if (alpha <= 0)
                {
                    Destroy = true;
                }
            }
            else
            {
                    // In the normal state nothing carries over speed between frames; each branch
                    // sets vspeed afresh.
                    vspeed = 0;
                if (!arrowLaunched)
                {
                    // Screen y grows downward, so being below targetY means still rising, at
                    // liftSpeed upward.
                    if (Location.Y > targetY)
                    {
                        vspeed = -liftSpeed;
                        if (Location.Y - (vspeed * time) < targetY)
                        {
                            vspeed = 0;
                            Location.Y = targetY;
                        }
                    }
                    else
                    {

                        // Once at height the shooting animation plays, and the arrow is released
                        // on its frame 3.
                        sprite.RunAnimation(10);
                        if (sprite.AnimationSequence == 10 && sprite.AnimationFrame == 3 && !arrowLaunched)
                        {
                            oArcArrow arr = new oArcArrow();
                            // Arrow starts 9 to the facing side and 42 up from the feet, roughly
                            // at the bow.
                            arr.Location.X = Location.X + (3 * scale) * facing;
                            arr.Location.Y = Location.Y - (14 * scale);
                            // target holds distance and height relative to the goblin, not a
                            // screen point; X is the horizontal gap plus a random scatter of -2 to
                            // 4 steps of 48, so most shots can land beyond the player.
                            arr.target.X = Math.Abs(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X - Location.X) + (Core.RandomFloatRange(-2.0f,4)*16)*(3);
                            // Positive when the player stands above the goblin, since y grows
                            // downward.
                            arr.target.Y = Location.Y - Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y;
                            arr.gravity = (500 * scale);
                            // Players nearer than 528 get a launch speed of 1200, farther ones
                            // 1380.
                            if (Math.Abs(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X - Location.X) < (176*scale))
                                arr.vel = (400 * scale);
                            else arr.vel = (460 * scale);
                            arr.origin = arr.Location;
                            arr.facing = facing;

                            // Discriminant of the projectile equation v^4 - g(g x^2 + 2 y v^2) for
                            // speed v, gravity g and target offset x, y. Example: v 1200, g 1500,
                            // x 300, y 0 gives about 2.07e12 - 2.03e11 = 1.87e12, so the target is
                            // reachable.
                            float v = (float)(Math.Pow(arr.vel, 4) - arr.gravity * ((arr.gravity * Math.Pow(arr.target.X, 2)) + (2f * arr.target.Y * Math.Pow(arr.vel, 2))));
                            // With no positive discriminant no angle reaches the target; the arrow
                            // is skipped, but arrowLaunched is still set, so the goblin goes on to
                            // descend.
                            if (v > 0)
                            {
                                // Takes the + root, the steeper of the two firing angles. In the
                                // example above, (1.44e6 + 1.37e6) / (1500 * 300) is about 6.24,
                                // so the angle is about 1.41 radians, a lob near 81 degrees.
                                arr.angle = (float)Math.Atan((Math.Pow(arr.vel, 2) + Math.Sqrt(v)) / (arr.gravity * arr.target.X));
                                Core.GameObjects.AddGameObject(ref arr, Layer);
                            }
                            arrowLaunched = true;
                        }
                    }
                }
                else 
                {
                    // After the shooting animation ends, sequence 8 is started and the goblin
                    // sinks at liftSpeed until the off-screen check removes it.
                    if (!sprite.IsAnimating() && sprite.AnimationSequence == 10)
                        sprite.RunAnimation(8);
                    if (sprite.AnimationSequence == 8)
                        vspeed = liftSpeed;
                }
            }
            if (facing == 1)
                sprite.HorzFlip = true;
            else sprite.HorzFlip = false;
            // Only downward speed is capped, at 1200; upward knockback is not limited.
            if (vspeed > maxFall)
                vspeed = maxFall;
            Location.X += hspeed * time;
            Location.Y += vspeed * time;
            if (Destroy)
            {
                // The companion impact object is destroyed along with the goblin, so it does not
                // outlive it.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }
            // The impact is placed at the goblin's position every frame, so it sweeps along with
            // the flying body.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
            sprite.TintColor = new Color(1,1,1,alpha);
            sprite.Update();
            // The sprite's box is what the off-screen test at the top of Update reads next frame.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        private void Draw()
        {
            sprite.Draw();
            BoundingBox2D bb = CollisionBox + Display.LocalLocation.Value;
        }

        /// <summary>
        /// Runs once for each overlapping object of a type listed in the collection's
        /// CollideWithObjectTypes; handled is only reset in Update. ObjectIndex indexes the
        /// collection of the other object's type, which is why each branch checks the type first.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
                return;
            if (GameObject.GetType() == typeof(oSwordBox)
            && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful 
            && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum
            && !dead)
            {
                // dir is +1 when the goblin is right of the player, so the push goes away from the
                // player; e.g. power.X 300 and resistX -30 give 270 to the right.
                hspeed =( Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X>Game1.instance.tinyBCollection.GameObjectsList[0].Location.X?1:-1))+ (resistX * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1));
                // resistY is negative as well, so it adds 90 more upward speed on top of the
                // swing's power.Y.
                vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                Vector2 starloc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                oHitStar star = new oHitStar();
                star.Location = starloc;
                Core.GameObjects.AddGameObject(ref star, Layer);
                // Entering the hit state hands control to the bounce branch of Update, which also
                // disables the player contact damage below.
                hit = true;
                hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                Game1.SFX.Play(Game1.SFX.enemyHit);
            }
            // Contact hurts the player only while the goblin is alive and not flying, and only
            // when the player is open to a hit.
            if(GameObject.GetType()==typeof(oTinyB) && !hit && hp>0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
            {
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
            // Impacts from other flung enemies; the id check skips the goblin's own impact, which
            // always overlaps it.
            if (GameObject.GetType() == typeof(oEnemyImpact) && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful&& impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum
                                                             && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id!=myImpact && !dead)
            {
                // Same push as for a sword, but away from the impact's position instead of the
                // player's.
                hspeed = (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1)) + (resistX * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1));
                vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
                Vector2 starloc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                oHitStar star = new oHitStar();
                star.Location = starloc;
                Core.GameObjects.AddGameObject(ref star, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);
                // Impacts always take exactly one hp, whatever the source.
                hp--;
                hit = true;
            }

        }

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
        /// Engine entry point on spawn; PrevObjectIndex -1 and Teleport are set before Initialize,
        /// which needs Layer for adding its impact object.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oGobSpawnArcher> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            this.PrevObjectIndex = -1;
            this.Teleport = true;
            this.Initialize();
            OldLocation = Location;
        }

        public void Internal_Kill()
        {
        }

        /// <summary>
        /// Rewinds to the pre-Update position so the sweep can replay the move in
        /// CollisionStepMovement slices.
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
        /// Pushes the box out of solid tiles after each step, then checks against other object
        /// types on this layer.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            //Store the bounding box for faster accessing
            BoundingBox2D bb = new BoundingBox2D(ref CollisionBox, ref Location);
            //Check for collisions with tiles
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;
                bool resolved = false;
                while (!resolved)
                {
                    // Tile span covered by the box; xRight and yBottom use the far edges, so a box
                    // touching a tile boundary reaches into the next tile.
                    int xLeft = (int)bb.X1 / TileWidth;
                    int yTop = (int)bb.Y1 / TileHeight;
                    int xRight = (int)(bb.X2 / TileWidth);
                    int yBottom = (int)(bb.Y2 / TileHeight);
                    //Will these go out of bounds?
                    //If so, set them to the bounds
                    if (xLeft < 0) xLeft = 0;
                    if (yTop < 0) yTop = 0;
                    if(xRight >= TileMap.Width) xRight = TileMap.Width - 1;
                    if(yBottom >= TileMap.Height) yBottom = TileMap.Height - 1;
                    //Now, we may be moving on the X axis, the Y axis, or both.
                    int TileCheckLength = yBottom - yTop + 1 + xRight - xLeft + 1;
                    // The shared Core buffer only grows, so it is reused across objects and
                    // frames.
                    if (Core.TilesToCheck.Length < TileCheckLength)
                        Core.TilesToCheck = new Point[TileCheckLength];
                    int TileCheckCount = 0;
                    // Only the leading column in the direction of horizontal travel is checked.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int y = yTop; y <= yBottom; y++)
                        {
                            Core.TilesToCheck[TileCheckCount++] = new Point(xRight, y);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int y = yTop; y <= yBottom; y++)
                        {
                            Core.TilesToCheck[TileCheckCount++] = new Point(xLeft, y);
                        }
                    }
                    if (CollisionStepMovement.Y > 0)
                    {
                        // When moving sideways as well, the corner tile already taken by the
                        // column is skipped on the row, so no tile is checked twice.
                        for (int x = (CollisionStepMovement.X >= 0 ? xLeft : xLeft + 1);
                             x <= (CollisionStepMovement.X <= 0 ? xRight : xRight - 1);
                             x++)
                        {
                            Core.TilesToCheck[TileCheckCount++] = new Point(x, yBottom);
                        }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int x = (CollisionStepMovement.X >= 0 ? xLeft : xLeft + 1);
                             x <= (CollisionStepMovement.X <= 0 ? xRight : xRight - 1);
                             x++)
                        {
                            Core.TilesToCheck[TileCheckCount++] = new Point(x, yTop);
                        }
                    }
                    // Stays true unless a tile pushes the box; any push rebuilds the box and
                    // repeats the whole scan.
                    resolved = true;
                    for (int i = 0; i < TileCheckCount && resolved != false; i++)
                    {
                        int TileLocationX = Core.TilesToCheck[i].X;
                        int TileLocationY = Core.TilesToCheck[i].Y;
                        if (TileMap.Map[TileLocationX, TileLocationY].TileID != ushort.MaxValue)
                        {
                            eTileSolidity solidity = TileSet.TileList[TileMap.Map[TileLocationX, TileLocationY].TileID].Solidity;
                            if (solidity == eTileSolidity.Solid)
                            {
                                float xStepDist;
                                if (CollisionStepMovement.X > 0)
                                {
                                    // Distance to move back so the box's leading edge sits on the
                                    // tile's near face; negative when moving right or down.
                                    xStepDist = -(bb.X2 - TileLocationX * TileWidth);
                                }
                                else
                                {
                                    xStepDist = (TileLocationX + 1) * TileWidth - bb.X1;
                                }
                                float yStepDist;
                                if (CollisionStepMovement.Y > 0)
                                {
                                    yStepDist = -(bb.Y2 - TileLocationY * TileHeight);
                                }
                                else
                                {
                                    yStepDist = (TileLocationY + 1) * TileHeight - bb.Y1;
                                }
                                // Number of movement steps needed to back out on each axis; an
                                // axis with no movement can never be chosen.
                                float xStepCount = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(xStepDist / CollisionStepMovement.X);
                                float yStepCount = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(yStepDist / CollisionStepMovement.Y);
                                // If the tile next to this one on the vertical side is solid, this
                                // tile is part of a floor or ceiling face, so a vertical push is
                                // ruled out and the horizontal one must win.
                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if (TileLocationY - 1 >= 0 && TileMap.Map[TileLocationX, TileLocationY - 1].TileID != ushort.MaxValue)
                                        {
                                            eTileSolidity sharedSolidity = TileSet.TileList[TileMap.Map[TileLocationX, TileLocationY - 1].TileID].Solidity;
                                            if (sharedSolidity == eTileSolidity.Solid)
                                            {
                                                //No valid response
                                                yStepCount = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (TileLocationY + 1 < TileMap.Height &&
                                            TileMap.Map[TileLocationX, TileLocationY + 1].TileID != ushort.MaxValue)
                                        {
                                            eTileSolidity sharedSolidity = TileSet.TileList[TileMap.Map[TileLocationX, TileLocationY + 1].TileID].Solidity;
                                            if (sharedSolidity == eTileSolidity.Solid)
                                            {
                                                //No valid response
                                                yStepCount = float.MaxValue;
                                            }
                                        }
                                    }
                                }
                                // Same test the other way: a solid neighbour on the horizontal
                                // side marks a wall face, ruling out a horizontal push.
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (TileLocationX - 1 >= 0 &&
                                            TileMap.Map[TileLocationX - 1, TileLocationY].TileID != ushort.MaxValue)
                                        {
                                            eTileSolidity sharedSolidity = TileSet.TileList[TileMap.Map[TileLocationX - 1, TileLocationY].TileID].Solidity;
                                            if (sharedSolidity == eTileSolidity.Solid)
                                            {
                                                //No valid response
                                                xStepCount = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (TileLocationX + 1 < TileMap.Width &&
                                            TileMap.Map[TileLocationX + 1, TileLocationY].TileID != ushort.MaxValue)
                                        {
                                            eTileSolidity sharedSolidity = TileSet.TileList[TileMap.Map[TileLocationX + 1, TileLocationY].TileID].Solidity;
                                            if (sharedSolidity == eTileSolidity.Solid)
                                            {
                                                //No valid response
                                                xStepCount = float.MaxValue;
                                            }
                                        }
                                    }
                                }
                                // The axis that needs fewer steps back wins; a tie goes to Y. The
                                // bias leaves a small gap, so the box does not start the next scan
                                // touching the tile.
                                if (xStepCount < yStepCount)
                                {
                                    Location.X += xStepDist + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                else
                                {
                                    Location.Y += yStepDist + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                resolved = false;
                                // Only one solid tile is handled per pass; the loop rescans from
                                // the new position.
                                break;
                            }
                            else if (solidity == eTileSolidity.OneWayTop)
                            {
                                // A one-way tile only stops downward movement, on the bottom row,
                                // and only if the box's bottom was at or above the tile top before
                                // this step.
                                if (CollisionStepMovement.Y > 0 &&
                                    /* On same row */ TileLocationY == yBottom &&
                                    /* Already above solid? */ bb.Y2 - CollisionStepMovement.Y <= TileLocationY * TileHeight)
                                {
                                    // Steps X back along the movement line to where the bottom
                                    // edge crossed the tile top, then checks the box overlaps the
                                    // tile there.
                                    float CollisionX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (bb.Y2 - TileLocationY * TileHeight);
                                    if (CollisionX + CollisionBox.X1 < (TileLocationX + 1) * TileWidth &&
                                        CollisionX + CollisionBox.X2 > TileLocationX * TileWidth)
                                    {
                                        // Snaps the feet onto the tile top with the bias gap;
                                        // unlike a solid hit, the scan goes on with resolved
                                        // false.
                                        Location.Y = TileLocationY * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                        resolved = false;
                                    }
                                }
                            }
                        }
                    }
                    // The box is rebuilt from the moved Location before the next pass.
                    bb.Set(ref CollisionBox, ref Location);
                }
            }
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type t in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[t].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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
        /// Saves the start point, runs Update, and splits the frame's move into
        /// Core.NumberOfCollisionSteps slices; e.g. a move of (30, -12) over 3 steps gives (10, -4)
        /// per step. On the first frame Teleport makes the move zero.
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
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Draw positions are relative to Location through Display.LocalLocation.
            Display.LocalLocation = Location;
            Draw();

        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            this.Collide<U>(ref GameObject, ObjectIndex);
        }
    }
}
