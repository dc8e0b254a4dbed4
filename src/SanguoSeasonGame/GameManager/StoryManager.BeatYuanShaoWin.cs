/*
 * Runs a scripted chain of story events once Yuan Shao is beaten: a task sends two groups of
 * generals toward Jinyang and Nanpi, and the method then registers travel-arrived handlers keyed
 * by event-id strings. Each handler shows dialogue panels whose AfterExiting callbacks start the
 * next travel or season-event hook, and the id set on that travel picks the next handler. The
 * arrivals at Nanpi, Xuchang, Xinye, Xiangyang and Jiangling each drive one step of the chain.
 * Every step reads and changes the shared lists in Session.Singleton.GameDataExpand, locking
 * CountryList and TravelList where it touches them.
 */
using System;
using System.Linq;
using SanguoSeason;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;

namespace SanguoSeasonGame.GameManager
{
    public static partial class StoryManager
    { 
        #region 三分归晋

        /// <summary>
        /// 灭袁绍，取中原
        /// </summary>
        /// <param name="eventID"></param>
        public static void StartBeatYuanShaoWin(string eventID)
        {
            // Sets up the opening moves in a SeasonTask; the handler registrations below are made
            // in the same call, right after Start is called on the task.
            new SeasonTask(() =>
            {
                // Generals are picked by exact match on Name, so a name spelled differently in the
                // data leaves them out of the group.
                var gensJinyang = Session.Singleton.GameDataExpand.GeneralDataList
                    .Where(ge => ge.Name == "Xiahou Chun" || ge.Name == "Xu Huang").ToList();
                // Soldier counts are set on the general objects before StartOneTravel is called
                // with them.
                gensJinyang.ForEach(ge => ge.SoldierNumber = 2000);
                // The returned travel carries the id of its arrival event; an id fires a handler
                // in this method only if it matches a RegisterTravelArrivedEvent string character
                // for character.
                GameAI.StartOneTravel(gensJinyang, "Jinyang", 2000, 2000, true, eventID).OnTravelArrivedEventId = "曹操军攻入晋阳";
                // Jinyang's city figures are overwritten after its travel has been launched.
                CityDataManager.SetCityData("Jinyang", 200, 5000, 60, 60, 200);
                var gensNanpi = Session.Singleton.GameDataExpand.GeneralDataList
                    .Where(ge => ge.Name == "Xu Chu" || ge.Name == "Zhang Liao").ToList();
                gensNanpi.ForEach(ge => ge.SoldierNumber = 2000);
                // The Nanpi travel is kept in a local so its arrival id can be set after the city
                // data call; this arrival starts the rest of the chain.
                var travelNanpi = GameAI.StartOneTravel(gensNanpi, "Nanpi", 2000, 2000, true, eventID);
                CityDataManager.SetCityData("Nanpi", 200, 5000, 60, 60, 200);
                travelNanpi.OnTravelArrivedEventId = "曹操军攻入南皮";
            }).Start();

            RegisterTravelArrivedEvent("曹操军攻入南皮", (sender, e) =>
            {
                // ToList takes a snapshot of Yuan Shao's cities before any owner changes, so
                // reassigning Owner inside ForEach does not change the set being walked.
                Session.Singleton.GameDataExpand.CityDataList.Where(cd => cd.Owner == "Yuan Shao").ToList()
                    .ForEach(cd => cd.Owner = "Cao Cao");
                // The three named generals get empty strings for both city-data arguments.
                GeneralManager.SetGeneralsCityData(new[] { "Yuan Shao", "Shen Pei", "Tian Feng" }, "", "");
                // Removal happens under a lock on CountryList, which serializes it with other code
                // that locks the same list object.
                lock (Session.Singleton.GameDataExpand.CountryList)
                {
                    Session.Singleton.GameDataExpand.CountryList.Remove(
                        Session.Singleton.GameDataExpand.CountryList.FirstOrDefault(c => c.Emperor == "Yuan Shao"));
                }

                // The text array and the speaker array both hold 11 entries, so each line has a
                // name at the same index; keep the two arrays the same length when editing.
                var dialogCenterCounty = new PopUpPanel(ShowScenePicType.QunShiYiLun,
                    new[]
                    {
                        "丞相，今北方既定，当还许都，可早建下江南之策。",
                        "吾有此志久矣。诸君所言，正合吾意。今夜可宿於冀州东角楼上，凭栏仰观天文。",
                        "……南方旺气灿然，恐未可图也。",
                        "以丞相天威，何所不服！",
                        "正看间，忽见一道金光，从地而起，荀攸曰：“此必有宝於地下。”。操下楼令人随光掘之。",
                        "星文方向南中指，金宝旋从北地生。却说曹操於金光处，掘出一铜雀。",
                        "此何兆也？",
                        "昔舜母梦玉雀入怀而生舜。今得铜雀，亦吉祥之兆也。",
                        "操大喜，遂命作高台以庆之。乃即日破土断木，烧瓦磨砖，筑铜雀台於漳河之上。约计一年而工毕。",
                        "若建层台，必立三座：中间高者，名为铜雀；左边一座，名为玉龙；右边一座，名为金凤。更作两条飞桥，横空而上，乃为壮观。",
                        "吾儿所言甚善。他日台成，足可娱吾者矣！"
                    }
                    , new[]
                    {
                        "Cheng Yu","Cao Cao","Cao Cao","Xun You","Civilian","Civilian","Cao Cao","Xun You","Civilian","Cao Zhi","Cao Cao"
                    });
                // The AfterExiting handler is attached before PerformPopUpPanel shows the panel,
                // so it is already in place when the panel closes.
                dialogCenterCounty.AfterExiting += (sender1, e1) =>
                {
                    new SeasonTask(() =>
                    {
                        // The same six names are used twice: SetGeneralsCityData places them in
                        // Ye, and the query below selects those same generals for the travel.
                        var gens = new[] { "Cao Cao", "Xun You", "Xu Huang", "Zhang Liao", "Xiahou Chun", "Xu Chu" };
                        GeneralManager.SetGeneralsCityData(gens, "Ye");
                        // all generals will be moved to Xuchang
                        GameAI.StartOneTravel(
                            Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList(),
                            "Xuchang", 2000, 2000, true, eventID).OnTravelArrivedEventId = "曹操军从邺回到许昌";
                    }).Start();
                };
                ActionManager.PerformPopUpPanel(dialogCenterCounty);
            });

            RegisterTravelArrivedEvent("曹操军从邺回到许昌", (sender, e) =>
            {
                // Screen positions come from Session.GameData.CityList matched on English, while
                // ownership changes use GameDataExpand.CityDataList matched on Name.
                MainGameScreen.Current.SetScreenPos(
                    Session.GameData.CityList.FirstOrDefault(cl => cl.English == "Xuchang").Position);
                // Eight lines and eight speaker names, matched by index.
                var dialogKongRong = new PopUpPanel(ShowScenePicType.WuJiangQingLing, new[]
                    {
                        "启禀丞相，淳遭诸葛亮诡计，用火攻破我军。特来请罪！",
                        "汝自幼用兵，岂不知狭处须防火攻？",
                        "李典、于禁曾言及此，悔之不及！刘备如此猖狂，真腹心之患也，不可不急除。",
                        "吾所虑者，刘备、孙权耳；余皆不足介意，今当乘此时扫平江南。",
                        "今当起大兵五十万，令曹仁、曹洪为第一队，张辽、张郃为第二队，夏侯渊、夏侯淳为第三队，于禁、李典为第四队，吾自领诸将为第五队。",
                        "每队各引兵十万，令许禇为折冲将军，引兵三千为先锋。定於建安十三年秋七月丙午日出师！",
                        "刘备、刘表皆汉室宗亲，不可轻伐；孙权虎踞六郡，且有大江之险，亦不易取，今丞相兴此无义之师，恐失天下之望。",
                        "刘备、刘表、孙权皆逆命之臣，岂容不讨！如有再谏者，必斩。"
                    }, new[]
                    {
                        "Xiahou Chun","Cao Cao","Xiahou Chun","Cao Cao","Cao Cao","Cao Cao","Kong Rong","Cao Cao"
                    });
                // Runs only after the Kong Rong dialogue is dismissed: it hands over Luoyang,
                // moves Kong Rong, then hooks the next scene onto the season event.
                dialogKongRong.AfterExiting += (sender1, e1) =>
                    {
                        // The city is found by Name; setting its Owner does not change its
                        // generals, so each one's Emperor is set separately on the next line.
                        var city = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Luoyang");
                        city.Owner = "Cao Cao";
                        city.GeneralDataList.ForEach(gd => gd.Emperor = "Cao Cao");
                        // Kong Rong's third city-data argument is an empty string, unlike the
                        // Luoyang group below, which gets Cao Cao.
                        GeneralManager.SetGeneralsCityData(new[] { "Kong Rong" }, "Xuchang", "");

                        MainGameScreen.Current.SetScreenPos(
                            Session.GameData.CityList.FirstOrDefault(cl => cl.English == "Xiaopei").Position);
                        // The lambda is added to SeasonEvent, and SeasonEventTime is assigned only
                        // after the subscription has been made.
                        Session.CurrentGameAI.SeasonEvent += (sender2, e2) =>
                            {
                                // Eight text lines paired with eight speakers.
                                var dialogXiaHouYuan = new PopUpPanel(ShowScenePicType.BingLinChengXia, new[]
                                    {
                                        "话说荆州襄阳这边，人报曹操自统大兵来征，刘表不知如何应对，遂一病不起。商议写遗嘱，令玄德辅佐长子刘琦为荆州之主。",
                                        "蔡夫人闻之大怒，关上内门，使蔡瑁、张允二人把住外门。时刘琦在江夏，知父病危，来至荆州探病，方到外门。",
                                        "公子奉父命守江夏，其任至重，今擅离职守，倘东吴兵至，如之奈何？若入见主公，必生怒心，病将转增，非孝也。宜速回。",
                                        "刘琦立於门外，大哭一场，上马仍回江夏。刘表病势危笃，望刘琦不来，至八月戊申日，大叫数声而死。",
                                        "吾父弃世，吾兄现在江夏，更有叔父玄德在新野。汝等立我为主，倘兄与叔兴兵问罪，如何解释？",
                                        "公子之言甚善，今可急发哀书至江夏，请大公子为荆州之主，就命玄德一同理事：北可以敌曹操，南可以拒孙权。此万全之策也。",
                                        "汝何人，敢乱言以逆主公之遗命！",
                                        "汝内外奸谋，假称遗命，废长立幼，眼见荆襄九郡，送於蔡氏之手！故主有灵，必当责汝！"
                                    }, 
                                    new[]
                                        {
                                            "Civilian","Civilian","Cai Mao","Civilian","Liu Cong","Li Gui","Cai Mao","Li Gui"
                                        });
                                dialogXiaHouYuan.AfterExiting += (sender3, e3) =>
                                    {
                                        // Thirteen text lines and thirteen speaker names, matched
                                        // by index.
                                        var dialogXuHuang = new PopUpPanel(ShowScenePicType.QianLiChuanShu, new[]
                                            {
                                                "报……曹操引大军径望襄阳而来。",
                                                "不特曹操兵来为可忧；今大公子在江夏，玄德在新野，我皆未往报丧，若彼兴兵问罪，荆襄危矣。巽有一计，可使荆襄之民，安如泰山。",
                                                "……计将安出？",
                                                "不如将荆襄九郡，献与曹操，操必重待主公也。",
                                                "是何言也！孤受先君之基业，坐尚未稳，岂可便弃之他人？",
                                                "夫逆顺有大体，强弱有定势。今曹操南征北讨，以朝廷为名，主公拒之，其名不顺。",
                                                "且主公新立，外患未宁，内忧将作。荆襄之民，闻曹兵至，未战而胆先寒，安能与之敌哉？",
                                                "诸公善言，非我不从，但以先君之业，一旦弃与他人，恐贻笑於天下耳。",
                                                "曹公兵强将勇，足智多谋；擒吕布於下丕，摧袁绍於官渡，逐刘备於陇右，破乌桓於白狼：枭除荡定者，不可胜计。将军不可迟疑，致生後悔。",
                                                "於是刘琮意决，便写降书，遣人往曹操军前投献。",
                                                "哈哈，不妨待投降书送达丞相之後，另遣宋忠知会刘备一声。",
                                                "……为何派遣宋忠？",
                                                "哈哈，某自有道理，宋忠正为合适。"
                                            },
                                            new[]
                                                {
                                                    "Bodyguard","Fu Yi","Liu Cong","Fu Yi","Liu Cong","Kuai Yue","Kuai Yue","Liu Cong","Wang Can","Civilian","Cai Mao","Liu Cong","Cai Mao"
                                                });
                                        dialogXuHuang.AfterExiting += (sender4, e4) =>
                                            {
                                                // The two name lists share no entries, so Union
                                                // yields all 11 names and places each of them in
                                                // Luoyang under Cao Cao before the two groups are
                                                // split off.
                                                new SeasonTask(() =>
                                                    {
                                                        string[] gens1 = { "Cao Cao", "Cao Ren", "Cao Hong", "Cheng Yu", "Guo Jia", "Xun You" };
                                                        string[] gens2 = { "Xiahou Yuan", "Xiahou Chun", "Yu Jin", "Li Dian", "Liu Hua" };
                                                        GeneralManager.SetGeneralsCityData(gens1.Union(gens2).ToArray(), "Luoyang", "Cao Cao");
                                                        var generals1 = Session.Singleton.GameDataExpand.GeneralDataList
                                                            .Where(ge => gens1.Contains(ge.Name)).ToList();
                                                        // Every general in the first group is set to 600
                                                        // soldiers before its travel starts.
                                                        generals1.ForEach(ge => ge.SoldierNumber = 600);
                                                        var travel1 = GameAI.StartOneTravel(generals1, "Xinye", 2000, 2000, true, eventID);
                                                        var generals2 = Session.Singleton.GameDataExpand.GeneralDataList
                                                            .Where(ge => gens2.Contains(ge.Name)).ToList();
                                                        generals2.ForEach(ge => ge.SoldierNumber = 600);
                                                        var travel2 = GameAI.StartOneTravel(generals2, "Xinye", 2000, 2000, true, eventID);
                                                        // Index is set on the first travel only; the chained
                                                        // assignment on the next line gives both travels a
                                                        // Speed of 18.
                                                        travel1.Index = 15;
                                                        travel1.Speed = travel2.Speed = 18;
                                                        // Only travel1 gets an arrival id, so the Xinye
                                                        // handler is started by the first group alone, and
                                                        // the second group's arrival fires nothing
                                                        // registered here.
                                                        travel1.OnTravelArrivedEventId = "曹操军到达新野";
                                                    }).Start();
                                                MainGameScreen.Current.SetScreenPos(
                                                    Session.GameData.CityList.FirstOrDefault(cl => cl.English == "Jingzhou").Position);
                                                // A named handler is subscribed this time instead of
                                                // a lambda, followed by the same SeasonEventTime
                                                // value of 1f used earlier.
                                                Session.CurrentGameAI.SeasonEvent += OnCaoArmyMarchSouthSeasonEvent;
                                                Session.CurrentGameAI.SeasonEventTime = 1f;
                                            };
                                        ActionManager.PerformPopUpPanel(dialogXuHuang);
                                    };
                                ActionManager.PerformPopUpPanel(dialogXiaHouYuan);
                            };
                        // Set after the season-event lambda is subscribed, in the same order used
                        // later in this method.
                        Session.CurrentGameAI.SeasonEventTime = 1f;
                    };
                ActionManager.PerformPopUpPanel(dialogKongRong);
            });

            // Continues the march from the Xinye arrival: five of the first group's names, all
            // except Xun You, are placed in Xinye and sent on to Xiangyang.
            RegisterTravelArrivedEvent("曹操军到达新野", (sender2, e2) =>
            {
                string[] gens = { "Cao Cao", "Cao Ren", "Cao Hong", "Cheng Yu", "Guo Jia" };
                GeneralManager.SetGeneralsCityData(gens, "Xinye", "Cao Cao");
                // This overload of StartOneTravel takes the name array itself instead of general
                // objects.
                var travel = GameAI.StartOneTravel(gens, "Xiangyang", 2000, 2000, true, eventID);
                // Speed 18 matches the speed given to both travels that led here.
                travel.Speed = 18;
                travel.OnTravelArrivedEventId = "曹操军到达襄阳";
            });

            RegisterTravelArrivedEvent("曹操军到达襄阳", (sender2, e2) =>
            {
                // Eleven text lines paired with eleven speakers.
                var dialogCaoHong = new PopUpPanel(ShowScenePicType.MingShiLunShi, new[]
                    {
                        "曹操进驻襄阳，蔡瑁与张允前往拜见，辞色甚是谄佞。",
                        "荆州军马钱粮，今有多少？",
                        "马军五万，步军十五万，水军八万：共二十八万。钱粮大半在江陵；其余各处，亦足供给一载。",
                        "战船多少？原是何人管领。",
                        "大小战船，共七千余只，原是瑁等二人掌管。",
                        "加蔡瑁为镇南侯、水军大都督，张允为助顺侯、水军副都督。",
                        "多谢丞相！且先告辞……",
                        "蔡瑁，张允乃谄佞之徒，主公何遂加以如此显爵，更教都督水军乎？",
                        "吾岂不识人！止因吾所领北地之众，不习水战，故且权用此二人；待事成之後，别有理会。",
                        "江陵乃荆襄重地，钱粮极广，刘备若据此地，急难动摇。",
                        "此言甚是，孤岂忘之！可选精兵五千铁骑，限一日一夜，赶上刘备，大军陆续随後而进。"
                    },
                    new[]
                        {
                            "Civilian","Cao Cao","Cai Mao","Cao Cao","Zhang Yun","Cao Cao","Cai Mao","Xun You","Cao Cao","Xun You","Cao Cao"
                        });
                dialogCaoHong.AfterExiting += (senderHong, eHong) =>
                    {
                        new SeasonTask(() =>
                            {
                                // Same five names as the Xinye step; the fourth argument to
                                // SetGeneralsCityData is passed only here and is left as given.
                                string[] gens = { "Cao Cao", "Cao Ren", "Cao Hong", "Cheng Yu", "Guo Jia" };
                                GeneralManager.SetGeneralsCityData(gens,
                                    "Xiangyang", "Cao Cao", 600);
                                // The arrival id on this travel leads to the Jiangling handler
                                // below.
                                GameAI.StartOneTravel(gens, "Jiangling", 2000,
                                    2000, true, eventID).OnTravelArrivedEventId = 
                                    "曹操抵达江陵";
                            }).Start();
                    };
                ActionManager.PerformPopUpPanel(dialogCaoHong);
            });

            RegisterTravelArrivedEvent("曹操抵达江陵", (sender, e) =>
            {
                // Only the first travel in Fighting state is looked up, and the lookup runs under
                // the TravelList lock.
                Travel travel = null;
                lock (Session.Singleton.GameDataExpand.TravelList)
                {
                    travel =
                        Session.Singleton.GameDataExpand.TravelList.
                            FirstOrDefault(
                                tl => tl.TravelState == TravelState.Fighting);
                }
                // When no travel is fighting, the state change is skipped and the dialogue still
                // plays.
                if (travel != null)
                {
                    // The state change happens after the lock has been released.
                    travel.TravelState = TravelState.Residence;
                }
                // Fourteen text lines paired with fourteen speaker names.
                var dialogZhaoYun = new PopUpPanel(ShowScenePicType.ZiLongLuoCao, new[]
                {
                    "却说赵云力战四将，曹军一齐拥至。云乃拔青虹剑乱砍，手起处，衣甲平过，备如涌泉。杀退众军将，直透重围。",
                    "曹操在景山顶上，望见一将，所到之处，威不可当，急问左右是谁。",
                    "军中战将可留姓名！",
                    "吾乃常山赵子龙也！",
                    "真虎将也！吾当生致之。如赵云到，不许放冷箭，只要捉活的。",
                    "血染征袍透甲红，当阳谁敢与争锋！古来冲阵扶危主，只有常山赵子龙。",
                    "……翼德援我！",
                    "子龙速行，追兵我自当之。",
                    "却说曹军诸将追赵云至长阪桥，只见张飞倒竖虎须，圆睁环眼，手绰蛇矛，立马桥上，又见桥东树林之後，尘头大起。",
                    "我乃燕人张翼德也！谁敢与我决一死战？",
                    "我向曾闻云长言：翼德於百万军中，取上将之首，如探囊取物。今日相逢，不可轻敌。",
                    "燕人张翼德在此！谁敢来决死战？",
                    "喊声未绝，曹操身边夏侯杰惊得肝胆碎裂，倒撞於马下。操便回马而走。於是诸军众将一齐奔走。",
                    "正是：黄口孺子，怎闻霹靂之声；病体樵夫，难听虎豹之吼。长阪桥头杀气生，横枪立马眼圆睁。一声好似轰雷震，独退曹家百万兵。"
                }, new[]
                {
                    "Civilian","Civilian","Cao Hong","Zhao Yun","Cao Cao","Civilian","Zhao Yun","Zhang Fei","Civilian","Zhang Fei","Cao Cao","Zhang Fei","Civilian","Civilian"
                });
                dialogZhaoYun.AfterExiting += (senderFei, eFei) =>
                {
                    // The next scene waits for a season event after this dialogue closes, and uses
                    // a SeasonEventTime of 1.5f instead of the 1f used elsewhere.
                    Session.CurrentGameAI.SeasonEvent += (senderLi, eLi) =>
                    {
                        // Four lines and four speakers, matched by index.
                        var dialogZhangLiao = new PopUpPanel(ShowScenePicType.ErJiangBingTui, new[]
                        {
                            "丞相休惊，料张飞一人，何足深惧！今急回军杀去，刘备可擒也。",
                            "张飞见曹军一拥而退，不敢追赶，令将桥梁拆断，回马来见玄德，具言断桥一事。",
                            "吾弟勇则勇矣，惜失於计较。曹操多谋，若不断桥，彼恐有埋伏，不敢进兵，今拆断了桥，彼料我无军而怯，必来追赶。",
                            "彼有百万之众，虽涉江汉，可填而过，岂惧一桥之断耶？"
                        }, new[]
                        {
                            "Zhang Liao","Civilian","Liu Bei","Liu Bei"
                        });
                        dialogZhangLiao.AfterExiting += (senderLiao, eLiao) =>
                        {
                            new SeasonTask(() =>
                                {
                                    // Cao Cao's generals form the group that marches from Jiangling
                                    // to Maicheng.
                                    string[] gens = { "Cao Cao", "Cao Ren", "Guo Jia", "Xun You", "Cao Hong", "Cheng Yu" };
                                    // Places the marching group in Jiangling before the travel to
                                    // Maicheng starts.
                                    GeneralManager.SetGeneralsCityData(gens,
                                        "Jiangling");
                                    // No OnTravelArrivedEventId is set on this travel, so none of
                                    // the handlers registered in this method follows it, and the
                                    // chain here ends.
                                    GameAI.StartOneTravel(gens, "Maicheng", 2000, 2000, true, eventID);
                                }).Start();
                        };
                        ActionManager.PerformPopUpPanel(dialogZhangLiao);
                    };
                    Session.CurrentGameAI.SeasonEventTime = 1.5f;
                };
                ActionManager.PerformPopUpPanel(dialogZhaoYun);
            });
        }
        #endregion
    }
}
