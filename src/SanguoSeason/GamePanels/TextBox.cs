using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SanguoSeason.GameManager;

namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// A one-line input box. A press on it selects it; while selected, the characters typed in the
    /// game window (its TextInput, so an input method's text arrives too) are added at the end,
    /// Backspace takes the last one off and Enter raises OnKeyEnterPress.
    /// </summary>
    public class TextBox
    {
        /// <summary>
        /// Typed since the selected box last took them; shared, as only one box has the keyboard.
        /// </summary>
        private static List<TextInputEventArgs> typed = new List<TextInputEventArgs>();
        private static bool windowHooked;

        private TextBoxStyle textBoxStyle;
        private string asset;
        private float cursorTime;

        public Vector2 Position;
        public bool Visible = true;
        public bool Enable = true;
        public bool Selected;
        public TextBoxMode TextBoxMode;
        public string Text = "";
        public int MaxLength = int.MaxValue;

        /// <summary>
        /// While false, typing adds nothing (the owner decides the text is full).
        /// </summary>
        public bool CanAdd = true;

        public float TextScale = 1;
        public float tranAlpha = 1;

        public event ButtonPressEventHandler OnButtonPress;
        public event ButtonPressEventHandler OnTextBoxSelected;
        public event ButtonPressEventHandler OnKeyEnterPress;

        /// <summary>
        /// Raised after each change made by typing.
        /// </summary>
        public event EventHandler CheckTextValid;

        public TextBox(TextBoxStyle style, string text)
        {
            this.textBoxStyle = style;
            this.asset = "MainMenu\\TextBox-" + style;
            this.Text = text;
        }

        /// <summary>
        /// The text as it stands, the same as Text.
        /// </summary>
        public string ViewText
        {
            get { return Text; }
            set { Text = value; }
        }

        private Rectangle? Frame
        {
            get
            {
                TextureRecs recs;
                if (Session.TextureRecs != null && Session.TextureRecs.TryGetValue(asset + "#TextBox-" + textBoxStyle, out recs))
                {
                    return recs.Recs[0];
                }
                return null;
            }
        }

        private static void HookWindow()
        {
            if (!windowHooked && SeasonBase.Game1 != null)
            {
                SeasonBase.Game1.Window.TextInput += (sender, e) => typed.Add(e);
                windowHooked = true;
            }
        }

        public void Update(float gameTime)
        {
            cursorTime += gameTime;
            if (cursorTime >= 1)
            {
                cursorTime -= 1;
            }
        }

        public void HandleInput(float gameTime)
        {
            HookWindow();
            if (!Visible || !Enable)
            {
                return;
            }
            Rectangle? frame = Frame;
            if (InputManager.IsPressed && frame != null
                && Panel.IsInTexture(InputManager.PoX, InputManager.PoY, Position, frame.Value.Width, frame.Value.Height))
            {
                if (OnButtonPress != null)
                {
                    OnButtonPress(this, new ButtonPressEventArgs());
                }
                // Keys pressed before the box had the keyboard are not its text.
                typed.Clear();
                Selected = true;
                cursorTime = 0;
                if (OnTextBoxSelected != null)
                {
                    OnTextBoxSelected(this, new ButtonPressEventArgs());
                }
            }
            if (Selected && typed.Count > 0)
            {
                TextInputEventArgs[] keys = typed.ToArray();
                typed.Clear();
                foreach (TextInputEventArgs key in keys)
                {
                    if (key.Key == Keys.Enter)
                    {
                        if (OnKeyEnterPress != null)
                        {
                            OnKeyEnterPress(this, new ButtonPressEventArgs());
                        }
                    }
                    else if (key.Key == Keys.Back)
                    {
                        if (!string.IsNullOrEmpty(Text))
                        {
                            Text = Text.Substring(0, Text.Length - 1);
                            RaiseCheckTextValid();
                        }
                    }
                    else if (!char.IsControl(key.Character) && CanAdd && (Text ?? "").Length < MaxLength
                        && (TextBoxMode == TextBoxMode.Chinese || key.Character < 128))
                    {
                        Text = (Text ?? "") + key.Character;
                        RaiseCheckTextValid();
                    }
                }
            }
        }

        private void RaiseCheckTextValid()
        {
            if (CheckTextValid != null)
            {
                CheckTextValid(this, EventArgs.Empty);
            }
        }

        public void Draw()
        {
            if (!Visible)
            {
                return;
            }
            Color color = (Enable ? Color.White : Color.Gray) * tranAlpha;
            CacheManager.Draw(asset, "TextBox-" + textBoxStyle, Position, color);

            SpriteFont font = CoreGame.Current.LightAncient;
            string text = TextBoxMode == TextBoxMode.Password ? new string('*', (Text ?? "").Length) : Text;
            text = CacheManager.CheckTextCache(font, text, false, false);
            // A text wider than the box shows its end, where the typing is.
            Rectangle? frame = Frame;
            float width = frame != null ? frame.Value.Width - 16 : float.MaxValue;
            while (text.Length > 0 && font.MeasureString(text).X * TextScale > width)
            {
                text = text.Substring(1);
            }
            Vector2 textPos = Position + new Vector2(8, 4);
            CacheManager.DrawString(font, text, textPos, Color.Black * tranAlpha, 0f, Vector2.Zero, TextScale, SpriteEffects.None, 0f);
            // The cursor blinks, shown the first half of each second.
            if (Selected && Enable && cursorTime < 0.5f)
            {
                CacheManager.Draw("MainMenu\\Input-Cursor-Big", textPos + new Vector2(font.MeasureString(text).X * TextScale + 1, 0), Color.White * tranAlpha);
            }
        }
    }
}
