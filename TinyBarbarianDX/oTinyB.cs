/*
 * Drives the player character of a tile platformer through one frame at a time. Input flags are
 * mirrored from Game1.instance, and a large set of state booleans is stepped (jump, attack combo,
 * elbow drop, ledge and corner grabs, horizontal and vertical chains, vine swinging, riding, hit
 * recoil, death) before hspeed and vspeed are integrated into Location. The object manager calls
 * the Internal_ methods: Internal_Initialize once, then per frame Internal_UpdateWithCollisions,
 * the collision pass in Internal_CheckForCollisions, LateUpdate and Draw. Collide raises contact
 * flags and indices (onChainV, canGrabPlat, platNum, forceLoc) that the following Update reads
 * and, after moving, resets. Shared state lives in Game1.instance collections reached through
 * stored indices: mySword for the spawned sword hitbox, plus myChain, myHChain, myVine and
 * platNum.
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
    /// A value type, so every mutation in these methods goes through this and lands in the slot the
    /// collection holds. Locals read from other collections, such as an oPlatform, are copies and
    /// are only read here.
    /// </summary>
    public struct oTinyB : IGameObject<oTinyB>
    {
        #region Declarations

        /// <summary>
        /// Main character sprite; its AnimationSequence and AnimationFrame are read all over Update
        /// as state, so the sequence numbers passed to RunAnimation double as state markers.
        /// </summary>
        public cSprite sprite;
        cSprite health, healthBox;
        /// <summary>
        /// Per-frame input snapshot, copied from Game1.instance in Update unless freezeControls is
        /// set. While frozen, they keep whatever values were last written, by Update or by outside
        /// code through these public fields.
        /// </summary>
        public bool up, down, left, right, attackButton, jumpButton;
        //bool used to check if controls should be frozen
        public bool freezeControls;
        /// <summary>
        /// Elapsed frame time copied from Core.TimeElapsed; every speed below is multiplied by it,
        /// so speeds are world units per unit of this time.
        /// </summary>
        float time;
        /// <summary>
        /// World-unit multiplier applied to every art-pixel distance and speed; with 3, an
        /// 8-pixel-wide box is 24 units wide.
        /// </summary>
        int scale;
        /// <summary>
        /// Set when a swing chain is processed in Collide; while true, Collide ignores every
        /// further object until the next Update clears it.
        /// </summary>
        bool handled;
        public int score;
        public int hpMax;
        public int hp;
        public bool dead;
        public bool onScreen;
        public bool jump;
        bool cornerJump;
        public bool bounceJump;
        /// <summary>
        /// Latch for the jump button: a frame counts as a fresh press only when jumpButton is true
        /// and this is false, so holding jump never retriggers a jump, ledge grab or drop-through.
        /// </summary>
        bool jumpPressed;
        bool attackPressed;
        bool canJump;
        bool elboDrop;
        public bool attack;
        bool dropJump;
        public bool hit;
        public bool invincible;
        /// <summary>
        /// Counts down only while hit is false and is set to 1.5 by GetHit; once it reaches zero,
        /// Update clears invincible.
        /// </summary>
        public float invincibleTime;
        public bool hitBounce;
        float hitTime;
        /// <summary>
        /// Grows while standing still with controls live; at 8 or more the idle animation switches
        /// to sequence 37.
        /// </summary>
        public float idleTime;
        public bool atWall;
        public bool ride;
        public bool permaRide;
        /// <summary>
        /// Used by LateUpdate, which offsets the sprite origin by rideLocation minus Location so
        /// the sprite draws relative to the mount.
        /// </summary>
        public Vector2 rideLocation;
        public bool rideCat;
        public bool rideBee;
        public int rideAnim;
        /// <summary>
        /// While ride is true, LateUpdate snaps Location to this every frame, so the mount's code
        /// sets where she sits.
        /// </summary>
        public Vector2 mountLocation;
        public bool gotOnPlat;
        public float platOffsetX;
        /// <summary>
        /// Index into Game1.instance.platCollection of the platform she stands on, or -1; a value
        /// other than -1 counts as floored in Update.
        /// </summary>
        public int platNum;
        public bool canGrabPlat;
        /// <summary>
        /// Last speed of a grabbable platform in reach; a negative Y becomes cornerJumpMod after a
        /// platform ledge grab, and it is zeroed on any frame without a grabbable platform.
        /// </summary>
        Vector2 myPlatSpeed;
        float platHeight;
        Vector2 myGrabSpeed;
        /// <summary>
        /// Index into chainVCollection while climbV is true; reset to -1 on any frame that ends
        /// without climbV.
        /// </summary>
        int myChain;
        /// <summary>
        /// Index into chainHCollection of the horizontal chain grabbed; kept only while it is a bee
        /// chain, otherwise Update resets it to -1.
        /// </summary>
        public int myHChain;
        /// <summary>
        /// Vertical distance from the chain's Location to hers; climbing changes this offset
        /// instead of Location, so a moving chain carries her along.
        /// </summary>
        float vChainOffset;
        bool cantClimbUp;
        bool cantClimb;
        bool startAttack;
        bool comboAttack;
        /// <summary>
        /// Sword hitbox relative to the sword object's target point, copied to the sword object
        /// while the sword is active.
        /// </summary>
        BoundingBox2D swordBox;
        /// <summary>
        /// Horizontal distance from her Location to the sword target, mirrored by HorzFlip in the
        /// position step.
        /// </summary>
        float swordX;
        /// <summary>
        /// Knockback vector handed to the sword object as its power.
        /// </summary>
        Vector2 sPow;
        int sDamage;
        /// <summary>
        /// Together with sheathFrame, bounds the animation frames [swordFrame, sheathFrame) during
        /// which the sword is hurtful.
        /// </summary>
        int swordFrame;
        int sheathFrame;
        /// <summary>
        /// Number of moves performed in the current combo; it selects the next ground or air move
        /// and returns to 0 when the combo ends.
        /// </summary>
        public int swings;
        /// <summary>
        /// Moves requested but not yet started; each press adds one, each started move removes one,
        /// and sequence 23 forces it to -1.
        /// </summary>
        public int attackQueue;
        /// <summary>
        /// Attack presses in this combo, capped at 3 by the press check.
        /// </summary>
        int attackPresses;
        /// <summary>
        /// Index of this character's oSwordBox inside Game1.instance.swordBoxCollection, set in
        /// Initialize.
        /// </summary>
        int mySword;
        public bool climbH;
        bool onChainH;
        public bool climbV;
        bool onChainV;
        float runSpeed;
        float accelSpeed;
        float jumpPower;
        float maxFall;
        float climbHSpeed;
        float climbUpSpeed;
        float climbDownSpeed;
        float climbAttackSpeed;
        /// <summary>
        /// Coyote time: it is refilled to 0.075 while floored and counted down in the air, and jump
        /// and canJump flip only once it runs out, so a jump pressed just after walking off a ledge
        /// still works.
        /// </summary>
        float rescueJumpTime;
        bool ukemi;
        float maxSpeed;
        /// <summary>
        /// pushback and wind are one-frame displacement rates: the position step adds them scaled
        /// by time and then zeroes them, so a source must set them again each frame.
        /// </summary>
        public float hspeed, vspeed, pushback, wind;
        /// <summary>
        /// A component of -1 or below means unset; Collide writes it during collisions and the next
        /// Update applies and clears it, so the move lands one frame late.
        /// </summary>
        public Vector2 forceLoc;
        float gravity;
        /// <summary>
        /// While above zero, vspeed is held at -jumpPower; releasing jump zeroes it, which gives
        /// variable jump height.
        /// </summary>
        public float jumpTimer;
        float myJumpPower;
        /// <summary>
        /// Extra jump power for the bounce after grabbing a rising platform, taken from the
        /// platform's upward speed.
        /// </summary>
        float cornerJumpMod;
        /// <summary>
        /// Blocks vertical chain contact in Collide after jumping off a chain or vine, so she does
        /// not regrab it at once.
        /// </summary>
        float chainVJumpTimer;
        float testCounter;
        bool inPlat;
        int myVine;
        float myVineRadius;
        bool swing;
        /// <summary>
        /// Velocity-like value measured while on a vine; after letting go, X is added to wind each
        /// frame until landing clears it, which carries the swing momentum.
        /// </summary>
        Vector2 swingInertia;

        #endregion






        #region Always required stuff

        // type-specific this.ParentCollection
        cGameObjectCollection<oTinyB> ParentCollection;

        // layer-related items
        public cLayer Layer;
        /// <summary>
        /// Slot bookkeeping returned and stored by the Internal_ handlers for the manager.
        /// </summary>
        int PrevObjectIndex;

        // location and collision items
        Vector2 OldLocation;
        /// <summary>
        /// One slice of this frame's movement, (Location - OldLocation) divided by
        /// Core.NumberOfCollisionSteps, used to replay the move in steps.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// When set, Internal_UpdateWithCollisions resyncs OldLocation to Location, so the whole
        /// move is treated as a jump with no collision sweep; it clears after one frame.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        #endregion





        #region Initialize

        /// <summary>
        /// Sets tuning values scaled by scale, loads sprites, and spawns the sword hitbox object
        /// this character steers for its whole life. Internal_Initialize calls it with Layer
        /// already set and Location as assigned before the add.
        /// </summary>
        void Initialize()
        {
            this.sprite = new cSprite();
            scale = 3;
            hpMax = 6;
            // A nonzero hp set before the object was added is kept; only zero becomes full health.
            if (hp == 0)
                hp = 6;
            // Worked values with scale 3: run 240, acceleration 3600, jump 330, gravity 1500 and
            // fall cap 900 units per time unit.
            runSpeed = 80 * scale;
            accelSpeed = 1200 * scale;
            myJumpPower = 110 * scale;
            gravity = 500 * scale;
            maxFall = 300 * scale;
            climbHSpeed = 50 * scale;
            climbUpSpeed = 60 * scale;
            climbDownSpeed = 100 * scale;
            climbAttackSpeed = 30 * scale;
            maxSpeed = runSpeed;
            forceLoc = new Vector2(-1, -1);
            platNum = -1;
            this.sprite.Init(Game1.instance.tinyB, 0, 0, 0);
            health.Init(Game1.instance.objects16x16, 0, 0, 4);
            healthBox.Init(Game1.instance.objects16x16, 0, 0, 3);
            // Box is 8 by 15 art pixels above the feet: X from -12 to 12 and Y from -45 to 0, so
            // Location is the bottom centre.
            this.CollisionBox = new BoundingBox2D(-4 * scale, -15 * scale, 4 * scale, 0);
            // Create sword box
            oSwordBox swordbox = new oSwordBox();
            // The sword object starts 36 units ahead and 24 up; each Update later moves its target
            // to follow her.
            swordbox.Location = new Vector2(this.Location.X + (12 * scale), this.Location.Y - (8 * scale));
            swordbox.canBreak = true;
            // The index returned here is the only link to the sword; every later write goes
            // through GameObjectsList[mySword].
            mySword = Core.GameObjects.AddGameObject(ref swordbox, this.Layer);
            Game1.instance.swordBoxCollection.GameObjectsList[mySword].myMaster = 0;
            // Starts and at once stops the looping spin sound, which leaves swordSpinSFX assigned
            // before Update's per-frame StopLoopingSound call.
            Game1.instance.swordSpinSFX = Game1.SFX.PlayLooping(Game1.SFX.spinningSlash, XNAToMonoGameSupport.MasterVolume.MasterSoundEffectVolume);
            Game1.instance.swordSpinSFX.Stop(true);

        }

        #endregion

        #region Update

        /// <summary>
        /// One frame in fixed order: read input and external overrides, resolve floor, ceiling and
        /// airborne state, then attacks, drop-through, jumps, ledge grabs, elbow drop, chains and
        /// vines, walls, animation choice and integration. Later steps read flags set by earlier
        /// ones, so moving a block changes behaviour.
        /// </summary>
        void Update()
        {
            this.time = Core.TimeElapsed;
            this.handled = false;
            KeyboardState kstate = Keyboard.GetState();

            // Debug key, active only when Game1.instance.release is false: spawns an oBuggy at her
            // position and freezes controls.
            if (kstate.IsKeyDown(Keys.L) && !Game1.instance.release) //Debugger button to spawn Buggy
            {
                oBuggy o = new oBuggy();
                o.Location = this.Location;
                Core.GameObjects.AddGameObject(ref o, Layer);

                //Setting controls to frozen so TinyB can have her controls taken when riding Buggy
                freezeControls = true;

            }

        

            // hitTime measures how long the current hit has lasted, for the 0.35 recovery jump;
            // being hit also throws her off a mount unless permaRide is set.
            if (hit && !permaRide)
            {
                hitTime += time;
                ride = false;
            }
            else
                hitTime = 0f;

            // Applies positions queued by Collide last frame, such as a vine catch, then marks
            // both components unset again.
            if (forceLoc.X >= 0)
                this.Location.X = forceLoc.X;
            if (forceLoc.Y >= 0)
                this.Location.Y = forceLoc.Y;
            forceLoc = new Vector2(-1, -1);
            // Keeps pushing her horizontally with the last swing velocity while airborne; wind is
            // zeroed after use, so this re-adds it each frame until landing clears swingInertia.
            if (swingInertia.X != 0)
                wind += swingInertia.X;
            if (!canGrabPlat)
                myGrabSpeed = new Vector2(0, 0);
            // A bounce after a ledge grab uses the base jump plus any platform lift; for example a
            // platform rising at 60 gives 330 + 60 = 390.
            if (bounceJump)
                jumpPower = myJumpPower + cornerJumpMod;

            //if the player is... playing, update input, run the game
            if (!freezeControls)
            {
                // movement checks
                if (Game1.instance.up)
                    up = true;
                else
                    up = false;
                if (Game1.instance.down)
                    down = true;
                else
                    down = false;
                if (Game1.instance.left)
                    left = true;
                else
                    left = false;
                if (Game1.instance.right)
                    right = true;
                else
                    right = false;

                if (Game1.instance.jump)
                    jumpButton = true;
                else
                    jumpButton = false;
                if (Game1.instance.attack)
                    attackButton = true;
                else
                    attackButton = false;
            }

            // onScreen uses a 50-unit margin beyond the visible area.
            if (Helper.IsOffScreen(Layer, ref this.Location, ref this.BoundingBox, 50))
                this.onScreen = false;
            else
                this.onScreen = true;

            #region player invincibility, death, immunities

            //invinciblity time
            if (this.invincibleTime > 0)
            {
                // The invincibility countdown is paused during hit recoil, so the 1.5 from GetHit
                // starts counting only after the knockback ends.
                if (!hit)
                    this.invincibleTime -= time;
            }
            else
                invincible = false;

            //if you have no hp
            if (hp <= 0)
            {
                // Death is a flag; the death animation starts later in the animation block, once
                // hit recoil has ended.
                this.dead = true;
                invincible = false;
                cornerJump = false;
                if (Game1.instance.treeOfWoe || Game1.instance.xanadu)
                    Game1.Songs.Stop(2);
            }

            #endregion

            // chainV jump timer
            if (chainVJumpTimer > 0)
                chainVJumpTimer -= time;

            #region set vspeed

            //floored!
            if ((Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed >= 0) && vspeed >= 0 && !ride) || platNum != -1)
            {

                // Refills the ledge leeway except during sequence 17, the forward slash, which
                // gets none, so sliding off an edge mid-slash drops at once.
                if (sprite.AnimationSequence != 17)
                    rescueJumpTime = 0.075f;
                else
                    rescueJumpTime = 0;

                //elbodropping
                if (elboDrop && sprite.AnimationSequence == 8)
                {
                    Game1.SFX.Play(Game1.SFX.tinyImpact);
                    this.sprite.RunAnimation(9);
                }
                //land sound effect
                //jumping but no elbodrop
                else if (jump && Game1.instance.fullScreenAlpha == 0)
                {
                    Game1.SFX.PlayVolume(Game1.SFX.tinyLand, 0.65f);
                }


                //climb stop and grab if ontop
                if (climbV || swing)
                {
                    if (!up)
                    {
                        climbV = false;
                        swing = false;
                        sprite.StopAnimation();
                    }
                }
                //land with attack end of chain10
                if (jump && attack)
                {
                    sprite.StopAnimation();
                }

                //bounce back if hit
                if (hit)
                {
                    if (Math.Abs(hspeed) < 100 * scale)
                        hit = false;
                    else
                    {
                        vspeed = -(Math.Abs(hspeed * 0.6f));
                        hspeed *= 0.2f;
                        hitBounce = true;
                    }
                }

                //stop all vertical movement
                if (!hit || platNum != -1)
                {
                    vspeed = 0;
                    jump = false;
                    bounceJump = false;
                    canJump = true;
                    ukemi = false;
                }
                swingInertia = new Vector2(0);
            }
            else if (!climbH && !climbV && !swing) //not touching the ground
            {
                // ledge jump leway
                rescueJumpTime -= time;
                if (rescueJumpTime <= 0)
                {
                    jump = true;
                    canJump = false;
                }

                //gravity
                vspeed += gravity * time;
            }

            //tile's a head and you hit it
            if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) && vspeed < 0)
            {
                vspeed = 0;
                jumpTimer = 0;
                jumpPower = myJumpPower;
                ukemi = false;
            }

            #endregion

            #region button holding clears

            //when the jump key is held
            this.jumpPressed = Game1.instance.jumpHeld ? true : false;

            //when the attack key is held
            this.attackPressed = Game1.instance.attackHeld ? true : false;

            //Hit jump
            if (hit && hitTime > 0.35f && jumpButton && !jumpPressed && hp > 0)
            {
                jumpPressed = true;
                jumpPower = myJumpPower;
                hit = false;
                ukemi = true;
                sprite.RunAnimation(38);
                vspeed = -100 * scale;
            }

            if (ukemi && !sprite.IsAnimating())
                ukemi = false;
            #endregion



            #region button pressing passes and combo attacks
            //button presses that aren't holds

            bool bite = false;

            #region attacks

            // Sequence 23, the ledge attack, drains the queue so no combo move follows it.
            if (sprite.AnimationSequence == 23)
                attackQueue = -1;

            // A fresh attack press queues one move, at most three per combo. Down plus attack in
            // the air is left to the elbow drop unless riding.
            if (!attackPressed && this.attackButton)
            {
                if (!down || !jump || ride)
                {
                    if (!elboDrop && !hit && !cornerJump && !dead && attackPresses < 3)
                    {

                        
                        idleTime = 0;
                        attackPressed = true;
                        attack = true;
                        attackPresses++;
                        attackQueue++;
                        if (attackPresses == 1)
                            startAttack = true;
                    
                    
                    }
                }
            }
            //combo attack and end attack
            if (attack)
            {
                ukemi = false;
                if (!sprite.IsAnimating() && attackQueue <= 0 || (jump && sprite.AnimationSequence == 23)) //ends combo
                {
                    attack = false;
                    bite = true;
                    swings = 0;
                    attackQueue = 0;
                    attackPresses = 0;
                    maxSpeed = runSpeed;
                }
                else if (!this.sprite.IsAnimating())
                    comboAttack = true;
            }
            // Starts the next move. Priority is mount attack, air attack, climbing attack, up
            // attack, then ground combo. Each branch sets the animation, sword window, hitbox,
            // knockback and damage, and possibly a speed cap.
            if (attackQueue > 0)
            {
                if (startAttack || comboAttack)
                {
                    startAttack = false;
                    comboAttack = false;
                    if (ride)
                    {
                        // On a mount, pressing toward the facing side, or up or down, gives
                        // sequence 30 with the sword 51 units behind the mirrored side; otherwise
                        // sequence 29 with the sword 54 units ahead.
                        if (sprite.HorzFlip && right || (!sprite.HorzFlip && left) || up || down)
                        {
                            //cat1
                            Game1.SFX.Play(Game1.SFX.tinySword1);
                            sprite.RunAnimation(30);

                            swordFrame = 1;
                            sheathFrame = 3;
                            swordX = -17 * scale;
                            swordBox = new BoundingBox2D(-8 * scale, -15 * scale, 8 * scale, 14 * scale);
                            sPow = new Vector2(60 * scale, -50 * scale);
                            sDamage = 2;

                        }
                        else
                        {
                            //cat2
                            Game1.SFX.Play(Game1.SFX.tinySword1);
                            sprite.RunAnimation(29);

                            swordFrame = 1;
                            sheathFrame = 3;
                            swordX = 18 * scale;
                            swordBox = new BoundingBox2D(-10 * scale, -9 * scale, 10 * scale, 12 * scale);
                            sPow = new Vector2(60 * scale, -50 * scale);
                            sDamage = 2;
                        }
                    }
                    else if (jump)
                    {
                        // The third airborne move (swings already 2) is the spinning attack,
                        // sequence 36, with a 96-by-93 box and the looping spin sound; earlier air
                        // moves are plain jump attacks.
                        if (swings == 2)
                        {
                            //jump end
                            Game1.instance.swordSpinSFX = Game1.SFX.PlayLooping(Game1.SFX.spinningSlash, XNAToMonoGameSupport.MasterVolume.MasterSoundEffectVolume);
                            sprite.RunAnimation(36);

                            swordFrame = 1;
                            sheathFrame = 13;
                            swordX = 2 * scale;
                            swordBox = new BoundingBox2D(-16 * scale, -16 * scale, 16 * scale, 15 * scale);
                            sPow = new Vector2(100 * scale, -70 * scale);
                            sDamage = 2;

                            maxSpeed = runSpeed;
                        }
                        else
                        {
                            //jump attack
                            Game1.SFX.Play(Game1.SFX.tinySword1);
                            sprite.RunAnimation(18);

                            swordFrame = 1;
                            sheathFrame = 3;
                            swordX = 10 * scale;
                            swordBox = new BoundingBox2D(-10 * scale, -12 * scale, 10 * scale, 8 * scale);
                            sPow = new Vector2(60 * scale, -50 * scale);
                            sDamage = 2;

                        }
                    }
                    else if (climbV || climbH || swing)
                    {
                        //ledge attack
                        Game1.SFX.Play(Game1.SFX.tinySword1);
                        sprite.RunAnimation(23);

                        swordFrame = 1;
                        sheathFrame = 3;
                        swordX = 16 * scale;
                        swordBox = new BoundingBox2D(-12 * scale, -10 * scale, 12 * scale, 6 * scale);
                        sPow = new Vector2(60 * scale, -30 * scale);
                        sDamage = 2;
                        // Climbing or swinging attacks are single moves: the queue is emptied so
                        // no follow-up starts.
                        attackQueue = 0;

                    }
                    else if (up)
                    {
                        //up challenge
                        Game1.SFX.Play(Game1.SFX.tinySword1);
                        sprite.RunAnimation(22);

                        swordFrame = 1;
                        sheathFrame = 3;
                        swordX = 0;
                        swordBox = new BoundingBox2D(-16 * scale, -23 * scale, 16 * scale, -2 * scale);
                        sPow = new Vector2(50 * scale, -180 * scale);
                        attackQueue = 0;
                        sDamage = 1;
                        // The up attack stops her in place by setting the speed cap to 0, and it
                        // too drains the queue.
                        maxSpeed = 0;

                    }
                    else
                    {
                        // Ground combo by move count: first sequence 14, second 15, third either
                        // the forward slash (sequence 17, damage 3, heavy knockback) when a
                        // direction is held without down, or the down slice (sequence 16).
                        switch (swings)
                        {
                            case 0:
                                //up normal to end of up block
                                Game1.SFX.Play(Game1.SFX.tinySword1);
                                sprite.RunAnimation(14);

                                swordX = 13 * scale;
                                swordBox = new BoundingBox2D(-13 * scale, -8 * scale, 13 * scale, 7 * scale);
                                sPow = new Vector2(40 * scale, -40 * scale);
                                sDamage = 1;

                                swordFrame = 1;
                                sheathFrame = 3;
                                maxSpeed = runSpeed / 2;
                                break;
                            case 1:
                                //normal swing to continue combo
                                Game1.SFX.Play(Game1.SFX.tinySword2);
                                sprite.RunAnimation(15);

                                swordX = 13 * scale;
                                swordBox = new BoundingBox2D(-13 * scale, -10 * scale, 13 * scale, 4 * scale);
                                sPow = new Vector2(60 * scale, -40 * scale);
                                sDamage = 1;

                                swordFrame = 1;
                                sheathFrame = 3;
                                maxSpeed = runSpeed / 2;
                                break;
                            case 2:
                                if ((this.right || this.left) && !this.down)
                                {
                                    //forward slash
                                    Game1.SFX.Play(Game1.SFX.forwardSlash);
                                    sprite.RunAnimation(17);

                                    swordX = 24 * scale;
                                    swordBox = new BoundingBox2D(-17 * scale, -6 * scale, 17 * scale, 4 * scale);
                                    sPow = new Vector2(200 * scale, -100 * scale);
                                    sDamage = 3;

                                    swordFrame = 1;
                                    sheathFrame = 4;
                                    maxSpeed = runSpeed / 4;
                                }
                                else
                                {
                                    //down slice
                                    Game1.SFX.Play(Game1.SFX.tinySword3);
                                    sprite.RunAnimation(16);

                                    swordX = 22 * scale;
                                    swordBox = new BoundingBox2D(-17 * scale, -10 * scale, 17 * scale, 6 * scale);
                                    sPow = new Vector2(100 * scale, 350 * scale);
                                    sDamage = 3;

                                    swordFrame = 1;
                                    sheathFrame = 3;
                                    maxSpeed = runSpeed / 2;
                                }
                                break;

                        }

                    }
                    // Counts the move and consumes one queued press, so three quick presses chain
                    // 14, 15 and then 17 or 16.
                    swings++;
                    attackQueue--;

                }
            }

            //Sword Stopping code
            if (sprite.AnimationSequence != 36)
                   Game1.SFX.StopLoopingSound(ref Game1.instance.swordSpinSFX);
            // Arms the sword object only inside its frame window: with swordFrame 1 and
            // sheathFrame 3, frames 1 and 2 hit, and frame 0 and frames 3 and later do not.
            if (attack && sprite.AnimationFrame >= swordFrame && sprite.AnimationFrame < sheathFrame)
            {
                Game1.instance.swordBoxCollection.GameObjectsList[mySword].hurtful = true;
                Game1.instance.swordBoxCollection.GameObjectsList[mySword].CollisionBox = this.swordBox;
                Game1.instance.swordBoxCollection.GameObjectsList[mySword].power = sPow;
                Game1.instance.swordBoxCollection.GameObjectsList[mySword].sDamage = sDamage;
            }

            else if (!elboDrop)
                Game1.instance.swordBoxCollection.GameObjectsList[mySword].hurtful = false;

            //forward slash pushback
            if (sprite.AnimationSequence == 17 && sprite.IsAnimating())
            {
                if (sprite.AnimationFrame >= 1)
                {
                    maxSpeed = runSpeed * 2;
                    pushback *= 2.5f;
                }
                if (sprite.AnimationFrame >= 4)
                    maxSpeed = runSpeed;
            }
            // jump end
            if (sprite.AnimationSequence == 36 && sprite.IsAnimating())
            {
                // During the spin, frames 4 and 8 switch the sword off and every other frame
                // switches it on, overriding the window check above.
                if (sprite.AnimationFrame == 4 || sprite.AnimationFrame == 8)
                    Game1.instance.swordBoxCollection.GameObjectsList[mySword].hurtful = false;
                else
                    Game1.instance.swordBoxCollection.GameObjectsList[mySword].hurtful = true;
            }

            #endregion

            //drop through a block
            if (dropJump && !sprite.IsAnimating())
                dropJump = false;
            // Drop-through: a fresh down plus jump press while grounded, with full ledge leeway,
            // and with the tile row 2 units below the feet not solid.
            if (this.down && jumpButton && !jumpPressed && !jump && !hit && !dead && !elboDrop && !climbH && !climbV && !swing && !cornerJump && rescueJumpTime >= 0.075
                && !Layer.IsTileRowSolid(Location.Y + 2, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2))
            {
                // On a grabbable platform she leaves it only if the space 43 units lower is free
                // of solid tiles; otherwise platNum stays set and no drop happens.
                if (platNum != -1 && canGrabPlat
                    && !Layer.AreOverlappedTilesSolid(this.Location.X + this.CollisionBox.X1, this.Location.Y + 43 + CollisionBox.Y1, this.Location.X + this.CollisionBox.X2, (this.Location.Y + 43 + CollisionBox.Y2)))
                    platNum = -1;

                // Moves her 43 units down in one step and marks the move as a Teleport, so the
                // collision sweep does not run across the gap.
                if (platNum == -1)
                {
                    //This is for the hole opening cutscene
                    Teleport = true;
                    
                    sprite.RunAnimation(25);
                    Location.Y += 43;
                    jumpPressed = true;
                    jump = true;
                    dropJump = true;
                }

            }
            //jumping
            if ((jumpButton && !jump && !jumpPressed && canJump && !elboDrop && !hit && !dead) || (this.up && jumpButton && ride))
            {
                // A rising platform adds a quarter of its upward speed: mySpeed.Y of -80 gives 20.
                // Off a vine the swing's upward inertia replaces the default bonus of 4.
                float pPower = platNum != -1 ? (-(Game1.instance.platCollection.GameObjectsList[platNum].mySpeed.Y) / 4) : 0, sPower;
               if (swing)
                    sPower = swingInertia.Y;
               else
                    sPower = 4;
                jumpPower = myJumpPower + pPower + sPower;
                cornerJumpMod = 0;
                platNum = -1;
                jumpPressed = true;
                jump = true;
                canJump = false;
                // Jump hold time: 0.2 normally, 0.1 when dismounting, 0.28 off a horizontal chain
                // and 0.35 off a bee chain.
                jumpTimer = 0.2f;
                // Up plus jump on a non-permanent mount, without jump already held, dismounts.
                if (up && ride && !permaRide && !Game1.instance.jumpHeld)
                {
                    ride = false;
                    jumpTimer = 0.1f;
                }
                if (climbH)
                {
                    if (myHChain != -1 && Game1.instance.chainHCollection.GameObjectsList[myHChain].beeChain)
                        jumpTimer = 0.35f;
                    else
                        jumpTimer = 0.28f;
                }
                climbH = false;
                
                onChainH = false;
                // Leaving a vertical chain or vine starts a regrab lockout (0.15 or 0.25). With
                // down held there is no upward push, so she just lets go and falls.
                if (climbV)
                {
                    chainVJumpTimer = 0.15f;
                    if (this.down)
                    {
                        jumpTimer = 0;
                        vspeed = 0;
                    }
                    climbV = false;
                    onChainV = false;
                }
                if (swing)
                {
                    chainVJumpTimer = 0.25f;
                    if (this.down)
                    {
                        jumpTimer = 0;
                        vspeed = 0;
                    }
                    swing = false;
                }
            }

            // Standing on a platform without holding up ends vertical climbing.
            if (climbV && platNum != -1 && !up)
            {
                climbV = false;
                onChainV = false;
            }
            #region Corner Jumping
            //ledge jump
            if (!cornerJump && jump && !elboDrop && !hit && !dead && !ride && ((!jumpPressed && this.jumpButton) || (up && !onChainV && vspeed > 0)))
            {
                bool check = false;
                // Scans 16 units down from the box top at her centre X for a tile that IsTileSolid
                // reports solid with its flag true but not with it false; a grabbable platform in
                // reach matches at once. The loop stops after the first match.
                for (int i = 0; i < 16 && !cornerJump; i++)
                {

                    //inner corner upward

                    if (Layer.IsTileSolid((int)this.Location.X, (int)(this.Location.Y + CollisionBox.Y1 + i), true) && !Layer.IsTileSolid((int)this.Location.X, (int)(this.Location.Y + CollisionBox.Y1 + i), false)
                        )
                        {
                        check = true;

                        }
                    else if (this.canGrabPlat)
                        check = true;
                    
                    if ( check )
                    {
                        if (attack)
                            EndCombo();
                        cornerJump = true;
                        jumpPressed = true;
                        climbV = false;
                        swing = false;
                        onChainV = false;
                        ukemi = false;
                        swingInertia = new Vector2(0);
                        if (canGrabPlat)
                        {
                            // Platform grab: the feet go 48 units below the platform's Y, and a
                            // rising platform stores its upward speed as extra bounce power.
                            Location.Y = platHeight + (16 * scale);
                            canGrabPlat = false;
                            if (myGrabSpeed.Y < 0)
                                cornerJumpMod = -myGrabSpeed.Y;
                      

                        }
                        else
                            Location.Y = ((int)((this.Location.Y + CollisionBox.Y1 + i) / 16f / (float)scale) * 16 * scale) + (16 * scale);
                        sprite.RunAnimation(24);
                       


                    }
                }
            }

                       //corner jump
            if (!cornerJump && jump && !elboDrop && !hit && !dead && !ride && ((!jumpPressed && this.jumpButton) || (up && !onChainV && vspeed > 0)))
            {



                if ((!sprite.HorzFlip ?
                        Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) &&
                        !Layer.IsTileSolid((int)(Location.X + (16 * scale)), (int)(Location.Y - (16 * scale)), false) &&
                        !Layer.IsTileSolid((int)(Location.X), (int)(Location.Y - (16 * scale)), false)
                        :
                          Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) &&
                        !Layer.IsTileSolid((int)(Location.X - (16 * scale)), (int)(Location.Y - (16 * scale)), false) &&
                        !Layer.IsTileSolid((int)(Location.X), (int)(Location.Y - (16 * scale)), false)
                        ))
                {
                    if (attack)
                        EndCombo();
                    cornerJump = true;
                    jumpPressed = true;
                    climbV = false;
                    swing = false;
                    onChainV = false;
                    // Snaps the feet to the next 48-unit row line below Location.Y; Y 200 gives 4
                    // × 48 + 48 = 240. Sequence 5 then plays until the climb-up finishes.
                    Location.Y = ((int)((this.Location.Y) / 16f / (float)scale) * 16 * scale) + (16 * scale);
                    ukemi = false;
                    sprite.RunAnimation(5);
                    swingInertia = new Vector2(0);
                }

            }
            #endregion
            // With jumping unavailable, a press still sets the latch, so holding jump through
            // landing does not auto-jump.
            if (jumpButton && !canJump)
                jumpPressed = true;

            //jumptimer
            if (jumpTimer > 0 && !hit && !dead && !elboDrop)
            {
                jumpTimer -= time;
                vspeed = -jumpPower;
                if (!jumpPressed)
                    jumpTimer = 0;
            }

            //elbodrop
            if (attackButton && down && jump && !elboDrop && !cornerJump && !attackPressed && !hit && !dead && !bounceJump && !ride)
            {
                EndCombo();
                attackPressed = true;
                elboDrop = true;
                sprite.RunAnimation(7);
                hspeed = 0;
                vspeed = 0;
                ukemi = false;
            }

            #endregion
            #region buton pressed release
            if (elboDrop)
            {
                // After the wind-up, sequence 8 falls with a hurtful box below the feet (X -18 to
                // 18, Y 0 to 33) and heavy downward knockback.
                if (sprite.AnimationSequence == 7 && !sprite.IsAnimating())
                {
                    sprite.RunAnimation(8);
                    swordX = 4 * scale;
                    swordBox = new BoundingBox2D(-6 * scale, 0 * scale, 6 * scale, 11 * scale);
                    sPow = new Vector2(100 * scale, 350 * scale);
                    sDamage = 3;
                    Game1.instance.swordBoxCollection.GameObjectsList[mySword].CollisionBox = this.swordBox;
                    Game1.instance.swordBoxCollection.GameObjectsList[mySword].hurtful = true;
                    Game1.instance.swordBoxCollection.GameObjectsList[mySword].power = sPow;
                    Game1.instance.swordBoxCollection.GameObjectsList[mySword].sDamage = sDamage;

                }
                if (sprite.AnimationSequence == 9)
                {
                    // Frame 0 of the impact sets the shake flag on the first camera object;
                    // pushback is damped to a fifth during impact.
                    if (sprite.AnimationFrame == 0)
                        Game1.instance.cameraCollection.GameObjectsList[0].elboShake = true;
                    pushback *= 0.2f;
                    if (!sprite.IsAnimating())
                    {
                        // After impact she bounces: the flag moves to bounceJump, with a 0.05
                        // upward hold and a 1.1-unit lift off the floor.
                        elboDrop = false;
                        bounceJump = true;
                        sprite.RunAnimation(6);
                        jumpTimer = 0.05f;
                        Location.Y -= 1.1f;
                    }
                }
            }
            #endregion

            #region chains

            // Leaves a horizontal chain on down, on losing chain contact, on any hit or on landing
            // on a platform; the ands bind before the ors.
            if (climbH && (down || !onChainH) || (this.hit || platNum != -1))
            {
                climbH = false;
                onChainH = false;
            }
            // Accelerates toward maxSpeed at accelSpeed. With a frame time of 1/60 that is +60 per
            // frame, reaching 240 in 4 frames, then clamped. On a horizontal chain the speed is
            // fixed at 150, or 0 while attacking.
            if (right && !cornerJump && !elboDrop && !hit && !dead && !dropJump && !ride)
            {
                if (hspeed < maxSpeed)
                    hspeed += accelSpeed * time;
                if (hspeed > maxSpeed)
                    hspeed = maxSpeed;
                if (climbH)
                {
                    if (attack)
                        hspeed = 0;
                    else
                        hspeed = climbHSpeed;
                }
                // On a vine, facing follows the swing except while attacking.
                if (!swing || attack)
                    sprite.HorzFlip = false;
            }
            else if (left && !cornerJump && !elboDrop && !hit && !dead && !dropJump && !ride)
            {
                if (hspeed > -maxSpeed)
                    hspeed -= accelSpeed * time;
                if (hspeed < -maxSpeed)
                    hspeed = -maxSpeed;
                if (climbH)
                {
                    if (attack)
                        hspeed = 0;
                    else
                        hspeed = -climbHSpeed;
                }
                if (!swing || attack)
                    sprite.HorzFlip = true;
            }
            else if (!hit)
                hspeed = 0;

            //Bee chain
            if (climbH && myHChain != -1 && Game1.instance.chainHCollection.GameObjectsList[myHChain].beeChain)
            {
                hspeed = 0;
                Location = new Vector2(Game1.instance.chainHCollection.GameObjectsList[myHChain].Location.X + (4 * scale), Game1.instance.chainHCollection.GameObjectsList[myHChain].Location.Y + (12 * scale));
            }
            else
                myHChain = -1;
            // v Chains
            if (climbV)
            {
                if (!onChainV || hit)
                    climbV = false;
                else
                {
                    hspeed = 0;
                    vspeed = 0;
                    pushback = 0;
                    wind = 0;
                    swingInertia = new Vector2(0);
                    Location.X = Game1.instance.chainVCollection.GameObjectsList[myChain].Location.X;
                   
                    if (up && !Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - (6 * scale), Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) && !cantClimbUp)
                    {
                        if (attack)
                            vspeed = -climbAttackSpeed;
                        else
                            vspeed = -climbUpSpeed;
                    }
                    else if (down)
                    {
                        if (attack)
                            vspeed = climbAttackSpeed;
                        else
                            vspeed = climbDownSpeed;
                    }
                    vChainOffset += vspeed * time;
                }
            }
            else
                myChain = -1;

            //swing chain
            int swingFrame = 0;
            if (swing)
            {
                // Catching a vine mid-jump counts as landing and sets bite so facing comes from
                // the vine's rotation direction.
                if (jump)
                {
                    jump = false;
                    bite = true;
                }
                if (hit)
                    swing = false;

                else
                {

                    if (!attack)
                    {
                        // Sequence 41, the turn, is left to finish; otherwise the hanging
                        // animation, sequence 40, is kept.
                        if (sprite.AnimationSequence != 41)
                            sprite.RunAnimation(40);
                        else if (!sprite.IsAnimating())
                            sprite.RunAnimation(40);
                    }
                    hspeed = 0;
                    vspeed = 0;
                    pushback = 0;
                    wind = 0;
                    swingInertia = new Vector2(0);
                    Vector2 vineLocation = Game1.instance.swingVineCollection.GameObjectsList[myVine].Location;
                    float vineAngle = Game1.instance.swingVineCollection.GameObjectsList[myVine].circleAngle;
                    
                    // Places her on a circle around the vine anchor, plus 60 units down; angles
                    // are in degrees. Angle 90 with radius 60 puts her directly below the anchor,
                    // 120 units down.
                    Location.X = vineLocation.X + ((float)Math.Cos(MathHelper.ToRadians(vineAngle)) * myVineRadius);
                    Location.Y = vineLocation.Y + ((float)Math.Sin(MathHelper.ToRadians(vineAngle)) * myVineRadius) + (20 * scale);
                    // Velocity measured from this frame's displacement, with upward positive and Y
                    // divided by 3. Rising 4 units in 1/60 gives 240 / 3 = 80, which becomes jump
                    // power if she lets go.
                    swingInertia.X = (Location.X - OldLocation.X) / time;
                    swingInertia.Y = ((OldLocation.Y - Location.Y) / time) / 3;
                    if (jumpPower < 0)
                        jumpPower = myJumpPower;
                    bool turn = sprite.HorzFlip;
                    if (bite)
                    {
                        // On catch, facing comes from the vine's angular speed sign instead of the
                        // displacement, which is zero on the first frame.
                        sprite.HorzFlip = Game1.instance.swingVineCollection.GameObjectsList[myVine].circleAngleSpeed < 0 ? false : true;
                        turn = sprite.HorzFlip;
                        swingInertia.X = Game1.instance.swingVineCollection.GameObjectsList[myVine].circleAngleSpeed < 0 ? -1 : 1;
                            

                    }
                    // Except during a turn or a catch, facing follows horizontal motion; a change
                    // of facing starts the turn animation. The frame comes from angle bands,
                    // mirrored by facing: flipped at 80 degrees gives frame 4, and at 300 gives
                    // frame 2.
                    if (sprite.AnimationSequence != 41 && !bite)
                    {
                        if (!attack)
                        sprite.HorzFlip = swingInertia.X > 0 ? false : true;

                        if (turn != sprite.HorzFlip && !attack && !bite)
                            sprite.RunAnimation(41);
                        if (sprite.HorzFlip)
                        {
                            if (vineAngle < 35 || vineAngle > 270)
                                swingFrame = 2;
                            if (vineAngle >= 35 && vineAngle < 70)
                                swingFrame = 3;
                            if (vineAngle >= 70 && vineAngle < 110)
                                swingFrame = 4;
                            if (vineAngle >= 110 && vineAngle < 145)
                                swingFrame = 5;
                            if (vineAngle >= 145)
                                swingFrame = 6;
                        }
                        else
                        {
                            if (vineAngle < 35 || vineAngle > 270)
                                swingFrame = 6;
                            if (vineAngle >= 35 && vineAngle < 70)
                                swingFrame = 5;
                            if (vineAngle >= 70 && vineAngle < 110)
                                swingFrame = 4;
                            if (vineAngle >= 110 && vineAngle < 145)
                                swingFrame = 3;
                            if (vineAngle >= 145)
                                swingFrame = 2;
                        }
                    }
                }
            }
            else
                myVine = -1;
            #endregion



            // Debug key, active only when release is false: drops hp to 1.
            if (Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.M) && hp > 0 && !Game1.instance.release)
                hp = 1;



            #region wall checks, then HMovement


            // atWall probes one scale width (3 units) beyond each side; Collide reads it to skip
            // drawn vertical chains against walls.
            if (Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + scale, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) ||
                 Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - scale, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2))
                atWall = true;
            else
                atWall = false;
            //tile is a wall: run into wall
            if ((Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0) ||
                (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0))
            {

                if (hit)
                {
                    vspeed = -Math.Abs(hspeed * 0.5f);
                    hspeed = -(hspeed * 0.1f);
                    hitBounce = true;
                }
                else
                    hspeed = 0;

            }

            #endregion



            if (!ride)
            {
                this.rideCat = false;
                this.rideBee = false;
            }



            #region Player Animation

            //player held still
            //fumble hit
            if (hit)
            {
                // Recoil cancels every attack and jump hold and keeps invincibility on, so
                // invincibleTime only drains after the hit ends.
                invincible = true;
                attack = false;
                elboDrop = false;
                swings = 0;
                attackQueue = 0;
                attackPresses = 0;
                maxSpeed = runSpeed;
                jumpTimer = 0;
                // Fast, mostly horizontal recoil uses sequence 20, facing against the motion;
                // otherwise sequence 19.
                if (Math.Abs(hspeed) > 100 * scale & Math.Abs(vspeed) < Math.Abs(hspeed))
                {
                    sprite.RunAnimation(20);
                    if (hspeed < 0)
                        sprite.HorzFlip = false;
                    else
                        sprite.HorzFlip = true;
                }
                else
                    sprite.RunAnimation(19);

                //end the hit
                if (hitBounce)
                {
                    // After a bounce, any direction or button press ends the recoil.
                    if (left || right || attackButton || jumpButton)
                        hit = false;

                }
            }

            // Default animations, only when no special state owns the sprite.
            if (!cornerJump && !bounceJump && !elboDrop && !climbH && !climbV && !swing && !attack && !hit && !dead && !dropJump && !ride)
            {
                //still or idle
                if (hspeed == 0 && !jump)
                {
                    //Used to freeze out idleness (zzz) animation
                    if (!freezeControls)
                        idleTime += time;

                    if (idleTime >= 8)
                        sprite.RunAnimation(37);
                    else
                        sprite.RunAnimation(0);
                }
                //set to idle and still moving (releasing left or right while in the air) 
                else
                {
                    if (!jump)
                        sprite.RunAnimation(1);
                    idleTime = 0;
                }
                //default jump sets
                if (jump && !cornerJump && !bounceJump && !ukemi)
                {
                    // Airborne frames by vertical speed: within ±50 is the apex (sequence 3),
                    // faster up is 2, faster down is 4.
                    if (vspeed > -50 && vspeed < 50)
                        sprite.RunAnimation(3);
                    else if (vspeed < 0)
                        sprite.RunAnimation(2);
                    else if (vspeed > 0)
                        sprite.RunAnimation(4);

                }
            }
            else
                idleTime = 0;
            //climbing animations
            //climb H
            if (climbH && !attack)
            {
                if (hspeed == 0)
                    sprite.RunAnimation(10);
                else
                    sprite.RunAnimation(11);
            }

            //climb V
            if (climbV && !attack)
            {
                if (vspeed == 0)
                    sprite.RunAnimation(10);
                else if (vspeed < 0 && !attack)
                    sprite.RunAnimation(12);
                else if (vspeed > 0)
                    sprite.RunAnimation(13);
            }
            //cat
            if (ride && !attack)
            {
                //Room change to smoothly transition into Treacherous Path
                if(Game1.instance.currentLevelName == "Pal_Y" || Game1.instance.currentLevelName == "Pal_Z")
                {
                    if (rideAnim == 26 || rideAnim == 28)
                        rideAnim = 27;
                }
                sprite.RunAnimation(rideAnim);
            }

            //special jumps
            //ledge jump
            if (cornerJump && !hit)
            {
                vspeed = 0;
                hspeed = 0;
                if (!sprite.IsAnimating())
                {
                    
                    if (sprite.AnimationSequence != 24)
                    {
                        if (sprite.HorzFlip)
                            Location.X -= (2 * scale);
                        else
                            Location.X += 2 * scale;
                    }
                    cornerJump = false;
                    bounceJump = true;
                    sprite.RunAnimation(6);
                    Location.Y -= (17 * scale);
                    jumpTimer = 0.1f;


                }
            }


            //bounce jump
            if (bounceJump && !hit)
            {
                // During the bounce animation she counts as airborne; sequence 2 follows once it
                // ends.
                jump = true;
                canJump = false;
                if (!sprite.IsAnimating())
                {
                    bounceJump = false;
                    sprite.RunAnimation(2);
                }
            }


            //death
            if (dead && !hit && sprite.AnimationSequence != 21)
            {
                sprite.RunAnimation(21);
                vspeed = 0;
            }
            #endregion
            #region position
            //max speed
            if (vspeed > maxFall)
                vspeed = maxFall;

            //reset platform stuff
            if (vspeed < 0)
                platNum = -1;


            //horizontal movement!

            if (platNum != -1)
            {
                platOffsetX += (hspeed * time);
                // A copy of the platform struct, read only for its location.
                oPlatform platform = Game1.instance.platCollection.GameObjectsList[platNum];
                Location.X = platform.Location.X + platOffsetX;
                Location.Y = platform.Location.Y;

            }
            else if (ride)
            {
                Teleport = true;
                invincible = true;
                maxSpeed = runSpeed;
                
                vspeed = 0;
                hspeed = 0;
            }
            else
            {
                Location.X += (hspeed * time);
                if (climbV)
                {
                    Location.Y = Game1.instance.chainVCollection.GameObjectsList[myChain].Location.Y + vChainOffset;
                }
                else
                    Location.Y += (vspeed * time);
            }


            if (pushback != 0)
            {
                Location.X += pushback * time;
                pushback = 0;
            }

            if (wind != 0)
            {

                Location.X += wind * time;
                wind = 0;

            }

            // Sword target: swordX ahead of the facing side and 24 units above the feet. swordX 39
            // facing left puts it at X - 39.
            Game1.instance.swordBoxCollection.GameObjectsList[mySword].target = new Vector2(Location.X + (sprite.HorzFlip ? -swordX : swordX), Location.Y - (8 * scale));
            #endregion
            #region tile collisions and stuff

            //reset collision vars
            onChainH = false;
            onChainV = false;
            this.canGrabPlat = false;
            cantClimbUp = false;
            cantClimb = false;
            this.inPlat = false;


            #region choose sprite frame and update everything

            //no more wandering off the edge!
            if (Location.X < (8 * scale) / 2)
                Location.X = (8 * scale) / 2;
            if (this.Location.X > this.Layer.Size.X - (8 * scale) / 2)
                this.Location.X = this.Layer.Size.X - (8 * scale) / 2;

            //cant fall below the world
            if (Location.Y > Layer.Size.Y)
                Location.Y = Layer.Size.Y;

            if (Location.Y < scale)
                Location.Y = scale;

            // Published for code outside this struct that reads the player's health.
            Game1.instance.playerHp = hp;
            Game1.instance.playerHpMax = hpMax;

            #endregion

            #endregion


            //update tile's animation
            this.sprite.Update();
            //force the swing vine frame
            if (swing && !attack)
            {
                if (sprite.AnimationSequence == 41 ? (sprite.IsAnimating() ? false : true) : true)
                    sprite.ForceAnimationFrame(swingFrame);
            }
            //update bounding box
            this.sprite.SetBoundingBox(ref this.BoundingBox);

        }
        #endregion


        #region methods
        /// <summary>
        /// Cancels any combo in progress and restores the run speed cap; used before grabs, climbs
        /// and the elbow drop.
        /// </summary>
        public void EndCombo()
        {
            maxSpeed = this.runSpeed;
            attack = false;
            swings = 0;
            attackQueue = 0;
            attackPresses = 0;

        }

        /// <summary>
        /// Starts recoil away from the enemy: an enemy at X 100 hitting her at X 150 gives hspeed
        /// +power.X. It resets the 1.5 invincibility, costs one hp and plays the death or hurt
        /// sound. It does not test invincible itself.
        /// </summary>
        public void GetHit(Vector2 power, Vector2 enemyLoc)
        {
            hit = true;
            hitBounce = false;
            invincibleTime = 1.5f;
            hspeed = power.X * (enemyLoc.X < Location.X ? 1 : -1);
            vspeed = power.Y;
            hp--;
            if (hp <= 0)
                Game1.SFX.Play(Game1.SFX.tinyDead);
            else
                Game1.SFX.Play(Game1.SFX.tinyHit);
        }
        #endregion


        /// <summary>
        /// Runs after the collision pass. Update's hit block sets invincible whenever hit is true,
        /// so the first branch fires only for a hit that arrived after this frame's Update: it
        /// drops her 6 units above the platform and detaches her.
        /// </summary>
        void LateUpdate()
        {
            //Remove platform
            if (!this.invincible && this.hit)
            {
                if (gotOnPlat && platNum != -1)
                {
                    Location.Y = Game1.instance.platCollection.GameObjectsList[platNum].Location.Y - (2 * scale);
                    gotOnPlat = false;
                }
                platNum = -1;
                invincible = true;
            }

            //ride the cat
            if (ride)
            {
                // Riding places her exactly at the mount and clears every jump and drop state each
                // frame.
                Location = mountLocation;
                sprite.SpriteTransform.Origin = rideLocation - Location;
                jump = false;
                bounceJump = false;
                canJump = true;
                elboDrop = false;
                jumpTimer = 0;
                ukemi = false;
            }
            else
            {
                // Not riding, the sprite origin goes back to zero.
                sprite.SpriteTransform.Origin = new Vector2();
            }
        }


        /// <summary>
        /// Called for each overlapping object during the collision pass. It records contacts and
        /// grabs by flag and index for the next Update, or queues moves in forceLoc, instead of
        /// resolving them at once. The first swing chain taken stops further handling this frame.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (!handled)
            {


                if (typeof(U) == typeof(oPlatform))
                {
                    oPlatform platform = Game1.instance.platCollection.GameObjectsList[ObjectIndex];

                        // Grab window: her feet between 18 and 48 units below the platform's Y,
                        // outside ledge and bounce states.
                        if (Location.Y <= platform.Location.Y + (16 * scale) &&
                        Location.Y >= platform.Location.Y + (6 * scale) &&
                        !cornerJump &&
                        !bounceJump)
                        {
                            if (platform.canGrab)
                                canGrabPlat = true;
                            platHeight = platform.Location.Y;
                            myGrabSpeed = platform.mySpeed;
                        }
                        // Landing: one collision step back she was above the platform's own
                        // position one step back, so she crossed it moving down relative to it.
                        // Her X offset is stored so the platform carries her.
                        if (Location.Y - CollisionStepMovement.Y < platform.Location.Y - platform.CollisionStepMovement.Y && platNum != ObjectIndex)
                        {
                            gotOnPlat = true;
                            if (platform.canGrab)
                                canGrabPlat = true;
                            platOffsetX = this.Location.X - platform.Location.X;
                            platNum = ObjectIndex;
                        }

                        //cancel climb upwards
                        if (climbV && Location.Y + CollisionBox.Y1 > platform.Location.Y + platform.CollisionBox.Y1)
                        {
                            forceLoc.Y = platform.Location.Y - CollisionBox.Y1 + platform.CollisionBox.Y2 + (2 * scale);
                            cantClimbUp = true;
                        }
                }
                else
                {
                    if (!dead)
                    {
                        
                        #region chain H
                        if (GameObject.GetType() == typeof(oChainH))
                        {
                            


                            onChainH = true;
                            // A horizontal chain is grabbed on up, or at once if it is a bee
                            // chain, when her feet are more than 48 units below the chain. She
                            // snaps to that height and every airborne state is cleared.
                            if (up || Game1.instance.chainHCollection.GameObjectsList[ObjectIndex].beeChain)
                            {
                                if (!down && !cornerJump && !ride &&
                                    (!hit || vspeed > 0))
                                {
                                    Vector2 chainLoc = Game1.instance.chainHCollection.GameObjectsList[ObjectIndex].Location;
                                    if (Location.Y > chainLoc.Y + (16 * scale))
                                    {
                                        hit = false;
                                        climbH = true;
                                        vspeed = 0;
                                        Location.Y = chainLoc.Y + (16 * scale);
                                        jump = false;
                                        ukemi = false;
                                        bounceJump = false;
                                        canJump = true;
                                        elboDrop = false;
                                        jumpTimer = 0f;
                                        sprite.RunAnimation(10);
                                        this.myHChain = ObjectIndex;
                                        this.EndCombo();
                                    }
                                }
                            }
                        }
                        #endregion
                        //V chain
                        if (GameObject.GetType() == typeof(oChainV) && chainVJumpTimer <= 0 && !Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].noCollision && (!atWall || !Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].draw))
                        {
                            onChainV = true;
                            if (!Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].swingChain)
                            {
                                // Grab on up with headroom, or on down while airborne, if not
                                // riding, grabbing or dropping, and not during a hit unless
                                // falling.
                                if ((up && !Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - (6 * scale), Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0)) ||
                                    (down && jump))
                                {
                                    if (!ride && !cantClimb && !cornerJump && !dropJump)
                                    {
                                        if (!hit || vspeed > 0)
                                        {

                                            if (!canGrabPlat && !bounceJump && !Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].cantgrab)
                                            {
                                                hit = false;
                                                climbV = true;
                                                vspeed = 0;
                                                Location.X = Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].Location.X;
                                                // Touching the chain she already holds keeps her
                                                // offset; a new chain measures it from her current
                                                // height.
                                                if (ObjectIndex != myChain)
                                                    vChainOffset = this.Location.Y - Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].Location.Y;
                                                myChain = ObjectIndex;
                                                jump = false;
                                                ukemi = false;
                                                bounceJump = false;
                                                dropJump = false;
                                                canJump = true;
                                                elboDrop = false;
                                                jumpTimer = 0f;

                                                // A ledge attack (sequence 23) may continue onto the
                                                // chain; any other attack is cancelled along with
                                                // the combo counters.
                                                if (sprite.AnimationSequence != 23)
                                                    attack = false;

                                                if (swings > 0)
                                                    swings = 0;
                                                if (attackQueue > 0)
                                                    attackQueue = 0;
                                                if (attackPresses > 0)
                                                    attackPresses = 0;
                                                maxSpeed = runSpeed;
                                            }
                                        }
                                    }
                                }
                            }
                            if (Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].swingChain)
                            {

                                if ((up && !Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - (6 * scale), Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0)) ||
                                    (down && jump))
                                {
                                    if (!swing && !ride && !cantClimb && !cornerJump && !dropJump)
                                    {
                                        if (!hit || vspeed > 0)
                                        {
                                            if (!canGrabPlat && !bounceJump && !Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].cantgrab)
                                            {
                                                // Set before the height test, so even the early
                                                // return below blocks all further collisions this
                                                // frame.
                                                handled = true;

                                                Vector2 chainLoc = Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].Location;

                                                // A vine is only caught when she is no more than 30
                                                // units below the chain's location.
                                                if (Location.Y > chainLoc.Y + (10 * scale))
                                                {
                                                    return;
                                                }

                                                hit = false;
                                                //vine chain
                                                swing = true;
                                                myVine = Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].myMasterVine;
                                                Vector2 vineLocation = Game1.instance.swingVineCollection.GameObjectsList[myVine].Location;
                                                float vineAngle = Game1.instance.swingVineCollection.GameObjectsList[myVine].circleAngle;
                                                // The radius is the straight distance to the vine
                                                // anchor at the catch: anchor (100, 50) and her
                                                // (130, 90) gives sqrt(900 + 1600) = 50.
                                                myVineRadius = (float)Math.Sqrt(Math.Pow(vineLocation.X - Location.X, 2) + Math.Pow(vineLocation.Y - Location.Y, 2));
                                                vspeed = 0;
                                                // The catch position is applied through forceLoc at
                                                // the next Update, whose swing step then positions
                                                // her with the extra 60-unit drop.
                                                forceLoc.X = vineLocation.X + ((float)Math.Cos(MathHelper.ToRadians(vineAngle)) * myVineRadius);
                                                forceLoc.Y = vineLocation.Y + ((float)Math.Sin(MathHelper.ToRadians(vineAngle)) * myVineRadius);
                                                ukemi = false;
                                                bounceJump = false;
                                                dropJump = false;
                                                canJump = true;
                                                elboDrop = false;
                                                jumpTimer = 0;

                                                if (sprite.AnimationSequence != 23)
                                                    attack = false;

                                                if (swings > 0)
                                                    swings = 0;
                                                if (attackQueue > 0)
                                                    attackQueue = 0;
                                                if (attackPresses > 0)
                                                    attackPresses = 0;
                                                maxSpeed = runSpeed;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                 
                }
            }
        }


        /// <summary>
        /// Semi-transparent while invincible and alive and not riding. With permaRide the alpha is
        /// left as is.
        /// </summary>
        void Draw()
        {
            //no blinking if dead
            if (invincible && hp > 0 && !ride)
                this.sprite.TintColor.A = 150;
            else if (!permaRide)
                this.sprite.TintColor.A = 255;

            this.sprite.Draw();

        }

        void Kill()
        {
            // The spin sound would otherwise keep looping after the object is gone.
            Game1.SFX.StopLoopingSound(ref Game1.instance.swordSpinSFX);
        }



        #region Handler Methods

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

        // the methods below are automatically called by the GameObjectManager
        public void Internal_Initialize(cGameObjectCollection<oTinyB> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            this.PrevObjectIndex = -1;
            this.Teleport = true;
            Initialize();
            OldLocation = Location;
        }

        public void Internal_Kill() 
        {
            this.Kill();
        }

        /// <summary>
        /// Rewinds to the frame's start so the collision pass can replay the move in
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
        /// Pushes the collision box out of solid tiles after a collision step, repeating until no
        /// solid tile on the leading edges overlaps. It then runs object checks against each
        /// collection listed in CollideWithObjectTypes, which call back into Collide.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D LocalBoundingBox = new BoundingBox2D(ref CollisionBox, ref Location);

            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;

                // figure out which tiles the bottom left corner and the top right corners are occupying
                // extend these bounds to the width and height of the bounding box to derive the tiles we will check against

                bool Solved = false;

                while (!Solved)
                {
                    // Tile indices under the box corners by integer division: X1 40 with tile
                    // width 16 gives column 2. The names Bottom and Top follow Y1 and Y2 as they
                    // stand.
                    int LeftTile = (int)LocalBoundingBox.X1 / TileWidth;
                    int BottomTile = (int)LocalBoundingBox.Y1 / TileHeight;
                    int RightTile = (int)LocalBoundingBox.X2 / TileWidth;
                    int TopTile = (int)LocalBoundingBox.Y2 / TileHeight;

                    // ensure that the tiles fall within the bounds of the tile map
                    if (LeftTile < 0)
                        LeftTile = 0;
                    if (BottomTile < 0)
                        BottomTile = 0;
                    if (RightTile >= TileMap.Width)
                        RightTile = TileMap.Width - 1;
                    if (TopTile >= TileMap.Height)
                        TopTile = TileMap.Height - 1;

                    // size the point array to fit the number of tiles overlapped (extra tiles are not considered for speed)
                    int TilesOverlapped = (TopTile - BottomTile + 1) + (RightTile - LeftTile + 1);

                    // Grows the shared buffer in Core when needed; it is never shrunk.
                    if (Core.TilesToCheck.Length < TilesOverlapped)
                        Core.TilesToCheck = new Point[TilesOverlapped];

                    // populate point array with only the most important points to check
                    int TilesToCheck = 0;

                    // Only the edges the step moves toward are tested: the leading column for
                    // horizontal motion, then the leading row.
                    if (CollisionStepMovement.X > 0)
                    {
                        // check the right side
                        for (int CurrentRow = BottomTile; CurrentRow <= TopTile; CurrentRow++)
                            Core.TilesToCheck[TilesToCheck++] = new Point(RightTile, CurrentRow);
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        // check the left side
                        for (int CurrentRow = BottomTile; CurrentRow <= TopTile; CurrentRow++)
                            Core.TilesToCheck[TilesToCheck++] = new Point(LeftTile, CurrentRow);
                    }

                    if (CollisionStepMovement.Y > 0)
                    {
                        // check the top side
                        for (int CurrentCol = CollisionStepMovement.X >= 0 ? LeftTile : LeftTile + 1; CurrentCol <= (CollisionStepMovement.X <= 0 ? (RightTile) : RightTile - 1); CurrentCol++)
                            Core.TilesToCheck[TilesToCheck++] = new Point(CurrentCol, TopTile);
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        // check the bottom side
                        for (int CurrentCol = CollisionStepMovement.X >= 0 ? LeftTile : LeftTile + 1; CurrentCol <= (CollisionStepMovement.X <= 0 ? (RightTile) : RightTile - 1); CurrentCol++)
                            Core.TilesToCheck[TilesToCheck++] = new Point(CurrentCol, BottomTile);
                    }

                    // iterate through each tile to check, but break as soon as we find one that is solid
                    Solved = true;
                    for (int aa = 0; aa < TilesToCheck && Solved != false; aa++)
                    {
                        int Col = Core.TilesToCheck[aa].X;
                        int Row = Core.TilesToCheck[aa].Y;

                        if (TileMap.Map[Col, Row].TileID == cTileMap.BLANK_TILE)
                            continue;

                        eTileSolidity Solidity = TileSet.TileList[(int)TileMap.Map[Col, Row].TileID].Solidity;

                        if (Solidity == eTileSolidity.Solid)
                        {
                            // Penetration depth past the tile edge. Moving right with X2 at 50
                            // into column 3 of width 16 gives -(50 - 48) = -2, a push 2 units
                            // left.
                            float OPX; // overlap distance in the X direction
                            if (CollisionStepMovement.X > 0)
                                OPX = -(LocalBoundingBox.X2 - (Col * TileWidth));
                            else
                                OPX = (Col + 1) * TileWidth - LocalBoundingBox.X1;

                            float OPY; // overlap distance in the Y direction
                            if (CollisionStepMovement.Y > 0)
                                OPY = -(LocalBoundingBox.Y2 - (Row * TileHeight));
                            else
                                OPY = (Row + 1) * TileHeight - LocalBoundingBox.Y1;

                            // Fraction of the step since each edge was crossed; the axis with the
                            // smaller value is taken as hit first. An axis with no motion can't be
                            // chosen.
                            float XCollisionTime = CollisionStepMovement.X == 0f ? float.MaxValue : Math.Abs(OPX / CollisionStepMovement.X);
                            float YCollisionTime = CollisionStepMovement.Y == 0f ? float.MaxValue : Math.Abs(OPY / CollisionStepMovement.Y);

                            // if we are moving horizontally and the previous tile in the Y direction is solid and non-slopey, but we are moving vertically
                            if (CollisionStepMovement.X != 0f)
                            {
                                if (CollisionStepMovement.Y > 0)
                                {
                                    if (Row - 1 >= 0 && TileMap.Map[Col, Row - 1].TileID != cTileMap.BLANK_TILE)
                                    {
                                        // it's on top
                                        eTileSolidity SolidityAbove = TileSet.TileList[(int)TileMap.Map[Col, Row - 1].TileID].Solidity;

                                        if (SolidityAbove == eTileSolidity.Solid)
                                            YCollisionTime = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.Y < 0)
                                {
                                    if (Row + 1 < TileMap.Height && TileMap.Map[Col, Row + 1].TileID != cTileMap.BLANK_TILE)
                                    {
                                        // it's on bottom
                                        eTileSolidity SolidityBelow = TileSet.TileList[(int)TileMap.Map[Col, Row + 1].TileID].Solidity;

                                        if (SolidityBelow == eTileSolidity.Solid)
                                            YCollisionTime = float.MaxValue;
                                    }
                                }
                            }

                            // same thing but with horizontal
                            if (CollisionStepMovement.Y != 0f)
                            {
                                if (CollisionStepMovement.X > 0)
                                {
                                    if (Col - 1 >= 0 && TileMap.Map[Col - 1, Row].TileID != cTileMap.BLANK_TILE)
                                    {
                                        // it's on left
                                        eTileSolidity SolidityLeft = TileSet.TileList[(int)TileMap.Map[Col - 1, Row].TileID].Solidity;

                                        if (SolidityLeft == eTileSolidity.Solid)
                                            XCollisionTime = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.X < 0)
                                {
                                    if (Col + 1 < TileMap.Width && TileMap.Map[Col + 1, Row].TileID != cTileMap.BLANK_TILE)
                                    {
                                        // it's on right
                                        eTileSolidity SoliditRight = TileSet.TileList[(int)TileMap.Map[Col + 1, Row].TileID].Solidity;

                                        if (SoliditRight == eTileSolidity.Solid)
                                            XCollisionTime = float.MaxValue;
                                    }
                                }
                            }


                            // choose the collision out the X and the Y that happens first
                            if (XCollisionTime < YCollisionTime)
                                Location.X += (OPX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));
                            else
                                Location.Y += (OPY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));

                            Solved = false;

                            break;

                        }
                        else if (Solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y < 0
                            && Row == BottomTile && OldLocation.Y + CollisionBox.Y1 >= Row * TileHeight)
                        {
                            // special check for angled tiles for proper collisions 45 degree to the left
                            float CollisionX = Location.X + (CollisionStepMovement.X - (OldLocation.Y + CollisionBox.Y1) * (CollisionStepMovement.X / CollisionStepMovement.Y));

                            if (CollisionX + CollisionBox.X1 < (Col + 1) * TileWidth && CollisionX + CollisionBox.X2 > Col * TileWidth)
                            {
                                Location.Y = Row * TileHeight + -CollisionBox.Y1 + Core.CollisionResponseBias;
                                Solved = false;
                            }
                        }
                        
                    }
                    // Recomputes the world box from the possibly moved Location before the next
                    // pass of the loop.
                    LocalBoundingBox.Set(ref CollisionBox, ref Location);
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // we go through each collection manually instead of using a callback because there's potential to deal with all objects of a given type together in the future
                foreach (Type CollisionObject in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[CollisionObject].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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

        /// <summary>
        /// Saves the frame start, runs Update, and turns the frame's displacement into per-step
        /// movement. A Teleport frame resyncs OldLocation so no sweep happens. Moving (12, -6) with
        /// 4 steps gives (3, -1.5) per step.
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

            // only find collision step movement if they Location does not match the Old Location (gameobject moved)
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Draw positions from Display.LocalLocation, so it is set to her location first.
            Display.LocalLocation = this.Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide<U>(ref GameObject, ObjectIndex);
        }

        #endregion
    }
}
