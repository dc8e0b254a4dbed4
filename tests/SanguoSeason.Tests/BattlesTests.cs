/*
 * Tests the battle campaigns by driving the running game through the shared GameFixture. They
 * press buttons by field name, tap popups at screen positions and poll with game.Until, then check
 * both the client's files and the in-process server's lists in game.Server.State. Every test wraps
 * its body in Keep(), whose disposal puts back the user, the local summary, new battle files and
 * the server entries added in between, so later tests in the "Game" collection start from the same
 * state. Login registers through the client and then writes silver straight onto the server
 * record, and Own adds products through InAppPaymentBase, so paid features open without any store.
 * The server alias names the server's own SeasonContracts types, such as
 * server::SeasonContracts.GameUser, apart from the client's SeasonContracts.
 */
extern alias server;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using SeasonContracts;
using Xunit;

namespace SanguoSeason.Tests
{
    /// <summary>
    /// The battle campaigns: official and pack-gated battles, the custom lord editor, own
    /// battles, the battle market and playing own or downloaded battles; and the cloud sync.
    /// </summary>
    [Collection("Game")]
    public class BattlesTests
    {
        /// <summary>
        /// The fixture xUnit passes to the constructor. Screens, session and server live there, so
        /// they outlast each test instance.
        /// </summary>
        readonly GameFixture game;

        /// <summary>
        /// xUnit builds a new instance of this class for every test, so no state is kept in
        /// instance fields beyond the fixture reference.
        /// </summary>
        public BattlesTests(GameFixture game)
        {
            this.game = game;
        }

        #region helpers

        /// <summary>
        /// Reads a field by its string name through GameFixture.Field inside game.Run. If a screen
        /// renames the field, the test fails at run time, not at compile time.
        /// </summary>
        T F<T>(object owner, string name)
        {
            return game.Run(() => GameFixture.Field<T>(owner, name));
        }

        /// <summary>
        /// First throws if no button in the named list has that ID. The frame afterwards lets the
        /// screen handle the press before the next step reads its fields.
        /// </summary>
        void PressId(object owner, string list, string id)
        {
            game.Run(() => GameFixture.Field<List<ButtonTexture>>(owner, list).First(bt => bt.ID == id).PressButton());
            game.Frames(1);
        }

        /// <summary>
        /// Walks home, "btNewGame", "btBattle". It waits until EntryTime passes 0.6, the same
        /// threshold NewLord uses for CustomGameScreen, before returning the screen for presses.
        /// </summary>
        BattleGameScreen OpenBattles()
        {
            var menu = game.Home();
            game.Press(menu, "btNewGame");
            game.Press(game.Screen<NewGameScreen>(), "btBattle");
            var battle = game.Screen<BattleGameScreen>();
            game.Until(() => battle.EntryTime > 0.6f);
            return battle;
        }

        /// <summary>The lords offered once a battle's detail has loaded.</summary>
        string[] Lords(BattleGameScreen battle)
        {
            // Both conditions are needed. The list can be read while still empty before the detail
            // has loaded, and a Select over it would then return no lords.
            game.Until(() => GameFixture.Field<bool>(battle, "loaded") && GameFixture.Field<List<ButtonTexture>>(battle, "btAvatarSelectList").Count > 0);
            return game.Run(() => GameFixture.Field<List<ButtonTexture>>(battle, "btAvatarSelectList").Select(bt => bt.ID).ToArray());
        }

        string Text(PopUpPanel popup)
        {
            // Joins the popup's Message lines and strips line breaks, so Assert.Contains can match
            // a phrase the popup wrapped across two lines.
            return game.Run(() => string.Join("", GameFixture.Field<string[]>(popup, "Message")).Replace("\n", "").Replace("\r", ""));
        }

        /// <summary>
        /// A tap on a popup's accept or cancel button, or inside a notice without buttons; until the
        /// popup is gone or the answer opened or closed a screen.
        /// </summary>
        void Answer(Func<PopUpPanel> popup, bool accept)
        {
            // The popup is fetched once through game.Run. Later checks call the delegate again, so
            // they see whether the screen still holds a popup.
            var panel = game.Run(popup);
            // Waits until entryTime reaches 1 before tapping.
            game.Until(() => GameFixture.Field<float>(panel, "entryTime") >= 1f);
            // Tap point is the panel's Position plus an offset: (200, 100) when there is no accept
            // button, otherwise the chosen button's Position plus (10, 10). Example: panel at
            // (100, 50) with btAccept at (300, 400) gives a tap at (410, 460).
            var at = game.Run(() => GameFixture.Field<Vector2>(panel, "Position")
                + (panel.btAccept == null ? new Vector2(200, 100) : (accept ? panel.btAccept : panel.btCancel).Position + new Vector2(10, 10)));
            // The top screen is taken before the tap. The wait then also ends when the answer
            // pushes or pops a screen while the popup object is still set.
            var top = game.Top;
            game.Tap((int)at.X, (int)at.Y);
            game.Until(() => popup() == null || CoreGame.Current.ScreenManager.Screens.Last() != top);
        }

        /// <summary>Until the screen is on top again.</summary>
        void Back(GameScreen screen)
        {
            // Used after a child screen such as CustomGameScreen or AccountGameScreen closes,
            // before the battle screen is pressed again.
            game.Until(() => CoreGame.Current.ScreenManager.Screens.Last() == screen);
        }

