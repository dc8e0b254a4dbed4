/*
 * Builds the general-editing screen's avatar picker and keeps a persisted usage count for each
 * uploaded avatar file. It also fills, creates and lays out generals for editing. LoadAvatars
 * rebuilds btAvatarsList and btAvatarDelList either from the session's built-in generals or from
 * user files matching Avatar-*.*, and wires each button to swap currentGen.Avatar through
 * ChangeAvatar. ChangeAvatar moves one count from the old name to the new one in
 * GameManager.Setting.Current.AvatarCount, and every count change saves settings at once. Uploads
 * and deletions pass a SeasonTask that calls LoadAvatars again to the user-file save or delete
 * call, and SetPosition places all controls from a few anchors chosen by the session resolution
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameObjects.GameDataExpand;

namespace SanguoSeason.GameScreens
{
    #region 将领规划
    partial class GeneralGameScreen : MenuBaseScreen
    {
        #region Private
        #region 方法

        #region 头像

        /// <summary>
        /// 加载头像
        /// </summary>
        private void LoadAvatars(bool isSystem)
        {
            // Both lists are emptied before anything is added, so each call rebuilds the picker
            // from scratch: isSystem true lists built-in generals' avatars, false lists the upload
            // button plus user files, each with a delete button.
            lock (btAvatarsList)
            {
                btAvatarsList = SeasonContracts.CommonTools.NullToEmptyList(btAvatarsList);
                btAvatarsList.Clear();
            }
            // btAvatarDelList is rebuilt outside the lock; in system mode it stays empty, while in
            // upload mode it gains one entry for every button added to btAvatarsList.
            btAvatarDelList = SeasonContracts.CommonTools.NullToEmptyList(btAvatarDelList);
            btAvatarDelList.Clear();
            if (isSystem)
            {
                // Built-in avatars offer no delete, so the delete toggle is cleared and hidden.
                btAvatarDel.Selected = false;
                btAvatarDel.Visible = false;
                // Generals are walked from the highest Index down, so higher indexes are added to
                // the picker first.
                foreach (General ge in GameManager.Session.GameData.GeneralList.OrderByDescending(ge => ge.Index))
                {
                    ButtonTexture bt = new ButtonTexture(@"MainMenu\AvatarSelect", "AvatarSelect", Vector2.Zero);
                    // The ID packs sex and English name, e.g. Sex "F" and English "X" give "F-X";
                    // the press handler later takes the part after the dash.
                    bt.ID = ge.Sex + "-" + ge.English;
                    bt.OnButtonPress += (sender, e) =>
                    {
                        string originAvatar = currentGen.Avatar;
                        // Split('-')[1] is the segment between the first and second dash, so "F-X"
                        // yields "X", which becomes the general's avatar name.
                        string newAvatar = bt.ID.Split('-')[1];
                        // Counts are adjusted before the avatar is assigned, because ChangeAvatar
                        // needs the old name still on hand to compare with the new one.
                        ChangeAvatar(originAvatar, newAvatar, false);
                        currentGen.Avatar = newAvatar;
                        btAvatar.Selected = false;
                        ClearEventBase();
                    };
                    lock (btAvatarsList)
                    {
                        btAvatarsList.Add(bt);
                    }
                }
            }
            else
            {
                btAvatarDel.Visible = true;
                //上传
                ButtonTexture bt = new ButtonTexture(@"MainMenu\AvatarSelect", "AvatarSelect", Vector2.Zero);
                // The first button in upload mode is the add-photo entry; pressing it opens a
                // ChoosePhotoPanel held in choosePhoto until the choice finishes.
                bt.ID = "AvatarPlus";
                bt.OnButtonPress += (sender, e) =>
                {
                    choosePhoto = new ChoosePhotoPanel();
                    choosePhoto.OnChooseFinished += (sender0, e0) =>
                    {
                        // A null croppedBytes means no image came back, so nothing is saved and
                        // only the panel reference is dropped below.
                        if (choosePhoto.croppedBytes != null)
                        {
                            string extension = choosePhoto.extension;
                            byte[] photoBytes = choosePhoto.croppedBytes;
                            string newAvatar = "";
                            string originAvatar = "";
                            // The file name is "Avatar-M-" or "Avatar-F-" by the male toggle, plus
                            // a new time-based id and the chosen extension; the Avatar prefix
                            // makes it match the Avatar-*.* listing and the counter's Contains
                            // check.
                            if (btMale.Selected)
                                newAvatar = "Avatar-M-" + GameManager.Session.CreateNewTimeGuidID() + extension;
                            else newAvatar = "Avatar-F-" + GameManager.Session.CreateNewTimeGuidID() + extension;
                            // The general update is wrapped in a SeasonTask handed to SaveUserFile
                            // with the bytes instead of running here, so the avatar switch, picker
                            // reload and summary writes go with the file save.
                            SeasonTask cTask = new SeasonTask(() =>
                                {
                                    // Only an earlier upload (name starting with Avatar) is passed
                                    // as the old name; for "Custom" or a built-in name
                                    // originAvatar stays empty, so ChangeAvatar only increments
                                    // the new file.
                                    if (!string.IsNullOrEmpty(currentGen.Avatar) && currentGen.Avatar.StartsWith("Avatar"))
                                    {
                                        originAvatar = currentGen.Avatar;
                                    }
                                    ChangeAvatar(originAvatar, newAvatar, false);
                                    currentGen.Avatar = newAvatar;
                                    // Reloading makes the newly saved file appear as a button in
                                    // the picker.
                                    LoadAvatars(isSystem);
                                    // The local summary entry with the same English name gets the
                                    // new avatar; if none matches, only the clearing, saving and
                                    // cloud-status reset below run.
                                    SeasonContracts.GeneralDataLite glite = GameManager.SummaryManager.LocalSummary.GeneralList.FirstOrDefault(ge => ge.English == currentGen.English);
                                    if (glite != null) glite.Avatar = currentGen.Avatar;
                                    GameManager.SummaryManager.ClearLocalAvatars();
                                    GameManager.SummaryManager.SaveLocalSummary();
                                    GameManager.SummaryManager.InitCloudStatus(false);
                                });
                            SeasonBase.Current.SaveUserFile(newAvatar, photoBytes,cTask);
                        }
                        // Runs whether or not a photo was chosen, releasing the panel.
                        this.choosePhoto = null;
                    };
                };
                lock (btAvatarsList)
                {
                    btAvatarsList.Add(bt);
                }
                // A hidden delete button carrying the add button's ID keeps both lists the same
                // length, so index i in btAvatarDelList lines up with index i in btAvatarsList.
                ButtonTexture btDel = new ButtonTexture(@"MainMenu\Del", "Del", Vector2.Zero);
                btDel.ID = "AvatarPlus";
                btDel.Visible = false;
                btAvatarDelList.Add(btDel);

                // User files go through NullToEmptyArray, so a null listing simply yields no
                // buttons; the names are reversed before buttons are made.
                foreach (string avatar in SeasonContracts.CommonTools.NullToEmptyArray(SeasonBase.Current.GetUserFileNames("Avatar-*.*")).Reverse())
                {
                    ButtonTexture bti = new ButtonTexture(@"MainMenu\AvatarSelect", "AvatarSelect", Vector2.Zero);
                    bti.ID = avatar;
                    bti.OnButtonPress += (sender, e) =>
                    {
                        string originAvatar = currentGen.Avatar;
                        // The ID read from the sender is the file name returned by
                        // GetUserFileNames.
                        string currentAvatar = ((ButtonTexture)sender).ID;
                        ChangeAvatar(originAvatar,currentAvatar, false);
                        currentGen.Avatar = ((ButtonTexture)sender).ID;
                        btAvatar.Selected = false;
                        ClearEventBase();
                    };
                    lock (btAvatarsList)
                    {
                        btAvatarsList.Add(bti);
                    }
                    ButtonTexture btDeli = new ButtonTexture(@"MainMenu\Del", "Del", Vector2.Zero);
                    btDeli.ID = avatar;
                    btDeli.OnButtonPress += (sender, e) =>
                    {
                        string id = ((ButtonTexture)sender).ID;
                        // The stored count decides the path: a file still used by at least one
                        // general needs confirmation in a popup, while a count of 0 deletes at
                        // once; both delete calls carry a task that rebuilds the picker.
                        int count = GetAvatarCount(id);
                        if (count > 0)
                        {
                            string[] InfoTexts = null;
                            string[] buttonTexts = null;
                            string tip = string.Format("主公，此头像尚有{0}位将军正在使用，是否确定删除？", count);
                            InfoTexts = new string[1] { tip };
                            buttonTexts = new string[2] { "确定删除", "取消返回" };
                            PopUpPanel pnl = new PopUpPanel(GameManager.ShowScenePicType.ShouJiangLaiBao, InfoTexts, new string[] { "Navy Commander" }, null, buttonTexts);
                            // Only acceptance deletes; cancelling does nothing, and generals whose
                            // Avatar names the file are not changed by this code either way.
                            pnl.Accepted += (sender0, e0) =>
                            {
                                SeasonTask cTask = new SeasonTask(() =>
                                    {
                                        LoadAvatars(isSystem);
                                    });
                                SeasonBase.Current.DelUserFiles(new string[] { id },cTask);
                            };
                            pnl.Cancelled += (sender0, e0) =>
                                {
                                };
                            PopUpPanel = pnl;
                        }
                        else
                        {
                            SeasonTask cTask = new SeasonTask(() =>
                            {
                                LoadAvatars(isSystem);
                            });
                            SeasonBase.Current.DelUserFiles(new string[] { id },cTask);
                        }
                        
                    };
                    btAvatarDelList.Add(btDeli);
                }
            }
        }

        /// <summary>
        /// Moves one use from originAvatar to newAvatar. Only names containing "Avatar" are
        /// counted, so "Custom", empty strings and built-in names without that text are ignored,
        /// and equal names change nothing. With delOrigin true the old entry is removed from the
        /// table after the swap.
        /// </summary>
        private void ChangeAvatar(string originAvatar, string newAvatar, bool delOrigin)
        {
            if (originAvatar != newAvatar)
            {
                if (!string.IsNullOrEmpty(originAvatar) && originAvatar.Contains("Avatar"))
                {
                    ReduceAvatarCount(originAvatar);
                }
                if (!string.IsNullOrEmpty(newAvatar) && newAvatar.Contains("Avatar"))
                {
                    AddAvatarCount(newAvatar);
                }
            }

            if (delOrigin)
            {
                RemoveAvatarCount(originAvatar);
            }
        }

        /// <summary>
        /// Returns 0 for a name that has never been counted.
        /// </summary>
        private int GetAvatarCount(string avatar)
        {
            int[] avatarCounts = GetAvatarCounts(new string[] { avatar });
            if (avatarCounts != null && avatarCounts.Length > 0) return avatarCounts[0];
            else return 0;
        }

        /// <summary>
        /// Returns null for null or empty input, otherwise one count per name in the same order
        /// with 0 for missing keys; e.g. {"a","b"} with only a→2 stored gives {2,0}. A null table
        /// is created first.
        /// </summary>
        private int[] GetAvatarCounts(string[] avas)
        {
            if (avas == null || avas.Length == 0)
                return null;
            List<int> rlist = new List<int>();
            if (GameManager.Setting.Current.AvatarCount == null)
            {
                GameManager.Setting.Current.AvatarCount = new Dictionary<string, int>();
            }
            foreach (string ava in avas)
            {
                if (GameManager.Setting.Current.AvatarCount.ContainsKey(ava))
                {
                    int c = GameManager.Setting.Current.AvatarCount[ava];
                    rlist.Add(c);
                }
                else
                {
                    rlist.Add(0);
                }
            }
            return rlist.ToArray();
        }

        /// <summary>
        /// A first use adds the key with 1 and later uses add one; settings are saved on every
        /// call.
        /// </summary>
        private void AddAvatarCount(string avatar)
        {
            if (GameManager.Setting.Current.AvatarCount == null)
            {
                GameManager.Setting.Current.AvatarCount = new Dictionary<string, int>();
            }
            if (!GameManager.Setting.Current.AvatarCount.ContainsKey(avatar))
            {
                GameManager.Setting.Current.AvatarCount.Add(avatar, 1);
            }
            else
            {
                int c = GameManager.Setting.Current.AvatarCount[avatar];
                GameManager.Setting.Current.AvatarCount[avatar] = c + 1;
            }
            GameManager.Setting.Save();
        }

        private void ReduceAvatarCount(string avatar)
        {
            if (GameManager.Setting.Current.AvatarCount == null)
            {
                GameManager.Setting.Current.AvatarCount = new Dictionary<string, int>();
            }
            if (GameManager.Setting.Current.AvatarCount.ContainsKey(avatar))
            {
                int c = GameManager.Setting.Current.AvatarCount[avatar];
                // Clamps so a count never goes below zero: 3 becomes 2, while 1 or 0 both become
                // 0. Unknown names are not added.
                if (c <= 1) c = 1;
                GameManager.Setting.Current.AvatarCount[avatar] = c - 1;
            }
            GameManager.Setting.Save();
        }

        /// <summary>
        /// Drops the key instead of decrementing; settings are saved even when the key was absent.
        /// </summary>
        private void RemoveAvatarCount(string avatar)
        {
            if (GameManager.Setting.Current.AvatarCount == null)
            {
                GameManager.Setting.Current.AvatarCount = new Dictionary<string, int>();
            }
            if (GameManager.Setting.Current.AvatarCount.ContainsKey(avatar))
            {
                GameManager.Setting.Current.AvatarCount.Remove(avatar);
            }
            GameManager.Setting.Save();
        }

        #endregion

        /// <summary>
        /// 显示武将信息
        /// </summary>
        private void InitValue()
        {
            // Selections are cleared and the basic tab marked before the fields are filled.
            SetUnSelected(null);
            UnCheckShow();
            btGenerals.Enable = true;
            btBasic.Selected = true;
            // Each text box gets both Text and ViewText; with no current general every field is
            // blank.
            tbXing.Text = tbXing.ViewText =  (currentGen != null ? currentGen.SurName : "");
            tbMing.Text = tbMing.ViewText = (currentGen != null ? currentGen.FirstName : "");
            tbZi.Text = tbZi.ViewText = (currentGen != null ? currentGen.NameStyle : "");
            tbDesc.Text = tbDesc.ViewText = (currentGen != null ? currentGen.Comment : "");
            // A general with no avatar shows as "Custom", the same name new generals get; with no
            // general the ID is empty.
            btAvatar.ID = (currentGen!=null ? (currentGen.Avatar ?? "Custom") : "");
            tbBirth.Text = currentGen != null ? currentGen.Birth : "";
            tbShow.Text = (currentGen != null ? currentGen.Show : "");
            tbEnd.Text = currentGen != null ? currentGen.End : "";
        }

        /// <summary>
        /// 新建武将
        /// </summary>
        /// <returns></returns>
        private General CreateNewGeneral()
        {
            // Defaults for a blank general. English is "Custom-" plus a new time-based id, so each
            // creation gets a distinct key, and Avatar "Custom" is never counted by ChangeAvatar
            // since it lacks "Avatar".
            return new General()
            {
                Index = GameManager.Session.CreateNewGeneralIndex(),
                English = "Custom-" + GameManager.Session.CreateNewTimeGuidID(),
                SurName = "",
                FirstName = "",
                NameStyle = "",
                Force = 70,
                Intellect = 70,
                Politics = 70,
                AtCity = "",
                Lead = 75,
                Charm = 75,
                Sex = "M",
                Birth = "180",
                Show = "201",
                End = "250",
                Comment = "",
                Avatar = "Custom",
                StartYear = 201,
                StartMonth = 9
            };
        }

        private General CreateNewGeneral(General gen)
        {
            return gen.Clone();
        }

        /// <summary>
        /// 新建武将模板文件
        /// </summary>
        /// <returns></returns>
        private GeneralData CreateNewGeneralData(General general)
        {
            // Wraps a general in default game data with fixed stats, footman soldiers, General
            // degree and empty skill and treasure lists; Index and Name come from the general.
            GeneralData gd = new GeneralData()
            {
                Index = general.Index,
                Name = general.English,
                Health = 70,
                Fealty = 70,
                SoldierMorale = 70,
                Credit = 0,
                SoldierNumber = 100,
                SoldierType = SoldierType.FootMan,
                Emperor = "",
                Degree = DegreeType.General.ToString(),
                SkillOwnerList = new List<SkillOwner>(),
                TreasureOwnerList = new List<TreasureOwner>(),
                General = general
            };
            // Relations come from the general's text fields, each with this general's English name
            // as General1; an empty field adds nothing.
            gd.GeneralRelationList = new List<GeneralRelation>();
            if (! string.IsNullOrEmpty( general.Father))
            {
                GeneralRelation gr = new GeneralRelation()
                {
                    RelationType = GeneralRelationType.Father,
                    General1=general.English,
                    General2=general.Father
                };
                gd.GeneralRelationList.Add(gr);
            }
            if (!string.IsNullOrEmpty(general.Mother))
            {
                GeneralRelation gr = new GeneralRelation()
                {
                    RelationType = GeneralRelationType.Mother,
                    General1 = general.English,
                    General2 = general.Mother
                };
                gd.GeneralRelationList.Add(gr);
            }
            if (!string.IsNullOrEmpty(general.Wife))
            {
                GeneralRelation gr = new GeneralRelation()
                {
                    RelationType = general.Sex == "M" ? GeneralRelationType.Husband : GeneralRelationType.Wife,
                    General1 = general.English,
                    General2 = general.Wife
                };
                gd.GeneralRelationList.Add(gr);
            }
            if (!string.IsNullOrEmpty(general.Brothers))
            {
                // Brothers is a comma list; each entry returned by RemoveEmptyEntryAndTrim becomes
                // its own BrotherOrSister relation.
                string[] brothers = SeasonContracts.CommonTools.RemoveEmptyEntryAndTrim(general.Brothers.Split(','));
                foreach (string broth in brothers)
                {
                    GeneralRelation gr = new GeneralRelation()
                    {
                        RelationType = GeneralRelationType.BrotherOrSister,
                        General1 = general.English,
                        General2 =broth
                    };
                    gd.GeneralRelationList.Add(gr);
                }
            }
            return gd;
        }

        private void SetBasicUnSelected()
        {
            btMatch.Selected = false;
            btForce.Selected = false;
            btIntellect.Selected = false;
            btPolitics.Selected = false;

            btHealth.Selected = false;
            btFealty.Selected = false;
            btSoldierMorale.Selected = false;
            btCredit.Selected = false;
            btSoldierNumber.Selected = false;
            btAvatar.Selected = false;

            btLead.Selected = false;
            btCharm.Selected = false;
            btSpear.Selected = false;
            btHalberd.Selected = false;
            btCrossbow.Selected = false;
            btCavalry.Selected = false;
            btWater.Selected = false;
            btEnginery.Selected = false;


            tbXing.Selected = false;
            tbMing.Selected = false;
            tbDesc.Selected = false;
            tbSearch.Selected = false;
        }

        /// <summary>
        /// Tabs and treasure buttons are cleared before sender is read, so a tab passed as sender
        /// flips from false to true and ends up the only selected tab, while any other button just
        /// has its state inverted.
        /// </summary>
        private void SetUnSelected(object sender)
        {
            btTreasureList.ForEach(bt => bt.Selected = false);
            btBasic.Selected = btWeapon.Selected = btDesc.Selected = btGenerals.Selected = false;
            if (sender != null)
            {
                //断掉事件流
                bool oldValue = ((ButtonTexture)sender).Selected;
                ((ButtonTexture)sender).Selected = !oldValue;
            }
        }
        #endregion
        #endregion
        #region Public
        /// <summary>
        /// Most positions are offsets from btBasic, posXing, btForce and backPos, so moving an
        /// anchor moves its group. Resolutions are matched as exact strings; any unmatched value
        /// takes the large layout.
        /// </summary>
        public override void SetPosition()
        {
            btAvatar.Position = new Vector2(68, 100);
            posXing = new Vector2(10, 220);
            btBasic.Position = new Vector2(230, 100);

            backPos = new Vector2(210, -50);
            Position = Vector2.Zero;

            Vector2 tempPos = Vector2.Zero;
            if (GameManager.Session.Resolution == "800*480")
            {
                btUp.Position = new Vector2(510, 434);
                btDown.Position = new Vector2(620, 434);

                tempPos = new Vector2(28, 435);
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                // 960*640 and 1136*640 apply the same (20,53) shift to the paging buttons and
                // tempPos.
                Vector2 v = new Vector2(20, 53);
                btUp.Position = new Vector2(510, 434) + v;
                btDown.Position = new Vector2(620, 434) + v;

                tempPos = new Vector2(28, 435) + v;
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                Vector2 v = new Vector2(20, 53);
                btUp.Position = new Vector2(510, 434) + v;
                btDown.Position = new Vector2(620, 434) + v;

                tempPos = new Vector2(28, 435) + v;
            }
            else
            {
                // 1280*720 1920*1080 2048*1536
                btUp.Position = new Vector2(510, 434) + new Vector2(60, 285) ;
                btDown.Position = new Vector2(620, 434) + new Vector2(60, 285) ;

                // The large layout moves the avatar, tab and name anchors and backPos by
                // (100,100); e.g. btBasic (230,100) becomes (330,200), and everything placed from
                // it follows.
                btAvatar.Position = new Vector2(168, 200);
                btBasic.Position = new Vector2(330, 200);
                posXing = new Vector2(110, 320);

                backPos = new Vector2(310, 50);
                Position = Vector2.Zero;

                tempPos = new Vector2(28, 715);
            }
            // Everything below reads the anchors set by the resolution branch, so it must stay
            // after it.
            btSystemGeneral.Position = btBasic.Position + new Vector2(300, 0);
            btManualGeneral.Position = btBasic.Position + new Vector2(400, 0);
            tbXing.Position = posXing + new Vector2(55, 0);
            tbMing.Position = posXing + new Vector2(55, 40);
            tbZi.Position = posXing + new Vector2(55, 80);
            btMale.Position = posXing + new Vector2(60, 116);
            btFemale.Position = posXing + new Vector2(130, 116);

            btMatch.Position = btBasic.Position + new Vector2(70, 50);
            btPolitics.Position = btBasic.Position + new Vector2(190, 50);
            btLead.Position = btBasic.Position + new Vector2(310, 50);

            btForce.Position = btBasic.Position + new Vector2(70, 93);
            // Attribute buttons form a grid from btForce with columns 120 apart and rows at
            // vertical offsets 0, 43, 88 and 133.
            btIntellect.Position = btForce.Position + new Vector2(120, 0);
            btCharm.Position = btForce.Position + new Vector2(240, 0);
            btCredit.Position = btForce.Position + new Vector2(360, 0);

            btFealty.Position = btForce.Position + new Vector2(0, 43);
            btSoldierMorale.Position = btForce.Position + new Vector2(120, 43);
            btHealth.Position = btForce.Position + new Vector2(240, 43);
            btSoldierNumber.Position = btForce.Position + new Vector2(360, 43);

            btSpear.Position = btForce.Position + new Vector2(0, 88);
            btHalberd.Position = btForce.Position + new Vector2(120, 88);
            btCrossbow.Position = btForce.Position + new Vector2(240, 88);
            btCavalry.Position = btForce.Position + new Vector2(360, 88);

            btWater.Position = btForce.Position + new Vector2(0, 133);
            btEnginery.Position = btForce.Position + new Vector2(120, 133);

            btSkill.Position = backPos + new Vector2(432, 433);
            tbSearch.Position = btBasic.Position + new Vector2(328, 5);
            btSearch.Position = tbSearch.Position + new Vector2(120, 0);

            // Date and relation boxes are offsets from backPos; e.g. at 800*480 tbBirth is
            // (210,-50)+(32,187)+(60,0)+(-2,3) = (300,140).
            tbBirth.Position = backPos + new Vector2(32, 187) + new Vector2(60, 0) + new Vector2(-2, 3);
            tbShow.Position = backPos + new Vector2(202, 187) + new Vector2(60, 0) + new Vector2(-2, 3);
            tbEnd.Position = backPos + new Vector2(372, 187) + new Vector2(60, 0) + new Vector2(-2, 3);
            tbFather.Position = backPos + new Vector2(32, 230) + new Vector2(60, 0) + new Vector2(-2, 5);
            tbMother.Position = backPos + new Vector2(202, 230) + new Vector2(60, 0) + new Vector2(-2, 5);
            tbWife.Position = backPos + new Vector2(372, 230) + new Vector2(60, 0) + new Vector2(-2, 5);
            tbBrothers.Position = backPos + new Vector2(32, 275) + new Vector2(60, 0) + new Vector2(-2, 10);
            tbCity.Position = backPos + new Vector2(202, 275) + new Vector2(60, 0) + new Vector2(-2, 10);

            btGenerals.Position = btBasic.Position + new Vector2(138, 0);
            btWeapon.Position = btBasic.Position + new Vector2(276, 0);
            btDesc.Position = btBasic.Position + new Vector2(414, 0);
            // Treasure buttons are shifted by backPos from their current position rather than set
            // absolutely.
            btTreasureList.ForEach(bt => bt.Position = bt.Position + backPos);
            tbDesc.Position = btBasic.Position + new Vector2(0, 45);

            // The avatar source toggles reuse the 300 and 400 offsets of the system and manual
            // general buttons, with the delete toggle at 500.
            btAvatarsSystem.Position = btBasic.Position + new Vector2(300, 0);
            btAvatarsUpload.Position = btBasic.Position + new Vector2(400, 0);
            btAvatarDel.Position = btBasic.Position + new Vector2(500, 0);

            base.SetPosition();

            // btAdd and btDel come from tempPos; e.g. at 800*480 tempPos (28,435) gives btAdd
            // (198,440) and btDel (358,440).
            btAdd.Position = tempPos + new Vector2(170, 5);
            btDel.Position = tempPos + new Vector2(330, 5);

            // nstNumber is placed from btDel, so it must follow btDel's assignment; at 800*480 it
            // lands at (468,437).
            nstNumber.SetPositions(btDel.Position + new Vector2(110, 3-6));
        }
        #endregion
    }
    #endregion
}
