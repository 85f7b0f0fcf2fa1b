/*
 * An armored goblin enemy built on the Quail2D game-object framework. Initialize places it facing
 * the player and spawns a companion oEnemyImpact object; every frame the goblin writes that
 * object's hurtful flag and target, and changes its own power as well. Update picks one state in
 * priority order: knocked back, dying fade, spawn leap, or the normal walk, pause and jump toward
 * the player. It then caps the fall speed, moves Location by speed times elapsed time and
 * refreshes the sprite. Collide takes knockback and damage from sword boxes and other impacts, and
 * calls GetHit on the player, cat or bee. Internal_UpdateWithCollisions splits the frame's
 * movement into steps, which Internal_CheckForCollisions resolves against the tile map before
 * running object collision checks.
 */
using Microsoft.Xna.Framework;
using Quail2D;
using System;

namespace TinyBarbarianDX
{
    public struct oGobArmor : IGameObject<oGobArmor>
    {
        #region Private Data

        /// <summary>
        /// Owns the goblin's frames, animation sequences, tint and flip; its bounds are copied into
        /// BoundingBox after each update.
        /// </summary>
        Quail2D.cSprite sprite;

        /// <summary>
        /// scale multiplies every tuned distance and speed. hitNum and impactNum hold the last
        /// attackNum taken from a sword box or an impact, so one attack cannot land twice. myImpact
        /// is this goblin's index in enemyImpactCollection.
        /// </summary>
        int
            scale,
            hp,
            hitNum,
            impactNum,
            myImpact;

        /// <summary>
        /// playerDead is latched from the player and nothing here clears it. handled is cleared at
        /// the start of each Update, and Collide returns at once while it is set. hit means
        /// knockback is in progress. dead blocks further hits.
        /// </summary>
        bool
            playerDead,
            handled,
            hit,
            dead,
            jump,
            jumpPause;

        /// <summary>
        /// time is the frame's elapsed time. alpha starts at 3, and Color's float constructor
        /// clamps it to 1, so the death fade only shows once alpha falls below 1.
        /// </summary>
        float
            time,
            alpha,
            walkSpeed,
            jumpSpeed,
            jumpPower,
            pauseTime,
            turnTime,
            maxFall,
            resistX,
            resistY,
            gravity,
            hspeed;

        /// <summary>
        /// Knockback vector handed to GetHit on whatever the goblin touches and copied to the
        /// impact object. power.X is raised while the goblin is flung fast to the right.
        /// </summary>
        Vector2 power;

        cGameObjectCollection<oGobArmor> ParentCollection;

        /// <summary>
        /// Starts at -1 in Internal_Initialize and is read and written only through the Internal_
        /// accessors.
        /// </summary>
        int PrevObjectIndex;
        /// <summary>
        /// Position at the start of the frame. Internal_PrepareForCollision rewinds to it, and tile
        /// sweeping runs only when Location differs from it.
        /// </summary>
        Vector2 OldLocation;
        #endregion

        #region Public Data

        public Vector2 Location;
        /// <summary>
        /// Taken from the sprite each frame and used for the off-screen tests, not for tile
        /// collisions.
        /// </summary>
        public BoundingBox2D BoundingBox;
        /// <summary>
        /// Offsets from Location. The floor probes read Location.Y + Y2 + 1, so Y2 is the goblin's
        /// bottom edge.
        /// </summary>
        public BoundingBox2D CollisionBox;
        /// <summary>
        /// One slice of this frame's movement. Its sign chooses which tile edges are checked.
        /// </summary>
        public Vector2 CollisionStepMovement;

        /// <summary>
        /// spawnGob selects the leap-in branch and suppresses the off-screen destroy. Destroy also
        /// destroys the impact object on the same frame.
        /// </summary>
        public bool
            Destroy,
            Teleport,
            spawnGob;

        public cLayer Layer;

        /// <summary>
        /// Either 1 or -1. It multiplies the walking and jumping speeds, and 1 flips the sprite
        /// horizontally.
        /// </summary>
        public int facing;

        /// <summary>
        /// Positive is downward: gravity adds to it and maxFall caps only this direction.
        /// </summary>
        public float
            vspeed;

        #endregion

        #region Game Object Methods

