/*
 * Defines a grub enemy that patrols the tile map, turning at walls and ledges, and becomes a
 * tumbling projectile when knocked back by a sword box or by another enemy's hurtful impact. It
 * can also start as a bullet that flies along an angle until it meets a tile. Initialize creates a
 * companion oEnemyImpact and keeps its index in myImpact. Each Update writes the grub's location,
 * hurtful flag and destroy flag into that impact. The Internal_ methods are the engine interface:
 * Internal_UpdateWithCollisions records the old location and splits the frame's movement into
 * collision steps, and Internal_CheckForCollisions pushes the box out of solid tiles and passes
 * the grub to the other object collections for contact checks.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Quail2D;

#endregion

namespace TinyBarbarianDX
{
    public struct oGrub : IGameObject<oGrub>
    {
        #region Declarations

        cSprite sprite;
        public bool green;
        /// <summary>
        /// Multiplier for every tuning value set in Initialize. It is 3, so the collision box,
        /// speeds, gravity and knockback are all three times their base numbers.
        /// </summary>
        int scale;
        public int hp;
        bool playerDead;
        bool handled;
        float time;
        /// <summary>
        /// attackNum of the last sword swing that landed. It starts at -1 so the first swing always
        /// counts, and later it keeps one swing from hitting more than once.
        /// </summary>
        int hitNum;
        /// <summary>
        /// Same role as hitNum, but for enemy impacts.
        /// </summary>
        int impactNum;
        public bool hit;
        /// <summary>
        /// Opacity used for the sprite tint. It starts at 3 and only drops after death, at 0.1 per
        /// second, so Destroy is set about 30 seconds after hp reaches zero.
        /// </summary>
        float alpha;
        /// <summary>
        /// Knockback that the grub deals. On contact it goes to the player, cat or bee, and
        /// Initialize copies it to the companion impact. With scale 3 it is (120, -180).
        /// </summary>
        Vector2 power;
        int points;
        float walkSpeed;
        public int facing;
        float turnTime;
        float maxFall;
        /// <summary>
        /// Added to incoming knockback. The X part is applied in the push direction and reduces a
        /// positive push, and the Y part adds extra upward speed.
        /// </summary>
        float resistX;
        float resistY;
        bool jump;
        bool dead;
        public float vspeed;
        float hspeed;
        float gravity;
        /// <summary>
        /// Index of this grub's own oEnemyImpact in enemyImpactCollection. Every frame it is used
        /// to drive that object, and it lets Collide ignore the grub's own impact.
        /// </summary>
        int myImpact;
        /// <summary>
        /// When set, the grub is destroyed once it is off-screen and has lived more than 8 seconds.
        /// </summary>
        public bool spawn;
        public float totalTime;
        /// <summary>
        /// While true, the grub ignores walking physics and moves straight along angle at speed.
        /// </summary>
        public bool isBullet;
        public float speed;
        public float angle;

        cGameObjectCollection<oGrub> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Location at the start of the current frame. Internal_PrepareForCollision restores it so
        /// the frame's movement can be replayed in collision steps.
        /// </summary>
        Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        #endregion

        /// <summary>
        /// Location and Layer must be set before this runs, because the initial facing and the
        /// companion impact's position are both taken from Location.
        /// </summary>
        void Initialize()
        {
            sprite = default(cSprite);
            // Uses the sprite sheet held by the game instance, starting at offset zero and
            // animation 0.
            sprite.Init(Game1.instance.sideWinder, 0f, 0f, 0);
            alpha = 3f;
            scale = 3;

            hitNum = -1;
            impactNum = -1;
            hp = 1;

            points = 25;

            // Derived values for scale 3: power (120, -180), resistX -30, resistY -90, gravity
            // 1500, maxFall 1200, walkSpeed 75.
            power.Y = -60 * scale;
            power.X = 40 * scale;
            resistX = -10 * scale;
            resistY = -30 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;
            walkSpeed = 25 * scale;

            // Starts at +1 when the player (element 0 of tinyBCollection) is to the left of the
            // grub, and -1 otherwise.
            facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? 1 : -1;
            // The box is relative to Location, which sits at the bottom centre. It spans x -18..18
            // and y -24..0, so the grub's feet rest on Location.Y.
            CollisionBox = new BoundingBox2D(-6 * scale, -8 * scale, 6 * scale, 0);
            oEnemyImpact impact = default(oEnemyImpact);
            impact.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject<oEnemyImpact>(ref impact, Layer);
            // The new impact is set up through its index in the collection, giving it the same box
            // and knockback as the grub.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }

        /// <summary>
        /// The first of the hit, dead and walking branches that matches runs; the bullet block runs
        /// after them on its own. Movement is integrated at the end only when the grub is not a
        /// bullet.
        /// </summary>
        void Update()
        {
            time = Core.TimeElapsed;
            totalTime += time;
            handled = false;

            if (Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
            {
                // && binds before ||. So the grub is destroyed if it is a spawned grub older than
                // 8 seconds, or if it lies left of x 0 or right of the map width in pixels (tiles
                // of 16 times scale). Each test applies only while it is off-screen with a 50
                // margin.
                if (totalTime > 8 && spawn || Location.X < 0 || Location.X > Layer.TileMap.Width * 16 * scale)
                {
                    Destroy = true;
                }
            }

            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            { playerDead = true; }

            turnTime -= time;

            // Knocked-back state: the grub bounces off floor, ceiling and walls, losing speed,
            // until it settles.
            if (hit)
            {
                // Floor contact while falling or still. A landing at vspeed 600 (above 390)
                // bounces up at -300. The next landing at 300 stops vertical motion and clears
                // hit.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) && vspeed >= 0)
                {
                    if (vspeed > 130 * scale)
                    { vspeed = -vspeed * 0.5f; }
                    else
                    { vspeed = 0; hit = false; }

                    // Horizontal speed halves on each floor contact while its size is above 120.
                    // Otherwise it stops and hit is cleared, so a slow slide ends the tumble even
                    // while the grub is still bouncing.
                    if (hspeed > 40 * scale || hspeed < -40 * scale)
                    { hspeed = hspeed * 0.5f; }
                    else
                    { hspeed = 0; hit = false; }
                }
                else vspeed += gravity * time;

                // Knockback grows with rightward tumbling speed, with 120 as the floor.
                if (hspeed > 40 * scale)
                { power.X = hspeed; }
                else
                { power.X = 40 * scale; }

                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0))
                {
                    if (vspeed < 0)
                        vspeed = -vspeed;
                }
                // Checks the tile column just past the edge the grub is moving toward. Hitting a
                // wall at hspeed 300 gives -150 and lifts vspeed by 150. Below 40 (this threshold
                // is not scaled) the grub simply stops.
                if ((Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0) ||
                    (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0))
                {
                    if (Math.Abs(hspeed) >= 40)
                    {
                        hspeed = -hspeed * 0.5f;
                        vspeed -= Math.Abs(hspeed);
                    }
                    else
                    { hspeed = 0; }
                }

                // The companion impact is harmful only while the grub slides faster than 300. That
                // lets a flying grub knock down other enemies.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                if (Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                    // When travel is mostly horizontal, facing is set opposite to the direction of
                    // travel, so the sprite shows it being thrown backward.
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(1);

                        if (hspeed < 0)
                            facing = 1;
                        else facing = -1;
                    }
                }
                else
                    sprite.RunAnimation(1);

                // hit was cleared on this frame's landing, so the grub returns to walking toward
                // the player and its impact is disarmed.
                if (!hit)
                {
                    vspeed = 0;
                    facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }

            else if (hp <= 0)
            {
                dead = true;
                // Starts the death animation only once, so it is not restarted every frame.
                if (sprite.AnimationSequence != 2)
                    sprite.RunAnimation(2);

                hspeed = 0;
                alpha -= 0.1f * time;

                if (alpha <= 0)
                { Destroy = true; }
            }

            else if (!isBullet)
            {
                // Restores the base knockback that the tumbling branch may have raised.
                power.X = 40 * scale;

                if (turnTime > 0)
                    turnTime -= time;

                // On the ground the grub walks at walkSpeed times facing (75 or -75). In the air
                // it falls and jump is set.
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed >= 0) && vspeed >= 0)
                {
                    vspeed = 0;
                    hspeed = walkSpeed * facing;
                    jump = false;

                }
                else { vspeed += gravity * time; jump = true; }

                // Probes 2*scale (6 px) beyond the leading edge. The probe stops 3 px above the
                // feet so the floor tile under the grub does not count as a wall.
                if (Layer.IsTileColumnSolid(Location.X + ((facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + (2 * scale * facing)), Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3))
                { facing *= -1; }

                // Ledge check: the tile one step ahead and just below the feet is not solid. The
                // grub turns only when standing and after the 0.45 s cooldown, so it does not flip
                // back and forth at an edge.
                if (!Layer.IsTileSolid((int)Location.X + (facing * (2 * scale)), (int)Location.Y + 1, true) && turnTime <= 0 && vspeed == 0)
                { facing *= -1; turnTime = 0.45f; }

                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0))
                {
                    if (vspeed < 0)
                        vspeed = -vspeed;
                }
                if (!hit && !dead)
                    sprite.RunAnimation(0);
            }

            if (isBullet)
            {
                // Angle is in degrees. 0 moves toward +X and 90 toward +Y. hspeed and vspeed are
                // filled in so the grub has momentum to carry into the hit state.
                hspeed = (float)(Math.Cos(MathHelper.ToRadians(angle))) * speed;
                vspeed = (float)(Math.Sin(MathHelper.ToRadians(angle))) * speed;

                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, true))
                {
                    // The floor only stops the bullet after 0.4 s in flight, so a shot fired near
                    // the ground is not caught at once. It then tumbles, keeping two thirds of its
                    // horizontal speed and bouncing vertically at 1/1.15 of its speed.
                    if (totalTime > 0.4f)
                    {
                        hit = true;
                        hspeed /= 1.5f;
                        vspeed = -vspeed / 1.15f;
                        isBullet = false;
                    }
                }
                else if (Layer.IsTileColumnSolid(Location.X +
                    (hspeed > 0 ? CollisionBox.X2 : CollisionBox.X1) + (2 * scale * (hspeed > 0 ? 1 : -1)),
                    Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3))
                {
                    // Wall contact needs only 0.2 s of flight. Both velocity components reverse
                    // and shrink, so the grub rebounds away from the wall.
                    if (totalTime > 0.2f)
                    {
                        hit = true;
                        hspeed = -hspeed / 1.5f;
                        vspeed = -vspeed / 1.25f;
                        isBullet = false;
                    }
                }
                else
                {
                    Location.X += (float)(Math.Cos(MathHelper.ToRadians(angle))) * speed * time;
                    Location.Y += (float)(Math.Sin(MathHelper.ToRadians(angle))) * speed * time;
                }
            }

            if (!isBullet)
            {
                // Facing +1 draws the sprite mirrored.
                if (facing == 1)
                    sprite.HorzFlip = true;
                else sprite.HorzFlip = false;

                if (vspeed > maxFall)
                { vspeed = maxFall; }

                Location.X += hspeed * time;
                Location.Y += vspeed * time;
            }

            // The companion impact follows the grub and is destroyed with it. Without this it
            // would stay in the collection after the grub is gone.
            if (Destroy) { Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true; }
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            sprite.TintColor = new Color(1f, 1f, 1f, alpha);
            sprite.Update();
            // The sprite's bounds become BoundingBox, which the off-screen test uses on the next
            // frame.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        void Draw()
        {
            sprite.Draw();
        }

        /// <summary>
        /// Runs once for each contact with another object, and each branch handles one type. Sword
        /// and impact contacts can both apply in the same call; the later one overwrites the
        /// velocity.
        /// </summary>
        void Collide<T>(ref T GameObject, int ObjectIndex) where T : struct, IGameObject<T>
        {
            if (handled)
                return;

            // A sword contact counts only while the swing is hurtful, has an attackNum not yet
            // taken, and the grub is alive.
            if (GameObject.GetType() == typeof(oSwordBox) &&
                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful &&
                hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && 
                !dead)
            {
                // The push direction comes from the player's position, not the sword's. For
                // example, with sword power.X 200 and the grub right of the player, hspeed = 200 -
                // 30 = 170, moving it away.
                hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X *
                (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1) + resistX *
                (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                Vector2 StarLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,
                                                            Location,
                                                            Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox,
                                                            CollisionBox);
                oHitStar star = default(oHitStar);
                star.Location = StarLoc;
                Core.GameObjects.AddGameObject<oHitStar>(ref star, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);
                hit = true;
                // Being struck ends bullet flight, so the grub falls under tumbling physics from
                // here.
                isBullet = false;
                hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                // points is zeroed after being paid out, so a grub that is struck again after
                // dying does not score twice.
                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;
                    pScoreItem scoreItem = default(pScoreItem);
                    scoreItem.points = points;
                    scoreItem.Location = StarLoc;
                    Core.GameObjects.AddGameObject<pScoreItem>(ref scoreItem, Layer);
                    points = 0;
                }
            }

            // Touching a walking, living grub hurts the player, unless the player is invincible,
            // already hit or dead.
            if (GameObject.GetType() == typeof(oTinyB) &&
                !hit && hp > 0 &&
                !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible &&
                !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit &&
                !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
            {
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
            // Cats and bees are hurt only while their ride flag is set.
            if (GameObject.GetType() == typeof(oCat) &&
                !hit && hp > 0 &&
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
            if (GameObject.GetType() == typeof(oBee) &&
                !hit && hp > 0 &&
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            // Another enemy's hurtful impact knocks this grub back, but not its own impact. The
            // same happens if this grub's impact is armed: a grub flying fast is not knocked
            // around by others.
            if (GameObject.GetType() == typeof(oEnemyImpact) && 
                 Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful &&
                 impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum &&
                 Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact &&
                 !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful &&
                 !dead)
            {
                // The push direction here comes from the impact's position. Each impact hit costs
                // exactly 1 hp.
                hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X *
                (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1) + resistX *
                (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1);
                vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;

                Vector2 StarLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location,
                                                            Location,
                                                            Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox,
                                                            CollisionBox);
                oHitStar star = default(oHitStar);
                star.Location = StarLoc;
                Core.GameObjects.AddGameObject<oHitStar>(ref star, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);
                hp -= 1;
                hit = true;
                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;
                    pScoreItem scoreItem = default(pScoreItem);
                    scoreItem.points = points;
                    scoreItem.Location = StarLoc;
                    Core.GameObjects.AddGameObject<pScoreItem>(ref scoreItem, Layer);
                    points = 0;
                }
            }
        }

        #region Engine Interface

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
        /// Teleport starts true so the first frame's move from the spawn point is not swept through
        /// tiles.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oGrub> ParentCollection, cLayer Layer)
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

        public void Internal_PrepareForCollision()
        {
            // Rewinds to the frame's starting position so the movement can be replayed one
            // CollisionStepMovement at a time.
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        /// <summary>
        /// Resolves overlap with solid and one-way tiles after a collision step, then passes the
        /// grub to each collection it is set to collide with.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // The collision box moved into world coordinates at the current Location.
            BoundingBox2D box = new BoundingBox2D(ref CollisionBox, ref Location);

            // Runs only when the grub moved this frame and the layer has a tile map.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap tileMap = Layer.TileMap;
                cTileSet tileSet = tileMap.TileSet;
                int tileWidth = tileSet.TileWidth;
                int tileHeight = tileSet.TileHeight;
                bool resolved = false;

                // Each pass fixes at most one tile and rescans with the moved box, until a pass
                // makes no push.
                while (!resolved)
                {
                    int left = (int)box.X1 / tileWidth;
                    int top = (int)box.Y1 / tileHeight;
                    int right = (int)box.X2 / tileWidth;
                    int bottom = (int)box.Y2 / tileHeight;

                    // Tile indices are clamped to the map so a box near or past an edge never
                    // indexes outside Map.
                    if (left < 0) left = 0;
                    if (top < 0) top = 0;
                    if (right >= tileMap.Width) right = tileMap.Width - 1;
                    if (bottom >= tileMap.Height) bottom = tileMap.Height - 1;

                    // Upper bound of one full column plus one full row. The shared
                    // Core.TilesToCheck buffer only grows and is reused between calls.
                    int maxTiles = (bottom - top + 1) + (right - left + 1);
                    if (Core.TilesToCheck.Length < maxTiles)
                        Core.TilesToCheck = new Point[maxTiles];

                    // Gather the leading column and row of tiles in the direction of movement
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

                    // The leading row leaves out the corner tile already added by the column. For
                    // example, moving right and down with left 2, right 4, top 5, bottom 6 gives
                    // the column (4,5),(4,6) and the row (2,6),(3,6).
                    if (CollisionStepMovement.Y > 0 || CollisionStepMovement.Y < 0)
                    {
                        int row = CollisionStepMovement.Y > 0 ? bottom : top;
                        int firstX = CollisionStepMovement.X >= 0 ? left : left + 1;
                        int lastX = CollisionStepMovement.X <= 0 ? right : right - 1;
                        for (int x = firstX; x <= lastX; x++)
                            Core.TilesToCheck[count++] = new Point(x, row);
                    }

                    resolved = true;
                    for (int i = 0; i < count && resolved; i++)
                    {
                        int tileX = Core.TilesToCheck[i].X;
                        int tileY = Core.TilesToCheck[i].Y;

                        // ushort.MaxValue marks an empty cell.
                        if (tileMap.Map[tileX, tileY].TileID == ushort.MaxValue)
                            continue;

                        eTileSolidity solidity = tileSet.TileList[(int)tileMap.Map[tileX, tileY].TileID].Solidity;

                        if (solidity == eTileSolidity.Solid)
                        {
                            // Distance to move the box out of the tile on each axis. If the grub
                            // moves right it goes back to the tile's left edge, and otherwise to
                            // its right edge; Y works the same way.
                            float pushX = CollisionStepMovement.X > 0 ? -(box.X2 - tileX * tileWidth) : (tileX + 1) * tileWidth - box.X1;
                            float pushY = CollisionStepMovement.Y > 0 ? -(box.Y2 - tileY * tileHeight) : (tileY + 1) * tileHeight - box.Y1;

                            // Overlap measured in step-lengths. With tileWidth 16, box.X2 33 and a
                            // step X of 2, the box is 1 px into tile column 2, so pushX is -1 and
                            // timeX is 0.5. A Y overlap of 5 at step 1 gives timeY 5, so the X
                            // push wins.
                            float timeX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(pushX / CollisionStepMovement.X);
                            float timeY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(pushY / CollisionStepMovement.Y);

                            // A solid neighbour on the near side means this face is hidden, so don't push out through it
                            if (CollisionStepMovement.X != 0)
                            {
                                if (CollisionStepMovement.Y > 0)
                                {
                                    if (tileY - 1 >= 0 && tileMap.Map[tileX, tileY - 1].TileID != ushort.MaxValue &&
                                        tileSet.TileList[(int)tileMap.Map[tileX, tileY - 1].TileID].Solidity == eTileSolidity.Solid)
                                        timeY = float.MaxValue;
                                }
                                else if (CollisionStepMovement.Y < 0 && tileY + 1 < tileMap.Height && tileMap.Map[tileX, tileY + 1].TileID != ushort.MaxValue &&
                                    tileSet.TileList[(int)tileMap.Map[tileX, tileY + 1].TileID].Solidity == eTileSolidity.Solid)
                                {
                                    timeY = float.MaxValue;
                                }
                            }

                            if (CollisionStepMovement.Y != 0)
                            {
                                if (CollisionStepMovement.X > 0)
                                {
                                    if (tileX - 1 >= 0 && tileMap.Map[tileX - 1, tileY].TileID != ushort.MaxValue &&
                                        tileSet.TileList[(int)tileMap.Map[tileX - 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                                        timeX = float.MaxValue;
                                }
                                else if (CollisionStepMovement.X < 0 && tileX + 1 < tileMap.Width && tileMap.Map[tileX + 1, tileY].TileID != ushort.MaxValue &&
                                    tileSet.TileList[(int)tileMap.Map[tileX + 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                                {
                                    timeX = float.MaxValue;
                                }
                            }

                            // The grub is pushed out along the axis with the smaller time, plus a
                            // bias against the motion so it ends just clear of the tile.
                            if (timeX < timeY)
                                Location.X += pushX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            else
                                Location.Y += pushY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                            // A push changes the box, so the tile list is rebuilt and checked
                            // again.
                            resolved = false;
                        }
                        else if (solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && tileY == bottom &&
                            box.Y2 - CollisionStepMovement.Y <= tileY * tileHeight)
                        {
                            // Projects back along the step to find X at the moment the feet
                            // crossed the tile top. The landing counts only if the box overlapped
                            // the tile horizontally at that moment.
                            float entryX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (box.Y2 - tileY * tileHeight);
                            if (entryX + CollisionBox.X1 < (tileX + 1) * tileWidth && entryX + CollisionBox.X2 > tileX * tileWidth)
                            {
                                Location.Y = tileY * tileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                resolved = false;
                            }
                        }
                    }

                    // Updates the world box after any pushes for the next pass.
                    box.Set(ref CollisionBox, ref Location);
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Each listed type's collection tests this grub against its own objects on this
                // layer.
                foreach (Type type in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[type].CollisionCheckOnLayer<oGrub>(ref this, ObjectIndex, LayerIndex);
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
        /// Saves the start position, runs game logic, then divides the movement evenly. Moving (6,
        /// 3) with 3 collision steps gives (2, 1) per step.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;
            Update();
            // On a teleport the old position is moved to the new one, so the step is zero and no
            // sweep through tiles happens.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // The sprite draws relative to Display.LocalLocation, so this must be set before Draw.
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
