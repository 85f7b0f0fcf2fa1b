/*
 * A falling rock hazard with three modes picked by its public flags before Initialize runs. A
 * small rock falls at a fixed speed and shatters into particles at the first solid tile row. A
 * bouncing rock speeds up under gravity, ricochets off floors and walls and throws debris at each
 * impact. A large rock falls at a fixed speed and breaks apart on reaching ground or when its
 * impact hits something. Large and bouncing rocks own a companion oEnemyImpact reached through
 * myImpact; Update keeps it at the rock's position, marks it hurtful and destroys it with the
 * rock. The Internal_ methods run Update, rewind and step the movement, push the box out of tiles
 * and pass the rock to other collections, which call back into Collide.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Other objects are changed by indexing into their collection lists on Game1.instance, because
    /// changing a local copy of a struct would not write back.
    /// </summary>
    public struct oDropRock : IGameObject<oDropRock>
    {
        #region Generated Code

        /// <summary>
        /// Drawn at the rock's location; Update advances it and refreshes BoundingBox from it after
        /// the move.
        /// </summary>
        cSprite sprite;
        /// <summary>
        /// Multiplier on every distance and speed: a 6-pixel half-width becomes 18 and a base speed
        /// of 100 becomes 300 at scale 3.
        /// </summary>
        private int scale;
        /// <summary>
        /// Cleared at the start of every Update; Collide returns at once whenever it is true.
        /// </summary>
        private bool handled;
        /// <summary>
        /// Frame time cached at the start of Update, used to turn per-second speeds into this
        /// frame's distances.
        /// </summary>
        private float time;
        private int hitNum;
        private int impactNum;
        private float hitTimer;
        /// <summary>
        /// Knockback passed to GetHit, (300, -300) at scale 3; negative Y points up, since positive
        /// vspeed moves the rock down.
        /// </summary>
        private Vector2 power;
        /// <summary>
        /// Read only by the bee check in Collide; Initialize sets it to 4.
        /// </summary>
        private int hp;
        /// <summary>
        /// Set by the creator; small and large rocks use it directly as a fall speed, while
        /// bouncing rocks add it to vspeed each second as acceleration.
        /// </summary>
        public float gravity;
        /// <summary>
        /// Vertical speed in pixels per second, positive downward, clamped to maxFall before the
        /// rock moves.
        /// </summary>
        public float vspeed;
        /// <summary>
        /// Terminal fall speed, 400 * scale, so 1200 pixels per second at scale 3.
        /// </summary>
        private float maxFall;
        private bool hit;
        /// <summary>
        /// Once true the large rock stops drawing, counts breakFrame up and flags itself for
        /// removal; nothing in this struct sets it back to false.
        /// </summary>
        private bool breakApart;
        /// <summary>
        /// Updates counted since breaking began: debris spawns when it becomes 1, and destruction
        /// is flagged on the Update that finds it at 3.
        /// </summary>
        private int breakFrame;
        /// <summary>
        /// Must be set before Initialize runs, since Initialize picks the sprite, box size and
        /// whether a companion impact exists from it.
        /// </summary>
        public bool littleRock;
        /// <summary>
        /// Animation sequence the small rock picked, reused as the sprite of its shatter fragment
        /// so the piece matches the rock.
        /// </summary>
        private int myFrame;
        public bool bounce;
        /// <summary>
        /// Horizontal speed for bouncing rocks; Update copies it into hspeed with facing's sign.
        /// </summary>
        public float moveSpeed;
        /// <summary>
        /// Direction sign for bouncing rocks: negated on wall hits, and the wall check treats 1 as
        /// right and any other value as left.
        /// </summary>
        public int facing;
        /// <summary>
        /// When true the rock is also removed once it passes 1280 + 48 pixels to the right of the
        /// camera position.
        /// </summary>
        public bool dieRight;
        /// <summary>
        /// Set only in the bouncing branch; other modes leave it at zero and fall straight down.
        /// </summary>
        private float hspeed;
        private int myAttack;
        /// <summary>
        /// Index of the companion impact in enemyImpactCollection; only meaningful when littleRock
        /// is false, because small rocks never create one.
        /// </summary>
        private int myImpact;

        /// <summary>
        /// Runs once from Internal_Initialize, before OldLocation is recorded, so Location must
        /// already hold the spawn point that the companion impact copies.
        /// </summary>
        private void Initialize()
        {
            sprite = new cSprite();
            sprite.Init(Game1.instance.objects16x16, 0, 0, 73);
            scale = 3;
            hp = 4;
            hitNum = -1;
            myAttack = -1;
            hitTimer = 0.01f;
            maxFall = 400 * scale;
            // Default box is 36 pixels square at scale 3, centred on Location.
            CollisionBox = new BoundingBox2D(-6*scale, -6*scale, 6*scale, 6*scale);
            if (littleRock)
            {
                // Small rocks take a random sequence and random flips so that a batch of them does
                // not look identical.
                sprite.RunAnimation((int)Core.RandomFloat(74, 75.99f));
                myFrame = sprite.AnimationSequence;
                sprite.HorzFlip = Core.RandomChance(50);
                sprite.VertFlip = Core.RandomChance(50);
                // Small rocks shrink the box to 12 pixels square at scale 3.
                CollisionBox = new BoundingBox2D(-2 * scale, -2 * scale, 2 * scale, 2 * scale);
            }
            else //add impact
            {
                // The companion impact carries the damage: it gets the same box, the same
                // knockback, a damage value and its own slot index as id.
                oEnemyImpact impactDealer = new oEnemyImpact();
                impactDealer.Location = new Vector2(Location.X, Location.Y);
                // The returned slot index is kept and used from then on to reach the impact inside
                // enemyImpactCollection.
                myImpact = Core.GameObjects.AddGameObject(ref impactDealer, Layer);
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = new Vector2(100 * scale, -100 * scale);
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].sDamage = 4;
            }
            power = new Vector2(100 * scale, -100 * scale);
        }
        /// <summary>
        /// Moves the rock by one frame according to its mode, spawns debris, keeps the companion
        /// impact with it and flags removal once it leaves the view; tile push-out happens later in
        /// Internal_CheckForCollisions.
        /// </summary>
        private void Update()
        {
            time = Core.TimeElapsed;
            handled = false;
            if (littleRock)
            {
                // Speed is overwritten rather than accumulated, so small rocks fall at a constant
                // gravity pixels per second.
                vspeed = gravity;
                // Tests the tile row the bottom edge would reach this frame, across the box's
                // width; on a hit the rock shatters before it moves.
                if (Layer.IsTileRowSolidAtAll(Location.Y + CollisionBox.Y2 + vspeed * time, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2))
                {
                    // One fragment with the rock's own sprite, given random sideways speed, an
                    // upward speed from the -100..-70 range times scale, gravity of 1500 at scale
                    // 3, and a fade.
                    pParticle rockparticle = new pParticle();
                    rockparticle.Location = new Vector2(Location.X + Core.RandomFloat(CollisionBox.X1, CollisionBox.X2), Location.Y + Core.RandomFloat(CollisionBox.Y1, CollisionBox.Y2));
                    rockparticle.sheet = Game1.instance.objects16x16;
                    rockparticle.spriteSeq = myFrame;
                    rockparticle.hspeed = Core.RandomFloat(-60, 60) * scale * (Core.RandomChance(50) ? 1 : -1);
                    rockparticle.vspeed = Core.RandomFloat(-100, -70) * scale;
                    rockparticle.gravity = (500 * scale);
                    rockparticle.alpha = 400;
                    rockparticle.alphaDecay = Core.RandomFloatRange(300, 400);
                    int num = Core.GameObjects.AddGameObject(ref rockparticle, Layer);
                    Game1.instance.particleCollection.GameObjectsList[num].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[num].sprite.VertFlip = Core.RandomChance(50);

                    // Three puffs with sequence 11 fan out at angles of 210, 225 and 240.
                    for (int i = 0; i < 3; ++i)
                    {
                        rockparticle = new pParticle();
                        rockparticle.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5), Location.Y);
                        rockparticle.sheet = Game1.instance.objects16x16;
                        rockparticle.spriteSeq = 11;
                        rockparticle.angle = 210 + 15 * i;
                        rockparticle.speed = Core.RandomFloat(30, 45) * scale;
                        rockparticle.alpha = 200;
                        rockparticle.alphaDecay = Core.RandomFloatRange(340, 380);
                        num = Core.GameObjects.AddGameObject(ref rockparticle, Layer);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.VertFlip = Core.RandomChance(50);
                    }
                    // Only a flag: the rest of Update still runs this frame, including the move
                    // and the culling checks.
                    Destroy = true;
                }
            }
            else if (bounce)
            {
                // The companion impact is set hurtful on every frame while the rock is active.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;

                // Bouncing rocks accumulate gravity, so their fall speed grows each frame until
                // the maxFall cap below.
                vspeed += gravity * time;
                // If the row the top edge would reach is solid, vertical speed is zeroed, so the
                // rock stops rising into a ceiling.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 + vspeed * time, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2))
                {
                    vspeed = 0;
                }

                // Tests the tile column at the leading side edge; on a hit facing flips and debris
                // is thrown, and this branch takes precedence over the floor bounce in the same
                // frame.
                if (Layer.IsTileColumnSolid(Location.X + (facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + hspeed * facing * time, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2))
                {
                    facing = -facing;
                    sprite.HorzFlip = Core.RandomChance(50);
                    sprite.VertFlip = Core.RandomChance(50);
                    // A random number of falling fragments, followed by the same three-puff fan
                    // that small rocks use.
                    for (int i = 0; i <= (int)Core.RandomFloat(2, 3.99f); ++i)
                    {
                        pParticle rockparticle = new pParticle();
                        rockparticle.Location = new Vector2(Location.X + Core.RandomFloat(CollisionBox.X1, CollisionBox.X2), Location.Y + Core.RandomFloat(CollisionBox.Y1, CollisionBox.Y2));
                        rockparticle.sheet = Game1.instance.objects16x16;
                        rockparticle.spriteSeq = (int)Core.RandomFloat(74, 75.99f);
                        rockparticle.hspeed = Core.RandomFloat(-60, 60) * scale * (Core.RandomChance(50) ? 1 : -1);
                        rockparticle.vspeed = Core.RandomFloat(-100, -70) * scale;
                        rockparticle.gravity = (500 * scale);
                        rockparticle.alpha = 400;
                        rockparticle.alphaDecay = Core.RandomFloatRange(300, 400);
                        int num = Core.GameObjects.AddGameObject(ref rockparticle, Layer);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.VertFlip = Core.RandomChance(50);
                    }
                    for (int i = 0; i < 3; ++i)
                    {
                        pParticle rockparticle = new pParticle();
                        rockparticle.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5), Location.Y);
                        rockparticle.sheet = Game1.instance.objects16x16;
                        rockparticle.spriteSeq = 11;
                        rockparticle.angle = 210 + 15 * i;
                        rockparticle.speed = Core.RandomFloat(30, 45) * scale;
                        rockparticle.alpha = 200;
                        rockparticle.alphaDecay = Core.RandomFloatRange(340, 380);
                        int num = Core.GameObjects.AddGameObject(ref rockparticle, Layer);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.VertFlip = Core.RandomChance(50);
                    }
                }
                else if(vspeed > 0 && Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + vspeed * time, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2))
                {
                    // Floor contact while falling sets vspeed to -600 at scale 3; the value is set
                    // rather than reflected, so bounce strength does not depend on how fast the
                    // rock fell.
                    vspeed = -200 * scale;
                    sprite.HorzFlip = Core.RandomChance(50);
                    sprite.VertFlip = Core.RandomChance(50);
                    for (int i = 0; i <= (int)Core.RandomFloat(2, 3.99f); ++i)
                    {
                        pParticle rockparticle = new pParticle();
                        rockparticle.Location = new Vector2(Location.X + Core.RandomFloat(CollisionBox.X1, CollisionBox.X2), Location.Y + Core.RandomFloat(CollisionBox.Y1, CollisionBox.Y2));
                        rockparticle.sheet = Game1.instance.objects16x16;
                        rockparticle.spriteSeq = (int)Core.RandomFloat(74, 75.99f);
                        rockparticle.hspeed = Core.RandomFloat(-60, 60) * scale * (Core.RandomChance(50) ? 1 : -1);
                        rockparticle.vspeed = Core.RandomFloat(-100, -70) * scale;
                        rockparticle.gravity = (500 * scale);
                        rockparticle.alpha = 400;
                        rockparticle.alphaDecay = Core.RandomFloatRange(300, 400);
                        int num = Core.GameObjects.AddGameObject(ref rockparticle, Layer);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.VertFlip = Core.RandomChance(50);
                    }
                    for (int i = 0; i < 3; ++i)
                    {
                        pParticle rockparticle = new pParticle();
                        rockparticle.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5), Location.Y);
                        rockparticle.sheet = Game1.instance.objects16x16;
                        rockparticle.spriteSeq = 11;
                        rockparticle.angle = 210 + 15 * i;
                        rockparticle.speed = Core.RandomFloat(30, 45) * scale;
                        rockparticle.alpha = 200;
                        rockparticle.alphaDecay = Core.RandomFloatRange(340, 380);
                        int num = Core.GameObjects.AddGameObject(ref rockparticle, Layer);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.VertFlip = Core.RandomChance(50);
                    }
                }
                // Set after any wall flip, so a rock that just reversed moves away from the wall
                // in this same frame's move.
                hspeed = moveSpeed * facing;
            }
            else
            {
                // Large rocks keep their companion hurtful while falling and while breaking.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;

                // Like small rocks, large rocks fall at a constant gravity rather than
                // accelerating.
                vspeed = gravity;
                // Breaking starts when a solid row lies below the next position or the companion
                // reports hitSomething; the !breakApart guards make this fire only the first time.
                if ((Layer.IsTileRowSolidAtAll(Location.Y + CollisionBox.Y2 + vspeed * time, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2)
                    && !breakApart) || (Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hitSomething && !breakApart))
                {
                    breakApart = true;
                    hit = true;
                    // The impact's hitSomething flag is cleared once it has been taken as the
                    // cause of breaking.
                    if (Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hitSomething) { Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hitSomething = false; }
                }

                // drop apart
                if (breakApart)
                {
                    // The check comes before the increment: the first breaking Update takes
                    // breakFrame from 0 to 1 and spawns debris, the next two count 2 and 3, and
                    // the fourth Update flags both the rock and its impact.
                    if (breakFrame == 3)
                    {
                        Destroy = true;
                        Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
                    }

                    breakFrame += 1;
                    if (breakFrame == 1)
                    {
                        // A larger burst of falling fragments than a bounce produces, since the
                        // whole rock is gone.
                        for (int i = 0; i <= (int)Core.RandomFloat(3, 5.99f); ++i)
                        {
                            pParticle rockparticle = new pParticle();
                            rockparticle.Location = new Vector2(Location.X + Core.RandomFloat(CollisionBox.X1, CollisionBox.X2), Location.Y + Core.RandomFloat(CollisionBox.Y1, CollisionBox.Y2));
                            rockparticle.sheet = Game1.instance.objects16x16;
                            rockparticle.spriteSeq = (int)Core.RandomFloat(74, 75.99f);
                            rockparticle.hspeed = Core.RandomFloat(-60, 60) * scale * (Core.RandomChance(50) ? 1 : -1);
                            rockparticle.vspeed = Core.RandomFloat(-100, -70) * scale;
                            rockparticle.gravity = (500 * scale);
                            rockparticle.alpha = 400;
                            rockparticle.alphaDecay = Core.RandomFloatRange(300, 400);
                            int num = Core.GameObjects.AddGameObject(ref rockparticle, Layer);
                            Game1.instance.particleCollection.GameObjectsList[num].sprite.HorzFlip = Core.RandomChance(50);
                            Game1.instance.particleCollection.GameObjectsList[num].sprite.VertFlip = Core.RandomChance(50);
                        }
                        // Seven puffs fan out from 210 to 300 in steps of 15.
                        for (int i = 0; i < 7; ++i)
                        {
                            pParticle rockparticle = new pParticle();
                            rockparticle.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5), Location.Y);
                            rockparticle.sheet = Game1.instance.objects16x16;
                            rockparticle.spriteSeq = 11;
                            rockparticle.angle = 210 + 15 * i;
                            rockparticle.speed = Core.RandomFloat(30, 45) * scale;
                            rockparticle.alpha = 200;
                            rockparticle.alphaDecay = Core.RandomFloatRange(340, 380);
                            int num = Core.GameObjects.AddGameObject(ref rockparticle, Layer);
                            Game1.instance.particleCollection.GameObjectsList[num].sprite.HorzFlip = Core.RandomChance(50);
                            Game1.instance.particleCollection.GameObjectsList[num].sprite.VertFlip = Core.RandomChance(50);
                        }
                    }
                }
            }

            

            // Applies to every mode; for small and large rocks it matters only when gravity is set
            // above 1200 at scale 3.
            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            // Movement is applied directly here; Internal_UpdateWithCollisions later compares the
            // result with OldLocation to build the collision steps.
            Location.Y += vspeed * time;
            Location.X += hspeed * time;

            if (!littleRock)
            {
                // The companion's target is set to the new Location each frame, which keeps the
                // damage area on the rock.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = this.Location;
                if (myAttack >= 0) { Game1.instance.attackCollection.GameObjectsList[myAttack].masterLoc = this.Location; }
            }

            // Removal below the screen needs both conditions: more than 640 pixels below the
            // camera position and lower than the first object in tinyBCollection.
            if (Location.Y > Game1.instance.mainCamera.CameraPosition.Y + 640f
                && Location.Y > Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y)
            {
                Destroy = true;
                if (!littleRock)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
                }
            }
            else if (dieRight && this.Location.X > Game1.instance.mainCamera.CameraPosition.X + 1280f + 48f)
            {
                // Large and bouncing rocks also flag their companion here, so it does not outlive
                // the rock.
                Destroy = true;
                if (!littleRock)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
                }
            }

            // Runs after the move, so BoundingBox matches this frame's position.
            sprite.Update();
            sprite.SetBoundingBox(ref BoundingBox);
        }
        /// <summary>
        /// Reads Display.LocalLocation, which Internal_Draw sets just before; once breaking begins
        /// the sprite is hidden and only the debris is visible.
        /// </summary>
        private void Draw()
        {
            if (!breakApart) { sprite.Draw(); }
            BoundingBox2D TileBox = CollisionBox + Display.LocalLocation.Value;
        }
        /// <summary>
        /// Called with an overlapping object of type U; ObjectIndex is used to index the collection
        /// for U's type, so each branch reads and changes that object through that collection.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex)
            where U : struct, IGameObject<U>
        {
            if (handled) { return; }
            // Small rocks never deal contact damage.
            if (littleRock) { return; }

            // An oTinyB is hit only while the rock is whole and the target is not invincible,
            // already hit, dead or riding.
            if (GameObject.GetType() == typeof(oTinyB) && !breakApart 
                && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(this.power, this.Location);

                // The hit star goes at a point worked out by GetStarLoc from both positions and
                // both boxes.
                Vector2 hitStarLocation = Game1.instance.GetStarLoc(Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].Location, this.Location, Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);

                oHitStar hs = new oHitStar();
                hs.Location = hitStarLocation;
                Core.GameObjects.AddGameObject(ref hs, Layer);

                // Bouncing rocks keep moving after hitting; other rocks start breaking.
                if (!bounce) { breakApart = true; }
                
            }
            // An oCat counts only while its ride flag is set, and only before the rock breaks.
            if (GameObject.GetType() == typeof (oCat) && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride && !breakApart)
            {
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(this.power, this.Location);

                Vector2 hitStarLocation = Game1.instance.GetStarLoc(Game1.instance.catCollection.GameObjectsList[ObjectIndex].Location, this.Location, Game1.instance.catCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);

                oHitStar hs = new oHitStar();
                hs.Location = hitStarLocation;
                Core.GameObjects.AddGameObject(ref hs, Layer);

                breakApart = true;
            }
            // An oBee is hit while hp is above zero and its ride flag is set; unlike the other
            // branches, breakApart does not gate this one.
            if (GameObject.GetType() == typeof (oBee) && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(this.power, this.Location);

                Vector2 hitStarLocation = Game1.instance.GetStarLoc(Game1.instance.beeCollection.GameObjectsList[ObjectIndex].Location, this.Location, Game1.instance.beeCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);

                oHitStar hs = new oHitStar();
                hs.Location = hitStarLocation;
                Core.GameObjects.AddGameObject(ref hs, Layer);

                breakApart = true;
            }
        }
        
        /// <summary>
        /// These accessors hand the collection the fields it needs through the IGameObject
        /// interface.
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

        #region Variables

        /// <summary>
        /// Set in Internal_Initialize; gives the tile-collision switch and the list of object types
        /// to test against.
        /// </summary>
        cGameObjectCollection<oDropRock> ParentCollection;
        public cLayer Layer;

        int PrevObjectIndex;
        /// <summary>
        /// Position at the start of the frame; Internal_PrepareForCollision rewinds to it before
        /// stepping.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// One step's share of this frame's movement, or zero when the rock did not move.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// While true, the next Internal_UpdateWithCollisions treats the move as a jump:
        /// OldLocation is reset and no movement is swept.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;
        #endregion

        /// <summary>
        /// Teleport starts true so the first frame is not swept from an unset position; OldLocation
        /// is taken after Initialize so it holds the spawn point.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oDropRock> ParentCollection, cLayer Layer)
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
        /// Rewinds to the frame's start so the movement can be replayed in steps.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            this.Location = this.OldLocation;
        }
        
        public void Internal_DoCollisionStepMovement()
        {
            this.Location += this.CollisionStepMovement;
        }
        
        /// <summary>
        /// Pushes the box out of tiles one tile per pass, repeating until a pass finds nothing to
        /// fix, then hands the rock to every collection listed in CollideWithObjectTypes.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D ThisBox = new BoundingBox2D(ref this.CollisionBox, ref this.Location);

            if (ParentCollection.CollideWithTileMap)
            {
                if (Layer.TileMap != null)
                {
                    // A rock that has not moved skips the tile test entirely.
                    if (this.Location != this.OldLocation)
                    {
                        cTileMap TileMap = Layer.TileMap;
                        cTileSet TileSet = TileMap.TileSet;
                        int TileWidth = TileSet.TileWidth;
                        int TileHeight = TileSet.TileHeight;
                        bool Resolved = false;
                        
                        // Each push moves the box and may expose another tile, so the tile list is
                        // rebuilt until a pass needs no push.
                        while (!Resolved)
                        {
                            // Box edges divided by tile size give tile indices; with 16-pixel
                            // tiles a box spanning X 30..50 covers columns 1 to 3. Negative
                            // coordinates truncate toward zero and out-of-range indices are
                            // clamped to the map.
                            int FromX = ((int)ThisBox.X1) / TileWidth;
                            int FromY = ((int)ThisBox.Y1) / TileHeight;
                            int ToX = ((int)ThisBox.X2) / TileWidth;
                            int ToY = ((int)ThisBox.Y2) / TileHeight;
                            if (FromX < 0)
                            {
                                FromX = 0;
                            }
                            if (FromY < 0)
                            {
                                FromY = 0;
                            }
                            if (ToX >= TileMap.Width)
                            {
                                ToX = TileMap.Width - 1;
                            }
                            if (ToY >= TileMap.Height)
                            {
                                ToY = TileMap.Height - 1;
                            }
                            // TilesToCheck = (ToY - FromY + 1) + (ToX - FromX + 1)
                            int TilesToCheckCount = (ToY - FromY + 1) + (ToX - FromX + 1);
                            // Scratch buffer on Core, grown here but never shrunk; rows plus
                            // columns is the most leading-edge tiles one pass can add.
                            if (Core.TilesToCheck.Length < TilesToCheckCount)
                            {
                                Core.TilesToCheck = new Point[TilesToCheckCount];
                            }
                            int TileCheckNumber = 0;
                            
                            // The leading column is the right edge column when moving right and
                            // the left edge column when moving left; with no X movement no column
                            // is added.
                            if (this.CollisionStepMovement.X > 0)
                            {
                                for (int Y = FromY; Y <= ToY; ++Y)
                                {
                                    Core.TilesToCheck[TileCheckNumber++] = new Point(ToX, Y);
                                }
                            }
                            else if (this.CollisionStepMovement.X < 0)
                            {
                                for (int Y = FromY; Y <= ToY; ++Y)
                                {
                                    Core.TilesToCheck[TileCheckNumber++] = new Point(FromX, Y);
                                }
                            }

                            if (this.CollisionStepMovement.Y > 0)
                            {
                                // The leading row skips the corner tile already added with the
                                // column, so no tile is tested twice.
                                int XStart = this.CollisionStepMovement.X < 0 ? FromX + 1 : FromX;
                                int XEnd = this.CollisionStepMovement.X <= 0 ? ToX : ToX - 1;
                                for (int X = XStart; X <= XEnd; ++X)
                                {
                                    Core.TilesToCheck[TileCheckNumber++] = new Point(X, ToY);
                                }
                            }
                            else if (this.CollisionStepMovement.Y < 0)
                            {
                                int XStart = this.CollisionStepMovement.X < 0 ? FromX + 1 : FromX;
                                int XEnd = this.CollisionStepMovement.X <= 0 ? ToX : ToX - 1;
                                for (int X = XStart; X <= XEnd; ++X)
                                {
                                    Core.TilesToCheck[TileCheckNumber++] = new Point(X, FromY);
                                }
                            }

                            Resolved = true;
                            // Only the first tile that needs a push is handled in a pass; the loop
                            // stops as soon as Resolved turns false.
                            for (int i = 0; i < TileCheckNumber && Resolved != false; ++i)
                            {
                                int tileX = Core.TilesToCheck[i].X;
                                int tileY = Core.TilesToCheck[i].Y;

                                if(TileMap.Map[tileX, tileY].TileID != cTileMap.BLANK_TILE)
                                {
                                    eTileSolidity Solidity = TileSet.TileList[(int)TileMap.Map[tileX, tileY].TileID].Solidity;

                                    // SOLID
                                    if (Solidity == eTileSolidity.Solid)
                                    {
                                        // Signed distances that would move the box just clear of
                                        // this tile on each axis; a right edge at 50 against
                                        // column 3 of width 16 gives -(50 - 48) = -2.
                                        float xResult;
                                        if (this.CollisionStepMovement.X > 0) // the movement will be in the tile to the left of me
                                        {
                                            xResult = -(ThisBox.X2 - tileX * TileWidth);
                                        }
                                        else // the movement will be in the tile to the right of me
                                        {
                                            xResult = (tileX + 1) * TileWidth - ThisBox.X1;
                                        }
                                        float yResult;
                                        if (this.CollisionStepMovement.Y > 0) // the movement will be in the tile above me
                                        {
                                            yResult = -(ThisBox.Y2 - tileY * TileHeight);
                                        }
                                        else // the movement will be in the tile below me
                                        {
                                            yResult = (tileY + 1) * TileHeight - ThisBox.Y1;
                                        }

                                        // Each ratio is how many steps ago that face was crossed.
                                        // The overlap began when the later face was crossed, which
                                        // is the smaller ratio, so that axis is pushed. An axis
                                        // with no movement gets float.MaxValue and is never
                                        // chosen.
                                        float xTime = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(xResult / this.CollisionStepMovement.X);
                                        float yTime = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(yResult / this.CollisionStepMovement.Y);

                                        // If the neighbour on the entry side along the other axis
                                        // is also solid, the face between the two tiles is
                                        // internal, so that axis is ruled out; this stops a box
                                        // sliding along a row or column of tiles from catching on
                                        // the seams.
                                        if (this.CollisionStepMovement.X != 0)
                                        {
                                            // Check tiles above and below if I don't have the same x value to avoid collision with the edges of two tiles.
                                            if (this.CollisionStepMovement.Y > 0)
                                            {
                                                if (tileY - 1 >= 0)
                                                {
                                                    if (TileMap.Map[tileX, tileY - 1].TileID != cTileMap.BLANK_TILE)
                                                    {
                                                        eTileSolidity AboveSolidity = TileSet.TileList[(int)TileMap.Map[tileX, tileY - 1].TileID].Solidity;
                                                        if (AboveSolidity == eTileSolidity.Solid)
                                                        {
                                                            yTime = float.MaxValue;
                                                        }
                                                    }
                                                }
                                            }
                                            else if (this.CollisionStepMovement.Y < 0)
                                            {
                                                if (tileY + 1 < TileMap.Height)
                                                {
                                                    if (TileMap.Map[tileX, tileY + 1].TileID != cTileMap.BLANK_TILE)
                                                    {
                                                        eTileSolidity BelowSolidity = TileSet.TileList[(int)TileMap.Map[tileX, tileY + 1].TileID].Solidity;
                                                        if (BelowSolidity == eTileSolidity.Solid)
                                                        {
                                                            yTime = float.MaxValue;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (this.CollisionStepMovement.Y != 0)
                                        {
                                            // Check tiles left and right if I don't have the same x value to avoid collision with the edges of two tiles.
                                            if (this.CollisionStepMovement.X > 0)
                                            {
                                                if (tileX - 1 >= 0)
                                                {
                                                    if (TileMap.Map[tileX - 1, tileY].TileID != cTileMap.BLANK_TILE)
                                                    {
                                                        eTileSolidity LeftSolidity = TileSet.TileList[(int)TileMap.Map[tileX - 1, tileY].TileID].Solidity;
                                                        if (LeftSolidity == eTileSolidity.Solid)
                                                        {
                                                            xTime = float.MaxValue;
                                                        }
                                                    }
                                                }
                                            }
                                            else if (this.CollisionStepMovement.X < 0)
                                            {
                                                if (tileX + 1 < TileMap.Width)
                                                {
                                                    if (TileMap.Map[tileX + 1, tileY].TileID != cTileMap.BLANK_TILE)
                                                    {
                                                        eTileSolidity RightSolidity = TileSet.TileList[(int)TileMap.Map[tileX + 1, tileY].TileID].Solidity;
                                                        if (RightSolidity == eTileSolidity.Solid)
                                                        {
                                                            xTime = float.MaxValue;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Pushes along the chosen axis, plus CollisionResponseBias
                                        // further outward so the box ends just clear of the tile
                                        // edge.
                                        if (xTime < yTime)
                                        {
                                            this.Location.X += xResult + (this.CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                        }
                                        else
                                        {
                                            this.Location.Y += yResult + (this.CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                        }

                                        // Leaves the loop so the box is rebuilt from the pushed
                                        // location before the next pass.
                                        Resolved = false;
                                        break;
                                    }
                                    // JUMP THROUGH
                                    else if (Solidity == eTileSolidity.OneWayTop)
                                    {
                                        // One-way tiles stop only downward movement; rising or
                                        // sideways movement passes through.
                                        if (this.CollisionStepMovement.Y > 0)
                                        {
                                            // it can only be based on the bottom row of tiles
                                            if (tileY == ToY)
                                            {
                                                // Only the bottom row qualifies, and only when the
                                                // bottom edge was at or above the tile top before
                                                // this step, so a box already inside the tile drops
                                                // through.
                                                if (ThisBox.Y2 - CollisionStepMovement.Y <= tileY * TileHeight)
                                                {
                                                    // Traces X back along the step to where the bottom
                                                    // edge met the tile top; the landing counts only if
                                                    // the box overlapped the tile horizontally at that
                                                    // point.
                                                    float CrossBoundaryLocation = this.Location.X - this.CollisionStepMovement.X / this.CollisionStepMovement.Y * (ThisBox.Y2 - tileY * TileHeight);
                                                    if (CrossBoundaryLocation + this.CollisionBox.X1 < (tileX + 1) * TileWidth && CrossBoundaryLocation + this.CollisionBox.X2 > tileX * TileWidth)
                                                    {
                                                        // Snaps the bottom edge onto the tile top, less the
                                                        // bias.
                                                        this.Location.Y = tileY * TileHeight - this.CollisionBox.Y2 - Core.CollisionResponseBias;
                                                        Resolved = false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Refreshes the box from the possibly pushed Location before the next
                            // pass.
                            ThisBox.Set(ref this.CollisionBox, ref this.Location);
                        }
                    }
                }
            }

            // After tiles, each listed collection is given this rock, its index and its layer so
            // that it can check its own objects against it.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type ColType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[ColType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
                }
            }
        }
        
        public void Internal_Update()
        {
            this.Update();
        }
        
        public void Internal_LateUpdate()
        {
        }
        
        /// <summary>
        /// Saves the start position, runs Update, then splits the frame's movement into
        /// NumberOfCollisionSteps equal parts; for example, a 12-pixel fall over 4 steps gives 3
        /// pixels per step.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            this.OldLocation = this.Location;
            this.Update();

            // A teleporting frame resets OldLocation to the new position, so its movement is zero
            // and nothing is swept.
            if (this.Teleport)
            {
                this.Teleport = false;
                this.OldLocation = this.Location;
            }
            this.CollisionStepMovement = this.Location != this.OldLocation ? (this.Location - this.OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }
        
        public void Internal_Draw()
        {
            // Draw reads Display.LocalLocation, so it is set to this rock's position first.
            Display.LocalLocation = Location;
            this.Draw();
        }
        
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex)
            where U : struct, IGameObject<U>
        {
            this.Collide<U>(ref GameObject, ObjectIndex);
        }
    }

    #endregion
}
