/*
 * Builds the story menu, which first offers two picture tiles (hero or battle) and then shows a
 * paged, searchable list of stories for the chosen mode. ReCreateList rebuilds marketBases from
 * the current StoryMode, filter checkbox and search text. PrepareJourney and ReCreateListPanel
 * then feed the English ids of that list into a ListPagePanel. Pressing a list entry looks the
 * entry up in marketBases by that id and pushes a hero or battle game screen. LoadContent must
 * create the search box and filter checkboxes before its first PrepareJourney call, because
 * ReCreateList reads them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SanguoSeason.GamePanels;
using SanguoSeason.GameManager;
using SanguoSeason.Tools;
using SanguoSeason.GameObjects.GameData;
using System.Collections.Generic;
using System.Linq;
using SeasonContracts;
using System;

namespace SanguoSeason.GameScreens
{
    /// <summary>
    /// Screen with two states driven by StoryMode: None draws and updates only the two tiles, and
    /// any other value draws and updates the filter checkboxes, search box and list.
    /// </summary>
    public class CreatorsStoryScreen : MenuBaseScreen
    {
        /// <summary>
        /// Set by the tile buttons and reset to None by the back handler; Update and Draw branch on
        /// it every frame.
        /// </summary>
        public StoryMode StoryMode;
        public MarketView MarketView;

        /// <summary>
        /// Starts with the story title and with viewTopBottom turned off.
        /// </summary>
        public CreatorsStoryScreen()
        {
            seasonTitle = "故事";
            viewTopBottom = false;
           
        }

        /// <summary>
        /// Returns the first screen of this type on the ScreenManager stack, or null when none is
        /// open.
        /// </summary>
        public static CreatorsStoryScreen Current
        {
            get
            {
                return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is CreatorsStoryScreen) as CreatorsStoryScreen;
            }
        }
        /// <summary>
        /// 社区和创世共有：剧本 英雄 编辑器
        /// </summary>
        private ButtonTexture btHero;
        /// <summary>
        /// Tile button for battle mode, framed around the picture drawn at vecMap.
        /// </summary>
        private ButtonTexture btBattle;

        private Vector2 posWords;
        private Vector2 posExt;

        /// <summary>
        /// Top-left corners of the hero and battle tile pictures; the tile buttons sit 5 pixels up
        /// and left of them so their border surrounds the picture.
        /// </summary>
        private Vector2 vecStory = new Vector2(68, 120);
        private Vector2 vecMap = new Vector2(435, 120);

        /// <summary>
        /// Filter checkboxes that act as one radio group; only battle mode reads them.
        /// </summary>
        private ButtonTexture btNew;
        private ButtonTexture btOfficial;
        private ButtonTexture btCreate;

        private TextBox tbSearch;
        private ButtonTexture btSearch;

        /// <summary>
        /// Current filtered list, shared by the list panel, the press handler and Draw, all of
        /// which match entries by English id; with duplicate ids, FirstOrDefault finds only the
        /// first.
        /// </summary>
        private List<MarketBase> marketBases;
        private MarketBase currentMarketBase;


        /// <summary>
        /// Replaces marketBases with a new list: one fixed entry in hero mode, or official,
        /// self-created and downloaded battles in other modes; then the search filter is applied to
        /// either result.
        /// </summary>
        public void ReCreateList()
        {
            marketBases = new List<MarketBase>();

            if (StoryMode == StoryMode.Hero)
            { 
                // Hero mode always has exactly this one built-in entry; its English id is the one
                // the press handler checks to open the hero screen.
                var newHero = new MarketHero
                                 {
                                     English = "HeroLiuBei",
                                     Avatar = @"Avatars\HeroLiuBei.jpg",
                                     Title = "仁德之路—刘备传", Author = "官方",
                                     Desc = "话说天下大势，分久必合，合久必分。东汉末年，宦官专权，黄巾四起，群雄逐鹿中原。其中有一位豪杰，目睹山河破碎，百姓流离，遂发志愿拯救黎民。此人姓刘名备，字玄德，涿郡涿县人，汉景帝子中山靖王之后。正所谓，乱世出英雄，英雄救时世，开始你的仁德之路吧！",
                                     CreateTime = "2016-12-10", RefreshTime = "2016-12-12", Status = "", Price = ""
                                 };

               marketBases.Add(newHero);
            }
            else
            {
                List<MarketBattle> officialBattles = new List<MarketBattle>();
                // Official battles come from the enabled entries of the game's battle list.
                var bas = GameManager.Session.GameData.BattleList.Where(ba => ba.Enable);
                // Starts from a fixed day and adds one day per enabled battle, so official entries
                // get strictly increasing refresh dates in battle-list order, and later battles
                // sort first under "newest".
                var ntDateTime = new DateTime(2016, 12, 12);
                var i = 0;
                
                foreach (var t in bas)
                {
                    i++;
                    ntDateTime = ntDateTime.AddDays(1);
                    var marketBattle = new MarketBattle()
                    {
                        English = t.English,
                        Avatar = @"Avatars\Battle.jpg",
                        Title = t.Name,
                        Author = "官方",
                        Desc = t.Description + "。" + t.Comment,
                        CreateTime = ntDateTime.ToSeasonDate(),
                        RefreshTime = ntDateTime.ToSeasonDate(),
                        Status = "",
                        Ver = "1.0",
                        Price = ""
                    };

                    // Only battles that InAppPaymentBase reports as a known product are listed,
                    // even though every enabled battle advances the date.
                    if (InAppPaymentBase.Current.ContainProduct(marketBattle.English))
                    {
                        officialBattles.Add(marketBattle);
                    }
                }

                // The user's own battles, minus those whose file action is "Del", newest refresh
                // time first.
                var creBas = GameManager.SummaryManager.LocalSummary.CreateBattleList
                                        .NullToEmptyList()
                                        .Where(cr => cr.DataFileLite.Action != "Del")
                                        .NullToEmptyList()
                                        .OrderByDescending(st => st.DataFileLite.RefreshTime)
                                        .NullToEmptyList();

                List<MarketBase> createBattles = new List<MarketBase>();
                
                foreach (var t in creBas)
                {
                    MarketBase marketBattle = new MarketBattle
                    {
                        English = t.English,
                        Avatar = t.Picture,
                        Title = t.Title,
                        Author = t.UserName,
                        Desc = t.Desc,
                        CreateTime = t.DataFileLite.CreateTime.ToSeasonDate(),
                        RefreshTime = t.DataFileLite.RefreshTime.ToSeasonDate(),
                        Status = t.Status,
                        Ver = t.Version,
                        Price = ""
                    };

                    createBattles.Add(marketBattle);
                }

                // Battles the user has downloaded, filtered and sorted the same way as the created
                // list.
                var dlBasA = GameManager.SummaryManager.LocalSummary.DownBattleList
                    .NullToEmptyList()
                    .Where(cr => cr.DataFileLite.Action != "Del")
                    .NullToEmptyList()
                    .OrderByDescending(st => st.DataFileLite.RefreshTime)
                    .NullToEmptyList();

                List<MarketBase> dlBattles = new List<MarketBase>();
                foreach (var t in dlBasA)
                {
                    MarketBase marketBattle = new MarketBattle
                    {
                        English = t.English,
                        Avatar = t.Picture,
                        Title = t.Title,
                        Author = t.UserName,
                        Desc = t.Desc,
                        CreateTime = t.DataFileLite.CreateTime.ToSeasonDate(),
                        RefreshTime = t.DataFileLite.RefreshTime.ToSeasonDate(),
                        Status = t.Status,
                        Ver = t.Version,
                        Price = ""
                    };

                    dlBattles.Add(marketBattle);
                }
                
                // Only downloaded battles fetch a missing avatar; created and official entries
                // keep an empty AvatarStatus, which Draw treats as drawable.
                foreach (var mba in dlBattles)
                {
                    if (mba != null && !String.IsNullOrEmpty(mba.Avatar))
                    {
                        // Asks for one path and reads the single result.
                        var exist = SeasonBase.Current.UserFileExist(new[] { mba.Avatar })[0];
                        if (exist)
                        {
                            mba.AvatarStatus = "Ready";
                        }
                        else
                        {
                            // Downloads the missing picture on a background task; until it
                            // finishes, AvatarStatus stays unset, so Draw still tries to draw this
                            // avatar.
                            new SeasonTask(() =>
                            {
                                try
                                {
                                    // Remote path is the market folder joined with the avatar's
                                    // relative path, and the local target is that relative path.
                                    var file = "/Docs/Records/Market/" + mba.Avatar;
                                    // Completion task passed to the download: it drops the cached
                                    // entry for this path and marks the avatar ready.
                                    var st = new SeasonTask(() =>
                                        {
                                            CacheManager.RemoveTempDics(mba.Avatar);
                                            mba.AvatarStatus = "Ready";
                                        });
                                    WebTools.DownloadFile(file, mba.Avatar, st);
                                }
                                catch (Exception)
                                {
                                    // A failed download marks the avatar "None", and Draw then
                                    // skips it.
                                    mba.AvatarStatus = "None";
                                }
                            }).Start();
                          
                        }
                    }
                }

                // Newest: all three sources are merged and sorted together by refresh time, newest
                // first.
                if (btNew.Selected)
                {
                    marketBases = officialBattles.Select(offi => (MarketBase)offi)
                                                 .Union(createBattles)
                                                 .Union(dlBattles)
                                                 .NullToEmptyList()
                                                 .OrderByDescending(st => st.RefreshTime)
                                                 .NullToEmptyList();
                }
                else if (btOfficial.Selected)
                {
                    // Official: LINQ Union keeps the first sequence's order and appends unseen
                    // items, so official battles stay first in battle-list order, followed by
                    // created and downloaded battles sorted newest first.
                    marketBases = officialBattles.Select(offi => (MarketBase)offi)
                                                 .Union(createBattles.Union(dlBattles)
                                                                 .NullToEmptyList()
                                                                 .OrderByDescending(st => st.RefreshTime)
                                                 )
                                                 .NullToEmptyList();
                }
                else if (btCreate.Selected)
                {
                    // Personal: created battles come first in their own newest-first order,
                    // followed by official and downloaded battles sorted together.
                    marketBases = createBattles.Union(officialBattles.NullToEmptyList()
                                                                     .Select(offi => (MarketBase)offi)
                                                                     .NullToEmptyList()
                                                                     .Union(dlBattles)
                                                                     .OrderByDescending(st => st.RefreshTime)
                                                     )
                                               .NullToEmptyList();
                }

               
            }

            // Trimmed search text; when empty, only entries with Status "Del" are dropped.
            string search = tbSearch.Text.NullToStringTrim();
            // Otherwise an entry is kept if its title, author or description contains the text,
            // using string.Contains, which is ordinal and case-sensitive. For example, searching
            // for a name keeps a battle whose description mentions it even if its title does not.
            marketBases = marketBases.NullToEmptyList()
                                     .Where(st => st.Status != "Del" && (String.IsNullOrEmpty(search) 
                                     || st.Title.NullToString().Contains(search) 
                                     || st.Author.NullToString().Contains(search) 
                                     || st.Desc.NullToString().Contains(search)
                                     ))
                                     .NullToEmptyList();
        }


        /// <summary>
        /// Rebuilt by PrepareJourney and refilled in place by ReCreateListPanel; Update, Draw and
        /// SetPosition use it without a null check, so PrepareJourney must run first.
        /// </summary>
        private ListPagePanel journeyList;
        /// <summary>
        /// Rebuilds the list and creates a new panel with its press handler, carrying over the old
        /// panel's page index when it is not 0.
        /// </summary>
        public void PrepareJourney()
        {
            ReCreateList();

            var idx = 0;
            if (journeyList != null)
            {
                idx = journeyList.pageIndex;
            }
            // Six entries per page, with the previous and next buttons below the list.
            journeyList = new ListPagePanel(marketBases.Select(ba => ba.English).NullToEmptyArray())
            {
                Position = new Vector2(10.0f, 120.0f),
                PageCount = 6,
                BtPrePosition = new Vector2(15, 430f),
                BtNextPosition = new Vector2(140f, 430f),
                ListPageMode = ListPageMode.Two
            }; 
            // Reapplies the saved page; the search button sets page 1 before calling here, so a
            // new search starts on the first page.
            if (idx != 0) journeyList.pageIndex = idx;
            
            journeyList.CreateList(marketBases.Select(ba => ba.English).NullToEmptyArray());
            // Reads the marketBases field when the press happens, so it still sees the list after
            // ReCreateListPanel replaces it.
            journeyList.AfterPress += (sender0, e0) =>
            {
                this.MarketView = MarketView.One;

                // English
                var english = ((ButtonTexture)sender0).ID;

                currentMarketBase = marketBases.FirstOrDefault(map => map.English == english);
                // The built-in hero entry opens the hero screen; every other id opens a battle
                // screen.
                if (english == "HeroLiuBei")
                {
                    var go = new HeroGameScreen();
                    CoreGame.Current.ScreenManager.AddScreen(go);
                }
                else
                {
                    // Hero-HeroCho1-001-03
                    if (english.Contains("-"))
                    {
                        var go = new BattleGameScreen();
                        CoreGame.Current.ScreenManager.AddScreen(go);

                       // Ids containing a hyphen are handled as created or downloaded battles; the
                       // title is set after the screen is added and opened.
                       go.OpenCreateBattle(english);
                       go.seasonTitle = "剧本";
                    }
                    else
                    {
                        var go = new BattleGameScreen();
                        CoreGame.Current.ScreenManager.AddScreen(go);
                       
                        go.OpenOfficialBattle(english);
                        // Official battles use the pressed entry's title as the screen title.
                        go.seasonTitle = currentMarketBase.Title;
                    }
                }
            };

            journeyList.SetPosition();
        }


        /// <summary>
        /// Used by the filter checkboxes: refills the existing panel, so it keeps its page index
        /// and press handler.
        /// </summary>
        public void ReCreateListPanel()
        {
            ReCreateList();

            journeyList.CreateList(marketBases.Select(ba => ba.English).NullToEmptyArray());
            journeyList.SetPosition();
        }

        public override void LoadContent()
        {
            // From a list, back returns to the tile chooser and restores the chooser title; only
            // from the chooser does it close the screen. Both list branches do the same thing.
            OnBackPress += (sender, e) =>
            {
                if (StoryMode == StoryMode.None)
                {
                    ExitScreen();
                }
                else
                {
                    if (StoryMode == StoryMode.Hero)
                    {
                        seasonTitle = "故事";
                        StoryMode = StoryMode.None;
                    }
                    else if (StoryMode == StoryMode.Battle)
                    {
                        seasonTitle = "故事";
                        StoryMode = StoryMode.None;
                    }
                }
            };

            btHero = new ButtonTexture(@"MainMenu\Border", "Border", (vecStory - new Vector2(5, 5)));
            // Each tile switches mode, sets its title, resets EnableTime, clears the search text
            // and rebuilds the list for the new mode.
            btHero.OnButtonPress += (sender, e) =>
            {
                seasonTitle = "英雄";
                StoryMode = StoryMode.Hero;
                EnableTime = 0.0f;
                tbSearch.Text = "";
                PrepareJourney();
               
            };
            btBattle = new ButtonTexture(@"MainMenu\Border", "Border", (vecMap - new Vector2(5, 5)));
            btBattle.OnButtonPress += (sender, e) =>
            {
                seasonTitle = "时代";
                StoryMode = StoryMode.Battle;
                EnableTime = 0.0f;
                tbSearch.Text = "";
                PrepareJourney();
            };

            // Search box uses Chinese input mode and starts empty, so the first ReCreateList
            // applies no text filter.
            tbSearch = new TextBox(TextBoxStyle.Tiny, "") { TextBoxMode = TextBoxMode.Chinese };
            tbSearch.Text = "";
            tbSearch.OnTextBoxSelected += (sender, e) =>
            {
                tbSearch.Selected = true;
            };

            btSearch = new ButtonTexture("Share\\Button-Light", "Button-Light", Vector2.Zero);
            btSearch.ViewText = "查找";
            btSearch.ViewTextPos = new Vector2(16, 0);
            btSearch.ViewTextColor1 = Color.Black;
            btSearch.OnButtonPress += (sender, e) =>
            {
                // Sets page 1 on the old panel so PrepareJourney carries it into the new one.
                journeyList.pageIndex = 1;
                PrepareJourney();
            };

            btNew = new ButtonTexture(@"MainGame\CheckBox", "CheckBox", new Vector2(102, 85));
            // Newest is the default filter.
            btNew.Selected = true;
            btNew.OnButtonPress += (sender0, e0) =>
            {
                // Clears all three boxes, then selects the pressed one, so exactly one stays
                // selected; the same pattern follows for the other two.
                btNew.Selected = btOfficial.Selected = btCreate.Selected = false;
                btNew.Selected = true;
                ReCreateListPanel();
            };
            btOfficial = new ButtonTexture(@"MainGame\CheckBox", "CheckBox", new Vector2(222, 85));
            btOfficial.OnButtonPress += (sender0, e0) =>
            {
                btNew.Selected = btOfficial.Selected = btCreate.Selected = false;
                btOfficial.Selected = true;
                ReCreateListPanel();
            };

            btCreate = new ButtonTexture(@"MainGame\CheckBox", "CheckBox", new Vector2(342, 85));
            btCreate.OnButtonPress += (sender0, e0) =>
            {
                btNew.Selected = btOfficial.Selected = btCreate.Selected = false;
                btCreate.Selected = true;
                ReCreateListPanel();
            };

            // Runs after every control ReCreateList reads has been created, and before the base
            // class loads its content.
            PrepareJourney();
            base.LoadContent();
        }

        /// <summary>
        /// Chooses the white scale (and the two offsets) for the current resolution string, then
        /// places the search controls and the list panel; it needs tbSearch and journeyList from
        /// LoadContent.
        /// </summary>
        public override void SetPosition()
        {
            base.SetPosition();

            // The three known resolutions share the same text offset and a zero extra offset; they
            // differ only in scale.
            if (GameManager.Session.Resolution == "800*480")
            {
                
                posWords = new Vector2(20, 108);
                posExt = Vector2.Zero;
                whiteScaleOrigin = whiteScale = new Vector2(1f, 1f);
                
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                posWords = new Vector2(20, 108);
                posExt = Vector2.Zero;
                // This resolution takes its horizontal scale from the input manager's draw scale.
                whiteScaleOrigin = whiteScale = new Vector2(InputManager.ScaleDraw.X, 1.1657014f);
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                posWords = new Vector2(20, 108);
                posExt = Vector2.Zero;
                whiteScaleOrigin = whiteScale = new Vector2(1.1833333f,1.1650000f);
                
            }
            else
            {
                // Any other resolution string falls back to these larger offsets and scale.
                posWords = new Vector2(50, 196);
                posExt = new Vector2(30, 128);
                whiteScaleOrigin = whiteScale = new Vector2(1.28f, 1.75f);
            }

            tbSearch.Position = new Vector2(573, 87);
            // Search button sits 120 pixels to the right of the box.
            btSearch.Position = tbSearch.Position + new Vector2(120, 0);
           
            journeyList.SetPosition();
        }

        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // When UpdatePre returns true, the whole frame's update is skipped, including the base
            // update.
            if (UpdatePre(gameTime))
            {
                return;
            }

            if (StoryMode == StoryMode.None)
            {
                // Tiles ignore input until EntryTime passes half a second.
                if (EntryTime > .5f)
                {
                    btHero.Update();
                    btBattle.Update();
                }
            }
            else
            {
                tbSearch.HandleInput(gameTime);
                tbSearch.Update(gameTime);
                btSearch.Update();
                journeyList.Update();
                // The visible page's entry buttons are updated separately from the panel itself,
                // so presses on them can reach the panel's AfterPress handler.
                foreach (ButtonTexture od in journeyList.btSelectListPaged)
                {
                    od.Update();
                }
               
                btNew.Update();
                btOfficial.Update();
                btCreate.Update();
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Base content is drawn first and DrawAfter last, with this screen's content in between.
        /// </summary>
        public override void Draw()
        {
            base.Draw();

            if (StoryMode == StoryMode.None)
            {
                // Both tile pictures use the same scale.
                GameManager.CacheManager.DrawAvatar(@"Avatars\Story\ZiLongLuoCao.jpg", vecStory, Color.White,
                   new Vector2(0.5849057f, 0.8415094f));

                GameManager.CacheManager.DrawAvatar(@"Avatars\Story\YingZhanDiJun.jpg", vecMap, Color.White,
                   new Vector2(0.5849057f, 0.8415094f));

                btHero.Draw();
                btBattle.Draw();
                GameManager.CacheManager.DrawString(LightAncient, "英雄", vecStory + new Vector2(128, 262), Color.Black);
                GameManager.CacheManager.DrawString(LightAncient, "时代", vecMap + new Vector2(128, 262), Color.Black);
                  
            }
            else
            {
                GameManager.CacheManager.DrawString(LightAncient, "选取：", new Vector2(20, 90), Color.Black);
                btNew.Draw();
                GameManager.CacheManager.DrawString(LightAncient, "最新", btNew.Position + new Vector2(45, 5), Color.Black);
                btOfficial.Draw();
                GameManager.CacheManager.DrawString(LightAncient, "官方", btOfficial.Position + new Vector2(45, 5), Color.Black);
                btCreate.Draw();
                GameManager.CacheManager.DrawString(LightAncient, "个人", btCreate.Position + new Vector2(45, 5), Color.Black);

                journeyList.Draw();
                tbSearch.Draw();
                btSearch.Draw();
                // Only the entries on the current page are drawn, each with its avatar, number,
                // title and author.
                foreach (ButtonTexture bt in journeyList.btSelectListPaged)
                {

                    bt.Draw();

                    // Each entry is found by the button's English id.
                    var mb = marketBases.FirstOrDefault(st => st.English == bt.ID);

                    if (mb != null)
                    {
                        // The displayed number is the position in the whole filtered list, not on
                        // the page: the first entry of page 2, at index 6, shows 7.
                        var index = marketBases.IndexOf(mb);
                        if (!String.IsNullOrEmpty(mb.Avatar))
                        {
                            // An avatar is drawn only when it has no status or is marked ready, so
                            // a downloaded battle whose picture failed ("None") shows none.
                            if (String.IsNullOrEmpty(mb.AvatarStatus) || mb.AvatarStatus == "Ready")
                            {
                                // Paths starting with "GameDataExpand" use a different scale and
                                // extra draw arguments.
                                if (mb.Avatar.StartsWith("GameDataExpand"))
                                    GameManager.CacheManager.DrawAvatar(mb.Avatar, bt.Position + new Vector2(11, 11), Color.White,
                                               new Vector2(0.2f, 0.33333334f), null, true);
                                else
                                    GameManager.CacheManager.DrawAvatar(mb.Avatar, bt.Position + new Vector2(11, 11), Color.White,
                                               new Vector2(0.1509434f, 0.3018868f));
                            }
                        }

                        GameManager.CacheManager.DrawString(LightAncient, (index + 1).ToString(), bt.Position + new Vector2(12, 12), SeasonColor.DarkRed);
                        // Missing titles and authors fall back to fixed placeholder text.
                        GameManager.CacheManager.DrawString(LightAncient, mb.Title.NullToString("未命名"), bt.Position + new Vector2(100, 10), Color.Black, 0, Vector2.Zero, 0.9f, SpriteEffects.None, 0);
                        GameManager.CacheManager.DrawString(LightAncient, mb.Author.NullToString("无名氏"), bt.Position + new Vector2(100, 40), Color.White, 0, Vector2.Zero, 0.9f, SpriteEffects.None, 0);
                        if (StoryMode == StoryMode.Hero)
                        {
                            // Only hero mode adds this extra line under the author.
                            GameManager.CacheManager.DrawString(LightAncient, "五幕二十八篇", bt.Position + new Vector2(100, 70), SeasonColor.DarkRed, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                        }
                    }
                }
            }
            DrawAfter();
        }
    }
}
