/*
 * Replay entry points that put the shared game session into the state a story event expects and
 * then send armies on their way. Each method reads and changes the single
 * Session.Singleton.GameDataExpand model directly. It picks generals by name, by Emperor or from a
 * city roster, rewrites fields such as SoldierNumber, Emperor and city Owner, and places generals
 * through GeneralManager.SetGeneralsCityData. It then calls GameAI.StartOneTravel with the chosen
 * generals, a destination city, two numbers, a flag and the caller's eventID, and adjusts the
 * returned Travel, usually by setting OnTravelArrivedEventId. Every lookup is by exact name: a
 * missing name quietly drops out of a Where filter, while a missing FirstOrDefault target is
 * dereferenced and throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SanguoSeason;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels;

namespace SanguoSeasonGame.GameManager
{
    public static partial class StoryManager
	{
		#region "吕布徐州投玄德,,Editor"
		/// <summary>
		/// 吕布徐州投玄德
		/// </summary>
		public static void ReplayFromInitialLuBuIsGettingWeaker(string eventID)
		{
			#region "重置关键武将"
			// CurrentSection is cleared first. The Where below skips any of the three names it
			// cannot find, so the travel can start with fewer than three generals.
			Session.Singleton.GameDataExpand.CurrentSection = "";
			List<GeneralData> generalDataList = Session.Singleton.GameDataExpand.GeneralDataList
				.Where (ge => ge.Name == "Lu Bu" || ge.Name == "Chen Gong" || ge.Name == "Zhang Liao")
				.ToList ();
			GeneralManager.SetGeneralsCityData (new string[] { "Lu Bu", "Chen Gong", "Zhang Liao" }, "Qiao");
			// The travel receives the filtered GeneralData objects. The Captain, BrainMan and
			// SubCaptain roles below are then assigned by name, and those names should match
			// generals in that list.
			Travel travel = GameAI.StartOneTravel (generalDataList, "Xuzhou", 1000, 1000, false, eventID);
				travel.Captain = "Lu Bu";
				travel.BrainMan = "Chen Gong";
				travel.SubCaptain = "Zhang Liao";
				travel.EntryNotOwnCity = true;
				// The arrival event id is the same text as the enclosing region's title, so the
				// replay and its event stay paired by that string.
				travel.OnTravelArrivedEventId = "吕布徐州投玄德";
			#endregion
		}
		#endregion



		#region "吕布屯兵下邳,,Editor"
		/// <summary>
		/// 吕布屯兵下邳
		/// </summary>
		public static void ReplayFromInitialLuBuIsStayingAtXiapi(string eventID)
		{
			#region "设置日志"
			Session.Singleton.GameDataExpand.CurrentSection = "";
			#endregion
			#region "重置关键武将"
			List<GeneralData> generalDataList = Session.Singleton.GameDataExpand.GeneralDataList
				.Where (ge => ge.Name == "Lu Bu" || ge.Name == "Chen Gong" || ge.Name == "Zhang Liao")
				.ToList ();
			#endregion
			#region "设置城池归属"
			// Xiapi must exist in CityDataList. FirstOrDefault yields null for a missing name, and
			// the Owner assignment would then throw a NullReferenceException.
			Session.Singleton.GameDataExpand.CityDataList
				.FirstOrDefault
				(
					cd => cd.Name == "Xiapi"
				)
				.Owner = "Lu Bu";
			#endregion
			#region "旅途重置"
			// Unlike the Xuzhou replay, this passes true as the fifth argument and sets Owner and
			// OwnerFlag instead of the three command roles.
			Travel travel = GameAI.StartOneTravel (generalDataList, "Xiapi", 1000, 1000, true, eventID);
				travel.Owner = "Lu Bu";
				travel.OwnerFlag = "Commander";
				travel.OnTravelArrivedEventId = "吕布屯兵下邳";
			#endregion
		}
		#endregion

		#region "曹刘下邳城外一战,,Editor"
		/// <summary>
		/// 曹刘下邳城外一战
		/// </summary>
		public static void ReplayFromInitialLuBuIsStayingAtXiapi_BeforeWar(string eventID)
		{
			#region "旅途重置"
			// Whoever is currently in Xiapi's OwnGeneralDataList marches, so the column depends on
			// the state left by earlier events rather than on fixed names.
			List<GeneralData> generalDataList = Session.Singleton.GameDataExpand.CityDataList
				.FirstOrDefault
				(
					cd => cd.Name == "Xiapi"
				)
				.OwnGeneralDataList;
			Travel travel = GameAI.StartOneTravel (generalDataList, "Xuzhou", 2000, 2000, false, eventID);
				travel.CannotControl = true;
				travel.EntryNotOwnCity = true;
				// Shouchun's Owner is set to an empty string, the same value the after-war replay
				// writes to Xiapi and Shouchun.
				Session.Singleton.GameDataExpand.CityDataList
					.FirstOrDefault (cd => cd.Name == "Shouchun")
					.Owner = "";
			#endregion
		}
		#endregion

		#region "下邳战后,,Editor"
		/// <summary>
		/// 下邳战后，张辽归曹，曹操回师许昌
		/// </summary>
		public static void ReplayFromInitialLuBuIsStayingAtXiapi_AfterWar(string eventID)
		{
			#region "重置关键武将"
			// Lu Bu's city is set to an empty string. Zhang Liao keeps his general record and only
			// his Emperor changes, to Cao Cao.
			GeneralManager.SetGeneralsCityData (new string[] { "Lu Bu" }, "");
			Session.Singleton.GameDataExpand.GeneralDataList
				.FirstOrDefault (ge => ge.Name == "Zhang Liao")
				.Emperor = "Cao Cao";
			#endregion
			#region "设置城池归属"
			Session.Singleton.GameDataExpand.CityDataList
				.Where (cd => cd.Name == "Xiapi" || cd.Name == "Shouchun")
				.ToList ()
				.ForEach (cd => cd.Owner = "");
			#endregion
			#region "旅途重置"
			// Builds the Xuchang column from the six named generals in array order, followed by
			// every general whose Emperor is Liu Bei. A name that is not found leaves a null
			// entry. Union drops repeated entries, so a named general who also serves Liu Bei
			// appears once.
			List<GeneralData> generalDataList = new string[] { "Cao Cao", "Xun Yu", "Guo Jia", "Cheng Yu", "Xiahou Chun", "Xu Chu" }
				.Select (name => Session.Singleton.GameDataExpand.GeneralDataList.FirstOrDefault (g => g.Name == name))
				.ToList ()
				.Union (Session.Singleton.GameDataExpand.GeneralDataList.Where (ge => ge.Emperor == "Liu Bei"))
				.ToList ();
			// The returned Travel is not kept, so this travel gets no arrival event id in this
			// method.
			GameAI.StartOneTravel (generalDataList, "Xuchang", 3000, 3000, true, eventID);
			#endregion
		}
		#endregion

		#region "袁术攻谯,,Editor"
		/// <summary>
		/// 袁术攻谯，袁绍北攻北平
		/// </summary>
		public static void ReplayFromInitial_YuanShuAttackQiao(string eventID)
		{
			#region "袁术出兵"
			// These placements run before Lujiang's roster is read below, and the march takes
			// whatever OwnGeneralDataList Lujiang reports after them.
			GeneralManager.SetGeneralsCityData (new string[] { "Ji Ling", "Zhang Xun" }, "Lujiang");
			GeneralManager.SetGeneralsEmperor (new string[] { "Ji Ling", "Zhang Xun" }, "Yuan Shu");
			List<GeneralData> generalDataList = Session.Singleton.GameDataExpand.CityDataList
				.FirstOrDefault (cd => cd.Name == "Lujiang")
				.OwnGeneralDataList;
			// Every general in that roster gets 500 soldiers, including any besides the two named
			// above.
			generalDataList.ForEach (ge => ge.SoldierNumber = 500);
			Travel travel = GameAI.StartOneTravel (generalDataList, "Qiao", 2000, 2000, false, eventID);
				// Speed is overridden to 18 after the travel is created; no other replay in this
				// class changes Speed.
				travel.Speed = 18;
				travel.OnTravelArrivedEventId = "袁术攻谯结束";
			#endregion
			#region "袁绍出兵"
			Session.Singleton.GameDataExpand.CityDataList
				.Where (cd => cd.Name == "Jinyang" || cd.Name == "Ye")
				.ToList ()
				.ForEach (cd => cd.Owner = "Yuan Shao");
			// StartOneTravel is called here with names instead of GeneralData objects, and
			// SetGeneralsCityData takes two extra arguments.
			string[] generalNames = new string[] { "Yuan Shao", "Yan Liang", "Wen Chou", "Shen Pei" };
			GeneralManager.SetGeneralsCityData (generalNames, "Nanpi", "Yuan Shao", 2000);
			GameAI.StartOneTravel (generalNames, "Beiping", 2000, 2000, true, eventID);
			CityDataManager.SetCityData ("Beiping", 200, 3000, 60, 60, 300);
			#endregion
		}
		#endregion

		#region "玄德占领谯城,,Editor"
		/// <summary>
		/// 玄德出兵谯城
		/// </summary>
		public static void ReplayFromInitial_LiuBeiTakeQiao(string eventID)
		{
			// Liu Bei's whole faction marches with 600 soldiers each. CannotControl is set last,
			// after the arrival event id.
			List<GeneralData> generalDataList = Session.Singleton.GameDataExpand.GeneralDataList
				.Where (ge => ge.Emperor == "Liu Bei")
				.ToList ();
			generalDataList.ForEach (ge => ge.SoldierNumber = 600);
			Travel travel = GameAI.StartOneTravel (generalDataList, "Qiao", 3000, 3000, true, eventID);
				travel.Owner = "Liu Bei";
				travel.OwnerFlag = "Liu Bei";
				travel.OnTravelArrivedEventId = "玄德占领谯城";
				travel.CannotControl = true;
		}
		#endregion

		#region "袁绍军到达邺,,Editor"
		/// <summary>
		/// 袁绍军往邺，孙策攻吴
		/// </summary>
		public static void ReplayFromInitial_YuanShaoToYe(string eventID)
		{
			#region "袁绍出兵"
			string[] generalNames = new string[] { "Yuan Shao", "Zhang He", "Xu You", "Shen Pei", "Feng Ji", "Yan Liang", "Wen Chou" };
			GeneralManager.SetGeneralsCityData (generalNames, "Nanpi", "Yuan Shao");
			// The Where lambda captures generalNames, but ToList runs it at once. Reassigning
			// generalNames on the next statement therefore leaves this list as Yuan Shao's seven
			// generals plus Liu Bei, Sun Qian and Jian Yong.
			List<GeneralData> generalDataList = Session.Singleton.GameDataExpand.GeneralDataList
				.Where (ge => generalNames.Contains (ge.Name) || ge.Name == "Liu Bei" || ge.Name == "Sun Qian" || ge.Name == "Jian Yong")
				.ToList ();
			// Only Liu Bei and Sun Qian are placed in Nanpi under Liu Bei. Jian Yong marches with
			// the column but is not placed here.
			generalNames = new string[] { "Liu Bei", "Sun Qian" };
			GeneralManager.SetGeneralsCityData (generalNames, "Nanpi", "Liu Bei");
			Travel travel = GameAI.StartOneTravel (generalDataList, "Ye", 2000, 2000, true, eventID);
				travel.Owner = "Yuan Shao";
				travel.OwnerFlag = "Commander";
				travel.OnTravelArrivedEventId = "袁绍军到达邺";
			#endregion
			#region "孙策攻吴"
			// Wu must exist in CityDataList. Its Money is set to 200 and its strategy to
			// ToDefendTheCity before Sun Ce's column is sent there.
			CityData cityData = Session.Singleton.GameDataExpand.CityDataList
				.FirstOrDefault (cd => cd.Name == "Wu");
			cityData.Money = 200;
			cityData.CityDefenceStrategy = CityDefenceStrategy.ToDefendTheCity;
			// Reads Changsha's GeneralDataList rather than OwnGeneralDataList. Every general in it
			// is switched to Emperor Sun Ce with 1000 soldiers.
			generalDataList = Session.Singleton.GameDataExpand.CityDataList
				.FirstOrDefault (cd => cd.Name == "Changsha")
				.GeneralDataList;
			generalDataList.ForEach (ge =>
			{
				ge.SoldierNumber = 1000;
				ge.Emperor = "Sun Ce";
			});
			Travel sunTravel = GameAI.StartOneTravel (generalDataList, "Wu", 3000, 3000, false, eventID);
				sunTravel.OwnerFlag = "Sun Quan";
				sunTravel.OnTravelArrivedEventId = "孙策攻下吴";
			#endregion
		}
		#endregion

		#region "曹操军到洛阳,,Editor"
		/// <summary>
		/// 曹操军往洛阳
		/// </summary>
		public static void ReplayFromInitial_CaoCaoToLuoyang(string eventID)
		{
			string[] generalNames = new string[] { "Cao Cao", "Cao Ren", "Xu Chu", "Zhang Liao", "Xiahou Chun", "Cheng Yu", "Guan Yu" };
			GeneralManager.SetGeneralsCityData (generalNames, "Xuchang", "Cao Cao");
			List<GeneralData> generalDataList = Session.Singleton.GameDataExpand.GeneralDataList
				.Where (ge => generalNames.Contains (ge.Name))
				.ToList ();
			// The arrival event id is set directly on the returned Travel instead of through a
			// local variable.
			GameAI.StartOneTravel (generalDataList, "Luoyang", 2000, 2000, true, eventID)
				.OnTravelArrivedEventId = "曹操军到洛阳";
		}
		#endregion

		#region "颜良不敌关羽,,Editor"
		/// <summary>
		/// 颜良攻洛阳，夏侯淳攻邺
		/// </summary>
		public static void ReplayFromInitial_YanLiangAgainstGuanYu(string eventID)
		{
			#region "颜良出兵"
			string[] generalNames = new string[] { "Yan Liang", "Zhang He" };
			List<GeneralData> yuanGeneralDataList = Session.Singleton.GameDataExpand.GeneralDataList
				.Where (ge => generalNames.Contains (ge.Name))
				.ToList ();
			yuanGeneralDataList.ForEach (ge => ge.SoldierNumber = 1000);
			// BrainMan is set to an empty string, leaving Yan Liang as Captain and Zhang He as
			// SubCaptain.
			Travel travel = GameAI.StartOneTravel (yuanGeneralDataList, "Luoyang", 2000, 2000, true, eventID);
				travel.Captain = "Yan Liang";
				travel.BrainMan = "";
				travel.SubCaptain = "Zhang He";
				travel.OnTravelArrivedEventId = "颜良不敌关羽";
			#endregion
			#region "夏侯淳出兵"
			// A second, independent column starts in the same call: Xiahou Chun and Xu Chu go to
			// Ye with 600 soldiers each, while Yan Liang's pair heads to Luoyang with 1000 each.
			generalNames = new string[] { "Xiahou Chun", "Xu Chu" };
			List<GeneralData> caoGeneralDataList = Session.Singleton.GameDataExpand.GeneralDataList
				.Where (ge => generalNames.Contains (ge.Name))
				.ToList ();
			caoGeneralDataList.ForEach (ge => ge.SoldierNumber = 600);
			GameAI.StartOneTravel (caoGeneralDataList, "Ye", 2000, 2000, true, eventID)
				.OnTravelArrivedEventId = "夏侯淳不敌颜良";
			#endregion
		}
		#endregion

		#region "关羽辞曹,,Editor"
		/// <summary>
		/// 关羽辞别曹操
		/// </summary>
		public static void ReplayFromInitial_GuanYuLeaveCaoCao(string eventID)
		{
			#region "显示对白"
			// The dialogue and speaker arrays are paired by index, seven lines to seven names, so
			// adding a line needs a matching speaker.
			ActionManager.PerformPopUpPanel (new PopUpPanel
				(
					ShowScenePicType.GuanGongChuZheng,
					new string[]
					{
						"云长且慢行！丞相知兄远行，欲来相送，特先使我请住台驾，别无他意。",
						"云长……何行太速啊？",
						"今故主在河北，不由某不急去。累次造府，不得参见，故拜书告辞，挂金封印，纳还丞相。望丞相勿忘昔日之言。",
						"吾欲取信於天下，安肯有负前言。恐将军途中乏用，特具路资相送。",
						"累蒙恩赐，尚有余资，丞相可留此黄金以赏将士。",
						"云长天下义士，恨吾福薄，不得相留。此乃锦袍一领，略表寸心。",
						"蒙丞相赐袍，异日更得相会……以此拜别丞相！"
					},
					new string[] { "Zhang Liao", "Cao Cao", "Guan Yu", "Cao Cao", "Guan Yu", "Cao Cao", "Guan Yu" },
					default(int?),
					default(string[])
				));
			#endregion
			// The Pingyuan march is started through a SeasonTask after the panel is requested, and
			// the same eventID is passed on.
			new SeasonTask (() => ReplayFromInitial_GuanYuToPingyuan (eventID)).Start ();
		}
		#endregion

		#region "关羽到达平原,,Editor"
		/// <summary>
		/// 关羽往平原
		/// </summary>
		public static void ReplayFromInitial_GuanYuToPingyuan(string eventID)
		{
			string[] generalNames = new string[] { "Guan Yu" };
			List<GeneralData> generalDataList = Session.Singleton.GameDataExpand.GeneralDataList
				.Where (ge => generalNames.Contains (ge.Name))
				.ToList ();
			// Guan Yu's Emperor is set to Liu Bei and his soldiers to 1000 before the travel is
			// started with the list.
			generalDataList.ForEach (ge =>
			{
				ge.SoldierNumber = 1000;
				ge.Emperor = "Liu Bei";
			});
			Travel travel = GameAI.StartOneTravel (generalDataList, "Pingyuan", 2000, 2000, true, eventID);
				travel.Owner = "Liu Bei";
				travel.OwnerFlag = "Liu Bei";
				travel.EntryNotOwnCity = true;
				travel.CannotControl = true;
				travel.OnTravelArrivedEventId = "关羽到达平原";
		}
		#endregion

		#region "刘备离袁绍返回平原,,Editor"
		/// <summary>
		/// 刘备离袁绍返回平原
		/// </summary>
		public static void ReplayFromInitial_LiuBeiLeaveYuanShao(string eventID)
		{
			string[] generalNames = new string[] { "Liu Bei", "Sun Qian", "Jian Yong" };
			GeneralManager.SetGeneralsCityData (generalNames, "Ye", "Liu Bei");
			List<GeneralData> generalDataList = Session.Singleton.GameDataExpand.GeneralDataList
				.Where (ge => generalNames.Contains (ge.Name))
				.ToList ();
			Travel travel = GameAI.StartOneTravel (generalDataList, "Pingyuan", 2000, 2000, true, eventID);
				travel.Owner = "Liu Bei";
				travel.OwnerFlag = "Liu Bei";
				travel.CannotControl = true;
			generalNames = new string[] { "Guan Yu", "Zhang Fei", "Zhao Yun", "Liao Hua", "Mi Zhu", "Mi Fang", "Guan Ping", "Zhou Cang" };
			GeneralManager.SetGeneralsCityData (generalNames, "Pingyuan", "Liu Bei");
			generalNames = new string[] { "Chen Deng" };
			GeneralManager.SetGeneralsCityData (generalNames, "Xuzhou", "");
				// The arrival event id is set after the other placements, on the travel object
				// created by the StartOneTravel call above.
				travel.OnTravelArrivedEventId = "刘备离袁绍返回平原";
		}
		#endregion

		#region "刘备曹操互征,,Editor"
		/// <summary>
		/// 刘备征谯，曹操征汝南
		/// </summary>
		public static void ReplayFromInitial_LiuBeiAndCaoCaoMarch(string eventID)
		{
			#region "刘备出兵"
			string[] generalNames = new string[] { "Liu Bei", "Guan Yu", "Zhang Fei", "Zhao Yun", "Liu Pi", "Gong Du", "Sun Qian" };
			List<GeneralData> liuGeneralDataList = Session.Singleton.GameDataExpand.GeneralDataList
				.Where (ge => generalNames.Contains (ge.Name))
				.ToList ();
			liuGeneralDataList.ForEach (ge =>
			{
				ge.Emperor = "Liu Bei";
				ge.SoldierNumber = 800;
			});
			// Liu Bei's seven generals are set to Emperor Liu Bei with 800 soldiers each. Their
			// column heads for Qiao and cannot be controlled.
			Travel travel = GameAI.StartOneTravel (liuGeneralDataList, "Qiao", 3000, 3000, true, eventID);
				travel.CannotControl = true;
				travel.OnTravelArrivedEventId = "刘备自征谯途中返回汝南";
			#endregion
			#region "曹操出兵"
			generalNames = new string[] { "Cao Cao", "Xun You", "Cao Ren", "Xu Huang", "Zhang Liao" };
			List<GeneralData> caoGeneralDataList = Session.Singleton.GameDataExpand.GeneralDataList
				.Where (ge => generalNames.Contains (ge.Name))
				.ToList ();
			caoGeneralDataList.ForEach (ge => ge.SoldierNumber = 500);
			// Cao Cao's five generals march on Runan with 500 soldiers each. This travel starts in
			// the same call as Liu Bei's column above.
			GameAI.StartOneTravel (caoGeneralDataList, "Runan", 2000, 2000, true, eventID)
				.OnTravelArrivedEventId = "曹操自征汝南途中返回谯";
			#endregion
		}
		#endregion
	}
}
