/*
 * Runs a ground-walking enemy stored as a struct: it patrols, turns at walls and ledges, is
 * knocked flying when struck, and fades away once its hit points run out. Initialize spawns a
 * companion oEnemyImpact and keeps its index in myImpact. Each Update passes the enemy's position
 * to that companion as its target and, while the body flies fast, marks it hurtful so the thrown
 * enemy can strike others. Internal_UpdateWithCollisions runs Update and splits the frame's
 * displacement into CollisionStepMovement, which the Internal_ methods below re-apply in steps
 * while pushing the box out of solid tiles. Collide reacts to touching objects by their runtime
 * type.
 */
namespace TinyBarbarianDX
{
    using Microsoft.Xna.Framework;
    using System;
    using Quail2D;

    public struct oSideWinder : IGameObject<oSideWinder>
    {
        /// <summary>
        /// Animation sequences as used here: 0 while patrolling, 1 while knocked back, 2 while
        /// dying.
        /// </summary>
        private cSprite sprite;
        public bool green;

        /// <summary>
        /// Multiplier for every speed and box size below; with 3, walkSpeed is 105 and gravity is
        /// 1500.
        /// </summary>
        private int scale;

        /// <summary>
        /// Starts at 1, so a spike or impact hit, which subtracts one, brings it to zero.
        /// </summary>
        public int hp;

        private bool playerDead;

        /// <summary>
        /// Cleared at the start of each Update; Collide does nothing while it is true.
        /// </summary>
        private bool handled;

        private float time;

        /// <summary>
        /// attackNum of the last sword swing that landed, so one swing touching over several frames
        /// deals damage once; -1 means none.
        /// </summary>
        private int hitNum;

        /// <summary>
        /// attackNum of the last impact that landed, used the same way as hitNum for oEnemyImpact
        /// hits.
        /// </summary>
        private int impactNum;

        /// <summary>
        /// True while knocked back; it selects the bounce branch of Update and blocks contact
        /// damage to the player, cat and bee.
        /// </summary>
        public bool hit;

        /// <summary>
        /// Starts at 3 and falls by 0.1 per second while dying, so Destroy comes after 30 seconds;
        /// it is also the sprite's tint alpha.
        /// </summary>
        private float alpha;

        /// <summary>
        /// Knockback handed to the player, cat or bee on contact; also copied to the companion at
        /// spawn. During a hit, X follows a fast rightward hspeed.
        /// </summary>
        private Vector2 power;

        /// <summary>
        /// Score for the kill; zeroed once awarded so it is only counted once.
        /// </summary>
        private int points;

        private float walkSpeed;

        /// <summary>
        /// +1 or -1. It multiplies walkSpeed, so +1 walks right, and +1 flips the sprite
        /// horizontally.
        /// </summary>
        public int facing;

        /// <summary>
        /// Cooldown after a ledge turn, so the next ledge probe cannot flip it straight back.
        /// </summary>
        private float turnTime;

        private float maxFall;

        /// <summary>
        /// resistX and resistY are added along the knock direction; with scale 3 they are -30 and
        /// -90.
        /// </summary>
        private float resistX;

        private float resistY;

        private bool jump;

        private bool dead;

        public float vspeed;

        private float hspeed;

        private float gravity;

        /// <summary>
        /// Spike damage needs this at or below zero; Update only counts it down.
        /// </summary>
        private float hitTime;

