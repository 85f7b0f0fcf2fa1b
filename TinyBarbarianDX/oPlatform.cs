/*
 * Runs a platform game object whose behaviour is picked by boolean flags set before it is added: a
 * chain-hung elevator with two gears, a platform circling at the wizard's speed, a platform pinned
 * to a forced target, a circling platform, a trap that rises and returns, a falling rock that
 * lands, or a back-and-forth platform. Initialize spawns helper objects (chain links, gears, a
 * spike) and keeps their indices into the game's collections, and Update moves those helpers every
 * frame so they follow the platform. Internal_UpdateWithCollisions records OldLocation, runs
 * Update and splits the resulting move into CollisionStepMovement. Internal_PrepareForCollision
 * rewinds to OldLocation so Internal_DoCollisionStepMovement and Internal_CheckForCollisions can
 * replay the move step by step against tiles and other object types.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Being a struct, a copy shares no state with the original, so helper objects are never held
    /// directly: their indices are kept and they are changed in place through each collection's
    /// GameObjectsList.
    /// </summary>
    public struct oPlatform : IGameObject<oPlatform>
    {
        #region VARIABLES
        public Microsoft.Xna.Framework.Vector2 Location;
        private cSprite sprite;
        public cSpriteSheet sheet;
        /// <summary>
        /// Sequence passed to sprite.Init; the falling rock overwrites it with 8 before the sprite
        /// is initialised.
        /// </summary>
        public int spriteSeq;
        /// <summary>
        /// Copied from Game1.instance.scale in Initialize; every pixel distance, box and speed
        /// below is multiplied by it.
        /// </summary>
        private int scale;
        /// <summary>
        /// Cleared at the start of every Update; Collide returns at once while it is set.
        /// </summary>
        private bool handled;
        /// <summary>
        /// This frame's Core.TimeElapsed; every speed is multiplied by it to get a distance.
        /// </summary>
        private float time;
        public bool standard;
        /// <summary>
        /// Caps on vspeed and hspeed in the standard and wizTrap modes; wizTrap overwrites
        /// vMaxSpeed and accel itself in each phase.
        /// </summary>
        public float vMaxSpeed;
        public float hMaxSpeed;
        /// <summary>
        /// Only its magnitude matters in standard mode, where its sign is flipped at each end of
        /// the travel range.
        /// </summary>
        public float accel;
        float brakeDistance;
        private float hspeed;
        public bool circleStandard;
        public bool vert;
        public bool horz;
        /// <summary>
        /// Centre or home point. Initialize copies Location into cx and cy only for standard and
        /// wizTrap platforms; the circling modes use whatever values the fields already hold.
        /// </summary>
        public float cx;
        public float cy;
        /// <summary>
        /// Angle in degrees, converted with MathHelper.ToRadians before Cos and Sin, and advanced
        /// by circleAngleSpeed times time.
        /// </summary>
        public float circleAngle;
        public float circleAngleSpeed;
        public float radius;
        public bool canGrab;
        /// <summary>
        /// Measured velocity: displacement since OldLocation divided by this frame's time, set at
        /// the end of every Update.
        /// </summary>
        public Vector2 mySpeed;
        public bool bigElevator;
        /// <summary>
        /// Once set, every later Update pins the elevator at its stop height and keeps it inactive.
        /// </summary>
        public bool eleStopped;
        /// <summary>
        /// Set to -25 * scale for the elevator; a negative Y speed moves it up the screen, since Y
        /// grows downward.
        /// </summary>
        private float eleSpeed;
        /// <summary>
        /// Elevator: true while moving up with the gears spinning. wizTrap: true from when the
        /// player is seen until the trap returns home.
        /// </summary>
        public bool active;
        private float vspeed;
        /// <summary>
        /// Indices into Game1.instance.gearCollection for the elevator's two gears.
        /// </summary>
        private int myGear1;
        private int myGear2;
        /// <summary>
        /// Countdown until the next burst of elevator dust; a value of zero or less spawns a burst.
        /// </summary>
        private float dustTime;
        /// <summary>
        /// Chain link indices for the elevator's four columns; Initialize sizes them 0, 5, 7 and 5.
        /// </summary>
        private int[] myChainArray1;
        private int[] myChainArray2;
        private int[] myChainArray3;
        private int[] myChainArray4;
        public bool wizPlat;
        public bool dummyPlat;
        /// <summary>
        /// Position a dummy platform copies into Location on every Update; set through ForceTarget.
        /// </summary>
        public Vector2 forceTarget;
        public bool draw;
        public bool wizTrap;
        /// <summary>
        /// wizTrap phase flag: false while waiting or rising, true while sinking back towards cy.
        /// </summary>
        private bool trigger;
        public bool fallRock;
        /// <summary>
        /// For the falling rock this is used directly as the vertical speed, not as an
        /// acceleration; zero marks a landed rock.
        /// </summary>
        public float gravity;
        /// <summary>
        /// Index into Game1.instance.spikeCollection of the spike that hangs under a falling rock.
        /// </summary>
        private int mySpike;

        #region CHAINS
        /// <summary>
        /// Number of chain links Initialize hangs below the platform, 16 * scale apart.
        /// </summary>
        public int chainLength;
        /// <summary>
        /// Indices into Game1.instance.chainVCollection of those links, in order from the top down.
        /// </summary>
        private int[] myChainArray;
        #endregion

        #region REQUIRED INTERFACE VARIABLES

        /// <summary>
        /// Collection that owns this object; its CollideWithTileMap and CollideWithObjectTypes
        /// settings drive Internal_CheckForCollisions.
        /// </summary>
        private cGameObjectCollection<oPlatform> ParentCollection;
        public cLayer Layer;
        /// <summary>
        /// Only stored and returned for the collection; Internal_Initialize starts it at -1.
        /// </summary>
        private int PrevObjectIndex;
        /// <summary>
        /// Position at the start of the frame's movement; the base for mySpeed and
        /// CollisionStepMovement and the point Internal_PrepareForCollision rewinds to.
        /// </summary>
        private Vector2 OldLocation;
        /// <summary>
        /// One slice of this frame's movement, the total move divided by
        /// Core.NumberOfCollisionSteps; zero when the object did not move.
        /// </summary>
        public Vector2 CollisionStepMovement;

        #region INTERFACE PROPERTIES

        /// <summary>
        /// Set when a falling rock falls out of play; returned through Internal_GetDestroy.
        /// </summary>
        public bool Destroy;
        /// <summary>
        /// While set, the next Internal_UpdateWithCollisions treats the move as a jump with no
        /// sweep; Internal_Initialize sets it so the first placement is not swept from the default
        /// position.
        /// </summary>
        public bool Teleport;

        /// <summary>
        /// Drawing bounds, refreshed from the sprite in Update while the platform is drawn.
        /// </summary>
        public BoundingBox2D BoundingBox;
        /// <summary>
        /// Collision box relative to Location; elevator and falling rock set their own, and wizTrap
        /// uses its X1 and X2 as its detection span.
        /// </summary>
        public BoundingBox2D CollisionBox;

        #endregion

        #endregion
        #endregion
        #region CONSTRUCTOR
        /// <summary>
        /// Called once from Internal_Initialize after Layer is set. The mode flags are tested one
        /// by one here, so a combination of flags runs each matching setup block.
        /// </summary>
        private void Initialize()
        {
            sprite = new cSprite();
            scale = Game1.instance.scale;
            draw = true;

            // Only these modes need a fixed home; circling modes keep the cx and cy they were
            // given.
            if(standard || wizTrap)
            {
                cx = Location.X;
                cy = Location.Y;
            }
            if(fallRock)
            {
                sheet = Game1.instance.objects48x48;
                spriteSeq = 8;
            }
            sprite.Init(sheet, 0, 0, spriteSeq);
            // Falling rock sprite is shifted by 8 * scale so it lines up with the spike placed 8 *
            // scale below Location.
            if(fallRock)
                sprite.SpriteTransform.Origin += new Microsoft.Xna.Framework.Vector2(0, 8 * scale);

            // Each link is added to Layer and its index kept. Example: scale 2, Location.Y 100,
            // chainLength 3 gives links at Y 132, 164 and 196.
            myChainArray = new int[chainLength];
            for (int i = 0; i < chainLength; i ++ )
            {
                oChainV myChain = new oChainV();
                myChain.Location = new Vector2(Location.X, Location.Y + (16 * scale) * (i + 1));
                myChain.draw = true;
                myChainArray[i] = Core.GameObjects.AddGameObject(ref myChain, Layer);
            }
            // Falling rock: a wide thin collision box, not grabbable until it lands, and a ceiling
            // spike under it that hurts while it falls.
            if(fallRock)
            {
                CollisionBox = new BoundingBox2D(-19 * scale, 0, 20 * scale, 8 * scale);
                canGrab = false;
                oSpike spike = new oSpike();
                spike.ceiling = true;
                spike.Location = new Vector2(Location.X, Location.Y + 8 * scale);
                mySpike = Core.GameObjects.AddGameObject(ref spike, Layer);
                // The spike's default collision box is replaced here through its index, since the
                // local copy was already handed to the collection.
                Game1.instance.spikeCollection.GameObjectsList[mySpike].CollisionBox = new BoundingBox2D(-16 * scale, 0, 16 * scale, 16 * scale);
            }
            // The elevator replaces the sprite with the elevator sheet and a box 240 * scale wide,
            // then adds two gears 110 * scale either side of centre.
            if(bigElevator)
            {
                sprite.Init(Game1.instance.elevator, 0, 0, 0);
                CollisionBox = new BoundingBox2D(-120 * scale, 0, 120 * scale, 8 * scale);
                canGrab = false;
                eleSpeed = -25 * scale;
                pGear myGear = new pGear();
                myGear.Location = new Vector2(Location.X - 110 * scale, Location.Y);
                myGear.sheet = Game1.instance.eleGear;
                myGear.spriteSeq = 1;
                myGear.speed = 0;
                myGear.gravity = 0;
                myGear.alpha = 250;
                myGear.alphaDecay = 0;
                myGear.perm = true;
                // Gears go on Layers[2] of the current level, not on this platform's layer; speed,
                // gravity and alphaDecay of 0 keep them still and opaque so Update alone positions
                // them.
                myGear1 = Core.GameObjects.AddGameObject(ref myGear, Game1.instance.myLevel.Layers[2]);
                
                pGear myGear2 = new pGear();
                myGear2.Location = new Vector2(Location.X + 110 * scale, Location.Y);
                myGear2.sheet = Game1.instance.eleGear;
                myGear2.spriteSeq = 0;
                myGear2.speed = 0;
                myGear2.gravity = 0;
                myGear2.alpha = 250;
                myGear2.alphaDecay = 0;
                myGear2.perm = true;
                this.myGear2 = Core.GameObjects.AddGameObject(ref myGear2, Game1.instance.myLevel.Layers[2]);

                // myChainArray1 has zero links, so its loops here and in Update do nothing; the
                // other columns hang at X offsets -85, -15 and +70 times scale.
                myChainArray1 = new int[0];
                myChainArray2 = new int[5];
                myChainArray3 = new int[7];
                myChainArray4 = new int[5];
                for (int i = 0; i < myChainArray1.Length; i ++)
                {
                    oChainV myChain = new oChainV();
                    myChain.Location = new Vector2(Location.X + (-75 * scale), Location.Y + (16 * scale) * (i + 1));
                    myChain.draw = true;
                    myChainArray1[i] = Core.GameObjects.AddGameObject(ref myChain, Layer);
                }
                for (int i = 0; i < myChainArray2.Length; i++)
                {
                    oChainV myChain = new oChainV();
                    myChain.Location = new Vector2(Location.X + (-85 * scale), Location.Y + (16 * scale) * (i + 1));
                    myChain.draw = true;
                    myChainArray2[i] = Core.GameObjects.AddGameObject(ref myChain, Layer);
                }
                for (int i = 0; i < myChainArray3.Length; i++)
                {
                    oChainV myChain = new oChainV();
                    myChain.Location = new Vector2(Location.X + (-15 * scale), Location.Y + (16 * scale) * (i + 1));
                    myChain.draw = true;
                    myChainArray3[i] = Core.GameObjects.AddGameObject(ref myChain, Layer);
                }
                for (int i = 0; i < myChainArray4.Length; i++)
                {
                    oChainV myChain = new oChainV();
                    myChain.Location = new Vector2(Location.X + (70 * scale), Location.Y + (16 * scale) * (i + 1));
                    myChain.draw = true;
                    myChainArray4[i] = Core.GameObjects.AddGameObject(ref myChain, Layer);
                }
			}
        }
        /// <summary>
        /// Sets both the target and the current position, so the platform appears there at once and
        /// a dummy platform stays there on later updates.
        /// </summary>
        public void ForceTarget(Microsoft.Xna.Framework.Vector2 target)
        {
            forceTarget = target;
            Location = target;
        }
        #endregion
        #region UPDATE
        /// <summary>
        /// Exactly one movement mode runs per frame, chosen in this order: bigElevator, wizPlat,
        /// dummyPlat, circleStandard, wizTrap, fallRock, standard. Every mode then shares the speed
        /// measurement and sprite refresh at the end.
        /// </summary>
        private void Update()
        {
            time = Core.TimeElapsed;
            handled = false;
            // One tile in screen pixels; with scale 3 this is 48.
            int tileHeight = 16 * scale;
            if(bigElevator)
            {
                // While idle the gears play animation 2 and the camera's focus flag is set; while
                // moving they play 1 and 0 and the camera is given a fixed target above the
                // elevator.
                if(!active)
                {
                    Game1.instance.gearCollection.GameObjectsList[myGear1].sprite.RunAnimation(2);
                    Game1.instance.gearCollection.GameObjectsList[myGear2].sprite.RunAnimation(2);
                    Game1.instance.cameraCollection.GameObjectsList[0].camFocus = true;
                }
                else
                {
                    Game1.instance.gearCollection.GameObjectsList[myGear1].sprite.RunAnimation(1);
                    Game1.instance.gearCollection.GameObjectsList[myGear2].sprite.RunAnimation(0);
                    // Dust bursts repeat every .15 of Core.TimeElapsed's units while the elevator
                    // moves.
                    dustTime -= time;
                    if (dustTime <= 0)
                    {
                        // Each burst makes three pairs of dust puffs, one pair at each side 120 *
                        // scale from centre, the left ones thrown at angles -10 to 70 and the
                        // right ones at 110 to 190. The single dust value is reused for the second
                        // puff, which works because AddGameObject takes a copy into the
                        // collection.
                        for (int i = 0; i < 3; i++)
                        {
                            pParticle dust = new pParticle();
                            dust.Location = new Vector2(Location.X - (40 * 3 * scale), Location.Y + (3 * 6 * scale));
                            dust.sheet = Game1.instance.objects16x16;
                            dust.spriteSeq = 11;
                            dust.angle = Core.RandomFloat(-10, 70);
                            dust.speed = Core.RandomFloat(40, 60) * scale;
                            dust.gravity = Core.RandomFloat(-160, -130) * scale;
                            dust.alpha = 275;
                            dust.alphaDecay = Core.RandomFloatRange(250, 350);
                            var particle = Core.GameObjects.AddGameObject(ref dust, Layer);
                            Game1.instance.particleCollection.GameObjectsList[particle].sprite.HorzFlip = Core.RandomChance(50);
                            Game1.instance.particleCollection.GameObjectsList[particle].sprite.VertFlip = Core.RandomChance(50);

                            dust.Location = new Vector2(Location.X + (40 * 3 * scale), Location.Y + (3 * 6 * scale));
                            dust.angle = Core.RandomFloat(110, 190);
                            dust.speed = Core.RandomFloat(40, 60) * scale;
                            dust.gravity = Core.RandomFloat(-160, -130) * scale;
                            dust.alpha = 275;
                            dust.alphaDecay = Core.RandomFloatRange(250, 350);
                            particle = Core.GameObjects.AddGameObject(ref dust, Layer);
                            Game1.instance.particleCollection.GameObjectsList[particle].sprite.HorzFlip = Core.RandomChance(50);
                            Game1.instance.particleCollection.GameObjectsList[particle].sprite.VertFlip = Core.RandomChance(50);

                            // Reset inside the loop, so it is set three times with the same value
                            // per burst.
                            dustTime = .15f;
                        }
                        
                    }
                    Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
                    // Camera X is fixed at 640 and its Y follows 192 above the elevator while it
                    // rises.
                    Game1.instance.cameraCollection.GameObjectsList[0].camTarget = new Microsoft.Xna.Framework.Vector2(320 * 2, Location.Y - 192);
                    Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 15 * 2 * scale;
                }
                

                // Starts only from idle, when the first player object is to the left of centre and
                // not below the elevator, and only while the elevator is at least 20 tiles down
                // (960 pixels with scale 3). The looping gear sound is kept in
                // Game1.instance.rumbleSFX so Kill and the stop branch can end it.
                if (!active && Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X && Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y <= Location.Y && Location.Y >= (20 * tileHeight))
                {
                    Game1.SFX.Play(Game1.SFX.elevatorStart);
                    Game1.instance.rumbleSFX = Game1.SFX.PlayLooping(Game1.SFX.elevatorGear, XNAToMonoGameSupport.MasterVolume.SoundEffectVolume);
                    vspeed = eleSpeed;
                    active = true;
                }
                // Stops on level "dun_E" at 14.5 tiles; with scale 3 that is Y 696. Once stopped,
                // eleStopped keeps this branch running every frame.
                if (eleStopped || (Game1.instance.currentLevelName == "dun_E" && Location.Y <= (14 * tileHeight) + (.5f * tileHeight)))
                {
                    // The stop sound and sound shutdown happen only on the first stopping frame,
                    // while vspeed is still non-zero.
                    if (vspeed != 0)
                    {
                        Game1.SFX.Play(Game1.SFX.elevatorStart);
                        Game1.SFX.StopLoopingSound(ref Game1.instance.rumbleSFX);
                    }
                    vspeed = 0;
                    Location.Y = (14 * tileHeight) +(.5f * tileHeight);
                    active = false;
                    eleStopped = true;
                    // After stopping, a living player at Y 1248 or lower is killed by setting hp
                    // to 0 and calling GetHit with zero vectors.
                    if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y >= 1248 && !Game1.instance.tinyBCollection.GameObjectsList[0].dead)
                    {
                        Game1.instance.tinyBCollection.GameObjectsList[0].hp = 0;
                        Game1.instance.tinyBCollection.GameObjectsList[0].GetHit(new Vector2(0, 0), new Vector2(0, 0));
                    }
                }
                else if(active && Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y >= Location.Y + (5 * tileHeight) && !Game1.instance.tinyBCollection.GameObjectsList[0].dead)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[0].hp = 0;
                    Game1.instance.tinyBCollection.GameObjectsList[0].GetHit(new Vector2(0, 0), new Vector2(0, 0));
                }
                // Moves after the stop check, so on the stopping frame vspeed is already zero and
                // the pinned height holds.
                Location.Y += vspeed * time;

                // Gears and every chain column are moved to match the new height; X is never
                // changed because the elevator only moves vertically.
                Game1.instance.gearCollection.GameObjectsList[myGear1].Location.Y = Location.Y + (tileHeight / 2);
                Game1.instance.gearCollection.GameObjectsList[myGear2].Location.Y = Location.Y + (tileHeight / 2);

                for (int i = 0; i < myChainArray1.Length; i ++)
                {
                    Game1.instance.chainVCollection.GameObjectsList[myChainArray1[i]].Location.Y = Location.Y + (16 * scale * (i + 1));
                }
                for (int i = 0; i < myChainArray2.Length; i++)
                {
                    Game1.instance.chainVCollection.GameObjectsList[myChainArray2[i]].Location.Y = Location.Y + (16 * scale * (i + 1));
                }
                for (int i = 0; i < myChainArray3.Length; i++)
                {
                    Game1.instance.chainVCollection.GameObjectsList[myChainArray3[i]].Location.Y = Location.Y + (16 * scale * (i + 1));
                }
                for (int i = 0; i < myChainArray4.Length; i++)
                {
                    Game1.instance.chainVCollection.GameObjectsList[myChainArray4[i]].Location.Y = Location.Y + (16 * scale * (i + 1));
                }
            }

            else if (wizPlat)
            {
                // Angular speed is read from the first wizard object every frame, so the wizard
                // controls how fast the platform circles.
                circleAngleSpeed = Game1.instance.wizardCollection.GameObjectsList[0].platSpeed;
                circleAngle += circleAngleSpeed * time;
                // Point on a circle of radius around cx, cy. Example: radius 40, angle 90 gives
                // Location.X = cx and Location.Y = cy + 40, below centre, since Y grows downward.
                Location.X = cx + radius * (float)Math.Cos(MathHelper.ToRadians(circleAngle));
                Location.Y = cy + radius * (float)Math.Sin(MathHelper.ToRadians(circleAngle));
                // Links keep hanging straight down from the moving platform, 16 * scale apart.
                for(int i = 0; i < chainLength; i++)
                {
                    Game1.instance.chainVCollection.GameObjectsList[myChainArray[i]].Location.X = Location.X;
                    Game1.instance.chainVCollection.GameObjectsList[myChainArray[i]].Location.Y = Location.Y + (16 * scale * (i + 1));
                }
                // Animation 3 while the angular speed is at most 2.5 * scale, otherwise animation
                // 4.
                if(Math.Abs(circleAngleSpeed) <= 2.5f * scale)
                    sprite.RunAnimation(3);
                else
                    sprite.RunAnimation(4);
            }
            else if (dummyPlat)
            {
                Location = forceTarget;
            }
            
            else if (circleStandard)
            {
                // Same circle as the wizard platform, but with a fixed speed and with horz and
                // vert choosing which axes follow it: only vert gives an up-and-down swing, only
                // horz a side-to-side one.
                circleAngle += circleAngleSpeed * time;
				if(horz)
					Location.X = cx + radius * (float)Math.Cos(MathHelper.ToRadians(circleAngle));
				if(vert)
					Location.Y = cy + radius * (float)Math.Sin(MathHelper.ToRadians(circleAngle));
				for(int i = 0; i < chainLength; i++)
				{
					Game1.instance.chainVCollection.GameObjectsList[myChainArray[i]].Location.X = Location.X;
                    Game1.instance.chainVCollection.GameObjectsList[myChainArray[i]].Location.Y = Location.Y + (16 * scale * (i + 1));
				}
            }
            else if (wizTrap)
            {
                // Arms when the first player object is within the collision box's X span and
                // between six tiles above and scale pixels below the platform, and only when the
                // trap is idle.
                var tBLocation = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
                if (tBLocation.X > Location.X + CollisionBox.X1 && tBLocation.X < Location.X + CollisionBox.X2 
                    && tBLocation.Y < Location.Y + (scale) && tBLocation.Y > Location.Y - (6 * tileHeight) && !active && !trigger)
                {
                    active = true;
                }
                // Rising phase: accelerate upward at 300 * scale, capped at 80 * scale. On
                // reaching Y 2.1 * 16 * scale (100.8 with scale 3) speed is zeroed and a slow
                // downward acceleration of 50 starts, capped at 60 * scale.
                if (active && !trigger)
                {
                    accel = -300 * scale;
                    vMaxSpeed = 80 * scale;
                    if (Location.Y <= (2.1f * scale) * 16)
                    {
                        if (Location.Y > (2.1f * scale) * 16)
                            Location.Y = ((2.1f * scale) * 16);
                        trigger = true;
                        vspeed = 0;
                        accel = 50;
                        vMaxSpeed = 60 * scale;
                    }
                }
                // Returning phase ends on reaching home: the platform is snapped to cy and every
                // setting is zeroed so it rests until armed again.
                if (trigger && Location.Y >= cy)
                {
                    Location.Y = cy;
                    trigger = false;
                    active = false;
                    vMaxSpeed = 0;
                    accel = 0;
                }




                // Speed integrates accel and is clamped to plus or minus vMaxSpeed; with both at
                // zero the trap stays put.
                vspeed += accel * time;
                if (vspeed < -vMaxSpeed)
                    vspeed = -vMaxSpeed;
                if (vspeed > vMaxSpeed)
                    vspeed = vMaxSpeed;
                
                Location.Y += vspeed * time;
                for(int i = 0; i < chainLength; i++)
                {
                    Game1.instance.chainVCollection.GameObjectsList[myChainArray[i]].Location.X = Location.X;
                    Game1.instance.chainVCollection.GameObjectsList[myChainArray[i]].Location.Y = Location.Y + tileHeight * (i + 1);
                }
                // Animation 3 while vertical speed is at most 5 * scale, otherwise animation 4.
                if (Math.Abs(vspeed) <= 5 * scale)
                    sprite.RunAnimation(3);
                else
                    sprite.RunAnimation(4);
            }
            else if (fallRock)
            {
                // Removes a rock that is more than 600 pixels below the camera position and off
                // screen by 50, or lower than two rows above the map's bottom. Only a
                // still-falling rock is removed; the player's platNum is reset to -1 and the spike
                // is destroyed with it.
                if ((Location.Y > (Game1.instance.mainCamera.CameraPosition.Y + 600) && Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50)) || Location.Y > ((Layer.TileMap.Height - 2) * tileHeight))
                {
                    if (gravity != 0)
                    {
                        Game1.instance.tinyBCollection.GameObjectsList[0].platNum = -1;
                        Destroy = true;
                        Game1.instance.spikeCollection.GameObjectsList[mySpike].Destroy = true;
                    }
                }
            
                // Lands when the tile row 2 * scale beneath the rock's bottom is solid across its
                // width.
                if(Layer.IsTileRowSolid(Location.Y + tileHeight + (2 * scale), Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, true)  && gravity != 0)
                {
                    canGrab = true;
                    gravity = 0;
                    vspeed = 0;
                    // Snaps to a multiple of 48. Example: scale 2, Y 100: (100 + 4) / 48 is 2.16,
                    // truncated to 2, giving Y 96.
                    Location.Y = (int)((Location.Y + ((2 * scale))) / 48f) * 48;
                    Game1.instance.spikeCollection.GameObjectsList[mySpike].Destroy = true;
                    sprite.RunAnimation(9);
                    //shatter code
                    for(int i = 0; i< 13; i++)
                    {
                        pParticle dust = new pParticle();
                        dust.Location = new Vector2(Location.X + Core.RandomFloat(CollisionBox.X1 + (2 * scale), CollisionBox.X2 - (2 * scale)), Location.Y + tileHeight);
                        dust.sheet = Game1.instance.objects16x16;
                        dust.spriteSeq = (int)Core.RandomFloat(74, 75.99f);
                        dust.hspeed = Core.RandomFloat(-60, 60) * scale * (Core.RandomChance(50) ? 1 : -1);
                        dust.vspeed = Core.RandomFloat(-100, -70) * scale;
                        dust.gravity = 500 * scale;
                        dust.alpha = 400;
                        dust.alphaDecay = Core.RandomFloatRange(300, 400);
                        var particle = Core.GameObjects.AddGameObject(ref dust, Layer);
                        Game1.instance.particleCollection.GameObjectsList[particle].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[particle].sprite.VertFlip = Core.RandomChance(50);
                    }
                    for(int i = 0; i < 12; i++ )
                    {
                        pParticle dust = new pParticle();
                        dust.Location = new Vector2(Location.X + (Core.RandomFloat(CollisionBox.X1 + (5 * scale), CollisionBox.X2 - (5 * scale))), Location.Y + (.25f * tileHeight));
                        dust.sheet = Game1.instance.objects16x16;
                        dust.spriteSeq = 11;
                        dust.angle = 210 + 15 * i;
                        dust.speed = Core.RandomFloat(30, 45) * scale;
                        dust.alpha = 200;
                        dust.alphaDecay = Core.RandomFloatRange(340, 380);
                        var particle = Core.GameObjects.AddGameObject(ref dust, Layer);
                        Game1.instance.particleCollection.GameObjectsList[particle].sprite.HorzFlip = Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[particle].sprite.VertFlip = Core.RandomChance(50);
                    }
                }
				
                // Speed is set, not accumulated, so a falling rock moves at a steady gravity per
                // time unit; once landed it is zero and the rock stays.
                vspeed = gravity;
                Location.Y += vspeed * time;
                // The spike follows only while falling; after landing it has been marked for
                // destruction.
                if(gravity != 0)
                    Game1.instance.spikeCollection.GameObjectsList[mySpike].Location.Y = Location.Y + (8 * scale);
            }

            else if (standard)
            {
                // Reverses accel at either end of a range of radius around cx or cy, so the
                // platform decelerates past each end and swings back. A single accel drives both
                // axes, and setting hMaxSpeed or vMaxSpeed to 0 holds that axis still.
                if (Location.Y <= cy - radius || Location.X <= cx - radius)
                {
                    accel = System.Math.Abs(accel);
                }
                if (Location.Y >= cy + radius || Location.X >= cx + radius)
                {
                    accel = -System.Math.Abs(accel);
                }
                vspeed += accel * time;
                hspeed += accel * time;
                if (vspeed < -vMaxSpeed)
                    vspeed = -vMaxSpeed;
                if (vspeed > vMaxSpeed)
                    vspeed = vMaxSpeed;
                if (hspeed < -hMaxSpeed)
                    hspeed = -hMaxSpeed;
                if (hspeed > hMaxSpeed)
                    hspeed = hMaxSpeed;
                Location.X += hspeed * time;
                Location.Y += vspeed * time;
                for (int i = 0; i < chainLength; i++)
                {
                    Game1.instance.chainVCollection.GameObjectsList[myChainArray[i]].Location.X = Location.X;
                    Game1.instance.chainVCollection.GameObjectsList[myChainArray[i]].Location.Y = Location.Y + tileHeight * (i + 1);
                }
            }
            // Measured speed over this frame from OldLocation, which Internal_UpdateWithCollisions
            // sets just before Update.
            mySpeed.X = (Location.X - OldLocation.X) / time;
            mySpeed.Y = (Location.Y - OldLocation.Y) / time;
            // Hidden platforms skip the sprite update, so BoundingBox is left as it was.
            if (draw)
            {
                sprite.Update();
                sprite.SetBoundingBox(ref BoundingBox);
            }
        }
        #endregion
        #region DRAW
        /// <summary>
        /// Display.LocalLocation is set to Location by Internal_Draw just before this, so the
        /// collision box is drawn at the platform's position.
        /// </summary>
        private void Draw()
        {
            if (draw)
            {
                sprite.Draw();
            }

            BoundingBox2D boundingBox2 = CollisionBox + Display.LocalLocation.Value;
            // Platforms with draw off show only a white outline of their collision box.
            if (!draw)
                Display.DrawBoundingBox(ref boundingBox2, Microsoft.Xna.Framework.Color.White);
        }
        #endregion
        #region COLLIDE
        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled) return;
        }
        #endregion

        /// <summary>
        /// Stops the shared elevator rumble sound whenever any platform is killed, whatever its
        /// mode.
        /// </summary>
        private void Kill()
        {
            Game1.SFX.StopLoopingSound(ref Game1.instance.rumbleSFX);
        }
        #region INTERFACE IMPLEMENTATION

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
        /// Stores owner and layer first because Initialize adds helper objects to Layer;
        /// OldLocation is taken after setup so the first movement is measured from the starting
        /// position.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oPlatform> ParentCollection, cLayer Layer)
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
            Kill();
        }

        /// <summary>
        /// Rewinds to the start of the frame so the collision pass can replay the move in
        /// CollisionStepMovement slices.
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
        /// Tile collision runs only if the owner collides with the tile map, the layer has one and
        /// the object moved this frame. It loops: each pass resolves at most one solid tile,
        /// rebuilds the rectangle and checks again until a pass finds nothing.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D CollisionRectangle = new BoundingBox2D(ref CollisionBox, ref Location);

            if (ParentCollection.CollideWithTileMap)
            {
                if (Layer.TileMap != null)
                {
                    if (Location != OldLocation)
                    {

                        cTileMap map = Layer.TileMap;
                        cTileSet set = map.TileSet;

                        int tileWidth = set.TileWidth;
                        int tileHeight = set.TileHeight;

                        bool checkForTileCollisions = true;

                        while (checkForTileCollisions)
                        {
                            // Tile range covered by the collision rectangle, clamped to the map.
                            // Example: tile width 16 and X1 40 gives column 2.
                            int tileX1 = (int)(CollisionRectangle.X1 / tileWidth);
                            int tileY1 = (int)(CollisionRectangle.Y1 / tileHeight);
                            int tileX2 = (int)(CollisionRectangle.X2 / tileWidth);
                            int tileY2 = (int)(CollisionRectangle.Y2 / tileHeight);

                            if (tileX1 < 0) tileX1 = 0;
                            if (tileY1 < 0) tileY1 = 0;
                            if (tileX2 >= map.Width) tileX2 = map.Width - 1;
                            if (tileY2 >= map.Height) tileY2 = map.Height - 1;

                            // Enough room for the leading column plus the leading row. Example:
                            // columns 3 to 5 and rows 7 to 8 give 2 + 3 = 5 slots; the column
                            // takes 2 and the row at most 3.
                            int tileArraySize =
                                (
                                    (((tileY2 - tileY1) + 1) +
                                    ((tileX2 - tileX1) + 1))
                                );

                            // Core.TilesToCheck is a shared buffer, grown when too small and
                            // otherwise reused.
                            if (Core.TilesToCheck.Length < tileArraySize)
                                Core.TilesToCheck = new Point[tileArraySize];

                            int tileArrayIndex = 0;

                            // Only leading edges are tested: the right column when moving right,
                            // the left column when moving left.
                            if (CollisionStepMovement.X > 0)
                            {
                                for (int y = tileY1; y <= tileY2; y++)
                                {
                                    Core.TilesToCheck[tileArrayIndex++] =
                                        new Point(tileX2, y);
                                }
                            }
                            else if (CollisionStepMovement.X < 0)
                            {
                                for (int y = tileY1; y <= tileY2; y++)
                                {
                                    Core.TilesToCheck[tileArrayIndex++] =
                                        new Point(tileX1, y);
                                }
                            }

                            if (CollisionStepMovement.Y > 0)
                            {
                                // The row loop skips the corner tile the column loop has already
                                // added, so each tile is listed once.
                                for (int x =
                                    (CollisionStepMovement.X >= 0) ? (tileX1) : (tileX1 + 1);
                                    x <= ((CollisionStepMovement.X <= 0) ? (tileX2) : (tileX2 - 1));
                                    x++)
                                {
                                    Core.TilesToCheck[tileArrayIndex++] =
                                        new Point(x, tileY2);
                                }
                            }
                            else if (CollisionStepMovement.Y < 0)
                            {
                                for (int x =
                                    (CollisionStepMovement.X >= 0) ? (tileX1) : (tileX1 + 1);
                                    x <= ((CollisionStepMovement.X <= 0) ? (tileX2) : (tileX2 - 1));
                                    x++)
                                {
                                    Core.TilesToCheck[tileArrayIndex++] =
                                        new Point(x, tileY1);
                                }
                            }

                            checkForTileCollisions = false;

                            for (int i = 0; i < tileArrayIndex && !checkForTileCollisions; i++)
                            {
                                int x = Core.TilesToCheck[i].X;
                                int y = Core.TilesToCheck[i].Y;

                                if (map.Map[x, y].TileID != cTileMap.BLANK_TILE)
                                {
                                    eTileSolidity tileSolidity =
                                        set.TileList[map.Map[x, y].TileID].Solidity;

                                    // Solid tile: overlaps measure how far to push back out on
                                    // each axis, and dividing by the step gives how much of a step
                                    // each push undoes. The axis needing the smaller fraction is
                                    // the one crossed last, so the object is pushed back along it.
                                    if (tileSolidity == eTileSolidity.Solid)
                                    {
                                        float xOverlap;
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            xOverlap = -(CollisionRectangle.X2 - (x * tileWidth));
                                        }
                                        else
                                        {
                                            xOverlap = ((x + 1) * tileWidth) - CollisionRectangle.X1;
                                        }
                                        float yOverlap;

                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            yOverlap = -(CollisionRectangle.Y2 - (y * tileHeight));
                                        }
                                        else
                                        {
                                            yOverlap = ((y + 1) * tileHeight) - CollisionRectangle.Y1;
                                        }

                                        float xCollisionStepMovement = (CollisionStepMovement.X == 0) ?
                                            (float.MaxValue) : (Math.Abs(xOverlap / CollisionStepMovement.X));
                                        float yCollisionStepMovement = (CollisionStepMovement.Y == 0) ?
                                            (float.MaxValue) : (Math.Abs(yOverlap / CollisionStepMovement.Y));

                                        // If the tile next to this one against the vertical motion
                                        // is solid, the edge between them is inside a wall, so the
                                        // vertical push is ruled out and only the horizontal one
                                        // can apply.
                                        if (CollisionStepMovement.X != 0)
                                        {
                                            if (CollisionStepMovement.Y > 0)
                                            {
                                                if (y - 1 >= 0)
                                                {
                                                    if (map.Map[x, y - 1].TileID != cTileMap.BLANK_TILE)
                                                    {
                                                        eTileSolidity blockingTileSolidity =
                                                            set.TileList[map.Map[x, y - 1].TileID].Solidity;

                                                        if (blockingTileSolidity == eTileSolidity.Solid)
                                                        {
                                                            yCollisionStepMovement = float.MaxValue;
                                                        }
                                                    }
                                                }
                                            }
                                            else if (CollisionStepMovement.Y < 0)
                                            {
                                                if (y + 1 < map.Height)
                                                {
                                                    if (map.Map[x, y + 1].TileID != cTileMap.BLANK_TILE)
                                                    {
                                                        eTileSolidity blockingTileSolidity =
                                                            set.TileList[map.Map[x, y + 1].TileID].Solidity;

                                                        if (blockingTileSolidity == eTileSolidity.Solid)
                                                        {
                                                            yCollisionStepMovement = float.MaxValue;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // The same check the other way: a solid tile beside this
                                        // one against the horizontal motion rules out a horizontal
                                        // push.
                                        if (CollisionStepMovement.Y != 0)
                                        {
                                            if (CollisionStepMovement.X > 0)
                                            {
                                                if (x - 1 >= 0)
                                                {
                                                    if (map.Map[x - 1, y].TileID != cTileMap.BLANK_TILE)
                                                    {
                                                        eTileSolidity blockingTileSolidity =
                                                            set.TileList[map.Map[x - 1, y].TileID].Solidity;

                                                        if (blockingTileSolidity == eTileSolidity.Solid)
                                                        {
                                                            xCollisionStepMovement = float.MaxValue;
                                                        }
                                                    }
                                                }
                                            }
                                            else if (CollisionStepMovement.X < 0)
                                            {
                                                if (x + 1 < map.Width)
                                                {
                                                    if (map.Map[x + 1, y].TileID != cTileMap.BLANK_TILE)
                                                    {
                                                        eTileSolidity blockingTileSolidity =
                                                            set.TileList[map.Map[x + 1, y].TileID].Solidity;

                                                        if (blockingTileSolidity == eTileSolidity.Solid)
                                                        {
                                                            xCollisionStepMovement = float.MaxValue;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        if (xCollisionStepMovement < yCollisionStepMovement)
                                        {
                                            // Pushes out by the overlap plus
                                            // Core.CollisionResponseBias, so the box ends just
                                            // clear of the tile and does not touch it on the next
                                            // pass.
                                            Location.X += xOverlap + ((CollisionStepMovement.X > 0) ? (-Core.CollisionResponseBias) : (Core.CollisionResponseBias));
                                        }
                                        else
                                        {
                                            Location.Y += yOverlap + ((CollisionStepMovement.Y > 0) ? (-Core.CollisionResponseBias) : (Core.CollisionResponseBias));
                                        }

                                        // Marks another pass as needed and stops this one, since
                                        // the rectangle has moved and the tile list is out of
                                        // date.
                                        checkForTileCollisions = true;
                                        break; // exit loop
                                    }
                                    else if (tileSolidity == eTileSolidity.OneWayTop)
                                    {
                                        // One-way tiles block only downward movement through their
                                        // top edge, and only when the bottom edge was at or above
                                        // the tile top before this step.
                                        if (CollisionStepMovement.Y > 0 && y == tileY2)
                                        {
                                            if (CollisionRectangle.Y2 - CollisionStepMovement.Y <= y * tileHeight)
                                            {
                                                // Traces the step back along its slope to find X
                                                // where the bottom edge met the tile top, then
                                                // checks the box overlaps that tile at that point.
                                                float t =
                                                    Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) *
                                                    (CollisionRectangle.Y2 - (y * tileHeight));

                                                if ((t + CollisionBox.X1 < (x + 1) * tileWidth) &&
                                                    (t + CollisionBox.X2 > x * tileWidth))
                                                {
                                                    Location.Y = (y * tileHeight) - (CollisionBox.Y2 + Core.CollisionResponseBias);
                                                    checkForTileCollisions = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Refreshes the rectangle from the new Location before the next pass.
                            CollisionRectangle.Set(ref CollisionBox, ref Location);
                        }
                    }
                }
            }
            // After tiles, checks against every object type the owner lists, through that type's
            // collection.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type type in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[type].CollisionCheckOnLayer<oPlatform>(ref this, ObjectIndex, LayerIndex);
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
        /// OldLocation is taken before Update so the frame's move is Location minus OldLocation.
        /// After a teleport OldLocation is set to the new position, leaving a zero move. Example: a
        /// move of (12, 0) with 4 collision steps gives CollisionStepMovement (3, 0).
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

            CollisionStepMovement =
                ((Location != OldLocation) ?
                    (Location - OldLocation) / Core.NumberOfCollisionSteps :
                    Vector2.Zero);
        }
        /// <summary>
        /// Sets the shared draw origin before Draw, which offsets the collision box outline by it.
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
        #endregion
    }
}
