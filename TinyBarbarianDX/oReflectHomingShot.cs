/*
 * Implements a homing projectile that hovers in place shedding particles until launched. Once
 * launched, it turns toward the player at a capped turn rate, and after a qualifying sword hit it
 * turns toward an enemy-impact location instead. It owns a companion oEnemyImpact created in
 * Initialize and addressed through myImpact in enemyImpactCollection. Every Update writes the
 * shot's Location into that companion's target, sets its hurtful flag from the reflected state
 * while steering, and flags it for destruction together with the shot. Huge shots also drive the
 * shared looping deathBallSFX, whose volume falls as the player gets farther away, and Kill stops
 * that sound.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;
using XNAToMonoGameSupport;
using MasterVolume = XNAToMonoGameSupport.MasterVolume;

namespace TinyBarbarianDX {
    public struct oReflectHomingShot : IGameObject<oReflectHomingShot>
    {
        // instance variables
        #region

        public cSprite sprite;
        
        /// <summary>
        /// Copied from Game1.instance.scale in Initialize; it multiplies particle offsets, particle
        /// speeds and the aim offset.
        /// </summary>
        int scale;
        /// <summary>
        /// Cleared at the start of every Update; Collide only acts while it is false.
        /// </summary>
        bool handled;
        /// <summary>
        /// Seconds elapsed this frame, taken from Core.TimeElapsed in Update and used for every
        /// per-second rate in the struct.
        /// </summary>
        float time;
        /// <summary>
        /// attackNum of the last sword swing that reflected this shot, so a single swing cannot
        /// trigger the reflection twice.
        /// </summary>
        int hitNum;

        public int hp;
        public float vspeed, hspeed;

        public float speed;
        public float gravity;

        float cx, cy;
        /// <summary>
        /// Heading in degrees. Movement uses cos/sin of it, and the steering code keeps it in [0,
        /// 360).
        /// </summary>
        public float angle;
        /// <summary>
        /// Maximum steering speed in degrees per second, applied as turnRate * time each frame.
        /// </summary>
        public float turnRate;
        bool hit;

        public Vector2 power;
        float resistX;
        float resistY;

        public int damage;
        public float angleAccel;
        public float maxAngleSpeed;
        public float startAngle;
        public float startSpeed;

        public bool perm;

        public cSpriteSheet sheet;
        public int spriteSeq;

        bool active;

        /// <summary>
        /// Refreshed while steering from enemyImpactCollection at index enemyLocSource; it is the
        /// homing target once the shot is reflected.
        /// </summary>
        public Vector2 enemyLoc;
        public int enemyLocSource;
        public Vector2 playerLoc;
        public Vector2 target;
        /// <summary>
        /// Set only by a sword reflection in Collide. It switches the homing target to enemyLoc,
        /// marks the companion hurtful, and reverses the spin direction.
        /// </summary>
        bool reflected;
        public bool launched;
        public bool reflectable;

        /// <summary>
        /// Index of the companion oEnemyImpact in enemyImpactCollection, returned by AddGameObject
        /// in Initialize.
        /// </summary>
        int myImpact;
        
        public float myScale;

        /// <summary>
        /// Seconds left before the shot may be removed off screen; it also gates steering when
        /// scale &gt; 1.
        /// </summary>
        public float timeLimit;
        public bool huge;

        /// <summary>
        /// Countdown in seconds until the next particle burst. It is reset to 0.05, or to 0.01 for
        /// a huge launched shot.
        /// </summary>
        float particleTime;
        public bool fanatic;
        public bool beholder;

        cGameObjectCollection<oReflectHomingShot> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;
        #endregion

        // methods

        #region implementation

        private void Initialize() {
            // Runs from Internal_Initialize after ParentCollection and Layer are set, so the
            // companion below can be added to Layer.
            hp = 6;
            sprite = new cSprite();
            sprite.Init(sheet, 0, 0, spriteSeq);
            scale = Game1.instance.scale;

            myScale = 1;

            // The companion starts at the shot's spawn point and carries its damage. The returned
            // index is then used to copy this shot's CollisionBox and power into it and to store
            // its own id.
            oEnemyImpact i = new oEnemyImpact();
                i.Location = new Vector2(Location.X, Location.Y);
                i.sDamage = damage;

            myImpact = Core.GameObjects.AddGameObject(ref i, Layer);

            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;

            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;

            // target becomes the spawn location, so an unlaunched shot stays where it was created
            // (Update pins Location to target).
            target = Location;

            // Wide placeholder bounds that apply only until the first Update replaces them with
            // the sprite's box through SetBoundingBox.
            BoundingBox = new BoundingBox2D(-600, -600, 600, 600);
        }

        private void Update() {
            
            time = Core.TimeElapsed;
            handled = false;

            // While the wrap flag is set, X is shifted on every Update. For example, with a
            // 100-tile-wide map the shift is 336 - (4800 - 1440) = -3024.
            if (Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].snakeChaseWrap) {
                Location.X = 336 + Location.X - (Layer.TileMap.Width * 48 - 1440);
            }

            // Destroy is read by the collection through Internal_GetDestroy. The companion is
            // flagged further down in the same Update.
            if(hp <= 0) {
                Destroy = true;
            }

            // launched is not set within this struct; until it is true, the shot is held at target
            // and only emits particles.
            if (!launched) {
                Location = target;

                particleTime -= time;

                if(particleTime <= 0) {
                    if (huge) {
                        // Huge burst of 15 particles within ±8 * scale of the centre.
                        // (int)RandomFloat(44, 45.99) yields 44 or 45, and 44 is drawn at double
                        // size.
                        for (int i = 0; i < 15; i++) {
                            pParticle p = new pParticle();
                            p.Location = new Vector2(Location.X + Core.RandomFloat(-8, 8) * scale, Location.Y + Core.RandomFloat(-8, 8) * scale);
                            p.perm = true;
                            p.alphaDie = true;
                            p.sheet = Game1.instance.objects16x16;
                            p.spriteSeq = (int)Core.RandomFloat(44, 45.99f);
                            p.angle = Core.RandomFloat(0, 359);
                            p.speed = Core.RandomFloat(70, 90) * scale;
                            if (p.spriteSeq == 44) { p.sprite.SpriteTransform.Scale = new Vector2(2); }
                            p.alpha = 240;
                            p.alphaDecay = Core.RandomFloatRange(550, 650);

                            Core.GameObjects.AddGameObject<pParticle>(ref p, Layer);
                        particleTime = 0.05f;
                        }
                    }
                    else {
                        // Five particles placed anywhere inside the collision box. A fanatic shot
                        // swaps the 45 frame for 66 half the time.
                        for (int i = 0; i < 5; i++) {
                            pParticle p = new pParticle();
                            p.Location = new Vector2(Location.X + Core.RandomFloat(CollisionBox.X1, CollisionBox.X2), Location.Y + Core.RandomFloat(CollisionBox.Y1, CollisionBox.Y2));
                            p.perm = true;
                            p.alphaDie = true;
                            p.sheet = Game1.instance.objects16x16;
                            p.spriteSeq = (int)Core.RandomFloat(44, 45.99f);
                            if (fanatic) {
                                p.spriteSeq = (Core.RandomChance(50) ? 44 : 66);
                            }
                            p.angle = Core.RandomFloat(0, 359);
                            p.speed = Core.RandomFloat(70, 90) * scale;
                            if (p.spriteSeq == 45) { p.sprite.SpriteTransform.Scale = new Vector2(1); }
                            p.alpha = 240;
                            p.alphaDecay = Core.RandomFloatRange(550, 650);

                            Core.GameObjects.AddGameObject<pParticle>(ref p, Layer);
                        particleTime = 0.05f;
                        }
                    }
                }
            }
            else {
                // Launched particles use the same countdown; huge shots reset it to 0.01 instead
                // of 0.05, so they emit bursts more often.
                particleTime -= time;

                if (particleTime <= 0) {
                    if (huge) {
                        for (int i = 0; i < 15; i++) {
                            pParticle p = new pParticle();
                            p.Location = new Vector2(Location.X + Core.RandomFloat(-8, 8) * scale, Location.Y + Core.RandomFloat(-8, 8) * scale);
                            p.perm = true;
                            p.alphaDie = true;
                            p.sheet = Game1.instance.objects16x16;
                            p.spriteSeq = (int)Core.RandomFloat(44, 45.99f);
                            p.angle = Core.RandomFloat(0, 359);
                            p.speed = Core.RandomFloat(70, 90) * scale;
                            if (p.spriteSeq == 44) { p.sprite.SpriteTransform.Scale = new Vector2(2); }
                            p.alpha = 240;
                            p.alphaDecay = Core.RandomFloatRange(550, 650);

                            Core.GameObjects.AddGameObject<pParticle>(ref p, Layer);
                            particleTime = 0.01f;
                        }
                    }
                    else {
                        // Trail particles spawn within ±4 * scale and travel along the shot's own
                        // heading at a quarter of its speed. The beholder check comes after the
                        // fanatic check, so it wins when both flags are set.
                        for (int i = 0; i < 5; i++) {
                            pParticle p = new pParticle();
                            p.Location = new Vector2(Location.X + Core.RandomFloat(-4, 4) * scale, Location.Y + Core.RandomFloat(-4, 4) * scale);
                            p.perm = true;
                            p.alphaDie = true;
                            p.sheet = Game1.instance.objects16x16;
                            p.spriteSeq = (int)Core.RandomFloat(44, 45.99f);
                            if (fanatic) {
                                p.spriteSeq = (Core.RandomChance(50) ? 44 : 45);
                            }
                            if (beholder) {
                                p.spriteSeq = (Core.RandomChance(50) ? 44 : 66);
                            }
                            p.angle = angle;
                            p.speed = speed / 4;
                            if (p.spriteSeq == 45) { p.sprite.SpriteTransform.Scale = new Vector2(1); }
                            p.alpha = 240;
                            p.alphaDecay = Core.RandomFloatRange(550, 650);

                            Core.GameObjects.AddGameObject<pParticle>(ref p, Layer);
                            particleTime = 0.05f;
                        }
                    }
                }
            }

            if (huge) {
                if (launched) {
                    // deathBallSFX lives on Game1.instance and is shared. The loop is started only
                    // when no instance exists yet, so several huge shots do not stack it.
                    if (Game1.instance.deathBallSFX == null) {
                        Game1.instance.deathBallSFX = Game1.SFX.PlayLooping(Game1.SFX.wizBallOfDeath, MasterVolume.SoundEffectVolume);
                    }
                }

                if (launched) {
                    // Volume = 1 - clamp(distance / 800, 0.2, 1). For example, 400 px gives 0.5, 0
                    // px gives 0.8 (the clamp caps it), and 800 px or more gives 0.
                    float playerDistance = (float)Math.Sqrt(Math.Pow(playerLoc.X - Location.X, 2) + Math.Pow(playerLoc.Y - Location.Y, 2));
                    float p = MathHelper.Clamp(playerDistance / (100 * 8), 0.2f, 1);
                    Game1.instance.deathBallSFX.Volume = 1 - p;
                }

                // After the time limit runs out, the volume rises by time/2 per frame on top of
                // the distance-based value set just above, clamped to [0, 1].
                if (timeLimit <= 0) {
                    Game1.instance.deathBallSFX.Volume = MathHelper.Clamp(Game1.instance.deathBallSFX.Volume + (time / 2), 0, 1);
                }
            }

            // active becomes true the first time a launched shot comes within the on-screen test's
            // 50-unit margin. Only an active shot can later be removed for leaving the screen.
            if (active == false && Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50) == false && launched) {
                active = true;
            }
            // Removal for going off screen also requires an expired timeLimit and no wrap mode, so
            // a shot still on its timer survives leaving the view.
            if (active && Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50) && launched && timeLimit <= 0 && !Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].snakeChaseWrap) {
                Destroy = true;
            }

            if (Destroy) {
                // Keeps the companion's lifetime tied to the shot, so the damage area disappears
                // in the same frame.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }

            if (launched) {

                // When scale is 1, steering always runs. When scale > 1, it stops once timeLimit
                // goes negative: the decrement below only runs while timeLimit > 0, so 0.01 -
                // 0.016 leaves -0.006 and steering ends from the next frame on.
                if (scale > 1 ? timeLimit >= 0 : true) {
                    if (timeLimit > 0) {
                        timeLimit -= time;
                    }

                    // The player is read from index 0 of tinyBCollection; the enemy location comes
                    // from enemyImpactCollection at enemyLocSource.
                    playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
                    enemyLoc = Game1.instance.enemyImpactCollection.GameObjectsList[enemyLocSource].Location;

                    // The companion is hurtful only while reflected, that is, while the shot is
                    // heading back toward the enemy location.
                    if (reflected) {
                        target = enemyLoc;
                        Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                    }
                    else {
                        target = playerLoc;
                        Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                    }

                    // Aims at a point 9 * scale above the target. Atan2 gives (-180, 180], and
                    // adding 360 then taking mod 360 maps it to [0, 360). For example, -90 becomes
                    // 270.
                    float aimDir = MathHelper.ToDegrees((float)Math.Atan2(target.Y - 9 * scale - Location.Y, target.X - Location.X));
                    aimDir = (aimDir + 360) % 360;

                    float da = Helper.AngleDifference(aimDir, angle);
                    if (da != 0)
                    {
                        // A positive difference turns the heading down and a negative one turns it
                        // up, by turnRate * time degrees. For example, 180 °/s over 0.016 s turns
                        // 2.88°.
                        float ta = angle + turnRate * (da > 0 ? -1 : 1) * time;
                        ta = (ta + 360) % 360;
                        float newDa = Helper.AngleDifference(aimDir, ta);
                        // If the step flips the sign of the remaining difference, it overshot the
                        // aim. The heading then snaps exactly onto aimDir instead of oscillating
                        // around it.
                        if ((da > 0 && newDa < 0) || (da < 0 && newDa > 0))
                        {
                            ta = aimDir;
                        }
                        angle = ta;
                    }
                }

            }

            // Gravity and the free hspeed/vspeed drift are added on top of the heading-based
            // motion below; both are scaled by time.
            vspeed += gravity * time;

            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            Location.X += (float)Math.Cos(MathHelper.ToRadians(angle)) * speed * time;
            Location.Y += (float)Math.Sin(MathHelper.ToRadians(angle)) * speed * time;

            // Moves the companion damage area onto the shot each frame, after all movement for
            // that frame is applied.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            // Spins 270° per second; the direction reverses once the shot is reflected.
            sprite.SpriteTransform.Rotation -= 270 * time * (reflected ? 1 : -1);
            sprite.SpriteTransform.Scale = new Vector2(myScale, myScale);

            sprite.Update();

            // Replaces BoundingBox with the sprite's bounds, which the off-screen tests above use
            // on the next frame.
            sprite.SetBoundingBox(ref BoundingBox);
                
        }

        private void Draw() {
            sprite.Draw();
        }

        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U> {
            if (!handled) {
                // A sword box reflects the shot only if the shot is reflectable and the box is
                // hurtful, can break, and carries a different attackNum than the last reflecting
                // swing.
                if (GameObject.GetType() == typeof(oSwordBox) && !hit && reflectable) {
                    if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].canBreak) {
                        hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                        // The hit star is placed by GetStarLoc from both objects' locations and
                        // collision boxes.
                        Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                        oHitStar h = new oHitStar();
                        h.Location = starLoc;
                        Core.GameObjects.AddGameObject<oHitStar>(ref h, Layer);

                        Game1.SFX.Play(Game1.SFX.magicDeflected);

                        // Deflection burst of 15 particles: faster, at 100–120 * scale, and fading
                        // sooner than the flight particles.
                        for (int i = 0; i < 15; i++) {
                            pParticle p = new pParticle();
                            p.Location = new Vector2(Location.X + Core.RandomFloat(-8, 8) * scale, Location.Y + Core.RandomFloat(-8, 8) * scale);
                            p.perm = true;
                            p.alphaDie = true;
                            p.sheet = Game1.instance.objects16x16;
                            p.spriteSeq = (int)Core.RandomFloat(44, 45.99f);
                            p.angle = Core.RandomFloat(0, 359);
                            p.speed = Core.RandomFloat(100, 120) * scale;
                            if (p.spriteSeq == 45) { p.sprite.SpriteTransform.Scale = new Vector2(1); }
                            p.alpha = 255;
                            p.alphaDecay = Core.RandomFloatRange(400, 470);

                            Core.GameObjects.AddGameObject<pParticle>(ref p, Layer);
                        }

                        // Beholder shots are destroyed by a sword hit instead of being sent back.
                        if (beholder) {
                            Destroy = true;
                            return;
                        }

                        reflected = true;
                        // The heading snaps immediately toward the enemy location, 9 * scale above
                        // it. Later Updates keep steering toward enemyLoc because reflected is now
                        // true.
                        angle = MathHelper.ToDegrees((float)Math.Atan2(enemyLoc.Y - 9 * scale - Location.Y, enemyLoc.X - Location.X));
                    }
                }
                // The player is hit only when not invincible, not already in a hit state and not
                // dead.
                if (GameObject.GetType() == typeof(oTinyB) && !hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead) {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
                if (GameObject.GetType() == typeof(oCat) && !hit) {
                    // Cats and bees are hit only while their ride flag is set; bees also require
                    // this shot to still have hp.
                    if (Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride) {
                        Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    }
                }
                if (GameObject.GetType() == typeof(oBee) && !hit) {
                    if (hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride) { 
                        Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    }
                }

           }

        }

        private void Kill()
        {
            // Stops the shared loop by reference, so the field on Game1.instance is updated for
            // every shot that reads it.
            Game1.SFX.StopLoopingSound(ref Game1.instance.deathBallSFX);
        }

        #endregion

        // game object plumbing

        #region plumbing

        public int Internal_GetPrevObjectIndex() {
            // The engine reads this through IGameObject and sets it with
            // Internal_SetPrevObjectIndex; the struct only stores it.
            return PrevObjectIndex;
        }

        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) {
            this.PrevObjectIndex = PrevObjectIndex;
        }

        public bool Internal_GetDestroy() {
            return Destroy;
        }

        public bool Internal_GetTeleport() {
            return Teleport;
        }

        public void Internal_GetLocation(out Vector2 Location) {
            Location = this.Location;
        }

        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) {
            BoundingBox = this.BoundingBox;
        }

        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) {
            CollisionBox = this.CollisionBox;
        }

        public cGameObjectCollectionBase Internal_GetParentCollection() {
            return ParentCollection;
        }

        /// <summary>
        /// Teleport starts true so that the first Internal_UpdateWithCollisions treats the spawn as
        /// a jump, with zero collision-step movement.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oReflectHomingShot> ParentCollection, cLayer Layer) {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            PrevObjectIndex = -1;
            Teleport = true;
            Initialize();
            OldLocation = Location;
        }

        public void Internal_Kill() {
            Kill();
        }

        public void Internal_PrepareForCollision() {
            // Rewinds to the pre-update position, from which Internal_DoCollisionStepMovement
            // replays the frame's motion in equal steps.
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement() {
            // Adding CollisionStepMovement NumberOfCollisionSteps times from OldLocation reaches
            // the position Update produced, unless tile resolution pushes the shot aside.
            Location += CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex) {
            const int emptyTile = cTileMap.BLANK_TILE;
            // Collision box in world space; it is rebuilt with box.Set after each resolution pass.
            BoundingBox2D box = new BoundingBox2D(ref CollisionBox, ref Location);

            // Tile resolution is skipped when the collection does not collide with tiles, when the
            // layer has no map, or when the shot has not moved.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation) {
                cTileMap map = Layer.TileMap;
                cTileSet tileSet = map.TileSet;
                int tileW = tileSet.TileWidth;
                int tileH = tileSet.TileHeight;
                bool resolved = false;

                while (!resolved) {
                    // Pixel edges become tile indices, clamped to the map. For example, X1 = 100
                    // with 48-pixel tiles gives column 2.
                    int left = Math.Max((int)box.X1 / tileW, 0);
                    int top = Math.Max((int)box.Y1 / tileH, 0);
                    int right = Math.Min((int)box.X2 / tileW, map.Width - 1);
                    int bottom = Math.Min((int)box.Y2 / tileH, map.Height - 1);

                    // One full column plus one full row is the most the leading-edge scan below
                    // can store; the shared buffer only grows.
                    int needed = (bottom - top + 1) + (right - left + 1);
                    if (Core.TilesToCheck.Length < needed) {
                        Core.TilesToCheck = new Point[needed];
                    }

                    int count = 0;
                    // Only the leading column in the direction of horizontal motion is checked.
                    if (CollisionStepMovement.X > 0) {
                        for (int y = top; y <= bottom; y++) {
                            Core.TilesToCheck[count++] = new Point(right, y);
                        }
                    }
                    else if (CollisionStepMovement.X < 0) {
                        for (int y = top; y <= bottom; y++) {
                            Core.TilesToCheck[count++] = new Point(left, y);
                        }
                    }

                    if (CollisionStepMovement.Y != 0) {
                        int row = CollisionStepMovement.Y > 0 ? bottom : top;
                        // When the shot moves diagonally, the leading row leaves out the corner
                        // tile that the column scan already added. For example, moving right and
                        // down, the row stops at right - 1.
                        int startX = CollisionStepMovement.X >= 0 ? left : left + 1;
                        int endX = CollisionStepMovement.X <= 0 ? right : right - 1;
                        for (int x = startX; x <= endX; x++) {
                            Core.TilesToCheck[count++] = new Point(x, row);
                        }
                    }

                    resolved = true;
                    for (int j = 0; j < count && resolved; j++) {
                        int tx = Core.TilesToCheck[j].X;
                        int ty = Core.TilesToCheck[j].Y;

                        if (map.Map[tx, ty].TileID == emptyTile) {
                            continue;
                        }

                        eTileSolidity solidity = tileSet.TileList[map.Map[tx, ty].TileID].Solidity;

                        if (solidity == eTileSolidity.Solid) {
                            // Push distances make the box edge flush with the tile's near side
                            // along each axis.
                            float pushX = CollisionStepMovement.X > 0 ? -(box.X2 - tx * tileW) : (tx + 1) * tileW - box.X1;
                            float pushY = CollisionStepMovement.Y > 0 ? -(box.Y2 - ty * tileH) : (ty + 1) * tileH - box.Y1;

                            // Converts each push into a number of collision steps of motion. The
                            // axis that needs fewer steps is taken as the side that was entered;
                            // MaxValue excludes an axis with no motion.
                            float stepsX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(pushX / CollisionStepMovement.X);
                            float stepsY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(pushY / CollisionStepMovement.Y);

                            // a solid neighbour on the approach side means this edge is interior, so don't push along it
                            if (CollisionStepMovement.X != 0) {
                                if (CollisionStepMovement.Y > 0) {
                                    if (ty - 1 >= 0 && map.Map[tx, ty - 1].TileID != emptyTile && tileSet.TileList[map.Map[tx, ty - 1].TileID].Solidity == eTileSolidity.Solid) {
                                        stepsY = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.Y < 0) {
                                    if (ty + 1 < map.Height && map.Map[tx, ty + 1].TileID != emptyTile && tileSet.TileList[map.Map[tx, ty + 1].TileID].Solidity == eTileSolidity.Solid) {
                                        stepsY = float.MaxValue;
                                    }
                                }
                            }
                            if (CollisionStepMovement.Y != 0) {
                                if (CollisionStepMovement.X > 0) {
                                    if (tx - 1 >= 0 && map.Map[tx - 1, ty].TileID != emptyTile && tileSet.TileList[map.Map[tx - 1, ty].TileID].Solidity == eTileSolidity.Solid) {
                                        stepsX = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.X < 0) {
                                    if (tx + 1 < map.Width && map.Map[tx + 1, ty].TileID != emptyTile && tileSet.TileList[map.Map[tx + 1, ty].TileID].Solidity == eTileSolidity.Solid) {
                                        stepsX = float.MaxValue;
                                    }
                                }
                            }

                            // A bias is added past the tile edge so the box does not stay touching
                            // the tile.
                            if (stepsX < stepsY) {
                                Location.X += pushX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }
                            else {
                                Location.Y += pushY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            }
                            // After a push, the tile range is recomputed from the moved box and
                            // the scan restarts until no solid tile overlaps.
                            resolved = false;
                            break;
                        }

                        // A one-way tile stops the shot only when moving down, in the bottom row,
                        // and when the box's bottom was at or above the tile's top before this
                        // step.
                        if (solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && ty == bottom && box.Y2 - CollisionStepMovement.Y <= ty * tileH) {
                            // Rewinds X along the step's slope to where the box bottom met the
                            // tile top. The landing counts only if the box overlaps the tile
                            // horizontally at that point.
                            float crossX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (box.Y2 - ty * tileH);
                            if (crossX + CollisionBox.X1 < (tx + 1) * tileW && crossX + CollisionBox.X2 > tx * tileW) {
                                Location.Y = ty * tileH - CollisionBox.Y2 - Core.CollisionResponseBias;
                                resolved = false;
                            }
                        }
                    }

                    box.Set(ref CollisionBox, ref Location);
                }
            }

            if (ParentCollection.CollideWithObjectTypes != null) {
                // For each listed object type, that collection tests against this shot by
                // reference, which leads to Collide being called on overlaps.
                foreach (Type type in ParentCollection.CollideWithObjectTypes) {
                    Core.GameObjects.GameObjectCollections[type].CollisionCheckOnLayer<oReflectHomingShot>(ref this, ObjectIndex, LayerIndex);
                }
            }
        }

        public void Internal_Update() {
            Update();
        }

        public void Internal_LateUpdate() {
        }

        public void Internal_UpdateWithCollisions() {
            // Records the pre-update position that Internal_PrepareForCollision rewinds to.
            OldLocation = Location;
            Update();
            if (Teleport) {
                Teleport = false;
                OldLocation = Location;
            }
            // The frame's displacement is split into NumberOfCollisionSteps equal parts; it is
            // zero when the shot did not move or has just teleported.
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw() {
            // Display.LocalLocation is set before drawing, so the sprite is drawn at the shot's
            // position.
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U> {
            Collide<U>(ref GameObject, ObjectIndex);
        }

        #endregion
    }
}
