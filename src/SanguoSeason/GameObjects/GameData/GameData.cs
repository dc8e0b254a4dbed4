/*
 * Root serializable container of the static game tables, from battles and city lines to generals,
 * heroes, treasures and purchasable items. TravelLineManager reads CityLineList through
 * Session.GameData, and CityLine and TravelLine entries join on city names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SeasonContracts;

namespace SanguoSeason.GameObjects.GameData
{
    [DataContract]
    public class GameData
    {
        [DataMember]
        public List<Battle> BattleList { get; set; }

        [DataMember]
        public List<CityLine> CityLineList { get; set; }

        /// <summary>
        /// Each entry lists its cities as one comma-separated string, which TravelLineManager
        /// expands into CityLine legs.
        /// </summary>
        [DataMember]
        public List<TravelLine> TravelLineList { get; set; }

        [DataMember]
        public List<City> CityList { get; set; }

        [DataMember]
        public List<General> GeneralList { get; set; }

        [DataMember]
        public List<Hero> HeroList { get; set; }

        [DataMember]
        public List<Treasure> TreasureList { get; set; }

        [DataMember]
        public List<Skill> SkillList { get; set; }

        [DataMember]
        public List<History> HistoryList { get; set; }

        [DataMember]
        public List<Degree> DegreeList { get; set; }

        [DataMember]
        public List<StoryCard> StoryCardList { get; set; } 
        
        [DataMember]
        public List<GamePay> GamePayList { get; set; }
    }
}
