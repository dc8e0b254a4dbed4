extern alias server;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using SeasonContracts;
using Xunit;

namespace SanguoSeason.Tests
{
    /// <summary>
    /// The front end and the campaign's chat and rank list, with the
    /// game's network client talking to the server stand-in.
    /// </summary>
    [Collection("Game")]
    public class FrontEndTests
    {
        readonly GameFixture game;

        public FrontEndTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>The start shows the splash; a tap skips the intro, the next one opens the main menu.</summary>
        [Fact]
        public void LaunchTapLeadsToMainMenu()
        {
            var menu = game.Home();
            Assert.True(game.Run(() => GameFixture.Field<ButtonTexture>(menu, "btNewGame").Visible));
            Assert.True(ServerStatusManager.Current.NewsBoardList.Count > 0);
        }

        static readonly byte[] Picture = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Content", "Textures", "MainMenu", "Yuan.png"));

        static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        string LastDeviceRequest()
        {
            return game.Run(() => SeasonBase.Current.DeviceRequests.LastOrDefault());
        }

        /// <summary>A tap on a popup's accept or cancel button once it takes taps.</summary>
        void Answer(PopUpPanel popup, bool accept)
        {
            game.Until(() => GameFixture.Field<float>(popup, "entryTime") >= 1f);
            var at = game.Run(() => GameFixture.Field<Vector2>(popup, "Position") + (accept ? popup.btAccept : popup.btCancel).Position + new Vector2(10, 10));
            game.Tap((int)at.X, (int)at.Y);
        }

        /// <summary>A tap on a text link of the top screen once the screen takes input.</summary>
        void Link(GameScreen screen, string name)
        {
            game.Until(() => screen.EntryTime > 0.6f);
            var at = game.Run(() => GameFixture.Field<LinkButton>(screen, name).Position + new Vector2(4, 4));
            game.Tap((int)at.X, (int)at.Y);
        }

        void Logout()
        {
            game.Run(() =>
            {
                Session.GameUser.ClearUserInfo();
                Session.GameUser.Credit = Session.GameUser.Products = "";
                SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true);
            });
        }

        /// <summary>An account made on the server through the client, as AccountGameScreen makes it.</summary>
        GameUser Register(string name, string contact, string password)
        {
            string status = "", warn = "";
            var identity = game.Run(() => SeasonTools.GetUserIdentity());
            identity.UserID = 0;
            identity.UserName = name;
            identity.Contact = contact;
            var user = SeasonTools.GameUserAction(new GameUser { Action = "Register", UserIdentity = identity, PassWord = password }, ref status, ref warn);
            Assert.Equal("Success", status);
            return user;
        }

        server::SeasonContracts.GameUser ServerUser(string name)
        {
            return game.Server.State.Users.FirstOrDefault(us => us.UserIdentity.UserName == name);
        }

        /// <summary>The account screen from the main menu's avatar, its answer awaited after a confirm.</summary>
        AccountGameScreen OpenAccount()
        {
            var menu = game.Home();
            game.Press(GameFixture.Field<object>(menu, "accountPanel"), "btAvatarRound");
            var screen = game.Screen<AccountGameScreen>();
            game.Until(() => screen.EntryTime > 0.6f);
            return screen;
        }

        string Confirm(AccountGameScreen screen, params (string box, string text)[] fields)
        {
            game.Run(() => { foreach (var f in fields) GameFixture.Field<TextBox>(screen, f.box).Text = f.text; });
            game.Press(screen, "btConfirm");
            game.Until(() => GameFixture.Field<ButtonTexture>(screen, "btConfirm").Enable && GameFixture.Field<string>(screen, "message") != "信息调取中，请稍候……");
            return game.Run(() => GameFixture.Field<string>(screen, "message"));
        }

        string View(AccountGameScreen screen)
        {
            return game.Run(() => GameFixture.Field<object>(screen, "AccountViewType").ToString());
        }

