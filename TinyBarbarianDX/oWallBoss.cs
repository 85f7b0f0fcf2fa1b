/*
 * Runs a stationary wall boss that alternates between a cannon volley and a door that lets out
 * sword soldiers, and is beaten once both of its weak spots reach zero hp. Initialize builds the
 * sprite parts and registers a front piece and two weak spots, keeping their collection indices in
 * mySpot and mySpot2. Update reads those spots every frame to mark cannons dead, feed the boss
 * meter and detect defeat. While the public active flag is set, phase 0 fires shots that alternate
 * between the cannons, and phase 1 opens the door, spawns soldiers, closes it and then counts back
 * to phase 0. The Internal_ members are the IGameObject surface: stepped movement, tile and object
 * collision, and drawing relative to Location.
 */
using Quail2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace TinyBarbarianDX
{
    /// <summary>
    /// A value type whose methods change their own copy in place; the Internal_ members forward to
    /// the private Initialize, Update, Draw, Collide and Kill.
    /// </summary>
    public struct oWallBoss : IGameObject<oWallBoss>
    {
        /// <summary>
        /// Sprite parts of the wall, each given an offset from Location by Init; Update later
        /// slides door, cannon1 and cannon2 by changing SpriteTransform.Origin.
        /// </summary>
        private cSprite main;
        private cSprite door;
        private cSprite mount1;
        private cSprite mount2;
        private cSprite cannon1;
        private cSprite cannon2;
        /// <summary>
        /// Copied from Game1.instance.scale; every pixel offset, speed and box in this struct is
        /// multiplied by it.
        /// </summary>
        private int scale;
        public bool active;
        /// <summary>
        /// Seconds the door stays open after the last soldier: pinned at 2 while doorTime is still
        /// set, then counted down in phase 1.
        /// </summary>
        private float stayOpenTime;
        /// <summary>
        /// True while soldiers are being let out; set in phase 1 while fewer than guysNeeded have
        /// spawned, and cleared one spawn delay after the last one.
        /// </summary>
        private bool doorTime;
        /// <summary>
        /// Target state of the door: true slides it open toward -42*scale, false slides it closed
        /// toward -18*scale.
        /// </summary>
        private bool openDoor;
        /// <summary>
        /// True from a cannon's turn until its recoil reaches the forward stop.
        /// </summary>
        private bool fire1;
        private bool fire2;
        /// <summary>
        /// One projectile is still owed for that cannon; it is cleared as soon as the shot spawns,
        /// so each turn fires at most once.
        /// </summary>
        private bool needShot1;
        private bool needShot2;
        /// <summary>
        /// Countdown between soldiers; it starts at 0, so the first soldier of a cycle comes out on
        /// the first frame the door is fully open.
        /// </summary>
        private float spawnGuysTimer;
        /// <summary>
        /// Soldiers spawned in the current door cycle; reset to 0 when phase returns to 0.
        /// </summary>
        private int spawnGuys;
        private float spawnDelay;
        /// <summary>
        /// Countdown back to phase 0; it is reloaded with 6 while soldiers are still spawning and
        /// only falls once doorTime clears.
        /// </summary>
        private float doorTimer;
        private int guysNeeded;
        public int hp;
        /// <summary>
        /// Indices returned by AddGameObject, used to reach the two spots in
        /// Game1.instance.weakSpotCollection.GameObjectsList.
        /// </summary>
        private int mySpot;
        private int mySpot2;
        private bool playerDead;
        private bool handled;
        /// <summary>
        /// Seconds elapsed this frame, copied from Core.TimeElapsed at the start of Update and used
        /// for every timer and slide.
        /// </summary>
        private float time;
        private int hitNum;
        private int impactNum;
        public bool hit;
        private Vector2 power;
        private float resistX;
        private float resistY;
        /// <summary>
        /// Set once, on the first frame both weak spots are at zero; it keeps the door open and
        /// lifts the player barrier.
        /// </summary>
        public bool dead;
        private bool deadCannon2;
        private bool deadCannon1;
        /// <summary>
        /// True when a cannon is back at its rest position; a cannon only takes its turn while
        /// ready.
        /// </summary>
        private bool ready1;
        private bool ready2;
        /// <summary>
        /// Shots actually spawned in the current volley, compared against shotsNeeded (6 with both
        /// cannons, 3 with one).
        /// </summary>
        private int totalShots;
        private int shotsNeeded;
        /// <summary>
        /// 0 runs the cannon volley, 1 runs the door and soldiers.
        /// </summary>
        private int phase;
        /// <summary>
        /// Seconds until the next turn; it also goes negative during the wind-up before a volley.
        /// </summary>
        private float fireTime;
        /// <summary>
        /// False gives the next turn to cannon1, true to cannon2; every turn flips it.
        /// </summary>
        private bool shotToggle;
        /// <summary>
        /// Horizontal speed for the next shot, recomputed at each turn and read by the firing code
        /// later in the same Update.
        /// </summary>
        private float shotPower;
        private bool cannonsReady;
        /// <summary>
        /// Index of the boss meter in bossMeterCollection, or -1 while none has been created.
        /// </summary>
        private int myMeter;
          
        /// <summary>
        /// Uses Location and Layer as already set on this copy: Internal_Initialize assigns Layer
        /// before calling here, and the front piece and weak spots are placed from Location.
        /// </summary>
        private void Initialize()
        {
            scale = Game1.instance.scale;
            main = default(cSprite);
            main.Init(Game1.instance.wallMain, 0, 0, 0);
            door = default(cSprite);
            // The door starts at -18*scale, which Update treats as fully closed.
            door.Init(Game1.instance.wallParts, -5*scale, -18*scale, 2);
            mount1 = default(cSprite);
            mount1.Init(Game1.instance.wallParts, -16 * scale, -46 * scale, 0);
            mount2 = default(cSprite);
            mount2.Init(Game1.instance.wallParts, -21 * scale, -75 * scale, 0);
            cannon1 = default(cSprite);
            // Cannons start at their rest offsets, -18*scale and -23*scale, which is where Update
            // retracts them after each shot.
            cannon1.Init(Game1.instance.wallParts, -18 * scale, -46 * scale, 1);
            cannon2 = default(cSprite);
            cannon2.Init(Game1.instance.wallParts, -23 * scale, -75 * scale, 1);
            spawnDelay = 0.75f;
            doorTimer = 3;
            ready1 = true;
            ready2 = true;
            hitNum = -1;
            impactNum = -1;
            hp = 100;
            power.Y = -60 * scale;
            power.X = 40 * scale;
            resistX = -10 * scale;
            resistY = -20 * scale;
            // X1 of this box is also the barrier edge Update holds the player behind; with scale 2
            // that edge lies at Location.X - 34.
            CollisionBox = new BoundingBox2D(-17 * scale, -92 * scale, 40 * scale, 0);
            
            // The front piece is added on the same layer at the same Location as the wall.
            oWallBossFront front = default(oWallBossFront);
            front.Location = Location;
            Core.GameObjects.AddGameObject<oWallBossFront>(ref front, Layer);
            oWeakSpot spot = default(oWeakSpot);
            spot.Location.X = Location.X - 16 * scale;
            spot.Location.Y = Location.Y - 46 * scale;
            // The two spots start at 24 and 12 hp, so the meter starts at 36 if neither is hit
            // before the boss becomes active.
            spot.hp = 24;
            spot.points = 500;
            mySpot = Core.GameObjects.AddGameObject<oWeakSpot>(ref spot, Layer);
            // The box is written on the stored spot, reached in weakSpotCollection through the
            // returned index, rather than on the local spot.
            Game1.instance.weakSpotCollection.GameObjectsList[mySpot].CollisionBox = new BoundingBox2D(-14 * scale, -8 * scale, 8 * scale, 8 * scale);
            oWeakSpot spot2 = default(oWeakSpot);
            spot2.Location.X = Location.X - 21 * scale;
            spot2.Location.Y = Location.Y - 75 * scale;
            spot2.hp = 12;
            spot2.points = 500;
            mySpot2 = Core.GameObjects.AddGameObject<oWeakSpot>(ref spot2, Layer);
            Game1.instance.weakSpotCollection.GameObjectsList[mySpot2].CollisionBox = new BoundingBox2D(-14 * scale, -8 * scale, 8 * scale, 8 * scale);

            // -1 marks that no meter exists yet; Update creates one on the first active frame.
            myMeter = -1;
        }

        private void Update()
        {
            time = Core.TimeElapsed;
            // Cleared every frame; Collide returns early while it is set.
            handled = false;
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }
            // The player is always entry 0 of tinyBCollection. While the boss is alive, a player X
            // past the wall's left edge (Location.X + CollisionBox.X1) makes the code write that
            // edge into forceLoc.X; once dead, the player can reach the exit.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > CollisionBox.X1 + Location.X && !dead)
            {
                Game1.instance.tinyBCollection.GameObjectsList[0].forceLoc.X = Location.X + CollisionBox.X1;
            }
            // The meter is created only once, because myMeter stays non-negative after this.
            if (active && myMeter == -1)
            {
                oBossMeter meter = default(oBossMeter);
                meter.hp = Game1.instance.weakSpotCollection.GameObjectsList[mySpot].hp + Game1.instance.weakSpotCollection.GameObjectsList[mySpot2].hp;
                myMeter = Core.GameObjects.AddGameObject<oBossMeter>(ref meter, Layer);
            }
            // This runs every frame after a spot dies, so RunAnimation is called again each frame.
            // Clamping overshoot to zero keeps the summed meter hp from dropping below zero.
            if (Game1.instance.weakSpotCollection.GameObjectsList[mySpot].hp <= 0)
            {
                deadCannon1 = true;
                mount1.RunAnimation(4);
                if (Game1.instance.weakSpotCollection.GameObjectsList[mySpot].hp < 0)
                {
                    Game1.instance.weakSpotCollection.GameObjectsList[mySpot].hp = 0;
                }
            }
            if (Game1.instance.weakSpotCollection.GameObjectsList[mySpot2].hp <= 0)
            {
                deadCannon2 = true;
                mount2.RunAnimation(3);
                if (Game1.instance.weakSpotCollection.GameObjectsList[mySpot2].hp < 0)
                {
                    Game1.instance.weakSpotCollection.GameObjectsList[mySpot2].hp = 0;
                }
            }
            // Guarded by !dead so it runs once: both spots are flagged for destruction, the door
            // is forced open and an exit is placed at Location.X + 16*scale, the same X the
            // soldiers spawn at.
            if (Game1.instance.weakSpotCollection.GameObjectsList[mySpot].hp <= 0 && Game1.instance.weakSpotCollection.GameObjectsList[mySpot2].hp <= 0 && !dead)
            {
                Game1.instance.weakSpotCollection.GameObjectsList[mySpot].Destroy = true;
                Game1.instance.weakSpotCollection.GameObjectsList[mySpot2].Destroy = true;
                dead = true;
                openDoor = true;
                oRoomExit wallExit = default(oRoomExit);
                wallExit.Location = new Vector2(Location.X + 16 * scale, Location.Y);
                wallExit.exit = true;
                Core.GameObjects.AddGameObject<oRoomExit>(ref wallExit, Layer);
            }
            if (active)
            {
                if (phase == 0)
                {
                    fireTime -= time;
                    // A live cannon count of two needs 6 shots, one needs 3, so each surviving
                    // cannon fires three times per volley.
                    shotsNeeded = !deadCannon1 && !deadCannon2 ? 6 : 3;
                    
                    // Wind-up: fireTime starts each volley at 0 and keeps falling, so both cannons
                    // are drawn back at 10*scale per second for about 0.3 seconds (about 3*scale
                    // units) before fireTime is reset and turns may begin.
                    if (!cannonsReady)
                    {
                        cannon1.SpriteTransform.Origin.X -= 10 * scale * time;
                        cannon2.SpriteTransform.Origin.X -= 10 * scale * time;
                        if (fireTime < -0.3f)
                        {
                            fireTime = 0f;
                            cannonsReady = true;
                        }
                    }
                    // Cannon1's turn needs the toggle false, the delay expired and the cannon at
                    // rest. A turn sets the 0.75 second delay and passes the toggle even when the
                    // cannon is dead and fires nothing, so with one cannon left its shots come
                    // about 1.5 seconds apart.
                    if (totalShots < shotsNeeded && ready1 && fireTime <= 0f && !shotToggle && cannonsReady)
                    {
                        // Each shot flies further than the last, twice as fast in growth once a
                        // cannon is dead. With scale 2 and both cannons alive, shots 0, 1 and 5
                        // get 120, 210 and 570; with one dead, shots 0, 1 and 2 get 120, 300 and
                        // 480.
                        shotPower = (60 + 45 * totalShots * (deadCannon1 || deadCannon2 ? 2 : 1)) * scale;
                        fire1 = true;
                        needShot1 = true;
                        fireTime = 0.75f;
                        shotToggle = !shotToggle;
                    }
                    if (totalShots < shotsNeeded && ready2 && fireTime <= 0f && shotToggle && cannonsReady)
                    {
                        shotPower = (60 + 45 * totalShots * (deadCannon1 || deadCannon2 ? 2 : 1)) * scale;
                        fire2 = true;
                        needShot2 = true;
                        fireTime = 0.75f;
                        shotToggle = !shotToggle;
                    }
                    // End of volley: the counters are reset and cannonsReady is cleared so the
                    // next volley starts with another wind-up.
                    if (totalShots >= shotsNeeded)
                    {
                        totalShots = 0;
                        phase++;
                        fireTime = 0f;
                        cannonsReady = false;
                    }
                }
                // Can run in the same frame phase 0 finished, since these blocks are separate ifs.
                if (phase == 1)
                {
                    guysNeeded = 4;
                    // The decrement comes before the reset below, so stayOpenTime stays pinned at
                    // 2 until doorTime clears and only then really counts down.
                    if (spawnGuys >= guysNeeded)
                    {
                        stayOpenTime -= time;
                    }
                    if (spawnGuys >= guysNeeded && stayOpenTime <= 0f)
                    {
                        openDoor = false;
                    }
                    // Once all soldiers are out but the final spawn tick has not yet cleared
                    // doorTime, both countdowns are reloaded; before that, doorTime starts the
                    // spawn sequence.
                    if (spawnGuys >= guysNeeded && doorTime)
                    {
                        stayOpenTime = 2f;
                        doorTimer = 6f;
                    }
                    else if (spawnGuys < guysNeeded)
                    {
                        doorTime = true;
                    }
                    // After doorTime clears, the door closes 2 seconds later and the next volley
                    // starts 6 seconds later, with the soldier count reset for the next cycle.
                    if (!doorTime)
                    {
                        doorTimer -= time;
                        if (doorTimer <= 0f)
                        {
                            phase = 0;
                            spawnGuys = 0;
                        }
                    }
                }
                // Soldiers only spawn once the door is fully open; exact equality works because
                // the opening code clamps Origin.Y to exactly -42*scale.
                if (doorTime && !dead)
                {
                    openDoor = true;
                    if (door.SpriteTransform.Origin.Y == -42 * scale)
                    {
                        // Soldiers come out spawnDelay (0.75 s) apart, and one more delay after
                        // the fourth one clears doorTime, which lets phase 1 start its close and
                        // return timers.
                        spawnGuysTimer -= time;
                        if (spawnGuysTimer <= 0f)
                        {
                            if (spawnGuys >= guysNeeded)
                            {
                                doorTime = false;
                            }
                            else
                            {
                                spawnGuys++;
                                if (spawnGuys <= guysNeeded)
                                {
                                    oSwordFootman footman = default(oSwordFootman);
                                    // Spawned at the door opening, facing -1 and already alert.
                                    footman.Location = new Vector2(Location.X + 16 * scale, Location.Y - 18);
                                    footman.facing = -1;
                                    footman.alert = true;
                                    footman.spawn = true;
                                    Core.GameObjects.AddGameObject<oSwordFootman>(ref footman, Layer);
                                    spawnGuysTimer = spawnDelay;
                                }
                                else
                                {
                                    oFootman footman = default(oFootman);
                                    footman.Location = new Vector2(Location.X + 16 * scale, Location.Y - 18);
                                    footman.charger = true;
                                    footman.facing = -1;
                                    footman.alert = true;
                                    footman.waitTime = 0f;
                                    Core.GameObjects.AddGameObject<oFootman>(ref footman, Layer);
                                    spawnGuysTimer = spawnDelay;
                                }
                            }
                        }
                    }
                }
                // Opening covers 24*scale at 30*scale per second (0.8 s) and closing at 80*scale
                // per second (0.3 s). The shared looping sound in Game1.instance.door is started
                // only when that handle is null, and stopped when the door reaches either stop.
                if (openDoor || dead)
                {
                    if (door.SpriteTransform.Origin.Y > -42 * scale)
                    {
                        if (Game1.instance.door == null)
                        {
                            Game1.instance.door = Game1.SFX.PlayLooping(Game1.SFX.wallDoor, XNAToMonoGameSupport.MasterVolume.MasterSoundEffectVolume);
                        }
                        door.SpriteTransform.Origin.Y -= 30 * scale * time;
                        if (door.SpriteTransform.Origin.Y < -42 * scale)
                        {
                            // Clamped to the exact stop value, which the spawn check compares
                            // against with ==.
                            door.SpriteTransform.Origin.Y = -42 * scale;
                            Game1.SFX.StopLoopingSound(ref Game1.instance.door);
                        }
                    }
                }
                else if (door.SpriteTransform.Origin.Y < -18 * scale)
                {
                    if (Game1.instance.door == null)
                    {
                        Game1.instance.door = Game1.SFX.PlayLooping(Game1.SFX.wallDoor, XNAToMonoGameSupport.MasterVolume.MasterSoundEffectVolume);
                    }
                    door.SpriteTransform.Origin.Y += 80 * scale * time;
                    if (door.SpriteTransform.Origin.Y > -18 * scale)
                    {
                        door.SpriteTransform.Origin.Y = -18 * scale;                             
                        Game1.SFX.StopLoopingSound(ref Game1.instance.door);
                    }
                }
                // While firing and alive: spawn the owed shot, then kick the cannon forward to
                // -12*scale at 200*scale per second (about 0.03 s). After fire1 clears, the else
                // branch pulls it back to -18*scale at 10*scale per second (about 0.6 s) and sets
                // ready1. A dead cannon goes straight to the pull-back branch, so it settles at
                // rest.
                if (fire1 && !deadCannon1)
                {
                    ready1 = false;
                    if (needShot1)
                    {
                        oHitStar star = default(oHitStar);
                        // Muzzle point: the cannon offset -18*scale moved a further 14*scale left
                        // and 43*scale up. The flash, shot and smoke all start here.
                        star.Location = new Vector2(Location.X - 18 * scale - 14 * scale, Location.Y - 43 * scale);
                        Core.GameObjects.AddGameObject<oHitStar>(ref star, Layer);
                        Game1.SFX.Play(Game1.SFX.cannonFire);
                        oShot shot = default(oShot);
                        shot.dust = true;
                        shot.Location = new Vector2(Location.X - 18 * scale - 14 * scale, Location.Y - 43 * scale);
                        // Launch speed upward and gravity are fixed, so shotPower alone changes
                        // how far each shot lands.
                        shot.vspeed = -50 * scale;
                        shot.hspeed = shotPower;
                        shot.gravity = 350 * scale;
                        shot.facing = -1;
                        shot.sheet = Game1.instance.objects16x16;
                        shot.spriteSeq = 27;
                        shot.power = new Vector2(40 * scale, -50 * scale);
                        shot.CollisionBox = new BoundingBox2D(-4 * scale, -4 * scale, 4 * scale, 4 * scale);
                        Core.GameObjects.AddGameObject<oShot>(ref shot, Layer);
                        needShot1 = false;
                        // Counted only here, for shots actually spawned, so a dead cannon's turn
                        // does not count toward shotsNeeded.
                        totalShots++;
                        // Five smoke particles at 140, 160, 180, 200 and 220 degrees form a fan
                        // around 180; each one is then flipped at random through the index
                        // returned for it in particleCollection.
                        for (int index = 0; index <= 4; index++)
                        {
                            pParticle particle = default(pParticle);
                            particle.Location = new Vector2(Location.X - 18 * scale - 14 * scale, Location.Y - 43 * scale);
                            particle.sheet = Game1.instance.objects16x16;
                            particle.spriteSeq = 11;
                            particle.angle = 140 + 20 * index;
                            particle.speed = Core.RandomFloat(100f, 120f) * scale;
                            particle.alpha = 250f;
                            particle.alphaDecay = Core.RandomFloatRange(450f, 460f);
                            var num = Core.GameObjects.AddGameObject(ref particle, Layer);
                            Game1.instance.particleCollection.GameObjectsList[num].sprite.HorzFlip = Core.RandomChance(50f);
                            Game1.instance.particleCollection.GameObjectsList[num].sprite.VertFlip = Core.RandomChance(50f);
                        }
                    }
                    if (cannon1.SpriteTransform.Origin.X < -12 * scale)
                    {
                        cannon1.SpriteTransform.Origin.X += 200 * scale * time;
                        if (cannon1.SpriteTransform.Origin.X > -12 * scale)
                        {
                            cannon1.SpriteTransform.Origin.X = -12 * scale;
                            fire1 = false;
                        }
                    }
                }
                else if (cannon1.SpriteTransform.Origin.X > -18 * scale)
                {
                    cannon1.SpriteTransform.Origin.X -= 10 * scale * time;
                    if (cannon1.SpriteTransform.Origin.X < -18 * scale)
                    {
                        cannon1.SpriteTransform.Origin.X = -18 * scale;
                        ready1 = true;
                    }
                }
                // Cannon2 mirrors cannon1 with its own offsets: muzzle 23*scale + 14*scale left
                // and 72*scale up, rest at -23*scale, forward stop at -17*scale.
                if (fire2 && !deadCannon2)
                {
                    ready2 = false;
                    if (needShot2)
                    {
                        oHitStar star = default(oHitStar);
                        star.Location = new Vector2(Location.X - 23 * scale - 14 * scale, Location.Y - 72 * scale);
                        Core.GameObjects.AddGameObject<oHitStar>(ref star, Layer);
                        Game1.SFX.Play(Game1.SFX.cannonFire);
                        oShot shot = default(oShot);
                        shot.dust = true;
                        shot.Location = new Vector2(Location.X - 23 * scale - 14 * scale, Location.Y - 72 * scale);
                        shot.vspeed = -50 * scale;
                        shot.hspeed = shotPower;
                        shot.gravity = 350 * scale;
                        shot.facing = -1;
                        shot.sheet = Game1.instance.objects16x16;
                        shot.spriteSeq = 27;
                        shot.power = new Vector2(40 * scale, -50 * scale);
                        shot.CollisionBox = new BoundingBox2D(-4 * scale, -4 * scale, 4 * scale, 4 * scale);
                        Core.GameObjects.AddGameObject<oShot>(ref shot, Layer);
                        needShot2 = false;
                        totalShots++;
                        for (int index = 0; index <= 4; index++)
                        {
                            pParticle particle = default(pParticle);
                            particle.Location = new Vector2(Location.X - 23 * scale - 14 * scale, Location.Y - 72 * scale);
                            particle.sheet = Game1.instance.objects16x16;
                            particle.spriteSeq = 11;
                            particle.angle = 140 + 20 * index;
                            particle.speed = Core.RandomFloat(100f, 120f) * scale;
                            particle.alpha = 250f;
                            particle.alphaDecay = Core.RandomFloatRange(450f, 460f);
                            var num = Core.GameObjects.AddGameObject(ref particle, Layer);
                            Game1.instance.particleCollection.GameObjectsList[num].sprite.HorzFlip = Core.RandomChance(50f);
                            Game1.instance.particleCollection.GameObjectsList[num].sprite.VertFlip = Core.RandomChance(50f);
                        }
                    }
                    if (cannon2.SpriteTransform.Origin.X < -17 * scale)
                    {
                        cannon2.SpriteTransform.Origin.X += 200 * scale * time;
                        if (cannon2.SpriteTransform.Origin.X > -17 * scale)
                        {
                            cannon2.SpriteTransform.Origin.X = -17 * scale;
                            fire2 = false;
                        }
                    }
                }
                else if (cannon2.SpriteTransform.Origin.X > -23 * scale)
                {
                    cannon2.SpriteTransform.Origin.X -= 10 * scale * time;
                    if (cannon2.SpriteTransform.Origin.X < -23 * scale)
                    {
                        cannon2.SpriteTransform.Origin.X = -23 * scale;
                        ready2 = true;
                    }
                }
            }
            // Refreshed every frame with the summed, clamped spot hp, including after defeat.
            if (myMeter != -1)
            {
                Game1.instance.bossMeterCollection.GameObjectsList[myMeter].hp = Game1.instance.weakSpotCollection.GameObjectsList[mySpot].hp + Game1.instance.weakSpotCollection.GameObjectsList[mySpot2].hp;
            }
            // main sets BoundingBox and the door then expands it; in the other order, the door's
            // extent would be overwritten.
            main.Update();
            main.SetBoundingBox(ref BoundingBox);
            door.Update();
            door.ExpandBoundingBox(ref BoundingBox);
            mount1.Update();
            mount2.Update();
            cannon1.Update();
            cannon2.Update();
        }

        /// <summary>
        /// Parts are drawn in this order. A cannon is hidden once its spot reaches zero hp, while
        /// its mount keeps drawing and shows the animation Update started.
        /// </summary>
        private void Draw()
        {
            main.Draw();
            door.Draw();
            mount1.Draw();
            mount2.Draw();
            if (Game1.instance.weakSpotCollection.GameObjectsList[mySpot].hp > 0)
            {
                cannon1.Draw();
            }
            if (Game1.instance.weakSpotCollection.GameObjectsList[mySpot2].hp > 0)
            {
                cannon2.Draw();
            }
        }

        /// <summary>
        /// Collisions reported to the boss produce no response; the body only returns early when
        /// handled is set.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex)
        where U : struct, IGameObject<U>
        {
            if (handled)
            {
                return;
            }
        }

        /// <summary>
        /// Stops the shared door loop so a door sound still playing when the boss is removed is
        /// stopped too.
        /// </summary>
        private void Kill()
        {
            Game1.SFX.StopLoopingSound(ref Game1.instance.door);
        }

        #region Internal Members

        /// <summary>
        /// PrevObjectIndex is bookkeeping for the owning collection; Internal_Initialize sets it to
        /// -1.
        /// </summary>
        public int Internal_GetPrevObjectIndex()
        {
          return PrevObjectIndex;
        }

        public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
        {
          this.PrevObjectIndex = PrevObjectIndex;
        }

        #endregion

        #region Defaultable

        private cGameObjectCollection<oWallBoss> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;

        /// <summary>
        /// Location at the start of the frame; Internal_PrepareForCollision rewinds to it before
        /// the stepped movement is replayed.
        /// </summary>
        private Vector2 OldLocation;
        /// <summary>
        /// One collision step's share of this frame's movement, computed in
        /// Internal_UpdateWithCollisions.
        /// </summary>
        public Vector2 CollisionStepMovement;

        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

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
        /// Layer must be stored before Initialize, which adds the front, the weak spots and later
        /// objects on it. Teleport makes the first Internal_UpdateWithCollisions treat the spawn
        /// position as no movement.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oWallBoss> ParentCollection, cLayer Layer)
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
        /// Rewinds to the frame-start position so the movement can be reapplied in
        /// CollisionStepMovement increments.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
          Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
          Location.X += CollisionStepMovement.X;
          Location.Y += CollisionStepMovement.Y;
        }

        /// <summary>
        /// Tests the collision box against solid and one-way tiles on the edges it is moving into,
        /// pushing Location back out and rescanning until nothing overlaps, then hands off to every
        /// object type this collection collides with.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
          // Collision box offset by Location, giving world coordinates.
          BoundingBox2D WorldBox = new BoundingBox2D(ref CollisionBox, ref Location);

          if (ParentCollection.CollideWithTileMap)
          {
            // Skipped when the object has not moved this frame.
            if (Layer.TileMap != null && Location != OldLocation)
            {
              cTileMap TileMap = Layer.TileMap;
              cTileSet TileSet = TileMap.TileSet;

              int TileWidth = TileSet.TileWidth;
              int TileHeight = TileSet.TileHeight;

              bool done = false;
              while (!done)
              {
                // Tile range covered by the box; negative coordinates give indices below zero,
                // which the clamps below raise to 0.
                int MinX = (int)WorldBox.X1 / TileWidth;
                int MinY = (int)WorldBox.Y1 / TileHeight;
                int MaxX = (int)WorldBox.X2 / TileWidth;
                int MaxY = (int)WorldBox.Y2 / TileHeight;

                if (MinX < 0)
                  MinX = 0;
                if (MinY < 0)
                  MinY = 0;
                if (MaxX >= TileMap.Width)
                  MaxX = TileMap.Width - 1;
                if (MaxY >= TileMap.Height)
                  MaxY = TileMap.Height - 1;

                // Enough room for one edge column plus one edge row. For example, a box over tiles
                // x 3..5 and y 7..8 needs 2 + 3 = 5 slots, and a right-and-down move uses 4 of
                // them. The shared buffer only grows.
                int MaxTilesToCheck = (MaxY - MinY + 1) + (MaxX - MinX + 1);
                if (Core.TilesToCheck.Length < MaxTilesToCheck)
                  Core.TilesToCheck = new Point[MaxTilesToCheck];

                int TotalTilesToCheck = 0;
                // Only the leading column is scanned: MaxX when moving right, MinX when moving
                // left.
                if (CollisionStepMovement.X > 0)
                {
                  // Right
                  for (int y = MinY; y <= MaxY; y++)
                  {
                    Core.TilesToCheck[TotalTilesToCheck++] = new Point(MaxX, y);
                  }
                }
                else if (CollisionStepMovement.X < 0)
                {
                  // Left
                  for (int y = MinY; y <= MaxY; y++)
                  {
                    Core.TilesToCheck[TotalTilesToCheck++] = new Point(MinX, y);
                  }
                }
                if (CollisionStepMovement.Y > 0)
                {
                  // Down
                  for (int x = (CollisionStepMovement.X < 0 ? MinX + 1 : MinX); x <= (CollisionStepMovement.X > 0 ? MaxX - 1 : MaxX); x++)
                  {
                    Core.TilesToCheck[TotalTilesToCheck++] = new Point(x, MaxY);
                  }
                }
                else if (CollisionStepMovement.Y < 0)
                {
                  // Up
                  for (int x = (CollisionStepMovement.X < 0 ? MinX + 1 : MinX); x <= (CollisionStepMovement.X > 0 ? MaxX - 1 : MaxX); x++)
                  {
                    Core.TilesToCheck[TotalTilesToCheck++] = new Point(x, MinY);
                  }
                }

                done = true;

                // The first solid tile found is resolved, and then the whole scan repeats with the
                // moved box.
                for (int t = 0; t < TotalTilesToCheck && done != false; t++)
                {
                  int TileX = Core.TilesToCheck[t].X;
                  int TileY = Core.TilesToCheck[t].Y;

                  if (TileMap.Map[TileX, TileY].TileID != ushort.MaxValue)
                  {
                    eTileSolidity Solidty = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;
                    if (Solidty == eTileSolidity.Solid)
                    {
                      // Ox and Oy are the signed overlap with the tile on each axis. For example,
                      // with 16-pixel tiles moving right and WorldBox.X2 at 49 against tile 3
                      // (left edge 48), Ox is -1.
                      float Ox;
                      if (CollisionStepMovement.X > 0)
                        Ox = -(WorldBox.X2 - (TileX * TileWidth));
                      else
                        Ox = ((TileX + 1) * TileWidth) - WorldBox.X1;

                      float Oy;
                      if (CollisionStepMovement.Y > 0)
                        Oy = -(WorldBox.Y2 - (TileY * TileHeight));
                      else
                        Oy = ((TileY + 1) * TileHeight) - WorldBox.Y1;

                      // Overlap divided by the step gives how many steps back the box entered on
                      // that axis; the axis with the smaller value is the side it crossed into. In
                      // the example above, a step X of 2 gives AdjustmentX 0.5.
                      float AdjustmentX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(Ox / CollisionStepMovement.X);
                      float AdjustmentY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(Oy / CollisionStepMovement.Y);

                      // If the tile's neighbour toward the mover along the other axis is also
                      // solid, the face in between is inside a wall, so that axis is ruled out;
                      // this stops the box catching on seams between adjacent tiles.
                      if (CollisionStepMovement.X != 0)
                      {
                        if (CollisionStepMovement.Y > 0)
                        {
                          if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != ushort.MaxValue)
                          {
                            eTileSolidity tmpSolidty = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;
                            if (tmpSolidty == eTileSolidity.Solid)
                              AdjustmentY = float.MaxValue;
                          }
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                          if (TileY + 1 < TileMap.Height && TileMap.Map[TileX, TileY + 1].TileID != ushort.MaxValue)
                          {
                            eTileSolidity tmpSolidty = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;
                            if (tmpSolidty == eTileSolidity.Solid)
                              AdjustmentY = float.MaxValue;
                          }
                        }
                      }
                      if (CollisionStepMovement.Y != 0)
                      {
                        if (CollisionStepMovement.X > 0)
                        {
                          if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != ushort.MaxValue)
                          {
                            eTileSolidity tmpSolidty = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;
                            if (tmpSolidty == eTileSolidity.Solid)
                              AdjustmentX = float.MaxValue;
                          }
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                          if (TileX + 1 < TileMap.Width && TileMap.Map[TileX + 1, TileY].TileID != ushort.MaxValue)
                          {
                            eTileSolidity tmpSolidty = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;
                            if (tmpSolidty == eTileSolidity.Solid)
                              AdjustmentX = float.MaxValue;
                          }
                        }
                      }

                      // The push goes along the chosen axis, plus Core.CollisionResponseBias
                      // further away from the tile.
                      if (AdjustmentX < AdjustmentY)
                        Location.X += Ox + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                      else
                        Location.Y += Oy + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                      // done = false makes the outer while loop rescan after the move.
                      done = false;
                      break;
                    }
                    else if (Solidty == eTileSolidity.OneWayTop)
                    {
                      // If tile is a platform, it is only solid when moving down.
                      if (CollisionStepMovement.Y > 0)
                      {
                        // Platforms only stop the box in the bottom row it overlaps, and only if
                        // its bottom was at or above the tile top before this step.
                        if (TileY == MaxY)
                        {
                          // Collision Box bottom was not below the tile top before this step.
                          if (WorldBox.Y2 - CollisionStepMovement.Y <= (TileY * TileHeight))
                          {
                            // Get the X value that the character has at the point they intersect the
                            // top of the platform tile at.  Then check if that X value is within
                            // the tile itself.  If not they don't collide.
                            float IntersectX = Location.X -
                            (CollisionStepMovement.X / CollisionStepMovement.Y)
                            * (WorldBox.Y2 - (TileY * TileHeight));

                            if (IntersectX + CollisionBox.X1 < ((TileX + 1) * TileWidth) &&
                                IntersectX + CollisionBox.X2 > (TileX * TileWidth))
                            {
                              // The box bottom is placed on the tile top less the bias; done =
                              // false also ends the for loop through its condition.
                              Location.Y = ((TileY * TileHeight) - CollisionBox.Y2) - Core.CollisionResponseBias;
                              done = false;
                            }
                          }

                        }
                      }
                    }
                  }
                }
                // Rebuilds the world box from the adjusted Location for the next pass.
                WorldBox.Set(ref CollisionBox, ref Location);
              }
            }
          }

          // Each listed type's collection checks this object against its own objects on the layer,
          // receiving it by ref.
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
        /// Records the start position, runs the game logic, and converts any move into per-step
        /// movement; a pending Teleport discards this frame's move.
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

          // For example, a move of 12 pixels with 4 collision steps gives 3 pixels per step.
          if (Location != OldLocation)
            CollisionStepMovement = (Location - OldLocation) / Core.NumberOfCollisionSteps;
          else
            CollisionStepMovement = Vector2.Zero;
        }

        public void Internal_Draw()
        {
          // Sprite offsets such as -5*scale are drawn relative to this location.
          Display.LocalLocation = Location;
          Draw();
        }

    public void Internal_Collide<U>(ref U GameObject, int ObjectIndex)
      where U: struct, IGameObject<U>
    {
      Collide(ref GameObject, ObjectIndex);
    }

    #endregion
  }
}
