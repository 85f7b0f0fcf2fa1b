/*
 * Runs a scripted boss: a snake made of one head part and a chain of body parts, all stored as
 * this struct in the same game-object collection. On its first update the head spawns 19 body
 * parts and records their collection indices in myTailArray. Each frame, every body part pulls
 * itself to 32*scale behind the part the array lists before it. The head steers toward
 * moveToTarget through trigger-driven stages, drives the camera, jaws, falling-brick particles and
 * a wizard teleport burst, and copies hp into a boss meter. The Internal_ methods are the engine
 * hooks: update, split the frame's motion into collision steps, sweep those steps against the tile
 * map, then draw.
 */
using System;
using Quail2D;
using Microsoft.Xna.Framework;

namespace TinyBarbarianDX
{
    public struct oSnakeBossDummy : IGameObject<oSnakeBossDummy>
    {
        public cSprite body;

        public cSprite topJaw;
        public cSprite lowerJaw;
        public cSprite topFang;
        public cSprite lowerFang;
        public cSprite wizard;
        /// <summary>
        /// Ray sprite drawn four times in Draw at 90-degree turns; its scale grows toward
        /// effectTargetSize and its alpha is faded in Update.
        /// </summary>
        cSprite effect;
        public cSprite blast;
        public cSprite charge;
        
        /// <summary>
        /// Copied from Game1.instance.scale and multiplied into every pixel distance and speed, so
        /// each layout value below is in unscaled pixels.
        /// </summary>
        int scale;
        bool handled;
        float time;
        int points;
        /// <summary>
        /// Reset to -1 together with impactNum when the 0.2-second hit window in Update runs out.
        /// </summary>
        int hitNum;
        public int hp;
        /// <summary>
        /// Set once when the teleport particle burst is spawned, so the burst is not repeated;
        /// nothing in this struct reads it as a death state.
        /// </summary>
        bool dead;

        //movement
        public float vspeed;
        public float hspeed;
        public float speed;
        public float gravity;
        float cx, cy;
        /// <summary>
        /// Heading in degrees, normalized to 0..360, that points from the head toward target.
        /// </summary>
        float wantAngle;
        /// <summary>
        /// Heading in degrees used with cos/sin for movement, so 0 moves toward +X and 270 toward
        /// smaller Y.
        /// </summary>
        public float angle;
        /// <summary>
        /// Maximum turn in degrees per second; the head starts at 90, eases down to 20 in the slow
        /// stage, and is forced to 360 when dieNow is set.
        /// </summary>
        public float turnRate;
        bool hit;
        public Vector2 power;
        float resistX;
        float resistY;
        public int damage;

        //sprite
        public float angleAccel;
        public float maxAngleSpeed;
        public float startAngle;
        public float startSpeed;
        public cSpriteSheet sheet;
        public int spriteSeq; 
        bool active;
        public Vector2 enemyLoc;
        public int enemyLocSource;
        public Vector2 playerLoc;
        public Vector2 target;

        //other
        int myImpact; 
        int myPlatform;

        //snake stuff
        public bool head;
        /// <summary>
        /// Collection index of the head; every body part reads the head's myTailArray through it.
        /// </summary>
        public int master;
        /// <summary>
        /// This part's own index in the collection; the head writes it into each body part right
        /// after adding that part.
        /// </summary>
        public int partNum;
        public Vector2 myFront;
        /// <summary>
        /// Offset along the part's axis to its rear joint; -11*scale for both head and body parts.
        /// </summary>
        public Vector2 myEnd;
        /// <summary>
        /// Head only: collection indices of the whole snake, with entry 0 the head itself and
        /// entries 1..19 the body parts in chain order.
        /// </summary>
        public int[] myTailArray;
        bool bodyGenerated;
        /// <summary>
        /// World position of the head's rear joint, found by rotating myEnd.X by angle and adding
        /// Location; only the head recomputes it each frame.
        /// </summary>
        public Vector2 myAdjustedEnd;

        /// <summary>
        /// Jaw opening angles, 0 (closed) to 50 degrees, added to or subtracted from the head angle
        /// when rotating the jaw sprites.
        /// </summary>
        float topJawAngle;
        float lowJawAngle;
        /// <summary>
        /// Fang angles relative to their jaw, from -90 (folded) to 0 (extended).
        /// </summary>
        float topFangAngle;
        float lowFangAngle;

        /// <summary>
        /// needOpenMouth is the request that drives the jaw animation; mouthOpen becomes true only
        /// once the top jaw reaches 50 and false once it is back at 0.
        /// </summary>
        bool needOpenMouth;
        bool mouthOpen;
        float biteTime;

        bool drawWiz;
        int wizShots;

        int myShot;
        bool shotReady;

        float chargeTime;
        float wizAlpha;
        bool wizTime;
        
