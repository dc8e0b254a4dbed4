/*
 * Runs a multi-page editor for a custom faction, moving among a fixed set of pages: pick a ruler,
 * list the faction's cities, add cities, choose a capital or flag, then edit one city's sliders,
 * generals and governor. The pageStatus field selects the page, and each button, back press and
 * checkbox handler changes it and rebuilds the checkbox rows for the new page. Update lays those
 * rows out six per page through the paging helper, and Draw renders the same page. Edits go into
 * Session.BattleExtend, where a base city is cloned before it is changed, and are saved when the
 * country page is left or deleted. Rows must be rebuilt after any data change, because their
 * captions are looked up again on every draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using SeasonContracts;
using SanguoSeason.Tools;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels.ContentPanels;


namespace SanguoSeason.GameScreens
{
    /// <summary>
    /// Screen for creating and editing a custom faction: its ruler, cities,
    /// capital, flag and the generals of each city.
    /// </summary>
    class CustomGameScreen : MenuBaseScreen
    {
        #region Fields

        /// <summary>
        /// Current page number, starting at 1. It is static, so every instance of this screen
        /// shares it; LoadContent resets it, and each list builder also resets it when it starts a
        /// new list.
        /// </summary>
        public static int pageid = 1;
        /// <summary>
        /// Written by the paging helper through ref on every read of a paged property. Update
        /// treats pageid == count as the last page, and a count of 0 as an empty list, when it
        /// enables the Down button.
        /// </summary>
        public static int count = 0;
        /// <summary>
        /// Also passed by ref to the paging helper. The code here only hands it over and never
        /// reads it.
        /// </summary>
        public static int page = 0;
        /// <summary>
        /// Decides which rows Update lays out and Draw renders, and which branch the Add, Delete,
        /// Search, Up, Down and back-press handlers take.
        /// </summary>
        private CustomPageStatus pageStatus = CustomPageStatus.SelectNewEmpire;
        /// <summary>
        /// Name of the ruler whose faction is being edited. An empty value means a new faction is
        /// being created, which sends LoadContent to the ruler list instead of the city list.
        /// </summary>
        string Custom;
        /// <summary>
        /// Faction under edit. It is set either by lookup in LoadContent or by
        /// InitEmpireAndCountry, and stays null until a ruler has been chosen.
        /// </summary>
        SanguoSeason.GameObjects.GameDataExpand.Country currentCountry;
        SanguoSeason.GameObjects.GameDataExpand.GeneralData currentEmperor;
        /// <summary>
        /// City opened from the country page. The basic-info sliders and the generals list both
        /// read and write this object.
        /// </summary>
        SanguoSeason.GameObjects.GameDataExpand.CityData currentCityData;
        /// <summary>
        /// Current six-row page of btChecksList. Each read calls the paging helper again and passes
        /// count and page by ref, so a plain read refreshes count; SetupSelectCities relies on this
        /// before it jumps to the last page.
        /// </summary>
        List<SanguoSeason.GamePanels.ButtonTexture> btChecksListPaged
        {
            get { return SanguoSeason.Tools.GenericTools.GetPageList(btChecksList, CustomGameScreen.pageid.ToString(), 6, ref CustomGameScreen.count, ref CustomGameScreen.page); }
        }

        /// <summary>
        /// Same paging over btGenStatusList, using the same pageid. This keeps each general's
        /// status button on the same row as its checkbox.
        /// </summary>
        List<SanguoSeason.GamePanels.ButtonTexture> btGenStatusListPaged
        {
            get { return SanguoSeason.Tools.GenericTools.GetPageList(btGenStatusList, CustomGameScreen.pageid.ToString(), 6, ref CustomGameScreen.count, ref CustomGameScreen.page); }
        }

        SanguoSeason.GamePanels.ButtonTexture btDel;
        SanguoSeason.GamePanels.ButtonTexture btAdd;
        SanguoSeason.GamePanels.ButtonTexture btAvatar;
        SanguoSeason.GamePanels.ButtonTexture btCity;
        SanguoSeason.GamePanels.ButtonTexture btBasic;
        SanguoSeason.GamePanels.ButtonTexture btGenerals;
        SanguoSeason.GamePanels.TextBox tbCityName;
        SanguoSeason.GamePanels.ButtonTexture tbSatrap;
        /// <summary>
        /// The four sliders show and edit the current city's money, food, troops and standing on
        /// the basic-info page.
        /// </summary>
        SanguoSeason.GamePanels.NumericSetTexture nstMoney;
        SanguoSeason.GamePanels.NumericSetTexture nstProvender;
        SanguoSeason.GamePanels.NumericSetTexture nstSoldiers;
        SanguoSeason.GamePanels.NumericSetTexture nstCredit;
        SanguoSeason.GamePanels.TextBox tbSearch;
        SanguoSeason.GamePanels.ButtonTexture btSearch;
        /// <summary>
        /// Anchor for the ruler name. The flag and capital buttons are placed from its X, and it
        /// moves with the resolution in SetPosition.
        /// </summary>
        Vector2 posXing;
        /// <summary>
        /// Offset added to the slider, city-name and governor positions, so the whole basic-info
        /// panel moves as one block.
        /// </summary>
        Vector2 backPos;
        Vector2 Position;
        /// <summary>
        /// One animated flag per flag texture key. They are built once in LoadContent and reused
        /// for both the flag list and the side panel.
        /// </summary>
        Dictionary<string, AnimatedTexture> flagTextures;
        Dictionary<string, TextureRecs> flagRecs;
        SanguoSeason.GamePanels.ButtonTexture btFlag;
        SanguoSeason.GamePanels.ButtonTexture btCapital;
        float tranAlpha = 0f;
        SanguoSeason.GamePanels.TextBox tbDesc;
        SanguoSeason.GamePanels.ButtonTexture btUp;
        SanguoSeason.GamePanels.ButtonTexture btDown;
        /// <summary>
        /// Checkbox rows for the current page; each row's ID holds a general, city or flag key.
        /// Every page builder replaces this list with a new one.
        /// </summary>
        List<SanguoSeason.GamePanels.ButtonTexture> btChecksList;
        /// <summary>
        /// Status buttons kept parallel to btChecksList, one per general row, and built only by
        /// OpenGenerals.
        /// </summary>
        List<SanguoSeason.GamePanels.ButtonTexture> btGenStatusList;
        public ChoosePhotoPanel choosePhoto;
        /// <summary>
        /// Enabled battles that are free or whose purchase package is owned. The general picker
        /// uses them to unlock generals by year.
        /// </summary>
        List<Battle> ownBattles;
        /// <summary>
        /// Enabled battles left out of ownBattles. They supply the package title shown on a locked
        /// general.
        /// </summary>
        List<Battle> notOwnBattles;
        #endregion
        /// <summary>
        /// Returns the first GeneralGameScreen in the screen manager's list, or null if there is
        /// none; the result is cast to that type.
        /// </summary>
        public static GeneralGameScreen Current
        {
            get { return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is GeneralGameScreen) as GeneralGameScreen; }
        }
        string genDesc = "";
        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public CustomGameScreen(string custom)
            : base()
        {
            // Background board and its tint, which this screen sets for its base class.
            whiteBoard = "MainMenu\\ChiBiZhiZhan";
            whiteBoardColor = Color.White * 0.6f;
            // The top and bottom bars, review and account views are shown only when the product
            // setting differs from the one constant checked here.
            if (SeasonBase.Product == "CreatorsSeason")
            {
                this.viewTopBottom = false;
            }
            else
            {
                this.viewTopBottom = true;
                ViewReview = true;
                ViewAccount = true;
            }
            this.Custom = custom;

            // The argument passed here is true, while the mid-edit calls in this file pass false
            // after adding a city to BattleExtend.
            Session.UnionCityList(true);
            GamePay gamePay = null;
            // A battle counts as owned when it is enabled and has no package, or when the payment
            // layer reports its package as contained; gamePay is only a ref slot for that call.
            ownBattles = Session.GameData.BattleList.Where(ba => ba.Enable && (string.IsNullOrEmpty(ba.Package) || InAppPaymentBase.Current.ContainProduct(ba.Package, ref gamePay))).NullToEmptyList();
            // Enabled battles that are not owned, so together with ownBattles it splits the
            // enabled battles into two lists with no overlap.
            notOwnBattles = Session.GameData.BattleList.Where(ba => ba.Enable && !ownBattles.Contains(ba)).NullToEmptyList();


            // Back acts as "go up one level": each page returns to its parent, and the two top
            // pages close the screen.
            OnBackPressParent += (sender, e) =>
                {
                    // Clears the flag, capital and search selection first, so no toggle stays on
                    // in the page that is entered next.
                    this.UnSelectAll();
                    // On the ruler picker nothing has been created yet, so the screen just closes.
                    if (pageStatus == CustomPageStatus.SelectNewEmpire)
                        this.ExitScreen();
                    else if (pageStatus == CustomPageStatus.EditCountryCities)
                    {
                        // Leaving the country page completes the faction: a capital, the ruler's
                        // presence in a city, a flag and the ruler's rank are filled in before
                        // saving.
                        var cityDataList = Session.AllCityDataList.NullToEmptyList().Where(ci => ci.Owner == currentCountry.Emperor).NullToEmptyList();
                        if (cityDataList.Count > 0)//确定有选中城市
                        {
                            // Example: if the faction owns cities A and B in that order and has no
                            // capital, A becomes the capital.
                            if (string.IsNullOrEmpty(currentCountry.Capital))//如果城池没填，自动从第一个城池开始
                                currentCountry.Capital = cityDataList.First().Name;

                            // Finds an owned city whose comma-separated Generals list names the
                            // ruler. If none does, the ruler is placed in the capital.
                            var city = cityDataList.FirstOrDefault(ci => ci.Generals.NullToString().Split(',').RemoveEmptyEntry().Contains(currentCountry.Emperor));
                            if (city == null)
                            {
                                // AddOneGenToCity first takes the ruler out of any other city that
                                // lists him, then adds him here.
                                var capital = Session.AllCityDataList.FirstOrDefault(ci => ci.Name == currentCountry.Capital);
                                if (capital != null)
                                    AddOneGenToCity(capital, currentCountry.Emperor);

                                // If the capital is still only base data, it is registered in
                                // BattleExtend so the change is kept when saved.
                                if (Session.BattleExtend.CityDataList.FirstOrDefault(cit => cit.Name == capital.Name) == null)
                                {
                                    Session.BattleExtend.CityDataList.Add(capital);
                                    Session.UnionCityList(false);
                                }
                            }

                            // A faction without a flag gets one key picked at random from the city
                            // flag textures.
                            if (string.IsNullOrEmpty(currentCountry.OwnerFlag))
                            {
                                this.flagRecs = TextureRecsManager.FindTextureRectangles(Session.TextureRecs, "MainGame\\Flag-City");
                                currentCountry.OwnerFlag = flagRecs.NullToEmptyList().GetRandomList(1).FirstOrDefault().Key;
                            }

                            // The rank is written only when the ruler is in the expanded general
                            // list; if not, no rank is set.
                            var gen = Session.Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(g => g.Name == currentCountry.Emperor);
                            if (gen != null)
                                gen.Degree = DegreeType.Emperor.ToString();
                        }
                        // Saving and refreshing the battle screen's avatar list run even when the
                        // faction owns no city.
                        Session.SaveBattleExtend(true);

                        BattleGameScreen.Current.SetAvatarsList(this.Custom);
                        this.ExitScreen();
                    }
                    else if (pageStatus == CustomPageStatus.SelectCustomCity)
                    {
                        // Leaving city selection, capital selection or flag selection without a
                        // choice returns to the country page and rebuilds its rows.
                        pageStatus = CustomPageStatus.EditCountryCities;
                        this.InitCountryValue();
                    }
                    else if (pageStatus == CustomPageStatus.SelectCapital)
                    {
                        pageStatus = CustomPageStatus.EditCountryCities;
                        this.InitCountryValue();
                    }
                    else if (pageStatus == CustomPageStatus.SelectFlag)
                    {
                        pageStatus = CustomPageStatus.EditCountryCities;
                        this.InitCountryValue();
                    }
                    else if (pageStatus == CustomPageStatus.EditCityBasic)
                    {
                        // Renaming is stored only when the box text differs from the city's
                        // current display name, so Title is left alone if the name was not
                        // changed.
                        if (tbCityName.ViewText != currentCityData.ViewName)
                            currentCityData.Title = tbCityName.ViewText;

                        pageStatus = CustomPageStatus.EditCountryCities;
                        InitCountryValue();
                    }
                    else if (pageStatus == CustomPageStatus.EditCityGenerals)
                    {
                        if (tbCityName.ViewText != currentCityData.ViewName)
                            currentCityData.Title = tbCityName.ViewText;

                        pageStatus = CustomPageStatus.EditCountryCities;
                        InitCountryValue();
                    }
                    else if (pageStatus == CustomPageStatus.SelectCityGenerals)
                    {
                        // Leaving the general picker reopens the city's general list with reOpen
                        // set, which resets paging to page 1.
                        this.OpenGenerals(CustomPageStatus.EditCityGenerals, true);
                    }
                    else if (pageStatus == CustomPageStatus.SelectCitySatrap)
                    {
                        // Leaving the governor picker returns to the basic tab and restores the
                        // tab selection flags that OpenGenerals changed.
                        pageStatus = CustomPageStatus.EditCityBasic;
                        tbSatrap.Selected = false;
                        btBasic.Selected = true;
                        btGenerals.Selected = false;
                    }

                };
        }

        /// <summary>
        /// Makes sure a faction exists for the chosen ruler and sets the page title. It throws when
        /// no ruler is set. A new faction takes the ruler's name and display name, a start year of
        /// 203 and a budget of 500, and is inserted at index 0 of BattleExtend.CountryList.
        /// </summary>
        private void InitEmpireAndCountry()
        {
            if (currentEmperor == null)
                throw new Exception("gen is Null!");

            if (currentEmperor != null && currentCountry == null)
            {
                this.seasonTitle = "新增势力";
                currentCountry = new Country()
                {
                    CountryName = currentEmperor.Name,
                    CountryName2 = currentEmperor.ViewName,
                    Emperor = currentEmperor.Name,
                    Capital = "",
                    StartYear = 203,
                    Budget = 500
                };

                Session.BattleExtend.CountryList.Insert(0, currentCountry);
            }
            else
            {
                this.seasonTitle = "编辑势力";
            }
        }
        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // Filled by ContainProduct through ref, and read by the pop-up for the package title.
            GamePay gamePay = null;

            #region Pop Up Panel
            // Unless the product setting matches the one constant, the editor needs the
            // "CustomGen" purchase. Without it a pop-up covers the screen, and Update feeds input
            // only to that pop-up.
            if (SeasonBase.Product != "CreatorsSeason" && !InAppPaymentBase.Current.ContainProduct("CustomGen", ref gamePay))
            {
                string[] lines = new string[] { string.Format("主公，开启此功能需要开启『{0}』项，是否现在前往？", gamePay.Title) };
                var btText = new string[] { "确定前往", "取消返回" };
                var pnl = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, lines, new string[] { "Navy Commander" }, null, btText);
                pnl.Accepted += (sender1, e1) =>
                {
                    pnl.isExiting = true;
                    // Accepting opens SeasonGameScreen after the pop-up has finished exiting. When
                    // that screen closes, ownership is checked again and this screen exits if the
                    // purchase is still missing.
                    pnl.AfterExiting += (sender0, e0) =>
                    {
                        var screen = new SeasonGameScreen();
                        screen.AfterExiting += (sender2, e2) =>
                        {
                            if (!InAppPaymentBase.Current.ContainProduct("CustomGen", ref gamePay))
                            {
                                this.ExitScreen();
                            }
                        };
                        CoreGame.Current.ScreenManager.AddScreen(screen);
                    };
                };
                // Cancelling closes this screen, but only after the pop-up's exit finishes.
                pnl.Cancelled += (sender1, e1) =>
                {
                    pnl.isExiting = true;
                    pnl.AfterExiting += (sender2, e2) =>
                        {
                            this.ExitScreen();
                        };
                };
                pnl.menuBase = this;
                this.PopUpPanel = pnl;
            }
            #endregion

            #region Init Control
            this.btAvatar = new ButtonTexture("MainMenu\\AvatarSelect", "AvatarSelect", Vector2.Zero, null);
            this.btAvatar.ID = "Custom";
            this.btAvatar.OnButtonPress += (sender, e) =>
            {
            };

            this.btAdd = new ButtonTexture("Share\\Button-Light", "Button-Light", Vector2.Zero);
            this.btAdd.ViewText = "添加";
            this.btAdd.ViewTextPos = new Vector2(16, 0);
            this.btAdd.ViewTextColor1 = Color.Black;
            // Add depends on the page: on the country page it opens the list of unowned cities,
            // and on the city generals page it opens the picker of unplaced generals.
            this.btAdd.OnButtonPress += (sender, e) =>
            {
                if (pageStatus == CustomPageStatus.EditCountryCities)
                {
                    this.seasonTitle = "加入城池";
                    SetupSelectCities();
                }
                else if (pageStatus == CustomPageStatus.EditCityGenerals)
                {
                    // In the SelectCityGenerals branch OpenGenerals resets paging itself, so the
                    // false passed here does not change what it builds.
                    this.OpenGenerals(CustomPageStatus.SelectCityGenerals, false);
                }
            };
            this.btDel = new ButtonTexture("Share\\Button-Light", "Button-Light", Vector2.Zero);
            this.btDel.ViewText = "删除";
            this.btDel.ViewTextPos = new Vector2(16, 0);
            this.btDel.ViewTextColor1 = Color.Black;
            // Delete always asks first. The question shown, and the action taken on accept, depend
            // on the page at the moment the dialog is accepted.
            this.btDel.OnButtonPress += (sender, e) =>
                {
                    string[] lines = null;
                    if (pageStatus == CustomPageStatus.EditCountryCities)
                        lines = new string[] { "将军，是否移除此自定义势力？" };
                    else if (pageStatus == CustomPageStatus.EditCityBasic)
                        lines = new string[] { "将军，是否移除此自定义城池？" };
                    else if (pageStatus == CustomPageStatus.EditCityGenerals)
                        lines = new string[] { "将军，是否将选中武将从此城移除？" };

                    var btText = new string[] { "确定移除", "取消返回" };

                    var pnl = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, lines, new string[] { "Navy Commander" }, null, btText);
                    pnl.Accepted += (sender0, e0) =>
                        {
                            // Deleting the faction restores each BattleExtend city it owns, then
                            // removes the faction, saves, refreshes the battle screen's avatar
                            // list and exits.
                            if (pageStatus == CustomPageStatus.EditCountryCities)
                            {
                                var cityDataList = Session.BattleExtend.CityDataList.NullToEmptyList().Where(ci => ci.Owner == currentCountry.Emperor).NullToEmptyList();
                                foreach (var city in cityDataList)
                                {
                                    Session.RestoreOneCity(city.Name, currentCountry);
                                }
                                Session.BattleExtend.CountryList.Remove(currentCountry);
                                Session.SaveBattleExtend(true);
                                BattleGameScreen.Current.SetAvatarsList(this.Custom);
                                this.ExitScreen();
                            }
                            else if (pageStatus == CustomPageStatus.EditCityBasic)
                            {
                                // Clearing Owner before RestoreOneCity makes the city leave the
                                // faction's list when InitCountryValue filters on Owner.
                                currentCityData.Owner = "";
                                Session.RestoreOneCity(currentCityData.Name, currentCountry);
                                this.InitCountryValue();
                                pageStatus = CustomPageStatus.EditCountryCities;
                            }
                            else if (pageStatus == CustomPageStatus.EditCityGenerals)
                            {
                                // Only the rows ticked on the generals page are restored. The list
                                // is then rebuilt so the restored generals disappear from it.
                                foreach (var bt in this.btChecksList.Where(bt => bt.Selected).NullToEmptyList())
                                {
                                    Session.RestoreOneGeneral(bt.ID);
                                }
                                this.OpenGenerals(CustomPageStatus.EditCityGenerals, true);
                            }

                            pnl.isExiting = true;
                        };

                    pnl.Cancelled += (sender0, e0) =>
                        {
                            pnl.isExiting = true;
                        };
                    pnl.menuBase = this;
                    this.PopUpPanel = pnl;
                };


            this.btSearch = new ButtonTexture("Share\\Button-Light", "Button-Light", Vector2.Zero);
            this.btSearch.ViewText = "查找";
            this.btSearch.ViewTextPos = new Vector2(16, 0);
            this.btSearch.ViewTextColor1 = Color.Black;
            // Search reruns the builder of the current page, and each builder reads tbSearch
            // itself. The flag list ignores the text, and the basic-info page has no branch here.
            this.btSearch.OnButtonPress += (sender, e) =>
            {
                if (pageStatus == CustomPageStatus.SelectNewEmpire)
                {
                    SetUpGeneralExts(this.tbSearch.Text.NullToStringTrim());
                }
                else if (pageStatus == CustomPageStatus.EditCountryCities)
                {
                    InitCountryValue();
                }
                else if (pageStatus == CustomPageStatus.SelectCustomCity)
                {
                    SetupSelectCities();
                }
                else if (pageStatus == CustomPageStatus.SelectCapital)
                {
                    InitCountryValue();
                }
                else if (pageStatus == CustomPageStatus.SelectFlag)
                {
                    SetUpFlags();
                }
                else if (pageStatus == CustomPageStatus.EditCityGenerals)
                {
                    this.OpenGenerals(CustomPageStatus.EditCityGenerals, true);
                }
                else if (pageStatus == CustomPageStatus.SelectCityGenerals)
                {
                    this.OpenGenerals(CustomPageStatus.SelectCityGenerals, true);
                }
                else if (pageStatus == CustomPageStatus.SelectCitySatrap)
                {
                    this.OpenGenerals(CustomPageStatus.SelectCitySatrap, true);
                }
            };

            // The construction positions of the two tabs are only initial values; SetPosition
            // overwrites both for the current resolution.
            this.btBasic = new ButtonTexture("Share\\Button", "Button", new Vector2(127, 148))
            {
                ViewText = "基本信息",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black
            };
            this.btBasic.Selected = true;
            // Moves to the basic-info page without rebuilding anything; the sliders already hold
            // currentCityData's values.
            this.btBasic.OnButtonPress += (sender, e) =>
            {
                tbCityName.Selected = false;
                btGenerals.Selected = false;
                btBasic.Selected = true;
                ClearEvent();

                pageStatus = CustomPageStatus.EditCityBasic;
            };
            this.btGenerals = new ButtonTexture("Share\\Button", "Button", new Vector2(403, 148))
            {
                ViewText = "武将列表",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black
            };
            // Switching to the generals tab rebuilds that city's general list from page 1.
            this.btGenerals.OnButtonPress += (sender, e) =>
            {
                tbCityName.Selected = false;
                btBasic.Selected = false;
                btGenerals.Selected = true;
                ClearEvent();
                this.OpenGenerals(CustomPageStatus.EditCityGenerals, true);
            };

            this.tbCityName = new TextBox(TextBoxStyle.Plus, "")
            {
                TextBoxMode = TextBoxMode.Chinese
            };
            this.tbCityName.Text = "";
            this.tbCityName.OnButtonPress += (sender, e) =>
                {
                    // Pressing the name box loads the city's current display name, so editing
                    // starts from that text.
                    tbCityName.Text = currentCityData.ViewName;
                };
            this.tbCityName.CheckTextValid += (sender, e) =>
                {
                };

            this.tbSatrap = new ButtonTexture("MainMenu\\TextBox-Plus", "TextBox-Plus", Vector2.Zero);
            // The governor field works as a toggle: pressing it while unselected opens the picker
            // of generals the city owns, and the selection flag is flipped afterwards either way.
            this.tbSatrap.OnButtonPress += (sender, e) =>
                {
                    tbCityName.Selected = false;
                    SanguoSeason.GamePanels.ButtonTexture b = (SanguoSeason.GamePanels.ButtonTexture)sender;
                    if (!b.Selected)
                    {
                        OpenGenerals(CustomPageStatus.SelectCitySatrap, true);
                    }
                    b.Selected = !b.Selected;
                };

            // Every slider shares one offset of (60,0)+(28,y). Example: credit sits at
            // (32,230)+(88,23) = (120,253), and the slider positions are later drawn relative to
            // backPos.
            this.nstCredit = new NumericSetTexture(0, 100, 100, 50, new Vector2(32, 230) + new Vector2(60, 0) + new Vector2(28, 23), true)
                {
                    DisNumber = false,
                    DisNumberText = false,
                    ViewText = "民望"
                };
            // Troops take 2000 as their upper figure, which matches the clamp in InitCityValue;
            // money and food use 5000 the same way.
            this.nstSoldiers = new NumericSetTexture(0, 2000, 2000, 500, new Vector2(32, 275) + new Vector2(60, 0) + new Vector2(28, 26), true)
                {
                    DisNumber = false,
                    DisNumberText = false,
                    ViewText = "兵员"
                };
            this.nstMoney = new NumericSetTexture(0, 5000, 5000, 2500, new Vector2(32, 320) + new Vector2(60, 0) + new Vector2(28, 29), true)
                {
                    DisNumber = false,
                    DisNumberText = false,
                    ViewText = "金钱"
                };
            this.nstProvender = new NumericSetTexture(0, 5000, 5000, 2500, new Vector2(32, 365) + new Vector2(60, 0) + new Vector2(28, 32), true)
                {
                    DisNumber = false,
                    DisNumberText = false,
                    ViewText = "粮草"
                };
            this.tbSearch = new TextBox(TextBoxStyle.Tiny, "")
            {
                TextBoxMode = TextBoxMode.Chinese
            };
            this.tbSearch.Text = "";
            this.tbSearch.OnTextBoxSelected += (sender, e) =>
            {
                this.tbSearch.Selected = true;
            };

            this.btUp = new ButtonTexture("Share\\UpAndDown", "Up", new Vector2(510, 434)) { Enable = false };
            // On every list page Up and Down only move pageid, and Update disables them at the
            // first and last page. The basic-info page is the only page sent to SetBasicUpDown
            // instead.
            this.btUp.OnButtonPress += (sender, e) =>
            {
                if (pageStatus == CustomPageStatus.SelectNewEmpire
                    || pageStatus == CustomPageStatus.EditCountryCities
                    || pageStatus == CustomPageStatus.SelectCustomCity
                    || pageStatus == CustomPageStatus.SelectFlag
                    || pageStatus == CustomPageStatus.SelectCapital
                    || pageStatus == CustomPageStatus.EditCityGenerals
                    || pageStatus == CustomPageStatus.SelectCityGenerals
                    || pageStatus == CustomPageStatus.SelectCitySatrap)
                {
                    pageid--;
                }
                else
                {
                    SetBasicUpDown(true);
                }
            };
            this.btDown = new ButtonTexture("Share\\UpAndDown", "Down", new Vector2(620, 434)) { Enable = false };
            this.btDown.OnButtonPress += (sender, e) =>
            {
                if (pageStatus == CustomPageStatus.SelectNewEmpire
                    || pageStatus == CustomPageStatus.EditCountryCities
                    || pageStatus == CustomPageStatus.SelectCustomCity
                    || pageStatus == CustomPageStatus.SelectFlag
                    || pageStatus == CustomPageStatus.SelectCapital
                    || pageStatus == CustomPageStatus.EditCityGenerals
                    || pageStatus == CustomPageStatus.SelectCityGenerals
                    || pageStatus == CustomPageStatus.SelectCitySatrap)
                {
                    pageid++;
                }
                else
                {
                    SetBasicUpDown(false);
                }
            };
            this.btFlag = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            // Toggle: selecting it clears the capital and search selection and then keeps itself
            // selected. Selected opens the flag list; unselected returns to the country page.
            this.btFlag.OnButtonPress += (sender, e) =>
            {
                var b = (SanguoSeason.GamePanels.ButtonTexture)sender;
                b.Selected = !b.Selected;
                if (b.Selected)
                {
                    UnSelectAll();
                    b.Selected = true;
                }

                if (b.Selected)
                {
                    this.SetUpFlags();
                }
                else
                {
                    pageStatus = CustomPageStatus.EditCountryCities;
                    this.InitCountryValue();
                }
            };
            this.btCapital = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            // Same toggle for the capital. While it is selected, the country page rows act as a
            // capital chooser: InitCountryValue pre-ticks the current capital, and a press sets
            // the capital instead of opening the city.
            this.btCapital.OnButtonPress += (sender, e) =>
            {
                var b = (SanguoSeason.GamePanels.ButtonTexture)sender;
                b.Selected = !b.Selected;
                if (b.Selected)
                {
                    UnSelectAll();
                    b.Selected = true;
                }

                if (b.Selected)
                {
                    this.pageStatus = CustomPageStatus.SelectCapital;
                    this.btCapital.Selected = true;
                    this.InitCountryValue();
                }
                else
                {
                    pageStatus = CustomPageStatus.EditCountryCities;
                    this.InitCountryValue();
                }
            };


            #region Flag Init
            // Builds one animated flag per key found under the city flag texture sheet; TextHigh
            // and TextPos control the letter drawn on the flag.
            this.flagRecs = TextureRecsManager.FindTextureRectangles(Session.TextureRecs, "MainGame\\Flag-City");
            flagTextures = new Dictionary<string, AnimatedTexture>();
            foreach (var flagRec in this.flagRecs)
            {
                var at = new AnimatedTexture("MainGame\\Flag-City", flagRec.Key, null, true, 5) { TextHigh = new int[] { 5, 4, 3, 4 }, TextPos = new Vector2(11, 0) };
                flagTextures.Add(flagRec.Key, at as AnimatedTexture);
            }
            #endregion

            #region Is New Or Old
            // The paging fields are static, so they are reset here; without this a new instance
            // would start on the previous instance's page.
            pageid = 1;
            count = 0;
            // An empty name starts at the ruler picker. Otherwise the ruler, its base general and
            // its faction are looked up by that name, and InitEmpireAndCountry creates the faction
            // if none matched.
            if (string.IsNullOrEmpty(this.Custom))
            {
                pageStatus = CustomPageStatus.SelectNewEmpire;
                this.SetUpGeneralExts("");
            }
            else
            {
                pageStatus = CustomPageStatus.EditCountryCities;
                currentEmperor = Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == this.Custom);
                currentEmperor.General = Session.AllGeneralList.FirstOrDefault(g => g.English == this.Custom);
                currentCountry = Session.AllCountryList.FirstOrDefault(co => co.CountryName == this.Custom);

                InitEmpireAndCountry();
                InitCountryValue();
            }
            #endregion
            #endregion

            base.LoadContent();
        }

        /// <summary>
        /// Builds one checkbox per flag key and pre-ticks the faction's current flag. Pressing a
        /// flag writes it to the faction whose Emperor matches and returns to the country page.
        /// pageid is reset here, but count is not.
        /// </summary>
        private void SetUpFlags()
        {
            pageStatus = CustomPageStatus.SelectFlag;
            pageid = 1;
            this.btChecksList = new List<ButtonTexture>();
            foreach (var flag in this.flagRecs)
            {
                var cb = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
                cb.ID = flag.Key;

                // Pre-ticking happens only when the faction already has a flag.
                if (!string.IsNullOrEmpty(currentCountry.OwnerFlag) && cb.ID == currentCountry.OwnerFlag)
                    cb.Selected = true;

                cb.OnButtonPress += (sender0, e0) =>
                {
                    string id = ((ButtonTexture)sender0).ID;
                    var country = Session.AllCountryList.FirstOrDefault(co => co.Emperor == currentCountry.Emperor);
                    if (country != null)
                    {
                        country.OwnerFlag = id;
                    }
                    this.ClearEvent();
                    btFlag.Selected = false;
                    pageStatus = CustomPageStatus.EditCountryCities;
                    InitCountryValue();
                };

                this.btChecksList.Add(cb);
            }
        }

        /// <summary>
        /// Lists every city with an empty Owner whose display name contains the trimmed search
        /// text; an empty search lists all of them. Paging restarts at page 1.
        /// </summary>
        private void SetupSelectCities()
        {
            pageStatus = CustomPageStatus.SelectCustomCity;
            pageid = 1;
            count = 0;
            this.btChecksList = new List<ButtonTexture>();
            foreach (var city in Session.AllCityDataList.Where(ci => string.IsNullOrEmpty(ci.Owner) && (string.IsNullOrEmpty(this.tbSearch.Text.NullToStringTrim()) || ci.ViewName.Contains(this.tbSearch.Text.NullToStringTrim()))).NullToEmptyList())
            {
                var cb = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
                cb.ID = city.Name;

                cb.OnButtonPress += (sender0, e0) =>
                {
                    this.ClearEvent();
                    pageStatus = CustomPageStatus.EditCountryCities;
                    string id = ((ButtonTexture)sender0).ID;
                    // A base city is cloned into BattleExtend on first use, so the owner written
                    // below goes to the extension copy.
                    var cityData = Session.BattleExtend.CityDataList.FirstOrDefault(cit => cit.Name == id);
                    if (cityData == null)
                    {
                        cityData = Session.AllCityDataList.FirstOrDefault(c => c.Name == id).Clone();
                        Session.BattleExtend.CityDataList.Add(cityData);
                        Session.UnionCityList(false);
                    }

                    currentCityData = cityData;
                    // Taking a city sets its owner to the ruler and empties OwnGenerals.
                    currentCityData.Owner = currentEmperor.Name;
                    currentCityData.OwnGenerals = "";
                    if (Session.BattleExtend.CityDataList.FirstOrDefault(cit => cit.Name == currentCityData.Name) == null)
                    {
                        Session.BattleExtend.CityDataList.Add(currentCityData);
                        Session.UnionCityList(false);
                    }
                    // The country rows are rebuilt first, so the following read of the paged
                    // property recomputes count for the new list. pageid is then set to that
                    // count, which Update treats as the last page.
                    this.InitCountryValue();
                    var list = this.btChecksListPaged;
                    pageid = count;
                };
                this.btChecksList.Add(cb);
            }
        }

        private bool CheckTextsValid()
        {
            return true;
        }

        /// <summary>
        /// Shows a one-line message; accepting it presses the generals tab once the pop-up has
        /// finished exiting.
        /// </summary>
        private void PopUpPanelCommon(string text)
        {

            var lines = new string[] { text };
            var pnl = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, lines, new string[] { "Navy Commander" }, null, null);
            pnl.Accepted += (sender0, e0) =>
                {
                    pnl.isExiting = true;
                    pnl.AfterExiting += (sender1, e1) =>
                        {
                            btGenerals.PressButton();
                        };
                };
            pnl.Cancelled += (sender0, e0) =>
                {
                    pnl.isExiting = true;

                };
            pnl.menuBase = this;
            this.PopUpPanel = pnl;
        }

        /// <summary>
        /// Clears the flag, capital and search selection together, so at most one of these stays
        /// selected after a toggle reselects itself.
        /// </summary>
        private void UnSelectAll()
        {
            btFlag.Selected = btCapital.Selected = this.tbSearch.Selected = false;
        }

        /// <summary>
        /// Empties and deselects the search box.
        /// </summary>
        private void UnCheckShow()
        {
            tbSearch.Text = "";
            tbSearch.Selected = false;
        }
        #endregion

        #region Abstract Methods

        /// <summary>
        /// Returns the selected rows first, then the unselected ones, each group in its original
        /// order. Union also drops duplicate entries, and a null list gives an empty result.
        /// </summary>
        private List<ButtonTexture> OrderChecksList(List<ButtonTexture> btChecksList)
        {
            btChecksList = btChecksList.NullToEmptyList();

            var btChecksListSel = btChecksList.Where(bt => bt.Selected).NullToEmptyList();
            var btChecksListNoSel = btChecksList.Where(bt => !bt.Selected).NullToEmptyList();
            return btChecksListSel.Union(btChecksListNoSel).NullToEmptyList();
        }

        /// <summary>
        /// Lists generals that are neither the name nor the emperor of any faction, in either the
        /// base country list or the BattleExtend country list, and whose display name contains the
        /// given words. Pressing one makes that general the ruler, creates the faction and opens
        /// the country page at page 1.
        /// </summary>
        private void SetUpGeneralExts(string words)
        {
            this.btChecksList = new List<ButtonTexture>();
            List<GeneralData> genList = new List<GeneralData>();
            foreach (var ge in Session.AllGeneralDataList)
            {
                var con = Session.Singleton.GameDataExpand.CountryList.FirstOrDefault(co => co.CountryName == ge.Name || co.Emperor == ge.Name);
                var con2 = Session.BattleExtend.CountryList.FirstOrDefault(co => co.CountryName == ge.Name || co.Emperor == ge.Name);
                if (con == null && con2 == null)
                {
                    genList.Add(ge);
                }
            }

            genList = genList.Where(ge => string.IsNullOrEmpty(words) || ge.ViewName.Contains(words)).NullToEmptyList();

            foreach (var ge in genList)
            {
                var cb = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
                cb.ID = ge.Name;

                cb.OnButtonPress += (sender0, e0) =>
                {
                    string id = ((ButtonTexture)sender0).ID;
                    pageStatus = CustomPageStatus.EditCountryCities;
                    pageid = 1;
                    count = 0;
                    currentEmperor = Session.AllGeneralDataList.FirstOrDefault(g => g.Name == id);
                    this.InitEmpireAndCountry();
                    InitCountryValue();
                };
                this.btChecksList.Add(cb);
            }
        }
        /// <summary>
        /// Rebuilds btChecksList and the parallel btGenStatusList for one of three general pages
        /// and sets pageStatus to it. The generals tab is marked selected on every call, which the
        /// back-press and governor handlers undo when they return to the basic tab.
        /// </summary>
        private void OpenGenerals(CustomPageStatus status, bool reOpen)
        {
            pageStatus = status;
            btGenerals.Selected = true;
            btChecksList = new List<ButtonTexture>();
            List<GeneralData> genList = null;

            btGenStatusList = new List<ButtonTexture>();

            // The city's own list: every general the city holds either as serving or as not yet
            // appearing, except the ruler, filtered by the search text. genList is filled here
            // only when reOpen is true.
            if (pageStatus == CustomPageStatus.EditCityGenerals)
            {
                if (reOpen)
                {
                    pageid = 1;
                    count = 0;
                    genList = Session.AllGeneralDataList.Where(ge =>
                    {
                        if (ge.Name != currentCountry.Emperor)
                        {
                            if (currentCityData.ContainOneGen(ge.Name) || currentCityData.ContainOneOutGen(ge.Name))
                            {
                                if (string.IsNullOrEmpty(this.tbSearch.Text.NullToStringTrim()))
                                    return true;
                                else
                                    return ge.ViewName.Contains(this.tbSearch.Text.NullToStringTrim());
                            }
                        }
                        return false;
                    }).ToList();
                }
            }
            else if (pageStatus == CustomPageStatus.SelectCityGenerals)
            {
                pageid = 1; count = 0;
                genList = new List<GeneralData>();
                foreach (var ge in Session.AllGeneralDataList)
                {
                    if (!Session.AllCityDataList.Any(ci => ci.ContainOneGen(ge.Name) || ci.ContainOneOutGen(ge.Name)) && !Session.AllCountryList.Any(co => co.Emperor == ge.Name))
                    {
                        if (string.IsNullOrEmpty(this.tbSearch.Text.NullToStringTrim()) || ge.ViewName.Contains(this.tbSearch.Text.NullToStringTrim()))
                            genList.Add(ge);
                    }
                }
            }
            else if (pageStatus == CustomPageStatus.SelectCitySatrap)
            {
                pageid = 1;
                count = 0;
                genList = Session.AllGeneralDataList.Where(ge =>
                    currentCityData.OwnGenerals.NullToString().Split(',').NullToEmptyList().Contains(ge.Name)
                    && (string.IsNullOrEmpty(this.tbSearch.Text.NullToStringTrim()) || ge.ViewName.Contains(this.tbSearch.Text.NullToStringTrim()))).ToList();
            }

            foreach (var ge in genList)
            {
                var cb = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
                cb.ID = ge.Name;

                // On the city's own page a press only toggles the tick, which Delete reads. On the
                // picker pages the press applies at once and moves to another page.
                cb.OnButtonPress += (sender0, e0) =>
                {
                    SanguoSeason.GamePanels.ButtonTexture b = (SanguoSeason.GamePanels.ButtonTexture)sender0;
                    b.Selected = !b.Selected;
                    var id = b.ID;
                    if (pageStatus == CustomPageStatus.EditCityGenerals)
                    {

                    }
                    else if (pageStatus == CustomPageStatus.SelectCityGenerals)
                    {
                        // Adding takes the general out of any other city before it appears again
                        // in this city's rebuilt list.
                        AddOneGenToCity(currentCityData, id);
                        OpenGenerals(CustomPageStatus.EditCityGenerals, true);
                    }
                    else if (pageStatus == CustomPageStatus.SelectCitySatrap)
                    {
                        // Stores the governor by name and returns to the basic tab.
                        var gen0 = Session.AllGeneralDataList.FirstOrDefault(g => g.Name == id);
                        currentCityData.Satrap = gen0.Name;
                        pageStatus = CustomPageStatus.EditCityBasic;
                        tbSatrap.Selected = false;
                        btBasic.Selected = true;
                        btGenerals.Selected = false;
                    }
                };
                this.btChecksList.Add(cb);

                var ttv2 = new ButtonTexture("Share\\Button-Light", "Button-Light", Vector2.Zero);
                ttv2.ID = ge.Name;
                ttv2.ViewTextColor1 = Color.Black;
                ttv2.ViewTextColor2 = Color.White;
                // The status button runs one of three branches depending on the general's current
                // state in this city: serving, not yet appearing, or neither. Draw relabels it
                // from the same three checks each frame.
                ttv2.OnButtonPress += (sender0, e0) =>
                {
                    var gen = Session.AllGeneralDataList.FirstOrDefault(g => g.Name == ((ButtonTexture)sender0).ID);
                    if (gen != null)
                    {
                        if (currentCityData.ContainOneOwnGen(gen.Name))
                        {
                            currentCityData.RemoveOneGen(gen.Name);
                            currentCityData.AddOneGen(gen.Name, false);
                        }
                        else if (currentCityData.ContainOneOutGen(gen.Name))
                        {
                            currentCityData.RemoveOneGen(gen.Name);
                            currentCityData.AddOneGen(gen.Name, true);
                        }
                        else
                        {
                            currentCityData.RemoveOneGen(gen.Name);
                            currentCityData.AddOneOutGen(gen.Name);
                        }
                    }
                };
                this.btGenStatusList.Add(ttv2);
            }
            // Only the EditCityGenerals call with reOpen false reaches this step, which jumps to
            // the page Update treats as last.
            if (pageStatus == CustomPageStatus.EditCityGenerals && !reOpen)
            {
                var list = this.btChecksListPaged;
                pageid = count;
            }
        }

        /// <summary>
        /// Moves a general into cityData. First it removes the name from every city whose Generals
        /// list contains it; a city not yet in BattleExtend is cloned, the name is removed from the
        /// clone, and the clone is registered. Then the general is added to cityData through
        /// AddOneGen with true, and copied into the expanded general list if it is missing there.
        /// </summary>
        private void AddOneGenToCity(SanguoSeason.GameObjects.GameDataExpand.CityData cityData, string gen)
        {
            var cl = Session.AllCityDataList.Where(ci => ci.Generals.NullToString().Split(',').Contains(gen)).NullToEmptyList();

            foreach (var city in cl)
            {
                if (Session.BattleExtend.CityDataList.FirstOrDefault(ci => ci.Name == city.Name) == null)
                {
                    var cit = city.Clone();
                    cit.RemoveOneGen(gen);
                    Session.BattleExtend.CityDataList.Add(cit);
                    Session.UnionCityList(false);
                }
                else
                    city.RemoveOneGen(gen);
            }

            cityData.AddOneGen(gen, true);

            var genData = Session.Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(g => g.Name == gen);
            if (genData == null)
            {
                genData = Session.AllGeneralDataList.FirstOrDefault(g => g.Name == gen);
                if (genData != null)
                    Session.Singleton.GameDataExpand.GeneralDataList.Add(genData);
            }
        }

        /// <summary>
        /// Sets the ruler's avatar key, then rebuilds the country page rows: one checkbox per city
        /// whose Owner is the ruler and whose name matches the search. Paging restarts at page 1,
        /// and a faction that owns no city leaves the list empty.
        /// </summary>
        private void InitCountryValue()
        {
            if (currentEmperor != null && currentEmperor.General != null)
            {
                // The avatar key is the base general's Avatar, or the ruler's name when that is
                // empty. NullToString then supplies "Custom" as the fallback argument.
                if (string.IsNullOrEmpty(currentEmperor.General.Avatar))
                    this.btAvatar.ID = currentEmperor.Name;
                else
                    this.btAvatar.ID = currentEmperor.General.Avatar;

                this.btAvatar.ID = this.btAvatar.ID.NullToString("Custom");
            }

            this.btChecksList = new List<ButtonTexture>();
            if (currentCountry != null)
            {
                pageid = 1;
                count = 0;
                var cityDataList = Session.AllCityDataList.Where(ci => ci.Owner == currentCountry.Emperor && (string.IsNullOrEmpty(this.tbSearch.Text.NullToStringTrim()) || ci.ViewName.Contains(this.tbSearch.Text.NullToStringTrim()))).NullToEmptyList();
                if (cityDataList != null && cityDataList.Count > 0)//确定有选中城市
                {
                    foreach (var city in cityDataList)
                    {
                        var cb = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
                        cb.ID = city.Name;

                        cb.OnButtonPress += (sender0, e0) =>
                        {
                            this.ClearEvent();
                            string id = ((ButtonTexture)sender0).ID;
                            // With the capital toggle on, a press picks the capital and rebuilds
                            // the rows. Otherwise the city is opened for editing, after being
                            // cloned into BattleExtend if needed, and its values are loaded into
                            // the name box and sliders.
                            if (btCapital.Selected)//指定都城
                            {
                                btCapital.Selected = false;
                                pageStatus = CustomPageStatus.EditCountryCities;
                                currentCountry.Capital = id;
                                this.InitCountryValue();
                            }
                            else//编辑城市
                            {
                                pageStatus = CustomPageStatus.EditCityBasic;
                                var cityData = Session.BattleExtend.CityDataList.FirstOrDefault(c => c.Name == id);
                                if (cityData == null)
                                {
                                    cityData = Session.AllCityDataList.FirstOrDefault(c => c.Name == id).Clone();
                                    Session.BattleExtend.CityDataList.Add(cityData);
                                    Session.UnionCityList(false);
                                }
                                currentCityData = cityData;
                                this.tbCityName.ViewText = cityData.ViewName;
                                tbCityName.Selected = false;
                                this.InitCityValue();
                            }
                        };
                        if (btCapital.Selected
                            && !string.IsNullOrEmpty(currentCountry.Capital) && cb.ID == currentCountry.Capital)
                            cb.Selected = true;
                        this.btChecksList.Add(cb);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the city's values into the sliders. Troops above 2000, and money or food above
        /// 5000, are first written back at those caps; for example, a Soldier value of 3500 becomes
        /// 2000 on the city itself. Credit is copied without a cap.
        /// </summary>
        private void InitCityValue()
        {
            nstCredit.NowNumber = currentCityData.Credit;
            if (currentCityData.Soldier > 2000)
                currentCityData.Soldier = 2000;
            nstSoldiers.NowNumber = currentCityData.Soldier;
            if (currentCityData.Money > 5000)
                currentCityData.Money = 5000;
            nstMoney.NowNumber = currentCityData.Money;
            if (currentCityData.Provender > 5000)
                currentCityData.Provender = 5000;
            nstProvender.NowNumber = currentCityData.Provender;
        }
        #endregion
        #region Real Methods

        /// <summary>
        /// Places the controls for the current resolution. 800*480 uses the base layout; 960*640
        /// and 1136*640 shift Up, Down and the bottom-bar anchor by (20,53); any other value moves
        /// the whole layout down and right. The remaining positions are derived from btBasic,
        /// posXing, btAvatar and backPos after the branch.
        /// </summary>
        public override void SetPosition()
        {
            this.btAvatar.Position = new Vector2(68, 100);
            this.posXing = new Vector2(10, 220);
            this.btBasic.Position = new Vector2(230, 100);
            this.backPos = new Vector2(210, -40);
            this.Position = Vector2.Zero;
            Vector2 v2 = Vector2.Zero;
            if (Session.Resolution == "800*480")
            {
                this.btUp.Position = new Vector2(510, 434);
                this.btDown.Position = new Vector2(620, 434);
                v2 = new Vector2(28, 435);
            }
            else if (Session.Resolution == "960*640")
            {
                var vv = new Vector2(20, 53);
                this.btUp.Position = new Vector2(510, 434) + vv;
                this.btDown.Position = new Vector2(620, 434) + vv;
                v2 = new Vector2(28, 435) + vv;
            }
            else if (Session.Resolution == "1136*640")
            {
                var vv = new Vector2(20, 53);
                this.btUp.Position = new Vector2(510, 434) + vv;
                this.btDown.Position = new Vector2(620, 434) + vv;
                v2 = new Vector2(28, 435) + vv;
            }
            else
            {
                this.btUp.Position = new Vector2(510, 434) + new Vector2(60, 285);
                this.btDown.Position = new Vector2(620, 434) + new Vector2(60, 285);
                this.btAvatar.Position = new Vector2(168, 200);
                this.btBasic.Position = new Vector2(330, 200);

                this.posXing = new Vector2(110, 320);
                this.backPos = new Vector2(310, 60);
                this.Position = Vector2.Zero;
                v2 = new Vector2(28, 715);
            }
            // Example in the base layout: btBasic (230,100) puts the generals tab at (368,100),
            // the search box at (558,105) and the search button at (678,105).
            this.btGenerals.Position = this.btBasic.Position + new Vector2(138, 0);
            // With posXing (10,220) and the avatar at y 100, the flag button sits at (90,250) and
            // the capital button at (90,300).
            this.btFlag.Position = new Vector2(this.posXing.X + 80, this.btAvatar.Position.Y + 150);
            this.btCapital.Position = new Vector2(posXing.X + 80, this.btAvatar.Position.Y + 200);

            // With backPos (210,-40) this gives (326,146) for the name box and (635,150) for the
            // governor field.
            this.tbCityName.Position = backPos + new Vector2(28, 183) + new Vector2(60, 0) + new Vector2(28, 3);
            this.tbSatrap.Position = backPos + new Vector2(337, 187) + new Vector2(60, 0) + new Vector2(28, 3);

            this.tbSearch.Position = btBasic.Position + new Vector2(328, 5);
            this.btSearch.Position = tbSearch.Position + new Vector2(120, 0);

            base.SetPosition();

            // Add and Delete are placed after the base call. In the base layout v2 is (28,435),
            // which gives (198,440) and (358,440).
            this.btAdd.Position = v2 + new Vector2(170, 5);
            this.btDel.Position = v2 + new Vector2(330, 5);
        }

        /// <summary>
        /// Updates the controls of the current page.
        /// </summary>
        /// <param name="gameTime">Time passed since the last call to Update.</param>
        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Input goes to only one layer per frame: the photo chooser if open, otherwise the
            // pop-up if present; the page controls update only after more than 0.5 of entry time.
            if (UpdatePre(gameTime)) return;

            if (choosePhoto != null)
            {
                this.choosePhoto.Update(Vector2.Zero, gameTime);
                return;
            }
            else if (this.EntryTime > .5f)
            {

                if (PopUpPanel != null)
                {
                    this.PopUpPanel.Update(Vector2.Zero, gameTime);
                    return;
                }
                else
                {

                    // Visibility and enable state are reset every frame, and each page branch
                    // turns back on only what it needs, so nothing carries over from the previous
                    // page.
                    btFlag.Visible = btCapital.Visible = true;

                    btAdd.Enable = btDel.Enable = false;
                    btUp.Visible = btDown.Visible = false;
                    this.tbSearch.Visible = this.btSearch.Visible = false;

                    if (pageStatus == CustomPageStatus.SelectNewEmpire)
                    {
                        seasonTitle = "选取君主";

                        for (int i = 0; i < btChecksListPaged.Count; i++)
                        {
                            var bt = btChecksListPaged[i];
                            // Rows stack 42 apart from btBasic+(7,59), with i%6 wrapping by page
                            // size. Example: in the base layout row 3 lands at (237,227).
                            bt.Position = this.btBasic.Position + new Vector2(7, 59) + new Vector2(0, 42 * (i % 6));
                            bt.Update();
                        }

                        btFlag.Visible = btCapital.Visible = false;

                        btUp.Visible = btDown.Visible = true;
                        this.tbSearch.Visible = this.btSearch.Visible = true;
                    }
                    else if (pageStatus == CustomPageStatus.EditCountryCities)
                    {
                        seasonTitle = string.IsNullOrEmpty(this.Custom) ? "新增势力" : "编辑势力";

                        // Add and Delete are on for a new faction, or for one whose ruler has no
                        // faction in the base country list. Delete is then turned off again for a
                        // faction object held in that base list.
                        if (string.IsNullOrEmpty(this.Custom) || Session.Singleton.GameDataExpand.CountryList.FirstOrDefault(co => co.Emperor == this.Custom) == null)
                            btAdd.Enable = btDel.Enable = true;

                        if (Session.Singleton.GameDataExpand.CountryList.Contains(currentCountry))
                            btDel.Enable = false;

                        for (int i = 0; i < btChecksListPaged.Count; i++)
                        {
                            var bt = btChecksListPaged[i];
                            bt.Position = this.btBasic.Position + new Vector2(7, 59) + new Vector2(0, 42 * (i % 6));
                            bt.Update();
                        }
                        btUp.Visible = btDown.Visible = true;
                        this.tbSearch.Visible = this.btSearch.Visible = true;
                    }
                    else if (pageStatus == CustomPageStatus.SelectCustomCity)
                    {
                        seasonTitle = string.IsNullOrEmpty(this.Custom) ? "新增势力" : "编辑势力";
                        for (int i = 0; i < btChecksListPaged.Count; i++)
                        {
                            var bt = btChecksListPaged[i];
                            bt.Position = this.btBasic.Position + new Vector2(7, 59) + new Vector2(0, 42 * (i % 6));
                            bt.Update();
                        }
                        btUp.Visible = btDown.Visible = true;
                        this.tbSearch.Visible = this.btSearch.Visible = true;
                    }
                    else if (pageStatus == CustomPageStatus.EditCityBasic)
                    {
                        seasonTitle = "编辑城池";

                        // City deletion is offered only while creating a faction.
                        if (string.IsNullOrEmpty(this.Custom))
                            btDel.Enable = true;

                        this.btBasic.Update();
                        this.btGenerals.Update();
                        this.tbCityName.HandleInput(gameTime);

                        this.tbCityName.Update(gameTime);
                        this.tbSatrap.Update();

                        // The sliders read the city values through locals and write them back.
                        int i = currentCityData.Soldier;
                        this.nstSoldiers.Update(this.backPos, ref i);
                        currentCityData.Soldier = i;

                        int j = currentCityData.Credit;
                        this.nstCredit.Update(this.backPos, ref j);
                        currentCityData.Credit = j;

                        int k = currentCityData.Money;
                        this.nstMoney.Update(this.backPos, ref k);
                        currentCityData.Money = k;

                        int l = currentCityData.Provender;
                        this.nstProvender.Update(this.backPos, ref l);
                        currentCityData.Provender = l;
                    }
                    else if (pageStatus == CustomPageStatus.SelectFlag)
                    {
                        seasonTitle = string.IsNullOrEmpty(this.Custom) ? "新增势力" : "编辑势力";
                        if (btChecksListPaged != null && btChecksListPaged.Count > 0)
                        {
                            for (int i = 0; i < btChecksListPaged.Count; i++)
                            {
                                var bt = btChecksListPaged[i];
                                bt.Position = this.btBasic.Position + new Vector2(7, 59) + new Vector2(0, 42 * (i % 6));
                                bt.Update();
                            }
                        }
                        btUp.Visible = btDown.Visible = true;
                    }
                    else if (pageStatus == CustomPageStatus.SelectCapital)
                    {
                        seasonTitle = string.IsNullOrEmpty(this.Custom) ? "新增势力" : "编辑势力";
                        if (btChecksListPaged != null && btChecksListPaged.Count > 0)
                        {
                            for (int i = 0; i < btChecksListPaged.Count; i++)
                            {
                                var bt = btChecksListPaged[i];
                                bt.Position = this.btBasic.Position + new Vector2(7, 59) + new Vector2(0, 42 * (i % 6));
                                bt.Update();
                            }
                        }
                        btUp.Visible = btDown.Visible = true;
                        this.tbSearch.Visible = this.btSearch.Visible = true;
                    }
                    else if (pageStatus == CustomPageStatus.EditCityGenerals)
                    {
                        seasonTitle = "编辑城池";

                        // Delete is turned on here, but the check near the end of Update turns it
                        // off again when no row is ticked.
                        btAdd.Enable = btDel.Enable = true;

                        this.btBasic.Update();
                        this.btGenerals.Update();

                        if (btChecksListPaged != null && btChecksListPaged.Count > 0)
                        {
                            for (int i = 0; i < btChecksListPaged.Count; i++)
                            {
                                var bt = btChecksListPaged[i];
                                bt.Position = this.btBasic.Position + new Vector2(7, 59) + new Vector2(0, 42 * (i % 6));
                                bt.Update();
                            }
                        }

                        if (this.btGenStatusListPaged != null && this.btGenStatusListPaged.Count > 0)
                        {
                            for (int i = 0; i < btGenStatusListPaged.Count; i++)
                            {
                                var bt = btGenStatusListPaged[i];
                                // Status buttons share the checkbox row spacing but start at
                                // (192,62), so each sits on its general's row.
                                bt.Position = this.btBasic.Position + new Vector2(192, 62) + new Vector2(0, 42 * (i % 6));
                                bt.Update();
                            }
                        }

                        btUp.Visible = btDown.Visible = true;
                        this.tbSearch.Visible = this.btSearch.Visible = true;

                    }
                    else if (pageStatus == CustomPageStatus.SelectCityGenerals)
                    {
                        seasonTitle = "编辑城池";

                        if (btChecksListPaged != null && btChecksListPaged.Count > 0)
                        {
                            for (int i = 0; i < btChecksListPaged.Count; i++)
                            {
                                var bt = btChecksListPaged[i];
                                bt.Position = this.btBasic.Position + new Vector2(7, 59) + new Vector2(0, 42 * (i % 6));
                                bt.Update();
                            }
                        }

                        btUp.Visible = btDown.Visible = true;
                        this.tbSearch.Visible = this.btSearch.Visible = true;
                    }
                    else if (pageStatus == CustomPageStatus.SelectCitySatrap)
                    {
                        seasonTitle = "编辑城池";

                        if (btChecksListPaged != null && btChecksListPaged.Count > 0)
                        {
                            for (int i = 0; i < btChecksListPaged.Count; i++)
                            {
                                var bt = btChecksListPaged[i];
                                bt.Position = this.btBasic.Position + new Vector2(7, 59) + new Vector2(0, 42 * (i % 6));
                                bt.Update();
                            }
                        }

                        btUp.Visible = btDown.Visible = true;
                        this.tbSearch.Visible = this.btSearch.Visible = true;
                    }
                    else if (currentCityData != null)
                    {
                        // This branch runs only when pageStatus matches none of the pages above
                        // and a city is open. It refreshes the avatar key from the base general,
                        // falling back to English and then "Custom".
                        var av = !string.IsNullOrEmpty(currentEmperor.General.Avatar) ? currentEmperor.General.Avatar : currentEmperor.General.English;
                        if (string.IsNullOrEmpty(av)) av = "Custom";
                        this.btAvatar.ID = av;
                        btAvatar.Update();

                        if (!btBasic.Selected && btGenerals.Selected)
                        {
                            for (int i = 0; i < btChecksListPaged.Count; i++)
                            {
                                var bt = btChecksListPaged[i];
                                bt.Position = this.btBasic.Position + new Vector2(7, 59) + new Vector2(0, 42 * (i % 6));
                                bt.Update();
                            }
                        }

                    }

                    // Flags animate on every page except the ruler picker, which shows no flag.
                    if (pageStatus != CustomPageStatus.SelectNewEmpire)
                    {
                        if (flagTextures != null && flagTextures.Keys != null)
                        {
                            foreach (var v in this.flagTextures.Keys)
                            {
                                var item = this.flagTextures[v];
                                if (item != null)
                                    item.UpdateFrame(gameTime);
                            }
                        }
                    }

                    btFlag.Update();
                    btCapital.Update();

                    // Example: with count 3, Up is disabled on page 1 and Down on page 3. An empty
                    // list (count 0) disables Down.
                    btUp.Enable = btDown.Enable = true;
                    if (CustomGameScreen.pageid == 1) btUp.Enable = false;
                    if (CustomGameScreen.pageid == CustomGameScreen.count || CustomGameScreen.count == 0) btDown.Enable = false;

                    btUp.Update();
                    btDown.Update();
                    tbSearch.Update(gameTime);
                    tbSearch.HandleInput(gameTime);
                    this.btSearch.Update();
                    // On the city generals page Delete is available only while at least one row is
                    // ticked, because it restores the ticked generals.
                    if (pageStatus == CustomPageStatus.EditCityGenerals)
                    {
                        if (btChecksList.Any(bt => bt.Selected))
                            btDel.Enable = true;
                        else
                            btDel.Enable = false;
                    }
                    btAdd.Update();
                    btDel.Update();

                }
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Called by Up and Down on the basic-info page; the argument says which of the two was
        /// pressed.
        /// </summary>
        public void SetBasicUpDown(bool up)
        {
            if (btBasic.Selected)
            {
            }
            else if (btGenerals.Selected)
            {
            }
        }

        /// <summary>
        /// Draws the current page of the screen.
        /// </summary>
        public override void Draw()
        {
            base.Draw();

            // The content panel is drawn under the tabs on every page, faded by the avatar
            // button's Alpha like the rest of the text.
            CacheManager.Draw("MainGame\\ContentPanel", this.btBasic.Position + new Vector2(0, 45), Color.White * btAvatar.Alpha);


            if (pageStatus == CustomPageStatus.SelectNewEmpire)
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "选取要设为君主的武将",
                    this.btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * this.btAvatar.Alpha);
                this.btChecksListPaged.ForEach(bt =>
                    {
                        // Rows still at Vector2.Zero have not been placed by Update yet, so they
                        // are skipped instead of being drawn at the origin.
                        if (bt.Position != Vector2.Zero)
                        {
                            bt.Draw();

                            var gen = Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == bt.ID);
                            if (gen != null)
                            {
                                var gen0 = Session.AllGeneralList.FirstOrDefault(ge => ge.English == gen.Name);
                                if (gen0 != null)
                                {
                                    // The avatar falls back to the general's name when the base
                                    // record has none. Name and comment are cut to 4 and 12 by
                                    // WordTools.WordsSubString.
                                    CacheManager.DrawGeneralAvatar(gen0.Avatar.NullToString(gen.Name), bt.Position + new Vector2(37, 0), 1f, .4f);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.WordsSubString(gen0.Name.NullToString("无名氏"), 4, 1),
                                    bt.Position + new Vector2(72, 2), Color.Black * this.btAvatar.Alpha);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.WordsSubString(gen0.Comment, 12, 1),
                                        bt.Position + new Vector2(185, 2), Color.Black * this.btAvatar.Alpha);
                                }
                            }
                        }
                    });
            }
            else if (pageStatus == CustomPageStatus.EditCountryCities)
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "设定该势力的下辖城池",
                    this.btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * this.btAvatar.Alpha);

                if (this.btChecksListPaged == null || this.btChecksListPaged.Count == 0)
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "该势力尚无下辖城池，请添加。", this.btBasic.Position + new Vector2(25, 75), Color.Black * this.btAvatar.Alpha, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                else
                {
                    this.btChecksListPaged.ForEach(bt =>
                    {
                        if (bt.Position != Vector2.Zero)
                        {
                            bt.Draw();

                            // Rows look up the base city by English name for the icon and comment.
                            // The display name comes from the BattleExtend copy and is drawn only
                            // if that copy exists.
                            var city = Session.GameData.CityList.FirstOrDefault(ci => ci.English == bt.ID);
                            if (city != null)
                            {
                                // Big cities use the City1 icon at 0.4 scale; every other type
                                // uses City2 at 0.5.
                                if (city.CityType == CityType.Big)
                                    CacheManager.Draw("MainMenu\\City1", "City1", bt.Position + new Vector2(34, 3), Color.White, new Vector2(.4f, .4f));
                                else
                                    CacheManager.Draw("MainMenu\\City2", "City2", bt.Position + new Vector2(32, 3), Color.White, new Vector2(.5f, .5f));
                                
                                var cityData = Session.BattleExtend.CityDataList.FirstOrDefault(c => c.Name == bt.ID);
                                if (cityData != null)
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.WordsSubString(cityData.ViewName, 4, 1),
                                    bt.Position + new Vector2(72, 2), Color.Black * this.btAvatar.Alpha);
                                CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.WordsSubString(city.Comment, 12, 1),
                                    bt.Position + new Vector2(185, 2), Color.Black * this.btAvatar.Alpha);
                            }
                        }
                    });
                }
            }
            else if (pageStatus == CustomPageStatus.SelectCustomCity)
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "选取待加入的城池",
                    this.btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * this.btAvatar.Alpha);

                this.btChecksListPaged.ForEach(bt =>
                {
                    if (bt.Position != Vector2.Zero)
                    {
                        bt.Draw();

                        var city = Session.GameData.CityList.FirstOrDefault(ci => ci.English == bt.ID);
                        if (city != null)
                        {
                            if (city.CityType == CityType.Big)
                                CacheManager.Draw("MainMenu\\City1", "City1", bt.Position + new Vector2(34, 3), Color.White, new Vector2(.4f, .4f));
                            else
                                CacheManager.Draw("MainMenu\\City2", "City2", bt.Position + new Vector2(32, 3), Color.White, new Vector2(.5f, .5f));

                            // Unowned cities have no extension copy yet, so the base city name is
                            // shown.
                            CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.WordsSubString(city.Name, 4, 1),
                                bt.Position + new Vector2(72, 2), Color.Black * this.btAvatar.Alpha);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.WordsSubString(city.Comment, 12, 1),
                                bt.Position + new Vector2(185, 2), Color.Black * this.btAvatar.Alpha);
                        }
                    }
                });
            }
            else if (pageStatus == CustomPageStatus.EditCityBasic)
            {
                this.btBasic.Draw();
                this.btGenerals.Draw();

                CacheManager.DrawString(CoreGame.Current.LightAncient, "名称",
                   tbCityName.Position + new Vector2(-80, 22), SeasonColor.DarkRed * this.btAvatar.Alpha);

                tbCityName.Draw();

                // The base city's name is shown in brackets beside the editable name, so a renamed
                // city keeps its reference.
                CacheManager.DrawString(CoreGame.Current.LightAncient, "(" + currentCityData.City.Name + ")",
                        tbCityName.Position + new Vector2(110, 22), SeasonColor.DarkRed * this.btAvatar.Alpha);

                CacheManager.DrawString(CoreGame.Current.LightAncient, "太守",
                  tbSatrap.Position + new Vector2(-80, 22), SeasonColor.DarkRed * this.btAvatar.Alpha);

                tbSatrap.Draw();

                // The governor is stored by name and shown by display name, in orange-red while
                // the governor picker is open.
                var gen = Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == currentCityData.Satrap);
                if (gen != null)
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, gen.ViewName,
                   tbSatrap.Position + new Vector2(-3, 18), (tbSatrap.Selected ? Color.OrangeRed : Color.Black) * this.btAvatar.Alpha);
                }

                // Each slider's label sits 80 to the left of the slider, and both are offset by
                // backPos.
                CacheManager.DrawString(CoreGame.Current.LightAncient, "民望",
                  this.backPos + this.nstCredit.Position + new Vector2(-80, 2), SeasonColor.DarkRed * this.btAvatar.Alpha);
                this.nstCredit.Draw(this.backPos, btAvatar.Alpha);

                CacheManager.DrawString(CoreGame.Current.LightAncient, "兵员",
                  this.backPos + this.nstSoldiers.Position + new Vector2(-80, 2), SeasonColor.DarkRed * this.btAvatar.Alpha);
                this.nstSoldiers.Draw(this.backPos, btAvatar.Alpha);

                CacheManager.DrawString(CoreGame.Current.LightAncient, "金钱",
                  this.backPos + this.nstMoney.Position + new Vector2(-80, 2), SeasonColor.DarkRed * this.btAvatar.Alpha);
                this.nstMoney.Draw(this.backPos, btAvatar.Alpha);

                CacheManager.DrawString(CoreGame.Current.LightAncient, "粮草",
                  this.backPos + this.nstProvender.Position + new Vector2(-80, 2), SeasonColor.DarkRed * this.btAvatar.Alpha);
                this.nstProvender.Draw(this.backPos, btAvatar.Alpha);
            }
            else if (pageStatus == CustomPageStatus.SelectFlag)
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "选取该势力的旗帜",
                    this.btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * this.btAvatar.Alpha);
                string emperorName = "";

                if (currentEmperor != null)
                    emperorName = currentEmperor.ViewName;

                this.btChecksListPaged.ForEach(bt =>
                {
                    if (bt.Position != Vector2.Zero)
                    {
                        bt.Draw();

                        // Every flag row draws that flag's animation with the first character of
                        // the ruler's display name as its letter, so the player sees what the flag
                        // will look like.
                        var flag = bt.ID;
                        string tex = "";
                        if (!string.IsNullOrEmpty(flag)
                            && this.flagTextures.ContainsKey(flag))
                        {
                            var item = this.flagTextures[flag];
                            if (!string.IsNullOrEmpty(emperorName))
                            {
                                tex = emperorName;
                                item.Text = tex;
                            }
                            else
                                item.Text = "";
                            item.Text = item.Text.NullToString("无名氏").Substring(0, 1);
                            item.Scale = .8f;
                            item.DrawFrame(bt.Position + new Vector2(60, -3));
                        }
                    }
                });
            }
            else if (pageStatus == CustomPageStatus.SelectCapital)
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "选取该势力的都城",
                    this.btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * this.btAvatar.Alpha);

                if (this.btChecksListPaged == null || this.btChecksListPaged.Count == 0)
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "该势力尚无下辖城池，请添加。", this.btBasic.Position + new Vector2(25, 75), Color.Black * this.btAvatar.Alpha, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                else
                {
                    this.btChecksListPaged.ForEach(bt =>
                    {
                        if (bt.Position != Vector2.Zero)
                        {
                            bt.Draw();
                            var city = Session.GameData.CityList.FirstOrDefault(ci => ci.English == bt.ID);
                            if (city != null)
                            {
                                if (city.CityType == CityType.Big)
                                    CacheManager.Draw("MainMenu\\City1", "City1", bt.Position + new Vector2(34, 3), Color.White, new Vector2(.4f, .4f));
                                else
                                    CacheManager.Draw("MainMenu\\City2", "City2", bt.Position + new Vector2(32, 3), Color.White, new Vector2(.5f, .5f));
                                var ss = "";
                                // Here the display name is taken from the expanded city list,
                                // falling back to the base city name when that list has no entry.
                                var cityData = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci => ci.Name == bt.ID);
                                if (cityData == null)
                                    ss = city.Name;
                                else
                                    ss = cityData.ViewName;
                                CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.WordsSubString(ss, 4, 1),
                                bt.Position + new Vector2(72, 2), Color.Black * this.btAvatar.Alpha);
                                CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.WordsSubString(city.Comment, 12, 1),
                                    bt.Position + new Vector2(185, 2), Color.Black * this.btAvatar.Alpha);
                            }
                        }
                    });
                }
            }
            else if (pageStatus == CustomPageStatus.EditCityGenerals)
            {
                this.btBasic.Draw();
                this.btGenerals.Draw();
                this.btChecksListPaged.ForEach(bt =>
                {
                    if (bt.Position != Vector2.Zero)
                    {
                        bt.Draw();
                        var gen = Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == bt.ID);
                        if (gen != null)
                        {
                            CacheManager.DrawGeneralAvatar(gen.General.Avatar.NullToString(gen.General.English), bt.Position + new Vector2(37, -6), 1f, .4f);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, string.IsNullOrEmpty(gen.ViewName) ? "无名氏" : WordTools.WordsSubString(gen.ViewName, 4, 1),
                           bt.Position + new Vector2(72, 2), Color.Black * this.btAvatar.Alpha);
                            // The general's Show value is drawn followed by the year character,
                            // then a comment cut to 6.
                            CacheManager.DrawString(CoreGame.Current.LightAncient, gen.General.Show + "年",
                        bt.Position + new Vector2(280, 2), Color.Black * this.btAvatar.Alpha);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.WordsSubString(gen.General.Comment, 6, 1),
                                bt.Position + new Vector2(353, 2), Color.Black * this.btAvatar.Alpha);
                        }
                    }
                    
                });
                this.btGenStatusListPaged.ForEach(bt =>
                {
                    if (bt.Position != Vector2.Zero)
                    {
                        bt.Draw();
                        var gen = Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == bt.ID);
                        if (gen != null)
                        {
                            // The label follows the city's current record, so a press on the
                            // status button is shown on the next frame: 在任 for serving, 未登场 for
                            // not yet appearing, 在野 otherwise. The longer label gets a smaller
                            // text offset.
                            if (currentCityData.ContainOneOwnGen(gen.Name))
                            {
                                bt.ViewText = "在任";
                                bt.ViewTextPos = new Vector2(16, 0);
                            }
                            else if (currentCityData.ContainOneOutGen(gen.Name))
                            {
                                bt.ViewText = "未登场";
                                bt.ViewTextPos = new Vector2(2, 0);
                            }
                            else
                            {
                                bt.ViewText = "在野";
                                bt.ViewTextPos = new Vector2(16, 0);
                            }
                        }
                    }
                });
            }
            else if (pageStatus == CustomPageStatus.SelectCityGenerals)
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "选择加入该城的武将",
                    this.btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * this.btAvatar.Alpha);
                this.btChecksListPaged.ForEach(bt =>
                {
                    if (bt.Position != Vector2.Zero)
                    {
                        bt.Draw();
                        var gen = Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == bt.ID);
                        if (gen != null)
                        {
                            // A general whose Show parses as a year is locked unless its English
                            // name contains "Custom" or an owned battle spans that year (WestYear
                            // <= year <= PeriodYear). A non-numeric Show leaves it enabled.
                            int show;

                            bool enable = true;
                            string packageTitle = "";
                            if (int.TryParse(gen.General.Show, out show))
                            {
                                enable = gen.General.English.Contains("Custom") || ownBattles.FirstOrDefault(ba => ba.WestYear <= show && show <= ba.PeriodYear) != null;
                                bt.Enable = enable;
                                if (!enable)
                                {
                                    // For a locked general, the title of the purchase package of
                                    // the first non-owned battle that spans the year is shown.
                                    // Example: Show 208 with owned battles only up to 200 locks
                                    // the row, and a non-owned battle spanning 200 to 220 supplies
                                    // its package title.
                                    var battle = notOwnBattles.FirstOrDefault(ba => ba.WestYear <= show && show <= ba.PeriodYear);
                                    if (battle != null)
                                    {
                                        var package = Session.GameData.GamePayList.FirstOrDefault(gp => gp.ID == battle.Package);
                                        if (package != null)
                                            packageTitle = package.Title;
                                    }
                                }
                            }
                            CacheManager.DrawGeneralAvatar(gen.General.Avatar.NullToString(gen.General.English), bt.Position + new Vector2(37, 0), 1f, .4f);
                            // Locked rows turn blue, and their comment is replaced by the unlock
                            // notice.
                            var fontColor = enable ? Color.Black : Color.Blue;
                            CacheManager.DrawString(CoreGame.Current.LightAncient, string.IsNullOrEmpty(gen.ViewName) ? "无名氏" : WordTools.WordsSubString(gen.ViewName, 4, 1),
                           bt.Position + new Vector2(72, 2), fontColor * this.btAvatar.Alpha);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, enable ? WordTools.WordsSubString(gen.General.Comment, 12, 1) : "尚未解锁 (" + packageTitle + ")",
                                bt.Position + new Vector2(185, 2), fontColor * this.btAvatar.Alpha);
                        }
                    }
                });
            }
            else if (pageStatus == CustomPageStatus.SelectCitySatrap)
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "选择城池 " + currentCityData.ViewName + " 的太守",
                    this.btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * this.btAvatar.Alpha);
                this.btChecksListPaged.ForEach(bt =>
                {
                    if (bt.Position != Vector2.Zero)
                    {
                        bt.Draw();
                        var gen = Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == bt.ID);
                        if (gen != null)
                        {
                            CacheManager.DrawGeneralAvatar(gen.General.Avatar.NullToString(gen.General.English), bt.Position + new Vector2(37, 0), 1f, .4f);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, string.IsNullOrEmpty(gen.ViewName) ? "无名氏" : WordTools.WordsSubString(gen.ViewName, 4, 1),
                           bt.Position + new Vector2(72, 2), Color.Black * this.btAvatar.Alpha);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.WordsSubString(gen.General.Comment, 12, 1),
                                bt.Position + new Vector2(185, 2), Color.Black * this.btAvatar.Alpha);
                        }
                    }
                });
            }

            // Every page after the ruler picker shows the faction side panel: ruler avatar and
            // name, flag, capital, and a fixed "not available yet" entry under the intelligence
            // label.
            if (pageStatus != CustomPageStatus.SelectNewEmpire)
            {
                CacheManager.DrawString(LightAncient, "君主", new Vector2(this.posXing.X, this.btAvatar.Position.Y), Color.Black * this.btAvatar.Alpha);

                this.btAvatar.Draw();

                CacheManager.DrawString(CoreGame.Current.LightAncient, "旗帜",
                    new Vector2(this.posXing.X, this.btAvatar.Position.Y + 170), Color.Black * this.btAvatar.Alpha);
                btFlag.Draw();
                // The value returned for the ruler is used as a key into flagTextures; nothing is
                // drawn when it is empty or matches no flag key.
                var owner = CountryManager.GetDisplayOwner(currentCountry.Emperor, Session.Singleton.GameDataExpand, Session.BattleExtend);
                string nickName = "";
                if (!string.IsNullOrEmpty(currentCountry.CountryName2))
                    nickName = currentCountry.CountryName2;

                if (!string.IsNullOrEmpty(owner) && this.flagTextures != null && this.flagTextures.ContainsKey(owner))
                {
                    // The side flag carries the first character of the faction's display name, at
                    // full scale.
                    this.flagTextures[owner].Text = nickName.NullToString("无名氏").Substring(0, 1);
                    this.flagTextures[owner].Scale = 1;
                    this.flagTextures[owner].DrawFrame(this.btFlag.Position + new Vector2(0, 0));
                }
                CacheManager.DrawString(CoreGame.Current.LightAncient, "都城",
                    new Vector2(this.posXing.X, this.btAvatar.Position.Y + 220), Color.Black * this.btAvatar.Alpha);
                btCapital.Draw();

                // The capital is stored by city name and shown by the city's display name.
                var city = Session.AllCityDataList.FirstOrDefault(ci => ci.Name == currentCountry.Capital);
                if (city != null)
                {
                    CacheManager.DrawString(LightAncient, city.ViewName,
                        btCapital.Position + new Vector2(-2, 20), SeasonColor.DarkRed * this.btAvatar.Alpha);
                }

                CacheManager.DrawGeneralAvatar(btAvatar.ID, this.btAvatar.Position, btAvatar.Alpha);
                CacheManager.DrawString(LightAncient, this.currentEmperor.ViewName, this.posXing,
                    SeasonColor.DarkRed * this.btAvatar.Alpha);

                // The courtesy name is shown after the 字 prefix, or nothing when the general has
                // none.
                CacheManager.DrawString(LightAncient, string.IsNullOrEmpty(this.currentEmperor.General.NameStyle) ? "" : ("字" + this.currentEmperor.General.NameStyle), this.posXing + new Vector2(120, 0),
                    Color.Black * this.btAvatar.Alpha);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "智慧",
                    new Vector2(this.posXing.X, this.btAvatar.Position.Y + 270), Color.Black * this.btAvatar.Alpha);

                CacheManager.DrawString(CoreGame.Current.LightAncient, "暂不可用",
                    new Vector2(btCapital.Position.X - 2, this.btAvatar.Position.Y + 270), SeasonColor.DarkRed * this.btAvatar.Alpha);

            }

            // The shared buttons are drawn on every page; Update decides whether they are visible
            // and enabled.
            btAdd.Draw();
            btDel.Draw();
            btUp.Draw();
            btDown.Draw();
            this.tbSearch.Draw();
            this.btSearch.Draw();

            // The photo chooser is drawn last, over everything else, matching its input priority
            // in Update.
            if (choosePhoto != null && choosePhoto.Visible)
            {
                choosePhoto.Draw();
            }

            DrawAfter();
        }
        #endregion Real Methods
    }
}
