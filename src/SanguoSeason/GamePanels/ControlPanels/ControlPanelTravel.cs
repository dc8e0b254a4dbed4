/*
 * Builds the side panel for sending units out, either from a city or from a travel group already
 * on the move. The player picks a target and a set of generals, sets provender and money amounts,
 * and presses the start button to create and launch a new Travel. The target button hands off to a
 * SelectTargetPanel and the generals button to a GeneralSelectPanel, both on
 * MainGameScreen.Current. Each Update pulls the chosen names back from the open general panel into
 * the results array. ProcessMustCannot applies the scenario limits from GameDataExpand once, at
 * construction, and a launch switches ControlPanel.Current to the new Travel.
 */
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.GameScreens;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace SanguoSeason.GamePanels.ControlPanels
{
    public class ControlPanelTravel : ControlPanelBase
    {
        /// <summary>
        /// The source being viewed; when both are set, viewCity wins for provender, money and the
        /// general list.
        /// </summary>
        private CityData viewCity;
        private Travel viewTravel;
        private ButtonTexture btTarget;
        private ButtonTexture btGenerals;
        private ButtonTexture btStart;
        private NumericSetTexture nstProvender;
        private NumericSetTexture nstMoney;

        /// <summary>
        /// Start point used in Normal mode; if both this and fromCityData are null at launch, they
        /// are filled from ControlPanel.Current.
        /// </summary>
        public Travel fromTravel;
        public CityData fromCityData;
        /// <summary>
        /// Only read in this class; at most one of targetTravel and targetCityData decides the
        /// travel category.
        /// </summary>
        public Travel targetTravel;
        public CityData targetCityData;
        public TravelMode TravelMode;
        /// <summary>
        /// General names picked so far; the same array is handed to the general select panel and
        /// read back from it every frame.
        /// </summary>
        public string[] results = { };
        /// <summary>
        /// Display text for the chosen target, rebuilt in Update and drawn over the target button.
        /// </summary>
        public string target = "";
        private string disGenerals = "";
        private string disResults = "";
        /// <summary>
        /// Names the select panel must keep selected, split from MustSelectGenerals in
        /// ProcessMustCannot; empty when no rule applies.
        /// </summary>
        private string[] mustSelects = new string[] { };

        public ControlPanelTravel(CityData city, Travel travel)
            : base(false)
        {
            // At least one source is required, because the amounts and the general list below fall
            // back to the travel whenever the city is null.
            if (city == null && travel == null)
                throw new System.Exception("city and travel is null!");
            this.viewCity = city;
            this.viewTravel = travel;
            int provender = this.viewCity != null ? this.viewCity.Provender : this.viewTravel.Provender;
            int money = this.viewCity != null ? this.viewCity.Money : this.viewTravel.Money;

            btTarget = new ButtonTexture("MainGame\\Title-Button", "Title-Button", new Vector2(100, 192));
            btTarget.ID = "Target";
            // Only arms target selection; the exit handler is empty, so the chosen target must
            // reach this panel through its public target fields.
            btTarget.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
            {
                MainGameScreen.Current.SelectTargetType = SelectTargetType.MoveForces;
                var selectTargetPanel = new SelectTargetPanel();
                selectTargetPanel.OnExit += delegate { };
                MainGameScreen.Current.selectTargetPanel = selectTargetPanel;
            };
            btGenerals = new ButtonTexture("MainGame\\Title-Button", "Title-Button", new Vector2(100, 232));
            btGenerals.ID = "Generals";
            btGenerals.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
            {
                MainGameScreen.Current.MainContentView = MainContentView.SelectGeneral;
                // Offers the generals of the viewed city, or of the viewed travel group when there
                // is no city, with multiple selection allowed.
                GeneralSelectPanel generalSelectPanel = new GeneralSelectPanel(this.viewCity != null ? this.viewCity.OwnGeneralDataList : this.viewTravel.GeneralDataList);
                generalSelectPanel.SelectPanelMode = SelectPanelMode.Multiple;
                generalSelectPanel.mustSelectGens = this.mustSelects;
                // Names to block come as one string separated by the "、" character.
                generalSelectPanel.cannotSelectGens = Session.Singleton.GameDataExpand.CanNotSelectGenerals.Split(new string[] { "、" }, System.StringSplitOptions.None);
                generalSelectPanel.results = this.results;
                generalSelectPanel.OnExit += delegate
                {
                    MainGameScreen.Current.MainContentView = MainContentView.None;
                };
                // If a general panel is already open, the new one gets a 0.5 transition time.
                if (MainGameScreen.Current.generalSelectPanel != null)
                    generalSelectPanel.tranTime = 0.5f;
                MainGameScreen.Current.generalSelectPanel = generalSelectPanel;
            };
            // The fourth argument is the smaller of the stock and 500, e.g. 1200 provender passes
            // 500 and 300 passes 300.
            nstProvender = new NumericSetTexture(0, provender, provender, provender > 500 ? 500 : provender, new Vector2(2, 337), true) { DisNumber = false, ViewText = "粮草" };
            nstMoney = new NumericSetTexture(0, money, money, money > 500 ? 500 : money, new Vector2(2, 385), true) { DisNumber = false, ViewText = "金钱" };
            btStart = new ButtonTexture("Share\\Button-Light", "Button-Light", new Vector2(30, 440));
            btStart.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
            {
                // When a whitelist is set, each check is a substring test on the whole string: a
                // travel target must appear as its captain plus "Travel", a city by its name, and
                // boat mode needs "Sea Adventure".
                if (!string.IsNullOrEmpty(Session.Singleton.GameDataExpand.CanBeTravelled))
                { 
                    if ((targetTravel != null && !Session.Singleton.GameDataExpand.CanBeTravelled.Contains(targetTravel.Captain + "Travel"))
                        || (targetCityData != null && !Session.Singleton.GameDataExpand.CanBeTravelled.Contains(targetCityData.Name))
                        || (this.TravelMode == TravelMode.BoatRiver && !Session.Singleton.GameDataExpand.CanBeTravelled.Contains("Sea Adventure")))
                    {
                        // The pop-up text names the refused city or captain's force, or rivers and
                        // seas in boat mode; the launch is abandoned.
                        PopUpPanel popUpPanel = new PopUpPanel(new string[] { "启禀主公，当前不允许前往" + (this.TravelMode != TravelMode.BoatRiver ?
                            (this.targetCityData != null ? CityDataManager.ConvertCityName(this.targetCityData.Name) : GeneralManager.ConvertGeneralName(this.targetTravel.Captain) + "部队") + "，请更改。"
                            : "江河湖海。") }
                        , new string[] { Session.Singleton.GameDataExpand.Country.PremierMinister }
                        , ShowScenePicType.ShouJiangLaiBao.ToString(), null);
                        MainGameScreen.Current.PopUpPanel = popUpPanel;
                        return;
                    }
                }
                Travel travel = null;
                if (this.TravelMode == TravelMode.Normal)
                {
                    if (this.fromTravel == null && this.fromCityData == null)
                    {
                        this.fromTravel = ControlPanel.Current.nowTravel;
                        this.fromCityData = ControlPanel.Current.nowCity;
                    }
                    TravelCategory category;
                    if (this.fromCityData != null)
                    {
                        // The source type and whether a travel target exists pick one of four
                        // categories, e.g. city source with no target travel gives City2City.
                        category = this.targetTravel == null ? TravelCategory.City2City : TravelCategory.City2General;
                        var currentOwner = this.fromCityData.Owner;
                        // Generals leaving a city are tagged with that city's name before the
                        // Travel is built.
                        GeneralManager.SetGeneralsCityData(results, fromCityData.Name);
                    }
                    else
                    {
                        category = this.targetTravel == null ? TravelCategory.General2City : TravelCategory.General2General;
                        var currentOwner = this.fromTravel.Owner;
                    }
                    try
                    {
                        // First throws when a name has no general; that, or any failure inside the
                        // Travel constructor, lands in the catch, which shows the "cannot be
                        // reached directly" pop-up and stops the launch.
                        List<GeneralData> generalDataList = results.Select(re => Session.Singleton.GameDataExpand.GeneralDataList.First(ge => ge.Name == re)).ToList();
                        travel = new Travel(category, TravelMode, this.fromCityData, this.fromTravel, this.targetCityData, this.targetTravel, Vector2.Zero
                            , nstMoney.NowNumber.Value, nstProvender.NowNumber.Value, generalDataList);
                    }
                    catch
                    {
                        PopUpPanel popUpPanel = new PopUpPanel(new string[] { "启禀主公，目标不能直接到达，请更改。" }
                        , new string[] { Session.Singleton.GameDataExpand.Country.PremierMinister }
                        , ShowScenePicType.ShouJiangLaiBao.ToString(), null);
                        MainGameScreen.Current.PopUpPanel = popUpPanel;
                        return;
                    } 
                }
                else if (this.TravelMode == TravelMode.BoatRiver)
                {
                    // Boat mode always starts from ControlPanel.Current.nowCity, not from
                    // fromCityData, and needs no target.
                    GeneralManager.SetGeneralsCityData(results, ControlPanel.Current.nowCity.Name);
                    List<GeneralData> generalDataList = results.Select(re => Session.Singleton.GameDataExpand.GeneralDataList.First(ge => ge.Name == re)).ToList();
                    travel = new Travel(TravelCategory.City2Sea, TravelMode.BoatRiver, ControlPanel.Current.nowCity, null, null, null, Vector2.Zero
                            , nstMoney.NowNumber.Value, nstProvender.NowNumber.Value, generalDataList);
                    travel.BoatSea = true;
                }

                // Only null when TravelMode is neither Normal nor BoatRiver.
                if (travel != null)
                {
                    // The new group belongs to the battle hero, and the control panel switches
                    // from the city to this travel, closing the content view and the general
                    // panel.
                    travel.Owner = Session.Singleton.GameDataExpand.BattleHeroName;
                    TravelManager.Start(travel);
                    MainGameScreen.Current.SetScreenPos(travel.GetPosition());
                    ControlPanel.Current.nowCity = null;
                    ControlPanel.Current.nowTravel = travel;
                    ControlPanel.Current.ControlType = ControlType.Common;
                    MainGameScreen.Current.MainContentView = MainContentView.None;
                    MainGameScreen.Current.generalSelectPanel = null;
                    ControlPanel.Current.isButtonPressed = true; 
                }
            };
            // Must come after btTarget is created, because it may disable that button.
            ProcessMustCannot();
        }

        /// <summary>
        /// Applies scenario limits. Forced generals apply only when the battle hero is among the
        /// viewed generals. A whitelist with no "、" means a single allowed destination, which fixes
        /// the target and locks the target button.
        /// </summary>
        public void ProcessMustCannot()
        {
            if (viewCity != null && viewCity.GeneralDataList.FirstOrDefault(ge => ge.Name == Session.Singleton.GameDataExpand.BattleHeroName) != null
                || viewTravel != null && viewTravel.GeneralDataList.FirstOrDefault(ge => ge.Name == Session.Singleton.GameDataExpand.BattleHeroName) != null)
            {
                if (!string.IsNullOrEmpty(Session.Singleton.GameDataExpand.MustSelectGenerals))
                {
                    mustSelects = Session.Singleton.GameDataExpand.MustSelectGenerals.Split(new string[] { "、" }, System.StringSplitOptions.None);
                    // The forced names also become the starting selection.
                    results = mustSelects;
                    ApplyResults();
                }
            }
            if (!string.IsNullOrEmpty(Session.Singleton.GameDataExpand.CanBeTravelled) &&
                !Session.Singleton.GameDataExpand.CanBeTravelled.Contains("、"))
            {
                btTarget.Enable = false;
                // No target is set when the only allowed destination is the hero's current city;
                // FirstOrDefault leaves the target null if no city matches.
                if (Session.Singleton.GameDataExpand.CanBeTravelled != Session.Singleton.GameDataExpand.BattleHero.AtCity)
                    this.targetCityData = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd =>
                        cd.Name == Session.Singleton.GameDataExpand.CanBeTravelled);
            }
        }

        /// <summary>
        /// Turns results into display text; for example, generals with 1000, 2000 and 500 soldiers
        /// give "3/3500". The names are joined with spaces, then passed through the WordTools line
        /// and length helpers with 9, 20 and 2.
        /// </summary>
        public void ApplyResults()
        {
            if (results != null && results.Length > 0)
            {
                // Throws if a name in results has no matching general.
                List<GeneralData> genList = results.Select(re => Session.Singleton.GameDataExpand.GeneralDataList.First(ge => ge.Name == re)).ToList();
                disGenerals = genList.Count + "/" + genList.Sum(ge => ge.SoldierNumber);
                disResults = WordTools.WordsSubString(WordTools.SplitLineString(string.Join(" ", genList.Select(ge => ge.General.Name).ToArray()), 9).Trim(), 20, 2);
            }
            else
            {
                disGenerals = "";
                disResults = "";
            }
        }

        public override void Update(Vector2 vecBackBase, float elapsedTime)
        {
            btTarget.Update(vecBackBase);
            btGenerals.Update(vecBackBase);
            btStart.Update(vecBackBase);
            // The ref counters from the numeric setters are not used.
            int a = 0;
            int b = 0;
            nstProvender.Update(vecBackBase, ref a);
            nstMoney.Update(vecBackBase, ref b);

            // While a general panel is open, its selection replaces results every frame, so the
            // summary text follows the player's picks.
            var generalSelectPanel = MainGameScreen.Current.generalSelectPanel as GeneralSelectPanel;
            if (generalSelectPanel != null)
            {
                results = generalSelectPanel.results;
                ApplyResults();
            }
            if (targetTravel != null)
                target = GeneralManager.ConvertGeneralName(targetTravel.Captain);
            else if (targetCityData != null)
            { if (targetCityData.City != null) target = targetCityData.ViewName; }
            else
                target = "";
            // Start needs at least one general and, except in boat mode, a target travel or city.
            if ((targetTravel == null && targetCityData == null && this.TravelMode != GameObjects.GameData.TravelMode.BoatRiver) || results == null || results.Length == 0)
                btStart.Enable = false;
            else
                btStart.Enable = true;
            base.Update(vecBackBase, elapsedTime);
        }

        public override void Draw(Vector2 vecBackBase, Color alphaColor, float alpha)
        {
            CacheManager.DrawString(CoreGame.Current.LightAncient, "目标", vecBackBase + new Vector2(26, 192), SeasonColor.DarkRed * alpha);
            CacheManager.DrawString(CoreGame.Current.LightAncient, "单位", vecBackBase + new Vector2(26, 232), SeasonColor.DarkRed * alpha);
            btTarget.Draw(vecBackBase, alphaColor);
            btGenerals.Draw(vecBackBase, alphaColor);
            if (!string.IsNullOrEmpty(target))
                CacheManager.DrawString(CoreGame.Current.LightAncient, target,
                    vecBackBase + new Vector2(target.Length == 1 ? 125 : target.Length == 2 ? 112 : 92, 194), Color.Black * alpha);
            if (!string.IsNullOrEmpty(disGenerals))
                CacheManager.DrawString(CoreGame.Current.LightAncientE, disGenerals, vecBackBase + new Vector2(110, 234), Color.Black * alpha);
            if (results != null && results.Length > 0)
                CacheManager.DrawString(CoreGame.Current.LightAncient, disResults, vecBackBase + new Vector2(12, 269), Color.White * alpha);
            nstProvender.Draw(vecBackBase, alpha);
            nstMoney.Draw(vecBackBase, alpha);
            // The base panel is drawn before the start button and its label, so they appear on
            // top.
            base.Draw(vecBackBase, alphaColor, alpha);
            btStart.Draw(vecBackBase, alphaColor);
            // The label turns white on hover or selection and is not faded by alpha.
            CacheManager.DrawString(CoreGame.Current.LightAncient, "出兵", vecBackBase + btStart.Position + new Vector2(17, 1), btStart.MouseOver || btStart.Selected ? Color.White : Color.Black);
        }
    }
}
