/*
 * Builds four picture buttons in a two-by-two grid, plus a settings panel and a shop panel. Each
 * picture button pushes its own screen on the ScreenManager and resets EnableTime to 0. Update
 * lets the buttons and panels take input only while EnableTime is above 0.2 and Session.InitReady
 * is set, so after a press they must wait past that threshold again. Back exits the game in any
 * state. Draw pairs each button with the avatar and word at the same index.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;

namespace SanguoSeason.GameScreens
{
    /// <summary>
    /// First screen of the "CreatorsSeason" product, in place of MainMenuScreen: four pictures open
    /// the story, create, learn and market screens, laid out as the market's four choices, with the
    /// settings and shop buttons below. The pictures take input once the game data is loaded.
    /// </summary>
    class CreatorsMenuScreen : GameScreen
    {
        private List<ButtonTexture> btList;
        private ButtonTexture btStory;
        private ButtonTexture btCreate;
        private ButtonTexture btLearn;
        private ButtonTexture btMarket;
        /// <summary>
        /// Indexed together with avatars and btList, so all three need four entries in the same
        /// order.
        /// </summary>
        private string[] words = new string[] { "故事", "创造", "教学", "市场" };
        private string[] avatars = new string[] { @"Avatars\Story\ZiLongLuoCao.jpg", @"Avatars\Story\BeiHaiJiuKongRong.jpg",
            @"Avatars\Story\ZhuGeShenSi.jpg", @"Avatars\Story\SouthestSea.jpg" };
        private SettingPanel settingPanel;
        private ShopPanel shopPanel;

        public override void LoadContent()
        {
            btStory = new ButtonTexture(@"MainMenu\Border", "Border", new Vector2(70, 90)) { Scale = 0.71f };
            btStory.OnButtonPress += (sender, e) =>
            {
                ScreenManager.AddScreen(new CreatorsStoryScreen());
                EnableTime = 0;
            };
            btCreate = new ButtonTexture(@"MainMenu\Border", "Border", new Vector2(436, 90)) { Scale = 0.71f };
            btCreate.OnButtonPress += (sender, e) =>
            {
                ScreenManager.AddScreen(new CreatorsCreateScreen());
                EnableTime = 0;
            };
            btLearn = new ButtonTexture(@"MainMenu\Border", "Border", new Vector2(70, 276)) { Scale = 0.71f };
            btLearn.OnButtonPress += (sender, e) =>
            {
                ScreenManager.AddScreen(new CreatorsLearnScreen());
                EnableTime = 0;
            };
            btMarket = new ButtonTexture(@"MainMenu\Border", "Border", new Vector2(436, 276)) { Scale = 0.71f };
            btMarket.OnButtonPress += (sender, e) =>
            {
                ScreenManager.AddScreen(new CreatorsMarketScreen());
                EnableTime = 0;
            };
            // This order fixes which word and avatar each button gets: Story, Create, Learn,
            // Market.
            btList = new List<ButtonTexture> { btStory, btCreate, btLearn, btMarket };
            settingPanel = new SettingPanel();
            shopPanel = new ShopPanel();
            // Runs after both panels exist, since SetPosition places them.
            SetPosition();
            base.LoadContent();
        }

        public override void SetPosition()
        {
            settingPanel.SetPosition(true);
            shopPanel.SetPosition();
            base.SetPosition();
        }

        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Before the threshold, or before the game data is ready, no button or panel takes
            // input.
            if (EnableTime > 0.2f && Session.InitReady)
            {
                btList.ForEach(bt => bt.Update());
                settingPanel.Update();
                shopPanel.Update();
            }
            // Checked outside the gate, so Back exits even while the data is loading.
            if (InputManager.IsBackPressed) SeasonBase.Current.Exit();
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw()
        {
            base.DrawPre();
            // The background is drawn first, scaled by InputManager.ScaleDraw, so the buttons lie
            // over it.
            CacheManager.Draw("Creators\\Background1", Vector2.Zero, null, Color.White, SpriteEffects.None, InputManager.ScaleDraw);
            for (int i = 0; i < btList.Count; i++)
            {
                // The avatar sits 2 pixels in from the border's corner, scaled by the fixed
                // factors given.
                CacheManager.DrawAvatar(avatars[i], btList[i].Position + new Vector2(2, 2), Color.White, new Vector2(0.41886792f, 0.61132073f));
                btList[i].Draw();
                CacheManager.DrawString(LightAncient, words[i], btList[i].Position + new Vector2(240, 67), Color.Black, false, false);
            }
            settingPanel.Draw();
            shopPanel.Draw();
            // base.Draw comes last, over everything drawn above.
            base.Draw();
        }
    }
}
