/*
 * A rideable creature for a tile-based platformer: it runs its own gravity, jump, run and
 * knockback physics, and copies the game's input flags only while tinyB object 0 rides it. Each
 * frame it publishes where that rider and girlA object 0 should sit, and which ride animation they
 * should use, based on its own animation frame. It also positions and arms a separate oSwordBox it
 * created during initialization. The engine calls Internal_Initialize once. Each frame it then
 * calls Internal_UpdateWithCollisions, which runs Update and splits the move into steps; the tile
 * sweep in Internal_CheckForCollisions and the Collide callbacks follow, then Draw.
 */
using Microsoft.Xna.Framework;
using System;

using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// A struct kept inside a cGameObjectCollection; other objects change it through the
    /// collection's list by index, as this code does with tinyB and girlA object 0.
    /// </summary>
    public struct oCat : IGameObject<oCat>
    {
        cSprite body;
        cSprite head;
        /// <summary>
        /// Unscaled offset of the head sprite from the body; Update multiplies it by scale and
        /// facing each frame.
        /// </summary>
        Vector2 headOffset;

        /// <summary>
        /// World position, not an offset: Update rebuilds it each frame, and the rider copies it
        /// into its rideLocation.
        /// </summary>
        public Vector2 riderOffset;
        public Vector2 girlOffset;

        int scale;

        public int hp;
        bool playerDead;
       
        public bool ride;
        public bool girlRides;

        /// <summary>
        /// While set, hits cost the rider hp instead of throwing it off, and dismounting is
        /// blocked; Initialize sets it for one level name, and GetHit clears it when the rider's hp
        /// reaches 0.
        /// </summary>
        public bool permaRide;

        /// <summary>
        /// Seconds of protection after a hit while permaRide; GetHit ignores hits while it is above
        /// 0.
        /// </summary>
        public float invincibleTime;
        bool handled;

        float time;

        int hitNum;
        int impactNum;

        public bool hit;

        float alpha;

        /// <summary>
        /// The direction and button flags drive the physics in Update. They are copied from Game1
        /// only while ridden; otherwise they keep whatever Collide or outside code last set.
        /// </summary>
        public bool up;
        public bool down;
        public bool left;
        public bool right;

        public bool attackButton;
        public bool jumpButton;

        public bool freezeControls;

        Vector2 power;
        bool hitBounce;
       
        bool canJump;
        float accel;
       
        public float runSpeed;
        float jumpSpeed;

        /// <summary>
        /// 1 or -1; hspeed &gt; 0 sets 1 and hspeed &lt; 0 sets -1, and it mirrors offsets, sprites
        /// and sword placement.
        /// </summary>
        public int facing;
        float jumpPower;
        float maxFall;
        /// <summary>
        /// Seconds left in which holding jump keeps vspeed at -jumpPower, giving variable jump
        /// height.
        /// </summary>
        float jumpTimer;
        /// <summary>
        /// Latch that blocks a new jump until the jump button has been released.
        /// </summary>
        bool jumpPressed;
        bool jump;

        bool dead;

        public float vspeed;
        public float hspeed;

        float gravity;

        /// <summary>
        /// Index into enemyImpactCollection, or -1 when there is none.
        /// </summary>
        int myImpact;

        /// <summary>
        /// Index of this object's oSwordBox in swordBoxCollection, fixed at initialization.
        /// </summary>
        int mySword;
        BoundingBox2D swordBox;

        /// <summary>
        /// Called once from Internal_Initialize, after Layer is set and before OldLocation is
        /// captured, so Location must already hold the spawn point.
        /// </summary>
        void Initialize()
        {

            if (Game1.instance.currentLevelName == "Pal_Y")
            {
                permaRide = true;
            }

            // Both sprites share the cat sheet; the last argument differs, body 0 and head 5. Head
            // animation 5 is also the idle head animation that Update selects.
            body = new cSprite();
            body.Init(Game1.instance.cat, 0, 0, 0);
            head = new cSprite();
            head.Init(Game1.instance.cat, 0, 0, 5);

            alpha = 3;

            scale = Game1.instance.scale;

            hitNum = -1;

            impactNum = -1;

            myImpact = -1;

            // All speeds are per second and scaled by the game's pixel scale; at scale 2, for
            // example, gravity is 1000 and runSpeed 220.
            accel = 60 * scale;
            power.Y = -100 * scale;
            power.X = 70 * scale;
            gravity = 500 * scale;

            maxFall = 400 * scale;
            jumpPower = 90 * scale;
            runSpeed = 110 * scale;

            // Starts facing tinyB object 0: -1 when it stands to the left of this cat, otherwise
            // 1.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < this.Location.X)
            {
                facing = -1;
            }
            else
            {
                facing = 1;
            }

            // Box spans 14*scale horizontally around Location and from 16*scale above to 1*scale
            // below it, so Location sits near the feet.
            this.CollisionBox = new BoundingBox2D(-7 * scale, -16 * scale, 7 * scale, 1 * scale);

            // The sword box is a separate game object on the same layer. Update later sets its
            // box, power, damage, target and hurtful flag through mySword.
            oSwordBox s = new oSwordBox();
            s.Location = new Vector2(this.Location.X + (16 * scale) * facing, this.Location.Y - (8 * scale) * facing);
            mySword = Core.GameObjects.AddGameObject(ref s, Layer);
            Game1.instance.swordBoxCollection.GameObjectsList[mySword].myMaster = 1;
        }

        void Update()
        {
            // Frame time in seconds; every speed change below is multiplied by it.
            time = Core.TimeElapsed;

            // Resets the per-frame guard that Collide checks first; nothing in this struct sets it
            // true.
            handled = false;

            // The timer pauses while in knockback and only counts down once hit has cleared.
            if (invincibleTime > 0 && !hit)
            {
                invincibleTime -= time;
            }

            if (ride)
            {
                // Ridden, the box top rises to -22*scale instead of -15*scale, making the
                // collision box taller.
                CollisionBox.Y1 = -14 * scale + -8 * scale;
                

                // Mirrors this cat's permaRide onto the rider every frame while ridden.
                if (permaRide)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[0].permaRide = true;
                }
                else
                {
                    Game1.instance.tinyBCollection.GameObjectsList[0].permaRide = false;
                }
            }
            else
            {
                CollisionBox.Y1 = -15 * scale;
            }

            // Latched: nothing here clears playerDead, so input copying stops for good once object
            // 0 reports dead.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }

            // Input comes from Game1 only when not frozen, ridden and the rider alive. If left and
            // right are both held, right wins, because it is evaluated second and clears left.
            if (!freezeControls && ride && !playerDead)
            {
                if (Game1.instance.up)
                {
                    up = true;
                }
                else
                {
                    up = false;
                }

                if (Game1.instance.down)
                {
                    down = true;
                }
                else
                {
                    down = false;
                }

                if (Game1.instance.left)
                {
                    left = true;
                    right = false;
                }
                else
                {
                    left = false;
                }

                if (Game1.instance.right)
                {
                    right = true;
                    left = false;
                }
                else
                {
                    right = false;
                }
                if (Game1.instance.jump)
                {
                    jumpButton = true;
                }
                else
                {
                    jumpButton = false;
                }
                if (Game1.instance.attack)
                {
                    attackButton = true;
                }
                else
                {
                    attackButton = false;
                }
            }

            // A hit while ridden stops steering. Without permaRide it also throws the rider off:
            // 70*scale*facing horizontally and -100*scale vertically, so at scale 2 and facing -1
            // that is hspeed -140, vspeed -200.
            if (hit && ride)
            {
                left = false;
                right = false;

                if (!permaRide)
                {
                    ride = false;
                    Game1.instance.tinyBCollection.GameObjectsList[0].ride = false;
                    Game1.instance.tinyBCollection.GameObjectsList[0].rideCat = false;
                    Game1.instance.tinyBCollection.GameObjectsList[0].hit = true;

                    Game1.instance.tinyBCollection.GameObjectsList[0].hitBounce = false;
                    Game1.instance.tinyBCollection.GameObjectsList[0].hspeed = power.X * facing;
                    Game1.instance.tinyBCollection.GameObjectsList[0].vspeed = power.Y;
                }
            }
            // Keeps ride in sync when the rider leaves by its own logic, unless permaRide holds
            // the pair together.
            if (!Game1.instance.tinyBCollection.GameObjectsList[0].ride && !permaRide)
            {
                ride = false;
            }

            //BOUNCE
            if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed >= 0) && vspeed >= 0)
            {
                //AUSLÖSER
                if (hit)
                {
                    // Knockback lands and ends only when |hspeed| is under 100*scale; faster, it
                    // bounces. At scale 1, GetHit's hspeed 150 bounces with vspeed -90 and hspeed
                    // 30, and the next landing ends the hit.
                    if (Math.Abs(hspeed) < 100 * scale)
                    {
                        hit = false;
                        hspeed = 0;
                    }
                    else
                    {
                        vspeed = -Math.Abs(hspeed * 0.6f);
                        hspeed = hspeed * 0.2f;
                        hitBounce = true;
                    }
                }

                // Reached in the same frame as a landing that just ended the hit, so that landing
                // also zeroes vspeed and re-enables jumping.
                if (!hit)
                {
                    vspeed = 0;
                    jump = false;
                    canJump = true;
                }


               
            }
            else
            {
                // Airborne: jumping is disabled and gravity accumulates; vspeed is clamped to
                // maxFall further down.
                canJump = false;

                vspeed += gravity * time;
            }
            // A solid row one pixel above the box stops upward motion and cancels any remaining
            // jump hold.
            if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) && vspeed < 0)
            {
                vspeed = 0;
                jumpTimer = 0;
            }
          
            
            // Releasing the button unlatches, which allows the next jump.
            if (jumpPressed && !jumpButton)
            {
                jumpPressed = false;
            }
            // Starts a jump only on a fresh press while grounded. Up must not be held, because up
            // with jump is the dismount.
            if (jumpButton && !jump && !jumpPressed && canJump && !hit && !dead && !up)
            {
                jumpPressed = true;
                jump = true;
                canJump = false;
                jumpTimer = 0.2f;
            }

            // Pressing jump while airborne latches it, so holding the button through a landing
            // does not jump again at once.
            if (jumpButton && !canJump)
            {
                jumpPressed = true;
            }

            // Holds vspeed at -jumpPower for up to 0.2 s; releasing jump zeroes the timer, so a
            // short tap gives a low jump.
            if (jumpTimer > 0 && !hit && !dead)
            {
                jumpTimer -= time;
                vspeed = -jumpPower;
                if (!jumpPressed)
                {
                    jumpTimer = 0;
                }
            }
            // Acceleration of 700 per second is not scaled, while the runSpeed cap is.
            if (right)
            {
                hspeed += 700 * time;
                if (hspeed > runSpeed)
                {
                    hspeed = runSpeed;
                }
            }
            else if (left)
            {
                hspeed -= 700 * time;
                if (hspeed < -runSpeed)
                {
                    hspeed = -runSpeed;
                }
            }
            // With no direction held, speed decays 200 per second toward zero and is clamped there
            // rather than overshooting. At 60 fps, for example, hspeed 2 minus 3.33 becomes 0, not
            // -1.33.
            if (!right && !left)
            {
                if (hspeed < 0)
                {
                    hspeed += 200 * time;
                    if (hspeed > 0)
                    {
                        hspeed = 0;
                    }
                }
                else if (hspeed > 0)
                {
                    hspeed -= 200 * time;
                    if (hspeed < 0)
                    {
                        hspeed = 0;
                    }
                }
            }
            // Checks the column one pixel beyond the leading side; only the side the cat is moving
            // toward counts.
            if ((Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0)
            || (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0))
            {
                // Hitting a wall during knockback bounces up by half the speed and back by a tenth
                // of it. Otherwise horizontal speed stops.
                if (hit)
                {
                    vspeed = -Math.Abs(hspeed * 0.5f);
                    hspeed = -hspeed * 0.1f;
                    hitBounce = true;
                }
                else
                {
                    hspeed = 0;
                }
            }

            //AUSSTEIGEN
            if (up && jumpButton && !permaRide && !Game1.instance.jumpHeld)
            {
                ride = false;
                right = false;
                left = false;
                up = false;
                jump = false;
                jumpButton = false;
                Game1.instance.tinyBCollection.GameObjectsList[0].ride = false;
            }

            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            //ANIMATIONEN
            if (hit)
            {
                // Sequence 2 plays throughout knockback, and the sequence checks below key the
                // ride poses to it.
                body.RunAnimation(2);
                

            }
            else
            {
                if (hspeed != 0)
                {
                    body.RunAnimation(1);
                    if (hspeed > 0)
                    {
                        // While the rider is attacking, facing can only change after the rider's
                        // sprite stops animating; otherwise it follows hspeed at once.
                        if (Game1.instance.tinyBCollection.GameObjectsList[0].attack ? !Game1.instance.tinyBCollection.GameObjectsList[0].sprite.IsAnimating() : facing != 1)
                        {
                            facing = 1;
                        }
                    }
                    if (hspeed < 0)
                    {
                        if (Game1.instance.tinyBCollection.GameObjectsList[0].attack ? !Game1.instance.tinyBCollection.GameObjectsList[0].sprite.IsAnimating() : facing != -1)
                        {
                            facing = -1;
                        }
                    }

                    // Sequence 3 is chosen when the held direction opposes current motion while
                    // ridden.
                    if ((hspeed < 0 && right || hspeed > 0 && left) && ride)
                    {
                        body.RunAnimation(3);
                    }

                }
                else
                {
                    body.RunAnimation(0);
                }
                // Jumping overrides the run or idle choice: 6 while rising, 7 while falling.
                if (jump)
                {
                    if (vspeed < 0)
                    {
                        body.RunAnimation(6);
                    }
                    else
                    {
                        body.RunAnimation(7);
                    }
                }
            }

            // Facing 1 is drawn flipped; the rider below gets the opposite flip and the girl the
            // same flip as the body.
            if (facing == 1)
            {
                body.HorzFlip = true;
                head.HorzFlip = true;

            }
            else
            {
                body.HorzFlip = false;
                head.HorzFlip = false;
            }
            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }
            // Moves by the final speeds. In Internal_UpdateWithCollisions this move is then undone
            // and replayed in steps by the tile sweep.
            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            // Default offsets; the animation blocks below override them, and frames without a case
            // keep these values.
            headOffset = new Vector2(16, -9);

            riderOffset = new Vector2(this.Location.X - (5) * scale * facing, this.Location.Y - (11 * scale));
            girlOffset = new Vector2(this.Location.X - (4) * scale * facing, this.Location.Y + (1 * scale));

            // Per sequence and frame, the rider and girl are raised or lowered to follow the
            // body's bob, and each is told which ride animation to play.
            if (body.AnimationSequence == 0)
            {
                Game1.instance.tinyBCollection.GameObjectsList[0].rideAnim = 27;
                Game1.instance.girlACollection.GameObjectsList[0].rideAnim = 4;

                switch (body.AnimationFrame)
                {
                    case 0:
                        riderOffset.Y = this.Location.Y - (12 * scale);
                        girlOffset.Y = this.Location.Y + (0 * scale);
                        headOffset.Y = -9;
                        break;
                    case 1:
                        riderOffset.Y = this.Location.Y - (11 * scale);
                        girlOffset.Y = this.Location.Y + 0;
                        headOffset.Y = -10;
                        break;
                    case 2:
                        riderOffset.Y = this.Location.Y - (10 * scale);
                        girlOffset.Y = this.Location.Y - 1;
                        headOffset.Y = -11;
                        break;
                    case 3:
                        riderOffset.Y = this.Location.Y - (13 * scale);
                        headOffset.Y = -10;
                        break;
                }
            }
            // Frame 4 has no case and keeps the default -11*scale rider height.
            if (body.AnimationSequence == 1)
            {
                Game1.instance.tinyBCollection.GameObjectsList[0].rideAnim = 26;
                Game1.instance.girlACollection.GameObjectsList[0].rideAnim = 5;
                switch (body.AnimationFrame)
                {
                    case 0:
                        riderOffset.Y = this.Location.Y - (12 * scale);
                        break;
                    case 1:
                        riderOffset.Y = this.Location.Y - (14 * scale);
                        break;
                    case 2:
                        riderOffset.Y = this.Location.Y - (16 * scale);
                        break;
                    case 3:
                        riderOffset.Y = this.Location.Y - (14 * scale);
                        break;
                    case 5:
                        riderOffset.Y = this.Location.Y - (10 * scale);
                        break;
                }
            }
            // During knockback the rider sits further back and higher; with permaRide the offsets
            // are -14*scale and -10*scale instead of -16*scale and -13*scale.
            if (body.AnimationSequence == 2)
            {
                riderOffset.Y = this.Location.Y - (16 * scale);

                riderOffset.X = this.Location.X - (13 * scale) * facing;
                girlOffset.X = this.Location.X - (20 * scale) * facing;

                Game1.instance.tinyBCollection.GameObjectsList[0].rideAnim = 19;
                Game1.instance.girlACollection.GameObjectsList[0].rideAnim = 6;

                if (permaRide)
                {
                    riderOffset.Y = this.Location.Y - (14 * scale);
                    riderOffset.X = this.Location.X - (10 * scale) * facing;
                }
            }
            if (body.AnimationSequence == 3)
            {
                riderOffset.Y = this.Location.Y - (11 * scale);

                riderOffset.X = this.Location.X - (6 * scale) * facing;
                headOffset.X = 14;

                Game1.instance.girlACollection.GameObjectsList[0].rideAnim = 4;
                Game1.instance.tinyBCollection.GameObjectsList[0].rideAnim = 27;
            }
            if (body.AnimationSequence == 6)
            {
                riderOffset.Y = this.Location.Y - (14 * scale);
         
                Game1.instance.tinyBCollection.GameObjectsList[0].rideAnim = 27;
                Game1.instance.girlACollection.GameObjectsList[0].rideAnim = 5;
            }
            if (body.AnimationSequence == 7)
            {
                riderOffset.Y = this.Location.Y - (15 * scale);
                Game1.instance.tinyBCollection.GameObjectsList[0].rideAnim = 28;
                Game1.instance.girlACollection.GameObjectsList[0].rideAnim = 5;
            }

            // The head's origin carries the offset, scaled and mirrored by facing, so it needs no
            // separate position.
            head.SpriteTransform.Origin.X = headOffset.X * scale * facing;
            head.SpriteTransform.Origin.Y = headOffset.Y * scale;

            // The sword is armed whenever the cat moves horizontally outside knockback and not in
            // sequence 3, or moves vertically at all, which includes a knockback bounce.
            if((hspeed != 0 && !hit && body.AnimationSequence != 3) || vspeed != 0)
            {

                head.RunAnimation(4);

                swordBox = new BoundingBox2D(-6 * scale, -14 * scale, 6 * scale, 3 * scale);

                Game1.instance.swordBoxCollection.GameObjectsList[mySword].CollisionBox = swordBox;

                Game1.instance.swordBoxCollection.GameObjectsList[mySword].power = new Vector2(100 * scale, -70 * scale);

                Game1.instance.swordBoxCollection.GameObjectsList[mySword].sDamage = 2;

                // The target sits 25 units beyond the head offset in the facing direction, at head
                // height.
                Game1.instance.swordBoxCollection.GameObjectsList[mySword].target = new Vector2(Location.X + (headOffset.X + 25) * facing, Location.Y + headOffset.Y);


                // Head animation frame 3 turns the sword harmless for that frame.
                if(head.AnimationFrame != 3)
                {
                    Game1.instance.swordBoxCollection.GameObjectsList[mySword].hurtful = true;
                }
                else
                {
                    Game1.instance.swordBoxCollection.GameObjectsList[mySword].hurtful = false;
                }

                
            }
            else
            {
                // Standing still shows head animation 5 and disarms the sword.
                head.RunAnimation(5);

                Game1.instance.swordBoxCollection.GameObjectsList[mySword].hurtful = false;

                
            }

            // Publishes the seat position each frame; the rider reads rideLocation, and
            // mountLocation is 11*scale above this cat.
            if (ride)
            {
                Game1.instance.tinyBCollection.GameObjectsList[0].sprite.HorzFlip = !body.HorzFlip;
                Game1.instance.tinyBCollection.GameObjectsList[0].rideLocation = this.riderOffset;

                Game1.instance.tinyBCollection.GameObjectsList[0].mountLocation = new Vector2(this.Location.X, this.Location.Y - 11*scale);
            }
            if (girlRides)
            {
                // Ties the girl's height to the rider's, replacing the per-frame girl values set
                // above.
                girlOffset.Y = riderOffset.Y + 12 * scale;

                Game1.instance.girlACollection.GameObjectsList[0].sprite.HorzFlip = body.HorzFlip;
                Game1.instance.girlACollection.GameObjectsList[0].rideLocation = this.girlOffset;
               
                Game1.instance.girlACollection.GameObjectsList[0].mountLocation = new Vector2(this.Location.X, this.Location.Y);
            }

            if (permaRide)
            {
                Game1.instance.tinyBCollection.GameObjectsList[0].sprite.TintColor.A = body.TintColor.A;
                if (girlRides)
                {
                    Game1.instance.girlACollection.GameObjectsList[0].sprite.TintColor.A = body.TintColor.A;
                }
            }

            // A held impact object follows this cat, and is flagged for destruction when this cat
            // is.
            if (myImpact >= 0)
            {
                if (Destroy)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true; 
                }
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
            }

            body.TintColor = new Color(1, 1, 1, alpha);
            body.Update();
            // The bounding box is set from the body and then grown to cover the head.
            body.SetBoundingBox(ref BoundingBox);
            head.TintColor = new Color(1, 1, 1, alpha);
            head.Update();
            head.ExpandBoundingBox(ref BoundingBox);
        }

        /// <summary>
        /// The power argument is not read; knockback is a fixed 150 up and 150 away from
        /// enemyLoc.X, unscaled. Nothing happens while invincibleTime is above 0.
        /// </summary>
        public void GetHit(Vector2 power, Vector2 enemyLoc)
        {
            if (invincibleTime <= 0)
            {
                hit = true;

                vspeed = -(150);
                hspeed = 150 * ((enemyLoc.X < Location.X) ? 1 : -1);

                Game1.SFX.Play(Game1.SFX.tinyHit);

                // With permaRide the rider loses 1 hp and both get 1.5 s of invincibility. At 0 hp
                // permaRide ends, so the next ridden hit in Update throws the rider off.
                if (permaRide)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[0].hp -= 1;
                    invincibleTime = 1.5f;

                    if (Game1.instance.tinyBCollection.GameObjectsList[0].hp <= 0)
                    {
                        permaRide = false;
                        Game1.SFX.Play(Game1.SFX.tinyDead);
                    }
                    else
                    {
                        Game1.SFX.Play(Game1.SFX.tinyHit);
                    }
                }
                else
                {
                    // Unlatching lets the cat jump again soon after the hit clears.
                    jumpPressed = false;
                }
            }
        }

        void Draw()
        {
            // Half-transparent while invincible and ridden; Update reads this alpha next frame to
            // tint the passengers.
            if (invincibleTime > 0 && ride)
            {
            
                body.TintColor.A = 150;
                head.TintColor.A = 150;
            }
            else
            {
                body.TintColor.A = 255;

                head.TintColor.A = 255;
            }

            body.Draw();
            // The head is hidden during knockback.
            if (!hit)
            {
                head.Draw();
            }
        }

        /// <summary>
        /// Called by the engine for each object this cat overlaps; GameObject is a copy passed by
        /// ref, so rider state is changed through tinyBCollection at ObjectIndex.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
            {
                return;
            }

            // Mounting needs object ObjectIndex to be falling onto the cat within 6*scale of its
            // X, mid-jump, not riding, not hit and alive, and the cat must be unridden and not
            // hit.
            if (GameObject.GetType() == typeof(oTinyB) && !ride && !hit && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].Location.X > (this.Location.X - 6 * scale) && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].Location.X < (this.Location.X + 6 * scale) && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].vspeed > 0
                && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].jump && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].ride && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hp > 0)
            {
                ride = true;
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].EndCombo();
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].ride = true;
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].rideCat = true;

                // The seat and mount points are published at once, so the rider is placed
                // correctly before the cat's next Update.
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].rideLocation = riderOffset;
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].mountLocation = new Vector2(this.Location.X, this.Location.Y - 11 * scale);
 
            }
            // An unridden cat touching a spike steers toward tinyB object 0's side and presses
            // jump; the jump only starts if Update finds it grounded and free to jump.
            if (!ride && !hit && GameObject.GetType() == typeof(oSpike))
            {
                if(Location.X < Game1.instance.tinyBCollection.GameObjectsList[0].Location.X)
                {
                    right = true;
                    left = false;
                }
                else
                {
                    left = true;
                    right = false;
                }

                jumpPressed = false;
                jumpButton = true;
                // No jump press while already falling.
                if (vspeed > 0)
                {
                    jumpButton = false;
                }
            }
        }

        #region IGameObject common
        /// <summary>
        /// Engine-facing state; OldLocation and CollisionStepMovement link the update pass to the
        /// stepped tile sweep.
        /// </summary>
        int PrevObjectIndex;
        cGameObjectCollection<oCat> ParentCollection;
        public cLayer Layer;
        Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;

        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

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
        /// Teleport is set so that the first Internal_UpdateWithCollisions accepts the spawn move
        /// without sweeping from the origin.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oCat> ParentCollection, cLayer Layer)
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

        #region Collision
        /// <summary>
        /// Rewinds to where the cat stood before Update; adding CollisionStepMovement
        /// NumberOfCollisionSteps times from here reproduces the full move.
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
        /// Resolves tile overlap against the already stepped Location, then checks every object
        /// type listed in ParentCollection. It is skipped when Location equals OldLocation, that
        /// is, when the cat has not moved this frame.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D TempBox = new BoundingBox2D(ref CollisionBox, ref Location);
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null)
            {
                if (Location != OldLocation)
                {
                    cTileMap TileMap = Layer.TileMap;
                    cTileSet TileSet = TileMap.TileSet;
                    int TileWidth = TileSet.TileWidth;
                    int TileHeight = TileSet.TileHeight;
                    bool NoCollision = false;
                    // Loops until a pass finds no solid tile: each pass pushes out along one axis,
                    // rebuilds TempBox and checks again.
                    while (!NoCollision)
                    {
                        // Tile range covered by the box, clamped below to the map bounds.
                        int ColumnIndex1 = (int)TempBox.X1 / TileWidth;
                        int RowIndex1 = (int)TempBox.Y1 / TileHeight;
                        int ColumnIndex2 = (int)TempBox.X2 / TileWidth;
                        int RowIndex2 = (int)TempBox.Y2 / TileHeight;

                        #region split distractingly
                        if (ColumnIndex1 < 0)
                        {
                            ColumnIndex1 = 0;
                        }
                        if (RowIndex1 < 0)
                        {
                            RowIndex1 = 0;
                        }
                        if (ColumnIndex2 >= TileMap.Width)
                        {
                            ColumnIndex2 = TileMap.Width - 1;
                        }
                        if (RowIndex2 >= TileMap.Height)
                        {
                            RowIndex2 = TileMap.Height - 1;
                        }
                        #endregion

                        // Only the leading column and row are checked. The count is an upper
                        // bound, and the shared buffer grows to fit it.
                        int NumberOfTilesToCheck = (RowIndex2 - RowIndex1 + 1) + (ColumnIndex2 - ColumnIndex1 + 1);
                        if (Core.TilesToCheck.Length < NumberOfTilesToCheck)
                        {
                            Core.TilesToCheck = new Point[NumberOfTilesToCheck];
                        }
                        int TileIndex = 0;
                        if (CollisionStepMovement.X > 0) //If moving to the right, there is an about to be collided column on our right.
                        {
                            for (int y = RowIndex1; y <= RowIndex2; y++)
                            {
                                Core.TilesToCheck[TileIndex++] = new Point(ColumnIndex2, y);
                            }
                        }
                        else if (CollisionStepMovement.X < 0) //If moving to the left, the left is about to be collided. Vice versa.
                        {
                            for (int y = RowIndex1; y <= RowIndex2; y++)
                            {
                                Core.TilesToCheck[TileIndex++] = new Point(ColumnIndex1, y);
                            }
                        }

                        if (CollisionStepMovement.Y > 0)
                        {
                            // When also moving horizontally, the row skips the corner tile the
                            // column loop already added. For example, moving right and down over
                            // columns 2..4 and rows 5..6 gives (4,5), (4,6), (2,6), (3,6).
                            for (int x = CollisionStepMovement.X >= 0 ? ColumnIndex1 : ColumnIndex1 + 1; x <= (CollisionStepMovement.X <= 0 ? ColumnIndex2 : ColumnIndex2 - 1); x++)
                            {
                                Core.TilesToCheck[TileIndex++] = new Point(x, RowIndex2);
                            }
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int x = CollisionStepMovement.X >= 0 ? ColumnIndex1 : ColumnIndex1 + 1; x <= (CollisionStepMovement.X <= 0 ? ColumnIndex2 : ColumnIndex2 - 1); x++)
                            {
                                Core.TilesToCheck[TileIndex++] = new Point(x, RowIndex1);
                            }
                        }

                        NoCollision = true;
                        for (int i = 0; i < TileIndex && NoCollision != false; i++)
                        {
                            int x = Core.TilesToCheck[i].X, y = Core.TilesToCheck[i].Y;
                            // ushort.MaxValue marks an empty cell.
                            if (TileMap.Map[x, y].TileID != ushort.MaxValue)
                            {
                                eTileSolidity TileType = TileSet.TileList[TileMap.Map[x, y].TileID].Solidity;
                                if (TileType == eTileSolidity.Solid)
                                {
                                    float XOverlap, YOverlap;
                                    // Overlap is the signed distance that would push the box out
                                    // of this tile. Moving right with TileWidth 16, x=4 and X2=66
                                    // gives XOverlap -2.
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        XOverlap = -(TempBox.X2 - x * TileWidth);
                                    }
                                    else
                                    {
                                        XOverlap = ((x + 1) * TileWidth) - TempBox.X1;
                                    }
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        YOverlap = -(TempBox.Y2 - y * TileHeight);
                                    }
                                    else
                                    {
                                        YOverlap = ((y + 1) * TileHeight) - TempBox.Y1;
                                    }
                                    // Time is overlap divided by per-step movement; the axis that
                                    // entered the tile more recently has the smaller time and is
                                    // the one resolved.
                                    float XCollisionTime = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(XOverlap / CollisionStepMovement.X);
                                    float YCollisionTime = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(YOverlap / CollisionStepMovement.Y);

                                    // A solid neighbor on the side the box would exit through
                                    // makes that axis impossible to resolve, so its time is forced
                                    // to the maximum.
                                    if (CollisionStepMovement.X != 0)
                                    {
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            if (y - 1 >= 0)
                                            {
                                                if (TileMap.Map[x, y - 1].TileID != ushort.MaxValue)
                                                {
                                                    eTileSolidity AboveTileType = TileSet.TileList[TileMap.Map[x, y - 1].TileID].Solidity;
                                                    if (AboveTileType == eTileSolidity.Solid)
                                                    {
                                                        YCollisionTime = float.MaxValue; //We are moving down and there is a tile above this one. There is no way for us to be moved outside of this tile.
                                                    }
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.Y < 0)
                                        {
                                            if (y + 1 < TileMap.Height)
                                            {
                                                if (TileMap.Map[x, y + 1].TileID != ushort.MaxValue)
                                                {
                                                    eTileSolidity BelowTileType = TileSet.TileList[TileMap.Map[x, y + 1].TileID].Solidity;
                                                    if (BelowTileType == eTileSolidity.Solid)
                                                    {
                                                        YCollisionTime = float.MaxValue;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (CollisionStepMovement.Y != 0)
                                    {
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            if (x - 1 >= 0)
                                            {
                                                if (TileMap.Map[x - 1, y].TileID != ushort.MaxValue)
                                                {
                                                    eTileSolidity LeftTileType = TileSet.TileList[TileMap.Map[x - 1, y].TileID].Solidity;
                                                    if (LeftTileType == eTileSolidity.Solid)
                                                    {
                                                        XCollisionTime = float.MaxValue; //We are moving to the right and there is a tile to our left. There is no way for us to get shifted out this tile to the left.
                                                    }
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.X < 0)
                                        {
                                            if (x + 1 < TileMap.Width)
                                            {
                                                if (TileMap.Map[x + 1, y].TileID != ushort.MaxValue)
                                                {
                                                    eTileSolidity RightTileType = TileSet.TileList[TileMap.Map[x + 1, y].TileID].Solidity;
                                                    if (RightTileType == eTileSolidity.Solid)
                                                    {
                                                        XCollisionTime = float.MaxValue;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Pushes out on the cheaper axis, plus a small bias away from
                                    // the tile so the box does not touch it.
                                    if (XCollisionTime < YCollisionTime)
                                    {
                                        Location.X += XOverlap + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    }
                                    else
                                    {
                                        Location.Y += YOverlap + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    }
                                    NoCollision = false;
                                    break; //We stop here, we will recheck all tiles for collision again next step.
                                }
                                else if (TileType == eTileSolidity.OneWayTop)
                                {
                                    // A one-way tile only catches a downward move whose box bottom
                                    // was at or above the tile's top before this step, and only in
                                    // the bottom row.
                                    if (CollisionStepMovement.Y > 0) //If low intersection, make sure both the top and bottom of the tile weren't breached.
                                    {
                                        if (y == RowIndex2)
                                        {
                                            if (!(TempBox.Y2 - CollisionStepMovement.Y > y * TileHeight))
                                            {
                                                // Back-projects the X position at the moment the
                                                // bottom edge crossed the tile top, then checks that
                                                // the box overlapped the tile horizontally at that
                                                // point.
                                                float CollisionCenter = Location.X - ((CollisionStepMovement.X / CollisionStepMovement.Y) * (TempBox.Y2 - y * TileHeight));
                                                if (CollisionCenter + CollisionBox.X1 < (x + 1) * TileWidth && CollisionCenter + CollisionBox.X2 > x * TileWidth)
                                                {
                                                    // Lands exactly on the tile top minus the bias;
                                                    // NoCollision false ends this pass and causes a
                                                    // recheck.
                                                    Location.Y = y * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                                    NoCollision = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        TempBox.Set(ref CollisionBox, ref Location);
                    }
                }
            }
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer<oCat>(ref this, ObjectIndex, LayerIndex);
                }
            }
        }
        #endregion

        public void Internal_Update()
        {
            Update();
        }

        public void Internal_LateUpdate()
        {

        }

        /// <summary>
        /// Runs Update, then splits the frame's move into CollisionStepMovement, with Location
        /// still at the end point. After a teleport the move is accepted as is and no steps are
        /// produced.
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
            CollisionStepMovement = (Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Sets the drawing offset to this object's Location before the sprites draw.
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