        bool showEffect;
        float effectRotateSpeed;
        float effectAlpha;
        float effectTargetSize;

        float laserTime;
        float shotTime;
        float shootAngle;
        float shootStraightTime;
        bool shootLaser;
        bool drawBlast;
        bool drawCharge;

        bool eggAttack;
        int eggCount;
        bool shootEgg;
        float eggTime;

        float noHitTime;
        int phase;
        /// <summary>
        /// Index into bossMeterCollection; the head writes its hp there each frame.
        /// </summary>
        public int myMeter;
        /// <summary>
        /// Point the head steers toward; each stage of the head script rewrites it.
        /// </summary>
        Vector2 moveToTarget;
        float switchTargetTime;
        int impactNum;
        float hitTime;
        float deathTimer;
        int deadParts;
        public bool dieNow;
        bool deathBounce;

        //custom stuff
        bool trigger1;
        bool trigger2;
        bool trigger3;
        bool trigger4;
        /// <summary>
        /// Counts up to 0.1 seconds between brick particles.
        /// </summary>
        float brickTimer;
        /// <summary>
        /// Times the 0.25-second mouth toggle in the rising stage and the 1.5-second wobble in the
        /// final stage.
        /// </summary>
        float toggleTime;

        cGameObjectCollection<oSnakeBossDummy> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Location at the start of this frame's update; the collision hooks step from it back to
        /// the new Location.
        /// </summary>
        Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// The head builds its jaw, fang, wizard, blast, charge and ray sprites and gets 125 hp and
        /// 2500 points; a body part only sets up its body sprite. Each part then adds its own
        /// oEnemyImpact object, sharing its CollisionBox and power, and keeps that object's index
        /// in myImpact so Update can move it and pass Destroy on to it.
        /// </summary>
        private void Initialize()
        {
            scale = Game1.instance.scale;
            impactNum = -1;
            hitNum = -1;

            if (head == true)
            {
                topJaw = new cSprite();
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
                effect.Init(Game1.instance.effectRay, 0, 0, 0);
                effect.SpriteTransform.Scale = new Vector2(0, 0);
                effect.TintColor.A = 0;
                
                topFangAngle = -90;
                lowFangAngle = -90;
                hp = 125 * 1;
                points = 2500;
            }
            else
            {
                body.Init(Game1.instance.snakeBoss2, 0, 0, 1);
            }

            // Knockback vector passed to the impact object; with scale 3 it is (120, -180).
            power = new Vector2(40 * scale, -60 * scale);

            if (head == false)
            {
                // Body joint offsets: rear 11*scale behind the centre and front 14*scale ahead of
                // it along the part's axis.
                myEnd = new Vector2(-11 * scale, 0);
                myFront = new Vector2(14 * scale, 0);
            }
            // With scale 3 this box spans -37.5..42 in X and -42..42 in Y around Location.
            CollisionBox = new BoundingBox2D(-12.5f * scale, -14 * scale, 14 * scale, 14 * scale);

            oEnemyImpact enemyImpact = new oEnemyImpact();
            enemyImpact.Location = new Vector2(Location.X, Location.Y);
            enemyImpact.sDamage = damage;        
            // AddGameObject returns the new index, and the settings after it are written through
            // the collection list, so they land on the stored object and not on the local
            // enemyImpact.
            myImpact = Core.GameObjects.AddGameObject<oEnemyImpact>(ref enemyImpact, Layer);

            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;

            turnRate = 90;
        }

        /// <summary>
        /// Runs one frame. It expires the hit window, builds the tail on the head's first call,
        /// then runs the head script and steering or the body-part follow step, and finally
        /// rebuilds sprites and the bounding box for whichever kind this part is.
        /// </summary>
        private void Update()
        {
            time = Core.TimeElapsed;
            handled = false;

            // A hit lasts 0.2 seconds, after which hit, hitNum, impactNum and hitTime all go back
            // to their idle values.
            if (hit == true)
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

            // Runs once, on the head's first update, because the head needs its own partNum to be
            // set before the tail can point back to it through master.
            if (head == true && bodyGenerated == false)
            {
                myEnd = new Vector2(-11 * scale, 0);
                master = partNum;
                int amount = 20;
                myTailArray = new int[amount];
                myTailArray[0] = partNum;
                for (int i = 1; i < amount; i++)
                {
                    oSnakeBossDummy tailPart = new oSnakeBossDummy();
                    // Start spacing, traced with scale s and myEnd.X = -11s: part 1 is at X - 29s
                    // and part 2 at X - 65s, so gaps widen by 36s per part; the follow step in
                    // later frames pulls each part to 32s behind the part before it.
                    tailPart.Location = new Vector2(Location.X + myEnd.X - (18 * scale) * (i - 1) - (18 * i) * scale, Location.Y);
                    tailPart.angle = angle;
                    tailPart.master = partNum;
                    myTailArray[i] = Core.GameObjects.AddGameObject<oSnakeBossDummy>(ref tailPart, Layer);
                    // tailPart was copied into the collection, so partNum must be set on the
                    // stored element to reach the real part.
                    Game1.instance.snakeBossDummyCollection.GameObjectsList[myTailArray[i]].partNum = myTailArray[i];
                }
                bodyGenerated = true;
                // Set after the tail is spawned so the head starts moving toward smaller Y; the
                // parts were spawned with the head's angle from before this line.
                angle = 270;
            }

            // The companion impact object does not remove itself, so the part's Destroy flag is
            // copied to it here.
            if (Destroy == true)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }

