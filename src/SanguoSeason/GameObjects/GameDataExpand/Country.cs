/*
 * Holds one faction's serializable record: its names, ruler, three premier officers, capital,
 * budget, yearly target and treasure list. Its computed views (owned cities, generals, totals,
 * average credit, capital city) are rebuilt on every read by filtering the session's shared city
 * and general lists. Those lists are matched against Emperor rather than CountryName. Enemies and
 * the default minister come from fixed name tables. AutoSetOfficers rewrites the officer fields
 * and the generals' Degree values, and the treasure methods keep one entry per name with a running
 * Amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.Tools;
using SeasonContracts;
namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// Only the [DataMember] properties are serialized; every computed property below is
    /// recalculated from session data after loading.
    /// </summary>
    [DataContract]
    public class Country
    {

        [DataMember]
        public string CountryName { get; set; }

        [DataMember]
        public string CountryName2 { get; set; }

        [DataMember]
        public string Emperor { get; set; }
        [DataMember]
        public string Camp { get; set; }
        [DataMember]
        public string OwnerFlag { get; set; }
        [DataMember]
        public string YearFlag { get; set; }
        [DataMember]
        public int StartYear { get; set; }
        [DataMember]
        public string PremierMinister { get; set; }
        [DataMember]
        public string PremierGeneral { get; set; }
        [DataMember]
        public string PremierCensor { get; set; }
        [DataMember]
        public string Capital { get; set; }

        [DataMember]
        public int Budget { get; set; }

        [DataMember]
        public string TargetOfThisYear { get; set; }

        [DataMember]
        public string AlreadySeaTreasures { get; set; }

        /// <summary>
        /// Starts null and is created by AddTreasureOwner. Entries are unique by Name, and
        /// duplicates are counted in Amount.
        /// </summary>
        [DataMember]
        public List<TreasureOwner> TreasureOwnerList { get; set; }
        /// <summary>
        /// MemberwiseClone is shallow, so the clone and the original share the same
        /// TreasureOwnerList instance.
        /// </summary>
        public Country Clone()
        {
            return this.MemberwiseClone() as Country;
        }
        /// <summary>
        /// A city belongs to this country when its Owner equals Emperor. Each read builds a new
        /// list, and the result is null when no session or city data is loaded.
        /// </summary>
        public List<CityData> OwnCityList
        {
            get
            {
                if (SeasonBase.SessionActive && Session.Singleton.GameDataExpand != null && Session.Singleton.GameDataExpand.CityDataList != null)
                {
                    return Session.Singleton.GameDataExpand.CityDataList.Where(cd => cd.Owner == this.Emperor).ToList();
                }
                return null;
            }
        }
        /// <summary>
        /// Generals are matched by their Emperor field, so the ruler's own record is included when
        /// it names itself as emperor.
        /// </summary>
        public List<GeneralData> GeneralDataList
        {
            get
            {
                if (SeasonBase.SessionActive && Session.Singleton.GameDataExpand != null && Session.Singleton.GameDataExpand.GeneralDataList != null)
                {
                    return Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Emperor == this.Emperor).ToList();
                }
                return null;
            }
        }
        /// <summary>
        /// Looks up the ruler by Name, taking the first general whose name equals Emperor.
        /// </summary>
        public GeneralData EmperorGeneralData
        {
            get
            {
                if (SeasonBase.SessionActive && Session.Singleton.GameDataExpand != null && Session.Singleton.GameDataExpand.GeneralDataList != null)
                {
                    return Session.Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(ge => ge.Name == this.Emperor);
                }
                return null;
            }
        }
        /// <summary>
        /// Uses the first owned city flagged IsCapital, not the city whose name is stored in
        /// Capital, so the two can differ.
        /// </summary>
        public CityData CapitalCityData
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    return this.OwnCityList.NullToEmptyList().FirstOrDefault(cd => cd.IsCapital);
                }
                return null;
            }
        }
        /// <summary>
        /// Fixed lookup keyed on CountryName that accepts both faction names and ruler names. "Liu
        /// Bei" maps to a different minister than "Shu". Unknown names yield an empty string.
        /// </summary>
        public string DefaultMinister
        {
            get
            {
                if (this.CountryName == "Shu")
                {
                    return "Zhuge Liang";
                }
                else if (this.CountryName == "Liu Bei")
                {
                    return "Guan Yu";
                }
                else if (this.CountryName == "Wei" || this.CountryName == "Cao Cao")
                {
                    return "Xun Yu";
                }
                else if (this.CountryName == "Wu" || this.CountryName == "Sun Quan" || this.CountryName == "Sun Jian")
                {
                    return "Zhang Zhao";
                }
                else
                { return ""; }
            }
        }
        /// <summary>
        /// Returns a new two-element array for the recognized names; "Sun Jian" shares Sun Quan's
        /// pair. Any other name gives null, which Enemie1 and Enemie2 check before indexing.
        /// </summary>
        public string[] Enemies
        {
            get
            {
                if (this.CountryName == "Shu")
                {
                    return new string[] { "Wei", "Wu" };
                }
                else if (this.CountryName == "Wei")
                {
                    return new string[] { "Wu", "Shu" };
                }
                else if (this.CountryName == "Wu")
                {
                    return new string[] { "Wei", "Shu" };
                }
                else if (this.CountryName == "Liu Bei")
                {
                    return new string[] { "Cao Cao", "Sun Quan" };
                }
                else if (this.CountryName == "Cao Cao")
                {
                    return new string[] { "Liu Bei", "Sun Quan" };
                }
                else if (this.CountryName == "Sun Quan" || this.CountryName == "Sun Jian")
                {
                    return new string[] { "Cao Cao", "Liu Bei" };
                }
                return null;
            }
        }
        public string Enemie1
        {
            get
            {
                // Evaluates Enemies twice, building the array each time.
                if (this.Enemies != null) { return Enemies[0]; }
                return null;
            }
        }
        public string Enemie2
        {
            get
            {
                if (this.Enemies != null) { return Enemies[1]; }
                return null;
            }
        }
        /// <summary>
        /// Only GameDataExpand is checked here, not SeasonBase.SessionActive.
        /// </summary>
        public string NowYear
        {
            get
            {
                if (Session.Singleton.GameDataExpand != null)
                {
                    if (Session.IsEnglish)
                    {
                        return Session.Singleton.GameDataExpand.SeasonDate.Year.ToString();
                    }
                    else
                    {
                        // Counts the era year from 190, so a date in 196 gives 6. Spaces are
                        // stripped from the numeral and any 零 becomes 元, so the offset 0 reads as
                        // 元.
                        return "建安" + (Session.Singleton.GameDataExpand.SeasonDate.Year - 190).ToString().GetChineseNum().Replace(" ", "").Replace("零", "元").Trim() + "年";
                    }
                }
                return "";
            }
        }
        public string StemBranch
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    return Session.Singleton.GameDataExpand.SeasonDate.StemBranch;
                }
                return "";
            }
        }
        /// <summary>
        /// Zero outside a session. Otherwise OwnCityList is evaluated twice, filtering the city
        /// list twice.
        /// </summary>
        public int CityNumber
        {
            get
            {
                if (this.OwnCityList == null)
                {
                    return 0;
                }
                return this.OwnCityList.Count;
            }
        }
        /// <summary>
        /// Sums Population over a freshly filtered OwnCityList; Money, Provender and Soldier below
        /// follow the same pattern with their own fields.
        /// </summary>
        public int Population
        {
            get
            {
                int all = 0;
                foreach (CityData cityData in this.OwnCityList)
                {
                    all += cityData.Population;
                }
                return all;
            }
        }
        /// <summary>
        /// Total Money across all cities owned by Emperor.
        /// </summary>
        public int Money
        {
            get
            {
                int all = 0;
                foreach (CityData cityData in this.OwnCityList)
                {
                    all += cityData.Money;
                }
                return all;
            }
        }
        /// <summary>
        /// Total Provender across all owned cities.
        /// </summary>
        public int Provender
        {
            get
            {
                int all = 0;
                foreach (CityData cityData in this.OwnCityList)
                {
                    all += cityData.Provender;
                }
                return all;
            }
        }
        /// <summary>
        /// Total Soldier count across all owned cities.
        /// </summary>
        public int Soldier
        {
            get
            {
                int all = 0;
                foreach (CityData cityData in this.OwnCityList)
                {
                    all += cityData.Soldier;
                }
                return all;
            }
        }
        /// <summary>
        /// Average credit per owned city using integer division, so cities with 100 and 101 give
        /// 100. The list is fetched once and reused for both the sum and the divisor, and the
        /// result is 0 when there are no cities.
        /// </summary>
        public int Credit
        {
            get
            {
                int all = 0;
                var list = this.OwnCityList;
                if (list != null && list.Count > 0)
                {
                    foreach (CityData cityData in list)
                    {
                        all += cityData.Credit;
                    }
                    return all / list.Count;
                }
                return 0;
            }
        }
        /// <summary>
        /// Sets most string fields to empty. CountryName2, OwnerFlag, PremierCensor and
        /// AlreadySeaTreasures stay null, and TreasureOwnerList is left null too.
        /// </summary>
        public Country()
        {
            this.CountryName = this.Emperor = this.Camp = this.YearFlag = this.PremierMinister = this.PremierGeneral = this.PremierMinister = this.Capital = this.TargetOfThisYear = "";
        }
        /// <summary>
        /// Requires an active session with general and city data loaded. Officers are drawn from
        /// the emperor's generals, with the emperor excluded, ranked by Politics.
        /// </summary>
        public Country(string countryName, string emperor, string camp)
        {
            this.CountryName = countryName;
            this.Emperor = emperor;
            this.Camp = camp;
            this.TargetOfThisYear = "";
            List<GeneralData> list = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Emperor == emperor && ge.Name != emperor).ToList();
            // Sorts ascending and then reverses, giving descending Politics. With scores 90, 80
            // and 70, the minister is the 90, the general the 80 and the censor the 70. With fewer
            // than three candidates, the later posts keep their earlier values.
            list.Sort((g1, g2) => { return Comparer<int>.Default.Compare(g1.General.Politics, g2.General.Politics); });
            list.Reverse();
            if (list.Count > 0)
                this.PremierMinister = list[0].Name;
            if (list.Count > 1)
                this.PremierGeneral = list[1].Name;
            if (list.Count > 2)
                this.PremierCensor = list[2].Name;
            // Capital is copied from the city whose Name equals camp, so such a city must exist.
            CityData city = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == camp);
            this.Capital = city.Name;
        }

        /// <summary>
        /// Returns an empty string unless at least three non-emperor generals have a General
        /// record. The three posts always go to different people: minister by Manage, then general
        /// by Command among the rest, then censor by Supervise among those left.
        /// </summary>
        public string AutoSetOfficers(bool reportGenerals)
        {
            List<GeneralData> generals = this.GeneralDataList.Where(ge => ge.General != null && ge.Name != this.Emperor).ToList();
            if (generals.Count >= 3)
            {
                string minister = generals.OrderByDescending(ge => ge.General.Manage).ToList()[0].Name;
                string general = generals.Where(ge => ge.Name != minister).OrderByDescending(ge => ge.General.Command).ToList()[0].Name;
                string censor = generals.Where(ge => ge.Name != minister && ge.Name != general).OrderByDescending(ge => ge.General.Supervise).ToList()[0].Name;
                // Only posts whose holder actually changes are written into the report; the fields
                // are overwritten either way.
                StringBuilder report = new StringBuilder();
                if (this.PremierMinister != minister)
                {
                    report.Append(GeneralManager.ConvertGeneralName(minister) + (Session.IsEnglish ? " Prime Minister," : "为丞相，"));
                }
                if (this.PremierGeneral != general)
                {
                    report.Append(GeneralManager.ConvertGeneralName(general) + (Session.IsEnglish ? " Prime General," : "为太尉，"));
                }
                if (this.PremierCensor != censor)
                {
                    report.Append(GeneralManager.ConvertGeneralName(censor) + (Session.IsEnglish ? " Prime Censor," : "为御史大夫，"));
                }
                this.PremierMinister = minister;
                this.PremierGeneral = general;
                this.PremierCensor = censor;
                // The remaining generals are ranked by Credit, highest first. The loop handles at
                // most 15 of them and stops at the first with Credit under 5000, since every later
                // one is lower.
                generals = generals.Where(ge => ge.Name != minister && ge.Name != general && ge.Name != censor).OrderByDescending(ge => ge.Credit).ToList();
                for (int i = 0; i < generals.Count; i++)
                {
                    if (i >= 15)
                    {
                        break;
                    }
                    var gen = generals[i];
                    if (gen.Credit < 5000)
                    {
                        break;
                    }
                    // Takes DegreeList entries 7 through 21, so DegreeList needs at least 22
                    // entries. The names and SoldierNumber thresholds stay aligned by index.
                    List<string> degList = Session.GameData.DegreeList.Select(de => de.Name).ToList().GetRange(7, 15);
                    List<int> soldiersList = Session.GameData.DegreeList.Select(de => de.SoldierNumber).ToList().GetRange(7, 15);
                    List<int> intList = new List<int>();
                    for (int listNumber = 0; listNumber < 15; listNumber++)
                    {
                        intList.Add(listNumber);
                    }
                    try
                    {
                        // Picks the lowest index whose SoldierNumber fits within the general's
                        // Credit and whose degree no listed general already holds. Degrees
                        // assigned earlier in this loop therefore block later generals. For
                        // example, with thresholds 8000 then 5000 and Credit 6000, index 1 is
                        // chosen if free. When nothing fits, First throws, the catch swallows it,
                        // and Degree is unchanged.
                        var ind = intList.First(ind2 => (soldiersList[ind2] <= gen.Credit) && generals.FirstOrDefault(ge => ge.Degree == degList[ind2]) == null);
                        if (ind < 15)
                        {
                            if (reportGenerals && gen.Degree != degList[ind])
                            {
                                // English shows the raw degree name, while Chinese parses it as a
                                // DegreeType and shows that enum's description.
                                report.Append(GeneralManager.ConvertGeneralName(gen.Name) + (Session.IsEnglish ? " " : "为") + (Session.IsEnglish ? degList[ind] : ((DegreeType)Enum.Parse(typeof(DegreeType), degList[ind])).GetEnumDescription()) + (Session.IsEnglish ? "," : "，"));
                            }
                            gen.Degree = degList[ind];
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // When individual degree changes are not reported, one generic phrase stands in
                // for them.
                if (!reportGenerals)
                {
                    report.Append(Session.IsEnglish ? "and other officials," : "及一系列文官武将，");
                }

                if (report.ToString() != (Session.IsEnglish ? "New appoint" : "新任命") && report.Length > 0)
                {
                    // Drops the trailing separator, which is a single character in both languages.
                    // An unchanged result with reportGenerals true leaves the report empty and
                    // returns "".
                    report.Length -= 1;
                    return report.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// When an entry with the same Name exists, its Amount goes up by exactly 1 whatever the
        /// passed object's Amount. Otherwise the passed object itself is stored.
        /// </summary>
        public void AddTreasureOwner(TreasureOwner treasureOwner)
        {
            if (this.TreasureOwnerList == null)
            {
                this.TreasureOwnerList = new List<TreasureOwner>();
            }
            var to = this.TreasureOwnerList.FirstOrDefault(to2 => to2.Name == treasureOwner.Name);
            if(to != null)
            {
                to.Amount += 1;
                return;
            }
            this.TreasureOwnerList.Add(treasureOwner);
        }
        /// <summary>
        /// Names not in the list are ignored. An entry whose Amount is 1 is removed, and any other
        /// Amount is decreased by one.
        /// </summary>
        public void RemoveTreasureOwner(TreasureOwner treasureOwner)
        {
            var to = (this.TreasureOwnerList.NullToEmptyList()).FirstOrDefault(tr => tr.Name == treasureOwner.Name);
            if (to != null)
            {
                if (to.Amount == 1)
                {
                    this.TreasureOwnerList.Remove(to);
                }
                else
                {
                    to.Amount -= 1;
                }
            }
        }
    }
}
