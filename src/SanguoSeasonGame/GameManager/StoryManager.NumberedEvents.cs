/*
 * Scripted story steps that move generals between cities and lords, clear city ownership and send
 * groups of generals on travels. Each step calls GameAI.StartOneTravel with the triggering eventID
 * and then adjusts the returned Travel: its leader roles, route, speed, owner, whether it can be
 * controlled, and the event id it carries for arrival. Most steps run alone, but M11_02 finishes
 * by running M11_03. M8_02 and M8_01 first show a dialogue panel and start their follow-up step
 * (M8_03 or M8_07) only after the panel closes.
 */
using System;
using System.Linq;
using SanguoSeason;
using SanguoSeason.GameDataManager;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;

namespace SanguoSeasonGame.GameManager
{
    public static partial class StoryManager
    {
        private static void M15_06(string eventID)
        {
            // Any exception here is reported through SendErrMsg and skips the rest of the step.
            // That includes a city lookup that finds nothing, because FirstOrDefault then returns
            // null and the property write throws.
            try
            {
                // Nine generals are placed in Xiangyang under Liu Biao before anything else, so
                // Liu Qi and Yi Ji are set up there when their travel is created below.
                SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(new string[] { "Liu Qi", "Liu Cong", "Wei Yan", "Liu Biao", "Wen Pin", "Cai Mao", "Yi Ji", "Li Gui", "Fu Yi" }, "Xiangyang", "Liu Biao");
                SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(new string[] { "Zhuge Jin", "Jiang Qin" }, "Jianye", "Sun Quan");
                CityData chaisang = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Chaisang");
                // The city is left without an owner, and each general still listed in it loses its
                // Emperor value too, so none of them keep a lord.
                chaisang.Owner = "";
                chaisang.GeneralDataList.ForEach(ge => ge.Emperor = "");
                CityData jiangling = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Jiangling");
                jiangling.Owner = "";
                jiangling.GeneralDataList.ForEach(ge => ge.Emperor = "");

                // Only Liu Qi and Yi Ji match the filter, so the travel holds at most two
                // generals.
                Travel travel = GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Liu Qi" || ge.Name == "Yi Ji").ToList(),
                    "Jiangxia", 2000, 2000, true, eventID);

                travel.Captain = "Liu Qi";
                travel.BrainMan = "Yi Ji";
                // With just two generals, Liu Qi leads, Yi Ji advises and the sub-captain slot is
                // cleared.
                travel.SubCaptain = "";
            }
            catch (Exception ex)
            {
                SeasonTools.SendErrMsg("刘绮、伊籍往江夏", ex);
            }
        }

        private static void M11_05(string eventID)
        {
            // Sends Liu Bei, Guan Yu and Zhang Fei to Xiangyang. Nothing on the returned travel is
            // changed.
            GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Liu Bei" || ge.Name == "Guan Yu" || ge.Name == "Zhang Fei").ToList(), "Xiangyang", 2000, 2000, true, eventID);
        }

        private static void M11_04(string eventID)
        {
            // Same call as M11_05: the same three generals, target and arguments.
            GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Liu Bei" || ge.Name == "Guan Yu" || ge.Name == "Zhang Fei").ToList(), "Xiangyang", 2000, 2000, true, eventID);
        }

        private static void M11_03(string eventID)
        {
            var gens = new string[] { "Liu Bei", "Guan Yu", "Zhang Fei", "Zhao Yun", "Zhuge Liang", "Xu Shu", "Sun Qian", "Yi Ji" };
            // Where runs inside ToList at once, so the list is built from this array. Reassigning
            // gens afterwards does not change this first group, even though the lambda captures
            // the variable.
            var heads = GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList(), "Jiangling", 5000, 5000, true, eventID);
            heads.OnTravelArrivedEventId = "刘玄德抵达江陵";
            heads.CannotControl = true;
            // Only the first group gets Index 10. The second group keeps whatever Index
            // StartOneTravel gave it.
            heads.Index = 10;

