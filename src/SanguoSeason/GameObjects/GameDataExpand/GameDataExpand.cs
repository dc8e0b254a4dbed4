/*
 * Holds one game session's saved state as a data contract: story position, scenario rules, the
 * hero, the date and the lists of generals, cities, travels, battlefields and countries. Battle,
 * Hero, BattleHero and Country are not serialized; each is looked up on first read while a session
 * is active and kept in a private field, so later changes to the names it was resolved from are
 * not reflected. A null lookup result leaves the field null, so the lookup runs again on the next
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SeasonContracts;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;

namespace SanguoSeason.GameObjects.GameDataExpand
{
    [DataContract]
    public class GameDataExpand
    {
        #region Data Property
        [DataMember]
        public string CurrentAct { get; set; }
        [DataMember]
        public string CurrentChapter { get; set; }
        [DataMember]
        public string CurrentSection { get; set; }

        [DataMember]
        public string BattleName { get; set; }
        private Battle battle;
        /// <summary>
        /// A BattleName containing '-' is not looked up: a Battle is built from BattleName, Title
        /// and the current SeasonDate year and month. Any other name is matched against the English
        /// name of each entry in GameData.BattleList.
        /// </summary>
        public Battle Battle
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    if (this.battle == null)
                    {
                        if (this.BattleName.Contains("-"))
                        {
                            this.battle = new Battle()
                            {
                                English = this.BattleName,
                                Name = this.Title,
                                WestYear = this.SeasonDate.Year,
                                Month = this.SeasonDate.Month,
                            };
                        }
                        else
                        {
                            this.battle = Session.GameData.BattleList.FirstOrDefault(ba => ba.English == this.BattleName);
                        }
                    }
                }
                return this.battle;
            }
        }
        [DataMember]
        public List<string> AlreadyEventIDs { get; set; }
        [DataMember]
        public bool CheckCityTravelBattle { get; set; }
        [DataMember]
        public bool CanUseSkill { get; set; }
        [DataMember]
        public string CanBeTravelled { get; set; }

        [DataMember]
        public string MustSelectGenerals { get; set; }

        [DataMember]
        public string CanNotSelectGenerals { get; set; }

        [DataMember]
        public bool HasTutorial { get; set; }

        [DataMember]
        public bool IsTutorialMode { get; set; }

        [DataMember]
        public bool IsExitWarned { get; set; }

        [DataMember]
        public GameType GameType { get; set; }

        [DataMember]
        public HeroTypeStatus HeroTypeStatus { get; set; }

        #endregion

        #region Hero
        [DataMember]
        public string HeroID { get; set; }

        [DataMember]
        public string HeroName { get; set; }
        private Hero hero;
        /// <summary>
        /// Cached after the first lookup; changing HeroName later does not refresh it unless Hero
        /// is set. The lookup matches the hero by HeroID.
        /// </summary>
        public Hero Hero
        {
            // Assigning null clears the cache, so the next read repeats the HeroID lookup.
            set
            {
                this.hero = value;
            }
            get
            {
                if (SeasonBase.SessionActive)
                {
                    if (this.hero == null)
                    {
                        this.hero = Session.GameData.HeroList.FirstOrDefault(he => he.HeroID == this.HeroID);
                    }
                }
                return this.hero;
            }
        }
        [DataMember]
        public string BattleHeroName { get; set; }

        private GeneralData battleHero;
        /// <summary>
        /// Resolved by Name against this instance's own GeneralDataList, not the session's.
        /// </summary>
        public GeneralData BattleHero
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    if (this.battleHero == null)
                    {
                        this.battleHero = this.GeneralDataList.FirstOrDefault(gd => gd.Name == this.BattleHeroName);
                    }
                }
                return this.battleHero;
            }
        }
        #endregion

        #region DataGather
        [DataMember]
        public SeasonDate SeasonDate { get; set; }
        [DataMember]
        public List<General> GeneralList { get; set; }
        [DataMember]
        public List<CityData> CityDataList { get; set; }
        [DataMember]
        public List<GeneralData> GeneralDataList { get; set; }
        [DataMember]
        public List<Travel> TravelList { get; set; }
        [DataMember]
        public List<BattleField> BattleFieldList { get; set; }
        [DataMember]
        public List<Country> CountryList { get; set; }
        #endregion

        private Country country;
        public Country Country
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    if (this.country == null)
                    {
                        // Locks and reads the CountryList of the session's GameDataExpand rather
                        // than this instance's list, and picks the country whose Emperor equals
                        // BattleHeroName, so the player's country follows the battle hero.
                        lock (Session.Singleton.GameDataExpand.CountryList)
                        {
                            this.country = Session.Singleton.GameDataExpand.CountryList.FirstOrDefault(co => co.Emperor == this.BattleHeroName);
                        }
                    }
                }
                return this.country;
            }
        }
        [DataMember]
        public string English { get; set; }
        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string StartTime { get; set; }

        [DataMember]
        public string RefreshTime { get; set; }

        [DataMember]
        public string EndTime { get; set; }

        [DataMember]
        public string Score { get; set; }

        /// <summary>
        /// DataContractSerializer does not run constructors when deserializing, so these defaults
        /// apply only to instances created with new; lists absent from saved data come back null.
        /// </summary>
        public GameDataExpand()
        {
            this.MustSelectGenerals = this.CanNotSelectGenerals = "";
            this.AlreadyEventIDs = new List<string>();
            this.GeneralList = new List<General>();
            this.GeneralDataList = new List<GeneralData>();
            this.CityDataList = new List<CityData>();
            this.TravelList = new List<Travel>();
            this.BattleFieldList = new List<BattleField>();
            this.CountryList = new List<Country>();
        }
    }
}
