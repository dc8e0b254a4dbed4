/*
 * Runs the heads-up control layer over the main map and the city view. A mode in ControlType picks
 * one of three layouts: a banner with date and location, a minimap, or a side panel for a city or
 * travel with its own action sub-panels. The constructor builds every button and wires press
 * handlers that switch modes and create sub-panels. Update and Draw then dispatch on the same mode
 * each frame. Each sub-panel's OnBack calls panelButtonBack, which picks the next mode from
 * ownership and the saved pre* fields. FindNowLive looks up where the battle hero is, and the
 * constructor and the navigation helpers all rely on it.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.Tools;
using System.Linq;
using SeasonContracts;
using SanguoSeason.GamePanels.ContentPanels;

namespace SanguoSeason.GamePanels.ControlPanels
{
	/// <summary>
	/// Update and Draw branch three ways on ControlType: Common, Map, and the shared
	/// Info/City/Travel side panel.
	/// </summary>
	public class ControlPanel : Panel
	{
		/// <summary>
		/// Current mode. Button handlers, panelButtonBack and EntryCityView write it, and Update
		/// may reset it to Common when nothing is selected.
		/// </summary>
		public ControlType ControlType;
		/// <summary>
		/// Mode that panelButtonBack restores when leaving Info on a travel the player does not
		/// own. EntryCityView also saves the mode here when the city centre opens.
		/// </summary>
		public ControlType preControlType;
		/// <summary>
		/// Set true when btChange opens Info on a city or travel. Cleared when switching to the own
		/// list and by panelButtonBack.
		/// </summary>
		public bool OwnCityViewInfo;
		public bool OwnTravelViewInfo;
		/// <summary>
		/// Chooses which sub-panel City mode updates and draws; All shows the button list.
		/// </summary>
		public CityViewType CityViewType;
		/// <summary>
		/// Restored by panelButtonBack. Every city button sets it to All before opening a
		/// sub-panel, so Back returns to the list.
		/// </summary>
		public CityViewType preCityViewType;
		public BuildingType BuildingType;
		public TravelViewType TravelViewType;
		public TravelViewType preTravelViewType;
		/// <summary>
		/// Anchor for the budget icon, budget text and btPlus. SetPosition derives it from
		/// btTaskGuide's position.
		/// </summary>
		private Vector2 posSilver = Vector2.Zero;

		public bool cityViewInfo;
		/// <summary>
		/// Animated owner flags keyed by the strings in owners. Every lookup checks ContainsKey
		/// first, so an unknown owner draws and animates nothing. The dictionary is static and is
		/// replaced each time the constructor runs.
		/// </summary>
		private static Dictionary<string, AnimatedTexture> flagTravels;

		/// <summary>
		/// Top-left corner of the side panel. Most side-panel buttons are placed relative to it,
		/// and SetPosition overwrites it per resolution.
		/// </summary>
		public Vector2 vecBackBase = new Vector2 (576, 1);
		public Vector2 vecYear = new Vector2 (656, 13);
		public Vector2 vecMap = new Vector2 (537, 3);
		/// <summary>
		/// Starts fully transparent; the fade code in Update raises it to opaque over the first
		/// half second of EntryTime.
		/// </summary>
		public Color alphaColor = Color.White * 0f;
		public ButtonTexture btMagnifier;
		public ButtonTexture btChange;
		public ButtonTexture btStar;
		/// <summary>
		/// Order matters: Update enables buttons by index 0 to 5 and swaps visibility of the last
		/// two by Count-2 and Count-1. The position formula puts the last item in the same slot as
		/// the one before it, so those two share a spot and only one is shown at a time.
		/// </summary>
		private string[] cityControls = new string[] {
			"Human",
			"Army",
			"Strategy",
			"Travel",
			"Entry",
			"Goto"
		};

		/// <summary>
		/// Same layout as cityControls. Search and Goto share the last slot, and Update shows one
		/// or the other depending on whether the hero is in this travel.
		/// </summary>
		private string[] travelControls = new string[] {
			"Human",
			"Army",
			"Strategy",
			"Travel",
			"Search",
			"Goto"
		};

		public ButtonTexture btNowAt;
		private ButtonTexture btMenuScroll;
		private ButtonTexture btTaskGuide;
		private ButtonTexture btChat;
		private ButtonTexture btPlus;

		/// <summary>
		/// Texture key for the viewport rectangle drawn on the minimap. SetPosition chooses it by
		/// resolution.
		/// </summary>
		private string grid;

		/// <summary>
		/// Seconds since the current mode was entered, accumulated in Update. btMagnifier resets it
		/// to 0 to restart the fade and the 0.2 s click guard on the minimap.
		/// </summary>
		public float EntryTime;
		public float alpha = 0f;

		/// <summary>
		/// Cleared at the start of each Update and set by button handlers in the same frame. The
		/// Map branch checks it so a click consumed by a button does not also move the map.
		/// </summary>
		public bool isButtonPressed;

		public CityData capital;
		public CityData nowCity;
		public Travel nowTravel;

		/// <summary>
		/// When true, the task guide and menu scroll are neither updated nor drawn. Null or false
		/// shows them.
		/// </summary>
		public bool? checkContent;

		public AlphaTexture atNew;

		public List<ButtonTexture> btCityControls;
		public List<ButtonTexture> btTravelControls;

		public ControlPanelBase panelInfo;
		public ControlPanelBase panelHuman;
		public ControlPanelBase panelArmy;
		public ControlPanelBase panelStrategy;
		public ControlPanelBase panelTravel;
		public ControlPanelBase panelCity;

		/// <summary>
		/// Static instance that panelButtonBack writes isButtonPressed through and that
		/// EntryCityView hands to CityViewScreen. Nothing in this class assigns it.
		/// </summary>
		public static ControlPanel Current;

		/// <summary>
		/// One-shot listeners: ActiveOnExitCityView raises them once with null sender and args,
		/// then drops them all.
		/// </summary>
		public event EventHandler OnExitCityView;
		public bool HasOnExitCityView
		{
			get
			{
				return OnExitCityView != null;
			}
		}
		public void ActiveOnExitCityView ()
		{
			if (OnExitCityView != null) {
				OnExitCityView (null, null);
				OnExitCityView = null;
			}
		}

		/// <summary>
		/// Keys for flagTravels. Each key gets a flag animation whose frame name is the key
		/// followed by "LeftUp".
		/// </summary>
		private string[] owners = new string[] { "Liu Bei", "Cao Cao", "Sun Quan", "Commander", "General" };
		/// <summary>
		/// Handlers are lambdas that read fields only when pressed, so btMagnifier's handler can
		/// refer to btStar even though btStar is created later. SetPosition has to run last,
		/// because it repositions every button created here.
		/// </summary>
		public ControlPanel ()
		{
			btNowAt = new ButtonTexture ("MainGame\\BannerS", "BannerS", new Vector2 (685, 58));
			// Centres the map on the battle hero's location and opens its view panel, then marks
			// the press so the map ignores this click.
			btNowAt.OnButtonPress += (sender, e) => {
				GoToNowLive (true);
				isButtonPressed = true;
			};
			btMenuScroll = new ButtonTexture ("Share\\MenuScroll", "MenuScroll")
			{
				Position = new Vector2 (-5f, 406f)
			};
			btMenuScroll.OnButtonPress += (sender, e) => {
				GameMenuScreen gameMenuScreen = new GameMenuScreen ();
				gameMenuScreen.IsPopup = true;
				CoreGame.Current.ScreenManager.AddScreen (gameMenuScreen);
				isButtonPressed = true;
			};

			// Picks the task guide texture name: the hero name in Hegemony games, otherwise the
			// battle name. The substring "HegemonyWarlords" is replaced, and any name containing a
			// hyphen collapses to one shared name.
			string localTaskFlag = "";
			if (Session.Singleton.GameDataExpand.GameType == GameType.Hegemony) {
				localTaskFlag = Session.Singleton.GameDataExpand.HeroName;
			} else {
				localTaskFlag = Session.Singleton.GameDataExpand.BattleName;
			}
			
			localTaskFlag = localTaskFlag.Replace ("HegemonyWarlords", "QunXiongZhuLu");
			if (localTaskFlag.Contains ("-")) {
				localTaskFlag = "ZiBianZhanYi";
			}

			btTaskGuide = new ButtonTexture ("MainGame\\TaskGuide", localTaskFlag)
			{
				Position = new Vector2 (-22, -22)
			};
			// Creates a fresh task panel on the city view if one is active, otherwise on the main
			// screen; an earlier panel is replaced.
			btTaskGuide.OnButtonPress += (sender, e) => {
				if (CityViewScreen.Current != null) {
					CityViewScreen.Current.seasonTaskPanel = new SeasonTaskPanel ();
				} else if (MainGameScreen.Current != null) {
					MainGameScreen.Current.seasonTaskPanel = new SeasonTaskPanel ();
				}	
				isButtonPressed = true;
			};

			atNew = new AlphaTexture ("新");
			atNew.Color = Color.Red;
			btChat = new ButtonTexture ("Share\\Chat", "Chat");
			btChat.OnButtonPress += (sender, e) => {
				if (MainGameScreen.Current != null) {
					MainGameScreen.Current.seasonChatPanel = new SeasonChatPanel ();
				} 
				isButtonPressed = true;
			};

			// Switches to the minimap, shows the star button that leads back, and restarts the
			// fade from transparent.
			btMagnifier = new ButtonTexture ("MainGame\\Magnifier", "Magnifier", new Vector2 (603, 5));
			btMagnifier.OnButtonPress += (sender, e) => {
				ControlType = ControlType.Map;
				btStar.Visible = true;
				EntryTime = 0f;
				alphaColor = Color.White * 0f;
				isButtonPressed = true;
			};
			btStar = new ButtonTexture ("MainGame\\Star", "Star", this.vecBackBase + new Vector2 (176, 9));
			btStar.Visible = false;
			// Leaves the minimap or side panel for Common and forgets the selected city and
			// travel, so the side panel closes.
			btStar.OnButtonPress += (sender, e) => {
				this.nowCity = null;
				this.nowTravel = null;
				isButtonPressed = true;
				ControlType = ControlType.Common;
			};
			btChange = new ButtonTexture ("MainGame\\Change", "Change", this.vecBackBase + new Vector2 (130, 8));
			btChange.Visible = true;
			// Toggles between the Info panel and the player's own City/Travel button list. From
			// Info on an owned city it goes to City mode, using the CityView subtype inside a city
			// view and All otherwise. From Info on an owned travel it goes to Travel mode. In
			// every other case it opens a new Info panel.
			btChange.OnButtonPress += (sender, e) => {
				isButtonPressed = true;
				btChange.Selected = !btChange.Selected;
				if (ControlType == ControlType.Info && nowCity != null && nowCity.IsOwn) {
					btChange.Selected = false;
					OwnCityViewInfo = OwnTravelViewInfo = false;
					ControlType = ControlType.City;
					if (CityViewScreen.Current != null) {
						CityViewType = CityViewType.CityView;
					} else {
						CityViewType = CityViewType.All;
					}
					// The Info panel stays in place here; this extra OnBack handler flips
					// btChange's selected state when that panel later goes back.
					panelInfo.OnBack += (sender0, e0) => {
						btChange.Selected = !btChange.Selected;
					};
				} else if (ControlType == ControlType.Info && nowTravel != null && nowTravel.IsOwn) {
					btChange.Selected = false;	
					OwnCityViewInfo = OwnTravelViewInfo = false;				
					ControlType = ControlType.Travel;
					CityViewType = CityViewType.All;
					panelInfo.OnBack += (sender0, e0) => {
						btChange.Selected = !btChange.Selected;
					};
				} else {
					// Info path: the button stays selected while Info is open. Inside a city view
					// the panel shows the viewed city rather than nowCity.
					btChange.Selected = true;
					if (nowCity != null) {
						OwnCityViewInfo = OwnTravelViewInfo = true;
					} else if (nowTravel != null) {
						OwnCityViewInfo = OwnTravelViewInfo = true;
					}

					CityData tempCityData = nowCity;
					if (CityViewScreen.Current != null) {
						tempCityData = CityViewScreen.Current.viewCityData;
					}

					this.ControlType = ControlType.Info;
					this.panelInfo = new ControlPanelInfo (tempCityData, nowTravel);
					// On Back, panelButtonBack chooses the next mode from ownership first, and
					// only then is the Info panel dropped.
					this.panelInfo.OnBack += (sender0, e0) => {
						panelButtonBack ();
						this.panelInfo = null;
						btChange.Selected = false;
					};
				}
			};
			btPlus = new ButtonTexture ("Share\\Plus", "Plus", new Vector2 (28f, -22f));
			// Opens a CreditPanel on whichever screen is active. On exit it clears the panel from
			// the screen active at that moment, checking the city view first.
			btPlus.OnButtonPress += (sender, e) => {
				CreditPanel creditPanel = new CreditPanel ();
				creditPanel.entryTime = 0f;
				creditPanel.tranTime = 1.5f;
				creditPanel.OnExit += (sender0, e0) => {
					if (CityViewScreen.Current != null) {
						CityViewScreen.Current.creditPanel = null;
						CityViewScreen.Current.MainContentView = MainContentView.None;
					} else {
						MainGameScreen.Current.creditPanel = null;
						MainGameScreen.Current.MainContentView = MainContentView.None;
					}
				};
				if (CityViewScreen.Current != null) {
					CityViewScreen.Current.MainContentView = MainContentView.ViewCredit;
					CityViewScreen.Current.creditPanel = creditPanel;
				} else {
					MainGameScreen.Current.MainContentView = MainContentView.ViewCredit;
					MainGameScreen.Current.creditPanel = creditPanel;
				}
			};

			// Rebuilt on each construction because the dictionary is static; every ControlPanel
			// shares the latest set of animations.
			flagTravels = new Dictionary<string, AnimatedTexture> ();
			foreach (var owner in owners) {
				flagTravels.Add (owner, new AnimatedTexture ("Share\\Flag-Travel", owner + "LeftUp", null, true, 5));
			}

			btCityControls = new List<ButtonTexture> ();
			for (int i = 0; i < cityControls.Length; i++) {
				// y = 198 + slot * 56, where slot is i except for the last item, which reuses i -
				// 1. With 6 items, i = 0..4 give y = 198, 254, 310, 366, 422, and i = 5 (Goto)
				// also gets 422, the same spot as Entry. x is vecBackBase.X + 28.
				ButtonTexture bt = new ButtonTexture ("MainGame\\CityMenu", cityControls [i], this.vecBackBase + new Vector2 (28, 198 + (i != cityControls.Length - 1 ? i : i - 1) * 56));
				// bt is declared inside the loop, so each lambda captures its own button and can
				// dispatch on bt.Name.
				bt.OnButtonPress += (sender, e) => {
					this.preCityViewType = CityViewType.All;
					if (bt.Name == "Human") {
						CityViewType = CityViewType.Human;
						panelHuman = new ControlPanelHuman (nowCity, null);
						panelHuman.OnBack += (sender0, e0) => {
							panelButtonBack ();
							panelHuman = null;
						};
					} else if (bt.Name == "Army") {
						CityViewType = CityViewType.Army;
						panelArmy = new ControlPanelArmy (nowCity, null);
						panelArmy.OnBack += (sender0, e0) => {
							panelButtonBack ();
							panelArmy = null;
						};
					} else if (bt.Name == "Strategy") {
						CityViewType = CityViewType.Strategy;
						panelStrategy = new ControlPanelStrategy (nowCity, null);
						panelStrategy.OnBack += (sender0, e0) => {
							panelButtonBack ();
							panelStrategy = null;
						};
					} else if (bt.Name == "Travel") {
						CityViewType = CityViewType.Travel;
						// With no selected city the view type still switches to Travel; Update and
						// Draw skip panelTravel while it is null.
						if (nowCity != null) {
							panelTravel = new ControlPanelTravel (nowCity, null);
							panelTravel.OnBack += (sender0, e0) => {
								panelButtonBack ();
								panelTravel = null;		
							};
						}
					} else if (bt.Name == "Entry") {
						EntryCityView (nowCity);
					} else if (bt.Name == "Goto") {
						if (Session.Singleton.GameDataExpand.BattleHero != null) {
							if (Session.Singleton.GameDataExpand.BattleHero.AtCityData != null || Session.Singleton.GameDataExpand.BattleHero.AtTravel != null) {
								CityViewType = CityViewType.Travel;
								try {
									panelTravel = new ControlPanelTravel (Session.Singleton.GameDataExpand.BattleHero.AtCityData, Session.Singleton.GameDataExpand.BattleHero.AtTravel);
								} catch (Exception exx) {
									SeasonTools.SendErrMsg ("NewControlPanelTravel",exx);
								}


								if (panelTravel != null) {
									var tPanel = (ControlPanelTravel)panelTravel;
									if (tPanel != null) {
										tPanel.fromCityData = Session.Singleton.GameDataExpand.BattleHero.AtCityData;
										tPanel.fromTravel = Session.Singleton.GameDataExpand.BattleHero.AtTravel;
										if (nowCity != null) {
											tPanel.targetCityData = nowCity;
											tPanel.target = nowCity.ViewName;
										}
										tPanel.results = new string[] { Session.Singleton.GameDataExpand.BattleHeroName };
										tPanel.ApplyResults ();
										panelTravel.OnBack += (sender0, e0) => {
											panelButtonBack ();
											panelTravel = null;
										};
									}
								}
							}
						}
					}
					// Any press counts as consumed, even a name that matched no branch or a branch
					// that did nothing.
					isButtonPressed = true;
				};
				btCityControls.Add (bt);
			}



			btTravelControls = new List<ButtonTexture> ();
			for (int i = 0; i < travelControls.Length; i++) {
				ButtonTexture bt = new ButtonTexture ("MainGame\\CityMenu", travelControls [i], this.vecBackBase + new Vector2 (28, 198 + (i != travelControls.Length - 1 ? i : i - 1) * 56));
				bt.OnButtonPress += (sender, e) => {
					this.preTravelViewType = TravelViewType.All;
					if (bt.Name == "Human") {
						TravelViewType = TravelViewType.Human;
						this.panelHuman = new ControlPanelHuman (null, this.nowTravel);
						this.panelHuman.OnBack += (sender0, e0) => {
							panelButtonBack ();
							this.panelHuman = null;
						};
					} else if (bt.Name == "Army") {
						TravelViewType = TravelViewType.Army;
						this.panelArmy = new ControlPanelArmy (null, this.nowTravel);
						this.panelArmy.OnBack += (sender0, e0) => {
							panelButtonBack ();
							this.panelArmy = null;
						};
					} else if (bt.Name == "Strategy") {
						TravelViewType = TravelViewType.Strategy;
						this.panelStrategy = new ControlPanelStrategy (null, this.nowTravel);
						this.panelStrategy.OnBack += (sender0, e0) => {
							panelButtonBack ();
							this.panelStrategy = null;
						};
					} else if (bt.Name == "Travel") {
						TravelViewType = TravelViewType.Travel;
						if (this.nowTravel != null) {
							this.panelTravel = new ControlPanelTravel (null, this.nowTravel);
							this.panelTravel.OnBack += (sender0, e0) => {
								panelButtonBack ();
								this.panelTravel = null;
							};
						}
					} else if (bt.Name == "Goto") {
						// Travel Goto works like the city version, but the target is the selected
						// travel (targetTravel) rather than a city.
						TravelViewType = TravelViewType.Travel;
						CityData cityData = Session.Singleton.GameDataExpand.BattleHero.AtCityData;
						Travel travel = Session.Singleton.GameDataExpand.BattleHero.AtTravel;
						if (cityData != null || travel != null) {								
							this.panelTravel = new ControlPanelTravel (cityData, travel);
							var tPanel = (ControlPanelTravel)panelTravel;
							tPanel.fromCityData = Session.Singleton.GameDataExpand.BattleHero.AtCityData;
							tPanel.fromTravel = Session.Singleton.GameDataExpand.BattleHero.AtTravel;
							tPanel.targetTravel = this.nowTravel;
							tPanel.results = new string[] { Session.Singleton.GameDataExpand.BattleHeroName };
							tPanel.ApplyResults ();
							this.panelTravel.OnBack += (sender0, e0) => {
								panelButtonBack ();
								this.panelTravel = null;
							};
						}
					} else if (bt.Name == "Search") {
						// Random.Next(0, 2) yields 0 or 1, so either end of the travel's line can
						// be tried first. For example, with ran = 1, cd1 is City2 and cd2 is
						// City1. The event goes to cd1, or to cd2 only if cd1 cannot be found. At
						// most one event is produced.
						CityLine cl = this.nowTravel.GetCityLine ();
						if (cl != null) {
							Random r = new Random ();
							int ran = r.Next (0, 2);
							CityData cd1 = CityDataManager.GetCityData (ran == 0 ? cl.City1 : cl.City2);
							CityData cd2 = CityDataManager.GetCityData (ran == 0 ? cl.City2 : cl.City1);
							if (cd1 != null) {								
								GameAI.ProduceRandomEvent (cd1);
							} else if (cd2 != null) {								
								GameAI.ProduceRandomEvent (cd2);
							}
						}
					}
				};
				btTravelControls.Add (bt);
			}

			// Caches the capital and points nowCity/nowTravel at the battle hero's current
			// location, so the panel opens on it.
			this.capital = CityDataManager.GetCapital ();
			ControlPanel.FindNowLive (ref nowCity, ref nowTravel);
			SetPosition ();
		}

		/// <summary>
		/// Sets only vecBackBase, using the same mapping per resolution as SetPosition; buttons
		/// placed from the old base are not moved.
		/// </summary>
		public void SetPosition1 ()
		{
			if (Session.Resolution == "800*480") {
				this.vecBackBase = new Vector2 (576, 1);
			} else if (Session.Resolution == "960*640") {
				this.vecBackBase = new Vector2 (576, 1);
			} else if (Session.Resolution == "1136*640") {
				this.vecBackBase = new Vector2 (722, 1);
			} else {
				this.vecBackBase = new Vector2 (794, 11);
			}
		}

		/// <summary>
		/// Lays out every element from the Session.Resolution string. Any value other than the
		/// three listed takes the final branch, which Update and Draw elsewhere compare against
		/// "1024*768". After the branches, all vecBackBase-relative buttons and the budget anchor
		/// are recomputed.
		/// </summary>
		public void SetPosition ()
		{
			if (Session.Resolution == "800*480") {
				this.vecBackBase = new Vector2 (576, 1);
				btMenuScroll.Position = new Vector2 (-5f, 406f);
				btChat.Position = new Vector2 (718f, 410f);

				this.vecYear = new Vector2 (656, 13);
				this.vecMap = new Vector2 (537, 3);

				btNowAt.Position = new Vector2 (685f, 58f);
				btMagnifier.Position = new Vector2 (603f, 5f);

				atNew.Position = btChat.Position + new Vector2 (22f, 17f);

				grid = "MainGame\\Grid";
			} else if (Session.Resolution == "960*640") {
				this.vecBackBase = new Vector2 (576, 1);

				// Moves the bottom-anchored menu scroll and chat button 53 px lower for this
				// resolution.
				Vector2 vecY = new Vector2 (0, 53);
				btMenuScroll.Position = new Vector2 (-5f, 406f) + vecY;
				btChat.Position = new Vector2 (718f, 410f) + vecY;

				vecYear = new Vector2 (656, 13);
				vecMap = new Vector2 (537, 3);

				btNowAt.Position = new Vector2 (685f, 58f);
				btMagnifier.Position = new Vector2 (603f, 5f);

				atNew.Position = btChat.Position + new Vector2 (22f, 17f) + vecY;

				grid = "MainGame\\Grid";
			} else if (Session.Resolution == "1136*640") {
				this.vecBackBase = new Vector2 (722, 1);

				Vector2 vecY = new Vector2 (0, 53);
				// Shifts the right-hand elements 146 px to the right; for example, vecYear becomes
				// (802, 13) and btNowAt becomes (831, 58).
				Vector2 vecYy = new Vector2 (146, 0);
				btMenuScroll.Position = new Vector2 (-5f, 406f) + vecY;
				btChat.Position = new Vector2 (718f, 410f) + vecY + vecYy;

				vecYear = new Vector2 (656, 13) + vecYy;
				vecMap = new Vector2 (537, 3) + vecYy;

				btNowAt.Position = new Vector2 (685f, 58f) + vecYy;
				btMagnifier.Position = new Vector2 (603f, 5f) + vecYy;

				atNew.Position = btChat.Position + new Vector2 (22f, 17f) + vecY + vecYy;

				grid = "MainGame\\Grid3";
			} else {
				this.vecBackBase = new Vector2 (794, 11);
				// Menu scroll ends up at (5, 684) on this layout.
				btMenuScroll.Position = new Vector2 (-5f, 406f) + new Vector2 (10, 278);
				btChat.Position = new Vector2 (942f, 703f);

				this.vecYear = new Vector2 (876, 13);
				this.vecMap = new Vector2 (757, 3);

				btNowAt.Position = new Vector2 (905f, 58f);
				btMagnifier.Position = new Vector2 (823f, 5f);

				atNew.Position = btChat.Position + new Vector2 (22f, 17f);

				grid = "MainGame\\Grid2";
			}
			// Must follow the branches, since vecBackBase was just set. With 800*480 the star sits
			// at (752, 10) and the change button at (706, 9).
			this.btStar.Position = vecBackBase + new Vector2 (176, 9);
			this.btChange.Position = vecBackBase + new Vector2 (130, 8);
			// Same slot formula as the constructor, so the last two buttons still share a position
			// after a resolution change.
			for (int i = 0; i < cityControls.Length; i++) {
				btCityControls [i].Position = this.vecBackBase + new Vector2 (28, 198 + (i != cityControls.Length - 1 ? i : i - 1) * 56);
			}

			for (int i = 0; i < travelControls.Length; i++) {
				btTravelControls [i].Position = this.vecBackBase + new Vector2 (28, 198 + (i != travelControls.Length - 1 ? i : i - 1) * 56);
			}

			// btTaskGuide stays at (-22, -22) from the constructor, so posSilver = (76, 25) +
			// (-22, -22) + (74, 0) = (128, 3), and btPlus lands at (261, 11).
			posSilver = new Vector2 (76f, 25f) + btTaskGuide.Position + new Vector2 (74 + 0f, 0f);
			this.btPlus.Position = posSilver + new Vector2 (133f, 8f);

			// Update later reassigns atNew.Visible from the chat state in Common and Map modes.
			if (Season.PlatForm == PlatForm.iOS) {
				atNew.Visible = false;
			}
		}

		/// <summary>
		/// Per-frame input step. It does nothing while hidden or disabled, otherwise advances
		/// EntryTime, clears isButtonPressed, then dispatches on ControlType. The side-panel branch
		/// forwards to the active sub-panel with vecBackBase as its base position.
		/// </summary>
		public override void Update (Vector2 basePos, float elapsedTime)
		{
			if (!this.Visible || !this.Enable) {
				return;
			}
			this.EntryTime += elapsedTime;
			this.isButtonPressed = false;

			// The back key simulates a menu scroll press unless a city view is showing a content
			// view. Either way the rest of the frame's input is skipped.
			if (InputManager.IsBackPressed) {
				if (CityViewScreen.Current == null || CityViewScreen.Current != null && CityViewScreen.Current.MainContentView == MainContentView.None) {
					btMenuScroll.PressButton ();
				}
				return;
			}

			if (MainGameScreen.Current.MainContentView == MainContentView.None) {
				// The task guide and menu scroll react only when the main screen has no content
				// view open and checkContent is not true.
				if (!(checkContent.HasValue && checkContent.Value == true)) {
					this.btTaskGuide.Update ();
					btMenuScroll.Update ();
				}
			}

			if(Session.Singleton.GameDataExpand.GameType != GameType.Hegemony) {
				this.btPlus.Update ();
				// A press over btPlus ends the frame, so the map and panels beneath do not also
				// react.
				if(btPlus.MouseOver && InputManager.IsPressed) {
					return;
				}
			}

			if (ControlType == ControlType.Common) {
				this.btMagnifier.Update ();
				this.btNowAt.Update ();


				// Only the battle hero's own flag animates in Common mode, matching what Draw
				// shows next to btNowAt.
				string localHeroFlag = Session.Singleton.GameDataExpand.BattleHero.OwnerFlag;
				if (flagTravels != null && !string.IsNullOrEmpty(localHeroFlag) && flagTravels.ContainsKey(localHeroFlag)) {
					flagTravels[localHeroFlag].UpdateFrame(elapsedTime);
				}

				btChat.Update ();
				atNew.Update (elapsedTime);						
				// The red marker shows when the newest chat entry's time differs from the saved
				// LastChatTime; an empty or missing list hides it.
				if (ServerStatusManager.Current != null && ServerStatusManager.Current.ChatList != null && ServerStatusManager.Current.ChatList.Count > 0
					&& ServerStatusManager.Current.ChatList.Last().CreateTime.ToSeasonDateTime() != Setting.Current.LastChatTime) {
					atNew.Visible = true;
				} else {
					atNew.Visible = false;
				}
			} else if (ControlType == ControlType.Map) {
				btStar.Enable = true;
				this.btStar.Update ();
				// A press on the star is consumed by clearing InputManager.IsPressed and ending
				// the frame, so the click cannot also move the map.
				if (btStar.MouseOver) {
					if (InputManager.IsPressed) {
						InputManager.IsPressed = false;
						isButtonPressed = true;
					}	
					return;
				} else if (EntryTime < 0.5f) {
					alpha = EntryTime * 2f;
					alphaColor = Color.White * alpha;
				} else {
					alpha = 1f;
					alphaColor = Color.White;
				}

				// Map clicks are ignored for the first 0.2 s after entering, after a button press
				// this frame, and outside the minimap. The next test also drops points right of x
				// = 742 + vecBackBase.X that are above y = 45.
				if (!isButtonPressed && EntryTime > 0.2f && InControlMap (poX, poY)) {
					if (742 + this.vecBackBase.X >= poX || poY >= 45) {
						if (InputManager.IsDown) {
							// The clamp bounds are widened for the two larger layouts: 165 × 112
							// at 960*640 and 185 × 112 at 1136*640.
							int width = MainGameScreen.Current.mapWidth;
							int height = MainGameScreen.Current.mapHeight;

							if (Session.Resolution == "960*640") {
								width += 165;
								height += 112;
							} else if (Session.Resolution == "1136*640") {
								width += 165 + 20;
								height += 112;
							}

							Vector2 pos = new Vector2 (poX, poY);
							// Converts a minimap pixel to world coordinates. It removes the
							// minimap origin and its 1 px border, scales by 10 on x and 20 on y
							// (the inverse of Draw's /10, /20), then subtracts half the screen to
							// centre the view. Clicking (587, 53) with vecMap (537, 3) gives (490,
							// 980) minus (SWidth / 2, SHeight / 2).
							pos = (pos - vecMap - new Vector2 (1, 1)) * new Vector2 (10f, 20f) - new Vector2 (SWidth / 2, SHeight / 2);
							// Clamps the top-left of the view into [0, width - SWidth] × [0,
							// height - SHeight], so the view never leaves the map.
							if (pos.X < 0) {
								pos.X = 0;
							}
							if (pos.Y < 0) {
								pos.Y = 0;
							}
							if (pos.X > width - SWidth) {
								pos.X = width - SWidth;
							}
							if (pos.Y > height - SHeight) {
								pos.Y = height - SHeight;
							}
							if (MainGameScreen.Current != null) {
								// Applied with a further 5 px offset toward the top-left.
								MainGameScreen.Current.screenPos = pos - new Vector2 (5, 5);
							}
						}
					}
				}


				btChat.Update ();
				atNew.Update (elapsedTime);						
				if (ServerStatusManager.Current != null && ServerStatusManager.Current.ChatList != null && ServerStatusManager.Current.ChatList.Count > 0
					&& ServerStatusManager.Current.ChatList.Last().CreateTime.ToSeasonDateTime() != Setting.Current.LastChatTime) {
					atNew.Visible = true;
				} else {
					atNew.Visible = false;
				}

			} else if (ControlType == ControlType.Info || ControlType == ControlType.City || ControlType == ControlType.Travel) {				
				// With nothing selected and no city being viewed, the panel falls back to Common
				// and overwrites preControlType too. The rest of this branch still runs for the
				// current frame.
				if (nowCity == null && nowTravel == null) {
					if (CityViewScreen.Current == null || (CityViewScreen.Current != null && CityViewScreen.Current.viewCityData == null)) {
						ControlType = this.preControlType = ControlType.Common;
					}
				}
				btStar.Visible = true;
				this.btStar.Update ();

				this.btChange.Update ();

				// Inside a city view the star is disabled, and the change button is disabled while
				// a dialogue is running.
				if (CityViewScreen.Current != null) {
					btStar.Enable = false;
					if (CityViewScreen.Current.currentCityContent != null && CityViewScreen.Current.currentCityContent.currentDialogue != null) {
						btChange.Enable = false;
					} else {
						btChange.Enable = true;
					}
				} else {
					btStar.Enable = true;
					// Matches Draw, which shows chat on the side-panel layout only at 1024*768
					// outside a city view.
					if (Session.Resolution == "1024*768") {
						btChat.Update ();
						atNew.Update (elapsedTime);
					}
				}

				if (EntryTime < 0.5f) {
					alpha = EntryTime * 2f;
					alphaColor = Color.White * alpha;
				} else {
					alpha = 1f;
					alphaColor = Color.White;
				}

				// A travel's owner flag takes precedence; the city's flag is used only when the
				// travel gives none.
				string owner = "";
				if (nowTravel != null) {						
					owner = nowTravel.OwnerFlag;
				} 
				if (nowCity != null && string.IsNullOrEmpty (owner)) {
					owner = nowCity.FlagOwner;
				}

				if (!string.IsNullOrEmpty (owner) && flagTravels != null && flagTravels.ContainsKey (owner)) {
					flagTravels [owner].UpdateFrame (elapsedTime);
				}

				// Runs before the button updates below, so during a season event the city buttons
				// are updated while disabled and cannot fire. The enable rules further down
				// reassign Enable after those updates.
				if (Session.CurrentGameAI.HasSeasonEvent && btCityControls != null) {
					foreach (var btcc in btCityControls) {
						btcc.Enable = false;
					}
				}

				if (ControlType == ControlType.Info) {
					if (panelInfo != null) {
						panelInfo.Update (this.vecBackBase, elapsedTime);
					}
				} else if (ControlType == ControlType.City) {
					if (this.CityViewType == CityViewType.All) {
						if (btCityControls != null) {
							foreach (var bt in btCityControls) {
								bt.Update ();
							}
						}
						if (GameManager.Session.Singleton.GameDataExpand != null) {
							// nowCity.Generals is a string, so this is a substring test. When it
							// matches, Entry (Count-2) is shown and Goto (Count-1) hidden;
							// otherwise the reverse.
							if (nowCity != null && !String.IsNullOrEmpty (nowCity.Generals) && nowCity.Generals.Contains (Session.Singleton.GameDataExpand.BattleHeroName)) {
								btCityControls [btCityControls.Count - 2].Visible = true;
								btCityControls [btCityControls.Count - 1].Visible = false;
							} else {
								btCityControls [btCityControls.Count - 2].Visible = false;
								btCityControls [btCityControls.Count - 1].Visible = true;
							}
							btCityControls [0].Enable = Session.Singleton.GameDataExpand.GameType == GameType.Battle || nowCity != null && nowCity.IsOwn && !(Session.Singleton.GameDataExpand.HeroTypeStatus < HeroTypeStatus.LowRoad);
							btCityControls [1].Enable = nowCity != null && nowCity.IsOwn;
							btCityControls [2].Enable = Session.Singleton.GameDataExpand.GameType == GameType.Battle || Session.Singleton.GameDataExpand.CanUseSkill;
							// Travel: always in Battle games, otherwise the city must be owned or
							// be where the hero is, and CanBeTravelled must differ from
							// TravelType.None's name.
							btCityControls [3].Enable = Session.Singleton.GameDataExpand.GameType == GameType.Battle || 
								(nowCity != null && (nowCity.IsOwn || nowCity.IsNowLive) && Session.Singleton.GameDataExpand.CanBeTravelled != TravelType.None.ToString());
							btCityControls [4].Enable = nowCity != null && nowCity.IsNowLive;
							// Read as (Battle && nowCity != null) ? nowCity.IsOwn : false, so
							// outside Battle games Goto is never enabled.
							btCityControls [5].Enable = Session.Singleton.GameDataExpand.GameType == GameType.Battle && nowCity != null ? nowCity.IsOwn : false; 
						}
					} else if (this.CityViewType == CityViewType.Human) {
						if (this.panelHuman != null) {										
							this.panelHuman.Update (this.vecBackBase, elapsedTime);
						}
					} else if (this.CityViewType == CityViewType.Army) {
						if (this.panelArmy != null) {										
							this.panelArmy.Update (this.vecBackBase, elapsedTime);
						}
					} else if (this.CityViewType == CityViewType.Strategy) {
						if (this.panelStrategy != null) {										
							this.panelStrategy.Update (this.vecBackBase, elapsedTime);
						}
					} else if (this.CityViewType == CityViewType.Travel) {
						if (this.panelTravel != null) {
							this.panelTravel.Update (this.vecBackBase, elapsedTime);
						}
					} else if (this.CityViewType == CityViewType.CityView && panelCity != null) {
						panelCity.Update (this.vecBackBase, elapsedTime);
					}
				} else if (ControlType == ControlType.Travel) {
					if (this.TravelViewType == TravelViewType.All) {
						this.btTravelControls.ForEach (bt => bt.Update ());
						// Travel Generals is tested with a collection Contains, which requires an
						// exact name match. The result decides whether Search (Count-2) or Goto
						// (Count-1) is shown.
						if (nowTravel != null && nowTravel.Generals != null && nowTravel.Generals.Contains (Session.Singleton.GameDataExpand.BattleHeroName)) {
							btTravelControls [btTravelControls.Count - 2].Visible = true;
							btTravelControls [btTravelControls.Count - 1].Visible = false;
						} else {
							btTravelControls [btTravelControls.Count - 2].Visible = false;
							btTravelControls [btTravelControls.Count - 1].Visible = true;
						}
						btTravelControls [0].Enable = true;
						btTravelControls [1].Enable = true;
						// Strategy needs a controllable travel and one of: a Battle game,
						// HeroTypeStatus at Unemployment or above, or CanUseSkill. Goto uses the
						// same rule without CanUseSkill.
						btTravelControls [2].Enable = nowTravel != null 
							&& !nowTravel.CannotControl 
								&& (Session.Singleton.GameDataExpand.GameType == GameType.Battle || 
								Session.Singleton.GameDataExpand.HeroTypeStatus >= HeroTypeStatus.Unemployment || 
								Session.Singleton.GameDataExpand.CanUseSkill);
						btTravelControls [3].Enable = this.nowTravel != null && !nowTravel.CannotControl;
						btTravelControls [4].Enable = true;
						btTravelControls [5].Enable = nowTravel != null && !nowTravel.CannotControl && (Session.Singleton.GameDataExpand.GameType == GameType.Battle || Session.Singleton.GameDataExpand.HeroTypeStatus >= HeroTypeStatus.Unemployment);
									
					} else if (this.TravelViewType == TravelViewType.Human) {
						if (this.panelHuman != null) {										
							this.panelHuman.Update (this.vecBackBase, elapsedTime);
						}
					} else if (this.TravelViewType == TravelViewType.Army) {
						if (this.panelArmy != null) {										
							this.panelArmy.Update (this.vecBackBase, elapsedTime);
						}
					} else if (this.TravelViewType == TravelViewType.Strategy) {
						if (this.panelStrategy != null) {										
							this.panelStrategy.Update (this.vecBackBase, elapsedTime);
						}
					} else if (this.TravelViewType == TravelViewType.Travel) {
						if (this.panelTravel != null) {										
							this.panelTravel.Update (this.vecBackBase, elapsedTime);
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws with the current fade colour and alpha from Update.
		/// </summary>
		public override void Draw ()
		{
			Draw (this.alphaColor, this.alpha);
		}

		/// <summary>
		/// Draws a single named group on its own; an unrecognised chapter draws nothing. The "Map"
		/// group shows a fixed banner text rather than the live date shown in Common mode.
		/// </summary>
		public void Draw (string chapter)
		{
			if (chapter == "Task") {
				this.btTaskGuide.Draw (null, this.alphaColor);
			} else if (chapter == "Map") {
				Color color = this.alphaColor;
				CacheManager.Draw ("MainGame\\BannerL", this.vecYear, color);
				this.btNowAt.Draw (null, color);
				//Draw Hero-Flag
				string localHeroFlag = Session.Singleton.GameDataExpand.BattleHero.OwnerFlag;
				if (!string.IsNullOrEmpty(localHeroFlag) && flagTravels.ContainsKey(localHeroFlag)) {
					flagTravels[localHeroFlag].DrawFrame(btNowAt.Position + new Vector2(5-1, 7-19), color);
				}
				CacheManager.DrawString (CoreGame.Current.LightAncient, "建安十三年", this.vecYear + new Vector2 (-2, 5), color, false, false);
				// The location label is a fixed camp label when the emperor general is on a
				// travel, the city's view name when in a city, and empty otherwise.
				string nowAt = "";
				if (Session.Singleton.GameDataExpand.Country.EmperorGeneralData.AtTravel != null) {
					nowAt = "军营";
				} else {
					CityData cityData = Session.Singleton.GameDataExpand.Country.EmperorGeneralData.AtCityData;
					if (cityData != null) {
						nowAt = cityData.ViewName;
					}
				}
				CacheManager.DrawString (CoreGame.Current.LightAncient, nowAt, this.btNowAt.Position + new Vector2 (45, 5),color, false, false);
				this.btMagnifier.Draw (null, color);
			} else if (chapter == "Chat") {
				this.btChat.Draw (null, this.alphaColor);
				this.atNew.Draw ();
			} else if (chapter == "Menu") {
				this.btMenuScroll.Draw (null, this.alphaColor);
			}
		}

		/// <summary>
		/// Full draw. al is passed through to sub-panels, and color tints the panel's own textures.
		/// The budget row and the layout chosen by ControlType are drawn even when checkContent
		/// hides the task guide and menu.
		/// </summary>
		public void Draw (Color color, float al)
		{
			if (this.Visible == false) {
				return;
			}

			if (!(checkContent.HasValue && checkContent.Value == true)) {
				this.btTaskGuide.Draw (null, color);	
				btMenuScroll.Draw (null, color);

				// Hegemony title: looks up the current act, chapter and section by name. The title
				// is the section name plus the converted city of its last play, or a fixed text
				// when the section is missing. Nothing is drawn when the act or chapter cannot be
				// found.
				if (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.Hegemony) {
				
					if (CityViewScreen.Current == null && GameManager.Session.SeasonActList != null) {					
						SeasonAct sa = GameManager.Session.SeasonActList.FirstOrDefault (sa1 => sa1.ActName == Session.Singleton.GameDataExpand.CurrentAct);
						if (sa != null) {
							SeasonChapter sp = sa.ChapterArray.FirstOrDefault (ca => ca.ChapterName == Session.Singleton.GameDataExpand.CurrentChapter);
							if (sp != null) {
								var ss = sp.SectionArray.FirstOrDefault (sa1 => sa1.SectionName == Session.Singleton.GameDataExpand.CurrentSection);

								var title = ss != null ? (ss.SectionName) + " " + CityDataManager.ConvertCityName (ss.PlayArray.Last ().City) : "大地图剧情";

								CacheManager.DrawString (CoreGame.Current.LightAncient, title, new Vector2 (130, 15), Color.Black, false, false);
							}
						}
					}
				}
			}

            // Outside Hegemony, the budget is drawn at posSilver with a currency suffix next to
            // the plus button.
            if(Session.Singleton.GameDataExpand.GameType != GameType.Hegemony) {
				CacheManager.Draw ("MainMenu\\Yuan", "Yuan", posSilver, Color.White*aoe);
				CacheManager.DrawString (CoreGame.Current.LightAncient, Session.Singleton.GameDataExpand.Country.Budget + "两", posSilver + new Vector2 (35, 8), SeasonColor.DarkRed, false, false);
				this.btPlus.Draw ();
			}

			if (ControlType == ControlType.Common) {
				
				CacheManager.Draw ("MainGame\\BannerL", this.vecYear, color);
				this.btNowAt.Draw (null, color);
				if (Session.Singleton.GameDataExpand.BattleHero != null) {
					//Draw Hero-Flag
					string localHeroFlag = Session.Singleton.GameDataExpand.BattleHero.OwnerFlag;
					if (flagTravels != null && !string.IsNullOrEmpty(localHeroFlag) && flagTravels.ContainsKey(localHeroFlag)) {
						flagTravels[localHeroFlag].DrawFrame(btNowAt.Position + new Vector2(5-1, 7-19), color);
					}
				}

				// Shows the in-game SeasonDate as year and month, not the real clock.
				CacheManager.DrawString (CoreGame.Current.LightAncient, String.Format ("{0}年{1}月", Session.Singleton.GameDataExpand.SeasonDate.Year.ToString (), Session.Singleton.GameDataExpand.SeasonDate.Month.ToString ()), this.vecYear + new Vector2 (3, 5), color, false, false);
				string nowAt = "";
				if (Session.Singleton.GameDataExpand.Country != null &&
					Session.Singleton.GameDataExpand.Country.EmperorGeneralData != null) {
					if (Session.Singleton.GameDataExpand.Country.EmperorGeneralData.AtTravel != null) {
						nowAt = "军营";					
					} else {
						CityData cityData = Session.Singleton.GameDataExpand.Country.EmperorGeneralData.AtCityData;
						if (cityData != null) {
							nowAt = cityData.ViewName;
						}
					}				
				}

				CacheManager.DrawString (CoreGame.Current.LightAncient, nowAt, this.btNowAt.Position + new Vector2 (45, 5), color, false, false);
				this.btMagnifier.Draw (null, color);
				this.btChat.Draw (null, color);
				this.atNew.Draw ();
			} else if (ControlType == ControlType.Map) {								
				// City markers use world position / (10, 20) offset by vecMap, the same scale the
				// click conversion in Update reverses. A city at (1000, 2000) lands at (100, 100)
				// + vecMap.
				CacheManager.Draw ("MainGame\\MapView", this.vecMap, color);

				//draw city owners
				for (int ix = 0; ix < Session.GameData.CityList.Count; ix++) {
					City city = Session.GameData.CityList [ix];
					CityData cityData = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault (ci => ci.Name == city.English);
					if (!String.IsNullOrEmpty (cityData.Owner)) {
						CacheManager.Draw ("MainGame\\HeroGrid-Normal", cityData.DisplayOwner, new Vector2 (city.Position.X / 10f + 0, city.Position.Y / 20f + 0) + this.vecMap, color);
					}
				}

				//draw travel owners
				for (int i = 0; i < Session.Singleton.GameDataExpand.TravelList.Count; i++) {
					Travel travel = null;
					lock (Session.Singleton.GameDataExpand.TravelList) {
						if (Session.Singleton.GameDataExpand.TravelList.Count > i) {
							travel = Session.Singleton.GameDataExpand.TravelList [i];
						}
					}
					if (travel != null) {						
						Vector2 p = travel.GetPosition ();
						CacheManager.Draw ("MainGame\\HeroGrid-Small", travel.DisplayOwner, new Vector2 (p.X / 10f + 0, p.Y / 20f + 0) + this.vecMap, color);
					}
				}

				Vector2 pos = Vector2.Zero;											
				pos = MainGameScreen.Current.screenPos;
				// The viewport rectangle uses the same /10, /20 scale plus a 3 px inset.
				CacheManager.Draw (this.grid, new Vector2 (pos.X / 10f + 3, pos.Y / 20f + 3) + this.vecMap, color);

				this.btStar.Draw (null, color);	
				this.btChat.Draw (null, color);
				this.atNew.Draw ();


			} else if (ControlType == ControlType.Info || ControlType == ControlType.City || ControlType == ControlType.Travel) {				
				// Side panel for the three panel modes. The icon is a battalion for a travel and a
				// city banner for a city, and the travel takes precedence.
				CacheManager.Draw ("MainGame\\ControlBackground", this.vecBackBase, color);

				if (nowTravel != null) {
					CacheManager.Draw ("MainGame\\Battalion", this.vecBackBase + new Vector2 (10, 15), color);
				} else if (nowCity != null) {
					CacheManager.Draw ("MainGame\\BannerCity", this.vecBackBase + new Vector2 (10, 15), color);
				}

				this.btChange.Draw (null, color);
				this.btStar.Draw (null, color);

				CacheManager.Draw ("CityView\\CityBorder", this.vecBackBase + new Vector2 (3, 55), color);

				// The Info title prefers the travel, then the city being viewed in a city view,
				// then nowCity.
				if (ControlType == ControlType.Info) {
					if (nowTravel != null) {
						DrawTravelTitle (nowTravel, color);
					} else if (CityViewScreen.Current != null) {
						DrawCityTitle (CityViewScreen.Current.viewCityData, color);					
					} else if (this.nowCity != null) {
						DrawCityTitle (this.nowCity, color);
					}

					if (panelInfo != null) {						
						this.panelInfo.Draw (this.vecBackBase, color, al);
					}
					
				} else if (ControlType == ControlType.City) {
					// Inside a city view, the title and avatar follow the viewed city instead of
					// nowCity.
					if (CityViewScreen.Current != null) {
						DrawCityTitle (CityViewScreen.Current.viewCityData, color);
						if (CityViewScreen.Current.viewCityData != null && !String.IsNullOrEmpty (CityViewScreen.Current.viewCityData.Name)) {
							CacheManager.DrawAvatar ("Avatars\\City\\" + CityViewScreen.Current.viewCityData.Name + ".jpg", this.vecBackBase + new Vector2 (3f, 57f), color);
						}
					} else if (this.nowCity != null) {
						DrawCityTitle (this.nowCity, color);
						if (!string.IsNullOrEmpty (this.nowCity.Name)) {
							CacheManager.DrawAvatar ("Avatars\\City\\" + this.nowCity.Name + ".jpg", this.vecBackBase + new Vector2 (3f, 57f), color);
						}
					}

					if (this.CityViewType == CityViewType.All) {
						this.btCityControls.ForEach (bt => bt.Draw (null, color));
					} else if (this.CityViewType == CityViewType.Human) {
						if (this.panelHuman != null) {
							this.panelHuman.Draw (this.vecBackBase, color, al);
						}
					} else if (this.CityViewType == CityViewType.Army) {
						if (this.panelArmy != null) {
							this.panelArmy.Draw (this.vecBackBase, color, al);
						}			
					} else if (this.CityViewType == CityViewType.Strategy) {
						if (this.panelStrategy != null) {
							this.panelStrategy.Draw (this.vecBackBase, color, al);
						}			
					} else if (this.CityViewType == CityViewType.Travel) {
						if (this.panelTravel != null) {
							this.panelTravel.Draw (this.vecBackBase, color, al);
						}			
					} else if (this.CityViewType == CityViewType.CityView && panelCity != null) {
						panelCity.Draw (this.vecBackBase, color, al);
					}
				} else if (ControlType == ControlType.Travel) {
					if (nowTravel != null) {
						DrawTravelTitle (nowTravel, color);
						// Camp avatar index 1–6 is used as is; any other value falls back to
						// Camp1, so index 7 shows Camp1.jpg.
						CacheManager.DrawAvatar ("Avatars\\City\\Camp" + (1 <= nowTravel.AvatarIndex && nowTravel.AvatarIndex <= 6 ? nowTravel.AvatarIndex : 1) + ".jpg", this.vecBackBase + new Vector2 (3f, 57f), color);
						if (this.TravelViewType == TravelViewType.All) {
							this.btTravelControls.ForEach (bt => bt.Draw (null, color));
						} else if (this.TravelViewType == TravelViewType.Human) {
							if (this.panelHuman != null) {
								this.panelHuman.Draw (this.vecBackBase, color, al);
							}
						} else if (this.TravelViewType == TravelViewType.Army) {
							if (this.panelArmy != null) {
								this.panelArmy.Draw (this.vecBackBase, color, al);
							}
						} else if (this.TravelViewType == TravelViewType.Strategy) {
							if (this.panelStrategy != null) {
								this.panelStrategy.Draw (this.vecBackBase, color, al);
							}
						} else if (this.TravelViewType == TravelViewType.Travel) {
							if (this.panelTravel != null) {
								this.panelTravel.Draw (this.vecBackBase, color, al);
							}
						}
					}
				}
				// Chat sits on the side panel only at 1024*768 outside a city view, mirroring the
				// matching Update check.
				if (CityViewScreen.Current == null && Session.Resolution == "1024*768") {
					this.btChat.Draw (null, color);
					this.atNew.Draw ();
				}
			}


		}

		/// <summary>
		/// Draws the owner flag at (10, -8) and the city name at (65, 15) relative to vecBackBase.
		/// The parameter shadows the field, and a null city draws nothing.
		/// </summary>
		public void DrawCityTitle (CityData nowCity, Color color)
		{
			if (nowCity != null) {
				var owner = nowCity.FlagOwner;
				if (!string.IsNullOrEmpty (owner) && flagTravels.ContainsKey (owner)) {
					flagTravels [owner].DrawFrame (this.vecBackBase + new Vector2 (10, -8), color);
				}
				CacheManager.DrawString (
						CoreGame.Current.LightAncient,
						nowCity.ViewName,
						this.vecBackBase + new Vector2 (65, 15),
						color, false, false);
			}
		}

		/// <summary>
		/// Same layout as DrawCityTitle, but the label is the captain's converted name, not a place
		/// name.
		/// </summary>
		public void DrawTravelTitle (Travel nowTravel, Color color)
		{
			if (nowTravel != null) {
				var owner = nowTravel.OwnerFlag;
				if (!string.IsNullOrEmpty (owner) && flagTravels.ContainsKey (owner)) {
					flagTravels [owner].DrawFrame (this.vecBackBase + new Vector2 (10, -8), color);
				}
				CacheManager.DrawString (
						CoreGame.Current.LightAncient,
						GeneralManager.ConvertGeneralName(nowTravel.Captain),
						this.vecBackBase + new Vector2 (65, 15),
						color, false, false);
			}
		}

		/// <summary>
		/// Opens a city view only when none is active. Entering the centre switches to
		/// City/CityView, saves the previous mode, closes the main screen's panels and clears the
		/// temp cache. btChange is disabled if the battle hero is not in the city. Exiting returns
		/// to the All list, drops panelCity and re-enables btChange.
		/// </summary>
		public void EntryCityView (CityData city)
		{
			if (CityViewScreen.Current == null) {
				panelCity = new ControlPanelCity (city);
				CityViewScreen cityViewScreen = new CityViewScreen (city, ControlPanel.Current);

				cityViewScreen.OnEntryCenter += (sender0, e0) => {
					CityViewType = CityViewType.CityView;
					preControlType = ControlType;
					ControlType = ControlType.City;
					if (!city.GeneralDataList.Contains (Session.Singleton.GameDataExpand.BattleHero)) {
						btChange.Enable = false;
					}
					MainGameScreen.Current.MainContentView = MainContentView.None;
					MainGameScreen.Current.generalPanel = null;
					MainGameScreen.Current.generalSelectPanel = null;
					MainGameScreen.Current.citySelectPanel = null;
					MainGameScreen.Current.armyPanel = null;
					MainGameScreen.Current.tresureSelectPanel = null;
					MainGameScreen.Current.treasurePanel = null;
					MainGameScreen.Current.creditPanel = null;

					CacheManager.Clear (CacheType.Temp);
				};
				cityViewScreen.OnEntryAfter += (sende0, e0) => {
					AdPanel.ViewYouAd ();
				};
				cityViewScreen.OnExitCenter += (sender0, e0) => {
					CityViewType = CityViewType.All;
					if (nowTravel != null && preControlType == ControlType.Travel) {
						preControlType = ControlType.Travel;
					} else if (nowCity != null && preControlType == ControlType.City) {
						preControlType = ControlType.City;
					}
					panelCity = null;					
					btChange.Enable = true;
					CacheManager.Clear (CacheType.Temp);
				};
				cityViewScreen.onExitAfter += (sender0, e0) => {
					AdPanel.ViewYouAd ();
				};
				CoreGame.Current.ScreenManager.AddScreen (cityViewScreen);
			}
		}

		/// <summary>
		/// Handles every sub-panel's Back. From Info, an owned travel goes to Travel mode, while a
		/// foreign travel restores preControlType and clears nowTravel. An owned city, or any city
		/// in Hegemony, goes to City; otherwise the mode becomes Common and nowCity is cleared.
		/// City and Travel restore their saved view types, normally All.
		/// </summary>
		public void panelButtonBack ()
		{
			if (ControlType == ControlType.Info) {
				if (nowTravel != null) {
					if (nowTravel.IsOwn) {
						this.ControlType = ControlType.Travel;
					} else {						
						this.ControlType = preControlType;					
						nowTravel = null;
					}
				} else if (nowCity != null) {
					if (nowCity.IsOwn || GameManager.Session.Singleton.GameDataExpand.GameType == GameType.Hegemony) {
						this.ControlType = ControlType.City;
					} else {						
						this.ControlType = ControlType.Common;					
						nowCity = null;
					}
				}
			} else if (ControlType == ControlType.City) {
				this.CityViewType = preCityViewType;	
			} else if (ControlType == ControlType.Travel) {
				this.TravelViewType = preTravelViewType;
			}
			OwnCityViewInfo = OwnTravelViewInfo = false;
			btChange.Selected = false;
			// Written through the static Current rather than this instance.
			Current.isButtonPressed = true;
		}

		/// <summary>
		/// The minimap hit box scales the map size by 261/2500 on x and 174/3200 on y. A 2500 ×
		/// 3200 map gives a 261 × 174 box at vecMap.
		/// </summary>
		private bool InControlMap (int poX, int poY)
		{
			int width = Convert.ToInt32 (Convert.ToSingle (MainGameScreen.Current.mapWidth) / 2500f * 261f);
			int height = Convert.ToInt32 (Convert.ToSingle (MainGameScreen.Current.mapHeight) / 3200f * 174f);
			return Panel.IsInTexture (poX, poY, this.vecMap, width, height);
		}

		/// <summary>
		/// Hit test for the visible layout: Common has no panel area, Map uses the minimap box, and
		/// the side panel is a fixed 219 × 478 box at vecBackBase.
		/// </summary>
		public bool InControlPanel ()
		{
			if (this.ControlType == ControlType.Common) {
				return false;
			} else if (this.ControlType == ControlType.Map) {
				return InControlMap (poX, poY);
			} else if (this.ControlType == ControlType.Info || this.ControlType == ControlType.City || this.ControlType == ControlType.Travel) {
				return Panel.IsInTexture (poX, poY, this.vecBackBase, 219, 478);
			} else {
				return false;
			}
		}

		/// <summary>
		/// Centres the main screen on the capital and opens its view panel; nothing happens without
		/// a capital.
		/// </summary>
		public void GoToCapital ()
		{
			CityData cityData = CityDataManager.GetCapital ();
			if (cityData != null) {				
				MainGameScreen.Current.SetScreenPos (cityData.City.Position);
				MainGameScreen.Current.SetViewCity (cityData);
			}
		}

		/// <summary>
		/// Returns the capital's view name, or an empty string when there is no capital.
		/// </summary>
		public static string GetCapital ()
		{
			CityData cityData = CityDataManager.GetCapital ();
			if (cityData != null) {				
				return cityData.ViewName;
			}
			return "";
		}

		/// <summary>
		/// Centres on the battle hero's city, or else on the travel carrying it. The City record is
		/// matched by English name against CityData.Name. viewPanel also opens that city's or
		/// travel's view panel.
		/// </summary>
		public static void GoToNowLive (bool viewPanel)
		{						
			CityData cityData = null;
			Travel travel = null;
			ControlPanel.FindNowLive (ref cityData, ref travel);
			if (cityData != null) {	
				City city = Session.GameData.CityList.FirstOrDefault (ci => ci.English == cityData.Name);
				MainGameScreen.Current.SetScreenPos (city.Position);
				if (viewPanel) {
					MainGameScreen.Current.SetViewCity (cityData);
				}
			} else if (travel != null) {
				MainGameScreen.Current.SetScreenPos (travel.GetPosition ());
				if (viewPanel) {
					MainGameScreen.Current.SetViewTravel (travel);
				}
			}
		}

		/// <summary>
		/// The hero's city view name, a fixed camp label for a travel, or an empty string when
		/// neither is found.
		/// </summary>
		public static string GetNowLive ()
		{
			CityData cityData = null;
			Travel travel = null;
			ControlPanel.FindNowLive (ref cityData, ref travel);
			if (cityData != null) {
				return cityData.ViewName;
			} else if (travel != null) {
				return "军营";
			}
			return "";
		}

		/// <summary>
		/// A city matches when its comma-separated Generals contains the hero name exactly; a null
		/// list counts as empty. travel is searched and assigned only when no city matches, so
		/// otherwise it keeps the caller's value.
		/// </summary>
		public static void FindNowLive (ref CityData cityData, ref Travel travel)
		{
			cityData = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault (cd => (cd.Generals ?? "").Split (',').Contains (Session.Singleton.GameDataExpand.BattleHeroName));
			if (cityData == null) {
				string owner = Session.Singleton.GameDataExpand.BattleHeroName;
				lock (Session.Singleton.GameDataExpand.TravelList) {
					// Joins each travel's generals with "-" and tests for a substring, so ["A",
					// "B"] becomes "A-B". The first travel in list order wins, and the lookup runs
					// under the same lock Draw uses.
					travel = (from tra in Session.Singleton.GameDataExpand.TravelList
					                            where string.Join ("-", tra.Generals).Contains (owner)
					                            select tra).FirstOrDefault ();
				}
			}
		}
	}
}
