/*
 * Shows and edits the people assigned to either a city or a travelling army, chosen by which
 * constructor argument is non-null. The constructor builds role buttons. Pressing one opens a
 * GeneralSelectPanel on MainGameScreen.Current, pre-filled with the current holder. That panel's
 * exit handler writes the choice back and clears the same general from the other roles of that
 * city or army. A talk button replaces the screen's talk list with a short scripted dialogue. A
 * strategy button switches the panel to a checkbox list whose presses parse the button ID into a
 * TravelStrategy or CityStrategy. Update and Draw branch on viewStrategy to serve either the
 * checkboxes or the role rows.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameScreens;
using SanguoSeason.GamePanels.ContentPanels;


namespace SanguoSeason.GamePanels.ControlPanels
{
    /// <summary>
    /// City mode has four role rows and travel mode has three, each drawn at x 10 (label), x 90
    /// (holder) and, for cities, x 180 (stat value), on rows spaced 45 pixels apart starting at y
    /// 208.
    /// </summary>
    public class ControlPanelHuman : ControlPanelBase
    {
        /// <summary>
        /// Static and rebuilt in every constructor; each instance keeps its own buttons in
        /// humanButtons for updating and drawing.
        /// </summary>
        public static List<ButtonTexture> btHumanList;

        /// <summary>
        /// Update and Draw iterate this field rather than the static list, so constructing another
        /// panel later does not change which buttons this instance handles.
        /// </summary>
        List<ButtonTexture> humanButtons;

        /// <summary>
        /// A non-null viewCity selects city mode everywhere in this class; when it is null, Draw
        /// reads viewTravel without a null check, so one of the two must be set.
        /// </summary>
        CityData viewCity;
        Travel viewTravel;

        ButtonTexture btTalk;
        ButtonTexture btStrategy;
        /// <summary>
        /// Holds the ToString text of the viewed strategy, refreshed by Update; it stays empty
        /// until the first Update, and Draw skips the strategy label while it is empty.
        /// </summary>
        string strategy = "";


        /// <summary>
        /// Set true by the strategy button and false by the OnBack handler; it decides whether the
        /// checkboxes or the role, talk and strategy buttons receive Update and Draw.
        /// </summary>
        bool viewStrategy;

        /// <summary>
        /// Null until the strategy button is first pressed and rebuilt on every press; it is only
        /// touched while viewStrategy is true, which the same press sets.
        /// </summary>
        List<ButtonTexture> btStrategiesList;
        /// <summary>
        /// Captures ControlPanel.Current.panelHuman when the strategy list opens, so the back
        /// handler can put the same panel back.
        /// </summary>
        public ControlPanelBase panelHuman;

        public ControlPanelHuman(CityData city, Travel travel)
            : base(false)
        {
            viewCity = city;
            viewTravel = travel;

            // A fresh list replaces the static one on each construction; humanButtons keeps a
            // reference to this instance's list.
            btHumanList = new List<ButtonTexture>();
            humanButtons = btHumanList;

            // City rows sit at y 208, 253, 298 and 343 and travel rows at 208, 253 and 298,
            // matching the label positions used in Draw.
            if (viewCity != null)
            {
                ButtonTexture btSatrap = new ButtonTexture("MainGame\\Title-Button", "Title-Button", new Vector2(80, 208));
                btSatrap.ID = "Satrap";
                btHumanList.Add(btSatrap);

                ButtonTexture btArg = new ButtonTexture("MainGame\\Title-Button", "Title-Button", new Vector2(80, 253));
                btArg.ID = "Agriculture";
                btHumanList.Add(btArg);

                ButtonTexture btCommerce = new ButtonTexture("MainGame\\Title-Button", "Title-Button", new Vector2(80, 298));
                btCommerce.ID = "Commerce";
                btHumanList.Add(btCommerce);

                ButtonTexture btWater = new ButtonTexture("MainGame\\Title-Button", "Title-Button", new Vector2(80, 343));
                btWater.ID = "Water";
                btHumanList.Add(btWater);
            }
            else
            {
                ButtonTexture btCaptain = new ButtonTexture("MainGame\\Title-Button", "Title-Button", new Vector2(80, 208));
                btCaptain.ID = "Captain";
                btHumanList.Add(btCaptain);

                ButtonTexture btSubCaptain = new ButtonTexture("MainGame\\Title-Button", "Title-Button", new Vector2(80, 253));
                btSubCaptain.ID = "SubCaptain";
                btHumanList.Add(btSubCaptain);

                ButtonTexture btBrainMan = new ButtonTexture("MainGame\\Title-Button", "Title-Button", new Vector2(80, 298));
                btBrainMan.ID = "BrainMan";
                btHumanList.Add(btBrainMan);
            }

            // Each handler closes over its own bt, so bt.ID alone tells the shared handler which
            // role was pressed.
            btHumanList.ForEach(bt =>
            {
                bt.OnButtonPress += (sender, e) =>
                {
                    MainGameScreen.Current.MainContentView = MainContentView.SelectGeneral;

                    // Candidates come from the city's own general list or from the travel's
                    // general list, depending on the mode.
                    GeneralSelectPanel panel = new GeneralSelectPanel(viewCity != null ? viewCity.OwnGeneralDataList : viewTravel.GeneralDataList);

                    string strRes = null;
                    if (viewCity != null)
                    {
                        if (bt.ID == "Satrap")
                        {
                            strRes = viewCity.Satrap;
                        }
                        else if (bt.ID == "Agriculture")
                        {
                            strRes = viewCity.AgricultureMan;
                        }
                        else if (bt.ID == "Commerce")
                        {
                            strRes = viewCity.CommerceMan;
                        }
                        else if (bt.ID == "Water")
                        {
                            strRes = viewCity.WaterControlMan;
                        }
                    }
                    else if (viewTravel != null)
                    {
                        // The Captain slot sets SelectNumberMust to 1, while SubCaptain and
                        // BrainMan instead exclude the current captain through cannotSelectGens.
                        if (bt.ID == "Captain")
                        {
                            strRes = viewTravel.Captain;
                            panel.SelectNumberMust = 1;
                        }
                        else if (bt.ID == "SubCaptain")
                        {
                            strRes = viewTravel.SubCaptain;
                            panel.cannotSelectGens = new string[] { viewTravel.Captain };
                        }
                        else if (bt.ID == "BrainMan")
                        {
                            strRes = viewTravel.BrainMan;
                            panel.cannotSelectGens = new string[] { viewTravel.Captain };
                        }
                    }

                    // The current holder is pre-selected only when the role is filled; an empty or
                    // null name leaves results unset.
                    if (!string.IsNullOrEmpty(strRes))
                    {
                        panel.results = new string[] { strRes };
                    }

                    // The handler reads results from the panel the screen holds at exit time, not
                    // from the local variable. If that panel is not a GeneralSelectPanel, no role
                    // changes, but the main view is still reset to None.
                    panel.OnExit += (sender0, e0) =>
                    {
                        GeneralSelectPanel gsp = MainGameScreen.Current.generalSelectPanel as GeneralSelectPanel;
                        if (gsp != null)
                        {
                            // A null or empty result yields "", so confirming without a choice
                            // clears the role.
                            string str = gsp.results != null && gsp.results.Length > 0 ? gsp.results[0] : "";
                            if (viewCity != null)
                            {
                                if (bt.ID == "Satrap")
                                {
                                    // After assigning, any other role held by the same general is
                                    // cleared. For example, if general A was AgricultureMan and is
                                    // chosen as Satrap, AgricultureMan becomes "". When str is "",
                                    // roles that are already empty match and are set to "" again,
                                    // which changes nothing.
                                    viewCity.Satrap = str;
                                    if (viewCity.AgricultureMan == viewCity.Satrap) viewCity.AgricultureMan = "";
                                    if (viewCity.CommerceMan == viewCity.Satrap) viewCity.CommerceMan = "";
                                    if (viewCity.WaterControlMan == viewCity.Satrap) viewCity.WaterControlMan = "";
                                }
                                else if (bt.ID == "Agriculture")
                                {
                                    // Same rule for the agriculture role: the new holder is
                                    // removed from Satrap, CommerceMan and WaterControlMan if they
                                    // held it.
                                    viewCity.AgricultureMan = str;
                                    if (viewCity.Satrap == viewCity.AgricultureMan) viewCity.Satrap = "";
                                    if (viewCity.CommerceMan == viewCity.AgricultureMan) viewCity.CommerceMan = "";
                                    if (viewCity.WaterControlMan == viewCity.AgricultureMan) viewCity.WaterControlMan = "";
                                }
                                else if (bt.ID == "Commerce")
                                {
                                    // Same rule for the commerce role, clearing the new holder
                                    // from the other three city roles.
                                    viewCity.CommerceMan = str;
                                    if (viewCity.Satrap == viewCity.CommerceMan) viewCity.Satrap = "";
                                    if (viewCity.AgricultureMan == viewCity.CommerceMan) viewCity.AgricultureMan = "";
                                    if (viewCity.WaterControlMan == viewCity.CommerceMan) viewCity.WaterControlMan = "";
                                }
                                else if (bt.ID == "Water")
                                {
                                    // Same rule for the water-control role, clearing the new
                                    // holder from the other three city roles.
                                    viewCity.WaterControlMan = str;
                                    if (viewCity.Satrap == viewCity.WaterControlMan) viewCity.Satrap = "";
                                    if (viewCity.AgricultureMan == viewCity.WaterControlMan) viewCity.AgricultureMan = "";
                                    if (viewCity.CommerceMan == viewCity.WaterControlMan) viewCity.CommerceMan = "";
                                }
                            }
                            else if (viewTravel != null)
                            {
                                if (bt.ID == "Captain")
                                {
                                    // Travel roles follow the same rule: the new captain is
                                    // cleared from SubCaptain and BrainMan if they hold the same
                                    // name.
                                    viewTravel.Captain = str;
                                    if (viewTravel.SubCaptain == viewTravel.Captain) viewTravel.SubCaptain = "";
                                    if (viewTravel.BrainMan == viewTravel.Captain) viewTravel.BrainMan = "";
                                }
                                else if (bt.ID == "SubCaptain")
                                {
                                    // The new sub-captain is cleared from Captain and BrainMan
                                    // when they match.
                                    viewTravel.SubCaptain = str;
                                    if (viewTravel.Captain == viewTravel.SubCaptain) viewTravel.Captain = "";
                                    if (viewTravel.BrainMan == viewTravel.SubCaptain) viewTravel.BrainMan = "";
                                }
                                else if (bt.ID == "BrainMan")
                                {
                                    // The new brain man is cleared from Captain and SubCaptain
                                    // when they match.
                                    viewTravel.BrainMan = str;
                                    if (viewTravel.Captain == viewTravel.BrainMan) viewTravel.Captain = "";
                                    if (viewTravel.SubCaptain == viewTravel.BrainMan) viewTravel.SubCaptain = "";
                                }
                            }
                        }

                        MainGameScreen.Current.MainContentView = MainContentView.None;
                    };

                    // When a select panel is already present, the new one gets tranTime 0.5f;
                    // otherwise it keeps its default. Assigning it then replaces whatever panel
                    // the screen held.
                    if (MainGameScreen.Current.generalSelectPanel != null)
                    {
                        panel.tranTime = 0.5f;
                    }
                    MainGameScreen.Current.generalSelectPanel = panel;
                };
            }
            );

            // The talk button sits at (15, 392) with its caption offset 15 pixels inside; the two
            // colors are the button's two text colors.
            btTalk = new ButtonTexture("Share\\Button-Light", "Button-Light", new Vector2(15, 392));
            btTalk.ViewText = "谈话";
            btTalk.ViewTextPos = new Vector2(15, 0);
            btTalk.ViewTextColor1 = SeasonColor.ShadowBlack;
            btTalk.ViewTextColor2 = Color.White;
            btTalk.OnButtonPress += (sender0, e0) =>
            {
                TalkTexture talkTexture = null;

                // The dialogue depends on ControlPanel.Current.nowTravel and nowCity, not on this
                // panel's viewTravel and viewCity. A current travel takes precedence; otherwise
                // nowCity is dereferenced.
                if (ControlPanel.Current.nowTravel != null)
                {
                    string strTalk = "";
                    // Next(0, 2) returns 0 or 1, so each of the two captain lines is picked about
                    // half the time; a new Random is created on every press.
                    if (new Random().Next(0, 2) == 0)
                    {
                        strTalk = "兵马未动粮先行";
                    }
                    else
                    {
                        strTalk = "行军有道需有恒";
                    }

                    // The captain speaks first and the brain man replies, each text paired by
                    // index with its speaker, shown with duration argument 3.5f.
                    talkTexture = new TalkTexture(ControlPanel.Current.nowTravel, new string[] { ControlPanel.Current.nowTravel.Captain, ControlPanel.Current.nowTravel.BrainMan }, new string[] { strTalk, "将军所言极是！" }, 3.5f);
                }
                else if (string.IsNullOrEmpty(ControlPanel.Current.nowCity.Satrap))
                {
                    talkTexture = new TalkTexture(ControlPanel.Current.nowCity, new string[] { "Civilian", "Civilian", "Civilian" }, new string[] { "主公咋回事呢", "也不派太守下来", "看来该自治了！" }, 3.5f);
                }
                else
                {
                    talkTexture = new TalkTexture(ControlPanel.Current.nowCity, new string[] { ControlPanel.Current.nowCity.Satrap, "Civilian" }, new string[] { "治大城若烹海鲜", "乐哉悠哉！" }, 3.5f);
                }

                // The lock is taken on the list instance being replaced. The assignment discards
                // any queued talks and leaves only the new one.
                lock (MainGameScreen.Current.TalkTextureList)
                {
                    MainGameScreen.Current.TalkTextureList = new List<TalkTexture>() { talkTexture };
                }
            };

            btStrategy = new ButtonTexture("Share\\Button-Light", "Button-Light", new Vector2(120, 392));
            btStrategy.ViewText = "政策";
            btStrategy.ViewTextPos = new Vector2(15, 0);
            btStrategy.ViewTextColor1 = SeasonColor.ShadowBlack;
            btStrategy.ViewTextColor2 = Color.White;
            // Opening the strategy view rebuilds the checkboxes and adds one more OnBack handler
            // each time it is pressed.
            btStrategy.OnButtonPress += (sender0, e0) =>
            {
                viewStrategy = true;
                btStrategiesList = new List<ButtonTexture>();

                string[] strs = null;
                if (viewTravel != null)
                {
                    // Travel mode offers four IDs and city mode five; each ID is parsed as an enum
                    // member name when its checkbox is pressed.
                    strs = new string[] { "Peace", "Happy", "Borrow", "Expedition" };
                }
                else
                {
                    strs = new string[] { "Comprehensive", "Technology", "HumanResource", "Conscription", "CityDefense" };
                }

                for (int j = 0; j < strs.Length; j++)
                {
                    // Checkboxes are stacked 45 pixels apart from y 205; for example, j = 2 places
                    // the third at (25, 295).
                    ButtonTexture btStrategy1 = new ButtonTexture("MainGame\\CheckBox", "CheckBox", new Vector2(25, 205 + 45 * j));
                    btStrategy1.ID = strs[j];
                    btStrategy1.OnButtonPress += (sender1, e1) =>
                    {
                        ButtonTexture bt = (ButtonTexture)sender1;
                        if (viewTravel != null)
                        {
                            // Enum.Parse ignores case here but throws ArgumentException if an ID
                            // names no member of TravelStrategy or CityStrategy.
                            viewTravel.TravelStrategy = (TravelStrategy)Enum.Parse(typeof(TravelStrategy), bt.ID, true);
                        }
                        else
                        {
                            viewCity.CityStrategy = (CityStrategy)Enum.Parse(typeof(CityStrategy), bt.ID, true);
                        }
                    };
                    btStrategiesList.Add(btStrategy1);
                }

                panelHuman = ControlPanel.Current.panelHuman;
                // Leaving the checkbox list switches ControlPanel to the Human view type with All
                // as the previous type and restores the saved panelHuman. The nested subscription
                // then makes later back presses set both view types to All.
                this.OnBack += (sender1, e1) =>
                {
                    viewStrategy = false;
                    if (viewTravel != null)
                    {
                        ControlPanel.Current.preTravelViewType = TravelViewType.All;
                        ControlPanel.Current.TravelViewType = TravelViewType.Human;
                        ControlPanel.Current.panelHuman = panelHuman;
                        this.OnBack += (sender2, e2) =>
                        {
                            ControlPanel.Current.preTravelViewType = TravelViewType.All;
                            ControlPanel.Current.TravelViewType = TravelViewType.All;
                        };
                    }
                    else
                    {
                        ControlPanel.Current.preCityViewType = CityViewType.All;
                        ControlPanel.Current.CityViewType = CityViewType.Human;
                        ControlPanel.Current.panelHuman = panelHuman;
                        this.OnBack += (sender2, e2) =>
                        {
                            ControlPanel.Current.preCityViewType = CityViewType.All;
                            ControlPanel.Current.CityViewType = CityViewType.All;
                        };
                    }
                };
            };
        }

        public override void Update(Vector2 vecBackBase, float elapsedTime)
        {
            // The strategy text is read every frame, so a change made by a checkbox shows on the
            // next Update without further bookkeeping.
            if (viewTravel != null)
            {
                strategy = viewTravel.TravelStrategy.ToString();
            }
            else if (viewCity != null)
            {
                strategy = viewCity.CityStrategy.ToString();
            }

            if (viewStrategy)
            {
                btStrategiesList.ForEach(bt =>
                {
                    if (bt != null)
                    {
                        bt.Update(vecBackBase);
                        // The match is an exact, case-sensitive string comparison, unlike the
                        // case-insensitive Parse. It therefore relies on each ID having the same
                        // casing as the enum's ToString text; for example, a "Peace" value selects
                        // only the "Peace" checkbox.
                        if (bt.ID == strategy)
                        {
                            bt.Selected = true;
                        }
                        else
                        {
                            bt.Selected = false;
                        }
                    }
                });
            }
            else
            {
                // Role, talk and strategy buttons are updated only outside the strategy view, so
                // they ignore input while the checkboxes are shown.
                humanButtons.ForEach(bt =>
                {
                    if (bt != null)
                    {
                        bt.Update(vecBackBase);
                    }
                });

                btTalk.Update(vecBackBase);
                btStrategy.Update(vecBackBase);
            }

            // The base update runs after this panel's buttons, whichever view is active.
            base.Update(vecBackBase, elapsedTime);
        }

        public override void Draw(Vector2 vecBackBase, Color alphaColor, float alpha)
        {
            if (viewStrategy)
            {
                btStrategiesList.ForEach(bt =>
                {
                    bt.Draw(vecBackBase);
                    // Each checkbox's strategy name is drawn 55 pixels right of it, in DarkBlue
                    // when selected and white otherwise, scaled by alpha.
                    CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertStrategyName(bt.ID), vecBackBase + bt.Position + new Vector2(55, 2), (bt.Selected ? SeasonColor.DarkBlue : Color.White) * alpha);
                }
                );
            }
            else
            {
                if (viewCity != null)
                {
                    // Row labels are multiplied by alpha, while the stat values and holder names
                    // drawn below use fixed colors.
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "太守", vecBackBase + new Vector2(10, 208), SeasonColor.DarkRed * alpha);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "农业", vecBackBase + new Vector2(10, 253), SeasonColor.DarkRed * alpha);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "商业", vecBackBase + new Vector2(10, 298), SeasonColor.DarkRed * alpha);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "教育", vecBackBase + new Vector2(10, 343), SeasonColor.DarkRed * alpha);

                    // Stat values go in the x 180 column on the same rows as the role buttons.
                    CacheManager.DrawString(CoreGame.Current.LightAncient, viewCity.Credit.ToString(), vecBackBase + new Vector2(180, 208), Color.Black);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, viewCity.Agriculture.ToString(), vecBackBase + new Vector2(180, 253), Color.Black);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, viewCity.Commerce.ToString(), vecBackBase + new Vector2(180, 298), Color.Black);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, viewCity.WaterControl.ToString(), vecBackBase + new Vector2(180, 343), Color.Black);

                    humanButtons.ForEach(bt =>
                    {
                        bt.Draw(vecBackBase, alphaColor);
                    }
                    );

                    // In city mode, ConvertGeneralName is called for every role, including empty
                    // ones; travel mode below skips empty names.
                    CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(viewCity.Satrap), vecBackBase + new Vector2(90, 208), SeasonColor.DarkBlue);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(viewCity.AgricultureMan), vecBackBase + new Vector2(90, 253), SeasonColor.DarkBlue);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(viewCity.CommerceMan), vecBackBase + new Vector2(90, 298), SeasonColor.DarkBlue);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(viewCity.WaterControlMan), vecBackBase + new Vector2(90, 343), SeasonColor.DarkBlue);
                }
                else
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "主将", vecBackBase + new Vector2(10, 208), SeasonColor.DarkRed * alpha);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "副将", vecBackBase + new Vector2(10, 253), SeasonColor.DarkRed * alpha);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "军师", vecBackBase + new Vector2(10, 298), SeasonColor.DarkRed * alpha);

                    humanButtons.ForEach(bt =>
                    {
                        bt.Draw(vecBackBase, alphaColor);
                    }
                    );

                    // Each travel holder's name is drawn only when set, in the x 90 column beside
                    // its button.
                    if (!string.IsNullOrEmpty(viewTravel.Captain))
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(viewTravel.Captain), vecBackBase + new Vector2(90, 208), SeasonColor.DarkBlue);
                    }

                    if (!string.IsNullOrEmpty(viewTravel.SubCaptain))
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(viewTravel.SubCaptain), vecBackBase + new Vector2(90, 253), SeasonColor.DarkBlue);
                    }

                    if (!string.IsNullOrEmpty(viewTravel.BrainMan))
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(viewTravel.BrainMan), vecBackBase + new Vector2(90, 298), SeasonColor.DarkBlue);
                    }
                }

                // Alpha is copied onto the talk and strategy buttons just before drawing, so they
                // fade with the panel.
                btTalk.Alpha = alpha;
                btTalk.Draw(vecBackBase);
                btStrategy.Alpha = alpha;
                btStrategy.Draw(vecBackBase);
            }

            // The base panel is drawn after the buttons, and the strategy label is drawn after it
            // at (25, 442), in both views.
            base.Draw(vecBackBase, alphaColor, alpha);

            if (!string.IsNullOrEmpty(strategy))
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertStrategyName(strategy), vecBackBase + new Vector2(25, 442), SeasonColor.ShadowBlack * alpha);
            }
        }
    }
}
