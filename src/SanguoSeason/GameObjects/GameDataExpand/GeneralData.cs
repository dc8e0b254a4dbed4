/*
 * Serializable per-general game state that mixes saved fields with values looked up in the active
 * session. The Name string is the key: it links the general to its base General record (matched on
 * the English field), to the city whose general list holds it, to any travel group, and to its
 * skills and treasures. Force, Defence, Intellect and Politics are cached in private fields and
 * rebuilt by ComputeTreasureRelated from the base record plus the best treasure in each slot.
 * ComputeAttach then turns the soldier count and those stats into Attach and Defend. Most session
 * lookups return null or a default when no session is active.
 */
using SeasonContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataManager;

namespace SanguoSeason.GameObjects.GameDataExpand
{
    [DataContract]
    public class GeneralData
    {
        /// <summary>
        /// Cached city, filled by the AtCityData search or set directly through SetCityData.
        /// </summary>
        private CityData atCityData;

        /// <summary>
        /// Base record cache, filled lazily by the General getter.
        /// </summary>
        private SanguoSeason.GameObjects.GameData.General general;

        /// <summary>
        /// Derived stat caches. A value of zero means not yet computed, so the getters call
        /// ComputeTreasureRelated whenever they read zero.
        /// </summary>
        private int force;
        private int defence;
        private int intellect;
        private int politics;
        private int lead;
        private int charm;

        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public string Name { get; set; }

        public string ViewName
        {
            get
            {
                // Outside English mode this shows the base record's name when one is found;
                // otherwise it shows the saved Name, which is also the key matched against
                // General.English.
                if (!Session.IsEnglish && General != null)
                    return General.Name;
                else
                    return Name;
            }
        }

        [DataMember]
        public int SoldierNumber { get; set; }

        [DataMember]
        public int SoldierMorale { get; set; }

        public string AtCity
        {
            get
            {
                if (AtCityData != null)
                    return AtCityData.Name;
                return "";
            }
        }

        public CityData AtCityData
        {
            get
            {
                // Searches only while the cache is empty, so a general with no city is searched
                // again on every read. Each city's Generals value is split on commas, and the name
                // must match one of the pieces.
                if (SeasonBase.SessionActive && atCityData == null)
                    atCityData = (from cd in Session.Singleton.GameDataExpand.CityDataList where cd.Generals.NullToString().Split(',').NullToEmptyArray().Contains(Name) select cd).FirstOrDefault();
                return atCityData;
            }
        }

        public Travel AtTravel
        {
            get
            {
                // Not cached: on each read the travel list is scanned under a lock on that list,
                // and the first travel group whose Generals contains this Name is returned.
                if (SeasonBase.SessionActive)
                    lock (Session.Singleton.GameDataExpand.TravelList)
                        return (from ta in Session.Singleton.GameDataExpand.TravelList where ta.Generals.Contains(Name) select ta).FirstOrDefault();
                else
                    return null;
            }
        }

        [DataMember]
        public string Emperor { get; set; }

        public string DisplayOwner
        {
            get
            {
                if (SeasonBase.SessionActive)
                    return CountryManager.GetDisplayOwner(Emperor, Session.Singleton != null ? Session.Singleton.GameDataExpand : null, null);

                return null;
            }
        }

        public string OwnerFlag
        {
            get
            {
                if (SeasonBase.SessionActive)
                    return CountryManager.GetOwnerFlag(Emperor);
                else
                    return null;
            }
        }

        [DataMember]
        public string Degree { get; set; }

        [DataMember]
        public List<GeneralRelation> GeneralRelationList { get; set; }

        public SanguoSeason.GameObjects.GameData.DegreeType DegreeType
        {
            get
            {
                // Parses Degree case-sensitively as a DegreeType member name, so a non-empty value
                // that names no member makes Enum.Parse throw. A null or empty Degree gives
                // DegreeType.General.
                if (!string.IsNullOrEmpty(Degree))
                    return (SanguoSeason.GameObjects.GameData.DegreeType)System.Enum.Parse(typeof(SanguoSeason.GameObjects.GameData.DegreeType), Degree, false);
                else
                    return SanguoSeason.GameObjects.GameData.DegreeType.General;
            }
        }