        void Own(params string[] products)
        {
            // Adds each product through InAppPaymentBase inside game.Run.
            game.Run(() => { foreach (var product in products) InAppPaymentBase.Current.AddProduct(product); });
        }

        /// <summary>An account made through the client and stored as the game's user, with silver on the server.</summary>
        string Login(string prefix, int credit)
        {
            // The name is the prefix plus the first 6 hex digits of a new Guid, e.g. "pub" + six
            // characters. Each run therefore registers a fresh account. status and warn are filled
            // by the ref call below.
            string name = prefix + Guid.NewGuid().ToString("N").Substring(0, 6), status = "", warn = "";
            // Starts from the game's own identity and then clears UserID and sets a new name and
            // contact, so the "Register" action sees a new user.
            var identity = game.Run(() => SeasonTools.GetUserIdentity());
            identity.UserID = 0;
            identity.UserName = name;
            identity.Contact = name + "@mail";
            // Runs outside game.Run. The returned user is what gets saved as the game's user two
            // steps later.
            var user = SeasonTools.GameUserAction(new GameUser { Action = "Register", UserIdentity = identity, PassWord = "pw" }, ref status, ref warn);
            Assert.Equal("Success", status);
            // Silver is written on the server record before the save and Refresh. Refresh then
            // brings it to the client.
            Credit(name, credit);
            game.Run(() => GameUserManager.SaveGameUser(user));
            Refresh();
            return name;
        }

        /// <summary>The account's silver and packs fetched again, as the silver panel's "刷新" does.</summary>
        void Refresh()
        {
            // Waits on isProcessing so callers read the refreshed silver and products, not the old
            // ones.
            game.Run(() => SeasonTools.RefreshGameUser());
            game.Until(() => !SeasonTools.isProcessing);
        }

        server::SeasonContracts.GameUser ServerUser(string name)
        {
            // First throws when no server account has that name, so a failed registration surfaces
            // here.
            return game.Server.State.Users.First(us => us.UserIdentity.UserName == name);
        }

        void Credit(string name, int credit)
        {
            // The server keeps silver as a string, e.g. 100 becomes "100".
            ServerUser(name).Credit = credit.ToString();
        }

        void Logout()
        {
            // Waits for any running request first, so a late answer cannot refill the user after
            // it has been cleared.
            game.Until(() => !SeasonTools.isProcessing);
            game.Run(() =>
            {
                // Clears identity, silver and products, then writes GameUser.jso. The game then
                // treats the player as a guest, which the upload and cloud tests rely on.
                Session.GameUser.ClearUserInfo();
                Session.GameUser.Credit = Session.GameUser.Products = "";
                SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true);
            });
        }

