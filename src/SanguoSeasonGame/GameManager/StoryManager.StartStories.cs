/*
 * Scripted story events, each a static method taking an event ID that it passes to every travel it
 * starts. The methods show narration or dialogue panels through ActionManager and change the
 * shared session data. That data covers city owners, which generals sit in which city, and travels
 * toward target cities with speeds, roles and an arrival event ID. StartStory1 to 3 chain stages
 * by subscribing a SeasonEvent handler and then setting SeasonEventTime to 2, moving on only when
 * a panel is accepted or exits. StartStory4 to 6 change data at once, while StartStory7 and 8 show
 * their panel and immediately start a SeasonTask that does the data changes.
 */
using System;
using System.Linq;
using SanguoSeason;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;
using SanguoSeasonGame;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataExpand;
using Microsoft.Xna.Framework;

namespace SanguoSeasonGame.GameManager
{
    public static partial class StoryManager
    {

        /// <summary>
        /// Three narration stages run one after another: each stage's handler shows a panel, and
        /// only that panel's Accepted handler subscribes the next stage. Only the third acceptance
        /// touches game data.
        /// </summary>
        public static void StartStory1(string eventID)
        {
            // The handler is attached before SeasonEventTime is set below, and every nested stage
            // repeats this subscribe-then-set order.
            Session.CurrentGameAI.SeasonEvent += (sender0, e0) =>
            {
                PopUpPanel screen1 = new PopUpPanel(ShowScenePicType.MingShiLunShi, new string[] {
                "建宁二年四月望日，帝御温德殿。方升座，殿角狂风骤起。只见一条大青蛇，从梁上飞将下来，蟠於椅上。",
                "建宁四年二月，洛阳地震，又海水泛滥，沿海居民，尽被大浪卷入海中。光和元年，雌鸡化雄。秋七月，有虹现於玉堂；五原山岸，尽皆崩裂。",
                "後张让、赵忠、封谞、段珪、曹节、侯览、蹇硕、程旷、夏惲、郭胜十人朋比为奸，号为“十常侍”。",
                "帝尊信张让，呼为“阿父”。朝政日非，以致天下人心思乱，盗贼蜂起。"
                }, new string[] { "Civilian", "Civilian", "Civilian", "Civilian" });
                screen1.Accepted += (sender1, e1) =>
                {
                    Session.CurrentGameAI.SeasonEvent += (sender2, e2) =>
                        {
                            PopUpPanel screen2 = new PopUpPanel(ShowScenePicType.KongMingJiFeng, new string[] {
                            "时巨鹿郡有兄弟三人，一名张角，一名张宝，一名张梁。张角本是个不第秀才，因遇异人传授《太平要术》，遂能呼风唤雨。",
                            "中平元年正月内，疫气流行，张角散施符水，为人治病，自称“大贤良师”。有徒弟五百余人，云游四方，皆能书符念咒。後渐徒众日多。",
                            "至难得者，民心也。今民心已顺，若不乘势取天下，诚为可惜。"
                            }, new string[] { "Civilian", "Civilian", "Zhang Jiao" });
                            screen2.Accepted += (sender3, e3) =>
                                {
                                    Session.CurrentGameAI.SeasonEvent += (sender10, e10) =>
                                        {
                                            PopUpPanel screen3 = new PopUpPanel(ShowScenePicType.HuangJinQiYi, new string[] {
                                            "角乃立三十六方，大方万余人，小方六七千，各立渠帅，称为将军；讹言：“苍天已死，黄天当立；岁在甲子，天下大吉。”",
                                            "青、幽、徐、冀、荆、扬、兖、豫八州之人，家家侍奉大贤良师张角名字。遂私造黄旗，约期举事。",
                                            "今汉运将终，大圣人出。汝等皆宜顺天从正，以乐太平。哈哈，今日从我者，当已有四五十万！"
                                            }, new string[] { "Civilian", "Civilian", "Zhang Jiao" });
                                            screen3.Accepted += (sender11, e11) =>
                                                {
                                                    // Requires a city data named Jinyang, because
                                                    // FirstOrDefault gives null when none matches and
                                                    // both this line and the owner change below
                                                    // dereference the result.
                                                    MainGameScreen.Current.SetScreenPos(Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Jinyang").City.Position);
                                                    var gens = new string[] { "Zhang Jiao", "Zhang Bao", "Zhang Liang" };
                                                    // Jinyang passes to the Yellow Turbans and the three
                                                    // brothers are assigned to it under Zhang Jiao
                                                    // before the march on Ye is started.
                                                    Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Jinyang").Owner = "Yellow Turbans";
                                                    GeneralManager.SetGeneralsCityData(gens, "Jinyang", "Zhang Jiao", 500);

                                                    var trv = GameAI.StartOneTravel(gens,
                                                       "Ye", 500, 500, true, eventID);
                                                    trv.Speed = 28;
                                                    // Only the first travel here gets an arrival event
                                                    // ID; speed 28 is set alongside a separate
                                                    // SpeedPlus2 of 21.
                                                    trv.OnTravelArrivedEventId = "张角军往攻邺城";
                                                    trv.SpeedPlus2 = 21;

                                                    SeasonBase.Current.PlayEffect(@"Sound\Alert");
                                                };

                                            ActionManager.PerformPopUpPanel(screen3);
                                        };
                                    Session.CurrentGameAI.SeasonEventTime = 2;
                                };
                            ActionManager.PerformPopUpPanel(screen2);
                        };

                    Session.CurrentGameAI.SeasonEventTime = 2;
                };
                ActionManager.PerformPopUpPanel(screen1);
            };
            Session.CurrentGameAI.SeasonEventTime = 2;
        }

        public static void StartStory2(string eventID)
        {
            // Both city views are left before anything else, ahead of the map recentering that
            // follows the dialogue.
            ActionManager.ExitCityBuildView();
            ActionManager.ExitCityView();
            Session.CurrentGameAI.SeasonEvent += (sender1, e1) =>
                {
                    PopUpPanel screen = new PopUpPanel(ShowScenePicType.YingZhanDiJun, new string[] {
                    "大哥，传言邺城盘踞着大量黄巾军，近来有向平原方向侵犯的动向。",
                    "嗯……我等现兵马已齐备，正好练手，出城巡弋一番如何？",
                    "好主意，大哥快下令吧，早等不及了！",
                    "好……那么，吾为主将，云长为军师，翼德为副将，出城歼敌！" }, new string[] { "Guan Yu", "Liu Bei", "Zhang Fei", "Liu Bei" });
                    screen.AfterExiting += (sender2, e2) =>
                        {
                            // The owner change uses GameDataExpand.CityDataList matched by Name,
                            // while the camera position comes from GameData.CityList matched by
                            // English, so both lists must contain Pingyuan.
                            Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Pingyuan").Owner = "Liu Bei";
                            MainGameScreen.Current.SetScreenPos(Session.GameData.CityList.FirstOrDefault(ci => ci.English == "Pingyuan").Position);
                            // Zhang Bao, Cheng Yuanzhi and Guan Hai are placed in Ye under Zhang
                            // Jiao before either travel starts, ahead of the second travel that
                            // marches the same three names toward Pingyuan.
                            GeneralManager.SetGeneralsCityData(new string[] {"Zhang Bao","Cheng Yuanzhi","Guan Hai"}, "Ye", "Zhang Jiao", 500);
                            var trv = GameAI.StartOneTravel(new string[] { "Liu Bei", "Guan Yu", "Zhang Fei" },
                               "Ye", 500, 500, true, eventID);
                            trv.Captain = "Liu Bei";
                            trv.BrainMan = "Guan Yu";
                            trv.SubCaptain = "Zhang Fei";
                            trv.OnTravelArrivedEventId = "刘玄德邺城讨黄巾";
                            // Liu Bei's column is marked CannotControl and carries the arrival
                            // event ID; the counter-march below gets neither, only the same speed
                            // of 26, so the two columns head at each other at equal speed.
                            trv.CannotControl = true;
                            trv.Speed = 26;
                            // 然後，张宝、程远志、管亥，是邺城黄巾的第二梯队，地点：邺城，目标：平原。
                            var trv2 = GameAI.StartOneTravel(new string[] {"Zhang Bao","Cheng Yuanzhi","Guan Hai"},
                               "Pingyuan", 500, 500, true, eventID);
                            trv2.Speed = 26;
                        };

                    ActionManager.PerformPopUpPanel(screen);
                };
            Session.CurrentGameAI.SeasonEventTime = 2;
            
        }

        /// <summary>
        /// Unlike StartStory1 and 2, the first panel is shown at once and the SeasonEvent stage is
        /// armed only after it is accepted.
        /// </summary>
        public static void StartStory3(string eventID)
        {
            var screen1 = new PopUpPanel(ShowScenePicType.YingGeYanWu, new string[] {
                "汝等是何人？",
                "送何将军上路！",
                "啊！……"
            }, new string[] { "He Jin", "Zhao Zhong", "He Jin" });
            screen1.Accepted += (sender1, e1) =>
                {
                    Session.CurrentGameAI.SeasonEvent += (sender, e) =>
                        {
                            var screen2 = new PopUpPanel(ShowScenePicType.YingGeYanWu, new string[] {
                                "董卓接得檄文後，顿感良机不可失，速起本部精锐骑兵向京师出发……"
                            }, new string[] { "Civilian"});
                            screen2.AfterExiting += (sender2, e2) =>
                                {
                                    // The variable named screen3 holds Anding's city data, not a
                                    // panel. Its Generals text is emptied before Dong Zhuo and Li
                                    // Ru are assigned, and the travel roster is then read from
                                    // Anding's OwnGeneralDataList.
                                    var screen3 = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Anding");
                                    screen3.Generals = "";
                                    GeneralManager.SetGeneralsCityData(new string[] { "Dong Zhuo", "Li Ru" },"Anding","Dong Zhuo");
                                    // The result is null-checked, so when StartOneTravel returns
                                    // null no roles are set and the camera does not move.
                                    var travel = GameAI.StartOneTravel(screen3.OwnGeneralDataList, "Luoyang", 2000, 2000, true, eventID);
                                    if (travel != null)
                                    {
                                        travel.Captain = "Dong Zhuo";
                                        travel.BrainMan = "Li Ru";
                                        travel.Owner = "Dong Zhuo";
                                        // Only two generals march, so the sub-captain slot is set
                                        // to empty text.
                                        travel.SubCaptain = "";
                                        travel.Speed = 45;
                                        travel.OwnerFlag = "Commander";
                                        travel.OnTravelArrivedEventId = "董卓抵达京师";
                                        MainGameScreen.Current.SetScreenPos(travel.GetPosition());
                                    }
                                };
                            ActionManager.PerformPopUpPanel(screen2);
                        };
                    Session.CurrentGameAI.SeasonEventTime = 2;
                };
            ActionManager.PerformPopUpPanel(screen1);
        }

        /// <summary>
        /// Indexing GeneralDatas[0] requires at least one general named Cao Cao; with none, the
        /// indexer throws before any data changes.
        /// </summary>
        public static void StartStory4(string eventID)
        {
            var GeneralDatas = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Cao Cao").ToList();
            // When Cao Cao is in another city he is removed from that city's list and added to
            // Luoyang's, so he is listed at Luoyang when the march to Chenliu begins.
            if (GeneralDatas[0].AtCity != "Luoyang")
            {
                Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == GeneralDatas[0].AtCity).RemoveGeneralData(GeneralDatas[0]);
                Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Luoyang").AddGeneralData(GeneralDatas[0]);
            }
            // Every matching entry, not only the first, gets Emperor set to Cao Cao, and the whole
            // list becomes the travel roster.
            GeneralDatas.ForEach(ge => ge.Emperor = "Cao Cao");

            //建安元年的时候曹操盘踞陈留。
            var travel = GameAI.StartOneTravel(GeneralDatas, "Chenliu", 500, 500, true, eventID);
            travel.Speed = 38;
            MainGameScreen.Current.SetScreenPos(travel.GetPosition());
            travel.OnTravelArrivedEventId = "孟德陈留起兵发檄文";

        }

