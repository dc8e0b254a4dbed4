using System;
using System.Collections.Generic;

namespace SanguoSeason
{
    /// <summary>
    /// The extension forms of SeasonContracts.CommonTools, forwarded into the enclosing namespace
    /// of every SanguoSeason file. Extension lookup searches enclosing namespaces before a file's
    /// usings, so these are found (and found alone) whether a file imports SeasonContracts,
    /// SanguoSeason.Tools or both.
    /// </summary>
    public static class CommonToolsExtensions
    {
        public static List<T> NullToEmptyList<T>(this IEnumerable<T> list)
        {
            return SeasonContracts.CommonTools.NullToEmptyList(list);
        }

        public static T[] NullToEmptyArray<T>(this IEnumerable<T> list)
        {
            return SeasonContracts.CommonTools.NullToEmptyArray(list);
        }

        public static string NullToString(this object obj, string defaultValue = "")
        {
            return SeasonContracts.CommonTools.NullToString(obj, defaultValue);
        }

        public static string NullToStringTrim(this string text)
        {
            return SeasonContracts.CommonTools.NullToStringTrim(text);
        }

        public static string[] RemoveEmptyEntryAndTrim(this IEnumerable<string> list)
        {
            return SeasonContracts.CommonTools.RemoveEmptyEntryAndTrim(list);
        }

        public static string ToSeasonDate(this DateTime time)
        {
            return SeasonContracts.CommonTools.ToSeasonDate(time);
        }

        public static string ToSeasonDate(this DateTime? time)
        {
            return SeasonContracts.CommonTools.ToSeasonDate(time);
        }

        public static string ToSeasonDate(this string text)
        {
            return SeasonContracts.CommonTools.ToSeasonDate(text);
        }

        public static string ToSeasonDateTime(this DateTime time)
        {
            return SeasonContracts.CommonTools.ToSeasonDateTime(time);
        }

        public static string ToSeasonDateTime(this DateTime? time)
        {
            return SeasonContracts.CommonTools.ToSeasonDateTime(time);
        }
    }
}
