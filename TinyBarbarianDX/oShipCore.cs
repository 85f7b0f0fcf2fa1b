/*
 * A stationary boss core sprite that runs a timed ring attack, takes damage from sword boxes and
 * other enemy impacts, knocks back the player and ridden mounts on contact, and explodes after a
 * three-second dying phase. Initialize spawns a companion oEnemyImpact and two oMiniShip gunners
 * and keeps their collection indices. Update then pushes state into those objects each frame: the
 * impact follows Location and inherits Destroy, and the gunners are set to zero hp once the core
 * dies. The region at the end gives the framework hooks for stepped tile collision and object-pair
 * callbacks into Collide.
 */
namespace TinyBarbarianDX
{
    using System;
    using Microsoft.Xna.Framework;
    using Quail2D;

    public struct oShipCore : IGameObject<oShipCore>
    {
        #region Sprites

        /// <summary>
        /// Only core is created and drawn; top and bottom are never initialised.
        /// </summary>
        cSprite core, top, bottom;

        #endregion

        #region Variables

        /// <summary>
        /// needShot and needParticles hand the attack cycle back and forth, so the warning ring and
        /// the shot ring each fire once per cycle.
        /// </summary>
        bool needShot;
        /// <summary>
        /// attackTimer drives the attack cycle, deadTimer measures the dying phase, and smokeTimer
        /// counts down between smoke puffs.
        /// </summary>
        float attackTimer, deadTimer, smokeTimer;

        bool playerDead;

        public int hp;

        int scale;

        bool needParticles;

        /// <summary>
        /// Cleared at the start of every Update; Collide returns at once while it is true.
        /// </summary>
        bool handled;

        float time;

        /// <summary>
        /// power is the knockback handed to the player, mounts and the companion impact; playerLoc
        /// is refreshed every frame from player slot 0.
        /// </summary>
        Vector2 playerLoc, power;

        /// <summary>
        /// These hold the attackNum of the last sword and impact attack taken, so one swing or
        /// impact deals damage only once; they start at -1.
        /// </summary>
        int hitNum, impactNum;

        float tileSize;

        /// <summary>
        /// Index of the companion oEnemyImpact in enemyImpactCollection; Collide also uses it to
        /// ignore the ship's own impact.
        /// </summary>
        int myImpact;
        /// <summary>
        /// Indices of the two gunners in miniShipCollection, used to set their hp to zero when the
        /// core dies.
        /// </summary>
        int topGunner, lowGunner;

        /// <summary>
        /// Per-frame flag: Update clears it, and Collide sets it on damage so contact knockback is
        /// skipped for the rest of that frame.
        /// </summary>
        public bool hit;
        float alpha;
        float hitTime;
        float resistX, resistY;
        public bool dead;
        float shotDelay;
        /// <summary>
        /// Score awarded on the killing blow; it is zeroed afterwards so the reward is paid only
        /// once.
        /// </summary>
        int points;
        public float vspeed;
        float hspeed;
        float gravity;
        #endregion

        cGameObjectCollection<oShipCore> ParentCollection;
        public cLayer Layer;
        #region Initialize

