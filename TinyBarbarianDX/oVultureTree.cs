/*
 * Runs one vulture as a struct game object that the Quail2D framework updates, moves through
 * collision steps and draws. In a pecker role it hops down a sloped line, then pecks in timed
 * cycles that pause while the prisoner object struggles. Otherwise it perches, flips facing at
 * random, and flies off once the tree-of-woe rules flag is raised. When `dead` is set it rises,
 * stalls and bursts into meat, feathers, gore and a star. Initialize spawns a linked impact and
 * attack object whose indices it keeps, and `Internal_UpdateWithCollisions` turns each frame's
 * move into per-step deltas that `Internal_CheckForCollisions` resolves against the tilemap.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oVultureTree : IGameObject<oVultureTree>
    {
        public cSprite sprite;
        int scale;
        /// <summary>
        /// Set this before the object is added: Initialize reads it to build the slope `line` and
        /// start on the ground, and Update branches on it every frame.
        /// </summary>
        public bool pecker;
        float hopTime;
        float hopPow;
        float oldHeight;
        bool peckTime;
        /// <summary>
        /// Peck cycle timers: while the duration is above zero and the wait has run out, the peck
        /// animation plays and the duration counts down.
        /// </summary>
        public float peckDuration;
        public float peckWait;
        /// <summary>
        /// Reset to 0.2 s on every frame the prisoner struggles, so pecking and the peck wait
        /// resume only after 0.2 s without a struggle.
        /// </summary>
        float struggleDelay;
        public bool draw;
        float flyDelay;
        float flipDelay;
        /// <summary>
        /// Latch that limits blood to one burst per peck loop: set on animation frame 0 and cleared
        /// when frame 1 spawns the particles.
        /// </summary>
        bool needBlood;
        int myAttack;
        public int hp;
        bool playerDead;
        bool handled;
        float time;
        int hitNum, impactNum;
        public bool hit;
        float alpha;
        Vector2 power;
        float glideSpeed;
        float diveSpeed;
        float flapSpeed;
        bool dive;
        bool escape;
        float targetY;
        int loops;
        bool active;
        bool vertical;
        float hitTime;
        public int facing;
        float maxFall;
        float resistX, resistY;
        public bool dead;
        public float vspeed;
        float hspeed;
        float gravity;
        bool hopBack;
        /// <summary>
        /// Slope the pecker hops down, with start (X, Y) in X and Y and end (Z, W) in Z and W;
        /// Update samples its height at the current X.
        /// </summary>
        Vector4 line;
        bool onGround;
        int myImpact;

        #region Framework

        #region Fields
        private cGameObjectCollection<oVultureTree> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;
        private Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        #endregion

        #region Members
        public Vector2 Location;
        public BoundingBox2D BoundingBox, CollisionBox;
        #endregion
        #endregion

        /// <summary>
        /// Needs `Layer` and `Location` assigned before it runs: it reads the tilemap width and
        /// copies `Location` into the spawned impact and attack objects. Every speed and force is
        /// multiplied by `Game1.instance.scale`.
        /// </summary>
        private void Initialize()
        {
            sprite = new cSprite();
            sprite.Init(Game1.instance.vulture, 0f, 0f, 2);
            alpha = 3f;
            scale = Game1.instance.scale;
            hitNum = -1;
            impactNum = -1;
            hp = 2;
            power.Y = -60 * scale;
            power.X = 40 * scale;
            resistX = -10 * scale;
            resistY = -30 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;
            // Each vulture gets a glide speed between 110 and 130 times scale, so vultures that
            // leave together spread apart.
            glideSpeed = (110 + Core.RandomFloatRange(0f, 20f)) * scale;
            flapSpeed = 80 * scale;
            diveSpeed = 130 * scale;

            targetY = Location.Y + 8 * scale;

            if (Layer.TileMap.Width <= 27)
                vertical = true;
            CollisionBox = new BoundingBox2D(-6 * scale, -15 * scale, 7 * scale, 0);


            // The impact object is added to the shared collection, and its index is kept so its
            // entry can be given this vulture's collision box, push power and its own index as
            // `id`.
            oEnemyImpact impact = new oEnemyImpact();
            impact.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject(ref impact, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = (CollisionBox);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;

            oAttack attack = new oAttack();
            attack.Location = new Vector2(Location.X, Location.Y);
            myAttack = Core.GameObjects.AddGameObject(ref attack, Layer);
            Game1.instance.attackCollection.GameObjectsList[myAttack].id = myAttack;
            hopTime = 4.5f;
            draw = true;
            // Random start delays keep vultures from taking off or turning in unison.
            flyDelay = Quail2D.Core.RandomFloatRange(.05f, .35f);
            flipDelay = Quail2D.Core.RandomFloatRange(3.0f, 12f);
            if (pecker)
            {
                // The slope runs 48 units left and 39 units down from the spawn point, in unscaled
                // units, and the pecker starts on it.
                line = new Vector4(Location.X, Location.Y, Location.X - 48f, Location.Y + 39f);
                onGround = true;
            }
        }

        /// <summary>
        /// Per-frame logic. It reads shared state from element 0 of the prisoner and tree-rules
        /// collections, so both must hold an object. It sets `hspeed` and `vspeed` and integrates
        /// them into `Location` at the end.
        /// </summary>
        private void Update()
        {
            time = Core.TimeElapsed;

            // A facing of -1 draws the sprite unflipped, and any other value mirrors it.
            if (facing == -1) sprite.HorzFlip = false; else sprite.HorzFlip = true;

            // Only non-peckers turn around, every 3 to 12 seconds. For a pecker this test fails,
            // so the else branch just counts its timer down.
            if (!pecker && flipDelay <= 0f)
            {
                facing = -facing;
                flipDelay = Quail2D.Core.RandomFloatRange(3.0f, 12f);
            }
            else flipDelay -= time;

            #region fly away
            // Once the flag is up, each non-pecker waits out its own `flyDelay`, then keeps
            // climbing away. Upward speed grows by `flapSpeed`/1.5 per second every frame.
            if (!pecker && Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].flyAwayVultures)
            {
                flyDelay -= time;
                if (flyDelay <= 0f)
                {
                    // A vulture left of x 640 exits to the left, anything else to the right, at
                    // two thirds of its glide speed.
                    if (Location.X < 640) facing = -1;
                    else facing = 1;
                    vspeed -= flapSpeed * time / 1.5f;
                    hspeed = facing * glideSpeed / 1.5f;
                    // The object is destroyed only once its bounding box, refreshed at the end of
                    // the previous Update, is more than 50 past the screen edge.
                    if (Quail2D.Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
                        Destroy = true;
                }
            }
            #endregion

            #region impecable timing
            if (pecker && !dead)
            {
                if (Game1.instance.tinyBPrisonerCollection.GameObjectsList[0].struggle)
                    struggleDelay = .2f;
                struggleDelay -= time;
                hopTime -= time;


                // Linear interpolation of the slope height at the current X. For example, 24 units
                // left of the start gives a = 48 and b = 0.5, so yLine = line.Y + 0.5 × 39 =
                // line.Y + 19.5.
                float a = line.X - line.Z;
                float b = (line.X - Location.X) / a;
                float y = line.W-line.Y; //dy
                float yLine = line.Y + b * y;

                #region hop down
                // Landing snaps Y to the slope and zeroes `vspeed`. The set-hspeed step below uses
                // that zero to stop horizontal drift.
                if (!onGround && Location.Y >= yLine)
                {
                    vspeed = 0f;
                    Location.Y = yLine;
                    onGround = true;
                }
                else if (!onGround)
                {
                    vspeed += gravity * time;
                }
                #endregion

                #region hop up
                // A new hop needs the 1.75 s timer to expire and the bird not yet at the bottom
                // end. A struggle at take-off turns it into a hop back up the slope.
                if (!peckTime && hopTime <= 0f && Location.X >= line.Z+scale)
                {
                    hopBack = false;
                    vspeed -= 50 * scale;
                    onGround = false;
                    oldHeight = Location.Y;
                    hopTime = 1.75f;
                    if (Game1.instance.tinyBPrisonerCollection.GameObjectsList[0].struggle)
                        hopBack = true;
                }
                #endregion

                #region set hspeed
                // Horizontal motion happens only in the air: 20×scale down the slope, leftward, or
                // up it when `hopBack` is set.
                if (vspeed != 0f)
                    hspeed = 20 * scale * (hopBack ? 1 : -1);
                else
                    hspeed = 0f;
                // A hop back is clamped at the slope's start so the bird never climbs past it.
                if (Location.X >= line.X && hspeed > 0f)
                {
                    hspeed = 0f;
                    Location.X = line.X;
                }

                // Reaching one scale unit from the slope's end stops the hops for good and starts
                // the peck cycle.
                if (Location.X <= line.Z + scale)
                {
                    hspeed = 0f;
                    peckTime = true;
                }
                #endregion
            }
            #endregion
            // This countdown runs for every vulture, but it matters only once `peckTime` has armed
            // a cycle.
            if (struggleDelay <= 0f) peckWait -= time;

            #region peck
            // When a peck duration is used up, a new duration and a 1 to 2 s wait are drawn, so
            // pecks come in bursts with pauses between them.
            if (peckTime && peckDuration <= 0f && struggleDelay <= 0f)
            {
                peckDuration = Quail2D.Core.RandomFloatRange(2f, 1f);
                peckWait = Quail2D.Core.RandomFloatRange(1f, 2f);
            }
            // A struggle freezes the peck at once. The animation then falls back to idle, and the
            // duration stops counting down.
            if (peckDuration > 0f && peckWait <= 0f && !Game1.instance.tinyBPrisonerCollection.GameObjectsList[0].struggle)
            {
                sprite.RunAnimation(5);
                peckDuration -= time;

                if (sprite.AnimationFrame == 1 && needBlood)
                {
                    Game1.SFX.Play(Game1.SFX.vulturePeck);
                    // Three blood particles spawn 12×scale in front of the beak along `facing`,
                    // thrown upward and fading, with random mirroring.
                    for (int i = 0; i <= 2; i++)
                    {
                        pParticle part = new pParticle();
                        part.Location = new Vector2(Location.X + 12 * scale * facing, Location.Y + 6 * scale);
                        part.sheet = Game1.instance.objects16x16;
                        part.spriteSeq = (int)Core.RandomFloat(14, 15.99f);
                        part.hspeed = Core.RandomFloat(4f, 30f) * scale;
                        part.vspeed = Core.RandomFloat(-55f, -30f) * scale;
                        part.gravity = 490 * scale;
                        part.alpha = 350f;
                        part.alphaDecay = Quail2D.Core.RandomFloatRange(260f, 300f);
                        int num = Quail2D.Core.GameObjects.AddGameObject(ref part, this.Layer);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.HorzFlip = Quail2D.Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[num].sprite.VertFlip = Quail2D.Core.RandomChance(50);
                    }
                    needBlood = false;
                }
                if (sprite.AnimationFrame == 0) needBlood = true;
            }
            else if (!pecker && vspeed < 0f)
                sprite.RunAnimation(1);
            else
                sprite.RunAnimation(0);
            #endregion
            // A hidden vulture is pinned each frame to a fixed spot with animation 4. Draw also
            // skips it.
            if (!draw)
            {
                Location.Y = 865f;
                sprite.RunAnimation(4);
                Location.X = 226 * scale;
            }
            #region dead
            // Killing any vulture raises the fly-away flag, so the perched non-peckers leave.
            if (dead)
            {
                sprite.RunAnimation(4);
                Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].flyAwayVultures = true;
                // The first dead frame launches it upward at 240×scale. Against gravity 500×scale
                // it stalls after 0.48 s, and the burst fires there. If `vspeed` was already
                // positive, the burst comes on the first dead frame.
                if (vspeed == 0f) vspeed = -240 * scale;
                vspeed += gravity * time;
                if (vspeed >= 0f)
                {
                    #region killed the vulture
                    Game1.SFX.Play(Game1.SFX.vultureExplode);
                    Destroy = true;

                    #region drop meat
                    oItem item = new oItem();
                    item.Location = new Vector2(Location.X, Location.Y + 4 * scale);
                    item.bigMeat = true;
                    // The meat starts with the current near-zero `vspeed` minus 80×scale, so it
                    // pops upward before its own gravity pulls it down.
                    item.vspeed = vspeed - 80 * scale;
                    int num = Core.GameObjects.AddGameObject(ref item, Layer);
                    Game1.instance.itemsCollection.GameObjectsList[num].gravity = 450f;
                    #endregion

                    #region death feathers
                    for (int i = 0; i < 16; i++)
                    {
                        pFeather feather = new pFeather();
                        feather.Location = Location;
                        feather.startAngle = Core.RandomFloat(0f, 359f);
                        feather.startSpeed = Core.RandomFloat(70f, 100f) * scale;

                        int num1 = Core.GameObjects.AddGameObject(ref feather, Layer);
                        Game1.instance.featherCollection.GameObjectsList[num1].sprite.HorzFlip = Core.RandomChance(50);
                    }
                    #endregion

                    #region yellow gore
                    // Twelve yellow particles at angles 0, 30, …, 330 form an even ring, while the
                    // 19 red ones below take random angles.
                    for (int j = 0; j <= 11; j++)
                    {
                        pParticle part = new pParticle();
                        part.Location = Location;
                        part.sheet = Game1.instance.objects16x16;
                        part.spriteSeq = 11;
                        part.angle = 30 * j;
                        part.speed = Core.RandomFloat(55f, 60f) * scale;
                        part.alpha = 300f;
                        part.alphaDecay = Quail2D.Core.RandomFloatRange(300f, 300f);
                        int num1 = Core.GameObjects.AddGameObject(ref part, Layer);
                        Game1.instance.particleCollection.GameObjectsList[num1].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[num1].sprite.VertFlip = Core.RandomChance(50);
                    }
                    #endregion

                    #region red gore
                    for (int j = 0; j <= 18; j++)
                    {
                        pParticle part = new pParticle();
                        part.Location = Location;
                        part.sheet = Game1.instance.objects16x16;
                        part.spriteSeq = 12;
                        part.sprite.HorzFlip = Core.RandomChance(50);
                        part.sprite.VertFlip = Core.RandomChance(50);
                        part.angle = Core.RandomFloat(0f, 359f);
                        part.speed = Core.RandomFloat(60f, 70f) * scale;
                        part.alpha = 450f;
                        part.alphaDecay = Quail2D.Core.RandomFloatRange(330, 360);
                        int num1 = Core.GameObjects.AddGameObject(ref part, Layer);
                    }
                    #endregion

                    #region star
                    oHitStar star = new oHitStar();
                    star.Location = new Vector2(Location.X, Location.Y);
                    Core.GameObjects.AddGameObject(ref star, Layer);
                    #endregion
                    #endregion
                }
            }
            #endregion
            // Motion is applied after every branch, so each speed set above takes effect this same
            // frame. The sprite's box is then refreshed for the next off-screen test.
            Location.X += hspeed * time; Location.Y += vspeed * time;
            sprite.Update();
            sprite.SetBoundingBox(ref BoundingBox);
        }

        private void Draw()
        {
            // When `draw` is false, the object still updates and moves but is not rendered.
            if (draw)
                sprite.Draw();
        }

        #region Framework

        #region Functions

        #region IGameObject Members
        public int Internal_GetPrevObjectIndex()
        {
            return PrevObjectIndex;
        } // int Internal_GetPrevObjectIndex()

        public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
        {
            this.PrevObjectIndex = PrevObjectIndex;
        } // void Internal_SetPrevObjectIndex(int)

        public bool Internal_GetDestroy()
        {
            return Destroy;
        } // bool Internal_GetDestroy()

        public bool Internal_GetTeleport()
        {
            return Teleport;
        } // bool Internal_GetTeleport()

        public void Internal_GetLocation(out Vector2 Location)
        {
            Location = this.Location;
        } // void Internal_GetLocation(Vector2)

        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox)
        {
            BoundingBox = this.BoundingBox;
        } // void Internal_GetBoundingBox(BoundingBox2D)

        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox)
        {
            CollisionBox = this.CollisionBox;
        } // void Internal_GetCollisionBox(BoundingBox2D)

        public cGameObjectCollectionBase Internal_GetParentCollection()
        {
            return ParentCollection;
        } // cGameObjectCollectionBase Internal_GetParentCollection()

        /// <summary>
        /// Assigns the collection and layer before calling Initialize because Initialize reads
        /// `Layer`. `Teleport` is set true so the first frame's move is not swept.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oVultureTree> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;

            PrevObjectIndex = -1;
            Teleport = true;

            Initialize();
            // Records the start point so the first collision rewind returns here.
            OldLocation = Location;
        } // void Internal_Initialize(cGameObjectCollection<oVultureTree>, cLayer)

        public void Internal_Kill()
        {
        } // void Internal_Kill()

        /// <summary>
        /// Rewinds to the frame's start so the stepping below re-walks the frame's movement.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            Location = OldLocation;
        } // void Internal_PrepareForCollision()

        /// <summary>
        /// Adds one step of the frame's delta; repeating this `NumberOfCollisionSteps` times gets
        /// back to the full move.
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        } // void Internal_DoCollisionStepMovement()

        /// <summary>
        /// Checks the current step against the tilemap. On each solid hit it pushes the box out on
        /// one axis, rebuilds it and rescans until nothing hits. It then hands off to each object
        /// type the collection is set to collide with.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D CollideBox = new BoundingBox2D();


            CollideBox.Set(ref CollisionBox, ref Location);

            #region Collide With TileMap
            // Tile tests are skipped when the object has not moved since `OldLocation`.
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TM = Layer.TileMap;
                cTileSet TS = TM.TileSet;

                int TW = TS.TileWidth;
                int TH = TS.TileHeight;

                bool Done = false;

                while (!Done)
                {
                    int SX = (int)(CollideBox.X1 / TW);
                    int SY = (int)(CollideBox.Y1 / TH);
                    int EX = (int)(CollideBox.X2 / TW);
                    int EY = (int)(CollideBox.Y2 / TH);

                    if (SX < 0)
                        SX = 0;
                    if (SY < 0)
                        SY = 0;
                    if (EX >= TM.Width)
                        EX = TM.Width - 1;
                    if (EY >= TM.Height)
                        EY = TM.Height - 1;

                    // The buffer needs room for one full column plus one full row of the covered
                    // tiles, and it grows only when it is too small.
                    int TilesToCheckCount = (EY - SY + 1) + (EX - SX + 1);

                    if (Core.TilesToCheck.Length < TilesToCheckCount)
                        Core.TilesToCheck = new Point[TilesToCheckCount];

                    int TCI = 0;

                    // Only the leading edges are tested: the column on the side it moves toward
                    // and the row in its vertical direction. For example, moving right and down
                    // over columns 2–4 and rows 5–6 tests (4,5) and (4,6), then (2,6) and (3,6),
                    // with the corner left out of the row.
                    if (CollisionStepMovement.X > 0)
                        for (int cy = SY; cy <= EY; cy++)
                            Core.TilesToCheck[TCI++] = new Point(EX, cy);
                    else if (CollisionStepMovement.X < 0)
                        for (int cy = SY; cy <= EY; cy++)
                            Core.TilesToCheck[TCI++] = new Point(SX, cy);
                    if (CollisionStepMovement.Y > 0)
                    {
                        int StartX = CollisionStepMovement.X >= 0 ? SX : SX + 1;
                        int EndX = CollisionStepMovement.X <= 0 ? EX : EX - 1;

                        for (int cx = StartX; cx <= EndX; cx++)
                            Core.TilesToCheck[TCI++] = new Point(cx, EY);
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        int StartX = CollisionStepMovement.X >= 0 ? SX : SX + 1;
                        int EndX = CollisionStepMovement.X <= 0 ? EX : EX - 1;

                        for (int cx = StartX; cx <= EndX; cx++)
                            Core.TilesToCheck[TCI++] = new Point(cx, SY);
                    }

                    Done = true;

                    for (int i = 0; i < TCI && Done != false; i++)
                    {
                        int X = Core.TilesToCheck[i].X;
                        int Y = Core.TilesToCheck[i].Y;

                        if (TM.Map[X, Y].TileID != ushort.MaxValue)
                        {
                            eTileSolidity Solidity = TS.TileList[TM.Map[X, Y].TileID].Solidity;

                            if (Solidity == eTileSolidity.Solid)
                            {
                                float DepthX, DepthY;

                                // Depth is the signed distance that moves the box's leading edge
                                // back out of this tile on each axis.
                                if (CollisionStepMovement.X > 0)
                                    DepthX = -(CollideBox.X2 - (X * TW));
                                else
                                    DepthX = ((X + 1) * TW) - CollideBox.X1;
                                if (CollisionStepMovement.Y > 0)
                                    DepthY = -(CollideBox.Y2 - (Y * TH));
                                else
                                    DepthY = ((Y + 1) * TH) - CollideBox.Y1;
                                // Dividing depth by the step speed gives how long ago each axis
                                // entered the tile. The axis with the smaller value is the one to
                                // undo, and a zero step never wins.
                                float Time1 = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(DepthX / CollisionStepMovement.X);
                                float Time2 = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(DepthY / CollisionStepMovement.Y);

                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        // If the tile above (or below, when rising) is also solid,
                                        // the hit is a wall seam. Vertical resolution is ruled out
                                        // so the body is not caught on the joint.
                                        if (Y - 1 >= 0)
                                            if (TM.Map[X, Y - 1].TileID != ushort.MaxValue)
                                            {
                                                eTileSolidity AboveSolidity = TS.TileList[TM.Map[X, Y - 1].TileID].Solidity;

                                                if (AboveSolidity == eTileSolidity.Solid)
                                                    Time2 = float.MaxValue;
                                            }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                        if (Y + 1 < TM.Height)
                                            if (TM.Map[X, Y + 1].TileID != ushort.MaxValue)
                                            {
                                                eTileSolidity BelowSolidity = TS.TileList[TM.Map[X, Y + 1].TileID].Solidity;

                                                if (BelowSolidity == eTileSolidity.Solid)
                                                    Time2 = float.MaxValue;
                                            }
                                }
                                if (CollisionStepMovement.Y != 0)
                                {
                                    // In the same way, a solid neighbour on the side it comes from
                                    // rules out horizontal resolution, so it lands on floors
                                    // instead of snagging on them.
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (X - 1 >= 0)
                                            if (TM.Map[X - 1, Y].TileID != ushort.MaxValue)
                                            {
                                                eTileSolidity LeftSolidity = TS.TileList[TM.Map[X - 1, Y].TileID].Solidity;

                                                if (LeftSolidity == eTileSolidity.Solid)
                                                    Time1 = float.MaxValue;
                                            }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                        if (X + 1 < TM.Width)
                                            if (TM.Map[X + 1, Y].TileID != ushort.MaxValue)
                                            {
                                                eTileSolidity RightSolidity = TS.TileList[TM.Map[X + 1, Y].TileID].Solidity;

                                                if (RightSolidity == eTileSolidity.Solid)
                                                    Time1 = float.MaxValue;
                                            }
                                }

                                // The push goes along the chosen axis by the depth plus a small
                                // bias against the motion, to leave a gap. The scan then restarts
                                // with the moved box.
                                if (Time1 < Time2)
                                    Location.X += (DepthX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));
                                else
                                    Location.Y += (DepthY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias));

                                Done = false;

                                break;
                            }
                            else if (Solidity == eTileSolidity.OneWayTop)
                                if (CollisionStepMovement.Y > 0)
                                    if (Y == EY)
                                        if (CollideBox.Y2 - CollisionStepMovement.Y <= Y * TH)
                                        {
                                            // Back-projects the X position at the moment the
                                            // bottom edge crossed the tile top, so landing is
                                            // judged by where it was then.
                                            float CollisionX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (CollideBox.Y2 - Y * TH);

                                            if (CollisionX + CollisionBox.X1 < (X + 1) * TW && CollisionX + CollisionBox.X2 > X * TW)
                                            {
                                                Location.Y = Y * TH - CollisionBox.Y2 - Core.CollisionResponseBias;
                                                Done = false;
                                            }
                                        }
                        }
                    }
                    // The box is rebuilt after each pass because `Location` may have been pushed.
                    CollideBox.Set(ref CollisionBox, ref Location);
                }
            }
            #endregion
            #region Collide with Object Types
            if (ParentCollection.CollideWithObjectTypes != null)
                foreach (Type Type in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[Type].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
            #endregion
        } // void Internal_CheckForCollisions(int, int)

        public void Internal_Update()
        {
            Update();
        } // void Internal_Update()

        public void Internal_LateUpdate()
        {
        } // void Internal_LateUpdate()

        /// <summary>
        /// Saves the frame's start before Update moves the object. On a teleport frame it counts
        /// the move as zero, so no sweep is done. The result is split into equal steps for the
        /// collision pass.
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
        } // void Internal_UpdateWithCollisions()

        public void Internal_Draw()
        {
            // `Display.LocalLocation` is set first because Draw passes no position to
            // `sprite.Draw`.
            Display.LocalLocation = Location;

            Draw();
        } // void Internal_Draw()

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex)
            where U : struct, IGameObject<U>
        {
        } // void Internal_Collide<U>(ref U, int)
        #endregion

        #endregion

        #endregion
    } // oVultureTree : IGameObject<oVultureTree>
} // TinyBarbarianDX
