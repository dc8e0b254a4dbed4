/*
 * Runs scripted story moments. Each public method checks an event ID or the campaign state in
 * Session.Singleton.GameDataExpand. When a case matches, it builds a PopUpPanel of dialog lines
 * paired with speaker keys and shows it by assigning it to MainGameScreen.Current.PopUpPanel.
 * Player choices come back through the panel's Accepted and Cancelled events, whose handlers
 * assign a follow-up panel, so each branch is a chain of panels rather than a return value. Some
 * paths also change shared story state (current section, hero status, travel list, a general's
 * Emperor) or queue a delayed callback on Session.CurrentGameAI.
 */
using System;
using System.Linq;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using SanguoSeason;
using SeasonContracts;
using GameAI = SanguoSeason.GameManager.GameAI;
using GameDataManager = SanguoSeason.GameObjects.GameDataManager;

namespace SanguoSeasonGame.GameManager
{
    public static partial class StoryManager
    {
        /// <summary>
        /// 触发沿途随机事件处理方法。
        /// </summary>
        /// <param name="travel"></param>
        /// <param name="eventID"></param>
        /// <param name="emperor"></param>
        public static void ActiveTravelRandomEvent(Travel travel, string eventID, string emperor)
        {
            // Event IDs are matched as exact strings. Any other ID matches neither branch, and
            // nothing is shown.
            if (eventID == "路遇村民斗殴")
            {
                /// 第一句话：启禀主公，前方有两村人斗殴，拦住大路，互有死伤。 临村之人尽将希望寄在主公身上……请主公决定如何进行调解。
                /// 第二句话：双方皆在气头上，非强行拉开不可，我选择武力摆平。  没想到两村人积怨甚深，在此等关头却一致对外，认为主公多管闲事，我军被敲诈勒索了500两银子才肯罢休。  啊？！！！恐怕还留下了喜好暴力的名声吧。
                /// 第三句话：暴力不能解决任何问题，此等事当晓之以理，动之以情。且看我上前动用一番说词。  在此事过後，主公老好人的形象深入人心，附近村庄之百姓纷纷表示：以後缺钱就找您了！  啊？！！！我也缺钱呐！
                /// 开始游戏剧本第一句话.
                string dialog1 = "启禀主公，前方有两村人斗殴，拦住大路，互有死伤。";
                string dialog2 = "临村之人尽将希望寄在主公身上……请主公决定如何进行调解。";
                // Speaker keys are kept index-aligned with the dialog array, one key per line.
                // Here both opening lines use the generic "General" key rather than a named
                // character.
                string relative1 = "General";
                string relative2 = "General";
                string[] dialog1Content = new string[] { dialog1, dialog2 };
                string[] relative1Content = new string[] { relative1, relative2 };
                // The scene picture is passed as the enum member's name. The two strings become
                // the choice buttons; the follow-up panels pass null there and so offer no choice.
                PopUpPanel firstPopUpPanel1 = new PopUpPanel(dialog1Content, relative1Content,
                                                ShowScenePicType.ErJiangBingXing.ToString(), null, new string[] { "武力解决", "好言相劝" }, true);
                // Accepted plays the forceful outcome and Cancelled the persuasive one, matching
                // the two button labels. Each handler only swaps in a dialog panel and touches no
                // game data.
                firstPopUpPanel1.Accepted += delegate(object sender, EventArgs e)
                {
                    string dialog2_1 = "双方皆在气头上，非强行拉开不可，我选择武力摆平。";
                    string dialog2_2 = "没想到两村人积怨甚深，在此等关头却一致对外，认为主公多管闲事，我军被敲诈勒索了500两银子才肯罢休。";
                    string dialog2_3 = "啊？！！！恐怕还留下了喜好暴力的名声吧。";
                    string[] dialog2Content = new string[] { dialog2_1, dialog2_2, dialog2_3 };
                    // The emperor parameter speaks the first and last outcome lines, with the
                    // generic key in between.
                    string[] relative2Content = new string[] { emperor, "General", emperor };
                    PopUpPanel panel = new PopUpPanel(dialog2Content, relative2Content,
                             ShowScenePicType.ErJiangBingXing.ToString(), null, null, true);
                    MainGameScreen.Current.PopUpPanel = panel;
                };

                firstPopUpPanel1.Cancelled += delegate(object sender, EventArgs e)
                {
                    string dialog3_1 = "暴力不能解决任何问题，此等事当晓之以理，动之以情。且看我上前动用一番说词。";
                    string dialog3_2 = "在此事过後，主公老好人的形象深入人心，附近村庄之百姓纷纷表示：以後缺钱就找您了！";
                    string dialog3_3 = "啊？！！！我也缺钱呐！";
                    string[] dialog3Content = new string[] { dialog3_1, dialog3_2, dialog3_3 };
                    string[] relative3Content = new string[] { emperor, "General", emperor };
                    PopUpPanel panel = new PopUpPanel(dialog3Content, relative3Content,
                             ShowScenePicType.ErJiangBingXing.ToString(), null, null, true);
                    MainGameScreen.Current.PopUpPanel = panel;
                };
                // The question panel is assigned only after both handlers are attached, so
                // whichever choice the player makes already has its outcome wired.
                MainGameScreen.Current.PopUpPanel = firstPopUpPanel1;
            }
            else if (eventID == "路遇山寨夫人吵架")
            {
                /// 第一句话：启禀主公，前方有一山寨，四方彩旗飘扬，有传来女人的尖叫声……  恐是山贼劫掠了良家妇女……请主公决定救还是不救。
                /// 第二句话：那还用问？赶紧上山救人，当可树立我为民做主之高姿态。  没想到非是良家妇女被劫掠，而是寨主在同其夫人吵架，我军不得不赔礼道歉，损失了500两银子。  啊？！！
                /// 第三句话：许是寨主同其夫人吵架呢，我等不要多管闲事，赶路要紧。  不久经过了一村庄，百姓纷纷表示老婆不见了……对於主公见死不救的行为深表遗憾。  啊？！！！快回去救人……
                string dialog1 = "启禀主公，前方有一山寨，四方彩旗飘扬，有传来女人的尖叫声……";
                string dialog2 = "恐是山贼劫掠了良家妇女……请主公决定救还是不救。";
                // Same shape as the previous event: a two-choice question followed by an outcome
                // panel per choice. Here the generic "Civilian" key speaks.
                string relative1 = "Civilian";
                string relative2 = "Civilian";
                string[] dialog1Content = new string[] { dialog1, dialog2 };
                string[] relative1Content = new string[] { relative1, relative2 };
                PopUpPanel firstPopUpPanel1 = new PopUpPanel(dialog1Content, relative1Content,
                                                ShowScenePicType.ErJiangBingXing.ToString(), null, new string[] { "前往山寨", "装没听见" }, true);
                // Accepted corresponds to going up to the fort ("前往山寨") and Cancelled to ignoring
                // the screams; both only show dialog.
                firstPopUpPanel1.Accepted += delegate(object sender, EventArgs e)
                {
                    string dialog2_1 = "那还用问？赶紧上山救人，当可树立我为民做主之高姿态。";
                    string dialog2_2 = "没想到非是良家妇女被劫掠，而是寨主在同其夫人吵架，我军不得不赔礼道歉，损失了500两银子。";
                    string dialog2_3 = "啊？！！！";
                    string[] dialog2Content = new string[] { dialog2_1, dialog2_2, dialog2_3 };
                    string[] relative2Content = new string[] { emperor, "Civilian", emperor };
                    PopUpPanel panel = new PopUpPanel(dialog2Content, relative2Content,
                             ShowScenePicType.ErJiangBingXing.ToString(), null, null, true);
                    MainGameScreen.Current.PopUpPanel = panel;
                };

                firstPopUpPanel1.Cancelled += delegate(object sender, EventArgs e)
                {
                    string dialog3_1 = "许是寨主同其夫人吵架呢，我等不要多管闲事，赶路要紧。";
                    string dialog3_2 = "不久经过了一村庄，百姓纷纷表示老婆不见了……对於主公见死不救的行为深表遗憾。";
                    string dialog3_3 = "啊？！！！快回去救人……";
                    string[] dialog3Content = new string[] { dialog3_1, dialog3_2, dialog3_3 };
                    string[] relative3Content = new string[] { emperor, "Civilian", emperor };
                    PopUpPanel panel = new PopUpPanel(dialog3Content, relative3Content,
                             ShowScenePicType.ErJiangBingXing.ToString(), null, null, true);
                    MainGameScreen.Current.PopUpPanel = panel;
                };
                // As above, showing the question panel last keeps the handler wiring ahead of any
                // player input.
                MainGameScreen.Current.PopUpPanel = firstPopUpPanel1;
            }
        }

