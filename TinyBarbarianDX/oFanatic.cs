/*
 * An enemy that walks back and forth on tile platforms and reverses at walls and cliff edges.
 * Every few seconds it charges a homing, reflectable shot and launches it at the player. A shield
 * blocks sword hits from the front by sliding it back, and any other hit knocks it around; at zero
 * hp it fades out and may release a snake. It shares state through indices: myImpact points to a
 * companion oEnemyImpact whose target, hurtful flag and lifetime it keeps in sync, and myShot
 * points to its shot in reflectHomingCollection. Internal_UpdateWithCollisions saves OldLocation,
 * runs Update and splits the move into CollisionStepMovement, which the collision hooks replay
 * from OldLocation against tiles and then pass to Collide for other object types.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quail2D;

namespace TinyBarbarianDX
{
    // oFanatic
    public struct oFanatic : IGameObject<oFanatic>
    {
        // properties
        Quail2D.cSprite sprite;
        /// <summary>
        /// Multiplier applied to every pixel distance and speed below; with 3, a base walk speed of
        /// 60 becomes 180.
        /// </summary>
        int scale;
        /// <summary>
        /// Starts at 4; sword, impact and spike hits subtract from it, and at 0 or below Update
        /// switches to the dying branch.
        /// </summary>
        public int hp;
        bool playerDead;
        /// <summary>
        /// Update clears this each frame, and Collide returns at once while it is true.
        /// </summary>
        bool handled;
        /// <summary>
        /// Elapsed frame time copied from Core.TimeElapsed, used to integrate speeds and run down
        /// every timer here.
        /// </summary>
        float time;
        /// <summary>
        /// attackNum of the last sword swing that connected, so one swing cannot hit twice; -1
        /// means none.
        /// </summary>
        int hitNum;
        /// <summary>
        /// attackNum of the last enemy impact that hit, cleared to -1 when the knockback ends so a
        /// later impact can hit again.
        /// </summary>
        int impactNum;
        /// <summary>
        /// True while stunned and knocked back; Update then runs bounce physics instead of walking
        /// or attacking.
        /// </summary>
        public bool hit;
        /// <summary>
        /// Alpha of the sprite tint. It starts at 3 and drops by 0.1 per unit of time while dying;
        /// the Color constructor clamps to 1, so no fade shows until it is below 1 (20 units), and
        /// it reaches 0 after 30.
        /// </summary>
        float alpha;
        /// <summary>
        /// Score for the kill, paid once, then zeroed so later hits while hp is already 0 add
        /// nothing.
        /// </summary>
        int points;
        /// <summary>
        /// Knockback handed to the player, cat or bee on contact and copied to the companion
        /// impact; X is reset to 120 each walking frame and tracks fast hspeed while stunned.
        /// </summary>
        Vector2 power;
        float walkSpeed;
        float jumpSpeed;
        /// <summary>
        /// -1 faces left, 1 faces right; it signs walk and jump speed, the wall and cliff probes,
        /// and the sprite flip.
        /// </summary>
        public int facing;
        float jumpPower;
        /// <summary>
        /// While above zero, jumpPause holds him in place; once it runs out, the jump block applies
        /// jumpPower and jumpSpeed.
        /// </summary>
        float pauseTime;
        /// <summary>
        /// Cooldown set to 0.25 after a cliff turn, so he does not flip again every frame while
        /// still near the edge.
        /// </summary>
        float turnTime;
        /// <summary>
        /// Cap on downward vspeed, applied after all branches each frame.
        /// </summary>
        float maxFall;
        bool jumpPause;
        float resistX; // resistance in X
        float resistY; // resistance in Y
        public bool jump;
        bool dead;
        bool onGround;
        /// <summary>
        /// While true, a breakable frontal sword hit on the ground is blocked instead of hurting;
        /// an impact hit clears it and walking sets it again.
        /// </summary>
        bool guard;
        /// <summary>
        /// Accumulates while he is on the ground, not sliding and on screen; above 3 he stops to
        /// attack, and leaving the ground resets it.
        /// </summary>
        float shotDelay;
        /// <summary>
        /// Time spent charging the current shot; above 1 the shot is ready to launch on the next
        /// frame.
        /// </summary>
        float chargeTime;
        bool shotReady;
        /// <summary>
        /// Player position refreshed at the start of every Update, used to aim shots and to check
        /// the snake release distance.
        /// </summary>
        Vector2 playerLoc;
        bool attack;
        public bool snakeInside;
        /// <summary>
        /// Vertical speed, positive downward (gravity adds to it); Update integrates it into
        /// Location.Y.
        /// </summary>
        public float vspeed;
        float hspeed;        
        /// <summary>
        /// Slide speed after a blocked sword hit. It decays toward 0 and, while nonzero, replaces
        /// walking and attacking.
        /// </summary>
        float guardSpeed;
        float gravity;
        /// <summary>
        /// 90 pixels, written signed into the sword box after a block to push the player away.
        /// </summary>
        float pushback;
        /// <summary>
        /// Index of the companion oEnemyImpact in enemyImpactCollection, set once in Initialize.
        /// </summary>
        int myImpact;
        /// <summary>
        /// Short immunity after a sword hit (0.1); sword and spike hits are ignored until it runs
        /// out.
        /// </summary>
        float hitTime;
        /// <summary>
        /// Index of the shot being charged in reflectHomingCollection, or -1 when there is none;
        /// cleared on launch or cancel.
        /// </summary>
        int myShot;
        cGameObjectCollection<oFanatic> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Position before this frame's Update; collision rewinds to it and replays the move in
        /// steps.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// One of Core.NumberOfCollisionSteps equal slices of this frame's movement.
        /// </summary>
        public Vector2 CollisionStepMovement;
        /// <summary>
        /// Once set, Update also destroys the companion impact.
        /// </summary>
        public bool Destroy;
        /// <summary>
        /// True for the first frame after Internal_Initialize, so the initial placement is not
        /// swept through the tiles.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        /// <summary>
        /// Filled from the sprite at the end of each Update and used for the on-screen check.
        /// </summary>
        public BoundingBox2D BoundingBox;
        /// <summary>
        /// Relative to Location; set in Initialize to span -18..18 in X and -45..0 in Y, so
        /// Location is the bottom centre (feet).
        /// </summary>
        public BoundingBox2D CollisionBox;

        // methods
        private void Initialize()
        {
            // The sprite uses the fanatic sheet; the animation sequences used below are 0 walk, 1
            // charge, 2 launch, 3 rise, 4 fall, 5 slide, 6 and 7 stunned, 8 dying.
            sprite = new Quail2D.cSprite();
            sprite.Init(Game1.instance.fanatic, 0, 0, 0);

            // Starting above 1 delays the visible fade while dying; see the alpha field.
            alpha = 3;

            scale = 3;
            hitNum = -1;
            impactNum = -1;
            myShot = -1;

            points = 150;

            hp = 4;
            guard = true;

            // Every value below is scaled; for example gravity is 1500 and maxFall 1200.
            pushback = 30 * scale;
            power.Y = -60 * scale; // how high he's knocked when stunned    
            power.X = 40 * scale; // how far back he's knocked when stunned
            resistX = -10 * scale;
            resistY = -60 * scale;

            gravity = 500 * scale;
            maxFall = 400 * scale;
            walkSpeed = 60 * scale;
            jumpPower = 150 * scale; // how high he jumps
            jumpSpeed = 40 * scale; // how far he goes while jumping
            myShot = -1;

            // Starts facing the player, read from index 0 of tinyBCollection, which this code
            // treats as the player everywhere.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
            {
                facing = -1;
            }
            else
                facing = 1;

            // With scale 3 the box is 36 wide and 45 tall, standing on Location.
            CollisionBox = new BoundingBox2D(-6 * scale, -15 * scale, 6 * scale, 0 * scale);

            // enemy impact
            oEnemyImpact impact = new oEnemyImpact();
            // The impact starts at his position; Update moves its target to Location each frame
            // while he is alive.
            impact.Location = new Vector2(Location.X, Location.Y);
            // AddGameObject returns the collection index, which is kept and used for all later
            // access to this impact.
            myImpact = Core.GameObjects.AddGameObject(ref impact, Layer);
            // Configure the impact through its collection entry: it gets the same box and
            // knockback power as the fanatic.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;            
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            // The impact records its own index so Collide can skip collisions with this fanatic's
            // own impact.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }
        private void Update()
        {
            // Per-frame setup that applies in every branch below.
            time = Core.TimeElapsed;
            handled = false;

            // Counts down sword immunity even while stunned or dying.
            if (hitTime > 0)
            {
                hitTime -= time;
            }

            // Player is always read from index 0 of tinyBCollection.
            playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;

            // Latched once the player dies; it is not cleared afterwards.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }
            // Stunned branch: bounce physics, hurtful flight, and recovery once the motion dies
            // down.
            if (hit)
            {
                // Being hit cancels a shot still charging (not yet launched) and stops the charge
                // loop; a launched shot is left alone.
                if (myShot != -1)
                {
                    if (Game1.instance.reflectHomingCollection.GameObjectsList[myShot].launched == false)
                    {                      
                        Game1.instance.reflectHomingCollection.GameObjectsList[myShot].Destroy = true;
                        Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);
                    }
                }

                // Landing: bounce with half speed while falling faster than 390, else stop. From
                // 600 he bounces up at -300; the next landing under 390 stops him.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2,
                    (vspeed > 0)) && vspeed >= 0) // on ground
                {
                    if (vspeed > 130 * scale)
                    {
                        vspeed = -vspeed * .5f;
                    }
                    else
                    {
                        vspeed = 0;
                        hit = false;
                    }

                    // Horizontal speed is halved on each landing while above 120; at or below 120
                    // it is zeroed. Either axis settling clears hit and ends the stun.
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
                    vspeed += gravity * time;

                // Impact knockback follows positive flight speed above 120, so a faster-flying
                // body knocks others harder.
                if (hspeed > 40 * scale)
                    power.X = hspeed;
                else
                    power.X = 40 * scale;

                // Reflect upward motion off a ceiling so he falls back down.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2,
                    (vspeed > 0))) // hit something above it
                {
                    if (vspeed < 0)
                        vspeed = -vspeed;
                }

                // Wall contact on the side he is moving toward. From 200 he rebounds at -100 and
                // gets 100 more upward speed; below 40 he just stops.
                if (Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0 ||
                    Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0) // hit column next to it
                {
                    if (Math.Abs(hspeed) >= 40) // bounce
                    {
                        hspeed = -hspeed * .5f;
                        vspeed -= Math.Abs(hspeed);
                    }
                    else
                        hspeed = 0;
                }
              

                // Clear the hurtful flag each frame, then set it again only while he flies fast
                // enough.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;

                // Above 300 horizontal speed his body hurts other enemies through the impact. The
                // sideways-flight animation plays when horizontal speed is larger, facing against
                // the direction of travel.
                if (Math.Abs(hspeed) > 100 * scale) // flying through air hurtful
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(7);
                        if (hspeed < 0)
                            facing = 1;
                        else
                            facing = -1;
                    }
                }
                else
                {
                    sprite.RunAnimation(6);
                }
                
                // Recovery: clear the impact and pause state, face the player again and stop
                // hurting, so the next frame takes the walking branch.
                if (!hit)
                {
                    impactNum = -1;
                    vspeed = 0;
                    pauseTime = 0;
                    facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
                                
            }
            else if (hp <= 0) // dying
            {
                dead = true;
                // Start the death animation once and remove the impact, so the corpse no longer
                // hurts or gets hit by impacts.
                if (sprite.AnimationSequence != 8)
                {
                    sprite.RunAnimation(8);
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
                }
                hspeed = 0;
                // Fade out; Destroy is set once alpha reaches 0.
                alpha -= .1f * time;
                if (alpha <= 0)
                    Destroy = true;

                // The snake comes out only when the player is at least 144 pixels (16·3·scale)
                // away horizontally, and only once, because snakeInside is cleared.
                if (snakeInside == true && Math.Abs(Location.X - playerLoc.X) >= 16 * scale * 3)
                {
                    Game1.SFX.Play(Game1.SFX.redSnakeHiss);
                    oHoopSnake snake = new oHoopSnake();                                        
                    // The snake spawns 9 pixels toward facing and 18 above his feet, already
                    // jumping.
                    snake.Location = new Vector2(Location.X + 3 * scale * facing, Location.Y - 6 * scale);
                    snake.startJump = true;
                    Core.GameObjects.AddGameObject(ref snake, Layer);
                    snakeInside = false;
                }            
            }
            else
            {
                // Walking branch. Knockback is reset to its base 120 here, undoing any
                // flight-speed value left from the stun.
                power.X = 40 * scale;

                if (turnTime > 0)
                    turnTime -= time;

                // jumpPause mirrors whether a pause is still running this frame.
                if (pauseTime > 0)
                {
                    pauseTime -= time;
                    jumpPause = true;
                }
                else
                    jumpPause = false;

                // Standing on solid ground zeroes vertical speed and clears jump.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2,
                    (vspeed >= 0)) && vspeed >= 0) // on ground
                {
                    vspeed = 0;
                    onGround = true;
                    jump = false;
                }
                else
                {
                    // Airborne: fall and cancel the charge timers, so attacks only build up on the
                    // ground.
                    vspeed += gravity * time;

                    jump = true;
                    onGround = false;
                    chargeTime = 0;
                    shotDelay = 0;
                }

                // Hold still during the pause. If the timer has already run out, leap up by
                // jumpPower and forward by jumpSpeed in the facing direction.
                if (jumpPause)
                {
                    hspeed = 0;
                    if (pauseTime <= 0)
                    {
                        jump = true;
                        vspeed -= jumpPower;
                        hspeed = jumpSpeed * facing;
                        jumpPause = false;
                    }
                }

                // Turn at a wall 6 pixels beyond the leading edge; the probe stops 3 pixels above
                // the box bottom so the floor tile under his feet does not count.
                if (Layer.IsTileColumnSolid(Location.X + ((facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + 2 * scale * facing), 
                    Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3)) // switch direction if there's a platform
                {
                    facing = -facing;
                }

                // Cliff check: no solid tile 6 pixels ahead and 1 pixel under his feet. It applies
                // only when vertical speed is 0 and the turn cooldown has expired.
                if (Layer.IsTileSolid((int)Location.X + facing * 2 * scale, (int)Location.Y + 1, true) == false && turnTime <= 0 && vspeed == 0) // turn around at cliff
                {
                    facing = -facing;
                    turnTime = 0.25f;
                }

                // Reflect off a ceiling while rising.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2,
                    (vspeed > 0)) && vspeed < 0) // hit a ceiling
                {
                    vspeed = -vspeed;
                }

                // UPDATE

                if (onGround && dead == false && guardSpeed == 0)
                {
                    // The attack timer only advances while he is on screen, checked by
                    // Helper.IsOffScreen with a margin of -50.
                    if (Helper.IsOffScreen(Layer, ref this.Location, ref this.BoundingBox, -50) == false)
                    {
                        shotDelay += time;                        
                    }

                    // Attack phase: face the player and set attack, which keeps the walk animation
                    // from overriding the charge.
                    if (shotDelay > 3)
                    {
                        if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                            facing = -1;
                        else
                            facing = 1;

                        attack = true;

                        // Launch: set the shot to speed 675, make it reflectable and aim it at a
                        // point 27 pixels above the player's location, then give up ownership and
                        // reset all charge state.
                        if (shotReady)
                        {                           
                            Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);
                            Game1.SFX.Play(Game1.SFX.fanaticLaunch);
                            sprite.RunAnimation(2);
                            
                            Game1.instance.reflectHomingCollection.GameObjectsList[myShot].launched = true;                         
                            Game1.instance.reflectHomingCollection.GameObjectsList[myShot].speed = 225 * scale;
                            Game1.instance.reflectHomingCollection.GameObjectsList[myShot].reflectable = true;
                            Game1.instance.reflectHomingCollection.GameObjectsList[myShot].angle = 
                                MathHelper.ToDegrees((float)Math.Atan2((playerLoc.Y - 9 * scale) - Game1.instance.reflectHomingCollection.GameObjectsList[myShot].Location.Y,
                                playerLoc.X - Game1.instance.reflectHomingCollection.GameObjectsList[myShot].Location.X));
                            myShot = -1;
                            shotDelay = 0;
                            chargeTime = 0;
                            shotReady = false;
                        }
                        else
                        {
                            // Charging: stand still. The first frame of the charge animation
                            // starts the looping sound and creates the shot.
                            hspeed = 0;
                            if (sprite.AnimationSequence != 1)
                            {
                                sprite.RunAnimation(1);

                                // chargeSFX is a single Game1 field shared by all fanatics, so any
                                // loop already in it is stopped before it is replaced.
                                if (Game1.instance.chargeSFX != null)
                                    Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);

                                Game1.instance.chargeSFX = 
                                    Game1.SFX.PlayLooping(Game1.SFX.fanaticCharge, XNAToMonoGameSupport.MasterVolume.SoundEffectVolume);

                                // make shot
                                oReflectHomingShot bullet = new oReflectHomingShot();                                
                                // The shot spawns 36 pixels on the side opposite the facing sign
                                // and 60 above his feet, aimed like the launch.
                                bullet.Location = new Vector2(Location.X - (12 * scale * facing), Location.Y - 20 * scale);
                                bullet.angle = MathHelper.ToDegrees((float)Math.Atan2((playerLoc.Y - 9 * scale) - bullet.Location.Y,
                                            playerLoc.X - bullet.Location.X));
                                bullet.turnRate = 15;
                                bullet.fanatic = true;
                                bullet.CollisionBox = new BoundingBox2D(-5 * scale, -5 * scale, 5 * scale, 5 * scale);
                                bullet.sheet = Game1.instance.objects16x16;
                                bullet.spriteSeq = 64;
                                bullet.power = new Vector2(40 * scale, -60 * scale);                                
                                // Links the shot to this fanatic's impact index.
                                bullet.enemyLocSource = myImpact;
                                bullet.damage = 2;
                                // Keep the shot's index so later frames can steer, launch or
                                // cancel it.
                                myShot = Core.GameObjects.AddGameObject(ref bullet, Layer);
                            }
                            chargeTime += time;

                            // Each frame while charging, the shot's target is set to the same
                            // offset from his current position.
                            if (myShot != -1)
                                Game1.instance.reflectHomingCollection.GameObjectsList[myShot].target = new Vector2(Location.X - (12 * scale * facing), Location.Y - 20 * scale);

                            // After more than 1 unit of charge the shot is ready; the launch
                            // happens on a later frame because shotReady is checked before this
                            // point.
                            if (chargeTime > 1)
                            {
                                shotReady = true;
                            }
                        }
                    }
                    else
                    {
                        // Stand still while the launch animation plays; afterwards resume walking
                        // and raise the guard again.
                        if (sprite.AnimationSequence == 2 && sprite.IsAnimating())
                        {
                            hspeed = 0;                           
                        }
                        else
                        {                            
                            guard = true;
                            attack = false;
                            hspeed = walkSpeed * facing;
                        }
                    }
                }

                // SLIDING
                if (guardSpeed != 0)
                {
                    // The slide ends when he leaves the ground or meets a wall on the side behind
                    // his facing; otherwise the slide overrides hspeed.
                    if (onGround == false || Layer.IsTileColumnSolid(Location.X + ((facing == -1 ? CollisionBox.X2 : CollisionBox.X1) - 2 * scale * facing),
                    Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3))
                    {
                        guardSpeed = 0;
                    }
                    else                    
                        hspeed = guardSpeed;
                    

                    // Decay toward zero at 300 per unit of time, clamped so it never crosses zero;
                    // 150 reaches 0 after 0.5.
                    if (guardSpeed < 0)
                    {
                        guardSpeed += 100 * scale * time;
                        if (guardSpeed > 0)
                            guardSpeed = 0;
                    }
                    if (guardSpeed > 0)
                    {
                        guardSpeed -= 100 * scale * time;
                        if (guardSpeed < 0)
                            guardSpeed = 0;
                    }                    
                }

                // ANIMATIONS
                if (hspeed != 0 && jump == false && guardSpeed == 0 && !attack)
                {
                    // Walk animation only on the ground, not sliding and not attacking.
                    sprite.RunAnimation(0);
                }
                else if (guardSpeed != 0) // if guardSpeed is not 0, then he is sliding
                {
                    // Slide animation; when it finishes the slide ends even if speed remains.
                    if (sprite.AnimationSequence != 5)
                        sprite.RunAnimation(5);

                    if (sprite.IsAnimating() == false)
                        guardSpeed = 0;
                }
                else if (jump && hit == false)
                {
                    // Airborne animation: rising uses 3, falling uses 4.
                    if (vspeed <= 0)
                        sprite.RunAnimation(3);
                    else
                        sprite.RunAnimation(4);
                }
            }

            // The flip applies in every branch, so the stun and death poses follow facing as well.
            if (facing == 1)
                sprite.HorzFlip = true;
            else
                sprite.HorzFlip = false;

            // Cap the fall speed at 1200 before integrating.
            if (vspeed > maxFall)
                vspeed = maxFall;

            // Move by the speeds; collision later replays this move in steps from OldLocation.
            Location.X += hspeed * time;          
            Location.Y += vspeed * time;

            // Destroying the fanatic also destroys its impact.
            if (Destroy == true)
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;

            // While alive the impact follows him; after death it is left alone.
            if (dead == false)
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            // Alpha above 1 is clamped by Color, so the sprite stays opaque until the fade passes
            // 1.
            sprite.TintColor = new Color(1, 1, 1, alpha);
            sprite.Update();

            // Refresh BoundingBox from the sprite after it updates.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        private void Draw()
        {
            sprite.Draw();
        }

        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            // Skip all checks while handled is set.
            if (handled == true) return;

            // STAR SWORD
            if (GameObject.GetType() == typeof(oSwordBox) && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum &&
                dead == false && hitTime <= 0)
            {
                // Shield side: the player is on the side he is facing.
                if ((facing == 1 && Location.X < Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ||
                    (facing == -1 && Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X)) // hits him on the shield                
                {
                    // Block only on the ground, with guard up, when the sword box has canBreak set
                    // and he is not already stunned.
                    if (onGround && guard && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].canBreak && hit == false)
                    {
                        Game1.SFX.Play(Game1.SFX.attackDeflected);
                        sprite.RunAnimation(6);

                        // Slide away from the player at 1.5× the sword's power.X plus resistX
                        // (-30) toward the player, clamped to ±150. A power.X of 80 from the left
                        // gives 120 - 30 = 90.
                        float set = 1.5f * Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                        float poss = resistX;

                        int posi;
                        if (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X)
                        {
                            posi = 1;
                        }
                        else
                            posi = -1;

                        guardSpeed = set + poss * posi; 
                        float limit = 50;
                        if (guardSpeed < -limit * scale)
                            guardSpeed = -limit * scale;
                        if (guardSpeed > limit * scale)
                            guardSpeed = limit * scale;
                      

                        Vector2 starLoc = Game1.instance.GetStarLoc(
                            Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,
                            Location,
                            Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox,
                            CollisionBox);

                        oHitStar star = new oHitStar();
                        // The deflection star uses the contact X but sits 27 pixels above his
                        // feet.
                        star.Location = new Vector2(starLoc.X, Location.Y - 9 * scale);
                        Core.GameObjects.AddGameObject(ref star, Layer);
                        // Push the player away: +90 when he is left of the player, -90 otherwise.
                        Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].pushback = pushback * 
                            (Location.X < Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);

                    }
                    else // broken guard
                    {
                        // Guard broken: full knockback away from the player, reduced by resistX,
                        // plus damage from sDamage. The same steps as an unblocked hit.
                        float set = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                        float poss = resistX;
                        int posi;
                        if (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X)
                        {
                            posi = 1;
                        }
                        else
                            posi = -1;

                        hspeed = set + poss * posi;
                        // resistY (-180) adds extra upward speed to the sword's vertical power.
                        vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                        hit = true;
                        hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                        // Marks the sword box as having hit something.
                        Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                        Vector2 starLoc = Game1.instance.GetStarLoc(
                            Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,
                            Location,
                            Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox,
                            CollisionBox);

                        oHitStar star = new oHitStar();
                        star.Location = starLoc;
                        Core.GameObjects.AddGameObject(ref star, Layer);
                        Game1.SFX.Play(Game1.SFX.enemyHit);

                        // The kill pays points to the score, the pending add and bossPoints, and
                        // spawns a score popup; zeroing points prevents a second payout.
                        if (points > 0 && hp <= 0)
                        {
                            Game1.instance.currentScore += points;
                            Game1.instance.pointsToAddToScore += points;
                            Game1.instance.bossPoints += points;
                            pScoreItem bonus = new pScoreItem();
                            bonus.points = points;
                            bonus.Location = starLoc;
                            Core.GameObjects.AddGameObject(ref bonus, Layer);
                            points = 0;
                        }   
                    }
                }
                else // not on shield
                {
                    // Back or side hit: always takes damage and knockback, regardless of guard.
                    float set = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                    float poss = resistX;
                    int posi;
                    if (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X)
                    {
                        posi = 1;
                    }
                    else
                        posi = -1;

                    hspeed = set + poss * posi;
                    vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;                   
                    hit = true;
                    hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true; 

                    Vector2 starLoc = Game1.instance.GetStarLoc(
                              Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,
                              Location,
                              Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox,
                              CollisionBox);
                    

                    oHitStar star = new oHitStar();                    
                    star.Location = starLoc;
                    Core.GameObjects.AddGameObject(ref star, Layer);
                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;
                        pScoreItem bonus = new pScoreItem();
                        bonus.points = points;
                        bonus.Location = starLoc;
                        Core.GameObjects.AddGameObject(ref bonus, Layer);
                        points = 0;
                    }     
                }

                // Any sword contact, blocked or not, destroys the charging shot (hp set to 0) and
                // resets the attack cycle.
                if (myShot != -1)
                {
                    Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);
                    Game1.instance.reflectHomingCollection.GameObjectsList[myShot].hp = 0;
                    chargeTime = 0;
                    shotDelay = 0;               
                    myShot = -1;
                    shotReady = false;
                    attack = false;
                }
                
                // Record this swing and start the 0.1 immunity.
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;                             
                hitTime = 0.1f;
            }

            // TINYB COLLISION
            if (GameObject.GetType() == typeof(oTinyB) && hit == false && hp > 0 &&
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible == false &&
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit == false &&
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead == false)
            {
                // Touching the player hurts him with this fanatic's knockback while the fanatic is
                // neither stunned nor dead and the player is vulnerable.
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            // CAT COLLISION
            if (GameObject.GetType() == typeof(oCat) && hit == false && hp > 0 &&
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride == true)
            {
                // A cat is hit only while it is being ridden.
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power,  Location);
            }

             // BEE COLLISION
            if (GameObject.GetType() == typeof(oBee) && hit == false && hp > 0 &&
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride == true)
            {
                // A bee is hit only while it is being ridden.
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            // IMPACT COLLISION
            if (GameObject.GetType() == typeof(oEnemyImpact) && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful &&
                impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum &&
                Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact &&
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful == false &&
                dead == false)
            {
                // Hit by another enemy's hurtful impact. The impact's attackNum must be new, it
                // must not be his own impact, and his own impact must not be hurtful, so a
                // fast-flying fanatic is not hit back. Knockback points away from the impact.
                float set = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1);
                float poss = resistX;

                int posi;
                if (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X)
                {
                    posi = 1;
                }
                else
                    posi = -1;

                hspeed = set + poss * posi;
                vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;                
                Vector2 starLoc = Game1.instance.GetStarLoc(
                           Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location,
                           Location,
                           Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox,
                           CollisionBox);

                oHitStar star = new oHitStar();
                star.Location = starLoc;
                Core.GameObjects.AddGameObject(ref star, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);

                // An impact hit drops the guard, so the next frontal sword hit is not blocked
                // until walking raises it again.
                if (guard)
                    guard = false;

                // An sDamage of 0 still costs 1 hp.
                hp -= (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage == 0 ? 
                    1 : Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage);
                hit = true;

                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;
                    pScoreItem bonus = new pScoreItem();
                    bonus.points = points;
                    bonus.Location = starLoc;
                    Core.GameObjects.AddGameObject(ref bonus, Layer);
                    points = 0;
                }               
            }

            // SPIKE
            if (GameObject.GetType() == typeof(oSpike) && Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].spikeBush == false && hitTime <= 0 && 
                hit == true && vspeed > 0 && dead == false && hp > 0) // jump on
            {
                // Falling while stunned onto a non-bush spike bounces him with the spike's power,
                // doubled vertically, and costs 1 hp; hitNum is reset so the next sword swing
                // counts.
                hspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.X * facing;
                vspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.Y * 2; // little extra

                hitNum = -1;
                Vector2 starLoc = Game1.instance.GetStarLoc(
                                      Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].Location,
                                      Location,
                                      Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].CollisionBox,
                                      CollisionBox);

                oHitStar star = new oHitStar();                
                star.Location = starLoc;
                Core.GameObjects.AddGameObject(ref star, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);
                hit = true;
                hp -= 1;

                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;
                    pScoreItem bonus = new pScoreItem();
                    bonus.points = points;
                    bonus.Location = starLoc;
                    Core.GameObjects.AddGameObject(ref bonus, Layer);
                    points = 0;
                }   
            }

        }
        
        private void Kill()
        {
            // Removal stops the shared charge sound loop.
            Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);
        }
    
        // interface
        public int Internal_GetPrevObjectIndex()
        {
            // Engine bookkeeping accessors for the collection's linked list, flags and geometry.
            return this.PrevObjectIndex;
        }

        public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
        {
            this.PrevObjectIndex = PrevObjectIndex;
        }

        public bool Internal_GetDestroy()
        {
            return this.Destroy;
        }

        public bool Internal_GetTeleport()
        {
            return this.Teleport;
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
            return this.ParentCollection;
        }

        public void Internal_Initialize(cGameObjectCollection<oFanatic> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;

            // -1 marks no previous object until the collection sets one.
            this.PrevObjectIndex = -1;

            // Initialize runs after ParentCollection and Layer are set, because it adds the impact
            // to Layer. The first move is then treated as a teleport.
            this.Teleport = true;
            this.Initialize();
            // Taken after Initialize so the first frame starts from the spawn position.
            this.OldLocation = this.Location;
        }

        public void Internal_Kill()
        {
            this.Kill();
        }

        public void Internal_PrepareForCollision()
        {
            // Rewind to the start of the frame's move so collision can replay it in steps.
            this.Location = this.OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            // Advance one step; Internal_CheckForCollisions then resolves overlaps at that point.
            this.Location += this.CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // Internal tilemap collision
            BoundingBox2D CurrentCollisionBox = new BoundingBox2D(ref CollisionBox, ref Location);
            // Tile collision runs only when the collection enables it, the layer has a tilemap and
            // he actually moved.
            if (ParentCollection.CollideWithTileMap == true && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;

                bool NoMoreCollisions = false;
                while (NoMoreCollisions == false)
                {
                    // Get list of tiles to check
                    int LeftCol = (int)CurrentCollisionBox.X1 / TileWidth;
                    // Range of tile columns and rows under the box, clamped to the map bounds.
                    int TopRow = (int)CurrentCollisionBox.Y1 / TileHeight;
                    int RightCol = (int)CurrentCollisionBox.X2 / TileWidth;
                    int BottomRow = (int)CurrentCollisionBox.Y2 / TileHeight;
                    if (LeftCol < 0) LeftCol = 0;
                    if (TopRow < 0) TopRow = 0;
                    if (RightCol >= TileMap.Width) RightCol = TileMap.Width - 1;
                    if (BottomRow >= TileMap.Height) BottomRow = TileMap.Height - 1;
                    // One column plus one row is the most the scan below adds; the shared
                    // Core.TilesToCheck buffer grows when it is too small.
                    int NumTilesToCheck = (BottomRow - TopRow + 1) + (RightCol - LeftCol + 1);
                    if (Core.TilesToCheck.Length < NumTilesToCheck)
                    {
                        Core.TilesToCheck = new Point[NumTilesToCheck];
                    }
                    int TilesToCheckIndex = 0;

                    // Check only the leading column in the X direction of travel.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int TileRow = TopRow; TileRow <= BottomRow; TileRow++)
                        {
                            Core.TilesToCheck[TilesToCheckIndex++] = new Point(RightCol, TileRow);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int TileRow = TopRow; TileRow <= BottomRow; TileRow++)
                        {
                            Core.TilesToCheck[TilesToCheckIndex++] = new Point(LeftCol, TileRow);
                        }
                    }
                    if (CollisionStepMovement.Y > 0)
                    {
                        // Then the leading row in the Y direction, skipping the corner tile the
                        // column already added.
                        for (int TileCol = (CollisionStepMovement.X < 0) ? LeftCol + 1 : LeftCol; TileCol <= ((CollisionStepMovement.X > 0) ? RightCol - 1 : RightCol); TileCol++)
                        {
                            Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileCol, BottomRow);
                        }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int TileCol = (CollisionStepMovement.X < 0) ? LeftCol + 1 : LeftCol; TileCol <= ((CollisionStepMovement.X > 0) ? RightCol - 1 : RightCol); TileCol++)
                        {
                            Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileCol, TopRow);
                        }
                    }

                    // Check each tile
                    NoMoreCollisions = true;
                    // Stop at the first solid hit; the while loop then rebuilds the box and scans
                    // again until a full pass finds nothing.
                    for (int TilesToCheckCount = 0; TilesToCheckCount < TilesToCheckIndex && NoMoreCollisions != false; TilesToCheckCount++)
                    {
                        int Col = Core.TilesToCheck[TilesToCheckCount].X;
                        int Row = Core.TilesToCheck[TilesToCheckCount].Y;

                        // Get tile solidity
                        if (TileMap.Map[Col, Row].TileID != cTileMap.BLANK_TILE)
                        {
                            // Blank tiles are skipped; otherwise solidity comes from the tileset
                            // entry.
                            eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[Col, Row].TileID].Solidity;
                            // Solid. Collide
                            if (TileSolidity == eTileSolidity.Solid)
                            {
                                // Select relevent axises
                                float CollisionPointX;
                                if (CollisionStepMovement.X > 0)
                                {
                                    // Signed push-out along X: moving right with X2 at 101 into
                                    // column 6 of 16-pixel tiles (edge 96) gives -5.
                                    CollisionPointX = -(CurrentCollisionBox.X2 - Col * TileWidth);
                                }
                                else
                                {
                                    CollisionPointX = ((Col + 1) * TileWidth) - CurrentCollisionBox.X1;
                                }
                                float CollisionPointY;
                                if (CollisionStepMovement.Y > 0)
                                {
                                    // Same along Y: negative when moving down, based on the tile's
                                    // top edge; positive when moving up, based on its bottom edge.
                                    CollisionPointY = -(CurrentCollisionBox.Y2 - Row * TileHeight);
                                }
                                else
                                {
                                    CollisionPointY = ((Row + 1) * TileHeight) - CurrentCollisionBox.Y1;
                                }

                                // The fraction of the step each overlap represents; the axis with
                                // the smaller fraction is the face most likely crossed first. An
                                // axis with no movement is never chosen.
                                float DistToHitPointX = (CollisionStepMovement.X == 0) ? float.MaxValue : Math.Abs(CollisionPointX / CollisionStepMovement.X);
                                float DistToHitPointY = (CollisionStepMovement.Y == 0) ? float.MaxValue : Math.Abs(CollisionPointY / CollisionStepMovement.Y);

                                // Prevent corner collisions
                                if (CollisionStepMovement.X != 0)
                                {
                                    // If the tile behind in the vertical direction is solid, this
                                    // tile's top or bottom face is hidden, so Y is ruled out and
                                    // the push goes along X. This avoids snagging on seams between
                                    // stacked tiles.
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        // Previously trace hit already X boundary or Y boundary
                                        if ((Row - 1) >= 0 && TileMap.Map[Col, Row - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity PreviousTileSolidity = TileSet.TileList[TileMap.Map[Col, Row - 1].TileID].Solidity;
                                            if (PreviousTileSolidity == eTileSolidity.Solid)
                                            {
                                                DistToHitPointY = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        // Previously trace hit already X boundary or Y boundary
                                        if ((Row + 1) < TileMap.Height && TileMap.Map[Col, Row + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity PreviousTileSolidity = TileSet.TileList[TileMap.Map[Col, Row + 1].TileID].Solidity;
                                            if (PreviousTileSolidity == eTileSolidity.Solid)
                                            {
                                                DistToHitPointY = float.MaxValue;
                                            }
                                        }
                                    }
                                }
                                // Same rule for X when the tile to the side is solid, which lets
                                // him slide along floors made of adjacent tiles.
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        // Previously trace hit already X boundary or Y boundary
                                        if ((Col - 1) >= 0 && TileMap.Map[Col - 1, Row].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity PreviousTileSolidity = TileSet.TileList[TileMap.Map[Col - 1, Row].TileID].Solidity;
                                            if (PreviousTileSolidity == eTileSolidity.Solid)
                                            {
                                                DistToHitPointX = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        // Previously trace hit already X boundary or Y boundary
                                        if ((Col + 1) < TileMap.Width && TileMap.Map[Col + 1, Row].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity PreviousTileSolidity = TileSet.TileList[TileMap.Map[Col + 1, Row].TileID].Solidity;
                                            if (PreviousTileSolidity == eTileSolidity.Solid)
                                            {
                                                DistToHitPointX = float.MaxValue;
                                            }
                                        }
                                    }
                                }

                                // Adjust map absolute location
                                if (DistToHitPointX < DistToHitPointY)
                                {
                                    // Push out along the chosen axis, plus
                                    // Core.CollisionResponseBias away from the tile so the box no
                                    // longer touches it.
                                    Location.X += CollisionPointX + ((CollisionStepMovement.X > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                else
                                {
                                    Location.Y += CollisionPointY + ((CollisionStepMovement.Y > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }

                                // Attempt another collision
                                NoMoreCollisions = false;
                                // Rescan from the new position after one correction.
                                break;
                            }
                            // One-way Platform, collide downwards
                            else if (TileSolidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && Row == BottomRow &&
                                (CurrentCollisionBox.Y2 - CollisionStepMovement.Y) <= (Row * TileHeight))
                            {
                                // X where the feet crossed the tile's top edge, found by stepping
                                // back along the movement slope.
                                float CrossXPosition = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * ((CurrentCollisionBox.Y2) - (Row * TileHeight));
                                if (CrossXPosition + CollisionBox.X1 < (Col + 1) * TileWidth && CrossXPosition + CollisionBox.X2 > Col * TileWidth)
                                {
                                    // Land on top of the tile, just above it by the bias; the scan
                                    // goes on without a break.
                                    Location.Y = Row * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                    NoMoreCollisions = false;
                                }
                            }
                        }
                    }

                    // Update collision box
                    CurrentCollisionBox.Set(ref CollisionBox, ref Location);
                }
            }

            // Then test against each object type the collection lists; matches arrive back through
            // Internal_Collide.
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
            this.Update();
        }

        public void Internal_LateUpdate()
        {
            
        }

        public void Internal_UpdateWithCollisions()
        {
            // Record the start position before Update moves him.
            OldLocation = Location;

            Update();

            // Ensure destination is not equal to source for collision checking
            if (Teleport == true)
            {
                // For a teleport, treat the current position as the start so there is no sweep.
                Teleport = false;
                OldLocation = Location;
            }
            // Split the move into Core.NumberOfCollisionSteps slices; with 4 steps a move of
            // (12,-6) gives (3,-1.5) per step, and no move gives zero.
            CollisionStepMovement =
                (Location != OldLocation) ?
                (Location - OldLocation) / Core.NumberOfCollisionSteps :
                Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Set the draw origin before the sprite draws.
            Display.LocalLocation = Location;
            this.Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            // Forwards engine collisions to Collide.
            this.Collide(ref GameObject, ObjectIndex);
        }
    }
}
