/*
 * Runs a snake boss built from one head and a chain of body segments, all stored as oSnakeBoss
 * values in snakeBossCollection. On its first Update the head spawns fourteen segments and keeps
 * their collection indices in myTailArray. Each segment then looks up its predecessor through the
 * head's array and places itself behind that predecessor's myAdjustedEnd joint. The head runs a
 * repeating attack cycle that selects a steering target and sets needOpenMouth, which drives the
 * jaw animation. At zero hp it marks the segments to die one at a time from the tail, then spins
 * and falls. Every part keeps its own oEnemyImpact hitbox at its Location, and sword or impact
 * damage to any segment is taken off the head's hp, which is copied into a boss meter each frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// A local oSnakeBoss is a separate value under C# struct rules, so any change meant for
    /// another part, or for a part that has just been added, is written through
    /// snakeBossCollection.GameObjectsList[index].
    /// </summary>
    public struct oSnakeBoss : IGameObject<oSnakeBoss> 
    {
        #region Member Variables
        // Sprite Variables
        public cSprite body,
            topJaw,
            lowerJaw,
            topFang,
            lowerFang,
            wizard,
            blast,
            charge;

        /// <summary>
        /// Spinning ray sprite drawn behind the wizard while a homing shot is held. Its scale grows
        /// toward effectTargetSize and its alpha follows effectAlpha.
        /// </summary>
        cSprite effect;
        /// <summary>
        /// Pixel multiplier copied from Game1.instance.scale in Initialize. Most offsets, speeds
        /// and accelerations here are multiplied by it. The moveToTarget screen positions, the 80
        /// px/s drift and the Y thresholds 240, 310 and 800 are not.
        /// </summary>
        int scale;
        /// <summary>
        /// Set when Collide acts on a contact and cleared at the start of every Update. Because
        /// Collide returns at once while it is set, at most one contact is acted on between two
        /// Updates.
        /// </summary>
        bool handled;
        /// <summary>
        /// Seconds since the last frame, read once per Update from Core.TimeElapsed. Every rate in
        /// the frame is multiplied by it.
        /// </summary>
        float time;
        /// <summary>
        /// Score paid out on the first dying frame of the head. It is then zeroed, so the payout
        /// and the score popup happen once.
        /// </summary>
        int points;

        // Impact Variables
        int hitNum;

        //hit variables
        public int hp;
        bool dead;

        //Movement variables
        public float vspeed, 
            hspeed,
            speed,
            gravity;
        float cx, cy;
        /// <summary>
        /// Heading the head turns toward this frame. It is chosen from shootAngle while attacking
        /// or dying and is 0 otherwise.
        /// </summary>
        float wantAngle;
        /// <summary>
        /// Heading in degrees, kept in [0,360) by the turn code. turnRate is the head's turn speed
        /// in degrees per second.
        /// </summary>
        public float angle, turnRate;

        // Impact Variables
        bool hit;
        /// <summary>
        /// Knockback vector handed to the player, cat or bee this part touches. The same value is
        /// also copied into this part's impact object.
        /// </summary>
        public Vector2 power;
        /// <summary>
        /// Extra knockback added to hspeed and vspeed when an enemy impact hits this part. The
        /// horizontal term takes the same sign as the push.
        /// </summary>
        float resistX, resistY;
        /// <summary>
        /// Copied into this part's impact sDamage once, in Initialize.
        /// </summary>
        public int damage;

        // Circle motion variables
        public float angleAccel,
	        maxAngleSpeed,
    	    startAngle,
            startSpeed;

		// Sprite variables.
		public cSpriteSheet sheet;
		public int spriteSeq;

		// State Variables.
		bool active;
        
		// Target variables.
		public Vector2 enemyLoc;
		public int enemyLocSource;
		/// <summary>
		/// Player position, read each head Update from tinyBCollection index 0 and used to aim the
		/// wizard's homing shots.
		/// </summary>
		public Vector2 playerLoc;
		/// <summary>
		/// For segments, the point this segment is placed behind its predecessor. The head computes
		/// an angle from it, but that angle is replaced before it is used.
		/// </summary>
		public Vector2 target;
        /// <summary>
        /// Index of this part's own hitbox in enemyImpactCollection. myPlatform is the
        /// platCollection index a segment drags to its top edge.
        /// </summary>
        int myImpact,
            myPlatform;

        //Body variables
        public bool head;
        /// <summary>
        /// Collection index of the head. The head stores its own index here, and every spawned
        /// segment receives it.
        /// </summary>
        public int master;
        /// <summary>
        /// This part's own index in snakeBossCollection. The head uses its partNum as master and as
        /// myTailArray[0], so it must hold the head's real index before the first Update. Segments
        /// get theirs written right after they are added.
        /// </summary>
        public int partNum;
        /// <summary>
        /// Joint offsets along the part's heading: front 14*scale ahead and end -11*scale behind.
        /// Only their X is used, rotated by angle.
        /// </summary>
        public Vector2 myFront;
        public Vector2 myEnd;
        /// <summary>
        /// Head only. Slot 0 is the head and slots 1 to 14 are segment indices in spawn order,
        /// nearest to the head first.
        /// </summary>
        public int[] myTailArray;
        /// <summary>
        /// Makes the segment spawn in Update run only once.
        /// </summary>
        bool bodyGenerated;
        /// <summary>
        /// World position of this part's rear joint, rebuilt every Update from angle and myEnd.X.
        /// The next segment down the chain aims at it, and snakeWrap shifts it.
        /// </summary>
        public Vector2 myAdjustedEnd;

        //Snake Boss Variables
        float topJawAngle,
            lowJawAngle,
            topFangAngle,
            lowFangAngle;
        /// <summary>
        /// needOpenMouth is the request set by the attacks. mouthOpen turns true only when the top
        /// jaw reaches its 50 degree limit, and false only when it is fully closed again.
        /// </summary>
        bool needOpenMouth,
            mouthOpen;
        float biteTime;
        bool drawWiz;
        /// <summary>
        /// Homing shots left in the current wizard attack. Death cuts this to 1, so the shot in
        /// progress finishes.
        /// </summary>
        int wizShots;
        /// <summary>
        /// Index in reflectHomingCollection of the shot being held at the wizard. It is set to -1
        /// once that shot is launched.
        /// </summary>
        int myShot;
        /// <summary>
        /// True from the moment a homing shot is spawned until its launch animation ends.
        /// </summary>
        bool shotReady;
        /// <summary>
        /// Used as a timer by both the laser charge and the wizard hold. It is zeroed only when a
        /// wizard charge animation starts.
        /// </summary>
        float chargeTime;
        /// <summary>
        /// Wizard tint alpha, kept between 0 and 200 by the fade code in Update.
        /// </summary>
        float wizAlpha;
        /// <summary>
        /// Latch showing that the phase 3 wizard attack has started, so wizShots is not refilled
        /// while it runs.
        /// </summary>
        bool wizTime;
        bool showEffect;
        /// <summary>
        /// Spin rate in degrees per second, current alpha and target scale for the effect ray.
        /// </summary>
        float effectRotateSpeed,
            effectAlpha,
            effectTargetSize;
        float laserTime;
        /// <summary>
        /// Countdown in seconds between laser bullets. It starts at 0, so the first bullet fires on
        /// the first firing frame.
        /// </summary>
        float shotTime;
        /// <summary>
        /// Aim in degrees shared by eggs, laser bullets and the blast and charge sprites. It also
        /// serves as the spin angle while dying.
        /// </summary>
        float shootAngle;
        /// <summary>
        /// Seconds the laser has fired at a fixed angle. After 0.5 s the sweep begins.
        /// </summary>
        float shootStraightTime;
        bool shootLaser;
        /// <summary>
        /// Visibility flags for the laser blast and charge-glow sprites. drawCharge also marks
        /// whether the charge sound is already looping.
        /// </summary>
        bool drawBlast,
            drawCharge;

        //Egg variables
        bool eggAttack;
        /// <summary>
        /// Eggs left in the current spit attack.
        /// </summary>
        int eggCount;
        /// <summary>
        /// Allows one egg per mouth opening. It is cleared when an egg is spat and re-armed while
        /// the mouth waits closed.
        /// </summary>
        bool shootEgg;
        /// <summary>
        /// Closed-mouth wait in seconds. A new egg cycle starts only after it exceeds 1.
        /// </summary>
        float eggTime;
        /// <summary>
        /// Immunity countdown: 0.1 s after any sword or impact damage.
        /// </summary>
        float noHitTime;

        //FightPhases
        int phase;
        /// <summary>
        /// Index of the oBossMeter created in Initialize.
        /// </summary>
        public int myMeter;
        /// <summary>
        /// Point the head steers toward. switchTargetTime runs the 6 s alternation between two
        /// targets in phases 1 and 3.
        /// </summary>
        Vector2 moveToTarget;
        float switchTargetTime;

        /// <summary>
        /// attackNum of the last enemy impact that hurt this part, -1 when none. hitTime measures
        /// the 0.2 s lockout that follows.
        /// </summary>
        int impactNum;
        float hitTime;

        /// <summary>
        /// Spacing timer for the death sequence: 0.2 s between segment deaths and 0.15 s between
        /// the head's bursts.
        /// </summary>
        float deathTimer;
        /// <summary>
        /// Number of segments already marked to die.
        /// </summary>
        int deadParts;
        /// <summary>
        /// When set, a segment explodes on its next Update. The head pays points, spins and falls.
        /// </summary>
        public bool dieNow;
        /// <summary>
        /// Set on the first solid-tile contact while dying, so the head bounces only once and spins
        /// faster afterward.
        /// </summary>
        bool deathBounce;

        // GameObject Variables.
        cGameObjectCollection<oSnakeBoss> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Location at the start of the frame. It is the base the collision stepping rewinds to.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// One slice of this frame's movement, (Location - OldLocation) /
        /// Core.NumberOfCollisionSteps.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// When true, the next UpdateWithCollisions treats the frame's movement as a jump and does
        /// no swept collision for it.
        /// </summary>
        public bool Teleport;

        #endregion

        #region Properties

        public Vector2 Location;
        /// <summary>
        /// Drawing bounds, rebuilt each Update from the sprites. CollisionBox, relative to
        /// Location, is the box used for tiles and for the impact hitbox.
        /// </summary>
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;
        #endregion

        #region Methods

        /// <summary>
        /// Called from Internal_Initialize after Layer is set, so the boss meter and impact are
        /// added to the same layer. head must already be decided here, because it selects which
        /// sprites exist.
        /// </summary>
        void Initialize()
        {
            scale = Game1.instance.scale;

            // -1 means no attack is remembered. Real attackNum values are compared against these
            // in Collide.
            impactNum = -1;
            hitNum = -1;

            if (head)
            {
              

                // Sprite Variables
                topJaw = new cSprite();
                // The jaw and fang pieces share the snakeBoss2 sheet with the segments. Only the
                // last Init argument differs: 0, 2, 3 and 4 here, and 1 for the segment body.
                topJaw.Init(Game1.instance.snakeBoss2, 0, 0, 0);

                lowerJaw = new cSprite();
                lowerJaw.Init(Game1.instance.snakeBoss2, 0, 0, 2);

                topFang = new cSprite();
                topFang.Init(Game1.instance.snakeBoss2, 0, 0, 3);

                lowerFang = new cSprite();
                lowerFang.Init(Game1.instance.snakeBoss2, 0, 0, 4);

                wizard = new cSprite();
                wizard.Init(Game1.instance.wizard, 0, 0, 0);

                blast = new cSprite();
                blast.Init(Game1.instance.objects48x48, 0, 0, 0);

                charge = new cSprite();
                charge.Init(Game1.instance.objects32x32, 0, 0, 6);

                effect = new cSprite();
                effect.Init(Game1.instance.effectRay, 0, 0,0);
                // The ray starts invisible at zero scale and zero alpha. Update grows it only
                // after effectTargetSize is raised.
                effect.SpriteTransform.Scale = new Vector2(0, 0);
                effect.TintColor.A = 0;

                // Fangs start folded back at -90 degrees, which matches a closed mouth.
                topFangAngle = -90;
                lowFangAngle = -90;
                hp = 125;
                points = 2500;


                // The meter starts at the head's hp. Update copies hp into it every frame from
                // then on.
                oBossMeter tempBossMeter = new oBossMeter();
                tempBossMeter.hp = hp;
                myMeter = Core.GameObjects.AddGameObject<oBossMeter>(ref tempBossMeter, Layer);
            }
            else
            {
                body.Init(Game1.instance.snakeBoss2, 0, 0, 1);
            }

            // Pushes right and up in the y-down screen space. With scale 2 this is (80, -120).
            power = new Vector2(40 * scale, -60 * scale);

            // Only segments need joint offsets here; the head sets its own myEnd when it spawns
            // its segments.
            if (!head)
            {
                myEnd = new Vector2(-11 * scale, 0);
                myFront = new Vector2(14 * scale, 0);
            }

            // With scale 2 the box spans -25 to 28 horizontally and -28 to 28 vertically around
            // Location.
            CollisionBox = new BoundingBox2D(-12.5f * scale, -14 * scale, 14 * scale, 14 * scale);

            // The impact gets this part's damage, collision box and power, so touching the hitbox
            // behaves like touching the part.
            oEnemyImpact tempImpact = new oEnemyImpact();
            tempImpact.Location = new Vector2(Location.X, Location.Y);
            tempImpact.sDamage = damage;
            myImpact = Core.GameObjects.AddGameObject<oEnemyImpact>(ref tempImpact, Layer);

            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            // Storing the impact's own index lets Collide skip this part's own impact.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;

            // Head turn speed in degrees per second. It is raised to 360 while dying.
            turnRate = 45;
        }

        /// <summary>
        /// Per-frame logic, in this order: hit timers, the one-time segment spawn, then either the
        /// head's AI or a segment's follow step, then the impact and sprite layout. In the head
        /// branch the phase code picks moveToTarget and starts attacks, the attacks set
        /// needOpenMouth, and the mouth, steering and heading code reacts later in the same frame.
        /// </summary>
        void Update()
        {
            time = Core.TimeElapsed;
            handled = false;

            // Lockout after an impact hit. After 0.2 s it also forgets hitNum and impactNum, so an
            // attack with the same number can count again.
            if (hit)
            {
                hitTime += time;

                if (hitTime > 0.2f)
                {
                    hit = false;
                    hitNum = -1;
                    impactNum = -1;
                    hitTime = 0;
                }
            }

            if (noHitTime > 0)
            {
                noHitTime -= time;
            }

            // The head builds its tail once, on its first Update, because partNum and Layer are
            // needed to place the parts.
            if (head && !bodyGenerated)
            {
                myEnd = new Vector2(-11 * scale, 0);
                master = partNum;
                // Fifteen slots: the head in slot 0 and fourteen segments.
                int number = 15;
                myTailArray = new int[number];
                myTailArray[0] = partNum;

                for (int i = 1; i < number; i++)
                {
                    oSnakeBoss tempBody = new oSnakeBoss();
                    // The offset works out to 7*scale - 36*scale*i. With scale 2, segment 1 spawns
                    // 58 px left of the head and segment 2 spawns 130 px left. The follow code
                    // then pulls them into place.
                    tempBody.Location = new Vector2(Location.X + myEnd.X - (18*scale) * (i - 1) - (18 * i) * scale, Location.Y);
                    tempBody.angle = angle;
                    tempBody.master = partNum;
                    myTailArray[i] = Core.GameObjects.AddGameObject<oSnakeBoss>(ref tempBody, Layer);
                    // The new index is known only after AddGameObject returns, so partNum is
                    // written into the stored part rather than into tempBody.
                    Game1.instance.snakeBossCollection.GameObjectsList[myTailArray[i]].partNum = myTailArray[i];
                }

                bodyGenerated = true;
            }

            // Removes the impact hitbox together with the part that owns it.
            if (Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }

            if (head)
            {
                playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
                Vector2 CameraLoc = Game1.instance.mainCamera.CameraPosition;

                // Death sequence. Setting phase to -1 stops the phase branches from choosing new
                // targets or attacks.
                if (hp <= 0)
                {
                    phase = -1;

                    // If more than one wizard shot is queued, only the one in progress is kept.
                    // From the next frame the other attacks are cancelled, and the mouth is
                    // released once wizShots reaches 0.
                    if (wizShots > 1)
                    {
                        wizShots = 1;
                    }
                    else
                    {
                        if (wizShots == 0)
                        {
                            needOpenMouth = false;
                        }
                        
                        shootLaser = false;
                        eggAttack = false;
                        drawCharge = false;
                        drawBlast = false;

                    }

                    moveToTarget = new Vector2(CameraLoc.X + 800, 310);

                    deathTimer += time;

                    // Every 0.2 s one segment is marked from the tail end. deadParts 0 marks
                    // myTailArray[14], then 13, and so on down to slot 1. Slot 0, the head, is
                    // never marked here.
                    if (deathTimer >= 0.2f)
                    {
                        if (deadParts < myTailArray.Length - 1)
                        {
                            Game1.instance.snakeBossCollection.GameObjectsList[myTailArray[myTailArray.Length - deadParts - 1]].dieNow = true;
                            deadParts++;
                            deathTimer = 0;
                        }
                       
                    }

                    // Once all fourteen segments are marked, the head dies 0.15 s later.
                    // deathTimer resets and hp stays at or below 0, so this block repeats every
                    // 0.15 s, re-marking dieNow and spawning another burst for as long as the head
                    // keeps updating.
                    if (deadParts >= myTailArray.Length - 1)
                    {
                        if (deathTimer >= 0.15f)
                        {
                            dieNow = true;
                            deathTimer = 0;

                            // The burst has two parts. Ten debris particles spread at 360/10 = 36
                            // degree steps, each placed 5 to 18 px out along its angle, with the
                            // last one at the center. Then fifteen particles fan from 240 to 296
                            // degrees in 4 degree steps.
                            int particles = 10;
                            Vector2 pLocation = new Vector2(Location.X + Core.RandomFloat(CollisionBox.X1, CollisionBox.X2), Location.Y + (Core.RandomFloat(CollisionBox.Y1, CollisionBox.Y2)));

                            for (int i = 0; i < particles; i++)
                            {
                                float offset = Core.RandomFloat(0, particles / 360);

                                pParticle tempParticle = new pParticle();
                                tempParticle.sheet = Game1.instance.objects16x16;
                                tempParticle.spriteSeq = 34;
                                tempParticle.angle = (360 / particles) * i + offset;
                                tempParticle.speed = Core.RandomFloat(55, 70) * scale;
                                if (i == particles - 1)
                                {
                                    tempParticle.Location = Location;
                                }
                                else
                                {
                                    tempParticle.Location = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(tempParticle.angle)) * Core.RandomFloat(5, 18), Location.Y + (float)Math.Sin(MathHelper.ToRadians(tempParticle.angle)) * Core.RandomFloat(5, 18));
                                }
                                tempParticle.alpha = 255;
                                tempParticle.dieAfterAnimating = true;
                                int ParticleIndex = Core.GameObjects.AddGameObject<pParticle>(ref tempParticle, Layer);
                                // Random flips make the particles look different from one another.
                                Game1.instance.particleCollection.GameObjectsList[ParticleIndex].sprite.HorzFlip = Core.RandomChance(50.0f);
                                Game1.instance.particleCollection.GameObjectsList[ParticleIndex].sprite.VertFlip = Core.RandomChance(50.0f);
                            }

                            for (int i = 0; i < 15; i++)
                            {
                                pParticle tempParticle = new pParticle();
                                tempParticle.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5), Location.Y - 24);
                                tempParticle.sheet = Game1.instance.objects16x16;
                                tempParticle.spriteSeq = 11;
                                tempParticle.angle = 240 + 4 * i;
                                tempParticle.speed = Core.RandomFloat(40, 60) * scale;
                                tempParticle.alpha = 275;
                                tempParticle.alphaDecay = Core.RandomFloatRange(250, 350);
                                int ParticleIndex = Core.GameObjects.AddGameObject<pParticle>(ref tempParticle, Layer);

                                Game1.instance.particleCollection.GameObjectsList[ParticleIndex].sprite.HorzFlip = Core.RandomChance(50.0f);
                                Game1.instance.particleCollection.GameObjectsList[ParticleIndex].sprite.VertFlip = Core.RandomChance(50.0f);
                            }
                        }
                    }
                }

                // After the laser, phase becomes 5 and wraps to 0 here on the next frame, so the
                // attack cycle repeats. Phase -1 matches none of the branches below.
                if (phase >= 5)
                {
                    phase = 0;
                }

                // Phases 0 and 2 steer toward cam+1280, past the right edge. Crossing cam+800
                // advances the phase and zeroes the target timer for the next phase.
                if (phase == 0 || phase == 2)
                {
                    moveToTarget = new Vector2(CameraLoc.X + 1280, 310);

                    if (Location.X >= CameraLoc.X + 800)
                    {
                        phase++;
                        switchTargetTime = 0;
                    }
                }
                else if (phase == 1)
                {
                    // The target alternates on a 6 s cycle: y 270 for the first 3 s, then y 380.
                    // On the first frame at or after 6 s the third branch zeroes the timer.
                    switchTargetTime += time;

                    if (switchTargetTime < 3)
                    {
                        moveToTarget = new Vector2(CameraLoc.X + 250, 270);
                        
                    }
                    else if (switchTargetTime < 6)
                    {
                        moveToTarget = new Vector2(CameraLoc.X + 250, 380);
                    }
                    else if (switchTargetTime < 9)
                    {
                        switchTargetTime = 0;
                    }

                    // The spit attack starts once the head is within 300 px of the camera's left
                    // edge. The eggAttack latch keeps eggCount from being refilled.
                    if (Location.X <= CameraLoc.X + 300 )
                    {
                        if (!eggAttack)
                        {
                            eggAttack = true;
                            eggCount = 4;
                        }
                        
                    }

                    // Ends the phase after all four eggs are spat. The egg code leaves eggCount at
                    // 0 for this check on the next frame.
                    if (eggCount <= 0)
                    {
                        if (eggAttack)
                        {
                            eggAttack = false;
                            phase++;
                        }
                        
                    }
                }
                else if (phase == 3)
                {
                    switchTargetTime += time;

                    if (switchTargetTime < 3)
                    {
                        moveToTarget = new Vector2(CameraLoc.X + 350, 240);

                    }
                    else if (switchTargetTime < 6)
                    {
                        moveToTarget = new Vector2(CameraLoc.X + 200, 380);
                    }
                    else if (switchTargetTime < 9)
                    {
                        switchTargetTime = 0;
                    }

                    
                    // Same pattern as the eggs: the first time the head is within 400 px of the
                    // left edge it queues three homing shots, and the phase ends when all are
                    // spent.
                    if (Location.X <= CameraLoc.X + 400 && !wizTime)
                    {
                        wizTime = true;
                        wizShots = 3;
                    }

                    if (wizShots <= 0)
                    {
                        if (wizTime)
                        {
                            wizTime = false;
                            phase++;
                        }
                        
                    }
                }
                else if (phase == 4)
                {
                    // The head approaches cam+700 until it passes cam+550. From then on it holds a
                    // target of cam+500 while the laser runs. shootLaser is cleared by the laser
                    // code.
                    if (!shootLaser)
                    {
                        moveToTarget = new Vector2(Game1.instance.mainCamera.CameraPosition.X + 700, 240);
                    }

                    if (Location.X >= CameraLoc.X + 550)
                    {
                        shootLaser = true;
                    }

                    if(shootLaser){
                        moveToTarget = new Vector2(Game1.instance.mainCamera.CameraPosition.X + 500, 240);
                    }
                }

                // Opening the mouth: the jaws open at 60 degrees per second up to 50, which takes
                // about 0.83 s. The fangs unfold at 400 degrees per second once their jaw passes
                // 10, from -90 to 0 in 0.225 s.
                if (needOpenMouth)
                {
                    lowJawAngle += 60 * time;
                    if (lowJawAngle > 50)
                    {
                        lowJawAngle = 50;
                    }

                    topJawAngle += 60 * time;
                    if (topJawAngle > 50)
                    {
                        topJawAngle = 50;
                        mouthOpen = true;
                    }

                    if (topJawAngle > 10)
                    {
                        topFangAngle += 400 * time;
                        if (topFangAngle > 0)
                        {
                            topFangAngle = 0;
                        }
                    }

                    if (lowJawAngle > 10)
                    {
                        lowFangAngle += 400 * time;
                        if (lowFangAngle > 0)
                        {
                            lowFangAngle = 0;
                            
                        }
                    }
                }
                else
                {
                    // Closing is faster, at 150 degrees per second, about 0.33 s from fully open.
                    // The fangs fold back once their jaw drops below 30, and mouthOpen clears only
                    // when the top jaw reaches 0.
                    lowJawAngle -= 150 * time;
                    if (lowJawAngle < 0)
                    {
                        lowJawAngle = 0;
                    }

                    topJawAngle -= 150 * time;
                    if (topJawAngle < 0)
                    {
                        topJawAngle = 0;
                        mouthOpen = false;
                    }

                    if (topJawAngle < 30)
                    {
                        topFangAngle -= 400 * time;
                        if (topFangAngle < -90)
                        {
                            topFangAngle = -90;
                        }
                    }

                    if (lowJawAngle < 30)
                    {
                        lowFangAngle -= 400 * time;
                        if (lowFangAngle < -90)
                        {
                            lowFangAngle = -90;
                        }
                    }
                }


                // Egg cycle: wait more than 1 s with the mouth shut, open it, spit one egg once it
                // is fully open, close it, and reset the wait.
                if (eggAttack)
                {
                    if (eggCount > 0 && eggTime > 1)
                    {
                        needOpenMouth = true;

                        if (mouthOpen && shootEgg)
                        {
                            // An egg is spat only while Y is at least 240; higher up, the mouth
                            // stays open and the egg waits. The aim is -15 degrees at or below 310
                            // and 15 between 240 and 310.
                            if (Location.Y >= 240)
                            {
                                if (Location.Y >= 310)
                                {
                                    shootAngle = -15;
                                }
                                else
                                {
                                    shootAngle = 15;
                                }

                                shootEgg = false;
                                eggCount--;

                                 // The egg starts 10*scale below the head's center, the same point
                                 // the laser bullets use.
                                 oSnakeEgg tempEgg = new oSnakeEgg();
                                 tempEgg.Location = new Vector2(Location.X, (Location.Y + 10 * scale));
                                 tempEgg.angle = shootAngle;
                                 tempEgg.speed = 350 * scale;
                                 tempEgg.gravity = 0;
                                 tempEgg.facing = 1;

                                 tempEgg.power = new Vector2(40 * scale, -50 * scale);
                                 Core.GameObjects.AddGameObject<oSnakeEgg>(ref tempEgg, Layer);

                                 Game1.SFX.Play(Game1.SFX.snakeBossEggSpit);

                                // Spit spray: fifteen particles fanned from shootAngle - 25 in 3
                                // degree steps, ending at shootAngle + 17.
                                for (int i = 0; i < 15; i++)
                                {
                                    pParticle tempParticle = new pParticle();
                                    tempParticle.Location = new Vector2(Location.X + 10 * scale, Location.Y + 10 * scale);
                                    tempParticle.sheet = Game1.instance.objects16x16;
                                    tempParticle.spriteSeq = 11;
                                    tempParticle.angle = shootAngle - 25 + (3 * i);
                                    tempParticle.speed = Core.RandomFloat(180, 240) * scale;
                                    tempParticle.alpha = 275;
                                    tempParticle.alphaDecay = Core.RandomFloatRange(300,375);

                                    int ParticleIndex = Core.GameObjects.AddGameObject<pParticle>(ref tempParticle, Layer);

                                    Game1.instance.particleCollection.GameObjectsList[ParticleIndex].sprite.HorzFlip = Core.RandomChance(50.0f);
                                    Game1.instance.particleCollection.GameObjectsList[ParticleIndex].sprite.VertFlip = Core.RandomChance(50.0f);

                                }
                               
                            }
                            
                        }

                        // Runs on every open-mouth frame. It only acts after an egg has cleared
                        // shootEgg, and then it closes the mouth and restarts the wait.
                        if (!shootEgg)
                        {
                            needOpenMouth = false;
                            eggTime = 0;
                        }

                    }
                    else
                    {
                        // Also runs once eggCount reaches 0, which is why shootEgg and eggTime
                        // keep changing after the last egg.
                        eggTime +=  time;
                        shootEgg = true;
                    }

                }
               

                if (shootLaser)
                {
                    needOpenMouth = true;
                    chargeTime += time;

                    // Fires only with the mouth fully open and at least 1.5 s of chargeTime.
                    // Because chargeTime is shared with the wizard hold, it may already hold time
                    // from the last wizard shot when the laser starts.
                    if (mouthOpen && chargeTime >= 1.5f)
                    {
                        // The charge loop is stopped on every firing frame. drawCharge is still
                        // true only on the first firing frame, so the laser loop starts only once.
                        Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);

                        if (drawCharge)
                        {
                            Game1.instance.laserSFX = Game1.SFX.PlayLooping(Game1.SFX.snakeBossFireLaser, XNAToMonoGameSupport.MasterVolume.SoundEffectVolume);
                        }

                        drawCharge = false;
                        drawBlast = true;
                        // After 0.5 s at a fixed angle the aim sweeps at 20 degrees per second.
                        // Going from 0 to 70 takes 3.5 s, so one laser fires for about 4 s, which
                        // at one bullet per 0.04 s is roughly 100 bullets.
                        shootStraightTime += time;
                        if (shootStraightTime >= 0.5f)
                        {
                            shootAngle += 20 * time;
                        }
                        shotTime -= time;

                        if (shotTime <= 0)
                        {
                            shotTime = 0.04f;

                            oShot tempShot = new oShot();
                            tempShot.Location = new Vector2(Location.X, Location.Y + 10 * scale);
                            tempShot.angle = shootAngle;
                            tempShot.speed = 550 * scale;
                            // The bullet inherits the head's vertical speed, so it leaves moving
                            // with the head.
                            tempShot.vspeed = this.vspeed;
                            tempShot.gravity = 0;
                            tempShot.facing = 1;
                            tempShot.sheet = Game1.instance.objects32x32;
                            tempShot.dust = true;
                            tempShot.spriteSeq = 5;

                            tempShot.power = new Vector2(40 * scale, -50 * scale);
                            tempShot.CollisionBox = new BoundingBox2D(-8 * scale, -8 * scale, 8 * scale, 8 * scale);
                            Core.GameObjects.AddGameObject<oShot>(ref tempShot, Layer);
                        }

                        // Reaching 70 degrees ends the laser. The aim and flags are reset, the
                        // laser sound is stopped, and phase becomes 5, which wraps to 0 next
                        // frame.
                        if (shootAngle >= 70)
                        {
                            needOpenMouth = false;
                            shootStraightTime = 0;
                            shootLaser = false;
                            phase++;
                            shootAngle = 0;
                            drawBlast = false;

                            Game1.SFX.StopLoopingSound(ref Game1.instance.laserSFX);
                        }
                    }
                    else
                    {
                        // While charging, the glow and charge sound start once the top jaw has
                        // opened 25 degrees. The !drawCharge check starts the sound only once.
                        if (topJawAngle >= 25)
                        {
                            if (!drawCharge)
                            {
                                Game1.instance.chargeSFX = Game1.SFX.PlayLooping(Game1.SFX.snakeBossCharge, XNAToMonoGameSupport.MasterVolume.SoundEffectVolume);
                            }
                            
                            drawCharge = true;

                        }
                    }
                    
                }

                // Wizard attack: each shot plays charge animation 5, spawns a homing shot held at
                // the wizard, waits 1 s, then plays launch animation 7 and releases the shot.
                if (wizShots > 0)
                {
                    needOpenMouth = true;

                    if (mouthOpen)
                    {
                        drawWiz = true;

                        if (!shotReady)
                        {
                            // Starts a charge when the wizard is not already in sequence 5. After
                            // a launch the sequence is 7, so the next queued shot restarts here.
                            if (wizard.AnimationSequence != 5)
                            {
                                chargeTime = 0;
                                
                                Game1.instance.chargeSFX = Game1.SFX.PlayLooping(Game1.SFX.fanaticCharge, XNAToMonoGameSupport.MasterVolume.SoundEffectVolume);

                                wizard.RunAnimation(5);
                            }

                            // When the charge animation ends, the ray effect starts spinning and
                            // growing and the shot is spawned.
                            if (!wizard.IsAnimating())
                            {
                                effectRotateSpeed = 270;
                                effectTargetSize = 1.0f;
                                shotReady = true;
                                wizard.RunAnimation(6);

                                oReflectHomingShot tempShot = new oReflectHomingShot();
                                // The shot spawns at the wizard origin minus (4, 32)*scale, the
                                // same point it is held at below. It aims at the player's point
                                // 9*scale above their Location.
                                tempShot.Location = new Vector2(Location.X + wizard.SpriteTransform.Origin.X - 4*scale, Location.Y + wizard.SpriteTransform.Origin.Y - 32*scale);
                                tempShot.angle = MathHelper.ToDegrees((float)Math.Atan2(playerLoc.Y - 9 * scale - tempShot.Location.Y, playerLoc.X - tempShot.Location.X));
                                tempShot.turnRate = 15;
                                tempShot.CollisionBox = new BoundingBox2D(-6 * scale, -6 * scale, 6 * scale, 6 * scale);
                                tempShot.sheet = Game1.instance.objects32x32;
                                tempShot.spriteSeq = 14;
                                tempShot.power = new Vector2(40 * scale, -60 * scale);
                                tempShot.enemyLocSource = myImpact;
                                tempShot.damage = 2;
                                myShot = Core.GameObjects.AddGameObject<oReflectHomingShot>(ref tempShot, Layer);

                            }
                        }
                        else if (shotReady)
                        {
                            // The hold lasts until chargeTime, zeroed at the charge start, reaches
                            // 1 s.
                            chargeTime += time;

                            if (myShot != -1)
                            {
                                Game1.instance.reflectHomingCollection.GameObjectsList[myShot].target = new Vector2(Location.X + (wizard.SpriteTransform.Origin.X - (4 * scale)), Location.Y + (wizard.SpriteTransform.Origin.Y - (32 * scale)));
                            }
                                

                            if (chargeTime >= 1)
                            {
                                // The check on sequence 7 makes the launch run once per shot. The
                                // launch re-aims the shot from its current position, because the
                                // head has moved during the hold.
                                if (wizard.AnimationSequence != 7)
                                {
                                    Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);
                                    wizard.RunAnimation(7);
                                    Game1.SFX.Play(Game1.SFX.wizSmallShot);
                                    Game1.instance.reflectHomingCollection.GameObjectsList[myShot].launched = true;
                                    Game1.instance.reflectHomingCollection.GameObjectsList[myShot].speed = 250 * scale;
                                    Game1.instance.reflectHomingCollection.GameObjectsList[myShot].reflectable = true;
                                    Game1.instance.reflectHomingCollection.GameObjectsList[myShot].angle = MathHelper.ToDegrees((float)Math.Atan2(playerLoc.Y - 9 * scale - Game1.instance.reflectHomingCollection.GameObjectsList[myShot].Location.Y,
                                        playerLoc.X - Game1.instance.reflectHomingCollection.GameObjectsList[myShot].Location.X));
                                    myShot = -1;
                                    // Hides the ray at once instead of letting it fade.
                                    showEffect = false;
                                    effect.SpriteTransform.Scale = new Vector2(0, 0);
                                    effectTargetSize = 0;
                                    effectAlpha = 0;
                                }
                            }

                            // When the launch animation ends, the shot counts as spent. Clearing
                            // shotReady lets the next charge start on the next frame.
                            if (wizard.AnimationSequence == 7 && !wizard.IsAnimating())
                            {
                                wizShots--;
                                shotReady = false;
                            }
                        }
                    }

                    if (wizShots <= 0)
                    {
                        drawWiz = false;
                        needOpenMouth = false;
                    }
                }


                // Constant rightward drift of 80 px/s, not scaled. The steering below works on top
                // of it.
                Location.X += 80 * time;

                // The target is jittered by up to ±75 and ±40 every frame, so the head keeps
                // wobbling instead of settling.
                Vector2 NewLoc = new Vector2(moveToTarget.X + Core.RandomFloatRange(-75, 75), moveToTarget.Y + Core.RandomFloatRange(-40, 40));

                // Steering runs only while gravity is 0; dying sets gravity and turns it off.
                if (gravity == 0)
                {
                    // Acceleration limits. Right: 200*scale per second squared up to 200*scale.
                    // Left: 300*scale per second squared down to -100*scale. Vertical: ±150*scale
                    // per second squared capped at ±75*scale. With scale 2, top speeds are 400
                    // px/s right and 200 px/s left before the drift is added.
                    if (Location.X < NewLoc.X)
                    {
                        hspeed += 200 * scale * time;

                        if (hspeed > 200 * scale)
                        {
                            hspeed = 200 * scale;
                        }

                    }

                    if (Location.X > NewLoc.X)
                    {
                        hspeed -= 300 * scale * time;

                        if (hspeed < -100 * scale)
                        {
                            hspeed = -100 * scale;
                        }

                    }

                    if (Location.Y < NewLoc.Y)
                    {
                        vspeed += 150 * scale * time;
                        if (vspeed > 75 * scale)
                        {
                            vspeed = 75 * scale;
                        }
                    }

                    if (Location.Y > NewLoc.Y)
                    {
                        vspeed -= 150 * scale * time;
                        if (vspeed < -75 * scale)
                        {
                            vspeed = -75 * scale;
                        }
                    }
                }

                // The dying head pays its points once, spins shootAngle at 180 degrees per second
                // (270 after the bounce), and falls under gravity.
                if (dieNow)
                {
                    if (points > 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;

                        pScoreItem tempPoint = new pScoreItem();
                        tempPoint.points = points;
                        tempPoint.Location = Location;

                        Core.GameObjects.AddGameObject<pScoreItem>(ref tempPoint, Layer);
                        points = 0;
                    }
                    shootAngle += 180 * time;

                    if (deathBounce)
                    {
                        shootAngle += 90 * time;
                    }
                    

                    gravity = 400 * scale;
                    hspeed = 80 * scale;
                    vspeed += gravity * time;

                    // Only the center point is tested against the tile layer. On the first solid
                    // hit the head is thrown up at 200*scale, once.
                    if (Layer.IsTileSolid((int)Location.X, (int)Location.Y, false) && !deathBounce)
                    {
                        vspeed = -200 * scale;
                        deathBounce = true;
                    }

                    // Falling below Y 800 ends the fight: the rules object's handyTrigger1 is set,
                    // the head is destroyed, and the death sound plays.
                    if (Location.Y > 800)
                    {
                       Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].handyTrigger1 = true;
                       Destroy = true;
                       Game1.SFX.Play(Game1.SFX.snakeBossDie);
                       
                    }

                }
                Location.X += hspeed * time;
                Location.Y += vspeed * time;
                

                wantAngle = MathHelper.ToDegrees((float)Math.Atan2(target.Y-(12.5f * scale) - Location.Y, target.X - Location.X));
                wantAngle = (wantAngle + 360) % 360;

                // The head faces its attack aim while spitting, firing the laser or dying, and
                // levels out to 0 otherwise.
                if (shootLaser || eggAttack || dieNow)
                {
                    wantAngle = shootAngle;
                }
                else
                {
                    wantAngle = 0;
                }
                // The head turns toward wantAngle at turnRate degrees per second. If a step flips
                // the sign of the difference, it would overshoot, so the angle snaps to wantAngle.
                // For example, at 45 degrees per second and 1/60 s the step is 0.75 degrees.
                float diffAngle = Helper.AngleDifference(wantAngle, angle);
                if (dieNow)
                {
                    turnRate = 360;
                }
                if (diffAngle != 0)
                {
                    float newangle = angle + (turnRate * (diffAngle > 0 ? -1 : 1)) * time;
                    // Adding 360 before the modulo keeps a slightly negative result, such as
                    // -0.75, in range as 359.25.
                    newangle = (newangle + 360) % 360;

                    float newDiffAngle = Helper.AngleDifference(wantAngle, newangle);
                    if (diffAngle > 0 && newDiffAngle < 0 || diffAngle < 0 && newDiffAngle > 0)
                    {
                        newangle = wantAngle;
                    }

                    angle = newangle;
                }



                // The rear joint is myEnd.X rotated by angle. At angle 0 with scale 2 it lies 22
                // px left of Location, and the first segment aims at it.
                myAdjustedEnd = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(angle)) * myEnd.X, Location.Y + (float)Math.Sin(MathHelper.ToRadians(angle)) * myEnd.X);

                // Moves along the heading by speed, after the velocity step.
                Location.X += (float)Math.Cos(MathHelper.ToRadians(angle)) * speed * time;
                Location.Y += (float)Math.Sin(MathHelper.ToRadians(angle)) * speed *time;

                // Keeps the boss meter in step with hp, including damage dealt to segments through
                // master.
                Game1.instance.bossMeterCollection.GameObjectsList[myMeter].hp = hp;
            }
            else
            {
                // A marked segment plays the explosion sound, spawns the same two particle bursts
                // as the head's death, and destroys itself.
                if (dieNow)
                {
                    Game1.SFX.Play(Game1.SFX.bombSplode);

                    int particles = 10;

                    for (int i = 0; i < particles; i++)
                    {
                        float offset = Core.RandomFloat(0, particles / 360);


                        pParticle tempParticle = new pParticle();
                        tempParticle.sheet = Game1.instance.objects16x16;
                        tempParticle.spriteSeq = 34;
                        tempParticle.angle = (360 / particles) * i + offset;
                        tempParticle.speed = Core.RandomFloat(55, 70) * scale;

                        if (i == particles-1)
                        {
                            tempParticle.Location = Location;
                        }
                        else
                        {
                            tempParticle.Location = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(tempParticle.angle)) * Core.RandomFloat(5, 18), Location.Y + (float)Math.Sin(MathHelper.ToRadians(tempParticle.angle)) * Core.RandomFloat(5, 18));
                        }
                        tempParticle.alpha = 255;
                        tempParticle.dieAfterAnimating = true;
                        int ParticleIndex = Core.GameObjects.AddGameObject<pParticle>(ref tempParticle, Layer);
                        Game1.instance.particleCollection.GameObjectsList[ParticleIndex].sprite.HorzFlip = Core.RandomChance(50.0f);
                        Game1.instance.particleCollection.GameObjectsList[ParticleIndex].sprite.VertFlip = Core.RandomChance(50.0f);
                    }

                    for (int i = 0; i < 15; i++)
                    {
                        pParticle tempParticle = new pParticle();
                        tempParticle.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5), Location.Y - 24);
                        tempParticle.sheet = Game1.instance.objects16x16;
                        tempParticle.spriteSeq = 11;
                        tempParticle.angle = 240 + 4 * i;
                        tempParticle.speed = Core.RandomFloat(40, 60) * scale;
                        tempParticle.alpha = 275;
                        tempParticle.alphaDecay = Core.RandomFloatRange(250, 350);
                        int ParticleIndex = Core.GameObjects.AddGameObject<pParticle>(ref tempParticle, Layer);

                        Game1.instance.particleCollection.GameObjectsList[ParticleIndex].sprite.HorzFlip = Core.RandomChance(50.0f);
                        Game1.instance.particleCollection.GameObjectsList[ParticleIndex].sprite.VertFlip = Core.RandomChance(50.0f);
                    }

                    Destroy = true;
                }
                

                // The predecessor is myTailArray[partNum - 1] of the head. For example, with the
                // head at index 0 and segments at 1 to 14, segment 5 follows index 4.
                Vector2 tEnd = Game1.instance.snakeBossCollection.GameObjectsList[Game1.instance.snakeBossCollection.GameObjectsList[master].myTailArray[partNum - 1]].myEnd;
                Vector2 tLoc = Game1.instance.snakeBossCollection.GameObjectsList[Game1.instance.snakeBossCollection.GameObjectsList[master].myTailArray[partNum - 1]].Location;
                float tAngle = Game1.instance.snakeBossCollection.GameObjectsList[Game1.instance.snakeBossCollection.GameObjectsList[master].myTailArray[partNum - 1]].angle;

                float newAngle = MathHelper.ToDegrees((float)Math.Atan2((tLoc.Y + tEnd.Y) - Location.Y, (tLoc.X + tEnd.X) - Location.X));

                

                // The segment aims at its predecessor's rear joint as computed in that part's last
                // Update.
                Vector2 tTarget = Game1.instance.snakeBossCollection.GameObjectsList[Game1.instance.snakeBossCollection.GameObjectsList[master].myTailArray[partNum - 1]].myAdjustedEnd;

                newAngle = MathHelper.ToDegrees((float)Math.Atan2(tTarget.Y - Location.Y, tTarget.X - Location.X));

                // target is the point myFront.X back from that joint, along the line from this
                // segment to the joint, so the segment's front meets the joint.
                target = new Vector2(tTarget.X - (float)Math.Cos(MathHelper.ToRadians(newAngle)) * myFront.X, tTarget.Y - (float)Math.Sin(MathHelper.ToRadians(newAngle)) * myFront.X);

              
                tAngle = (newAngle + 360) % 360;

                // Turn speed grows with misalignment: 15 * min(|diff|/720, 1) + 1 degrees per
                // second. For example, a 90 degree difference gives 15 * 0.125 + 1 = 2.875 degrees
                // per second, and the speed is never below 1.
                float AngModifier = 45;
                float MaxAngDif = 720.0f;
                float LowEndVal = 15;
                float HighEndVal = 1;

                float diffAngle = Helper.AngleDifference(tAngle, angle);
                float diffTran = Math.Abs(diffAngle / MaxAngDif);
                if (diffTran > 1)//clamp it to 0-1
                    diffTran = 1;
                AngModifier = LowEndVal * diffTran + HighEndVal;

                // Same overshoot snap as the head's turn, but toward the direction of the joint.
                if (diffAngle != 0)
                {
                    float newangle = this.angle + (AngModifier * (diffAngle > 0 ? -1 : 1)) * time;
                    newangle = (newangle + 360) % 360;

                    float newDiffAngle = Helper.AngleDifference(tAngle, newangle);
                    if (diffAngle > 0 && newDiffAngle < 0 || diffAngle < 0 && newDiffAngle > 0)
                    {
                        newangle = tAngle;
                    }

                    this.angle = newangle;
                }

                myAdjustedEnd = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(angle)) * myEnd.X, Location.Y + (float)Math.Sin(MathHelper.ToRadians(angle)) * myEnd.X);
                Vector2 myTarget = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(angle)) * myFront.X, Location.Y + (float)Math.Sin(MathHelper.ToRadians(angle)) * myFront.X);

                // Placement uses angle 0, not the segment's own angle. X = target.X + 14*scale -
                // 18*scale = target.X - 4*scale, and Y = target.Y because myFront.Y and sin 0 are
                // 0. With scale 2 the segment sits 8 px left of target.
                Location.X = target.X + myFront.X - (float)Math.Cos(MathHelper.ToRadians(0)) * 18 * scale;
                Location.Y = target.Y + myFront.Y - (float)Math.Sin(MathHelper.ToRadians(0)) * 18 * scale;

                // Drags the platform at myPlatform to the top edge of this segment's box, at
                // (Location.X, Location.Y - 14*scale).
                Vector2 tPlatTarget = new Vector2(Location.X, Location.Y + CollisionBox.Y1);
                Game1.instance.platCollection.GameObjectsList[myPlatform].forceTarget = tPlatTarget;
            }

            // The hitbox follows this part's final position for the frame.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            if (head)
            {
                if (!dieNow)
                {
                    // Mirrors the mouth vertically while the head faces into (90, 270]. While
                    // dying the flip is frozen, so the spin does not flicker it.
                    if ((angle > 90 && angle <= 270))
                    {
                        topJaw.VertFlip = true;
                        lowerJaw.VertFlip = true;
                        topFang.VertFlip = true;
                        lowerFang.VertFlip = true;
                    }
                    else
                    {
                        topJaw.VertFlip = false;
                        lowerJaw.VertFlip = false;
                        topFang.VertFlip = false;
                        lowerFang.VertFlip = false;
                    }
                }
                

                wizard.HorzFlip = true;

                // Centers the ray on the wizard's shot point, offset (6, 32)*scale from the wizard
                // origin.
                effect.SpriteTransform.Origin = new Vector2(wizard.SpriteTransform.Origin.X - (6 * scale), wizard.SpriteTransform.Origin.Y - (32 * scale));
                effect.SpriteTransform.Rotation += effectRotateSpeed * time;
                effect.SpriteTransform.Rotation = (effect.SpriteTransform.Rotation + 360) % 360;

                // The top jaw turns by -topJawAngle and the lower jaw by +lowJawAngle. The sign
                // reverses when mirrored, so the jaws always open apart. SetBoundingBox resets
                // BoundingBox here, and each later sprite expands it.
                topJaw.SpriteTransform.Rotation = angle - (topJawAngle * (topJaw.VertFlip ? -1 : 1));
                topJaw.Update();
                topJaw.SetBoundingBox(ref BoundingBox);

                lowerJaw.SpriteTransform.Rotation = angle + (lowJawAngle * (lowerJaw.VertFlip ? -1 : 1));
                lowerJaw.Update();
                lowerJaw.ExpandBoundingBox(ref BoundingBox);

                // The blast sits 22*scale out along shootAngle and 9*scale down. The charge glow
                // uses 16*scale out and 7*scale down.
                blast.SpriteTransform.Origin.X = (float)Math.Cos(MathHelper.ToRadians(shootAngle)) * 22 * scale;
                blast.SpriteTransform.Origin.Y = ((float)Math.Sin(MathHelper.ToRadians(shootAngle)) * 22 * scale) + 9 * scale;
                blast.SpriteTransform.Rotation = shootAngle;
                blast.Update();
                blast.ExpandBoundingBox(ref BoundingBox);

                charge.SpriteTransform.Origin.X = (float)Math.Cos(MathHelper.ToRadians(shootAngle)) * 16 * scale;
                charge.SpriteTransform.Origin.Y = ((float)Math.Sin(MathHelper.ToRadians(shootAngle)) * 16 * scale) + 7 * scale;
                charge.SpriteTransform.Rotation = shootAngle;
                charge.SpriteTransform.Scale = new Vector2(1.2f, 1.2f);
                charge.Update();
                charge.ExpandBoundingBox(ref BoundingBox);

                // Each fang is pinned 36*scale out along its jaw's rotation, the jaw tip, and then
                // turned further by its own fang angle.
                topFang.SpriteTransform.Origin.X = (float)Math.Cos(MathHelper.ToRadians(topJaw.SpriteTransform.Rotation)) * 36 * scale;
                topFang.SpriteTransform.Origin.Y = (float)Math.Sin(MathHelper.ToRadians(topJaw.SpriteTransform.Rotation)) * 36 * scale;
                topFang.SpriteTransform.Rotation = topJaw.SpriteTransform.Rotation - (topFangAngle * (topJaw.VertFlip ? -1 : 1));
                topFang.Update();
                topFang.ExpandBoundingBox(ref BoundingBox);

                lowerFang.SpriteTransform.Origin.X = (float)Math.Cos(MathHelper.ToRadians(lowerJaw.SpriteTransform.Rotation)) * 36 * scale;
                lowerFang.SpriteTransform.Origin.Y = (float)Math.Sin(MathHelper.ToRadians(lowerJaw.SpriteTransform.Rotation)) * 36 * scale;
                lowerFang.SpriteTransform.Rotation = lowerJaw.SpriteTransform.Rotation + (lowFangAngle * (lowerJaw.VertFlip ? -1 : 1));
                lowerFang.Update();
                lowerFang.ExpandBoundingBox(ref BoundingBox);

                // The wizard fades in at 600 per second to 200, about a third of a second, and
                // fades out at 900 per second.
                if (drawWiz)
                {
                    wizAlpha += 600f * time;
                    if (wizAlpha > 200)
                    {
                        wizAlpha = 200;
                    }
                }
                else
                {
                    wizAlpha -= 900 * time;
                    if (wizAlpha < 0)
                    {
                        wizAlpha = 0;
                    }
                }

                // The clamps above keep wizAlpha between 0 and 200, so the byte cast keeps the
                // value.
                wizard.TintColor.A = (byte)wizAlpha;

                wizard.TintColor.B = 230;
                wizard.TintColor.G = 230;
                wizard.TintColor.R = 20;

                wizard.SpriteTransform.Origin.X = 36 * scale;
                wizard.SpriteTransform.Origin.Y = 18 * scale;

                wizard.Update();
                wizard.ExpandBoundingBox(ref BoundingBox);

                // While below target size, the ray grows 2 per second, reaching 1 in 0.5 s, and
                // its alpha rises 600 per second. Once at target, alpha falls 400 per second. At 0
                // the scale and target reset, so the ray stays hidden until the next shot raises
                // the target.
                if (effect.SpriteTransform.Scale.X < effectTargetSize)
                {
                    if (effectAlpha < 255)
                    {
                        effectAlpha += 600 * time;

                        if (effectAlpha > 255)
                        {
                            effectAlpha = 255;
                        }
                    }
                    
                    effect.SpriteTransform.Scale.X += 2 * time;
                    effect.SpriteTransform.Scale.Y += 2 * time;

                    if (effect.SpriteTransform.Scale.X > effectTargetSize)
                    {
                        effect.SpriteTransform.Scale.X = effectTargetSize;
                    }

                    if (effect.SpriteTransform.Scale.Y > effectTargetSize)
                    {
                        effect.SpriteTransform.Scale.Y = effectTargetSize;
                    }
                }
                else
                {
                    if (effectAlpha > 0)
                    {
                        effectAlpha -= 400 * time;
                        if (effectAlpha < 0)
                        {
                            effectAlpha = 0;
                            effect.SpriteTransform.Scale = new Vector2(0, 0);
                            effectTargetSize = 0;
                        }
                    }
                    
                }

                // Runs after the head's final move this frame, so a held homing shot stays on the
                // wizard.
                if (myShot != -1)
                {
                    Game1.instance.reflectHomingCollection.GameObjectsList[myShot].target = new Vector2(Location.X + (wizard.SpriteTransform.Origin.X - (4 * scale)), Location.Y + (wizard.SpriteTransform.Origin.Y - (32 * scale)));
                }
            }
            else
            {
                if (!(angle > 90 && angle <= 270))
                {
                    body.VertFlip = false;
                }

                // The segment body is drawn rotated to its heading, and its BoundingBox is rebuilt
                // from the sprite alone.
                body.SpriteTransform.Rotation = angle;
                body.Update();
                body.SetBoundingBox(ref BoundingBox);
            }
        }

        /// <summary>
        /// Shifts the part left by xDist. myAdjustedEnd moves too, so the segment behind keeps
        /// aiming at the shifted joint. Teleport keeps the collision sweep from treating the jump
        /// as movement.
        /// </summary>
        public void snakeWrap(float xDist)
        {
            this.Location.X -= xDist;
            myAdjustedEnd.X -= xDist;
            this.Teleport = true;
        }

        /// <summary>
        /// Draw order, back to front: blast, charge, ray copies, fangs, lower jaw, top jaw, wizard.
        /// So the jaws cover the fang roots and the wizard covers the jaws.
        /// </summary>
        void Draw()
        {
            if (head)
            {
               if (drawBlast) blast.Draw();
               if (drawCharge) charge.Draw();
                Color colorModifier = Color.White;
                colorModifier.R = 140;
                colorModifier.G = 179;
                colorModifier.B = 144;
                effect.TintColor = colorModifier;

                // Draws the ray four times, each 90 degrees further round. The four additions
                // total 360 per Draw, and Update reduces Rotation modulo 360.
                for (int i = 0; i <= 3; i++)
                {
                    effect.TintColor.A = (byte)effectAlpha;
                    effect.SpriteTransform.Rotation += 90;
                    effect.Draw();
                }

                topFang.Draw();
                lowerFang.Draw();

                lowerJaw.Draw();
                topJaw.Draw();
                wizard.Draw();
            }
            else
            {
                body.Draw();
            }

            BoundingBox2D DrawBox = this.CollisionBox + Display.LocalLocation.Value;
        }

        /// <summary>
        /// Handles a contact reported by the collision system. Only the branch for the other
        /// object's type can match, and handled stops any further contact until the next Update.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
                return;

            if (GameObject.GetType() == typeof(oSwordBox) && !hit)
            {
                // A sword hit needs a hurtful swing, an attackNum different from the last sword
                // hit, and no immunity. It does not set hit, so only the 0.1 s noHitTime spaces
                // sword hits.
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && noHitTime <= 0)
                {
                    noHitTime = 0.1f;

                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                    Game1.SFX.Play(Game1.SFX.enemyHit);


                    Vector2 StarLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                    oHitStar tempStar = new oHitStar();
                    tempStar.Location = StarLoc;
                    Core.GameObjects.AddGameObject<oHitStar>(ref tempStar, Layer);

                    handled = true;

                    // Damage to a segment goes to the head through master, so every part shares
                    // one health pool.
                    if (head)
                    {
                        hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                    }
                    else
                    {
                        Game1.instance.snakeBossCollection.GameObjectsList[master].hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                    }
                    
                }
            }

            if (GameObject.GetType() == typeof(oTinyB) && !hit)
            {
                if (!Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                {
                    // The head stops hurting the player once its hp is gone; segments always hurt
                    // on contact.
                    if (head ? hp > 0 : true)
                    {
                        handled = true;
                        Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    }
                }
            }

            if (GameObject.GetType() == typeof(oCat) && !hit)
            {
                // The cat is only knocked back while it is being ridden.
                if (Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                {
                    if (head ? hp > 0 : true)
                    {
                        handled = true;
                        Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    }
                }
            }

            if (GameObject.GetType() == typeof(oBee) && !hit)
            {
                // This check uses this part's own hp. In this file Initialize assigns hp only for
                // the head.
                if (hp > 0)
                {
                    if (Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                    {
                        handled = true;
                        Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    }
                }
            }

            // An impact counts only if its attackNum differs from the last impact taken and it is
            // not this part's own impact.
            if (GameObject.GetType() == typeof(oEnemyImpact) && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact)
            {
                // The other impact must be hurtful while this part's own impact is not, and this
                // part must be outside both the hit lockout and immunity.
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful == false && !dead && !this.hit && noHitTime <= 0)
                {
                    handled = true;

                    noHitTime = 0.1f;

                    if (head)
                    {
                        // An impact with sDamage 0 still removes 1 hp.
                        hp -= Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage != 0 ? Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage : 1;
                    }
                    else
                    {
                        Game1.instance.snakeBossCollection.GameObjectsList[master].hp -= Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage != 0 ? Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage : 1;
                    }

                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                    // Knockback points away from the impact. For example, an impact with power.X
                    // 80 to the left of this part gives hspeed 80 + resistX, and one to the right
                    // gives -80 - resistX.
                    hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * (this.Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1) + this.resistX * (this.Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1);
                    vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                    impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;

                    Vector2 StarLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                    oHitStar tempStar = new oHitStar();
                    tempStar.Location = StarLoc;
                    Core.GameObjects.AddGameObject<oHitStar>(ref tempStar, Layer);

                    // Starts the 0.2 s lockout that Update counts down.
                    hit = true;

                }
            }

        }

        /// <summary>
        /// Both loops are shared Game1 sounds, so they are stopped when this part is removed.
        /// </summary>
        void Kill()
        {
            Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);
            Game1.SFX.StopLoopingSound(ref Game1.instance.laserSFX);
        }
        #endregion

        #region IGameObject<oSnakeBoss> Interface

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
        /// Sets Teleport so the first UpdateWithCollisions does not sweep from a default position.
        /// OldLocation is taken after Initialize.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oSnakeBoss> ParentCollection, cLayer Layer)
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
            Kill();
        }

        /// <summary>
        /// Rewinding to OldLocation lets repeated CollisionStepMovement additions rebuild this
        /// frame's movement in Core.NumberOfCollisionSteps pieces, checking for collisions between
        /// them.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            // Restore OldLocation.
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            // Take a step towards where I want to go.
            Location += CollisionStepMovement;
        }

        /// <summary>
        /// Pushes the part out of solid tiles along the leading edges of its box. Each push
        /// restarts the check with the moved box. Then it hands the part to every collection type
        /// listed in CollideWithObjectTypes.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // Get the bounding box.
            BoundingBox2D BoundingBox = new BoundingBox2D(ref CollisionBox, ref Location);

            // Check for collisions with the tile map.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null)
            {
                // When there is no movement this frame there is no leading edge, so the tile check
                // is skipped.
                if (Location != OldLocation)
                {
                    // We've moved this generation.
                    cTileMap TileMap = Layer.TileMap;
                    cTileSet TileSet = TileMap.TileSet;

                    int TileWidth = TileSet.TileWidth;
                    int TileHeight = TileSet.TileHeight;

                    // CollisionLoop
                    bool RestartCollisionLoop = true;
                    // Repeats until a full pass resolves nothing; each resolution changes the box
                    // and therefore which tiles touch it.
                    while (RestartCollisionLoop)
                    {
                        // Calculate tiles to check
                        int StartTileX = (int)BoundingBox.X1 / TileWidth;
                        // Tile ranges come from the box edges, clamped to the map, so boxes partly
                        // off the map still check only valid tiles.
                        int StartTileY = (int)BoundingBox.Y1 / TileHeight;
                        int EndTileX = (int)BoundingBox.X2 / TileWidth;
                        int EndTileY = (int)BoundingBox.Y2 / TileHeight;

                        if (StartTileX < 0)
                            StartTileX = 0;
                        if (StartTileY < 0)
                            StartTileY = 0;
                        if (EndTileX >= TileMap.Width)
                            EndTileX = TileMap.Width - 1;
                        if (EndTileY >= TileMap.Height)
                            EndTileY = TileMap.Height - 1;

                        // Determine array size.
                        int SizeOfArray = ((EndTileY - StartTileY) + 1) + ((EndTileX - StartTileX) + 1);
                        // Leading edges add at most one column and one row of tiles. The shared
                        // Core.TilesToCheck buffer is only ever enlarged.
                        if (Core.TilesToCheck.Length < SizeOfArray)
                        {
                            Core.TilesToCheck = new Point[SizeOfArray];
                        }

                        // Fill the array.
                        int Index = 0;
                        // Only the column on the side the part is moving toward is checked.
                        if (CollisionStepMovement.X > 0)
                        {
                            // Add right tiles.
                            for (int TileY = StartTileY; TileY <= EndTileY; TileY++)
                            {
                                Core.TilesToCheck[Index++] = new Point(EndTileX, TileY);
                            }
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            // Add left tiles.
                            for (int TileY = StartTileY; TileY <= EndTileY; TileY++)
                            {
                                Core.TilesToCheck[Index++] = new Point(StartTileX, TileY);
                            }
                        }

                        if (CollisionStepMovement.Y > 0)
                        {
                            // Add down tiles, skipping the corner tile already added horizontally.
                            int XStart = CollisionStepMovement.X >= 0 ? StartTileX : StartTileX + 1;
                            // When the part also moves horizontally, the corner tile is already in
                            // the column, so the row leaves it out to avoid checking it twice.
                            int XEnd = CollisionStepMovement.X <= 0 ? EndTileX : EndTileX - 1;

                            for (int TileX = XStart; TileX <= XEnd; TileX++)
                            {
                                Core.TilesToCheck[Index++] = new Point(TileX, EndTileY);
                            }
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            // Add up tiles, skipping the corner tile already added horizontally.
                            int XStart = CollisionStepMovement.X >= 0 ? StartTileX : StartTileX + 1;
                            int XEnd = CollisionStepMovement.X <= 0 ? EndTileX : EndTileX - 1;

                            for (int TileX = XStart; TileX <= XEnd; TileX++)
                            {
                                Core.TilesToCheck[Index++] = new Point(TileX, StartTileY);
                            }
                        }

                        // Start Checking
                        RestartCollisionLoop = false;

                        // The loop stops at the first resolved tile, because RestartCollisionLoop
                        // is set and the outer loop rebuilds the list.
                        for (int ArrayIndex = 0; ArrayIndex < Index && RestartCollisionLoop == false; ArrayIndex++)
                        {
                            int TileX = Core.TilesToCheck[ArrayIndex].X;
                            int TileY = Core.TilesToCheck[ArrayIndex].Y;
     

                            // Check For Collision.                            
                            if (TileMap.Map[TileX, TileY].TileID != cTileMap.BLANK_TILE)
                            {
                                // Get the tile info
                                eTileSolidity Solidity = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;

                                if (Solidity == eTileSolidity.Solid)
                                {
                                    // Yup, it's a solid tile

                                    // Setup depths, percentages, and intersection/center vars.
                                    float IntersectionX;
                                    float IntersectionY;


                                    // Determine intersections
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        // Negative overlap past the tile's left edge. For example,
                                        // a right edge at 70 against a tile starting at 64 gives
                                        // -6.
                                        IntersectionX = -(BoundingBox.X2 - TileX * TileWidth);
                                    }
                                    else
                                    {
                                        IntersectionX = ((TileX + 1) * TileWidth) - BoundingBox.X1;
                                    }

                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        IntersectionY = -(BoundingBox.Y2 - TileY * TileHeight);
                                    }
                                    else
                                    {
                                        IntersectionY = ((TileY + 1) * TileHeight) - BoundingBox.Y1;
                                    }

                                    // Overlap divided by step gives how many steps ago each face
                                    // was crossed; the smaller value is the face hit most
                                    // recently. For example, step (2, 4) with IntersectionX -3 and
                                    // IntersectionY -2 gives 1.5 and 0.5, so the part is pushed up
                                    // by 2.
                                    float NeedToMoveX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(IntersectionX / CollisionStepMovement.X);
                                    float NeedToMoveY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(IntersectionY / CollisionStepMovement.Y);

                                    // A face buried under a neighboring solid tile cannot be the
                                    // one hit, so that axis is taken out of the comparison.
                                    if (CollisionStepMovement.X != 0)
                                    {
                                        // I'm Moving Horizontally?
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            // I'm Moving Down?
                                            if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity BlockingTileSolidity = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;

                                                if (BlockingTileSolidity == eTileSolidity.Solid)
                                                {
                                                    // Oops, there is a solid tile blocking me hittng the side of this one.
                                                    NeedToMoveY = float.MaxValue;
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.Y < 0)
                                        {
                                            // I'm Moving Up?
                                            if (TileY + 1 < TileMap.Height && TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity BlockingTileSolidity = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;

                                                if (BlockingTileSolidity == eTileSolidity.Solid)
                                                {
                                                    // Oops, there is a solid tile blocking me hittng the side of this one.
                                                    NeedToMoveY = float.MaxValue;
                                                }
                                            }
                                        }
                                    }

                                    if (CollisionStepMovement.Y != 0)
                                    {
                                        // I'm Moving Vertically?
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            // I'm Moving Right?
                                            if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity BlockingTileSolidity = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;

                                                if (BlockingTileSolidity == eTileSolidity.Solid)
                                                {
                                                    // Oops, there is a solid tile blocking me hittng the side of this one.
                                                    NeedToMoveX = float.MaxValue;
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.X < 0)
                                        {
                                            // I'm Moving Left?
                                            if (TileX + 1 < TileMap.Width && TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity BlockingTileSolidity = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;

                                                if (BlockingTileSolidity == eTileSolidity.Solid)
                                                {
                                                    // Oops, there is a solid tile blocking me hittng the side of this one.
                                                    NeedToMoveX = float.MaxValue;
                                                }
                                            }
                                        }
                                    }

                                    // The bias pushes the box a little past the tile edge, so it
                                    // does not start the next pass touching the same tile.
                                    if (NeedToMoveX < NeedToMoveY)
                                    {                                        
                                        // Resolve horizontal collision
                                        Location.X += IntersectionX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    }
                                    else
                                    {                                       
                                        //Resolve vertical collision
                                        Location.Y += IntersectionY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    }

                                    RestartCollisionLoop = true;
                                    break;
                                }
                                else if (Solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && TileY == EndTileY)
                                {
                                    // Check for a prior collision on the bottom side.
                                    if (BoundingBox.Y2 - CollisionStepMovement.Y <= TileY * TileHeight)
                                    {
                                        // Horizontal Check
                                        float EndXLocation = (Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (BoundingBox.Y2 - TileY * TileHeight));

                                        // Back-projects the X position to where the bottom edge
                                        // crossed the tile top. The part lands only if its box
                                        // overlapped the tile horizontally at that moment and the
                                        // bottom edge was at or above the top the step before.
                                        // Rising or side entries fall through.
                                        if (EndXLocation + CollisionBox.X1 < (TileX + 1) * TileWidth && EndXLocation + CollisionBox.X2 > TileX * TileWidth)
                                        {
                                            // Resolve stop on top of tile.
                                            Location.Y = TileY * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                            RestartCollisionLoop = true;
                                        }
                                    }
                                }                                
                            }
                            
                        }

                        // See if I need to relocate the bounding box.
                        BoundingBox.Set(ref CollisionBox, ref Location);
                    }
                }
            }

            // Check for collisions with objects.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Each listed collection checks this part against its own objects on the same
                // layer. This is where Collide gets called.
                foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer<oSnakeBoss>(ref this, ObjectIndex, LayerIndex);
                }
            }
        }

        public void Internal_Update()
        {
            Update();
        }

        public void Internal_LateUpdate()
        {
            // Nothing to do here.
        }

        /// <summary>
        /// Runs Update, then turns the frame's displacement into collision steps. For example, a
        /// move of (30, -10) with 5 steps gives a step of (6, -2).
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            // Save where I am.
            OldLocation = Location;

            // Update
            Update();

            // If I want to teleport, force OldLocation to match.
            if (Teleport)
            {
                // A teleport is consumed here. OldLocation is moved to the new position, so the
                // jump produces a zero step.
                Teleport = false;
                OldLocation = Location;
            }

            // Calculate step movement.
            if (Location != OldLocation)
            {
                CollisionStepMovement = (Location - OldLocation) / Core.NumberOfCollisionSteps;
            }
            else
            {
                CollisionStepMovement = Vector2.Zero;
            }
        }

        public void Internal_Draw()
        {
            // Sprites draw relative to Display.LocalLocation, so it is set to this part's Location
            // before Draw.
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide(ref GameObject, ObjectIndex);
        }

        #endregion
    }
}
