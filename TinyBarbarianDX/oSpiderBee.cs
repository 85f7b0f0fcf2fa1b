/*
 * Drives a boss built from nine sprites that crawls between three columns, fires grubs and shots,
 * fans wind with its wings and drops to the bottom of the level. Initialize creates the sprites
 * and spawns companion objects: two weak spots, an enemy impact box, an attack box and a boss
 * meter. It keeps their collection indexes so that Update can read and write them every frame.
 * Each frame Update reads the player at index 0, advances the phase counter, moves toward
 * moveTarget, rebuilds the sprite layout and moves the companions with the body. Boss hp falls
 * when Collide applies sword and impact damage, and when Update takes back whatever hp the weak
 * spots lost. The Internal_ members adapt the struct to the engine's collection, and the collision
 * methods rely on OldLocation and CollisionStepMovement set by Internal_UpdateWithCollisions.
 */
using System;
using Quail2D;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Being a struct, the boss lives inside its collection's list, so changes made through a copy
    /// would not persist; it reaches other objects only through their collection indexes.
    /// </summary>
    public struct oSpiderBee : IGameObject<oSpiderBee>
    {
        //Sprites
        cSprite body;
        cSprite head;
        cSprite butt;
        cSprite wing1;
        cSprite wing2;
        cSprite leg1;
        cSprite leg2;
        cSprite leg3;
        cSprite leg4;

        //Info
        int scale;
        /// <summary>
        /// Index of the oAttack companion in attackCollection; Initialize stores the index returned
        /// by AddGameObject here.
        /// </summary>
        int myAttack;
        /// <summary>
        /// Score awarded once when hp first reaches zero from a sword hit; Collide then sets it to
        /// 0 so the award cannot repeat.
        /// </summary>
        int points;
        public int hp;
        bool playerDead;
        float resistX;
        float resistY;

        //Hit
        bool handled;
        /// <summary>
        /// Frame delta copied from Core.TimeElapsed at the start of Update; every timer and speed
        /// in Update is scaled by it.
        /// </summary>
        float time;
        /// <summary>
        /// attackNum of the last sword swing that landed; a swing with the same number is ignored,
        /// so one swing damages only once.
        /// </summary>
        int hitNum;
        /// <summary>
        /// Same guard as hitNum, but for attackNum values from other enemy impact boxes.
        /// </summary>
        int impactNum;
        public bool hit;
        float alpha;
        /// <summary>
        /// Seconds left in the hit flash; while it is above zero, sword hits are refused and
        /// contact with the player or a ridden mount deals no damage.
        /// </summary>
        float hitTime;
        Vector2 power;

        //Shoot
        float shotDelay;
        /// <summary>
        /// Time since the last grub or butt shot; the grub volley and the shot volley share it and
        /// each resets it to 0 after firing.
        /// </summary>
        bool needShot;

        public int facing;
        bool dead;
        public float vspeed;
        float hspeed;
        float gravity;

        //Bullet
        int myImpact;

        /// <summary>
        /// Part angles are in degrees and are converted with MathHelper.ToRadians before
        /// trigonometry; each part's final rotation adds bodyAngle.
        /// </summary>
        float bodyAngle;
        float headAngle;
        float buttAngle;
        float wing1Angle;
        float wing2Angle;
        float leg1Angle;
        float leg2Angle;
        float leg3Angle;
        float leg4Angle;

        /// <summary>
        /// Indexes of the head and butt oWeakSpot objects in weakSpotCollection.
        /// </summary>
        int headSpot;
        int buttSpot;

        float buttSpeed;
        float buttAccel;

        /// <summary>
        /// The three crawl columns: the spawn X, and 4 tiles left and right of it. Each tile is 16
        /// * scale pixels.
        /// </summary>
        float xLoc1;
        float xLoc2;
        float xLoc3;

        /// <summary>
        /// Vertical travel limits: minY is the spawn height and maxY is near the map bottom, where
        /// a drop ends.
        /// </summary>
        float maxY;
        float minY;

        /// <summary>
        /// While set, the boss is in a drop: it first slides to a column for one second, then falls
        /// toward maxY at dropSpeed.
        /// </summary>
        bool dropAttack;
        float dropDelay;
        /// <summary>
        /// Wind strength used during a drop instead of the normal 60, chosen each frame by where
        /// the player stands.
        /// </summary>
        float dropWind;

        /// <summary>
        /// Seconds of remaining fan effect. While it is positive, the wings spin, dust spawns and
        /// the player is given wind.
        /// </summary>
        float fanTimer;
        float dustTimer;

        /// <summary>
        /// Butt shots still to fire in the current volley; the grub volley counts separately in
        /// grubShots.
        /// </summary>
        int shots;
        int grubShots;

        bool grubAttack;
        /// <summary>
        /// Column X values for the grub volley, filled when a volley starts.
        /// </summary>
        float [] grubArray;

        /// <summary>
        /// Set once hp drops below 20% of maxHp. Angry volleys are 20 shots at 0.05 s intervals
        /// instead of 4 at 0.75 s.
        /// </summary>
        bool angry;
        int maxHp;

        /// <summary>
        /// Set when a drop reaches maxY. It blocks the phase logic until the player is below the
        /// boss or phase -1 clears it.
        /// </summary>
        bool dropReturn;

        /// <summary>
        /// Point the move code walks toward each frame, one axis at a time, at moveSpeed pixels per
        /// second.
        /// </summary>
        Vector2 moveTarget;
        float moveSpeed;
        float crawlSpeed;
        float dropSpeed;

        int myMeter;

        //*********************
        //
        //      Phases
        //0 - 3x grubs shots
        //1 - 5x fan
        //2 - 5x butt shots
        //
        //Then go backto 0
        //*********************
        int phase;
        /// <summary>
        /// Seconds to wait before a phase starts its attack. In phases 1 and 2, -10 marks that the
        /// attack has been launched.
        /// </summary>
        float waitTime;

        /// <summary>
        /// Each completed phase adds one to both counters. dropCount &gt;= 3 allows a drop, and
        /// shiftCount &gt;= 2 forces a reposition toward the player.
        /// </summary>
        int dropCount;
        int shiftCount;

        //Game object
        cGameObjectCollection<oSpiderBee> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Location before the last Update; collision steps restart from it and move forward by
        /// CollisionStepMovement.
        /// </summary>
        Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        /// <summary>
        /// BoundingBox is rebuilt from all the sprites each frame, while CollisionBox is the small
        /// fixed body box used for tile and object hits.
        /// </summary>
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;


        /// <summary>
        /// Reads Location and Layer, so both must already be set; Internal_Initialize sets Layer
        /// before calling it. Every companion is spawned at the current Location.
        /// </summary>
        private void Initialize()
        {
            body = new cSprite();
            head = new cSprite();
            butt = new cSprite();

            wing1 = new cSprite();
            wing2 = new cSprite();
            leg1 = new cSprite();
            leg2 = new cSprite();
            leg3 = new cSprite();
            leg4 = new cSprite();

            // All nine parts share the spiderBee sheet; the last argument picks which part graphic
            // each sprite shows.
            body.Init(Game1.instance.spiderBee, 0, 0, 3);
            head.Init(Game1.instance.spiderBee, 0, 0, 2);
            butt.Init(Game1.instance.spiderBee, 0, 0, 0);

            wing1.Init(Game1.instance.spiderBee, 0, 0, 4);
            wing2.Init(Game1.instance.spiderBee, 0, 0, 4);
            leg1.Init(Game1.instance.spiderBee, 0, 0, 1);
            leg2.Init(Game1.instance.spiderBee, 0, 0, 1);
            leg3.Init(Game1.instance.spiderBee, 0, 0, 1);
            leg4.Init(Game1.instance.spiderBee, 0, 0, 1);

            // The flipped right wing and legs 3 and 4 mirror wing1 and legs 1 and 2, which sit at
            // the opposite angle offsets in Update.
            wing2.VertFlip = true;

            leg3.VertFlip = true;
            leg4.VertFlip = true;

            alpha = 3;

            scale = Game1.instance.scale;

            hitNum = -1;
            impactNum = -1;
            points = 75;
            // maxHp keeps the starting 40 so the angry threshold works out to hp < 8.
            hp = 40;
            maxHp = hp;

            // Knockback given to whatever the boss touches: 40 * scale sideways and 60 * scale
            // upward (negative Y is up).
            power.Y = -60 * scale;
            power.X = 40 * scale;

            gravity = 500 * scale;

            crawlSpeed = 60 * scale;
            dropSpeed = 200 * scale;
            
            // Phase
            phase = -3;

            // X Locations
            xLoc1 = Location.X - 4 * scale * 16;
            xLoc2 = Location.X;
            xLoc3 = Location.X + 4 * scale * 16;

            // Y Limits
            minY = Location.Y;
            // With a 30-tile map and scale 2, this is 960 - 192 = 768, leaving 1.5 blocks of 64
            // pixels above the map bottom.
            maxY = Layer.TileMap.Height * 16 * scale - 64 * 1.5f * scale;

            // Default move target
            moveTarget = Location;
            moveTarget.X = xLoc2;

            #region Body
            bodyAngle = 90;
            CollisionBox = new BoundingBox2D(-5 * scale, 
                                             -15 * scale,
                                              5 * scale,
                                              0);
            #endregion Body
            #region Weak Spots
           
            // Head
            oWeakSpot weakHead = new oWeakSpot();
            weakHead.Location = Location;
            weakHead.hp = 100;
            // The struct is passed by ref to be added, and later changes go through the collection
            // entry at the returned index, not through the local weakHead.
            headSpot = Core.GameObjects.AddGameObject<oWeakSpot>(ref weakHead, Layer);
            Game1.instance.weakSpotCollection.GameObjectsList[headSpot].CollisionBox = new BoundingBox2D(-12 * scale, -12 * scale,
                                                                                                          12 * scale, 14 * scale);

            // Butt
            oWeakSpot weakButt = new oWeakSpot();
            weakButt.Location = Location;
            weakButt.hp = 100;
            // The butt spot is a hurtful circle with the boss's knockback, so touching it both
            // hurts the player and lets the player damage the boss.
            weakButt.circle = true;
            weakButt.radius = 42 * scale;
            weakButt.hurtful = true;
            weakButt.power = power;
            buttSpot = Core.GameObjects.AddGameObject<oWeakSpot>(ref weakButt, Layer);
            Game1.instance.weakSpotCollection.GameObjectsList[buttSpot].CollisionBox = new BoundingBox2D(-40 * scale, -40 * scale,
                                                                                                          40 * scale, 40 * scale);
            #endregion

            #region Enemy impact
            oEnemyImpact myImpact1 = new oEnemyImpact();
            myImpact1.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject<oEnemyImpact>(ref myImpact1, Layer);
            // The impact box copies the body's CollisionBox and knockback, and stores its own
            // index as id so Collide can recognize it.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
            #endregion

            #region Attack
            oAttack myAttack1 = new oAttack();
            myAttack1.Location = new Vector2(Location.X, Location.Y);
            myAttack = Core.GameObjects.AddGameObject<oAttack>(ref myAttack1, Layer);
            // The attack box gets its own knockback; Update clears its hurtful flag every frame.
            Game1.instance.attackCollection.GameObjectsList[myAttack].power = new Vector2(60 * scale, -60 * scale);
            Game1.instance.attackCollection.GameObjectsList[myAttack].id = myAttack;
            #endregion

            #region Boss 
            oBossMeter meter = new oBossMeter();
            // The meter starts at full hp; Update copies hp into it each frame.
            meter.hp = hp;
            myMeter = Core.GameObjects.AddGameObject<oBossMeter>(ref meter, Layer);
            #endregion
        }

        /// <summary>
        /// Runs once per frame in this order: read inputs, step the phase machine, convert weak
        /// spot damage, fire volleys, run the fan, choose targets, move, then lay out the sprites.
        /// Later steps use flags that earlier steps set in the same frame.
        /// </summary>
        private void Update()
        {
            time = Core.TimeElapsed;
            handled = false;

            #region Vars

            Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = false;

            // Player data always comes from index 0 of tinyBCollection.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
                playerDead = true;

            Vector2 player = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
            float xDirFrom1 = Math.Abs(player.X - xLoc1);
            float xDirFrom2 = Math.Abs(player.X - xLoc2);
            float xDirFrom3 = Math.Abs(player.X - xLoc3);
    
            // Decide which x position is closest
            float xDir = xLoc1;

            // Picks a column near the player as xDir. It is used as the slide target before a
            // drop, and to decide which grub is aimed straight at the player.
            if (xDirFrom2 < xDirFrom1)
                xDir = xLoc2;

            if (xDirFrom3 < xDirFrom2)
                xDir = xLoc3;


            // Angry phase
            if(hp < maxHp * 0.2f)
            {
                angry = true;
            }

            //Hit effect
            if (hitTime > 0f)
                hitTime -= time;
            else
                hit = false;
            #endregion

            #region AI

            // Do intro
            if(phase == -3)
            {
                // The intro waits until the player's X passes 600 pixels.
                if (player.X > 600)
                    phase++;
            }
            // Wait
            if (phase == -2)
            {
                // Sets dropDelay to 1 every frame, so the drop skips its one-second slide and
                // falls at once on the next dropDelay check. dropReturn marks the landing at maxY.
                dropAttack = true;
                dropDelay = 1;
                if (dropReturn)
                    phase++;

            }

            // Move to middle
            if(phase == -1)
            {
                moveTarget.X = xLoc2;
                // Climbs back to 10 tiles above the map bottom in the middle column. The phase
                // advances once the boss is 9 tiles up, a tile short of the target, while the move
                // continues to finish it.
                moveTarget.Y = Layer.TileMap.Height * 16 * scale - 10 * 16 * scale;
                moveSpeed = crawlSpeed;
                
                // Once in position
                if(Location.Y <= Layer.TileMap.Height * 16 * scale - 9 *16 * scale)
                {
                    dropReturn = false;
                    phase++;
                    // First grub volley starts one second after the intro ends.
                    waitTime = 1;
                }
            }
           
            // Begin phases




            // Additional checks
            if (!dropAttack && !dropReturn)
            {
                #region Phase 0: Grubs
                // Normal grubs
                if (phase == 0)
                {
                    if (waitTime > 0)
                        waitTime -= time;

                    // Initiate shots
                    if (!grubAttack && waitTime <= 0)
                    {
                        grubShots = 3;
                        grubAttack = true;

                        grubArray = new float[3];
                        grubArray[0] = xLoc1;
                        grubArray[1] = xLoc2;
                        grubArray[2] = xLoc3;
                    }

                    // Once job is done, go to next phase
                    if(grubAttack && grubShots <= 0)
                    {
                        grubAttack = false;
                        waitTime = 2f;
                        phase++;

                        dropCount++;
                        shiftCount++;
                    }
                }
                #endregion
                
                #region Phase 1: Wind
                // FAN OF DOOM
                if(phase == 1)
                {

                    // waitTime is -10 only after the fan was launched, so this branch runs only
                    // when a launched fan has fully expired.
                    if(fanTimer <= 0 && waitTime == -10)
                    {
                        phase++;
                        waitTime = 2f;

                        dropCount++;
                        shiftCount++;
                    }
                    else
                    {
                        // The delay counts down only while no fan is running, so a fan started by
                        // a drop holds the phase.
                        if(waitTime > 0 && fanTimer <= 0)
                        {
                            waitTime -= time;
                        }
                        if(fanTimer <= 0 && waitTime <= 0)
                        {
                            // 2.5 s of fan, with -10 recording that this phase's fan has started.
                            fanTimer = 2.5f;
                            waitTime = -10;
                        }
                    }    
                }
                #endregion

                #region Phase 2: Butt shots
                // Shoot
                if (phase == 2)
                {
                    // Same sentinel scheme as the fan phase, keyed on the shot count instead of
                    // fanTimer.
                    if (shots <= 0 && waitTime == -10)
                    {
                        phase++;
                        waitTime = 2f;

                        dropCount++;
                        shiftCount++;
                    }
                    else
                    {
                        if (waitTime > 0 && shots <= 0)
                        {
                            waitTime -= time;
                        }
                        if (shots <= 0 && waitTime <= 0)
                        {
                            // Shots are fired by the butt shot code below; a volley is 4 shots, or
                            // 20 when angry.
                            shots = angry == false ? 4 : 20;
                            waitTime = -10;
                        }
                    }

                }
                #endregion

                #region Phase 3: Return to start
                // Return to start
                if (phase == 3)
                {
                   phase = 0;
                }
                #endregion
            }

            #endregion
            #region Weak spots 

            // Any head spot hp below 100 is damage taken this frame: a spot at 93 takes 7 from the
            // boss and is reset to 100.
            if(Game1.instance.weakSpotCollection.GameObjectsList[headSpot].hp < 100)
            {
                hp -= 100 - Game1.instance.weakSpotCollection.GameObjectsList[headSpot].hp;
                Game1.instance.weakSpotCollection.GameObjectsList[headSpot].hp = 100;

                // A head hit while not moving vertically makes the boss back up 24 * scale pixels.
                if(vspeed == 0)
                {
                    moveTarget.Y -= 8 * 3 * scale;
                    moveSpeed = crawlSpeed;
                }
            }

            if (Game1.instance.weakSpotCollection.GameObjectsList[buttSpot].hp < 100)
            {
                hp -= 100 - Game1.instance.weakSpotCollection.GameObjectsList[buttSpot].hp;
                Game1.instance.weakSpotCollection.GameObjectsList[buttSpot].hp = 100;
            }
            #endregion

            // Ends the return state once the boss is above the player, letting the phase logic
            // resume.
            if (Location.Y < player.Y && dropReturn)
                dropReturn = false;

            #region Grub

            if (grubAttack && grubShots > 0)
            {
                shotDelay += time;

                // Fires one grub per second of accumulated time.
                if(shotDelay > 1f)
                {
                    float xDir2 = 0;
                    float yDir = player.Y;

                    // Fires right column first, then middle, then left, as grubShots counts 3, 2,
                    // 1.
                    if (grubShots == 3)
                        xDir2 = xLoc3;
                    if (grubShots == 2)
                        xDir2 = xLoc2;
                    if (grubShots == 1)
                        xDir2 = xLoc1;

                    // if this matches the target position, aim at player
                    if (xDir2 == xDir)
                        xDir2 = player.X;

                    // If above center, at least aim at row
                    if (yDir <= Location.Y + (5 * scale * 16))
                        yDir = Location.Y + (5 * scale * 16);

                    // Create grub
                    oGrub shot = new oGrub();
                    // Spawns 20 * scale below the head's origin Y, which is offset along the body
                    // angle.
                    shot.Location = new Vector2(Location.X, Location.Y + head.SpriteTransform.Origin.Y + 20 * scale);
                    // Get angle
                    shot.angle = MathHelper.ToDegrees((float)Math.Atan2(yDir - shot.Location.Y, xDir2 - shot.Location.X));
                    shot.speed = 150 * scale;
                    shot.isBullet = true;
                    shot.spawn = true;
                    Core.GameObjects.AddGameObject<oGrub>(ref shot, Layer);

                    grubShots--;
                    shotDelay = 0;
                }
            }
            #endregion

            #region Butt shots
            if (shots > 0)
            {
                // The body must first turn until it equals exactly 270 degrees before shots fire,
                // and the boss moves to 7.5 tiles above the player meanwhile. AimAngle is given
                // the current angle, the target and 180.
                if (bodyAngle != 270)
                {
                    bodyAngle = Game1.instance.AimAngle(bodyAngle, 270, 180);
                    moveTarget.Y = player.Y - 7.5f * scale * 16;
                    moveSpeed = crawlSpeed;
                }

                if (bodyAngle == 270)
                {
                    // Get angle of player TO body
                    float angle = MathHelper.ToDegrees((float)Math.Atan2(player.Y - Location.Y, player.X - Location.X));

                    // Face butt TOWARDS player
                    if (buttAngle != angle - 90)
                        buttAngle = Game1.instance.AimAngle(buttAngle, angle - 90, 45);

                    // Get location of butt
                    Vector2 buttLoc = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(buttAngle + 90)) * 76 * scale,
                                                         Location.Y + (float)Math.Sin(MathHelper.ToRadians(buttAngle + 90)) * 76 * scale);


                    // Create shots
                    shotDelay += time;
                    // Angry volleys fire every 0.05 s, normal ones every 0.75 s.
                    if (shotDelay > (!angry ? 0.75f : 0.05f))
                    {
                        #region Shoot
                        oShot shot = new oShot();
                        shot.Location = buttLoc;
                        shot.angle = buttAngle + 90;
                        shot.speed = 200 * scale;
                        shot.facing = facing;

                        shot.sheet = Game1.instance.objects16x16;
                        shot.spriteSeq = 5;

                        shot.canDeflect = true;

                        shot.power = new Vector2(40 * scale, -50 * scale);
                        shot.CollisionBox = new BoundingBox2D(-3 * scale, -2 * scale, 3 * scale, 2 * scale);

                        Core.GameObjects.AddGameObject<oShot>(ref shot, Layer);

                        shots--;
                        shotDelay = 0;
                        #endregion

                        
                    }
                }
            }
            // Between volleys the body turns back to 90 and the butt back to 0. The drop attack
            // checks bodyAngle == 90.
            if (shots <= 0)
            {
                if (bodyAngle != 90)
                    bodyAngle = Game1.instance.AimAngle(bodyAngle, 90, 180);

                if (buttAngle != 0)
                    buttAngle = Game1.instance.AimAngle(buttAngle, 0, 180);
            }

            #endregion

            #region Fan Attack
            if (fanTimer > 0)
            {
                fanTimer -= time;

                // Wings spin in opposite directions at 720 degrees per second, two full turns each
                // second.
                wing1Angle += 720 * time;
                wing2Angle -= 720 * time;

                dustTimer -= time;
                if(dustTimer <= 0)
                {
                    // A dust puff spawns every 0.03 s while the fan runs.
                    dustTimer = 0.03f;

                    pParticle dust = new pParticle();
                    // Dust starts anywhere within 80 * scale on either side of the boss.
                    dust.Location.X = Location.X + Core.RandomFloat(-80 * scale, 80 * scale);
                    dust.Location.Y = Location.Y + 5 * scale * 16;

                    // find tile
                    for(int j = 0; j < 13; j++)
                    {
                        if(Layer.IsTileSolid((int)dust.Location.X, (int)(Location.Y + (4 + j) * scale * 16), true))
                        {
                            dust.Location.Y = (int)(Location.Y + (4 + j) * 16 * scale);
                            j = 15;
                        }
                    }

                    dust.sheet = Game1.instance.objects16x16;
                    dust.spriteSeq = 11;
                    dust.alpha = 275f;
                    dust.vspeed = -25 * scale;
                    // Dust blows away from the boss horizontally, at 95 to 105 * scale.
                    dust.hspeed = (100f + Core.RandomFloat(-5, 5)) * scale * (dust.Location.X > Location.X ? 1 : -1);
                    dust.alphaDecay = Core.RandomFloatRange(250, 300);

                    int id = Core.GameObjects.AddGameObject<pParticle>(ref dust, Layer);

                    Game1.instance.particleCollection.GameObjectsList[id].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[id].sprite.VertFlip = Core.RandomChance(50);

                }

                // Give tinyb wind
                float windSpeed = 60;
                // The intro drop (phase -2) keeps the normal 60; later drops use the dropWind
                // chosen during the fall.
                if (dropAttack && phase >= 0)
                   windSpeed = dropWind;

                // Wind pushes the player away from the boss, so a player to the right gets
                // positive wind.
                Game1.instance.tinyBCollection.GameObjectsList[0].wind = windSpeed * scale * (player.X > Location.X ? 1 : -1);

            }
            #endregion

            #region Movement

            // Repositioning happens only between attacks: no drop, no fan, no volley, and the
            // intro over.
            if (!dropAttack && fanTimer <= 0 && shots == 0 && phase >= 0)
            {
                // Too far above player, need to move down
                if ((Location.Y + 80 * scale > player.Y && !Game1.instance.tinyBCollection.GameObjectsList[0].jump)
                    || shiftCount >= 2)
                {
                    moveTarget.Y = player.Y - 128 * scale;
                    moveSpeed = crawlSpeed;

                    // Move to a better positoin
                    if(hspeed == 0 && vspeed == 0)
                    {
                        if(!dropReturn)
                        {
                            if (moveTarget.X == xLoc1 || moveTarget.X == xLoc3)
                                moveTarget.X = xLoc2;
                            else if(moveTarget.X == xLoc2)
                                moveTarget.X = player.X > Location.X ? xLoc1 : xLoc3;
                        }
                    }
                    shiftCount = 0;
                }

                // Too far below
                if (Location.Y + 0 < Game1.instance.mainCamera.CameraPosition.Y)
                {
                    moveSpeed = crawlSpeed;
                    moveTarget.Y = Game1.instance.mainCamera.CameraPosition.Y;
                    shiftCount = 0;
                }

                // Drop attack
                if (Location.Y < minY && !grubAttack &&
                    fanTimer <= 0 && bodyAngle == 90 &&
                    Math.Abs(Location.Y - player.Y) < 10 * 16 * scale && dropCount >= 3)
                {
                    dropAttack = true;
                    dropDelay = 0;
                    dropCount = 0;
                }
            }

            // Normal movement
            if (dropAttack)
            {
                // First second: slide to the xDir column with legs spinning. After that: fall at
                // dropSpeed with a short fan refreshed every frame.
                dropDelay += time;
                if(dropDelay > 1)
                {
                    fanTimer = 0.05f;
                    // The target lies one pixel past maxY so that the check below reliably sees
                    // the landing.
                    moveTarget.Y = maxY + 1;
                    moveSpeed = dropSpeed;

                    // Is player close enough to be affected?
                    if (player.Y > Location.Y - 8 * scale * 16)
                        if (!(player.X < Location.X - 2f * scale * 16f ||
                            player.X > Location.X + 2f * scale * 16f))
                            dropWind = 0;
                        else
                            dropWind = 60;
                    else
                        dropWind = 0;
                }
                else
                {
                    moveTarget.X = xDir;

                    leg1Angle += 720 * time;
                    leg2Angle += 720 * time;
                    leg3Angle += 720 * time;
                    leg4Angle += 720 * time;

                    moveSpeed = crawlSpeed;
                }
            }

            // Landing ends the drop and enters the return state that the phase logic waits on.
            if(Location.Y >= maxY)
            {
                dropAttack = false;
                dropReturn = true;
            }

            #endregion

            #region Move
            // Each axis steps toward moveTarget and clamps so it never overshoots. With moveSpeed
            // 120 and a 0.1 s frame, Y moves 12 pixels but stops on the target if it is closer.
            vspeed = 0;
            hspeed = 0;

            if (Location.Y < moveTarget.Y)
            {
                vspeed = moveSpeed;

                Location.Y += vspeed * time;

                if (Location.Y > moveTarget.Y)
                    Location.Y = moveTarget.Y;
            }
            if (Location.Y > moveTarget.Y)
            {
                vspeed = -moveSpeed;

                Location.Y += vspeed * time;

                if (Location.Y < moveTarget.Y)
                    Location.Y = moveTarget.Y;
            }
            if (Location.X < moveTarget.X)
            {
                hspeed = moveSpeed;

                Location.X += hspeed * time;

                if (Location.X > moveTarget.X)
                    Location.X = moveTarget.X;
            }
            if (Location.X > moveTarget.X)
            {
                hspeed = -moveSpeed;

                Location.X += hspeed * time;

                if (Location.X < moveTarget.X)
                    Location.X = moveTarget.X;
            }

            // Speeds are zeroed on arrival, so later code can test vspeed == 0 or hspeed == 0 to
            // see that the boss is at rest.
            if (Location.X == moveTarget.X)
                hspeed = 0;
            if (Location.Y == moveTarget.Y)
                vspeed = 0;

            #endregion

            //Target
            Game1.instance.bossMeterCollection.GameObjectsList[myMeter].hp = hp;

            //Clear previous impact
            if (Destroy)
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;

            //Update impact location
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            #region Sprites
            // Offsets are in unscaled pixels and are multiplied by scale; angles are added to
            // bodyAngle to place each part in polar form around the center.
            float bodyOffset = 36;
            float buttOffset = 0;

            float wingOffset = 22;
            float wingAngle = -47;

            float legOffset1 = 18;
            float legAngle1 = -60;

            float legOffset2 = 26;
            float legAngle2 = -27;

            float headOffset = 35;

            #region Body
            body.SpriteTransform.Rotation = bodyAngle;
            body.Update();
            // The body sets BoundingBox first and every other part expands it, so the body must be
            // updated before the rest.
            body.SetBoundingBox(ref BoundingBox);

            #endregion
            #region Head
            // The head sits 36 * scale along the body angle; at bodyAngle 90 with scale 2, that is
            // (0, 72), straight below.
            head.SpriteTransform.Origin = new Vector2((float)Math.Cos(MathHelper.ToRadians(body.SpriteTransform.Rotation)) * bodyOffset * scale,
                                                      (float)Math.Sin(MathHelper.ToRadians(body.SpriteTransform.Rotation)) * bodyOffset * scale);
            head.SpriteTransform.Rotation = headAngle + bodyAngle;
            head.Update();
            head.ExpandBoundingBox(ref BoundingBox);
            #endregion

            #region Wings
            // The wings sit 22 * scale out at bodyAngle - 47 and bodyAngle + 47, one on each side
            // of the body axis.
            wing1.SpriteTransform.Origin = new Vector2((float)Math.Cos(MathHelper.ToRadians(bodyAngle + wingAngle)) * wingOffset * scale,
                                                      (float)Math.Sin(MathHelper.ToRadians(bodyAngle + wingAngle)) * wingOffset * scale);
            wing1.SpriteTransform.Rotation = wing1Angle + bodyAngle;
            wing1.Update();
            wing1.ExpandBoundingBox(ref BoundingBox);

            wing2.SpriteTransform.Origin = new Vector2((float)Math.Cos(MathHelper.ToRadians(bodyAngle - wingAngle)) * wingOffset * scale,
                                                      (float)Math.Sin(MathHelper.ToRadians(bodyAngle - wingAngle)) * wingOffset * scale);
            wing2.SpriteTransform.Rotation = wing2Angle + bodyAngle;
            wing2.Update();
            wing2.ExpandBoundingBox(ref BoundingBox);
            #endregion
            #region Legs
            // Legs 1 and 2 sit at -60 and -27 degrees from the body axis, and legs 3 and 4 mirror
            // them at +60 and +27.
            leg1.SpriteTransform.Origin = new Vector2((float)Math.Cos(MathHelper.ToRadians(bodyAngle + legAngle1)) * legOffset1 * scale,
                                                      (float)Math.Sin(MathHelper.ToRadians(bodyAngle + legAngle1)) * legOffset1 * scale);
            leg1.SpriteTransform.Rotation = leg1Angle + bodyAngle;
            leg1.Update();
            leg1.ExpandBoundingBox(ref BoundingBox);
            
            leg2.SpriteTransform.Origin = new Vector2((float)Math.Cos(MathHelper.ToRadians(bodyAngle + legAngle2)) * legOffset2 * scale,
                                                      (float)Math.Sin(MathHelper.ToRadians(bodyAngle + legAngle2)) * legOffset2 * scale);
            leg2.SpriteTransform.Rotation = leg2Angle + bodyAngle;
            leg2.Update();
            leg2.ExpandBoundingBox(ref BoundingBox);

            leg3.SpriteTransform.Origin = new Vector2((float)Math.Cos(MathHelper.ToRadians(bodyAngle - legAngle1)) * legOffset1 * scale,
                                                      (float)Math.Sin(MathHelper.ToRadians(bodyAngle - legAngle1)) * legOffset1 * scale);
            leg3.SpriteTransform.Rotation = leg3Angle + bodyAngle;
            leg3.Update();
            leg3.ExpandBoundingBox(ref BoundingBox);

            leg4.SpriteTransform.Origin = new Vector2((float)Math.Cos(MathHelper.ToRadians(bodyAngle - legAngle2)) * legOffset2 * scale,
                                                      (float)Math.Sin(MathHelper.ToRadians(bodyAngle - legAngle2)) * legOffset2 * scale);
            leg4.SpriteTransform.Rotation = leg4Angle + bodyAngle;
            leg4.Update();
            leg4.ExpandBoundingBox(ref BoundingBox);
            #endregion
            #region Butt
            
            butt.SpriteTransform.Rotation = buttAngle + bodyAngle;
            // buttOffset is 0, so the butt sprite stays centered on the body.
            butt.SpriteTransform.Origin = new Vector2((float)Math.Cos(MathHelper.ToRadians(body.SpriteTransform.Rotation)) * buttOffset * scale,
                                                      (float)Math.Sin(MathHelper.ToRadians(body.SpriteTransform.Rotation)) * buttOffset * scale);
            butt.Update();
            butt.ExpandBoundingBox(ref BoundingBox);
            #endregion
            // Positions
            // head
            Game1.instance.weakSpotCollection.GameObjectsList[headSpot].Location = Location + head.SpriteTransform.Origin;

            // butt
            Game1.instance.weakSpotCollection.GameObjectsList[buttSpot].Location = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(bodyAngle + buttAngle + 180)) *
                                                                                        headOffset * scale,
                                                                                        Location.Y + (float)Math.Sin(MathHelper.ToRadians(bodyAngle + buttAngle + 180)) *
                                                                                        headOffset * scale);
            #endregion
        }

        /// <summary>
        /// Draws legs, then body, butt and head, then wings. A later draw covers an earlier one, so
        /// the legs appear beneath and the wings on top.
        /// </summary>
        private void Draw()
        {
            // Draw below layers of enemy
            leg1.Draw();
            leg3.Draw();
            leg2.Draw();
            leg4.Draw();

            body.Draw();
            butt.Draw();
            head.Draw();

            // Draw above layer
            wing1.Draw();
            wing2.Draw();

            // Outlines the collision box in white, shifted by the local location set in
            // Internal_Draw.
            BoundingBox2D tempbuttBox2 = CollisionBox + Display.LocalLocation.Value;
            Display.DrawBoundingBox(ref tempbuttBox2, Color.White);

        }

        /// <summary>
        /// Runs for each object the engine reports overlapping. The exact type decides which
        /// collection ObjectIndex refers to.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            // Update clears handled at the start of every frame.
            if (handled) return;

            // SwordBox ---------------------------------------------
            if (GameObject.GetType() == typeof(oSwordBox))
            {
                // A sword hit needs a hurtful box, a new attackNum, a living boss and an expired
                // hit flash.
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful &&
                    hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum &&
                    dead == false && hitTime <= 0)
                {
                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,
                        Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);

                    // Hit star
                    oHitStar nstar = new oHitStar();
                    nstar.Location = starLoc;
                    Core.GameObjects.AddGameObject<oHitStar>(ref nstar, Layer);

                    hit = true;

                    hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;

                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;


                    // 0.1 s hit flash, during which further sword hits are refused.
                    hitTime = 0.1f;

                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    // The score is awarded on the hit that takes hp to zero or below; zeroing
                    // points blocks any repeat.
                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;

                        Game1.instance.bossPoints += points;

                        pScoreItem score = new pScoreItem();
                        score.points = points;


                        score.Location = starLoc;
                        Core.GameObjects.AddGameObject<pScoreItem>(ref score, Layer);

                        points = 0;
                    }

                }
            }

            // TinyB -------------------------------------------------
            if (GameObject.GetType() == typeof(oTinyB))
            {
                // The player is hurt only when the boss is not flashing and still alive, and the
                // player is neither invincible, already hit nor dead.
                if (hit == false && hp > 0 &&
                   Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible == false &&
                   Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit == false &&
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead == false)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            // Cat -------------------------------------------------
            if (GameObject.GetType() == typeof(oCat))
            {
                // Cats and bees are hurt only while ridden.
                if (hit == false && hp > 0 &&
                   Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }
            // Bee -------------------------------------------------
            if (GameObject.GetType() == typeof(oBee))
            {
                if (hit == false && hp > 0 &&
                   Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            if (GameObject.GetType() == typeof(oEnemyImpact))
            {
                // Accepts damage only from another enemy's hurtful impact with a new attackNum,
                // and only while this boss's own impact box is not hurtful.
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful &&
                    impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum &&
                    Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact &&
                    !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful &&
                    dead == false)
                {

                    impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;

                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location,
                        Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);

                    // Hit star
                    oHitStar nstar = new oHitStar();
                    nstar.Location = starLoc;
                    Core.GameObjects.AddGameObject<oHitStar>(ref nstar, Layer);

                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    // An impact with sDamage 0 still deals 1.
                    hp -= Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage == 0 ? 1 : Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage;
                    hit = true;
                }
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
        /// Layer must be set before Initialize reads Layer.TileMap. OldLocation is taken after
        /// Initialize has run.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oSpiderBee> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            PrevObjectIndex = -1;
            // Teleport makes the first Internal_UpdateWithCollisions treat any movement as a jump,
            // leaving no collision steps.
            Teleport = true;
            Initialize();
            OldLocation = Location;
        }

        public void Internal_Kill()
        {
            
        }

        /// <summary>
        /// Rewinds to the pre-update spot so that collision can replay the move in steps; each
        /// Internal_DoCollisionStepMovement call then adds one step.
        /// </summary>
        public void Internal_PrepareForCollision() { Location = OldLocation; }
        public void Internal_DoCollisionStepMovement() { Location = Location + CollisionStepMovement; }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // Collision box in world coordinates, rebuilt after every correction in the loop
            // below.
            BoundingBox2D LocalCollisionBoundingBox = new BoundingBox2D(ref this.CollisionBox, ref this.Location);

            // if we are checking for tile collision checking 
            if ((ParentCollection.CollideWithTileMap == true) && (Layer.TileMap != null) && (Location != OldLocation))
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;
                bool TileCollided = true;
                // Repeats until a pass finds no tile to push out of, since one push can expose
                // another overlap.
                while (TileCollided == true)
                {
                    int StartTileX = (int)LocalCollisionBoundingBox.X1 / TileWidth;
                    int StartTileY = (int)LocalCollisionBoundingBox.Y1 / TileHeight;
                    int EndTileX = (int)LocalCollisionBoundingBox.X2 / TileWidth;
                    int EndTileY = (int)LocalCollisionBoundingBox.Y2 / TileHeight;

                    // Tile indexes are clamped to the map, so boxes partly outside the map check
                    // only the tiles inside it.
                    if (StartTileX < 0)
                        StartTileX = 0;
                    if (StartTileY < 0)
                        StartTileY = 0;

                    if (EndTileX >= TileMap.Width)
                        EndTileX = TileMap.Width - 1;
                    if (EndTileY >= TileMap.Height)
                        EndTileY = TileMap.Height - 1;

                    // init the buffer
                    int NumberOfTilesToCheck = ((EndTileY - StartTileY + 1) + (EndTileX - StartTileX + 1));
                    if (Core.TilesToCheck.Length < NumberOfTilesToCheck) Core.TilesToCheck = new Point[NumberOfTilesToCheck];
                    int Index = 0;
                    // Only the column on the side the object moves toward is checked; with no X
                    // movement, none is.
                    if (CollisionStepMovement.X > 0.0f)
                    {
                        // go from the right to examine the tiles
                        for (int i = StartTileY; i <= EndTileY; ++i)
                        {
                            Core.TilesToCheck[Index] = new Point(EndTileX, i);
                            ++Index;
                        }
                    }
                    else if (CollisionStepMovement.X < 0.0f)
                    {
                        // go from the left to examine the tiles
                        for (int i = StartTileY; i <= EndTileY; ++i)
                        {
                            Core.TilesToCheck[Index] = new Point(StartTileX, i);
                            ++Index;
                        }
                    }
                    if (CollisionStepMovement.Y > 0.0f)
                    {
                        // go from the bottom to examine the tiles
                        // make sure we don't hit the same tile twice in corners
                        for (int i = (CollisionStepMovement.X >= 0.0f ? StartTileX : StartTileX + 1); i <= (CollisionStepMovement.X <= 0.0f ? EndTileX : EndTileX - 1); ++i)
                        {
                            Core.TilesToCheck[Index] = new Point(i, EndTileY);
                            ++Index;
                        }
                    }
                    else if (CollisionStepMovement.Y < 0.0f)
                    {
                        // go from the top to examine the tiles
                        for (int i = (CollisionStepMovement.X >= 0.0f ? StartTileX : StartTileX + 1); i <= (CollisionStepMovement.X <= 0.0f ? EndTileX : EndTileX - 1); ++i)
                        {
                            Core.TilesToCheck[Index] = new Point(i, StartTileY);
                            ++Index;
                        }
                    }

                    // check the tiles in this order
                    TileCollided = false;
                    for (int i = 0; (i < Index) && (TileCollided == false); ++i)
                    {
                        int XIndex = Core.TilesToCheck[i].X;
                        int YIndex = Core.TilesToCheck[i].Y;
                        if (TileMap.Map[XIndex, YIndex].TileID == cTileMap.BLANK_TILE)
                            continue;
                        eTileSolidity TileSolidity = TileSet.TileList[(int)TileMap.Map[XIndex, YIndex].TileID].Solidity;
                        if (TileSolidity == eTileSolidity.Solid)
                        {
                            // the tile is solid, where does the object collide
                            float XSubtract = CollisionStepMovement.X > 0.0f ? -(LocalCollisionBoundingBox.X2 - (XIndex * TileWidth)) : ((XIndex + 1) * TileWidth) - LocalCollisionBoundingBox.X1;
                            float YSubtract = CollisionStepMovement.Y > 0.0f ? -(LocalCollisionBoundingBox.Y2 - (YIndex * TileHeight)) : ((YIndex + 1) * TileHeight) - LocalCollisionBoundingBox.Y1;

                            // Fraction of the step needed to undo each penetration; the axis with
                            // the smaller value is the one actually hit first.
                            float XTime = CollisionStepMovement.X == 0.0f ? float.MaxValue : Math.Abs(XSubtract / CollisionStepMovement.X);
                            float YTime = CollisionStepMovement.Y == 0.0f ? float.MaxValue : Math.Abs(YSubtract / CollisionStepMovement.Y);
                            eTileSolidity NeighbourSolidity;

                            // check to see if we need to revert
                            if (CollisionStepMovement.X != 0.0f)
                            {
                                if (CollisionStepMovement.Y > 0.0f)
                                {
                                    // check up
                                    if (YIndex - 1 >= 0)
                                    {
                                        if (TileMap.Map[XIndex, YIndex - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            NeighbourSolidity = TileSet.TileList[(int)TileMap.Map[XIndex, YIndex - 1].TileID].Solidity;
                                            if (NeighbourSolidity == eTileSolidity.Solid)
                                                YTime = float.MaxValue; // this tile acts as though it has nothing there
                                        }
                                    }
                                }
                                else if (CollisionStepMovement.Y < 0.0f)
                                {
                                    // check bottom
                                    if (YIndex + 1 < TileMap.Height)
                                    {
                                        if (TileMap.Map[XIndex, YIndex + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            NeighbourSolidity = TileSet.TileList[(int)TileMap.Map[XIndex, YIndex + 1].TileID].Solidity;
                                            if (NeighbourSolidity == eTileSolidity.Solid)
                                                YTime = float.MaxValue; // this tile acts as though it has nothing there
                                        }
                                    }
                                }
                            }
                            if (CollisionStepMovement.Y != 0.0f)
                            {
                                if (CollisionStepMovement.X > 0.0f)
                                {
                                    // check left
                                    if (XIndex - 1 >= 0)
                                    {
                                        if (TileMap.Map[XIndex - 1, YIndex].TileID != cTileMap.BLANK_TILE)
                                        {
                                            NeighbourSolidity = TileSet.TileList[(int)TileMap.Map[XIndex - 1, YIndex].TileID].Solidity;
                                            if (NeighbourSolidity == eTileSolidity.Solid)
                                                XTime = float.MaxValue; // this tile acts as though it has nothing there
                                        }
                                    }
                                }
                                else if (CollisionStepMovement.X < 0.0f)
                                {
                                    // check right
                                    if (XIndex + 1 < TileMap.Width)
                                    {
                                        if (TileMap.Map[XIndex + 1, YIndex].TileID != cTileMap.BLANK_TILE)
                                        {
                                            NeighbourSolidity = TileSet.TileList[(int)TileMap.Map[XIndex + 1, YIndex].TileID].Solidity;
                                            if (NeighbourSolidity == eTileSolidity.Solid)
                                                XTime = float.MaxValue; // this tile acts as though it has nothing there
                                        }
                                    }
                                }
                            }

                            // Pushes out along the axis hit first, plus a small bias so the box
                            // ends just clear of the tile.
                            if (XTime < YTime)
                                this.Location.X += XSubtract + (CollisionStepMovement.X > 0.0f ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            else
                                this.Location.Y += YSubtract + (CollisionStepMovement.Y > 0.0f ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            TileCollided = true;
                            break;
                        }
                        else if (TileSolidity == eTileSolidity.OneWayTop)
                        {
                            // the tile is a platform
                            if ((CollisionStepMovement.Y > 0.0f) && (YIndex == EndTileY) && (LocalCollisionBoundingBox.Y2 - CollisionStepMovement.Y <= YIndex * TileHeight))
                            {
                                // if the bottom of the object lands on the platform, put it on top
                                float XSidePos = this.Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y * (LocalCollisionBoundingBox.Y2 - (YIndex * TileHeight)));
                                if (XSidePos + CollisionBox.X1 < (XIndex + 1) * TileWidth && XSidePos + CollisionBox.X2 > XIndex * TileWidth)
                                {
                                    Location.Y = (YIndex * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                    TileCollided = true;
                                }
                            }
                        }
                    }

                    // set the local bounding box for the next iteration
                    LocalCollisionBoundingBox.Set(ref CollisionBox, ref Location);
                }
            }

            // check for game object collisions if applicable
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Each listed type's collection checks this boss against its objects on the same
                // layer.
                foreach (Type Type in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[Type].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
            }
        }

        public void Internal_Update() { Update(); }
        public void Internal_LateUpdate() { }
        public void Internal_UpdateWithCollisions()
        {
            // OldLocation is saved before Update moves the boss, so the difference afterwards is
            // this frame's movement.
            OldLocation = Location;

            Update();
            // On a teleport frame the new position is accepted as is, and no collision stepping
            // happens.
            if (Teleport == true)
            {
                Teleport = false;
                OldLocation = Location;
            }


            // Splits the movement into equal steps: 30 pixels over 3 steps is 10 per step.
            CollisionStepMovement = (Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero;
        }
        public void Internal_Draw()
        {
            // Sprites draw relative to Display.LocalLocation, so it must be set before Draw.
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U> { Collide<U>(ref GameObject, ObjectIndex); }
    }
}
