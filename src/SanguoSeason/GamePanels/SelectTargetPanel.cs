/*
 * Shows a dimmed overlay asking the player to pick a city or barracks, with a Back button.
 * Pressing Back fades the panel out over half a second. It then resets MainGameScreen's target
 * selection to None and removes the panel from that screen. Layout positions are fixed per
 * resolution in the constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;

namespace SanguoSeason.GamePanels
{
    public class SelectTargetPanel:Panel
    {
        /// <summary>
        /// Prompt text and its screen position; both are set by the constructor and can be replaced
        /// by callers.
        /// </summary>
        public string Message { get; set; }
        public Vector2 MessagePos { get; set; }
        public event EventHandler<EventArgs> OnExit;
        private float entryTime;
        private float exitTime;
        private ButtonTexture btBack;
        private bool isExiting;
        /// <summary>
        /// Left edge shared by both TextSide strips drawn above and below the message.
        /// </summary>
        private float posX;
        private float posY;
        private Rectangle fadeScreenDestination = new Rectangle(0, 0, SWidth, SHeight);

        /// <summary>
        /// Every layout takes posX from ComputeCenterBasePosition of 357, and the button's x from
        /// the button width. 1136*640 moves the strips right by 85; the default layout moves the
        /// button right by 53 and down to y = 640.
        /// </summary>
        public SelectTargetPanel()
        {
            aoe = 0;
            btBack = new ButtonTexture("Share\\Button-Light", "Button-Light");
            btBack.OnButtonPress += (sender, e) => isExiting = true;
            Message = "请选择前往的城池或兵营";
            if (GameManager.Session.Resolution == "800*480")
            {
                MessagePos = new Vector2(245, 77);
                posX = 357.ComputeCenterBasePosition().X;
                posY = 0f;
                btBack.Position = new Vector2(btBack.Rectangle.Value.Width.ComputeCenterBasePosition().X, 420);
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                MessagePos = new Vector2(235, 77);
                posX = 357.ComputeCenterBasePosition().X;
                posY = 0f;
                btBack.Position = new Vector2(btBack.Rectangle.Value.Width.ComputeCenterBasePosition().X, 420);
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                MessagePos = new Vector2(285, 77);
                posX = 357.ComputeCenterBasePosition().X + 85;
                posY = 0f;
                btBack.Position = new Vector2(btBack.Rectangle.Value.Width.ComputeCenterBasePosition().X, 420);
            }
            else
            {
                MessagePos = new Vector2(359, 77);
                posX = 357.ComputeCenterBasePosition().X;
                posY = 38;
                btBack.Position = new Vector2(btBack.Rectangle.Value.Width.ComputeCenterBasePosition().X + 53, 640);
            }
        }

        public override void Update(Vector2 pos, float gameTime)
        {
            // Fades in over one second; once Back is pressed, opacity instead falls from 1 to 0
            // over half a second.
            entryTime += gameTime;
            if (entryTime < 1)
                aoe = entryTime;
            else
                aoe = 1;
            if (isExiting)
            {
                exitTime += gameTime;
                // At the end of the fade, target selection is cleared before the screen drops its
                // reference to this panel.
                if (exitTime >= .5)
                {
                    exitTime = .5f;
                    MainGameScreen.Current.SelectTargetType = SelectTargetType.None;
                    MainGameScreen.Current.selectTargetPanel = null;
                }
                aoe = 1 - exitTime * 2;
            }
            btBack.Update();            
        }

        public override void Draw()
        {
            // Dims the screen at up to 50% opacity.
            CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * aoe * .5f);
            CacheManager.Draw("MainGame\\TextSide", new Vector2(posX, 60), Color.White * aoe);
            CacheManager.DrawString(CoreGame.Current.LightAncient, Message, MessagePos, Color.White * aoe, false, false);
            CacheManager.Draw("MainGame\\TextSide", new Vector2(posX, 112), Color.White * aoe);
            btBack.Draw(null, Color.White * aoe);
            // Draws the Back label over the button, white when hovered or selected and black
            // otherwise, faded with the panel.
            CacheManager.DrawString(CoreGame.Current.LightAncient, "返回", btBack.Position + new Vector2(17, 1), (btBack.MouseOver || btBack.Selected ? Color.White : Color.Black) * aoe, false, false);
        }
    }
}
