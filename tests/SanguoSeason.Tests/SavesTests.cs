using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using SeasonContracts;
using Xunit;

namespace SanguoSeason.Tests
{
    /// <summary>
    /// Saves, the custom general editor, settings, the in-game menu,
    /// and the tools they rest on: save files through SimpleSerializer, line splitting, dates.
    /// </summary>
    [Collection("Game")]
    public class SavesTests
    {
        readonly GameFixture game;

        public SavesTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>Act 1 of the hero campaign, started from the main menu as a player does.</summary>
        void StartHero()
        {
            var menu = game.Home();
            game.Press(menu, "btNewGame");
            game.Press(game.Screen<NewGameScreen>(), "btHero");
            var hero = game.Screen<HeroGameScreen>();
            game.Run(() => GameFixture.Field<List<ButtonTexture>>(hero, "btActs")[0].PressButton());
            game.Press(hero, "btStart");
            WaitGame();
        }

        void WaitGame()
        {
            game.Until(() => MainGameScreen.Current != null && ControlPanel.Current != null
                && !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen), 1500);
        }

        void ExitGame()
        {
            game.Run(() => ActionManager.ExitGame());
            game.Until(() => !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen), 1500);
            game.Home();
        }

        GameMenuScreen OpenGameMenu()
        {
            game.Press(game.Run(() => ControlPanel.Current), "btMenuScroll");
            return game.Screen<GameMenuScreen>();
        }

        /// <summary>Closes the screens opened above the given one, as their back buttons would.</summary>
        void CloseAbove(GameScreen screen)
        {
            game.Run(() =>
            {
                foreach (var s in CoreGame.Current.ScreenManager.Screens.SkipWhile(s => s != screen).Skip(1).ToList())
                    s.QuickExitScreen();
            });
            game.Frames(1);
        }

        /// <summary>The save/load screen once its slot list is read, ready for a tap.</summary>
        SaveGameScreen Slots()
        {
            var screen = game.Screen<SaveGameScreen>();
            game.Until(() => GameFixture.Field<bool>(screen, "isSessionReady") && screen.EntryTime > 0.6f);
            return screen;
        }

        /// <summary>A tap on slot i (0-based) of the first page, 800*480 layout.</summary>
        void TapSlot(int i)
        {
            game.Tap(50 + i % 2 * 410 + 175, 130 + i / 2 * 80 + 40);
        }

        /// <summary>Whether a screen of the type is open; for conditions run on the game thread.</summary>
        static bool Open<T>()
        {
            return CoreGame.Current.ScreenManager.Screens.OfType<T>().Any();
        }

        /// <summary>A save file of act 1, written as Session.Save writes one.</summary>
        static void WriteSave(string name)
        {
            SimpleSerializer.SerializeJsonFile(SimpleSerializer.DeserializeJsonFile<GameDataExpand>("GameDataExpand-LiuBei-1.jso", false), name, true, true);
        }

        /// <summary>Whether the slot tapped on the load screen has its game read.</summary>
        static bool Loaded(SaveGameScreen load)
        {
            var lite = GameFixture.Field<GameDataExpandLite>(load, "currentGameData");
            return lite != null && lite.GameDataLoadState == GameDataLoadState.Complete
                && GameFixture.Field<GameDataExpand>(load, "currentGameDataExpand") != null;
        }

        static bool UserFile(string name)
        {
            return SeasonBase.Current.UserFileExist(name)[0];
        }

        /// <summary>
        /// A tap on a popup once it takes taps: on its accept or cancel button, or (null) inside a
        /// popup without buttons.
        /// </summary>
        void Answer(PopUpPanel popup, bool? accept)
        {
            game.Until(() => GameFixture.Field<float>(popup, "entryTime") >= 1f);
            var at = game.Run(() =>
            {
                var pos = GameFixture.Field<Vector2>(popup, "Position");
                var bt = accept == null ? null : accept.Value ? popup.btAccept : popup.btCancel;
                return bt == null ? pos + new Vector2(100, 100) : pos + bt.Position + new Vector2(10, 10);
            });
            game.Tap((int)at.X, (int)at.Y);
        }

        /// <summary>
        /// Through the real buttons: the menu scroll opens the game menu, its save
        /// button the save list; a tap on slot 2 writes Hero-2.jso, its screenshot and the summary.
        /// Loading that slot from the menu later brings the saved game back.
        /// </summary>
        [Fact]
        public void SaveFromGameMenuThenLoadIt()
        {
            StartHero();
            try
            {
                game.Run(() => Session.Singleton.GameDataExpand.SeasonDate.Year = 199);
                var menu = OpenGameMenu();
                Assert.True(game.Run(() => menu.IsPopup && GameFixture.Field<ButtonTexture>(menu, "btNewGame").Enable));
                game.Press(menu, "btNewGame");
                Slots();
                TapSlot(1);
                Assert.True(game.Run(() => UserFile("Hero-2.jso")));
                game.Until(() => UserFile("Hero-2.jpg"));
                var lite = game.Run(() => SummaryManager.LocalSummary.HeroList[1]);
                Assert.Equal(GameDataLoadState.Complete, lite.GameDataLoadState);
                Assert.Equal(new[] { "199", "Hero-2.jso", "刘备" }, new[] { lite.Year, lite.File, lite.HeroViewName });

                game.Run(() => Session.Singleton.GameDataExpand.SeasonDate.Year = 185);
                CloseAbove(menu);
                game.Press(menu, "btLoadGame");
                var load = Slots();
                TapSlot(1);
                game.Until(() => Loaded(load));
                game.Frames(1);
                Assert.True(game.Run(() => GameFixture.Field<ButtonTexture>(load, "btStart").Enable));
                game.Press(load, "btStart");
                game.Until(() => !Open<GameMenuScreen>() && !Open<SaveGameScreen>());
                WaitGame();
                Assert.Equal(199, game.Run(() => Session.Singleton.GameDataExpand.SeasonDate.Year));
            }
            finally
            {
                ExitGame();
            }
        }

        /// <summary>
        /// The save's gates: no saving while a season event waits, and slot 1 (the autosave) never takes
        /// a save. The other menu buttons open their screens; a player without a name is asked
        /// for one before the rank list; back closes the menu.
        /// </summary>
        [Fact]
        public void GameMenuGatesSavingAndOpensItsScreens()
        {
            StartHero();
            try
            {
                // A tap skips the fly-over; the opening story then waits as a season event.
                for (int i = 0; i < 300 && !game.Run(() => Session.CurrentGameAI.HasSeasonEvent); i++)
                    game.Tap(400, 300);
                var menu = OpenGameMenu();
                Assert.False(game.Run(() => GameFixture.Field<ButtonTexture>(menu, "btNewGame").Enable));

                game.Press(menu, "btNewGame");
                var save = Slots();
                game.Frames(1);
                var slots = game.Run(() => GameFixture.Field<List<ButtonTexture>>(save, "btSessionList"));
                Assert.False(game.Run(() => slots[0].Enable));
                Assert.True(game.Run(() => slots[1].Enable));
                TapSlot(0);
                Assert.False(game.Run(() => UserFile("Hero-1.jso")));

                var opened = new List<string>();
                foreach (var button in new[] { "btNewGame", "btLoadGame", "btConfig", "btRank", "btFull", "btNews", "btExit" })
                {
                    CloseAbove(menu);
                    game.Press(menu, button);
                    if (button == "btExit" && game.Run(() => Session.NickName) == "无名氏")
                    {
                        Assert.Contains("取个名字", string.Join("", GameFixture.Field<string[]>(menu.PopUpPanel, "Message")).Replace("\r\n", ""));
                        Answer(menu.PopUpPanel, false);
                    }
                    opened.Add(game.Top.GetType().Name);
                }
                Assert.Equal(new[] { "SaveGameScreen", "SaveGameScreen", "SettingScreen", "AboutGameScreen", "SeasonGameScreen", "NewsGameScreen", "GamerRankScreen" }, opened);

                CloseAbove(menu);
                game.Press(menu, "btBack");
                game.Until(() => !Open<GameMenuScreen>(), 300);
            }
            finally
            {
                ExitGame();
            }
        }

        /// <summary>
        /// Delete asks first; "以后再说" keeps the save, "确定删除" removes its files (data,
        /// screenshot) and marks the slot empty in the saved summary.
        /// </summary>
        [Fact]
        public void DeleteSaveAsksThenRemovesItsFiles()
        {
            game.Run(() =>
            {
                WriteSave("Hero-4.jso");
                using (var picture = new Microsoft.Xna.Framework.Graphics.Texture2D(game.Game.GraphicsDevice, 8, 8))
                using (var jpg = new System.IO.MemoryStream())
                {
                    picture.SaveAsJpeg(jpg, 8, 8);
                    SeasonBase.Current.SaveUserFile("Hero-4.jpg", jpg.ToArray());
                }
            });
            var menu = game.Home();
            game.Press(menu, "btLoadGame");
            var load = Slots();
            TapSlot(3);
            game.Until(() => Loaded(load));
            Assert.NotNull(game.Run(() => GameFixture.Field<object>(load, "screenShotTex")));

            game.Press(load, "btDel");
            Answer(load.PopUpPanel, false);
            game.Until(() => load.PopUpPanel == null);
            Assert.True(game.Run(() => UserFile("Hero-4.jso")));

            game.Press(load, "btDel");
            Answer(load.PopUpPanel, true);
            game.Until(() => !UserFile("Hero-4.jso"));
            Assert.False(game.Run(() => UserFile("Hero-4.jpg")));
            Assert.Equal("List", game.Run(() => GameFixture.Field<object>(load, "saveViewMode").ToString()));
            var summary = game.Run(() => SimpleSerializer.DeserializeJsonFile<Summary>("Summary.jso"));
            Assert.Equal(GameDataLoadState.None, summary.HeroList[3].GameDataLoadState);
        }

        /// <summary>
        /// Loading's other paths: a save without its screenshot still loads and can be started; a save
        /// file that does not parse shows as 出错 and opens with start closed, delete open.
        /// </summary>
        [Fact]
        public void LoadCopesWithMissingScreenshotAndBrokenSave()
        {
            game.Run(() =>
            {
                WriteSave("Hero-6.jso");
                SeasonBase.Current.SaveUserFile("Hero-5.jso", System.Text.Encoding.UTF8.GetBytes("{\"HeroName\":"));
            });
            try
            {
                var menu = game.Home();
                game.Press(menu, "btLoadGame");
                Slots();
                CloseAbove(menu);
                game.Press(menu, "btLoadGame");
                var load = Slots();
                Assert.Equal(GameDataLoadState.Error, game.Run(() => SummaryManager.LocalSummary.HeroList[4].GameDataLoadState));
                Assert.Equal(GameDataLoadState.Exist, game.Run(() => SummaryManager.LocalSummary.HeroList[5].GameDataLoadState));

                TapSlot(5);
                game.Until(() => Loaded(load));
                game.Frames(1);
                Assert.True(game.Run(() => GameFixture.Field<ButtonTexture>(load, "btStart").Enable));

                game.Press(load, "btBack");
                TapSlot(4);
                game.Until(() => GameFixture.Field<GameDataExpandLite>(load, "currentGameData").GameDataLoadState == GameDataLoadState.Error);
                game.Frames(1);
                Assert.Equal("OneHero", game.Run(() => GameFixture.Field<object>(load, "saveViewMode").ToString()));
                Assert.False(game.Run(() => GameFixture.Field<ButtonTexture>(load, "btStart").Enable));
                Assert.True(game.Run(() => GameFixture.Field<ButtonTexture>(load, "btDel").Enable));
            }
            finally
            {
                game.Run(() => SeasonBase.Current.DelUserFiles(new[] { "Hero-5.jso", "Hero-6.jso" }));
            }
        }

        /// <summary>
        /// The editor is closed to a user without the CustomGen pack (a prompt to buy it). With
        /// it: add a general, name it, pick a portrait; a birth year out of range is refused and
        /// cleared; back twice writes GameDataUser.jso. Deleting the general takes it out again.
        /// </summary>
        [Fact]
        public void CustomGeneralEditorAddsEditsAndDeletes()
        {
            var menu = game.Home();
            game.Press(menu, "btGeneral");
            var gs = game.Screen<GeneralGameScreen>();
            Assert.Contains("自定义武将", string.Join("", GameFixture.Field<string[]>(gs.PopUpPanel, "Message")).Replace("\r\n", ""));
            Answer(gs.PopUpPanel, false);
            game.Until(() => gs.PopUpPanel == null);

            string products = game.Run(() => Session.GameUser.Products);
            game.Run(() => InAppPaymentBase.Current.AddProduct("CustomGen"));
            try
            {
                menu = game.Home();
                game.Press(menu, "btGeneral");
                gs = game.Screen<GeneralGameScreen>();
                Assert.Null(game.Run(() => gs.PopUpPanel));
                game.Until(() => gs.EntryTime > 1f);
                game.Press(gs, "btManualGeneral");
                game.Press(gs, "btAdd");
                var gen = game.Run(() => GameFixture.Field<GameObjects.GameData.General>(gs, "currentGen"));
                Assert.StartsWith("Custom-", gen.English);
                game.Run(() =>
                {
                    GameFixture.Field<TextBox>(gs, "tbXing").Text = "张";
                    GameFixture.Field<TextBox>(gs, "tbMing").Text = "飞云";
                    GameFixture.Field<TextBox>(gs, "tbBirth").Text = "99";
                });
                game.Frames(1);
                game.Press(gs, "btAvatar");
                string avatar = game.Run(() =>
                {
                    var bt = GameFixture.Field<List<ButtonTexture>>(gs, "btAvatarsPaged").First(b => b.ID.StartsWith("M-"));
                    bt.PressButton();
                    return bt.ID.Substring(2);
                });

                game.Press(gs, "btBack");
                Assert.NotNull(game.Run(() => gs.PopUpPanel));
                Assert.Equal("", game.Run(() => GameFixture.Field<TextBox>(gs, "tbBirth").Text));
                Assert.Equal("EditCustomGen", game.Run(() => GameFixture.Field<object>(gs, "pageStatus").ToString()));
                Answer(gs.PopUpPanel, null);
                game.Until(() => gs.PopUpPanel == null);
                game.Run(() => GameFixture.Field<TextBox>(gs, "tbBirth").Text = "185");
                game.Press(gs, "btBack");
                game.Press(gs, "btBack");
                game.Until(() => !Open<GeneralGameScreen>());

                var saved = game.Run(() => SimpleSerializer.DeserializeJsonFile<GameObjects.GameDataExtend>("GameDataUser.jso"));
                var g = saved.GeneralList.Single(x => x.English == gen.English);
                Assert.Equal(new[] { "张", "飞云", "185", avatar }, new[] { g.SurName, g.FirstName, g.Birth, g.Avatar });
                Assert.Contains(game.Run(() => SummaryManager.LocalSummary.GeneralList), x => x.English == gen.English);

                menu = game.Home();
                game.Press(menu, "btGeneral");
                gs = game.Screen<GeneralGameScreen>();
                game.Until(() => gs.EntryTime > 1f);
                game.Press(gs, "btManualGeneral");
                game.Run(() => GameFixture.Field<List<ButtonTexture>>(gs, "btChecksList").Single(b => b.ID == gen.English).PressButton());
                game.Press(gs, "btDel");
                Answer(gs.PopUpPanel, true);
                game.Until(() => gs.PopUpPanel == null);
                Assert.DoesNotContain(game.Run(() => Session.AllGeneralList), x => x.English == gen.English);
                Assert.Equal("Del", game.Run(() => SummaryManager.LocalSummary.GeneralList.Last(x => x.English == gen.English).DataFileLite.Action));
                game.Press(gs, "btBack");
                game.Until(() => !Open<GeneralGameScreen>());
                saved = game.Run(() => SimpleSerializer.DeserializeJsonFile<GameObjects.GameDataExtend>("GameDataUser.jso"));
                Assert.DoesNotContain(saved.GeneralList, x => x.English == gen.English);
            }
            finally
            {
                game.Run(() => Session.GameUser.Products = products);
            }
        }

        /// <summary>
        /// Settings from the main menu: traditional Chinese reloads the font, the music plus button adds
        /// 10, a resolution button resizes the game; leaving writes it all to Setting.config.
        /// </summary>
        [Fact]
        public void SettingsChangeLanguageVolumeAndResolution()
        {
            var before = game.Run(() => new { Setting.Current.Language, Setting.Current.MusicVolume, Font = CoreGame.Current.LightAncient });
            var menu = game.Home();
            game.Press(menu, "btConfig");
            var set = game.Screen<SettingScreen>();
            game.Until(() => set.EntryTime > 0.6f);
            try
            {
                game.Press(set, "btTraditional");
                Assert.Equal("传统", game.Run(() => Setting.Current.Language));
                Assert.NotSame(before.Font, game.Run(() => CoreGame.Current.LightAncient));

                game.Tap(160 + 110 + 18, 172 + 18);
                Assert.Equal(before.MusicVolume + 10, game.Run(() => Setting.Current.MusicVolume));

                game.Run(() => GameFixture.Field<List<ButtonTexture>>(set, "btResolutions")[1].PressButton());
                game.Frames(2);
                Assert.Equal("960*640", game.Run(() => Session.Resolution));
                Assert.Equal(640, game.Run(() => game.Game.GraphicsDevice.PresentationParameters.BackBufferHeight));

                game.Run(() => GameFixture.Field<List<ButtonTexture>>(set, "btResolutions")[0].PressButton());
                game.Press(set, "btBack");
                game.Until(() => !Open<SettingScreen>());
                var saved = game.Run(() => SimpleSerializer.DeserializeJsonFile<Setting>("Setting.config"));
                Assert.Equal(new object[] { "传统", before.MusicVolume + 10, "800*480" }, new object[] { saved.Language, saved.MusicVolume, saved.Resolution });
                Assert.Equal(480, game.Run(() => game.Game.GraphicsDevice.PresentationParameters.BackBufferHeight));
            }
            finally
            {
                game.Run(() =>
                {
                    Setting.Current.Language = before.Language;
                    Setting.Current.MusicVolume = before.MusicVolume;
                    Setting.Save();
                    Session.LoadAncientContent(before.Language);
                });
            }
        }

        /// <summary>
        /// A save file written as Session.Save writes it reads back, as the load screen reads it,
        /// to the same game; a file that is cut short reads as null (the slot's 出错), or throws
        /// when the caller asks to see the error.
        /// </summary>
        [Fact]
        public void SaveFileRoundTripsThroughSimpleSerializer()
        {
            game.Run(() =>
            {
                var gde = SimpleSerializer.DeserializeJsonFile<GameDataExpand>("GameDataExpand-LiuBei-1.jso", false);
                gde.SeasonDate.Month = 7;
                gde.AlreadyEventIDs.Add("事件-1");
                SimpleSerializer.SerializeJsonFile<GameDataExpand>(gde, "Hero-30.jso", true, true);
                var back = SimpleSerializer.DeserializeJsonFile<GameDataExpand>("Hero-30.jso");
                Assert.Equal(SimpleSerializer.SerializeJson(gde), SimpleSerializer.SerializeJson(back));
                Assert.Equal(7, back.SeasonDate.Month);

                var bytes = SeasonBase.Current.GetUserFile("Hero-30.jso").ToArray();
                SeasonBase.Current.SaveUserFile("Hero-30.jso", bytes.Take(bytes.Length / 2).ToArray());
                Assert.Null(SimpleSerializer.DeserializeJsonFile<GameDataExpand>("Hero-30.jso", true, true, false));
                Assert.ThrowsAny<Exception>(() => SimpleSerializer.DeserializeJsonFile<GameDataExpand>("Hero-30.jso", true, false, false));
                SeasonBase.Current.DelUserFiles(new[] { "Hero-30.jso" });
            });
        }

        /// <summary>
        /// Chinese lines as the panels split them: a full-width character fills a cell, an ASCII
        /// one half; lines are joined by "\r\n", which the chat panel counts; a capped text ends
        /// in ".." and reports its line count and last-line width (the editor's cursor).
        /// </summary>
        [Fact]
        public void ChineseLinesSplitAsPanelsUseThem()
        {
            string twenty = "主公是否确定删除此进度此乃明公之故乡也矣";
            Assert.Equal(twenty.Substring(0, 16) + "\r\n" + twenty.Substring(16), WordTools.SplitLineString(twenty, 16));
            Assert.Equal(new string('a', 32), new string('a', 32).SplitLineString(16));
            Assert.Equal(2, new string('a', 33).SplitLineString(16).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.Equal("一二\r\n三", "一二\n三".SplitLineString(16));
            Assert.Equal(3, (twenty + twenty + twenty).SplitLineString(21).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Length);

            int lines, width;
            string desc = WordTools.SplitLineString(twenty + twenty + twenty, 14, 4, out lines, out width, 2, 28, 14);
            Assert.Equal(4, lines);
            Assert.EndsWith("..", desc);
            Assert.StartsWith("\u3000\u3000主公", desc);
            WordTools.SplitLineString("主公", 14, 4, out lines, out width, 2, 28, 14);
            Assert.Equal(new[] { 1, 4 * 28 }, new[] { lines, width });

            int count = 0, slen = 0;
            WordTools.SplitLineString(string.Concat(Enumerable.Repeat("一二三四五六七八九十甲乙丙丁戊己庚", 7)), 17, 7, ref count, ref slen, 0, 28, 14);
            Assert.Equal(new[] { 7, 476 }, new[] { count, slen });
            WordTools.SplitLineString("", 17, 7, ref count, ref slen, 0, 28, 14);
            Assert.Equal(0, count);
            Assert.Equal("英雄出世", WordTools.WordsSubString("英雄出世第一篇", 4, 0));
        }

        /// <summary>
        /// Dates as the game writes and shows them: file times as "yyyy-MM-dd HH:mm:ss" that parse
        /// back, dates for "today" checks, and the in-game year's cyclic name and season.
        /// </summary>
        [Fact]
        public void SeasonDatesAsTheGameShowsThem()
        {
            var time = new DateTime(2024, 3, 5, 14, 7, 9);
            Assert.Equal("2024-03-05 14:07:09", time.ToSeasonDateTime());
            Assert.Equal("2024-03-05", CommonTools.ToSeasonDate(time.ToSeasonDateTime()));
            Assert.Equal(time, CommonTools.ToDateTime(time.ToSeasonDateTime()));
            Assert.Equal("", CommonTools.ToSeasonDate((DateTime?)null));
            Assert.Equal("", CommonTools.ToSeasonDate("未同步"));
            Assert.True(((DateTime?)DateTime.Now).IsToday());
            Assert.False(((DateTime?)DateTime.Now.AddDays(-1)).IsToday());

            Assert.Equal(new[] { "甲子", "庚午", "戊子" }, new[] { 184, 190, 208 }.Select(y => new SeasonDate { Year = y, Month = 1 }.StemBranch));
            Assert.Equal("冬春春夏秋冬", string.Concat(new[] { 1, 3, 5, 6, 9, 12 }.Select(m => new SeasonDate { Year = 200, Month = m }.Season)));
        }
    }
}
