/*
 * Builds the battle screen's avatar picker, lays out its controls for each supported resolution,
 * and loads market listings in the background. SetAvatarsList turns the current battle's
 * "VS"-separated partner text, plus country emperors, into selectable buttons. SetAvatarsPos
 * places each button using posExt, so SetPosition has to run before the list is built.
 * ProcessCurrentHeros then cuts the buttons into pages. SearchMarkets fetches or reuses the cached
 * serverMarket on a SeasonTask and reorders and filters its ExpandList, reporting progress and
 * errors through marketMessage.
 */
namespace SanguoSeason.GameScreens
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SanguoSeason;
    using SanguoSeason.GameObjects;
    using SanguoSeason.GameObjects.GameData;
    using SanguoSeason.GameObjects.GameDataExpand;
    using SanguoSeason.GamePanels;
    using SanguoSeason.Tools;
    using SeasonContracts;
    internal partial class BattleGameScreen : MenuBaseScreen
    {
        /// <summary>
        /// Rebuilds btAvatarSelectList from scratch, so calling it again never duplicates buttons.
        /// Two arrays are grown in step: array holds button IDs and herosDis holds display names,
        /// each with later sources prepended in front of earlier ones.
        /// </summary>
        public void SetAvatarsList(string selected)
        {
            this.btAvatarSelectList.Clear();
            // The partner text is split on the literal "VS", so "A VS B" yields the pieces "A "
            // and " B", which RemoveEmptyEntryAndTrim then processes.
            string[] array = CommonTools.RemoveEmptyEntryAndTrim(CommonTools.NullToString(this.currentBattle.PartnersEn).Split(new[] { "VS" }, StringSplitOptions.None));
            this.herosDis = CommonTools.RemoveEmptyEntryAndTrim(CommonTools.NullToString(this.currentBattle.Partners).Split(new[] { "VS" }, StringSplitOptions.None));
            // Only battles whose English name contains "Market" take the session's countries, and
            // only when that list is non-empty. Each country contributes its Emperor as an ID and
            // CountryName2 as its label, with a fallback label built from '无' and "名氏".
            if (this.currentBattle.English.Contains("Market") && SanguoSeason.GameManager.Session.Singleton.GameDataExpand.CountryList.Count > 0)
            {
                array = CommonTools.NullToEmptyArray(SanguoSeason.GameManager.Session.Singleton.GameDataExpand.CountryList.Select(co => co.Emperor)).Concat(array).ToArray();
                this.herosDis = CommonTools.NullToEmptyArray(SanguoSeason.GameManager.Session.Singleton.GameDataExpand.CountryList.Select(co => CommonTools.NullToString(co.CountryName2, '无' + "名氏"))).Concat(this.herosDis).ToArray();
            }
            if (this.battleGameDataExtend.CountryList.Count > 0)
            {
                // Only countries whose Emperor matches the Name of some entry in
                // AllGeneralDataList are used. These are prepended after the session countries, so
                // they end up ahead of them.
                var knownCountries = CommonTools.NullToEmptyList(this.battleGameDataExtend.CountryList.Where(cou => SanguoSeason.GameManager.Session.AllGeneralDataList.FirstOrDefault(ge => ge.Name == cou.Emperor) != null));
                array = CommonTools.NullToEmptyArray(knownCountries.Select(co => co.Emperor)).Concat(array).ToArray();
                this.herosDis = CommonTools.NullToEmptyArray(knownCountries.Select(co => CommonTools.NullToString(co.CountryName2, '无' + "名氏"))).Concat(this.herosDis).ToArray();
            }
            // "Custom" is forced to index 0, with "新君主" as its label, which is why the hero loop
            // starts at 1. The final order is Custom, battle-data countries, session countries,
            // then battle partners.
            array = new[] { "Custom" }.Concat(array).RemoveNullOrEmpty().ToArray();
            this.herosDis = new[] { "新君主" }.Concat(this.herosDis).RemoveNullOrEmpty().ToArray();
            ButtonTexture btAvatarCustom = new ButtonTexture("MainMenu\\AvatarSelect", "AvatarSelect", Vector2.Zero)
            {
                ID = "Custom"
            };
            // The custom button only opens a CustomGameScreen with an empty argument. It has no
            // selection toggle, so it never enables btStart.
            btAvatarCustom.OnButtonPress += delegate (object sender0, ButtonPressEventArgs e0)
            {
                CustomGameScreen screen = new CustomGameScreen("");
                ScreenManager.AddScreen(screen);
            }
            ;
            this.btAvatarSelectList.Add(btAvatarCustom);
            this.SetAvatarsPos(btAvatarCustom, 0, array);
            for (int j = 1; j < array.Length; j++)
            {
                string hero = array[j].Trim();
                // The position given here is replaced straight away by SetAvatarsPos.
                ButtonTexture btHero = new ButtonTexture("MainMenu\\AvatarSelect", "AvatarSelect", new Vector2(212 + 150 * (j % 6), 270))
                {
                    ID = hero
                };
                this.SetAvatarsPos(btHero, j, array);
                // A hero starts selected when its trimmed ID equals selected. With no selection
                // given, the first real hero (index 1) is chosen instead.
                if (hero == selected || (string.IsNullOrEmpty(selected) && j == 1))
                {
                    btHero.Selected = true;
                }
                // Pressing a selected hero only deselects it and leaves btStart as it was.
                // Pressing an unselected one clears every button in the list, Custom included,
                // then selects this one and enables btStart.
                btHero.OnButtonPress += delegate (object sender0, ButtonPressEventArgs e0)
                {
                    ButtonTexture btHeroSelf = (ButtonTexture)sender0;
                    if (btHeroSelf.Selected)
                    {
                        btHeroSelf.Selected = false;
                        return;
                    }
                    else
                    {
                        this.btAvatarSelectList.ForEach(bt0 =>
                        {
                            bt0.Selected = false;
                        });
                        btHero.Selected = true;
                        this.btStart.Enable = true;
                    }
                };
                btHero.FireEventWhenUnEnable = true;
                this.btAvatarSelectList.Add(btHero);
            }
            // Must run after the list is filled, because paging reads btAvatarSelectList.
            this.ProcessCurrentHeros();
        }

        /// <summary>
        /// Columns repeat every five buttons (j % 5). The three small resolutions use one fixed
        /// row. Any other resolution alternates two rows through j / 5 % 2 and adds posExt. For
        /// example, j = 7 on the default layout gives x = 110 + 150*2 - 45 = 365 and row 1, so y =
        /// 400. Adding posExt (60, 150) moves it to (425, 550). On 800*480 the same j gives (355,
        /// 288).
        /// </summary>
        private void SetAvatarsPos(ButtonTexture btHero, int j, string[] heros1)
        {
            if (GameManager.Session.Resolution == "800*480")
            {
                btHero.Position = new Vector2(130 + 140 * (j % 5) - 45 - 10, 288);
                return;
            }
            if (GameManager.Session.Resolution == "960*640")
            {
                btHero.Position = new Vector2(130 + 140 * (j % 5) - 45 - 10, 316);
                return;
            }
            if (GameManager.Session.Resolution == "1136*640")
            {
                btHero.Position = new Vector2(130 + 140 * (j % 5) - 45 - 10 + 50, 316);
                return;
            }
            btHero.Position = new Vector2(110 + 150 * (j % 5) - 45, 260 + (j / 5 % 2) * 140) + this.posExt;
        }

        private void ProcessCurrentHeros()
        {
            if (this.btAvatarSelectList != null && this.btAvatarSelectList.Count > 0)
            {
                // The page size is 10 only at 1024*768, which matches the two-row layout; every
                // other resolution uses 5. pageCount and pageid are written back through ref for
                // use by the paging buttons.
                this.btAvatarSelectListPaged = this.btAvatarSelectList.GetPageList(this.pageIndex.ToString(), GameManager.Session.Resolution == "1024*768" ? 10 : 5, ref this.pageCount, ref this.pageid);
                if (this.btPre != null && this.btNext != null)
                {
                    // Previous is enabled only after page 1, and Next only before the last page. A
                    // single page therefore disables both.
                    this.btPre.Enable = this.pageIndex > 1;
                    this.btNext.Enable = this.pageIndex < this.pageCount;
                }
            }
        }

        /// <summary>
        /// Each resolution branch sets a few anchors: posButton, posCreate, tbPos, posXing, posExt
        /// and whiteScale. Almost every control is then positioned relative to those anchors, so
        /// shifting an anchor moves its whole group. whiteScaleOrigin and whiteScale start equal in
        /// every branch.
        /// </summary>
        public override void SetPosition()
        {
            base.SetPosition();
            Vector2 posButton = Vector2.Zero;
            Vector2 tbPos = new Vector2(35, 110);
            this.posXing = new Vector2(10, 220);
            this.btMarketBasic.Position = new Vector2(230, 100);
            if (GameManager.Session.Resolution == "800*480")
            {
                this.btStart.Position = new Vector2(425, 434);
                this.posExt = Vector2.Zero;
                this.whiteScaleOrigin = this.whiteScale = new Vector2(1, 1);
                posButton = new Vector2(28, 435);
                this.posCreate = new Vector2(40, 106);
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                this.posExt = Vector2.Zero;
                this.btStart.Position = new Vector2(425, 490);
                this.whiteScaleOrigin = this.whiteScale = new Vector2(GameManager.InputManager.ScaleDraw.X, 1.1657014f);
                Vector2 aaa = new Vector2(20, 53);
                posButton = new Vector2(28, 435) + aaa;
                this.posCreate = new Vector2(40, 106);
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                this.posExt = Vector2.Zero;
                this.btStart.Position = new Vector2(425, 490) + new Vector2(50, 0);
                this.whiteScaleOrigin = this.whiteScale = new Vector2(1136f / 960f, 1.165f);
                Vector2 aaa = new Vector2(20, 53);
                posButton = new Vector2(28, 435) + aaa;
                this.posCreate = new Vector2(40, 106);
            }
            else
            {
                // The fallback branch covers every unlisted resolution. It moves most anchors by
                // about (100, 100) and sets the posExt offset that SetAvatarsPos adds to avatar
                // buttons.
                this.btStart.Position = new Vector2(425, 428) + new Vector2(105, 285);
                this.posExt = new Vector2(60, 150);
                this.whiteScaleOrigin = this.whiteScale = new Vector2(1536f / 1200f, 1.75f);
                posButton = new Vector2(28, 715);
                this.posCreate = new Vector2(40, 106) + new Vector2(100, 100);
                this.posXing = new Vector2(110, 320);
                tbPos = new Vector2(35, 110) + new Vector2(100, 100);
                this.btMarketBasic.Position = new Vector2(330, 200);
            }
            // The four market tabs sit 138 pixels apart in a row, starting from btMarketBasic.
            this.btMarketArea.Position = this.btMarketBasic.Position + new Vector2(138, 0);
            this.btMarketGenerals.Position = this.btMarketArea.Position + new Vector2(138, 0);
            this.btMarketComments.Position = this.btMarketGenerals.Position + new Vector2(138, 0);
            this.btEdit.Position = posButton + new Vector2(140, 5);
            this.btCreate.Position = posButton + new Vector2(205, 5);
            // btCreate and btDownload share one spot, as do btMarketDown and btMarketPublish
            // further down. Pairs placed together like this, including plus/minus and
            // onePlus/oneMinus, are expected to be shown one at a time.
            this.btDownload.Position = posButton + new Vector2(205, 5);
            this.btDel.Position = this.btEdit.Position + new Vector2(130, 0);
            this.btOfficial.Position = tbPos;
            this.btOwn.Position = this.btOfficial.Position + new Vector2(150, 0);
            this.btMarket.Position = this.btOwn.Position + new Vector2(150, 0);
            this.btChange.Position = this.posCreate + new Vector2(605, 0);
            this.btPlus.Position = this.btChange.Position + new Vector2(105, 0);
            this.btMinus.Position = this.btPlus.Position;
            this.btOnePlus.Position = this.posXing + new Vector2(175, -115);
            this.btOneMinus.Position = this.btOnePlus.Position;
            this.posPicRound = new Vector2((GameScreen.SWidth - 400) / 2 - 2, (GameScreen.SHeight - 240) / 2 - 2);
            this.btClose.Position = this.posPicRound + new Vector2(386, -14);
            this.tbTitle.Position = this.posCreate + new Vector2(80, -12);
            this.tbDesc.Position = this.posCreate + new Vector2(80, 69);
            this.tbYear.Position = this.posCreate + new Vector2(80, 36);
            this.tbMonth.Position = this.posCreate + new Vector2(240, 36);
            this.btMarketNew.Position = this.posCreate + new Vector2(0, 10);
            this.btMarketHot.Position = this.posCreate + new Vector2(120, 10);
            this.btMarketFree.Position = this.posCreate + new Vector2(240, 10);
            this.btMarketDown.Position = this.btMarketPublish.Position = this.btDownload.Position;
            this.tbMoney.Position = this.posCreate + new Vector2(80, 160);
            this.tbVersion.Position = this.posCreate + new Vector2(80, 210);
            this.btMarketPublic.Position = this.posCreate + new Vector2(480, 210);
            this.btMarketUpload.Position = posButton + new Vector2(210, 5);
            this.btMarketDel.Position = this.btMarketUpload.Position + new Vector2(200, 0);
            this.tbMarketAddComment.Position = this.btMarketBasic.Position + new Vector2(15, 285);
            this.btMarketAddComment.Position = this.tbMarketAddComment.Position + new Vector2(220, 0);
            this.tbSearch.Position = this.posCreate + new Vector2(500, 15);
            this.btSearch.Position = this.tbSearch.Position + new Vector2(120, 0);
            // Centres a 530 by 265 box on the screen, offset by 2 pixels up and left. btClose sits
            // on that box's upper-right corner, 14 pixels above it.
            this.posPicRound = new Vector2((GameScreen.SWidth - 530) / 2 - 2, (GameScreen.SHeight - 265) / 2 - 2);
            this.btClose.Position = this.posPicRound + new Vector2(516, -14);
        }
        /// <summary>
        /// Runs on a SeasonTask, so the work finishes after this method returns. marketMessage
        /// reads "Loading" until the task clears it, or until it is replaced with an exception
        /// message.
        /// </summary>
        private void SearchMarkets(bool refresh)
        {
            this.marketMessage = "Loading";
            SeasonTask task = new SeasonTask(() =>
            {
                try
                {
                    string search = CommonTools.NullToStringTrim(this.tbSearch.Text);
                    // The server is queried only when nothing is cached or refresh is true.
                    // Otherwise the earlier serverMarket is reordered and filtered again, so
                    // repeated filtering narrows a list that has already been filtered.
                    if (serverMarket == null || refresh)
                    {
                        Market serverMarketCa = new Market
                        {
                            UserIdentity = GameManager.Session.GameUser.UserIdentity,
                            MarketStatus = "GetList",
                            Search = search
                        };
                        string messageBoxText = "", btnOk = "";
                        // The reply is cast with as, so a reply of any other type leaves
                        // serverMarket null and the list step is skipped.
                        serverMarket = SeasonTools.SeasonMessage(serverMarketCa, null, ref messageBoxText, ref btnOk, null) as Market;
                    }
                    if (serverMarket != null)
                    {
                        List<GameDataExpandLite> renewList = new List<GameDataExpandLite>();
                        // An entry goes into renewList when a downloaded battle has the same
                        // English name but a different Version, meaning a newer or changed copy is
                        // on the server.
                        foreach (var expand in serverMarket.ExpandList)
                        {
                            var old = GameManager.SummaryManager.LocalSummary.DownBattleList.FirstOrDefault(ba => ba.English == expand.English);
                            if (old != null && expand != null && old.Version != expand.Version)
                            {
                                renewList.Add(expand);
                            }
                        }
                        List<GameDataExpandLite> lites = CommonTools.NullToEmptyList(serverMarket.ExpandList.Where(ex => !renewList.Contains(ex)));
                        // Only the remaining entries are sorted: newest CreateTime first, by
                        // Title, or by Money, depending on the selected tab. If no tab is
                        // selected, the server's order is kept.
                        if (this.btMarketNew.Selected)
                        {
                            serverMarket.ExpandList = CommonTools.NullToEmptyList(lites.OrderByDescending(ex => ex.DataFileLite.CreateTime));
                        }
                        else if (this.btMarketHot.Selected)
                        {
                            serverMarket.ExpandList = CommonTools.NullToEmptyList(lites.OrderBy(ex => ex.Title));
                        }
                        else if (this.btMarketFree.Selected)
                        {
                            serverMarket.ExpandList = CommonTools.NullToEmptyList(lites.OrderBy(ex => ex.Money));
                        }
                        // Union puts the renew entries ahead of the sorted ones and drops
                        // duplicates. The title search then applies to both, and an empty search
                        // keeps everything.
                        serverMarket.ExpandList = CommonTools.NullToEmptyList(CommonTools.NullToEmptyList(renewList.Union(serverMarket.ExpandList)).Where(ex => string.IsNullOrEmpty(search) || ex.Title.Contains(search)));
                    }
                    this.marketMessage = "";
                    // btMarketSelectList is cleared only after ExpandList has been replaced.
                    this.btMarketSelectList = null;
                }
                catch (Exception ex1)
                {
                    this.marketMessage = ex1.Message;
                }
            });
            task.Start();
        }
    }
}
