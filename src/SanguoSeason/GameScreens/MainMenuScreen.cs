/*
 * Runs the title and main menu screen as a timed state machine: Update moves nowType through intro
 * stages (Prepare, Entry, Title1, Title2, Ready, Slide, Start) into Select, and Draw renders what
 * the current stage shows. startTime counts seconds in the current stage, and alpha and alphaColor
 * carry the fade level; Update writes all three and Draw reads them. LoadContent builds the menu
 * buttons and panels, then calls SetPosition to lay them out from the Session.Resolution string,
 * so SetPosition needs them to exist first. In Select, button presses push other screens onto the
 * ScreenManager, and a one-time new-version popup can take over input.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using SeasonContracts;
namespace SanguoSeason.GameScreens
{
    class MainMenuScreen : GameScreen
    {
        /// <summary>
        /// Starting values only: each of the four resolution branches in SetPosition overwrites
        /// these, and the Slide stage animates posSeasonMain.X.
        /// </summary>
        private Vector2 posSeasonTitle = new Vector2(205, 22);
        private Vector2 posSeasonMain = new Vector2(260, 118);
        private Vector2 posEntryLoad = new Vector2(230, 245); //初加载文字
        private Vector2 posEntryLoad2 = new Vector2(228, 440);
        private Vector2 posTapStart = new Vector2(285, 435);

        private Vector2 posLoading = new Vector2(0, 82);
        private Vector2 posWhiteBoard = new Vector2(0, 94);

        /// <summary>
        /// Static, but SetPosition resets it on every call before building vecs, so a previous
        /// layout does not leak into the next.
        /// </summary>
        private static Vector2 startPos = new Vector2(350, 160);

        Rectangle rec1 = new Rectangle(200, 200, 126, 92);

        /// <summary>
        /// Seconds spent in the current stage. Most timed transitions reset it to 0, but a tap that
        /// skips to Ready does not.
        /// </summary>
        float startTime = 0;
        /// <summary>
        /// Delay in seconds between successive buttons fading in during Start. Button i starts its
        /// fade at perMenu * i.
        /// </summary>
        private float perMenu = 0.15f;

        /// <summary>
        /// SetPosition fills this with six slots spaced by a fixed step from startPos. The five
        /// menu buttons take slots 0 to 4.
        /// </summary>
        Vector2[] vecs; //菜单的位置，从startPos开始 
        /// <summary>
        /// Scale for the white board texture in Start and Select, chosen per resolution in
        /// SetPosition.
        /// </summary>
        Vector2 whiteScale;
        /// <summary>
        /// Holds the five menu buttons in press order. That order also sets the stagger of their
        /// fade-in.
        /// </summary>
        private List<ButtonTexture> btList;
        //六按钮
        private ButtonTexture btNewGame;
        private ButtonTexture btLoadGame;
        private ButtonTexture btGeneral;
        private ButtonTexture btConfig;
        private ButtonTexture btAbout;

        /// <summary>
        /// Kept out of btList, so it is not faded with the menu buttons. It is only updated and
        /// drawn in Select, where it takes the screen-wide alphaColor.
        /// </summary>
        private ButtonTexture btTea;
        private Vector2 vecBottom;

        private string wordEntry = "进入传统中国，海天云阔之盛境";
        private string readyMsg = "  游戏加载中，请稍候....";
        private string wordTapStart = "    点击以开始游戏吧";
        private string wordTitle = "三国春秋传";

        /// <summary>
        /// Current stage of the intro-to-menu sequence. Update switches on it to advance timers,
        /// and Draw switches on it to pick what to render.
        /// </summary>
        private NowType nowType;
        /// <summary>
        /// While this is non-null, Update feeds input only to the panel and returns, and Draw
        /// renders it last so it sits above everything.
        /// </summary>
        public PopUpPanel PopUpPanel;
        /// <summary>
        /// Tap prompt. SetPosition places it at posEntryLoad2, and the Start stage replaces its
        /// text with wordEntry.
        /// </summary>
        public AlphaTexture atStart;

        /// <summary>
        /// Makes LoadContent hide the menu buttons only on its first run for this instance, so the
        /// Start stage can fade them in.
        /// </summary>
        private bool firstLoad = true;
        /// <summary>
        /// Quote body and source shown at the bottom in the 1024*768 layout. Only that branch of
        /// SetPosition fills them, so other layouts leave them empty.
        /// </summary>
        private string mes = "";
        private string author = "";
        /// <summary>
        /// Fade level of that quote. Start raises it after 0.5 s, and Select pins it to 1.
        /// </summary>
        private float mesAlpha = 0;
        private AccountPanel accountPanel;
        private NewsPanel newsPanel;
        private ReviewPanel reviewPanel;
        /// <summary>
        /// Extra horizontal step per button index, used only by the 1024*768 layout. It stays zero
        /// except on iOS.
        /// </summary>
        private Vector2 extPlatformPos = Vector2.Zero;

        /// <summary>
        /// Returns the first MainMenuScreen in the manager's screen list. It returns null if the
        /// manager or its list is missing, or if no such screen is present.
        /// </summary>
        public static MainMenuScreen Current
        {
            get
            {
                if (CoreGame.Current.ScreenManager != null && CoreGame.Current.ScreenManager.Screens != null)
                    return
                        CoreGame.Current.ScreenManager.Screens.FirstOrDefault(
                            sc => sc is MainMenuScreen) as MainMenuScreen;
                return null;
            }
        }

        public MainMenuScreen()
            : base()
        {
        }
        public override void LoadContent()
        {
            // On iOS each 1024*768 button moves right by 15 times its index. For example, About
            // (index 4) moves an extra 60 px.
            if (Season.PlatForm == PlatForm.iOS)
            {
                extPlatformPos = new Vector2(15, 0);
            }
            atStart = new AlphaTexture(wordTapStart);

            btList = new List<ButtonTexture>();
            btNewGame = new ButtonTexture("MainMenu\\MainMenu", "NewGame");
            // Each menu handler pushes its target screen and zeroes EnableTime. Select only
            // forwards input again once EnableTime exceeds 0.2, so a held press does not
            // retrigger.
            btNewGame.OnButtonPress += (sender, e) =>
            {
                ScreenManager.AddScreen(new NewGameScreen());
                EnableTime = 0;
            };
            btList.Add(btNewGame);
            btLoadGame = new ButtonTexture("MainMenu\\MainMenu", "LoadGame");
            btLoadGame.OnButtonPress += (sender, e) =>
            {
                ScreenManager.AddScreen(new SaveGameScreen(SaveLoadScreenMode.Load));
                EnableTime = 0;
            };
            btList.Add(btLoadGame);
            btGeneral = new ButtonTexture("MainMenu\\MainMenu", "General");
            btGeneral.OnButtonPress += (sender, e) =>
            {
                ScreenManager.AddScreen(new GeneralGameScreen(""));
                EnableTime = 0;
            };
            btList.Add(btGeneral);
            btConfig = new ButtonTexture("MainMenu\\MainMenu", "Config");
            btConfig.OnButtonPress += (sender, e) =>
            {
                ScreenManager.AddScreen(new SettingScreen());
                EnableTime = 0;
            };
            btList.Add(btConfig);
            btAbout = new ButtonTexture("MainMenu\\MainMenu", "About");
            btAbout.OnButtonPress += (sender, e) =>
            {
                ScreenManager.AddScreen(new AboutGameScreen());
                EnableTime = 0;
            };
            btList.Add(btAbout);

            reviewPanel = new ReviewPanel();
            newsPanel = new NewsPanel();

            string str = "Shop";
            // The asset name and key are built as "Season" + str, which gives
            // "MainMenu\\SeasonShop" and "SeasonShop". Its position here matches the 800*480
            // layout until SetPosition runs.
            btTea = new ButtonTexture("MainMenu\\Season" + str, "Season" + str, new Vector2(638, 428))
            { Visible = true, Enable = true };
            btTea.OnButtonPress += (sender, e) =>
            {
                ScreenManager.AddScreen(new SeasonGameScreen());
                EnableTime = 0;
            };
            accountPanel = new AccountPanel();
            // Alpha 0 hides the buttons until the Start stage ramps each one to 1.
            if (firstLoad)
            {
                btList.ForEach(bt => bt.Alpha = 0);
                firstLoad = false;
            }

            // Must follow construction of every button and panel above, because SetPosition
            // assigns their positions and calls their own SetPosition.
            SetPosition();
            base.LoadContent();


        }
        public override void SetPosition()
        {
            // Horizontal step between button slots. The resolution branches below replace it
            // before use.
            Vector2 space = new Vector2(87, 0);
            startPos = new Vector2(350, 160);
            // 800*480 places buttons 87 px apart on y 160: NewGame at x 350, then 437, 524, 611,
            // and About at 698.
            if (GameManager.Session.Resolution == "800*480")
            {
                int intDel = 0;
                space = new Vector2(87 + intDel, 0);
                vecs = new Vector2[] { startPos, startPos + space, startPos + space * 2,
                startPos + space * 3, startPos + space * 4, startPos + space * 5 };
                vecBottom = new Vector2(0, 422);
                posWhiteBoard = new Vector2(0, 94);
                posEntryLoad = new Vector2(230, 245);
                posEntryLoad2 = new Vector2(228, 440);
                btTea.Position = new Vector2(638, 428);
                posSeasonTitle = new Vector2(205, 22);
                whiteScale = new Vector2(1, 1);
                posSeasonMain = new Vector2(260, 118);

                btNewGame.Position = vecs[0];
                btLoadGame.Position = vecs[1];
                btGeneral.Position = vecs[2];
                btConfig.Position = vecs[3];
                btAbout.Position = vecs[4];
                // Once the menu is showing, a re-layout keeps the main image at its slid-left spot
                // instead of resetting it to the centre.
                if (nowType == NowType.Select)
                {
                    posSeasonMain = new Vector2(32, 118);
                }

            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                // 960*640 reuses the 800*480 numbers but pushes the bottom bar, prompt and shop
                // button down 53 px, and the main image and buttons down 10 px.
                startPos = new Vector2(370, 165);
                int intDel = 0;
                space = new Vector2(87 + intDel, 0);
                vecs = new Vector2[] { startPos, startPos + space, startPos + space * 2,
                startPos + space * 3, startPos + space * 4, startPos + space * 5 };
                Vector2 ext = new Vector2(0, 53);
                vecBottom = new Vector2(0, 422) + ext;
                posWhiteBoard = new Vector2(0, 94);
                posEntryLoad = new Vector2(230, 245);
                posEntryLoad2 = new Vector2(228, 440) + ext;
                btTea.Position = new Vector2(638, 428) + ext;
                posSeasonTitle = new Vector2(205, 22);
                whiteScale = new Vector2(1, 1.15f);
                posSeasonMain = new Vector2(260, 118) + new Vector2(0, 10);

                btNewGame.Position = vecs[0] + new Vector2(0, 10);
                btLoadGame.Position = vecs[1] + new Vector2(0, 10);
                btGeneral.Position = vecs[2] + new Vector2(0, 10);
                btConfig.Position = vecs[3] + new Vector2(0, 10);
                btAbout.Position = vecs[4] + new Vector2(0, 10);
                if (nowType == NowType.Select)
                {
                    posSeasonMain = new Vector2(32, 118);
                }
            }

            else if (GameManager.Session.Resolution == "1136*640")
            {
                // 1136*640 uses a 95 px step from x 380, plus 50 px right and 20 px down. NewGame
                // lands at (430, 180) and About at (810, 180).
                startPos = new Vector2(380, 160);
                int intDel = 10;
                space = new Vector2(85 + intDel, 0);
                vecs = new Vector2[] { startPos, startPos + space, startPos + space * 2, startPos + space * 3, startPos + space * 4, startPos + space * 5 };
                Vector2 ext = new Vector2(0, 53);
                Vector2 ext2 = new Vector2(50, 0);
                Vector2 ext3 = new Vector2(146, 0);
                vecBottom = new Vector2(0, 422) + ext;
                posWhiteBoard = new Vector2(0, 94);
                posEntryLoad = new Vector2(230, 245);
                posEntryLoad2 = new Vector2(232, 440) + ext + ext2;
                btTea.Position = new Vector2(638, 428) + ext + ext3;
                posSeasonTitle = new Vector2(205, 22) + ext2;
                whiteScale = new Vector2(1.1833333f, 1.15f);
                posSeasonMain = new Vector2(260, 118) + new Vector2(0, 10) + ext2;

                btNewGame.Position = vecs[0] + new Vector2(0, 20) + ext2;
                btLoadGame.Position = vecs[1] + new Vector2(0, 20) + ext2;
                btGeneral.Position = vecs[2] + new Vector2(0, 20) + ext2;
                btConfig.Position = vecs[3] + new Vector2(0, 20) + ext2;
                btAbout.Position = vecs[4] + new Vector2(0, 20) + ext2;
                if (nowType == NowType.Select)
                {
                    posSeasonMain = new Vector2(32, 118);
                }
            }

            else if (GameManager.Session.Resolution == "1024*768")
            {
                // 1024*768 uses an 82 px step, plus an offset that grows by 10 px per button.
                // NewGame lands at (490, 220) and About at (858, 220), or 918 on iOS.
                startPos = new Vector2(350, 160);
                int intDel = 0;
                space = new Vector2(82 + intDel, 0);
                vecs = new Vector2[] { startPos, startPos + space, startPos + space * 2,
                startPos + space * 3, startPos + space * 4, startPos + space * 5 };
                vecBottom = new Vector2(0, 694);
                posWhiteBoard = new Vector2(0, 120);
                posEntryLoad = new Vector2(250, 245);
                posEntryLoad2 = new Vector2(328, 720);
                btTea.Position = new Vector2(638, 190) + new Vector2(185, 518);
                posSeasonTitle = new Vector2(305, 32);
                whiteScale = new Vector2(InputManager.ScaleDraw.X, 1.718f);
                posSeasonMain = new Vector2(371, 178);
                btNewGame.Position = vecs[0] + new Vector2(140, 60);
                // The iOS offset is multiplied by the button index, so the gaps widen evenly
                // instead of the whole row shifting.
                btLoadGame.Position = vecs[1] + new Vector2(150 + extPlatformPos.X, 60);
                btGeneral.Position = vecs[2] + new Vector2(160 + extPlatformPos.X * 2, 60);
                btConfig.Position = vecs[3] + new Vector2(170 + extPlatformPos.X * 3, 60);
                btAbout.Position = vecs[4] + new Vector2(180 + extPlatformPos.X * 4, 60);
                if (nowType == NowType.Select)
                {
                    posSeasonMain = new Vector2(63, 178);
                }

                // Each entry must contain "--". The text before it becomes mes and the text after
                // it becomes author, and an entry without it would leave arrText[1] out of range.
                string[] lstText = new string[]{
                "汉末扰乱，关东皆震。中牟令杨原愁恐，欲弃官走。峻说原曰：『董卓首乱，天下莫不侧目，然而未有先发者，非无其心也，势未敢耳。明府若能唱之，必有和者。』--魏书『任苏杜郑仓传第十六』",
                "宁之归也，海中遇暴风，一般皆没，唯宁乘船自若。时夜风晦冥，船人尽惑，莫知所泊。望见有火光，辄趣之，得岛。岛无居人，又无火烬，行人咸异焉，以为神光之佑也。皇甫谧曰：积善之应也。--魏书『袁张凉国田王丙管传第十一』",
                "夫天虽有大象而不能言，故运星精於上，流神明於下，验风云以表异，役鸟兽以通灵。表异者必有浮沉，通灵者必有宫商之应。此乃上天之所使，自然之明符。--魏书『方技传第二十九』"

                };
                // A new Random is created on every call, so each SetPosition call in this layout
                // may pick a different quote.
                int intRand = new Random().Next(0, lstText.Length);
                var arrText = lstText[intRand].Split(new string[] { "--" }, StringSplitOptions.None);
                // Both parts are passed to WordTools.SplitLineString with 34 before drawing.
                mes = WordTools.SplitLineString(arrText[0], 34);
                author = WordTools.SplitLineString(arrText[1], 34);

            }
            newsPanel.SetPosition();
            reviewPanel.SetPosition();
            // Ties the tap prompt to the per-resolution bottom position chosen above.
            atStart.Position = posEntryLoad2;
            accountPanel.SetPosition();
            newsPanel.SetPosition();
            base.SetPosition();
        }
        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Nothing else runs in a frame when UpdatePre returns true, including the back-button
            // check below.
            if (UpdatePre(gameTime)) return;
            // A visible popup takes all input, so stage timers and menu buttons freeze until
            // PopUpPanel is cleared.
            if (PopUpPanel != null)
            {
                PopUpPanel.Update(Vector2.Zero, gameTime);
                return;
            }
            if (nowType == NowType.Prepare)
            {
                // Sets CoreGame.Current.disScale for these three resolution strings only, and does
                // so every frame while in Prepare.
                if (GameManager.Session.Resolution == "960*640" || GameManager.Session.Resolution == "1136*640" || GameManager.Session.Resolution == "2048*1536")
                {
                    CoreGame.Current.disScale = true;
                }
                // After more than 1 s the Entry stage begins. startTime is reset, but alpha is
                // left unchanged.
                startTime += gameTime;
                if (startTime > 1)
                {
                    nowType = NowType.Entry;
                    startTime = 0;
                }
                // A tap jumps straight to Ready without resetting startTime. If the leftover time
                // is 0.8 s or more, Ready's fade shows alpha 1 at once.
                if (InputManager.IsPressed)
                {
                    nowType = NowType.Ready;
                }
            }
            else if (nowType == NowType.Entry)
            {
                startTime += gameTime;

                // Fade in over 1.5 s, then out over 1.5 s. For example, at 2.25 s alpha = 1 - 0.75
                // / 1.5 = 0.5.
                if (startTime <= 1.5)
                {
                    alpha = startTime / 1.5f;
                }
                else if (startTime <= 3)
                {
                    alpha = 1 - (startTime - 1.5f) / 1.5f;
                }
                alphaColor = Color.White * alpha;
                // Between 3 s and 3.5 s neither branch above runs, so alpha holds its last value
                // near 0 before Title1 starts.
                if (startTime > 3.5)
                {
                    startTime = 0;
                    nowType = NowType.Title1;
                }
                if (InputManager.IsPressed)
                {
                    nowType = NowType.Ready;
                }
            }
            else if (nowType == NowType.Title1)
            {
                startTime += gameTime;

                // Title1 fades the title text in over 0.8 s. It then switches to Title2 with alpha
                // 0, so the main image can fade in next.
                if (startTime <= 0.8)
                {
                    alpha = startTime / 0.8f;
                }
                else
                {
                    nowType = NowType.Title2;
                    startTime = 0;
                    alpha = 0;
                }
                alphaColor = Color.White * alpha;
                if (InputManager.IsPressed)
                {
                    nowType = NowType.Ready;
                }
            }
            else if (nowType == NowType.Title2)
            {
                startTime += gameTime;

                // Title2 repeats the 0.8 s ramp for the main image, then moves to Ready with alpha
                // back at 0.
                if (startTime <= 0.8)
                {
                    alpha = startTime / 0.8f;
                }
                else
                {
                    nowType = NowType.Ready;
                    startTime = 0;
                    alpha = 0;
                }
                alphaColor = Color.White * alpha;
                if (InputManager.IsPressed)
                {
                    nowType = NowType.Ready;
                }
            }
            else if (nowType == NowType.Ready)
            {
                startTime += gameTime;
                // Fades the screen in over 0.8 s. Clamping startTime at 0.8 keeps alpha at 1 while
                // waiting.
                if (startTime < 0.8f)
                {
                    alpha = startTime / 0.8f;
                }
                else
                {
                    startTime = 0.8f;
                    alpha = 1;
                }
                alphaColor = Color.White * alpha;
                // Taps are ignored here until the session reports InitReady. Until then Draw shows
                // the loading message instead of the tap prompt.
                if (GameManager.Session.InitReady)
                {
                    atStart.Update(gameTime);
                    if (InputManager.IsPressed)
                    {

                        SeasonBase.Current.PlayEffect("Sound\\Start");
                        nowType = NowType.Slide;
                        startTime = 0;
                    }
                }

            }
            else if (nowType == NowType.Slide)
            {
                startTime += gameTime;
                // Slides the main image left for 0.7 s starting from x 210. At 0.7 s, 800*480 and
                // 960*640 reach 210 - 178.5 = 31.5, 1136*640 reaches 56, and other sizes reach 63.
                // These land near the Select positions set in SetPosition.
                if (startTime <= 0.7)
                {
                    if (GameManager.Session.Resolution == "800*480" || GameManager.Session.Resolution == "960*640")
                    {
                        posSeasonMain.X = 210 - 255 * startTime;
                    }
                    else if (GameManager.Session.Resolution == "1136*640")
                    {
                        posSeasonMain.X = 210 - 220 * startTime;
                    }
                    else
                    {
                        posSeasonMain.X = 210 - 210 * startTime;
                    }
                }
                else
                {
                    nowType = NowType.Start;
                    startTime = 0;
                    alpha = 0;
                    alphaColor = Color.White * alpha;
                }
            }
            else if (nowType == NowType.Start)
            {
                // The screen fades over 1.5 s while button i fades in over 1 s starting at 0.15 *
                // i s. For example, at 0.5 s button 3 has alpha 0.05, and at 1.5 s button 4 has
                // 0.9.
                startTime += gameTime;
                alpha = startTime / 1.5f;
                alphaColor = Color.White * alpha;
                for (int i = 0; i < btList.Count; i++)
                {
                    float y = Convert.ToSingle(startTime) - perMenu * i;
                    if (y < 0) y = 0;
                    if (y > 1) y = 1;
                    btList[i].Alpha = y;
                }
                // The quote fade starts at 0.5 s and reaches 1 at 1.5 s.
                if (startTime > 0.5)
                {
                    mesAlpha = startTime - 0.5f;
                }
                // Forces every button fully opaque so a late frame cannot leave one partly faded.
                if (startTime > 1.5f)
                {
                    nowType = NowType.Select;
                    startTime = 0;
                    alpha = 0;
                    alphaColor = Color.White * alpha;
                    btList.ForEach(bt => bt.Alpha = 1);
                }
                // From here on, the prompt shows the entry line instead of the tap message.
                atStart.Text = wordEntry;
            }
            else if (nowType == NowType.Select)
            {
                mesAlpha = 1;
                // Select re-fades the screen from 0 over 1 s. Only after that does it check for a
                // new-version notice.
                if (startTime < 1)
                {
                    startTime += gameTime;
                    alpha = startTime;
                    alphaColor = Color.White * alpha;
                }
                else
                {
                    startTime = 1f;
                    alpha = 1;
                    alphaColor = Color.White;
                    // Clearing HasNewVer first means this popup is built at most once per flag
                    // being raised.
                    if (PopUpPanel == null && ServerStatusManager.HasNewVer)
                    {
                        ServerStatusManager.HasNewVer = false;
                        NewsBoard newsBoard = ServerStatusManager.Current.NewsBoardList.FirstOrDefault();
                        string[] lines = null;
                        string[] buttonText = null;
                        string newVer = "";
                        // Picks the closing sentence. A matching board status or an Android build
                        // with a channel gets a notice-only text and no buttons. Every other case
                        // gets two buttons, with download wording for Windows, Desktop or
                        // channel-less Android and go-to wording otherwise.
                        if (newsBoard.Status == "发布中")
                        {
                            newVer = "请留意近期游戏公告。";
                        }
                        else if (Season.PlatForm == PlatForm.Android && !String.IsNullOrEmpty(SeasonBase.Current.Channel))
                        {
                            newVer = "请留意近期市场更新。";
                        }
                        else
                        {
                            buttonText = new string[] { "前往一观", "以后再说" };
                            if (Season.PlatForm == PlatForm.Windows ||
                                Season.PlatForm == PlatForm.Desktop ||
                                (Season.PlatForm == PlatForm.Android && String.IsNullOrEmpty(SeasonBase.Current.Channel)))
                            {
                                newVer = "是否现在下载升级？";
                            }
                            else
                            {
                                newVer = "是否现在前往升级？";
                            }
                        }
                        // Combines the board's version, status and description with the chosen
                        // closing sentence into a single popup line.
                        lines = new string[] { "启禀将军，发现了本游戏的新版本，" + newsBoard.Version + "，" + newsBoard.Status + "。" + newsBoard.Desc + "。" + newVer };
                        
                        PopUpPanel = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, lines, new string[] { "Girl" }, null, buttonText);
                        // With no buttons, no Accept or Cancel handlers are attached. Cancel only
                        // marks the panel as exiting.
                        if (buttonText != null)
                        {
                            PopUpPanel.Accepted += (sender, e) =>
                            {
                                SeasonBase.Current.OpenMarket("林苑乐");
                            };
                            PopUpPanel.Cancelled += (sender, e) =>
                            {
                                PopUpPanel.isExiting = true;
                            };
                        }
                    }
                }
                // Input reaches the menu only after EnableTime exceeds 0.2, which a button press
                // resets to 0.
                if (EnableTime > 0.2f)
                {
                    btList.ForEach(bt => bt.Update());
                    btTea.Update();
                    reviewPanel.Update();
                    newsPanel.Update(gameTime);
                    atStart.Update(gameTime);
                    accountPanel.Update();
                }

            }

            // Back exits the game from any stage, but not while a popup or UpdatePre returns
            // early.
            if (InputManager.IsBackPressed) SeasonBase.Current.Exit();
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        public override void Draw()
        {
            base.DrawPre();
            // Background scale: 960*640 and 1136*640 use 1.1166667 vertically, and 1136*640 also
            // fixes the horizontal scale. Every other size, including 1024*768, keeps the draw
            // scale's X and 1.6.
            float scaleX = GameManager.InputManager.ScaleDraw.X;
            float scaleY = 1.6f;
            if (GameManager.Session.Resolution == "800*480")
            {
                scaleY = 1.6f;
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                scaleY = 1.1166667f;
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                scaleX = 1.1833333f;
                scaleY = 1.1166667f;
            }
            CacheManager.Draw("MainMenu\\Background", Vector2.Zero, null, Color.White, SpriteEffects.None, new Vector2(scaleX, scaleY));
            // The Prepare stage shows only the background (plus any popup).
            if (nowType != NowType.Prepare)
            {
                if (nowType == NowType.Entry)
                {
                    if (GameManager.Session.Resolution == "800*480")
                    {
                        CacheManager.DrawString(LightAncientL, wordEntry, new Vector2(posSeasonTitle.X - 80, 200), alphaColor, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0, false, false);

                    }
                    else if (GameManager.Session.Resolution == "960*640")
                    {
                        CacheManager.DrawString(LightAncientL, wordEntry, new Vector2(posSeasonTitle.X - 80, 250), alphaColor, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0, false, false);

                    }
                    else if (GameManager.Session.Resolution == "1136*640")
                    {
                        CacheManager.DrawString(LightAncientL, wordEntry, new Vector2(posSeasonTitle.X - 80, 250), alphaColor, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0, false, false);

                    }
                    else
                    {
                        float s = 0.7f;
                        CacheManager.DrawString(LightAncientL, wordEntry, posEntryLoad + new Vector2(0, 80), alphaColor, 0, Vector2.Zero, s, SpriteEffects.None, 0, false, false);
                    }

                }
                else if (nowType == NowType.Title1)
                {
                    // Title1 fades in the title and subtitle, which later stages draw solid white.
                    CacheManager.DrawString(LightAncientL, wordTitle, posSeasonTitle, alphaColor, false, false);
                    CacheManager.DrawString(LightAncient, "之风云再起", posSeasonTitle + new Vector2(295, 28), alphaColor, false, false);
                }
                else if (nowType == NowType.Title2)
                {
                    CacheManager.DrawString(LightAncientL, wordTitle, posSeasonTitle, Color.White, false, false);
                    CacheManager.DrawString(LightAncient, "之风云再起", posSeasonTitle + new Vector2(295, 28), Color.White, false, false);
                    // The main image fades in beneath the now-solid title.
                    CacheManager.Draw("MainMenu\\SeasonMain", posSeasonMain, alphaColor);
                }
                else if (nowType == NowType.Ready)
                {
                    CacheManager.DrawString(LightAncientL, wordTitle, posSeasonTitle, Color.White, false, false);
                    CacheManager.DrawString(LightAncient, "之风云再起", posSeasonTitle + new Vector2(295, 28), Color.White, false, false);
                    CacheManager.Draw("MainMenu\\SeasonMain", posSeasonMain, Color.White);
                    if (GameManager.Session.Resolution == "1024*768")
                    {
                        CacheManager.DrawString(LightAncientL, wordEntry, new Vector2(235, 565), alphaColor, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0, false, false);
                    }
                    // The loading message shows until the session is ready, then the tap prompt
                    // takes its place.
                    if (!GameManager.Session.InitReady)
                    {
                        CacheManager.DrawString(LightAncient, readyMsg, posEntryLoad2, alphaColor, false, false);
                    }
                    else
                    {
                        atStart.Draw();
                    }
                }
                else if (nowType == NowType.Slide)
                {
                    CacheManager.DrawString(LightAncientL, wordTitle, posSeasonTitle, Color.White, false, false);
                    CacheManager.DrawString(LightAncient, "之风云再起", posSeasonTitle + new Vector2(295, 28), Color.White, false, false);



                    CacheManager.Draw("MainMenu\\SeasonMain", posSeasonMain, Color.White);
                }
                else if (nowType == NowType.Start)
                {
                    CacheManager.DrawString(LightAncientL, wordTitle, posSeasonTitle, Color.White, false, false);
                    CacheManager.DrawString(LightAncient, "之风云再起", posSeasonTitle + new Vector2(295, 28), Color.White, false, false);

                    // The white board fades in with the screen alpha, while each button draws with
                    // its own staggered alpha.
                    CacheManager.Draw("Share\\WhiteBoard", posWhiteBoard, null, alphaColor, SpriteEffects.None, whiteScale);
                    CacheManager.Draw("MainMenu\\SeasonMain", posSeasonMain, Color.White);
                    btList.ForEach(bt => bt.Draw());
                    if (GameManager.Session.Resolution == "1024*768")
                    {
                        CacheManager.Draw("MainMenu\\Line-Red2", new Vector2(30, 500), Color.White * mesAlpha);
                        CacheManager.DrawString(LightAncient, mes, new Vector2(40, 525), Color.Black * mesAlpha, false, false);
                        CacheManager.DrawString(LightAncient, author, new Vector2(600, 638), Color.Black * mesAlpha, false, false);
                    }
                }
                else if (nowType == NowType.Select)
                {
                    // Full menu: top and bottom bars, board, title, buttons, prompt, shop button
                    // and panels. Panels fade with the Select ramp via alphaColor.
                    CacheManager.Draw("Share\\Top", Vector2.Zero, null, Color.White, SpriteEffects.None, GameManager.InputManager.ScaleDraw);
                    CacheManager.Draw("Share\\WhiteBoard", posWhiteBoard, null, Color.White, SpriteEffects.None, whiteScale);
                    CacheManager.Draw("Share\\Bottom", vecBottom, null, Color.White, SpriteEffects.None, GameManager.InputManager.ScaleDraw);
                    CacheManager.DrawString(LightAncientL, wordTitle, posSeasonTitle, Color.White, false, false);
                    CacheManager.DrawString(LightAncient, "之风云再起", posSeasonTitle + new Vector2(295, 28), Color.White, false, false);
                    CacheManager.Draw("MainMenu\\SeasonMain", posSeasonMain, Color.White);
                    btList.ForEach(bt => bt.Draw());
                    atStart.Draw();
                    btTea.Draw(null, alphaColor);
                    reviewPanel.Draw(alphaColor);
                    // The account panel takes the raw alpha value, while the other panels take the
                    // colour.
                    accountPanel.Draw(alpha);
                    newsPanel.Draw(alphaColor);
                    if (GameManager.Session.Resolution == "1024*768")
                    {
                        CacheManager.Draw("MainMenu\\Line-Red2", new Vector2(30, 500), Color.White * mesAlpha);
                        CacheManager.DrawString(LightAncient, mes, new Vector2(40, 525), Color.Black * mesAlpha, false, false);
                        CacheManager.DrawString(LightAncient, author, new Vector2(600, 638), Color.Black * mesAlpha, false, false);
                    }
                }
            }

            // Drawn after everything else so the popup appears on top.
            if (PopUpPanel != null)
            {
                PopUpPanel.Draw();
            }
            base.Draw();
        }



    }
}