        public static void StartStory5(string eventID)
        {
            // Lu Bu, Li Ru and Hua Xiong are added to Luoyang's roster before the Changan column
            // is selected.
            var generalnames = new string[] { "Lu Bu", "Li Ru", "Hua Xiong" };
            var generalToTravels = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => generalnames.Contains(ge.Name)).ToList();
            Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci => ci.Name == "Luoyang").AddGeneralDataList(generalToTravels);
            var gens = "Dong Zhuo、Lu Bu、Hua Xiong、Li Ru";

            // gens is one string, so gens.Contains(ge.Name) is a substring test: a general is
            // picked when his full name occurs anywhere in that text; for example "Li Ru" matches
            // the last segment, while "Cao Cao" does not appear and is left out.
            var generalDatas = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => gens.Contains(ge.Name)).ToList();
            var travel = GameAI.StartOneTravel(generalDatas,
                "Changan", 2500, 2500, true, eventID);
            if (travel != null)
            {
                travel.OwnerFlag = "Commander";
                // The arrival event ID is set to empty text rather than an event name as in the
                // other stories.
                travel.OnTravelArrivedEventId = "";
            }
            // The Changan travel has already started when this narration is shown; the section
            // label and Luoyang's owner change only after the panel exits.
            var screen7 = new PopUpPanel(ShowScenePicType.ShanYeXingJun, new string[] {"董卓部将李傕、郭泗尽驱洛阳之民数百万口，前赴长安。互相拖押，死於沟壑者，不可胜数。",
                "又纵军士淫人妻女，夺人粮食。啼哭之声，震动天地。诸门放火，烧宗庙宫府。长乐宫庭，尽为焦土。",
                "董卓装载金珠缎匹好物数千余车，劫了天子并後妃等，径奔长安。"}, new string[] { "General", "General", "Civilian" });
            screen7.AfterExiting += (sender5, e5) =>
            {
                Session.Singleton.GameDataExpand.CurrentSection = "第二节 群雄抵达洛阳";
                Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci => ci.Name == "Luoyang").Owner = "Han Dynasty";
            };
            ActionManager.PerformPopUpPanel(screen7);
        }

        public static void StartStory6(string eventID)
        {
            string gename = "Sun Jian";
            var generalToTravels = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == gename).ToList();
            // The 2500 figures match StartStory5's march to Changan; every setting below is
            // skipped if StartOneTravel returns null.
            var travel = GameAI.StartOneTravel(generalToTravels, "Changsha", 2500, 2500, true, eventID);
            if (travel != null)
            {
                travel.Owner = gename;
                travel.OwnerFlag = "Sun Quan";
                travel.Speed = 20;
                travel.OnTravelArrivedEventId = "各路诸侯返回原地";
            }
        }

        /// <summary>
        /// The dialogue panel is performed first and the SeasonTask is created and started right
        /// after without waiting for it, so the data changes do not depend on the panel being
        /// accepted or closed.
        /// </summary>
        public static void StartStory7(string eventID)
        {
            Session.Singleton.GameDataExpand.CurrentSection = "等待战争结束";
            var screen7 = new PopUpPanel(ShowScenePicType.YingZhanDiJun, new string[] {
                "刘表，吾自洛阳回归江南，汝何故截吾去路？",
                "汝既为汉臣，如何私匿传国之宝，岂可放过！",
                "景升何故信袁绍之书，相逼邻郡？",
                "汝匿传国玺，将欲反焉？",
                "汝有何力，敢小瞧我！速来一战！",
                "快，准备好埋伏，在江陵附近一举拿下孙坚。"
            }, new string[] { "Sun Jian", "Liu Biao", "Sun Jian", "Liu Biao", "Sun Jian", "Cai Mao" });
            ActionManager.PerformPopUpPanel(screen7);
            var task7 = new SeasonTask(() =>
            {
                // Every city still owned by Han Dynasty, which includes Luoyang once StartStory5's
                // panel has exited, loses its owner.
                Session.Singleton.GameDataExpand.CityDataList.Where(cd => cd.Owner == "Han Dynasty").ToList().ForEach(cd => { cd.Owner = ""; });
                Travel travel = null;
                // The lookup and, further down, the replacement of TravelList are both done under
                // a lock on the list object.
                lock (Session.Singleton.GameDataExpand.TravelList)
                {
                    travel = Session.Singleton.GameDataExpand.TravelList
                       .FirstOrDefault(ta => ta.Generals.Contains("Sun Jian"));
                }
                if (travel != null)
                {
                    // Sun Jian's current travel is completed at its own target city, then every
                    // travel naming Sun Jian is filtered out by assigning a new list, leaving the
                    // Jiangling march started below as his only travel.
                    TravelManager.Arrived(travel, travel.TargetCity);
                    lock (Session.Singleton.GameDataExpand.TravelList)
                    {
                        Session.Singleton.GameDataExpand.TravelList = Session.Singleton.GameDataExpand.TravelList.Where(ta => !ta.Generals.Contains("Sun Jian")).ToList();
                    }
                }
                var gd0 = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Sun Jian").ToList();
                // gd0[0] throws if no general is named Sun Jian; his soldiers are set to 1000
                // before his new travel is built from a fresh query of the same name.
                gd0[0].SoldierNumber = 1000;
                // Wuling goes to Sun Jian while he marches to Jiangling at 30 and Liu Biao marches
                // on Wuling at 20; only Sun Jian's travel carries an arrival event ID.
                Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Wuling").Owner = "Sun Jian";
                travel = GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Sun Jian").ToList(),
                    "Jiangling", 500, 500, true, eventID);
                travel.OnTravelArrivedEventId = "江陵孙坚战败";
                travel.Speed = 30;
                travel = GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Liu Biao").ToList(),
                    "Wuling", 500, 500, true, eventID);
                travel.Speed = 20;
            });
            task7.Start();
        }

        /// <summary>
        /// Same shape as StartStory7: the panel is shown and the task starts at once, but this task
        /// also clears CurrentSection, which StartStory7 leaves set.
        /// </summary>
        public static void StartStory8(string eventID)
        {
            Session.Singleton.GameDataExpand.CurrentSection = "等待战争结束";
            var screen8 = new PopUpPanel(ShowScenePicType.QianLiChuanShu, new string[] {
                "报……主公，袁绍起两路大军，分别攻取北平与我军平原。",
                "再探！",
                "哎，玄德，跟谁友好不行，非得跟公孙瓒那小子。得罪，得罪。",
                "袁盟主不思剿除国贼兴复汉室，却起内乱，祸起萧墙之内，备深耻之。",
                "不多说了，打一仗吧。"
            }, new string[] { 
                "Sun Qian", "Liu Bei", "Yuan Shao", "Liu Bei", "Yuan Shao"
            });
            ActionManager.PerformPopUpPanel(screen8);
            var task8 = new SeasonTask(() =>
            {
                Session.Singleton.GameDataExpand.CurrentSection = "";
                // All seven generals are placed in Nanpi under Yuan Shao first, and the two
                // travels below are then chosen from them by name.
                GeneralManager.SetGeneralsCityData(
                    new string[] { "Chun Yuqiong", "Feng Ji", "Yuan Shao", "Yan Liang", "Wen Chou", "Tian Feng", "Ju Shou" }, "Nanpi", "Yuan Shao");
                var trv = GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Chun Yuqiong"
                    || ge.Name == "Feng Ji").ToList(), "Beiping", 500, 500, true, eventID);
                trv.OwnerFlag = "General";
                trv.OnTravelArrivedEventId = "袁绍攻北平结束";
                // Speed 18 is set only for the Beiping pair; the Pingyuan column keeps the speed
                // StartOneTravel gives it.
                trv.Speed = 18;
                // The Pingyuan army is the rest of the Nanpi roster: the Beiping pair goes elsewhere
                // and Tian Feng and Ju Shou stay behind.
                var trv2 = GameAI.StartOneTravel(Session.Singleton.GameDataExpand.GeneralDataList
                    .Where(ge => ge.Name == "Yuan Shao" || ge.Name == "Yan Liang" || ge.Name == "Wen Chou")
                    .ToList(), "Pingyuan", 500, 500, true, eventID);
                trv2.OwnerFlag = "Commander";
                // Each column carries its own arrival event ID, and the Pingyuan one flies
                // Commander while the Beiping pair flies General.
                trv2.OnTravelArrivedEventId = "袁绍攻平原结束";
            });
            task8.Start();
        }
    }
}
