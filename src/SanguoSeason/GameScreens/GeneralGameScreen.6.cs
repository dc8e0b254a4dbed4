/*
 * Draws the general-editing screen each frame, choosing what to show from pageStatus and from
 * which buttons and text boxes are selected. In list mode it shows the user's generals. In
 * system-pick mode it shows system generals and greys out those whose debut year falls in no owned
 * battle. In edit mode it shows the editor for one custom general: its avatar picker, relation and
 * city pickers, and the basic, equipment, description and relations tabs. Drawing mostly reads
 * Session data and the fields currentGen, currentGenData, genDesc and the paged button lists; the
 * only state it writes is each system button's Enable and tbDesc.CanAdd. The base screen is drawn
 * first and the cloud-sync panel and DrawAfter last, so those two overlays sit above everything
 * else.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels;
using SanguoSeason.Tools;
using SeasonContracts;

namespace SanguoSeason.GameScreens
{
    internal partial class GeneralGameScreen : MenuBaseScreen
    {
        /// <summary>
        /// Runs every frame. Branches follow a fixed priority: page status first, then, in edit
        /// mode, the avatar picker, then the relation-target picker, then the city picker, and only
        /// then the normal tabs. Almost every text colour is multiplied by btAvatar.Alpha, so the
        /// screen fades together with that one button.
        /// </summary>
        public override void Draw()
        {
            // The base screen is drawn first so that every panel and label below is painted on top
            // of it.
            base.Draw();

            // The content panel is anchored 45 pixels below btBasic, the same anchor most headings
            // and list rows use, so moving btBasic moves the whole content area.
            CacheManager.Draw("MainGame\\ContentPanel", btBasic.Position + new Vector2(0, 45), Color.White * btAvatar.Alpha);

            // The add and delete buttons are drawn in every page status, before the
            // status-specific content.
            btAdd.Draw();
            btDel.Draw();

            // Only three statuses are handled: Active, SelectSystemGen and EditCustomGen. For any
            // other value only the shared items above and the overlays at the end are drawn.
            if (pageStatus == PageStatus.Active)
            {
                // The two source tabs, system and custom, each get their label 35 pixels right and
                // 5 pixels down from the button's origin.
                btSystemGeneral.Draw();
                CacheManager.DrawString(CoreGame.Current.LightAncient, "系统", btSystemGeneral.Position + new Vector2(35, 5), Color.Black * btAvatar.Alpha, false);

                btManualGeneral.Draw();
                CacheManager.DrawString(CoreGame.Current.LightAncient, "自定", btManualGeneral.Position + new Vector2(35, 5), Color.Black * btAvatar.Alpha, false);

                btUp.Draw();
                btDown.Draw();

                CacheManager.DrawString(CoreGame.Current.LightAncient, "选取您要编辑的武将", btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * btAvatar.Alpha, false);

                // The empty-list hint is shown only when user data exists and holds no general
                // data. A null GameDataUser falls through to the list branch.
                if (Session.GameDataUser != null && Session.GameDataUser.GeneralDataList.Count == 0)
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "当前状态下无可编辑武将，请添加。", btBasic.Position + new Vector2(25, 75), Color.Black * btAvatar.Alpha, 0f, Vector2.Zero, 0.8f);
                }
                else
                {
                    // Only buttons with a non-zero position are drawn. A zero position marks a
                    // paged button that has not been placed for this frame.
                    btChecksListPaged.ForEach(bt =>
                    {
                        if (bt.Position != Vector2.Zero)
                        {
                            bt.Draw();
                            // Each row button's ID is matched against a general's English key. If
                            // no general matches, only the bare button is drawn, with no avatar or
                            // text.
                            var general = Session.GameDataUser.GeneralList.FirstOrDefault(ge => ge.English == bt.ID);
                            if (general != null)
                            {
                                // The avatar key falls back to the general's English key when
                                // Avatar is empty. The avatar sits 37 pixels right of the row, the
                                // name at 72 and the comment at 185, the same column layout every
                                // list in this method uses.
                                CacheManager.DrawGeneralAvatar(general.Avatar.NullToString(general.English), bt.Position + new Vector2(37, 0), 1f, 0.4f);
                                // An empty name is replaced by a fixed placeholder before the
                                // WordsSubString call, so the name column is never blank.
                                CacheManager.DrawString(CoreGame.Current.LightAncient, string.IsNullOrEmpty(general.Name) ? "无名氏" : general.Name.WordsSubString(4, 1), bt.Position + new Vector2(72, 2), Color.Black * btAvatar.Alpha, false);
                                CacheManager.DrawString(CoreGame.Current.LightAncient, general.Comment.WordsSubString(12, 1), bt.Position + new Vector2(185, 2), Color.Black * btAvatar.Alpha, false);
                            }
                        }
                    });
                }
            }
            else if (pageStatus == PageStatus.SelectSystemGen)
            {
                // System-pick mode shows the same paged list layout as Active mode, with a search
                // box and button added above it.
                btUp.Draw();
                btDown.Draw();

                CacheManager.DrawString(CoreGame.Current.LightAncient, "选取待自定义的系统武将", btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * btAvatar.Alpha, false);

                tbSearch.Draw();
                btSearch.Draw();

                // Rows here come from the built-in GameData general list, not the user's list, and
                // are matched by English key.
                btChecksListPaged.ForEach(bt =>
                {
                    if (bt.Position != Vector2.Zero)
                    {
                        bt.Draw();
                        var sysGen = Session.GameData.GeneralList.FirstOrDefault(ge => ge.English == bt.ID);

                        int show;
                        // Show must parse as an integer year. If it does not, the row shows only
                        // its button, and that button's Enable is left unchanged for this frame.
                        if (sysGen != null && int.TryParse(sysGen.Show, out show))
                        {
                            // A system general is usable when some owned battle spans its debut
                            // year, inclusive at both ends. Example: Show "200" with an owned
                            // battle running from WestYear 195 to PeriodYear 207 gives canUse
                            // true. The result is written into bt.Enable on every frame this row
                            // is drawn.
                            bool canUse = ownBattles.FirstOrDefault(ba => ba.WestYear <= show && ba.PeriodYear >= show) != null;
                            bt.Enable = canUse;
                            // payName stays empty when no unowned battle covers the year or its
                            // package is not in GamePayList. In that case the locked text shows
                            // empty parentheses.
                            var payName = "";
                            if (!canUse)
                            {
                                // Only the first unowned battle that spans the year is consulted,
                                // and its Package ID is looked up in GamePayList to get a title.
                                var nb = notOwnBattles.FirstOrDefault(ba => ba.WestYear <= show && ba.PeriodYear >= show);
                                if (nb != null)
                                {
                                    var packge = Session.GameData.GamePayList.FirstOrDefault(gp => gp.ID == nb.Package);
                                    if (packge != null)
                                    {
                                        payName = packge.Title;
                                    }
                                }
                            }

                            CacheManager.DrawGeneralAvatar(sysGen.Avatar.NullToString(sysGen.English), bt.Position + new Vector2(37, 0), 1f, 0.4f);

                            // Locked generals are drawn in blue rather than black, and their
                            // comment column is replaced by a locked notice that carries the
                            // package title.
                            var color = canUse ? Color.Black : Color.Blue;
                            CacheManager.DrawString(CoreGame.Current.LightAncient, string.IsNullOrEmpty(sysGen.Name) ? "无名氏" : sysGen.Name.WordsSubString(4, 1), bt.Position + new Vector2(72, 2), color * btAvatar.Alpha, false);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, canUse ? sysGen.Comment.WordsSubString(12, 1) : "尚未解锁 (" + payName + ")", bt.Position + new Vector2(185, 2), color * btAvatar.Alpha, false);
                        }
                    }
                });
            }
            else if (pageStatus == PageStatus.EditCustomGen)
            {
                // Edit mode lays out its labels relative to posXing. The avatar label shares
                // btAvatar's Y, and the surname, given name, courtesy name and sex rows step down
                // 40 pixels each from posXing.
                CacheManager.DrawString(LightAncient, "头像", new Vector2(posXing.X, btAvatar.Position.Y), Color.Black * btAvatar.Alpha, false);
                btAvatar.Draw();
                // The avatar shown on the avatar button is looked up directly from the button's
                // ID, so the ID must hold the chosen avatar key.
                CacheManager.DrawGeneralAvatar(btAvatar.ID, btAvatar.Position, btAvatar.Alpha);

                CacheManager.DrawString(LightAncient, "姓", posXing, Color.Black * btAvatar.Alpha, false);
                CacheManager.DrawString(LightAncient, "名", posXing + new Vector2(0, 40), Color.Black * btAvatar.Alpha, false);
                CacheManager.DrawString(LightAncient, "字", posXing + new Vector2(0, 80), Color.Black * btAvatar.Alpha, false);
                CacheManager.DrawString(LightAncient, "性别", posXing + new Vector2(0, 120), Color.Black * btAvatar.Alpha, false);
                // The two sex labels sit 97 and 165 pixels right of posXing on the fourth row,
                // beside btMale and btFemale.
                CacheManager.DrawString(LightAncient, "男", posXing + new Vector2(97, 120), Color.Black * btAvatar.Alpha, false);
                CacheManager.DrawString(LightAncient, "女", posXing + new Vector2(165, 120), Color.Black * btAvatar.Alpha, false);
                tbXing.Draw();
                tbMing.Draw();
                tbZi.Draw();

                btMale.Draw();
                btFemale.Draw();

                // While the avatar button is selected, the avatar picker replaces the whole tab
                // area. None of the tabs, relation pickers or city pickers are drawn in this
                // state.
                if (btAvatar.Selected)
                {
                    btUp.Draw();
                    btDown.Draw();

                    CacheManager.DrawString(CoreGame.Current.LightAncient, "选取您喜爱的武将头像", btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * btAvatar.Alpha, false);

                    // Two picker sources, system and uploaded, are labelled the same way as the
                    // general-source tabs, 35 pixels right of each button.
                    btAvatarsSystem.Draw();
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "系统", btAvatarsSystem.Position + new Vector2(35, 5), Color.Black * btAvatar.Alpha, false);
                    btAvatarsUpload.Draw();
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "上传", btAvatarsUpload.Position + new Vector2(35, 5), Color.Black * btAvatar.Alpha, false);

                    btAvatarDel.Draw();

                    // The method holds the lock on btAvatarsPaged for the whole loop. Other code
                    // that changes the list under the same lock waits until this frame's drawing
                    // is done.
                    lock (btAvatarsPaged)
                    {
                        btAvatarsPaged.ForEach(bt =>
                        {
                            // The tile with ID "AvatarPlus" is drawn from a fixed texture at 70
                            // percent white, offset 3 pixels in from its button. Every other tile
                            // is drawn as an avatar from its ID.
                            if (bt.ID == "AvatarPlus")
                            {
                                CacheManager.Draw("MainMenu\\AvatarPlus", "AvatarPlus", bt.Position + new Vector2(3, 3), Color.White * 0.7f);
                            }
                            else
                            {
                                CacheManager.DrawGeneralAvatar(bt.ID, bt.Position, btAvatar.Alpha);
                            }
                            // The button frame is drawn after the avatar image, so the frame sits
                            // on top of the picture.
                            bt.Draw();

                            if (btAvatarDel.Selected)
                            {
                                // Delete markers are paired with avatar tiles by list index. The
                                // Count check skips tiles that have no marker. Example: six avatar
                                // tiles and five markers leave the sixth tile without one.
                                var avIndex = btAvatarsPaged.IndexOf(bt);
                                if (btAvatarDelListPaged.Count > avIndex)
                                {
                                    btAvatarDelListPaged[avIndex].Draw();
                                }
                            }

                            // Upload counts are drawn only in the uploaded source and never on the
                            // "AvatarPlus" tile. The count appears in red, 60 pixels right and 65
                            // down from the tile.
                            if (btAvatarsUpload.Selected && bt.ID != "AvatarPlus")
                            {
                                int count = 0;
                                // The count falls back to 0 when the AvatarCount dictionary is
                                // null, empty or has no entry for this avatar ID.
                                if (Setting.Current.AvatarCount != null && Setting.Current.AvatarCount.Count > 0 && Setting.Current.AvatarCount.ContainsKey(bt.ID))
                                {
                                    count = Setting.Current.AvatarCount[bt.ID];
                                }
                                CacheManager.DrawString(CoreGame.Current.LightAncient, count.ToString(), bt.Position + new Vector2(60, 65), Color.Red * btAvatar.Alpha, false);
                            }
                        });
                    }
                }
                else
                {
                    // The relation-target picker appears only when the relations tab is selected
                    // and one of the father, mother, spouse or sibling boxes is selected. In that
                    // state it replaces the tab view.
                    if (btGenerals.Selected && (tbFather.Selected || tbMother.Selected || tbWife.Selected || tbBrothers.Selected))
                    {
                        tbSearch.Draw();
                        btSearch.Draw();

                        btUp.Draw();
                        btDown.Draw();

                        CacheManager.DrawString(CoreGame.Current.LightAncient, "选取设定关系的目标武将", btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * btAvatar.Alpha, false);

                        btChecksListPaged.ForEach(bt =>
                        {
                            if (bt.Position != Vector2.Zero)
                            {
                                bt.Draw();
                                // Relation targets are matched by the data entry's Name, not by
                                // English key, and are searched across Session.AllGeneralDataList.
                                var gd = Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == bt.ID);
                                if (gd != null)
                                {
                                    CacheManager.DrawGeneralAvatar(gd.General.Avatar.NullToString(gd.General.English), bt.Position + new Vector2(37, 0), 1f, 0.4f);
                                    // Missing view names and comments are replaced by placeholder
                                    // text before WordsSubString is applied, so neither column is
                                    // left blank.
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, gd.ViewName.NullToString("无名氏").WordsSubString(4, 1), bt.Position + new Vector2(72, 2), Color.Black * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, gd.General.Comment.NullToString("暂无简介").WordsSubString(12, 1), bt.Position + new Vector2(185, 2), Color.Black * btAvatar.Alpha, false);
                                }
                            }
                        });
                    }
                    else if (tbCity.Selected)
                    {
                        // The city picker takes priority over the tabs whenever tbCity is
                        // selected, no matter which tab button is active.
                        CacheManager.DrawString(CoreGame.Current.LightAncient, "选取君主初始所在城池", btBasic.Position + new Vector2(0, 5), SeasonColor.DarkRed * btAvatar.Alpha, false);
                        btChecksListPaged.ForEach(bt =>
                        {
                            if (bt.Position != Vector2.Zero)
                            {
                                bt.Draw();
                                // Cities are matched by English key. A city is drawn with one icon
                                // at 0.4 scale when its type is CityLevel1, and with a second icon
                                // at 0.5 scale for every other type.
                                var ci = Session.GameData.CityList.FirstOrDefault(cit => cit.English == bt.ID);
                                if (ci != null)
                                {
                                    if (ci.CityType == CityType.CityLevel1)
                                    {
                                        // The two city icons use slightly different x offsets, 34
                                        // and 32, to go with their different scales.
                                        CacheManager.Draw("MainMenu\\City1", "City1", bt.Position + new Vector2(34, 3), Color.White, new Vector2(0.4f, 0.4f));
                                    }
                                    else
                                    {
                                        CacheManager.Draw("MainMenu\\City2", "City2", bt.Position + new Vector2(32, 3), Color.White, new Vector2(0.5f, 0.5f));
                                    }
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, ci.Name.WordsSubString(4, 1), bt.Position + new Vector2(72, 2), Color.Black * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, ci.Comment.WordsSubString(12, 1), bt.Position + new Vector2(185, 2), Color.Black * btAvatar.Alpha, false);
                                }
                            }
                        });

                        btUp.Draw();
                        btDown.Draw();
                    }
                    else
                    {
                        // The four tab buttons are drawn only when neither the avatar picker, the
                        // relation picker nor the city picker is showing.
                        btBasic.Draw();
                        btWeapon.Draw();
                        btDesc.Draw();
                        btGenerals.Draw();

                        if (btBasic.Selected)
                        {
                            // When btSkill is selected, the basic tab becomes a paged list of
                            // skills matched by skill Name.
                            if (btSkill.Selected)
                            {
                                btChecksListPaged.ForEach(bt =>
                                {
                                    if (bt.Position != Vector2.Zero)
                                    {
                                        bt.Draw();
                                        var skill = Session.GameData.SkillList.FirstOrDefault(sk => sk.Name == bt.ID);
                                        if (skill != null)
                                        {
                                            // The skill icon comes from one of two flag atlases,
                                            // chosen by category: map skills or battle skills.
                                            // Skills of any other category get no icon, only their
                                            // text.
                                            if (skill.SkillCategory == SkillCategory.MapSkill)
                                            {
                                                CacheManager.Draw("MainGame\\Flag-Skills", bt.ID, bt.Position + new Vector2(35, -4), Color.White, new Vector2(0.8f, 0.8f));
                                            }
                                            else if (skill.SkillCategory == SkillCategory.BattleSkill)
                                            {
                                                CacheManager.Draw("BattleField\\Flag-Skills", bt.ID, bt.Position + new Vector2(37, 0), Color.White, new Vector2(0.8f, 0.8f));
                                            }
                                            // Display is drawn without WordsSubString, unlike the
                                            // names in the other lists. Only the description is
                                            // cut with 12.
                                            CacheManager.DrawString(CoreGame.Current.LightAncient, skill.Display, bt.Position + new Vector2(72, 2), Color.Black * btAvatar.Alpha, false);
                                            CacheManager.DrawString(CoreGame.Current.LightAncient, skill.Description.WordsSubString(12, 1), bt.Position + new Vector2(185, 2), Color.Black * btAvatar.Alpha, false);
                                        }
                                    }
                                });
                                btUp.Draw();
                                btDown.Draw();
                            }
                            else
                            {
                                // Every attribute line depends on currentGen and currentGenData.
                                // Without a current general only the attribute buttons below are
                                // drawn, with no values.
                                if (currentGen != null)
                                {
                                    // Attributes are laid out on a grid from backPos. Columns are
                                    // 120 pixels apart (value 60 pixels right of its label), and
                                    // rows sit at Y 210, 253, 298, 343, 388 and 433. The selected
                                    // attribute's value is drawn in orange-red.
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "相性", backPos + new Vector2(32, 210), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    // Match, Politics, Lead, Force, Intellect and Charm are read
                                    // from currentGen. Credit, Fealty, SoldierMorale, Health and
                                    // SoldierNumber are read from currentGenData.
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, currentGen.Match.ToString(), backPos + new Vector2(92, 210), (btMatch.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "政治", backPos + new Vector2(152, 210), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, currentGen.Politics.ToString(), backPos + new Vector2(212, 210), (btPolitics.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "统率", backPos + new Vector2(272, 210), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, currentGen.Lead.ToString(), backPos + new Vector2(332, 210), (btLead.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "武力", backPos + new Vector2(32, 253), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, currentGen.Force.ToString(), backPos + new Vector2(92, 253), (btForce.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "智力", backPos + new Vector2(152, 253), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, currentGen.Intellect.ToString(), backPos + new Vector2(212, 253), (btIntellect.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "气度", backPos + new Vector2(272, 253), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, currentGen.Charm.ToString(), backPos + new Vector2(332, 253), (btCharm.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "声望", backPos + new Vector2(392, 253), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, currentGenData.Credit.ToString(), backPos + new Vector2(452, 253), (btCredit.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "忠诚", backPos + new Vector2(32, 298), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, currentGenData.Fealty.ToString(), backPos + new Vector2(92, 298), (btFealty.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "士气", backPos + new Vector2(152, 298), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, currentGenData.SoldierMorale.ToString(), backPos + new Vector2(212, 298), (btSoldierMorale.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "健康", backPos + new Vector2(272, 298), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, currentGenData.Health.ToString(), backPos + new Vector2(332, 298), (btHealth.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "士兵", backPos + new Vector2(392, 298), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, currentGenData.SoldierNumber.ToString(), backPos + new Vector2(452, 298), (btSoldierNumber.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "枪兵", backPos + new Vector2(32, 343), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    // Troop aptitudes are not shown as numbers. GetCurrentDegree
                                    // turns each value into an index into DegreesCn, and the
                                    // string at that index is drawn.
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, DegreesCn[GetCurrentDegree(currentGen.Spear)], backPos + new Vector2(92, 343), (btSpear.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "戟兵", backPos + new Vector2(152, 343), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, DegreesCn[GetCurrentDegree(currentGen.Halberd)], backPos + new Vector2(212, 343), (btHalberd.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "弩兵", backPos + new Vector2(272, 343), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, DegreesCn[GetCurrentDegree(currentGen.Crossbow)], backPos + new Vector2(332, 343), (btCrossbow.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "骑兵", backPos + new Vector2(392, 343), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, DegreesCn[GetCurrentDegree(currentGen.Cavalry)], backPos + new Vector2(452, 343), (btCavalry.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "水军", backPos + new Vector2(32, 388), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, DegreesCn[GetCurrentDegree(currentGen.Water)], backPos + new Vector2(92, 388), (btWater.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "兵器", backPos + new Vector2(152, 388), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, DegreesCn[GetCurrentDegree(currentGen.Enginery)], backPos + new Vector2(212, 388), (btEnginery.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                                    CacheManager.DrawString(CoreGame.Current.LightAncient, "技能", backPos + new Vector2(32, 433), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                    btSkill.Draw();

                                    // The owned skills' view names are joined with a full-width
                                    // comma, and the joined string is then passed through
                                    // WordsSubString(11, 1). A null skill list is treated as
                                    // empty.
                                    var so = string.Join("，", currentGenData.SkillOwnerList.NullToEmptyList().Select(owner => owner.ViewName)).WordsSubString(11, 1);
                                    // With no skills, the joined string is empty, so a hint
                                    // showing the skill limit is drawn in the same spot instead.
                                    if (!string.IsNullOrEmpty(so))
                                    {
                                        CacheManager.DrawString(CoreGame.Current.LightAncient, so, backPos + new Vector2(92, 433), Color.Black * btAvatar.Alpha, false);
                                    }
                                    else
                                    {
                                        CacheManager.DrawString(CoreGame.Current.LightAncient, "最多可选5项", backPos + new Vector2(92, 433), Color.Black * btAvatar.Alpha, false);
                                    }
                                }

                                // Every attribute button is drawn whether or not a current general
                                // exists. Each one is drawn after the values, so its frame sits on
                                // top of its value.
                                btMatch.Draw();
                                btForce.Draw();
                                btIntellect.Draw();
                                btPolitics.Draw();
                                btHealth.Draw();
                                btFealty.Draw();
                                btSoldierMorale.Draw();
                                btCredit.Draw();
                                btSoldierNumber.Draw();
                                btLead.Draw();
                                btCharm.Draw();
                                btSpear.Draw();
                                btHalberd.Draw();
                                btCrossbow.Draw();
                                btCavalry.Draw();
                                btWater.Draw();
                                btEnginery.Draw();

                                // Ten plain numeric attributes are edited through the numeric box
                                // nstNumber. The soldier count and the six troop aptitudes use the
                                // paged list with up and down buttons instead. When nothing is
                                // selected, neither control is drawn.
                                if (btMatch.Selected || btForce.Selected || btIntellect.Selected || btPolitics.Selected || btHealth.Selected || btFealty.Selected || btSoldierMorale.Selected || btCredit.Selected || btLead.Selected || btCharm.Selected)
                                {
                                    nstNumber.Draw();
                                }
                                else if (btSoldierNumber.Selected || btSpear.Selected || btHalberd.Selected || btCrossbow.Selected || btCavalry.Selected || btWater.Selected || btEnginery.Selected)
                                {
                                    btUp.Draw();
                                    btDown.Draw();
                                }
                            }
                        }
                        else if (btWeapon.Selected)
                        {
                            // Selecting any of the four equipment slots swaps the slot view for a
                            // paged list of treasures matched by English key.
                            if (btTreasureList.Any(bt => bt.Selected))
                            {
                                btChecksListPaged.ForEach(bt =>
                                {
                                    if (bt.Position != Vector2.Zero)
                                    {
                                        bt.Draw();
                                        var tr = Session.GameData.TreasureList.FirstOrDefault(sk => sk.English == bt.ID);
                                        if (tr != null)
                                        {
                                            // Treasure pictures are loaded by path from the
                                            // treasure's English key plus ".jpg" and drawn at 0.3
                                            // scale, 35 pixels right and 6 up from the row.
                                            CacheManager.DrawAvatar(@"Avatars\Treasure\" + tr.English + ".jpg", bt.Position + new Vector2(35, -6), Color.White, 0.3f);
                                            CacheManager.DrawString(CoreGame.Current.LightAncient, tr.Name.WordsSubString(4, 1), bt.Position + new Vector2(72, 2), Color.Black * btAvatar.Alpha, false);
                                            CacheManager.DrawString(CoreGame.Current.LightAncient, tr.Description.WordsSubString(12, 1), bt.Position + new Vector2(185, 2), Color.Black * btAvatar.Alpha, false);
                                        }
                                    }
                                });
                                btUp.Draw();
                                btDown.Draw();
                            }
                            else
                            {
                                // The slot view indexes btTreasureList from 0 to 3 directly, so
                                // that list must hold at least four buttons, in the order mount,
                                // weapon, armour and items. Each label sits 38 pixels above its
                                // slot.
                                btTreasureList.ForEach(bt => bt.Draw());
                                CacheManager.DrawString(CoreGame.Current.LightAncient, "坐骑", btTreasureList[0].Position + new Vector2(25, -38), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                CacheManager.DrawString(CoreGame.Current.LightAncient, "兵器", btTreasureList[1].Position + new Vector2(25, -38), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                CacheManager.DrawString(CoreGame.Current.LightAncient, "盔甲", btTreasureList[2].Position + new Vector2(25, -38), SeasonColor.DarkRed * btAvatar.Alpha, false);
                                CacheManager.DrawString(CoreGame.Current.LightAncient, "道具", btTreasureList[3].Position + new Vector2(25, -38), SeasonColor.DarkRed * btAvatar.Alpha, false);

                                // For mount, weapon and armour, only the first owned treasure of
                                // that category is shown. The items slot gathers every Prop and
                                // every Book the general owns.
                                var horse = currentGenData.TreasureOwnerList.FirstOrDefault(to => to.Treasure.TreasureCategory == TreasureCategory.Situp);
                                var wp = currentGenData.TreasureOwnerList.FirstOrDefault(to => to.Treasure.TreasureCategory == TreasureCategory.Weapon);
                                var am = currentGenData.TreasureOwnerList.FirstOrDefault(to => to.Treasure.TreasureCategory == TreasureCategory.Armor);
                                var ps = currentGenData.TreasureOwnerList.Where(to => to.Treasure.TreasureCategory == TreasureCategory.Prop || to.Treasure.TreasureCategory == TreasureCategory.Book).ToList();
                                // "None" is the sentinel key meaning an empty slot. It selects a
                                // placeholder name and skips the treasure picture.
                                string hoN = horse == null ? "None" : horse.Treasure.English;
                                string horseName = horse == null ? "无坐骑" : horse.Treasure.Name;

                                // The caption's size is estimated at 31 pixels per character and
                                // 31 pixels tall. Example: a three-character name gives 93 by 31.
                                // That size is passed with a 110 by 60 box set 168 pixels below
                                // the slot to get the caption's position.
                                var hstarPos = SeasonTools.ComputerCenterPos(btTreasureList[0].Position + new Vector2(0, 168), new Vector2(110, 60), new Vector2(horseName.Length * 31, 31));
                                CacheManager.DrawString(CoreGame.Current.LightAncient, horseName, hstarPos, SeasonColor.ShadowBlack * btAvatar.Alpha, false);
                                // The empty-slot image is always drawn first, 3 pixels inside the
                                // slot, so a slot with no treasure still shows a frame-filling
                                // picture.
                                CacheManager.DrawAvatar(@"Share\None.png", btTreasureList[0].Position + new Vector2(3, 3), Color.White);
                                if (hoN != "None")
                                {
                                    // The treasure picture's position adds the screen's Position
                                    // to the slot position, whereas the empty-slot image just
                                    // above uses the slot position alone.
                                    CacheManager.DrawAvatar(@"Avatars\Treasure\" + hoN + ".jpg", Position + btTreasureList[0].Position + new Vector2(3, 3), Color.White);
                                }

                                string wpN = wp == null ? "None" : wp.Treasure.English;
                                string wpName = wp == null ? "无兵器" : wp.Treasure.Name;

                                var wpstarPos = SeasonTools.ComputerCenterPos(btTreasureList[1].Position + new Vector2(0, 168), new Vector2(110, 60), new Vector2(wpName.Length * 31, 31));
                                CacheManager.DrawString(CoreGame.Current.LightAncient, wpName, wpstarPos, SeasonColor.ShadowBlack * btAvatar.Alpha, false);
                                CacheManager.DrawAvatar(@"Share\None.png", btTreasureList[1].Position + new Vector2(3, 3), Color.White);
                                if (wpN != "None")
                                {
                                    CacheManager.DrawAvatar(@"Avatars\Treasure\" + wpN + ".jpg", Position + btTreasureList[1].Position + new Vector2(3, 3), Color.White);
                                }

                                string amN = am == null ? "None" : am.Treasure.English;
                                string amName = am == null ? "无盔甲" : am.Treasure.Name;

                                var amstarPos = SeasonTools.ComputerCenterPos(btTreasureList[2].Position + new Vector2(0, 168), new Vector2(110, 60), new Vector2(amName.Length * 31, 31));
                                CacheManager.DrawString(CoreGame.Current.LightAncient, amName, amstarPos, SeasonColor.ShadowBlack * btAvatar.Alpha, false);
                                CacheManager.DrawAvatar(@"Share\None.png", btTreasureList[2].Position + new Vector2(3, 3), Color.White);
                                if (amN != "None")
                                {
                                    CacheManager.DrawAvatar(@"Avatars\Treasure\" + amN + ".jpg", Position + btTreasureList[2].Position + new Vector2(3, 3), Color.White);
                                }

                                string psN = "None";
                                // The items caption shows how many props and books were gathered.
                                // Example: two props and one book gives "3" followed by the item
                                // counter text.
                                string psName = ps == null ? "无道具" : ps.Count.ToString() + "件道具";

                                var psstarPos = SeasonTools.ComputerCenterPos(btTreasureList[3].Position + new Vector2(12, 168), new Vector2(110, 60), new Vector2(psName.Length * 31, 31));
                                CacheManager.DrawString(CoreGame.Current.LightAncient, psName, psstarPos, SeasonColor.ShadowBlack * btAvatar.Alpha, false);
                                CacheManager.DrawAvatar(@"Share\None.png", btTreasureList[3].Position + new Vector2(3, 3), Color.White);
                                if (psN != "None")
                                {
                                    CacheManager.DrawAvatar(@"Avatars\Treasure\" + psN + ".jpg", Position + btTreasureList[3].Position + new Vector2(3, 3), Color.White);
                                }

                                // Owned items are tiled inside the fourth slot at 0.3 scale, three
                                // per row, with steps of 34 pixels across and 54 down. Example: i
                                // = 4 lands in column 1, row 1, at offset (39, 60) from the slot
                                // plus the screen Position.
                                for (int i = 0; i < ps.Count; i++)
                                {
                                    var p = ps[i];
                                    // Items whose Name is "None" are skipped, and the picture path
                                    // is built from the owner's Name.
                                    if (p.Name != "None")
                                    {
                                        CacheManager.DrawAvatar(@"Avatars\Treasure\" + p.Name + ".jpg", Position + btTreasureList[3].Position + new Vector2(5 + (i % 3) * 34, 6 + (i / 3) * 54), Color.White, 0.3f);
                                    }
                                }
                            }
                        }
                        else if (btDesc.Selected)
                        {
                            // SplitLineString wraps genDesc and reports, through its ref
                            // arguments, how many lines were produced and the width slen of the
                            // last line. Both values drive the input limit and the cursor position
                            // below.
                            int lineCount = 0, slen = 0;
                            var desc = WordTools.SplitLineString(genDesc, 17, 7, ref lineCount, ref slen, 0, 28, 14);
                            // A blank description still counts as one line, so the cursor row
                            // offset (lineCount - 1) * 32 never goes negative.
                            if (lineCount == 0) { lineCount = 1; };

                            // The wrapped text is passed through the text cache for this font
                            // before drawing, and the returned string is what gets drawn.
                            desc = CacheManager.CheckTextCache(CoreGame.Current.LightAncient, desc, true, true);
                            // Input is blocked once the text fills seven or more lines and the
                            // last line is at least 476 wide. That is 17 times 28, two of the
                            // arguments passed to SplitLineString. Below either limit, typing is
                            // allowed again on the next frame.
                            if (lineCount >= 7 && slen >= 476)
                            {
                                tbDesc.CanAdd = false;
                            }
                            else
                            {
                                tbDesc.CanAdd = true;
                            }

                            CacheManager.DrawString(CoreGame.Current.LightAncient, desc, backPos + new Vector2(40, 210), Color.Black * btAvatar.Alpha, false);

                            // The cursor is drawn only while the description box is selected and
                            // tranAlpha is above 0.5, so it disappears whenever that value is at
                            // or below half.
                            if (tbDesc.Selected && (tranAlpha > 0.5f))
                            {
                                // The cursor follows the end of the last line: 45 + slen + 5
                                // pixels across and 210 + (lineCount - 1) * 32 + 1 pixels down
                                // from backPos. Example: three lines with slen 100 put it at
                                // offset (150, 275).
                                CacheManager.Draw("MainMenu\\Input-Cursor-Big", backPos + new Vector2(45, 210) + new Vector2(slen, (lineCount - 1) * 32) + new Vector2(5, 1), Color.White * btAvatar.Alpha);
                            }
                        }
                        else if (btGenerals.Selected)
                        {
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "出生", backPos + new Vector2(32, 210), SeasonColor.DarkRed * btAvatar.Alpha, false);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "出场", backPos + new Vector2(202, 210), SeasonColor.DarkRed * btAvatar.Alpha, false);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "死亡", backPos + new Vector2(372, 210), SeasonColor.DarkRed * btAvatar.Alpha, false);

                            CacheManager.DrawString(CoreGame.Current.LightAncient, "父亲", backPos + new Vector2(32, 253), SeasonColor.DarkRed * btAvatar.Alpha, false);
                            // Each relation string comes from GetRelationTarget with the relation
                            // type, and it turns orange-red while its text box is selected.
                            var fathers = GetRelationTarget(GeneralRelationType.Father);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, fathers, backPos + new Vector2(92, 253), (tbFather.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                            CacheManager.DrawString(CoreGame.Current.LightAncient, "母亲", backPos + new Vector2(202, 253), SeasonColor.DarkRed * btAvatar.Alpha, false);
                            var mothers = GetRelationTarget(GeneralRelationType.Mother);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, mothers, backPos + new Vector2(262, 253), (tbMother.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                            CacheManager.DrawString(CoreGame.Current.LightAncient, "配偶", backPos + new Vector2(372, 253), SeasonColor.DarkRed * btAvatar.Alpha, false);
                            // The spouse line asks for Wife relations when the current general's
                            // Sex is "M" and for Husband relations for any other value.
                            var wifes = GetRelationTarget(currentGen.Sex == "M" ? GeneralRelationType.Wife : GeneralRelationType.Husband);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, wifes, backPos + new Vector2(432, 253), (tbWife.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                            CacheManager.DrawString(CoreGame.Current.LightAncient, "兄弟", backPos + new Vector2(32, 298), SeasonColor.DarkRed * btAvatar.Alpha, false);
                            var brothers = GetRelationTarget(GeneralRelationType.BrotherOrSister);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, brothers, backPos + new Vector2(92, 298), (tbBrothers.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);

                            CacheManager.DrawString(CoreGame.Current.LightAncient, "城池", backPos + new Vector2(202, 298), SeasonColor.DarkRed * btAvatar.Alpha, false);
                            // The city name is shown only when the general has an AtCity key that
                            // matches a city's English key. Otherwise the city label stands alone.
                            if (currentGen != null && !string.IsNullOrEmpty(currentGen.AtCity))
                            {
                                var city = Session.GameData.CityList.FirstOrDefault(ci => ci.English == currentGen.AtCity);
                                if (city != null)
                                {
                                    CacheManager.DrawString(CoreGame.Current.LightAncient, city.Name, backPos + new Vector2(262, 298), (tbCity.Selected ? Color.OrangeRed : Color.Black) * btAvatar.Alpha, false);
                                }
                            }

                            // The text boxes are drawn after the labels and values, so each box
                            // frame sits on top of the text it holds.
                            tbBirth.Draw();
                            tbShow.Draw();
                            tbEnd.Draw();
                            tbFather.Draw();
                            tbMother.Draw();
                            tbWife.Draw();
                            tbBrothers.Draw();
                            tbCity.Draw();

                            // The twelve fixed year labels are drawn as a reference beside the
                            // birth, debut and death boxes. They are display text only and are not
                            // read anywhere else in this method.
                            var years = new string[] { "184 黄巾起义", "190 反董联盟", "195 群雄逐鹿", "200 中原争霸", "205 春临荆州", "208 火烧赤壁", "214 进取西川", "222 夷陵之战", "225 武侯北伐", "239 姜维立志", "251 英雄齐聚", "252 四方蛮夷" };
                            for (int i = 0; i < years.Length; i++)
                            {
                                // The labels fill a grid of four rows per column, with columns 180
                                // pixels apart and rows 25 apart, drawn at 0.8 scale. Example: i =
                                // 5 gives column 1 and row 1, an offset of (194, 240) from
                                // btBasic. The twelve entries make three columns.
                                var ypos = btBasic.Position + new Vector2(2 + 12, 205 + 10) + new Vector2((i / 4) * 180, (i % 4) * 25);
                                CacheManager.DrawString(CoreGame.Current.LightAncient, years[i], ypos, Color.Black * btAvatar.Alpha, 0f, Vector2.Zero, 0.8f);
                            }
                        }
                    }
                }

                // The photo chooser is drawn last within edit mode, so when visible it covers the
                // editor content. It is never drawn in the other page statuses.
                if (choosePhoto != null && choosePhoto.Visible)
                {
                    choosePhoto.Draw();
                }
            }

            // The cloud-sync panel is checked in every page status and drawn after all page
            // content, so it appears above any mode.
            if (cloudSyncPanel != null && cloudSyncPanel.Visible)
            {
                cloudSyncPanel.Draw();
            }

            // DrawAfter runs last, after every page status and overlay, so whatever it draws ends
            // up on top of everything else in this frame.
            DrawAfter();
        }
    }
}