        /// <summary>
        /// Index of the companion impact in Game1.instance.enemyImpactCollection, used on every
        /// access to it.
        /// </summary>
        private int myImpact;
        private cGameObjectCollection<oSideWinder> ParentCollection;
        public cLayer Layer;
        /// <summary>
        /// Engine bookkeeping read and written through the Internal_ accessors; set to -1 on
        /// initialization.
        /// </summary>
        private int PrevObjectIndex;
        /// <summary>
        /// Position at the start of the frame; the collision pass restores it and replays the
        /// movement in steps.
        /// </summary>
        private Vector2 OldLocation;
        /// <summary>
        /// One collision step's share of this frame's displacement.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// Set on initialization so the first frame's movement is dropped and no collision steps
        /// run from an unset start.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        /// <summary>
        /// Relative to Location, in pixels.
        /// </summary>
        public BoundingBox2D CollisionBox;
        /// <summary>
        /// Location and Layer must already be set, because facing and the companion's position come
        /// from Location and the companion is added to Layer. The player must sit at index 0 of
        /// tinyBCollection.
        /// </summary>
        private void Initialize()
        {
            this.sprite = default(cSprite);
            this.sprite.Init(Game1.instance.sideWinder, 0f, 0f, 0);
            this.alpha = 3f;
            this.scale = 3;
            this.hitNum = -1;
            this.impactNum = -1;
            this.hp = 1;
            this.points = 0x19;
            // With scale 3: power (120, -180), resist (-30, -90), gravity 1500, maxFall 1200,
            // walkSpeed 105.
            this.power.Y = -60 * this.scale;
            this.power.X = 40 * this.scale;
            this.resistX = -10 * this.scale;
            this.resistY = -30 * this.scale;
            this.gravity = 500 * this.scale;
            this.maxFall = 400 * this.scale;
            this.walkSpeed = 35 * this.scale;
            // +1 (walking right) when the player is to the left, so it starts walking away from
            // the player's side.
            this.facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < this.Location.X) ? 1 : -1;
            // With scale 3 the box spans x -18..18 and y -24..0, so Location is the bottom centre
            // of the feet.
            this.CollisionBox = new BoundingBox2D((float)(-6 * this.scale), (float)(-8 * this.scale), (float)(6 * this.scale), (float)0);
            oEnemyImpact impact = new oEnemyImpact();
            impact.Location = new Vector2(this.Location.X, this.Location.Y);
            // The returned index is kept and used on every later access to the companion.
            this.myImpact = Core.GameObjects.AddGameObject(ref impact, this.Layer);
            // The companion shares this enemy's box and power. Its id is compared in Collide so
            // the enemy ignores its own impact.
            Game1.instance.enemyImpactCollection.GameObjectsList[this.myImpact].CollisionBox = this.CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[this.myImpact].power = this.power;
            Game1.instance.enemyImpactCollection.GameObjectsList[this.myImpact].id = this.myImpact;
        }

