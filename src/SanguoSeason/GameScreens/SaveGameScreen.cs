/*
 * Shows a paged grid of 30 save slots for hero or battle mode and lets the player load from a slot
 * or save into one. The constructor fixes the save/load mode and picks the starting play mode from
 * the current session. LoadContent builds the buttons and calls GetSessionList, which runs on a
 * SeasonTask: it reads the local summary, marks slots whose .jso files exist as Loading, parses
 * them one by one and finally sets isSessionReady. Update enables buttons from each summary
 * entry's GameDataLoadState, and Draw renders either the slot list or a single-slot detail view,
 * as chosen by saveViewMode. IsStart is guarded by a lock because UI handlers write it while the
 * background scan reads it to stop early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.Tools;
using SeasonContracts;

namespace SanguoSeason.GameScreens
{
    /// <summary>
    /// 保存游戏画面
    /// </summary>
    class SaveGameScreen : MenuBaseScreen
    {
        /// <summary>
        /// 加载保存模式
        /// </summary>
        SaveLoadScreenMode saveLoadMode;

        /// <summary>
        /// 游戏模式
        /// </summary>
        GamePlayMode gamePlayMode;

        /// <summary>
        /// 进度视图
        /// </summary>
        SaveViewMode saveViewMode;

        /// <summary>
        /// 当前进度
        /// </summary>
        GameDataExpandLite currentGameData;

        /// <summary>
        /// 进度详细
        /// </summary>
        GameDataExpand currentGameDataExpand;

        /// <summary>
        /// One-based page number. btUp and btDown step it, and switching mode resets it to 1; it is
        /// passed to GetPageList as a string with a page size of 6.
        /// </summary>
        protected int pageid = 1;
        /// <summary>
        /// Filled as an out parameter every time btSessionListPaged is read; Update treats it as
        /// the last page number when deciding whether btDown stays enabled, and 0 means there are
        /// no pages.
        /// </summary>
        protected int count = 0;
        /// <summary>
        /// Also an out parameter of GetPageList, refreshed on every read of btSessionListPaged.
        /// </summary>
        protected int page = 0;

        /// <summary>
        /// 进度列表
        /// </summary>
        List<ButtonTexture> btSessionList = new List<ButtonTexture>();
        /// <summary>
        /// Recomputed on every access, so a change to pageid shows up on the next frame.
        /// LoadContent places each button by i % 6, so every page's six buttons land in the same
        /// six screen cells.
        /// </summary>
        protected List<ButtonTexture> btSessionListPaged
        {
            get
            {
                return GenericTools.GetPageList(btSessionList, pageid.ToString(), 6, out count, out page);
            }
        }

        /// <summary>
        /// btUp/btDown page through the list view and btHero/btBattle switch play mode; btStart and
        /// btDel share the mode buttons' positions but are only updated and drawn in the
        /// single-slot view, so the two pairs never appear together.
        /// </summary>
        ButtonTexture btUp, btDown, btHero, btBattle, btStart, btDel;

        /// <summary>
        /// Screenshot of the slot opened in the detail view, loaded from the entry's Picture file
        /// when that slot is pressed; UnloadContent disposes it.
        /// </summary>
        Texture2D screenShotTex;

        /// <summary>
        /// Set to true only at the end of ProcessLoading on the background task. Until then Update
        /// keeps every slot button disabled, in both load and save mode.
        /// </summary>
        bool isSessionReady = false;

        /// <summary>
        /// Alphas of the two board images that Draw stacks at the same position. They start at 0.6
        /// and 0, and boardTime runs from 0 to 1 while a crossfade is in progress.
        /// </summary>
        float boardAlpha1 = 0.6f, boardAlpha2, boardTime;

        /// <summary>
        /// Null means no fade is running; true fades from the first board to the second (set by
        /// btBattle) and false fades back (set by btHero).
        /// </summary>
        bool? boardChange;

        /// <summary>
        /// Offset added to every position in the detail view; SetPosition sets it per resolution,
        /// for example (0, 10) at 960*640 and (60, 60) at 1280*720.
        /// </summary>
        Vector2 extPos;

        /// <summary>
        /// 云同步
        /// </summary>
        public CloudSyncPanel cloudSyncPanel;

        /// <summary>
        /// Lock object guarding isStart.
        /// </summary>
        object start = new object();

        /// <summary>
        /// 现在保存加载菜单的实例
        /// </summary>
        public static SaveGameScreen Current
        {
            get
            {
                // Searches the screen stack for an open instance and returns null when none is
                // open.
                return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is SaveGameScreen) as SaveGameScreen;
            }
        }

        /// <summary>
        /// Written by the back and start handlers on the UI side and polled by ProcessLoading on
        /// the background task, so every access goes through the lock.
        /// </summary>
        private bool isStart = false;
        private bool IsStart
        {
            get
            {
                lock (start)
                {
                    return isStart;
                }
            }
            set
            {
                lock (start)
                {
                    isStart = value;
                }
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="mode">模式</param>
        public SaveGameScreen(SaveLoadScreenMode mode)
        {
            // Save mode reads Session.Singleton.GameDataExpand with no null check, so a session
            // must already be running when this screen is opened for saving.
            this.saveLoadMode = mode;

            if (saveLoadMode == SaveLoadScreenMode.Save)
            {
                if (Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.Hero)
                {
                    gamePlayMode = GamePlayMode.HeroMode;
                }
                else
                {
                    gamePlayMode = GamePlayMode.BattleMode;
                }
            }
            else
            {
                // Load mode may run without a session; in that case the screen opens on the hero
                // list.
                if (Session.Singleton != null && Session.Singleton.GameDataExpand != null)
                {
                    gamePlayMode = Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.Hero ? GamePlayMode.HeroMode : GamePlayMode.BattleMode;
                }
                else
                {
                    gamePlayMode = GamePlayMode.HeroMode;
                }
            }
            // In the list view, back closes the screen; in the detail view it returns to the list.
            // IsStart is raised first in both cases, so a running ProcessLoading loop stops at its
            // next slot.
            this.OnBackPress += (sender, e) =>
            {
                IsStart = true;
                if (saveViewMode == SaveViewMode.List)
                {
                    this.ExitScreen();
                }
                else
                {
                    currentGameData = null;
                    currentGameDataExpand = null;
                    if (currentGameData != null && currentGameData.GameDataLoadState == GameDataLoadState.Loading)
                    {
                        currentGameData.GameDataLoadState = GameDataLoadState.Exist;
                    }
                    saveViewMode = SaveViewMode.List;
                }
            };


            // The short titles are used when SeasonBase.Product matches one particular value;
            // every other product gets the longer titles and has the account and cloud views
            // turned on.
            if (SeasonBase.Product == "CreatorsSeason")
            {
                this.seasonTitle = saveLoadMode == SaveLoadScreenMode.Load ? "读取" : "保存";
            }
            else
            {
                this.seasonTitle = saveLoadMode == SaveLoadScreenMode.Load ? "加载进度" : "保存进度";
                this.ViewAccount = true;
                this.ViewCloud = true;
            }
        }

        public override void LoadContent()
        {
            // Sets the board tint and clears the board text before the buttons are built.
            this.whiteBoardColor = Color.White * 0.6f;

            this.whiteBoard = "";

            // Created disabled; Update sets btUp and btDown again on every frame from pageid and
            // count.
            this.btUp = new ButtonTexture("Share\\UpAndDown", "Up", new Vector2(510, 434)) { Enable = false };
            this.btUp.OnButtonPress += (sender, e) =>
            {
                // There is no lower bound here, but Update disables btUp on page 1, so pageid
                // cannot go below 1 from this button.
                this.pageid--;
            };

            this.btDown = new ButtonTexture("Share\\UpAndDown", "Down", new Vector2(620, 434)) { Enable = false };
            this.btDown.OnButtonPress += (sender, e) =>
            {
                this.pageid++;
            };

            this.btHero = new ButtonTexture("Share\\Button", "Button", new Vector2(70, 434));
            this.btHero.Selected = this.gamePlayMode == GamePlayMode.HeroMode;
            // Acts only when the hero list is not already selected. It flips the selection,
            // returns to page 1 and starts a fade back to the first board.
            this.btHero.OnButtonPress += (sender, e) =>
            {
                if (!this.btHero.Selected)
                {
                    this.gamePlayMode = GamePlayMode.HeroMode;
                    this.btHero.Selected = true;
                    this.btBattle.Selected = false;

                    this.pageid = 1;
                    boardChange = false;
                }
            };

            this.btBattle = new ButtonTexture("Share\\Button", "Button", new Vector2(265, 434));
            this.btBattle.Selected = this.gamePlayMode == GamePlayMode.BattleMode;
            // Mirror of the hero button: it selects the battle list, returns to page 1 and fades
            // to the second board.
            this.btBattle.OnButtonPress += (sender, e) =>
            {
                if (!this.btBattle.Selected)
                {
                    this.gamePlayMode = GamePlayMode.BattleMode;
                    this.btHero.Selected = false;
                    this.btBattle.Selected = true;

                    this.pageid = 1;
                    boardChange = true;
                }
            };

            this.btStart = new ButtonTexture("Share\\Button", "Button", new Vector2(70, 434));
            // Update enables this button only when the selected slot is Complete and
            // currentGameDataExpand has been parsed, so Session.Start below receives a loaded
            // expand.
            this.btStart.OnButtonPress += (sender, e) =>
            {
                try
                {
                    // Raising IsStart stops the background slot scan before the session is
                    // replaced.
                    IsStart = true;
                    // Closes every game screen left over from the current play. Walking the list
                    // from the end keeps the remaining indices valid if QuickExitScreen removes
                    // entries.
                    for (int i = ScreenManager.Screens.Count - 1; i >= 0; i--)
                    {
                        GameScreen gs = ScreenManager.Screens[i];
                        if (gs is MainGameScreen
                            || gs is GameMenuScreen
                            || gs is SanguoSeason.GameScreens.CityView.CityViewScreen
                            || gs is BattleFieldScreen)
                        {
                            gs.QuickExitScreen();
                        }
                    }

                    MainGameScreen screen = null;
                    // Loading runs in two phases. The first event starts the session from the
                    // parsed expand and builds the main screen; the second inserts that screen
                    // into the stack.
                    LoadingScreen loadingScreen = new LoadingScreen() { LoadingMode = LoadingMode.FlyAway };
                    loadingScreen.LoadScreenEvent1 += (sender0, event0) =>
                    {
                        Session.Start(this.currentGameDataExpand);
                        screen = new MainGameScreen();
                        screen.LoadContent();
                    };
                    loadingScreen.LoadScreenEvent2 += (sender1, event1) =>
                    {
                        // Inserting at Count - 1 places the new main screen just below the screen
                        // that is currently last, which is where the loading screen was added.
                        ScreenManager.InsertScreen(screen, ScreenManager.Screens.Count - 1);
                    };
                    this.ScreenManager.AddScreen(loadingScreen);

                    // This screen closes right away; the new game appears through the loading
                    // screen's events.
                    this.ExitScreen();
                }
                catch (Exception ex)
                {
                    // A failure is stored in CoreGame.Current.err as text instead of being thrown
                    // out of the button handler.
                    CoreGame.Current.err = ex.ToString();
                }
            };

            this.btDel = new ButtonTexture("Share\\Button", "Button", new Vector2(265, 434));
            this.btDel.OnButtonPress += (sender, e) =>
            {
                string[] pops = { "确定删除", "以后再说" };
                // Asks for confirmation; only the Accepted handler deletes anything, and the
                // handler on AfterExiting clears PopUpPanel so Update resumes normal input.
                PopUpPanel = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, new string[] { string.Format("主公……是否确定删除此进度？") }, new string[] { "Girl" }, null, pops);
                PopUpPanel.Accepted += (sender0, e0) =>
                {
                    //删除进度
                    if (this.currentGameData != null)
                    {
                        // Deletes three user files together: the save itself, a companion file
                        // with ".jso" replaced by ".bin", and the screenshot. For slot 3 in hero
                        // mode these are Hero-3.jso, Hero-3.bin and Hero-3.jpg, following the
                        // names set in ProcessFileExist.
                        SeasonBase.Current.DelUserFiles(new string[] { currentGameData.File, CommonTools.NullToString(currentGameData.File).Replace(".jso", ".bin"), currentGameData.Picture }
                        , null);
                        // With the state at None, the list shows the slot as empty and the detail
                        // view keeps btStart disabled.
                        currentGameData.GameDataLoadState = GameDataLoadState.None;
                    }
                    // After deleting, the view always returns to the list, even when no slot was
                    // selected.
                    this.saveViewMode = SaveViewMode.List;

                    // Persists the changed state so the deleted slot stays empty the next time the
                    // summary is read.
                    SummaryManager.SaveLocalSummary();
                };
                PopUpPanel.Cancelled += (sender0, e0) =>
                {
                };
                PopUpPanel.AfterExiting += (sender0, e0) =>
                {
                    PopUpPanel = null;
                };
            };

            // When saving, only the button for the running game's mode is enabled, so a game can
            // be saved only into its own list.
            if (this.saveLoadMode == SaveLoadScreenMode.Save)
            {
                btHero.Enable = gamePlayMode == GamePlayMode.HeroMode;
                btBattle.Enable = gamePlayMode == GamePlayMode.BattleMode;
            }

            // Builds 30 slot buttons. Within a page, the cell is (i % 6) % 2 for the column and (i
            // % 6) / 2 for the row. For example, i = 9 at 800*480 gives 9 % 6 = 3, so column 1 (x
            // = 50 + 410 = 460) and row 1 (y = 130 + 80 = 210).
            for (int i = 0; i <= 29; i++)
            {
                int x, y;
                if (Session.Resolution == "800*480")
                {
                    x = (50) + (i % 6) % 2 * 410;
                    y = (130) + (i % 6 / 2 * 80);
                }
                else if (Session.Resolution == "960*640")
                {
                    x = (50) + (i % 6) % 2 * 410;
                    y = (130) + (i % 6 / 2 * 80);
                }
                else if (Session.Resolution == "1136*640")
                {
                    // The wider layouts use a 450-pixel column step plus a fixed shift; 1280*720
                    // also uses 100-pixel rows.
                    x = (50) + (i % 6) % 2 * 450 + 50;
                    y = (130) + (i % 6 / 2 * 80) + 30;
                }
                else//1280*720
                {
                    x = (50) + (i % 6) % 2 * 450 + 85;
                    y = (130) + (i % 6 / 2 * 100) + 60;
                }
                ButtonTexture bt = new ButtonTexture("MainMenu\\BattleSelect", "BattleSelect", new Vector2(x, y)) { ID = i.ToString() };

                // Loading a slot opens the detail view and parses the save on a background task,
                // while saving a slot writes the running session straight into that index.
                bt.OnButtonPress += (sender, e) =>
                {
                    try
                    {
                        // The button's position in btSessionList is its slot index, and the same
                        // index is used into HeroList or BattleList.
                        int index = btSessionList.IndexOf(bt);//索引
                        if (this.saveLoadMode == SaveLoadScreenMode.Load)
                        {
                            if (this.gamePlayMode == GamePlayMode.HeroMode)//如果是游玩武将模式
                            {
                                // ProcessFileExist pads both summary lists to 30 entries in load
                                // mode, so any slot index is in range once the scan has run; slot
                                // buttons stay disabled until then.
                                currentGameData = SummaryManager.LocalSummary.HeroList[index];
                                this.saveViewMode = SaveViewMode.OneHero;
                            }
                            else//如果是游玩战役模式
                            {
                                currentGameData = SummaryManager.LocalSummary.BattleList[index];
                                this.saveViewMode = SaveViewMode.OneBattle;
                            }

                            if (currentGameData != null && !string.IsNullOrEmpty(CommonTools.NullToString(currentGameData.Picture).Trim()))
                            {
                                screenShotTex = SeasonBase.Current.LoadUserTexture(CommonTools.NullToString(currentGameData.Picture).Trim());
                            }

                            // Records whether the slot was in Error before this reload. The task
                            // starts its changed flag from this value, so a successful reparse of
                            // a failed slot always gets saved to the summary.
                            bool changedPre = false;
                            // A slot with no save file name is marked Error, and the summary is
                            // written only when the state actually changes.
                            if (string.IsNullOrEmpty(CommonTools.NullToString(currentGameData.File).Trim()))//进度文件名为空
                            {
                                if (currentGameData.GameDataLoadState != GameDataLoadState.Error)
                                {
                                    currentGameData.GameDataLoadState = GameDataLoadState.Error;
                                    SummaryManager.SaveLocalSummary();
                                }
                            }
                            else
                            {
                                if (currentGameData.GameDataLoadState == GameDataLoadState.Error)
                                {
                                    changedPre = true;
                                }
                                // While Loading, Update disables both detail buttons and Draw
                                // shows a loading caption until the task sets Complete or Error.
                                currentGameData.GameDataLoadState = GameDataLoadState.Loading;
                                SeasonTask task = new SeasonTask(() =>
                                {
                                    bool changed = changedPre;
                                    GameDataExpand gde = null;
                                    // The mode and index are captured at the start of the task and
                                    // handed to GetExpandLite.
                                    GamePlayMode gp = this.gamePlayMode;

                                    int index0 = index;

                                    GameDataExpandLite lite = this.gamePlayMode == GamePlayMode.HeroMode ? SummaryManager.LocalSummary.HeroList[index] : SummaryManager.LocalSummary.BattleList[index];

                                    try
                                    {
                                        // UserFileExist takes an array of names and returns one
                                        // flag per name; [0] is the flag for this single file.
                                        if (SeasonBase.Current.UserFileExist(lite.File)[0])
                                        {
                                            gde = SimpleSerializer.DeserializeJsonFile<GameDataExpand>(lite.File);
                                        }

                                        // A missing or unreadable save marks the entry Error, and
                                        // the throw sends control to the catch below, which logs
                                        // the failure.
                                        if (gde == null)
                                        {
                                            if (lite != null)
                                            {
                                                lite.GameDataLoadState = GameDataLoadState.Error;
                                            }
                                            throw new Exception("expand为空");
                                        }
                                        else
                                        {
                                            SummaryManager.GetExpandLite(lite, index0, gde, gp, ref changed);
                                            // The parsed expand is attached only if the player is
                                            // still viewing this same entry; if they went back or
                                            // opened another slot, the result is only used to
                                            // refresh the summary entry.
                                            if (currentGameData != null && lite == currentGameData)
                                            {
                                                currentGameDataExpand = gde;
                                            }

                                            // Saving the summary and resetting the cloud status
                                            // happen only when GetExpandLite or changedPre reports
                                            // a change.
                                            if (changed && SummaryManager.LocalSummary != null)
                                            {
                                                SummaryManager.SaveLocalSummary();
                                                SummaryManager.InitCloudStatus();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string fileName = "";
                                        if (lite != null)
                                        {
                                            lite.GameDataLoadState = GameDataLoadState.Error;
                                            fileName = lite.File;
                                        }
                                        WebTools.TakeWarnMsg("读取用户进度失败:" + fileName, "GetExpandLite:", ex);
                                    }
                                });
                                task.Start();
                            }
                        }
                        else//保存进度
                        {
                            // Writes the running session into this slot first, then refreshes the
                            // slot's summary entry from the session's expand.
                            Session.Save(index, true);

                            bool changedPre = false;
                            if (gamePlayMode == GamePlayMode.HeroMode)
                            {
                                SummaryManager.GetExpandLite(SummaryManager.LocalSummary.HeroList[index], index, Session.Singleton.GameDataExpand, GamePlayMode.HeroMode, ref changedPre);
                                if (changedPre)
                                {
                                    // The refresh time is stamped only when GetExpandLite reports
                                    // that the entry changed.
                                    SummaryManager.LocalSummary.HeroList[index].DataFileLite.RefreshTime = DateTime.Now.ToSeasonDateTime();
                                }
                            }
                            else
                            {
                                SummaryManager.GetExpandLite(SummaryManager.LocalSummary.BattleList[index], index, Session.Singleton.GameDataExpand, GamePlayMode.BattleMode, ref changedPre);
                                if (changedPre)
                                {
                                    SummaryManager.LocalSummary.BattleList[index].DataFileLite.RefreshTime = DateTime.Now.ToSeasonDateTime();
                                }
                            }
                            if (changedPre)
                            {
                                SummaryManager.SaveLocalSummary();
                                SummaryManager.InitCloudStatus();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure from either branch is logged here, and the screen stays
                        // open.
                        WebTools.TakeWarnMsg("开启用户进度出错:" + (ex == null ? "" : CommonTools.NullToString(ex.Message)), "GetExpandLite:", ex);
                    }
                };

                btSessionList.Add(bt);
            }

            // Starts the background scan after all 30 buttons exist; the buttons remain disabled
            // until the scan sets isSessionReady.
            GetSessionList();

            base.LoadContent();
        }
        /// <summary>
        /// Moves the bottom-row buttons and sets extPos for each supported resolution; any
        /// resolution not matched above is laid out as 1280*720. For example, at 960*640 btUp ends
        /// at (510, 434) + (20, 53) = (530, 487), and at 1280*720 btHero ends at (70, 434) + (60,
        /// 285) = (130, 719).
        /// </summary>
        public override void SetPosition()
        {
            if (Session.Resolution == "800*480")
            {
                this.btHero.Position = new Vector2(70, 434);
                this.btBattle.Position = new Vector2(265, 434);
                this.btDel.Position = new Vector2(265, 434);
                this.btStart.Position = new Vector2(70, 434);
                this.btUp.Position = new Vector2(510, 434);
                this.btDown.Position = new Vector2(620, 434);
                this.extPos = Vector2.Zero;
            }
            else if (Session.Resolution == "960*640")
            {
                Vector2 ext = new Vector2(20, 53);
                this.btHero.Position = new Vector2(70, 434) + ext;
                this.btBattle.Position = new Vector2(265, 434) + ext;
                this.btDel.Position = new Vector2(265, 434) + ext;
                this.btStart.Position = new Vector2(70, 434) + ext;
                this.btUp.Position = new Vector2(510, 434) + ext;
                this.btDown.Position = new Vector2(620, 434) + ext;
                this.extPos = new Vector2(0, 10);
            }
            else if (Session.Resolution == "1136*640")
            {
                Vector2 ext = new Vector2(20, 53);
                this.btHero.Position = new Vector2(70, 434) + ext;
                this.btBattle.Position = new Vector2(265, 434) + ext;
                this.btDel.Position = new Vector2(265, 434) + ext;
                this.btStart.Position = new Vector2(70, 434) + ext;
                this.btUp.Position = new Vector2(510, 434) + ext;
                this.btDown.Position = new Vector2(620, 434) + ext;
                this.extPos = new Vector2(0, 10);
            }
            else//1280*720
            {
                Vector2 ext = new Vector2(60, 60) + new Vector2(0, 225);
                this.btHero.Position = new Vector2(70, 434) + ext;
                this.btBattle.Position = new Vector2(265, 434) + ext;
                this.btDel.Position = new Vector2(265, 434) + ext;
                this.btStart.Position = new Vector2(70, 434) + ext;
                this.btUp.Position = new Vector2(510, 434) + ext;
                this.btDown.Position = new Vector2(620, 434) + ext;
                this.extPos = new Vector2(60, 60);
            }


            base.SetPosition();
        }
        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // When UpdatePre returns true, the whole frame is skipped, including base.Update.
            if (this.UpdatePre(gameTime))
            {
                return;
            }

            // Input is ignored until the screen has been open for more than 0.5, but base.Update
            // still runs each frame.
            if (this.EntryTime > 0.5f)
            {
                // An open pop-up is modal: it alone is updated and nothing else on the screen
                // reacts.
                if (PopUpPanel != null)
                {
                    this.PopUpPanel.Update(Vector2.Zero, gameTime);
                    return;
                }
                else
                {
                    // Cloud status is processed on every frame that has no pop-up; an open cloud
                    // sync panel then takes all input.
                    SummaryManager.ProcessCloudStatus();

                    if (this.cloudSyncPanel != null)
                    {
                        this.cloudSyncPanel.Update(Vector2.Zero, gameTime);
                        return;
                    }
                    else
                    {

                        // Crossfade trace with boardChange true: when boardTime reaches 0.25,
                        // boardAlpha1 = 0.6 * 0.75 = 0.45 and boardAlpha2 = 0.6 * 0.25 = 0.15.
                        // Clamping to 1 before computing makes the last frame land exactly on 0
                        // and 0.6, after which the fade ends and boardTime is reset.
                        if (boardChange != null)
                        {
                            boardTime += gameTime;
                            if (boardTime >= 1)
                            {
                                boardTime = 1;
                            }
                            if (boardChange == true)
                            {
                                boardAlpha1 = 0.6f * (1 - boardTime);
                                boardAlpha2 = 0.6f * boardTime;
                            }
                            else
                            {
                                boardAlpha1 = 0.6f * boardTime;
                                boardAlpha2 = 0.6f * (1 - boardTime);
                            }
                            if (boardTime >= 1)
                            {
                                boardChange = null;
                                boardTime = 0;
                            }
                        }
                        if (this.saveViewMode == SaveViewMode.List)
                        {
                            // All three buttons are enabled first and then disabled at the ends:
                            // btUp on page 1, and btDown on the last page or when there are no
                            // pages.
                            this.btBack.Enable = this.btUp.Enable = this.btDown.Enable = true;
                            if (this.pageid == 1)
                            {
                                this.btUp.Enable = false;
                            }
                            if (this.pageid == count || count == 0)
                            {
                                this.btDown.Enable = false;
                            }
                            this.btUp.Update();
                            this.btDown.Update();
                            // Only the buttons on the current page are re-enabled and updated, so
                            // buttons on other pages receive no input.
                            this.btSessionListPaged.ForEach((bt) =>
                            {

                                int i = btSessionList.IndexOf(bt);

                                if (this.gamePlayMode == GamePlayMode.HeroMode)
                                {

                                    // In load mode a slot is pressable only when its entry is
                                    // Exist, Complete or Error and the scan has finished; None
                                    // (empty) and Loading slots stay disabled. Error slots stay
                                    // pressable so that opening one runs a reparse.
                                    if (SummaryManager.LocalSummary != null && SummaryManager.LocalSummary.HeroList != null && SummaryManager.LocalSummary.HeroList.Count > 0)
                                    {
                                        if (this.saveLoadMode == SaveLoadScreenMode.Load)
                                        {
                                            if (SummaryManager.LocalSummary.HeroList.Count > i)
                                            {
                                                if ((SummaryManager.LocalSummary.HeroList[i].GameDataLoadState == GameDataLoadState.Exist
                                                    || SummaryManager.LocalSummary.HeroList[i].GameDataLoadState == GameDataLoadState.Complete
                                                    || SummaryManager.LocalSummary.HeroList[i].GameDataLoadState == GameDataLoadState.Error)
                                                    && isSessionReady)
                                                {
                                                    bt.Enable = true;
                                                }
                                                else
                                                {
                                                    bt.Enable = false;
                                                }
                                            }
                                        }
                                        else if (this.saveLoadMode == SaveLoadScreenMode.Save)
                                        {
                                            // In save mode every slot becomes pressable once the
                                            // scan is ready, whatever its current state.
                                            if (SummaryManager.LocalSummary.HeroList.Count > i)
                                            {
                                                bt.Enable = isSessionReady;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        bt.Enable = false;
                                    }
                                }
                                else
                                {
                                    if (SummaryManager.LocalSummary != null && SummaryManager.LocalSummary.BattleList != null && SummaryManager.LocalSummary.BattleList.Count > 0)
                                    {
                                        if (this.saveLoadMode == SaveLoadScreenMode.Load)
                                        {
                                            if (SummaryManager.LocalSummary.BattleList.Count > i)
                                            {
                                                if ((SummaryManager.LocalSummary.BattleList[i].GameDataLoadState == GameDataLoadState.Exist
                                                    || SummaryManager.LocalSummary.BattleList[i].GameDataLoadState == GameDataLoadState.Complete
                                                    || SummaryManager.LocalSummary.BattleList[i].GameDataLoadState == GameDataLoadState.Error
                                                    ) && isSessionReady)
                                                {
                                                    bt.Enable = true;
                                                }
                                                else
                                                {
                                                    bt.Enable = false;
                                                }
                                            }
                                        }
                                        else if (this.saveLoadMode == SaveLoadScreenMode.Save)
                                        {
                                            if (SummaryManager.LocalSummary.BattleList.Count > i)
                                            {
                                                bt.Enable = isSessionReady;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bt.Enable = false;
                                    }
                                }

                                // Slot 0 is never a manual save target, but it can still be
                                // loaded.
                                if (i == 0 && this.saveLoadMode == SaveLoadScreenMode.Save)  //自动回档禁用保存
                                {
                                    bt.Enable = false;
                                }
                                bt.Update();
                            });
                            this.btHero.Update();
                            this.btBattle.Update();
                        }
                        else
                        {
                            // Detail buttons by state: Loading disables both; None or Error allows
                            // only delete; Complete allows start once the expand is parsed. An
                            // Exist state matches no branch and keeps whatever enable values the
                            // buttons already had.
                            if (currentGameData != null)
                            {
                                if (currentGameData.GameDataLoadState == GameDataLoadState.Loading)
                                {
                                    btStart.Enable = btDel.Enable = false;
                                }
                                else if (currentGameData.GameDataLoadState == GameDataLoadState.None || currentGameData.GameDataLoadState == GameDataLoadState.Error)
                                {
                                    btStart.Enable = false;
                                    btDel.Enable = true;
                                }
                                else if (currentGameData.GameDataLoadState == GameDataLoadState.Complete)
                                {
                                    btStart.Enable = currentGameDataExpand != null;
                                    btDel.Enable = true;
                                }
                            }
                            else
                            {
                                btStart.Enable = false;
                                btDel.Enable = true;
                            }

                            btStart.Update();
                            btDel.Update();
                        }
                    }
                }
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Only the screenshot texture is disposed here; the slot buttons draw through
        /// CacheManager.
        /// </summary>
        public override void UnloadContent()
        {
            if (screenShotTex != null)
            {
                screenShotTex.Dispose();
                screenShotTex = null;
            }

            base.UnloadContent();
        }
        /// <summary>
        /// Draws the base screen, then the two crossfading boards, then either the list or the
        /// detail view, then the cloud panel on top, and finally DrawAfter.
        /// </summary>
        public override void Draw()
        {
            base.Draw();
            if (SeasonBase.Product != "CreatorsSeason")
            {
                // Both boards share one position and scale; their alphas from Update decide which
                // one shows.
                CacheManager.Draw("MainMenu\\TaoyuanJieyi", this.posWhiteBoard, null, Color.White * this.boardAlpha1, SpriteEffects.None, this.whiteScale);
                CacheManager.Draw("MainMenu\\ChiBiZhiZhan", this.posWhiteBoard, null, Color.White * this.boardAlpha2, SpriteEffects.None, this.whiteScale);
            }
            if (this.saveViewMode == SaveViewMode.List)
            {
                this.btUp.Draw();
                this.btDown.Draw();
                this.btHero.Draw();
                CacheManager.DrawString(LightAncient, "英雄模式", this.btHero.Position + new Vector2(7, 6), this.btHero.MouseOver || this.btHero.Selected ? Color.White : Color.Black);
                this.btBattle.Draw();
                CacheManager.DrawString(LightAncient, "战役模式", this.btBattle.Position + new Vector2(7, 6), this.btBattle.MouseOver || this.btBattle.Selected ? Color.White : Color.Black);
                // Each read of btSessionListPaged repaginates, so this check and the loop below
                // each recompute the page.
                if (btSessionListPaged != null && btSessionListPaged.Count > 0)
                {
                    this.btSessionListPaged.ForEach((bt) =>
                    {
                        if (bt != null && this.btSessionList != null && this.btSessionList.Count > 0)
                        {
                            bt.Draw();
                            int i = btSessionList.IndexOf(bt);
                            // Slot numbers are shown one-based, so index 0 is labelled 1.
                            CacheManager.DrawString(LightAncient, (i + 1).ToString(), bt.Position + new Vector2(-22, 13), SeasonColor.DarkRed);
                            if (this.gamePlayMode == GamePlayMode.HeroMode)
                            {
                                // The list must hold at least i + 1 entries before slot i is read.
                                if (SummaryManager.LocalSummary != null && SummaryManager.LocalSummary.HeroList != null && SummaryManager.LocalSummary.HeroList.Count >= (i + 1))
                                {
                                    GameDataExpandLite lite = SummaryManager.LocalSummary.HeroList[i];
                                    if (lite != null)
                                    {
                                        // A slot still being parsed shows only the loading
                                        // caption.
                                        if (lite.GameDataLoadState == GameDataLoadState.Loading)
                                        {
                                            CacheManager.DrawString(LightAncient, "读取中...", bt.Position + new Vector2(95, 13));
                                        }
                                        else if (lite.GameDataLoadState == GameDataLoadState.Exist
                                            || lite.GameDataLoadState == GameDataLoadState.Complete
                                            || lite.GameDataLoadState == GameDataLoadState.Error)
                                        {
                                            // Hero slots draw their frame, avatar and text only
                                            // when the entry has a Title; Error slots still get
                                            // the red error mark below.
                                            if (!string.IsNullOrEmpty(lite.Title))
                                            {
                                                CacheManager.Draw("MainMenu\\GeneralBorder3", bt.Position + new Vector2(30, 1));

                                                if (!string.IsNullOrEmpty(lite.Avatar))
                                                {
                                                    string avatarPic = lite.Avatar;
                                                    if (!string.IsNullOrEmpty(avatarPic))
                                                    {
                                                        CacheManager.DrawGeneralAvatar(avatarPic, bt.Position + new Vector2(32, 3) + new Vector2(-3, -3), 1, .47f);
                                                    }
                                                }
                                                if (!string.IsNullOrEmpty(lite.Act) && !string.IsNullOrEmpty(lite.Chapter))
                                                {
                                                    // Shows the second space-separated token of Act and
                                                    // the text between the two chapter markers. For
                                                    // example, a chapter of the form 第N篇 splits into "",
                                                    // "N", "", so tmp3[1] is N.
                                                    string[] tmp2 = lite.Act.Split(' ');
                                                    string[] tmp3 = lite.Chapter.Split(new string[] { "第", "篇" }, StringSplitOptions.None);
                                                    // If either split yields fewer than two parts, no
                                                    // act or chapter text is drawn.
                                                    if (tmp2 != null && tmp2.Length > 1 && tmp3 != null && tmp3.Length > 1)
                                                    {
                                                        CacheManager.DrawString(LightAncient, tmp2[1] + " " + tmp3[1], bt.Position + new Vector2(95, 13));
                                                    }
                                                }
                                                // The date-and-place line is drawn only when year,
                                                // month and residence are all present.
                                                if (!string.IsNullOrEmpty(lite.Year) && !string.IsNullOrEmpty(lite.Month) && !string.IsNullOrEmpty(lite.Residence))
                                                {
                                                    CacheManager.DrawString(LightAncient, string.Format("{0}年{1}月 {2}", lite.Year, lite.Month, lite.Residence), bt.Position + new Vector2(28, 55), Color.Black);
                                                }
                                            }
                                            if (lite.GameDataLoadState == GameDataLoadState.Error)
                                            {
                                                CacheManager.DrawString(LightAncient, "出错", bt.Position + new Vector2(220, 55), Color.Red);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Battle slots draw the frame even without a Title, and show a
                                // placeholder name when the Title is empty.
                                if (SummaryManager.LocalSummary != null && SummaryManager.LocalSummary.BattleList != null && SummaryManager.LocalSummary.BattleList.Count > 0 && SummaryManager.LocalSummary.BattleList.Count > i)
                                {
                                    GameDataExpandLite lite = SummaryManager.LocalSummary.BattleList[i];
                                    if (lite != null)
                                    {
                                        if (lite.GameDataLoadState == GameDataLoadState.Loading)
                                        {
                                            CacheManager.DrawString(LightAncient, "读取中...", bt.Position + new Vector2(95, 13));
                                        }
                                        else if (lite.GameDataLoadState == GameDataLoadState.Exist
                                            || lite.GameDataLoadState == GameDataLoadState.Complete
                                            || lite.GameDataLoadState == GameDataLoadState.Error
                                            )
                                        {
                                            CacheManager.Draw("MainMenu\\GeneralBorder3", bt.Position + new Vector2(30, 1));
                                            if (lite != null && !string.IsNullOrEmpty(lite.Avatar))
                                            {
                                                string avatarPic = lite.Avatar;
                                                if (!string.IsNullOrEmpty(avatarPic))
                                                {
                                                    CacheManager.DrawGeneralAvatar(avatarPic, bt.Position + new Vector2(32, 3) + new Vector2(-3, -3), 1, .47f);
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(lite.CitiesNumber))
                                            {
                                                // The title is shortened with WordsSubString(title,
                                                // 4, 0) before the city count, and the whole line is
                                                // drawn only when CitiesNumber is set.
                                                CacheManager.DrawString(LightAncient, (string.IsNullOrEmpty(lite.Title) ? "未命名" : WordTools.WordsSubString(lite.Title, 4, 0)) + " " + lite.CitiesNumber + "城", bt.Position + new Vector2(95, 13));
                                            }
                                            if (!string.IsNullOrEmpty(lite.Year) && !string.IsNullOrEmpty(lite.Month) && !string.IsNullOrEmpty(lite.Residence))
                                            {
                                                CacheManager.DrawString(LightAncient, string.Format("{0}年{1}月 {2}", lite.Year, lite.Month, lite.Residence), bt.Position + new Vector2(28, 55), Color.Black);
                                            }
                                            if (lite.GameDataLoadState == GameDataLoadState.Error)
                                            {
                                                CacheManager.DrawString(LightAncient, "出错", bt.Position + new Vector2(220, 55), Color.Red);
                                            }
                                        }
                                    }
                                }
                            }

                            // Slot 0 carries an extra label on every page view in which it
                            // appears, matching the save block applied to it in Update.
                            if (i == 0)
                            {
                                CacheManager.DrawString(LightAncient, "自动", bt.Position + new Vector2(307, 13), SeasonColor.DarkRed);
                            }
                        }

                    });
                }
            }
            else
            {
                // Detail view for currentGameData; every position is shifted by extPos for the
                // current resolution.
                CacheManager.Draw("MainMenu\\GeneralBorder4", new Vector2(100, 120) + extPos);
                if (this.currentGameData != null)
                {
                    if (!string.IsNullOrEmpty(currentGameData.Avatar))
                    {
                        CacheManager.DrawGeneralAvatar(currentGameData.Avatar, new Vector2(104, 124) + new Vector2(-3, -3) + extPos, 1, 1.47f);
                    }
                    CacheManager.Draw("MainMenu\\ScreenBorder", new Vector2(350, 160) + extPos);

                    if (this.screenShotTex != null)
                    {
                        // The screenshot is drawn directly through the sprite batch at scale
                        // 0.494, inside the frame drawn just above.
                        CoreGame.Current.spriteBatch.Draw(screenShotTex, new Vector2(352, 162) + extPos, null, Color.White, 0f, Vector2.Zero, .494f, SpriteEffects.None, 0);
                    }
                    if (!string.IsNullOrEmpty(currentGameData.HeroViewName))
                    {
                        CacheManager.DrawString(LightAncient, currentGameData.HeroViewName, new Vector2(125, 280) + extPos, SeasonColor.DarkRed);
                    }
                    if (!string.IsNullOrEmpty(currentGameData.CitiesNumber))
                    {
                        CacheManager.DrawString(LightAncient, currentGameData.CitiesNumber.ToString() + "座城池", new Vector2(100, 340) + extPos, Color.Black, 0f, Vector2.Zero, .8f, SpriteEffects.None, .0f);
                    }
                    if (!string.IsNullOrEmpty(currentGameData.Year) && !string.IsNullOrEmpty(currentGameData.Month) && !string.IsNullOrEmpty(currentGameData.Residence))
                    {
                        CacheManager.DrawString(LightAncient, string.Format("{0}年{1}月 {2}", currentGameData.Year, currentGameData.Month, currentGameData.Residence), new Vector2(50, 375) + extPos, Color.Black, 0f, Vector2.Zero, .8f, SpriteEffects.None, .0f);
                    }
                    // The detail view overwrites seasonTitle on each draw: hero slots use the
                    // second token of Act, while battle slots use a fixed label when English
                    // contains "-" and the Title otherwise.
                    if (this.saveViewMode == SaveViewMode.OneHero)
                    {
                        if (!string.IsNullOrEmpty(currentGameData.Act) && !string.IsNullOrEmpty(currentGameData.Chapter))
                        {
                            string[] actParts = currentGameData.Act.Split(' ');
                            if (actParts.Length > 1)
                            {
                                seasonTitle = actParts[1];
                            }
                            CacheManager.DrawString(LightAncient, currentGameData.Chapter, new Vector2(320, 115) + extPos, SeasonColor.DarkRed);
                        }
                    }
                    else
                    {
                        seasonTitle = CommonTools.NullToString(currentGameData.English).Contains("-") ? "自创战役" : CommonTools.NullToString(currentGameData.Title);
                        if (!string.IsNullOrEmpty(currentGameData.Chapter))
                        {
                            CacheManager.DrawString(LightAncient, currentGameData.Chapter, new Vector2(440, 115) + extPos, SeasonColor.DarkRed);
                        }
                    }
                    // The status text sits to the right of the delete button: a loading caption
                    // while the parse runs and an error caption after it fails.
                    if (currentGameData.GameDataLoadState == GameDataLoadState.Loading)
                    {
                        CacheManager.DrawString(LightAncient, "加载中...", btDel.Position + new Vector2(160, 6), Color.White);
                    }
                    else if (currentGameData.GameDataLoadState == GameDataLoadState.Error)
                    {
                        CacheManager.DrawString(LightAncient, "解析错误", btDel.Position + new Vector2(160, 6), Color.White);
                    }
                }
                this.btStart.Draw();
                CacheManager.DrawString(LightAncient, "开启进度", this.btStart.Position + new Vector2(7, 6), this.btStart.MouseOver || this.btStart.Selected ? Color.White : Color.Black);
                this.btDel.Draw();
                CacheManager.DrawString(LightAncient, "删除进度", this.btDel.Position + new Vector2(7, 6), this.btDel.MouseOver || this.btDel.Selected ? Color.White : Color.Black);
            }

            // The cloud panel is drawn after both views so it covers them while it is visible.
            if (cloudSyncPanel != null && cloudSyncPanel.Visible)
            {
                cloudSyncPanel.Draw();
            }

            this.DrawAfter();
        }

        public void Refresh()
        {
        }
        /// <summary>
        /// Holds the scan task started by GetSessionList; ProcessLoading sets it back to null when
        /// it finishes.
        /// </summary>
        SeasonTask task;

        /// <summary>
        /// Runs the scan as two steps on a background task. Each step has its own try block, so a
        /// failure while checking files is logged and ProcessLoading still runs.
        /// </summary>
        void GetSessionList()
        {
            task = new SeasonTask(() =>
            {

                bool[] heroFileExists = null;
                bool[] battleFileExists = null;

                try
                {
                    ProcessFileExist(ref heroFileExists, ref battleFileExists);
                }
                catch (Exception ep)
                {
                    WebTools.TakeWarnMsg("处理进度列表失败:ProcessFileExist", "ProcessFileExist:", ep);
                }

                try
                {
                    ProcessLoading(ref heroFileExists, ref battleFileExists);
                }
                catch (Exception ep)
                {
                    WebTools.TakeWarnMsg("处理进度列表失败:ProcessLoading", "ProcessLoading:", ep);
                }
            });
            task.Start();
        }

        /// <summary>
        /// Reads the summary, checks the 30 hero and 30 battle files in one call per mode, and
        /// brings each summary entry's state in line with the disk. Names are one-based: slot 0
        /// maps to Hero-1.jso and slot 29 to Hero-30.jso. In load mode both lists are processed; in
        /// save mode only the current mode's list is.
        /// </summary>
        void ProcessFileExist(ref bool[] heroFileExists, ref bool[] battleFileExists)
        {
            SummaryManager.ReadLocalSummary();

            List<string> heroFilenames = new List<string>();
            List<string> battleFilenames = new List<string>();
            for (int i = 0; i < 30; i++)
            {
                heroFilenames.Add(string.Format("{0}-{1}.jso", "Hero", i + 1));
                battleFilenames.Add(string.Format("{0}-{1}.jso", "Battle", i + 1));
            }

            heroFileExists = SeasonBase.Current.UserFileExist(heroFilenames.ToArray());
            battleFileExists = SeasonBase.Current.UserFileExist(battleFilenames.ToArray());

            for (int i = 0; i < 30; i++)
            {
                if (this.saveLoadMode == SaveLoadScreenMode.Load || (this.saveLoadMode == SaveLoadScreenMode.Save && this.gamePlayMode == GamePlayMode.HeroMode))
                {
                    GameDataExpandLite lite = null;

                    // SummaryManager.LocalSummary must be non-null after ReadLocalSummary; only
                    // the lists inside it are created here when they are missing.
                    if (SummaryManager.LocalSummary.HeroList == null)
                    {
                        SummaryManager.LocalSummary.HeroList = new List<GameDataExpandLite>();
                    }
                    // Appends one empty entry for each missing index, so the list holds at least
                    // 30 entries after the loop.
                    if (SummaryManager.LocalSummary.HeroList.Count <= i)
                    {
                        lite = new GameDataExpandLite();
                        SummaryManager.LocalSummary.HeroList.Add(lite);
                    }

                    //刷新进度
                    {
                        lite = SummaryManager.LocalSummary.HeroList[i];
                        // Complete is lowered to Exist so each scan starts from a known state. An
                        // existing file whose entry is None or lacks DataFileLite, FileNames or
                        // CustomAvatars is queued as Loading; entries with full metadata stay
                        // Exist and are not parsed again.
                        if (lite.GameDataLoadState == GameDataLoadState.Complete)
                        {
                            lite.GameDataLoadState = GameDataLoadState.Exist;
                        }
                        // Example: for slot 4, if Hero-5.jso exists and the entry is None, it
                        // becomes Loading with File Hero-5.jso and Picture Hero-5.jpg.
                        if (heroFileExists[i])
                        {
                            if (lite.GameDataLoadState == GameDataLoadState.None || lite.DataFileLite == null || lite.DataFileLite.FileNames == null || lite.CustomAvatars == null)
                            {
                                lite.GameDataLoadState = GameDataLoadState.Loading;
                                lite.File = heroFilenames[i];
                                lite.Picture = string.Format("{0}-{1}.jpg", "Hero", i + 1);
                            }
                        }
                        else
                        {
                            // When the file is gone, an Exist entry drops to None and shows as
                            // empty; an Error entry stays Error.
                            if (lite.GameDataLoadState == GameDataLoadState.Exist)
                            {
                                lite.GameDataLoadState = GameDataLoadState.None;
                            }
                        }
                    }
                }
                if (this.saveLoadMode == SaveLoadScreenMode.Load || (this.saveLoadMode == SaveLoadScreenMode.Save && this.gamePlayMode == GamePlayMode.BattleMode))
                {
                    GameDataExpandLite lite = null;
                    if (SummaryManager.LocalSummary.BattleList == null)
                    {
                        SummaryManager.LocalSummary.BattleList = new List<GameDataExpandLite>();
                    }
                    if (SummaryManager.LocalSummary.BattleList.Count <= i)
                    {
                        lite = new GameDataExpandLite();
                        SummaryManager.LocalSummary.BattleList.Add(lite);
                    }
                    //刷新进度
                    {
                        lite = SummaryManager.LocalSummary.BattleList[i];
                        // Same reconciliation as the hero list, using Battle-N.jso and
                        // Battle-N.jpg names.
                        if (lite.GameDataLoadState == GameDataLoadState.Complete)
                        {
                            lite.GameDataLoadState = GameDataLoadState.Exist;
                        }
                        if (battleFileExists[i])
                        {
                            if (lite.GameDataLoadState == GameDataLoadState.None || lite.DataFileLite == null || lite.DataFileLite.FileNames == null || lite.CustomAvatars == null)
                            {
                                lite.GameDataLoadState = GameDataLoadState.Loading;
                                lite.File = battleFilenames[i];
                                lite.Picture = string.Format("{0}-{1}.jpg", "Battle", i + 1);
                            }
                        }
                        else
                        {
                            if (lite.GameDataLoadState == GameDataLoadState.Exist)
                            {
                                lite.GameDataLoadState = GameDataLoadState.None;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses every entry that ProcessFileExist queued as Loading, one slot at a time in index
        /// order, checking IsStart before each slot so a start or back press ends the walk early.
        /// It reads the same lists that ProcessFileExist prepared for the current modes, so indices
        /// 0 to 29 exist there.
        /// </summary>
        void ProcessLoading(ref bool[] heroFileExists, ref bool[] battleFileExists)
        {
            for (int i = 0; i < 30; i++)
            {
                if (IsStart)
                {
                    break;
                }
                if (this.saveLoadMode == SaveLoadScreenMode.Load || (this.saveLoadMode == SaveLoadScreenMode.Save && this.gamePlayMode == GamePlayMode.HeroMode))
                {
                    GameDataExpandLite lite = null;
                    lite = SummaryManager.LocalSummary.HeroList[i];

                    if (lite.GameDataLoadState == GameDataLoadState.Loading)
                    {
                        ProcessGameDataLite(heroFileExists[i], i, lite, GamePlayMode.HeroMode);
                    }

                }
                if (this.saveLoadMode == SaveLoadScreenMode.Load || (this.saveLoadMode == SaveLoadScreenMode.Save && this.gamePlayMode == GamePlayMode.BattleMode))
                {
                    GameDataExpandLite lite = null;
                    lite = SummaryManager.LocalSummary.BattleList[i];

                    if (lite.GameDataLoadState == GameDataLoadState.Loading)
                    {
                        ProcessGameDataLite(battleFileExists[i], i, lite, GamePlayMode.BattleMode);
                    }
                }
            }
            // These steps run even after an early break, so the slot buttons become enabled and
            // the states found so far are saved.
            task = null;
            isSessionReady = true;
            SummaryManager.SaveLocalSummary();
        }

        /// <summary>
        /// Parses one queued slot into the shared currentGameDataExpand field and lets
        /// GetExpandLite refresh the summary entry from it. When the file is flagged as missing,
        /// nothing is read, and a null field takes the error path.
        /// </summary>
        void ProcessGameDataLite(bool fileExists, int index, GameDataExpandLite lite, GamePlayMode mode)
        {
            string filename = "";
            try
            {
                if (fileExists)
                {
                    filename = lite.File;
                    currentGameDataExpand = SimpleSerializer.DeserializeJsonFile<GameDataExpand>(lite.File);
                }

                if (currentGameDataExpand == null)
                {
                    // The message carries the existence flag and the file name, so the log shows
                    // which slot failed and whether its file was there.
                    throw new Exception(fileExists + " " + filename);
                }
                else
                {
                    //获取基本信息
                    bool changed = false;
                    SummaryManager.GetExpandLite(lite, index, currentGameDataExpand, mode, ref changed);
                }
            }
            catch (Exception ex)
            {
                // On any failure the entry is marked Error, which keeps it pressable in load mode
                // and shows the error mark in the list, and SeasonBase.SessionActive is set to
                // true before the warning is logged.
                SeasonBase.SessionActive = true;
                lite.GameDataLoadState = GameDataLoadState.Error;
                SanguoSeason.Tools.WebTools.TakeWarnMsg("读取用户进度失败:" + filename, "ProcessGameDataLite:", ex);
            }
        }
    }
}