            gens = new string[] { "Jian Yong", "Liao Hua", "Mi Zhu", "Mi Fang", "Guan Ping", "Zhou Cang", "Chen Deng" };
            // The second group uses 3000 instead of 5000 and passes false as the fourth argument,
            // unlike every other call in this file.
            heads = GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList(), "Jiangling", 3000, 3000, false, eventID);
            heads.OnTravelArrivedEventId = "简雍军抵达江陵";
            heads.CannotControl = true;
        }

        private static void M11_02(string eventID)
        {
            // Xiangyang and Jiangling both lose their owner before the march to Jiangling in
            // M11_03 begins.
            Session.Singleton.GameDataExpand.CityDataList.Where(cd => cd.Name == "Xiangyang" || cd.Name == "Jiangling").ToList().ForEach(cd => cd.Owner = "");
            // Liu Biao gets an empty city and lord, which takes him out of any city.
            SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(new string[] { "Liu Biao" }, "", "");
            SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(new string[] { "Yi Ji" }, "Xinye", "Liu Bei");
            // Yi Ji has to be placed in Xinye under Liu Bei before this call, because M11_03
            // includes him in the first group.
            M11_03(eventID);
        }

        private static void M9_03(string eventID)
        {
            Travel travel = GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Zhuge Liang" || ge.Name == "Lu Su").ToList(),
                    "Jianye", 2000, 2000, true, eventID);
            // Replaces the route from StartOneTravel with the fixed path Jiangxia, Lujiang,
            // Jianye.
            travel.Channel = TravelLineManager.GetTravelCityLineList(new string[] { "Jiangxia", "Lujiang", "Jianye" }).ToArray();
            // Distance is summed from Channel, so it must be recomputed after every change to
            // Channel. Otherwise it would still describe the old route.
            travel.Distance = SanguoSeason.GameObjects.GameDataManager.CityLineManager.SumDistance(travel.Channel);
            travel.EntryNotOwnCity = true;
            // Sets a fixed speed of 25, where M8_08 uses 18 and M8_04 uses 20.
            travel.Speed = 25;
            travel.Captain = "Zhuge Liang";
            travel.BrainMan = "";
            travel.SubCaptain = "";
            travel.OnTravelArrivedEventId = "鲁肃孔明往建业";
        }

        private static void M9_01(string eventID)
        {
            var gens = new string[] { "Cao Ren", "Li Dian" };
            // Cao Ren and Li Dian are placed in Runan under Cao Cao first, so their travel starts
            // from there.
            SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(gens, "Runan", "Cao Cao");
            var datas = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList();

            // Each general in both of the first two groups is set to 600 soldiers before its
            // travel is created.
            datas.ForEach(ge => ge.SoldierNumber = 600);
            var heads = SanguoSeason.GameManager.GameAI.StartOneTravel(datas, "Xinye", 2000, 2000, true, eventID);
            heads.Index = 10;
            heads.OnTravelArrivedEventId = "曹仁战败回樊城";

            gens = new string[] { "Liu Bei", "Zhao Yun", "Xu Shu" };
            datas = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList();
            datas.ForEach(ge => ge.SoldierNumber = 600);

            heads = SanguoSeason.GameManager.GameAI.StartOneTravel(datas, "Runan", 2000, 2000, true, eventID);
            heads.Index = 8;
            heads.CannotControl = true;
            // Liu Bei's group is put into the Residence state and cannot be controlled right after
            // it is created.
            heads.TravelState = TravelState.Residence;
            heads.OnTravelArrivedEventId = "玄德得胜回新野";

            gens = new string[] { "Wei Wen", "Zhuge Zhi" };
            SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(gens, "Jianye", "Sun Quan");
            // The travel is created toward Kuaiji. The lines below then change its target and
            // route.
            heads = GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList(), "Kuaiji", 2000, 2000, true, eventID);
            // TargetCity becomes Yizhou, and the route is rebuilt through four stops: Jianye,
            // EstuaryOfChangjiang, Kuaiji, Yizhou. Distance is then recomputed from that Channel.
            heads.TargetCity = "Yizhou";
            heads.Channel = TravelLineManager.GetTravelCityLineList(new string[] { "Jianye", "EstuaryOfChangjiang", "Kuaiji", "Yizhou" }).ToArray();
            heads.Distance = SanguoSeason.GameObjects.GameDataManager.CityLineManager.SumDistance(heads.Channel);
            heads.Index = 0;
            heads.OnTravelArrivedEventId = "孙权派人寻访夷洲";
        }

        private static void M8_08(string eventID)
        {
            var gens = new string[] { "Xiahou Chun", "Li Dian", "Yu Jin" };
            // The three generals are placed in Luoyang under Cao Cao before they set out, each
            // with 600 soldiers.
            SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(gens, "Luoyang", "Cao Cao");
            var datas = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList();
            datas.ForEach(ge => ge.SoldierNumber = 600);
            var heads = GameAI.StartOneTravel(datas, "Xinye", 2000, 2000, true, eventID);
            // All three role slots are filled from the group itself: Xiahou Chun leads, Yu Jin is
            // sub-captain and Li Dian advises.
            heads.Captain = "Xiahou Chun";
            heads.SubCaptain = "Yu Jin";
            heads.BrainMan = "Li Dian";
            heads.OnTravelArrivedEventId = "夏侯淳兵败回宛城";
            heads.Speed = 18;
        }

        private static void M8_07(string eventID)
        {
            var guandi = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Liu Bei" || ge.Name == "Zhao Yun" || ge.Name == "Guan Ping").ToList();
            guandi.ForEach(ge => ge.SoldierNumber = 600);
            // Liu Bei, Zhao Yun and Guan Ping march to Wan with 600 soldiers each. The travel is
            // then put into the Residence state and cannot be controlled.
            var heads = GameAI.StartOneTravel(guandi, "Wan", 2000, 2000, true, eventID);
            heads.Index = 6;
            heads.TravelState = TravelState.Residence;
            heads.CannotControl = true;
            heads.OnTravelArrivedEventId = "玄德孔明得胜回新野";
        }

        private static void M8_05(string eventID)
        {
            string[] gens = new string[] { "Zhou Yu", "Cheng Pu", "Lu Su", "Lu Fan", "Lu Xun" };
            string[] gens2 = new string[] { "Jiang Qin", "Zhou Tai", "Ling Tong", "Pan Zhang", "Taishi Ci", "Lu Meng", "Han Dang", "Huang Gai" };
            // Union joins the two name lists and drops any repeats. All thirteen generals are
            // placed in Jianye under Sun Quan.
            SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(gens.Union(gens2).ToArray(), "Jianye", "Sun Quan");
            // Zhuge Liang joins the first group by name, although he was not reassigned to Jianye
            // above.
            var datas = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name) || ge.Name == "Zhuge Liang").ToList();
            var datas2 = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens2.Contains(ge.Name)).ToList();

            var heads = GameAI.StartOneTravel(datas, "Jiangxia", 2000, 2000, true, eventID);
            heads.OnTravelArrivedEventId = "周瑜赤壁沿岸";
            heads.Captain = "Zhou Yu";
            heads.SubCaptain = "Cheng Pu";
            heads.BrainMan = "Lu Su";
            // Both groups have Owner set to Sun Quan directly on the travel.
            heads.Owner = "Sun Quan";

            heads = SanguoSeason.GameManager.GameAI.StartOneTravel(datas2, "Jiangxia", 2000, 2000, true, eventID);
            heads.OnTravelArrivedEventId = "东吴诸将江船";
            heads.Index = 15;
            heads.Owner = "Sun Quan";
            // The second group travels Jianye, Lujiang, Jiangxia. Distance is recomputed from that
            // route on the next line.
            heads.Channel = TravelLineManager.GetTravelCityLineList(new string[] { "Jianye", "Lujiang", "Jiangxia" }).ToArray();
            heads.Distance = SanguoSeason.GameObjects.GameDataManager.CityLineManager.SumDistance(heads.Channel);
            heads.Captain = "Huang Gai";
            heads.SubCaptain = "Taishi Ci";
            heads.BrainMan = "Lu Meng";
        }

        private static void M8_04(string eventID)
        {
            string[] gens = new string[] { "Mao Jie", "Yu Jin", "Xu Chu", "Xiahou Chun", "Cao Ren" };
            // The five generals are placed in Jiangling under Cao Cao and get 800 soldiers each
            // before they set out for Jiangxia.
            SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(gens, "Jiangling", "Cao Cao");
            var datas = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList();
            datas.ForEach(ge => ge.SoldierNumber = 800);

            var heads = SanguoSeason.GameManager.GameAI.StartOneTravel(datas, "Jiangxia", 2000, 2000, true, eventID);
            heads.OnTravelArrivedEventId = "毛玠于禁出动水军";

            gens = new string[] { "Guo Jia" };
            // This call passes only the city. The three-argument form used elsewhere also names a
            // lord.
            SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(gens, "Xiangyang");
            heads = SanguoSeason.GameManager.GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList(), "Jiangling", 1000, 1000, true, eventID);
            heads.OnTravelArrivedEventId = "郭嘉到达江陵";
            // Guo Jia travels alone with 1000 and 1000, at speed 20.
            heads.Speed = 20;
        }

        private static void M8_03(string eventID)
        {
            string[] gens = new string[] { "Zhang Liao", "Li Dian", "Yue Jin", "Xu Huang" };
            // The city is set to Xinye without a lord, and then the group leaves for Lujiang.
            SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(gens, "Xinye");
            var heads = SanguoSeason.GameManager.GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList(), "Lujiang", 3000, 3000, true, eventID);
            heads.OnTravelArrivedEventId = "张辽部队到达庐江";

            gens = new string[] { "Zhang Zhao", "Ding Feng", "Gan Ning", "Kan Ze", "Sun Xiu 2" };
            // The second list is only placed in Jianye under Sun Quan. No travel is started for
            // them.
            SanguoSeason.GameObjects.GameDataManager.GeneralManager.SetGeneralsCityData(gens, "Jianye", "Sun Quan");
        }

        private static void M8_02(string eventID)
        {
            // The line array and the speaker array line up one to one, with 11 entries each.
            // Adding or removing a line means editing both arrays at the same place.
            var p = new PopUpPanel(ShowScenePicType.MingShiLunShi,
                new string[] { "丞相，今当迅速平定荆襄之地，打击豪强，震摄士人，所取钱粮全用於军需。",
                "可密派细作往来大江南北，重金招募江南降叛之将士，扶持投降派。还可散布谣言，分化孙刘联盟，使其上下离心。",
                "方今孙权军周瑜账下水军有五大精锐部队，为甘宁、韩当、周泰、丁奉、徐盛，应避不与战。",
                "我军优势在陆战，今可派大将前往合肥。直接威胁建业，使其首尾不得相顾。",
                "丞相可坐镇荆州，总督各路兵马，待来年开春之季，迅速寻其薄弱点攻之。",
                "奉孝之议甚是，可依计而行。张辽、李典、乐进，听令！", "在！",
                "汝三人可速回新野，领十万精兵，赶往庐江，虎视建业，听侯征伐！余等且随我坐镇襄阳，以观局势之变。",
                "庐江兵马若嫌不够，可另许江北百姓以重诺，瓜分江南之地。若其不听，可挟迫之。如此，则兵士将大大扩充，且尽皆奋勇向前。",
                "……丞相，如此募兵虽或可取胜，然恐胜之不武，终失百姓之望。", "方今乃统一天下之最好时机，其余事待战後再议！" },
                new string[] { "Guo Jia", "Guo Jia", "Guo Jia", "Guo Jia", "Guo Jia", "Cao Cao", "Zhang Liao",
            "Cao Cao", "Cao Cao", "Cheng Yu", "Cao Cao" });

            // The follow-up waits until the panel closes. Only then is a handler attached to
            // SeasonEvent and SeasonEventTime set to 2.
            p.AfterExiting += (sender, e) =>
            {
                Session.CurrentGameAI.SeasonEvent += (sender1, e1) =>
                {
                    // When SeasonEvent fires, M8_03 runs on a new SeasonTask with the eventID
                    // captured from this step.
                    SeasonTask task = new SeasonTask(() => M8_03(eventID));

                    task.Start();
                };
                Session.CurrentGameAI.SeasonEventTime = 2f;
            };

            ActionManager.PerformPopUpPanel(p);
        }

        private static void M8_01(string eventID)
        {
            // Moves the main screen to the first city accepted by IsStoryFocusCity. If no city
            // matches, FirstOrDefault returns null and reading Position throws.
            MainGameScreen.Current.SetScreenPos(Session.GameData.CityList.FirstOrDefault(IsStoryFocusCity).Position);

            // Seven lines match seven speakers, paired by position.
            var p = new PopUpPanel(ShowScenePicType.QianLiChuanShu,
                new string[] { "启禀主公，曹操差夏侯淳、曹仁率兵三万，杀奔新野来了。",
                "如鱼得水，如鱼得水……此番我倒要看看这水如何应敌。",
                "主公勿虑，此番可用火攻。博望之左有山，名曰豫山；右有林，名曰安林：可以埋伏军马。",
                "云长与翼德可引一千军往豫山埋伏，等彼军至，放过休敌，但看南面火起，可纵兵出击，焚起粮草。",
                "主公与其余诸将可诱敌深入，待其中计时回军掩杀。吾与一班谋士守新野城。",
                "我们都去斯杀，你却在家里坐，好自在！",
                "岂不闻运筹帷幄之中，决胜千里之外？二弟不可违令。", },
                new string[] { "Bodyguard", "Zhang Fei", "Zhuge Liang", "Zhuge Liang", "Zhuge Liang", "Zhang Fei", "Liu Bei" });

            p.AfterExiting += (sender, e) =>
            {
                // Unlike M8_02, the named handler OnStorySeasonEvent is attached and
                // SeasonEventTime is set to 1.5. M8_07 is then started at once instead of waiting
                // for the event.
                Session.CurrentGameAI.SeasonEvent += OnStorySeasonEvent;
                Session.CurrentGameAI.SeasonEventTime = 1.5f;

                SeasonTask task = new SeasonTask(() => M8_07(eventID));

                task.Start();
            };

            ActionManager.PerformPopUpPanel(p);
        }
    }
}
