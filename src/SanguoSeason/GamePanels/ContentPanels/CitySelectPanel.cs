/*
 * Shows a paged list of cities, five per page, and lets the player tick cities into a results
 * array of city names. The constructor builds a background button and a check box for each city,
 * with the two sharing the city's name as ID. Clicking a check box changes results. Each Update
 * then copies results back into the check boxes' Selected flags and recomputes the arrow states
 * from the static page fields. Exit checks the selection count rules and either shows a pop-up and
 * stays open, or closes and clears the owning screen's reference to this panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.Tools;

namespace SanguoSeason.GamePanels.ContentPanels
{
    public class CitySelectPanel : MainContentPanel
    {
        /// <summary>
        /// Each of these three count rules is checked in Exit only when it is set; a null value
        /// means no rule.
        /// </summary>
        public int? SelectNumberMust;
        public int? SelectNumberMin;
        public int? SelectNumberMax;
        /// <summary>
        /// A name in this array can be ticked in multi-select mode but never unticked.
        /// </summary>
        public string[] mustSelectGens;
        public string[] cannotSelectGens;
        private ButtonTexture btUp;
        private ButtonTexture btDown;
        private List<CityData> cities;
        private List<ButtonTexture> btCities;
        private List<ButtonTexture> btDetails;
        private List<ButtonTexture> btChecks;
        private List<ButtonTexture> btDistributes;
        public SelectPanelMode SelectPanelMode;
        /// <summary>
        /// These are static, so they are shared by every instance; the constructor resets pageid to
        /// 1 but not count or page.
        /// </summary>
        public static int pageid = 1;
        public static int count = 0;
        public static int page = 0;
        private List<ButtonTexture> btCitiesPaged
        {
            get
            {
                // All four paged getters pass the same pageid and page size 5, and each writes
                // count and page by ref. The getter read last in a frame therefore decides the
                // count that Update compares with pageid.
                return GenericTools.GetPageList<ButtonTexture>(btCities, pageid.ToString(), 5, ref count, ref page);
            }
        }
        private List<ButtonTexture> btDetailsPaged
        {
            get
            {
                return GenericTools.GetPageList<ButtonTexture>(btDetails, pageid.ToString(), 5, ref count, ref page);
            }
        }
        private List<ButtonTexture> btChecksPaged
        {
            get
            {
                return GenericTools.GetPageList<ButtonTexture>(btChecks, pageid.ToString(), 5, ref count, ref page);
            }
        }
        private List<ButtonTexture> btDistributesPaged
        {
            get
            {
                return GenericTools.GetPageList<ButtonTexture>(btDistributes, pageid.ToString(), 5, ref count, ref page);
            }
        }
        private CityData GetCityData(string name)
        {
            // First throws InvalidOperationException if no city has this name. Button IDs are
            // copied from this same list's names in the constructor.
            return cities.First(ci => ci.Name == name);
        }
        public SelectPanelDisplay selectPanelDisplay = SelectPanelDisplay.City;
        public string[] results = new string[0];

        public CitySelectPanel(List<CityData> list)
        {
            pageid = 1;
            cities = list;
            btCities = new List<ButtonTexture>();
            btChecks = new List<ButtonTexture>();
            btDistributes = new List<ButtonTexture>();
            // The arrows only move pageid by one and do no range check of their own; Update
            // disables them at the ends.
            btUp = new ButtonTexture("Share\\LeftAndRight", "Left", backPos + new Vector2(27, 417));
            btUp.OnButtonPress += delegate
            {
                pageid--;
            };
            btDown = new ButtonTexture("Share\\LeftAndRight", "Right", backPos + new Vector2(468, 417));
            btDown.OnButtonPress += delegate
            {
                pageid++;
            };
            for (int i = 0; i < cities.Count; i++)
            {
                CityData ci = cities[i];
                // Rows repeat every five cities, 79 pixels apart. For example, the city at index 7
                // sits in row 7 % 5 = 2, at y offset 12 + 158 = 170 on its page.
                ButtonTexture bt = new ButtonTexture("MainMenu\\GeneralBack", "GeneralBack", backPos + new Vector2(12, 12 + 79 * (i % 5)));
                bt.ID = ci.Name;
                bt.Sound = false;
                btCities.Add(bt);
                ButtonTexture bt2 = new ButtonTexture("MainGame\\CheckBox", "CheckBox", backPos + new Vector2(490, 40 + 79 * (i % 5)));
                bt2.ID = ci.Name;
                bt2.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
                {
                    ButtonTexture bt0 = (ButtonTexture)sender;
                    // The handler acts only while the pointer is over the box. Update clears
                    // MouseOver after each button update.
                    if (bt0.MouseOver)
                    {
                        // This flip lasts only until the next Update, which sets Selected again
                        // from results.
                        bt0.Selected = !bt0.Selected;
                        if (SelectPanelMode == SelectPanelMode.SingleSelect)
                        {
                            // Picking a city that is not yet chosen replaces the whole selection
                            // and tries to close the panel at once. Picking the chosen city again
                            // clears results to null.
                            if (results == null || !results.Contains(bt0.ID))
                            {
                                results = new[] { bt0.ID };
                                Exit();
                            }
                            else
                            {
                                results = null;
                            }
                        }
                        else
                        {
                            if (!results.Contains(bt0.ID))
                            {
                                // Union keeps results free of duplicate names.
                                results = results.Union(new[] { bt0.ID }).ToArray();
                            }
                            else
                            {
                                if (mustSelectGens == null || !mustSelectGens.Contains(bt0.ID))
                                {
                                    results = results.Where(re => re != bt0.ID).ToArray();
                                }
                            }
                        }
                    }
                };
                btChecks.Add(bt2);
            }
        }

        public override void Update(Vector2 pos, float elapsed)
        {
            btCitiesPaged.ForEach(bt => bt.Update());
            if (selectPanelDisplay == SelectPanelDisplay.City)
            {
                // Selected and Enable are rebuilt from results and cannotSelectGens on every
                // frame, so those arrays are the only lasting selection state.
                btChecksPaged.ForEach(bt =>
                {
                    bt.Sound = false;
                    bt.Update();
                    bt.MouseOver = false;
                    if (results != null && results.Contains(bt.ID))
                    {
                        bt.Selected = true;
                    }
                    else
                    {
                        bt.Selected = false;
                    }
                    if (cannotSelectGens != null && cannotSelectGens.Contains(bt.ID))
                    {
                        bt.Enable = false;
                    }
                    else
                    {
                        bt.Enable = true;
                    }
                });
            }
            // Nothing fills the distribute list, and reading an empty one would set count to 0, so
            // the arrows keep the cities' page count.
            else if (btDistributes.Count > 0)
            {
                btDistributesPaged.ForEach(bt => bt.Update());
            }

            // Both arrows start enabled. Up turns off on the first page and down turns off when
            // pageid equals the count last written by a paged getter.
            btUp.Enable = btDown.Enable = true;
            if (pageid == 1)
            {
                btUp.Enable = false;
            }
            if (pageid == count)
            {
                btDown.Enable = false;
            }
            btUp.Update();
            btDown.Update();

            // The base receives Vector2.Zero rather than the pos argument.
            base.Update(Vector2.Zero, elapsed);
        }

        public override void Draw()
        {
            base.Draw();

            CacheManager.Draw("MainGame\\MainContent", backPos + new Vector2(10, 10), tranColor);

            foreach (ButtonTexture b in btCitiesPaged)
            {
                b.Draw();
                CacheManager.Draw("MainGame\\BannerCity", b.Position + new Vector2(13, 6), null, tranColor, SpriteEffects.None, 0.72f);
                CityData c = GetCityData(b.ID);
                // Text colour is scaled by tranTime / 0.5, so at tranTime 0.25 the text draws at
                // half strength.
                CacheManager.DrawString(CoreGame.Current.LightAncient, c.ViewName, b.Position + new Vector2(78, 10), SeasonColor.DarkRed * (tranTime / 0.5f), false, false);
                // Governor, economy and troop figures are drawn only in City display mode; other
                // modes show just the city name.
                if (selectPanelDisplay == SelectPanelDisplay.City)
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "太守", b.Position + new Vector2(188, 10), SeasonColor.DarkBlue * (tranTime / 0.5f), false, false);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(c.Satrap), b.Position + new Vector2(248, 10), SeasonColor.DarkRed * (tranTime / 0.5f), false, false);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "经济", b.Position + new Vector2(188, 45), SeasonColor.DarkBlue * (tranTime / 0.5f), false, false);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, c.Commerce.ToString(), b.Position + new Vector2(248, 45), SeasonColor.DarkRed * (tranTime / 0.5f), false, false);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "兵力", b.Position + new Vector2(288, 45), SeasonColor.DarkBlue * (tranTime / 0.5f), false, false);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, c.AllBattleSoldier.ToString(), b.Position + new Vector2(348, 45), SeasonColor.DarkRed * (tranTime / 0.5f), false, false);
                }
                CacheManager.Draw("MainGame\\GeneralLine", b.Position + new Vector2(0, 77), tranColor);
            }

            if (selectPanelDisplay == SelectPanelDisplay.City)
            {
                btChecksPaged.ForEach(bt => bt.Draw(null, tranColor));
            }

            btUp.Draw(null, tranColor);
            btDown.Draw(null, tranColor);
            DrawAfter();
        }

        public override void Exit()
        {
            // The checks run in order and each one overwrites error. When several fail, the max
            // rule's message wins over min, and min wins over must. For example, with Must 2, Min
            // 3 and one city chosen, the min message is shown.
            string error = "";
            if (SelectNumberMust != null && (results == null || SelectNumberMust != results.Length))
            {
                error = "主公必须选择" + SelectNumberMust + "座";
            }
            if (SelectNumberMin != null && (results == null || SelectNumberMin > results.Length))
            {
                error = "主公选择必须不少于" + SelectNumberMin + "座";
            }
            if (SelectNumberMax != null && (results != null && SelectNumberMax < results.Length))
            {
                error = "主公选择必须不多于" + SelectNumberMax + "座";
            }
            if (!string.IsNullOrEmpty(error))
            {
                // On failure the panel stays open and only a pop-up is shown, so the player can
                // fix the selection.
                MainGameScreen.Current.PopUpPanel = new PopUpPanel(new[] { error }, new[] { Session.Singleton.GameDataExpand.Country.PremierMinister }, ShowScenePicType.ShouJiangLaiBao.ToString(), null, null, true);
                return;
            }
            base.Exit();
            // The city view screen's reference is cleared when that screen exists; otherwise the
            // main game screen's reference is cleared.
            if (CityViewScreen.Current != null)
            {
                CityViewScreen.Current.citySelectPanel = null;
            }
            else
            {
                MainGameScreen.Current.citySelectPanel = null;
            }
        }
    }
}
