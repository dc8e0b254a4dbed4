/*
 * Shows the player's silver balance, a refresh control and a button that leads into the purchase
 * flow. Each link button forwards to its texture button's PressButton, so clicking the text or the
 * icon runs the same handler; refresh calls SeasonTools.RefreshGameUser. The silver button
 * branches on product, pay mode, login state and the top screen: it can push an AccountGameScreen
 * login, push or exit a SeasonGameScreen, or call OpenSelectBannerPanel, which attaches a
 * MoneyBannerPanel or a GamePayPanel. SetPosition lays out all four controls from one anchor.
 * Update sets caption and enabled flags from login state each frame, and Draw rebuilds the balance
 * text on every call.
 */
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.Tools;
using System.Linq;
using SanguoSeason.GameObjects.GameData;
using SeasonContracts;
using Microsoft.Xna.Framework.Graphics;

namespace SanguoSeason.GamePanels
{
    public class SilverPanel
    {
        
        ButtonTexture btRefresh;
        LinkButton lbRefresh;
        /// <summary>
        /// Anchor point for the whole panel; SetPosition derives every control position and the
        /// coin icon position from it.
        /// </summary>
        Vector2 posSilver;
        ButtonTexture btSilver;
        LinkButton lbSilver;

        public SilverPanel()
        {
            #region //刷新

			btRefresh = new ButtonTexture("Share\\Refresh", "Refresh", new Vector2(1, 0),null);
			btRefresh.OnButtonPress += (sender, e) =>
				{
					SeasonTools.RefreshGameUser();                    
				};
            
            string text = "刷新";
            lbRefresh = new LinkButton(text) { Color = Color.Cyan };
			// Forwarding to btRefresh.PressButton keeps one refresh handler for both the icon and
			// the text.
			lbRefresh.OnButtonPress += (sender, e) =>
				{
					btRefresh.PressButton();
				};

            #endregion

            #region //银两

            //白银
            this.lbSilver = new LinkButton("");
		    // btSilver is still null here, but the lambda reads the field only when pressed, after
		    // the constructor has assigned it.
		    this.lbSilver.OnButtonPress += (sender, e) 
			    =>
			    {
				    this.btSilver.PressButton();
			    };

            //银两
            this.btSilver = new ButtonTexture("Share\\Button-Light", "Button-Light")
            {
                ViewText = "管理",
                ViewTextPos = new Vector2(15, 0),
                ViewTextColor1 = SeasonColor.ShadowBlack,
                ViewTextColor2 = Color.White
            };
            this.btSilver.OnButtonPress += (sender, e)
                =>
                {
                    // CreatorsSeason always requires a logged-in user before the banner panel
                    // opens.
                    if (SeasonBase.Product == "CreatorsSeason")
                    {
                        //账户登录
                        if (Session.GameUser == null || !Session.GameUser.HasUserInfo())
                        {
                            // A login screen is pushed only when none exists. Its AfterLogin
                            // closes it and then opens the banner panel. If one already exists,
                            // the press does nothing.
                            if (AccountGameScreen.Current == null)
                            {
                                var screen = new AccountGameScreen();
                                screen.AfterLogin += (sender0, e0)
                                    =>
                                    {
                                        screen.ExitScreen();
                                        this.OpenSelectBannerPanel();
                                        
                                    };
                                CoreGame.Current.ScreenManager.AddScreen(screen);
                                return;
                            }
                        }
                        else
                        {
                            this.OpenSelectBannerPanel();
                        }


                    }
                    else
                    {
                        //账户界面进入支付界面
                        var gamescreen = CoreGame.Current.ScreenManager.Screens.Last();
                        // From the login or battle screen, the press pushes a SeasonGameScreen if
                        // none exists; otherwise it exits the current top screen.
                        if (gamescreen is AccountGameScreen || gamescreen is BattleGameScreen)
                        {
                            if (SeasonGameScreen.Current == null)
                            {
                                CoreGame.Current.ScreenManager.AddScreen(new SeasonGameScreen());
                            }
                            else
                            {
                                gamescreen.ExitScreen();
                            }
                        }
                        else if (gamescreen is SeasonGameScreen || gamescreen is BattleGameScreen)
                        {
                            // Default pay mode opens the banner panel without asking for a login.
                            if (SeasonBase.Current.PayMode == PayMode.Default)
                            {
                                this.OpenSelectBannerPanel();
                            }
                            else
                            {
                                if (Session.GameUser == null || !Session.GameUser.HasUserInfo())
                                {
                                    if (AccountGameScreen.Current == null)
                                    {
                                        var screen = new AccountGameScreen();
                                        screen.AfterLogin += (sender0, e0)
                                            =>
                                            {
                                                screen.ExitScreen();
                                                this.OpenSelectBannerPanel();
                                            };
                                        CoreGame.Current.ScreenManager.AddScreen(screen);
                                    }
                                    else
                                    {
                                        // An AccountGameScreen exists but is not on top. The top
                                        // screen is exited, and a handler is added to that login
                                        // screen. After login, the handler closes the login
                                        // screen, pushes a new SeasonGameScreen if the exited
                                        // screen was one, and then opens the banner panel.
                                        gamescreen.ExitScreen();

                                        AccountGameScreen.Current.AfterLogin += (sender0, e0)
                                            =>
                                            {
	                                            if (AccountGameScreen.Current != null)
	                                            {
		                                            AccountGameScreen.Current.ExitScreen();
	                                            }
                                                if (gamescreen is SeasonGameScreen)
                                                {
	                                                SeasonGameScreen screen = new SeasonGameScreen();
	                                                CoreGame.Current.ScreenManager.AddScreen(screen);
                                                }
                                                this.OpenSelectBannerPanel();
                                            };
                                    }
                                }
                                else
                                {
                                    this.OpenSelectBannerPanel();
                                }
                            }
                        }
                    }
                };

            #endregion
        }


