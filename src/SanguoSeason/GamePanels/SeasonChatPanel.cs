/*
 * Shows a paged chat room: it pages the chat list held by GameManager.ServerStatusManager.Current,
 * fetches that list from the server when none is loaded or on refresh, and posts new messages.
 * Server requests and page building run on SeasonTask background work while Update and Draw run
 * each frame, so the visible page in chatsPaged is only replaced and read under chatsPagedLock.
 * ProcessChatsPaged formats the whole list, and ProcessPage cuts out the slice for pageIndex by
 * counting text lines against CountPerPage. Layout is picked once in the constructor from
 * Session.Resolution. aoe fades the panel in over one second and out over half a second after
 * Back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using SeasonContracts;
using SanguoSeason.Tools;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GameManager;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;

namespace SanguoSeason.GamePanels
{
    public class SeasonChatPanel : Panel
    {
        #region 工作流程

        #region 声明

        /// <summary>
        /// Covers the whole SWidth by SHeight screen; Draw uses it for the dimmed backdrop and,
        /// while ViewFade is set, for a fully opaque cover.
        /// </summary>
        Rectangle fadeScreenDestination = new Rectangle(0, 0, SWidth, SHeight);

        string title = "春秋茶馆";

        /// <summary>
        /// 进入。
        /// </summary>
        private float entryTime;

        /// <summary>
        /// 退出。
        /// </summary>
        private float exitTime;

        /// <summary>
        /// 正在退出。
        /// </summary>
        private bool isExiting;

        /// <summary>
        /// 按钮。
        /// </summary>
        ButtonTexture btPre, btNext, btBack, btSubmit, btRefresh;

        /// <summary>
        /// 偏移位置。
        /// </summary>
        Vector2 backPos = new Vector2(200, 10);

        /// <summary>
        /// Shown instead of the list whenever the current page is empty; background tasks overwrite
        /// it with loading, empty or failure text.
        /// </summary>
        string message = "聊天信息联网加载中，请稍候....";

        /// <summary>
        /// Send progress or failure text drawn in red just above the input box; an empty value
        /// draws nothing.
        /// </summary>
        string status = "";

        /// <summary>
        /// Zero-based page on view. The page buttons keep it between 0 and pageMax, and ProcessPage
        /// reads it to pick which chats to keep.
        /// </summary>
        int pageIndex = 0;

        /// <summary>
        /// Highest page index, recomputed from zero by every ProcessPage call.
        /// </summary>
        int pageMax = 0;

        /// <summary>
        /// Text lines, not messages, that fit on one page, so a multi-line message uses several;
        /// set per resolution in the constructor.
        /// </summary>
        int CountPerPage = 0;

        /// <summary>
        /// True while a send is in progress; Update keeps the submit button disabled while it is
        /// set.
        /// </summary>
        bool isAddingChat = false;

        /// <summary>
        /// 消息。
        /// </summary>
        List<Chat> chatsPaged = new List<Chat>();

        /// <summary>
        /// Guards chatsPaged between the background tasks that rebuild it and Draw, which
        /// enumerates it on the game thread.
        /// </summary>
        private readonly object chatsPagedLock = new object();

        /// <summary>
        /// Red separator under the title; its width follows the layout chosen in the constructor.
        /// </summary>
        Rectangle recLine;

        /// <summary>
        /// X position of each row's time stamp, pushed further right on the wider layouts.
        /// </summary>
        int dateTimePosX = 0;

        /// <summary>
        /// 输入框。
        /// </summary>
        public TextBox tbSeason;



        /// <summary>
        /// 视图淡出。
        /// </summary>
        public bool ViewFade = false;
        #endregion

        #region 初始化
        /// <summary>
        /// 构造方法。
        /// </summary>
        public SeasonChatPanel()
        {
            // aoe is the panel's opacity; starting at 0 lets Update fade the panel in.
            aoe = 0;
            // The resolution string picks the layout once; any value not matched falls to the last
            // branch with its larger offsets.
            if (GameManager.Session.Resolution == "800*480")
            {
                backPos = new Vector2(79, 0);

                recLine = new Rectangle(2, 62, 780, 5);
                CountPerPage = 10;
                dateTimePosX = 716;
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                backPos = new Vector2(79, 0);

                recLine = new Rectangle(2, 62, 780, 5);
                CountPerPage = 12;
                dateTimePosX = 716;
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                backPos = new Vector2(79, 0);

                recLine = new Rectangle(2, 62, 940, 5);
                CountPerPage = 12;
                dateTimePosX = 856;
            }
            else
            {
                backPos = new Vector2(200, 10);
                
                recLine = new Rectangle(2, 62, 880, 5);
                CountPerPage = 12;
                dateTimePosX = 856;
            }

            tbSeason = new TextBox(TextBoxStyle.Big,
            "")
            {
                Position = new Vector2(12, 430),
                TextBoxMode = TextBoxMode.Chinese,
                tranAlpha = 0
            };

            btRefresh = new ButtonTexture(@"MainGame\Change", "Change", new Vector2(400, 438));
            btRefresh.OnButtonPress += (sender, e) =>
            {
                RefreshChats();
            };

            // An already loaded chat list is reused for paging; the server is asked only when none
            // is loaded yet.
            if (GameManager.ServerStatusManager.Current != null && GameManager.ServerStatusManager.Current.ChatList != null)
            {
                ProcessChatsPaged(false);
            }
            else
            {
                RefreshChats();
            }
            btSubmit = new ButtonTexture(@"Share\Submit", "Submit", new Vector2(306, 429));
            btSubmit.OnButtonPress += (sender, e) =>
            {
                // The send runs off the game thread, so status, isAddingChat and the text box are
                // written from the task while Update and Draw read them.
                new SeasonTask(() =>
                {
                    string nickName = GameManager.Session.NickName;
                    string value = tbSeason.Text;
                    Chat chat = null;
                    try
                    {
                        status = "发送中...";
                        isAddingChat = true;
                        chat = new Chat() { UserIdentity = SeasonTools.GetUserIdentity(), Content = value };
                        // Any non-blank reply counts as a failure; only a reply that is empty
                        // after removing line breaks and spaces counts as success.
                        var result = SeasonTools.AddToChats(chat).NullToString();
                        if (!string.IsNullOrEmpty(result.Replace("\r", "").Replace("\n", "").Trim()))
                        {
                            status = "发送失败，请检查网络等……";
                            // Leaving here skips the local insert below, so a failed message is
                            // not added to the list.
                            return;
                        }
                        else
                        {
                            tbSeason.Text = tbSeason.ViewText = "";
                            status = "";
                            isAddingChat = false;
                        }
                    }
                    catch
                    {
                        try
                        {
                            isAddingChat = false;
                            status = "发送失败！";
                            chat = null;
                        }
                        catch
                        {
                        }
                    }
                    // After a send, the message is inserted at the front of the local list so it
                    // shows without a reload. The catch clears the Chat object, so this is skipped
                    // after an exception.
                    if (GameManager.ServerStatusManager.Current.ChatList != null && chat != null)
                    {
                        var lastChat = GameManager.ServerStatusManager.Current.ChatList.LastOrDefault();
                        if (lastChat == null)
                        {
                            // RecordID is derived locally: 1 for an empty list, otherwise one past
                            // the RecordID of the list's last entry, so a last RecordID of 41
                            // gives 42.
                            chat.RecordID = 1;
                        }
                        else
                        {
                            chat.RecordID = lastChat.RecordID + 1;
                        }
                        chat.CreateTime = DateTime.Now;
                        GameManager.ServerStatusManager.Current.ChatList.Insert(0, chat);
                        lock (chatsPagedLock)
                        {
                            // Rebuilding under the lock replaces chatsPaged with the current page,
                            // which holds the new message only if it falls on that page.
                            ProcessPage(ref chatsPaged);
                        }
                    }
                }).Start();
            };

            
            btPre = new ButtonTexture(@"Share\LeftAndRight", "Left", backPos + new Vector2(372, 560));
            btPre.OnButtonPress += (sender, e) =>
            {
                // Page changes rebuild only the visible slice; the full list stays in
                // ServerStatusManager.Current.ChatList.
                if (pageIndex > 0)
                {
                    pageIndex--;
                    lock (chatsPagedLock)
                    {
                        ProcessPage(ref chatsPaged);
                    }
                }
            };
            btNext = new ButtonTexture(@"Share\LeftAndRight", "Right", backPos + new Vector2(612, 560));
            btNext.OnButtonPress += (sender, e) =>
            {
                if (pageIndex < pageMax)
                {
                    pageIndex++;
                    lock (chatsPagedLock)
                    {
                        ProcessPage(ref chatsPaged);
                    }
                }
            };
            btBack = new ButtonTexture(@"Share\Back", "Back", backPos + new Vector2(562, 560));
            btBack.OnButtonPress += (sender, e) =>
            {
                isExiting = true;
            };



            // Buttons are laid out right to left from btBack in 85-pixel steps plus gaps. For
            // 800*480, btBack lands at (731, 433), then btNext at X 636, btPre at 521, btRefresh
            // at 406 and btSubmit at 286.
            if (GameManager.Session.Resolution == "800*480")
            {
                btBack.Position = backPos + new Vector2(652, 433);
                btNext.Position = new Vector2(btBack.Position.X - 85 - 10, 433);
                btPre.Position = new Vector2(btBack.Position.X - 85 * 2 - 35 - 5, 433);
                btRefresh.Position = new Vector2(btBack.Position.X - 85 * 3 - 35 * 2, 436);
                btSubmit.Position = new Vector2(btBack.Position.X - 85 * 4 - 35 * 3, 428);
                tbSeason.Position = new Vector2(12, 430);
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                // wv shifts the whole button row and the text box down by 53 pixels for the taller
                // screens.
                Vector2 wv = new Vector2(0, 53);

                btBack.Position = backPos + new Vector2(514 + 78 + 60, 353 + 80) + wv;
                btNext.Position = new Vector2(btBack.Position.X - 85 - 10, 353 + 80) + wv;
                btPre.Position = new Vector2(btBack.Position.X - 85 * 2 - 35 - 5, 353 + 80) + wv;
                btRefresh.Position = new Vector2(btBack.Position.X - 85 * 3 - 35 * 2, 356 + 80) + wv;
                btSubmit.Position = new Vector2(btBack.Position.X - 85 * 4 - 35 * 3, 348 + 80) + wv;
                tbSeason.Position = new Vector2(12, 350 + 80) + wv;
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                Vector2 wv = new Vector2(0, 53);

                btBack.Position = backPos + new Vector2(798, 353 + 80) + wv;
                btNext.Position = new Vector2(btBack.Position.X - 85 - 10, 353 + 80) + wv;
                btPre.Position = new Vector2(btBack.Position.X - 85 * 2 - 35 - 5, 353 + 80) + wv;
                btRefresh.Position = new Vector2(btBack.Position.X - 85 * 3 - 35 * 2, 356 + 80) + wv;
                btSubmit.Position = new Vector2(btBack.Position.X - 85 * 4 - 35 * 3, 348 + 80) + wv;
                tbSeason.Position = new Vector2(12, 350 + 80) + wv;
            }
            else
            {
                // The fallback layout also shifts everything 80 pixels left, and the text box adds
                // 80 back to its X so it stays at X 12.
                Vector2 wv = new Vector2(-80, 85);

                btBack.Position = backPos + new Vector2(798, 345 + 80) + wv;
                btNext.Position = new Vector2(btBack.Position.X - 85 - 10, 353 + 80) + wv;
                btPre.Position = new Vector2(btBack.Position.X - 85 * 2 - 35 - 5, 353 + 80) + wv;
                btRefresh.Position = new Vector2(btBack.Position.X - 85 * 3 - 35 * 2, 356 + 80) + wv;
                btSubmit.Position = new Vector2(btBack.Position.X - 85 * 4 - 35 * 3, 348 + 80) + wv;
                tbSeason.Position = new Vector2(80 + 12, 350 + 80) + wv;
            }
        }

        /// <summary>
        /// Disables input and refresh, then on a background task asks the server for fresh status
        /// and hands the result to ProcessChatsPaged. On success both controls are enabled again;
        /// on failure only the refresh button is, and the error text goes into both message and
        /// Session.LoadChatsError.
        /// </summary>
        private void RefreshChats()
        {
            tbSeason.Enable = false;
            btRefresh.Enable = false;
            new SeasonTask(() =>
            {
                try
                {
                    // The stored error must be cleared first, because ProcessChatsPaged pages the
                    // list only while LoadChatsError is empty.
                    GameManager.Session.LoadChatsError = null;
                    message = "聊天信息联网加载中，请稍候....";
                    var err = GameManager.ServerStatusManager.RequestServer();
                    if (!string.IsNullOrEmpty(err))
                    {
                        // A non-empty error string from RequestServer is turned into an exception
                        // so the catch below reports it.
                        throw new Exception(err);
                    }
                    // Paging starts on its own task, so the controls are enabled again before the
                    // new page is ready.
                    ProcessChatsPaged(false);
                    btRefresh.Enable = true;
                    tbSeason.Enable = true;
                }
                catch (Exception)
                {
                    btRefresh.Enable = true;
                    message = GameManager.Session.LoadChatsError = "加载失败，请检查网络……";
                }
            }).Start();
        }

        /// <summary>
        /// Runs on a SeasonTask. It formats every message in place and then swaps in the new page
        /// under chatsPagedLock, because Draw reads the list under that same lock. If lastPage
        /// is true and the view is not already on the last page, it jumps to the last page.
        /// </summary>
        private void ProcessChatsPaged(bool lastPage)
        {
            new SeasonTask(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(GameManager.Session.LoadChatsError))
                    {
                        // A missing or empty list is replaced by an empty one, which lets the send
                        // path, which inserts only into a non-null list, add to it.
                        if (GameManager.ServerStatusManager.Current.ChatList == null || GameManager.ServerStatusManager.Current.ChatList.Count == 0)
                        {
                            GameManager.ServerStatusManager.Current.ChatList = new List<Chat>();
                            message = "当前聊天信息为空。";
                        }
                        else
                        {
                            // The last entry's time, converted with ToSeasonDateTime, is stored as
                            // the last chat time and persisted through Setting.Save.
                            GameManager.Setting.Current.LastChatTime = GameManager.ServerStatusManager.Current.ChatList.Last().CreateTime.ToSeasonDateTime();
                            GameManager.Setting.Save();
                            // Formatting writes back into the shared chat objects, so each call
                            // reformats the values already stored there.
                            foreach (var item in GameManager.ServerStatusManager.Current.ChatList)
                            {
                                item.UserIdentity.UserName = item.UserIdentity.UserName.WordsSubString(3, 2);
                                item.Content = item.Content.SplitLineString(21);
                            }
                            List<Chat> temp = null;
                            // The page is built into a local list outside the lock and only the
                            // assignment happens under it, so Draw does not wait on the build.
                            ProcessPage(ref temp);
                            lock (chatsPagedLock)
                            {
                                chatsPaged = temp;
                                // With lastPage, the view jumps to the final page and rebuilds it;
                                // pageMax was set by the build just above.
                                if (lastPage && pageIndex < pageMax)
                                {
                                    pageIndex = pageMax;
                                    ProcessPage(ref chatsPaged);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The stored error text decides between the timeout message and the
                        // general failure message.
                        if (GameManager.Session.LoadChatsError.Contains("超时"))
                        {
                            message = "聊天信息加载超时，请检查网络……";
                        }
                        else
                        {
                            message = "聊天信息加载失败，请检查网络……";
                        }
                    }
                }
                catch (Exception)
                {
                    GameManager.Session.LoadChatsError = "加载失败，请检查网络……";
                }
            }).Start();
        }

        /// <summary>
        /// Walks the whole chat list in order, summing each chat's line count into index, and
        /// starts a new page whenever the total reaches or passes CountPerPage; chats that fall on
        /// page pageIndex are collected into a new list assigned to temp. With CountPerPage 10 and
        /// chats of 4, 4, 3 and 2 lines, the totals run 4, 8, then 11, which overflows, so the
        /// third chat opens page 1 with total 3, then 5: page 0 holds the first two, page 1 the
        /// last two, and pageMax ends at 1.
        /// </summary>
        private void ProcessPage(ref List<Chat> temp)
        {
            temp = new List<Chat>();
            int index = 0;
            pageMax = 0;
            for (int i = 0; i < GameManager.ServerStatusManager.Current.ChatList.Count; i++)
            {
                Chat chat = GameManager.ServerStatusManager.Current.ChatList[i];
                // Lines counts the non-empty pieces between CRLF breaks, so an empty Content
                // counts as zero lines; Draw uses the same value to space rows.
                chat.Lines = chat.Content.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Length;
                index += chat.Lines;
                // An exact fill closes the page with this chat still on it.
                if (index == CountPerPage)
                {
                    index = 0;
                    if (pageMax == pageIndex)
                    {
                        AddToChatsPaged(chat, ref temp);
                    }
                    // No page is opened after the final chat, so an exactly full last page leaves
                    // no empty page behind it.
                    if (i < GameManager.ServerStatusManager.Current.ChatList.Count - 1)
                    {
                        pageMax++; 
                    }
                }
                else if (index > CountPerPage)
                {
                    // On overflow this chat moves to the next page and starts that page's count.
                    index = chat.Lines;
                    if (pageMax + 1 == pageIndex)
                    {
                        AddToChatsPaged(chat, ref temp);
                    }
                    pageMax++;
                }
                else
                {
                    if (pageMax == pageIndex)
                    {
                        AddToChatsPaged(chat, ref temp);
                    }
                }
            }
        }

        /// <summary>
        /// Appends to whichever list is passed in, either a local list or chatsPaged itself.
        /// </summary>
        private void AddToChatsPaged(Chat chat, ref List<Chat> temp)
        {
            temp.Add(chat);
        }

        #endregion

        #region 更新
        /// <summary>
        /// 更新数据。
        /// </summary>
        /// <param name="pos">坐标。</param>
        /// <param name="gameTime">游戏时间。</param>
        public override void Update(Vector2 pos, float gameTime)
        {
            // entryTime drives a one-second fade in: aoe follows it from 0 to 1 and then stays at
            // 1.
            entryTime += gameTime;
            if (entryTime < 1f)
            {
                this.aoe = entryTime;
            }
            else
            {
                this.aoe = 1f;
            }
            // While ViewFade is set, input, exit handling and button updates are all skipped.
            if (ViewFade)
            {
                return;
            }
            tbSeason.tranAlpha = this.aoe;
            // Once exiting, exitTime counts up to 0.5 and aoe = 1 - 2 * exitTime, so 0.25 seconds
            // in gives aoe 0.5 and 0.5 seconds gives 0.
            if (isExiting)
            {
                exitTime += gameTime;
                if (exitTime >= 0.5f)
                {
                    exitTime = 0.5f;
                    // The panel removes itself by clearing MainGameScreen's reference, but only
                    // when no city view is current; otherwise it stays at opacity 0.
                    if (CityViewScreen.Current == null)
                    {
                        MainGameScreen.Current.seasonChatPanel = null;
                    }
                }
                this.aoe = 1f - exitTime * 2;
                tbSeason.tranAlpha = this.aoe;
            }

            // The platform back key goes through the same handler as the Back button.
            if (GameManager.InputManager.IsBackPressed)
            {
                btBack.PressButton();
            }
            // The page arrows hide on the first and last page, matching the bounds their handlers
            // check.
            btPre.Visible = pageIndex > 0;
            btNext.Visible = pageIndex < pageMax;
            tbSeason.HandleInput(gameTime);
            tbSeason.Update(gameTime);
            btSubmit.Update();
            // Submit is enabled only with text entered and no send in progress.
            if (!string.IsNullOrEmpty(tbSeason.Text) && !isAddingChat)
            {
                btSubmit.Enable = true;
            }
            else
            {
                btSubmit.Enable = false;
            }
            btBack.Update();
            btPre.Update();
            btNext.Update();
            btRefresh.Update();
        }
        #endregion

        #region 绘制
        /// <summary>
        /// 绘制
        /// </summary>
        public override void Draw()
        {
            //背景
            CacheManager.Draw(@"Share\FadeScreen", fadeScreenDestination, Color.White * aoe * 0.7f);

            //标题
            CacheManager.Draw(@"Share\Chat", new Vector2(3, 1), new Rectangle(0, 0, 73, 67), Color.White * aoe);
            CacheManager.DrawString(CoreGame.Current.LightAncient, "春秋茶馆", new Vector2(80, 18), SeasonColor.ShadowYellow * aoe);

            CacheManager.Draw(@"MainGame\Line-Red", recLine, Color.White * aoe);

            //聊天信息
            lock (chatsPagedLock)
            {
                // The lock is held for the whole loop so a background rebuild cannot swap the list
                // mid-draw.
                if (chatsPaged == null || chatsPaged.Count == 0)
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, message, new Vector2(90, 118), SeasonColor.WhiteSilver * aoe);
                }
                else
                {
                    // Rows start at Y 84 and each advances 32 pixels per text line, so a 2-line
                    // message at 84 pushes the next row to 148.
                    int y = 32;
                    foreach (var item in chatsPaged)
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncient, item.UserIdentity.UserName.ExpandString(6), new Vector2(10, 52 + y), Color.Yellow * aoe);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, item.Content, new Vector2(105, 52 + y), SeasonColor.WhiteSilver * aoe);
                        // Messages from an earlier day show month and day; today's show hours and
                        // minutes.
                        CacheManager.DrawString(CoreGame.Current.LightAncient, item.CreateTime.ToSeasonDate() != DateTime.Now.ToSeasonDate() ? item.CreateTime.Value.ToString("MM-dd") : item.CreateTime.Value.ToString("HH:mm"), new Vector2(dateTimePosX, 52 + y), SeasonColor.WhiteSilver * aoe);
                        y += 32 * item.Lines;
                    }
                }
            }

            //输入框
            tbSeason.Draw();

            btSubmit.Draw(null, Color.White * aoe);
            btPre.Draw(null, Color.White * aoe);
            btNext.Draw(null, Color.White * aoe);
            btBack.Draw(null, Color.White * aoe);
            btRefresh.Draw(null, Color.White * aoe);

            //消息
            string temp = "";
            // Only status feeds this line, drawn in red at 0.8 scale 18 pixels above the input
            // box.
            if (!string.IsNullOrEmpty(status))
            {
                temp += status;
            }
            if (!string.IsNullOrEmpty(temp))
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, temp, tbSeason.Position - new Vector2(0, 18), Color.Red * aoe, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 1f);
            }
            //视图变更
            if (ViewFade)
            {
                // While ViewFade is set, an opaque cover is drawn over everything at full white,
                // whatever aoe is.
                CacheManager.Draw(@"Share\FadeScreen", fadeScreenDestination, Color.White);
            }
        }
        #endregion
        #endregion
    }
}