        /// <summary>
        /// The automatic login: the stored account is logged in again and takes the server's
        /// silver; with a password the server no longer takes, the stored user stays as it was.
        /// </summary>
        [Fact]
        public void AutoLoginTakesServerAccount()
        {
            string name = Unique("auto");
            var user = Register(name, name + "@mail", "pw");
            try
            {
                game.Run(() => GameUserManager.SaveGameUser(user));
                ServerUser(name).Credit = "30";
                game.Run(() => GameUserManager.AutoLogin());
                Assert.Equal("30", game.Run(() => InAppPaymentBase.Current.GetCredit()));

                ServerUser(name).PassWord = "changed";
                ServerUser(name).Credit = "40";
                game.Run(() => GameUserManager.AutoLogin());
                Assert.Equal("30", game.Run(() => InAppPaymentBase.Current.GetCredit()));
                Assert.Equal(name, game.Run(() => Session.NickName));
            }
            finally
            {
                Logout();
            }
        }

        /// <summary>
        /// The notice shows only when the server's newest version is above the game's (not equal,
        /// not older); accepting it opens the store, and it shows once.
        /// </summary>
        [Fact]
        public void NewVersionNoticeOnlyForNewerServerVersion()
        {
            var menu = game.Home();
            var board = game.Server.State.NewsBoardList[0];
            string version = board.Version;
            try
            {
                foreach (var (server, newer) in new[] { ("1.0.0", false), ("0.9.9", false), ("1.0.1", true) })
                {
                    board.Version = server;
                    Assert.Equal("", game.Run(() => ServerStatusManager.RequestServer()));
                    Assert.Equal(newer, ServerStatusManager.HasNewVer);
                }
                game.Until(() => menu.PopUpPanel != null);
                Assert.False(ServerStatusManager.HasNewVer);
                Assert.Contains("1.0.1", string.Join("", GameFixture.Field<string[]>(menu.PopUpPanel, "Message")));
                Answer(menu.PopUpPanel, true);
                game.Until(() => menu.PopUpPanel == null);
                Assert.Equal("OpenMarket 林苑乐", LastDeviceRequest());
            }
            finally
            {
                board.Version = version;
                game.Run(() => ServerStatusManager.RequestServer());
            }
        }

        /// <summary>The About screen shows the introduction; its site link stays hidden on the desktop.</summary>
        [Fact]
        public void AboutShowsIntroduction()
        {
            var menu = game.Home();
            game.Press(menu, "btAbout");
            var about = game.Screen<AboutGameScreen>();
            Assert.Same(about, game.Top);
            Assert.Contains("英雄模式与战役模式", game.Run(() => GameFixture.Field<TextPanel>(about, "textPanel").Text));
            Assert.False(game.Run(() => GameFixture.Field<ButtonTexture>(about, "btHome").Visible));
        }

        /// <summary>The review button asks first; "以后再说" opens nothing, "前往评分" the store's review page.</summary>
        [Fact]
        public void ReviewAsksBeforeOpeningTheStore()
        {
            var menu = game.Home();
            var review = game.Run(() => GameFixture.Field<object>(menu, "reviewPanel"));
            int asked = game.Run(() => SeasonBase.Current.DeviceRequests.Count);
            game.Press(review, "btReview");
            Answer(menu.PopUpPanel, false);
            game.Until(() => menu.PopUpPanel == null);
            Assert.Equal(asked, game.Run(() => SeasonBase.Current.DeviceRequests.Count));
            game.Press(review, "btReview");
            Answer(menu.PopUpPanel, true);
            game.Until(() => menu.PopUpPanel == null);
            Assert.Equal("OpenReview galnenix", LastDeviceRequest());
        }

