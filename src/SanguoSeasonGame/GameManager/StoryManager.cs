/*
 * Queues the opening story sequence for a new game by attaching handlers to
 * Session.CurrentGameAI.SeasonEvent and then setting SeasonEventTime, so that each step runs after
 * a short delay. Scenario games first show an act and chapter title panel. When that panel exits,
 * a second delayed step clears tutorial mode and, on a first run, shows an introduction popup with
 * a language choice, then enters the city view of the player's current location. Other game types
 * show a guide panel and then a brief welcome popup, only while HasTutorial is false. The
 * HasTutorial flag on the passed game data keeps these introductions to one showing.
 */
using System;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;
using SanguoSeason.GamePanels.ControlPanels;

namespace SanguoSeasonGame.GameManager
{
    public static partial class StoryManager
    {
        /// <summary>
        /// Each handler is attached before its delay is set, so the AI fires the step that has just
        /// been queued.
        /// </summary>
        public static void ActiveStartEvent(GameDataExpand gameDataExpand, GameType gameType)
        {
            if (gameType == GameType.Scenario)
            {
                Session.CurrentGameAI.SeasonEvent +=
                    (sender, e) =>
                    {
                        // 开场章节 第一幕 第一回
                        MainGameScreen.Current.SelectTargetType = SelectTargetType.None;
                        // 取得ActInfo和ChapterInfo的内容
                        string[] act = Session.Singleton.GameDataExpand.CurrentAct.Split(' ');
                        // Splitting on single spaces means the non-English branch needs at least
                        // two words in CurrentAct and three in CurrentChapter, or indexing throws.
                        string[] chapter = Session.Singleton.GameDataExpand.CurrentChapter.Split(' ');
                        // Given CurrentAct "A B" and CurrentChapter "C D E", English gives "B"
                        // plus two spaces plus "C", and other languages give "B C". Replace
                        // removes every occurrence of the first word, not just the leading one.
                        string title = (Session.IsEnglish
                        ? (Session.Singleton.GameDataExpand.CurrentAct.Replace(act[0], "").Trim() + " ")
                        : Session.Singleton.GameDataExpand.CurrentAct.Split(' ')[1])
                        + " " + chapter[0];
                        // With the same example, both branches yield "D E". English keeps
                        // everything after the first chapter word, while the other branch keeps
                        // only the second and third words.
                        string subTitle = Session.IsEnglish 
                        ? Session.Singleton.GameDataExpand.CurrentChapter.Replace(chapter[0], "").Trim()
                        : (chapter[1] + " "
                        + chapter[2]);
                        // 显示第一幕 第一回内容
                        var panel = new SeasonActPanel(title, subTitle);
                        // The game itself starts only after the title panel closes, which chains
                        // the next delayed step from its exit.
                        panel.AfterExiting +=
                            (sender1, e1) =>
                            {
                                // 开始游戏的正式内容
                                Session.CurrentGameAI.SeasonEvent +=
                                    (sender2, e2) =>
                                    {
                                        // Tutorial mode is switched off on every scenario start,
                                        // even when the introduction was already seen.
                                        gameDataExpand.IsTutorialMode = false;
                                        if (!gameDataExpand.HasTutorial)
                                        {
                                            // The flag is set before the popup shows, so reaching
                                            // this point again will not repeat the introduction.
                                            gameDataExpand.HasTutorial = true;
                                            // A null button list means English players get no
                                            // language choice. Chinese players get two buttons
                                            // that feed the Accepted and Cancelled handlers below.
                                            var ops = Session.IsEnglish ? null : new[] { "简体中文", "传统中文" };
                                            var msg = Session.IsEnglish ? new[]
                                            {
                                                "Welcome to the World of Three Kingdoms! My name is Xu Shao, please allow me to introduce you the beauty and the age of Humanism.",
                                                "Later we will enter into the Pingyuan city, that's your hometown. You will begin to fight from here, until the unification of the world.",
                                                "Work hard, listen to the sound of your heart!"
                                            } : new[]
                                            {
                                                "欢迎明公来到三国春秋的世界！本人姓许，名劭，字子将，善识人。",
                                                "请尽情体验三国时代海天云阔之盛境，为生民立命，为万世开太平！",
                                                "您将经历的故事分五幕：英雄出世、逐鹿中原、赤壁之战、应运东南与江山入画，共计二十八篇。",
                                                "稍候将进入平原城，此乃明公之故乡。明公将在此起兵，直至统一天下。",
                                                "请选择要显示的语言，可以在游戏配置中再次更改。"};
                                            // The scene picture is passed as the enum value here,
                                            // while the other branch passes its string name.
                                            var panel1 = new PopUpPanel(ShowScenePicType.DengGaoWangYuan, msg, new[]{ "Xu Shao", "Xu Shao", "Xu Shao", "Xu Shao", "Xu Shao" }, buttons: ops);
                                            panel1.Accepted +=
                                                (sender3, e3) =>
                                                {
                                                    // The setting is saved and the content reloaded only
                                                    // when the choice differs from the current language,
                                                    // which avoids a needless reload.
                                                    if (Setting.Current.Language != "简体")
                                                    {
                                                        Setting.Current.Language = "简体";
                                                        Setting.Save();
                                                        Session.LoadAncientContent(Setting.Current.Language);
                                                    }
                                                };
                                            panel1.Cancelled +=
                                                (sender4, e4) =>
                                                {
                                                    // This mirrors the Accepted handler for the other
                                                    // language value, again doing nothing if it is
                                                    // already selected.
                                                    if (Setting.Current.Language != "传统")
                                                    {
                                                        Setting.Current.Language = "传统";
                                                        Setting.Save();
                                                        Session.LoadAncientContent(Setting.Current.Language);
                                                    }
                                                };
                                            panel1.AfterExiting +=
                                                (sender3, e3) =>
                                                {
                                                    gameDataExpand.HasTutorial = true;
                                                    CityData cityData = null;
                                                    Travel travel = null;
                                                    // FindNowLive fills both ref variables, which start
                                                    // as null, but only the city is used to open the
                                                    // city view.
                                                    ControlPanel.GoToNowLive(true);
                                                    ControlPanel.FindNowLive(ref cityData, ref travel);
                                                    ControlPanel.Current.EntryCityView(cityData);
                                                };
                                            // Assigning the panel to the screen is what displays
                                            // it; the handlers above must be attached before this.
                                            MainGameScreen.Current.PopUpPanel = panel1;
                                        }
                                    };
                                // This delay fires the step queued just above, 1.5 seconds after
                                // the title panel exits.
                                Session.CurrentGameAI.SeasonEventTime = 1.5f;
                            };
                        MainGameScreen.Current.SeasonActPanel = panel;
                    };
                // This is the delay before the title panel appears, about one second after start.
                Session.CurrentGameAI.SeasonEventTime = 1f;
            }
            else if (!gameDataExpand.HasTutorial)
            {
                // Non-scenario games get this branch only when the introduction has not been seen.
                Session.CurrentGameAI.SeasonEvent +=
                    (sender, e) =>
                    {
                        MainGameScreen.Current.SeasonGuidePanel = new SeasonGuidePanel();
                        // The welcome popup is queued only after the guide view exits, so the two
                        // panels never overlap.
                        MainGameScreen.Current.SeasonGuidePanel.OnExitGuidView +=
                            (sender1, e1) =>
                            {
                                // 显示开始天下这个内容
                                Session.CurrentGameAI.SeasonEvent += (sender0, e0) =>
                                {
                                    // The popup is disposed on its own through autoDispose, so it
                                    // needs no exit handler here.
                                    var panel = new PopUpPanel(new[]{
                                            "欢迎明公来到三国春秋的世界！本人姓许，名劭，字子将，善识人。",
                                            "请尽情体验三国时代海天云阔之盛境，为生民立命，为万世开太平！"
                                        }, new[] { "Xu Shao", "Xu Shao" }, ShowScenePicType.ShouJiangLaiBao.ToString(), autoDispose: true);
                                    MainGameScreen.Current.PopUpPanel = panel;
                                    // The flag is set once the popup is shown, so later starts
                                    // skip both the guide and the welcome.
                                    gameDataExpand.HasTutorial = true;
                                };
                                Session.CurrentGameAI.SeasonEventTime = 1.5f;
                            };
                    };
                // This delay, two seconds, sets when the guide panel appears.
                Session.CurrentGameAI.SeasonEventTime = 2;
            }
        }
    }
}
