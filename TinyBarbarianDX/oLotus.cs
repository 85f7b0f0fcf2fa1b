/*
 * Runs a wall-mounted enemy that periodically sprays short-lived gas shots along its facing angle,
 * either on its own or while riding a rotating boulder. The framework calls Internal_Initialize
 * once, then each frame Internal_UpdateWithCollisions, which runs Update and splits the frame's
 * movement into substeps; Internal_CheckForCollisions then resolves the tile map and hands
 * contacts to Collide; Internal_Draw comes last. Initialize also spawns a companion oEnemyImpact
 * hitbox whose index is kept in myImpact; Update feeds it this object's location and flags it for
 * destruction together with the enemy. All other objects are reached through Game1.instance
 * collections by index, and the player is always read at index 0.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;

using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// A value type kept in a cGameObjectCollection; the framework drives it only through the
    /// Internal_ methods, and other code changes it through its collection's GameObjectsList.
    /// </summary>
    public struct oLotus : IGameObject<oLotus>
    {
        Quail2D.cSprite sprite;

        Quail2D.cSprite wings;

        /// <summary>
        /// Copied from Game1.instance.scale; every pixel distance, speed and box size below is
        /// multiplied by it.
        /// </summary>
        int scale;

        /// <summary>
        /// Starts at 3; a sword hit subtracts the sword's sDamage and an enemy impact subtracts 1.
        /// Any value at or below zero starts the death sequence in Update.
        /// </summary>
        public int hp; // Hit Points

        bool playerDead;
        bool handled;

        /// <summary>
        /// Seconds for this frame, used to advance hitTime, shotDelay and sprayDelay.
        /// </summary>
        float time;

        /// <summary>
        /// attackNum of the last sword swing that did damage, so one swing that overlaps for
        /// several frames hurts only once. Starts at -1.
        /// </summary>
        int hitNum;
        /// <summary>
        /// Same guard as hitNum, but for enemy impact attackNum values.
        /// </summary>
        int impactNum;

        /// <summary>
        /// True for 0.1 seconds after taking damage; while set, no attack starts and contact damage
        /// to the player, cat or bee is skipped.
        /// </summary>
        public bool hit;

        float alpha;

        /// <summary>
        /// Knockback passed to GetHit on contact and copied to the companion impact, (40, -60)
        /// times scale.
        /// </summary>
        Vector2 power; // Power of ball impact

        float cx;
        float cy; // used for circle movement
        float circleAngle;
        public float circleAngleSpeed;
        /// <summary>
        /// Overwritten with 48 * scale on every frame the enemy rides a boulder.
        /// </summary>
        public float radius;

        float angleAccel; // used for spiral attack movement
        float maxAngleSpeed; //

        public float startAngle; // set in editor, used with bounce sequence
        public float startSpeed; //

        public float moveSpeed;
        /// <summary>
        /// Counts up while hit is set; once it reaches 0.1 both hit and hitTime are reset.
        /// </summary>
        float hitTime; // how long the hit effect is
        public int facing;
        float maxFall; // The fastest rate a lotus can move in the y direction, used for "grounding"

        float resistX;
        float resistY;

        /// <summary>
        /// Set once hp drops to zero or below; blocks attacks, sword damage and impact damage from
        /// then on.
        /// </summary>
        bool dead;

        Vector2 playerLoc;
        /// <summary>
        /// Seconds since the last spray. Above 2 a spray can start; the boulder path sets it to 3
        /// to force one.
        /// </summary>
        float shotDelay; // how often attack

        bool needShot; // pass bullet info, was going to give a little delay, but decided against it. Kept so it's easy to implement later.

        /// <summary>
        /// Score for the kill, 50. Zeroed once paid so a later killing blow scores nothing more.
        /// </summary>
        int points;
        /// <summary>
        /// Reach given to each gas shot. Reset to 5 * fullPixel when a spray starts and raised by 2
        /// * scale per shot; with scale 2 that is 160, then 164, 168 and so on.
        /// </summary>
        float maxDist;


        public float vspeed; // up and down speed
        float hspeed; // left and right speed

        float gravity; // affector of vspeed

        /// <summary>
        /// Facing in degrees. It aims the spray, sets sprite rotation and places the wall check
        /// point behind the enemy.
        /// </summary>
        public float angle; // Direction in degrees

        /// <summary>
        /// Countdown between puffs inside one spray; each puff resets it to 0.045 seconds.
        /// </summary>
        float sprayDelay; // used for spraying attack

        /// <summary>
        /// Index of the companion hitbox in enemyImpactCollection.
        /// </summary>
        int myImpact;
        public int myBoulder; // Maintains reference to the Boulder this is attached to when hasBoulder is true.
        public bool hasBoulder; // If this lotus has an impact from the ball.
        /// <summary>
        /// Offset added to the boulder's lotusAngle, which fixes where on the boulder's circle this
        /// enemy sits.
        /// </summary>
        public int myBoulderAngle;

        cGameObjectCollection<oLotus> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Location at the start of the frame. Internal_PrepareForCollision rewinds to it so the
        /// move can be replayed in substeps.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// One substep of this frame's movement: the total move divided by
        /// Core.NumberOfCollisionSteps.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// When set, the next Internal_UpdateWithCollisions treats the frame's move as no movement,
        /// so a jump in position is not swept through tiles.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        /// <summary>
        /// Sprite bounds, refreshed at the end of Update and used for the off-screen test.
        /// </summary>
        public BoundingBox2D BoundingBox;
        /// <summary>
        /// Box relative to Location, used for contacts and tile collision.
        /// </summary>
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// Sets starting stats and spawns the companion hitbox. Location and Layer must already be
        /// set, because the hitbox is placed and layered from them.
        /// </summary>
        void Initialize()
        {
            // Create Image Obj
            sprite = default(cSprite);
            // Loads the sprite from the lotus sheet. Update relies on sequence 0 as idle, 1 as
            // spray and 2 as death.
            sprite.Init(Game1.instance.lotus, 0, 0, 0);
            points = 50;
            
            alpha = 3;

            scale = Game1.instance.scale;

            hitNum = -1;
            impactNum = -1;

            hp = 3;

            power.Y = -60 * scale;
            power.X = 40 * scale;

            resistX = -10 * scale;
            resistY = -30 * scale;

            gravity = 500 * scale;
            maxFall = 400 * scale;

            // A 24 by 24 pixel box centred on Location before scaling.
            CollisionBox = new BoundingBox2D(-12*scale, -12*scale, 12*scale, 12*scale); // used for player collision detection

            // The companion hitbox is configured through enemyImpactCollection at the returned
            // index, getting the same collision box and knockback as this enemy.
            oEnemyImpact o = new oEnemyImpact();
            o.Location = new Vector2(this.Location.X, this.Location.Y);

            myImpact = Core.GameObjects.AddGameObject(ref o, this.Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = this.CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = this.power;

            // Stores the hitbox's own index as its id so Collide can skip impacts from this
            // enemy's own hitbox.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = this.myImpact;
        }

        /// <summary>
        /// Per-frame logic in this order: hit timer, death, attack start, spray puffs, wall check,
        /// boulder riding, hitbox sync, sprite update. shotDelay and hp written late in one frame
        /// are acted on in the next.
        /// </summary>
        void Update()
        {
            time = Core.TimeElapsed;
            handled = false;
            // 16 source pixels at the current scale; with scale 2 this is 32.
            float fullPixel = scale * 16;
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }
            if (hit)
            {
                hitTime += time;

                if (hitTime >= .1f)
                {
                    hit = false;
                    hitTime = 0;
                }
            }

            if (hp <= 0)
            {              
                // Go to death sequence
                dead = true;
                
                // Sequence 2 is death. Checking it makes the feathers spawn only on the first dead
                // frame.
                if (sprite.AnimationSequence != 2)
                {
                    sprite.RunAnimation(2);

                    // Three feathers with a random angle of 0 to 359, a speed of 20 to 40 times
                    // scale, and a 50% chance of a horizontal flip.
                    for (int i = 0; i < 3; i++)
                    {
                        pFeather o = new pFeather();
                        o.lotus = true;
                        o.Location = this.Location;
                        o.startAngle = Core.RandomFloat(0, 359);
                        o.startSpeed = Core.RandomFloat(20, 40) * scale;
                        int index = Core.GameObjects.AddGameObject(ref o, this.Layer);
                        Game1.instance.featherCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50);
                    }
                }
                // Destroy is set only after the death animation ends, so it plays out in full.
                if (!sprite.IsAnimating())
                {
                    Destroy = true;

                }
            }

            playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;

            //Determine attack sequence
            if (!hit && !dead)
            {
                // An attack can only start while IsOffScreen, given a -100 margin, reports the
                // enemy as on screen.
                if (!Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, -100))
                {
                    if (sprite.AnimationSequence == 0)
                    {
                        // Boulder riders do not build up shotDelay here except on level
                        // "cliff_I2"; elsewhere the boulder block below sets it directly.
                        if (!hasBoulder || Game1.instance.currentLevelName == "cliff_I2")
                        {
                            shotDelay += time;
                        }
                        if (shotDelay > 2)
                        {
                            // Waits for idle frame 0 so the spray animation starts cleanly;
                            // shotDelay keeps growing until then.
                            if (sprite.AnimationFrame == 0)
                            {
                                sprite.RunAnimation(1);
                                needShot = true;
                                shotDelay = 0;
                                maxDist = 5 * fullPixel;
                            }
                        }
                    }
                }

                if (sprite.AnimationSequence == 1)
                {
                    sprayDelay -= time;
                    // Puffs are emitted only on spray frames 2 to 4, one every 0.045 seconds.
                    if (sprite.AnimationFrame >= 2 && sprite.AnimationFrame <=4)
                    { 
                        if (sprayDelay <= 0)
                        {
                            // Muzzle point 28 * scale along angle; at angle 0 it is (X + 28 *
                            // scale, Y).
                            Vector2 gunLoc = new Vector2(this.Location.X + (float)Math.Cos(MathHelper.ToRadians(this.angle)) * 28*scale, this.Location.Y + (float)Math.Sin(MathHelper.ToRadians(this.angle)) * 28 *scale);
                            oGasShot o = new oGasShot();
                            // Off "cliff_I2", a boulder rider fires from a fixed point 4 *
                            // fullPixel right of the boulder centre at angle 0, faster and 3 *
                            // fullPixel further than a free enemy, whatever its own angle.
                            if (hasBoulder && Game1.instance.currentLevelName != "cliff_I2")
                            {
                                o.Location = new Vector2(Game1.instance.chaseBoulderCollection.GameObjectsList[myBoulder].Location.X + 3*fullPixel + fullPixel, Game1.instance.chaseBoulderCollection.GameObjectsList[myBoulder].Location.Y);
                                o.angle = 0;
                                o.speed = 300 * scale;
                                o.maxDist = maxDist + 3 * fullPixel;
                            }
                            else
                            {
                                 // Free enemies fire from the muzzle with up to one scaled pixel
                                 // of jitter on each axis.
                                 o.Location = new Vector2(gunLoc.X + Core.RandomFloat(-1, 1) * scale, gunLoc.Y + Core.RandomFloat(-1, 1) * scale);
                                 o.angle = this.angle;
                                 o.speed = 250 * scale;

                                 o.maxDist = maxDist;
                            }
                            o.sheet = Game1.instance.objects16x16;
                            o.spriteSeq = 62;
                            o.sprite.TintColor.A = 200;
                            o.power = new Vector2(40 * scale, -50 * scale);
                            o.CollisionBox = new BoundingBox2D(-3 * scale, -3 * scale, 3 * scale, 3 * scale);

                            Core.GameObjects.AddGameObject(ref o, this.Layer);

                            

                            sprayDelay = 0.045f;

                            maxDist += 2*scale;
                        }
                    }

                }
                // When the spray animation finishes, the enemy returns to idle sequence 0, which
                // lets shotDelay count again.
                if (sprite.AnimationSequence == 1 && !sprite.IsAnimating())
                {
                    sprite.RunAnimation(0);
                }
            }

            
            if (!hasBoulder)
            {
                // Samples the point 3 * scale pixels behind the enemy, opposite its facing. If
                // that tile is not solid the enemy loses its anchor and dies. hp is set after the
                // death block has already run, so death starts next frame.
                Vector2 check = new Vector2(this.Location.X + (float)Math.Cos(MathHelper.ToRadians(this.angle)) * -3 * scale, this.Location.Y + (float)Math.Sin(MathHelper.ToRadians(this.angle)) * -3 * scale);
                if (!Layer.IsTileSolid((int)(check.X), (int)(check.Y)))
                {
                    hp = 0;
                }
            }

            //Move with boulder
            if (hasBoulder)
            {
                // Places the enemy on a circle of radius 48 * scale around the boulder at angle
                // lotusAngle + myBoulderAngle.
                radius = 48 * scale;
                float boulderAngle = Game1.instance.chaseBoulderCollection.GameObjectsList[myBoulder].lotusAngle;
                this.Location = new Vector2(Game1.instance.chaseBoulderCollection.GameObjectsList[myBoulder].Location.X + (float)Math.Cos(MathHelper.ToRadians(boulderAngle + myBoulderAngle)) * radius,
                    Game1.instance.chaseBoulderCollection.GameObjectsList[myBoulder].Location.Y + (float)Math.Sin(MathHelper.ToRadians(boulderAngle + myBoulderAngle)) * radius);

                angle = boulderAngle + myBoulderAngle;
                // Wraps the angle into 0 to 359 for any input down to -360; for example -30
                // becomes 330.
                angle = (angle + 360) % 360;

                // While the boulder's shotTime is at or below zero, an enemy whose angle has swung
                // past 345 claims the shot. It sets shotDelay above the 2 second threshold and
                // sets the boulder's shotTime to 1.5, which shuts this branch for every rider of
                // that boulder while it stays positive.
                if (Game1.instance.currentLevelName != "cliff_I2" && Game1.instance.chaseBoulderCollection.GameObjectsList[myBoulder].shotTime <= 0)
                {
                    if (angle > 345 || angle < 0)
                    {
                        shotDelay = 3.0f;
                        Game1.instance.chaseBoulderCollection.GameObjectsList[myBoulder].shotTime = 1.5f;
                    }
                }
            }

            // Destroy hitbox
            if (Destroy)
            {
                // The companion hitbox goes away with this enemy.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }
            
            // Tell hitbox the target
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = this.Location;
            

            sprite.SpriteTransform.Rotation = angle;

            sprite.TintColor = new Color(1, 1, 1, alpha);

            sprite.Update();

            // Bounds must be refreshed after the sprite update so the next off-screen test and
            // collision pass see the current frame.
            sprite.SetBoundingBox(ref BoundingBox); // update bounding box, necessary
        }


        void Draw()
        {

            sprite.Draw();

        }

        /// <summary>
        /// Runs when another object touches this one. The other object's runtime type decides the
        /// case, and ObjectIndex indexes that type's collection in Game1.instance.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            // handled is cleared at the start of every Update.
            if (handled)
                return;

            if (GameObject.GetType() == typeof(oSwordBox))
            {
                // A sword hurts only when the box is hurtful, the swing is new, the enemy is alive
                // and not riding a boulder, so boulder riders ignore the sword.
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful  && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead && !hasBoulder)
                {
                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                    // Hit effects are placed at the point GetStarLoc picks from both boxes.
                    Vector2 loc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, this.Location,
                        Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);

                    oHitStar o = new oHitStar();
                    o.Location = loc;

                    Core.GameObjects.AddGameObject(ref o, this.Layer);

                    // For cool lotus bullet effect
                    oGasShot com = new oGasShot();
                    com.Location = new Vector2(loc.X + Core.RandomFloat(-1, 1) * scale, loc.Y + Core.RandomFloat(-1, 1) * scale);
                    com.angle = this.angle;
                    com.speed = 250 * scale;
                    com.maxDist = 0;
                    com.sheet = Game1.instance.objects16x16;
                    com.spriteSeq = 62;
                    com.sprite.TintColor.A = 200;
                    com.power = new Vector2(40 * scale, -50 * scale);
                    com.CollisionBox = new BoundingBox2D(-3 * scale, -3 * scale, 3 * scale, 3 * scale);

                    Core.GameObjects.AddGameObject(ref com, this.Layer);

                    sprayDelay = .045f;

                    for (int i = 0; i < 3; i++)
                    {
                        pFeather o2 = new pFeather();
                        o2.lotus = true;
                        o2.Location = loc;
                        o2.startAngle = Core.RandomFloat(0, 359);
                        o2.startSpeed = Core.RandomFloat(20, 40) * scale;
                        int index = Core.GameObjects.AddGameObject(ref o2, this.Layer);
                        Game1.instance.featherCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50);
                    }
                                        

                    this.hit = true;
                    // Damage comes from the sword, and hitSomething tells the sword box it
                    // connected.
                    hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    // Score is paid once, on the blow that takes hp to zero or below. It is added
                    // to three totals and shown by a pScoreItem at the hit point.
                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;
                        pScoreItem po = new pScoreItem();
                        po.points = points;
                        po.Location = loc;
                        Core.GameObjects.AddGameObject(ref po, this.Layer);
                        points = 0;
                    }
                }
            }
            
            if(GameObject.GetType() == typeof(oTinyB))
            {
                // Contact hurts the player only when this enemy is alive and out of its hit flash,
                // and the player is not invincible, already hit or dead.
                if (!this.hit && this.hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit
                    && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, this.Location);
                }
            }
            
            if (GameObject.GetType() == typeof(oCat))
            {
                // The cat is hurt only while its ride flag is set; the bee below follows the same
                // rule.
                if(!this.hit && this.hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, this.Location);
                }
            }
            
            if (GameObject.GetType() == typeof(oBee))
            {
                if (!this.hit && this.hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, this.Location);
                }
            }
            if (GameObject.GetType() == typeof(oEnemyImpact))
            {
                // Another enemy's impact hurts only when it is hurtful, its attackNum is new, it
                // is not this enemy's own hitbox, this enemy's own hitbox is not hurtful at that
                // moment, and the enemy is alive. It costs a flat 1 hp and spawns no feathers.
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum &&
                    Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead)
                {
                    impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
                    Vector2 loc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, this.Location,
                        Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);

                    oHitStar o = new oHitStar();
                    o.Location = loc;

                    Core.GameObjects.AddGameObject(ref o, this.Layer);

                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    hp -= 1;
                    hit = true;

                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;
                        pScoreItem po = new pScoreItem();
                        po.points = points;
                        po.Location = loc;
                        Core.GameObjects.AddGameObject(ref po, this.Layer);
                        points = 0;
                    }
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

        /// <summary>
        /// Framework setup. PrevObjectIndex starts at -1, and Teleport is set so the first frame's
        /// position is not swept. Initialize runs before OldLocation is taken so it matches the
        /// starting Location.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oLotus> ParentCollection, cLayer Layer)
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
        /// Rewinds to the start-of-frame position; Internal_DoCollisionStepMovement then adds one
        /// CollisionStepMovement per substep, each followed by a collision check.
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
        /// Pushes the world-space box out of solid tiles for the current substep, then runs the
        /// object-type checks. Tile work is skipped when the collection ignores tiles, the layer
        /// has no map, or the object has not moved.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D box = new BoundingBox2D(ref CollisionBox, ref Location);

            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap map = Layer.TileMap;
                cTileSet tileSet = map.TileSet;
                int tileWidth = tileSet.TileWidth;
                int tileHeight = tileSet.TileHeight;
                bool resolved = false;

                // Each push moves the box, so the covered tiles are gathered again until a full
                // pass makes no correction.
                while (!resolved)
                {
                    int left = (int)box.X1 / tileWidth;
                    int top = (int)box.Y1 / tileHeight;
                    int right = (int)box.X2 / tileWidth;
                    int bottom = (int)box.Y2 / tileHeight;

                    // Clamps the tile range to the map so tile indexes stay in bounds.
                    if (left < 0)
                        left = 0;
                    if (top < 0)
                        top = 0;
                    if (right >= map.Width)
                        right = map.Width - 1;
                    if (bottom >= map.Height)
                        bottom = map.Height - 1;

                    // At most one column plus one row of tiles is checked. The shared
                    // Core.TilesToCheck buffer grows only when too small.
                    int needed = (bottom - top + 1) + (right - left + 1);
                    if (Core.TilesToCheck.Length < needed)
                        Core.TilesToCheck = new Point[needed];

                    // Collect the leading edge tiles in the direction of movement
                    int count = 0;
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int y = top; y <= bottom; y++)
                            Core.TilesToCheck[count++] = new Point(right, y);
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int y = top; y <= bottom; y++)
                            Core.TilesToCheck[count++] = new Point(left, y);
                    }

                    // When moving on both axes, the corner tile is already in the column, so the
                    // row skips it. Moving right and down gives the right column from top to
                    // bottom, plus the bottom row from left to right - 1.
                    int firstX = CollisionStepMovement.X >= 0 ? left : left + 1;
                    int lastX = CollisionStepMovement.X <= 0 ? right : right - 1;
                    if (CollisionStepMovement.Y > 0)
                    {
                        for (int x = firstX; x <= lastX; x++)
                            Core.TilesToCheck[count++] = new Point(x, bottom);
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int x = firstX; x <= lastX; x++)
                            Core.TilesToCheck[count++] = new Point(x, top);
                    }

                    resolved = true;
                    for (int t = 0; t < count && resolved; t++)
                    {
                        int tileX = Core.TilesToCheck[t].X;
                        int tileY = Core.TilesToCheck[t].Y;

                        if (map.Map[tileX, tileY].TileID == cTileMap.BLANK_TILE)
                            continue;

                        eTileSolidity solidity = tileSet.TileList[(int)map.Map[tileX, tileY].TileID].Solidity;

                        if (solidity == eTileSolidity.Solid)
                        {
                            // Signed distance to push out through the face facing the motion.
                            // Moving right into tileX 5 with 16-pixel tiles and box.X2 at 83 gives
                            // pushX = -(83 - 80) = -3.
                            float pushX = CollisionStepMovement.X > 0 ? -(box.X2 - tileX * tileWidth) : (tileX + 1) * tileWidth - box.X1;
                            float pushY = CollisionStepMovement.Y > 0 ? -(box.Y2 - tileY * tileHeight) : (tileY + 1) * tileHeight - box.Y1;

                            // Number of substeps needed to back out on each axis. The smaller one
                            // marks the face that was crossed first; a zero step on an axis rules
                            // that axis out.
                            float timeX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(pushX / CollisionStepMovement.X);
                            float timeY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(pushY / CollisionStepMovement.Y);

                            // Ignore faces shared with a neighbouring solid tile
                            if (CollisionStepMovement.X != 0)
                            {
                                if (CollisionStepMovement.Y > 0)
                                {
                                    if (tileY - 1 >= 0 && map.Map[tileX, tileY - 1].TileID != cTileMap.BLANK_TILE
                                        && tileSet.TileList[(int)map.Map[tileX, tileY - 1].TileID].Solidity == eTileSolidity.Solid)
                                        timeY = float.MaxValue;
                                }
                                else if (CollisionStepMovement.Y < 0)
                                {
                                    if (tileY + 1 < map.Height && map.Map[tileX, tileY + 1].TileID != cTileMap.BLANK_TILE
                                        && tileSet.TileList[(int)map.Map[tileX, tileY + 1].TileID].Solidity == eTileSolidity.Solid)
                                        timeY = float.MaxValue;
                                }
                            }
                            if (CollisionStepMovement.Y != 0)
                            {
                                if (CollisionStepMovement.X > 0)
                                {
                                    if (tileX - 1 >= 0 && map.Map[tileX - 1, tileY].TileID != cTileMap.BLANK_TILE
                                        && tileSet.TileList[(int)map.Map[tileX - 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                                        timeX = float.MaxValue;
                                }
                                else if (CollisionStepMovement.X < 0)
                                {
                                    if (tileX + 1 < map.Width && map.Map[tileX + 1, tileY].TileID != cTileMap.BLANK_TILE
                                        && tileSet.TileList[(int)map.Map[tileX + 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                                        timeX = float.MaxValue;
                                }
                            }

                            // Pushes out along the chosen axis, plus a small bias away from the
                            // tile, so the box ends just clear of it.
                            if (timeX < timeY)
                                Location.X += pushX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            else
                                Location.Y += pushY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                            // Any push restarts the pass with a rebuilt box.
                            resolved = false;
                            break;
                        }

                        // A one-way tile stops the box only when it moves down, the tile is in the
                        // bottom row, and the box bottom was at or above the tile top before this
                        // substep.
                        if (solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && tileY == bottom
                            && box.Y2 - CollisionStepMovement.Y <= tileY * tileHeight)
                        {
                            // Interpolates the X position at the moment the box bottom crossed the
                            // tile top. The landing counts only if the box overlaps the tile
                            // horizontally at that point.
                            float crossX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (box.Y2 - tileY * tileHeight);
                            if (crossX + CollisionBox.X1 < (tileX + 1) * tileWidth && crossX + CollisionBox.X2 > tileX * tileWidth)
                            {
                                // Sets the box bottom on the tile top, less the bias.
                                Location.Y = tileY * tileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                resolved = false;
                            }
                        }
                    }

                    box.Set(ref CollisionBox, ref Location);
                }
            }

            // Passes this object by reference to each collection type it is set to collide with,
            // for that layer's contact check.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type type in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[type].CollisionCheckOnLayer<oLotus>(ref this, ObjectIndex, LayerIndex);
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
        /// Saves the start position, runs Update, then derives the substep. If Update moved the
        /// enemy by (12, 0) with 4 collision steps, CollisionStepMovement is (3, 0). A pending
        /// Teleport resets OldLocation so the step is zero.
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