        /// <summary>
        /// 触发对战斗结果剧情决定的处理方法。
        /// </summary>
        /// <param name="battleField"></param>
        public static void ActiveBattleResultEvent(BattleField battleField)
        {
            // Only battle fields of type Battle are examined; other types return without effect.
            if (battleField.BattleFieldType == BattleFieldType.Battle)
            {

                // Chapters are identified by their full title string, so these checks must match
                // the stored CurrentChapter exactly.
                if (Session.Singleton.GameDataExpand.CurrentChapter == "第二十六篇 分兵两京平定 夹道百姓欢迎")
                {

                    // The scene fires only when Liu Bei wins while either of the two named cities
                    // was the defended city.
                    if (battleField.Winner == "Liu Bei" && (battleField.DefendCity == "Changan" || battleField.DefendCity == "Luoyang"))
                    {
                        /// 【激活剧情：攻城报捷】
                        Session.CurrentGameAI.SeasonEvent += delegate(object sender, EventArgs e)
                        {
                            /// 攻城报捷.
                            /// 第一句：恭喜主公，我军顺利攻下了长安城！百姓父老，皆箪食壶浆以迎将军……  恢复先汉旧都，此意义非同小可，当再接再厉！取百姓毫厘之物，当付以报酬，严令各军执行！
                            string dialog1 = "恭喜主公，我军顺利攻下了" + GameDataManager.CityDataManager.ConvertCityName(battleField.DefendCity) + "城！百姓父老，皆箪食壶浆以迎将军……";
                            // The city display name in the first line comes from ConvertCityName
                            // applied to the captured battleField, evaluated when the delayed
                            // handler runs rather than now.
                            string dialog2 = "恢复先汉旧都，此意义非同小可，当再接再厉！取百姓毫厘之物，当付以报酬，严令各军执行！";
                            string relative1 = "Xu Shu";
                            string relative2 = "Zhuge Liang";
                            string[] dialog1Content = new string[] { dialog1, dialog2 };
                            string[] relative1Content = new string[] { relative1, relative2 };
                            // This panel passes no button labels, so it is plain dialog.
                            PopUpPanel firstPopUpPanel1 = new PopUpPanel(dialog1Content, relative1Content,
                            ShowScenePicType.YuXuShu.ToString());

                            firstPopUpPanel1.AfterExiting += delegate(object sender0, EventArgs e0)
                            {
                            };

                            MainGameScreen.Current.PopUpPanel = firstPopUpPanel1;
                        };
                        // The handler above is not run immediately. It is added with += to
                        // SeasonEvent alongside any existing subscribers, and SeasonEventTime is
                        // set to 3.0 so the AI fires it later.
                        Session.CurrentGameAI.SeasonEventTime = 3.0f;
                    }
                }
                else if (Session.Singleton.GameDataExpand.CurrentChapter == "第二十七篇 孟德兵败下野 玄德力辞封号")
                {

                    // In this chapter only a Liu Bei victory at Beiping queues the scene, again
                    // through the same SeasonEvent plus 3.0 delay mechanism.
                    if (battleField.Winner == "Liu Bei" && (battleField.DefendCity == "Beiping"))
                    {
                        /// 【激活剧情：攻城报捷】
                        Session.CurrentGameAI.SeasonEvent += delegate(object sender, EventArgs e)
                        {
                            /// 攻城报捷.
                            /// 第一句：恭喜主公，我军顺利攻下了北平城！ 第二句：啊，是吗，真令人长呼一口气……  第三句：那……主公小憩片刻，然後进城参加庆功宴吧！
                            string dialog1 = "恭喜主公，我军顺利攻下了" + GameDataManager.CityDataManager.ConvertCityName(battleField.DefendCity) + "城！";
                            string dialog2 = "啊，是吗，真令人长呼一口气……";
                            string dialog3 = "那……主公小憩片刻，然後进城参加庆功宴吧！";
                            string relative1 = "Zhuge Liang";
                            string relative2 = "Liu Bei";
                            string relative3 = "Xu Shu";
                            string[] dialog1Content = new string[] { dialog1, dialog2, dialog3 };
                            string[] relative1Content = new string[] { relative1, relative2, relative3 };
                            PopUpPanel firstPopUpPanel1 = new PopUpPanel(dialog1Content, relative1Content,
                            ShowScenePicType.YuXuShu.ToString());

                            firstPopUpPanel1.AfterExiting += delegate(object sender0, EventArgs e0)
                            {

                            };

                            MainGameScreen.Current.PopUpPanel = firstPopUpPanel1;
                        };
                        // Same delay value as the previous chapter's celebration scene.
                        Session.CurrentGameAI.SeasonEventTime = 3.0f;
                    }

                }
            }
        }

