extern alias server;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.Tools;
using SanguoSeasonGame.GameManager;
using SeasonContracts;
using Xunit;

namespace SanguoSeason.Tests
{
    /// <summary>
    /// The hero campaign from its start, its opening, story, task list and
    /// treasury silver; the world tick of GameAI and the shipped data.
    /// </summary>
    [Collection("Game")]
    public class CampaignTests : IDisposable
    {
        /// <summary>Session.floatPerHour: seconds of game time that make one hour.</summary>
        const float Hour = 0.05f;

        readonly GameFixture game;
        readonly string language;
        readonly int? seasonAct;

        public CampaignTests(GameFixture game)
        {
            this.game = game;
            language = game.Run(() => Setting.Current.Language);
            seasonAct = game.Run(() => Setting.Current.SeasonAct);
        }

        /// <summary>The welcome's language choice and a new chapter's act progress are saved settings: put back.</summary>
        public void Dispose()
        {
            game.Run(() =>
            {
                if (Setting.Current.Language != language)
                {
                    Setting.Current.Language = language;
                    Session.LoadAncientContent(language);
                }
                Setting.Current.SeasonAct = seasonAct;
                Setting.Save();
            });
        }

        static GameDataExpand Expand
        {
            get { return Session.Singleton.GameDataExpand; }
        }

        static CityData City(string name)
        {
            return Expand.CityDataList.First(cd => cd.Name == name);
        }

        /// <summary>The act's button on the hero screen, pressed as a player does, up to the map.</summary>
        void StartHero(int act)
        {
            var menu = game.Home();
            game.Press(menu, "btNewGame");
            game.Press(game.Screen<NewGameScreen>(), "btHero");
            var hero = game.Screen<HeroGameScreen>();
            game.Run(() => GameFixture.Field<List<ButtonTexture>>(hero, "btActs")[act].PressButton());
            game.Until(() => hero.EntryTime > 0.6f && GameFixture.Field<TextPanel>(hero, "textPanel").Ready, 900);
            game.Press(hero, "btStart");
            game.Until(() => MainGameScreen.Current != null && ControlPanel.Current != null
                && !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen), 1500);
        }

        /// <summary>The popup in front (game thread only).</summary>
        static PopUpPanel Popup()
        {
            return CityViewScreen.Current != null && CityViewScreen.Current.PopUpPanel != null ? CityViewScreen.Current.PopUpPanel
                : MainGameScreen.Current != null ? MainGameScreen.Current.PopUpPanel : null;
        }

        /// <summary>
        /// Waits for a popup, reads it to its last message and answers with its first (or second)
        /// button, or a tap when it has none. Returns its messages, line breaks removed.
        /// </summary>
        string[] Answer(bool first = true, bool closes = true)
        {
            game.Until(() => Popup() != null && GameFixture.Field<float>(Popup(), "entryTime") >= 1f, 1500);
            var pop = game.Run(Popup);
            var text = game.Run(() => GameFixture.Field<string[]>(pop, "Message"));
            game.Run(() => { pop.MessageIndex = text.Length - 1; pop.LastClickTime = null; });
            var at = game.Run(() => GameFixture.Field<Vector2>(pop, "Position") + (pop.btAccept == null ? new Vector2(200, 300)
                : (first ? pop.btAccept : pop.btCancel).Position + new Vector2(10, 10)));
            game.Tap((int)at.X, (int)at.Y);
            if (closes)
                game.Until(() => Popup() != pop, 300);
            return text.Select(t => t.Replace("\r\n", "")).ToArray();
        }

        /// <summary>The opening of a hero act: the title card, tapped away, and the welcome, answered 简体中文.</summary>
        void Opening()
        {
            game.Until(() => MainGameScreen.Current.SeasonActPanel != null, 900);
            game.Frames(70);
            game.Tap(400, 240);
            Answer();
            game.Until(() => CityViewScreen.Current != null, 900);
        }

        void ToMap()
        {
            game.Run(() => ActionManager.ExitCityView());
            game.Until(() => CityViewScreen.Current == null && CoreGame.Current.ScreenManager.Screens.Last() is MainGameScreen, 300);
        }

        /// <summary>The story at the given section, and the hero back in Pingyuan's streets.</summary>
        void Section(string chapter, string section)
        {
            ToMap();
            game.Run(() =>
            {
                Expand.CurrentChapter = chapter;
                Expand.CurrentSection = section;
                ActionManager.EntryCityView("Pingyuan");
            });
        }