        /// <summary>
        /// Called from Internal_Initialize after Layer is assigned, because every AddGameObject
        /// call here places objects on that layer. Location is read to place the impact and
        /// gunners, so it must already be set when the ship is added.
        /// </summary>
        void Initialize()
        {
            core = new cSprite();
            core.Init(Game1.instance.beholder, 0, 0, 0);
            points = 1000;
            alpha = 3f;
            // All sizes scale with the game scale: with scale 3, a tile is 48 units and the
            // collision box runs from -30 to 30 on both axes.
            scale = Game1.instance.scale;
            tileSize = scale * 16;

            hitNum = -1;
            impactNum = -1;

            needParticles = true;

            hp = 12;

            // With scale 3 this is (120, -180): a push to the right and upward, because negative Y
            // is up in screen coordinates.
            power.Y = -60 * scale;
            power.X = 40 * scale;
            resistX = -10 * scale;
            resistY = -30 * scale;

            gravity = 500 * scale;

            CollisionBox = new BoundingBox2D(-10 * scale, -10 * scale, 10 * scale, 10 * scale);

            oEnemyImpact myImpactItem = new oEnemyImpact();
            myImpactItem.Location = new Vector2(Location.X, Location.Y);
            // The returned index is the impact's slot in enemyImpactCollection; the writes below
            // go through that list because the local struct is only a copy.
            myImpact = Core.GameObjects.AddGameObject(ref myImpactItem, Layer);

            // The impact gets the ship's box and knockback and learns its own id, which Collide
            // compares against myImpact.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;

            //Gunners
            oMiniShip topGunnerItem = new oMiniShip();
            // The gunners sit three tiles left of the core and 2.8 tiles above and below it; the
            // top one is flipped. With tileSize 48 the top gunner is at (X-144, Y-134.4).
            topGunnerItem.Location = new Vector2(Location.X - 3 * tileSize, Location.Y - 2.8f * tileSize);
            topGunnerItem.upSideDown = true;
            topGunnerItem.stationary = true;
            topGunner = Core.GameObjects.AddGameObject(ref topGunnerItem, Layer);
            
            oMiniShip bottomGunnerItem = new oMiniShip();
            bottomGunnerItem.Location = new Vector2(Location.X - 3 * tileSize, Location.Y + 2.8f * tileSize);
            bottomGunnerItem.stationary = true;
            lowGunner = Core.GameObjects.AddGameObject(ref bottomGunnerItem, Layer);
        }

        #endregion

        #region Update

        /// <summary>
        /// Runs once per frame: attack cycle, dying sequence, movement, syncing the companion
        /// impact, then the sprite.
        /// </summary>
        void Update()
        {
            time = Core.TimeElapsed;
            handled = false;
            hit = false;

            #region Player Check

            // The player is always read as entry 0 of tinyBCollection, so that collection must
            // hold at least one object before the ship updates.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
                playerDead = true;

            playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;

            // The attack clock runs only while the ship is alive and its X is no more than 1280
            // units right of the camera position, so an off-screen core does not attack.
            if (hp > 0 && (Location.X <= Game1.instance.mainCamera.CameraPosition.X + 1280))
                attackTimer += time;

            // After 6 seconds, a ring of 18 particles is placed as a one-second warning before the
            // shots at 7 seconds.
            if (attackTimer > 6f && needParticles)
            {
                for (int i = 18, k = 0; k < i; k++)
                {
                    float randDir = Core.RandomFloat(0, (float)(i / 360));

                    pParticleBehind iceParticle = new pParticleBehind();
                    iceParticle.sheet = Game1.instance.objects16x16;
                    iceParticle.spriteSeq = 71;

                    // Integer 360/18 is 20, so the particles sit at 0, 20, 40 … 340 degrees.
                    iceParticle.angle = (360 / i * k) + randDir;
                    iceParticle.speed = 60 * scale;

                    iceParticle.aliveTime = 0.5f;
                    // Each particle starts 2.2 tiles from the centre on the side opposite its own
                    // angle. For angle 0, cos(180) = -1, so it starts 105.6 units to the left when
                    // tileSize is 48.
                    iceParticle.Location = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(iceParticle.angle + 180)) * 2.2f * tileSize, Location.Y + (float)Math.Sin(MathHelper.ToRadians(iceParticle.angle + 180)) * 2.2f * tileSize);
                    iceParticle.perm = true;

                    iceParticle.alpha = 0f;
                    iceParticle.alphaDecay = Core.RandomFloatRange(-200, -200);
                    int index = Core.GameObjects.AddGameObject(ref iceParticle, Layer);

                    Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50);
                }

