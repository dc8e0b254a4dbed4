using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// The frames of one named sprite in its sheet, in playing order; a still sprite has one.
    /// </summary>
    public class TextureRecs
    {
        public List<Rectangle> Recs = new List<Rectangle>();
    }
}
