/*
 * Shows one city as a screen: a scaled background, scene pieces and one button per building, with
 * the city's generals (other than the hero) spread at random over the enabled buildings when the
 * screen is built. Pressing a building button parses its name into a BuildingType and opens the
 * matching building panel, whose OnExit handler clears its field and resets MainContentView to
 * None. HandleInput stops the building buttons while an error, season task panel, pop-up, building
 * panel or season event is present. Update passes time to the topmost of error panel, season task
 * panel, pop-up, content panel and building panel, and Draw paints those layers back to front.
 * Open panels are the non-null fields of two chains, read through currentContent and
 * currentCityContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameManager;
using SanguoSeason.Tools;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.GameObjects.GameDataExpand;
using SeasonContracts;


namespace SanguoSeason.GameScreens.CityView
{
    class CityViewScreen : GameScreen
    {
        /// <summary>
        /// Looks up the city screen among the screens held by the screen manager, so other code can
        /// reach it without a reference; yields null when no CityViewScreen is on the stack.
        /// </summary>
        public static CityViewScreen Current
        {
            get
            {
                return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is CityViewScreen) as CityViewScreen;
            }
        }
        /// <summary>
        /// Scene pieces of the city, copied from the city's SceneArray and drawn in list order over
        /// the background, each scaled and offset like the buildings.
        /// </summary>
        List<Scene> sceneList;


        /// <summary>
        /// Returns the first non-null building panel in a fixed priority order, from college down
        /// to temple, or null when none is open; ExitDetailPanel and Update use it. A panel field
        /// becomes null again through the OnExit handler attached in EntryDetailPanel, so this
        /// property reflects panels closing without any other bookkeeping.
        /// </summary>
        public CityContentPanel currentCityContent
        {
            get
            {
                if (collegePanel != null)
                {
                    return collegePanel;
                }
                if (boatyardPanel != null)
                {
                    return boatyardPanel;
                }
                if (hotelPanel != null)
                {
                    return hotelPanel;
                }
                if (innPanel != null)
                {
                    return innPanel;
                }
                if (palacePanel != null)
                {
                    return palacePanel;
                }
                if (blacksmithShopPanel != null)
                {
                    return blacksmithShopPanel;
                }
                if (treasureShopPanel != null)
                {
                    return treasureShopPanel;
                }
                if (campPanel != null)
                {
                    return campPanel;
                }
                if (cityGatePanel != null)
                {
                    return cityGatePanel;
                }
                if (gardenPanel != null)
                {
                    return gardenPanel;
                }
                if (bridgePanel != null)
                {
                    return bridgePanel;
                }
                if (taoistPanel != null)
                {
                    return taoistPanel;
                }
                if (templePanel != null)
                {
                    return templePanel;
                }
                return null;
            }
        }
        #region c
        /// <summary>
        /// Each building panel field is null while closed and holds the panel while open;
        /// EntryDetailPanel assigns it, and its OnExit handler sets it back to null.
        /// </summary>
        public CityContentPanel collegePanel;
        public CityContentPanel boatyardPanel;
        public CityContentPanel hotelPanel;
        public CityContentPanel innPanel;
        public CityContentPanel palacePanel;
        public CityContentPanel blacksmithShopPanel;
        public CityContentPanel treasureShopPanel;
        public CityContentPanel campPanel;
        public CityContentPanel cityGatePanel;
        public CityContentPanel gardenPanel;
        public CityContentPanel bridgePanel;
        public CityContentPanel taoistPanel;
        public CityContentPanel templePanel;

        /// <summary>
        /// Chooses which building panel Draw paints; None means no building is open, which lets
        /// HandleInput update the building buttons and Update allow exit.
        /// </summary>
        public MainContentView MainContentView;
        #endregion

        /// <summary>
        /// Returns the first non-null general-purpose content panel in the order treasure, treasure
        /// select, general, general select, city select, army, appointment, credit, or null. When
        /// it is non-null, Update drives it instead of any building panel, so these panels take
        /// precedence over an open building.
        /// </summary>
        public ContentPanel currentContent
        {
            get
            {
                if (treasurePanel != null)
                {
                    return treasurePanel;
                }
                if (treasureSelectPanel != null)
                {
                    return treasureSelectPanel;
                }
                if (generalPanel != null)
                {
                    return generalPanel;
                }
                if (generalSelectPanel != null)
                {
                    return generalSelectPanel;
                }
              
                if (citySelectPanel != null)
                {
                    return citySelectPanel;
                }
                if (armyPanel != null)
                {
                    return armyPanel;
                }
                if (appointmentPanel != null)
                {
                    return appointmentPanel;
                }
                if (creditPanel != null)
                {
                    return creditPanel;
                }

                return null;
            }
        }

        public ContentPanel generalPanel;
        public ContentPanel generalSelectPanel;
        public ContentPanel citySelectPanel;
        public ContentPanel armyPanel;
        public ContentPanel treasureSelectPanel;
        public ContentPanel treasurePanel;
        public ContentPanel appointmentPanel;
        public ContentPanel creditPanel;

        /// <summary>
        /// Public pop-up slot; while set, HandleInput ignores input, Update drives only this panel,
        /// and Draw paints it after everything else so it lies on top.
        /// </summary>
        public PopUpPanel PopUpPanel;
        public SeasonActPanel seasonActPanel;
        /// <summary>
        /// While set, this panel blocks input, takes all updates before the pop-up, and is drawn in
        /// place of any content or building panel.
        /// </summary>
        public SeasonTaskPanel seasonTaskPanel;

        /// <summary>
        /// One button per building in builds, disabled buildings included; a button's Name is the
        /// building name, which the press handler parses back into a BuildingType.
        /// </summary>
        List<ButtonTexture> btBuildingList = new List<ButtonTexture>();
        public ControlPanel controlPanel;
        public CityData viewCityData;
        /// <summary>
        /// Builds the screen for one city; the control panel is shared with the caller and drawn
        /// and updated by this screen.
        /// </summary>
        public CityViewScreen(CityData cityData,ControlPanel panel)
        {
            // Placement values must exist before the building buttons below are positioned with
            // cityScale and backPos.
            this.SetPosition();
            controlPanel = panel;
            EnableTranFade = true;
            EntryTime = ExitTime = 0f;
            ScreenState = ScreenState.TransitionOn;
            SetNotPopUpAfterFadeOut = true;
            viewCityData = cityData;

            // A null building list becomes an empty one, so the queries below never see null.
            builds = viewCityData.BuildingList.NullToEmptyList();

            sceneList = viewCityData.City.SceneArray.ToList();
            // Music starts on a separate SeasonTask so the constructor does not wait for it.
            new SeasonTask(() => Session.PlayMusic(MusicType.City.ToString())).Start();
            // Only enabled, non-null buildings receive generals.
            List<Building> tmpBuildings = builds.Where(bu => bu != null && bu.Enable).ToList().NullToEmptyList();
            // Keeps non-null generals whose name differs from the hero name; when GameDataExpand
            // is null the condition fails for every general, leaving the list empty.
            List<GeneralData> tmpGenerals = cityData.GeneralDataList.NullToEmptyList().Where(ge => ge != null && Session.Singleton.GameDataExpand != null && ge.Name != Session.Singleton.GameDataExpand.BattleHeroName).ToList().NullToEmptyList();//去除主角信息

            tmpBuildings = Shuffle(tmpBuildings);
           
            tmpGenerals = Shuffle(tmpGenerals);

            
                // Generals per building is the count rounded up: with 7 generals and 3 buildings,
                // 7 / 3 = 2 and 7 % 3 = 1, so the limit becomes 3.
                int maxGenralCount = tmpGenerals.Count / tmpBuildings.Count;

            if (tmpGenerals.Count % tmpBuildings.Count > 0)
            {
                maxGenralCount++;
            }
            // Generals are handed out in consecutive blocks. With 7 generals and a limit of 3,
            // building 0 takes indices 0 to 2, building 1 takes 3 to 5, building 2 takes index 6
            // and stops at 7; with more buildings, later ones get none. Each building's list is
            // replaced first, so any earlier assignment is dropped.
            for (int i = 0; i < tmpBuildings.Count; i++)
            {
                var tmplB = tmpBuildings[i];
                tmplB.SetGeneralDataList(new List<GeneralData>());
                for (int j = 0; j < maxGenralCount; j++)
                {
                    if (i * maxGenralCount + j >= tmpGenerals.Count) {
                        break;
                    }
                    tmplB.AddGeneralData(tmpGenerals[i * maxGenralCount + j]);
                    
                }

            }

            // Prepared up front and shown only while CoreGame.Current.err is non-empty; Update and
            // Draw then handle it alone.
            errPanel = new PopUpPanel(new string[] { "启禀主公，大事不好了....游戏运行出错，我们会尽力修复，请读取最近自动保存档，点击将返回菜单页！" }, new string[] { "Navy Commander" }, ShowScenePicType.ShouJiangLaiBao.ToString());
            // Accepting the error report sends the stored error text, exits the game through
            // ActionManager, and closes this screen.
            errPanel.Accepted += (sender, e) => 
            {
                SeasonTools.SendErrMsg("errPanel:" + CoreGame.Current.err);
                ActionManager.ExitGame();
                ExitScreen();
            };

            btBuildingList = new List<ButtonTexture>();
            // Button position scales the building's stored position and adds the background
            // offset: at 1024*768, (100, 50) becomes (114, 57) + (142, 0) = (256, 57).
            foreach (var b in builds)
            {
                ButtonTexture bt = new ButtonTexture(@"CityView\CityBuildings", b.Name, b.Position * cityScale + backPos);
                bt.Scale = cityScale.X;
                bt.Enable = b.Enable;
                bt.OnButtonPress += (sender, e) =>
                {
                    // The button name is parsed to BuildingType ignoring case, so each building
                    // name must match an enum member or Enum.Parse throws.
                    BuildingType type = (BuildingType)Enum.Parse(typeof(BuildingType), ((ButtonTexture)sender).Name, true);
                    EntryDetailPanel(type);
                };
                btBuildingList.Add(bt);
            }


        }
        /// <summary>
        /// 洗牌
        /// </summary>
        private List<GeneralData> Shuffle(List<GeneralData> list)
        {
            List<GeneralData> tmpL = new List<GeneralData>();

            Random rnd = new Random();

            foreach (var item in list)
            {
                tmpL.Insert(rnd.Next(0, tmpL.Count), item);
            }
            return tmpL;
        }


        /// <summary>
        /// Reorders the buildings by the same random insertion as the general version, then swaps a
        /// randomly chosen element with the last one, so any building can end up last.
        /// </summary>
        private List<Building> Shuffle(List<Building> list)
        {
            List<Building> tmpL = new List<Building>();

            Random rnd = new Random();

            foreach (var item in list)
            {
                tmpL.Insert(rnd.Next(0, tmpL.Count), item);
            }
            int pos = rnd.Next(0, tmpL.Count);

            var preT = tmpL[pos];
            tmpL[pos] = tmpL[tmpL.Count - 1];
            tmpL[tmpL.Count - 1] = preT;

            return tmpL;
        }
        /// <summary>
        /// Placement is computed again here, so values follow the resolution current at load time.
        /// </summary>
        public override void LoadContent()
        {
            SetPosition();
            base.LoadContent();
        }
        /// <summary>
        /// Opens the panel for one building. The building record is matched by name to the enum
        /// text, and First throws when no record matches. Every branch follows the same steps:
        /// create the panel with the building and city, load it, enable fade-out, attach an OnExit
        /// handler that resets MainContentView and nulls the field, then set MainContentView. A
        /// type without a branch opens nothing but still plays the sound.
        /// </summary>
        public void EntryDetailPanel(BuildingType cityBuildType)
        {
            // The chosen type is stored on the shared control panel, and the branches below read
            // it back from there.
            ControlPanel.Current.BuildingType = cityBuildType;
            var build = builds.First(bu => bu.Name == cityBuildType.ToString());
            if (ControlPanel.Current.BuildingType == BuildingType.College)
            {
                collegePanel = new CollegePanel(build, viewCityData);
                collegePanel.LoadContent();
                collegePanel.EnableFadeOut = true;
                collegePanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    collegePanel = null;
                };

                MainContentView = MainContentView.College;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.Boatyard)
            {
                boatyardPanel = new BoatyardPanel(build, viewCityData);
                boatyardPanel.LoadContent();
                boatyardPanel.EnableFadeOut = true;
                boatyardPanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    boatyardPanel = null;
                };
                MainContentView = MainContentView.Boatyard;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.Hotel)
            {
                hotelPanel = new HotelPanel(build, viewCityData);
                hotelPanel.LoadContent();
                hotelPanel.EnableFadeOut = true;
                hotelPanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    hotelPanel = null;
                };
                MainContentView = MainContentView.Hotel;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.Inn)
            {
                innPanel = new InnPanel(build, viewCityData);
                innPanel.LoadContent();
                innPanel.EnableFadeOut = true;
                innPanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    innPanel = null;
                };
                MainContentView = MainContentView.Inn;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.Palace)
            {
                palacePanel = new PalacePanel(build, viewCityData);
                palacePanel.LoadContent();
                palacePanel.EnableFadeOut = true;
                palacePanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    palacePanel = null;
                };
                MainContentView = MainContentView.Palace;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.BlacksmithShop)
            {
                blacksmithShopPanel = new BlacksmithShopPanel(build, viewCityData);
                blacksmithShopPanel.LoadContent();
                blacksmithShopPanel.EnableFadeOut = true;
                blacksmithShopPanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    blacksmithShopPanel = null;
                };
                MainContentView = MainContentView.BlacksmithShop;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.TreasureShop)
            {
                treasureShopPanel = new TreasureShopPanel(build, viewCityData);
                treasureShopPanel.LoadContent();
                treasureShopPanel.EnableFadeOut = true;
                treasureShopPanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    treasureShopPanel = null;
                };
                MainContentView = MainContentView.TreasureShop;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.Camp)
            {
                campPanel = new CampPanel(build, viewCityData);
                campPanel.LoadContent();
                campPanel.EnableFadeOut = true;
                campPanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    campPanel = null;
                };
                MainContentView = MainContentView.Camp;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.CityGate)
            {
                cityGatePanel = new CityGatePanel(build, viewCityData);
                cityGatePanel.LoadContent();
                cityGatePanel.EnableFadeOut = true;
                cityGatePanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    cityGatePanel = null;
                };
                MainContentView = MainContentView.CityGate;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.Garden)
            {
                gardenPanel = new GardenPanel(build, viewCityData);
                gardenPanel.LoadContent();
                gardenPanel.EnableFadeOut = true;
                gardenPanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    gardenPanel = null;
                };
                MainContentView = MainContentView.Garden;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.Bridge)
            {
                bridgePanel = new BridgePanel(build, viewCityData);
                bridgePanel.LoadContent();
                bridgePanel.EnableFadeOut = true;
                bridgePanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    bridgePanel = null;
                };
                MainContentView = MainContentView.Bridge;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.Taoist)
            {
                taoistPanel = new TaoistPanel(build, viewCityData);
                taoistPanel.LoadContent();
                taoistPanel.EnableFadeOut = true;
                taoistPanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    taoistPanel = null;
                };
                MainContentView = MainContentView.Taoist;
            }
            else if (ControlPanel.Current.BuildingType == BuildingType.Temple)
            {
                templePanel = new TemplePanel(build, viewCityData);
                templePanel.LoadContent();
                templePanel.EnableFadeOut = true;
                templePanel.OnExit += (sender1, e1) =>
                {
                    MainContentView = MainContentView.None;
                    templePanel = null;
                };
                MainContentView = MainContentView.Temple;
            }
            // The sound effect path is built from the building type name.
            SeasonBase.Current.PlayEffect(@"Sound\" + ControlPanel.Current.BuildingType.ToString());
        }
        public void ExitDetailPanel()
        {
            // Closes whichever building panel currentCityContent returns first; its OnExit handler
            // then clears the field.
            currentCityContent.Exit();
        }
        /// <summary>
        /// Sets background scale and offset per resolution string. 800*480 and 960*640 draw
        /// unscaled at the origin, 1136*640 shifts right by 142 pixels, and any other resolution
        /// also scales by 1.14. buildScale is zero in every case, so the label offset in Draw adds
        /// nothing.
        /// </summary>
        public override void SetPosition()
        {
            if (Session.Resolution == "800*480")
            {
                cityScale = new Vector2(1f, 1f);
                buildScale = Vector2.Zero;
                backPos = Vector2.Zero;
            }
            else if (Session.Resolution == "960*640")
            {
                cityScale = new Vector2(1f, 1f);
                buildScale = Vector2.Zero;
                backPos = Vector2.Zero;
            }
            else if (Session.Resolution == "1136*640")
            {
                cityScale = new Vector2(1f, 1f);
                buildScale = Vector2.Zero;
                backPos = new Vector2(142, 0);
            }
            else
            {
                cityScale = new Vector2(1.14f, 1.14f);
                buildScale = Vector2.Zero;
                backPos = new Vector2(142, 0);
            }
            base.SetPosition();
        }

        /// <summary>
        /// Recomputed on every Update that gets past the error check: false while the task panel or
        /// pop-up is active or a building panel shows a dialogue, true otherwise.
        /// </summary>
        public bool CanExit = true;

        public override void HandleInput(object sender, float gameTime)
        {
            // While an error is pending, no input reaches the screen.
            if (!string.IsNullOrEmpty(CoreGame.Current.err))
            {
                return;
            }

            // Input is ignored until EntryTime passes 0.5, so the buttons do not react during the
            // opening transition.
            if (EntryTime <= 0.5f)
            {
                return;
            }
            if (seasonTaskPanel != null)
            {

                return;
            }
            if (PopUpPanel != null)
            {
                return;
            }

            // Buttons react only when no building panel is open and the AI has no season event;
            // checkContent is set to null in that case and false otherwise before the control
            // panel update reads it.
            if (MainContentView == MainContentView.None && Session.CurrentGameAI.HasSeasonEvent == false)
            {
                controlPanel.checkContent = null;
                btBuildingList.ForEach(bt => bt.Update());
            }
            else
            {
                controlPanel.checkContent = false;
            }
            // The control panel is updated even when a building is open, with the flag set above.
            controlPanel.Update(Vector2.Zero, gameTime);

            base.HandleInput(sender, gameTime);
        }
        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // UpdatePre returning true ends the frame before any game logic runs.
            if (UpdatePre(gameTime))
            {
                return;
            }
            // An error freezes the screen: only the error panel advances and base.Update is
            // skipped.
            if (!string.IsNullOrEmpty(CoreGame.Current.err))
            {
                errPanel.Update(Vector2.Zero, gameTime);

                return;
            }
            // AI season events advance before the panels, so an event raised here can set
            // seasonTaskPanel or PopUpPanel in time for the checks below.
            Session.CurrentGameAI.UpdateEvent(gameTime);

                CanExit = false;
                // The task panel and the pop-up return early, which leaves CanExit false and skips
                // base.Update for this frame.
                if (seasonTaskPanel != null)
                {
                    seasonTaskPanel.Update(Vector2.Zero, gameTime);
                    return;
                }
                if (PopUpPanel != null)
                {
                    PopUpPanel.Update(Vector2.Zero, gameTime);
                    return;
                }
                // A content panel is driven before any open building panel, so a building stays
                // frozen while, for example, a general panel is open over it.
                if (currentContent != null)
                {
                    currentContent.Update(Vector2.Zero, gameTime);
                    CanExit = true;
                }
                else if (MainContentView == MainContentView.None)
                {
                    CanExit = true;
                }
                else if (currentCityContent != null)
                {
                    currentCityContent.Update(Vector2.Zero, gameTime);
                    if (currentCityContent != null && currentCityContent.currentDialogue == null)
                    {
                        CanExit = true;
                    }
                }  
           
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Every building of the city, disabled ones included; source of the buttons and of the
        /// lookup in EntryDetailPanel.
        /// </summary>
        List<Building> builds;
        Vector2 cityScale;
        /// <summary>
        /// Added to each label character position in Draw; SetPosition always sets it to zero.
        /// </summary>
        Vector2 buildScale;
        /// <summary>
        /// Screen offset of the background, buildings and scene pieces; non-zero on the wider
        /// resolutions.
        /// </summary>
        Vector2 backPos;

        /// <summary>
        /// Paints back to front: fill for the wider resolutions, background, side and bottom bars,
        /// scene pieces, building buttons with labels, control panel, one content or building
        /// panel, then the pop-up. When an error is pending, drawing stops after the scene pieces
        /// with the error panel, so buttons and panels are hidden.
        /// </summary>
        public override void Draw()
        {
              DrawPre();
            // These two resolutions get a full-screen fill behind the background.
            if (Session.Resolution == "1136*640" || Session.Resolution == "1024*768")
            {
                CacheManager.Draw(@"CityView\ColorDot", fadeScreenDestination, alphaColor);
            }
            CacheManager.Draw(@"CityView\CityBackground", backPos, null, alphaColor, SpriteEffects.None, cityScale);
            // Frame pieces depend on resolution: 800*480 has none, 960*640 has only the bottom
            // bar, 1136*640 adds the left bar, and any other resolution stretches both.
            if (Session.Resolution != "800*480")
            {
                if (Session.Resolution == "960*640")
                {
                    CacheManager.Draw(@"CityView\Bottom1", new Vector2(0, SHeight - 203 - 37), alphaColor);
                }
                else if (Session.Resolution == "1136*640")
                {
                    CacheManager.Draw(@"CityView\CityLeft", new Vector2(0, 66), alphaColor);
                    CacheManager.Draw(@"CityView\Bottom1", new Vector2(0, SHeight - 203 - 37), alphaColor);
                }
                else
                {
                    CacheManager.Draw(@"CityView\CityLeft", new Vector2(0, 78), null, alphaColor, SpriteEffects.None, new Vector2(1f, 1.24f));
                    CacheManager.Draw(@"CityView\Bottom1", new Vector2(-3, SHeight - 290), null, alphaColor, SpriteEffects.None, new Vector2(1.01f, 1.42f));

                }
            }


            sceneList.ForEach(sc =>
             {
                 CacheManager.Draw(@"CityView\" + sc.ID, sc.Position * cityScale.X + backPos, null, alphaColor, SpriteEffects.None, cityScale);
             });
            if (!string.IsNullOrEmpty(CoreGame.Current.err))
            {
                errPanel.Draw();
                return;
            }

            // A hovered button first gets a highlight drawn behind it at the button position.
            btBuildingList.ForEach(bt =>
            {
                if (bt.MouseOver)
                {
                    CacheManager.Draw(@"CityView\CityBuildBack", bt.Position, null, alphaColor, SpriteEffects.None, cityScale);
                }

                bt.Draw(alpha: alphaColor, a: bt.Alpha);
                if (bt.Enable)
                {
                    // Enabled buildings get a label drawn one character at a time from the
                    // translated name, each character 28 pixels wide. A two-character label spans
                    // 56 by 28 and is centered inside the button rectangle.
                    var p = WordTools.Translate(bt.Name).ToCharArray();

                    var startPos = SeasonTools.ComputerCenterPos(bt.Position, new Vector2((bt.Rectangle.Value.Width), (bt.Rectangle.Value.Height)), new Vector2(28 * p.Length, 28));
                    for (int i = 0; i < p.Length; i++)
                    {
                        char s = p[i];
                        CacheManager.Draw(@"CityView\Font-Border", s.ToString(), startPos + new Vector2(28 * i, 0) + buildScale, alphaColor, cityScale);
                    }
                }
            });



            if (controlPanel != null)
            {
                controlPanel.Draw(alphaColor, alpha);
            }
            // Only one panel is drawn: the season task panel first, then content panels in this
            // order, and building panels only when none of those is open. MainContentView selects
            // the building panel, and a null field draws nothing.
            if (seasonTaskPanel != null)
            {
                seasonTaskPanel.Draw();
            }
            else if (treasurePanel != null)
            {
                treasurePanel.Draw();
            }
            else if (treasureSelectPanel != null)
            {
                treasureSelectPanel.Draw();

            }
            else if (generalPanel != null)
            {
                generalPanel.Draw();
            }
            else if (generalSelectPanel != null)
            {
                generalSelectPanel.Draw();
            }

            else if (citySelectPanel != null)
            {
                citySelectPanel.Draw();

            }
            else if (appointmentPanel != null)
            {
                appointmentPanel.Draw();

            }
            else if (creditPanel != null)
            {
                creditPanel.Draw();

            }
            else
            {

                if (MainContentView == MainContentView.College)
                {
                    if (collegePanel != null)
                    {
                        collegePanel.Draw();
                    }

                }
                else if (MainContentView == MainContentView.Boatyard)
                {

                    if (boatyardPanel != null)
                    {
                        boatyardPanel.Draw();
                    }
                }
                else if (MainContentView == MainContentView.Hotel)
                {
                    if (hotelPanel != null)
                    {
                        hotelPanel.Draw();

                    }
                }
                else if (MainContentView == MainContentView.Inn)
                {
                    if (innPanel != null)
                    {
                        innPanel.Draw();
                    }

                }
                else if (MainContentView == MainContentView.Palace)
                {
                    if (palacePanel != null)
                    {
                        palacePanel.Draw();

                    }
                }
                else if (MainContentView == MainContentView.BlacksmithShop)
                {
                    if (blacksmithShopPanel != null)
                    {
                        blacksmithShopPanel.Draw();

                    }
                }
                else if (MainContentView == MainContentView.TreasureShop)
                {
                    if (treasureShopPanel != null)
                    {
                        treasureShopPanel.Draw();

                    }
                }
                else if (MainContentView == MainContentView.Camp)
                {

                    if (campPanel != null)
                    {
                        campPanel.Draw();
                    }
                }
                else if (MainContentView == MainContentView.CityGate)
                {
                    if (cityGatePanel != null)
                    {
                        cityGatePanel.Draw();
                    }
                }
                else if (MainContentView == MainContentView.Garden)
                {
                    if (gardenPanel != null)
                    {
                        gardenPanel.Draw();
                    }
                }
                else if (MainContentView == MainContentView.Bridge)
                {
                    if (bridgePanel != null)
                    {
                        bridgePanel.Draw();

                    }
                }
                else if (MainContentView == MainContentView.Taoist)
                {
                    if (taoistPanel != null)
                    {
                        taoistPanel.Draw();

                    }
                }
                else if (MainContentView == MainContentView.Temple)
                {
                    if (templePanel != null)
                    {
                        templePanel.Draw();

                    }
                }
            }

            // Drawn last so the pop-up covers every other layer.
            if (PopUpPanel != null)
            {
                PopUpPanel.Draw();
            }
            base.Draw();
        }
        private PopUpPanel errPanel;
    }
}
