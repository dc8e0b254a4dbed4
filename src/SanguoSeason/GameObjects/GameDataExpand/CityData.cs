/*
 * Keeps the saved state of one city: its owner, officials, troop and resource counts, and
 * comma-joined name lists of the generals inside it, in its own forces and away from it. Most
 * computed members read the live session through Session.Singleton.GameDataExpand and
 * Session.GameData, and return an empty, null, false or zero value when SeasonBase.SessionActive
 * is false. Methods that take GeneralData lists rewrite Generals and call SetCityData on each
 * general, while the methods that take names edit only the name strings. The Auto methods pool and
 * share out soldiers, spend country budget on generals, and appoint the satrap and officials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.Tools;
using SanguoSeason.GamePanels;
using SeasonContracts;

namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// Only members marked DataMember are serialized; computed properties and the cached city field
    /// are rebuilt from the session after loading.
    /// </summary>
    [DataContract]
    public class CityData : ICharacterEffect
    {
        /// <summary>
        /// A public serialized field rather than a property, set to 100 for each new instance.
        /// </summary>
        [DataMember]
        public int SkillFull = 100;

        /// <summary>
        /// 城池名字。
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// 城池称号。
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// 显示名字。
        /// </summary>
        public string ViewName
        {
            get
            {
                // In a non-English session with base city data, Title wins when set, then the base
                // City.Name. Otherwise Name, the key matched against City.English, is shown.
                // Example: English session with Name "Luoyang" returns "Luoyang" even if Title is
                // set.
                if (!Session.IsEnglish && this.City != null)
                {
                    if (!string.IsNullOrEmpty(this.Title))
                    {
                        return this.Title;
                    }
                    return this.City.Name;
                }

                return Name;
            }
        }

        /// <summary>
        /// 城的归属。归属官方名字，不归属为空。
        /// </summary>
        [DataMember]
        public string Owner { get; set; }

        /// <summary>
        /// 皇帝。
        /// </summary>
        public string Emperor
        {
            get
            {
                // Only the exact owner string "Han Dynasty" is mapped to "King"; any other owner,
                // including null or empty, is returned as it is.
                if (this.Owner == "Han Dynasty")
                {
                    return "King";
                }
                else
                {
                    return this.Owner;
                }
            }
        }

        /// <summary>
        /// 显示归属。
        /// </summary>
        public string DisplayOwner
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    // Passes the session's GameDataExpand, or null when there is no Singleton, to
                    // the lookup in CountryManager.
                    return CountryManager.GetDisplayOwner(this.Owner, Session.Singleton == null ? null : Session.Singleton.GameDataExpand, null);
                }

                return "";
            }
        }

        /// <summary>
        /// 归属国旗。
        /// </summary>
        public string FlagOwner
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    return CountryManager.GetOwnerFlag(this.Owner);
                }

                return "";
            }
        }

        /// <summary>
        /// 归属说明。
        /// </summary>
        [DataMember]
        public string OwnerText { get; set; }

        /// <summary>
        /// 太守。
        /// </summary>
        [DataMember]
        public string Satrap { get; set; }

        /// <summary>
        /// 城人口数量。
        /// </summary>
        [DataMember]
        public int Population { get; set; }

        /// <summary>
        /// 骑兵士数量。
        /// </summary>
        [DataMember]
        public int CavalryMan { get; set; }

        /// <summary>
        /// 步兵士数量。
        /// </summary>
        [DataMember]
        public int FootMan { get; set; }

        /// <summary>
        /// 弓兵士数量。
        /// </summary>
        [DataMember]
        public int BowMan { get; set; }

        /// <summary>
        /// 民兵数量。
        /// </summary>
        [DataMember]
        public int Soldier { get; set; }

        /// <summary>
        /// 士兵状态。
        /// </summary>
        public StatusType SoldierStatus
        {
            get
            {
                // Credit 75 or more is Good, 55 to 74 is Common, below 55 is Bad. Example: Credit
                // 60 fails the first test and passes the second, so Common.
                if (this.Credit < 75)
                {
                    if (Credit < 55)
                    {
                        return StatusType.Bad;
                    }
                    else
                    {
                        return StatusType.Common;
                    }
                }
                else
                {
                    return StatusType.Good;
                }
            }
        }

        /// <summary>
        /// 是否归属玩家。
        /// </summary>
        public bool IsOwn
        {
            get
            {
                // Compares the stored owner with the player's hero name; the && keeps
                // Session.Singleton from being read outside a session.
                return SeasonBase.SessionActive && Owner == Session.Singleton.GameDataExpand.BattleHeroName;
            }
        }

        /// <summary>
        /// 玩家是否在城内。
        /// </summary>
        public bool IsNowLive
        {
            get
            {
                // Tests the raw comma-joined Generals string with string.Contains instead of
                // splitting it as ContainOneGen does, and requires a non-empty hero name first.
                return (SeasonBase.SessionActive && !string.IsNullOrEmpty(Session.Singleton.GameDataExpand.BattleHeroName) && Generals.Contains(Session.Singleton.GameDataExpand.BattleHeroName));
            }
        }

        /// <summary>
        /// 是否是其中势力的首都。
        /// </summary>
        public bool IsCapital
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    // Locks the country list while searching it. The country whose Emperor equals
                    // Owner is found, and the result is true only when that country's Capital
                    // equals this city's Name. An empty list gives false.
                    lock (Session.Singleton.GameDataExpand.CountryList)
                    {
                        if (Session.Singleton.GameDataExpand != null && Session.Singleton.GameDataExpand.CountryList != null && Session.Singleton.GameDataExpand.CountryList.Count > 0)
                        {
                            var c = Session.Singleton.GameDataExpand.CountryList.FirstOrDefault(co => co.Emperor == this.Owner);
                            if (c != null && c.Capital == this.Name)
                            {
                                return true;
                            }
                            return false;
                        }
                    }
                }

                return false;
            }

        }

        /// <summary>
        /// 玩家势力周边。
        /// </summary>
        public bool IsCountrySide
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    var player = Session.Singleton.GameDataExpand.BattleHeroName;
                    // True when any city line of travel mode BoatRiver or FullMove joins this
                    // city, from either end, to a city the player owns. Lines of other modes are
                    // ignored, and this city's own owner is not checked, so a player city next to
                    // another player city also counts.
                    return Session.GameData.CityLineList.Any(cl => (cl.TravelMode == TravelMode.BoatRiver || cl.TravelMode == TravelMode.FullMove) && ((cl.City1 == Name && CityDataManager.GetCityData(cl.City2) != null && CityDataManager.GetCityData(cl.City2).Owner == player) || (cl.City2 == Name && CityDataManager.GetCityData(cl.City1) != null && CityDataManager.GetCityData(cl.City1).Owner == player)));

                }

                return false;

            }
        }

        /// <summary>
        /// 太守的武将数据。
        /// </summary>
        public GeneralData SatrapGeneralData
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    // First general in the session list whose Name equals Satrap, or null when
                    // Satrap names nobody there.
                    return Session.Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(ge => ge.Name == this.Satrap);
                }

                return null;
            }
        }

        /// <summary>
        /// 本国武将所带士兵总数。
        /// </summary>
        public int AllBattleSoldier
        {
            get
            {

                if (!SeasonBase.SessionActive)
                {
                    return 0;
                }

                // Only generals whose Emperor matches this city's Owner are summed. Unaligned
                // generals staying in the city add nothing.
                return OwnGeneralDataList.Sum(ge => ge.SoldierNumber);
            }
        }

        /// <summary>
        /// 城池内所有士兵。
        /// </summary>
        public int AllSoldier
        {
            get
            {
                if (!SeasonBase.SessionActive)
                {
                    return 0;
                }

                // Example: own generals leading 1000 and 500 plus a garrison Soldier of 2000 gives
                // 3500.
                return AllBattleSoldier + Soldier;
            }
        }

        /// <summary>
        /// 增加士兵数量。兵籍数量增加或者减少。
        /// </summary>
        /// <param name="type">兵种。</param>
        /// <param name="number">士兵数量。</param>
        public void AddSoldier(SoldierType type, int number)
        {
            // Every branch adds to the single Soldier count, so the soldier type does not change
            // the result. FootMan, CavalryMan and BowMan are never changed here. A negative number
            // lowers Soldier.
            switch (type)
            {
                case SoldierType.FootMan:
                    this.Soldier += number;
                    break;
                case SoldierType.CavalryMan:
                    this.Soldier += number;
                    break;
                default:
                    this.Soldier += number;
                    break;
            }
        }


        /// <summary>
        /// 官方所在的势力。其中势力归属必然属于一个官方。
        /// </summary>
        public Country Country
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    lock (Session.Singleton.GameDataExpand.CountryList)
                    {
                        // Owner may hold either an emperor's name or a country's name, so both are
                        // tried under the list lock. The first match wins.
                        return Session.Singleton.GameDataExpand.CountryList.FirstOrDefault(co => co.Emperor == this.Owner || co.CountryName == this.Owner);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 军粮。
        /// </summary>
        [DataMember]
        public int Provender { get; set; }

        /// <summary>
        /// 金钱数。
        /// </summary>
        [DataMember]
        public int Money { get; set; }

        /// <summary>
        /// 军队士气。
        /// </summary>
        [DataMember]
        public int Morale { get; set; }

        /// <summary>
        /// 城墙防御。
        /// </summary>
        [DataMember]
        public int CityDefence { get; set; }

        /// <summary>
        /// 水力控制。
        /// </summary>
        [DataMember]
        public int WaterControl { get; set; }

        /// <summary>
        /// 治安。
        /// </summary>
        [DataMember]
        public int PublicSecurity { get; set; }

        /// <summary>
        /// 农业。
        /// </summary>
        [DataMember]
        public int Agriculture { get; set; }

        /// <summary>
        /// 商业。
        /// </summary>
        [DataMember]
        public int Commerce { get; set; }

        /// <summary>
        /// 技术。
        /// </summary>
        [DataMember]
        public int Technology { get; set; }

        /// <summary>
        /// 信任度。
        /// </summary>
        [DataMember]
        public int Credit { get; set; }

        /// <summary>
        /// 技能值。
        /// </summary>
        [DataMember]
        public int SkillCurrent { get; set; }

        /// <summary>
        /// 城池基础数据。
        /// </summary>
        public City City
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    // The first successful lookup by English name is cached in the city field. A
                    // null result is not cached, so the lookup repeats. The cache is not cleared
                    // when Name changes.
                    if (city == null)
                    {
                        city = Session.GameData.CityList.FirstOrDefault(ci => ci.English == this.Name);
                    }

                    return city;

                }

                return null;
            }
        }

        /// <summary>
        /// Not a DataMember, so it is empty after loading, and Clone copies the same reference.
        /// </summary>
        private City city;

        /// <summary>
        /// 城内武将逗号字符串。
        /// </summary>
        [DataMember]
        public string Generals { get; set; }

        /// <summary>
        /// 本国武将（逗号分隔）。
        /// </summary>
        [DataMember]
        public string OwnGenerals { get; set; }

        /// <summary>
        /// 外出武将（逗号分隔）。
        /// </summary>
        [DataMember]
        public string OutGenerals { get; set; }

        /// <summary>
        /// 城内所有武将数据。
        /// </summary>
        public List<GeneralData> GeneralDataList
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    // An empty Generals string gives a fresh empty list, not null.
                    if (string.IsNullOrEmpty(this.Generals))
                    {
                        return new List<GeneralData>();
                    }

                    var gens = this.Generals.Split(',').RemoveEmptyEntry();
                    if (gens != null && gens.Length > 0)
                    {
                        // Names are resolved against the session's general list, so the result
                        // follows that list's order, not the order in Generals. Names with no
                        // matching general are dropped.
                        return Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList();
                    }

                    // Reached when splitting leaves no names, for example a string of only commas.
                    // This getter then returns null, so callers must check for null.
                    return null;
                }

                return null;

            }
        }

        /// <summary>
        /// 城内本国武将数据。
        /// </summary>
        public List<GeneralData> OwnGeneralDataList
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    var gens = this.GeneralDataList;
                    if (gens != null && gens.Count > 0)
                    {
                        // Generals with no Emperor, or serving another ruler, are left out. An
                        // empty city gives an empty list inside a session, while outside one the
                        // result is null.
                        return gens.Where(ge => ge != null && !string.IsNullOrEmpty(ge.Emperor) && ge.Emperor == this.Owner).NullToEmptyList();


                    }
                    return new List<GeneralData>();
                }

                return null;
            }
        }

        /// <summary>
        /// 无归属的武将数据。
        /// </summary>
        public List<GeneralData> NoOwnGeneralDataList
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    var gens = this.GeneralDataList;
                    if (gens != null && gens.Count > 0)
                    {
                        // Keeps generals with no Emperor at all. It re-reads GeneralDataList
                        // instead of using gens, so the name lookup runs twice.
                        return GeneralDataList.Where(ge => string.IsNullOrEmpty(ge.Emperor)).ToList();


                    }
                    return new List<GeneralData>();
                }

                return null;
            }
        }

        /// <summary>
        /// 农业官吏。
        /// </summary>
        [DataMember]
        public string AgricultureMan { get; set; }

        /// <summary>
        /// 水利官吏。
        /// </summary>
        [DataMember]
        public string WaterControlMan { get; set; }

        /// <summary>
        /// 商业官吏。
        /// </summary>
        [DataMember]
        public string CommerceMan { get; set; }

        /// <summary>
        /// 技术官吏。
        /// </summary>
        [DataMember]
        public string TechnologyMan { get; set; }

        /// <summary>
        /// 城市战略。
        /// </summary>
        [DataMember]
        public CityStrategy CityStrategy { get; set; }

        /// <summary>
        /// 守城战略。
        /// </summary>
        [DataMember]
        public CityDefenceStrategy CityDefenceStrategy { get; set; }

        /// <summary>
        /// Serialized as is; this class never creates the list, so it may be null after loading.
        /// </summary>
        [DataMember]
        public List<Building> BuildingList { get; set; }



        public CityData Clone()
        {
            // Shallow copy: ints and strings are independent, but BuildingList, TreasureOwnerList,
            // CharacterEffect and the cached city are shared with the original.
            CityData cityData = this.MemberwiseClone() as CityData;
            return cityData;
        }

        /// <summary>
        /// 一个月经过的信用效果计算。
        /// </summary>
        public void EffectCredit()
        {
            // Delegates with a zero delta for each of the nine values.
            EffectCredit(0, 0, 0, 0, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// 信用效果计算。
        /// </summary>
        public void EffectCredit(int morale, int money, int provender, int cityDefence, int waterControl, int publicSecurity, int agriculture, int commerce, int technology)
        {
            // Each delta is applied only while the current value is not negative. A negative value
            // stays frozen, and nothing is clamped. Example: Morale 5 with morale -20 becomes -15,
            // and later calls leave Morale alone.
            if (this.Morale >= 0)
            {
                this.Morale = this.Morale + morale;
            }
            if (this.Money >= 0)
            {
                this.Money = this.Money + money;
            }
            if (this.Provender >= 0)
            {
                this.Provender = this.Provender + provender;
            }
            if (this.CityDefence >= 0)
            {
                this.CityDefence = this.CityDefence + cityDefence;
            }
            if (this.WaterControl >= 0)
            {
                this.WaterControl = this.WaterControl + waterControl;
            }
            if (this.PublicSecurity >= 0)
            {
                this.PublicSecurity = this.PublicSecurity + publicSecurity;
            }
            if (this.Agriculture >= 0)
            {
                this.Agriculture = this.Agriculture + agriculture;
            }
            if (this.Commerce >= 0)
            {
                this.Commerce = this.Commerce + commerce;
            }
            if (this.Technology >= 0)
            {
                this.Technology = this.Technology + technology;
            }
        }

        /// <summary>
        /// 移除武将数据。
        /// </summary>
        public void RemoveGeneralData(GeneralData ge)
        {
            List<GeneralData> gs = new List<GeneralData>();
            gs.Add(ge);
            // Wraps one general in a list so the single and bulk removals share the same steps.
            RemoveGeneralDataList(gs);

        }

        public void RemoveGeneralDataList(string[] generals)
        {

            // Names are matched exactly against the session's generals; unknown names are skipped,
            // and generals must not be null.
            List<GeneralData> ges = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => generals.Contains(ge.Name)).ToList();
            RemoveGeneralDataList(ges);
        }

        /// <summary>
        /// 移除城内武将数据。
        /// </summary>
        public void RemoveGeneralDataList(List<GeneralData> ges)
        {
            if (ges == null || ges.Count == 0)
            {
                return;
            }

            // Detaches each general from its city before this city's name lists are rewritten.
            ges.ForEach(ge => ge.SetCityData(null));

            var names = string.Join(",", ges.Select(ge2 => ge2.Name).NullToEmptyArray());
            if (!string.IsNullOrEmpty(names))
            {
                var list = GeneralDataList;
                // Filters by object reference, so only the same GeneralData instances are dropped.
                // The survivors become the new Generals string.
                list = list.Where(ge => !ges.Contains(ge)).NullToEmptyList();
                this.Generals = string.Join(",", list.Select(ge2 => ge2.Name).NullToEmptyArray());
                // names is one comma-joined string, so Contains is a substring test. An official
                // whose name appears inside a removed general's name is also cleared.
                if (!string.IsNullOrEmpty(this.Satrap) && names.Contains(this.Satrap))
                {
                    // A new satrap is chosen from the remaining own generals with the highest
                    // General.Politics. Generals was already rewritten, so removed generals cannot
                    // be picked. No own generals left gives an empty satrap.
                    this.Satrap = this.OwnGeneralDataList != null && this.OwnGeneralDataList.Count > 0 ? this.OwnGeneralDataList.OrderByDescending(ow => ow.General.Politics).First().Name : "";
                }
                if (!string.IsNullOrEmpty(this.AgricultureMan) && names.Contains(this.AgricultureMan))
                {
                    this.AgricultureMan = "";
                }

                if (!string.IsNullOrEmpty(this.CommerceMan) && names.Contains(this.CommerceMan))
                {
                    this.CommerceMan = "";
                }
                if (!string.IsNullOrEmpty(this.WaterControlMan) && names.Contains(this.WaterControlMan))
                {
                    this.WaterControlMan = "";
                }

                if (!string.IsNullOrEmpty(this.TechnologyMan) && names.Contains(this.TechnologyMan))
                {
                    this.TechnologyMan = "";
                }

            }
        }


        /// <summary>
        /// 获取城池武将的名字。
        /// </summary>
        /// <returns></returns>
        public string[] GetGenNames()
        {
            // Combines generals in the city and those away, removing duplicates. Entries are
            // trimmed and empty entries dropped first.
            var names1 = this.Generals.NullToString().Split(',').RemoveEmptyEntryAndTrim();
            var names2 = this.OutGenerals.NullToString().Split(',').RemoveEmptyEntryAndTrim();
            return names1.Union(names2).NullToEmptyArray();
        }

        /// <summary>
        /// 是否包含一名武将。
        /// </summary>
        /// <param name="one"></param>
        /// <returns></returns>
        public bool ContainOneGen(string one)
        {
            // Exact match on split entries without trimming, so an entry stored as " Name" does
            // not match "Name".
            return this.Generals.NullToString().Split(',').NullToEmptyList().Contains(one);
        }

        /// <summary>
        /// 是否包含一个本国武将。
        /// </summary>
        /// <param name="one"></param>
        /// <returns></returns>
        public bool ContainOneOwnGen(string one)
        {
            return this.OwnGenerals.NullToString().Split(',').NullToEmptyList().Contains(one);
        }

        /// <summary>
        /// 是否包含一个本势力的城外武将。
        /// </summary>
        /// <param name="one"></param>
        /// <returns></returns>
        public bool ContainOneOutGen(string one)
        {
            return this.OutGenerals.NullToString().Split(',').NullToEmptyList().Contains(one);
        }


        /// <summary>
        /// 移除一名武将。
        /// </summary>
        /// <param name="one"></param>
        public void RemoveOneGen(string one)
        {
            // Removes the name from the in-city and own lists, then from the away list, and clears
            // every office it holds. No GeneralData is detached here.
            var oneGens = this.Generals.NullToString().Split(',').NullToEmptyList();
            if (oneGens.Contains(one))
            {
                this.Generals = string.Join(",", oneGens.Where(ge => ge != one).NullToEmptyArray());
            }

            oneGens = this.OwnGenerals.NullToString().Split(',').NullToEmptyList();
            if (oneGens.Contains(one))
            {
                this.OwnGenerals = string.Join(",", oneGens.Where(ge => ge != one).NullToEmptyList());
            }

            this.RemoveOneOutGen(one);

            if (this.Satrap == one)
            {
                this.Satrap = "";
            }

            if (this.WaterControlMan == one)
            {
                this.WaterControlMan = "";
            }
            if (this.CommerceMan == one)
            {
                this.CommerceMan = "";
            }
            if (this.AgricultureMan == one)
            {
                this.AgricultureMan = "";
            }

            if (this.TechnologyMan == one)
            {
                this.TechnologyMan = "";
            }
        }

        /// <summary>
        /// 添加一名武将。
        /// </summary>
        /// <param name="one"></param>
        public void AddOneGen(string one, bool isOwn)
        {
            // Adds the name only when it is absent. Union also drops duplicates already in the
            // string.
            var oneGens = this.Generals.NullToString().Split(',').NullToEmptyList();
            if (!oneGens.Contains(one))
            {
                this.Generals = string.Join(",", oneGens.Union(new string[] { one }).ToList());
            }

            if (isOwn)
            {
                // OwnGenerals is trimmed and cleaned of empty entries before the check, unlike
                // Generals above.
                oneGens = this.OwnGenerals.NullToString().Split(',').RemoveEmptyEntryAndTrim().ToList();
                if (!oneGens.Contains(one))
                {
                    this.OwnGenerals = string.Join(",", oneGens.Union(new string[] { one }).ToList());
                }
            }

        }

        /// <summary>
        /// 添加一名外出武将。
        /// </summary>
        /// <param name="one"></param>
        public void AddOneOutGen(string one)
        {
            // RemoveOneGen runs first, so the general leaves the city lists and every office
            // before being listed as away.
            this.RemoveOneGen(one);
            var oneGens = this.OutGenerals.NullToString().Split(',').RemoveEmptyEntryAndTrim().ToList();
            if (!oneGens.Contains(one))
            {
                this.OutGenerals = string.Join(",", oneGens.Union(new string[] { one }).ToList());
            }

        }

        public void RemoveOneOutGen(string one)
        {
            // Only OutGenerals changes; the in-city and own lists are left as they are.
            var oneGens = this.OutGenerals.NullToString().Split(',').RemoveEmptyEntryAndTrim().ToList();
            if (oneGens.Contains(one))
            {
                this.OutGenerals = string.Join(",", oneGens.Where(ge => ge != one).NullToEmptyList());
            }
        }


        /// <summary>
        /// 增加一个武将数据。
        /// </summary>
        public void AddGeneralData(GeneralData ge)
        {
            List<GeneralData> gs = new List<GeneralData>();
            gs.Add(ge);
            // Single-general form of AddGeneralDataList.
            AddGeneralDataList(gs);
        }

        /// <summary>
        /// 增加城内武将数据。
        /// </summary>
        public void AddGeneralDataList(List<GeneralData> ges)
        {
            if (ges == null || ges.Count == 0)
            {
                return;
            }
            // ?? covers a null from GeneralDataList, both outside a session and for a list of only
            // commas. No duplicate check is made, so a general already present is written into
            // Generals again.
            List<GeneralData> gens = this.GeneralDataList ?? new List<GeneralData>();
            gens.AddRange(ges);
            this.Generals = string.Join(",", gens.Select(ge => ge.Name).ToArray());
            // Generals is written before each general is pointed at this city.
            ges.ForEach(ge => ge.SetCityData(this));
        }

        /// <summary>
        /// 智能分配士兵。
        /// </summary>
        public void AutoSetGeneralSoldiers()
        {
            //按照官阶排序。
            var genList = this.OwnGeneralDataList.OrderBy(ge => ge.DegreeType).ToList();

            // Every own general's soldiers are first pooled into Soldier. The pool is divided
            // evenly with integer division, each general takes the smaller of MaxSoldier and that
            // share, and the share is subtracted from the pool. Example: pool 2000 and two
            // generals give a share of 1000. MaxSoldier 800 takes 800, MaxSoldier 1500 takes 1000,
            // and the pool ends at 200.
            if (genList != null && genList.Count > 0)
            {
                genList.ForEach(ge =>
                {
                    this.Soldier = this.Soldier + ge.SoldierNumber;
                    ge.SoldierNumber = 0;
                });
                var perSoldier = this.Soldier / genList.Count;

                genList.ForEach(ge =>
                {
                    ge.SoldierNumber = ge.MaxSoldier <= perSoldier ? ge.MaxSoldier : perSoldier;
                    this.Soldier = this.Soldier - ge.SoldierNumber;
                    //每名武将至少300士兵。
                    if (ge.SoldierNumber < 300)
                    {
                        ge.SoldierNumber = 300;
                    }
                });
            }

        }

        /// <summary>
        /// 智能提交军费。
        /// </summary>
        public void AutoSetConsumeBudget()
        {
            // In the XiaoBa game type with one of these three scenarios, every own general is
            // restored to 90 at no cost and the method ends.
            if (Session.Singleton.GameDataExpand.GameType == GameType.XiaoBa)
            {
                if (Session.Singleton.GameDataExpand.HeroTypeStatus == HeroTypeStatus.YuanJunGuanDu
                    || Session.Singleton.GameDataExpand.HeroTypeStatus == HeroTypeStatus.GongFaDongZhuo
                    || Session.Singleton.GameDataExpand.HeroTypeStatus == HeroTypeStatus.ZhuLuZhongYuan)
                {
                    OwnGeneralDataList.ForEach(ge =>
                    {
                        ge.Health = 90;
                        ge.Fealty = 90;
                        ge.SoldierMorale = 90;

                    });
                    return;
                }
            }

            // Otherwise only generals below 80 in Health, Fealty or SoldierMorale qualify. Each
            // restoration costs 25 from the country budget.
            var genList = this.OwnGeneralDataList.Where(ge => ge.Health < 80 || ge.Fealty < 80 || ge.SoldierMorale < 80).ToList();
            if (genList != null && genList.Count > 0)
            {
                if (this.Country != null)
                {
                    var money = this.Country.Budget;
                    // The count is the smaller of the needy generals and budget divided by 25.
                    // Example: budget 110 and six needy generals gives 4, leaving the budget at
                    // 10.
                    var manNum = money / 25 >= genList.Count ? genList.Count : money / 25;
                    this.Country.Budget = this.Country.Budget - manNum * 25;

                    // The first manNum generals in list order are taken. Sorting by SoldierNumber
                    // comes after the range, so it does not change who is chosen.
                    var manList = genList.GetListRange(0, manNum).OrderByDescending(ge => ge.SoldierNumber).ToList();

                    manList.ForEach(ge =>
                    {
                        ge.Health = 90;
                        ge.Fealty = 90;
                        ge.SoldierMorale = 90;
                    });

                }

            }
            genList = this.OwnGeneralDataList;
            if (this.Country != null)
            {
                var budget = this.Country.Budget;
            }

        }

        public void AutoSetOfficers()
        {
            // Appoints the satrap and all four officials.
            AutoSetOfficers(false);
        }
        /// <summary>
        /// 设置太守等官吏。
        /// </summary>
        public void AutoSetOfficers(bool onlySatrap)
        {
            List<GeneralData> gens;
            // All four offices are cleared first, even when onlySatrap is true or there are no own
            // generals. In that case Satrap keeps its old value.
            WaterControlMan = CommerceMan = AgricultureMan = TechnologyMan = "";
            gens = OwnGeneralDataList;
            if (gens != null && gens.Count > 0)
            {
                // The lowest DegreeType becomes satrap. When that lowest rank is
                // DegreeType.General, all own generals are re-sorted by General.Ability, and the
                // ablest takes the post instead.
                gens = gens.OrderBy(ge => ge.DegreeType).NullToEmptyList();

                if (gens[0].DegreeType == DegreeType.General)
                {
                    gens = gens.OrderByDescending(ge => ge.General.Ability).NullToEmptyList();
                }
                this.Satrap = gens[0].Name;
                if (!onlySatrap)
                {
                    // The remaining generals, without the satrap, are ranked by Ability.
                    gens = gens.Where(ge => ge.Name != this.Satrap).NullToEmptyList();
                    gens = gens.OrderByDescending(ge => ge.General.Ability).NullToEmptyList();
                    var nums = new List<CityDataNumber>();
                    nums.Add(new CityDataNumber { Name = "Agriculture", Number = this.Agriculture });
                    nums.Add(new CityDataNumber { Name = "Commerce", Number = this.Commerce });
                    nums.Add(new CityDataNumber { Name = "WaterControl", Number = this.WaterControl });
                    nums.Add(new CityDataNumber { Name = "Technology", Number = this.Technology });

                    // The four city values are sorted from lowest to highest, so the weakest gets
                    // the ablest official. OrderBy keeps ties in listing order. Example:
                    // Agriculture 30, Commerce 80, WaterControl 50, Technology 10 with two
                    // generals of Ability 90 and 70: Technology gets the first, Agriculture the
                    // second, and the other two stay empty.
                    foreach (var num in nums.OrderBy(num => num.Number).ToList())
                    {
                        if (gens.Count == 0)
                        {
                            break;
                        }
                        // A null entry ends the method and leaves the rest of the offices empty.
                        if (gens[0] == null) return;
                        if (num.Name == "Agriculture")
                        {
                            this.AgricultureMan = gens[0].Name;
                        }
                        else if (num.Name == "Commerce")
                        {
                            this.CommerceMan = gens[0].Name;
                        }
                        else if (num.Name == "WaterControl")
                        {
                            this.WaterControlMan = gens[0].Name;
                        }
                        else
                        {
                            this.TechnologyMan = gens[0].Name;
                        }
                        // The appointed general is removed so each general fills at most one
                        // office.
                        gens.Remove(gens[0]);
                    }
                }

            }
        }

        #region ICharacterEffect 成员

        /// <summary>
        /// Serialized alongside the city data.
        /// </summary>
        [DataMember]
        public CharacterEffect CharacterEffect { get; set; }

        /// <summary>
        /// 增加城池宝物。
        /// </summary>
        /// <param name="treasureOwner"></param>
        public void AddTreasureOwner(TreasureOwner treasureOwner)
        {
            // The list is created on first use, since it may be null after loading or for a new
            // instance.
            if (this.TreasureOwnerList == null)
            {
                this.TreasureOwnerList = new List<TreasureOwner>();
            }

            var to = this.TreasureOwnerList.FirstOrDefault(to2 => to2.Name == treasureOwner.Name);

            // Treasures are merged by Name. An existing entry gains exactly 1 whatever the
            // incoming Amount, and a new name stores the passed object itself.
            if (to != null)
            {
                to.Amount++;
            }
            else
            {
                this.TreasureOwnerList.Add(treasureOwner);
            }
        }

        [DataMember]
        public List<TreasureOwner> TreasureOwnerList { get; set; }

        public void RemoveTreasureOwner(TreasureOwner treasureOwner)
        {
            // Looks up by Name. An entry with Amount 1 is removed, any other is lowered by one,
            // and an unknown name changes nothing.
            var to = this.TreasureOwnerList.FirstOrDefault(tr => tr.Name == treasureOwner.Name);

            if (to != null)
            {
                if (to.Amount == 1)
                {
                    this.TreasureOwnerList.Remove(to);
                }
                else
                {
                    to.Amount--;
                }
            }
        }

        #endregion
    }
}
