using System;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;

namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// Sets a number with a minus and a plus button, by Unit at a press, between MinNumber and the
    /// smaller of MaxNumber and AllowNumber (what is at hand). Update hands the number to its caller.
    /// </summary>
    public class NumericSetTexture
    {
        public int MinNumber;
        public int MaxNumber;
        public int AllowNumber;
        public int? NowNumber;
        public int Unit = 10;

        public Vector2 Position;

        /// <summary>
        /// Label drawn before the buttons, when DisNumberText.
        /// </summary>
        public string ViewText;
        public bool DisNumberText = true;

        /// <summary>
        /// Whether the upper limit is shown after the number ("300/700").
        /// </summary>
        public bool DisNumber = true;

        public Color NumColor = Color.White;

        private bool small;
        private ButtonTexture btMinus;
        private ButtonTexture btPlus;

        /// <summary>
        /// small puts the plus button nearer, for narrow panels.
        /// </summary>
        public NumericSetTexture(int minNumber, int maxNumber, int allowNumber, int? nowNumber = null, Vector2? position = null, bool small = false)
        {
            this.MinNumber = minNumber;
            this.MaxNumber = maxNumber;
            this.AllowNumber = allowNumber;
            this.NowNumber = nowNumber;
            this.small = small;
            btMinus = new ButtonTexture("Share\\Minus", "Minus");
            btMinus.OnButtonPress += (sender, e) =>
            {
                NowNumber = Math.Max(MinNumber, (NowNumber ?? MinNumber) - Unit);
            };
            btPlus = new ButtonTexture("Share\\Plus", "Plus");
            btPlus.OnButtonPress += (sender, e) =>
            {
                NowNumber = Math.Min(Limit, (NowNumber ?? MinNumber) + Unit);
            };
            SetPositions(position ?? Vector2.Zero);
        }

        private int Limit
        {
            get { return Math.Min(MaxNumber, AllowNumber); }
        }

        public void SetPositions(Vector2 pos)
        {
            Position = pos;
        }

        private void PlaceButtons()
        {
            btMinus.Position = Position + new Vector2(DisNumberText && !string.IsNullOrEmpty(ViewText) ? 60 : 0, 0);
            btPlus.Position = btMinus.Position + new Vector2(small ? 110 : 200, 0);
        }

        /// <summary>
        /// Takes a press on either button and gives the number in value.
        /// </summary>
        public void Update(Vector2? basePos, ref int value)
        {
            PlaceButtons();
            btMinus.Enable = (NowNumber ?? MinNumber) > MinNumber;
            btPlus.Enable = (NowNumber ?? MinNumber) < Limit;
            btMinus.Update(basePos);
            btPlus.Update(basePos);
            if (NowNumber.HasValue)
            {
                value = NowNumber.Value;
            }
        }

        /// <summary>
        /// The same as the ref form; outForm only tells the two apart.
        /// </summary>
        public void Update(Vector2? basePos, out int value, bool outForm = true)
        {
            value = 0;
            Update(basePos, ref value);
        }

        public void Draw(float alpha = 1)
        {
            Draw(null, alpha);
        }

        public void Draw(Vector2? basePos, float alpha)
        {
            PlaceButtons();
            Vector2 pos = (basePos ?? Vector2.Zero) + Position;
            if (DisNumberText && !string.IsNullOrEmpty(ViewText))
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, ViewText, pos + new Vector2(0, 2), SeasonColor.DarkRed * alpha);
            }
            btMinus.Alpha = btPlus.Alpha = alpha;
            btMinus.Draw(basePos);
            btPlus.Draw(basePos);
            string number = NowNumber.HasValue ? NowNumber.Value.ToString() : "";
            if (DisNumber)
            {
                number += "/" + Limit;
            }
            CacheManager.DrawString(CoreGame.Current.LightAncient, number, (basePos ?? Vector2.Zero) + btMinus.Position + new Vector2(40, 2), NumColor * alpha);
        }
    }
}