        /// <summary>
        /// 触发聘用武将时的相关剧情。
        /// </summary>
        /// <param name="gen"></param>
        /// <returns></returns>
        public static bool EmployeeGeneral(GeneralData gen)
        {
            // Scripted hires apply only in StoryMode. Each matching case assigns the general to
            // Liu Bei and returns true. Anything unmatched falls through to the open-hiring rules
            // below.
            if (Session.Singleton.GameDataExpand.GameType == GameType.StoryMode)
            {
                // The hire counts only when chapter, section and the general's name all match.
                // Hiring Jian Yong then advances the story to the next section.
                if (Session.Singleton.GameDataExpand.CurrentChapter == "第十二篇 关公单骑千里 古城兄弟聚义" &&
                    Session.Singleton.GameDataExpand.CurrentSection == "第二节 玄德招简雍" && gen.Name == "Jian Yong")
                {
                    gen.Emperor = "Liu Bei";
                    Session.Singleton.GameDataExpand.CurrentSection = "第三节 袁绍宫殿议";
                    return true;
                }
                else if (Session.Singleton.GameDataExpand.CurrentChapter == "第二十四篇 中原纷争又起 两川兵革再兴")
                {
                    if (Session.Singleton.GameDataExpand.CurrentSection == "第二节 录用马氏议")
                    {
                        // Either general can be hired on his own, but the section advances only
                        // once both serve Liu Bei. For example, hiring Ma Liang first leaves the
                        // section unchanged; hiring Ma Su afterwards finds both matching and moves
                        // to 第三节.
                        if (gen.Name == "Ma Liang" || gen.Name == "Ma Su")
                        {
                            gen.Emperor = "Liu Bei";
                            if (Session.Singleton.GameDataExpand.GeneralDataList.First(ge => ge.Name == "Ma Liang").Emperor == "Liu Bei")
                            {
                                if (Session.Singleton.GameDataExpand.GeneralDataList.First(ge => ge.Name == "Ma Su").Emperor == "Liu Bei")
                                {
                                    Session.Singleton.GameDataExpand.CurrentSection = "第三节 马良出使议";
                                }
                            }
                            // True is returned even when the section did not advance, because the
                            // hire itself succeeded.
                            return true;
                        }
                    }
                }

                else if (Session.Singleton.GameDataExpand.CurrentChapter == "第二十五篇 出奇兵入江汉 治仁策定南方")
                {
                    if (Session.Singleton.GameDataExpand.CurrentSection == "第三节 长沙宫殿议")
                    {
                        if (gen.Name == "Huang Zhong")
                        {
                            gen.Emperor = "Liu Bei";
                            Session.Singleton.GameDataExpand.CurrentSection = "第四节 前往武陵议";
                            // MustSelectGenerals is a single string of names joined by "、", so a
                            // new name is appended with that separator in front.
                            Session.Singleton.GameDataExpand.MustSelectGenerals += "、Huang Zhong";
                            return true;
                        }
                    }
                }
            }
            /// 以下是开放武将直接聘用。
            if (Session.Singleton.GameDataExpand.HeroTypeStatus >= HeroTypeStatus.KongNiZhenTian)
            {
                // Open hiring needs HeroTypeStatus at or past KongNiZhenTian in enum order, and a
                // general with no current Emperor. An already affiliated general ends at the final
                // return false.
                if (string.IsNullOrEmpty(gen.Emperor))
                {
                    // The player's own city count sets which score tiers are reachable; the
                    // general's Score picks the tier.
                    int cityNumber = Session.Singleton.GameDataExpand.Country.OwnCityList.Count;
                    int score = gen.Score;

                    bool ret = false;
                    // Tiers: score 75 or less needs 3 cities at a 1 in 2 chance; 76–79 needs 6 at
                    // 1 in 3; 80–85 needs 12 at 1 in 3; 86 and up needs 15 at 1 in 3. For example,
                    // score 82 with 10 cities falls in the 80–85 tier, fails the 12-city minimum
                    // and returns false without rolling.
                    if (score <= 75)
                    {
                        if (cityNumber >= 3)
                        {
                            Random random = new Random();
                            // Random.Next(0, 2) returns 0 or 1, so comparing with 1 gives an even
                            // chance. The later Next(0, 3) calls return 0–2, giving a one-in-three
                            // chance.
                            ret = (random.Next(0, 2) == 1);
                        }
                    }
                    else if (75 < score && score < 80)
                    {
                        if (cityNumber >= 6)
                        {
                            Random random = new Random();
                            ret = (random.Next(0, 3) == 1);
                        }
                    }
                    else if (80 <= score && score <= 85)
                    {
                        if (cityNumber >= 12)
                        {
                            Random random = new Random();
                            ret = (random.Next(0, 3) == 1);
                        }
                    }
                    else if (86 <= score)
                    {
                        if (cityNumber >= 15)
                        {
                            Random random = new Random();
                            ret = (random.Next(0, 3) == 1);
                        }
                    }

                    if (ret)
                    {
                        // Only a successful roll assigns the general to Liu Bei; a failed roll
                        // leaves him unaffiliated so he can be tried again.
                        gen.Emperor = "Liu Bei";
                    }
                    return ret;
                }
            }


            // Reached when no scripted case matched and either open hiring is not yet unlocked or
            // the general already has an Emperor.
            return false;
        }

