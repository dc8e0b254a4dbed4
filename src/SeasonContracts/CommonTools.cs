/*
 * Null-tolerant helpers turn missing lists and strings into empty ones, and date helpers write
 * dates in one invariant text form. The string overload of ToSeasonDate parses through ToDateTime,
 * so text that is not a date gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SeasonContracts
{
    /// <summary>
    /// 空值安全的列表与字符串工具，以及游戏统一的日期文本格式
    /// </summary>
    public static class CommonTools
    {
        private const string SeasonDateFormat = "yyyy-MM-dd";
        private const string SeasonDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        public static List<T> NullToEmptyList<T>(this IEnumerable<T> list)
        {
            // Always a new list, even when a list is passed in, so the caller may change the
            // result without touching the source.
            return list == null ? new List<T>() : list.ToList();
        }

        public static T[] NullToEmptyArray<T>(this IEnumerable<T> list)
        {
            return list == null ? new T[0] : list.ToArray();
        }

        /// <summary>
        /// null or empty text gives defaultValue.
        /// </summary>
        public static string NullToString(this object obj, string defaultValue = "")
        {
            string text = obj == null ? null : obj.ToString();
            // This also covers objects whose ToString gives null or "": an empty StringBuilder
            // gives defaultValue.
            return string.IsNullOrEmpty(text) ? defaultValue : text;
        }

        public static string NullToStringTrim(this string text)
        {
            return text == null ? "" : text.Trim();
        }

        public static string[] RemoveEmptyEntryAndTrim(this IEnumerable<string> list)
        {
            // Trims each entry and drops null, empty and blank ones: [" a", null, "  "] gives
            // ["a"].
            return list.NullToEmptyList().Select(s => s.NullToStringTrim()).Where(s => s != "").ToArray();
        }

        /// <summary>
        /// null when the text is not a date.
        /// </summary>
        public static DateTime? ToDateTime(string text)
        {
            DateTime time;
            // Parses with the invariant culture, so the same text gives the same date whatever the
            // device's culture.
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                return time;
            }
            return null;
        }

        public static string ToSeasonDate(this DateTime time)
        {
            return time.ToString(SeasonDateFormat, CultureInfo.InvariantCulture);
        }

        public static string ToSeasonDate(this DateTime? time)
        {
            return time.HasValue ? time.Value.ToSeasonDate() : "";
        }

        public static string ToSeasonDate(this string text)
        {
            // Text that does not parse gives "".
            return ToDateTime(text).ToSeasonDate();
        }

        public static string ToSeasonDateTime(this DateTime time)
        {
            return time.ToString(SeasonDateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static string ToSeasonDateTime(this DateTime? time)
        {
            return time.HasValue ? time.Value.ToSeasonDateTime() : "";
        }

        public static string ToSeasonDateTimeTicks(DateTime time)
        {
            // Ticks are 100-nanosecond units counted from the start of year 1, written as plain
            // digits.
            return time.Ticks.ToString(CultureInfo.InvariantCulture);
        }
    }
}
