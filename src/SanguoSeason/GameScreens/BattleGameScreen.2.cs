/*
 * Builds every control of the battle selection screen in one pass and wires up its press handlers.
 * The handlers return nothing; they all read and write shared screen fields. Boolean mode flags
 * (battleSelect, marketList, marketOne, marketPublish, marketEdit) record which view is active:
 * handlers call ClearSelect and then raise one flag, and the back handler walks them up one level
 * at a time. Official battles start a session through a LoadingScreen, and the create button
 * builds a fresh expand data set with generated city data. The market buttons send
 * SeasonTools.SeasonMessage requests on SeasonTask background work and report progress by writing
 * stage names into marketMessage. Paging values are stashed in prePageIndex and prePageid on
 * entering create, edit or publish views, so that back can restore them.
 */
#region INCLUDE

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.Tools;

#endregion

namespace SanguoSeason.GameScreens
{
    internal partial class BattleGameScreen : MenuBaseScreen
    {
        #region Load

        /// <summary>
        /// Creates and wires every control of this screen. None of the handlers run here: each is a
        /// closure over screen fields and fires later, on input or when a SeasonTask or loading
        /// event completes. Several handlers read fields such as serverExpandLite,
        /// battleGameDataExpandLite, currentBattle and realSilvers, which other handlers assign
        /// first. So the order in which the player moves through views decides what those fields
        /// hold when a button is pressed. InitPage and base.LoadContent are called only at the very
        /// end, after every control field has been assigned.
        /// </summary>
        public override void LoadContent()
        {
            // Back steps one view up. The branches are tested in this fixed order and the first
            // match wins, so the flags act as a priority list. A full walk goes from marketEdit to
            // marketPublish, to marketList, to battleSelect, and finally closes the screen. Each
            // step calls ClearSelect and then raises exactly one flag, so a later back press sees
            // a single active view.
            OnBackPress += (sender, e) =>
            {
                if (battleSelect)
                {
                    // At the top-level battle list there is no view left above, so back closes the
                    // screen itself instead of switching flags.
                    ExitScreen();
                }
                else if (marketList)
                {
                    ClearSelect();
                    // From the market list, back returns to the battle list. No paging state is
                    // restored here, because entering the market list through btDownload does not
                    // save any.
                    battleSelect = true;
                }
                else if (marketOne)
                {
                    ClearSelect();
                    marketList = true;
                    // Leaving a single market entry clears both marketMessage and the payment
                    // message. A progress or purchase text from this entry therefore does not
                    // appear when the next entry opens.
                    marketMessage = "";
                    InAppPaymentBase.message = "";
                }
                else if (marketPublish)
                {
                    ClearSelect();
                    marketList = true;
                    // Restores the page position stashed in prePageIndex and prePageid when the
                    // create or publish flow started. pageCount is zeroed instead of restored, so
                    // the count has to be recomputed for the restored page.
                    pageIndex = prePageIndex;
                    pageCount = 0;
                    pageid = prePageid;
                }
                else if (marketEdit)
                {
                    // From the edit view, back goes to the publish view rather than the list. It
                    // restores paging the same way as above, drops btMarketSelectList and calls
                    // SearchMarkets(false) to refill what the publish view shows, then clears
                    // marketMessage so an edit status does not carry over.
                    ClearSelect();
                    marketPublish = true;
                    pageIndex = prePageIndex;
                    pageCount = 0;
                    pageid = prePageid;
                    btMarketSelectList = null;
                    SearchMarkets(false);
                    marketMessage = "";
                }
                else if ((btOwn.Selected || SeasonBase.Product == "CreatorsSeason"))
                {
                    if (SaveCurrentGameDataExpand(true) && SeasonBase.Product == "CreatorsSeason")
                    {
                        ExitScreen();
                        // Both screen lookups run after ExitScreen and before either screen is
                        // changed. An open CreatorsCreateScreen is closed and replaced by a new
                        // CreatorsStoryScreen in Battle mode. An open CreatorsStoryScreen is
                        // switched to Battle mode and prepared again. If both are open, both
                        // branches run, so two story screens can each receive PrepareJourney.
                        var currentScreen =
                            CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is CreatorsCreateScreen)
                            as CreatorsCreateScreen;
                        var currentScreen1 =
                            CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is CreatorsStoryScreen)
                            as CreatorsStoryScreen;
                        if (currentScreen != null)
                        {
                            currentScreen.ExitScreen();
                            var currentScreen2 = new CreatorsStoryScreen();
                            // The new story screen is added to the screen manager before StoryMode
                            // is set and PrepareJourney is called, so it is already in the screen
                            // list while it prepares its journey.
                            CoreGame.Current.ScreenManager.AddScreen(currentScreen2);
                            currentScreen2.StoryMode = StoryMode.Battle;
                            currentScreen2.PrepareJourney();
                        }
                        if (currentScreen1 != null)
                        {
                            currentScreen1.StoryMode = StoryMode.Battle;
                            currentScreen1.PrepareJourney();
                        }
                    }
                }
                else
                {
                    // Any remaining state, such as the detail view of an official or market
                    // battle, is handed to InitPage to reset the page instead of closing the
                    // screen.
                    InitPage();
                }
            };

            // With highlight false this block is skipped and the battle grid starts at slot 0. If
            // it were true, slot 0 would be read here and each battle below would move up one
            // slot, through the highlight ? i + 1 : i argument.
            bool highlight = false;
            if (highlight)
            {
                int highlightPosX;
                int highlightPosY;
                SetPos(0, out highlightPosX, out highlightPosY);
            }

            #region battleSelectList

            // Only battles flagged Enable get a button. The index i in this filtered list, not the
            // battle's position in BattleList, chooses the grid slot through SetPos. For example,
            // if the second battle in BattleList is disabled, the third one takes slot 1.
            var battleList = GameManager.Session.GameData.BattleList.Where(ba => ba.Enable).ToList();
            for (var i = 0; i < battleList.Count; i++)
            {
                int posX;
                int posY;
                SetPos(highlight ? i + 1 : i, out posX, out posY);

                Battle battle = battleList[i];
                // The button ID carries the battle's English key and the caption carries its
                // display Name. The press handler copies the caption into topic before opening the
                // detail view.
                var btBattle = new ButtonTexture("MainMenu\\BattleSelect", "BattleSelect",
                    new Vector2(posX, posY))
                {
                    ID = battle.English,
                    ViewText = battle.Name,
                    ViewTextPos = new Vector2(85, 15)
                };
                // A battle with an empty Package is free. Otherwise ContainProduct decides
                // ownership and may fill gamePay through its ref argument. The press handler
                // captures the same gamePay variable, so whatever this call stores is still there
                // when the button is pressed.
                SeasonContracts.GamePay gamePay = null;
                if (string.IsNullOrEmpty(battle.Package) ||
                    InAppPaymentBase.Current.ContainProduct(battle.Package, ref gamePay))
                {
                    // Free and owned battles get an active button. Enable is fixed here at load
                    // time and is not refreshed when a purchase is made later.
                    btBattle.Enable = true;
                }
                else
                {
                    // A locked battle is drawn disabled but still raises OnButtonPress because
                    // FireEventWhenUnEnable is set. That lets the press handler below show the
                    // unlock prompt instead of ignoring the tap.
                    btBattle.Enable = false;
                    btBattle.FireEventWhenUnEnable = true;
                }
                btBattle.OnButtonPress += (sender, e) =>
                                              {
                                                  // Ownership is checked again at press time, so a
                                                  // product bought after the list was built counts
                                                  // without rebuilding the buttons. The button must
                                                  // also be Enable. The CreatorsSeason product skips
                                                  // both tests and opens every listed battle.
                                                  if (SeasonBase.Product == "CreatorsSeason" ||
                                                      (((ButtonTexture) sender).Enable &&
                                                       (string.IsNullOrEmpty(battle.Package) ||
                                                        InAppPaymentBase.Current.ContainProduct(
                                                            battle.Package,
                                                            ref gamePay))))
                                                  {
                                                      topic = btBattle.ViewText;
                                                      {
                                                          // Opening an official battle clears both
                                                          // battleCreate and battleEdit, so the detail view
                                                          // opened by EntryBattleDetail is in neither create
                                                          // nor edit mode.
                                                          battleCreate = false;
                                                          battleEdit = false;
                                                      }
                                                      EntryBattleDetail(battle);
                                                  }
                                                  else
                                                  {
                                                      // The prompt is built only when the package ID
                                                      // matches an entry in GamePayList, and it names that
                                                      // entry's Title. If nothing matches, exp stays
                                                      // empty, no popup appears and the press has no
                                                      // visible effect.
                                                      string exp = "";
                                                      SeasonContracts.GamePay exp1 =
                                                          GameManager.Session.GameData.GamePayList.FirstOrDefault(
                                                              pa => pa.ID == battle.Package);
                                                      if (exp1 != null)
                                                      {
                                                          exp = $"启禀将军，此战役需开启项：『{exp1.Title}』。是否现在前往？";
                                                      }
                                                      if (!string.IsNullOrEmpty(exp))
                                                      {
                                                          // The popup offers two answers. Accepting pushes a
                                                          // SeasonGameScreen on top of this screen and zeroes
                                                          // EnableTime. Cancelling sets isExiting on the
                                                          // current PopUpPanel if one is still assigned.
                                                          PopUpPanel = new PopUpPanel(
                                                              ShowScenePicType.YeJianShiBian, new[] {exp},
                                                              new[] {"Girl"},
                                                              null,
                                                              new[] {"前往一观", "以后再说"});
                                                          PopUpPanel.Accepted +=
                                                              (sender1, e1) =>
                                                              {
                                                                  ScreenManager.AddScreen(
                                                                      new SeasonGameScreen());
                                                                  EnableTime = 0;
                                                              };
                                                          // The cancel handler reads the PopUpPanel field at
                                                          // the time it fires, not the panel it was attached
                                                          // to. If another popup has replaced the field by
                                                          // then, that newer panel is the one marked as
                                                          // exiting.
                                                          PopUpPanel.Cancelled +=
                                                              (sender1, e1) =>
                                                              {
                                                                  if (PopUpPanel != null)
                                                                  {
                                                                      PopUpPanel.isExiting = true;
                                                                  }
                                                              };
                                                      }
                                                  }
                                              };
                // Buttons are appended in the same order as battleList, so the position in
                // btBattleSelectList matches the SetPos slot computed above.
                btBattleSelectList.Add(btBattle);
            }

            #endregion

            #region create

            // RefreshCreateDownList is called here with the highlight flag. The delete and
            // download handlers call it again with false after they change the local summary,
            // which rebuilds whatever it shows from the updated lists.
            RefreshCreateDownList(highlight);

            btOfficial = new ButtonTexture("Share\\Button", "Button", new Vector2(127, 148))
            {
                ViewText = "官方战役",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black
            };
            // The three source tabs work as a radio group: each press clears the other two and
            // selects itself. Official starts selected, and btCreate and btDownload are created
            // hidden, which matches that starting tab.
            btOfficial.Selected = true;
            btOfficial.OnButtonPress += (sender, e) =>
            {
                btOwn.Selected = btMarket.Selected = false;
                btOfficial.Selected = true;
                // Official battles need neither the create button nor the market button, so both
                // of the buttons that share position (280, 434) are hidden.
                btCreate.Visible = btDownload.Visible = false;
            };
            btOwn = new ButtonTexture("Share\\Button", "Button", new Vector2(403, 148))
            {
                ViewText = "自建战役",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black
            };
            btOwn.OnButtonPress += (sender, e) =>
            {
                btOfficial.Selected = btMarket.Selected = false;
                // On the own-battles tab only btCreate shows. Because btCreate and btDownload
                // share one position, each tab handler shows at most one of them and the two never
                // overlap.
                btOwn.Selected = true;
                btCreate.Visible = true;
                btDownload.Visible = false;
            };
            btMarket = new ButtonTexture("Share\\Button", "Button", new Vector2(541, 148))
            {
                ViewText = "市场战役",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black
            };
            btMarket.OnButtonPress += (sender, e) =>
            {
                btOfficial.Selected = btOwn.Selected = false;
                // On the market tab only btDownload shows, in the spot btCreate uses on the own
                // tab.
                btMarket.Selected = true;
                btCreate.Visible = false;
                btDownload.Visible = true;
            };

