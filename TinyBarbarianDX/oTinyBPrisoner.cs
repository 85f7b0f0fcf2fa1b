/*
 * Holds the captive phase of the barbarian as a single engine game object, driven each frame by
 * Update through the Internal_ entry points. While captive, player input plays struggle animations
 * that drain stamina; running out forces an exhaustion pause whose recovery gets longer each time.
 * During a vulture's peck window, any input starts a one-time grab sequence. Touching an item
 * starts a break-out animation that ends by destroying this object and spawning an oTinyB in its
 * place. Internal_UpdateWithCollisions records OldLocation and splits the frame's movement into
 * steps. Internal_PrepareForCollision rewinds to OldLocation, and Internal_DoCollisionStepMovement
 * with Internal_CheckForCollisions replays that movement against tiles and other object types.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;
using Microsoft.Xna.Framework.Input;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Value type: new objects such as stars, feathers and particles are filled in first and then
    /// passed by ref to AddGameObject. Later edits to a spawned object, such as sprite flips or the
    /// vulture's flags, go through its collection's GameObjectsList at the index it was added
    /// under.
    /// </summary>
    public struct oTinyBPrisoner : IGameObject<oTinyBPrisoner>
    {
        #region Graphic Components
        /// <summary>
        /// Animation state and drawing; Update copies the sprite's current bounds into BoundingBox
        /// after advancing it.
        /// </summary>
        public cSprite sprite;
        cSprite health;
        cSprite healthBox;
        #endregion

        #region Camera variables
        /// <summary>
        /// Copied from Game1.instance each frame; while freezeControls is set they keep whatever
        /// values they had when it was set.
        /// </summary>
        bool up, down, left, right, attackButton, jumpButton;
        public bool freezeControls;
        float time;
        /// <summary>
        /// Pixel-art multiplier applied to every offset, speed and box size below; set to 3 in
        /// Initialize.
        /// </summary>
        int scale;
        /// <summary>
        /// Cleared at the start of each Update and set by Collide, so at most one item is consumed
        /// between updates.
        /// </summary>
        bool handled;
        public bool camFocus;
        public Vector2 camTarget;
        public float camSpeed;
        bool camShakeV;
        bool unshake;
        float shakeTime;
        #endregion

        public int score;
        public int hpMax;
        public int hp;
        public bool dead,
            onScreen,
            jump;
        bool cornerJump,
            bounceJump,
            jumpPressed,
            attackPressed,
            canJump,
            elboDrop,
            attack,
            dropJump;

        public bool hit;
        public bool invincible;
        public float invincibleTime;
        public bool hitBounce;
        float hitTime;

        public bool ride;
        public Vector2 rideLocation;
        public bool rideCat;
        public int rideAnim;

        public Vector2 mountLocation;

        public bool gotOnPlat;
        public float platOffsetX;
        public int platNum;

        public bool canGrabPlat;

        float platHeight;

        int myChain;
        float vChainOffset;

        bool cantClimbUp;

        bool startAttack;
        bool comboAttack;

        BoundingBox2D swordBox;
        float swordX;
        Vector2 sPow;
        int sDamage;
        int swordFrame;
        int sheathFrame;
        int swings;
        int attackQueue;
        int attackPresses;

        int mySword;

        bool climbH;
        bool onChainH;

        bool climbV;
        bool onChainV;

        //Model speeds, loaded when the obj is initially created. Used for model changes and increases,
        float runSpeed;
        float accelSpeed;
        float jumpPower;
        float maxFall;
        float climbHSpeed;
        float climbUpSpeed;
        float climbDownSpeed;
        float climbAttackSpeed;
        float rescueJumpTime;

        //Maximum run speed
        float maxSpeed;

        public float hspeed, vspeed;
        public float pushback;

        public Vector2 forceLoc;

        float gravity;

        float jumpTimer;
        float chainVJumpTimer;

        public bool struggle;
        public bool grabbedVulture;
        float grabbedTime;
        bool breakOut;
        bool chainBroke;
        float featherTime;

        /// <summary>
        /// Measured in the same units as Core.TimeElapsed, because struggling subtracts the frame
        /// time from it directly.
        /// </summary>
        float stamina;
        float maxStamina;

        /// <summary>
        /// Each exhaustion raises numOfRecovers, so recoveries lengthen (2, 4, 6 time units) and
        /// refill less stamina each time.
        /// </summary>
        float recoverTime;
        int numOfRecovers;

        /// <summary>
        /// This is the model's main initialization function.
        /// Role: Initialize variables at the initial model load.
        /// Additional Notes: Anything that's needed right away 
        /// is initialized here.
        /// </summary>
        void Initialize()
        {
            sprite = new cSprite();

            scale = 3;
            hpMax = 6;
            // A nonzero hp set before the object is added survives initialization; only zero
            // becomes the default of 6.
            if (hp == 0)
                hp = 6;

            // Base values are multiplied by scale, for example runSpeed = 80 * 3 = 240 and gravity
            // = 500 * 3 = 1500.
            runSpeed = 80 * scale;
            accelSpeed = 1200 * scale;
            jumpPower = 110 * scale;
            gravity = 500 * scale;
            maxFall = 300 * scale;
            climbHSpeed = 50 * scale;
            climbUpSpeed = 60 * scale;
            climbDownSpeed = 100 * scale;
            climbAttackSpeed = 30 * scale;
            maxSpeed = runSpeed;

            // With stamina drained by elapsed time, a full bar allows 4 time units of continuous
            // struggling before exhaustion.
            maxStamina = 4f;
            stamina = maxStamina;

            // The same value the solid-tile response writes back when it stops horizontal motion.
            forceLoc = new Vector2(-1, -1);
            
            platNum = -1;

            sprite.Init(Game1.instance.tinyB, 0, 0, 0);
            // Offsets are relative to Location; Internal_CheckForCollisions adds Location to get
            // the world-space box it tests against tiles.
            CollisionBox = new BoundingBox2D(-4 * scale, -15 * scale, 32 * scale, 0);
            // Sequence 31 is the idle pose Update returns to whenever nothing else is playing.
            sprite.RunAnimation(31);
        }

        /// <summary>
        /// This is the Model's update function.
        /// Role: Control the Model's normal movements.
        /// Additional Notes: All movement updating should 
        /// occur here.
        /// </summary>
        void Update()
        {
            // Cached once so every timer in this update counts down by the same frame delta.
            time = Core.TimeElapsed;
            handled = false;

            if (!freezeControls)
            {
                //Controls
                if (Game1.instance.up)
                    up = true;
                else
                    up = false;

                if (Game1.instance.down)
                    down = true;
                else
                    down = false;

                if (Game1.instance.left)
                    left = true;
                else
                    left = false;

                if (Game1.instance.right)
                    right = true;
                else
                    right = false;

                if (Game1.instance.jump)
                    jumpButton = true;
                else
                    jumpButton = false;

                if (Game1.instance.attack)
                    attackButton = true;
                else
                    attackButton = false;
            }

            // These latches clear only after the button is released, so a held button cannot
            // retrigger the action it latched.
            if (jumpPressed && !jumpButton)
                jumpPressed = false;
            if (attackPressed && !attackButton)
                attackPressed = false;

            //Grab vulture mechanic
            if ((Game1.instance.vultureTreeCollection.GameObjectsList[Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].peckVulture].peckDuration > 0 &&
                Game1.instance.vultureTreeCollection.GameObjectsList[Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].peckVulture].peckWait <= 0 &&
                !grabbedVulture) ||
                (Keyboard.GetState().IsKeyDown(Keys.C) && !grabbedVulture && Game1.instance.cheats))
            {
                // The grab needs any input during the window; an idle player lets the peck pass.
                if (jumpButton || attackButton || up || down || left || right)
                {
                    // The vulture stays hidden while grabbedTime counts down from 3 and is shown
                    // again by the branch that runs once the timer expires.
                    Game1.instance.vultureTreeCollection.GameObjectsList[Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].peckVulture].draw = false;
                    Game1.SFX.Play(Game1.SFX.vultureFlail);
                    grabbedVulture = true;
                    grabbedTime = 3;

                    oHitStar star = new oHitStar();
                    star.Location = new Vector2(Location.X + 24 * scale, Location.Y - 14 * scale);
                    Core.GameObjects.AddGameObject<oHitStar>(ref star, Layer);
                }
            }

            // grabbedVulture is never cleared, so the grab happens once, and the struggle block
            // further down stays disabled from then on.
            if (grabbedVulture)
            {
                //Decrement the timer for the struggle
                grabbedTime -= time;

                //If the timer hasn't reached 0 yet
                if (grabbedTime > 0)
                {
                    //Use the grabbed animation
                    sprite.RunAnimation(35);

                    //Time for creating feathers behind the player
                    featherTime -= time;
                    // Feathers appear at random intervals of 0.15 to 0.4 time units, re-rolled
                    // after each spawn.
                    if (featherTime <= 0)
                    {
                        pFeather f = new pFeather();
                        f.Location = new Vector2(Location.X + 14 * scale, Location.Y - 6 * scale);
                        // Picks one of two launch-angle bands, 0 to 60 or 120 to 180, with equal
                        // odds.
                        if (Core.RandomChance(50))
                            f.startAngle = Core.RandomFloat(0, 60);
                        else
                            f.startAngle = Core.RandomFloat(120, 180);
                        f.startSpeed = Core.RandomFloat(20, 40) * scale;

                        // The returned index reaches the stored copy in featherCollection, because
                        // f itself was handed over by ref.
                        int i = Core.GameObjects.AddGameObject<pFeather>(ref f, Layer);
                        Game1.instance.featherCollection.GameObjectsList[i].sprite.HorzFlip = Core.RandomChance(50);
                        
                        featherTime = Core.RandomFloatRange(0.15f, 0.4f);
                    }
                }

                //If the timer reaches 0 and we're not currently breaking out
                else if (!breakOut) 
                {
                    //If we're using the grab animation, switch it back
                    if (sprite.AnimationSequence == 35)
                    {
                        sprite.RunAnimation(31);
                    }
                    Game1.instance.vultureTreeCollection.GameObjectsList[Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].peckVulture].dead = true;
                    Game1.instance.vultureTreeCollection.GameObjectsList[Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].peckVulture].draw = true;
                }

                //If the player is breaking out
                if (breakOut)
                {
                    //Show the effects for the chain breaking
                    if (sprite.AnimationFrame == 6 && !chainBroke)
                    {
                        chainBroke = true;
                        Game1.SFX.Play(Game1.SFX.chainBreak);

                        // Runs for j = 0 through 4, giving five debris pieces. spriteSeq truncates
                        // a float in [16, 17.99] to 16 or 17, and hspeed gets a random sign so
                        // debris scatters both ways.
                        for (int j = 0; j <= 4; j++)
                        {
                            pParticle particle = new pParticle();
                            particle.Location = new Vector2(Location.X + 14 * scale, Location.Y - 20 * scale);
                            particle.sheet = Game1.instance.objects16x16;
                            particle.spriteSeq = (int)Core.RandomFloat(16, 17.99f);
                            particle.hspeed = Core.RandomFloat(70, 100) * scale * (Core.RandomChance(50) ? 1 : -1);
                            particle.vspeed = Core.RandomFloat(-110, -80) * scale;
                            particle.gravity = 500 * scale;
                            particle.alpha = 350;
                            particle.alphaDecay = Core.RandomFloatRange(260, 300);

                            int i = Core.GameObjects.AddGameObject<pParticle>(ref particle, Layer);
                            Game1.instance.particleCollection.GameObjectsList[i].sprite.HorzFlip = Core.RandomChance(50);
                            Game1.instance.particleCollection.GameObjectsList[i].sprite.VertFlip = Core.RandomChance(50);
                        }

                        oHitStar star = new oHitStar();
                        star.Location = new Vector2(Location.X + 14 * scale, Location.Y - 20 * scale);
                        Core.GameObjects.AddGameObject<oHitStar>(ref star, Layer);
                    }

                    //If the animation is finished, spawn the true character
                    if (!sprite.IsAnimating())
                    {
                        Destroy = true;

                        oTinyB b = new oTinyB();
                        b.Location = new Vector2(Location.X + 14 * scale, Location.Y - 0);
                        Game1.instance.cameraCollection.GameObjectsList[0].camFocus = true;
                        b.jump = true;
                        int i = Core.GameObjects.AddGameObject<oTinyB>(ref b, Layer);

                        Game1.instance.ScoreDisplay(true, true, true, false);

                        Game1.SFX.StopLoopingSound(ref Game1.instance.ambient);
                        Game1.Songs.Play(Game1.Songs.Wasteland);
                    }
                }
            }
            
            // Struggle controls apply only before any grab, outside a break-out and while stamina
            // is positive.
            if (!grabbedVulture && !breakOut && stamina > 0)
            {
                //If the player presses jump or left or right, start the weak struggle animation
                if ((jumpButton || left || right) && !jumpPressed)
                {
                    sprite.RunAnimation(32);
                    struggle = true;
                }

                //If the player presses attack, start the medium struggle animation
                else if (attackButton && !attackPressed || up || down)
                {
                    sprite.RunAnimation(33);
                    attackPressed = true;
                    struggle = true;
                }
                //Else if the animation is done, start the idle struggle animation
                else if (!sprite.IsAnimating())
                {
                    sprite.RunAnimation(31);
                    struggle = false;
                }
            }

            //Deplete stamina
            if (struggle && !breakOut && stamina > 0 && recoverTime <= 0)
                stamina -= time;

            //If the player runs out of stamina
            if (stamina < 0 && !breakOut && recoverTime <= 0)
            {
                //Play out the exhausted animation
                struggle = false;
                sprite.RunAnimation(39);

                //Start the recovery timer
                numOfRecovers++;
                // First exhaustion waits 2 and refills 4 / 1 * 1.5 = 6. The second waits 4 and
                // refills 4 / 2 * 1.5 = 3. The third waits 6 and refills 2. The timer is
                // decremented by the block below in this same frame.
                recoverTime = 2 * numOfRecovers;
            }

            //Once the recovery timer gets below 0, give the player some stamina
            if (recoverTime > 0)
            {
                recoverTime -= time;
                if (recoverTime <= 0)
                {
                    stamina = (maxStamina / numOfRecovers) * 1.5f;
                    sprite.RunAnimation(31);
                    // Setting both latches means a button held through the recovery must be
                    // released before struggling resumes.
                    jumpPressed = true;
                    attackPressed = true;
                }
            }

            // Advance the animation first so the bounding box matches the frame that will be
            // drawn.
            sprite.Update();
            sprite.SetBoundingBox(ref BoundingBox);
        }

        /// <summary>
        /// This is the Model's Draw function.
        /// Role: Draw the object.
        /// Additional Notes: All drawing should occur here.
        /// </summary>
        void Draw()
        {
            sprite.Draw();
        }

        /// <summary>
        /// This is a collision function for this object.
        /// Role: Specifiy what to do when this object
        /// collides with another object.
        /// Additional Notes: At the moment, this only verifies 
        /// the object being collided with, but nothing else.
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="GameObject"></param>
        /// <param name="ObjectIndex"></param>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            // Stops a second item in the same frame, and any item after death, from being
            // processed.
            if (handled || dead)
                return;

            // U is generic, so the check compares the runtime type rather than using a type
            // pattern on the struct.
            if (GameObject.GetType() == typeof(oItem))
            {
                // ObjectIndex indexes the other object's collection, which here is
                // itemsCollection.
                Game1.instance.itemsCollection.GameObjectsList[ObjectIndex].Destroy = true;
                breakOut = true;
                sprite.RunAnimation(34);
                Game1.SFX.Play(Game1.SFX.food);
                handled = true;
                // Zeroing recoverTime stops the recovery block from later forcing animation 31
                // over the break-out animation 34.
                stamina = 100;
                recoverTime = 0;
            }
        }

        #region Internal functions
        // IMPORTANT: DO NOT CHANGE BELOW FUNCTIONS

        // For collisions, we have to remove the last movement we applied before the collision
        // so we store the location of where the model was before movement was applied
        Vector2 OldLocation;

        // For collision checking, we need to know this models index so we can iterate through the collision list
        int PrevObjectIndex;

        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        public Vector2 CollisionStepMovement;

        public bool Destroy;
        public bool Teleport;

        // Begin internal functions
        // DO NOT CHANGE

        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        /// <summary>
        /// The engine uses PrevObjectIndex to keep track of this object's slot between frames.
        /// </summary>
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }
        public bool Internal_GetDestroy() { return this.Destroy; }
        public bool Internal_GetTeleport() { return this.Teleport; }
        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }

        cGameObjectCollection<oTinyBPrisoner> ParentCollection;
        public cLayer Layer;
        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }

        /// <summary>
        /// Stores the owning collection and layer before Initialize runs, because Initialize and
        /// Update spawn objects into Layer.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oTinyBPrisoner> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;

            PrevObjectIndex = -1;
            Teleport = true;        // Set to true so swept collision checking doesn't apply to the first frame

            Initialize();

            // Set after Initialize so the starting position counts as no movement on the first
            // collision pass.
            OldLocation = Location;
        }
        public void Internal_Kill() { }

        /// <summary>
        /// Rewinds to the start of the frame. Internal_DoCollisionStepMovement then adds
        /// CollisionStepMovement once per collision step, and after NumberOfCollisionSteps steps
        /// the full frame movement has been replayed with checks in between.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            // Set our location back to our location before the update
            Location = OldLocation;
        }
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // This local shadows the field: it is the world-space box, made by offsetting the
            // local CollisionBox by Location.
            BoundingBox2D CollisionBox = new BoundingBox2D(ref this.CollisionBox, ref Location);

            if (ParentCollection.CollideWithTileMap)
            {
                // Tile checks are skipped entirely when the object has not moved this frame.
                if (Layer.TileMap != null && Location != OldLocation)
                {
                    // Current attempts at collision reactions
                    cTileMap TileMap = Layer.TileMap;
                    cTileSet TileSet = TileMap.TileSet;

                    int w = TileSet.TileWidth;
                    int h = TileSet.TileHeight;

                    bool finished = false;
                    // Repeats until a full pass makes no correction. Each push-out or snap sets
                    // finished to false and forces a rescan with the moved box.
                    while (!finished)
                    {
                        // One tiles until we verify we can move through
                        int tx1 = (int)CollisionBox.X1 / w;
                        int ty1 = (int)CollisionBox.Y1 / h;
                        int tx2 = (int)CollisionBox.X2 / w;
                        int ty2 = (int)CollisionBox.Y2 / h;

                        if (tx1 < 0) tx1 = 0;
                        if (ty1 < 0) ty1 = 0;
                        if (tx2 >= TileMap.Width) tx2 = TileMap.Width - 1;
                        if (ty2 >= TileMap.Height) ty2 = TileMap.Height - 1;

                        // Enough slots for one leading column plus one leading row. The shared
                        // Core.TilesToCheck buffer is only ever grown, never shrunk.
                        int tileToCheckCount = ty2 - ty1 + 1 + tx2 - tx1 + 1;
                        if (Core.TilesToCheck.Length < tileToCheckCount)
                            Core.TilesToCheck = new Point[tileToCheckCount];

                        int TileIndex = 0;
                        // Only the leading edge is tested: the right column when moving right and
                        // the left column when moving left.
                        if (CollisionStepMovement.X > 0)
                        {
                            for (int y = ty1; y <= ty2; y++)
                            {
                                Core.TilesToCheck[TileIndex++] = new Point(tx2, y);
                            }
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int y = ty1; y <= ty2; y++)
                            {
                                Core.TilesToCheck[TileIndex++] = new Point(tx1, y);
                            }
                        }

                        if (CollisionStepMovement.Y > 0)
                        {
                            // When the column scan already added the corner tile, the row scan
                            // starts or stops one column short to avoid testing it twice. Moving
                            // right and down, for example, the row covers tx1 through tx2 - 1.
                            int xmin = CollisionStepMovement.X >= 0 ? tx1 : tx1 + 1;
                            int xmax = CollisionStepMovement.X <= 0 ? tx2 : tx2 - 1;
                            for (int x = xmin; x <= xmax; x++)
                            {
                                Core.TilesToCheck[TileIndex++] = new Point(x, ty2);
                            }
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            int xmin = CollisionStepMovement.X >= 0 ? tx1 : tx1 + 1;
                            int xmax = CollisionStepMovement.X <= 0 ? tx2 : tx2 - 1;
                            for (int x = xmin; x <= xmax; x++)
                            {
                                Core.TilesToCheck[TileIndex++] = new Point(x, ty1);
                            }
                        }

                        finished = true;
                        for (int i = 0; i < TileIndex; i++)
                        {
                            // After the first correction the rest of this list is stale, so the
                            // loop stops and the while loop rescans.
                            if (finished == false)
                                break;

                            int x = Core.TilesToCheck[i].X;
                            int y = Core.TilesToCheck[i].Y;

                            // Empty cells never block.
                            if (TileMap.Map[x, y].TileID == cTileMap.BLANK_TILE)
                                continue;


                            eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[x, y].TileID].Solidity;
                            
                            #region Solid
                            // Works out the push needed on each axis to clear this tile, then
                            // resolves on the axis the box most likely entered through.
                            if (TileSolidity == eTileSolidity.Solid)
                            {
                                float xMoveWithoutCollisoin;
                                if (CollisionStepMovement.X > 0)
                                    xMoveWithoutCollisoin = -(CollisionBox.X2 - x * w);
                                else
                                    xMoveWithoutCollisoin = (x + 1) * w - CollisionBox.X1;

                                float yMoveWithoutCollisoin;
                                if (CollisionStepMovement.Y > 0)
                                    yMoveWithoutCollisoin = -(CollisionBox.Y2 - y * h);
                                else
                                    yMoveWithoutCollisoin = (y + 1) * h - CollisionBox.Y1;

                                // Fraction of one step's movement that must be undone per axis; an
                                // axis with no movement gets MaxValue so it is never chosen. With
                                // a step of (4, 4), xMove -2 and yMove -3 give 0.5 against 0.75,
                                // so X is resolved.
                                float MoveAmountX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(xMoveWithoutCollisoin / CollisionStepMovement.X);
                                float MoveAmountY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(yMoveWithoutCollisoin / CollisionStepMovement.Y);

                                // Don't handle tiles that shouldn't affect this movement direction
                                if (CollisionStepMovement.X != 0 )
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if (y - 1 >= 0 && TileMap.Map[x, y - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileBehindSolidity = TileSet.TileList[TileMap.Map[x, y - 1].TileID].Solidity;
                                            if (TileBehindSolidity == eTileSolidity.Solid)
                                                MoveAmountY = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (y + 1 < TileMap.Height && TileMap.Map[x, y + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileBehindSolidity = TileSet.TileList[TileMap.Map[x, y + 1].TileID].Solidity;
                                            if (TileBehindSolidity == eTileSolidity.Solid)
                                                MoveAmountY = float.MaxValue;
                                        }
                                    }
                                }
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (x - 1 >= 0 && TileMap.Map[x - 1, y].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileBehindSolidity = TileSet.TileList[TileMap.Map[x - 1, y].TileID].Solidity;
                                            if (TileBehindSolidity == eTileSolidity.Solid)
                                                MoveAmountX = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (x + 1 < TileMap.Width && TileMap.Map[x + 1, y].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TileBehindSolidity = TileSet.TileList[TileMap.Map[x + 1, y].TileID].Solidity;
                                            if (TileBehindSolidity == eTileSolidity.Solid)
                                                MoveAmountX = float.MaxValue;
                                        }
                                    }
                                }

                                // Resolve on the axis that needs the smaller rewind. The bias
                                // pushes slightly against the direction of travel so the box ends
                                // just outside the tile.
                                if (MoveAmountX < MoveAmountY)
                                {
                                    Location.X += xMoveWithoutCollisoin + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                                    CollisionBox.Set(ref this.CollisionBox, ref Location);

                                    //Update velocities, inherits old behavior of platform mechanic
                                    pushback = 0;
                                    hspeed = 0;
                                    forceLoc = new Vector2(-1, -1);
                                }
                                else
                                {
                                    Location.Y += yMoveWithoutCollisoin + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    CollisionBox.Set(ref this.CollisionBox, ref Location);

                                    vspeed = 0;
                                }

                                // Rescan from scratch with the corrected box.
                                finished = false;
                            }
                            #endregion

                            #region Platform
                            else if (TileSolidity == eTileSolidity.OneWayTop)
                            {
                                // Move while only checking the bottom 2 pixels, and only when moving down
                                if (CollisionStepMovement.Y <= 0 || y != ty2)
                                    continue;

                                // If the box bottom was already below the tile's top before this
                                // step, the object is passing through from below or inside, so it
                                // is not caught.
                                if (CollisionBox.Y2 - CollisionStepMovement.Y > (y) * h)
                                    continue;

                                // Projects the X position back along this step's slope to the
                                // moment the bottom reached the tile's top. If the box does not
                                // overlap the tile horizontally at that moment, the tile is
                                // skipped.
                                float xPosAtYBottom = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * ((CollisionBox.Y2) - (y) * h);
                                if (xPosAtYBottom + this.CollisionBox.X1 >= (x + 1) * w ||
                                    xPosAtYBottom + this.CollisionBox.X2 <= (x) * w)
                                    continue;

                                // Snap the box bottom to just above the tile's top edge.
                                Location.Y = (y) * h - this.CollisionBox.Y2 - Core.CollisionResponseBias;
                                finished = false;
                            }
                            #endregion
                        }

                        // Refresh the world box so the next pass, or the object checks below, see
                        // the corrected position.
                        CollisionBox.Set(ref this.CollisionBox, ref Location);
                    }
                }
            }


            // Each listed type's collection runs its own overlap test against this object by ref,
            // which can call back into Internal_Collide.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Check each type of object we want to collide with
                foreach (Type Type in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[Type].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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
        /// Records OldLocation before Update so any movement Update makes can be measured, rewound
        /// and replayed in steps.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            // Update our location
            OldLocation = Location;     // So we can reset our Location at the next updatge

            Update();
            // The first frame after Internal_Initialize, and any frame flagged as a teleport,
            // counts as zero movement so no swept collision reacts to the jump.
            if (Teleport)
            {
                Teleport = false;

                // So we don't process any colliions that caused this teleport
                OldLocation = Location;
            }

            // Split this frame's movement into the collision steps
            CollisionStepMovement = (Location != OldLocation) ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }


        public void Internal_Draw()
        {
            Display.LocalLocation = Location;

            Draw();
        }

        /// <summary>
        /// Engine entry point; forwards to Collide, which only reacts to oItem.
        /// </summary>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide(ref GameObject, ObjectIndex);
        }
        #endregion
    }
}
