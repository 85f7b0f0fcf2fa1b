/*
 * Drives a hoop-snake enemy as a value-type game object. Each frame, Update reads the player
 * (entry 0 of tinyBCollection) and steers the snake through walking, hopping over walls, lunging,
 * crawling on ceilings and dropping. A separate knocked-back state bounces the snake after a hit,
 * and a fading death state removes it. At initialization it spawns a companion oEnemyImpact whose
 * index it keeps in myImpact; every Update passes the snake's location to that object and toggles
 * its hurtful flag, so the impact carries the snake's damage against other enemies. Collide reacts
 * to sword boxes, spikes and other impacts by setting knockback, lowering hp and paying points
 * once, and passes contact damage to the player, cat and bee; the Internal_ members split each
 * frame's motion into collision steps and push the box out of solid tiles.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// As a struct it lives by value in its collection; other code reaches it through
    /// GameObjectsList indices and ref parameters, the same way Collide reaches the objects it
    /// touches.
    /// </summary>
    public struct oHoopSnake : IGameObject<oHoopSnake>
    {
        cSprite sprite;

        /// <summary>
        /// Multiplier applied to every distance and speed below; Initialize sets it to 3, so
        /// walkSpeed 90 becomes 270 and the 16-unit span used in map-bound checks becomes 48.
        /// </summary>
        int scale;

        /// <summary>
        /// Remaining hits: 2 for a normal snake, 1 when spawned; at zero or below Update takes the
        /// dying branch once the snake is no longer knocked back.
        /// </summary>
        public int hp;
        /// <summary>
        /// Latched true once the player is dead and never cleared here; while true the snake stops
        /// turning toward the player on the ceiling.
        /// </summary>
        bool playerDead;
        /// <summary>
        /// One-shot request: the next non-knocked Update launches the snake upward at 1.1 times
        /// jumpPower and clears the flag.
        /// </summary>
        public bool startJump;
        /// <summary>
        /// Spawned snakes have 1 hp and give no points; they either wrap with the chase or are
        /// destroyed once off screen.
        /// </summary>
        public bool spawned;
        /// <summary>
        /// Basket snakes give no points, keep their given facing instead of turning to the player,
        /// jump walls whichever side the player is on, and are destroyed when they leave the map.
        /// </summary>
        public bool basket;
        /// <summary>
        /// Set after one chase wrap so the shift is applied only once; cleared when the rules
        /// object turns snakeChaseWrap off again.
        /// </summary>
        bool wrapped;
        /// <summary>
        /// Score paid on the killing hit; zeroed after payment so a later hit cannot pay again.
        /// </summary>
        int points;
        bool handled;
        /// <summary>
        /// Core.TimeElapsed cached at the top of Update and used for all integration that frame.
        /// </summary>
        float time;
        /// <summary>
        /// attackNum of the last sword box that landed, so one swing hurts only once; -1 accepts
        /// any swing.
        /// </summary>
        int hitNum;
        /// <summary>
        /// Same guard as hitNum, keyed on impact attack numbers.
        /// </summary>
        int impactNum;
        /// <summary>
        /// Knocked-back state: set by every damaging collision, cleared by Update when the snake
        /// settles on a floor.
        /// </summary>
        public bool hit;

        /// <summary>
        /// Draw opacity. It starts at 3 and the death fade removes .1 per time unit; XNA clamps the
        /// float colour to 1, so the sprite stays fully opaque for 20 units and reaches 0 after 30.
        /// </summary>
        float alpha;

        /// <summary>
        /// Knockback this snake hands to whatever it hurts: (120, -180) after scaling. While the
        /// snake flies right faster than 120 after a hit, X follows hspeed instead.
        /// </summary>
        Vector2 power;
        float jumpPower;
        float walkSpeed;
        public int facing;
        /// <summary>
        /// Cooldown between ceiling turn-arounds, set to .25 after each turn and counted down each
        /// frame.
        /// </summary>
        float turnTime;
        float maxFall;

        /// <summary>
        /// Added along the push direction to incoming knockback, so horizontal speed ends 30 lower
        /// and vertical speed 90 more upward (negative) than the attacker's power.
        /// </summary>
        float resistX;
        float resistY;

        /// <summary>
        /// True while airborne: set whenever no floor is found, cleared on landing or when pinned
        /// to the ceiling. Most AI triggers run only while it is false.
        /// </summary>
        bool jump;
        bool dead;
        /// <summary>
        /// Recomputed each non-knocked frame from the tile row just above the box.
        /// </summary>
        bool onCeiling;
        /// <summary>
        /// Set when turning at a wall on the ground; it suppresses the attack animations until the
        /// next landing clears it.
        /// </summary>
        bool wallBounce;
        /// <summary>
        /// Marks an airborne jump or drop as an attack; landing after one plays animation 5.
        /// </summary>
        bool attack;
        /// <summary>
        /// Held until animation 5 finishes so the walk animation does not cut it off.
        /// </summary>
        bool landing;

        /// <summary>
        /// Vertical speed, positive downward because gravity adds to it; capped at maxFall each
        /// frame.
        /// </summary>
        public float vspeed;
        float hspeed;
        float gravity;
        /// <summary>
        /// Short guard after a sword hit (.1) that blocks further sword and spike hits while
        /// positive.
        /// </summary>
        float hitTime;

        /// <summary>
        /// Player location sampled at the start of each Update and used by the AI distance checks.
        /// </summary>
        Vector2 playerLoc;

        /// <summary>
        /// Index into enemyImpactCollection of this snake's companion impact. It is used every
        /// frame and in Collide to tell the snake's own impact apart from others.
        /// </summary>
        int myImpact;

        /// <summary>
        /// spawned, basket, Location and, for basket snakes, facing must be set before the object
        /// is added, because this method reads them to pick stats and direction.
        /// </summary>
        void Initialize()
        {
            sprite = new cSprite();

            sprite.Init(Game1.instance.hoopSnake, 0, 0, 0);

            alpha = 3;

            scale = 3;

            hitNum = -1;
            impactNum = -1;

            hp = 2;
            points = 50;

            // Stats by kind: normal 2 hp and 50 points, spawned 1 hp and 0 points, basket 0
            // points.
            if (spawned)
            {
                hp = 1;
                points = 0;
            }

            if (basket)
            {
                points = 0;
            }

            // Scaled to (120, -180); this is the knockback given on contact, and it is also copied
            // to the impact object.
            power.Y = -60 * scale;
            power.X = 40 * scale;

            resistX = -10 * scale;
            resistY = -30 * scale;

            // With scale 3: gravity 1500, fall cap 900, walk 270 and jump 480 per unit of elapsed
            // time.
            gravity = 500 * scale;
            maxFall = 300 * scale;
            walkSpeed = 90 * scale;
            jumpPower = 160 * scale;

            // Non-basket snakes start with facing 1 when the player is to the left and -1
            // otherwise.
            if (!basket)
            {
                if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                {
                    facing = 1;
                }
                else
                {
                    facing = -1;
                }
            }

            // The box is 36 by 36 with Location at the middle of its bottom edge: X runs from -18
            // to 18 and Y from -36 to 0.
            CollisionBox = new BoundingBox2D(-6 * scale, -12 * scale, 6 * scale, 0);

            oEnemyImpact impact = new oEnemyImpact();

            impact.Location = new Vector2(Location.X, Location.Y);

            // The returned index is the only handle kept; all later writes go through
            // enemyImpactCollection.GameObjectsList[myImpact].
            myImpact = Core.GameObjects.AddGameObject(ref impact, Layer);

            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;

            // Storing the id lets Collide skip this snake's own impact.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }

        /// <summary>
        /// Runs one frame in a fixed order: bookkeeping and despawn checks, then either
        /// knocked-back physics or the dying/AI branch, then the speed cap, movement, and syncing
        /// the impact and sprite.
        /// </summary>
        void Update()
        {
            time = Core.TimeElapsed;

            // Reset each frame; Collide returns at once while this is true.
            handled = false;

            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }

            turnTime -= time;

            playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;

            if (hitTime > 0)
            {
                hitTime -= time;
            }

            // While the chase rules ask for a wrap and the snake is on screen, it is shifted once
            // by an offset built from the map width. Teleport is set so the collision sweep
            // ignores that jump. A spawned snake that IsOffScreen reports off screen (margin
            // argument 50) without wrapping is removed.
            if (spawned)
            {
                if (Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].snakeChaseWrap &&
                    !Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50) && !wrapped)
                {
                    Teleport = true;
                    Location.X = 336 + Location.X - (Layer.TileMap.Width * 48 - 1440);

                    wrapped = true;
                }
                else if (Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50) && !wrapped)
                {
                    Destroy = true;
                }

                if (wrapped && !Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].snakeChaseWrap)
                {
                    wrapped = false;
                }
            }

            if (basket)
            {
                // Map bounds are tile counts times 48 (16 * scale). The snake is removed past the
                // left or right edge, below the bottom, or when off screen and more than 600 below
                // the player.
                if (Location.X < 0 || Location.X > Layer.TileMap.Width * 16 * scale ||
                    Location.Y > Layer.TileMap.Height * 16 * scale ||
                    (Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50) && Location.Y > playerLoc.Y + 200 * scale))
                {
                    Destroy = true;
                }
            }

            // Knocked-back physics: the box is reset, and the snake bounces off floors, ceilings
            // and walls, losing half its speed on each bounce until it is slow enough to stop.
            if (hit)
            {
                CollisionBox = new BoundingBox2D(-6 * scale, -12 * scale, 6 * scale, 0);

                // On a floor while not rising, vertical speed above 345 bounces at half (400
                // becomes -200), otherwise it stops. Horizontal speed beyond ±120 halves,
                // otherwise it stops. Either slow axis ends the hit state, and a bounce left on
                // the other axis is then zeroed further down.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) &&
                    vspeed >= 0)
                {
                    if (vspeed > 115 * scale)
                    {
                        vspeed = -vspeed * .5f;
                    }
                    else
                    {
                        vspeed = 0;
                        hit = false;
                    }

                    if (hspeed > 40 * scale || hspeed < -40 * scale)
                    {
                        hspeed = hspeed * .5f;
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

                // Moving left, or right at 120 or less, resets the knockback X to the base 120.
                if (hspeed > 40 * scale)
                {
                    power.X = hspeed;
                }
                else
                {
                    power.X = 40 * scale;
                }

                // An upward flight into a solid row above is reflected downward at the same speed.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) &&
                    vspeed < 0)
                {
                    vspeed = -vspeed;
                }

                // Hitting a wall while moving into it halves and reverses hspeed and kicks the
                // snake upward by the new magnitude: hspeed 300 becomes -150 and vspeed drops by
                // 150.
                if ((Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0) ||
                    (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0))
                {
                    if (Math.Abs(hspeed) >= 40)
                    {
                        hspeed = -hspeed * .5f;
                        vspeed -= Math.Abs(hspeed);
                    }
                    else
                    {
                        hspeed = 0;
                    }
                }

                // The companion impact hurts only while the snake is flung faster than 300
                // sideways. Then facing is set opposite to the travel direction, and animation 6
                // plays if horizontal speed dominates.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                
                if (Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
               
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(6);

                        if (hspeed < 0)
                        {
                            facing = 1;
                        }
                        else
                        {
                            facing = -1;
                        }
                    }
                }
                else
                {
                    sprite.RunAnimation(6);
                }

                // Once settled, vertical speed clears, facing turns toward the player and the
                // impact stops hurting.
                if (!hit)
                {
                    vspeed = 0;

                    if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                    {
                        facing = -1;
                    }
                    else
                    {
                        facing = 1;
                    }

                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }
            else
            {
                // Dying: animation 7 starts once, horizontal motion stops, vspeed is left as it
                // is, and alpha fades until Destroy is set; the impact is destroyed later in the
                // same Update.
                if (hp <= 0)
                {
                    dead = true;

                    if (sprite.AnimationSequence != 7)
                    {
                        sprite.RunAnimation(7);
                    }

                    hspeed = 0;

                    alpha -= .1f * time;

                    if (alpha <= 0)
                    {
                        Destroy = true;
                    }
                }
                else
                {
                    power.X = 40 * scale;

                    if (turnTime > 0)
                    {
                        turnTime -= time;
                    }

                    // On a floor, landing from an attack starts animation 5, speed resets to
                    // walking in the facing direction and the airborne flags clear. In the air,
                    // gravity accrues and the snake counts as jumping.
                    if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed >= 0) &&
                        vspeed >= 0)
                    {
                        if (attack)
                        {
                            sprite.RunAnimation(5);
                            landing = true;
                        }

                        vspeed = 0;
                        hspeed = walkSpeed * facing;
                        jump = false;
                        wallBounce = false;
                        attack = false;
                    }
                    else
                    {
                        vspeed += gravity * time;
                        jump = true;
                    }

                    if (landing && !sprite.IsAnimating())
                    {
                        landing = false;
                    }

                    // When grounded and not launching, a wall probed 30 ahead makes the snake jump
                    // (vspeed -480). This needs the player ahead (or a basket snake), the snake
                    // off the ceiling, and the tile 48 ahead and 96 up open.
                    if (!startJump && !jump)
                    {
                        if (Layer.IsTileColumnSolid(Location.X + ((facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + 10 * scale * facing), Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3))
                        {
                            if ((basket || (facing == 1 ? playerLoc.X > Location.X : Location.X > playerLoc.X)) && !onCeiling && 
                                !Layer.IsTileSolid((int)(Location.X + 16 * scale * facing),(int)(Location.Y - 32 * scale), false))
                            {
                                vspeed -= jumpPower;
                                jump = true;
                                attack = true;
                            }
                        }
                    }

                    // Grounded lunge when the player is ahead within 120 horizontally and within
                    // 150 vertically; the hop adds 360 of upward speed.
                    if (!startJump && !jump)
                    {
                        if (((facing == 1 ? playerLoc.X - Location.X <= 40 * scale && playerLoc.X - Location.X > 0 :
                            Location.X - playerLoc.X <= 40 * scale && Location.X - playerLoc.X > 0)) && !onCeiling &&
                            Math.Abs(playerLoc.Y - Location.Y) < 50 * scale)
                        {
                            vspeed -= 120 * scale;
                            jump = true;
                            attack = true;
                        }
                    }

                    // A wall 6 ahead reverses facing when the snake is grounded or falling faster
                    // than 20. On the ground it also hops 180 upward and sets wallBounce; hspeed
                    // is reversed only when falling, and is rebuilt from facing on the next
                    // landing. On the ceiling only hspeed flips.
                    if (Layer.IsTileColumnSolid(Location.X + ((facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + 2 * scale * facing), Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3))
                    {
                        if (!jump || vspeed > 20)
                        {
                            facing = -facing;

                            if (!onCeiling)
                            {
                                wallBounce = true;

                                if (vspeed > 20)
                                {
                                    hspeed = -hspeed;
                                }

                                vspeed -= 60 * scale;
                            }
                            else
                            {
                                hspeed = -hspeed;
                            }
                        }
                    }

                    if (startJump)
                    {
                        if (!basket)
                        {
                            if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                            {
                                facing = -1;
                            }
                            else
                            {
                                facing = 1;
                            }
                        }

                        hspeed = walkSpeed * facing;
                        startJump = false;
                        // Launch speed is 528 upward (1.1 × 480) in addition to any current
                        // vertical speed.
                        vspeed -= jumpPower * 1.1f;

                        jump = true;

                        attack = true;
                    }

                    // Any solid tile row just above the box pins the snake to the ceiling:
                    // vertical speed stops, the airborne flags clear and the snake turns toward
                    // the player.
                    if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0))
                    {
                        vspeed = 0;
                        onCeiling = true;
                        jump = false;
                        attack = false;

                        if (!startJump)
                        {
                            if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                            {
                                facing = -1;
                            }
                            else
                            {
                                facing = 1;
                            }
                        }
                    }
                    else
                    {
                        onCeiling = false;
                    }

                    // Ceiling turn: the point 6 ahead and 48 above Location must not be solid, the
                    // cooldown must have expired, and the player must be more than 12 away and
                    // behind the facing. The player must also be alive; the snake then faces them,
                    // reverses hspeed and waits .25 before it can turn again.
                    if (onCeiling)
                    {
                        if (!Layer.IsTileSolid((int)Location.X + facing * 2 * scale, (int)Location.Y - 16 * scale, true) && turnTime <= 0 &&
                            Math.Abs(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X - Location.X) > 4 * scale)
                        {
                            if ((Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X && facing == 1) ||
                                (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X && facing == -1))
                            {
                                if (!playerDead)
                                {
                                    if (!basket)
                                    {
                                        if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                                        {
                                            facing = -1;
                                        }
                                        else
                                        {
                                            facing = 1;
                                        }
                                    }

                                    hspeed = -hspeed;
                                    turnTime = .25f;
                                }
                            }
                        }

                        // A player ahead within 192 horizontally, with no vertical check, makes
                        // the snake drop as an attack with downward speed 75.
                        if ((facing == 1 ? playerLoc.X - Location.X <= 64*scale && playerLoc.X - Location.X > 0 : 
                            Location.X - playerLoc.X <= 64 * scale && Location.X - playerLoc.X > 0))
                        {
                            vspeed = 25 * scale;

                            jump = true;
                            attack = true;

                            onCeiling = false;
                        }
                    }

                    // During an attack jump: animation 1 while rising, 3 while falling, and 2
                    // overriding both near the apex (|vspeed| < 60). For example, vspeed 40 shows
                    // animation 2.
                    if (jump && !wallBounce && attack)
                    {
                        if (vspeed < 0)
                        {
                            sprite.RunAnimation(1);
                        }
                        if (vspeed > 0)
                        {
                            sprite.RunAnimation(3);
                        }
                        if (vspeed < 20 * scale && vspeed > -20 * scale)
                        {
                            sprite.RunAnimation(2);
                        }
                    }
                    else if (onCeiling)
                    {
                        sprite.RunAnimation(4);
                    }
                    else if (!hit && !dead && !landing)
                    {
                        sprite.RunAnimation(0);
                    }
                }
            }

            // Facing 1 draws the sprite flipped horizontally.
            if (facing == 1)
            {
                sprite.HorzFlip = true;
            }
            else
            {
                sprite.HorzFlip = false;
            }

            // Only downward speed is capped; upward speed has no limit here.
            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            // Position integrates by elapsed time; Internal_UpdateWithCollisions later splits this
            // displacement into collision steps.
            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            // Y is floored at 48 after moving.
            if (Location.Y <= 48)
            {
                Location.Y = 48;
            }

            // On the level named "Pal_Z", a grounded, non-knocked snake moving right gains an
            // extra 80 units per time unit on top of hspeed.
            if (Game1.instance.currentLevelName == "Pal_Z")
            {
                if (!onCeiling && hspeed > 0 && !hit)
                {
                    Location.X += 80 * time;
                }
            }

            // Removal propagates to the companion impact in the same frame.
            if (Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }

            // Passes the snake's new location to the impact as its target.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            // Alpha drives the tint, so the death fade shows here.
            sprite.TintColor = new Color(1, 1, 1, alpha);

            sprite.Update();

            // BoundingBox is refreshed from the sprite after its update and feeds the off-screen
            // tests; CollisionBox stays separate.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        void Draw()
        {
            sprite.Draw();

            BoundingBox2D Collision = CollisionBox + Display.LocalLocation.Value;
        }

        /// <summary>
        /// Called with ObjectIndex as the other object's slot in its own collection; each type
        /// check picks the collection to index. Damaging branches share a pattern: set knockback,
        /// record the attack number, spawn a hit star at GetStarLoc's point, play the hit sound,
        /// set hit and lower hp. On the killing blow they pay points once through a floating score
        /// item.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
            {
                return;
            }

            if (GameObject.GetType() == typeof(oSwordBox))
            {
                // A sword box counts only if it is hurtful, comes from a new swing, and the snake
                // is alive with hitTime run out.
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful &&
                    hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum &&
                    !dead && hitTime <= 0)
                {
                    // Knockback pushes away from the player. With sword power (200, -100) and the
                    // snake right of the player, hspeed = 200 - 30 = 170 and vspeed = -100 - 90 =
                    // -190.
                    hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X *
                        (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1) +
                        (resistX) *
                        (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);

                    vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y +
                        (resistY);

                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                    Vector2 StarLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location,
                        Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                    oHitStar hitStar = new oHitStar();

                    hitStar.Location = StarLoc;

                    Core.GameObjects.AddGameObject(ref hitStar, Layer);

                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    hit = true;
                    // Damage comes from the sword's sDamage rather than a fixed 1.
                    hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;

                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;

                    hitTime = .1f;

                    // Paid only when this hit brings hp to zero or below and points remain;
                    // clearing points blocks a second payout.
                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;

                        Game1.instance.bossPoints += points;

                        pScoreItem item = new pScoreItem();

                        item.points = points;

                        item.Location = StarLoc;

                        Core.GameObjects.AddGameObject(ref item, Layer);

                        points = 0;
                    }

                }
            }

            if (GameObject.GetType() == typeof(oTinyB))
            {
                // Contact hurts only while the snake is alive and not knocked back, and the player
                // is not invincible, hit or dead. The player receives this snake's power and
                // location.
                if (!hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible &&
                    !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit &&
                    !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            if (GameObject.GetType() == typeof(oCat))
            {
                // Cat and bee are hurt only while their ride flag is set.
                if (!hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            if (GameObject.GetType() == typeof(oBee))
            {
                if (!hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            // Spikes that are not bushes act only while the snake is knocked back, falling and
            // past hitTime. The snake is thrown by the spike's power, with X along facing and Y
            // doubled. hitNum resets so the next sword swing always counts.
            if (GameObject.GetType() == typeof(oSpike))
            {
                if (!Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].spikeBush && hitTime <= 0)
                {
                    if (hit && vspeed > 0 && !dead && hp > 0)
                    {
                        hspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.X * facing;
                        vspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.Y * 2;

                        hitNum = -1;

                        Vector2 StarLoc = Game1.instance.GetStarLoc(Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].Location, Location,
                            Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                        oHitStar hitStar = new oHitStar();

                        hitStar.Location = StarLoc;

                        Core.GameObjects.AddGameObject(ref hitStar, Layer);

                        Game1.SFX.Play(Game1.SFX.enemyHit);

                        hit = true;
                        hp--;

                        if (points > 0 && hp <= 0)
                        {
                            Game1.instance.currentScore += points;
                            Game1.instance.pointsToAddToScore += points;

                            Game1.instance.bossPoints += points;

                            pScoreItem item = new pScoreItem();

                            item.points = points;

                            item.Location = StarLoc;

                            Core.GameObjects.AddGameObject(ref item, Layer);

                            points = 0;
                        }
                    }
                }
            }

            if (GameObject.GetType() == typeof(oEnemyImpact))
            {
                // Another enemy's hurtful impact hits the snake only when its attackNum is new and
                // the snake's own impact is not hurtful, so a snake flung hard enough to hurt
                // others is not hurt by impacts.
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful &&
                    impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum &&
                    Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact &&
                    !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful)
                {
                    if (!dead)
                    {
                        // Knockback pushes away from the impact's location, with resistX applied
                        // as for a sword. Damage is a fixed 1, and there is no hitTime check.
                        hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X *
                            (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1) +
                            (resistX) *
                            (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1);

                        vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y +
                            (resistY);

                        impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;

                        Vector2 StarLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location,
                            Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                        oHitStar hitStar = new oHitStar();

                        hitStar.Location = StarLoc;

                        Core.GameObjects.AddGameObject(ref hitStar, Layer);

                        Game1.SFX.Play(Game1.SFX.enemyHit);

                        hp--;

                        hit = true;

                        if (points > 0 && hp <= 0)
                        {
                            Game1.instance.currentScore += points;
                            Game1.instance.pointsToAddToScore += points;

                            Game1.instance.bossPoints += points;

                            pScoreItem item = new pScoreItem();

                            item.points = points;

                            item.Location = StarLoc;

                            Core.GameObjects.AddGameObject(ref item, Layer);

                            points = 0;
                        }
                    }
                }
            }
        }

        #region Do not manually edit

        /// <summary>
        /// PrevObjectIndex starts at -1 in Internal_Initialize and is only stored and returned
        /// here.
        /// </summary>
        public int  Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }

        /// <summary>
        /// Set by Update to remove the object; read through Internal_GetDestroy.
        /// </summary>
        public bool Destroy;

        public bool Internal_GetDestroy() { return this.Destroy; }

        /// <summary>
        /// Marks a position jump that must not be swept for collisions;
        /// Internal_UpdateWithCollisions clears it.
        /// </summary>
        public bool Teleport;

        public bool Internal_GetTeleport() { return this.Teleport; }

        public Vector2 Location;

        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }

        public BoundingBox2D BoundingBox;

        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }

        /// <summary>
        /// Physics box relative to Location; Internal_CheckForCollisions offsets it by Location to
        /// test tiles.
        /// </summary>
        public BoundingBox2D CollisionBox;

        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }
        
        cGameObjectCollection<oHoopSnake> ParentCollection;
        int PrevObjectIndex;

        /// <summary>
        /// Location before the current Update; tile checks are skipped when Location still equals
        /// it.
        /// </summary>
        Vector2 OldLocation;
        
        /// <summary>
        /// One step of this frame's displacement: (Location - OldLocation) /
        /// Core.NumberOfCollisionSteps, or zero when the snake did not move.
        /// </summary>
        public Vector2 CollisionStepMovement;

        
        
        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }

        public cLayer Layer;

        /// <summary>
        /// Teleport starts true so the first UpdateWithCollisions does not sweep from the spawn
        /// point. OldLocation is taken after Initialize so the spawn location becomes the starting
        /// reference.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oHoopSnake> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            this.PrevObjectIndex = -1;
            this.Teleport = true;
            Initialize();
            this.OldLocation = this.Location;
        }
        public void Internal_Kill()
        {
           
        }
        /// <summary>
        /// Rewinds to the pre-update position; adding CollisionStepMovement NumberOfCollisionSteps
        /// times from here returns to the updated Location.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            this.Location = this.OldLocation;
        }
        public void Internal_DoCollisionStepMovement()
        {
            this.Location += this.CollisionStepMovement;
        }
        /// <summary>
        /// Resolves tile overlap for the current step, then runs object collisions for each listed
        /// type. Tile work is skipped when the collection disables it, the layer has no map, or the
        /// snake has not moved from OldLocation.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D Collision = new BoundingBox2D(ref this.CollisionBox, ref this.Location);

            if (this.ParentCollection.CollideWithTileMap && this.Layer.TileMap != null && this.Location != this.OldLocation)
            {
                cTileMap T = this.Layer.TileMap;
                cTileSet TS = T.TileSet;
                int TileWidth = TS.TileWidth;
                int TileHeight = TS.TileHeight;

                bool Resolved = false;
                // Repeats until a pass finds nothing to push out of; each push changes Location,
                // so the box and tile span are recomputed at the bottom of the loop.
                while (!Resolved)
                {
                    int X1t = (int)Collision.X1 / TileWidth;
                    int Y1t = (int)Collision.Y1 / TileHeight;
                    int X2t = (int)Collision.X2 / TileWidth;
                    int Y2t = (int)Collision.Y2 / TileHeight;

                    // Clamping keeps T.Map indexing inside the map.
                    if (X1t < 0) X1t = 0;
                    if (Y1t < 0) Y1t = 0;
                    if (X2t >= T.Width) X2t = T.Width - 1;
                    if (Y2t >= T.Height) Y2t = T.Height - 1;

                    // Size is rows plus columns, enough for one leading column and one leading
                    // row; the shared Core.TilesToCheck buffer only ever grows.
                    int TilesToCheckLength = (Y2t - Y1t + 1) + (X2t - X1t + 1);
                    if (Core.TilesToCheck.Length < TilesToCheckLength) Core.TilesToCheck = new Point[TilesToCheckLength];

                    // Only leading edges are gathered: the column on the side moving in X and the
                    // row on the side moving in Y. When both axes move, the row skips the corner
                    // tile the column already holds.
                    int TCIndex = 0;
                    if (this.CollisionStepMovement.X > 0)
                    {
                        for (int j = Y1t; j <= Y2t; j++) Core.TilesToCheck[TCIndex++] = new Point(X2t, j);
                    }
                    else if (this.CollisionStepMovement.X < 0)
                    {
                        for (int j = Y1t; j <= Y2t; j++) Core.TilesToCheck[TCIndex++] = new Point(X1t, j);
                    }
                    if (this.CollisionStepMovement.Y > 0)
                    {
                        for (int i = this.CollisionStepMovement.X >= 0 ? X1t : X1t + 1; i <= (this.CollisionStepMovement.X <= 0 ? X2t : X2t - 1); i++)
                            Core.TilesToCheck[TCIndex++] = new Point(i, Y2t);
                    }
                    else if (this.CollisionStepMovement.Y < 0)
                    {
                        for (int i = this.CollisionStepMovement.X >= 0 ? X1t : X1t + 1; i <= (this.CollisionStepMovement.X <= 0 ? X2t : X2t - 1); i++)
                            Core.TilesToCheck[TCIndex++] = new Point(i, Y1t);
                    }

                    Resolved = true;

                    // Stops at the first solid push-out; the while loop then rebuilds the list
                    // from the new position.
                    for (int i = 0; i < TCIndex && Resolved != false; i++)
                    {
                        int Xt = Core.TilesToCheck[i].X;
                        int Yt = Core.TilesToCheck[i].Y;
                        if (T.Map[Xt, Yt].TileID != cTileMap.BLANK_TILE)
                        {
                            eTileSolidity ts = TS.TileList[T.Map[Xt, Yt].TileID].Solidity;

                            if (ts == eTileSolidity.Solid)
                            {
                                #region X collision

                                // Penetration back to the tile's near edge, negative when moving
                                // in the positive direction. With 16-unit tiles, moving right 4
                                // per step with X2 = 50 into column 3 gives Xmin = -2 and
                                // TimeToReachX = 0.5. Moving down 2 per step with Y2 = 35 into row
                                // 2 gives Ymin = -3 and TimeToReachY = 1.5, so the push is along
                                // X.
                                float Xmin, Ymin;
                                if (this.CollisionStepMovement.X > 0)
                                {
                                    Xmin = -(Collision.X2 - Xt * TileWidth);
                                }
                                else
                                {
                                    Xmin = (Xt + 1) * TileWidth - Collision.X1;
                                }

                                if (this.CollisionStepMovement.Y > 0)
                                {
                                    Ymin = -(Collision.Y2 - Yt * TileHeight);
                                }
                                else
                                {
                                    Ymin = (Yt + 1) * TileHeight - Collision.Y1;
                                }

                                // Penetration measured in steps; the axis with the smaller value
                                // was crossed most recently and is the one undone.
                                float TimeToReachX = this.CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(Xmin / this.CollisionStepMovement.X);
                                float TimeToReachY = this.CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(Ymin / this.CollisionStepMovement.Y);

                                // If the tile behind this one along Y is also solid, this tile's Y
                                // face is buried between solid tiles, so a Y push is ruled out.
                                // This keeps a box sliding along a wall from snagging on tile
                                // seams.
                                if (this.CollisionStepMovement.X != 0)
                                {
                                    if (this.CollisionStepMovement.Y > 0)
                                    {
                                        if (Yt - 1 >= 0 && T.Map[Xt, Yt - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity tsX = TS.TileList[T.Map[Xt, Yt - 1].TileID].Solidity;

                                            if (tsX == eTileSolidity.Solid)
                                            {
                                                TimeToReachY = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (this.CollisionStepMovement.Y < 0)
                                    {
                                        if (Yt + 1 < T.Height && T.Map[Xt, Yt + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity tsX = TS.TileList[T.Map[Xt, Yt + 1].TileID].Solidity;

                                            if (tsX == eTileSolidity.Solid)
                                            {
                                                TimeToReachY = float.MaxValue;
                                            }
                                        }
                                    }
                                }

                                // The same rule for X: a solid neighbour behind along X rules out
                                // the X push, so sliding on a floor does not catch on seams.
                                if (this.CollisionStepMovement.Y != 0)
                                {
                                    if (this.CollisionStepMovement.X > 0)
                                    {
                                        if (Xt - 1 >= 0 && T.Map[Xt - 1, Yt].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity tsY = TS.TileList[T.Map[Xt - 1, Yt].TileID].Solidity;

                                            if (tsY == eTileSolidity.Solid)
                                            {
                                                TimeToReachX = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (this.CollisionStepMovement.X < 0)
                                    {
                                        if (Xt + 1 < T.Width && T.Map[Xt + 1, Yt].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity tsY = TS.TileList[T.Map[Xt + 1, Yt].TileID].Solidity;

                                            if (tsY == eTileSolidity.Solid)
                                            {
                                                TimeToReachX = float.MaxValue;
                                            }
                                        }
                                    }
                                }

                                // The push is the depth plus Core.CollisionResponseBias against
                                // the direction of motion, leaving the box just clear of the tile
                                // edge.
                                if (TimeToReachX < TimeToReachY)
                                {
                                    this.Location.X += (Xmin + (this.CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));
                                }
                                else
                                {
                                    this.Location.Y += (Ymin + (this.CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));
                                }

                                Resolved = false;

                                break;

                                #endregion
                            }
                            else if (ts == eTileSolidity.OneWayTop)
                            {
                                #region Y collision

                                // A one-way top blocks only downward motion, only in the bottom
                                // row, and only if the box bottom was at or above the tile top one
                                // step earlier.
                                if (this.CollisionStepMovement.Y > 0 && Yt == Y2t && Collision.Y2 - this.CollisionStepMovement.Y <= Yt * TileHeight)
                                {
                                    // newx backs X up along the step's slope to where the bottom
                                    // met the tile top, so a box that was past the tile's side at
                                    // that moment is not caught.
                                    float newx = this.Location.X - this.CollisionStepMovement.X / this.CollisionStepMovement.Y * (Collision.Y2 - Yt * TileHeight);

                                    if (newx + this.CollisionBox.X1 < (Xt + 1) * TileWidth && newx + this.CollisionBox.X2 > Xt * TileWidth)
                                    {
                                        // Snaps the bottom onto the tile top less the bias;
                                        // Resolved false ends this pass through the for condition
                                        // and forces a rescan.
                                        this.Location.Y = Yt * TileHeight - this.CollisionBox.Y2 - Core.CollisionResponseBias;

                                        Resolved = false;
                                    }
                                }

                                #endregion
                            }
                        }
                    }
                    // Rebuilds the world box from the pushed Location before the next pass.
                    Collision.Set(ref this.CollisionBox, ref this.Location);
                }
            }

            // Each type in CollideWithObjectTypes has its collection test this snake by ref with
            // its index and layer.
            if (this.ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type t in this.ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[t].CollisionCheckOnLayer<oHoopSnake>(ref this, ObjectIndex, LayerIndex);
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
        /// Order matters: OldLocation is captured before Update moves the snake. A Teleport set
        /// during Update (the chase wrap) or left from initialization makes the move count as zero,
        /// so no sweep crosses the jump.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {  
            this.OldLocation = this.Location;

            Update();

            if (this.Teleport)
            {
                this.Teleport = false;
                this.OldLocation = this.Location;
            }

            // Example: a 30-unit move with NumberOfCollisionSteps 3 gives steps of 10.
            this.CollisionStepMovement = this.Location != this.OldLocation ? (this.Location - this.OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }
        public void Internal_Draw()
        {
            // Publishes Location as Display.LocalLocation before Draw, which adds it to
            // CollisionBox there.
            Display.LocalLocation = this.Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            this.Collide<U>(ref GameObject, ObjectIndex);
        }

        #endregion
    }
}
