/*
 * Shows a single shop button that opens a new SeasonGameScreen when pressed. The constructor
 * creates the button only when SeasonBase.Product is "CreatorsSeason". SetPosition then places it
 * by product and Session.Resolution, and Update and Draw pass through to the button each frame.
 * The PopUpPanel property reads and writes the pop-up panel of whichever screen is on top,
 * checking MainMenuScreen, then GameMenuScreen, then MenuBaseScreen.
 */
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using System.Linq;

namespace SanguoSeason.GamePanels
{
    public class ShopPanel
    {
        ButtonTexture btShop;
        /// <summary>
        /// Stores nothing itself; every get looks up the last screen in the manager, so the result
        /// follows screens being pushed and popped. Returns null when the top screen is none of the
        /// three checked types.
        /// </summary>
        PopUpPanel PopUpPanel
        {
            get
            {
                PopUpPanel popUpPanel = null;
                var gameScreen = CoreGame.Current.ScreenManager.Screens.Last();
                if (gameScreen != null)
                {
                    if (gameScreen is MainMenuScreen)
                    {
                        popUpPanel = (gameScreen as MainMenuScreen).PopUpPanel;
                    }
                    else if (gameScreen is GameMenuScreen)
                    {
                        popUpPanel = (gameScreen as GameMenuScreen).PopUpPanel;
                    }
                    else if (gameScreen is MenuBaseScreen)
                    {
                        popUpPanel = (gameScreen as MenuBaseScreen).PopUpPanel;
                    }
                }
                return popUpPanel;
            }
            set
            {
                // Same lookup as the getter; when the top screen is none of the three types, the
                // assigned value is dropped without effect.
                var gameScreen = CoreGame.Current.ScreenManager.Screens.Last();
                if (gameScreen != null)
                {
                    if (gameScreen is MainMenuScreen)
                    {
                        (gameScreen as MainMenuScreen).PopUpPanel = value;
                    }
                    else if (gameScreen is GameMenuScreen)
                    {
                        (gameScreen as GameMenuScreen).PopUpPanel = value;
                    }
                    else if (gameScreen is MenuBaseScreen)
                    {
                        (gameScreen as MenuBaseScreen).PopUpPanel = value;
                    }
                }
            }
        }

        public ShopPanel()
		{
            #region //商店

            if (SeasonBase.Product == "CreatorsSeason")
            {
                // (28, 434) is only a starting point; SetPosition overwrites it.
                this.btShop = new ButtonTexture("MainMenu\\SeasonShop", "SeasonShop", new Vector2(28, 434),null);
            }
            
            // Each press pushes a fresh SeasonGameScreen, so repeated presses stack more than one.
            btShop.OnButtonPress += (sender, e) 
                =>
                {
                    var screen = new SeasonGameScreen();
                    CoreGame.Current.ScreenManager.AddScreen(screen);
                };

            #endregion

        }
        /// <summary>
        /// The product check comes before any resolution check, so CreatorsSeason always lands at
        /// (730, 404) whatever the resolution. 960*640 and 1136*640 add (0, 53) to give (28, 488).
        /// A resolution not listed leaves the current position unchanged.
        /// </summary>
        public void SetPosition()
        {
            if (SeasonBase.Product == "CreatorsSeason")
            {
                this.btShop.Position = new Vector2(730, 404);
            }
            else if (Session.Resolution == "800*480")
            {
                this.btShop.Position = new Vector2(28, 435);
            }
            else if(Session.Resolution == "960*640")
            {
                Vector2 v2 = new Vector2(0, 53);

                this.btShop.Position = new Vector2(28, 435) + v2;
            }
            else if (Session.Resolution == "1136*640")
            {
                Vector2 v2 = new Vector2(0, 53);

                this.btShop.Position = new Vector2(28, 435) + v2;
            }
            else if (Session.Resolution == "1024*768")
            {
                this.btShop.Position = new Vector2(28, 715);
            }
        }
        public void Update()
        {
            #region //商店

            this.btShop.Update();

            #endregion
        }

        public void Draw()
        {
            #region //商店

            btShop.Draw(null, Color.White);
            if (SeasonBase.Product == "CreatorsSeason")
            {
                // The text label is drawn only for CreatorsSeason, at a fixed screen point that
                // does not follow the button position.
                CacheManager.DrawString(CoreGame.Current.LightAncient,"商店",new Vector2(667,427),Color.White,false,false);
            }

            #endregion
        }

        /// <summary>
        /// Tints the button with the caller's color instead of white and never draws the label.
        /// </summary>
        public void Draw(Color alphaColor)
        {
            #region //商店

            btShop.Draw(null, alphaColor);

            #endregion
        }

    }
}
