/*
 * A bomb object run by the Quail2D engine through its IGameObject hooks. Internal_Initialize
 * stores the collection and layer and then spawns companion hitboxes: an oEnemyImpact and, unless
 * dirtmasterDeathType is set, an oAttack. Later frames reach these companions by their stored
 * indices. Each Update moves the bomb in one of three modes: a closed-form arc from origin
 * (angleType), a straight line (directType), or free hspeed/vspeed with gravity and bounces. A
 * fuse starts once the bomb rests, and on explosion the companions' boxes are enlarged and made
 * hurtful, particles spawn, and Destroy spreads to every companion. Internal_UpdateWithCollisions
 * splits each frame's move into CollisionStepMovement slices, and Internal_CheckForCollisions
 * pushes the box out of tiles before handing off to the other object collections.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oBomb : IGameObject<oBomb>
    {
        /// <summary>
        /// Animation frames for the bomb; sequence 1 is the resting look and sequence 15 plays
        /// while the fuse burns.
        /// </summary>
        private cSprite sprite;

        public Vector2 target;

        /// <summary>
        /// Launch point for the angleType arc; the formula measures from here using totalTime since
        /// creation.
        /// </summary>
        public Vector2 origin;

        /// <summary>
        /// Downward acceleration in pixels per second squared (500 * scale = 1500); used both by
        /// free fall and by the arc formula.
        /// </summary>
        public float gravity;

        /// <summary>
        /// Launch speed for angleType; in that mode angle is read as radians, while directType
        /// reads angle as degrees.
        /// </summary>
        public float vel;

        public float angle;

        /// <summary>
        /// Size and speed multiplier; with 3, the collision box spans -15..15 and most speed
        /// thresholds are 30.
        /// </summary>
        private int scale;

        /// <summary>
        /// Either -1 or 1; mirrors the arc horizontally and picks the sprite flip.
        /// </summary>
        public float facing;

        /// <summary>
        /// oldY and oldX hold the position from before this frame's move, so speeds can be derived
        /// after a scripted move.
        /// </summary>
        private float oldY;

        private float oldX;

        public float vspeed;

        public float hspeed;

        private bool hit;

        private Vector2 power;

        private float resistX;

        private float resistY;

        /// <summary>
        /// Seconds since creation, summed from frame deltas; drives the angleType formula.
        /// </summary>
        private float totalTime;

        private float time;

        private bool handled;

        /// <summary>
        /// attackNum of the last sword swing that struck; starts at -1 so the first swing always
        /// counts, and it stops one swing from hitting every frame it overlaps.
        /// </summary>
        private int hitNum;

        private float hitTimer;

        /// <summary>
        /// Movement speed used only by directType.
        /// </summary>
        public float speed;

        public bool angleType;

        public bool directType;

        public bool dirtmasterDeathType;

        private float dropTimer;

        /// <summary>
        /// Index of the companion oEnemyImpact in enemyImpactCollection; myAttack and myDeathBomb
        /// index the attack and death-blast collections the same way.
        /// </summary>
        private int myImpact;

        private int myAttack;

        private int myDeathBomb;

        /// <summary>
        /// When set, a floor bounce keeps 40% of the falling speed instead of 70%.
        /// </summary>
        public bool unbouncy;

        private bool explode;

        /// <summary>
        /// Seconds since the explosion began; zero means the one-time sound and particles have not
        /// fired yet.
        /// </summary>
        private float explodeTime;

        /// <summary>
        /// Fuse countdown in seconds; a positive value means the fuse is burning.
        /// </summary>
        public float detonationTime;

        private cGameObjectCollection<oBomb> ParentCollection;

        public cLayer Layer;

        private int PrevObjectIndex;

        /// <summary>
        /// Position at the start of the frame; collision stepping rewinds to it and replays the
        /// move in slices.
        /// </summary>
        private Vector2 OldLocation;

        /// <summary>
        /// One slice of the frame's displacement, equal to the total move divided by
        /// Core.NumberOfCollisionSteps.
        /// </summary>
        public Vector2 CollisionStepMovement;

        public bool Destroy;

        /// <summary>
        /// True at creation so the first frame's move is not swept for collisions.
        /// </summary>
        public bool Teleport;

        public Vector2 Location;

        /// <summary>
        /// Visual box refreshed from the sprite each frame; used for the off-screen test.
        /// </summary>
        public BoundingBox2D BoundingBox;

        /// <summary>
        /// Collision box relative to Location; tile probes and tile resolution add it to Location.
        /// </summary>
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// Needs Layer and Location set beforehand, because the companions are placed on that layer
        /// at that spot. dirtmasterDeathType must also be final by now: it decides whether an
        /// attack is spawned, and later code uses the same flag to decide whether myAttack may be
        /// read.
        /// </summary>
        private void Initialize()
        {
            sprite = default(cSprite);
            sprite.Init(Game1.instance.objects32x32, 0f, 0f, 1);
            scale = 3;
            hitNum = -1;
            hitTimer = 0.01f;
            resistX = 50 * scale;
            resistY = -50 * scale;
            power.Y = -60 * scale;
            gravity = 500 * scale;
            CollisionBox = new BoundingBox2D(-5 * scale, -5 * scale, 5 * scale, 5 * scale);
            oEnemyImpact impact = default(oEnemyImpact);
            impact.Location = new Vector2(Location.X, Location.Y);
            // AddGameObject returns the slot index, and the settings that follow are written
            // through that collection slot, so later frames can update the same impact via
            // myImpact.
            myImpact = Core.GameObjects.AddGameObject(ref impact, Layer);
            // The resting impact box is ±12; it grows to ±36 once the bomb explodes.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = new BoundingBox2D(-4 * scale, -4 * scale, 4 * scale, 4 * scale);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = new Vector2(100 * scale, -100 * scale);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].sDamage = 5;
            oAttack attack = default(oAttack);
            attack.Location = new Vector2(Location.X, Location.Y);
            if (!dirtmasterDeathType)
            {
                myAttack = Core.GameObjects.AddGameObject(ref attack, Layer);
                Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox = new BoundingBox2D(-6 * scale, -6 * scale, 6 * scale, 6 * scale);
                Game1.instance.attackCollection.GameObjectsList[myAttack].power = new Vector2(100 * scale, -100 * scale);
                Game1.instance.attackCollection.GameObjectsList[myAttack].id = myAttack;
            }
            // -1 means no death blast exists yet; the spawn and destroy steps both test for it.
            myDeathBomb = -1;
        }

        private void Update()
        {
            // Frame delta is read once, and every rate in this method is scaled by it.
            time = Core.TimeElapsed;
            handled = false;
            totalTime += time;
            if (hitTimer > 0f)
            {
                hitTimer -= time;
            }
            // The bomb is removed when it is more than 50 pixels off screen and its Y is past the
            // camera position's Y; bombs of the dirtmaster death type are exempt.
            if (Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50) && Location.Y > Game1.instance.mainCamera.CameraPosition.Y && !dirtmasterDeathType)
            {
                Destroy = true;
            }
            if (!Game1.instance.OutOfLevel(Location))
            {
                Destroy = true;
            }
            // The pre-move position is recorded here for the speed derivation after movement.
            oldY = Location.Y;
            oldX = Location.X;
            // Floor probe one pixel below the box, taken only while not rising. Landing ends both
            // scripted modes. Example: vspeed 200 exceeds 30, so it becomes -140 (or -80 when
            // unbouncy); a vspeed of 30 or less becomes 0, so the bomb settles.
            if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0f) && vspeed >= 0.0)
            {
                angleType = false;
                speed = 0f;
                directType = false;
                if (vspeed > 10.0 * scale)
                {
                    vspeed = 0f - vspeed * (unbouncy ? 0.4f : 0.7f);
                }
                else
                {
                    vspeed = 0f;
                }
                // Each floor contact cuts horizontal speed by 30% until its magnitude is 30 or
                // less, and then stops it.
                if (hspeed > 10.0 * scale || hspeed < -10.0 * scale)
                {
                    hspeed *= 0.7f;
                }
                else
                {
                    hspeed = 0f;
                }
            }
            else if (!angleType && !directType)
            {
                // Gravity is added only in free mode, because the arc formula has its own gravity
                // term and directType has none.
                vspeed += gravity * time;
            }
            // power.X never falls below 40 * scale (120).
            if (hspeed > 40.0 * scale)
            {
                power.X = hspeed;
            }
            else
            {
                power.X = 40 * scale;
            }
            // The fuse lights at 0.25 s only when every speed is zero, the sprite is on sequence 1
            // and no explosion is running; the sequence check keeps a burning fuse from being
            // re-armed each frame.
            if (hspeed == 0.0 && vspeed == 0.0 && speed == 0.0 && sprite.AnimationSequence == 1 && !explode)
            {
                detonationTime = 0.25f;
            }
            // Ceiling probe one pixel above the box; the bounce fully reverses upward speed.
            if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0f) && vspeed < 0.0)
            {
                angleType = false;
                directType = false;
                vspeed = 0f - vspeed;
            }
            // Wall contact in the direction of travel reflects hspeed at 70% and adds an upward
            // kick of the same size. Example: hspeed 200 into a right wall gives hspeed -140 and
            // vspeed lowered by 140.
            if ((Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1f, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0.0) || (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1f, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0.0))
            {
                angleType = false;
                directType = false;
                hspeed = (0f - hspeed) * 0.7f;
                vspeed -= Math.Abs(hspeed);
            }
            // While the fuse burns, an explode flag raised by a collision is cleared, so the bomb
            // only goes off when the countdown reaches zero.
            if (detonationTime > 0f)
            {
                if (explode)
                {
                    explode = false;
                }
                detonationTime -= time;
                sprite.RunAnimation(15);
                if (detonationTime <= 0f)
                {
                    explode = true;
                }
            }
            else
            {
                sprite.RunAnimation(1);
            }
            if (explode)
            {
                // The sound and particles fire on the first explosion frame only, while
                // explodeTime is still zero.
                if (explodeTime == 0f)
                {
                    Game1.SFX.Play(Game1.SFX.bombSplode);
                    // Six blast sprites spread 60 degrees apart; the last one sits on the bomb's
                    // centre.
                    for (int i = 0; i < 6; i++)
                    {
                        float angleJitter = Core.RandomFloat(0f, 6 / 360);
                        pParticle blast = default(pParticle);
                        blast.sheet = Game1.instance.objects16x16;
                        blast.spriteSeq = 34;
                        blast.angle = 360 / 6 * i + angleJitter;
                        blast.speed = Core.RandomFloat(55f, 70f) * scale;
                        if (i == 6 - 1)
                        {
                            blast.Location = Location;
                        }
                        else
                        {
                            // The offset is 5 to 18 pixels along the particle's angle, but cos and
                            // sin take separate random lengths, so the offset is not exactly
                            // radial.
                            blast.Location = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(blast.angle)) * Core.RandomFloat(5f, 18f), Location.Y + (float)Math.Sin(MathHelper.ToRadians(blast.angle)) * Core.RandomFloat(5f, 18f));
                        }
                        blast.alpha = 255f;
                        blast.dieAfterAnimating = true;
                        int blastIndex = Core.GameObjects.AddGameObject(ref blast, Layer);
                        Game1.instance.particleCollection.GameObjectsList[blastIndex].sprite.HorzFlip = Core.RandomChance(50f);
                        Game1.instance.particleCollection.GameObjectsList[blastIndex].sprite.VertFlip = Core.RandomChance(50f);
                    }
                    // Fifteen smoke puffs start 24 pixels above the bomb, with angles stepping by
                    // 4 from 240 to 296 degrees.
                    for (int j = 0; j < 15; j++)
                    {
                        pParticle smoke = default(pParticle);
                        smoke.Location = new Vector2(Location.X + Core.RandomFloat(-5f, 5f), Location.Y - 24f);
                        smoke.sheet = Game1.instance.objects16x16;
                        smoke.spriteSeq = 11;
                        smoke.angle = 240 + 4 * j;
                        smoke.speed = Core.RandomFloat(40f, 60f) * scale;
                        smoke.alpha = 275f;
                        smoke.alphaDecay = Core.RandomFloatRange(250f, 350f);
                        int smokeIndex = Core.GameObjects.AddGameObject(ref smoke, Layer);
                        Game1.instance.particleCollection.GameObjectsList[smokeIndex].sprite.HorzFlip = Core.RandomChance(50f);
                        Game1.instance.particleCollection.GameObjectsList[smokeIndex].sprite.VertFlip = Core.RandomChance(50f);
                    }
                }
                explodeTime += time;
                // The hitboxes grow while exploding: the impact to ±36 and the attack to ±24. Both
                // are set hurtful again every frame of the blast.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = new BoundingBox2D(-12 * scale, -12 * scale, 12 * scale, 12 * scale);
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                if (!dirtmasterDeathType)
                {
                    Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox = new BoundingBox2D(-8 * scale, -8 * scale, 8 * scale, 8 * scale);
                    Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = true;
                }
                // The bomb stays frozen in place for the length of the blast.
                hspeed = 0f;
                vspeed = 0f;
                speed = 0f;
                // The death blast is spawned once, guarded by the -1 sentinel, with a box from
                // -240 to 240 horizontally and from -90 to 300 vertically.
                if (dirtmasterDeathType && myDeathBomb == -1)
                {
                    oDirtmasterDeathBomb deathBomb = default(oDirtmasterDeathBomb);
                    deathBomb.Location = new Vector2(Location.X, Location.Y);
                    myDeathBomb = Core.GameObjects.AddGameObject(ref deathBomb, Layer);
                    Game1.instance.dmDeathBombCollection.GameObjectsList[myDeathBomb].CollisionBox = new BoundingBox2D(-80 * scale, -30 * scale, 80 * scale, 100 * scale);
                    Game1.instance.dmDeathBombCollection.GameObjectsList[myDeathBomb].power = new Vector2(100 * scale, -100 * scale);
                    Game1.instance.dmDeathBombCollection.GameObjectsList[myDeathBomb].id = myDeathBomb;
                }
                // The time is added before this check, so at 60 frames per second explodeTime
                // reaches about 0.1 on the sixth blast frame, and that is when the bomb is
                // destroyed.
                if (explodeTime >= 0.09)
                {
                    Destroy = true;
                }
            }
            // Destroy spreads to each companion, guarded by the same conditions that decided
            // whether it was created.
            if (Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
                if (!dirtmasterDeathType)
                {
                    Game1.instance.attackCollection.GameObjectsList[myAttack].Destroy = true;
                }
                if (dirtmasterDeathType && myDeathBomb != -1)
                {
                    Game1.instance.dmDeathBombCollection.GameObjectsList[myDeathBomb].Destroy = true;
                }
            }
            // Closed-form projectile. Example: vel 300, angle π/4, totalTime 0.5, gravity 1500
            // gives x = origin.X + 106 * facing and y = origin.Y - (106 - 187.5), which is about
            // 81 pixels below origin.
            if (angleType)
            {
                oldY = Location.Y;
                Location.X = origin.X + (float)(vel * Math.Cos(angle) * totalTime) * facing;
                Location.Y = origin.Y - (float)(vel * Math.Sin(angle) * totalTime - 0.5 * gravity * Math.Pow(totalTime, 2.0));
            }
            else if (directType)
            {
                // directType moves in a straight line with no gravity, and angle is in degrees
                // here.
                Location.X += (float)Math.Cos(MathHelper.ToRadians(angle)) * speed * time;
                Location.Y += (float)Math.Sin(MathHelper.ToRadians(angle)) * speed * time;
            }
            else
            {
                Location.X += hspeed * time;
                Location.Y += vspeed * time;
            }
            // Speeds are derived from the scripted move so that bounces and free fall carry on
            // smoothly once the mode ends; a zero frame time would make these divisions infinite
            // or NaN.
            if (angleType || directType)
            {
                vspeed = (Location.Y - oldY) / time;
                hspeed = (Location.X - oldX) / time;
            }
            // facing keeps its old value when hspeed is exactly zero.
            if (hspeed < 0.0)
            {
                facing = -1f;
            }
            if (hspeed > 0.0)
            {
                facing = 1f;
            }
            // The sprite is flipped when facing right.
            if (facing == 1.0)
            {
                sprite.HorzFlip = true;
            }
            else
            {
                sprite.HorzFlip = false;
            }
            // The companions are moved onto the bomb every frame so their hitboxes follow it.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
            if (!dirtmasterDeathType)
            {
                Game1.instance.attackCollection.GameObjectsList[myAttack].masterLoc = Location;
                Game1.instance.attackCollection.GameObjectsList[myAttack].target = Location;
            }
            // BoundingBox is refreshed after the move, so the next off-screen test sees the
            // current frame.
            sprite.Update();
            sprite.SetBoundingBox(ref BoundingBox);
        }

        private void Draw()
        {
            sprite.Draw();
        }

        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
            {
                return;
            }
            // A hurtful sword swing with a new attackNum knocks the bomb away from the player at
            // collection slot 0. Example: sword power.X 300 with the bomb to the player's right
            // gives hspeed 300. The hit also cancels any running fuse, and bombs of the dirtmaster
            // death type ignore it.
            if (GameObject.GetType() == typeof(oSwordBox) && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dirtmasterDeathType)
            {
                angleType = false;
                directType = false;
                speed = 0f;
                hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (float)((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : (-1));
                vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y;
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                oHitStar star = default(oHitStar);
                star.Location = starLoc;
                Core.GameObjects.AddGameObject(ref star, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);
                detonationTime = 0f;
            }
            // Touching the player detonates the bomb unless the player is invincible, already hit
            // or dead.
            if (GameObject.GetType() == typeof(oTinyB) && !hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead && !dirtmasterDeathType)
            {
                explode = true;
            }
            // Another enemy impact detonates the bomb only in free mode, and never its own
            // companion impact.
            if (GameObject.GetType() == typeof(oEnemyImpact) && !directType && !angleType && !dirtmasterDeathType && ObjectIndex != myImpact)
            {
                explode = true;
            }
            // Contact with any bomb detonates this one; bombs of the dirtmaster death type ignore
            // every trigger in this method.
            if (GameObject.GetType() == typeof(oBomb) && !dirtmasterDeathType)
            {
                explode = true;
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
        /// The collection and layer are stored before Initialize, which needs Layer to place the
        /// companions; OldLocation is set afterwards so it matches the spawn point.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oBomb> ParentCollection, cLayer Layer)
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
        /// Rewinds to the frame's start so the engine can replay the move in CollisionStepMovement
        /// slices.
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
        /// Tile resolution runs only when the bomb moved this frame. It checks the tiles on the
        /// leading edges of the box, pushes the box out of the first solid one, and rescans until
        /// nothing overlaps.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D boxA = new BoundingBox2D(ref CollisionBox, ref Location);
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap tileMap = Layer.TileMap;
                cTileSet tileSet = tileMap.TileSet;
                int tileWidth = tileSet.TileWidth;
                int tileHeight = tileSet.TileHeight;
                bool resolved = false;
                while (!resolved)
                {
                    // Box edges are converted to tile indices and clamped to the map bounds.
                    int left = (int)boxA.X1 / tileWidth;
                    int top = (int)boxA.Y1 / tileHeight;
                    int right = (int)boxA.X2 / tileWidth;
                    int bottom = (int)boxA.Y2 / tileHeight;
                    if (left < 0)
                    {
                        left = 0;
                    }
                    if (top < 0)
                    {
                        top = 0;
                    }
                    if (right >= tileMap.Width)
                    {
                        right = tileMap.Width - 1;
                    }
                    if (bottom >= tileMap.Height)
                    {
                        bottom = tileMap.Height - 1;
                    }
                    // Capacity for one full column plus one full row; the shared scratch array
                    // only ever grows.
                    int tileCount = bottom - top + 1 + (right - left) + 1;
                    if (Core.TilesToCheck.Length < tileCount)
                    {
                        Core.TilesToCheck = new Point[tileCount];
                    }
                    int count = 0;
                    // With horizontal motion, the leading column (right or left) is queued for
                    // every row the box covers.
                    if (CollisionStepMovement.X > 0f)
                    {
                        for (int row = top; row <= bottom; row++)
                        {
                            Core.TilesToCheck[count++] = new Point(right, row);
                        }
                    }
                    else if (CollisionStepMovement.X < 0f)
                    {
                        for (int row = top; row <= bottom; row++)
                        {
                            Core.TilesToCheck[count++] = new Point(left, row);
                        }
                    }
                    if (CollisionStepMovement.Y > 0f)
                    {
                        // The leading row skips the corner column already queued by the column
                        // pass, so no tile is checked twice.
                        int column = ((!(CollisionStepMovement.X < 0f)) ? left : (left + 1));
                        int lastColumn = ((CollisionStepMovement.X > 0f) ? (right - 1) : right);
                        while (column <= lastColumn)
                        {
                            Core.TilesToCheck[count++] = new Point(column, bottom);
                            column++;
                        }
                    }
                    else if (CollisionStepMovement.Y < 0f)
                    {
                        int column = ((!(CollisionStepMovement.X < 0f)) ? left : (left + 1));
                        int lastColumn = ((CollisionStepMovement.X > 0f) ? (right - 1) : right);
                        while (column <= lastColumn)
                        {
                            Core.TilesToCheck[count++] = new Point(column, top);
                            column++;
                        }
                    }
                    resolved = true;
                    for (int i = 0; i < count && resolved != false; i++)
                    {
                        int x = Core.TilesToCheck[i].X;
                        int y = Core.TilesToCheck[i].Y;
                        // ushort.MaxValue marks an empty cell, which is skipped.
                        if (tileMap.Map[x, y].TileID == ushort.MaxValue)
                        {
                            continue;
                        }
                        eTileSolidity solidity = tileSet.TileList[tileMap.Map[x, y].TileID].Solidity;
                        if (solidity == eTileSolidity.Solid)
                        {
                            // Each push is the distance needed to clear the tile on that axis.
                            // Dividing it by the step gives how far back along the step the
                            // contact lies, and the axis with the smaller value is the one
                            // resolved.
                            float pushX = ((!(CollisionStepMovement.X > 0f)) ? ((float)((x + 1) * tileWidth) - boxA.X1) : (0f - (boxA.X2 - (float)(x * tileWidth))));
                            float pushY;
                            if (CollisionStepMovement.Y > 0f)
                            {
                                pushY = 0f - (boxA.Y2 - (float)(y * tileHeight));
                            }
                            else
                            {
                                pushY = (float)((y + 1) * tileHeight) - boxA.Y1;
                            }
                            float timeX = ((CollisionStepMovement.X == 0f) ? float.MaxValue : Math.Abs(pushX / CollisionStepMovement.X));
                            float timeY = ((CollisionStepMovement.Y == 0f) ? float.MaxValue : Math.Abs(pushY / CollisionStepMovement.Y));
                            // If the neighbouring tile on the vertical side is also solid, this
                            // contact is a seam inside a wall, so the vertical push is ruled out
                            // to avoid snagging on it; the block below does the same for
                            // horizontal pushes.
                            if (CollisionStepMovement.X != 0f)
                            {
                                if (CollisionStepMovement.Y > 0f)
                                {
                                    if (y - 1 >= 0 && tileMap.Map[x, y - 1].TileID != ushort.MaxValue && tileSet.TileList[tileMap.Map[x, y - 1].TileID].Solidity == eTileSolidity.Solid)
                                    {
                                        timeY = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.Y < 0f && y + 1 < tileMap.Height && tileMap.Map[x, y + 1].TileID != ushort.MaxValue && tileSet.TileList[tileMap.Map[x, y + 1].TileID].Solidity == eTileSolidity.Solid)
                                {
                                    timeY = float.MaxValue;
                                }
                            }
                            if (CollisionStepMovement.Y != 0f)
                            {
                                if (CollisionStepMovement.X > 0f)
                                {
                                    if (x - 1 >= 0 && tileMap.Map[x - 1, y].TileID != ushort.MaxValue && tileSet.TileList[tileMap.Map[x - 1, y].TileID].Solidity == eTileSolidity.Solid)
                                    {
                                        timeX = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.X < 0f && x + 1 < tileMap.Width && tileMap.Map[x + 1, y].TileID != ushort.MaxValue && tileSet.TileList[tileMap.Map[x + 1, y].TileID].Solidity == eTileSolidity.Solid)
                                {
                                    timeX = float.MaxValue;
                                }
                            }
                            if (timeX < timeY)
                            {
                                // CollisionResponseBias pushes slightly past the tile edge so the
                                // box ends clear of it.
                                Location.X += pushX + ((!(CollisionStepMovement.X > 0f)) ? Core.CollisionResponseBias : (-Core.CollisionResponseBias));
                            }
                            else
                            {
                                Location.Y += pushY + ((!(CollisionStepMovement.Y > 0f)) ? Core.CollisionResponseBias : (-Core.CollisionResponseBias));
                            }
                            // After any push the scan restarts with a rebuilt box and tile list.
                            resolved = false;
                            break;
                        }
                        // A one-way tile stops the box only when it is moving down, the tile is in
                        // the bottom row, and the box's bottom was at or above the tile top before
                        // this step.
                        if (solidity == eTileSolidity.OneWayTop && !(CollisionStepMovement.Y <= 0f) && y == bottom && !(boxA.Y2 - CollisionStepMovement.Y > (float)(y * tileHeight)))
                        {
                            // crossX is the X position at the moment the bottom edge met the tile
                            // top, found by backing up along the step's slope; the landing counts
                            // only if the box overlapped the tile horizontally at that moment.
                            float crossX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (boxA.Y2 - (float)(y * tileHeight));
                            if (crossX + CollisionBox.X1 < (float)((x + 1) * tileWidth) && crossX + CollisionBox.X2 > (float)(x * tileWidth))
                            {
                                Location.Y = y * tileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                resolved = false;
                            }
                        }
                    }
                    boxA.Set(ref CollisionBox, ref Location);
                }
            }
            // Object collisions are checked after tiles, against each type listed by the
            // collection.
            if (ParentCollection.CollideWithObjectTypes == null)
            {
                return;
            }
            foreach (Type collideWithObjectType in ParentCollection.CollideWithObjectTypes)
            {
                Core.GameObjects.GameObjectCollections[collideWithObjectType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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
        /// A full frame with collisions: record the start point, run Update, then split the move
        /// into slices. On a teleport frame the start point is reset, so the slice is zero.
        /// Example: a move of (10, -4) with 4 steps gives (2.5, -1) per slice.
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
            CollisionStepMovement = ((!(Location != OldLocation)) ? Vector2.Zero : ((Location - OldLocation) / Core.NumberOfCollisionSteps));
        }

        public void Internal_Draw()
        {
            // The engine's draw position is set before the sprite draws.
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide(ref GameObject, ObjectIndex);
        }
    }
}
