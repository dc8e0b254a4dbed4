/*
 * Runs the strategic map screen. It draws a scrollable map stitched from four tiles, plus the
 * cities, owner flags, moving armies, battles, skill effects and speech bubbles. Taps and drags
 * become panning, boat steering, city or travel selection, or target picking. LoadContent builds
 * shared animated sprites and a fresh control panel, then fixes map size and tile seams. Each
 * frame, Update uses tutorial state, selection mode and open panels to decide which layer gets
 * input, and Draw follows the same order for what ends up on top. screenPos, the viewport offset
 * in map pixels, ties every hit test and draw position together.
 */
using System.Linq;
using SanguoSeason.GameManager;

namespace SanguoSeason.GameScreens
{
    /// <summary>
    /// Most state is public fields that Update and Draw read again every frame, so a change to the
    /// selection mode, content view or a popup takes effect on the next frame without any extra
    /// call.
    /// </summary>
    internal class MainGameScreen : GameScreen
    {
        /// <summary>
        /// Chooses which content panel Update feeds and Draw shows. Map tapping, map dragging and
        /// Session.Update run only while it is Blank.
        /// </summary>
        public MainContentView MainContentView;

        /// <summary>
        /// One animated flag per key of the Flag-City texture set, matched against a city's
        /// DisplayOwner in Draw. The same instance is drawn for every city with that owner, so its
        /// Text is rewritten right before each draw.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, GamePanels.AnimatedTexture> flagTextures;

        /// <summary>
        /// One animated army sprite per key, looked up by a travel's OwnerFlag or Owner. Every
        /// travel with that key shares the instance, so Direction is assigned right before each
        /// draw.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, GamePanels.ArmyCharacter> armyCharacters;

        /// <summary>
        /// Fire animation reused for every simple-view battlefield; Draw paints it three times per
        /// battle at staggered frames.
        /// </summary>
        private GamePanels.AnimatedTexture battleTexture;

        /// <summary>
        /// Content panels for the MainContentView values; Update and Draw skip any of them that is
        /// null.
        /// </summary>
        public GamePanels.ContentPanels.ContentPanel generalPanel;

        public GamePanels.ContentPanels.ContentPanel generalSelectPanel;

        public GamePanels.ContentPanels.ContentPanel citySelectPanel;

        public GamePanels.ContentPanels.ContentPanel armyPanel;

        public GamePanels.ContentPanels.ContentPanel tresureSelectPanel;

        public GamePanels.ContentPanels.ContentPanel treasurePanel;

        public GamePanels.ContentPanels.ContentPanel creditPanel;

        /// <summary>
        /// Panel shown during MoveForces or UseSkill target picking, and cleared once a valid
        /// target is accepted. When it is a SelectTargetPanel, its Message shows why a tap was
        /// refused.
        /// </summary>
        public GamePanels.Panel selectTargetPanel;

        /// <summary>
        /// Modal season panels. The first non-null one, in the order guide, chat, task, act, takes
        /// all input, and the map gets none while it is open.
        /// </summary>
        public GamePanels.Panel seasonTaskPanel;

        public GamePanels.Panel seasonChatPanel;

        /// <summary>
        /// Boat that HandleInput steers while its BoatSea flag is set; null turns steering off.
        /// </summary>
        public GameObjects.GameDataExpand.Travel currentBoat;

        /// <summary>
        /// Screen that started target picking. The cancel button sets it back to Active and drops
        /// the reference.
        /// </summary>
        public GameScreen SelectTargetScreen;

        /// <summary>
        /// Results of a UseSkill pick, copied from the hit city and travel once CheckSkillTarget
        /// accepts them; either may be null.
        /// </summary>
        public GameObjects.GameDataExpand.CityData SelectCityData;

        public GameObjects.GameDataExpand.Travel SelectTravel;

        /// <summary>
        /// None means normal map play. MoveForces or UseSkill switches Update to target picking and
        /// makes Draw show only selectTargetPanel.
        /// </summary>
        public SelectTargetType SelectTargetType;

        /// <summary>
        /// Skill owner handed to CheckSkillTarget when a UseSkill target is tapped.
        /// </summary>
        public GameObjects.GameDataExpand.SkillOwner SelectSkillOwner;

        /// <summary>
        /// Cancel button for target picking; its press handler is attached in LoadContent.
        /// </summary>
        private GamePanels.ButtonTexture btCancelSelect;

        /// <summary>
        /// Generic popup. In Update it is reached only when no season panel is open, but Draw
        /// paints it last, over the other panels.
        /// </summary>
        public GamePanels.PopUpPanel PopUpPanel;

        private GamePanels.PopUp2Panel popUp2Panel;

        public GamePanels.SeasonGuidePanel SeasonGuidePanel;

        public GamePanels.SeasonActPanel SeasonActPanel;

        /// <summary>
        /// Replacing the secondary popup, even with null, first raises Accepted on the old one, so
        /// its listeners see it as accepted rather than silently dropped.
        /// </summary>
        public GamePanels.PopUp2Panel PopUp2Panel
        {
            get
            {
                return popUp2Panel;
            }
            set
            {
                if (popUp2Panel != null)
                {
                    popUp2Panel.RaiseAcceptedEvent();
                }
                popUp2Panel = value;
            }
        }

        private static MainGameScreen current;

        /// <summary>
        /// The constructor sets this. When it is null, the getter takes the first MainGameScreen on
        /// the screen manager's stack and caches it, so assigning null forces a fresh lookup.
        /// </summary>
        public static MainGameScreen Current
        {
            get
            {
                if (current == null)
                {
                    current = GameManager.CoreGame.Current.ScreenManager.Screens.Where((GameScreen sc) => sc is MainGameScreen).FirstOrDefault() as MainGameScreen;
                }
                return current;
            }
            set
            {
                current = value;
            }
        }

        /// <summary>
        /// Map size in pixels bounds panning and the bird-view pan. SetScreenSize resets it, and
        /// SetPosition then adds extra width and height for some resolutions.
        /// </summary>
        public int mapWidth = 2500;

        public int mapHeight = 3200;

        /// <summary>
        /// Top-left of the viewport in map pixels. A screen point (poX, poY) is the map point
        /// screenPos + (poX, poY), and a map point p is drawn at p - screenPos.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 screenPos = new Microsoft.Xna.Framework.Vector2(1000f, 320f);

        private Microsoft.Xna.Framework.Vector3 STARTBIRDPOSITION = new Microsoft.Xna.Framework.Vector3(0f, 1000f, 0f);

        /// <summary>
        /// Length in seconds of the tutorial bird-view pan. birdViewTime counts toward it and is
        /// pinned to it outside tutorial mode, so the pan never replays.
        /// </summary>
        private float ALLBIRDVIEWTIME = 6f;

        private float birdViewTime;

        /// <summary>
        /// Default text for target picking. CheckSkillTarget receives it by ref and can overwrite
        /// it with the reason a skill target was refused; that reason is then shown on the select
        /// panel.
        /// </summary>
        public string infoMessage = "请选择准备前往的城池或军营";

        /// <summary>
        /// Speech bubbles. Update walks this list while holding a lock on it, so changes made from
        /// elsewhere need the same lock to stay consistent with that loop.
        /// </summary>
        public System.Collections.Generic.List<GamePanels.TalkTexture> TalkTextureList = new System.Collections.Generic.List<GamePanels.TalkTexture>();

        /// <summary>
        /// Arrows kept in map coordinates; Draw passes -screenPos so each arrow shifts itself into
        /// screen space.
        /// </summary>
        public System.Collections.Generic.List<GamePanels.Arrow> arrowList = new System.Collections.Generic.List<GamePanels.Arrow>();

        /// <summary>
        /// Seam thresholds for the tiled map in Draw. Once screenPos.X passes tempX the right-hand
        /// tile is needed, and once screenPos.Y passes tempY the lower tile is needed. SetPosition
        /// sets both per resolution.
        /// </summary>
        private int tempX;

        private int tempY;

        /// <summary>
        /// Running skill animations, updated back to front in Update and drawn every frame.
        /// </summary>
        public System.Collections.Generic.List<GameObjects.GameDataManager.SkillPlay> SkillPlayList = new System.Collections.Generic.List<GameObjects.GameDataManager.SkillPlay>();