            if (head == true)
            {
                toggleTime += time;
                if (toggleTime > 0.25f && trigger1 == false)
                {
                    needOpenMouth = !needOpenMouth;
                    toggleTime = 0;
                }
                // While the head is within 300 pixels below the camera's top edge, the camera is
                // pulled up to 300 above it. The first time this happens, trigger4 latches, so
                // from then on the camera follows the head at that offset in both directions.
                Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
                Vector2 tempCamPos = Game1.instance.mainCamera.CameraPosition;
                if (Location.Y <= tempCamPos.Y + (300))
                {
                    Game1.instance.mainCamera.CameraPosition.Y = Location.Y - 300;
                    trigger4 = true;
                }
                if (trigger4)
                {
                    Game1.instance.mainCamera.CameraPosition.Y = Location.Y - 300;
                }
                // The looping rumble starts only while Game1.instance.ambient is null, so it is
                // started once and then reused.
                if (Game1.instance.ambient == null)
                {
                    Game1.instance.ambient = Game1.SFX.PlayLooping(Game1.SFX.palaceExplode, XNAToMonoGameSupport.MasterVolume.SoundEffectVolume / 2);
                }

                brickTimer += time;
                if (brickTimer > 0.1f)
                {
                    brickTimer = 0;

                    pParticle brick = new pParticle();
                    // Bricks spawn at a random X across the tile map's width (Width*16*3 pixels)
                    // at the camera's top edge, clamped to no higher than Y = 0.
                    brick.Location = new Vector2(Core.RandomFloat(0, Layer.TileMap.Width * 16 * 3), Game1.instance.mainCamera.CameraPosition.Y > 0 ? Game1.instance.mainCamera.CameraPosition.Y : 0);
                    brick.sheet = Game1.instance.objects16x16;
                    // Truncating a random float in 37..40.99 picks one of sprite sequences 37, 38,
                    // 39 or 40.
                    brick.spriteSeq = (int)Core.RandomFloat(37.0f, 40.99f);

                    // A random size up to 10*scale times a random sign gives a small left or right
                    // drift.
                    brick.hspeed = Core.RandomFloat(-10, 10) * scale * (Core.RandomChance(50) ? 1 : -1);
                    brick.vspeed = Core.RandomFloat(0, 0) * scale;
                    brick.gravity = 500 * scale;
                    brick.alpha = 400;
                    brick.alphaDecay = Core.RandomFloatRange(100, 150);

                    int beam = Core.GameObjects.AddGameObject<pParticle>(ref brick, Layer);
                    Game1.instance.particleCollection.GameObjectsList[beam].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[beam].sprite.VertFlip = Core.RandomChance(50);
                }

                // Rising stage: head the snake toward tile (6.5, 11) at 200*scale with the camera
                // shaking. The mouth toggles every 0.25 seconds in the block above.
                if (trigger1 == false)
                {
                    moveToTarget = new Vector2(6.5f * scale * 16, 11 * scale * 16);
                    speed = 200 * scale;
                    Game1.instance.cameraCollection.GameObjectsList[0].camShakeH = true;
                    Game1.instance.cameraCollection.GameObjectsList[0].camShakeV = true;
                }
                // Reaching tile row 11 ends the rising stage: the mouth is closed and the target
                // moves to tile (15, 12).
                if (Location.Y <= 11 * scale * 16 && trigger1 == false)
                {
                    trigger1 = true;
                    needOpenMouth = false;
                    moveToTarget = new Vector2(15 * scale * 16, 12 * scale * 16);
                }
                // Final stage wobble. toggleTime is also advanced at the top of the head block, so
                // it grows twice per frame here, and 1.5 is reached after about 0.75 seconds. Only
                // the Y change survives, because the trigger2 block below overwrites
                // moveToTarget.X in the same frame.
                if (trigger2 == true)
                {
                    needOpenMouth = true;
                    toggleTime += time;
                    if (toggleTime > 1.5f)
                    {
                        moveToTarget.X = Location.X + 100;
                        toggleTime = 0;
                        trigger3 = !trigger3;
                        if (trigger3)
                        {
                            moveToTarget.Y = Location.Y + 100;
                        }
                        else
                        {
                            moveToTarget.Y = Location.Y - 100;
                        }
                    }
                }
                // Slow stage between trigger1 and trigger2. turnRate falls 90 per second from 90
                // to 20, which takes about 0.78 seconds. Speed falls 150*scale per second from
                // 200*scale to a floor of 10*scale, which takes about 1.27 seconds.
                if (trigger1 == true && trigger2 == false)
                {
                    if (turnRate > 20)
                    {
                        turnRate -= 90 * time;
                    }
                    else
                    {
                        turnRate = 20;
                    }

                    if (speed > 10 * scale)
                    {
                        speed -= 150 * time * scale;
                    }
                    if (speed < 10 * scale)
                    {
                        speed = 10 * scale;
                    }

                    chargeTime += time;

                    // At 0.75 seconds the wizard particle owned by treeOfWoeRulesCollection[0]
                    // teleports out once: a sound, sixteen radial particles from its location,
                    // animation 14, and an alpha decay of 150.
                    if (chargeTime > 0.75f)
                    {
                        if (dead == false)
                        {
                            Game1.SFX.Play(Game1.SFX.teleportIn);
                            dead = true;
                            int particles = 16;
                            for (int i = 0; i < particles; i++)
                            {
                                float displaceRange = Core.RandomFloat(0, particles / 360);
                                pParticle part = new pParticle();
                                part.sheet = Game1.instance.objects16x16;
                                part.spriteSeq = (int)Core.RandomFloat(71.0f, 71.0f);
                                // Both divisions here are integer: 360 / particles is 22, so the
                                // particles leave at 0, 22, 44 ... 330 degrees, and particles /
                                // 360 is 0, so displaceRange is drawn from 0 to 0.
                                part.angle = 360 / particles * i + displaceRange;
                                part.speed = Core.RandomFloat(60, 80) * scale;
                                part.Location = Game1.instance.particleCollection.GameObjectsList[Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].myWizard].Location;
                                part.alpha = 255;
                                part.aliveTime = 0.55f;
                                part.teleParticle = true;
                                int beam = Core.GameObjects.AddGameObject<pParticle>(ref part, Layer);
                                Game1.instance.particleCollection.GameObjectsList[beam].sprite.ForceAnimationFrame((int)Core.RandomFloat(0.0f, 2.99f));
                            }
                            Game1.instance.particleCollection.GameObjectsList[Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].myWizard].sprite.RunAnimation(14);
                            Game1.instance.particleCollection.GameObjectsList[Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].myWizard].alphaDecay = 150;
                        }
                    }

