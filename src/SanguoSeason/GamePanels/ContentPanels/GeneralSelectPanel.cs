/*
 * Shows a paged list of generals, five rows to a page, where the player can tick generals or open
 * a detail or equipment panel for one. The constructor builds four parallel button lists from the
 * given generals, one entry per general keyed by its Name. Each frame, Update and Draw use only
 * the current page of each list, fetched through GetPageList with the static pageid. Ticked names
 * collect in results. Exit checks them against SelectNumberMust, SelectNumberMin and
 * SelectNumberMax and either raises a pop-up message or closes the panel and clears the screen's
 * reference to it.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SanguoSeason.Tools;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GameObjects.GameData;
#endregion

namespace SanguoSeason.GamePanels.ContentPanels
{
    public class GeneralSelectPanel : MainContentPanel
    {
        private ButtonTexture btUp; //向上翻页按钮
        private ButtonTexture btDown;//向下翻页按钮
        /// <summary>
        /// The general list and the four button lists below share one index. Entry i of every
        /// button list carries generals[i].Name as its ID, and GetGen uses that ID to find the
        /// row's data again.
        /// </summary>
        private List<GeneralData> generals;
        private List<ButtonTexture> btGenerals;
        private List<ButtonTexture> btDetails;
        private List<ButtonTexture> btChecks;
        private List<ButtonTexture> btDistributes;
        //选将界面选择方式，明文还是暗文
        public SelectPanelMode SelectPanelMode;
        //选将界面显示方式，武将属性还是装备道具属性
        public SelectPanelDisplay selectPanelDisplay;

        /// <summary>
        /// 必须选择武将的数量
        /// </summary>
        public int? SelectNumberMust;
        /// <summary>
        /// 最少选择武将的具体数量
        /// </summary>
        public int? SelectNumberMin;
        /// <summary>
        /// 最多选择武将的具体数量
        /// </summary>
        public int? SelectNumberMax;
        /// <summary>
        /// 必须选择的武将名称
        /// </summary>
        public string[] mustSelectGens;
        /// <summary>
        /// 不能选择的武将名称
        /// </summary>
        public string[] cannotSelectGens;
        //选择的武将
        public string[] results = new string[0];

        /// <summary>
        /// These are static, so all instances share one page state. pageid is the page being shown;
        /// count and page are written back by every GetPageList call through ref.
        /// </summary>
        public static int pageid = 1;
        public static int count = 0;
        public static int page = 0;

        /// <summary>
        /// Each property pages its list anew on every read, with the shared pageid and a size of 5,
        /// and rewrites count and page as it does.
        /// </summary>
        private List<ButtonTexture> btGeneralsPaged { get { return GenericTools.GetPageList(btGenerals, pageid.ToString(), 5, ref count, ref page); } }
        private List<ButtonTexture> btDetailsPaged { get { return GenericTools.GetPageList(btDetails, pageid.ToString(), 5, ref count, ref page); } }
        private List<ButtonTexture> btChecksPaged { get { return GenericTools.GetPageList(btChecks, pageid.ToString(), 5, ref count, ref page); } }
        private List<ButtonTexture> btDistributesPaged { get { return GenericTools.GetPageList(btDistributes, pageid.ToString(), 5, ref count, ref page); } }

        /// <summary>
        /// First takes the first general whose Name matches and throws if none does. Row IDs come
        /// from this same list, so each row's name is present.
        /// </summary>
        private GeneralData GetGen(string name)
        {
            return generals.First(ge => ge.Name == name);
        }

        /// <summary>
        /// Builds every button up front; only paging decides which ones are updated and drawn.
        /// </summary>
        public GeneralSelectPanel(List<GeneralData> list)
        {
            // Since pageid is static, resetting it here makes a new panel open on the first page,
            // whatever page an earlier panel was left on.
            pageid = 1;
            generals = list;
            btGenerals = new List<ButtonTexture>();
            btDetails = new List<ButtonTexture>();
            btChecks = new List<ButtonTexture>();
            btDistributes = new List<ButtonTexture>();

            btUp = new ButtonTexture("Share\\LeftAndRight", "Left", backPos + new Vector2(27, 417));
            btUp.OnButtonPress += (sender, e) =>
            {
                // Neither handler bounds pageid itself; Update disables btUp on page 1 and btDown
                // on the last page instead.
                pageid--;
            };

            btDown = new ButtonTexture("Share\\LeftAndRight", "Right", backPos + new Vector2(468, 417));
            btDown.OnButtonPress += (sender, e) =>
            {
                pageid++;
            };

            for (int i = 0; i < generals.Count; i++)
            {
                var g = generals[i];

                // The row slot is i % 5, so rows repeat on every page. For example, general 7
                // lands on slot 2 at y = 12 + 79 * 2 = 170 on the second page.
                ButtonTexture bt = new ButtonTexture("MainMenu\\GeneralBack", "GeneralBack", backPos + new Vector2(12, 12 + 79 * (i % 5)));
                bt.ID = g.Name;
                bt.Sound = false;
                btGenerals.Add(bt);

                ButtonTexture btd = new ButtonTexture("MainGame\\Detail", "Detail", backPos + new Vector2(434, 40 + 79 * (i % 5)));
                btd.ID = g.Name;
                btd.OnButtonPress += (sender, e) =>
                {
                    // Opens the full panel for the general, looked up by the button's ID through
                    // GeneralManager rather than taken from the local list.
                    GeneralPanel gp = new GeneralPanel(GameObjects.GameDataManager.GeneralManager.GetGeneralData(((ButtonTexture)sender).ID));
                    gp.tranTime = 0.5f;

                    if (CityViewScreen.Current != null)
                    {
                        // In city view the detail panel goes on the city screen, and on exit this
                        // panel's entryTime is set back to 0.
                        gp.OnExit += (sender0, e0) =>
                        {
                            if (CityViewScreen.Current != null && CityViewScreen.Current.generalSelectPanel != null)
                            {
                                CityViewScreen.Current.generalSelectPanel.entryTime = 0;
                            }
                        };

                        CityViewScreen.Current.generalPanel = gp;
                    }
                    else
                    {
                        // On the main screen the content view switches to OneGeneral, and the exit
                        // handler restores SelectGeneral and resets entryTime.
                        MainGameScreen.Current.MainContentView = MainContentView.OneGeneral;
                        gp.OnExit += (sender0, e0) =>
                        {
                            if (MainGameScreen.Current != null)
                            {
                                if (MainGameScreen.Current.generalSelectPanel != null)
                                {
                                    MainGameScreen.Current.generalSelectPanel.entryTime = 0;
                                }
                                MainGameScreen.Current.MainContentView = MainContentView.SelectGeneral;
                            }
                        };
                        MainGameScreen.Current.generalPanel = gp;
                    }
                };
                btDetails.Add(btd);

                // The distribute button sits at the same spot as the check box below. Only one of
                // the two sets is updated and drawn, as chosen by selectPanelDisplay.
                ButtonTexture btdi = new ButtonTexture("MainGame\\Detail", "Distribute1", backPos + new Vector2(490, 40 + 79 * (i % 5)));
                btdi.ID = g.Name;
                btdi.OnButtonPress += (sender, e) =>
                {
                    GeneralPanel gp = new GeneralPanel(GameObjects.GameDataManager.GeneralManager.GetGeneralData(((ButtonTexture)sender).ID));

                    // Opens the same general panel but on its weapon display. It acts only in city
                    // view and sets entryTime to 0.5 on exit.
                    gp.GeneralDisplay = GeneralDisplay.Weapon;
                    gp.tranTime = 0.5f;
                    if (CityViewScreen.Current != null)
                    {
                        gp.OnExit += (sender0, e0) =>
                        {
                            if (CityViewScreen.Current != null && CityViewScreen.Current.generalSelectPanel != null)
                            {
                                CityViewScreen.Current.generalSelectPanel.entryTime = 0.5f;
                            }
                        };

                        CityViewScreen.Current.generalPanel = gp;
                    }
                };
                btDistributes.Add(btdi);

                ButtonTexture btc = new ButtonTexture("MainGame\\CheckBox", "CheckBox", backPos + new Vector2(490, 40 + 79 * (i % 5)));
                btc.ID = g.Name;
                btc.OnButtonPress += (sender, e) =>
                {
                    ButtonTexture bt0 = (ButtonTexture)sender;
                    // The press counts only while MouseOver is true. Update clears MouseOver after
                    // each check box update.
                    if (bt0 != null && bt0.MouseOver)
                    {
                        bt0.Selected = !bt0.Selected;
                        // Classic mode holds a single pick. Pressing a name not yet chosen
                        // replaces results with that name and calls Exit at once, which still
                        // applies the count checks. Pressing the chosen name again sets results to
                        // null.
                        if (SelectPanelMode == SelectPanelMode.Classic)
                        {
                            //单一选择模式
                            if (results == null || results.Length==0 || string.IsNullOrEmpty(results[0]) || (!string.IsNullOrEmpty(bt0.ID) && !results.Contains(bt0.ID)))
                            {
                                results = new string[] { bt0.ID };

                                Exit();
                            }
                            else
                            {
                                results = null;
                            }
                        }
                        else
                        {
                            // Otherwise picks build up. A null, empty or blank-first results array
                            // is first reset to an empty one, so the Contains and Union calls
                            // below have an array to work on.
                            if (results == null || results.Length == 0 || string.IsNullOrEmpty(results[0]))
                            {
                                results = new string[0];
                            }

                            if (!string.IsNullOrEmpty(bt0.ID) && !results.Contains(bt0.ID))
                            {
                                results = results.Union(new string[] { bt0.ID }).ToArray();
                            }
                            else if (mustSelectGens == null || string.IsNullOrEmpty(bt0.ID) || !mustSelectGens.Contains(bt0.ID))
                            {
                                results = results.Where(re => re != bt0.ID).ToArray();
                            }
                        }
                    }
                };
                btChecks.Add(btc);
            }
        }

        /// <summary>
        /// Updates only the current page's buttons, then sets the paging buttons' state and calls
        /// the base update with Vector2.Zero in place of pos.
        /// </summary>
        public override void Update(Vector2 pos, float elapsed)
        {
            if (btGeneralsPaged != null && btGeneralsPaged.Count > 0)
            {
                btGeneralsPaged.ForEach(bt =>
                    {
                        bt.Update();
                    });
            }

            if (btDetailsPaged != null && btDetailsPaged.Count > 0)
            {
                btDetailsPaged.ForEach(bt =>
                    {
                        bt.Update();
                    });
            }

            // Check boxes respond only in Force display. In the other display the distribute
            // buttons take their place.
            if (selectPanelDisplay == SelectPanelDisplay.Force)
            {
                if (btChecksPaged != null && btChecksPaged.Count > 0)
                {
                    btChecksPaged.ForEach(bt =>
                    {
                        if (bt != null)
                        {
                            bt.Sound = false; 
                            bt.Update();
                            bt.MouseOver = false;

                            // Selected and Enable are rebuilt from results and cannotSelectGens on
                            // every frame. Any toggle made in the press handler therefore lasts
                            // only until the next update.
                            if (results != null && !string.IsNullOrEmpty(bt.ID) && results.Contains(bt.ID))
                            {
                                bt.Selected = true;
                            }
                            else
                            {
                                bt.Selected = false;
                            }

                            if (cannotSelectGens != null && !string.IsNullOrEmpty(bt.ID) && cannotSelectGens.Contains(bt.ID))
                            {
                                bt.Enable = false;
                            }
                            else
                            {
                                bt.Enable = true;
                            }
                        }
                    });
                }
            }
            else
            {
                if (btDistributesPaged != null && btDistributesPaged.Count > 0)
                {
                    btDistributesPaged.ForEach(bt =>
                    {
                        if (bt != null)
                        {
                            bt.Update();
                        }
                    });
                }
            }

            // Both buttons are enabled first and then disabled case by case. If count comes back
            // as 3 and pageid is 3, btDown is disabled; if count is 1 or 0, it is disabled on any
            // page.
            btUp.Enable = btDown.Enable = true;
            if (pageid == 1)
            {
                btUp.Enable = false;
            }

            if (pageid == count || count <= 1)
            {
                btDown.Enable = false;
            }

            btUp.Update();

            btDown.Update();

            base.Update(Vector2.Zero, elapsed);
        }

        /// <summary>
        /// Drawing order: the base background, the content frame, each row of the current page,
        /// then the side buttons, and DrawAfter last.
        /// </summary>
        public override void Draw()
        {
            base.Draw();

            CacheManager.Draw("MainGame\\MainContent", backPos+new Vector2(10,10), tranColor);

            #region Right
            foreach (var bt in btGeneralsPaged)
            {
                bt.Draw();
                CacheManager.Draw("Share\\GeneralBorder1", bt.Position + new Vector2(10, 3), tranColor);
                if (!string.IsNullOrEmpty(bt.ID))
                {
                    // The avatar alpha is tranTime / 0.5, so it reaches 1 at tranTime 0.5; a
                    // tranTime of 0.25 gives half strength.
                    CacheManager.DrawGeneralAvatar(GameObjects.GameDataManager.CountryManager.GetGeneralAvatar(bt.ID, Session.Singleton.GameDataExpand), bt.Position + new Vector2(13, 6) + new Vector2(-3, -3), tranTime / 0.5f, 0.72f);
                }

                // Row data is found again by ID for each row on each frame.
                GeneralData g = GetGen(bt.ID);

                CacheManager.DrawString(CoreGame.Current.LightAncient, g.ViewName, bt.Position + new Vector2(78, 10), SeasonColor.DarkRed * (tranTime / 0.5f), false, false);
                // Force display shows force, intellect, degree, politics and soldier count. The
                // other display shows the mount, weapon and armour, and the number of props and
                // books held.
                if (selectPanelDisplay == SelectPanelDisplay.Force)
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "武力", bt.Position + new Vector2(188, 10), SeasonColor.DarkBlue * (tranTime / 0.5f), false, false);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, g.General.Force.ToString(), bt.Position + new Vector2(248, 10), SeasonColor.DarkRed * (tranTime / 0.5f), false, false);

                    CacheManager.DrawString(CoreGame.Current.LightAncient, "智力", bt.Position + new Vector2(288, 10), SeasonColor.DarkBlue * (tranTime / 0.5f), false, false);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, g.General.Intellect.ToString(), bt.Position + new Vector2(348, 10), SeasonColor.DarkRed * (tranTime / 0.5f), false, false);

                    CacheManager.DrawString(CoreGame.Current.LightAncient, GameObjects.GameDataManager.GeneralManager.ConvertGeneralDegree(g.DegreeType.ToString()), bt.Position + new Vector2(78, 45), SeasonColor.DarkBlue * (tranTime / 0.5f), false, false);

                    CacheManager.DrawString(CoreGame.Current.LightAncient, "政治", bt.Position + new Vector2(188, 45), SeasonColor.DarkBlue * (tranTime / 0.5f), false, false);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, g.General.Politics.ToString(), bt.Position + new Vector2(248, 45), SeasonColor.DarkRed * (tranTime / 0.5f), false, false);

                    CacheManager.DrawString(CoreGame.Current.LightAncient, "兵力", bt.Position + new Vector2(288, 45), SeasonColor.DarkBlue * (tranTime / 0.5f), false, false);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, g.SoldierNumber.ToString(), bt.Position + new Vector2(348, 45), SeasonColor.DarkRed * (tranTime / 0.5f), false, false);
                }
                else
                {
                    // Each equipment slot shows the first treasure of its category, or a fixed
                    // placeholder text in ShadowBlack when there is none.
                    var situp = g.TreasureOwnerList.FirstOrDefault(to => to.Treasure.TreasureCategory == TreasureCategory.Situp);
                    var weapon = g.TreasureOwnerList.FirstOrDefault(to => to.Treasure.TreasureCategory == TreasureCategory.Weapon);
                    var armor = g.TreasureOwnerList.FirstOrDefault(to => to.Treasure.TreasureCategory == TreasureCategory.Armor);
                    var prop = g.TreasureOwnerList.Where(to => to.Treasure.TreasureCategory == TreasureCategory.Prop || to.Treasure.TreasureCategory == TreasureCategory.Book).ToList();
                    CacheManager.DrawString(CoreGame.Current.LightAncient, situp == null ? "无坐骑" : situp.Treasure.Name, bt.Position + new Vector2(188, 10), (situp == null ? SeasonColor.ShadowBlack : SeasonColor.DarkBlue) * (tranTime / 0.5f), false, false);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, weapon == null ? "无兵器" : weapon.Treasure.Name, bt.Position + new Vector2(308, 10), (weapon == null ? SeasonColor.ShadowBlack : SeasonColor.DarkBlue) * (tranTime / 0.5f), false, false);

                    CacheManager.DrawString(CoreGame.Current.LightAncient, armor == null ? "无盔甲" : armor.Treasure.Name, bt.Position + new Vector2(188, 45), (armor == null ? SeasonColor.ShadowBlack : SeasonColor.DarkBlue) * (tranTime / 0.5f), false, false);
                    // Props and books are counted together, and the text turns ShadowBlack when
                    // the count is zero.
                    CacheManager.DrawString(CoreGame.Current.LightAncient, prop == null ? "无道具" : prop.Count.ToString()+"件道具", bt.Position + new Vector2(308, 45), (prop == null || prop.Count == 0 ? SeasonColor.ShadowBlack : SeasonColor.DarkBlue) * (tranTime / 0.5f), false, false);
                }

                CacheManager.Draw("MainGame\\GeneralLine", bt.Position + new Vector2(0, 77), tranColor);
            }

            btDetailsPaged.ForEach(bt =>
            {
                bt.Draw(null, tranColor);
            });

            if (selectPanelDisplay == SelectPanelDisplay.Force)
            {
                // Draws the same set that Update handled for the current display.
                btChecksPaged.ForEach(bt =>
                    {
                        bt.Draw(null, tranColor);
                    });
            }
            else
            {
                btDistributesPaged.ForEach(bt =>
                    {
                        bt.Draw(null, tranColor);
                    });
            }
            btUp.Draw(null, tranColor);
            btDown.Draw(null, tranColor);
            #endregion

            DrawAfter();
        }

        /// <summary>
        /// Checks the three limits in order. A later failing check overwrites the earlier message,
        /// so only the last one is shown. For example, with Must 2, Min 1 and no picks, both of the
        /// first two checks fail, and the "not fewer than 1" text wins.
        /// </summary>
        public override void Exit()
        {
            string m = "";
            // A null results fails the Must and Min checks but skips the Max check.
            if (SelectNumberMust != null && (results == null || results.Length != SelectNumberMust))
            {
                m = "主公必须选择" + SelectNumberMust + "位";
            }

            if (SelectNumberMin != null && (results == null || results.Length < SelectNumberMin))
            {
                m = "主公选择必须不少于" + SelectNumberMin.ToString() + "位";
            }

            if (SelectNumberMax != null && results != null && results.Length > SelectNumberMax)
            {
                m = "主公选择必须不多于" + SelectNumberMax.ToString() + "位";
            }

            // On any failed check the panel stays open and a pop-up is shown on whichever screen
            // is current.
            if (!string.IsNullOrEmpty(m))
            {
                PopUpPanel p = new PopUpPanel(new string[] { m }, new string[] { Session.Singleton.GameDataExpand.Country.PremierMinister }, ShowScenePicType.ShouJiangLaiBao.ToString());

                if (CityViewScreen.Current != null)
                {
                    CityViewScreen.Current.PopUpPanel = p;
                }
                else
                {
                    MainGameScreen.Current.PopUpPanel = p;
                }
            }
            else
            {
                // With every check passed, the panel closes and the owning screen's
                // generalSelectPanel is set to null.
                base.Exit();

                if (CityViewScreen.Current != null)
                {
                    CityViewScreen.Current.generalSelectPanel = null;
                }
                else
                {
                    MainGameScreen.Current.generalSelectPanel = null;
                }
            }
        }
    }
}
