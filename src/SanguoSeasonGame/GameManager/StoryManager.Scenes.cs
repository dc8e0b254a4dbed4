/*
 * Plays scripted story events as chains of dialogue panels that move generals and change city and
 * faction data. Each method builds a PopUpPanel from a picture type, a line array and a speaker
 * array, then shows it through ActionManager.PerformPopUpPanel. Later steps run only from the
 * panel's Accepted handler. Multi-step scenes subscribe a handler to
 * Session.CurrentGameAI.SeasonEvent and then assign SeasonEventTime, so each stage is armed only
 * after the previous panel is accepted. Army moves are wrapped in SeasonTask objects that call
 * GameAI.StartOneTravel, and each method forwards its eventID to that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SanguoSeason;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;

namespace SanguoSeasonGame.GameManager
{
    /// <summary>
    /// 剧情管理器
    /// </summary>
    public static partial class StoryManager
    {
        /// <summary>
        /// Plays four dialogue scenes in fixed order. Each scene after the first is created inside
        /// a SeasonEvent handler that is attached only when the previous panel is accepted, so
        /// scene 3 can never appear before scene 2 is accepted. The last acceptance moves Lu Bu's
        /// group toward Wan and sets the current section.
        /// </summary>
        public static void CiDongZhuo(string eventID)
        {
            //对话分页面1
            PopUpPanel g_CiDongZhuo1 = new PopUpPanel(ShowScenePicType.CiDongZhuo, new string[] {
                 "千里草，何青青！十日卜，不得生！",
                 "此童谣主何吉凶？",
                 "只是言刘氏灭、董氏兴之意。",
                 "反贼至此，武士何在？快快拿下国贼董卓！",
                 "大胆！吾儿奉先何在？",
                 "有诏讨贼！奉诏讨贼臣董卓，今杀董贼，其余不问！",
                 "还有，助卓为虐者，皆李儒也！速速派人擒之。",
            }, new string[] {
                 "Civilian",
                 "Dong Zhuo",
                 "Civilian",
                 "Wang Yun",
                 "Dong Zhuo",
                 "Lu Bu",
                 "Wang Yun"
            });
            // Accepting the first scene clears the OwnerText label on every city whose
            // City.Occupied is true, then arms the next stage.
            g_CiDongZhuo1.Accepted += (sender1, e1) =>
            {
                //刺杀结束事件
                Session.Singleton.GameDataExpand.CityDataList.Where(cd => cd.City.Occupied == true).ToList().ForEach(cd =>
                {
                    cd.OwnerText = "";
                });

                // The handler is subscribed before SeasonEventTime is assigned on the matching
                // line below. The same subscribe-then-set order repeats at every nesting level.
                Session.CurrentGameAI.SeasonEvent += (sender2, e2) =>
                {
                    //对话分页面2
                    PopUpPanel g_CiDongZhuo2 = new PopUpPanel(ShowScenePicType.CiDongZhuo, new string[] {
                         "正如貂蝉所言，王允本性亦狠。在除掉董卓之後，居功自傲，杀掉了续写汉史之蔡邕。",
                         "一时士大夫闻蔡邕死者，尽为流涕。大汉王朝改革之又一良机失去了。",
                         "司徒，蔡邕旷世逸才，若使续成汉史，诚为盛事。且其孝行素着，若遽杀之，恐失人望。",
                         "昔孝武不杀司马迁，後使作史，遂致谤书流於後世。方今国运衰微，朝政错乱，不可令佞臣执笔。",
                         "善人，国之纪也；制作，国之典也。灭纪废典，岂能久乎？",
                    }, new string[] {
                         "Civilian",
                         "Civilian",
                         "Civilian",
                         "Wang Yun",
                         "Civilian",
                         "Civilian"
                    });
                    g_CiDongZhuo2.Accepted += (sender3, e3) =>
                    {
                        Session.CurrentGameAI.SeasonEvent += (sender4, e4) =>
                        {
                            // The third scene switches to the ShanYeXingJun picture. It is still
                            // built only inside the handler armed by scene 2's acceptance.
                            PopUpPanel g_CiDongZhuo3 = new PopUpPanel(ShowScenePicType.ShanYeXingJun, new string[] {
                                 "咦，诸位将军何往？",
                                 "今王允大赦天下，言独不赦我等四人，故而逃难。",
                                 "诸君若弃军单行，则一亭长能缚君矣。不若诱集陕人并本部军马，杀入长安与董卓报仇。",
                                 "多谢先生指点！徒死无益，诸将能从我反乎？！",
                            }, new string[] {
                                 "Jia Xu",
                                 "General",
                                 "Jia Xu",
                                 "General"
                            });

                            g_CiDongZhuo3.Accepted += (sender5, e5) =>
                            {
                                Session.CurrentGameAI.SeasonEvent += (sender6, e6) =>
                                {
                                    PopUpPanel g_CiDongZhuo4 = new PopUpPanel(ShowScenePicType.PoRuChengMen, new string[] {
                                         "在贾栩的计策下，李傕、郭泗、张济、樊稠四将杀回长安，杀了王允等诸多大臣。",
                                         "吕布难以抵挡大军，出外逃窜，有如丧家之犬。",
                                         "长安城又是一片血雨腥风……後经贾栩尽力保全，朝廷才恢复了些气象。",
                                         "贾栩此人，还真是乱武啊！"
                                    }, new string[] {
                                         "Civilian",
                                         "Civilian",
                                         "Civilian",
                                         "Xu Shao"
                                    });
                                    // Accepting the fourth scene ends the chain: it starts the
                                    // relocation task and sets the section label.
                                    g_CiDongZhuo4.Accepted += (sender7, e7) =>
                                    {
                                        //吕布出逃宛城
                                        SeasonTask taskAfterPuRuChengMen = new SeasonTask(() =>
                                        {
                                            // Dong Zhuo and Li Ru are given an empty city through
                                            // SetGeneralsCityData.
                                            GeneralManager.SetGeneralsCityData(new string[] { "Dong Zhuo", "Li Ru" }, "");

                                            // The filter matches exact names, so any of the three
                                            // names missing from GeneralDataList is silently
                                            // dropped, and the travel gets fewer generals.
                                            List<GeneralData> dongCheng = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge =>
                                                ge.Name == "Lu Bu" || ge.Name == "Chen Gong" || ge.Name == "Zhang Liao").ToList();
                                            // The group is assigned to Changan before
                                            // StartOneTravel, so its city data reads Changan at
                                            // departure.
                                            GeneralManager.SetGeneralsCityData(dongCheng.Select(ge => ge.Name).ToArray(), "Changan");
                                            // The generals' Emperor and the travel's Owner are
                                            // both set to "Lu Bu", which keeps the group and its
                                            // travel under one faction name.
                                            dongCheng.ForEach(ge => ge.Emperor = "Lu Bu");
                                            Travel travel28 = GameAI.StartOneTravel(dongCheng, "Wan",
                                                1000, 1000, true, eventID);
                                            travel28.Owner = "Lu Bu";
                                        });
                                        taskAfterPuRuChengMen.Start();

                                        // The section label is assigned after
                                        // taskAfterPuRuChengMen.Start() returns, inside the same
                                        // Accepted handler.
                                        Session.Singleton.GameDataExpand.CurrentSection = "第十节 平原宫殿议";
                                    };
                                    ActionManager.PerformPopUpPanel(g_CiDongZhuo4);
                                };
                                Session.CurrentGameAI.SeasonEventTime = 2;
                            };
                            ActionManager.PerformPopUpPanel(g_CiDongZhuo3);
                        };
                        Session.CurrentGameAI.SeasonEventTime = 2;
                    };
                    ActionManager.PerformPopUpPanel(g_CiDongZhuo2);
                };
                Session.CurrentGameAI.SeasonEventTime = 2;
            };
            ActionManager.PerformPopUpPanel(g_CiDongZhuo1);
        }

        /// <summary>
        /// Sends Ma Teng's group toward Anding once the first panel is accepted. After a 2.5 wait
        /// it sends Cao Cao's group to Xuzhou and Lu Bu's group to Luoyang.
        /// </summary>
        public static void ErJiangBingXing(string eventID)
        {
            //对话分页面1
            PopUpPanel g_ErJiangBingXing1 = new PopUpPanel(ShowScenePicType.ErJiangBingXing, new string[] {
                 "我大汉天子已成李傕、郭泗等将之人质，今不讨贼，更待何时？！",
                 "愿追随父亲，并力讨贼，起兵勤王！",
            }, new string[] {
                 "Ma Teng",
                 "Ma Chao"
            });
            g_ErJiangBingXing1.Accepted += (sender1, e1) =>
            {
                // The camera is moved to Changan. If no city has that name, FirstOrDefault returns
                // null and the .City access throws.
                MainGameScreen.Current.SetScreenPos(Session.Singleton.GameDataExpand.CityDataList.Where(cd => cd.Name == "Changan").FirstOrDefault().City.Position);

                // Each of the three Ma generals found by name is set to serve Ma Teng and given
                // 800 soldiers before the travel starts.
                SeasonTask task96 = new SeasonTask(() =>
                {
                    List<GeneralData> erJiangBingXing = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge =>
                        ge.Name == "Ma Teng" || ge.Name == "Ma Chao" || ge.Name == "Han Sui").ToList();
                    erJiangBingXing.ForEach(ge => ge.Emperor = "Ma Teng");
                    erJiangBingXing.ForEach(ge => ge.SoldierNumber = 800);
                    GameAI.StartOneTravel(erJiangBingXing, "Anding",
                        1000, 1000, true, eventID);
                });
                task96.Start();

                // Armed only after the first panel is accepted. Both armies in this handler are
                // started from a single SeasonTask, and the handler then sets SeasonEventTime to
                // 2.
                Session.CurrentGameAI.SeasonEvent += (sender2, e2) =>
                {
                    //曹操进兵徐州，吕布赴洛阳
                    SeasonTask task97 = new SeasonTask(() =>
                    {
                        List<GeneralData> caoCao = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge =>
                            ge.Name == "Cao Cao" || ge.Name == "Yu Jin" || ge.Name == "Xiahou Chun" || ge.Name == "Guo Jia").ToList();
                        // Cao Cao's four generals get Emperor "Cao Cao" and 1000 soldiers each.
                        // That is 200 more per general than the 800 given to Ma Teng's group
                        // above.
                        caoCao.ForEach(ge =>
                        {
                            ge.Emperor = "Cao Cao";
                            ge.SoldierNumber = 1000;
                        });
                        GameAI.StartOneTravel(caoCao, "Xuzhou", 1000, 1000, true, eventID);

                        // Lu Bu's group keeps its current Emperor and soldier counts here. It is
                        // also started with false as the fifth argument, where Cao Cao's travel
                        // passes true.
                        List<GeneralData> luBu = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge =>
                            ge.Name == "Lu Bu" || ge.Name == "Chen Gong" || ge.Name == "Zhang Liao").ToList();
                        GameAI.StartOneTravel(luBu, "Luoyang", 1000, 1000, false, eventID);
                    });
                    task97.Start();

                    Session.CurrentGameAI.SeasonEventTime = 2;
                };
                // This stage uses 2.5, while the nested stage above assigns 2.
                Session.CurrentGameAI.SeasonEventTime = 2.5f;
            };
            ActionManager.PerformPopUpPanel(g_ErJiangBingXing1);
        }

        /// <summary>
        /// Moves the emperor's party to Xuchang as soon as it is called, with no dialogue panel,
        /// and releases every city owned by "Han Dynasty".
        /// </summary>
        public static void QuanJiaoWeiYuan(string eventID)
        {
            //曹操奉天子至许昌
            string[] names = new string[] { "Cao Cao", "Xun Yu", "Xiahou Chun", "Dong Cheng", "Dong Zhao", "Yang Biao", "Xu Huang" };
            // One lookup per name keeps the list in the order of names and holds exactly seven
            // entries. A name with no match leaves a null entry rather than being skipped.
            List<GeneralData> genList = names
                .Select(name => Session.Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(ge => ge.Name == name))
                .ToList();

            SeasonTask taskQuanJiaoWeiYuan = new SeasonTask(() =>
            {
                Travel travel86 = GameAI.StartOneTravel(genList, "Xuchang", 1000, 1000, true, eventID);
                // Tags the travel with an arrival event ID string, kept exactly as written.
                travel86.OnTravelArrivedEventId = "曹操奉天子至许昌";
                // EntryNotOwnCity is set so the party can enter Xuchang even though it is not
                // their own city.
                travel86.EntryNotOwnCity = true;

                //汉室城池一并让出
                Session.Singleton.GameDataExpand.CityDataList.Where(cd => cd.Owner == "Han Dynasty").ToList().ForEach(cd => cd.Owner = "");
            });
            taskQuanJiaoWeiYuan.Start();
        }

        /// <summary>
        /// After the first panel is accepted, Lu Bu's group marches on Xuchang. After a wait of 2,
        /// a second panel leads to his withdrawal to Xiapi.
        /// </summary>
        public static void ShouJiangLaiBao(string eventID)
        {
            //对话分页面1
            PopUpPanel g_ShouJiangLaiBao1 = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, new string[] {
                 "报……徐州有战书到！",
                 "拆而观之！",
                 "备自关外得拜君颜，嗣後天各一方，不及趋侍。向者，尊父曹侯，因张闓不仁，以致被害，非陶恭祖之罪也。",
                 "目今黄巾遗孽，扰乱於外；董卓余党，盘踞於内。愿明公先朝廷之急，而後私仇。",
                 "撤徐州之兵，以救国难：则徐州幸甚，天下幸甚！",
                 "气死我也，刘备何人，敢以书来劝我！且中间有讥讽之意！速斩来使，竭力攻城！",
                 "且慢！刘备远来救援，先礼後兵，主公当用好言答之，以慢备心，然後进兵可破城也。",
                 "倒也是，先款留来使，候发回书。",
            }, new string[] {
                 "Civilian",
                 "Cao Cao",
                 "Liu Bei",
                 "Liu Bei",
                 "Liu Bei",
                 "Cao Cao",
                 "Guo Jia",
                 "Cao Cao"
            });
            g_ShouJiangLaiBao1.Accepted += (sender1, e1) =>
            {
                SeasonTask task102 = new SeasonTask(() =>
                {
                    //吕布进攻许昌
                    List<GeneralData> traveller110Generals = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge =>
                        ge.Name == "Lu Bu" || ge.Name == "Chen Gong" || ge.Name == "Zhang Liao"
                    ).ToList();
                    traveller110Generals.ForEach(ge =>
                    {
                        ge.SoldierNumber = 1000;
                    });
                    // The attack travel uses Speed 18. The withdrawal further down uses 45, which
                    // is 2.5 times as fast.
                    Travel travel111 = GameAI.StartOneTravel(traveller110Generals,
                        "Xuchang", 1000, 1000, false, eventID);
                    travel111.OnTravelArrivedEventId = "吕布进攻许昌结束";
                    travel111.Speed = 18;
                });
                task102.Start();

                // Armed only after the first panel is accepted, so the second panel cannot show
                // before the attack task has been started.
                Session.CurrentGameAI.SeasonEvent += (sender2, e2) =>
                {
                    //对话分页面2
                    PopUpPanel g_ShouJiangLaiBao2 = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, new string[] {
                         "来些粮食，救接抵挡刘辟兵马，符应下邳城兵！",
                         "抵挡刘辟兵马，应是曹操！",
                         "此虽假托陈珪之书，亦有些可疑之处。吾等可暂停停兵无动，以待良计。",
                         "全军撤退！撤徐州之兵，拜谢兵符应下邳城兵，再围城拿徐州（劝玩家自行考虑）。",
                    }, new string[] {
                         PopUpPanel.AI,
                         "Lu Bu",
                         "Chen Gong",
                         "Lu Bu",
                    });
                    g_ShouJiangLaiBao2.Accepted += (sender3, e3) =>
                    {
                        //回师下邳
                        new SeasonTask(new Action(() =>
                        {
                            // The same three generals are looked up again by name and reset to
                            // 1000 soldiers, whatever they had after the attack.
                            List<GeneralData> traveller113Generals = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge =>
                                ge.Name == "Lu Bu" || ge.Name == "Chen Gong" || ge.Name == "Zhang Liao"
                            ).ToList();
                            traveller113Generals.ForEach(ge =>
                            {
                                ge.SoldierNumber = 1000;
                            });
                            Travel travel114 = GameAI.StartOneTravel(traveller113Generals, "Xiapi", 1000, 1000, false, eventID);
                            travel114.OnTravelArrivedEventId = "回师下邳";
                            // EntryNotOwnCity makes the withdrawal to Xiapi pass through without combat.
                            travel114.EntryNotOwnCity = true;
                            travel114.Speed = 45;
                        })).Start();

                        // No new SeasonEvent handler is attached at this point. Only the wait
                        // value is changed, to 1.8.
                        Session.CurrentGameAI.SeasonEventTime = 1.8f;
                    };
                    ActionManager.PerformPopUpPanel(g_ShouJiangLaiBao2);
                };
                Session.CurrentGameAI.SeasonEventTime = 2;
            };
            ActionManager.PerformPopUpPanel(g_ShouJiangLaiBao1);
        }

        /// <summary>
        /// Hands Xuzhou to Liu Bei right away, moves the capital there, removes Tao Qian and
        /// reassigns his followers. A panel then sends Liao Hua and Sun Qian to Xuzhou and, after a
        /// wait of 2, gives Ye to Gongsun Zan.
        /// </summary>
        public static void TaoQianGuQu(string eventID)
        {
            //徐州城改刘备
            CityData xuZhou2 = Session.Singleton.GameDataExpand.CityDataList.Where(cd => cd.Name == "Xuzhou").FirstOrDefault();
            xuZhou2.Owner = "Liu Bei";
            Session.Singleton.GameDataExpand.Country.Capital = "Xuzhou";

            // Every general whose Emperor is "Cao Cao" is moved to Liu Bei, together with the
            // three named generals, whatever their faction.
            List<GeneralData> cities19 = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge =>
                ge.Emperor == "Cao Cao" || ge.Name == "Xun Yu" || ge.Name == "Xiahou Chun" || ge.Name == "Zhang Liao").ToList();
            cities19.ForEach(ge => ge.Emperor = "Liu Bei");

            //陶谦故去
            GeneralManager.SetGeneralsCityData(new string[] { "Tao Qian" }, "");

            // This runs after the Cao Cao reassignment, so only Tao Qian's followers plus Mi Zhu
            // and Chen Deng end up with an empty Emperor. Those two are then placed in Xuzhou.
            List<GeneralData> cities20 = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge =>
                ge.Emperor == "Tao Qian" || ge.Name == "Mi Zhu" || ge.Name == "Chen Deng").ToList();
            cities20.ForEach(ge => ge.Emperor = "");

            GeneralManager.SetGeneralsCityData(new string[]{
                 "Mi Zhu",
                 "Chen Deng"
            }, "Xuzhou");

            PopUpPanel g_ShouJiangLaiBao4 = new PopUpPanel(ShowScenePicType.WuJiangZhaoXiang, new string[] {
                 "刘备权领徐州牧，军马入城，出榜安民，一面安排丧事。尽皆挂孝，大设祭奠，葬於黄河之原。陶谦遗表，申奏朝廷。",
                 "今虽领徐州，然将微兵寡，四周皆是虎狼之伺，真恐有负徐州父老之托。",
                 "不如将平原与邺城兵马汇集徐州。",
                 "云长说的是，请廖化与孙乾将兵马来共保徐州。",
            }, new string[] {
                 "Civilian",
                 "Liu Bei",
                 "Guan Yu",
                 "Liu Bei"
            });
            g_ShouJiangLaiBao4.Accepted += (sender5, e5) =>
            {
                //廖化孙乾急行赶往徐州
                SeasonTask task123 = new SeasonTask(() =>
                {
                    // The ID is added before any work is done, so a second run of this task finds
                    // it and skips the whole block. The departures therefore happen at most once
                    // per AlreadyEventIDs list.
                    if (!Session.Singleton.GameDataExpand.AlreadyEventIDs.Contains("廖化孙乾出发前往至徐州"))
                    {
                        Session.Singleton.GameDataExpand.AlreadyEventIDs.Add("廖化孙乾出发前往至徐州");

                        // If starting Liao Hua's travel throws, for example when no general of
                        // that name exists, the catch places Liao Hua directly into Xuzhou
                        // instead.
                        try
                        {
                            List<GeneralData> traveller122Generals = Session.Singleton.GameDataExpand.GeneralDataList
                                .Where(ge => ge.Name == "Liao Hua")
                                .ToList();
                            traveller122Generals.ForEach(ge => ge.Emperor = "Liu Bei");
                            Travel travel122 = GameAI.StartOneTravel(traveller122Generals, "Xuzhou", 1000, 1000, true, eventID);
                            travel122.OnTravelArrivedEventId = "廖化孙乾至徐州";
                            // Both travels share the arrival ID "廖化孙乾至徐州" and have CannotControl
                            // set.
                            travel122.CannotControl = true;

                            // The 5000 pause happens only on the success path, between Liao Hua's
                            // departure and Sun Qian's. If the first try block throws, there is no
                            // delay.
                            Season.Sleep(5000);
                        }
                        catch
                        {
                            GeneralManager.SetGeneralsCityData(new string[] { "Liao Hua" }, "Xuzhou");
                        }

                        try
                        {
                            List<GeneralData> traveller123Generals = Session.Singleton.GameDataExpand.GeneralDataList
                                .Where(ge => ge.Name == "Sun Qian")
                                .ToList();
                            traveller123Generals.ForEach(ge => ge.Emperor = "Liu Bei");
                            Travel travel123 = GameAI.StartOneTravel(traveller123Generals, "Xuzhou", 1000, 1000, true, eventID);
                            travel123.OnTravelArrivedEventId = "廖化孙乾至徐州";
                            travel123.CannotControl = true;
                        }
                        catch
                        {
                            GeneralManager.SetGeneralsCityData(new string[] { "Sun Qian" }, "Xuzhou");
                        }
                        // Pingyuan, Ye and Puyang are left without an owner once the two generals
                        // have been sent off.
                        Session.Singleton.GameDataExpand.CityDataList.Where(cd => cd.Name == "Pingyuan" || cd.Name == "Ye"
                            || cd.Name == "Puyang").ToList().ForEach(cd => cd.Owner = "");

                        CityData xuZhou = Session.Singleton.GameDataExpand.CityDataList.Where(cd =>
                            cd.Name == "Xuzhou").FirstOrDefault();
                        // The section advances here only if both names are already in Xuzhou's
                        // Generals at this moment. One case is when both catch blocks placed them
                        // directly. If either is still travelling, the section is not changed by
                        // this code.
                        if (xuZhou.Generals.Contains("Liao Hua") && xuZhou.Generals.Contains("Sun Qian"))
                        {
                            Session.Singleton.GameDataExpand.CurrentSection = "第十一节 众将齐聚堂";
                        }
                    }
                });
                task123.Start();

                Session.CurrentGameAI.SeasonEvent += (sender4, e4) =>
                {
                    // Reassigns Ye, which the task above set to an empty owner, to Gongsun Zan
                    // with an OwnerText label. This happens only when the SeasonEvent fires after
                    // acceptance.
                    CityData yeCheng1 = Session.Singleton.GameDataExpand.CityDataList.Where(cd =>
                        cd.Name == "Ye").FirstOrDefault();
                    yeCheng1.Owner = "Gongsun Zan";
                    yeCheng1.OwnerText = "万斤黄金";
                };
                Session.CurrentGameAI.SeasonEventTime = 2;
            };
            ActionManager.PerformPopUpPanel(g_ShouJiangLaiBao4);
        }

        /// <summary>
        /// Gives Luoyang to "Han Dynasty" and sets up four Han officials in Changan before any
        /// dialogue. Accepting the panel then starts their travel to Luoyang and points the camera
        /// at it.
        /// </summary>
        public static void GuangWuZhongXing(string eventID)
        {
            Session.Singleton.GameDataExpand.CityDataList.Where(cd => cd.Name == "Luoyang").FirstOrDefault().Owner = "Han Dynasty";

            //汉室旧臣
            List<GeneralData> genList = Session.Singleton.GameDataExpand.GeneralDataList
                .Where(ge => ge.Name == "Dong Cheng" || ge.Name == "Dong Zhao" || ge.Name == "Yang Biao" || ge.Name == "Xu Huang")
                .ToList();
            genList.ForEach(ge => ge.Emperor = "Han Dynasty");
            // The names here repeat the query above, so the same four generals get both the
            // faction and the Changan placement before genList travels.
            GeneralManager.SetGeneralsCityData(new string[] { "Dong Cheng", "Dong Zhao", "Yang Biao", "Xu Huang" }, "Changan");

            //对话分页面1
            PopUpPanel g_GuangWuZhongXing1 = new PopUpPanel(ShowScenePicType.MingShiLunShi, new string[] {
                 "光武中兴兴汉世，上下相承十二帝。桓灵无道宗社堕，阉臣擅权为叔季。",
                 "人心既离天命去，英雄割据分山河。後王规此存兢业，莫把金瓯等闲缺。",
                 "朕被李傕、郭泗二人欺凌久矣！若得诛之，诚为大幸！",
                 "臣有一计：先令二贼自相残害，然後诏曹操引兵杀之，扫清贼党，以安朝廷。",
                 "确是好计，二贼相争之时，吾等宜先率群臣迁往故都洛阳。今在长安，事事不由自主。",
                 "很好，吾等且相机行事。",
            }, new string[] {
                 "Civilian",
                 "Civilian",
                 "King",
                 "Yang Biao",
                 "Dong Cheng",
                 "King"
            });
            g_GuangWuZhongXing1.Accepted += (sender1, e1) =>
            {
                SeasonTask taskGuangWuZhongXing = new SeasonTask(() =>
                {
                    //天子幸驾洛阳
                    Travel travelToLuoYang = GameAI.StartOneTravel(genList, "Luoyang", 1000, 1000, true, eventID);
                    travelToLuoYang.OnTravelArrivedEventId = "天子幸驾至洛阳";
                    // The camera jumps to the travel's position as soon as the travel is created,
                    // not when it arrives.
                    MainGameScreen.Current.SetScreenPos(travelToLuoYang.GetPosition());
                });
                taskGuangWuZhongXing.Start();
            };
            ActionManager.PerformPopUpPanel(g_GuangWuZhongXing1);
        }

    }
}
