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

        public PlayTests(RunningGame Game) { G = Game; }

        oDestroyerRules Rules { get { return ((cGameObjectCollection<oDestroyerRules>)Core.GameObjects.GameObjectCollections[typeof(oDestroyerRules)]).GameObjectsList[0]; } }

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
            G.Until(() => G.Game.currentLevelName == "Dest" && Rules.menu && Rules.mainMenu && Rules.menuAlpha >= 255, 180, "for the title menu");
        }

        [Fact]
        public void VsTheHordeStartsItsWaves()
        {
            ToTitleMenu();
            G.Press("Down");
            G.Press("Return");
            G.Until(() => !Rules.menu && G.Player.onScreen, 30, "for the horde arena");
            G.Until(() => G.Game.gobboCollection.NumberOfObjects >= 1 && Rules.currentTime > 3, 30, "for the first wave");
            Assert.False(G.Player.dead);
        }
    
        oTinyB P { get { return G.Player; } }

        bool Standing()
        {
            return !P.jump && P.vspeed == 0 && P.Layer.IsTileRowSolid(P.Location.Y + P.CollisionBox.Y2 + 1, P.Location.X + P.CollisionBox.X1, P.Location.X + P.CollisionBox.X2, true);
        }

        // Main menu: Adventure Mode, then "1. The Serpent Lord"; with a save point, New Game in the menu that asks.
        void NewGame()
        {
            ToTitleMenu();
            G.Press("Return");
            G.Press("Return");
            if (Rules.continueMenu) G.Press("Return");
            G.Until(() => G.Game.currentLevelName == "Woe_A", 30, "for Woe_A");
        }

        // Tab, PageDown and Home with Tab held turn the cheats on; then each W warps one room ahead.
        void WarpTo(int Room)
        {
            G.KeyDown("Tab"); G.Press("Next"); G.Press("Home"); G.KeyUp("Tab");
            G.Until(() => G.Game.cheats, 5, "for the cheats");
            while (G.Game.roomNumber < Room)
            {
                int From = G.Game.roomNumber;
                G.HoldUntil("w", () => G.Game.roomNumber > From, 5, "for room " + (From + 1));
                Assert.Equal(From + 1, G.Game.roomNumber);
                Thread.Sleep(1000);
            }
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
            Assert.Contains("woeSavePoint (int): 1", File.ReadAllText(Path.Combine(G.Data, "testhost/SavedObjects/save")));

            ToTitleMenu();
            G.Press("Return");
            G.Press("Return");                                   // the Serpent Lord: New Game / Continue / Back
            G.Press("Down");
            G.Press("Return");
            G.Until(() => G.Game.currentLevelName == "Court_A", 30, "for Court_A");
            Assert.Equal(10, G.Game.roomNumber);
        }

        [Fact]
        public void PauseMenuRestartLevelReloadsTheRoom()
        {
            NewGame();
            WarpTo(1);
            int Deaths = G.Game.deaths;
            G.Until(Standing, 10, "for the player to stand");
            G.Press("z");                                        // a warp leaves the player's feet on the tile edge until a jump
            G.Until(Standing, 10, "for the player to land");
            float StartX = P.Location.X;
            G.KeyDown("Right"); Thread.Sleep(1500); G.KeyUp("Right");
            Assert.NotEqual(StartX, P.Location.X);

            G.Press("Escape");
            Thread.Sleep(500);
            G.Press("Down"); G.Press("Down");                    // Resume, Options, Restart Level
            G.Press("Return");
            G.Until(() => G.Game.deaths == Deaths + 1, 15, "for the restart");
            G.Until(() => !P.dead && P.onScreen && G.Game.currentLevelName == "Woe_A2" && System.Math.Abs(P.Location.X - StartX) < 48, 20, "for the player back at the start");
        }
    
        // The live objects of a collection, through the engine's own per-layer lists.
        static int[] Live<T>() where T : struct, IGameObject<T>
        {
            cGameObjectCollection<T> Collection = (cGameObjectCollection<T>)Core.GameObjects.GameObjectCollections[typeof(T)];
            System.Collections.Generic.List<int> Found = new System.Collections.Generic.List<int>();
            foreach (var Layer in Collection.LastObjectOnLayer)
                for (int i = Layer.Value; i >= 0; i = Collection.GameObjectsList[i].Internal_GetPrevObjectIndex()) Found.Add(i);
            return Found.ToArray();
        }

        [Fact]
        public void AttackHurtsAnEnemyAndAnEnemysHitTakesHealth()
        {
            NewGame();
            WarpTo(2);                                           // Woe_B: cobras on the floor
            G.Press("z");
            G.Until(Standing, 10, "for the player to land");
            oCobra[] Cobras = ((cGameObjectCollection<oCobra>)Core.GameObjects.GameObjectCollections[typeof(oCobra)]).GameObjectsList;
            int Cobra = Live<oCobra>().OrderByDescending(i => Cobras[i].Location.Y).First();
            int Hp = Cobras[Cobra].hp, PlayerHp = P.hp;

            G.Do(() =>
            {
                oCobra C = Cobras[Cobra];
                G.Game.tinyBCollection.GameObjectsList[0].Location = new Microsoft.Xna.Framework.Vector2(C.Location.X - 40, C.Location.Y + C.CollisionBox.Y2 - P.CollisionBox.Y2 - 1);
            });
            G.Press("Right", 30);                                // face the cobra
            G.Until(() => { G.Press("x"); return Cobras[Cobra].hp < Hp; }, 10, "for the cobra to be hurt");

            G.Until(() => P.hp < PlayerHp, 30, "for the player to be hurt");
        }
    }
}
