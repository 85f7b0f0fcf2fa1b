/*
 * Runs one boss-style enemy as a game object struct that the Quail2D engine drives through its
 * Internal_ hooks. Internal_Initialize stores the collection and layer, then Initialize spawns a
 * companion oEnemyImpact and oAttack whose slot indexes are kept so Update can steer them each
 * frame. Update picks one of three regimes (knockback while hit, fade-out once hp is gone, or
 * normal gravity with an optional leap to moveTarg), integrates speed into Location, and pushes
 * that location to the companions and the sprite. Internal_UpdateWithCollisions then splits the
 * frame's motion into steps that Internal_CheckForCollisions resolves against the tile map before
 * Collide handles contacts with swords, other impacts and the player side.
 */
using System;
using Quail2D;
using Microsoft.Xna.Framework;

namespace TinyBarbarianDX
{
    public struct oApeKing : IGameObject<oApeKing>
    {
        /// <summary>
        /// Animated sprite; Update chooses among sequences 0 to 4 and the flip from facing, and the
        /// sprite also supplies BoundingBox.
        /// </summary>
        private cSprite sprite;
        /// <summary>
        /// Copied from Game1.instance.scale; every speed, acceleration and box size below is
        /// multiplied by it, so with scale 2 gravity becomes 1000 and maxFall 800.
        /// </summary>
        private int scale;

        /// <summary>
        /// Starts at 20 and loses sDamage per accepted hit in Collide; once it is at or below zero
        /// and the knockback has ended, Update switches to the fade-out branch.
        /// </summary>
        public int hp;
        /// <summary>
        /// Latched true once the first oTinyB reports dead; nothing in this struct clears it.
        /// </summary>
        private bool playerDead;

        /// <summary>
        /// Cleared at the start of every Update; Collide returns at once while it is true.
        /// </summary>
        private bool handled;

        /// <summary>
        /// This frame's elapsed time from Core.TimeElapsed; every speed and the alpha fade are
        /// scaled by it.
        /// </summary>
        private float time;

        /// <summary>
        /// attackNum of the last sword swing that landed; -1 lets the first swing count, and a
        /// matching attackNum is ignored so one swing damages only once.
        /// </summary>
        private int hitNum;
        /// <summary>
        /// True during knockback; while set, Update runs bounce physics instead of AI and contact
        /// no longer hurts the player, cat or bee.
        /// </summary>
        public bool hit;
        /// <summary>
        /// Used as the tint alpha; it starts at 3 and drops by 0.1 per unit of time once dead, and
        /// Color clamps it to 1, so the sprite stays opaque for 20 units, fades over the next 10,
        /// then is destroyed.
        /// </summary>
        private float alpha;
        /// <summary>
        /// Knockback handed to whatever the boss touches and to its impact object; X is rewritten
        /// while the boss is flying from a hit.
        /// </summary>
        private Vector2 power;
        /// <summary>
        /// Score for the kill; zeroed after it is paid so a second lethal hit awards nothing.
        /// </summary>
        private int points;
        public bool alert;

        private float walkSpeed;
        private float jumpSpeed;
        public int facing;
        private float jumpPower;
        private float pauseTime;

        private float turnTime;

        /// <summary>
        /// Largest downward speed; vspeed is clamped to it after each frame's physics.
        /// </summary>
        private float maxFall;

        private bool jumpPause;

        /// <summary>
        /// Added to incoming knockback with the same sign as the push, so a negative value shortens
        /// horizontal flight: power 80 at scale 1 gives hspeed 70.
        /// </summary>
        private float resistX;
        /// <summary>
        /// Added to incoming vertical power; since negative Y is upward, -30 at scale 1 turns
        /// power.Y -100 into vspeed -130, a higher launch.
        /// </summary>
        private float resistY;

        /// <summary>
        /// True while airborne; selects the rising and falling animations.
        /// </summary>
        private bool jump;

        /// <summary>
        /// Set once the fade-out branch runs; blocks further sword and impact damage.
        /// </summary>
        private bool dead;

        public bool spawnGob;