        /// <summary>
        /// 取得武将的心声
        /// </summary>
        /// <param name="gen"></param>
        /// <returns></returns>
        public static string GetGeneralVoice(GeneralData gen, bool split)
        {
            // A GeneralData without a General record yields the empty string.
            if (gen.General != null)
            {
                // The highest of Politics, Intellect and Force picks the line pool. Ties go to the
                // first match in that order: Politics 80, Intellect 80, Force 70 gives the
                // political lines. Because the maximum always equals one of the three, one branch
                // always fills voice.
                int maxName = new int[] { gen.General.Politics, gen.General.Intellect, gen.General.Force }.Max();

                string[] voice = new string[0];

                if (maxName == gen.General.Politics)
                {
                    voice = new string[] { "黄天厚土，怜我大汉苍生！", "拯救苍生，舍我其谁！", "万丈高楼平地起，勿在浮沙筑高台。", "天下苍生，常在我心。今兮何兮，念民力之维艰。", "山川河流，在吾胸中。百转千回，丘壑自成。万民仰望，清明政治。",
                         "经世济国之道，不朽之盛事，首在吏治澄清。", "大丈夫生于天地之间，岂可久居于人下乎！", "用之在于机，显之在于势，成之在于君。", "大丈夫处世，当努力建功立业，着鞭在先。若为他人所取，悔之晚矣。", "观乎天文以察时变，观乎人文以化成天下。", 
                        "自古以来，有兴必有废，有盛必有衰，岂有不亡之国、不败之家乎？", "中原纷争不息，英雄何处可寻？" };
                }
                else if (maxName == gen.General.Intellect)
                {
                    voice = new string[] { "得遇明主，乃吾一生之志愿。", "飞鸟尽，良弓藏，狡兔死，走狗烹。功成身退，天之道。", "开心之果不独证，解脱之味不独饮。", "如人饮水，冷暖自知。得遇知音，三生有幸。", "闲云野鹤，吾之夙愿。清风明月，拂我心尘。", "千人之诺诺，不如一士之谔谔。",
                        "静听鸟语花香，漫赏云卷云舒。", "三军可夺帅也，匹夫不可夺志也。", "上盈其志，下务其功；悠悠黄河，吾其济乎！", "为社稷之臣，若不能匡君救主，则空生天地间耳！", "愿尽施犬马之劳，以报明君知遇之恩也。", "弱者联纵协防，强者远交近攻。"};
                }
                else if (maxName == gen.General.Force)
                {
                    voice = new string[] { "中原纷争不息，英雄何处可寻？", "文能安邦，武可定国。明君有我辅佐，大业可成。", "天地风云，龙虎蛇鸟。看吾施展十八般武艺！", "一将无能，累死三军。吾之兵法，乃传自孙武。", "一将功成万骨枯，思之令人断肠。", 
                        "练兵之要，用兵之道，已明矣。有吾操练三军，虎贲之师，指日可待。", "将之所以为威者，号令也。士之所以轻战者，用命也。", "杀一人而三军震者，杀之。赏一人而万人悦者，赏之。 ", "插标卖首者，吾不屑也。愿得一上将军，与之大战三百回合。",
                        "棋逢对手，将遇良才。请使君拨马，与我一战。", "吾之忠义，慨然冲宇宙，浩然震江山。还望明君察之！", "明公，敌方势力强大，不可不察之，今外患之余尚有内忧啊。" };
                }
                // One line is drawn at random from the chosen pool.
                string ret = GenericTools.GetListRandom<string>(voice.ToList());
                if (split)
                {
                    // When split is requested, the chosen line is passed through
                    // WordTools.SplitLineString with 14 and that result is returned instead.
                    ret = WordTools.SplitLineString(ret, 14);
                }

                return ret;
            }
            return "";
        }