        /// <summary>
        /// Runs from Internal_Initialize after Layer is set, so the creator must set Location
        /// first. Facing and the impact's position both read it. With scale 3 the tuned values are
        /// gravity 1500, maxFall 1200, walkSpeed 84, jumpPower 450 and jumpSpeed 120.
        /// </summary>
        void Initialize()
        {
            sprite = new cSprite();
            sprite.Init(Game1.instance.gobArmor, 0f, 0f, 0);
            alpha = 3f;

            scale = 3;
            hitNum = -1;
            impactNum = -1;

            hp = 5;

            power.Y = -60 * scale;
            power.X = 40 * scale;
            resistX = -10 * scale;
            resistY = -30 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;
            walkSpeed = 28 * scale;
            jumpPower = 150 * scale;
            jumpSpeed = 40 * scale;

            // Faces the player, read as entry 0 of tinyBCollection, which must exist. The goblin
            // faces -1 when the player is to its left.
            facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1;

            CollisionBox = new BoundingBox2D(-6 * scale, -15 * scale, 7 * scale, 0);

            // en is a local copy. The fields set after AddGameObject go through the collection by
            // the returned index, so they reach the stored object.
            oEnemyImpact en = new oEnemyImpact();
            en.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject(ref en, Layer); //oEnemyImpact Layer

            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }

        /// <summary>
        /// The branch chain makes knockback take priority over death. A killing blow finishes its
        /// knockback before the fade starts, because hp is only checked once hit clears.
        /// </summary>
        void Update()
        {
            #region Update Stuff

            time = Core.TimeElapsed;
            handled = false;

            // Once the player is dead the goblin stops chasing and stands still on the ground.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }

            // The margin is 50. The leap-in starts off screen, so the destroy is skipped while
            // spawnGob stays true.
            if (Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50) && !spawnGob)
            {
                Destroy = true;
            }

            #endregion

            #region Hit By Attack
            if (hit)
            {
                // Landing counts only while moving down or resting on a solid floor row. A fall
                // faster than 390 (130 × 3) bounces at half speed, so 600 becomes -300. A slower
                // fall stops and ends the knockback.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0f) && vspeed >= 0f)
                {
                    if (vspeed > 130 * scale)
                    {
                        vspeed = -vspeed * 0.5f;
                    }
                    else
                    {
                        vspeed = 0f;
                        hit = false;
                    }
                    
                    // Horizontal speed above 120 is halved on each landing. Anything slower is
                    // zeroed, which also ends the knockback, so a slow slide or a soft landing can
                    // end it on its own.
                    if (hspeed > 40 * scale || hspeed < -40 * scale)
                    {
                        hspeed *= 0.5f;
                    }
                    else
                    {
                        hspeed = 0f;
                        hit = false;
                    }
                }
                else
                {
                    vspeed += gravity * time;
                }
                
                // Only rightward speed above 120 raises power.X. Any other speed keeps the base
                // push of 120.
                if (hspeed > 40 * scale)
                {
                    power.X = hspeed;
                }
                else
                {
                    power.X = 40 * scale;
                }

                // A solid ceiling row while rising reverses vspeed, so the goblin bounces down.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1f, Location.X + CollisionBox.X1,
                    Location.X + CollisionBox.X2, vspeed > 0f) && vspeed < 0f)
                {
                    vspeed = -vspeed;
                }

                // When flung into a wall the goblin rebounds at half speed and gains an upward
                // kick of the same size. An hspeed of 300 becomes -150 and vspeed drops by 150.
                // Below 40, which is not scaled, it just stops.
                if ((Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1f, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0f) ||
                    (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1f, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0f))
                {
                    if (Math.Abs(hspeed) >= 40f)
                    {
                        hspeed = -hspeed * 0.5f;
                        vspeed -= Math.Abs(hspeed);
                    }
                    else
                    {
                        hspeed = 0f;
                    }
                }

                // The impact object is harmless by default. It is armed only while the goblin
                // flies faster than 300 horizontally, so a fast-flung goblin can hurt others.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;

                if (Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                    
                    // Spinning animation 5 plays only while horizontal speed dominates. Facing is
                    // set opposite to the direction of travel, so an hspeed below 0 gives facing
                    // 1.
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(5);

                        if (hspeed < 0f)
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
                    sprite.RunAnimation(4);
                }

