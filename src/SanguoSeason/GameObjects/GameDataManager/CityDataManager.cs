/*
 * Looks up and derives per-city game state for display and AI moves: names and command labels for
 * the current language, credit-band remarks, neighbouring cities reached through the shared
 * CityLineList, ownership tests and talk textures kept per city. Static map data
 * (Session.GameData, keyed by English) and live city state
 * (Session.Singleton.GameDataExpand.CityDataList, keyed by Name) are joined by matching
 * City.English to CityData.Name. Neighbour searches clone each line and reverse it when needed, so
 * City2 is always the far end and the shared lines keep their stored direction. The two
 * talk-texture methods lock the same list, so a lookup and a replacement on it do not interleave.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using Color = Microsoft.Xna.Framework.Color;
using SanguoSeason.Tools;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;

#endregion

namespace SanguoSeason.GameObjects.GameDataManager
{
    public static class CityDataManager
    {
        /// <summary>
        /// Twelve labels that CalculateRemarks reads in pairs: indices 0 to 9 are five credit bands
        /// from highest to lowest, and 10 and 11 are used when the city has no owner.
        /// </summary>
        public static string[] LifeRemarks = { "风调雨顺", "国泰民安", "政通人和", "欣欣向荣", "百业待兴",
            "民众观望", "治理不善", "民心思变", "灾祸不断", "民不聊生", "小国寡民", "自得其乐" };

        /// <summary>
        /// Army counterpart of LifeRemarks, indexed the same way by CalculateRemarks.
        /// </summary>
        public static string[] ArmyRemarks = { "兵精粮足", "士气高昂", "秩序井然", "训练有素", "用人之际", 
            "将士齐心", "缺钱少粮", "消极避战", "上下异心", "士不用命", "散兵游勇", "流落草寇" };

        /// <summary>
        /// English life remarks; every odd slot is empty, so the second remark of a pair shows as
        /// an empty string in English mode.
        /// </summary>
        public static string[] LifeRemarks2 = { "Peace and beautiful", "", "Everything is ok",
            "", "Business to be undertaken", "", "Poor governance", "", "Disaster constantly", "", "Small territory and population", "" };

        /// <summary>
        /// Holds twelve entries, so the no-owner lookup at indices 10 and 11 stays inside this table
        /// when English army remarks are chosen.
        /// </summary>
        public static string[] ArmyRemarks2 = { "Large veterans ample Supplies", "", "In good order", 
            "", "Is a good time", "", "Less money less grain", "", "Everybody is not loyal", "", "Scattered soldiers", "" };      

        /// <summary>
        /// Words of the command buttons in city buildings.
        /// </summary>
        private static readonly Dictionary<string, string> CityCommandWords = new Dictionary<string, string>
        {
            { "Chat", "交谈" },
            { "BuyWeapon", "购买兵器" },
            { "SoldWeapon", "出售兵器" },
            { "BuyTreasure", "购买宝物" },
            { "SoldTreasure", "出售宝物" },
            { "GoBoat", "出航" },
            { "Distribute", "分配兵马" },
            { "Appointment", "任命官员" },
            { "StoryCard", "典故" },
            { "BackToStreet", "返回街道" },
            { "ViewInfo", "查看信息" },
            { "Employee", "招揽人才" },
            { "GoBack", "离开" }
        };

        /// <summary>
        /// In English mode the key is returned unchanged; otherwise the sources below are tried in
        /// order.
        /// </summary>
        public static string ConvertCityName(this string english)
        {
            // Starts empty so that a missing or blank ViewName falls through to the static city
            // table.
            var ret = "";
            if (Session.IsEnglish)
                ret = english;
            else
            {

                // Live city data is tried first, and its ViewName wins whenever it is non-empty.
                if (Session.Singleton != null && Session.Singleton.GameDataExpand != null)
                {
                    var i = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci => ci.Name == english);
                    if (i != null)
                    {
                        ret = i.ViewName;
                    }
                }
                if (string.IsNullOrEmpty(ret))
                {
                    // Static cities are matched on their English key and give their Name; a name
                    // found in neither table goes through ConvertNPCName instead.
                    var i = Session.GameData.CityList.FirstOrDefault(ci => ci.English == english);
                    if (i != null)
                    {
                        ret = i.Name;
                    }
                    else
                    {
                        ret = english.ConvertNPCName();
                    }

                }
            }
            return ret;
        }
        



        /// <summary>
        /// The words of a command button in a city building; any other name is returned as it is.
        /// </summary>
        public static string ConvertCityCommand(this string command)
        {
            string words;
            // English mode returns the key even when the table has it, so the keys themselves
            // serve as the English labels.
            if (!Session.IsEnglish && CityCommandWords.TryGetValue(command, out words))
                return words;
            return command;
        }

        /// <summary>
        /// Splits total evenly, by integer division, among the generals who serve the city's owner
        /// and use the given soldier type, unless the city belongs to the battle hero. A general
        /// whose count would pass 2000 gets nothing, and the remainder is dropped: 1000 over three
        /// generals gives 333 each, while a general already at 1800 stays at 1800.
        /// </summary>
        private static void AddPerGeneral(CityData cd, int total, SoldierType type)
        {
            if (cd.Owner != Session.Singleton.GameDataExpand.BattleHeroName)
            {

                var gList = (from ge in cd.GeneralDataList where ge.Emperor == cd.Owner && ge.SoldierType == type select ge).ToList();
                if (gList != null && gList.Count > 0)
                {
                    var per = total / gList.Count;
                    gList.ForEach(ge =>
                    {
                        if (ge.SoldierNumber + per <= 2000)
                        {
                            ge.SoldierNumber += per;
                        }
                    });
                }
            }
        }


        /// <summary>
        /// Lists the cities joined to from0 by any line in either direction, matching line ends
        /// against City.English.
        /// </summary>
        public static List<City> GetNearCities(this City from0)
        {
            var cityLines = GameManager.Session.GameData.CityLineList.Where(cl => cl.City1 == from0.English || cl.City2 == from0.English).ToList();
            var ret = new List<City>();
            foreach (var cl in cityLines)
            {
                // Cloning before Reverse keeps the shared CityLineList in its stored direction;
                // after the swap City2 is always the neighbour.
                var clTemp = cl.Clone();
                if (clTemp.City2 == from0.English)
                {
                    clTemp.Reverse();
                }
                var city = GameManager.Session.GameData.CityList.First(ci => ci.English == clTemp.City2);
                if (city != null)
                {
                    ret.Add(city);
                }

            }

            return ret;
        }

        /// <summary>
        /// Returns the neighbour at the shortest line distance whose owner differs from from0's,
        /// ownerless cities included. It returns null when every neighbour shares from0's owner or
        /// none is in the city data.
        /// </summary>
        public static CityData GetNearNotOwnCityData(this CityData from0)
        {
            var cityLines = GameManager.Session.GameData.CityLineList.Where(cl => cl.City1 == from0.Name || cl.City2 == from0.Name).ToList();
            var distance = 0;
            CityLine line = null;
            foreach (var cl in cityLines)
            {
                var clTemp = cl.Clone();
                if (clTemp.City2 == from0.Name)
                {
                    clTemp.Reverse();
                }
                var city = GetCityData(clTemp.City2);
                if (city != null && city.Owner != from0.Owner)
                {
                    // A distance of 0 stands for nothing picked yet, and ties keep the earlier
                    // line; with neighbours at 30 and 20, the line of 20 wins.
                    if (distance == 0 || cl.Distance < distance)
                    {
                        distance = cl.Distance;
                        line = clTemp;
                    }
                }
            }
            if (line != null)
            {
              
                return GetCityData(line.City2);
            }
            return null;
        }
        
        /// <summary>
        /// Finds the closest neighbour held by from0's owner; only when there is none does a second
        /// pass also accept ownerless cities. Null means neither pass matched.
        /// </summary>
        public static CityData GetNearestOwnCityData(this CityData from0)
        {
            var cityLines = GameManager.Session.GameData.CityLineList.Where(cl => cl.City1 == from0.Name || cl.City2 == from0.Name).ToList();
            var distance = 0;
            CityLine line = null;
            foreach (var cl in cityLines)
            {
                var clTemp = cl.Clone();
                if (clTemp.City2 == from0.Name)
                {
                    clTemp.Reverse();
                }

                if (InOwnCountry(clTemp.City2, from0.Owner, false))
                {
                    if (distance == 0 || cl.Distance < distance)
                    {
                        distance = cl.Distance;
                        line = clTemp;
                    }
                }
            }

            // Reaching here with line null means the first pass matched nothing, so distance is
            // still 0 and the second pass starts fresh.
            if (line == null)
            {
                foreach (var cl in cityLines)
                {
                    var clTemp = cl.Clone();
                    if (clTemp.City2 == from0.Name)
                    {
                        clTemp.Reverse();
                    }
                    
                    if (InOwnCountry(clTemp.City2, from0.Owner, true))
                    {
                        if (distance == 0 || cl.Distance < distance)
                        {
                            distance = cl.Distance;
                            line = clTemp;
                        }
                    }
                }
            }
            if (line != null)
            {
                
                return GetCityData(line.City2);
            }
            return null;
        }

        /// <summary>
        /// Picks one of the country's countryside cities at random and looks for an enemy neighbour
        /// from it. Returns null if the country has no countryside city or that city has no such
        /// road.
        /// </summary>
        public static CityData GetRandomEnemyCityData(Country country,string enemy) {
            var citys = (from ci in country.OwnCityList where ci.IsCountrySide select ci).ToList();
            if(citys != null && citys.Count>0) {
                // A new Random is made on each call; the upper bound of Next is exclusive, so
                // indices run from 0 to Count-1.
                var city = citys[new Random().Next(0, citys.Count)];
                return GetRandomEnemyCityData (city,enemy);
            }
            return null;
        }

        public static CityData GetRandomEnemyCityData(this CityData from0, string enemy) {
            // Only land and river-boat lines count, and the far end must exist in the city data
            // and belong to enemy.
            var roads = (from cl in GameManager.Session.GameData.CityLineList
                         where (cl.TravelMode == TravelMode.Land || cl.TravelMode == TravelMode.BoatRiver) &&
                         ((cl.City1 == from0.Name && GetCityData(cl.City2) != null && GetCityData (cl.City2).Owner == enemy) ||
                         (cl.City2 == from0.Name && GetCityData (cl.City1) != null && GetCityData (cl.City1).Owner == enemy))
                         select cl).ToList ();
            if(roads != null && roads.Count > 0) {
                var r = new Random ().Next (0, roads.Count);
                var line = roads [r];
                // GetEnemyCity checks City1 first, so if from0 is City1 and is itself owned by
                // enemy, from0 is what comes back.
                return CityLineManager.GetEnemyCity (line, enemy);
            }
            return null;
        }

        /// <summary>
        /// Returns the last entry of CityDataList: the check inside the loop always passes on the
        /// first step, so the loop breaks at once. An empty list gives null, and any exception,
        /// such as a missing Singleton, is caught and also gives null.
        /// </summary>
        public static CityData GetCapital()
        {
            CityData ret = null;
            try
            {
                for (var i = Session.Singleton.GameDataExpand.CityDataList.Count - 1; i >= 0; i--)
                {
                    if (i <= Session.Singleton.GameDataExpand.CityDataList.Count - 1)
                    {
                        ret = Session.Singleton.GameDataExpand.CityDataList[i];
                        break;
                    }
                }
            }
            catch
            {
                ret = null;
            }

            return ret;

        }

        /// <summary>
        /// Matches on CityData.Name, which holds the same key as City.English; returns null when no
        /// live city has that name.
        /// </summary>
        public static CityData GetCityData(this string cityName)
        {
            return Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == cityName);
        }

        /// <summary>
        /// Looks up static map data by its English key; returns null when absent.
        /// </summary>
        public static City GetCity(string cityName)
		{
            return Session.GameData.CityList.FirstOrDefault(city => city.English == cityName);
        }

        /// <summary>
        /// Fills comment1 and comment2 from the life or army table for the current language. No
        /// owner picks slots 10 and 11; otherwise bands of 20 credit pick the pair, so credit 65
        /// falls in the 60 band and gives slots 2 and 3. A negative credit matches no band and
        /// leaves both refs as the caller passed them.
        /// </summary>
        public static void CalculateRemarks(bool isCity, bool noOwner, int credit, ref string comment1, ref string comment2)
        {
            var remarks = isCity ? (Session.IsEnglish ? LifeRemarks2 : LifeRemarks) : (Session.IsEnglish ? ArmyRemarks2 : ArmyRemarks);
            if (noOwner)
            {
                comment1 = remarks[10];
                comment2 = remarks[11];
                return;
            }
            if (80 <= credit)
            {
                comment1 = remarks[0];
                comment2 = remarks[1];
            }
            else if (60 <= credit)
            {
                comment1 = remarks[2];
                comment2 = remarks[3];
            }
            else if (40 <= credit)
            {
                comment1 = remarks[4];
                comment2 = remarks[5];
            }
            else if (20 <= credit)
            {
                comment1 = remarks[6];
                comment2 = remarks[7];
            }
            else if (0 <= credit)
            {
                comment1 = remarks[8];
                comment2 = remarks[9];
            }
        }

        /// <summary>
        /// Tests only the player's country, Session.Singleton.GameDataExpand.Country, by city name.
        /// </summary>
        public static bool InOwnCountry(string city)
        {
            return Session.Singleton.GameDataExpand.Country.OwnCityList.Any(cd => cd.Name == city);
        }

        public static bool InOwnCountry(this string city, string owner)
        {
            return InOwnCountry(city, owner, false);
        }

        /// <summary>
        /// With allowNoOwner, an ownerless city (null or empty Owner) also counts as own; a name
        /// not in the city data never counts as own.
        /// </summary>
        public static bool InOwnCountry(string city, string owner,bool allowNoOwner)
        {
            return Session.Singleton.GameDataExpand.CityDataList.Any(cd => cd.Name == city && ( (allowNoOwner && string.IsNullOrEmpty(cd.Owner)) || cd.Owner == owner));
        }
        /// <summary>
        /// Ownerless cities are not enemy cities: Owner must be set and must differ from owner.
        /// </summary>
        public static bool InEnemyCountry(string city, string owner)
        {
            return Session.Singleton.GameDataExpand.CityDataList.Any(cd => cd.Name == city && !string.IsNullOrEmpty(cd.Owner) && cd.Owner != owner);
        }

        /// <summary>
        /// Joins static map data to live state through City.English; a null city gives null.
        /// </summary>
        public static CityData CityData(this City city)
        {
            if(city != null) {
                return Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(c => c.Name == city.English);
            }
            return null;
        }

        /// <summary>
        /// Same as the six-argument overload with soldier null, so the generals' soldier counts are
        /// left alone.
        /// </summary>
        public static void SetCityData(string city, int money, int population, int credit, int security)
        {
            SetCityData(city, money, population, credit, security, null);
        }

        /// <summary>
        /// Overwrites the named city's figures. The name must exist in CityDataList, since a
        /// missing one raises NullReferenceException. CityDefence takes the credit value. When
        /// soldier is given, every general serving the city gets exactly that many soldiers and the
        /// city's own pool drops to 0.
        /// </summary>
        public static void SetCityData(string city, int money, int population, int credit, int security, int? soldier)
        {
            var cd = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(c => c.Name == city);
            cd.Money = money;
            cd.Population = population;
            cd.Credit = credit;
            cd.PublicSecurity = security;
            cd.CityDefence = credit;

            if (soldier.HasValue)
            {
                cd.OwnGeneralDataList.ForEach(ge => { ge.SoldierNumber = soldier.Value; });
                cd.Soldier = 0;
            }
        }



        /// <summary>
        /// Picks at random one neighbour held by the same owner, then narrows each side's generals.
        /// With more than one own general, it keeps the half with the fewest soldiers after
        /// AutoSetGeneralSoldiers, so five generals leave the two weakest. With more than one
        /// neighbour general, it takes a random half through GetRandomList. A city with no
        /// same-owner neighbour is left alone.
        /// </summary>
        public static void ChangeSoldiersWithNearCity(this CityData cityData)
        {
            var roads = (from cl in GameManager.Session.GameData.CityLineList
                         where (cl.City1 == cityData.Name && GetCityData (cl.City2) != null && GetCityData (cl.City2).Owner == cityData.Owner) ||
                         (cl.City2 == cityData.Name && GetCityData (cl.City1) != null && GetCityData (cl.City1).Owner == cityData.Owner)
                         select cl).ToList ();
            if(roads != null && roads.Count > 0) {
                // Each road's far end: City2 when cityData is City1, otherwise City1.
                var nearCityDatas = (from cl in roads select (cl.City1 == cityData.Name ? GetCityData (cl.City2) : GetCityData (cl.City1))).ToList ();
                var nearCity = nearCityDatas [new Random ().Next (0, nearCityDatas.Count)];
                var generals = cityData.OwnGeneralDataList;
                var nearGenerals = nearCity.OwnGeneralDataList;

                var command = (generals.Count + nearGenerals.Count) / 2;
                 
                if (generals.Count > 1) {
                    cityData.AutoSetGeneralSoldiers();
                    // generals.Count/2 is read from the full list before the reassignment, so
                    // GetRange stays within the sorted copy.
                    generals = generals.OrderBy (ge => ge.SoldierNumber).ToList ().GetRange(0,generals.Count/2);
                }
                // number of general to be  changed
                if (nearGenerals.Count > 1) {
                    cityData.AutoSetGeneralSoldiers();
                    nearGenerals = nearGenerals.GetRandomList<GeneralData>(nearGenerals.Count/2);
                }
            }
        }



        /// <summary>
        /// Returns the first talk texture tied to this city. It returns null when no session is
        /// active, no main screen exists, or the list is empty or has no match.
        /// </summary>
        public static TalkTexture GetTalkTexture(this CityData cityData)
        {
            if (SeasonBase.SessionActive && MainGameScreen.Current != null && MainGameScreen.Current.TalkTextureList != null)
            {
                // The lock is on the list itself, the same object SetTalktexture locks, so a
                // lookup never sees a half-done replacement.
                lock (MainGameScreen.Current.TalkTextureList)
                {
                    if (MainGameScreen.Current.TalkTextureList.Count > 0)
                    {
                        return MainGameScreen.Current.TalkTextureList.FirstOrDefault(ta => ta.CityData == cityData);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces this city's talk texture: every entry for the city is removed, then tex is
        /// appended, leaving at most one per city for GetTalkTexture to find. Does nothing without
        /// an active session and a main screen.
        /// </summary>
        public static void SetTalktexture(this CityData cityData, TalkTexture tex)
        {
            if (SeasonBase.SessionActive && MainGameScreen.Current != null && MainGameScreen.Current.TalkTextureList != null)
            {
                lock (MainGameScreen.Current.TalkTextureList)
                {
                    // Walking backwards keeps the remaining indices valid while entries are
                    // removed.
                    for (int i = MainGameScreen.Current.TalkTextureList.Count - 1; i >= 0; i--)
                    {
                        var talk = MainGameScreen.Current.TalkTextureList[i];
                        if (talk.CityData == cityData)
                        {
                            MainGameScreen.Current.TalkTextureList.Remove(talk);
                        }
                    }
                    MainGameScreen.Current.TalkTextureList.Add(tex);
                }
            }
        }

    }
}
