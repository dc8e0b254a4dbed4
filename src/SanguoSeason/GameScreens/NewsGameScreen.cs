/*
 * Announcement screen that shows the server news board in a scrolling text panel, with a refresh
 * button, a website button and the game version. The text comes from ServerStatusManager. Until
 * real text arrives, a loading message is shown and Update polls each frame, rebuilding the panel
 * when content appears. Refresh clears the cached news and requests the server on a background
 * task. Layout depends on Session.Resolution and on the pay mode, which can hide the website
 * button. Frame, back handling and pop-ups come from MenuBaseScreen.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;

using SanguoSeason.GamePanels;
using SanguoSeason;
using SanguoSeason.Tools;

namespace SanguoSeason.GameScreens
{
    class NewsGameScreen : MenuBaseScreen
    {
        private string message;

        private string news = "";

        private Vector2 posSilver;

        private TextPanel textPanel;
        private ButtonTexture btHome;
        private ButtonTexture btRefresh;
        private static NewsGameScreen current = null;
        /// <summary>
        /// Finds the first NewsGameScreen in the screen manager on first access and caches it. If
        /// none is open the result stays null, and the search is repeated on the next access. The
        /// setter allows the cache to be replaced or cleared.
        /// </summary>
        public static NewsGameScreen Current
        {
            get
            {
                if (current == null)
                {
                    current = CoreGame.Current.ScreenManager.Screens.FirstOrDefault((sc) => sc is NewsGameScreen) as NewsGameScreen;
                }
                return NewsGameScreen.current;
            }
            set
            {
                NewsGameScreen.current = value;
            }
        }
        public NewsGameScreen()
            : base()
        {
            // The CreatorsSeason product gets a shorter title and no whiteboard overlay. Other
            // products get the overlay image at 60% opacity, plus the review and account panels.
            if (SeasonBase.Product == "CreatorsSeason")
            {
                seasonTitle = "告示";
            }
            else
            {
                seasonTitle = "游戏公告";
                whiteBoard = "MainMenu\\TaoyuanJieyi";
            }

            whiteBoardColor = Color.White * 0.6f;

            Exiting += delegate(object sender, EventArgs e)
            {
            };
            if (SeasonBase.Product != "CreatorsSeason")
            {
                ViewReview = true;
                ViewAccount = true;
            }
        }

        public override void LoadContent()
        {
            btHome = new ButtonTexture("Share\\Button", "Button", new Vector2(230, 434), null) { Visible = true };
            btHome.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
            {
                // The platform name is appended to the query so the site link carries where it was
                // opened from.
                SeasonBase.Current.OpenLink(WebTools.WebSite + "/default.aspx?from=Sanguo" + Season.PlatForm);


            };

            btRefresh = new ButtonTexture("Share\\Button", "Button", new Vector2(430, 434), null) { Visible = true };
            btRefresh.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
            {
                // Both caches are cleared before rebuilding, so the panel immediately shows
                // whatever GetNewsBoard returns without them, or the loading message if that is
                // empty.
                if (Setting.Current != null)
                {
                    Setting.Current.NewsBoard = null;
                }
                if (ServerStatusManager.Current != null)
                {
                    ServerStatusManager.Current.NewsBoardList = null;
                }
                ReViewTextPanel();
                // The server request runs off the draw thread. The button stays disabled until the
                // panel is rebuilt, and if any step throws, the exception is swallowed and the
                // button enabled again.
                new SeasonTask((()=>
                {
                    try
                    {
                         btRefresh.Enable = false;
                        ServerStatusManager.RequestServer();
                        ReViewTextPanel();
                        btRefresh.Enable = true;
                    }
                    catch
                    {
                        btRefresh.Enable = true;
 
                    }
                })).Start();
                
            };
            // The panel is built here, before base.LoadContent, so textPanel exists before the
            // first Update or Draw.
            ReViewTextPanel();
            base.LoadContent();
        }

        private void ReViewTextPanel()
        {
            // Resets the change flag and rebuilds the panel from GetNewsBoard. Because an empty
            // result is replaced by the loading message, the non-empty check always passes and a
            // panel is always created.
            ServerStatusManager.NewsChanged = false;
            this.news = ServerStatusManager.GetNewsBoard( false);

            if (String.IsNullOrEmpty(news))
            {
                news = "游戏公告加载中，请稍候……";
            }

            if (!String.IsNullOrEmpty(news))
            {
                Rectangle textPanelRectangle;

                if (Session.Resolution == "800*480")
                {
                    // The 960*640 and 1136*640 layouts use the same rectangle, 22 px lower than
                    // 800*480. Any other resolution gets a wider 750 px panel starting at (105,
                    // 200).
                    textPanelRectangle = new Rectangle(55, 100, 650, 200);
                }
                else if (Session.Resolution == "960*640")
                {
                    textPanelRectangle = new Rectangle(55, 122, 650, 200);
                }
                else if (Session.Resolution == "1136*640")
                {
                    textPanelRectangle = new Rectangle(55, 122, 650, 200);
                }
                else
                {
                    textPanelRectangle = new Rectangle(105, 200, 750, 200);
                }
                this.textPanel =
                    new TextPanel(news, textPanelRectangle, TextPanelMode.LineByLine, false)
                    {
                        Color = Color.Black,
                        PreSpace = false
                    };
            }
        }

        public override void SetPosition()
        {
            if (Session.Resolution == "800*480")
            {
                btHome.Position = new Vector2(230, 434);
                btRefresh.Position = new Vector2(430, 434);

                posSilver = new Vector2(540f, 36f);
            }
            else if (Session.Resolution == "960*640")
            {
                btHome.Position = new Vector2(270, 487);
                btRefresh.Position = new Vector2(470, 487);

                posSilver = new Vector2(540f, 36f);
            }
            else if (Session.Resolution == "1136*640")
            {
                btHome.Position = new Vector2(270, 487);
                btRefresh.Position = new Vector2(470, 487);

                Vector2 offsetDraw = new Vector2(146, 0);
                posSilver = new Vector2(540f, 36f) + offsetDraw;
            }
            else
            {
                btHome.Position = new Vector2(330, 719);
                btRefresh.Position = new Vector2(580, 719);

                posSilver = new Vector2(725f, 46f);
            }

            // In Tencent pay mode the website button is hidden and its caption is skipped in Draw.
            // Refresh moves 120 px left, so at 800*480 it ends at (310, 434).
            if (SeasonBase.Current.PayMode == PayModeEnum.Tencent)
            {
                btHome.Visible = false;
                btRefresh.Position = btRefresh.Position + new Vector2(-120, 0);
            }
            base.SetPosition();
        }
        public override void HandleInput(object sender, float gameTime)
        {
            // The two buttons are updated from HandleInput, not Update, and only after 0.5 of
            // EntryTime.
            if (EntryTime > 0.5f)
            {
                btRefresh.Update();
                btHome.Update();
            }

            base.HandleInput(sender, gameTime);
        }

        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (UpdatePre(gameTime)) { return; }

            // While only the loading message (or nothing) is shown, the board is fetched every
            // frame. Once text is non-empty, ReViewTextPanel fetches it again and rebuilds the
            // panel.
            if (news == "游戏公告加载中，请稍候……" || String.IsNullOrEmpty(news))
            {
                news = ServerStatusManager.GetNewsBoard(false);
                if (!String.IsNullOrEmpty(news))
                {
                    ReViewTextPanel();
                }
            }

            // An open pop-up takes the update exclusively, so the text panel does not scroll and
            // the base (back button and panels) is not updated.
            if (PopUpPanel != null)
            {
                PopUpPanel.Update(Vector2.Zero, gameTime);
                return;
            }

            textPanel.Update(gameTime);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        public override void Draw()
        {
            base.Draw();

            btRefresh.Draw();
            // Button captions turn white while the pointer is over the button or it is selected,
            // and black otherwise.
            GameManager.CacheManager.DrawString(LightAncient, "刷新公告", btRefresh.Position + new Vector2(7, 6),
                btRefresh.MouseOver || btRefresh.Selected ? Color.White : Color.Black, false, false);

            btHome.Draw();
            if (SeasonBase.Current.PayMode != PayModeEnum.Tencent)
            {
                GameManager.CacheManager.DrawString(LightAncient, "前往官网", btHome.Position + new Vector2(6, 6),
                    btHome.MouseOver || btHome.Selected ? Color.White : Color.Black, false, false);
            }

            textPanel.Draw();

            // The version string uses posSilver, which SetPosition places near the top right
            // (shifted 146 px right at 1136*640).
            GameManager.CacheManager.DrawString(LightAncient, "当前版本：" + SeasonBase.GameVersion, posSilver, Color.White, false, false);

            // The pop-up is drawn last so it covers the news text and buttons.
            DrawAfter();
        }
    }
}