        public int MaxSoldier
        {
            get
            {
                // Both tests run only with an active session. Battle games, and hero status 3 or
                // above, take the cap from the degree table, falling back to 500. Every other case
                // caps at 1000.
                if (SeasonBase.SessionActive && (Session.Singleton.GameDataExpand.GameType == GameType.Battle || 
                    (int)Session.Singleton.GameDataExpand.HeroTypeStatus >= 3))
                {
                    // Degree table entries are matched on a Name equal to this Degree.
                    var degree = Session.GameData.DegreeList.
                    FirstOrDefault(de => de.Name == Degree);
                    if (degree != null)
                        return degree.SoldierNumber;
                    else
                        return 500;
                }
                else
                    return 1000;
            }
        }

        [DataMember]
        public SanguoSeason.GameObjects.GameData.SoldierType SoldierType { get; set; }

        [DataMember]
        public int Health { get; set; }

        [DataMember]
        public int Fealty { get; set; }

        [DataMember]
        public int Credit { get; set; }

        [DataMember]
        public int Attach { get; set; }

        [DataMember]
        public int Defend { get; set; }

        [DataMember]
        public int Skill { get; set; }

        [DataMember]
        public List<TreasureOwner> TreasureOwnerList { get; set; }

        [DataMember]
        public List<SkillOwner> SkillOwnerList { get; set; }

        public bool? IsOwn
        {
            get
            {
                // When a session is active, this is true if Emperor equals the session's
                // BattleHeroName, or, in Fate games, if this is the one general whose name is
                // fixed in the code.
                if (SeasonBase.SessionActive)
                    return Emperor == Session.Singleton.GameDataExpand.BattleHeroName ||
                        Session.Singleton.GameDataExpand.GameType == GameType.Fate && Name == "劉備";
                return null;
            }
        }

        public int Grade
        {
            get
            {
                // Credit below 5000 gives grade 1. From 5000 up, each 1000 of credit adds one
                // grade, capped at 6. For example, 5000 gives 2, 7500 gives (7500-3000)/1000 = 4,
                // and 10000 gives 7, which is capped to 6.
                int grade = Credit >= 5000 ? (this.Credit - 3000) / 1000 : 1;
                return grade <= 6 ? grade : 6;
            }
        }

        public StatusType SoldierStatus
        {
            get
            {
                // Averages health and morale with integer division. Health 80 and morale 60 give
                // 70, which is Common; an average below 55 is Bad, and 75 or more is Good.
                var sum = (Health + SoldierMorale) / 2;
                if (sum < 75)
                {
                    if (sum < 55)
                        return StatusType.Bad;
                    else
                        return StatusType.Common;
                }
                else
                    return StatusType.Good;
            }
        }

        public int Score
        {
            get
            {
                // Reading these stats can trigger the lazy recomputation of all four.
                return (Force + Intellect + Politics) / 3;
            }
        }

        public SanguoSeason.GameObjects.GameData.General General
        {
            get
            {
                // Looks up the base record by matching Name to the English field, first in the
                // session's general list and then in the full list. A failed lookup is retried on
                // the next read.
                if (SeasonBase.SessionActive && general == null)
                {
                    if (Session.Singleton != null && Session.Singleton.GameDataExpand != null &&
                        Session.Singleton.GameDataExpand.GeneralList != null)
                        general = Session.Singleton.GameDataExpand.GeneralList.FirstOrDefault(ge => ge.English == Name);

                    if (general == null)
                        general = Session.AllGeneralList.FirstOrDefault(ge => ge.English == Name);
                }

                return general;
            }
            set
            {
                // Without an active session the assignment is ignored.
                if (SeasonBase.SessionActive)
                    general = value;
            }
        }

        public string Treasure
        {
            get
            {
                // TreasureOwnerList must be non-null here while a session is active.
                if (SeasonBase.SessionActive)
                    return string.Join(", ", (from tr in TreasureOwnerList select tr.Name).ToArray());
                return null;
            }
        }

        public int Force
        {
            get
            {
                // A computed value of zero is not cached, so a stat that really totals zero makes
                // every read recompute all four stats.
                if (force == 0 && SeasonBase.SessionActive)
                    ComputeTreasureRelated();
                return force;
            }
        }

        public int Defence
        {
            get
            {
                if (defence == 0 && SeasonBase.SessionActive)
                    ComputeTreasureRelated();
                return defence;
            }
        }

        public int Intellect
        {
            get
            {
                if (intellect == 0 && SeasonBase.SessionActive)
                    ComputeTreasureRelated();
                return intellect;
            }
        }

