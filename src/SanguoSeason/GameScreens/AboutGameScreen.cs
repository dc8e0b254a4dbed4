/*
 * Builds the about screen: a fixed introduction shown in a text panel over a faded backdrop image,
 * plus a home-page link button. LoadContent creates the button and sizes the text area from the
 * session resolution string, and SetPosition places the button by the same string. Each frame,
 * Update hands input to an open pop-up panel before anything else, and Draw layers the button's
 * caption and the text above the base screen.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SanguoSeason.GamePanels;
using SeasonContracts;
using SanguoSeason.Tools;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;


namespace SanguoSeason.GameScreens
{
    class AboutGameScreen : MenuBaseScreen
    {
        string message;

        /// <summary>
        /// Looks up the live instance among the screen manager's screens, so it is null whenever
        /// this screen is not on the stack.
        /// </summary>
        public static AboutGameScreen Current { get {
                return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is AboutGameScreen) as AboutGameScreen;

            } }

        TextPanel textPanel;
        ButtonTexture btHome;

        public AboutGameScreen()
        {
            seasonTitle = "游戏介绍";
            whiteBoard = "MainMenu\\TaoyuanJieyi";
            whiteBoardColor = Color.White * 0.6f;
            // The three string pieces are joined into one message, and LoadContent later prefixes
            // two spaces to it as an indent.
            message = "在重新审视三国单机游戏这一题材之後，我们发现其仍大有可为，传统的文明精神仍远远地尚未挖掘出来。研究古籍，开始了一种全新的创作，一系列的创新增进了游戏体验，希望你能喜欢。游戏分英雄模式与战役模式。" +
                "前者讲述了刘备从一无所有到小有声名，广揽人才，然後历经波折，漂泊天涯，最後从海外仙山寻访秘策，绝地反击，乃至席卷天下，再创治世的故事……" +
                "致力于优秀创意游戏，关注玩家每一个意见，有建议可评分，或关注微信公号studio-example。";
            ViewReview = true;
            ViewAccount = true;
            ViewNews = true;


        }

        public override void LoadContent()
        {

            btHome = new ButtonTexture( "Share\\Button", "Button", new Vector2( 345, 434 ) ,null) { Visible = true, };
            
            // Pressing the button opens the web site's default page with a query naming the
            // current platform, for example "from=Sanguo" followed by that platform's ToString
            // text.
            btHome.OnButtonPress += new ButtonPressEventHandler( ( s, e) =>
            {
                SeasonBase.Current.OpenLink(WebTools.WebSite + "/default.aspx?from=Sanguo"+Season.PlatForm.ToString());
            } );
            if (Season.PlatForm != PlatForm.iOS)
            {
                btHome.Visible = false;
            }
            // Any resolution string other than the three listed falls through to the last, wider
            // rectangle.
            Rectangle rct_text = new Rectangle( 0, 0, 0, 0);
            if (Session.Resolution == "800*480")
            {
                rct_text = new Rectangle(65, 105, 620, 200);
            }
            else if (Session.Resolution == "960*640")
            {
                rct_text = new Rectangle(65, 127, 620, 200);
            }
            else if (Session.Resolution == "1136*640")
            {
                rct_text = new Rectangle(137, 127, 620, 200);
            }
            else
            {
                rct_text = new Rectangle(121, 235, 720, 200);
            }
           
            textPanel = new TextPanel("  " + message, rct_text, TextPanelMode.LineByLine, true)
            {
                Color = Color.Black,
            };
            if (Season.PlatForm == PlatForm.iOS)
            {
                btHome.Visible = false;
            }
            base.LoadContent();
        }
        public override void SetPosition()
        {
            if (Session.Resolution == "800*480")
            {
                btHome.Position = new Vector2(345, 434);

            }
            else if (Session.Resolution == "960*640")
            {
                btHome.Position = new Vector2(345, 434);
            }
            else if (Session.Resolution == "1136*640")
            {
                btHome.Position = new Vector2(345, 434);
            }
            else
            {
                // For unlisted resolutions the two vectors sum to (450, 713).
                btHome.Position = new Vector2(345, 428) + new Vector2(105, 285);
               
            }
            base.SetPosition();
        }


        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // A true result from UpdatePre ends this frame's update early.
            if (UpdatePre(gameTime))
                return;

            // An open pop-up takes the whole update, so the button, the text and the base screen
            // stay frozen until it closes.
            if (PopUpPanel != null)
            {
                PopUpPanel.Update(Vector2.Zero, gameTime);
                return;
            }

            btHome.Update();
            textPanel.Update(gameTime);
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw()
        {
            base.Draw();
            btHome.Draw();
            if (btHome.Visible)
            {
                // The caption sits 6 pixels right and down from the button and turns white while
                // the button is hovered or selected.
                CacheManager.DrawString(LightAncient, "前往官网", btHome.Position + new Vector2(6, 6), btHome.MouseOver || btHome.Selected ? Color.White : Color.Black, false, false);
            }
            textPanel.Draw();
            // DrawAfter runs last so that whatever it draws lands on top of the text.
            DrawAfter();
        }
    }
}