        void PressBuilding(string name)
        {
            game.Until(() => CityViewScreen.Current != null && CityViewScreen.Current.EntryTime > 1f, 900);
            game.Run(() => GameFixture.Field<List<ButtonTexture>>(CityViewScreen.Current, "btBuildingList").First(b => b.Name == name).PressButton());
            game.Frames(2);
        }

        /// <summary>Taps through the open building's dialogue until it ends or a popup shows.</summary>
        void Talk()
        {
            for (int i = 0; i < 60 && game.Run(() => Popup() == null && CityViewScreen.Current != null && CityViewScreen.Current.currentCityContent != null
                && GameFixture.Field<CityViewType>(CityViewScreen.Current.currentCityContent, "cityViewType") == CityViewType.Chat); i++)
            {
                game.Tap(300, 90);
                game.Frames(15);
            }
        }

        void BackToStreet()
        {
            game.Run(() => GameFixture.Field<List<ButtonTexture>>(CityViewScreen.Current.currentCityContent, "btCommands").First(b => b.ID == "BackToStreet").PressButton());
            game.Until(() => CityViewScreen.Current.currentCityContent == null);
        }

        /// <summary>
        /// Act 2 of the hero story shows the purchase prompt and no start button while
        /// "HeroLiuBei" is not owned; act 1 starts its scenario at Pingyuan. Once a test's own
        /// purchase adds the product, act 2 starts its own scenario, and the title card of a new
        /// chapter there raises the saved act progress, never lowering it; once Lu Bu's attack on
        /// Xuchang is talked over, his army withdraws to Xiapi.
        /// </summary>
        [Fact]
        public void HeroCampaignStartsActOneAndGatesActTwo()
        {
            string products = game.Run(() => Session.GameUser.Products);
            try
            {
                game.Run(() => Session.GameUser.Products = "");
                var menu = game.Home();
                game.Press(menu, "btNewGame");
                game.Press(game.Screen<NewGameScreen>(), "btHero");
                var hero = game.Screen<HeroGameScreen>();
                game.Run(() => GameFixture.Field<List<ButtonTexture>>(hero, "btActs")[1].PressButton());
                game.Until(() => hero.PopUpPanel != null, 900);
                Assert.Contains("【仁德之路】", string.Join("", game.Run(() => GameFixture.Field<string[]>(hero.PopUpPanel, "Message"))).Replace("\r\n", ""));
                Assert.False(game.Run(() => GameFixture.Field<ButtonTexture>(hero, "btStart").Visible));

                StartHero(0);
                Assert.Equal(new[] { "第一幕 英雄出世", "Liu Bei", "Pingyuan" }, game.Run(() => new[] { Expand.CurrentAct, Expand.BattleHeroName, Expand.BattleHero.AtCity }));
                game.Leave();

                game.Run(() => InAppPaymentBase.Current.AddProduct("HeroLiuBei"));
                StartHero(1);
                Assert.Equal(new[] { "第二幕 逐鹿中原", "Xuzhou" }, game.Run(() => new[] { Expand.CurrentAct, Expand.BattleHero.AtCity }));
                Assert.Contains(game.Run(() => Expand.CountryList), co => co.Emperor == "Cao Cao");
                Opening();
                ToMap();
                foreach (var (before, after) in new[] { (0, 1), (3, 3) })
                {
                    game.Run(() => { Setting.Current.SeasonAct = before; ActionManager.PerformNewChapter(); });
                    game.Until(() => MainGameScreen.Current.SeasonActPanel != null, 300);
                    Assert.Equal("逐鹿中原 第三篇", game.Run(() => GameFixture.Field<string>(MainGameScreen.Current.SeasonActPanel, "Act")));
                    Assert.Equal(after, game.Run(() => Setting.Current.SeasonAct));
                    game.Frames(70);
                    game.Tap(400, 240);
                    game.Until(() => MainGameScreen.Current.SeasonActPanel == null && !Session.CurrentGameAI.HasSeasonEvent, 300);
                }

                game.Run(() => StoryManager.ActiveEvent("ShouJiangLaiBao", null));
                Answer();
                game.Until(() => Expand.TravelList.Any(t => t.TargetCity == "Xuchang"));
                game.Run(() => Expand.TravelList.Single(t => t.TargetCity == "Xuchang").TravelState = TravelState.Residence);
                Assert.Equal("来些粮食，救接抵挡刘辟兵马，符应下邳城兵！", Answer()[0]);
                game.Until(() => Expand.TravelList.Any(t => t.TargetCity == "Xiapi" && t.GeneralDataList.Any(ge => ge.Name == "Lu Bu")));
                game.Run(() => Expand.TravelList.Clear());
            }
            finally
            {
                game.Run(() => { Session.GameUser.Products = products; SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true); });
                game.Leave();
            }
        }

        /// <summary>
        /// After the fly-over a new hero campaign shows its act and chapter card, then Xu
        /// Shao's welcome, whose last line asks for the language; 传统中文 is kept in the settings,
        /// the tutorial is marked seen and the hero's city opens.
        /// </summary>
        [Fact]
        public void OpeningShowsActCardThenWelcomeWithLanguageChoice()
        {
            StartHero(0);
            try
            {
                game.Until(() => MainGameScreen.Current.SeasonActPanel != null, 900);
                var card = game.Run(() => MainGameScreen.Current.SeasonActPanel);
                Assert.Equal(new[] { "英雄出世 第一篇", "黄巾蜂起 桃园结义" },
                    game.Run(() => new[] { GameFixture.Field<string>(card, "Act"), GameFixture.Field<string>(card, "Chapter") }));
                game.Frames(70);
                game.Tap(400, 240);
                game.Until(() => Popup() != null, 600);
                var welcome = game.Run(Popup);
                Assert.Equal(new[] { "简体中文", "传统中文" }, game.Run(() => new[] { welcome.btAccept.ViewText, welcome.btCancel.ViewText }));
                var lines = Answer(false);
                Assert.Equal(5, lines.Length);
                Assert.Contains("许", lines[0]);
                Assert.Equal("传统", game.Run(() => Setting.Current.Language));
                Assert.Contains("\"Language\":\"传统\"", File.ReadAllText(Path.Combine(game.UserDir, "Setting.config")));
                game.Until(() => CityViewScreen.Current != null, 900);
                Assert.Equal("Pingyuan", game.Run(() => CityViewScreen.Current.viewCityData.Name));
                Assert.True(game.Run(() => Expand.HasTutorial && !Expand.IsTutorialMode));
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// Act 1 played by the guide alone. In Pingyuan's palace the first
        /// play's last line starts the Yellow Turbans' story (three scenes, then Jinyang falls to
        /// them and Zhang Jiao marches on Ye); the camp's play then starts the next chapter: on
        /// leaving the city its card shows, and Liu Bei's march on Ye, which the player cannot
        /// redirect, begins, with the task list showing both sections done and the new chapter's
        /// first under way. Halfway the brothers meet the Yellow Turbans (that scene's lines pass by
        /// themselves): their marches are called off, Zhang Jiao retreats to Anding, and after the
        /// victory the march goes on to Ye and back to Pingyuan, where the next two palace plays end
        /// the trial.
        /// </summary>
        [Fact]
        public void ActOnePlaysFromItsOpeningToTheEndOfTheTrial()
        {
            StartHero(0);
            try
            {
                Opening();
                PressBuilding("Palace");
                Talk();
                Assert.Equal("第二节 平原军营议", game.Run(() => Expand.CurrentSection));
                Assert.StartsWith("建宁二年四月望日", Answer()[0]);
                Assert.StartsWith("时巨鹿郡有兄弟三人", Answer()[0]);
                Assert.StartsWith("角乃立三十六方", Answer()[0]);
                Assert.Equal("Yellow Turbans", game.Run(() => City("Jinyang").Owner));
                var march = game.Run(() => Expand.TravelList.Single());
                Assert.Equal(new[] { "Zhang Jiao", "Ye", "张角军往攻邺城", "Yellow Turbans" }, new[] { march.Captain, march.TargetCity, march.OnTravelArrivedEventId, march.Owner });

                Talk();
                BackToStreet();
                PressBuilding("Camp");
                Talk();
                game.Until(() => CityViewScreen.Current == null && MainGameScreen.Current.SeasonActPanel != null, 600);
                Assert.Equal("英雄出世 第二篇", game.Run(() => GameFixture.Field<string>(MainGameScreen.Current.SeasonActPanel, "Act")));
                Assert.Equal("第二篇 十常侍乱政 董卓进京", game.Run(() => Expand.CurrentChapter));
                game.Frames(70);
                game.Tap(400, 240);
                Assert.Equal(4, Answer().Length);
                game.Until(() => Expand.TravelList.Any(t => t.Captain == "Liu Bei"));
                var liuBei = game.Run(() => Expand.TravelList.First(t => t.Captain == "Liu Bei"));
                Assert.Equal("Ye", liuBei.TargetCity);
                Assert.True(liuBei.CannotControl);

                game.Until(() => MainGameScreen.Current.PopUpPanel == null && MainGameScreen.Current.SeasonActPanel == null, 300);
                game.Press(ControlPanel.Current, "btTaskGuide");
                var tasks = game.Run(() => MainGameScreen.Current.seasonTaskPanel);
                var rows = game.Run(() => GameFixture.Field<System.Collections.IList>(tasks, "TaskItemList")
                    .Cast<SeasonTaskPanel.TaskItem>().Select(t => string.Join("/", t.Contents)).ToArray());
                Assert.Equal(new[]
                {
                    "第一幕 英雄出世", "【第一篇 黄巾蜂起 桃园结义】", "一/节 平原宫殿议/Pingyuan/Palace/Guan Yu/已完成", "二/节 平原军营议/Pingyuan/Camp/Zhang Fei/已完成",
                    "【第二篇 十常侍乱政 董卓进京】", "一/节 平原闻变议/Pingyuan/Palace/Jian Yong/进行中"
                }, rows);
                game.Press(tasks, "btBack");
                game.Until(() => MainGameScreen.Current.seasonTaskPanel == null);

                game.Until(() => Popup() != null && string.Concat(GameFixture.Field<string[]>(Popup(), "Message")).Replace("\r\n", "").StartsWith("It's so cold....The air is freezing!"), 1500);
                var cold = game.Run(Popup);
                game.Until(() => Popup() != cold, 600);
                Assert.Equal(TravelState.Residence, game.Run(() => liuBei.TravelState));
                Assert.DoesNotContain(game.Run(() => Expand.TravelList), t => t.Owner == "Yellow Turbans");
                Assert.Equal(4, Answer().Length);
                Assert.Equal("Great, we win!", Answer()[0]);
                Assert.Equal("Yellow Turbans", game.Run(() => City("Anding").Owner));
                game.Until(() => liuBei.TravelState == TravelState.NormalSpeed && City("Anding").Generals.Contains("Zhang Jiao"));
                game.Until(() => !Expand.TravelList.Contains(liuBei), 900);
                var back = game.Run(() => Expand.TravelList.Single(t => t.Captain == "Liu Bei"));
                Assert.Equal(new[] { "Ye", "Pingyuan" }, new[] { back.FromCity, back.TargetCity });
                game.Until(() => !Expand.TravelList.Contains(back), 900);
                Assert.Subset(game.Run(() => City("Pingyuan").Generals.Split(',').ToHashSet()), new HashSet<string> { "Liu Bei", "Guan Yu", "Zhang Fei", "Jian Yong" });

                var pingyuan = game.Run(() => City("Pingyuan").City.Position);
                game.Run(() => MainGameScreen.Current.SetScreenPos(pingyuan + new Vector2(200, 0)));
                var at = game.Run(() => pingyuan - MainGameScreen.Current.screenPos);
                game.Tap((int)at.X, (int)at.Y);
                at = game.Run(() => ControlPanel.Current.btCityControls.First(b => b.Name == "Entry").Position + new Vector2(6, 6));
                game.Tap((int)at.X, (int)at.Y);
                PressBuilding("Palace");
                Talk();
                Assert.Equal("汝等是何人？", Answer()[0]);
                Answer();
                Talk();
                Assert.Equal("第二节 陈留檄文至", game.Run(() => Expand.CurrentSection));
                BackToStreet();
                PressBuilding("Palace");
                Talk();
                game.Until(() => CityViewScreen.Current == null, 300);
                Assert.Contains("【五幕剧情】", Answer(true, false)[1]);
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// The next play sends Dong Zhuo's army from Anding to Luoyang; the world
        /// tick moves it day by day, and its arrival takes the empty city and fires the story tied
        /// to it: Cao Cao leaves Luoyang for Chenliu.
        /// </summary>
        [Fact]
        public void ArmyArrivalFiresItsStory()
        {
            StartHero(0);
            try
            {
                Opening();
                Section("第二篇 十常侍乱政 董卓进京", "第一节 平原闻变议");
                PressBuilding("Palace");
                Talk();
                Assert.Equal("汝等是何人？", Answer()[0]);
                Answer();
                Talk();
                BackToStreet();
                ToMap();
                var dong = game.Run(() => Expand.TravelList.Single());
                Assert.Equal(new[] { "Dong Zhuo", "Anding", "Luoyang", "董卓抵达京师" }, new[] { dong.Captain, dong.FromCity, dong.TargetCity, dong.OnTravelArrivedEventId });

                var start = game.Run(() => Expand.SeasonDate.Day + Expand.SeasonDate.Month * 30);
                game.Frames(60);
                Assert.True(game.Run(() => dong.Index) > 0);
                for (int i = 0; i < 100 && game.Run(() => Expand.TravelList.Contains(dong)); i++)
                    game.Run(() => { for (int k = 0; k < 20; k++) Session.CurrentGameAI.Update(Hour); });
                Assert.True(game.Run(() => Expand.SeasonDate.Day + Expand.SeasonDate.Month * 30) > start + 10);
                Assert.Equal("Dong Zhuo", game.Run(() => City("Luoyang").Owner));
                Assert.Contains("Dong Zhuo", game.Run(() => City("Luoyang").Generals));
                var cao = game.Run(() => Expand.TravelList.Single());
                Assert.Equal(new[] { "Cao Cao", "Luoyang", "Chenliu", "孟德陈留起兵发檄文" }, new[] { cao.Captain, cao.FromCity, cao.TargetCity, cao.OnTravelArrivedEventId });
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// Act 1's last play ends the trial on the map when "FiveActs" is not owned: 剧情扩展
        /// opens the shop and leaves the question open, 回主菜单 saves to the autosave slot and
        /// returns to the menu. With the product the play ends without it.
        /// </summary>
        [Fact]
        public void LastPlayOfActOneEndsTheTrial()
        {
            StartHero(0);
            string products = game.Run(() => Session.GameUser.Products);
            try
            {
                Opening();
                game.Run(() => InAppPaymentBase.Current.AddProduct("FiveActs"));
                Section("第二篇 十常侍乱政 董卓进京", "第二节 陈留檄文至");
                PressBuilding("Palace");
                Talk();
                game.Until(() => CityViewScreen.Current == null, 300);
                game.Frames(60);
                Assert.Null(game.Run(Popup));

                game.Run(() => Session.GameUser.Products = "");
                game.Run(() => { ActionManager.EntryCityView("Pingyuan"); });
                PressBuilding("Palace");
                Talk();
                game.Until(() => CityViewScreen.Current == null, 300);
                var lines = Answer(true, false);
                Assert.Contains("【五幕剧情】", lines[1]);
                Assert.IsType<SeasonGameScreen>(game.Top);
                game.Run(() => CoreGame.Current.ScreenManager.Screens.Last().QuickExitScreen());
                game.Frames(30);
                Assert.NotNull(game.Run(Popup));
                Answer(false, false);
                game.Until(() => !CoreGame.Current.ScreenManager.Screens.Any(s => s is MainGameScreen || s is LoadingScreen), 900);
                Assert.True(File.Exists(Path.Combine(game.UserDir, "Hero-1.jso")));
            }
            finally
            {
                game.Run(() => { Session.GameUser.Products = products; SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true); });
                game.Run(() => SeasonBase.Current.DelUserFiles(new[] { "Hero-1.jso", "Hero-1.bin", "Hero-1.jpg" }));
                game.Home();
            }
        }

        /// <summary>
        /// A battle campaign opens with the guide, which holds the map until its six
        /// pages are tapped through, then Xu Shao's welcome. The tick then counts hours into days
        /// of 24 and months of 30, keeping parts of an hour; the AI runs once as a month begins:
        /// in the second, Cao Cao appoints his officers to ranks by their credit; in the eighth,
        /// Cao Cao's army leaves Chenliu for Liu Bei's Xuzhou and moves on the map.
        /// </summary>
        [Fact]
        public void BattleOpeningThenTheTickRunsMonthsAndTheAI()
        {
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            try
            {
                game.Until(() => MainGameScreen.Current.SeasonGuidePanel != null, 900);
                var date = game.Run(() => Expand.SeasonDate.Hour + Expand.SeasonDate.Day * 24);
                game.Frames(70);
                Assert.Equal(date, game.Run(() => Expand.SeasonDate.Hour + Expand.SeasonDate.Day * 24));
                for (int i = 0; i < 6; i++)
                    game.Tap(400, 240);
                game.Until(() => MainGameScreen.Current.SeasonGuidePanel == null, 300);
                Assert.Contains("许", Answer()[0]);
                Assert.True(game.Run(() => Expand.HasTutorial));

                string Date() => game.Run(() => Expand.SeasonDate.Year + "-" + Expand.SeasonDate.Month + "-" + Expand.SeasonDate.Day + " " + Expand.SeasonDate.Hour);
                // A date of the year, with the running hour back at its start.
                void SetDate(int month, int day, int hour) => game.Run(() =>
                {
                    var d = Expand.SeasonDate; d.Month = month; d.Day = day; d.Hour = hour;
                    typeof(GameAI).GetField("hourTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Session.CurrentGameAI, 0f);
                });
                game.Run(() => Expand.SeasonDate.Year = 194);
                SetDate(12, 30, 22);
                game.Run(() => Session.CurrentGameAI.Update(Hour * 0.6f));
                Assert.Equal("194-12-30 22", Date());
                game.Run(() => Session.CurrentGameAI.Update(Hour * 0.6f));
                Assert.Equal("194-12-30 23", Date());
                game.Run(() => Session.CurrentGameAI.Update(Hour));
                Assert.Equal("195-1-1 0", Date());
                game.Run(() => Session.CurrentGameAI.Update(Hour * 25));
                Assert.Equal("195-1-2 1", Date());

                var sun = game.Run(() => Expand.GeneralDataList.First(ge => ge.Name == "Sun Qian"));
                string lord = sun.Emperor;
                game.Run(() =>
                {
                    sun.Emperor = "Cao Cao";
                    Expand.GeneralDataList.Where(ge => ge.Emperor == "Cao Cao" && ge.Name != "Cao Cao").ToList().ForEach(ge => { ge.Credit = 9000; ge.Degree = ""; });
                });
                SetDate(1, 30, 23);
                game.Run(() => Session.CurrentGameAI.Update(Hour * 1.5f));
                Assert.Contains("新任命", Answer()[0]);
                Assert.Contains("DaJiangJun", game.Run(() => Expand.GeneralDataList.Where(ge => ge.Emperor == "Cao Cao").Select(ge => ge.Degree).ToList()));
                game.Run(() => sun.Emperor = lord);

                SetDate(7, 30, 23);
                Assert.Empty(game.Run(() => Expand.TravelList));
                game.Run(() => Session.CurrentGameAI.Update(Hour * 1.5f));
                Assert.Equal("195-8-1 0", Date());
                var cao = game.Run(() => Expand.TravelList.Single());
                Assert.Equal(new[] { "Cao Cao", "Chenliu", "Xuzhou", "Cao Cao" }, new[] { cao.Captain, cao.FromCity, cao.TargetCity, cao.Owner });
                Assert.Equal("启禀主公，曹操国曹操部自陈留城出兵，进犯徐州城！", Answer()[0]);
                game.Run(() => Session.CurrentGameAI.Update(Hour * 48));
                Assert.Single(game.Run(() => Expand.TravelList));
                int index = game.Run(() => cao.Index);
                game.Frames(30);
                Assert.True(game.Run(() => cao.Index) > index);
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// The rival Cao Cao's monthly plan is not run for a player who plays Cao Cao: the
        /// eighth month starts no march of his and brings no report.
        /// </summary>
        [Fact]
        public void PlayerAsCaoCaoKeepsHisLord()
        {
            game.StartBattle("HegemonyWarlords", "Cao Cao");
            game.Settle();
            try
            {
                game.Run(() => { var d = Expand.SeasonDate; d.Month = 7; d.Day = 30; d.Hour = 23; });
                game.Run(() => Session.CurrentGameAI.Update(Hour * 1.5f));
                Assert.Equal(8, game.Run(() => Expand.SeasonDate.Month));
                Assert.Empty(game.Run(() => Expand.TravelList));
                Assert.Null(game.Run(Popup));
                Assert.Contains("Cao Cao", game.Run(() => City("Chenliu").Generals));
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// StartOneTravel gathers the generals in the first one's city and marches them
        /// under that city's owner, or under the captain's lord when asked; a march that cannot be
        /// built throws with the event that ordered it, one with nobody to march gives null. An
        /// arrival event that the story registered gets the army that arrived; no event id, no story.
        /// </summary>
        [Fact]
        public void StartOneTravelAndArrivalDispatch()
        {
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            try
            {
                var march = game.Run(() => GameAI.StartOneTravel(new[] { "Guan Yu", "Zhang Fei" }, "Pingyuan", 100, 200, false, "test"));
                Assert.Equal(new[] { "Xuzhou", "Pingyuan", "Liu Bei" }, new[] { march.FromCity, march.TargetCity, march.Owner });
                Assert.Equal(new[] { "Guan Yu", "Zhang Fei" }, game.Run(() => march.GeneralDataList.Select(ge => ge.Name).OrderBy(n => n).ToArray()));
                Assert.DoesNotContain("Zhang Fei", game.Run(() => City("Xiapi").Generals));
                Assert.Contains(march, game.Run(() => Expand.TravelList));

                game.Run(() => Expand.GeneralDataList.First(ge => ge.Name == "Sun Qian").Emperor = "Cao Cao");
                var turned = game.Run(() => GameAI.StartOneTravel(new[] { "Sun Qian" }, "Chenliu", 0, 0, true, "test"));
                Assert.Equal("Cao Cao", turned.Owner);

                var ex = Assert.Throws<Exception>(() => game.Run(() => GameAI.StartOneTravel(new[] { "Jian Yong" }, "Nowhere", 0, 0, false, "迷路")));
                Assert.Contains("迷路", ex.InnerException.Message);
                Assert.Null(game.Run(() => GameAI.StartOneTravel(new string[0], "Xuzhou", 0, 0, false, "test")));

                object arrived = null;
                game.Run(() =>
                {
                    StoryManager.RegisterTravelArrivedEvent("关羽张飞抵达平原", (sender, e) => arrived = sender);
                    StoryManager.ActiveTravelEvent(march, null, null, TravelProgress.Medium);
                });
                Assert.Null(arrived);
                game.Run(() => StoryManager.ActiveTravelEvent(march, null, "关羽张飞抵达平原", TravelProgress.None));
                Assert.Same(march, arrived);
            }
            finally
            {
                game.Leave();
            }
        }

        server::SeasonContracts.GameUser ServerUser(string name)
        {
            return game.Server.State.Users.First(us => us.UserIdentity.UserName == name);
        }

        /// <summary>
        /// 确定添加 checks the account on the server, adds the silver to the treasury, saves
        /// the game to a free slot and only then takes the silver from the account; the amount is
        /// at most the account's silver, and nothing is added for zero. When the server refuses
        /// the charge (the account holds less than the device thought), the treasury and the
        /// slot are rolled back.
        /// </summary>
        [Fact]
        public void CreditMovesAccountSilverIntoTheTreasury()
        {
            string name = "credit" + Guid.NewGuid().ToString("N").Substring(0, 6);
            string status = "", warn = "";
            var identity = game.Run(() => SeasonTools.GetUserIdentity());
            identity.UserID = 0;
            identity.UserName = name;
            identity.Contact = name + "@mail";
            var user = SeasonTools.GameUserAction(new GameUser { Action = "Register", UserIdentity = identity, PassWord = "pw" }, ref status, ref warn);
            Assert.Equal("Success", status);
            ServerUser(name).Credit = "300";
            var before = game.Run(() => Session.GameUser);
            int slot = 0;
            try
            {
                game.Run(() => { GameUserManager.SaveGameUser(user); GameUserManager.AutoLogin(); });
                StartHero(0);
                slot = game.Run(() => Session.GetLastEmptySaveIndex());
                Opening();
                ToMap();
                int budget = game.Run(() => Expand.Country.Budget);
                game.Press(ControlPanel.Current, "btPlus");
                var panel = game.Run(() => MainGameScreen.Current.creditPanel);
                var number = game.Run(() => GameFixture.Field<NumericSetTexture>(panel, "nsTexture"));
                game.Press(panel, "btSetMax");
                Assert.Equal(300, game.Run(() => number.NowNumber));

                game.Run(() => number.NowNumber = 200);
                game.Press(panel, "btConfirm");
                Assert.Contains("添加成功", Answer()[0]);
                Assert.Equal(budget + 200, game.Run(() => Expand.Country.Budget));
                Assert.Equal("100", ServerUser(name).Credit);
                Assert.Equal("100", game.Run(() => InAppPaymentBase.Current.GetCredit()));
                Assert.True(File.Exists(Path.Combine(game.UserDir, "Hero-" + slot + ".jso")));

                ServerUser(name).Credit = "50";
                game.Run(() => number.NowNumber = 100);
                game.Press(panel, "btConfirm");
                Assert.Contains("消耗银两失败", Answer()[0]);
                Assert.Equal(budget + 200, game.Run(() => Expand.Country.Budget));
                Assert.Equal("50", ServerUser(name).Credit);
                Assert.False(File.Exists(Path.Combine(game.UserDir, "Hero-" + (slot - 1) + ".jso")));

                game.Run(() => number.NowNumber = 0);
                game.Press(panel, "btConfirm");
                game.Until(() => MainGameScreen.Current.creditPanel == null, 300);
                Assert.Equal(budget + 200, game.Run(() => Expand.Country.Budget));
            }
            finally
            {
                game.Run(() =>
                {
                    SeasonBase.Current.DelUserFiles(new[] { "Hero-" + slot + ".jso", "Hero-" + slot + ".bin", "Hero-" + slot + ".jpg" });
                    Session.GameUser = before;
                    SummaryManager.LocalSummary.UserIdentity = before.UserIdentity;
                    SimpleSerializer.SerializeJsonFile(before, "GameUser.jso", true, true);
                });
                game.Leave();
            }
        }

        /// <summary>
        /// Every shipped data file loads through SimpleSerializer and Session as the game
        /// loads it, and every name a start path follows is there: the cities of the city and
        /// travel lines and of each scenario, the scenarios' generals and lords, the hero's acts
        /// with their scenario files, story places and events, 22 ranks and a story card.
        /// </summary>
        [Fact]
        public void ShippedDataResolvesWhatTheStartsFollow()
        {
            game.Home();
            var data = SimpleSerializer.DeserializeJsonFile<GameData>("GameData.jso", false, true, true);
            var cities = data.CityList.Select(c => c.English).ToList();
            var generals = data.GeneralList.Select(g => g.English).ToList();
            Assert.True(data.DegreeList.Count >= 22);
            Assert.NotEmpty(data.StoryCardList);
            Assert.Equal("Liu Bei", data.HeroList[0].English);
            Assert.All(data.CityLineList.Where(cl => cl.TravelMode == TravelMode.Land), cl => Assert.Subset(cities.ToHashSet(), new HashSet<string> { cl.City1, cl.City2 }));
            Assert.Equal(data.TravelLineList.Count(tl => tl.TravelChapter != TravelChapter.SouthChina), Session.TravelLineList.Count);
            Assert.All(Session.TravelLineList.Values, lines => Assert.DoesNotContain(null, lines));
            Assert.Subset(cities.ToHashSet(), new HashSet<string> { "Julu", "Henei", "Jianan", "Nanhai", "Hepu", "Jiaozhi", "Jianning", "Yongchang", "Yunnan", "Yazhou" });
            Assert.Subset(data.GamePayList.Select(gp => gp.ID).ToHashSet(), data.BattleList.Where(b => !string.IsNullOrEmpty(b.Package)).Select(b => b.Package).Append("HeroLiuBei").Append("FiveActs").ToHashSet());

            var expands = new List<(string file, string[] lords)>();
            var events = (System.Collections.IDictionary)typeof(StoryManager).GetField("storyEvents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            foreach (var listed in data.HeroList)
            {
                var hero = SimpleSerializer.DeserializeJsonFile<Hero>("GameData_" + listed.English + ".jso", false, true, true);
                Assert.Equal(listed.SeasonActList.Select(a => a.ActName), hero.SeasonActList.Select(a => a.ActName));
                var chapters = hero.SeasonActList.SelectMany(a => a.ChapterArray).ToList();
                foreach (var play in chapters.SelectMany(c => c.SectionArray).SelectMany(s => s.PlayArray))
                {
                    Assert.Contains(play.City, cities);
                    Assert.True(Enum.IsDefined(typeof(BuildingType), play.Build), play.Build);
                    Assert.All(play.DialogueBasics.Where(d => d.EventPlayID != null), d => Assert.True(events.Contains(d.EventPlayID), d.EventPlayID));
                    if (play.NextChapter != null)
                        Assert.Contains(chapters, c => c.ChapterName == play.NextChapter && c.SectionArray.Any(s => s.SectionName == play.NextSection));
                }
                for (int act = 1; act <= hero.SeasonActList.Count; act++)
                {
                    Session.StartGameDataExpand(listed.HeroID + "-" + act, false);
                    var expand = Session.Singleton.GameDataExpand;
                    Assert.Equal(listed.English, expand.HeroName);
                    var chapter = hero.SeasonActList[act - 1].ChapterArray.First(c => c.ChapterName == expand.CurrentChapter);
                    Assert.Equal(hero.SeasonActList[act - 1].ActName, expand.CurrentAct);
                    Assert.Contains(chapter.SectionArray, s => s.SectionName == expand.CurrentSection);
                    expands.Add((listed.HeroID + "-" + act, new[] { listed.English }));
                }
            }
            foreach (var battle in data.BattleList)
                expands.Add((battle.English, battle.PartnersEn.Split(new[] { "VS" }, StringSplitOptions.None).Select(p => p.Trim()).ToArray()));
            foreach (var (file, lords) in expands)
            {
                Session.StartGameDataExpand(file, false);
                var expand = Session.Singleton.GameDataExpand;
                var own = generals.Union((expand.GeneralList ?? new List<General>()).Select(g => g.English)).ToHashSet();
                Assert.All(expand.CityDataList, cd =>
                {
                    Assert.Contains(cd.Name, cities);
                    Assert.Subset(own, (cd.Generals ?? "").Split(',').Where(g => g != "").ToHashSet());
                });
                Assert.All(lords, lord => Assert.Contains(expand.CountryList, co => co.Emperor == lord && cities.Contains(co.Capital)));
            }
        }
    }
}