        /// <summary>
        /// 执行AI逻辑。
        /// </summary>
        /// <param name="month"></param>
        public static void ProcessGameAI(int month)
        {
            Country caoCountry = null;
            // The country lookup runs under a lock on CountryList, so it does not interleave with
            // other code locking the same list. The found reference is then used after the lock is
            // released.
            lock (Session.Singleton.GameDataExpand.CountryList)
            {
                // FirstOrDefault yields null when no country has Cao Cao as Emperor. The check
                // below then skips all AI work.
                caoCountry = Session.Singleton.GameDataExpand.CountryList.FirstOrDefault(co => co.Emperor == "Cao Cao");
            }
            /// 判断曹魏是否尚存
            if (caoCountry != null && caoCountry.CityNumber > 0)
            {
                // The player's three premier officers are read once. The minister is the speaker
                // of the appointment notice, and the general is passed to the AI routines below.
                string premierMinister = Session.Singleton.GameDataExpand.Country.PremierMinister;
                string premierGeneral = Session.Singleton.GameDataExpand.Country.PremierGeneral;
                string premierCensor = Session.Singleton.GameDataExpand.Country.PremierCensor;

                /// 短日执行的情况.
                if (month == 2)
                {
                    // In month 2 the rival fills its offices. A notice panel appears only if
                    // AutoSetOfficers returns a non-empty summary, built with the name converters
                    // for country, emperor and capital.
                    string appointSummary = caoCountry.AutoSetOfficers(false);
                    if (!string.IsNullOrEmpty(appointSummary))
                    {
                        string dialogSpeaker = "启禀主公，" + GameDataManager.GeneralManager.ConvertNPCName(caoCountry.CountryName) + "国君主" + GameDataManager.GeneralManager.ConvertGeneralName(caoCountry.Emperor)
                            + "在都城" + GameDataManager.CityDataManager.ConvertCityName(caoCountry.Capital) + "新任命" + appointSummary + "。";

                        string[] dialogContents = new string[] { dialogSpeaker };
                        // A single line spoken by the player's premier minister.
                        string[] relatives = new string[] { premierMinister };
                        MainGameScreen.Current.PopUpPanel = new PopUpPanel(dialogContents, relatives,
                            ShowScenePicType.YingGeYanWu.ToString());
                    }
                }

                /// 长日执行的情况.
                if (month == 4)
                {
                    // Month 4 prepares the rival's forces and month 8 sends it against a nearby
                    // city, with Liu Bei passed as the target. Other months skip both, though the
                    // month-2 appointment check above is separate and still runs.
                    GameAI.CountryPrepareForcePower(caoCountry, premierGeneral);
                }
                else if (month == 8)
                {
                    GameAI.CountryAttachNearCity(caoCountry, "Liu Bei", premierGeneral);
                }

                #region -- 手动执行触发剧情(特殊情况的处理) --
                /// 第二十七篇 孟德兵败下野 玄德力辞封号
                /// 当曹魏仅存一城北平时事件触发
                if (Session.Singleton.GameDataExpand.CurrentChapter == "第二十七篇 孟德兵败下野 玄德力辞封号")
                {
                    // The final-siege event needs the rival reduced to exactly one city, and that
                    // city must be Beiping.
                    if (caoCountry.CityNumber == 1)
                    {
                        if (caoCountry.OwnCityList[0].Name == "Beiping")
                        {
                            /// 激活诸葛亮建议主公称皇帝大战北平的选项。
                            Session.Singleton.GameDataExpand.HeroTypeStatus = HeroTypeStatus.JiangShanYiTong;

                            // CanBeTravelled is a "、"-separated string of city names, so appending
                            // Beiping adds it to the travel destinations.
                            Session.Singleton.GameDataExpand.CanBeTravelled += "、" + "Beiping";
                            // Beiping is switched to the ToDefendTheCity strategy.
                            Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Beiping").CityDefenceStrategy = CityDefenceStrategy.ToDefendTheCity;

                            /// 状态激活后，给予玩家提示对话框
                            PopUpPanel firstPopUpPanel = new PopUpPanel(new string[] {
                                "恭喜主公，我军现已扫清外围，兵困其都城……奈何曹孟德仍顽强抵挡，当可一鼓而下！",
                                "是啊……现可会集各路诸侯，率精锐冲锋！" },
                                    new string[] { "Zhuge Liang", "Liu Bei" }, ShowScenePicType.QunShiYiLun.ToString());
                            firstPopUpPanel.AfterExiting += delegate(object sender, EventArgs e)
                            {

                            };
                            // The prompt is shown after the state changes above have been made.
                            MainGameScreen.Current.PopUpPanel = firstPopUpPanel;

                        }
                    }
                }
                #endregion

            }//#End  if (caoCountry.CityNumber > 0)
        }

