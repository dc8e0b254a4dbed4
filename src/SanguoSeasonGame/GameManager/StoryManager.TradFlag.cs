/*
 * Scripts two story events by rewriting the shared game state in Session.Singleton.GameDataExpand.
 * StoryTradFlag15 changes city owners, places named generals in cities, gives each group fixed
 * soldiers, morale and health, and starts a Travel for each group with an arrival event ID. It
 * then fortifies Jianye and chains two SeasonEvent handlers. These show dialogue panels and let
 * the armies move in stages. StoryTradFlag16 sends three more groups toward Wu, Changan and
 * Beiping. Names looked up here with Where, or with a pattern-matched FirstOrDefault, are passed
 * over when absent instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GameDataManager;


namespace SanguoSeasonGame.GameManager
{
	public static partial class StoryManager
	{
		#region 传统旗帜 二代交锋
		/// <summary>
		/// Every group is built the same way: place the generals, select their GeneralData by name,
		/// set their stats, start the travel, then override its fields. Each override has to come
		/// after StartOneTravel, because it writes to the Travel object that call returns.
		/// </summary>
		public static void StoryTradFlag15(string eventID)
		{			
			// The `is CityData` pattern skips the assignment when no city has this name, so a
			// missing Yizhou is ignored instead of throwing.
			if (Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault((CityData cd) => { return cd.Name == "Yizhou"; }) is CityData yizhouCityData)
				yizhouCityData.Owner = "";
			string[] caoRenGens = new string[]{ "Guo Jia", "Cao Ren", "Xu Chu", };
			SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(caoRenGens, "Jiangxia", "Cao Cao");
			// Only generals found in GeneralDataList are kept, so a name that doesn't match leaves
			// the group one short without any error.
			List<GeneralData> caoRenGens2 = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => caoRenGens.Contains(ge.Name)).ToList();
			caoRenGens2.ForEach((ge) => { ge.SoldierNumber = 1500; ge.SoldierMorale = 85; ge.Health = 85; });
			Travel caoRenTravel = GameAI.StartOneTravel(caoRenGens2, "Jianye", 2000, 2000, true, eventID);
			caoRenTravel.Index = 15;
			// Each travel is set to Residence right after it is created. The SeasonEvent handlers
			// below later switch them all to Residence again and then move chosen ones to
			// NormalSpeed.
			caoRenTravel.TravelState = TravelState.Residence;
			caoRenTravel.OnTravelArrivedEventId = "曹仁从江夏到建业";
			
			string[] caoCaoGens = new string[]{ "Cao Cao", "Cao Hong", };
			SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(caoCaoGens, "Jiangxia", "Cao Cao");
			List<GeneralData> caoCaoGens2 = Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return caoCaoGens.Contains(ge.Name); }).ToList();
			caoCaoGens2.ForEach((ge) => { ge.SoldierNumber = 3800; ge.SoldierMorale = 85; ge.Health = 85; });
			Travel caoTravel = GameAI.StartOneTravel(caoCaoGens2, "Jianye", 2000, 2000, true, eventID);
			caoTravel.Index = 5;
			caoTravel.TravelState = TravelState.Residence;
			caoTravel.OnTravelArrivedEventId = "曹操从江夏到建业";
			
			string[] zhaoLaoGens = new string[]{ "Zhang Liao", "Cai Mao", "Xu Huang", "Yue Jin", };
			SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(zhaoLaoGens, "Lujiang", "Cao Cao");
			List<GeneralData> zhaoLaoGens2 = Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return zhaoLaoGens.Contains(ge.Name); }).ToList();
			zhaoLaoGens2.ForEach((ge) => { ge.SoldierNumber = 800; ge.SoldierMorale = 85; ge.Health = 85; });
			Travel zhaoLaoTravel = GameAI.StartOneTravel(zhaoLaoGens2, "Jianye", 2000, 2000, true, eventID);
			zhaoLaoTravel.Index = 15;
			zhaoLaoTravel.TravelState = TravelState.Residence;
			zhaoLaoTravel.OnTravelArrivedEventId = "张辽从庐江到建业";
			
			string[] xiaHouChunGens = new string[]{ "Xiahou Chun", "Cheng Yu", };
			SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(xiaHouChunGens, "Lujiang", "Cao Cao");
			List<GeneralData> xiaHouChunGens2 = Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return xiaHouChunGens.Contains(ge.Name); }).ToList();
			xiaHouChunGens2.ForEach((ge) => { ge.SoldierNumber = 1500; ge.SoldierMorale = 80; ge.Health = 85; });
			Travel xiaHouChunTravel = GameAI.StartOneTravel(xiaHouChunGens2, "Jianye", 2000, 2000, true, eventID);
			// The captain, adviser and sub-captain roles for this group are set by hand. The empty
			// SubCaptain clears whatever StartOneTravel may have filled in.
			xiaHouChunTravel.Captain = "Xiahou Chun";
			xiaHouChunTravel.BrainMan = "Cheng Yu";
			xiaHouChunTravel.SubCaptain = "";
			xiaHouChunTravel.Index = 5;
			xiaHouChunTravel.TravelState = TravelState.Residence;
			xiaHouChunTravel.OnTravelArrivedEventId = "夏侯淳从庐江到建业";
			
			// Xuzhou is given to Cao Cao before the next two groups are placed there. Like the
			// other city lookups, it is skipped if the city is absent.
			if (Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault((CityData cd) => { return cd.Name == "Xuzhou"; }) is CityData xuzhouCityData)
				xuzhouCityData.Owner = "Cao Cao";
			string[] zhangHeGens = new string[]{ "Zhang He", "Sima Yi", "Guo Huai", "Xu Chu", };
			SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(zhangHeGens, "Xuzhou", "Cao Cao");
			List<GeneralData> zhangHeGens2 = Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return zhangHeGens.Contains(ge.Name); }).ToList();
			zhangHeGens2.ForEach((ge) => { ge.SoldierNumber = 1000; ge.SoldierMorale = 85; ge.Health = 85; });
			// The travel is started with Beihai as its destination. The next lines then replace
			// its target and route with a path from Xuzhou through EstuaryOfChangjiang to Jianye.
			Travel zhangHeTravel = GameAI.StartOneTravel(zhangHeGens2, "Beihai", 2000, 2000, true, eventID);
			zhangHeTravel.TargetCity = "Jianye";
			zhangHeTravel.Channel = TravelLineManager.GetTravelCityLineList("Xuzhou", "EstuaryOfChangjiang", "Jianye").ToArray();
			// Distance is recomputed from the new Channel, so Channel must be assigned first.
			// Otherwise Distance would still describe the route StartOneTravel built.
			zhangHeTravel.Distance = zhangHeTravel.Channel.SumDistance();
			zhangHeTravel.Index = 140;
			zhangHeTravel.TravelState = TravelState.Residence;
			zhangHeTravel.OnTravelArrivedEventId = "张郃从徐州到建业";
			
			string[] liDianGens = new string[]{ "Li Dian", "Yu Jin", };
			SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(liDianGens, "Xuzhou", "Cao Cao");
			List<GeneralData> liDianGens2 = Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return liDianGens.Contains(ge.Name); }).ToList();
			liDianGens2.ForEach((ge) => { ge.SoldierNumber = 1000; ge.SoldierMorale = 85; ge.Health = 85; });
			Travel liDianTravel = GameAI.StartOneTravel(liDianGens2, "Beihai", 2000, 2000, true, eventID);
			liDianTravel.TargetCity = "Jianye";
			liDianTravel.Channel = TravelLineManager.GetTravelCityLineList("Xuzhou", "EstuaryOfChangjiang", "Jianye").ToArray();
			liDianTravel.Distance = liDianTravel.Channel.SumDistance();
			liDianTravel.Index = 100;
			liDianTravel.TravelState = TravelState.Residence;
			liDianTravel.OnTravelArrivedEventId = "李典从徐州到建业";
			
			// Wei Yan and Sun ShangXiang are placed in Jianye under Liu Bei. Only Sun ShangXiang
			// joins the travel below; Wei Yan is later sent with Guan Yu in StoryTradFlag16.
			SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(new string[]{ "Wei Yan", "Sun ShangXiang" }, "Jianye", "Liu Bei");
			string[] xuanDeGens = new string[]{ "Liu Bei", "Pang Tong", "Zhang Fei", "Zhuge Liang", "Sun ShangXiang", };
			List<GeneralData> xuanDeGens2 = Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return xuanDeGens.Contains(ge.Name); }).ToList();
			xuanDeGens2.ForEach((ge) => { ge.SoldierNumber = 800; ge.SoldierMorale = 80; ge.Health = 80; });
			Travel xuandeTravel = GameAI.StartOneTravel(xuanDeGens2, "Kuaiji", 2000, 2000, true, eventID);
			xuandeTravel.TravelState = TravelState.Residence;
			// The destination is already Kuaiji, but the route is still replaced so that it runs
			// through EstuaryOfChangjiang. Distance is then summed from that route.
			xuandeTravel.Channel = TravelLineManager.GetTravelCityLineList("Jianye", "EstuaryOfChangjiang", "Kuaiji").ToArray();
			xuandeTravel.Distance = xuandeTravel.Channel.SumDistance();
			xuandeTravel.Owner = "Liu Bei";
			xuandeTravel.OwnerFlag = "Liu Bei";
			// CannotControl is set on both of Liu Bei's travels here. OnBattleFinishedEventId is
			// set only on this one.
			xuandeTravel.CannotControl = true;
			xuandeTravel.Index = 16;
			xuandeTravel.OnTravelArrivedEventId = "玄德领兵至会稽";
			xuandeTravel.OnBattleFinishedEventId = "玄德与张郃部队战役结束";
			
			string[] guanYuGens = new string[]{ "Guan Yu", "Xu Shu", "Guan Ping", "Liao Hua", };
			SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(guanYuGens, "Jianye", "Liu Bei");
			List<GeneralData> guanYuGens2 = Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return guanYuGens.Contains(ge.Name); }).ToList();
			guanYuGens2.ForEach((ge) => { ge.SoldierNumber = 800; ge.SoldierMorale = 80; ge.Health = 80; });
			Travel guanyuTravel = GameAI.StartOneTravel(guanYuGens2, "Kuaiji", 2000, 2000, true, eventID);
			// The same Channel array is shared, not copied. Any later change to the elements of
			// one travel's route also shows up in the other.
			guanyuTravel.Channel = xuandeTravel.Channel;
			guanyuTravel.Distance = xuandeTravel.Distance;
			guanyuTravel.CannotControl = true;
			guanyuTravel.Owner = "Liu Bei";
			guanyuTravel.OwnerFlag = "Liu Bei";
			guanyuTravel.Index = 10;
			guanyuTravel.TravelState = TravelState.Residence;
			guanyuTravel.OnTravelArrivedEventId = "关羽领兵至会稽";

			string[] zhouYuGens = new string[]{ "Zhou Yu", "Cheng Pu", "Han Dang", "Zhou Tai", };
			// This call uses the overload without an owner argument, unlike the other groups.
			SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(zhouYuGens, "Jianye");
			List<GeneralData> zhouYuGens2 = Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return zhouYuGens.Contains(ge.Name); }).ToList();
			zhouYuGens2.ForEach((ge) => { ge.SoldierNumber = 1000; ge.SoldierMorale = 85; ge.Health = 85; });
			Travel zhouyuTravel = GameAI.StartOneTravel(zhouYuGens2, "Lujiang", 2000, 2000, true, eventID);
			zhouyuTravel.Index = 15;
			zhouyuTravel.TravelState = TravelState.Residence;
			zhouyuTravel.OnTravelArrivedEventId = "周瑜从建业到庐江";
			
			string[] qizhufleeGens = new string[]{ "Lu Su", "Gan Ning", "Ding Feng", "Xu Sheng", };
			SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(qizhufleeGens, "Jianye", "Sun Quan");
			List<GeneralData> qizhufleeGens2 = Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return qizhufleeGens.Contains(ge.Name); }).ToList();
			qizhufleeGens2.ForEach((ge) => { ge.SoldierNumber = 800; ge.SoldierMorale = 85; ge.Health = 85; });
			// Unlike the other groups, this travel gets no OnTravelArrivedEventId.
			Travel qizhufleeTravel = GameAI.StartOneTravel(qizhufleeGens2, "Jiangxia", 2000, 2000, true, eventID);
			qizhufleeTravel.Index = 5;
			qizhufleeTravel.TravelState = TravelState.Residence;
			
			// Wu is left without an owner, in the same way as Yizhou above.
			if (Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault((CityData cd) => { return cd.Name == "Wu"; }) is CityData wuCityData)
				wuCityData.Owner = "";

			SanguoSeason.GameObjects.GameDataManager.CityDataManager.SetCityData("Jianye", 600, 3000, 50, 50, 200);
			// The Jianye lookup is not null-checked. The line after it would throw if CityDataList
			// had no Jianye entry.
			var jianyeDataList = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault((CityData cd) => { return cd.Name == "Jianye"; });
			jianyeDataList.CityDefenceStrategy = CityDefenceStrategy.ToDefendTheCity;
			
			CityData jianyeCityData = jianyeDataList;
			// The chained assignment gives foot, bow and cavalry troops the same value of 200.
			jianyeCityData.FootMan = jianyeCityData.BowMan = jianyeCityData.CavalryMan = 200;
			// Every general listed as owned by Jianye is cut to 200 soldiers. This runs after the
			// travels above have been created.
			jianyeDataList.OwnGeneralDataList.ForEach((ge) => { ge.SoldierNumber = 200; });
			
			// The handler is attached before SeasonEventTime is set, so the 3.0f timer below has
			// something to run.
			Session.CurrentGameAI.SeasonEvent += delegate
			{		
				PopUpPanel popUpPanel = new PopUpPanel(
					ShowScenePicType.KongMingJiFeng,
					new string[] { "大哥，今天好大的场面啊！北面黑压压的，全是曹军！", "是啊，此番海战，关系东南一方，我等立足之地，望诸位努力！", "主公，曹军此番出战必有得高人指点，天时，犹其是西北的风向，对我联军极为不利。", "大战在即，已无退路，还请军师多多思索破解之法。" },
					new string[] { "Zhang Fei", "Liu Bei", "Zhuge Liang", "Liu Bei" },
					null,
					null);
				// The second stage starts only when the first panel closes. Nothing moves while
				// the first dialogue is on screen.
				popUpPanel.AfterExiting += delegate
				{
					// The lock holds TravelList's monitor during the whole loop. Other code that
					// also locks TravelList can't add or remove travels while every one of them is
					// forced back to Residence.
					lock (Session.Singleton.GameDataExpand.TravelList)
						Session.Singleton.GameDataExpand.TravelList.ForEach((ta) => { ta.TravelState = TravelState.Residence; });
					
					// A second handler is added from inside the first, with its own 2.0f timer.
					// Staging the events this way keeps the second dialogue from appearing until
					// the first has been closed.
					Session.CurrentGameAI.SeasonEvent += delegate
					{
						PopUpPanel popUpPanel2 = new PopUpPanel(
						    ShowScenePicType.KongMingJiFeng,
						    new string[] { "主公无可忧虑，吾已算得天时、地利，布下四面埋伏，围困建业，踏平东南。", "哈哈，今我有司马仲达相助，何惧孙权之周瑜、鲁肃，刘备之卧龙、凤雏乎！" },
						    new string[] { "Sima Yi", "Cao Cao" },
						    null,
						    null);
						popUpPanel2.AfterExiting += delegate
						{
						};
						// AfterExiting on this panel is empty. The travels are released in the
						// code right after PerformPopUpPanel returns, not when the panel closes.
						ActionManager.PerformPopUpPanel(popUpPanel2);
						// Only travels holding Cao Ren, Zhou Yu, Zhang Liao, Lu Su or Liu Bei move
						// to NormalSpeed. The groups led by Cao Cao, Xiahou Chun, Zhang He, Li
						// Dian and Guan Yu stay in Residence. ToList is needed because ForEach is
						// defined on List, not on IEnumerable.
						lock (Session.Singleton.GameDataExpand.TravelList)
							Session.Singleton.GameDataExpand.TravelList.Where((ta) => { return ta.Generals.Contains("Cao Ren") 
							                                                      	|| ta.Generals.Contains("Zhou Yu")
							                                                      	|| ta.Generals.Contains("Zhang Liao")
							                                                      	|| ta.Generals.Contains("Lu Su")
							                                                      	|| ta.Generals.Contains("Liu Bei"); }).ToList()
							.ForEach((ta) => { ta.TravelState = TravelState.NormalSpeed; });
					};
					Session.CurrentGameAI.SeasonEventTime = 2.0f;
				};
				ActionManager.PerformPopUpPanel(popUpPanel);
			};
			// This starts the countdown for the first handler. The second handler gets its own
			// 2.0f timer only after the first panel has closed.
			Session.CurrentGameAI.SeasonEventTime = 3.0f;
		}
		#endregion
		#region 传统旗帜 米掌门的银河战舰—清扫隐患
		public static void StoryTradFlag16(string eventID)
		{
			var gensGuanYu = new string[] { "Guan Yu", "Liao Hua", "Wei Yan", };
			// Guan Yu's group is not moved with SetGeneralsCityData first, so the travel starts
			// from wherever those generals already are.
			SanguoSeason.GameObjects.GameDataExpand.Travel travelGuanYu =
				SanguoSeason.GameManager.GameAI.StartOneTravel
				(Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return gensGuanYu.Contains(ge.Name); }).ToList(),
				 "Wu", 2000, 2000, true, eventID);
			travelGuanYu.OnTravelArrivedEventId = "关羽行军至吴";	//关羽抵达吴地
			travelGuanYu.CannotControl = true;
			
			var gensMaTeng = new string[] { "Ma Teng", "Ma Chao", "Pang De", };
			// Ma Teng's group is placed in Anding before marching on Changan. Speed is then set to
			// 20 after the travel is created.
			GeneralManager.SetGeneralsCityData(gensMaTeng, "Anding", "Ma Teng");
			SanguoSeason.GameObjects.GameDataExpand.Travel travelMaTeng =
				SanguoSeason.GameManager.GameAI.StartOneTravel
				(Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return gensMaTeng.Contains(ge.Name); }).ToList(),
				 "Changan", 2000, 2000, true, eventID);
			travelMaTeng.OnTravelArrivedEventId = "马腾军攻破长安";	//马腾军攻破长安
			travelMaTeng.Speed = 20;
			
			var gensGongSunZan = new string[] { "Gongsun Zan", "Guan Jing", "Yan Gang", "Tian Kai", };
			// This overload also takes a number, 1500. Xiangping is given to Gongsun Zan right
			// after his generals are placed there.
			GeneralManager.SetGeneralsCityData(gensGongSunZan, "Xiangping", "Gongsun Zan", 1500);
			if (Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault((CityData cd) => { return cd.Name == "Xiangping"; }) is CityData xiangpingCityData)
			    xiangpingCityData.Owner = "Gongsun Zan";
			// Beiping is reset before Gongsun Zan's travel is started toward it. Its speed is also
			// set to 20 afterward.
			SanguoSeason.GameObjects.GameDataManager.CityDataManager.SetCityData("Beiping", 2000, 2000, 60, 60, 500);
			SanguoSeason.GameObjects.GameDataExpand.Travel travelGongSunZan =
				SanguoSeason.GameManager.GameAI.StartOneTravel
				(Session.Singleton.GameDataExpand.GeneralDataList.Where((ge) => { return gensGongSunZan.Contains(ge.Name); }).ToList(),
				 "Beiping", 2000, 2000, true, eventID);
			travelGongSunZan.OnTravelArrivedEventId = "公孙瓒军攻破北平";	//公孙瓒攻破北平
			travelGongSunZan.Speed = 20;
		}
		#endregion
	}
}