        /// <summary>
        /// For CreatorsSeason, attaches a new MoneyBannerPanel to the singleton of the top screen's
        /// type; any other top screen gets nothing. Otherwise, Default and Pay modes open a
        /// GamePayPanel, and every other pay mode puts a MoneyBannerPanel on
        /// SeasonGameScreen.Current.
        /// </summary>
        public void OpenSelectBannerPanel()
        {
            if (SeasonBase.Product == "CreatorsSeason")
            {
                var gameScreen = CoreGame.Current.ScreenManager.Screens.Last();
                if (gameScreen is AccountGameScreen)
                {
                    AccountGameScreen.Current.moneyPanel = new MoneyBannerPanel();
                }
                else if (gameScreen is SeasonGameScreen)
                {
                    SeasonGameScreen.Current.moneyPanel = new MoneyBannerPanel();
                }
                else if (gameScreen is CreatorsMarketScreen)
                {
                    CreatorsMarketScreen.Current.moneyPanel = new MoneyBannerPanel();
                }
            }
            else
            {
                if (SeasonBase.Current.PayMode == PayMode.Default || SeasonBase.Current.PayMode == PayMode.Pay)
                {
                    string id = "Credit6";
                    // FirstOrDefault passes null to GamePayPanel when GamePayList has no entry
                    // with ID "Credit6".
                    SeasonGameScreen.GamePayPanel = new GamePayPanel(Session.GameData.GamePayList.FirstOrDefault(gp => gp.ID == id));
                    // Closing the pay panel re-runs the refresh through the silver panel held by
                    // SeasonGameScreen.Current, which need not be this instance.
                    SeasonGameScreen.GamePayPanel.OnExitPanel += (sender, e) => SeasonGameScreen.Current.silverPanel.RefreshSilver();
                }
                else
                {
                    SeasonGameScreen.Current.moneyPanel = new MoneyBannerPanel();
                }
            }
        }

