using System.Linq;

using Quail2D;
using TinyBarbarianDX;
using Xunit;

namespace Tests
{
    public class PlayTests : IClassFixture<RunningGame>
    {
        readonly RunningGame G;

        public PlayTests(RunningGame Game) { G = Game; }

        oDestroyerRules Rules { get { return ((cGameObjectCollection<oDestroyerRules>)Core.GameObjects.GameObjectCollections[typeof(oDestroyerRules)]).GameObjectsList[0]; } }

        // From wherever the game is: past the logo, then the title intro, until the main menu is up.
        void ToTitleMenu()
        {
            if (G.Game.currentLevelName == null) G.Press("Return");      // the logo screen
            G.Until(() => G.Game.currentLevelName == "Dest" && Rules.menu && Rules.mainMenu && Rules.menuAlpha >= 255, 90, "for the title menu");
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
    }
}