        /// <summary>
        /// The news screen shows the server's board line by line, each line within the panel;
        /// "刷新公告" fetches it again. A board that differs from the one kept in the settings counts
        /// as changed; with the server down the request answers "Failed" and leaves an empty status.
        /// </summary>
        [Fact]
        public void NewsShowsServerBoardAndRefreshes()
        {
            var menu = game.Home();
            var board = game.Server.State.NewsBoardList[0];
            string detail = board.Detail, site = WebTools.WebSite;
            try
            {
                game.Run(() => Setting.Current.NewsBoard = new NewsBoard { Version = board.Version, Detail = "旧告示" });
                game.Run(() => ServerStatusManager.RequestServer());
                Assert.True(ServerStatusManager.NewsChanged);

                game.Press(GameFixture.Field<object>(menu, "newsPanel"), "btNews");
                var news = game.Screen<NewsGameScreen>();
                Assert.False(ServerStatusManager.NewsChanged);
                var texts = game.Run(() => GameFixture.Field<TextPanel>(news, "textPanel").Texts);
                Assert.Equal(ServerStatusManager.GetNewsBoard(false).Split("\r\n"), texts);
                Assert.All(texts, line => Assert.True(line.Length * 25 <= 650, line));

                board.Detail = "第一行\r\n第二行";
                game.Until(() => news.EntryTime > 0.6f);
                game.Press(news, "btRefresh");
                game.Until(() => GameFixture.Field<TextPanel>(news, "textPanel").Texts.Contains("第二行"));

                WebTools.WebSite = "http://127.0.0.1:1";
                Assert.Equal("Failed", game.Run(() => ServerStatusManager.RequestServer()));
                Assert.Equal("Failed", Session.LoadRequestServerError);
                Assert.NotNull(ServerStatusManager.Current.GamerRankInfo);
                Assert.Equal("", game.Run(() => ServerStatusManager.GetNewsBoard(false)));
            }
            finally
            {
                WebTools.WebSite = site;
                board.Detail = detail;
                game.Run(() => ServerStatusManager.RequestServer());
            }
        }

