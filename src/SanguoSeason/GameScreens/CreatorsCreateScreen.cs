/*
 * Shows a creation menu whose view is picked by CreateMode. The None view shows two avatar cards
 * framed by border buttons: the left one switches to the Story view and re-reads two purchase
 * flags from InAppPaymentBase, and the right one pushes a GeneralGameScreen. The Story view lists
 * three map series with their unlock state and a continue button that opens a BattleGameScreen
 * straight into its create flow. Back press returns a sub-view to None, or exits the screen from
 * None. SetPosition picks text offsets and the background scale from the session's resolution
 * string.
 */
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using System.Linq;

namespace SanguoSeason.GameScreens
{
    public class CreatorsCreateScreen : MenuBaseScreen
    {
        /// <summary>
        /// Drives which branch Update and Draw run and what back press does; set to Story by the
        /// left card and reset to None by back press.
        /// </summary>
        public CreateMode CreateMode;

        /// <summary>
        /// Top-left corners of the two avatar cards: vecBattle is the left card, labelled 剧本 in
        /// Draw, and vecHero the right one, labelled 人物; SetPosition writes the same values again.
        /// </summary>
        Vector2 vecHero = new Vector2(435, 120), vecBattle = new Vector2(68, 120);
        ButtonTexture btHero;
        ButtonTexture btBattle;
        Vector2 posWords;
        Vector2 posExt;
        ButtonTexture btNext;
        /// <summary>
        /// Unlock flags printed in the Story view; MainLand starts true and nothing here changes
        /// it, while the other two are recomputed each time the left card is pressed.
        /// </summary>
        bool MainLand = true, SouthChina, SeaAdventure;
        string[] maps;
        ListPagePanel mapList;

        /// <summary>
        /// Searches the screen manager's list for an instance of this screen; yields null when none
        /// is on the list.
        /// </summary>
        public static CreatorsCreateScreen Current
        {
            get
            {
                return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is CreatorsCreateScreen) as CreatorsCreateScreen;
            }
        }

        public CreatorsCreateScreen()
        {
            this.seasonTitle = "创造";
            this.viewTopBottom = false;
        }

        public override void LoadContent()
        {
            // Both sub-modes restore the menu title and go back to None, so only a press in None
            // leaves the screen.
            this.OnBackPress += (sender, e) =>
                {
                    if (this.CreateMode == CreateMode.None)
                    {
                        this.ExitScreen();
                    }
                    else if (this.CreateMode == CreateMode.Story)
                    {
                        this.seasonTitle = "创造";
                        this.CreateMode = CreateMode.None;
                    }
                    else if (this.CreateMode == CreateMode.Person)
                    {
                        this.seasonTitle = "创造";
                        this.CreateMode = CreateMode.None;
                    }
                };
            // The left card's border, shifted 5 px up and left of the avatar corner so it frames
            // the image.
            this.btHero = new ButtonTexture("MainMenu\\Border", "Border", vecBattle - new Vector2(5f, 5f));
            this.btHero.OnButtonPress += (sender, e) =>
            {
                this.seasonTitle = "剧本";
                this.CreateMode = CreateMode.Story;
                this.EnableTime = 0;
                // Purchase ownership is checked on every entry, so a product bought since the last
                // visit shows as unlocked.
                if (InAppPaymentBase.Current.ContainProduct("SouthChina"))
                {
                    SouthChina = true;//此为买断产品内容
                }
                else
                {
                    SouthChina = false;
                }
                if (InAppPaymentBase.Current.ContainProduct("SeaAdventure"))
                {
                    SeaAdventure = true;//此为买断产品内容
                }
                else
                {
                    SeaAdventure = false;
                }
            };
            // Pushes a new screen on top without calling ExitScreen, so this screen stays in the
            // manager's list.
            this.btBattle = new ButtonTexture("MainMenu\\Border", "Border", vecHero - new Vector2(5f, 5f));
            this.btBattle.OnButtonPress += (sender, e) =>
            {
                var sc = new GeneralGameScreen("");
                this.ScreenManager.AddScreen(sc);
                this.EnableTime = 0;
            };

            this.btNext = new ButtonTexture("Share\\Button", "Button", new Vector2(339, 430))
            {
                ViewText = "继续",
                ViewTextPos = new Vector2(28, 5),
                ViewTextColor1 = SeasonColor.ShadowBlack,
                ViewTextColor2 = Color.White,
            };
            this.btNext.OnButtonPress += (sender0, e0) =>
            {
                //这个调整为只要读这个木件的参数，打开界面就直接开始
                var sc = new BattleGameScreen();
                // The battle screen is added first, then switched to its create view, and its
                // create button is pressed in code, so the player skips that screen's own menu.
                CoreGame.Current.ScreenManager.AddScreen(sc);
                sc.TurnCreate();
                sc.btCreate.PressButton();
            };
            base.LoadContent();
        }

