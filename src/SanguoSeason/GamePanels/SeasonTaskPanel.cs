/*
 * Builds and shows a full-screen task overlay. For story games it lists the acts, chapters and
 * sections played so far, up to the current one, split into pages. Otherwise it shows fixed
 * campaign-mode hints. The constructor fills TaskItemList through AddToTaskItemList, which gives
 * each item a page number. It then opens on the last page. Update fades the panel in over one
 * second and runs the buttons. After Back is pressed it fades out over half a second and clears
 * the owning screen's reference to the panel. Draw renders whichever layout isPageMode selects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.Tools;

namespace SanguoSeason.GamePanels
{
    public class SeasonTaskPanel:Panel
    {
        /// <summary>
        /// The numeric value of each kind is used as an index into TaskItemLengths, so the order of
        /// these members fixes each row's height.
        /// </summary>
        public enum TaskItemType
        {
            Act,
            Chapter,
            Section,
        }
        
        /// <summary>
        /// Act and Chapter items keep one string in Contents. Section items keep six: number, name,
        /// city, building, speaker and status, in the order Draw reads them.
        /// </summary>
        public class TaskItem
        {
            public TaskItemType Type { get; set; }
            public string[] Contents { get; set; }
            public int PageID { get; set; }
        }
        
        private string title = "游戏任务";
        private float entryTime;
        private float exitTime;
        private bool isExiting;
        private ButtonTexture btPre;
        private ButtonTexture btNext;
        private ButtonTexture btBack;
        private List<TaskItem> TaskItemList = new List<TaskItem>();
        /// <summary>
        /// Row heights indexed by TaskItemType: Act 33, Chapter 28, Section 22. AddToTaskItemList
        /// sums them to fill pages, and Draw adds 12 to each when stepping down the screen.
        /// </summary>
        private int[] TaskItemLengths = new int[] {33,28,22};
        /// <summary>
        /// Pages are numbered from 1, matching the PageID values that AddToTaskItemList gives out.
        /// </summary>
        private int pageIndex = 1;
        private Rectangle recLine;
        private Rectangle fadeScreenDestination = new Rectangle(0, 0, SWidth, SHeight);
        private bool isStoryMode;
        /// <summary>
        /// Stays 0 when TaskItemList is empty, which leaves both page buttons hidden in Update.
        /// </summary>
        private int pageMax; 

        private Vector2 backPos = new Vector2(200, 10);

        public SeasonTaskPanel()
        {
            // Opacity starts at zero so the first Update calls fade the panel in.
            aoe = 0;
            // Pages and page buttons show only for GameType.Hero; GameType.Story is the same
            // value, so the list below is filled for hero games.
            isStoryMode = GameManager.Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.Hero;
            if (GameManager.Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.Story)
            {
                // Walks the story in order and stops right after the current act, chapter and
                // section. The list therefore holds everything finished plus the current entry.
                foreach (var act in GameManager.Session.SeasonActList)
                {
                    var item = new TaskItem();
                    item.Type = TaskItemType.Act;
                    item.Contents = new string[] {act.ActName};
                    AddToTaskItemList(item);
                    foreach (var chapter in act.ChapterArray)
                    {
                        item = new TaskItem();
                        item.Type = TaskItemType.Chapter;
                        item.Contents = new string[] {(GameManager.Session.IsEnglish ? "[" : "【") + chapter.ChapterName + (GameManager.Session.IsEnglish ? "]" : "】")};
                        AddToTaskItemList(item);
                        foreach (var section in chapter.SectionArray)
                        {
                            // In the current chapter with no current section yet, a single
                            // placeholder row marked as under way is added and the remaining
                            // sections are skipped.
                            if (chapter.ChapterName == GameManager.Session.Singleton.GameDataExpand.CurrentChapter && string.IsNullOrEmpty(GameManager.Session.Singleton.GameDataExpand.CurrentSection))
                            {
                                item = new TaskItem();
                                item.Type = TaskItemType.Section;
                                item.Contents = GameManager.Session.IsEnglish ? new []{"Zero", "List Of Plays","","","","Under Way" } : new []{"零", "节 大地图剧情","","","","进行中" };
                                AddToTaskItemList(item);
                                break;
                            }
                            // The section row shows the city, building and first speaker of the
                            // section's last play.
                            var lastPlay = section.PlayArray.Last();
                            // Example: "第3节 X" split on "节 " gives arr[0] = "第3". Removing "第"
                            // leaves the number "3", and removing arr[0] from the full name leaves
                            // "节 X" as sectionName.
                            var arr = section.SectionName.Split(new[] { GameManager.Session.IsEnglish ? " " : "节 " }, StringSplitOptions.None);
                            var sectionName = section.SectionName.Replace(arr[0], "").Trim();
                            bool isCurrent = chapter.ChapterName == GameManager.Session.Singleton.GameDataExpand.CurrentChapter && section.SectionName == GameManager.Session.Singleton.GameDataExpand.CurrentSection;
                            item = new TaskItem();
                            item.Type = TaskItemType.Section;
                            // Only the section matching CurrentChapter and CurrentSection is
                            // marked as under way; earlier ones are marked finished.
                            item.Contents = new string[] {arr[0].Replace(GameManager.Session.IsEnglish ? "Section" : "第", ""), sectionName, lastPlay.City,lastPlay.Build, lastPlay.DialogueBasics[0].Speaker, isCurrent ? GameManager.Session.IsEnglish ? "Under Way" : "进行中" : GameManager.Session.IsEnglish ? "Finished" : "已完成" };
                            AddToTaskItemList(item);
                            if (isCurrent)
                            {
                                break;
                            }
                        }
                        // Chapters after the current one are never listed.
                        if (chapter.ChapterName == GameManager.Session.Singleton.GameDataExpand.CurrentChapter)
                        {
                            break;
                        }
                    }
                    if (act.ActName == GameManager.Session.Singleton.GameDataExpand.CurrentAct)
                        break;
                }
            }
            // Sets the panel origin and divider line for each known resolution; any other
            // resolution uses the larger default layout.
            if (GameManager.Session.Resolution == "800*480")
            {
                backPos = new Vector2(79, 0);
                recLine = new Rectangle(5, 125, 778, 5);
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                backPos = new Vector2(79, 0);
                recLine = new Rectangle(5, 125, 778, 5);
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                backPos = new Vector2(129, 0);
                recLine = new Rectangle(55, 125, 778, 5);
            }
            else
            {
                backPos = new Vector2(200, 10);
                recLine = new Rectangle(125, 125, 775, 5);
            }
            // Opens on the last page, the one holding the current entry.
            if (TaskItemList.Count > 0)
            {
                pageMax = pageIndex = TaskItemList.Last().PageID;
            }

            btPre = new ButtonTexture("Share\\LeftAndRight", "Left", backPos + new Vector2(50,560));
            btPre.OnButtonPress += (sender, e) =>
                                           {
                                               // Stops paging below page 1.
                                               if (pageIndex > 1)
                                                   pageIndex--;
                                           };

            btNext = new ButtonTexture("Share\\LeftAndRight", "Right", backPos + new Vector2(290, 560));
            btNext.OnButtonPress += (sender, e) =>
                                            {
                                                // Has no upper bound here; Update hides this button
                                                // once pageIndex reaches pageMax.
                                                pageIndex++;
                                            };
            btBack = new ButtonTexture("Share\\Back", "Back", backPos + new Vector2(562, 560));
            btBack.OnButtonPress += (sender, e) => isExiting = true;

            // Replaces the positions given at construction. The 960*640 and 1136*640 layouts shift
            // the 800*480 positions down 53 pixels.
            if (GameManager.Session.Resolution == "800*480")
            {
                btBack.Position = backPos + new Vector2(652, 433);
                btPre.Position = backPos + new Vector2(50, 433);
                btNext.Position = backPos + new Vector2(290, 433);
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                Vector2 newPos = new Vector2(0, 53);
                btBack.Position = backPos + new Vector2(652, 433) + newPos;
                btPre.Position = backPos + new Vector2(50, 433) + newPos;
                btNext.Position = backPos + new Vector2(290, 433) + newPos;
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                Vector2 newPos = new Vector2(0, 53);
                btBack.Position = backPos + new Vector2(652, 433) + newPos;
                btPre.Position = backPos + new Vector2(50, 433) + newPos;
                btNext.Position = backPos + new Vector2(290, 433) + newPos;
            }
            else
            {
                btBack.Position = backPos + new Vector2(562, 560);
                btPre.Position = backPos + new Vector2(50, 560);
                btNext.Position = backPos + new Vector2(290, 560);
            }
        }

        /// <summary>
        /// Puts an item on the current last page if its height still fits under that page's limit,
        /// otherwise on the next page. The first item always goes on page 1.
        /// </summary>
        public void AddToTaskItemList(TaskItem item)
        {
            if (TaskItemList.Count == 0)
            {
                item.PageID = 1;
            }
            else
            {
                int yMax = 0;
                if (GameManager.Session.Resolution == "800*480")
                {
                    yMax = 230;
                }
                else if (GameManager.Session.Resolution == "960*640")
                {
                    yMax = 230;
                }
                else if (GameManager.Session.Resolution == "1136*640")
                {
                    yMax = 230;
                }
                else
                {
                    yMax = 285;
                }
                // Example at 800*480 (limit 230): an act (33) and a chapter (28) plus seven
                // sections (7×22) total 215. An eighth section would make 237, so it starts a new
                // page.
                if (TaskItemList.Where(ta => ta.PageID == TaskItemList.Last().PageID).Sum(ta => TaskItemLengths[(int)ta.Type]) + TaskItemLengths[(int)item.Type] <= yMax)
                    item.PageID = TaskItemList.Last().PageID;
                else
                    item.PageID = TaskItemList.Last().PageID + 1;
            }
            TaskItemList.Add(item);
        }

        public override void Update( Vector2 pos, float gameTime)
        {
            // Fades in: opacity follows elapsed time up to 1 second, then holds at 1.
            entryTime += gameTime;
            if (entryTime < 1)
                aoe = entryTime;
            else
                aoe = 1;
            // Fading out overrides the fade-in value: opacity drops from 1 to 0 over half a
            // second.
            if (isExiting)
            {
                exitTime += gameTime;
                // When the fade ends, the panel clears the reference its screen keeps. The city
                // view is used if one is current, otherwise the main game screen.
                if (exitTime >= .5)
                {
                    exitTime = .5f;
                    if (CityViewScreen.Current != null)
                    {
                        CityViewScreen.Current.seasonTaskPanel = null;
                    }
                    else
                    {
                        MainGameScreen.Current.seasonTaskPanel = null;                        
                    }
                }
                aoe = 1-exitTime * 2;
            }
            // The hardware back key acts like the Back button.
            if (InputManager.IsBackPressed)
            {
                btBack.PressButton();
            }
            // Page buttons show only in the paged layout, and only when an earlier or later page
            // exists.
            if (isStoryMode)
            {
                btPre.Visible = pageIndex > 1;
                btNext.Visible = pageIndex < pageMax;
            }
            else
            {
                btPre.Visible = btNext.Visible = false;
            }
            btBack.Update();
            btPre.Update();
            btNext.Update();
        }

        public override void Draw()
        {
            // Dims the whole screen at up to 70% opacity behind the panel.
            CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * aoe * .7f);
            CacheManager.DrawString(CoreGame.Current.LightAncientL, title, backPos + new Vector2(165, 30), Color.Orange * aoe, false, false);
            btPre.Draw(null, Color.White * aoe);
            btNext.Draw(null, Color.White * aoe);
            btBack.Draw(null, Color.White * aoe);
            if (isStoryMode)
            {
                // Rows on the current page are stacked from y = 100, each step being the row's
                // height plus 12.
                var y = 100;
                foreach (var item in TaskItemList.Where(ta => ta.PageID == pageIndex))
                {

                    if (item.Type == TaskItemType.Act)
                    {
                        CacheManager.Draw("MainGame\\Line-Red", backPos + new Vector2(12, y + 12), Color.White * aoe);
                        CacheManager.Draw("MainGame\\Line-Red", backPos + new Vector2(380, y + 12), Color.White * aoe);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, item.Contents[0], backPos + new Vector2(171, y + 3), Color.Yellow * aoe, false, false);
                    }
                    else if (item.Type == TaskItemType.Chapter)
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncient, " " + item.Contents[0], backPos + new Vector2(-40, y + 3), Color.Yellow * aoe, false, false);
                    }
                    else
                    {
                        // Pads the number, city and building to fixed widths so the section
                        // columns line up, then adds the converted general name.
                        CacheManager.DrawString(CoreGame.Current.LightAncient, "  第" + item.Contents[0].PadRightChinese(4) + item.Contents[1] + " " + CityDataManager.ConvertCityName(item.Contents[2]).PadRightChinese(5) + (string.IsNullOrEmpty(item.Contents[3]) ? "" : GeneralManager.ConvertBuildType(item.Contents[3])).PadRightChinese(7) + GeneralManager.ConvertGeneralName(item.Contents[4]), backPos + new Vector2(-45, y), Color.White * aoe, false, false);
                        // Only the Chinese finished text is drawn white; any other status is drawn
                        // yellow.
                        CacheManager.DrawString(CoreGame.Current.LightAncient, item.Contents[5], backPos + new Vector2(572, y), item.Contents[5] == "已完成" ? Color.White * aoe : Color.Yellow * aoe, false, false);
                    }
                    y += TaskItemLengths[(int)item.Type] + 12;
                }
                // Closing divider below the list, at a fixed offset from the panel origin.
                CacheManager.Draw("MainGame\\Line-Red", new Rectangle(Convert.ToInt32(backPos.X - 15), Convert.ToInt32(backPos.Y + 530), 660, 5), Color.White * aoe);
            }
            else
            {
                // Campaign layout: a goal line with "统一天下" drawn in red over the gap left in the
                // sentence, then six hint rows 45 pixels apart, each with a frame on the left.
                CacheManager.DrawString(CoreGame.Current.LightAncient, "当前为战役模式，目标为          ！请关注以下要点：", backPos + new Vector2(-65, 145), Color.Yellow * aoe, false, false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "统一天下", backPos + new Vector2(263, 145), Color.Red * aoe, false, false);
                CacheManager.Draw("MainGame\\Line-Red", recLine, Color.White * aoe);

                CacheManager.Draw("MainGame\\HeroGrid-Border", "Sun Quan", backPos + new Vector2(-62, 198), Color.White * aoe);
                CacheManager.Draw("MainGame\\HeroGrid-Border", "Cao Cao", backPos + new Vector2(-62, 243), Color.White * aoe);
                CacheManager.Draw("MainGame\\HeroGrid-Border", "Liu Bei", backPos + new Vector2(-62, 288), Color.White * aoe);
                CacheManager.Draw("MainGame\\HeroGrid-Border", "Sun Quan", backPos + new Vector2(-62, 333), Color.White * aoe);
                CacheManager.Draw("MainGame\\HeroGrid-Border", "Cao Cao", backPos + new Vector2(-62, 378), Color.White * aoe);
                CacheManager.Draw("MainGame\\HeroGrid-Border", "Liu Bei", backPos + new Vector2(-62, 423), Color.White * aoe);

                CacheManager.DrawString(CoreGame.Current.LightAncient, Session.IsEnglish?"The more cities you have, the more success to employ generals.": "占用城池越多，招降武将成功的机率越大", backPos + new Vector2(-22, 201), Color.White * aoe, false, false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, Session.IsEnglish ? "The appointment of prime minister, magistrate and other staff, will promote the country's administrative efficiency." : "任命丞相、太尉、御史大夫等职，可提升全国城池行政效率", backPos + new Vector2(-22, 246), Color.White * aoe, false, false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, Session.IsEnglish ? "In the leisure time, we suggest you to visit oversea mountains, may obtain the ancient artifact." : "治国及行军打仗闲暇之余，可出海访仙山，获上古神器", backPos + new Vector2(-22, 291), Color.White * aoe, false, false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, Session.IsEnglish ? "In the field during the march, you have chance to encounter the wizards, get real Taoism." : "山野行军之时，可偶遇隐士贤才，获取奇门遁甲等道术", backPos + new Vector2(-22, 336), Color.White * aoe, false, false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, Session.IsEnglish ? "On the march, you can go to plant on the land, or go fishing on the water,these can be used to supplement the rations" : "陆地行军时可屯田，大海、江上船行时可打渔，以补充军粮", backPos + new Vector2(-22, 381), Color.White * aoe, false, false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, Session.IsEnglish ? "Must pay attention to the role of military technology, when is close to the enemy's city or barracks, can be applied in order to win." : "须注重军师技，靠近敌方城池或军营时，施用以求胜机", backPos + new Vector2(-22, 426), Color.White * aoe, false, false);
            }
        }
    }
}
