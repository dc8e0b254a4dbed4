/*
 * A clickable line of text. Update tests the pointer against the text's measured size at Position,
 * offset by basePos, and raises OnButtonPress on a press. Draw shows the text gray when disabled
 * and orange under the pointer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;

namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// A text that acts as a button; its size is the size of the text as drawn.
    /// </summary>
    public class LinkButton
    {
        public string Text;
        public Vector2 Position;
        public Color Color = Color.White;
        public float TextScale = 1;
        public bool Visible = true;
        public bool Enable = true;
        /// <summary>
        /// Set in Update and read by Draw, so Draw shows the state from the last Update.
        /// </summary>
        private bool mouseOver;

        public event ButtonPressEventHandler OnButtonPress;

        public LinkButton(string text)
        {
            this.Text = text;
        }

        private Vector2 Size
        {
            get
            {
                SpriteFont font = CoreGame.Current.LightAncient;
                // Measures the cached form of the text in the font Draw uses, then scales it; e.g.
                // a 40 by 20 text at TextScale 0.5 gives 20 by 10.
                return font.MeasureString(CacheManager.CheckTextCache(font, Text, false, false)) * TextScale;
            }
        }

        /// <summary>
        /// A press on the text raises OnButtonPress; sound true plays the click sound with it.
        /// </summary>
        public void Update(Vector2? basePos = null, bool sound = false)
        {
            Vector2 size = Size;
            // A hidden or disabled button never counts as under the pointer, so it neither fires
            // nor highlights.
            mouseOver = Visible && Enable && Panel.IsInTexture(InputManager.PoX, InputManager.PoY, (basePos ?? Vector2.Zero) + Position, (int)size.X, (int)size.Y);
            if (mouseOver && InputManager.IsPressed)
            {
                if (sound)
                {
                    SeasonBase.Current.PlayEffect("Sound\\Click");
                }
                if (OnButtonPress != null)
                {
                    OnButtonPress(this, new ButtonPressEventArgs());
                }
            }
        }

        public void Draw(float alpha = 1)
        {
            if (Visible)
            {
                Color color = !Enable ? Color.Gray : (mouseOver ? Color.Orange : Color);
                // alpha scales whichever color was chosen above.
                CacheManager.DrawString(CoreGame.Current.LightAncient, Text, Position, color * alpha, 0f, Vector2.Zero, TextScale, SpriteEffects.None, 0f);
            }
        }
    }
}
