/*
 * Runs the shared screen for one building inside a city view, for an abstract panel that
 * building-specific subclasses extend. The constructor records the building, its city, its
 * generals and, in story games, a scripted SeasonPlay. LoadContent builds the pager buttons, one
 * avatar button per general and one command button per entry in buttonCommands, applies any story
 * progress and opens its dialogue, then enters the first state through ChangeViewState. A state
 * change updates cityViewType and reshows the needed buttons; the dialogue stepping in
 * NextDialogue and the back logic in ProcessGoBack both return to backViewType. Each frame, Update
 * handles back presses and command clicks before calling the virtual HandleInput. DrawPre and
 * DrawBase then draw the background and the content chosen by showViewType and cityViewType.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SanguoSeason.GameObjects;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.Tools;
using SanguoSeason.GamePanels.ControlPanels;
using SeasonContracts;
using SanguoSeasonGame.GameManager;
#endregion
namespace SanguoSeason.GamePanels.ContentPanels
{
    /// <summary>
    /// Subclasses are expected to supply mainViewType, buttonCommands, entryDialogue,
    /// generalDialogue and dialogueList2; this class reads them but never assigns them, so
    /// LoadContent and the draw helpers depend on them having values.
    /// </summary>
    public abstract class CityContentPanel : ContentPanel
    {
        #region No Properties

        #region Private variables

        /// <summary> 大都市内建筑的类型 </summary>
        protected BuildingType cityBuildType;

        /// <summary> 大都市内建筑的主菜单 </summary>
        protected CityViewType mainViewType;

        /// <summary> 大都市内建筑的当前菜单 </summary>
        protected CityViewType preViewType;

        /// <summary> 大都市内建筑的BACK菜单 </summary>
        protected CityViewType backViewType;

        /// <summary> 大都市内建筑的现菜单 </summary>
        protected CityViewType cityViewType;

        /// <summary> 大都市内建筑的现显示菜单 </summary>
        protected CityViewType showViewType;

        /// <summary> 大都市内建筑的武将图标列表 </summary>
        protected List<ButtonTexture> arb = new List<ButtonTexture>();

        /// <summary> 大都市内建筑的功能菜单列表 </summary>
        protected List<ButtonTexture> btCommands;

        /// <summary> 大都市内建筑的翻页按钮列表 </summary>
        protected List<ButtonTexture> btPagerControls;

        /// <summary> 根据Name名字获取的按键 </summary>
        protected Dictionary<string, ButtonTexture> diMainList = new Dictionary<string, ButtonTexture>();

        /// <summary>
        /// The treasure owner picked by pressing a treasure border button; its Amount becomes both
        /// the maximum and the allowed number of numericSetTexture.
        /// </summary>
        protected TreasureOwner viewTreasureOwner;
        /// <summary> 武将可占有的城市武将列表 </summary>
        protected List<GeneralData> generalList = new List<GeneralData>();

        /// <summary> 现查看的武将 </summary>
        protected GeneralData viewGeneral;

        /// <summary> 选择数字 </summary>
        protected NumericSetTexture numericSetTexture;

        /// <summary> 当前对话位置 </summary>
        protected int dialogueIndex;

        /// <summary> 翻页位置 </summary>
        protected int currentGeneralPage;
        protected int currentPage;
        /// <summary>
        /// The building this panel shows; its Name selects the building picture in DrawPre and is
        /// parsed into cityBuildType.
        /// </summary>
        public Building CurrentBuild;

        /// <summary> 获取大都市的基本信息 </summary>
        protected CityData cityData;

        /// <summary> 入门对话 </summary>
        protected Dialogue entryDialogue;

        /// <summary>  武将对话 </summary>
        protected Dialogue generalDialogue;
        protected Dialogue treasureDialogue;


        /// <summary> 对话通用列表 </summary>
        protected List<Dialogue> dialogueList2;

        /// <summary> 回退对话 </summary>
        protected List<Dialogue> preDialogueList;

        /// <summary> 现用于显示的对话列表 </summary>
        protected List<Dialogue> dialogueList;

        /// <summary> 现播放的对话</summary>
        public Dialogue currentDialogue;

        /// <summary>
        /// When non-empty, DrawDialogue shows this text in place of the dialogue's own ContentFull.
        /// </summary>
        protected string message = "";

        /// <summary> 武将本次播放数据 </summary>
        protected SeasonPlay seasonPlay;

        /// <summary> 按钮命令 </summary>
        protected string[] buttonCommands;

        /// <summary> 按键命令的按钮 </summary>
        protected List<ButtonTexture> btTreasureList = new List<ButtonTexture>();

        /// <summary>
        /// ChangeViewStateBase sets this to null, and ChangeViewState builds one treasure button
        /// per entry in the same order, so a button's index in btTreasureList finds its owner here.
        /// </summary>
        protected List<TreasureOwner> treasureOwnerList;

        /// <summary> 文字文本位置 </summary>
        protected Vector2 textTexturePositon = new Vector2(18, 15);
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        ///  用 GameView-City 查询各个建筑
        /// </summary>
        public CityContentPanel(Building build,CityData cd):base()
        {
            // Case-insensitive parse; a building name that matches no BuildingType member makes
            // Enum.Parse throw and the panel is not built.
            cityBuildType = (BuildingType)Enum.Parse(typeof(BuildingType), build.Name, true);
            arb = new List<ButtonTexture>();
            cityData = cd;
            CurrentBuild = build;
            generalList = build.GeneralDataList.NullToEmptyList();
            // Only story games look up a SeasonPlay, keyed by city name and building name; when
            // none is found, LoadContent skips the scripted dialogue.
            if (Session.Singleton.GameDataExpand.GameType == GameType.Storys)
            {
                seasonPlay = ActionManager.GetSeasonPlay(cd.Name, build.Name);
            }
        }
        #endregion

        #region LoadContent  UnloadContent
        public override void LoadContent()
        {
            // The order of additions fixes the indices: 0 Left, 1 Back, 2 Right, 3 buy, 4 sell, 5
            // Back, 6 Left, 7 Right, 8 read. HandleMainList uses indices 6 and 7 as the general
            // pager.
            btPagerControls = new List<ButtonTexture>();

            var bt = new ButtonTexture("Share\\LeftAndRight", "Left", backPos + new Vector2(135, 418));
            btPagerControls.Add(bt);

            bt = new ButtonTexture("Share\\Back", "Back", backPos + new Vector2(490, 415));
            btPagerControls.Add(bt);

            bt = new ButtonTexture("Share\\LeftAndRight", "Right", backPos + new Vector2(300, 418));
            btPagerControls.Add(bt);
            bt = new ButtonTexture("Share\\Button-Light", "Button-Light", backPos + new Vector2(250, 425));
            bt.ViewText = "购买"; bt.ViewTextPos = new Vector2(15, 0);
            bt.ViewTextColor1 = SeasonColor.ShadowBlack;
            bt.ViewTextColor2 = Color.White;
            btPagerControls.Add(bt);

            bt = new ButtonTexture("Share\\Button-Light", "Button-Light", backPos + new Vector2(207, 425));
            bt.ViewText = "出售"; bt.ViewTextPos = new Vector2(15, 0);
            bt.ViewTextColor1 = SeasonColor.ShadowBlack;
            bt.ViewTextColor2 = Color.White;
            btPagerControls.Add(bt);

            bt = new ButtonTexture("Share\\Back", "Back", backPos + new Vector2(490, 415));
            btPagerControls.Add(bt);

            bt = new ButtonTexture("Share\\LeftAndRight", "Left", backPos + new Vector2(148, 428));
            btPagerControls.Add(bt);

            bt = new ButtonTexture("Share\\LeftAndRight", "Right", backPos + new Vector2(300, 428));
            btPagerControls.Add(bt);
            bt = new ButtonTexture("Share\\Button-Light", "Button-Light", backPos + new Vector2(250, 425));
            bt.ViewText = "读书"; bt.ViewTextPos = new Vector2(15, 0);
            bt.ViewTextColor1 = SeasonColor.ShadowBlack;
            bt.ViewTextColor2 = Color.White;
            btPagerControls.Add(bt);

            // Every pager button starts hidden; HandleMainList shows 6 and 7 only when there is a
            // page to turn to.
            btPagerControls.ForEach(b0 => b0.Visible = false);
            arb = new List<ButtonTexture>();
            if (generalList != null && generalList.Count > 0)
            {
                for (int i = 0; i < generalList.Count; i++)
                {
                    // Lays avatars out as 4 columns 99 px apart and 2 rows 140 px apart. The slot
                    // repeats every 8 generals, matching the 8-per-page paging: i=5 gives
                    // x=18+99=117, y=146+140=286, and i=13 lands on that same slot on page two.
                    ButtonTexture bti = new ButtonTexture("CityView\\AvatarBoard", "AvatarBoard", backPos + new Vector2(18 + i % 4 * 99, 146 + (i / 4 % 2) * 140));
                    // The general's Name is the link HandleMainList uses to find the general
                    // behind a pressed avatar.
                    bti.ID = generalList[i].Name;
                    arb.Add(bti);
                }
            }

            // backViewType is the state that both the end of a dialogue and the back logic return
            // to.
            backViewType = mainViewType;
            if (seasonPlay != null)
            {
                // An initiative story play opens straight into the chat state rather than the
                // building's main menu.
                if (seasonPlay.Initiative) { cityViewType = CityViewType.Chat; }
                // Keeps the previous dialogue list before it is replaced by the story's dialogue.
                preDialogueList = dialogueList;
                dialogueList = ActionManager.GetDialogueList(seasonPlay.DialogueBasics);
                // Session progress is advanced as soon as the panel loads, before any of the story
                // dialogue is played.
                if (!string.IsNullOrEmpty(seasonPlay.NextAct)) Session.Singleton.GameDataExpand.CurrentAct = seasonPlay.NextAct;
                if (!string.IsNullOrEmpty(seasonPlay.NextChapter)) Session.Singleton.GameDataExpand.CurrentChapter = seasonPlay.NextChapter;
                if (seasonPlay.NextSection != null) Session.Singleton.GameDataExpand.CurrentSection = seasonPlay.NextSection;
                // The new chapter is performed only when the city view exits; each LoadContent
                // with such a play adds another handler.
                if (!string.IsNullOrEmpty(seasonPlay.NextAct) || !string.IsNullOrEmpty(seasonPlay.NextChapter))
                {
                    ControlPanel.Current.OnExitCityView += (sender, e) => { ActionManager.PerformNewChapter(); };
                }
                // viewGeneral is still null here, so this shows the first entry of the story
                // dialogueList; an empty list instead ends the chat and returns to backViewType.
                NextDialogue();
            }
            btCommands = new List<ButtonTexture>();

            // With no buttonCommands the panel gets no command buttons.
            var buttonCommandsList = (buttonCommands == null ? new string[] { } : buttonCommands).NullToEmptyList();
            buttonCommandsList.ForEach(bc =>
            {
                // Created with no position; SetMainPositionList places the visible ones later.
                var btMain = new ButtonTexture("Share\\Button2", "Button2", null) { ID = bc, ViewText = bc.ConvertCityCommand(), ViewTextColor1 = Color.Black, ViewTextColor2 = Color.White, ViewTextPos = new Vector2(12, 1) };
                btCommands.Add(btMain);
            }
            );

            // Cleared so LoadContent can run again. Dictionary.Add throws if two commands share an
            // ID.
            diMainList.Clear();
            btCommands.ForEach(bt0 =>
            {
                // A press passes the button as sender to the virtual ChangeViewState, so
                // subclasses decide how the command is handled.
                bt0.OnButtonPress += (sender, e) => ChangeViewState(bt0,null);
                this.diMainList.Add(bt0.ID, bt0);
            }
            );
            // No sender, so the current cityViewType is kept: Chat for an initiative play,
            // otherwise the value it already held.
            ChangeViewState(null,null);
        }
        #endregion

        #region Methods

        /// <summary> 处理状态共用函数 </summary>
        protected bool ChangeViewStateBase(object sender, ButtonPressEventArgs e)
        {
            // Shared state switch that returns true when it handled cityViewType and false for
            // states left to the caller. A non-null sender must be a ButtonTexture whose ID parses
            // to a CityViewType; a null sender means the caller already set cityViewType.
            preViewType = cityViewType;
            if (sender != null)
            {
                var bt = sender as ButtonTexture;
                cityViewType = (CityViewType)Enum.Parse(typeof(CityViewType), bt.ID, true);
            }
            // Resets the page and hides all pager and command buttons and treasures; each branch
            // below reshows only what its state needs.
            currentGeneralPage = 0;
            btPagerControls.ForEach(bt => { bt.Visible = false; });
            btCommands.ForEach(bt => { bt.Visible = false; });
            treasureOwnerList = null;
            btTreasureList = new List<ButtonTexture>();
            if (cityViewType == CityViewType.Chat)
            {
                // Entering chat always replays the dialogue from its first entry.
                dialogueIndex = 0;
                NextDialogue();
            }
            else if (cityViewType == CityViewType.BackToStreet)
            {
                // In tutorial mode the back-to-street command leaves the panel open.
                if (!Session.Singleton.GameDataExpand.IsTutorialMode) Exit();
            }
            else if (cityViewType == CityViewType.ViewGeneral)
            {
                // Requires commands with IDs Chat, ViewInfo, Employee and GoBack in diMainList
                // (otherwise the indexer throws), and a non-null viewGeneral.
                diMainList["Chat"].Visible = diMainList["ViewInfo"].Visible = diMainList["Employee"].Visible = diMainList["GoBack"].Visible = true;
                // Recruiting is disabled for a general whose Emperor is already the player's hero.
                diMainList["Employee"].Enable = viewGeneral.Emperor != Session.Singleton.GameDataExpand.BattleHeroName;
            }
            else if (cityViewType == CityViewType.ViewInfo)
            {
                // Opens the general's info panel; its OnExit clears the screen's panel and returns
                // to ViewGeneral. When an info panel is already open, the new one uses the shorter
                // 0.5 s transition.
                GeneralPanel generalPanel = new GeneralPanel(viewGeneral);
                generalPanel.entryTime = 1f;
                generalPanel.tranTime = 1f;
                generalPanel.OnExit += (sender0, e0) =>
                {
                    cityViewType = CityViewType.ViewGeneral;
                    CityViewScreen.Current.generalPanel = null;
                    ChangeViewState(null, null);
                };
                if (CityViewScreen.Current.generalPanel != null) generalPanel.tranTime = 0.5f;
                CityViewScreen.Current.generalPanel = generalPanel;
            }
            else if (cityViewType == CityViewType.Employee)
            {
                // Recruiting shows its result popup and immediately falls back to the general's
                // view, rebuilt by the recursive ChangeViewState call.
                EmployeeGeneral(viewGeneral);
                cityViewType = CityViewType.ViewGeneral;
                ChangeViewState(null, null);
            }
            else if (cityViewType == CityViewType.GoBack)
            {
                ProcessGoBack();
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refreshes the viewed general's voice line, rebuilds one treasure button per treasure
        /// owner, records the state to draw in showViewType and stacks the visible command buttons.
        /// </summary>
        protected virtual void ChangeViewState(object sender, ButtonPressEventArgs e)
        {
            if (cityViewType == CityViewType.ViewGeneral && viewGeneral != null)
            {
                generalDialogue.Content =  SanguoSeasonGame.GameManager.StoryManager.GetGeneralVoice(viewGeneral, false);
            }
            if (treasureOwnerList != null && treasureOwnerList.Count > 0)
            {
                TreasureOwner curTreasureOwner = null;
                for (int i = 0; i < treasureOwnerList.Count; i++)
                {
                    curTreasureOwner = treasureOwnerList[i];
                    // Treasure buttons sit on one row at x = 39 + 130 × (i % 4); i=2 gives x=299.
                    var bti = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder", backPos + new Vector2(39 + 130 * (i % 4), 153), "");
                    bti.ID = curTreasureOwner.Treasure.English;
                    bti.OnButtonPress += (sender0, e0) =>
                    {
                        var bti0 = (sender0 as ButtonTexture);
                        // IndexOf works because btTreasureList and treasureOwnerList share order.
                        // The number picker restarts at 1 with its limit set to the amount owned.
                        viewTreasureOwner = treasureOwnerList[btTreasureList.IndexOf(bti0)];
                        if (numericSetTexture != null)
                        {
                            numericSetTexture.NowNumber = 1; numericSetTexture.MaxNumber = viewTreasureOwner.Amount; numericSetTexture.AllowNumber = viewTreasureOwner.Amount;
                        }
                    };
                    btTreasureList.Add(bti);
                }
            }
            showViewType = cityViewType;
            SetMainPositionList(btCommands);
        }

        protected void SetMainPositionList(List<ButtonTexture> list)
        {
            // Only visible buttons are stacked, 66 px apart from y=148, so the third visible one
            // sits at y=280; hidden buttons keep their old positions.
            list = list.Where(bt => bt.Visible).ToList();
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Position = backPos + new Vector2(420, 148 + 66 * i);
            };
        }

        private void ExitCurrentScreen()
        {
            // Exits only outside tutorial mode and only when the game AI has no pending season
            // event.
            if (Session.Singleton.GameDataExpand.IsTutorialMode) return;
            if (!Session.CurrentGameAI.HasSeasonEvent)
            {
                Exit();
            }
        }

        private void ProcessGoBack()
        {
            // Ignored in tutorial mode. The enableTime check (reset to 0 after use) debounces
            // repeated back presses within 0.2 s.
            if (Session.Singleton.GameDataExpand.IsTutorialMode) return;
            if (enableTime >= 0.2f)
            {
                // The choice depends on the previous state. Info goes back to the general. A
                // general clears viewGeneral and goes back to backViewType. Any other non-main
                // state returns to preViewType. At the main menu the panel exits. For example,
                // pressing GoBack while viewing a general makes preViewType ViewGeneral, which
                // leads back to the building menu.
                if (preViewType == CityViewType.ViewInfo)
                {
                    cityViewType = CityViewType.ViewGeneral;
                }
                else if (preViewType == CityViewType.ViewGeneral)
                {
                    viewGeneral = null;
                    cityViewType = backViewType;

                }
                else if (cityViewType != mainViewType)
                {
                    cityViewType = preViewType;
                }
                else
                {
                    Exit();
                }
                ChangeViewState(null,null);
                enableTime = 0f;
            }
        }

        public override void QuickExit()
        {
            base.QuickExit();
        }

        /// <summary> 处理输入共性部分 </summary>
        protected bool HandleInputBase()
        {
            // Input is ignored during the first 0.5 s of the panel's entry. Returns false for
            // states this shared part does not handle.
            bool cCheckInputPress = InputManager.IsPressed;
            if (entryTime <= 0.5f)
            {
                cCheckInputPress = false;
            }
            // 主菜单
            if (cityViewType == mainViewType)
            {
                // The main avatar list only takes input while no general is selected.
                if (viewGeneral == null)
                {
                    HandleMainList();
                }

            }
            else if (cityViewType == CityViewType.Chat)
            {
                // A click inside the 568×478 panel area advances the dialogue unless it is on a
                // command button.
                if (cCheckInputPress && SeasonTools.IsPosInArea(Vector2.Zero + backPos, 568, 478, InputManager.Position))
                {
                    if (btCommands.FirstOrDefault(bt => bt.MouseOver) == null) ProcessDialoguePlus();
                }
            }
            // 游说与查看武将 ; 武将对话

            else if (cityViewType == CityViewType.ViewGeneral || cityViewType == CityViewType.ViewInfo)
            {

            }


            else
            {
                return false;
            }
            return true;
        }

        /// <summary> 处理主菜单 </summary>
        protected void HandleMainList()
        {
            bool cCheckInputPress = InputManager.IsPressed && entryTime > 0.5f;
            // Left shows off the first page; Right shows while generals remain past this page.
            // With 10 generals, page 0 gives (0+1)×8=8<10, so Right shows; on page 1, 16<10 fails,
            // so Right hides.
            btPagerControls[6].Visible = currentGeneralPage != 0;
            btPagerControls[7].Visible = ((currentGeneralPage + 1) * 8) < arb.Count;
            // 大小图标处理
            arb.ForEach(btG => btG.Update(this.Position));
            btPagerControls.ForEach(bt => bt.Update(Panel.poX, Panel.poY, this.Position, cCheckInputPress, false));
            // 房间按钮处理
            if (cCheckInputPress)
            {
                // The page changes before the avatar loop, so the loop checks the buttons of the
                // new page.
                if (btPagerControls[6].MouseOver)
                {
                    currentGeneralPage--;
                }
                else if (btPagerControls[7].MouseOver)
                {
                    currentGeneralPage++;
                }
                ButtonTexture tempBT = null; int index = 0;
                for (int i = 0; i < 8; i++)
                {
                    index = currentGeneralPage * 8 + i;
                    // Stops at the end of the list on a partial last page.
                    if (index == arb.Count) break;
                    tempBT = arb[index];
                    if (tempBT.MouseOver)
                    {
                        // Finds the general by name and opens its view; FirstOrDefault yields null
                        // when no general has that name.
                        viewGeneral = generalList.FirstOrDefault(ge => tempBT.ID == ge.Name);
                        cityViewType = CityViewType.ViewGeneral;
                        ChangeViewState(null,null);
                    }
                }
            }
        }

        /// <summary>
        /// 处理对话每次的点击检测
        /// </summary>
        protected void ProcessDialoguePlus()
        {
            // Takes one click through the current dialogue. A pop-up attached to the dialogue is
            // shown first and holds the dialogue in place; a dialogue event is fired once and
            // always advances.
            if (currentDialogue != null)
            {
                bool nextDialogue = true;

                var popUp = currentDialogue.PopUpBasic;
                if (popUp != null)
                {
                    // Choices is a comma-separated list handed to the pop-up.
                    var popPanel = new PopUpPanel(new string[] { popUp.Message }, new string[] { popUp.Speaker }, popUp.Picture, null, popUp.Choices == null ? null : popUp.Choices.Split(','), true);
                    if (!string.IsNullOrEmpty(popUp.EventPlayID))
                    {
                        // Accepting fires the pop-up event with the first choice and cancelling
                        // with the second, each then advancing the dialogue. Any exception, such
                        // as a Choices list without a second entry, is logged with TakeWarnMsg
                        // instead of propagating.
                        popPanel.Accepted += (sender, e) =>
                        {
                            try
                            {
                                StoryManager.ActiveEvent(popUp.EventPlayID, string.IsNullOrEmpty(popUp.Choices) ? "" : popUp.Choices.Split(',')[0]);
                                NextDialogue();
                            }
                            catch (Exception ex)
                            {
                                WebTools.TakeWarnMsg("StoryManager.ActiveEvent:" + popUp.EventPlayID + " " + popUp.Choices.NullToString(),"ProcessDialoguePlus",ex);
                            }
                        };
                        popPanel.Cancelled += (sender, e) =>
                        {
                            try
                            {
                                StoryManager.ActiveEvent(popUp.EventPlayID, string.IsNullOrEmpty(popUp.Choices) ? "" : popUp.Choices.Split(',')[1]);
                                NextDialogue();
                            }
                            catch (Exception ex)
                            {
                                WebTools.TakeWarnMsg("StoryManager.ActiveEvent:" + popUp.EventPlayID + " " + popUp.Choices.NullToString(), "ProcessDialoguePlus", ex);
                            }
                        };
                    }
                    ActionManager.PerformPopUpPanel(popPanel);
                    // The pop-up is cleared so it shows only once; with no event ID attached, the
                    // next click advances past it.
                    currentDialogue.PopUpBasic = null;
                    nextDialogue = false;
                }
                string rp = currentDialogue.EventPlayID;
                // The event is fired once, then cleared, and the dialogue advances even if a
                // pop-up opened on this click.
                if (!string.IsNullOrEmpty(rp))
                {
                    StoryManager.ActiveEvent(rp, null);
                    currentDialogue.EventPlayID = null;
                    nextDialogue = true;
                }
                if (nextDialogue)
                    NextDialogue();
            }
            else
            {
                // With no current dialogue, the click starts the list at dialogueIndex.
                NextDialogue();
            }
        }

        /// <summary>
        /// 设置下一个对话
        /// </summary>
        protected void NextDialogue()
        {
            // The building's list is used while no general is viewed, and dialogueList2 otherwise.
            // For a list of 3, three calls show entries 0 to 2 and leave the index at 3; the
            // fourth call finds 3 == Count, clears currentDialogue and ends the chat.
            var curDialogueList = viewGeneral == null ? dialogueList : dialogueList2;
            if (dialogueIndex == curDialogueList.Count)
            {
                dialogueIndex = 0;
                currentDialogue = null;
                if (viewGeneral == null)
                {
                    cityViewType = backViewType;
                }
                else
                {
                    // A general's chat returns to the general's view, with showViewType set to
                    // backViewType.
                    cityViewType = CityViewType.ViewGeneral;
                    showViewType = backViewType;
                }
                ChangeViewState(null, null);
            }
            else
            {
                currentDialogue = curDialogueList[dialogueIndex];
                dialogueIndex++;
            }
        }


        /// <summary> 雇佣一名武将 </summary>
        protected void EmployeeGeneral(GeneralData gen)
        {
            // Story games leave the decision to StoryManager. Otherwise success needs enough owned
            // cities for the general's Score, then a random draw (Next's upper bound is
            // exclusive). Score up to 70 needs 2 cities and has a 1/2 chance; 71–74 needs 5 and
            // has 1/3; 75–80 needs 7 and has 1/3; above 80 needs 10 and has 1/4. A Score of 78
            // with 6 cities always fails.
            string hero = Session.Singleton.GameDataExpand.BattleHeroName;
            string pm = Session.Singleton.GameDataExpand.Country.PremierMinister;
            bool result = false;
            PopUpPanel pop;
            if (Session.Singleton.GameDataExpand.GameType == GameType.Storys)
            {
                result = StoryManager.EmployeeGeneral(gen);
            }
            else
            {
                int cityCount = Session.Singleton.GameDataExpand.Country.OwnCityList.Count;
                int cs = gen.Score;
                if (cs <= 70)
                {
                    result = cityCount < 2 ? false : (new Random().Next(0, 2) == 1);
                }
                else if (cs > 70 && cs < 75)
                {
                    result = cityCount < 5 ? false : (new Random().Next(0, 3) == 2);
                }
                else if (cs >= 75 && cs <= 80)
                {
                    result = cityCount < 7 ? false : (new Random().Next(0, 3) == 2);
                }
                else if (cs > 80)
                {
                    result = cityCount < 10 ? false : (new Random().Next(0, 4) == 3);
                }
                // Setting Emperor to the hero is what later disables the Employee button for this
                // general.
                if (result) gen.Emperor = Session.Singleton.GameDataExpand.BattleHeroName;
            }
            // Three lines spoken by the hero, the premier minister and the general, where only the
            // general's reply depends on the result. The Chinese text addresses the general by
            // NameStyle, or by ViewName when that is empty.
            pop = new PopUpPanel(
                Session.IsEnglish ? new string[] { gen.Name + "....Now the world is not peaceful....It is the struggle of good time....Please join us!",
                "Our forces have a great future, please join our army, to seek a good fame.", result?
                    "The revival of Han Dynasty is my wish....Is willing to serve like a dog or a horse." :
                    "I have had no such intention, sorry....Don't want to fight and kill people." } :

                new string[] { (string.IsNullOrEmpty(gen.General.NameStyle) ? gen.ViewName : gen.General.NameStyle) + "，今天下未平，正是英雄建功立业之时，何不加入我军，一展鸿图？",
                "我主一代名君，超人之杰，礼贤下士，知人善任，汝何不早入我军，以求个好功名。", result?
                    "复兴汉室乃吾之宿愿，承蒙明公不弃，愿效犬马之劳！" :
                    "明公手下人才济济，何愁我一个？况吾本山野村夫，无心再行杀戮之事，幸勿多言。" },                
                
                new string[] { hero, pm, gen.Name }, ShowScenePicType.JiuJiaChangQu.ToString());
            // The success or failure sound plays only once the pop-up is accepted.
            pop.Accepted += (sender, e) => { SeasonBase.Current.PlayEffect("Sound\\" + (result ? "BattleSuccess" : "FailedSound")); };
            CityViewScreen.Current.PopUpPanel = pop;
        }

        protected void DrawDialogue(Dialogue dialogue, GeneralData Asker, GeneralData Answer)
        {
            // Each banner is moved down 158 px per SpeakIndex. Speakers with SpeakIndex above 0
            // have their avatar on the right at x=476 and text from x=25; others have the avatar
            // on the left at x=26 and text from x=108. SpeakIndex 1 puts the name at y=180.
            dialogue.Asker = Asker;
            dialogue.Answer = Answer;
            CacheManager.Draw("MainGame\\SpeakBanner-Big",
                backPos + this.textTexturePositon + this.Position + new Vector2(0, 158 * dialogue.SpeakIndex), tranColor);

            if (!string.IsNullOrEmpty(dialogue.SpeakerFull))
            {
                CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(dialogue.SpeakerFull, Session.Singleton.GameDataExpand), backPos + Position +
    new Vector2(dialogue.SpeakIndex > 0 ? 476 : 26, 24 + 158 * dialogue.SpeakIndex) + new Vector2(-3, -3), tranAlpha, 1f);

            }
            CacheManager.DrawString(CoreGame.Current.LightAncient, dialogue.SpeakerFull2.ConvertGeneralName(), backPos + Position +
                new Vector2(dialogue.SpeakIndex > 0 ? 25 : 108, 22 + 158 * dialogue.SpeakIndex), Color.Black * tranAlpha);
            string msg;
            // The message is wrapped with SplitLineString(16) before drawing.
            if (string.IsNullOrEmpty(this.message))  msg = dialogue.ContentFull; else msg = this.message;
            CacheManager.DrawString(CoreGame.Current.LightAncient, msg.SplitLineString(16),
                backPos + Position + new Vector2(dialogue.SpeakIndex > 0 ? 25 : 108, 56 + 158 * dialogue.SpeakIndex), Color.Black * tranAlpha);
        }

        protected void DrawOneGeneral()
        {
            // The viewed general speaks, with the player's hero as the other party.
            generalDialogue.Speaker = viewGeneral.Name;
            DrawDialogue(generalDialogue, viewGeneral, Session.Singleton.GameDataExpand.BattleHero);
        }

        /// <summary> 绘制游说或多个武将 </summary>
        protected void DrawMainGenerals()
        {
            // Draws the entry dialogue and up to 8 avatars of the current page. arb and
            // generalList share order because LoadContent built one from the other, so arb.Count
            // bounds both indexes.
            if (viewGeneral == null)
                if (Session.Singleton.GameDataExpand != null && Session.Singleton.GameDataExpand.BattleHero != null)
                {
                    if (generalList == null) return;
                    DrawDialogue(entryDialogue,null, Session.Singleton.GameDataExpand.BattleHero);
                    GeneralData gd = null;
                    ButtonTexture bt = null;
                    for (int i = 0; i < 8; i++)
                    {
                        if (8 * currentGeneralPage + i == arb.Count) break;
                        gd = generalList[8 * currentGeneralPage + i];
                        if (gd != null)
                        {
                            bt = arb[8 * currentGeneralPage + i];
                            bt.Draw(Position, tranColor);
                            // An empty general name falls back to the hero's name when choosing
                            // the avatar.
                            var gName = string.IsNullOrEmpty(gd.Name) ? Session.Singleton.GameDataExpand.BattleHeroName : gd.Name;
                            if (!string.IsNullOrEmpty(gName))
                                CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(gName, Session.Singleton.GameDataExpand), Position + bt.Position + new Vector2(8, 10) + new Vector2(-3, -3), tranAlpha, 1f);
                            string vName = gd.General == null ? "" : gd.General.Name.NullToStringTrim();
                            if (!string.IsNullOrEmpty(vName))
                                CacheManager.DrawString(CoreGame.Current.LightAncient, vName, Position + bt.Position + (Session.IsEnglish ? new Vector2(0, 103) : new Vector2(33 - vName.Length * 18 / 2, 103))
                                    , Color.Black * tranAlpha);
                        }
                    }
                }
        }

        protected void DrawViewGeneral()
        {
            // Same as DrawOneGeneral, plus the general info box under the dialogue.
            generalDialogue.Speaker = viewGeneral.Name;
            DrawDialogue(generalDialogue, viewGeneral, Session.Singleton.GameDataExpand.BattleHero);

            CacheManager.Draw("CityView\\GeneralInfoBox", backPos + Position + new Vector2(26, 158), tranColor);
        }


        /// <summary> 美出共性部分 </summary>
        protected bool DrawBase()
        {
            // Draws every pager and command button; buttons hidden in ChangeViewStateBase are
            // expected not to draw. In ViewInfo nothing more is drawn, since the screen shows the
            // GeneralPanel. Returns false when no content branch matches, leaving that state to
            // the subclass.
            btPagerControls.ForEach(bt => bt.Draw(this.Position));
            btCommands.ForEach(bt => { bt.Alpha = tranAlpha; bt.Draw(this.Position); });

            if (cityViewType != CityViewType.ViewInfo)
            {
                if (showViewType == CityViewType.Chat)
                {
                    DrawDialogue(currentDialogue, viewGeneral, Session.Singleton.GameDataExpand.BattleHero);
                }
                // 游说与查看将领对话
                else if (cityViewType == CityViewType.ViewGeneral)
                {
                    DrawOneGeneral();
                }
                else if (showViewType == mainViewType)
                {
                    DrawMainGenerals();
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Update and Draw

        #region UPDATE

        /// <summary> UPDATE </summary>
        public override void Update(Vector2 backPos, float elapsed)
        {
            // Handles a back press first. After 0.3 s of entry, a press on a command button sets
            // commandInput, which skips HandleInput this frame so the click is not also read as a
            // dialogue or avatar click.
            bool commandInput = false; 
            if (InputManager.IsBackPressed)
            {
                ProcessGoBack();
            }
            // BUTTON CHOICE
            if (entryTime > 0.3f)
            {
                foreach (var btC in btCommands)
                {
                    btC.Update(backPos);
                    if (btC.MouseOver && InputManager.IsPressed)
                    {
                        commandInput = true;
                        break;
                    }
                }
            }
            if (!commandInput)
            {
                HandleInput();
            }
            // The close button is disabled while a dialogue is playing, so a conversation cannot
            // be closed midway.
            if (currentDialogue != null)
            {
                btCloseView.Enable = false;
            }
            else
            {
                btCloseView.Enable = true;
            }
            base.Update(Vector2.Zero, elapsed);
        }

        /// <summary> 有特别效果的处理要求 </summary>
        public virtual void HandleInput()
        {

        }
        #endregion

        #region DRAW
        /// <summary>
        /// Layers the background in order: white panel, the picture for this building's name, a
        /// green cover at 28 % of the transition colour, then the cover panel.
        /// </summary>
        public void DrawPre()
        {
            CacheManager.Draw("CityView\\ContentWhitePanel", backPos, tranColor);
            CacheManager.Draw("CityView\\Building-" + CurrentBuild.Name, backPos, tranColor);
            CacheManager.Draw("CityView\\Cover-Green", backPos, tranColor * 0.28f);
            CacheManager.Draw("CityView\\ContentCoverPanel", backPos, tranColor);
        }
        public override void Draw()
        {

        }

        #endregion

        #endregion
    }
}
