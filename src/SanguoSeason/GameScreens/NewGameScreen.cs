/*
 * Mode-selection screen with two bordered picture buttons, one opening a HeroGameScreen and one a
 * BattleGameScreen, each with a caption and, on some resolutions, a one-line description. It turns
 * on the review and account panels from MenuBaseScreen and relies on the base for the frame, back
 * button and pop-up handling. Layout is recomputed per resolution in SetPosition, which the base
 * LoadContent calls after these buttons exist.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;

namespace SanguoSeason.GameScreens
{
    class NewGameScreen : MenuBaseScreen
    {
        private ButtonTexture btHero;
        private ButtonTexture btBattle;

        /// <summary>
        /// The hero image, hero button and hero caption are all placed from vecBattle (the left
        /// column, x = 68 at 800*480). The battle ones use vecHero (the right column, x = 435).
        /// </summary>
        private Vector2 vecHero = new Vector2(435, 130);
        private Vector2 vecBattle = new Vector2(68, 130);

        public NewGameScreen() : base()
        {
            seasonTitle = "新的历程";
            seasonDesc = "请选择你喜欢的游戏模式";
        }

        public override void LoadContent()
        {
            // The border button's position is 6 px up and left of its image so the border frames
            // it. At 800*480 the hero button sits at (62, 124).
            btHero = new ButtonTexture("MainMenu\\Border", "Border", vecBattle - new Vector2(6, 6), null);
            btHero.OnButtonPress +=
                delegate(object sender, ButtonPressEventArgs e)
                {
                    HeroGameScreen screen = new HeroGameScreen();

                    ScreenManager.AddScreen(screen);
                    // The hero screen opens with its back button hidden, while the battle screen
                    // shows its own. In both cases EnableTime is reset to 0 so this screen's back
                    // button pauses briefly.
                    screen.btBack.Visible = false;
                    EnableTime = 0;
                };

            btBattle = new ButtonTexture("MainMenu\\Border", "Border", vecHero - new Vector2(6, 6), null);
            btBattle.OnButtonPress +=
                delegate(object sender, ButtonPressEventArgs e)
                {
                    BattleGameScreen screen = new BattleGameScreen();
                    ScreenManager.AddScreen(screen);
                    screen.btBack.Visible = true;
                    EnableTime = 0;
                };
            // These flags are set before base.LoadContent because the base only builds the review
            // and account panels there.
            ViewReview = true;
            ViewAccount = true;

            // The buttons already exist at this point, so the SetPosition override reached from
            // the base LoadContent can reposition them.
            base.LoadContent();
        }

        public override void SetPosition()
        {
            if (Session.Resolution == "800*480")
            {
                vecHero = new Vector2(435, 130);
                vecBattle = new Vector2(68, 130);
            }
            else if (Session.Resolution == "960*640")
            {
                vecHero = new Vector2(435, 117);
                vecBattle = new Vector2(68, 117);
            }
            else if (Session.Resolution == "1136*640")
            {
                // Example at 1136*640: the hero picture is at (123, 117) with its button at (117,
                // 111), and the battle picture is at (518, 117) with its button at (512, 111).
                vecHero = new Vector2(518, 117);
                vecBattle = new Vector2(123, 117);
            }
            else
            {
                vecHero = new Vector2(568, 197);
                vecBattle = new Vector2(146, 197);
            }

            // The buttons are repositioned after the vectors change. The constructor-time
            // positions hold only until this first call.
            btHero.Position = vecBattle - new Vector2(6, 6);
            btBattle.Position = vecHero - new Vector2(6, 6);

            base.SetPosition();
        }

        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // An open pop-up takes this screen's update exclusively, so the mode buttons and the
            // base update, including back and panels, are skipped.
            if (UpdatePre(gameTime)) { return; }

            if (PopUpPanel != null)
            {
                PopUpPanel.Update(Vector2.Zero, gameTime);
                return;
            }

            // Mode buttons only react after 0.5 of EntryTime, so they do not respond in the
            // screen's first moments.
            if (EntryTime > 0.5f)
            {
                btHero.Update();
                btBattle.Update();
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        public override void Draw()
        {
            // The base draws the frame first, and the mode pictures and buttons are then painted
            // on top of the whiteboard.
            base.Draw();

            GameManager.CacheManager.Draw("MainMenu\\Hero", vecBattle);
            GameManager.CacheManager.Draw("MainMenu\\Battle", vecHero);

            btHero.Draw();
            btBattle.Draw();

            // The description lines only exist for 960*640, 1136*640 (shifted 53 px right) and
            // 1024*768 (with a red divider and unscaled text). 800*480 and any other resolution
            // show captions only.
            if (Session.Resolution == "960*640")
            {
                GameManager.CacheManager.DrawString(LightAncient, "英雄模式：广揽人才，历经波折，寻访秘策，席卷天下，再创治世。", new Vector2(62, 405), Color.Black, 0, Vector2.Zero, 0.85f, SpriteEffects.None, 1f, false, false);
                GameManager.CacheManager.DrawString(LightAncient, "战役模式：即时策略，君主任命，巡视各地，带兵布阵，一统江山。", new Vector2(62, 442), Color.Black, 0, Vector2.Zero, 0.85f, SpriteEffects.None, 1f, false, false);
            }
            else if (Session.Resolution == "1136*640")
            {
                GameManager.CacheManager.DrawString(LightAncient, "英雄模式：广揽人才，历经波折，寻访秘策，席卷天下，再创治世。", new Vector2(62, 405) + new Vector2(53, 0), Color.Black, 0, Vector2.Zero, 0.85f, SpriteEffects.None, 1f, false, false);
                GameManager.CacheManager.DrawString(LightAncient, "战役模式：即时策略，君主任命，巡视各地，带兵布阵，一统江山。", new Vector2(62, 442) + new Vector2(53, 0), Color.Black, 0, Vector2.Zero, 0.85f, SpriteEffects.None, 1f, false, false);
            }

            else if (Session.Resolution == "1024*768")
            {
                GameManager.CacheManager.Draw("MainMenu\\Line-Red2", new Vector2(30, 500));
                GameManager.CacheManager.DrawString(LightAncient, "英雄模式：刘皇叔广揽人才，历经波折，寻访秘策，席卷天下，再创治世。", new Vector2(65f, 540f), Color.Black, false, false);
                GameManager.CacheManager.DrawString(LightAncient, "战役模式：即时策略，君主任命，巡视各地，带兵布阵，一统江山。", new Vector2(65f, 595f), Color.Black, false, false);

            }

            // Each caption sits at its picture's position plus (100, 242), below the image.
            GameManager.CacheManager.DrawString(LightAncient, "英雄模式", vecBattle + new Vector2(100, 242), GameManager.SeasonColor.DarkRed, false, false);
            GameManager.CacheManager.DrawString(LightAncient, "战役模式", vecHero + new Vector2(100, 242), GameManager.SeasonColor.DarkRed, false, false);

            // The pop-up is drawn last so it covers the mode pictures and captions.
            DrawAfter();
        }
    }
}
