using System.Linq;

namespace SanguoSeason
{
    /// <summary>
    /// Text helpers for search and sorting.
    /// </summary>
    public static class PublicFunction
    {
        /// <summary>
        /// The pinyin key of a romanised name: lower case, letters and digits only, so "Zhuge Liang"
        /// gives "zhugeliang".
        /// </summary>
        public static string GetPinyin(string text)
        {
            return new string(text.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        }
    }
}
