/*
 * Runs the per-frame input and state logic of the battle screen's modes: a photo chooser, pop-ups,
 * a cloud sync panel, the scenario market (list, detail, publish list, publish form), battle
 * selection, and the view for creating, editing or viewing one battle. Update sends input to the
 * first matching mode only, recomputes that mode's Enable, Visible and label values, then sets the
 * header title from the same mode flags. ProcessMarketSelectList builds the market buttons once
 * from serverMarket. Their press handlers either fill the publish form or call OpenMarketOne,
 * whose background tasks fetch a picture and a detail record and report through ready flags.
 * CheckBattlePicSame decides whether the local picture still matches the server copy, which the
 * publish form uses to gate its upload button.
 */
namespace SanguoSeason.GameScreens
{
    using Microsoft.Xna.Framework;
    using SanguoSeason.GameManager;
    using SanguoSeason.GameObjects;
    using SanguoSeason.GameObjects.GameData;
    using SanguoSeason.GameObjects.GameDataExpand;
    using SanguoSeason.GamePanels;
    using SanguoSeason.GamePanels.ContentPanels;
    using SanguoSeason.Tools;
    using SeasonContracts;
    using SeasonContracts.Service;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal partial class BattleGameScreen : MenuBaseScreen
    {
        /// <summary>
        /// Returns early from several places (pre-update, photo chooser, pop-up, cloud sync panel).
        /// In those cases neither the title nor base.Update is run for that frame.
        /// </summary>
        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // When UpdatePre reports true, the whole frame is skipped, including base.Update.
            if (this.UpdatePre(gameTime)) return;

            SummaryManager.ProcessCloudStatus();

            // An open photo chooser takes all input and ends the frame before the mode handling
            // and base.Update.
            if (this.choosePhoto != null)
            {
                this.choosePhoto.Update(Vector2.Zero, gameTime);
                return;
            }

            // The market modes show the silver display and hide the cloud one. Elsewhere the cloud
            // display is switched on, except for the "CreatorsSeason" product, where ViewCloud is
            // left as it was.
            if (this.marketList || this.marketEdit || this.marketOne || this.marketPublish)
            {
                this.ViewSilver = true;
                this.ViewCloud = false;
            }
            else
            {
                this.ViewSilver = false;
                if (SeasonBase.Product != "CreatorsSeason") this.ViewCloud = true;
            }

            // Input is handled only once EntryTime exceeds 0.5. The title code below still runs
            // before that point.
            if (this.EntryTime > 0.5f)
            {
                // The pop-up and then the cloud sync panel are modal. Whichever is open gets the
                // update and ends the frame.
                if (this.PopUpPanel != null)
                {
                    this.PopUpPanel.Update(Vector2.Zero, gameTime);
                    return;
                }

                if (this.cloudSyncPanel != null)
                {
                    this.cloudSyncPanel.Update(Vector2.Zero, gameTime);
                    return;
                }

                // In the market list, pages are numbered from 1. With pageIndex 1 and pageCount 3,
                // Pre is disabled and Next enabled. With a single page, both are disabled.
                if (this.marketList)
                {
                    this.btMarketNew.Update();
                    this.btMarketHot.Update();
                    this.btMarketFree.Update();

                    this.btMarketPublish.Visible = true;
                    this.btMarketPublish.Update();

                    this.tbSearch.Update(gameTime);
                    this.tbSearch.HandleInput(gameTime);
                    this.btSearch.Update();

                    // Called every frame, but it only builds the button list while
                    // btMarketSelectList is still null.
                    this.ProcessMarketSelectList();

                    if (this.btMarketSelectListPaged != null)
                    {
                        this.btMarketSelectListPaged.ForEach(bt =>
                        {
                            bt.Update();
                        });
                    }

                    this.btPre.Update();
                    this.btNext.Update();
                    this.btPre.Enable = this.pageIndex > 1;
                    this.btNext.Enable = this.pageIndex < this.pageCount;
                }
                else if (this.marketOne)
                {
                    // The detail view keeps the delete button hidden. btOnePlus.Visible chooses
                    // between the full detail controls and the close-only state.
                    this.btMarketDel.Visible = false;
                    if (this.btOnePlus.Visible)
                    {
                        this.btOnePlus.Update();

                        this.btMarketBasic.Update();
                        this.btMarketArea.Update();
                        this.btMarketGenerals.Update();
                        this.btMarketComments.Update();

                        // Finds a downloaded local copy whose English matches the server's with
                        // "-Market" removed, skipping entries whose data file is marked deleted.
                        // That result decides between update, download and buy.
                        this.battleGameDataExpandLite = SummaryManager.LocalSummary.DownBattleList.FirstOrDefault(ex => ex.English == this.serverExpandLite.English.Replace("-Market", "") && ex.DataFileLite.Action != DataAction.Del);
                        if (this.battleGameDataExpandLite != null)
                        {
                            this.btMarketDown.ViewText = "更新";
                            // The versions are compared as strings. Local "0.1" against server
                            // "0.2" enables the update button; equal strings disable it.
                            if (this.battleGameDataExpandLite.Version == this.serverExpandLite.Version)
                            {
                                this.btMarketDown.Enable = false;
                            }
                            else
                            {
                                this.btMarketDown.Enable = true;
                            }
                        }
                        else
                        {
                            // The download label is used when the entry has no Money value, or
                            // when the logged-in user's Products string contains the entry's
                            // English. Otherwise the buy label is shown. Either way the button
                            // stays enabled.
                            if (string.IsNullOrEmpty(this.serverExpandLite.Money) || (Session.GameUser != null && !string.IsNullOrEmpty(Session.GameUser.Products) && Session.GameUser.Products.Contains(this.serverExpandLite.English)))
                            {
                                this.btMarketDown.ViewText = "下载";
                            }
                            else
                            {
                                this.btMarketDown.ViewText = "购买";
                            }
                            this.btMarketDown.Enable = true;
                        }

                        // Paging applies only to the generals and comments tabs, using the shared
                        // pageIndex and pageCount.
                        if (this.btMarketGenerals.Selected || this.btMarketComments.Selected)
                        {
                            this.btPre.Update();
                            this.btNext.Update();
                            this.btPre.Enable = this.pageIndex > 1;
                            this.btNext.Enable = this.pageIndex < this.pageCount;

                            if (this.btMarketComments.Selected)
                            {
                                // The comment box has three states. A missing or incomplete login
                                // disables it and stores the login prompt. The "Loading" marker
                                // disables it without changing the message. Otherwise it is
                                // enabled and only the login prompt is cleared, so any other
                                // message stays.
                                if (Session.GameUser == null || !Session.GameUser.HasUserInfo(true))
                                {
                                    this.tbMarketAddComment.Enable = false;
                                    this.btMarketAddComment.Enable = false;
                                    this.addCommentMes = "请先登陆再评论。";
                                }
                                else if (this.addCommentMes == "Loading")
                                {
                                    this.tbMarketAddComment.Enable = false;
                                    this.btMarketAddComment.Enable = false;
                                }
                                else
                                {
                                    if (this.addCommentMes == "请先登陆再评论。")
                                    {
                                        this.addCommentMes = "";
                                    }
                                    this.tbMarketAddComment.Enable = true;
                                    this.btMarketAddComment.Enable = true;
                                }
                                this.tbMarketAddComment.HandleInput(gameTime);
                                this.tbMarketAddComment.Update(gameTime);
                                this.btMarketAddComment.Update();
                            }
                        }

                        this.btMarketDown.Update();
                        this.btMarketDel.Update();
                    }
                    else
                    {
                        this.btClose.Update();
                    }
                }
                else if (this.marketPublish)
                {
                    // The publish list reuses the same lazy builder. btCreateDownListPaged is
                    // iterated without a null check, so it must exist whenever marketPublish is
                    // set.
                    this.ProcessMarketSelectList();

                    this.btCreateDownListPaged.ForEach(bt =>
                    {
                        bt.Update();
                    });

                    this.btPre.Update();
                    this.btNext.Update();
                    this.btPre.Enable = this.pageIndex > 1;
                    this.btNext.Enable = this.pageIndex < this.pageCount;
                }
                else if (this.marketEdit)
                {
                    // The publish form: text boxes take input first, then the Upload, Delete and
                    // Public controls are configured for one of three cases.
                    this.tbMoney.HandleInput(gameTime);
                    this.tbMoney.Update(gameTime);
                    this.tbVersion.HandleInput(gameTime);
                    this.tbVersion.Update(gameTime);

                    // Upload starts each frame enabled, and each case below narrows it.
                    this.btMarketUpload.Enable = true;

                    // Without a complete login, Upload turns into the login button. The fields are
                    // locked, and Delete is shown but disabled.
                    if (Session.GameUser == null || !Session.GameUser.HasUserInfo(true))
                    {
                        this.btMarketUpload.ViewText = "登陆";
                        this.btMarketUpload.Enable = true;
                        this.tbMoney.Enable = this.tbVersion.Enable = this.btMarketPublic.Enable = false;
                        this.btMarketDel.Enable = false;
                        this.btMarketDel.Visible = true;
                    }
                    else if (this.serverExpandLite == null)
                    {
                        this.btMarketDel.Enable = false;
                        this.btMarketUpload.ViewText = "上传";
                        this.tbMoney.Enable = this.tbVersion.Enable = this.btMarketPublic.Enable = true;
                    }
                    else
                    {
                        this.btMarketDel.Enable = true;
                        this.btMarketDel.Visible = true;
                        this.btMarketUpload.ViewText = "更新";
                        // For a scenario already on the server, the local created copy is found by
                        // the server English with "Market-" removed.
                        var newEx = SummaryManager.LocalSummary.CreateBattleList.FirstOrDefault(ba => ba.English == this.serverExpandLite.English.Replace("Market-", ""));
                        this.tbMoney.Enable = this.tbVersion.Enable = this.btMarketPublic.Enable = true;
                        // Upload stays disabled until something differs from the server record:
                        // trimmed version, trimmed money, picture suffix or public flag. For
                        // example, if the server has Version "1.0" and the box reads "1.1", Upload
                        // is enabled. With no local copy, the fields are locked too.
                        if (newEx == null || (CommonTools.NullToStringTrim(this.tbVersion.Text) == this.serverExpandLite.Version && CommonTools.NullToStringTrim(this.tbMoney.Text) == this.serverExpandLite.Money && this.CheckBattlePicSame(newEx.Picture, this.serverExpandLite.Picture) && this.btMarketPublic.Selected == (this.serverExpandLite.Status == DataStatus.Open ? true : false)))
                        {
                            this.btMarketUpload.Enable = false;
                            if (newEx == null)
                            {
                                this.tbMoney.Enable = this.tbVersion.Enable = this.btMarketPublic.Enable = false;
                            }
                        }
                        else
                        {
                            this.btMarketUpload.Enable = true;
                        }
                    }

                    // The Public, Upload and Delete buttons are updated only after their state for
                    // this frame has been set.
                    this.btMarketPublic.Update();

                    this.btMarketUpload.Update();
                    this.btMarketDel.Update();
                }
                else if (this.battleSelect)
                {
                    // Resetting avatarTime here makes the avatar fade-in start from zero the next
                    // time a battle view opens.
                    this.avatarTime = 0;
                    // Three tabs select which paged list is active: official battles, the user's
                    // own (btOwn), or downloaded ones (the remaining case).
                    if (this.btOfficial.Selected)
                    {
                        this.btBattleSelectListPaged.ForEach(bt =>
                        {
                            bt.Update();
                            // An official battle is usable when it has no Package, or when in-app
                            // payment reports that the package is owned. A locked battle is
                            // disabled but still raises events when pressed. Enable is set after
                            // bt.Update, so that Update sees the previous frame's value.
                            var battle = Session.GameData.BattleList.FirstOrDefault(ba => ba.English == bt.ID);
                            if (battle != null)
                            {
                                GamePay pay = null;
                                if (string.IsNullOrEmpty(battle.Package) || InAppPaymentBase.Current.ContainProduct(battle.Package, out pay))
                                {
                                    bt.Enable = true;
                                }
                                else
                                {
                                    bt.Enable = false;
                                    bt.FireEventWhenUnEnable = true;
                                }
                            }
                        });
                    }
                    else if (this.btOwn.Selected)
                    {
                        this.btCreateSelectListPaged.ForEach(bt =>
                        {
                            bt.Update();
                        });
                    }
                    else
                    {
                        this.btDownSelectListPaged.ForEach(bt =>
                        {
                            bt.Update();
                        });
                    }

                    // Start is never usable from the selection list; a battle has to be opened
                    // first.
                    this.btStart.Enable = false;
                    this.btCreate.Update();
                    this.btDownload.Update();
                    this.btPre.Update();
                    this.btNext.Update();
                    this.btPre.Enable = this.pageIndex > 1;
                    this.btNext.Enable = this.pageIndex < this.pageCount;

                    this.btOfficial.Update();
                    this.btOwn.Update();
                    this.btMarket.Update();
                }
                else
                {
                    // The battle view covers create, edit and view-one. A visible close button
                    // means only that button is active.
                    if (this.btClose.Visible)
                    {
                        this.btClose.Update();
                    }
                    else
                    {
                        this.btEdit.Update();
                        this.btDel.Update();
                        // The selected avatar comes from the paged list. A null list counts as no
                        // selection.
                        var btAvatar = CommonTools.NullToEmptyList<ButtonTexture>(this.btAvatarSelectListPaged).FirstOrDefault(bt => bt.Selected);

                        // Edit needs a selected avatar, loaded expand data, and no country whose
                        // Emperor is that avatar's ID. Delete is the reverse: enabled only when no
                        // avatar is selected, in create, edit or view-one.
                        this.btEdit.Enable = btAvatar != null && Session.Singleton.GameDataExpand != null && Session.Singleton.GameDataExpand.CountryList.FirstOrDefault(co => co.Emperor == btAvatar.ID) == null;
                        this.btDel.Enable = btAvatar == null && (this.battleCreate || this.battleEdit || this.battleOne);
                        this.btStart.Enable = btAvatar != null && Session.Singleton.GameDataExpand != null;

                        // One-time setup once GameDataExpand becomes available. The loaded flag
                        // stops the avatar list from being rebuilt every frame.
                        if (!this.loaded && Session.Singleton.GameDataExpand != null)
                        {
                            this.loaded = true;

                            // btAvatar was read before the rebuild, so any existing selection is
                            // passed to SetAvatarsList. An empty ID is passed when nothing was
                            // selected.
                            if (btAvatar != null)
                            {
                                this.SetAvatarsList(btAvatar.ID);
                            }
                            else
                            {
                                this.SetAvatarsList("");
                            }

                            // With more than one avatar button and none selected, the button at
                            // index 1 (the second) is selected.
                            if (this.btAvatarSelectList != null && this.btAvatarSelectList.Count > 1)
                            {
                                var currentBt = this.btAvatarSelectList.FirstOrDefault(bt => bt.Selected);
                                if (currentBt == null)
                                {
                                    this.btAvatarSelectList[1].Selected = true;
                                }
                            }

                            this.ProcessCurrentHeros();
                        }

                        // Create and edit show the title, description, year and month boxes and
                        // handle their input. Only one of btPlus or btMinus is updated, depending
                        // on whether btPlus is visible.
                        if (this.battleCreate || this.battleEdit)
                        {
                            this.tbTitle.Visible = this.tbDesc.Visible = this.tbYear.Visible = this.tbMonth.Visible = true;
                            this.tbTitle.HandleInput(gameTime);
                            this.tbTitle.Update(gameTime);
                            this.tbDesc.HandleInput(gameTime);
                            this.tbDesc.Update(gameTime);
                            this.tbYear.HandleInput(gameTime);
                            this.tbYear.Update(gameTime);
                            this.tbMonth.HandleInput(gameTime);
                            this.tbMonth.Update(gameTime);
                            this.btChange.Update();
                            if (this.btPlus.Visible)
                                this.btPlus.Update();
                            else
                                this.btMinus.Update();

                            // Paging and avatar buttons are handled only once the paged avatar
                            // list exists.
                            if (this.btAvatarSelectListPaged != null)
                            {
                                this.btPre.Update();
                                this.btNext.Update();

                                this.btAvatarSelectListPaged.ForEach(bt =>
                                {
                                    bt.Update();
                                });
                            }

                            this.btStart.Enable = btAvatar != null && Session.Singleton.GameDataExpand != null;
                        }
                        else
                        {
                            // In view mode the text boxes are hidden. Avatars appear only after
                            // textPanel reports Ready, and from then on avatarTime accumulates.
                            this.tbTitle.Visible = this.tbDesc.Visible = this.tbYear.Visible = this.tbMonth.Visible = false;
                            if (this.textPanel != null)
                            {
                                this.textPanel.Update(gameTime);
                                if (this.textPanel.Ready)
                                {
                                    this.avatarTime += gameTime;
                                    this.btBack.Visible = true;
                                    if (Session.Resolution == "800*480" || Session.Resolution == "960*640" || Session.Resolution == "1136*640")
                                    {
                                        this.btPre.Update();
                                        this.btNext.Update();

                                        // The fade is min(avatarTime, 0.8) / 0.8. At 0.2 the alpha
                                        // is 0.25, and from 0.8 onward it stays at 1. This list is
                                        // iterated without a null check.
                                        this.btAvatarSelectListPaged.ForEach(bt =>
                                        {
                                            bt.Alpha = (this.avatarTime > 0.8f ? 0.8f : this.avatarTime) / 0.8f;
                                            bt.Update();
                                        });
                                    }
                                    else
                                    {
                                        this.btPre.Update();
                                        this.btNext.Update();
                                        this.btAvatarSelectListPaged.ForEach(bt =>
                                        {
                                            bt.Alpha = (this.avatarTime > 0.8f ? 0.8f : this.avatarTime) / 0.8f;
                                            bt.Update();
                                        });
                                    }
                                    this.btStart.Visible = true;
                                }
                            }
                        }
                    }

                    // Start is updated in every battle-view state, after its Enable value for the
                    // frame has been set.
                    this.btStart.Update();
                }
            }

            // The title follows the same mode priority as the input branches. battleOne has an
            // empty title. For CreatorsSeason, states not listed keep the previous title; other
            // products show topic.
            if (this.marketList)
            {
                this.seasonTitle = "剧本市场";
            }
            else if (this.marketOne)
            {
                this.seasonTitle = "剧本详情";
            }
            else if (this.marketPublish)
            {
                this.seasonTitle = "发布剧本";
            }
            else if (this.marketEdit)
            {
                if (this.serverExpandLite == null)
                {
                    this.seasonTitle = "发布剧本";
                }
                else
                {
                    this.seasonTitle = "更新剧本";
                }
            }
            else if (this.battleSelect)
            {
                this.seasonTitle = "战役模式";
            }
            else if (this.battleOne)
            {
                this.seasonTitle = "";
            }
            else if (this.battleCreate)
            {
                if (SeasonBase.Product == "CreatorsSeason")
                {
                    this.seasonTitle = "剧本";
                }
                else
                {
                    this.seasonTitle = "自创战役";
                }
            }
            else if (SeasonBase.Product != "CreatorsSeason")
            {
                this.seasonTitle = this.topic;
            }

            // With a pop-up present, this line is reached only when the gated block above did not
            // return: EntryTime was still at most 0.5, or the pop-up was assigned after that
            // block's check during this frame.
            if (this.PopUpPanel != null)
            {
                this.PopUpPanel.Update(Vector2.Zero, gameTime);
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Builds btMarketSelectList once, from the server entries whose Status is Open. It does
        /// nothing until serverMarket and its ExpandList exist, or while a list is already built,
        /// so the list must be set to null before it can be rebuilt.
        /// </summary>
        private void ProcessMarketSelectList()
        {
            if (this.serverMarket != null && this.btMarketSelectList == null && this.serverMarket != null && this.serverMarket.ExpandList != null)
            {
                this.btMarketSelectList = new List<ButtonTexture>();

                var exList = CommonTools.NullToEmptyList<GameDataExpandLite>(CommonTools.NullToEmptyList<GameDataExpandLite>(this.serverMarket.ExpandList).Where(ex => ex.Status == DataStatus.Open));

                for (int i = 0; i < exList.Count; i++)
                {
                    int x, y;
                    bool isAdd = false;
                    // Positions come from the index through SetPos. isAdd is false here, so entry
                    // i takes slot i.
                    SetPos(isAdd ? i + 1 : i, out x, out y);
                    GameDataExpandLite lite = exList[i];
                    var bt = new ButtonTexture("MainMenu\\BattleSelect", "BattleSelect", new Vector2(x, y))
                    {
                        ID = lite.English,
                        ViewText = CommonTools.NullToString(lite.Title, "未命名"),
                        ViewTextPos = new Vector2(85, 15),
                    };

                    // The handler checks the mode when the button is pressed, not when it was
                    // built, so one list serves both the market list and the publish list.
                    bt.OnButtonPress += (sender, e) =>
                    {
                        if (this.marketPublish)
                        {
                            var english = (sender as ButtonTexture).ID;
                            this.battleGameDataExpandLite = SummaryManager.LocalSummary.CreateBattleList.FirstOrDefault(ba => ba.English == english);
                            this.marketMessage = "";

                            this.serverExpandLite = this.serverMarket.ExpandList.FirstOrDefault(ex => ex.English == english);
                            // A scenario not yet published gets a fresh form: empty money, version
                            // "0.1", marked public. A published one copies money, version and open
                            // status from the server. Upload is disabled if no local created copy
                            // matches.
                            if (this.serverExpandLite == null)
                            {
                                this.btMarketUpload.ViewText = "上传";
                                this.tbMoney.Text = "";
                                this.tbVersion.Text = "0.1";
                                this.btMarketPublic.Selected = true;
                            }
                            else
                            {
                                if (this.battleGameDataExpandLite == null)
                                {
                                    this.btMarketUpload.Enable = false;
                                }
                                else
                                {
                                    this.btMarketUpload.ViewText = "更新";
                                }
                                this.tbMoney.Text = CommonTools.NullToString(this.serverExpandLite.Money);
                                this.tbVersion.Text = CommonTools.NullToString(this.serverExpandLite.Version);
                                this.btMarketPublic.Selected = this.serverExpandLite.Status == DataStatus.Open;
                            }
                            this.ClearSelect();
                            this.marketEdit = true;
                        }
                        else
                        {
                            // From the market list, a press switches to the detail mode and loads
                            // that entry through OpenMarketOne.
                            this.ClearSelect();
                            this.marketOne = true;
                            var id = (sender as ButtonTexture).ID;
                            this.OpenMarketOne(id);
                        }
                    };
                    this.btMarketSelectList.Add(bt);
                }
            }
        }

        /// <summary>
        /// Loads the detail page for one market entry. It picks the downloaded local copy and the
        /// server entry by id, then gets the picture and the detail record. The ready flags tell
        /// the screen when each can be shown.
        /// </summary>
        private void OpenMarketOne(string id)
        {
            this.battleGameDataExpandLite = SummaryManager.LocalSummary.DownBattleList.FirstOrDefault(ex => ex.English == id);
            this.serverExpandLite = CommonTools.NullToEmptyList<GameDataExpandLite>(this.serverMarket.ExpandList).FirstOrDefault(ex => ex.English == id);

            if (!string.IsNullOrEmpty(this.serverExpandLite.Picture))
            {
                // UserFileExist returns one result per name passed, so [0] is the answer for the
                // single picture. An empty Picture leaves marketOnePicReady unchanged.
                if (!SeasonBase.Current.UserFileExist(new string[] { this.serverExpandLite.Picture })[0])
                {
                    this.marketOnePicReady = false;
                    // The outer task starts the download into the market records folder. The inner
                    // task runs when the download completes: it drops the cached picture, points
                    // the local copy at the new picture and sets the ready flag. Both read
                    // serverExpandLite when they run, not when they are created, so they use
                    // whatever entry is current by then.
                    var wt = new SeasonTask(() =>
                    {
                        var destFile = "/Docs/Records/Market/" + this.serverExpandLite.Picture;
                        var st = new SeasonTask(() =>
                        {
                            CacheManager.RemoveTempDics(this.serverExpandLite.Picture);
                            if (this.battleGameDataExpandLite != null)
                            {
                                this.battleGameDataExpandLite.Picture = this.serverExpandLite.Picture;
                            }
                            this.marketOnePicReady = true;
                        });
                        WebTools.DownloadFile(destFile, this.serverExpandLite.Picture, st);
                    });

                    wt.Start();
                }
                else
                {
                    this.marketOnePicReady = true;
                }
            }

            if (!string.IsNullOrEmpty(this.serverExpandLite.Detail))
            {
                // A cached detail file is shown at once. If deserializing it throws, the error is
                // swallowed and the ready flag is left as it was.
                if (!SeasonBase.Current.UserFileExist(new string[] { this.serverExpandLite.Detail })[0])
                {
                    this.marketOneDetailReady = false;
                }
                else
                {
                    try
                    {
                        this.expandDetail = SimpleSerializer.DeserializeJsonFile<ExpandDetail>(this.serverExpandLite.Detail, true, true, true);
                        this.marketOneDetailReady = true;
                    }
                    catch (Exception)
                    {
                    }
                }

                // The server copy is always requested, even when a cached file was loaded, so the
                // display is refreshed and the cache rewritten.
                var st = new SeasonTask(() =>
                {
                    try
                    {
                        ExpandDetail nEx = new ExpandDetail();
                        nEx.ID = this.serverExpandLite.Detail;
                        nEx.Status = DataStatus.GetOne;
                        var mes = "";
                        var lastSync = "";
                        var result = SeasonTools.SeasonMessage(nEx, null, out mes, out lastSync) as ExpandDetail;
                        if (result != null)
                        {
                            if (this.battleGameDataExpandLite != null)
                            {
                                // When the local copy pointed at a different detail file, that old
                                // file is deleted before the copy is repointed. This keeps a
                                // single detail file per scenario.
                                if (!string.IsNullOrEmpty(this.battleGameDataExpandLite.Detail) && this.battleGameDataExpandLite.Detail != this.serverExpandLite.Detail)
                                {
                                    SeasonBase.Current.DelUserFiles(new string[] { this.battleGameDataExpandLite.Detail });
                                }
                                this.battleGameDataExpandLite.Detail = this.serverExpandLite.Detail;
                            }

                            this.expandDetail = result;
                            this.marketOneDetailReady = true;
                            // The result is saved under the Detail name, so the next call can load
                            // it without waiting.
                            SimpleSerializer.SerializeJsonFile<ExpandDetail>(this.expandDetail, this.serverExpandLite.Detail, true, true);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure is reported only when no detail is loaded yet, so a cached
                        // copy stays on screen instead of an error.
                        if (this.expandDetail == null)
                        {
                            this.expandDetailMes = e.ToString();
                        }
                    }
                });
                st.Start();
            }
        }

        /// <summary>
        /// Compares two picture names by the text from their last '-' onward; both empty count as
        /// the same. For example, "a-17" and "b-17" match. A name with no '-' is compared whole.
        /// </summary>
        public bool CheckBattlePicSame(string pic1, string pic2)
        {
            var isSame = false;
            if (string.IsNullOrEmpty(pic1) && string.IsNullOrEmpty(pic2))
            {
                isSame = true;
            }
            else if (string.IsNullOrEmpty(pic1) || string.IsNullOrEmpty(pic2))
            {
                isSame = false;
            }
            else
            {
                // LastIndexOf returns -1 when there is no '-'. Math.Max turns that into 0, and
                // Substring then keeps the whole name.
                var last1 = Math.Max(0, pic1.LastIndexOf("-"));
                var last2 = Math.Max(0, pic2.LastIndexOf("-"));

                if (pic1.Substring(last1) == pic2.Substring(last2))
                {
                    isSame = true;
                }
            }
            return isSame;
        }
    }
}
