/*
 * Runs a boss enemy that stands on one of ten platforms placed evenly on a circle around origin,
 * teleports between them and attacks the player with charged homing shots and long arrows until
 * its hit points run out. Initialize builds the sprites, a companion oEnemyImpact and the
 * platforms. Update runs a state machine driven by the flags hit, warpOut, warp and onPlat plus a
 * phase number. Collide turns sword and impact contacts into knockback and damage, and deals
 * contact damage to the player. Other objects are reached only through indices into Game1.instance
 * collections (myImpact, myShot, myMeter, myPlat, wizPlats, myShrine), never through stored
 * copies.
 */
using System;
using System.Linq;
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
    /// A struct, so a local copy is independent of the stored object; this code therefore changes
    /// spawned objects after adding them by indexing their collection each time, as with the
    /// impact, platforms, shot and particles.
    /// </summary>
    public struct oWizard : IGameObject<oWizard>
    {
        #region Variables
        /// <summary>
        /// Set in Internal_Initialize; Internal_CheckForCollisions reads its CollideWithTileMap and
        /// CollideWithObjectTypes settings to decide which collision passes run.
        /// </summary>
        cGameObjectCollection<oWizard> ParentCollection;

        /// <summary>
        /// The tile layer used for the solid-row and solid-column tests during knockback, and the
        /// layer every spawned impact, platform, particle, shot and meter is added to.
        /// </summary>
        public cLayer Layer;

        /// <summary>
        /// Handed to and returned from the engine through the Internal_ accessors; reset to -1 in
        /// Internal_Initialize.
        /// </summary>
        private int PrevObjectIndex;

        //The object's location from last frame.  
        private Vector2 OldLocation;

        //The amount that the object moves during each collision stemp.
        public Vector2 CollisionStepMovement;

        //Whether the object is to be destroyed
        public bool Destroy;

        //If true, the object has teleported and does not use CollisionStepMovement.
        public bool Teleport;

        //The location of the object in the game world.
        public Vector2 Location;

        //The bounding box (relative to the location of the object) used for calculating
        //whether the object is outside of the game world.
        public BoundingBox2D BoundingBox;

        //The bounding box (relative to the location of the object) used for collision checks
        //with other objects.
        public BoundingBox2D CollisionBox;


        /// <summary>
        /// The wizard's own animated sprite; its sequence number doubles as state, e.g. 5, 6 and 7
        /// for charging, holding and releasing a shot, 10 for teleporting in, 11 and 12 before a
        /// warp-out.
        /// </summary>
        cSprite sprite;
        /// <summary>
        /// Ray sprite shown while charging; Update scales it from 0 up to effectTargetSize and
        /// spins it, Draw stamps it four times at 90-degree steps.
        /// </summary>
        cSprite effect;
        /// <summary>
        /// Multiplier of 3 applied to most distances, speeds and box sizes below, e.g. power.Y =
        /// -60 * 3 = -180 and gravity = 500 * 3 = 1500.
        /// </summary>
        int scale;
        /// <summary>
        /// Starts at 30; Update uses 18 and 6 as thresholds for platform speed, treats 0 or less as
        /// dying, and copies it to the boss meter each frame.
        /// </summary>
        public int hp;
        /// <summary>
        /// Latched true once the player object at index 0 reports dead; nothing here sets it back
        /// to false.
        /// </summary>
        bool playerDead;
        /// <summary>
        /// Collide returns immediately while this is true; Update clears it at the start of every
        /// frame.
        /// </summary>
        bool handled;
        /// <summary>
        /// Frame delta copied from Core.TimeElapsed at the top of Update and used for every timer
        /// and for integrating velocity.
        /// </summary>
        float time;
        /// <summary>
        /// attackNum of the last sword swing that landed, so one swing cannot damage twice; reset
        /// to -1 on recovery so the next swing counts.
        /// </summary>
        int hitNum;
        /// <summary>
        /// attackNum of the last enemy impact that landed, kept for the same one-hit-per-attack
        /// rule as hitNum.
        /// </summary>
        int impactNum;
        /// <summary>
        /// True while the wizard is knocked back; Update's first branch then runs bounce physics
        /// instead of the attack logic until it lands or has fallen for half a second.
        /// </summary>
        public bool hit;
        /// <summary>
        /// Fed as the alpha of the sprite tint each frame; set to 0 at the death explosion so the
        /// body disappears while the head particle flies off.
        /// </summary>
        float alpha;
        /// <summary>
        /// Score for the kill (2000); added once when the death sequence ends and then zeroed so
        /// later frames cannot add it again.
        /// </summary>
        int points;
        /// <summary>
        /// Knockback handed to the player, cat and bee on contact and shared with the companion
        /// impact; X rises to the current hspeed while the wizard is flung faster than 120.
        /// </summary>
        Vector2 power;
        /// <summary>
        /// -1 when the player is to the left, 1 when to the right; flips the sprite, offsets the
        /// shot spawn point and sets horizontal arrow direction.
        /// </summary>
        public int facing;
        float pauseTime;
        /// <summary>
        /// Cap on downward speed: 400 * 3 = 1200 pixels per second.
        /// </summary>
        float maxFall;
        /// <summary>
        /// Added to an incoming hit's power; the X term is signed the same way as the power, so
        /// with scale 3 it shifts the horizontal result by 30 and the vertical by -90.
        /// </summary>
        float resistX, resistY;
        /// <summary>
        /// Set when the death sequence passes three seconds; blocks further sword and impact hits
        /// and stops the impact from following Location.
        /// </summary>
        public bool dead;
        /// <summary>
        /// Vertical speed in pixels per second, positive downward because gravity adds to it;
        /// integrated into Location at the end of Update.
        /// </summary>
        public float vspeed;
        float hspeed;
        /// <summary>
        /// 500 * 3 = 1500, added to vspeed per second while airborne during knockback and handed to
        /// the head particle on death.
        /// </summary>
        float gravity;
        /// <summary>
        /// Index in enemyImpactCollection of the companion impact created in Initialize; it carries
        /// this wizard's box and power, follows Location and is hurtful only while the wizard is
        /// flung fast.
        /// </summary>
        int myImpact;
        /// <summary>
        /// Player position cached each frame for aiming shots and placing arrows.
        /// </summary>
        Vector2 playerLoc;
        /// <summary>
        /// Centre of the platform circle, read in Initialize, so the creator must set it before the
        /// object is added; horizontal arrows also spawn relative to its X.
        /// </summary>
        public Vector2 origin;
        /// <summary>
        /// Gate for the whole attack state machine and for creating the boss meter; it is set from
        /// outside this code.
        /// </summary>
        public bool active;
        /// <summary>
        /// Indices in platCollection of the ten platforms made in Initialize; warps pick from
        /// these.
        /// </summary>
        int[] wizPlats;
        /// <summary>
        /// platCollection index of the platform the wizard stands on; Location is copied from it
        /// every frame while onPlat is true.
        /// </summary>
        int myPlat;
        /// <summary>
        /// Index in snakeShrineCollection whose two eye sprites play sequence 35 each time a shot
        /// or arrow is released; must be valid before the first attack.
        /// </summary>
        public int myShrine;
        /// <summary>
        /// Seconds left in the idle phase (-1) before the next warp-out; each finished attack
        /// reloads it with its own pause.
        /// </summary>
        float warpTime;
        /// <summary>
        /// Time spent falling (vspeed above zero) during knockback; at 0.5 s the wizard recovers
        /// mid-air even if it has not landed.
        /// </summary>
        float hitTime;
        /// <summary>
        /// True from the start of a warp-out until the 0.25 s pause after its animation ends; also
        /// the state in which the death sequence runs once hp is 0 or less.
        /// </summary>
        bool warpOut;
        /// <summary>
        /// True while choosing a new platform and playing the teleport-in animation; cleared when
        /// sequence 10 finishes.
        /// </summary>
        bool warp;
        /// <summary>
        /// While true, Location snaps to the chosen platform; cleared on hit and when warping out.
        /// </summary>
        bool onPlat;
        /// <summary>
        /// Seconds since the warp-out animation ended, or since death began; Draw hides the sprite
        /// while it is non-zero and hp is above zero.
        /// </summary>
        float warpDelay;
        /// <summary>
        /// Seconds spent holding a charged shot or drawing the bow; compared with 1, 2, 0.4 and
        /// 0.75 second thresholds.
        /// </summary>
        float chargeTime;
        /// <summary>
        /// False while the charge or bow-draw animation runs, true once the projectile is held and
        /// waiting to be released.
        /// </summary>
        bool shotReady;
        bool multiWarp;
        /// <summary>
        /// Remaining extra warps for phase 2, counted down every half second.
        /// </summary>
        int multiWarpCount;
        /// <summary>
        /// 0 for a horizontal arrow, 2 for a vertical one; added to sequences 1 and 2 to pick the
        /// matching draw and release animations.
        /// </summary>
        int arrowType;
        /// <summary>
        /// Current platform speed, eased toward platTargSpeed by 10 units per second at the end of
        /// Update.
        /// </summary>
        public float platSpeed;
        float platTargSpeed;
        /// <summary>
        /// Turn counter cycling 1 to 8 that picks the next attack each time the wizard warps.
        /// </summary>
        int myTurn;
        /// <summary>
        /// -1 idle countdown, 0 small homing shot, 1 arrow, 2 repeated warps, 3 large homing shot.
        /// </summary>
        int phase;
        /// <summary>
        /// True during an attack; keeps the idle animation (sequence 0) from overriding the attack
        /// animations.
        /// </summary>
        bool attack;
        /// <summary>
        /// reflectHomingCollection index of the shot being charged, or -1; cleared on launch so a
        /// later hit does not remove an already-fired shot.
        /// </summary>
        int myShot;
        bool showEffect;
        /// <summary>
        /// Degrees per second added to the ray's rotation: 360 for the small shot, 180 for the
        /// large one.
        /// </summary>
        float effectRotateSpeed;
        /// <summary>
        /// Ray alpha from 0 to 255, raised at 600 per second while growing and lowered at 400 per
        /// second afterward.
        /// </summary>
        float effectAlpha;
        /// <summary>
        /// Scale the ray grows to (1.5 small shot, 2 large shot); reset to 0 when the ray has faded
        /// out.
        /// </summary>
        float effectTargetSize;
        /// <summary>
        /// Makes the teleport-in burst fire only once per warp even though sequence 10 stays on
        /// frame 1 for several updates.
        /// </summary>
        bool needParticles;
        /// <summary>
        /// Makes the arrow sound play only once per bow draw once chargeTime passes 0.4 s.
        /// </summary>
        bool trigger;
        /// <summary>
        /// bossMeterCollection index, or -1 until the first active frame creates the meter.
        /// </summary>
        int myMeter;
        /// <summary>
        /// Countdown between the repeated particle bursts during the first two seconds of death;
        /// reloaded with 0.08 s.
        /// </summary>
        float deathTimer;
        #endregion

        /// <summary>
        /// Builds stats, sprites and child objects; relies on Layer from Internal_Initialize and on
        /// Location and origin having been set by the creator, and reads the player at
        /// tinyBCollection index 0 to choose the starting facing.
        /// </summary>
        void Initialize()
        {
            sprite = new cSprite();
            sprite.Init(Game1.instance.wizard, 0, 0, 0);
            effect = new cSprite();
            effect.Init(Game1.instance.effectRay, 0, 0, 0);
            alpha = 3;
            scale = 3;
            hitNum = -1;
            impactNum = -1;
            points = 2000;
            hp = 30;
            power.Y = -60 * scale;
            power.X = 40 * scale;
            resistX = -10 * scale;
            resistY = -30 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;
            facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X) ? -1 : 1;
            // With scale 3 the box is (-18, -45) to (21, 0), so Location is the wizard's feet and
            // the box extends 45 pixels above.
            CollisionBox = new BoundingBox2D(-6 * scale, -15 * scale, 7 * scale, 0);
            // A 6000-pixel box centred on the wizard, giving world-bounds checks a very wide
            // margin around it.
            BoundingBox = new BoundingBox2D(-3000, -3000, 3000, 3000);

            // The impact is the part of the wizard that hits other things; it gets the same box
            // and power, and its id lets Collide recognise and skip the wizard's own impact.
            oEnemyImpact impact = new oEnemyImpact();
            impact.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject<oEnemyImpact>(ref impact, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
            // The ray starts at zero scale and zero alpha so nothing shows until a charge sets
            // effectTargetSize.
            effect.SpriteTransform.Scale = new Vector2(0, 0);
            effect.TintColor.A = 0;

            // 4 * 31 * 3 = 372 pixels from origin to each platform.
            int radius = 4 * 31 * scale;
            int platCount = 10;
            BoundingBox2D critBox = new BoundingBox2D(-20 * scale, 0, 20 * scale, 7 * scale);

            wizPlats = new int[platCount];
            for (int a = 0; a < platCount; a++)
            {
                oPlatform plat = new oPlatform();
                plat.sheet = Game1.instance.objects48x48;
                plat.spriteSeq = 3;
                plat.wizPlat = true;
                plat.canGrab = true;
                plat.cx = origin.X;
                plat.cy = origin.Y;
                // 360 / 10 = 36 degrees apart, starting at 180: platform 0 at 180, platform 1 at
                // 216, up to platform 9 at 504.
                plat.circleAngle = 180 + ((360 / platCount) * a);
                plat.radius = radius;
                plat.chainLength = 2;
                wizPlats[a] = Core.GameObjects.AddGameObject<oPlatform>(ref plat, Layer);
                // The platform was added by value, so its collision box (-60, 0) to (60, 21) is
                // set through the collection afterward.
                Game1.instance.platCollection.GameObjectsList[wizPlats[a]].CollisionBox = critBox;
            }
            // Starts idle: phase -1 counts warpTime down before the first warp; -1 in myShot and
            // myMeter means no shot held and no meter yet.
            phase = -1;
            onPlat = true;
            myShot = -1;
            myMeter = -1;
        }

        /// <summary>
        /// Runs one frame: knockback physics when hit, otherwise, once active, the teleport and
        /// attack state machine; then platform speed easing, ray animation, integration of velocity
        /// and syncing of the meter and impact. Fields set here are read by Draw and Collide later
        /// in the same frame.
        /// </summary>
        void Update()
        {
            time = Core.TimeElapsed;
            handled = false;

            // Latches the player's death; the player is always read from tinyBCollection index 0.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
                playerDead = true;

            playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
            // The meter is created on the first active frame rather than in Initialize, so it only
            // appears once the fight begins.
            if (active && myMeter == -1)
            {
                oBossMeter meter = new oBossMeter();
                meter.hp = hp;
                myMeter = Core.GameObjects.AddGameObject<oBossMeter>(ref meter, Layer);
            }

            //When hit
            if (hit && !warp)
            {
                // Knockback cancels everything in progress: the platform link, the charging ray,
                // the attack phase, any pending multi-warp and any held shot.
                onPlat = false;
                showEffect = false;
                effect.SpriteTransform.Scale = new Vector2(0, 0);
                effectTargetSize = 0;
                effectAlpha = 0;
                phase = -1;
                attack = false;
                shotReady = false;
                multiWarp = false;

                // myShot is set only while a charged shot is held, so this removes an unfired shot
                // by zeroing its hp and stops the charge loop sound.
                if (myShot != -1)
                {
                    Game1.instance.reflectHomingCollection.GameObjectsList[myShot].hp = 0;
                    Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);
                }

                //Out of air
                if (vspeed > 0)
                {
                    // If the wizard is still falling after 0.5 s, it recovers in the air and
                    // starts a warp-out instead of waiting to land.
                    hitTime += time;
                    if (hitTime >= .5f)
                    {
                        hit = false;
                        hitTime = 0;
                        vspeed = 0;
                        hspeed = 0;
                        sprite.RunAnimation(11);
                        warpOut = true;
                    }
                }

                #region Platform Collisions
                //Falling on ground
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2,
                    (vspeed > 0)) && vspeed >= 0)
                {
                    // Landing faster than 130 * 3 = 390 bounces back up at half speed, e.g. 600
                    // becomes -300; slower landings stop and end the hit.
                    if (vspeed > 130 * scale)
                        vspeed = -vspeed * 0.5f;
                    else { vspeed = 0; hit = false; }
                    // Horizontal speed above 120 is halved on each landing, e.g. 300 becomes 150;
                    // slower motion stops and ends the hit.
                    if (hspeed > 40 * scale || hspeed < -40 * scale)
                        hspeed *= 0.5f;
                    else { hspeed = 0; hit = false; }
                }
                else
                {
                    // Gravity applies only when no solid tile row lies under the box.
                    vspeed += gravity * time;
                }
                // While flung faster than 120, the impact's power equals that speed, so a
                // fast-moving wizard knocks others back harder.
                if (hspeed > 40 * scale)
                    power.X = hspeed;
                else
                    power.X = 40 * scale;

                //Hit by ceiling
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2,
                    (vspeed > 0)) && vspeed < 0)
                {
                    // Bouncing off a ceiling keeps the speed but sends it downward.
                    vspeed = -vspeed;
                }

                //Hitting the sides of the world
                if ((Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0) ||
                    (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0))
                {
                    // Hitting a wall at 40 or more reverses at half speed and adds that amount
                    // upward, e.g. hspeed 300 becomes -150 and vspeed drops by 150.
                    if (Math.Abs(hspeed) >= 40)
                    {
                        hspeed = -hspeed * 0.5f;
                        vspeed -= Math.Abs(hspeed);
                    }
                    else
                        hspeed = 0;
                }
                #endregion

                // The companion impact is harmless by default and turns hurtful only while the
                // wizard moves faster than 300 horizontally; Collide also ignores other impacts
                // while it is hurtful.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                if (Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(9);
                        // Faces against the direction of travel while flying sideways.
                        if (hspeed < 0) facing = 1;
                        else if (hspeed > 0) facing = -1;
                    }
                }
                else
                    if (hit)
                        sprite.RunAnimation(9);
                // Recovery: the hit counters reset so the next attack counts, velocity is zeroed,
                // the wizard turns to the player and starts a warp-out, and its impact stops
                // hurting.
                if (!hit)
                {
                    hitNum = -1;
                    impactNum = -1;
                    vspeed = 0;
                    hspeed = 0;
                    warpOut = true;
                    sprite.RunAnimation(11);
                    facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X) ? -1 : 1;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }
            else
                if (active)
                {
                    // Contact power goes back to its base 120 after any knockback raised it.
                    power.X = 40 * scale;

                    // Platform target speed by health: above 18 it is 15, from 6 to 18 it is -15,
                    // below 6 it is 30; e.g. hp 10 gives -15.
                    if (hp > 18)
                        platTargSpeed = 5 * scale;
                    else if (hp >= 6)
                        platTargSpeed = -5 * scale;
                    else
                        platTargSpeed = 10 * scale;

                    //Face the player when
                    if (!warp && !warpOut)
                        facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X) ? -1 : 1;

                    // Volume for both teleport sounds.
                    float particleVolume = .25f;

                    //Teleport behaviour
                    if (warpOut)
                    {
                        //Teleport out
                        if (!sprite.IsAnimating())
                        {
                            // warpDelay is still 0 only on the first frame after the warp-out
                            // animation ends, so the sound and 27 particles fire once; dying skips
                            // them.
                            if (warpDelay == 0 && hp > 0)
                            {
                                Game1.SFX.PlayVolume(Game1.SFX.teleportOut, particleVolume);
                                for (int c = 0; c < 12; c++)
                                {
                                    pParticle fade = new pParticle();
                                    fade.Location = Location;
                                    fade.perm = true;
                                    fade.alphaDie = true;
                                    fade.sheet = Game1.instance.objects16x16;
                                    fade.spriteSeq = 45;
                                    fade.angle = Core.RandomFloat(0, 359);
                                    fade.speed = Core.RandomFloat(100, 120) * scale;
                                    fade.alpha = 255;
                                    fade.alphaDecay = Core.RandomFloatRange(280, 350);
                                    Core.GameObjects.AddGameObject<pParticle>(ref fade, Layer);
                                }
                                for (int c = 0; c < 15; c++)
                                {
                                    pParticle fade = new pParticle();
                                    fade.Location = Location;
                                    fade.perm = true;
                                    fade.alphaDie = true;
                                    fade.sheet = Game1.instance.objects16x16;
                                    fade.spriteSeq = 44;
                                    fade.angle = Core.RandomFloat(0, 359);
                                    fade.speed = Core.RandomFloat(110, 150) * scale;
                                    fade.alpha = 255;
                                    fade.alphaDecay = Core.RandomFloatRange(300, 400);
                                    Core.GameObjects.AddGameObject<pParticle>(ref fade, Layer);
                                }
                            }

                            // After 0.25 s past the animation the wizard switches to warp, which
                            // chooses a new platform below.
                            warpDelay += time;
                            if (warpDelay > 0.25f && hp > 0)
                            {
                                warp = true;
                                warpOut = false;
                                onPlat = false;
                                warpDelay = 0;
                            }
                        }
                        // A killing blow ends in the recovery path, which sets warpOut, so death
                        // runs here: bursts every 0.08 s for 2 s, an explosion and hiding at 2 s,
                        // and removal with points at 3 s.
                        if (hp <= 0)
                        {
                            warpDelay += time;
                            // Holds the body on frame 0 while the death bursts play.
                            sprite.ForceAnimationFrame(0);
                            // alpha != 0 makes the explosion run only once, since this block is
                            // reached every frame after 2 s.
                            if (warpDelay > 2 && alpha != 0)
                            {
                                alpha = 0;
                                //Explodeyness
                                int eCount = 5;
                                for (int a = 0; a < eCount; a++)
                                {
                                    float eOffset = Core.RandomFloat(0, eCount / 360);
                                    pParticle explode = new pParticle();
                                    explode.sheet = Game1.instance.objects16x16;
                                    explode.spriteSeq = 34;
                                    explode.angle = (360 / eCount) * a + eOffset;
                                    explode.speed = Core.RandomFloat(55, 70) * scale;

                                    // The last of the five explosion particles sits at the centre;
                                    // the others are pushed 5 to 18 pixels out along their own
                                    // angle.
                                    if (a == eCount - 1)
                                    {
                                        explode.Location = Location;
                                    }
                                    else
                                    {
                                        explode.Location = new Vector2(
                                            Location.X + (float)Math.Cos(MathHelper.ToRadians(explode.angle)) * Core.RandomFloat(5, 18),
                                            Location.Y + (float)Math.Sin(MathHelper.ToRadians(explode.angle)) * Core.RandomFloat(5, 18));
                                    }

                                    explode.alpha = 255;
                                    explode.dieAfterAnimating = true;

                                    int flickerID = Core.GameObjects.AddGameObject<pParticle>(ref explode, Layer);
                                    Game1.instance.particleCollection.GameObjectsList[flickerID].sprite.HorzFlip = Core.RandomChance(50);
                                    Game1.instance.particleCollection.GameObjectsList[flickerID].sprite.VertFlip = Core.RandomChance(50);
                                }
                                for (int a = 0; a < 15; a++)
                                {
                                    pParticle flicker = new pParticle();

                                    flicker.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5), Location.Y - 8);
                                    flicker.sheet = Game1.instance.objects16x16;
                                    flicker.spriteSeq = 11;
                                    // The 15 flickers fan out from 240 to 296 degrees in 4-degree
                                    // steps.
                                    flicker.angle = 240 + (4 * a);
                                    flicker.speed = Core.RandomFloat(40, 60) * scale;

                                    flicker.alpha = 275;
                                    flicker.alphaDecay = Core.RandomFloatRange(250, 350);

                                    int flickerID = Core.GameObjects.AddGameObject<pParticle>(ref flicker, Layer);
                                    Game1.instance.particleCollection.GameObjectsList[flickerID].sprite.HorzFlip = Core.RandomChance(50);
                                    Game1.instance.particleCollection.GameObjectsList[flickerID].sprite.VertFlip = Core.RandomChance(50);
                                }

                                // The head drifts away from the player at 30 pixels per second and
                                // falls under the wizard's gravity.
                                pParticle head = new pParticle();
                                head.Location = Location;
                                head.gravity = gravity;
                                head.hspeed = 10 * scale * -facing;
                                head.sheet = Game1.instance.wizard;
                                head.spriteSeq = 13;
                                head.alpha = 255;
                                Core.GameObjects.AddGameObject<pParticle>(ref head, Layer);
                            }

                            if (warpDelay < 2)
                            {
                                // Fires a burst of 120 particles and the bomb sound each time
                                // deathTimer runs out, i.e. about every 0.08 s for two seconds.
                                deathTimer -= time;
                                if (deathTimer <= 0)
                                {
                                    for (int a = 0; a < 45; a++)
                                    {
                                        pParticle fade = new pParticle();
                                        fade.Location = new Vector2(Location.X, Location.Y - 8 * scale);
                                        fade.perm = true;
                                        fade.alphaDie = true;
                                        fade.sheet = Game1.instance.objects16x16;
                                        fade.spriteSeq = 45;
                                        fade.angle = Core.RandomFloat(0, 359);
                                        fade.speed = Core.RandomFloat(100, 120) * scale;
                                        fade.alpha = 255;
                                        fade.alphaDecay = Core.RandomFloatRange(280, 350);
                                        Core.GameObjects.AddGameObject<pParticle>(ref fade, Layer);
                                    }
                                    for (int a = 0; a < 75; a++)
                                    {
                                        pParticle fade = new pParticle();
                                        fade.Location = new Vector2(Location.X, Location.Y - 8 * scale);
                                        fade.perm = true;
                                        fade.alphaDie = true;
                                        fade.sheet = Game1.instance.objects16x16;
                                        fade.spriteSeq = 44;
                                        fade.angle = Core.RandomFloat(0, 359);
                                        fade.speed = Core.RandomFloat(110, 150) * scale;
                                        fade.alpha = 255;
                                        fade.alphaDecay = Core.RandomFloatRange(300, 400);
                                        Core.GameObjects.AddGameObject<pParticle>(ref fade, Layer);
                                    }
                                    deathTimer = .08f;
                                    Game1.SFX.Play(Game1.SFX.bombSplode);
                                }
                            }
                            if (warpDelay > 3)
                            {
                                dead = true;

                                // The points > 0 check awards the score only on the first frame
                                // after 3 s, since dead stays true and this block keeps running.
                                if (points > 0 && hp <= 0)
                                {
                                    Game1.instance.currentScore += points;
                                    Game1.instance.pointsToAddToScore += points;
                                    Game1.instance.bossPoints += points;
                                    pScoreItem scoreParticle = new pScoreItem();
                                    scoreParticle.points = points;
                                    scoreParticle.Location = Location;
                                    Core.GameObjects.AddGameObject<pScoreItem>(ref scoreParticle, Layer);
                                    points = 0;
                                }
                            }
                        }
                    }

                    //Warp to a new platform
                    if (warp && sprite.AnimationSequence != 10)
                    {
                        // Re-rolls until the platform differs from the previous one, so a warp
                        // always moves the wizard; RunAnimation(10) inside makes the enclosing
                        // check fail on later frames, so this runs once per warp.
                        int oldPlat = myPlat;
                        while (myPlat == oldPlat)
                        {
                            // The upper bound Length - 0.01 keeps the truncated value at 9 or
                            // below for ten platforms.
                            int i = (int)Core.RandomFloat(0, wizPlats.Length - 0.01f);
                            myPlat = wizPlats[i];
                            onPlat = true;
                            sprite.RunAnimation(10);
                            needParticles = true;
                        }
                        //Attack the player based on the value of myTurn
                        if (myTurn >= 8)
                            myTurn = 0;
                        // Incremented after the wrap check, so turns run 1 to 8 and repeat: turns
                        // 1-3 small shot, 4 large shot, 5-7 arrows, 8 large shot.
                        myTurn++;
                        //Small shot 
                        if (myTurn >= 1 && myTurn <= 3)
                            phase = 0;
                        //Big shot
                        else if (myTurn >= 4 && myTurn <= 4)
                            phase = 3;
                        //Arrows 
                        else if (myTurn >= 5 && myTurn <= 7)
                            phase = 1;
                        //Big shot
                        else if (myTurn >= 8 && myTurn <= 8)
                            phase = 3;
                    }

                    // Set each active frame so Internal_UpdateWithCollisions zeroes the collision
                    // step; the platform snapping is not pushed out by tiles, while knockback
                    // (which does not set it) still is.
                    Teleport = true;

                    if (onPlat)
                    {
                        // The teleport-in burst is tied to frame 1 of sequence 10 so it appears as
                        // the wizard becomes visible on the new platform.
                        if ((sprite.AnimationSequence == 10 && sprite.AnimationFrame == 1 && needParticles))
                        {
                            Game1.SFX.PlayVolume(Game1.SFX.teleportIn, particleVolume);
                            needParticles = false;
                            for (int b = 0; b < 15; b++)
                            {
                                pParticle fade = new pParticle();
                                fade.Location = Location;
                                fade.perm = true;
                                fade.alphaDie = true;
                                fade.sheet = Game1.instance.objects16x16;
                                fade.spriteSeq = 45;
                                fade.angle = Core.RandomFloat(0, 359);
                                fade.speed = Core.RandomFloat(100, 120) * scale;
                                fade.alpha = 300;
                                fade.alphaDecay = Core.RandomFloatRange(150, 190);
                                Core.GameObjects.AddGameObject<pParticle>(ref fade, Layer);
                            }
                            for (int b = 0; b < 20; b++)
                            {
                                pParticle fade = new pParticle();
                                fade.Location = Location;
                                fade.perm = true;
                                fade.alphaDie = true;
                                fade.sheet = Game1.instance.objects16x16;
                                fade.spriteSeq = 44;
                                fade.angle = Core.RandomFloat(0, 359);
                                fade.speed = Core.RandomFloat(110, 150) * scale;
                                fade.alpha = 300;
                                fade.alphaDecay = Core.RandomFloatRange(180, 220);
                                Core.GameObjects.AddGameObject<pParticle>(ref fade, Layer);
                            }
                        }
                        //Teleport in
                        if (sprite.AnimationSequence == 10 && !sprite.IsAnimating())
                        {
                            warp = false;
                        }

                        // Rides the platform each frame; the later velocity step adds nothing here
                        // because hspeed and vspeed were zeroed on recovery.
                        Location = Game1.instance.platCollection.GameObjectsList[myPlat].Location;

                        // Attacks run only after teleport-in has finished and no warp-out is
                        // pending.
                        if (!warp && !warpOut)
                        {
                            // Small shot: play sequence 5, then spawn a held homing shot and grow
                            // the ray, hold it for 1 s, launch it at 600 toward the player and
                            // idle for 1.75 s.
                            if (phase == 0)
                            {
                                attack = true;
                                if (!shotReady)
                                {
                                    if (sprite.AnimationSequence != 5)
                                    {
                                        chargeTime = 0;
                                        sprite.RunAnimation(5);
                                    }
                                    if (!sprite.IsAnimating())
                                    {
                                        Game1.instance.chargeSFX = Game1.SFX.PlayLooping(Game1.SFX.fanaticCharge, XNAToMonoGameSupport.MasterVolume.SoundEffectVolume);
                                        effectRotateSpeed = 360;
                                        effectTargetSize = 1.5F;
                                        shotReady = true;
                                        sprite.RunAnimation(6);

                                        oReflectHomingShot shot = new oReflectHomingShot();
                                        // The hand point, 18 pixels behind facing and 96 pixels
                                        // above the feet; the ray's origin in Update uses the same
                                        // offset so both line up.
                                        shot.Location = new Vector2(Location.X - 6 * scale * facing, Location.Y - 32 * scale);
                                        // Aims at 9 * 3 = 27 pixels above the player's feet; atan2
                                        // of dy and dx converted to degrees.
                                        shot.angle = MathHelper.ToDegrees((float)Math.Atan2(playerLoc.Y - 9 * scale - shot.Location.Y, playerLoc.X - shot.Location.X));
                                        shot.turnRate = 45;
                                        shot.CollisionBox = new BoundingBox2D(-6 * scale, -6 * scale, 6 * scale, 6 * scale);
                                        shot.sheet = Game1.instance.objects32x32;
                                        shot.spriteSeq = 14;
                                        shot.power = new Vector2(40 * scale, -60 * scale);
                                        shot.enemyLocSource = myImpact;
                                        shot.damage = 2;
                                        myShot = Core.GameObjects.AddGameObject<oReflectHomingShot>(ref shot, Layer);
                                    }
                                }
                                else
                                    if (shotReady)
                                    {
                                        chargeTime += time;
                                        if (myShot != -1)
                                            Game1.instance.reflectHomingCollection.GameObjectsList[myShot].target = new Vector2(Location.X - 6 * scale * facing, Location.Y - 32 * scale);
                                        if (chargeTime >= 1 && sprite.AnimationSequence != 7)
                                        {
                                            sprite.RunAnimation(7);
                                            Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);
                                            Game1.SFX.Play(Game1.SFX.wizSmallShot);
                                            // Launching writes through the collection because the
                                            // local shot was added by value; the shot is re-aimed
                                            // at the player at release.
                                            Game1.instance.reflectHomingCollection.GameObjectsList[myShot].launched = true;
                                            Game1.instance.reflectHomingCollection.GameObjectsList[myShot].speed = 200 * scale;
                                            Game1.instance.reflectHomingCollection.GameObjectsList[myShot].reflectable = true;
                                            Game1.instance.reflectHomingCollection.GameObjectsList[myShot].angle = MathHelper.ToDegrees((float)Math.Atan2(playerLoc.Y - 9 * scale -
                                                Game1.instance.reflectHomingCollection.GameObjectsList[myShot].Location.Y,
                                                playerLoc.X - Game1.instance.reflectHomingCollection.GameObjectsList[myShot].Location.X));
                                            // Clearing myShot hands the shot off, so a later hit
                                            // no longer destroys it or stops the charge sound.
                                            myShot = -1;
                                            Game1.instance.snakeShrineCollection.GameObjectsList[myShrine].eye1.RunAnimation(35);
                                            Game1.instance.snakeShrineCollection.GameObjectsList[myShrine].eye2.RunAnimation(35);
                                        }
                                        if (sprite.AnimationSequence == 7 && !sprite.IsAnimating())
                                        {
                                            phase = -1;
                                            warpTime = 1.75F;
                                            shotReady = false;
                                            attack = false;
                                        }
                                    }
                            }
                            else
                                if (phase == 1)
                                {
                                    // Chooses the arrow on the first frame of the phase:
                                    // horizontal when the player is farther away across than up or
                                    // down, e.g. dx 200 and dy 50 give type 0.
                                    if (!attack)
                                    {
                                        if (Math.Abs(playerLoc.Y - Location.Y) < Math.Abs(playerLoc.X - Location.X))
                                        {
                                            arrowType = 0;
                                        }
                                        else
                                            arrowType = 2;
                                        attack = true;
                                    }
                                    // Bow draw: run sequence 1 + arrowType, then once it ends
                                    // count 0.4 s to the arrow sound and 0.75 s to ready.
                                    if (!shotReady)
                                    {
                                        if (sprite.AnimationSequence != 1 + arrowType)
                                        {
                                            trigger = false;
                                            Game1.SFX.Play(Game1.SFX.wizBowStretch);
                                            chargeTime = 0;
                                            sprite.RunAnimation(1 + arrowType);
                                        }
                                        if (!sprite.IsAnimating())
                                        {
                                            chargeTime += time;
                                            if (chargeTime >= .4f && !trigger)
                                            {
                                                Game1.SFX.Play(Game1.SFX.snakeArrow);
                                                trigger = true;
                                            }
                                            if (chargeTime >= .75F)
                                            {
                                                shotReady = true;
                                            }
                                        }
                                    }
                                    else
                                        if (shotReady)
                                        {
                                            if (sprite.AnimationSequence != 2 + arrowType)
                                            {
                                                Game1.SFX.Play(Game1.SFX.wizBowRelease);
                                                sprite.RunAnimation(2 + arrowType);
                                                Game1.instance.snakeShrineCollection.GameObjectsList[myShrine].eye1.RunAnimation(35);
                                                Game1.instance.snakeShrineCollection.GameObjectsList[myShrine].eye2.RunAnimation(35);
                                                oShot arrow = new oShot();
                                                if (arrowType == 0)
                                                {
                                                    // A 672-pixel horizontal hit box trailing behind the
                                                    // arrow head; the arrow starts 720 pixels from
                                                    // origin on the side away from the player, at the
                                                    // height midway between wizard and player.
                                                    arrow.CollisionBox = new BoundingBox2D((facing == 1 ? -224 : 0) * scale, -3 * scale, (facing == 1 ? 0 : 224) * scale, 3 * scale);
                                                    arrow.Location = new Vector2(origin.X + 24 * 30 * -facing, (Location.Y + playerLoc.Y) / 2);
                                                    arrow.hspeed = 320 * scale;
                                                    arrow.facing = facing;
                                                }
                                                else
                                                {
                                                    // The vertical arrow starts 640 pixels below the
                                                    // camera position, midway across between wizard and
                                                    // player, and rises at 840 per second.
                                                    arrow.CollisionBox = new BoundingBox2D(-3 * scale, 224 * scale, 3 * scale, 0);
                                                    arrow.angle = 90;
                                                    arrow.Location = new Vector2((Location.X + playerLoc.X) / 2, Game1.instance.mainCamera.CameraPosition.Y + 640);
                                                    arrow.vspeed = -280 * scale;
                                                }
                                                arrow.sheet = Game1.instance.arrowSnake;
                                                arrow.spriteSeq = 0;
                                                arrow.power = new Vector2(40 * scale, -50 * scale);
                                                arrow.goesThruWalls = true;
                                                Core.GameObjects.AddGameObject<oShot>(ref arrow, Layer);
                                            }
                                            if (sprite.AnimationSequence == 2 + arrowType && !sprite.IsAnimating())
                                            {
                                                phase = -1;
                                                // Arrows leave the longest idle pause before the
                                                // next warp, 3 s.
                                                warpTime = 3;
                                                shotReady = false;
                                                attack = false;
                                            }
                                        }
                                }
                                else
                                    if (phase == 2)
                                    {
                                        // The first frame sets two extra warps and a 0.5 s timer;
                                        // each expiry starts a warp-out, and when the count
                                        // reaches 0 the phase returns to idle.
                                        if (!multiWarp)
                                        {
                                            multiWarpCount = 2;
                                            multiWarp = true;
                                            warpTime = 0.5F;
                                        }
                                        else
                                            if (multiWarpCount > 0)
                                            {
                                                warpTime -= time;
                                                if (warpTime <= 0)
                                                {
                                                    warpOut = true;
                                                    sprite.RunAnimation(12);
                                                    multiWarpCount--;
                                                    warpTime = 0.5F;
                                                }
                                            }
                                            else
                                            {
                                                phase = -1;
                                                warpTime = 0.5F;
                                                multiWarp = false;
                                            }
                                    }
                                    else
                                        if (phase == 3)
                                        {
                                            // Large shot: like phase 0, but the held shot turns
                                            // faster (80), is marked huge with a 6.5 s time limit,
                                            // grows while held, is held for 2 s and is launched at
                                            // only 180.
                                            attack = true;
                                            if (!shotReady)
                                            {
                                                if (sprite.AnimationSequence != 5)
                                                {
                                                    chargeTime = 0;
                                                    sprite.RunAnimation(5);
                                                }
                                                if (!sprite.IsAnimating())
                                                {
                                                    Game1.instance.chargeSFX = Game1.SFX.PlayLooping(Game1.SFX.fanaticCharge, XNAToMonoGameSupport.MasterVolume.SoundEffectVolume);
                                                    effectRotateSpeed = 180;
                                                    effectTargetSize = 2F;
                                                    shotReady = true;
                                                    sprite.RunAnimation(6);

                                                    oReflectHomingShot shot = new oReflectHomingShot();
                                                    shot.Location = new Vector2(Location.X - 6 * scale * facing, Location.Y - 32 * scale);
                                                    shot.angle = MathHelper.ToDegrees((float)Math.Atan2(playerLoc.Y - 9 * scale - shot.Location.Y, playerLoc.X - shot.Location.X));
                                                    shot.turnRate = 80;
                                                    shot.CollisionBox = new BoundingBox2D(-6 * scale, -6 * scale, 6 * scale, 6 * scale);
                                                    shot.sheet = Game1.instance.objects32x32;
                                                    shot.spriteSeq = 14;
                                                    shot.power = new Vector2(40 * scale, -60 * scale);
                                                    shot.enemyLocSource = myImpact;
                                                    shot.huge = true;
                                                    shot.timeLimit = 6.5f;
                                                    myShot = Core.GameObjects.AddGameObject<oReflectHomingShot>(ref shot, Layer);
                                                }
                                            }
                                            else
                                                if (shotReady)
                                                {
                                                    chargeTime += time;
                                                    if (myShot != -1)
                                                    {
                                                        Game1.instance.reflectHomingCollection.GameObjectsList[myShot].target = new Vector2(Location.X - 6 * scale * facing, Location.Y - 32 * scale);
                                                        // Growth of 0.75 per second, so over the 2 s hold
                                                        // the shot's scale rises by 1.5.
                                                        Game1.instance.reflectHomingCollection.GameObjectsList[myShot].myScale += (.75f) * time;
                                                    }
                                                    if (chargeTime >= 2 && sprite.AnimationSequence != 7)
                                                    {
                                                        Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);
                                                        Game1.SFX.Play(Game1.SFX.wizBallOfDeath);
                                                        sprite.RunAnimation(7);
                                                        Game1.instance.reflectHomingCollection.GameObjectsList[myShot].launched = true;
                                                        Game1.instance.reflectHomingCollection.GameObjectsList[myShot].speed = 60 * scale;
                                                        Game1.instance.reflectHomingCollection.GameObjectsList[myShot].angle = MathHelper.ToDegrees((float)Math.Atan2(playerLoc.Y - 9 * scale -
                                                            Game1.instance.reflectHomingCollection.GameObjectsList[myShot].Location.Y,
                                                            playerLoc.X - Game1.instance.reflectHomingCollection.GameObjectsList[myShot].Location.X));
                                                        myShot = -1;
                                                        Game1.instance.snakeShrineCollection.GameObjectsList[myShrine].eye1.RunAnimation(35);
                                                        Game1.instance.snakeShrineCollection.GameObjectsList[myShrine].eye2.RunAnimation(35);
                                                    }
                                                    if (sprite.AnimationSequence == 7 && !sprite.IsAnimating())
                                                    {
                                                        phase = -1;
                                                        warpTime = 2.5F;
                                                        shotReady = false;
                                                        attack = false;
                                                    }
                                                }
                                        }

                            // Idle countdown after an attack; e.g. after a small shot the wizard
                            // waits 1.75 s and then starts warp-out with sequence 12.
                            if (phase == -1)
                            {
                                warpTime -= time;
                                if (warpTime <= 0)
                                {
                                    warpOut = true;
                                    sprite.RunAnimation(12);
                                }
                            }
                        }
                    }
                }

            // Stops the platforms while the wizard is dying.
            if (hp <= 0)
                platTargSpeed = 0;
            //Platform speed
            if (platSpeed < platTargSpeed) { platSpeed += 10 * time; if (platSpeed > platTargSpeed) { platSpeed = platTargSpeed; } }
            // Together with the line above, moves platSpeed toward the target by 10 per second
            // without overshoot; e.g. going from 15 to -15 takes 3 s.
            if (platSpeed > platTargSpeed) { platSpeed -= 10 * time; if (platSpeed < platTargSpeed) { platSpeed = platTargSpeed; } }

            //Effect
            if (effect.SpriteTransform.Scale.X < effectTargetSize)
            {
                // Fades the ray in at 600 per second, reaching 255 in about 0.43 s.
                if (effectAlpha < 255)
                {
                    effectAlpha += 600 * time;
                    if (effectAlpha > 255)
                        effectAlpha = 255;
                }

                // Grows at 2 per second and clamps at the target, so a 1.5 target takes 0.75 s and
                // a 2 target 1 s.
                effect.SpriteTransform.Scale.X += 2 * time;
                effect.SpriteTransform.Scale.Y += 2 * time;

                if (effect.SpriteTransform.Scale.X > effectTargetSize)
                    effect.SpriteTransform.Scale.X = effectTargetSize;

                if (effect.SpriteTransform.Scale.Y > effectTargetSize)
                    effect.SpriteTransform.Scale.Y = effectTargetSize;
            }
            else
                if (effectAlpha > 0)
                {
                    // Once fully grown the ray fades at 400 per second; at zero its scale and
                    // target reset so the next charge grows from nothing.
                    effectAlpha -= 400 * time;
                    if (effectAlpha < 0)
                    {
                        effectAlpha = 0;
                        effect.SpriteTransform.Scale = new Vector2(0, 0);
                        effectTargetSize = 0;
                    }
                }

            //Fighting stuff
            if (!hit && !warp && !warpOut && !attack)
                sprite.RunAnimation(0);//Stationary spin when not attacking
            // The sprite is flipped when the wizard faces right.
            if (facing == 1)
                sprite.HorzFlip = true;
            else
                sprite.HorzFlip = false;

            if (vspeed > maxFall)
                vspeed = maxFall;

            // Simple Euler step: position moves by velocity times frame time.
            Location = new Vector2(Location.X + hspeed * time, Location.Y + vspeed * time);

            // Keeps the meter showing current health after any damage dealt this frame.
            if (myMeter != -1)
                Game1.instance.bossMeterCollection.GameObjectsList[myMeter].hp = hp;

            // Destroying the wizard also destroys its companion impact.
            if (Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }

            // The impact follows the wizard while alive and stays at its last position after
            // death.
            if (!dead)
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;


            // Places the ray's pivot at the same hand point where shots are spawned.
            effect.SpriteTransform.Origin = new Vector2(-6 * scale * facing, -32 * scale);
            effect.SpriteTransform.Rotation += effectRotateSpeed * time;
            // Wraps rotation into the 0 to 360 range; at 360 degrees per second and 60 frames a
            // second, each frame adds 6.
            effect.SpriteTransform.Rotation = (effect.SpriteTransform.Rotation + 360) % 360;

            // This alpha is a float; it is 3 in normal play and 0 after the death explosion.
            sprite.TintColor = new Color(1f, 1f, 1f, alpha);

            // Advances the sprite's animation after all RunAnimation calls for the frame.
            sprite.Update();
        }



        /// <summary>
        /// Draws the wizard and then the ray relative to Display.LocalLocation, which Internal_Draw
        /// sets to Location beforehand.
        /// </summary>
        void Draw()
        {
            // && binds tighter than ||: the body is drawn when active with no pending warp delay,
            // or at any time while dying, so it vanishes during warp-out pauses.
            if (active && warpDelay == 0 || hp <= 0)
                sprite.Draw();

            BoundingBox2D trans3 = CollisionBox + Display.LocalLocation.Value;

            // Fixed greenish tint for the ray; its alpha is set per draw below.
            Color effectTint = Color.White;
            effectTint.R = 140;
            effectTint.G = 179;
            effectTint.B = 144;
            effect.TintColor = effectTint;

            // Four draws rotated 90 degrees apart form a cross; the total 360 degrees added is
            // wrapped by the modulo in the next Update.
            for (int i = 0; i <= 3; i++)
            {
                // effectAlpha stays between 0 and 255 in Update, so the byte cast does not wrap.
                effect.TintColor.A = (byte)effectAlpha;
                effect.SpriteTransform.Rotation += 90;
                effect.Draw();
            }
        }

        /// <summary>
        /// Called back by other collections when their objects overlap this one; the runtime type
        /// of GameObject picks the branch, and ObjectIndex indexes that type's collection.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
                return;

            //Hitting weapon spinny thing
            if ((GameObject.GetType() == typeof(oSwordBox)) && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful &&
                hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead && !warp && !warpOut) 
            {
                // Knockback points away from the player, not the sword: when the wizard is right
                // of the player both terms are positive, e.g. a power.X of 200 gives 200 - 30 =
                // 170.
                hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * ((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : -1) +
                    resistX * ((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : -1);
                vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                Vector2 hitLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location,
                        Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                oHitStar hitEffect = new oHitStar();
                hitEffect.Location = hitLoc;
                Core.GameObjects.AddGameObject<oHitStar>(ref hitEffect, Layer);

                Game1.SFX.Play(Game1.SFX.enemyHit);
                hit = true;
                // Sword damage is subtracted as given; Update's death handling starts once the
                // resulting knockback ends.
                hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;

                // Tells the sword its swing connected.
                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
            }

            //Hitting the player
            if (GameObject.GetType() == typeof(oTinyB) &&
                !hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible &&
                !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit &&
                !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead && !warp && !warpOut)
            {
                // Contact damage to the player, skipped while the wizard is knocked back, dying or
                // teleporting, or while the player is invincible, already hit or dead.
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            //Hitting DA CAT
            if (GameObject.GetType() == typeof(oCat) && !hit && hp > 0 &&
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
            {
                // The cat is hurt only while it is being ridden.
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            //Hitting DA BEE
            if (GameObject.GetType() == typeof(oBee) && !hit && hp > 0 &&
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
            {
                // The bee is hurt only while it is being ridden.
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            //Hitting generic enemy impacts, not from sword-spinning             
            if (GameObject.GetType() == typeof(oEnemyImpact) && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful &&
                impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum &&
                Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact &&
                !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead && !warp && !warpOut && !hit)
            {
                // Any other hurtful impact damages the wizard, except its own impact, one already
                // counted by attackNum, or while the wizard's own impact is hurtful from being
                // flung.
                Game1.SFX.Play(Game1.SFX.enemyHit);
                // Uses the impact's sDamage, or 1 when sDamage is 0.
                hp -= (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage != 0) ? 
                    Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage : 1;

                // Knockback direction follows the impact's position rather than the player's, with
                // the same resistX adjustment as a sword hit.
                hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * ((Location.X >
                    Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X) ? 1 : -1) + resistX *
                    ((Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X) ? 1 : -1);
                vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
                Vector2 hitLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location,
                        Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                oHitStar hitEffect = new oHitStar();
                hitEffect.Location = hitLoc;
                Core.GameObjects.AddGameObject<oHitStar>(ref hitEffect, Layer);

                hit = true;
            }
        }

        /// <summary>
        /// Stops the charge loop so it does not keep playing when the wizard is killed mid-charge.
        /// </summary>
        private void Kill()
        {
            Game1.SFX.StopLoopingSound(ref Game1.instance.chargeSFX);
        }


        #region Interface functions (don't put any code here)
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
        /// Parent and Layer must be stored before Initialize, which adds children to Layer;
        /// OldLocation is taken afterward so the first frame starts from the spawn point.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oWizard> ParentCollection, cLayer Layer)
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
        /// Rewinds to last frame's position so the collision pass can replay this frame's movement
        /// in small steps.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            Location = OldLocation;
        }

        /// <summary>
        /// Advances one collision step; after Core.NumberOfCollisionSteps calls the full frame's
        /// movement has been applied.
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        /// <summary>
        /// Pushes the box out of solid and one-way tiles, then runs object collisions against each
        /// configured type.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D ObjBoundingBox = new BoundingBox2D(ref CollisionBox, ref Location);

            // Tile resolution runs only when the object moved this step; with Teleport set the
            // step is zero and this is skipped.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;

                bool Resolved = false;
                while (!Resolved)
                {
                    int StartX = (int)ObjBoundingBox.X1 / TileWidth;
                    int StartY = (int)ObjBoundingBox.Y1 / TileHeight;
                    int EndX = (int)ObjBoundingBox.X2 / TileWidth;
                    int EndY = (int)ObjBoundingBox.Y2 / TileHeight;
                    if (StartX < 0) StartX = 0;
                    if (StartY < 0) StartY = 0;
                    if (EndX >= TileMap.Width) EndX = TileMap.Width - 1;
                    if (EndY >= TileMap.Height) EndY = TileMap.Height - 1;

                    // Room for one leading column and one leading row of tiles; e.g. columns 2-4
                    // and rows 5-6 moving right and down check (4,5), (4,6), (2,6) and (3,6),
                    // within the 5 slots.
                    int ListSize = (EndY - StartY + 1) + (EndX - StartX + 1);
                    // The shared buffer in Core only grows, never shrinks.
                    if (Core.TilesToCheck.Length < ListSize)
                        Core.TilesToCheck = new Point[ListSize];
                    int NumberOfTiles = 0;
                    if (CollisionStepMovement.X > 0) //Moving towards the right.
                    {
                        for (int j = StartY; j <= EndY; j++)
                        {
                            Core.TilesToCheck[NumberOfTiles++] = new Point(EndX, j);
                        }
                    }
                    else if (CollisionStepMovement.X < 0) //Moving towards the left.  
                    {
                        for (int j = StartY; j <= EndY; j++)
                        {
                            Core.TilesToCheck[NumberOfTiles++] = new Point(StartX, j);
                        }
                    }

                    if (CollisionStepMovement.Y > 0) //Moving down.
                    {
                        // The row loop skips the corner column already added by the column loop,
                        // so the corner tile is not checked twice.
                        for (int i = (CollisionStepMovement.X < 0 ? StartX + 1 : StartX); i <=
                            (CollisionStepMovement.X > 0 ? EndX - 1 : EndX); i++)
                        {
                            Core.TilesToCheck[NumberOfTiles++] = new Point(i, EndY);
                        }
                    }
                    else if (CollisionStepMovement.Y < 0) //Moving up.
                    {
                        for (int i = (CollisionStepMovement.X < 0 ? StartX + 1 : StartX); i <=
                            (CollisionStepMovement.X > 0 ? EndX - 1 : EndX); i++)
                        {
                            Core.TilesToCheck[NumberOfTiles++] = new Point(i, StartY);
                        }
                    }

                    // Assumes no overlap; any solid tile found below clears this, moves the box
                    // and forces another scan.
                    Resolved = true;
                    int k = 0;
                    while ((k < NumberOfTiles) && (Resolved == true))
                    {
                        int TileX = Core.TilesToCheck[k].X;
                        int TileY = Core.TilesToCheck[k].Y;

                        if (TileMap.Map[TileX, TileY].TileID != cTileMap.BLANK_TILE)
                        {
                            eTileSolidity Solidity = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;
                            if (Solidity == eTileSolidity.Solid)
                            {
                                // Overlap to undo along X: moving right into a tile whose left
                                // edge is 80 with X2 at 83 gives -3.
                                float diffX;
                                if (CollisionStepMovement.X > 0)
                                    diffX = -(ObjBoundingBox.X2 - TileX * TileWidth);
                                else
                                    diffX = ((TileX + 1) * TileWidth) - ObjBoundingBox.X1;

                                float diffY;
                                if (CollisionStepMovement.Y > 0)
                                    diffY = -(ObjBoundingBox.Y2 - TileY * TileHeight);
                                else
                                    diffY = ((TileY + 1) * TileHeight) - ObjBoundingBox.Y1;

                                // Fraction of the step needed to reach each edge; the axis with
                                // the smaller value was crossed first and is the one resolved.
                                float timeToHittingX = (CollisionStepMovement.X == 0) ? float.MaxValue :
                                    Math.Abs(diffX / CollisionStepMovement.X);
                                float timeToHittingY = (CollisionStepMovement.Y == 0) ? float.MaxValue :
                                    Math.Abs(diffY / CollisionStepMovement.Y);

                                // When the tile on the far side vertically is also solid, this
                                // tile is part of a wall, so X resolution is forced; this keeps
                                // the box from snagging on seams between stacked tiles.
                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;
                                            if (Solidity2 == eTileSolidity.Solid)
                                                timeToHittingY = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (TileY + 1 < TileMap.Height &&
                                            TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;
                                            if (Solidity2 == eTileSolidity.Solid)
                                                timeToHittingY = float.MaxValue;
                                        }
                                    }
                                }

                                // Likewise, a solid neighbour on the far side horizontally means
                                // this tile is part of a floor or ceiling, so Y resolution is
                                // forced.
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;
                                            if (Solidity2 == eTileSolidity.Solid)
                                                timeToHittingX = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (TileX + 1 < TileMap.Width &&
                                            TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;
                                            if (Solidity2 == eTileSolidity.Solid)
                                                timeToHittingX = float.MaxValue;
                                        }
                                    }
                                }


                                // Pushes out along the chosen axis plus
                                // Core.CollisionResponseBias, leaving a small gap from the tile.
                                if (timeToHittingX < timeToHittingY)
                                {
                                    Location.X += diffX + ((CollisionStepMovement.X > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                else
                                {
                                    Location.Y += diffY + ((CollisionStepMovement.Y > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }

                                // Breaks out and rescans from the new position, since one push can
                                // change which tiles overlap.
                                Resolved = false;
                                break;
                            }
                            else if (Solidity == eTileSolidity.OneWayTop)
                            {
                                // A one-way tile stops only downward motion, only in the bottom
                                // row, and only when the box's bottom was at or above the tile's
                                // top before this step.
                                if (CollisionStepMovement.Y > 0 && TileY == EndY && !(ObjBoundingBox.Y2 - CollisionStepMovement.Y > TileY * TileHeight))
                                {
                                    // Back-projects the X position at the moment the bottom edge
                                    // crossed the tile top, so a box that slid past the tile's
                                    // side before crossing is not caught.
                                    float X = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) *
                                        (ObjBoundingBox.Y2 - TileY * TileHeight);
                                    if (X + CollisionBox.X1 < (TileX + 1) * TileWidth && X + CollisionBox.X2 > TileX * TileWidth)
                                    {
                                        // Rests the feet on the tile top, minus the bias.
                                        Location.Y = TileY * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                        Resolved = false;
                                    }
                                }
                            }
                        }

                        k++;
                    }
                    // Refreshes the world-space box from the adjusted Location for the next pass.
                    ObjBoundingBox.Set(ref CollisionBox, ref Location);
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type OtherType in ParentCollection.CollideWithObjectTypes)
                {
                    // Passes this object by ref to each listed collection, which calls back
                    // Internal_Collide for overlaps.
                    Core.GameObjects.GameObjectCollections[OtherType].CollisionCheckOnLayer<oWizard>(ref this, ObjectIndex, LayerIndex);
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
        /// Saves the start position, runs the frame, then splits the displacement into collision
        /// steps; e.g. a move of (30, -12) with 3 steps gives (10, -4) per step.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;

            Update();

            // A teleport resets OldLocation to the new position, giving a zero step so the jump is
            // not swept through tiles.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }

            CollisionStepMovement = (Location != OldLocation) ? (Location - OldLocation)
                / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Draw works in coordinates relative to the wizard, so its location is published
            // first.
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
