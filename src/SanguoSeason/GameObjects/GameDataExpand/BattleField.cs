/*
 * Records one battle between an attacking travel and either a defending city or a defending
 * travel, in a data-contract form that can be saved and restored. The constructor works out the
 * battle name, which side the session's battle hero is on, the defender's captain, sub-captain and
 * brain man, the map position, the average defending morale and the start date. The two travel
 * objects are cached in unserialized fields, so after loading, the properties find them again in
 * the session's travel list by captain name. The defender-side properties choose between city and
 * travel by BattleFieldType and return null or 0 when no session is active.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataManager;

namespace SanguoSeason.GameObjects.GameDataExpand
{
    [DataContract]
    public class BattleField
    {
        [DataMember] 
        public BattleFieldType BattleFieldType;
        [DataMember]
        public BattleHeroType BattleHeroType;
        [DataMember]
        public string BattleName;
        [DataMember]
        public string AttachCaptain;
        /// <summary>
        /// Not a DataMember, so it is lost on save; AttachTravel then falls back to a lookup by
        /// AttachCaptain.
        /// </summary>
        private Travel attachTravel;
        [DataMember]
        public string DefendCaptain;
        [DataMember]
        public string DefendCity;
        [DataMember]
        public string DefendFrom;
        [DataMember]
        public string DefendOwner;
        [DataMember]
        public string DefendSubCaptain;
        [DataMember]
        public string DefendBrainMan;
        /// <summary>
        /// Unserialized cache like attachTravel; DefendTravel falls back to a lookup by
        /// DefendCaptain.
        /// </summary>
        private Travel defendTravel;

        /// <summary>
        /// Integer average of SoldierMorale over the defending generals. For example, 80, 70 and 75
        /// give 225 / 3 = 75. It stays 0 when there are none.
        /// </summary>
        [DataMember]
        public int DefendMorale;
        [DataMember]
        public int PerAttach;
        [DataMember]
        public int PerDefend;
        [DataMember]
        public float ElapsedTime;

        [DataMember]
        public SeasonDate BeginTime;
        [DataMember]
        public SeasonDate EndTime;


        [DataMember]
        public Vector2 BattlePosition;

        [DataMember]
        public BattleViewType BattleViewType;

        [DataMember]
        public string Winner;

        [DataMember]
        public string OnBattleFinishedEventId;

        #region Property
        public Travel AttachTravel
        {
            get
            {
                if (!SeasonBase.SessionActive) return null;
                if (attachTravel != null) return attachTravel;
                // The lookup takes the last travel with a matching captain, while DefendTravel
                // takes the first one. The lock only orders it against other code that locks the
                // same list.
                lock (Session.Singleton.GameDataExpand.TravelList)
                    return Session.Singleton.GameDataExpand.TravelList.LastOrDefault(ta => ta.Captain == AttachCaptain);
            }
            set { attachTravel = value; }
        }

        public string DefendDisplayOwner
        {
            get
            {
                // Returns an empty string outside a session. Otherwise the raw DefendOwner goes
                // through CountryManager with the current GameDataExpand, or null if there is no
                // Singleton.
                return SeasonBase.SessionActive ? CountryManager.GetDisplayOwner(DefendOwner, Session.Singleton == null ? null : Session.Singleton.GameDataExpand, null) : "";
            }
        }

        public Travel DefendTravel
        {
            get
            {
                if (!SeasonBase.SessionActive) return null;
                if (defendTravel != null) return defendTravel;
                lock (Session.Singleton.GameDataExpand.TravelList)
                    return Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.Captain == DefendCaptain);
            }
            set { defendTravel = value; }
        }

        public CityData DefendCityData
        {
            get
            {
                // Matches by city name and yields null when no city is named DefendCity.
                return SeasonBase.SessionActive ? Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == DefendCity) : null;
            }
        }

        public int DefendMoney
        {
            get
            {
                if (!SeasonBase.SessionActive) return 0;
                // City battles read the city's treasury; any other type reads the defending
                // travel's money.
                return BattleFieldType == BattleFieldType.City ? DefendCityData.Money : DefendTravel.Money;
            }
        }

        public int DefendProvender
        {
            get
            {
                if (!SeasonBase.SessionActive) return 0;
                return BattleFieldType == BattleFieldType.City ? DefendCityData.Provender : DefendTravel.Provender;
            }
        }

        public List<GeneralData> DefendGeneralDataList
        {
            get
            {
                // Returns null when the side chosen by BattleFieldType cannot be found, so callers
                // must check it before use.
                if (!SeasonBase.SessionActive) return null;
                if (BattleFieldType == BattleFieldType.City)
                {
                    if (DefendCityData != null)
                        return DefendCityData.OwnGeneralDataList;
                }
                else if (DefendTravel != null)
                    return DefendTravel.GeneralDataList;
                return null;
            }
        }

        public int DefendSoldierNumber
        {
            get
            {
                if (!SeasonBase.SessionActive) return 0;
                // Cities report AllBattleSoldier, and travels report AllSoldierNumber.
                return BattleFieldType == BattleFieldType.City ? DefendCityData.AllBattleSoldier : DefendTravel.AllSoldierNumber;
            }
        }
        #endregion

        /// <summary>
        /// Leaves every field at its default and looks nothing up from the session.
        /// </summary>
        public BattleField()
        {

        }

        /// <summary>
        /// attachTravel is always dereferenced. defendCitydata is needed for City battles and
        /// defendTravel otherwise. defendTravel is also needed to build the name when there is no
        /// battleName and no current city line.
        /// </summary>
        public BattleField(Travel attachTravel, BattleFieldType battleFieldType, CityData defendCitydata, Travel defendTravel, BattleViewType battleViewType, string battleName = null)
        {
            if (!string.IsNullOrEmpty(battleName))
                BattleName = battleName;
            else if (attachTravel.CurrentCityLine != null)
            {
                // Names the battle after the two ends of the attacker's current city line.
                string atCity = attachTravel.CurrentCityLine.City1;
                string deCity = attachTravel.CurrentCityLine.City2;

                if (!Session.IsEnglish)
                {
                    atCity = CityDataManager.ConvertCityName(atCity);
                    // Outside English, each converted city name is cut to two characters. For
                    // example, "ABC" and "DE" give "AB-DE" plus the localized suffix.
                    atCity = atCity.Length > 2 ? atCity.Substring(0, 2) : atCity;
                    deCity = CityDataManager.ConvertCityName(deCity);
                    deCity = deCity.Length > 2 ? deCity.Substring(0, 2) : deCity;
                }

                BattleName = atCity + "-" + deCity + (Session.IsEnglish ? " Battle" : "之战");
            }
            else
            {
                // Without a city line, the battle is named after the first general of each travel.
                BattleName = GeneralManager.ConvertGeneralName(attachTravel.Generals[0])
                             + "-" + GeneralManager.ConvertGeneralName(defendTravel.Generals[0]) + (Session.IsEnglish ? " Battle" : "之战");
            }

            BattleFieldType = battleFieldType;
            AttachCaptain = attachTravel.Captain;
            // The setter caches the instance, so later getters return it without a list lookup.
            AttachTravel = attachTravel;
            
            if(defendCitydata!=null)
                DefendCity = defendCitydata.Name;
            if (defendTravel != null)
            {
                DefendCaptain = defendTravel.Captain;
                DefendTravel = defendTravel;
            }
           
            if (BattleFieldType == BattleFieldType.City)
            {
                // The attacker is checked first, so the hero counts as attacking whenever they own
                // the attacking travel.
                if (AttachTravel.Owner == GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
                    BattleHeroType = BattleHeroType.AttachCity;
                else if (DefendCityData != null && DefendCityData.Owner == GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
                    BattleHeroType = BattleHeroType.DefendCity;
                else BattleHeroType = BattleHeroType.None;
            }
            else
            {
                if (AttachTravel.Owner == GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
                    BattleHeroType = BattleHeroType.AttachTravel;
                else if (DefendTravel != null && DefendTravel.Owner == GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
                    BattleHeroType = BattleHeroType.DefendTravel;
                else BattleHeroType = BattleHeroType.None;
            }

            if (!string.IsNullOrEmpty(AttachTravel.OnBattleFinishedEventId))
                OnBattleFinishedEventId = AttachTravel.OnBattleFinishedEventId;
            // When both travels carry an event id, the defender's id overwrites the attacker's.
            if (DefendTravel != null && !string.IsNullOrEmpty(DefendTravel.OnBattleFinishedEventId))
                OnBattleFinishedEventId = DefendTravel.OnBattleFinishedEventId;

            if (BattleFieldType == BattleFieldType.City)
            {
                var generals = defendCitydata.OwnGeneralDataList;
                // An undefended city is won by the attacker at once, and no defending officers are
                // chosen.
                if (generals == null || generals.Count == 0)
                {
                    Winner = attachTravel.Owner;
                }
                else
                {
                    // Cities the hero does not own get automatic soldiers and budget; the hero's
                    // own city keeps its settings.
                    if (defendCitydata.Owner != GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
                    {
                        defendCitydata.AutoSetGeneralSoldiers();
                        defendCitydata.AutoSetConsumeBudget();
                    }

                    // The owner leads if stationed in the city. Otherwise the satrap leads, and it
                    // is first replaced by the general with the highest Politics if it is empty or
                    // absent from the city.
                    if (generals.FirstOrDefault(gen => gen.Name == defendCitydata.Owner) != null)
                    {
                        DefendCaptain = defendCitydata.Owner;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(defendCitydata.Satrap) || generals.FirstOrDefault(gen => gen.Name == defendCitydata.Satrap) == null)
                            defendCitydata.Satrap = generals.OrderByDescending(ge => ge.Politics).ToArray()[0].Name;
                        DefendCaptain = defendCitydata.Satrap;
                    }

                    // With the captain removed, the strongest Force becomes sub-captain and the
                    // best Intellect among the rest becomes brain man. If only one general
                    // remains, DefendBrainMan stays null.
                    generals = generals.Where(ge => ge.Name != DefendCaptain).ToList();

                    if (generals != null && generals.Count > 0)
                        DefendSubCaptain = generals.OrderByDescending(ge => ge.Force).First().Name;

                    generals = generals.Where(ge => ge.Name != DefendCaptain && ge.Name != DefendSubCaptain).ToList();
                    if (generals != null && generals.Count > 0)
                        DefendBrainMan = generals.OrderByDescending(ge => ge.Intellect).First().Name;
                }

                // The midpoint of the two positions; for example, (100,200) and (300,400) give
                // (200,300).
                BattlePosition = (attachTravel.GetPosition() + defendCitydata.City.Position) / 2f;
                DefendCity = defendCitydata.Name;
                // Stores the city's DisplayOwner, and DefendDisplayOwner later converts this value
                // again.
                DefendOwner = defendCitydata.DisplayOwner;
                DefendFrom = defendCitydata.Name;
            }
            else
            {
                BattlePosition = (attachTravel.GetPosition() + defendTravel.GetPosition()) / 2f;
                DefendOwner = defendTravel.DisplayOwner;
                // Travel battles copy the defending travel's own officer assignments instead of
                // choosing them.
                DefendCaptain = defendTravel.Captain;
                DefendSubCaptain = defendTravel.SubCaptain;
                DefendBrainMan = defendTravel.BrainMan;
            }

            // This runs after DefendCity and DefendTravel are set, so the property lookup resolves
            // to the right side.
            if (DefendGeneralDataList != null && DefendGeneralDataList.Count > 0)
                DefendMorale = DefendGeneralDataList.Sum(ge => ge.SoldierMorale) / DefendGeneralDataList.Count;

            BeginTime = Session.Singleton.GameDataExpand.SeasonDate;
            // A Default view becomes Detail when the hero owns any participant; otherwise it
            // becomes Simple and the battle is computed at once. View types passed in explicitly
            // are kept, and no simple computation is run for them.
            if (battleViewType == BattleViewType.Default)
            {
                if (attachTravel.Owner == GameManager.Session.Singleton.GameDataExpand.BattleHeroName
                    || (defendCitydata != null && defendCitydata.Owner == GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
                    || (defendTravel != null && defendTravel.Owner == GameManager.Session.Singleton.GameDataExpand.BattleHeroName))
                    battleViewType = BattleViewType.Detail;
                else
                {
                    battleViewType = BattleViewType.Simple;
                    // This call happens before the field below is assigned, so during it
                    // BattleViewType still holds its previous value.
                    BattleFieldManager.ComputeSimpleBattle(this);
                }
            }
            BattleViewType = battleViewType;
        }
    }
}
