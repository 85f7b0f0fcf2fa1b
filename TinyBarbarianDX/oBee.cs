/*
 * A bee the player can ride, built as a Quail2D game object. Internal_Initialize stores the
 * collection and layer, then runs Initialize. Internal_UpdateWithCollisions runs Update, which
 * works out hspeed and vspeed for the current state (dead, tumbling, way points, ridden, following
 * or hovering), stops them at nearby tiles and moves the bee. It then splits the frame's movement
 * into collision steps, which Internal_CheckForCollisions pushes out of solid tiles before passing
 * object contacts to Collide. While ridden, the bee writes the rider's position straight into the
 * player's struct, and hits from Collide or GetHit set hit, which the next Update turns into a
 * throw-off and a half-second tumble.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    // A giant bee the player can ride (the flying counterpart of oCat).
    //  - Level marker 36 (Game1.LoadLevel): a wild bee that hovers where it was placed, facing as the marker.
    //    Landing on it from above mounts it; while ridden it flies where the player steers it.
    //    The player's sword knocks an unridden wild bee about (never a loyal or way-point bee);
    //    a bee dies when its hp run out.
    //  - loyal (room rules, when the player left the last room riding a bee): the player starts
    //    the room on its back, and when she gets off it follows her.
    //  - spawnBee (oXanaduRules' bee chase): flies the rules' way points (followWayPoints) and carries
    //    a bee chain (oChainH.beeChain) for the player to hang from.
    // Enemies and shots call GetHit while it is ridden: the rider is thrown off and the bee tumbles.
    //
    // Sprite sheet Game1.instance.bee: 0 = fly (frame 1: wings down, body a pixel lower), 1 = hit, 2 = dead.
    public struct oBee : IGameObject<oBee>
    {
        /// <summary>
        /// time is the frame's elapsed seconds, cached at the top of Update. Steer, Seek and
        /// FollowWayPoints read it, so they only make sense when called from Update. scale
        /// multiplies every pixel constant.
        /// </summary>
        cSprite sprite;
        int scale;
        float time;

        /// <summary>
        /// Kept in step with player.ride and player.rideBee: Update clears it as soon as the player
        /// is no longer riding a bee.
        /// </summary>
        public bool ride;
        public bool loyal;
        public bool spawnBee;
        public bool followWayPoints;
        /// <summary>
        /// Either 1 or -1. A zero from a level marker becomes 1 in Initialize. The sprite is
        /// flipped when facing is 1.
        /// </summary>
        public int facing;
        public bool dead;
        bool hit;
        /// <summary>
        /// Starts at 3. GetHit takes off 1 and a sword hit takes off sword.sDamage. Death is only
        /// decided when a tumble ends.
        /// </summary>
        int hp;

        float hspeed;
        float vspeed;

        float flySpeed;
        float climbSpeed;
        float pathSpeed;
        float accel;
        float decel;
        float gravity;
        float maxFall;

        /// <summary>
        /// Set to 1 second by GetHit. It counts down only while not tumbling, so the 0.5 s tumble
        /// plus 1 s of countdown gives about 1.5 s before GetHit works again.
        /// </summary>
        float invincibleTime;
        float hitTime;
        /// <summary>
        /// Used as the tint alpha. It keeps its start value while alive. On death it is reset to 1
        /// and loses one unit per second, so the body fades in about one second and is destroyed at
        /// 0.
        /// </summary>
        float alpha;
        /// <summary>
        /// In degrees, advanced 360 per second by Seek, so the hover bobs once a second.
        /// </summary>
        float bobAngle;
        /// <summary>
        /// A copy of loyal that the first Update uses once to put the player back on the bee.
        /// </summary>
        bool mountAtStart;

        /// <summary>
        /// The point Seek flies to. It is reset to the current position whenever a rider leaves or
        /// a tumble ends, so a wild bee hovers where it was left rather than going back to its
        /// marker.
        /// </summary>
        Vector2 home;
        Vector2 throwPower;
        Vector2 riderOffset;

        /// <summary>
        /// attackNum of the last sword swing and the last impact that landed. A swing that overlaps
        /// the bee for several frames counts only once.
        /// </summary>
        int hitNum;
        int impactNum;
        /// <summary>
        /// Index of the next way point in the rules' wayPoints array.
        /// </summary>
        int myPoint;
        /// <summary>
        /// Index of this bee's chain in chainHCollection, or -1 when it has none.
        /// </summary>
        int myChain;

        private cGameObjectCollection<oBee> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;
        /// <summary>
        /// Position at the start of the frame. Internal_PrepareForCollision rewinds to it before
        /// the stepped collision pass.
        /// </summary>
        private Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;

        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// Runs once from Internal_Initialize after Layer is set. It relies on the creator having
        /// set Location, facing, loyal and spawnBee already.
        /// </summary>
        void Initialize()
        {
            scale = Game1.instance.scale;
            sprite = new cSprite();
            sprite.Init(Game1.instance.bee, 0, 0, 0);

            hp = 3;
            alpha = 3;
            hitNum = -1;
            impactNum = -1;
            myChain = -1;

            // Speeds in pixels per second. With scale 2, flySpeed is 180 and accel 480, so full
            // speed from rest takes 0.375 s.
            flySpeed = 90 * scale;
            climbSpeed = 70 * scale;
            pathSpeed = 70 * scale;
            accel = 240 * scale;
            decel = 120 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;
            throwPower = new Vector2(70 * scale, -100 * scale);

            if (facing == 0)
            {
                facing = 1;
            }

            home = Location;
            mountAtStart = loyal;

            // A box 14 by 10 units times scale, centred on Location. While ridden, Update raises
            // its top to -18 * scale so the rider also meets ceilings.
            CollisionBox = new BoundingBox2D(-7 * scale, -5 * scale, 7 * scale, 5 * scale);

            if (spawnBee)
            {
                // Way points are only followed when rules object 0 has beeChase on and a non-empty
                // way point list. Otherwise a spawned bee just hovers at home. This assumes
                // xanaduRulesCollection already holds an element 0.
                followWayPoints = Game1.instance.xanaduRulesCollection.GameObjectsList[0].beeChase
                    && Game1.instance.xanaduRulesCollection.GameObjectsList[0].wayPoints != null
                    && Game1.instance.xanaduRulesCollection.GameObjectsList[0].maxWayPoints > 0;

                // The chain goes on the same layer. Its index is kept so Update can move it to
                // ChainLocation each frame and destroy it with the bee.
                oChainH chain = new oChainH();
                chain.beeChain = true;
                chain.draw = true;
                chain.Location = ChainLocation();
                myChain = Core.GameObjects.AddGameObject(ref chain, Layer);
            }
        }

        void Update()
        {
            time = Core.TimeElapsed;

            // Invincibility is paused during a tumble, so the grace period starts once the bee is
            // back under control.
            if (invincibleTime > 0 && !hit)
            {
                invincibleTime -= time;
            }

            // Taken by ref so the writes below reach the player stored in the collection, not a
            // copy.
            ref oTinyB player = ref Game1.instance.tinyBCollection.GameObjectsList[0];

            // came in from the last room on the player's bee: carry her on
            if (mountAtStart)
            {
                mountAtStart = false;
                // Only if the player is alive and not already riding something.
                if (player.hp > 0 && !player.dead && !player.ride)
                {
                    facing = player.sprite.HorzFlip ? -1 : 1;
                    Location = new Vector2(player.Location.X, player.Location.Y + 4 * scale);
                    home = Location;
                    // With Teleport set, Internal_UpdateWithCollisions resets OldLocation, so the
                    // jump to the player is not swept through tiles.
                    Teleport = true;
                    Mount(0);
                }
            }

            // she got off (up + jump) or is riding something else now
            if (ride && (!player.ride || !player.rideBee))
            {
                ride = false;
                // Hover where she got off instead of flying back to the old home.
                home = Location;
            }

            // thrown off, as oCat does
            if (hit && ride)
            {
                ride = false;
                home = Location;
                player.ride = false;
                player.rideBee = false;
                player.hit = true;
                player.hitBounce = false;
                // Thrown in the direction of the bee's hspeed, which GetHit has just pointed away
                // from the enemy. With an enemy on the left, the player goes right at 70 * scale
                // and up at 100 * scale.
                player.hspeed = throwPower.X * (hspeed >= 0 ? 1 : -1);
                player.vspeed = throwPower.Y;
            }

            // Must follow the ride checks above, so the box shrinks back in the same frame the
            // rider leaves.
            CollisionBox.Y1 = ride ? -18 * scale : -5 * scale;

            // A dead bee falls under gravity and its sideways drift dies down. It is destroyed
            // once faded or 50 * scale below the bottom of the map.
            if (dead)
            {
                sprite.RunAnimation(2);
                vspeed += gravity * time;
                hspeed = Approach(hspeed, 0, decel * time);
                alpha -= time;
                if (alpha <= 0 || Location.Y > Layer.TileMap.Height * Layer.TileMap.TileSet.TileHeight + 50 * scale)
                {
                    Destroy = true;
                }
            }
            else if (hit)
            {
                sprite.RunAnimation(1);
                hitTime += time;
                vspeed += gravity * time;
                if (hitTime >= 0.5f)
                {
                    hitTime = 0;
                    hit = false;
                    if (hp <= 0)
                    {
                        dead = true;
                        alpha = 1;
                    }
                    else
                    {
                        hspeed = 0;
                        vspeed = 0;
                        home = Location;
                    }
                }
            }
            else
            {
                // Order of priority: way points, then ridden, then following a loyal rider, then
                // hovering at home.
                sprite.RunAnimation(0);

                if (followWayPoints)
                {
                    FollowWayPoints();
                }
                else if (ride)
                {
                    if (player.dead)
                    {
                        // A dead rider can't steer, so the bee drifts to a stop.
                        hspeed = Approach(hspeed, 0, decel * time);
                        vspeed = Approach(vspeed, 0, decel * time);
                    }
                    else
                    {
                        Steer(ref player);
                    }
                }
                else if (loyal && !player.dead && !player.ride)
                {
                    // hover above and behind her, ready to be jumped on again
                    int playerFacing = player.sprite.HorzFlip ? -1 : 1;
                    // The target is 14 * scale behind the player and 18 * scale above. With scale
                    // 1, a player at (100, 50) facing right gives (86, 32).
                    Seek(new Vector2(player.Location.X - 14 * scale * playerFacing, player.Location.Y - 18 * scale));
                    // Turn with the direction of travel only when moving faster than 10 * scale.
                    // Otherwise match the player, so the bee does not flicker while hovering.
                    if (Math.Abs(hspeed) > 10 * scale)
                    {
                        facing = hspeed > 0 ? 1 : -1;
                    }
                    else
                    {
                        facing = playerFacing;
                    }
                }
                else
                {
                    Seek(home);
                }
            }

            // Only the downward speed is capped. Climbing is limited by climbSpeed in Steer and
            // Seek.
            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            // walls, floor and ceiling
            if ((hspeed > 0 && Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2))
                || (hspeed < 0 && Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2)))
            {
                hspeed = 0;
            }
            if (vspeed > 0 && Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, true))
            {
                vspeed = 0;
                // A tumbling or dead bee stops sliding when it lands.
                if (hit || dead)
                {
                    hspeed = 0;
                }
            }
            if (vspeed < 0 && Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2))
            {
                vspeed = 0;
            }

            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            sprite.HorzFlip = facing == 1;
            // The float Color constructor takes alpha here. A live bee never lowers its start
            // value, so it stays fully opaque.
            sprite.TintColor = new Color(1, 1, 1, alpha);
            sprite.Update();
            sprite.SetBoundingBox(ref BoundingBox);

            // 2 * scale towards the tail and 3 or 4 * scale up. The smaller lift matches the
            // wings-down frame, so with scale 2 the rider moves between 8 and 6 pixels above
            // Location along with the body.
            riderOffset = new Vector2(Location.X - 2 * scale * facing, Location.Y - ((sprite.AnimationSequence == 0 && sprite.AnimationFrame == 1) ? 3 : 4) * scale);

            // Rewritten every frame so the player follows the bee's movement. The player's flip is
            // the opposite of the bee's.
            if (ride)
            {
                player.sprite.HorzFlip = !sprite.HorzFlip;
                player.rideAnim = 27;
                player.rideLocation = riderOffset;
                player.mountLocation = new Vector2(Location.X, Location.Y - 4 * scale);
            }

            // The chain is moved after the bee, so it matches this frame's position. It is
            // destroyed in the same frame as the bee.
            if (myChain != -1)
            {
                Game1.instance.chainHCollection.GameObjectsList[myChain].Location = ChainLocation();
                if (Destroy)
                {
                    Game1.instance.chainHCollection.GameObjectsList[myChain].Destroy = true;
                }
            }
        }

        // the player steers a ridden bee
        void Steer(ref oTinyB player)
        {
            // Input speeds up by accel per second up to flySpeed. With no input, speed falls by
            // decel per second, so at scale 1 a full 90 px/s takes 0.75 s to stop.
            if (Game1.instance.right)
            {
                hspeed = Math.Min(hspeed + accel * time, flySpeed);
            }
            else if (Game1.instance.left)
            {
                hspeed = Math.Max(hspeed - accel * time, -flySpeed);
            }
            else
            {
                hspeed = Approach(hspeed, 0, decel * time);
            }

            if (Game1.instance.down)
            {
                vspeed = Math.Min(vspeed + accel * time, climbSpeed);
            }
            else if (Game1.instance.up)
            {
                vspeed = Math.Max(vspeed - accel * time, -climbSpeed);
            }
            else
            {
                vspeed = Approach(vspeed, 0, decel * time);
            }

            // turn with the stick, but not in the middle of her swing
            if (!(player.attack && player.sprite.IsAnimating()))
            {
                if (Game1.instance.right)
                {
                    facing = 1;
                }
                else if (Game1.instance.left)
                {
                    facing = -1;
                }
            }
        }

        // fly towards a point, bobbing up and down
        void Seek(Vector2 target)
        {
            // Wrap the angle back into 0 to 360.
            bobAngle += 360 * time;
            if (bobAngle >= 360)
            {
                bobAngle -= 360;
            }
            // The target is moved up and down by up to 2 * scale pixels for the bob.
            target.Y += (float)Math.Sin(MathHelper.ToRadians(bobAngle)) * 2 * scale;

            // Speed is four times the remaining distance, clamped. At scale 1, 10 px away gives 40
            // px/s, while 30 px gives 120, capped at 90.
            hspeed = MathHelper.Clamp((target.X - Location.X) * 4, -flySpeed, flySpeed);
            vspeed = MathHelper.Clamp((target.Y - Location.Y) * 4, -climbSpeed, climbSpeed);
        }

        // bee chase: fly from way point to way point, then on out of sight
        void FollowWayPoints()
        {
            if (myPoint < Game1.instance.xanaduRulesCollection.GameObjectsList[0].maxWayPoints)
            {
                Vector2 toPoint = Game1.instance.xanaduRulesCollection.GameObjectsList[0].wayPoints[myPoint] - Location;
                float distance = toPoint.Length();
                // When the point is within one frame's travel, the index moves on. hspeed and
                // vspeed keep their old values that frame, so the bee carries on at its last
                // speed.
                if (distance <= pathSpeed * time)
                {
                    myPoint++;
                }
                else
                {
                    hspeed = toPoint.X / distance * pathSpeed;
                    vspeed = toPoint.Y / distance * pathSpeed;
                }
            }
            else if (!ride && Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
            {
                Destroy = true;
            }

            // Facing only changes with real sideways motion, so a vertical leg keeps the last
            // facing.
            if (Math.Abs(hspeed) > 1)
            {
                facing = hspeed > 0 ? 1 : -1;
            }
        }

        /// <summary>
        /// Zeroes the bee's speed and sets every rider field the player needs. EndCombo cancels any
        /// attack in progress first.
        /// </summary>
        void Mount(int PlayerIndex)
        {
            ref oTinyB player = ref Game1.instance.tinyBCollection.GameObjectsList[PlayerIndex];

            ride = true;
            hspeed = 0;
            vspeed = 0;
            riderOffset = new Vector2(Location.X - 2 * scale * facing, Location.Y - 4 * scale);

            player.EndCombo();
            player.ride = true;
            player.rideBee = true;
            player.rideAnim = 27;
            player.rideLocation = riderOffset;
            player.mountLocation = new Vector2(Location.X, Location.Y - 4 * scale);
        }

        /// <summary>
        /// Ignored during invincibility, a tumble or death. Unlike sword hits, this path also hits
        /// a ridden bee, and the next Update throws the rider off.
        /// </summary>
        public void GetHit(Vector2 power, Vector2 enemyLoc)
        {
            if (invincibleTime > 0 || hit || dead)
            {
                return;
            }

            hit = true;
            hitTime = 0;
            hp--;
            invincibleTime = 1f;

            int away = (enemyLoc.X < Location.X) ? 1 : -1;
            // Knocked away from the enemy. Speed is |power.X|, or 50 * scale if that is zero.
            // Upward power.Y is used as is; anything else becomes -50 * scale. Power (0, 30) from
            // the left at scale 1 gives speeds (50, -50).
            hspeed = (power.X != 0 ? Math.Abs(power.X) : 50 * scale) * away;
            vspeed = (power.Y < 0) ? power.Y : -50 * scale;

            Game1.SFX.Play(Game1.SFX.tinyHit);
        }

        Vector2 ChainLocation()
        {
            // Where the chain hangs: 4 * scale left of the bee and 6 * scale below.
            return new Vector2(Location.X - 4 * scale, Location.Y + 6 * scale);
        }

        /// <summary>
        /// Moves value towards target by at most step without passing it. Value 5, target 0, step 2
        /// gives 3; value 1 gives 0.
        /// </summary>
        static float Approach(float value, float target, float step)
        {
            if (value < target)
            {
                return Math.Min(value + step, target);
            }
            return Math.Max(value - step, target);
        }

        void Draw()
        {
            // Dims a hurt, ridden bee. Update rebuilds TintColor every frame, so this only lasts
            // until the next Update.
            if (invincibleTime > 0 && ride)
            {
                sprite.TintColor.A = 150;
            }
            sprite.Draw();
        }

        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            // GameObject is generic, so the player is fetched again by ObjectIndex from its own
            // collection, so that writes reach the stored struct.
            if (GameObject.GetType() == typeof(oTinyB))
            {
                ref oTinyB player = ref Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex];

                // landing on it from above
                if (!ride && !hit && !dead
                    && player.Location.X > Location.X - 6 * scale && player.Location.X < Location.X + 6 * scale
                    && player.Location.Y <= Location.Y
                    && player.vspeed > 0 && player.jump && !player.ride && !player.hit && player.hp > 0)
                {
                    Mount(ObjectIndex);
                }
            }

            if (GameObject.GetType() == typeof(oSwordBox))
            {
                ref oSwordBox sword = ref Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex];

                // One hit per swing (attackNum). Only an unridden wild bee that is not dead can be
                // knocked about by the sword.
                if (sword.hurtful && hitNum != sword.attackNum && !ride && !loyal && !followWayPoints && !dead)
                {
                    hitNum = sword.attackNum;

                    Vector2 starLoc = Game1.instance.GetStarLoc(sword.Location, Location, sword.CollisionBox, CollisionBox);
                    oHitStar star = new oHitStar();
                    star.Location = starLoc;
                    Core.GameObjects.AddGameObject(ref star, Layer);

                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    hit = true;
                    hitTime = 0;
                    hp -= sword.sDamage;
                    // Knocked away from the sword with the sword's power. Setting hit lets the
                    // tumble logic in Update decide death.
                    hspeed = sword.power.X * (Location.X > sword.Location.X ? 1 : -1);
                    vspeed = sword.power.Y;

                    sword.hitSomething = true;
                }
            }

            if (GameObject.GetType() == typeof(oEnemyImpact))
            {
                ref oEnemyImpact impact = ref Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex];

                // Impacts go through GetHit, so invincibility and the rider throw-off apply to
                // them.
                if (impact.hurtful && impactNum != impact.attackNum && !dead)
                {
                    impactNum = impact.attackNum;
                    GetHit(impact.power, impact.Location);
                }
            }
        }

        #region IGameObject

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
        /// Layer is set before Initialize because Initialize adds the chain to it. Teleport stops
        /// the first update from sweeping in from the origin.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oBee> ParentCollection, cLayer Layer)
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
            // Rewinds to the start of the frame. The collision steps then replay the move in
            // CollisionStepMovement chunks.
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            Location = Location + CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // A world-space box from CollisionBox placed at Location, rebuilt after every
            // push-out.
            BoundingBox2D BoundingBox = new BoundingBox2D(ref CollisionBox, ref Location);

            if (ParentCollection.CollideWithTileMap)
            {
                if (Layer.TileMap != null && Location != OldLocation)
                {
                    cTileMap TileMap = Layer.TileMap;
                    cTileSet TileSet = TileMap.TileSet;
                    int TileWidth = TileSet.TileWidth;
                    int TileHeight = TileSet.TileHeight;

                    bool CheckTilesAgain = true;

                    while (CheckTilesAgain)
                    {
                        // The tile range the box covers, clamped to the map so indexing stays
                        // inside Map.
                        int TileX1 = (int) BoundingBox.X1 / TileWidth;
                        int TileY1 = (int) BoundingBox.Y1 / TileHeight;
                        int TileX2 = (int) BoundingBox.X2 / TileWidth;
                        int TileY2 = (int) BoundingBox.Y2 / TileHeight;

                        if (TileX1 < 0) TileX1 = 0;
                        if (TileY1 < 0) TileY1 = 0;
                        if (TileX2 >= TileMap.Width) TileX2 = TileMap.Width - 1;
                        if (TileY2 >= TileMap.Height) TileY2 = TileMap.Height - 1;

                        // One column plus one row. When moving diagonally, the row loops skip the
                        // corner tile the column already holds, so this count is enough.
                        int TilesToCheckNeeded = TileY2 - TileY1 + 1 + TileX2 - TileX1 + 1;

                        // Core.TilesToCheck is a shared buffer. It only grows, and is reused
                        // across objects.
                        if (Core.TilesToCheck.Length < TilesToCheckNeeded)
                            Core.TilesToCheck = new Point[TilesToCheckNeeded];

                        int TilesToCheckIndex = 0;

                        if (CollisionStepMovement.X > 0)
                        {
                            for (int y = TileY1; y <= TileY2; y++)
                                Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileX2, y);
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int y = TileY1; y <= TileY2; y++)
                                Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileX1, y);
                        }

                        if (CollisionStepMovement.Y > 0)
                        {
                            // The leading row, with the corner tile left out when the column above
                            // already added it.
                            for (int x = CollisionStepMovement.X >= 0 ? TileX1 : TileX1 + 1; x <= (CollisionStepMovement.X <= 0 ? TileX2 : TileX2 - 1); x++)
                                Core.TilesToCheck[TilesToCheckIndex++] = new Point(x, TileY2);
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int x = CollisionStepMovement.X >= 0 ? TileX1 : TileX1 + 1; x <= (CollisionStepMovement.X <= 0 ? TileX2 : TileX2 - 1); x++)
                                Core.TilesToCheck[TilesToCheckIndex++] = new Point(x, TileY1);
                        }


                        CheckTilesAgain = false;

                        for (int i = 0; (i < TilesToCheckIndex) && (CheckTilesAgain == false); i++)
                        {
                            int TileX = Core.TilesToCheck[i].X;
                            int TileY = Core.TilesToCheck[i].Y;

                            // ushort.MaxValue marks an empty cell.
                            if (TileMap.Map[TileX, TileY].TileID != ushort.MaxValue)
                            {
                                eTileSolidity Solidity = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;

                                if (Solidity == eTileSolidity.Solid)
                                {
                                    float XDelta;
                                    float YDelta;

                                    // The push needed to put the box back at the tile's near edge.
                                    // With TileWidth 16, tile 5 and right edge 82, moving right
                                    // gives -(82 - 80) = -2.
                                    if (CollisionStepMovement.X > 0)
                                        XDelta = -(BoundingBox.X2 - TileX * TileWidth);
                                    else
                                        XDelta = (TileX + 1) * TileWidth - BoundingBox.X1;

                                    if (CollisionStepMovement.Y > 0)
                                        YDelta = -(BoundingBox.Y2 - TileY * TileHeight);
                                    else
                                        YDelta = (TileY + 1) * TileHeight - BoundingBox.Y1;

                                    // How much of one step each push undoes. A motionless axis
                                    // gets MaxValue, so it is never chosen.
                                    float XCollisionScale = (CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(XDelta / CollisionStepMovement.X));
                                    float YCollisionScale = (CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(YDelta / CollisionStepMovement.Y));


                                    if (CollisionStepMovement.X != 0f)
                                    {
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            // When the tile above is solid too, this tile's top is
                                            // inside a wall, so a vertical push is ruled out and
                                            // the bee is not caught on the seam between stacked
                                            // tiles.
                                            if ((TileY - 1 >= 0) && (TileMap.Map[TileX, TileY - 1].TileID != ushort.MaxValue))
                                            {
                                                eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;

                                                if (Solidity2 == eTileSolidity.Solid)
                                                    YCollisionScale = float.MaxValue;
                                            }
                                        }
                                        else if (CollisionStepMovement.Y < 0)
                                        {
                                            if ((TileY + 1 < TileMap.Height) && (TileMap.Map[TileX, TileY + 1].TileID != ushort.MaxValue))
                                            {
                                                eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;

                                                if (Solidity2 == eTileSolidity.Solid)
                                                    YCollisionScale = float.MaxValue;
                                            }
                                        }
                                    }


                                    if (CollisionStepMovement.Y != 0)
                                    {
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            // Likewise, a solid neighbour behind on the X side
                                            // means the side face is inside a wall, so the push
                                            // must be vertical.
                                            if ((TileX - 1 >= 0) && (TileMap.Map[TileX - 1, TileY].TileID != ushort.MaxValue))
                                            {
                                                eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;

                                                if (Solidity2 == eTileSolidity.Solid)
                                                    XCollisionScale = float.MaxValue;
                                            }
                                        }
                                        else if (CollisionStepMovement.X < 0)
                                        {
                                            if ((TileX + 1 < TileMap.Width) && (TileMap.Map[TileX + 1, TileY].TileID != ushort.MaxValue))
                                            {
                                                eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;

                                                if (Solidity2 == eTileSolidity.Solid)
                                                    XCollisionScale = float.MaxValue;
                                            }
                                        }
                                    }

                                    // Push along the axis that undoes the smaller part of the
                                    // step. CollisionResponseBias leaves the box slightly clear of
                                    // the tile.
                                    if (XCollisionScale < YCollisionScale)
                                        Location.X = Location.X + XDelta + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    else
                                        Location.Y = Location.Y + YDelta + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                                    // After a push the box has moved, so the tile scan restarts
                                    // from the new position.
                                    CheckTilesAgain = true;
                                    break;
                                }
                                else if (Solidity == eTileSolidity.OneWayTop)
                                {
                                    // A one-way platform only stops downward motion in the bottom
                                    // row, and only if the box's bottom was at or above the tile
                                    // top before this step.
                                    if (CollisionStepMovement.Y > 0 && TileY == TileY2)
                                    {
                                        if (BoundingBox.Y2 - CollisionStepMovement.Y <= TileY * TileHeight)
                                        {
                                            // Projects back along the step to the X position at
                                            // the moment the bottom met the tile top. The landing
                                            // then needs the box to overlap the tile at that
                                            // point.
                                            float FeetX = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y * (BoundingBox.Y2 - (TileY * TileHeight)));


                                            if (((FeetX + CollisionBox.X1) < ((TileX + 1) * TileWidth)) &&
                                                ((FeetX + CollisionBox.X2) > (TileX * TileWidth)))
                                            {
                                                Location.Y = (TileY * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                                CheckTilesAgain = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        BoundingBox.Set(ref CollisionBox, ref Location);
                    }
                }
            }

            // Object contacts are checked for each type the collection lists. They arrive back
            // through Internal_Collide.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type GameObjectType in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[GameObjectType].CollisionCheckOnLayer<oBee>(ref this, ObjectIndex, LayerIndex);
            }

        }

        public void Internal_Update()
        {
            Update();
        }

        public void Internal_LateUpdate()
        {
        }

        public void Internal_UpdateWithCollisions()
        {
            // Saves the start position, moves via Update, then splits the move into equal steps.
            // 12 px with 4 collision steps gives 3 px per step. A teleport counts as no movement.
            OldLocation = Location;
            Update();
            if (Teleport == true)
            {
                Teleport = false;
                OldLocation = Location;
            }

            CollisionStepMovement = ((Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero);
        }

        public void Internal_Draw()
        {
            Display.LocalLocation = Location;
            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex)
            where U : struct, IGameObject<U>
        {
            Collide(ref GameObject, ObjectIndex);
        }

        #endregion
    }
}
