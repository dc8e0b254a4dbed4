using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.GameScreens;
using SanguoSeasonGame.GameManager;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// 游戏世界的运转：季节时间、行军、战场、各国AI，以及剧情用的季节事件
    /// </summary>
    public class GameAI
    {
        private const int HoursPerDay = 24;
        private const int DaysPerMonth = 30;

        /// <summary>
        /// 沿途随机事件，StoryManager.ActiveTravelRandomEvent 按此ID显示
        /// </summary>
        private static readonly string[] RandomEventIDs = { "路遇村民斗殴", "路遇山寨夫人吵架" };

        private float hourTime;

        /// <summary>
        /// One-shot: the handlers run once when SeasonEventTime has run out, and are then dropped,
        /// so a handler that subscribes the next stage starts a new countdown.
        /// </summary>
        public event EventHandler<EventArgs> SeasonEvent;

        /// <summary>
        /// Seconds left until SeasonEvent fires.
        /// </summary>
        public float SeasonEventTime { get; set; }

        public bool HasSeasonEvent
        {
            get { return SeasonEvent != null; }
        }

        /// <summary>
        /// 世界时间推进：季节事件、日期（每月执行一次AI）、行军与战场
        /// </summary>
        public void Update(float gameTime)
        {
            UpdateEvent(gameTime);

            var gameDataExpand = Session.Singleton.GameDataExpand;
            // Session.floatPerHour seconds make one hour; 24 hours a day, 30 days a month.
            hourTime += gameTime;
            while (hourTime >= Session.floatPerHour)
            {
                hourTime -= Session.floatPerHour;
                var date = gameDataExpand.SeasonDate;
                if (++date.Hour < HoursPerDay) continue;
                date.Hour = 0;
                if (++date.Day <= DaysPerMonth) continue;
                date.Day = 1;
                if (++date.Month > 12)
                {
                    date.Month = 1;
                    date.Year++;
                }
                // The monthly plan of the rival Cao Cao, not of a player who plays him.
                if (gameDataExpand.BattleHeroName != "Cao Cao")
                    StoryManager.ProcessGameAI(date.Month);
            }

            List<Travel> travels;
            lock (gameDataExpand.TravelList)
                travels = gameDataExpand.TravelList.ToList();
            foreach (var travel in travels)
            {
                if (travel.TravelState == TravelState.NormalSpeed)
                {
                    travel.MoveUp();
                }
                // An army that has arrived fires its arrival event and leaves the map; its
                // generals are already in the city or in the army it joined.
                if (travel.TravelState == TravelState.Arrived)
                {
                    if (!string.IsNullOrEmpty(travel.OnTravelArrivedEventId))
                    {
                        StoryManager.ActiveTravelEvent(travel, null, travel.OnTravelArrivedEventId, TravelProgress.None);
                    }
                    lock (gameDataExpand.TravelList)
                        gameDataExpand.TravelList.Remove(travel);
                }
            }

            foreach (var battleField in gameDataExpand.BattleFieldList.ToList())
            {
                if (string.IsNullOrEmpty(battleField.Winner))
                {
                    if (battleField.BattleViewType == BattleViewType.Detail)
                        battleField.DetailUpdate(gameTime);
                    else
                        battleField.SimpleUpdate(gameTime);
                }
                if (string.IsNullOrEmpty(battleField.Winner)) continue;

                battleField.ProcessBattleResult();
                StoryManager.ActiveBattleResultEvent(battleField);
                if (!string.IsNullOrEmpty(battleField.OnBattleFinishedEventId))
                {
                    StoryManager.ActiveTravelEvent(battleField.AttachTravel, null, battleField.OnBattleFinishedEventId, TravelProgress.None);
                }
                gameDataExpand.BattleFieldList.Remove(battleField);
            }
        }

        /// <summary>
        /// 只推进季节事件的倒计时（城池画面中地图暂停时使用）
        /// </summary>
        public void UpdateEvent(float gameTime)
        {
            if (SeasonEvent == null) return;
            SeasonEventTime -= gameTime;
            if (SeasonEventTime > 0) return;
            // Taken off before the handlers run, so the stage they subscribe waits for its own
            // time.
            var seasonEvent = Interlocked.Exchange(ref SeasonEvent, null);
            if (seasonEvent != null)
            {
                seasonEvent(this, EventArgs.Empty);
            }
        }

        public static Travel StartOneTravel(string[] generals, string targetCity, int money, int provender, bool ownedByEmperor, string eventID)
        {
            return StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => generals.Contains(ge.Name)).ToList(),
                targetCity, money, provender, ownedByEmperor, eventID);
        }

        /// <summary>
        /// Sends the generals from the city (or else the army) where the first of them stands to
        /// targetCity. With ownedByEmperor the army is owned by its captain's lord, under the name of
        /// his country where he has one ("Yellow Turbans" for Zhang Jiao), otherwise by that city's
        /// owner. Null when no general of the list stands in a city or an army, as when StartStory3
        /// finds none of Anding's generals serving its owner; throws when the march cannot be built
        /// otherwise.
        /// </summary>
        public static Travel StartOneTravel(List<GeneralData> generals, string targetCity, int money, int provender, bool ownedByEmperor, string eventID)
        {
            var gens = generals.Where(ge => ge != null).ToList();
            CityData fromCity = gens.Select(ge => ge.AtCityData).FirstOrDefault(cd => cd != null);
            Travel fromTravel = null;
            if (fromCity != null)
            {
                // 出征的武将先集中到出发城池
                gens.Where(ge => ge.AtCityData != fromCity).ToList().ForEach(ge =>
                {
                    if (ge.AtCityData != null)
                        ge.AtCityData.RemoveGeneralData(ge);
                    fromCity.AddGeneralData(ge);
                });
            }
            else
            {
                fromTravel = gens.Select(ge => ge.AtTravel).FirstOrDefault(ta => ta != null);
                if (fromTravel == null) return null;
            }

            Travel travel;
            try
            {
                travel = new Travel(fromCity != null ? TravelCategory.CityToCity : TravelCategory.CampToCity, TravelMode.Normal,
                    fromCity, fromTravel, CityDataManager.GetCityData(targetCity), null, Vector2.Zero, money, provender, gens, null, null, null);
            }
            catch (Exception ex)
            {
                // The event that ordered the march goes with the error.
                throw new Exception("StartOneTravel:" + eventID + " " + targetCity, ex);
            }

            var captain = travel.CaptainGeneralData;
            if (ownedByEmperor && captain != null && !string.IsNullOrEmpty(captain.Emperor))
            {
                var country = Session.Singleton.GameDataExpand.CountryList.FirstOrDefault(co => co.Emperor == captain.Emperor);
                travel.Owner = country != null ? country.CountryName : captain.Emperor;
                travel.OwnerFlag = CountryManager.GetOwnerFlag(captain.Emperor);
            }
            travel.Start();
            return travel;
        }

        /// <summary>
        /// 国家整军：各城把兵员分给武将并补给军需
        /// </summary>
        public static void CountryPrepareForcePower(Country country, string premierGeneral)
        {
            country.OwnCityList.ForEach(cd =>
            {
                cd.AutoSetGeneralSoldiers();
                cd.AutoSetConsumeBudget();
            });

            string message = "启禀主公，" + GeneralManager.ConvertNPCName(country.CountryName) + "国各城正在征兵整备，恐有进犯之意。";
            MainGameScreen.Current.PopUpPanel = new PopUpPanel(new string[] { message }, new string[] { premierGeneral },
                ShowScenePicType.QianLiChuanShu.ToString());
        }

        /// <summary>
        /// 从与玩家接壤的城池中随机选一座，太守留守，其余武将进攻相邻的 targetEmperor 城池
        /// </summary>
        public static void CountryAttachNearCity(Country country, string targetEmperor, string premierGeneral)
        {
            var cities = country.OwnCityList.Where(cd => cd.IsCountrySide && cd.OwnGeneralDataList.Count > 1).ToList();
            if (cities.Count == 0) return;
            var fromCity = cities[Session.random.Next(cities.Count)];
            var targetCity = fromCity.GetRandomEnemyCityData(targetEmperor);
            if (targetCity == null) return;

            var travel = StartOneTravel(fromCity.OwnGeneralDataList.Where(ge => ge.Name != fromCity.Satrap).ToList(),
                targetCity.Name, fromCity.Money / 2, fromCity.Provender / 2, true, null);

            string message = "启禀主公，" + GeneralManager.ConvertNPCName(country.CountryName) + "国" + GeneralManager.ConvertGeneralName(travel.Captain)
                + "部自" + CityDataManager.ConvertCityName(fromCity.Name) + "城出兵，进犯" + CityDataManager.ConvertCityName(targetCity.Name) + "城！";
            MainGameScreen.Current.PopUpPanel = new PopUpPanel(new string[] { message }, new string[] { premierGeneral },
                ShowScenePicType.QianLiChuanShu.ToString());
        }

        /// <summary>
        /// 营寨搜索：在附近城池发生一个沿途随机事件
        /// </summary>
        public static void ProduceRandomEvent(CityData cityData)
        {
            var travel = ControlPanel.Current.nowTravel;
            MainGameScreen.Current.SetScreenPos(cityData.City.Position);
            StoryManager.ActiveTravelRandomEvent(travel, RandomEventIDs[Session.random.Next(RandomEventIDs.Length)], travel.Owner);
        }

        /// <summary>
        /// 附在错误报告後的游戏状态
        /// </summary>
        public static string GetGameEnvironment()
        {
            if (Session.Singleton == null || Session.Singleton.GameDataExpand == null)
                return "";
            var gameDataExpand = Session.Singleton.GameDataExpand;
            var date = gameDataExpand.SeasonDate;
            return string.Format(" {0} {1} {2} {3} {4} {5} {6} {7}-{8}-{9} Travels:{10} BattleFields:{11}",
                gameDataExpand.GameType, gameDataExpand.HeroName, gameDataExpand.BattleHeroName, gameDataExpand.BattleName,
                gameDataExpand.CurrentAct, gameDataExpand.CurrentChapter, gameDataExpand.CurrentSection,
                date.Year, date.Month, date.Day,
                gameDataExpand.TravelList.Count, gameDataExpand.BattleFieldList.Count);
        }
    }
}