            btCreate = new ButtonTexture("Share\\Button", "Button", new Vector2(280, 434));
            btCreate.ViewText = "创建战役";
            btCreate.ViewTextPos = new Vector2(6, 4);
            btCreate.ViewTextColor1 = Color.Black;
            // btCreate starts hidden; only the own-battles tab handler makes it visible.
            btCreate.Visible = false;
            btCreate.OnButtonPress += (sender, e) =>
                                          {
                                              // Creating is allowed for the CreatorsSeason product
                                              // or when the CustomBattle product is owned. For
                                              // other products ContainProduct is what fills
                                              // gamePay, and the else branch reads its Title for
                                              // the prompt.
                                              SeasonContracts.GamePay gamePay = null;
                                              if (SeasonBase.Product == "CreatorsSeason" ||
                                                  InAppPaymentBase.Current.ContainProduct("CustomBattle", ref gamePay))
                                              {
                                                  // At most 60 created battles are kept.
                                                  // NullToEmptyList guards a null CreateBattleList for
                                                  // the count only. At 60 or more entries, for example
                                                  // exactly 60, the limit notice appears and the
                                                  // handler returns before any state changes.
                                                  if (SeasonContracts.CommonTools
                                                          .NullToEmptyList(
                                                              SummaryManager.LocalSummary.CreateBattleList).Count >= 60)
                                                  {
                                                      string message =
                                                          "启禀主公，当前可以创作的总剧本数为60，已达上限。请删除无用剧本后再试。";
                                                      PopUpPanel = new PopUpPanel(ShowScenePicType.YeJianShiBian,
                                                          new[] {message},
                                                          new[] {"Civilian"});
                                                      PopUpPanel.clearTempCache = false;
                                                      // This notice keeps the popup's temp cache, and
                                                      // accepting it only clears tbMoney. The same small
                                                      // handler is reused by the other limit and price
                                                      // notices below.
                                                      PopUpPanel.Accepted +=
                                                          (sender1, e1) => { tbMoney.Text = ""; };
                                                      return;
                                                  }
                                                  // Switches the screen into create mode. Clearing
                                                  // battleSelect and battleEdit keeps the mode flags
                                                  // exclusive, and loaded is reset for the new battle.
                                                  battleSelect = false;
                                                  battleCreate = true;
                                                  battleEdit = false;
                                                  loaded = false;
                                                  // The battle key joins the user ID and a
                                                  // season-format timestamp. For example, user 42 with
                                                  // timestamp string T gives English "42-T" and the
                                                  // expand file name "GameDataExpand-42-T.jso". Two
                                                  // creations at the same timestamp would get the same
                                                  // key. The start date is year 208, month 1.
                                                  string time = SeasonContracts.CommonTools
                                                      .ToSeasonDateTimeTicks(DateTime.Now);
                                                  currentBattle = new Battle
                                                                      {
                                                                          English =
                                                                              $"{GameManager.Session.GameUser.UserIdentity.UserID}-{time}",
                                                                          WestYear = 208,
                                                                          Month = 1
                                                                      };
                                                  string bat = currentBattle.English;
                                                  string expandFileName = "GameDataExpand-" + bat + ".jso";
                                                  // The new summary entry starts with blank texts.
                                                  // FileNames has two slots: the expand file name
                                                  // first and an empty second slot. The btChange
                                                  // picture handler later writes the picture file name
                                                  // into that second slot.
                                                  battleGameDataExpandLite = new SeasonContracts.GameDataExpandLite
                                                                                 {
                                                                                     English = bat,
                                                                                     Title = "",
                                                                                     Desc = "",
                                                                                     Year = "",
                                                                                     Month = "",
                                                                                     File = expandFileName,
                                                                                     Picture = "",
                                                                                     DataFileLite =
                                                                                         new SeasonContracts
                                                                                         .DataFileLite
                                                                                         {
                                                                                             Action = "",
                                                                                             FileNames = new[]
                                                                                                             {
                                                                                                                 expandFileName,
                                                                                                                 ""
                                                                                                             },
                                                                                             BinaryDatas = null,
                                                                                             CreateTime =
                                                                                                 SeasonContracts
                                                                                                 .CommonTools
                                                                                                 .ToSeasonDateTime(DateTime.Now),
                                                                                             RefreshTime = null,
                                                                                             ServerTime = null
                                                                                         }
                                                                                 };
                                                  // The entry is added to CreateBattleList at once, so
                                                  // the next create press counts it against the 60
                                                  // limit. It is not saved to the local summary in
                                                  // this handler.
                                                  SummaryManager.LocalSummary.CreateBattleList.Add(
                                                      battleGameDataExpandLite);
                                                  // A fresh GameDataExpand replaces whatever the
                                                  // session held. Its English and BattleName are both
                                                  // the new key and its SeasonDate copies
                                                  // currentBattle's year and month. Every list starts
                                                  // empty but non-null, so later editing can add to
                                                  // them without null checks.
                                                  GameManager.Session.Singleton.GameDataExpand =
                                                      new GameObjects.GameDataExpand.GameDataExpand();
                                                  GameManager.Session.Singleton.GameDataExpand.GameType =
                                                      GameType.Battle;
                                                  GameManager.Session.Singleton.GameDataExpand.English =
                                                      currentBattle.English;
                                                  GameManager.Session.Singleton.GameDataExpand.BattleName =
                                                      GameManager.Session.Singleton.GameDataExpand.English;
                                                  GameManager.Session.Singleton.GameDataExpand.SeasonDate =
                                                      new SeasonDate
                                                          {
                                                              Year = currentBattle.WestYear,
                                                              Month = currentBattle.Month
                                                          };
                                                  GameManager.Session.Singleton.GameDataExpand.GeneralList =
                                                      new List<General>();
                                                  GameManager.Session.Singleton.GameDataExpand.GeneralDataList =
                                                      new List<GeneralData>();
                                                  GameManager.Session.Singleton.GameDataExpand.CountryList =
                                                      new List<Country>();
                                                  GameManager.Session.Singleton.GameDataExpand.TravelList =
                                                      new List<Travel>();
                                                  GameManager.Session.Singleton.GameDataExpand.BattleFieldList =
                                                      new List<BattleField>();
                                                  GameManager.Session.Singleton.GameDataExpand.CityDataList =
                                                      new List<CityData>();
                                                  // One CityData is generated for each city in
                                                  // GameData.CityList, keyed by the city's English
                                                  // name. Every generated city gets the same starting
                                                  // numbers, no owner, satrap or generals, and empty
                                                  // building and treasure lists. order counts the
                                                  // cities processed so far.
                                                  int order = 0;
                                                  foreach (City city in GameManager.Session.GameData.CityList)
                                                  {
                                                      var cityData = new CityData
                                                                         {
                                                                             Name = city.English,
                                                                             SkillFull = 100,
                                                                             Owner = "",
                                                                             Satrap = "",
                                                                             Population = 30000,
                                                                             CavalryMan = 500,
                                                                             FootMan = 500,
                                                                             BowMan = 500,
                                                                             Soldier = 500,
                                                                             Morale = 80,
                                                                             Money = 5000,
                                                                             Provender = 10000,
                                                                             CityDefence = 50,
                                                                             WaterControl = 50,
                                                                             PublicSecurity = 80,
                                                                             Agriculture = 50,
                                                                             Commerce = 60,
                                                                             Technology = 20,
                                                                             Credit = 80,
                                                                             SkillCurrent = 100,
                                                                             Generals = "",
                                                                             OwnGenerals = "",
                                                                             AgricultureMan = "",
                                                                             WaterControlMan = "",
                                                                             CommerceMan = "",
                                                                             TechnologyMan = "",
                                                                             CityStrategy =
                                                                                 CityStrategy.Comprehensive,
                                                                             CityDefenceStrategy =
                                                                                 CityDefenceStrategy.AllowedToRetreat,
                                                                             BuildingList = new List<Building>(),
                                                                             TreasureOwnerList =
                                                                                 new List<TreasureOwner>()
                                                                         };

                                                      // Each city has ten building positions: posHolder is
                                                      // the single fixed slot at (225, 250) and
                                                      // posCandidates holds the nine others.
                                                      // posCandidates[i] is paired with the i-th name
                                                      // drawn below.
                                                      Vector2 posHolder = new Vector2(225, 250);
                                                      Vector2[] posCandidates = new Vector2[]
                                                                                    {
                                                                                        new Vector2(390, 250),
                                                                                        new Vector2(390, 362),
                                                                                        new Vector2(60, 138),
                                                                                        new Vector2(390, 138),
                                                                                        new Vector2(331, 21),
                                                                                        new Vector2(225, 138),
                                                                                        new Vector2(60, 362),
                                                                                        new Vector2(60, 250),
                                                                                        new Vector2(225, 362)
                                                                                    };
                                                      // allBuildings lists the thirteen candidate building
                                                      // types. The must array collects types that have to
                                                      // be present, and must2 is passed as an extra
                                                      // argument to the first draw; which types go into
                                                      // each depends on the city.
                                                      string[] allBuildings = new string[]
                                                                                  {
                                                                                      "Bridge",
                                                                                      "Temple",
                                                                                      "Garden",
                                                                                      "Inn",
                                                                                      "BlacksmithShop",
                                                                                      "Boatyard",
                                                                                      "CityGate",
                                                                                      "College",
                                                                                      "Camp",
                                                                                      "Palace",
                                                                                      "Taoist",
                                                                                      "TreasureShop",
                                                                                      "Hotel"
                                                                                  };
                                                      // buildingAmount is how many of the placed buildings
                                                      // get Enable = true: six in an ordinary city, raised
                                                      // to seven for a capital.
                                                      int buildingAmount = 6;
                                                      string[] must = new string[0];
                                                      string[] must2 = new string[0];
                                                      if (city.Boatyard)
                                                      {
                                                          // A city with a boatyard must have Boatyard, Palace
                                                          // and Inn. A city without one must have Palace and
                                                          // Hotel, and Boatyard is put into must2. Union also
                                                          // keeps must free of duplicate names.
                                                          must = must.Union(new[] {"Boatyard", "Palace", "Inn"}).ToArray();
                                                      }
                                                      else
                                                      {
                                                          must = must.Union(new[] {"Palace", "Hotel"}).ToArray();
                                                          must2 = new[] {"Boatyard"};
                                                      }
                                                      if (city.CityType == CityType.Capital)
                                                      {
                                                          // Capitals add BlacksmithShop, CityGate and Camp. A
                                                          // capital with a boatyard therefore requires six
                                                          // names (Boatyard, Palace, Inn plus these three) and
                                                          // one without requires five, against the seven
                                                          // buildings it enables.
                                                          must =
                                                              must.Union(new[]
                                                                             {
                                                                                 "BlacksmithShop",
                                                                                 "CityGate",
                                                                                 "Camp"
                                                                             })
                                                                  .
                                                                  ToArray();
                                                          buildingAmount = 7;
                                                      }
                                                      else
                                                      {
                                                          // Non-capital cities add one shop type to must,
                                                          // chosen from the running order counter.
                                                          must =
                                                              must.Union(new[]
                                                                             {
                                                                                 (order/2) == 0
                                                                                     ? "BlacksmithShop"
                                                                                     : "TreasureShop"
                                                                             })
                                                                  .
                                                                  ToArray();
                                                      }
                                                      // Ten of the thirteen names are drawn, with must
                                                      // passed as the third argument and must2 as the
                                                      // fourth. The result is the pool for both placement
                                                      // draws below.
                                                      List<string> randomBuildings = GenericTools.GetRandomList(
                                                          SeasonContracts.CommonTools.NullToEmptyList(allBuildings), 10,
                                                          SeasonContracts.CommonTools.NullToEmptyList(must),
                                                          SeasonContracts.CommonTools.NullToEmptyList(must2));
                                                      // One name is drawn from the ten for the fixed slot
                                                      // posHolder. Boatyard, CityGate and Garden are
                                                      // passed in the fourth argument position, the same
                                                      // position that carries must2 in the draw above.
                                                      List<string> bridge = GenericTools.GetRandomList(
                                                          SeasonContracts.CommonTools.NullToEmptyList(randomBuildings), 1,
                                                          null,
                                                          SeasonContracts.CommonTools.NullToEmptyList(new[]
                                                                                                          {
                                                                                                              "Boatyard",
                                                                                                              "CityGate",
                                                                                                              "Garden"
                                                                                                          })
                                                          );
                                                      // The fixed-slot pick goes to posHolder.
                                                      // FirstOrDefault leaves Name null if that draw came
                                                      // back empty.
                                                      var building = new Building
                                                                         {
                                                                             Name = bridge.FirstOrDefault(),
                                                                             Position = posHolder
                                                                         };
                                                      cityData.BuildingList.Add(building);
                                                      // Nine names are drawn from the ten, with the
                                                      // fixed-slot pick passed in the fourth argument
                                                      // position, and each is placed at posCandidates[i].
                                                      // posCandidates has exactly nine entries, so this
                                                      // draw must return at most nine names for the loop
                                                      // to stay in range.
                                                      randomBuildings = GenericTools.GetRandomList(
                                                          SeasonContracts.CommonTools.NullToEmptyList(randomBuildings), 9,
                                                          null, bridge);

                                                      for (int i = 0; i < randomBuildings.Count; i++)
                                                      {
                                                          var building2 = new Building
                                                                              {
                                                                                  Name = randomBuildings[i],
                                                                                  Position = posCandidates[i]
                                                                              };
                                                          cityData.BuildingList.Add(building2);
                                                      }
                                                      // mustb holds the placed buildings whose names
                                                      // appear in must, wrapped by NullToEmptyList. It is
                                                      // passed as the third argument when choosing which
                                                      // buildingAmount buildings get Enable set. For
                                                      // example, six of the ten placed buildings are
                                                      // enabled in an ordinary city.
                                                      List<Building> mustb = SeasonContracts.CommonTools
                                                          .NullToEmptyList(
                                                              cityData.BuildingList.Where(
                                                                  bu => must.Contains(bu.Name))
                                                              .ToList());
                                                      GenericTools.GetRandomList(cityData.BuildingList, buildingAmount,
                                                          mustb).ForEach(
                                                              bu => { bu.Enable = true; });
                                                      // Treasure owners are added one category group at a
                                                      // time. All five calls receive the same cityData, so
                                                      // each call works on the same TreasureOwnerList
                                                      // created here.
                                                      cityData.TreasureOwnerList = new List<TreasureOwner>();
                                                      string[] weapons = new[]
                                                                             {
                                                                                 "Bow", "Falchion", "Fan", "Lance",
                                                                                 "Spear", "Sword", "Weapon"
                                                                             };
                                                      string[] clothes = new[] {"Gown", "Headpiece", "Loricae"};
                                                      string[] mounts = new[] {"Horse", "Shoe", "Vehicle"};
                                                      string[] treasures = new[] {"Consume", "Symbol", "Treasure"};
                                                      string[] books = new[] {"Book"};
                                                      AddTreasuresToCityData(weapons, cityData);
                                                      AddTreasuresToCityData(clothes, cityData);
                                                      AddTreasuresToCityData(mounts, cityData);
                                                      AddTreasuresToCityData(treasures, cityData);
                                                      AddTreasuresToCityData(books, cityData);
                                                      // The finished city joins the expand's CityDataList
                                                      // in CityList order. After a one-unit sleep, order
                                                      // is incremented for the next city.
                                                      GameManager.Session.Singleton.GameDataExpand.CityDataList.Add(
                                                          cityData);
                                                      Season.Sleep(1);
                                                      order++;
                                                  }
                                                  // A new, empty GameDataExtend carries only the
                                                  // battle key. It is stored both in
                                                  // battleGameDataExtend, which btStart passes to
                                                  // Session.Start, and as the session's BattleExtend.
                                                  battleGameDataExtend = new GameDataExtend();
                                                  battleGameDataExtend.BattleName = currentBattle.English;
                                                  GameManager.Session.BattleExtend = battleGameDataExtend;
                                                  // btStart becomes visible but keeps its Enable
                                                  // state. The detail boxes show the new battle's
                                                  // still-unset Name and Description and the default
                                                  // date as text, for example "208" and "1".
                                                  btStart.Visible = true;
                                                  tbTitle.Text = currentBattle.Name;
                                                  tbDesc.Text = currentBattle.Description;
                                                  tbYear.Text = currentBattle.WestYear.ToString();
                                                  tbMonth.Text = currentBattle.Month.ToString();
                                                  SetPageUpDown2();
                                                  // The current paging is stashed before it is reset
                                                  // to page 1. The back handler's marketEdit and
                                                  // marketPublish branches copy prePageIndex and
                                                  // prePageid back.
                                                  prePageIndex = pageIndex;
                                                  prePageid = pageid;
                                                  pageIndex = 1;
                                                  pageCount = 0;
                                                  pageid = 1;
                                              }
                                              else
                                              {
                                                  // Without access, the prompt names the product from
                                                  // gamePay.Title, which the ContainProduct call above
                                                  // supplies.
                                                  string message =
                                                      "主公，开启此功能需要开启『" + gamePay.Title +
                                                      "』项，是否现在前往？";
                                                  PopUpPanel = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao,
                                                      new[] {message},
                                                      new[] {"Navy Commander"},
                                                      null,
                                                      new[] {"确定前往", "取消返回"});
                                                  // Accept and cancel go to the class's shared
                                                  // handlers, and menuBase points the popup back at
                                                  // this screen.
                                                  PopUpPanel.Accepted += OnPopUpPanelAccepted;

                                                  PopUpPanel.Cancelled += OnPopUpPanelCancelled;
                                                  PopUpPanel.menuBase = this;
                                              }
                                          };

            // btDownload shares btCreate's position and shows only on the market tab.
            btDownload = new ButtonTexture("Share\\Button", "Button", new Vector2(280, 434));
            btDownload.ViewText = "剧本市场";
            btDownload.ViewTextPos = new Vector2(6, 4);
            btDownload.ViewTextColor1 = Color.Black;
            btDownload.Visible = false;
            btDownload.OnButtonPress += (sender, e) =>
                                            {
                                                // Opening the market list raises only marketList.
                                                // The search box is emptied, and New is chosen as
                                                // the one active filter: all three are cleared
                                                // first, then New is selected. SearchMarkets(true)
                                                // then runs, the same call btSearch makes.
                                                ClearSelect();
                                                marketList = true;
                                                btMarketNew.Selected = btMarketHot.Selected = btMarketFree.Selected = false;
                                                tbSearch.Text = "";
                                                btMarketNew.Selected = true;
                                                SearchMarkets(true);
                                            };

            // btEdit starts disabled. When pressed, it opens CustomGameScreen for the ID of the
            // first selected button in btAvatarSelectListPaged, and does nothing if none is
            // selected.
            btEdit = new ButtonTexture("Share\\Button-Light", "Button-Light", new Vector2(280, 434));
            btEdit.ViewText = "编辑";
            btEdit.ViewTextPos = new Vector2(16, 0);
            btEdit.ViewTextColor1 = Color.Black;
            btEdit.Enable = false;
            btEdit.OnButtonPress += (sender, e) =>
                                        {
                                            var bt =
                                                btAvatarSelectListPaged.FirstOrDefault(bt1 => bt1.Selected);
                                            if (bt != null)
                                            {
                                                var gameScreen = new CustomGameScreen(bt.ID);
                                                ScreenManager.AddScreen(gameScreen);
                                            }
                                        };
            // btDel starts disabled and shares the common button position.
            btDel = new ButtonTexture("Share\\Button-Light", "Button-Light", new Vector2(280, 434));
            btDel.ViewText = "删除";
            btDel.ViewTextPos = new Vector2(16, 0);
            btDel.ViewTextColor1 = Color.Black;
            btDel.Enable = false;
            // Deleting asks for confirmation. The work happens only in the accept handler; cancel
            // just marks the current popup as exiting.
            btDel.OnButtonPress += (sender, e) =>
                                       {
                                           string message = $"主公！是否确定要删除此自创战役？";
                                           PopUpPanel = new PopUpPanel(ShowScenePicType.YeJianShiBian,
                                               new[] {message},
                                               new[] {"Navy Commander"},
                                               null,
                                               new[] {"确定删除", "以后再说"});
                                           PopUpPanel.Accepted +=
                                               (sender1, e1) =>
                                                   {
                                                       // On accept, the summary entry's DataFileLite.Action
                                                       // is set to Del before DelExpandAndExtend receives
                                                       // its English key. Both the create/download lists
                                                       // and the page are then rebuilt, so the removed
                                                       // battle drops out of view.
                                                       battleGameDataExpandLite.DataFileLite.Action = "Del";
                                                       SummaryManager.DelExpandAndExtend(
                                                           battleGameDataExpandLite.English);
                                                       RefreshCreateDownList(false);
                                                       InitPage();
                                                       // For CreatorsSeason the screen also closes after a
                                                       // delete, and an open CreatorsStoryScreen rebuilds
                                                       // its list panel so it no longer shows the battle.
                                                       if (SeasonBase.Product == "CreatorsSeason")
                                                       {
                                                           ExitScreen();
                                                           var currentScreen1 =
                                                               CoreGame.Current.ScreenManager.Screens.FirstOrDefault(
                                                                   sc => sc is CreatorsStoryScreen)
                                                               as CreatorsStoryScreen;
                                                           if (currentScreen1 != null)
                                                           {
                                                               currentScreen1.ReCreateListPanel();
                                                           }
                                                       }
                                                   };
                                           PopUpPanel.Cancelled +=
                                               (sender1, e1) =>
                                                   {
                                                       if (PopUpPanel != null)
                                                       {
                                                           PopUpPanel.isExiting = true;
                                                       }
                                                   };
                                       };
            // btUpgrade starts disabled. When pressed, it switches to the single-entry market view
            // for the current own battle's key via OpenMarketOne, which reads
            // battleGameDataExpandLite.English.
            btUpgrade = new ButtonTexture("Share\\Button-Light", "Button-Light", new Vector2(280, 434));
            btUpgrade.ViewText = "更新";
            btUpgrade.ViewTextPos = new Vector2(16, 0);
            btUpgrade.ViewTextColor1 = Color.Black;
            btUpgrade.Enable = false;
            btUpgrade.OnButtonPress += (sender, e) =>
                                           {
                                               ClearSelect();
                                               marketOne = true;
                                               OpenMarketOne(battleGameDataExpandLite.English);
                                           };

            // btStart is created hidden and disabled; create mode makes it visible.
            btStart = new ButtonTexture("Share\\Button", "Button", new Vector2(395, 434))
                          {Visible = false, Enable = false};
            btStart.OnButtonPress += (sender, e) =>
                                         {
                                             // On the own-battles tab the battle is saved first,
                                             // so the session starts from the current editor
                                             // state.
                                             if (btOwn.Selected)
                                             {
                                                 SaveCurrentGameDataExpand(true);
                                             }
                                             // mainScreen is shared by the two loading events:
                                             // LoadScreenEvent1 builds it and LoadScreenEvent2
                                             // inserts it. If the first event throws, mainScreen
                                             // stays null and the second inserts nothing.
                                             MainGameScreen mainScreen = null;
                                             LoadingScreen screen = new LoadingScreen();
                                             // The loading screen uses FlyAway mode and performs
                                             // the session start inside its own events, not in
                                             // this handler.
                                             screen.LoadingMode = LoadingMode.FlyAway;
                                             screen.LoadScreenEvent1 += (sender0, event0) =>
                                                                            {
                                                                                try
                                                                                {
                                                                                    // The chosen avatar is the first selected button in
                                                                                    // the full btAvatarSelectList, not the paged list
                                                                                    // btEdit uses. First throws when nothing is
                                                                                    // selected, and the catch below handles that like
                                                                                    // any other start failure.
                                                                                    var bt =
                                                                                        btAvatarSelectList.First(
                                                                                            bt1 => bt1.Selected);
                                                                                    // Polls until the session's GameDataExpand is
                                                                                    // non-null, sleeping 10 units per round. There is no
                                                                                    // time limit, so the event waits for as long as that
                                                                                    // field stays null.
                                                                                    while (GameManager.Session.Singleton
                                                                                        .GameDataExpand == null)
                                                                                    {
                                                                                        Season.Sleep(10);
                                                                                    }
                                                                                    // Session.Start receives the battle key, the
                                                                                    // selected avatar ID, false, and the extend prepared
                                                                                    // for this battle. The main screen then loads its
                                                                                    // content inside this loading event, before it is
                                                                                    // ever inserted into the screen manager.
                                                                                    GameManager.Session.Start(
                                                                                        currentBattle.English, bt.ID,
                                                                                        false, battleGameDataExtend);
                                                                                    mainScreen = new MainGameScreen();
                                                                                    mainScreen.LoadContent();
                                                                                }
                                                                                catch (Exception exp)
                                                                                {
                                                                                    // A failure is kept as text in CoreGame.Current.err
                                                                                    // and reported through SendErrMsg under the
                                                                                    // Session.StartError tag. mainScreen may then still
                                                                                    // be null for the second event.
                                                                                    CoreGame.Current.err = exp.ToString();
                                                                                    SeasonTools.SendErrMsg("Session.StartError", exp);
                                                                                }
                                                                            };
                                             screen.LoadScreenEvent2 += (sender1, event1) =>
                                                                            {
                                                                                if (mainScreen != null)
                                                                                {
                                                                                    // Inserting at index Count - 1 places the main
                                                                                    // screen just below the last screen in the list.
                                                                                    ScreenManager.InsertScreen(mainScreen,
                                                                                        ScreenManager
                                                                                            .Screens.Count - 1);
                                                                                }
                                                                            };

                                             // The loading screen is added before this screen
                                             // calls ExitScreen, so the two changes happen in the
                                             // same handler.
                                             ScreenManager.AddScreen(screen);
                                             ExitScreen();
                                         };

            #region tbTitle

            // tbTitle holds the battle title and takes Chinese input at 0.8 scale. Its press
            // handler, like those of the other three detail boxes, clears Selected on all four.
            tbTitle = new TextBox(TextBoxStyle.Big, "");
            tbTitle.TextBoxMode = TextBoxMode.Chinese;
            tbTitle.TextScale = 0.8f;
            tbTitle.OnButtonPress += (sender, e) =>
                                         {
                                             tbTitle.Selected = tbDesc.Selected = tbYear.Selected = tbMonth.Selected =
                                                                                                    false;
                                         };

            #endregion

            #region tbDesc

            // tbDesc uses the wide style for the description, with the same Chinese mode, the same
            // 0.8 scale and the same handler that clears all four flags.
            tbDesc = new TextBox(TextBoxStyle.Wide, "");
            tbDesc.TextBoxMode = TextBoxMode.Chinese;
            tbDesc.TextScale = 0.8f;
            tbDesc.OnButtonPress += (sender, e) =>
                                        {
                                            tbTitle.Selected = tbDesc.Selected = tbYear.Selected = tbMonth.Selected =
                                                                                                   false;
                                        };

            #endregion

            #region tbYear

            // The year and month boxes use Normal mode; this method does not parse their text.
            tbYear = new TextBox(TextBoxStyle.Tiny, "");
            tbYear.TextBoxMode = TextBoxMode.Normal;
            tbYear.OnButtonPress += (sender, e) =>
                                        {
                                            tbTitle.Selected = tbDesc.Selected = tbYear.Selected = tbMonth.Selected =
                                                                                                   false;
                                        };

            #endregion

            #region tbMonth

            tbMonth = new TextBox(TextBoxStyle.Tiny, "");
            tbMonth.TextBoxMode = TextBoxMode.Normal;
            tbMonth.OnButtonPress += (sender, e) =>
                                         {
                                             tbTitle.Selected = tbDesc.Selected = tbYear.Selected = tbMonth.Selected =
                                                                                                    false;
                                         };

            #endregion

            // btChange opens a photo picker with its picture placed at (200, 120). choosePhoto
            // holds the panel while it is open and is set to null once OnChooseFinished has run,
            // whether or not an image was produced.
            btChange = new ButtonTexture("Share\\Button-Light", "Button-Light", new Vector2(280, 434));
            btChange.ViewText = "更改";
            btChange.ViewTextPos = new Vector2(16, 0);
            btChange.ViewTextColor1 = Color.Black;
            btChange.Enable = true;
            btChange.OnButtonPress += (sender, e) =>
                                          {
                                              choosePhoto = new ChoosePhotoPanel();
                                              choosePhoto.picVec = new Vector2(200, 120);
                                              choosePhoto.OnChooseFinished += (sender0, e0) =>
                                                                                  {
                                                                                      // Nothing is saved when cropping produced no bytes.
                                                                                      if (choosePhoto.croppedBytes != null)
                                                                                      {
                                                                                          string extension = choosePhoto.extension;
                                                                                          byte[] bs = choosePhoto.croppedBytes;
                                                                                          string battleName = GameManager.Session.Singleton.GameDataExpand.BattleName;
                                                                                          // The picture name joins the battle name, a
                                                                                          // second-resolution timestamp and the picked
                                                                                          // extension. For example, battle "42-T" with ".png"
                                                                                          // gives "GameDataExpand-42-T-<yyyyMMddHHmmss>.png",
                                                                                          // so each new pick gets a fresh name. The
                                                                                          // GameDataExpand- prefix is what the upload later
                                                                                          // rewrites to its Market name.
                                                                                          string picture =
                                                                                                  "GameDataExpand-" +
                                                                                                  battleName + "-" +
                                                                                                  DateTime.Now.ToString(
                                                                                                      "yyyyMMddHHmmss") +
                                                                                                  extension;
                                                                                          // The summary update is packed into a task and
                                                                                          // handed to SaveUserFile together with the bytes,
                                                                                          // instead of running here.
                                                                                          var task = new SeasonTask(() =>
                                                                                          {
                                                                                              battleGameDataExpandLite.Picture = picture;
                                                                                              // FileNames needs at least two slots because index 1
                                                                                              // holds the picture. Null or empty becomes {"", ""},
                                                                                              // and a one-slot array such as {a} becomes {a, ""}.
                                                                                              // Longer arrays are left as they are, and slot 1 is
                                                                                              // overwritten.
                                                                                              if (battleGameDataExpandLite.DataFileLite.FileNames == null
                                                                                                  || battleGameDataExpandLite.DataFileLite.FileNames.Length == 0)
                                                                                              {
                                                                                                  battleGameDataExpandLite.DataFileLite.FileNames =
                                                                                                          new[] {"", ""};
                                                                                              }
                                                                                              else if (battleGameDataExpandLite.DataFileLite.FileNames.Length == 1)
                                                                                              {
                                                                                                  battleGameDataExpandLite.DataFileLite.FileNames =
                                                                                                          battleGameDataExpandLite.DataFileLite.FileNames.Concat(new [] {""}).ToArray();
                                                                                              }
                                                                                              battleGameDataExpandLite.DataFileLite.FileNames[1] =
                                                                                                      picture;
                                                                                              // The local summary is saved after both Picture and
                                                                                              // FileNames[1] carry the new name.
                                                                                              SummaryManager.SaveLocalSummary();
                                                                                          });
                                                                                          SeasonBase.Current.SaveUserFile(
                                                                                              picture, bs, task);
                                                                                      }
                                                                                      choosePhoto = null;
                                                                                  };
                                          };

            // btPlus and btMinus form a toggle pair: plus hides itself and shows minus and
            // btClose; minus does the reverse and hides btClose.
            btPlus = new ButtonTexture("Share\\Plus", "Plus", new Vector2(280, 434));
            btPlus.Visible = true;
            btPlus.OnButtonPress += (sender, e) =>
            {
                btPlus.Visible = btMinus.Visible = false;
                btMinus.Visible = true;
                btClose.Visible = true;
            };
            btMinus = new ButtonTexture("Share\\Minus", "Minus", new Vector2(280, 434));
            btMinus.Visible = false;
            btMinus.OnButtonPress += (sender, e) =>
            {
                btPlus.Visible = btMinus.Visible = false;
                btPlus.Visible = true;
                btClose.Visible = false;
            };

            // btClose serves both toggle pairs. In the single market entry view it resets
            // btOnePlus and btOneMinus; otherwise it resets btPlus and btMinus. In each case plus
            // ends up shown and btClose hidden.
            btClose = new ButtonTexture("MainGame\\Star", "Star", new Vector2());
            btClose.Visible = false;
            btClose.OnButtonPress += (sender, e) =>
                                         {
                                             if (marketOne)
                                             {
                                                 btOnePlus.Visible = btOneMinus.Visible = false;
                                                 btOnePlus.Visible = true;
                                                 btClose.Visible = false;
                                             }
                                             else
                                             {
                                                 btPlus.Visible = btMinus.Visible = false;
                                                 btPlus.Visible = true;
                                                 btClose.Visible = false;
                                             }
                                         };

            // btOnePlus and btOneMinus are the same toggle pair for the single market entry view,
            // and they share btClose with the main pair.
            btOnePlus = new ButtonTexture("Share\\Plus", "Plus", new Vector2(280, 434));
            btOnePlus.Visible = true;
            btOnePlus.OnButtonPress += (sender, e) =>
            {
                btOnePlus.Visible = btOneMinus.Visible = false;
                btOneMinus.Visible = true;
                btClose.Visible = true;
            };
            btOneMinus = new ButtonTexture("Share\\Minus", "Minus", new Vector2(280, 434));
            btOneMinus.Visible = false;
            btOneMinus.OnButtonPress += (sender, e) =>
            {
                btOnePlus.Visible = btOneMinus.Visible = false;
                btOnePlus.Visible = true;
                btClose.Visible = false;
            };

            // New, Hot and Free work as a radio group: a press clears all three, selects the
            // sender and reruns SearchMarkets(false).
            btMarketNew = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
            btMarketNew.OnButtonPress += (sender, e) =>
            {
                btMarketNew.Selected = btMarketHot.Selected = btMarketFree.Selected = false;
                ((ButtonTexture)sender).Selected = true;
                SearchMarkets(false);
            };
            btMarketHot = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
            btMarketHot.OnButtonPress += (sender, e) =>
            {
                btMarketNew.Selected = btMarketHot.Selected = btMarketFree.Selected = false;
                ((ButtonTexture)sender).Selected = true;
                SearchMarkets(false);
            };
            btMarketFree = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
            btMarketFree.OnButtonPress += (sender, e) =>
            {
                btMarketNew.Selected = btMarketHot.Selected = btMarketFree.Selected = false;
                ((ButtonTexture)sender).Selected = true;
                SearchMarkets(false);
            };

            // btMarketPublish starts hidden.
            btMarketPublish = new ButtonTexture("Share\\Button", "Button", new Vector2(280, 434));
            btMarketPublish.ViewText = "发布剧本";
            btMarketPublish.ViewTextPos = new Vector2(6, 4);
            btMarketPublish.ViewTextColor1 = Color.Black;
            btMarketPublish.Visible = false;
            btMarketPublish.OnButtonPress += (sender, e) =>
            {
                ClearSelect();
                // Opening the publish view resets paging to page 1 and clears
                // battleGameDataExpandLite. The market delete handler checks for that null to
                // decide whether to fall back to this view.
                marketPublish = true;
                pageIndex = 1;
                pageCount = 0;
                pageid = 1;
                battleGameDataExpandLite = null;
            };

            // The four market detail tabs form another radio group. Basic starts selected. Basic,
            // area and comments are created at the same position (127, 148).
            btMarketBasic = new ButtonTexture("Share\\Button", "Button", new Vector2(127, 148))
            {
                ViewText = "基本信息",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black
            };
            btMarketBasic.Selected = true;
            btMarketBasic.OnButtonPress += (sender, e) =>
            {
                btMarketBasic.Selected = btMarketArea.Selected = btMarketGenerals.Selected = btMarketComments.Selected = false;
                btMarketBasic.Selected = true;
            };
            btMarketArea = new ButtonTexture("Share\\Button", "Button", new Vector2(127, 148))
            {
                ViewText = "地理形势",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black,
                Enable =  true
            };
            btMarketArea.Selected = false;
            btMarketArea.OnButtonPress += (sender, e) =>
            {
                btMarketBasic.Selected = btMarketArea.Selected = btMarketGenerals.Selected = btMarketComments.Selected = false;
                btMarketArea.Selected = true;
            };
            btMarketGenerals = new ButtonTexture("Share\\Button", "Button", new Vector2(403, 148))
            {
                ViewText = "武将列表",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black,
                Enable = true
            };
            btMarketGenerals.Selected = false;
            btMarketGenerals.OnButtonPress += (sender, e) =>
            {
                btMarketBasic.Selected = btMarketArea.Selected = btMarketGenerals.Selected = btMarketComments.Selected = false;
                btMarketGenerals.Selected = true;
                // The generals and comments tabs also call InitPageID; the basic and area tabs do
                // not.
                InitPageID();
            };
            btMarketComments = new ButtonTexture("Share\\Button", "Button", new Vector2(127, 148))
            {
                ViewText = "玩家评论",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black,
                Enable = true
            };
            btMarketComments.Selected = false;
            btMarketComments.OnButtonPress += (sender, e) =>
            {
                btMarketBasic.Selected = btMarketArea.Selected = btMarketGenerals.Selected = btMarketComments.Selected = false;
                btMarketComments.Selected = true;
                InitPageID();
            };

            // tbMarketAddComment takes Chinese input at 0.8 scale, and its selection handler is
            // empty.
            tbMarketAddComment = new TextBox(TextBoxStyle.Medium, "");
            tbMarketAddComment.TextBoxMode = TextBoxMode.Chinese;
            tbMarketAddComment.TextScale = 0.8f;
            tbMarketAddComment.OnTextBoxSelected += (sender, e) => { };
            // btMarketAddComment is created with a null position and starts enabled.
            btMarketAddComment = new ButtonTexture("Share\\Button-Light", "Button-Light", null);
            btMarketAddComment.ViewText = "发表";
            btMarketAddComment.ViewTextPos = new Vector2(16, 0);
            btMarketAddComment.ViewTextColor1 = Color.Black;
            btMarketAddComment.Enable = true;
            btMarketAddComment.OnButtonPress += (sender, e) =>
                {
                    // The comment is trimmed with NullToStringTrim, so blank or whitespace-only
                    // text only sets addCommentMes and sends nothing.
                    string comment = SeasonContracts.CommonTools.NullToStringTrim(tbMarketAddComment.Text);
                    if (string.IsNullOrEmpty(comment))
                    {
                        addCommentMes = "评论不能为空。";
                        return;
                    }
                    // The request runs on a SeasonTask. The button is disabled while it runs, so a
                    // second press cannot send the same comment twice, and it is enabled again on
                    // both outcomes.
                    new SeasonTask(() =>
                        {
                            addCommentMes = "Loading";
                            btMarketAddComment.Enable = false;
                            // serverExpandLite.Detail names the detail record. It is sent as the
                            // request ID and is also the local file name the returned detail is
                            // written to.
                            string expandDir = serverExpandLite.Detail;
                            // The request carries one DetailItem with the user ID as text, the
                            // user name and the comment, under Status AddComment; the server's
                            // reply carries the resulting detail.
                            var expandDetail2 = new SeasonContracts.ExpandDetail
                                {
                                    ID = expandDir,
                                    Comments =
                                        new List
                                        <SeasonContracts.DetailItem>
                                        {
                                            new SeasonContracts.DetailItem
                                                {
                                                    ID =
                                                        GameManager
                                                        .Session.GameUser
                                                        .UserIdentity.UserID
                                                        .ToString(),
                                                    Name =
                                                        GameManager.Session
                                                        .GameUser.UserIdentity
                                                        .UserName,
                                                    Desc = comment,
                                                    Extends = null
                                                }
                                        },

                                    Status = "AddComment"
                                };
                            string err = "";
                            string msg = "";
                            var result2 = SeasonTools.SeasonMessage(
                                expandDetail2, null, ref err,
                                ref msg) as SeasonContracts.ExpandDetail;
                            // A null reply or a non-empty msg counts as failure. The typed text is
                            // kept so the player can send it again.
                            if (result2 == null ||
                                !string.IsNullOrEmpty(msg))
                            {
                                addCommentMes = "发表失败，请检查网络！";
                                btMarketAddComment.Enable = true;
                            }
                            else
                            {
                                // On success the box is cleared, the returned detail replaces
                                // expandDetail, and it is written as JSON to the file named by
                                // expandDir.
                                tbMarketAddComment.Text = "";
                                btMarketAddComment.Enable = true;
                                expandDetail = result2;
                                addCommentMes = "发表成功！";
                                SimpleSerializer
                                    .SerializeJsonFile
                                    <SeasonContracts
                                        .ExpandDetail>(
                                        expandDetail,
                                        expandDir);
                            }
                        }).Start();
                };
            // tbMoney and tbVersion select exclusively: selecting one clears both, then selects
            // itself. tbMoney holds the price and tbVersion the version text that the upload
            // compares with the server entry.
            tbMoney = new TextBox(TextBoxStyle.Tiny, "");
            tbMoney.TextBoxMode = TextBoxMode.Chinese;
            tbMoney.OnTextBoxSelected += (sender, e) =>
                                             {
                                                 tbMoney.Selected = tbVersion.Selected = false;
                                                 tbMoney.Selected = true;
                                             };
            tbVersion = new TextBox(TextBoxStyle.Tiny, "");
            tbVersion.TextBoxMode = TextBoxMode.Normal;
            tbVersion.OnTextBoxSelected += (sender, e) =>
                                               {
                                                   tbMoney.Selected = tbVersion.Selected = false;
                                                   tbVersion.Selected = true;
                                               };

            // btMarketPublic is a plain toggle. The upload and delete requests send its state as
            // Status Open when selected and Closed otherwise.
            btMarketPublic = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
            btMarketPublic.OnButtonPress += (sender, e) =>
            {
                btMarketPublic.Selected = !btMarketPublic.Selected;
            };

            #region btUpload

            // btMarketUpload, created disabled, serves both a first upload and an update. Its
            // label decides which: the handler compares the label with the upload text 上传, and any
            // other label is treated as an update.
            btMarketUpload = new ButtonTexture("Share\\Button-Light", "Button-Light", new Vector2(280, 434));
            btMarketUpload.ViewText = "上传";
            btMarketUpload.ViewTextPos = new Vector2(16, 0);
            btMarketUpload.ViewTextColor1 = Color.Black;
            btMarketUpload.Enable = false;
            btMarketUpload.OnButtonPress += (sender, e) =>
                                                {
                                                    // Uploading needs a signed-in user whose
                                                    // HasUserInfo(true) holds. Otherwise
                                                    // AccountGameScreen opens and nothing else happens.
                                                    if (GameManager.Session.GameUser == null
                                                        || !GameManager.Session.GameUser.HasUserInfo(true))
                                                    {
                                                        CoreGame.Current.ScreenManager.AddScreen(
                                                            new AccountGameScreen());
                                                    }
                                                    else
                                                    {
                                                        // The question names the action from the label. Only
                                                        // the update wording adds a reminder to change the
                                                        // version number first when the content has changed.
                                                        string message =
                                                            $"主公，是否立即将此自创战役{btMarketUpload.ViewText}至剧本市场？{(btMarketUpload.ViewText == "上传" ? "" : "若战役内容有更改，请先改变版本号。")}";
                                                        // One user may hold at most 30 entries in
                                                        // serverMarket.ExpandList, counted by the current
                                                        // user's ID. This limit applies to updates as well
                                                        // as first uploads, so at 30 entries even an update
                                                        // shows the notice and stops.
                                                        if (SeasonContracts.CommonTools.NullToEmptyList(
                                                                serverMarket.ExpandList.Where(
                                                                    ex =>
                                                                    ex.UserID ==
                                                                    GameManager.Session.GameUser.UserIdentity
                                                                        .UserID)).Count >= 30)
                                                        {
                                                            message =
                                                                "启禀主公，当前可以上传的总剧本数为30，已达上限。请删除无用剧本后再试。";
                                                            PopUpPanel = new PopUpPanel(ShowScenePicType.YeJianShiBian,
                                                                new[] {message},
                                                                new[] {"Civilian"});
                                                            PopUpPanel.clearTempCache = false;
                                                            PopUpPanel.Accepted +=
                                                                (sender1, e1) => { tbMoney.Text = ""; };
                                                            return;
                                                        }
                                                        if (btMarketUpload.ViewText == "上传")
                                                        {
                                                            // For a first upload the fee comes from the server's
                                                            // PublishOneBattle parameter with its unit words
                                                            // removed; for example "80两" becomes "80". A missing
                                                            // parameter or empty result gives 50.
                                                            string silver = "";
                                                            if (ServerStatusManager.Current != null && ServerStatusManager.Current.SeasonParams != null && ServerStatusManager.Current.SeasonParams.ContainsKey("PublishOneBattle"))
                                                            {
                                                                silver =
                                                                        ServerStatusManager.Current
                                                                            .SeasonParams[
                                                                                "PublishOneBattle"]
                                                                            .Replace("两", "")
                                                                            .Replace("白銀", "")
                                                                            .Replace("白银", "");
                                                            }
                                                            if (string.IsNullOrEmpty(silver))
                                                            {
                                                                silver = "50";
                                                            }
                                                            message += "每上传一个新剧本，会扣取" + silver + "两白银。";
                                                            // realSilvers is a screen field, so the success path
                                                            // of the upload task deducts this same amount later.
                                                            // Text that does not parse as an integer also falls
                                                            // back to 50.
                                                            if (!int.TryParse(silver, out realSilvers))
                                                            {
                                                                realSilvers = 50;
                                                            }
                                                            var currentCredit = 0;
                                                            // A credit string that does not parse leaves
                                                            // currentCredit at 0, so any positive fee then leads
                                                            // to the insufficient-funds notice and the handler
                                                            // stops.
                                                            int.TryParse(InAppPaymentBase.Current.GetCredit(), out currentCredit);
                                                            if (currentCredit < realSilvers)
                                                            {
                                                                message = "启禀主公，当前账户的银两余额不足，请充值后再试。";
                                                                PopUpPanel = new PopUpPanel(ShowScenePicType.YeJianShiBian,
                                                                    new[] { message },
                                                                    new[] { "Civilian" });
                                                                PopUpPanel.clearTempCache = false;
                                                                PopUpPanel.Accepted +=
                                                                    (sender1, e1) => { tbMoney.Text = ""; };
                                                                return;
                                                            }
                                                        }

                                                        // An empty price means the entry is free. Any other
                                                        // text must parse to an integer from 1 to 100: "0",
                                                        // "101" and "abc" are rejected, "1" and "100"
                                                        // accepted. A rejected price shows a notice, and
                                                        // accepting it clears tbMoney.
                                                        if (!string.IsNullOrEmpty(SeasonContracts.CommonTools.NullToStringTrim(tbMoney.Text)))
                                                        {
                                                            var checkResult = 0;
                                                            var success = int.TryParse(SeasonContracts.CommonTools.NullToStringTrim(tbMoney.Text), out checkResult);
                                                            if (!success || !(0 < checkResult && checkResult <= 100))
                                                            {
                                                                if (success)
                                                                {
                                                                    message = "启禀主公，价格设定出错，请检查，范围0-100，若免费可设为空。";
                                                                }
                                                                else
                                                                {
                                                                    message = "启禀主公，价格设定出错，请检查，范围0-100，若免费可设为空。";
                                                                }
                                                                PopUpPanel = new PopUpPanel(ShowScenePicType.YeJianShiBian,
                                                                    new[] { message },
                                                                    new[] { "Civilian" });
                                                                PopUpPanel.clearTempCache = false;
                                                                PopUpPanel.Accepted +=
                                                                    (sender1, e1) => { tbMoney.Text = ""; };
                                                                return;
                                                            }
                                                        }

                                                        // The confirm popup appears only after every check
                                                        // has passed. Its accept button reads 确认 followed by
                                                        // the action label.
                                                        PopUpPanel = new PopUpPanel(ShowScenePicType.YeJianShiBian,
                                                            new[] {message},
                                                            new[] {"Civilian"},
                                                            null,
                                                            new[]
                                                                {
                                                                    "确认" + btMarketUpload.ViewText, "以后再说"
                                                                });
                                                        PopUpPanel.clearTempCache = false;
                                                        PopUpPanel.Accepted +=
                                                            (sender1, e1) =>
                                                            {
                                                                // The upload runs on a SeasonTask and reports only
                                                                // through marketMessage. A full upload moves through
                                                                // StartReading, StartZipping and StartUploading; the
                                                                // metadata-only path sets StartSaving. Both end with
                                                                // a success or error value.
                                                                new SeasonTask(() =>
                                                                {
                                                                    try
                                                                    {
                                                                        string battle =
                                                                            battleGameDataExpandLite.English;
                                                                        string expandZipFileName = "";
                                                                        string picture = "";
                                                                        string picContent = "";
                                                                        // extendLength defaults to the size already recorded
                                                                        // on the server entry, or 0 if there is none. Only
                                                                        // the full path replaces it with the new zip's size.
                                                                        int extendLength =
                                                                            serverExpandLite != null && serverExpandLite.DataFileLite != null ? serverExpandLite.DataFileLite.ExtendLength : 0;
                                                                        string expandDir = "";
                                                                        string expandDetail = "";
                                                                        // A full upload with files is needed for a first
                                                                        // upload, a changed version text, or a picture that
                                                                        // CheckBattlePicSame reports as different. For a
                                                                        // first upload the || stops before serverExpandLite
                                                                        // is read. Otherwise only listing fields such as
                                                                        // price and status are sent.
                                                                        bool needUploadBasic = btMarketUpload.ViewText == "上传" || serverExpandLite.Version !=
                                                                                        SeasonContracts.CommonTools.NullToStringTrim(
                                                                                            tbVersion.Text) || !CheckBattlePicSame(serverExpandLite.Picture, battleGameDataExpandLite.Picture);
                                                                        string status = "";
                                                                        if (needUploadBasic)
                                                                        {
                                                                            marketMessage = "StartReading";
                                                                            if (btMarketUpload.ViewText == "上传")
                                                                            {
                                                                                status = "Add";
                                                                            }
                                                                            else
                                                                            {
                                                                                status = "Update";
                                                                            }
                                                                            // The saved expand file is reloaded into the
                                                                            // session, so the upload packs what is on file
                                                                            // rather than whatever GameDataExpand held.
                                                                            GameManager.Session.Singleton.GameDataExpand =
                                                                                SimpleSerializer
                                                                                    .DeserializeJsonFile
                                                                                    <GameObjects.GameDataExpand
                                                                                        .GameDataExpand>(
                                                                                        "GameDataExpand-" +
                                                                                        battle +
                                                                                        ".jso");
                                                                            battleGameDataExtend = null;
                                                                            // The extend file is optional: UserFileExist's first
                                                                            // flag says whether it exists. A parse failure is
                                                                            // reported under GameDataExtend- plus the battle key
                                                                            // and leaves the extend null. CombineExpandExtend
                                                                            // then merges whatever was loaded, and the field is
                                                                            // cleared again.
                                                                            string extendFile =
                                                                                $"GameDataExtend-{battle}.jso";
                                                                            bool[] result =
                                                                                SeasonBase.Current.UserFileExist(
                                                                                    extendFile);
                                                                            if (result[0])
                                                                            {
                                                                                try
                                                                                {
                                                                                    battleGameDataExtend =
                                                                                        SimpleSerializer
                                                                                            .DeserializeJsonFile
                                                                                            <GameDataExtend>(
                                                                                                extendFile);
                                                                                }
                                                                                catch (Exception exp)
                                                                                {
                                                                                    SeasonTools.SendErrMsg(
                                                                                        "GameDataExtend-" + battle, exp);
                                                                                }
                                                                            }
                                                                            GameManager.Session.CombineExpandExtend
                                                                                (battleGameDataExtend);
                                                                            battleGameDataExtend = null;
                                                                            // Collects the distinct, non-empty Avatar values of
                                                                            // generals whose trimmed Avatar starts with
                                                                            // "Avatar". These names are packed into the zip next
                                                                            // to the expand file.
                                                                            List<string> pics =
                                                                                SeasonContracts.CommonTools
                                                                                    .NullToEmptyList(
                                                                                        SeasonContracts.CommonTools
                                                                                            .NullToEmptyList(
                                                                                                GenericTools.RemoveNullOrEmpty(
                                                                                                    SeasonContracts.CommonTools
                                                                                                        .NullToEmptyList(
                                                                                                            SeasonContracts.CommonTools
                                                                                                                .NullToEmptyList(
                                                                                                                    GameManager
                                                                                                                        .Session.Singleton
                                                                                                                        .GameDataExpand
                                                                                                                        .GeneralList)
                                                                                                                .Where(
                                                                                                                    ge => SeasonContracts.CommonTools.NullToStringTrim(ge.Avatar).StartsWith("Avatar")))
                                                                                                        .Select(ge => ge.Avatar)))
                                                                                            .Distinct());
                                                                            // The combined data is written to a separate
                                                                            // Market-prefixed file, so the player's own expand
                                                                            // file is not overwritten by the merged data.
                                                                            string expandFile =
                                                                                "GameDataExpand-Market-" +
                                                                                battle + ".jso";
                                                                            SimpleSerializer
                                                                                .SerializeJsonFile
                                                                                <GameObjects.GameDataExpand
                                                                                    .GameDataExpand>(
                                                                                    GameManager
                                                                                        .Session.Singleton
                                                                                        .GameDataExpand,
                                                                                    expandFile);

                                                                            expandZipFileName =
                                                                                "GameDataExpand-Market-" +
                                                                                battle + ".zip";
                                                                            // A picture is included only when its name contains
                                                                            // a dot. It is read, kept as Base64 for the request
                                                                            // and saved again under the Market name; for example
                                                                            // "GameDataExpand-42-T-x.png" becomes
                                                                            // "GameDataExpand-Market-42-T-x.png".
                                                                            if (!string.IsNullOrEmpty(battleGameDataExpandLite.Picture) && battleGameDataExpandLite.Picture.Contains("."))
                                                                            {
                                                                                try
                                                                                {
                                                                                    using (
                                                                                        var picStream =
                                                                                            SeasonBase.Current
                                                                                                .LoadUserFileStream(
                                                                                                    battleGameDataExpandLite
                                                                                                        .Picture))
                                                                                    {
                                                                                        var picBytes =
                                                                                            picStream
                                                                                                .StreamToBytes();
                                                                                        picContent =
                                                                                            Convert.ToBase64String(
                                                                                                picBytes);
                                                                                        picture =
                                                                                            battleGameDataExpandLite
                                                                                                .Picture.Replace(
                                                                                                    "GameDataExpand-",
                                                                                                    "GameDataExpand-Market-");
                                                                                        SeasonBase.Current
                                                                                            .SaveUserFile(
                                                                                                picture,
                                                                                                picBytes);
                                                                                    }
                                                                                }
                                                                                catch (Exception exp)
                                                                                {
                                                                                    // Outside debug mode a failure here is swallowed.
                                                                                    // The upload continues with whatever picture and
                                                                                    // picContent were set before the failure, which is
                                                                                    // empty if reading failed.
                                                                                    if (SeasonBase.Current.DebugMode)
                                                                                    {
                                                                                        throw exp;
                                                                                    }
                                                                                }
                                                                            }
                                                                            // The detail record lists the countries, only the
                                                                            // cities that have an owner, and every general with
                                                                            // the value GetGeneralAtCityData returns. Comments
                                                                            // start empty. It is serialized to JSON text that
                                                                            // goes into the third BinaryDatas slot.
                                                                            expandDir =
                                                                                $"GameDataExpand-Market-{battle}-Detail.jso";
                                                                            var expandDetail2 =
                                                                                new SeasonContracts.ExpandDetail
                                                                                    ()
                                                                                    {
                                                                                        ID =
                                                                                            battle,
                                                                                        DataFileLite =
                                                                                            new SeasonContracts
                                                                                            .DataFileLite
                                                                                            ()
                                                                                            {
                                                                                                CreateTime
                                                                                                    = "",
                                                                                                RefreshTime
                                                                                                    = "",
                                                                                                ServerTime
                                                                                                    = "",
                                                                                                FileNames =
                                                                                                    new string
                                                                                                    [0],
                                                                                                BinaryDatas
                                                                                                    =
                                                                                                    new
                                                                                                        string
                                                                                                        [0]
                                                                                            },
                                                                                        Countries =
                                                                                            SeasonContracts
                                                                                            .CommonTools
                                                                                            .NullToEmptyList
                                                                                            (
                                                                                                GameManager
                                                                                                    .Session
                                                                                                    .Singleton
                                                                                                    .GameDataExpand
                                                                                                    .CountryList
                                                                                                    .Select(
                                                                                                        co =>
                                                                                                        new
                                                                                                            SeasonContracts
                                                                                                            .
                                                                                                            DetailItem
                                                                                                            ()
                                                                                                            {
                                                                                                                ID
                                                                                                                    =
                                                                                                                    co
                                                                                                                        .
                                                                                                                        CountryName,
                                                                                                                Name
                                                                                                                    =
                                                                                                                    co
                                                                                                                        .
                                                                                                                        CountryName2,
                                                                                                                Desc
                                                                                                                    =
                                                                                                                    co
                                                                                                                        .
                                                                                                                        OwnerFlag
                                                                                                            })),
                                                                                        CityDatas =
                                                                                            SeasonContracts
                                                                                            .CommonTools
                                                                                            .NullToEmptyList
                                                                                            (
                                                                                                SeasonContracts
                                                                                                    .CommonTools
                                                                                                    .NullToEmptyList(
                                                                                                        GameManager
                                                                                                            .Session
                                                                                                            .Singleton
                                                                                                            .GameDataExpand
                                                                                                            .CityDataList
                                                                                                            .
                                                                                                            Where(
                                                                                                                ci =>
                                                                                                                !string
                                                                                                                    .
                                                                                                                    IsNullOrEmpty
                                                                                                                    (
                                                                                                                        ci
                                                                                                                            .
                                                                                                                            Owner)))
                                                                                                    .Select(
                                                                                                        ci =>
                                                                                                        new
                                                                                                            SeasonContracts
                                                                                                            .
                                                                                                            DetailItem
                                                                                                            ()
                                                                                                            {
                                                                                                                ID
                                                                                                                    =
                                                                                                                    ci
                                                                                                                        .
                                                                                                                        Name,
                                                                                                                Name
                                                                                                                    =
                                                                                                                    ci
                                                                                                                        .
                                                                                                                        ViewName,
                                                                                                                Desc
                                                                                                                    =
                                                                                                                    ci
                                                                                                                        .
                                                                                                                        Owner
                                                                                                            })),
                                                                                        Generals =
                                                                                            SeasonContracts
                                                                                            .CommonTools
                                                                                            .NullToEmptyList
                                                                                            (
                                                                                                GameManager
                                                                                                    .Session
                                                                                                    .Singleton
                                                                                                    .GameDataExpand
                                                                                                    .GeneralList
                                                                                                    .Select(
                    ge => new SeasonContracts.DetailItem()
                          {
                              ID = ge.English,
                              Name = ge.Name,
                              Desc = 
                              SanguoSeason.GameObjects.GameDataManager.GeneralManager.GetGeneralAtCityData(ge.English)
                          })),
                                                                                        Comments =
                                                                                            new List
                                                                                            <SeasonContracts.
                                                                                            DetailItem>()
                                                                                    };
                                                                            expandDetail = SimpleSerializer
                                                                                .SerializeJson
                                                                                <SeasonContracts.
                                                                                ExpandDetail>(
                                                                                expandDetail2);

                                                                            // The zip holds the Market expand file plus the
                                                                            // avatar files; Union also removes duplicate names.
                                                                            var files =
                                                                                new string[] { expandFile }.
                                                                                    Union(
                                                                                        SeasonContracts.
                                                                                            CommonTools.
                                                                                            NullToEmptyArray
                                                                                            (pics)).ToArray();
                                                                            marketMessage = "StartZipping";
                                                                            // extendLength becomes ZipFile's result divided by
                                                                            // 1024 and passed through Convert.ToInt32; a result
                                                                            // of 5120 gives 5.
                                                                            extendLength =
                                                                                Convert.ToInt32(SeasonTools.
                                                                                                    ZipFile(
                                                                                                        expandZipFileName,
                                                                                                        files) /
                                                                                                1024);
                                                                        }
                                                                        else
                                                                        {
                                                                            // Metadata-only path: no zip is built, and the
                                                                            // request is always sent as an update.
                                                                            status = "Update";
                                                                            marketMessage = "StartSaving";
                                                                        }
                                                                        // Every request is sent as a Market carrying the
                                                                        // user identity, the status and a list with this one
                                                                        // entry.
                                                                        var market = new SeasonContracts.Market()
                                                                        {
                                                                            UserIdentity =
                                                                        GameManager.Session.GameUser.UserIdentity,
                                                                            MarketStatus = status,
                                                                            ExpandList =
                                                                        new List<SeasonContracts.GameDataExpandLite>()
                                                                        };
                                                                        SeasonContracts.GameDataExpandLite
                                                                            expandCurrentLite = null;
                                                                        // A first upload starts from a clone of the local
                                                                        // summary entry with fresh DataFileLite slots. The
                                                                        // three names (zip, picture, detail) pair with the
                                                                        // contents empty, Base64 picture and detail JSON. An
                                                                        // update clones the server's entry instead.
                                                                        if (status == "Add")
                                                                        {
                                                                            expandCurrentLite =
                                                                        battleGameDataExpandLite.Clone();
                                                                            expandCurrentLite.DataFileLite =
                                                                        new SeasonContracts.DataFileLite
                                                                        {
                                                                            CreateTime = "",
                                                                            RefreshTime = "",
                                                                            ServerTime = "",
                                                                            FileNames =
                                                                        new[] { expandZipFileName, picture, expandDir },
                                                                            BinaryDatas =
                                                                        new[] { "", picContent, expandDetail }
                                                                        };
                                                                        }
                                                                        else
                                                                        {
                                                                            expandCurrentLite =
                                                                        serverExpandLite.Clone();
                                                                        }
                                                                        if (needUploadBasic)
                                                                        {
                                                                            // When files were rebuilt, these values overwrite
                                                                            // whatever the cloned entry held, so an update also
                                                                            // carries the new picture, detail and slots.
                                                                            expandCurrentLite.Picture = picture;
                                                                            expandCurrentLite.Detail = expandDir;
                                                                            expandCurrentLite.DataFileLite.FileNames =
                                                                        new[]
                                                                                            {
                                                                                                expandZipFileName, picture,
                                                                                                expandDir
                                                                                            };
                                                                            expandCurrentLite.DataFileLite.BinaryDatas =
                                                                        new[]
                                                                                            {
                                                                                                "", picContent, expandDetail
                                                                                            };
                                                                        }

                                                                        // The server-side key is "Market-" plus the local
                                                                        // key, for example "Market-42-T". The reply is
                                                                        // searched for the same key.
                                                                        expandCurrentLite.English = "Market-" +
                                                                                                    battle;
                                                                        // Price, version and public status are read from the
                                                                        // form controls when the task runs, not when the
                                                                        // dialog opened.
                                                                        expandCurrentLite.Money =
                                                                                            SeasonContracts.
                                                                                                CommonTools
                                                                                                .
                                                                                                NullToStringTrim(
                                                                                                    tbMoney.Text);
                                                                        expandCurrentLite.Version =
                                                                                            SeasonContracts.
                                                                                                CommonTools
                                                                                                .
                                                                                                NullToStringTrim(
                                                                                                    tbVersion.
                                                                                                        Text);
                                                                        expandCurrentLite.Status =
                                                                                            btMarketPublic.Selected
                                                                                                ? "Open"
                                                                                                : "Closed";
                                                                        // The entry carries the zip size and the current
                                                                        // user's ID and name, whichever path was taken.
                                                                        expandCurrentLite.DataFileLite.ExtendLength =
                                                                                            extendLength;
                                                                        expandCurrentLite.UserID =
                                                                            GameManager.Session.GameUser
                                                                                .UserIdentity.UserID;
                                                                        expandCurrentLite.UserName =
                                                                            GameManager.Session.GameUser
                                                                                .UserIdentity.UserName;
                                                                        market.ExpandList.Add(expandCurrentLite);
                                                                        string expandZipFileContent = "";
                                                                        // The zip's bytes are sent as Base64 only on the
                                                                        // full path; the metadata-only path sends an empty
                                                                        // string.
                                                                        if (needUploadBasic)
                                                                        {
                                                                            marketMessage = "StartUploading";
                                                                            expandZipFileContent = Convert.ToBase64String(
                                                                                SeasonBase.Current.GetUserFile(
                                                                                    expandZipFileName).ToArray());
                                                                        }
                                                                        string err = "";
                                                                        string msg = "";
                                                                        var result2 = SeasonTools.SeasonMessage(
                                                                                market, expandZipFileContent, ref err,
                                                                                ref msg) as SeasonContracts.Market;
                                                                        if (result2 != null)
                                                                        {
                                                                            // A reply replaces serverMarket and reselects
                                                                            // serverExpandLite by its Market key.
                                                                            serverMarket = result2;
                                                                            serverExpandLite =
                                                                                serverMarket.ExpandList.
                                                                                    FirstOrDefault(
                                                                                        ex => ex.English == "Market-" + battle);
                                                                            // The fee is deducted locally only for a first
                                                                            // upload in PayMode.Normal, as a negative AddCredit
                                                                            // of realSilvers; the user data is refreshed either
                                                                            // way.
                                                                            if (status == "Add" && SeasonBase.Current.PayMode == PayMode.Normal)
                                                                            {
                                                                                InAppPaymentBase.Current.AddCredit(0 - realSilvers);
                                                                            }
                                                                            SeasonTools.RefreshGameUser();
                                                                        }
                                                                        else
                                                                        {
                                                                            // A NotEnoughUserCredit error ends the task with
                                                                            // that value in marketMessage, skipping the final
                                                                            // status below.
                                                                            if (err == "NotEnoughUserCredit")
                                                                            {
                                                                                marketMessage = "NotEnoughUserCredit";
                                                                                return;
                                                                            }
                                                                        }
                                                                        // A non-empty msg marks the upload as failed.
                                                                        // Otherwise the success value depends on whether
                                                                        // files were sent: StartUploadSuccess or
                                                                        // StartSaveSuccess.
                                                                        if (!string.IsNullOrEmpty(msg))
                                                                        {
                                                                            marketMessage = "StartUploadingError";
                                                                        }
                                                                        else
                                                                        {
                                                                            if (needUploadBasic)
                                                                            {
                                                                                marketMessage = "StartUploadSuccess";
                                                                            }
                                                                            else
                                                                            {
                                                                                marketMessage = "StartSaveSuccess";
                                                                            }
                                                                        }

                                                                    }
                                                                    catch (Exception exp)
                                                                    {
                                                                        // Appending to the current stage keeps the point of
                                                                        // failure; for example StartZipping becomes
                                                                        // StartZippingError.
                                                                        marketMessage += "Error";
                                                                    }
                                                                }
                                                                ).Start();
                                                            };
                                                        PopUpPanel.Cancelled +=
                                                            (sender1, e1) =>
                                                            {
                                                                if (PopUpPanel != null)
                                                                {
                                                                    PopUpPanel.isExiting = true;
                                                                }
                                                            };
                                                    }
                                                };

            #endregion
            #region btDown

            // btMarketDown serves buying, downloading and refreshing, and starts enabled. Its
            // label, copied into downStatus, decides which of these it does.
            btMarketDown = new ButtonTexture("Share\\Button-Light", "Button-Light", new Vector2(280, 434));
            btMarketDown.ViewText = "下载";
            btMarketDown.ViewTextPos = new Vector2(16, 0);
            btMarketDown.ViewTextColor1 = Color.Black;
            btMarketDown.Enable =  true;
            btMarketDown.OnButtonPress += (sender, e) =>
                                              {
                                                  string downStatus = btMarketDown.ViewText;
                                                  string message = "主公，是否立即从剧本市场" + downStatus + "此自创战役？";
                                                  // When buying an entry that has a price, the
                                                  // question states the price. If the price parses and
                                                  // the credit is lower, a notice replaces the dialog
                                                  // and nothing is bought. A price that does not parse
                                                  // skips the credit check.
                                                  if (downStatus == "购买" && !string.IsNullOrEmpty(serverExpandLite.Money))
                                                  {
                                                      message += "需花费" + serverExpandLite.Money + "银两。";
                                                      int money = 0;
                                                      if (int.TryParse(serverExpandLite.Money, out money))
                                                      {
                                                          var currentCredit = 0;
                                                          int.TryParse(InAppPaymentBase.Current.GetCredit(), out currentCredit);
                                                          if (currentCredit < money)
                                                          {
                                                              message = "主公，当前账户的银两余额不足，请充值后再试。";
                                                              PopUpPanel = new PopUpPanel(ShowScenePicType.YeJianShiBian,
                                                                  new[] { message },
                                                                  new[] { "Civilian" });
                                                              PopUpPanel.clearTempCache = false;
                                                              PopUpPanel.Accepted +=
                                                                  (sender1, e1) =>
                                                                  {
                                                                  };
                                                              return;
                                                          }
                                                      }
                                                  }
                                                  PopUpPanel = new PopUpPanel(ShowScenePicType.YeJianShiBian,
                                                      new[] { message },
                                                      new[] { "Civilian" },
                                                      null,
                                                      new[] { "确认" + downStatus, "以后再说" });
                                                  PopUpPanel.clearTempCache = false;
                                                  PopUpPanel.Accepted +=
                                                      (sender1, e1) =>
                                                      {
                                                          // Buying needs a signed-in user. PurchaseProduct
                                                          // then runs with the BuyBattle action only when the
                                                          // entry's key is not already an owned product; no
                                                          // download starts in this branch.
                                                          if (downStatus == "购买")
                                                          {
                                                              if (GameManager.Session.GameUser == null
                                                          || !GameManager.Session.GameUser.HasUserInfo(true))
                                                              {
                                                                  CoreGame.Current.ScreenManager.AddScreen(
                                                                      new AccountGameScreen());
                                                              }
                                                              else
                                                              {
                                                                  string batt = serverExpandLite.English;
                                                                  if (!InAppPaymentBase.Current.ContainProduct(batt))
                                                                  {
                                                                      InAppPaymentBase.Current.PurchaseProduct(SeasonContracts.GameUserAction.BuyBattle.ToString(), batt, serverExpandLite.Money);
                                                                  }
                                                              }
                                                          }
                                                          else
                                                          {
                                                              // Download or refresh: a GetOne request fetches the
                                                              // current server entry, and the zip it names is
                                                              // downloaded and then unpacked by the task below.
                                                              new SeasonTask(() =>
                                                                  {
                                                                      try
                                                                      {
                                                                          var market = new SeasonContracts.Market()
                                                                              {
                                                                                  UserIdentity =
                                                                      GameManager.Session.GameUser
                                                                          .UserIdentity,
                                                                                  MarketStatus = "GetOne",
                                                                                  ExpandList =
                                                                      new List
                                                                      <SeasonContracts
                                                                          .GameDataExpandLite
                                                                      >()
                                                                              };
                                                                          market.ExpandList.Add(serverExpandLite);
                                                                          string expandZipFileContent = "";
                                                                          marketMessage = "StartRetrieving";
                                                                          string err = "";
                                                                          string msg = "";
                                                                          var result2 = SeasonTools.SeasonMessage(
                                                                                  market,
                                                                                  expandZipFileContent,
                                                                                  ref err,
                                                                                  ref msg) as SeasonContracts.Market;
                                                                          // A null reply or an empty list ends with
                                                                          // StartRetrievingError, and nothing is downloaded.
                                                                          if (result2 == null ||
                                                                              result2.ExpandList == null ||
                                                                              result2.ExpandList.Count == 0)
                                                                          {
                                                                              marketMessage =
                                                                                  "StartRetrievingError";
                                                                          }
                                                                          else
                                                                          {
                                                                              // The first returned entry replaces serverExpandLite
                                                                              // and is kept as downLite, which the local summary
                                                                              // will record.
                                                                              serverExpandLite =
                                                                                  result2.ExpandList.FirstOrDefault();
                                                                              SeasonContracts.GameDataExpandLite
                                                                                  downLite = serverExpandLite;
                                                                              // The download label gives StartDownloading and
                                                                              // other labels StartRefreshing; the same choice
                                                                              // picks the success value after unzipping.
                                                                              marketMessage = downStatus == "购买"
                                                                                                  ? "StartBuying"
                                                                                                  : (downStatus ==
                                                                                                     "下载")
                                                                                                        ? "StartDownloading"
                                                                                                        : "StartRefreshing";
                                                                              // The zip name is the first FileNames slot, matching
                                                                              // the order the upload writes: zip, picture, detail.
                                                                              string zipFile =
                                                                                  serverExpandLite.
                                                                                      DataFileLite.FileNames[0];
                                                                              string ser =
                                                                                  "/Docs/Records/Market/" +
                                                                                  zipFile;
                                                                              // This task is passed to DownloadFile rather than
                                                                              // run here. It unzips, updates the summary and sets
                                                                              // its own status.
                                                                              var task = new SeasonTask(() =>
                                                                                  {
                                                                                      try
                                                                                      {
                                                                                          marketMessage =
                                                                                              "StartUnZipping";
                                                                                          SeasonTools.UnZipFile(
                                                                                              zipFile);
                                                                                          // Any existing entry with the same key is removed
                                                                                          // before downLite is added, so a refresh replaces
                                                                                          // the entry instead of adding a second copy.
                                                                                          SummaryManager
                                                                                              .LocalSummary
                                                                                              .DownBattleList =
                                                                                              SeasonContracts
                                                                                                  .
                                                                                                  CommonTools.
                                                                                                  NullToEmptyList
                                                                                                  (
                                                                                                      SummaryManager
                                                                                                          .
                                                                                                          LocalSummary
                                                                                                          .
                                                                                                          DownBattleList
                                                                                                          .Where(
                                                                                                              ba =>
                                                                                                              ba.
                                                                                                                  English
                                                                                                              !=
                                                                                                              serverExpandLite
                                                                                                                  .
                                                                                                                  English));
                                                                                          SummaryManager
                                                                                              .LocalSummary
                                                                                              .DownBattleList
                                                                                              .Add(downLite);
                                                                                          // The summary is saved before the lists are rebuilt,
                                                                                          // so the rebuilt lists include the downloaded
                                                                                          // battle.
                                                                                          SummaryManager
                                                                                              .SaveLocalSummary();
                                                                                          marketMessage =
                                                                                              downStatus == "购买"
                                                                                                  ? "StartBuyingSuccess"
                                                                                                  : (downStatus ==
                                                                                                     "下载")
                                                                                                        ? "StartDownloadingSuccess"
                                                                                                        : "StartRefreshingSuccess";
                                                                                          RefreshCreateDownList(false);
                                                                                      }
                                                                                      catch (Exception exp)
                                                                                      {
                                                                                          // Any failure in unzipping or saving is reported as
                                                                                          // StartUnZippingError, whichever step failed.
                                                                                          marketMessage =
                                                                                              "StartUnZippingError";
                                                                                      }
                                                                                  });
                                                                              WebTools.DownloadFile(
                                                                                  ser,
                                                                                  zipFile,
                                                                                  task);
                                                                          }
                                                                      }
                                                                      catch (Exception exp)
                                                                      {
                                                                          // An exception appends Error to the current stage;
                                                                          // for example StartRetrieving becomes
                                                                          // StartRetrievingError.
                                                                          marketMessage += "Error";
                                                                      }
                                                                  }).Start();
                                                          }
                                                      };
                                                  PopUpPanel.Cancelled +=
                                                      (sender1, e1) =>
                                                      {
                                                          if (PopUpPanel != null)
                                                          {
                                                              PopUpPanel.isExiting = true;
                                                          }
                                                      };
                                              };

            #endregion

            // btMarketDel starts disabled.
            btMarketDel = new ButtonTexture("Share\\Button-Light", "Button-Light", new Vector2(280, 434));
            btMarketDel.ViewText = "删除";
            btMarketDel.ViewTextPos = new Vector2(16, 0);
            btMarketDel.ViewTextColor1 = Color.Black;
            btMarketDel.Enable =  false;
            btMarketDel.OnButtonPress += (sender, e) =>
            {
                // Deleting from the market needs a signed-in user. Otherwise AccountGameScreen
                // opens and the handler returns before any prompt.
                if (GameManager.Session.GameUser == null
                    || !GameManager.Session.GameUser.HasUserInfo(true))
                {
                    CoreGame.Current.ScreenManager.AddScreen(
                        new AccountGameScreen());
                    return;
                }

                               string message =
                                   $"主公，是否立即从剧本市场删除此自创战役？";
                               PopUpPanel = new PopUpPanel(ShowScenePicType.YeJianShiBian, new[] { message },
                                   new[] { "Civilian" }, null, new[] { "确认删除", "以后再说" });
                               PopUpPanel.Accepted +=
                                   (sender1, e1) =>
                                   {
                                       new SeasonTask(() =>
                                       {
                                           try
                                           {
                                               // The Del request sends a clone of the server entry,
                                               // updated with the form's price, version and public
                                               // flag, and keyed by serverExpandLite.English.
                                               marketMessage = "StartDeleting";
                                               string battle = serverExpandLite.English;
                                               var market =
                                                   new SeasonContracts.Market()
                                                   {
                                                       UserIdentity =
                                                           GameManager.Session.GameUser
                                                               .UserIdentity,
                                                       MarketStatus = "Del",
                                                       ExpandList =
                                                           new List<SeasonContracts.GameDataExpandLite>()
                                                   };
                                               SeasonContracts.GameDataExpandLite
                                                   expandCurrentLite = null;
                                               expandCurrentLite =
                                                   serverExpandLite.Clone();
                                               expandCurrentLite.Money =
                                                   SeasonContracts.CommonTools
                                                                  .NullToStringTrim(
                                                                      tbMoney.Text);
                                               expandCurrentLite.Version =
                                                   SeasonContracts.CommonTools
                                                                  .NullToStringTrim(
                                                                      tbVersion.Text);
                                               expandCurrentLite.Status =
                                                   btMarketPublic.Selected
                                                       ? "Open"
                                                       : "Closed";
                                               market.ExpandList.Add(
                                                   expandCurrentLite);
                                               string[] files =
                                                   expandCurrentLite.DataFileLite.FileNames;
                                               string expandZipFileContent =
                                                   "";
                                               string err = "";
                                               string msg = "";
                                               var result2 =
                                                   SeasonTools.SeasonMessage
                                                       (market, expandZipFileContent, ref err,
                                                           ref msg) as SeasonContracts.Market;
                                               // A reply refreshes serverMarket and
                                               // serverExpandLite. When battleGameDataExpandLite is
                                               // null, which btMarketPublish sets, the view returns
                                               // to the publish list.
                                               if (result2 != null)
                                               {
                                                   serverMarket = result2;
                                                   serverExpandLite =
                                                       serverMarket.ExpandList
                                                           .FirstOrDefault(ex => ex.English == battle);
                                                   if (battleGameDataExpandLite == null)
                                                   {
                                                       ClearSelect();
                                                       marketPublish = true;
                                                       marketMessage = "";
                                                   }
                                               }
                                               else
                                               {
                                                   marketMessage =
                                                       "StartDeletingError";
                                               }
                                               // The msg check runs last and sets the final
                                               // marketMessage.
                                               if (!string.IsNullOrEmpty(msg))
                                               {
                                                   marketMessage =
                                                       "StartDeletingError";
                                               }
                                               else
                                               {
                                                   marketMessage =
                                                       "StartDeletingSuccess";
                                               }
                                           }
                                           catch (Exception exp)
                                           {
                                               marketMessage =
                                                   "StartDeletingError";
                                           }

                                       }).Start();
                                   };
                               PopUpPanel.Cancelled +=
                                   (sender1, e1) =>
                                   {
                                       if (PopUpPanel != null)
                                       {
                                           PopUpPanel.isExiting = true;
                                       }
                                   };
                           };

            #region Search

            // The search box takes Chinese input, starts empty and selects itself when tapped.
            // btSearch calls SearchMarkets(true), the same call btDownload makes.
            tbSearch = new TextBox(TextBoxStyle.Tiny, "");
            tbSearch.TextBoxMode = TextBoxMode.Chinese;
            tbSearch.Text = "";
            tbSearch.OnTextBoxSelected += (sender, e) => tbSearch.Selected = true;
            btSearch = new ButtonTexture("Share\\Button-Light", "Button-Light", Vector2.Zero);
            btSearch.ViewText = "查找";
            btSearch.ViewTextPos = new Vector2(16, 0);
            btSearch.ViewTextColor1 = Color.Black;
            btSearch.OnButtonPress += (sender, e) => SearchMarkets(true);

            #endregion

            #endregion

            // InitPage runs only after every control field above exists; base.LoadContent follows.
            InitPage();

            base.LoadContent();
        }

        #endregion
    }
}
