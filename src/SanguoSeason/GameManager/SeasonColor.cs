/*
 * Fixed RGB colours for the game's text and marks, built once as static readonly fields; each uses
 * the three-component Color constructor, so every one is fully opaque.
 */
using Microsoft.Xna.Framework;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// Colours of the game's text and marks.
    /// </summary>
    public static class SeasonColor
    {
        public static readonly Color DarkRed = new Color(128, 0, 0);
        public static readonly Color DarkBlue = new Color(0, 32, 96);
        public static readonly Color DarkGreen = new Color(0, 100, 0);
        /// <summary>
        /// A duller, greyer green than DarkGreen: 34, 85, 34 against 0, 100, 0.
        /// </summary>
        public static readonly Color DarkGreen2 = new Color(34, 85, 34);
        public static readonly Color DarkOrange = new Color(204, 102, 0);
        public static readonly Color Orange = new Color(255, 165, 0);
        public static readonly Color ShadowBlack = new Color(40, 40, 40);
        public static readonly Color ShadowYellow = new Color(160, 140, 60);
        public static readonly Color WhiteSilver = new Color(230, 232, 235);
        public static readonly Color CyanWhite = new Color(224, 255, 255);
    }
}