        /// <summary>
        /// Vertical speed with positive meaning downward, matching the ground probe one pixel below
        /// the box bottom and gravity adding to it.
        /// </summary>
        public float vspeed;

        private float hspeed;
        private float gravity;

        /// <summary>
        /// attackNum of the last oEnemyImpact that hit, used like hitNum so one impact hits only
        /// once.
        /// </summary>
        private int impactNum;

        /// <summary>
        /// Slot index of the companion impact object in enemyImpactCollection; it follows Location
        /// and turns hurtful only while the boss is flung fast sideways.
        /// </summary>
        private int myImpact;

        /// <summary>
        /// Slot index of the companion attack object in attackCollection, repositioned every frame.
        /// </summary>
        private int myAttack;
        private float attackX;

        /// <summary>
        /// Cooldown after a sword hit; set to 0.1 and counted down by time, and sword hits are
        /// ignored until it reaches zero.
        /// </summary>
        private float hitTime;

        /// <summary>
        /// Result of the last ground probe; a pending bigJump launches only when the previous frame
        /// ended on ground.
        /// </summary>
        private bool onGround;

        /// <summary>
        /// Requests a leap toward moveTarg; cleared on landing, on reaching the target X, or on
        /// being hit.
        /// </summary>
        public bool bigJump;
        private bool needRock;
        private float bigJumpTime;

        private bool needShot;

        private bool impact;

        private bool active;

        private bool dropThrough;

        private float teleTime;

        /// <summary>
        /// Destination of the leap; copied into standLoc whenever no leap is under way.
        /// </summary>
        public Vector2 moveTarg;
        /// <summary>
        /// Launch velocity for the leap; Y is an upward magnitude and is negated into vspeed.
        /// </summary>
        public Vector2 moveTargPow;

        public Vector2 standLoc;

        public bool spawn;

        private cGameObjectCollection<oApeKing> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;
        /// <summary>
        /// Position before this frame's Update; collision rewinds to it and replays the motion in
        /// steps.
        /// </summary>
        private Vector2 OldLocation;
        /// <summary>
        /// One step's share of the frame's motion, set in Internal_UpdateWithCollisions; its sign
        /// picks which box edges are tested against tiles.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// When true after Update, OldLocation is moved to Location, so the frame's motion has zero
        /// steps and tile collision is skipped for that move.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        /// <summary>
        /// Box relative to Location; Location is the bottom centre, since the box spans Y from
        /// -14*scale up to 0.
        /// </summary>
        public BoundingBox2D CollisionBox;