        public int Politics
        {
            get
            {
                if (politics == 0 && SeasonBase.SessionActive)
                    ComputeTreasureRelated();
                return politics;
            }
        }

        public GeneralData Clone()
        {
            // MemberwiseClone copies the cached stats, the base record, the city and the relation
            // list reference. Only the treasure and skill lists are rebuilt, and they still hold
            // the same owner objects, so changing one owner's Level shows in both copies. Both
            // lists must be non-null.
            var generalData = this.MemberwiseClone() as GeneralData;
            generalData.TreasureOwnerList = new List<TreasureOwner>();
            foreach (var treasureOwner in this.TreasureOwnerList)
            {
                generalData.TreasureOwnerList.Add(treasureOwner);
            }
            generalData.SkillOwnerList = new List<SkillOwner>();
            foreach (var skillOwner in this.SkillOwnerList)
            {
                generalData.SkillOwnerList.Add(skillOwner);
            }
            return generalData;
        }

        public bool CheckSame(GeneralData other)
        {
            // Compares the saved fields plus Defence; reading Defence may trigger stat
            // computation.
            var same = other.Attach == this.Attach && other.Credit == this.Credit && other.Defence == this.Defence &&
                other.Defend == this.Defend && other.Degree == this.Degree && other.Emperor == this.Emperor &&
                other.Fealty == this.Fealty && other.Health == this.Health && other.Skill == this.Skill &&
                other.SoldierMorale == this.SoldierMorale && other.SoldierNumber == this.SoldierNumber && other.SoldierType == this.SoldierType;
            if (same)
            {
                // The lists must have equal counts, and every name in other's list must appear in
                // this one. Names are matched by presence only, so this [A,B] and other [A,A]
                // count as the same.
                if (other.TreasureOwnerList.Count != this.TreasureOwnerList.Count)
                    same = false;
                else
                {
                    foreach (var trea in other.TreasureOwnerList)
                    {
                        if (this.TreasureOwnerList.FirstOrDefault(tr => tr.Name == trea.Name) == null)
                            return false;
                    }
                }
                if (other.SkillOwnerList.Count != this.SkillOwnerList.Count)
                    same = false;
                else
                {
                    foreach (var skil in other.SkillOwnerList)
                    {
                        if (this.SkillOwnerList.FirstOrDefault(sk => sk.Name == skil.Name) == null)
                            return false;
                    }
                }
            }
            return same;
        }

        public void AddSkillOwner(SkillOwner skillOwner, ref int level)
        {
            // If a skill with the same name is already held, its level rises by one and the passed
            // object is dropped. Otherwise the passed object is added, and level reports 1
            // whatever its own Level holds.
            var getSkill = SkillOwnerList.FirstOrDefault(sk => sk.Name == skillOwner.Name);
            if (getSkill != null)
            {
                getSkill.Level++;
                level = getSkill.Level;
            }
            else
            {
                SkillOwnerList.Add(skillOwner);
                level = 1;
            }
        }

        public void ComputeAttach()
        {
            // The soldier count is clamped into 10..3000, with non-positive values becoming 10,
            // and written back.
            if (this.SoldierNumber <= 0)
                this.SoldierNumber = 10;
            else if (this.SoldierNumber > 3000)
                this.SoldierNumber = 3000;

            // Worked example: 1700 soldiers give sqrt((1700+1500)*100/320) = sqrt(1000) ≈ 31.6.
            // With Force 80, attack is 1700/31.6*0.8 ≈ 43.
            var baseNumberRoot = Math.Sqrt(((double)this.SoldierNumber + 1500) * 100 / 320);
            if (baseNumberRoot > 100)
                baseNumberRoot = 100;

            // Force is clamped to 0..500 before use.
            var fixForce = this.Force;
            if (fixForce <= 0)
                fixForce = 0;
            else if (fixForce >= 500)
                fixForce = 500;

            var fixAttach = (double)this.SoldierNumber / baseNumberRoot * (fixForce / 100.0);
            // A result of zero, for example from Force 0, becomes 1; the cap is 10000.
            if (fixAttach <= 0)
                fixAttach = 1;
            else if (fixAttach > 10000)
                fixAttach = 10000;
            this.Attach = Convert.ToInt32(fixAttach);
            var fixDefence = this.Defence;
            if (fixDefence <= 0)
                fixDefence = 1;
            else if (fixDefence > 100)
                fixDefence = 100;
            // Defend is a fifth of Attach, by integer division, plus the defence stat clamped to
            // 1..100. With Attach 43 and Defence 30 this gives 8 + 30 = 38.
            this.Defend = this.Attach / 5 + fixDefence;
        }

