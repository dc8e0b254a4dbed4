/*
 * Puts a review button on a menu screen. Pressing it opens a two-button PopUpPanel asking the
 * player to rate the app, and accepting calls SeasonBase.Current.OpenReview. The popup is stored
 * on, and read back from, whichever screen is topmost in the ScreenManager, so it lives and closes
 * through that screen's PopUpPanel field. The button position, the prompt's scene, its text and
 * its speaker depend on SeasonBase.Product.
 */
using System;


using System.Linq;




using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using SanguoSeason.GameManager;



namespace SanguoSeason.GamePanels

{
    public class ReviewPanel
    {
        private ButtonTexture btReview;
        /// <summary>
        /// Reads or replaces the popup of the topmost screen when that screen is a MainMenuScreen,
        /// GameMenuScreen or MenuBaseScreen. For any other screen the getter returns null and the
        /// setter does nothing.
        /// </summary>
        private PopUpPanel PopUpPanel
        {
            get
            {
                PopUpPanel panel = null;
                var prev = CoreGame.Current.ScreenManager.Screens.Last();
                if (prev != null)
                {
                    if (prev is GameScreens.MainMenuScreen)
                    {
                        panel = (prev as GameScreens.MainMenuScreen).PopUpPanel;
                    }
                    else if (prev is GameScreens.GameMenuScreen)
                    {
                        panel = (prev as GameScreens.GameMenuScreen).PopUpPanel;
                    }
                    else if (prev is GameScreens.MenuBaseScreen)
                    {
                        panel = (prev as GameScreens.MenuBaseScreen).PopUpPanel;
                    }
                }
                return panel;
            }
            set
            {
                var prev = CoreGame.Current.ScreenManager.Screens.Last();
                if (prev != null)
                {
                    if (prev is GameScreens.MainMenuScreen)
                    {
                        (prev as GameScreens.MainMenuScreen).PopUpPanel = value;
                    }
                    else if (prev is GameScreens.GameMenuScreen)
                    {
                        (prev as GameScreens.GameMenuScreen).PopUpPanel = value;
                    }
                    else if (prev is GameScreens.MenuBaseScreen)
                    {
                        (prev as GameScreens.MenuBaseScreen).PopUpPanel = value;
                    }
                }
            }
        }
        public ReviewPanel()
        {
            if (SeasonBase.Product == "CreatorsSeason")
                btReview = new ButtonTexture("Creators\\Review", "Review", new Vector2(28, 435));
            else btReview = new ButtonTexture("MainMenu\\Review", "Review", new Vector2(28, 435));
            // Builds a new popup on every press, replacing any popup the top screen already holds.
            btReview.OnButtonPress += new ButtonPressEventHandler((object sender, ButtonPressEventArgs e) =>
            {
                string[] message = null;
                string[] buttons = null;

                if (SeasonBase.Product == "CreatorsSeason")
                {
                    message = new string[]{"欢迎您的任何意见或建议，是否愿意现在去给本应用评分？"};
                    buttons = new string[] { "前往评分", "以后再说" };
                    PopUpPanel = new GamePanels.PopUpPanel(GameManager.ShowScenePicType.XinYueWanWan, message, 
                        new string[] { "Girl"}, null, buttons);
                }
                else
                {
                    message = new string[] { "将军，欢迎您的任何意见或建议，是否愿意现在去给本游戏评分？" };
                    buttons = new string[] { "前往评分", "以后再说" };
                    PopUpPanel = new GamePanels.PopUpPanel(GameManager.ShowScenePicType.ShouJiangLaiBao, message,
                        new string[] { "Navy Commander" }, null, buttons);
                }
                // The handlers look the popup up again through the property when they run, so they
                // act on whatever the top screen holds at that moment. With ExitWhenAccepted on by
                // default, this one runs once and the panel starts closing on its own as well.
                PopUpPanel.Accepted += new EventHandler<EventArgs>((object sender0, EventArgs e0) =>
                {
                    SeasonBase.Current.OpenReview("galnenix");

                    PopUpPanel.isExiting = true;
                });
                // PopUpPanel closes on cancel or back only when a Cancelled handler exists, so
                // this subscription is what makes the second button close the prompt.
                PopUpPanel.Cancelled += new EventHandler<EventArgs>((object sender0, EventArgs e0) =>
                {
                    PopUpPanel.isExiting = true;
                });
            });
        }



        /// <summary>
        /// CreatorsSeason uses one fixed spot. Other products place the button by resolution, 53
        /// lower on the 640-high modes, e.g. (28,488); unlisted resolutions keep the current
        /// position.
        /// </summary>
        public void SetPosition()
        {
            if (SeasonBase.Product == "CreatorsSeason")
            {
                btReview.Position = new Vector2(11, 406);
                return;
            }

            if (GameManager.Session.Resolution == "800*480")

            {

                btReview.Position = new Vector2(28, 435);

            }

            else if (GameManager.Session.Resolution == "960*640")

            {

                var extPos = new Vector2(0, 53);

                btReview.Position = new Vector2(28, 435) + extPos;

            }

            else if (GameManager.Session.Resolution == "1136*640")

            {

                var extPos = new Vector2(0, 53);

                btReview.Position = new Vector2(28, 435) + extPos;

            }

            else if (GameManager.Session.Resolution == "1024*768")

            {

                btReview.Position = new Vector2(28, 715);

            }
        }



        public void Update()
        {

            btReview.Update();

        }



        public void Draw()

        {
            // CreatorsSeason also draws a text label next to the button; the overload below draws
            // only the button.
            btReview.Draw(null, Color.White);

            if (SeasonBase.Product == "CreatorsSeason")
            {
                GameManager.CacheManager.DrawString(
                    CoreGame.Current.LightAncient,
                        "评论", new Vector2(82, 427), Color.White, false, false);
            }
        }



        public void Draw(Color alphaColor)

        {

            btReview.Draw(null, alphaColor);

        }

    }

}