        void Initialize()
        {
            sprite = new cSprite();
            // Binds the sprite to the shared apeKing asset held by Game1.instance.
            sprite.Init(Game1.instance.apeKing, 0, 0, 0);

            // Starting above 1 gives the dead boss a fully opaque delay before the visible fade,
            // since Color clamps alpha to 1.
            alpha = 3f;

            scale = Game1.instance.scale;

            hitNum = -1;
            impactNum = -1;
            hp = 20;
            points = 1000;
            power.Y = -70 * scale;
            power.X = 50 * scale;
            resistX = -10 * scale;
            resistY = -30 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;
            walkSpeed = 60 * scale;
            jumpPower = 180 * scale;
            jumpSpeed = 60 * scale;

            // Nine units wide centred on X and fourteen tall above the feet; at scale 2 this is
            // (-9, -28, 9, 0).
            CollisionBox = new BoundingBox2D((-4.5f * scale), -14 * scale, (4.5f * scale), 0 * scale);
            // Spawns the companion impact object on the same Layer, which is why
            // Internal_Initialize assigns Layer before calling Initialize.
            oEnemyImpact en = new oEnemyImpact();
            en.Location = new Vector2(Location.X, Location.Y);
            // Configuration goes through the returned slot index; id records that same index so
            // Collide can ignore the boss's own impact object.
            myImpact = Core.GameObjects.AddGameObject(ref en, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;

            // Spawns the companion attack object with a fixed push of (60, -60) times scale, up
            // and to the side.
            oAttack attack = new oAttack();
            attack.Location = new Vector2(Location.X, Location.Y);
            myAttack = Core.GameObjects.AddGameObject(ref attack, Layer);
            Game1.instance.attackCollection.GameObjectsList[myAttack].power = new Vector2(60 * scale, -60 * scale);
            Game1.instance.attackCollection.GameObjectsList[myAttack].id = myAttack;
        }

        void Update()
        {
            time = Core.TimeElapsed;

            handled = false;

            // Counts the sword cooldown down; it may go slightly negative, which Collide treats
            // the same as zero.
            if (hitTime > 0)
            {
                hitTime -= time;
            }

            // The attack object is made harmless at the start of every frame.
            Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = false;

            // Only the first entry in tinyBCollection is treated as the player here and in the
            // knockback direction.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead == true)
            {
                playerDead = true;
            }

            // Knockback regime: any pending leap or jump is cancelled and the boss bounces until
            // it settles on the ground.
            if (hit)
            {
                bigJump = false;
                needRock = false;
                bigJumpTime = 0f;

                jump = false;
                impact = false;

                // Probes the tile row one pixel below the box across its width; the bounce applies
                // only while not moving upward.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) == true && vspeed >= 0 && !dropThrough)
                {
                    // Hard landings bounce back at half speed: at scale 1 a vspeed of 200 becomes
                    // -100, while 120 stops dead and ends the knockback.
                    if (vspeed > 130 * scale)
                    {
                        vspeed = -vspeed * 0.5f;
                    }
                    else
                    {
                        vspeed = 0;
                        hit = false;
                    }

                    // Horizontal speed halves on each ground contact above 40*scale and otherwise
                    // stops, which also ends the knockback; either axis settling is enough to
                    // clear hit.
                    if (hspeed > 40 * scale || hspeed < -40 * scale)
                    {
                        hspeed *= 0.5f;
                    }
                    else
                    {
                        hspeed = 0;
                        hit = false;
                    }
                }
                else
                {
                    vspeed = vspeed + (gravity * time);
                }

                // Keeps the contact push at least 40*scale; while flying right faster than that it
                // matches hspeed, so a faster fling shoves harder.
                if (hspeed > 40 * scale)
                {
                    power.X = hspeed;
                }
                else
                {
                    power.X = 40 * scale;
                }
                
                // Probes one pixel above the box top; rising into a solid row reverses vspeed so
                // the boss bounces off the ceiling.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) == true && vspeed < 0 && !dropThrough)
                {
                    vspeed = -vspeed;
                }

                if (!dropThrough)
                {
                    // Only the wall on the side of travel is tested, one pixel beyond the box
                    // edge.
                    if ((Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) == true && hspeed > 0) ||
                        (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) == true && hspeed < 0))
                    {
                        // A fast wall hit rebounds at half speed and gains lift: hspeed 100
                        // becomes -50 and vspeed drops by 50; a slow one just stops.
                        if (Math.Abs(hspeed) >= 40)
                        {
                            hspeed = -hspeed * 0.5f;
                            vspeed = vspeed - Math.Abs(hspeed);
                        }
                        else
                        {
                            hspeed = 0f;
                        }
                    }
                }

                // The impact object harms other enemies only while the boss is flung faster than
                // 100*scale sideways, and is disarmed otherwise.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;

                if (Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;

                    // Faces against the direction of flight while horizontal speed dominates:
                    // moving left gives facing 1.
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(0);
                        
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
                    sprite.RunAnimation(0);
                }

                // On the frame the knockback ends, the boss stops, resets pauseTime and turns
                // toward the player: facing -1 when the player is to the left.
                if (!hit)
                {
                    vspeed = 0f;
                    pauseTime = 0f;
                    facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }
            else if (hp <= 0)
            {
                // Dead branch: the boss still falls under gravity until it lands, but no longer
                // moves sideways.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed >= 0) == true && vspeed >= 0 && !dropThrough)
                {
                    vspeed = 0;
                }
                else
                {
                    vspeed = vspeed + (gravity * time);
                }


                dead = true;

                // Switches to sequence 0 only when another sequence is running.
                if (sprite.AnimationSequence != 0)
                {
                    sprite.RunAnimation(0);
                }

                hspeed = 0;
                alpha -= 0.1f * time;

                if (alpha <= 0)
                {
                    // Set once alpha reaches zero; later in Update the flag is passed to the
                    // impact object so both are removed together.
                    Destroy = true;
                }
            }
            else
            {
                if (bigJump)
                {
                    bigJump = true;

                    // Launch happens before this frame's ground probe, so the new negative vspeed
                    // makes that probe fail and the leap is not cancelled on the frame it starts.
                    if (onGround && !hit)
                    {
                        vspeed = -moveTargPow.Y;
                        hspeed = moveTargPow.X;
                        jump = true;
                    }

                    if (jump)
                    {
                        // Larger Y is lower, so while below the target height the upward speed is
                        // held at the launch value, giving a constant-speed climb up to
                        // moveTarg.Y.
                        if (Location.Y > moveTarg.Y)
                        {
                            vspeed = -moveTargPow.Y;
                        }
                        // During the leap the camera stops following its usual focus and tracks
                        // the boss at 300*scale.
                        Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
                        Game1.instance.cameraCollection.GameObjectsList[0].camTarget = Location;
                        Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 300 * scale;
                        // Teleport makes Internal_UpdateWithCollisions skip tile collision for
                        // this frame's move, so the leap passes through terrain.
                        Teleport = true;
                        // Moving right, the leap ends once X passes moveTarg.X; otherwise it ends
                        // only when X is left of moveTarg.X and the boss is falling.
                        if (hspeed > 0 ? Location.X > moveTarg.X : Location.X < moveTarg.X && vspeed > 0)
                        {
                            bigJump = false;
                            hspeed = 0;
                            Teleport = false;
                            standLoc.X = moveTarg.X;
                        }
                    }
                }
                else
                {
                    // With no leap, standLoc follows moveTarg and the camera returns to its focus.
                    standLoc = moveTarg;
                    Game1.instance.cameraCollection.GameObjectsList[0].camFocus = true;
                }


                // Normal ground probe: standing clears both jump flags; in the air gravity
                // accumulates and jump is set for the animations.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed >= 0) == true && vspeed >= 0 && !dropThrough)
                {
                    vspeed = 0;
                    onGround = true;
                    jump = false;
                    bigJump = false;
                }
                else
                {
                    vspeed = vspeed + (gravity * time);
                    jump = true;
                    onGround = false;
                }

                // Sequence 0 when still on the ground, 1 when moving on the ground, and the
                // remaining sequences while airborne.
                if (hspeed == 0 && !jump && !needRock && !bigJump && !impact && !dropThrough)
                {
                    sprite.RunAnimation(0);
                }
                else if (!jump && !hit && !needRock && !bigJump && !dropThrough)
                {
                    sprite.RunAnimation(1);
                }
                else if (jump && !hit)
                {
                    // During a leap, sequence 3 starts once vspeed is between -500 and 50, near
                    // the top of the arc.
                    if (vspeed > -500f && vspeed < 50f && sprite.AnimationSequence != 3 && bigJump)
                    {
                        sprite.RunAnimation(3);
                    }

                    // Sequence 2 while rising; while falling, sequence 4 unless sequence 3 is
                    // still playing.
                    if (vspeed <= 0 && sprite.AnimationSequence != 3)
                    {
                        sprite.RunAnimation(2);
                    }
                    else if (!sprite.IsAnimating() || sprite.AnimationSequence != 3)
                    {
                        sprite.RunAnimation(4);
                    }
                }
            }

            // Only facing 1 draws unflipped; -1 or any other value flips the sprite.
            if (facing == 1)
            {
                sprite.HorzFlip = false;
            }
            else
            {
                sprite.HorzFlip = true;
            }

            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            // Location moves by the whole frame's motion here, before
            // Internal_UpdateWithCollisions splits it into collision steps.
            Location.X = Location.X + (hspeed * time);
            Location.Y = Location.Y + (vspeed * time);

            if (Destroy == true)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }

            // Companions follow the boss; the attack target sits 16*scale above the feet, at
            // +attackX when flipped and -attackX otherwise.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            Game1.instance.attackCollection.GameObjectsList[myAttack].masterLoc = Location;
            Game1.instance.attackCollection.GameObjectsList[myAttack].target = new Vector2(Location.X + (sprite.HorzFlip == true ? attackX : -attackX), Location.Y - (16 * scale));


            // alpha above 1 is clamped by Color, so only the last stretch of the fade is visible.
            sprite.TintColor = new Color(1f, 1f, 1f, alpha);

            sprite.Update();

            // Refreshes BoundingBox from the sprite's current frame for the engine.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        void Draw()
        {
            sprite.Draw();
        }

        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
            {
                return; // Stop checking if we already collided with something this frame
            }

            // A sword hit counts only if it is live, from a new swing, the boss is alive and the
            // 0.1 cooldown has run out.
            if (GameObject.GetType() == typeof(oSwordBox))
            {
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful == true &&
                    hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum
                    && !dead
                    && hitTime <= 0)
                {
                    // Pushes away from the player, not from the sword: at scale 1, power.X 80 with
                    // the boss right of the player gives hspeed 80 - 10 = 70.
                    hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X 
                        * ((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : -1)
                        + resistX * ((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : -1);
                    vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                    // The hit star is placed by GetStarLoc from both objects' locations and boxes,
                    // and is reused below for the score popup.
                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                    oHitStar star = new oHitStar();
                    star.Location = starLoc;
                    Core.GameObjects.AddGameObject(ref star, Layer);

                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    hit = true;
                    hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                    // Marks the sword as having connected.
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;

                    hitTime = 0.1f;

                    // The kill pays points once into currentScore, pointsToAddToScore and
                    // bossPoints, then spawns a popup and zeroes points.
                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;

                        pScoreItem scoreItem = new pScoreItem();
                        scoreItem.points = points;
                        scoreItem.Location = starLoc;
                        Core.GameObjects.AddGameObject(ref scoreItem, Layer);
                        points = 0;
                    }
                }
            }

