/*
 * Shows one general's details in a content panel with three tabs (basic stats, equipped treasures,
 * biography) and a treasure detail view that takes the tabs' place when a treasure is previewed.
 * The constructor builds every button at an offset from backPos and wires its press handler.
 * Update and Draw both branch on viewTreasureOwner: a non-null value switches to the detail view
 * until btClose clears it. In a city view with a camp panel open, pressing an equipment slot opens
 * a TreasureSelectPanel instead, and that panel's exit handler moves treasures between the general
 * and the country pool. Exit detaches the panel from whichever screen holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameManager;
using SanguoSeason.Tools;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SeasonContracts;

namespace SanguoSeason.GamePanels.ContentPanels
{
    /// <summary>
    /// Panel for a single GeneralData, chosen at construction and fixed for the panel's lifetime.
    /// </summary>
    public class GeneralPanel : MainContentPanel
    {
        /// <summary>
        /// Frame around the single treasure image in the detail view.
        /// </summary>
        private ButtonTexture btTreasure;
        /// <summary>
        /// Closes the detail view by clearing viewTreasureOwner, which sends both Update and Draw
        /// back to the tab layout.
        /// </summary>
        private ButtonTexture btClose;
        /// <summary>
        /// Panel Display Mode
        /// </summary>
        public GeneralDisplay GeneralDisplay
        {
            // Reads the mode from the tab buttons. Basic wins over Weapon, and Desc is the
            // fallback whenever neither of those is selected.
            get
            {
                if (btBasic.Selected)
                    return GeneralDisplay.Basic;
                if (btWeapon.Selected)
                    return GeneralDisplay.Weapon;
                return GeneralDisplay.Desc;
            }
            set
            {
                // All three tabs are cleared first so that exactly one ends up selected. Any value
                // other than Basic or Weapon selects Desc.
                btBasic.Selected = btWeapon.Selected = btDesc.Selected = false;
                switch (value)
                {
                    case GeneralDisplay.Basic:
                        {
                            btBasic.Selected = true;
                            break;
                        }
                    case GeneralDisplay.Weapon:
                        {
                            btWeapon.Selected = true;
                            break;
                        }
                    default:
                        {
                            btDesc.Selected = true;
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Tab buttons. Their Selected flags are the only store of the current display mode.
        /// </summary>
        private ButtonTexture btBasic, btWeapon, btDesc;
        private GeneralData general;
        /// <summary>
        /// Equipment slot buttons, added in the order mount, weapon, armor, prop. Draw reads them
        /// by index 0 to 3, so that order must not change.
        /// </summary>
        private List<ButtonTexture> btTreasureList = new List<ButtonTexture>();
        /// <summary>
        /// Voice line fetched once at construction and drawn in the talk box on every frame.
        /// </summary>
        public string Message;
        /// <summary>
        /// Biography wrapped to 17 characters per line. It stays null when the general has no
        /// comment, and Draw checks for that.
        /// </summary>
        public string[] Comments;
        /// <summary>
        /// Treasure shown in the detail view; null means the tab view is active.
        /// </summary>
        private TreasureOwner viewTreasureOwner;
        /// <summary>
        /// True shows the description capped at 4 lines together with the stat bonus row. False
        /// allows up to 8 lines and hides the bonus row.
        /// </summary>
        private bool treaDescViewLess = true;
        /// <summary>
        /// Rebuilt on every Update while a treasure is viewed, so it always follows
        /// treaDescViewLess.
        /// </summary>
        private string treaDesc = "";
        /// <summary>
        /// Plus and Minus start at the same spot. Update shows at most one of them, and Minus is
        /// moved further down when the text is long.
        /// </summary>
        private ButtonTexture btPlus, btMinus;
        public GeneralPanel(GeneralData gen)
        {
            general = gen;
            Message = SanguoSeasonGame.GameManager.StoryManager.GetGeneralVoice(gen, true);
            if (!string.IsNullOrEmpty(general.General.Comment))
            {
                // Splits the comment into lines of at most 17 characters for the biography tab.
                Comments = WordTools.SplitMultiLineString(general.General.Comment, 17);
            }
            // Every button below is placed at a fixed offset from backPos as it stands now. Later
            // changes to backPos do not move them, except btMinus, which Update repositions.
            SetPositions();
            btTreasure = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder", backPos + new Vector2(34, 153));
            btClose = new ButtonTexture("MainGame\\Star", "Star", backPos + new Vector2(518, 432));
            // Only viewTreasureOwner is reset. treaDescViewLess keeps its value, so the next
            // treasure opens in whatever expanded or collapsed state was last used.
            btClose.OnButtonPress += (sender, e) =>
            {
                viewTreasureOwner = null;
            };
            btPlus = new ButtonTexture("Share\\Plus", "Plus", backPos + new Vector2(526, 271));
            btPlus.Visible = false;
            // Expands the description. The next Update rebuilds treaDesc with the 8-line cap.
            btPlus.OnButtonPress += (sender, e) =>
            {
                treaDescViewLess = false;
            };
            btMinus = new ButtonTexture("Share\\Minus", "Minus", backPos + new Vector2(526, 271));
            btMinus.Visible = false;
            // Collapses the description back to the 4-line cap and brings back the bonus row.
            btMinus.OnButtonPress += (sender, e) =>
            {
                treaDescViewLess = true;
            };
            btBasic = new ButtonTexture("Share\\Button", "Button", backPos + new Vector2(127, 148))
            {
                ViewText = "基本信息",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black
            };
            // The three tab handlers do the same job as the GeneralDisplay setter: they clear the
            // other two tabs and select their own.
            btBasic.OnButtonPress += (sender, e) =>
            {
                btWeapon.Selected = btDesc.Selected = false;
                btBasic.Selected = true;
            };
            btWeapon = new ButtonTexture("Share\\Button", "Button", backPos + new Vector2(265, 148))
            {
                ViewText = "武器装备",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black
            };
            btWeapon.OnButtonPress += (sender, e) =>
            {
                btBasic.Selected = btDesc.Selected = false;
                btWeapon.Selected = true;
            };
            btDesc = new ButtonTexture("Share\\Button", "Button", backPos + new Vector2(403, 148))
            {
                ViewText = "人物列传",
                ViewTextPos = new Vector2(6, 4),
                ViewTextColor1 = Color.Black
            };
            btDesc.OnButtonPress += (sender, e) =>
            {
                btBasic.Selected = btWeapon.Selected = false;
                btDesc.Selected = true;
            };
            // The panel always opens on the basic-info tab.
            btBasic.Selected = true;
            btWeapon.Selected = btDesc.Selected = false;
            // Each slot's ID holds the category name. The shared handler parses it back with
            // Enum.Parse, ignoring case, to learn which slot was pressed.
            var si = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder", backPos + new Vector2(28, 242), "");
            si.ID = TreasureCategory.Situp.ToString();
            btTreasureList.Add(si);
            var we = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder", backPos + new Vector2(164, 242), "");
            we.ID = TreasureCategory.Weapon.ToString();
            btTreasureList.Add(we);
            var ar = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder", backPos + new Vector2(300, 242), "");
            ar.ID = TreasureCategory.Armor.ToString();
            btTreasureList.Add(ar);
            var pp = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder", backPos + new Vector2(436, 242), "");
            pp.ID = TreasureCategory.Prop.ToString();
            btTreasureList.Add(pp);
            // All four slots share one handler, and what it does depends on context: it edits
            // equipment inside a city view with a camp panel, and only previews elsewhere.
            foreach (var bt in btTreasureList)
            {
                bt.OnButtonPress += (sender, e) =>
                {
                    // Equipment can be changed only when a city view is current and its campPanel
                    // is open. Every other context falls through to the preview branch.
                    if (CityViewScreen.Current != null && CityViewScreen.Current.campPanel != null)
                    {
                        var type = (TreasureCategory)Enum.Parse(typeof(TreasureCategory), (sender as ButtonTexture).ID, true);
                        List<TreasureOwner> list = null;
                        bool multi = false;
                        // The prop slot covers both Prop and Book items and allows multiple
                        // choice. The list puts the general's own items first, then the country
                        // pool; for example, 2 books held plus 3 pooled props gives 5 entries,
                        // with the 2 books first.
                        if (type == TreasureCategory.Prop)
                        {
                            multi = true;
                            list = Session.Singleton.GameDataExpand.Country.TreasureOwnerList.NullToEmptyList().Where(to => to.Treasure.TreasureCategory == TreasureCategory.Prop || to.Treasure.TreasureCategory == TreasureCategory.Book).ToList();
                            var gList = general.TreasureOwnerList.Where(to => to.Treasure.TreasureCategory == TreasureCategory.Prop || to.Treasure.TreasureCategory == TreasureCategory.Book).ToList();
                            if (gList != null && gList.Count > 0)
                            {
                                list.InsertRange(0, gList);
                            }
                        }
                        else
                        {
                            // A single-item slot lists the country pool for that category. Any
                            // pool entry whose Name matches the general's current item is dropped,
                            // and that item is put at index 0. For example, a pooled horse with
                            // the same name as the ridden one appears once, first.
                            list = Session.Singleton.GameDataExpand.Country.TreasureOwnerList.NullToEmptyList().Where(to => to.Treasure.TreasureCategory == type).ToList();
                            var to = general.TreasureOwnerList.FirstOrDefault(t => t.Treasure.TreasureCategory == type);
                            if (to != null)
                            {
                                list = list.Where(tto => tto.Name != to.Name).ToList();
                                list.Insert(0, to);
                            }
                        }
                        TreasureSelectPanel trePanel = new TreasureSelectPanel(list);
                        trePanel.TreasureType = type;
                        trePanel.ResultChecked = false;
                        trePanel.tranTime = 0.5f;
                        // The prop slot gets multi-select; mount, weapon and armor allow one
                        // choice each.
                        trePanel.TreasureSelectMode = multi ? TreasureSelectMode.Multi : TreasureSelectMode.Single;
                        // On exit, every item the general holds in this category is first returned
                        // to the country with Owner cleared, and then each result is equipped. An
                        // exit with no results therefore leaves the category empty.
                        trePanel.OnExit += (sender0, e0) =>
                        {
                            List<TreasureOwner> treas = null;
                            if (trePanel.TreasureType == TreasureCategory.Prop)
                            {
                                // Prop and Book are handled together here, matching the list the
                                // selection panel was built from.
                                treas = gen.TreasureOwnerList.Where(to => to.Treasure.TreasureCategory == TreasureCategory.Prop || to.Treasure.TreasureCategory == TreasureCategory.Book).ToList();
                            }
                            else
                            {
                                treas = gen.TreasureOwnerList.Where(to => to.Treasure.TreasureCategory == trePanel.TreasureType).ToList();
                            }
                            foreach (var to in treas)
                            {
                                // Owner is cleared before the item goes back to the country pool,
                                // and the item is then removed from the general.
                                to.Owner = "";
                                Session.Singleton.GameDataExpand.Country.AddTreasureOwner(to);
                                gen.RemoveTreasureOwner(to);
                            }
                            if (trePanel.results != null && trePanel.results.Length > 0)
                            {
                                foreach (var r in trePanel.results)
                                {
                                    // Each selected treasure is wrapped in a fresh owner record
                                    // tagged with the general's name and appended directly to the
                                    // general's list.
                                    TreasureOwner to = new TreasureOwner(r, 1, 0);
                                    to.Owner = gen.Name;
                                    gen.TreasureOwnerList.Add(to);
                                    Session.Singleton.GameDataExpand.Country.RemoveTreasureOwner(to);
                                }
                            }
                            // Clearing the city view's reference is what closes the selection
                            // panel.
                            CityViewScreen.Current.treasureSelectPanel = null;
                        };
                        // Handing the panel to the current city view is what displays it; this
                        // panel keeps no reference of its own.
                        CityViewScreen.Current.treasureSelectPanel = trePanel;
                    }
                    else
                    {
                        var type = (TreasureCategory)Enum.Parse(typeof(TreasureCategory), (sender as ButtonTexture).ID, true);
                        // Outside the equipment context, the prop slot does nothing. The other
                        // slots preview the equipped item, and when that category is empty
                        // FirstOrDefault returns null, so the view does not change.
                        if (type != TreasureCategory.Prop)
                        {
                            viewTreasureOwner = general.TreasureOwnerList.FirstOrDefault(tr => tr.Treasure.TreasureCategory == type);
                        }
                    }
                };
            }
            this.SetPositions();
        }
        public override void SetPositions()
        {
            base.SetPositions();
        }
        public override void Update(Vector2 pos, float elapsed)
        {
            // In detail mode, the tabs and slot buttons are not updated, so they cannot react
            // while the overlay covers them.
            if (this.viewTreasureOwner != null)
            {
                // num and num2 are output arguments written by SplitLineString. Only num is used
                // below, to choose which toggle button to show.
                int num = 0;
                int num2 = 0;
                if (treaDescViewLess)
                {
                    // The two calls differ only in the line cap, 4 when collapsed and 8 when
                    // expanded.
                    treaDesc = WordTools.SplitLineString(viewTreasureOwner.Treasure.Description, 14, 4, ref num, ref num2, 2, 28, 14);
                }
                else
                {
                    treaDesc = WordTools.SplitLineString(viewTreasureOwner.Treasure.Description, 14, 8, ref num, ref num2, 2, 28, 14);
                }
                this.btClose.Update();
                // Below 4, neither toggle is shown. At exactly 4, Plus appears only if the text
                // ends in "..". Above 4, Minus is shown.
                if (num < 4)
                {
                    this.btPlus.Visible = false;
                    this.btMinus.Visible = false;
                }
                if (num == 4)
                {
                    if (treaDesc.EndsWith(".."))
                    {
                        this.btPlus.Visible = true;
                        this.btPlus.Update();
                        this.btMinus.Visible = false;
                    }
                    else
                    {
                        this.btPlus.Visible = false;
                        this.btMinus.Visible = false;
                    }
                }
                else
                {
                    if (num > 4)
                    {
                        this.btPlus.Visible = false;
                        this.btMinus.Visible = true;
                        this.btMinus.Update();
                        // Minus moves down 32 px for each unit of num above 4. For example, num 6
                        // puts it at y = 271 + 64 = 335 past backPos.
                        this.btMinus.Position = backPos + new Vector2(526f, (float)(271 + 32 * (num - 4)));
                    }
                }
            }
            else
            {// update general.
                // Recomputed on every frame while the tabs show, so equipment changed through the
                // selection panel appears before Draw reads the stats.
                general.ComputeTreasureRelated();
                btBasic.Update();
                btWeapon.Update();
                btDesc.Update();
                // Slot buttons are updated only on the weapon tab, so they can be pressed only
                // while they are drawn.
                if (!btBasic.Selected && btWeapon.Selected)
                {// weapon
                    btTreasureList.ForEach(bt =>
                    {
                        bt.Update();
                    });
                }
            }
            base.Update(pos, elapsed);
        }
        public override void Draw()
        {
            base.Draw();
            CacheManager.Draw("MainGame\\GeneralBorder", backPos + new Vector2(22, 12), tranColor);
            if (!string.IsNullOrEmpty(general.Name))
            {
                // tranTime / 0.5f is the fade factor used throughout Draw. For example, tranTime
                // 0.25 gives half opacity, and 0.5 gives full opacity.
                CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(general.Name, Session.Singleton.GameDataExpand), backPos + new Vector2(25, 16) + new Vector2(-3, -3), tranTime / 0.5f, 1.1f);
            }
            CacheManager.Draw("MainGame\\GeneralTalk", backPos + new Vector2(124, 12), tranColor);
            CacheManager.DrawString(CoreGame.Current.LightAncient, Message, backPos + new Vector2(138, 12 + 6), Color.Black * (tranTime / 0.5f));
            // Tab layout when no treasure is being viewed; the else branch at the end draws the
            // detail overlay.
            if (viewTreasureOwner == null)
            {
                CacheManager.Draw("MainGame\\ContentPanel", backPos + new Vector2(16, 192), tranColor);
                if (!string.IsNullOrEmpty(general.ViewName))
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, general.ViewName, backPos + new Vector2(22, 128), tranColor);
                }
                if (!string.IsNullOrEmpty(general.General.NameStyle))
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "字" + general.General.NameStyle, backPos + new Vector2(22, 155), tranColor);
                }
                btBasic.Draw(null, tranColor);
                btWeapon.Draw(null, tranColor);
                btDesc.Draw(null, tranColor);
                // Basic tab: each label in dark red is followed by its value in black, laid out on
                // rows at y 210, 253, 298 and 343.
                if (btBasic.Selected)
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "君主", backPos + new Vector2(32, 210), SeasonColor.DarkRed * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(general.Emperor.NullToString()), backPos + new Vector2(92, 210), Color.Black * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "官职", backPos + new Vector2(212, 210), SeasonColor.DarkRed * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralDegree(general.DegreeType.ToString()), backPos + new Vector2(272, 210), Color.Black * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "位置", backPos + new Vector2(392, 210), SeasonColor.DarkRed * (tranTime / 0.5f));
                    // An empty AtCity is shown as the camp label instead of a city name.
                    CacheManager.DrawString(CoreGame.Current.LightAncient, string.IsNullOrEmpty(general.AtCity) ? "军营" : CityDataManager.ConvertCityName(general.AtCity), backPos + new Vector2(452, 210), Color.Black * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "武力", backPos + new Vector2(32, 253), SeasonColor.DarkRed * (tranTime / 0.5f));
                    // Force, intellect and politics are drawn in dark blue when they differ from
                    // the base values in general.General, which marks a change from the base
                    // value.
                    CacheManager.DrawString(CoreGame.Current.LightAncient, general.Force.ToString(), backPos + new Vector2(92, 253), (general.Force == general.General.Force ? Color.Black : Color.DarkBlue) * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "智力", backPos + new Vector2(152, 253), SeasonColor.DarkRed * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, general.Intellect.ToString(), backPos + new Vector2(212, 253), (general.Intellect == general.General.Intellect ? Color.Black : Color.DarkBlue) * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "政治", backPos + new Vector2(272, 253), SeasonColor.DarkRed * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, general.Politics.ToString(), backPos + new Vector2(332, 253), (general.Politics == general.General.Politics ? Color.Black : Color.DarkBlue) * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "声望", backPos + new Vector2(392, 253), SeasonColor.DarkRed * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, general.Credit.ToString(), backPos + new Vector2(452, 253), Color.Black * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "忠诚", backPos + new Vector2(32, 298), SeasonColor.DarkRed * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, general.Fealty.ToString(), backPos + new Vector2(92, 298), Color.Black * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "士气", backPos + new Vector2(152, 298), SeasonColor.DarkRed * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, general.SoldierMorale.ToString(), backPos + new Vector2(212, 298), Color.Black * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "健康", backPos + new Vector2(272, 298), SeasonColor.DarkRed * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, general.Health.ToString(), backPos + new Vector2(332, 298), Color.Black * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "士兵", backPos + new Vector2(392, 298), SeasonColor.DarkRed * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, general.SoldierNumber.ToString(), backPos + new Vector2(452, 298), Color.Black * (tranTime / 0.5f));
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "技能", backPos + new Vector2(32, 343), SeasonColor.DarkRed * (tranTime / 0.5f));
                    // Skills are joined with "、", each shown as its display name followed by its
                    // level, then wrapped at 18.
                    string p = WordTools.SplitLineString(string.Join("、", general.SkillOwnerList.Select(so => so.Skill.Display + so.Level).ToArray()), 18);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, p, backPos + new Vector2(92, 343), Color.Black * (tranTime / 0.5f));
                }
                else
                {
                    if (btWeapon.Selected)
                    {
                        btTreasureList.ForEach(bt =>
                        {
                            bt.Draw();
                        });
                        // Category labels sit 25 px right and 38 px above each slot's position.
                        CacheManager.DrawString(CoreGame.Current.LightAncient, "坐骑", btTreasureList[0].Position + new Vector2(25, -38), SeasonColor.DarkRed * (tranTime / 0.5f));
                        CacheManager.DrawString(CoreGame.Current.LightAncient, "兵器", btTreasureList[1].Position + new Vector2(25, -38), SeasonColor.DarkRed * (tranTime / 0.5f));
                        CacheManager.DrawString(CoreGame.Current.LightAncient, "盔甲", btTreasureList[2].Position + new Vector2(25, -38), SeasonColor.DarkRed * (tranTime / 0.5f));
                        CacheManager.DrawString(CoreGame.Current.LightAncient, "道具", btTreasureList[3].Position + new Vector2(25, -38), SeasonColor.DarkRed * (tranTime / 0.5f));
                        // Only the first matching item in each single category is shown. Props and
                        // books are collected together, as in the selection list.
                        TreasureOwner situp = general.TreasureOwnerList.FirstOrDefault(to => to.Treasure.TreasureCategory == TreasureCategory.Situp);
                        TreasureOwner weapon = general.TreasureOwnerList.FirstOrDefault(to => to.Treasure.TreasureCategory == TreasureCategory.Weapon);
                        TreasureOwner armor = general.TreasureOwnerList.FirstOrDefault(to => to.Treasure.TreasureCategory == TreasureCategory.Armor);
                        var props = general.TreasureOwnerList.Where(to => to.Treasure.TreasureCategory == TreasureCategory.Prop || to.Treasure.TreasureCategory == TreasureCategory.Book).ToList();
                        string engName = situp == null ? "None" : situp.Treasure.English;
                        string name = situp == null ? "无坐骑" : situp.Treasure.Name;
                        // Centers the name in a 110 by 60 box below the slot, estimating the text
                        // width at 31 px per character. For example, a 3-character name is taken
                        // as 93 px wide.
                        var pos = SeasonTools.ComputerCenterPos(btTreasureList[0].Position + new Vector2(0, 168), new Vector2(110, 60), new Vector2(name.Length * 31, 31));
                        CacheManager.DrawString(CoreGame.Current.LightAncient, name, pos, SeasonColor.ShadowBlack * (tranTime / 0.5f));
                        // The placeholder image is always drawn first, and the treasure's picture
                        // is drawn over it only when an item exists.
                        CacheManager.DrawAvatar("Share\\None.png", Position + btTreasureList[0].Position + new Vector2(3, 3), Color.White, 1f, false);
                        if (engName != "None")
                        {
                            CacheManager.DrawAvatar("Avatars\\Treasure\\" + engName + ".jpg", Position + btTreasureList[0].Position + new Vector2(3, 3), Color.White, 1f, false);
                        }
                        engName = weapon == null ? "None" : weapon.Treasure.English;
                        name = weapon == null ? "无兵器" : weapon.Treasure.Name;
                        pos = SeasonTools.ComputerCenterPos(btTreasureList[1].Position + new Vector2(0, 168), new Vector2(110, 60), new Vector2(name.Length * 31, 31));
                        CacheManager.DrawString(CoreGame.Current.LightAncient, name, pos, SeasonColor.ShadowBlack * (tranTime / 0.5f));
                        CacheManager.DrawAvatar("Share\\None.png", Position + btTreasureList[1].Position + new Vector2(3, 3), Color.White, 1f, false);
                        if (engName != "None")
                        {
                            CacheManager.DrawAvatar("Avatars\\Treasure\\" + engName + ".jpg", Position + btTreasureList[1].Position + new Vector2(3, 3), Color.White, 1f, false);
                        }
                        engName = armor == null ? "None" : armor.Treasure.English;
                        name = armor == null ? "无盔甲" : armor.Treasure.Name;
                        pos = SeasonTools.ComputerCenterPos(btTreasureList[2].Position + new Vector2(0, 168), new Vector2(110, 60), new Vector2(name.Length * 31, 31));
                        CacheManager.DrawString(CoreGame.Current.LightAncient, name, pos, SeasonColor.ShadowBlack * (tranTime / 0.5f));
                        CacheManager.DrawAvatar("Share\\None.png", Position + btTreasureList[2].Position + new Vector2(3, 3), Color.White, 1f, false);
                        if (engName != "None")
                        {
                            CacheManager.DrawAvatar("Avatars\\Treasure\\" + engName + ".jpg", Position + btTreasureList[2].Position + new Vector2(3, 3), Color.White, 1f, false);
                        }
                        // engName is fixed to "None" here, so the prop slot shows only the
                        // placeholder and the thumbnails below.
                        engName = "None";
                        // Shows the count of props and books held, for example "3件道具" for three.
                        name = props == null ? "无道具" : (props.Count.ToString() + "件道具");
                        pos = SeasonTools.ComputerCenterPos(btTreasureList[3].Position + new Vector2(12, 168), new Vector2(110, 60), new Vector2(name.Length * 31, 31));
                        CacheManager.DrawString(CoreGame.Current.LightAncient, name, pos, SeasonColor.ShadowBlack * (tranTime / 0.5f));
                        CacheManager.DrawAvatar("Share\\None.png", Position + btTreasureList[3].Position + new Vector2(3, 3), Color.White, 1f, false);
                        if (engName != "None")
                        {
                            CacheManager.DrawAvatar("Avatars\\Treasure\\" + engName + ".jpg", Position + btTreasureList[3].Position + new Vector2(3, 3), Color.White, 1f, false);
                        }
                        // Thumbnails at 0.3 scale fill a grid three columns wide. For example, i =
                        // 4 lands at column 1, row 1, offset (39, 60) from the slot.
                        for (int i = 0; i < props.Count; i++)
                        {
                            var pp = props[i];
                            if (pp.Name != "None")
                            {
                                CacheManager.DrawAvatar("Avatars\\Treasure\\" + pp.Name + ".jpg", Position + btTreasureList[3].Position + new Vector2(5 + ((i % 3) * 34), 6 + (i / 3) * 54), Color.White, 0.3f, false);
                            }
                        }
                    }
                    else
                    {
                        if (btDesc.Selected)
                        {
                            // Biography tab: one line per entry, 38 px apart, starting at y 210.
                            if (Comments != null && Comments.Length > 0)
                            {
                                for (int i = 0; i < Comments.Length; i++)
                                {
                                    var c = Comments[i];
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, c, backPos + new Vector2(45, 210 + i * 38), Color.Black * (tranTime / 0.5f));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Detail view: the dimmed backdrop, then the framed treasure image, its name,
                // degree, description and bonuses, drawn on top.
                CacheManager.Draw("MainGame\\TalkContent",backPos+new Vector2(13,134), Color.White * tranAlpha * 0.6f);
                btTreasure.Draw();
                CacheManager.DrawAvatar("Share\\None.png", btTreasure.Position + new Vector2(3, 3), Color.White,1,false);
                CacheManager.DrawAvatar("Avatars\\Treasure\\"+viewTreasureOwner.Name+".jpg", btTreasure.Position + new Vector2(3, 3), Color.White,1,false);
                Vector2 vec = Vector2.Zero;
                // The horizontal offset roughly centers the name under the frame: 30 for 2
                // characters, moving 16 px left for each extra character, and -16 for any other
                // length, including 1 or more than 4.
                if (viewTreasureOwner.Treasure.Name.Length==2)
                {
                    vec = new Vector2(30, 175);
                }
                else if (viewTreasureOwner.Treasure.Name.Length == 3)
                {
                    vec = new Vector2(14, 175);
                }
                else if (viewTreasureOwner.Treasure.Name.Length == 4)
                {
                    vec = new Vector2(0, 175);
                }
                else
                {
                    vec = new Vector2(-16, 175);
                }
                CacheManager.DrawString(CoreGame.Current.LightAncient, viewTreasureOwner.Treasure.Name, btTreasure.Position + vec, Color.Black);
                CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertEnumName(viewTreasureOwner.Treasure.TreasureDegree.ToString()), backPos + new Vector2(205, 142), Color.Green);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "【宝物简介】", backPos + new Vector2(295, 142), SeasonColor.DarkRed);
                // The toggle buttons are drawn only alongside a non-empty description; their own
                // Visible flags, set in Update, decide which one actually shows.
                if (!string.IsNullOrEmpty(treaDesc))
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, treaDesc, backPos + new Vector2(155, 175), Color.Black);
                    btPlus.Draw();
                    btMinus.Draw();
                }
                // The bonus row appears only in collapsed mode, while the expanded description is
                // showing.
                if (treaDescViewLess)
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "政治   武力   智力   健康", backPos + new Vector2(160, 310), Color.Black);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.PoliticsPlus.ToString(), backPos + new Vector2(220, 310), SeasonColor.DarkRed);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.ForcePlus.ToString(), backPos + new Vector2(316, 310), SeasonColor.DarkRed);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.IntellectPlus.ToString(), backPos + new Vector2(412, 310), SeasonColor.DarkRed);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.HealthPlus.ToString(), backPos + new Vector2(508, 310), SeasonColor.DarkRed);
                }
                btClose.Draw();
            }
            DrawAfter();
        }
        /// <summary>
        /// Clears the screen's reference to this panel so it is no longer shown. The city view is
        /// used when one is current; otherwise the main game screen must be current.
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            if (CityViewScreen.Current != null)
            {
                CityViewScreen.Current.generalPanel = null;
            }
            else
            {
                MainGameScreen.Current.generalPanel = null;
            }
        }
    }
}
