using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;

namespace SanguoSeason.Tools
{
    public static class GenericTools
    {
        /// <summary>
        /// pageCount is items per page; perPageCount receives the page total and currentPageIndex
        /// the clamped 1-based page. Null or empty pageindex means page 1, non-numeric text throws,
        /// and pageCount must be positive.
        /// </summary>
        public static List<T> GetPageList<T>(this List<T> list, string pageindex, int pageCount, ref int perPageCount, ref int currentPageIndex)
        {
            if (string.IsNullOrEmpty(pageindex))
            {
                pageindex = "1";
            }
            List<T> listCurrent = new List<T>();
            int totalCount = list.Count;

            int pageIndex = int.Parse(pageindex);
            // Ceiling division: 13 items at 6 per page give 3 pages, and page 3 holds only item
            // 12.
            if (totalCount % pageCount == 0)
            {
                perPageCount = totalCount / pageCount;
            }
            else
            {
                perPageCount = (totalCount / pageCount) + 1;
            }

            currentPageIndex = GenericTools.GetPageValue(pageIndex, perPageCount);

            int indexFirst = (currentPageIndex - 1) * pageCount;
            int currentCount = (totalCount > currentPageIndex * pageCount) ? pageCount : (totalCount - ((currentPageIndex - 1) * pageCount));
            for (int i = 0; i < currentCount; i++)
            {
                listCurrent.Add(list[indexFirst + i]);
            }
            return listCurrent;
        }
        /// <summary>
        /// The out form of GetPageList. The last parameter is unused: it only keeps the two forms
        /// apart, since overloads may not differ by ref and out alone.
        /// </summary>
        public static List<T> GetPageList<T>(this List<T> list, string pageindex, int pageCount, out int perPageCount, out int currentPageIndex, bool outForm = true)
        {
            perPageCount = currentPageIndex = 0;
            return GetPageList(list, pageindex, pageCount, ref perPageCount, ref currentPageIndex);
        }
        /// <summary>
        /// The upper clamp runs first, so with zero pages the result is 1 and an empty list comes
        /// back.
        /// </summary>
        private static int GetPageValue(int pageValue, int perPageCount)
        {
            if (pageValue > perPageCount)
            {
                pageValue = perPageCount;
            }
            if (pageValue < 1)
            {
                return 1;
            }
            return pageValue;
        }

        /// <summary>
        /// A random element, avoiding those in exclude while any other is left; default for an
        /// empty list.
        /// </summary>
        public static T GetListRandom<T>(this List<T> list, List<T> exclude = null)
        {
            var candidates = list.Where(it => exclude == null || !exclude.Contains(it)).ToList();
            if (candidates.Count == 0)
            {
                candidates = list;
            }
            if (candidates.Count == 0)
            {
                return default(T);
            }
            return candidates[new Random().Next(candidates.Count)];
        }

        /// <summary>
        /// count elements in random order: every element of must, then random others of list,
        /// never one in exclude. Fewer when list runs out.
        /// </summary>
        public static List<T> GetRandomList<T>(this List<T> list, int count, List<T> must = null, List<T> exclude = null)
        {
            var random = new Random();
            var result = must.NullToEmptyList().Where(it => exclude == null || !exclude.Contains(it)).ToList();
            var candidates = list.Where(it => !result.Contains(it) && (exclude == null || !exclude.Contains(it))).ToList();
            while (result.Count < count && candidates.Count > 0)
            {
                int index = random.Next(candidates.Count);
                result.Add(candidates[index]);
                candidates.RemoveAt(index);
            }
            return result.OrderBy(it => random.Next()).ToList();
        }

        /// <summary>
        /// Drops nulls and empty strings.
        /// </summary>
        public static List<T> RemoveNullOrEmpty<T>(this IEnumerable<T> list)
        {
            return list.Where(it => it != null && !(it is string && (it as string).Length == 0)).ToList();
        }

        public static string[] RemoveEmptyEntry(this string[] array)
        {
            return array.Where(s => !string.IsNullOrEmpty(s)).ToArray();
        }

        /// <summary>
        /// Like List.GetRange, but a range past the end is cut short instead of throwing.
        /// </summary>
        public static List<T> GetListRange<T>(this List<T> list, int index, int count)
        {
            return list.Skip(index).Take(count).ToList();
        }

        /// <summary>
        /// The eight-way heading of a vector in screen space (y grows downwards). None for a zero
        /// vector, or when either component is beyond range (range 0: no limit).
        /// </summary>
        public static Direction GetDirection(Vector2 vector, int range = 0)
        {
            if (vector == Vector2.Zero || (range > 0 && (Math.Abs(vector.X) > range || Math.Abs(vector.Y) > range)))
            {
                return Direction.None;
            }
            // 0 is right, counting 45-degree steps anticlockwise on screen.
            int step = (int)Math.Round(Math.Atan2(-vector.Y, vector.X) / (Math.PI / 4));
            switch ((step + 8) % 8)
            {
                case 0:
                    return Direction.Right;
                case 1:
                    return Direction.RightUp;
                case 2:
                    return Direction.Up;
                case 3:
                    return Direction.LeftUp;
                case 4:
                    return Direction.Left;
                case 5:
                    return Direction.LeftDown;
                case 6:
                    return Direction.Down;
                default:
                    return Direction.RightDown;
            }
        }
    }
}
