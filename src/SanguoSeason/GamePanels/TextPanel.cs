using System.Collections.Generic;

namespace SanguoSeason.GamePanels
{
    using SanguoSeason.GameManager;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;

    public class TextPanel
    {
        private int perFontWidth = 25;
        private float perLineTime = 0.7f;
        public string Text;

        public Color Color = Color.White;
        public string[] Texts;
        private TextPanelMode TextPanelMode;
        private float elapsedTime;

        private int lineHeight = 36;
        private Rectangle Rec;
        public bool Ready;
        public bool PreSpace = true;

        private Vector2 Pos;

        public TextPanel(string text, Rectangle rec, TextPanelMode mode, bool autoSplit)
        {
            Text = text;
            TextPanelMode = mode;
            Rec = rec;

            Pos = new Vector2(rec.X, rec.Y);

            // Characters per row by integer division, e.g. width 300 / 25 = 12. A width under 25
            // gives 0, and the next line then throws DivideByZeroException.
            var rowText = Rec.Width/perFontWidth;
            var rows = text.Length/rowText;

            // Round up so a partial last row is kept, e.g. 30 chars at 12 per row gives 3 rows.
            if (text.Length%rowText != 0)
            {
                rows++;
            }

            var splitTexts = new List<string>();
            if (autoSplit)
            {
                for (var i = 0; i < rows; i++)
                {
                    // The last row takes whatever remains, e.g. 6 chars.
                    splitTexts.Add(text.Substring(rowText*i, rowText*(i + 1) <= text.Length ? rowText : text.Length - rowText*i));
                }

                Texts = splitTexts.ToArray();
            }
            else
            {
                // Only "\r\n" breaks lines, so a lone "\n" stays inside one entry.
                Texts = text.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
            }
        }

        public void Update(float gameTime)
        {
            if (InputManager.IsPressed)
            {
                // Strict comparisons, so a tap exactly on the border is ignored.
                if (Rec.X < InputManager.PoX && InputManager.PoX < Rec.X + Rec.Width && Rec.Y < InputManager.PoY && InputManager.PoY < Rec.Y + Rec.Height)
                {
                    TextPanelMode = TextPanelMode.None;
                    Ready = true;
                }
            }

            if (TextPanelMode == TextPanelMode.LineByLine)
            {
                elapsedTime += gameTime;
                // Ready comes one line-time after the last line has fully faded in, e.g. 3 lines
                // at 0.7 s gives 2.8 s.
                if (elapsedTime > perLineTime*(Texts.Length + 1))
                {
                    Ready = true;
                }
            }
        }

        public void ViewAll()
        {
            TextPanelMode = TextPanelMode.None;
            Ready = true;
        }

        public void Draw()
        {
            for (var i = 0; i < Texts.Length; i++)
            {
                var str = Texts[i];
                if (i == 0 && PreSpace)
                {
                    // The indent is not counted when rows are split by width.
                    str = "  " + str;
                }

                float p;

                if (TextPanelMode == TextPanelMode.LineByLine)
                {
                    var startTime = i*perLineTime;
                    var endTime = (i + 1)*perLineTime;

                    if (endTime <= elapsedTime)
                    {
                        p = 1;
                    }
                    else if (startTime <= elapsedTime && elapsedTime <= endTime)
                    {
                        // Line i fades linearly from 0 to 1 over its own 0.7 s slot.
                        p = (elapsedTime - startTime)/perLineTime;
                    }
                    else if (elapsedTime < startTime)
                    {
                        p = 0;
                    }
                    else
                    {
                        p = 1;
                    }
                }
                else
                {
                    p = 1;
                }

                var position = new Vector2(Pos.X, Pos.Y + System.Convert.ToSingle(i*lineHeight));

                CacheManager.DrawString(CoreGame.Current.LightAncient, str, position, Color*p, false, false);
            }
        }
    }
}
