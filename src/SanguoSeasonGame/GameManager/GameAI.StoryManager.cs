/*
 * Scripted story events for a campaign sequence. They reassign city owners, place named generals
 * into cities and start, resume, pause or remove travels (army movements) in the shared session
 * data. Most handlers build a PopUpPanel whose dialogue lines pair index by index with the speaker
 * array, and they make their world changes in the panel's AfterExiting handler, so nothing moves
 * until the player closes the dialogue. Heavier setup runs inside a started SeasonTask. Later
 * beats are chained by adding a handler to Session.CurrentGameAI.SeasonEvent and then setting
 * SeasonEventTime. Each travel can carry an OnTravelArrivedEventId naming the story event to fire
 * on arrival, and TravelList and CountryList are accessed under locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SanguoSeason;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using GameDataManager = SanguoSeason.GameObjects.GameDataManager;
using GeneralData = SanguoSeason.GameObjects.GameDataExpand.GeneralData;
using Travel = SanguoSeason.GameObjects.GameDataExpand.Travel;
using TravelState = SanguoSeason.GameObjects.GameDataExpand.TravelState;

namespace SanguoSeasonGame.GameManager
{
    public static partial class StoryManager
    {

        /// <summary>
        /// Runs at once with no dialogue: hands Jiangxia to Liu Bei, places two groups of generals
        /// and sends the Jiangling group to Jiangxia. It then resumes or creates Cao Cao's march
        /// and drops the countries of the rulers listed in Emps.
        /// </summary>
        public static void EraLi(string eventID)
        {
            Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Jiangxia").Owner = "Liu Bei";
            string[] dd = { "Liu Bei", "Guan Yu", "Zhang Fei", "Zhao Yun", "Zhuge Liang", "Xu Shu", "Sun Qian", "Yi Ji" };
            string[] ee = { "Jian Yong", "Liao Hua", "Mi Zhu", "Mi Fang", "Guan Ping", "Zhou Cang", "Chen Deng", "Yi Ji" };
            // Placement happens before StartOneTravel, so the GeneralData records picked below
            // already carry their new city.
            GameDataManager.GeneralManager.SetGeneralsCityData(dd, "Jiangling");
            GameDataManager.GeneralManager.SetGeneralsCityData(ee, "Jiangxia");

            // StartOneTravel returns the new Travel, so its arrival event id is set in the same
            // statement. The filter keeps GeneralDataList order, and a name in dd with no matching
            // record is simply left out.
            GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => dd.Contains(ge.Name)).ToList(), "Jiangxia", 2000, 2000, false, eventID).
                OnTravelArrivedEventId = "刘玄德抵达江夏";

            // The search runs under the TravelList lock, but the found travel is changed after the
            // lock is released.
            SanguoSeason.GameObjects.GameDataExpand.Travel ctrav = null;
            lock (Session.Singleton.GameDataExpand.TravelList)
                ctrav = Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.Generals.Contains("Cao Cao"));
            // If Cao Cao is already in a travel, only its state is set back to NormalSpeed and no
            // second travel is made. Otherwise his five generals are placed in Xiangyang under
            // owner "Cao Cao" and sent to Jiangling.
            if (ctrav != null)
                ctrav.TravelState = TravelState.NormalSpeed;
            else
            {
                string[] caoGenerals = { "Cao Cao", "Cao Ren", "Cao Hong", "Cheng Yu", "Guo Jia" };
                GameDataManager.GeneralManager.SetGeneralsCityData(caoGenerals, "Xiangyang", "Cao Cao", 600);
                GameAI.StartOneTravel(caoGenerals, "Jiangling", 2000, 2000, true, eventID);
            }

            // Passing empty strings as city and owner detaches each of these generals from any
            // city and ruler.
            string[] Emps = { "Kong Rong", "Yan Baihu", "Dong Zhuo", "Tao Qian", "Lu Bu", "Liu Biao" };
            GameDataManager.GeneralManager.SetGeneralsCityData(Emps, "", "");

            // ToList builds a new list that replaces CountryList, dropping every country whose
            // Emperor appears in Emps. Code that still holds the old list reference keeps seeing
            // the old contents.
            lock (Session.Singleton.GameDataExpand.CountryList)
                Session.Singleton.GameDataExpand.CountryList = Session.Singleton.GameDataExpand.CountryList.Where
                    (co => !Emps.Contains(co.Emperor)).ToList();
        }

        /// <summary>
        /// Shows a six-line exchange. When it closes, the handler clears Jiangxia's owner and sends
        /// two groups of Cao generals toward Jiangxia.
        /// </summary>
        public static void RedCliffI(string eventID)
        {
            PopUpPanel panel = new PopUpPanel(ShowScenePicType.MingShiLunShi,
                        new string[] { "恭喜丞相，我军战胜东吴水军主力部队！传言周瑜大吃一惊，恐怕正晕头转向，收拾残余。",
                           "很好，迅速出击，大军渡江，消灭孙、刘联军陆上部队。",
                            "……回禀丞相，此事恐不容易。杀敌一千，自损八百，方今我军伤亡亦十分惨重，无力南下。",
                            "可速将江北十八岁以上男子尽皆充军，凑齐百万兵士，分布大江沿岸，突击南下！",
                            "……丞相，民兵缺乏训练，恐战斗力太弱，伤亡代价过大。",
                            "此吾固知也，然此番之战，许胜不许败，欲胜则必须靠此席卷风云之气势！"},
                        new string[] { "Mao Jie", "Cao Cao", "Mao Jie", "Cao Cao", "Cheng Yu", "Cao Cao" });

            // Jiangxia's owner is cleared directly in the handler, while placing and marching the
            // troops is deferred to a SeasonTask.
            panel.AfterExiting += (sender1, e1) =>
            {
                Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Jiangxia").Owner = string.Empty;
                new SeasonTask(() =>
                {
                    string[] Generals = { "Cao Cao", "Cao Ren", "Cao Hong", "Cheng Yu", "Guo Jia" };
                    GameDataManager.GeneralManager.SetGeneralsCityData(Generals, "Jiangling");
                    List<GeneralData> gens = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => Generals.Contains(ge.Name)).ToList();
                    // Fixed values overwrite whatever the generals had: each gets 600 soldiers and
                    // health 80. The Lujiang group below gets 800 soldiers, morale 80 and health
                    // 80.
                    gens.ForEach(ge => { ge.SoldierNumber = 600; ge.Health = 80; });
                    Travel TravelCao_Cao = GameAI.StartOneTravel(gens, "Jiangxia", 2000, 2000, true, eventID);
                    TravelCao_Cao.OnTravelArrivedEventId = "曹操抵达江夏";

                    // The lambdas capture the variable Generals, not its array. gens was already
                    // materialised with ToList, so it keeps the five Cao generals, while gens1
                    // below is built after the reassignment and picks up the six new names.
                    Generals = new string[] { "Zhang Liao", "Li Dian", "Xu Huang", "Yue Jin", "Xiahou Chun", "Xu Chu" };
                    GameDataManager.GeneralManager.SetGeneralsCityData(Generals, "Lujiang");
                    List<GeneralData> gens1 = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => Generals.Contains(ge.Name)).ToList();
                    gens1.ForEach(ge => { ge.SoldierNumber = 800; ge.SoldierMorale = 80; ge.Health = 80; });
                    Travel TravelZhang_Liao = GameAI.StartOneTravel(gens1, "Jiangxia", 2000, 2000, true, eventID);
                    // Both travels target Jiangxia but carry different arrival event ids, so each
                    // arrival can trigger its own story beat.
                    TravelZhang_Liao.OnTravelArrivedEventId = "张辽军到达庐江江夏之间";
                }).Start();
            };

            ActionManager.PerformPopUpPanel(panel);
        }

        /// <summary>
        /// After the dialogue, the handler resumes the allied travels, marches everything stationed
        /// at Jiangxia to Jianye and resumes Cao Cao's travel.
        /// </summary>
        public static void JoinForcesAtJianye(string eventID)
        {
            PopUpPanel panel = new PopUpPanel(ShowScenePicType.ChengMenDuiZhan,
                new string[] { "恭喜主公，我军与孙吴联军攻破了曹军江南营寨！",
                    "主公，周瑜都督亲自来访问我军了。",
                    "刘使君，今曹兵势大，难以抵挡，不如你我两家合兵一处，共同保卫建业，以应付眼前危机。不如意下如何？",
                    "主公，为今之计，确宜两军并力作战，可避免被曹军分化瓦解。",
                    "也只能如此了，传令：部队开往建业，协防东吴军，所有江夏人马转至建业！" },
                new string[] { "Bodyguard", "Xu Shu", "Zhou Yu", "Xu Shu", "Liu Bei" });

            // Inside one lock, the first travel containing Zhou Yu is resumed with MoveBack set.
            // The first travel containing Liu Bei is resumed with EntryNotOwnCity set. Either
            // lookup is skipped if it finds nothing.
            panel.AfterExiting += (sender0, e0) =>
            {
                lock (Session.Singleton.GameDataExpand.TravelList)
                {
                    Travel travel = Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.Generals.Contains("Zhou Yu"));
                    if (travel != null)
                    {
                        travel.TravelState = TravelState.NormalSpeed;
                        travel.MoveBack = true;
                    }
                    travel = Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.Generals.Contains("Liu Bei"));
                    if (travel != null)
                    {
                        travel.TravelState = TravelState.NormalSpeed;
                        travel.EntryNotOwnCity = true;
                    }
                }

                // The generals sent are Jiangxia's OwnGeneralDataList as it stands when the panel
                // closes. The new travel gets its own arrival event id and the same
                // EntryNotOwnCity flag as Liu Bei's.
                Travel jiangxiaTravel = GameAI.StartOneTravel(
                    Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Jiangxia").OwnGeneralDataList,
                    "Jianye", 2000, 2000, false, eventID);
                jiangxiaTravel.OnTravelArrivedEventId = "玄德江夏部队抵达建业";
                jiangxiaTravel.EntryNotOwnCity = true;

                // Cao Cao's travel is resumed only after the Jiangxia travel has been created.
                lock (Session.Singleton.GameDataExpand.TravelList)
                    Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.Generals.Contains("Cao Cao")).TravelState = TravelState.NormalSpeed;
            };

            ActionManager.PerformPopUpPanel(panel);
        }

        /// <summary>
        /// Jiangxia changes to Cao Cao before the dialogue opens. Closing it starts a chain of
        /// three season-event stages, each shown as a further panel.
        /// </summary>
        public static void RedCliffII(string eventID)
        {
            Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Jiangxia").Owner = "Cao Cao";
            PopUpPanel panel = new PopUpPanel(ShowScenePicType.HuoShaoChiBi,
           new string[] { "主公，大事不好！据探报，曹操亲率大军攻陷了建业，我军已被包围。",
"啊？！！！",
"主公，传言司马懿在西北两岸准备了近千只火船，正向此间驶来，欲借风力，火攻我军。",
"……若此，则吾军将退无可退，难道退到东海之中吗？",
"主公且勿忧虑，司马懿虽晓天文，然未尽其理。亮观天边飘来朵朵青云，当有东南风起。",
"正所谓人算不如天算，得道多助，失道寡助，决不会使正道消亡。",
"军师，这风向岂会逆转，开不得玩笑啊，过会可要烧着眉毛了。" },
           new string[] { "Xu Shu", "Liu Bei", "Pang Tong", "Liu Bei", "Zhuge Liang", "Zhuge Liang", "Zhang Fei" });

            // Stage one: a SeasonTask sends Cao Cao's three generals off from Jianye. Then the
            // next stage is subscribed to SeasonEvent and SeasonEventTime is set to 3.
            panel.AfterExiting += (sender2, e2) =>
            {
                new SeasonTask(() =>
                {
                    string[] Generals = { "Cao Cao", "Guo Jia", "Xu Chu" };
                    GameDataManager.GeneralManager.SetGeneralsCityData(Generals, "Jianye");
                    List<GeneralData> gens = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => Generals.Contains(ge.Name)).ToList();
                    gens.ForEach(ge => { ge.SoldierNumber = 800; ge.SoldierMorale = 80; ge.Health = 80; });
                    // The travel is started with "Lujiang" as its city argument, then its
                    // TargetCity is set to "Jianye" and it gets its own arrival event id.
                    Travel TravelSong_Jian = GameAI.StartOneTravel(gens, "Lujiang", 2000, 2000, true, eventID);
                    TravelSong_Jian.TargetCity = "Jianye";
                    TravelSong_Jian.OnTravelArrivedEventId = "曹操出建业入海";
                }).Start();

                // Every stage adds its handler with += before setting SeasonEventTime, and the
                // shown code never unsubscribes any of these handlers.
                Session.CurrentGameAI.SeasonEvent += (sender3, e3) =>
                {
                    // Plays the sound effect when this stage fires, before its panel is shown.
                    SeasonBase.Current.PlayEffect("Sound\\HappyNewYear");
                    PopUpPanel panel0 = new PopUpPanel(ShowScenePicType.WenChengYongTan,
                        new string[] { "沧海横流，风火雷电；光明潜隐，世道流转；王道乐土，家国天下！" },
                        new string[] { "Xu Shao" });
                    panel0.AfterExiting += (sender4, e4) =>
                    {
                        PopUpPanel panel1 = new PopUpPanel(ShowScenePicType.KongMingJiFeng,
                            new string[] { "夫微风起於青萍之末，掀起万丈狂澜。主公请看，西北风已停，东南风正起……",
                                "还真神了，此乃天不绝人之路！",
                                "主公，东南方向有诸多帆船驶来……",
                                "……曹军岂会从东南而来？",
                                "主公勿忧，看见旗号了，原来前方乃是刘辟、龚都二位将军。",
                                "备与此二位将军失散已久，不想在此时此地遇见！",
                                "拜见刘使君！",
                                "自上次汝南失散，备甚为挂念。今得以再次见到二位将军，真乃人生之大喜事。不知二位从何而来？",
                                "我等见曹军兵势凶猛，特联络江南江北各地豪杰，起兵反曹。前几日从会稽山越处借得几千兵士，特来助明公！",
                                "明公，此处不宜久留，可速沿海路前往会稽……由吾二将来断後。",
                                "如此也好……那有劳二位，会稽再聚！" },
                            new string[] { "Zhuge Liang", "Liu Bei", "Xu Shu", "Liu Bei", "Sun Qian", "Liu Bei", "Liu Pi", "Liu Bei", "Gong Du", "Liu Pi", "Liu Bei" });
                        // When panel1 closes, every travel whose state is not SurviveOrDead is
                        // disposed and removed. The ToList snapshot is needed because removing
                        // items from a List<T> while enumerating it directly throws
                        // InvalidOperationException.
                        panel1.AfterExiting += (sender5, e5) =>
                        {
                            lock (Session.Singleton.GameDataExpand.TravelList)
                            {
                                Session.Singleton.GameDataExpand.TravelList.Where(ta => ta.TravelState != TravelState.SurviveOrDead).ToList().
                                    ForEach(ta =>
                                    {
                                        ta.Dispose();
                                        Session.Singleton.GameDataExpand.TravelList.Remove(ta);
                                    });
                            }

                            // The next stage is chained the same way, again with SeasonEventTime
                            // set to 3.
                            Session.CurrentGameAI.SeasonEvent += (sender6, e6) =>
                            {
                                PopUpPanel panel2 = new PopUpPanel(ShowScenePicType.YingXiongChengWang,
                                    new string[] { "咦？怎么风向逆转了？！仲达，这还如何火攻？自己烧自己？",
                                        "……回禀主公，懿亦百思不得其解，难道真有神助？",
                                        "报告主公，大事不好，江上出现大批帆船，不知如何来历。",
                                        "……做好防御，仔细探查！",
                                        "主公，从装扮看，这些恐是吴越间的江湖蛮夷及偏远山越等豪强武装……",
                                        "……江湖蛮夷、偏远山越？！小小毛贼竟敢协助刘备、抵抗朝廷？反了！下令剿灭之！" },
                                    new string[] { "Cao Cao", "Sima Yi", "Yu Jin", "Cao Cao", "Guo Jia", "Cao Cao" });
                                panel2.AfterExiting += (sender7, e7) =>
                                {
                                    new SeasonTask(() =>
                                    {
                                        // The three generals are placed in Lujiang under Liu Bei
                                        // with 600 soldiers each. Each is then sent alone to
                                        // Jianye as a separate travel.
                                        string[] gens = { "Liu Pi", "Gong Du", "Pei Yuanshao" };
                                        GameDataManager.GeneralManager.SetGeneralsCityData(gens, "Lujiang", "Liu Bei");
                                        Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList().
                                            ForEach(ge => { ge.SoldierNumber = 600; });

                                        Travel peiTravel = GameAI.StartOneTravel(
                                            Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Pei Yuanshao").ToList(),
                                            "Jianye", 2000, 2000, true, eventID);
                                        // All three travels get Owner "Sun Quan" after creation.
                                        // Pei Yuanshao uses OwnerFlag "General" and Index 30, Gong
                                        // Du "Commander" and 20, and Liu Pi "General" and 10. Only
                                        // Pei Yuanshao's travel carries an arrival event id.
                                        peiTravel.Owner = "Sun Quan";
                                        peiTravel.OwnerFlag = "General";
                                        peiTravel.Index = 30;
                                        peiTravel.OnTravelArrivedEventId = "裴元绍与曹操战役结束";

                                        Travel gongTravel = GameAI.StartOneTravel(
                                            Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Gong Du").ToList(),
                                            "Jianye", 2000, 2000, true, eventID);
                                        gongTravel.Owner = "Sun Quan";
                                        gongTravel.OwnerFlag = "Commander";
                                        gongTravel.Index = 20;

                                        Travel liuTravel = GameAI.StartOneTravel(
                                            Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Liu Pi").ToList(),
                                            "Jianye", 2000, 2000, true, eventID);
                                        liuTravel.Owner = "Sun Quan";
                                        liuTravel.OwnerFlag = "General";
                                        liuTravel.Index = 10;

                                        // Final stage: the captured Gong Du and Liu Pi travels are
                                        // paused and Cao Cao's travel is resumed. This stage is
                                        // armed with SeasonEventTime 1 rather than the 3 used for
                                        // the earlier stages.
                                        Session.CurrentGameAI.SeasonEvent += (sender8, e8) =>
                                        {
                                            gongTravel.TravelState = liuTravel.TravelState = TravelState.Pause;
                                            lock (Session.Singleton.GameDataExpand.TravelList)
                                                Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.Generals.Contains("Cao Cao")).TravelState = TravelState.NormalSpeed;
                                        };
                                        Session.CurrentGameAI.SeasonEventTime = 1;
                                    }).Start();
                                };
                                ActionManager.PerformPopUpPanel(panel2);
                            };
                            Session.CurrentGameAI.SeasonEventTime = 3;
                        };
                        ActionManager.PerformPopUpPanel(panel1);
                    };
                    ActionManager.PerformPopUpPanel(panel0);
                };
                Session.CurrentGameAI.SeasonEventTime = 3;
            };

            ActionManager.PerformPopUpPanel(panel);
        }

        /// <summary>
        /// After the eleven-line dialogue closes, the handler hands the army split and return to
        /// DivideArmyAndReturnNorth on a SeasonTask, then updates CurrentSection to the next
        /// section label.
        /// </summary>
        public static void RetreatToNorth(string eventID)
        {
            PopUpPanel panel = new PopUpPanel(ShowScenePicType.YingXiongChengWang,
                new string[] { "张辽、徐晃、李典、乐进！",
                    "在！",
                    "汝四人作先锋，攻向会稽。吾自领大军随後接应。",
                    "是！",
                    "启禀主公，大事不好！前方奏报，马腾连结公孙瓒，袭我後路，分别攻破了长安与北平！",
                    "啊？！如此一来，我军後顾堪忧。虽许都有荀彧防守，然终难敌两路大军。",
                    "然主公若如此回去，岂非前功尽弃？刘备若存，势必养虎为患。",
                    "此间往会稽途中水网密布，兼有山川之险，不易攻取。况且其又得山越之助，此间又有蛮夷骚扰。攻若不成，北方又失矣。",
                    "主公，为今之计，也只能先布重兵於此。先回防关中、河北，待日後再剿除四方之乱。",
                    "如此也好，曹仁、夏侯淳等将可紧守此处，切勿丢失。吾先将一半兵马回北方。",
                    "是！" },
                new string[] { "Cao Cao", "Zhang Liao", "Cao Cao", "Zhang Liao", "Xun You", "Cao Cao", "Guo Jia", "Cheng Yu", "Sima Yi", "Cao Cao", "Cao Ren" });

            panel.AfterExiting += (sender1, e1) =>
            {
                new SeasonTask(() => DivideArmyAndReturnNorth(eventID)).Start();
                Session.Singleton.GameDataExpand.CurrentSection = "第三节 大禹治水议";
            };

            ActionManager.PerformPopUpPanel(panel);
        }
    }
}
