using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GamePanels;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;

using SeasonContracts;

namespace SanguoSeason.GameScreens
{
    partial class GeneralGameScreen : MenuBaseScreen
    {
        /// <summary>
        /// 【武将】模式：首先LoadContent
        /// </summary>
        public override void LoadContent()
        {
            GamePay gamePay = null;
            // The purchase prompt is skipped for the "CreatorsSeason" product; otherwise it
            // appears only when ContainProduct reports the "CustomGen" item as not owned, and
            // gamePay is then read for its Title and ID.
            if (SeasonBase.Product != "CreatorsSeason" && !InAppPaymentBase.Current.ContainProduct("CustomGen", ref gamePay))
            {
                // The prompt names the missing item through gamePay.Title. Building the panel does
                // not stop LoadContent: every editor control below is still created, and the panel
                // is only stored in PopUpPanel at the end of this block.
                var payPanel = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao,
                    new string[] { String.Format("主公，开启此功能需要开启『{0}』项，是否现在前往？", gamePay.Title) },
                    new string[] { "Navy Commander" }, null, new string[] { "确定前往", "取消返回" }
                );
                // Accepting stops the music and starts the screen's transition off before the
                // payment begins; the payment callback returns to the previous menu.
                payPanel.Accepted += new EventHandler<EventArgs>((s0, e0) =>
                {
                    GameManager.BGM.StopBGM();
                    this.ScreenState = ScreenState.TransitionOff;
                    InAppPaymentBase.Current.BeginPay("appstore0", gamePay.ID,
                        (s1, e1) => { ExitScreen(); }
                    );
                });
                // Cancelling only marks the prompt as exiting, and nothing else in this handler
                // changes the screen's state.
                payPanel.Cancelled += new EventHandler<EventArgs>((s0, e0) =>
                {
                    payPanel.isExiting = true;
                });
                // menuBase links the panel back to this screen before it is published through
                // PopUpPanel. The delete confirmation further down follows the same order.
                payPanel.menuBase = this;
                PopUpPanel = payPanel;
            }