        /// <summary>
        /// 触发试玩结束时的欢迎对话。
        /// </summary>
        public static void GuideTrial()
        {
            GamePay selectedGamePay = null;
            // ContainProduct fills selectedGamePay through the ref parameter, and its Title is
            // used in the message. The trial-end dialog appears only when the product is not
            // owned.
            if (!InAppPaymentBase.Current.ContainProduct("FiveActs", ref selectedGamePay))
            { ///弹出欢迎对话框，根据不同产品显示主题。
                // On this product the panel has no choice buttons, and both responses save and
                // exit. Other products get the two-button version further down.
                if (SeasonBase.Product == "CreatorsSeason")
                {
                    string dialog1 = "寒来暑往，冬去春来……汉末以来，百姓处水深火热之中，幸得将军转战南北，拯救苍生。诚百姓仰望已久之明君，如久旱之逢甘霖。";
                    string dialog2 = string.Format("正雄视天下，积极进取之时，主公何忍离去？请获取【{0}】以继续本游戏，当前进度在自动保存位。",selectedGamePay.Title);

                    string[] dialog1Content = new string[] { dialog1, dialog2 };
                    string[] relativesContent = new string[] { "Navy Commander", "Navy Commander" };

                    PopUpPanel firstPopUpPanel1 = new PopUpPanel(dialog1Content, relativesContent,
                                                    ShowScenePicType.ShouJiangLaiBao.ToString(), null, null, true);
                    firstPopUpPanel1.ExitWhenAccepted = false;

                    firstPopUpPanel1.Accepted += delegate(object sender0, EventArgs e0)
                    {
                        /// 记录进度
                        /// 记录并退出游戏
                        Session.Save(0, true);
                        // After saving to slot 0, which the message calls the auto-save slot, the
                        // current rank is fetched. If a user is signed in, the rank score is
                        // copied to the user as a string and the user is written to GameUser.jso.
                        // The rank is then written, and the game exits whether or not a rank was
                        // found.
                        GamerRank gamerRank = SeasonTools.GetCurrentGamerRank();
                        if (gamerRank != null)
                        {
                            if (Session.GameUser != null)
                            {
                                Session.GameUser.Score = gamerRank.UserScore.ToString();
                                SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true);
                            }

                            SeasonTools.WriteGamerRank(gamerRank);
                        }
                        ActionManager.ExitGame();
                    };
                    // Cancelling runs the same save, rank and exit sequence as accepting, so
                    // either response ends the session.
                    firstPopUpPanel1.Cancelled += delegate(object sender0, EventArgs e0)
                    {
                        ///记录并退出游戏
                        Session.Save(0, true);

                        GamerRank gamerRank = SeasonTools.GetCurrentGamerRank();
                        if (gamerRank != null)
                        {
                            if (Session.GameUser != null)
                            {
                                Session.GameUser.Score = gamerRank.UserScore.ToString();
                                SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true);
                            }

                            SeasonTools.WriteGamerRank(gamerRank);
                        }

                        ActionManager.ExitGame();
                    };
                    MainGameScreen.Current.PopUpPanel = firstPopUpPanel1;
                    // Returning here stops the two-button panel below from also being built.
                    return;
                }