        public void EffectAttach(float effect)
        {
            // Scales by 1 + effect, so 0.2 turns 100 into 120 and -0.5 halves it. Repeated calls
            // compound.
            Attach = Convert.ToInt32(Attach * (1 + effect));
        }

        public void EffectDefend(float effect)
        {
            Defend = Convert.ToInt32(Defend * (1 + effect));
        }

        public void ComputeTreasureRelated()
        {
            // Rebuilds the cached stats from zero. Four groups count: the Weapon, Armor and Situp
            // categories, and the Treasure or Book types. In each group only the entry with the
            // highest TreasureDegree counts, and on ties the earliest in list order wins. Its
            // bonuses are added.
            force = defence = intellect = politics = lead = charm = 0;

            if (TreasureOwnerList != null && TreasureOwnerList.Count > 0)
            {
                if (TreasureOwnerList.Any(to => to.Treasure.TreasureCategory == TreasureCategory.Weapon))
                {
                    var best = TreasureOwnerList.Where(to => to.Treasure.TreasureCategory == TreasureCategory.Weapon)
                        .OrderByDescending(to => to.Treasure.TreasureDegree).ToList()[0];
                    force += best.Treasure.ForcePlus;
                    defence += best.Treasure.DefencePlus;
                    intellect += best.Treasure.IntellectPlus;
                    politics += best.Treasure.PoliticsPlus;
                }
                if (TreasureOwnerList.Any(to => to.Treasure.TreasureCategory == TreasureCategory.Armor))
                {
                    var best = TreasureOwnerList.Where(to => to.Treasure.TreasureCategory == TreasureCategory.Armor)
                        .OrderByDescending(to => to.Treasure.TreasureDegree).ToList()[0];
                    force += best.Treasure.ForcePlus;
                    defence += best.Treasure.DefencePlus;
                    intellect += best.Treasure.IntellectPlus;
                    politics += best.Treasure.PoliticsPlus;
                }
                if (TreasureOwnerList.Any(to => to.Treasure.TreasureCategory == TreasureCategory.Situp))
                {
                    var best = TreasureOwnerList.Where(to => to.Treasure.TreasureCategory == TreasureCategory.Situp)
                        .OrderByDescending(to => to.Treasure.TreasureDegree).ToList()[0];
                    force += best.Treasure.ForcePlus;
                    defence += best.Treasure.DefencePlus;
                    intellect += best.Treasure.IntellectPlus;
                    politics += best.Treasure.PoliticsPlus;
                }
                if (TreasureOwnerList.Any(to => to.Treasure.TreasureType == TreasureType.Treasure || to.Treasure.TreasureType == TreasureType.Book))
                {
                    var best = TreasureOwnerList.Where(to => to.Treasure.TreasureType == TreasureType.Treasure || to.Treasure.TreasureType == TreasureType.Book)
                        .OrderByDescending(to => to.Treasure.TreasureDegree).ToList()[0];
                    force += best.Treasure.ForcePlus;
                    defence += best.Treasure.DefencePlus;
                    intellect += best.Treasure.IntellectPlus;
                    politics += best.Treasure.PoliticsPlus;
                }
            }
            // The base general then adds force, intellect and politics, while defence comes from
            // treasures alone. General must resolve here.
            force += General.Force;
            intellect += General.Intellect;
            politics += General.Politics;
        }

        public void SetCityData(CityData cd)
        {
            // Replaces the cached city that AtCityData would otherwise search for.
            atCityData = cd;
        }

        public void AddTreasureOwner(TreasureOwner treasureOwner)
        {
            if (TreasureOwnerList == null)
                TreasureOwnerList = new List<TreasureOwner>();
            // Stamps the owner with the base record's English name, so General must resolve here.
            treasureOwner.Owner = this.General.English;
            this.TreasureOwnerList.Add(treasureOwner);
        }

        public void RemoveTreasureOwner(TreasureOwner treasureOwner)
        {
            // Removal matches the given object by the list's equality; an item that is not in the
            // list is ignored.
            this.TreasureOwnerList.Remove(treasureOwner);
        }
    }
}
