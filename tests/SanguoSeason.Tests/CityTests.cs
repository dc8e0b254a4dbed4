using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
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
    /// The city and its buildings, battles and the error panel, in the hero
    /// campaign (Liu Bei at Pingyuan) and the free battle "HegemonyWarlords" (Liu Bei at Xuzhou).
    /// </summary>
    [Collection("Game")]
    public class CityTests
    {
        readonly GameFixture game;

        public CityTests(GameFixture game)
        {
            this.game = game;
        }

        #region campaign

        static GameDataExpand Data
        {
            get { return Session.Singleton.GameDataExpand; }
        }

        static CityData City(string name)
        {
            return Data.CityDataList.First(c => c.Name == name);
        }

        static GeneralData General(string name)
        {
            return Data.GeneralDataList.First(g => g.Name == name);
        }

        static CityViewScreen View
        {
            get { return CityViewScreen.Current; }
        }

        /// <summary>A tap on a popup once it takes taps: on its accept or cancel button, or inside it when it has none.</summary>
        void Answer(PopUpPanel popup, bool accept = true)
        {
            game.Until(() => GameFixture.Field<float>(popup, "entryTime") >= 1f);
            var at = game.Run(() => GameFixture.Field<Vector2>(popup, "Position") + (popup.btAccept == null
                || popup.MessageIndex < GameFixture.Field<string[]>(popup, "Message").Length - 1 ? new Vector2(100, 100)
                : (accept ? popup.btAccept : popup.btCancel).Position + new Vector2(10, 10)));
            game.Tap((int)at.X, (int)at.Y);
            System.Threading.Thread.Sleep(350);
        }

        /// <summary>
        /// Act 1 of the hero campaign from the main menu, through the opening (fly-over, the act
        /// card, Xu Shao's welcome with its language choice, then the language set before is put
        /// back) into Liu Bei's city, Pingyuan.
        /// </summary>
        void HeroInPingyuan()
        {
            var menu = game.Home();
            string language = game.Run(() => Setting.Current.Language);
            game.Press(menu, "btNewGame");
            game.Press(game.Screen<NewGameScreen>(), "btHero");
            var hero = game.Screen<HeroGameScreen>();
            game.Run(() => GameFixture.Field<List<ButtonTexture>>(hero, "btActs")[0].PressButton());
            game.Until(() => hero.EntryTime > 0.6f && GameFixture.Field<TextPanel>(hero, "textPanel").Ready, 900);
            game.Press(hero, "btStart");
            game.Until(() => CoreGame.Current.ScreenManager.Screens.Any(s => s is MainGameScreen) && ControlPanel.Current != null
                && !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen), 1500);
            game.Until(() => MainGameScreen.Current.SeasonActPanel != null, 1500);
            game.Frames(70);
            game.Tap(400, 240);
            game.Until(() => MainGameScreen.Current.PopUpPanel != null, 900);
            var welcome = game.Run(() => MainGameScreen.Current.PopUpPanel);
            for (int i = 0; i < 10 && game.Run(() => MainGameScreen.Current.PopUpPanel == welcome && !GameFixture.Field<bool>(welcome, "isExiting")); i++)
                Answer(welcome);
            game.Until(() => View != null && View.EntryTime > 0.6f && !Session.CurrentGameAI.HasSeasonEvent && View.PopUpPanel == null, 900);
            Assert.Equal("Pingyuan", game.Run(() => View.viewCityData.Name));
            game.Run(() =>
            {
                if (Setting.Current.Language != language)
                {
                    Setting.Current.Language = language;
                    Setting.Save();
                    Session.LoadAncientContent(language);
                }
            });
        }

        /// <summary>The free battle as Liu Bei, past its guide, then the city menu "Entry" on Xuzhou, where he lives.</summary>
        void FreeBattleInXuzhou()
        {
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            game.Settle();
            CityMenu("Xuzhou", "Entry");
            game.Until(() => View != null && View.EntryTime > 0.6f);
        }

        /// <summary>The city menu of the control panel on a city of the map, one of its buttons pressed.</summary>
        void CityMenu(string city, string button)
        {
            game.Run(() => MainGameScreen.Current.SetViewCity(City(city)));
            game.Frames(2);
            var bt = game.Run(() => ControlPanel.Current.btCityControls.First(b => b.Name == button));
            Assert.True(game.Run(() => bt.Visible && bt.Enable), button);
            game.Run(() => bt.PressButton());
            game.Frames(1);
        }

        /// <summary>Lets pending story events play out, answering their popups.</summary>
        void PlayEvents()
        {
            for (int i = 0; i < 60; i++)
            {
                var pop = game.Run(() => View != null && View.PopUpPanel != null ? View.PopUpPanel : MainGameScreen.Current.PopUpPanel);
                if (pop != null)
                    Answer(pop);
                else if (game.Run(() => Session.CurrentGameAI.HasSeasonEvent))
                    game.Frames(20);
                else
                    return;
            }
            Assert.Fail("story events still pending");
        }

        static string Said(PopUpPanel popup)
        {
            return string.Join("", GameFixture.Field<string[]>(popup, "Message")).Replace("\r", "").Replace("\n", "");
        }

        void ExitCity()
        {
            game.Run(() => GameFixture.Field<ButtonTexture>(ControlPanel.Current.panelCity, "btExitCity").PressButton());
            game.Until(() => View == null);
        }

        #endregion

        #region buildings

        /// <summary>A tap on a building of the city view; the panel it opens, once it takes input.</summary>
        T Enter<T>(BuildingType building) where T : CityContentPanel
        {
            LeaveBuilding();
            var at = game.Run(() => GameFixture.Field<List<ButtonTexture>>(View, "btBuildingList").First(b => b.Name == building.ToString()).Position + new Vector2(10, 10));
            game.Tap((int)at.X, (int)at.Y);
            var panel = game.Run(() => View.currentCityContent);
            Assert.Equal(building + "Panel", panel.GetType().Name);
            Assert.Equal(building.ToString(), game.Run(() => View.MainContentView.ToString()));
            game.Until(() => panel.entryTime > 0.6f);
            return (T)panel;
        }

        /// <summary>Closes whatever building panel is open, as "BackToStreet" does.</summary>
        void LeaveBuilding()
        {
            game.Until(() => View.PopUpPanel == null && View.currentContent == null, 300);
            if (game.Run(() => View.currentCityContent != null))
            {
                game.Run(() => View.currentCityContent.Exit());
                game.Until(() => View.currentCityContent == null && View.MainContentView == MainContentView.None);
            }
        }

        void Command(CityContentPanel panel, string id)
        {
            var bt = game.Run(() => GameFixture.Field<Dictionary<string, ButtonTexture>>(panel, "diMainList")[id]);
            Assert.True(game.Run(() => bt.Visible), id);
            game.Run(() => bt.PressButton());
            game.Frames(1);
        }

        string ViewType(CityContentPanel panel)
        {
            return game.Run(() => GameFixture.Field<CityViewType>(panel, "cityViewType").ToString());
        }

        /// <summary>A tap on a button of the open building panel, which reads presses itself.</summary>
        void TapButton(ButtonTexture bt)
        {
            game.Until(() => View.PopUpPanel == null);
            var at = game.Run(() => bt.Position + new Vector2(6, 6));
            game.Tap((int)at.X, (int)at.Y);
        }

        void TapPager(CityContentPanel panel, int index)
        {
            TapButton(game.Run(() => GameFixture.Field<List<ButtonTexture>>(panel, "btPagerControls")[index]));
        }

        #endregion

        /// <summary>
        /// Through the hero campaign: the opening leads into Pingyuan; the blacksmith sells
        /// weapons against the country's budget (two irons cost more than it holds: refused,
        /// nothing changes; one: bought) and buys them back at half price; "BackToStreet"
        /// closes the shop; the city menu's exit leaves the city and "Entry" enters it again.
        /// </summary>
        [Fact]
        public void HeroTradesAtThePingyuanBlacksmith()
        {
            try
            {
                HeroInPingyuan();
                int budget = game.Run(() => Data.Country.Budget);
                var shop = Enter<BlacksmithShopPanel>(BuildingType.BlacksmithShop);
                Command(shop, "BuyWeapon");
                var wares = game.Run(() => GameFixture.Field<List<TreasureOwner>>(shop, "treasureOwnerList").Select(t => t.Name).ToList());
                Assert.Equal(new[] { "Iron Armor", "Dilu" }, wares);

                TapButton(game.Run(() => GameFixture.Field<List<ButtonTexture>>(shop, "btTreasureList")[0]));
                var number = game.Run(() => GameFixture.Field<NumericSetTexture>(shop, "numericSetTexture"));
                TapButton(game.Run(() => GameFixture.Field<ButtonTexture>(number, "btPlus")));
                Assert.Equal(2, game.Run(() => number.NowNumber));
                Assert.True(2 * 800 > budget);
                TapPager(shop, 3);
                Assert.Contains("预算不够", game.Run(() => GameFixture.Field<string>(shop, "message")));
                Assert.Equal(budget, game.Run(() => Data.Country.Budget));
                Assert.Null(game.Run(() => Data.Country.TreasureOwnerList.FirstOrDefault(t => t.Name == "Iron Armor")));

                TapButton(game.Run(() => GameFixture.Field<ButtonTexture>(number, "btMinus")));
                TapPager(shop, 3);
                Assert.Equal(budget - 800, game.Run(() => Data.Country.Budget));
                Assert.Equal(1, game.Run(() => Data.Country.TreasureOwnerList.First(t => t.Name == "Iron Armor").Amount));
                Assert.Equal("", game.Run(() => GameFixture.Field<string>(shop, "message")));
                Assert.Equal("BuyWeapon", ViewType(shop));

                TapPager(shop, 1);
                Command(shop, "SoldWeapon");
                TapButton(game.Run(() => GameFixture.Field<List<ButtonTexture>>(shop, "btTreasureList")[0]));
                TapPager(shop, 4);
                Assert.Equal(budget - 400, game.Run(() => Data.Country.Budget));
                Assert.Null(game.Run(() => Data.Country.TreasureOwnerList.FirstOrDefault(t => t.Name == "Iron Armor")));

                TapPager(shop, 1);
                Command(shop, "BackToStreet");
                game.Until(() => View.currentCityContent == null && View.MainContentView == MainContentView.None);

                ExitCity();
                CityMenu("Pingyuan", "Entry");
                game.Until(() => View != null && View.viewCityData.Name == "Pingyuan");
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// The building panels of Xuzhou that have only the common commands, one after the
        /// other, reached from the city menu's "Entry": a tap on the building opens its panel;
        /// "Chat" plays its talk line by line and comes back to the panel, which may be closed again; a tap on an officer
        /// shows him ("Employee" is off for one who already serves Liu Bei); "ViewInfo" opens his
        /// GeneralPanel and closing it returns to him; "GoBack" returns to the panel and
        /// "BackToStreet" closes it.
        /// </summary>
        [Fact]
        public void BuildingPanelsRunTheCommonCommands()
        {
            try
            {
                FreeBattleInXuzhou();
                foreach (var building in new[] { BuildingType.College, BuildingType.Hotel, BuildingType.Inn, BuildingType.Palace,
                    BuildingType.CityGate, BuildingType.Garden, BuildingType.Taoist, BuildingType.Bridge })
                {
                    game.Run(() => View.viewCityData.BuildingList.First(b => b.Name == building.ToString()).SetGeneralDataList(new List<GeneralData> { General("Guan Yu") }));
                    var panel = Enter<CityContentPanel>(building);
                    string main = ViewType(panel);
                    Assert.Equal(building == BuildingType.Bridge ? "ViewBridge" : building.ToString(), main);

                    var talk = game.Run(() => GameFixture.Field<List<Dialogue>>(panel, "dialogueList").Select(d => d.Content).ToList());
                    Command(panel, "Chat");
                    var heard = new List<string>();
                    for (int i = 0; i < 20 && ViewType(panel) == "Chat"; i++)
                    {
                        heard.Add(game.Run(() => panel.currentDialogue.Content));
                        Assert.DoesNotMatch("[A-Za-z]", game.Run(() => panel.currentDialogue.SpeakerFull2.ConvertGeneralName()));
                        game.Tap(200, 300);
                    }
                    Assert.Equal(talk, heard);
                    Assert.Equal(main, ViewType(panel));
                    game.Frames(2);
                    Assert.True(game.Run(() => GameFixture.Field<ButtonTexture>(panel, "btCloseView").Enable));

                    TapButton(game.Run(() => GameFixture.Field<List<ButtonTexture>>(panel, "arb")[0]));
                    Assert.Equal("ViewGeneral", ViewType(panel));
                    Assert.Equal("Guan Yu", game.Run(() => GameFixture.Field<GeneralData>(panel, "viewGeneral").Name));
                    Assert.False(game.Run(() => GameFixture.Field<Dictionary<string, ButtonTexture>>(panel, "diMainList")["Employee"].Enable));

                    Command(panel, "ViewInfo");
                    var info = game.Run(() => View.generalPanel);
                    Assert.Equal("Guan Yu", game.Run(() => GameFixture.Field<GeneralData>(info, "general").Name));
                    game.Run(() => info.Exit());
                    game.Until(() => View.generalPanel == null);
                    Assert.Equal("ViewGeneral", ViewType(panel));

                    game.Frames(15);
                    Command(panel, "GoBack");
                    Assert.Equal(main, ViewType(panel));
                    Assert.Null(game.Run(() => GameFixture.Field<GeneralData>(panel, "viewGeneral")));
                    Command(panel, "BackToStreet");
                    game.Until(() => View.currentCityContent == null && View.MainContentView == MainContentView.None);
                }
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// The palace holds court. "Appointment" opens the panel of the court's ranks; a
        /// civil rank lists the country's officers, and the one ticked takes it: his name shows on
        /// the rank, the appointment is announced and kept in the saved game. Closing the panel
        /// brings the palace's commands back.
        /// </summary>
        [Fact]
        public void PalaceAppointsAnOfficerToARank()
        {
            string file = null;
            try
            {
                FreeBattleInXuzhou();
                var palace = Enter<PalacePanel>(BuildingType.Palace);
                Command(palace, "Appointment");
                var court = game.Run(() => View.appointmentPanel);
                Assert.IsType<AppointmentPanel>(court);
                game.Frames(30);
                var rank = game.Run(() => GameFixture.Field<List<ButtonTexture>>(court, "btOfficerList")[0]);
                Assert.Equal("SiTu", rank.ID);
                TapButton(rank);
                var select = game.Run(() => (GeneralSelectPanel)View.generalSelectPanel);
                Assert.Contains("Sun Qian", game.Run(() => GameFixture.Field<List<ButtonTexture>>(select, "btChecks").Select(b => b.ID).ToList()));
                game.Frames(30);
                TapButton(game.Run(() => GameFixture.Field<List<ButtonTexture>>(select, "btChecks").First(b => b.ID == "Sun Qian")));
                game.Run(() => select.Exit());
                game.Until(() => View.generalSelectPanel == null && View.PopUpPanel != null);
                Assert.Equal("新任命孙乾为国之司徒。", game.Run(() => Said(View.PopUpPanel)));
                Assert.Equal(new[] { "孙乾", "SiTu" }, game.Run(() => new[] { rank.ViewText, General("Sun Qian").Degree }));
                Answer(game.Run(() => View.PopUpPanel));

                int slot = game.Run(() => Session.GetLastEmptySaveIndex());
                file = "Battle-" + (slot + 1) + ".jso";
                game.Run(() => Session.Save(slot, false));
                var saved = game.Run(() => SimpleSerializer.DeserializeJsonFile<GameDataExpand>(file));
                Assert.Equal("SiTu", saved.GeneralDataList.First(g => g.Name == "Sun Qian").Degree);

                game.Until(() => View.PopUpPanel == null);
                game.Run(() => court.Exit());
                game.Until(() => View.appointmentPanel == null);
                Assert.Equal("Palace", ViewType(palace));
                Assert.True(game.Run(() => GameFixture.Field<Dictionary<string, ButtonTexture>>(palace, "diMainList")["Appointment"].Visible));
            }
            finally
            {
                if (file != null)
                    game.Run(() => SeasonBase.Current.DelUserFiles(new[] { file }));
                game.Leave();
            }
        }

        /// <summary>
        /// The camp: "Distribute" lists the city's own officers; equipping one opens his
        /// weapon page, and a treasure slot there lists the country's treasures of that kind:
        /// ticking one puts it on him and takes it from the store (one per slot), unticking
        /// gives it back. Outside the camp the slot only shows what he wears.
        /// </summary>
        [Fact]
        public void CampDistributesAndEquipsTreasures()
        {
            try
            {
                FreeBattleInXuzhou();
                game.Run(() => Data.Country.AddTreasureOwner(new TreasureOwner("Iron Armor", 1, 0)));
                var camp = Enter<CampPanel>(BuildingType.Camp);
                Command(camp, "Distribute");
                var select = game.Run(() => (GeneralSelectPanel)View.generalSelectPanel);
                Assert.Equal(game.Run(() => City("Xuzhou").OwnGeneralDataList.Select(g => g.Name).ToList()),
                    game.Run(() => GameFixture.Field<List<ButtonTexture>>(select, "btGenerals").Select(b => b.ID).ToList()));
                Assert.Equal(SelectPanelDisplay.Distribute, game.Run(() => select.selectPanelDisplay));

                var guanYu = game.Run(() => General("Guan Yu"));
                game.Run(() => GameFixture.Field<List<ButtonTexture>>(select, "btDistributes").First(b => b.ID == "Guan Yu").PressButton());
                var info = game.Run(() => View.generalPanel);
                Assert.Equal(GeneralDisplay.Weapon, game.Run(() => ((GeneralPanel)info).GeneralDisplay));
                var armorSlot = game.Run(() => GameFixture.Field<List<ButtonTexture>>(info, "btTreasureList").First(b => b.ID == "Armor"));
                foreach (var wear in new[] { true, false })
                {
                    game.Run(() => armorSlot.PressButton());
                    var choose = game.Run(() => View.treasureSelectPanel);
                    Assert.Equal(new[] { "Iron Armor" }, game.Run(() => GameFixture.Field<List<ButtonTexture>>(choose, "btChecks").Select(b => b.ID).ToArray()));
                    game.Frames(20);
                    var check = game.Run(() => GameFixture.Field<List<ButtonTexture>>(choose, "btChecks")[0]);
                    Assert.Equal(!wear, game.Run(() => check.Selected));
                    var at = game.Run(() => check.Position + new Vector2(6, 6));
                    game.Tap((int)at.X, (int)at.Y);
                    game.Until(() => View.treasureSelectPanel == null);
                    Assert.Equal(wear, game.Run(() => guanYu.TreasureOwnerList.Any(t => t.Name == "Iron Armor" && t.Owner == "Guan Yu")));
                    Assert.Equal(!wear, game.Run(() => Data.Country.TreasureOwnerList.Any(t => t.Name == "Iron Armor")));
                    if (wear)
                        game.Run(() => Data.Country.AddTreasureOwner(new TreasureOwner("Iron Armor", 1, 0)));
                }
                game.Run(() => info.Exit());
                game.Until(() => View.generalPanel == null);
                game.Run(() => select.Exit());
                game.Until(() => View.generalSelectPanel == null);
                Assert.Equal("Camp", ViewType(camp));

                game.Run(() => { guanYu.TreasureOwnerList.Add(new TreasureOwner("Iron Armor", 1, 0) { Owner = "Guan Yu" }); Data.Country.RemoveTreasureOwner(new TreasureOwner("Iron Armor", 1, 0)); });
                game.Run(() => View.viewCityData.BuildingList.First(b => b.Name == "College").SetGeneralDataList(new List<GeneralData> { guanYu }));
                var college = Enter<CollegePanel>(BuildingType.College);
                TapButton(game.Run(() => GameFixture.Field<List<ButtonTexture>>(college, "arb")[0]));
                Command(college, "ViewInfo");
                info = game.Run(() => View.generalPanel);
                game.Run(() => GameFixture.Field<List<ButtonTexture>>(info, "btTreasureList").First(b => b.ID == "Armor").PressButton());
                Assert.Null(game.Run(() => View.treasureSelectPanel));
                Assert.Equal("Iron Armor", game.Run(() => GameFixture.Field<TreasureOwner>(info, "viewTreasureOwner").Name));
                game.Run(() => info.Exit());
                game.Until(() => View.generalPanel == null);
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>The temple: "StoryCard" shows the game's story cards; a tap opens one, back returns to the cards, back again to the temple.</summary>
        [Fact]
        public void TempleShowsStoryCards()
        {
            try
            {
                FreeBattleInXuzhou();
                var temple = Enter<TemplePanel>(BuildingType.Temple);
                Command(temple, "StoryCard");
                var cards = game.Run(() => GameFixture.Field<List<ButtonTexture>>(temple, "btStoryBackList"));
                Assert.Equal(game.Run(() => Session.GameData.StoryCardList.Select(c => c.Name).ToList()), game.Run(() => cards.Select(b => b.ID).ToList()));
                TapButton(cards[1]);
                Assert.Equal(game.Run(() => Session.GameData.StoryCardList[1].Name), game.Run(() => GameFixture.Field<StoryCard>(temple, "viewCard").Name));
                TapPager(temple, 1);
                Assert.Null(game.Run(() => GameFixture.Field<StoryCard>(temple, "viewCard")));
                Assert.Equal("StoryCard", ViewType(temple));
                TapPager(temple, 1);
                Assert.Equal("Temple", ViewType(temple));
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// Recruiting outside the story: an officer serving no one joins only when the country
        /// holds enough cities for his rating (Liu Bei's three cities are too few above 70) and a
        /// roll succeeds; a refusal leaves him free, a success makes him Liu Bei's and turns
        /// "Employee" off.
        /// </summary>
        [Fact]
        public void EmployeeNeedsCitiesForTheOfficersRating()
        {
            try
            {
                FreeBattleInXuzhou();
                var free = game.Run(() => Data.GeneralDataList.Where(g => string.IsNullOrEmpty(g.Emperor)).OrderBy(g => g.Score).ToList());
                var weak = free.First();
                var strong = free.Last();
                Assert.Equal(3, game.Run(() => Data.Country.OwnCityList.Count));
                Assert.True(game.Run(() => weak.Score) <= 70 && game.Run(() => strong.Score) > 70);
                game.Run(() => View.viewCityData.BuildingList.First(b => b.Name == "Inn").SetGeneralDataList(new List<GeneralData> { strong, weak }));
                var inn = Enter<InnPanel>(BuildingType.Inn);
                foreach (var gen in new[] { strong, weak })
                {
                    TapButton(game.Run(() => GameFixture.Field<List<ButtonTexture>>(inn, "arb")[gen == strong ? 0 : 1]));
                    Assert.Same(gen, game.Run(() => GameFixture.Field<GeneralData>(inn, "viewGeneral")));
                    for (int i = 0; i < (gen == strong ? 3 : 40) && game.Run(() => gen.Emperor != "Liu Bei"); i++)
                    {
                        Command(inn, "Employee");
                        var pop = game.Run(() => View.PopUpPanel);
                        string reply = game.Run(() => GameFixture.Field<string[]>(pop, "Message")[2]);
                        Assert.Equal(game.Run(() => gen.Emperor == "Liu Bei"), reply.Contains("复兴汉室"));
                        while (game.Run(() => View.PopUpPanel != null))
                            Answer(pop);
                    }
                    Assert.Equal(gen == weak, game.Run(() => gen.Emperor == "Liu Bei"));
                    Assert.Equal(gen == strong, game.Run(() => GameFixture.Field<Dictionary<string, ButtonTexture>>(inn, "diMainList")["Employee"].Enable));
                    game.Frames(15);
                    Command(inn, "GoBack");
                }
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// In the free battle, where a shop sells the city's own stock: buying takes one from
        /// the city's store, selling puts it back, each against the country's budget; a country
        /// that holds no treasures has none to sell.
        /// </summary>
        [Fact]
        public void FreeBattleShopTradesTheCitysStock()
        {
            try
            {
                FreeBattleInXuzhou();
                ExitCity();
                game.Run(() => City("Pingyuan").AddTreasureOwner(new TreasureOwner("Wine", 2, 0)));
                game.Run(() => ControlPanel.Current.EntryCityView(City("Pingyuan")));
                game.Until(() => View != null && View.EntryTime > 0.6f);
                int budget = game.Run(() => Data.Country.Budget);
                int price = game.Run(() => Session.GameData.TreasureList.First(t => t.English == "Wine").Price);
                var shop = Enter<TreasureShopPanel>(BuildingType.TreasureShop);
                Assert.Equal("宝物店老板", game.Run(() => GameFixture.Field<Dialogue>(shop, "entryDialogue").SpeakerFull2.ConvertGeneralName()));
                game.Run(() => Data.Country.TreasureOwnerList = null);
                Command(shop, "BuyTreasure");
                TapPager(shop, 1);
                Command(shop, "SoldTreasure");
                Assert.Empty(game.Run(() => GameFixture.Field<List<TreasureOwner>>(shop, "treasureOwnerList")));
                TapPager(shop, 1);
                Command(shop, "BuyTreasure");
                TapButton(game.Run(() => GameFixture.Field<List<ButtonTexture>>(shop, "btTreasureList")[0]));
                TapPager(shop, 3);
                Assert.Equal(budget - price, game.Run(() => Data.Country.Budget));
                Assert.Equal(1, game.Run(() => City("Pingyuan").TreasureOwnerList.First(t => t.Name == "Wine").Amount));
                Assert.Equal(1, game.Run(() => Data.Country.TreasureOwnerList.First(t => t.Name == "Wine").Amount));

                TapPager(shop, 1);
                Command(shop, "SoldTreasure");
                TapButton(game.Run(() => GameFixture.Field<List<ButtonTexture>>(shop, "btTreasureList")[0]));
                TapPager(shop, 4);
                Assert.Equal(budget - price + price / 2, game.Run(() => Data.Country.Budget));
                Assert.Equal(2, game.Run(() => City("Pingyuan").TreasureOwnerList.First(t => t.Name == "Wine").Amount));
                Assert.DoesNotContain("Wine", game.Run(() => Data.Country.TreasureOwnerList.Select(t => t.Name).ToList()));
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// In the hero story: the palace of Pingyuan opens straight into the story's talk,
        /// which moves the story to its next section; the boatyard's "GoBoat" is gated by the
        /// "SeaAdventure" pack (later: nothing; now: the shop), and with the pack a voyage still
        /// needs the story to allow the sea.
        /// </summary>
        [Fact]
        public void HeroPalaceStoryAndBoatyardGate()
        {
            string products = game.Run(() => Session.GameUser.Products);
            try
            {
                game.Run(() => Session.GameUser.Products = string.Join(",", (products ?? "").Split(',').Where(p => p != "SeaAdventure")));
                HeroInPingyuan();
                Assert.Equal("第一节 平原宫殿议", game.Run(() => Data.CurrentSection));
                var palace = Enter<PalacePanel>(BuildingType.Palace);
                Assert.Equal("Chat", ViewType(palace));
                var lines = game.Run(() => GameFixture.Field<List<Dialogue>>(palace, "dialogueList").Select(d => d.Content).ToList());
                Assert.Equal(3, lines.Count);
                Assert.Equal("第二节 平原军营议", game.Run(() => Data.CurrentSection));
                for (int i = 0; i < 10 && ViewType(palace) == "Chat"; i++)
                    game.Tap(200, 300);
                Assert.Equal("Palace", ViewType(palace));

                PlayEvents();
                var yard = Enter<BoatyardPanel>(BuildingType.Boatyard);
                foreach (var accept in new[] { false, true })
                {
                    Command(yard, "GoBoat");
                    var pop = game.Run(() => View.PopUpPanel);
                    Assert.Contains("寻访东海外仙山", game.Run(() => Said(pop)));
                    Assert.Equal("Boatyard", ViewType(yard));
                    Answer(pop, accept);
                    Assert.Equal(accept, game.Run(() => CoreGame.Current.ScreenManager.Screens.Last() is SeasonGameScreen));
                    if (accept)
                        game.Run(() => CoreGame.Current.ScreenManager.Screens.Last().QuickExitScreen());
                    game.Until(() => View.PopUpPanel == null);
                }

                game.Run(() => InAppPaymentBase.Current.AddProduct("SeaAdventure"));
                Command(yard, "GoBoat");
                Assert.Null(game.Run(() => View.PopUpPanel));
                Assert.Equal("GoBoat", ViewType(yard));
                game.Run(() => Data.CanBeTravelled = "Pingyuan");
                game.Run(() => GameFixture.Field<ButtonTexture>(yard, "btStart").PressButton());
                Assert.Contains("不允许前往江河湖海", game.Run(() => Said(View.PopUpPanel)));
                Assert.Empty(game.Run(() => Data.TravelList.Where(t => t.BoatSea).ToList()));
            }
            finally
            {
                game.Run(() => { Session.GameUser.Products = products; SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true); });
                game.Leave();
            }
        }

        /// <summary>
        /// A fault recorded while in a city (CoreGame.err) leaves only the error panel
        /// running; a tap on it reports the fault to the server and ends the game back to the
        /// main menu with the fault cleared.
        /// </summary>
        [Fact]
        public void ErrorPanelReportsTheFaultAndEndsTheGame()
        {
            try
            {
                FreeBattleInXuzhou();
                string fault = "CityTests fault " + Guid.NewGuid().ToString("N");
                var panel = game.Run(() => GameFixture.Field<PopUpPanel>(View, "errPanel"));
                game.Run(() =>
                {
                    CoreGame.Current.err = fault;
                    for (int i = 0; i < 300 && GameFixture.Field<float>(panel, "entryTime") < 1f; i++)
                        game.Game.RunOneFrame();
                });
                Assert.Equal(fault, game.Run(() => CoreGame.Current.err));
                var at = game.Run(() => GameFixture.Field<Vector2>(panel, "Position") + new Vector2(100, 100));
                game.Tap((int)at.X, (int)at.Y);
                game.Until(() => !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen || s is CityViewScreen || s is MainGameScreen), 1500);
                string log = Path.Combine(game.UserDir, "server", "Reports.log");
                game.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("errPanel:" + fault));
            }
            finally
            {
                game.Run(() => CoreGame.Current.err = "");
                game.Leave();
            }
        }

        #region battle

        /// <summary>An army of Xuzhou marched onto Chenliu through the city menu's "Travel", until its officer reports at the walls.</summary>
        Travel MarchOnChenliu(params string[] generals)
        {
            FreeBattleInXuzhou();
            ExitCity();
            CityMenu("Xuzhou", "Travel");
            var panel = game.Run(() => (ControlPanelTravel)ControlPanel.Current.panelTravel);
            game.Run(() => { panel.targetCityData = City("Chenliu"); panel.results = generals; });
            game.Frames(1);
            game.Run(() => GameFixture.Field<ButtonTexture>(panel, "btStart").PressButton());
            var army = game.Run(() => Data.TravelList.Last());
            Assert.Equal(generals, game.Run(() => army.Generals));
            game.Until(() => MainGameScreen.Current.PopUpPanel != null, 3000);
            return army;
        }

        GeneralCharacter Duellist(BattleFieldScreen screen, bool own)
        {
            return game.Run(() => GameFixture.Field<List<GeneralCharacter>>(screen, own ? "ownGeneralCharacterList" : "eneGeneralCharacterList").FirstOrDefault(g => g != null && g.Visible));
        }

        /// <summary>
        /// The detailed battle: the army's officer asks at Chenliu's walls; "原地驻扎" makes it
        /// camp there, asking again and "开始攻击" opens the battle field. The player taps through
        /// the captains' talk, picks an officer and presses "Fight" for each round until one side
        /// has no officer left; the battle is then settled on the map: a win takes the city.
        /// </summary>
        [Fact]
        public void DetailedBattleAtChenliu()
        {
            try
            {
                var army = MarchOnChenliu("Guan Yu", "Jian Yong");
                var pop = game.Run(() => MainGameScreen.Current.PopUpPanel);
                Assert.Contains("是否攻击", game.Run(() => Said(pop)));
                Answer(pop, false);
                game.Until(() => MainGameScreen.Current.PopUpPanel == null);
                Assert.Equal(TravelState.Residence, game.Run(() => army.TravelState));
                Assert.Empty(game.Run(() => Data.BattleFieldList));

                game.Run(() => army.StartBattleField(City("Chenliu"), null, army.CurrentCityLine, BattleViewType.Common));
                pop = game.Run(() => MainGameScreen.Current.PopUpPanel);
                Answer(pop, true);
                game.Until(() => CoreGame.Current.ScreenManager.Screens.Any(s => s is BattleFieldScreen) && !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen), 1500);
                var screen = game.Screen<BattleFieldScreen>();
                var field = game.Run(() => GameFixture.Field<BattleField>(screen, "battleField"));
                Assert.Equal(BattleHeroType.AttachCity, game.Run(() => field.BattleHeroType));
                Assert.Contains(field, game.Run(() => Data.BattleFieldList));

                var seen = new List<string>();
                for (int i = 0; i < 1000 && game.Run(() => CoreGame.Current.ScreenManager.Screens.Contains(screen)); i++)
                {
                    string step = game.Run(() => GameFixture.Field<object>(screen, "SceneProcess").ToString());
                    if (seen.Count == 0 || seen[seen.Count - 1] != step)
                        seen.Add(step);
                    if (step == "Round1")
                    {
                        var own = Duellist(screen, true);
                        if (own != null && !game.Run(() => own.Selected))
                        {
                            var bar = game.Run(() => GameFixture.Field<ButtonTexture>(own, "verticalStatus").Position + new Vector2(4, 4));
                            game.Tap((int)bar.X, (int)bar.Y);
                        }
                        // Only the picked officer stays picked, as a tap on him leaves it.
                        game.Run(() => GameFixture.Field<List<GeneralCharacter>>(screen, "ownGeneralCharacterList").ForEach(g => { if (g != null && g != own) g.Selected = false; }));
                        var fight = game.Run(() => GameFixture.Field<ButtonTexture>(screen, "btFight"));
                        if (game.Run(() => fight.Enable))
                        {
                            // The round reads the pointer's hover of the frame before the tap, as a
                            // pointer resting on the button gives it.
                            game.Run(() => fight.MouseOver = true);
                            var at = game.Run(() => fight.Position + new Vector2(6, 6));
                            game.Tap((int)at.X, (int)at.Y);
                        }
                        else
                        {
                            // The winner of the last round is still picked: a frame lets the round enable Fight.
                            game.Frames(1);
                        }
                    }
                    else if (step == "Fighting" || step == "FightingSkill" || step == "Round1ing")
                    {
                        game.Frames(30);
                        if (game.Run(() => screen.CurrentTalk != null))
                            game.Tap(400, 300);
                    }
                    else
                    {
                        game.Frames(10);
                        game.Tap(400, 300);
                    }
                }
                Assert.True(seen.Contains("BattleEnd"), string.Join(" ", seen));
                game.Until(() => !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen || s is BattleFieldScreen), 900);
                game.Until(() => !Data.BattleFieldList.Contains(field), 600);
                string winner = game.Run(() => field.Winner);
                Assert.Contains(winner, new[] { "Liu Bei", "Cao Cao" });
                Assert.Equal(winner, game.Run(() => City("Chenliu").Owner));
            }
            finally
            {
                game.Leave();
            }
        }

        #endregion
    }
}