/*
 * Pulses an image or a text string between fully transparent and its full Color, bouncing a timer
 * between 0 and Circle seconds. Update must run each frame to advance tranTime and recompute
 * tranColor. Draw only renders tranColor, using the shared font when Text is set and the Asset
 * otherwise. Reset restarts the pulse from transparent and rising.
 */
namespace SanguoSeason.GamePanels
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SanguoSeason;
    using SanguoSeason.GameManager;
    using SanguoSeason.GameObjects;

    /// <summary>
    /// 图片透明度
    /// </summary>
    public class AlphaTexture : Panel
    {
        public string Asset;
        public bool MouseOver;
        public bool Selected;
        public Rectangle? Rec;
        public Vector2 Position;

        public int StartAlpha;
        public int EndAlpha;
        public float tranTime = 0;
        public Color Color = Color.White;
        public Color tranColor = Color.White;

        public string Text;
        public float Circle = 1;

        /// <summary>
        /// 是否开启动画
        /// </summary>
        public bool Enable = true;
        
        private bool isAdd = true;
        

        public AlphaTexture(string asset, Rectangle? rec)
        {
            this.Asset = asset;
            this.Rec = rec;
            this.StartAlpha = 180;
            this.EndAlpha = 254;
            this.Circle = 1;
        }

        /// <summary>
        /// The text constructor leaves Asset null, so Draw always takes the text branch for this
        /// instance.
        /// </summary>
        public AlphaTexture(string text)
        {
            this.Text = text;
        }

        /// <summary>
        /// 重设特效
        /// </summary>
        public void Reset()
        {
            this.tranTime = 0;
            this.tranColor = this.Color * 0;
            this.isAdd = true;
        }


        /// <summary>
        /// With Circle 1 and 0.25 s per call, tranTime runs 0.25, 0.5, 0.75, 1. It is then clamped,
        /// the direction flips, and it falls back to 0 and flips again.
        /// </summary>
        public void Update(float elapsed)
        {
            if (this.Enable)
            {
                if (this.isAdd)
                {
                    this.tranTime += elapsed;
                }
                else
                {
                    this.tranTime -= elapsed;
                }

                // Clamping on the turn keeps an overshoot, such as 1.1, from pushing the fraction
                // above 1 or below 0.
                if (this.Circle <= this.tranTime || this.tranTime <= 0)
                {
                    this.isAdd = !this.isAdd;

                    if (this.Circle <= this.tranTime)
                    {
                        this.tranTime = this.Circle;
                    }
                    else
                    {
                        this.tranTime = 0;
                    }
                }
                
                // Color is scaled by tranTime/Circle, so halfway through a cycle the color sits at
                // half strength.
                this.tranColor = this.Color * (this.tranTime / this.Circle);
            }
            else
            {
                // With the animation off, the full Color is shown rather than a faded one.
                this.tranColor = this.Color;
            }
        }

        public override void Draw()
        {
            if (this.Visible)
            {
                if (string.IsNullOrEmpty(this.Text))
                {
                    GameManager.CacheManager.Draw(this.Asset, this.Position, Rec, this.tranColor);
                }
                else
                {
                    GameManager.CacheManager.DrawString(CoreGame.Current.LightAncient,
                    this.Text,
                    this.Position,
                    this.tranColor, false, false);
                }
            }
        }
    }
}
