/*
 * These play-through tests share one running game, handed to every test in the "Game" collection,
 * so state carries over from test to test. They press keys and wait on fields read straight from
 * Game1 and the object collections. The helpers build on each other. ToTitleMenu reaches the title
 * menu from the logo or any room. NewGame, Continue and ContinueFrom go through the menus from
 * there. WarpTo switches on the cheats and steps through rooms. Live lists the live objects of a
 * type by walking each layer's linked chain through PrevObjectIndex.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using Quail2D;
using TinyBarbarianDX;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class PlayTests
    {
        readonly RunningGame G;

        /// <summary>
        /// xUnit passes the collection fixture into the constructor, so all tests in the Game
        /// collection drive the same game instance.
        /// </summary>
        public PlayTests(RunningGame Game) { G = Game; }

        /// <summary>
        /// Every menu wait reads its flags through this property: menu, mainMenu, adventureMenu,
        /// continueMenu and menuItem on the first oDestroyerRules.
        /// </summary>
        oDestroyerRules Rules { get { return Collection<oDestroyerRules>().GameObjectsList[0]; } }

        // From wherever the game is: past the logo, or from a room through the pause menu's Quit to Title,
        // then the title intro, until the main menu is up.
        void ToTitleMenu()
        {
            if (G.Game.currentLevelName == null) G.Press("Return");      // the logo screen
            else if (G.Game.currentLevelName != "Dest")
            {
                G.Press("Escape");
                Thread.Sleep(500);
                G.Press("Up"); G.Press("Up");                            // up from Resume wraps to Quit to Title
                G.Press("Return");
            }
            // menuAlpha at 255 or more means the menu has fully appeared, so the keys sent next
            // are not lost to the fade.
            G.Until(() => G.Game.currentLevelName == "Dest" && Rules.menu && Rules.mainMenu && Rules.menuAlpha >= 255, 180, "for the title menu");
        }

        [Fact]
        public void VsTheHordeStartsItsWaves()
        {
            ToTitleMenu();
            G.Press("Down");
            G.Press("Return");
            // The menu closing and the player showing on screen mark the start of the arena.
            G.Until(() => !Rules.menu && G.Player.onScreen, 30, "for the horde arena");
            // At least one gobbo and a rules clock past 3 are taken as the first wave having
            // begun.
            G.Until(() => G.Game.gobboCollection.NumberOfObjects >= 1 && Rules.currentTime > 3, 30, "for the first wave");
            Assert.False(G.Player.dead);
        }
    
        oTinyB P { get { return G.Player; } }

        bool Standing()
        {
            // The player counts as standing when not jumping, with no vertical speed, and the tile
            // row one pixel below the collision box's bottom is solid across the box's width. The
            // final true lets one-way tops count. For example, Location.Y 100 with CollisionBox.Y2
            // 15 tests the row at 116.
            return !P.jump && P.vspeed == 0 && P.Layer.IsTileRowSolid(P.Location.Y + P.CollisionBox.Y2 + 1, P.Location.X + P.CollisionBox.X1, P.Location.X + P.CollisionBox.X2, true);
        }

        // Main menu: Adventure Mode, then "1. The Serpent Lord"; with a save point, New Game in the menu that asks.
        // Each key is held until the menu has taken it (a short press can fall between two frames of a slow machine).
        void NewGame()
        {
            ToTitleMenu();
            G.HoldUntil("Return", () => Rules.adventureMenu, 10, "for the adventure menu");
            // The pause separates the two Return holds, so one held key is not read by the next
            // menu as well.
            Thread.Sleep(400);
            G.HoldUntil("Return", () => !Rules.adventureMenu, 10, "for the Serpent Lord");
            Thread.Sleep(400);
            // New Game is the first item, so Return alone picks it. fullScreenAlpha above zero
            // marks the fade that starts the game.
            if (Rules.continueMenu) G.HoldUntil("Return", () => G.Game.fullScreenAlpha > 0, 10, "for New Game");
            G.Until(() => G.Game.currentLevelName == "Woe_A", 30, "for Woe_A");
        }

        // Tab, PageDown and Home (held together, the game takes them in that order in one frame) turn the cheats on.
        void WarpTo(int Room)
        {
            G.KeyDown("Tab"); G.KeyDown("Next");
            G.HoldUntil("Home", () => G.Game.cheats, 5, "for the cheats");
            G.KeyUp("Next"); G.KeyUp("Tab");
            while (G.Game.roomNumber != Room)                   // W a room ahead, Q (after a slow frame took W twice) back
            {
                int From = G.Game.roomNumber;
                // The helper goes forward with w while below the target and back with q while
                // above it. Going from 8 to 10, w is held until roomNumber changes, then again
                // from 9. Each change is followed by a second for the room to settle.
                G.HoldUntil(From < Room ? "w" : "q", () => G.Game.roomNumber != From, 5, "for the room after " + From);
                Thread.Sleep(1000);
            }
        }

        // The Serpent Lord's menu with a save point: New Game, Continue, Back.
        void Continue(string Room)
        {
            ToTitleMenu();
            G.HoldUntil("Return", () => Rules.adventureMenu, 10, "for the adventure menu");
            Thread.Sleep(400);
            G.HoldUntil("Return", () => Rules.continueMenu, 10, "for the continue menu");
            Thread.Sleep(400);
            // menuItem 1 is the second entry, Continue, reached with one Down.
            G.HoldUntil("Down", () => Rules.menuItem == 1, 10, "for Continue");
            Thread.Sleep(400);
            G.HoldUntil("Return", () => G.Game.fullScreenAlpha > 0, 10, "for the fade");
            G.Until(() => G.Game.currentLevelName == Room, 30, "for " + Room);
        }

        void ContinueFrom(int SavePoint, string Room)
        {
            G.Do(() => { G.Game.woeSavePoint = SavePoint; G.Game.saveGameData(); });   // the menu reads the save file
            Continue(Room);
        }

        [Fact]
        public void NewGameStandsThePlayerOnWoeAsFloor()
        {
            NewGame();
            G.Until(Standing, 10, "for the player to stand");
        }

        [Fact]
        public void WalkingToTheExitLoadsWoeA2()
        {
            NewGame();
            G.KeyDown("Right");
            try
            {
                // While Right is held, each check jumps with z whenever the player stands, which
                // carries him over obstacles on the way to the exit.
                G.Until(() => { if (Standing()) G.Press("z", 300); return G.Game.currentLevelName == "Woe_A2"; }, 90, "for Woe_A2");
            }
            finally { G.KeyUp("Right"); }
        }

        [Fact]
        public void CourtACheckpointIsSavedAndContinueLoadsIt()
        {
            NewGame();
            WarpTo(10);
            Assert.Equal(10, G.Game.roomNumber);
            Assert.Equal("Court_A", G.Game.currentLevelName);
            G.Until(() => G.Game.woeSavePoint == 1, 10, "for the checkpoint");
            // The checkpoint must appear in the saved text, not only in memory.
            Assert.Contains("woeSavePoint (int): 1", File.ReadAllText(Path.Combine(G.Data, "testhost/SavedObjects/save")));

            Continue("Court_A");
            Assert.Equal(10, G.Game.roomNumber);
        }

        [Fact]
        public void DunESavePointKeepsTimeDiamondsAndDeathsForContinue()
        {
            NewGame();
            // Setting these before the warp makes them part of what save point 3 records.
            G.Do(() => { G.Game.deaths = 3; G.Game.diamonds = 7; });
            WarpTo(20);
            Assert.Equal("dun_E", G.Game.currentLevelName);
            G.Until(() => G.Game.woeSavePoint == 3, 10, "for the save point");
            float Time = G.Game.woeSaveTime;
            Assert.True(Time > 0);

            ToTitleMenu();
            // The values are zeroed so that only Continue, reading the save, can bring them back.
            // The range on myGameTime allows up to 10 seconds to pass after loading.
            G.Do(() => { G.Game.deaths = 0; G.Game.diamonds = 0; G.Game.myGameTime = 0; });
            Continue("dun_E");
            Assert.Equal(20, G.Game.roomNumber);
            Assert.Equal(3, G.Game.deaths);
            Assert.Equal(7, G.Game.diamonds);
            Assert.InRange(G.Game.myGameTime, Time, Time + 10);
        }

        // Each room's exit (an oRoomExit that LoadLevel makes from marker 5), the player put on it, loads the next room.
        [Fact]
        public void FromPalaceATheExitsLeadOnToPalG()
        {
            NewGame();
            WarpTo(14);
            oRoomExit[] Exits = Collection<oRoomExit>().GameObjectsList;
            // Rooms 14 through 29 are each left through their exit, so the loop ends in room 30.
            for (int Room = 14; Room < 30; Room++)
            {
                Assert.Equal(Room, G.Game.roomNumber);
                G.Until(() => Live<oRoomExit>().Any(i => Exits[i].exit) && P.onScreen, 20, "for an exit");
                // The player is set 10 pixels above the first live exit flagged exit.
                G.Do(() => G.Game.tinyBCollection.GameObjectsList[0].Location = Exits[Live<oRoomExit>().First(i => Exits[i].exit)].Location - new Microsoft.Xna.Framework.Vector2(0, 10));
                G.Until(() => G.Game.roomNumber == Room + 1, 20, "for room " + (Room + 1));
            }
            Assert.Equal("Pal_G", G.Game.currentLevelName);
        }

        // Swings at a boss until his health drops, then leaves him one point (sparing the test his other hits) and
        // swings until he is down; the cheats' P keeps the player's health full meanwhile.
        void HitUntilDown(Func<bool> Swing, Func<int> Hp, Action LeaveOnePoint, string Who)
        {
            int Start = Hp();
            G.KeyDown("p");
            try
            {
                // The first drop in health shows the swings land. Only after that is the boss cut
                // to one point, and one more hit must end him.
                G.Until(() => Swing() && Hp() < Start, 90, "for " + Who + " to be hurt");
                G.Do(LeaveOnePoint);
                G.Until(() => Swing() && Hp() <= 0, 90, "for the last hit on " + Who);
            }
            finally { G.KeyUp("p"); }
        }

        [Fact]
        public void DirtmasterFightStartsTakesHitsAndEnds()
        {
            NewGame();
            WarpTo(19);
            G.Press("z");
            G.Until(Standing, 10, "for the player to stand");
            Assert.Empty(Live<oDirtmaster>());                   // he drops in when the player drops into the arena
            G.KeyDown("Right");
            // Walking right brings the dirtmaster in; exactly one live dirtmaster ends the wait.
            try { G.Until(() => Live<oDirtmaster>().Length == 1, 15, "for the dirtmaster"); }
            finally { G.KeyUp("Right"); }
            oDirtmaster[] Dirts = G.Game.dirtmasterCollection.GameObjectsList;
            // D is his slot in the collection, and Floor counts the special smash tiles before the
            // fight so their loss can be seen later.
            int D = Live<oDirtmaster>()[0], Floor = Live<oSpecialSmashTile>().Length;
            Func<bool> Swing = () =>
            {
                G.Do(() =>                                       // beside him, facing him
                {
                    Microsoft.Xna.Framework.Vector2 L = Dirts[D].Location;
                    // Past x 912 the player goes 40 pixels to his left, otherwise 40 to his right,
                    // and HorzFlip is set only on the right. For example, L.X 1000 puts the player
                    // at x 960 with HorzFlip false.
                    int Side = L.X > 912 ? -1 : 1;
                    G.Game.tinyBCollection.GameObjectsList[0].Location = new Microsoft.Xna.Framework.Vector2(L.X + Side * 40, L.Y);
                    G.Game.tinyBCollection.GameObjectsList[0].sprite.HorzFlip = Side == 1;
                });
                G.Press("x");
                return true;
            };
            HitUntilDown(Swing, () => Dirts[D].hp, () => Dirts[D].hp = 1, "the dirtmaster");
            G.Until(() => Dirts[D].deathBombs, 30, "for the death bombs");
            // Fewer live smash tiles than at the start shows that the floor broke.
            G.Until(() => Live<oSpecialSmashTile>().Length < Floor, 20, "for the bombs to break the arena floor");
        }

        [Fact]
        public void PauseMenuRestartLevelReloadsTheRoom()
        {
            NewGame();
            Func<Microsoft.Xna.Framework.Audio.SoundState> Ambient = () => G.Game.ambient.State;
            G.Until(() => Ambient() == Microsoft.Xna.Framework.Audio.SoundState.Playing, 10, "for the tree sounds");
            G.HoldUntil("Escape", () => Core.Paused, 5, "for the pause menu");
            // Pausing must pause the ambient sound, not stop it, so that Resume can play it on.
            Assert.Equal(Microsoft.Xna.Framework.Audio.SoundState.Paused, Ambient());
            Thread.Sleep(500);
            G.HoldUntil("Return", () => !Core.Paused, 5, "for Resume");
            Assert.Equal(Microsoft.Xna.Framework.Audio.SoundState.Playing, Ambient());   // Resume brings back what the pause stopped

            WarpTo(1);
            int Deaths = G.Game.deaths;
            G.Until(Standing, 10, "for the player to stand");
            G.Press("z");                                        // a warp leaves the player's feet on the tile edge until a jump
            G.Until(Standing, 10, "for the player to land");
            float StartX = P.Location.X;
            // The 1.5 seconds of walking right must move the player, so the later restart has a
            // position to undo.
            G.KeyDown("Right"); Thread.Sleep(1500); G.KeyUp("Right");
            Assert.NotEqual(StartX, P.Location.X);

            G.Press("Escape");
            Thread.Sleep(500);
            G.Press("Down"); G.Press("Down");                    // Resume, Options, Restart Level
            G.Press("Return");
            // The restart shows up as one more death.
            G.Until(() => G.Game.deaths == Deaths + 1, 15, "for the restart");
            // Back within 48 pixels of the starting X, in the same room, counts as being put back
            // at the start.
            G.Until(() => !P.dead && P.onScreen && G.Game.currentLevelName == "Woe_A2" && System.Math.Abs(P.Location.X - StartX) < 48, 20, "for the player back at the start");
        }
    
        static cGameObjectCollection<T> Collection<T>() where T : struct, IGameObject<T>
        {
            // Collections are keyed by the object's type.
            return (cGameObjectCollection<T>)Core.GameObjects.GameObjectCollections[typeof(T)];
        }

        // The live objects of a collection, through the engine's own per-layer lists.
        static int[] Live<T>() where T : struct, IGameObject<T>
        {
            cGameObjectCollection<T> Objects = Collection<T>();
            System.Collections.Generic.List<int> Found = new System.Collections.Generic.List<int>();
            // Each layer's Value is the index of its last object. The walk follows PrevObjectIndex
            // until it drops below zero, the -1 that Internal_Initialize sets. For example, last
            // 5, previous 2, then -1 gives [5, 2].
            foreach (var Layer in Objects.LastObjectOnLayer)
                for (int i = Layer.Value; i >= 0; i = Objects.GameObjectsList[i].Internal_GetPrevObjectIndex()) Found.Add(i);
            return Found.ToArray();
        }

        [Fact]
        public void AttackHurtsAnEnemyAndAnEnemysHitTakesHealth()
        {
            NewGame();
            WarpTo(2);                                           // Woe_B: cobras on the floor
            G.Press("z");
            G.Until(Standing, 10, "for the player to land");
            oCobra[] Cobras = Collection<oCobra>().GameObjectsList;
            // The cobra with the largest Y is the lowest one, on the floor.
            int Cobra = Live<oCobra>().OrderByDescending(i => Cobras[i].Location.Y).First();
            int Hp = Cobras[Cobra].hp, PlayerHp = P.hp;

            G.Do(() =>
            {
                oCobra C = Cobras[Cobra];
                // The player goes 40 pixels to the cobra's left with his collision bottom at the
                // cobra's bottom minus one: Location.Y + P.CollisionBox.Y2 = C.Location.Y +
                // C.CollisionBox.Y2 - 1.
                G.Game.tinyBCollection.GameObjectsList[0].Location = new Microsoft.Xna.Framework.Vector2(C.Location.X - 40, C.Location.Y + C.CollisionBox.Y2 - P.CollisionBox.Y2 - 1);
            });
            G.Press("Right", 30);                                // face the cobra
            // Each check swings once until the cobra's hp falls.
            G.Until(() => { G.Press("x"); return Cobras[Cobra].hp < Hp; }, 10, "for the cobra to be hurt");

            // The player is left standing beside the cobra until its attack takes some of his
            // health.
            G.Until(() => P.hp < PlayerHp, 30, "for the player to be hurt");
        }
    
        // Puts the player at rest, off any platform (whose ride would pull him back), at a place worked out on the game thread.
        void PutPlayerStill(Func<Microsoft.Xna.Framework.Vector2> At)
        {
            G.Do(() =>
            {
                oTinyB T = G.Game.tinyBCollection.GameObjectsList[0];
                // The game objects are structs, so T is a copy of the list entry.
                T.Location = At(); T.vspeed = 0; T.platNum = -1;
                // Storing T back is what makes the changes take effect in the game.
                G.Game.tinyBCollection.GameObjectsList[0] = T;
            });
        }

        [Fact]
        public void WizardFightStartsTakesHitsAndEndsOpeningTheShrine()
        {
            ContinueFrom(5, "Pal_K");
            WarpTo(35);
            Assert.Equal("dun_g", G.Game.currentLevelName);
            oWizard[] Wizard = G.Game.wizardCollection.GameObjectsList;
            // The helper reads a private bool field of the wizard by reflection, fresh from the
            // list entry on each call.
            Func<string, bool> Is = Name => (bool)typeof(oWizard).GetField(Name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Wizard[0]);
            Func<bool> Swing = () =>                             // beside him, facing him, when he is not teleporting
            {
                // No swing happens while he is hit, warping in or out, or at Y 760 or lower on
                // screen.
                if (Wizard[0].hit || Is("warp") || Is("warpOut") || Wizard[0].Location.Y >= 760) return true;
                // The player is set 45 pixels to his left and one pixel higher, then Right turns
                // him to face the wizard.
                PutPlayerStill(() => new Microsoft.Xna.Framework.Vector2(Wizard[0].Location.X - 45, Wizard[0].Location.Y - 1));
                G.Press("Right", 30);
                G.Press("x");
                return true;
            };
            G.Press("z");
            G.Until(Standing, 10, "for the player to land");
            G.KeyDown("Right");
            // Walking right is held until the wizard turns active.
            try { G.Until(() => Wizard[0].active, 30, "for the fight to start"); }
            finally { G.KeyUp("Right"); }
            HitUntilDown(Swing, () => Wizard[0].hp, () => Wizard[0].hp = 1, "the wizard");
            G.Until(() => Wizard[0].dead, 20, "for the wizard's death");
            // After the death, the player is put at rest at (700, 815) before walking to the
            // shrine.
            PutPlayerStill(() => new Microsoft.Xna.Framework.Vector2(700, 815));
            G.KeyDown("Right");                                  // along the walkway into the dip under the shrine
            try { G.Until(() => P.Location.X >= 1250, 20, "for the player under the shrine"); }
            finally { G.KeyUp("Right"); }
            G.Until(() => G.Game.snakeShrineCollection.GameObjectsList[0].openDoor, 30, "for the shrine's door");
            G.Until(() => { if (Standing()) G.Press("z", 300); return G.Game.currentLevelName == "Pal_Y"; }, 30, "for Pal_Y through the door");
        }

        [Fact]
        public void SnakeBossFightStartsTakesHitsAndEnds()
        {
            ContinueFrom(5, "Pal_K");
            WarpTo(38);
            Assert.Equal("Pal_Z", G.Game.currentLevelName);
            oSnakeBoss[] Snake = G.Game.snakeBossCollection.GameObjectsList;
            // Single requires exactly one live segment flagged head, and it throws otherwise.
            int Head = Live<oSnakeBoss>().Single(i => Snake[i].head);
            HitUntilDown(() => { G.Press("x"); return true; }, () => Snake[Head].hp, () => Snake[Head].hp = 1, "the snake");
            G.Until(() => G.Game.currentLevelName == "pal_Z3", 30, "for pal_Z3 after the snake's death");
        }

        [Fact]
        public void PalZ2ShowsTheEndScreensAndGoesBackToTheTitle()
        {
            ContinueFrom(5, "Pal_K");
            WarpTo(40);
            // Both drawEnd and endDone must be set before x is pressed to leave the end screens.
            G.Until(() => G.Game.drawEnd && G.Game.endDone, 120, "for the end screens");
            G.Press("x");
            G.Until(() => G.Game.currentLevelName == "Dest", 30, "for the title");
            // Finishing the game resets the save point to 0.
            Assert.Equal(0, G.Game.woeSavePoint);
        }

        // EndScores keeps a final score or time for the adventure only when it beats the best one.
        [Fact]
        public void BestScoreAndTimeAreKeptOnlyWhenBeaten()
        {
            ToTitleMenu();
            G.Do(() =>
            {
                Game1 Game = G.Game;
                Game.treeOfWoe = true;
                // 10 deaths give no death bonus, and 3599 seconds gives a time bonus of 5.
                Game.deaths = 10; Game.myGameTime = 3599; Game.currentScore = 5000;   // no death bonus, a time bonus of 5
                Game.bestWoeScore = Game.currentBestScore = 4000; Game.bestWoeTime = Game.currentBestTime = 5000;
                Game.EndScores();
                // 5000 + 5 = 5005 beats 4000, and a time of 3599 beats 5000, where lower is
                // better, so both records are replaced.
                Assert.Equal(5005, Game.bestWoeScore);
                Assert.Equal(3599f, Game.bestWoeTime);

                Game.bestWoeScore = Game.currentBestScore = 6000; Game.bestWoeTime = Game.currentBestTime = 3000;
                Game.EndScores();
                // 5005 does not beat 6000 and 3599 does not beat 3000, so both records stay.
                Assert.Equal(6000, Game.bestWoeScore);
                Assert.Equal(3000f, Game.bestWoeTime);
                // The flags set for this test are cleared again, so the game is not left in its
                // end state.
                Game.treeOfWoe = Game.drawEnd = false;
            });
            // The scores file must appear with the kept best score of 6000.
            G.Until(() => File.Exists(Path.Combine(G.Data, "testhost/SavedObjects/scoreData")), 10, "for the scores file");
            Assert.Contains("bestWoeScore (int): 6000", File.ReadAllText(Path.Combine(G.Data, "testhost/SavedObjects/scoreData")));
        }
    }
}