        /// <summary>
        /// Buying a pack in the shop answers unpaid and the pack stays locked; "刷新列表" restores
        /// nothing from the store. A pack the test
        /// itself adds shows as opened and its buy button only closes the panel.
        /// </summary>
        [Fact]
        public void ShopPurchaseAnswersUnpaidAndGateStaysClosed()
        {
            var menu = game.Home();
            string products = game.Run(() => Session.GameUser.Products);
            try
            {
                game.Press(menu, "btTea");
                var shop = game.Screen<SeasonGameScreen>();
                var pack = game.Run(() => GameFixture.Field<List<ButtonTexture>>(shop, "btPayList").First(bt => bt.ID == "HeroLiuBei"));
                game.Until(() => pack.Enable);
                game.Run(() => pack.PressButton());
                var panel = game.Run(() => GameFixture.Field<GamePayPanel>(shop, "GamePayPanel"));
                game.Press(panel, "btBuy");
                game.Until(() => GameFixture.Field<string>(panel, "message") == "购买未完成，商店未收到付款。");
                Assert.False(game.Run(() => InAppPaymentBase.Current.ContainProduct("HeroLiuBei")));
                game.Press(panel, "btCloseView");
                Assert.True(game.Run(() => pack.Visible));

                Assert.Equal("加载中..", game.Run(() => { GameFixture.Field<ButtonTexture>(shop, "btRefresh").PressButton(); return pack.ViewText; }));
                game.Until(() => pack.Enable && InAppPaymentBase.pricesLoaded);
                Assert.False(game.Run(() => InAppPaymentBase.Current.ContainProduct("HeroLiuBei")));
                game.Run(() => pack.PressButton());
                panel = game.Run(() => GameFixture.Field<GamePayPanel>(shop, "GamePayPanel"));

                game.Run(() => InAppPaymentBase.Current.AddProduct("HeroLiuBei"));
                game.Press(panel, "btBuy");
                Assert.Null(game.Run(() => GameFixture.Field<GamePayPanel>(shop, "GamePayPanel")));
                Assert.False(game.Run(() => pack.Visible));
            }
            finally
            {
                game.Run(() =>
                {
                    Session.GameUser.Products = products;
                    SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true);
                });
            }
        }

        /// <summary>
        /// "刷新" fetches the account's silver from the server; "管理" leads from the account
        /// screen to the shop and on to the amounts and ways to pay, which open the pay page for
        /// this account, its password escaped in the link.
        /// </summary>
        [Fact]
        public void SilverRefreshAndTopUpRoute()
        {
            string name = Unique("silver");
            var user = Register(name, name + "@mail", "p&w");
            game.Run(() => GameUserManager.SaveGameUser(user));
            try
            {
                var account = OpenAccount();
                Assert.Equal("0", game.Run(() => InAppPaymentBase.Current.GetCredit()));
                ServerUser(name).Credit = "120";
                game.Press(account.silverPanel, "btRefresh");
                game.Until(() => !SeasonTools.isProcessing && InAppPaymentBase.Current.GetCredit() == "120");

                game.Press(account.silverPanel, "btSilver");
                var shop = game.Screen<SeasonGameScreen>();
                Assert.Same(shop, game.Top);
                game.Press(shop.silverPanel, "btSilver");
                var amounts = game.Run(() => shop.moneyPanel);
                game.Until(() => GameFixture.Field<List<ButtonTexture>>(amounts, "btBannerList").Count == 2);
                game.Run(() => GameFixture.Field<List<ButtonTexture>>(amounts, "btBannerList")[0].PressButton());
                var ways = game.Run(() => amounts.selectBannerPanel);
                game.Frames(1);
                game.Run(() => GameFixture.Field<List<ButtonTexture>>(ways, "btBannerList").Single().PressButton());
                Assert.Equal("OpenLink " + WebTools.WebSiteView + "/Pay.aspx?platform=Desktop&pay=WebPay&u=" + user.UserIdentity.UserID + "&au=p%26w&payid=Silver600&type=WebPay", LastDeviceRequest());
                Assert.Equal("120", ServerUser(name).Credit);
            }
            finally
            {
                Logout();
            }
        }

        /// <summary>
        /// Registering through the account screen, with an empty name refused on the spot and
        /// a taken name refused by the server; the new account starts with no silver and no packs.
        /// Editing the profile and uploading an avatar reach the server.
        /// </summary>
        [Fact]
        public void RegisterRefusesTakenNameThenEditsProfile()
        {
            Logout();
            string name = Unique("reg");
            var screen = OpenAccount();
            Link(screen, "lbAction");
            Assert.Equal("Register", View(screen));
            try
            {
                Assert.Equal("英雄，请报上尊姓大名！", Confirm(screen, ("tbRegUser", " "), ("tbRegContact", "c"), ("tbRegPass", "p")));
                Assert.Equal("恭喜，注册成功！", Confirm(screen, ("tbRegUser", name), ("tbRegContact", name + "@mail"), ("tbRegPass", "pw")));
                Assert.Equal("Info", View(screen));
                var user = ServerUser(name);
                Assert.Equal(new[] { "0", "", "pw" }, new[] { user.Credit, user.Products, user.PassWord });
                Assert.Equal(user.UserIdentity.UserID, game.Run(() => Session.GameUser.UserIdentity.UserID));

                game.Press(screen, "btConfirm");
                Assert.Equal("Modify", View(screen));
                Assert.Equal("恭喜，更新成功！", Confirm(screen, ("tbModifyDesc", "桃园结义")));
                Assert.Equal("桃园结义", ServerUser(name).Description);

                string avatar = "Avatar-" + user.UserIdentity.UserID + ".png";
                game.Run(() => SeasonBase.Current.SaveUserFile(avatar, Picture));
                game.Run(() => screen.ProcessChangeAvatar("", avatar, Picture));
                game.Until(() => GameFixture.Field<string>(screen, "message") == "恭喜，上传成功！");
                Assert.Equal(avatar, ServerUser(name).Avatar);
                Assert.Equal(Picture, File.ReadAllBytes(Path.Combine(game.UserDir, "server", "Docs", "Images", "Avatar", avatar)));

                Link(screen, "lbAction");
                Assert.Equal("Login", View(screen));
                Link(screen, "lbAction");
                Assert.Equal("该名称已存在，请换一个！", Confirm(screen, ("tbRegUser", name.ToUpper()), ("tbRegContact", "other@mail"), ("tbRegPass", "pw")));
                Assert.Single(game.Server.State.Users, us => us.UserIdentity.UserName.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
            finally
            {
                Logout();
            }
        }

        /// <summary>
        /// A wrong password is refused (and the box cleared), the right one logs in and fetches
        /// the avatar; changing the password needs the current one; logging out clears the stored
        /// user; a forgotten password is reset with the account's contact.
        /// </summary>
        [Fact]
        public void LoginChangePasswordLogoutAndReset()
        {
            Logout();
            string name = Unique("log"), avatar = Unique("Avatar-") + ".png";
            var user = Register(name, name + "@mail", "pw1");
            ServerUser(name).Avatar = avatar;
            Directory.CreateDirectory(Path.Combine(game.UserDir, "server", "Docs", "Images", "Avatar"));
            File.WriteAllBytes(Path.Combine(game.UserDir, "server", "Docs", "Images", "Avatar", avatar), Picture);
            var screen = OpenAccount();
            try
            {
                Assert.Equal("Login", View(screen));
                Assert.Equal("登陆失败，请检查用户名与密码！", Confirm(screen, ("tbLoginUser", name), ("tbLoginPass", "bad")));
                Assert.Equal("", game.Run(() => GameFixture.Field<TextBox>(screen, "tbLoginPass").Text));
                Assert.Equal("恭喜，登陆成功！", Confirm(screen, ("tbLoginUser", name), ("tbLoginPass", "pw1")));
                game.Until(() => SeasonBase.Current.UserFileExist(avatar)[0]);

                game.Press(screen, "btConfirm");
                Link(screen, "lbAction");
                Assert.Equal("ChangePass", View(screen));
                Assert.StartsWith("修改失败：", Confirm(screen, ("tbChangePass1", "bad"), ("tbChangePass2", "pw2")));
                Assert.Equal("恭喜，修改成功！", Confirm(screen, ("tbChangePass1", "pw1"), ("tbChangePass2", "pw2")));
                Assert.Equal("pw2", ServerUser(name).PassWord);

                Confirm(screen);
                Assert.Equal("Info", View(screen));
                Link(screen, "lbAction");
                Assert.Equal("Login", View(screen));
                Assert.False(game.Run(() => Session.GameUser.HasUserInfo(true)));
                Assert.DoesNotContain("pw2", File.ReadAllText(Path.Combine(game.UserDir, "GameUser.jso")));

                Link(screen, "lbLoginResetPass");
                Assert.Equal("ResetPass", View(screen));
                Assert.StartsWith("重置失败：", Confirm(screen, ("tbResetUser", name), ("tbResetContact", "wrong@mail"), ("tbResetPass", "pw3")));
                Assert.Equal("恭喜，重置成功！", Confirm(screen, ("tbResetUser", name), ("tbResetContact", name + "@mail"), ("tbResetPass", "pw3")));
                Assert.Equal("pw3", ServerUser(name).PassWord);
                Assert.Equal(user.UserIdentity.UserID, game.Run(() => Session.GameUser.UserIdentity.UserID));
            }
            finally
            {
                Logout();
            }
        }

        /// <summary>Act 1 of the hero campaign, started from the main menu as a player does.</summary>
        void StartHero()
        {
            var menu = game.Home();
            game.Press(menu, "btNewGame");
            game.Press(game.Screen<NewGameScreen>(), "btHero");
            var hero = game.Screen<HeroGameScreen>();
            game.Run(() => GameFixture.Field<List<ButtonTexture>>(hero, "btActs")[0].PressButton());
            game.Press(hero, "btStart");
            game.Until(() => MainGameScreen.Current != null && ControlPanel.Current != null
                && !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen), 1500);
        }

        void ExitGame()
        {
            game.Run(() => ActionManager.ExitGame());
            game.Until(() => !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen), 1500);
            game.Home();
        }

        /// <summary>
        /// A line sent from the chat panel without an account shows at once under
        /// an empty name and reaches the server; it shows after "刷新" too, and the time of the
        /// newest line is kept; the server refuses an empty line.
        /// </summary>
        [Fact]
        public void ChatLineReachesServerAndShows()
        {
            var user = game.Run(() => Session.GameUser);
            StartHero();
            try
            {
                game.Run(() => { Session.GameUser = new GameUser(); Session.GameUser.UserIdentity = SeasonTools.GetUserIdentity(); });
                game.Press(game.Run(() => ControlPanel.Current), "btChat");
                var chat = game.Run(() => MainGameScreen.Current.seasonChatPanel);
                Assert.NotNull(chat);
                game.Until(() => ServerStatusManager.Current.ChatList != null);
                string line = Unique("chat");
                game.Run(() => GameFixture.Field<TextBox>(chat, "tbSeason").Text = line);
                game.Press(chat, "btSubmit");
                game.Until(() => GameFixture.Field<string>(chat, "status") == "" && game.Server.State.Chats.Any(ch => ch.Content == line));
                game.Until(() => GameFixture.Field<List<Chat>>(chat, "chatsPaged").Any(ch => ch.Content == line));
                Assert.Equal("", game.Run(() => ServerStatusManager.Current.ChatList[0].UserIdentity.UserName));
                game.Frames(5);

                game.Press(chat, "btRefresh");
                game.Until(() => Setting.Current.LastChatTime == ServerStatusManager.Current.ChatList.Last().CreateTime.ToSeasonDateTime());
                Assert.Contains(game.Run(() => GameFixture.Field<List<Chat>>(chat, "chatsPaged")), ch => ch.Content == line);

                Assert.NotEqual("", SeasonTools.AddToChats(new Chat { UserIdentity = game.Run(() => SeasonTools.GetUserIdentity()), Content = " " }));
            }
            finally
            {
                game.Run(() => Session.GameUser = user);
                ExitGame();
            }
        }

        /// <summary>
        /// The rank list puts the player's own result among the server's; "确定退出" keeps the
        /// score, writes the rank to the server (listed in the next status) and ends the campaign.
        /// </summary>
        [Fact]
        public void RankListQuitWritesRankAndEndsCampaign()
        {
            string name = Unique("rank");
            var user = Register(name, name + "@mail", "pw");
            game.Run(() => GameUserManager.SaveGameUser(user));
            StartHero();
            try
            {
                game.Press(game.Run(() => ControlPanel.Current), "btMenuScroll");
                game.Press(game.Screen<GameMenuScreen>(), "btExit");
                var ranks = game.Screen<GamerRankScreen>();
                var own = game.Run(() => GameFixture.Field<GamerRank>(ranks, "gamerRank"));
                Assert.Equal(new[] { "Hero", "Liu Bei", name }, new[] { own.GameType, own.HeroEnglish, own.UserIdentity.UserName });
                Assert.Contains(own, game.Run(() => GameFixture.Field<List<GamerRank>>(ranks, "heroRanks")));
                Assert.True(game.Run(() => GameFixture.Field<int>(ranks, "currentIndex")) >= 0);

                game.Press(ranks, "btExit");
                game.Until(() => game.Server.State.Ranks.Any(ra => ra.UserIdentity.UserName == name));
                Assert.Null(game.Screen<MainGameScreen>());
                Assert.Equal(own.UserScore.ToString(), game.Run(() => Session.GameUser.Score));
                game.Run(() => ServerStatusManager.RequestServer());
                Assert.Contains(ServerStatusManager.Current.GamerRankInfo.HeroRanks, ra => ra.UserIdentity.UserName == name && ra.Chapter == own.Chapter);
            }
            finally
            {
                Logout();
                if (game.Screen<MainGameScreen>() != null)
                    ExitGame();
                game.Home();
            }
        }
    }
}