        public override void SetPosition()
        {
            base.SetPosition();

            // Card corners are reset before the resolution branches, which only set text offsets
            // and scale.
            vecHero = new Vector2(435, 120);
            vecBattle = new Vector2(68, 120);
            if (GameManager.Session.Resolution == "800*480")
            {
                this.posWords = new Vector2(20, 108);
                this.posExt = Vector2.Zero;
                // whiteScaleOrigin and whiteScale receive the same value; for 800*480 no scaling
                // is applied.
                this.whiteScaleOrigin = whiteScale = new Vector2(1f, 1f);
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                this.posWords = new Vector2(20, 108);
                this.posExt = Vector2.Zero;
                // Horizontal scale follows InputManager.ScaleDraw.X while vertical scale is fixed.
                this.whiteScaleOrigin = whiteScale = new Vector2(InputManager.ScaleDraw.X, 1.1657014f);
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                this.posWords = new Vector2(20, 108);
                this.posExt = Vector2.Zero;
                this.whiteScaleOrigin = whiteScale = new Vector2(1.1833333f, 1.165f);
            }
            else
            {
                // Any unlisted resolution string lands here, e.g. an unknown value gives posWords
                // (50,196), posExt (30,128) and scale (1.28,1.75).
                this.posWords = new Vector2(50, 196);
                this.posExt = new Vector2(30, 128);
                this.whiteScaleOrigin = whiteScale = new Vector2(1.28f, 1.75f);
            }
        }

        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // When UpdatePre returns true the whole frame is skipped, base.Update included.
            if (this.UpdatePre(gameTime)) return;
            //增加一个标题菜单
            if (this.CreateMode == CreateMode.None)
            {
                // The cards take no input until EntryTime passes 0.5, so a press carried over from
                // the previous screen is not acted on.
                if (this.EntryTime > 0.5f)
                {
                    btHero.Update();
                    btBattle.Update();
                }
            }
            else if (this.CreateMode == CreateMode.Story)
            {
                btNext.Update();
            }
            else if (this.CreateMode == CreateMode.Person)
            {

            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw()
        {
            // The base background is drawn first and DrawAfter last, so the mode content sits
            // between them.
            base.Draw();

            if (this.CreateMode == CreateMode.None)
            {
                CacheManager.DrawAvatar(@"Avatars\Story\BeiHaiJiuKongRong.jpg", vecBattle, Color.White, new Vector2(0.5849057f, 0.84150946f));
                CacheManager.DrawAvatar(@"Avatars\Story\BaiXingHuanYue.jpg", vecHero, Color.White, new Vector2(0.5849057f, 0.84150946f));
                btHero.Draw();
                btBattle.Draw();
                // Labels sit at card corner plus (128,262), e.g. left card (68,120) puts 剧本 at
                // (196,382).
                CacheManager.DrawString(LightAncient, "剧本", vecBattle + new Vector2(128, 262), Color.Black);
                CacheManager.DrawString(LightAncient, "人物", vecHero + new Vector2(128, 262), Color.Black);
            }
            else if (this.CreateMode == CreateMode.Story)
            {
                // Rows are spaced 50 px apart from y 140, with the unlock status in a column at x
                // 220.
                CacheManager.DrawString(LightAncient, "华夏大陆系列地图：", new Vector2(20, 90), Color.Black);
                CacheManager.DrawString(LightAncient, "·华夏大陆 ", new Vector2(20, 140), Color.Black);
                CacheManager.DrawString(LightAncient, MainLand ? "已解锁" : "未解锁", new Vector2(220, 140), SeasonColor.DarkRed);
                CacheManager.DrawString(LightAncient, "·海外仙山 ", new Vector2(20, 190), Color.Black);
                CacheManager.DrawString(LightAncient, SeaAdventure ? "已解锁" : "未解锁", new Vector2(220, 190), SeasonColor.DarkRed);
                CacheManager.DrawString(LightAncient, "·南部中国 ", new Vector2(20, 240), Color.Black);
                CacheManager.DrawString(LightAncient, SouthChina ? "已解锁" : "未解锁", new Vector2(220, 240), SeasonColor.DarkRed);
                btNext.Draw();
            }
            else if (this.CreateMode == CreateMode.Person)
            {

            }
            this.DrawAfter();
        }
    }
}
