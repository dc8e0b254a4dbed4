using System;
using System.Collections.Generic;
using System.Linq;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;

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
        /// 出发与途中（eventID为空）不触发剧情。
        /// </summary>
        public static void ActiveTravelEvent(Travel travel, CityLine cityLine, string eventID, TravelProgress progress)
        {
            if (string.IsNullOrEmpty(eventID)) return;
            EventHandler<EventArgs> handler;
            Action<string> story;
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
            if (eventID == "ShowElderVerdict")
                ShowElderVerdict(() => choice);
            else if (eventID == "ShowBlacksmithAnswer")
                ShowBlacksmithAnswer(() => choice);
            else if (storyEvents.TryGetValue(eventID, out story))
                story(eventID);
        }

        public static void RegisterTravelArrivedEvent(string eventID, EventHandler<EventArgs> handler)
        {
            travelArrivedEvents[eventID] = handler;
        }

        /// <summary>
        /// 博望坡：曹军杀奔新野
        /// </summary>
        private static bool IsStoryFocusCity(City city)
        {
            return city.English == "Xinye";
        }

        /// <summary>
        /// 刘璋军收复成都
        /// </summary>
        private static bool IsUprisingFocusCity(City city)
        {
            return city.English == "Chengdu";
        }

        /// <summary>
        /// 博望坡：夏侯淳、李典、于禁自洛阳杀奔新野
        /// </summary>
        private static void OnStorySeasonEvent(object sender, EventArgs e)
        {
            M8_08("M8_08");
        }

        /// <summary>
        /// 刘琮降曹、曹军南下：刘备弃新野，往江陵
        /// </summary>
        private static void OnCaoArmyMarchSouthSeasonEvent(object sender, EventArgs e)
        {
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
            GeneralManager.SetGeneralsCityData(new[] { "Cao Ren", "Xiahou Chun", "Zhang Liao", "Xu Huang", "Li Dian", "Yue Jin" }, "Jianye", "Cao Cao");
            var gens = new[] { "Cao Cao", "Guo Jia", "Cheng Yu", "Sima Yi", "Xun You" };
            GeneralManager.SetGeneralsCityData(gens, "Jianye", "Cao Cao");
            GameAI.StartOneTravel(gens, "Xuchang", 2000, 2000, true, eventID);
        }
    }
}
