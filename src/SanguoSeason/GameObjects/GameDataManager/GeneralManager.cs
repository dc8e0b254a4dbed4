#region

using System.Collections.Generic;
using System.Linq;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;

#endregion

namespace SanguoSeason.GameObjects.GameDataManager
{
    /// <summary>
    /// Generals of the running game by name: where they stay, whom they serve, their relations, and
    /// the display words for their names, ranks and policies.
    /// </summary>
    public static class GeneralManager
    {
        /// <summary>
        /// People and owners that are not generals.
        /// </summary>
        private static readonly Dictionary<string, string> NPCNames = new Dictionary<string, string>
        {
            { "Civilian", "百姓" },
            { "Navy Commander", "水军都督" },
            { "Girl", "少女" },
            { "Old Man", "老者" },
            { "Blacksmith Shop Boss", "铁匠铺老板" },
            { "Monk", "僧人" },
            { "King", "天子" },
            { "Han Dynasty", "汉室" },
            { "General", "将军" },
            { "Treasure Shop Boss", "宝物店老板" },
            { "Bodyguard", "侍卫" },
            { "Traveller", "路人" },
            { "Virtual Purple Lord", "紫虚上人" },
            { "Corydon", "童子" },
            { "North Star Lord", "北斗星君" },
            { "South Star Lord", "南斗星君" },
            { "Yellow Turbans", "黄巾军" },
            { "Wei", "魏" },
            { "Shu", "蜀" },
            { "Wu", "吴" }
        };

        private static readonly Dictionary<string, string> StrategyNames = new Dictionary<string, string>
        {
            { "Peace", "休养生息" },
            { "Happy", "犒赏三军" },
            { "Borrow", "就地借粮" },
            { "Expedition", "长途远征" },
            { "Comprehensive", "综合发展" },
            { "Technology", "发展技术" },
            { "HumanResource", "招贤纳士" },
            { "Conscription", "征兵备战" },
            { "CityDefense", "加固城防" }
        };

        /// <summary>
        /// Treasure degrees go in pairs: 1-2, 3-4, 5-6, 7-8 and 9-10.
        /// </summary>
        private static readonly string[] TreasureDegreeNames = { "初级", "进阶", "名家", "稀世", "神器" };
        private static readonly string[] TreasureDegreeNamesEn = { "Basic", "Advanced", "Master", "Rare", "Divine" };

        public static GeneralData GetGeneralData(string name)
        {
            return Session.Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(ge => ge.Name == name);
        }

        /// <summary>
        /// In the order of names; a name without data is left out.
        /// </summary>
        public static List<GeneralData> GetGeneralDataList(string[] names)
        {
            return names.Select(GetGeneralData).Where(ge => ge != null).ToList();
        }

        /// <summary>
        /// The shown name of the city the general stays in, "" when none.
        /// </summary>
        public static string GetGeneralAtCityData(string name)
        {
            var general = GetGeneralData(name);
            return general != null && general.AtCityData != null ? general.AtCityData.ViewName : "";
        }

        /// <summary>
        /// Moves the generals out of every city into city ("" for none), and sets whom they serve
        /// ("" for no one) and their soldiers when given.
        /// </summary>
        public static void SetGeneralsCityData(string[] generals, string city, string emperor = null, int? soldierNumber = null)
        {
            var generalDataList = GetGeneralDataList(generals);
            var target = CityDataManager.GetCityData(city);
            foreach (var cityData in Session.Singleton.GameDataExpand.CityDataList)
            {
                if (cityData != target)
                    cityData.RemoveGeneralDataList(generalDataList.Where(ge => cityData.ContainOneGen(ge.Name)).ToList());
            }
            generalDataList.ForEach(ge =>
            {
                if (emperor != null)
                    ge.Emperor = emperor;
                if (soldierNumber.HasValue)
                    ge.SoldierNumber = soldierNumber.Value;
            });
            if (target != null)
            {
                target.AddGeneralDataList(generalDataList.Where(ge => !target.ContainOneGen(ge.Name)).ToList());
            }
        }

        /// <summary>
        /// The owner first, then the leader (a city's Satrap, an army's Captain), then the others
        /// as they were.
        /// </summary>
        public static List<GeneralData> SortGeneralDatas(this List<GeneralData> generals, string owner, string leader)
        {
            return generals.OrderBy(ge => ge.Name == owner ? 0 : ge.Name == leader ? 1 : 2).ToList();
        }

