/*
 * The hero-mode menu, built as a two-state screen driven by `heroSelect`. In selection state it
 * shows one button per act from the session's act list, each with its name and picture. Acts stay
 * disabled until reached in saved progress or unlocked by purchase. Pressing an act switches to a
 * detail state with a scrolling description, and Back returns to selection or exits the screen.
 * Start opens a loading screen that starts the session for the chosen act and slides a
 * `MainGameScreen` beneath it. Purchase state is re-polled every `Update` and can unlock all acts
 * at any time.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using SanguoSeason.Tools;
using SanguoSeason.GamePanels;
using SanguoSeason.GameObjects;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;

using XnaCache = Microsoft.Xna.Framework.Content;

namespace SanguoSeason.GameScreens
{
    class HeroGameScreen : MenuBaseScreen
    {

        private ButtonTexture btStart, btTea;

        private TextPanel textPanel;

        /// <summary>
        /// Looks up the live instance in the screen manager's stack. It is null when no hero screen
        /// is open.
        /// </summary>
        public static HeroGameScreen Current
        {
            get
            {
                return GameManager.CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is HeroGameScreen) as HeroGameScreen;
            }
        }

        #region Init Data

        /// <summary>
        /// The acts of the hero whose `English` is "Liu Bei". `LoadContent` builds `btActs` from
        /// `Session.SeasonActList` instead, while `SetPosition`, `Update` and `Draw` index `btActs`
        /// by this list's count, so both lists must have the same length.
        /// </summary>
        List<SeasonAct> SeasonActList
        {
            get
            {
                return GameManager.Session.GameData.HeroList.FirstOrDefault(he => he.English == "Liu Bei").SeasonActList;
            }
        }

        #endregion

        List<ButtonTexture> btActs = new List<ButtonTexture>();
        /// <summary>
        /// True while the act-selection view is shown. False once an act is pressed and its
        /// description is displayed.
        /// </summary>
        bool heroSelect = true;
        public HeroGameScreen()
        {
            if (SeasonBase.Product == "CreatorsSeason")
            {
                seasonTitle = "仁德之路";
            }
            else
            {
                seasonTitle = "英雄模式";
            }

            whiteBoard = "MainMenu\\TaoyuanJieyi";
            whiteBoardColor = Color.White * 0.6f;

            if (SeasonBase.Product == "CreatorsSeason")
            {
                viewTopBottom = false;
            }
            else
            {
                viewTopBottom = true;
                ViewReview = true;
                ViewAccount = true;
            }
        }

        /// <summary>
        /// One-based number of the chosen act, set when an act button is pressed.
        /// </summary>
        int currentAct;

        Vector2 posWords;
        Vector2 posExt;

        ButtonTexture btTurboMode;
        bool gamePayEnable;

        public override void LoadContent()
        {
            // Placed at x 722 here and moved under the Back button's x in `SetPosition`. Pressing
            // it enables all acts only when the "FiveActs" product is owned.
            btTurboMode = new ButtonTexture("Share\\Back", "Back", new Vector2(722 + 0, 22));
            btTurboMode.OnButtonPress += GetcurtainTaoyuan;
            OnBackPress += OnBackPress102;

            // Creates one button per act. Buttons are 158 px apart at the 800*480 layout, and
            // `SetPosition` later re-lays them per resolution.
            for (int i = 0; i < GameManager.Session.SeasonActList.Count; i++)
            {
                // Copies the loop index so each handler closure keeps its own act. Capturing `i`
                // directly would give every handler the loop's final value.
                var iAct = i;
                var act = GameManager.Session.SeasonActList[i];
                var bt = new ButtonTexture("MainMenu\\Border-Act", "Border-Act", new Vector2(10 + i * (158), 240));
                
                // Disables an act if it is past saved progress (act 0 is always exempt), or if it
                // is past the free limit and unpaid. The free limit is index 0 on iOS and 1
                // elsewhere. For example, on a non-iOS device, unpaid, with `SeasonAct` 3: indexes
                // 0 and 1 are enabled and 2 onward are disabled. `gamePayEnable` is only assigned
                // in `Update`, which re-enables every act once a purchase is seen.
                if (i > 0 && i > GameManager.Setting.Current.SeasonAct.Value ||
                    i > (Season.PlatForm == SeasonContracts.PlatForm.iOS ? 0 : 1) && !gamePayEnable)
                {
                    bt.Enable = false;
                }

                bt.OnButtonPress += (sender, e) =>
                {
                    // Replaces the board picture with the act's art and scales it up for the
                    // description view. The target rectangle bounds the text panel, and any
                    // unlisted resolution uses the last branch.
                    whiteBoard = act.ActPic;

                    Rectangle targetRectangle;

                    if (GameManager.Session.Resolution == "800*480")
                    {
                        whiteScale = new Vector2(1.509f, 1.238f);
                        targetRectangle = new Rectangle(65, 135, 620, 200);
                    }
                    else if (GameManager.Session.Resolution == "960*640")
                    {
                        whiteScale = new Vector2(1.509f, 1.437f);
                        targetRectangle = new Rectangle(65, 160, 620, 200);
                    }
                    else if (GameManager.Session.Resolution == "1136*640")
                    {
                        whiteScale = new Vector2(1.7862f, 1.437f);
                        targetRectangle = new Rectangle(115, 160, 620, 200);
                    }
                    else
                    {
                        whiteScale = new Vector2(1.932f, 2.16f);
                        targetRectangle = new Rectangle(121, 235, 720, 200);
                    }

                    // `ActName` must contain a space. The second word becomes the title, and
                    // `Draw` also uses both words.
                    seasonTitle = act.ActName.Split(' ')[1];
                    currentAct = iAct + 1;

                    heroSelect = false;

                    // Restarting `EntryTime` makes `Update` wait 0.5 s before showing the text and
                    // buttons.
                    EntryTime = 0;
                    // `LineByLine` mode reveals the description gradually, and `textPanel.Ready`
                    // gates the Start, Back and shop buttons.
                    textPanel = new TextPanel("  "+act.ActDesc, targetRectangle,
                    TextPanelMode.LineByLine, true);
                    textPanel.Color = Color.Black;
                };
                btActs.Add(bt);
            }

            btTea = new ButtonTexture("MainMenu\\SeasonShop", "SeasonShop", new Vector2(345, 428))
            {
                Visible = true,
                Enable=true
            };
            btTea.OnButtonPress += btTea_OnButtonPress;

            // Starts hidden. `Update` shows it only when the chosen act is playable.
            btStart = new ButtonTexture("Share\\Button", "Button", new Vector2(345, 434))
            {
                Visible = false,
            };
            btStart.OnButtonPress += btStart_OnButtonPress;
            btTea.Visible = true;
            base.LoadContent();
        }

        /// <summary>
        /// Lays out for the current resolution string, with any unrecognised value taking the last
        /// branch. The board scale set here matches the values `OnBackPress102` restores.
        /// </summary>
        public override void SetPosition()
        {
            base.SetPosition();
            if (GameManager.Session.Resolution == "800*480")
            {
                posWords = new Vector2(20, 108);
                btTea.Position = new Vector2(345, 428);
                for (int i = 0; i < SeasonActList.Count; i++)
                {
                    btActs[i].Position = new Vector2(10 + i * (158), 240);
                }
                posExt = Vector2.Zero;
                btStart.Position = new Vector2(345, 434);
                whiteScaleOrigin = whiteScale = new Vector2(1f, 1f);
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                posWords = new Vector2(20, 108);
                btTea.Position = new Vector2(345, 481);
                for (int i = 0; i < SeasonActList.Count; i++)
                {
                    btActs[i].Position = new Vector2(10 + i * (158), 240);
                }
                posExt = Vector2.Zero;
                btStart.Position = new Vector2(345, 490);
                whiteScaleOrigin = whiteScale = new Vector2(GameManager.InputManager.ScaleDraw.X, 1.1657014f);
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                posWords = new Vector2(20, 108);
                btTea.Position = new Vector2(395, 481);
                for (int i = 0; i < SeasonActList.Count; i++)
                {
                    btActs[i].Position = new Vector2(22 + i * (178), 240);
                }
                posExt = Vector2.Zero;
                btStart.Position = new Vector2(395, 490);
                whiteScaleOrigin = whiteScale = new Vector2(1.1833333f, 1.165f);
            }
            else
            {
                posWords = new Vector2(50, 196);
                btTea.Position = new Vector2(345, 428) + new Vector2(72, 285);
                for (int i = 0; i < SeasonActList.Count; i++)
                {
                    // Larger layout example: act 2 (i=1) sits at x 10 + 188 + 60 = 258.
                    btActs[i].Position = new Vector2(10 + i * (188) + 60, 328);
                }
                posExt = new Vector2(30, 128);
                btStart.Position = new Vector2(345, 428) + new Vector2(105, 285);
                whiteScaleOrigin = whiteScale = new Vector2(1.28f, 1.75f);
            }
            btTurboMode.Position = new Vector2(btBack.Position.X, 22);
        }

        private void GetcurtainTaoyuan(object sender0, ButtonPressEventArgs e0)
        {
            SeasonContracts.GamePay gamePay = null;
            // `ContainProduct` reports ownership of "FiveActs" and fills `gamePay` by reference.
            if (InAppPaymentBase.Current.ContainProduct("FiveActs", ref gamePay))
            {
                btActs.ForEach(bt => bt.Enable = true);
            }
        }

        /// <summary>
        /// Back in selection state leaves the screen. In detail state it restores the selection
        /// view: board art, scale for the resolution, title and buttons.
        /// </summary>
        private void OnBackPress102(object sender, EventArgs e)
        {
            if (heroSelect)
            {
                ExitScreen();
            }
            else
            {
                whiteBoard = "MainMenu\\TaoyuanJieyi";

                if (GameManager.Session.Resolution == "800*480")
                {
                    whiteScaleOrigin = whiteScale = new Vector2(1f, 1f);
                }
                else if (GameManager.Session.Resolution == "960*640")
                {
                    whiteScaleOrigin = whiteScale = new Vector2(GameManager.InputManager.ScaleDraw.X, 1.1657014f);
                }
                else if (GameManager.Session.Resolution == "1136*640")
                {
                    whiteScaleOrigin = whiteScale = new Vector2(1.1833333f, 1.165f);
                }
                else
                {
                    whiteScaleOrigin = whiteScale = new Vector2(1.28f, 1.75f);

                }
                seasonTitle = "英雄模式";

                heroSelect = true;
                EntryTime = 0;
                btStart.Visible = false;

                // Clearing the flag lets the unpaid-act notice appear again the next time a locked
                // act is opened.
                isTrialMessage = false;
                btStart.Enable = true;
                btTea.Visible = true;
            }
        }

        void btTea_OnButtonPress(object sender, ButtonPressEventArgs e)
        {
            // Pushes the shop screen on top, leaving this screen open underneath.
            ScreenManager.AddScreen(new SeasonGameScreen());
            EnableTime = 0;
        }

        void btStart_OnButtonPress(object sender, ButtonPressEventArgs e)
        {
            // Stays null if session start throws, and is still passed to `InsertScreen`
            // afterwards.
            MainGameScreen screen = null;

            LoadingScreen ls = new LoadingScreen
            {
                LoadingMode = LoadingMode.FlyAway
            };
            // The first loading callback starts the session and loads the main screen. Failures
            // are stored in `CoreGame.err` and reported instead of propagating.
            ls.LoadScreenEvent1 += (sender0, event0) =>
            {
                try
                {
                    // The season ID is the first hero's `HeroID`, a hyphen and the one-based act,
                    // so act 3 ends in "-3".
                    var seasonID = GameManager.Session.GameData.HeroList[0].HeroID + "-" + currentAct;
                    var lordID = GameManager.Session.GameData.HeroList[0].English;

                    GameManager.Session.Start(seasonID, lordID, true, null);
                    screen = new MainGameScreen();
                    screen.LoadContent();
                }
                catch (Exception ex)
                {
                    GameManager.CoreGame.Current.err = ex.ToString();
                    SeasonTools.SendErrMsg("Session.StartError", ex);
                }
            };
            ls.LoadScreenEvent2 += (sender1, event1) =>
            {
                // Inserts at `Count - 1`, just below the screen currently on top of the stack.
                ScreenManager.InsertScreen(screen, ScreenManager.Screens.Count - 1);
            };
            ScreenManager.AddScreen(ls);

            // Exits immediately, so only the loading screen and later the main screen remain.
            ExitScreen();
        }

        /// <summary>
        /// Ensures the unpaid-act notice is shown at most once per visit to a description.
        /// `OnBackPress102` resets it.
        /// </summary>
        private bool isTrialMessage;
        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // `UpdatePre` returning true skips the whole frame, including `base.Update`.
            if (UpdatePre(gameTime))
                return;
            if (SeasonBase.Product=="CreatorsSeason")
            {
                btTea.Visible = false;
            }
            btTurboMode.Update();
            SeasonContracts.GamePay gamePay = null;

            // `&&` binds tighter than `||`. On iOS the check is for "FiveActs", and on other
            // platforms for "HeroLiuBei". `gamePay` receives the product that was checked.
            gamePayEnable = Season.PlatForm == SeasonContracts.PlatForm.iOS &&
                InAppPaymentBase.Current.ContainProduct("FiveActs", ref gamePay) ||
                Season.PlatForm != SeasonContracts.PlatForm.iOS &&
                InAppPaymentBase.Current.ContainProduct("HeroLiuBei", ref gamePay);

            if (gamePayEnable)
            {
                btActs.ForEach(bt => bt.Enable = true);
            }
            // An open pop-up is modal: only it updates, and the rest of the frame, including
            // `base.Update`, is skipped until its `AfterExiting` handler clears it.
            if (PopUpPanel != null)
            {
                PopUpPanel.Update(Vector2.Zero, gameTime);
                return;
            }
            else
            {
                if (heroSelect)
                {
                    btTea.Update();
                    btBack.Visible = true;

                    // Clears every act's highlight, then re-selects only the act whose index
                    // equals saved progress. `SeasonAct` must have a value or `.Value` throws.
                    for (int i = 0; i < SeasonActList.Count; i++)
                    {
                        btActs[i].Selected = false;
                        btActs[i].Update();
                        int? season = GameManager.Setting.Current.SeasonAct;
                        if (i == season.Value)
                        {
                            btActs[i].Selected = true;
                        }
                    }
                }
                else
                {
                    btBack.Visible = false;

                    if (EntryTime > 0.5f)
                    {
                        // Outside iOS, when unpaid, only act 1 is playable. Later acts hide Start
                        // and, once the text finishes, show a single speech notice naming the
                        // product from `gamePay.Title`.
                        if (Season.PlatForm != SeasonContracts.PlatForm.iOS && !gamePayEnable && currentAct > 1)
                        {
                            btStart.Visible = false;

                            if (textPanel.Ready && PopUpPanel == null && !isTrialMessage)
                            {
                                isTrialMessage = true;

                                string msg = "";
                                string name = "";
                                if (SeasonBase.Product == "CreatorsSeason")
                                {
                                    msg = string.Format("前路漫漫，此为扩展剧本……您需进入【市场】，开启【{0}】。您可先进入第一幕体验先！", gamePay.Title);
                                    name = "Girl";
                                }
                                else
                                {
                                    msg = string.Format("启禀主公，前路漫漫，此为扩展剧情……您需进入【春秋商城】，开启【{0}】。您可试玩第一幕或战役模式先！"
                                        , gamePay.Title);
                                    name = "Navy Commander";
                                }
                                PopUpPanel = new PopUpPanel(ShowScenePicType.Speech,
                                    new string[] { msg },
                                    new string[] { name });

                                PopUpPanel.AfterExiting += (sender0, e0) =>
                                {
                                    PopUpPanel = null;
                                };
                                // While the notice is up, Start is disabled and the shop button is
                                // offered instead.
                                btStart.Enable = false;
                                btTea.Enable = btTea.Visible = true;
                            }
                        }
                        else
                        {
                            btTea.Visible = false;
                            btStart.Enable = btStart.Visible = true;
                        }
                        textPanel.Update(gameTime);

                        // Back, Start and the shop stay inert until the description has fully
                        // appeared.
                        if (textPanel.Ready)
                        {
                            btStart.Update();
                            btBack.Visible = true;

                            btTea.Update();
                        }
                    }
                }
            }
            base.Update(gameTime,otherScreenHasFocus,coveredByOtherScreen);
        }

        /// <summary>
        /// The base layer is drawn first and `DrawAfter` last, with the view for the current state
        /// in between.
        /// </summary>
        public override void Draw()
        {
            base.Draw();

            if (heroSelect)
            {
                btTea.Draw();

                CacheManager.DrawString(LightAncient,
                "话说天下大势，分久必合，合久必分。东汉末年，宦官专权，\r\n黄巾四起，群雄逐鹿中原……", posWords, Color.Black, false);

                for (int i = 0; i < SeasonActList.Count; i++)
                {
                    // The first word of the act name is drawn above the button and the second
                    // below it. Both are orange for the act at saved progress and green otherwise.
                    string[] words = SeasonActList[i].ActName.Split(' ');
                    CacheManager.DrawString(LightAncient,
                        words[0], btActs[i].Position + new Vector2(30, -45),
                        i == GameManager.Setting.Current.SeasonAct.Value ? SeasonColor.DarkOrange : SeasonColor.DarkGreen2,false);
                    btActs[i].Draw();
                    // Each act has two pictures: the enabled one at frame i*2 and the disabled one
                    // at i*2+1. For example, index 1 uses "2" when enabled and "3" when disabled.
                    CacheManager.Draw("MainMenu\\SeasonAct", (i * 2 + (btActs[i].Enable ? 0 : 1)).ToString(), btActs[i].Position + new Vector2(3, 3), Color.White);
                    CacheManager.DrawString(LightAncient,
                        words[1], btActs[i].Position + new Vector2(22, 107),
                        i == GameManager.Setting.Current.SeasonAct.Value ? SeasonColor.DarkOrange : SeasonColor.DarkGreen2,false);
                }

                // The bottom line changes with purchase state, telling unpaid players that act 2
                // onward is an extension.
                string msg = "";
                if (gamePayEnable)
                {
                    msg = "创造新颖的古典战略游戏方式，开创新的场面……";
                }
                else
                {
                    msg = "第二幕开始是扩展章节，敬请谅解，可进入市场开启。";
                }
                CacheManager.DrawString(LightAncient,
                            msg, new Vector2(20, 390) + posExt, Color.Yellow, false);
            }
            else
            {
                textPanel.Draw();

                if (textPanel.Ready)
                {
                    btStart.Draw();
                    if (btStart.Visible)
                    {
                        // The Start label is drawn only when the button is visible, so a hidden
                        // Start leaves no stray text.
                        CacheManager.DrawString(LightAncient, "展开历程", btStart.Position + new Vector2(7, 6), Color.Black, false,false);
                    }

                    btTea.Draw();
                }
            }

            DrawAfter();
        }
    }
}
