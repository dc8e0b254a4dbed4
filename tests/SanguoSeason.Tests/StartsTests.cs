/*
 * Drives the running game through a shared fixture to check start paths, screens and panels that
 * the menus never open, developer-mode data rebuilding, and the platform input and texture lookup
 * rules. Work that touches game objects goes through game.Run or game.Until so it executes on the
 * game thread, while the test thread only presses, taps and asserts. Most tests change global
 * state (the product name, stored purchases, the password, input scale, developer flags) and put
 * it back in a finally block. Many tests first return to the main menu with game.Home, and most
 * also end there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.Tools;
using Xunit;

namespace SanguoSeason.Tests
{
    /// <summary>
    /// The "CreatorsSeason" start and its screens, the screens and panels that nothing opens, the
    /// developer mode, and the input and texture rules of the platform layer.
    /// </summary>
    [Collection("Game")]
    public class StartsTests
    {
        /// <summary>
        /// One fixture instance is shared by every test class in the "Game" collection, and xUnit
        /// runs a collection's tests one after another, so the tests here never drive the game at
        /// the same time.
        /// </summary>
        readonly GameFixture game;

        public StartsTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// The start as the "CreatorsSeason" product: CoreGame.Init puts that product's first
        /// screen on top, as it does when Program gets the argument. body runs with it; the
        /// product and the main menu are back afterwards.
        /// </summary>
        void Creators(Action<CreatorsMenuScreen> body)
        {
            // Starting from the main menu gives each Creators test the same screen stack before
            // the product is switched.
            game.Home();
            // The stored purchases are saved here because several bodies add products, and the
            // finally block writes this value back.
            string products = game.Run(() => Session.GameUser.Products);
            try
            {
                // Init is called after the product is changed because it reads the product to
                // choose the first screen; setting the name alone would leave the current screens
                // in place.
                game.Run(() => { SeasonBase.Product = "CreatorsSeason"; CoreGame.Current.Init(); });
                // Twenty frames let the new first screen finish opening before body taps on it.
                game.Frames(20);
                body(game.Screen<CreatorsMenuScreen>());
            }
            finally
            {
                // Only the product name and purchases are restored here; the main menu itself
                // comes back through game.Home on the next line.
                game.Run(() => { SeasonBase.Product = "SanguoSeason"; Session.GameUser.Products = products; });
                game.Home();
            }
        }

        void CloseTop()
        {
            // The last screen in the manager's list is the one on top, so this closes whatever the
            // previous tap or press opened.
            game.Run(() => CoreGame.Current.ScreenManager.Screens.Last().QuickExitScreen());
            game.Frames(20);
        }

        /// <summary>The entries a list screen shows; for game.Until, which runs on the game thread.</summary>
        static List<MarketBase> Entries(object screen)
        {
            // ToList returns a separate copy, so a later refresh of the screen's list does not
            // change what the caller is holding.
            return GameFixture.Field<List<MarketBase>>(screen, "marketBases").ToList();
        }

        List<MarketBase> List(object screen)
        {
            // Wraps Entries for the test thread; inside game.Until, Entries is called directly
            // because that predicate already runs on the game thread.
            return game.Run(() => Entries(screen));
        }

        static bool Open<T>()
        {
            // Kept static and free of game.Run because it is only used inside game.Until
            // predicates, which already run on the game thread.
            return CoreGame.Current.ScreenManager.Screens.OfType<T>().Any();
        }

        void PressEntry(object screen, string english)
        {
            // First throws when no button carries the given ID, so the entry must already be
            // listed before this is called.
            game.Run(() => GameFixture.Field<ListPagePanel>(screen, "journeyList").btSelectListPaged.First(bt => bt.ID == english).PressButton());
            // One frame lets the pressed entry open its screen before the caller checks the top
            // screen.
            game.Frames(1);
        }

        /// <summary>The four pictures and the two panels of the Creators first screen open their screens when tapped.</summary>
        [Fact]
        public void CreatorsFirstScreenOpensItsScreensAndPanels()
        {
            Creators(menu =>
            {
                Assert.Same(menu, game.Top);
                // Layout coordinates of the four pictures and two panels, each paired with the
                // screen that tap should put on top.
                var taps = new (int x, int y, Type screen)[]
                {
                    (180, 170, typeof(CreatorsStoryScreen)), (550, 170, typeof(CreatorsCreateScreen)),
                    (180, 350, typeof(CreatorsLearnScreen)), (550, 350, typeof(CreatorsMarketScreen)),
                    (380, 420, typeof(SettingScreen)), (760, 425, typeof(SeasonGameScreen))
                };
                // Each screen is closed before the next tap, so every tap lands on the Creators
                // screen itself.
                foreach (var tap in taps)
                {
                    game.Tap(tap.x, tap.y);
                    Assert.IsType(tap.screen, game.Top);
                    CloseTop();
                }

                // Quitting a game keeps this screen as the menu, as it keeps MainMenuScreen.
                game.Tap(180, 170);
                // ExitGame is called while the story screen is on top; the wait below needs both
                // the loading screen and the story screen gone before the check.
                game.Run(() => ActionManager.ExitGame());
                game.Until(() => !Open<LoadingScreen>() && !Open<CreatorsStoryScreen>());
                Assert.Same(menu, game.Top);
            });
        }

        /// <summary>The hero entry opens the hero story; battles are listed only when owned, and the search filters them.</summary>
        [Fact]
        public void CreatorsStoryListsHeroAndOwnedBattles()
        {
            Creators(menu =>
            {
                game.Tap(180, 170);
                var story = game.Screen<CreatorsStoryScreen>();
                game.Press(story, "btHero");
                // Only one hero entry is expected, so any extra hero in the list fails this check.
                Assert.Equal(new[] { "HeroLiuBei" }, List(story).Select(m => m.English));
                PressEntry(story, "HeroLiuBei");
                Assert.IsType<HeroGameScreen>(game.Top);
                CloseTop();

                // The battle list shows owned entries only, so the product is added before the
                // battle mode is opened; HegemonyWarlords is not added and must stay out.
                game.Run(() => InAppPaymentBase.Current.AddProduct("BattleOfGuandu"));
                game.Press(story, "btBattle");
                Assert.Contains("BattleOfGuandu", List(story).Select(m => m.English));
                Assert.DoesNotContain("HegemonyWarlords", List(story).Select(m => m.English));
                var search = game.Run(() => GameFixture.Field<TextBox>(story, "tbSearch"));
                // A search with no match must empty the list, not leave the earlier results
                // showing.
                game.Run(() => search.Text = "无此剧本");
                game.Press(story, "btSearch");
                Assert.Empty(List(story));
                // The match here is on the Chinese title, since the list is checked against the
                // English ID it returns.
                game.Run(() => search.Text = "官渡");
                game.Press(story, "btSearch");
                Assert.Equal(new[] { "BattleOfGuandu" }, List(story).Select(m => m.English));
                PressEntry(story, "BattleOfGuandu");
                var battle = Assert.IsType<BattleGameScreen>(game.Top);
                // The title confirms the selected entry's data was loaded, not merely that some
                // battle screen opened.
                Assert.Equal("官渡之战", game.Run(() => battle.seasonTitle));
            });
        }

        /// <summary>
        /// 人物 opens the generals; 剧本 shows the map packs as owned, 继续 starts a
        /// scenario; leaving it with a wrong year keeps it open with the year's message, and once
        /// the year is mended leaving it lists it in the story screen.
        /// </summary>
        [Fact]
        public void CreatorsCreateStartsAScenario()
        {
            Creators(menu =>
            {
                game.Tap(550, 170);
                var create = game.Screen<CreatorsCreateScreen>();
                // The battle button leads to the general screen; the check goes by the screen
                // type, not the button name.
                game.Press(create, "btBattle");
                Assert.IsType<GeneralGameScreen>(game.Top);
                CloseTop();

                game.Press(create, "btHero");
                Assert.Equal(CreateMode.Story, create.CreateMode);
                // SouthChina reads false until the product exists; after it is added, leaving with
                // back and entering again turns it true, so the flag is read on entering the story
                // mode.
                Assert.False(game.Run(() => GameFixture.Field<bool>(create, "SouthChina")));
                game.Run(() => InAppPaymentBase.Current.AddProduct("SouthChina"));
                game.Press(create, "btBack");
                Assert.Equal(CreateMode.None, create.CreateMode);
                game.Press(create, "btHero");
                Assert.True(game.Run(() => GameFixture.Field<bool>(create, "SouthChina")));
                // SeaAdventure was not added, so only the one owned map pack changes.
                Assert.False(game.Run(() => GameFixture.Field<bool>(create, "SeaAdventure")));

                // The count before the new scenario is kept so the end of the test can check that
                // exactly one was saved.
                int made = game.Run(() => SummaryManager.LocalSummary.CreateBattleList.Count);
                game.Press(create, "btNext");
                var battle = Assert.IsType<BattleGameScreen>(game.Top);
                // A year that is not a number is entered so that leaving has to be refused.
                game.Run(() => GameFixture.Field<TextBox>(battle, "tbYear").Text = "abc");
                game.Press(battle, "btBack");
                // The battle screen stays on top because leaving was refused and a popup was shown
                // in its place.
                Assert.Same(battle, game.Top);
                Assert.Equal("主公，年份输入有误，请修正！", game.Run(() => string.Join("", GameFixture.Field<string[]>(battle.PopUpPanel, "Message"))));
                // The popup ignores taps until its entryTime reaches 1, so the tap below waits for
                // that first.
                game.Until(() => GameFixture.Field<float>(battle.PopUpPanel, "entryTime") >= 1f);
                // Any point on the screen is tapped; the check only needs the popup to close, not
                // a particular button.
                game.Tap(200, 200);
                game.Until(() => battle.PopUpPanel == null);
                // The second back succeeds with the popup gone, closing both the battle and the
                // create screen and leaving the story screen in battle mode.
                game.Press(battle, "btBack");
                game.Until(() => !Open<BattleGameScreen>() && !Open<CreatorsCreateScreen>());
                var story = Assert.IsType<CreatorsStoryScreen>(game.Top);
                Assert.Equal(StoryMode.Battle, story.StoryMode);
                // Made + 1 shows the scenario was saved exactly once, and the next check shows it
                // is the one listed.
                Assert.Equal(made + 1, game.Run(() => SummaryManager.LocalSummary.CreateBattleList.Count));
                Assert.Contains(game.Run(() => SummaryManager.LocalSummary.CreateBattleList.Last().English), List(story).Select(m => m.English));
            });
        }

        /// <summary>The learn screen's sort boxes act as one choice, and back leaves a list before the screen.</summary>
        [Fact]
        public void CreatorsLearnSortsAsOneChoice()
        {
            Creators(menu =>
            {
                game.Tap(180, 350);
                var learn = game.Screen<CreatorsLearnScreen>();
                // Live mode has to be entered before the sort buttons act on a list.
                game.Press(learn, "btLive");
                Assert.Equal(LearnMode.Live, learn.LearnMode);
                // btHot is pressed twice to show that a second press keeps it selected instead of
                // clearing it; after every press exactly one of the three boxes is selected.
                foreach (var pressed in new[] { "btHot", "btHot", "btNew", "btSuggest" })
                {
                    game.Press(learn, pressed);
                    Assert.Equal(new[] { pressed }, new[] { "btSuggest", "btNew", "btHot" }.Where(b => game.Run(() => GameFixture.Field<ButtonTexture>(learn, b).Selected)));
                }
                // The first back only leaves live mode and keeps the screen on top; the second
                // back closes it.
                game.Press(learn, "btBack");
                Assert.Equal(LearnMode.None, learn.LearnMode);
                Assert.Same(learn, game.Top);
                game.Press(learn, "btBack");
                game.Until(() => !Open<CreatorsLearnScreen>());
            });
        }

        /// <summary>A hero for sale in the market asks to log in before it is unlocked, and shows as unlocked once owned.</summary>
        [Fact]
        public void CreatorsMarketUnlockNeedsLoginAndOwnership()
        {
            // The password is saved outside Creators because that helper restores only the product
            // name and purchases.
            string password = game.Run(() => Session.GameUser.PassWord);
            try
            {
                Creators(menu =>
                {
                    // The password is cleared before the market opens, so its hero entry offers an
                    // unlock that first asks for a login.
                    game.Run(() => Session.GameUser.PassWord = "");
                    game.Tap(550, 350);
                    var market = game.Screen<CreatorsMarketScreen>();
                    game.Press(market, "btHero");
                    // The list fills over several frames, so its entries are awaited instead of
                    // read at once.
                    game.Until(() => Entries(market).Count > 0);
                    Assert.Equal("MayUnlock", List(market).Single().Status);
                    PressEntry(market, "HeroLiuBei");
                    Assert.Equal(MarketView.One, market.MarketView);
                    var down = game.Run(() => GameFixture.Field<ButtonTexture>(market, "btMarketDown"));
                    // The unlock button only takes a press once it shows its text and is enabled.
                    game.Until(() => down.ViewText == "解锁" && down.Enable);
                    game.Press(market, "btMarketDown");
                    // The popup is accepted directly, without a tap, and one frame later the
                    // account screen is on top.
                    game.Run(() => market.PopUpPanel.RaiseAcceptedEvent());
                    game.Frames(1);
                    Assert.IsType<AccountGameScreen>(game.Top);
                    CloseTop();

                    game.Run(() => InAppPaymentBase.Current.AddProduct("HeroLiuBei"));
                    // Once the hero is owned, the one entry changes status and the button keeps
                    // its text but turns off; the wait covers the frames the list takes to update.
                    game.Until(() => Entries(market).Count == 1 && Entries(market)[0].Status == "AlreadyUnlock" && down.ViewText == "解锁" && !down.Enable);
                });
            }
            finally
            {
                game.Run(() => Session.GameUser.PassWord = password);
            }
        }

        /// <summary>Ads are Android's; on the desktop a loading screen and a city visit show none.</summary>
        [Fact]
        public void DesktopShowsNoAds()
        {
            game.Home();
            // Ad requests already recorded are counted first, so only requests made during this
            // test can change the total.
            int ads = game.Run(() => SeasonBase.Current.DeviceRequests.Count(r => r == "ShowAd"));
            // Leaving a game shows a loading screen, one of the places the summary names where an
            // ad could be shown.
            game.Run(() => ActionManager.ExitGame());
            game.Until(() => !Open<LoadingScreen>());
            game.Run(() => AdPanel.ViewYouAd());
            Assert.Equal(ads, game.Run(() => SeasonBase.Current.DeviceRequests.Count(r => r == "ShowAd")));
            // The desktop never records an ad time, so LastAdTime stays null.
            Assert.Null(AdPanel.LastAdTime);
        }

        /// <summary>Nothing opens HowToPlayScreen; opened, a tap after its first half second shows the user's text.</summary>
        [Fact]
        public void HowToPlayShowsTheUserText()
        {
            game.Home();
            // The text is written into the user folder before the screen is made, so the screen
            // can read it when the later tap asks for it.
            File.WriteAllText(Path.Combine(game.UserDir, "usertext.xml"), "点击开始");
            try
            {
                var screen = new HowToPlayScreen();
                game.Run(() => CoreGame.Current.ScreenManager.AddScreen(screen));
                // An immediate tap is ignored, so the title keeps its first text.
                game.Tap(400, 200);
                Assert.Equal("如何操作", game.Run(() => screen.seasonTitle));
                // Forty frames carry the screen past its first half second, after which a tap
                // takes effect.
                game.Frames(40);
                game.Tap(400, 200);
                Assert.Equal("点击开始", game.Run(() => screen.seasonTitle));
            }
            finally
            {
                // The file is removed so later tests do not see this user text.
                File.Delete(Path.Combine(game.UserDir, "usertext.xml"));
                game.Home();
            }
        }

        /// <summary>
        /// Nothing opens CitySelectPanel; it and AppointmentPanel, put in their places of a city
        /// view of a battle campaign, keep their rules: a court rank needs the merit of a general rank but not of a
        /// civil one, and a city choice outside its limits is refused with the reason; its pages
        /// end at the last city in every display.
        /// </summary>
        [Fact]
        public void AppointmentAndCitySelectKeepTheirRules()
        {
            var menu = game.Home();
            game.Press(menu, "btNewGame");
            game.Press(game.Screen<NewGameScreen>(), "btBattle");
            var battle = game.Screen<BattleGameScreen>();
            // HegemonyWarlords is opened with Liu Bei chosen so the campaign gives the player a
            // country with a capital city and several generals.
            game.Run(() => battle.OpenOfficialBattle("HegemonyWarlords"));
            game.Until(() => GameFixture.Field<List<ButtonTexture>>(battle, "btAvatarSelectList").Any(b => b.ID == "Liu Bei"));
            game.Run(() => GameFixture.Field<List<ButtonTexture>>(battle, "btAvatarSelectList").First(b => b.ID == "Liu Bei").PressButton());
            game.Press(battle, "btStart");
            // The long limit covers the loading of a full campaign, which can take many frames.
            game.Until(() => MainGameScreen.Current != null && ControlPanel.Current != null && !Open<LoadingScreen>(), 1500);
            try
            {
                game.Run(() => ActionManager.EntryCityView(Session.Singleton.GameDataExpand.Country.CapitalCityData.Name));
                // An EntryTime above 1 means the city view has finished opening and accepts
                // panels.
                game.Until(() => CityViewScreen.Current != null && CityViewScreen.Current.EntryTime > 1);

                // The panel is made and placed in the screen's field by hand, and two frames let
                // it build its rank buttons.
                var appointment = game.Run(() => new AppointmentPanel());
                game.Run(() => CityViewScreen.Current.appointmentPanel = appointment);
                game.Frames(2);
                var ranks = game.Run(() => GameFixture.Field<List<ButtonTexture>>(appointment, "btOfficerList"));
                var general = ranks.First(b => b.ID == "DaJiangJun");
                // Pressing DaJiangJun must only show a refusal popup; the general choice panel
                // must stay closed.
                game.Run(() => general.PressButton());
                Assert.NotNull(game.Run(() => CityViewScreen.Current.PopUpPanel));
                Assert.Null(game.Run(() => CityViewScreen.Current.generalSelectPanel));
                // The popup is cleared directly so the next press reaches the panel.
                game.Run(() => CityViewScreen.Current.PopUpPanel = null);

                game.Run(() => ranks.First(b => b.ID == "SiTu").PressButton());
                var select = Assert.IsType<GeneralSelectPanel>(game.Run(() => CityViewScreen.Current.generalSelectPanel));
                // An owned general who is not the emperor is chosen, so that this general takes
                // the rank.
                string name = game.Run(() => Session.Singleton.GameDataExpand.Country.GeneralDataList.First(g => g.IsOwn == true && g.Name != g.Emperor).Name);
                // Filling results and calling Exit acts like a player choosing in the panel,
                // without the list's taps.
                game.Run(() => { select.results = new[] { name }; select.Exit(); });
                game.Frames(2);
                Assert.Equal("SiTu", game.Run(() => Session.Singleton.GameDataExpand.Country.GeneralDataList.First(g => g.Name == name).Degree));
                // After the rank is given, its button shows text for it.
                Assert.False(string.IsNullOrEmpty(game.Run(() => ranks.First(b => b.ID == "SiTu").ViewText)));
                game.Run(() => { CityViewScreen.Current.PopUpPanel = null; appointment.Exit(); });
                Assert.Null(game.Run(() => CityViewScreen.Current.appointmentPanel));

                var cities = game.Run(() => Session.Singleton.GameDataExpand.CityDataList.Take(3).ToList());
                // Min and max are both 2, so only a choice of exactly two cities is accepted.
                var choice = game.Run(() => new CitySelectPanel(cities) { SelectNumberMin = 2, SelectNumberMax = 2 });
                game.Run(() => CityViewScreen.Current.citySelectPanel = choice);
                game.Frames(2);
                // One city is below the limit and three is above it; each time the panel stays and
                // a popup gives the reason, and the popup is cleared before the next try.
                foreach (var picked in new[] { 1, 3 })
                {
                    game.Run(() => { choice.results = cities.Take(picked).Select(c => c.Name).ToArray(); choice.Exit(); });
                    Assert.Same(choice, game.Run(() => CityViewScreen.Current.citySelectPanel));
                    Assert.NotNull(game.Run(() => MainGameScreen.Current.PopUpPanel));
                    game.Run(() => MainGameScreen.Current.PopUpPanel = null);
                }
                // Two cities meet both limits, so the panel closes and the field is cleared.
                game.Run(() => { choice.results = cities.Take(2).Select(c => c.Name).ToArray(); choice.Exit(); });
                Assert.Null(game.Run(() => CityViewScreen.Current.citySelectPanel));

                // Six cities with the Force display give a list that spans more than one page.
                var pages = game.Run(() => new CitySelectPanel(Session.Singleton.GameDataExpand.CityDataList.Take(6).ToList()) { selectPanelDisplay = SelectPanelDisplay.Force });
                game.Run(() => CityViewScreen.Current.citySelectPanel = pages);
                game.Frames(2);
                game.Press(pages, "btDown");
                game.Frames(1);
                // One press of btDown reaches page 2 and disables the button, so six cities fill
                // exactly two pages: each page holds between 3 and 5 of them.
                Assert.Equal(2, CitySelectPanel.pageid);
                Assert.False(game.Run(() => GameFixture.Field<ButtonTexture>(pages, "btDown").Enable));
                game.Run(() => CityViewScreen.Current.citySelectPanel = null);
            }
            finally
            {
                // The campaign is always left, even after a failure, so later tests start from the
                // main menu.
                game.Run(() => ActionManager.ExitGame());
                game.Home();
            }
        }

        /// <summary>
        /// Developer mode: with the settings on, loading the game data rebuilds the .jso from the
        /// XML, tidies the font character lists and premultiplies the source textures, in the
        /// folder SolutionDir names. The shipped XML holds the same data as the shipped .jso.
        /// </summary>
        [Fact]
        public void DeveloperModeRebuildsDataAndTextures()
        {
            string content = Path.Combine(AppContext.BaseDirectory, "Content");
            foreach (var file in new[] { "GameData", "GameData_Liu Bei" })
            {
                string xml = File.ReadAllText(Path.Combine(content, file + ".xml"));
                string jso = File.ReadAllText(Path.Combine(content, file + ".jso"));
                // Both sides are parsed and written again as JSON, so only the data is compared
                // and not the formatting; the main file is a GameData, the Liu Bei file a Hero.
                if (file == "GameData")
                    Assert.Equal(SimpleSerializer.SerializeJson(SimpleSerializer.DeserializeJson<GameData>(jso, false)), SimpleSerializer.SerializeJson(SimpleSerializer.DeserializeXML<GameData>(xml)));
                else
                    Assert.Equal(SimpleSerializer.SerializeJson(SimpleSerializer.DeserializeJson<Hero>(jso, false)), SimpleSerializer.SerializeJson(SimpleSerializer.DeserializeXML<Hero>(xml)));
            }

            game.Home();
            // The trailing slash is needed because every path below is built by joining strings
            // onto dir.
            string dir = Path.Combine(game.UserDir, "solution") + "/";
            Directory.CreateDirectory(dir + "SanguoSeason/Content");
            Directory.CreateDirectory(dir + "SanguoSeason.Content/Textures/Share");
            File.Copy(Path.Combine(content, "GameData.xml"), dir + "SanguoSeason/Content/GameData.xml", true);
            File.Copy(Path.Combine(content, "GameData_Liu Bei.xml"), dir + "SanguoSeason/Content/GameData_Liu Bei.xml", true);
            // This character list is given repeated characters, and the check below expects the
            // rebuild to shorten it.
            File.WriteAllText(dir + "SanguoSeason.Content/Messages.txt", "三国实三国");
            File.WriteAllText(dir + "SanguoSeason.Content/MessagesL.txt", "");
            Color[] pixels = new Color[4];
            game.Run(() =>
            {
                var source = new Texture2D(Season.GraphicsDevice, 2, 2);
                // A half-transparent colour with alpha 128, saved as a plain PNG, gives the
                // rebuild something to premultiply.
                source.SetData(Enumerable.Repeat(new Color(200, 100, 50, 128), 4).ToArray());
                using (var stream = File.Create(dir + "SanguoSeason.Content/Textures/Share/Test.png"))
                    source.SaveAsPng(stream, 2, 2);
                // The developer settings are turned on only around InitGameData; the finally block
                // turns them off again so a failure does not leave developer mode on for other
                // tests.
                SeasonBase.Current.SolutionDir = dir;
                SeasonBase.Current.ProcessGameData = SeasonBase.Current.AssetsPng = true;
                try
                {
                    Session.InitGameData();
                }
                finally
                {
                    SeasonBase.Current.ProcessGameData = SeasonBase.Current.AssetsPng = false;
                    SeasonBase.Current.SolutionDir = "";
                }
                // The file is read back on the game thread because creating a texture needs the
                // graphics device.
                using (var stream = File.OpenRead(dir + "SanguoSeason/Content/Textures/Share/Test.png"))
                    Texture2D.FromStream(Season.GraphicsDevice, stream).GetData(pixels);
            });

            Assert.Equal("三国", File.ReadAllText(dir + "SanguoSeason.Content/Messages.txt"));
            // The rebuilt main .jso goes under bin/Win/Content, while the Liu Bei .jso is written
            // beside its XML in Content.
            var rebuilt = SimpleSerializer.DeserializeJson<GameData>(File.ReadAllText(dir + "SanguoSeason/bin/Win/Content/GameData.jso"), false);
            Assert.Equal(game.Run(() => Session.GameData.GeneralList.Count), rebuilt.GeneralList.Count);
            Assert.True(File.Exists(dir + "SanguoSeason/Content/GameData_Liu Bei.jso"));
            // Premultiplying multiplies each channel by 128/255: 200 gives about 100.4, 100 about
            // 50.2 and 50 about 25.1; the check allows a difference of 1 and keeps alpha at 128.
            Assert.All(pixels, p => Assert.True(Math.Abs(p.R - 100) <= 1 && Math.Abs(p.G - 50) <= 1 && Math.Abs(p.B - 25) <= 1 && p.A == 128, p.ToString()));
        }

        /// <summary>Window pixels become layout coordinates; a press released in place is a tap, one moved away a drag; Escape is the back key once.</summary>
        [Fact]
        public void MouseBecomesLayoutTapsAndDrags()
        {
            game.Run(() =>
            {
                // The input scale is shared by the whole game, so it is saved here and restored in
                // the finally block.
                var scale = InputManager.Scale;
                var none = new KeyboardState();
                Func<int, int, bool, MouseState> mouse = (x, y, down) => new MouseState(x, y, 0,
                    down ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                try
                {
                    InputManager.Scale = new Vector2(2f, 1.5f);
                    // A released update first sets the previous mouse state, so the next update
                    // counts as a new press.
                    InputManager.Update(mouse(0, 0, false), none);
                    InputManager.Update(mouse(801, 451, true), none);
                    // A press alone is not a tap; IsPressed turns true only on the release.
                    Assert.False(InputManager.IsPressed);
                    InputManager.Update(mouse(819, 451, false), none);
                    // The mouse moved 18 window pixels, or 9 layout units at a scale of 2, and the
                    // release still counts as a tap.
                    Assert.True(InputManager.IsPressed);
                    // The release point is divided by the scale: 819/2 = 409.5 and 451/1.5 ≈
                    // 300.7, which give (409, 300).
                    Assert.Equal(new Vector2(409, 300), InputManager.Position);

                    InputManager.Update(mouse(100, 150, true), none);
                    InputManager.Update(mouse(160, 150, true), none);
                    Assert.True(InputManager.IsMoved);
                    // A move of 60 window pixels at a horizontal scale of 2 gives a drag of 30
                    // layout units.
                    Assert.Equal(30, InputManager.PoXMove);
                    InputManager.Update(mouse(160, 150, false), none);
                    // Releasing after a drag does not count as a tap.
                    Assert.False(InputManager.IsPressed);

                    InputManager.Update(mouse(0, 0, false), new KeyboardState(Keys.Escape));
                    Assert.True(InputManager.IsBackPressed);
                    // A held Escape key counts once; the next update with the key still down is no
                    // longer a back press.
                    InputManager.Update(mouse(0, 0, false), new KeyboardState(Keys.Escape));
                    Assert.False(InputManager.IsBackPressed);
                }
                finally
                {
                    InputManager.Scale = scale;
                    // A released update clears the state the test left behind, so the next input
                    // starts fresh.
                    InputManager.Update(mouse(0, 0, false), none);
                }
            });
        }

        /// <summary>A texture named without extension is its .png, else its .jpg; sheet sprites are "Sheet#Sub" with all their frames, and one sheet's sprites are keyed by sub.</summary>
        [Fact]
        public void TexturesAreFoundAsTheirNamesSay()
        {
            game.Run(() =>
            {
                using (var png = CacheManager.OpenContentTexture("MainMenu\\Background"))
                    Assert.Equal(0x89, png.ReadByte());
                using (var jpg = CacheManager.OpenContentTexture("BattleField\\Weathers"))
                    Assert.Equal(0xFF, jpg.ReadByte());
                using (var named = CacheManager.OpenContentTexture("Avatars\\Story\\ZiLongLuoCao.jpg"))
                    Assert.Equal(0xFF, named.ReadByte());
                // A name that gives an extension is used as it stands, with no fallback to the
                // other kind, so a missing .png throws.
                Assert.Throws<FileNotFoundException>(() => CacheManager.OpenContentTexture("Avatars\\Story\\ZiLongLuoCao.png"));

                var all = TextureRecsManager.AllTextureRectangles();
                // A sprite with a single frame has exactly one rectangle.
                Assert.Equal(new Rectangle(0, 28, 28, 28), all["MainGame\\HeroGrid-Border#Cao Cao"].Recs.Single());
                // Every frame of a sprite is kept in order, here four frames 30 units apart.
                Assert.Equal(new[] { 0, 30, 60, 90 }, all["Share\\PressAttention#PressAttention"].Recs.Select(r => r.X));

                var flags = TextureRecsManager.FindTextureRectangles(all, "MainGame\\Flag-City");
                // FindTextureRectangles keys one sheet's sprites by the part after '#', with the
                // same rectangles as the full key.
                Assert.Contains("Liu Bei", flags.Keys);
                Assert.Equal(all["MainGame\\Flag-City#Liu Bei"].Recs, flags["Liu Bei"].Recs);
                // A texture that has no sprites gives an empty dictionary.
                Assert.Empty(TextureRecsManager.FindTextureRectangles(all, "MainMenu\\Season"));
            });
        }
    }
}