        /// <summary>
        /// One-shot callback for target picking. It is invoked once when a target is accepted and
        /// then cleared, and the cancel button also clears it, so each pick needs a fresh
        /// subscription.
        /// </summary>
        public event System.EventHandler OnSelectedTarget;

        /// <summary>
        /// Passed to ControlPanel.GoToNowLive on load and again when the tutorial pan ends or is
        /// skipped.
        /// </summary>
        public bool IsGoToNowLive = true;

        /// <summary>
        /// Registers the instance as Current at construction, so the newest map screen takes
        /// precedence over the stack lookup.
        /// </summary>
        public MainGameScreen()
        {
            Current = this;
        }

        /// <summary>
        /// Builds the error popup, the shared sprites and a new control panel, then fixes map size
        /// and seams. SetScreenSize must run before SetPosition. It assigns mapWidth and mapHeight
        /// outright and would wipe the per-resolution extras that SetPosition adds.
        /// </summary>
        public override void LoadContent()
        {
            errPanel = new GamePanels.PopUpPanel(new[] { "启禀主公，大事不好了....游戏运行出错，我们会尽力修复，请读取最近自动保存档，点击将返回菜单页！" }, new[] { "Navy Commander" }, GameManager.ShowScenePicType.ShouJiangLaiBao.ToString(), null, null, false);
            // Accepting the error popup reports CoreGame.err and clears it, which takes Update and
            // Draw out of error mode. It then exits the game and closes this screen.
            this.errPanel.Accepted += (sender, e) =>
            {
                Tools.SeasonTools.SendErrMsg("errPanel:" + GameManager.CoreGame.Current.err);
                GameManager.CoreGame.Current.err = "";
                GameManager.ActionManager.ExitGame();
                this.ExitScreen();
            };
            GameManager.Session.InitTravelLines();
            System.Collections.Generic.Dictionary<string, GameManager.TextureRecs> texturesCityFlag = GameManager.TextureRecsManager.FindTextureRectangles(GameManager.Session.TextureRecs, "MainGame\\Flag-City");
            flagTextures = new System.Collections.Generic.Dictionary<string, GamePanels.AnimatedTexture>();
            GamePanels.AnimatedTexture flagAnim;
            // Every flag gets the same text layout. Its keys are the values Draw compares with
            // CityData.DisplayOwner.
            foreach (var item in texturesCityFlag)
            {
                flagAnim = new GamePanels.AnimatedTexture("MainGame\\Flag-City", item.Key);
                flagAnim.TextHigh = new int[] { 5, 4, 3, 4 };
                flagAnim.TextPos = new Microsoft.Xna.Framework.Vector2(11f, 0f);
                flagTextures.Add(item.Key, flagAnim);
            }
            // Keys are the names a travel can carry in OwnerFlag or Owner. Draw skips a travel
            // whose name is not a key.
            armyCharacters = new System.Collections.Generic.Dictionary<string, GamePanels.ArmyCharacter>();
            armyCharacters.Add("Liu Bei", new GamePanels.ArmyCharacter("Liu Bei"));
            armyCharacters.Add("Cao Cao", new GamePanels.ArmyCharacter("Cao Cao"));
            armyCharacters.Add("Sun Quan", new GamePanels.ArmyCharacter("Sun Quan"));
            armyCharacters.Add("Commander", new GamePanels.ArmyCharacter("Commander"));
            armyCharacters.Add("General", new GamePanels.ArmyCharacter("General"));
            battleTexture = new GamePanels.AnimatedTexture("MainGame\\Fire", "Fire");
            btCancelSelect = new GamePanels.ButtonTexture("Share\\Button", "Button");
            // Cancelling target picking reactivates the screen that started it and drops every
            // OnSelectedTarget subscriber. SelectTargetScreen must be non-null when the button is
            // pressed.
            btCancelSelect.OnButtonPress += (sender, e) =>
            {
                SelectTargetScreen.ScreenState = ScreenState.Active;
                this.SelectTargetType = SelectTargetType.None;
                SelectTargetScreen = null;
                OnSelectedTarget = null;
            };
            GamePanels.ControlPanels.ControlPanel.Current = new GamePanels.ControlPanels.ControlPanel();
            // A failure to centre on the current location is only reported as a warning, so the
            // screen still loads with the default screenPos.
            try
            {
                GamePanels.ControlPanels.ControlPanel.GoToNowLive(this.IsGoToNowLive);
            }
            catch (System.Exception ex)
            {
                Tools.WebTools.TakeWarnMsg("定位当前位置失败:", "ControlPanel.GoToNowLive", ex);
            }
            SetScreenSize();
            SetPosition();
            // Map music starts before base.LoadContent runs.
            GameManager.Session.PlayMusic(GameManager.MusicType.Map.ToString());
            base.LoadContent();
        }