        public static void SetGeneralsEmperor(string[] generals, string emperor)
        {
            GetGeneralDataList(generals).ForEach(ge => ge.Emperor = emperor);
        }

        /// <summary>
        /// The display name of a general key; outside English the general's Chinese name, else the
        /// name conversion of people who are not generals.
        /// </summary>
        public static string ConvertGeneralName(this string english)
        {
            return english.ConvertNPCName();
        }

        /// <summary>
        /// Outside English the Chinese word of a person or owner that is not a general, else of the
        /// general (or of the lord a country is named after); any other name is returned as it is.
        /// </summary>
        public static string ConvertNPCName(this string english)
        {
            string name;
            if (Session.IsEnglish || english == null)
                return english;
            if (NPCNames.TryGetValue(english, out name))
                return name;
            var lord = CountryManager.GetGeneral(english);
            return lord != null ? lord.Name : english;
        }

        /// <summary>
        /// The title (DegreeName) of a rank named by its DegreeType; the name itself when the rank
        /// is not in the degree list.
        /// </summary>
        public static string ConvertGeneralDegree(string degree)
        {
            var degreeData = Session.GameData.DegreeList.FirstOrDefault(de => de.Name == degree);
            return degreeData != null ? degreeData.DegreeName : degree;
        }

        /// <summary>
        /// The grade word of a treasure degree ("3" is 进阶); other text is returned as it is.
        /// </summary>
        public static string ConvertEnumName(string name)
        {
            int degree;
            if (!int.TryParse(name, out degree) || degree < 1 || degree > 10)
                return name;
            return (Session.IsEnglish ? TreasureDegreeNamesEn : TreasureDegreeNames)[(degree - 1) / 2];
        }

        /// <summary>
        /// The words of a city or army policy (CityStrategy, TravelStrategy) outside English.
        /// </summary>
        public static string ConvertStrategyName(string name)
        {
            string words;
            if (!Session.IsEnglish && StrategyNames.TryGetValue(name, out words))
                return words;
            return name;
        }

        public static string ConvertBuildType(string name)
        {
            return Session.IsEnglish ? name : WordTools.Translate(name);
        }

        public static void ChangeFather(GeneralData general, string father, bool remove)
        {
            ChangeRelation(general, GeneralRelationType.Father, father, remove, true);
        }

        public static void ChangeMother(GeneralData general, string mother, bool remove)
        {
            ChangeRelation(general, GeneralRelationType.Mother, mother, remove, true);
        }

        /// <summary>
        /// changeCityGen also links the spouse back; isChangeTitle names the link by sex, Wife for
        /// a man's spouse and Husband for a woman's, where otherwise it is Wife.
        /// </summary>
        public static void ChangeWife(GeneralData general, string wife, bool remove, bool changeCityGen, bool isChangeTitle)
        {
            var type = isChangeTitle && general.General.Sex != "M" ? GeneralRelationType.Husband : GeneralRelationType.Wife;
            ChangeRelation(general, type, wife, remove, true);
            if (changeCityGen)
            {
                var spouse = Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == wife);
                if (spouse != null)
                {
                    ChangeWife(spouse, general.Name, remove, false, isChangeTitle);
                }
            }
        }

        /// <summary>
        /// Brothers and sisters are linked both ways.
        /// </summary>
        public static void ChangeBrothers(GeneralData general, string brother, bool remove)
        {
            ChangeRelation(general, GeneralRelationType.BrotherOrSister, brother, remove, false);
            var other = Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == brother);
            if (other != null)
            {
                ChangeRelation(other, GeneralRelationType.BrotherOrSister, general.Name, remove, false);
            }
        }

        /// <summary>
        /// Removes the link to other, or adds it; a single link (father, mother, spouse) replaces
        /// the one the general had.
        /// </summary>
        private static void ChangeRelation(GeneralData general, GeneralRelationType type, string other, bool remove, bool single)
        {
            var relations = general.GeneralRelationList.NullToEmptyList();
            relations.RemoveAll(re => re.RelationType == type && (single || re.General2 == other));
            if (!remove)
            {
                relations.Add(new GeneralRelation { RelationType = type, General1 = general.Name, General2 = other });
            }
            general.GeneralRelationList = relations;
        }
    }
}
