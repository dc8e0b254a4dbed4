using System.Linq;

namespace SanguoSeason.Tools
{
    /// <summary>
    /// Calendar names: months, seasons, numerals, and the heavenly stems and earthly branches of
    /// the sexagenary year (184 is 甲子).
    /// </summary>
    public static class CultureDate
    {
        public static readonly string[] EnglishMonths = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

        /// <summary>
        /// ChineseNumber[n] is n in Chinese numerals, from 零 to 九十九.
        /// </summary>
        public static readonly string[] ChineseNumber = Enumerable.Range(0, 100).Select(ChineseNumberUtil.ConvertToChinese).ToArray();

        public static readonly string[] seasons = { "春", "夏", "秋", "冬" };

        private const string Stems = "甲乙丙丁戊己庚辛壬癸";
        private const string Branches = "子丑寅卯辰巳午未申酉戌亥";

        public static string GetStem(int year)
        {
            return Stems[((year - 4) % 10 + 10) % 10].ToString();
        }

        public static string GetBranch(int year)
        {
            return Branches[((year - 4) % 12 + 12) % 12].ToString();
        }
    }
}
