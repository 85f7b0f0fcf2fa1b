/*
 * A sword-carrying enemy that runs one of five modes each frame: knockback after a hit, fading out
 * once hp is gone, a one-time spawn leap, idle watching, and alert chasing with hops over low
 * walls. It owns two companion objects, an enemy impact and an attack, created in Initialize and
 * moved onto it at the end of every Update. The impact is made hurtful while the footman is flung
 * fast, so it can strike other enemies; the attack is made hurtful during two walk frames, so it
 * can strike the player. Collide takes damage from sword boxes, other impacts and spikes, and
 * hurts the player and ridden cats or bees on contact. The interface methods run Update, derive a
 * per-step movement, and push the collision box out of solid and one-way tiles.
 */
using System;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Implements the Quail2D game-object interface as a struct, so its state lives in its parent
    /// collection's list and is changed through ref calls.
    /// </summary>
    public struct oSwordFootman : Quail2D.IGameObject<oSwordFootman>
    {
        #region Source
        /// <summary>
        /// Drawn sprite; its current animation drives both the look and when the sword hitbox is
        /// live.
        /// </summary>
        Quail2D.cSprite sprite;
        int scale;
        public int hp;
        /// <summary>
        /// Fade value passed to the tint colour; it starts at 3, so after death the sprite stays
        /// fully opaque while the value is above 1.
        /// </summary>
        float alpha;
        /// <summary>
        /// Knockback vector handed to the player, cat or bee in GetHit; X is raised to the current
        /// hspeed while the footman is flying after a hit.
        /// </summary>
        Microsoft.Xna.Framework.Vector2 power;
        public bool alert;
        float walkSpeed;
        float jumpSpeed;
        /// <summary>
        /// Either 1 (right) or -1 (left); multiplies walk and jump speeds and picks the sprite
        /// flip.
        /// </summary>
        public int facing;
        float jumpPower;
        /// <summary>
        /// Countdown before an alert hop; the hop fires on the frame it crosses zero.
        /// </summary>
        float pauseTime;
        /// <summary>
        /// Cooldown after turning toward the player, so the footman cannot flip back and forth
        /// every frame.
        /// </summary>
        float turnTime;
        float maxFall;
        bool jumpPause;
        /// <summary>
        /// Negative values added to incoming knockback; resistX is applied away from the attacker
        /// and so shortens the push, resistY adds extra upward speed.
        /// </summary>
        float resistX, resistY;
        bool jump;
        bool dead;
        float hspeed;
        float gravity;
        float attackX;
        /// <summary>
        /// Indices of this footman's own enemy impact and attack objects in their collections, kept
        /// from Initialize for the object's whole life.
        /// </summary>
        int myImpact, myAttack;
        /// <summary>
        /// Short guard after a sword hit during which further sword and spike hits are ignored.
        /// </summary>
        float hitTime;
        /// <summary>
        /// spawn marks a footman that gives no score; spawnGob starts it with an off-screen leap
        /// until it reaches the view.
        /// </summary>
        public bool spawn, spawnGob;
        public float vspeed;
        int points;
        bool playerDead;
        bool handled;
        float time;
        public bool hit;
        /// <summary>
        /// Attack numbers of the last sword hit and the last impact taken, so one swing or one
        /// impact damages only once; -1 means none yet.
        /// </summary>
        int hitNum, impactNum;
        Quail2D.cGameObjectCollection<oSwordFootman> ParentCollection;
        public Quail2D.cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Location before this frame's Update; the collision pass restores it and re-applies the
        /// motion in steps.
        /// </summary>
        Microsoft.Xna.Framework.Vector2 OldLocation;
        /// <summary>
        /// One slice of this frame's motion, added once per collision step.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Microsoft.Xna.Framework.Vector2 Location;
        public Quail2D.BoundingBox2D BoundingBox;
        public Quail2D.BoundingBox2D CollisionBox;

        void Initialize()
        {
            // Also called from Internal_Initialize after Layer is set, because the companion
            // objects below are added to that layer.
            sprite = new Quail2D.cSprite();
            sprite.Init(Game1.instance.footmanWide, 0f, 0f, 12);

            // With a fade rate of 0.1 per second, 3 gives about 20 seconds fully visible after
            // death plus about 10 seconds of fading before Destroy.
            alpha = 3f;
            scale = Game1.instance.scale;

            hitNum = -1;
            impactNum = -1;

            hp = 5;

            points = 75;
            // Spawned footmen are worth nothing, which also keeps the score branches in Collide
            // from running for them.
            if (spawn)
                points = 0;

            // All speeds, distances and boxes scale with the game scale; for example at scale 2
            // gravity is 1000 and the fall cap is 800 per second.
            power.Y = -60 * scale;
            power.X = 40 * scale;

            resistX = -10 * scale;
            resistY = -30 * scale;

            gravity = 500 * scale;
            maxFall = 400 * scale;

            walkSpeed = 60 * scale;
            jumpPower = 150 * scale;
            jumpSpeed = 60  * scale;

            // Feet-origin box: 10 units wide centred on Location.X, reaching 15 units up from the
            // feet, all times scale.
            CollisionBox = new Quail2D.BoundingBox2D(-5 * scale, -15 * scale, 5 * scale, 0);
            oEnemyImpact newImpact = new oEnemyImpact();
            newImpact.Location = new Microsoft.Xna.Framework.Vector2(Location.X, Location.Y);
            // The index returned here is used to reach the new impact in enemyImpactCollection; it
            // shares this footman's box and knockback and stores its own index as id, which
            // Collide compares to skip self-hits.
            myImpact = Quail2D.Core.GameObjects.AddGameObject(ref newImpact, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;

            oAttack newAttack = new oAttack();
            newAttack.Location = new Microsoft.Xna.Framework.Vector2(Location.X, Location.Y);
            myAttack = Quail2D.Core.GameObjects.AddGameObject(ref newAttack, Layer);
            // The sword's push is fixed here; its hitbox and hurtful flag are set each frame in
            // Update.
            Game1.instance.attackCollection.GameObjectsList[myAttack].power = new Microsoft.Xna.Framework.Vector2(60 * scale, -60 * scale);
            Game1.instance.attackCollection.GameObjectsList[myAttack].id = myAttack;
        }

        void Update()
        {
            // Every speed below is in units per second and is multiplied by this frame time.
            time = Quail2D.Core.TimeElapsed;
            handled = false;

            if (hitTime > 0f)
                hitTime -= time;

            // Cleared every frame and set again only during sword frames in the walking branch, so
            // the sword hurts only on those frames.
            Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = false;

            // Latches: once the player is seen dead the footman stops walking when grounded and no
            // longer turns toward the player.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
                playerDead = true;

            // While this alert footman is on screen (50 margin), the shared alert timer is held at
            // 2, which wakes idle footmen that are also on screen.
            if (alert && !hit && !dead && !Quail2D.Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
                Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].enemiesAlertTime = 2;

            // Leaving the map to the left, right or below destroys it; the map size in world units
            // is tiles times 16 times scale.
            if (Location.X < 0 || Location.X > Layer.TileMap.Width * 16 * scale || Location.Y > Layer.TileMap.Height * 16 * scale)
                Destroy = true;

            // Knockback mode: bounce off floor, ceiling and walls, losing half the speed each
            // bounce, until the footman settles on the ground.
            if (hit)
            {
                // Ground is directly under the feet and the footman is not rising.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0f) && vspeed >= 0f)
                {
                    // A hard landing bounces; for example at scale 1 landing at 200 becomes -100
                    // upward, while 130 or less stops vertical motion and ends the knockback.
                    if (vspeed > 130 * scale)
                        vspeed = -vspeed * 0.5f;
                    else
                    {
                        vspeed = 0f;
                        hit = false;
                    }

                    // The landing also halves horizontal speed above 40*scale, or stops it and
                    // ends the knockback below that.
                    if (hspeed > 40 * scale || hspeed < -40 * scale)
                        hspeed = hspeed * 0.5f;
                    else
                    {
                        hspeed = 0f;
                        hit = false;
                    }
                }
                else
                    vspeed += gravity * time;

                // While flying faster than 40*scale, that speed becomes the knockback handed to
                // anything this footman hits.
                if (hspeed > 40 * scale)
                    power.X = hspeed;
                else
                    power.X = 40 * scale;

                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0f) && vspeed < 0f)
                    vspeed = -vspeed;

                // A wall on the side it is moving toward.
                if ((Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1f, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0f)
                    || (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1f, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0f))
                {
                    // At 40 or more (unscaled) it rebounds at half speed and is kicked upward by
                    // that amount; for example hspeed 100 becomes -50 and vspeed drops by 50.
                    if (Math.Abs(hspeed) >= 40f)
                    {
                        hspeed = -hspeed * 0.5f;
                        vspeed = vspeed - Math.Abs(hspeed);
                    }
                    else
                        hspeed = 0f;
                }

                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                // Only a fast flight makes the footman's own impact dangerous to other enemies; it
                // then faces opposite its travel direction when moving more sideways than
                // vertically.
                if (Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(14);
                        if (hspeed < 0f)
                            facing = 1;
                        else
                            facing = -1;
                    }
                }
                else
                    sprite.RunAnimation(13);

                // Knockback ended on this frame's landing: stop, cancel any hop pause and face the
                // player again.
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
                dead = true;
                if (sprite.AnimationSequence != 16)
                    sprite.RunAnimation(16);
                hspeed = 0f;
                // Fades at 0.1 per second; the Color float constructor clamps alpha to 1, so
                // fading is visible only once this falls below 1.
                alpha -= .1f * time;
                if (alpha <= 0f)
                    Destroy = true;
            }
            else if (spawnGob)
            {
                // The leap is applied once, guarded by jump: 585 upward and 240 sideways in the
                // facing direction, not scaled.
                if (!jump)
                {
                    vspeed = vspeed - 585f;
                    hspeed = 120 * facing * 2;
                    jump = true;
                }

                if (!Quail2D.Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
                    spawnGob = false;
            }
            else if (!alert)
            {
                Microsoft.Xna.Framework.Vector2 tinyBLocation = Game1.instance.tinyBCollection.GameObjectsList[0].Location;

                sprite.RunAnimation(12);
                hspeed = 0f;

                // Sight range starts at 8 tiles and shrinks to the first solid tile ahead at foot
                // height; for example a wall at i = 3 gives 48*scale. Setting i to 100 ends the
                // loop.
                float range = 128 * scale;
                for (int i = 0; i < 8; i++)
                {
                    if (Layer.IsTileSolid((int)Location.X + (i * facing * 16 * scale), (int)Location.Y, false))
                    {
                        range = i * 16 * scale;
                        i = 100;
                    }
                }

                float distTinyb = Math.Abs(tinyBLocation.X - Location.X);
                // Vertical tolerance is half the horizontal distance, so sight is a cone: a player
                // 64 units away is seen within 32 units above or below.
                float distedge = distTinyb / 2;

                // Seen if in front within range and inside the cone, or if another footman's
                // shared alert timer is running while this one is on screen.
                if ( ( ( facing == 1 && tinyBLocation.X < Location.X + range && tinyBLocation.X > Location.X )
                    || ( facing == -1 && tinyBLocation.X > Location.X - range && tinyBLocation.X < Location.X ) )
                    && ( tinyBLocation.Y > Location.Y - distedge && tinyBLocation.Y < Location.Y + distedge )
                    || ( Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].enemiesAlertTime > 0f && !Quail2D.Helper.IsOffScreen( Layer, ref Location, ref BoundingBox, 50 ) ))
                {
                    alert = true;
                    facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1;
                }
            }
            else
            {
                power.X = 40 * scale;

                if (turnTime > 0f)
                    turnTime -= time;

                // jumpPause is decided before the decrement, so it stays true on the frame the
                // timer runs out and the hop below fires then.
                if (pauseTime > 0f)
                {
                    pauseTime -= time;
                    jumpPause = true;
                }
                else
                    jumpPause = false;

                // On ground the walk speed is reapplied every frame; in the air gravity adds to
                // vspeed and jump stays set.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed >= 0f) && vspeed >= 0f)
                {
                    vspeed = 0f;
                    hspeed = walkSpeed * facing;
                    jump = false;
                }
                else
                {
                    vspeed += gravity * time;
                    jump = true;
                }

                // Stand still while the pause runs, then launch with jumpPower upward and
                // jumpSpeed in the facing direction.
                if (jumpPause)
                {
                    hspeed = 0f;
                    if (pauseTime <= 0f)
                    {
                        jump = true;
                        vspeed -= jumpPower;
                        hspeed = jumpSpeed * facing;
                        jumpPause = false;
                    }
                }

                // Probes a column 2*scale beyond the leading edge of the box, trimmed 3 units
                // above the feet so the floor does not count.
                if (Layer.IsTileColumnSolid(Location.X + (facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + (2 * scale * facing), Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3f))
                {
                    // Turn round if the wall is at least two tiles high, which is tested one tile
                    // ahead and one tile up, or if the player is behind; otherwise, when grounded
                    // and not already pausing, start a random 0.2 to 0.45 second pause before
                    // hopping.
                    if ( Layer.IsTileSolid((int)Location.X + (facing * 16 * scale), (int)Location.Y - 16 * scale, false ) || (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X && facing == 1)
                        || (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X && facing == -1))
                        facing = -facing;
                    else if (!jump && !jumpPause)
                        pauseTime = Quail2D.Core.RandomFloat(0.2f, 0.45f);
                }

                // With no floor just ahead, the cooldown over and the player more than 4*scale
                // away sideways, a player behind makes it turn toward them for 0.25 seconds;
                // otherwise it walks on.
                if (!Layer.IsTileSolid((int)Location.X + (facing * 2 * scale), (int)Location.Y + 1, true)
                    && turnTime <= 0f && Math.Abs(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X - Location.X) > 4 * scale)
                {
                    if ((Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X && facing == 1)
                        || (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X && facing == -1))
                    {
                        if (!playerDead)
                        {
                            facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1;
                            turnTime = 0.25f;
                        }
                    }
                }

                // Bumping a ceiling while rising turns the upward speed into downward speed.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0f) && vspeed < 0f)
                    vspeed = -vspeed;

                if (playerDead && !jump)
                    hspeed = 0f;

                // Standing, walking, rising and falling pick different animations; the walk
                // animation also drives the sword.
                if (hspeed == 0f && !jump)
                    sprite.RunAnimation(12);
                else if (!jump && !hit)
                {
                    sprite.RunAnimation(9);
                    // Only walk frames 1 and 2 make the sword hurtful, with its box placed on the
                    // facing side and a push of 60*scale.
                    if (sprite.AnimationFrame == 1 || sprite.AnimationFrame == 2)
                    {
                        Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = true;
                        Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox = new Quail2D.BoundingBox2D((facing == 1 ? 8 : 0) * scale, 1 * scale, (facing == 1 ? 0 : -8) * scale, 11 * scale);
                        attackX = 0f;
                        Game1.instance.attackCollection.GameObjectsList[myAttack].pushBack = 60 * scale;
                    }
                }
                else if (jump && !hit)
                {
                    if (vspeed <= 0f)
                        sprite.RunAnimation(10);
                    else
                        sprite.RunAnimation(11);
                }
            }

            // The sprite is flipped when facing right.
            if (facing == 1)
                sprite.HorzFlip = true;
            else
                sprite.HorzFlip = false;

            // Caps falling speed for every mode, before position is integrated.
            if (vspeed > maxFall)
                vspeed = maxFall;

            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            // The own impact is destroyed together with the footman.
            if (Destroy)
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;

            // Companions follow the footman: the impact targets its feet, the attack targets a
            // point 16*scale above, shifted by attackX toward the flip side.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            Game1.instance.attackCollection.GameObjectsList[myAttack].masterLoc = Location;
            Game1.instance.attackCollection.GameObjectsList[myAttack].target = new Microsoft.Xna.Framework.Vector2(Location.X + (sprite.HorzFlip ? attackX : -attackX), Location.Y - (16 * scale));

            sprite.TintColor = new Microsoft.Xna.Framework.Color(1f, 1f, 1f, alpha);
            sprite.Update();

            // The drawing box comes from the sprite after it updates, so it matches the current
            // frame.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        void Draw()
        {
            sprite.Draw();
        }

        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, Quail2D.IGameObject<U>
        {
            // handled is cleared at the start of each Update and is not set anywhere shown, so
            // this check does not return early.
            if (handled)
                return;

            // The type checks pick which collection to read, using ObjectIndex, for the object
            // being touched.
            if (typeof(U) == typeof(oSwordBox))
            {
                // A sword box counts only when hurtful, from a swing not already taken, while
                // alive and after the 0.1 second guard.
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead && hitTime <= 0f)
                {
                    // Pushed away from the player: direction is +1 when right of the player. For
                    // example at scale 1 with power (100, -120) it gets hspeed 90 and vspeed -150.
                    hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1) + resistX * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                    vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;

                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                    Microsoft.Xna.Framework.Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location,
                        Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                    oHitStar hitStar = new oHitStar();
                    hitStar.Location = starLoc;
                    Quail2D.Core.GameObjects.AddGameObject(ref hitStar, Layer);
                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    hit = true;
                    // hitSomething is set on the sword box so its owner can tell the swing landed.
                    hp = hp - Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                    hitTime = 0.1f;

                    // Score is awarded once, by the hit that takes hp to 0 or below; zeroing
                    // points blocks a second award.
                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;
                        pScoreItem scoreItem = new pScoreItem();
                        scoreItem.points = points;
                        scoreItem.Location = starLoc;
                        Quail2D.Core.GameObjects.AddGameObject(ref scoreItem, Layer);
                        points = 0;
                    }
                }
            }

            if (typeof(U) == typeof(oTinyB))
            {
                // Contact hurts the player only while this footman is alive and not in knockback,
                // and while the player is not invincible, already hit or dead.
                if (!hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            if (typeof(U) == typeof(oCat))
            {
                // Cats and bees are hurt only while ridden.
                if (!hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            if (typeof(U) == typeof(oBee))
            {
                if (!hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            if (typeof(U) == typeof(oEnemyImpact))
            {
                // Another enemy's impact counts when hurtful, from an attack not already taken,
                // not this footman's own impact, and while this footman is not flying dangerously
                // itself.
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum
                    && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead)
                {
                    hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1) + resistX * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1);
                    vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;

                    impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
                    Microsoft.Xna.Framework.Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location,
                        Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                    oHitStar hitStar = new oHitStar();
                    hitStar.Location = starLoc;
                    Quail2D.Core.GameObjects.AddGameObject(ref hitStar, Layer);
                    // An impact with sDamage 0 still takes 1 hp.
                    hp = hp - (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage != 0 ? Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage : 1);
                    hit = true;
                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;
                        pScoreItem scoreItem = new pScoreItem();
                        scoreItem.points = points;
                        scoreItem.Location = starLoc;
                        Quail2D.Core.GameObjects.AddGameObject(ref scoreItem, Layer);
                        points = 0;
                    }
                }
            }

            if (typeof(U) == typeof(oSpike))
            {
                // A spike that is not a bush hurts only a footman already in knockback and
                // falling, once the guard has run out.
                if (!Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].spikeBush && hitTime <= 0f && hit && vspeed > 0f && !dead && hp > 0)
                {
                    // Bounces in the facing direction with double the spike's vertical power.
                    hspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.X * facing;
                    vspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.Y * 2f;

                    // Clearing hitNum lets the next sword swing count even if it carries the same
                    // attack number.
                    hitNum = -1;

                    Microsoft.Xna.Framework.Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].Location, Location,
                        Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                    oHitStar hitStar = new oHitStar();
                    hitStar.Location = starLoc;
                    Quail2D.Core.GameObjects.AddGameObject(ref hitStar, Layer);
                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    hit = true;
                    hp = hp - 1;

                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;
                        pScoreItem scoreItem = new pScoreItem();
                        scoreItem.points = points;
                        scoreItem.Location = starLoc;
                        Quail2D.Core.GameObjects.AddGameObject(ref scoreItem, Layer);
                        points = 0;
                    }
                }
            }
        }
        #endregion
        #region Quail2D.IGameObject Interface Implementation
        /// <summary>
        /// Index bookkeeping stored for the collection.
        /// </summary>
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
        /// ParentCollection and Layer must be set before Initialize, which adds companion objects
        /// to Layer; OldLocation is then taken from the initial Location.
        /// </summary>
        public void Internal_Initialize(Quail2D.cGameObjectCollection<oSwordFootman> ParentCollection, Quail2D.cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;

            PrevObjectIndex = -1;
            // Teleport true makes the first UpdateWithCollisions skip any sweep from where the
            // object was placed.
            Teleport = true;

            Initialize();

            OldLocation = Location;
        }
        public void Internal_Kill()
        {
        }
        public void Internal_PrepareForCollision()
        {
            // Restores the position before this frame's Update; adding CollisionStepMovement once
            // per collision step then adds up to the full frame motion.
            Location = OldLocation;
        }
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }
        /// <summary>
        /// Pushes the collision box out of tiles after one step, then tests the object types the
        /// collection lists.
        /// </summary>
        public void Internal_CheckForCollisions( int ObjectIndex, int LayerIndex )
        {
            #region Collide with Tile Map
            // Local world-space box that shadows the field; it is rebuilt after every correction.
            Quail2D.BoundingBox2D BoundingBox = new Quail2D.BoundingBox2D(ref CollisionBox, ref Location);
            // No tile test when the object has not moved since the start of the frame.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                Quail2D.cTileMap TileMap = Layer.TileMap;
                Quail2D.cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;

                bool Done = false;
                // Repeats until a pass makes no correction, since one push can move the box into
                // another tile.
                while (!Done)
                {
                    int LowTileX = (int)BoundingBox.X1 / TileWidth;
                    int LowTileY = (int)BoundingBox.Y1 / TileHeight;
                    int HighTileX = (int)BoundingBox.X2 / TileWidth;
                    int HighTileY = (int)BoundingBox.Y2 / TileHeight;

                    // Tile ranges are clamped to the map so indexing stays inside the tile grid.
                    if (LowTileX < 0)
                        LowTileX = 0;
                    if (LowTileY < 0)
                        LowTileY = 0;
                    if (HighTileX >= TileMap.Width)
                        HighTileX = TileMap.Width - 1;
                    if (HighTileY >= TileMap.Height)
                        HighTileY = TileMap.Height - 1;

                    // Space for one leading column plus one leading row; the shared array is grown
                    // when too small and reused otherwise.
                    int TilesToCheckCount = ( HighTileY - LowTileY + 1 ) + ( HighTileX - LowTileX + 1 );
                    if (Quail2D.Core.TilesToCheck.Length < TilesToCheckCount)
                        Quail2D.Core.TilesToCheck = new Microsoft.Xna.Framework.Point[TilesToCheckCount];

                    int TilesToCheckIndex = 0;

                    // Only the edges the step moves toward are checked: the right or left column
                    // for X motion.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int y = LowTileY; y <= HighTileY; y++)
                            Quail2D.Core.TilesToCheck[TilesToCheckIndex++] = new Microsoft.Xna.Framework.Point(HighTileX, y);
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int y = LowTileY; y <= HighTileY; y++)
                            Quail2D.Core.TilesToCheck[TilesToCheckIndex++] = new Microsoft.Xna.Framework.Point(LowTileX, y);
                    }

                    if (CollisionStepMovement.Y > 0)
                    {
                        // When also moving sideways, the row loop skips the corner tile already
                        // added by the column loop.
                        for (int x = (CollisionStepMovement.X >= 0 ? LowTileX : LowTileX + 1); x <= (CollisionStepMovement.X <= 0 ? HighTileX : HighTileX - 1); x++)
                            Quail2D.Core.TilesToCheck[TilesToCheckIndex++] = new Microsoft.Xna.Framework.Point(x, HighTileY);
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int x = (CollisionStepMovement.X >= 0 ? LowTileX : LowTileX + 1); x <= (CollisionStepMovement.X <= 0 ? HighTileX : HighTileX - 1); x++)
                            Quail2D.Core.TilesToCheck[TilesToCheckIndex++] = new Microsoft.Xna.Framework.Point(x, LowTileY);
                    }

                    Done = true;
                    for (int i = 0; i < TilesToCheckIndex && Done != false; i++)
                    {
                        int x = Quail2D.Core.TilesToCheck[i].X;
                        int y = Quail2D.Core.TilesToCheck[i].Y;

                        if (TileMap.Map[x, y].TileID != Quail2D.cTileMap.BLANK_TILE)
                        {
                            Quail2D.eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[x, y].TileID].Solidity;
                            if (TileSolidity == Quail2D.eTileSolidity.Solid)
                            {
                                // Distance to move back out of the tile on each axis, negative
                                // when moving in the positive direction; for example a box right
                                // edge at 37 against a tile starting at 32 gives -5.
                                float XCorrect;
                                if (CollisionStepMovement.X > 0)
                                    XCorrect = -(BoundingBox.X2 - x * TileWidth);
                                else
                                    XCorrect = ((x + 1) * TileWidth) - BoundingBox.X1;

                                float YCorrect;
                                if (CollisionStepMovement.Y > 0)
                                    YCorrect = -(BoundingBox.Y2 - y * TileHeight);
                                else
                                    YCorrect = ((y + 1) * TileHeight) - BoundingBox.Y1;

                                // Fraction of a step needed to back out along each axis; an axis
                                // with no motion never wins.
                                float XCollideTime;
                                if (CollisionStepMovement.X == 0)
                                    XCollideTime = float.MaxValue;
                                else
                                    XCollideTime = Math.Abs(XCorrect / CollisionStepMovement.X);

                                float YCollideTime;
                                if (CollisionStepMovement.Y == 0)
                                    YCollideTime = float.MaxValue;
                                else
                                    YCollideTime = Math.Abs(YCorrect / CollisionStepMovement.Y);

                                // If the tile next to this one on the Y side is also solid, its Y
                                // face is inside a wall, so Y is ruled out and the push goes along
                                // X; the next block does the same for X faces.
                                if (CollisionStepMovement.X != 0f)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if (y - 1 >= 0 && TileMap.Map[x, y - 1].TileID != Quail2D.cTileMap.BLANK_TILE)
                                        {
                                            Quail2D.eTileSolidity TileAboveSolidity = TileSet.TileList[TileMap.Map[x, y - 1].TileID].Solidity;
                                            if (TileAboveSolidity == Quail2D.eTileSolidity.Solid)
                                                YCollideTime = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (y + 1 >= 0 && y + 1 < TileMap.Height && TileMap.Map[x, y + 1].TileID != Quail2D.cTileMap.BLANK_TILE)
                                        {
                                            Quail2D.eTileSolidity TileBelowSolidity = TileSet.TileList[TileMap.Map[x, y + 1].TileID].Solidity;
                                            if (TileBelowSolidity == Quail2D.eTileSolidity.Solid)
                                                YCollideTime = float.MaxValue;
                                        }
                                    }
                                }
                                if (CollisionStepMovement.Y != 0f)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (x - 1 >= 0 && TileMap.Map[x - 1, y].TileID != Quail2D.cTileMap.BLANK_TILE)
                                        {
                                            Quail2D.eTileSolidity TileLeftSolidity = TileSet.TileList[TileMap.Map[x - 1, y].TileID].Solidity;
                                            if (TileLeftSolidity == Quail2D.eTileSolidity.Solid)
                                                XCollideTime = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (x + 1 >= 0 && x + 1 < TileMap.Width && TileMap.Map[x + 1, y].TileID != Quail2D.cTileMap.BLANK_TILE)
                                        {
                                            Quail2D.eTileSolidity TileRightSolidity = TileSet.TileList[TileMap.Map[x + 1, y].TileID].Solidity;
                                            if (TileRightSolidity == Quail2D.eTileSolidity.Solid)
                                                XCollideTime = float.MaxValue;
                                        }
                                    }
                                }
                                // Pushes out along the axis that was entered most recently, plus a
                                // small bias so the box ends clear of the tile edge.
                                if (XCollideTime < YCollideTime)
                                    Location.X += ( XCorrect + ( CollisionStepMovement.X > 0 ? -Quail2D.Core.CollisionResponseBias : Quail2D.Core.CollisionResponseBias ) );
                                else
                                    Location.Y += ( YCorrect + ( CollisionStepMovement.Y > 0 ? -Quail2D.Core.CollisionResponseBias : Quail2D.Core.CollisionResponseBias ) );

                                // Stops this pass after one correction and scans again with the
                                // new box.
                                Done = false;
                                break;
                            }
                            else if (TileSolidity == Quail2D.eTileSolidity.OneWayTop)
                            {
                                // A one-way top tile blocks only a downward step in the bottom row
                                // whose previous bottom edge was at or above the tile's top.
                                if (CollisionStepMovement.Y > 0 && y == HighTileY && BoundingBox.Y2 - CollisionStepMovement.Y <= y * TileHeight)
                                {
                                    // Traces back along the step to the X where the box crossed
                                    // the tile's top, so a sideways step only lands when the box
                                    // was over the tile at that moment.
                                    float SlopedX = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * ( BoundingBox.Y2 - ( y * TileHeight ) );
                                    if( SlopedX + CollisionBox.X1 < ( x + 1 ) * TileWidth && SlopedX + CollisionBox.X2 > x * TileWidth )
                                    {                                    
                                        // Sets the feet just above the tile top, less the bias.
                                        Location.Y = y * TileHeight - CollisionBox.Y2 - Quail2D.Core.CollisionResponseBias;
                                        Done = false;
                                    }
                                }
                            }
                        }
                    }
                    BoundingBox.Set(ref CollisionBox, ref Location);
                }
            }
            #endregion
            #region Collide with other objects
            // Each listed type's collection checks this object against its own on the same layer,
            // which ends in Internal_Collide.
            if( ParentCollection.CollideWithObjectTypes != null )
                foreach( Type ObjectType in ParentCollection.CollideWithObjectTypes )
                    Quail2D.Core.GameObjects.GameObjectCollections[ ObjectType ].CollisionCheckOnLayer( ref this, ObjectIndex, LayerIndex );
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
            // OldLocation is taken before Update moves the footman, so the difference below is
            // this frame's motion.
            OldLocation = Location;
            Update();

            // After a teleport the new position is accepted without a sweep, and the step below
            // becomes zero.
            if( Teleport )
            {
                Teleport = false;
                OldLocation = Location;
            }

            // Splits the frame's motion into NumberOfCollisionSteps equal slices; for example a
            // motion of (12, 0) over 4 steps gives (3, 0) per step.
            CollisionStepMovement = Location != OldLocation ? ( Location - OldLocation ) / Quail2D.Core.NumberOfCollisionSteps : Microsoft.Xna.Framework.Vector2.Zero;
        }
        public void Internal_Draw()
        {
            // Sets the display's local location to this object before drawing the sprite.
            Quail2D.Display.LocalLocation = Location;
            Draw();
        }
        public void Internal_Collide<U>( ref U GameObject, int ObjectIndex ) where U : struct, Quail2D.IGameObject<U>
        {
        	Collide<U>( ref GameObject, ObjectIndex );
        }
        #endregion
    }
}
