/*
 * Runs the per-room logic for one chain of platforming rooms: it lays out the room, steps through
 * room events each frame, and moves to the next room or restarts the current one. Initialize fills
 * the global room list, picks the music and camera mode, and places the player, companions,
 * bosses, platforms and boulders. Update then advances the fade timers, kills the player on
 * bottomless or scrolled-off falls, runs timed spawns and triggers for each room, and on exit or
 * death loads a room from the list. Most state is shared through Game1.instance, and the engine
 * calls the Internal_ methods to drive update, collision and draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// A rules object for the current room; it has no sprite and exists to run room scripting
    /// through the engine's update loop.
    /// </summary>
    public struct oXanaduRules : IGameObject<oXanaduRules>
    {
        /// <summary>
        /// Copy of the global pixel scale, taken once in Initialize.
        /// </summary>
        int scale;
        /// <summary>
        /// Seconds elapsed in the current frame, refreshed at the start of Update.
        /// </summary>
        float time;
        /// <summary>
        /// Seconds since this room started; it drives the scrolling background layers.
        /// </summary>
        float totalTime;
        /// <summary>
        /// One timer shared by the opening fade, the room-entry fade and the exit fade; each fade
        /// resets it to zero when it finishes.
        /// </summary>
        float fadeTime;
        /// <summary>
        /// Seconds since the player was flagged dead. At 1.5 it starts the exit, and on exit a
        /// value of 1 or more selects the respawn branch.
        /// </summary>
        float deadTime;
        /// <summary>
        /// True while the quick fade-in on room entry is running.
        /// </summary>
        bool enterFade;
        /// <summary>
        /// Once set, the screen fades to full cover and a room is loaded; it also blocks the debug
        /// room keys and stops the game clock.
        /// </summary>
        public bool nextLevel;
        /// <summary>
        /// Selects the slower exit fade used after a death.
        /// </summary>
        bool slowFadeOut;
        /// <summary>
        /// Enables the generic bat spawner at the end of Update.
        /// </summary>
        bool bats;
        /// <summary>
        /// Countdown to the next bat spawn; both bat spawners share it.
        /// </summary>
        float batTime;
        float batDelay;
        float batRad;
        float batSpeed;
        float batAngleSpeed;

        /// <summary>
        /// A frame countdown decremented by LateUpdate until it reaches zero.
        /// </summary>
        public int enemiesAlertTime;
        int myDeadTiny;
        int myCat;
        int myBee;
        int myGirl;
        int myRock;
        /// <summary>
        /// Index of the ship core object added in beeChaseX.
        /// </summary>
        int myShip;
        /// <summary>
        /// Stage counter for the kong_A camera and ape-king sequence, from 0 to 4.
        /// </summary>
        public float kongRoom;
        /// <summary>
        /// When true, reaching the bottom tile row of the map kills the player.
        /// </summary>
        public bool bottomless;
        /// <summary>
        /// Size of one map tile in screen pixels: 16 times scale.
        /// </summary>
        float tileSize;
        /// <summary>
        /// Room-specific countdown or fade value. Its meaning depends on the room: on cliff_A it
        /// ranges 0 to 255, and in the rock rooms it holds seconds since the last rock.
        /// </summary>
        public float handyTimer2;
        public float handyTimer;
        public bool handyTrigger1;
        public bool handyTrigger2;
        public bool handyTrigger3;
        /// <summary>
        /// Centers of the tiles with ID 40 in the first layer, gathered in bee-chase rooms. Index 0
        /// is where bees spawn.
        /// </summary>
        public Vector2[] wayPoints;
        /// <summary>
        /// Count of filled entries in wayPoints.
        /// </summary>
        public int maxWayPoints;
        public bool beeChase;
        /// <summary>
        /// Countdown to the next chasing bee spawn.
        /// </summary>
        float beeTime;
        /// <summary>
        /// Makes sure the beeBoss spider is added only once.
        /// </summary>
        bool bossSpawned;

        /// <summary>
        /// Called once from Internal_Initialize after Layer is set. It builds the room from the
        /// current level name and the stored player state, and must run before the first Update
        /// because Update indexes the player, camera and boulder objects it creates.
        /// </summary>
        void Initialize()
        {
            // scale must be read first, because every tile-based position below is a multiple of
            // tileSize.
            scale = Game1.instance.scale;
            tileSize = 16 * scale;

            // The order of this list sets what roomNumber means: cliff_A is 0, cliff_I is 8,
            // beeBoss is 20 and jungle_template is 22. Update loads rooms by indexing it.
            string[] rooms =
            {
                "cliff_A",
                "cliff_B",
                "cliff_C",
                "cliff_D",
                "cliff_E",
                "cliff_F",
                "cliff_G",
                "cliff_H",
                "cliff_I",
                "cliff_I2",
                "jung_A2",
                "jung_A",
                "kong_A",
                "beeChaseA",
                "beeChaseB",
                "beeChaseC",
                "beeChaseD",
                "beeChaseX",
                "beeChaseY",
                "cliffTemplate",
                "beeBoss",
                "boulderTest",
                "jungle_template"
            };
            // The array holds 25 slots but only 23 names, so the last two stay null. The exit code
            // steps back over null slots, so running past the end falls back to jungle_template.
            Game1.instance.roomList = new string[25];
            rooms.CopyTo(Game1.instance.roomList, 0);

            Game1.Songs.myBGM = null;
            // Restarts the song only when a different one is chosen, so an already playing track
            // is not cut off. With no track chosen, the music stops immediately.
            if (Game1.Songs.myBGM != null && Game1.Songs.myBGM != Game1.Songs.CurrentSong)
            {
                Game1.Songs.Play(Game1.Songs.myBGM, true);
            }
            if (Game1.Songs.myBGM == null)
            {
                Game1.Songs.Stop(0f);
            }
            // Room 20 is beeBoss. Leaving it waits for the music to fade out before the next room
            // loads.
            if (Game1.instance.roomNumber == 20)
            {
                Game1.instance.fadeMusicOnExit = true;
            }
            // Rooms 0 through 8 are cliff_A to cliff_I, all of which have a deadly bottom.
            if (Game1.instance.roomNumber <= 8)
            {
                bottomless = true;
            }

            string levelName = Game1.instance.currentLevelName;
            // The bee-chase rooms other than beeChaseY start with the camera still. Bees then
            // spawn on a timer at the first waypoint. beeChaseY instead gets a forced scroll
            // below.
            if (levelName == "beeChaseA" || levelName == "beeChaseB" || levelName == "beeChaseC" || levelName == "beeChaseD" || levelName == "beeChaseX")
            {
                Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 0f;
                bottomless = true;
                beeChase = true;
                beeTime = 1.5f;
                // Waypoints are collected column by column, left to right and top to bottom within
                // a column, so wayPoints[0] is the leftmost ID-40 tile. For example, at scale 3, a
                // tile at (2,5) gives the center (2*48+24, 5*48+24) = (120, 264).
                wayPoints = new Vector2[40];
                maxWayPoints = 0;
                cTileMap firstMap = Game1.instance.myLevel.Layers[0].TileMap;
                for (int x = 0; x < firstMap.Width; x++)
                {
                    for (int y = 0; y < firstMap.Height; y++)
                    {
                        if (firstMap.Map[x, y].TileID == 40)
                        {
                            wayPoints[maxWayPoints++] = new Vector2(x * tileSize + tileSize / 2f, y * tileSize + tileSize / 2f);
                        }
                    }
                }
            }

            // The camera takes the bottomless flag at creation, so it must be set before this add.
            oCamera camera = default(oCamera);
            camera.bottomless = bottomless;
            Core.GameObjects.AddGameObject<oCamera>(ref camera, Layer);

            if (levelName == "beeChaseY")
            {
                Game1.instance.cameraCollection.GameObjectsList[0].forcedScroll = true;
                Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 30 * scale;
            }
            // Bee-chase rooms hand the camera a remote X target at Width*48 with zero speed.
            // Update ramps the speed up once the player rides or hangs on a chain.
            if (beeChase)
            {
                Game1.instance.cameraCollection.GameObjectsList[0].remoteCamTargetX = true;
                Game1.instance.cameraCollection.GameObjectsList[0].camTarget.X = Layer.TileMap.Width * 48;
                Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 0f;
            }

            // Every room starts fully covered. The screen is uncovered either by the slow opening
            // fade, when xanBegin is set, or by the quick enterFade.
            Game1.instance.fullScreenAlpha = 1f;
            if (!Game1.instance.xanBegin)
            {
                enterFade = true;
            }

            // cliff_A is the first room. It places the player at a fixed spot instead of a stored
            // exit, and on a fresh start it zeroes all run totals carried between rooms.
            if (levelName == "cliff_A")
            {
                if (Game1.instance.xanBegin)
                {
                    Game1.instance.ScoreDisplay(false, false, false, true);
                    Game1.instance.roomNumber = 0;
                    Game1.instance.myGameTime = 0f;
                    Game1.instance.currentScore = 0;
                    Game1.instance.endDone = false;
                    Game1.instance.endTime = 0f;
                    Game1.instance.deaths = 0;
                    Game1.instance.diamonds = 0;
                    Game1.instance.totalDiamonds = 0;
                    Game1.instance.storeVspeed = 0f;
                    Game1.instance.storeHspeed = 0f;
                    Game1.instance.exitHeight = 0f;
                    Game1.instance.storeHp = 0;
                    Game1.instance.storeCat = false;
                    Game1.instance.storeBee = false;
                }
                handyTimer = 1f;

                // Fixed start position for the player: column 21 plus 8 scaled pixels, one scaled
                // pixel above row 9.
                oTinyB player = default(oTinyB);
                player.Location = new Vector2(21f * tileSize + 8 * scale, 9f * tileSize - scale);
                Core.GameObjects.AddGameObject<oTinyB>(ref player, Layer);

                oSwingVine vine = default(oSwingVine);
                vine.Location = new Vector2(8f * tileSize, 8f * tileSize);
                vine.startAngle = 0f;
                vine.radius = 3f * tileSize;
                vine.chainLength = 16;
                vine.maxSpeed = 200f;
                vine.gravity = 200f;
                // The vine learns its own collection index after it is added, because the index
                // only exists once AddGameObject returns it.
                int vineIndex = Core.GameObjects.AddGameObject<oSwingVine>(ref vine, Layer);
                Game1.instance.swingVineCollection.GameObjectsList[vineIndex].myID = vineIndex;
            }
            else
            {
                // Every other room rebuilds the player from values stored when the previous room
                // was left: position, speed, hp and companions.
                Game1.instance.ScoreDisplay(true, true, true, false);

                oTinyB player = default(oTinyB);
                // roomExit records which way the last room was left, choosing exitLoc or enterLoc.
                // exitHeight then lifts the player so they reappear at the height they left at.
                player.Location = Game1.instance.roomExit ? Game1.instance.exitLoc : Game1.instance.enterLoc;
                player.vspeed = Game1.instance.storeVspeed;
                player.hspeed = Game1.instance.storeHspeed;
                player.Location.Y -= Game1.instance.exitHeight;
                player.hp = Game1.instance.storeHp;
                Game1.instance.cameraCollection.GameObjectsList[0].camFocus = true;

                // On a respawn, the first companion present lifts the player and clears
                // playerRespawn. A bee added after a cat is placed relative to the already lifted
                // spot and does not lift it again. Each companion is placed 12 scaled pixels below
                // the player.
                if (Game1.instance.storeCat)
                {
                    if (Game1.instance.playerRespawn)
                    {
                        player.Location.Y -= 43f;
                        Game1.instance.playerRespawn = false;
                    }
                    oCat cat = default(oCat);
                    cat.Location = new Vector2(player.Location.X, player.Location.Y + 12 * scale);
                    myCat = Core.GameObjects.AddGameObject<oCat>(ref cat, Layer);
                }
                if (Game1.instance.storeBee)
                {
                    if (Game1.instance.playerRespawn)
                    {
                        player.Location.Y -= 43f;
                        Game1.instance.playerRespawn = false;
                    }
                    oBee bee = default(oBee);
                    bee.Location = new Vector2(player.Location.X, player.Location.Y + 12 * scale);
                    bee.loyal = true;
                    myBee = Core.GameObjects.AddGameObject<oBee>(ref bee, Layer);
                }
                // Clears the respawn flag even when there is no companion, so it never carries
                // into a later room.
                if (Game1.instance.playerRespawn)
                {
                    Game1.instance.playerRespawn = false;
                }
                // The player is added after the companions so that any respawn lift has already
                // been applied to its location.
                Core.GameObjects.AddGameObject<oTinyB>(ref player, Layer);
                if (Game1.instance.fromBottom)
                {
                    Game1.instance.up = true;
                }
            }

            // Centers the camera on the player at once, so the first frame does not pan in. The
            // 640 matches half of the 1280 width used below for the camera's right edge.
            Game1.instance.mainCamera.CameraPosition.X = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X - 640f;
            Game1.instance.mainCamera.CameraPosition.Y = Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y - 400f + Game1.instance.exitHeight;
            float entryX = Game1.instance.roomExit ? Game1.instance.exitLoc.X : Game1.instance.enterLoc.X;
            // The player faces by which side of the map they came in from: HorzFlip is set when
            // the entry X is at or past half of Width*16*3.
            Game1.instance.tinyBCollection.GameObjectsList[0].sprite.HorzFlip = !(entryX < Layer.TileMap.Width * 16 * 3 / 2);

            if (levelName == "cliff_G" || levelName == "cliff_I" || levelName == "cliff_I2")
            {
                Game1.instance.cameraCollection.GameObjectsList[0].yPlayerBottomEdge = 8f;
            }

            // -1 means no chase boulder exists yet. The cliff_I and boulderTest spawns in Update
            // test for it, so it must be reset here before any of them run.
            myRock = -1;

            // kong_A places the ape king above the bottom of the map. Its moves are then driven by
            // the kongRoom stages in Update.
            if (levelName == "kong_A")
            {
                oApeKing apeKing = default(oApeKing);
                apeKing.Location = new Vector2(32f * tileSize, (Layer.TileMap.Height - 13) * tileSize - scale);
                apeKing.moveTarg = apeKing.Location;
                apeKing.moveTargPow = new Vector2(300 * scale, 150 * scale);
                myBee = Core.GameObjects.AddGameObject<oApeKing>(ref apeKing, Layer);
            }
            if (levelName == "beeChaseX")
            {
                oShipCore shipCore = default(oShipCore);
                shipCore.Location = new Vector2(74f * tileSize, 6f * tileSize);
                myShip = Core.GameObjects.AddGameObject<oShipCore>(ref shipCore, Layer);
            }
            if (levelName == "beeChaseY")
            {
                // One local describes all four platforms. Each later platform keeps every field
                // set for the one before it, unless that field is changed.
                oPlatform platform = default(oPlatform);
                platform.sheet = Game1.instance.objects32x32;
                platform.spriteSeq = 13;
                platform.CollisionBox = new BoundingBox2D(-14 * scale, 0, 14 * scale, 4 * scale);
                platform.Location = new Vector2(133f * tileSize, 77f * tileSize);
                platform.standard = true;
                platform.hMaxSpeed = 40 * scale;
                platform.accel = -240 * scale;
                platform.radius = 32 * scale;
                platform.canGrab = true;
                Core.GameObjects.AddGameObject<oPlatform>(ref platform, Layer);

                // Same as the first platform but with positive acceleration.
                platform.Location = new Vector2(141f * tileSize, 76f * tileSize);
                platform.accel = 240 * scale;
                Core.GameObjects.AddGameObject<oPlatform>(ref platform, Layer);

                // Switches to circling platforms: the circle center is the spawn point, the radius
                // is 2.5 tiles, and the start angle is 180.
                platform.Location = new Vector2(147f * tileSize, 73f * tileSize);
                platform.standard = false;
                platform.circleStandard = true;
                platform.cx = platform.Location.X;
                platform.cy = platform.Location.Y;
                platform.horz = true;
                platform.vert = true;
                platform.circleAngleSpeed = -30 * scale;
                platform.circleAngle = 180f;
                platform.radius = 2.5f * tileSize;
                Core.GameObjects.AddGameObject<oPlatform>(ref platform, Layer);

                // The fourth platform uses the same circle but starts at 360 degrees, half a turn
                // from the third one.
                platform.circleAngle = 360f;
                Core.GameObjects.AddGameObject<oPlatform>(ref platform, Layer);
            }
            // cliff_I2 starts with a lotus-requiring boulder already present. Update relies on
            // myRock being set here, because it indexes the boulder every frame.
            if (levelName == "cliff_I2")
            {
                oChaseBoulder boulder = default(oChaseBoulder);
                boulder.facing = 1;
                boulder.needsLotus = true;
                boulder.Location = new Vector2(32f * tileSize, (Layer.TileMap.Height - 6.2f) * tileSize);
                myRock = Core.GameObjects.AddGameObject<oChaseBoulder>(ref boulder, Layer);
                Game1.instance.chaseBoulderCollection.GameObjectsList[myRock].myNum = myRock;
            }
        }

        /// <summary>
        /// Runs once per frame. The order matters: the timer and death checks come first, then the
        /// fades. An exit that completes loads a new room and returns, so nothing after it runs for
        /// this room. After that come the debug keys, room events, the bee-chase camera and the bat
        /// spawning.
        /// </summary>
        void Update()
        {
            time = Core.TimeElapsed;
            totalTime += time;

            // The run clock only advances while the player is alive, controls are free, health is
            // shown, no exit has started, and the room is not pal_Z2.
            if (!nextLevel && Game1.instance.tinyBCollection.GameObjectsList[0].hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[0].freezeControls && Game1.instance.showHealth && Game1.instance.currentLevelName != "pal_Z2")
            {
                Game1.instance.myGameTime += time;
            }

            Vector2 playerLocation = Game1.instance.tinyBCollection.GameObjectsList[0].Location;

            // The kill line is the top of the last tile row. For example, at scale 3 with a map 20
            // tiles high, the player dies at Y >= 960 - 48 = 912.
            if (bottomless && playerLocation.Y >= Layer.TileMap.Height * tileSize - tileSize && Game1.instance.tinyBCollection.GameObjectsList[0].hp > 0)
            {
                Game1.instance.tinyBCollection.GameObjectsList[0].hp = 0;
                Game1.instance.tinyBCollection.GameObjectsList[0].GetHit(Vector2.Zero, playerLocation);
            }

            // After death, waits 1.5 s and then starts the slow fade. deadTime stays at 1.5 or
            // more, which later selects the respawn branch.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                deadTime += time;
                if (deadTime >= 1.5f)
                {
                    nextLevel = true;
                    slowFadeOut = true;
                }
            }

            // Horizontal camera speed in pixels per second, taken from this frame's movement
            // divided by the frame time.
            Game1.instance.camSpeed.X = (Game1.instance.mainCamera.CameraPosition.X - Game1.instance.camOldLocation.X) / time;
            Game1.instance.camOldLocation = Game1.instance.mainCamera.CameraPosition;

            // In the first room, a background layer four from the top drifts at 60 pixels per
            // second.
            if (Game1.instance.roomNumber == 0)
            {
                cLayer backLayer = Game1.instance.myLevel.Layers[Game1.instance.myLevel.Layers.NumberOfItems - 4];
                backLayer.LayerScrollRate.X = 0.25f;
                backLayer.LayerPosition.X = 60f * totalTime;
            }

            if (Game1.instance.xanBegin)
            {
                fadeTime += time;
                // The opening fade uncovers the screen along a sine ease over 2 s: alpha = 1 -
                // sin(clamp(t*0.5)*π/2). At t=1, alpha is about 0.29, and it reaches 0 at t=2.
                Game1.instance.fullScreenAlpha = 1f - (float)Math.Sin(MathHelper.Clamp(fadeTime * 0.5f, 0f, 1f) * MathHelper.PiOver2);
                if (Game1.instance.fullScreenAlpha <= 0f)
                {
                    enterFade = false;
                    fadeTime = 0f;
                    Game1.instance.xanBegin = false;
                }
            }

            // On cliff_A, handyTimer moves at 1000 units per second toward 0 left of column 17 and
            // toward 255 from there onward. A full swing therefore takes about 0.255 s.
            if (Game1.instance.currentLevelName == "cliff_A")
            {
                if (playerLocation.X < 17f * tileSize)
                {
                    if (handyTimer > 0f)
                    {
                        handyTimer -= time * 1000f;
                    }
                }
                else if (handyTimer < 255f)
                {
                    handyTimer += time * 1000f;
                }
                handyTimer = MathHelper.Clamp(handyTimer, 0f, 255f);
            }

            if (enterFade)
            {
                fadeTime += time;
                // The room-entry fade uses the same ease but six times faster, finishing in about
                // 0.33 s.
                Game1.instance.fullScreenAlpha = 1f - (float)Math.Sin(MathHelper.Clamp(fadeTime * 3f, 0f, 1f) * MathHelper.PiOver2);
                if (Game1.instance.fullScreenAlpha <= 0f)
                {
                    enterFade = false;
                    fadeTime = 0f;
                }
            }

            // The exit fade covers the screen over 1/7 s (about 0.14 s) normally, or 1/1.5 s
            // (about 0.67 s) after death. The room only changes once alpha reaches 1, and, if
            // music fading was asked for, once the song volume has reached 0.
            if (nextLevel)
            {
                if (Game1.instance.fadeMusicOnExit)
                {
                    // Asks for a 2 s music fade every frame while leaving. The load below waits
                    // until the volume has dropped to zero.
                    Game1.Songs.Stop(2f);
                }
                fadeTime += time;
                Game1.instance.fullScreenAlpha = (float)Math.Sin(MathHelper.Clamp(fadeTime * (slowFadeOut ? 1.5f : 7f), 0f, 1f) * MathHelper.PiOver2);
                if (Game1.instance.fullScreenAlpha >= 1f)
                {
                    if (!Game1.instance.fadeMusicOnExit || XNAToMonoGameSupport.MasterVolume.SongVolume <= 0f)
                    {
                        Game1.instance.fadeMusicOnExit = false;
                        fadeTime = 0f;
                        // pal_Z2 ends the run: it clears the end screen flags and loads the level
                        // named Dest instead of a room from the list.
                        if (Game1.instance.currentLevelName == "pal_Z2")
                        {
                            Game1.instance.ScoreDisplay(false, false, false, false);
                            Game1.instance.skipToTitle = true;
                            Game1.instance.treeOfWoe = false;
                            Game1.instance.drawEnd = false;
                            Game1.instance.LoadLevel("Dest");
                            return;
                        }
                        // A deadTime below 1 means a normal exit, so roomNumber moves forward or
                        // back according to roomExit and per-room progress is cleared. Otherwise
                        // the same room reloads with full hp, a small lift, zero speed, one more
                        // death and the boss points taken back off the score.
                        if (deadTime < 1f)
                        {
                            if (Game1.instance.roomExit)
                            {
                                Game1.instance.roomNumber++;
                            }
                            else
                            {
                                Game1.instance.roomNumber--;
                            }
                            Game1.instance.woeCheckPointLocation = Vector2.Zero;
                            Game1.instance.gotDiamond = false;
                            Game1.instance.playerRespawn = false;
                            Game1.instance.bossPoints = 0;
                        }
                        else
                        {
                            Game1.instance.storeHp = Game1.instance.tinyBCollection.GameObjectsList[0].hpMax;
                            Game1.instance.exitHeight = scale;
                            Game1.instance.storeVspeed = 0f;
                            Game1.instance.storeHspeed = 0f;
                            Game1.instance.playerRespawn = true;
                            Game1.instance.deaths++;
                            Game1.instance.currentScore -= Game1.instance.bossPoints;
                            Game1.instance.bossPoints = 0;
                        }
                        // Keeps roomNumber inside the list. It then steps down past null slots, so
                        // index 23 or 24 falls back to 22. Room 0 is never skipped.
                        if (Game1.instance.roomNumber >= Game1.instance.roomList.Length)
                        {
                            Game1.instance.roomNumber = Game1.instance.roomList.Length - 1;
                        }
                        while (Game1.instance.roomNumber > 0 && Game1.instance.roomList[Game1.instance.roomNumber] == null)
                        {
                            Game1.instance.roomNumber--;
                        }
                        Game1.instance.LoadLevel(Game1.instance.roomList[Game1.instance.roomNumber]);
                        return;
                    }
                }
            }

            // Debug room skip: W moves forward and Q moves back. Q does nothing in room 0, so
            // roomNumber cannot drop below 0 this way. Both keys store the player's vertical speed
            // and hp for the next room.
            KeyboardState keyboard = Keyboard.GetState(PlayerIndex.One);
            if (keyboard.IsKeyDown(Keys.W) && !nextLevel)
            {
                if (Game1.instance.xanBegin)
                {
                    Game1.instance.xanBegin = false;
                }
                Game1.instance.roomExit = true;
                Game1.instance.storeVspeed = Game1.instance.tinyBCollection.GameObjectsList[0].vspeed;
                Game1.instance.storeHp = Game1.instance.tinyBCollection.GameObjectsList[0].hp;
                nextLevel = true;
            }
            if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.Q) && !nextLevel && Game1.instance.roomNumber != 0)
            {
                Game1.instance.roomExit = false;
                Game1.instance.storeVspeed = Game1.instance.tinyBCollection.GameObjectsList[0].vspeed;
                Game1.instance.storeHp = Game1.instance.tinyBCollection.GameObjectsList[0].hp;
                nextLevel = true;
            }

            // cliff_G: once the player reaches column 48, a single grabbable falling platform
            // appears one tile above the top of the view. Between Width-50 and Width-4 tiles, a
            // bouncing rock rolls left from the right map edge every 1.5 s.
            if (Game1.instance.currentLevelName == "cliff_G")
            {
                if (playerLocation.X >= 48f * tileSize && !handyTrigger1)
                {
                    handyTrigger1 = true;
                    oPlatform fallingPlatform = default(oPlatform);
                    fallingPlatform.fallRock = true;
                    fallingPlatform.canGrab = true;
                    fallingPlatform.Location = new Vector2(50f * tileSize, Game1.instance.mainCamera.CameraPosition.Y - tileSize);
                    fallingPlatform.gravity = 125 * scale;
                    Core.GameObjects.AddGameObject<oPlatform>(ref fallingPlatform, Layer);
                }
                // handyTimer keeps counting outside the spawn window, so the first rock can appear
                // as soon as the player enters it.
                handyTimer += time;
                if (playerLocation.X >= (Layer.TileMap.Width - 50) * tileSize && playerLocation.X <= (Layer.TileMap.Width - 4) * tileSize && handyTimer >= 1.5f)
                {
                    oDropRock rock = default(oDropRock);
                    rock.bounce = true;
                    rock.gravity = 450 * scale;
                    rock.moveSpeed = 90 * scale;
                    rock.facing = -1;
                    rock.Location = new Vector2(Layer.TileMap.Width * tileSize, 11f * tileSize);
                    Core.GameObjects.AddGameObject<oDropRock>(ref rock, Layer);
                    handyTimer = 0f;
                }
            }

            // cliff_H: once the player is at or below row 10, a bouncing rock rolls left from
            // column 52 every 1.5 s.
            if (Game1.instance.currentLevelName == "cliff_H")
            {
                handyTimer += time;
                if (playerLocation.Y >= 10f * tileSize && handyTimer >= 1.5f)
                {
                    oDropRock rock = default(oDropRock);
                    rock.bounce = true;
                    rock.gravity = 500 * scale;
                    rock.moveSpeed = 90 * scale;
                    rock.facing = -1;
                    rock.Location = new Vector2(52f * tileSize, 14f * tileSize);
                    Core.GameObjects.AddGameObject<oDropRock>(ref rock, Layer);
                    handyTimer = 0f;
                }
            }

            // cliff_I: while the player is within the first 30 columns, rocks launch upward and
            // rightward from the left edge every second.
            if (Game1.instance.currentLevelName == "cliff_I")
            {
                handyTimer += time;
                if (playerLocation.X <= 30f * tileSize && handyTimer >= 1f)
                {
                    oDropRock rock = default(oDropRock);
                    rock.bounce = true;
                    rock.vspeed = -90 * scale;
                    rock.gravity = 400 * scale;
                    rock.moveSpeed = 109 * scale;
                    rock.facing = 1;
                    rock.dieRight = true;
                    rock.Location = new Vector2(0f * tileSize, 5.5f * tileSize);
                    Core.GameObjects.AddGameObject<oDropRock>(ref rock, Layer);
                    handyTimer = 0f;
                }
                // The chase boulder appears once the player passes column 62. The myRock check
                // makes this a one-time spawn.
                if (playerLocation.X > 62f * tileSize && myRock == -1)
                {
                    oChaseBoulder boulder = default(oChaseBoulder);
                    boulder.facing = 1;
                    boulder.Location = new Vector2(40f * tileSize, 18f * tileSize);
                    myRock = Core.GameObjects.AddGameObject<oChaseBoulder>(ref boulder, Layer);
                    Game1.instance.chaseBoulderCollection.GameObjectsList[myRock].myNum = myRock;
                }
                // The trigger flags record boulder progress. handyTrigger2 is set when the boulder
                // passes column 280 above row 72, and cleared again once the player passes column
                // 285.
                if (myRock != -1 && Game1.instance.chaseBoulderCollection.GameObjectsList[myRock].Location.X > 280f * tileSize && Game1.instance.chaseBoulderCollection.GameObjectsList[myRock].Location.Y < 72f * tileSize)
                {
                    handyTrigger2 = true;
                }
                if (playerLocation.X > 285f * tileSize)
                {
                    handyTrigger1 = true;
                    handyTrigger2 = false;
                    if (!Game1.instance.chaseBoulderCollection.GameObjectsList[myRock].hasLotus)
                    {
                        Game1.instance.chaseBoulderCollection.GameObjectsList[myRock].needsLotus = true;
                    }
                }
                // Bats fly in from beyond the right edge of the view, two tiles above the player,
                // every 2 s. The bat values are set here on every frame because the generic block
                // at the end of Update overwrites them with its own speed.
                if (playerLocation.X > 490f * tileSize && playerLocation.X <= 582f * tileSize)
                {
                    batDelay = 2f;
                    batRad = 72f;
                    batSpeed = 75 * scale;
                    batAngleSpeed = 90 * scale;
                    batTime -= time;
                    if (batTime <= 0f)
                    {
                        oBat bat = default(oBat);
                        bat.facing = -1;
                        bat.Location = new Vector2(Game1.instance.mainCamera.CameraPosition.X + 1280f + 32 * scale, Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y - 2f * tileSize);
                        bat.radius = batRad;
                        bat.circleAngleSpeed = batAngleSpeed;
                        bat.moveSpeed = batSpeed;
                        Core.GameObjects.AddGameObject<oBat>(ref bat, Layer);
                        batTime = batDelay;
                    }
                }
            }

            // cliff_I2 keeps its trigger set and pins the boulder's lotus angle to 60 every frame.
            if (Game1.instance.currentLevelName == "cliff_I2")
            {
                handyTrigger2 = true;
                Game1.instance.chaseBoulderCollection.GameObjectsList[myRock].lotusAngle = 60f;
            }

            // The spider boss is added in the first Update, 13.5 tiles across and 80 scaled pixels
            // down.
            if (Game1.instance.currentLevelName == "beeBoss" && !bossSpawned)
            {
                bossSpawned = true;
                oSpiderBee spiderBee = default(oSpiderBee);
                spiderBee.Location = new Vector2(13.5f * scale * 16f, 80 * scale);
                Core.GameObjects.AddGameObject<oSpiderBee>(ref spiderBee, Layer);
            }

            // Test room: a lotus-requiring boulder is added once the player passes 496 scaled
            // pixels, and only if none exists yet.
            if (Game1.instance.currentLevelName == "boulderTest" && playerLocation.X > 496 * scale && myRock == -1)
            {
                oChaseBoulder boulder = default(oChaseBoulder);
                boulder.facing = 1;
                boulder.needsLotus = true;
                boulder.Location = new Vector2(12 * scale * 16, 32 * scale);
                myRock = Core.GameObjects.AddGameObject<oChaseBoulder>(ref boulder, Layer);
                Game1.instance.chaseBoulderCollection.GameObjectsList[myRock].myNum = myRock;
            }

            // kong_A advances through stages as the player climbs. Each stage either locks the
            // camera to a new rectangle and increments kongRoom, or releases the lock and sends
            // the ape king on a big jump. The release steps require useCamBounds and then clear
            // it, so each one fires at most once while the lock stays off. Rows are counted up
            // from the bottom of the map.
            if (Game1.instance.currentLevelName == "kong_A")
            {
                float camBoundsSpeed = 100 * scale;
                int mapHeight = Layer.TileMap.Height;
                // Stage 0 to 1: entering past column 23 locks the camera to columns 20 to 50 and
                // sends the ape to column 41.
                if (playerLocation.X > 23f * tileSize && kongRoom == 0f)
                {
                    Game1.instance.cameraCollection.GameObjectsList[0].NewCamBounds(20f * tileSize, 50f * tileSize, (mapHeight - 31) * tileSize, (mapHeight - 11) * tileSize, camBoundsSpeed);
                    kongRoom++;
                    Game1.instance.apeKingCollection.GameObjectsList[0].moveTarg = new Vector2(41f * tileSize, (mapHeight - 27) * tileSize);
                    Game1.instance.apeKingCollection.GameObjectsList[0].moveTargPow = new Vector2(100 * scale, 200 * scale);
                    Game1.instance.apeKingCollection.GameObjectsList[0].bigJump = true;
                }
                if (kongRoom == 1f && playerLocation.X >= 41f * tileSize && playerLocation.Y <= (mapHeight - 25) * tileSize && Game1.instance.cameraCollection.GameObjectsList[0].useCamBounds)
                {
                    Game1.instance.cameraCollection.GameObjectsList[0].useCamBounds = false;
                    Game1.instance.apeKingCollection.GameObjectsList[0].moveTarg = new Vector2(54f * tileSize, (mapHeight - 50) * tileSize);
                    Game1.instance.apeKingCollection.GameObjectsList[0].moveTargPow = new Vector2(100 * scale, 200 * scale);
                    Game1.instance.apeKingCollection.GameObjectsList[0].bigJump = true;
                }
                // Stage 1 to 2: climbing up at column 49 or beyond locks the next area, from
                // column 43 to 79.
                if (kongRoom == 1f && playerLocation.X >= 49f * tileSize && playerLocation.Y <= (mapHeight - 20) * tileSize)
                {
                    Game1.instance.cameraCollection.GameObjectsList[0].NewCamBounds(43f * tileSize, 79f * tileSize, (mapHeight - 52) * tileSize, (mapHeight - 25) * tileSize, camBoundsSpeed);
                    kongRoom++;
                }
                if (kongRoom == 2f && playerLocation.X <= 66f * tileSize && playerLocation.Y <= (mapHeight - 45) * tileSize && Game1.instance.cameraCollection.GameObjectsList[0].useCamBounds)
                {
                    Game1.instance.cameraCollection.GameObjectsList[0].useCamBounds = false;
                    Game1.instance.apeKingCollection.GameObjectsList[0].moveTarg = new Vector2(38f * tileSize, (mapHeight - 69) * tileSize);
                    Game1.instance.apeKingCollection.GameObjectsList[0].moveTargPow = new Vector2(100 * scale, 200 * scale);
                    Game1.instance.apeKingCollection.GameObjectsList[0].bigJump = true;
                }
                // Stage 2 to 3: moving left and up locks the wide area from column 17.5 to 86.
                if (kongRoom == 2f && playerLocation.X <= 48f * tileSize && playerLocation.Y <= (mapHeight - 52) * tileSize)
                {
                    Game1.instance.cameraCollection.GameObjectsList[0].NewCamBounds(17.5f * tileSize, 86f * tileSize, (mapHeight - 78) * tileSize, (mapHeight - 47) * tileSize, camBoundsSpeed);
                    kongRoom++;
                }
                if (kongRoom == 3f && playerLocation.X <= 41f * tileSize && playerLocation.Y <= (mapHeight - 64) * tileSize && Game1.instance.cameraCollection.GameObjectsList[0].useCamBounds)
                {
                    Game1.instance.apeKingCollection.GameObjectsList[0].moveTarg = new Vector2(79f * tileSize, (mapHeight - 78) * tileSize);
                    Game1.instance.apeKingCollection.GameObjectsList[0].moveTargPow = new Vector2(100 * scale, 200 * scale);
                    Game1.instance.apeKingCollection.GameObjectsList[0].bigJump = true;
                    Game1.instance.cameraCollection.GameObjectsList[0].useCamBounds = false;
                }
                // Stage 3 to 4: the last lock is exactly one 1280-pixel view wide, starting at
                // column 53.
                if (kongRoom == 3f && playerLocation.X >= 64f * tileSize && playerLocation.Y <= (mapHeight - 73) * tileSize)
                {
                    Game1.instance.apeKingCollection.GameObjectsList[0].moveTarg = new Vector2(79f * tileSize, (mapHeight - 89) * tileSize);
                    Game1.instance.apeKingCollection.GameObjectsList[0].moveTargPow = new Vector2(100 * scale, 200 * scale);
                    Game1.instance.apeKingCollection.GameObjectsList[0].bigJump = true;
                    Game1.instance.cameraCollection.GameObjectsList[0].NewCamBounds(53f * tileSize, 53f * tileSize + 1280f, (mapHeight - 84) * tileSize, (mapHeight - 71) * tileSize, camBoundsSpeed);
                    kongRoom++;
                }
            }

            // The camera target is re-applied every frame. Riding or hanging on a chain raises the
            // scroll speed by 15*scale per second up to 65*scale, so it takes about 4.3 s from a
            // standstill.
            if (beeChase)
            {
                Game1.instance.cameraCollection.GameObjectsList[0].remoteCamTargetX = true;
                Game1.instance.cameraCollection.GameObjectsList[0].camTarget.X = Layer.TileMap.Width * 48;
                if (Game1.instance.tinyBCollection.GameObjectsList[0].ride || Game1.instance.tinyBCollection.GameObjectsList[0].myHChain != -1)
                {
                    Game1.instance.cameraCollection.GameObjectsList[0].camSpeed += 15 * scale * time;
                    if (Game1.instance.cameraCollection.GameObjectsList[0].camSpeed > 65 * scale)
                    {
                        Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 65 * scale;
                    }
                }
                // Falling more than a tile behind the left edge of the view sets hp to 1 and
                // applies a hit.
                if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Game1.instance.mainCamera.CameraPosition.X - tileSize && Game1.instance.tinyBCollection.GameObjectsList[0].hp > 0)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[0].hp = 1;
                    Game1.instance.tinyBCollection.GameObjectsList[0].GetHit(Vector2.Zero, Location);
                }
                // A new bee appears one tile left of the first waypoint every 1.25 s. The first
                // one comes 1.5 s into the room, because Initialize sets beeTime to 1.5.
                float beeDelay = 1.25f;
                beeTime -= time;
                if (beeTime <= 0f)
                {
                    oBee bee = default(oBee);
                    bee.Location = new Vector2(wayPoints[0].X - tileSize, wayPoints[0].Y);
                    bee.spawnBee = true;
                    Core.GameObjects.AddGameObject<oBee>(ref bee, Layer);
                    beeTime = beeDelay;
                }
            }

            // beeChaseX: once the view reaches column 54, the camera is driven to column 67 at
            // full speed and held there until the ship core dies.
            if (Game1.instance.currentLevelName == "beeChaseX")
            {
                if (Game1.instance.mainCamera.CameraPosition.X >= 54f * tileSize && !handyTrigger1)
                {
                    handyTrigger1 = true;
                }
                if (handyTrigger1 && !handyTrigger2)
                {
                    Game1.instance.cameraCollection.GameObjectsList[0].remoteCamTargetX = true;
                    Game1.instance.cameraCollection.GameObjectsList[0].camTarget.X = 67f * tileSize;
                    Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 65 * scale;
                }
                if (Game1.instance.shipCoreCollection.GameObjectsList[0].dead && !handyTrigger2)
                {
                    handyTrigger2 = true;
                }
                // Four background layers, counted from the top of the layer list, are scrolled by
                // camSpeed times the room time. For example, a camSpeed of 195 after 2 s places
                // them at -390.
                int layerCount = Game1.instance.myLevel.Layers.NumberOfItems;
                float scrollX = -Game1.instance.cameraCollection.GameObjectsList[0].camSpeed * totalTime;
                Game1.instance.myLevel.Layers[layerCount - 1].LayerPosition.X = scrollX;
                Game1.instance.myLevel.Layers[layerCount - 2].LayerPosition.X = scrollX;
                Game1.instance.myLevel.Layers[layerCount - 3].LayerPosition.X = scrollX;
                Game1.instance.myLevel.Layers[layerCount - 6].LayerPosition.X = scrollX;
            }

            // Generic bat settings, applied every frame before the optional spawner uses them.
            batDelay = 2f;
            batRad = 72f;
            batSpeed = 100 * scale;
            batAngleSpeed = 90 * scale;
            if (bats)
            {
                batTime -= time;
                if (batTime <= 0f)
                {
                    oBat bat = default(oBat);
                    // Bats enter from the side the player faces, 32 scaled pixels off screen, at
                    // the player's height.
                    bat.facing = Game1.instance.tinyBCollection.GameObjectsList[0].sprite.HorzFlip ? 1 : -1;
                    bat.Location = new Vector2(
                        bat.facing == 1
                            ? Game1.instance.mainCamera.CameraPosition.X - 32 * scale
                            : Game1.instance.mainCamera.CameraPosition.X + 1280f + 32 * scale,
                        Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y);
                    bat.radius = batRad;
                    bat.circleAngleSpeed = batAngleSpeed;
                    bat.moveSpeed = batSpeed;
                    Core.GameObjects.AddGameObject<oBat>(ref bat, Layer);
                    batTime = batDelay;
                }
            }
        }

        /// <summary>
        /// Runs after all objects have updated. It counts enemiesAlertTime down by one frame at a
        /// time until it reaches zero.
        /// </summary>
        void LateUpdate()
        {
            if (enemiesAlertTime > 0)
            {
                enemiesAlertTime--;
            }
        }

        #region IGameObject

        /// <summary>
        /// Engine bookkeeping for this object: its owning collection, its layer, its previous slot,
        /// and its position at the start of the frame.
        /// </summary>
        cGameObjectCollection<oXanaduRules> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        Vector2 OldLocation;

        /// <summary>
        /// Per-step movement: the frame's motion divided by NumberOfCollisionSteps.
        /// </summary>
        public Vector2 CollisionStepMovement;
        
        public bool Destroy;
        /// <summary>
        /// When set, the next collision update treats the move as a jump, with no swept movement.
        /// </summary>
        public bool Teleport;
        /// <summary>
        /// Location of the center of the game object.
        /// </summary>
        public Vector2 Location;
        /// <summary>
        /// Used for collisions with other objects.
        /// </summary>
        public BoundingBox2D BoundingBox;
        /// <summary>
        /// Used for collisions with the tile map only.
        /// </summary>
        public BoundingBox2D CollisionBox;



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

        /// <summary>
        /// Gets the current GameObject's Location (center).
        /// </summary>
        public void Internal_GetLocation(out Vector2 Location)
        {
            Location = this.Location;
        }

        /// <summary>
        /// Gets the current GameObject's BoundingBox.
        /// </summary>
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox)
        {
            BoundingBox = this.BoundingBox;
        }

        /// <summary>
        /// Gets the current GameObject's CollisionBox.
        /// </summary>
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox)
        {
            CollisionBox = this.CollisionBox;
        }

        /// <returns>Returns the parent cGameObjectCollection.</returns>
        public cGameObjectCollectionBase Internal_GetParentCollection()
        {
            return ParentCollection;
        }

        /// <summary>
        /// Layer must be stored before Initialize runs, because room setup adds objects to it.
        /// Teleport is set so the first collision frame does not sweep from the origin, and
        /// OldLocation is captured only after Initialize has placed the object.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oXanaduRules> ParentCollection, cLayer Layer)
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
        /// Called every collision step to set Locations back.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            // Rewinds to the frame's starting position so that the collision steps can replay the
            // movement in slices.
            Location = OldLocation;
        }

        /// <summary>
        /// Called every collision step so that collision can do collision detection.
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            // Advances by one slice. Called NumberOfCollisionSteps times per frame, it adds up to
            // the full frame movement.
            Location += CollisionStepMovement;
        }

        /// <summary>
        /// Called every collision step after all movement to check for collisions.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // The world-space collision box: CollisionBox offset by Location.
            BoundingBox2D NewCollisionBox = new BoundingBox2D(ref CollisionBox, ref Location);
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null)
            {
                // Tile resolution only runs when the object moved this frame.
                if (Location != OldLocation)
                {
                    cTileMap Map = Layer.TileMap;
                    cTileSet TileSet = Map.TileSet;
                    int TileWidth = TileSet.TileWidth;
                    int TileHeight = TileSet.TileHeight;
                    bool FinishedCollisionStep = false;
                    // Repeats until a pass finds no blocking tile. Each push moves Location and
                    // rebuilds the box at the end of the loop, so more than one tile can be
                    // resolved in turn.
                    while (FinishedCollisionStep == false)
                    {
                        // Converts the box to tile indices. The result is clamped to the map, so
                        // boxes partly off the map only test tiles that exist.
                        int SmallestX = (int)NewCollisionBox.X1 / TileWidth;
                        int SmallestY = (int)NewCollisionBox.Y1 / TileHeight;
                        int LargestX = (int)NewCollisionBox.X2 / TileWidth;
                        int LargestY = (int)NewCollisionBox.Y2 / TileHeight;
                        if (SmallestX < 0) { SmallestX = 0; }
                        if (SmallestY < 0) { SmallestY = 0; }
                        if (LargestX >= Map.Width) { LargestX = Map.Width - 1; }
                        if (LargestY >= Map.Height) { LargestY = Map.Height - 1; }
                        // Room for one column plus one row of tiles. For a box spanning columns 0
                        // to 2 and rows 1 to 3, that is 6 slots, while the most ever used is 3 + 2
                        // = 5.
                        int NumberOfTilesToCheck = ((LargestY - SmallestY) + 1) + ((LargestX - SmallestX) + 1);
                        // The shared buffer only ever grows, so it is reused across objects.
                        if (Core.TilesToCheck.Length < NumberOfTilesToCheck) { Core.TilesToCheck = new Point[NumberOfTilesToCheck]; }
                        int TilesToCheckIndex = 0;
                        // Only the leading edges are tested: the right or left column in the
                        // direction of X motion, and below that the bottom or top row.
                        if (CollisionStepMovement.X > 0)
                        {
                            for (int tiley = SmallestY; tiley <= LargestY; tiley++)
                            {
                                Core.TilesToCheck[TilesToCheckIndex++] = new Point(LargestX, tiley);
                            }
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int tiley = SmallestY; tiley <= LargestY; tiley++)
                            {
                                Core.TilesToCheck[TilesToCheckIndex++] = new Point(SmallestX, tiley);
                            }
                        }
                        if (CollisionStepMovement.Y > 0)
                        {
                            // When X also moved, the row skips the corner tile that the column
                            // loop already added.
                            for (int tilex = (CollisionStepMovement.X < 0 ? SmallestX + 1 : SmallestX); tilex <= (CollisionStepMovement.X > 0 ? LargestX - 1 : LargestX); tilex++)
                            {
                                Core.TilesToCheck[TilesToCheckIndex++] = new Point(tilex, LargestY);
                            }
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int tilex = (CollisionStepMovement.X < 0 ? SmallestX + 1 : SmallestX); tilex <= (CollisionStepMovement.X > 0 ? LargestX - 1 : LargestX); tilex++)
                            {
                                Core.TilesToCheck[TilesToCheckIndex++] = new Point(tilex, SmallestY);
                            }
                        }
                        FinishedCollisionStep = true;
                        for (int i = 0; (i < TilesToCheckIndex) && (FinishedCollisionStep != false); i++)
                        {
                            int tilex = Core.TilesToCheck[i].X;
                            int tiley = Core.TilesToCheck[i].Y;
                            // ushort.MaxValue marks an empty cell.
                            if (Map.Map[tilex, tiley].TileID != ushort.MaxValue)
                            {
                                eTileSolidity CollisionType = TileSet.TileList[Map.Map[tilex, tiley].TileID].Solidity;
                                if (CollisionType == eTileSolidity.Solid)
                                {
                                    float DistanceXToMove;
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        // Distance needed to push the box out of this tile on each
                                        // axis. It is negative when the box must move back against
                                        // positive motion.
                                        DistanceXToMove = -(NewCollisionBox.X2 - tilex * TileWidth);
                                    }
                                    else
                                    {
                                        DistanceXToMove = ((tilex + 1) * TileWidth) - NewCollisionBox.X1;
                                    }
                                    float DistanceYToMove;
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        DistanceYToMove = -(NewCollisionBox.Y2 - tiley * TileHeight);
                                    }
                                    else
                                    {
                                        DistanceYToMove = ((tiley + 1) * TileHeight) - NewCollisionBox.Y1;
                                    }
                                    // The number of motion slices needed to undo the overlap on
                                    // each axis. The axis needing fewer slices is the one the box
                                    // most recently crossed. For example, moving (4, 2) per slice
                                    // with overlaps of 6 and 10 gives 1.5 versus 5 slices, so X is
                                    // resolved.
                                    float XStepsRequired = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(DistanceXToMove / CollisionStepMovement.X);
                                    float YStepsRequired = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(DistanceYToMove / CollisionStepMovement.Y);
                                    // If the tile behind this one on the Y side is also solid,
                                    // this face is inside a wall, so a Y push is ruled out.
                                    if (CollisionStepMovement.X != 0)
                                    {
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            if ((tiley - 1) >= 0 && Map.Map[tilex, tiley - 1].TileID != ushort.MaxValue)
                                            {
                                                eTileSolidity OtherCollisionType = TileSet.TileList[Map.Map[tilex, tiley - 1].TileID].Solidity;
                                                if (OtherCollisionType == eTileSolidity.Solid)
                                                {
                                                    YStepsRequired = float.MaxValue;
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.Y < 0)
                                        {
                                            if ((tiley + 1) < Map.Height && Map.Map[tilex, tiley + 1].TileID != ushort.MaxValue)
                                            {
                                                eTileSolidity OtherCollisionType = TileSet.TileList[Map.Map[tilex, tiley + 1].TileID].Solidity;
                                                if (OtherCollisionType == eTileSolidity.Solid)
                                                {
                                                    YStepsRequired = float.MaxValue;
                                                }
                                            }
                                        }
                                    }
                                    // The same check in X: a solid neighbour behind on the X side
                                    // rules out an X push.
                                    if (CollisionStepMovement.Y != 0)
                                    {
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            if ((tilex - 1) >= 0 && Map.Map[tilex - 1, tiley].TileID != ushort.MaxValue)
                                            {
                                                eTileSolidity OtherCollisionType = TileSet.TileList[Map.Map[tilex - 1, tiley].TileID].Solidity;
                                                if (OtherCollisionType == eTileSolidity.Solid)
                                                {
                                                    XStepsRequired = float.MaxValue;
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.X < 0)
                                        {
                                            if ((tilex + 1) < Map.Width && Map.Map[tilex + 1, tiley].TileID != ushort.MaxValue)
                                            {
                                                eTileSolidity OtherCollisionType = TileSet.TileList[Map.Map[tilex + 1, tiley].TileID].Solidity;
                                                if (OtherCollisionType == eTileSolidity.Solid)
                                                {
                                                    XStepsRequired = float.MaxValue;
                                                }
                                            }
                                        }
                                    }
                                    if (XStepsRequired < YStepsRequired)
                                    {
                                        // The bias moves the box slightly past the tile edge, so
                                        // it does not register as touching on the next pass.
                                        Location.X += DistanceXToMove + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    }
                                    else
                                    {
                                        Location.Y += DistanceYToMove + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    }
                                    // After a push the tile list is stale, so the scan stops and
                                    // restarts from the new position.
                                    FinishedCollisionStep = false;
                                    break;
                                }
                                else if (CollisionType == eTileSolidity.OneWayTop)
                                {
                                    // One-way tiles only block downward motion, and only in the
                                    // bottom row, when the box's bottom edge was at or above the
                                    // tile top before this slice.
                                    if (CollisionStepMovement.Y > 0 && tiley == LargestY)
                                    {
                                        float OldY2 = NewCollisionBox.Y2 - CollisionStepMovement.Y;
                                        if (OldY2 <= (tiley * TileHeight))
                                        {
                                            // Walks X back along the motion to where the bottom
                                            // edge met the tile top. For example, with a step of
                                            // (2, 4) and 3 px of penetration, X goes back 1.5. The
                                            // box lands only if it overlaps the tile horizontally
                                            // at that point.
                                            float NewX = Location.X - ((CollisionStepMovement.X / CollisionStepMovement.Y) * (NewCollisionBox.Y2 - (tiley * TileHeight)));
                                            if ((NewX + CollisionBox.X1 < (tilex + 1) * TileWidth) && (NewX + CollisionBox.X2 > tilex * TileWidth))
                                            {
                                                Location.Y = (tiley * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                                FinishedCollisionStep = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        NewCollisionBox.Set(ref CollisionBox, ref Location);
                    }
                }
            }
            // After tile resolution, the object is tested against each object type its collection
            // is set to collide with.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type t in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[t].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
                }
            }
        }

        /// <summary>
        /// Called every frame.
        /// </summary>
        public void Internal_Update()
        {
            Update();
        }

        /// <summary>
        /// Called every frame after update for everything.
        /// </summary>
        public void Internal_LateUpdate()
        {
            LateUpdate();
        }

        /// <summary>
        /// Called every frame when collision is turned on, this is very similar to Update.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            // Records the start position, then runs the frame's logic.
            OldLocation = Location;
            Update();
            // A teleported object moves this frame without any swept movement, so nothing in its
            // path is hit.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            // Splits the frame's movement into equal slices. For example, a move of (30, 0) with 3
            // steps gives (10, 0) per slice.
            CollisionStepMovement = Location != OldLocation ?
                (Location - OldLocation) / Core.NumberOfCollisionSteps :
                Vector2.Zero;
        }

        /// <summary>
        /// Called every frame and should be used draw anything this GameObject needs to be displayed.
        /// </summary>
        public void Internal_Draw()
        {
            // Sets the draw origin at the object's center for anything drawn relative to it.
            Display.LocalLocation = Location;
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
        }
        #endregion
    }
}
