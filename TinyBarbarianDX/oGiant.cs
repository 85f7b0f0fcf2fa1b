/*
 * A value-type game object for a large enemy. It walks toward the player, pauses and then jumps at
 * low walls, lunges at the player on a timer, and is knocked flying and then fades out once its
 * hit points run out. Initialize spawns two companion objects, an oEnemyImpact and an oAttack, and
 * keeps their collection indices. Each Update sets the companions' hurtful flags and copies
 * Location to them so they follow the giant. The engine calls Internal_Initialize once. Each
 * frame, Internal_UpdateWithCollisions records the move, Internal_CheckForCollisions pushes the
 * box out of tiles and hands object contacts to Collide, and Internal_Draw renders it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oGiant : IGameObject<oGiant>
    {
        /// <summary>
        /// Holds the animation state, the horizontal flip, the tint and the bounding box that the
        /// off-screen test reads.
        /// </summary>
        private cSprite sprite;
        /// <summary>
        /// While true, Update runs a one-time entry leap, and the off-screen destroy is suppressed;
        /// it is cleared as soon as the giant is on screen.
        /// </summary>
        public bool spawnGiant;
        /// <summary>
        /// The frame's elapsed time, cached at the start of Update and used to scale every speed
        /// and timer that frame.
        /// </summary>
        private float time;
        
        /// <summary>
        /// Starts at 16; sword hits subtract sDamage and other enemies' impacts subtract 1.
        /// </summary>
        int hp;
        /// <summary>
        /// hitNum and impactNum store the attackNum of the last hit taken, so one swing or impact
        /// counts only once; -1 matches nothing at start.
        /// </summary>
        int hitNum;
        int impactNum;
        /// <summary>
        /// Knockback state, entered when a sword hit takes hp to 0 or below; while set, Update runs
        /// only the bounce physics.
        /// </summary>
        bool hit;
        /// <summary>
        /// Latched once the player at index 0 reports dead and never cleared here, so it stops
        /// attacks and walking for the rest of the giant's life.
        /// </summary>
        bool playerDead;
        
        /// <summary>
        /// Knockback vector handed to the player, cat or bee through GetHit on contact, and copied
        /// into the impact object at spawn.
        /// </summary>
        Vector2 power;

        float walkSpeed;
        float jumpSpeed;
        int facing;
        float jumpPower;
        float pauseTime;
        float attackTimer;
        float attackDelay;
        float turnTime;
        float maxFall;

        /// <summary>
        /// Mirrors whether pauseTime was still running at the start of this frame's countdown.
        /// </summary>
        bool jumpPause;
        float resistX;
        float resistY;
        /// <summary>
        /// Recoil value written back to the sword box on each hit; set to 0 once the giant is
        /// knocked back.
        /// </summary>
        float pushback;

        /// <summary>
        /// True while airborne, as judged by the ground probe in Update.
        /// </summary>
        bool jump;
        bool attack;
        /// <summary>
        /// Set once the giant has no hp left and is resting on the ground; it blocks further sword
        /// and impact damage.
        /// </summary>
        bool dead;
        float vspeed;
        float hspeed;
        float gravity;
        int myImpact;
        int myAttack;
        int attackX;
        /// <summary>
        /// Starts at 3 and drops by 0.1 per second after death. The XNA Color float constructor
        /// clamps alpha to 1, so the visible fade only begins after about 20 seconds and the giant
        /// is destroyed at 30 seconds.
        /// </summary>
        float alpha;
        /// <summary>
        /// Multiplier applied to every pixel distance and speed below.
        /// </summary>
        int scale;
        /// <summary>
        /// Cleared at the start of each Update; Collide returns immediately while it is set.
        /// </summary>
        bool handled;

        private cGameObjectCollection<oGiant> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;
        /// <summary>
        /// Position at the start of this frame's move; the tile sweep and the per-step movement are
        /// measured from it.
        /// </summary>
        private Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// True until the first UpdateWithCollisions, which collapses that frame's move to zero so
        /// the spawn position is not swept.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        private void Initialize()
        {
            sprite = new cSprite();
            // Starts the giant on the Idle animation.
            sprite.Init(Game1.instance.giant, 0, 0, (int)Game1.eAnimations.Idle);
            alpha = 3;
            scale = 3;
            hitNum = -1;
            impactNum = -1;
            hp = 16;
            attackDelay = 4f;
            // The first attack waits a random 1.5–3 s; later attacks wait attackDelay, which is 4
            // s.
            attackTimer = Core.RandomFloatRange(1.5f, 3f);
            // With scale 3 the values are power (120, -180), resistances 60, gravity 1500, maxFall
            // 1200, pushback 180, walkSpeed 69, jumpPower 480 and jumpSpeed 120.
            power.Y = -60 * scale;
            power.X = 40 * scale;
            resistX = 20 * scale;
            resistY = 20 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;
            pushback = 60 * scale;
            walkSpeed = 23 * scale;
            jumpPower = 160 * scale;
            jumpSpeed = 40 * scale;

            // Faces toward the player at index 0: -1 when the player is to the left, otherwise 1.
            facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);
            // Relative to Location the box spans x -24..21 and y -84..0, so Location sits at the
            // giant's feet.
            CollisionBox = new BoundingBox2D(-8 * scale, -28 * scale, 7 * scale, 00);

            // AddGameObject returns the index in enemyImpactCollection. The giant reaches its
            // impact object through that index and gives it the same box and power. Its id lets
            // Collide ignore the giant's own impact.
            oEnemyImpact impact = new oEnemyImpact() { Location = new Vector2(Location.X, Location.Y) };
            myImpact = Core.GameObjects.AddGameObject(ref impact, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = this.power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;

            // A separate hitbox object for the lunge, with a knockback of (450, -300) at scale 3;
            // its box and hurtful flag are set during attack frames.
            oAttack attack = new oAttack() { Location = new Vector2(Location.X, Location.Y) };
            myAttack = Core.GameObjects.AddGameObject(ref attack, Layer);
            Game1.instance.attackCollection.GameObjectsList[myAttack].power = new Vector2(150 * scale, -100 * scale);
            Game1.instance.attackCollection.GameObjectsList[myAttack].id = myAttack;
        }

        private void Update()
        {
            time = Core.TimeElapsed;
            handled = false;
            // The attack hitbox is disarmed every frame and only re-armed on attack animation
            // frames 2 and 3 further down.
            Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = false;

            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead == true)
            {
                playerDead = true;
            }
            // Leaving the screen by more than the 50 margin destroys the giant and its attack
            // object, except during the spawn leap, which starts off screen.
            if (Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50) && spawnGiant == false)
            {
                Game1.instance.attackCollection.GameObjectsList[myAttack].Destroy = true;
                Destroy = true;
            }
            // Knockback physics: bounce off floor, ceiling and walls, and end the state once the
            // speed has bled away.
            if (hit == true)  //if hit, send it flying back
            {
                // On landing, a fall faster than 390 bounces back at half speed, for example 600
                // becomes -300. Otherwise vertical motion stops and hit clears. The horizontal
                // speed is halved above 120 and zeroed below it, which also clears hit.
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
                }

                // While flying right faster than 120, the contact power grows with the speed;
                // otherwise it resets to the base 120.
                if (hspeed > 40 * scale)
                {
                    power.X = hspeed;
                }
                else
                {
                    power.X = 40 * scale;
                }

                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1,
                    Location.X + CollisionBox.X2, vspeed > 0) && vspeed < 0)
                {
                    vspeed = -vspeed;
                }

                // A wall hit at 40 or more reverses and halves hspeed and lifts the giant by the
                // new magnitude. For example, 200 becomes -100 and vspeed drops by 100.
                if ((Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0) ||
                    (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0))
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

                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;

                // Flying faster than 300 and more sideways than vertically arms the impact object
                // so it damages other enemies, and turns the giant to face back the way it came.
                // Slower tumbling only plays the Hit animation.
                if (Math.Abs(hspeed) > 100 * scale & Math.Abs(vspeed) < Math.Abs(hspeed))
                {
                    if (hspeed < 0)
                        facing = 1;
                    else
                        facing = -1;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                }
                else
                    sprite.RunAnimation((int)Game1.eAnimations.Hit);

                // When the knockback ends, motion and any pending jump pause reset, and the giant
                // turns back toward the player.
                if (hit == false)
                {
                    vspeed = 0;
                    pauseTime = 0;
                    facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }

            }
            else if (hp <= 0 && Layer.IsTileRowSolid(
                Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed >= 0) && vspeed >= 0)
            {
                dead = true;
                if (sprite.AnimationSequence != (int)Game1.eAnimations.Dead)
                {
                    sprite.RunAnimation((int)Game1.eAnimations.Dead);
                }
                hspeed = 0;
                vspeed = 0;

                alpha = alpha - 0.1f * time;

                if (alpha <= 0)
                {
                    Game1.instance.attackCollection.GameObjectsList[myAttack].Destroy = true;
                    Destroy = true;
                }
            }
            else if (spawnGiant == true)
            {
                if (jump == false)
                {
                    vspeed -= 800;
                    hspeed = 160 * facing;
                    jump = true;
                }
                if (!Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
                {
                    spawnGiant = false;
                }
            }
            else
            {
                // Normal AI. The contact power is reset to its base value, then timers, ground,
                // walls, ledges, attacks and animation are handled in that order.
                power.X = 40 * scale;

                if (pauseTime > 0)
                {
                    pauseTime -= time;
                    jumpPause = true;
                }
                else
                {
                    jumpPause = false;
                }

                if (turnTime > 0)
                {
                    turnTime -= time;
                }

                if (attackTimer > 0)
                {
                    attackTimer -= time;
                }

                // On the ground the giant walks at walkSpeed toward facing. In the air it falls.
                // Leaving the ground mid-attack cancels the attack and sets a 3 s cooldown.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1,
                    Location.X + CollisionBox.X2, vspeed >= 0) && vspeed >= 0)
                {
                    vspeed = 0;
                    hspeed = walkSpeed * facing;
                    jump = false;
                }
                else
                {
                    vspeed += gravity * time;
                    jump = true;
                    if (attack == true)
                        attackTimer = 3f;
                    attack = false;
                }

                // While pausing the giant stands still. The jump fires in the frame the countdown
                // crosses zero: with pauseTime 0.01 and time 0.016, jumpPause is set, pauseTime
                // becomes -0.006, and the jump launches with vspeed -480 and hspeed 120*facing.
                if (jumpPause == true && attack == false)
                {
                    hspeed = 0;
                    if (pauseTime <= 0)
                    {
                        jump = true;
                        vspeed -= jumpPower;
                        hspeed = jumpSpeed * facing;
                        jumpPause = false;
                    }
                }

                if (attack == false)
                {
                    //if the wall is not solid, do what you're doing
                    //if not, turn around OR JUMP
                    if (Layer.IsTileColumnSolid(Location.X + (facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + 2 * scale * facing,
                        Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3))
                    {
                        // The giant turns if the tile 48 px ahead and 48 px up is solid, or if the
                        // player is behind it. Otherwise a grounded giant that is not already
                        // pausing starts a 0.2–0.45 s pause that leads into a jump.
                        if (Layer.IsTileSolid((int)Location.X + facing * 16 * scale, (int)Location.Y - 16 * scale, false) ||
                            (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X && facing == 1) || (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X && facing == -1))
                        {
                            facing = -facing;
                        }
                        else
                        {
                            if (jump == false && jumpPause == false)
                                pauseTime = Core.RandomFloat(0.2f, 0.45f);
                        }
                    }
                }

                //Check to see if you should stop and turn around (or attack later)
                if (!Layer.IsTileSolid((int)Location.X + facing * 2 * scale, (int)Location.Y + 1, true) &&
                    !(turnTime > 0) && Math.Abs(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X - Location.X) > 4 * scale)
                {
                    if ((Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X && facing == 1) || (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X && facing == -1))
                    {
                        facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);
                        turnTime = 0.25f;
                    }
                }

                //if there's an upward ceiling, bounce
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1,
                    Location.X + CollisionBox.X2, vspeed > 0) && vspeed < 0)
                {
                    vspeed = -vspeed;
                }

                //Check to see if you should attack
                if (!attack && !jump && attackTimer <= 0 && playerDead == false)
                {
                    if (facing == (Location.X < Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1))
                    {
                        facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);
                        attack = true;
                        sprite.RunAnimation((int)Game1.eAnimations.Attack);
                    }
                }

                //if attacking
                if (attack == true)
                {
                    // The lunge ends when the animation stops, and the next one waits attackDelay.
                    // Until then the giant holds still except on frames 2 and 3, where it surges
                    // at 207 and then 138 px/s at scale 3.
                    if (sprite.IsAnimating() == false)
                    {
                        attack = false;
                        attackTimer = attackDelay;
                    }
                    else
                    {
                        hspeed = 0;

                        if (sprite.AnimationFrame == 2)
                            hspeed = walkSpeed * 3 * facing;
                        if (sprite.AnimationFrame == 3)
                            hspeed = walkSpeed * 2 * facing;
                        if (sprite.AnimationFrame == 2 || sprite.AnimationFrame == 3)
                        {
                            Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = true;
                            // On the active frames the hitbox covers 84 px on the facing side and
                            // 18 px above to 30 px below the attack target.
                            Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox = new BoundingBox2D((facing == 1 ? 28 : 0) * scale, -6 * scale, (facing == 1 ? 0 : -28) * scale, 10 * scale);
                            attackX = 0;
                        }
                    }
                }

                // Once the player is dead, a grounded giant stops moving and falls through to
                // Idle.
                if (playerDead && !jump)
                    hspeed = 0;

                //Animation
                if (hspeed == 0 && attack == false && !jump)
                {
                    sprite.RunAnimation((int)Game1.eAnimations.Idle);
                }
                else if (jump == false && !hit && !attack)
                {
                    sprite.RunAnimation((int)Game1.eAnimations.Run);
                }
                else if (jump == true && !hit)
                {
                    if (vspeed <= 0)
                    {
                        sprite.RunAnimation((int)Game1.eAnimations.JumpUp);
                    }
                    else
                    {
                        sprite.RunAnimation((int)Game1.eAnimations.JumpDown);
                    }
                }

                if (hp <= 0)
                {
                    sprite.RunAnimation((int)Game1.eAnimations.Hit);
                }
            }

            // facing 1, moving right, draws the sprite flipped; facing -1 draws it unflipped.
            if (facing == 1)
            {
                sprite.HorzFlip = true;
            }
            else
            {
                sprite.HorzFlip = false;
            }

            // Caps only downward speed, at 1200 with scale 3; upward speed is not limited.
            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            // The companions follow the giant. The impact object targets the giant's position, and
            // the attack object targets a point 48 px above it. That point is offset horizontally
            // by attackX, which is 0 here.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
            Game1.instance.attackCollection.GameObjectsList[myAttack].masterLoc = Location;
            Game1.instance.attackCollection.GameObjectsList[myAttack].target = new Vector2(Location.X + (sprite.HorzFlip ? attackX : -attackX), Location.Y - 16 * scale);

            sprite.TintColor = new Color(1f, 1f, 1f, alpha);
            sprite.Update();
            // Refreshes BoundingBox from the sprite; the off-screen test at the start of the next
            // Update reads it.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        private void Draw()
        {
            sprite.Draw();
        }

        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled) return;
            // Dispatches on the runtime type of the other object. Each branch reaches that object
            // through its own collection at ObjectIndex, and writes there.
            if (GameObject.GetType() == typeof(oSwordBox))
            {
                // A sword box counts only while hurtful, only once per attackNum, and only while
                // the giant is not dead.
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead)
                {
                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);
                    oHitStar star = new oHitStar() { Location = starLoc };
                    Core.GameObjects.AddGameObject(ref star, Layer);
                    hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                    // A killing blow launches the giant at 180 px/s horizontally away from the
                    // player and 180 px/s upward. It also zeroes the recoil returned to the sword.
                    if (hp <= 0)
                    {
                        hit = true;
                        hspeed = 60 * scale * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                        vspeed = -60 * scale;
                        pushback = 0;
                    }

                    // The sign follows the giant's side of the player. With the giant at x 100,
                    // the player at 200 and pushback 180, the sword box receives +180.
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].pushback = pushback * (Location.X < Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                }
            }
            else if (GameObject.GetType() == typeof(oTinyB)) //if it's a Tiny
            {
                // Contact damage is dealt only while the giant is alive and not tumbling, and only
                // when the player is not invincible, already hit or dead.
                if (!hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }
            else if (GameObject.GetType() == typeof(oCat))
            {
                // Cats and bees are hit only while their ride flag is set.
                if (!hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }
            else if (GameObject.GetType() == typeof(oBee))
            {
                if (!hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }
            else if (GameObject.GetType() == typeof(oEnemyImpact))
            {
                // Counts impacts from other enemies' flying bodies, skipping the giant's own
                // impact id, once per attackNum, for 1 hp each.
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !dead)
                {
                    impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);
                    oHitStar star = new oHitStar() { Location = starLoc };
                    Core.GameObjects.AddGameObject(ref star, Layer);
                    hp--;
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

        public void Internal_Initialize(cGameObjectCollection<oGiant> ParentCollection, cLayer Layer)
        {
            // Parent and Layer are assigned before Initialize because Initialize adds the
            // companion objects to Layer. OldLocation is taken after Initialize so that it matches
            // the spawn position.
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

        public void Internal_PrepareForCollision()
        {
            // Rewinds to the start of the frame's move; Internal_DoCollisionStepMovement then
            // replays it one CollisionStepMovement slice at a time.
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // Builds the world-space box from CollisionBox offset by Location. The tile pass runs
            // only when tile collision is enabled, a map exists and the giant has moved this
            // frame.
            BoundingBox2D box = new BoundingBox2D(ref CollisionBox, ref Location);
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap tileMap = Layer.TileMap;
                cTileSet tileSet = tileMap.TileSet;
                int tileWidth = tileSet.TileWidth;
                int tileHeight = tileSet.TileHeight;
                bool resolved = false;
                // Each pass resolves at most one solid tile and then rescans with the moved box,
                // until a pass finds nothing to push against.
                while (!resolved)
                {
                    // Converts the box to tile coordinates and clamps them to the map. Integer
                    // division truncates toward zero, so a box edge at x -5 with 16-px tiles maps
                    // to column 0.
                    int left = (int)box.X1 / tileWidth;
                    int top = (int)box.Y1 / tileHeight;
                    int right = (int)box.X2 / tileWidth;
                    int bottom = (int)box.Y2 / tileHeight;
                    if (left < 0)
                        left = 0;
                    if (top < 0)
                        top = 0;
                    if (right >= tileMap.Width)
                        right = tileMap.Width - 1;
                    if (bottom >= tileMap.Height)
                        bottom = tileMap.Height - 1;

                    // The scan needs at most one leading column plus one leading row; the shared
                    // Core.TilesToCheck buffer grows when it is too small.
                    int maxTiles = bottom - top + 1 + right - left + 1;
                    if (Core.TilesToCheck.Length < maxTiles)
                        Core.TilesToCheck = new Point[maxTiles];

                    int tileCount = 0;
                    // The leading column is taken from the horizontal direction of travel. The
                    // leading row from the vertical direction skips the corner cell when the
                    // column already holds it. Moving right and down gives column right for
                    // top..bottom and row bottom for left..right-1.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int y = top; y <= bottom; y++)
                            Core.TilesToCheck[tileCount++] = new Point(right, y);
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int y = top; y <= bottom; y++)
                            Core.TilesToCheck[tileCount++] = new Point(left, y);
                    }

                    if (CollisionStepMovement.Y > 0)
                    {
                        for (int x = CollisionStepMovement.X >= 0 ? left : left + 1; x <= (CollisionStepMovement.X <= 0 ? right : right - 1); x++)
                            Core.TilesToCheck[tileCount++] = new Point(x, bottom);
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int x = CollisionStepMovement.X >= 0 ? left : left + 1; x <= (CollisionStepMovement.X <= 0 ? right : right - 1); x++)
                            Core.TilesToCheck[tileCount++] = new Point(x, top);
                    }

                    resolved = true;
                    for (int t = 0; t < tileCount && resolved; t++)
                    {
                        int tileX = Core.TilesToCheck[t].X;
                        int tileY = Core.TilesToCheck[t].Y;
                        if (tileMap.Map[tileX, tileY].TileID == cTileMap.BLANK_TILE)
                            continue;

                        eTileSolidity solidity = tileSet.TileList[tileMap.Map[tileX, tileY].TileID].Solidity;
                        if (solidity == eTileSolidity.Solid)
                        {
                            // pushX and pushY are the moves that take the box back out of the
                            // tile's near faces. Dividing each by its step component gives how
                            // many steps deep the box went on that axis. The axis with the
                            // shallower entry is the one resolved.
                            float pushX = CollisionStepMovement.X > 0 ? -(box.X2 - tileX * tileWidth) : (tileX + 1) * tileWidth - box.X1;
                            float pushY = CollisionStepMovement.Y > 0 ? -(box.Y2 - tileY * tileHeight) : (tileY + 1) * tileHeight - box.Y1;
                            float stepsX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(pushX / CollisionStepMovement.X);
                            float stepsY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(pushY / CollisionStepMovement.Y);

                            // When the tile's neighbour on the far side of the vertical approach
                            // is solid, that face is internal to a wall, so vertical resolution is
                            // ruled out. The horizontal check below works the same way.
                            if (CollisionStepMovement.X != 0)
                            {
                                if (CollisionStepMovement.Y > 0)
                                {
                                    if (tileY - 1 >= 0 && tileMap.Map[tileX, tileY - 1].TileID != cTileMap.BLANK_TILE &&
                                        tileSet.TileList[tileMap.Map[tileX, tileY - 1].TileID].Solidity == eTileSolidity.Solid)
                                        stepsY = float.MaxValue;
                                }
                                else if (CollisionStepMovement.Y < 0 && tileY + 1 < tileMap.Height && tileMap.Map[tileX, tileY + 1].TileID != cTileMap.BLANK_TILE &&
                                    tileSet.TileList[tileMap.Map[tileX, tileY + 1].TileID].Solidity == eTileSolidity.Solid)
                                {
                                    stepsY = float.MaxValue;
                                }
                            }

                            if (CollisionStepMovement.Y != 0)
                            {
                                if (CollisionStepMovement.X > 0)
                                {
                                    if (tileX - 1 >= 0 && tileMap.Map[tileX - 1, tileY].TileID != cTileMap.BLANK_TILE &&
                                        tileSet.TileList[tileMap.Map[tileX - 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                                        stepsX = float.MaxValue;
                                }
                                else if (CollisionStepMovement.X < 0 && tileX + 1 < tileMap.Width && tileMap.Map[tileX + 1, tileY].TileID != cTileMap.BLANK_TILE &&
                                    tileSet.TileList[tileMap.Map[tileX + 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                                {
                                    stepsX = float.MaxValue;
                                }
                            }

                            // Example: step (4, 4) with pushX -2 and pushY -6 gives stepsX 0.5 and
                            // stepsY 1.5, so the box moves 2 px left plus the bias. The bias
                            // leaves a small gap so the tile does not register again.
                            if (stepsX < stepsY)
                                Location.X += pushX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            else
                                Location.Y += pushY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                            resolved = false;
                            break;
                        }

                        // One-way tiles stop only downward motion in the bottom row, and only when
                        // the box bottom was at or above the tile top before this step.
                        if (solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && tileY == bottom &&
                            !(box.Y2 - CollisionStepMovement.Y > tileY * tileHeight))
                        {
                            // Back-projects along the step to the x where the box bottom crossed
                            // the tile top. The giant lands only if its box overlapped the tile
                            // horizontally at that point.
                            float entryX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (box.Y2 - tileY * tileHeight);
                            if (entryX + CollisionBox.X1 < (tileX + 1) * tileWidth && entryX + CollisionBox.X2 > tileX * tileWidth)
                            {
                                Location.Y = tileY * tileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                resolved = false;
                            }
                        }
                    }

                    // Recomputes the box from the corrected Location for the next pass.
                    box.Set(ref CollisionBox, ref Location);
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type type in ParentCollection.CollideWithObjectTypes)
                {
                    // Each collection type listed for this parent runs its own overlap test
                    // against this giant, passed by ref; contacts come back through
                    // Internal_Collide.
                    Core.GameObjects.GameObjectCollections[type].CollisionCheckOnLayer<oGiant>(ref this, ObjectIndex, LayerIndex);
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
            // OldLocation is captured before Update moves the giant. On the first frame Teleport
            // resets it afterwards, so the spawn move is zero.
            OldLocation = Location;
            Update();
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            // Splits the frame's move into equal slices. A move of (12, -6) over 4 collision steps
            // gives (3, -1.5); no move gives zero.
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            this.Collide<U>(ref GameObject, ObjectIndex);
        }
    }
}
