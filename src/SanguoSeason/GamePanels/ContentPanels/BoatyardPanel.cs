/*
 * Runs the boatyard screen of a city: the player picks generals, sets how much grain and money to
 * take, and launches a sea voyage from the city. LoadContent builds the controls and dialogues and
 * pre-fills the selection through ProcessMustCannot. HandleInput and Draw act only in the GoBoat
 * view that ChangeViewState opens after checking the SeaAdventure purchase. The array of chosen
 * general names, results, is shared with the GeneralSelectPanel hosted by CityViewScreen. Each
 * input tick copies it back from that panel and rebuilds the display strings from it. The start
 * button turns the selection into a water Travel and hands it to MainGameScreen, TravelManager and
 * ControlPanel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.Tools;


namespace SanguoSeason.GamePanels.ContentPanels
{
	//船坞
    public class BoatyardPanel : CityContentPanel
    {
        #region 字段
        /// <summary>
        /// Header dialogue drawn at the top of the GoBoat form; its language is picked once, when
        /// the panel is constructed, because it is a field initializer.
        /// </summary>
        Dialogue conscriptionDialogue = new Dialogue(0, "Navy Commander", GameManager.Session.IsEnglish ? "Plan to spend how much money to recruit?" : "主公可要出海远航？", null, 0);
        #endregion

        #region 属性
        /// <summary>
        /// Offset passed to every control's Update and Draw in the GoBoat view; text positions add
        /// it to backPos plus a local offset.
        /// </summary>
        Vector2 vecBackBase = new Vector2(70, 68);

        /// <summary>
        /// Disabled and given an empty press handler in LoadContent, so it only shows its label.
        /// </summary>
        ButtonTexture btTarget;
        ButtonTexture btGenerals;
        ButtonTexture btStart;
        ButtonTexture btBack;

        /// <summary>
        /// Its current value becomes the grain carried by the Travel that btStart creates.
        /// </summary>
        NumericSetTexture nstProvender;

        /// <summary>
        /// Its current value becomes the money carried by the Travel that btStart creates.
        /// </summary>
        NumericSetTexture nstMoney;
        /// <summary>
        /// Names of the chosen generals; every entry must equal the Name of some entry in
        /// GeneralDataList, because each lookup uses First, which throws when nothing matches.
        /// </summary>
        string[] results = new string[0];
        /// <summary>
        /// 目标
        /// </summary>
        public string target = "";
        /// <summary>
        /// Count of chosen generals and their summed soldiers, for example "2/5000" for two
        /// generals with 3000 and 2000 soldiers.
        /// </summary>
        string disGenerals = "";
        /// <summary>
        /// Space-joined names of the chosen generals, wrapped for the text area under the unit row.
        /// </summary>
        string disResults = "";
        /// <summary>
        /// Generals the selection panel must keep selected; handed to GeneralSelectPanel as
        /// mustSelectGens.
        /// </summary>
        string[] mustSelects = new string[0];
        #endregion

        #region 初始化
        /// <summary>
        /// 船坞
        /// </summary>
        /// <param name="build">建筑</param>
        public BoatyardPanel(Building build, CityData cd)
            : base(build, cd)
        {
        }

        /// <summary>
        /// 必选和不能选
        /// </summary>
        public void ProcessMustCannot()
        {
            // Scenario-forced generals take priority over the Battle-mode rule below. The list is
            // split on the "、" separator, and StringSplitOptions.None keeps empty pieces, so every
            // piece must be a real general name for ApplyResults to find it.
            if (!string.IsNullOrEmpty(Session.Singleton.GameDataExpand.MustSelectGenerals))
            {
                mustSelects = Session.Singleton.GameDataExpand.MustSelectGenerals.Split(new string[] { "、" }, StringSplitOptions.None);
                // results and mustSelects now refer to the same array, so the player starts with
                // exactly the forced generals selected.
                results = mustSelects;
                ApplyResults();
            }
            else if (Session.Singleton.GameDataExpand.GameType == GameType.Battle)
            {
                mustSelects = new string[] { Session.Singleton.GameDataExpand.BattleHeroName };
                results = mustSelects;
                ApplyResults();
            }
        }

        /// <summary>
        /// Rebuilds disGenerals and disResults from results; null or empty clears both strings so
        /// Draw shows nothing for them.
        /// </summary>
        public void ApplyResults()
        {
            if (results != null && results.Length > 0)
            {
                // One GeneralData per name in results order; a name with no match makes First
                // throw.
                List<GeneralData> generalDatas = results.Select(re => Session.Singleton.GameDataExpand.GeneralDataList.First(ge => ge.Name == re)).ToList();
                disGenerals = generalDatas.Count + "/" + generalDatas.Sum(ge => ge.SoldierNumber);
                // Names are wrapped at width 9 and then passed through WordsSubString with 20 and
                // 2, the same formatting HandleInput uses.
                disResults = WordTools.WordsSubString(WordTools.SplitLineString(string.Join(" ", generalDatas.Select(ge => ge.General.Name).ToArray()), 9).Trim(), 20, 2);
            }
            else
            {
                disGenerals = "";
                disResults = "";
            }
        }

        public override void LoadContent()
        {
            // Both start as Boatyard; ChangeViewState treats cityViewType equal to mainViewType as
            // the main menu.
            cityViewType = CityViewType.Boatyard;
            mainViewType = CityViewType.Boatyard;
            // Grain and money are read once here, so the two setters' ranges follow the city's
            // stock at load time, not later changes.
            int provender = cityData.Provender;
            int money = cityData.Money;

            btTarget = new ButtonTexture("MainGame\\Title-Button", "Title-Button", backPos + new Vector2(100, 92));
            {
                btTarget.ID = "Target";
                btTarget.ViewText = "江海";
                btTarget.ViewTextColor1 = Color.Black;
                btTarget.ViewTextPos = new Vector2(15, 2);
                btTarget.Enable = false;
                btTarget.OnButtonPress += (sender, e) =>
                {

                };
            }

            btGenerals = new ButtonTexture("MainGame\\Title-Button", "Title-Button", backPos + new Vector2(100, 132));
            {
                btGenerals.ID = "Generals";
                btGenerals.OnButtonPress += (sender, e) =>
                {
                    // The selector opens only when the city owns at least one general; otherwise
                    // the press does nothing.
                    if (cityData != null && cityData.OwnGeneralDataList != null && cityData.OwnGeneralDataList.Count > 0)
                    {
                        // Multiple selection with the forced generals locked in.
                        GeneralSelectPanel generalSelectPanel = new GeneralSelectPanel(cityData.OwnGeneralDataList)
                        {
                            SelectPanelMode = SelectPanelMode.Multiple,
                            mustSelectGens = mustSelects,
                        };
                        // An empty CanNotSelectGenerals leaves cannotSelectGens untouched.
                        if (!string.IsNullOrEmpty(Session.Singleton.GameDataExpand.CanNotSelectGenerals))
                        {
                            generalSelectPanel.cannotSelectGens = Session.Singleton.GameDataExpand.CanNotSelectGenerals.Split(new string[] { "、" }, StringSplitOptions.None);
                        }
                        // Seeds the selector with the current picks so reopening it keeps the
                        // earlier choice.
                        generalSelectPanel.results = results;
                        generalSelectPanel.OnExit += (sender0, e0) =>
                        {
                            // Reads the picks back from the panel the screen currently holds; a
                            // panel of another type gives null, and the old results are kept.
                            GeneralSelectPanel gsp = CityViewScreen.Current.generalSelectPanel as GeneralSelectPanel;
                            if (gsp != null)
                            {
                                results = gsp.results;
                            }
                            if (results != null && results.Length > 0)
                            {
                                List<GeneralData> generalDatas = results.Select(re => Session.Singleton.GameDataExpand.GeneralDataList.First(ge => ge.Name == re)).ToList();
                                disGenerals = generalDatas.Count + "/" + generalDatas.Sum(ge => ge.SoldierNumber);
                                // This path wraps names at width 18 with no WordsSubString step;
                                // the next GoBoat input tick overwrites disResults with the
                                // width-9 format.
                                disResults = WordTools.SplitLineString(string.Join(" ", generalDatas.Select(ge => ge.General.Name).ToArray()), 18).Trim();
                            }
                            else
                            {
                                disGenerals = "";
                                disResults = "";
                            }
                        };
                        // When a selector is already shown, the new one gets a 0.5 transition time
                        // as it replaces it.
                        if (CityViewScreen.Current != null && CityViewScreen.Current.generalSelectPanel != null && generalSelectPanel != null)
                        {
                            generalSelectPanel.tranTime = 0.5f;
                        }
                        if (CityViewScreen.Current != null)
                        {
                            // Putting the panel on the screen is what turns on the per-tick copy
                            // of results in HandleInput.
                            CityViewScreen.Current.generalSelectPanel = generalSelectPanel;
                        }
                    }
                };
            }

            // The fourth argument is the city's grain capped at 500; a city with 1200 grain gives
            // 500, one with 300 gives 300.
            nstProvender = new NumericSetTexture(0, provender, provender, provender > 500 ? 500 : provender, backPos + new Vector2(100, 237))
            {
                DisNumber = false,

            };
            // Same layout for money, with the fourth argument capped at 500 in the same way.
            nstMoney = new NumericSetTexture(0, money, money, money > 500 ? 500 : money, backPos + new Vector2(100, 285))
            {
                DisNumber = false,
            };
            btStart = new ButtonTexture("Share\\Button-Light", "Button-Light", backPos + new Vector2(93, 349));
            {
                btStart.OnButtonPress += (sender, e) =>
                {
                    // An empty CanBeTravelled means no limit; a non-empty one without "Sea
                    // Adventure" blocks the voyage with a popup from the prime minister and ends
                    // the handler before any travel is built.
                    if (!string.IsNullOrEmpty(Session.Singleton.GameDataExpand.CanBeTravelled) && !Session.Singleton.GameDataExpand.CanBeTravelled.Contains("Sea Adventure"))
                    {
                        //无法出航
                        string[] actionStrs = new string[] { GameManager.Session.Singleton.GameDataExpand.Country.PremierMinister };
                        PopUpPanel panel0 = new PopUpPanel(new string[] { "启禀主公，当前不允许前往江河湖海。" }, actionStrs, ShowScenePicType.YingGeYanWu.ToString(), null, null, true);
                        if (CityViewScreen.Current != null)
                        {
                            CityViewScreen.Current.PopUpPanel = panel0;
                        }
                        return;
                    }
                    // Stays null when there is no current city or the Travel constructor throws;
                    // then only the map music below runs.
                    Travel boat = null;
                    if (ControlPanel.Current != null && ControlPanel.Current.nowCity != null)
                    {
                        // Ties the chosen generals to the departure city before they are packed
                        // into the Travel.
                        GeneralManager.SetGeneralsCityData(results, ControlPanel.Current.nowCity.Name);
                        List<GeneralData> generalDatas = results.Select(re => Session.Singleton.GameDataExpand.GeneralDataList.First(ge => ge.Name == re)).ToList();
                        try
                        {
                            // Water travel from the dock, carrying the amounts currently set on
                            // the money and grain setters.
                            boat = new Travel(TravelCategory.Water, TravelMode.Dock, ControlPanel.Current.nowCity, null, null, null, Vector2.Zero, nstMoney.NowNumber.Value, nstProvender.NowNumber.Value, generalDatas, "", "", "");
                        }
                        catch (Exception ex)
                        {
                            boat = null;
                            // A failed construction is logged as a warning and the voyage is
                            // dropped rather than propagating the exception.
                            WebTools.TakeWarnMsg("出航失败:不允许的城池", "btStart: ", ex);
                        }
                        if (boat != null)
                        {
                            boat.BoatSea = true;
                            if (MainGameScreen.Current != null)
                            {
                                // currentBoat is the same object as boat, so the BoatSea
                                // assignment on the next line changes nothing further.
                                MainGameScreen.Current.currentBoat = boat;
                                MainGameScreen.Current.currentBoat.BoatSea = true;
                            }
                            if (CityViewScreen.Current != null)
                            {
                                // Clears the screen's reference to this panel once the city view
                                // has finished exiting.
                                CityViewScreen.Current.OnExitCenter += (sender0, e0) =>
                                {
                                    CityViewScreen.Current.boatyardPanel = null;
                                };
                                CityViewScreen.Current.ExitScreen();
                            }
                        }
                    }
                    // Plays whether or not a boat was created.
                    Session.PlayMusic(MusicType.Map.ToString());
                    if (boat != null)
                    {
                        // The battle hero owns the voyage, whatever generals were picked.
                        boat.Owner = Session.Singleton.GameDataExpand.BattleHeroName;
                        TravelManager.Start(boat);
                        if (MainGameScreen.Current != null)
                        {
                            MainGameScreen.Current.SetScreenPos(boat.GetPosition());
                        }
                        if (ControlPanel.Current != null)
                        {
                            // The control panel switches from the city to the new travel; nowCity
                            // is cleared before ControlType changes to Travel.
                            ControlPanel.Current.nowCity = null;
                            ControlPanel.Current.nowTravel = boat;
                        }
                        if (MainGameScreen.Current != null)
                        {
                            MainGameScreen.Current.SetViewTravel(boat);
                        }
                        if (ControlPanel.Current != null)
                        {
                            ControlPanel.Current.ControlType = ControlType.Travel;
                        }
                        if (MainGameScreen.Current != null)
                        {
                            MainGameScreen.Current.MainContentView = MainContentView.None; ;
                            // Clears the main screen's selection panel so it does not carry over
                            // into travel control.
                            MainGameScreen.Current.generalSelectPanel = null;
                        }
                    }
                };
            }
            btBack = new ButtonTexture("Share\\Button-Light", "Button-Light", backPos + new Vector2(265, 349))
            {
                ViewText = "返回",
                ViewTextPos = new Vector2(15, 0),
                ViewTextColor1 = SeasonColor.ShadowBlack,
                ViewTextColor2 = Color.White,
            };
            btBack.OnButtonPress += (sender, e) =>
            {
                // Returns to the main boatyard menu; ChangeViewState sees the main view and shows
                // its buttons again.
                cityViewType = CityViewType.Boatyard;
                ChangeViewState(null, null);
            };
            // Runs after the buttons exist so the forced picks are already in results before the
            // first input tick.
            ProcessMustCannot();

            // The ids Chat, GoBoat and BackToStreet must stay, because ChangeViewState indexes
            // diMainList with them.
            buttonCommands = new string[] { "Chat", "GoBoat", "BackToStreet", "ViewInfo", "Employee", "GoBack" };
            if (Session.IsEnglish)
            {
                entryDialogue = new Dialogue(0, "Navy Commander", "Hi! This general, how is everything going recently? The world, the military forces of the time!", "", 0);
                generalDialogue = new Dialogue(0, "Asker", "A bad workman always blames his tools. A bird in the hand is worth than two in the bush.", "", 0);
                treasureDialogue = new Dialogue(0, "Navy Commander", "A boaster and a liar are cousins-german. A bully is always a coward.", "", 0);
                dialogueList = new List<Dialogue> 
                { 
                    new Dialogue(0, "Navy Commander", "Domains under heaven, after a long period of division, tends to unite; after a long period of union, tends to divide.", "", 0),
                    new Dialogue(1, "Answer", "That's right.", "", 1),
                };
                dialogueList2 = new List<Dialogue>
                {
                    new Dialogue(0, "Asker", "A faithful friend is hard to find. A friend in need is a friend indeed.", "", 0),
                    new Dialogue(1, "Answer", "A friend is easier lost than found. A friend is never known till a man has need.", "", 1),
                    new Dialogue(2, "Asker", "A fox may grow gray, but never good. A fall into a pit, a gain in your wit.", "", 0),
                    new Dialogue(3, "Answer", "Adversity makes a man wise, not rich.", "", 1),
                };
            }
            else
            {
                entryDialogue = new Dialogue(0, "Navy Commander", "明公，近来一切可好啊？天下方兴，此用兵之时啊！", "", 0);
                generalDialogue = new Dialogue(0, "Asker", "明公，今当光复中原，兴复汉室，以平天下之乱，解黎民之难！", "", 0);
                treasureDialogue = new Dialogue(0, "Navy Commander", "今当明先圣之教，易民视听，使海内斐然向风，则远人不服可文德来之。", null, 0);
                dialogueList = new List<Dialogue> 
                { 
                    new Dialogue(0, "Navy Commander", "{0}可愿闻天下之道乎？","Answer", 0),
                    new Dialogue(1, "Answer", "愿闻其详。", "", 1),
                    new Dialogue(2, "Navy Commander", "昔秦所以亡天下者，但坐赏轻而罚重，政刑错乱，民力尽于奢侈。", "", 0),
                    new Dialogue(3, "Navy Commander", "目眩于美色，志浊于财宝，邪臣在位，贤哲隐藏，百姓业业。", "", 0),
                    new Dialogue(4, "Navy Commander", "天下苦之，是以遂有覆巢破卵之忧。", "", 0),
                    new Dialogue(5, "Answer", "谨受教！", "", 1),
                };
                dialogueList2 = new List<Dialogue>
                {
                    new Dialogue(0, "Asker", "明公，今雄杰并起，天下分崩，君以千里之众，当四战之地。", "", 0),
                    new Dialogue(1, "Asker", "抚剑顾眄，亦足以为人豪，而反制于人，不以鄙乎！", "", 0),
                    new Dialogue(2, "Asker", "观天下形势，俟时事之变通，此为纵横之一时也。", "", 0),
                    new Dialogue(3, "Answer", "{0}所言甚是啊！","Asker", 1),
                };
            }
            base.LoadContent();
        }

        /// <summary>
        /// 变换状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ChangeViewState(object sender, ButtonPressEventArgs e)
        {
            // Only views the base does not handle reach this branch.
            if (!ChangeViewStateBase(sender, e))
            {
                if (cityViewType == mainViewType)
                {
                    diMainList["Chat"].Visible = diMainList["GoBoat"].Visible = diMainList["BackToStreet"].Visible = true;
                }
                else if (cityViewType == CityViewType.GoBoat)
                {
                    SeasonContracts.GamePay outGp = null;
                    // The GoBoat form needs the SeaAdventure product; without it a popup explains
                    // the ban and the view falls back to the main menu.
                    if (!InAppPaymentBase.Current.ContainProduct("SeaAdventure", out outGp))
                    {
                        PopUpPanel panel = null;
                        string[] option = null;
                        // Only when the product is not CreatorsSeason does the popup get accept
                        // and cancel options; accepting opens SeasonGameScreen, cancelling closes
                        // the popup.
                        if (SeasonBase.Product != "CreatorsSeason")
                        {
                            option = new string[] { "现在开启", "以后再说" };
                        }
                        panel = new PopUpPanel(new string[] { "启禀将军，近来海盗猖獗，天子下诏海禁。将军若执意出海，需进入市场开启『寻访东海外仙山』项。" }, new string[] { "Navy Commander" }, GameManager.ShowScenePicType.ShouJiangLaiBao.ToString(), null, option, true);
                        if (SeasonBase.Product != "CreatorsSeason")
                        {
                            panel.Accepted += (sender0, e0) =>
                                {
                                    CoreGame.Current.ScreenManager.AddScreen(new GameScreens.SeasonGameScreen());
                                };
                            panel.Cancelled += (sender0, e0) =>
                            {
                                panel.isExiting = true;
                            };
                        }
                        CityViewScreen.Current.PopUpPanel = panel;
                        // Resetting to the main view before the recursive call ends the recursion,
                        // because the inner call takes the main-view branch; base.ChangeViewState
                        // then runs for the inner call and again for the outer one.
                        cityViewType = mainViewType;
                        ChangeViewState(null, null);
                    }
                }
            }
            base.ChangeViewState(sender, e);
        }

        /// <summary>
        /// 更新
        /// </summary>
        public override void Update(Vector2 basePos, float elapsed)
        {
            base.Update(basePos, elapsed);
        }

        /// <summary>
        /// 控制
        /// </summary>
        public override void HandleInput()
        {
            bool isPress = InputManager.IsPressed;
            // Base input handling goes first; this panel's own controls react only when the base
            // leaves the input unhandled and the GoBoat form is showing.
            if (!HandleInputBase())
            {
                if (cityViewType == CityViewType.GoBoat)
                {
                    btTarget.Update(vecBackBase);
                    btGenerals.Update(vecBackBase);
                    btStart.Update(vecBackBase);
                    btBack.Update(vecBackBase);
                    // The setters report changes through these refs, which are reset every tick
                    // and not read; btStart reads NowNumber directly.
                    int newNum1 = 0;
                    int newNum2 = 0;
                    nstProvender.Update(vecBackBase, ref newNum1);
                    nstMoney.Update(vecBackBase, ref newNum2);
                    // While a selector is on screen, its results replace this panel's every tick
                    // and the summary strings are rebuilt, so what is drawn follows the selection
                    // live.
                    if (CityViewScreen.Current.generalSelectPanel != null)
                    {
                        results = ((GeneralSelectPanel)CityViewScreen.Current.generalSelectPanel).results;
                        if (results != null && results.Length > 0)
                        {
                            List<GeneralData> generalDatas = results.Select(re => Session.Singleton.GameDataExpand.GeneralDataList.First(ge => ge.Name == re)).ToList();
                            disGenerals = generalDatas.Count + "/" + generalDatas.Sum(ge => ge.SoldierNumber);
                            disResults = WordTools.WordsSubString(WordTools.SplitLineString(string.Join(" ", generalDatas.Select(ge => ge.General.Name).ToArray()), 9).Trim(), 20, 2);
                        }
                        else
                        {
                            disGenerals = "";
                            disResults = "";
                        }
                    }
                    target = "";
                    // Start is enabled only while at least one general is chosen.
                    if (results == null || results.Length == 0)
                    {
                        btStart.Enable = false;
                    }
                    else
                    {
                        btStart.Enable = true;
                    }
                }
            }
        }

        /// <summary>
        /// 绘制
        /// </summary>
        public override void Draw()
        {
            // DrawPre and DrawAfter bracket every frame; the form below is drawn only in the
            // GoBoat view when the base draws nothing.
            DrawPre();
            if (!DrawBase())
            {
                if (cityViewType == CityViewType.GoBoat)
                {
                    DrawDialogue(conscriptionDialogue, null, Session.Singleton.GameDataExpand.BattleHero);
                    // Semi-transparent backing at 0.6 of the fade alpha behind the labels and
                    // fields.
                    CacheManager.Draw(@"MainGame\TalkContent", backPos + new Vector2(18, 134), Color.White * tranAlpha * 0.6f);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "目标", backPos + vecBackBase + new Vector2(26, 92), SeasonColor.DarkRed * tranAlpha);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "单位", backPos + vecBackBase + new Vector2(26, 132), SeasonColor.DarkRed * tranAlpha);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "粮草", backPos + vecBackBase + new Vector2(26, 237), SeasonColor.DarkRed * tranAlpha);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "金钱", backPos + vecBackBase + new Vector2(26, 285), SeasonColor.DarkRed * tranAlpha);
                    btTarget.Draw(vecBackBase, tranColor);
                    btBack.Draw(vecBackBase, tranColor);
                    btGenerals.Draw(vecBackBase, tranColor);
                    if (!string.IsNullOrEmpty(target))
                    {
                        // Shorter targets are shifted right to sit centered on the button: 1
                        // character at 125, 2 at 112, longer at 92.
                        CacheManager.DrawString(CoreGame.Current.LightAncient, target, backPos + vecBackBase + new Vector2(target.Length == 1 ? 125 : target.Length == 2 ? 112 : 92, 94), Color.Black * tranAlpha);
                    }
                    if (!string.IsNullOrEmpty(disGenerals))
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncientE, disGenerals, backPos + vecBackBase + new Vector2(112, 136), Color.Black * tranAlpha);
                    }
                    if (results != null && results.Length > 0)
                    {
                        // The name list is drawn only while at least one general is chosen.
                        CacheManager.DrawString(CoreGame.Current.LightAncient, disResults, backPos + vecBackBase + new Vector2(25, 169), Color.Black * tranAlpha);
                    }
                    nstProvender.Draw(vecBackBase, tranAlpha);
                    nstMoney.Draw(vecBackBase, tranAlpha);
                    btStart.Draw(vecBackBase, tranColor);
                    // btStart.Position already includes backPos from construction, so only
                    // vecBackBase is added; the label turns white while hovered or selected.
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "出兵", vecBackBase + btStart.Position + new Vector2(17, 1), (btStart.MouseOver || btStart.Selected ? Color.White : Color.Black));
                }
            }
            DrawAfter();
        }

        /// <summary>
        /// 退出
        /// </summary>
        public override void Exit()
        {
            // With fade-out on, exit only starts the transition and the screen's panel reference
            // is kept; without it the panel exits at once and the screen forgets it.
            if (EnableFadeOut)
            {
                screenState = GameScreens.ScreenState.TransitionOff;
            }
            else
            {
                base.Exit();
                CityViewScreen.Current.boatyardPanel = null;
            }
        }
        #endregion
    }
}