        /// <summary>
        /// Hit test for a tap at screen point (poX, poY): it adds screenPos to get the map point
        /// and compares it with the city Position. Example: city at (500, 300), screenPos (400,
        /// 200) and tap (150, 120) give map point (550, 320). Since 460 &lt; 550, 510 &lt; 540 and
        /// 260 &lt; 320 &lt; 340, it returns true.
        /// </summary>
        public bool IsInCity(int poX, int poY, GameObjects.GameData.City city)
        {
            if ((System.Convert.ToInt32(city.Position.X) - 40) < (this.screenPos.X + poX)
                && (System.Convert.ToInt32(this.screenPos.X) + poX - 40) < (System.Convert.ToInt32(city.Position.X) + 40)
                && (System.Convert.ToInt32(city.Position.Y) - 40) < (this.screenPos.Y + poY)
                && (this.screenPos.Y + poY) < (System.Convert.ToInt32(city.Position.Y) + 40))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test shape as IsInCity but with 20 in place of 40 and no integer conversion, so a
        /// tap must land much closer to the city.
        /// </summary>
        public bool IsInCity2(int poX, int poY, GameObjects.GameData.City city)
        {
            if ((city.Position.X - 20) < (this.screenPos.X + poX)
                && (this.screenPos.X + poX - 20) < (city.Position.X + 20)
                && (city.Position.Y - 20) < (this.screenPos.Y + poY)
                && (this.screenPos.Y + poY) < (city.Position.Y + 20))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tap hit test against the travel's current GetPosition, which moves with the army.
        /// Example: position (1000, 800), screenPos (900, 700) and tap (120, 90) give (1020, 790).
        /// Since 970 &lt; 1020, 990 &lt; 1030 and 770 &lt; 790 &lt; 830, it is a hit.
        /// </summary>
        public bool IsInTravel(int poX, int poY, GameObjects.GameDataExpand.Travel travel)
        {
            var position = travel.GetPosition();
            if ((position.X - 30) < (this.screenPos.X + poX)
                && (this.screenPos.X + poX - 30) < (position.X + 30)
                && (position.Y - 30) < (this.screenPos.Y + poY)
                && (this.screenPos.Y + poY) < (position.Y + 30))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets tempX and tempY from the resolution string. For 960*640 and 1136*640 it also
        /// enlarges the map beyond SetScreenSize's values. Each call adds to mapWidth and
        /// mapHeight, so it relies on SetScreenSize having reset them first.
        /// </summary>
        public override void SetPosition()
        {
            if (GameManager.Session.Resolution == "800*480")
            {
                // With an 800 pixel wide screen, tempX 1248 equals 2048 - 800, the last X at which
                // the top-left tile alone fills the view.
                tempX = 1248;
                tempY = 1568;
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                tempX = 1248;
                tempY = 1568;
                mapWidth += 165;
                mapHeight += 112;
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                tempX = 976;
                tempY = 585;
                mapWidth += 190;
                mapHeight += 112;
            }
            else
            {
                // Any other resolution string, including one that is null, uses these values and
                // adds nothing to the map size.
                tempX = 1024;
                tempY = 1280;
            }
            base.SetPosition();
        }

        /// <summary>
        /// Steers the current sea boat with taps near it, then lets the base screen handle input.
        /// Nothing happens while CoreGame reports an error.
        /// </summary>
        public override void HandleInput(object sender, float gameTime)
        {
            if (!string.IsNullOrEmpty(GameManager.CoreGame.Current.err))
            {
                return;
            }
            if (this.currentBoat != null && this.currentBoat.BoatSea && GameManager.InputManager.IsPressed)
            {
                var poPos = new Microsoft.Xna.Framework.Vector2(poX, poY);
                // Tap position relative to the boat's on-screen position, BoatSeaPos - screenPos.
                // Only taps within 200 pixels on both axes count.
                var relatePos = poPos - (currentBoat.BoatSeaPos - this.screenPos);
                var absX = System.Math.Abs(relatePos.X);
                var absY = System.Math.Abs(relatePos.Y);
                if (absX <= 200 && absY <= 200)
                {
                    // River boats only switch between forward and back: a tap left of the boat
                    // sets MoveBack, and a tap right of it clears it.
                    if (currentBoat.TravelMode == SanguoSeason.GameObjects.GameData.TravelMode.BoatRiver)
                    {
                        currentBoat.MoveBack = relatePos.X < 0;
                    }
                    else
                    {
                        // A tap in the direction opposite the current heading toggles MoveBack,
                        // reversing travel.
                        var direction = Tools.GenericTools.GetDirection(relatePos, 200);
                        if (GameObjects.GameData.CityLine.ReverseDirection(currentBoat.Direction) == direction)
                        {
                            currentBoat.MoveBack = !currentBoat.MoveBack;
                        }
                        // Every clause of this test requires direction to equal
                        // currentBoat.Direction, so the 10 pixel nudge happens only when the tap
                        // repeats the current heading.
                        if ((currentBoat.Direction == GameObjects.GameData.Direction.Right
                                && direction == GameObjects.GameData.Direction.Right && currentBoat.TravelMode == GameObjects.GameData.TravelMode.BoatSeaCoast)
                                || currentBoat.Direction == direction
                                || currentBoat.TravelMode == GameObjects.GameData.TravelMode.BoatSeaIsland
                                && direction == currentBoat.Direction)
                        {
                            // Diagonals move 10 pixels on both axes; for example, RightDown moves
                            // the boat from (300, 200) to (310, 210).
                            switch (direction)
                            {
                                case GameObjects.GameData.Direction.Right:
                                    currentBoat.BoatSeaPos.X += 10;
                                    break;
                                case GameObjects.GameData.Direction.RightDown:
                                    currentBoat.BoatSeaPos.X += 10;
                                    currentBoat.BoatSeaPos.Y += 10;
                                    break;
                                case GameObjects.GameData.Direction.Down:
                                    currentBoat.BoatSeaPos.Y += 10;
                                    break;
                                case GameObjects.GameData.Direction.LeftDown:
                                    currentBoat.BoatSeaPos.X -= 10;
                                    currentBoat.BoatSeaPos.Y += 10;
                                    break;
                                case GameObjects.GameData.Direction.Left:
                                    currentBoat.BoatSeaPos.X -= 10;
                                    break;
                                case GameObjects.GameData.Direction.LeftUp:
                                    currentBoat.BoatSeaPos.X -= 10;
                                    currentBoat.BoatSeaPos.Y -= 10;
                                    break;
                                case GameObjects.GameData.Direction.Up:
                                    currentBoat.BoatSeaPos.Y -= 10;
                                    break;
                                case GameObjects.GameData.Direction.RightUp:
                                    currentBoat.BoatSeaPos.X += 10;
                                    currentBoat.BoatSeaPos.Y -= 10;
                                    break;
                            }
                            // A nudge switches coast or island travel to open-sea travel.
                            currentBoat.TravelMode = GameObjects.GameData.TravelMode.BoatSea;
                        }
                        // The heading always follows the last tap. A tap in a new, non-opposite
                        // direction therefore only turns the boat, and the next tap that way moves
                        // it.
                        currentBoat.Direction = direction;
                    }
                }
            }
            base.HandleInput(sender, gameTime);
        }

        /// <summary>
        /// Map height depends on whether ContainProduct reports the product as owned: 3200 if it
        /// is, 2048 if not, with the width 2500 either way. The info value filled by the call is
        /// not read here.
        /// </summary>
        public void SetScreenSize()
        {
            SeasonContracts.GamePay info = null;
            if (InAppPaymentBase.Current.ContainProduct("SouthChina", ref info))
            {
                mapWidth = 2500;
                mapHeight = 3200;
            }
            else
            {
                mapWidth = 2500;
                mapHeight = 2048;
            }
        }

        /// <summary>
        /// Points the control panel at a city and picks the view. An own city, or the city where
        /// BattleHero stands, gets full city controls; any other city gets info only. A null city
        /// or a missing control panel leaves everything unchanged.
        /// </summary>
        public void SetViewCity(GameObjects.GameDataExpand.CityData cityData)
        {
            if (cityData != null && GamePanels.ControlPanels.ControlPanel.Current != null)
            {
                // Coming from an empty selection restarts the panel's entry timer from fully
                // transparent. Switching between selections keeps the current alpha.
                if (GamePanels.ControlPanels.ControlPanel.Current.nowCity == null
                        && GamePanels.ControlPanels.ControlPanel.Current.nowTravel == null)
                {
                    GamePanels.ControlPanels.ControlPanel.Current.EntryTime = 0;
                    GamePanels.ControlPanels.ControlPanel.Current.alphaColor = Microsoft.Xna.Framework.Color.White * 0f;
                }
                GamePanels.ControlPanels.ControlPanel.Current.nowCity = cityData;
                GamePanels.ControlPanels.ControlPanel.Current.nowTravel = null;
                GamePanels.ControlPanels.ControlPanel.Current.ControlType = GamePanels.ControlPanels.ControlType.City;
                GamePanels.ControlPanels.ControlPanel.Current.CityViewType = GamePanels.ControlPanels.CityViewType.All;
                GamePanels.ControlPanels.ControlPanel.Current.panelInfo = new GamePanels.ControlPanels.ControlPanelInfo(cityData, null);
                // Each call builds a new ControlPanelInfo with its own Back handler. Back returns
                // the control panel to its previous state and drops the info.
                GamePanels.ControlPanels.ControlPanel.Current.panelInfo.OnBack += (sender0, e0) =>
                {
                    if (GamePanels.ControlPanels.ControlPanel.Current != null)
                    {
                        GamePanels.ControlPanels.ControlPanel.Current.panelButtonBack();
                        GamePanels.ControlPanels.ControlPanel.Current.panelInfo = null;
                    }
                };
                if (GamePanels.ControlPanels.ControlPanel.Current.ControlType == GamePanels.ControlPanels.ControlType.Map
                        || GamePanels.ControlPanels.ControlPanel.Current.ControlType == GamePanels.ControlPanels.ControlType.Blank)
                {
                    GamePanels.ControlPanels.ControlPanel.Current.preControlType = GamePanels.ControlPanels.ControlPanel.Current.ControlType;
                }
                // An own city or the BattleHero's city: OwnCityViewInfo decides between the info
                // view and the full city view, and the change button is enabled.
                if (cityData.IsOwn || (GameManager.Session.Singleton.GameDataExpand != null && GameManager.Session.Singleton.GameDataExpand.BattleHero != null
                    && GameManager.Session.Singleton.GameDataExpand.BattleHero.AtCity == cityData.Name))
                {
                    if (GamePanels.ControlPanels.ControlPanel.Current.OwnCityViewInfo)
                    {
                        GamePanels.ControlPanels.ControlPanel.Current.ControlType = GamePanels.ControlPanels.ControlType.Info;
                    }
                    else
                    {
                        GamePanels.ControlPanels.ControlPanel.Current.ControlType = GamePanels.ControlPanels.ControlType.City;
                        GamePanels.ControlPanels.ControlPanel.Current.CityViewType = GamePanels.ControlPanels.CityViewType.All;
                    }
                    if (GamePanels.ControlPanels.ControlPanel.Current.btChange != null)
                    {
                        GamePanels.ControlPanels.ControlPanel.Current.btChange.Enable = true;
                    }
                }
                else
                {
                    // Any other city: info view only, with the change button disabled.
                    GamePanels.ControlPanels.ControlPanel.Current.ControlType = GamePanels.ControlPanels.ControlType.Info;
                    if (GamePanels.ControlPanels.ControlPanel.Current.btChange != null)
                    {
                        GamePanels.ControlPanels.ControlPanel.Current.btChange.Enable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Travel counterpart of SetViewCity: it clears nowCity, sets nowTravel and chooses the
        /// view by ownership. A null travel does nothing. ControlPanel.Current and its btChange are
        /// used without checks here, so both must exist.
        /// </summary>
        public void SetViewTravel(GameObjects.GameDataExpand.Travel travel)
        {
            if (travel != null)
            {
                if (GamePanels.ControlPanels.ControlPanel.Current.nowCity == null
                    && GamePanels.ControlPanels.ControlPanel.Current.nowTravel == null)
                {
                    GamePanels.ControlPanels.ControlPanel.Current.EntryTime = 0;
                    GamePanels.ControlPanels.ControlPanel.Current.alphaColor = Microsoft.Xna.Framework.Color.White * 0f;
                }
                GamePanels.ControlPanels.ControlPanel.Current.nowCity = null;
                GamePanels.ControlPanels.ControlPanel.Current.nowTravel = travel;
                GamePanels.ControlPanels.ControlPanel.Current.ControlType = GamePanels.ControlPanels.ControlType.Travel;
                GamePanels.ControlPanels.ControlPanel.Current.TravelViewType = GamePanels.ControlPanels.TravelViewType.All;
                GamePanels.ControlPanels.ControlPanel.Current.panelInfo = new GamePanels.ControlPanels.ControlPanelInfo(null, travel);
                GamePanels.ControlPanels.ControlPanel.Current.panelInfo.OnBack += (sender0, e0) =>
                {
                    GamePanels.ControlPanels.ControlPanel.Current.panelButtonBack();
                    GamePanels.ControlPanels.ControlPanel.Current.panelInfo = null;
                };
                if (GamePanels.ControlPanels.ControlPanel.Current.ControlType == GamePanels.ControlPanels.ControlType.Map
                    || GamePanels.ControlPanels.ControlPanel.Current.ControlType == GamePanels.ControlPanels.ControlType.Blank)
                {
                    GamePanels.ControlPanels.ControlPanel.Current.preControlType = GamePanels.ControlPanels.ControlPanel.Current.ControlType;
                }
                // Own travel: OwnTravelViewInfo picks the info view over the travel view, and the
                // change button is enabled. A foreign travel gets info only with the button
                // disabled.
                if (travel.IsOwn)
                {
                    if (GamePanels.ControlPanels.ControlPanel.Current.OwnTravelViewInfo)
                    {
                        GamePanels.ControlPanels.ControlPanel.Current.ControlType = GamePanels.ControlPanels.ControlType.Info;
                    }
                    else
                    {
                        GamePanels.ControlPanels.ControlPanel.Current.ControlType = GamePanels.ControlPanels.ControlType.Travel;
                        GamePanels.ControlPanels.ControlPanel.Current.CityViewType = GamePanels.ControlPanels.CityViewType.All;
                    }
                    GamePanels.ControlPanels.ControlPanel.Current.btChange.Enable = true;
                }
                else
                {
                    GamePanels.ControlPanels.ControlPanel.Current.ControlType = GamePanels.ControlPanels.ControlType.Info;
                    GamePanels.ControlPanels.ControlPanel.Current.btChange.Enable = false;
                }
            }
        }

        /// <summary>
        /// Per-frame logic. The error check comes first, and isButtonPressed is cleared before
        /// anything this frame can set it. Animations run whenever the session is active. Only
        /// after that do tutorial state and selection mode decide which panel and which map
        /// interaction get input. Several early returns fire once a control-panel button has been
        /// pressed, so one tap never both presses a button and selects a map object.
        /// </summary>
        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (!string.IsNullOrEmpty(GameManager.CoreGame.Current.err))
            {
                // In error mode only the error popup runs, and everything else freezes until it is
                // accepted.
                this.errPanel.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                return;
            }
            if (GamePanels.ControlPanels.ControlPanel.Current != null)
            {
                // Cleared at frame start, so a true value read later in this frame comes from this
                // frame's input.
                GamePanels.ControlPanels.ControlPanel.Current.isButtonPressed = false;
            }
            // When UpdatePre returns true, the frame ends before base.Update and all map logic.
            if (UpdatePre(gameTime))
            {
                return;
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (GamePanels.ControlPanels.ControlPanel.Current != null)
            {
                GamePanels.ControlPanels.ControlPanel.Current.checkContent = null;
            }
            // Without an active session no animation, map or UI logic runs.
            if (!SeasonBase.SessionActive)
            {
                return;
            }
            // The shared sprites advance once per frame, however many cities or travels display
            // them.
            if (flagTextures != null && flagTextures.Keys != null)
            {
                foreach (var item in flagTextures.Keys)
                {
                    var flag = flagTextures[item];
                    if (flag != null)
                    {
                        flag.UpdateFrame(gameTime);
                    }
                }
            }
            if (armyCharacters != null && armyCharacters.Keys != null)
            {
                foreach (var item in armyCharacters.Keys)
                {
                    var army = armyCharacters[item];
                    if (army != null)
                    {
                        army.UpdateFrame(gameTime);
                    }
                }
            }
            if (battleTexture != null)
            {
                battleTexture.UpdateFrame(gameTime);
            }
            if (TalkTextureList != null && TalkTextureList.Count > 0)
            {
                // Locks Current's list, which is this same list whenever this screen is Current.
                // Bubble positions always update; their animation runs only while this screen is
                // active and uncovered.
                lock (Current.TalkTextureList)
                {
                    for (int i = 0; i < TalkTextureList.Count; i++)
                    {
                        TalkTextureList[i]?.SetPosition();
                        if (this.IsActive && !coveredByOtherScreen)
                        {
                            TalkTextureList[i]?.Update(gameTime);
                        }
                    }
                }
            }
            // City effects animate every frame, independent of selection mode or open panels.
            GameManager.Session.Singleton.GameDataExpand.CityDataList.ForEach(cd =>
            {
                if (cd.CharacterEffect != null)
                {
                    cd.CharacterEffect.Update(gameTime);
                }
            });
            // TravelList is locked for each read on this screen, here while every travel effect
            // advances.
            lock (GameManager.Session.Singleton.GameDataExpand.TravelList)
            {
                GameManager.Session.Singleton.GameDataExpand.TravelList.ForEach(ta =>
                {
                    if (ta != null && ta.CharacterEffect != null)
                    {
                        ta.CharacterEffect.Update(gameTime);
                    }
                });
            }
            if (GamePanels.ControlPanels.ControlPanel.Current != null
                && GamePanels.ControlPanels.ControlPanel.Current.isButtonPressed)//按钮执行后 直接退出
            {
                return;
            }
            // Tutorial mode waits two seconds after entry, then pans over the map unless
            // HasTutorial is set. When the pan ends or is skipped, the view centres on the current
            // position, tutorial mode ends and the opening story event starts.
            if (Session.Singleton.GameDataExpand.IsTutorialMode)
            {
                if (this.EntryTime <= 2)
                {
                    return;
                }
                // The pan runs in four phases of ALLBIRDVIEWTIME / 4 = 1.5 s each: right and up,
                // right and down, left and down, left and up. It moves 6 pixels per frame per axis
                // and skips any step that would leave the map. With mapWidth 2500 and a screen
                // width of 800, X stops at 1700.
                if (this.birdViewTime < this.ALLBIRDVIEWTIME && !Session.Singleton.GameDataExpand.HasTutorial)
                {
                    // A tap jumps birdViewTime to the end and ends tutorial mode at once. This
                    // frame still applies one last-phase step, because the timer then exceeds
                    // three quarters of the total.
                    if (GameManager.InputManager.IsPressed)
                    {
                        this.birdViewTime = this.ALLBIRDVIEWTIME;
                        GamePanels.ControlPanels.ControlPanel.GoToNowLive(this.IsGoToNowLive);
                        Session.Singleton.GameDataExpand.IsTutorialMode = false;
                        SanguoSeasonGame.GameManager.StoryManager.ActiveStartEvent(Session.Singleton.GameDataExpand, Session.Singleton.GameDataExpand.GameType);
                    }
                    this.birdViewTime += gameTime;
                    int moveStep = 6;
                    if (this.birdViewTime <= ALLBIRDVIEWTIME / 4f)
                    {
                        if (this.screenPos.X + SWidth + moveStep <= this.mapWidth)
                        {
                            this.screenPos.X += moveStep;
                        }
                        if (this.screenPos.Y - moveStep / 1 >= 0)
                        {
                            this.screenPos.Y -= moveStep / 1;
                        }
                    }
                    else if (this.birdViewTime <= ALLBIRDVIEWTIME / 2f)
                    {
                        // In the middle phase, 960*640 and 1136*640 stop 20 pixels short of the
                        // right edge.
                        if (Session.Resolution == "800*480")
                        {
                            if (this.screenPos.X + SWidth + moveStep <= this.mapWidth)
                            {
                                this.screenPos.X += moveStep;
                            }
                        }
                        else if (Session.Resolution == "960*640")
                        {
                            if (this.screenPos.X + SWidth + moveStep <= this.mapWidth - 20)
                            {
                                this.screenPos.X += moveStep;
                            }
                        }
                        else if (Session.Resolution == "1136*640")
                        {
                            if (this.screenPos.X + SWidth + moveStep <= mapWidth - 20)
                            {
                                this.screenPos.X += moveStep;
                            }
                        }
                        else
                        {
                            if (this.screenPos.X + SWidth + moveStep <= this.mapWidth)
                            {
                                this.screenPos.X += moveStep;
                            }
                        }
                        if (this.screenPos.Y + SHeight + moveStep / 1 <= this.mapHeight)
                        {
                            this.screenPos.Y += moveStep / 1;
                        }
                    }
                    else if (this.birdViewTime <= ALLBIRDVIEWTIME / 4f * 3)
                    {
                        if (this.screenPos.X - moveStep >= 0)
                        {
                            this.screenPos.X -= moveStep;
                        }
                        if (this.screenPos.Y + SHeight + moveStep / 1 <= this.mapHeight)
                        {
                            this.screenPos.Y += moveStep / 1;
                        }
                    }
                    else
                    {
                        if (this.screenPos.X - moveStep >= 0)
                        {
                            this.screenPos.X -= moveStep;
                        }
                        if (this.screenPos.Y - moveStep / 1 >= 0)
                        {
                            this.screenPos.Y -= moveStep / 1;
                        }
                    }
                }
                else
                {
                    // Reached once the pan time has run out, or straight away when HasTutorial is
                    // set, which skips the pan entirely.
                    GamePanels.ControlPanels.ControlPanel.GoToNowLive(this.IsGoToNowLive);
                    Session.Singleton.GameDataExpand.IsTutorialMode = false;
                    SanguoSeasonGame.GameManager.StoryManager.ActiveStartEvent(Session.Singleton.GameDataExpand, Session.Singleton.GameDataExpand.GameType);
                }
            }
            else
            {
                // Pinning the timer means that if tutorial mode is switched on again, it goes
                // straight to the live view instead of replaying the pan.
                this.birdViewTime = ALLBIRDVIEWTIME;
                if (this.SelectTargetType == SelectTargetType.None)
                {
                    // Only the first open panel, in the order guide, chat, task, act, popup, is
                    // updated. The map, arrows and skills get nothing while any of them is open.
                    if (this.SeasonGuidePanel != null)
                    {
                        this.SeasonGuidePanel.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                    }
                    else if (this.seasonChatPanel != null)
                    {
                        this.seasonChatPanel.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                    }
                    else if (this.seasonTaskPanel != null)
                    {
                        this.seasonTaskPanel.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                    }
                    else if (this.SeasonActPanel != null)
                    {
                        this.SeasonActPanel.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                    }
                    else if (this.PopUpPanel != null)
                    {
                        this.PopUpPanel.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                    }
                    else
                    {
                        // The simulation, the secondary popup and the control panel pause while
                        // another screen covers this one or a skill target is being picked.
                        // Session.Update also needs the Blank view and this screen on top of the
                        // stack.
                        if (this.IsActive && !coveredByOtherScreen && this.SelectTargetType != SelectTargetType.UseSkill)
                        {
                            if (this.MainContentView == MainContentView.Blank
                                && ScreenManager.Screens.Last() is MainGameScreen)
                            {
                                GameManager.Session.Update(gameTime);
                            }
                            if (this.PopUp2Panel != null)
                            {
                                this.PopUp2Panel.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                            }
                            if (GamePanels.ControlPanels.ControlPanel.Current != null)
                            {
                                GamePanels.ControlPanels.ControlPanel.Current.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                            }
                        }
                        // Stop here when the control panel took the tap, before arrows, skills or
                        // map picking can react to it.
                        if (GamePanels.ControlPanels.ControlPanel.Current != null && GamePanels.ControlPanels.ControlPanel.Current.isButtonPressed)//按钮执行后 直接退出
                        {
                            return;
                        }
                        if (arrowList != null)
                        {
                            // Each element is read inside its own try, so an arrow list that
                            // shrinks during the loop makes it skip an entry instead of throwing.
                            for (int i = 0; i < arrowList.Count; i++)
                            {
                                var arrow = default(GamePanels.Arrow);
                                try
                                {
                                    arrow = arrowList[i];
                                }
                                catch
                                { continue; }
                                if (arrow == null)
                                {
                                    continue;
                                }
                                else
                                {
                                    arrow.Update(gameTime);
                                }
                            }
                        }
                        if (SkillPlayList != null && SkillPlayList.Count > 0)
                        {
                            // Iterating backwards keeps the loop valid if an entry is removed from
                            // the list during its own Update.
                            for (int i = SkillPlayList.Count - 1; i >= 0; i--)
                            {
                                if (SkillPlayList[i] != null)
                                {
                                    SkillPlayList[i].Update(gameTime);
                                }
                            }
                        }
                        if (this.MainContentView == MainContentView.Blank)
                        {
                            // Map input is ignored while the pointer is over the control panel. A
                            // drag pans the view. A tap selects the first travel under it, or the
                            // first city when no travel is hit, so an army takes priority over the
                            // city it stands in.
                            if (GamePanels.ControlPanels.ControlPanel.Current != null && !GamePanels.ControlPanels.ControlPanel.Current.InControlPanel())
                            {
                                if (GameManager.InputManager.IsMoved)
                                {
                                    ProcessMove();
                                }
                                else if (GameManager.InputManager.IsPressed)
                                {
                                    GameObjects.GameDataExpand.Travel ret = null;
                                    lock (GameManager.Session.Singleton.GameDataExpand.TravelList)
                                    {
                                        ret = GameManager.Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(tr => IsInTravel(poX, poY, tr));
                                    }
                                    if (ret != null)
                                    {
                                        SetViewTravel(ret);
                                    }
                                    else
                                    {
                                        var city = GameManager.Session.GameData.CityList.FirstOrDefault(ci => IsInCity(poX, poY, ci));
                                        if (city != null)
                                        {
                                            // The static City is turned into its CityData before
                                            // the panel opens.
                                            var cityData = GameObjects.GameDataManager.CityDataManager.CityData(city);
                                            SetViewCity(cityData);
                                        }
                                    }
                                }
                            }
                        }
                        else if (this.MainContentView == MainContentView.ViewTreasure)
                        {
                            if (this.treasurePanel != null)
                            {
                                // Treasure and credit panels are updated at BasePosition, the
                                // other content panels at zero.
                                this.treasurePanel.Update(this.BasePosition, gameTime);
                            }
                        }
                        else if (this.MainContentView == MainContentView.ViewCredit)
                        {
                            if (this.creditPanel != null)
                            {
                                this.creditPanel.Update(this.BasePosition, gameTime);
                            }
                        }
                        else if (this.MainContentView == MainContentView.OneGeneral)
                        {
                            // In the general view, an open treasure panel takes input instead of
                            // the general panel; Draw applies the same rule.
                            if (this.treasurePanel != null)
                            {
                                this.treasurePanel.Update(this.BasePosition, gameTime);
                            }
                            else if (this.generalPanel != null)
                            {
                                this.generalPanel.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                            }
                        }
                        else if (this.MainContentView == MainContentView.SelectGeneral)
                        {
                            if (this.generalSelectPanel != null)
                            {
                                this.generalSelectPanel.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                            }
                        }
                        else if (this.MainContentView == MainContentView.OneArmy)
                        {
                            if (this.armyPanel != null)
                            {
                                this.armyPanel.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                            }
                        }
                    }
                }
                else if (this.SelectTargetType == SelectTargetType.MoveForces || this.SelectTargetType == SelectTargetType.UseSkill)
                {
                    // Target picking: the select panel updates, drags pan the view, and a tap
                    // looks up both a travel and a city under it.
                    if (this.selectTargetPanel != null)
                    {
                        this.selectTargetPanel.Update(Microsoft.Xna.Framework.Vector2.Zero, gameTime);
                    }
                    if (GameManager.InputManager.IsMoved)
                    {
                        ProcessMove();
                    }
                    else if (GameManager.InputManager.IsPressed)
                    {
                        GameObjects.GameDataExpand.Travel ret = null;
                        lock (GameManager.Session.Singleton.GameDataExpand.TravelList)
                        {
                            ret = GameManager.Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(tr => IsInTravel(poX, poY, tr));
                        }
                        var cityData = GameManager.Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => IsInCity(poX, poY, cd.City));
                        if (ret != null || cityData != null)
                        {
                            // MoveForces: CanBeTouched must report the target reachable from the
                            // panel's current city or travel. If a travel and a city are both hit,
                            // the travel becomes the target.
                            if (SelectTargetType == SelectTargetType.MoveForces)
                            {
                                if (GameObjects.GameDataManager.CityLineManager.CanBeTouched(cityData, ret,
                                    GamePanels.ControlPanels.ControlPanel.Current.nowCity, GamePanels.ControlPanels.ControlPanel.Current.nowTravel))
                                {
                                    if (ret != null)
                                    {
                                        var panelTravel = GamePanels.ControlPanels.ControlPanel.Current.panelTravel as GamePanels.ControlPanels.ControlPanelTravel;
                                        if (panelTravel != null)
                                        {
                                            panelTravel.targetTravel = ret;
                                        }
                                    }
                                    else if (cityData != null)
                                    {
                                        var panelTravel = GamePanels.ControlPanels.ControlPanel.Current.panelTravel as GamePanels.ControlPanels.ControlPanelTravel;
                                        if (panelTravel != null)
                                        {
                                            panelTravel.targetCityData = cityData;
                                        }
                                    }
                                    // Accepting a target leaves picking mode, closes the panel,
                                    // and invokes OnSelectedTarget once before clearing it. The
                                    // return skips the rest of the frame.
                                    SelectTargetType = SelectTargetType.None;
                                    selectTargetPanel = null;
                                    if (OnSelectedTarget != null)
                                    {
                                        OnSelectedTarget(null, null);
                                        OnSelectedTarget = null;
                                    }
                                    return;
                                }
                                else if (this.selectTargetPanel is GamePanels.SelectTargetPanel)
                                {
                                    // An unreachable target keeps picking mode on and shows a
                                    // message on the panel instead.
                                    var selectTargetPanel = this.selectTargetPanel as GamePanels.SelectTargetPanel;
                                    if (selectTargetPanel != null)
                                    {
                                        selectTargetPanel.Message = "目标不能直接到达请更改";
                                    }
                                }
                            }
                            else if (GamePanels.ControlPanels.ControlPanel.Current != null)
                            {
                                // UseSkill: CheckSkillTarget decides and may rewrite infoMessage.
                                // On success both hits are stored, so SelectTravel and
                                // SelectCityData can be set together or one of them can be null.
                                if (SkillPlayManager.CheckSkillTarget(this.SelectSkillOwner, GamePanels.ControlPanels.ControlPanel.Current.nowCity,
                                        GamePanels.ControlPanels.ControlPanel.Current.nowTravel, cityData, ret, ref this.infoMessage))
                                {
                                    SelectTravel = ret;
                                    SelectCityData = cityData;
                                    SelectTargetType = SelectTargetType.None;
                                    selectTargetPanel = null;
                                    if (OnSelectedTarget != null)
                                    {
                                        OnSelectedTarget(null, null);
                                        OnSelectedTarget = null;
                                    }
                                    return;
                                }
                                else if (this.selectTargetPanel is GamePanels.SelectTargetPanel)
                                {
                                    // A refused skill target keeps picking mode on and shows the
                                    // reason CheckSkillTarget left in infoMessage.
                                    var selectTargetPanel = this.selectTargetPanel as GamePanels.SelectTargetPanel;
                                    if (selectTargetPanel != null)
                                    {
                                        selectTargetPanel.Message = this.infoMessage;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clamps the viewport to the map, keeping a 5 pixel margin on the right and bottom.
        /// Example: mapWidth 2500 and a screen width of 800 allow X from 0 to 1695.
        /// </summary>
        private void ProcessScreenPos()
        {
            if (this.screenPos.X < 0)
            {
                this.screenPos.X = 0;
            }
            else if (this.screenPos.X > this.mapWidth - SWidth - 5)
            {
                this.screenPos.X = this.mapWidth - SWidth - 5;
            }
            if (this.screenPos.Y < 0)
            {
                this.screenPos.Y = 0;
            }
            else if (this.screenPos.Y > this.mapHeight - SHeight - 5)
            {
                this.screenPos.Y = this.mapHeight - SHeight - 5;
            }
        }

        /// <summary>
        /// Pans by the input's drag delta, subtracting it so the map follows the finger. Dragging
        /// 30 pixels right lowers screenPos.X by 30, and the result is then clamped.
        /// </summary>
        protected void ProcessMove()
        {
            if (GameManager.InputManager.IsMoved)
            {
                this.screenPos.X -= GameManager.InputManager.PoXMove;
                this.screenPos.Y -= GameManager.InputManager.PoYMove;
                ProcessScreenPos();
            }
        }

        /// <summary>
        /// Centres the view on map point (1250, 1024), subject to SetScreenPos clamping.
        /// </summary>
        public void GoToCenter()
        {
            SetScreenPos(new Microsoft.Xna.Framework.Vector2(1250f, 1024f));
        }

        /// <summary>
        /// Centres the viewport on a map point by subtracting half the screen size, then clamps to
        /// the map without the 5 pixel margin ProcessScreenPos keeps. Example: pos (1250, 1024) on
        /// an 800 by 480 screen gives (850, 784).
        /// </summary>
        public void SetScreenPos(Microsoft.Xna.Framework.Vector2 pos)
        {
            this.screenPos = pos - new Microsoft.Xna.Framework.Vector2(SWidth / 2, SHeight / 2);
            if (this.screenPos.X < 0)
            {
                this.screenPos.X = 0;
            }
            if (this.screenPos.Y < 0)
            {
                this.screenPos.Y = 0;
            }
            if (this.screenPos.X> this.mapWidth - SWidth)
            {
                this.screenPos.X = this.mapWidth - SWidth;
            }
            if (this.screenPos.Y > this.mapHeight - SHeight)
            {
                this.screenPos.Y = this.mapHeight - SHeight;
            }
        }

        /// <summary>
        /// Draws back to front: map tiles; then either the error popup or, if the session is
        /// inactive, nothing more. Next come city sprites and names, flags, owner avatars and
        /// capitals, travels, battles, skills and speech bubbles, and finally the UI panels unless
        /// in tutorial mode. The panel precedence mirrors Update, except for PopUpPanel.
        /// </summary>
        public override void Draw()
        {
            DrawPre();
            // The map is stitched from tiles split at 2048: Map-1 at top left, Map-2 a 452 wide
            // strip to its right, Map-3 below Map-1 and Map-4 below Map-2. Each tile is drawn with
            // a source rectangle cut from the viewport, at the screen offset where its edge falls.
            int posX = System.Convert.ToInt32(this.screenPos.X);
            int posY = System.Convert.ToInt32(this.screenPos.Y);
            if (this.screenPos.Y <= this.tempY)
            {
                // Top row only. Past tempX, Map-1's source is narrowed by posX - tempX and Map-2
                // fills the rest from screen X 2048 - screenPos.X. Example with an 800 wide screen
                // and tempX 1248: posX 1400 gives a 648 wide Map-1 slice, with Map-2 starting at X
                // 648.
                Microsoft.Xna.Framework.Rectangle rectangleMap = new Microsoft.Xna.Framework.Rectangle(posX, posY, posX > tempX ? SWidth - (posX - tempX) : SWidth, SHeight);
                GameManager.CacheManager.Draw("MainGame\\Map-1", Microsoft.Xna.Framework.Vector2.Zero, rectangleMap, Microsoft.Xna.Framework.Color.White);
                if (this.screenPos.X> tempX)
                {
                    rectangleMap = new Microsoft.Xna.Framework.Rectangle(0, posY, 452, SHeight);
                    GameManager.CacheManager.Draw("MainGame\\Map-2", new Microsoft.Xna.Framework.Vector2(2048f - this.screenPos.X, 0f), rectangleMap, Microsoft.Xna.Framework.Color.White);
                }
            }
            else if (tempY < this.screenPos.Y && this.screenPos.Y < 2048f)
            {
                // The viewport straddles the horizontal seam, so both rows are drawn. The lower
                // tiles start at screen Y 2048 - screenPos.Y and are read from their top edge.
                Microsoft.Xna.Framework.Rectangle rectangleMap = new Microsoft.Xna.Framework.Rectangle(posX, posY, posX > tempX ? SWidth - (posX - tempX) : SWidth, SHeight);
                GameManager.CacheManager.Draw("MainGame\\Map-1", Microsoft.Xna.Framework.Vector2.Zero, rectangleMap, Microsoft.Xna.Framework.Color.White);

                rectangleMap = new Microsoft.Xna.Framework.Rectangle(posX, 0, posX > tempX ? SWidth - (posX - tempX) : SWidth, SHeight);
                GameManager.CacheManager.Draw("MainGame\\Map-3", new Microsoft.Xna.Framework.Vector2(0f, 2048f - this.screenPos.Y), rectangleMap, Microsoft.Xna.Framework.Color.White);
                if (this.screenPos.X > tempX)
                {
                    rectangleMap = new Microsoft.Xna.Framework.Rectangle(0, posY, 452, SHeight);
                    GameManager.CacheManager.Draw("MainGame\\Map-2",
                        new Microsoft.Xna.Framework.Vector2(2048f - this.screenPos.X, 0f), rectangleMap, Microsoft.Xna.Framework.Color.White);

                    rectangleMap = new Microsoft.Xna.Framework.Rectangle(0, 0, 452, SHeight);
                    GameManager.CacheManager.Draw("MainGame\\Map-4",
                        new Microsoft.Xna.Framework.Vector2(2048f - this.screenPos.X, 2048f - this.screenPos.Y), rectangleMap, Microsoft.Xna.Framework.Color.White);
                }
            }
            else if (this.screenPos.Y >= 2048f)
            {
                // Bottom row only, so the source Y is shifted by 2048 into the lower tiles.
                Microsoft.Xna.Framework.Rectangle rectangleMap = new Microsoft.Xna.Framework.Rectangle(posX, posY - 2048, posX > tempX ? SWidth - (posX - tempX) : SWidth, SHeight);
                GameManager.CacheManager.Draw("MainGame\\Map-3", Microsoft.Xna.Framework.Vector2.Zero, rectangleMap, Microsoft.Xna.Framework.Color.White);
                if (this.screenPos.X > tempX)
                {
                    rectangleMap = new Microsoft.Xna.Framework.Rectangle(0, posY - 2048, 452, SHeight);
                    GameManager.CacheManager.Draw("MainGame\\Map-4",
                        new Microsoft.Xna.Framework.Vector2(2048f - this.screenPos.X, 0f), rectangleMap, Microsoft.Xna.Framework.Color.White);
                }
            }

            // Error mode draws the popup over the map and nothing else.
            if (!string.IsNullOrEmpty(GameManager.CoreGame.Current.err))
            {
                this.errPanel.Draw();
                return;
            }
            if (!SeasonBase.SessionActive)
            {
                return;
            }

            // Every static city is drawn, owned or not. pos is the sprite's top-left, offset 36
            // for castles and 26 for other cities. The label uses CityData.ViewName when a
            // CityData's Name matches the city's English name, and otherwise the city's own Name.
            foreach (var city in GameManager.Session.GameData.CityList)
            {
                Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2((city.Position.X - this.screenPos.X - (city.CityType == GameObjects.GameData.CityType.Castle ? 36 : 26)),
                    (city.Position.Y - this.screenPos.Y - 43));
                GameManager.CacheManager.Draw("MainMenu\\City" + (city.CityType == GameObjects.GameData.CityType.Castle ? "1" : "2"),
                    pos + new Microsoft.Xna.Framework.Vector2(-20, 20), Microsoft.Xna.Framework.Color.White);
                Microsoft.Xna.Framework.Vector2 cityNameShowPos = pos + (city.CityType == GameObjects.GameData.CityType.Castle ? new Microsoft.Xna.Framework.Vector2(40, 60) : new Microsoft.Xna.Framework.Vector2(32, 54));
                var cityData = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci => ci.Name == city.English);
                if (cityData == null)
                {
                    GameManager.CacheManager.DrawString(LightAncient, city.Name, cityNameShowPos, 
                        GameManager.SeasonColor.DarkRed, 0, Microsoft.Xna.Framework.Vector2.Zero, 1, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0, false, false);
                }
                else
                {
                    GameManager.CacheManager.DrawString(LightAncient,
                        cityData.ViewName, cityNameShowPos, GameManager.SeasonColor.DarkRed, 0, Microsoft.Xna.Framework.Vector2.Zero, 1, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0, false, false);
                }
            }
            foreach (var cd in Session.Singleton.GameDataExpand.CityDataList)
            {
                // && binds before ||, so in a ZeroBegin game every entry passes; otherwise only
                // entries with a non-empty Owner do.
                if (cd != null && !string.IsNullOrEmpty(cd.Owner) || Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.ZeroBegin)
                {
                    var city = cd.City;
                    if (city != null)
                    {
                        Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2((city.Position.X - this.screenPos.X - (city.CityType == GameObjects.GameData.CityType.Castle ? 36 : 26)),
                    (city.Position.Y - this.screenPos.Y - 43));
                        var flagOwner = cd.DisplayOwner;
                        // Flags are drawn only while pos lies strictly inside the screen, so a
                        // city near the left or top edge loses its flag before its sprite.
                        if (!string.IsNullOrEmpty(flagOwner)
                            && 0 < pos.X && pos.X < SWidth && 0 < pos.Y && pos.Y < SHeight)
                        {
                            if (this.flagTextures.ContainsKey(flagOwner))
                            {
                                // The shared flag's text is rewritten for this city's Owner just
                                // before drawing.
                                this.flagTextures[flagOwner].Text = GameObjects.GameDataManager.CountryManager.GetDisplayOwnerFlag(cd.Owner);
                                this.flagTextures[flagOwner].DrawFrame(pos);
                            }
                        }
                        // An owner who is also listed among the city's generals gets a bordered
                        // avatar to the left of the city.
                        if (!string.IsNullOrEmpty(cd.Owner) && cd.Generals.Contains(cd.Owner))
                        {
                            GameManager.CacheManager.Draw("MainGame\\GeneralBorder2",
                                    pos + new Microsoft.Xna.Framework.Vector2(-34, -4),
                                    Microsoft.Xna.Framework.Color.White);
                            GameManager.CacheManager.DrawGeneralAvatar(
                                        GameObjects.GameDataManager.CountryManager.GetGeneralAvatar(cd.Owner, Session.Singleton.GameDataExpand),
                                        pos + new Microsoft.Xna.Framework.Vector2(-30, 0)
                                        + new Microsoft.Xna.Framework.Vector2(-3, -3), 1, 0.4f);
                        }
                        // A capital gets a HeroGrid border chosen by the flag owner key, plus the
                        // capital marker.
                        if (cd.IsCapital && !string.IsNullOrEmpty(flagOwner))
                        {
                            GameManager.CacheManager.Draw("MainGame\\HeroGrid-Border", flagOwner, pos + new Microsoft.Xna.Framework.Vector2(47, 2), Microsoft.Xna.Framework.Color.White);
                            GameManager.CacheManager.Draw("MainGame\\Capital", pos + new Microsoft.Xna.Framework.Vector2(49, 6), Microsoft.Xna.Framework.Color.White);
                        }
                        // The effect is anchored to the city sprite, so it scrolls with the map.
                        if (cd.CharacterEffect != null)
                        {
                            cd.CharacterEffect.SetPosition(pos - new Microsoft.Xna.Framework.Vector2(29, 42));
                            cd.CharacterEffect.Draw();
                        }
                    }
                }
            }
            int i;
            GameObjects.GameDataExpand.Travel travel;
            // Count is read without the lock and each element under it, taking one lock per
            // element.
            for (i = 0; i < GameManager.Session.Singleton.GameDataExpand.TravelList.Count; i++)
            {
                travel = null;
                lock (GameManager.Session.Singleton.GameDataExpand.TravelList)
                {
                    travel = GameManager.Session.Singleton.GameDataExpand.TravelList[i];
                }
                if (travel != null)
                {
                    var position = travel.GetPosition() - this.screenPos;
                    if (0 < position.X && position.X < SWidth && 0 < position.Y && position.Y < SHeight)
                    {
                        // OwnerFlag, when set, picks the sprite instead of Owner. The shared
                        // sprite takes this travel's Direction before drawing, and only travels
                        // whose position is on screen are drawn.
                        var armyName = string.IsNullOrEmpty(travel.OwnerFlag) ? travel.Owner : travel.OwnerFlag;
                        if (!string.IsNullOrEmpty(armyName) && armyCharacters.ContainsKey(armyName))
                        {
                            var army = armyCharacters[armyName];
                            army.Direction = travel.Direction;
                            army.DrawFrame(position, travel.TravelMode);
                        }
                    }
                    // Effects are positioned and drawn even when the travel itself lies off
                    // screen.
                    if (travel.CharacterEffect != null)
                    {
                        travel.CharacterEffect.SetPosition(position - new Microsoft.Xna.Framework.Vector2(29, 65));
                        travel.CharacterEffect.Draw();
                    }
                }
            }
            for (i = 0; i < GameManager.Session.Singleton.GameDataExpand.BattleFieldList.Count; i++)
            {
                GameObjects.GameDataExpand.BattleField battlefield = GameManager.Session.Singleton.GameDataExpand.BattleFieldList[i];
                // A simple battle shows three flames from one animation, each one frame ahead of
                // the last and offset 10 pixels up-left and down-right.
                if (battlefield.BattleViewType == GameObjects.GameDataExpand.BattleViewType.Simple)
                {
                    Microsoft.Xna.Framework.Vector2 position = battlefield.BattlePosition - this.screenPos - new Microsoft.Xna.Framework.Vector2(29, 27);
                    this.battleTexture.DrawFrame(this.battleTexture.Frame, position);
                    int nextFrame = this.battleTexture.NextFrame(this.battleTexture.Frame, false);
                    this.battleTexture.DrawFrame(nextFrame, position - new Microsoft.Xna.Framework.Vector2(10, 10));
                    nextFrame = this.battleTexture.NextFrame(nextFrame, false);
                    this.battleTexture.DrawFrame(nextFrame, position + new Microsoft.Xna.Framework.Vector2(10, 10));
                }
            }
            // Skill animations are drawn in list order, above armies and battles.
            if (SkillPlayList != null && SkillPlayList.Count > 0)
            {
                SkillPlayList.ForEach(sp =>
                {
                    sp.Draw();
                });
            }
            // Speech bubbles come from the managers for each city and travel, so they sit above
            // the skills.
            GameManager.Session.Singleton.GameDataExpand.CityDataList.ForEach(cd =>
            {
                var tt = GameObjects.GameDataManager.CityDataManager.GetTalkTexture(cd);
                if (tt != null)
                {
                    tt.Draw();
                }
            });
            if (GameManager.Session.Singleton.GameDataExpand.TravelList != null && GameManager.Session.Singleton.GameDataExpand.TravelList.Count > 0)
            {
                lock (GameManager.Session.Singleton.GameDataExpand.TravelList)
                {
                    GameManager.Session.Singleton.GameDataExpand.TravelList.ForEach(ta =>
                    {
                        var tt = GameObjects.GameDataManager.TravelManager.GetTalkTexture(ta);
                        if (tt != null)
                        {
                            tt.Draw();
                        }
                    });
                }
            }

            // All UI panels and arrows stay hidden throughout tutorial mode.
            if (!Session.Singleton.GameDataExpand.IsTutorialMode)
            {
                if (Current.SelectTargetType == SelectTargetType.None)
                {
                    if (this.arrowList != null && this.arrowList.Count > 0)
                    {
                        // Arrows receive -screenPos to convert their map coordinates to the
                        // screen.
                        arrowList.ForEach(at =>
                        {
                            at.Draw(-this.screenPos);
                        });
                    }
                    if (this.SeasonGuidePanel != null)
                    {
                        this.SeasonGuidePanel.Draw();
                    }
                    else if (this.seasonChatPanel != null)
                    {
                        this.seasonChatPanel.Draw();
                    }
                    else if (this.seasonTaskPanel != null)
                    {
                        this.seasonTaskPanel.Draw();
                    }
                    else if (this.SeasonActPanel != null)
                    {
                        this.SeasonActPanel.Draw();
                    }
                    else
                    {
                        if (this.PopUp2Panel != null)
                        {
                            this.PopUp2Panel.Draw();
                        }
                        // The control panel is left out while CoreGame.takePicture is true; null
                        // counts as false.
                        if (!(GameManager.CoreGame.Current.takePicture ?? false)
                            && GamePanels.ControlPanels.ControlPanel.Current != null)
                        {
                            GamePanels.ControlPanels.ControlPanel.Current.Draw();
                        }
                    }
                    // Content panels are drawn after the control panel, so they appear over it.
                    if (this.MainContentView != MainContentView.Blank)
                    {
                        if (this.MainContentView == MainContentView.ViewTreasure)
                        {
                            if (this.treasurePanel != null)
                            {
                                this.treasurePanel.Draw();
                            }
                        }
                        else if (this.MainContentView == MainContentView.ViewCredit)
                        {
                            if (this.creditPanel != null)
                            {
                                this.creditPanel.Draw();
                            }
                        }
                        else if (this.MainContentView == MainContentView.OneGeneral)
                        {
                            if (this.treasurePanel != null)
                            {
                                this.treasurePanel.Draw();
                            }
                            else if (this.generalPanel != null)
                            {
                                this.generalPanel.Draw();
                            }
                        }
                        else if (this.MainContentView == MainContentView.SelectGeneral)
                        {
                            if (this.generalSelectPanel != null)
                            {
                                this.generalSelectPanel.Draw();
                            }
                        }
                        else if (this.MainContentView == MainContentView.OneArmy)
                        {
                            if (this.armyPanel != null)
                            {
                                this.armyPanel.Draw();
                            }
                        }
                    }
                    // PopUpPanel is drawn last, on top, even though Update gives it input only
                    // when no season panel is open.
                    if (this.PopUpPanel != null)
                    {
                        this.PopUpPanel.Draw();
                    }
                }
                else if (Current != null && Current.SelectTargetType == SelectTargetType.MoveForces || this.SelectTargetType == SelectTargetType.UseSkill)
                {
                    // Picking mode hides the other UI and shows only the select panel.
                    if (this.selectTargetPanel != null)
                    {
                        this.selectTargetPanel.Draw();
                    }
                }
            }
            base.Draw();
        }

        /// <summary>
        /// Null-tolerant wrapper around IsInCity.
        /// </summary>
        public bool IsInMoveOnCity(int poX, int poY, GameObjects.GameData.City moveOnCity)
        {
            return moveOnCity != null && IsInCity(poX, poY, moveOnCity);
        }

        /// <summary>
        /// Returns false for null. Otherwise it is a hit by IsInTravel, or a point whose raw poX
        /// and poY fall in the 248 by 178 rectangle with the travel position as its top-left
        /// corner. That second test does not add screenPos.
        /// </summary>
        public bool IsInMoveOnTravel(int poX, int poY, GameObjects.GameDataExpand.Travel moveOnTravel)
        {
            if (moveOnTravel == null)
            {
                return false;
            }
            var position = moveOnTravel.GetPosition();
            return moveOnTravel != null && (IsInTravel(poX, poY, moveOnTravel)
                || (position.X <= poX && poX <= position.X + 248 && position.Y <= poY && poY <= position.Y + 178));
        }
    }
}
