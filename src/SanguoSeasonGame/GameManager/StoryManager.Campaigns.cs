/*
 * Scripted story-campaign events, each of which either shows dialogue in a PopUpPanel or directly
 * places generals, sets city stats and launches AI travels. Scenes chain into one another in three
 * ways: through a panel's AfterExiting or Accepted handler, through a SeasonTask, or by
 * subscribing to Session.CurrentGameAI.SeasonEvent and then setting SeasonEventTime. The travels
 * carry string event IDs (OnTravelArrivedEventId, OnBattleFinishedEventId), so later story steps
 * are keyed to arrivals or battle ends. Shared state lives on Session.Singleton.GameDataExpand:
 * selection restrictions, the current section, travel flags and the TravelList, which is read
 * under a lock. The incoming eventID is forwarded unchanged to each StartOneTravel call.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason;
using SanguoSeason.GameDataManager;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;

namespace SanguoSeasonGame.GameManager
{
    public static partial class StoryManager
    {
        //曹操总征兵令，刘备增援关羽
        private static void ShowConscriptionDecree(string eventID)
        {
            // In every panel in this file, the speaker array has as many entries as the line
            // array, matched position by position; keep the counts equal when adding or removing
            // lines.
            var screen = new PopUpPanel(ShowScenePicType.QunShiYiLun,
                new[] {
                    "曹操为统一天下，於几月前发布总征兵令，命各地选十八岁以上精壮男子从军。分屯南皮、洛阳、治中、建业，欲四路进兵。",
                    "孟德出手，果然是大手笔啊！须密切注意建业曹仁军动向……",
                    "主公，前方关羽部队守备可能较为虚弱，不妨派遣援兵增之。",
                    "士元说的是，吾当亲自统兵前往增援。"
                },
                new[] {
                    "Xu Shu",
                    "Liu Bei",
                    "Pang Tong",
                    "Liu Bei"
                }, null, null);
            // The army movements start only after the player closes the panel, and they run inside
            // a SeasonTask instead of directly in the handler.
            screen.AfterExiting += (object sender3, EventArgs e3) =>
            {
                new SeasonTask(() => DeployReinforcementAndCaoCaoArmies(eventID)).Start();
            };
            ActionManager.PerformPopUpPanel(screen);
        }

        /// <summary>
        /// Forces Liu Bei as a selected general and sends him out from Kuaiji with Guan Yu's
        /// existing travel as the target. It then launches four Cao Cao columns (Nanpi to Beiping,
        /// Luoyang to Changan, Hanzhong to Zitong, Jianye to Kuaiji) and places Liu Zhang's group
        /// in Jiangzhou.
        /// </summary>
        private static void DeployReinforcementAndCaoCaoArmies(string eventID)
        {
            Session.Singleton.GameDataExpand.MustSelectGenerals = "Liu Bei";
            var gens = new[] { "Liu Bei" };
            var generals = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList();
            Travel guanYuTravel = null;
            // The search runs under a lock on TravelList, the same way the list is read again in
            // StartChengduRecovery.
            lock (Session.Singleton.GameDataExpand.TravelList)
            {
                guanYuTravel = Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.Generals.Contains("Guan Yu"));
            }
            // Guan Yu's travel found above is passed into the constructor together with Kuaiji for
            // a CityToCamp travel. The generals list holds only Liu Bei.
            var travel = new Travel(TravelCategory.CityToCamp, TravelMode.MainLand,
                Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Kuaiji"),
                null, null, guanYuTravel, Vector2.Zero, 2000, 2000, generals, null, null, null);
            TravelManager.Start(travel);
            // The arrival event ID is assigned after TravelManager.Start has already been called
            // on this travel.
            travel.OnTravelArrivedEventId = "刘备增援关羽";
            // Both Guan Yu's travel and the new reinforcement travel are marked CannotControl.
            guanYuTravel.CannotControl = true;
            travel.CannotControl = true;

            gens = new[] { "Zhang Liao", "Xun You" };
            // The generals are first placed in Nanpi under Cao Cao with 2000 as the fourth
            // argument, so the travel below departs from there.
            GeneralManager.SetGeneralsCityData(gens, "Nanpi", "Cao Cao", 2000);
            // Names are resolved to GeneralData objects for this call, while the later
            // StartOneTravel calls pass the name arrays directly.
            generals = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList();
            GameAI.StartOneTravel(generals, "Beiping", 2000, 2000, true, eventID);
            // Beiping's stats are set right after the column heading there has started.
            CityDataManager.SetCityData("Beiping", 300, 3000, 60, 60, 200);

            gens = new[] { "Cao Cao", "Sima Yi" };
            GeneralManager.SetGeneralsCityData(gens, "Luoyang", "Cao Cao", 2000);
            // The travel returned by StartOneTravel is tagged inline with its arrival event ID.
            GameAI.StartOneTravel(gens, "Changan", 2000, 2000, true, eventID).OnTravelArrivedEventId = "曹操出兵洛阳至长安";
            CityDataManager.SetCityData("Changan", 300, 3000, 60, 60, 200);

            // Hanzhong's owner is switched to Cao Cao before Cao Hong and Guo Jia are placed
            // there.
            Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Hanzhong").Owner = "Cao Cao";
            gens = new[] { "Cao Hong", "Guo Jia" };
            GeneralManager.SetGeneralsCityData(gens, "Hanzhong", "Cao Cao", 2000);
            GameAI.StartOneTravel(gens, "Zitong", 2000, 2000, true, eventID).OnTravelArrivedEventId = "曹操出兵汉中至梓潼";
            CityDataManager.SetCityData("Zitong", 300, 3000, 60, 60, 200);

            // Unlike the other placements in this method, no numeric fourth argument is passed and
            // no travel is started.
            GeneralManager.SetGeneralsCityData(new[] { "Liu Zhang", "Fa Zheng", "Meng Da", "Zhang Song" }, "Jiangzhou", "Liu Zhang");

            gens = new[] { "Cao Ren", "Xiahou Chun", "Zhang He", "Xu Huang" };
            GeneralManager.SetGeneralsCityData(gens, "Jianye", "Cao Cao", 500);
            // The Jianye column gets 500 instead of 2000. It is tagged with
            // OnBattleFinishedEventId, so the follow-up is keyed to a battle ending rather than to
            // an arrival.
            GameAI.StartOneTravel(gens, "Kuaiji", 2000, 2000, true, eventID).OnBattleFinishedEventId = "曹仁与玄德军作战结束";
        }

        //曹操进爵魏公、魏王
        private static void ShowDukeOfWeiPetition(string eventID)
        {
            // A two-step scene: after this petition panel closes, the investiture panel is queued
            // as a season event instead of being shown at once.
            var screen = new PopUpPanel(ShowScenePicType.YingXiongChengWang,
                new[] {
                    "董昭上表请尊操为魏公，加九锡。操深恨荀彧不助己。彧知操有杀己之心，托病前往寿春休养。",
                    "唉……文若才华天下闻，可怜失足在权门。後人休把留侯比，临没无颜见汉君。",
                    "自此之後，曹操兴设学校，延礼文士。於是侍中王粲、杜袭、卫凯、和洽四人，议欲尊曹操为魏王。",
                    "不可。丞相官至魏公，荣加九锡，位已极矣。今又进升王位，於理不可。",
                    "此人欲效荀彧耶！",
                    "……时乎，时乎！会当有变时，任自为之……",
                    "崔炎无礼，腹诽心谤，以其言辞度之可知。收之下狱！",
                    "陛下，今襄平公孙瓒、西凉马腾、江州刘璋、会稽刘备各霸偏远之地，不尊朝廷，当如之何？",
                    "尽在魏公裁处。",
                    "陛下出此言，外人闻之，只道吾欺君也。",
                    "君若肯相辅则幸甚；不尔，愿垂恩相舍。",
                    "嗯？！！！"
                },
                new[] {
                    "Civilian",
                    "Xu Shao",
                    "Civilian",
                    "Xun You",
                    "Cao Cao",
                    "Cui Yan",
                    "Cao Cao",
                    "Cao Cao",
                    "King",
                    "Cao Cao",
                    "King",
                    "Cao Cao"
                }, null, null);
            screen.AfterExiting += (object sender1, EventArgs e1) =>
            {
                // The next scene is deferred by subscribing to SeasonEvent and then setting
                // SeasonEventTime, here 2.5f. The same pattern appears with 3f, 1f and 2f
                // elsewhere in the file.
                Session.CurrentGameAI.SeasonEvent += (object sender2, EventArgs e2) => ShowKingOfWeiInvestiture(eventID);
                Session.CurrentGameAI.SeasonEventTime = 2.5f;
            };
            ActionManager.PerformPopUpPanel(screen);
        }

        private static void ShowKingOfWeiInvestiture(string eventID)
        {
            var screen = new PopUpPanel(ShowScenePicType.YingXiongChengWang,
                new[] {
                    "建安二十一年夏五月，群臣表奏献帝，颂魏公曹操功德，极天际地，伊、周莫及，宜进爵为王。",
                    "献帝即令草诏，册立曹操为魏王。曹操假意上书三辞。诏三报不许，操乃拜命受魏王之爵。",
                    "驾六马，用天子车服礼仪，出警入跸，於邺郡盖魏王宫，议立世子。",
                    "孤欲立後嗣，长子曹丕、三子曹植，当立谁？",
                    "……正有所思，故不能即答耳。",
                    "何所思？",
                    "思袁本初、刘景升父子也。",
                    "哈哈！"
                },
                new[] {
                    "Civilian",
                    "Civilian",
                    "Civilian",
                    "Cao Cao",
                    "Jia Xu",
                    "Cao Cao",
                    "Jia Xu",
                    "Cao Cao"
                }, null, null);
            screen.AfterExiting += (object sender3, EventArgs e3) =>
            {
                new SeasonTask(() =>
                {
                    // Xun Yu and Xun You are moved to Shouchun, which matches the first dialogue
                    // line sending Xun Yu there.
                    GeneralManager.SetGeneralsCityData(new[] { "Xun Yu", "Xun You" }, "Shouchun", "");
                    // These five generals set out for Ye from wherever they currently are, because
                    // no SetGeneralsCityData call places them first.
                    GameAI.StartOneTravel(new[] { "Dong Zhao", "Cao Cao", "Sima Yi", "Hua Xin", "Cui Yan" }, "Ye", 2000, 2000, true, eventID).OnTravelArrivedEventId = "曹操众人抵达邺";
                }).Start();
            };
            ActionManager.PerformPopUpPanel(screen);
        }

        //陈登马謖前往夷洲
        private static void SendChenDengAndMaSuToYizhou(string eventID)
        {
            var gens = new[] { "Chen Deng", "Ma Su" };
            GeneralManager.SetGeneralsCityData(gens, "Wu", "Liu Bei");
            // The names are joined with the "、" separator, the same format used for
            // MustSelectGenerals; keep that separator when editing the list.
            Session.Singleton.GameDataExpand.CanNotSelectGenerals = "Zhuge Liang、Zhao Yun、Lu Su、Sun Shangxiang、Sun Qian、Yi Ji、Chen Deng、Ma Su";
            var travel = GameAI.StartOneTravel(gens, "Yizhou", 2000, 2000, true, eventID);
            // Speed, control lock and arrival event are all set on the travel after StartOneTravel
            // returns it, the same pattern used for Zhuge Liang's journey.
            travel.Speed = 20;
            travel.CannotControl = true;
            travel.OnTravelArrivedEventId = "陈登马謖抵达夷洲";
        }

        //许昌元宵举事
        private static void ShowXuchangUprising(string eventID)
        {
            var screen = new PopUpPanel(ShowScenePicType.BingLinChengXia,
                new[] {
                    "且说耿纪、韦晃二人，各有家僮三四百，预备器械。吉邈兄弟，亦聚三百人口，只推围猎，安排已定。",
                    "马良又召集许昌周围四方豪杰，约期攻入许昌。金禕先期来见王必，言庆元宵之事。",
                    "方今海宇稍安，陛下威震天下；今值元宵令节，不可不放灯火以示太平气象。",
                    "王必然其言，告谕城内居民，尽张灯结彩，庆赏佳节。至正月十五夜，天气晴霽，星月交辉，六街三市，竞放花灯。",
                    "王必与御林诸将在营中饮宴。二更以後，忽闻营中呐喊，人报营後火起，火光乱滚，喊杀连天。急出南门，被耿纪一箭射中肩。",
                    "与此同时，城外豪杰军攻入许昌……城中但闻人叫：“杀尽曹贼，以扶汉室！”"
                },
                new[] {
                    "Civilian",
                    "Civilian",
                    "Jin Yi",
                    "Civilian",
                    "Civilian",
                    "Civilian"
                }, null, null);
            // UprisingAccepted is attached to Accepted, separately from the AfterExiting chain
            // that queues Liu Zhang's campaign.
            screen.Accepted += UprisingAccepted;
            screen.AfterExiting += (object sender1, EventArgs e1) =>
            {
                Session.CurrentGameAI.SeasonEvent += (object sender2, EventArgs e2) => ShowLiuZhangCampaign(eventID);
                Session.CurrentGameAI.SeasonEventTime = 3f;
            };
            ActionManager.PerformPopUpPanel(screen);
        }

        private static void ShowLiuZhangCampaign(string eventID)
        {
            // The camera is moved to the first city matching IsUprisingFocusCity before the panel
            // opens.
            MainGameScreen.Current.SetScreenPos(Session.GameData.CityList.FirstOrDefault(IsUprisingFocusCity).Position);
            var screen = new PopUpPanel(ShowScenePicType.WuJiangZhaoXiang,
                new[] {
                    "今曹洪在成都大肆徵调民众，男子为役，女子为婢，享乐不止……百姓苦不堪言，主公不如乘此机会收复成都？",
                    "孝直所言正是！汝可与孟达等将领兵两万前往攻之，解救百姓！"
                },
                new[] {
                    "Fa Zheng",
                    "Liu Zhang"
                }, null, null);
            // Closing the panel directly starts the Chengdu recovery, with no season delay.
            screen.AfterExiting += (object sender3, EventArgs e3) => StartChengduRecovery(eventID);
            ActionManager.PerformPopUpPanel(screen);
        }

        /// <summary>
        /// Launches Liu Zhang's force from Jiangzhou to Chengdu, then queues a season event that
        /// forces Guan Yu's travel to arrive at Wu, focuses on Jianye and shows the strategy
        /// dialogue. Closing that dialogue moves the story to the Jianye section.
        /// </summary>
        private static void StartChengduRecovery(string eventID)
        {
            var gens = new[] { "Fa Zheng", "Meng Da", "Huang Quan" };
            GeneralManager.SetGeneralsCityData(gens, "Jiangzhou", "Liu Zhang", 1500);
            GameAI.StartOneTravel(gens, "Chengdu", 2000, 2000, true, eventID).OnTravelArrivedEventId = "刘璋军收复成都";
            CityDataManager.SetCityData("Chengdu", 300, 3000, 60, 60, 1000);
            Session.CurrentGameAI.SeasonEvent += (object sender4, EventArgs e4) =>
            {
                lock (Session.Singleton.GameDataExpand.TravelList)
                {
                    // TravelManager.Arrived ends Guan Yu's travel at Wu immediately, which fits
                    // the dialogue line saying Guan, Zhang and others have already reached Wu.
                    TravelManager.Arrived(Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.Generals.Contains("Guan Yu")), "Wu");
                }
                MainGameScreen.Current.SetScreenPos(Session.GameData.CityList.FirstOrDefault(cd => cd.English == "Jianye").Position);
                var screen = new PopUpPanel(ShowScenePicType.WuJiangZhaoXiang,
                    new[] {
                        "主公，大事谐矣！马良与许昌金禕、耿纪、韦晃等将准备正月十五约期举事，当可成功！另西川刘璋准备进取成都，遣使来告知。",
                        "此两军并发，当可使曹操焦头烂额，吾当为孟德老兄分忧也！我欲进兵建业，使曹操首尾不得相顾，两位军师以为如何？",
                        "此天赐良机，不可失也……前几日关、张等几位将军已来吴城，主公可速与众将进兵建业！",
                        "是啊……该兵发建业了。"
                    },
                    new[] {
                        "Xu Shu",
                        "Liu Bei",
                        "Pang Tong",
                        "Liu Bei"
                    }, null, null);
                screen.AfterExiting += (object sender5, EventArgs e5) =>
                {
                    Session.Singleton.GameDataExpand.CurrentSection = "第五节 光复建业议";
                    // "Jianye" is appended to the existing CanBeTravelled string rather than
                    // replacing its contents.
                    Session.Singleton.GameDataExpand.CanBeTravelled += "Jianye";
                    // This assignment replaces the earlier "Liu Bei" requirement with five
                    // required generals.
                    Session.Singleton.GameDataExpand.MustSelectGenerals = "Liu Bei、Pang Tong、Xu Shu、Guan Yu、Zhang Fei";
                };
                ActionManager.PerformPopUpPanel(screen);
            };
            // SeasonEventTime is set after the handler is subscribed, the same order used in every
            // deferred scene in this file.
            Session.CurrentGameAI.SeasonEventTime = 3f;
        }

        //诸葛孔明自夷洲至建业
        private static void StartZhugeLiangJourney(string eventID)
        {
            // The placement and travel are created inside a SeasonTask rather than in the caller's
            // context.
            new SeasonTask(() =>
            {
                var gens = new[] { "Zhuge Liang", "Zhao Yun" };
                GeneralManager.SetGeneralsCityData(gens, "Yizhou", "Liu Bei");
                var travel = GameAI.StartOneTravel(gens, "Jianye", 2000, 2000, true, eventID);
                travel.OnTravelArrivedEventId = "诸葛孔明自夷洲至建业";
                travel.CannotControl = true;
                travel.Speed = 20;
            }).Start();
        }

        //玄德与夏侯淳江陵之战
        private static void StartJianglingBattle(string eventID)
        {
            // Both sides travel the same three-city route in opposite directions (Jiangling,
            // Wuling, Jiangzhou and the reverse). In each case the Channel replaces the route
            // StartOneTravel produced, and Distance is recomputed from the new Channel.
            var gens = new[] { "Xiahou Chun", "Li Dian", "Mao Jie", "Yue Jin" };
            GeneralManager.SetGeneralsCityData(gens, "Jiangling", "Cao Cao", 1000);
            var caoTravel = GameAI.StartOneTravel(gens, "Jiangzhou", 2000, 2000, true, eventID);
            caoTravel.Channel = TravelLineManager.GetTravelCityLineList(new[] { "Jiangling", "Wuling", "Jiangzhou" }).ToArray();
            // Distance must be recomputed whenever Channel is replaced, so that it matches the new
            // city lines.
            caoTravel.Distance = CityLineManager.SumDistance(caoTravel.Channel);
            caoTravel.Index = 25;
            // Liu Bei's side is every general in Jiangzhou whose Emperor is "Liu Bei", and each of
            // them is set to 700 soldiers before departing.
            var liuGenerals = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Jiangzhou")
                .GeneralDataList.Where(ge => ge.Emperor == "Liu Bei").ToList();
            liuGenerals.ForEach(ge => ge.SoldierNumber = 700);
            var liuTravel = GameAI.StartOneTravel(liuGenerals, "Jiangling", 2000, 2000, true, eventID);
            // Owner and OwnerFlag are set explicitly on this travel, unlike on the Cao Cao side.
            liuTravel.Owner = "Liu Bei";
            liuTravel.OwnerFlag = "Liu Bei";
            // This travel carries both a battle-finished ID and an arrival ID, so either outcome
            // has its own follow-up event.
            liuTravel.OnBattleFinishedEventId = "玄德与夏侯淳江陵之战结束";
            liuTravel.OnTravelArrivedEventId = "玄德战败夏侯淳抵达江陵";
            liuTravel.CannotControl = true;
            liuTravel.Index = 15;
            liuTravel.Channel = TravelLineManager.GetTravelCityLineList(new[] { "Jiangzhou", "Wuling", "Jiangling" }).ToArray();
            liuTravel.Distance = CityLineManager.SumDistance(liuTravel.Channel);
        }

        //曹操军攻许昌
        private static void StartCaoCaoAttackOnXuchang(string eventID)
        {
            // Clears the current section and enables CheckCityTravelBattle and CanUseSkill before
            // the assault on Xuchang.
            Session.Singleton.GameDataExpand.CurrentSection = "";
            Session.Singleton.GameDataExpand.CheckCityTravelBattle = true;
            Session.Singleton.GameDataExpand.CanUseSkill = true;
            var gens = new[] { "Cao Cao", "Sima Yi", "Zhang He", "Xiahou Chun", "Xu Chu", "Guo Huai" };
            GeneralManager.SetGeneralsCityData(gens, "Ye", "Cao Cao", 2000);
            // Xuchang's stats are set before the travel starts, the reverse of the order used for
            // the target cities in DeployReinforcementAndCaoCaoArmies.
            CityDataManager.SetCityData("Xuchang", 2000, 5000, 70, 70, 380);
            var travel = GameAI.StartOneTravel(gens, "Xuchang", 2000, 2000, true, eventID);
            travel.Speed = 20;
            travel.OnTravelArrivedEventId = "曹操军攻下许昌";
        }

        //诸侯各自进兵
        private static void StartWarlordsAdvance(string eventID)
        {
            // Four warlord columns start at once. Zitong, Tianshui and Beiping get new stats, and
            // the two columns bound for Yongan and Beiping get no arrival event.
            var liuZhangGens = new[] { "Liu Zhang", "Fa Zheng", "Meng Da", "Huang Quan" };
            GeneralManager.SetGeneralsCityData(liuZhangGens, "Chengdu", "Liu Zhang", 2000);
            GameAI.StartOneTravel(liuZhangGens, "Zitong", 2000, 2000, true, eventID).OnTravelArrivedEventId = "刘璋军攻下梓潼";
            CityDataManager.SetCityData("Zitong", 2000, 6000, 60, 60, 800);

            var jiangzhouGens = new[] { "Yan Yan", "Qiao Zhou" };
            GeneralManager.SetGeneralsCityData(jiangzhouGens, "Jiangzhou", "Liu Zhang", 1000);
            GameAI.StartOneTravel(jiangzhouGens, "Yongan", 2000, 2000, true, eventID);

            var maTengGens = new[] { "Ma Teng", "Ma Chao", "Ma Dai", "Pang De" };
            GeneralManager.SetGeneralsCityData(maTengGens, "Xiliang", "Ma Teng", 2000);
            GameAI.StartOneTravel(maTengGens, "Tianshui", 2000, 2000, true, eventID).OnTravelArrivedEventId = "马腾军攻下天水";
            CityDataManager.SetCityData("Tianshui", 2000, 6000, 60, 60, 600);

            var gongsunGens = new[] { "Gongsun Zan", "Guan Jing" };
            GeneralManager.SetGeneralsCityData(gongsunGens, "Xiangping", "Gongsun Zan", 600);
            GameAI.StartOneTravel(gongsunGens, "Beiping", 2000, 2000, true, eventID);
            CityDataManager.SetCityData("Beiping", 6000, 10000, 80, 80, 3500);
        }

        //老者评玄德之论
        private static void ShowElderVerdict(Func<string> choice)
        {
            // The choice delegate is called inside the handler, so it reads the player's answer
            // when the season event fires, not when this method runs.
            Session.CurrentGameAI.SeasonEvent += (object sender3, EventArgs e3) =>
            {
                // Only the exact string "劫富济贫" gives the critical reply; any other return value
                // gives the approving one.
                var message = choice() == "劫富济贫"
                    ? "玄德谬矣，此论不似出自君之口啊。正所谓公道自在人心，富民亦为百姓，岂可夺民之产？更不可随意加以侵吞百姓之罪名。"
                    : "嗯，玄德持论甚正。不必劫富，当然还可济贫，均富之论也。玄德真一代明主也。";
                var screen = new PopUpPanel(ShowScenePicType.JiuJiaChangQu, new[] { message }, new[] { "Old Man" }, null, null);
                ActionManager.PerformPopUpPanel(screen);
            };
            Session.CurrentGameAI.SeasonEventTime = 1f;
        }

        //铁匠铺老板之答
        private static void ShowBlacksmithAnswer(Func<string> choice)
        {
            // Unlike ShowElderVerdict, the choice is read right away, and only an exact match on
            // "同意收下" gives the acceptance reply.
            var message = choice() == "同意收下"
                ? "多谢将军，从此愿追随左右，殚精竭虑，改进利器，整备军需，直至天下太平！"
                : "也好，待平定黄巾之後，再追随将军，亦为幸事！";
            var screen = new PopUpPanel(ShowScenePicType.JiuJiaChangQu, new[] { message }, new[] { "Blacksmith Shop Boss" }, null, null);
            ActionManager.PerformPopUpPanel(screen);
        }

        //离开城池画面
        private static void LeaveCityView(PopUpPanel screen1, EventHandler<EventArgs> seasonEvent)
        {
            // The given panel is closed before anything else happens.
            screen1.Exit();
            var cityView = CityViewScreen.Current;
            // The seasonEvent handler is registered only if a CityViewScreen is current; otherwise
            // the city view is not exited and seasonEvent is never subscribed.
            if (cityView != null)
            {
                cityView.ExitScreen();
                Session.CurrentGameAI.SeasonEvent += seasonEvent;
                Session.CurrentGameAI.SeasonEventTime = 2f;
            }
        }

        //管亥起兵
        private static void ShowGuanHaiUprising(EventHandler<EventArgs> accepted)
        {
            var screen = new PopUpPanel(ShowScenePicType.HuangJinQiYi,
                new[] {
                    "苍天已死，黄天当立，岁在甲子，天下大吉。",
                    "今张天师虽已羽化升仙，然我管亥犹在，诸位随我起军！"
                },
                new[] {
                    "Guan Hai",
                    "Guan Hai"
                }, null, null);
            // The caller's handler decides what follows once the player accepts this panel.
            screen.Accepted += accepted;
            ActionManager.PerformPopUpPanel(screen);
        }
    }
}