            // Contact hurts the player only when the boss is neither in knockback nor out of hp
            // and the player is not invincible, hit or dead.
            if (GameObject.GetType() == typeof(oTinyB))
            {
                if (!hit
                    && hp > 0
                    && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible == false
                    && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit == false
                    && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead == false)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            // Cat and bee are hurt only while their ride flag is set.
            if (GameObject.GetType() == typeof(oCat))
            {
                if (!hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride == true)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            if (GameObject.GetType() == typeof(oBee))
            {
                if (!hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride == true)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            // Another enemy's live impact knocks the boss back, except the boss's own impact
            // object and except while the boss's own impact is armed, so a flung boss is not
            // knocked again mid-flight.
            if (GameObject.GetType() == typeof(oEnemyImpact))
            {
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful == true &&
                    impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead)
                {
                    // Direction here is away from the impact object itself rather than from the
                    // player.
                    hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X
                        * ((Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X) ? 1 : -1)
                        + resistX * ((Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X) ? 1 : -1);
                    vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                    impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;

                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                    oHitStar star = new oHitStar();
                    star.Location = starLoc;
                    Core.GameObjects.AddGameObject(ref star, Layer);

                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    // Damage is sDamage when nonzero and 1 when it is zero; this path sets no
                    // hitTime and relies on impactNum alone to avoid repeats.
                    hp -= Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage != 0 ? Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage : 1;

                    hit = true;

                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;
                        pScoreItem scoreItem = new pScoreItem();
                        scoreItem.points = points;
                        scoreItem.Location = starLoc;
                        Core.GameObjects.AddGameObject(ref scoreItem, Layer);
                        points = 0;
                    }
                }
            }
        }
        // Start of automaticaly generated functions (v1.4)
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
        /// Layer must be set before Initialize because Initialize spawns the companions on it;
        /// Teleport true keeps the first frame's move out of tile collision.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oApeKing> ParentCollection, cLayer Layer)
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
        /// Rewinds to the pre-Update position so the frame's motion can be replayed in
        /// CollisionStepMovement increments.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            Location = OldLocation;
        }
        public void Internal_DoCollisionStepMovement()
        {
            Location = Location + CollisionStepMovement;
        }
        /// <summary>
        /// Resolves tile overlap for the current step by pushing the box out of one tile at a time,
        /// then hands the object to each collection listed in CollideWithObjectTypes.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // World-space copy of CollisionBox placed at Location; it is rebuilt after every
            // pushback.
            BoundingBox2D CenteredBoundingBox = new BoundingBox2D(ref CollisionBox, ref Location);
            #region TileMap Collision
            // Begin checking for TileMap collisions if the object collides with TileMaps in the first place
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation) // And if the TileMap exists
            {
                // Local variables to make the code easier to read
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;
                bool NoTileCollisions = false;
                while (NoTileCollisions == false) // This loop repeats until the object is not colliding with any TileMaps
                {
                    // Integer division maps box edges to tile indices: with TileWidth 16, X1 =
                    // 37.5 truncates to 37 and lands in column 2.
                    int CollisionBoxX1TileIndex = (int)CenteredBoundingBox.X1 / TileWidth;
                    int CollisionBoxY1TileIndex = (int)CenteredBoundingBox.Y1 / TileHeight;
                    int CollisionBoxX2TileIndex = (int)CenteredBoundingBox.X2 / TileWidth;
                    int CollisionBoxY2TileIndex = (int)CenteredBoundingBox.Y2 / TileHeight;
                    // Make sure we're no outside of the TileMap range
                    // Keeps us from trying to collide with a TileMap we're not on
                    if (CollisionBoxX1TileIndex < 0)
                    {
                        CollisionBoxX1TileIndex = 0;
                    }
                    if (CollisionBoxY1TileIndex < 0)
                    {
                        CollisionBoxY1TileIndex = 0;
                    }
                    if (CollisionBoxX2TileIndex >= TileMap.Width)
                    {
                        CollisionBoxX2TileIndex = TileMap.Width - 1;
                    }
                    if (CollisionBoxY2TileIndex >= TileMap.Height)
                    {
                        CollisionBoxY2TileIndex = TileMap.Height - 1;
                    }
                    // Worst case is one full column plus one full row: a box spanning 3 rows and 2
                    // columns needs 5 entries in the shared Core.TilesToCheck buffer, which grows
                    // when too small.
                    int NumTilesToCheckOptimistically = (CollisionBoxY2TileIndex - CollisionBoxY1TileIndex + 1) + (CollisionBoxX2TileIndex - CollisionBoxX1TileIndex + 1);

                    if (Core.TilesToCheck.Length < NumTilesToCheckOptimistically)
                    {
                        Core.TilesToCheck = new Point[NumTilesToCheckOptimistically];
                    }

                    int NumTilesToCheck = 0;
                    // Only the leading edges in the direction of the step are tested.
                    if (CollisionStepMovement.X > 0)
                    {
                        // Check the right side of the bounding box
                        for (int Y = CollisionBoxY1TileIndex; Y <= CollisionBoxY2TileIndex; Y++)
                        {
                            Core.TilesToCheck[NumTilesToCheck++] = new Point(CollisionBoxX2TileIndex, Y);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        // Check the left side of the bounding box
                        for (int Y = CollisionBoxY1TileIndex; Y <= CollisionBoxY2TileIndex; Y++)
                        {
                            Core.TilesToCheck[NumTilesToCheck++] = new Point(CollisionBoxX1TileIndex, Y);
                        }
                    }
                    // When moving diagonally the corner column was already added by the side pass,
                    // so the row pass drops it: moving right, X runs from X1 to X2 - 1.
                    if (CollisionStepMovement.Y > 0)
                    {
                        // Check the bottom side of the bounding box
                        for (int X = ((CollisionStepMovement.X >= 0) ? CollisionBoxX1TileIndex : CollisionBoxX1TileIndex + 1); X <= ((CollisionStepMovement.X <= 0) ? CollisionBoxX2TileIndex : CollisionBoxX2TileIndex - 1); X++)
                        {
                            Core.TilesToCheck[NumTilesToCheck++] = new Point(X, CollisionBoxY2TileIndex);
                        }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        // Check the top side of the bounding box
                        for (int X = ((CollisionStepMovement.X >= 0) ? CollisionBoxX1TileIndex : CollisionBoxX1TileIndex + 1); X <= ((CollisionStepMovement.X <= 0) ? CollisionBoxX2TileIndex : CollisionBoxX2TileIndex - 1); X++)
                        {
                            Core.TilesToCheck[NumTilesToCheck++] = new Point(X, CollisionBoxY1TileIndex);
                        }
                    }

                    // Assume clear; the first colliding tile sets this back to false and the loop
                    // recomputes the box and tests again.
                    NoTileCollisions = true;
                    for (int i = 0; i < NumTilesToCheck && NoTileCollisions != false; i++)
                    {
                        int TileLocX = Core.TilesToCheck[i].X;
                        int TileLocY = Core.TilesToCheck[i].Y;
                        // Blank tiles are skipped before the TileSet lookup.
                        if (TileMap.Map[TileLocX, TileLocY].TileID != cTileMap.BLANK_TILE)
                        {
                            eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[TileLocX, TileLocY].TileID].Solidity;
                            // If the tile we're checking is solid, back the object up
                            if (TileSolidity == eTileSolidity.Solid)
                            {
                                // Calculate how far the object has to be backed up to no longer be colliding,
                                // once along X and once along Y. The one that moves the object the least is used.
                                float PixelsBackedUpToNotBeCollidingX;
                                // Penetration depth per axis: moving right with box X2 at 50 into
                                // column 3 of width 16, which starts at 48, gives -2.
                                if (CollisionStepMovement.X > 0)
                                {
                                    PixelsBackedUpToNotBeCollidingX = -(CenteredBoundingBox.X2 - TileLocX * TileWidth);
                                }
                                else
                                {
                                    PixelsBackedUpToNotBeCollidingX = (TileLocX + 1) * TileWidth - CenteredBoundingBox.X1;
                                }
                                float PixelsBackedUpToNotBeCollidingY;
                                if (CollisionStepMovement.Y > 0)
                                {
                                    PixelsBackedUpToNotBeCollidingY = -(CenteredBoundingBox.Y2 - TileLocY * TileHeight);
                                }
                                else
                                {
                                    PixelsBackedUpToNotBeCollidingY = (TileLocY + 1) * TileHeight - CenteredBoundingBox.Y1;
                                }
                                // Converts depth into the fraction of a step needed to undo it; an
                                // axis with no motion gets MaxValue so it is never chosen.
                                float ResultingBackUpTimeX = (CollisionStepMovement.X == 0) ? float.MaxValue : Math.Abs(PixelsBackedUpToNotBeCollidingX / CollisionStepMovement.X);
                                float ResultingBackUpTimeY = (CollisionStepMovement.Y == 0) ? float.MaxValue : Math.Abs(PixelsBackedUpToNotBeCollidingY / CollisionStepMovement.Y);

                                // If we're moving in X, and we're moving down, up the ResultingBackUpTimeY
                                // if the tile above us is a solid tile.
                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if (TileLocY - 1 >= 0 && TileMap.Map[TileLocX, TileLocY - 1].TileID != cTileMap.BLANK_TILE && // And the tile we're checking lies within the bounds of the TileMap
                                    TileSet.TileList[TileMap.Map[TileLocX, TileLocY - 1].TileID].Solidity == eTileSolidity.Solid)
                                        {
                                            // Up the time it takes to back up so it won't backup in the Y
                                            ResultingBackUpTimeY = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (TileLocY + 1 < TileMap.Height && TileMap.Map[TileLocX, TileLocY + 1].TileID != cTileMap.BLANK_TILE && // And the tile we're checking lies within the bounds of the TileMap
                                    TileSet.TileList[TileMap.Map[TileLocX, TileLocY + 1].TileID].Solidity == eTileSolidity.Solid)
                                        {
                                            // Up the time it takes to back up so it won't backup in the Y
                                            ResultingBackUpTimeY = float.MaxValue;
                                        }
                                    }

                                }
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (TileLocX - 1 >= 0 && TileMap.Map[TileLocX - 1, TileLocY].TileID != cTileMap.BLANK_TILE && // And the tile we're checking lies within the bounds of the TileMap
                                    TileSet.TileList[TileMap.Map[TileLocX - 1, TileLocY].TileID].Solidity == eTileSolidity.Solid)
                                        {
                                            // Up the time it takes to back up so it won't backup in the X
                                            ResultingBackUpTimeX = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (TileLocX + 1 < TileMap.Width && TileMap.Map[TileLocX + 1, TileLocY].TileID != cTileMap.BLANK_TILE && // And the tile we're checking lies within the bounds of the TileMap
                                    TileSet.TileList[TileMap.Map[TileLocX + 1, TileLocY].TileID].Solidity == eTileSolidity.Solid)
                                        {
                                            // Up the time it takes to back up so it won't backup in the X
                                            ResultingBackUpTimeX = float.MaxValue;
                                        }
                                    }
                                }

                                // The axis needing the smaller back-up is undone, plus
                                // CollisionResponseBias against the motion so the box ends just
                                // clear of the tile.
                                if (ResultingBackUpTimeX < ResultingBackUpTimeY)
                                {
                                    // After backing up by this amount the object should not be touching anything anymore
                                    Location.X += PixelsBackedUpToNotBeCollidingX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                else
                                {
                                    Location.Y += PixelsBackedUpToNotBeCollidingY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }

                                // Leaves the tile scan after one pushback; the outer while
                                // rebuilds the box and rescans.
                                NoTileCollisions = false;
                                break;
                            }
                            // One-way tiles block only on collisions from the top 
                            else if (TileSolidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0)
                            {
                                // Only if the bottom of the object was above the tile before this step
                                if (TileLocY == CollisionBoxY2TileIndex && CenteredBoundingBox.Y2 - CollisionStepMovement.Y <= TileLocY * TileHeight)
                                {
                                    // X position at the moment the object reached the top of the tile
                                    float X = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (CenteredBoundingBox.Y2 - TileLocY * TileHeight);

                                    // The landing counts only if the box at that crossing X still
                                    // overlaps the tile's horizontal span.
                                    if (X + CollisionBox.X1 < (TileLocX + 1) * TileWidth &&
                                        X + CollisionBox.X2 > TileLocX * TileWidth)
                                    {
                                        // Puts the box bottom just above the tile top, offset by
                                        // CollisionResponseBias.
                                        Location.Y = TileLocY * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                        NoTileCollisions = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Rebuilds the world box after any pushback before the next pass.
                    CenteredBoundingBox.Set(ref CollisionBox, ref Location);
                }
            }
            #endregion
            #region GameObject Collision
            //  Begin looping through the collision object types (if there are any)
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Each listed type's collection tests this object on the same layer and index.
                foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes)
                {
                    // Find who else we are colliding with too
                    Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer<oApeKing>(ref this, ObjectIndex, LayerIndex);
                }
            }
            #endregion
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
            // Saves the position before Update so the frame's motion can be measured and replayed.
            OldLocation = Location;
            Update();
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            // Splits the motion into equal steps: a move of (10, -4) with NumberOfCollisionSteps 4
            // gives (2.5, -1) per step, and no motion gives zero.
            CollisionStepMovement = Location == OldLocation ? Vector2.Zero : (Location - OldLocation) / Core.NumberOfCollisionSteps;
        }
        public void Internal_Draw()
        {
            // Drawing is positioned through Display.LocalLocation, so it must be set before the
            // sprite draws.
            Display.LocalLocation = Location;
            Draw();
        }
        // Called when the object is to collide with ObjectIndex of another object
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            this.Collide<U>(ref GameObject, ObjectIndex);
        }
        // End of automaticaly generated functions
    }
}