                needParticles = false;
                needShot = true;
            }

            // At 7 seconds, 16 shots leave the centre. Resetting attackTimer and re-arming
            // needParticles starts the next cycle.
            if (attackTimer > 7f && needShot)
            {
                for (int i = 16, k = 0; k < i; k++)
                {
                    float randDir = Core.RandomFloat(0, (float)(i / 360));

                    oShot shot = new oShot();
                    shot.CollisionBox = new BoundingBox2D(-3 * scale, -3 * scale, 3 * scale, 3 * scale);
                    shot.sheet = Game1.instance.objects16x16;
                    shot.spriteSeq = 65;

                    shot.power = new Vector2(40 * scale, -60 * scale);

                    shot.speed = 90 * scale;
                    // Integer 360/16 is 22, so shot k travels at 22*k degrees; shot 3, for
                    // example, flies at 66 degrees.
                    shot.angle = (360 / i * k) + randDir;
                    shot.goesThruWalls = true;

                    // All shots spawn at the core's centre and ignore walls, so they can cross the
                    // surrounding tiles.
                    shot.Location = Location;

                    Core.GameObjects.AddGameObject(ref shot, Layer);
                }

                needShot = false;
                needParticles = true;
                attackTimer = 0f;
            }

            // The dying phase starts when hp reaches zero. The gunners are forced to zero hp every
            // frame while it lasts.
            if (hp <= 0)
            {
                Game1.instance.miniShipCollection.GameObjectsList[topGunner].hp = 0;
                Game1.instance.miniShipCollection.GameObjectsList[lowGunner].hp = 0;
                
                deadTimer += time;
                // smokeTimer starts at 0, so the first dying frame spawns smoke at once; after
                // that, one puff appears every 0.05 seconds.
                smokeTimer -= time;
                if (smokeTimer <= 0)
                {
                    // Smoke spawns at a random point in a box 1.5 tiles left to 2 tiles right and
                    // 3.5 tiles above and below the centre.
                    BoundingBox2D particleBounds = new BoundingBox2D(-1.5f * tileSize, -3.5f * tileSize, 2f * tileSize, 3.5f * tileSize);
                    pParticle smoke = new pParticle();
                    smoke.sheet = Game1.instance.objects16x16;
                    smoke.spriteSeq = 34;

                    smoke.Location = new Vector2(Location.X + Core.RandomFloat(particleBounds.X1, particleBounds.X2), Location.Y + Core.RandomFloat(particleBounds.Y1, particleBounds.Y2));
                    smoke.alpha = 255;
                    smoke.dieAfterAnimating = true;
                    int index = Core.GameObjects.AddGameObject(ref smoke, Layer);

                    Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50);


                    //Rocks
                    for (int i = 0; i < 3; i++)
                    {
                        pParticle rock = new pParticle();
                        rock.sheet = Game1.instance.objects16x16;
                        rock.spriteSeq = 11;

                        rock.vspeed = -40 * scale;
                        rock.hspeed = Core.RandomFloat(-30, 30) * scale;

                        // Three rocks start from each smoke puff, thrown upward with a random
                        // horizontal speed of ±30*scale.
                        rock.Location = smoke.Location;
                        rock.alpha = 225;
                        rock.alphaDecay = Core.RandomFloatRange(200, 220);

                        int rockIndex = Core.GameObjects.AddGameObject(ref rock, Layer);

                        Game1.instance.particleCollection.GameObjectsList[rockIndex].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[rockIndex].sprite.VertFlip = Core.RandomChance(50);
                    }

                    smokeTimer = .05f;
                }
            }

            // After more than 3 seconds of dying comes the final burst: 6 fire particles, 16
            // rocks, tile clearing, then removal.
            if (deadTimer > 3f)
            {
                int totalShots = 6;
                for (int i = 0; i < totalShots; i++)
                {
                    float randDir = Core.RandomFloat(0, (float)(totalShots / 360));

                    pParticle fire = new pParticle();
                    fire.sheet = Game1.instance.objects16x16;
                    fire.spriteSeq = 34;

                    fire.angle = (360 / totalShots * i) + randDir;
                    fire.speed = 110 * scale;

                    // The last particle of each burst spawns at the exact centre; the others start
                    // 5 to 18 units out along their own angle.
                    if (i == totalShots - 1)
                        fire.Location = Location;
                    else
                        fire.Location = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(fire.angle)) * Core.RandomFloat(5, 18), Location.Y + (float)Math.Sin(MathHelper.ToRadians(fire.angle)) * Core.RandomFloat(5, 18));
                    fire.alpha = 255;
                    fire.dieAfterAnimating = true;
                    int index = Core.GameObjects.AddGameObject(ref fire, Layer);

                    Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50);
                }

                int totalRocks = 16;
                for (int i = 0; i < totalRocks; i++)
                {
                    float randDir = Core.RandomFloat(0, (float)(totalRocks / 360));

                    pParticle rock = new pParticle();
                    rock.sheet = Game1.instance.objects16x16;
                    rock.spriteSeq = 11;

                    rock.angle = (360 / totalRocks * i) + randDir;
                    rock.speed = 70 * scale;
                    rock.gravity = -50 * scale;

                    if (i == totalRocks - 1)
                        rock.Location = Location;
                    else
                        rock.Location = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(rock.angle)) * Core.RandomFloat(5, 18), Location.Y + (float)Math.Sin(MathHelper.ToRadians(rock.angle)) * Core.RandomFloat(5, 18));
                    rock.alpha = 255;
                    rock.alphaDecay = Core.RandomFloatRange(180, 200);
                    int index = Core.GameObjects.AddGameObject(ref rock, Layer);

                    Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50);
                    Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50);
                }

                // Blanks an 8 by 8 block of tiles around the core, using fixed 48-unit cells. For
                // Location (960, 480), the centre cell is (20, 10), so columns 15 to 22 and rows 6
                // to 13 are cleared.
                for (int i = 0; i < 8; i++)
                    for (int k = 0; k < 8; k++)
                        if (Layer.TileMap.Map[(int)(Location.X / 48) - 5 + i, (int)(Location.Y / 48) - 4 + k].TileID != cTileMap.BLANK_TILE)
                            Layer.TileMap.Map[(int)(Location.X / 48) - 5 + i, (int)(Location.Y / 48) - 4 + k].TileID = cTileMap.BLANK_TILE;

                // dead stops Collide from taking further hits; Destroy marks the core for removal
                // and is forwarded to the impact just below.
                dead = true;
                Destroy = true;
            }
            #endregion

            // The ship moves only by hspeed and vspeed. Initialize leaves both at zero and nothing
            // in this struct changes them.
            Location.X += hspeed * time;
            Location.Y += vspeed * time;           

            #region Enemy Impact

            // The companion impact is destroyed on the same frame as the core, so it never
            // outlives it.
            if (Destroy)
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;

            // The impact's target is set to the core's position every frame.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            #endregion

            // core.Update runs after the tint is set. SetBoundingBox then writes the sprite's
            // bounds into BoundingBox, which the framework reads through Internal_GetBoundingBox.
            core.TintColor = new Color(1f, 1f, 1f, alpha);
            core.Update();
            core.SetBoundingBox(ref BoundingBox);            
        }

        #endregion

        #region Draw

        void Draw()
        {
            core.Draw();

            // Display.LocalLocation is set to Location by Internal_Draw, so adding it turns the
            // relative CollisionBox into world space before drawing it in white.
            BoundingBox2D b = CollisionBox + Display.LocalLocation.Value;
            Display.DrawBoundingBox(ref b, Color.White);
        }

        #endregion

        #region Collide

        /// <summary>
        /// Called for each overlapping object of the types in CollideWithObjectTypes. ObjectIndex
        /// is that object's slot in its own collection, so every branch checks the type first and
        /// then indexes the matching collection.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
                return;

            // A sword box damages the core only while it is hurtful, only if this attackNum has
            // not already been counted, and only while the core is not dead.
            if (GameObject.GetType() == typeof(oSwordBox) && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead)
            {
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                // GetStarLoc picks where the hit star appears from both locations and both
                // collision boxes; the score popup reuses that point.
                Vector2 swordLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                oHitStar hitStar = new oHitStar();
                hitStar.Location = swordLoc;
                Core.GameObjects.AddGameObject(ref hitStar, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);

                hit = true;
                // Damage equals the sword box's sDamage. Setting hitSomething on the sword box
                // reports the hit back to the attacker.
                hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;

                // Only the blow that brings hp to zero or below pays out. Zeroing points stops a
                // later overkill hit from paying again.
                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;

                    pScoreItem scoreItem = new pScoreItem();
                    scoreItem.points = points;
                    scoreItem.Location = swordLoc;
                    Core.GameObjects.AddGameObject(ref scoreItem, Layer);

                    points = 0;
                }
            }

            // Touching a living core knocks the player back, unless the core was hit this frame or
            // the player is invincible, already hit or dead.
            if (GameObject.GetType() == typeof(oTinyB) && !hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
            {
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            // A cat or bee is knocked back only while it is being ridden.
            if (GameObject.GetType() == typeof(oCat) && !hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);

            if (GameObject.GetType() == typeof(oBee) && !hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);

            // Another enemy's impact deals one point of damage. It is ignored if it is the ship's
            // own impact, if the ship's own impact is currently hurtful, or if this attackNum was
            // already counted.
            if (GameObject.GetType() == typeof(oEnemyImpact) && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead)
            {
                impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;

                Vector2 iceLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                oHitStar hitStar = new oHitStar();
                hitStar.Location = iceLoc;
                Core.GameObjects.AddGameObject(ref hitStar, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);

                hp--;
                hit = true;

                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;

                    pScoreItem scoreItem = new pScoreItem();
                    scoreItem.points = points;
                    scoreItem.Location = iceLoc;
                    Core.GameObjects.AddGameObject(ref scoreItem, Layer);

                    points = 0;
                }
            }
        }

        #endregion

        #region [AUTOGENERATED] GameObjects Support
        public BoundingBox2D CollisionBox;
        public bool Destroy;
        /// <summary>
        /// Framework bookkeeping: the object's previous slot, returned and stored by the two
        /// Internal_ accessors below.
        /// </summary>
        int PrevObjectIndex;
        public bool Teleport;
        public Vector2 CollisionStepMovement;
        public Vector2 Location;
        /// <summary>
        /// The position at the start of the frame's movement; stepped collision replays the
        /// movement from here.
        /// </summary>
        Vector2 OldLocation;
        public BoundingBox2D BoundingBox;
        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }
        public bool Internal_GetDestroy() { return Destroy; }
        public bool Internal_GetTeleport() { return Teleport; }
        public void Internal_GetLocation(out Microsoft.Xna.Framework.Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out Quail2D.BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out Quail2D.BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }
        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }
        /// <summary>
        /// Layer and ParentCollection must be assigned before Initialize, because Initialize adds
        /// objects to Layer. OldLocation is taken afterwards, so it holds the position the object
        /// was added at.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<TinyBarbarianDX.oShipCore> ParentCollection, global::Quail2D.cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            PrevObjectIndex = -1;
            // Teleport is true for the first UpdateWithCollisions, so the initial placement is not
            // treated as movement to sweep through tiles.
            Teleport = true;
            Initialize();
            OldLocation = this.Location;
        }
        public void Internal_Kill() { }
        /// <summary>
        /// Rewinds to the start of the frame, so the stepped movement below replays the frame's
        /// full displacement in equal parts.
        /// </summary>
        public void Internal_PrepareForCollision() { Location = OldLocation; }
        public void Internal_DoCollisionStepMovement() { Location += CollisionStepMovement; }
        /// <summary>
        /// Tile resolution loops: each pass checks the tiles on the leading edges of the box,
        /// pushes out of the first solid hit, and rebuilds the box. It stops when a pass finds
        /// nothing. Object collisions are then dispatched for each configured type.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D CollisionBox_Abs = new BoundingBox2D(ref CollisionBox, ref Location);
            
            // Tiles are only checked when the object actually moved this frame and the layer has a
            // tile map.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;
                bool NoCollFound = false;
                while (!NoCollFound)
                {
                    // Box corners are converted to tile cells and clamped to the map. With 16-unit
                    // tiles, a box from x 40 to 70 covers columns 2 to 4.
                    int x1 = (int)CollisionBox_Abs.X1 / TileWidth;
                    int y1 = (int)CollisionBox_Abs.Y1 / TileHeight;
                    int x2 = (int)CollisionBox_Abs.X2 / TileWidth;
                    int y2 = (int)CollisionBox_Abs.Y2 / TileHeight;
                    if (x1 < 0) x1 = 0;
                    if (y1 < 0) y1 = 0;
                    if (x2 >= TileMap.Width) x2 = TileMap.Width - 1;
                    if (y2 >= TileMap.Height) y2 = TileMap.Height - 1;

                    // The leading column plus the leading row never hold more than rows + columns
                    // cells. The shared TilesToCheck buffer is only reallocated when it is too
                    // small.
                    int NumTiles = (y2 - y1 + 1) + (x2 - x1 + 1);
                    if (Core.TilesToCheck.Length < NumTiles)
                        Core.TilesToCheck = new Point[NumTiles];

                    int n = 0;
                    // The leading column is the right edge when moving right and the left edge
                    // when moving left.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int i = y1; i <= y2; i++)
                            Core.TilesToCheck[n++] = new Point(x2, i);
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int i = y1; i <= y2; i++)
                            Core.TilesToCheck[n++] = new Point(x1, i);
                    }

                    // The leading row is the bottom edge when moving down and the top edge when
                    // moving up. The corner cell already in the column is skipped, so it is not
                    // checked twice.
                    if (CollisionStepMovement.Y > 0)
                    {
                        int xStart = (CollisionStepMovement.X < 0) ? x1 + 1 : x1;
                        int xEnd = (CollisionStepMovement.X > 0) ? x2 - 1 : x2;
                        for (int i = xStart; i <= xEnd; i++)
                            Core.TilesToCheck[n++] = new Point(i, y2);
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        int xStart = (CollisionStepMovement.X < 0) ? x1 + 1 : x1;
                        int xEnd = (CollisionStepMovement.X > 0) ? x2 - 1 : x2;
                        for (int i = xStart; i <= xEnd; i++)
                            Core.TilesToCheck[n++] = new Point(i, y1);
                    }

                    // The scan stops at the first tile that changes Location; the outer loop then
                    // rebuilds the box and scans again.
                    NoCollFound = true;
                    for (int i = 0; i < n && NoCollFound != false; i++)
                    {
                        int x = Core.TilesToCheck[i].X;
                        int y = Core.TilesToCheck[i].Y;
                        if (TileMap.Map[x, y].TileID == cTileMap.BLANK_TILE)
                            continue;
                        eTileSolidity Solidity = TileSet.TileList[TileMap.Map[x, y].TileID].Solidity;
                        if (Solidity == eTileSolidity.Solid)
                        {
                            // offX and offY are the signed pushes that would put the box flush
                            // against this tile's near side on each axis.
                            float offX;
                            if (CollisionStepMovement.X > 0)
                                offX = -(CollisionBox_Abs.X2 - x * TileWidth);
                            else
                                offX = (x + 1) * TileWidth - CollisionBox_Abs.X1;
                            float offY;
                            if (CollisionStepMovement.Y > 0)
                                offY = -(CollisionBox_Abs.Y2 - y * TileHeight);
                            else
                                offY = (y + 1) * TileHeight - CollisionBox_Abs.Y1;
                            // Each depth is the push measured in step lengths. The axis needing
                            // the smaller fraction is the one the box most recently crossed, so
                            // that is the axis it is pushed back along. A zero step on an axis
                            // rules that axis out.
                            float xDepth = (CollisionStepMovement.X == 0) ? float.MaxValue : Math.Abs(offX / CollisionStepMovement.X);
                            float yDepth = (CollisionStepMovement.Y == 0) ? float.MaxValue : Math.Abs(offY / CollisionStepMovement.Y);

                            // If the tile behind this one vertically is also solid, this is an
                            // inner seam of a wall, so the vertical push is ruled out and the box
                            // slides along the wall.
                            if (CollisionStepMovement.X != 0)
                            {
                                if (CollisionStepMovement.Y > 0)
                                {
                                    if (y - 1 >= 0 && TileMap.Map[x, y - 1].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity otherSolid = TileSet.TileList[TileMap.Map[x, y - 1].TileID].Solidity;
                                        if (otherSolid == eTileSolidity.Solid)
                                            yDepth = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.Y < 0)
                                {
                                    if (y + 1 < TileMap.Height && TileMap.Map[x, y + 1].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity otherSolid = TileSet.TileList[TileMap.Map[x, y + 1].TileID].Solidity;
                                        if (otherSolid == eTileSolidity.Solid)
                                            yDepth = float.MaxValue;
                                    }
                                }
                            }
                            // The same seam test horizontally: a solid neighbour behind the tile
                            // rules out the horizontal push, so the box can slide along floors and
                            // ceilings.
                            if (CollisionStepMovement.Y != 0)
                            {
                                if (CollisionStepMovement.X > 0)
                                {
                                    if (x - 1 >= 0 && TileMap.Map[x - 1, y].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity otherSolid = TileSet.TileList[TileMap.Map[x - 1, y].TileID].Solidity;
                                        if (otherSolid == eTileSolidity.Solid)
                                            xDepth = float.MaxValue;
                                    }
                                }
                                else if (CollisionStepMovement.X < 0)
                                {
                                    if (x + 1 < TileMap.Width && TileMap.Map[x + 1, y].TileID != cTileMap.BLANK_TILE)
                                    {
                                        eTileSolidity otherSolid = TileSet.TileList[TileMap.Map[x + 1, y].TileID].Solidity;
                                        if (otherSolid == eTileSolidity.Solid)
                                            xDepth = float.MaxValue;
                                    }
                                }
                            }

                            // CollisionResponseBias pushes the box slightly past flush, so it does
                            // not register as touching the same tile on the next pass.
                            if (xDepth < yDepth)
                                Location.X += offX + ((CollisionStepMovement.X > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            else
                                Location.Y += offY + ((CollisionStepMovement.Y > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            NoCollFound = false;
                            break;
                        }
                        // A one-way platform stops the box only when moving down, when the tile is
                        // in the bottom row, and when the box's bottom was at or above the tile
                        // top before this step.
                        if (Solidity == eTileSolidity.OneWayTop)
                        {
                            if (CollisionStepMovement.Y > 0 && y == y2 && (CollisionBox_Abs.Y2 - CollisionStepMovement.Y) <= y * TileHeight)
                            {
                                // Interpolates back along the step to the X where the bottom edge
                                // met the tile top. For example, with step (4, 8) and the bottom 2
                                // units into the tile, the X is Location.X - 1. The box lands only
                                // if it overlapped the tile horizontally at that moment.
                                float xAtCollision = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * ((CollisionBox_Abs.Y2) - y * TileHeight);
                                if (xAtCollision + CollisionBox.X1 < (x + 1) * TileWidth && xAtCollision + CollisionBox.X2 > x * TileWidth)
                                {
                                    Location.Y = y * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                    NoCollFound = false;
                                }
                            }
                        }
                    }
                    // Recomputes the absolute box from the corrected Location before the next
                    // pass.
                    CollisionBox_Abs.Set(ref CollisionBox, ref Location);
                }
            }
            
            // Pairs with every collection in CollideWithObjectTypes; those checks end up calling
            // Internal_Collide on this ship with the other object.
            if (ParentCollection.CollideWithObjectTypes != null)
                foreach (Type T in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[T].CollisionCheckOnLayer<oShipCore>(ref this, ObjectIndex, LayerIndex);
        }
        public void Internal_Update()
        {
            Update();
        }
        public void Internal_LateUpdate() { }
        /// <summary>
        /// OldLocation is captured before Update moves the ship. CollisionStepMovement is then the
        /// frame's displacement split into NumberOfCollisionSteps equal parts.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;
            Update();
            // On the first call, OldLocation is moved to the new Location, so the step becomes
            // zero and no tile sweep happens from the spawn point.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            // Example: moving (12, -6) with 3 collision steps gives a step of (4, -2). No movement
            // gives Vector2.Zero, which also skips the tile check.
            CollisionStepMovement = (Location != OldLocation) ? (Location - OldLocation) / (Core.NumberOfCollisionSteps) : Vector2.Zero;
        }
        public void Internal_Draw()
        {
            // Draw uses positions relative to Display.LocalLocation, so it must be set to Location
            // before Draw runs.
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
