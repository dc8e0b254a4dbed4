/*
 * Shows a sequence of dialogue lines in a strip at the bottom of the screen, pairing each Message
 * entry with the Speaker entry at the same index. Update fades each line in and advances
 * MessageIndex either after the auto-close delay or on a debounced tap inside the strip. Reaching
 * the end raises Accepted and clears MainGameScreen's PopUp2Panel. When btAccept is set, btCancel
 * must be set too, and the last line waits for one of the two buttons. Draw clamps the index so
 * the final line stays visible after the sequence ends.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameScreens;


namespace SanguoSeason.GamePanels
{
    public class PopUp2Panel : Panel
    {
        public int MessageIndex = 0;
        private string[] Message;
        private string[] Speaker;
        /// <summary>
        /// A null argument becomes 8 in the constructor, so after construction the delay always has
        /// a value.
        /// </summary>
        private int? AutoCloseInSeconds;
        private float elapsedTime = 0;


        /// <summary>
        /// The field is static, so it is shared by every popup, and each new instance replaces it
        /// when constructed.
        /// </summary>
        private static AnimatedTexture pressTexture;


        private Vector2 Position;                
        public event EventHandler<EventArgs> Accepted;
        public event EventHandler<EventArgs> Cancelled;


        public ButtonTexture btAccept = null;
        public ButtonTexture btCancel = null;

        public float EntryTime = 0;
        public DateTime? LastClickTime = null;
        public float alpha = 0;

        Color color = Color.White;

        Vector2 extPos = Vector2.Zero;

        public PopUp2Panel(string[] message, string[] speaker, int? autoCloseInSeconds = null, string[] buttons = null)
        {
            this.Message = message;
            this.Speaker = speaker;
            this.AutoCloseInSeconds = autoCloseInSeconds;
            if (!AutoCloseInSeconds.HasValue)
                AutoCloseInSeconds = 8;
            SeasonBase.Current.PlayEffect("Sound\\Message");
            SetPositions();
            pressTexture = new AnimatedTexture("Share\\PressAttention", "PressAttention", null, true, 5);
        }


        public void RaiseAcceptedEvent()
        {

            if (Accepted != null)
            {
                Accepted(null, null);
                // Clearing the handlers after invoking them means Accepted fires at most once per
                // subscription, even though the auto-close, tap and button paths can each reach
                // this method.
                this.Accepted = null;
            }
        }



        public void ClearEvent()
        {
            this.Accepted = null;
            this.Cancelled = null;
        }




        public override void SetPositions()
        {
            // Any resolution not listed falls to the last branch, which places the strip at y 710
            // and shifts the avatar and text 30 pixels right through extPos.
            if (GameManager.Session.Resolution == "800*480")
            {
                Position = new Vector2(0, 430);
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                Position = new Vector2(0, 483);
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                Position = new Vector2(0, 483);                
            }
            else
            {
                Position = new Vector2(0, 710);
                extPos = new Vector2(30, 0);
            }

        }



        public override void Update(Vector2 pos, float gameTime)
        {
            elapsedTime += gameTime;
            // Fades in over the first second, so an elapsedTime of 0.5 gives alpha 0.5. Every
            // advance resets elapsedTime, so each line fades in again.
            if (elapsedTime <= 1)
            {
                alpha = elapsedTime;
            }
            else
            {
                alpha = 1;
            }

            // 自动关闭
            if (AutoCloseInSeconds != null && elapsedTime >= AutoCloseInSeconds.Value)
            {
                MessageIndex ++; // auto click ok
                // Both the timed advance and advancing by tap reset elapsedTime.
                elapsedTime = 0;
                if (MessageIndex >= Message.Length)
                {
                    // Accepted is raised before the screen reference is cleared here, which is the
                    // reverse of the order used on the tap path below.
                    RaiseAcceptedEvent();
                    GameScreens.MainGameScreen.Current.PopUp2Panel = null;
                }
            }

           
            pressTexture.UpdateFrame(gameTime);


            // 是否是二选一对话
            if (btAccept != null && MessageIndex == Message.Length - 1)
            {
                btAccept.Update(poX, poY, Position);
                btCancel.Update(poX, poY, Position);

                if (InputManager.IsPressed)
                {
                    if (btAccept.MouseOver)
                    {
                        if (Accepted != null)
                        {
                            RaiseAcceptedEvent();
                        }
                    }
                    else if (btCancel.MouseOver)
                    {
                        if (Cancelled != null)
                            Cancelled(null, null);
                    }
                }
                return;
            }



            // 普通单选对话
            if (InputManager.IsPressed)
            {
                // The first press only records its time and is then handled. A later press within
                // 0.3 s of the last handled one (0.2 s in debug mode) is ignored; for example,
                // presses at 0 s and 0.25 s handle only the first.
                if (!LastClickTime.HasValue)
                {
                    LastClickTime = DateTime.Now;
                }
                else
                {
                    if ((DateTime.Now - LastClickTime.Value).TotalSeconds < (SeasonBase.Current.DebugMode ? 0.2f : 0.3))
                        return;
                    this.LastClickTime = DateTime.Now;
                }

                // The hit box is 800 by 35 pixels from Position with inclusive edges; at 800*480
                // it spans y 430 to 465.
                if (Position.X <= poX && poX <= Position.X + 800
                    && Position.Y <= poY && poY <= Position.Y + 35)
                {
                    // 状态自动增加 1
                    MessageIndex++;
                    elapsedTime = 0;

                    // последнего сообщения
                    if (MessageIndex >= Message.Length)
                    {
                        GameScreens.MainGameScreen.Current.PopUp2Panel = null;
                        RaiseAcceptedEvent();
                    }
                }
            }
        }


        
        public override void Draw()
        {            
            // background
            CacheManager.Draw(@"MainGame\TalkLine", Position, color * alpha);

            // press attention
            pressTexture.DrawFrame(Position + new Vector2(762, 10), color * alpha);

            // Once MessageIndex passes the end, the last index is drawn instead, so the closing
            // line does not vanish before the panel is removed.
            int index = Message != null && MessageIndex >= Message.Length ? Message.Length - 1 : MessageIndex;
            
            
            // speaker frame
            string speaker = Speaker != null && !string.IsNullOrEmpty(Speaker[index]) ? Speaker[index] : "Civilian";
            GeneralManager.ConvertGeneralName(speaker);
            CacheManager.Draw(@"MainGame\GeneralBorder2", extPos + Position + new Vector2(76, -5), Color.White * alpha);

            // speaker avatar
            if (!string.IsNullOrEmpty(speaker))
            {                
                CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(speaker, Session.Singleton.GameDataExpand), extPos + Position + new Vector2(80, -1) + new Vector2(-3, -3), alpha, 0.4f);
            }

            // talking
            if (Message != null && Message.Length > 0 && Message.Length > index)
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, Message[index], extPos + Position + new Vector2(115, 5), SeasonColor.ShadowBlack * alpha, false, false);
            }            
            
            // draw accept button to let player choose
            if (btAccept != null && Message != null && MessageIndex == Message.Length - 1)
            {
                // The buttons are drawn with the full colour rather than faded by alpha.
                btAccept.Draw(Position, color);
                btCancel.Draw(Position, color);
            }
        }


        
    }


}
