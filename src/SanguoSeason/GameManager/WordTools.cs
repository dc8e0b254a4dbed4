using System;
using System.Collections.Generic;
using System.Text;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// Chinese text layout and display words. Lengths count character cells: a Chinese (or any
    /// non-ASCII) character fills one cell, an ASCII character half of one.
    /// </summary>
    public static class WordTools
    {
        private static readonly Dictionary<string, string> StatusWords = new Dictionary<string, string>
        {
            { "UserNameExist", "该名称已存在" },
            { "EmailExist", "联系方式已存在" },
            { "AccountNotExist", "账户不存在" },
            { "PassWordError", "密码错误" },
            { "AccountNotActive", "账户已禁用，请联系客服" },
            { "LoginFailured", "登陆验证失败" }
        };

        private static readonly Dictionary<string, string> BuildingWords = new Dictionary<string, string>
        {
            { "Bridge", "石桥" },
            { "Temple", "寺庙" },
            { "Garden", "花园" },
            { "Inn", "酒馆" },
            { "BlacksmithShop", "铁匠铺" },
            { "Boatyard", "船坞" },
            { "CityGate", "城门" },
            { "College", "书院" },
            { "Camp", "军营" },
            { "Palace", "宫殿" },
            { "Taoist", "道观" },
            { "TreasureShop", "宝物店" },
            { "Hotel", "客栈" }
        };

        /// <summary>
        /// Breaks the text into lines of perLine cells, joined by "\r\n" (SeasonChatPanel counts its
        /// lines by them); line breaks already in the text are kept.
        /// </summary>
        public static string SplitLineString(this string text, int perLine)
        {
            int lineCount, lastLineWidth;
            return Split(text, perLine, int.MaxValue, out lineCount, out lastLineWidth, 0, 28, 14);
        }

        /// <summary>
        /// Lines of perLine cells, the first indented by indent full-width spaces, at most maxLines
        /// of them: text beyond that is cut and the last line ends with "..". lineCount gets the
        /// number of lines (0 for empty text), lastLineWidth the pixel width of the last line, a
        /// cell being cjkWidth pixels and an ASCII character latinWidth.
        /// </summary>
        public static string SplitLineString(string text, int perLine, int maxLines, ref int lineCount, ref int lastLineWidth, int indent, int cjkWidth, int latinWidth)
        {
            return Split(text, perLine, maxLines, out lineCount, out lastLineWidth, indent, cjkWidth, latinWidth);
        }

        /// <summary>
        /// The out form of the method above. The last parameter is unused: it only keeps the two
        /// forms apart, since overloads may not differ by ref and out alone.
        /// </summary>
        public static string SplitLineString(string text, int perLine, int maxLines, out int lineCount, out int lastLineWidth, int indent = 0, int cjkWidth = 28, int latinWidth = 14, bool outForm = true)
        {
            return Split(text, perLine, maxLines, out lineCount, out lastLineWidth, indent, cjkWidth, latinWidth);
        }

        /// <summary>
        /// The lines of SplitLineString(text, perLine).
        /// </summary>
        public static string[] SplitMultiLineString(string text, int perLine)
        {
            return SplitLineString(text, perLine).Split(new[] { "\r\n" }, StringSplitOptions.None);
        }

        /// <summary>
        /// The text cut to length cells; a cut text ends with nothing (mode 0), "..." (mode 1) or
        /// ".." (mode 2). Null gives "".
        /// </summary>
        public static string WordsSubString(this string text, int length, int mode)
        {
            if (text == null)
            {
                return "";
            }
            int width = 0;
            for (int i = 0; i < text.Length; i++)
            {
                width += text[i] < 128 ? 1 : 2;
                if (width > length * 2)
                {
                    return text.Substring(0, i) + (mode == 1 ? "..." : mode == 2 ? ".." : "");
                }
            }
            return text;
        }

        /// <summary>
        /// The Chinese message for a status code of the account service (SeasonTools.RegStatus and
        /// LoginStatus names); any other code is returned as it is.
        /// </summary>
        public static string TransStatusWords(string status)
        {
            string words;
            return StatusWords.TryGetValue(status, out words) ? words : status;
        }

        /// <summary>
        /// The Chinese name of a city building; any other name is returned as it is.
        /// </summary>
        public static string Translate(string name)
        {
            string words;
            return BuildingWords.TryGetValue(name, out words) ? words : name;
        }

        private static string Split(string text, int perLine, int maxLines, out int lineCount, out int lastLineWidth, int indent, int cjkWidth, int latinWidth)
        {
            lineCount = 0;
            lastLineWidth = 0;
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            int lineWidth = perLine * cjkWidth;
            var result = new StringBuilder();
            lineCount = 1;
            foreach (char c in new string('\u3000', indent) + text)
            {
                if (c == '\r')
                {
                    continue;
                }
                int width = c < 128 ? latinWidth : cjkWidth;
                if (c == '\n' || lastLineWidth + width > lineWidth)
                {
                    if (lineCount == maxLines)
                    {
                        // Room for ".." is made at the end of the last line.
                        while (result.Length > 0 && result[result.Length - 1] != '\n' && lastLineWidth + 2 * latinWidth > lineWidth)
                        {
                            lastLineWidth -= result[result.Length - 1] < 128 ? latinWidth : cjkWidth;
                            result.Length--;
                        }
                        lastLineWidth += 2 * latinWidth;
                        return result.Append("..").ToString();
                    }
                    result.Append("\r\n");
                    lineCount++;
                    lastLineWidth = 0;
                    if (c == '\n')
                    {
                        continue;
                    }
                }
                result.Append(c);
                lastLineWidth += width;
            }
            return result.ToString();
        }
    }
}
