/*
 * Runs the in-game market screen, where the player picks a category (heroes, battles, maps,
 * persons), browses a sorted and searchable list, opens one entry, and unlocks, buys, downloads,
 * updates, comments on or deletes it. The constructor starts a background fetch of the server
 * listing. When it finishes, PrepareJourney calls ReCreateList, which merges built-in entries with
 * server entries into marketBases and rebuilds the paged list panel. Pressing an entry switches to
 * the single-entry view, and server entries then load their detail through OpenMarketOne.
 * Background tasks and the frame loop share state through plain fields, chiefly marketMessage,
 * serverMarket, serverExpandLite and expandDetail. The shared local download list is always locked
 * before use. LoadContent must run before ReCreateList, SetPosition, Update or Draw, because those
 * read the buttons and text boxes it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.Tools;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameManager;
using SeasonContracts;

namespace SanguoSeason.GameScreens
{
    /// <summary>
    /// Menu screen with two levels of navigation. MarketMode picks the category, and None shows the
    /// four category tiles. MarketView picks between the paged list and the detail page of one
    /// entry. The back press walks these levels upward, from the detail page to the list, then to
    /// the category tiles, and finally out of the screen.
    /// </summary>
    public class CreatorsMarketScreen : MenuBaseScreen
    {
        /// <summary>
        /// None means the category tiles are shown and no list is active. The tile buttons set the
        /// other values, and the back handler resets it to None.
        /// </summary>
        public MarketMode MarketMode = MarketMode.None;
        /// <summary>
        /// Set to One by the list panel's press handler and back to List by the back handler.
        /// Update and Draw branch on it to choose which controls are live.
        /// </summary>
        public MarketView MarketView = MarketView.List;
        ButtonTexture btStart = null;
        /// <summary>
        /// Page arrows for the generals and comments tabs. They move pageIndex within 1..pageCount,
        /// and pageCount is recomputed by Draw from the paged detail lists.
        /// </summary>
        ButtonTexture btPre = null;
        ButtonTexture btNext = null;
        ButtonTexture btEdit = null;
        ButtonTexture btDel = null;
        ButtonTexture btUpgrade = null;
        /// <summary>
        /// Category tiles shown while MarketMode is None. Each press sets the title and mode,
        /// forgets the previously opened entry and rebuilds the list.
        /// </summary>
        ButtonTexture btHero = null;
        ButtonTexture btBattle = null;
        ButtonTexture btMap = null;
        ButtonTexture btPerson = null;
        /// <summary>
        /// Layout offsets chosen per screen resolution in SetPosition.
        /// </summary>
        Vector2 posWords = Vector2.Zero;
        Vector2 posExt = Vector2.Zero;
        /// <summary>
        /// Radio group of three check boxes that picks the sort order applied at the end of
        /// ReCreateList. Suggest starts selected.
        /// </summary>
        ButtonTexture btSuggest = null;
        ButtonTexture btNew = null;
        ButtonTexture btHot = null;
        /// <summary>
        /// btClose, btOnePlus and btOneMinus toggle an enlarged picture overlay on the detail page.
        /// While btOnePlus is hidden, Draw shows the overlay and Update only updates btClose.
        /// </summary>
        ButtonTexture btClose = null;
        ButtonTexture btOnePlus = null;
        ButtonTexture btOneMinus = null;
        /// <summary>
        /// Tab row of the detail page: basic info, area map, generals list and user comments.
        /// Exactly one is kept selected by the press handlers.
        /// </summary>
        ButtonTexture btMarketBasic = null;
        ButtonTexture btMarketArea = null;
        ButtonTexture btMarketGenerals = null;
        ButtonTexture btMarketComments = null;
        ButtonTexture btMarketAddComment = null;
        ButtonTexture btMarketNew = null;
        ButtonTexture btMarketHot = null;
        ButtonTexture btMarketFree = null;
        ButtonTexture btMarketPublish = null;
        ButtonTexture btMarketPublic = null;
        /// <summary>
        /// tbSearch filters the list by title, author or description when the search button is
        /// pressed. tbMarketAddComment holds the text of a new comment. tbMoney and tbVersion are
        /// read by the delete handler.
        /// </summary>
        TextBox tbTitle = null;
        TextBox tbDesc = null;
        TextBox tbYear = null;
        TextBox tbMonth = null;
        TextBox tbSearch = null;
        TextBox tbMoney = null;
        TextBox tbVersion = null;
        TextBox tbMarketAddComment = null;
        ButtonTexture btMarketUpload = null;
        ButtonTexture btMarketDel = null;
        ButtonTexture btMarketDown = null;
        /// <summary>
        /// Feedback shown next to the comment button. The value "Loading" also makes Update disable
        /// the comment input while a post is in flight.
        /// </summary>
        string addCommentMes = "";
        /// <summary>
        /// Status key shared by the background tasks and the frame loop, where an empty value means
        /// idle. "Loading" or any other non-empty value hides the list in Draw. A key ending in
        /// "ing" disables the action button in Update. Draw maps the known keys of the detail page
        /// to display text.
        /// </summary>
        string marketMessage = "";
        /// <summary>
        /// Selection flags reset together by ClearSelect. The publish and delete handlers raise
        /// marketPublish afterward.
        /// </summary>
        bool battleCreate = false;
        bool battleEdit = false;
        bool battleOne = false;
        bool marketList = false;
        bool marketOne = false;
        bool marketPublish = false;
        bool marketEdit = false;
        /// <summary>
        /// Top-left corner of the enlarged picture frame, centred on the screen by SetPosition.
        /// </summary>
        Vector2 posPicRound = Vector2.Zero;
        bool battleSelect = true;
        ButtonTexture btSearch;
        /// <summary>
        /// Entries currently shown, already sorted and filtered by ReCreateList. The list panel
        /// buttons use each entry's English value as their ID, and Draw finds an entry again
        /// through that ID.
        /// </summary>
        List<MarketBase> marketBases;
        /// <summary>
        /// Entry shown on the detail page. ReCreateList resolves it again by English into the
        /// rebuilt list, so it becomes null if the entry is filtered out.
        /// </summary>
        MarketBase currentMarketBase = null;
        /// <summary>
        /// Local downloaded copy that matches the current entry, if there is one. ReCreateList also
        /// reassigns it on every loop pass, so after a rebuild it holds whatever the last lookup
        /// found.
        /// </summary>
        public GameDataExpandLite battleGameDataExpandLite;
        /// <summary>
        /// Server-side record of the opened entry. The detail tabs, the comment post, the download
        /// and the delete all read it, and it is null for built-in entries.
        /// </summary>
        public GameDataExpandLite serverExpandLite;
        /// <summary>
        /// Set to true once expandDetail holds a usable detail, either from the cache file or from
        /// the server.
        /// </summary>
        bool marketOneDetailReady = false;
        ExpandDetail expandDetail = null;
        /// <summary>
        /// A non-empty value makes the area, generals and comments tabs show the load-error text
        /// instead of the detail.
        /// </summary>
        string expandDetailMes = "";
        /// <summary>
        /// Paged list panel of entry buttons, recreated by PrepareJourney and refilled in place by
        /// ReCreateListPanel.
        /// </summary>
        ListPagePanel journeyList;
        /// <summary>
        /// While non-null, this panel takes over Update completely and is drawn above everything
        /// else.
        /// </summary>
        public MoneyBannerPanel moneyPanel;
        /// <summary>
        /// Last market listing received from the server. SearchMarkets(false) reuses it rather than
        /// asking the server again.
        /// </summary>
        Market serverMarket;
        /// <summary>
        /// One-based page of the generals or comments tab. It is reset by InitPageID and moved by
        /// the page arrows.
        /// </summary>
        int pageIndex = 1;
        int pageid = 1;
        /// <summary>
        /// Page values saved by InitPageID just before it resets to the first page.
        /// </summary>
        int prePageIndex = 1;
        int prePageid = 1;
        /// <summary>
        /// Total pages of the generals or comments tab, written by GenericTools.GetPageList in Draw
        /// and read by Update for the arrow states.
        /// </summary>
        int pageCount;
        int page;
        bool loaded;
        /// <summary>
        /// Finds the first screen of this type on the screen manager's stack, or returns null if
        /// none is open.
        /// </summary>
        public static CreatorsMarketScreen Current
        {
            get { return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is CreatorsMarketScreen) as CreatorsMarketScreen; }
        }
        /// <summary>
        /// Starts a forced server fetch right away and clears any pending purchase result. It then
        /// subscribes to the purchase event so a completed purchase rebuilds the statuses from the
        /// cached listing. That rebuild calls ContainProduct again, which turns an unlock or buy
        /// label into an owned one. Exceptions from that rebuild are swallowed so they never reach
        /// the payment code.
        /// </summary>
        public CreatorsMarketScreen()
        {
            seasonTitle = "市场";
            viewTopBottom = false;
            ViewSilver = true;
            SearchMarkets(true);

            InAppPaymentBase.Current.ClearProductPurchased();
            InAppPaymentBase.Current.OnProductPurchased += (sender, e) =>
                {
                    try
                    {
                        SearchMarkets(false);
                    }
                    catch (Exception)
                    {
                    }
                };
        }
        /// <summary>
        /// Fetches the market listing on a background task, then reorders it so that entries the
        /// player already downloaded at a different version come first. Union keeps first-seen
        /// order and drops repeats. For example, with server [A, B, C] and a local B at an older
        /// version, renewList is [B] and the result is [B, A, C]. Finally it calls PrepareJourney.
        /// Any exception stores its message in marketMessage, and Draw then shows the load-failure
        /// text in place of the list.
        /// </summary>
        void SearchMarkets(bool refresh)
        {
            // Draw shows the loading text instead of the list until this key is cleared on
            // success.
            marketMessage = "Loading";
            new SeasonTask((() =>
            {
                try
                {
                    // The search term is empty here, so the title filter below keeps every entry.
                    // The user's search is applied later in ReCreateList.
                    string search = "";
                    // The server is asked for the listing only on a forced refresh or when nothing
                    // is cached yet.
                    if (serverMarket == null || refresh)
                    {
                        Market market = new Market() { MarketStatus = "GetList", Search = search };
                        string message = "";
                        string mes = "";
                        serverMarket = SeasonTools.SeasonMessage(market, null, ref message, ref mes) as Market;
                    }

                    if (serverMarket != null)
                    {
                        List<GameDataExpandLite> renewList = new List<GameDataExpandLite>();
                        foreach (var expand in serverMarket.ExpandList)
                        {
                            // Locked because a finished download replaces and saves this list from
                            // another task.
                            lock (SummaryManager.LocalSummary.DownBattleList)
                            {
                                var gda = SummaryManager.LocalSummary.DownBattleList.FirstOrDefault(ba => ba.English == expand.English);
                                // Only entries that are already downloaded and differ in version
                                // count as renewable. Entries that were never downloaded keep
                                // their server order.
                                if (gda != null && expand != null && gda.Version != expand.Version)
                                {
                                    renewList.Add(expand);
                                }
                            }
                        }
                        CommonTools.NullToEmptyList(serverMarket.ExpandList.Where(ex => !renewList.Contains(ex)));
                        // The renewed entries are placed first and the rest of the listing follows
                        // in its original order.
                        serverMarket.ExpandList = CommonTools.NullToEmptyList(CommonTools.NullToEmptyList(renewList.Union(serverMarket.ExpandList)).Where(ex => string.IsNullOrEmpty(search) || ex.Title.Contains(search)));
                    }

                    // The key is cleared only on the success path, so a failure message stays
                    // visible until the next fetch.
                    marketMessage = "";
                    PrepareJourney();
                }
                catch (Exception ex)
                {
                    marketMessage = ex.Message;
                }
            }
                )).Start();
        }
        /// <summary>
        /// Opens a server entry by its English id. It resets both message fields and finds the
        /// matching local download and server record. If the record has a detail key, it shows the
        /// cached detail file at once when one exists. It then always refreshes the detail from the
        /// server in the background and writes the fresh copy back to the cache.
        /// </summary>
        void OpenMarketOne(string id)
        {
            marketMessage = "";
            InAppPaymentBase.message = "";

            lock (SummaryManager.LocalSummary.DownBattleList)
            {
                // A null result means the entry has no local download. The detail refresh below
                // then skips rewriting a local detail key.
                battleGameDataExpandLite = SummaryManager.LocalSummary.DownBattleList.FirstOrDefault(ex => ex.English == id);
            }
            // The id comes from a list button built from the same listing, so a matching record is
            // expected here. The next line reads its Detail.
            serverExpandLite = CommonTools.NullToEmptyList(serverMarket.ExpandList).FirstOrDefault(ex => ex.English == id);

            if (!String.IsNullOrEmpty(serverExpandLite.Detail))
            {
                // The first flag returned by UserFileExist decides whether a cached detail file is
                // present.
                if (!SeasonBase.Current.UserFileExist(serverExpandLite.Detail)[0])
                {
                    marketOneDetailReady = false;

                }
                else
                {
                    try
                    {
                        // If deserialization fails, the ready flag stays false and the background
                        // fetch below still runs.
                        expandDetail = SimpleSerializer.DeserializeJsonFile<ExpandDetail>(serverExpandLite.Detail, true);
                        marketOneDetailReady = true;
                    }
                    catch (Exception)
                    {
                    }
                }

                new SeasonTask(() =>
                    {
                        try
                        {
                            ExpandDetail ed = new ExpandDetail();
                            ed.ID = serverExpandLite.Detail;
                            ed.Status = "GetOne";
                            string message = "";
                            string mes = "";
                            // Server reply to a "GetOne" request keyed by the detail id. A null
                            // reply leaves any cached detail on screen.
                            ExpandDetail detail = SeasonTools.SeasonMessage(ed, null, ref message, ref mes) as ExpandDetail;
                            if (detail != null)
                            {
                                if (battleGameDataExpandLite != null)
                                {
                                    // The old detail file is deleted only when the local copy
                                    // pointed at a different key, so a file still in use is kept.
                                    if (!string.IsNullOrEmpty(battleGameDataExpandLite.Detail) && battleGameDataExpandLite.Detail != serverExpandLite.Detail)
                                    {
                                        SeasonBase.Current.DelUserFiles(new string[] { battleGameDataExpandLite.Detail });
                                    }
                                    battleGameDataExpandLite.Detail = serverExpandLite.Detail;
                                }
                                expandDetail = detail;
                                marketOneDetailReady = true;                                
                                // The cache file is written only after the fields are updated, so
                                // Draw already shows the new detail before the write.
                                SimpleSerializer.SerializeJsonFile(expandDetail, serverExpandLite.Detail, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An error is shown only when nothing is cached, so a cached detail
                            // stays visible when the server cannot be reached.
                            if (expandDetail == null)
                            {
                                expandDetailMes = ex.ToString();
                            }
                        }
                    }).Start();
            }
        }
        /// <summary>
        /// Maps an entry's status to the short label drawn under it in the list and reports whether
        /// the entry is actionable. Status must hold a MarketBaseStatus name, matched
        /// case-insensitively, because Enum.Parse throws on anything else, empty included.
        /// Purchasable states show the price text, while owned and up-to-date states all show the
        /// same owned label with enable false.
        /// </summary>
        public string TranMarketStatusList(MarketBase marketBase, ref bool enable)
        {
            MarketBaseStatus status = (MarketBaseStatus)Enum.Parse(typeof(MarketBaseStatus), marketBase.Status, true);
            if (status == MarketBaseStatus.None)
            {
                enable = false;
                return "";
            }
            else if (status == MarketBaseStatus.Free)
            {
                enable = true;
                return "免费";
            }
            else if (status == MarketBaseStatus.AlreadyHave)
            {
                enable = false;
                return "已拥有";
            }
            else if (status == MarketBaseStatus.MayUnlock)
            {
                enable = true;
                return marketBase.Price;
            }
            else if (status == MarketBaseStatus.AlreadyUnlock)
            {
                enable = false;
                return "已拥有";
            }
            else if (status == MarketBaseStatus.MayBuy)
            {
                enable = true;
                return marketBase.Price;
            }
            else if (status == MarketBaseStatus.MayDown)
            {
                enable = true;
                return "可下载";
            }
            else if (status == MarketBaseStatus.MayUpdate)
            {
                enable = true;
                return "可更新";
            }
            else if (status == MarketBaseStatus.AlreadyUpdate)
            {
                enable = false;
                return "已拥有";
            }
            else
            {
                enable = false;
                return "";
            }
        }
        /// <summary>
        /// Maps an entry's status to the verb shown on the detail page's action button, with enable
        /// deciding whether the button can be pressed. Disabled states still return their verb, so
        /// the button shows the action greyed out. The confirm handler in LoadContent matches these
        /// exact strings (获取, 解锁, 购买, 下载, 更新) to choose what to do, so a change here must be
        /// mirrored there.
        /// </summary>
        public string TranMarketStatusOne(MarketBase marketBase, ref bool enable)
        {
            MarketBaseStatus status = (MarketBaseStatus)Enum.Parse(typeof(MarketBaseStatus), marketBase.Status, true);
            if (status == MarketBaseStatus.None)
            {
                enable = false;
                return "";
            }
            else if (status == MarketBaseStatus.Free)
            {
                enable = true;
                return "获取";
            }
            else if (status == MarketBaseStatus.AlreadyHave)
            {
                enable = false;
                return "获取";
            }
            else if (status == MarketBaseStatus.MayUnlock)
            {
                enable = true;
                return "解锁";
            }
            else if (status == MarketBaseStatus.AlreadyUnlock)
            {
                enable = false;
                return "解锁";
            }
            else if (status == MarketBaseStatus.MayBuy)
            {
                enable = true;
                return "购买";
            }
            else if (status == MarketBaseStatus.MayDown)
            {
                enable = true;
                return "下载";
            }
            else if (status == MarketBaseStatus.MayUpdate)
            {
                enable = true;
                return "更新";
            }
            else if (status == MarketBaseStatus.AlreadyUpdate)
            {
                enable = false;
                return "更新";
            }
            else
            {
                enable = false;
                return "";
            }
        }
        /// <summary>
        /// Rebuilds marketBases for the current mode. Hero and Map use fixed built-in entries,
        /// whose price is replaced by the server's GamePay price when one is listed under the same
        /// id. Battle combines the enabled local battles with the server's listing. Person and None
        /// produce an empty list. Each entry's status comes from ContainProduct and, for server
        /// entries, from how the local download compares. The result is then sorted by the selected
        /// check box and filtered by the search text, and currentMarketBase is looked up again.
        /// </summary>
        public void ReCreateList()
        {
            marketBases = new List<MarketBase>();
            if (MarketMode == MarketMode.Hero)
            {
                // Built-in hero entry. Its id doubles as the payment product id just below.
                MarketHero marketHero = new MarketHero() { English = "HeroLiuBei", Avatar = @"Avatars\HeroLiuBei.jpg", Title = "仁德之路—刘备传", Author = "官方", Desc = "话说天下大势，分久必合，合久必分。东汉末年，宦官专权，黄巾四起，群雄逐鹿中原。其中有一位豪杰，目睹山河破碎，百姓流离，遂发志愿拯救黎民。此人姓刘名备，字玄德，涿郡涿县人，汉景帝子中山靖王之后。正所谓，乱世出英雄，英雄救时世，开始你的仁德之路吧！", CreateTime = "2016-12-10", RefreshTime = "2016-12-12", Status = "", Price = "白银3000两" };
                string pay = "HeroLiuBei";
                if (ServerStatusManager.Current != null && ServerStatusManager.Current.GamePayList != null)
                {
                    GamePay gamePay = ServerStatusManager.Current.GamePayList.FirstOrDefault(gp => gp.ID == pay);
                    if (gamePay != null)
                    {
                        marketHero.Price = gamePay.Price;
                    }
                }
                // An owned product shows as unlocked, and otherwise it can be unlocked.
                if (InAppPaymentBase.Current.ContainProduct(pay))
                {
                    marketHero.Status = MarketBaseStatus.AlreadyUnlock.ToString();
                }
                else
                {
                    marketHero.Status = MarketBaseStatus.MayUnlock.ToString();
                }
                marketBases.Add(marketHero);
            }
            else if (MarketMode == MarketMode.Battle)
            {
                var battles = Session.GameData.BattleList.Where(ba => ba.Enable);
                // Built-in battles get synthetic create and refresh times: a fixed starting day
                // moved one day later per battle. Under the suggest order, which sorts official
                // entries by CreateTime ascending, they therefore keep their BattleList order. For
                // example, the third enabled battle gets the start day plus three days.
                var dt = new DateTime(2016, 12, 12);
                var i = 0;
                foreach (var battle in battles)
                {
                    i++;
                    dt = dt.AddDays(1);
                    MarketBattle marketBattle = new MarketBattle() { English = battle.English, Avatar = @"Avatars\Battle.jpg", Title = battle.Name, Author = "官方", Desc = battle.Description + "。" + battle.Comment, CreateTime = CommonTools.ToSeasonDate(dt), RefreshTime = CommonTools.ToSeasonDate(dt), Status = "", Ver = "1.0", Price = "2000" };
                    string pay = battle.English;
                    lock (SummaryManager.LocalSummary.DownBattleList)
                    {
                        // The local lookup skips entries whose file action is "Del", which treats
                        // deleted downloads as absent.
                        battleGameDataExpandLite = SummaryManager.LocalSummary.DownBattleList.FirstOrDefault(ex => ex.English == pay && ex.DataFileLite.Action != "Del");
                    }
                    // The first two enabled battles are free. They show as owned once the product
                    // is held, and their price is cleared.
                    if (i == 1 || i == 2)
                    {
                        if (InAppPaymentBase.Current.ContainProduct(pay))
                        {
                            marketBattle.Status = MarketBaseStatus.AlreadyHave.ToString();
                        }
                        else
                        {
                            marketBattle.Status = MarketBaseStatus.Free.ToString();
                        }
                        marketBattle.Price = "";
                    }
                    else
                    {
                        if (InAppPaymentBase.Current.ContainProduct(pay))
                        {
                            marketBattle.Status = MarketBaseStatus.AlreadyUnlock.ToString();
                        }
                        else
                        {
                            marketBattle.Status = MarketBaseStatus.MayUnlock.ToString();
                        }
                        // The remaining battles show the server's GamePay price when listed, and
                        // otherwise keep the default price text set above.
                        if (ServerStatusManager.Current != null && ServerStatusManager.Current.GamePayList != null)
                        {
                            GamePay gamePay = ServerStatusManager.Current.GamePayList.FirstOrDefault(gp => gp.ID == pay);
                            if (gamePay != null)
                            {
                                marketBattle.Price = gamePay.Price;
                            }
                        }
                    }
                    marketBases.Add(marketBattle);
                }
                // Server entries are added only when the cached listing has at least one expand.
                if (serverMarket != null && serverMarket.ExpandList != null && serverMarket.ExpandList.Count > 0)
                {
                    var lms = new List<MarketBattle>();
                    foreach (var exp in serverMarket.ExpandList)
                    {
                        lock (SummaryManager.LocalSummary.DownBattleList)
                        {
                            // Server ids carry a "-Market" part that local ids lack, so it is
                            // removed before matching the local download list.
                            battleGameDataExpandLite = SummaryManager.LocalSummary.DownBattleList.FirstOrDefault(ex => exp != null && ex.English == exp.English.Replace("-Market", "") && ex.DataFileLite.Action != "Del");
                        }

                        // The price text is always built from the server's Money value.
                        // AvatarStatus starts as "Working" so Draw skips the picture until it is
                        // known to be on disk.
                        MarketBattle marketBattle = new MarketBattle() { English = exp.English, Avatar = exp.Picture, Title = exp.Title, Author = exp.UserName, Desc = exp.Desc, Ver = exp.Version, CreateTime = exp.DataFileLite.CreateTime, RefreshTime = exp.DataFileLite.RefreshTime, Length = exp.DataFileLite.ExtendLength.ToString() + "K", Status = "", AvatarStatus = "Working", Price = "白银" + exp.Money + "两" };
                        string pay = exp.English;
                        // Status decision for a server entry. If the product is owned, or the
                        // price text is empty, the entry can be downloaded when there is no local
                        // copy. It is up to date when the local version equals the server version,
                        // and can be updated otherwise. An unowned priced entry with no local copy
                        // can be bought. For example, an owned entry with local version 1.0 and
                        // server version 1.1 becomes MayUpdate.
                        if (InAppPaymentBase.Current.ContainProduct(pay))
                        {
                            if (battleGameDataExpandLite == null)
                            {
                                marketBattle.Status = MarketBaseStatus.MayDown.ToString();
                            }
                            else if (battleGameDataExpandLite.Version == exp.Version)
                            {
                                marketBattle.Status = MarketBaseStatus.AlreadyUpdate.ToString();
                            }
                            else
                            {
                                marketBattle.Status = MarketBaseStatus.MayUpdate.ToString();
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(marketBattle.Price))
                            {
                                if (battleGameDataExpandLite == null)
                                {
                                    marketBattle.Status = MarketBaseStatus.MayDown.ToString();
                                }
                                else if (battleGameDataExpandLite.Version == exp.Version)
                                {
                                    marketBattle.Status = MarketBaseStatus.AlreadyUpdate.ToString();
                                }
                                else
                                {
                                    marketBattle.Status = MarketBaseStatus.MayUpdate.ToString();
                                }
                            }
                            else
                            {
                                if (battleGameDataExpandLite == null)
                                {
                                    marketBattle.Status = MarketBaseStatus.MayBuy.ToString();
                                }
                                else if (battleGameDataExpandLite.Version == exp.Version)
                                {
                                    marketBattle.Status = MarketBaseStatus.AlreadyUpdate.ToString();
                                }
                                else
                                {
                                    marketBattle.Status = MarketBaseStatus.MayUpdate.ToString();
                                }
                            }
                        }
                        lms.Add(marketBattle);
                    }
                    // Pictures already on disk are marked ready at once. Missing ones are
                    // downloaded from the market docs path on a background task, and a completion
                    // task runs when the file arrives.
                    foreach (var exp in lms)
                    {
                        if (exp != null && !string.IsNullOrEmpty(exp.Avatar))
                        {
                            if (SeasonBase.Current.UserFileExist(exp.Avatar)[0])
                            {
                                exp.AvatarStatus = "Ready";
                            }
                            else
                            {
                                new SeasonTask(() =>
                                    {
                                        try
                                        {
                                            string url = @"/Docs/Records/Market/" + exp.Avatar;
                                            SeasonTask st = new SeasonTask(() =>
                                                {
                                                    // The picture's cache entry is removed before it is
                                                    // marked ready.
                                                    CacheManager.RemoveTempDics(exp.Avatar);
                                                    exp.AvatarStatus = "Ready";
                                                });
                                            WebTools.DownloadFile(url, exp.Avatar, st);
                                        }
                                        catch
                                        {
                                            // A failed download start marks the picture "None", so
                                            // Draw keeps skipping it.
                                            exp.AvatarStatus = "None";
                                        }
                                    }).Start();
                            }
                        }
                    }

                    // Server entries are appended after the built-in battles. Union drops any
                    // repeated entry.
                    marketBases = CommonTools.NullToEmptyList(marketBases.AsEnumerable().Union(lms.Select(ma => ma as MarketBase)));
                }
            }
            else if (MarketMode == MarketMode.Map)
            {
                MarketMap marketMap = new MarketMap() { Ver = "1.0", English = "China", Avatar = @"Avatars\China.jpg", Title = "华夏大陆", Author = "官方", Desc = "包括华夏大地上的长江、黄河，四十六座城池，以及多个海外探险地及相关神器。", CreateTime = "2016-12-10", RefreshTime = "2016-12-12", Status = "Own", Price = "免费" };
                marketMap.Status = MarketBaseStatus.AlreadyHave.ToString();
                marketBases.Add(marketMap);

                marketMap = new MarketMap() { Ver = "1.0", English = "SouthChina", Avatar = @"Avatars\SouthChina.jpg", Title = "南部中国", Author = "官方", Desc = "包括建安、南海、合浦、交趾、永昌、云南、建宁、崖州等八座新城池，及南中国海的南海之眼等四个海外探险地及相关神器。", Price = "3000", CreateTime = "2016-12-12", RefreshTime = "2016-12-15", Status = "" };
                string pay = "SouthChina";
                if (ServerStatusManager.Current != null && ServerStatusManager.Current.GamePayList != null)
                {
                    GamePay gamePay = ServerStatusManager.Current.GamePayList.FirstOrDefault(gp => gp.ID == pay);
                    if (gamePay != null)
                    {
                        marketMap.Price = gamePay.Price;
                    }
                }
                if (InAppPaymentBase.Current.ContainProduct(pay))
                {
                    marketMap.Status = MarketBaseStatus.AlreadyUnlock.ToString();
                }
                else
                {
                    marketMap.Status = MarketBaseStatus.MayUnlock.ToString();
                }
                marketBases.Add(marketMap);

                marketMap = new MarketMap() { Ver = "1.0", English = "SeaAdventure", Avatar = @"Avatars\SeaAdventure.jpg", Title = "海外仙山", Author = "官方", Desc = "探访海外仙山，获得传说中的上古神器，体验不同风土人情。", Price = "3000", CreateTime = "2016-12-15", RefreshTime = "2016-12-17", Status = "" };
                pay = "SeaAdventure";
                if (ServerStatusManager.Current != null && ServerStatusManager.Current.GamePayList != null)
                {
                    GamePay gamePay = ServerStatusManager.Current.GamePayList.FirstOrDefault(gp => gp.ID == pay);
                    if (gamePay != null)
                    {
                        marketMap.Price = gamePay.Price;
                    }
                }
                if (InAppPaymentBase.Current.ContainProduct(pay))
                {
                    marketMap.Status = MarketBaseStatus.AlreadyUnlock.ToString();
                }
                else
                {
                    marketMap.Status = MarketBaseStatus.MayUnlock.ToString();
                }
                marketBases.Add(marketMap);
            }
            else
            {
                marketBases = new List<MarketBase>();
            }

            // The suggest order puts official entries first, oldest CreateTime first, and then
            // every other author's entries with the newest RefreshTime first. The times are
            // compared as strings, so the order depends on their text format sorting
            // chronologically.
            if (btSuggest.Selected)
            {
                var st0s = CommonTools.NullToEmptyList(CommonTools.NullToEmptyList(marketBases.Where(ma => ma.Author == "官方")).OrderBy(ma => ma.CreateTime));
                var st2s = CommonTools.NullToEmptyList(CommonTools.NullToEmptyList(marketBases.Where(ma => ma.Author != "官方")).OrderByDescending(ma => ma.RefreshTime));
                marketBases = CommonTools.NullToEmptyList(st0s.Union(st2s));
            }
            else if (btNew.Selected)
            {
                // The newest order sorts every entry by RefreshTime, descending.
                marketBases = CommonTools.NullToEmptyList(marketBases.OrderByDescending(st => st.RefreshTime));
            }
            else if (btHot.Selected)
            {
                // The hot order sorts by the Comments value, descending.
                marketBases = CommonTools.NullToEmptyList(marketBases.OrderByDescending(st => st.Comments));
            }
            // Matching is a plain substring test on title, author or description, and an empty
            // search keeps every entry. Entries whose status is "Del" are dropped in both cases.
            string search = CommonTools.NullToStringTrim(tbSearch.Text);
            marketBases = CommonTools.NullToEmptyList(marketBases.Where(st => st.Status != "Del" && (string.IsNullOrEmpty(search) || CommonTools.NullToString(st.Title).Contains(search) || CommonTools.NullToString(st.Author).Contains(search) || CommonTools.NullToString(st.Desc).Contains(search))));
            // The previously opened entry is looked up by id in the new list. It turns null if the
            // filter removed it.
            if (currentMarketBase != null)
            {
                currentMarketBase = marketBases.FirstOrDefault(ma => ma.English == currentMarketBase.English);
            }
        }
        /// <summary>
        /// Resets every selection flag at once, so exactly one can then be raised by the caller.
        /// </summary>
        void ClearSelect()
        {
            battleSelect = battleEdit = battleOne = battleCreate = marketList = marketOne = marketPublish = marketEdit = false;
        }
        /// <summary>
        /// Rebuilds the data and refills the existing list panel without recreating it, so its
        /// press handler and page are kept. PrepareJourney must have created journeyList first. The
        /// sort check boxes call this.
        /// </summary>
        public void ReCreateListPanel()
        {
            ReCreateList();
            journeyList.CreateList(CommonTools.NullToEmptyArray(marketBases.Select(ba => ba.English)));
            journeyList.SetPosition();
        }
        /// <summary>
        /// Creates every control of the screen and wires its handlers. base.LoadContent runs last,
        /// after all controls exist.
        /// </summary>
        public override void LoadContent()
        {
            // The back action climbs one level per press: from the detail page to the list
            // (clearing status text), from the list to the category tiles, and from the tiles out
            // of the screen.
            OnBackPress += (sender, e) =>
            {
                if (MarketView == MarketView.One)
                {
                    MarketView = MarketView.List;
                    marketMessage = "";
                    InAppPaymentBase.message = "";
                }
                else
                {
                    if (MarketMode == MarketMode.None)
                    {
                        ExitScreen();
                    }
                    else
                    {
                        seasonTitle = "市场";
                        MarketMode = MarketMode.None;
                    }
                }
            };
            btPre = new ButtonTexture(@"Share\UpAndDown", "Up", new Vector2(510, 434));
            btPre.Enable = false;
            // Moves to the previous page, never below 1.
            btPre.OnButtonPress += (sender, e) =>
            {
                if (pageIndex > 1)
                {
                    pageIndex--;
                }
            };
            btNext = new ButtonTexture(@"Share\UpAndDown", "Down", new Vector2(620, 434));
            btNext.Enable = false;
            // Moves to the next page, never past the pageCount computed in Draw.
            btNext.OnButtonPress += (sender, e) =>
            {
                if (pageIndex < pageCount)
                {
                    pageIndex++;
                }

            };
            // Each category tile clears the previously opened server and local records, so the
            // detail page of another category cannot show stale data.
            btHero = new ButtonTexture(@"MainMenu\Border", "Border", new Vector2(70, 90));
            btHero.Scale = 0.71f;
            btHero.OnButtonPress += (sender, e) =>
            {
                seasonTitle = "英雄";
                MarketMode = MarketMode.Hero;
                EnableTime = 0f;
                battleGameDataExpandLite = null;
                serverExpandLite = null;
                PrepareJourney();
            };

            btBattle = new ButtonTexture(@"MainMenu\Border", "Border", new Vector2(436, 90));
            btBattle.Scale = 0.71f;
            btBattle.OnButtonPress += (sender, e) =>
            {
                seasonTitle = "时代";
                MarketMode = MarketMode.Battle;
                EnableTime = 0f;
                battleGameDataExpandLite = null;
                serverExpandLite = null;
                PrepareJourney();
            };
            btMap = new ButtonTexture(@"MainMenu\Border", "Border", new Vector2(70, 276));
            btMap.Scale = 0.71f;
            btMap.OnButtonPress += (sender, e) =>
            {
                seasonTitle = "地图";
                MarketMode = MarketMode.Map;
                EnableTime = 0f;
                battleGameDataExpandLite = null;
                serverExpandLite = null;
                PrepareJourney();
            };
            btPerson = new ButtonTexture(@"MainMenu\Border", "Border", new Vector2(436, 276));
            btPerson.Scale = 0.71f;
            btPerson.OnButtonPress += (sender, e) =>
            {
                seasonTitle = "人物";
                MarketMode = MarketMode.Person;
                EnableTime = 0f;
                battleGameDataExpandLite = null;
                serverExpandLite = null;
                PrepareJourney();
            };

            // The search text takes effect only when the search button is pressed, which rebuilds
            // the whole list panel.
            tbSearch = new TextBox(TextBoxStyle.Tiny, "") { TextBoxMode = TextBoxMode.Chinese }; tbSearch.Text = "";
            tbSearch.OnTextBoxSelected += (sender, e) =>
            {
                tbSearch.Selected = true;
            };
            btSearch = new ButtonTexture(@"Share\Button-Light", "Button-Light", Vector2.Zero);
            btSearch.ViewText = "查找";
            btSearch.ViewTextPos = new Vector2(16, 0);
            btSearch.ViewTextColor1 = Color.Black;
            btSearch.OnButtonPress += (sender, e) =>
            {
                PrepareJourney();
            };

            // The three sort boxes act as a radio group: a press clears all three, selects the
            // pressed one and rebuilds the list in place.
            btSuggest = new ButtonTexture(@"MainGame\CheckBox", "CheckBox", new Vector2(102,75));
            btSuggest.Selected = true;
            btSuggest.OnButtonPress += (sender0, e0) =>
            {
                btSuggest.Selected = btNew.Selected = btHot.Selected = false;
                btSuggest.Selected = true;
                ReCreateListPanel();
                
            };
            btNew = new ButtonTexture(@"MainGame\CheckBox", "CheckBox", new Vector2(222, 75));
            btNew.OnButtonPress += (sender0, e0) =>
            {
                    btSuggest.Selected = btNew.Selected = btHot.Selected = false;
                    btNew.Selected = true;
                    ReCreateListPanel();
            };
            btHot = new ButtonTexture(@"MainGame\CheckBox", "CheckBox", new Vector2(342, 75));
            btHot.OnButtonPress += (sender0, e0) =>
            {
                    btSuggest.Selected = btNew.Selected = btHot.Selected = false;
                    btHot.Selected = true;
                    ReCreateListPanel();
            };

            // Closing the enlarged picture returns to the normal detail view, with btOnePlus
            // visible again.
            btClose = new ButtonTexture(@"MainGame\Star", "Star",Vector2.Zero);
            btClose.Visible = false;
            btClose.OnButtonPress += (sender, e) =>
            {
                btOnePlus.Visible = btOneMinus.Visible = false;
                btOnePlus.Visible = true;
                btClose.Visible = false;
            };

            // The plus and minus buttons share one position and only one is visible at a time.
            // Pressing plus opens the enlarged picture and shows the close button.
            btOnePlus = new ButtonTexture(@"Share\Plus", "Plus", new Vector2(280, 434));
            btOnePlus.Visible = true;
            btOnePlus.OnButtonPress += (sender, e) =>
            {
                btOnePlus.Visible = btOneMinus.Visible = false;
                btOneMinus.Visible = true;
                btClose.Visible = true;
            };
            btOneMinus = new ButtonTexture(@"Share\Minus", "Minus", new Vector2(280, 434));
            btOneMinus.Visible = false;
            btOneMinus.OnButtonPress += (sender, e) =>
            {
                btOnePlus.Visible = btOneMinus.Visible = false;
                btOnePlus.Visible = true;
                btClose.Visible = false;
            };
            btMarketBasic = new ButtonTexture(@"Share\Button", "Button",new Vector2(127, 148));
            btMarketBasic.ViewText = "基本信息";
            btMarketBasic.ViewTextPos = new Vector2(6, 4);
            btMarketBasic.ViewTextColor1 = Color.Black;
            btMarketBasic.Selected = true;
            // The tab presses form a radio group: each press clears all four tabs and selects its
            // own.
            btMarketBasic.OnButtonPress += (sender, e) =>
            {
                btMarketBasic.Selected = btMarketArea.Selected = btMarketGenerals.Selected = btMarketComments.Selected = false;
                btMarketBasic.Selected = true;
            };
            btMarketArea = new ButtonTexture(@"Share\Button", "Button", new Vector2(127, 148));
            btMarketArea.ViewText = "地理形势";
            btMarketArea.ViewTextPos = new Vector2(6, 4);
            btMarketArea.ViewTextColor1 = Color.Black;
            btMarketArea.Enable = true;
            btMarketArea.Selected = false;
            btMarketArea.OnButtonPress += (sender, e) =>
            {
                btMarketBasic.Selected = btMarketArea.Selected = btMarketGenerals.Selected = btMarketComments.Selected = false;
                btMarketArea.Selected = true;
            };
            btMarketGenerals = new ButtonTexture(@"Share\Button", "Button", new Vector2(403, 148));
            btMarketGenerals.ViewText = "人物列表";
            btMarketGenerals.ViewTextPos = new Vector2(6, 4);
            btMarketGenerals.ViewTextColor1 = Color.Black;
            btMarketGenerals.Enable = true;
            btMarketGenerals.Selected = false;
            btMarketGenerals.OnButtonPress += (sender, e) =>
            {
                btMarketBasic.Selected = btMarketArea.Selected = btMarketGenerals.Selected = btMarketComments.Selected = false;
                btMarketGenerals.Selected = true;
            };
            btMarketComments = new ButtonTexture(@"Share\Button", "Button", new Vector2(127, 148));
            btMarketComments.ViewText = "用户评论";
            btMarketComments.ViewTextPos = new Vector2(6, 4);
            btMarketComments.ViewTextColor1 = Color.Black;
            btMarketComments.Enable = true;
            btMarketComments.Selected = false;
            btMarketComments.OnButtonPress += (sender, e) =>
            {
                btMarketBasic.Selected = btMarketArea.Selected = btMarketGenerals.Selected = btMarketComments.Selected = false;
                btMarketComments.Selected = true;
                // Opening the comments tab saves the current page and starts at page 1.
                InitPageID();
            };
            tbMarketAddComment = new TextBox(TextBoxStyle.Medium, "") { TextBoxMode = TextBoxMode.Chinese, TextScale = 0.8f };
            tbMarketAddComment.OnTextBoxSelected += (sender, e) =>
            {
            };

            btMarketAddComment = new ButtonTexture(@"Share\Button-Light", "Button-Light",null);
            btMarketAddComment.ViewText = "发表";
            btMarketAddComment.ViewTextPos = new Vector2(16, 0);
            btMarketAddComment.ViewTextColor1 = Color.Black;
            btMarketAddComment.Enable = true;
            // Posts a comment for the opened server entry. Empty or whitespace-only text is
            // rejected before any request is made. The request runs on a background task carrying
            // the user's id and name. A reply that is null, or a non-empty server message, counts
            // as failure. On success the server's returned detail replaces expandDetail and is
            // written to the cache file, and the input is cleared.
            btMarketAddComment.OnButtonPress += (sender, e) =>
            {
                string comment = CommonTools.NullToStringTrim(tbMarketAddComment.Text);
                if (string.IsNullOrEmpty(comment))
                {
                    addCommentMes = "评论不能为空。";
                    return;
                }

                new SeasonTask(() =>
                    {
                        // "Loading" makes Update disable the comment input until this task sets
                        // another message.
                        addCommentMes = "Loading";
                        btMarketAddComment.Enable = false;
                        
                        // The detail key is read once, so the request and the cache write both use
                        // the same key.
                        string detailKey = serverExpandLite.Detail;
                        ExpandDetail ed = new ExpandDetail() { ID = detailKey, Status = "AddComment", Comments = new List<DetailItem>() { new DetailItem() { ID = Session.GameUser.UserIdentity.UserID.ToString(), Name = Session.GameUser.UserIdentity.UserName, Desc=comment,Extends=null} } };
                        string message = "";
                        string mes = "";
                        ExpandDetail detail = SeasonTools.SeasonMessage(ed, null, ref message, ref mes) as ExpandDetail;
                        if (detail == null || !string.IsNullOrEmpty(mes))
                        {
                            addCommentMes = "发表失败，请检查网络！";
                            btMarketAddComment.Enable = true;
                        }
                        else
                        {
                            tbMarketAddComment.Text = "";
                            btMarketAddComment.Enable = true;

                            expandDetail = detail;
                            addCommentMes = "发表成功！";
                            SimpleSerializer.SerializeJsonFile(expandDetail, detailKey);
                        }
                    }).Start();
            };
            btMarketDown = new ButtonTexture(@"Share\Button-Light", "Button-Light",new Vector2(280,434));
            btMarketDown.ViewText = "下载";
            btMarketDown.ViewTextPos = new Vector2(16, 0);
            btMarketDown.ViewTextColor1 = Color.Black;
            btMarketDown.Enable = true;
            // Handles the action button. Its label was set by Update from TranMarketStatusOne and
            // decides both the confirmation text and, on accept, what happens. 获取 and 解锁 purchase
            // a product, 购买 buys a server battle, and 下载 or 更新 downloads the package. Purchases
            // and unlocks need a logged-in user, and otherwise the account screen is opened.
            btMarketDown.OnButtonPress += (sender, e) =>
            {
                string downStatus = btMarketDown.ViewText;
                string mes = "";
                // Download and update get a simple question. Every other label gets a price
                // question worded by category.
                if (downStatus == "下载")
                {
                    mes = "是否立即下载？";
                }
                else if (downStatus == "更新")
                {
                    mes = "是否立即更新？";
                }
                else if (MarketMode == MarketMode.Hero)
                {
                    mes = string.Format("是否立即解锁英雄『{0}』？需花费{1}白银。", currentMarketBase.Title, currentMarketBase.Price);
                }
                else if (MarketMode == MarketMode.Battle)
                {
                    // Server battle ids start with "Market" and are worded as a purchase, while
                    // built-in battles are worded as an unlock.
                    if (currentMarketBase.English.StartsWith("Market"))
                    {
                        mes = string.Format("是否立即购买剧本『{0}』？需花费{1}白银。", currentMarketBase.Title, currentMarketBase.Price);
                    }
                    else
                    {
                        mes = string.Format("是否立即解锁剧本『{0}』？需花费{1}白银。", currentMarketBase.Title, currentMarketBase.Price);
                    }
                }
                else if (MarketMode == MarketMode.Map)
                {
                    mes = string.Format("是否立即解锁地图『{0}』？需花费{1}白银。", currentMarketBase.Title, currentMarketBase.Price);
                }
                else if (MarketMode == MarketMode.Person)
                {
                    mes = string.Format("是否立即解锁人物『{0}』？需花费{1}白银。", currentMarketBase.Title, currentMarketBase.Price);
                }
                // The accept button's text is the confirm word followed by the current label.
                PopUpPanel = new PopUpPanel(ShowScenePicType.ErTongFangNiu, new string[] { mes }, new string[] { "Civilian" }, null, new string[] { "确认" + downStatus, "以后再说" }) { clearTempCache=false};
                PopUpPanel.Accepted += (sender1, e1) =>
                {
                    if (downStatus == "获取")
                    {
                        if (Session.GameUser == null || !Session.GameUser.HasUserInfo())
                        {
                            CoreGame.Current.ScreenManager.AddScreen(new AccountGameScreen());

                        }
                        else
                        {
                            string pay = currentMarketBase.English;
                            // A purchase starts only if the product is not already held. Its
                            // completion arrives through OnProductPurchased, which rebuilds the
                            // statuses.
                            if (!InAppPaymentBase.Current.ContainProduct(pay))
                            {
                                InAppPaymentBase.Current.PurchaseProduct(GameUserAction.BuyProduct.ToString(), pay, currentMarketBase.Price);
                            }
                        }

                    }
                    else if (downStatus == "解锁")
                    {
                        if (Session.GameUser == null || !Session.GameUser.HasUserInfo())
                        {
                            CoreGame.Current.ScreenManager.AddScreen(new AccountGameScreen());

                        }
                        else
                        {
                            string pay = currentMarketBase.English;
                            string action = "";

                            // Every category currently maps to the same BuyProduct action.
                            if (MarketMode == MarketMode.Hero)
                            {
                                action = GameUserAction.BuyProduct.ToString();
                            }
                            else if (MarketMode == MarketMode.Battle)
                            {
                                action = GameUserAction.BuyProduct.ToString();
                            }
                            else if (MarketMode == MarketMode.Map)
                            {
                                action = GameUserAction.BuyProduct.ToString();
                            }
                            else if (MarketMode == MarketMode.Person)
                            {
                                action = GameUserAction.BuyProduct.ToString();
                            }
                            if (!InAppPaymentBase.Current.ContainProduct(pay))
                            {
                                InAppPaymentBase.Current.PurchaseProduct(action, pay, currentMarketBase.Price);
                            }
                        }
                    }
                    else if (downStatus == "购买")
                    {
                        if (Session.GameUser == null || !Session.GameUser.HasUserInfo())
                        {
                            CoreGame.Current.ScreenManager.AddScreen(new AccountGameScreen());

                        }
                        else
                        {
                            // A server battle is bought under the server record's id with the
                            // BuyBattle action, and the price is taken from the list entry.
                            string pay = serverExpandLite.English;
                            if (!InAppPaymentBase.Current.ContainProduct(pay))
                            {
                                InAppPaymentBase.Current.PurchaseProduct(GameUserAction.BuyBattle.ToString(), pay, currentMarketBase.Price);
                            }
                        }
                    }
                    else if (downStatus == "下载" || downStatus == "更新")
                    {
                        // The button stays disabled until the download finishes or fails.
                        btMarketDown.Enable = false;
                        new SeasonTask(() =>
                        {
                            try
                            {
                                // Download first asks the server for a fresh record of the entry
                                // ("GetOne"), then fetches its first package file from the market
                                // docs path. A completion task unzips it, replaces the local
                                // download entry and saves the summary.
                                Market market = new Market() { UserIdentity = Session.GameUser.UserIdentity, MarketStatus = "GetOne", ExpandList = new List<GameDataExpandLite>() { serverExpandLite } };
                                string message = "";
                                marketMessage = "StartRetrieving";
                                string mes = "";
                                string mesShow = "";
                                // This local variable shadows the cached listing field, so the
                                // field is not replaced by this reply.
                                Market serverMarket = SeasonTools.SeasonMessage(market, message, ref mes, ref mesShow) as Market;
                                if (serverMarket == null || serverMarket.ExpandList == null || serverMarket.ExpandList.Count == 0)
                                {
                                    marketMessage = "StartRetrievingError";
                                }
                                else
                                {
                                    serverExpandLite = serverMarket.ExpandList.FirstOrDefault();
                                    // The record is captured so the completion task stores this
                                    // exact record even if serverExpandLite changes before the
                                    // download ends.
                                    var downLite = serverExpandLite;
                                    marketMessage = downStatus == "购买" ? "StartBuying" : downStatus == "下载" ? "StartDownloading" : "StartDownloading";
                                    string zipFile = serverExpandLite.DataFileLite.FileNames[0];
                                    string url = @"/Docs/Records/Market/" + zipFile;
                                    SeasonTask st = new SeasonTask(() =>
                                    {
                                        try
                                        {
                                            marketMessage = "StartUnZipping";
                                            SeasonTools.UnZipFile(zipFile);
                                            lock (SummaryManager.LocalSummary.DownBattleList)
                                            {
                                                // Any earlier local entry with the same English id
                                                // is removed before the new one is added, so each id
                                                // appears once in the local list.
                                                SummaryManager.LocalSummary.DownBattleList = CommonTools.NullToEmptyList(SummaryManager.LocalSummary.DownBattleList.Where(ba => ba.English != downLite.English));
                                                SummaryManager.LocalSummary.DownBattleList.Add(downLite);
                                                SummaryManager.SaveLocalSummary();
                                            }
                                            btMarketDown.Enable = true;
                                            // Rebuilds the statuses from the cached listing
                                            // against the updated local list, so the entry then
                                            // shows as up to date.
                                            SearchMarkets(false);
                                            marketMessage = downStatus == "购买" ? "StartBuyingSuccess" : downStatus == "下载" ? "StartDownloadingSuccess" : "StartRefreshingSuccess";
                                        }
                                        catch (Exception)
                                        {
                                            btMarketDown.Enable = true;
                                            marketMessage = "StartUnZippingError";
                                        }
                                    });
                                    WebTools.DownloadFile(url, zipFile, st);
                                }
                            }
                            catch (Exception)
                            {
                                btMarketDown.Enable = true;
                                // "Error" is appended to the step key reached so far, for example
                                // "StartRetrieving" becomes "StartRetrievingError", and Draw maps
                                // that to its failure text.
                                marketMessage += "Error";
                            }
                        }).Start();
                    }
                };
                // Cancelling only marks the popup as exiting.
                PopUpPanel.Cancelled += (sender1, e1) =>
                {
                    if (PopUpPanel != null)
                    {
                        PopUpPanel.isExiting = true;
                    }
                };
            };
            btMarketDel = new ButtonTexture(@"Share\Button-Light", "Button-Light",new Vector2(280,434));
            btMarketDel.ViewText = "删除";
            btMarketDel.ViewTextPos = new Vector2(16, 0);
            btMarketDel.ViewTextColor1 = Color.Black;
            btMarketDel.Enable = false;
            // Deletes the opened entry from the server market after the user confirms, and
            // requires a logged-in user. The request sends a copy of the server record with money,
            // version and public state taken from the edit controls. A reply replaces the cached
            // listing and the opened record is looked up again by its saved id. If there is no
            // local copy, the screen switches to the publish flag.
            btMarketDel.OnButtonPress += (sender, e) =>
            {
                if (Session.GameUser == null || !Session.GameUser.HasUserInfo())
                {
                    CoreGame.Current.ScreenManager.AddScreen(new AccountGameScreen());

                }
                else
                {
                    string mes = "主公，是否立即从剧本市场删除此自创战役？";
                    PopUpPanel = new PopUpPanel(ShowScenePicType.YeJianShiBian, new string[] { mes }, new string[] { "Civilian" }, null, new string[] { "确认删除", "以后再说" });
                    PopUpPanel.Accepted += (sender1, e1) =>
                    {
                        new SeasonTask(() =>
                        {
                            try
                            {
                                marketMessage = "StartDeleting";
                                // The id is saved first because serverExpandLite is reassigned
                                // from the reply below.
                                var serverExpandLiteEnglish = serverExpandLite.English;
                                Market market = new Market() { UserIdentity = Session.GameUser.UserIdentity, MarketStatus = "Del", ExpandList = new List<GameDataExpandLite>() };
                                GameDataExpandLite gdel = null;
                                gdel = serverExpandLite.Clone();
                                gdel.Money = CommonTools.NullToStringTrim(tbMoney.Text);
                                gdel.Version = CommonTools.NullToStringTrim(tbVersion.Text);
                                gdel.Status = btMarketPublic.Selected ? "Open" : "Closed";
                                market.ExpandList.Add(gdel);
                                var filename = gdel.DataFileLite.FileNames;
                                string message = "";
                                string mes = "";
                                string mesShow = "";
                                Market serverMarket = SeasonTools.SeasonMessage(market, message, ref mes, ref mesShow) as Market;
                                if (serverMarket != null)
                                {
                                    this.serverMarket = serverMarket;
                                    serverExpandLite = this.serverMarket.ExpandList.FirstOrDefault(ex => ex.English == serverExpandLiteEnglish);

                                    if (battleGameDataExpandLite == null)
                                    {
                                        ClearSelect();
                                        marketPublish = true;
                                        marketMessage = "";
                                    }
                                }
                                else
                                {
                                    marketMessage = "StartDeletingError";
                                }
                                // The final status key depends only on the server message returned
                                // through mesShow, and it overwrites any key set earlier in this
                                // task.
                                if (!string.IsNullOrEmpty(mesShow))
                                {
                                    marketMessage = "StartDeletingError";
                                }
                                else
                                {
                                    marketMessage = "StartDeletingSuccess";
                                }
                            }
                            catch (Exception)
                            {
                                marketMessage = "StartDeletingError";
                            }
                        }).Start();
                    };
                    PopUpPanel.Cancelled += (sender1, e1) =>
                    {
                        if (PopUpPanel != null)
                        {
                            PopUpPanel.isExiting = true;
                        }
                    };
                }
            };            
            // The publish button is hidden when created. Its press switches to the publish flag,
            // resets paging and forgets the local copy.
            btMarketPublish = new ButtonTexture(@"Share\Button", "Button", new Vector2(280, 434));
            btMarketPublish.ViewText = "发布剧本";
            btMarketPublish.ViewTextPos = new Vector2(6, 4);
            btMarketPublish.ViewTextColor1 = Color.Black;
            btMarketPublish.Visible = false;
            btMarketPublish.OnButtonPress += (sender, e) =>
            {
                ClearSelect();
                marketPublish = true;
                pageIndex = 1;
                pageCount = 0;
                pageid = 1;

                battleGameDataExpandLite = null;
            };
            btMarketUpload = new ButtonTexture(@"Share\Button-Light", "Button-Light", new Vector2(280, 434));
            btMarketUpload.ViewText = "上传";
            btMarketUpload.ViewTextPos = new Vector2(16, 0);
            btMarketUpload.ViewTextColor1 = Color.Black;
            btMarketUpload.Enable = false;
            btMarketUpload.OnButtonPress += (sender, e) =>
            {
            };            

            // The base screen loads after all controls here exist.
            base.LoadContent();
        }
        /// <summary>
        /// Saves the current page into the pre fields and starts over at page 1. pageCount stays 0
        /// until Draw recomputes it, so the next arrow is disabled for that frame.
        /// </summary>
        private void InitPageID()
        {
            prePageIndex = pageIndex;
            prePageid = pageid;
            pageIndex = 1;
            pageCount = 0;
            pageid = 1;
        }
        /// <summary>
        /// Places the detail tabs 138 pixels apart and sets the layout offsets and white-panel
        /// scale for each known resolution. Any other resolution uses the last branch. The enlarged
        /// picture frame is centred using its 530 by 265 size: for example, a screen width of 800
        /// gives x = (800 − 530) / 2 − 2 = 133.
        /// </summary>
        public override void SetPosition()
        {
            base.SetPosition();
            btMarketBasic.Position = new Vector2(230, 100);
            btMarketArea.Position = btMarketBasic.Position + new Vector2(138, 0);
            btMarketGenerals.Position = btMarketArea.Position + new Vector2(138, 0);
            btMarketComments.Position = btMarketGenerals.Position + new Vector2(138, 0);
            // Base point for the bottom row of buttons, with the download and upload buttons
            // offset from it.
            Vector2 thisPos = new Vector2(28, 435);
            if (Session.Resolution == "800*480")
            {
                posWords = new Vector2(20, 108);
                posExt = new Vector2(0, 0);
                whiteScaleOrigin = whiteScale = new Vector2(1, 1);
            }
            else if (Session.Resolution == "960*640")
            {
                posWords = new Vector2(20, 108);
                posExt = new Vector2(0, 0);
                whiteScaleOrigin = whiteScale = new Vector2(InputManager.ScaleDraw.X, 1.1657014f);
            }
            else if (Session.Resolution == "1136*640")
            {
                posWords = new Vector2(20, 108);
                posExt = new Vector2(0, 0);
                whiteScaleOrigin = whiteScale = new Vector2(1.1833333f, 1.165f);
            }
            else
            {
                posWords = new Vector2(50, 196);
                posExt = new Vector2(30, 128);
                whiteScaleOrigin = whiteScale = new Vector2(128f / 100, 175f / 100);
            }            

            Vector2 contentPos = new Vector2(10, 220);
            btOnePlus.Position = contentPos + new Vector2(178, -71);
            btOneMinus.Position=btOnePlus.Position;
            posPicRound = new Vector2((GameScreen.SWidth - 530) / 2 - 2, (GameScreen.SHeight - 265) / 2 - 2);
            btClose.Position = posPicRound + new Vector2(516, -14);
            btMarketDown.Position = thisPos + new Vector2(205, 5);
            btMarketUpload.Position = thisPos + new Vector2(210, 5);
            btMarketDel.Position = btMarketUpload.Position + new Vector2(200, 0);
            tbMarketAddComment.Position = btMarketBasic.Position + new Vector2(15, 285);
            btMarketAddComment.Position = tbMarketAddComment.Position + new Vector2(220, 0);
            btPre.Position = new Vector2(15,430);
            btNext.Position=new Vector2(140,430);
            tbSearch.Position = new Vector2(573, 77);
            btSearch.Position = tbSearch.Position+new Vector2(120,0);
        }
        /// <summary>
        /// Rebuilds the data and creates a new paged list panel with six entries per page. It keeps
        /// the page number of the previous panel, so a refresh does not jump back to page 1. The
        /// panel's press handler opens the pressed entry in the detail view.
        /// </summary>
        public void PrepareJourney()
        {
            ReCreateList();
            // This local variable shadows the field and holds the list panel's page, not the
            // detail tabs' page. A value of 0 means there was no earlier panel.
            int pageIndex = 0;
            if (journeyList != null)
            {
                pageIndex = journeyList.pageIndex;
            }
            journeyList = new ListPagePanel(CommonTools.NullToEmptyArray(marketBases.Select(ba => ba.English))) { Position = new Vector2(10, 120), PageCount = 6, BtPrePosition = new Vector2(15, 430), BtNextPosition = new Vector2(140, 430), ListPageMode = ListPageMode.Two };
            if (pageIndex != 0)
            {
                journeyList.pageIndex = pageIndex;
            }
            journeyList.CreateList(CommonTools.NullToEmptyArray(marketBases.Select(ba => ba.English)));
            journeyList.AfterPress += (sender0, e0) =>
            {
                MarketView = MarketView.One;
                string id = (sender0 as ButtonTexture).ID;
                // The pressed button's ID is the entry's English value, which finds the entry in
                // the same list the panel was built from.
                currentMarketBase = marketBases.FirstOrDefault(map => map.English == id);
                battleGameDataExpandLite = null;
                serverExpandLite = null;
                // Only server entries, whose ids start with "Market", load a detail record.
                // Built-in entries show their own description only.
                if (currentMarketBase.English.StartsWith("Market"))
                {
                    OpenMarketOne(id);
                }                    
            };
            journeyList.SetPosition();
        }
        /// <summary>
        /// Lays out the visible tabs left to right after the basic tab, skipping hidden ones. For
        /// example, with the area tab hidden, generals sits at +138 and comments at +276.
        /// </summary>
        public void SetMarketPosition()
        {
            int pos = 0;
            if (btMarketArea.Visible)
            {
                pos += 138;
                btMarketArea.Position = btMarketBasic.Position + new Vector2(pos, 0);
            }
            if (btMarketGenerals.Visible)
            {
                pos += 138;
                btMarketGenerals.Position = btMarketBasic.Position + new Vector2(pos, 0);
            }
            if (btMarketComments.Visible)
            {
                pos += 138;
                btMarketComments.Position = btMarketBasic.Position + new Vector2(pos, 0);
            }
        }
        /// <summary>
        /// Per-frame input. A money panel, while open, takes all input. With no category chosen,
        /// the tiles respond only after half a second on screen. The list view updates the search
        /// controls, the list and the sort boxes. The detail view updates tabs, paging, comment
        /// input and the action button, unless the enlarged picture is open, in which case only its
        /// close button works.
        /// </summary>
        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (UpdatePre(gameTime))
            {
                return;
            }

            if (moneyPanel != null)
            {
                moneyPanel.Update(Vector2.Zero,gameTime);
                return;
            }

            if (MarketMode == MarketMode.None)
            {
                if (EntryTime > 0.5f)
                {
                    btHero.Update();
                    btBattle.Update();
                    btMap.Update();
                    btPerson.Update();
                }
            }
            else
            {
                if (MarketView == MarketView.List)
                {
                    tbSearch.HandleInput(gameTime);
                    tbSearch.Update(gameTime);
                    btSearch.Update();
                    journeyList.Update();
                    foreach (var bt in journeyList.btSelectListPaged)
                    {
                        bt.Update();
                    }
                    btSuggest.Update();
                    btNew.Update();
                    btHot.Update();
                }
                else
                {
                    if (btOnePlus.Visible)
                    {
                        btOnePlus.Update();
                        btMarketBasic.Update();
                        btMarketArea.Update();
                        btMarketGenerals.Update();
                        btMarketComments.Update();
                        // All tabs are re-enabled every frame and then disabled by category. Only
                        // server battle entries get the area, generals and comments tabs.
                        btMarketBasic.Enable = btMarketArea.Enable = btMarketGenerals.Enable = btMarketComments.Enable = true;
                        btMarketDel.Visible = false;
                        if (MarketMode == MarketMode.Hero)
                        {
                            btMarketArea.Enable = btMarketGenerals.Enable = btMarketComments.Enable = false;
                        }
                        else if (MarketMode == MarketMode.Battle)
                        {
                            if (currentMarketBase != null)
                            {
                                if (currentMarketBase.English.StartsWith("Market"))
                                {
                                    btMarketArea.Enable = btMarketGenerals.Enable = btMarketComments.Enable = true;
                                }
                                else
                                {
                                    btMarketArea.Enable = btMarketGenerals.Enable = btMarketComments.Enable = false;
                                }
                            }
                        }
                        else if (MarketMode == MarketMode.Map)
                        {
                            btMarketArea.Enable = btMarketGenerals.Enable = btMarketComments.Enable = false;
                        }
                        else if (MarketMode == MarketMode.Person)
                        {
                            btMarketArea.Enable = btMarketGenerals.Enable = btMarketComments.Enable = false;
                        }

                        bool enable = false;
                        // The action button's label and enable state are recomputed every frame
                        // from the entry's status.
                        string marketStatus = TranMarketStatusOne(currentMarketBase, ref enable);
                        // While any step key ending in "ing" (such as "Loading" or
                        // "StartDownloading") is set, or the payment code is fetching, the button
                        // is disabled and keeps its last label.
                        if (marketMessage.EndsWith("ing") || InAppPaymentBase.message == "信息调取中，请稍候……")
                        {
                            btMarketDown.Enable = false;
                        }
                        else
                        {
                            btMarketDown.ViewText = marketStatus;
                            btMarketDown.Enable = enable;
                        }

                        if (btMarketGenerals.Selected || btMarketComments.Selected)
                        {
                            btPre.Update();
                            btNext.Update();
                            // The arrow states use the pageCount written by the previous Draw.
                            btPre.Enable = pageIndex > 1;
                            btNext.Enable = pageIndex < pageCount;
                            if (btMarketComments.Selected)
                            {
                                // Comment input is disabled with a login prompt for guests and
                                // disabled while a post is in flight. When input is allowed again,
                                // only the login prompt is cleared, so success and failure texts
                                // stay visible.
                                if (Session.GameUser == null || !Session.GameUser.HasUserInfo())
                                {
                                    tbMarketAddComment.Enable = false;
                                    btMarketAddComment.Enable = false;
                                    addCommentMes = "请先登陆再评论。";
                                }
                                else
                                {
                                    if (addCommentMes == "Loading")
                                    {
                                        tbMarketAddComment.Enable = false;
                                        btMarketAddComment.Enable = false;
                                    }
                                    else
                                    {
                                        if (addCommentMes == "请先登陆再评论。")
                                        {
                                            addCommentMes = "";
                                        }
                                        tbMarketAddComment.Enable = true;
                                        btMarketAddComment.Enable = true;
                                    }
                                }
                                tbMarketAddComment.HandleInput(gameTime);
                                tbMarketAddComment.Update(gameTime);
                                btMarketAddComment.Update();
                            }
                        }

                        btMarketDown.Update();
                        btMarketDel.Update();
                    }
                    else
                    {
                        btClose.Update();
                        return;
                    }
                }
            }
            // The base update runs only when no branch above returned early.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        /// <summary>
        /// Draws the current level: the category tiles, the list with per-entry picture, number,
        /// title, author and status, or the detail page with its tabs, action button, optional
        /// enlarged picture and status text. The money panel and DrawAfter come last so they sit on
        /// top.
        /// </summary>
        public override void Draw()
        {
            base.Draw();
            if (MarketMode == MarketMode.None)
            {
                CacheManager.DrawAvatar(@"Avatars\Story\ZiLongLuoCao.jpg", btHero.Position + new Vector2(2, 2), Color.White, new Vector2(0.41886792f, 0.61132073f));
                btHero.Draw();
                CacheManager.DrawString(LightAncient, "英雄", btHero.Position + new Vector2(240, 67), Color.Black, false, false);
                CacheManager.DrawAvatar(@"Avatars\Story\YingZhanDiJun.jpg", btBattle.Position + new Vector2(2, 2), Color.White, new Vector2(0.41886792f, 0.61132073f));
                btBattle.Draw();
                CacheManager.DrawString(LightAncient, "时代", btBattle.Position + new Vector2(240, 67), Color.Black, false, false);
                CacheManager.DrawAvatar(@"Avatars\Story\SouthestSea.jpg", btMap.Position + new Vector2(2, 2), Color.White, new Vector2(0.41886792f, 0.61132073f));
                btMap.Draw();
                CacheManager.DrawString(LightAncient, "地图", btMap.Position + new Vector2(240, 67), Color.Black, false, false);
                CacheManager.DrawAvatar(@"Avatars\Story\BaiXingHuanYue.jpg", btPerson.Position + new Vector2(2, 2), Color.White, new Vector2(0.41886792f, 0.61132073f));
                btPerson.Draw();
                CacheManager.DrawString(LightAncient, "人物", btPerson.Position + new Vector2(240, 67), Color.Black, false, false);
            }
            else
            {
                if (MarketView == MarketView.List)
                {
                    CacheManager.DrawString(LightAncient, "选取：", new Vector2(20,80), Color.Black, false, false);
                    btSuggest.Draw();
                    CacheManager.DrawString(LightAncient, "推荐", btSuggest.Position+new Vector2(45,5), Color.Black, false, false);
                    btNew.Draw();
                    CacheManager.DrawString(LightAncient, "最新", btNew.Position + new Vector2(45, 5), Color.Black, false, false);
                    btHot.Draw();
                    CacheManager.DrawString(LightAncient, "热门", btHot.Position + new Vector2(45, 5), Color.Black, false, false);
                    tbSearch.Draw();
                    btSearch.Draw();
                    // The list is drawn only while no status key is set. "Loading" shows the
                    // loading text, and any other value shows the load-failure text.
                    if (string.IsNullOrEmpty(marketMessage))
                    {
                        journeyList.Draw();
                        foreach (ButtonTexture bt in journeyList.btSelectListPaged)
                        {
                            bt.Draw();
                            MarketBase serverLite = marketBases.FirstOrDefault(st => st.English == bt.ID);
                            if (serverLite != null)
                            {
                                // The number shown is the position in the whole filtered list, so
                                // numbering continues across pages: the first entry on page 2
                                // shows 7.
                                int index = marketBases.IndexOf(serverLite);
                                if (!string.IsNullOrEmpty(serverLite.Avatar))
                                {
                                    // A picture is drawn only when its status is empty or "Ready",
                                    // so pictures still downloading are skipped.
                                    if (string.IsNullOrEmpty(serverLite.AvatarStatus) || serverLite.AvatarStatus == "Ready")
                                    {
                                        if (serverLite.Avatar.StartsWith("GameDataExpand"))
                                        {
                                            CacheManager.DrawAvatar(serverLite.Avatar, bt.Position + new Vector2(11, 11), Color.White, new Vector2(0.2f, 0.3333333f), null, true);
                                        }
                                        else
                                        {
                                            CacheManager.DrawAvatar(serverLite.Avatar, bt.Position + new Vector2(11, 11), Color.White, new Vector2(0.3773585f / 2.5f, 0.4528302f / 1.5f));
                                        }
                                    }
                                }
                                CacheManager.DrawString(LightAncient, (index + 1).ToString(), bt.Position + new Vector2(12, 12), SeasonColor.DarkRed, false, false);
                                CacheManager.DrawString(LightAncient, CommonTools.NullToString(serverLite.Title, "未命名"), bt.Position + new Vector2(100, 10), Color.Black, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f, false, false);
                                CacheManager.DrawString(LightAncient, CommonTools.NullToString(serverLite.Author, "无名氏"), bt.Position + new Vector2(100, 40), Color.White, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f, false, false);
                                bool enable=false;
                                string marketStatus = TranMarketStatusList(serverLite,ref enable);
                                CacheManager.DrawString(LightAncient, marketStatus, bt.Position + new Vector2(100, 70), SeasonColor.DarkRed, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f, false, false);
                            }
                        }
                    }
                    else
                    {
                        string mes = "";
                        btMarketPublish.Enable = false;
                        if (marketMessage == "Loading")
                        {
                            mes = "联网加载中，请稍候……";
                        }
                        else
                        {
                            mes = "加载失败，请检查网络重试……";
                        }
                        CacheManager.DrawString(LightAncient, mes, new Vector2(35, 110) + new Vector2(0, 100), SeasonColor.DarkRed);
                    }
                }
                else
                {
                    CacheManager.Draw("MainGame\\ContentPanel", new Vector2(230, 100) + new Vector2(0, 45), Color.White);
                    // Detail page header: title, a framed picture, then version, price, size and
                    // author at fixed offsets from the content origin.
                    CacheManager.DrawString(LightAncient, CommonTools.NullToString(currentMarketBase.Title, "未命名"), new Vector2(10, 220)+new Vector2(0,-115), SeasonColor.DarkRed);
                    Vector2 posPic = new Vector2(10, 220) + new Vector2(3, -75);
                    CacheManager.Draw(@"MainMenu\BattlePictureRound", "BattlePictureRound", posPic, Color.White, new Vector2(0.3773585f, 0.4528302f));
                    if (!string.IsNullOrEmpty(currentMarketBase.Avatar))
                    {
                        if (string.IsNullOrEmpty(currentMarketBase.AvatarStatus) || currentMarketBase.AvatarStatus == "Ready")
                        {
                            if (currentMarketBase.Avatar.StartsWith("GameDataExpand"))
                            {
                                CacheManager.DrawAvatar(currentMarketBase.Avatar, posPic + new Vector2(1, 1), Color.White, new Vector2(0.5f, 0.5f), null, true);
                            }
                            else
                            {
                                CacheManager.DrawAvatar(currentMarketBase.Avatar,posPic + new Vector2(1, 1), Color.White, new Vector2(0.3773585f, 0.4528302f));
                            }
                        }
                    }
                    CacheManager.DrawString(LightAncient, "版本：" + currentMarketBase.Ver, new Vector2(10, 220) + new Vector2(0, 60), Color.Black, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f, false, false);
                    CacheManager.DrawString(LightAncient, "价格：" + CommonTools.NullToString(currentMarketBase.Price, "免费"), new Vector2(10, 220) + new Vector2(0, 95), Color.Black, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f, false, false);
                    CacheManager.DrawString(LightAncient, "大小：" + currentMarketBase.Length, new Vector2(10, 220) + new Vector2(0, 130), Color.Black, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f, false, false);
                    CacheManager.DrawString(LightAncient, "作者：" + CommonTools.NullToString(currentMarketBase.Author, "无名氏"), new Vector2(10, 220) + new Vector2(0, 165), Color.Black, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f, false, false);                    

                    btOnePlus.Draw();
                    btOneMinus.Draw();
                    btMarketBasic.Draw();
                    btMarketArea.Draw();
                    btMarketGenerals.Draw();
                    btMarketComments.Draw();
                    btMarketDown.Draw();
                    if (btMarketBasic.Selected)
                    {
                        // For server entries the basic tab shows year, month and download count,
                        // then the server description wrapped by SplitLineString. Built-in entries
                        // show their own description.
                        if (currentMarketBase.English.StartsWith("Market"))
                        {
                            CacheManager.DrawString(LightAncient, "时间：" + serverExpandLite.Year + "年" + serverExpandLite.Month + "月" +"         下载量："+serverExpandLite.Downloads, btMarketBasic.Position + new Vector2(20, 54), Color.Black, false, false);
                            int nol, len;
                            CacheManager.DrawString(LightAncient, WordTools.SplitLineString(CommonTools.NullToString(serverExpandLite.Desc, "暂无描述"), 18, 7, out nol, out len, 2, 28, 14), btMarketBasic.Position + new Vector2(20, 89), Color.Black, false, false);
                        }
                        else
                        {
                            CacheManager.DrawString(LightAncient, WordTools.SplitLineString(CommonTools.NullToString(currentMarketBase.Desc, "暂无描述"), 18), btMarketBasic.Position + new Vector2(20, 54), Color.Black, false, false);
                        }
                    }
                    else if ( serverExpandLite != null && btMarketArea.Selected)
                    {
                        if (!string.IsNullOrEmpty(serverExpandLite.Detail))
                        {
                            if (!string.IsNullOrEmpty(expandDetailMes))
                            {
                                CacheManager.DrawString(LightAncient, "加载出错……", btMarketBasic.Position + new Vector2(38, 107), Color.Black, false, false);
                            }
                            else if (marketOneDetailReady && expandDetail!=null)
                            {
                                Vector2 picPos = btMarketBasic.Position + new Vector2(2, 48);
                                CacheManager.Draw("MainMenu\\MapPreview", "MapPreview", picPos, Color.White, new Vector2(1, 1));
                                // Colours each city on the preview map by its owner. CityDatas
                                // maps the city's English id (ID) to a country id (Desc), and the
                                // country's Desc names the frame drawn at the city's scaled
                                // position. For example, a city at (643, 1212) is drawn at (96,
                                // 95) past the map corner.
                                for (int c = 0; c < Session.GameData.CityList.Count; c++)
                                {
                                    City city = Session.GameData.CityList[c];
                                    DetailItem cdItem = expandDetail.CityDatas.FirstOrDefault(ci =>ci.ID == city.English);
                                    if (cdItem != null)
                                    {
                                        DetailItem gdItem = expandDetail.Countries.FirstOrDefault(co => co.ID == cdItem.Desc);
                                        if (gdItem != null)
                                        {
                                            CacheManager.Draw("MainGame\\HeroGrid-Normal", gdItem.Desc, new Vector2((float)(city.Position.X / 6.43 - 4), (float)(city.Position.Y / 12.12 - 5))+picPos, Color.White);
                                        }
                                    }
                                }
                                
                                CacheManager.DrawString(LightAncient, "主要势力", btMarketBasic.Position + new Vector2(405, 55), Color.Black, false, false);
                                // Up to six countries are listed, 40 pixels apart.
                                for (int c = 0; c < expandDetail.Countries.Count&&c<6; c++)
                                {
                                    DetailItem go = expandDetail.Countries[c];
                                    CacheManager.Draw("MainGame\\HeroGrid-Border", go.Desc, btMarketBasic.Position + new Vector2(395, 88 + c * 40),Color.White);
                                    CacheManager.DrawString(LightAncient, WordTools.WordsSubString(go.Name, 4, 1), btMarketBasic.Position + new Vector2(425, 90 + c * 40), Color.Black, false, false);
                                }
                            }
                            else
                            {
                                CacheManager.DrawString(LightAncient, "详细资料加载中……", btMarketBasic.Position + new Vector2(38, 107), Color.Black, false, false);
                            }
                        }
                        else
                        {
                            CacheManager.DrawString(LightAncient, "暂无详情", btMarketBasic.Position + new Vector2(38, 107), Color.Black, false, false);
                        }
                    }
                    else if ( serverExpandLite != null && btMarketGenerals.Selected)
                    {
                        if (!string.IsNullOrEmpty(serverExpandLite.Detail))
                        {
                            if (!string.IsNullOrEmpty(expandDetailMes))
                            {
                                CacheManager.DrawString(LightAncient, "加载出错……", btMarketBasic.Position + new Vector2(38, 107), Color.Black, false, false);
                            }
                            else if (marketOneDetailReady && expandDetail != null)
                            {
                                // Generals are paged six per page. GetPageList also writes
                                // pageCount, which Update uses for the arrows.
                                var twinRecordList = GenericTools.GetPageList(expandDetail.Generals, pageIndex.ToString(), 6, out pageCount, out page);

                                Vector2 picPos = btMarketBasic.Position + new Vector2(22, 57);
                                int height = 43;
                                int c = 0;
                                foreach (DetailItem general in twinRecordList)
                                {
                                    // Generals whose id starts with "Custom" are drawn with an
                                    // empty id instead of their own.
                                    if (general.ID.StartsWith("Custom"))
                                    {
                                        CacheManager.DrawGeneralAvatar("", picPos + new Vector2(0, -7 + height * c), 1, 0.43f);
                                    }
                                    else
                                    {
                                        CacheManager.DrawGeneralAvatar(general.ID, picPos + new Vector2(0, -7 + height * c), 1, 0.43f);
                                    }
                                    CacheManager.DrawString(LightAncient, general.Name, picPos + new Vector2(65, height * c), Color.Black, false, false);
                                    // A general's country is found through the city whose Name
                                    // equals the general's Desc, then through that city's country
                                    // id.
                                    DetailItem cityFrom = expandDetail.CityDatas.FirstOrDefault(ci => ci.Name == general .Desc);
                                    if (cityFrom != null)
                                    {
                                        DetailItem countryFrom = expandDetail.Countries.FirstOrDefault(ed => ed.ID == cityFrom.Desc);
                                        if (countryFrom != null)
                                        {
                                            CacheManager.DrawString(LightAncient, countryFrom.Name, picPos + new Vector2(200, height * c), Color.Black, false, false);
                                        }
                                    }
                                    CacheManager.DrawString(LightAncient, general.Desc, picPos + new Vector2(350, height * c), Color.Black, false, false);
                                    c++;
                                }
                            }
                            else
                            {
                                CacheManager.DrawString(LightAncient, "详细资料加载中……", btMarketBasic.Position + new Vector2(38, 107), Color.Black, false, false);
                            }
                        }
                        else
                        {
                            CacheManager.DrawString(LightAncient, "暂无详情。", btMarketBasic.Position + new Vector2(38, 107), Color.Black, false, false);
                        }

                    }
                    else if ( serverExpandLite != null && btMarketComments.Selected)
                    {
                        if (!string.IsNullOrEmpty(serverExpandLite.Detail))
                        {
                            if (!string.IsNullOrEmpty(expandDetailMes))
                            {
                                CacheManager.DrawString(LightAncient, "加载出错……", btMarketBasic.Position + new Vector2(38, 107), Color.Black, false, false);
                            }
                            else if (marketOneDetailReady && expandDetail != null)
                            {
                                // Comments are paged five per page, 47 pixels apart. Text of up to
                                // 14 characters takes one line. Longer text is shortened by
                                // WordsSubString and split into lines of width 19, 23 pixels
                                // apart, and the time then moves down one line.
                                var twinRecordList = GenericTools.GetPageList(expandDetail.Comments, pageIndex.ToString(), 5, out pageCount, out page);

                                Vector2 picPos = btMarketBasic.Position + new Vector2(22, 52);
                                int height = 47;
                                for (int c = 0; c < twinRecordList.Count; c++)
                                {
                                    DetailItem comment = twinRecordList[c];
                                    // A comment time that ToDateTime cannot convert is shown as
                                    // empty.
                                    DateTime? time = CommonTools.ToDateTime(comment.Time);
                                    string timeString = time == null ? "" : CommonTools.ToSeasonDate(time);
                                    CacheManager.DrawString(LightAncient, WordTools.WordsSubString(comment.Name,4,1), picPos + new Vector2(-12, height * c), Color.Blue, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f, false, false);
                                    bool isMultiline = false;
                                    string[] commentMultilines = null;
                                    if (comment.Desc.Length <= 14)
                                    {
                                        commentMultilines = new string[] { comment.Desc };
                                    }
                                    else
                                    {
                                        isMultiline = true;
                                        commentMultilines = WordTools.SplitMultiLineString(WordTools.WordsSubString(comment.Desc, 32, 1), 19);
                                    }
                                    int commentIndex = 0;
                                    foreach (var commentMultiline in commentMultilines)
                                    {
                                        CacheManager.DrawString(LightAncient, commentMultiline, picPos + new Vector2(84, height * c + 23*commentIndex), Color.Black, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f, false, false);
                                        commentIndex++;
                                    }
                                    CacheManager.DrawString(LightAncient, timeString, picPos + new Vector2(400, height * c + (isMultiline ? 23 : 0)), Color.Black, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f, false, false);


                                }
                                tbMarketAddComment.Draw();
                                btMarketAddComment.Draw();
                                if (!string.IsNullOrEmpty(addCommentMes))
                                {
                                    CacheManager.DrawString(LightAncient, addCommentMes, btMarketAddComment.Position + new Vector2(100, 3), Color.Red, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f, false, false);
                                }
                            }
                            else
                            {
                                CacheManager.DrawString(LightAncient, "详细资料加载中……", btMarketBasic.Position + new Vector2(38, 107), Color.Black, false, false);
                            }
                        }
                        else
                        {
                            CacheManager.DrawString(LightAncient, "暂无详情。", btMarketBasic.Position + new Vector2(38, 107), Color.Black, false, false);
                        }

                    }
                    btMarketDown.Draw();
                    btMarketDel.Draw();
                    // While btOnePlus is hidden, the screen is dimmed and the entry picture is
                    // drawn at full size inside the centred frame.
                    if (!btOnePlus.Visible)
                    {
                        CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * 0.5f);
                        CacheManager.Draw(@"MainMenu\BattlePictureRound", "BattlePictureRound", posPicRound, Color.White, new Vector2(1, 1));
                        if (!string.IsNullOrEmpty(currentMarketBase.Avatar))
                        {
                            if (string.IsNullOrEmpty(currentMarketBase.AvatarStatus) || currentMarketBase.AvatarStatus == "Ready")
                            {
                                if (currentMarketBase.Avatar.StartsWith("GameDataExpand"))
                                {
                                    CacheManager.DrawAvatar(currentMarketBase.Avatar, posPicRound + new Vector2(3, 3), Color.White, new Vector2(1.325f, 1.104167f), null, true);
                                }
                                else
                                {
                                    CacheManager.DrawAvatar(currentMarketBase.Avatar, posPicRound + new Vector2(3, 3), Color.White, 1f);
                                }
                            }
                        }
                    }
                    if (btMarketGenerals.Selected || btMarketComments.Selected)
                    {
                        btPre.Draw();
                        btNext.Draw();
                    }
                    btClose.Draw();

                    // Maps the detail page's status key to display text. Unknown keys show
                    // nothing. An empty key falls back to the payment code's translated message.
                    string ms = "";
                    if (marketMessage == "StartRetrieving")
                    {
                        ms = "开始获取...";
                    }
                    else if (marketMessage == "StartRetrievingError")
                    {
                        ms = "获取失败！";
                    }
                    else if (marketMessage == "StartDownloading")
                    {
                        ms = "开始下载...";
                    }
                    else if (marketMessage == "StartDownloadingError")
                    {
                        ms = "下载失败！";
                    }
                    else if (marketMessage == "StartRefreshing")
                    {
                        ms = "开始更新...";
                    }
                    else if (marketMessage == "StartRefreshingError")
                    {
                        ms = "更新失败！";
                    }
                    else if (marketMessage == "StartBuying")
                    {
                        ms = "开始购买...";
                    }
                    else if (marketMessage == "StartBuyingError")
                    {
                        ms = "购买失败！";
                    }
                    else if (marketMessage == "StartUnZipping")
                    {
                        ms = "开始解压...";
                    }
                    else if (marketMessage == "StartUnZippingError")
                    {
                        ms = "解压失败！";
                    }
                    else if (marketMessage== "StartDownloadingSuccess")
                    {
                        ms = "下载成功！";
                    }
                    else if (marketMessage == "StartBuyingSuccess")
                    {
                        ms = "购买成功！";
                    }
                    else if (marketMessage == "StartRefreshingSuccess")
                    {
                        ms = "更新成功！";
                    }
                    if(string.IsNullOrEmpty(marketMessage))
                    {
                        ms = InAppPaymentBase.Current.TransMessage(InAppPaymentBase.message);
                    }
                    CacheManager.DrawString(LightAncient, ms, new Vector2(425, 434) + new Vector2(-50, 10), Color.White * 1f, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f, false, false);
                    btClose.Draw();
                }
            }
            // The money panel is drawn after everything else so it covers the screen it takes
            // input from.
            if (moneyPanel != null)
            {
                moneyPanel.Draw();
            }
            DrawAfter();
        }
    }
}