                string dialog_1 = "寒来暑往，冬去春来……汉末以来，百姓处水深火热之中，幸得将军转战南北，拯救苍生。诚百姓仰望已久之明君，如久旱之逢甘霖。";
                string dialog_2 = string.Format("正雄视天下，积极进取之时，主公何忍离去？请获取【{0}】以继续本游戏，当前进度在自动保存位。", selectedGamePay.Title);

                string[] dialog_1Content = new string[] { dialog_1, dialog_2 };
                string[] relativesContent2 = new string[] { "Navy Commander", "Navy Commander" };
                // The first label corresponds to Accepted, which opens the expansion screen; the
                // second corresponds to Cancelled, which saves and exits.
                string[] buttonTexts = new string[] { "剧情扩展", "回主菜单" };

                PopUpPanel firstPopUpPanel = new PopUpPanel(dialog_1Content, relativesContent2,
                                                ShowScenePicType.ShouJiangLaiBao.ToString(), null, buttonTexts, true);
                firstPopUpPanel.ExitWhenAccepted = false;

                firstPopUpPanel.Accepted += delegate(object sender0, EventArgs e0)
                {
                    // Accepting only pushes a SeasonGameScreen onto the screen manager. Nothing is
                    // saved and the game does not exit.
                    CoreGame.Current.ScreenManager.AddScreen(new SeasonGameScreen());
                };

                firstPopUpPanel.Cancelled += delegate(object sender0, EventArgs e0)
                {
                    /// 记录进度
                    /// 记录并退出游戏
                    Session.Save(0, true);
                    // Same save-to-slot-0, rank recording and exit sequence as in the single-path
                    // variant above.
                    GamerRank gamerRank = SeasonTools.GetCurrentGamerRank();
                    if (gamerRank != null)
                    {
                        if (Session.GameUser != null)
                        {
                            Session.GameUser.Score = gamerRank.UserScore.ToString();
                            SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true);
                        }

                        SeasonTools.WriteGamerRank(gamerRank);
                    }
                    ActionManager.ExitGame();
                };
                // Nothing appears until the panel is assigned to the main screen, after both
                // handlers are attached.
                MainGameScreen.Current.PopUpPanel = firstPopUpPanel;
            }
        }
    }
}
