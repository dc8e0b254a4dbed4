using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// The sprite table of the texture sheets, read from Content/TextureRecs.txt: one line per
    /// sprite, "Sheet\Path#Sub x y w h", followed by x y w h of each further frame.
    /// </summary>
    public static class TextureRecsManager
    {
        public static Dictionary<string, TextureRecs> AllTextureRectangles()
        {
            var all = new Dictionary<string, TextureRecs>();
            using (var reader = new StreamReader(TitleContainer.OpenStream("Content/TextureRecs.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The numbers are the trailing whole groups of four; the name before them may
                    // hold spaces ("MainGame\HeroGrid-Border#Liu Bei").
                    string[] parts = line.Trim().Split(' ');
                    int count = 0;
                    int value;
                    while (count < parts.Length - 1 && int.TryParse(parts[parts.Length - 1 - count], out value))
                    {
                        count++;
                    }
                    count -= count % 4;
                    if (count == 0)
                    {
                        continue;
                    }
                    var recs = new TextureRecs();
                    for (int i = parts.Length - count; i < parts.Length; i += 4)
                    {
                        recs.Recs.Add(new Rectangle(int.Parse(parts[i]), int.Parse(parts[i + 1]), int.Parse(parts[i + 2]), int.Parse(parts[i + 3])));
                    }
                    all[string.Join(" ", parts, 0, parts.Length - count)] = recs;
                }
            }
            return all;
        }

        /// <summary>
        /// The sprites of one sheet, keyed by their names within it.
        /// </summary>
        public static Dictionary<string, TextureRecs> FindTextureRectangles(Dictionary<string, TextureRecs> all, string sheet)
        {
            return all.Where(item => item.Key.StartsWith(sheet + "#")).ToDictionary(item => item.Key.Substring(sheet.Length + 1), item => item.Value);
        }
    }
}
