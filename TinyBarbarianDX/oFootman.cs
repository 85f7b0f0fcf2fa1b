/*
 * Runs one footman enemy as a value-type Quail2D game object that walks, charges, pokes or throws
 * depending on its charger, poker and tosser flags. Initialize spawns two companion objects, an
 * oEnemyImpact that can hurt other enemies and an oAttack that can hurt tinyB, and keeps their
 * indices; every Update then writes this footman's location, hurt flags and boxes into those
 * entries of Game1's collections. Update picks one of three states each frame: flung after a hit,
 * dying once hp is gone, or normal behaviour, then moves by hspeed and vspeed. Collide reacts to
 * sword boxes, other enemies' impacts, spikes and riders. The Internal_ methods let the engine
 * replay each frame's move in small steps and push the collision box out of solid tiles.
 */
using System;
using Microsoft.Xna.Framework;
using Q = Quail2D.Core;
using Texture = Microsoft.Xna.Framework.Graphics.Texture2D;
using Quail2D;
namespace TinyBarbarianDX
{
    /// <summary>
    /// A struct, so each companion's state is changed through its collection's GameObjectsList
    /// entry, never through a local copy.
    /// </summary>
    public struct oFootman : Quail2D.IGameObject<oFootman>
    {
        /// <summary>
        /// Wide-sheet sprite, used for alert, hit and dying poses; Draw chooses between this and
        /// spriteTall.
        /// </summary>
        cSprite spriteWide;
        cSprite spriteTall;
        /// <summary>
        /// scale multiplies every pixel distance and speed below; myAttack indexes the companion
        /// oAttack; points is paid out once on the killing hit and then zeroed.
        /// </summary>
        int scale, myAttack, points;
        public int hp;
        /// <summary>
        /// playerDead latches true once tinyB is dead and is not cleared in this struct; Collide
        /// returns at once while handled is true, and Update clears it each frame.
        /// </summary>
        bool playerDead, handled;
        float time;
        /// <summary>
        /// attackNum of the last sword box and impact that hit this footman, so one swing or one
        /// impact lands only once; -1 means none.
        /// </summary>
        int hitNum, impactNum;
        public bool hit;
        /// <summary>
        /// alpha starts at 3 and drops 0.1 per second while dying, so the footman is removed 30
        /// seconds after death; hitTime is the 0.1 s cooldown after a sword hit.
        /// </summary>
        float alpha, hitTime;
        /// <summary>
        /// Knockback handed to tinyB, cats and bees on contact and copied to the impact companion
        /// in Initialize.
        /// </summary>
        Vector2 power;
        public bool charger, tosser, poker;
        /// <summary>
        /// Charger sub-states: skid slows a run once tinyB is behind, turn plays the turn animation
        /// before facing flips.
        /// </summary>
        bool turn, skid;
        /// <summary>
        /// attackX pushes the attack companion's target forward along facing; shotDelay is the
        /// tosser's countdown between throws.
        /// </summary>
        float attackX, shotDelay;
        bool needShot;
        public bool alert;
        /// <summary>
        /// Seconds an alert footman stands still before acting; reset to 0.5 on alert and 0.3 after
        /// landing from a hit.
        /// </summary>
        public float waitTime;
        bool drawTall;
        float turnTime;
        float marchSpeed, walkSpeed, accel;
        float jumpSpeed;
        public int facing;
        /// <summary>
        /// resistX and resistY are added to knockback in Collide, with resistX signed the same way
        /// as the push.
        /// </summary>
        float jumpPower, pauseTime, maxFall, resistX, resistY;
        bool jumpPause;
        bool jump;
        bool dead;
        public float vspeed;
        float hspeed, gravity;
        int myImpact;
        Quail2D.cGameObjectCollection<oFootman> ParentCollection;
        public Quail2D.cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Location at the start of the frame, used to rewind and replay the move in collision
        /// steps.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// One slice of this frame's movement; Internal_UpdateWithCollisions divides the total move
        /// by Q.NumberOfCollisionSteps.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// While true, the next Internal_UpdateWithCollisions treats the frame's move as a jump and
        /// sweeps nothing.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        /// <summary>
        /// BoundingBox is the sprites' drawn extent, set in Update; CollisionBox is relative to
        /// Location with its bottom at 0, so Location is the centre of the feet.
        /// </summary>
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;
        /// <summary>
        /// Runs from Internal_Initialize after Layer is set, because both companions are added to
        /// Layer; Location and the charger, poker and tosser flags must be set before adding, since
        /// the companions are placed at Location and pokers start alert.
        /// </summary>
        void Initialize()
        {
            spriteWide = new cSprite();
            spriteTall = new cSprite();
            spriteWide.Init(Game1.instance.footmanWide, 0, 0);
            spriteTall.Init(Game1.instance.footmanTall, 0, 0);
            // Above 1 the tint alpha changes nothing visible, so the fade only shows in the last
            // 10 seconds.
            alpha = 3f;
            scale = Game1.instance.scale;
            waitTime = 0.5f;
            hitNum = impactNum = -1;
            if (poker)
            {
                alert = true;
            }
            points = 75;
            hp = 5;
            // All physics values scale linearly; with scale 2, gravity is 1000 and maxFall 800
            // pixels per second.
            power.Y = -60 * scale;
            power.X = 40 * scale;
            resistX = -10 * scale;
            resistY = -30 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;
            marchSpeed = 30 * scale;
            walkSpeed = 60 * scale;
            accel = 120 * scale;
            jumpPower = 150 * scale;
            jumpSpeed = 40 * scale;

            // Ten scale-units wide and fifteen tall, centred on Location.X and ending at
            // Location.Y.
            CollisionBox = new BoundingBox2D(-5 * scale, -15 * scale, 5 * scale, 0);
            
            // im is only a template; the returned index reaches the live copy in
            // enemyImpactCollection, so all later changes go through that list.
            var im = new oEnemyImpact();
            im.Location = new Vector2(Location.X, Location.Y);
            myImpact = Q.GameObjects.AddGameObject(ref im, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            // Storing the index as id lets Collide ignore this footman's own impact.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
            
            // The attack companion is the hurtbox tinyB can be struck by; its box and hurtful flag
            // are rewritten by whichever behaviour attacks this frame.
            var at = new oAttack();
            at.Location = new Vector2(Location.X, Location.Y);
            myAttack = Q.GameObjects.AddGameObject(ref at, Layer);
            Game1.instance.attackCollection.GameObjectsList[myAttack].power = new Vector2(60 * scale, -60 * scale);
            Game1.instance.attackCollection.GameObjectsList[myAttack].id = myAttack;
        }

        /// <summary>
        /// Exactly one of the hit, dying and normal branches runs, then speed is clamped, the
        /// position advances and the companions and sprites are synced.
        /// </summary>
        void Update()
        {
            time = Q.TimeElapsed;
            handled = false;
            // Cleared every frame so the hurtbox is live only on frames where a behaviour below
            // switches it on again.
            Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = false;
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }
            drawTall = false;
            // An alert, non-poker footman within 50 pixels of the screen keeps the shared
            // enemiesAlertTime at 2, which the not-alert branch below uses to wake other on-screen
            // footmen.
            if (alert && !hit && !dead && !poker)
            {
                if (!Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
                {
                    Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].enemiesAlertTime = 2;
                }
            }
            if (hitTime > 0)
            {
                hitTime -= time;
            }
            // Flung state: the footman bounces with world-space hspeed until both speeds settle.
            if (hit)
            {
                alert = true;
                turn = skid = false;
                // Landing while falling or resting: vertical speed above 130*scale bounces back at
                // half; e.g. at scale 1, landing at 200 rebounds at -100, the next landing at 100
                // stops and clears hit.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, 
                    Location.X + CollisionBox.X2, vspeed > 0) && vspeed >= 0)
                {
                    if (vspeed > 130 * scale)
                    {
                        vspeed = -vspeed * 0.5f;
                    }
                    else
                    {
                        vspeed = 0;
                        hit = false;
                    }
                    // Each landing also halves hspeed until it is within 40*scale either way;
                    // clearing hit here or above ends the flung state.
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
                    vspeed += gravity * time;
                } if (hspeed > 40 * scale)
                {
                    power.X = hspeed;
                }
                else
                {
                    power.X = 40 * scale;
                }

