/*
 * Drives the battle-selection screen's list buttons, battle detail view and page arrows. A press
 * on a self-created or downloaded battle button builds a Battle from its summary entry and sets
 * the mode flags (battleEdit or battleOne, or market editing). It then calls EntryBattleDetail,
 * which loads or creates the battle's extension, hands it to Session.BattleExtend and starts the
 * expansion on a SeasonTask. RefreshBattleDetail resets paging, rebuilds the arrow buttons and the
 * description panel for the current resolution, then calls ProcessCurrentHeros. The arrow handlers
 * move pageIndex within 1..pageCount and call ProcessCurrentHeros again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels;
using SanguoSeason.Tools;
using SeasonContracts;

namespace SanguoSeason.GameScreens
{
    internal partial class BattleGameScreen : MenuBaseScreen
    {
        /// <summary>
        /// Saves the current page index and id into prePageIndex/prePageid, then resets to page 1
        /// with a page count of 0; RefreshBattleDetail runs the same five assignments inline.
        /// </summary>
        void InitPageID()
        {
            //页面大特殊
            prePageIndex = pageIndex;
            prePageid = pageid;
            pageIndex = 1;
            pageCount = 0;
            pageid = 1;
        }

        /// <summary>
        /// Picks one treasure type at random from treasureTypes and keeps the treasures whose
        /// TreasureType text equals it. It then adds at most four treasures, each with amount 1:
        /// one random pick from each degree band 1-2, 3-4, 5-6 and 7-8. Bands with no match are
        /// skipped. For example, a type whose treasures have degrees 1, 3 and 3 adds two treasures.
        /// Degrees outside 1-8 are never picked, and an empty treasureTypes gives a null type and
        /// so no treasures.
        /// </summary>
        void AddTreasuresToCityData(String[] treasureTypes, GameObjects.GameDataExpand.CityData cityData)
        {
            //加物品
            String treasure = treasureTypes.ToList().GetRandomList(1).FirstOrDefault();
            //符合类别的宝物列表
            var sameTypeTreasures =
                Session.GameData.TreasureList.Where(tr => tr.TreasureType.ToString() == treasure)
                    .NullToEmptyList();

            var trs1 = sameTypeTreasures.Where(tr => tr.TreasureDegree == 1 || tr.TreasureDegree == 2).NullToEmptyList();
            if (trs1.Count > 0)
            {
                var ren =
                    trs1.ToList().GetRandomList(1).FirstOrDefault();

                TreasureOwner to = new TreasureOwner
                {
                    Name = ren.English,
                    Amount = 1
                };
                cityData.AddTreasureOwner(to);
            }

            var trs2 = sameTypeTreasures.Where(tr => tr.TreasureDegree == 3 || tr.TreasureDegree == 4).NullToEmptyList();
            if (trs2.Count > 0)
            {
                var ren =
                    trs2.ToList().GetRandomList(1).FirstOrDefault();

                TreasureOwner to = new TreasureOwner
                {
                    Name = ren.English,
                    Amount = 1
                };
                cityData.AddTreasureOwner(to);
            }

            var trs3 = sameTypeTreasures.Where(tr => tr.TreasureDegree == 5 || tr.TreasureDegree == 6).NullToEmptyList();
            if (trs3.Count > 0)
            {
                var ren =
                    trs3.ToList().GetRandomList(1).FirstOrDefault();

                TreasureOwner to = new TreasureOwner
                {
                    Name = ren.English,
                    Amount = 1
                };
                cityData.AddTreasureOwner(to);
            }

            var trs4 = sameTypeTreasures.Where(tr => tr.TreasureDegree == 7 || tr.TreasureDegree == 8).NullToEmptyList();
            if (trs4.Count > 0)
            {
                var ren =
                    trs4.ToList().GetRandomList(1).FirstOrDefault();

                TreasureOwner to = new TreasureOwner
                {
                    Name = ren.English,
                    Amount = 1
                };
                cityData.AddTreasureOwner(to);
            }

            Season.Sleep(1);
        }

        void EntryBattleDetail(GameObjects.GameData.Battle battle)
        {
            // Resets the selection and load state and clears both extension references, so a
            // missing or failed file load leaves battleGameDataExtend null and falls through to
            // the fresh extension created below.
            currentBattle = battle;
            battleSelect = false;
            loaded = false;
            Session.Singleton.GameDataExpand = null;
            battleGameDataExtend = null;
            // The extension file is keyed by the battle's English name; for example "Foo" reads
            // "GameDataExtend-Foo.jso" from the user files.
            String curFile = "GameDataExtend-" + currentBattle.English + ".jso";
            if (SeasonBase.Current.UserFileExist(new[] { curFile })[0])
            {
                try
                {
                    // A deserialization error is reported and swallowed, which leaves
                    // battleGameDataExtend null.
                    battleGameDataExtend =
                        SimpleSerializer.DeserializeJsonFile<GameDataExtend>(curFile, true, true, true);
                }
                catch (Exception ex)
                {
                    SeasonTools.SendErrMsg("GameDataExtend-" + currentBattle.English, ex);
                }

                // Collects countries whose Emperor matches no general in
                // Session.AllGeneralDataList. When the extension is null, the ?. chain yields null
                // rather than a list, hence the null check below.
                var more = battleGameDataExtend?.CountryList
                    .Where(cou =>
                        Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == cou.Emperor) == null)
                    .NullToEmptyList();
                // Only when some countries were dropped is the pruned extension made current and
                // saved, so an unchanged file is not rewritten.
                if (more != null && more.Count > 0)
                {
                    foreach (var country in more)
                    {
                        battleGameDataExtend.CountryList.Remove(country);
                    }
                    Session.BattleExtend = battleGameDataExtend;
                    Session.SaveBattleExtend(false);
                }
            }

            // No usable file: a blank extension is created and tagged with this battle's English
            // name.
            if (battleGameDataExtend == null)
            {
                battleGameDataExtend = new GameDataExtend();
                battleGameDataExtend.BattleName = currentBattle.English;
            }
            // Session.BattleExtend is set before the task starts, so the expansion started in the
            // task sees this extension.
            Session.BattleExtend = battleGameDataExtend;

            // The flags are read here: the caller clears and sets them again while the task runs.
            bool userFile = battleCreate || battleEdit || battleOne;
            //启动场景
            new SeasonTask(() =>
            {
                try
                {
                    // Change, delete and back stay disabled while the expansion starts. They are
                    // re-enabled on success together with start, and on failure without start or
                    // back being made visible.
                    btChange.Enable = btDel.Enable = btBack.Enable = false;

                    //启动新Gameplay
                    Session.StartGameDataExpand(
                        currentBattle.English, userFile);

                    // Market battles refresh the detail view inside the task, after
                    // StartGameDataExpand returns. Other battles refresh right after the task is
                    // started, without waiting for it.
                    if (currentBattle.English.Contains("Market")) RefreshBattleDetail(battle);


                    //恢复按钮使用
                    btStart.Visible = btStart.Enable = true;
                    btChange.Enable = btDel.Enable = btBack.Visible = btBack.Enable = true;

                }
                catch (Exception exc)
                {
                    btChange.Enable = btDel.Enable = btBack.Enable = true;

                    // The full exception text is kept on CoreGame.Current.err as well as being
                    // sent with the expansion's name.
                    CoreGame.Current.err = exc.ToString();
                    SeasonTools.SendErrMsg("GameDataExpand-" + currentBattle.English, exc);
                }
            }).Start();

            if (!currentBattle.English.Contains("Market")) RefreshBattleDetail(battle);
        }

        /// <summary>
        /// Builds two button lists, one from the self-created and one from the downloaded battles
        /// in the local summary. When customBattle is true, each button's position slot is shifted
        /// by one, leaving slot 0 free of these buttons.
        /// </summary>
        void RefreshCreateDownList(bool customBattle)
        {
            //自建战役列表
            btCreateSelectList = new List<ButtonTexture>();
            // Entries whose Action is "Del" are left out, and the rest are ordered newest first by
            // CreateTime, so the list index follows creation time.
            var tempCreateList =
                SummaryManager.LocalSummary.CreateBattleList.NullToEmptyList()
                    .Where(cr => cr.DataFileLite.Action != "Del")
                    .NullToEmptyList().OrderByDescending(cr => cr.DataFileLite.CreateTime).NullToEmptyList();
            for (int i = 0; i < tempCreateList.Count; i++)
            {
                int xPos, yPos;
                SetPos(customBattle ? (i + 1) : i, out xPos, out yPos);
                var create = tempCreateList[i];
                // The button's ID holds the battle's English name, and the press handlers use it
                // to find the summary entry again; "未命名" is the fallback when the title is null.
                ButtonTexture btTemp = new ButtonTexture("MainMenu\\BattleSelect", "BattleSelect", new Vector2(xPos, yPos))
                {
                    ID = create.English,
                    ViewText = (create.Title).NullToString("未命名"),
                    ViewTextPos = new Vector2(85, 15)
                };
                btTemp.OnButtonPress += (sender, e) =>
                {
                    // In market-publish mode a press opens the upload form for this battle instead
                    // of entering it.
                    if (marketPublish)
                    {
                        //进入游侠市集
                        //本地
                        string english = ((ButtonTexture) sender).ID;
                        battleGameDataExpandLite =
                            SummaryManager.LocalSummary.CreateBattleList.FirstOrDefault(ba => ba.English == english);
                        marketMessage = "";

                        //服务器
                        serverExpandLite =
                            serverMarket.ExpandList.FirstOrDefault(ex =>
                                ex.English == "Market-" + english);
                        // Not yet on the server: the form offers an upload with empty money,
                        // version "0.1" and public selected. An existing entry fills the form from
                        // the server instead, with public selected only when Status is "Open".
                        if (serverExpandLite == null)
                        {
                            btMarketUpload.ViewText = "上传";
                            tbMoney.Text = "";
                            tbVersion.Text = "0.1";
                            btMarketPublic.Selected = true;
                        }
                        else
                        {
                            btMarketUpload.ViewText = "更新";
                            tbMoney.Text = serverExpandLite.Money.NullToString();
                            tbVersion.Text = serverExpandLite.Version.NullToString();
                            btMarketPublic.Selected = serverExpandLite.Status == "Open";
                        }

                        ClearSelect();
                        marketEdit = true;
                    }
                    else
                    {
                        //编辑战役
                        if (SeasonBase.Product == "CreatorsSeason")
                            topic = "剧本";
                        else
                            topic = "自创战役";

                        ClearSelect();
                        // battleEdit is set before EntryBattleDetail, so the userFile value taken
                        // there is true and the expansion is read from the user's files.
                        battleEdit = true;
                        loaded = false;
                        battleGameDataExpandLite =
                            SummaryManager.LocalSummary.CreateBattleList.FirstOrDefault(
                                ba => ba.English == ((ButtonTexture) sender).ID);
                        // An empty or null Year or Month becomes 0, and a non-numeric one makes
                        // int.Parse throw; for example Year "184" gives WestYear 184.
                        currentBattle = new GameObjects.GameData.Battle()
                        {
                            English = battleGameDataExpandLite.English,
                            Name = battleGameDataExpandLite.Title,
                            Description = battleGameDataExpandLite.Desc,
                            WestYear = String.IsNullOrEmpty(battleGameDataExpandLite.Year)
                                ? 0
                                : int.Parse(battleGameDataExpandLite.Year),
                            Month = String.IsNullOrEmpty(battleGameDataExpandLite.Month)
                                ? 0
                                : int.Parse(battleGameDataExpandLite.Month),
                        };

                        EntryBattleDetail(currentBattle);
                        Session.BattleExtend = battleGameDataExtend;

                        //页面处理
                        tbTitle.Text = currentBattle.Name;
                        tbDesc.Text = currentBattle.Description;
                        tbYear.Text = currentBattle.WestYear.ToString();
                        tbMonth.Text = currentBattle.Month.ToString();
                        btStart.Visible = true;
                        btBack.Visible = true;
                    }
                };
                btCreateSelectList.Add(btTemp);
            }

            //下载战役列表
            btDownSelectList = new List<ButtonTexture>();
            var tempDownList =
                SummaryManager.LocalSummary.DownBattleList.NullToEmptyList()
                    .Where(cr => cr.DataFileLite.Action != "Del")
                    .NullToEmptyList().OrderByDescending(ba => ba.DataFileLite.CreateTime).NullToEmptyList();
            for (int i = 0; i < tempDownList.Count; i++)
            {
                int xPos, yPos;
                SetPos(customBattle ? (i + 1) : i, out xPos, out yPos);
                var download = tempDownList[i];
                var btTemp = new ButtonTexture("MainMenu\\BattleSelect", "BattleSelect", new Vector2(xPos, yPos))
                {
                    ID = download.English,
                    ViewText = (download.Title).NullToString("未命名"),
                    ViewTextPos = new Vector2(85, 15)
                };
                btTemp.OnButtonPress += (sender, e) =>
                {
                    battleGameDataExpandLite =
                        SummaryManager.LocalSummary.DownBattleList.FirstOrDefault(
                            ba => ba.English == ((ButtonTexture) sender).ID);
                    // Same conversion as for self-created battles, plus a Comment taken from Desc,
                    // with "暂无描述" when Desc is null; RefreshBattleDetail shows this Comment.
                    currentBattle = new GameObjects.GameData.Battle()
                    {
                        English = battleGameDataExpandLite.English,
                        Name = battleGameDataExpandLite.Title,
                        Description = battleGameDataExpandLite.Desc,
                        WestYear = String.IsNullOrEmpty(battleGameDataExpandLite.Year)
                            ? 0
                            : int.Parse(battleGameDataExpandLite.Year),
                        Month = String.IsNullOrEmpty(battleGameDataExpandLite.Month)
                            ? 0
                            : int.Parse(battleGameDataExpandLite.Month),
                        Comment = battleGameDataExpandLite.Desc.NullToString("暂无描述")
                    };
                    // battleEdit (battleOne) is set before EntryBattleDetail so the expansion is read
                    // from the user's files; the same flag is set again further down together with
                    // the page fields.
                    if (SeasonBase.Product == "CreatorsSeason") // 开放剧本修改
                        battleEdit = true;
                    else
                        battleOne = true;

                    EntryBattleDetail(currentBattle);
                    Session.BattleExtend = battleGameDataExtend;

                    //页面处理
                    ClearSelect();
                    if (SeasonBase.Product == "CreatorsSeason") // 开放剧本修改
                    {
                        battleEdit = true;
                        loaded = false;
                        tbTitle.Text = currentBattle.Name;
                        tbDesc.Text = currentBattle.Description;
                        tbYear.Text = currentBattle.WestYear.ToString();
                        tbMonth.Text = currentBattle.Month.ToString();
                        btStart.Visible = true;
                        btBack.Visible = true;
                    }
                    else
                    {
                        // Outside CreatorsSeason a downloaded battle only gets battleOne: the edit
                        // fields are not filled and start and back are not made visible here.
                        battleOne = true;
                    }
                };
                btDownSelectList.Add(btTemp);
            }
        }

        /// <summary>
        /// Hides start and back, resets EntryTime and rebuilds the side arrows. It saves and resets
        /// paging, clears the avatar list with an empty filter, then places the description panel
        /// for the current resolution. ProcessCurrentHeros always runs last, once paging is reset.
        /// </summary>
        void RefreshBattleDetail(GameObjects.GameData.Battle battle)
        {
            btStart.Visible = false;
            btBack.Visible = false;

            EntryTime = 0;

            SetPageUpDown2();
            prePageIndex = pageIndex;
            prePageid = pageid;
            pageIndex = 1;
            pageCount = 0;
            pageid = 1;

            SetAvatarsList("");
            if (Session.Resolution == "800*480")
            {
                //描述
                textPanel = new TextPanel("  " + battle.Comment,
                    new Rectangle(65, 115, 620, 200),
                    TextPanelMode.LineByLine, true)
                {
                    Color = Color.Black
                };
                ProcessCurrentHeros();
                return;
            }
            if (Session.Resolution == "960*640")
            {
                textPanel = new TextPanel("  " + battle.Comment,
                    new Rectangle(65, 135, 620, 200),
                    TextPanelMode.LineByLine, true)
                {
                    Color = Color.Black
                };
                ProcessCurrentHeros();
                return;
            }
            if (Session.Resolution == "1136*640")
            {
                textPanel = new TextPanel("  " + battle.Comment,
                    new Rectangle(115, 135, 620, 200),
                    TextPanelMode.LineByLine, true)
                {
                    Color = Color.Black
                };
                ProcessCurrentHeros();
                return;
            }
            textPanel = new TextPanel("  " + battle.Comment,
                new Rectangle(121, 215, 720, 200),
                TextPanelMode.LineByLine, true)
            {
                Color = Color.Black
            };
            ProcessCurrentHeros();
        }

        /// <summary>
        /// Creates up and down arrows that start disabled and replace the current btPre/btNext.
        /// Each handler moves pageIndex one step within 1..pageCount and then calls
        /// ProcessCurrentHeros.
        /// </summary>
        private void SetPageUpDown1()
        {
            btPre = new ButtonTexture(@"Share\UpAndDown", "Up", new Vector2(510, 434))
            {
                Enable = false
            };
            btPre.OnButtonPress += (sender, e) =>
            {
                // The bound checks keep pageIndex within 1..pageCount, and with pageCount 0 the
                // next arrow never advances.
                if (pageIndex > 1)
                {
                    pageIndex--;
                }
                ProcessCurrentHeros();
            };
            btNext = new ButtonTexture(@"Share\UpAndDown", "Down", new Vector2(620, 434))
            {
                Enable = false
            };
            btNext.OnButtonPress += (sender, e) =>
            {
                if (pageIndex < pageCount)
                {
                    pageIndex++;
                }
                ProcessCurrentHeros();
            };
            if (Session.Resolution == "800*480")
            {
                btPre.Position = new Vector2(510, 434);
                btNext.Position = new Vector2(620, 434);
                return;
            }
            // 960*640 and 1136*640 shift both arrows by (20,53); for example the up arrow moves
            // from (510,434) to (530,487).
            if (Session.Resolution == "960*640")
            {
                var pos = new Vector2(20, 53);
                btPre.Position = new Vector2(510, 434) + pos;
                btNext.Position = new Vector2(620, 434) + pos;
                return;
            }
            if (Session.Resolution == "1136*640")
            {
                var pos = new Vector2(20, 53);
                btPre.Position = new Vector2(510, 434) + pos;
                btNext.Position = new Vector2(620, 434) + pos;
                return;
            }
            // Any other resolution shifts by (60,285), placing the up arrow at (570,719) and the
            // down arrow at (680,719).
            var pos2 = new Vector2(60, 285);
            btPre.Position = new Vector2(510, 434) + pos2;
            btNext.Position = new Vector2(620, 434) + pos2;
        }

        /// <summary>
        /// Creates left and right arrows that start enabled and replace btPre/btNext. The handlers
        /// match SetPageUpDown1, and the positions depend on the resolution.
        /// </summary>
        private void SetPageUpDown2()
        {
            btPre = new ButtonTexture(@"Share\LeftAndRight", "Left", new Vector2(6, 320));
            btPre.OnButtonPress += (sender, e) =>
            {
                if (pageIndex > 1)
                {
                    pageIndex--;
                }
                ProcessCurrentHeros();
            };
            btNext = new ButtonTexture(@"Share\LeftAndRight", "Right", new Vector2(749, 320));
            btNext.OnButtonPress += (sender, e) =>
            {
                if (pageIndex < pageCount)
                {
                    pageIndex++;
                }
                ProcessCurrentHeros();
            };
            if (Session.Resolution == "800*480")
            {
                btPre.Position = new Vector2(6, 320);
                btNext.Position = new Vector2(749, 320);
                return;
            }
            if (Session.Resolution == "960*640")
            {
                btPre.Position = new Vector2(6, 348);
                btNext.Position = new Vector2(749, 348);
                return;
            }
            if (Session.Resolution == "1136*640")
            {
                btPre.Position = new Vector2(56, 348);
                btNext.Position = new Vector2(799, 348);
                return;
            }
            // Any other resolution places the arrows at (56,498) and (829,498).
            btPre.Position = new Vector2(56, 498);
            btNext.Position = new Vector2(829, 498);
        }
    }
}