        /// <summary>
        /// Worked example at 1136*640: the anchor is (686, 36), giving lbSilver (721, 21), btSilver
        /// (851, 21), btRefresh (681, 52) and lbRefresh (721, 59). 1024*768 and any unlisted
        /// resolution fall to (725, 46).
        /// </summary>
        public void SetPosition()
        {
            if (Session.Resolution == "800*480")
            {
                this.posSilver = new Vector2(540, 36);
            }
            else if (Session.Resolution == "960*640")
            {
                this.posSilver = new Vector2(540, 36);
            }
            else if (Session.Resolution == "1136*640")
            {
                Vector2 v2 = new Vector2(146, 0);
                this.posSilver = new Vector2(540, 36) + v2;

            }
            else
            {
                this.posSilver = new Vector2(725, 46);
            }

            this.lbSilver.Position = this.posSilver + new Vector2(35, -15);
            this.btSilver.Position = this.posSilver + new Vector2(165, -15);
            this.btRefresh.Position = this.posSilver + new Vector2(-5, 16);
            this.lbRefresh.Position = this.posSilver + new Vector2(35, 23);
            // Visible is reset to true before the product check, so only CreatorsSeason ends up
            // with the text link hidden.
            lbRefresh.Visible = true;
            if (SeasonBase.Product == "CreatorsSeason")
            {
                this.btRefresh.Position = this.posSilver + new Vector2(-60, -22);
                lbRefresh.Visible = false;
            }
        }
        /// <summary>
        /// Goes through the button press, so the result is the same as a user click on refresh.
        /// </summary>
        public void RefreshSilver()
        {
            btRefresh.PressButton();
        }
        public void Update()
        {

            #region //购买流程分成创作 和 季相

            // For CreatorsSeason the button is disabled only while a login screen is open and the
            // user still has no user info.
            if (SeasonBase.Product == "CreatorsSeason")
            {
                this.btSilver.ViewText = "获取";
                if (AccountGameScreen.Current == null || (Session.GameUser != null && Session.GameUser.HasUserInfo()))
                {
                    btSilver.Enable = true;
                }
                else
                {
                    btSilver.Enable = false;
                }
            }

            else if (CoreGame.Current.ScreenManager.Screens.Last() is SeasonGameScreen)
            {
                //季相页
                this.btSilver.ViewText = "获取";
                // On the season screen the button works only while a ServerStatusManager instance
                // exists. The other branch leaves Enable at whatever it was last set to.
                btSilver.Enable = ServerStatusManager.Current != null;
            }
            else
            {
                //第三页
                this.btSilver.ViewText = "管理";
            }

            #endregion

            #region //共用的购买情况

            this.lbSilver.Update();
			this.btSilver.Update();

			// Enable is set before Update on these two buttons, but after Update on lbSilver and
			// btSilver. Refresh stays disabled while SeasonTools.isProcessing is set or no
			// logged-in user exists.
			this.btRefresh.Enable = this.lbRefresh.Enable = (!SeasonTools.isProcessing &&
                                                             Session.GameUser != null &&
                                                             Session.GameUser.HasUserInfo());
            this.lbSilver.Enable = (Session.GameUser != null &&
                                    Session.GameUser.HasUserInfo());
			this.btRefresh.Update();
			this.lbRefresh.Update();

            #endregion
        }
        public void Draw(float alpha)
        {


			// A credit string that fails to parse leaves iCredit at 0, so it takes the prefixed
			// form below. For example, "850" gets the prefix and "1200" does not.
			string credit = InAppPaymentBase.Current.GetCredit();
	        int iCredit = 0;
	        int.TryParse(credit, out iCredit);
			#region //银两
	        if (iCredit <= 999)
	        {
	            this.lbSilver.Text = "白银" + credit + "两";
	        }
	        else
	        {
	            this.lbSilver.Text = credit + "两";
	        }

	        // The coin icon sits at the same anchor offset that SetPosition gives btRefresh
	        // outside CreatorsSeason.
	        CacheManager.Draw("MainMenu\\Yuan", "Yuan", this.posSilver + new Vector2(-5, -22), Color.White * 1f);
			#endregion

			#region //绘制

			this.btRefresh.Draw();
			this.lbRefresh.Draw();
            this.lbSilver.Draw(1f);
            this.btSilver.Draw();

	        // The extra label appears only on Android in Silver pay mode, and only while Update
	        // has set the button caption to the acquire text.
	        if (Season.PlatForm == PlatForm.Android && SeasonBase.Current.PayMode == PayMode.Silver)
	        {
		        if (btSilver.ViewText == "获取")
		        {
				    CacheManager.DrawString(CoreGame.Current.LightAncient, "免费+", btSilver.Position + new Vector2(15, 35), Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0, false, false);
		        }
	        }
			#endregion
        }

    }
}
