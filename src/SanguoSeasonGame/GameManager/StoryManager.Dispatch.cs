/*
 * Routes story triggers to their handlers. ActiveEvent takes event IDs from city dialogs, and
 * ActiveTravelEvent takes IDs from march progress and arrivals; each looks the ID up in a fixed
 * table and calls the handler with that ID. For arrivals, a handler registered at run time through
 * RegisterTravelArrivedEvent is tried before the fixed table, and an ID found in neither is
 * ignored. BrothersFightAtYe chains the Ye encounter through panel and season-event callbacks, so
 * each step runs only after the previous panel is accepted or closed. The rest are small steps:
 * city tests, season-event handlers, and helpers that start marches or hand cities to new owners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;

namespace SanguoSeasonGame.GameManager
{
    public static partial class StoryManager
    {
        /// <summary>
        /// 城池对话（EventPlayID）触发的剧情，事件ID即方法名
        /// </summary>
        private static readonly Dictionary<string, Action<string>> storyEvents = new Dictionary<string, Action<string>>
        {
            { "StartStory1", StartStory1 },
            { "StartStory2", StartStory2 },
            { "StartStory3", StartStory3 },
            { "StartStory5", StartStory5 },
            { "StartStory6", StartStory6 },
            { "StartStory7", StartStory7 },
            { "StartStory8", StartStory8 },
            { "CiDongZhuo", CiDongZhuo },
            { "ErJiangBingXing", ErJiangBingXing },
            { "ShouJiangLaiBao", ShouJiangLaiBao },
            { "TaoQianGuQu", TaoQianGuQu },
            { "GuangWuZhongXing", GuangWuZhongXing },
            { "ReplayFromInitialLuBuIsGettingWeaker", ReplayFromInitialLuBuIsGettingWeaker },
            { "ReplayFromInitialLuBuIsStayingAtXiapi", ReplayFromInitialLuBuIsStayingAtXiapi },
            { "ReplayFromInitialLuBuIsStayingAtXiapi_BeforeWar", ReplayFromInitialLuBuIsStayingAtXiapi_BeforeWar },
            { "ReplayFromInitialLuBuIsStayingAtXiapi_AfterWar", ReplayFromInitialLuBuIsStayingAtXiapi_AfterWar },
            { "ReplayFromInitial_YuanShuAttackQiao", ReplayFromInitial_YuanShuAttackQiao },
            { "ReplayFromInitial_LiuBeiTakeQiao", ReplayFromInitial_LiuBeiTakeQiao },
            { "ReplayFromInitial_YuanShaoToYe", ReplayFromInitial_YuanShaoToYe },
            { "ReplayFromInitial_CaoCaoToLuoyang", ReplayFromInitial_CaoCaoToLuoyang },
            { "ReplayFromInitial_YanLiangAgainstGuanYu", ReplayFromInitial_YanLiangAgainstGuanYu },
            { "ReplayFromInitial_GuanYuLeaveCaoCao", ReplayFromInitial_GuanYuLeaveCaoCao },
            { "ReplayFromInitial_LiuBeiLeaveYuanShao", ReplayFromInitial_LiuBeiLeaveYuanShao },
            { "ReplayFromInitial_LiuBeiAndCaoCaoMarch", ReplayFromInitial_LiuBeiAndCaoCaoMarch },
            { "M8_01", M8_01 },
            { "M8_02", M8_02 },
            { "M8_04", M8_04 },
            { "M8_05", M8_05 },
            { "M9_01", M9_01 },
            { "M9_03", M9_03 },
            { "M11_04", M11_04 },
            { "M11_05", M11_05 },
            { "M15_06", M15_06 },
            { "EraLi", EraLi },
            { "RedCliffI", RedCliffI },
            { "JoinForcesAtJianye", JoinForcesAtJianye },
            { "RedCliffII", RedCliffII },
            { "RetreatToNorth", RetreatToNorth },
            { "StoryTradFlag15", StoryTradFlag15 },
            { "StoryTradFlag16", StoryTradFlag16 },
            { "ShowConscriptionDecree", ShowConscriptionDecree },
            { "ShowDukeOfWeiPetition", ShowDukeOfWeiPetition },
            { "SendChenDengAndMaSuToYizhou", SendChenDengAndMaSuToYizhou },
            { "ShowXuchangUprising", ShowXuchangUprising },
            { "StartZhugeLiangJourney", StartZhugeLiangJourney },
            { "StartJianglingBattle", StartJianglingBattle },
            { "StartCaoCaoAttackOnXuchang", StartCaoCaoAttackOnXuchang },
            { "StartWarlordsAdvance", StartWarlordsAdvance },
            { "StartBeatYuanShaoWin", StartBeatYuanShaoWin },
            // 试玩结束的对话框显示在大地图上，先离开城池
            { "GuideTrial", eventID => { ActionManager.ExitCityBuildView(); ActionManager.ExitCityView(); GuideTrial(); } },
        };

        /// <summary>
        /// 行军抵达触发的剧情，事件ID即 Travel.OnTravelArrivedEventId
        /// </summary>
        private static readonly Dictionary<string, Action<string>> travelArrivedStories = new Dictionary<string, Action<string>>
        {
            // 三兄弟讨黄巾得胜，回平原
            { "刘玄德邺城讨黄巾", ReturnToPingyuan },
            // 董卓入京，曹操离洛阳往陈留起兵
            { "董卓抵达京师", StartStory4 },
            // 天子到洛阳，曹操奉天子迁许昌
            { "天子幸驾至洛阳", QuanJiaoWeiYuan },
        };

        /// <summary>
        /// 剧情进行中登记的抵达事件（不存档）
        /// </summary>
        private static readonly Dictionary<string, EventHandler<EventArgs>> travelArrivedEvents = new Dictionary<string, EventHandler<EventArgs>>();

        /// <summary>
        /// 行军事件：军队抵达（或战役结束）时按事件ID触发剧情，先找登记的事件，再找剧情表。
        /// 途中只有三兄弟往邺城的部队在黄巾军行军时遇敌；出发不触发剧情。
        /// </summary>
        public static void ActiveTravelEvent(Travel travel, CityLine cityLine, string eventID, TravelProgress progress)
        {
            // The Ye encounter fires midway, not on arrival. It fires only for the march whose
            // arrival ID is the Yellow Turban campaign, and only while some travel owned by the
            // Yellow Turbans is still listed. OnYellowTurbansMet removes those travels, so later
            // Medium progress of the same march does not fire it again unless new Yellow Turban
            // travels appear.
            if (progress == TravelProgress.Medium && travel.OnTravelArrivedEventId == "刘玄德邺城讨黄巾"
                && Session.Singleton.GameDataExpand.TravelList.Any(ta => ta.Owner == "Yellow Turbans"))
                new BrothersFightAtYe { travel = travel }.OnYellowTurbansMet(null, EventArgs.Empty);
            // Progress events with no ID stop here, after the mid-march check. A null ID must not
            // reach the dictionaries, because TryGetValue throws on a null key.
            if (string.IsNullOrEmpty(eventID)) return;
            EventHandler<EventArgs> handler;
            Action<string> story;
            // Registered handlers are checked first, so a handler registered under the same ID as
            // a fixed story replaces that story. The registered handler gets the travel as sender,
            // while the fixed story gets only the ID.
            if (travelArrivedEvents.TryGetValue(eventID, out handler))
                handler(travel, EventArgs.Empty);
            else if (travelArrivedStories.TryGetValue(eventID, out story))
                story(eventID);
        }

        /// <summary>
        /// 城池对话触发的剧情；choice 为玩家所选的选项文字
        /// </summary>
        public static void ActiveEvent(string eventID, string choice)
        {
            Action<string> story;
            // These two IDs hand the player's choice on through a delegate, so they are matched
            // before the table, whose handlers receive only the event ID. An ID in neither is
            // ignored.
            if (eventID == "ShowElderVerdict")
                ShowElderVerdict(() => choice);
            else if (eventID == "ShowBlacksmithAnswer")
                ShowBlacksmithAnswer(() => choice);
            else if (storyEvents.TryGetValue(eventID, out story))
                story(eventID);
        }

        /// <summary>
        /// 三兄弟往邺城途中：张角作法冰冻，玄德放火，黄巾退守安定，部队续行
        /// </summary>
        private sealed partial class BrothersFightAtYe
        {
            /// <summary>
            /// The march that met the Yellow Turbans; this object's callbacks halt it and later let
            /// it go on.
            /// </summary>
            public Travel travel;
            /// <summary>
            /// Null until the first victory panel is built inside the Anding callback.
            /// </summary>
            public EventHandler<EventArgs> resumeMarch;

            /// <summary>
            /// Runs the encounter as a chain. First comes the freeze and the brothers' panel.
            /// Accepting that panel brings the fire and arms the AI season event. The season event
            /// shows the rebels' dialog, and closing the dialog brings the magic, Anding's new
            /// owner and the victory panel. Each handler is attached before the panel or timer that
            /// triggers it is set.
            /// </summary>
            internal void OnYellowTurbansMet(object sender1, EventArgs e1)
            {
                // Halts the march for the whole scene; only the victory panel's handler sets
                // NormalSpeed again.
                travel.TravelState = TravelState.Residence;
                lock (Session.Singleton.GameDataExpand.TravelList)
                {
                    // Removes every Yellow Turbans travel by assigning a filtered copy rather than
                    // changing the list in place, so code already holding the old list keeps an
                    // unchanged one.
                    Session.Singleton.GameDataExpand.TravelList = Session.Singleton.GameDataExpand.TravelList.Where(ta => ta.Owner != "Yellow Turbans").ToList();
                }
                var so = new SkillOwner(SkillType.Freezing.ToString(), "Zhang Jiao");
                // Ye is looked up by Name; if no city has that name, null is passed in its place.
                SkillPlayManager.ProcessSkill(so, Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Ye"), null, null, travel);
                var panel = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao.ToString(), new string[] { "It's so cold....The air is freezing!", "Don't be worry....Let me set out a fire!" }, new string[] { "Guan Yu", "Liu Bei" }, 3, null);
                // Accepting this first panel runs Liu Bei's fire and hooks the rebels' dialog onto
                // the AI's SeasonEvent.
                panel.Accepted += (sender2, e2) =>
                {
                    so = new SkillOwner(SkillType.FlamesOfFire.ToString(), "Liu Bei");
                    // Unlike the freeze call, the march is passed here before Ye.
                    SkillPlayManager.ProcessSkill(so, null, travel, Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Ye"), null);
                    // The handler is attached before SeasonEventTime is set below, so the timer is
                    // never armed without a handler in place.
                    Session.CurrentGameAI.SeasonEvent += (sender3, e3) =>
                    {
                        var dialog = new PopUpPanel(ShowScenePicType.KongMingJiFeng, new string[] { "The three brothers are so strong, we have to consider to withdraw!", "They are three brothers, we are also three brothers, why be afraid of them?!", "According to the secret intelligence, have more troops are coming this way.Why don't we retreat, then added strength?", "Really know what one is about, I admire! Then let's go at once...." }, new string[] { "Zhang Jiao", "Zhang Liang", "Zhang Jiao", "Zhang Bao" }, null, null);
                        // Closing the rebels' dialog runs Zhang Jiao's magic from Ye toward
                        // Anding, gives Anding to the Yellow Turbans and builds the victory panel.
                        dialog.AfterExiting += (sender4, e4) =>
                        {
                            so = new SkillOwner(SkillType.DaoistMagic.ToString(), "Zhang Jiao");
                            SkillPlayManager.ProcessSkill(so, Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Ye"), null, Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Anding"), null);
                            Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Anding").Owner = "Yellow Turbans";
                            panel = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao.ToString(), new string[] { "Great, we win!", "Yes...Let's go to the Ye city." }, new string[] { "Guan Yu", "Liu Bei" }, 5, null);
                            var winPanel = panel;
                            // The resume handler is cached in resumeMarch, so every victory panel
                            // built by this object shares one delegate.
                            EventHandler<EventArgs> resume = resumeMarch;
                            if (resume == null)
                            {
                                resume = resumeMarch = (sender5, e5) =>
                                {
                                    // Lifts the Residence halt set at the start of the encounter,
                                    // so the march goes on toward Ye.
                                    travel.TravelState = TravelState.NormalSpeed;
                                };
                            }
                            // Attached before the panel is handed to the screen on the next line.
                            winPanel.Accepted += resume;
                            MainGameScreen.Current.PopUpPanel = panel;
                        };
                        // The rebels' dialog goes through ActionManager, while both brothers'
                        // panels are set on MainGameScreen directly.
                        ActionManager.PerformPopUpPanel(dialog);
                    };
                    // This is set only once the brothers' panel is accepted, so the rebels' dialog
                    // comes after the fire and never during the first panel.
                    Session.CurrentGameAI.SeasonEventTime = 3f;
                };
                // The first panel is shown last, once its Accepted chain is fully wired.
                MainGameScreen.Current.PopUpPanel = panel;
            }
        }

        /// <summary>
        /// 讨黄巾得胜，三兄弟自邺城回平原
        /// </summary>
        private static void ReturnToPingyuan(string eventID)
        {
            // The new march carries the event ID this method received.
            GameAI.StartOneTravel(new[] { "Liu Bei", "Guan Yu", "Zhang Fei" }, "Pingyuan", 500, 500, true, eventID);
        }

        /// <summary>
        /// Overwrites any handler already registered under eventID. ActiveTravelEvent tries these
        /// handlers before travelArrivedStories.
        /// </summary>
        public static void RegisterTravelArrivedEvent(string eventID, EventHandler<EventArgs> handler)
        {
            travelArrivedEvents[eventID] = handler;
        }

        /// <summary>
        /// 博望坡：曹军杀奔新野
        /// </summary>
        private static bool IsStoryFocusCity(City city)
        {
            // Exact, case-sensitive match on the English name.
            return city.English == "Xinye";
        }

        /// <summary>
        /// 刘璋军收复成都
        /// </summary>
        private static bool IsUprisingFocusCity(City city)
        {
            // Exact, case-sensitive match on the English name.
            return city.English == "Chengdu";
        }

        /// <summary>
        /// 博望坡：夏侯淳、李典、于禁自洛阳杀奔新野
        /// </summary>
        private static void OnStorySeasonEvent(object sender, EventArgs e)
        {
            // Ignores sender and args and runs the M8_08 step, passing the step's own name as its
            // event ID, as the storyEvents table does.
            M8_08("M8_08");
        }

        /// <summary>
        /// 刘琮降曹、曹军南下：刘备弃新野，往江陵
        /// </summary>
        private static void OnCaoArmyMarchSouthSeasonEvent(object sender, EventArgs e)
        {
            // Ignores sender and args and runs M11_02 with its own name as the event ID.
            M11_02("M11_02");
        }

        /// <summary>
        /// 许昌元宵举事：许昌归於举事的汉室豪杰
        /// </summary>
        private static void UprisingAccepted(object sender, EventArgs e)
        {
            Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Xuchang").Owner = "Han Dynasty";
        }

        /// <summary>
        /// 曹仁、夏侯淳等将留守建业，曹操领一半兵马回许昌
        /// </summary>
        public static void DivideArmyAndReturnNorth(string eventID)
        {
            // These six generals are set to Jianye under Cao Cao and are not put on the march.
            GeneralManager.SetGeneralsCityData(new[] { "Cao Ren", "Xiahou Chun", "Zhang Liao", "Xu Huang", "Li Dian", "Yue Jin" }, "Jianye", "Cao Cao");
            var gens = new[] { "Cao Cao", "Guo Jia", "Cheng Yu", "Sima Yi", "Xun You" };
            // The marching five are also set to Jianye under Cao Cao before the travel starts, so
            // the march leaves from there.
            GeneralManager.SetGeneralsCityData(gens, "Jianye", "Cao Cao");
            // The march carries the event ID this method received.
            GameAI.StartOneTravel(gens, "Xuchang", 2000, 2000, true, eventID);
        }
    }
}
