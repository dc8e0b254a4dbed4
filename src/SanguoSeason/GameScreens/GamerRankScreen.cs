/*
 * Shows two paged leaderboards, hero mode and battle mode, built from the server's rank info
 * merged with the local player's own rank entry. LoadContent wires the buttons and then runs
 * ProcessRanks, which builds the source lists, and ProcessCurrentRanks, which cuts the selected
 * list into a 10-row page and updates the page buttons. The mode, page and refresh handlers all
 * change the shared pageIndex, pageCount and currentRanks and then repeat that second step.
 * Refresh runs the server request in a SeasonTask and rebuilds both lists. Draw renders the page
 * only when GamerRankAvailable holds, and otherwise renders the status message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GamePanels;
using SanguoSeason.Tools;
using SeasonContracts;

namespace SanguoSeason.GameScreens
{
    internal class GamerRankScreen : MenuBaseScreen
    {
        /// <summary>
        /// Filled through the ref argument of GetPageList. btNext and CheckPage compare pageIndex
        /// against it.
        /// </summary>
        private int pageCount;
        private int pageid;
        private int currentScore;
        /// <summary>
        /// Source lists for each mode. Only the list for the current game type has the player's own
        /// entry merged in.
        /// </summary>
        private List<GamerRank> heroRanks;
        private List<GamerRank> battleRanks;
        /// <summary>
        /// The rows of the current page, recomputed by ProcessCurrentRanks whenever the mode, the
        /// page or the data changes.
        /// </summary>
        private List<GamerRank> currentRanks;

        private ButtonTexture btHero;
        private ButtonTexture btBattle;
        private ButtonTexture btRefresh;
        private ButtonTexture btPre;
        private ButtonTexture btNext;
        private ButtonTexture btExit;
        /// <summary>
        /// Vertical spacing in pixels between drawn rows, set per resolution in SetPosition.
        /// </summary>
        private int height;
        /// <summary>
        /// The local player's entry from SeasonTools.GetCurrentGamerRank. It is merged into a list
        /// and saved on exit.
        /// </summary>
        private GamerRank gamerRank;
        /// <summary>
        /// Draw uses this to choose between the table and the message, so the table needs both
        /// server lists to be non-null.
        /// </summary>
        private bool GamerRankAvailable
        {
            get
            {
                return (ServerStatusManager.Current != null
                    && ServerStatusManager.Current.GamerRankInfo != null
                    && ServerStatusManager.Current.GamerRankInfo.HeroRanks != null
                    && ServerStatusManager.Current.GamerRankInfo.BattleRanks != null);
            }
        }
        /// <summary>
        /// The product name picks the title. Only the non-CreatorsSeason branch turns on news,
        /// account and the whiteboard background.
        /// </summary>
        public GamerRankScreen()
        {
            if (SeasonBase.Product == "CreatorsSeason")
            {
                seasonTitle = "排行";
            }
            else
            {
                seasonTitle = "玩家排行";
                ViewNews = true;
                ViewAccount = true;
                whiteBoard = "MainMenu\\TaoyuanJieyi";
                whiteBoardColor = Color.White * 0.6f;
            }
        }
        /// <summary>
        /// Drawn only while GamerRankAvailable is false. It starts as the failure text, so that
        /// text shows until data arrives.
        /// </summary>
        string message = "排行信息获取失败，请检查网络……";
        /// <summary>
        /// One-based page number, kept between 1 and pageCount by the previous/next handlers.
        /// </summary>
        private int pageIndex = 1;
        /// <summary>
        /// Zero-based position of the player in the merged list. -1 means no merge has happened
        /// yet, which Draw shows as rank 0.
        /// </summary>
        private int currentIndex = -1;
        /// <summary>
        /// Offset added to the header and table positions. It is zero except on the fallback
        /// resolution in SetPosition.
        /// </summary>
        private Vector2 extPos = Vector2.Zero;
        public override void LoadContent()
        {
            btHero = new ButtonTexture("Share\\Button", "Button", new Vector2(25, 105));
            btHero.OnButtonPress += (sender, e) =>
            {
                btHero.Selected = true;
                btBattle.Selected = false;
                // The other mode's list can have a different page count, so the page resets to 1
                // before recomputing.
                pageIndex = 1;
                ProcessCurrentRanks();
            };
            btBattle = new ButtonTexture("Share\\Button", "Button", new Vector2(195, 105));
            btBattle.OnButtonPress += (sender, e) =>
            {
                btBattle.Selected = true;
                btHero.Selected = false;
                pageIndex = 1;
                ProcessCurrentRanks();
            };
            // The initially selected mode follows the game type, which is the list ProcessRanks
            // merges the player's entry into.
            if (Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.Hero)
            {
                btHero.Selected = true;
                btBattle.Selected = false;
            }
            else
            {
                btHero.Selected = false;
                btBattle.Selected = true;
            }
            
            btPre = new ButtonTexture("Share\\LeftAndRight", "Left", new Vector2(24, 430));
            btPre.OnButtonPress += (sender, e) =>
            {
                // The page only moves while it stays in range. ProcessCurrentRanks still runs,
                // which also refreshes the button states.
                if (pageIndex > 1) { pageIndex--; }
                ProcessCurrentRanks();
            };
            btNext = new ButtonTexture("Share\\LeftAndRight", "Right", new Vector2(139, 430));
            btNext.OnButtonPress += (sender, e) =>
            {
                if (pageIndex < pageCount) { pageIndex++; }
                ProcessCurrentRanks();
            };
            btRefresh = new ButtonTexture("Share\\Button", "Button", new Vector2(272, 434), null) { Visible = true };
            btRefresh.OnButtonPress += (sender, e) =>
            {
                // Disabled until the task finishes, in either branch, so a second request cannot
                // start while one is pending.
                btRefresh.Enable = false;
                new SeasonTask(() =>
                {
                    try
                    {
                        message = "排行信息获取中，请稍候....";
                        string result = ServerStatusManager.RequestServer();
                        // A non-empty return from RequestServer counts as an error text and is
                        // thrown, which lands in the catch and restores the failure message.
                        if (!string.IsNullOrEmpty(result)) throw new Exception(result);
                        // The source lists are rebuilt, then currentRanks and the page buttons are
                        // recomputed from them.
                        ProcessRanks();
                        ProcessCurrentRanks();
                        btRefresh.Enable = true;
                    }
                    catch (Exception)
                    {
                        btRefresh.Enable = true;
                        message = "排行信息获取失败，请检查网络……";
                    }
                }).Start();
            };
            btExit = new ButtonTexture("Share\\Button", "Button", new Vector2(470, 434), null);
            btExit.OnButtonPress += (sender, e) =>
            {

                // The score is saved to GameUser.jso only when both a user and a rank entry exist.
                // WriteGamerRank runs in either case.
                if (Session.GameUser != null && gamerRank != null)
                {
                    Session.GameUser.Score = gamerRank.UserScore.ToString();
                    SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true);
                }
                SeasonTools.WriteGamerRank(gamerRank);
                ActionManager.ExitGame();
                ExitScreen();
            };
            // ProcessRanks has to come first because ProcessCurrentRanks reads the lists it
            // builds.
            ProcessRanks();
            ProcessCurrentRanks();
            CheckPage();

            base.LoadContent();
        }

        private void ProcessRanks()
        {
            gamerRank = SeasonTools.GetCurrentGamerRank();
            // With no rank info, both lists start empty, so the player's entry can still be merged
            // in and shown as rank 1.
            if (ServerStatusManager.Current == null || ServerStatusManager.Current.GamerRankInfo == null)
            {
                heroRanks = new List<GamerRank>();
                battleRanks = new List<GamerRank>();
            }
            else
            {
                heroRanks = ServerStatusManager.Current.GamerRankInfo.HeroRanks.NullToEmptyList();
                battleRanks = ServerStatusManager.Current.GamerRankInfo.BattleRanks.NullToEmptyList();
            }
            if (gamerRank != null)
            {
                if (Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.Hero)
                {
                    // Union drops an entry equal to gamerRank before sorting by RankScore, highest
                    // first. For example, server scores 900, 700, 500 plus a player score of 600
                    // give 900, 700, 600, 500, so currentIndex becomes 2.
                    heroRanks = heroRanks.Union(new[] { gamerRank }).OrderByDescending(ga => ga.RankScore).ToList();
                    // The index is taken before GetListRange(0, 30) is applied, so it reflects the
                    // player's place in the full merged list.
                    currentIndex = heroRanks.IndexOf(gamerRank);
                    heroRanks = heroRanks.GetListRange(0, 30).ToList();
                }
                else
                {
                    battleRanks = battleRanks.Union(new[] { gamerRank }).OrderByDescending(ga => ga.RankScore).ToList();
                    currentIndex = battleRanks.IndexOf(gamerRank);
                    battleRanks = battleRanks.GetListRange(0, 30).ToList();
                }
            }
        }

        private void ProcessCurrentRanks()
        {
            // The Selected flag of btHero decides the mode here, so the mode handlers must set it
            // before calling this method.
            var list = btHero.Selected ? heroRanks : battleRanks;
            if (list != null && list.Count > 0 && list[0] != null)
            {
                // Passes the one-based page number as a string and a page size of 10. pageCount
                // and pageid are written back through ref.
                currentRanks = list.ToList().GetPageList(pageIndex.ToString(), 10, ref pageCount, ref pageid);
            }
            else
            {
                // On an empty list pageCount keeps its previous value. CheckPage still disables
                // Previous on page 1.
                currentRanks = new List<GamerRank>();
            }
            CheckPage();
        }
        private void CheckPage()
        {
            btPre.Enable = btNext.Enable = false;
            // For example, on page 1 of 3, Previous is off and Next is on, and on page 3 only
            // Previous is on.
            btPre.Enable = pageIndex > 1;
            btNext.Enable = pageIndex < pageCount;
        }
        public override void SetPosition()
        {
            // 800*480 keeps the positions set in LoadContent and only sets the row height.
            if (Session.Resolution == "800*480")
            {
                height = 26;
            }
            else if (Session.Resolution == "960*640")
            {
                height = 26;
                // The taller screens keep the same layout but move the bottom row of buttons down
                // 53 pixels.
                var offset = new Vector2(0, 53);
                btPre.Position = new Vector2(24, 430) + offset;
                btNext.Position = new Vector2(139, 430) + offset;
                btRefresh.Position = new Vector2(272, 434) + offset;
                btExit.Position = new Vector2(470, 434) + offset;
            }
            else if (Session.Resolution == "1136*640")
            {
                height = 26;
                var offset = new Vector2(0, 53);
                btPre.Position = new Vector2(24, 430) + offset;
                btNext.Position = new Vector2(139, 430) + offset;
                btRefresh.Position = new Vector2(272, 434) + offset;
                btExit.Position = new Vector2(470, 434) + offset;
            }
            else
            {
                // Any other resolution uses taller rows and moves the table and mode buttons by
                // extPos. The bottom buttons move by (105, 285), which puts the exit button at
                // (575, 719).
                height = 40;
                extPos = new Vector2(60, 80);

                btHero.Position = extPos + new Vector2(25, 105);
                btBattle.Position = extPos + new Vector2(195, 105);
                btPre.Position = new Vector2(24, 430) + new Vector2(105, 285);
                btNext.Position = new Vector2(139, 430) + new Vector2(105, 285);
                btRefresh.Position = new Vector2(272, 434) + new Vector2(105, 285);
                btExit.Position = new Vector2(470, 434) + new Vector2(105, 285);
            }
            base.SetPosition();
        }

        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Buttons are only updated, and so only respond to input, once EntryTime passes 0.5.
            if (EntryTime > 0.5f)
            {
                btHero.Update();
                btBattle.Update();
                btPre.Update();
                btNext.Update();
                btRefresh.Update();
                btExit.Update();
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw()
        {
            base.Draw();

            btHero.Draw();
            CacheManager.DrawString(LightAncient, "英雄模式", btHero.Position + new Vector2(7, 6), btHero.MouseOver || btHero.Selected ? Color.White : Color.Black, false, false);

            btBattle.Draw();
            CacheManager.DrawString(LightAncient, "战役模式", btBattle.Position + new Vector2(7, 6), btBattle.MouseOver || btBattle.Selected ? Color.White : Color.Black, false, false);

            btPre.Draw();
            btNext.Draw();

            btRefresh.Draw();
            CacheManager.DrawString(LightAncient, "刷新排行", btRefresh.Position + new Vector2(7, 6), btRefresh.MouseOver || btRefresh.Selected ? Color.White : Color.Black, false, false);
            btExit.Draw();
            CacheManager.DrawString(LightAncient, "确定退出", btExit.Position + new Vector2(7, 6), btExit.MouseOver || btExit.Selected ? Color.White : Color.Black, false, false);

            // The rank and the experience figure come from separate sources: currentIndex from the
            // merged list and the score from Setting.Current.
            CacheManager.DrawString(LightAncient, "排名", extPos + new Vector2(465, 110), Color.Black, false, false);
            // This shows the zero-based index from the merged, unsorted-by-page list, plus one, as
            // the player's rank number.
            CacheManager.DrawString(LightAncient, (currentIndex + 1).ToString(), extPos + new Vector2(527, 110), Color.Green, false, false);
            CacheManager.DrawString(LightAncient, "经验", extPos + new Vector2(605, 110), Color.Black, false, false);
            CacheManager.DrawString(LightAncient, Setting.Current.UserScore.NullToString(), extPos + new Vector2(667, 110), Color.Green, false, false);

            CacheManager.Draw("MainMenu\\Line-Green", extPos + new Vector2(18, 150), Color.White);
            // The table draws only when both server lists exist. A list holding just the player's
            // merged entry is not enough.
            if (GamerRankAvailable)
            {
                if (btHero.Selected)
                {
                    for (int i = 0; i < currentRanks.Count; i++)
                    {
                        if (i >= currentRanks.Count) break;
                        var heroRank = currentRanks[i];

                        var self = false;
                        // The absolute rank of a row is (pageIndex - 1) * 10 + i + 1, so on page 2
                        // the fourth row (i = 3) is rank 14.
                        var SelfRank = ((Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.Hero) ? ((pageIndex - 1) * 10 + i + 1) == currentIndex : false);
                        // Highlighting is by name match with Session.NickName, so every row with
                        // that name is drawn in OrangeRed.
                        if (heroRank.UserIdentity.UserName == Session.NickName)
                        {
                            self = true;
                        }
                        // The rank is padded to two characters. The chapter text is split at the
                        // first space and 第 and 篇 are removed from its first part. Rows sit at 160
                        // + i * height, so with a height of 26 the tenth row is at y = 394.
                        CacheManager.DrawString(LightAncient, ((pageIndex - 1) * 10 + i + 1).ToString().PadRight(2) + heroRank.Act + " " + heroRank.Chapter.Split(' ')[0].Replace("第", "").Replace("篇", ""), extPos + new Vector2(18, 160 + i * height), self ? Color.OrangeRed : Color.Black, false, false);

                        // Chapter must contain 篇 here, otherwise indexing [1] of the split throws.
                        CacheManager.DrawString(LightAncient, heroRank.Chapter.Split(new string[] { "篇" }, StringSplitOptions.None)[1].Trim(), extPos + new Vector2(275, 160 + i * height), self ? Color.OrangeRed : Color.Black, false, false);

                        // An empty user name is drawn as 无名氏. Otherwise only the part before the
                        // first '#' is shown.
                        var cityName = (string.IsNullOrEmpty(heroRank.UserIdentity.UserName) ? "无名氏" : heroRank.UserIdentity.UserName.Split('#')[0]).ExpandString(6);
                        cityName = cityName.WordsSubString(5, 2);

                        CacheManager.DrawString(LightAncient, cityName, extPos + new Vector2(655, 160 + i * height), self ? Color.OrangeRed : Color.Green, false, false);

                    }
                }
                else
                {
                    for (int i = 0; i < currentRanks.Count; i++)
                    {
                        if (i >= currentRanks.Count) break;
                        var heroRank = currentRanks[i];
                        var self = false;
                        var SelfRank = ((Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.Battle) ? ((pageIndex - 1) * 10 + i + 1) == currentIndex : false);
                        if (heroRank.UserIdentity.UserName == Session.NickName)
                        {
                            self = true;
                        }
                        // The battle row uses the same absolute numbering as the hero row, but its
                        // columns are battle, hero, city count, credit, year, city and player
                        // name.
                        CacheManager.DrawString(LightAncient, ((pageIndex - 1) * 10 + i + 1).ToString().PadRight(2) + heroRank.BattleName.NullToString(heroRank.Act) + " ", extPos + new Vector2(18, 160 + i * height), self ? Color.OrangeRed : Color.Black, false, false);
                        
                        CacheManager.DrawString(LightAncient, heroRank.HeroName.ExpandString(4), extPos + new Vector2(168, 160 + i * height), self ? Color.OrangeRed : Color.Black, false, false);
                        CacheManager.DrawString(LightAncient, "城" + heroRank.CitiesNumber.ToString(), extPos + new Vector2(273, 160 + i * height), self ? Color.OrangeRed : Color.Black, false, false);

                        CacheManager.DrawString(LightAncient, "声望" + heroRank.Credit.ToString(), extPos + new Vector2(328, 160 + i * height), self ? Color.OrangeRed : Color.Black, false, false);

                        CacheManager.DrawString(LightAncient, "西元" + heroRank.Year + "年", extPos + new Vector2(428, 160 + i * height), self ? Color.OrangeRed : Color.Black, false, false);
                        
                        CacheManager.DrawString(LightAncient, heroRank.City, extPos + new Vector2(573, 160 + i * height), self ? Color.OrangeRed : Color.Black, false, false);

                        var cityName = (string.IsNullOrEmpty(heroRank.UserIdentity.UserName) ? "无名氏" : heroRank.UserIdentity.UserName.Split('#')[0]).ExpandString(6);
                        cityName = cityName.WordsSubString(5, 2);

                        CacheManager.DrawString(LightAncient, cityName, extPos + new Vector2(660, 160 + i * height), self ? Color.OrangeRed : Color.Green, false, false);

                    }
                }
            }
            else
            {
                // Covers both the in-progress text set by refresh and the failure text. A
                // successful refresh leaves the in-progress text set, but it is hidden once the
                // table draws.
                if (!string.IsNullOrEmpty(message)) CacheManager.DrawString(LightAncient, message, extPos + new Vector2(50, 210), Color.Yellow, false, false);
            }
            DrawAfter();
        }
    }
}
