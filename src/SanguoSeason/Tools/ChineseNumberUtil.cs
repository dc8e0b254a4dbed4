/*
 * Converts between ints and Chinese numeral text. ConvertToChinese splits a number into groups of
 * four digits under 亿, 万 and no mark, writes each nonzero digit with its place unit, and uses a
 * pending-zero flag so that a run of zeros between written digits becomes a single 零.
 * ConverToDigit goes the other way: it first tries plain digits, then adds digits times units
 * within a group and multiplies each group by its mark.
 */
using System.Collections.Generic;
using System.Text;

namespace SanguoSeason.Tools
{
    /// <summary>
    /// Whole numbers written with Chinese numerals, and back: 10 is "十", 15 "十五", 105 "一百零五",
    /// 20300 "二万零三百".
    /// </summary>
    public static class ChineseNumberUtil
    {
        /// <summary>
        /// Each character's position is its digit value, so Digits[d] writes d and IndexOf reads it
        /// back, giving -1 for any other character.
        /// </summary>
        private const string Digits = "零一二三四五六七八九";
        private static readonly string[] Units = { "", "十", "百", "千" };
        private static readonly string[] Sections = { "", "万", "亿" };

        public static string ConvertToChinese(int number)
        {
            if (number == 0)
            {
                return "零";
            }
            if (number < 0)
            {
                // Negating as a long keeps int.MinValue from overflowing.
                return "负" + ConvertToChinese(-(long)number);
            }
            return ConvertToChinese((long)number);
        }

        private static string ConvertToChinese(long number)
        {
            var text = new StringBuilder();
            // This is set when a zero digit or a zero group follows text already written, and the
            // next nonzero digit then writes one 零 first. A zero before any text never sets it, so
            // 20300 gives 二万零三百, and trailing zeros write nothing.
            bool zero = false;
            for (int section = 2; section >= 0; section--)
            {
                long sectionValue = number / Pow(10000, section) % 10000;
                if (sectionValue == 0)
                {
                    zero = text.Length > 0;
                    continue;
                }
                for (int unit = 3; unit >= 0; unit--)
                {
                    long digit = sectionValue / Pow(10, unit) % 10;
                    if (digit == 0)
                    {
                        zero = text.Length > 0;
                        continue;
                    }
                    if (zero)
                    {
                        text.Append('零');
                        zero = false;
                    }
                    // 10 to 19 at the head read "十…", not "一十…".
                    if (!(digit == 1 && unit == 1 && text.Length == 0))
                    {
                        // Only the very start drops the 一, so 1010 still gives 一千零一十.
                        text.Append(Digits[(int)digit]);
                    }
                    text.Append(Units[unit]);
                }
                text.Append(Sections[section]);
            }
            return text.ToString();
        }

        private static long Pow(long value, int power)
        {
            long result = 1;
            for (int i = 0; i < power; i++)
            {
                result *= value;
            }
            return result;
        }

        /// <summary>
        /// "12".GetChineseNum() is "十二".
        /// </summary>
        public static string GetChineseNum(this string number)
        {
            return ConvertToChinese(int.Parse(number));
        }

        /// <summary>
        /// "十二".ConverToDigit() is 12; digits as such ("12") are read too.
        /// </summary>
        public static int ConverToDigit(this string text)
        {
            int result;
            if (int.TryParse(text, out result))
            {
                return result;
            }
            var units = new Dictionary<char, int> { { '十', 10 }, { '百', 100 }, { '千', 1000 } };
            var sections = new Dictionary<char, int> { { '万', 10000 }, { '亿', 100000000 } };
            int total = 0, section = 0, digit = 0;
            foreach (char c in text)
            {
                int value = Digits.IndexOf(c);
                if (value >= 0)
                {
                    digit = value;
                }
                else if (units.ContainsKey(c))
                {
                    // A unit with no digit before it counts as one, so 十二 gives 10 + 2 = 12.
                    section += (digit == 0 ? 1 : digit) * units[c];
                    digit = 0;
                }
                else if (sections.ContainsKey(c))
                {
                    // A group mark multiplies everything since the last mark: in 二万零三百, 万 adds 2 ×
                    // 10000, then 三百 adds 300, for 20300.
                    total += (section + digit) * sections[c];
                    section = digit = 0;
                }
            }
            return total + section + digit;
        }
    }
}
