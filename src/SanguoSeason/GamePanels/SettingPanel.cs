/*
 * Holds the settings button shown on menu screens. Pressing it pushes a new SettingScreen onto the
 * screen manager. SetPosition places the button by product or by resolution, and Update and Draw
 * pass through to it. A private PopUpPanel property reads or writes the pop-up panel of the
 * topmost screen.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;

namespace SanguoSeason.GamePanels
{
    public class SettingPanel
    {
        private ButtonTexture btSetting;
        private bool option;

        /// <summary>
        /// Uses the last screen in ScreenManager.Screens, or null when that screen is none of the
        /// three menu types. The first matching type check decides which cast is used.
        /// </summary>
        private PopUpPanel PopUpPanel
        {
            get
            {
                PopUpPanel popUpPane = null;
                var gameScreen = CoreGame.Current.ScreenManager.Screens.Last();
                if (gameScreen != null)
                {
                    if (gameScreen is MainMenuScreen)
                    {
                        popUpPane = ((MainMenuScreen)gameScreen).PopUpPanel;
                    }
                    else if (gameScreen is GameMenuScreen)
                    {
                        popUpPane = ((GameMenuScreen)gameScreen).PopUpPanel;
                    }
                    else if (gameScreen is MenuBaseScreen)
                    {
                        popUpPane = ((MenuBaseScreen)gameScreen).PopUpPanel;
                    }
                }
                return popUpPane;
            }
            set
            {
                // Assigns to the same screen the getter reads; a screen of any other type is left
                // unchanged.
                var gameScreen = CoreGame.Current.ScreenManager.Screens.Last();
                if (gameScreen != null)
                {
                    if (gameScreen is MainMenuScreen)
                    {
                        ((MainMenuScreen)gameScreen).PopUpPanel = value;
                    }
                    else if (gameScreen is GameMenuScreen)
                    {
                        ((GameMenuScreen)gameScreen).PopUpPanel = value;
                    }
                    else if (gameScreen is MenuBaseScreen)
                    {
                        ((MenuBaseScreen)gameScreen).PopUpPanel = value;
                    }
                }
            }
        }


        public SettingPanel()
        {
            // The button is created here only for the CreatorsSeason product, at (28, 435).
            if (SeasonBase.Product == "CreatorsSeason")
                btSetting = new ButtonTexture("Creators\\Setting", "Setting", new Vector2(28, 435));
            btSetting.OnButtonPress += (sender, e) =>
                {
                    // Each press adds a fresh SettingScreen on top of the current screen.
                    var selectHeroScreen = new SettingScreen();
                    CoreGame.Current.ScreenManager.AddScreen(selectHeroScreen);
                };
        }

        /// <summary>
        /// For CreatorsSeason, opt chooses between two fixed positions. Otherwise the position
        /// depends on resolution, and any resolution not listed keeps its current position. The
        /// choice is stored so Draw can place the label.
        /// </summary>
        public void SetPosition(bool opt)
        {
            option = opt;
            if (SeasonBase.Product == "CreatorsSeason")
            {
                if (option)
                {
                    btSetting.Position = new Vector2(351, 404);
                }
                else
                {
                    btSetting.Position = new Vector2(723, 404);
                }
            }
            else
            {
                if (GameManager.Session.Resolution == "800*480")
                {
                    btSetting.Position = new Vector2(28, 435);
                }
                else if (GameManager.Session.Resolution == "960*640")
                {
                    // 960*640 and 1136*640 use the 800*480 spot moved down 53 pixels.
                    var newPos = new Vector2(0, 53);
                    btSetting.Position = new Vector2(28, 435) + newPos;
                }
                else if (GameManager.Session.Resolution == "1136*640")
                {
                    var newPos = new Vector2(0, 53);
                    btSetting.Position = new Vector2(28, 435) + newPos;
                }
                else if (GameManager.Session.Resolution == "1024*768")
                {
                    btSetting.Position = new Vector2(28, 715);
                }
            }
        }

        public void Update()
        {
            btSetting.Update();

        }

        public void Draw()
        {
            
            btSetting.Draw(null, Color.White);
            // Only CreatorsSeason draws a label. With option set it sits 75 pixels right of the
            // button; otherwise it sits at a fixed x of 667.
            if (SeasonBase.Product == "CreatorsSeason")
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "设置", option ? new Vector2(btSetting.Position.X + 75, 427) : new Vector2(667, 427), Color.White, false, false);
            }
        }

        /// <summary>
        /// Draws only the button, tinted by the given color, with no label.
        /// </summary>
        public void Draw(Color alphaColor)
        {

            btSetting.Draw(null, alphaColor);
        }
    }
}