                    if (chargeTime > 2.5f)
                    {
                        trigger2 = true;
                    }
                }
                // Final stage: speed climbs 200*scale per second until it passes 250*scale, and
                // the target X is fixed at tile column 60, so the snake heads right.
                if (trigger2)
                {
                    if (speed < 250 * scale)
                    {
                        speed += 200 * scale * time;
                    }
                    moveToTarget.X = 60 * scale * 16;
                }

                // Passing tile column 30 flags the level rules object to move to the next level;
                // the flag is only ever set here, never cleared.
                if (Location.X > 30 * scale * 16 && Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].nextLevel == false)
                {
                    Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].nextLevel = true;
                }

                // Multiplies only the opening speeds: with chill 3 the jaws open at 180 degrees
                // per second and reach 50 in about 0.28 seconds; with 0.5 in the final stage they
                // open at 30 per second. Closing is always 150 per second.
                float chill = 3;
                if (trigger2 == true)
                {
                    chill = 0.5f;
                }

                if (needOpenMouth == true)
                {
                    lowJawAngle += 60 * time * chill;
                    if (lowJawAngle > 50)
                    {
                        lowJawAngle = 50;
                    }
                    topJawAngle += 60 * time * chill;
                    if (topJawAngle > 50)
                    {
                        topJawAngle = 50;
                        mouthOpen = true;
                    }
                    // Each fang starts extending only once its jaw is past 10 degrees, and folds
                    // back once the jaw is under 30 while closing, so the fangs stay hidden while
                    // the mouth is nearly shut.
                    if (topJawAngle > 10)
                    {
                        topFangAngle += 400 * time * chill;
                        if (topFangAngle > 0)
                        {
                            topFangAngle = 0;
                        }
                    }
                    if (lowJawAngle > 10)
                    {
                        lowFangAngle += 400 * time * chill;
                        if (lowFangAngle > 0)
                        {
                            lowFangAngle = 0;
                        }
                    }
                }
                else
                {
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
                // Laser sequence: the mouth is forced open and a looping charge sound starts once
                // the top jaw passes 25. When the mouth is fully open and chargeTime reaches 1.5,
                // shots fire every 0.04 seconds. The aim stays still for 0.5 seconds, then sweeps
                // at 20 degrees per second until shootAngle reaches 70, about 3.5 seconds later,
                // which ends the sequence and advances phase.
                if (shootLaser == true)
                {
                    needOpenMouth = true;
                    chargeTime += time;
                    if (mouthOpen == true && chargeTime >= 1.5f)
                    {
                        Game1.instance.chargeSFX.Stop();
                        // drawCharge is still true only on the first firing frame, so the laser
                        // loop starts once, before drawCharge is cleared.
                        if (drawCharge)
                        {
                            Game1.instance.laserSFX = Game1.SFX.PlayLooping(Game1.SFX.snakeBossFireLaser, XNAToMonoGameSupport.MasterVolume.SoundEffectVolume);
                        }
                        drawCharge = false;
                        drawBlast = true;
                        shootStraightTime += time;
                        if (shootStraightTime >= 0.5f)
                        {
                            shootAngle += 20 * time;
                        }

                        shotTime -= time;
                        if (shotTime <= 0)
                        {
                            shotTime = 0.04f;

                            oShot beam = new oShot();
                            beam.Location = new Vector2(Location.X, Location.Y + 10 * scale);
                            beam.angle = shootAngle;
                            beam.speed = 550 * scale;
                            beam.vspeed = vspeed;
                            beam.gravity = 0;
                            beam.facing = 1;
                            beam.sheet = Game1.instance.objects32x32;
                            beam.dust = true;
                            beam.spriteSeq = 5;
                            beam.power = new Vector2(40 * scale, -50 * scale);
                            beam.CollisionBox = new BoundingBox2D(-8 * scale, -8 * scale, 8 * scale, 8 * scale);

                            Core.GameObjects.AddGameObject<oShot>(ref beam, Layer);
                        }

                        if (shootAngle >= 70)
                        {
                            needOpenMouth = false;
                            shootStraightTime = 0;
                            shootLaser = false;
                            phase += 1;
                            shootAngle = 0;
                            drawBlast = false;
                            Game1.instance.laserSFX.Stop();
                        }
                    }
                    else
                    {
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
                target = moveToTarget;
                // The aim point is raised by 12.5*scale, and the result is normalized to 0..360 to
                // match how angle is stored.
                wantAngle = MathHelper.ToDegrees((float)Math.Atan2(target.Y - 12.5f * scale - Location.Y, target.X - Location.X));
                wantAngle = (wantAngle + 360) % 360;
                float test = Helper.AngleDifference(wantAngle, angle);
                if (dieNow == true)
                {
                    turnRate = 360;
                }
                // Turns by at most turnRate*time degrees, e.g. 20 * 0.016 = 0.32 degrees in a
                // frame. If the step flips the sign of the angle difference, it has overshot, so
                // the heading snaps to wantAngle instead.
                if (test != 0)
                {
                    float preVal = angle + turnRate * (test > 0 ? -1 : 1) * time;
                    preVal = (preVal + 360) % 360;
                    float tester = Helper.AngleDifference(wantAngle, preVal);
                    if (test > 0 && tester < 0 || test < 0 && tester > 0)
                    {
                        preVal = wantAngle;
                    }
                    angle = preVal;
                }

                Location.X += (float)Math.Cos(MathHelper.ToRadians(angle)) * speed * time;
                Location.Y += (float)Math.Sin(MathHelper.ToRadians(angle)) * speed * time;

                // Only myEnd.X is used, so this is the point 11*scale behind the head along its
                // heading.
                myAdjustedEnd = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(angle)) * myEnd.X, 
                                        Location.Y + (float)Math.Sin(MathHelper.ToRadians(angle)) * myEnd.X);

                Game1.instance.bossMeterCollection.GameObjectsList[myMeter].hp = hp;
            }
            else
            {
                // A body part finds the part ahead by looking up entry partNum - 1 in the head's
                // myTailArray, then moves along the line to it by the distance minus 32*scale. For
                // example, with scale 3 and a gap of 120, it moves 24 toward the leader. A gap
                // shorter than 96 gives a negative length, which pushes it back.
                Vector2 distance = Game1.instance.snakeBossDummyCollection.GameObjectsList[Game1.instance.snakeBossDummyCollection.GameObjectsList[master].myTailArray[partNum - 1]].Location - Location;  // vector between this part and the one ahead
                float newAngle = MathHelper.ToDegrees((float)Math.Atan2(distance.Y, distance.X));

                float length = distance.Length();
                length -= 32 * scale;
                Location.X += (float)Math.Cos(MathHelper.ToRadians(newAngle)) * length;
                Location.Y += (float)Math.Sin(MathHelper.ToRadians(newAngle)) * length;

                angle = newAngle;
            }

            // Keeps the companion impact object's target on this part every frame.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
            if (head == true)
            {
                if (dieNow == false)
                {
                    // Headings in the left half (over 90 up to 270) flip the head sprites
                    // vertically so they are not drawn upside down. While dieNow is set, the flip
                    // is frozen at its last value.
                    if (angle > 90 && angle <= 270)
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
                
                effect.SpriteTransform.Origin = new Vector2(wizard.SpriteTransform.Origin.X - 6 * scale, wizard.SpriteTransform.Origin.Y - 32 * scale);
                effect.SpriteTransform.Rotation += effectRotateSpeed * time;

                // Jaw offsets are negated when the sprite is flipped, so the mouth still opens
                // away from its centreline on screen.
                topJaw.SpriteTransform.Rotation = angle - topJawAngle * (topJaw.VertFlip ? -1 : 1);
                topJaw.Update();
                // SetBoundingBox on the first sprite resets the box, and each later
                // ExpandBoundingBox grows it, so the final box covers every head sprite.
                topJaw.SetBoundingBox(ref BoundingBox);

                lowerJaw.SpriteTransform.Rotation = angle + lowJawAngle * (lowerJaw.VertFlip ? -1 : 1);
                lowerJaw.Update();
                lowerJaw.ExpandBoundingBox(ref BoundingBox);

                // The blast sits 22*scale out along shootAngle and 9*scale lower; the charge glow
                // below uses 16*scale and 7*scale.
                blast.SpriteTransform.Origin.X = (float)Math.Cos(MathHelper.ToRadians(shootAngle)) * 22 * scale;
                blast.SpriteTransform.Origin.Y = (float)Math.Sin(MathHelper.ToRadians(shootAngle)) * 22 * scale + 9 * scale;
                blast.SpriteTransform.Rotation = shootAngle;
                blast.Update();
                blast.ExpandBoundingBox(ref BoundingBox);

                charge.SpriteTransform.Origin.X = (float)Math.Cos(MathHelper.ToRadians(shootAngle)) * 16 * scale;
                charge.SpriteTransform.Origin.Y = (float)Math.Sin(MathHelper.ToRadians(shootAngle)) * 16 * scale + 7 * scale;
                charge.SpriteTransform.Rotation = shootAngle;
                charge.SpriteTransform.Scale = new Vector2(1.2f, 1.2f);
                charge.Update();
                charge.ExpandBoundingBox(ref BoundingBox);

                // Each fang is placed 36*scale out along its jaw's rotation, the jaw tip, and
                // rotated relative to that jaw with the same flip rule as the jaw.
                topFang.SpriteTransform.Origin.X = (float)Math.Cos(MathHelper.ToRadians(topJaw.SpriteTransform.Rotation)) * 36 * scale;
                topFang.SpriteTransform.Origin.Y = (float)Math.Sin(MathHelper.ToRadians(topJaw.SpriteTransform.Rotation)) * 36 * scale;
                topFang.SpriteTransform.Rotation = topJaw.SpriteTransform.Rotation - topFangAngle * (topJaw.VertFlip ? -1 : 1);
                topFang.Update();
                topFang.ExpandBoundingBox(ref BoundingBox);

                lowerFang.SpriteTransform.Origin.X = (float)Math.Cos(MathHelper.ToRadians(lowerJaw.SpriteTransform.Rotation)) * 36 * scale;
                lowerFang.SpriteTransform.Origin.Y = (float)Math.Sin(MathHelper.ToRadians(lowerJaw.SpriteTransform.Rotation)) * 36 * scale;
                lowerFang.SpriteTransform.Rotation = lowerJaw.SpriteTransform.Rotation + lowFangAngle * (lowerJaw.VertFlip ? -1 : 1);
                lowerFang.Update();
                lowerFang.ExpandBoundingBox(ref BoundingBox);

                // The wizard fades in at 600 per second to a cap of 200 and out at 900 per second
                // to 0; the value is clamped before the byte cast.
                if (drawWiz == true)
                {
                    wizAlpha += 600 * time;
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
                wizard.TintColor.A = (byte)wizAlpha;
                wizard.TintColor.B = (byte)230;
                wizard.TintColor.G = (byte)230;
                wizard.TintColor.R = (byte)20;

                wizard.SpriteTransform.Origin.X = 36 * scale;
                wizard.SpriteTransform.Origin.Y = 18 * scale;

                wizard.Update();
                wizard.ExpandBoundingBox(ref BoundingBox);

                // The ray grows 2 per second with its alpha rising to 255 until it reaches
                // effectTargetSize, then fades at 400 per second. At alpha 0 the scale and target
                // reset to 0, which leaves the ray idle until effectTargetSize is raised.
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

                if (myShot != -1)
                {
                    Game1.instance.reflectHomingCollection.GameObjectsList[myShot].target = new Vector2(Location.X + wizard.SpriteTransform.Origin.X - 4 * scale,
                        Location.Y + wizard.SpriteTransform.Origin.Y - 32 * scale);
                }
            }
            else
            {
                // Body parts use the same left-half flip rule as the head, and their box is just
                // the body sprite's.
                if (angle > 90 && angle <= 270)
                {
                    body.VertFlip = true;
                }
                else
                {
                    body.VertFlip = false;
                }
                body.SpriteTransform.Rotation = angle;
                
                body.Update();
                body.SetBoundingBox(ref BoundingBox);                
            }
        }

        /// <summary>
        /// Shifts the part and its rear-joint point left by xDist. Teleport makes
        /// Internal_UpdateWithCollisions copy Location into OldLocation after the next Update, so
        /// that frame gives no CollisionStepMovement and no tile sweep.
        /// </summary>
        public void snakeWrap(float xDist)
        {
            Location.X -= xDist;
            myAdjustedEnd.X -= xDist;
            Teleport = true;
        }

        /// <summary>
        /// Draw order sets layering: blast and charge go behind, the rays next, fangs under the
        /// jaws, and the wizard on top.
        /// </summary>
        void Draw()
        {
            if (head == true)
            {
                if (drawBlast)
                {
                    blast.Draw();
                }
                if (drawCharge)
                {
                    charge.Draw();
                }
                Color shootColor = Color.White;
                shootColor.R = 140;
                shootColor.G = 179;
                shootColor.B = 144;
                effect.TintColor = shootColor;
                // Four draws, each 90 degrees further, make a four-armed ray. The rotation gains
                // 360 in total per frame, so the angle Update set is kept modulo a full turn.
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
        }

        /// <summary>
        /// Collisions reported to this part are ignored.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
        }

        /// <summary>
        /// Stops the charge and laser loops when the part is killed; the ambient loop started in
        /// Update is left running.
        /// </summary>
        private void Kill()
        {
            Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);
            Game1.SFX.StopLoopingSound(ref Game1.instance.laserSFX);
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
        /// Called by the collection when the part is added. Teleport is set so the first collision
        /// update produces no sweep, and OldLocation is taken after Initialize so it matches
        /// Location.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oSnakeBossDummy> ParentCollection, cLayer Layer)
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
            Kill();
        }

        /// <summary>
        /// Rewinds to the frame's start so the collision pass can replay the motion one
        /// CollisionStepMovement at a time through Internal_DoCollisionStepMovement.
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
        /// Sweeps the box against the tile map only when the part moved this frame. Each pass
        /// gathers the tiles on the leading column and leading row, pushes out of the first solid
        /// tile along the axis that undoes fewer steps, and repeats until a pass makes no push.
        /// Afterwards it asks each listed object-type collection to test against this part.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D box = new BoundingBox2D(ref CollisionBox, ref Location);
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap tileMap = Layer.TileMap;
                cTileSet tileSet = tileMap.TileSet;
                int tileWidth = tileSet.TileWidth;
                int tileHeight = tileSet.TileHeight;
                bool resolved = false;
                while (!resolved)
                {
                    // Casting to int before dividing maps pixel edges to tile indices, which are
                    // then clamped to the map bounds.
                    int left = (int)box.X1 / tileWidth;
                    int top = (int)box.Y1 / tileHeight;
                    int right = (int)box.X2 / tileWidth;
                    int bottom = (int)box.Y2 / tileHeight;
                    if (left < 0)
                    {
                        left = 0;
                    }
                    if (top < 0)
                    {
                        top = 0;
                    }
                    if (right >= tileMap.Width)
                    {
                        right = tileMap.Width - 1;
                    }
                    if (bottom >= tileMap.Height)
                    {
                        bottom = tileMap.Height - 1;
                    }

                    // Leading row plus leading column is the most tiles one pass can list, so the
                    // shared buffer only grows when it is too small for that.
                    int maxTiles = bottom - top + 1 + right - left + 1;
                    if (Core.TilesToCheck.Length < maxTiles)
                    {
                        Core.TilesToCheck = new Point[maxTiles];
                    }

                    int tileCount = 0;
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int y = top; y <= bottom; y++)
                        {
                            Core.TilesToCheck[tileCount++] = new Point(right, y);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int y = top; y <= bottom; y++)
                        {
                            Core.TilesToCheck[tileCount++] = new Point(left, y);
                        }
                    }

                    if (CollisionStepMovement.Y != 0)
                    {
                        int rowY = CollisionStepMovement.Y > 0 ? bottom : top;
                        // When moving diagonally, the corner tile is already listed by the column
                        // loop, so the row skips it.
                        int startX = CollisionStepMovement.X >= 0 ? left : left + 1;
                        int endX = CollisionStepMovement.X <= 0 ? right : right - 1;
                        for (int x = startX; x <= endX; x++)
                        {
                            Core.TilesToCheck[tileCount++] = new Point(x, rowY);
                        }
                    }

                    resolved = true;
                    for (int index = 0; index < tileCount && resolved; index++)
                    {
                        int tileX = Core.TilesToCheck[index].X;
                        int tileY = Core.TilesToCheck[index].Y;
                        if (tileMap.Map[tileX, tileY].TileID == cTileMap.BLANK_TILE)
                        {
                            continue;
                        }

                        eTileSolidity solidity = tileSet.TileList[tileMap.Map[tileX, tileY].TileID].Solidity;
                        if (solidity == eTileSolidity.Solid)
                        {
                            // pushX and pushY are the offsets that move the box just out of the
                            // tile on each axis. Dividing by the step gives how many steps each
                            // push undoes; for example, a 6-pixel overlap with a 3-pixel X step is
                            // 2 steps.
                            float pushX = CollisionStepMovement.X > 0 ? -(box.X2 - tileX * tileWidth) : (tileX + 1) * tileWidth - box.X1;
                            float pushY = CollisionStepMovement.Y > 0 ? -(box.Y2 - tileY * tileHeight) : (tileY + 1) * tileHeight - box.Y1;
                            float stepsX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(pushX / CollisionStepMovement.X);
                            float stepsY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(pushY / CollisionStepMovement.Y);

                            // If the tile on the other side along Y is also solid, the hit is on a
                            // wall face, so the vertical push is ruled out.
                            if (CollisionStepMovement.X != 0)
                            {
                                if (CollisionStepMovement.Y > 0)
                                {
                                    if (tileY - 1 >= 0 && tileMap.Map[tileX, tileY - 1].TileID != cTileMap.BLANK_TILE
                                        && tileSet.TileList[tileMap.Map[tileX, tileY - 1].TileID].Solidity == eTileSolidity.Solid)
                                    {
                                        stepsY = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.Y < 0 && tileY + 1 < tileMap.Height && tileMap.Map[tileX, tileY + 1].TileID != cTileMap.BLANK_TILE
                                    && tileSet.TileList[tileMap.Map[tileX, tileY + 1].TileID].Solidity == eTileSolidity.Solid)
                                {
                                    stepsY = float.MaxValue;
                                }
                            }

                            // If the tile behind along X is also solid, the hit is on a floor or
                            // ceiling run, so the horizontal push is ruled out.
                            if (CollisionStepMovement.Y != 0)
                            {
                                if (CollisionStepMovement.X > 0)
                                {
                                    if (tileX - 1 >= 0 && tileMap.Map[tileX - 1, tileY].TileID != cTileMap.BLANK_TILE
                                        && tileSet.TileList[tileMap.Map[tileX - 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                                    {
                                        stepsX = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.X < 0 && tileX + 1 < tileMap.Width && tileMap.Map[tileX + 1, tileY].TileID != cTileMap.BLANK_TILE
                                    && tileSet.TileList[tileMap.Map[tileX + 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                                {
                                    stepsX = float.MaxValue;
                                }
                            }

                            // The bias moves the box slightly further from the tile, and the pass
                            // restarts with a rebuilt box, because a push can create a new
                            // overlap.
                            if (stepsX < stepsY)
                            {
                                Location.X += pushX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }
                            else
                            {
                                Location.Y += pushY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }
                            resolved = false;
                            break;
                        }

                        // One-way tiles stop only downward steps whose box bottom started at or
                        // above the tile top. landingX traces the path back to the moment of
                        // contact; with a step of (2, 4) and a 3-pixel overlap it is Location.X -
                        // 1.5. The part lands only if its box overlaps the tile there.
                        if (solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && tileY == bottom
                            && box.Y2 - CollisionStepMovement.Y <= tileY * tileHeight)
                        {
                            float landingX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (box.Y2 - tileY * tileHeight);
                            if (landingX + CollisionBox.X1 < (tileX + 1) * tileWidth && landingX + CollisionBox.X2 > tileX * tileWidth)
                            {
                                Location.Y = tileY * tileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                resolved = false;
                            }
                        }
                    }
                    box.Set(ref CollisionBox, ref Location);
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type objectType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[objectType].CollisionCheckOnLayer<oSnakeBossDummy>(ref this, ObjectIndex, LayerIndex);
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
        /// Saves OldLocation, runs Update, then splits the frame's motion into equal collision
        /// steps. For example, moving 12 pixels with 4 steps gives 3 pixels per step, and with no
        /// movement the step is zero.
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

        /// <summary>
        /// Sets Display.LocalLocation to this part's Location before its sprites are drawn.
        /// </summary>
        public void Internal_Draw()
        {
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide<U>(ref GameObject, ObjectIndex);
        }
    }
}
