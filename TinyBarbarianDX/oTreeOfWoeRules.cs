/*
 * Runs the scripted rules for every room of the Woe level chain. When a room loads, Initialize
 * picks the room's music, save point and warp, places the player from values stored in
 * Game1.instance, and adds that room's platforms, props and bosses. Each frame, Update then drives
 * timers, parallax layers, fades, cutscenes, enemy spawners and the hand-off to the next room.
 * State passes between rooms through Game1.instance: the outgoing room writes roomNumber,
 * roomExit, storeHp, storeVspeed, exitHeight and storeCat, and the new room's Initialize reads
 * them back. Internal_Initialize must set Layer before calling Initialize, because Initialize adds
 * objects to that layer and reads its tile map.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Quail2D;
using MasterVolume = XNAToMonoGameSupport.MasterVolume;

using TinyBarbarianDX;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Every branch keys off Game1.instance.currentLevelName or roomNumber, so one struct serves
    /// all rooms. General fields such as handyTimer and handyTrigger1 mean different things in
    /// different rooms. The int fields named after spawned objects hold the index that
    /// AddGameObject returned, so later frames can reach the live object in its typed collection.
    /// </summary>
    public struct oTreeOfWoeRules : IGameObject<oTreeOfWoeRules>
    {
        //my variables
        int scale;
        /// <summary>
        /// Seconds elapsed this frame, copied from Core.TimeElapsed at the top of Update. Every
        /// timer, speed and fade below is scaled by it.
        /// </summary>
        float time;
        /// <summary>
        /// Seconds since this object started updating. In rooms whose cloud layer uses the
        /// Woe_CloudsMts tile set, it gives that layer a steady 20 px/s drift on top of the camera
        /// position.
        /// </summary>
        float totalTime;
        /// <summary>
        /// Shared clock for all the fade-in and fade-out blocks. Each block sets it back to 0 when
        /// its fade finishes, so the next fade starts from the beginning of its curve.
        /// </summary>
        float fadeTime;
        /// <summary>
        /// Seconds the player has been dead. At 1.5 s a slow fade-out starts. When the room then
        /// changes, a value of at least 1.0 selects the respawn branch instead of moving to another
        /// room.
        /// </summary>
        float deadTime;
        /// <summary>
        /// Index of the fourth vulture of the opening scene, the only one created with pecker set.
        /// </summary>
        public int peckVulture;
        public bool flyAwayVultures;
        /// <summary>
        /// Set once the Woe_I ambush has been spawned, so the ambush runs only once per room load.
        /// </summary>
        bool woeIdone;
        /// <summary>
        /// True while the quick fade from black that most rooms start with is running.
        /// </summary>
        bool enterFade;
        /// <summary>
        /// Becomes true when the dun_A intro's own slower fade-in has finished, so that fade is not
        /// repeated.
        /// </summary>
        bool dungeonFade;
        /// <summary>
        /// Setting this starts the fade-out that ends the room. Once the screen is fully black,
        /// Update loads the next room, the previous room, the same room for a respawn, or Dest.
        /// </summary>
        public bool nextLevel;
        /// <summary>
        /// Makes the exit fade take about 0.67 s instead of about 0.14 s. Deaths, the pal_Z3
        /// ride-off, the ending screen and the whole Pal_Z room use it.
        /// </summary>
        bool slowFadeOut;
        /// <summary>
        /// Counts down by one per LateUpdate call until it reaches 0. Woe_I holds it at 0 every
        /// frame once its ambush exists.
        /// </summary>
        public int enemiesAlertTime;
        /// <summary>
        /// Turns on the generic bat spawner at the end of Update.
        /// </summary>
        bool bats;
        /// <summary>
        /// Bat spawn clock. dun_A2 and dun_B count it up toward batDelay and reset it to 0. dun_C,
        /// dun_E and the generic spawner count it down to 0 and reload it with batDelay, so their
        /// first bat comes on the first frame that qualifies.
        /// </summary>
        float batTime;
        /// <summary>
        /// Seconds between bats. Every bat room rewrites batDelay, batRad, batSpeed and
        /// batAngleSpeed each frame before spawning, so these four fields carry no state between
        /// rooms.
        /// </summary>
        float batDelay;
        float batRad;
        float batSpeed;
        float batAngleSpeed;
        /// <summary>
        /// Index of the dun_E elevator in platCollection. Update reads its height and active flag
        /// to pick music and to switch bats on.
        /// </summary>
        public int myElevator;
        /// <summary>
        /// In Court_2 this is a particle index in particleCollection; in dun_F it is an index in
        /// dirtmasterCollection. The value -1, set in Initialize, means nothing has been spawned,
        /// which lets dun_F create the boss once.
        /// </summary>
        int myDirtmaster;
        /// <summary>
        /// Used the same two ways as myDirtmaster. It is a particle index in Court_2 and
        /// snakeScene, and a wizardCollection index in dun_g. It is -1 until dun_g's Update creates
        /// the wizard.
        /// </summary>
        public int myWizard;
        /// <summary>
        /// Index in particleCollection of the permanent particle that the dun_A intro animates and
        /// then swaps for a real player.
        /// </summary>
        int myDeadTiny;
        /// <summary>
        /// Index of the snake head in snakeBossCollection; the head's partNum is set to the same
        /// value.
        /// </summary>
        int mySnake;
        /// <summary>
        /// True only during a Pal_Z frame in which the chase area was shifted back, and false on
        /// every other frame.
        /// </summary>
        public bool snakeChaseWrap;
        bool snakeBegin;
        /// <summary>
        /// Index in catCollection of the cat re-created on room entry when storeCat is set. Pal_Y
        /// and Pal_Z read the cat through it; it keeps the field's default of 0 when no cat is
        /// spawned.
        /// </summary>
        int myCat;
        /// <summary>
        /// Index of the loyal bee re-created on entry when storeBee is set.
        /// </summary>
        int myBee;
        /// <summary>
        /// Index in girlACollection of the girl used by the Pal_Y follow-and-mount script and
        /// placed in Pal_Z and pal_Z3.
        /// </summary>
        int myGirl;
        /// <summary>
        /// Index of the dun_g shrine, handed to the wizard when the wizard is created.
        /// </summary>
        int myShrine;
        /// <summary>
        /// Indices of the five palace_A sprite-48 particles. All five are destroyed together when
        /// the bomb in the palace_A intro goes off.
        /// </summary>
        int water1;
        int water2;
        int water3;
        int water4;
        int water5;
        /// <summary>
        /// Snake basket indices. Pal_I and Pal_K set them to -1 in Initialize, and Update creates
        /// each basket the first time its position trigger is met. In Pal_I2 myBasket1 holds the
        /// one basket placed at load.
        /// </summary>
        int myBasket1;
        int myBasket2;
        int myBasket3;
        /// <summary>
        /// Index of the Pal_Y gate particle. The gate rises during the escape and pushes the player
        /// back until it has cleared.
        /// </summary>
        int myGate;
        int myRock;
        /// <summary>
        /// Index in bombCollection of the bomb dropped six seconds into the palace_A intro.
        /// </summary>
        public int myBomb;
        /// <summary>
        /// Step of the pal_Z2 ending: 0 is setup, 1 the camera pan right, 2 the sinking tower, and
        /// 3 the camera climb and score screen. Each step advances the counter itself once it is
        /// done.
        /// </summary>
        int endStep;
        /// <summary>
        /// Working copy of layer 4's position during the ending. Its Y grows as the tower sinks,
        /// and each shake writes a jittered copy of it back to the layer.
        /// </summary>
        Vector2 towerLoc;
        /// <summary>
        /// Current speed for the ending's tower sink in step 2 and camera climb in step 3. It is
        /// set to 0 between the two steps, so each one starts from rest.
        /// </summary>
        float scrollSpeed;
        /// <summary>
        /// Total pixels the tower has sunk. This value, scaled by layer 4's vertical scroll rate,
        /// is subtracted from the spawn height of the rising debris particles.
        /// </summary>
        float distanceSunk;

        /// <summary>
        /// Countdown to the next dun_A drip; no other room uses it.
        /// </summary>
        public float handyTimer2;
        /// <summary>
        /// General per-room timer whose direction and meaning change by room. It counts up in
        /// Court_2, palace_A, Pal_B, dun_g, Pal_Y and Pal_Z, and counts down in palaceA2 and
        /// pal_Z2. The dun_A intro sets it to -10, lets it count up, then jumps it to 20.
        /// </summary>
        public float handyTimer;

        /// <summary>
        /// Per-room one-shot or toggle flags. handyTrigger1 alternates the drip side in palaceA2
        /// and stops the palace_A explosion from repeating. In Pal_Z, once it is true, it starts a
        /// 2.5 s countdown to the exit.
        /// </summary>
        public bool handyTrigger1;
        public bool handyTrigger2;
        public bool handyTrigger3;
        //my functions
        void Initialize()
        {
            // Commits the score carried into this room as the best Woe score when it is higher,
            // saving at once. This runs on every room load, not only at the end of the chain.
            if (Game1.instance.currentScore > Game1.instance.bestWoeScore) { Game1.instance.bestWoeScore = Game1.instance.currentScore; Game1.instance.saveScores(); }

            // Rebuilds the room table on each load. Game1.instance.roomNumber indexes it, so the
            // order matters: index 10 is Court_A, 15 is dun_A, and 40, the last of the 41 entries,
            // is pal_Z2. Inserting a room means raising myCount and shifting every room-number
            // test below.
            int i = 0;
            int myCount = 41;
            Game1.instance.roomList = new string[myCount];
            Game1.instance.roomList[i] = "Woe_A";
            i++;
            Game1.instance.roomList[i] = "Woe_A2";
            i++;
            Game1.instance.roomList[i] = "Woe_B";
            i++;
            Game1.instance.roomList[i] = "Woe_C";
            i++;
            Game1.instance.roomList[i] = "Woe_D";
            i++;
            Game1.instance.roomList[i] = "Woe_E";
            i++;
            Game1.instance.roomList[i] = "Woe_F";
            i++;
            Game1.instance.roomList[i] = "Woe_G";
            i++;
            Game1.instance.roomList[i] = "Woe_J";
            i++;
            Game1.instance.roomList[i] = "Woe_H";
            i++;
            Game1.instance.roomList[i] = "Court_A";
            i++;
            Game1.instance.roomList[i] = "Court_B";
            i++;
            Game1.instance.roomList[i] = "Court_C2";
            i++;
            Game1.instance.roomList[i] = "Court_2";
            i++;
            Game1.instance.roomList[i] = "palace_A";
            i++;
            Game1.instance.roomList[i] = "dun_A";
            i++;
            Game1.instance.roomList[i] = "dun_A2";
            i++;
            Game1.instance.roomList[i] = "dun_B";
            i++;
            Game1.instance.roomList[i] = "dun_C";
            i++;
            Game1.instance.roomList[i] = "dun_F";
            i++;
            Game1.instance.roomList[i] = "dun_E";
            i++;
            Game1.instance.roomList[i] = "Pal_B";
            i++;
            Game1.instance.roomList[i] = "Pal_B2";
            i++;
            Game1.instance.roomList[i] = "palaceA2";
            i++;
            Game1.instance.roomList[i] = "Pal_E";
            i++;
            Game1.instance.roomList[i] = "Pal_H";
            i++;
            Game1.instance.roomList[i] = "Pal_I2";
            i++;
            Game1.instance.roomList[i] = "Pal_I";
            i++;
            Game1.instance.roomList[i] = "Pal_D";
            i++;
            Game1.instance.roomList[i] = "Pal_J";
            i++;
            Game1.instance.roomList[i] = "Pal_G";
            i++;
            Game1.instance.roomList[i] = "Pal_K";
            i++;
            Game1.instance.roomList[i] = "Pal_F";
            i++;
            Game1.instance.roomList[i] = "Pal_X";
            i++;
            Game1.instance.roomList[i] = "dun_g2";
            i++;
            Game1.instance.roomList[i] = "dun_g";
            i++;
            Game1.instance.roomList[i] = "Pal_Y";
            i++;
            Game1.instance.roomList[i] = "snakeScene";
            i++;
            Game1.instance.roomList[i] = "Pal_Z";
            i++;
            Game1.instance.roomList[i] = "pal_Z3";
            i++;
            Game1.instance.roomList[i] = "pal_Z2";
            i++;
            // Picks background music by room number. Rooms with no match, such as 0, 14, 20, 21,
            // 36, 37, 39 and 40, end with myBGM null and the song is stopped at once. Room 15 also
            // stays silent while the dun_A intro runs, because of the dunBegin test; the intro
            // starts the dungeon song itself when it ends.
            Game1.Songs.myBGM = null;
            if (Game1.instance.roomNumber >= 1 && Game1.instance.roomNumber <= 9) { Game1.Songs.myBGM = Game1.Songs.Wasteland; }
            if (Game1.instance.roomNumber >= 10 && Game1.instance.roomNumber <= 13) { Game1.Songs.myBGM = Game1.Songs.Court; }
            if (Game1.instance.roomNumber >= 15 && Game1.instance.roomNumber <= 19 && Game1.instance.dunBegin == false)
            { Game1.Songs.myBGM = Game1.Songs.Dungeon; }
            if (Game1.instance.roomNumber >= 22 && Game1.instance.roomNumber <= 30) { Game1.Songs.myBGM = Game1.Songs.Palace; }
            if (Game1.instance.roomNumber >= 31 && Game1.instance.roomNumber <= 33) { Game1.Songs.myBGM = Game1.Songs.InnerPalace; }
            if (Game1.instance.roomNumber >= 34 && Game1.instance.roomNumber <= 35) { Game1.Songs.myBGM = Game1.Songs.PreWizard; }
            // Rooms 38 and 40 also make the exit fade wait until the song has faded to silence
            // before the next level loads.
            if (Game1.instance.roomNumber == 38) { Game1.Songs.myBGM = Game1.Songs.SnakeBoss; Game1.instance.fadeMusicOnExit = true; }
            if (Game1.instance.roomNumber == 40) { Game1.instance.fadeMusicOnExit = true; }
            // The hall level overrides any choice made from the room number.
            if (Game1.instance.currentLevelName == "hall") { Game1.Songs.myBGM = Game1.Songs.Heroes; }
            // Starts the song only if it differs from the one already playing. Walking between
            // rooms of one area therefore keeps the track going without restarting it.
            if (Game1.Songs.myBGM != null && Game1.Songs.myBGM != Game1.Songs.CurrentSong) { Game1.Songs.Play(Game1.Songs.myBGM, true); }
            if (Game1.Songs.myBGM == null) { Game1.Songs.Stop(0.0f); }

            // Rooms 20 and 30 also wait for the music to fade out on exit, like 38 and 40.
            if (Game1.instance.roomNumber == 20 || Game1.instance.roomNumber == 30) { Game1.instance.fadeMusicOnExit = true; }

            // Save points 1 to 5 belong to rooms 10, 15, 20, 21 and 31. Each saves only when the
            // stored save point differs, so re-entering the same room does not save again.
            if (Game1.instance.canSaveProgress == true)
            {
                if (Game1.instance.roomNumber == 10 && Game1.instance.woeSavePoint != 1) { Game1.instance.GameSave(1); }
                if (Game1.instance.roomNumber == 15 && Game1.instance.woeSavePoint != 2) { Game1.instance.GameSave(2); }
                if (Game1.instance.roomNumber == 20 && Game1.instance.woeSavePoint != 3) { Game1.instance.GameSave(3); }
                if (Game1.instance.roomNumber == 21 && Game1.instance.woeSavePoint != 4) { Game1.instance.GameSave(4); }
                if (Game1.instance.roomNumber == 31 && Game1.instance.woeSavePoint != 5) { Game1.instance.GameSave(5); }
            }

            // Records the furthest room reached; the warp check below compares against it.
            if (Game1.instance.roomNumber > Game1.instance.maxWoeStage) { Game1.instance.maxWoeStage = Game1.instance.roomNumber; Game1.instance.saveScores(); }

            // Each entry pairs the room where a warp applies (X) with the furthest room that must
            // already have been reached (Y).
            Game1.instance.warpList = new Vector2[4];

            Game1.instance.warpList[0] = new Vector2(1, 10);
            Game1.instance.warpList[1] = new Vector2(10, 15);
            Game1.instance.warpList[2] = new Vector2(15, 21);
            Game1.instance.warpList[3] = new Vector2(24, 31);

            // warps counts from 1, and the leading warps > 0 test keeps the index warps - 1 in
            // range. For example, with warps = 2 the entry is (10, 15): it applies only in room
            // 10, and only once maxWoeStage is at least 15, and then warpTime is set to 15.
            if (Game1.instance.warps > 0 && Game1.instance.roomNumber == (int)Game1.instance.warpList[Game1.instance.warps - 1].X && Game1.instance.maxWoeStage >= (int)Game1.instance.warpList[Game1.instance.warps - 1].Y)
            {
                //start warping
                if (Game1.instance.warps == 1) { Game1.instance.warpTime = 6; }
                if (Game1.instance.warps == 2) { Game1.instance.warpTime = 15; }
                if (Game1.instance.warps == 3) { Game1.instance.warpTime = 15; }
                if (Game1.instance.warps == 4) { Game1.instance.warpTime = 15; }
            }

            // Looping ambience starts in the first room of each area that has one. Kill stops it,
            // and several scripts in Update stop it earlier.
            if (Game1.instance.currentLevelName == "Woe_A")
            { Game1.instance.ambient = Game1.SFX.PlayLooping(Game1.SFX.treeSounds, MasterVolume.SoundEffectVolume); Game1.instance.ambient.Play(); }

            if (Game1.instance.currentLevelName == "palace_A")
            { Game1.instance.ambient = Game1.SFX.PlayLooping(Game1.SFX.haremSounds, MasterVolume.SoundEffectVolume); Game1.instance.ambient.Play(); }

            if (Game1.instance.currentLevelName == "dun_g")
            { Game1.instance.ambient = Game1.SFX.PlayLooping(Game1.SFX.preWizSounds, MasterVolume.SoundEffectVolume); Game1.instance.ambient.Play(); }

            // Cached so that all the position arithmetic below scales by Game1's pixel scale.
            scale = Game1.instance.scale;

            // The camera object is added before the player. Later code reaches the camera as
            // cameraCollection.GameObjectsList[0].
            oCamera myCam = new oCamera();
            Core.GameObjects.AddGameObject(ref myCam, Layer);

            // The hall gets two wall objects. The same local is edited between the two adds, so
            // the second one has score false and sign true.
            if (Game1.instance.hall == true)
            {
                oHallWall myWall = new oHallWall();
                myWall.Location = new Vector2(256 * scale, 1706.72f * scale);
                myWall.score = true;
                Core.GameObjects.AddGameObject(ref myWall, Layer);

                myWall.Location = new Vector2(720 * scale, 1712.0f * scale);
                myWall.score = false;
                myWall.sign = true;
                Core.GameObjects.AddGameObject(ref myWall, Layer);
            }

            // An ordinary room entry gets the quick fade from black. The opening room uses the
            // slow fade in Update instead, and the dun_A intro turns this off because it has its
            // own fade.
            if (Game1.instance.woeBegin == false)
            {
                enterFade = true;
            }

            if (Game1.instance.currentLevelName == "dun_A" && Game1.instance.dunBegin == true)
            { enterFade = false; }

            // Every room starts fully black; the fade blocks in Update bring alpha down to 0.
            Game1.instance.fullScreenAlpha = 1;

            // Starting a new run zeroes the run statistics and every stored carry-over value. It
            // then builds the opening scene with the prisoner and four vultures instead of a
            // controllable player.
            if (Game1.instance.woeBegin == true)
            {
                Game1.instance.ScoreDisplay(false, false, false, true);

                Game1.instance.roomNumber = 0;
                Game1.instance.myGameTime = 0;
                Game1.instance.currentScore = 0;
                Game1.instance.endDone = false;
                Game1.instance.endTime = 0;
                Game1.instance.deaths = 0;
                Game1.instance.diamonds = 0;
                Game1.instance.totalDiamonds = 0;
                Game1.instance.storeVspeed = 0;
                Game1.instance.storeHspeed = 0;
                Game1.instance.exitHeight = 0;
                Game1.instance.storeHp = 0;
                Game1.instance.storeCat = false;
                Game1.instance.warps = 0;

                oTinyBPrisoner myPrisoner = new oTinyBPrisoner();
                myPrisoner.Location = new Vector2(208 * scale + 4 * scale, 288 * scale + 12 * scale);
                Core.GameObjects.AddGameObject(ref myPrisoner, Layer);
                // Clears the dead flag on entry 0 of tinyBCollection, which the rest of this file
                // treats as the player in every room.
                Game1.instance.tinyBCollection.GameObjectsList[0].dead = false;

                oVultureTree myVulture = new oVultureTree();
                myVulture.Location = new Vector2(192 * scale + 3 * scale, 224 * scale + 4 * scale);
                myVulture.facing = 1;
                Core.GameObjects.AddGameObject(ref myVulture, Layer);

                myVulture = new oVultureTree();
                myVulture.Location = new Vector2(256 * scale + 5 * scale, 240 * scale - 8 * scale);
                myVulture.facing = -1;
                Core.GameObjects.AddGameObject(ref myVulture, Layer);

                myVulture = new oVultureTree();
                myVulture.Location = new Vector2(192 * scale - 6 * scale, 272 * scale - 7 * scale);
                myVulture.facing = 1;
                Core.GameObjects.AddGameObject(ref myVulture, Layer);

                // Only this fourth vulture gets pecker set, and its index is kept in peckVulture.
                myVulture = new oVultureTree();
                myVulture.Location = new Vector2(256 * scale + 3 * scale, 272 * scale - 3 * scale);
                myVulture.facing = -1;
                myVulture.pecker = true;
                peckVulture = Core.GameObjects.AddGameObject(ref myVulture, Layer);

            }
            else
            {
                // palace_A reached with dunBegin set is a scripted intro. The player appears above
                // the top edge at (640, -48) with controls frozen and the camera not following,
                // and Update's palace_A block plays the rest.
                if (Game1.instance.currentLevelName == "palace_A" && Game1.instance.dunBegin == true)
                {
                    oTinyB myTinyB = new oTinyB();
                    myTinyB.Location = new Vector2(640, -3 * 16);
                    myTinyB.freezeControls = true;
                    myTinyB.hp = Game1.instance.storeHp;
                    Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;

                    Core.GameObjects.AddGameObject(ref myTinyB, Layer);

                } else

                if (Game1.instance.currentLevelName == "dun_A")
                {
                    // dun_A with dunBegin set is the dungeon intro. A permanent particle drawn
                    // from the player's sheet lies at the spot instead of a player. Update later
                    // swaps it for a real player.
                    if (Game1.instance.dunBegin == true)
                    {
                        Game1.instance.ScoreDisplay(false, false, false, true);

                        pParticle myP = new pParticle();
                        myP.Location = new Vector2(368 * scale, 496 * scale - 1);
                        myP.sheet = Game1.instance.tinyB;
                        myP.spriteSeq = 21;
                        myP.perm = true;
                        myP.alpha = 255;
                        myDeadTiny = Core.GameObjects.AddGameObject(ref myP, Layer);
                    }
                    else     //not begin
                    {
                        // Ordinary dun_A entry: when roomExit is set, the player goes to the fixed
                        // point the intro uses; otherwise to enterLoc.
                        Game1.instance.ScoreDisplay(true, true, true, false);

                        oTinyB myTinyB = new oTinyB();
                        myTinyB.Location = Game1.instance.roomExit ? new Vector2(368 * scale, 496 * scale - 1) : Game1.instance.enterLoc;
                        myTinyB.vspeed = Game1.instance.storeVspeed;
                        myTinyB.hspeed = Game1.instance.storeHspeed;
                        // exitHeight lifts the spawn point. A respawn after death sets it to one
                        // scale unit, and the Court_2 hand-off sets it to 5.
                        myTinyB.Location.Y -= Game1.instance.exitHeight;
                        myTinyB.hp = Game1.instance.storeHp;
                        Game1.instance.cameraCollection.GameObjectsList[0].camFocus = true;

                        if (Game1.instance.storeCat == true)
                        {
                            // After a death, the spawn is raised a further 43 px when a cat comes
                            // along. playerRespawn is cleared here so the lift applies only once.
                            if (Game1.instance.playerRespawn == true) { myTinyB.Location.Y -= 43; Game1.instance.playerRespawn = false; }
                            oCat myCat = new oCat();
                            myCat.Location = new Vector2(myTinyB.Location.X, myTinyB.Location.Y + 12 * scale);

                            // Pal_Z starts the chase already riding. The player and cat both shift
                            // 100 px right, and the cat is given a speed of 190 * scale.
                            if (Game1.instance.currentLevelName == "Pal_Z")
                            {
                                myTinyB.Location.X += 100;
                                myCat.permaRide = true;
                                myCat.Location.X += 100;
                                myCat.hspeed = 190 * scale;
                            }

                            // this.myCat is written out because a local with the same name shadows
                            // the field here.
                            this.myCat = Core.GameObjects.AddGameObject(ref myCat, Layer);
                        }

                        // Clears the respawn flag even when no cat used it, so the flag never
                        // carries into the next room.
                        if (Game1.instance.playerRespawn == true) { Game1.instance.playerRespawn = false; }

                        Core.GameObjects.AddGameObject(ref myTinyB, Layer);
                    }
                } else
                if (Game1.instance.currentLevelName == "pal_Z2" || Game1.instance.currentLevelName == "snakeScene") { }
                else
                {
                    // Every other room uses the ordinary entry below; pal_Z2 and snakeScene fall
                    // into the empty branch above and get no player at all.
                    Game1.instance.ScoreDisplay(true, true, true, false);

                    // The hall always spawns at exitLoc, raised by one scale unit.
                    if (Game1.instance.hall == true) { Game1.instance.roomExit = true; Game1.instance.exitLoc.Y -= scale; }

                    oTinyB myTinyB = new oTinyB();
                    // Position, speeds, height offset and hp all come from what the previous room
                    // stored, so momentum and damage carry across the room edge.
                    myTinyB.Location = Game1.instance.roomExit ? Game1.instance.exitLoc : Game1.instance.enterLoc;
                    myTinyB.vspeed = Game1.instance.storeVspeed;
                    myTinyB.hspeed = Game1.instance.storeHspeed;
                    myTinyB.Location.Y -= Game1.instance.exitHeight;
                    myTinyB.hp = Game1.instance.storeHp;
                    Game1.instance.cameraCollection.GameObjectsList[0].camFocus = true;

                    if (Game1.instance.storeCat == true)
                    {
                        if (Game1.instance.playerRespawn == true) { myTinyB.Location.Y -= 43; Game1.instance.playerRespawn = false; }
                        oCat myCat = new oCat();
                        myCat.Location = new Vector2(myTinyB.Location.X, myTinyB.Location.Y + 12 * scale);

                        if (Game1.instance.currentLevelName == "Pal_Z")
                        {
                            myTinyB.Location.X += 100;
                            myCat.permaRide = true;
                            myCat.Location.X += 100;
                            myCat.hspeed = 190 * scale;
                        }

                        this.myCat = Core.GameObjects.AddGameObject(ref myCat, Layer);
                    }

                    // A loyal bee travels with the player the same way the cat does. If both are
                    // stored, only the cat block applies the 43 px respawn lift, because it clears
                    // the flag first.
                    if (Game1.instance.storeBee == true)
                    {
                        if (Game1.instance.playerRespawn == true) { myTinyB.Location.Y -= 43; Game1.instance.playerRespawn = false; }
                        oBee myBee = new oBee();
                        myBee.Location = new Vector2(myTinyB.Location.X, myTinyB.Location.Y + 12 * scale);
                        myBee.loyal = true;

                        this.myBee = Core.GameObjects.AddGameObject(ref myBee, Layer);
                    }

                    if (Game1.instance.playerRespawn == true) { Game1.instance.playerRespawn = false; }

                    // A non-zero checkpoint Y overrides the entry point and is cleared after use,
                    // so it applies to one respawn only. A Y of exactly 0 is read as no
                    // checkpoint.
                    if (Game1.instance.woeCheckPointLocation.Y != 0)
                    {
                        myTinyB.Location = Game1.instance.woeCheckPointLocation;
                        Game1.instance.woeCheckPointLocation = new Vector2(0, 0);
                    }

                    Core.GameObjects.AddGameObject(ref myTinyB, Layer);

                    // After the player is added, the cat and player are linked as mount and rider.
                    // rideLocation sits 5 * scale px from the cat, on the side opposite its
                    // facing, and 11 * scale px above it.
                    if (Game1.instance.storeCat == true)
                    {
                        Game1.instance.catCollection.GameObjectsList[myCat].ride = true;
                        Game1.instance.tinyBCollection.GameObjectsList[0].ride = true;
                        Game1.instance.tinyBCollection.GameObjectsList[0].rideCat = true;
                        Game1.instance.tinyBCollection.GameObjectsList[0].rideLocation = new Vector2(Game1.instance.catCollection.GameObjectsList[myCat].Location.X - 5 * scale * Game1.instance.catCollection.GameObjectsList[myCat].facing, Game1.instance.catCollection.GameObjectsList[myCat].Location.Y - 11 * scale);

                        Game1.instance.tinyBCollection.GameObjectsList[0].mountLocation = new Vector2(Game1.instance.catCollection.GameObjectsList[myCat].Location.X, Game1.instance.catCollection.GameObjectsList[myCat].Location.Y - 11 * scale);
                    }
                }
            }
            // Centres the camera on the player; 640 is half of the 1280 px view width used for
            // off-screen spawns in Update. exitHeight is added back, so the camera sits where it
            // would without the spawn lift.
            Game1.instance.mainCamera.CameraPosition.X = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X - 640;
            Game1.instance.mainCamera.CameraPosition.Y = Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y - 400 + Game1.instance.exitHeight;
            // The player faces the other way when the spawn point lies past the middle of the map.
            // The map width here is converted with a fixed 16 * 3 rather than scale.
            Game1.instance.tinyBCollection.GameObjectsList[0].sprite.HorzFlip = (Game1.instance.roomExit ? Game1.instance.exitLoc : Game1.instance.enterLoc).X < Layer.TileMap.Width * 16 * 3 / 2 ? false : true;

            // The opening room and the dun_A intro replace that camera position with fixed ones.
            if (Game1.instance.woeBegin == true) { Game1.instance.mainCamera.CameraPosition.Y = 0; Game1.instance.mainCamera.CameraPosition.X = 16; }
            if (Game1.instance.currentLevelName == "dun_A" && Game1.instance.dunBegin == true)
            { Game1.instance.mainCamera.CameraPosition = new Vector2(368 * scale - 640, 300); }

            // yPlayerBottomEdge is set to 8 in Woe_A2, Pal_K and dun_g2.
            if (Game1.instance.currentLevelName == "Woe_A2") { Game1.instance.cameraCollection.GameObjectsList[0].yPlayerBottomEdge = 8; }

            // Places the wall boss 60 * scale px left of the map's right edge, at y 208 * scale.
            if (Game1.instance.currentLevelName == "Woe_H")
            {
                oWallBoss myWallBoss = new oWallBoss();
                myWallBoss.Location = new Vector2(Layer.TileMap.Width * 16 * scale - 60 * scale, 208 * scale);
                Core.GameObjects.AddGameObject(ref myWallBoss, Layer);
            }

            // dun_A2, dun_B and dun_C build their platforms the same way: sprite 13 from the 32x32
            // sheet with a 28 * scale by 4 * scale collision box. Each one moves with hMaxSpeed or
            // vMaxSpeed, accel and radius.
            if (Game1.instance.currentLevelName == "dun_A2")
            {
                oPlatform myPlatform = new oPlatform();
                myPlatform.sheet = Game1.instance.objects32x32;
                myPlatform.spriteSeq = 13;
                myPlatform.CollisionBox = new BoundingBox2D(-14 * scale, 0, 14 * scale, 4 * scale);
                myPlatform.canGrab = true;
                myPlatform.standard = true;
                myPlatform.hMaxSpeed = 50 * scale;
                myPlatform.accel = 260 * scale;
                myPlatform.radius = 40 * scale;
                myPlatform.Location = new Vector2(304 * scale, 144 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);
            }

            if (Game1.instance.currentLevelName == "dun_B")
            {
                // The same local is edited and added again for each platform. sheet, spriteSeq,
                // the collision box, canGrab and standard therefore carry over, and only the
                // fields reassigned before each add change.
                oPlatform myPlatform = new oPlatform();
                myPlatform.sheet = Game1.instance.objects32x32;
                myPlatform.spriteSeq = 13;
                myPlatform.CollisionBox = new BoundingBox2D(-14 * scale, 0, 14 * scale, 4 * scale);
                myPlatform.canGrab = true;
                myPlatform.standard = true;
                myPlatform.hMaxSpeed = 50 * scale;
                myPlatform.accel = -260 * scale;
                myPlatform.radius = 32 * scale;
                myPlatform.Location = new Vector2(448 * scale, 176 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform.hMaxSpeed = 50 * scale;
                myPlatform.accel = -260 * scale;
                myPlatform.radius = 32 * scale;
                myPlatform.Location = new Vector2(688 * scale, 208 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform.hMaxSpeed = 50 * scale;
                myPlatform.accel = -260 * scale;
                myPlatform.radius = 32 * scale;
                myPlatform.Location = new Vector2(880 * scale, 224 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform.hMaxSpeed = 50 * scale;
                myPlatform.accel = 260 * scale;
                myPlatform.radius = 48 * scale;
                myPlatform.Location = new Vector2(1088 * scale, 224 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                // The fifth platform sets vMaxSpeed and zeroes hMaxSpeed. The following ones zero
                // vMaxSpeed again so it does not carry over.
                myPlatform.vMaxSpeed = 50 * scale;
                myPlatform.hMaxSpeed = 0;
                myPlatform.accel = 240 * scale;
                myPlatform.radius = 32 * scale;
                myPlatform.Location = new Vector2(1136 * scale, 160 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform.vMaxSpeed = 0;
                myPlatform.hMaxSpeed = 50 * scale;
                myPlatform.accel = 240 * scale;
                myPlatform.radius = 40 * scale;
                myPlatform.Location = new Vector2(1360 * scale, 176 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform.vMaxSpeed = 0;
                myPlatform.hMaxSpeed = 50 * scale;
                myPlatform.accel = -240 * scale;
                myPlatform.radius = 40 * scale;
                myPlatform.Location = new Vector2(1456 * scale, 144 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform.vMaxSpeed = 0;
                myPlatform.hMaxSpeed = 50 * scale;
                myPlatform.accel = 240 * scale;
                myPlatform.radius = 40 * scale;
                myPlatform.Location = new Vector2(1552 * scale, 176 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform.vMaxSpeed = 0;
                myPlatform.hMaxSpeed = 50 * scale;
                myPlatform.accel = -240 * scale;
                myPlatform.radius = 40 * scale;
                myPlatform.Location = new Vector2(1648 * scale, 144 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform.vMaxSpeed = 0;
                myPlatform.hMaxSpeed = 50 * scale;
                myPlatform.accel = 240 * scale;
                myPlatform.radius = 40 * scale;
                myPlatform.Location = new Vector2(1744 * scale, 176 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform.vMaxSpeed = 0;
                myPlatform.hMaxSpeed = 50 * scale;
                myPlatform.accel = -240 * scale;
                myPlatform.radius = 40 * scale;
                myPlatform.Location = new Vector2(1840 * scale, 144 * scale);
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);
            }


            if (Game1.instance.currentLevelName == "dun_C")
            {
                oPlatform myPlatform = new oPlatform();
                myPlatform.sheet = Game1.instance.objects32x32;
                myPlatform.spriteSeq = 13;
                myPlatform.CollisionBox = new BoundingBox2D(-14 * scale, 0, 14 * scale, 4 * scale);
                myPlatform.Location = new Vector2(352 * scale, 432 * scale);
                myPlatform.standard = true;
                myPlatform.vMaxSpeed = 50 * scale;
                myPlatform.accel = -240 * scale;
                myPlatform.radius = 32 * scale;
                myPlatform.canGrab = true;
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                // Here each platform starts from a fresh struct, so no settings carry over between
                // them.
                myPlatform = new oPlatform();
                myPlatform.sheet = Game1.instance.objects32x32;
                myPlatform.spriteSeq = 13;
                myPlatform.CollisionBox = new BoundingBox2D(-14 * scale, 0, 14 * scale, 4 * scale);
                myPlatform.Location = new Vector2(80 * scale, 336 * scale);
                myPlatform.standard = true;
                myPlatform.vMaxSpeed = 50 * scale;
                myPlatform.accel = -240 * scale;
                myPlatform.radius = 48 * scale;
                myPlatform.canGrab = true;

                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform = new oPlatform();
                myPlatform.sheet = Game1.instance.objects32x32;
                myPlatform.spriteSeq = 13;
                myPlatform.CollisionBox = new BoundingBox2D(-14 * scale, 0, 14 * scale, 4 * scale);
                myPlatform.Location = new Vector2(352 * scale, 208 * scale);
                myPlatform.standard = true;
                myPlatform.vMaxSpeed = 50 * scale;
                myPlatform.accel = -240 * scale;
                myPlatform.radius = 48 * scale;
                myPlatform.canGrab = true;

                Core.GameObjects.AddGameObject(ref myPlatform, Layer);
            }
            // Set to -1 before the per-room setup. Court_2 and snakeScene replace them with
            // particle indices, while dun_F and dun_g test for -1 in Update to spawn their bosses
            // once.
            myDirtmaster = -1;
            myWizard = -1;

            // Court_2 places two permanent particles from the wizard and dirtmaster sheets near
            // the map's right end. Update's cutscene runs their animations through these indices.
            if (Game1.instance.currentLevelName == "Court_2")
            {
                pParticle myP = new pParticle();
                myP.Location = new Vector2(Layer.TileMap.Width * 16 * scale - 96 * scale, 144 * scale);
                myP.sheet = Game1.instance.wizard;
                myP.spriteSeq = 0;
                myP.perm = true;
                myP.alpha = 255;
                myWizard = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(Layer.TileMap.Width * 16 * scale - 160 * scale, 160 * scale);
                myP.sheet = Game1.instance.dirtmaster;
                myP.spriteSeq = 0;
                myDirtmaster = Core.GameObjects.AddGameObject(ref myP, this.Layer);

            }

            // Builds palace_A's scenery from permanent particles on three sheets. Several are
            // flipped after being added, through the returned index, so the flip lands on the
            // stored object in particleCollection. The five sprite-48 particles keep their indices
            // in water1 to water5, and the sprite-54 columns step down 29 to 30 px at a time.
            if (Game1.instance.currentLevelName == "palace_A")
            {
                pParticle myP = new pParticle();
                myP.Location = new Vector2(272 * scale + 7 * scale, 128 * scale - 8 * scale);
                myP.sheet = Game1.instance.objects32x32;
                myP.spriteSeq = 7;
                myP.perm = true;
                myP.alpha = 255;
                int myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(304 * scale + 8 * scale, 112 * scale);
                myP.spriteSeq = 8;
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;
                myP.Location = new Vector2(112 * scale + 8 * scale, 112 * scale);
                myP.spriteSeq = 9;
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                myP.Location = new Vector2(144 * scale + 10 * scale, 128 * scale - 8 * scale);
                myP.spriteSeq = 10;
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                myP.Location = new Vector2(160 * scale + 6 * scale, 128 * scale - 8 * scale);
                myP.spriteSeq = 11;
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                myP.Location = new Vector2(256 * scale + 11 * scale, 128 * scale);
                myP.spriteSeq = 12;
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                // A fresh struct resets the settings changed above before switching to the 48x48
                // sheet.
                myP = new pParticle();
                myP.Location = new Vector2(144 * scale + 10 * scale, 128 * scale);
                myP.sheet = Game1.instance.objects48x48; myP.spriteSeq = 1;
                myP.perm = true; myP.alpha = 255;
                Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(272 * scale + 6 * scale, 128 * scale);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                // This particle and the four after it are the ones Update destroys when the
                // palace_A bomb goes off.
                myP.Location = new Vector2(176 * scale + 8 * scale, 144 * scale);
                myP.sheet = Game1.instance.objects16x16;
                myP.spriteSeq = 48;
                myP.perm = true; myP.alpha = 255;
                water1 = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(192 * scale + 8 * scale, 144 * scale);
                water2 = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(208 * scale + 8 * scale, 144 * scale);
                water3 = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(224 * scale + 8 * scale, 144 * scale);
                water4 = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(240 * scale + 8 * scale, 144 * scale);
                water5 = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP = new pParticle();
                myP.Location = new Vector2(144 * scale + 1 * scale, 48 * scale + 12 * scale);
                myP.sheet = Game1.instance.objects16x16;
                myP.spriteSeq = 54;
                myP.perm = true; myP.alpha = 255;
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(144 * scale + 1 * scale, 48 * scale + 12 * scale + 29);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(144 * scale + 1 * scale, 48 * scale + 12 * scale + 59);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(144 * scale + 1 * scale, 48 * scale + 12 * scale + 89);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(144 * scale + 1 * scale, 48 * scale + 12 * scale + 119);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(144 * scale + 1 * scale, 48 * scale + 12 * scale + 149);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(144 * scale + 1 * scale, 48 * scale + 12 * scale + 179);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(176 * scale + 3 * scale, 128 * scale);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(176 * scale + 3 * scale, 128 * scale + 29);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(176 * scale + 3 * scale, 128 * scale + 59);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(176 * scale + 3 * scale, 128 * scale + 89);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(176 * scale + 3 * scale, 128 * scale + 119);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(176 * scale + 3 * scale, 128 * scale + 149);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(176 * scale + 3 * scale, 128 * scale + 179);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(176 * scale + 3 * scale, 128 * scale + 209);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(288 * scale - 1 * scale, 48 * scale + 12 * scale);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(288 * scale - 1 * scale, 48 * scale + 12 * scale + 29);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(288 * scale - 1 * scale, 48 * scale + 12 * scale + 59);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(288 * scale - 1 * scale, 48 * scale + 12 * scale + 89);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(288 * scale - 1 * scale, 48 * scale + 12 * scale + 119);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(288 * scale - 1 * scale, 48 * scale + 12 * scale + 149);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(288 * scale - 1 * scale, 48 * scale + 12 * scale + 179);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(256 * scale - 3 * scale, 128 * scale);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(256 * scale - 3 * scale, 128 * scale + 29);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(256 * scale - 3 * scale, 128 * scale + 59);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(256 * scale - 3 * scale, 128 * scale + 89);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(256 * scale - 3 * scale, 128 * scale + 119);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(256 * scale - 3 * scale, 128 * scale + 149);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(256 * scale - 3 * scale, 128 * scale + 179);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(256 * scale - 3 * scale, 128 * scale + 209);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;

                myP.Location = new Vector2(256 * scale - 3 * scale, 128 * scale + 29);
                myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;
            }

            // The big elevator starts near the bottom of dun_E. When the player enters above y 272
            // * scale, it is placed at 232 * scale instead; with scale 3, a player at y 700 is
            // above 816 and gets the elevator at 696.
            if (Game1.instance.currentLevelName == "dun_E")
            {
                oPlatform myPlatform = new oPlatform();
                myPlatform.Location = new Vector2(647, Layer.TileMap.Height * 16 * scale - 64 * scale + 24);
                if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y < 272 * scale)
                { myPlatform.Location.Y = 224 * scale + 8 * scale; }
                myPlatform.bigElevator = true;
                myElevator = Core.GameObjects.AddGameObject(ref myPlatform, Layer);
            }

            // palaceA2 repeats two of palace_A's 48x48 props, this time with sprite 5, flipping
            // the second.
            if (Game1.instance.currentLevelName == "palaceA2")
            {
                pParticle myP = new pParticle();
                myP.Location = new Vector2(144 * scale + 10 * scale, 128 * scale);
                myP.sheet = Game1.instance.objects48x48; myP.spriteSeq = 5;
                myP.perm = true; myP.alpha = 255;
                Core.GameObjects.AddGameObject(ref myP, this.Layer);

                myP.Location = new Vector2(272 * scale + 6 * scale, 128 * scale);
                int myIndex = Core.GameObjects.AddGameObject(ref myP, this.Layer);
                Game1.instance.particleCollection.GameObjectsList[myIndex].sprite.HorzFlip = true;
            }

            // Pal_H adds one 96x96 particle on layer 2 and two wheels of five platforms, centred
            // 1056 * scale px apart and turning in opposite directions. circleAngle = 180 + 360 /
            // n * j uses integer division; for n = 5 it gives 180, 252, 324, 396 and 468, spacing
            // them 72 degrees apart. A radius of 6 * scale * 16 + 8 is 296 px at scale 3.
            if (Game1.instance.currentLevelName == "Pal_H")
            {
                pParticle myP = new pParticle();
                myP.Location = new Vector2(736 * scale + 8 * scale, 140 * scale);
                myP.sheet = Game1.instance.objects96x96; myP.spriteSeq = 0;
                myP.perm = true; myP.alpha = 255;
                Core.GameObjects.AddGameObject(ref myP, Game1.instance.myLevel.Layers[2]);

                int n = 5;
                for (int j = 0; j < n; j++)
                {
                    oPlatform myPlatform = new oPlatform(); myPlatform.sheet = Game1.instance.objects48x48; myPlatform.horz = true; myPlatform.vert = true; myPlatform.spriteSeq = 4;
                    myPlatform.circleStandard = true; myPlatform.canGrab = true;
                    myPlatform.Location = new Vector2(336 * scale, 240 * scale);
                    myPlatform.cx = myPlatform.Location.X; myPlatform.cy = myPlatform.Location.Y;
                    myPlatform.circleAngleSpeed = -12 * scale; myPlatform.circleAngle = 180 + 360 / n * j;
                    myPlatform.radius = 6 * scale * 16 + 8;
                    int myIndex = Core.GameObjects.AddGameObject(ref myPlatform, Layer);
                    // The collision box is set through the returned index, on the stored object,
                    // after adding.
                    Game1.instance.platCollection.GameObjectsList[myIndex].CollisionBox = new BoundingBox2D(-20 * scale, 0, 20 * scale, 7 * scale);
                }

                for (int j = 0; j < n; j++)
                {
                    oPlatform myPlatform = new oPlatform(); myPlatform.sheet = Game1.instance.objects48x48; myPlatform.horz = true; myPlatform.vert = true; myPlatform.spriteSeq = 4;
                    myPlatform.circleStandard = true; myPlatform.canGrab = true;
                    myPlatform.Location = new Vector2(1392 * scale, 240 * scale);
                    myPlatform.cx = myPlatform.Location.X; myPlatform.cy = myPlatform.Location.Y;
                    myPlatform.circleAngleSpeed = 12 * scale; myPlatform.circleAngle = 180 + 360 / n * j;
                    myPlatform.radius = 6 * scale * 16 + 8;
                    int myIndex = Core.GameObjects.AddGameObject(ref myPlatform, Layer);
                    Game1.instance.platCollection.GameObjectsList[myIndex].CollisionBox = new BoundingBox2D(-20 * scale, 0, 20 * scale, 7 * scale);
                }
            }

            // Pal_I2 has one basket from the start, facing -1 with a 3 s snake delay.
            if (Game1.instance.currentLevelName == "Pal_I2")
            {
                oSnakeBasket myBasket = new oSnakeBasket();
                myBasket.facing = -1;
                myBasket.snakeDelay = 3;
                myBasket.Location = new Vector2(736 * scale, 80 * scale - 8 * scale);
                myBasket1 = Core.GameObjects.AddGameObject(ref myBasket, Layer);
            }

            // -1 marks Pal_I's baskets as not yet spawned; Update creates each one when its
            // trigger is met.
            if (Game1.instance.currentLevelName == "Pal_I")
            {
                myBasket1 = -1;
                myBasket2 = -1;
                myBasket3 = -1;
            }

            // Pal_K starts by drawing layer 1's objects before the tile map. Update switches this
            // as the player crosses x 38 tiles.
            if (Game1.instance.currentLevelName == "Pal_K")
            {
                Game1.instance.myLevel.Layers[1].DrawObjectsBeforeTileMap = true;
                Game1.instance.cameraCollection.GameObjectsList[0].yPlayerBottomEdge = 8;

                myBasket1 = -1;
                myBasket2 = -1;

                int n = 5;
                // The first two Pal_K wheels use chained platforms turning at 9 * scale in
                // opposite directions around centres at x 40 and 264 * scale.
                for (int j = 0; j < n; j++)
                {
                    oPlatform myPlatform = new oPlatform();
                    myPlatform.sheet = Game1.instance.objects48x48; myPlatform.horz = true; myPlatform.vert = true; myPlatform.spriteSeq = 4;
                    myPlatform.circleStandard = true; myPlatform.canGrab = true;
                    myPlatform.chainLength = 2;
                    myPlatform.Location = new Vector2(40 * scale, 400 * scale);
                    myPlatform.cx = myPlatform.Location.X; myPlatform.cy = myPlatform.Location.Y;
                    myPlatform.circleAngleSpeed = 9 * scale; myPlatform.circleAngle = 180 + 360 / n * j;
                    myPlatform.radius = 6 * scale * 16 + 8;
                    int myIndex = Core.GameObjects.AddGameObject(ref myPlatform, Layer);
                    Game1.instance.platCollection.GameObjectsList[myIndex].CollisionBox = new BoundingBox2D(-20 * scale, 0, 20 * scale, 7 * scale);
                }

                for (int j = 0; j < n; j++)
                {
                    oPlatform myPlatform = new oPlatform();
                    myPlatform.sheet = Game1.instance.objects48x48; myPlatform.horz = true; myPlatform.vert = true; myPlatform.spriteSeq = 4;
                    myPlatform.circleStandard = true; myPlatform.canGrab = true;
                    myPlatform.chainLength = 2;
                    myPlatform.Location = new Vector2(264 * scale, 240 * scale);
                    myPlatform.cx = myPlatform.Location.X; myPlatform.cy = myPlatform.Location.Y;
                    myPlatform.circleAngleSpeed = -9 * scale; myPlatform.circleAngle = 180 + 360 / n * j;
                    myPlatform.radius = 6 * scale * 16 + 8;
                    int myIndex = Core.GameObjects.AddGameObject(ref myPlatform, Layer);
                    Game1.instance.platCollection.GameObjectsList[myIndex].CollisionBox = new BoundingBox2D(-20 * scale, 0, 20 * scale, 7 * scale);
                }

                // With n = 6, the last two wheels space their platforms 60 degrees apart: 180,
                // 240, 300, 360, 420 and 480. 0.875f * 12 * scale comes to 10.5 * scale.
                n = 6;
                for (int j = 0; j < n; j++)
                {
                    oPlatform myPlatform = new oPlatform();
                    myPlatform.sheet = Game1.instance.objects48x48; myPlatform.horz = true; myPlatform.vert = true; myPlatform.spriteSeq = 4;
                    myPlatform.circleStandard = true; myPlatform.chainLength = 2; myPlatform.canGrab = true;
                    myPlatform.Location = new Vector2(816 * scale, 240 * scale);
                    myPlatform.cx = myPlatform.Location.X; myPlatform.cy = myPlatform.Location.Y;
                    myPlatform.circleAngleSpeed = 0.875f * 12 * scale; myPlatform.circleAngle = 180 + 360 / n * j;
                    myPlatform.radius = 6 * scale * 16 + 8;
                    int myIndex = Core.GameObjects.AddGameObject(ref myPlatform, Layer);
                    Game1.instance.platCollection.GameObjectsList[myIndex].CollisionBox = new BoundingBox2D(-20 * scale, 0, 20 * scale, 7 * scale);
                }

                for (int j = 0; j < n; j++)
                {
                    oPlatform myPlatform = new oPlatform();
                    myPlatform.sheet = Game1.instance.objects48x48; myPlatform.horz = true; myPlatform.vert = true; myPlatform.spriteSeq = 4;
                    myPlatform.circleStandard = true; myPlatform.chainLength = 2; myPlatform.canGrab = true;
                    myPlatform.Location = new Vector2(1256 * scale, 232 * scale);
                    myPlatform.cx = myPlatform.Location.X; myPlatform.cy = myPlatform.Location.Y;
                    myPlatform.circleAngleSpeed = -12 * scale; myPlatform.circleAngle = 180 + 360 / n * j;
                    myPlatform.radius = 6 * scale * 16 + 8;
                    int myIndex = Core.GameObjects.AddGameObject(ref myPlatform, Layer);
                    Game1.instance.platCollection.GameObjectsList[myIndex].CollisionBox = new BoundingBox2D(-20 * scale, 0, 20 * scale, 7 * scale);
                }
            }

            // dun_g2 has three chained platforms. The first two differ only in the sign of accel;
            // the third has accel 0 and wizTrap set.
            if (Game1.instance.currentLevelName == "dun_g2")
            {
                Game1.instance.cameraCollection.GameObjectsList[0].yPlayerBottomEdge = 8;

                oPlatform myPlatform = new oPlatform();
                myPlatform.sheet = Game1.instance.objects48x48; myPlatform.spriteSeq = 4;
                myPlatform.CollisionBox = new BoundingBox2D(-20 * scale, 0, 20 * scale, 7 * scale);
                myPlatform.Location = new Vector2(136 * scale, 320 * scale);
                myPlatform.chainLength = 2;
                myPlatform.standard = true;
                myPlatform.vMaxSpeed = 10 * scale;
                myPlatform.accel = -30 * scale;
                myPlatform.radius = 3 * scale;
                myPlatform.canGrab = true;
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform.Location = new Vector2(200 * scale, 320 * scale);
                myPlatform.accel = 30 * scale;
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);

                myPlatform.accel = 0;
                myPlatform.Location = new Vector2(280 * scale, 320 * scale);
                myPlatform.wizTrap = true;
                myPlatform.chainLength = 2;
                Core.GameObjects.AddGameObject(ref myPlatform, Layer);
            }

            // The shrine goes on layer 2, offset from the map's bottom-right corner by 647 px left
            // and 525 px up.
            if (Game1.instance.currentLevelName == "dun_g")
            {
                pSnakeShrine myP = new pSnakeShrine();
                myP.Location = new Vector2(Layer.TileMap.Width * 16 * scale - 647, Layer.TileMap.Height * 16 * scale - 525);

                myShrine = Core.GameObjects.AddGameObject(ref myP, Game1.instance.myLevel.Layers[2]);
            }


            // snakeScene is a cutscene with no player. The camera is set 4 tiles down, a dummy
            // snake head gets its own index as partNum, and a wizard particle is placed.
            if (Game1.instance.currentLevelName == "snakeScene")
            {
                Game1.instance.mainCamera.CameraPosition.Y = 4 * scale * 16;

                oSnakeBossDummy mySnake = new oSnakeBossDummy(); mySnake.head = true;
                mySnake.Location = new Vector2(5 * scale * 16f, 40 * scale * 16f);
                this.mySnake = Core.GameObjects.AddGameObject(ref mySnake, Layer);
                Game1.instance.snakeBossCollection.GameObjectsList[this.mySnake].partNum = this.mySnake;

                pParticle myP = new pParticle(); myP.perm = true; myP.sheet = Game1.instance.wizard;
                myP.spriteSeq = 15; myP.alpha = 255;
                myP.Location = new Vector2(19 * scale * 16, 11 * scale * 16);
                myWizard = Core.GameObjects.AddGameObject(ref myP, Layer);
            }

            // Pal_Y puts the girl at the player's entry point, 1 px higher, and the gate particle
            // at y 79 * scale. Update's escape script then moves both.
            if (Game1.instance.currentLevelName == "Pal_Y")
            {
                oGirlA myGirl = new oGirlA();
                myGirl.Location = (Game1.instance.roomExit ? Game1.instance.exitLoc : Game1.instance.enterLoc);
                myGirl.Location.Y -= 1;
                this.myGirl = Core.GameObjects.AddGameObject(ref myGirl, Layer);

                pParticle myP = new pParticle();
                myP.Location = new Vector2(400 * scale, 28 * scale + 51 * scale);
                myP.sheet = Game1.instance.objects96x96; myP.spriteSeq = 1;
                myP.perm = true; myP.alpha = 255;
                myGate = Core.GameObjects.AddGameObject(ref myP, Layer);
            }

            // Pal_Z's girl is told to board the cat through myCat, the index set when the cat was
            // re-created earlier in Initialize. That cat branch must therefore run first, with
            // storeCat set, for the index to name the cat.
            if (Game1.instance.currentLevelName == "Pal_Z")
            {
                oSnakeBoss mySnake = new oSnakeBoss(); mySnake.head = true;
                mySnake.Location = new Vector2(-150, 300);
                this.mySnake = Core.GameObjects.AddGameObject(ref mySnake, Layer);
                Game1.instance.snakeBossCollection.GameObjectsList[this.mySnake].partNum = this.mySnake;

                oGirlA myGirl = new oGirlA();
                myGirl.Location = (Game1.instance.roomExit ? Game1.instance.exitLoc : Game1.instance.enterLoc);
                myGirl.getOnCat = true;
                myGirl.myCat = myCat;
                this.myGirl = Core.GameObjects.AddGameObject(ref myGirl, Layer);
            }

            // pal_Z3 sets the first cat in catCollection running at 190 * scale as soon as the
            // room loads.
            if (Game1.instance.currentLevelName == "pal_Z3")
            {
                oGirlA myGirl = new oGirlA();
                myGirl.Location = (Game1.instance.roomExit ? Game1.instance.exitLoc : Game1.instance.enterLoc);
                myGirl.getOnCat = true;
                myGirl.myCat = myCat;
                this.myGirl = Core.GameObjects.AddGameObject(ref myGirl, Layer);

                Game1.instance.catCollection.GameObjectsList[0].hspeed = 190 * scale;
            }

            // The music block above stopped the song for room 40; here the ending theme is started
            // without looping.
            if (Game1.instance.roomNumber == 40)
            { Game1.Songs.Play(Game1.Songs.WoeEnd, false); }

            myRock = -1;
        }

        void Update()
        {
            // time is refreshed before anything else, so every block in this frame uses the same
            // step.
            time = Core.TimeElapsed;

            totalTime += time;

            // The run clock counts only while the room is not ending, the player is alive and in
            // control, the health display is on, and the level is not the pal_Z2 ending.
            if (nextLevel == false && Game1.instance.tinyBCollection.GameObjectsList[0].hp > 0 && Game1.instance.tinyBCollection.GameObjectsList[0].freezeControls == false && Game1.instance.showHealth == true && Game1.instance.currentLevelName != "pal_Z2")
            {
                Game1.instance.myGameTime += time;
            }

            // Snapshot of the player position taken before this frame's scripts run. Later blocks
            // test against it even after moving the player.
            Vector2 tBLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
            // Once the player is dead, deadTime climbs. At 1.5 s the slow fade-out starts; the
            // room-change code then sees deadTime of at least 1.0 and respawns instead of
            // advancing.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead == true)
            {
                deadTime += time;
                if (deadTime >= 1.5) { nextLevel = true; slowFadeOut = true; }
            }

            // Camera speed in px/s from this frame's move; for example, a 4 px move in 1/60 s is
            // 240 px/s. In maps wider than 27 tiles, the parallax blocks below add it to each
            // layer's own drift.
            Game1.instance.camSpeed.X = (Game1.instance.mainCamera.CameraPosition.X - Game1.instance.camOldLocation.X) / time;
            Game1.instance.camOldLocation = Game1.instance.mainCamera.CameraPosition;

            // Pal_X and dun_g2 drift three layers sideways at 40, 30 and 20 px/s, plus the camera
            // speed when the map is wide. They also slide layers 3 and 4 vertically in opposite
            // directions.
            if (Game1.instance.currentLevelName == "Pal_X" || Game1.instance.currentLevelName == "dun_g2")
            {
                Game1.instance.myLevel.Layers[8].LayerScrollRate.X = 1;
                Game1.instance.myLevel.Layers[8].LayerPosition.X += (40f + (Layer.TileMap.Width > 27 ? Game1.instance.camSpeed.X : 0f)) * time;

                Game1.instance.myLevel.Layers[9].LayerScrollRate.X = 1;
                Game1.instance.myLevel.Layers[9].LayerPosition.X += (30f + (Layer.TileMap.Width > 27 ? Game1.instance.camSpeed.X : 0f)) * time;

                Game1.instance.myLevel.Layers[10].LayerScrollRate.X = 1;
                Game1.instance.myLevel.Layers[10].LayerPosition.X += (20f + (Layer.TileMap.Width > 27 ? Game1.instance.camSpeed.X : 0f)) * time;

                Game1.instance.myLevel.Layers[3].LayerScrollRate.Y = 1;
                Game1.instance.myLevel.Layers[3].LayerPosition.Y += -100f * time;

                Game1.instance.myLevel.Layers[4].LayerScrollRate.Y = 1;
                Game1.instance.myLevel.Layers[4].LayerPosition.Y += 50f * time;
            }

            // dun_g drifts layers 11, 9 and 10 at 20, 40 and 30 px/s under the same rule.
            if (Game1.instance.currentLevelName == "dun_g")
            {
                Game1.instance.myLevel.Layers[11].LayerScrollRate.X = 1;
                Game1.instance.myLevel.Layers[11].LayerPosition.X += (20f + (Layer.TileMap.Width > 27 ? Game1.instance.camSpeed.X : 0f)) * time;

                Game1.instance.myLevel.Layers[9].LayerScrollRate.X = 1;
                Game1.instance.myLevel.Layers[9].LayerPosition.X += (40f + (Layer.TileMap.Width > 27 ? Game1.instance.camSpeed.X : 0f)) * time;

                Game1.instance.myLevel.Layers[10].LayerScrollRate.X = 1;
                Game1.instance.myLevel.Layers[10].LayerPosition.X += (30f + (Layer.TileMap.Width > 27 ? Game1.instance.camSpeed.X : 0f)) * time;
            }

            // The three Pal_Z rooms count layers back from the end, so the second- and
            // third-to-last layers drift whatever the layer count. Other rooms with at least seven
            // layers, whose fifth-to-last layer uses the Woe_CloudsMts tile set, pin that layer to
            // the camera plus 20 px per second of totalTime; Pal_J is left out.
            if (Game1.instance.currentLevelName == "Pal_Z" || Game1.instance.currentLevelName == "pal_Z2" || Game1.instance.currentLevelName == "pal_Z3")
            {
                Game1.instance.myLevel.Layers[Game1.instance.myLevel.Layers.NumberOfItems - 2].LayerScrollRate.X = 1;
                Game1.instance.myLevel.Layers[Game1.instance.myLevel.Layers.NumberOfItems - 2].LayerPosition.X += (30f + (Layer.TileMap.Width > 27 ? Game1.instance.camSpeed.X : 0f)) * time;

                Game1.instance.myLevel.Layers[Game1.instance.myLevel.Layers.NumberOfItems - 3].LayerScrollRate.X = 1;
                Game1.instance.myLevel.Layers[Game1.instance.myLevel.Layers.NumberOfItems - 3].LayerPosition.X += (20f + (Layer.TileMap.Width > 27 ? Game1.instance.camSpeed.X : 0f)) * time;
            }
            else if (Game1.instance.myLevel.Layers.NumberOfItems >= 7 && Game1.instance.myLevel.Layers[Game1.instance.myLevel.Layers.NumberOfItems - 5].TileMap.TileSet == Core.TileSets["Woe_CloudsMts"] && Game1.instance.currentLevelName != "Pal_J")
            {
                Game1.instance.myLevel.Layers[Game1.instance.myLevel.Layers.NumberOfItems - 5].LayerScrollRate.X = 1;
                Game1.instance.myLevel.Layers[Game1.instance.myLevel.Layers.NumberOfItems - 5].LayerPosition.X = Game1.instance.mainCamera.CameraPosition.X + 20f * totalTime;
            }

            // Woe_A's opening camera sinks at 30 * scale px/s and is clamped to stop exactly at
            // 565.
            if (Game1.instance.currentLevelName == "Woe_A" && Game1.instance.mainCamera.CameraPosition.Y < 565)
            {
                Game1.instance.mainCamera.CameraPosition.Y += 30 * scale * time;
                if (Game1.instance.mainCamera.CameraPosition.Y > 565)
                { Game1.instance.mainCamera.CameraPosition.Y = 565; }
            }

            // The opening room, and pal_Z2 while enterFade is set, fade in over about 2 s. alpha =
            // 1 - sin(clamp(0.5 t) * pi / 2), which is about 0.29 at t = 1 and 0 at t = 2.
            // Reaching 0 also clears woeBegin, which ends the opening state.
            if (Game1.instance.woeBegin == true || (Game1.instance.currentLevelName == "pal_Z2" && enterFade == true))
            {
                fadeTime += time;
                Game1.instance.fullScreenAlpha = 1 - (float)Math.Sin(MathHelper.Clamp(fadeTime * 0.5f, 0f, 1f) * (Math.PI / 2));
                if (Game1.instance.fullScreenAlpha <= 0)
                { enterFade = false; fadeTime = 0; Game1.instance.woeBegin = false; }
            }

            // dun_A intro: the camera sinks at 30 * scale px/s until it is 200 * scale px above
            // the map bottom. handyTimer is then set to -10; the handyTimer == 0 test stops it
            // from being set again.
            if (Game1.instance.currentLevelName == "dun_A" && Game1.instance.dunBegin == true)
            {
                if (Game1.instance.mainCamera.CameraPosition.Y < Layer.TileMap.Height * 16 * scale - 200f * scale)
                {
                    Game1.instance.mainCamera.CameraPosition.Y += 30 * scale * time;
                    if (Game1.instance.mainCamera.CameraPosition.Y > Layer.TileMap.Height * 16 * scale)
                    {
                        Game1.instance.mainCamera.CameraPosition.Y = Layer.TileMap.Height * 16 * scale;

                    }
                }
                else
                {
                    if (Game1.instance.dunBegin == true && handyTimer == 0)
                    { handyTimer = -10; }
                }

                // handyTimer counts up from -10. When it passes -8, two seconds later, the
                // particle runs animation 6 and is thrown up at 100 * scale px/s under 500 * scale
                // gravity. handyTimer then jumps to 20, so this fires only once.
                if (handyTimer < 0)
                {
                    handyTimer += time;
                    if (handyTimer >= -8 && handyTimer < 20)
                    {
                        handyTimer = 10;
                        Game1.instance.particleCollection.GameObjectsList[myDeadTiny].sprite.RunAnimation(6);
                        Game1.instance.particleCollection.GameObjectsList[myDeadTiny].vspeed = -100 * scale;
                        Game1.instance.particleCollection.GameObjectsList[myDeadTiny].gravity = 500 * scale;
                        handyTimer = 20;
                    }
                }

                // When that animation ends, the particle is destroyed and a real player replaces
                // it at the same location and vertical speed. dunBegin is cleared and the dungeon
                // song starts, so later loads of dun_A take the normal entry.
                if (handyTimer >= 20 && Game1.instance.particleCollection.GameObjectsList[myDeadTiny].sprite.IsAnimating() == false)
                {
                    Game1.instance.particleCollection.GameObjectsList[myDeadTiny].Destroy = true;
                    Game1.instance.ScoreDisplay(true, true, true, false);
                    oTinyB myTinyB = new oTinyB();
                    myTinyB.Location = Game1.instance.particleCollection.GameObjectsList[myDeadTiny].Location;
                    myTinyB.hp = Game1.instance.storeHp;
                    Game1.instance.cameraCollection.GameObjectsList[0].camFocus = true;
                    myTinyB.vspeed = Game1.instance.particleCollection.GameObjectsList[myDeadTiny].vspeed;
                    Core.GameObjects.AddGameObject(ref myTinyB, Layer);
                    Game1.instance.tinyBCollection.GameObjectsList[0].sprite.RunAnimation(6);

                    Game1.instance.dunBegin = false;
                    Game1.Songs.myBGM = Game1.Songs.Dungeon;
                    Game1.Songs.Play(Game1.Songs.Dungeon);
                }

                // The intro's own fade-in uses factor 0.6, taking about 1.67 s, and runs only once
                // thanks to dungeonFade.
                if (dungeonFade == false)
                {
                    fadeTime += time;
                    Game1.instance.fullScreenAlpha = 1 - (float)Math.Sin(MathHelper.Clamp(fadeTime * 0.6f, 0f, 1f) * (Math.PI / 2));
                    if (Game1.instance.fullScreenAlpha <= 0)
                    { dungeonFade = true; fadeTime = 0; }
                }
            }

            // Ordinary entry fade: factor 3, so the screen clears in a third of a second.
            if (enterFade == true)
            {
                fadeTime += time;
                Game1.instance.fullScreenAlpha = 1 - (float)Math.Sin(MathHelper.Clamp(fadeTime * 3f, 0f, 1f) * (Math.PI / 2));
                if (Game1.instance.fullScreenAlpha <= 0)
                { enterFade = false; fadeTime = 0; }
            }

            // Exit fade: alpha rises along a sine, taking 1/7 s normally or 2/3 s with
            // slowFadeOut. When music is set to fade on exit, the song stop is requested every
            // frame, and the room change waits for SongVolume to reach 0 as well as for alpha to
            // reach 1.
            if (nextLevel == true)
            {
                if (Game1.instance.fadeMusicOnExit == true) { Game1.Songs.Stop(2); }

                fadeTime += time;
                Game1.instance.fullScreenAlpha = 0 + (float)Math.Sin(MathHelper.Clamp(fadeTime * (slowFadeOut == true ? 1.5f : 7f), 0f, 1f) * (Math.PI / 2));
                if (Game1.instance.fullScreenAlpha >= 1)
                {
                    if (Game1.instance.fadeMusicOnExit == false || (Game1.instance.fadeMusicOnExit == true &&
                    (MasterVolume.SongVolume <= 0)))
                    {
                        Game1.instance.fadeMusicOnExit = false;

                        fadeTime = 0;

                        // Leaving the hall or finishing the pal_Z2 ending leaves the Woe chain
                        // entirely by loading Dest. The immediate return keeps the rest of this
                        // frame from touching the old room.
                        if (Game1.instance.hall == true)
                        {
                            Game1.instance.hall = false;

                            Game1.instance.ScoreDisplay(false, false, false, false);
                            Game1.instance.skipToTitle = true;
                            Game1.instance.treeOfWoe = false;
                            Game1.instance.xanadu = false;
                            Game1.instance.LoadLevel("Dest");
                            return;
                        }
                        if (Game1.instance.currentLevelName == "pal_Z2")
                        {
                            Game1.instance.ScoreDisplay(false, false, false, false);
                            Game1.instance.skipToTitle = true;
                            Game1.instance.treeOfWoe = false;
                            Game1.instance.drawEnd = false;
                            Game1.instance.LoadLevel("Dest");
                            return;
                        }

                        // A death under 1 s old here means a normal exit: roomExit moves one room
                        // forward, otherwise one room back, and the checkpoint, diamond, respawn
                        // and boss-point carry-overs are cleared. A death respawns in the same
                        // room with full hp, no speed and a one-scale lift, and removes this
                        // room's boss points from the score.
                        if (deadTime < 1.0f)
                        {
                            if (Game1.instance.roomExit) { Game1.instance.roomNumber += 1; }
                            else { Game1.instance.roomNumber -= 1; }
                            Game1.instance.woeCheckPointLocation = new Vector2(0, 0);
                            Game1.instance.gotDiamond = false;
                            Game1.instance.playerRespawn = false;
                            Game1.instance.bossPoints = 0;
                        }
                        else
                        {
                            Game1.instance.storeHp = Game1.instance.tinyBCollection.GameObjectsList[0].hpMax;
                            Game1.instance.exitHeight = 1 * scale;
                            Game1.instance.storeVspeed = 0;
                            Game1.instance.storeHspeed = 0;
                            Game1.instance.playerRespawn = true;
                            Game1.instance.deaths++;

                            Game1.instance.currentScore -= Game1.instance.bossPoints;
                            Game1.instance.bossPoints = 0;
                        }

                        // Clamps a forward move past the last entry: from room 40, 41 becomes 40.
                        // The return ends this frame right after LoadLevel.
                        if (Game1.instance.roomNumber >= Game1.instance.roomList.Length) { Game1.instance.roomNumber = Game1.instance.roomList.Length - 1; }
                        Game1.instance.LoadLevel(Game1.instance.roomList[Game1.instance.roomNumber]);
                        return;
                    }
                }
            }

            #region bonusRooms
            // With cheats on, W forces a forward exit and Q a backward one (not from room 0), both
            // carrying vertical speed and hp; P refills hp. The nextLevel test stops a held key
            // from firing again during the fade.
            KeyboardState state = Keyboard.GetState(PlayerIndex.One);
            if (state.IsKeyDown(Keys.W) == true && nextLevel == false && Game1.instance.cheats == true)
            {
                if (Game1.instance.woeBegin == true) { Game1.instance.woeBegin = false; }
                Game1.instance.roomExit = true;
                Game1.instance.storeVspeed = Game1.instance.tinyBCollection.GameObjectsList[0].vspeed;
                Game1.instance.storeHp = Game1.instance.tinyBCollection.GameObjectsList[0].hp;
                nextLevel = true;
            }

            state = Keyboard.GetState(PlayerIndex.One);
            if (state.IsKeyDown(Keys.Q) == true && nextLevel == false && Game1.instance.roomNumber != 0 && Game1.instance.cheats == true)
            {
                Game1.instance.roomExit = false;
                Game1.instance.storeVspeed = Game1.instance.tinyBCollection.GameObjectsList[0].vspeed;
                Game1.instance.storeHp = Game1.instance.tinyBCollection.GameObjectsList[0].hp;
                nextLevel = true;
            }

            if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.P) == true && Game1.instance.cheats == true)
            {
                Game1.instance.tinyBCollection.GameObjectsList[0].hp = Game1.instance.tinyBCollection.GameObjectsList[0].hpMax;
            }
            #endregion

            // Woe_H boss arena in the last 17 tiles. Boss music plays while both the boss and the
            // player are alive, and the music stops over a quarter second once the boss dies. The
            // camera is locked onto a point 12 tiles from the right edge, and the boss is
            // activated once the camera has scrolled far enough right.
            if (Game1.instance.currentLevelName == "Woe_H" && Game1.instance.tinyBCollection.GameObjectsList[0].Location.X >=
                (Layer.TileMap.Width * 16 * scale) - 17 * 16 * scale)
            {
                if (Game1.Songs.CurrentSong != Game1.Songs.BossWall && Game1.instance.wallBossCollection.GameObjectsList[0].dead == false
                    && Game1.instance.tinyBCollection.GameObjectsList[0].dead == false)
                { Game1.Songs.QuickTransition(Game1.Songs.BossWall, true, 1); }

                if (Game1.instance.wallBossCollection.GameObjectsList[0].dead == true) { Game1.Songs.Stop(0.25f); }

                Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
                Game1.instance.cameraCollection.GameObjectsList[0].camTarget = new Vector2(((Layer.TileMap.Width - 12) * 16 * scale),
                    Game1.instance.wallBossCollection.GameObjectsList[0].Location.Y - 4 * 16 * scale);
                Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = (150);

                if (Game1.instance.mainCamera.CameraPosition.X >= (Layer.TileMap.Width * 16 * scale) - 26 * 16 * scale - 11 * scale)
                { Game1.instance.wallBossCollection.GameObjectsList[0].active = true; }
            }

            // Court_2 cutscene. In the last 23 tiles, above y 12 tiles, the player loses control;
            // the inputs are cleared once, on the first frozen frame. The camera pans to the right
            // edge, and the player is walked right until 18 tiles from the edge plus 24 px.
            if (Game1.instance.currentLevelName == "Court_2")
            {
                if (tBLoc.X >= (Layer.TileMap.Width * 16 * scale) - 23 * 16 * scale && tBLoc.Y < 12 * 16 * scale)
                {
                    if (Game1.instance.tinyBCollection.GameObjectsList[0].freezeControls == false)
                    {
                        Game1.instance.tinyBCollection.GameObjectsList[0].left = false;
                        Game1.instance.tinyBCollection.GameObjectsList[0].jumpButton = false;
                        Game1.instance.tinyBCollection.GameObjectsList[0].attackButton = false;
                        Game1.instance.tinyBCollection.GameObjectsList[0].right = false;

                    }

                    Game1.instance.tinyBCollection.GameObjectsList[0].freezeControls = true;
                    Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
                    Game1.instance.cameraCollection.GameObjectsList[0].camTarget = new Vector2(Layer.TileMap.Width * 16 * scale, 128 * scale);
                    Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = (200);
                    if (tBLoc.X < (Layer.TileMap.Width * 16 * scale) - 18 * 16 * scale + 24)
                    {
                        Game1.instance.tinyBCollection.GameObjectsList[0].right = true;
                    }
                    else { Game1.instance.tinyBCollection.GameObjectsList[0].right = false; }
                }

                // handyTimer runs while the player is frozen. After 0.5 s the music stops. Between
                // 4 and 5 s the two sounds and two animations play once, because handyTimer jumps
                // to 5. After 7 s the room exits forward with dunBegin set and no cat, which makes
                // dun_A play its intro.
                if (Game1.instance.tinyBCollection.GameObjectsList[0].freezeControls == true)
                {
                    handyTimer += time;

                    if (handyTimer > 0.5f) { Game1.Songs.Stop(0.25f); }

                    if (handyTimer > 4f && handyTimer < 5f)
                    {
                        Game1.SFX.Play(Game1.SFX.dirtLaugh);
                        Game1.SFX.Play(Game1.SFX.fallDownHole);
                        handyTimer = 5;
                        Game1.instance.particleCollection.GameObjectsList[myDirtmaster].sprite.RunAnimation(1);
                        Game1.instance.particleCollection.GameObjectsList[myWizard].sprite.RunAnimation(8);
                    }

                    if (handyTimer > 7f)
                    {
                        Game1.instance.roomExit = true;
                        Game1.instance.exitHeight = 5 * 1;
                        Game1.instance.storeVspeed = 0;
                        Game1.instance.storeCat = false;
                        Game1.instance.storeHp = Game1.instance.tinyBCollection.GameObjectsList[0].hp;
                        nextLevel = true;
                        Game1.instance.dunBegin = true;
                    }
                }
            }

            // palaceA2 drips alternate between the left and right points. The toggle flips before
            // each drop, and the next drop comes 1 to 1.75 s later.
            if (Game1.instance.currentLevelName == "palaceA2")
            {
                handyTimer -= time;
                if (handyTimer <= 0)
                {
                    handyTrigger1 = !handyTrigger1;
                    pDrip myD = new pDrip();
                    myD.Location = new Vector2(handyTrigger1 ? 144 * scale + 2 * scale : 288 * scale - 2 * scale,
                        48 * scale + 8 * scale);
                    myD.sheet = Game1.instance.objects16x16;
                    myD.spriteSeq = 52;
                    myD.vspeed = 100 * scale;
                    Core.GameObjects.AddGameObject(ref myD, Layer);
                    handyTimer = Core.RandomFloat(1f, 1.75f);
                }
            }

            // palace_A intro. Every threshold test is >=, so on each frame the last satisfied line
            // wins. At t = 2.5 s, the 1.25 s line sets the flip and the 2.25 s line clears it,
            // leaving no flip. From 3.75 s, idleTime is held at 8 with no flip.
            if (Game1.instance.currentLevelName == "palace_A" && Game1.instance.dunBegin == true)
            {
                handyTimer += time;

                if (handyTimer >= 1.25f) { Game1.instance.tinyBCollection.GameObjectsList[0].sprite.HorzFlip = true; }
                if (handyTimer >= 2.25f) { Game1.instance.tinyBCollection.GameObjectsList[0].sprite.HorzFlip = false; }
                if (handyTimer >= 3.25f) { Game1.instance.tinyBCollection.GameObjectsList[0].sprite.HorzFlip = true; }
                if (handyTimer >= 3.75f) { Game1.instance.tinyBCollection.GameObjectsList[0].idleTime = 8; Game1.instance.tinyBCollection.GameObjectsList[0].sprite.HorzFlip = false; }

                // At 5 s, six rising particles with alphaDecay 200 appear once, above props placed
                // in Initialize.
                if (handyTimer > 5 && handyTrigger3 == false)
                {
                    handyTrigger3 = true;
                    pParticle myP = new pParticle();
                    myP.Location = new Vector2(304 * scale + 8 * scale, 112 * scale - 12 * scale);
                    myP.sheet = Game1.instance.objects16x16;
                    myP.spriteSeq = 63;
                    myP.perm = true; myP.alpha = 255; myP.alphaDecay = 200;
                    myP.vspeed = -20 * scale;

                    Core.GameObjects.AddGameObject(ref myP, Layer);

                    myP.Location = new Vector2(112 * scale + 8 * scale, 112 * scale - 3 * 6 * scale);
                    Core.GameObjects.AddGameObject(ref myP, Layer);

                    myP.Location = new Vector2(144 * scale + 10 * scale, 128 * scale - 8 * scale - 11 * 2 * scale);
                    Core.GameObjects.AddGameObject(ref myP, Layer);

                    myP.Location = new Vector2(160 * scale + 6 * scale, 128 * scale - 8 * scale - 6 * 2 * scale);
                    Core.GameObjects.AddGameObject(ref myP, Layer);

                    myP.Location = new Vector2(256 * scale + 11 * scale, 128 * scale - 10 * 2 * scale);
                    Core.GameObjects.AddGameObject(ref myP, Layer);

                    myP.Location = new Vector2(272 * scale + 7 * scale, 128 * scale - 8 * scale - 10 * 2 * scale);
                    Core.GameObjects.AddGameObject(ref myP, Layer);
                }

                // At 6 s, one unbouncy bomb is dropped once from x 680 at the top edge, and its
                // index goes to myBomb.
                if (handyTimer >= 6 && handyTrigger2 == false)
                {
                    handyTrigger2 = true;

                    oBomb myBomb = new oBomb();
                    myBomb.directType = false;
                    myBomb.Location.X = 680;
                    myBomb.Location.Y = 0;
                    myBomb.vspeed = 0;
                    myBomb.unbouncy = true;
                    this.myBomb = Core.GameObjects.AddGameObject(ref myBomb, Layer);
                }

                // When the bomb is destroyed, the scene reacts once: the ambience stops and the
                // player is knocked up with hit set. The five water particles are destroyed, and 5
                // columns of 15 random particles (sprites 50 to 53) spread across tiles 11.5 to
                // 15.5 at row 9.
                if (Game1.instance.bombCollection.GameObjectsList[myBomb].Destroy == true && handyTrigger1 == false)
                {
                    Game1.SFX.StopLoopingSound(ref Game1.instance.ambient);
                    Game1.instance.tinyBCollection.GameObjectsList[0].idleTime = 0;
                    Game1.instance.tinyBCollection.GameObjectsList[0].hit = true;
                    Game1.instance.tinyBCollection.GameObjectsList[0].vspeed = -50 * scale;
                    handyTrigger1 = true;

                    Game1.instance.particleCollection.GameObjectsList[water1].Destroy = true;
                    Game1.instance.particleCollection.GameObjectsList[water2].Destroy = true;
                    Game1.instance.particleCollection.GameObjectsList[water3].Destroy = true;
                    Game1.instance.particleCollection.GameObjectsList[water4].Destroy = true;
                    Game1.instance.particleCollection.GameObjectsList[water5].Destroy = true;

                    for (int i = 0; i < 5; i++)
                    {
                        for (int j = 0; j < 15; j++)
                        {
                            pParticle myP = new pParticle();
                            myP.Location = new Vector2((11 + 0.5f + i) * 16 * scale + Core.RandomFloat(-8, 8) * scale,
                                9 * 16 * scale + Core.RandomFloat(-3, 2) * scale);
                            myP.sheet = Game1.instance.objects16x16;
                            myP.spriteSeq = 50 + (int)Core.RandomFloat(0.00f, 3.99f);
                            myP.vspeed = Core.RandomFloat(-40 * scale, -20 * scale);
                            myP.gravity = 500 * scale;
                            myP.alpha = 300;
                            myP.alphaDecay = Core.RandomFloatRange(200, 250);
                            Core.GameObjects.AddGameObject(ref myP, Layer);
                        }
                    }
                }

                // Falling out of the bottom of palace_A exits forward with a 5 px lift and the
                // current hp.
                if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y >= Layer.TileMap.Height * 16 * scale - 1)
                {
                    Game1.instance.roomExit = true;
                    Game1.instance.exitHeight = 5 * 1;
                    Game1.instance.storeVspeed = 0;
                    Game1.instance.storeHp = Game1.instance.tinyBCollection.GameObjectsList[0].hp;
                    nextLevel = true;
                }
            }

            // dun_A drips fall from the top at a random x between 320 and 432 * scale every 1.75
            // to 2.25 s, picking sprite 52 or 53 at even odds.
            if (Game1.instance.currentLevelName == "dun_A")
            {
                handyTimer2 -= time;
                if (handyTimer2 <= 0)
                {
                    pDrip myD = new pDrip();
                    myD.Location = new Vector2(Core.RandomFloat(320 * scale, 432 * scale), 0);
                    myD.sheet = Game1.instance.objects16x16;
                    myD.spriteSeq = Core.RandomChance(50f) ? 52 : 53;
                    Core.GameObjects.AddGameObject(ref myD, Layer);
                    handyTimer2 = Core.RandomFloat(1.75f, 2.25f);
                }
            }

            // dun_A2 sends a bat every 1.25 s while the player's x is between 108 * 16 px and 36 *
            // 16 px short of the map end. These bounds use 16 px without scale and compare against
            // Width * 3 * 16.
            if (Game1.instance.currentLevelName == "dun_A2")
            {
                batDelay = 1.25f;
                batRad = 72;
                batSpeed = 70 * scale;
                batAngleSpeed = 90 * scale;
                batTime += time;

                if (batTime >= batDelay && tBLoc.X >= 108 * 16 && tBLoc.X <=
                    Layer.TileMap.Width * 3 * 16 - 36 * 16)
                {
                    oBat myBat = new oBat();
                    myBat.facing = -1;
                    // facing is -1, so the spawn X is the view's right edge (camera X plus 1280)
                    // plus 32 * scale, one tile above the player.
                    myBat.Location = new Vector2(myBat.facing == 1 ? Game1.instance.mainCamera.CameraPosition.X -
                        32 * scale : Game1.instance.mainCamera.CameraPosition.X + 1280 + 32 * scale,
                        Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y - 1 * 16 * scale);
                    myBat.radius = batRad;
                    myBat.circleAngleSpeed = batAngleSpeed;
                    myBat.moveSpeed = batSpeed;
                    Core.GameObjects.AddGameObject(ref myBat, Layer);
                    batTime = 0;
                }
            }

            // dun_B uses a 2 s delay and a fixed height of 10 tiles, between x 231 * 16 and 24 *
            // 16 short of the map end.
            if (Game1.instance.currentLevelName == "dun_B")
            {
                batDelay = 2f;
                batRad = 72;
                batSpeed = 70 * scale;
                batAngleSpeed = 90 * scale;
                batTime += time;

                if (batTime >= batDelay && tBLoc.X >= 231 * 16 && tBLoc.X <=
                    Layer.TileMap.Width * 3 * 16 - 24 * 16)
                {
                    oBat myBat = new oBat();
                    myBat.facing = -1;
                    myBat.Location = new Vector2(myBat.facing == 1 ? Game1.instance.mainCamera.CameraPosition.X -
                        32 * scale : Game1.instance.mainCamera.CameraPosition.X + 1280 + 32 * scale, 10 * 16 * scale);
                    myBat.radius = batRad;
                    myBat.circleAngleSpeed = batAngleSpeed;
                    myBat.moveSpeed = batSpeed;
                    Core.GameObjects.AddGameObject(ref myBat, Layer);
                    batTime = 0;
                }
            }


            // dun_C counts down, so the first wave comes on the first frame. Each wave has one bat
            // from the left at y 400 * scale and one from the right at 16 tiles, circling the
            // other way. A third comes from the left at 10 tiles once the player has left the
            // top-left corner.
            if (Game1.instance.currentLevelName == "dun_C")
            {
                batDelay = 2f;
                batRad = 72;
                batSpeed = 60 * scale;
                batAngleSpeed = 90f * scale;
                batTime -= time;

                if (batTime <= 0)
                {
                    oBat myBat = new oBat();
                    myBat.radius = batRad;
                    myBat.circleAngleSpeed = batAngleSpeed;
                    myBat.moveSpeed = batSpeed;
                    myBat.facing = 1;
                    myBat.Location = new Vector2(-32 * scale, 400 * scale);
                    Core.GameObjects.AddGameObject(ref myBat, Layer);

                    myBat.facing = -1;
                    myBat.Location = new Vector2(1280 + 32 * scale, 16 * 16 * scale);
                    myBat.circleAngleSpeed = -batAngleSpeed;
                    Core.GameObjects.AddGameObject(ref myBat, Layer);

                    myBat.facing = 1;
                    myBat.Location = new Vector2(-32 * scale, 10 * 16 * scale);
                    if (tBLoc.X > 4 * 16 * scale || tBLoc.Y > 12 * 16 * scale) { Core.GameObjects.AddGameObject(ref myBat, Layer); }

                    batTime = batDelay;
                }
            }

            // dun_D2 drops two giants once, at x 96 and 336 * scale, when the player reaches tile
            // 19 or further left.
            if (Game1.instance.currentLevelName == "dun_D2")
            {
                if (tBLoc.X <= 19 * 16 * scale && handyTrigger1 == false)
                {
                    handyTrigger1 = true;
                    oGiant myGiant = new oGiant();
                    myGiant.Location = new Vector2(96 * scale, 0);
                    Core.GameObjects.AddGameObject(ref myGiant, Layer);

                    myGiant.Location = new Vector2(336 * scale, 0);
                    Core.GameObjects.AddGameObject(ref myGiant, Layer);
                }
            }

            // dun_F boss. Once the player is below 17 tiles, the dirtmaster is created once,
            // guarded by the -1 test. Its music plays until deathBombs is set, and until then the
            // camera is held on a fixed point; after that it follows the player again.
            if (Game1.instance.currentLevelName == "dun_F")
            {
                if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y >= 17 * 16 * scale)
                {
                    if (myDirtmaster == -1)
                    {
                        oDirtmaster myDirt = new oDirtmaster();
                        myDirt.Location = new Vector2(12 * 16 * scale, 1 * 16 * scale);
                        myDirt.origin = new Vector2(19 * 16 * scale, 19 * 16 * scale);
                        myDirtmaster = Core.GameObjects.AddGameObject(ref myDirt, Layer);
                    }

                    if (Game1.Songs.CurrentSong != Game1.Songs.Dirtmaster && Game1.instance.tinyBCollection.GameObjectsList[0].dead == false && Game1.instance.dirtmasterCollection.GameObjectsList[myDirtmaster].deathBombs == false)
                    { Game1.Songs.QuickTransition(Game1.Songs.Dirtmaster, true, 1); }

                    if (Game1.instance.dirtmasterCollection.GameObjectsList[myDirtmaster].deathBombs == true)
                    { Game1.Songs.Stop(0.5f); Game1.instance.cameraCollection.GameObjectsList[0].camFocus = true; }
                    else
                    {
                        Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
                        Game1.instance.cameraCollection.GameObjectsList[0].camTarget = new Vector2(19 * 16 * scale, 16 * 16 * scale + 8 * scale);
                        Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 100 * scale;
                    }
                }
            }

            // dun_E elevator music: AfterElevator once the elevator is at or above 14.5 tiles plus
            // 8 * scale, otherwise Elevator while it is active. Both apply only while the room is
            // not ending and the player has hp.
            if (Game1.instance.currentLevelName == "dun_E")
            {
                if (Game1.instance.platCollection.GameObjectsList[myElevator].Location.Y <= (14.5 * 16 * scale + 8 * scale) && Game1.Songs.CurrentSong != Game1.Songs.AfterElevator && nextLevel == false && Game1.instance.tinyBCollection.GameObjectsList[0].hp > 0)
                { Game1.Songs.QuickTransition(Game1.Songs.AfterElevator, true, 0.5f); }
                else if (Game1.instance.platCollection.GameObjectsList[myElevator].active == true && Game1.Songs.CurrentSong != Game1.Songs.Elevator && nextLevel == false && Game1.instance.tinyBCollection.GameObjectsList[0].hp > 0)
                {
                    Game1.Songs.Play(Game1.Songs.Elevator, false);
                }

                // Bats come only while the elevator is active and the player is inside one of two
                // height bands: 127 to 152 tiles, or 25 to 69 tiles.
                bool myCheck1 = false;
                if ((tBLoc.Y < 152 * 16 * scale && tBLoc.Y > 127 * 16 * scale) || (tBLoc.Y < 69 * 16 * scale && tBLoc.Y > 25 * 16 * scale))
                {
                    if (Game1.instance.platCollection.GameObjectsList[myElevator].active == true) { myCheck1 = true; }
                }

                // Between 12 and 16 tiles the checkpoint is set, so a death there respawns at the
                // fixed point instead of the entry.
                if (tBLoc.Y < 16 * 16 * scale && tBLoc.Y > 12 * 16 * scale)
                {
                    Game1.instance.woeCheckPointLocation = new Vector2(13.50f * 16 * scale, 13.25f * 16 * scale);
                }

                batDelay = 2f;
                batRad = 72 * 1f;
                batSpeed = 100 * scale;
                batAngleSpeed = 90 * scale;

                if (myCheck1 == true)
                {
                    batTime -= time;
                    if (batTime <= 0)
                    {
                        oBat myBat = new oBat();
                        // HorzFlip set gives facing 1 and a spawn just off the left edge;
                        // otherwise the bat comes from the right. Either way it appears 5 tiles
                        // above the player.
                        myBat.facing = Game1.instance.tinyBCollection.GameObjectsList[0].sprite.HorzFlip ? 1 : -1;
                        myBat.Location = new Vector2(myBat.facing == 1 ? Game1.instance.mainCamera.CameraPosition.X -
                            32 * scale : Game1.instance.mainCamera.CameraPosition.X + 1280 + 32 * scale,
                            Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y - 5 * 16 * scale);
                        myBat.radius = batRad;
                        myBat.circleAngleSpeed = batAngleSpeed;
                        myBat.moveSpeed = batSpeed;
                        Core.GameObjects.AddGameObject(ref myBat, Layer);
                        batTime = batDelay;
                    }
                }
            }

            // Pal_B entrance: the camera is driven to the map's bottom-right corner at 1000 *
            // scale. Controls stay frozen while the player is within the first 96 * scale px
            // during the first 2 s. The Palace song starts once at 1 s, and from 1.25 s the frozen
            // player is walked right.
            if (Game1.instance.currentLevelName == "Pal_B")
            {
                handyTimer += time;
                Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
                Game1.instance.cameraCollection.GameObjectsList[0].camTarget = new Vector2(Layer.TileMap.Width * 16 * scale,
                    Layer.TileMap.Height * 16 * scale);
                Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = (1000 * scale);

                if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X <= 96 * scale && handyTimer <= 2f)
                { Game1.instance.tinyBCollection.GameObjectsList[0].freezeControls = true; }
                else { Game1.instance.tinyBCollection.GameObjectsList[0].freezeControls = false; }

                if (handyTimer >= 1f && handyTrigger1 == false)
                {
                    handyTrigger1 = true;
                    Game1.Songs.Play(Game1.Songs.Palace);
                }

                if (handyTimer >= 1.25f && Game1.instance.tinyBCollection.GameObjectsList[0].freezeControls == true)
                {
                    Game1.instance.tinyBCollection.GameObjectsList[0].right = true;
                }
            }

            // Pal_I baskets: the first appears on the first frame, the second once the player
            // reaches x 880 * scale. A pair appears once the player is 21 tiles above the bottom
            // and right of x 384 * scale; both of the pair write myBasket3, so it is no longer -1
            // and the pair is not repeated.
            if (Game1.instance.currentLevelName == "Pal_I")
            {
                if (myBasket1 == -1)
                {
                    oSnakeBasket myBasket = new oSnakeBasket();
                    myBasket.facing = -1;
                    myBasket.snakeDelay = 3;
                    myBasket.Location = new Vector2(880 * scale, Layer.TileMap.Height * 16 * scale - (5 * 16 * scale + 8 * scale));
                    myBasket1 = Core.GameObjects.AddGameObject(ref myBasket, Layer);
                }

                if (myBasket2 == -1 && tBLoc.X >= 880 * scale)
                {
                    oSnakeBasket myBasket = new oSnakeBasket();
                    myBasket.facing = 1;
                    myBasket.snakeDelay = 4f;
                    myBasket.Location = new Vector2(272 * scale, Layer.TileMap.Height * 16 * scale - 16 * 16 * scale + 8 * scale);
                    myBasket2 = Core.GameObjects.AddGameObject(ref myBasket, Layer);
                }

                if (myBasket3 == -1 && tBLoc.Y <= Layer.TileMap.Height * 16 * scale - (21 * 16 * scale) && tBLoc.X > 384 * scale)
                {
                    oSnakeBasket myBasket = new oSnakeBasket();
                    myBasket.snakeDelay = 3; myBasket.facing = 1;
                    myBasket.Location = new Vector2(528 * scale, Layer.TileMap.Height * 16 * scale - (48 * 16 * scale + 8 * scale));
                    myBasket3 = Core.GameObjects.AddGameObject(ref myBasket, Layer);

                    myBasket.facing = -1;
                    myBasket.Location = new Vector2(640 * scale, Layer.TileMap.Height * 16 * scale - (48 * 16 * scale + 8 * scale));
                    myBasket3 = Core.GameObjects.AddGameObject(ref myBasket, Layer);
                }
            }

            // Pal_K switches draw order at x 38 tiles. Its baskets appear when the player climbs
            // to 9 tiles, and to 7.5 tiles once past x 880 * scale.
            if (Game1.instance.currentLevelName == "Pal_K")
            {
                if (tBLoc.X > 38 * 16 * scale) { Game1.instance.myLevel.Layers[1].DrawObjectsBeforeTileMap = false; }
                else
                { Game1.instance.myLevel.Layers[1].DrawObjectsBeforeTileMap = true; }

                if (myBasket1 == -1 && tBLoc.Y <= 9 * 16 * scale)
                {
                    oSnakeBasket myBasket = new oSnakeBasket();
                    myBasket.facing = -1;
                    myBasket.snakeDelay = 2;
                    myBasket.Location = new Vector2(672 * scale, 5 * 16 * scale + 8 * scale);
                    myBasket1 = Core.GameObjects.AddGameObject(ref myBasket, Layer);
                }

                if (myBasket2 == -1 && tBLoc.X >= 880 * scale && tBLoc.Y <= 7.5f * 16 * scale)
                {
                    oSnakeBasket myBasket = new oSnakeBasket();
                    myBasket.facing = -1;
                    myBasket.snakeDelay = 2;
                    myBasket.Location = new Vector2(1248 * scale, 4 * 16 * scale + 8 * scale);
                    myBasket2 = Core.GameObjects.AddGameObject(ref myBasket, Layer);
                }
            }

            // Switches to PreWizard music on Pal_X, with a 0.75 s transition, unless it is already
            // playing.
            if (Game1.instance.currentLevelName == "Pal_X" && Game1.Songs.CurrentSong != Game1.Songs.PreWizard) { Game1.Songs.QuickTransition(Game1.Songs.PreWizard, true, 0.75f); }

            // dun_g wizard fight. The wizard is created once, with its own start point as origin
            // and the shrine index.
            if (Game1.instance.currentLevelName == "dun_g")
            {
                if (myWizard == -1)
                {
                    oWizard myWizard = new oWizard();
                    myWizard.Location = new Vector2(Layer.TileMap.Width * 16 * scale - 640, Layer.TileMap.Height * 16 * scale - 750);
                    myWizard.origin = myWizard.Location;
                    myWizard.myShrine = myShrine;
                    this.myWizard = Core.GameObjects.AddGameObject(ref myWizard, Layer);
                }

                // The wizard wakes when the player reaches the last 27 tiles and climbs more than
                // 11 tiles above the bottom; the ambience stops then.
                if (Game1.instance.wizardCollection.GameObjectsList[myWizard].active == false && Game1.instance.tinyBCollection.GameObjectsList[0].Location.X >= Layer.TileMap.Width * 16 * scale - 27 * 16 * scale
                    && tBLoc.Y <= Layer.TileMap.Height * 16 * scale - 11 * 16 * scale)
                {
                    Game1.instance.wizardCollection.GameObjectsList[myWizard].active = true;
                    Game1.SFX.StopLoopingSound(ref Game1.instance.ambient);
                }

                // While the wizard is awake: wizard music plays unless the fight is over or the
                // player is dead, a wall at 26.5 tiles from the edge holds the player, and the
                // camera aims halfway between player and wizard with the gap capped at 390 px. For
                // example, player y 1000 and wizard y 700 give a gap of 300 with the player lower,
                // so the target y is 850. Near the floor only the camera's X is pinned.
                if (Game1.instance.wizardCollection.GameObjectsList[myWizard].active == true)
                {
                    if (Game1.Songs.CurrentSong != Game1.Songs.Wizard && handyTrigger1 == false && Game1.instance.tinyBCollection.GameObjectsList[0].dead == false) { Game1.Songs.QuickTransition(Game1.Songs.Wizard, true, 2); }

                    if (tBLoc.X <= Layer.TileMap.Width * 16 * scale - 26.5f * 16 * scale) { Game1.instance.tinyBCollection.GameObjectsList[0].Location.X = Layer.TileMap.Width * 16 * scale - 26.5f * 16 * scale; }

                    float myDist = Math.Abs(Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y -
                        Game1.instance.wizardCollection.GameObjectsList[myWizard].Location.Y);
                    if (myDist > 390) { myDist = 390; }

                    if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y <= Layer.TileMap.Height * 16 * scale - 6 * 16 * scale
                        && Game1.instance.wizardCollection.GameObjectsList[myWizard].dead == false)
                    {
                        Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
                        Game1.instance.cameraCollection.GameObjectsList[0].camTarget = new Vector2(Layer.TileMap.Width * 16 * scale - 420,
                            Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y + ((myDist / 2f) * (Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y <
                            Game1.instance.wizardCollection.GameObjectsList[myWizard].Location.Y ? 1 : -1)));
                        Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 200 * scale;
                    }
                    else
                    {
                        Game1.instance.cameraCollection.GameObjectsList[0].camFocus = true;
                        Game1.instance.cameraCollection.GameObjectsList[0].remoteCamTargetX = true;
                        Game1.instance.cameraCollection.GameObjectsList[0].camTarget.X = Layer.TileMap.Width * 16 * scale - 420;
                        Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 250 * scale;
                    }
                }

                // After the wizard dies, the music stops and the same camera rule tracks the
                // shrine instead. handyTimer shows the door at 5 s if the shrine reports
                // readyForDoor, and opens it at 5.5 s.
                if (Game1.instance.wizardCollection.GameObjectsList[myWizard].dead == true)
                {
                    Game1.Songs.Stop(0.75f); handyTrigger1 = true;
                    handyTimer += time;
                    float myDist = Math.Abs(Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y -
                        Game1.instance.snakeShrineCollection.GameObjectsList[0].Location.Y);
                    if (myDist > 390) { myDist = 390; }

                    if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y <= Layer.TileMap.Height * 16 * scale - 6 * 16 * scale)
                    {
                        Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
                        Game1.instance.cameraCollection.GameObjectsList[0].camTarget = new Vector2(Layer.TileMap.Width * 16 * scale - 420,
                            Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y + ((myDist / 2f) *
                            (Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y < Game1.instance.snakeShrineCollection.GameObjectsList[0].Location.Y ? 1 : -1)));
                        Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 200 * scale;
                    }
                    else
                    {
                        Game1.instance.cameraCollection.GameObjectsList[0].camFocus = true;
                        Game1.instance.cameraCollection.GameObjectsList[0].remoteCamTargetX = true;
                        Game1.instance.cameraCollection.GameObjectsList[0].camTarget.X = Layer.TileMap.Width * 16 * scale - 420;
                        Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 250 * scale;
                    }
                }

                if (handyTimer > 5f && Game1.instance.snakeShrineCollection.GameObjectsList[0].readyForDoor) { Game1.instance.snakeShrineCollection.GameObjectsList[0].showDoor = true; }
                if (handyTimer > 5.50f) { Game1.instance.snakeShrineCollection.GameObjectsList[0].openDoor = true; }
            }

            // Pal_Y escape: the girl follows the player, keeping 96 px away, until she reaches x
            // 640 or the player mounts. From then on she heads for the cat.
            if (Game1.instance.currentLevelName == "Pal_Y")
            {
                if (Game1.instance.girlACollection.GameObjectsList[myGirl].Location.X <= 640)
                {
                    Game1.instance.girlACollection.GameObjectsList[myGirl].moveTarget = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
                    Game1.instance.girlACollection.GameObjectsList[myGirl].minDistFromTarget = 96;
                }

                if (Game1.instance.girlACollection.GameObjectsList[myGirl].Location.X >= 640 || Game1.instance.tinyBCollection.GameObjectsList[0].ride == true)
                {
                    Game1.instance.girlACollection.GameObjectsList[myGirl].moveTarget = Game1.instance.catCollection.GameObjectsList[myCat].Location;
                    Game1.instance.girlACollection.GameObjectsList[myGirl].minDistFromTarget = 0;
                }

                // She boards when she is within 4 * scale of the cat's x and between 4 * scale
                // above and 2 * scale below its y.
                if (Game1.instance.girlACollection.GameObjectsList[myGirl].Location.X > Game1.instance.catCollection.GameObjectsList[myCat].Location.X - 4 * scale
                    && Game1.instance.girlACollection.GameObjectsList[myGirl].Location.X < Game1.instance.catCollection.GameObjectsList[myCat].Location.X + 4 * scale
                    && Game1.instance.girlACollection.GameObjectsList[myGirl].Location.Y > Game1.instance.catCollection.GameObjectsList[myCat].Location.Y - 4 * scale
                    && Game1.instance.girlACollection.GameObjectsList[myGirl].Location.Y <= Game1.instance.catCollection.GameObjectsList[myCat].Location.Y + 2 * scale)
                {
                    Game1.instance.girlACollection.GameObjectsList[myGirl].getOnCat = true;
                    Game1.instance.girlACollection.GameObjectsList[myGirl].myCat = myCat;
                }

                // With the girl aboard and the player riding, the explosion ambience starts once
                // (null test) and a debris particle falls from a random x every 0.1 s while the
                // camera shakes. The gate rises at 50 * scale px/s to y -8 * scale. Its sound
                // starts on the first frame, while the gate is still exactly at 79 * scale, and
                // stops once the gate is up.
                if (Game1.instance.girlACollection.GameObjectsList[myGirl].getOnCat && Game1.instance.tinyBCollection.GameObjectsList[0].ride)
                {
                    if (Game1.instance.ambient == null) { Game1.instance.ambient = Game1.SFX.PlayLooping(Game1.SFX.palaceExplode, MasterVolume.SoundEffectVolume / 2); }
                    handyTimer += time;
                    if (handyTimer > 0.1f)
                    {
                        handyTimer = 0;
                        pParticle myP = new pParticle();
                        myP.Location = new Vector2(Core.RandomFloat(0, Layer.TileMap.Width * 16 * 3), 0);
                        myP.sheet = Game1.instance.objects16x16;
                        myP.spriteSeq = (int)Core.RandomFloat(37.00f, 40.99f);
                        myP.hspeed = Core.RandomFloat(-10, 10) * scale * (Core.RandomChance(50f) ? 1 : -1);
                        myP.vspeed = Core.RandomFloat(0, 0) * scale;
                        myP.gravity = 500 * scale;
                        myP.alpha = 400;
                        myP.alphaDecay = Core.RandomFloatRange(200, 300);
                        int index = Core.GameObjects.AddGameObject(ref myP, Layer);
                        Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50f);
                        Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50f);
                    }

                    Game1.instance.cameraCollection.GameObjectsList[0].camShakeH = true;
                    Game1.instance.cameraCollection.GameObjectsList[0].camShakeV = true;
                    if (Game1.instance.particleCollection.GameObjectsList[myGate].Location.Y == 28 * scale + 51 * scale)
                    { Game1.instance.door = Game1.SFX.PlayLooping(Game1.SFX.wallDoor, MasterVolume.MasterSoundEffectVolume); }
                    if (Game1.instance.particleCollection.GameObjectsList[myGate].Location.Y > -56 * scale + 48 * scale)
                    { Game1.instance.particleCollection.GameObjectsList[myGate].Location.Y -= 50 * scale * time; }
                    else { Game1.SFX.StopLoopingSound(ref Game1.instance.door); }
                }

                // The gate is solid: a player right of it and within 50 * scale vertically is put
                // back 8 * scale to its left, with the cat too if it is being ridden.
                if (tBLoc.X > Game1.instance.particleCollection.GameObjectsList[myGate].Location.X - 8 * scale && tBLoc.Y >
                    Game1.instance.particleCollection.GameObjectsList[myGate].Location.Y - 50 * scale && tBLoc.Y <
                    Game1.instance.particleCollection.GameObjectsList[myGate].Location.Y + 50 * scale)
                {
                    if (Game1.instance.tinyBCollection.GameObjectsList[0].rideCat) { Game1.instance.catCollection.GameObjectsList[myCat].Location.X = Game1.instance.particleCollection.GameObjectsList[myGate].Location.X - 8 * scale; Game1.instance.catCollection.GameObjectsList[myCat].hspeed = 0; }
                    Game1.instance.tinyBCollection.GameObjectsList[0].Location.X = Game1.instance.particleCollection.GameObjectsList[myGate].Location.X - 8 * scale;
                }
            }

            // Pal_Z chase. While the cat is ridden, the camera heads for the right end at 80 *
            // scale px/s, and the cat may not get within 50 px of the view's right edge. Falling
            // 48 px behind the left edge kills the player and hits the cat.
            if (Game1.instance.currentLevelName == "Pal_Z")
            {
                if (Game1.instance.catCollection.GameObjectsList[myCat].ride)
                {
                    Game1.instance.cameraCollection.GameObjectsList[0].remoteCamTargetX = true;
                    Game1.instance.cameraCollection.GameObjectsList[0].camTarget.X = Layer.TileMap.Width * 16 * 3;
                    Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 80 * scale;

                    if (Game1.instance.catCollection.GameObjectsList[myCat].Location.X >= Game1.instance.mainCamera.CameraPosition.X + (1280 - 50))
                    { Game1.instance.catCollection.GameObjectsList[myCat].Location.X = Game1.instance.mainCamera.CameraPosition.X + (1280 - 50); }

                    if (Game1.instance.catCollection.GameObjectsList[myCat].Location.X < Game1.instance.mainCamera.CameraPosition.X - 3 * 16)
                    {
                        Game1.instance.tinyBCollection.GameObjectsList[0].hp = 0;
                        Game1.instance.catCollection.GameObjectsList[myCat].GetHit(Vector2.Zero, Vector2.Zero);
                        Game1.instance.catCollection.GameObjectsList[myCat].runSpeed = 0;
                    }
                }

                // The cat runs at 190 * scale px/s with facing 1 and at 110 * scale otherwise.
                if (Game1.instance.catCollection.GameObjectsList[myCat].facing == 1) { Game1.instance.catCollection.GameObjectsList[myCat].runSpeed = 190 * scale; }
                else
                { Game1.instance.catCollection.GameObjectsList[myCat].runSpeed = 110 * scale; }

                // Endless chase: when the camera passes the map width in px (width * 48) minus
                // 1440, the camera, player, cat and every snake part move left by that distance
                // less 21 tiles. The drop blocks are rebuilt from every tile 18 on layer 0. For a
                // 200-tile map the limit is 8160 and the shift 7824, so a camera at 8170 lands at
                // 346.
                if (Game1.instance.mainCamera.CameraPosition.X > Layer.TileMap.Width * 16 * 3 - 1440)
                {
                    Game1.instance.mainCamera.CameraPosition.X = 21 * 16 + Game1.instance.mainCamera.CameraPosition.X - (Layer.TileMap.Width * 16 * 3 - 1440);
                    Game1.instance.tinyBCollection.GameObjectsList[0].Location.X = 21 * 16 + Game1.instance.tinyBCollection.GameObjectsList[0].Location.X - (Layer.TileMap.Width * 16 * 3 - 1440);
                    Game1.instance.catCollection.GameObjectsList[myCat].Location.X = 21 * 16 + Game1.instance.catCollection.GameObjectsList[myCat].Location.X -
                        (Layer.TileMap.Width * 16 * 3 - 1440);

                    Game1.instance.smashPillarCollection.RemoveAllOnLayer(Game1.instance.myLevel.Layers[1]);
                    Game1.instance.dropBlockCollection.RemoveAllOnLayer(Game1.instance.myLevel.Layers[1]);
                    for (int j = 0; j < Game1.instance.myLevel.Layers[0].TileMap.Height; j++)
                    {
                        for (int i = 0; i < Game1.instance.myLevel.Layers[0].TileMap.Width; i++)
                        {
                            if (Game1.instance.myLevel.Layers[0].TileMap.Map[i, j].TileID == 18)
                            {
                                oDropBlock myBlock = new oDropBlock(); myBlock.Location = new Vector2(i * 16 * scale + 8 * scale, j * 16 * scale);
                                Core.GameObjects.AddGameObject(ref myBlock, Layer);
                            }
                        }
                    }

                    snakeChaseWrap = true;
                    // Walks the snake parts from the last one on layer 0 back through each part's
                    // previous index until -1.
                    int index = Game1.instance.snakeBossCollection.LastObjectOnLayer[0].Value;
                    while (index >= 0)
                    {
                        Game1.instance.snakeBossCollection.GameObjectsList[index].snakeWrap(Layer.TileMap.Width * 16 * 3 - 1440 - 21 * 16);
                        index = Game1.instance.snakeBossCollection.GameObjectsList[index].Internal_GetPrevObjectIndex();
                    }
                }
                else { snakeChaseWrap = false; }

                // Set every frame, so a death during the chase always fades slowly.
                slowFadeOut = true;
                // Once handyTrigger1 is true, the room exits 2.5 s later with the cat stored and a
                // lift of 50 + scale px.
                if (handyTrigger1 == true)
                {
                    handyTimer += time;
                    if (handyTimer > 2.5f)
                    {
                        handyTrigger1 = false;
                        Game1.instance.storeVspeed = 0;
                        Game1.instance.exitHeight = 50;
                        Game1.instance.fromBottom = false;
                        Game1.instance.storeHp = Game1.instance.tinyBCollection.GameObjectsList[0].hp;
                        nextLevel = true;
                        Game1.instance.storeCat = true;
                        Game1.instance.exitHeight += scale;
                    }
                }
            }

            // pal_Z3 finale: past 45 tiles, the player and cat lose control and their inputs are
            // cleared. The camera pans toward 60 tiles, and once it passes 38 tiles the slow
            // fade-out begins.
            if (Game1.instance.currentLevelName == "pal_Z3" && tBLoc.X > 45 * 16 * scale)
            {
                Game1.instance.tinyBCollection.GameObjectsList[0].freezeControls = true;
                Game1.instance.catCollection.GameObjectsList[0].freezeControls = true;
                Game1.instance.tinyBCollection.GameObjectsList[0].right = false;
                Game1.instance.tinyBCollection.GameObjectsList[0].left = false;
                Game1.instance.tinyBCollection.GameObjectsList[0].attackButton = false;
                Game1.instance.tinyBCollection.GameObjectsList[0].jumpButton = false;

                if (Game1.instance.tinyBCollection.GameObjectsList[0].ride == true)
                {
                    Game1.instance.catCollection.GameObjectsList[0].hspeed = 0;
                    Game1.instance.catCollection.GameObjectsList[0].right = false;
                    Game1.instance.catCollection.GameObjectsList[0].left = false;
                    Game1.instance.catCollection.GameObjectsList[0].attackButton = false;
                    Game1.instance.tinyBCollection.GameObjectsList[0].jumpButton = false;
                }

                Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
                Game1.instance.cameraCollection.GameObjectsList[0].camTarget = new Vector2(60 * scale * 16, tBLoc.Y);
                Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = (60 * scale);

                if (Game1.instance.mainCamera.CameraPosition.X > 38 * scale * 16)
                {
                    nextLevel = true; slowFadeOut = true;
                }
            }

            // pal_Z2 ending. cLoc is a copy of the camera position; every step edits the copy, and
            // the assignment at the end of this block writes it back.
            if (Game1.instance.currentLevelName == "pal_Z2")
            {
                Vector2 cLoc = Game1.instance.mainCamera.CameraPosition;
                // Step 0 runs once: the camera goes to the left, 600 px (75 * 8) above the map
                // bottom, the two end pieces are placed, and step 1 begins in the same frame.
                if (endStep == 0)//position camera, create terrain
                {
                    handyTimer = 0.5f;
                    Game1.instance.ScoreDisplay(false, false, false, true);
                    cLoc = new Vector2(0, (float)Layer.TileMap.Height * 16 * scale - 75 * 8);
                    pParticle myP = new pParticle();
                    myP.Location = new Vector2(87 * 8 * scale, 46 * 8 * scale + 12 * scale);
                    myP.sheet = Game1.instance.endBar;
                    myP.spriteSeq = 0;
                    myP.perm = true;
                    myP.alpha = 255;
                    Core.GameObjects.AddGameObject(ref myP, Layer);

                    myP.Location = new Vector2(myP.Location.X + 5 * 7 * scale, myP.Location.Y + 5 * 7 * scale);
                    myP.sheet = Game1.instance.endCliff;
                    myP.spriteSeq = 0;
                    Core.GameObjects.AddGameObject(ref myP, Layer);

                    endStep++;
                }

                // Step 1 pans the camera right at 50 * scale px/s until 22 tiles, then moves on.
                if (endStep == 1)
                {
                    float targetCamX = 22.00f * 16 * scale;
                    if (cLoc.X < targetCamX)
                    {
                        cLoc.X += 50 * scale * time;
                        if (cLoc.X > targetCamX) { cLoc.X = targetCamX; }
                    }
                    else { endStep++; }
                }

                // Step 2 starts the rumble loop once and takes layer 4's position. It then sinks
                // that position until towerLoc.Y reaches 910, speeding up by 60 px/s each second
                // while below 30 * scale px/s.
                if (endStep == 2)
                {
                    if (handyTrigger1 == false)
                    {
                        Game1.instance.ambient = Game1.SFX.PlayLooping(Game1.SFX.palaceExplode, MasterVolume.SoundEffectVolume / 2);
                        towerLoc = Game1.instance.myLevel.Layers[4].LayerPosition;
                        handyTrigger1 = true;
                    }

                    if (towerLoc.Y < 455 * 2)
                    {
                        if (scrollSpeed < 30 * scale) { scrollSpeed += 30 * 2 * time; }
                        towerLoc.Y += scrollSpeed * time;
                        distanceSunk += scrollSpeed * time;
                        handyTimer -= time;
                        // Every 0.05 s the layer is set to the sunk position jittered by up to 4 *
                        // scale px. One particle is added on layer 4, plus three more with angle
                        // 250 to 290. Between these moments the layer keeps its last jittered
                        // position while towerLoc keeps moving.
                        if (handyTimer <= 0)
                        {
                            Game1.instance.myLevel.Layers[4].LayerPosition = new Vector2(towerLoc.X + Core.RandomFloat(-4 * scale, 4 * scale), towerLoc.Y + Core.RandomFloat(-4 * scale, 4 * scale));

                            pParticle myP = new pParticle();
                            myP.sheet = Game1.instance.objects16x16;
                            myP.spriteSeq = 34;
                            myP.Location = new Vector2(20 * 8 * scale + Core.RandomFloat(-4 * 8 * scale, 4 * 8 * scale), 22.00f * 8 * scale +
                                Core.RandomFloat(-5 * 8 * scale, 4.00f * 8 * scale));
                            myP.alpha = 255;
                            myP.dieAfterAnimating = true;
                            int index = Core.GameObjects.AddGameObject(ref myP, Game1.instance.myLevel.Layers[4]);
                            Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50f);
                            Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50f);

                            for (int i = 0; i < 3; i++)
                            {
                                myP = new pParticle();
                                myP.Location = new Vector2(20 * 8 * scale + Core.RandomFloat(-3 * 8 * scale, 3 * 8 * scale),
                                    27 * 8 * scale - distanceSunk * Game1.instance.myLevel.Layers[4].LayerScrollRate.Y);
                                myP.sheet = Game1.instance.objects16x16;
                                myP.spriteSeq = 11;
                                myP.angle = Core.RandomFloat(250, 290);
                                myP.speed = Core.RandomFloat(5, 7.5f) * 8 * scale;
                                myP.alpha = 275;
                                myP.alphaDecay = Core.RandomFloatRange(250, 350);
                                index = Core.GameObjects.AddGameObject(ref myP, Game1.instance.myLevel.Layers[4]);
                                Game1.instance.particleCollection.GameObjectsList[index].sprite.HorzFlip = Core.RandomChance(50f);
                                Game1.instance.particleCollection.GameObjectsList[index].sprite.VertFlip = Core.RandomChance(50f);
                            }

                            handyTimer = 0.05f;
                        }
                    }
                    else
                    { scrollSpeed = 0; endStep++; }

                    // Once towerLoc.Y passes 800, the rumble volume drops by 1/1.5 per second,
                    // clamped to the 0 to 1 range.
                    if (towerLoc.Y > 50 * 2 * 8 && Game1.instance.ambient != null)
                    {
                        Game1.instance.ambient.Volume = MathHelper.Clamp((Game1.instance.ambient.Volume) - time / 1.5f, 0f, 1f);
                    }
                }

                // Step 3 stops the rumble and climbs the camera to y 0. The climb speed grows by
                // 75 px/s each second and is held at 50.
                if (endStep == 3)
                {
                    if (Game1.instance.ambient != null) { Game1.SFX.StopLoopingSound(ref Game1.instance.ambient); }

                    float vPos = 0;
                    if (cLoc.Y > vPos)
                    {
                        if (scrollSpeed < 50 * scale) { scrollSpeed += 75 * time; }
                        if (scrollSpeed > 50) { scrollSpeed = 50; }

                        cLoc.Y -= scrollSpeed * time;
                        if (cLoc.Y < vPos) { cLoc.Y = vPos; }
                    }

                    // Above y 400 the end screen shows. EndScores is called while endTime is at or
                    // below 0. Once endDone is set, attack, jump or menu pick clears the save
                    // point to 0, saves, and starts the slow fade to Dest.
                    if (cLoc.Y < 400)
                    {
                        if (Game1.instance.endTime <= 0) { Game1.instance.EndScores(); }
                        Game1.instance.drawEnd = true;
                        if (Game1.instance.endDone == true)
                        {
                            if (Game1.instance.attack == true || Game1.instance.jump == true || Game1.instance.menuPick == true)
                            {
                                if (Game1.instance.menuPickHeld == false || Game1.instance.jumpHeld == false || Game1.instance.attackHeld == false)
                                {
                                    nextLevel = true; slowFadeOut = true;
                                    Game1.instance.woeSaveTime = 0;
                                    Game1.instance.woeSavePoint = 0;
                                    Game1.instance.storeCat = false;
                                    Game1.instance.GameSave(0);
                                    Game1.instance.saveTimer = 0;
                                }
                            }
                        }
                    }
                }
                Game1.instance.mainCamera.CameraPosition = cLoc;
            }

            // Woe_I ambush: once the player climbs to 31 tiles, four alert sword footmen appear on
            // row 21 at columns 3, 5, 24 and 22; the first two get facing 1. A charging footman is
            // added at column 24.5, row 7.
            if (Game1.instance.currentLevelName == "Woe_I")
            {
                if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y <= 31 * 16 * scale && woeIdone == false)
                {
                    float myX = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        if (i == 0) { myX = 3 * 16 * scale; }
                        if (i == 1) { myX = 5 * 16 * scale; }
                        if (i == 2) { myX = 24 * 16 * scale; }
                        if (i == 3) { myX = 22 * 16 * scale; }

                        oSwordFootman myEnemy = new oSwordFootman();
                        myEnemy.Location = new Vector2(myX + 2 * 4, 21 * 16 * scale);
                        myEnemy.facing = i < 2 ? 1 : -1;
                        myEnemy.alert = true;
                        Core.GameObjects.AddGameObject(ref myEnemy, Layer);
                    }

                    oFootman myFoot = new oFootman();
                    myFoot.Location = new Vector2(24 * 16 * scale + 1 * 8 * scale, 7 * 16 * scale);

                    myFoot.charger = true;
                    myFoot.facing = -1;
                    Core.GameObjects.AddGameObject(ref myFoot, Layer);

                    woeIdone = true;
                }
                // After the ambush, alert time is held at 0 every frame.
                if (woeIdone == true) { enemiesAlertTime = 0; }
            }

            // Generic bat settings, reset every frame. With bats set, one bat comes every 2 s at
            // the player's height, from the side chosen as in dun_E.
            batDelay = 2f;
            batRad = 72;
            batSpeed = 100 * scale;
            batAngleSpeed = 90 * scale;
            if (bats == true)
            {
                batTime -= time;
                if (batTime <= 0)
                {
                    oBat myBat = new oBat();
                    myBat.facing = Game1.instance.tinyBCollection.GameObjectsList[0].sprite.HorzFlip ? 1 : -1;
                    myBat.Location = new Vector2(myBat.facing == 1 ? Game1.instance.mainCamera.CameraPosition.X -
                        32 * scale : Game1.instance.mainCamera.CameraPosition.X + 1280 + 32 * scale,
                        Game1.instance.tinyBCollection.GameObjectsList[0].Location.Y);
                    myBat.radius = batRad;
                    myBat.circleAngleSpeed = batAngleSpeed;
                    myBat.moveSpeed = batSpeed;
                    Core.GameObjects.AddGameObject(ref myBat, Layer);
                    batTime = batDelay;
                }
            }
        }

        /// <summary>
        /// Counts enemiesAlertTime down by one per call, stopping at 0.
        /// </summary>
        void LateUpdate()
        {
            if (enemiesAlertTime > 0) { enemiesAlertTime--; }
        }

        /// <summary>
        /// Stops both looping sounds held in Game1.instance, so room ambience and the Pal_Y gate
        /// sound do not outlive this object.
        /// </summary>
        void Kill()
        {
            Game1.SFX.StopLoopingSound(ref Game1.instance.ambient);
            Game1.SFX.StopLoopingSound(ref Game1.instance.door);
        }

        #region IGameObject<oTreeOfWoeRules> Members
        /// <summary>
        /// Collection links: objects on one layer are chained through PrevObjectIndex, with -1
        /// ending the chain. Pal_Z's snake walk follows the same link on another type.
        /// </summary>
        int PrevObjectIndex; public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; } public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }
        public bool Destroy; public bool Internal_GetDestroy() { return Destroy; }
        /// <summary>
        /// While Teleport is set, the next UpdateWithCollisions treats the move as a jump, so no
        /// step movement is computed between the old and new positions.
        /// </summary>
        public bool Teleport; public bool Internal_GetTeleport() { return Teleport; }
        public Vector2 Location; public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public BoundingBox2D BoundingBox; public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public BoundingBox2D CollisionBox; public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }
        cGameObjectCollection<oTreeOfWoeRules> ParentCollection;
        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }
        public cLayer Layer;
        /// <summary>
        /// Layer and ParentCollection are stored before Initialize runs, because Initialize adds
        /// objects to Layer and reads its tile map. OldLocation is copied afterwards, so any
        /// position Initialize sets counts as the start point.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oTreeOfWoeRules> ParentCollection, cLayer Layer)
        { this.ParentCollection = ParentCollection; this.Layer = Layer; PrevObjectIndex = -1; Teleport = true; Initialize(); OldLocation = Location; }
        public void Internal_Kill() { Kill(); }
        Vector2 OldLocation;
        /// <summary>
        /// Rewinds to the frame's starting point, so the collision steps can replay the move from
        /// there.
        /// </summary>
        public void Internal_PrepareForCollision() { Location = OldLocation; }
        public Vector2 CollisionStepMovement;
        /// <summary>
        /// Moves by one step's share of the frame's move, as computed in
        /// Internal_UpdateWithCollisions.
        /// </summary>
        public void Internal_DoCollisionStepMovement() { Location += CollisionStepMovement; }
        /// <summary>
        /// Pushes the collision box out of solid and one-way tiles on this layer, then passes this
        /// object to the collection of each listed object type.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // World-space box: CollisionBox offset by Location.
            BoundingBox2D myColBox = new BoundingBox2D(ref CollisionBox, ref Location);
            // Tile checks run only if the collection collides with tiles, the layer has a map, and
            // the object moved this frame.
            if (ParentCollection.CollideWithTileMap == true && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap myTileMap = Layer.TileMap; cTileSet myTileSet = myTileMap.TileSet;
                int w = myTileSet.TileWidth, h = myTileSet.TileHeight; bool exitLoop = false;
                while (exitLoop == false)
                {
                    // Tile range covered by the box, clamped to the map. For example, with 16 px
                    // tiles a box from x 40 to 60 covers columns 2 and 3.
                    int leftTile = (int)myColBox.X1 / w, topTile = (int)myColBox.Y1 / h;
                    int rightTile = (int)myColBox.X2 / w, bottomTile = (int)myColBox.Y2 / h;
                    if (leftTile < 0) { leftTile = 0; } if (topTile < 0) { topTile = 0; }
                    if (rightTile >= myTileMap.Width) { rightTile = myTileMap.Width - 1; }
                    if (bottomTile >= myTileMap.Height) { bottomTile = myTileMap.Height - 1; }
                    // At most one column and one row are tested, so rows plus columns bounds the
                    // shared scratch array, which only ever grows.
                    int count = (bottomTile - topTile + 1) + (rightTile - leftTile + 1);
                    if (Core.TilesToCheck.Length < count) { Core.TilesToCheck = new Point[count]; }
                    int n = 0;
                    // Only the leading edges are tested: the right or left column for horizontal
                    // motion, and the bottom or top row for vertical motion.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int j = topTile; j <= bottomTile; j++) { Core.TilesToCheck[n++] = new Point(rightTile, j); }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int j = topTile; j <= bottomTile; j++) { Core.TilesToCheck[n++] = new Point(leftTile, j); }
                    }

                    if (CollisionStepMovement.Y > 0)
                    {
                        // When moving diagonally, the row skips the corner tile the column already
                        // holds: moving right it stops at rightTile - 1, and moving left it starts
                        // at leftTile + 1.
                        for (int i = CollisionStepMovement.X >= 0 ? leftTile : leftTile + 1;
i <= (CollisionStepMovement.X <= 0 ? rightTile : rightTile - 1); i++)
                        { Core.TilesToCheck[n++] = new Point(i, bottomTile); }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int i = CollisionStepMovement.X >= 0 ? leftTile : leftTile + 1;
i <= (CollisionStepMovement.X <= 0 ? rightTile : rightTile - 1); i++)
                        { Core.TilesToCheck[n++] = new Point(i, topTile); }
                    }

                    // The pass repeats until it finds no hit. Each hit resolves one tile, then the
                    // box is rebuilt and the scan starts over.
                    exitLoop = true;
                    for (int i = 0; i < n && exitLoop != false; i++)
                    {
                        int myX = Core.TilesToCheck[i].X; int myY = Core.TilesToCheck[i].Y;
                        if (myTileMap.Map[myX, myY].TileID != cTileMap.BLANK_TILE)
                        {
                            eTileSolidity mySolidity = myTileSet.TileList[(int)myTileMap.Map[myX, myY].TileID].Solidity;
                            if (mySolidity == eTileSolidity.Solid)
                            {
                                // Push-out distance to the tile edge on each axis, and the
                                // fraction of the step each one represents. For example, moving
                                // right 4 px with X2 at 50 against a tile at column 3 (x 48) gives
                                // xMove -2 and xTime 0.5.
                                float xMove = CollisionStepMovement.X > 0 ? -(myColBox.X2 - (myX * w)) : ((myX + 1) * w) - myColBox.X1;
                                float yMove = CollisionStepMovement.Y > 0 ? -(myColBox.Y2 - (myY * h)) : ((myY + 1) * h) - myColBox.Y1;
                                float xTime = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(xMove / CollisionStepMovement.X);
                                float yTime = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(yMove / CollisionStepMovement.Y);
                                // If the tile beside this one on the vertical side is also solid,
                                // the contact is with a wall face, so the vertical push is ruled
                                // out. In the same way, the horizontal push is ruled out against a
                                // row of solid tiles. This keeps the box from snagging on seams
                                // between tiles.
                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if (myY - 1 >= 0 && myTileMap.Map[myX, myY - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity newMySolidity = myTileSet.TileList[(int)myTileMap.Map[myX, myY - 1].TileID].Solidity;
                                            if (newMySolidity == eTileSolidity.Solid)
                                            { yTime = float.MaxValue; }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (myY + 1 < myTileMap.Height && myTileMap.Map[myX, myY + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity newMySolidity = myTileSet.TileList[(int)myTileMap.Map[myX, myY + 1].TileID].Solidity;
                                            if (newMySolidity == eTileSolidity.Solid)
                                            { yTime = float.MaxValue; }
                                        }
                                    }
                                }

                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (myX - 1 >= 0 && myTileMap.Map[myX - 1, myY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity newMySolidity = myTileSet.TileList[(int)myTileMap.Map[myX - 1, myY].TileID].Solidity;
                                            if (newMySolidity == eTileSolidity.Solid)
                                            { xTime = float.MaxValue; }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (myX + 1 < myTileMap.Width && myTileMap.Map[myX + 1, myY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity newMySolidity = myTileSet.TileList[(int)myTileMap.Map[myX + 1, myY].TileID].Solidity;
                                            if (newMySolidity == eTileSolidity.Solid)
                                            { xTime = float.MaxValue; }
                                        }
                                    }
                                }
                                // Resolves along the axis with the smaller time, then backs off by
                                // CollisionResponseBias so the box ends just clear of the tile.
                                // Setting exitLoop to false forces another pass, and break
                                // restarts the scan.
                                if (xTime < yTime) { Location.X += xMove + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias); }
                                else { Location.Y += yMove + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias); }
                                exitLoop = false;
                                break;
                            }
                            else if (mySolidity == eTileSolidity.OneWayTop)
                            {
                                // A one-way tile blocks only downward motion whose box bottom was
                                // at or above the tile top before this step. It also blocks only
                                // if the box's x, traced back along the step to the crossing
                                // point, overlaps the tile's column.
                                if (CollisionStepMovement.Y > 0 && myY == bottomTile &&
                                    myColBox.Y2 - CollisionStepMovement.Y <= (myY * h))
                                {
                                    float x = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) *
                                    (myColBox.Y2 - (myY * h));
                                    if (x + CollisionBox.X1 < (myX + 1) * w && x + CollisionBox.X2 > myX * w)
                                    { Location.Y = (myY * h) - CollisionBox.Y2 - Core.CollisionResponseBias; exitLoop = false; }
                                }
                            }
                        }
                    }
                    // Refreshes the world box after any push, so the next pass tests the corrected
                    // position.
                    myColBox.Set(ref CollisionBox, ref Location);
                }
            }

            // Object collisions are delegated to each listed type's collection, passing this
            // object by reference together with its index and layer.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type myType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[myType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
                }
            }
        }
        public void Internal_Update() { Update(); }
        public void Internal_LateUpdate() { LateUpdate(); }
        /// <summary>
        /// Keeps the frame start in OldLocation, runs the room script, and splits the move into
        /// Core.NumberOfCollisionSteps equal steps; a 12 px move with 4 steps gives 3 px per step.
        /// A teleport makes the move zero, so the steps do nothing.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location; Update();
            if (Teleport == true)
            { Teleport = false; OldLocation = Location; }
            CollisionStepMovement = (Location != OldLocation) ? (Location - OldLocation) / Core.NumberOfCollisionSteps :
            Vector2.Zero;
        }

        /// <summary>
        /// Draws nothing itself; it only sets Display.LocalLocation to this object's position.
        /// </summary>
        public void Internal_Draw() { Display.LocalLocation = Location; }
        /// <summary>
        /// This object takes no action when another object collides with it.
        /// </summary>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U> { }
        #endregion
    }
}
