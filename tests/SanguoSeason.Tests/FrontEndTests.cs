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

        /// <summary>J1: the start shows the splash; a tap skips the intro, the next one opens the main menu.</summary>
        [Fact]
        public void LaunchTapLeadsToMainMenu()
        {
            var menu = game.Home();
            Assert.True(game.Run(() => GameFixture.Field<ButtonTexture>(menu, "btNewGame").Visible));
            Assert.True(ServerStatusManager.Current.NewsBoardList.Count > 0);
        }
    }
}
