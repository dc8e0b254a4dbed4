/*
 * Extension helpers for strings, rectangles, lists, dates, exceptions and streams used across the
 * game. Most are independent one-step transforms. The two date checks share
 * CommonTools.ToSeasonDate, so both compare the same formatted text.
 */
using SeasonContracts;
using System;
using System.IO;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;

namespace SanguoSeason.Tools
{
    public static class ExtensionMethods
    {
        public static string GetEnumDescription(this object enumSubitem)
        {
            return enumSubitem.ToString();
        }
        /// <summary>
        /// Strings longer than length are cut to length characters and get ".." appended, so the
        /// result can be length+2 long.
        /// </summary>
        public static string ExpandString(this string origin,int length)
        {
            if(origin.Length>length)
            {
                return origin.Substring(0, length)+"..";
            }
            return origin;
        }

        public static string PadRightChinese(this string origin, int length)
        {
            return origin.PadRightChinese(length, false);
        }

        /// <summary>
        /// Counts every character as two columns. For "ab" with length 7, 4 columns are used and 3
        /// spaces are added. For a 5-character string with length 6 and subMore, the result is the
        /// first 3 characters plus "...".
        /// </summary>
        public static string PadRightChinese(this string origin, int length,bool subMore)
        {
            if (origin.Length*2 >= length)
            {
                if(subMore)
                {
                    return origin.Substring(0, length/2) +"...";
                }
                return origin;
            }
            for (int i = origin.Length * 2; i < length; i++)
            {
                origin += " ";
            }
            return origin;
        }

        public static string ReplaceSplitLine(this string origin)
        {
            return origin.Replace("\r\n", "");
        }

        public static Rectangle Scale(this Rectangle rec,float scale)
        {
            // Convert.ToInt32 rounds to the nearest integer, ties to even, so X=5 with scale 0.5
            // becomes 2.
            return new Rectangle(Convert.ToInt32(rec.X*scale), Convert.ToInt32(rec.Y*scale), Convert.ToInt32(rec.Width*scale),Convert.ToInt32(rec.Height*scale));
        }

        #region  验证输入是否为电子邮件格式

        public static bool IsEmail(this string inputValue, bool IsAllowEmpty)
        {
            int bl = 0;
            switch (inputValue)
            {
                case null: {
                        if (IsAllowEmpty == false) bl = 1;
                        break;
                    }
                case "": {
                        if (IsAllowEmpty == false) bl = 1;
                        break;
                    }
                default: {
                        int p = inputValue.IndexOf("@");
                        if (p <= 0) bl = 1;
                        if (inputValue.Length == p + 1) bl = 1;
                        break;
                    }
            }

            if (bl == 1)
            {
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Reverses character by character, then trims, so " ab" returns "ba". Single-character
        /// strings are trimmed as well.
        /// </summary>
        public static string Reverse(this string str)
        {
            string re = "";
            if (str.Length > 1)
            {
                for (int i = str.Length - 1; i >= 0; i--)
                {
                    re += str.Substring(i, 1);
                }
                return re.Trim();
            }
            else
            {
                re = str;
            }
            return re.Trim();
        }

        public static string EmptyToSpace(this string s)
        {
            if(!String.IsNullOrEmpty(s))
            {
                return s;
            }
            return " ";
        }

        /// <summary>
        /// Union drops duplicates, including those inside one inner list, and keeps first-seen
        /// order. An empty outer list yields an empty list.
        /// </summary>
        public static List<T> UnionList<T>(this List<List<T>> list)
        {
            List<T> returnValue=new List<T>();
            foreach(List<T> l in list)
            {
                returnValue = returnValue.Union(l).ToList<T>();
            }
            return returnValue;
        }

        /// <summary>
        /// Null or empty input yields a one-element list holding default(T).
        /// </summary>
        public static List<T> EmptyToOneList<T>(this T[] array)
        {
            if(array==null||array.Length==0)
            {
                array = new T[1];
            }
            return array.ToList<T>();
        }

        public static bool IsToday(this DateTime? dateTime)
        {
            return dateTime.IsDate(CommonTools.ToSeasonDate(DateTime.Now));
        }

        public static bool IsDate(this DateTime? dateTime,string date)
        {
            // A null value is never a match.
            return dateTime.HasValue && CommonTools.ToSeasonDate(dateTime) == date;
        }


        public static string GetExceptionDetail(this Exception ex,bool stackTrace=true)
        {
            if (ex == null)
                return "";

            // The inner exception's message is joined with no separator, and only one level of
            // inner exception is read.
            return ex.Message + (ex.InnerException != null ? ex.InnerException.Message : "") + (stackTrace ? " " + ex.StackTrace : "");
        }

        public static byte[] StreamToBytes(this Stream stream)
        {
            byte[] bytes = new byte[(int)stream.Length];
            // Reads the whole length in one call, then rewinds so the caller can reuse the stream
            // from the start.
            stream.Read(bytes, 0, bytes.Length);
            // 设置当前流的位置为流的开始
            stream.Seek(0, SeekOrigin.Begin);
            return bytes;
        }

        public static Stream BytesToStream(this byte[] bytes)
        {
            Stream stream = new MemoryStream(bytes);
            return stream;
        }
    }
}
