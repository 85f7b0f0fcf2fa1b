/*
 * Runs a rolling boulder enemy that chases the oTinyB at index 0, bounces around while knocked
 * back, can spawn three lotus objects around itself, and carries a sword box, an attack and an
 * enemy-impact object along with it. Initialize creates the three companions and keeps their
 * collection indices; every Update moves the boulder, writes its location into each companion's
 * target, and flags them for destruction when the boulder is flagged. The engine calls
 * Internal_UpdateWithCollisions to save the old location, run Update and split the frame's
 * movement into collision steps. Internal_CheckForCollisions then pushes the box out of solid and
 * one-way tiles and hands the boulder to other collections, whose contacts reach Collide.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oChaseBoulder : IGameObject<oChaseBoulder>
    {
        /// <summary>
        /// Tile ID the sweep skips as having nothing to collide with.
        /// </summary>
        const int EmptyTile = cTileMap.BLANK_TILE;

        public cSprite sprite;

        /// <summary>
        /// Multiplier applied to every distance, speed and box size below; Initialize sets it to 3.
        /// </summary>
        int scale;

        /// <summary>
        /// Collide only reacts while this stays above zero.
        /// </summary>
        public int hp;
        /// <summary>
        /// Latched true once the player at index 0 reports dead; nothing here resets it.
        /// </summary>
        bool playerDead;
        /// <summary>
        /// Reset to false at the start of every Update; Collide returns at once while it is true.
        /// </summary>
        bool handled;
        /// <summary>
        /// Seconds elapsed this frame, taken from Core.TimeElapsed; every speed and timer change in
        /// Update is scaled by it.
        /// </summary>
        float time;
        int hitNum;
        int impactNum;

        /// <summary>
        /// True selects the knocked-back bouncing branch of Update, and stops Collide from hurting
        /// anything; it clears once the bounce dies down.
        /// </summary>
        public bool hit;

        private float alpha;

        /// <summary>
        /// Knockback velocity, X 750 and Y -300 at scale 3, shared with the companions and applied
        /// to the player in Collide with X signed by facing.
        /// </summary>
        Vector2 power;
        int points;

        /// <summary>
        /// Unsigned rolling speed, eased toward maxSpeed in the chase branch; hspeed is this times
        /// facing.
        /// </summary>
        float walkSpeed;

        /// <summary>
        /// +1 right, -1 left; 0 means no direction was given, so Initialize aims at the player.
        /// </summary>
        public int facing;
        float turnTime;
        /// <summary>
        /// Cap on downward vspeed, 1200 at scale 3.
        /// </summary>
        float maxFall;

        float resistX, resistY;
        bool jump;
        bool dead;

        /// <summary>
        /// Pixels per second; positive is downward, because gravity adds to it and Update adds it
        /// to Location.Y.
        /// </summary>
        public float vspeed;
        public float hspeed;
        float gravity;
        /// <summary>
        /// Indices of the companions in their collections, as returned by AddGameObject; Update
        /// writes into these slots every frame.
        /// </summary>
        int myImpact;
        int myAttack;
        int mySword;
        float rollTimer;

        /// <summary>
        /// Recomputed every frame in the chase branch from the distance to the player.
        /// </summary>
        float maxSpeed, accel;

        /// <summary>
        /// Setting needsLotus makes the next Update spawn three lotus objects at 0, 120 and 240
        /// degrees and set hasLotus.
        /// </summary>
        public bool hasLotus;
        public bool needsLotus;
        /// <summary>
        /// Advances with distance rolled at 0.25 per pixel, while the sprite turns at 0.75 per
        /// pixel.
        /// </summary>
        public float lotusAngle;
        /// <summary>
        /// Handed to each spawned lotus as its myBoulder value.
        /// </summary>
        public int myNum;

        /// <summary>
        /// Counts down only while hasLotus is set; nothing here resets it.
        /// </summary>
        public float shotTime;

        private cGameObjectCollection<oChaseBoulder> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;
        /// <summary>
        /// Location before this frame's Update; the collision pass rewinds to it and replays the
        /// move in steps.
        /// </summary>
        private Vector2 OldLocation;
        /// <summary>
        /// One step's share of the frame's movement, set in Internal_UpdateWithCollisions.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// While true, the next collision update treats the new location as the start point, so the
        /// move is not swept.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        /// <summary>
        /// Offsets from Location; the tile probes and the sweep add it to Location to get world
        /// edges.
        /// </summary>
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// Needs the player at index 0 to exist whenever facing is 0, and needs Layer set, because
        /// all three companions are added to this.Layer. After each add, further fields are set
        /// through the collection slot at the returned index.
        /// </summary>
        void Initialize()
        {
            sprite = new cSprite();
            sprite.Init(Game1.instance.objects96x96, 0, 0, 2);

            alpha = 3;

            scale = 3;

            hitNum = -1;
            impactNum = -1;

            hp = 10000;

            points = 25;
            power.Y = -100 * scale;
            power.X = 250 * scale;

            resistX = (-10) * scale;
            resistY = (-30) * scale;

            // Integer division gives 500, times 3 is 1500 px/s².
            gravity = (1500 / 3) * scale;

            maxFall = 400 * scale;
            // 82.5 times 3 is 247.5; hspeed starts at this positive value whatever facing is.
            maxSpeed = (165f / 2) * scale;
            accel = 20 * scale;

            hspeed = maxSpeed;

            // Faces left (-1) when the player's X is less than the boulder's, otherwise right.
            if (facing == 0)
            {
                facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1;
            }

            CollisionBox = new BoundingBox2D(-24 * scale, -46 * scale, 24 * scale, 48 * scale);
            // Larger box given to the sword box and the attack; the enemy impact uses CollisionBox
            // instead.
            BoundingBox2D bbImpact = new BoundingBox2D(-28 * scale, -56 * scale, 28 * scale, 49 * scale);

            // Sword box that can break things and does 5 damage, with myMaster set to 1.
            oSwordBox temp = new oSwordBox();
            temp.Location = Location;
            temp.canBreak = true;
            temp.hurtful = true;
            temp.sDamage = 5;
            mySword = Core.GameObjects.AddGameObject<oSwordBox>(ref temp, this.Layer);
            Game1.instance.swordBoxCollection.GameObjectsList[mySword].CollisionBox = bbImpact;
            Game1.instance.swordBoxCollection.GameObjectsList[mySword].power = power;
            Game1.instance.swordBoxCollection.GameObjectsList[mySword].myMaster = 1;

            // Circular attack with radius 144 and push-back 120 at scale 3.
            oAttack tempa = new oAttack();
            tempa.Location = Location;
            tempa.circle = true;
            tempa.radius = 48 * scale;
            tempa.pushBack = 40 * scale;
            tempa.hurtful = true;
            myAttack = Core.GameObjects.AddGameObject<oAttack>(ref tempa, this.Layer);
            Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox = bbImpact;
            Game1.instance.attackCollection.GameObjectsList[myAttack].power = power;
            Game1.instance.attackCollection.GameObjectsList[myAttack].id = myAttack;

            // Its hurtful flag is toggled in Update, so it only hurts during fast knockback.
            oEnemyImpact tempi = new oEnemyImpact();
            tempi.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject<oEnemyImpact>(ref tempi, this.Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }

        void Update()
        {
            
            time = Core.TimeElapsed;

            handled = false;

            // 48 px at scale 3; the chase distance tiers are measured in multiples of it.
            float tinyWidth = scale * 16;

            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }


            turnTime -= time;
            if (hasLotus)
            {
                shotTime -= time;
            }


            // Runs once per request: needsLotus is cleared and hasLotus set in the same pass.
            if (!hasLotus && needsLotus)
            {
                for(int i = 0; i < 3; i++)
                {
                    oLotus temp = new oLotus();
                    temp.Location = Location;
                    temp.myBoulderAngle = 120*i;
                    temp.hasBoulder = true;
                    temp.myBoulder = myNum;
                    Core.GameObjects.AddGameObject<oLotus>(ref temp, this.Layer);
                }
                needsLotus = false;
                hasLotus = true;
            }

            
                // Knocked-back branch: bounce on floor, ceiling and walls, losing speed until it
                // settles.
                if (hit == true)
                {

                    // Probes one pixel below the box. Landing faster than 390 bounces back at half
                    // speed; anything slower stops vertical motion and clears hit.
                    if (this.Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0f) && vspeed >= 0.0f)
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

                        // Also halves horizontal speed above 120 on each landing; at or below
                        // that, it zeroes it and clears hit, so either axis settling ends the
                        // knockback.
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
                        // Airborne: gravity accumulates, e.g. 1500 × 1/60 s adds 25 px/s per
                        // frame.
                        vspeed = vspeed + this.gravity * time;
                    }

                    // Ceiling one pixel above while rising: flip to falling at the same speed.
                    if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0f) && vspeed < 0.0f)
                        vspeed = -vspeed;

                    // Wall checked only on the side it is moving toward. At 40 or more (unscaled),
                    // it reverses at half speed and turns that speed into an upward kick: 300
                    // becomes -150 with vspeed reduced by 150.
                    if (Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1f, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0.0f || Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1f, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0.0f)
                    {
                        if (Math.Abs(hspeed) >= 40.0f)
                        {
                            hspeed = -hspeed * 0.5f;
                            vspeed -= Math.Abs(hspeed);
                        }
                        else
                        {
                            hspeed = 0;
                        }
                    }

                    // Harmless by default; it becomes hurtful only while horizontal speed exceeds
                    // 300.
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;


                    if (Math.Abs(hspeed) > 100 * scale)
                    {
                        Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                        // When horizontal motion dominates, facing is set opposite to the sign of
                        // hspeed.
                        if (Math.Abs(vspeed) < Math.Abs(hspeed))
                        {
                            sprite.RunAnimation(1);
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
                        sprite.RunAnimation(1);
                    }
                    // Once settled, it faces the player again and the impact is made harmless
                    // before the chase branch takes over next frame.
                    if (hit == false)
                    {
                        vspeed = 0;

                        if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
                            facing = -1;
                        else
                            facing = 1;

                        Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                    }
                }
                else
                {

                    // Chase branch: roll toward facing at a speed set by the distance to the
                    // player.
                    if (turnTime > 0)
                        turnTime -= time;
                    // Landing faster than 300 bounces at a quarter of the speed; slower clears
                    // vspeed and jump.
                    if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed >= 0f) && vspeed >= 0.0f)
                    {
                        if (this.vspeed > 100 * scale)
                        {
                            this.vspeed = -this.vspeed * 0.25f;
                        }
                        else
                        {
                            this.vspeed = 0.0f;
                            this.jump = false;
                        }
                    }
                    else
                    {
                        this.vspeed = this.vspeed + this.gravity * time;
                        this.jump = true;
                    }

                    if (Game1.instance.swordBoxCollection.GameObjectsList[mySword].hitSomething)
                    {
                        Game1.instance.swordBoxCollection.GameObjectsList[mySword].hitSomething = false;
                    }
                    // Default ease rates: 120 up, 90 down at scale 3.
                    accel = 40 * scale;
                    int decel = 30 * scale;
                    Vector2 target = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
                    Vector2 distance = new Vector2(Math.Abs(Location.X - target.X), Math.Abs(Location.Y - target.Y));

                    // Speed tiers: 180 base; beyond 336 px, 270 with accel 180; beyond 576, 330;
                    // beyond 720, 450. A gap of 600 px gives 330 with accel still 180.
                    maxSpeed = (60 * scale);
                    
                    if (distance.X > 7 * tinyWidth)
                    {
						maxSpeed = (90 * scale);
                        accel = (60 * scale);
                    }
                    if (distance.X > 12 * tinyWidth)
                    {
						maxSpeed = (110 * scale);
                    }
                    if (distance.X > 15 * tinyWidth)
                    {
                        maxSpeed = (150 * scale);
                    }
                    // Forces a stop: maxSpeed 0, so walkSpeed falls by decel. Once hspeed is
                    // exactly 0, facing is set to 1.
                    if (Game1.instance.xanaduRulesCollection.GameObjectsList[0].handyTrigger2)
                    {
                        maxSpeed = 0;
                        accel = 120 * scale;
                        if (hspeed == 0)
                        {
                            facing = 1;
                        }
                    }

                    // Past X 28800 (600 × 48), with the player behind to the left, this overrides
                    // the earlier tiers and the stop with 270 and accel 180.
                    if (target.X >= 600 * tinyWidth && target.X < Location.X)
                    {
                        maxSpeed = (90 * scale);
                        accel = (60 * scale);
                    }
                    // Eases toward maxSpeed without overshoot, e.g. from 180 toward 330 at accel
                    // 180 it rises by 3 per 1/60 s frame and reaches 330 after 50 frames.
                    if (walkSpeed < maxSpeed)
                    {
                        walkSpeed += accel * time;
                        if (walkSpeed > maxSpeed)
                        {
                            walkSpeed = maxSpeed;
                        }
                    }
                    if (walkSpeed > maxSpeed)
                    {
                        walkSpeed -= decel * time;
                        if (walkSpeed < maxSpeed)
                        {
                            walkSpeed = maxSpeed;
                        }
                    }

                    hspeed = walkSpeed * (facing);

                    // Probes 6 px ahead of the leading edge, stopping 3 px above the bottom so the
                    // floor doesn't count. A wall reverses direction and hops upward at -360.
                    if (Layer.IsTileColumnSolid(Location.X + (facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + (2 * scale) * facing, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3f))
                    {
                            facing = -facing;
                            vspeed = -120 * scale;
                            hspeed = -hspeed;
                    }

                    // Ceiling bounce, the same as in the knocked-back branch.
                    if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1f, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0f) && vspeed < 0.0f)
                        vspeed = -vspeed;
                }

            // Direction is shown by rotation alone, so the sprite is never flipped.
            sprite.HorzFlip = false;

            if (vspeed > maxFall)
                vspeed = maxFall;

            if (hasLotus)
            {
                lotusAngle += (hspeed * time) * 0.25f;
            }
            sprite.SpriteTransform.Rotation += (hspeed * time) * 0.75f;

            // Moves freely here; Internal_CheckForCollisions later replays this move in steps
            // against tiles.
            Location.X += hspeed*time;
            Location.Y += vspeed*time;

            // Companions are flagged in the same frame so they don't outlive the boulder.
            if (Destroy == true)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
                Game1.instance.attackCollection.GameObjectsList[myAttack].Destroy = true;
                Game1.instance.swordBoxCollection.GameObjectsList[mySword].Destroy = true;
                
            }

            // Companions follow the boulder through their target field.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
            Game1.instance.attackCollection.GameObjectsList[myAttack].target = Location;
            Game1.instance.swordBoxCollection.GameObjectsList[mySword].target = Location;



            sprite.TintColor = new Color(1f, 1f, 1f, alpha);
            sprite.Update();
            sprite.SetBoundingBox(ref this.BoundingBox);
        }

        /// <summary>
        /// Draws at Display.LocalLocation, which Internal_Draw sets to Location first.
        /// </summary>
        void Draw()
        {
            sprite.Draw();
            BoundingBox2D worldBB = CollisionBox + Display.LocalLocation.Value;
        }

        /// <summary>
        /// Reacts only to an exact runtime type of oTinyB, oCat or oBee, and only while not knocked
        /// back and hp &gt; 0; ObjectIndex indexes the other object's collection.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled == true)
                return;

            if (GameObject.GetType() == typeof(oTinyB) && hit == false && hp > 0)
            {
                // Hurts only while rolling and only a living player, knocking them back in the
                // facing direction and upward.
                if (hspeed != 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit = true;
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hitBounce = false;
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hspeed = power.X * facing;
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].vspeed = power.Y;

                    //Lose life instead of instant death
                    if (Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincibleTime <= 0)
                    {
                        // Knockback is always applied, but hp drops by 1 and 1.5 s of
                        // invincibility starts only when invincibleTime has run out.
                        Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hp -= 1;
                        Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincibleTime = 1.5f;
                    }
                }
            }

            // Cats and bees are hit only while their ride flag is set; GetHit gets the knockback
            // and the boulder's position.
            if(GameObject.GetType() == typeof(oCat) && hit == false && hp > 0)
            {
                if(Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }

            if (GameObject.GetType() == typeof(oBee) && hit == false && hp > 0)
            {
                if (Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                }
            }
        }

        /// <summary>
        /// Accessors the engine uses to read and write bookkeeping state.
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

        /// <summary>
        /// Layer must be assigned before Initialize adds companions to it. OldLocation is copied
        /// afterwards, so it matches any location Initialize has set.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oChaseBoulder> ParentCollection, cLayer Layer)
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
        /// Rewinds to the pre-Update position so the collision pass can replay the move one step at
        /// a time.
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
        /// The tile sweep runs only when the boulder has moved. Each pass gathers the tiles at the
        /// leading edges of the world box, resolves the first blocking one, then rebuilds the box
        /// and repeats until a pass makes no change.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D worldBox = new BoundingBox2D(ref CollisionBox, ref Location);

            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap tileMap = Layer.TileMap;
                cTileSet tileSet = tileMap.TileSet;
                int tileWidth = tileSet.TileWidth;
                int tileHeight = tileSet.TileHeight;
                bool settled = false;

                while (!settled)
                {
                    // Integer tile coordinates, clamped to the map, e.g. X1 100 and X2 244 with 32
                    // px tiles give columns 3 to 7.
                    int left = (int)worldBox.X1 / tileWidth;
                    int top = (int)worldBox.Y1 / tileHeight;
                    int right = (int)worldBox.X2 / tileWidth;
                    int bottom = (int)worldBox.Y2 / tileHeight;

                    if (left < 0)
                        left = 0;
                    if (top < 0)
                        top = 0;
                    if (right >= tileMap.Width)
                        right = tileMap.Width - 1;
                    if (bottom >= tileMap.Height)
                        bottom = tileMap.Height - 1;

                    // Room for one column plus one row; the shared buffer only ever grows.
                    int needed = (bottom - top + 1) + (right - left + 1);
                    if (Core.TilesToCheck.Length < needed)
                        Core.TilesToCheck = new Point[needed];

                    int count = 0;
                    // Leading column, on the side the step moves toward.
                    if (CollisionStepMovement.X > 0f)
                    {
                        for (int y = top; y <= bottom; y++)
                            Core.TilesToCheck[count++] = new Point(right, y);
                    }
                    else if (CollisionStepMovement.X < 0f)
                    {
                        for (int y = top; y <= bottom; y++)
                            Core.TilesToCheck[count++] = new Point(left, y);
                    }

                    // Leading row. When moving sideways, the corner tile already listed in the
                    // column is left out, e.g. moving right it stops at right - 1.
                    if (CollisionStepMovement.Y != 0f)
                    {
                        int row = CollisionStepMovement.Y > 0f ? bottom : top;
                        int firstX = CollisionStepMovement.X >= 0f ? left : left + 1;
                        int lastX = CollisionStepMovement.X <= 0f ? right : right - 1;
                        for (int x = firstX; x <= lastX; x++)
                            Core.TilesToCheck[count++] = new Point(x, row);
                    }

                    // Any push clears this and breaks out, so the next pass rechecks from the new
                    // position.
                    settled = true;
                    for (int n = 0; n < count && settled; n++)
                    {
                        int tileX = Core.TilesToCheck[n].X;
                        int tileY = Core.TilesToCheck[n].Y;

                        if (tileMap.Map[tileX, tileY].TileID == EmptyTile)
                            continue;

                        eTileSolidity solidity = tileSet.TileList[(int)tileMap.Map[tileX, tileY].TileID].Solidity;

                        if (solidity == eTileSolidity.Solid)
                        {
                            // Distance back to the tile's near edge on each axis: negative to pull
                            // the leading edge back out, positive to push the trailing edge past
                            // the tile's far side.
                            float pushX = CollisionStepMovement.X > 0f
                                ? -(worldBox.X2 - tileX * tileWidth)
                                : (tileX + 1) * tileWidth - worldBox.X1;
                            float pushY = CollisionStepMovement.Y > 0f
                                ? -(worldBox.Y2 - tileY * tileHeight)
                                : (tileY + 1) * tileHeight - worldBox.Y1;

                            // Compares how many steps each overlap represents, e.g. 4 px over a 2
                            // px X step is 2, 10 px over a 1 px Y step is 10, so the push goes
                            // along X.
                            float stepsX = CollisionStepMovement.X == 0f ? float.MaxValue : Math.Abs(pushX / CollisionStepMovement.X);
                            float stepsY = CollisionStepMovement.Y == 0f ? float.MaxValue : Math.Abs(pushY / CollisionStepMovement.Y);

                            // When the tile behind on the vertical axis is also solid, this face
                            // is covered, so a vertical push is ruled out.
                            if (CollisionStepMovement.X != 0f)
                            {
                                if (CollisionStepMovement.Y > 0f)
                                {
                                    if (tileY - 1 >= 0 && tileMap.Map[tileX, tileY - 1].TileID != EmptyTile
                                        && tileSet.TileList[(int)tileMap.Map[tileX, tileY - 1].TileID].Solidity == eTileSolidity.Solid)
                                        stepsY = float.MaxValue;
                                }
                                else if (CollisionStepMovement.Y < 0f && tileY + 1 < tileMap.Height && tileMap.Map[tileX, tileY + 1].TileID != EmptyTile
                                    && tileSet.TileList[(int)tileMap.Map[tileX, tileY + 1].TileID].Solidity == eTileSolidity.Solid)
                                {
                                    stepsY = float.MaxValue;
                                }
                            }

                            // The same rule sideways: a solid neighbour behind on X rules out a
                            // horizontal push.
                            if (CollisionStepMovement.Y != 0f)
                            {
                                if (CollisionStepMovement.X > 0f)
                                {
                                    if (tileX - 1 >= 0 && tileMap.Map[tileX - 1, tileY].TileID != EmptyTile
                                        && tileSet.TileList[(int)tileMap.Map[tileX - 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                                        stepsX = float.MaxValue;
                                }
                                else if (CollisionStepMovement.X < 0f && tileX + 1 < tileMap.Width && tileMap.Map[tileX + 1, tileY].TileID != EmptyTile
                                    && tileSet.TileList[(int)tileMap.Map[tileX + 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                                {
                                    stepsX = float.MaxValue;
                                }
                            }

                            // The bias leaves the box just clear of the edge so it doesn't
                            // register as touching next pass.
                            if (stepsX < stepsY)
                                Location.X += pushX + (CollisionStepMovement.X > 0f ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                            else
                                Location.Y += pushY + (CollisionStepMovement.Y > 0f ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                            settled = false;
                            break;
                        }

                        // A one-way top tile blocks only a downward move whose box bottom was at
                        // or above the tile's top before this step.
                        if (solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0f && tileY == bottom
                            && worldBox.Y2 - CollisionStepMovement.Y <= tileY * tileHeight)
                        {
                            // Backtracks X along the step's slope to where the bottom crossed the
                            // tile top, and lands only if the box overlapped the tile horizontally
                            // at that point.
                            float previousX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (worldBox.Y2 - tileY * tileHeight);
                            if (previousX + CollisionBox.X1 < (tileX + 1) * tileWidth && previousX + CollisionBox.X2 > tileX * tileWidth)
                            {
                                Location.Y = tileY * tileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                settled = false;
                            }
                        }
                    }

                    // Rebuilds the world box from the adjusted Location for the next pass.
                    worldBox.Set(ref CollisionBox, ref Location);
                }
            }

            // Asks each listed collection to test this boulder against its objects on this layer;
            // hits arrive through Internal_Collide.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type objectType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[objectType].CollisionCheckOnLayer<oChaseBoulder>(ref this, ObjectIndex, LayerIndex);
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
        /// Splits the frame's move evenly, e.g. a move of (30, -12) over 6 steps gives (5, -2).
        /// After a teleport the start point is moved to the new location, so the step is zero.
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
            CollisionStepMovement = Location != OldLocation
                ? (Location - OldLocation) / Core.NumberOfCollisionSteps
                : Vector2.Zero;
        }

        /// <summary>
        /// Sets the draw origin before Draw runs.
        /// </summary>
        public void Internal_Draw()
        {
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide<U>(ref GameObject, ObjectIndex);
        }
    }
}