            // This checkbox and btManualGeneral act as a radio pair. Each handler selects itself
            // and clears the other, resets paging to the first page, and rebuilds the list through
            // RePageAvatars and SetUpGeneralExts.
            btSystemGeneral = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
            btSystemGeneral.OnButtonPress += (s, e) =>
            {
                pageid = 1;
                RePageAvatars();
                count = 0;
                btSystemGeneral.Selected = true;
                btManualGeneral.Selected = false;
                SetUpGeneralExts();
            };
            // The system-general side starts selected. btAdd's press reads this flag to choose
            // between browsing system generals and creating a new custom one.
            btSystemGeneral.Selected = true;
            btManualGeneral = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
            btManualGeneral.OnButtonPress += (s, e) =>
            {
                pageid = 1;
                RePageAvatars();
                count = 0;
                btSystemGeneral.Selected = false;
                btManualGeneral.Selected = true;
                SetUpGeneralExts();
            };
            // The avatar picker works as a toggle. A press while it is open clears events and
            // closes it. Otherwise it loads the system avatars, but only when the cached list is
            // null or empty. It then resets to page 1, deselects the skill picker, and opens.
            btAvatar = new ButtonTexture("MainMenu\\AvatarSelect", "AvatarSelect", Vector2.Zero);
            btAvatar.ID = "Custom";
            btAvatar.OnButtonPress += new ButtonPressEventHandler((s, e) =>
            {
                // Opening or closing the avatar picker always turns delete mode off first.
                btAvatarDel.Selected = false;
                if (btAvatar.Selected) { ClearEvent(); btAvatar.Selected = false; return; }
                lock (btAvatarsList)
                {
                    // LoadAvatars(true) loads the system avatar set, the same call btAvatarsSystem
                    // makes. The list is replaced with an empty one at the end of setup, so the
                    // first open of the picker always reaches this load.
                    if (btAvatarsList == null || btAvatarsList.Count == 0)
                        LoadAvatars(true);
                }
                pageid = 1;
                count = 0;
                RePageAvatars();
                UnCheckShow();
                btSkill.Selected = false;
                btAvatar.Selected = true;
                // Back press is wired to the base event list here, not to OnBackPress. Leaving the
                // picker therefore runs ClearEventBase and deselects btAvatar.
                OnBackPressBase += (s0, e0) => { ClearEventBase(); btAvatar.Selected = false; };
            });
            // btAvatarsSystem and btAvatarsUpload choose the avatar source: LoadAvatars(true) for
            // system avatars and LoadAvatars(false) for uploaded ones. Both restart at page 1 and
            // re-page.
            btAvatarsSystem = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
            btAvatarsSystem.OnButtonPress += (s, e) =>
            {
                // Both flags are cleared before the pressed one is set, so exactly one source
                // stays selected.
                btAvatarsSystem.Selected = btAvatarsUpload.Selected = false;
                btAvatarsSystem.Selected = true;
                pageid = 1;
                count = 0;
                LoadAvatars(true);
                RePageAvatars();
            };
            // The system avatar source is the default, which matches the LoadAvatars(true) call
            // made on the picker's first open.
            btAvatarsSystem.Selected = true;
            btAvatarsUpload = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
            btAvatarsUpload.OnButtonPress += (s, e) =>
            {
                btAvatarsSystem.Selected = btAvatarsUpload.Selected = false;
                btAvatarsUpload.Selected = true;
                pageid = 1;
                count = 0;
                LoadAvatars(false);
                RePageAvatars();
            };
            // The delete-avatar button flips its own selection. Only when it turns on does it hook
            // back press, which clears events and turns delete mode off again.
            btAvatarDel = new ButtonTexture("MainMenu\\Del", "Del", Vector2.Zero);
            btAvatarDel.OnButtonPress += new ButtonPressEventHandler((s, e) =>
            {
                btAvatarDel.Selected = !btAvatarDel.Selected;
                if (btAvatarDel.Selected)
                {
                    OnBackPress += (s0, e0) => { ClearEvent(); btAvatarDel.Selected = false; };
                }
            });
            btAdd = new ButtonTexture("Share\\Button-Light", "Button-Light", Vector2.Zero);
            btAdd.ViewText = "添加";
            btAdd.ViewTextPos = new Vector2(16, 0);
            btAdd.ViewTextColor1 = Color.Black;
            // Add acts only in PageStatus.Normal. With system generals selected it opens a
            // searchable list of system generals and returns early, so InitValue and the Add/Del
            // enabling below are skipped. Otherwise it creates a new custom general and switches
            // to editing it.
            btAdd.OnButtonPress += (s, e) =>
            {
                if (pageStatus == PageStatus.Normal)
                {
                    if (btSystemGeneral.Selected)
                    {
                        // The search box is emptied before listing, so SetUpGenerals receives an
                        // empty, trimmed filter and starts from the full list.
                        tbSearch.Text = "";
                        pageStatus = PageStatus.SelectSystemGen;
                        SetUpGenerals(tbSearch.Text.NullToStringTrim());
                        return;
                    }
                    else
                    {
                        pageStatus = PageStatus.EditCustomGen;
                        // Only the edit page title depends on the product. The creation steps
                        // below are the same for both products.
                        if (SeasonBase.Product == "CreatorsSeason")
                            seasonTitle = "人物";
                        else
                            seasonTitle = "新的武将";
                        // The general's data record is built from the new general, so the general
                        // must be created first.
                        currentGen = this.CreateNewGeneral();
                        currentGenData = this.CreateNewGeneralData(currentGen);
                        // Both the general and its data are inserted at index 0 of their lists, so
                        // the new pair appears first in each list.
                        GameManager.Session.GameDataUser.GeneralList.Insert(0, currentGen);
                        GameManager.Session.GameDataUser.GeneralDataList.Insert(0, currentGenData);
                        // The local summary receives a light entry keyed by the general's English
                        // name. It has one file name, one empty BinaryDatas slot, both timestamps
                        // set to now, and an empty ServerTime.
                        var generalInfo = new GeneralDataLite()
                        {
                            English = currentGen.English,
                            GeneralName = currentGen.Name,
                            Avatar = currentGen.Avatar,
                            DataFileLite = new DataFileLite()
                            {
                                FileNames = new string[] { currentGen.English },
                                BinaryDatas = new string[1],
                                CreateTime = DateTime.Now.ToSeasonDateTime(),
                                RefreshTime = DateTime.Now.ToSeasonDateTime(),
                                ServerTime = ""
                            }
                        };
                        // The summary is saved and the cloud status recomputed right after the
                        // entry is added. UnionGeneralList then rebuilds the session's combined
                        // general list from the updated user lists.
                        GameManager.SummaryManager.LocalSummary.GeneralList.Add(generalInfo);
                        GameManager.SummaryManager.SaveLocalSummary();
                        GameManager.SummaryManager.InitCloudStatus(false);
                        GameManager.Session.UnionGeneralList();
                    }
                    // After a new general is created, Add is disabled and Del is enabled, so the
                    // editor offers deletion of the general being edited.
                    InitValue();
                    btAdd.Enable = false;
                    btDel.Enable = true;
                }
            };
            btDel = new ButtonTexture("Share\\Button-Light", "Button-Light", Vector2.Zero);
            btDel.ViewText = "删除";
            btDel.ViewTextPos = new Vector2(16, 0);
            btDel.ViewTextColor1 = Color.Black;
            // Delete always asks for confirmation first. The wording depends on the mode: in
            // system mode it removes the customisation of a system general, and in custom mode it
            // also warns that the matching custom force will be cleared.
            btDel.OnButtonPress += (s, e) =>
            {
                string[] texts = null;
                if (btSystemGeneral.Selected)
                    texts = new string[] { "将军，是否删除对此武将的自定义？" };
                else
                    texts = new string[] { "将军，是否删除此自定义武将？请注意：将同时清除与其对应的自定义势力（存档不受影响）。" };
                var pnl = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, texts, new string[] { "Navy Commander" }, null, new string[] { "确定删除", "取消返回" });
                pnl.Accepted += (s0, e0) =>
                {
                    // List.Remove matches by reference, so only the exact currentGen and
                    // currentGenData objects held by this screen are removed.
                    GameManager.Session.GameDataUser.GeneralList.Remove(currentGen);
                    GameManager.Session.GameDataUser.GeneralDataList.Remove(currentGenData);
                    GameManager.Session.UnionGeneralList();
                    // The summary entry is matched by English name. It is not removed from the
                    // summary; its Action is set to "Del" before saving and refreshing cloud
                    // status. If no entry matches, the summary is left untouched.
                    var tempGen = GameManager.SummaryManager.LocalSummary.GeneralList.FirstOrDefault(ge => ge.English == currentGen.English);
                    if (tempGen != null)
                    {
                        tempGen.DataFileLite.Action = "Del";
                        GameManager.SummaryManager.SaveLocalSummary();
                        GameManager.SummaryManager.InitCloudStatus(false);
                    }
                    // After deletion the screen returns to the custom-general selection list, and
                    // the confirmation panel closes itself.
                    SetUpGeneralExts();
                    pageStatus = PageStatus.SelectCustomGen;
                    pnl.isExiting = true;
                };
                pnl.Cancelled += (s0, e0) =>
                {
                    pnl.isExiting = true;
                };
                pnl.menuBase = this;
                PopUpPanel = pnl;
            };
            // The surname, given-name and courtesy-name boxes accept Chinese input up to 5
            // characters each. They are filled from currentGen when one exists; otherwise they
            // start empty.
            tbXing = new TextBox(TextBoxStyle.Small, "") { TextBoxMode = TextBoxMode.Chinese, MaxLength = 5 };
            tbXing.Text = (currentGen != null ? currentGen.SurName : "");
            // Selecting a name box first clears other selections through UnCheckShow, then marks
            // this box as selected.
            tbXing.OnTextBoxSelected += (s, e) =>
            {
                UnCheckShow();
                tbXing.Selected = true;
            };
            tbMing = new TextBox(TextBoxStyle.Small, "") { TextBoxMode = TextBoxMode.Chinese, MaxLength = 5 };
            tbMing.Text = (currentGen != null ? currentGen.FirstName : "");
            tbMing.OnTextBoxSelected += (s, e) =>
            {
                UnCheckShow();
                tbMing.Selected = true;
            };
            tbZi = new TextBox(TextBoxStyle.Small, "") { TextBoxMode = TextBoxMode.Chinese, MaxLength = 5 };
            tbZi.Text = (currentGen != null ? currentGen.NameStyle : "");
            tbZi.OnTextBoxSelected += (s, e) =>
            {
                UnCheckShow();
                tbZi.Selected = true;
            };
            btMale = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
            // The sex buttons write "M" or "F" straight into currentGen, then restart the avatar
            // pages at page 1 and rebuild them. These handlers do not change either button's
            // Selected flag.
            btMale.OnButtonPress += (s, e) =>
            {
                UnCheckShow();
                this.currentGen.Sex = "M";
                pageid = 1;
                count = 0;
                RePageAvatars();
            };
            btMale.Selected = true;
            btFemale = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
            btFemale.OnButtonPress += (s, e) =>
            {
                UnCheckShow();
                this.currentGen.Sex = "F";
                pageid = 1;
                count = 0;
                RePageAvatars();
            };
            // The avatar button list is replaced with a new empty list, which makes the first open
            // of the avatar picker load the avatars.
            lock (btAvatarsList)
            {
                btAvatarsList = new List<ButtonTexture>();
            }
            btSkill = new ButtonTexture("Share\\Button-Light", "Button-Light", Vector2.Zero);
            btSkill.ViewText = "选择";
            btSkill.ViewTextPos = new Vector2(16, 0);
            btSkill.ViewTextColor1 = Color.Black;
            // Opening the skill picker builds one checkbox per skill whose SkillCategory is not 0,
            // using the skill name as the checkbox ID. It replaces any earlier btChecksList.
            btSkill.OnButtonPress += (s, e) =>
            {
                pageid = 1;
                var skillList = GameManager.Session.GameData.SkillList.Where(sk => sk.SkillCategory != 0).ToList();
                btChecksList = new List<ButtonTexture>();
                foreach (var skill in skillList)
                {
                    var btSkillSelect = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
                    btSkillSelect.ID = skill.Name;
                    btSkillSelect.OnButtonPress += (s0, e0) =>
                    {
                        var id = (s0 as ButtonTexture).ID;
                        // Pressing a skill toggles ownership by name. An owned skill is filtered
                        // out of SkillOwnerList. An unowned skill is added only while fewer than 5
                        // are owned and currentGen has an English name. For example, with 5 skills
                        // owned a sixth press does nothing, and pressing an owned skill drops the
                        // count to 4.
                        var lastSkillOwner = currentGenData.SkillOwnerList.FirstOrDefault(so => so.Name == id);
                        if (lastSkillOwner != null)
                        {
                            currentGenData.SkillOwnerList = (currentGenData.SkillOwnerList.Where(so => so.Name != id)).NullToEmptyList();
                        }
                        else
                        {
                            //检查
                            if (currentGenData.SkillOwnerList.Count < 5 && currentGenData != null && currentGenData.General != null && !String.IsNullOrEmpty(currentGen.English))
                            {
                                // The new SkillOwner is tied to the general through
                                // currentGen.English, which is why an empty English name blocks
                                // the add.
                                SkillOwner skillOwner = new SkillOwner(id, currentGen.English);
                                currentGenData.SkillOwnerList.Add(skillOwner);
                            }
                        }
                    };
                    btChecksList.Add(btSkillSelect);
                }
                btSkill.Selected = true;
                // Back press deselects the skill picker and clears events.
                OnBackPress += (s0, e0) =>
                {
                    btSkill.Selected = false;
                    ClearEvent();
                };
            };
            // Up and Down start disabled at fixed positions.
            btUp = new ButtonTexture("Share\\UpAndDown", "Up", new Vector2(510, 434)) { Enable = false };
            btUp.OnButtonPress += (s, e) =>
            {
                // In list-browsing states, Up steps to the previous page and re-pages. These
                // states are the Normal and system-general lists, a relation or city picker under
                // the appearance tab, the avatar picker, the skill picker, and any open treasure
                // slot. In every other case Up is passed to SetBasicUpDown(true). No bound on
                // pageid is applied here.
                if (pageStatus == PageStatus.Normal || pageStatus == PageStatus.SelectSystemGen
                    || (btGenerals.Selected && (tbFather.Selected || tbMother.Selected || tbWife.Selected || tbBrothers.Selected || tbCity.Selected))
                    || btAvatar.Selected || btSkill.Selected || btTreasureList.Any(bt0 => bt0.Selected))
                {
                    pageid--;
                    RePageAvatars();
                    return;
                }
                SetBasicUpDown(true);
            };
            btDown = new ButtonTexture("Share\\UpAndDown", "Down", new Vector2(620, 434)) { Enable = false };
            btDown.OnButtonPress += (s, e) =>
            {
                // Down uses the same state test as Up. It advances pageid by one in list-browsing
                // states, and otherwise calls SetBasicUpDown(false).
                if (pageStatus == PageStatus.Normal || pageStatus == PageStatus.SelectSystemGen
                    || (btGenerals.Selected && (tbFather.Selected || tbMother.Selected || tbWife.Selected || tbBrothers.Selected || tbCity.Selected))
                    || btAvatar.Selected || btSkill.Selected || btTreasureList.Any(bt0 => bt0.Selected))
                {
                    pageid++;
                    RePageAvatars();
                    return;
                }
                SetBasicUpDown(false);
            };
            btMatch = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            // Each stat button toggles its own selection and calls UnCheckShow only when it is
            // about to become selected. It then sets the shared number picker to a 0 to 99 range
            // and loads the current value. This value is read from currentGen for Match, Force,
            // Intellect, Politics, Lead and Charm, and from currentGenData for Health, Fealty,
            // SoldierMorale and Credit.
            btMatch.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
                // The picker was constructed with 98 as its limits. Every stat press overwrites
                // MinNumber, AllowNumber and MaxNumber, so 0 to 99 is the range in use whenever a
                // stat is edited.
                nstNumber.MinNumber = 0;
                nstNumber.AllowNumber = 99;
                nstNumber.MaxNumber = 99;
                nstNumber.NowNumber = currentGen.Match;
            };
            btForce = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btForce.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
                nstNumber.MinNumber = 0;
                nstNumber.AllowNumber = 99;
                nstNumber.MaxNumber = 99;
                nstNumber.NowNumber = currentGen.Force;
            };
            btIntellect = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btIntellect.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
                nstNumber.MinNumber = 0;
                nstNumber.AllowNumber = 99;
                nstNumber.MaxNumber = 99;
                nstNumber.NowNumber = currentGen.Intellect;
            };
            btPolitics = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btPolitics.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
                nstNumber.MinNumber = 0;
                nstNumber.AllowNumber = 99;
                nstNumber.MaxNumber = 99;
                nstNumber.NowNumber = currentGen.Politics;
            };
            btHealth = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btHealth.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
                nstNumber.MinNumber = 0;
                nstNumber.AllowNumber = 99;
                nstNumber.MaxNumber = 99;
                nstNumber.NowNumber = currentGenData.Health;
            };
            btFealty = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btFealty.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
                nstNumber.MinNumber = 0;
                nstNumber.AllowNumber = 99;
                nstNumber.MaxNumber = 99;
                nstNumber.NowNumber = currentGenData.Fealty;
            };
            btSoldierMorale = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btSoldierMorale.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
                nstNumber.MinNumber = 0;
                nstNumber.AllowNumber = 99;
                nstNumber.MaxNumber = 99;
                nstNumber.NowNumber = currentGenData.SoldierMorale;
            };
            btCredit = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btCredit.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
                nstNumber.MinNumber = 0;
                nstNumber.AllowNumber = 99;
                nstNumber.MaxNumber = 99;
                nstNumber.NowNumber = currentGenData.Credit;
            };
            btSoldierNumber = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            // Soldier number only toggles its selection. Unlike the stat buttons, it does not
            // configure nstNumber here.
            btSoldierNumber.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
            };
            btLead = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btLead.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
                nstNumber.MinNumber = 0;
                nstNumber.AllowNumber = 99;
                nstNumber.MaxNumber = 99;
                nstNumber.NowNumber = currentGen.Lead;
            };
            btCharm = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btCharm.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
                nstNumber.MinNumber = 0;
                nstNumber.AllowNumber = 99;
                nstNumber.MaxNumber = 99;
                nstNumber.NowNumber = currentGen.Charm;
            };
            btSpear = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            // The spear, halberd, crossbow, cavalry, water and enginery buttons only toggle
            // selection, using the same UnCheckShow-before-select rule. None of them touches
            // nstNumber here.
            btSpear.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
            };
            btHalberd = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btHalberd.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
            };
            btCrossbow = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btCrossbow.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
            };
            btCavalry = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btCavalry.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
            };
            btWater = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btWater.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
            };
            btEnginery = new ButtonTexture("MainMenu\\TextPlus", "TextPlus", Vector2.Zero);
            btEnginery.OnButtonPress += (s, e) =>
            {
                var bp = s as ButtonTexture;
                if (!bp.Selected) { UnCheckShow(); }
                bp.Selected = !bp.Selected;
            };
            // The four tab buttons (basic, appearance, weapons, biography) act as a group. Each
            // press deselects the other tabs, the treasure slots, the skill picker and the
            // description box, then calls ClearEvent. The basic tab starts selected.
            btBasic = new ButtonTexture("Share\\Button", "Button", new Vector2(127, 148)) { ViewText = "基本资料", ViewTextPos = new Vector2(6, 4), ViewTextColor1 = Color.Black };
            btBasic.Selected = true;
            btBasic.OnButtonPress += (s, e) =>
            {
                btTreasureList.ForEach(bt0 => bt0.Selected = false);
                btWeapon.Selected = btDesc.Selected = btGenerals.Selected = false;
                btBasic.Selected = true;
                btSkill.Selected = false;
                tbDesc.Selected = false;
                ClearEvent();
            };
            // The appearance tab and the biography tab share the position (403, 148).
            btGenerals = new ButtonTexture("Share\\Button", "Button", new Vector2(403, 148)) { ViewText = "出场信息", ViewTextPos = new Vector2(6, 4), ViewTextColor1 = Color.Black };
            btGenerals.OnButtonPress += (s, e) =>
            {
                btTreasureList.ForEach(bt0 => bt0.Selected = false);
                btBasic.Selected = btWeapon.Selected = btDesc.Selected = false;
                btGenerals.Selected = true;
                btSkill.Selected = false;
                tbDesc.Selected = false;
                ClearEvent();
            };
            btWeapon = new ButtonTexture("Share\\Button", "Button", new Vector2(265, 148)) { ViewText = "武器装备", ViewTextPos = new Vector2(6, 4), ViewTextColor1 = Color.Black };
            btWeapon.OnButtonPress += (s, e) =>
            {
                btBasic.Selected = btDesc.Selected = btGenerals.Selected = false;
                btWeapon.Selected = true;
                btSkill.Selected = false;
                btTreasureList.ForEach(bt0 => bt0.Selected = false);
                tbDesc.Selected = false;
                ClearEvent();
            };
            btDesc = new ButtonTexture("Share\\Button", "Button", new Vector2(403, 148)) { ViewText = "人物列传", ViewTextPos = new Vector2(6, 4), ViewTextColor1 = Color.Black };
            // The biography tab is the only tab that also calls UnCheckShow, clearing field
            // selections before it opens.
            btDesc.OnButtonPress += (s, e) =>
            {
                btTreasureList.ForEach(bt0 => bt0.Selected = false);
                UnCheckShow();
                btBasic.Selected = btWeapon.Selected = btGenerals.Selected = false;
                btSkill.Selected = false;
                tbDesc.Selected = false;
                btDesc.Selected = true;
                ClearEvent();
            };
            // Four treasure slots are laid out 136 px apart at backPos + (28 + 136·i, 242). For
            // example, the third slot (Armor) sits at x offset 28 + 272 = 300. Each slot's ID is
            // its TreasureCategory name.
            btTreasureList = new List<ButtonTexture>();
            var bttemp = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder", backPos + new Vector2(28, 242), "");
            bttemp.ID = TreasureCategory.Situp.ToString();
            btTreasureList.Add(bttemp);
            bttemp = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder", backPos + new Vector2(28 + 136, 242), "");
            bttemp.ID = TreasureCategory.Weapon.ToString();
            btTreasureList.Add(bttemp);
            bttemp = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder", backPos + new Vector2(28 + 136 * 2, 242), "");
            bttemp.ID = TreasureCategory.Armor.ToString();
            btTreasureList.Add(bttemp);
            bttemp = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder", backPos + new Vector2(28 + 136 * 3, 242), "");
            bttemp.ID = TreasureCategory.Prop.ToString();
            btTreasureList.Add(bttemp);
            foreach (var treasureButton in btTreasureList)
            {
                // A slot press resets paging, selects the slot, and hooks back press to clear
                // events and deselect all slots. It then rebuilds btChecksList with one checkbox
                // per eligible treasure, using the treasure's English name as the ID.
                treasureButton.OnButtonPress += (s, e) =>
                {
                    pageid = 1;
                    count = 0;
                    (s as ButtonTexture).Selected = true;
                    OnBackPress += (s0, e0) =>
                    {
                        ClearEvent();
                        btTreasureList.ForEach(bt1 => bt1.Selected = false);
                    };
                    // The slot ID was produced by TreasureCategory.ToString, so it parses back to
                    // the same category (case-insensitively).
                    var type = (TreasureCategory)Enum.Parse(typeof(TreasureCategory), (s as ButtonTexture).ID, true);
                    List<Treasure> treasureList = null;
                    // Only treasures with TreasureDegree below 8 are offered. The Prop slot lists
                    // both Prop and Book treasures; every other slot lists only its own category.
                    if (type == TreasureCategory.Prop)
                        treasureList = GameManager.Session.GameData.TreasureList.Where(to => to.TreasureDegree < 8 && (to.TreasureCategory == TreasureCategory.Prop || to.TreasureCategory == TreasureCategory.Book)).ToList();
                    else
                        treasureList = GameManager.Session.GameData.TreasureList.Where(to => to.TreasureDegree < 8 && to.TreasureCategory == type).ToList();
                    btChecksList = new List<ButtonTexture>();
                    foreach (var treasure in treasureList)
                    {
                        var btTreasureSelect = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
                        btTreasureSelect.ID = treasure.English;
                        btTreasureSelect.OnButtonPress += (s0, e0) =>
                        {
                            var id = (s0 as ButtonTexture).ID;
                            // Pressing a treasure toggles ownership by English name. An already
                            // owned treasure is filtered out of TreasureOwnerList whatever its
                            // category.
                            var lastTreasureOwner = currentGenData.TreasureOwnerList.FirstOrDefault(so => so.Name == id);
                            if (lastTreasureOwner != null)
                            {
                                currentGenData.TreasureOwnerList = (currentGenData.TreasureOwnerList.Where(so => so.Name != id)).NullToEmptyList();
                            }
                            else
                            {
                                if (type == TreasureCategory.Prop)
                                {
                                    // Props and books share a limit: the item is added only while
                                    // fewer than 5 Prop or Book treasures are owned. At 5, further
                                    // presses are ignored until one is removed. The picker stays
                                    // open for more choices.
                                    if ((currentGenData.TreasureOwnerList.Where(tr => tr.Treasure.TreasureCategory == TreasureCategory.Prop || tr.Treasure.TreasureCategory == TreasureCategory.Book)).NullToEmptyList().Count < 5)
                                    {
                                        TreasureOwner treasureOwner = new TreasureOwner(id, 1, 0);
                                        currentGenData.TreasureOwnerList.Add(treasureOwner);
                                    }
                                }
                                else
                                {
                                    //只能装备一件
                                    currentGenData.TreasureOwnerList = (currentGenData.TreasureOwnerList.Where(tr => tr.Treasure.TreasureCategory != type)).NullToEmptyList();
                                    // For Situp, Weapon and Armor, any owned treasure of the same
                                    // category is dropped before the new one is added. Then all
                                    // slots are deselected and events cleared, closing the picker.
                                    // For example, choosing armor B while wearing armor A leaves
                                    // only B.
                                    TreasureOwner treasureOwner = new TreasureOwner(id, 1, 0);
                                    currentGenData.TreasureOwnerList.Add(treasureOwner);
                                    btTreasureList.ForEach(bt0 => bt0.Selected = false);
                                    ClearEvent();
                                }
                            }
                        };
                        btChecksList.Add(btTreasureSelect);
                    }
                };
            }
            // Selecting the search box clears the basic-page selections through SetBasicUnSelected
            // before marking itself selected.
            tbSearch = new TextBox(TextBoxStyle.Tiny, "") { TextBoxMode = TextBoxMode.Chinese };
            tbSearch.Text = "";
            tbSearch.OnTextBoxSelected += (s, e) =>
            {
                SetBasicUnSelected();
                tbSearch.Selected = true;
            };
            btSearch = new ButtonTexture("Share\\Button-Light", "Button-Light", Vector2.Zero);
            btSearch.ViewText = "查找";
            btSearch.ViewTextPos = new Vector2(16, 0);
            btSearch.ViewTextColor1 = Color.Black;
            btSearch.OnButtonPress += (s, e) =>
            {
                // Search re-runs SetUpGenerals with the trimmed text from page 1 while browsing
                // system generals. In any other status it filters the open relation picker through
                // SetUpRelation.
                if (pageStatus == PageStatus.SelectSystemGen)
                {
                    pageid = 1;
                    SetUpGenerals(tbSearch.Text.NullToStringTrim());
                }
                else
                {
                    SetUpRelation(tbSearch.Text.NullToStringTrim());
                }
            };
            // The birth, appearance and end boxes are Chinese-mode text boxes filled from
            // currentGen when one exists.
            tbBirth = new TextBox(TextBoxStyle.Plus, "") { TextBoxMode = TextBoxMode.Chinese };
            tbBirth.Text = (currentGen != null ? currentGen.Birth : "");
            tbBirth.OnTextBoxSelected += (s, e) =>
            {
                UnCheckShow();
                tbBirth.Selected = true;
            };
            tbBirth.CheckTextValid += (s, e) => { };
            tbShow = new TextBox(TextBoxStyle.Plus, "") { TextBoxMode = TextBoxMode.Chinese };
            tbShow.Text = (currentGen != null ? currentGen.Show : "");
            tbShow.OnTextBoxSelected += (s, e) =>
            {
                UnCheckShow();
                tbShow.Selected = true;
            };
            tbShow.CheckTextValid += (s, e) => { };
            tbEnd = new TextBox(TextBoxStyle.Plus, "") { TextBoxMode = TextBoxMode.Chinese };
            tbEnd.Text = (currentGen != null ? currentGen.End : "");
            tbEnd.OnTextBoxSelected += (s, e) =>
            {
                UnCheckShow();
                tbEnd.Selected = true;
            };
            tbEnd.CheckTextValid += (s, e) => { };
            // Each relation field (father, mother, wife, brothers) is a button that clears other
            // selections, selects itself, and opens the relation list with an empty filter. The
            // Search button can narrow that list later.
            tbFather = new ButtonTexture("MainMenu\\TextBox-Plus", "TextBox-Plus", Vector2.Zero);
            tbFather.OnButtonPress += (s, e) => { UnCheckShow(); tbFather.Selected = true; SetUpRelation(""); };
            tbMother = new ButtonTexture("MainMenu\\TextBox-Plus", "TextBox-Plus", Vector2.Zero);
            tbMother.OnButtonPress += (s, e) => { UnCheckShow(); tbMother.Selected = true; SetUpRelation(""); };
            tbWife = new ButtonTexture("MainMenu\\TextBox-Plus", "TextBox-Plus", Vector2.Zero);
            tbWife.OnButtonPress += (s, e) => { UnCheckShow(); tbWife.Selected = true; SetUpRelation(""); };
            tbBrothers = new ButtonTexture("MainMenu\\TextBox-Plus", "TextBox-Plus", Vector2.Zero);
            tbBrothers.OnButtonPress += (s, e) => { UnCheckShow(); tbBrothers.Selected = true; SetUpRelation(""); };
            // The city field starts disabled and hidden. When pressed, it opens the city list
            // through SetUpCities, not the relation list.
            tbCity = new ButtonTexture("MainMenu\\TextBox-Plus", "TextBox-Plus", Vector2.Zero); tbCity.Enable = false; tbCity.Visible = false;
            tbCity.OnButtonPress += (s, e) => { UnCheckShow(); tbCity.Selected = true; SetUpCities(); };
            // The biography box takes currentGen.Comment through NullToString, and falls back to
            // empty when there is no current general.
            tbDesc = new TextBox(TextBoxStyle.Desc, (currentGen != null ? currentGen.Comment.NullToString() : "")) { TextBoxMode = TextBoxMode.Chinese };
            // Pressing the biography box deselects the three name boxes.
            tbDesc.OnButtonPress += (s, e) => { tbXing.Selected = tbMing.Selected = tbZi.Selected = false; };

            // The shared number picker is created last among the controls and steps by 1. Its
            // initial 98 limits are replaced by each stat button's 0 to 99 setup.
            nstNumber = new NumericSetTexture(0, 98, 98);
            nstNumber.Unit = 1;

            // Refresh runs only after every control above exists. The base LoadContent call comes
            // after it.
            Refresh();

            base.LoadContent();
        }
    }
}
