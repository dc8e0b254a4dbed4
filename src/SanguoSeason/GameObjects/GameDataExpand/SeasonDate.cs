/*
 * Serializable in-game date whose display properties turn Year and Month into text through the
 * CultureDate tables.
 */
using System.Runtime.Serialization;
using SanguoSeason.Tools;
namespace SanguoSeason.GameObjects.GameDataExpand
{
    [DataContract]
    public class SeasonDate
    {
        [DataMember]
        public int Year { get; set; }

        [DataMember]
        public int Month { get; set; }

        [DataMember]
        public int Day { get; set; }

        [DataMember]
        public int Hour { get; set; }

        public string MonthEnglish
        {
            get
            {
                // Month is 1-based: the tables are indexed by Month - 1, so only 1 through 12 are
                // valid.
                return Tools.CultureDate.EnglishMonths[this.Month - 1];
            }
        }

        public string MonthChinese
        {
            get
            {
                return Tools.CultureDate.ChineseNumber[this.Month - 1];
            }
        }

        public string StemBranch
        {
            get
            {
                return CultureDate.GetStem(this.Year) + CultureDate.GetBranch(this.Year);
            }
        }

        public string Season
        {
            get
            {
                // Integer division maps months 3-5 to index 0, 6-8 to 1 and 9-11 to 2. Months 1
                // and 2 give -1 and are remapped to 3, and month 12 also gives 3.
                var season = Month / 3 - 1;
                if (season == -1)
                    season = 3;
                return CultureDate.seasons[season];
            }
        }
    }
}
