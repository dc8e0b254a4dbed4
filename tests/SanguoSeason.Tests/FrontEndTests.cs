using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;
using Xunit;

namespace SanguoSeason.Tests
{
    [Collection("Game")]
    public class FrontEndTests
    {
        readonly GameFixture game;

        public FrontEndTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>J1: the start shows the splash, a tap skips the intro, the next to the main menu with its buttons.</summary>
        [Fact]
        public void LaunchTapLeadsToMainMenu()
        {
            var menu = game.Screen<MainMenuScreen>();
            Assert.NotNull(menu);
            game.Until(() => Session.InitReady);
            game.Tap(400, 300);
            game.Until(() => GameFixture.Field<object>(menu, "nowType").ToString() == "Ready");
            game.Tap(400, 300);
            game.Until(() => GameFixture.Field<object>(menu, "nowType").ToString() == "Select", 900);
            Assert.True(game.Run(() => GameFixture.Field<ButtonTexture>(menu, "btNewGame").Visible));
        }
    }
}
