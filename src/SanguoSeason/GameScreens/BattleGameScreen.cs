/*
 * Manages the battle screen's scenario lists: official battles, the user's own created battles and
 * market downloads. Each list is shown through ProcessPage, which cuts it into pages of six
 * buttons and places them in a two-column grid sized for the session resolution. Boolean mode
 * flags choose which view is active; ClearSelect resets all of them, and InitPage goes back to the
 * selection list at the last saved page. SaveCurrentGameDataExpand checks the edited title,
 * description, year and month, then writes them to the session expand and the summaries. The
 * public Open* methods press a tab button first, so its list is filled, then press the matching
 * list entry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Linq;

using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using SeasonContracts;
using SanguoSeason.Tools;


namespace SanguoSeason.GameScreens
{
    partial class BattleGameScreen : MenuBaseScreen
    {
        #region Declaration
        ButtonTexture btStart;
        ButtonTexture btPre;
        ButtonTexture btNext;
        ButtonTexture btEdit;
        ButtonTexture btDel;
        ButtonTexture btUpgrade;
        public ButtonTexture btOfficial;
        public ButtonTexture btOwn;
        public ButtonTexture btMarket;
        public ButtonTexture btCreate;
        public ButtonTexture btDownload;
        ButtonTexture btMarketNew, btMarketHot, btMarketFree, btMarketPublish, btMarketPublic;
        ButtonTexture btChange;
        ButtonTexture btSearch;
        ButtonTexture btMarketUpload, btMarketDel, btMarketDown, btMarketBasic, btMarketArea, btMarketGenerals, btMarketComments, btMarketAddComment;
        public ChoosePhotoPanel choosePhoto;
        TextBox tbTitle;
        TextBox tbDesc;
        TextBox tbYear;
        TextBox tbMonth;
        TextBox tbSearch;
        TextBox tbMoney;
        TextBox tbVersion, tbMarketAddComment;
        Vector2 posCreate;
        Vector2 posXing;
        Vector2 posPicRound;
        ButtonTexture btPlus, btMinus, btClose, btOnePlus, btOneMinus;

        /// <summary>
        /// Written back by GenericTools.GetPageList through ref each time ProcessPage runs, so they
        /// reflect the last list that was paged.
        /// </summary>
        int pageCount;
        int page;
        bool loaded = false;

        List<ButtonTexture> btAvatarSelectListPaged;
        string[] herosDis;
        float avatarTime;

        TextPanel textPanel;

        /// <summary>
        /// View mode flags; ClearSelect sets these together with battleSelect to false.
        /// </summary>
        bool battleCreate = false;
        bool battleEdit = false;
        bool battleOne = false;
        bool marketList = false;
        bool marketOne = false;
        bool marketPublish = false;
        bool marketEdit = false;

        bool marketOnePicReady = false, marketOneDetailReady = false;
        ExpandDetail expandDetail;
        string addCommentMes = "";

        string topic;
        int realSilvers;

        public Battle currentBattle;

        public GameDataExtend battleGameDataExtend;
        public GameDataExpandLite battleGameDataExpandLite;

        public GameDataExpandLite serverExpandLite;

        Market serverMarket;

        Vector2 posExt;

        public CloudSyncPanel cloudSyncPanel;

        List<ButtonTexture> btMarketSelectListPaged
        {
            get { return ProcessPage(btMarketSelectList); }
        }

        List<ButtonTexture> btCreateSelectListPaged
        {
            get { return ProcessPage(btCreateSelectList); }
        }

        List<ButtonTexture> btDownSelectListPaged
        {
            get { return ProcessPage(btDownSelectList); }
        }

        /// <summary>
        /// Own created battles plus market entries this user uploaded that have no local copy;
        /// created buttons come first, market extras after, then the result is paged.
        /// </summary>
        List<ButtonTexture> btCreateDownListPaged
        {
            get
            {
                //按照云开发区下载区顺序排列
                if (btMarketSelectList != null)
                {
                    List<ButtonTexture> btTemp = new List<ButtonTexture>();
                    foreach (var btMarket in btMarketSelectList)
                    {
                        // A market button's ID is matched against the expand's English key in the
                        // server market list.
                        var downBattle = serverMarket.ExpandList.FirstOrDefault(ex => ex.English == btMarket.ID);
                        //只读取自己上传剧本
                        if (downBattle != null && downBattle.UserID == GameManager.Session.GameUser.UserIdentity.UserID)
                        {
                            // A local copy is found by removing the "Market-" prefix, e.g.
                            // "Market-abc" matches the created button "abc", and then the market
                            // entry is left out.
                            var local = btCreateSelectList.FirstOrDefault(ex => ex.ID == downBattle.English.Replace("Market-", ""));
                            if (local == null)
                            {
                                btTemp.Add(btMarket);
                            }
                        }
                    }

                    return ProcessPage(CommonTools.NullToEmptyList(btCreateSelectList.Union(btTemp)));
                }

                return new List<ButtonTexture>();
            }
        }

        List<ButtonTexture> btBattleSelectListPaged
        {
            get { return ProcessPage(btBattleSelectList); }
        }
        #endregion

        #region Property
        /// <summary>
        /// Looks up the first BattleGameScreen on the screen manager's stack; gives null when none
        /// is open.
        /// </summary>
        public static BattleGameScreen Current
        {
            get
            {
                return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is BattleGameScreen) as BattleGameScreen;
            }
        }

        int TrialIndex
        {
            get { return 7; }
        }
        #endregion

        #region method
        /// <summary>
        /// Returns one page of up to six buttons and sets each one's Position; a null list gives an
        /// empty list. Column is i % 2 and row is i / 2, e.g. i = 3 at 800*480 gives (50 + 410, 180
        /// + 80) = (460, 260), and i = 0 at an unlisted resolution gives (153, 300).
        /// </summary>
        public List<ButtonTexture> ProcessPage(List<ButtonTexture> btSelectList)
        {
            if (btSelectList == null) return new List<ButtonTexture>();

            int width;
            int height;

            // pageIndex is passed as a string; pageCount and page come back through ref.
            List<ButtonTexture> btCreateSelectListPaged = GenericTools.GetPageList<ButtonTexture>(btSelectList, pageIndex.ToString(), 6, ref pageCount, ref page);

            for (int i = 0; i < btCreateSelectListPaged.Count; i++)
            {
                if (GameManager.Session.Resolution == "800*480")
                {
                    width = 50 + i % 2 * 410;
                    height = 180 + i / 2 * 80;
                }
                else if (GameManager.Session.Resolution == "960*640")
                {
                    width = 50 + i % 2 * 410;
                    height = 180 + i / 2 * 80 + 30;
                }
                else if (GameManager.Session.Resolution == "1136*640")
                {
                    width = 50 + i % 2 * 445 + 50;
                    height = 180 + i / 2 * 80 + 30;
                }
                else
                {
                    width = 50 + i % 2 * 410 + 103;
                    height = 180 + i / 2 * 80 + 120;
                }

                btCreateSelectListPaged[i].Position = new Vector2(width, height);
            }

            return btCreateSelectListPaged;
        }
        #endregion

        #region Construct
        /// <summary>
        /// The CreatorsSeason product gets its own title and no top/bottom bar; other products show
        /// the bar with review, account, cloud and silver parts.
        /// </summary>
        public BattleGameScreen()
        {
            if (SeasonBase.Product == "CreatorsSeason")
                this.seasonTitle = "剧本";
            else
                this.seasonTitle = "战役模式";

            this.whiteBoard = "MainMenu\\ChiBiZhiZhan";
            this.whiteBoardColor = Color.White * 0.6f;
            if (SeasonBase.Product == "CreatorsSeason")
            {
                this.viewTopBottom = false;
            }
            else
            {
                this.viewTopBottom = true;
                this.ViewReview = true;
                this.ViewAccount = true;
                this.ViewCloud = true;
                this.ViewSilver = true;
            }
        }

        /// <summary>
        /// Same two-column grid as ProcessPage but starting at y = 130 instead of 180, e.g. i = 2
        /// at 960*640 gives (50, 130 + 80 + 30) = (50, 240).
        /// </summary>
        void SetPos(int i, out int width, out int height)
        {
            if (GameManager.Session.Resolution == "800*480")
            {
                width = 50 + i % 2 * 410;
                height = 130 + i / 2 * 80;
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                width = 50 + i % 2 * 410;
                height = 130 + i / 2 * 80 + 30;
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                width = 50 + i % 2 * 445 + 50;
                height = 130 + i / 2 * 80 + 30;
            }
            else
            {
                width = 50 + i % 2 * 410 + 103;
                height = 130 + i / 2 * 80 + 120;
            }
        }

        #endregion

        /// <summary>
        /// pageIndex and pageid are the live paging state; the pre* pair holds the values InitPage
        /// restores.
        /// </summary>
        private int pageIndex = 1;
        private int pageid = 1;
        private int prePageIndex = 1;
        private int prePageid = 1;

        /// <summary>
        /// Returns to the selection view: restores the saved page, clears pageCount so the next
        /// ProcessPage recomputes it, hides the start button and resets EntryTime before refreshing
        /// the page buttons.
        /// </summary>
        private void InitPage()
        {
            battleSelect = true;

            //entry time need
            EntryTime = 0;
            btStart.Visible = false;
            pageIndex = prePageIndex;
            pageCount = 0;
            pageid = this.prePageid;

            SetPageUpDown1();
        }

        /// <summary>
        /// Shows a single message in a popup; accept and cancel both only close it, and
        /// clearTempCache is false.
        /// </summary>
        private void PopUpPanelCommon(string text)
        {
            string[] message;

            message = new string[] { text };

            PopUpPanel pnl = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, message, new string[] { "Navy Commander" });

            pnl.clearTempCache = false;
            pnl.Accepted += delegate(object sender, EventArgs e)
            {
                pnl.isExiting = true;

                pnl.AfterExiting += delegate(object sender1, EventArgs e1)
                {
                };
            };

            pnl.Cancelled += delegate(object sender, EventArgs e)
            {
                pnl.isExiting = true;
            };

            pnl.menuBase = this;
            this.PopUpPanel = pnl;
        }

        /// <summary>
        /// The "create battle" purchase prompt: accepting opens the season screen, where the
        /// missing item is bought.
        /// </summary>
        private void OnPopUpPanelAccepted(object sender, EventArgs e)
        {
            ScreenManager.AddScreen(new SeasonGameScreen());
            EnableTime = 0;
        }

        /// <summary>
        /// Closes the popup only when one is open.
        /// </summary>
        private void OnPopUpPanelCancelled(object sender, EventArgs e)
        {
            if (PopUpPanel != null)
            {
                PopUpPanel.isExiting = true;
            }
        }

        /// <summary>
        /// Returns false and saves nothing when year or month is not an integer; the bad box is
        /// reset to 208 or 1 and a popup reports it. Otherwise it returns true, even when nothing
        /// changed. E.g. year "abc" sets tbYear to "208" and stops before the month is checked.
        /// </summary>
        private bool SaveCurrentGameDataExpand(bool exit)
        {
            string title = tbTitle.Text.NullToStringTrim();
            string desc = tbDesc.Text.NullToStringTrim();
            int year, month;
            string yearS = tbYear.Text.NullToStringTrim(); ;
            string monthS = tbMonth.Text.NullToStringTrim(); ;

            if (!int.TryParse(yearS, out year))
            {
                this.tbYear.Text = "208";
                PopUpPanelCommon("主公，年份输入有误，请修正！");
                return false;
            }

            if (!int.TryParse(monthS, out month))
            {
                tbMonth.Text = "1";
                PopUpPanelCommon("主公，月份输入有误，请修正！");
                return false;
            }

            bool flag = false;

            // The values are compared as trimmed strings, so year "0208" against a stored "208"
            // counts as a change.
            if (battleGameDataExpandLite.Title != title ||
                battleGameDataExpandLite.Desc != desc ||
                battleGameDataExpandLite.Year != yearS ||
                battleGameDataExpandLite.Month != monthS)
            {
                flag = true;
                battleGameDataExpandLite.Title = title;
                battleGameDataExpandLite.Desc = desc;
                battleGameDataExpandLite.Year = yearS;
                battleGameDataExpandLite.Month = monthS;

                // The refresh time is stamped only when something changed, so a save with no edits
                // keeps the old time.
                battleGameDataExpandLite.DataFileLite.RefreshTime = CommonTools.ToSeasonDateTime(DateTime.Now);

                Session.Singleton.GameDataExpand.English = battleGameDataExpandLite.English;
                Session.Singleton.GameDataExpand.Title = battleGameDataExpandLite.Title;
                // TryParse already succeeded on these same strings, so int.Parse cannot throw
                // here.
                Session.Singleton.GameDataExpand.SeasonDate.Year = int.Parse(battleGameDataExpandLite.Year);
                Session.Singleton.GameDataExpand.SeasonDate.Month = int.Parse(battleGameDataExpandLite.Month);

                Session.SaveBattleExpand();

                SummaryManager.SaveLocalSummary();

                // Runs after the local summary is saved, so the cloud status is rebuilt from the
                // updated summary.
                SummaryManager.InitCloudStatus(false);
            }

            if (exit)
            {
                // The created/download list is rebuilt only when fields changed, before InitPage
                // shows it.
                if (flag) RefreshCreateDownList(false);

                InitPage();
            }
            return true;
        }

        private string marketMessage = "";

        /// <summary>
        /// Full unpaged button lists; the *Paged properties read these through ProcessPage.
        /// </summary>
        private List<ButtonTexture> btMarketSelectList = new List<ButtonTexture>();
        private List<ButtonTexture> btCreateSelectList = new List<ButtonTexture>();
        private List<ButtonTexture> btDownSelectList = new List<ButtonTexture>();
        private List<ButtonTexture> btBattleSelectList = new List<ButtonTexture>();
        private List<ButtonTexture> btAvatarSelectList = new List<ButtonTexture>();

        private bool battleSelect = true;

        string expandDetailMes = "";

        /// <summary>
        /// Every mode flag, battleSelect included, ends up false, so the caller must set the view
        /// it wants afterwards.
        /// </summary>
        private void ClearSelect()
        {
            battleSelect = battleEdit = battleOne = battleCreate = marketList = marketOne = marketPublish = marketEdit = false;
        }

        /// <summary>
        /// Rebuilds the created/download list with the same false argument that
        /// SaveCurrentGameDataExpand uses after an edit.
        /// </summary>
        public void Refresh()
        {
            RefreshCreateDownList(false);
        }

        /// <summary>
        /// Presses the own-battles tab as if the user had clicked it.
        /// </summary>
        public void TurnCreate()
        {
            this.btOwn.PressButton();
        }

        /// <summary>
        /// Switches to the market tab first, so the download list is filled before the lookup. If
        /// no button has this key, nothing is opened.
        /// </summary>
        public void OpenDownBattle(string english)
        {
            this.btMarket.PressButton();

            ButtonTexture btDown = this.btDownSelectList.FirstOrDefault(bt => bt.ID == english);
            if (btDown != null) btDown.PressButton();
        }

        /// <summary>
        /// If the key is not among created battles, falls back to OpenDownBattle, which switches to
        /// the market tab and looks in the download list.
        /// </summary>
        public void OpenCreateBattle(string english)
        {
            this.btOwn.PressButton();

            ButtonTexture btTemp = this.btCreateSelectList.FirstOrDefault(bt => bt.ID == english);

            if (btTemp == null)
            {
                OpenDownBattle(english);

                return;
            }

            btTemp.PressButton();
        }

        /// <summary>
        /// Expects english to match a button in the official list, because the lookup result is
        /// pressed directly.
        /// </summary>
        public void OpenOfficialBattle(string english)
        {
            this.btOfficial.PressButton();

            this.btBattleSelectList.FirstOrDefault(bt => bt.ID == english).PressButton();
        }
    }
}
