using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;

namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// A looping animation over the frames of one sprite (Session.TextureRecs[sheet#sprite].Recs),
    /// speed frames a second, forwards when OrderAsc and backwards otherwise. It can carry a short
    /// text (a flag's character) that bobs with the frames by TextHigh.
    /// </summary>
    public class AnimatedTexture
    {
        private IList<Rectangle> recs;
        private float speed;
        private float elapsed;
        private int circleNumber;

        /// <summary>
        /// The texture drawn, as CacheManager knows it.
        /// </summary>
        public string Asset;
        public Vector2 Position;
        public float Scale = 1;
        public bool OrderAsc;
        public bool Paused;
        public bool Visible = true;
        public int Frame;

        /// <summary>
        /// When above 0, the animation hides after playing this many times.
        /// </summary>
        public int CircleNumberMax;

        public string Text;
        public Vector2 TextPos;

        /// <summary>
        /// The text's height offset at each frame (frame modulo its length).
        /// </summary>
        public int[] TextHigh;

        /// <summary>
        /// extension is added to the sheet's texture name when its file is not a png (".jpg").
        /// </summary>
        public AnimatedTexture(string asset, string subName, string extension = null, bool orderAsc = true, float speed = 5)
            : this(asset, subName, extension, Session.TextureRecs[asset + "#" + subName], orderAsc, speed)
        {
        }

        public AnimatedTexture(string asset, string subName, string extension, TextureRecs textureRecs, bool orderAsc, float speed)
        {
            this.Asset = asset + extension;
            this.recs = textureRecs.Recs;
            this.OrderAsc = orderAsc;
            this.speed = speed;
            this.Frame = orderAsc ? 0 : FrameCount - 1;
        }

        public int FrameCount
        {
            get { return recs.Count; }
        }

        /// <summary>
        /// The frame that follows frame in playing order, the first again after the last; update
        /// makes it the current one.
        /// </summary>
        public int NextFrame(int frame, bool update)
        {
            return NextFrame(frame, update, 0, FrameCount - 1);
        }

        private int NextFrame(int frame, bool update, int start, int end)
        {
            int next = OrderAsc ? (frame >= end ? start : frame + 1) : (frame <= start ? end : frame - 1);
            if (update)
            {
                Frame = next;
            }
            return next;
        }

        public void UpdateFrame(float elapsedTime)
        {
            UpdateFrame(elapsedTime, 0, FrameCount - 1);
        }

        /// <summary>
        /// Plays only the frames from start to end.
        /// </summary>
        public void UpdateFrame(float elapsedTime, int start, int end)
        {
            if (Paused)
            {
                return;
            }
            elapsed += elapsedTime;
            while (elapsed >= 1 / speed)
            {
                elapsed -= 1 / speed;
                // Back at the first frame: one more play done.
                if (NextFrame(Frame, true, start, end) == (OrderAsc ? start : end))
                {
                    circleNumber++;
                    if (CircleNumberMax > 0 && circleNumber >= CircleNumberMax)
                    {
                        Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// frame null is the current frame, position null the texture's Position.
        /// </summary>
        public void DrawFrame(int? frame = null, Vector2? position = null)
        {
            DrawAt(frame ?? Frame, position ?? Position, Color.White);
        }

        public void DrawFrame(Vector2 position, Color? color = null)
        {
            DrawAt(Frame, position, color ?? Color.White);
        }

        private void DrawAt(int frame, Vector2 position, Color color)
        {
            if (!Visible)
            {
                return;
            }
            CacheManager.Draw(Asset, position, recs[frame], color, SpriteEffects.None, Scale);
            if (!string.IsNullOrEmpty(Text))
            {
                Vector2 textPos = TextPos + new Vector2(0, TextHigh != null && TextHigh.Length > 0 ? TextHigh[frame % TextHigh.Length] : 0);
                CacheManager.DrawString(CoreGame.Current.LightAncient, Text, position + textPos * Scale, color, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
            }
        }
    }
}
