/*
 * Shared base for the menu screens. LoadContent wires a back button and builds the optional
 * review, account, news, silver and cloud panels chosen by the View flags. It then calls the
 * virtual SetPosition, which lays out the screen for the current Session.Resolution. Each frame,
 * Update routes input to a pop-up if one exists, and otherwise to the back button and to each
 * enabled panel. Draw paints the frame (title bar, whiteboard, bottom bar, or a full background),
 * then the panels and the description. Subclasses call DrawAfter last so the pop-up covers their
 * own content.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using SanguoSeason.Tools;

namespace SanguoSeason.GameScreens
{
    public class MenuBaseScreen : GameScreen
    {
        /// <summary>
        /// The three back events form a priority chain: OnBackPress, then OnBackPressBase, then
        /// OnBackPressParent. Only the first one with a handler runs, and the screen exits only
        /// when none has a handler.
        /// </summary>
        protected event EventHandler OnBackPressParent;
        protected event EventHandler OnBackPressBase;
        protected event EventHandler OnBackPress;
        /// <summary>
        /// When false, Draw replaces the top bar, whiteboard and bottom bar with the full Creators
        /// background and places the title at the top-left.
        /// </summary>
        public bool viewTopBottom = true;

        public Vector2 posSeasonTitle = new Vector2(280f, 22f);

        public string seasonTitle = "";
        protected string seasonDesc = "";
        protected Vector2 posWhiteBoard = new Vector2(0f, 94f);
        /// <summary>
        /// Texture key drawn over the whiteboard at whiteScale. It is skipped when null or empty.
        /// </summary>
        protected string whiteBoard = "";
        /// <summary>
        /// SetPosition sets this equal to whiteScaleOrigin. It is public and is used only for the
        /// overlay and the full background, so it can be changed without resizing the plain
        /// whiteboard.
        /// </summary>
        public Vector2 whiteScale;
        public Vector2 whiteScaleOrigin;
        protected Color whiteBoardColor = Color.White;
        private Vector2 vecBottom = new Vector2(0f, 422f);
        protected Vector2 posDesc = new Vector2(235, 435);
        private Vector2 vecHero = new Vector2(68, 130);
        private Vector2 vecBattle = new Vector2(435, 130);
        protected bool scale = false;

        /// <summary>
        /// While non-null, this pop-up takes input ahead of the back button and the panels. It is
        /// drawn only through DrawAfter.
        /// </summary>
        public PopUpPanel PopUpPanel = null;

        public ButtonTexture btBack = null;

        //账户
        private AccountPanel accountPanel = null;
        private NewsPanel newsPanel = null;
        /// <summary>
        /// These flags must be set before LoadContent runs. The panels are only constructed there,
        /// while SetPosition, Update and Draw call them whenever the flag is true.
        /// </summary>
        public bool ViewAccount = false;
        public bool ViewReview = false;
        public bool ViewNews = false;
        public bool ViewSilver = false;
        public bool ViewCloud = false;
        private ReviewPanel reviewPanel = null;

        //元宝
        public SilverPanel silverPanel = null;
        public CloudPanel cloudPanel = null;
        public MenuBaseScreen()
            : base()
        {

        }

        public override void LoadContent()
        {
            btBack = new ButtonTexture("Share\\Back", "Back", new Vector2(722f, 428f), null);
            btBack.OnButtonPress +=
                delegate(object sender, ButtonPressEventArgs e)
                {

                    // Setting EnableTime to 0 after a handler runs stops Update from reacting to
                    // the back button until EnableTime is above 0.2 again. The ExitScreen path
                    // does not reset it.
                    if (OnBackPress != null)
                    {
                        OnBackPress(null, null);
                        EnableTime = 0;

                        return;
                    }
                    else if (OnBackPressBase != null)
                    {
                        OnBackPressBase(null, null);
                        EnableTime = 0;

                        return;
                    }
                    else if (OnBackPressParent != null)
                    {
                        OnBackPressParent(null, null);
                        EnableTime = 0;

                        return;
                    }
                    else
                    {
                        ExitScreen();
                    }
                };

            alpha = 1f;

            if (ViewReview)
            {
                reviewPanel = new ReviewPanel();
            }

            if (ViewAccount)
            {
                accountPanel = new AccountPanel();
            }

            if (ViewNews)
            {
                newsPanel = new NewsPanel();
            }

            if (ViewSilver)
            {
                silverPanel = new SilverPanel();
            }

            if (ViewCloud)
            {
                cloudPanel = new CloudPanel();
            }

            // btBack must exist before this call because SetPosition moves it. As SetPosition is
            // virtual, subclass overrides also run here, so a subclass must create its own buttons
            // before calling base.LoadContent.
            SetPosition();

            base.LoadContent();
        }

        public override void SetPosition()
        {
            // Any resolution string other than the three listed falls to the last branch, which
            // uses larger coordinates sized for 1024*768-class layouts.
            if (Session.Resolution == "800*480")
            {
                vecBottom = new Vector2(0f, 422f);
                posWhiteBoard = new Vector2(0f, 94f);
                whiteScaleOrigin = whiteScale = new Vector2(1f, 1f);
                btBack.Position = new Vector2(722f, 428f);
                posDesc = new Vector2(228, 440);
                posSeasonTitle = new Vector2(280f, 22f);
            }
            else if (Session.Resolution == "960*640")
            {
                // On the taller 960*640 screen, the bottom bar, back button and description move
                // down 53 px. The whiteboard stretches 1.165 times vertically, while the title
                // keeps its 800*480 spot.
                Vector2 offsetDraw960 = new Vector2(0, 53);

                vecBottom = new Vector2(0f, 422f) + offsetDraw960;
                posWhiteBoard = new Vector2(0f, 94f);
                whiteScaleOrigin = whiteScale = new Vector2(1f, 1.165f);
                btBack.Position = new Vector2(722f, 428f) + offsetDraw960;
                posDesc = new Vector2(228, 440) + offsetDraw960;
                posSeasonTitle = new Vector2(280f, 22f);
            }
            else if (Session.Resolution == "1136*640")
            {
                Vector2 offsetDraw1136 = new Vector2(0, 53);
                Vector2 offsetPosSeasonTitle1136 = new Vector2(50f, 0f);
                Vector2 offsetBack = new Vector2(146, 0);

                vecBottom = new Vector2(0f, 422f) + offsetDraw1136;
                posWhiteBoard = new Vector2(0f, 94f);
                // The whiteboard also stretches horizontally by 1136/960 ≈ 1.183. The back button
                // ends at (722+146, 428+53) = (868, 481), the description at (308, 493) and the
                // title at (280+50+31, 22) = (361, 22).
                whiteScaleOrigin = whiteScale = new Vector2(1136f / 960f, 1.165f);
                btBack.Position = new Vector2(722f, 428f) + offsetDraw1136 + offsetBack;
                posDesc = new Vector2(228, 440) + offsetDraw1136 + new Vector2(80, 0);
                posSeasonTitle = new Vector2(280, 22) + offsetPosSeasonTitle1136 + new Vector2(31, 0);
            }
            else
            {
                vecBottom = new Vector2(0f, 694f);
                posWhiteBoard = new Vector2(0f, 120f);
                // Here the horizontal whiteboard scale follows the global draw scale rather than a
                // fixed ratio.
                whiteScaleOrigin = whiteScale = new Vector2(InputManager.ScaleDraw.X, 1.75f);
                btBack.Position = new Vector2(933f, 708f);
                posDesc = new Vector2(328, 720);
                posSeasonTitle = new Vector2(400f, 32f);
            }


            // Panels lay themselves out after the screen's own positions are set, and each panel
            // is touched only if its flag is on.
            if (ViewAccount)
            {
                accountPanel.SetPosition();
            }
            if (ViewReview)
            {
                reviewPanel.SetPosition();
            }


            if (ViewNews)
            {
                newsPanel.SetPosition();
            }

            if (ViewSilver)
            {
                silverPanel.SetPosition();
            }

            if (ViewCloud)
            {
                cloudPanel.SetPosition();
            }
        }
        public override void HandleInput(object sender, float gameTime)
        {
            base.HandleInput(sender, gameTime);
        }

        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // For the first 0.2 of EnableTime, neither the pop-up nor the back button is updated,
            // but the panels and the base still are. After that, an open pop-up receives the
            // update exclusively and the rest of the frame is skipped.
            if (EnableTime > 0.2f)
            {
                if (PopUpPanel != null)
                {
                    PopUpPanel.Update(Vector2.Zero, gameTime);
                    return;
                }

                // A hardware back press fires the same handler chain as tapping the button, but
                // only while btBack.Enable is true. Otherwise the button just processes its own
                // input.
                if ((GameManager.InputManager.IsBackPressed && btBack.Enable))
                {
                    btBack.PressButton();
                }
                else
                {
                    btBack.Update();
                }
            }
            if (ViewAccount)
            {
                accountPanel.Update();
            }
            if (ViewReview)
            {
                reviewPanel.Update();
            }

            if (ViewNews)
            {
                newsPanel.Update(gameTime);
            }

            if (ViewSilver)
            {
                silverPanel.Update();
            }

            if (ViewCloud)
            {
                cloudPanel.Update();
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw()
        {
            base.DrawPre();

            if (viewTopBottom)
            {
                // In the bar layout the order is: top bar, whiteboard, optional overlay, bottom
                // bar, then the title, so the title sits above the top bar.
                GameManager.CacheManager.Draw("Share\\Top", Vector2.Zero, null, Color.White, SpriteEffects.None, GameManager.InputManager.ScaleDraw);
                GameManager.CacheManager.Draw("Share\\WhiteBoard", posWhiteBoard, null, Color.White, SpriteEffects.None, whiteScaleOrigin);
                if (!String.IsNullOrEmpty(whiteBoard)) { GameManager.CacheManager.Draw(whiteBoard, posWhiteBoard, null, whiteBoardColor, SpriteEffects.None, whiteScale); }
                GameManager.CacheManager.Draw("Share\\Bottom", vecBottom, null, Color.White, SpriteEffects.None, GameManager.InputManager.ScaleDraw);
                // Under the CreatorsSeason product, the title is shifted 58 px right and drawn in
                // ShadowBlack instead of white.
                GameManager.CacheManager.DrawString(LightAncientL, seasonTitle, SeasonBase.Product == "CreatorsSeason" ? posSeasonTitle + new Vector2(58, 0) : posSeasonTitle, SeasonBase.Product == "CreatorsSeason" ? GameManager.SeasonColor.ShadowBlack : Color.White, false, false);
            }
            else
            {
                GameManager.CacheManager.Draw("Creators\\Background1", Vector2.Zero, null, Color.White, SpriteEffects.None, whiteScale);
                // A 30%-opacity fade layer is drawn over the background so the dark-red title
                // stays readable.
                GameManager.CacheManager.Draw("Share\\FadeScreen2", this.fadeScreenDestination, Color.White * 0.3f);

                GameManager.CacheManager.DrawString(LightAncientL, seasonTitle, new Vector2(15, 10), GameManager.SeasonColor.DarkRed, false, false);
            }

            // The back button and panels are drawn after the frame in both layouts. The
            // description text comes last, just before the base draw.
            btBack.Draw();
            if (ViewReview)
            {
                reviewPanel.Draw();
            }
            if (ViewAccount)
            {
                accountPanel.Draw(alpha);
            }
            if (ViewNews)
            {
                newsPanel.Draw(Color.White);
            }
            if (ViewSilver)
            {
                silverPanel.Draw(alpha);
            }

            if (ViewCloud)
            {
                cloudPanel.Draw(alpha);
            }
            GameManager.CacheManager.DrawString(LightAncient, seasonDesc, posDesc, Color.White, false, false);
            base.Draw();
        }

        /// <summary>
        /// Draw does not call this. Subclasses call it at the very end of their Draw so the pop-up
        /// lies above everything they add.
        /// </summary>
        public void DrawAfter()
        {
            if (PopUpPanel != null)
            {
                PopUpPanel.Draw();
            }
        }

        /// <summary>
        /// The events are protected, so outside code uses these methods to drop the handlers at
        /// each level of the chain. Clearing all three makes the back button exit the screen.
        /// </summary>
        public void ClearEvent()
        {
            OnBackPress = null;
        }
        public void ClearEventBase()
        {
            OnBackPressBase = null;
        }

        public void ClearEventParent()
        {
            OnBackPressParent = null;
        }
    }
}