        /// <summary>
        /// Each frame takes one of three states: knocked back (hit), dying (hp at or below zero
        /// while not hit), or patrolling. It then sets the flip, caps fall speed, integrates
        /// position and syncs the companion. A killing blow sets hit, so the bounce plays out
        /// before the death branch runs.
        /// </summary>
        private void Update()
        {
            this.time = Core.TimeElapsed;
            this.handled = false;
            // The player is read from index 0 of tinyBCollection.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                this.playerDead = true;
            }
            this.turnTime -= this.time;
            if (this.hitTime > 0f)
            {
                this.hitTime -= this.time;
            }
            if (this.hit)
            {
                // Probes the tile row one pixel below the feet and counts only when not rising, so
                // bounces happen on landing.
                if (this.Layer.IsTileRowSolid(this.Location.Y + this.CollisionBox.Y2 + 1f, this.Location.X + this.CollisionBox.X1, this.Location.X + this.CollisionBox.X2, this.vspeed > 0f) && this.vspeed >= 0f)
                {
                    // 130 * 3 = 390. Landing at 600 bounces up at -300; landing at 300 stops and
                    // ends the hit.
                    if (this.vspeed > (130 * this.scale))
                    {
                        this.vspeed = -this.vspeed * 0.5f;
                    }
                    else
                    {
                        this.vspeed = 0f;
                        this.hit = false;
                    }
                    // The threshold is 120. Horizontal speed 400 halves to 200, then to 100, then
                    // drops to 0. Either axis falling under its threshold ends the hit.
                    if ((this.hspeed > (40 * this.scale)) || (this.hspeed < (-40 * this.scale)))
                    {
                        this.hspeed *= 0.5f;
                    }
                    else
                    {
                        this.hspeed = 0f;
                        this.hit = false;
                    }
                }
                else
                {
                    // Airborne, so gravity adds 1500 per second squared.
                    this.vspeed += this.gravity * this.time;
                }
                // Only a rightward speed above 120 raises power.X; leftward or slower motion keeps
                // the base 120.
                if (this.hspeed > (40 * this.scale))
                {
                    this.power.X = this.hspeed;
                }
                else
                {
                    this.power.X = 40 * this.scale;
                }
                // Ceiling check one pixel above the box: a rising body has its vertical speed
                // reversed.
                if (this.Layer.IsTileRowSolid(this.Location.Y + this.CollisionBox.Y1 - 1f, this.Location.X + this.CollisionBox.X1, this.Location.X + this.CollisionBox.X2, this.vspeed > 0f) && this.vspeed < 0f)
                {
                    this.vspeed = -this.vspeed;
                }
                // Wall bounce: the direction reverses, the speed halves, and the new horizontal
                // magnitude is taken from vspeed as an upward kick. For example, 300 into a wall
                // gives hspeed -150 and vspeed 150 lower.
                if ((this.Layer.IsTileColumnSolid(this.Location.X + this.CollisionBox.X2 + 1f, this.Location.Y + this.CollisionBox.Y1, this.Location.Y + this.CollisionBox.Y2) && (this.hspeed > 0f)) || (this.Layer.IsTileColumnSolid(this.Location.X + this.CollisionBox.X1 - 1f, this.Location.Y + this.CollisionBox.Y1, this.Location.Y + this.CollisionBox.Y2) && (this.hspeed < 0f)))
                {
                    if (Math.Abs(this.hspeed) >= 40f)
                    {
                        this.hspeed = -this.hspeed * 0.5f;
                        this.vspeed -= Math.Abs(this.hspeed);
                    }
                    else
                    {
                        this.hspeed = 0f;
                    }
                }
                // Cleared every frame and set again only while the horizontal speed is above 300,
                // so the companion only hurts while the body is flying fast.
                Game1.instance.enemyImpactCollection.GameObjectsList[this.myImpact].hurtful = false;
                if (Math.Abs(this.hspeed) > (100 * this.scale))
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[this.myImpact].hurtful = true;
                    // Mostly horizontal travel turns it to face against its motion: moving left
                    // sets facing to 1.
                    if (Math.Abs(this.vspeed) < Math.Abs(this.hspeed))
                    {
                        this.sprite.RunAnimation(1);
                        if (this.hspeed < 0f)
                        {
                            this.facing = 1;
                        }
                        else
                        {
                            this.facing = -1;
                        }
                    }
                }
                else
                {
                    this.sprite.RunAnimation(1);
                }
                // The hit ended this frame: it stops vertically, faces by the player's side, and
                // the companion becomes harmless.
                if (!this.hit)
                {
                    this.vspeed = 0f;
                    this.facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < this.Location.X) ? -1 : 1;
                    Game1.instance.enemyImpactCollection.GameObjectsList[this.myImpact].hurtful = false;
                }
            }
            else if (this.hp <= 0)
            {
                // Dying: it falls to the floor, stops horizontally, fades, and flags Destroy when
                // alpha reaches zero.
                this.dead = true;
                if (this.Layer.IsTileRowSolid(this.Location.Y + this.CollisionBox.Y2 + 1f, this.Location.X + this.CollisionBox.X1, this.Location.X + this.CollisionBox.X2, this.vspeed >= 0f) && this.vspeed >= 0f)
                {
                    this.vspeed = 0f;
                }
                else
                {
                    this.vspeed += this.gravity * this.time;
                }
                // The death animation starts only if it is not already running, so it is not
                // restarted every frame.
                if (this.sprite.AnimationSequence != 2)
                {
                    this.sprite.RunAnimation(2);
                }
                this.hspeed = 0f;
                this.alpha -= 0.1f * this.time;
                if (this.alpha <= 0f)
                {
                    this.Destroy = true;
                }
            }
            else
            {
                // Restores the base knockback after a hit may have raised it.
                this.power.X = 40 * this.scale;
                if (this.turnTime > 0f)
                {
                    this.turnTime -= this.time;
                }
                // Standing on a floor sets the walking speed in the facing direction; otherwise it
                // falls and jump is set.
                if (this.Layer.IsTileRowSolid(this.Location.Y + this.CollisionBox.Y2 + 1f, this.Location.X + this.CollisionBox.X1, this.Location.X + this.CollisionBox.X2, this.vspeed >= 0f) && this.vspeed >= 0f)
                {
                    this.vspeed = 0f;
                    this.hspeed = this.walkSpeed * this.facing;
                    this.jump = false;
                }
                else
                {
                    this.vspeed += this.gravity * this.time;
                    this.jump = true;
                }
                // Wall probe 2*scale (6) pixels ahead of the leading edge. It spans from the box
                // top to 3 pixels above the feet so the floor tile is not counted.
                if (this.Layer.IsTileColumnSolid(this.Location.X + (((this.facing == 1) ? this.CollisionBox.X2 : this.CollisionBox.X1) + ((2 * this.scale) * this.facing)), this.Location.Y + this.CollisionBox.Y1, this.Location.Y + this.CollisionBox.Y2 - 3f))
                {
                    this.facing = -this.facing;
                }
                // Ledge probe: the tile 6 pixels ahead and 1 pixel below the feet. A missing floor
                // while grounded and off cooldown turns it and starts a 0.25-second cooldown.
                if (!this.Layer.IsTileSolid(((int)this.Location.X) + (this.facing * (2 * this.scale)), ((int)this.Location.Y) + 1, true) && ((this.turnTime <= 0f) && (this.vspeed == 0f)))
                {
                    this.facing = -this.facing;
                    this.turnTime = 0.25f;
                }
                if (this.Layer.IsTileRowSolid(this.Location.Y + this.CollisionBox.Y1 - 1f, this.Location.X + this.CollisionBox.X1, this.Location.X + this.CollisionBox.X2, this.vspeed > 0f) && this.vspeed < 0f)
                {
                    this.vspeed = -this.vspeed;
                }
                if (!this.hit && !this.dead)
                {
                    this.sprite.RunAnimation(0);
                }
            }
            if (this.facing == 1)
            {
                this.sprite.HorzFlip = true;
            }
            else
            {
                this.sprite.HorzFlip = false;
            }
            // Caps the fall speed at maxFall, 1200 with scale 3.
            if (this.vspeed > this.maxFall)
            {
                this.vspeed = this.maxFall;
            }
            // Euler integration: 105 * (1/60) moves 1.75 pixels per frame while walking.
            this.Location.X += this.hspeed * this.time;
            this.Location.Y += this.vspeed * this.time;
            // Destroy reaches the companion in the same frame, so it is removed along with this
            // enemy.
            if (this.Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[this.myImpact].Destroy = true;
            }
            Game1.instance.enemyImpactCollection.GameObjectsList[this.myImpact].target = this.Location;
            // Alpha above 1 is clamped by Color, so the visible fade only happens in the last part
            // of the 30 seconds.
            this.sprite.TintColor = new Color(1f, 1f, 1f, this.alpha);
            this.sprite.Update();
            // The draw bounding box comes from the sprite, not from CollisionBox.
            this.sprite.SetBoundingBox(ref this.BoundingBox);
        }

        /// <summary>
        /// Internal_Draw sets Display.LocalLocation before this runs.
        /// </summary>
        private void Draw()
        {
            this.sprite.Draw();
            BoundingBox2D rectCollisionBox = this.CollisionBox + Display.LocalLocation.Value;
        }

        /// <summary>
        /// Reacts to one overlapping object. The other object's live state is read from the Game1
        /// collection for its type at ObjectIndex, and each branch tests a different type, so at
        /// most one branch fires per call.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex) where U: struct,IGameObject<U>
        {
            if (!this.handled)
            {
                // A sword box counts only while hurtful, with an attackNum not yet taken, and
                // while this enemy is not dead.
                if (((GameObject.GetType() == typeof(oSwordBox)) && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful) && ((this.hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum) && !this.dead))
                {
                    // Knocked away from the player, not from the sword box. A sword power.X of 200
                    // would give 200 - 30 = 170 to the right when the enemy stands right of the
                    // player.
                    this.hspeed = (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * ((this.Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : -1)) + (this.resistX * ((this.Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : -1));
                    // A sword power.Y of -200 would give -290, since resistY is -90.
                    this.vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + this.resistY;
                    this.hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, this.Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);
                    oHitStar star = new oHitStar();
                    star.Location = starLoc;
                    Core.GameObjects.AddGameObject(ref star, this.Layer);
                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    this.hit = true;
                    this.hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                    // Tells the sword box it landed.
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                    // Only the killing blow scores: three counters gain the points, a score popup
                    // spawns at the hit star, and points drops to zero.
                    if ((this.points > 0) && (this.hp <= 0))
                    {
                        Game1.instance.currentScore += this.points;
                        Game1.instance.pointsToAddToScore += this.points;
                        Game1.instance.bossPoints += this.points;
                        pScoreItem scoreItem = new pScoreItem();
                        scoreItem.points = this.points;
                        scoreItem.Location = starLoc;
                        Core.GameObjects.AddGameObject(ref scoreItem, this.Layer);
                        this.points = 0;
                    }
                }
                // Non-bush spikes only hurt a body that is already knocked back, falling and
                // alive, and only once hitTime has run out.
                if ((((GameObject.GetType() == typeof(oSpike)) && !Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].spikeBush) && (((this.hitTime <= 0f) && this.hit) && ((this.vspeed > 0f) && !this.dead))) && (this.hp > 0))
                {
                    // Spike knockback goes in the facing direction, with vertical power doubled.
                    this.hspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.X * this.facing;
                    this.vspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.Y * 2f;
                    // Forgets the last sword swing, so a later swing with the same attackNum can
                    // land again.
                    this.hitNum = -1;
                    Vector2 vector = Game1.instance.GetStarLoc(Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].Location, this.Location, Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);
                    oHitStar star2 = new oHitStar();
                    star2.Location = vector;
                    Core.GameObjects.AddGameObject(ref star2, this.Layer);
                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    this.hit = true;
                    this.hp--;
                    if ((this.points > 0) && (this.hp <= 0))
                    {
                        Game1.instance.currentScore += this.points;
                        Game1.instance.pointsToAddToScore += this.points;
                        Game1.instance.bossPoints += this.points;
                        pScoreItem item2 = new pScoreItem();
                        item2.points = this.points;
                        item2.Location = vector;
                        Core.GameObjects.AddGameObject(ref item2, this.Layer);
                        this.points = 0;
                    }
                }
                // Touching the player hurts only while this enemy is walking and alive, and only
                // if the player is not invincible, already hit or dead. The player receives power
                // and this location to work out its own knockback.
                if ((((GameObject.GetType() == typeof(oTinyB)) && !this.hit) && (((this.hp > 0) && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible) && (!Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead))))
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(this.power, this.Location);
                }
                // A cat or bee is only hurt while it is being ridden.
                if (((GameObject.GetType() == typeof(oCat)) && !this.hit) && ((this.hp > 0) && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride))
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(this.power, this.Location);
                }
                if (((GameObject.GetType() == typeof(oBee)) && !this.hit) && ((this.hp > 0) && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride))
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(this.power, this.Location);
                }
                // Another enemy's impact counts when it is hurtful, has a new attackNum and is not
                // this enemy's own companion. It does not count while this enemy's own companion
                // is hurtful, that is while it is itself flying fast.
                if (((((GameObject.GetType() == typeof(oEnemyImpact)) && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful) && ((this.impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum) && (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != this.myImpact))) && (!Game1.instance.enemyImpactCollection.GameObjectsList[this.myImpact].hurtful && !this.dead)))
                {
                    // Knocked away from the impact's position, in the same way as the sword case.
                    this.hspeed = (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * ((this.Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X) ? 1 : -1)) + (this.resistX * ((this.Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X) ? 1 : -1));
                    this.vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + this.resistY;
                    this.impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
                    Vector2 vector2 = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, this.Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);
                    oHitStar star3 = new oHitStar();
                    star3.Location = vector2;
                    Core.GameObjects.AddGameObject(ref star3, this.Layer);
                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    this.hp--;
                    this.hit = true;
                    if ((this.points > 0) && (this.hp <= 0))
                    {
                        Game1.instance.currentScore += this.points;
                        Game1.instance.pointsToAddToScore += this.points;
                        Game1.instance.bossPoints += this.points;
                        pScoreItem item3 = new pScoreItem();
                        item3.points = this.points;
                        item3.Location = vector2;
                        Core.GameObjects.AddGameObject(ref item3, this.Layer);
                        this.points = 0;
                    }
                }
            }
        }

        /// <summary>
        /// The accessors below hand engine bookkeeping fields to the collection.
        /// </summary>
        public int Internal_GetPrevObjectIndex()
        {
            return this.PrevObjectIndex;
        }

        public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
        {
            this.PrevObjectIndex = PrevObjectIndex;
        }

        public bool Internal_GetDestroy()
        {
            return this.Destroy;
        }

        public bool Internal_GetTeleport()
        {
            return this.Teleport;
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
            return this.ParentCollection;
        }

        /// <summary>
        /// Parent and Layer are assigned before Initialize, which adds the companion to Layer.
        /// OldLocation is taken after Initialize so it matches the spawn position.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oSideWinder> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            this.PrevObjectIndex = -1;
            this.Teleport = true;
            this.Initialize();
            this.OldLocation = this.Location;
        }

        public void Internal_Kill()
        {
        }

        /// <summary>
        /// Returns to the frame's start so the stepped movement can replay the displacement.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            this.Location = this.OldLocation;
        }

        /// <summary>
        /// Adds one step; the tile check below corrects any overlap this step causes.
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            this.Location += this.CollisionStepMovement;
        }

        /// <summary>
        /// Builds the world-space box and, if the object moved, rescans the tiles it overlaps until
        /// no correction is made. It then runs object collisions for each configured type.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D box = new BoundingBox2D(ref this.CollisionBox, ref this.Location);
            if (this.ParentCollection.CollideWithTileMap && (this.Layer.TileMap != null) && (this.Location != this.OldLocation))
            {
                cTileMap tileMap = this.Layer.TileMap;
                cTileSet tileSet = tileMap.TileSet;
                int tileWidth = tileSet.TileWidth;
                int tileHeight = tileSet.TileHeight;
                bool settled = false;
                while (!settled)
                {
                    // Tile coordinates by integer division: box x 30.5..66.5 with 16-pixel tiles
                    // gives columns 1..4.
                    int left = ((int)box.X1) / tileWidth;
                    int top = ((int)box.Y1) / tileHeight;
                    int right = ((int)box.X2) / tileWidth;
                    int bottom = ((int)box.Y2) / tileHeight;
                    // Clamping keeps the indexes inside the map array.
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
                    // Room for one column plus one row; the shared Core.TilesToCheck buffer only
                    // grows.
                    int needed = (bottom - top + 1) + (right - left + 1);
                    if (Core.TilesToCheck.Length < needed)
                    {
                        Core.TilesToCheck = new Point[needed];
                    }
                    int count = 0;
                    // Only the leading column, on the side the step moves toward, is checked
                    // horizontally.
                    if (this.CollisionStepMovement.X > 0f)
                    {
                        for (int row = top; row <= bottom; row++)
                        {
                            Core.TilesToCheck[count++] = new Point(right, row);
                        }
                    }
                    else if (this.CollisionStepMovement.X < 0f)
                    {
                        for (int row = top; row <= bottom; row++)
                        {
                            Core.TilesToCheck[count++] = new Point(left, row);
                        }
                    }
                    // Skips the corner tile already added by the column loop; moving right, the
                    // row stops at right - 1.
                    int firstColumn = (this.CollisionStepMovement.X >= 0f) ? left : (left + 1);
                    int lastColumn = (this.CollisionStepMovement.X <= 0f) ? right : (right - 1);
                    if (this.CollisionStepMovement.Y > 0f)
                    {
                        for (int column = firstColumn; column <= lastColumn; column++)
                        {
                            Core.TilesToCheck[count++] = new Point(column, bottom);
                        }
                    }
                    else if (this.CollisionStepMovement.Y < 0f)
                    {
                        for (int column = firstColumn; column <= lastColumn; column++)
                        {
                            Core.TilesToCheck[count++] = new Point(column, top);
                        }
                    }
                    // Assumes settled; any correction clears it, ends this scan and rebuilds the
                    // box for another pass.
                    settled = true;
                    for (int index = 0; (index < count) && settled; index++)
                    {
                        int tileX = Core.TilesToCheck[index].X;
                        int tileY = Core.TilesToCheck[index].Y;
                        if (tileMap.Map[tileX, tileY].TileID == cTileMap.BLANK_TILE)
                        {
                            continue;
                        }
                        eTileSolidity solidity = tileSet.TileList[(int)tileMap.Map[tileX, tileY].TileID].Solidity;
                        if (solidity == eTileSolidity.Solid)
                        {
                            // Distance to back out of this tile on each axis. Moving right with
                            // box X2 at 66.5 against tile 4 (x 64) gives -2.5.
                            float pushX = (this.CollisionStepMovement.X > 0f) ? -(box.X2 - (tileX * tileWidth)) : (((tileX + 1) * tileWidth) - box.X1);
                            float pushY = (this.CollisionStepMovement.Y > 0f) ? -(box.Y2 - (tileY * tileHeight)) : (((tileY + 1) * tileHeight) - box.Y1);
                            // The share of a step since each face was crossed; the smaller share
                            // decides the axis. A zero step gets MaxValue so that axis is never
                            // chosen.
                            float timeX = (this.CollisionStepMovement.X == 0f) ? float.MaxValue : Math.Abs(pushX / this.CollisionStepMovement.X);
                            float timeY = (this.CollisionStepMovement.Y == 0f) ? float.MaxValue : Math.Abs(pushY / this.CollisionStepMovement.Y);
                            // If the tile above (when falling) or below (when rising) is solid,
                            // this tile's face is buried inside a wall, so the vertical push is
                            // ruled out.
                            if (this.CollisionStepMovement.X != 0f)
                            {
                                if (this.CollisionStepMovement.Y > 0f)
                                {
                                    if ((tileY - 1 >= 0) && IsSolidTile(tileMap, tileSet, tileX, tileY - 1))
                                    {
                                        timeY = float.MaxValue;
                                    }
                                }
                                else if ((this.CollisionStepMovement.Y < 0f) && (tileY + 1 < tileMap.Height) && IsSolidTile(tileMap, tileSet, tileX, tileY + 1))
                                {
                                    timeY = float.MaxValue;
                                }
                            }
                            // In the same way, a solid neighbour on the side the body comes from
                            // rules out the horizontal push, which avoids snagging on seams
                            // between tiles.
                            if (this.CollisionStepMovement.Y != 0f)
                            {
                                if (this.CollisionStepMovement.X > 0f)
                                {
                                    if ((tileX - 1 >= 0) && IsSolidTile(tileMap, tileSet, tileX - 1, tileY))
                                    {
                                        timeX = float.MaxValue;
                                    }
                                }
                                else if ((this.CollisionStepMovement.X < 0f) && (tileX + 1 < tileMap.Width) && IsSolidTile(tileMap, tileSet, tileX + 1, tileY))
                                {
                                    timeX = float.MaxValue;
                                }
                            }
                            // Pushes out along the chosen axis plus CollisionResponseBias, so the
                            // box ends just clear of the tile.
                            if (timeX < timeY)
                            {
                                this.Location.X += pushX + ((this.CollisionStepMovement.X > 0f) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }
                            else
                            {
                                this.Location.Y += pushY + ((this.CollisionStepMovement.Y > 0f) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }
                            settled = false;
                            break;
                        }
                        // One-way tiles only catch downward movement on the bottom row, and only
                        // when the box's bottom before this step was at or above the tile's top.
                        if ((solidity == eTileSolidity.OneWayTop) && (this.CollisionStepMovement.Y > 0f) && (tileY == bottom) && !((box.Y2 - this.CollisionStepMovement.Y) > (tileY * tileHeight)))
                        {
                            // Back-projects X to the moment the feet crossed the tile top. A step
                            // of (2, 4) that sank 1 pixel gives landingX = X - 0.5.
                            float landingX = this.Location.X - ((this.CollisionStepMovement.X / this.CollisionStepMovement.Y) * (box.Y2 - (tileY * tileHeight)));
                            // Lands only if the box overlapped the tile horizontally at that
                            // moment.
                            if (((landingX + this.CollisionBox.X1) < ((tileX + 1) * tileWidth)) && ((landingX + this.CollisionBox.X2) > (tileX * tileWidth)))
                            {
                                this.Location.Y = (tileY * tileHeight) - this.CollisionBox.Y2 - Core.CollisionResponseBias;
                                settled = false;
                            }
                        }
                    }
                    // Recomputes the world box after any push so the next pass uses the new
                    // position.
                    box.Set(ref this.CollisionBox, ref this.Location);
                }
            }
            if (this.ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type objectType in this.ParentCollection.CollideWithObjectTypes)
                {
                    // Passes this struct by ref so the other collection can call Internal_Collide
                    // on it and change its fields in place.
                    Core.GameObjects.GameObjectCollections[objectType].CollisionCheckOnLayer<oSideWinder>(ref this, ObjectIndex, LayerIndex);
                }
            }
        }

        /// <summary>
        /// True only for fully solid tiles; one-way tiles and blanks return false.
        /// </summary>
        private static bool IsSolidTile(cTileMap tileMap, cTileSet tileSet, int tileX, int tileY)
        {
            if (tileMap.Map[tileX, tileY].TileID == cTileMap.BLANK_TILE)
            {
                return false;
            }
            return tileSet.TileList[(int)tileMap.Map[tileX, tileY].TileID].Solidity == eTileSolidity.Solid;
        }

        public void Internal_Update()
        {
            this.Update();
        }

        public void Internal_LateUpdate()
        {
        }

        /// <summary>
        /// Saves the start position and runs Update. On a teleport frame the movement is dropped,
        /// then the displacement is split into steps.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            this.OldLocation = this.Location;
            this.Update();
            if (this.Teleport)
            {
                this.Teleport = false;
                this.OldLocation = this.Location;
            }
            // A displacement of (6, 0) with three collision steps gives steps of (2, 0).
            this.CollisionStepMovement = (this.Location != this.OldLocation) ? ((this.Location - this.OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Draw reads this location.
            Display.LocalLocation = this.Location;
            this.Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U: struct,IGameObject<U>
        {
            this.Collide<U>(ref GameObject, ObjectIndex);
        }
    }
}
