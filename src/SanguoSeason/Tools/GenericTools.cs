using System.Collections.Generic;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;

namespace SanguoSeason.Tools
{
    public class GenericTools
    {
        /// <summary>
        /// pageCount is items per page; perPageCount receives the page total and currentPageIndex
        /// the clamped 1-based page. Null or empty pageindex means page 1, non-numeric text throws,
        /// and pageCount must be positive.
        /// </summary>
        public static List<T> GetPageList<T>( List<T> list, string pageindex, int pageCount, ref int perPageCount, ref int currentPageIndex)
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

    }
}