                // Recovery resets the pause, turns back toward the player and disarms the impact,
                // so walking resumes cleanly next frame.
                if (!hit)
                {
                    vspeed = 0f;
                    pauseTime = 0f;
                    facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }

            #endregion

            #region Dead Flash

            else if (hp <= 0)
            {
                // Setting dead here makes Collide ignore any more sword and impact hits.
                dead = true;
                // Without this guard a new random death sequence would be picked every frame.
                // Truncating a float from 6.4 up to 8 gives sequence 6 or 7.
                if (sprite.AnimationSequence != 6 && sprite.AnimationSequence != 7)
                {
                    sprite.RunAnimation((int)Core.RandomFloat(6.4f, 8f));
                }
                hspeed = 0f;
                vspeed = 0f;

                // From 3, alpha reaches 0 after 30 units of elapsed time. The first 20 look opaque
                // because of the clamp.
                alpha -= 0.1f * time;

                if (alpha <= 0f)
                {
                    Destroy = true;
                }
            }

            #endregion

            #region Intro Animation

            else if (spawnGob)
            {
                // The jump flag makes the leap happen once: 585 upward and 240 × facing sideways.
                // This branch adds no gravity, so the goblin travels in a straight line until it
                // is on screen.
                if (!jump)
                {
                    vspeed -= 585f;
                    hspeed = (120 * facing) * 2;

                    jump = true;
                }

                // Once the goblin is on screen the normal branch takes over from the next frame,
                // and gravity begins to act.
                if (!Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
                {
                    spawnGob = false;
                }

            }
            #endregion

            #region Idle
            else
            {
                // Resets any larger knockback push left over from being flung.
                power.X = 40 * scale;
                
                // turnTime is a cooldown that stops the goblin flipping back and forth every frame
                // when it turns toward the player.
                if (turnTime > 0f)
                {
                    turnTime -= time;
                }

                // jumpPause is recomputed every frame from the timer that the wall check sets.
                if (pauseTime > 0f)
                {
                    pauseTime -= time;
                    jumpPause = true;
                }
                else
                {
                    jumpPause = false;
                }

                #region Movement
                // While standing, the goblin walks at 84 × facing and clears jump. While airborne
                // it accumulates gravity and keeps whatever horizontal speed it had.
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

                // The goblin stands still during the pause. If the decrement above took the timer
                // to 0 or below, it jumps on that same frame: up 450 and forward 120 × facing.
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
                #endregion

                // Probes a column 6 (2 × scale) ahead of the leading edge. The probe stops 3 above
                // the bottom so the floor does not count as a wall.
                if (Layer.IsTileColumnSolid(Location.X + (((facing == 1) ? CollisionBox.X2 : CollisionBox.X1) + (2 * scale) * facing), Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3f))
                {
                    // The goblin turns around if the tile 48 ahead and 48 up is solid, or if the
                    // player is behind it. Otherwise, when standing and not already pausing, it
                    // starts a random 0.2 to 0.45 pause that ends in a jump over the wall.
                    if (Layer.IsTileSolid((int)Location.X + (facing * (16 * scale)), (int)Location.Y - 16 * scale, false) ||
                        (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X && facing == 1) || 
                        (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X && facing == -1 && !playerDead))
                    {
                        facing *= -1;
                    }
                    else if (!jump && !jumpPause)
                    {
                        pauseTime = Core.RandomFloat(0.2f, 0.45f);
                    }
                }

                // Near a drop (no solid tile 6 ahead, just below the feet), once the cooldown has
                // expired and the player is more than 12 away horizontally, a goblin facing away
                // from a live player turns toward them. A goblin already facing the player walks
                // off the edge.
                if (!Layer.IsTileSolid((int)Location.X + (facing * (2 * scale)), (int)Location.Y + 1, true) && turnTime <= 0f && 
                    Math.Abs(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X - Location.X) > (4 * scale))
                {
                    if ((Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X && facing == 1) ||
                        (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X && facing == -1))
                    {
                        if (!playerDead)
                        {
                            facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1;
                            turnTime = 0.25f;
                        }
                    }
                }
                
                // Same ceiling bounce as in the knockback branch.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0f) && vspeed < 0f)
                {
                    vspeed = -vspeed;
                }
                
                // Comes after the walking code, so it overrides the hspeed set on landing.
                if (playerDead && !jump)
                {
                    hspeed = 0f;
                }
                
                // Sequences used here: 0 idle, 1 walk, 2 rising, 3 falling.
                if (hspeed == 0f && !jump)
                {
                    sprite.RunAnimation(0);
                }
                else if (!jump && !hit)
                {
                    sprite.RunAnimation(1);
                }
                else if (jump && !hit)
                {
                    if (vspeed <= 0f)
                    {
                        sprite.RunAnimation(2);
                    }
                    else
                    {
                        sprite.RunAnimation(3);
                    }
                }
            }

            #endregion

            // Facing 1 is drawn flipped, so the unflipped art is used for facing -1.
            if (facing == 1)
            {
                sprite.HorzFlip = true;
            }
            else
            {
                sprite.HorzFlip = false;
            }

            // Caps only downward speed, at 1200. Upward speed from bounces or jumps is not
            // limited.
            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            // Movement happens here. Tile collisions are resolved afterward by
            // Internal_CheckForCollisions, using the difference from OldLocation.
            Location.X += hspeed * time;
            Location.Y += vspeed * time;
            
            // Ties the impact object's lifetime to the goblin's.
            if (Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }
            
            // Keeps the impact object following the goblin each frame.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            #region Sprite

            sprite.TintColor = new Color(1f, 1f, 1f, alpha);

            sprite.Update();
            
            // Stores the sprite's new bounds for the next frame's off-screen tests.
            sprite.SetBoundingBox(ref BoundingBox);
            #endregion
        }

