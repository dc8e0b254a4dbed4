using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;

namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// A button drawn from a sprite sheet: the first frame of Session.TextureRecs[sheet#sprite],
    /// tinted by its state, with an optional text on it. Its size is that frame's size times Scale.
    /// Positions passed to Update and Draw are the base that Position is relative to.
    /// </summary>
    public class ButtonTexture
    {
        private string asset;
        private string subName;

        /// <summary>
        /// The sprite's name unless a caller gives it another.
        /// </summary>
        public string Name;
        public string ID;
        public object Sender;

        public Vector2 Position;
        public bool Visible = true;
        public bool Enable = true;
        public bool Selected;
        public bool MouseOver;

        /// <summary>
        /// A press on a disabled button still raises OnButtonPress.
        /// </summary>
        public bool FireEventWhenUnEnable;

        /// <summary>
        /// Whether a press plays the click sound.
        /// </summary>
        public bool Sound = true;

        public float Alpha = 1;
        public float Scale = 1;

        /// <summary>
        /// Pixels added around the frame when testing a press, for small buttons.
        /// </summary>
        public int ExtDis;

        public string ViewText;
        public Vector2 ViewTextPos;
        public SpriteFont ViewFont;
        public float ViewTextScale = 1;
        public Color ViewTextColor1 = Color.Black;

        /// <summary>
        /// Text colour while the pointer is over the button or it is selected.
        /// </summary>
        public Color ViewTextColor2 = Color.White;

        public event ButtonPressEventHandler OnButtonPress;

        public ButtonTexture(string asset, string subName, Vector2? position = null, string viewText = null)
        {
            this.asset = asset;
            this.subName = subName;
            this.Name = subName;
            this.Position = position ?? Vector2.Zero;
            this.ViewText = viewText;
        }

        /// <summary>
        /// The frame in its sheet; null while the sheet has no such sprite.
        /// </summary>
        public Rectangle? Rectangle
        {
            get
            {
                TextureRecs recs;
                if (Session.TextureRecs != null && Session.TextureRecs.TryGetValue(asset + "#" + subName, out recs))
                {
                    return recs.Recs[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Raises OnButtonPress as a press would, whatever the state.
        /// </summary>
        public void PressButton()
        {
            if (OnButtonPress != null)
            {
                OnButtonPress(this, new ButtonPressEventArgs());
            }
        }

        public bool IsInTexture(int poX, int poY, Vector2? basePos)
        {
            Rectangle? rec = this.Rectangle;
            if (rec == null)
            {
                return false;
            }
            Vector2 pos = (basePos ?? Vector2.Zero) + Position - new Vector2(ExtDis, ExtDis);
            return Panel.IsInTexture(poX, poY, pos, (int)(rec.Value.Width * Scale) + ExtDis * 2, (int)(rec.Value.Height * Scale) + ExtDis * 2);
        }

        public void Update()
        {
            Update(null);
        }

        public void Update(Vector2? basePos)
        {
            Update(InputManager.PoX, InputManager.PoY, basePos, InputManager.IsPressed);
        }

        public void Update(int poX, int poY, Vector2? basePos)
        {
            Update(poX, poY, basePos, InputManager.IsPressed);
        }

        /// <summary>
        /// MouseOver follows the pointer on a visible button that takes presses; a press there raises
        /// OnButtonPress. sound false keeps this press silent.
        /// </summary>
        public void Update(int poX, int poY, Vector2? basePos, bool isPressed, bool sound = true)
        {
            MouseOver = Visible && (Enable || FireEventWhenUnEnable) && IsInTexture(poX, poY, basePos);
            if (MouseOver && isPressed)
            {
                if (Sound && sound)
                {
                    SeasonBase.Current.PlayEffect("Sound\\Click");
                }
                PressButton();
            }
        }

        /// <summary>
        /// alpha tints the frame; a is the text's opacity, by default that of the tint.
        /// </summary>
        public void Draw(Vector2? basePos = null, Color? alpha = null, float? a = null)
        {
            if (!Visible)
            {
                return;
            }
            Vector2 pos = (basePos ?? Vector2.Zero) + Position;
            Color color = (alpha ?? Color.White) * Alpha;
            Color tint = !Enable ? Color.Gray : (MouseOver || Selected ? Color.Orange : Color.White);
            CacheManager.Draw(asset, subName, pos, new Color(tint.ToVector4() * color.ToVector4()), new Vector2(Scale));
            if (!string.IsNullOrEmpty(ViewText))
            {
                float textAlpha = a ?? color.A / 255f;
                Color textColor = (MouseOver || Selected) ? ViewTextColor2 : ViewTextColor1;
                CacheManager.DrawString(ViewFont ?? CoreGame.Current.LightAncient, ViewText, pos + ViewTextPos, textColor * textAlpha,
                    0f, Vector2.Zero, ViewTextScale, SpriteEffects.None, 0f);
            }
        }
    }
}
