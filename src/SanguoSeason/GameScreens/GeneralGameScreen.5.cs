/*
 * Handles per-frame input for the custom-general editor screen, along with the helpers that change
 * a general's stats, weapon degrees and relation label. Update first lets any modal layer take the
 * frame: the pre-update hook, the photo chooser, the cloud-sync panel, then a pop-up panel.
 * Otherwise it branches on pageStatus between the general list, the system-general picker and the
 * editor for currentGen. In the editor, the selected tab and sub-selection decide which buttons
 * and text boxes are updated. Text boxes and selected stat buttons write straight into currentGen
 * and currentGenData every frame, so edits are live rather than committed later. SetBasicUpDown
 * sets or steps whichever basic stat is selected, GetCurrentDegree and GetNewDegree map weapon
 * degrees through DegreesEn and DegreesCn, and GetRelationTarget turns one relation type into a
 * short display label.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.Tools;
using SeasonContracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SanguoSeason.GameScreens
{
    internal partial class GeneralGameScreen : MenuBaseScreen
    {
        /// <summary>
        /// Runs once per frame. Each modal layer below returns early and so also skips base.Update,
        /// while the normal path falls through to base.Update at the end.
        /// </summary>
        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // When the pre-update step reports that it handled the frame, nothing else on this
            // screen runs, not even base.Update.
            if (UpdatePre(gameTime))
            {
                return;
            }
            // The photo chooser is modal: while it exists it alone gets the frame, and cloud
            // status is not processed.
            if (choosePhoto != null)
            {
                choosePhoto.Update(Vector2.Zero, gameTime);
                return;
            }
            // Cloud status is processed every frame once the photo chooser is gone, even when the
            // sync panel then takes the frame.
            SummaryManager.ProcessCloudStatus();
            if (cloudSyncPanel != null)
            {
                cloudSyncPanel.Update(Vector2.Zero, gameTime);
                return;
            }
            // Screen controls react only after EntryTime exceeds 1, so input during that opening
            // stretch is ignored while base.Update still runs.
            if (EntryTime > 1f)
            {
                // A pop-up sits inside the entry-delay check, so it is not updated before
                // EntryTime passes 1; after that it takes the frame alone.
                if (PopUpPanel != null)
                {
                    this.PopUpPanel.Update(Vector2.Zero, gameTime);
                    return;
                }
                // Both buttons start each frame disabled and are re-enabled only by the branches
                // below; they are updated after the switch so they see the final state.
                this.btAdd.Enable = (this.btDel.Enable = false);
                switch (this.pageStatus)
                {
                    case PageStatus.MainPage:
                        // The title text depends on the product build; every page that sets a
                        // title uses the same two strings.
                        if (SeasonBase.Product == "CreatorsSeason")
                        {
                            base.seasonTitle = "人物";
                        }
                        else
                        {
                            base.seasonTitle = "自定武将";
                        }
                        this.btAdd.Enable = true;
                        this.btDel.Enable = false;
                        this.btSystemGeneral.Update();
                        this.btManualGeneral.Update();
                        this.btUp.Visible = (this.btDown.Visible = true);
                        this.btUp.Enable = (this.btDown.Enable = (this.btBack.Enable = true));
                        // Paging rule repeated on every paged view: up is off on page 1, and down
                        // is off on the last page or when there are no pages. Example: with count
                        // 3, pageid 1 enables only down and pageid 3 enables only up; with count
                        // 0, down is always off.
                        if (GeneralGameScreen.pageid == 1)
                        {
                            this.btUp.Enable = false;
                        }
                        if (GeneralGameScreen.pageid == GeneralGameScreen.count || GeneralGameScreen.count == 0)
                        {
                            this.btDown.Enable = false;
                        }
                        this.btUp.Update();
                        this.btDown.Update();
                        // The check list is skipped only when user data exists and holds no
                        // generals; with no user data at all it still runs.
                        if (SanguoSeason.GameManager.Session.GameDataUser == null || SanguoSeason.GameManager.Session.GameDataUser.GeneralDataList.Count != 0)
                        {
                            for (int i = 0; i < this.btChecksListPaged.Count; i++)
                            {
                                ButtonTexture checkbutton = this.btChecksListPaged[i];
                                // Rows are 42 apart and repeat every six items, starting 7 right
                                // and 59 down from the Basic tab button; e.g. i = 8 gives i % 6 =
                                // 2, a y offset of 84.
                                checkbutton.Position = this.btBasic.Position + new Vector2(7f, 59f) + new Vector2(0f, 42 * (float)(i % 6));
                                checkbutton.Update();
                            }
                        }
                        break;
                    // System-general picker: the same paging and check list as the main page, plus
                    // the search box, with add and delete kept disabled.
                    case PageStatus.SelectSystemGen:
                        if (SeasonBase.Product == "CreatorsSeason")
                        {
                            base.seasonTitle = "人物";
                        }
                        else
                        {
                            base.seasonTitle = "自定武将";
                        }
                        this.btUp.Visible = (this.btDown.Visible = true);
                        this.btUp.Enable = (this.btDown.Enable = (this.btBack.Enable = true));
                        if (GeneralGameScreen.pageid == 1)
                        {
                            this.btUp.Enable = false;
                        }
                        if (GeneralGameScreen.pageid == GeneralGameScreen.count || GeneralGameScreen.count == 0)
                        {
                            this.btDown.Enable = false;
                        }
                        this.btUp.Update();
                        this.btDown.Update();
                        // The search box is updated and given input before btSearch is updated, so
                        // a search in this frame sees the text typed in this frame.
                        this.tbSearch.Update(gameTime);
                        this.tbSearch.HandleInput(gameTime);
                        this.btSearch.Update();
                        this.btAdd.Enable = (this.btDel.Enable = false);
                        for (int i = 0; i < this.btChecksListPaged.Count; i++)
                        {
                            ButtonTexture checkbutton = this.btChecksListPaged[i];
                            checkbutton.Position = this.btBasic.Position + new Vector2(7f, 59f) + new Vector2(0f, 42 * (float)(i % 6));
                            checkbutton.Update();
                        }
                        break;
                    // Every other status is the editor for currentGen. With no general loaded,
                    // only btAdd and btDel are updated after the switch, both disabled.
                    default:
                        if (this.currentGen == null)
                        {
                            break;
                        }
                        // Delete is available whenever a general is being edited.
                        this.btDel.Enable = true;
                        // The avatar key falls back from Avatar to English to the literal
                        // "Custom", so a general with neither still gets an image key.
                        string text = !string.IsNullOrEmpty(this.currentGen.Avatar) ? this.currentGen.Avatar : this.currentGen.English;
                        if (string.IsNullOrEmpty(text))
                        {
                            text = "Custom";
                        }
                        this.btAvatar.ID = text;
                        this.btAvatar.Update();
                        // Each name box is updated and its text copied into currentGen in the same
                        // frame, so the model always mirrors what is typed.
                        this.tbXing.Update(gameTime);
                        this.tbXing.HandleInput(gameTime);
                        this.currentGen.SurName = this.tbXing.Text;
                        this.tbMing.Update(gameTime);
                        this.tbMing.HandleInput(gameTime);
                        this.currentGen.FirstName = this.tbMing.Text;
                        this.tbZi.Update(gameTime);
                        this.tbZi.HandleInput(gameTime);
                        this.currentGen.NameStyle = this.tbZi.Text;
                        this.btMale.Update();
                        // Selected is set after Update, so the sex buttons always show
                        // currentGen.Sex rather than their own toggle state; a click only shows
                        // once Sex itself changes.
                        this.btMale.Selected = (this.currentGen.Sex == "M");
                        this.btFemale.Update();
                        this.btFemale.Selected = (this.currentGen.Sex == "F");
                        // Chained assignment: while the system-general toggle is selected the
                        // three name boxes and both sex buttons are disabled, otherwise all five
                        // are editable.
                        this.tbXing.Enable = (this.tbMing.Enable = (this.tbZi.Enable = (this.btMale.Enable = (this.btFemale.Enable = !this.btSystemGeneral.Selected))));
                        // Avatar picker mode replaces the tabs with the avatar source buttons, the
                        // delete toggle and the paged avatar grid.
                        if (this.btAvatar.Selected)
                        {
                            this.btAvatarsSystem.Update();
                            this.btAvatarsUpload.Update();
                            this.btAvatarDel.Update();
                            this.btUp.Visible = (this.btDown.Visible = true);
                            this.btUp.Enable = (this.btDown.Enable = (this.btBack.Enable = true));
                            if (GeneralGameScreen.pageid == 1)
                            {
                                this.btUp.Enable = false;
                            }
                            if (GeneralGameScreen.pageid == GeneralGameScreen.count || GeneralGameScreen.count == 0)
                            {
                                this.btDown.Enable = false;
                            }
                            this.btUp.Update();
                            this.btDown.Update();
                            // The avatar list is locked while iterated. The count is read once,
                            // and each index is checked again against the live count, so an index
                            // past the current end is skipped rather than read.
                            lock (this.btAvatarsPaged)
                            {
                                int count = this.btAvatarsPaged.Count;
                                for (int i = 0; i < count; i++)
                                {
                                    if (i < this.btAvatarsPaged.Count)
                                    {
                                        ButtonTexture buttonTexture = this.btAvatarsPaged[i];
                                        buttonTexture.Enable = true;
                                        // Grid of five columns 102 apart and rows 128 apart,
                                        // offset (25, 70) from the Basic tab button; e.g. i = 7
                                        // lands in column 2, row 1, at offset (229, 198).
                                        buttonTexture.Position = this.btBasic.Position + new Vector2(25f, 70f) + new Vector2((float)(102 * (i % 5)), (float)(128 * (i / 5)));
                                        // In delete mode the avatars are disabled and the delete
                                        // markers, placed 10 up and 10 left of each avatar, are
                                        // the active controls; a marker exists only where the
                                        // delete list has an entry at that index.
                                        if (this.btAvatarDel.Selected)
                                        {
                                            buttonTexture.Enable = false;
                                            if (this.btAvatarDelListPaged.Count > i)
                                            {
                                                ButtonTexture buttonTexture2 = this.btAvatarDelListPaged[i];
                                                buttonTexture2.Position = buttonTexture.Position + new Vector2(-10f, -10f);
                                                buttonTexture2.Update();
                                            }
                                        }
                                        buttonTexture.Update();
                                    }
                                }
                            }
                        }
                        else if (this.btGenerals.Selected && (this.tbFather.Selected || this.tbMother.Selected || this.tbWife.Selected || this.tbBrothers.Selected || this.tbCity.Selected))
                        {
                            // Relation picking: with the Generals tab open and any of the five
                            // relation boxes selected, the editor shows the paged check list and
                            // search instead of the tabs.
                            this.btUp.Visible = (this.btDown.Visible = true);
                            this.btUp.Enable = (this.btDown.Enable = (this.btBack.Enable = true));
                            if (GeneralGameScreen.pageid == 1)
                            {
                                this.btUp.Enable = false;
                            }
                            if (GeneralGameScreen.pageid == GeneralGameScreen.count || GeneralGameScreen.count == 0)
                            {
                                this.btDown.Enable = false;
                            }
                            this.btUp.Update();
                            this.btDown.Update();
                            for (int i = 0; i < this.btChecksListPaged.Count; i++)
                            {
                                ButtonTexture checkbutton = this.btChecksListPaged[i];
                                checkbutton.Position = this.btBasic.Position + new Vector2(7f, 59f) + new Vector2(0f, 42 * (float)(i % 6));
                                checkbutton.Update();
                            }
                            this.tbSearch.Update(gameTime);
                            this.tbSearch.HandleInput(gameTime);
                            this.btSearch.Update();
                        }
                        else
                        {
                            // Normal editing: the four tab buttons are always updated, then the
                            // selected tab decides what else runs.
                            this.btBasic.Update();
                            this.btWeapon.Update();
                            this.btDesc.Update();
                            this.btGenerals.Update();
                            if (this.btBasic.Selected)
                            {
                                this.btMatch.Update();
                                this.btForce.Update();
                                this.btIntellect.Update();
                                this.btPolitics.Update();
                                this.btHealth.Update();
                                this.btFealty.Update();
                                this.btSoldierMorale.Update();
                                this.btCredit.Update();
                                this.btSoldierNumber.Update();
                                this.btLead.Update();
                                this.btCharm.Update();
                                this.btSpear.Update();
                                this.btHalberd.Update();
                                this.btCrossbow.Update();
                                this.btCavalry.Update();
                                this.btWater.Update();
                                this.btEnginery.Update();
                                // Skill list mode replaces the numeric editing below; the stat
                                // buttons above are still updated.
                                if (this.btSkill.Selected)
                                {
                                    for (int i = 0; i < this.btChecksListPaged.Count; i++)
                                    {
                                        ButtonTexture checkbutton = this.btChecksListPaged[i];
                                        checkbutton.Position = this.btBasic.Position + new Vector2(7f, 59f) + new Vector2(0f, 42 * (float)(i % 6));
                                        checkbutton.Update();
                                        // Selected is recomputed after Update, so a check mark
                                        // shows exactly when SkillOwnerList holds an entry whose
                                        // Name equals the button ID; the data, not the click,
                                        // decides the mark.
                                        checkbutton.Selected = (this.currentGenData.SkillOwnerList.FirstOrDefault((SkillOwner sk) => sk.Name == checkbutton.ID) != null);
                                    }

                                    this.btUp.Visible = (this.btDown.Visible = true);
                                    this.btUp.Enable = (this.btDown.Enable = (this.btBack.Enable = true));
                                    if (GeneralGameScreen.pageid == 1)
                                    {
                                        this.btUp.Enable = false;
                                    }
                                    if (GeneralGameScreen.pageid == GeneralGameScreen.count || GeneralGameScreen.count == 0)
                                    {
                                        this.btDown.Enable = false;
                                    }
                                    this.btUp.Update();
                                    this.btDown.Update();
                                }
                                else
                                {
                                    // Up and down are hidden and disabled by default here, and are
                                    // shown again only for the soldier-number and weapon-degree
                                    // stats.
                                    this.btSkill.Update();
                                    this.btUp.Visible = (this.btDown.Visible = false);
                                    this.btUp.Enable = (this.btDown.Enable = false);
                                    // These ten stats take their value from nowNumber, which
                                    // nstNumber edits.
                                    if (this.btMatch.Selected || this.btForce.Selected || this.btIntellect.Selected || this.btPolitics.Selected || this.btHealth.Selected || this.btFealty.Selected || this.btSoldierMorale.Selected || this.btCredit.Selected || this.btLead.Selected || this.btCharm.Selected)
                                    {
                                        // Only the first selected stat in this order receives the
                                        // value.
                                        if (this.btMatch.Selected)
                                        {
                                            this.currentGen.Match = this.nowNumber;
                                        }
                                        else if (this.btForce.Selected)
                                        {
                                            this.currentGen.Force = this.nowNumber;
                                        }
                                        else if (this.btIntellect.Selected)
                                        {
                                            this.currentGen.Intellect = this.nowNumber;
                                        }
                                        else if (this.btPolitics.Selected)
                                        {
                                            this.currentGen.Politics = this.nowNumber;
                                        }
                                        else if (this.btHealth.Selected)
                                        {
                                            this.currentGenData.Health = this.nowNumber;
                                        }
                                        else if (this.btFealty.Selected)
                                        {
                                            this.currentGenData.Fealty = this.nowNumber;
                                        }
                                        else if (this.btSoldierMorale.Selected)
                                        {
                                            this.currentGenData.SoldierMorale = this.nowNumber;
                                        }
                                        else if (this.btCredit.Selected)
                                        {
                                            this.currentGenData.Credit = this.nowNumber;
                                        }
                                        else if (this.btLead.Selected)
                                        {
                                            this.currentGen.Lead = this.nowNumber;
                                        }
                                        else if (this.btCharm.Selected)
                                        {
                                            this.currentGen.Charm = this.nowNumber;
                                        }
                                        // nstNumber changes nowNumber by reference only after
                                        // nowNumber has been written into the stat, so a change
                                        // made in this frame reaches the general in the next
                                        // frame.
                                        this.nstNumber.Update(null, ref this.nowNumber);
                                    }
                                    else if (this.btSoldierNumber.Selected || this.btSpear.Selected || this.btHalberd.Selected || this.btCrossbow.Selected || this.btCavalry.Selected || this.btWater.Selected || this.btEnginery.Selected)
                                    {
                                        // Soldier number and weapon degrees are stepped with up
                                        // and down. The page-based enables just below are then
                                        // overwritten by value-based limits.
                                        this.btUp.Visible = (this.btDown.Visible = true);
                                        if (GeneralGameScreen.pageid == 1)
                                        {
                                            this.btUp.Enable = false;
                                        }
                                        if (GeneralGameScreen.pageid == GeneralGameScreen.count || GeneralGameScreen.count == 0)
                                        {
                                            this.btDown.Enable = false;
                                        }
                                        if (this.btSoldierNumber.Selected)
                                        {
                                            // Soldier number is bounded to 0..500. With the step
                                            // of 100 in SetBasicUpDown, 400 enables both buttons
                                            // and 500 disables up.
                                            this.btDown.Enable = (0 < this.currentGenData.SoldierNumber);
                                            this.btUp.Enable = (this.currentGenData.SoldierNumber < 500);
                                        }
                                        if (this.btSpear.Selected)
                                        {
                                            // Degree limits follow the index in DegreesEn: down is
                                            // off at index 0 and up at the last index. An empty or
                                            // unknown degree counts as index 1.
                                            int getCurrentDegree = this.GetCurrentDegree(this.currentGen.Spear);
                                            this.btDown.Enable = (0 < getCurrentDegree);
                                            this.btUp.Enable = (getCurrentDegree < this.DegreesEn.Length - 1);
                                        }
                                        else if (this.btHalberd.Selected)
                                        {
                                            int getCurrentDegree = this.GetCurrentDegree(this.currentGen.Halberd);
                                            this.btDown.Enable = (0 < getCurrentDegree);
                                            this.btUp.Enable = (getCurrentDegree < this.DegreesEn.Length - 1);
                                        }
                                        else if (this.btCrossbow.Selected)
                                        {
                                            int getCurrentDegree = this.GetCurrentDegree(this.currentGen.Crossbow);
                                            this.btDown.Enable = (0 < getCurrentDegree);
                                            this.btUp.Enable = (getCurrentDegree < this.DegreesEn.Length - 1);
                                        }
                                        else if (this.btCavalry.Selected)
                                        {
                                            int getCurrentDegree = this.GetCurrentDegree(this.currentGen.Cavalry);
                                            this.btDown.Enable = (0 < getCurrentDegree);
                                            this.btUp.Enable = (getCurrentDegree < this.DegreesEn.Length - 1);
                                        }
                                        else if (this.btWater.Selected)
                                        {
                                            int getCurrentDegree = this.GetCurrentDegree(this.currentGen.Water);
                                            this.btDown.Enable = (0 < getCurrentDegree);
                                            this.btUp.Enable = (getCurrentDegree < this.DegreesEn.Length - 1);
                                        }
                                        else if (this.btEnginery.Selected)
                                        {
                                            int getCurrentDegree = this.GetCurrentDegree(this.currentGen.Enginery);
                                            this.btDown.Enable = (0 < getCurrentDegree);
                                            this.btUp.Enable = (getCurrentDegree < this.DegreesEn.Length - 1);
                                        }
                                        this.btUp.Update();
                                        this.btDown.Update();
                                    }
                                }
                            }
                            else if (this.btWeapon.Selected)
                            {
                                this.btUp.Visible = (this.btDown.Visible = false);
                                // Treasure mode opens once any treasure button is selected; until
                                // then only the treasure buttons themselves are updated.
                                if (this.btTreasureList.Any((ButtonTexture bt) => bt.Selected))
                                {
                                    this.btUp.Visible = (this.btDown.Visible = true);
                                    // Here up and down start enabled, and only the page limits
                                    // turn them off.
                                    this.btUp.Enable = (this.btDown.Enable = true);
                                    if (GeneralGameScreen.pageid == 1)
                                    {
                                        this.btUp.Enable = false;
                                    }
                                    if (GeneralGameScreen.pageid == GeneralGameScreen.count || GeneralGameScreen.count == 0)
                                    {
                                        this.btDown.Enable = false;
                                    }

                                    for (int i = 0; i < this.btChecksListPaged.Count; i++)
                                    {
                                        ButtonTexture checkbutton = this.btChecksListPaged[i];
                                        checkbutton.Position = this.btBasic.Position + new Vector2(7f, 59f) + new Vector2(0f, 42 * (float)(i % 6));
                                        checkbutton.Update();
                                        // Same rule as skills: a check mark shows exactly when
                                        // TreasureOwnerList has an entry whose Name is the
                                        // button's ID.
                                        checkbutton.Selected = (this.currentGenData.TreasureOwnerList.FirstOrDefault((TreasureOwner sk) => sk.Name == checkbutton.ID) != null);
                                    }

                                    this.btUp.Update();
                                    this.btDown.Update();
                                }
                                else
                                {
                                    this.btTreasureList.ForEach(delegate (ButtonTexture bt)
                                    {
                                        bt.Update();
                                    });
                                }
                            }
                            else if (this.btDesc.Selected)
                            {
                                // tranAlpha is the fractional part of EntryTime, so it ramps from
                                // 0 to just under 1 and restarts every whole unit; e.g. 3.25 gives
                                // 0.25.
                                this.tranAlpha = this.EntryTime - (float)((int)this.EntryTime);
                                this.tbDesc.Update(gameTime);
                                this.tbDesc.HandleInput(gameTime);
                                // The comment is taken from the box only while the box is selected
                                // and its text differs, so an unfocused box never overwrites it.
                                if (this.tbDesc.Selected && this.currentGen.Comment != this.tbDesc.ViewText)
                                {
                                    this.currentGen.Comment = this.tbDesc.ViewText;
                                }
                                // Display text is the stored comment if there is one, empty while
                                // an empty box is being edited, and otherwise the placeholder
                                // prompt.
                                if (!string.IsNullOrEmpty(this.currentGen.Comment))
                                {
                                    this.genDesc = this.currentGen.Comment;
                                }
                                else if (this.tbDesc.Selected)
                                {
                                    this.genDesc = "";
                                }
                                else
                                {
                                    this.genDesc = "点击此处以输入信息..";
                                }
                            }
                            else if (this.btGenerals.Selected)
                            {
                                // tbBirth, tbShow and tbEnd take typed input. The relation boxes
                                // only get Update, and selecting one opens the relation picker
                                // branch above on a later frame.
                                this.tbBirth.Update(gameTime);
                                this.tbBirth.HandleInput(gameTime);
                                this.tbShow.Update(gameTime);
                                this.tbShow.HandleInput(gameTime);
                                this.tbEnd.Update(gameTime);
                                this.tbEnd.HandleInput(gameTime);
                                this.tbFather.Update();
                                this.tbMother.Update();
                                this.tbWife.Update();
                                this.tbBrothers.Update();
                                this.tbCity.Update();
                            }
                        }
                        break;
                }
                // Add and delete are updated after the switch so they use the enables set above.
                // They are skipped while a pop-up is open or EntryTime has not passed 1.
                this.btAdd.Update();
                this.btDel.Update();
            }
            // Reached unless an earlier modal layer returned.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Writes num directly into the first selected basic stat, checked in the fixed order Match
        /// through Charm. Soldier number and weapon degrees are not handled, no range check is
        /// applied, and nothing changes unless the Basic tab is selected.
        /// </summary>
        public void SetBasicUpDown(int num)
        {
            if (this.btBasic.Selected)
            {
                if (this.btMatch.Selected)
                {
                    this.currentGen.Match = num;
                    return;
                }
                if (this.btForce.Selected)
                {
                    this.currentGen.Force = num;
                    return;
                }
                if (this.btIntellect.Selected)
                {
                    this.currentGen.Intellect = num;
                    return;
                }
                if (this.btPolitics.Selected)
                {
                    this.currentGen.Politics = num;
                    return;
                }
                if (this.btHealth.Selected)
                {
                    this.currentGenData.Health = num;
                    return;
                }
                if (this.btFealty.Selected)
                {
                    this.currentGenData.Fealty = num;
                    return;
                }
                if (this.btSoldierMorale.Selected)
                {
                    this.currentGenData.SoldierMorale = num;
                    return;
                }
                if (this.btCredit.Selected)
                {
                    this.currentGenData.Credit = num;
                    return;
                }
                if (this.btLead.Selected)
                {
                    this.currentGen.Lead = num;
                    return;
                }
                if (this.btCharm.Selected)
                {
                    this.currentGen.Charm = num;
                    return;
                }
            }
            else
            {
                bool selected = this.btGenerals.Selected;
            }
        }

        /// <summary>
        /// Steps the first selected basic stat in this order: ordinary stats by 1, SoldierNumber by
        /// 100 and weapon degrees through GetNewDegree. No bounds are applied here; Update disables
        /// up and down at the limits for SoldierNumber and the degrees. Nothing changes outside the
        /// Basic tab.
        /// </summary>
        public void SetBasicUpDown(bool up)
        {
            if (this.btBasic.Selected)
            {
                if (this.btMatch.Selected)
                {
                    this.currentGen.Match += ((up) ? 1 : -1);
                    return;
                }
                if (this.btForce.Selected)
                {
                    this.currentGen.Force += ((up) ? 1 : -1);
                    return;
                }
                if (this.btIntellect.Selected)
                {
                    this.currentGen.Intellect += ((up) ? 1 : -1);
                    return;
                }
                if (this.btPolitics.Selected)
                {
                    this.currentGen.Politics += ((up) ? 1 : -1);
                    return;
                }
                if (this.btHealth.Selected)
                {
                    this.currentGenData.Health += ((up) ? 1 : -1);
                    return;
                }
                if (this.btFealty.Selected)
                {
                    this.currentGenData.Fealty += ((up) ? 1 : -1);
                    return;
                }
                if (this.btSoldierMorale.Selected)
                {
                    this.currentGenData.SoldierMorale += ((up) ? 1 : -1);
                    return;
                }
                if (this.btCredit.Selected)
                {
                    this.currentGenData.Credit += ((up) ? 1 : -1);
                    return;
                }
                if (this.btSoldierNumber.Selected)
                {
                    // Example: 300 becomes 400 when stepping up, or 200 when stepping down.
                    this.currentGenData.SoldierNumber += ((up) ? 100 : -100);
                    return;
                }
                if (this.btLead.Selected)
                {
                    this.currentGen.Lead += ((up) ? 1 : -1);
                    return;
                }
                if (this.btCharm.Selected)
                {
                    this.currentGen.Charm += ((up) ? 1 : -1);
                    return;
                }
                if (this.btSpear.Selected)
                {
                    this.currentGen.Spear = this.GetNewDegree(this.currentGen.Spear, up);
                    return;
                }
                if (this.btHalberd.Selected)
                {
                    this.currentGen.Halberd = this.GetNewDegree(this.currentGen.Halberd, up);
                    return;
                }
                if (this.btCrossbow.Selected)
                {
                    this.currentGen.Crossbow = this.GetNewDegree(this.currentGen.Crossbow, up);
                    return;
                }
                if (this.btCavalry.Selected)
                {
                    this.currentGen.Cavalry = this.GetNewDegree(this.currentGen.Cavalry, up);
                    return;
                }
                if (this.btWater.Selected)
                {
                    this.currentGen.Water = this.GetNewDegree(this.currentGen.Water, up);
                    return;
                }
                if (this.btEnginery.Selected)
                {
                    this.currentGen.Enginery = this.GetNewDegree(this.currentGen.Enginery, up);
                    return;
                }
            }
            else
            {
                bool selected = this.btGenerals.Selected;
            }
        }

        /// <summary>
        /// Returns the index of the degree in DegreesEn, or 1 when the value is empty or not in the
        /// array. Update uses it to decide whether up and down are enabled.
        /// </summary>
        private int GetCurrentDegree(string currentDegree)
        {
            int num = 1;
            if (!string.IsNullOrEmpty(currentDegree) && this.DegreesEn.Contains(currentDegree))
            {
                num = this.DegreesEn.ToList<string>().IndexOf(currentDegree);
            }
            return num;
        }

        /// <summary>
        /// Finds the current degree's index in DegreesEn, steps it, and returns the entry at the
        /// new index from DegreesCn, so the code relies on the two arrays lining up by index.
        /// </summary>
        private string GetNewDegree(string currentDegree, bool up)
        {
            // An empty or unrecognized degree yields DegreesCn[1], whichever way up points.
            int num = 1;
            if (!string.IsNullOrEmpty(currentDegree) && this.DegreesEn.Contains(currentDegree))
            {
                num = this.DegreesEn.ToList<string>().IndexOf(currentDegree);
                num += ((up) ? 1 : -1);
                // Stepping up past the last entry wraps to index 0; e.g. with five degrees, index
                // 4 stepped up gives 5, which becomes 0. Stepping down does not wrap here; Update
                // disables down at index 0.
                if (num == this.DegreesEn.Length)
                {
                    num = 0;
                }
            }
            return this.DegreesCn[num];
        }

        /// <summary>
        /// Builds a short label for the current general's relations of one type. Each relation's
        /// General2 is matched by name against Session.AllGeneralDataList, unmatched relations are
        /// dropped, and the names of the matched generals are collected in relation order.
        /// </summary>
        public string GetRelationTarget(GeneralRelationType relationType)
        {
            if (this.currentGenData.GeneralRelationList != null)
            {
                List<GeneralRelation> list = (from re in this.currentGenData.GeneralRelationList
                        where re.RelationType == relationType
                        select re).ToList<GeneralRelation>();
                if (list != null && list.Count > 0)
                {
                    // For each relation, only the first general whose Name equals General2 is
                    // used.
                    List<string> list2 = CommonTools.NullToEmptyList<string>((from ge in CommonTools.NullToEmptyList<GeneralData>((from g in CommonTools.NullToEmptyList<GeneralData>((from re in list
                                    select (from g in Session.AllGeneralDataList
                                            where g.Name == re.General2
                                            select g).FirstOrDefault<GeneralData>()).ToList<GeneralData>())
                            where g != null
                            select g).ToList<GeneralData>())
                        select ge.General.Name).ToList<string>());
                    if (list2 != null)
                    {
                        // A single target is shortened with WordsSubString(name, 4, 2). With
                        // several targets, only the first name is shown, shortened with (3, 2) and
                        // followed by 等 to mark that there are more.
                        if (list2.Count == 1)
                        {
                            return WordTools.WordsSubString(list2.FirstOrDefault<string>(), 4, 2);
                        }
                        return WordTools.WordsSubString(list2.FirstOrDefault<string>(), 3, 2) + "等";
                    }
                }
                // Also returns empty when no relation has this type.
                return "";
            }
            // Empty when the general has no relation list.
            return "";
        }
    }
}
