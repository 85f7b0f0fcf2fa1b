/*
 * Runs a flying enemy that glides sideways through the camera view once it enters from the side it
 * faces. It dives at the player when close and ahead, climbs back above them, and turns around
 * past the camera edges. Initialize creates a companion oEnemyImpact whose target, hurtful and
 * Destroy fields Update rewrites each frame, so that object can deal this enemy's contact damage.
 * Collide handles sword and impact hits with knockback, effects, hp loss and points, and calls
 * GetHit on the player or a ridden cat or bee it touches. Internal_UpdateWithCollisions runs
 * Update and splits the frame's movement into CollisionStepMovement, which the step methods replay
 * and Internal_CheckForCollisions resolves against tiles.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Quail2D;
using System;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Each instance lives inside a cGameObjectCollection, and other objects are reached through
    /// their collection's GameObjectsList entry rather than held directly.
    /// </summary>
    public struct oVulture : IGameObject<oVulture>
    {
        /// <summary>
        /// Set in Internal_Initialize; its CollideWithTileMap and CollideWithObjectTypes settings
        /// decide which collision passes Internal_CheckForCollisions runs.
        /// </summary>
        private cGameObjectCollection<oVulture> ParentCollection;
        public cLayer Layer;

        /// <summary>
        /// Starts at -1 in Internal_Initialize and is only read or written through the interface
        /// accessors.
        /// </summary>
        private int PrevObjectIndex;

        /// <summary>
        /// Position at the start of the frame. It is the base for CollisionStepMovement, and
        /// Internal_PrepareForCollision rewinds to it before the steps are replayed.
        /// </summary>
        private Vector2 OldLocation;
        /// <summary>
        /// One collision step of this frame's movement: the full displacement divided by
        /// Core.NumberOfCollisionSteps, or zero when the enemy did not move.
        /// </summary>
        public Vector2 CollisionStepMovement;

        /// <summary>
        /// Teleport starts true so the first frame's placement is not treated as movement.
        /// </summary>
        public bool Destroy, Teleport;
        #region vars

        Quail2D.cSprite sprite;

        /// <summary>
        /// Multiplier copied from Game1.instance.scale and applied to every speed, distance and box
        /// size below.
        /// </summary>
        int scale;

        public Vector2 Location;
        /// <summary>
        /// Positive values increase Location.Y, which is the direction gravity pulls and the dive
        /// moves.
        /// </summary>
        public float vspeed;
        float hspeed;
        float gravity;
        bool dead;
        float maxFall;

        /// <summary>
        /// Both are negative and are added to incoming knockback, so each hit pushes a little less
        /// sideways and a little more upward.
        /// </summary>
        float resistX;
        float resistY;

        /// <summary>
        /// 1 or -1. Gliding sets hspeed to glideSpeed * facing, so 1 moves toward larger X and also
        /// flips the sprite.
        /// </summary>
        public int facing;

        /// <summary>
        /// Knockback handed to whatever this enemy touches through GetHit, and copied to the
        /// companion impact object.
        /// </summary>
        Vector2 power;

        float glideSpeed;
        float diveSpeed;
        float flapSpeed;
        /// <summary>
        /// dive and escape are separate phases of the attack: descend toward the player, then climb
        /// to targetY.
        /// </summary>
        bool dive;
        bool escape;
        float targetY;
        /// <summary>
        /// Counts reversals at the camera edges. Once it exceeds 3, leaving the screen destroys the
        /// enemy.
        /// </summary>
        int loops;
        bool active;
        /// <summary>
        /// Set for narrow maps; it lets the enemy activate on being on screen, whichever way it
        /// faces.
        /// </summary>
        bool vertical;

        /// <summary>
        /// Set to 0.1 by a sword hit and compared with 0.55 to end a knockback while hp remains.
        /// </summary>
        float hitTime;

        public int hp;
        bool playerDead;
        /// <summary>
        /// Score for the kill. It is zeroed once awarded, so later hits on a dead enemy add
        /// nothing.
        /// </summary>
        int points;

        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// Index of the companion oEnemyImpact in enemyImpactCollection; it is also stored as that
        /// object's id so Collide can ignore it.
        /// </summary>
        int myImpact;

        /// <summary>
        /// Reset to false at the start of each Update; Collide returns at once while it is true.
        /// </summary>
        bool handled;

        public bool hit;

        float time;
        /// <summary>
        /// Starts at 3 and falls by 0.1 per second after death, so the fade-out and Destroy come
        /// about 30 seconds later. The tint uses the same value.
        /// </summary>
        float alpha;

        /// <summary>
        /// Last attackNum taken from a sword box and from an enemy impact. One attack overlapping
        /// for several frames then counts only once; -1 lets the first attack register.
        /// </summary>
        int hitNum;
        int impactNum;

        #endregion vars

        /// <summary>
        /// Reads Location and Layer, so Internal_Initialize must set Layer and the spawner must set
        /// Location before this runs.
        /// </summary>
        private void Initialize()
        {
            sprite = new cSprite();
            alpha = 3f;

            sprite.Init(Game1.instance.vulture, 0f, 0f, 2);

            scale = Game1.instance.scale;

            hitNum = -1;
            impactNum = -1;

            hp = 1;
            points = 75;

            // Negative Y pushes whatever is struck upward, and X is the sideways strength.
            power.Y = -60 * scale;
            power.X = 40 * scale;

            resistX = -10 * scale;
            resistY = -30 * scale;

            gravity = 500 * scale;
            maxFall = 400 * scale;

            // Adds a random amount from Core.RandomFloatRange(0, 20), so each enemy glides at its
            // own speed. For example, at scale 2 a roll of 10 gives 240.
            glideSpeed = (110 + Core.RandomFloatRange(0, 20)) * scale;
            flapSpeed = 80 * scale;
            diveSpeed = 130 * scale;

            // Initial resting height, 8 units times scale below the spawn point.
            targetY = Location.Y + 8 * scale;

            // On maps 27 tiles wide or narrower the side-entry activation test is replaced by a
            // plain on-screen test.
            if (Layer.TileMap.Width <= 27)
            {
                vertical = true;
            }

            // The same box is copied to the companion impact below, so the two overlap the same
            // area around Location.
            CollisionBox = new BoundingBox2D(-6 * scale, -15 * scale, 7 * scale, 0);

            // The companion impact starts at this enemy's position. Its id is set to its own index
            // so the oEnemyImpact branch of Collide can reject it.
            oEnemyImpact vi = new oEnemyImpact();
            vi.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject(ref vi, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = this.power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }

        private void Update()
        {
            // Frame time used for every speed integration below.
            time = Core.TimeElapsed;
            handled = false;

            // The player is always taken as entry 0 of tinyBCollection, here and in the dive
            // logic.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }

            // destroy this object if off screen
            if (Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
            {
                // Leaving the screen, with a 50 margin, only removes the enemy after more than 3
                // edge reversals or after death, and the companion impact is destroyed with it.
                if (loops > 3 || dead)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
                    this.Destroy = true;
                }
            }

            // activate when in range/sight of camera
            if (!active )
            {
                // The enemy activates when it faces right while left of the camera position, or
                // faces left while more than 1280 to its right, in both cases within the 50
                // off-screen margin. When vertical is set, being on screen is enough.
                if ((facing == 1 && Location.X < Game1.instance.mainCamera.CameraPosition.X &&
                    !Quail2D.Helper.IsOffScreen(this.Layer, ref this.Location, ref this.BoundingBox, 50)) ||
                    (facing == -1 && Location.X > Game1.instance.mainCamera.CameraPosition.X + 1280f &&
                    !Quail2D.Helper.IsOffScreen(this.Layer, ref this.Location, ref this.BoundingBox, 50)) ||
                    (vertical && !Quail2D.Helper.IsOffScreen(this.Layer, ref this.Location, ref this.BoundingBox, 50)))
                {
                    active = true;
                    
                }
            }

            /////////////////////////////////////////////////////////////
            // Downed Behavior
            /////////////////////////////////////////////////////////////

            if (hitTime > 0f) { hitTime -= time; }

            // Knocked-back branch: gravity applies and the normal flight logic below is skipped
            // while hit is set.
            if (hit && active)
            {
                hitTime += time;
                // Being hit mid-dive switches to escape, so once the knockback ends the enemy
                // climbs instead of resuming the dive.
                if (dive == true)
                {
                    dive = false;
                    escape = true;
                }

                vspeed += gravity * time;

                // The companion impact becomes hurtful only while the enemy is flung sideways
                // faster than 100 * scale. Knockback from another vulture's impact is 40 + -10 =
                // 30 times scale, which stays harmless.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;

                if (Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;

                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(5);
                        
                        // Facing is set opposite to the horizontal speed during the fast tumble,
                        // which also sets the sprite flip below.
                        if (hspeed < 0)
                            facing = 1;
                        else
                            facing = -1;
                    }
                    
                }
                else
                {
                    sprite.RunAnimation(4);
                }

                // Ends the knockback when hitTime has reached 0.55 and hp is left. Both speeds are
                // cleared and the impact is made harmless again.
                if (hitTime >= 0.55f && hp > 0)
                {
                    hspeed = 0f;
                    hit = false;
                }

                if (!hit)
                {
                    vspeed = 0f;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }
            else if (hp <= 0)
            {
                // Death with no knockback active: the enemy holds animation 4, stops moving
                // sideways, and fades until alpha reaches 0.
                dead = true;

                if (sprite.AnimationSequence != 4)
                {
                    sprite.RunAnimation(4);
                }

                hspeed = 0;
                alpha -= .1f * Core.TimeElapsed;
                if (alpha <= 0)
                {
                    Destroy = true;
                }
            }
            else if (active)
            {
                // Restores the sideways knockback strength and clears hitTime on every normal
                // flight frame.
                power.X = 40 * scale;
                hitTime = 0f;
                if (!dive)
                {
                    // While not diving, horizontal speed is reset to the glide speed every frame,
                    // which discards any leftover knockback.
                    hspeed = (glideSpeed * facing);
                }

                /////////////////////////////////
                // dive if near tiny b
                /////////////////////////////////
                if (Math.Abs(Location.X - Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) < 80 * scale)
                {
                    if ((Location.X < Game1.instance.tinyBCollection.GameObjectsList[0].Location.X && facing == 1) ||
                        (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X && facing == -1))
                    {
                        if (!dive && !escape)
                        {
                            dive = true;
                            targetY = Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y - 8 * scale;
                            // If the enemy is already below a point 8 * scale above the player, it
                            // skips the dive and climbs. The new target is 40 to 64 units times
                            // scale above the player, for example 80 at scale 2 with a roll of 0.
                            if (Location.Y > targetY)
                            {
                                dive = false;
                                escape = true;
                                targetY = Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y - (2.5f + Core.RandomFloat(0f, 1.5f)) * 16f * scale;
                            }
                        }
                    }
                }

                if (dive)
                {
                    // Descends at diveSpeed until targetY is passed, then flies level.
                    if (Location.Y <= targetY)
                    {
                        vspeed = diveSpeed;
                        // Sideways speed decays by 30 * scale per second toward zero. It is then
                        // held at no less than 90 in the facing direction.
                        hspeed += 30 * scale * time * -facing;

                        if (facing == 1 && hspeed < 90 || facing == -1 && hspeed > -90)
                        {
                            hspeed = 90 * facing;
                        }
                    }
                    else
                    {
                        vspeed = 0f;
                    }

                    // escape after passing tiny b
                    if ((facing == 1 && Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ||
                    (facing == -1 && Location.X < Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ||
                    Math.Abs(hspeed) < 80)
                    {
                        dive = false;
                        escape = true;
                        targetY = Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y - (2.5f + Core.RandomFloat(0f, 1.5f)) * 16f * scale;
                        vspeed = 0f;
                    }
                }

                if (escape)
                {
                    if (Location.Y > targetY)
                    {
                        // Climb speed grows by flapSpeed per second, so the climb accelerates
                        // until targetY is reached.
                        vspeed -= flapSpeed * time;

                        // limit escape if near top of the screen
                        if (Location.Y < 10 * scale)
                        {
                            // Pins the enemy 10 * scale from the top and ends the climb early.
                            Location.Y = 10 * scale;
                            vspeed = 0f;
                            escape = false;
                        }
                    }
                    else
                    {
                        escape = false;
                    }
                }

                // return to height
                if (!escape && !dive)
                {
                    // Outside an attack, upward speed is damped three times as fast as the climb
                    // built it up. It is never allowed to turn downward, so the enemy levels off
                    // at whatever height it reached.
                    if (vspeed < 0)
                    {
                        vspeed += flapSpeed * 3 * time;
                    }

                    if (vspeed > 0)
                    {
                        vspeed = 0f;
                    }
                }

                if (active)
                {
                    // The enemy turns around after moving 32 * scale past the camera's left edge
                    // or beyond 1280 past its position, and each turn counts toward the loop
                    // limit.
                    if ((facing == 1 && Location.X > Game1.instance.mainCamera.CameraPosition.X + 1280 + 32 * scale) ||
                    (facing == -1 && Location.X < Game1.instance.mainCamera.CameraPosition.X - 32 * scale))
                    {
                        loops++;
                        facing = -facing;
                    }
                }
            }

            if (facing == 1)
            {
                sprite.HorzFlip = true;
            }
            else
            {
                sprite.HorzFlip = false;
            }

            // Caps falling speed so knockback and gravity cannot exceed maxFall per second.
            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            // Chooses the animation: dive is 3, rising is 1, otherwise 2. Knockback then replaces
            // it with 4.
            if (dive == true)
            {
                sprite.RunAnimation(3);
            }
            else if (vspeed < 0)
            {
                sprite.RunAnimation(1);
            }
            else
            {
                sprite.RunAnimation(2);
            }

            if (hit)
            {
                sprite.RunAnimation(4);
            }

            // Location changes only here; the tile pass later rewinds and replays this
            // displacement in steps.
            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            // Passes destruction to the companion so no stray damage object outlives the enemy.
            if (this.Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }

            // Keeps the companion impact on this enemy's current position.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            sprite.TintColor = new Color(1, 1, 1, alpha);
            sprite.Update();
            // Refreshes BoundingBox from the sprite; the next frame's off-screen tests use it.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        private void Draw()
        {
            // Inactive enemies are not drawn even while on screen.
            if (active == true)
            {
                sprite.Draw();
            }

            BoundingBox2D BB = CollisionBox + Display.LocalLocation.Value;
        }

        /// <summary>
        /// Sorts the other object by its runtime type and reads or writes it through its collection
        /// entry at ObjectIndex. Inactive enemies ignore every contact.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled == true || active == false)
            {
                return;
            }

            if (GameObject.GetType() == typeof(oSwordBox))
            {
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful == true)
                {

                    // A sword only hurts while hurtful, once per attackNum, and never once the
                    // enemy is dead.
                    if (hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && dead == false)
                    {

                        // Knockback points away from the player: the sign is +1 when this enemy is
                        // to the player's right. For example, with sword power.X 150 at scale 1 on
                        // the right side, hspeed = 150 - 10 = 140.
                        hspeed = (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X *
                            (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1) +
                            resistX * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1));
                        // resistY is negative, so the vertical knockback gets an extra upward
                        // push.
                        vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                        hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                        // The hit star, feathers and score popup all appear at the point
                        // GetStarLoc derives from the two collision boxes.
                        Vector2 p = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,
                                Location,
                                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox,
                                CollisionBox);

                        oHitStar hitStar = new oHitStar();
                        hitStar.Location = p;
                        Core.GameObjects.AddGameObject(ref hitStar, Layer);
                        for (int i = 0; i < 3; i++)
                        {
                            pFeather pf = new pFeather();
                            pf.Location = p;
                            pf.startAngle = Core.RandomFloat(0, 359);
                            pf.startSpeed = Core.RandomFloat(30, 60) * scale;
                            Core.GameObjects.AddGameObject(ref pf, Layer);
                        }

                        Game1.SFX.Play(Game1.SFX.enemyHit);

                        hit = true;
                        // Damage is the sword's sDamage. The sword is told it connected, and
                        // hitTime starts at 0.1.
                        hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                        Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                        hitTime = 0.1f;

                        // Score is added to the three game totals and shown as a popup only on the
                        // killing hit. Zeroing points keeps it from being paid twice.
                        if (points > 0 && hp <= 0)
                        {
                            Game1.instance.currentScore += points;
                            Game1.instance.pointsToAddToScore += points;
                            Game1.instance.bossPoints += points;
                            pScoreItem pScore = new pScoreItem();
                            pScore.points = points;
                            pScore.Location = p;
                            Core.GameObjects.AddGameObject(ref pScore, Layer);
                            points = 0;
                        }
                    }
                }
            }
            else if (GameObject.GetType() == typeof(oTinyB))
            {
                // Touching the player only harms them while this enemy is alive and not knocked
                // back, and the player is not invincible, already hit or dead.
                if (hit == false && hp > 0 && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible == false && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit == false && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead == false)
                {

                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);

                }
            }
            else if (GameObject.GetType() == typeof(oCat))
            {
                // A cat is only struck while its ride flag is set.
                if (hit == false && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride == true)
                {

                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);

                }
            }
            else if (GameObject.GetType() == typeof(oBee))
            {
                // The same rule as the cat: a bee is only struck while ride is set.
                if (hit == false && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride == true)
                {

                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);

                }
            }
            
            else if (GameObject.GetType() == typeof(oEnemyImpact))
            {

                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful == true)
                {
                    // Another impact hurts this enemy only when it is hurtful, has a new attackNum
                    // and is not this enemy's own companion, and only while the enemy is alive and
                    // not itself tumbling.
                    if (impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful == false && dead == false)
                    {

                        // Knockback points away from the striking impact's position rather than
                        // the player's.
                        hspeed = (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X *
                            (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1) +
                            resistX * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1));
                        vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                        impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;

                        Vector2 p = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location,
                                Location,
                                Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox,
                                CollisionBox);

                        oHitStar hitStar = new oHitStar();
                        hitStar.Location = p;
                        Core.GameObjects.AddGameObject(ref hitStar, Layer);

                        Game1.SFX.Play(Game1.SFX.enemyHit);

                        for (int i = 0; i < 3; i++)
                        {
                            pFeather pf = new pFeather();
                            pf.Location = p;
                            pf.startAngle = Core.RandomFloat(0, 359);
                            pf.startSpeed = Core.RandomFloat(20, 40) * scale;
                            // The returned index points into featherCollection, which lets each
                            // new feather's sprite be flipped at random.
                            int j = Core.GameObjects.AddGameObject(ref pf, Layer);
                            Game1.instance.featherCollection.GameObjectsList[j].sprite.HorzFlip = Core.RandomChance(50);
                        }

                        // Each impact hit removes exactly one hp, whatever the impact's strength.
                        hp--;
                        hit = true;

                        if (points > 0 && hp <= 0)
                        {
                            Game1.instance.currentScore += points;
                            Game1.instance.pointsToAddToScore += points;
                            Game1.instance.bossPoints += points;
                            pScoreItem pScore = new pScoreItem();
                            pScore.points = points;
                            pScore.Location = p;
                            Core.GameObjects.AddGameObject(ref pScore, Layer);
                            points = 0;
                        }



                    }
                }
            }



        }

        #region Interface
        // IGameObject
        #region Property Implementations
        public int Internal_GetPrevObjectIndex(){return PrevObjectIndex;}
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex){this.PrevObjectIndex = PrevObjectIndex;}
        public bool Internal_GetDestroy() { return Destroy; }
        public bool Internal_GetTeleport() { return Teleport; }
        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; } 
        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }
        #endregion
        #region Non-Property Functions
        /// <summary>
        /// Layer must be assigned before Initialize because Initialize reads Layer.TileMap.
        /// OldLocation is taken afterwards so it holds the final spawn position.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oVulture> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            PrevObjectIndex = -1;
            Teleport = true;
            this.Initialize();

            OldLocation = Location;
        }
        public void Internal_Kill() { }
        /// <summary>
        /// Rewinds to the frame's start so the stepped movement can be replayed with tile checks
        /// between steps.
        /// </summary>
        public void Internal_PrepareForCollision() { Location = OldLocation; }
        public void Internal_DoCollisionStepMovement() { Location += CollisionStepMovement; }
        /// <summary>
        /// Resolves tile overlap for the current step, then asks each listed object type's
        /// collection to test this enemy on the same layer.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D b = new BoundingBox2D(ref CollisionBox, ref Location);

            // TileMap collision.
            if (ParentCollection.CollideWithTileMap == true && Layer.TileMap != null)
            {
                // A stationary enemy skips tile resolution entirely.
                if (Location != OldLocation)
                {
                    cTileMap l = Layer.TileMap;
                    cTileSet s = l.TileSet;
                    int tw = s.TileWidth, th = s.TileHeight;

                    bool Done = false;
                    // Repeats until a pass finds no solid overlap, because each push can move the
                    // box into a different tile.
                    while (Done == false)
                    {
                        // the tiles to check for collision
                        int x1 = (int)b.X1 / tw, y1 = (int)b.Y1 / th;
                        int x2 = (int)b.X2 / tw, y2 = (int)b.Y2 / th;

                        if (x1 < 0) { x1 = 0; }
                        if (y1 < 0) { y1 = 0; }
                        if (x2 >= l.Width) { x2 = l.Width - 1; }
                        if (y2 >= l.Height) { y2 = l.Height - 1; }

                        // Room for one column plus one row of tiles. A box touching 2 columns and
                        // 3 rows needs 3 + 2 = 5. The shared buffer only ever grows.
                        int TilesToCheckLength = ((y2 - y1) + 1) + ((x2 - x1) + 1);
                        if (Core.TilesToCheck.Length < TilesToCheckLength)
                        {
                            Core.TilesToCheck = new Point[TilesToCheckLength];
                        }

                        // get the list of tiles to check
                        int THCount = 0;
                        // Only the leading column is checked, meaning the side the step moves
                        // toward.
                        if (CollisionStepMovement.X > 0)
                        {
                            for (int ty = y1; ty <= y2; ty++)
                            {
                                Core.TilesToCheck[THCount++] = new Point(x2, ty);
                            }
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int ty = y1; ty <= y2; ty++)
                            {
                                Core.TilesToCheck[THCount++] = new Point(x1, ty);
                            }
                        }
                        if (CollisionStepMovement.Y > 0)
                        {
                            // The leading row skips the corner tile already added with the leading
                            // column. For example, moving right and down over x1..x2 adds x1..x2-1
                            // here.
                            for (int tx = CollisionStepMovement.X >= 0 ? x1 : x1 + 1; tx <= (CollisionStepMovement.X <= 0 ? x2 : x2 - 1); tx++)
                            {
                                Core.TilesToCheck[THCount++] = new Point(tx, y2);
                            }
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int tx = CollisionStepMovement.X >= 0 ? x1 : x1 + 1; tx <= (CollisionStepMovement.X <= 0 ? x2 : x2 - 1); tx++)
                            {
                                Core.TilesToCheck[THCount++] = new Point(tx, y1);
                            }
                        }

                        // Stays true unless a tile below pushes the enemy, which ends the loop
                        // over tiles and triggers another pass.
                        Done = true; // done checking

                        for (int i = 0; i < THCount && Done == true; i++)
                        {
                            int tx = Core.TilesToCheck[i].X, ty = Core.TilesToCheck[i].Y;

                            if (l.Map[tx, ty].TileID != cTileMap.BLANK_TILE)
                            {
                                eTileSolidity ts = s.TileList[l.Map[tx, ty].TileID].Solidity;

                                if (ts == eTileSolidity.Solid)
                                {
                                    // Ov1 and Ov2 are the signed distances that would push the box
                                    // out of the tile on each axis. t1 and t2 express them in step
                                    // lengths, and the smaller one is the axis the box crossed
                                    // first.
                                    float Ov1 = CollisionStepMovement.X > 0 ? -(b.X2 - tx * tw) : (tx + 1) * tw - b.X1;
                                    float Ov2 = CollisionStepMovement.Y > 0 ? -(b.Y2 - ty * th) : (ty + 1) * th - b.Y1;
                                    float t1 = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(Ov1 / CollisionStepMovement.X);
                                    float t2 = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(Ov2 / CollisionStepMovement.Y);
                                    
                                    if (CollisionStepMovement.X != 0)
                                    {
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            // A solid tile just behind this one on the vertical
                                            // axis makes the vertical face internal, so the push
                                            // is taken horizontally instead. The next block does
                                            // the same on the other axis.
                                            if (ty - 1 >= 0 && l.Map[tx, ty - 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity ts2 = s.TileList[l.Map[tx, ty - 1].TileID].Solidity;
                                                if (ts2 == eTileSolidity.Solid) { t2 = float.MaxValue; }
                                            }
                                        }
                                        else if (CollisionStepMovement.Y < 0)
                                        {
                                            if (ty + 1 < l.Height && l.Map[tx, ty + 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity ts2 = s.TileList[l.Map[tx, ty + 1].TileID].Solidity;
                                                if (ts2 == eTileSolidity.Solid) { t2 = float.MaxValue; }
                                            }
                                        }
                                    }
                                    if (CollisionStepMovement.Y != 0)
                                    {
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            if (tx - 1 >= 0 && l.Map[tx - 1, ty].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity ts2 = s.TileList[l.Map[tx - 1, ty].TileID].Solidity;
                                                if (ts2 == eTileSolidity.Solid) { t1 = float.MaxValue; }
                                            }
                                        }
                                        else if (CollisionStepMovement.X < 0)
                                        {
                                            if (tx + 1 < l.Width && l.Map[tx + 1, ty].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity ts2 = s.TileList[l.Map[tx + 1, ty].TileID].Solidity;
                                                if (ts2 == eTileSolidity.Solid) { t1 = float.MaxValue; }
                                            }
                                        }
                                    }
                                    // Pushes out along the earlier axis, with
                                    // Core.CollisionResponseBias added so the box ends just clear
                                    // of the tile.
                                    if (t1 < t2) { Location.X += Ov1 + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias); }
                                    else { Location.Y += Ov2 + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias); }

                                    Done = false; break;
                                }
                                else if (ts == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0)
                                {
                                    // One-way tops only stop downward movement. The tile must sit
                                    // on the box's bottom row, and the box bottom must have been
                                    // at or above the tile top before this step.
                                    if (ty == y2 && b.Y2 - CollisionStepMovement.Y <= ty * th)
                                    {
                                        // Traces back along the step to the X at which the bottom
                                        // crossed the tile top. The enemy lands only if the box
                                        // overlapped the tile horizontally there.
                                        float PredictedX = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (b.Y2 - ty * th);
                                        if (PredictedX + CollisionBox.X1 < (tx + 1) * tw && PredictedX + CollisionBox.X2 > tx * tw) { Location.Y = ty * th - CollisionBox.Y2 - Core.CollisionResponseBias; Done = false; }
                                    }
                                }
                            }
                        }

                        // Rebuilds the world-space box after any push so the next pass uses the
                        // new position.
                        b.Set(ref CollisionBox, ref Location); // update the bounds in case Location was updated
                    }
                }
            }

            // All object collision.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type T in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[T].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
                }
            }
        }
        public void Internal_Update() { Update(); }
        public void Internal_LateUpdate() { }
        public void Internal_UpdateWithCollisions()
        {
            // Records the start position before Update moves the enemy.
            OldLocation = Location;

            this.Update(); // update the object

            // On a teleport frame the new position becomes the start, so the jump produces no step
            // movement and no tile sweep.
            if (Teleport == true)
            {
                Teleport = false;
                OldLocation = Location;
            }

            // For example, a move of (8, 4) with 4 collision steps gives a step of (2, 1).
            CollisionStepMovement = (Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero);
        }
        /// <summary>
        /// Display.LocalLocation is set before Draw, which reads it.
        /// </summary>
        public void Internal_Draw() { Display.LocalLocation = Location; Draw(); }
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U> { this.Collide<U>(ref GameObject, ObjectIndex); }
        #endregion
        #endregion
    }
}
