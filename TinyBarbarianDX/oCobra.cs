/*
 * A stationary enemy that turns toward the player (object 0 of tinyBCollection) and fires a shot
 * on a timer. When struck by a sword box, another enemy's impact or a spike, it is knocked back,
 * bounces off tiles and, while flying fast, becomes a hurtful projectile through a companion
 * oEnemyImpact object. At zero hp it plays a death animation, fades out, and is destroyed together
 * with that companion. Quail2D drives it through the Internal_ methods. Internal_Initialize runs
 * once. Each frame, Internal_UpdateWithCollisions runs Update and splits the move into collision
 * steps, and Internal_CheckForCollisions resolves tile overlaps and passes object contacts to
 * Collide. The companion is reached through its stored index (myImpact), and Update keeps its
 * position, hurtful flag and Destroy flag in sync.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// A struct stored by value inside a cGameObjectCollection, so the framework passes it by ref
    /// and all state lives in these fields.
    /// </summary>
    public struct oCobra : IGameObject<oCobra>
    {
   
        cSprite sprite;
        /// <summary>
        /// Seconds left before the next shot; it starts at 1.5 and is reset to 2.5 after each
        /// firing animation.
        /// </summary>
        float shotDelay;
        /// <summary>
        /// Latch so a firing animation spawns only one shot; it is re-armed while the countdown
        /// runs and cleared once the shot is spawned.
        /// </summary>
        bool needShot;
        /// <summary>
        /// Pixel multiplier taken from Game1.instance.scale; every speed, force and box size below
        /// is multiplied by it.
        /// </summary>
        int scale;
        /// <summary>
        /// Score granted on the killing hit; it is zeroed afterwards so later hits cannot award it
        /// again.
        /// </summary>
        int points;
        float time;
        /// <summary>
        /// attackNum of the last sword attack that landed, so one swing hits only once; -1 means
        /// none.
        /// </summary>
        int hitNum;
        /// <summary>
        /// Same guard as hitNum, but for impacts from other enemies.
        /// </summary>
        int impactNum;
        /// <summary>
        /// Index of this cobra's own oEnemyImpact in enemyImpactCollection, returned by
        /// AddGameObject in Initialize.
        /// </summary>
        int myImpact;
        /// <summary>
        /// True while the cobra is tumbling after a hit; Update then runs bounce physics instead of
        /// the idle/shoot logic.
        /// </summary>
        public bool hit;

       
        /// <summary>
        /// Tint alpha; from 3 at 0.1 per second, it takes 30 seconds of the death state to reach 0
        /// and trigger Destroy.
        /// </summary>
        float alpha;
        /// <summary>
        /// Knockback handed to the player or mount on contact and shared with the impact object; Y
        /// is negative, which is upward here since gravity adds to vspeed.
        /// </summary>
        Vector2 power;
        /// <summary>
        /// -1 for left, 1 for right; the sprite is flipped horizontally when it is 1.
        /// </summary>
        public int facing;

        /// <summary>
        /// Cap on downward speed, applied after every state branch in Update.
        /// </summary>
        float maxFall;
        public int hp;
        bool playerDead;
        /// <summary>
        /// Added to knockback with the same sign as the push direction; being negative, it shortens
        /// the horizontal push by 10*scale.
        /// </summary>
        float resistX;
        /// <summary>
        /// Added to the vertical knockback, making the launch 20*scale more upward.
        /// </summary>
        float resistY;
        /// <summary>
        /// Collide returns at once when this is set; Update clears it every frame.
        /// </summary>
        bool handled;
        /// <summary>
        /// Set once hp has dropped to zero in Update; sword and impact hits are then ignored.
        /// </summary>
        bool dead;
        /// <summary>
        /// Velocities are in pixels per second; Update multiplies them by the frame time before
        /// moving.
        /// </summary>
        public float vspeed;
        float hspeed;
        float gravity;
        /// <summary>
        /// Countdown that must be at or below zero before a spike can hurt the cobra.
        /// </summary>
        float hitTime;

        /// <summary>
        /// Sets the starting stats and spawns the companion impact. It reads Location, so Location
        /// must already be set when the object is added.
        /// </summary>
        void Initialize()
        {
            sprite = default(cSprite);
            sprite.Init(Game1.instance.cobra, 0f, 0f, 0);
            alpha = 3f;
            scale = Game1.instance.scale;
            hitNum = -1;
            impactNum = -1;
            points = 75;
            hp = 3;
            shotDelay = 1.5f;
            power.Y = -60 * scale;
            power.X = 40 * scale;
            resistX = -10 * scale;
            resistY = -20 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;
             
            // Turns toward the player, who is assumed to sit at index 0 of tinyBCollection.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
            {
                facing = -1;
            }
            else
            {
                facing = 1;
            }
            // The box is 10*scale wide and 15*scale tall, standing on Location as its feet; with
            // scale 2 it spans (-10,-30) to (10,0).
            CollisionBox = new BoundingBox2D(-5 * scale, -15 * scale, 5 * scale, 0);
            // The impact object is what actually hurts other enemies while the cobra is flying.
            // Copying the box and power, and storing its own index as id, lets Collide tell this
            // cobra's impact apart from others.
            oEnemyImpact newEnemyImpact = new oEnemyImpact();
            newEnemyImpact.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject<oEnemyImpact>(ref newEnemyImpact, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }

        /// <summary>
        /// Runs one of three states — tumbling (hit), dying (hp &lt;= 0) or idle/shooting — and
        /// then the shared steps: facing flip, fall cap, movement and impact sync.
        /// </summary>
        void Update()
        {
            time = Core.TimeElapsed;
            handled = false;

            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }

            if (hitTime > 0)
            {
                hitTime -= time;
            }
            if(hit == true)
            {
                // Probes one pixel below the box. Only a landing while not moving upward counts,
                // so a cobra launched upward out of a floor is not stopped at once.
                if((Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) == true && vspeed >= 0 ))
                {
                    // A fast landing bounces at half speed, while a slow one ends the tumble. With
                    // scale 1, vspeed 200 becomes -100; vspeed 100 stops, and hit is cleared.
                    if (vspeed > (130*scale))
                    {
                        vspeed = -vspeed * 0.5f;
                    }

                    else
                    {
                        vspeed = 0;
                        hit = false;
                    }

                    // Each landing halves horizontal speed until it is within 40*scale, then stops
                    // it. Either axis settling clears hit.
                    if (hspeed > (40 * scale) || hspeed < -(40*scale))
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
                // While flying right faster than 40*scale, the contact knockback grows to match
                // the speed; otherwise it falls back to the base 40*scale.
                if (hspeed > (40 * scale))
                {
                    power.X = hspeed;
                }
                else
                {
                    power.X = 40 * scale;
                }

                // Probes one pixel above the box and reflects upward motion off a ceiling.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) == true && vspeed < 0)
                {
                    vspeed = -vspeed;
                }

                // A wall in the direction of travel reflects the cobra at half speed and adds an
                // upward kick of the same size. For example, hspeed 200 becomes -100 and vspeed
                // drops by 100. This threshold of 40 is not multiplied by scale.
                if (Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) == true && hspeed > 0
                    || Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) == true && hspeed < 0)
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
                // Cleared every tumbling frame and set again below only above the speed threshold,
                // so the impact is dangerous just while the cobra is flying fast.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;


                if (Math.Abs(hspeed) > (100 * scale))
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;

                    // The flying animation and facing are set only while horizontal speed
                    // outweighs vertical speed; facing is set opposite to the direction of travel.
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(2);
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
                    sprite.RunAnimation(2);
                }

                // When the tumble ends this frame, the cobra stops falling, turns back to the
                // player and disarms its impact.
                if(hit == false)
                {
                    vspeed = 0;
                    if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                    {
                        facing = -1;
                    }
                    else
                    {
                        facing = 1;
                    }
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }

            else if (hp <= 0)
            {
                dead = true;

                // While dying it still falls under gravity until it lands, but it no longer moves
                // sideways.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed >= 0) == true && vspeed >= 0)
                {
                    vspeed = 0;
                }
                else
                {
                    vspeed += gravity * time;
                }
                // The guard keeps the death animation from being restarted every frame.
                if (sprite.AnimationSequence != 3)
                {
                    sprite.RunAnimation(3);
                }
                hspeed = 0;
                alpha -= 0.1f * time;
                if (alpha <= 0)
                {
                    // Setting Destroy here is also passed on to the companion impact further down
                    // in Update.
                    Destroy = true;
                }
            }

            else
            {
                // Restores the base contact knockback that the tumbling state may have raised.
                power.X = 40 * scale;
                // Turns toward the player only during the idle animation, so facing stays fixed
                // for the whole firing animation.
                if (sprite.AnimationSequence == 0)
                {
                    if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                    {
                        facing = -1;
                    }
                    else
                    {
                        facing = 1;
                    }
                }
                hspeed = 0;
                vspeed = 0;
                // Once the countdown has run out, or while Helper.IsOffScreen reports the cobra
                // off-screen with a margin of 50, this branch runs the firing animation and does
                // not count down.
                if (shotDelay < 0 || Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
                {
                    // When the firing animation has finished, the delay is reset to 2.5. The check
                    // further down then switches back to the idle animation in the same frame.
                    if (sprite.IsAnimating() == false)
                    {
                        shotDelay = 2.5f;
                    }
                    sprite.RunAnimation(1);

                    // The shot spawns on animation frame 2, and needShot limits it to one per
                    // cycle.
                    if (sprite.AnimationFrame == 2 && needShot == true)
                    {

                        oShot newShot = new oShot();
                        // The shot starts 18*scale ahead in the facing direction and 9*scale up.
                        // It carries the facing value separately from its positive hspeed.
                        newShot.Location = new Vector2(Location.X + 18*scale*facing, Location.Y - 9 * scale);
                        newShot.vspeed = -5 * scale;
                        newShot.hspeed = 160 * scale;
                        newShot.gravity = 10 * scale;
                        newShot.facing = facing;
                        newShot.sheet = Game1.instance.objects16x16;
                        newShot.spriteSeq = 5;
                        newShot.power = new Vector2(40 * scale, -50 * scale);
                        newShot.CollisionBox = new BoundingBox2D(-3 * scale, -2 * scale, 3 * scale, 2 * scale);
                        Core.GameObjects.AddGameObject<oShot>(ref newShot, Layer);
                        
                        needShot = false;
                    }
                }
                else
                {
                    // Counting down re-arms the latch for the next firing cycle.
                    shotDelay -= time;
                    needShot = true;
                    
                }

                // Any non-negative delay shows the idle animation, including the frame where the
                // delay was just reset.
                if (shotDelay >= 0)
                {
                    sprite.RunAnimation(0);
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

            // The cap applies only downward; upward speed from knockback is not limited.
            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            // Euler step: with vspeed 400 and a 0.016 frame, the cobra moves 6.4 pixels down.
            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            if (Destroy)
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;

            // The impact follows the cobra's position through its target field each frame.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            // Colour components are full and only alpha fades, so the death fade is the only
            // visible tint change.
            sprite.TintColor = new Color(1f, 1f, 1f, alpha);
            sprite.Update();

            // The sprite's bounds are copied into BoundingBox, which Helper.IsOffScreen reads on
            // the next Update.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        /// <summary>
        /// Draws relative to Display.LocalLocation, which Internal_Draw sets to Location first.
        /// </summary>
        void Draw()
        {
            sprite.Draw();
            BoundingBox2D debugCollisionBox = CollisionBox + Display.LocalLocation.Value;
        }

        /// <summary>
        /// Chooses a reaction by the runtime type of the other object. ObjectIndex indexes that
        /// type's collection on Game1.instance, which is read directly rather than through
        /// GameObject.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled == true)
                return;

            if (GameObject.GetType() == typeof(oSwordBox))
            {
                // A sword hit counts only if the swing is hurtful, is a new attackNum, and the
                // cobra is not already dead.
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead)
                {
                    // The push is directed away from the player, not from the sword box. For
                    // example, with power.X 150 and the cobra to the player's right, hspeed = 150
                    // + (-10) = 140.
                    hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X *
                        ((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : -1) + (resistX * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1));
                    // With power.Y -100 and resistY -20, vspeed is -120, an upward launch.
                    vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;

                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                    Vector2 star = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                    oHitStar newStar = new oHitStar();
                    newStar.Location = star;
                    Core.GameObjects.AddGameObject<oHitStar>(ref newStar, Layer);
                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    hit = true;

                    hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                    // Tells the sword box it connected.
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;

                    // Score is granted only on the hit that brings hp to zero or below, and only
                    // once, because points is zeroed.
                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;
                        pScoreItem newItem = new pScoreItem();
                        newItem.points = points;
                        newItem.Location = star;

                        Core.GameObjects.AddGameObject<pScoreItem>(ref newItem, Layer);

                        points = 0;
                    }
                    
                }
            }

            if (GameObject.GetType() == typeof(oTinyB))
            {
                // Contact hurts the player only while the cobra is alive and not tumbling, and the
                // player is not invincible, already hit or dead.
                if (hit == false && hp > 0 && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible == false && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit == false && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead == false)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            if (GameObject.GetType() == typeof(oCat))
            {
                // A cat is hurt only while its ride flag is set.
                if (hit == false && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride == true)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            if (GameObject.GetType() == typeof(oBee))
            {
                // Same rule as the cat, for a bee with its ride flag set.
                if (hit == false && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride == true)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }


            if (GameObject.GetType() == typeof(oEnemyImpact))
            {
                // A hit counts only from another enemy's hurtful impact, with a new attackNum.
                // While the cobra's own impact is hurtful it is not knocked by others, and once
                // dead it ignores impacts.
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum &&
                    Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful == false && !dead)
                {
                    // The push is directed away from the striking impact's position, reduced by
                    // resistX in the same way as a sword hit.
                    hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X *
                        ((Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X) ? 1 : -1) + (resistX * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1));
                    vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;

                    impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;

                    Vector2 star = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                    oHitStar newStar = new oHitStar();
                    newStar.Location = star;
                    Core.GameObjects.AddGameObject<oHitStar>(ref newStar, Layer);

                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    // Enemy impacts always deal exactly one point of damage, unlike sword hits,
                    // which use sDamage.
                    hp--;

                    hit = true;

                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;
                        pScoreItem newItem = new pScoreItem();
                        newItem.points = points;
                        newItem.Location = star;

                        Core.GameObjects.AddGameObject<pScoreItem>(ref newItem, Layer);

                        points = 0;
                    }
                }
            }

            if (GameObject.GetType() == typeof(oSpike))
            {
                // A spike hurts only while the cobra is tumbling and falling, hitTime has run out,
                // the spike is not a bush, and hp remains.
                if (Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].spikeBush == false && hitTime <= 0 && hit == true && vspeed > 0 && !dead && hp > 0)
                {
                    // The horizontal push uses the cobra's facing, and the vertical spike force is
                    // doubled.
                    hspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.X * facing;
                    vspeed = Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].power.Y*2;

                    // Clearing hitNum lets the same sword swing hit the cobra again after a spike.
                    hitNum = -1;
                    Vector2 star = Game1.instance.GetStarLoc(Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.spikeCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                    oHitStar newStar = new oHitStar();
                    newStar.Location = star;
                    Core.GameObjects.AddGameObject<oHitStar>(ref newStar, Layer);
                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    hit = true;

                    hp--;
                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;
                        pScoreItem newItem = new pScoreItem();
                        newItem.points = points;
                        newItem.Location = star;

                        Core.GameObjects.AddGameObject<pScoreItem>(ref newItem, Layer);

                        points = 0;
                    }
                }
            }
        }

        #region IGameObject Implementation
        /// <summary>
        /// Owning collection; its CollideWithTileMap and CollideWithObjectTypes settings decide
        /// which checks Internal_CheckForCollisions runs.
        /// </summary>
        cGameObjectCollection<oCobra> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Position at the start of the frame; it is the base for splitting movement into steps and
        /// for rewinding before collision.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// Displacement for one collision step: the frame's total movement divided by
        /// Core.NumberOfCollisionSteps.
        /// </summary>
        public Vector2 CollisionStepMovement;

        public bool Destroy;
        /// <summary>
        /// Set on initialize so the first frame's placement is treated as a jump, not a swept move.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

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
        /// Initialize runs before OldLocation is copied, so any position it relies on must already
        /// be in Location.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oCobra> ParentCollection, cLayer Layer)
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
        /// Rewinds to the start-of-frame position so the Update movement can be replayed in
        /// CollisionStepMovement increments.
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
        /// First pushes the box out of solid and one-way tiles, restarting after each correction.
        /// It then asks each configured collection to test this object, and contacts arrive back
        /// through Internal_Collide.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D WorldBox = new BoundingBox2D(ref CollisionBox, ref Location);

            //Check for map collision
            if (ParentCollection.CollideWithTileMap == true && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;

                //Currently compatible with platformer tilemaps, not optimized for topdown ones
                {
                    bool FinishedChecks = false;

                    while (FinishedChecks == false)
                    {
                        //First, determine the tiles we need to check
                        int MinX = (int)WorldBox.X1 / TileWidth;
                        int MinY = (int)WorldBox.Y1 / TileHeight;
                        int MaxX = (int)WorldBox.X2 / TileWidth;
                        int MaxY = (int)WorldBox.Y2 / TileHeight;

                        if (MinX < 0) MinX = 0;
                        if (MinY < 0) MinY = 0;
                        if (MaxX >= TileMap.Width) MaxX = TileMap.Width - 1;
                        if (MaxY >= TileMap.Height) MaxY = TileMap.Height - 1;

                        //Resize the array if needed
                        int TilesToCheckCount = ((MaxY - MinY) + 1) + ((MaxX - MinX) + 1);

                        // Core.TilesToCheck is a shared buffer that only grows, so entries past
                        // Index may be stale and are never read.
                        if (Core.TilesToCheck.Length < TilesToCheckCount)
                            Core.TilesToCheck = new Point[TilesToCheckCount];

                        //Get a list of the tiles to test for collisions in order!
                        int Index = 0;

                        //If we're moving right, we need to check the right-most edge
                        if (CollisionStepMovement.X > 0)
                        {
                            for (int i = MinY; i <= MaxY; i++)
                                Core.TilesToCheck[Index++] = new Point(MaxX, i);
                        }

                        //If we're moving left, we need to check the left-most edge
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int i = MinY; i <= MaxY; i++)
                                Core.TilesToCheck[Index++] = new Point(MinX, i);
                        }

                        //If we're moving down, we need to check the bottom-most edge
                        if (CollisionStepMovement.Y > 0)
                        {
                            // When moving diagonally, the corner tile is already in the column
                            // list, so the row loop skips it. Moving right and down, for example,
                            // the row runs MinX to MaxX-1.
                            for (int i = (CollisionStepMovement.X >= 0 ? MinX : (MinX + 1)); i <= (CollisionStepMovement.X <= 0 ? MaxX : (MaxX - 1)); i++)
                                Core.TilesToCheck[Index++] = new Point(i, MaxY);
                        }

                        //If we're moving up, we need to check the top-most edge
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int i = (CollisionStepMovement.X >= 0 ? MinX : (MinX + 1)); i <= (CollisionStepMovement.X <= 0 ? MaxX : (MaxX - 1)); i++)
                                Core.TilesToCheck[Index++] = new Point(i, MinY);
                        }

                        //Test to see if we're done checking!
                        FinishedChecks = true;

                        //Actually check the tiles for collisions
                        for (int i = 0; i < Index && FinishedChecks != false; i++)
                        {
                            int TileX = Core.TilesToCheck[i].X;
                            int TileY = Core.TilesToCheck[i].Y;

                            //First check for a collision with the actual tile
                            if (TileMap.Map[TileX, TileY].TileID != cTileMap.BLANK_TILE)
                            {
                                eTileSolidity Solidity = TileSet.TileList[(int)TileMap.Map[TileX, TileY].TileID].Solidity;

                                //If the tile is solid, gotta fix!
                                if (Solidity == eTileSolidity.Solid)
                                {
                                    //Get the distance to the nearest horizontal edge
                                    float DistX;

                                    //If we were moving right, put us to the left of the tile
                                    if (CollisionStepMovement.X > 0)
                                        DistX = -(WorldBox.X2 - (TileX * TileWidth));

                                    //If we were moving left, put us to the right of the tile
                                    else
                                        DistX = ((TileX + 1) * TileWidth) - WorldBox.X1;

                                    float DistY;

                                    //If we were moving down, put us up a bit
                                    if (CollisionStepMovement.Y > 0)
                                        DistY = -(WorldBox.Y2 - (TileY * TileHeight));

                                    //If we were moving up, put us down a bit
                                    else
                                        DistY = ((TileY + 1) * TileHeight) - WorldBox.Y1;

                                    // Each axis gets the number of steps needed to back out of the
                                    // tile, and the smaller one wins. DistX -2 at step 4 gives
                                    // 0.5, and DistY -6 at step 3 gives 2, so the push is
                                    // horizontal.
                                    float TimeToX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(DistX / CollisionStepMovement.X);
                                    float TimeToY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(DistY / CollisionStepMovement.Y);

                                    //Check to see if there's a solid wall to the sides
                                    if (CollisionStepMovement.X != 0)
                                    {
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity AboveSolidity = TileSet.TileList[(int)TileMap.Map[TileX, TileY - 1].TileID].Solidity;

                                                if (AboveSolidity == eTileSolidity.Solid)
                                                    TimeToY = float.MaxValue;
                                            }
                                        }

                                        else if (CollisionStepMovement.Y < 0)
                                        {
                                            if (TileY + 1 < TileMap.Height && TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity BelowSolidity = TileSet.TileList[(int)TileMap.Map[TileX, TileY + 1].TileID].Solidity;

                                                if (BelowSolidity == eTileSolidity.Solid)
                                                    TimeToY = float.MaxValue;
                                            }
                                        }
                                    }

                                    // In the same way, a solid neighbour on the side the box came
                                    // from rules out a horizontal push.
                                    if (CollisionStepMovement.Y != 0)
                                    {
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity LeftSolidity = TileSet.TileList[(int)TileMap.Map[TileX - 1, TileY].TileID].Solidity;

                                                if (LeftSolidity == eTileSolidity.Solid)
                                                    TimeToX = float.MaxValue;
                                            }
                                        }

                                        else if (CollisionStepMovement.X < 0)
                                        {
                                            if (TileX + 1 < TileMap.Width && TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity RightSolidity = TileSet.TileList[(int)TileMap.Map[TileX + 1, TileY].TileID].Solidity;

                                                if (RightSolidity == eTileSolidity.Solid)
                                                    TimeToX = float.MaxValue;
                                            }
                                        }
                                    }

                                    //If it makes more sense to move horizontally, do that
                                    if (TimeToX < TimeToY)
                                        Location.X += DistX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                                    //Else move vertically
                                    else
                                        Location.Y += DistY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                                    FinishedChecks = false;
                                    break;
                                }

                                //After that, check for sloped stuff
                                else if (Solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && TileY == MaxY)
                                {
                                    //We only care if we can see the diagonal plane, so check for it!
                                    if (WorldBox.Y2 - CollisionStepMovement.Y <= (TileY * TileHeight))
                                        continue;

                                    //Get the X position of the diagonal plane
                                    float SlopeX = Location.X - ((CollisionStepMovement.X / CollisionStepMovement.Y) * (WorldBox.Y2 - (TileY * TileHeight)));

                                    //Check for overlap
                                    if (SlopeX + CollisionBox.X1 >= ((TileX + 1) * TileWidth) || SlopeX + CollisionBox.X2 <= (TileX * TileWidth))
                                        continue;

                                    //Fix the character
                                    Location.Y = (TileY * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;

                                    FinishedChecks = false;
                                    break;
                                }
                            }
                        }

                        //Get a new bounding box, since we might've changed the position of the character
                        WorldBox.Set(ref CollisionBox, ref Location);
                    }
                }
            }

            //Check for object collisions by running the CollisionCheckOnLayer function on objects we want to check
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Collisions are found by the other type's collection, which calls back into this
                // object's Collide with the matching index.
                foreach (Type Type in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[Type].CollisionCheckOnLayer<oCobra>(ref this, ObjectIndex, LayerIndex);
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
        /// Captures OldLocation, runs Update, and turns the resulting move into per-step movement
        /// for the collision passes.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;

            Update();

            // After a teleport, the new position becomes the start point, so no collision step
            // sweeps across the jump.
            if (Teleport == true)
            {
                Teleport = false;
                OldLocation = Location;
            }

            // For example, a move of (6, -3) with 3 collision steps gives steps of (2, -1); with
            // no movement the step is zero.
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Sets the draw origin that sprite.Draw uses.
            Display.LocalLocation = Location;

            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide<U>(ref GameObject, ObjectIndex);
        }
        #endregion
    }
}