        void Draw()
        {
            sprite.Draw();
        }

        /// <summary>
        /// Runs once for each object this goblin is checked against. GetType on the generic value
        /// picks the branch, and the fields are read from the matching collection by ObjectIndex
        /// rather than from GameObject.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            #region handled
            if (handled)
            {
                return;
            }
            #endregion

            #region Hit By Sword
            // A sword hit needs an armed box, a swing whose attackNum differs from the last one
            // taken, and a live goblin. Direction comes from the player's position, not the
            // sword's. For example, with power (200, -100) and the goblin right of the player:
            // hspeed = 200 - 30 = 170 and vspeed = -100 - 90 = -190.
            if (GameObject.GetType() == typeof(oSwordBox))
            {
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead)
                {  

                    hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1) + resistX * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                    vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;

                    // Stores the swing's number so later frames of the same swing are ignored.
                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                    oHitStar hs = new oHitStar();
                    hs.Location = starLoc;
                    Core.GameObjects.AddGameObject(ref hs, Layer); //oHitStar Layer

                    hit = true;
                    // Any damage can drive hp to 0 or below. The death fade starts only after this
                    // knockback ends.
                    hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;

                    // Tells the sword box that it connected.
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                    
                    Game1.SFX.Play(Game1.SFX.enemyHit);
                }
            }
            #endregion

            #region Hit By Player
            // Touching the goblin hurts the player only while the goblin is alive and not being
            // knocked back, and only while the player is not invincible, already hit or dead.
            if (GameObject.GetType() == typeof(oTinyB))
            {
                if (!hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && 
                    !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }
            #endregion

            #region Hit By Cat
            // Cats and bees are hurt only while their ride flag is set.
            if (GameObject.GetType() == typeof(oCat))
            {
                if (!hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }
            #endregion

            #region Hit By Bee
            if (GameObject.GetType() == typeof(oBee))
            {
                if (!hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }
            #endregion

            #region Hit By Enemy Impact
            // Impacts from other flung goblins knock this one back. The goblin ignores its own
            // impact by id, and it cannot be hit while its own impact is armed. Direction is away
            // from the impact's position, and each hit costs exactly 1 hp.
            if (GameObject.GetType() == typeof(oEnemyImpact))
            {
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead)
                {
                    hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1) + resistX * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1);
                    vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;


                    impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                    oHitStar hs = new oHitStar();
                    hs.Location = starLoc;
                    Core.GameObjects.AddGameObject(ref hs, Layer); //oHitStar Layer
                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    hp--;


                    hit = true;
                }
            }
            #endregion
        }

        #endregion

        #region Internal Methods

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
        /// Layer must be set before Initialize, because Initialize adds the impact object to it.
        /// Teleport makes the first update skip sweeping from the default position. OldLocation is
        /// copied after Initialize for the same reason.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oGobArmor> ParentCollection, cLayer Layer)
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
        /// Rewinds to the frame-start position. Internal_DoCollisionStepMovement then adds the
        /// movement back one CollisionStepMovement slice at a time.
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
        /// Pushes the box out of solid tiles along the step's leading edges, then runs object
        /// collision checks against each configured type.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D WorldBB = new BoundingBox2D(ref CollisionBox, ref Location);

            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null)
            {
                // A goblin that has not moved this frame is not tile-checked.
                if (Location != OldLocation)
                {
                    cTileMap TileMap = Layer.TileMap;
                    cTileSet TileSet = TileMap.TileSet;
                    int TileWidth = TileSet.TileWidth;
                    int TileHeight = TileSet.TileHeight;

                    bool Resolved = false;
                    while (!Resolved)
                    {
                        // Integer division turns world coordinates into tile indices. The range is
                        // clamped to the map so out-of-bounds boxes index safely.
                        int minX = (int)WorldBB.X1 / TileWidth;
                        int minY = (int)WorldBB.Y1 / TileHeight;
                        int maxX = (int)WorldBB.X2 / TileWidth;
                        int maxY = (int)WorldBB.Y2 / TileHeight;

                        if (minX < 0) minX = 0;
                        if (minY < 0) minY = 0;

                        if (maxX >= TileMap.Width) maxX = TileMap.Width - 1;
                        if (maxY >= TileMap.Height) maxY = TileMap.Height - 1;

                        // One column plus one row is the most the leading-edge scan can add.
                        // Core.TilesToCheck is a shared buffer that only grows.
                        int count = (((maxY - minY) + 1) + ((maxX - minX) + 1));

                        if (Core.TilesToCheck.Length < count)
                        {
                            Core.TilesToCheck = new Point[count];
                        }

                        count = 0;

                        // Only the column on the side the step moves toward is checked.
                        if (CollisionStepMovement.X > 0)
                        {
                            for (int y = minY; y <= maxY; y++)
                                Core.TilesToCheck[count++] = new Point(maxX, y);
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int y = minY; y <= maxY; y++)
                                Core.TilesToCheck[count++] = new Point(minX, y);
                        }

                        // When moving sideways the row skips the corner tile, which the column
                        // already covers. Moving right ends at maxX - 1, moving left starts at
                        // minX + 1, and with no X movement the whole row is checked.
                        if (CollisionStepMovement.Y > 0)
                        {
                            for (int x = (CollisionStepMovement.X >= 0 ? minX : minX + 1); x <= (CollisionStepMovement.X <= 0 ? maxX : maxX - 1); x++)
                                Core.TilesToCheck[count++] = new Point(x, maxY);
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int x = (CollisionStepMovement.X >= 0 ? minX : minX + 1); x <= (CollisionStepMovement.X <= 0 ? maxX : maxX - 1); x++)
                                Core.TilesToCheck[count++] = new Point(x, minY);
                        }

                        // Each push changes the box, so the scan repeats until a full pass finds
                        // no solid tile.
                        Resolved = true;
                        for (int i = 0; i < count && Resolved != false; i++)
                        {
                            int ix = Core.TilesToCheck[i].X;
                            int iy = Core.TilesToCheck[i].Y;

                            if (TileMap.Map[ix, iy].TileID != cTileMap.BLANK_TILE)
                            {
                                eTileSolidity Solidity = TileSet.TileList[TileMap.Map[ix, iy].TileID].Solidity;
                                if (Solidity == eTileSolidity.Solid)
                                {
                                    float x, y;

                                    // x and y are the signed distances needed to clear this tile
                                    // against the direction of travel.
                                    if (CollisionStepMovement.X > 0)
                                        x = -(WorldBB.X2 - (ix * TileWidth));
                                    else
                                        x = ((ix + 1) * TileWidth) - WorldBB.X1;

                                    if (CollisionStepMovement.Y > 0)
                                        y = -(WorldBB.Y2 - (iy * TileHeight));
                                    else
                                        y = ((iy + 1) * TileHeight) - WorldBB.Y1;

                                    // Each push is expressed as a fraction of the step, and the
                                    // axis needing the smaller fraction wins. A step of (4, 2)
                                    // with x = -1 and y = -1.5 gives multX 0.25 and multY 0.75, so
                                    // X is pushed.
                                    float multX = (CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(x / CollisionStepMovement.X));
                                    float multY = (CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(y / CollisionStepMovement.Y));

                                    // If the tile behind this one vertically is solid, this tile
                                    // is part of a wall face. Vertical push-out is then ruled out
                                    // so the box does not catch on seams between stacked tiles.
                                    if (CollisionStepMovement.X != 0)
                                    {
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            if (iy - 1 >= 0)
                                            {
                                                if (TileMap.Map[ix, iy - 1].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity sol = TileSet.TileList[TileMap.Map[ix, iy - 1].TileID].Solidity;
                                                    if (sol == eTileSolidity.Solid)
                                                        multY = float.MaxValue;
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.Y < 0)
                                        {
                                            if (iy + 1 < TileMap.Height)
                                            {
                                                if (TileMap.Map[ix, iy + 1].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity sol = TileSet.TileList[TileMap.Map[ix, iy + 1].TileID].Solidity;
                                                    if (sol == eTileSolidity.Solid)
                                                        multY = float.MaxValue;
                                                }
                                            }
                                        }
                                    }

                                    // Likewise, a solid horizontal neighbour marks a floor or
                                    // ceiling run, and horizontal push-out is ruled out.
                                    if (CollisionStepMovement.Y != 0)
                                    {
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            if (ix - 1 >= 0)
                                            {
                                                if (TileMap.Map[ix - 1, iy].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity sol = TileSet.TileList[TileMap.Map[ix - 1, iy].TileID].Solidity;
                                                    if (sol == eTileSolidity.Solid)
                                                        multX = float.MaxValue;
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.X < 0)
                                        {
                                            if (ix + 1 < TileMap.Width && TileMap.Map[ix + 1, iy].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity sol = TileSet.TileList[TileMap.Map[ix + 1, iy].TileID].Solidity;
                                                if (sol == eTileSolidity.Solid)
                                                    multX = float.MaxValue;
                                            }
                                        }
                                    }

                                    // The bias pushes slightly past the edge so the box does not
                                    // start the next check touching the tile.
                                    if (multX < multY)
                                        Location.X += x + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    else
                                        Location.Y += y + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                                    Resolved = false;
                                    break;
                                }
                                else if (Solidity == eTileSolidity.OneWayTop)
                                {
                                    // A one-way tile stops the goblin only when it is moving down,
                                    // the tile is in the bottom row, and the box's bottom was at
                                    // or above the tile top before this step.
                                    if (CollisionStepMovement.Y > 0 && iy == maxY &&
                                        WorldBB.Y2 - CollisionStepMovement.Y <= (iy * TileHeight))
                                    {
                                        // Rolls the X position back along the step to where the
                                        // bottom edge crossed the tile top. The goblin lands only
                                        // if it overlapped the tile at that point.
                                        float xx = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y * (WorldBB.Y2 - (iy * TileHeight)));
                                        if (xx + CollisionBox.X1 < (ix + 1) * TileWidth &&
                                            xx + CollisionBox.X2 > ix * TileWidth)
                                        {
                                            Location.Y = (iy * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                            Resolved = false;
                                        }
                                    }
                                }
                            }
                        }

                        // Rebuilds the world box from the adjusted Location for the next pass.
                        WorldBB.Set(ref CollisionBox, ref Location);
                    }
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type tp in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[tp].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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

        public void Internal_UpdateWithCollisions()
        {
            // Records the frame start before Update moves the goblin.
            OldLocation = Location;

            Update();

            // On a teleport the new position becomes the start, so no movement is swept.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }

            // Divides the frame's movement across the collision steps. Moving (12, -6) with 3
            // steps gives (4, -2) per step.
            CollisionStepMovement = (Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // The sprite draws relative to Display.LocalLocation, so it must be set before
            // drawing.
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
