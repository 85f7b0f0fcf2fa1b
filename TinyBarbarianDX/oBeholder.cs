/*
 * An enemy that turns to face the player and, while on screen, fires a homing, reflectable shot at
 * the player whenever its shot timer passes 3 during the idle sequence. At setup it spawns a
 * companion oEnemyImpact, keeps that object's collection index, moves the impact to its own
 * location every frame, and flags the impact for destruction along with itself. Hurtful sword
 * boxes and other enemies' hurtful impacts damage it. A qualifying hit sets off a spark burst and
 * the hit animation, and it destroys itself when that animation ends. The Internal_ members record
 * the start-of-frame location, split the frame's movement into collision steps, push out of solid
 * tiles and pass object checks to other collections, which call back into Collide.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oBeholder : IGameObject<oBeholder>
    {
        /// <summary>
        /// Both sprites use the beholder sheet. The body's animation sequence drives the behaviour:
        /// 0 accumulates shot delay, 1 fires, 2 plays the hit. The wings start on sequence 3 and
        /// are drawn only while hp is positive.
        /// </summary>
        cSprite sprite, wings;
        /// <summary>
        /// hitNum and impactNum hold the attackNum of the last sword swing and the last enemy
        /// impact that landed. An attack whose number is already recorded is ignored, so one swing
        /// or impact hurts at most once. Both start at -1.
        /// </summary>
        int scale, hitNum, impactNum;
        public int hp;
        bool playerDead, handled;
        /// <summary>
        /// Once a collision sets this, nothing here clears it. From then on Update runs only the
        /// hit branch, and Collide stops dealing contact damage.
        /// </summary>
        public bool hit;
        float time, alpha;
        /// <summary>
        /// Knockback passed to GetHit on the player, cat or bee and copied into the companion
        /// impact. With scale 2 it is (80, -120).
        /// </summary>
        Vector2 power;
        float cx, cy, circleAngle;
        public float circleAngleSpeed, radius;
        float angleAccel, maxAngleSpeed;
        public float startAngle, startSpeed, moveSpeed;
        /// <summary>
        /// Time accumulated since the hit began. The spark burst spawns only while this is still 0,
        /// on the first hit frame.
        /// </summary>
        float hitTime;

        /// <summary>
        /// +1 when the player is to the right, -1 otherwise. It mirrors the sprite and offsets the
        /// muzzle.
        /// </summary>
        public int facing;
        float maxFall;

        float resistX, resistY;
        bool dead;

        Vector2 playerLoc;
        float shotDelay;
        /// <summary>
        /// Armed when the firing animation starts and cleared when the shot spawns, so one shot
        /// leaves per firing animation even if frame 4 lasts several updates.
        /// </summary>
        bool needShot;

        /// <summary>
        /// Score awarded on the lethal hit. It is zeroed afterwards so later hits cannot award it
        /// again.
        /// </summary>
        int points;

        public float vspeed;
        float hspeed, gravity;
        /// <summary>
        /// Index of the companion oEnemyImpact in enemyImpactCollection. Every access to that
        /// impact goes through this index.
        /// </summary>
        int myImpact;

        cGameObjectCollection<oBeholder> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Location at the start of the frame. Collision preparation rewinds to it before movement
        /// is replayed in steps.
        /// </summary>
        Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// Set at initialization, so the first collision update treats the spawn position as the
        /// start point and produces no step movement.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// Builds the sprites and physics values scaled by Game1.instance.scale, then spawns the
        /// companion impact. It reads Layer, which Internal_Initialize assigns before calling it.
        /// </summary>
        private void Initialize()
        {
            sprite = new cSprite();
            sprite.Init(Game1.instance.beholder, 0, 0, 0);
            wings = new cSprite();
            wings.Init(Game1.instance.beholder, 0, 0, 3);
            points = 25;
            // The float Color constructor clamps to 0..1, so 3 renders the body fully opaque, and
            // alpha/4 = 0.75 renders the wings partly transparent.
            alpha = 3f;

            scale = Game1.instance.scale;
            hitNum = -1;
            impactNum = -1;

            hp = 1;
            // Negative Y is upward knockback. With scale 1 the vector is (40, -60).
            power.Y = -60 * scale;
            power.X = 40 * scale;
            resistX = -10 * scale;
            resistY = -30 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;

            cx = Location.X;
            cy = Location.Y;

            // Relative to Location. With scale 1 the box spans x -5..5 and y -6..2, so it is 10
            // wide and 8 tall.
            CollisionBox = new BoundingBox2D(-5 * scale, (-6 * scale), (5 * scale), (2 * scale));

            oEnemyImpact impact = new oEnemyImpact();
            impact.Location = new Vector2(Location.X, Location.Y);
            // The companion is added to the same layer. Its fields are then written through the
            // collection entry at the returned index, because the local struct is only the copy
            // that was added.
            myImpact = Core.GameObjects.AddGameObject(ref impact, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            // The impact stores its own index as id. Collide compares ids with myImpact so the
            // beholder ignores its own impact.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }
        /// <summary>
        /// Per-frame logic. It runs either the hit branch or the idle/fire cycle, then moves, syncs
        /// the companion impact and refreshes both sprites and the bounding box.
        /// </summary>
        private void Update()
        {
            time = Core.TimeElapsed;
            handled = false;

            // The player is read at index 0 of tinyBCollection here and again for the aiming
            // location.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }

            if (hit)
            {
                // True only on the first frame of the hit, before time is added below.
                if (hitTime == 0)
                {
                    // Nine sparks spread 360/9 = 40 degrees apart, at angles 0, 40, …, 320.
                    int sparks = 9;
                    for (int i = 0; i < sparks; i++)
                    {
                        float jitter = Core.RandomFloat(0, sparks / 360);
                        pParticle part = new pParticle();
                        part.sheet = Game1.instance.objects16x16;
                        part.spriteSeq = 11;
                        part.angle = (360 / sparks) * i + jitter;

                        part.speed = Core.RandomFloat(60, 80) * scale;

                        // The last spark starts at the centre. The others start 5–18 units out
                        // along their angle, drawing the X and Y distances separately.
                        if (i == sparks - 1)
                        {
                            part.Location = Location;
                        }
                        else
                        {
                            part.Location = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(part.angle)) * Core.RandomFloat(5, 18), Location.Y + (float)Math.Sin(MathHelper.ToRadians(part.angle)) * Core.RandomFloat(5, 18));
                        }

                        part.alpha = 225;
                        part.alphaDecay = Core.RandomFloatRange(400, 400);

                        // The flips are set on the stored particle entry, not the local copy,
                        // after it has been added.
                        int j = Core.GameObjects.AddGameObject(ref part, Layer);

                        Game1.instance.particleCollection.GameObjectsList[j].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[j].sprite.VertFlip = Core.RandomChance(50);
                    }
                }

                hitTime += time;
                // Guarded by the current sequence, so RunAnimation(2) is called only once.
                if (sprite.AnimationSequence != 2)
                {
                    sprite.RunAnimation(2);
                }

                // Destroy also flags the companion impact further down in this same Update.
                if (!sprite.IsAnimating())
                    Destroy = true;
            }
            else
            {
                playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
                // If the X positions are equal, facing becomes -1.
                if (Location.X < playerLoc.X)
                {
                    facing = 1;
                }
                else
                {
                    facing = -1;
                }

                if (facing == 1)
                {
                    sprite.HorzFlip = false;
                }
                else
                {
                    sprite.HorzFlip = true;
                }

                // Caps downward speed at maxFall, which is 400 per unit of scale.
                if (vspeed > maxFall)
                    vspeed = maxFall;

                if (!hit && !dead)
                {
                    // The shot timer advances only while Helper.IsOffScreen reports false for the
                    // bounding box with a -100 margin.
                    if (!Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, -100))
                    {
                        if (sprite.AnimationSequence == 0)
                        {
                            shotDelay += time;
                            // Firing waits until shotDelay exceeds 3 and the resting sequence is
                            // on frame 0, so the attack starts at the loop boundary. The timer
                            // resets here, not when the shot leaves.
                            if (shotDelay > 3 && sprite.AnimationFrame == 0)
                            {
                                sprite.RunAnimation(1);
                                needShot = true;
                                shotDelay = 0;
                            }
                        }
                    }

                    // The shot spawns on frame 4 of the firing sequence. needShot limits it to one
                    // per attack.
                    if (sprite.AnimationSequence == 1 && sprite.AnimationFrame == 4 && needShot)
                    {
                        oReflectHomingShot shot = new oReflectHomingShot();
                        // The muzzle sits 5*scale ahead in the facing direction and 1*scale below
                        // Location.
                        shot.Location = new Vector2(Location.X + (5 * scale * facing), Location.Y + 1 * scale);
                        // Aims at a point 9*scale above the player's Location, converting
                        // Atan2(dy, dx) to degrees. Example: a shot at (100, 50) aiming at (200,
                        // 50) gets 0 degrees.
                        shot.angle = MathHelper.ToDegrees((float)Math.Atan2((playerLoc.Y - 9 * scale) - shot.Location.Y, playerLoc.X - shot.Location.X));
                        shot.turnRate = 10;
                        shot.CollisionBox = new BoundingBox2D((-5 * scale), (-5 * scale), (5 * scale), (5 * scale));
                        shot.sheet = Game1.instance.objects16x16;
                        shot.spriteSeq = 65;
                        shot.beholder = true;
                        shot.power = new Vector2(40 * scale, -60 * scale);
                        // Ties the shot to the companion impact's index.
                        shot.enemyLocSource = myImpact;
                        shot.damage = 2;

                        // Launch state, speed (250 per unit of scale) and reflectability are set
                        // on the stored entry after adding.
                        int index = Core.GameObjects.AddGameObject(ref shot, Layer);
                        Game1.instance.reflectHomingCollection.GameObjectsList[index].launched = true;
                        Game1.instance.reflectHomingCollection.GameObjectsList[index].speed = 250 * scale;
                        Game1.instance.reflectHomingCollection.GameObjectsList[index].reflectable = true;
                        Game1.instance.reflectHomingCollection.GameObjectsList[index].angle = MathHelper.ToDegrees((float)Math.Atan2((playerLoc.Y - 9 * scale) - Game1.instance.reflectHomingCollection.GameObjectsList[index].Location.Y, playerLoc.X - Game1.instance.reflectHomingCollection.GameObjectsList[index].Location.X));
                        needShot = false;
                        Game1.SFX.Play(Game1.SFX.eyeLaser);
                    }

                    // Returns to the resting sequence once the firing animation ends. The shot
                    // timer then counts up again from 0.
                    if (sprite.AnimationSequence == 1 && !sprite.IsAnimating())
                    {

                        sprite.RunAnimation(0);
                    }
                }
            }

            // Moves by velocity times elapsed time in both branches, including while the hit
            // animation plays.
            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            if (Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }

            // Keeps the companion impact targeted on this object every frame.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            sprite.TintColor = new Color(1f, 1f, 1f, alpha);
            sprite.Update();
            // The body sets the bounding box, and the wings then expand it. The off-screen test
            // and Internal_GetBoundingBox use the result.
            sprite.SetBoundingBox(ref BoundingBox);

            wings.TintColor = new Color(1f, 1f, 1f, alpha/4);
            wings.Update();
            wings.ExpandBoundingBox(ref BoundingBox);
        }

        private void Draw()
        {
            // After a lethal hit, only the body and its hit animation are drawn.
            if (hp > 0)
                wings.Draw();

            sprite.Draw();

            BoundingBox2D box = CollisionBox + Display.LocalLocation.Value;
        }

        /// <summary>
        /// Dispatches on the runtime type of the other object. Each branch reads and writes that
        /// object through its own collection entry at ObjectIndex, not through the ref copy.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
                return;

            if (GameObject.GetType() == typeof(oSwordBox))
            {
                // A sword counts only if it is hurtful, its attackNum differs from the last one
                // recorded, and this object is not dead.
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && dead == false)
                {
                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                    // The hit star spawns at the point GetStarLoc derives from both locations and
                    // both collision boxes.
                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                    oHitStar star = new oHitStar();
                    star.Location = starLoc;
                    Core.GameObjects.AddGameObject(ref star, Layer);

                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    
                    hit = true;
                    // Any qualifying swing sets hit, even if hp stays above 0. hp can go below
                    // zero when sDamage exceeds the remaining hp.
                    hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;

                    // Tells the sword box that it connected.
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;

                    // Example: hp 1 and sDamage 1 give hp 0. Then 25 is added to currentScore,
                    // pointsToAddToScore and bossPoints, a pScoreItem showing 25 spawns at the
                    // star, and points drops to 0.
                    if (points > 0)
                    {
                        if (hp <= 0)
                        {
                            Game1.instance.currentScore += points;
                            Game1.instance.pointsToAddToScore += points;
                            Game1.instance.bossPoints += points;
                            pScoreItem item = new pScoreItem();
                            item.points = points;
                            item.Location = starLoc; 

                            Core.GameObjects.AddGameObject(ref item, Layer);
                            points = 0;
                        }
                    }
                }
            }

            if (GameObject.GetType() == typeof(oTinyB))
            {
                // Contact damage reaches the player only while this object is unhit and alive, and
                // the player is not invincible, already hit or dead.
                if (!hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            if (GameObject.GetType() == typeof(oCat))
            {
                // A cat is knocked back only while ridden. The bee branch below uses the same
                // rule.
                if (!hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
            if (GameObject.GetType() == typeof(oBee))
            {
                if (!hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            if (GameObject.GetType() == typeof(oEnemyImpact))
            {
                // Another enemy's impact counts only if it is hurtful, its attackNum is new, it is
                // not this object's own impact, and this object's own impact is not currently
                // hurtful.
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead)
                {
                    impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;

                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                    oHitStar star = new oHitStar();
                    star.Location = starLoc;
                    Core.GameObjects.AddGameObject(ref star, Layer);

                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    // Impacts always deal 1 damage, unlike swords, which use sDamage.
                    hp -= 1;
                    hit = true;

                    if (points > 0)
                    {
                        if (hp <= 0)
                        {
                            Game1.instance.currentScore += points;
                            Game1.instance.pointsToAddToScore += points;
                            Game1.instance.bossPoints += points;
                            pScoreItem item = new pScoreItem();
                            item.points = points;
                            item.Location = starLoc;

                            Core.GameObjects.AddGameObject(ref item, Layer);
                            points = 0;
                        }
                    }
                }
            }
        }

        #region Default Code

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
        /// Assigns the collection and layer before Initialize because Initialize spawns the impact
        /// on Layer. OldLocation is taken only after Initialize has run.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oBeholder> ParentCollection, cLayer Layer)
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
        /// Rewinds to the start-of-frame location so the collision pass can replay the frame's
        /// movement in CollisionStepMovement increments.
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
        /// Resolves overlap with solid and one-way tiles, repeating until a full scan makes no
        /// correction. It then runs object checks against each listed collection.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // The collision box offset to world coordinates.
            BoundingBox2D WorkingBox = new BoundingBox2D(ref CollisionBox, ref Location);

            if (this.ParentCollection.CollideWithTileMap && Layer.TileMap != null)
            {
                // Skips tile checks when the frame produced no movement.
                if (Location != OldLocation)
                {
                    cTileMap TileMap = Layer.TileMap;
                    cTileSet TileSet = TileMap.TileSet;

                    int TileWidth = TileSet.TileWidth;
                    int TileHeight = TileSet.TileHeight;

                    bool Resolved = false;

                    do
                    {
                        // Tile range covered by the box. The int cast truncates toward zero, and
                        // the bounds are then clamped to the map. For example, X1 = -3 with
                        // 16-wide tiles gives MinX 0.
                        int MinX = (int)WorkingBox.X1 / TileWidth;
                        int MinY = (int)WorkingBox.Y1 / TileHeight;
                        int MaxX = (int)WorkingBox.X2 / TileWidth;
                        int MaxY = (int)WorkingBox.Y2 / TileHeight;

                        if (MinX < 0)
                        {
                            MinX = 0;
                        }

                        if (MinY < 0)
                        {
                            MinY = 0;
                        }

                        if (MaxX >= TileMap.Width)
                        {
                            MaxX = TileMap.Width - 1;
                        }

                        if (MaxY >= TileMap.Height)
                        {
                            MaxY = TileMap.Height - 1;
                        }

                        // Room for one column plus one row of tiles. The shared Core.TilesToCheck
                        // buffer is replaced only when too small.
                        int PerimiterCount = (MaxY - MinY + 1) + (MaxX - MinX + 1);
                        if (Core.TilesToCheck.Length < PerimiterCount)
                        {
                            Core.TilesToCheck = new Point[PerimiterCount];
                        }

                        int TileCount = 0;

                        // Only the leading column is checked: MaxX when moving right, MinX when
                        // moving left.
                        if (CollisionStepMovement.X > 0)
                        {
                            for (int y = MinY; y <= MaxY; y++)
                            {
                                Core.TilesToCheck[TileCount++] = new Point(MaxX, y);
                            }
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int y = MinY; y <= MaxY; y++)
                            {
                                Core.TilesToCheck[TileCount++] = new Point(MinX, y);
                            }
                        }

                        // The leading row skips the corner tile the column already added. For
                        // example, moving right and down, the row runs from MinX to MaxX-1.
                        if (CollisionStepMovement.Y > 0)
                        {
                            for (int x = (CollisionStepMovement.X >= 0 ? MinX : MinX + 1); x <= (CollisionStepMovement.X <= 0 ? MaxX : MaxX - 1); x++)
                            {
                                Core.TilesToCheck[TileCount++] = new Point(x, MaxY);
                            }
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int x = (CollisionStepMovement.X >= 0 ? MinX : MinX + 1); x <= (CollisionStepMovement.X <= 0 ? MaxX : MaxX - 1); x++)
                            {
                                Core.TilesToCheck[TileCount++] = new Point(x, MinY);
                            }
                        }

                        Resolved = true;
                        // The loop stops at the first solid push. Resolved is then false, so the
                        // box is rebuilt and the range rescanned.
                        for (int i = 0; i < TileCount && Resolved != false; i++)
                        {
                            int GridX = Core.TilesToCheck[i].X;
                            int GridY = Core.TilesToCheck[i].Y;

                            if (TileMap.Map[GridX, GridY].TileID != cTileMap.BLANK_TILE)
                            {
                                eTileSolidity WorkingSolidity = TileSet.TileList[TileMap.Map[GridX, GridY].TileID].Solidity;

                                if (WorkingSolidity == eTileSolidity.Solid)
                                {
                                    float XPush;

                                    if (CollisionStepMovement.X > 0)
                                    {
                                        // Moving right, this is the negative distance from the
                                        // box's right edge back to the tile's left edge. Example:
                                        // 16-wide tiles, GridX 3, X2 50 gives -(50 - 48) = -2.
                                        XPush = -(WorkingBox.X2 - (GridX * TileWidth));
                                    }
                                    else {
                                        XPush = (((GridX + 1) * TileWidth) - WorkingBox.X1);
                                    }

                                    float YPush;

                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        YPush = -(WorkingBox.Y2 - (GridY * TileHeight));
                                    }
                                    else
                                    {
                                        YPush = (((GridY + 1) * TileHeight) - WorkingBox.Y1);
                                    }

                                    // Each push is measured in step lengths, and the axis needing
                                    // less rewinding wins. Example: XPush -2 with step X 4 gives
                                    // 0.5; YPush -6 with step Y 3 gives 2; so the push is on X.
                                    float XPushTime = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(XPush / CollisionStepMovement.X);
                                    float YPushTime = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(YPush / CollisionStepMovement.Y);

                                    // If the tile behind this one along Y is also solid, this tile
                                    // lies inside a wall face. The Y push is then ruled out so the
                                    // box slides along the seam instead of catching on it.
                                    if (CollisionStepMovement.X != 0)
                                    {
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            if (GridY - 1 >= 0 && TileMap.Map[GridX, GridY - 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity Check = TileSet.TileList[TileMap.Map[GridX, GridY - 1].TileID].Solidity;
                                                if (Check == eTileSolidity.Solid) YPushTime = float.MaxValue;
                                            }
                                        }
                                        else if (CollisionStepMovement.Y < 0)
                                        {
                                            if (GridY + 1 < TileMap.Height && TileMap.Map[GridX, GridY + 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity Check = TileSet.TileList[TileMap.Map[GridX, GridY + 1].TileID].Solidity;
                                                if (Check == eTileSolidity.Solid) YPushTime = float.MaxValue;
                                            }
                                        }
                                    }
                                    // Same rule on the other axis: a solid neighbour behind along
                                    // X rules out the X push.
                                    if (CollisionStepMovement.Y != 0)
                                    {
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            if (GridX - 1 >= 0 && TileMap.Map[GridX - 1, GridY].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity Check = TileSet.TileList[TileMap.Map[GridX - 1, GridY].TileID].Solidity;
                                                if (Check == eTileSolidity.Solid) XPushTime = float.MaxValue;
                                            }
                                        }
                                        else if (CollisionStepMovement.X < 0)
                                        {
                                            if (GridX + 1 < TileMap.Width && TileMap.Map[GridX + 1, GridY].TileID != cTileMap.BLANK_TILE)
                                            {
                                                eTileSolidity Check = TileSet.TileList[TileMap.Map[GridX + 1, GridY].TileID].Solidity;
                                                if (Check == eTileSolidity.Solid) XPushTime = float.MaxValue;
                                            }
                                        }
                                    }

                                    if (XPushTime < YPushTime)
                                    {
                                        // The bias moves the box slightly past the tile edge so it
                                        // does not start the next scan touching the tile.
                                        Location.X += XPush + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    }
                                    else
                                    {
                                        Location.Y += YPush + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    }

                                    Resolved = false;
                                    break;
                                }

                                // One-way tops stop only downward movement. The tile must be in
                                // the bottom row, and the box's bottom must have been at or above
                                // the tile top before this step.
                                if (WorkingSolidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && GridY == MaxY && WorkingBox.Y2 - CollisionStepMovement.Y <= GridY * TileHeight)
                                {
                                    // Interpolates back along the step to the X where the box
                                    // bottom crossed the tile top. The platform counts only if the
                                    // box overlapped the tile horizontally there.
                                    float XIntersect = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (WorkingBox.Y2 - (GridY * TileHeight));

                                    if (XIntersect + CollisionBox.X1 < (GridX + 1) * TileWidth && XIntersect + CollisionBox.X2 > GridX * TileWidth)
                                    {
                                        Location.Y = GridY * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                        Resolved = false;
                                    }
                                }
                            }
                        }

                        // Rebuilds the world box from the corrected Location before the next scan.
                        WorkingBox.Set(ref CollisionBox, ref Location);
                    } while (!Resolved);
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes)
                {
                    // Each collection in CollideWithObjectTypes tests this object on the same
                    // layer. Hits come back through Internal_Collide.
                    Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer<oBeholder>(ref this, ObjectIndex, LayerIndex);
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
        /// Records the start location, runs Update, then derives the per-step movement. On a
        /// teleport frame the start is reset to the new Location, so no movement is stepped.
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

            // Example: a frame move of (10, 0) with 4 collision steps gives (2.5, 0) per step.
            CollisionStepMovement = (Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Publishes Location as Display.LocalLocation before drawing. Draw reads it back.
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
