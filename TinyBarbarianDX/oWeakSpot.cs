/*
 * Defines a weak spot on an enemy: it loses hp to sword and impact hits, spawns hit stars, debris
 * and score items, and hurts the player character on touch while hurtful. Update clears the
 * per-frame flags and moves attackNum on. Collide handles sword boxes, the player character and
 * enemy impacts, reading each from its global collection by ObjectIndex. The Internal_ members
 * forward to the private Initialize, Update, Draw and Collide, and keep the OldLocation, Teleport
 * and CollisionStepMovement data that stepped collision uses.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    // Every GameObject needs to be a structure and has to implement
    // Quail2D.IGameObject<T> where T is the object itself
    // BoundingBox is the bounding box around the sprite
    // CollisionBox is the collision box of the object

    public struct oWeakSpot : IGameObject<oWeakSpot>
    {
        // Basic Game Object Variables
        public cSprite sprite;
        /// <summary>
        /// When true, touching the player character hurts it, and Update gives attackNum a fresh
        /// value once per hurtful phase.
        /// </summary>
        public bool hurtful;
        private bool handled;
        /// <summary>
        /// Cleared by Update and set by an impact hit, so an impact blocks the touch branch for the
        /// rest of that frame.
        /// </summary>
        private bool hit;
        private bool dead;
        /// <summary>
        /// Sword hits subtract the sword box's sDamage and impacts subtract 1; the sword and touch
        /// branches need hp above zero.
        /// </summary>
        public int hp;
        private int scale;
        public int points;
        public int impactNum; //to prevent double hit from impact
        public int hitNum; //to prevent double hit from swordbox
        public int attackNum;
        /// <summary>
        /// Holds attackNum from the last frame the spot was not hurtful, so Update can tell whether
        /// the current hurtful phase has had its increment yet.
        /// </summary>
        private int oldAttackNum;
        public int id; //0 head 1 left arm 2 right arm 3 hand 4 chest

        //tinyb's
        public Vector2 target;
        /// <summary>
        /// When true, sword and touch contacts only count if the contact point lies within radius
        /// of Location.
        /// </summary>
        public bool circle;
        public float radius;
        /// <summary>
        /// Passed to the player character's GetHit on a touch hit.
        /// </summary>
        public Vector2 power;

        public int sDamage; //amount of hp that it reduces on the swordbox's opponent

        void Initialize()
        {
            // Cached scale multiplies particle speeds, gravity and the death-piece offsets.
            scale = Game1.instance.scale;
            // Starting at -1 means a spot that starts hurtful with attackNum 0 is not bumped on
            // its first Update.
            oldAttackNum = -1;
            // Every term is multiplied by zero, so the box starts empty whatever the scale.
            CollisionBox = new BoundingBox2D(0 * scale, 0 * scale, 0 * scale, 0 * scale);
        }

        /// <summary>
        /// Example: with hurtful false and attackNum 5, oldAttackNum becomes 5; on the first
        /// hurtful frame 5 == 5 bumps attackNum to 6, and later frames leave it at 6 until hurtful
        /// drops and oldAttackNum catches up.
        /// </summary>
        void Update()
        {
            handled = false;
            hit = false;

            //attackNum keeps track of attacks so double hits dont occur. This one breaks the weakspot free of todamage attack.
            if (hurtful && attackNum == oldAttackNum)
                attackNum++; //actually necessary, attackNum only changes outside of the weakspot object

            if (!hurtful)       //used to reset attackNum after attack
                oldAttackNum = attackNum;

            // Wraps the counter to 0 once it passes 999999.
            if (attackNum > 999999)
                attackNum = 0;
        }

        void Draw()
        {
        }

        // Structures of every object type that this object is colliding with
        // will be passed in to the Collide method
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            // Once set, every branch below is skipped for this collision.
            if (handled)
                return;

            //sword box
            if (GameObject.GetType() == typeof(oSwordBox) && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead && hp > 0)
            {

                // Contact point worked out from both locations and collision boxes; it places the
                // hit star, particles and score item.
                Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,
                                                             Location,
                                                             Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox,
                                                             CollisionBox);

                if (circle)
                {
                    // Example: center (0,0), radius 10, contact (-15,0) gives 180 degrees and edge
                    // (-10,0); -15 < -10 returns, while a contact at (-5,0) passes. Each check
                    // rejects a contact beyond the edge on that side.
                    float angle = MathHelper.ToDegrees((float)Math.Atan2(starLoc.Y - Location.Y, starLoc.X - Location.X));
                    Vector2 edge = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(angle)) * radius, Location.Y + (float)Math.Sin(MathHelper.ToRadians(angle)) * radius);
                    //to check it hit the ring, not in the middle 
                    if (starLoc.X < Location.X && starLoc.X < edge.X) //X
                        return;
                    if (starLoc.X > Location.X && starLoc.X > edge.X)
                        return;
                    if (starLoc.Y < Location.Y && starLoc.Y < edge.Y) //Y
                        return;
                    if (starLoc.Y > Location.Y && starLoc.Y > edge.Y)
                        return;
                }
                // Storing the swing's attackNum makes later frames of the same swing fail the
                // hitNum check.
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                Game1.SFX.Play(Game1.SFX.enemyHit);
                oHitStar newHitStar = new oHitStar();
                newHitStar.Location = starLoc;
                Core.GameObjects.AddGameObject<oHitStar>(ref newHitStar, Layer);
                // Runs for i = 0, 1 and 2, giving three debris particles.
                for (int i = 0; i <= 2; i++)
                {
                    pParticle newPiece = new pParticle();
                    newPiece.Location = starLoc;
                    newPiece.sheet = Game1.instance.objects16x16;
                    newPiece.spriteSeq = (int)(Core.RandomFloat(21f, (21f + 2.99f))); ;
                    // A random sign times a range that is already symmetric about zero.
                    newPiece.hspeed = ((Core.RandomFloat(-60f, 60f))) * scale * (Core.RandomChance(50) ? 1 : -1);
                    newPiece.vspeed = ((Core.RandomFloat(-100f, -70f))) * scale;
                    newPiece.gravity = ((500)) * scale;
                    newPiece.alpha = 400;
                    newPiece.alphaDecay = (Core.RandomFloatRange(260f, 300f));
                    // The returned index reaches the particle as stored in its collection, where
                    // the random flips are set.
                    int id = Core.GameObjects.AddGameObject<pParticle>(ref newPiece, Layer);
                    Game1.instance.particleCollection.GameObjectsList[id].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[id].sprite.VertFlip = Core.RandomChance(50);
                }
                // hp can drop below zero on one hit. The sword box is flagged through its
                // collection entry.
                hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;


                // Death pieces: three particles in a row, sprites 18 to 20. With scale 2 their x
                // offsets are -16, 0 and 16, and their hspeeds are -50, 0 and 50 without scaling.
                if (hp <= 0)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        pParticle newPiece = new pParticle();
                        newPiece.Location = new Vector2(Location.X + (-16 + (i * 8 * (scale))), Location.Y + (0));
                        newPiece.sheet = Game1.instance.objects16x16;
                        newPiece.spriteSeq = 18 + i;
                        newPiece.hspeed = -50 + i * 50;
                        newPiece.vspeed = ((Core.RandomFloat(-100f, -70f))) * scale;
                        newPiece.gravity = ((500)) * scale;
                        newPiece.alpha = 400;
                        newPiece.alphaDecay = (Core.RandomFloatRange(260f, 300f));
                        Core.GameObjects.AddGameObject<pParticle>(ref newPiece, Layer);
                    }
                }


                // Points go to three totals and then are zeroed, so a later kill awards nothing.
                if (points > 0 && hp <= 0) //sword
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;

                    pScoreItem newScoreItem = new pScoreItem();
                    newScoreItem.points = points;
                    newScoreItem.Location = starLoc;

                    Core.GameObjects.AddGameObject<pScoreItem>(ref newScoreItem, Layer);
                    points = 0;
                }
            }

            //tinyb that hit the spot (touch)
            if (GameObject.GetType() == typeof(oTinyB) && !hit && hp > 0 && hurtful && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
            {
                // Reached only while the spot is hurtful and alive, no impact hit it this frame,
                // and the player character is not invincible, already hit or dead.
                Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].Location,
                                                             Location,
                                                             Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].CollisionBox,
                                                             CollisionBox);

                if (circle)
                {
                    float angle = MathHelper.ToDegrees((float)Math.Atan2(starLoc.Y - Location.Y, starLoc.X - Location.X));
                    Vector2 edge = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(angle)) * radius, Location.Y + (float)Math.Sin(MathHelper.ToRadians(angle)) * radius);
                    //to check it hit the ring, not in the middle 
                    if (starLoc.X < Location.X && starLoc.X < edge.X) //X
                        return;
                    if (starLoc.X > Location.X && starLoc.X > edge.X)
                        return;
                    if (starLoc.Y < Location.Y && starLoc.Y < edge.Y) //Y
                        return;
                    if (starLoc.Y > Location.Y && starLoc.Y > edge.Y)
                        return;
                }
                // The player character takes the hit through its collection entry, using this
                // spot's power and the contact point.
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, starLoc);
                oHitStar newHitStar = new oHitStar();
                newHitStar.Location = starLoc;
                Core.GameObjects.AddGameObject<oHitStar>(ref newHitStar, Layer);
            }

            //impact
            if (GameObject.GetType() == typeof(oEnemyImpact) && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && !dead)
            {
                // Recorded first so the same impact attack cannot hit again on a later frame.
                impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;

                Vector2 hitStarSpot = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location,
                                                                 Location,
                                                                 Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox,
                                                                 CollisionBox);

                oHitStar newHitStar = new oHitStar();
                newHitStar.Location = hitStarSpot;
                Core.GameObjects.AddGameObject<oHitStar>(ref newHitStar, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);
                // Impacts always take 1 hp and do not check hp first, so hp can go below zero.
                // Unlike a sword kill, an impact kill spawns no death pieces.
                hp -= 1;
                hit = true;

                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;

                    pScoreItem newScoreItem = new pScoreItem();
                    newScoreItem.points = points;
                    newScoreItem.Location = hitStarSpot;

                    Core.GameObjects.AddGameObject<pScoreItem>(ref newScoreItem, Layer);
                    points = 0;
                }
            }
        }

        // Game object plumbing (fields and IGameObject members), as every game object has it;
        // its collection does not collide with the tile map, so only object collisions are checked.
        private cGameObjectCollection<oWeakSpot> ParentCollection;
        /// <summary>
        /// Hit stars, particles and score items are spawned on this layer.
        /// </summary>
        public cLayer Layer;
        private int PrevObjectIndex;
        private Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        /// <summary>
        /// Reported through Internal_GetDestroy; nothing in this struct sets it.
        /// </summary>
        public bool Destroy;
        /// <summary>
        /// While true, the next Internal_UpdateWithCollisions snaps OldLocation to Location, so
        /// that frame has no step movement.
        /// </summary>
        public bool Teleport;

        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        #region IGameObject

        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }
        public bool Internal_GetDestroy() { return Destroy; }
        public bool Internal_GetTeleport() { return Teleport; }
        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }
        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }

        public void Internal_Initialize(cGameObjectCollection<oWeakSpot> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            // -1 before the spot has any previous index.
            PrevObjectIndex = -1;
            // Set so the first update counts as a teleport rather than a move from the default
            // location.
            Teleport = true;

            Initialize();

            // Taken after Initialize so any location it set becomes the start point.
            OldLocation = Location;
        }

        public void Internal_Kill() { }
        /// <summary>
        /// Moves back to the start of the frame's movement so it can be replayed in steps.
        /// </summary>
        public void Internal_PrepareForCollision() { Location = OldLocation; }
        /// <summary>
        /// Adds one step's share of the frame's movement.
        /// </summary>
        public void Internal_DoCollisionStepMovement() { Location = Location + CollisionStepMovement; }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // For each type listed by the parent collection, the matching collection checks
                // this spot on the layer. The spot is passed by ref, so changes made while
                // colliding reach this instance.
                foreach (Type GameObjectType in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[GameObjectType].CollisionCheckOnLayer<oWeakSpot>(ref this, ObjectIndex, LayerIndex);
            }
        }

        public void Internal_Update() { Update(); }
        public void Internal_LateUpdate() { }

        public void Internal_UpdateWithCollisions()
        {
            // Records the start point before Update can move the spot.
            OldLocation = Location;
            Update();
            if (Teleport == true)
            {
                Teleport = false;
                OldLocation = Location;
            }

            // Example: a move from (0,0) to (8,0) with NumberOfCollisionSteps 4 gives (2,0) per
            // step, and four steps add up to the full move; an unmoved spot gets zero.
            CollisionStepMovement = ((Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero);
        }

        public void Internal_Draw()
        {
            // Sets the draw origin to the spot's location before Draw runs; Draw draws nothing.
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