                // Hitting a ceiling while rising reverses vertical speed.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, 
                    Location.X + CollisionBox.X2, vspeed > 0) && vspeed < 0)
                {
                    vspeed = -vspeed;
                }
                // Against a wall in the direction of travel, speed reverses at half and the same
                // amount is added upward; e.g. hspeed 200 into a right wall gives hspeed -100 and
                // vspeed 100 lower.
                if (Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1,
                    Location.Y + CollisionBox.Y2) && hspeed > 0 ||
                    Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1,
                    Location.Y + CollisionBox.Y2) && hspeed < 0)
                {
                    if (Math.Abs(hspeed) >= 40)
                    {
                        hspeed = -hspeed * 0.5f;
                        vspeed -= Math.Abs(hspeed);
                    }
                    else
                    {
                        hspeed = 0;
                    }
                }
                // The impact companion hurts other enemies only while this footman flies faster
                // than 100*scale sideways; otherwise it is off.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                if (Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                    // The fast-flight pose faces opposite the travel direction.
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        spriteWide.RunAnimation(6);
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
                    spriteWide.RunAnimation(5);
                } if (!hit)
                {
                    vspeed = 0;
                    waitTime = 0.3f;
                    facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }
            else if (hp <= 0)
            {
                dead = true;
                if (spriteWide.AnimationSequence != 8)
                {
                    spriteWide.RunAnimation(8);
                }
                hspeed = 0;
                alpha -= 0.1f * time;
                if (alpha <= 0)
                {
                    Destroy = true;
                }
            }
            else
            {
                power.X = 40 * scale;
                // Grounded when the row under the feet is solid and it is not rising; jump stays
                // true while airborne, which blocks the charger's hop.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, 
                    Location.X + CollisionBox.X2, vspeed >= 0) && vspeed >= 0)
                {
                    vspeed = 0;
                    jump = false;
                }
                else
                {
                    vspeed += gravity * time; jump = true;
                } if (alert)
                {
                    waitTime -= time;
                    if (waitTime > 0)
                    {
                        spriteWide.RunAnimation(0);
                        hspeed = 0;
                    }
                }

                var tPos = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
                // Not alert: it looks up to 8 tiles of 16*scale ahead at foot level and the first
                // solid tile shortens sight; a solid tile at t = 3 gives lookDist 48*scale, and t
                // = 100 ends the loop.
                if (!alert)
                {
                    spriteTall.RunAnimation(0);
                    hspeed = 0;
                    float lookDist = 128 * scale;
                    for (int t = 0; t < 8; t++)
                    {
                        if (Layer.IsTileSolid((int)(Location.X) + t * facing * 16 * scale, (int)Location.Y))
                        {
                            lookDist = t * 16 * scale;
                            t = 100;
                        }
                    }
                    var xDist = Math.Abs(tPos.X - Location.X);
                    var dist = xDist / 2;
                    // Since && binds tighter than ||, this alerts when tinyB is ahead within
                    // lookDist and vertically within half the horizontal distance, or when
                    // enemiesAlertTime is positive and the footman is on screen.
                    if (((facing == 1 && tPos.X < Location.X + lookDist && tPos.X > Location.X) ||
                        (facing == -1 && tPos.X > Location.X - lookDist && tPos.X < Location.X)) &&
                        (tPos.Y > Location.Y - dist && tPos.Y < Location.Y + dist) || 
                        Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].enemiesAlertTime > 0 && 
                        !Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
                    {
                        alert = true;
                        waitTime = 0.5f;
                    }
                }

                // Charger hop: a wall ahead up to 3 pixels above the feet with a free tile one
                // step up and ahead counts as a step; it hops with jumpPower up and jumpSpeed
                // forward only when grounded, not skidding and tinyB is not behind.
                if (charger)
                {
                    if (Layer.IsTileColumnSolid(Location.X + ((facing == 1) ? CollisionBox.X2 : CollisionBox.X1) + (2 * scale * facing),
                        Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3) && 
                        !Layer.IsTileSolid((int)Location.X + facing * 16 * scale, (int)Location.Y - 16 * scale))
                    { 
                        if (!(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X && facing == 1) &&
                        !(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X && facing == -1))
                        {
                            if (!jump && !jumpPause && !skid)
                            {
                                jump = true; vspeed -= jumpPower; hspeed = jumpSpeed * facing;
                                jumpPause = false;
                            }
                        }
                    }
                } if (charger && alert && waitTime <= 0)
                {
                    if ((facing == 1 && Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X ||
                        facing == -1 && Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X) &&
                        !skid && !turn)
                    {
                        hspeed = walkSpeed;
                        spriteWide.RunAnimation(1);
                        Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = true;
                        // Running hurtbox, 32 scale-units long and 11 tall, with a stronger
                        // 130*scale pushBack than the guard and sword boxes.
                        Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox =
                            new BoundingBox2D((facing == 1 ? 32 : 0) * scale, 2 * scale, (facing == 1 ? 0 : -32) * scale, 13 * scale);
                        attackX = 0;
                        Game1.instance.attackCollection.GameObjectsList[myAttack].pushBack = 130 * scale;
                    }
                    else if (skid)
                    {
                        if (hspeed > 0)
                        {
                            hspeed -= accel * time;
                            if (hspeed <= 0)
                            {
                                turn = true;
                                hspeed = 0;
                                spriteWide.RunAnimation(3);
                                skid = false;
                            }
                        }
                    }
                    else if (turn)
                    {
                        // During the turn, -walkSpeed with the old facing moves it back toward
                        // tinyB; when the animation ends facing flips and the run resumes.
                        hspeed = -walkSpeed;
                        if (!spriteWide.IsAnimating())
                        {
                            turn = false;
                            facing = -facing;
                            spriteWide.RunAnimation(1);
                            hspeed = walkSpeed;
                        }
                    }
                    else if (hspeed > 0)
                    {
                        skid = true;
                        spriteWide.RunAnimation(2);
                    }
                    else
                    {
                        turn = true;
                        spriteWide.RunAnimation(3);
                    }
                } if (Layer.IsTileColumnSolid(Location.X + ((facing == 1) ? CollisionBox.X2 : CollisionBox.X1) + (2 * scale * facing), Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3) && 
                    !skid && !turn && !poker && !tosser && pauseTime <= 0 && !jump)
                {
                    hspeed = 0;
                    if ((facing == -1 && tPos.X < Location.X) || (facing == 1 && tPos.X > Location.X))
                    {
                        waitTime = 0.5f;
                    }
                    if (tPos.Y < Location.Y - 1)
                    {
                        spriteTall.RunAnimation(0);
                        drawTall = true;
                        Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = true;
                        Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox =
                            new BoundingBox2D((facing == 1 ? 0 : 5) * scale, -18 * scale, (facing == 1 ? -5 : 0) * scale, 16 * scale);
                        attackX = 0;
                        Game1.instance.attackCollection.GameObjectsList[myAttack].pushBack = 50 * scale;
                    }
                    else
                    {
                        spriteWide.RunAnimation(0);
                        drawTall = false;
                    }
                } turnTime -= time;
                // Pokers march continuously, and the sword hurtbox reaches higher on animation
                // frames 0, 1 and 2 by 10, 4 and 16 scale-units.
                if (poker && hp > 0)
                {
                    hspeed = marchSpeed;
                    spriteTall.RunAnimation(2);
                    float swordExtend = 0;
                    if (spriteTall.AnimationFrame == 0)
                        swordExtend = 10;
                    if (spriteTall.AnimationFrame == 1)
                        swordExtend = 4;
                    if (spriteTall.AnimationFrame == 2)
                        swordExtend = 16;
                    Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = true;
                    Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox =
                        new BoundingBox2D((facing == 1 ? 0 : 5) * scale, (-18 - swordExtend) * scale, (facing == 1 ? -5 : 0) * scale, 10 * scale);
                    attackX = 7 * scale;
                    Game1.instance.attackCollection.GameObjectsList[myAttack].pushBack = 50 * scale;
                    // It turns at a wall ahead, or at a ledge with no solid tile just ahead under
                    // its feet while grounded; only the ledge turn waits for the 0.15 s cooldown.
                    if (Layer.IsTileColumnSolid(Location.X + (((facing == 1) ? CollisionBox.X2 : CollisionBox.X1) + scale * facing), Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3) ||
                    !Layer.IsTileSolid((int)Location.X + facing * scale, (int)Location.Y + 1, true) && vspeed == 0 && turnTime <= 0)
                    {
                        turnTime = 0.15f;
                        facing = -facing;
                    }
                } if (tosser && alert && hp > 0 && !playerDead)
                {
                    waitTime = 0;
                    if (spriteWide.AnimationSequence == 0)
                    {
                        facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1;
                    }
                    hspeed = vspeed = 0;
                    if (shotDelay >= 0 && Math.Abs(tPos.X - Location.X) < 400 * scale)
                    {
                        shotDelay -= time;
                        needShot = true;
                    }
                    else
                    {
                        // shotDelay is reset to 2 only once the throw animation has stopped, so
                        // throws come about 2 seconds apart.
                        if (!spriteWide.IsAnimating())
                        {
                            shotDelay = 2f;
                        }
                        spriteWide.RunAnimation(4);
                        if (spriteWide.AnimationFrame == 3 && needShot)
                        {
                            var s = new oShot();
                            s.breakLoc.X = 12 * scale;
                            s.Location = new Vector2(Location.X + 18 * scale * facing, Location.Y - 16 * scale);
                            // The shot is lobbed higher when tinyB stands more than 15 scale-units
                            // above the footman.
                            s.vspeed = (tPos.Y > Location.Y - 15 * scale ? -4 * scale : -15 * scale);
                            s.hspeed = 180 * scale;
                            s.gravity = 15 * scale;
                            s.facing = facing;
                            s.sheet = Game1.instance.footmanWide;
                            s.spriteSeq = 7;
                            s.power = new Vector2(40 * scale, -50 * scale);
                            s.CollisionBox = new BoundingBox2D(-18 * scale, -2 * scale, 18 * scale, 2 * scale);
                            Q.GameObjects.AddGameObject(ref s, Layer);
                            needShot = false;
                        }
                    }
                    // Once the countdown is reset, the idle pose returns.
                    if (shotDelay >= 0)
                    {
                        spriteWide.RunAnimation(0);
                    }
                } if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) &&
                    vspeed < 0)
                {
                    vspeed = -vspeed;
                } if (playerDead)
                {
                    hspeed = 0;
                    spriteTall.RunAnimation(0);
                    drawTall = true;
                }
            }
            // Both sprites are flipped when facing right (facing 1).
            if (facing == 1)
            { 
                spriteWide.HorzFlip = true;
                spriteTall.HorzFlip = true;
            }
            else
            {
                spriteWide.HorzFlip = false;
                spriteTall.HorzFlip = false;
            } if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            if (hp <= 0 && !hit)
            {
                dead = true;
            }
            
            // When flung, hspeed is a world velocity; otherwise it is a speed along facing.
            Location.X += hspeed * time * (hit ? 1 : facing);
            Location.Y += vspeed * time;
            // Destroy is passed to the impact companion so it leaves with its owner.
            if (Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            } 
            // Companions follow the footman; the attack target sits attackX ahead and 16*scale
            // above the feet.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
            Game1.instance.attackCollection.GameObjectsList[myAttack].masterLoc = Location;
            Game1.instance.attackCollection.GameObjectsList[myAttack].target = new Vector2(Location.X +
                (spriteWide.HorzFlip ?  attackX: -attackX), Location.Y - 16 * scale);
            spriteWide.TintColor = new Color(1f, 1f, 1f, alpha);
            spriteWide.Update();
            spriteTall.Update();
            // The tall sprite sets BoundingBox and the wide one expands it, so the box covers both
            // poses.
            spriteTall.SetBoundingBox(ref BoundingBox);
            spriteWide.ExpandBoundingBox(ref BoundingBox);
        }

        /// <summary>
        /// Wide pose for alert non-pokers unless guarding upward, and for hit or dead footmen; tall
        /// pose otherwise.
        /// </summary>
        void Draw()
        {
            if (((alert && !poker) && !drawTall) || hit || dead)
            {
                spriteWide.Draw();
            }
            else
            {
                spriteTall.Draw();
            }
            var CollisionBoxOnScreen = CollisionBox + Display.LocalLocation.Value;
        }

        /// <summary>
        /// ObjectIndex indexes the Game1 collection matching the other object's type, so each test
        /// reads that collection's entry.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, Quail2D.IGameObject<U>
        {
            if (handled)
            {
                return;
            }

            // A sword box hurts only when hurtful, from a new swing, before death and after the
            // 0.1 s cooldown.
            if (GameObject is oSwordBox && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead && hitTime <= 0)
            {
                // Pushes away from tinyB with resistX signed the same way; at scale 1 a push of
                // 100 with the footman to the right gives hspeed 90, and power.Y -60 gives vspeed
                // -90.
                hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X *
                    (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1) +
                    (resistX * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1));
                vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                Vector2 sLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location,
                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                var s = new oHitStar();
                s.Location = sLoc;
                Q.GameObjects.AddGameObject(ref s, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);
                hit = true; hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                hitTime = 0.1f;
                // The kill pays points into three totals and spawns a score item; zeroing points
                // stops another payout.
                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;
                    var pItem = new pScoreItem();
                    pItem.points = points;
                    pItem.Location = sLoc;
                    Q.GameObjects.AddGameObject(ref pItem, Layer);
                    points = 0;
                }
            }

            // Touching a vulnerable tinyB while this footman is alive and not flung knocks tinyB
            // back and alerts the footman.
            if (GameObject is oTinyB && !hit && hp > 0 &&
                !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible &&
                !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit &&
                !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
            {
                alert = true;
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
            // Cats and bees are knocked only while their ride flag is set.
            if (GameObject is oCat && !hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
            if (GameObject is oBee && !hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            // Another enemy's flying impact hurts, never this footman's own impact, and not while
            // this one is itself flying fast enough to hurt.
            if (GameObject is oEnemyImpact && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && 
                impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && 
                Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact &&
                !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead)
            {
                hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X *
                    (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1) +
                    (resistX * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1));
                vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
                Vector2 sLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location,
                    Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                var s = new oHitStar();
                s.Location = sLoc;
                Q.GameObjects.AddGameObject(ref s, Layer);
                // An sDamage of 0 still costs one hp.
                hp -= (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage != 0 ?
                    Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage : 1);
                hit = true;
                Game1.SFX.Play(Game1.SFX.enemyHit);
                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;
                    var pItem = new pScoreItem();
                    pItem.points = points;
                    pItem.Location = sLoc;
                    Q.GameObjects.AddGameObject(ref pItem, Layer);
                    points = 0;
                }
            }

            // Spikes, other than spike bushes, hurt only a footman already flung and falling,
            // doubling the spike's upward push.
            if (GameObject is oSpike && !Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].spikeBush &&
                hitTime <= 0 && hit && vspeed > 0 && !dead && hp > 0)
            {
                hspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.X * facing;
                vspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.Y * 2f;
                // Clearing hitNum lets the same sword swing hit again after a spike bounce.
                hitNum = -1;
                Vector2 sLoc = Game1.instance.GetStarLoc(Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].Location, Location,
                        Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                var s = new oHitStar();
                s.Location = sLoc;
                Q.GameObjects.AddGameObject(ref s, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);
                hit = true;
                hp -= 1;
                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;
                    var pItem = new pScoreItem();
                    pItem.points = points;
                    pItem.Location = sLoc;
                    Q.GameObjects.AddGameObject(ref pItem, Layer);
                    points = 0;
                }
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

        public void Internal_GetLocation(out Microsoft.Xna.Framework.Vector2 Location)
        {
            Location = this.Location;
        }

        public void Internal_GetBoundingBox(out Quail2D.BoundingBox2D BoundingBox)
        {
            BoundingBox = this.BoundingBox;
        }

        public void Internal_GetCollisionBox(out Quail2D.BoundingBox2D CollisionBox)
        {
            CollisionBox = this.CollisionBox;
        }

        public Quail2D.cGameObjectCollectionBase Internal_GetParentCollection()
        {
            return ParentCollection;
        }

        /// <summary>
        /// Layer must be set before Initialize adds companions; Teleport true keeps the first
        /// update from sweeping from an unplaced position.
        /// </summary>
        public void Internal_Initialize(Quail2D.cGameObjectCollection<oFootman> ParentCollection, Quail2D.cLayer Layer)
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
        }

        /// <summary>
        /// Rewinds to the frame's start so Internal_DoCollisionStepMovement can replay the move one
        /// slice at a time.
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
        /// Pushes the collision box out of solid tiles, then asks each listed collection to test
        /// this object for overlaps.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            var BB2 = new BoundingBox2D(ref CollisionBox, ref Location);
            // Collisions With The TileMap
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                var Map = Layer.TileMap;
                var TileSet = Map.TileSet;
                int w = TileSet.TileWidth, h = TileSet.TileHeight;
                bool Resolved = false;
                // Each pass resolves at most one solid tile and tests again until a pass finds
                // none.
                while (!Resolved)
                {
                    int xMin = (int)BB2.X1 / w, yMin = (int)BB2.Y1 / h, xMax = (int)BB2.X2 / w, yMax = (int)BB2.Y2 / h;
                    if (xMin < 0) { xMin = 0; } if (yMin < 0) { yMin = 0; } if (xMax >= Map.Width) { xMax = Map.Width - 1; }
                    if (yMax >= Map.Height) { yMax = Map.Height - 1; }
                    // One leading column plus one leading row at most; the shared buffer
                    // Q.TilesToCheck grows if too small.
                    int TilesToCheckCount = ((yMax - yMin) + 1) + ((xMax - xMin) + 1);
                    if (Q.TilesToCheck.Length < TilesToCheckCount)
                    {
                        Q.TilesToCheck = new Point[TilesToCheckCount];
                    }
                    int index = 0;
                    // Leading column in the X direction, then leading row in the Y direction minus
                    // the corner already listed; moving right and down checks column xMax on all
                    // rows and row yMax from xMin to xMax-1.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int i = yMin; i <= yMax; i++) { Q.TilesToCheck[index++] = new Point(xMax, i); }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int i = yMin; i <= yMax; i++) { Q.TilesToCheck[index++] = new Point(xMin, i); }
                    }
                    if (CollisionStepMovement.Y > 0)
                    {
                        for (int i = (CollisionStepMovement.X >= 0f ? xMin : xMin + 1); i <= (CollisionStepMovement.X <= 0f ? xMax : xMax - 1); i++) { Q.TilesToCheck[index++] = new Point(i, yMax); }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int i = (CollisionStepMovement.X >= 0f ? xMin : xMin + 1); i <= (CollisionStepMovement.X <= 0f ? xMax : xMax - 1); i++) { Q.TilesToCheck[index++] = new Point(i, yMin); }
                    }
                    Resolved = true;
                    for (int i = 0; i < index && Resolved == true; i++)
                    {
                        var TileIndex = Q.TilesToCheck[i];
                        int x = TileIndex.X, y = TileIndex.Y;
                        if (Map.Map[x, y].TileID != cTileMap.BLANK_TILE)
                        {
                            var Solidity = TileSet.TileList[Map.Map[x, y].TileID].Solidity;
                            if (Solidity == eTileSolidity.Solid)
                            {
                                // xAmount and yAmount are the pushes that move the leading edges
                                // just outside the tile.
                                float xAmount;
                                if (CollisionStepMovement.X > 0f)
                                {
                                    xAmount = -(BB2.X2 - (x * w));
                                }
                                else
                                {
                                    xAmount = ((x + 1) * w) - BB2.X1;
                                }
                                float yAmount;
                                if (CollisionStepMovement.Y > 0f)
                                {
                                    yAmount = -(BB2.Y2 - (y * h));
                                }
                                else
                                {
                                    yAmount = ((y + 1) * h) - BB2.Y1;
                                }
                                float xTime, yTime;
                                // Penetration divided by step speed; the axis with the smaller
                                // value is resolved, e.g. xAmount -1 at stepX 2 gives 0.5 and
                                // yAmount -3 at stepY 4 gives 0.75, so X is pushed.
                                xTime = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(xAmount / CollisionStepMovement.X);
                                yTime = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(yAmount / CollisionStepMovement.Y);
                                // A solid neighbour above a tile hit while falling means the tile
                                // is part of a wall, so the vertical push is ruled out; the next
                                // block does the same for walls beside a floor.
                                if (CollisionStepMovement.X != 0f)
                                {
                                    if (CollisionStepMovement.Y > 0f)
                                    {
                                        if (y - 1 >= 0 && Map.Map[x, y - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            var NewUpSolidity = TileSet.TileList[Map.Map[x, y - 1].TileID].Solidity;
                                            if (NewUpSolidity == eTileSolidity.Solid) { yTime = float.MaxValue; }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0f)
                                    {
                                        if (y + 1 < Map.Height && Map.Map[x, y + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            var NewDownSolidity = TileSet.TileList[Map.Map[x, y + 1].TileID].Solidity;
                                            if (NewDownSolidity == eTileSolidity.Solid) { yTime = float.MaxValue; }
                                        }
                                    }
                                }
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (x - 1 >= 0 && Map.Map[x - 1, y].TileID != cTileMap.BLANK_TILE)
                                        {
                                            var NewLeftSolidity = TileSet.TileList[Map.Map[x - 1, y].TileID].Solidity;
                                            if (NewLeftSolidity == eTileSolidity.Solid) { xTime = float.MaxValue; }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (x + 1 < Map.Width && Map.Map[x + 1, y].TileID != cTileMap.BLANK_TILE)
                                        {
                                            var NewRightSolidity = TileSet.TileList[Map.Map[x + 1, y].TileID].Solidity;
                                            if (NewRightSolidity == eTileSolidity.Solid) { xTime = float.MaxValue; }
                                        }
                                    }
                                }
                                if (xTime < yTime)
                                {
                                    // The bias moves the box slightly past the tile edge so it no
                                    // longer touches the tile.
                                    Location.X += (xAmount + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));
                                }
                                else
                                {
                                    Location.Y += (yAmount + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));
                                }
                                Resolved = false;
                                break;
                            }
                            else if (Solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && y == yMax && BB2.Y2 - CollisionStepMovement.Y <= y * h)
                            {
                                // Projects back along the step to the X where the feet crossed the
                                // tile top, and lands only if the box overlapped the tile there.
                                float xPos = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (BB2.Y2 - (y * h));
                                if (xPos + CollisionBox.X1 < (x + 1) * w && xPos + CollisionBox.X2 > x * w)
                                {
                                    Location.Y = (y * h) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                    Resolved = false;
                                } 
                            }
                        }
                    }
                    // Refresh the world box from the corrected Location before the next pass.
                    BB2.Set(ref CollisionBox, ref Location);
                }
            }
            // Collisions With Other GameObjects
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Each collection runs the overlap test, and hits come back through
                // Internal_Collide.
                foreach (var t in ParentCollection.CollideWithObjectTypes)
                {
                    Q.GameObjects.GameObjectCollections[t].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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
        /// The frame's move is split into equal slices; a 12-pixel move with 4 collision steps
        /// gives 3 pixels per step.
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
            CollisionStepMovement = (Location != OldLocation) ? ((Location - OldLocation) / Q.NumberOfCollisionSteps) : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Sprites draw relative to Display.LocalLocation, so it is set to this footman first.
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, Quail2D.IGameObject<U>
        {
            this.Collide(ref GameObject, ObjectIndex);
        }
    }
}
