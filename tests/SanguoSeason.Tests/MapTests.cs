using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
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
    /// The campaign map in the free battle "HegemonyWarlords", played by tapping the
    /// control panel, its side panels and the map, and the button and number rules.
    /// </summary>
    [Collection("Game")]
    public class MapTests
    {
        readonly GameFixture game;

        public MapTests(GameFixture game)
        {
            this.game = game;
        }

        static ControlPanel Panel => ControlPanel.Current;

        static Vector2 Base => ControlPanel.Current.vecBackBase;

        static CityData City(string name) => Session.Singleton.GameDataExpand.CityDataList.First(c => c.Name == name);

        static ButtonTexture Control(string name) => ControlPanel.Current.btCityControls.First(b => b.Name == name);

        static PopUpPanel Popup => MainGameScreen.Current.PopUpPanel;

        static string Said(PopUpPanel popup) => popup == null ? null : string.Join("", GameFixture.Field<string[]>(popup, "Message")).Replace("\r", "").Replace("\n", "");

        void TapWorld(Vector2 world)
        {
            var at = game.Run(() => world - MainGameScreen.Current.screenPos);
            game.Tap((int)at.X, (int)at.Y);
        }

        /// <summary>Scrolls the city left of the side panel and taps it.</summary>
        void ShowCity(string name)
        {
            var pos = game.Run(() => City(name).City.Position);
            game.Run(() => MainGameScreen.Current.SetScreenPos(pos + new Vector2(200, 0)));
            TapWorld(pos);
        }

        /// <summary>A tap on a button where the player sees it: its position on the base it is updated with.</summary>
        void TapButton(Func<ButtonTexture> button, Func<Vector2> basePos = null)
        {
            var at = game.Run(() => (basePos == null ? Vector2.Zero : basePos()) + button().Position + new Vector2(6, 6));
            game.Tap((int)at.X, (int)at.Y);
        }

        void TapField(object owner, string field, Func<Vector2> basePos = null)
        {
            TapButton(() => GameFixture.Field<ButtonTexture>(owner, field), basePos);
        }

        /// <summary>The general picker open on the map, ready for taps.</summary>
        GeneralSelectPanel Picker()
        {
            game.Frames(40);
            return game.Run(() => (GeneralSelectPanel)MainGameScreen.Current.generalSelectPanel);
        }

        void Check(GeneralSelectPanel picker, string general)
        {
            TapButton(() => GameFixture.Field<List<ButtonTexture>>(picker, "btChecks").First(c => c.ID == general));
        }

        /// <summary>Reads a popup to its last line and answers it (or closes it when it has no buttons).</summary>
        void Answer(bool accept)
        {
            var pop = game.Run(() => Popup);
            game.Until(() => GameFixture.Field<float>(pop, "entryTime") >= 1f);
            do
            {
                Thread.Sleep(350);
                var at = game.Run(() => GameFixture.Field<Vector2>(pop, "Position")
                    + (pop.btAccept == null || pop.MessageIndex < GameFixture.Field<string[]>(pop, "Message").Length - 1
                        ? new Vector2(100, 100) : (accept ? pop.btAccept : pop.btCancel).Position + new Vector2(10, 10)));
                game.Tap((int)at.X, (int)at.Y);
            }
            while (game.Run(() => Popup == pop && !pop.isExiting));
            game.Frames(40);
        }

        /// <summary>Sends generals from a city to a target city through its Travel panel; returns the army.</summary>
        Travel March(string from, string to, params string[] generals)
        {
            game.Settle();
            game.Run(() => Panel.ControlType = ControlType.Common);
            ShowCity(from);
            TapButton(() => Control("Travel"));
            var travel = game.Run(() => (ControlPanelTravel)Panel.panelTravel);
            TapField(travel, "btTarget", () => Base);
            var target = game.Run(() => City(to).City.Position);
            game.Run(() => MainGameScreen.Current.SetScreenPos(target));
            TapWorld(target);
            TapField(travel, "btGenerals", () => Base);
            var picker = Picker();
            foreach (var g in generals)
                Check(picker, g);
            TapField(picker, "btCloseView");
            game.Frames(40);
            TapField(travel, "btStart", () => Base);
            return game.Run(() => Panel.nowTravel);
        }

        static MouseState Mouse(int x, int y, bool down)
        {
            return new MouseState(x, y, 0, down ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released,
                ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        /// <summary>A drag on the top screen, fed to InputManager as the mouse gives it.</summary>
        void Drag(int x0, int y0, int x1, int y1)
        {
            game.Run(() =>
            {
                var top = CoreGame.Current.ScreenManager.Screens.Last();
                InputManager.Update(Mouse(x0, y0, false), default);
                for (int i = 0; i <= 4; i++)
                {
                    InputManager.Update(Mouse(x0 + (x1 - x0) * i / 4, y0 + (y1 - y0) * i / 4, true), default);
                    top.HandleInput(CoreGame.Current.ScreenManager, 0.016f);
                    top.Update(0.016f, false, false);
                }
                InputManager.Update(Mouse(x1, y1, false), default);
            });
            game.Frames(1);
        }

        /// <summary>
        /// A foreign city shows its facts, an own city its commands; the change button turns
        /// them into facts whose generals open the general panel; the map scrolls by dragging, the
        /// magnifier's minimap scrolls it to the touched point, and "now at" goes back to the hero,
        /// whose own city keeps showing facts as the change button left it.
        /// </summary>
        [Fact]
        public void MapShowsCitiesGeneralsAndMinimap()
        {
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            game.Settle();
            try
            {
                ShowCity("Chenliu");
                Assert.Equal("Chenliu Info", game.Run(() => Panel.nowCity.Name + " " + Panel.ControlType));
                ShowCity("Xuzhou");
                Assert.Equal("Xuzhou City", game.Run(() => Panel.nowCity.Name + " " + Panel.ControlType));

                TapField(game.Run(() => Panel), "btChange");
                Assert.Equal(ControlType.Info, game.Run(() => Panel.ControlType));
                TapButton(() => ((ControlPanelInfo)Panel.panelInfo).btGenerals.First(b => b.ID == "Liu Bei"), () => Base);
                game.Frames(40);
                var general = game.Run(() => (GeneralPanel)MainGameScreen.Current.generalPanel);
                Assert.Equal(MainContentView.OneGeneral, game.Run(() => MainGameScreen.Current.MainContentView));
                TapField(general, "btDesc");
                Assert.Equal(GeneralDisplay.Desc, game.Run(() => general.GeneralDisplay));
                TapField(general, "btCloseView");
                game.Frames(40);
                Assert.Equal(MainContentView.None, game.Run(() => MainGameScreen.Current.MainContentView));

                TapField(game.Run(() => Panel), "btStar");
                Assert.Equal(ControlType.Common, game.Run(() => Panel.ControlType));
                game.Run(() => MainGameScreen.Current.GoToCenter());
                var before = game.Run(() => MainGameScreen.Current.screenPos);
                Drag(300, 300, 250, 200);
                Assert.Equal(before + new Vector2(50, 100), game.Run(() => MainGameScreen.Current.screenPos));

                // The minimap is 1/10 of the map across and 1/20 down, from (537, 3).
                TapField(game.Run(() => Panel), "btMagnifier");
                game.Frames(20);
                Drag(650, 100, 597, 43);
                Assert.Equal(new Vector2(59 * 10 - 400 - 5, 39 * 20 - 240 - 5), game.Run(() => MainGameScreen.Current.screenPos));
                TapField(game.Run(() => Panel), "btStar");
                TapField(game.Run(() => Panel), "btNowAt");
                Assert.Equal("Xuzhou Info", game.Run(() => Panel.nowCity.Name + " " + Panel.ControlType));
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// A city's posts take a general each and a general holds one post, so naming the
        /// governor to farming empties the governor's post; a policy is chosen from its boxes and
        /// a governorless city's people complain when talked to. An army must keep one captain:
        /// clearing the pick is refused with the reason and the picker stays open.
        /// </summary>
        [Fact]
        public void HumanPanelFillsPostsPolicyAndCaptain()
        {
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            game.Settle();
            try
            {
                ShowCity("Xuzhou");
                TapButton(() => Control("Human"));
                var human = game.Run(() => (ControlPanelHuman)Panel.panelHuman);
                TapButton(() => ControlPanelHuman.btHumanList.First(b => b.ID == "Satrap"), () => Base);
                Check(Picker(), "Guan Yu");
                Assert.Equal("Guan Yu", game.Run(() => City("Xuzhou").Satrap));
                TapButton(() => ControlPanelHuman.btHumanList.First(b => b.ID == "Agriculture"), () => Base);
                Check(Picker(), "Guan Yu");
                Assert.Equal(new[] { "", "Guan Yu" }, game.Run(() => new[] { City("Xuzhou").Satrap, City("Xuzhou").AgricultureMan }));

                TapField(human, "btStrategy", () => Base);
                game.Frames(2);
                TapButton(() => GameFixture.Field<List<ButtonTexture>>(human, "btStrategiesList").First(b => b.ID == "Technology"), () => Base);
                Assert.Equal(CityStrategy.Technology, game.Run(() => City("Xuzhou").CityStrategy));
                TapField(human, "btBack", () => Base);
                TapField(human, "btTalk", () => Base);
                Assert.Equal(new[] { "Civilian", "Civilian", "Civilian" }, game.Run(() => MainGameScreen.Current.TalkTextureList.Single().Speakers));

                var army = March("Xuzhou", "Pingyuan", "Liu Bei", "Sun Qian");
                game.Run(() => { army.TravelState = TravelState.Residence; MainGameScreen.Current.SetScreenPos(army.GetPosition()); });
                TapWorld(game.Run(() => army.GetPosition()));
                TapButton(() => Panel.btTravelControls.First(b => b.Name == "Human"), () => Vector2.Zero);
                string captain = game.Run(() => army.Captain);
                TapButton(() => ControlPanelHuman.btHumanList.First(b => b.ID == "Captain"), () => Base);
                var picker = Picker();
                Check(picker, captain);
                TapField(picker, "btCloseView");
                Assert.Equal("主公必须选择1位", game.Run(() => Said(Popup)));
                Assert.Same(picker, game.Run(() => MainGameScreen.Current.generalSelectPanel));
                game.Run(() => MainGameScreen.Current.PopUpPanel = null);
                string other = captain == "Liu Bei" ? "Sun Qian" : "Liu Bei";
                Check(picker, other);
                Assert.Equal(other, game.Run(() => army.Captain));
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// A general's soldiers stay between 0 and the smaller of his rank's cap
        /// and what he and the city's reserve hold; plus and minus stop at those limits, the
        /// maximum and minimum buttons move the difference to or from the reserve.
        /// </summary>
        [Fact]
        public void ArmyPanelKeepsSoldiersWithinLimits()
        {
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            game.Settle();
            try
            {
                ShowCity("Xuzhou");
                TapButton(() => Control("Army"));
                ArmyPanel panel = null;
                NumericSetTexture number = null;
                Func<int[]> soldiers = () => game.Run(() => new[] { number.NowNumber.Value, GameFixture.Field<GeneralData>(panel, "general").SoldierNumber, City("Xuzhou").Soldier });
                Action<string> open = name =>
                {
                    TapButton(() => ControlPanelArmy.btSoldiers.First(b => b.ID == name), () => Base);
                    game.Frames(40);
                    panel = game.Run(() => (ArmyPanel)MainGameScreen.Current.armyPanel);
                    number = game.Run(() => GameFixture.Field<NumericSetTexture>(panel, "nsTexture"));
                };

                // The ruler's cap is 5000; he and the reserve hold 1000 + 3000.
                open("Liu Bei");
                Assert.Equal(new[] { 1000, 1000, 3000 }, soldiers());
                TapField(panel, "btSetMax");
                Assert.Equal(new[] { 4000, 4000, 0 }, soldiers());
                TapField(number, "btPlus");
                Assert.Equal(new[] { 4000, 4000, 0 }, soldiers());
                TapField(number, "btMinus");
                Assert.Equal(new[] { 3990, 3990, 10 }, soldiers());
                TapField(panel, "btSetMin");
                Assert.Equal(new[] { 0, 0, 4000 }, soldiers());
                TapField(number, "btMinus");
                Assert.Equal(new[] { 0, 0, 4000 }, soldiers());

                // A general's rank caps him at 1000 whatever the reserve holds.
                open("Guan Yu");
                TapField(number, "btPlus");
                TapField(panel, "btSetMax");
                Assert.Equal(new[] { 1000, 1000, 4000 }, soldiers());
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// An army's strategy list holds the march skills and its captain's map skills;
        /// camping acts at once, a skill with a target waits for a tap: too far a target is
        /// refused with the reason, the army itself takes it and pays its cost, and the skill
        /// stays off while it plays.
        /// </summary>
        [Fact]
        public void StrategyPanelUsesSkillsOnTargets()
        {
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            game.Settle();
            try
            {
                var army = March("Xuzhou", "Pingyuan", "Liu Bei", "Guan Yu");
                // A tap that also touches a city gives the skill to the city's generals: the army first leaves the cities behind.
                game.Until(() => Session.GameData.CityList.All(c => Vector2.Distance(c.Position, army.GetPosition()) > 100), 900);
                game.Run(() => MainGameScreen.Current.SetScreenPos(army.GetPosition()));
                TapWorld(game.Run(() => army.GetPosition()));
                TapButton(() => Panel.btTravelControls.First(b => b.Name == "Strategy"), () => Vector2.Zero);
                Func<string, ButtonTexture> skill = name => ControlPanelStrategy.btStrategies.First(b => b.ID == name);
                Assert.Equal(new[] { "Forward", "Backward", "Battalion", "Farm", "AdvanceMorale" }, game.Run(() => ControlPanelStrategy.btStrategies.Select(b => b.ID).ToArray()));

                TapButton(() => skill("Battalion"), () => Base);
                Assert.Equal(TravelState.Residence, game.Run(() => army.TravelState));

                TapButton(() => skill("AdvanceMorale"), () => Base);
                Assert.Equal(SelectTargetType.UseSkill, game.Run(() => MainGameScreen.Current.SelectTargetType));
                TapWorld(game.Run(() => City("Chenliu").City.Position));
                Assert.Equal("鼓舞 因距离过远无法施用", game.Run(() => ((SelectTargetPanel)MainGameScreen.Current.selectTargetPanel).Message));
                TapWorld(game.Run(() => army.GetPosition()));
                Assert.Equal(SelectTargetType.None, game.Run(() => MainGameScreen.Current.SelectTargetType));
                Assert.Equal(new[] { 60, 90 }, game.Run(() => new[] { army.SkillCurrent, army.GeneralDataList.First(g => g.Name == "Liu Bei").SoldierMorale }));
                game.Frames(1);
                Assert.False(game.Run(() => skill("AdvanceMorale").Enable));

                TapButton(() => skill("Forward"), () => Base);
                Assert.Equal(TravelState.NormalSpeed, game.Run(() => army.TravelState));
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// Two generals leave a city for another own city with 500 silver and 500 provender;
        /// they march on the map and arrive in the target, which the player is told.
        /// </summary>
        [Fact]
        public void TravelPanelMarchesToAnOwnCity()
        {
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            game.Settle();
            try
            {
                int money = game.Run(() => City("Xuzhou").Money);
                var army = March("Xuzhou", "Xiapi", "Guan Yu", "Sun Qian");
                Assert.Equal(new[] { "Guan Yu", "Sun Qian" }, game.Run(() => army.Generals.OrderBy(g => g).ToArray()));
                Assert.Contains(army, game.Run(() => Session.Singleton.GameDataExpand.TravelList.ToList()));
                Assert.Equal("Liu Bei,Jian Yong", game.Run(() => City("Xuzhou").Generals));
                Assert.Equal(money - 500, game.Run(() => City("Xuzhou").Money));

                game.Until(() => City("Xiapi").Generals.Contains("Guan Yu"), 1200);
                Assert.Contains("Sun Qian", game.Run(() => City("Xiapi").Generals));
                Assert.DoesNotContain(army, game.Run(() => Session.Singleton.GameDataExpand.TravelList.ToList()));
                Assert.Contains("抵达下邳城", game.Run(() => string.Join("", GameFixture.Field<string[]>(MainGameScreen.Current.PopUp2Panel, "Message"))));
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// The march's checks: no start without a target and generals, a city not next to the player's
        /// land cannot be picked (the reason shows and the pick goes on), and a campaign's list of
        /// allowed targets refuses the others with a message and no army.
        /// </summary>
        [Fact]
        public void TravelPanelRefusesTargetsOutOfReach()
        {
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            game.Settle();
            try
            {
                ShowCity("Xuzhou");
                TapButton(() => Control("Travel"));
                var travel = game.Run(() => (ControlPanelTravel)Panel.panelTravel);
                Assert.False(game.Run(() => GameFixture.Field<ButtonTexture>(travel, "btStart").Enable));

                TapField(travel, "btTarget", () => Base);
                TapWorld(game.Run(() => City("Luoyang").City.Position));
                Assert.Equal("目标不能直接到达请更改", game.Run(() => ((SelectTargetPanel)MainGameScreen.Current.selectTargetPanel).Message));
                Assert.Null(game.Run(() => travel.targetCityData));
                TapWorld(game.Run(() => City("Xiapi").City.Position));
                Assert.Equal("Xiapi", game.Run(() => travel.targetCityData.Name));
                game.Frames(1);
                Assert.False(game.Run(() => GameFixture.Field<ButtonTexture>(travel, "btStart").Enable));

                TapField(travel, "btGenerals", () => Base);
                var picker = Picker();
                Check(picker, "Sun Qian");
                TapField(picker, "btCloseView");
                game.Frames(40);
                game.Run(() => Session.Singleton.GameDataExpand.CanBeTravelled = "Chenliu、Xuchang");
                TapField(travel, "btStart", () => Base);
                Assert.Equal("启禀主公，当前不允许前往下邳，请更改。", game.Run(() => Said(Popup)));
                Assert.Empty(game.Run(() => Session.Singleton.GameDataExpand.TravelList.ToList()));
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>The march's arrival at a city nobody holds: asked first, then the city is taken at a tenth of the soldiers and the army enters it.</summary>
        [Fact]
        public void MarchTakesAnUnheldCity()
        {
            game.StartBattle("HegemonyWarlords", "Cao Cao");
            game.Settle();
            try
            {
                var army = March("Chenliu", "Luoyang", "Cao Cao", "Xiahou Chun");
                game.Until(() => Popup != null, 900);
                Assert.Equal("洛阳城尚未君主占领，是否现在占领？", game.Run(() => Said(Popup)));
                Answer(true);
                Assert.Equal("Cao Cao", game.Run(() => City("Luoyang").Owner));
                Assert.Equal("我军遭遇自治武装抵抗，损失兵员 200 人。赶紧贴安民告示，好好安抚啊！", game.Run(() => Said(Popup)));
                Answer(true);
                Assert.Equal("Yang Biao,Dong Cheng,Cao Cao,Xiahou Chun", game.Run(() => City("Luoyang").Generals));
                Assert.Equal(900, game.Run(() => army.GeneralDataList.First(g => g.Name == "Xiahou Chun").SoldierNumber));
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>Searching around the hero's camp meets an event with two choices; the choice leads to its outcome.</summary>
        [Fact]
        public void SearchAroundCampRaisesAnEvent()
        {
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            game.Settle();
            try
            {
                var army = March("Xuzhou", "Pingyuan", "Liu Bei", "Guan Yu");
                game.Run(() => MainGameScreen.Current.SetScreenPos(army.GetPosition()));
                TapWorld(game.Run(() => army.GetPosition()));
                Assert.False(game.Run(() => Panel.btTravelControls.First(b => b.Name == "Goto").Visible));
                TapButton(() => Panel.btTravelControls.First(b => b.Name == "Search"), () => Vector2.Zero);
                var first = game.Run(() => Said(Popup));
                Assert.True(first.StartsWith("启禀主公，前方有"), first);
                Answer(true);
                Assert.StartsWith(first.Contains("斗殴") ? "双方皆在气头上" : "那还用问", game.Run(() => Said(Popup)));
            }
            finally
            {
                game.Leave();
            }
        }

        /// <summary>
        /// The boatyard turns a player away while "SeaAdventure" is not owned; once owned, the
        /// hero sails down the Yellow River to the sea, where a tap beside the boat turns it and a
        /// second one moves it, and sailing onto the fishing boats' waters brings their talk.
        /// </summary>
        [Fact]
        public void BoatSailsFromBoatyardToSea()
        {
            string products = game.Run(() => Session.GameUser.Products);
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            game.Settle();
            try
            {
                game.Run(() => Session.GameUser.Products = string.Join(",", (products ?? "").Split(',').Where(p => p.Trim() != "SeaAdventure")));
                var army = March("Xuzhou", "Pingyuan", "Liu Bei");
                game.Until(() => City("Pingyuan").Generals.Contains("Liu Bei"), 900);
                game.Settle();
                game.Run(() => Panel.ControlType = ControlType.Common);
                ShowCity("Pingyuan");
                TapButton(() => Control("Entry"));
                game.Until(() => CityViewScreen.Current != null && CityViewScreen.Current.EntryTime > 1f);
                var city = game.Run(() => CityViewScreen.Current);
                TapButton(() => GameFixture.Field<List<ButtonTexture>>(city, "btBuildingList").First(b => b.Name == "Boatyard"));
                game.Frames(60);
                var yard = game.Run(() => (BoatyardPanel)city.boatyardPanel);
                var backPos = game.Run(() => GameFixture.Field<Vector2>(yard, "backPos"));
                Func<ButtonTexture> goBoat = () => GameFixture.Field<Dictionary<string, ButtonTexture>>(yard, "diMainList")["GoBoat"];

                TapButton(goBoat, () => backPos);
                Assert.Contains("寻访东海外仙山", game.Run(() => Said(city.PopUpPanel)));
                Assert.Equal(CityViewType.Boatyard, game.Run(() => GameFixture.Field<CityViewType>(yard, "cityViewType")));
                game.Run(() => city.PopUpPanel = null);

                game.Run(() => InAppPaymentBase.Current.AddProduct("SeaAdventure"));
                TapButton(goBoat, () => backPos);
                Assert.Equal(CityViewType.GoBoat, game.Run(() => GameFixture.Field<CityViewType>(yard, "cityViewType")));
                TapField(yard, "btStart", () => GameFixture.Field<Vector2>(yard, "vecBackBase"));
                game.Until(() => CityViewScreen.Current == null);
                var boat = game.Run(() => MainGameScreen.Current.currentBoat);
                Assert.Equal(new[] { "Liu Bei" }, game.Run(() => boat.Generals));

                game.Until(() => boat.TravelMode == TravelMode.BoatSea && Popup != null, 900);
                Assert.Contains("驶出黄河出海口", game.Run(() => Said(Popup)));
                Answer(true);
                game.Run(() => boat.TravelState = TravelState.Residence);
                Func<Vector2> beside = () => game.Run(() => boat.BoatSeaPos - MainGameScreen.Current.screenPos + new Vector2(100, 0));
                var at = beside();
                game.Tap((int)at.X, (int)at.Y);
                var turned = game.Run(() => new { boat.Direction, boat.BoatSeaPos });
                Assert.Equal(Direction.Right, turned.Direction);
                at = beside();
                game.Tap((int)at.X, (int)at.Y);
                Assert.Equal(turned.BoatSeaPos + new Vector2(10, 0), game.Run(() => boat.BoatSeaPos));

                game.Run(() => { boat.BoatSeaPos = new Vector2(2150, 344); boat.Direction = Direction.RightUp; boat.TravelState = TravelState.NormalSpeed; });
                game.Until(() => boat.TravelMode == TravelMode.BoatSeaIsland && Popup != null, 1200);
                Assert.StartsWith("兄弟，打渔哪？", game.Run(() => Said(Popup)));
            }
            finally
            {
                game.Run(() => { Session.GameUser.Products = products; SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true); });
                game.Leave();
            }
        }

        /// <summary>
        /// Through the real screens: a tap on a button fires it only while it is visible
        /// and enabled. The city menu's last slot holds Entry in the hero's city and Goto in
        /// another own city, and the tap reaches the one shown; a foreign city's disabled change
        /// button ignores the tap; a campaign locked behind a pack stays disabled but still takes
        /// the tap to offer the pack, without opening the campaign.
        /// </summary>
        [Fact]
        public void ButtonsTakeTapsOnlyWhenVisibleAndEnabled()
        {
            game.StartBattle("HegemonyWarlords", "Liu Bei");
            game.Settle();
            try
            {
                ShowCity("Xiapi");
                Assert.Equal(new[] { false, true }, game.Run(() => new[] { Control("Entry").Visible, Control("Goto").Visible }));
                TapButton(() => Control("Goto"));
                var travel = game.Run(() => (ControlPanelTravel)Panel.panelTravel);
                Assert.Equal(new[] { "Xuzhou", "Xiapi", "Liu Bei" }, game.Run(() => new[] { travel.fromCityData.Name, travel.targetCityData.Name, travel.results.Single() }));
                Assert.Null(game.Run(() => CityViewScreen.Current));

                game.Run(() => Panel.ControlType = ControlType.Common);
                ShowCity("Xuzhou");
                Assert.Equal(new[] { true, false }, game.Run(() => new[] { Control("Entry").Visible, Control("Goto").Visible }));
                TapButton(() => Control("Goto"));
                game.Until(() => CityViewScreen.Current != null && CityViewScreen.Current.EntryTime > 1f);
                game.Run(() => ActionManager.ExitCityView());
                game.Until(() => CityViewScreen.Current == null);

                ShowCity("Chenliu");
                Assert.False(game.Run(() => Panel.btChange.Enable));
                TapField(game.Run(() => Panel), "btChange");
                Assert.Equal(new[] { "Info", "False" }, game.Run(() => new[] { Panel.ControlType.ToString(), Panel.btChange.Selected.ToString() }));
            }
            finally
            {
                game.Leave();
            }

            string products = game.Run(() => Session.GameUser.Products);
            try
            {
                game.Run(() => Session.GameUser.Products = "");
                var menu = game.Home();
                game.Press(menu, "btNewGame");
                game.Press(game.Screen<NewGameScreen>(), "btBattle");
                var battle = game.Screen<BattleGameScreen>();
                game.Until(() => battle.EntryTime > 1f && GameFixture.Field<List<ButtonTexture>>(battle, "btBattleSelectList").Count > 1);
                var guandu = game.Run(() => GameFixture.Field<List<ButtonTexture>>(battle, "btBattleSelectList").First(b => b.ID == "BattleOfGuandu"));
                Assert.False(game.Run(() => guandu.Enable));
                TapButton(() => guandu);
                Assert.Contains("此战役需开启项", game.Run(() => Said(battle.PopUpPanel)));
                Assert.Null(game.Run(() => battle.currentBattle));
            }
            finally
            {
                game.Run(() => Session.GameUser.Products = products);
                game.Home();
            }
        }
    }
}