        /// <summary>Start with the selected lord, up to the campaign map.</summary>
        GameDataExpand Start(BattleGameScreen battle)
        {
            // Waits for MainGameScreen and for no LoadingScreen left on the stack, with the larger
            // limit 1500. Only then is GameDataExpand the battle's started data.
            game.Press(battle, "btStart");
            game.Until(() => MainGameScreen.Current != null && !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen), 1500);
            return game.Run(() => Session.Singleton.GameDataExpand);
        }

        /// <summary>"创建战役" on the own tab, titled, and saved by the back button; its id.</summary>
        string CreateOwnBattle(BattleGameScreen battle, string title)
        {
            // The new battle's id is read from currentBattle right after "btCreate", before the
            // title is set.
            game.Press(battle, "btOwn");
            game.Press(battle, "btCreate");
            string id = F<Battle>(battle, "currentBattle").English;
            game.Run(() => GameFixture.Field<TextBox>(battle, "tbTitle").Text = title);
            // Pressing back is what saves the battle. battleSelect true afterwards means the
            // screen is back on its list.
            game.Press(battle, "btBack");
            Assert.True(F<bool>(battle, "battleSelect"));
            return id;
        }

        /// <summary>A new lord for the open battle through CustomGameScreen: the general, then his cities.</summary>
        CustomGameScreen NewLord(BattleGameScreen battle, string general, params string[] cities)
        {
            // Waits for the detail to load first, because the "Custom" button only appears in a
            // loaded lord list.
            Lords(battle);
            PressId(battle, "btAvatarSelectList", "Custom");
            var custom = game.Screen<CustomGameScreen>();
            game.Until(() => custom.EntryTime > 0.6f);
            // The general is picked first. Each city then needs its own "btAdd" press before it
            // can be chosen from the same check list.
            PressId(custom, "btChecksList", general);
            foreach (var city in cities)
            {
                game.Press(custom, "btAdd");
                PressId(custom, "btChecksList", city);
            }
            return custom;
        }

        /// <summary>"剧本市场" of the market tab, its list loaded.</summary>
        void MarketList(BattleGameScreen battle)
        {
            // The market list counts as loaded once marketMessage is empty and btMarketSelectList
            // exists. The list may be empty.
            game.Press(battle, "btMarket");
            game.Press(battle, "btDownload");
            game.Until(() => GameFixture.Field<string>(battle, "marketMessage") == "" && GameFixture.Field<List<ButtonTexture>>(battle, "btMarketSelectList") != null);
        }

        /// <summary>"发布剧本", then an own battle, to its upload form.</summary>
        void PublishForm(BattleGameScreen battle, string id)
        {
            // Opens the market list first, because "btMarketPublish" belongs to the market tab.
            // marketEdit true confirms the form opened.
            MarketList(battle);
            game.Press(battle, "btMarketPublish");
            PressId(battle, "btCreateSelectList", id);
            Assert.True(F<bool>(battle, "marketEdit"));
        }

        string Upload(BattleGameScreen battle)
        {
            // The popup text is taken before answering, so callers can check the fee wording.
            // Waiting for either "Success" or "Error" and then asserting the exact message makes a
            // failed upload fail the test with its message.
            game.Press(battle, "btMarketUpload");
            string text = Text(battle.PopUpPanel);
            Answer(() => battle.PopUpPanel, true);
            game.Until(() => GameFixture.Field<string>(battle, "marketMessage").EndsWith("Success") || GameFixture.Field<string>(battle, "marketMessage").EndsWith("Error"));
            Assert.Equal("StartUploadSuccess", F<string>(battle, "marketMessage"));
            return text;
        }

        server::SeasonContracts.GameDataExpandLite Market(string id)
        {
            // The server lists an uploaded battle under "Market-" plus the local id. This returns
            // null when there is none.
            return game.Server.State.Markets.FirstOrDefault(ma => ma.English == "Market-" + id);
        }

        bool UserFile(string name)
        {
            // Battle files and cover pictures are looked up directly in the fixture's user
            // directory.
            return File.Exists(Path.Combine(game.UserDir, name));
        }

        /// <summary>
        /// Runs the given action on Dispose, so Keep's restore work runs at the end of a using
        /// block even when an assertion throws.
        /// </summary>
        sealed class Undo : IDisposable
        {
            readonly Action undo;
            public Undo(Action undo) { this.undo = undo; }
            public void Dispose() { undo(); }
        }

        /// <summary>
        /// What a test changes that later tests see, put back when it ends: the game's user (login,
        /// silver, products), its local summary and battle files, and the server's accounts,
        /// market, cloud summaries and params.
        /// </summary>
        IDisposable Keep()
        {
            // The server lists are copied with ToList. Restore removes by reference only the
            // entries added since then. Fields changed on entries that already existed, such as
            // Credit, are not put back.
            var state = game.Server.State;
            var users = state.Users.ToList();
            var markets = state.Markets.ToList();
            var details = state.Details.ToList();
            var summaries = state.Summaries.ToList();
            var pars = new Dictionary<string, string>(state.SeasonParams);
            // SummaryManager's non-public static serverSummary is read by reflection and set back
            // at the end.
            var summaryField = typeof(SummaryManager).GetField("serverSummary", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            object serverSummary = summaryField.GetValue(null);
            // User and summary are kept as JSON text, so later changes to the live objects cannot
            // alter the snapshot. The file list holds every GameDataEx* name present now.
            var (user, summary, files) = game.Run(() => (SimpleSerializer.SerializeJson(Session.GameUser), SimpleSerializer.SerializeJson(SummaryManager.LocalSummary),
                SeasonBase.Current.GetUserFileNames("GameDataEx*")));
            return new Undo(() =>
            {
                // Waits for pending requests, so none writes to the user after it has been
                // restored.
                game.Until(() => !SeasonTools.isProcessing);
                game.Run(() =>
                {
                    // The summary is put back before SaveLocalSummary, so the saved file matches
                    // the snapshot.
                    typeof(SummaryManager).GetProperty("LocalSummary").SetValue(null, SimpleSerializer.DeserializeJson<Summary>(summary));
                    GameUserManager.SaveGameUser(SimpleSerializer.DeserializeJson<GameUser>(user));
                    SummaryManager.SaveLocalSummary();
                    // The GameDataEx* pattern matches both GameDataExpand- and GameDataExtend-
                    // files. Only names that did not exist at the snapshot are deleted.
                    SeasonBase.Current.DelUserFiles(SeasonBase.Current.GetUserFileNames("GameDataEx*").Except(files).ToArray());
                    summaryField.SetValue(null, serverSummary);
                });
                // Cloud folders are found before the accounts are removed below. After that step
                // the added users, and their UserIDs, are gone.
                foreach (var cloud in state.Users.Except(users).Select(us => Path.Combine(game.UserDir, "server", "Cloud", us.UserIdentity.UserID.ToString())))
                    if (Directory.Exists(cloud))
                        Directory.Delete(cloud, true);
                state.Users.RemoveAll(us => !users.Contains(us));
                state.Markets.RemoveAll(ma => !markets.Contains(ma));
                state.Details.RemoveAll(de => !details.Contains(de));
                state.Summaries.RemoveAll(su => !summaries.Contains(su));
                // Params are compared with order ignored. Only when they differ are they rebuilt
                // and the client made to ask the server again, as the publish fee test needs.
                if (!pars.OrderBy(pa => pa.Key).SequenceEqual(state.SeasonParams.OrderBy(pa => pa.Key)))
                {
                    state.SeasonParams.Clear();
                    foreach (var pa in pars)
                        state.SeasonParams.Add(pa.Key, pa.Value);
                    game.Run(() => ServerStatusManager.RequestServer());
                }
                // Every test ends on the home screen, which OpenBattles starts from.
                game.Home();
            });
        }

        #endregion

        /// <summary>
        /// The free battle offers its partners as lords and starts with the chosen one; the
        /// pack battle stays locked and its prompt leads to the shop, until the test itself adds
        /// the pack.
        /// </summary>
        [Fact]
        public void FreeBattleStartsWithChosenLordAndPackBattleStaysClosed()
        {
            using (Keep())
            {
                // No packs at all, so the pack-gated battle must be locked. Keep restores the
                // products afterwards.
                game.Run(() => Session.GameUser.Products = "");
                var battle = OpenBattles();
                // The Guandu button is disabled, yet pressing it still raises the pack prompt.
                // Accepting it leaves SeasonGameScreen on top.
                var guandu = game.Run(() => GameFixture.Field<List<ButtonTexture>>(battle, "btBattleSelectList").First(bt => bt.ID == "BattleOfGuandu"));
                Assert.False(game.Run(() => guandu.Enable));
                game.Run(() => guandu.PressButton());
                game.Frames(1);
                Assert.Contains("『英雄逐鹿』", Text(battle.PopUpPanel));
                Answer(() => battle.PopUpPanel, true);
                Assert.IsType<SeasonGameScreen>(game.Top);

                // The free battle lists "Custom" first, then its three lords.
                battle = OpenBattles();
                PressId(battle, "btBattleSelectList", "HegemonyWarlords");
                Assert.Equal(new[] { "Custom", "Cao Cao", "Liu Bei", "Yuan Shao" }, Lords(battle));
                // game.StartBattle starts the battle directly. The checks then read the started
                // data's name, hero and game type.
                game.StartBattle("HegemonyWarlords", "Liu Bei");
                var expand = game.Run(() => Session.Singleton.GameDataExpand);
                Assert.Equal(new[] { "HegemonyWarlords", "Liu Bei" }, game.Run(() => new[] { expand.BattleName, expand.BattleHeroName }));
                Assert.Equal(GameType.Battle, game.Run(() => expand.GameType));
                game.Leave();

                // With the pack added by the test, Guandu opens with no popup and offers only Cao
                // Cao and Yuan Shao besides "Custom".
                Own("YingXiongZhuLu");
                battle = OpenBattles();
                PressId(battle, "btBattleSelectList", "BattleOfGuandu");
                Assert.Null(battle.PopUpPanel);
                Assert.Equal(new[] { "Custom", "Cao Cao", "Yuan Shao" }, Lords(battle));
            }
        }

        /// <summary>
        /// The lord editor is closed without "CustomGen". With it, a new lord with two cities,
        /// a chosen capital and fewer soldiers in one city is kept in the battle's extend file and
        /// offered as a lord; the editor opened on him removes the faction again and hands the
        /// cities back.
        /// </summary>
        [Fact]
        public void CustomLordIsSavedToTheBattleAndRemovedAgain()
        {
            using (Keep())
            {
                // This pack opens Guandu but not "CustomGen", so pressing "Custom" raises the
                // editor's prompt. Cancelling it leads back to the battle screen.
                game.Run(() => Session.GameUser.Products = "YingXiongZhuLu");
                var battle = OpenBattles();
                PressId(battle, "btBattleSelectList", "BattleOfGuandu");
                Lords(battle);
                PressId(battle, "btAvatarSelectList", "Custom");
                var custom = game.Screen<CustomGameScreen>();
                Assert.Contains("『自定义武将』", Text(custom.PopUpPanel));
                Answer(() => custom.PopUpPanel, false);
                Back(battle);

                // Wan is the capital. Pressing Xiangyang next opens its basic page, where two
                // minus presses leave the 480 soldiers checked further down.
                Own("CustomGen");
                custom = NewLord(battle, "Cai Mao", "Xiangyang", "Wan");
                game.Press(custom, "btCapital");
                PressId(custom, "btChecksList", "Wan");
                PressId(custom, "btChecksList", "Xiangyang");
                Assert.Equal("EditCityBasic", F<object>(custom, "pageStatus").ToString());
                var minus = F<ButtonTexture>(F<NumericSetTexture>(custom, "nstSoldiers"), "btMinus");
                game.Run(() => minus.PressButton());
                game.Run(() => minus.PressButton());
                game.Frames(2);
                // Two back presses: the first leaves the city page, the second leaves the editor
                // and writes the lord.
                game.Press(custom, "btBack");
                game.Press(custom, "btBack");
                Back(battle);

                // The lord is kept in the battle's extend file, not in its main data. Wan lists
                // Cai Mao among its generals because it is his capital.
                var extend = game.Run(() => SimpleSerializer.DeserializeJsonFile<GameDataExtend>("GameDataExtend-BattleOfGuandu.jso"));
                var country = extend.CountryList.Single(co => co.Emperor == "Cai Mao");
                Assert.Equal("Wan", country.Capital);
                Assert.False(string.IsNullOrEmpty(country.OwnerFlag));
                var xiangyang = extend.CityDataList.Single(ci => ci.Name == "Xiangyang");
                Assert.Equal("Cai Mao", xiangyang.Owner);
                Assert.Equal(480, xiangyang.Soldier);
                Assert.Contains("Cai Mao", extend.CityDataList.Single(ci => ci.Name == "Wan").Generals.Split(','));
                Assert.Contains("Cai Mao", Lords(battle));

                // Waits until "btEdit" is enabled. Edit then opens the editor on the existing lord
                // at his country's city page, not on a new lord.
                game.Until(() => GameFixture.Field<ButtonTexture>(battle, "btEdit").Enable);
                game.Press(battle, "btEdit");
                custom = game.Screen<CustomGameScreen>();
                game.Until(() => custom.EntryTime > 0.6f);
                Assert.Equal("EditCountryCities", F<object>(custom, "pageStatus").ToString());
                // Removing the faction asks first. After accepting, the extend file has neither
                // his country nor any city he owned.
                game.Press(custom, "btDel");
                Assert.Contains("移除此自定义势力", Text(custom.PopUpPanel));
                Answer(() => custom.PopUpPanel, true);
                Back(battle);
                extend = game.Run(() => SimpleSerializer.DeserializeJsonFile<GameDataExtend>("GameDataExtend-BattleOfGuandu.jso"));
                Assert.DoesNotContain(extend.CountryList, co => co.Emperor == "Cai Mao");
                Assert.DoesNotContain(extend.CityDataList, ci => ci.Owner == "Cai Mao");
                Assert.DoesNotContain("Cai Mao", Lords(battle));
            }
        }

        /// <summary>
        /// Creating a battle needs "CustomBattle". A new battle has every city of the map with
        /// ten distinct buildings, its must buildings open; a year that is no number is refused
        /// and nothing is written; saved, it is listed with its title, takes a cover picture and
        /// is deleted with its files.
        /// </summary>
        [Fact]
        public void OwnBattleIsCreatedCheckedCoveredAndDeleted()
        {
            using (Keep())
            {
                // Without "CustomBattle", pressing "btCreate" raises a prompt. Cancelling it keeps
                // the list view.
                game.Run(() => Session.GameUser.Products = "");
                var battle = OpenBattles();
                game.Press(battle, "btOwn");
                game.Press(battle, "btCreate");
                Assert.Contains("『创建战役』", Text(battle.PopUpPanel));
                Answer(() => battle.PopUpPanel, false);
                Assert.True(F<bool>(battle, "battleSelect"));

                Own("CustomBattle");
                game.Press(battle, "btCreate");
                // The id and the fresh data are read right after creation, before anything is
                // saved.
                string id = F<Battle>(battle, "currentBattle").English;
                var expand = game.Run(() => Session.Singleton.GameDataExpand);
                var cities = game.Run(() => Session.GameData.CityList.ToList());
                // The new battle has every map city, in map order.
                Assert.Equal(cities.Select(ci => ci.English), expand.CityDataList.Select(ci => ci.Name));
                foreach (var city in cities)
                {
                    var buildings = expand.CityDataList.Single(ci => ci.Name == city.English).BuildingList;
                    var open = buildings.Where(bu => bu.Enable).Select(bu => bu.Name).ToList();
                    // Ten distinct building names per city. The open count is 7 for a capital and
                    // 6 otherwise. Palace is always open, Inn with a boatyard and Hotel without,
                    // and CityGate in capitals. Cities without a boatyard have no Boatyard
                    // building.
                    Assert.Equal(10, buildings.Select(bu => bu.Name).Distinct().Count());
                    Assert.Equal(city.CityType == CityType.Capital ? 7 : 6, open.Count);
                    Assert.Contains("Palace", open);
                    Assert.Contains(city.Boatyard ? "Inn" : "Hotel", open);
                    if (!city.Boatyard)
                        Assert.DoesNotContain(buildings, bu => bu.Name == "Boatyard");
                    if (city.CityType == CityType.Capital)
                        Assert.Contains("CityGate", open);
                }

                game.Run(() =>
                {
                    GameFixture.Field<TextBox>(battle, "tbTitle").Text = "自建之战";
                    // A year that is not a number is refused on back. The field is reset to "208"
                    // and no data file is written.
                    GameFixture.Field<TextBox>(battle, "tbYear").Text = "二百";
                });
                game.Press(battle, "btBack");
                Assert.Contains("年份输入有误", Text(battle.PopUpPanel));
                Assert.Equal("208", F<TextBox>(battle, "tbYear").Text);
                Assert.False(UserFile("GameDataExpand-" + id + ".jso"));
                // After the notice is accepted, a second back saves with the reset year. The
                // summary entry then shows title, year 208 and month 1.
                Answer(() => battle.PopUpPanel, true);
                game.Press(battle, "btBack");
                Assert.True(UserFile("GameDataExpand-" + id + ".jso"));
                var lite = game.Run(() => SummaryManager.LocalSummary.CreateBattleList.Single(li => li.English == id));
                Assert.Equal(new[] { "自建之战", "208", "1" }, new[] { lite.Title, lite.Year, lite.Month });
                Assert.Equal("自建之战", game.Run(() => GameFixture.Field<List<ButtonTexture>>(battle, "btCreateSelectList").Single(bt => bt.ID == id).ViewText));

                PressId(battle, "btCreateSelectList", id);
                // A battle without lords offers only "Custom".
                Assert.Equal("Custom", Lords(battle).Single());
                game.Press(battle, "btChange");
                // Choosing a picture is played out by setting croppedBytes to fixed bytes and
                // raising OnChooseFinished through its field.
                var photo = battle.choosePhoto;
                var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
                game.Run(() =>
                {
                    photo.croppedBytes = png;
                    GameFixture.Field<EventHandler<EventArgs>>(photo, "OnChooseFinished")(null, null);
                });
                // The picture is stored under the battle's file prefix plus a suffix, and the file
                // holds exactly the given bytes.
                game.Until(() => !string.IsNullOrEmpty(lite.Picture));
                Assert.StartsWith("GameDataExpand-" + id + "-", lite.Picture);
                Assert.Equal(png, File.ReadAllBytes(Path.Combine(game.UserDir, lite.Picture)));

                // Deleting removes the data file and the picture, marks the summary's file entry
                // with "Del" and drops the battle from the list.
                game.Until(() => GameFixture.Field<ButtonTexture>(battle, "btDel").Enable);
                game.Press(battle, "btDel");
                Answer(() => battle.PopUpPanel, true);
                Assert.False(UserFile("GameDataExpand-" + id + ".jso") || UserFile(lite.Picture));
                Assert.Equal("Del", lite.DataFileLite.Action);
                Assert.DoesNotContain(F<List<ButtonTexture>>(battle, "btCreateSelectList"), bt => bt.ID == id);
            }
        }

        /// <summary>
        /// An own battle with a lord made for it starts with that lord ruling the cities he
        /// was given.
        /// </summary>
        [Fact]
        public void OwnBattleStartsWithItsNewLord()
        {
            using (Keep())
            {
                // Both packs are needed: one to create the battle, one to add a lord to it.
                Own("CustomBattle", "CustomGen");
                var battle = OpenBattles();
                string id = CreateOwnBattle(battle, "新野之战");
                PressId(battle, "btCreateSelectList", id);
                var custom = NewLord(battle, "Liu Bei", "Xiapi");
                game.Press(custom, "btBack");
                Back(battle);
                Assert.Equal(new[] { "Custom", "Liu Bei" }, Lords(battle));
                var expand = Start(battle);
                Assert.Equal(new[] { id, "Liu Bei" }, game.Run(() => new[] { expand.BattleName, expand.BattleHeroName }));
                // The started battle gives the new lord the city he was handed and his own
                // country.
                Assert.Equal("Liu Bei", game.Run(() => expand.CityDataList.Single(ci => ci.Name == "Xiapi").Owner));
                Assert.Contains(game.Run(() => expand.CountryList), co => co.Emperor == "Liu Bei");
                game.Leave();
            }
        }

        /// <summary>
        /// The upload form asks a guest to log in. The first upload costs the publishing fee
        /// that the server's params set, refused with too little silver; a price outside 1-100 is
        /// refused; the upload reaches the market and the fee is taken. An update with a new
        /// version and closed to the public costs nothing; deleting takes it off the market.
        /// </summary>
        [Fact]
        public void PublishChargesFeeThenUpdatesAndDeletes()
        {
            using (Keep())
            {
                // As a guest, the upload button reads "登陆" and opens AccountGameScreen.
                // QuickExitScreen closes it.
                Logout();
                Own("CustomBattle");
                var battle = OpenBattles();
                string id = CreateOwnBattle(battle, "樊城之战");
                PublishForm(battle, id);
                game.Frames(1);
                Assert.Equal("登陆", F<ButtonTexture>(battle, "btMarketUpload").ViewText);
                game.Press(battle, "btMarketUpload");
                var account = Assert.IsType<AccountGameScreen>(game.Top);
                game.Run(() => account.QuickExitScreen());
                Back(battle);

                // The fee comes from the server's params. RequestServer makes the client read it
                // before login. With 30 silver against 40, the upload is refused.
                game.Server.State.SeasonParams["PublishOneBattle"] = "40两";
                game.Run(() => ServerStatusManager.RequestServer());
                string name = Login("pub", 30);
                game.Frames(1);
                Assert.Equal("上传", F<ButtonTexture>(battle, "btMarketUpload").ViewText);
                game.Press(battle, "btMarketUpload");
                Assert.Contains("银两余额不足", Text(battle.PopUpPanel));
                Answer(() => battle.PopUpPanel, true);

                // With enough silver, a price of 0 is refused and nothing reaches the market.
                Credit(name, 100);
                Refresh();
                game.Run(() => GameFixture.Field<TextBox>(battle, "tbMoney").Text = "0");
                game.Press(battle, "btMarketUpload");
                Assert.Contains("价格设定出错", Text(battle.PopUpPanel));
                Answer(() => battle.PopUpPanel, true);
                Assert.Null(Market(id));

                // Price 20 uploads and the popup names the 40 fee. The server and then the client
                // both show 100 - 40 = 60.
                game.Run(() => GameFixture.Field<TextBox>(battle, "tbMoney").Text = "20");
                Assert.Contains("扣取40两白银", Upload(battle));
                var entry = Market(id);
                Assert.Equal(new[] { "20", "0.1", "Open", name }, new[] { entry.Money, entry.Version, entry.Status, entry.UserName });
                Assert.Equal("60", ServerUser(name).Credit);
                game.Until(() => InAppPaymentBase.Current.GetCredit() == "60");

                // After upload the button reads "更新" and is disabled until the version changes.
                game.Frames(1);
                Assert.Equal("更新", F<ButtonTexture>(battle, "btMarketUpload").ViewText);
                Assert.False(F<ButtonTexture>(battle, "btMarketUpload").Enable);
                game.Run(() => GameFixture.Field<TextBox>(battle, "tbVersion").Text = "0.2");
                // "btMarketPublic" switches the entry to "Closed". The update sets a refresh time
                // and leaves the silver at 60.
                game.Press(battle, "btMarketPublic");
                game.Frames(1);
                Upload(battle);
                entry = Market(id);
                Assert.Equal(new[] { "0.2", "Closed" }, new[] { entry.Version, entry.Status });
                Assert.False(string.IsNullOrEmpty(entry.DataFileLite.RefreshTime));
                Assert.Equal("60", ServerUser(name).Credit);

                // Deleting removes the "Market-" entry from the server.
                game.Press(battle, "btMarketDel");
                Answer(() => battle.PopUpPanel, true);
                game.Until(() => GameFixture.Field<string>(battle, "marketMessage") == "StartDeletingSuccess");
                Assert.Null(Market(id));
            }
        }

        /// <summary>
        /// A guest finds a priced battle by its title and reads its detail but may not
        /// comment. Logged in with too little silver the purchase is refused and nothing is
        /// charged; with enough it is bought, downloaded and commented on, and the downloaded
        /// battle starts with its lord.
        /// </summary>
        [Fact]
        public void MarketBattleIsRefusedThenBoughtDownloadedAndPlayed()
        {
            // The title gets four random hex characters, so searching by it returns exactly one
            // entry.
            string title = "长坂" + Guid.NewGuid().ToString("N").Substring(0, 4), id, buyer;
            using (Keep())
            {
                // The author logs in, makes a battle with Cao Cao holding Xuchang, uploads it at
                // 30 silver, then logs out.
                Login("author", 100);
                Own("CustomBattle", "CustomGen");
                var battle = OpenBattles();
                id = CreateOwnBattle(battle, title);
                PressId(battle, "btCreateSelectList", id);
                game.Press(NewLord(battle, "Cao Cao", "Xuchang"), "btBack");
                Back(battle);
                game.Press(battle, "btBack");
                PublishForm(battle, id);
                game.Run(() => GameFixture.Field<TextBox>(battle, "tbMoney").Text = "30");
                Upload(battle);
                Logout();

                battle = OpenBattles();
                MarketList(battle);
                game.Run(() => GameFixture.Field<TextBox>(battle, "tbSearch").Text = "无此剧本");
                game.Press(battle, "btSearch");
                // A search with no match must empty the list first. The later wait on one entry
                // then really follows the second search.
                game.Until(() => GameFixture.Field<List<ButtonTexture>>(battle, "btMarketSelectList")?.Count == 0);
                game.Run(() => GameFixture.Field<TextBox>(battle, "tbSearch").Text = title);
                game.Press(battle, "btSearch");
                game.Until(() => GameFixture.Field<List<ButtonTexture>>(battle, "btMarketSelectList")?.Count == 1);
                PressId(battle, "btMarketSelectList", "Market-" + id);
                game.Until(() => GameFixture.Field<bool>(battle, "marketOneDetailReady"));
                Assert.Contains(F<ExpandDetail>(battle, "expandDetail").Countries, co => co.ID == "Cao Cao");
                game.Press(battle, "btMarketComments");
                // A guest can open the comments but gets the login message, and the add button
                // stays disabled.
                Assert.Equal("请先登陆再评论。", F<string>(battle, "addCommentMes"));
                Assert.False(F<ButtonTexture>(battle, "btMarketAddComment").Enable);

                // With 10 silver against a price of 30, the purchase is refused. The server still
                // has 10 silver and no products.
                buyer = Login("buyer", 10);
                game.Frames(1);
                Assert.Equal("购买", F<ButtonTexture>(battle, "btMarketDown").ViewText);
                game.Press(battle, "btMarketDown");
                Assert.Contains("银两余额不足", Text(battle.PopUpPanel));
                Answer(() => battle.PopUpPanel, true);
                Assert.Equal(new[] { "10", "" }, new[] { ServerUser(buyer).Credit, ServerUser(buyer).Products ?? "" });

                // After the silver is raised to 100, buying leaves 100 - 30 = 70 and records
                // "Market-" plus the id as the buyer's product.
                Credit(buyer, 100);
                Refresh();
                game.Press(battle, "btMarketDown");
                Assert.Contains("需花费30银两", Text(battle.PopUpPanel));
                Answer(() => battle.PopUpPanel, true);
                game.Until(() => InAppPaymentBase.message == "Success");
                Assert.Equal(new[] { "70", "Market-" + id }, new[] { ServerUser(buyer).Credit, ServerUser(buyer).Products });
                game.Frames(1);
                // A bought battle shows "下载". Once downloaded, its file exists and the button
                // shows a disabled "更新".
                Assert.Equal("下载", F<ButtonTexture>(battle, "btMarketDown").ViewText);
                game.Press(battle, "btMarketDown");
                Answer(() => battle.PopUpPanel, true);
                game.Until(() => GameFixture.Field<string>(battle, "marketMessage") == "StartDownloadingSuccess");
                Assert.True(UserFile("GameDataExpand-Market-" + id + ".jso"));
                game.Frames(1);
                Assert.Equal("更新", F<ButtonTexture>(battle, "btMarketDown").ViewText);
                Assert.False(F<ButtonTexture>(battle, "btMarketDown").Enable);

                // A blank comment is refused locally. A real one reaches the server detail under
                // the buyer's name.
                game.Run(() => GameFixture.Field<TextBox>(battle, "tbMarketAddComment").Text = " ");
                game.Press(battle, "btMarketAddComment");
                Assert.Equal("评论不能为空。", F<string>(battle, "addCommentMes"));
                game.Run(() => GameFixture.Field<TextBox>(battle, "tbMarketAddComment").Text = "好剧本");
                game.Press(battle, "btMarketAddComment");
                game.Until(() => GameFixture.Field<string>(battle, "addCommentMes") == "发表成功！");
                Assert.Contains(game.Server.State.Details.Single(de => de.ID == Market(id).Detail).Comments, co => co.Name == buyer && co.Desc == "好剧本");

                // Two back presses reach the battle list. The downloaded battle then appears under
                // "btDownSelectList" with its lord.
                game.Press(battle, "btBack");
                game.Press(battle, "btBack");
                PressId(battle, "btDownSelectList", "Market-" + id);
                Assert.Equal(new[] { "Custom", "Cao Cao" }, Lords(battle));
                var expand = Start(battle);
                Assert.Equal("Cao Cao", game.Run(() => expand.BattleHeroName));
                Assert.Equal("Cao Cao", game.Run(() => expand.CityDataList.Single(ci => ci.Name == "Xuchang").Owner));
                game.Leave();
            }
        }

        /// <summary>
        /// The cloud button asks a guest to log in, and a user without "CloudSave" to open
        /// it in the shop. With it, own battles are saved to the cloud; a device that never synced
        /// reads them back.
        /// </summary>
        [Fact]
        public void CloudSyncSavesBattlesAndReadsThemBack()
        {
            using (Keep())
            {
                // As a guest, the cloud button opens AccountGameScreen.
                Logout();
                var battle = OpenBattles();
                game.Press(battle.cloudPanel, "btCloud");
                var account = Assert.IsType<AccountGameScreen>(game.Top);
                game.Run(() => account.QuickExitScreen());
                Back(battle);

                // Logged in but without "CloudSave", the sync panel offers "前往开启", which opens the
                // shop screen.
                Login("cloud", 0);
                game.Press(battle.cloudPanel, "btCloud");
                var sync = battle.cloudSyncPanel;
                Assert.Equal(new[] { "云端同步(战役)", "前往开启" }, new[] { F<string>(sync, "categoryTitle"), F<ButtonTexture>(sync, "btConfirm").ViewText });
                game.Press(sync, "btConfirm");
                Assert.IsType<SeasonGameScreen>(game.Top);

                Own("CloudSave", "CustomBattle");
                battle = OpenBattles();
                string id = CreateOwnBattle(battle, "云端之战");
                // Uploading waits for a local-ready status. Done, the file lies in the server's
                // Cloud folder for this UserID under "Cloud-Battle".
                game.Until(() => SummaryManager.CurrentCloudStatus == CloudStatus.LocalReady || SummaryManager.CurrentCloudStatus == CloudStatus.LocalServerReady);
                game.Press(battle.cloudPanel, "btCloud");
                sync = battle.cloudSyncPanel;
                game.Run(() => GameFixture.Field<List<ButtonTexture>>(sync, "btBannerList").Single(bt => bt.ID == "CloudUp").PressButton());
                game.Until(() => SummaryManager.CurrentCloudStatus == CloudStatus.Already, 900);
                string file = "GameDataExpand-" + id + ".jso";
                string uid = game.Run(() => Session.GameUser.UserIdentity.UserID.ToString());
                Assert.True(File.Exists(Path.Combine(game.UserDir, "server", "Cloud", uid, "Cloud-Battle", file)));

                // A device that never synced is acted out by removing the "Cloud-Battle" extra,
                // the battle entry and its file, then calling InitCloudStatus(true).
                game.Run(() =>
                {
                    SummaryManager.LocalSummary.ExtraList.RemoveAll(ex => ex.English == "Cloud-Battle");
                    SummaryManager.LocalSummary.CreateBattleList.RemoveAll(li => li.English == id);
                    SeasonBase.Current.DelUserFiles(new[] { file });
                    SummaryManager.InitCloudStatus(true);
                });
                // Once the server side is ready, "CloudDown" brings back the file and the battle's
                // entry with its title.
                game.Until(() => SummaryManager.CurrentCloudStatus == CloudStatus.ServerReady || SummaryManager.CurrentCloudStatus == CloudStatus.LocalServerReady);
                game.Run(() => GameFixture.Field<List<ButtonTexture>>(sync, "btBannerList").Single(bt => bt.ID == "CloudDown").PressButton());
                game.Until(() => SummaryManager.CurrentCloudStatus == CloudStatus.Already, 900);
                Assert.True(UserFile(file));
                Assert.Contains(game.Run(() => SummaryManager.LocalSummary.CreateBattleList), li => li.English == id && li.Title == "云端之战");
            }
        }
    }
}
