/*
 * Serializable container for a named battle's lists of battles, generals and general data, cities
 * and city data, travels, battlefields and countries. The constructor gives every member a
 * non-null starting value.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;

namespace SanguoSeason.GameObjects
{
    [DataContract]
    public class GameDataExtend
    {
        [DataMember]
        public string BattleName { get; set; }
        [DataMember]
        public List<Battle> BattleList{get;set;}
        /// <summary>
        /// 君主列表
        /// </summary>
        [DataMember]
        public List<General> GeneralList { get; set; }
        /// <summary>
        /// 君主数据列表
        /// </summary>
        [DataMember]
        public List<GeneralData> GeneralDataList { get; set; }
        /// <summary>
        /// 城市列表
        /// </summary>
        public List<City> CityList { get; set; }
        /// <summary>
        /// 城市数据列表
        /// </summary>
        [DataMember]
        public List<CityData> CityDataList { get; set; }
        /// <summary>
        /// 游历数据
        /// </summary>
        [DataMember]
        public List<Travel> TravelList { get; set; }
        /// <summary>
        /// 战场
        /// </summary>
        [DataMember]
        public List<BattleField> BattleFieldList { get; set; }
        /// <summary>
        /// 势力列表
        /// </summary>
        [DataMember]
        public List<Country> CountryList { get; set; }

        /// <summary>
        /// Every list starts empty, so callers can add entries without null checks.
        /// </summary>
        public GameDataExtend()
        {
            BattleName = "";
            BattleList = new List<Battle>();
            GeneralList = new List<General>();
            GeneralDataList = new List<GeneralData>();
            // CityList has no DataMember attribute, so it stays outside the data contract while
            // the other lists belong to it.
            CityList = new List<City>();
            CityDataList = new List<CityData>();
            TravelList = new List<Travel>();
            BattleFieldList = new List<BattleField>();
            CountryList = new List<Country>();
        }
    }
}
