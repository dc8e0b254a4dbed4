/*
 * Runs the game's main menu: it builds five main buttons plus back, shop and news buttons, places
 * them for the current resolution, animates the screen in and out, and pushes other screens when
 * buttons are pressed. LoadContent creates every control and then calls SetPosition, which needs
 * those controls to already exist. Update is a small state machine driven by EntryTime: entry
 * slide and fade (isStarting), an idle phase where input and side panels are live, and an exit
 * fade and slide (isExiting) that ends in ExitScreen. Draw reads the positions and alpha values
 * that Update computes each frame, so both must agree on the phase flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SanguoSeason.GamePanels;
using SanguoSeason.Tools;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;
using System.Xml.Serialization;
using System.Xml.Linq;

namespace SanguoSeason.GameScreens
{
    class GameMenuScreen : GameScreen
    {
        /// <summary>
        /// Searches the screen manager's open screens for the first GameMenuScreen and yields null
        /// when none is open, so callers must check for null.
        /// </summary>
        public static GameMenuScreen Current => CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is GameMenuScreen) as GameMenuScreen;
        /// <summary>
        /// Holds the five main menu buttons so the fade, visibility and update loops can treat them
        /// as one group; the back, shop and news buttons are handled separately.
        /// </summary>
        List<ButtonTexture> btList;
        ButtonTexture btNewGame;        
        ButtonTexture btLoadGame;        
        ButtonTexture btConfig;        
        ButtonTexture btRank;        
        ButtonTexture btExit;
        ButtonTexture btFull;
        ButtonTexture btNews;
        AlphaTexture atNew;
        ButtonTexture btBack;

        /// <summary>
        /// Layout fields below are starting values for the 800*480 layout; SetPosition overwrites
        /// most of them for the active resolution.
        /// </summary>
        Microsoft.Xna.Framework.Vector2 posSeasonTitle = new Microsoft.Xna.Framework.Vector2(205, 22);
        Microsoft.Xna.Framework.Vector2 posWhiteBoard = new Microsoft.Xna.Framework.Vector2(0, 94);
        /// <summary>
        /// Only Height is read (in Update) to size the slide distance, so the Y changes made in
        /// SetPosition do not affect the animation.
        /// </summary>
        Microsoft.Xna.Framework.Rectangle recTop = new Rectangle(0, 0, 800, 88);
        Microsoft.Xna.Framework.Rectangle recBottom = new Rectangle(0, 422, 800, 56);
        Microsoft.Xna.Framework.Vector2 posDesc = new Vector2(235, 435);        
        /// <summary>
        /// Starts at (0,0); the entry animation moves it to negative Y and back to 0.
        /// </summary>
        Microsoft.Xna.Framework.Vector2 vecTop;
        Microsoft.Xna.Framework.Vector2 vecBottom = new Vector2(0, 422);
        Vector2 whiteScale;
        
        public Color ViewColor = Color.White;
        /// <summary>
        /// Five positions for the main buttons used at construction; SetPosition replaces them with
        /// its own computed set.
        /// </summary>
        Vector2[] vecs = SeasonTools.ComputeAreaPosition(52, 60, 5, 160);
        bool isStarting = true;
        string mes = "";
        string author = "";
        /// <summary>
        /// Resting Y of the bottom bar, set per resolution in SetPosition and used as the target of
        /// the slide animations.
        /// </summary>
        int height;


        bool isExiting = false;
        /// <summary>
        /// Shared fade value for the quote text and the side panels, following the same alpha as
        /// the buttons.
        /// </summary>
        float mesAlpha;
        /// <summary>
        /// Checked before creating, positioning, updating and drawing accountPanel.
        /// </summary>
        public bool ViewAccount = true;
        public PopUpPanel PopUpPanel;
        AccountPanel accountPanel;
        ReviewPanel reviewPanel;
        public override void LoadContent()
        {
            btList = new List<ButtonTexture>();

            // Each main button pushes another screen and resets EnableTime to 0, which closes the
            // idle gate in Update until EnableTime is again above 0.2.
            btNewGame = new ButtonTexture("MainMenu\\MainMenu", "SaveGame", vecs[0]);
            btNewGame.OnButtonPress += delegate(Object sender, ButtonPressEventArgs e)
            {
                ScreenManager.AddScreen(new SaveGameScreen(SaveLoadScreenMode.Save));
                EnableTime = 0;
            };
            // Save is offered only when no battlefield screen is open and the current AI has no
            // pending season event.
            btNewGame.Enable = BattleFieldScreen.Current == null&&!GameManager.Session.CurrentGameAI.HasSeasonEvent;
            btList.Add(btNewGame);

            btLoadGame = new ButtonTexture("MainMenu\\MainMenu", "LoadGame", vecs[1]);
            btLoadGame.OnButtonPress += delegate(Object sender, ButtonPressEventArgs e)
            {
                ScreenManager.AddScreen(new SaveGameScreen(SaveLoadScreenMode.Load));
                EnableTime = 0;
            };
            btList.Add(btLoadGame);

            btConfig = new ButtonTexture("MainMenu\\MainMenu", "Config", vecs[2]);
            btConfig.OnButtonPress += delegate(Object sender, ButtonPressEventArgs e)
            {
                ScreenManager.AddScreen(new SettingScreen());
                EnableTime = 0;
            };
            btList.Add(btConfig);

            btRank = new ButtonTexture("MainMenu\\MainMenu", "About", vecs[3]);
            btRank.OnButtonPress += delegate(Object sender, ButtonPressEventArgs e)
            {
                ScreenManager.AddScreen(new AboutGameScreen());
                EnableTime = 0;
            };
            btList.Add(btRank);

            btExit = new ButtonTexture("MainMenu\\MainMenu", "HomePage", vecs[4]);            
            btExit.OnButtonPress += delegate(Object sender, ButtonPressEventArgs e)
            {
                // When the nickname equals the fixed default string, a popup asks the player to
                // choose a name before opening the rank screen; otherwise the rank screen opens at
                // once.
                if (GameManager.Session.NickName == "无名氏")
                {
                    PopUpPanel = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, new string[] { "无晴无雨，大丈夫自逍遥。英雄，岂可无名？亲，给自己取个名字吧……" },
                        new string[] { "Girl" }, null, new string[] { "现在取名", "以后再说" });
                    PopUpPanel.Accepted += delegate(Object sender1, EventArgs e1)
                    {
                        AccountGameScreen accountGS = new AccountGameScreen();
                        // The rank screen is opened only after the account screen exits, so naming
                        // comes first.
                        accountGS.AfterExiting += delegate(Object sender2, EventArgs e2)
                        {
                            ScreenManager.AddScreen(new GamerRankScreen());
                        };
                        ScreenManager.AddScreen(accountGS);
                        EnableTime = 0;
                    };
                    // Declining the prompt still leads to the rank screen, just without the naming
                    // step.
                    PopUpPanel.Cancelled += delegate(Object sender1, EventArgs e1)
                    {
                        ScreenManager.AddScreen(new GamerRankScreen());
                    };
                }
                else
                {
                    ScreenManager.AddScreen(new GamerRankScreen());
                }
                EnableTime = 0;
            };
            btList.Add(btExit);

            // Main buttons start fully transparent; the entry animation fades them in between
            // EntryTime 0.5 and 1.
            btList.ForEach(delegate(ButtonTexture bt)
            {
                bt.Alpha = 0;
            });
            
            btBack = new ButtonTexture("Share\\Back", "Back", new Vector2(722, 428));
            btBack.Alpha = 0;
            btBack.OnButtonPress += delegate(Object sender, ButtonPressEventArgs e)
            {
                PressBack();
            };
            reviewPanel = new ReviewPanel();
            if(ViewAccount)
            {
                accountPanel = new AccountPanel();
            }

            string typeStr = "Shop";
            // The texture and label names are built from typeStr, so with "Shop" this loads
            // "MainMenu\\SeasonShop".
            btFull = new ButtonTexture("MainMenu\\Season" + typeStr, "Season" + typeStr, new Vector2(345, 428)) { Visible = true, Enable = true};
            btFull.OnButtonPress += delegate (Object sender, ButtonPressEventArgs e)
            {
                ScreenManager.AddScreen(new SeasonGameScreen());
                EnableTime = 0;
            };

            btNews = new ButtonTexture("MainMenu\\NewsBoard", "NewsBoard", new Vector2(672, 16)) { Visible=true,Enable=true };
            btNews.OnButtonPress += delegate(Object sender, ButtonPressEventArgs e)
            {
                ScreenManager.AddScreen(new NewsGameScreen());
                EnableTime = 0;
            };
            // Marker drawn on the news button; it is placed 12 right and 17 down from that button
            // and repositioned again in SetPosition because the button moves per resolution.
            atNew = new AlphaTexture("新");
            atNew.Color = Color.Black;
            atNew.Position = btNews.Position + new Vector2(12, 17);
            base.LoadContent();

            // Must run after every button and panel above exists, since SetPosition assigns their
            // positions.
            SetPosition();
        }

        public override void SetPosition()
        {
            Vector2[] vecsInner;
            
            // Branches on the exact resolution string; 800*480 is the base layout and the other
            // branches shift or scale it.
            if (GameManager.Session.Resolution == "800*480")
            {
                vecsInner = SeasonTools.ComputeAreaPosition(52, 60, 5, 160);

                vecBottom = new Vector2(0, 422);
                whiteScale = new Vector2(1, 1);
                posDesc = new Vector2(228, 440);
                posSeasonTitle = new Vector2(205, 22);
                posWhiteBoard = new Vector2(0, 94);
                height = 422;

                btNews.Position = new Vector2(672, 16);

                btBack.Position = new Vector2(722, 428);
                btFull.Position = new Vector2(345, 428);
                btNewGame.Position = vecsInner[0];
                btLoadGame.Position = vecsInner[1];
                btConfig.Position = vecsInner[2];
                btRank.Position = vecsInner[3];
                btExit.Position = vecsInner[4];                
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                // The 960*640 layout moves everything tied to the bottom bar 53 pixels down, e.g.
                // the back button goes from (722, 428) to (722, 481).
                Vector2 offset = new Vector2(0, 53);
                vecsInner = SeasonTools.ComputeAreaPosition(52, 60, 5, 160);

                vecBottom = new Vector2(0, 422) + offset;
                whiteScale = new Vector2(1, 1.15f);
                posDesc = new Vector2(228, 440) + offset;
                posSeasonTitle = new Vector2(205, 22);
                posWhiteBoard = new Vector2(0, 94);
                height = 422 + Convert.ToInt32(offset.Y);

                btNews.Position = new Vector2(672, 16);

                btBack.Position = new Vector2(722, 428) + offset;
                btFull.Position = new Vector2(345, 428) + offset;

                // Rebuilt here and in the next branch but not in the 800*480 branch; only its
                // Height of 56 is used, which is the same in every case.
                recBottom = new Rectangle(0, 422 + Convert.ToInt32(offset.Y), 800, 56);
                btNewGame.Position = vecsInner[0];
                btLoadGame.Position = vecsInner[1];
                btConfig.Position = vecsInner[2];
                btRank.Position = vecsInner[3];
                btExit.Position = vecsInner[4];                
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                Vector2 offset = new Vector2(0, 53);
                // 1136*640 also shifts content right: 50 pixels for the title, shop button and
                // main buttons, 146 for the news and back buttons, e.g. the back button goes to
                // (722+146, 428+53) = (868, 481).
                Vector2 offsetX = new Vector2(50, 0);
                Vector2 offsetX2 = new Vector2(146, 0);
                vecsInner = SeasonTools.ComputeAreaPosition(52, 80, 5, 160);

                vecBottom = new Vector2(0, 422) + offset;
                whiteScale = new Vector2(1.18333333f, 1.165f);
                posDesc = new Vector2(228, 440) + offset;
                posSeasonTitle = new Vector2(205, 22) + offsetX;
                posWhiteBoard = new Vector2(0, 94);
                height = 422 + Convert.ToInt32(offset.Y);
                btNews.Position = new Vector2(672, 16) + offsetX2;
                btBack.Position = new Vector2(722, 428) + offset + offsetX2;
                btFull.Position = new Vector2(345, 428) + offset + offsetX;

                recBottom = new Rectangle(0, 422 + Convert.ToInt32(offset.Y), 800, 56);
                btNewGame.Position = vecsInner[0] + new Vector2(10, 20) + offsetX;
                btLoadGame.Position = vecsInner[1] + new Vector2(10, 20) + offsetX;
                btConfig.Position = vecsInner[2] + new Vector2(10, 20) + offsetX;
                btRank.Position = vecsInner[3] + new Vector2(10, 20) + offsetX;
                btExit.Position = vecsInner[4] + new Vector2(10, 20) + offsetX;
            }
            else
            {
                // Any resolution not matched above, including 1024*768, uses this larger layout
                // with wider button spacing.
                vecsInner = SeasonTools.ComputeAreaPosition(52, 90, 5, 220);

                vecBottom = new Vector2(0, 694);
                whiteScale = new Vector2(InputManager.ScaleDraw.X, 1.7180f);
                posDesc = new Vector2(328, 720);
                posSeasonTitle = new Vector2(305, 32);
                posWhiteBoard = new Vector2(0, 120);
                height = 694;
                btNews.Position = new Vector2(857, 26);

                btBack.Position = new Vector2(933, 708);
                btFull.Position = new Vector2(345, 428) + new Vector2(72, 285);
                btNewGame.Position = vecsInner[0];
                btLoadGame.Position = vecsInner[1];
                btConfig.Position = vecsInner[2];
                btRank.Position = vecsInner[3];
                btExit.Position = vecsInner[4];
                // The quote and its source are set only in this branch, and Draw shows them only
                // when the resolution is exactly 1024*768.
                mes = "汉末扰乱，关东皆震。中牟令杨原愁恐，欲弃官走。峻说原曰：『董卓首乱，天下莫不侧目，然而未有先发者，非无其心也，势未敢耳。明府若能唱之，必有和者。』";
                // Wraps the quote to lines of 34 characters before it is drawn.
                mes = WordTools.SplitLineString(mes, 34);
                author = "魏书『任苏杜郑仓传第十六』";

            }
            if (ViewAccount)
            {
                accountPanel.SetPosition();
            }
            reviewPanel.SetPosition();
            // Re-attaches the marker to the news button after its position changed above.
            atNew.Position = btNews.Position + new Vector2(12, 17);
            base.SetPosition();
        }


        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // When UpdatePre returns true the whole frame is skipped, including the button updates
            // at the end.
            if (UpdatePre(gameTime))
            { return; }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (isStarting)
            {                
                // Entry slide, first half second: with recTop height 88 the top bar goes from Y
                // -88 at EntryTime 0 to -44 at 0.25 to 0 at 0.5, and the bottom bar moves from
                // height + 56 up to height; the title and description follow their bars.
                if (EntryTime <= 0.5f || vecTop.Y<0)
                {
                    ViewColor = Color.White * 0;
                    vecTop.Y = -recTop.Height * (0.5f - EntryTime) / 0.5f;
                    posSeasonTitle.Y = vecTop.Y + 22;
                    vecBottom.Y = height + recBottom.Height * (0.5f - EntryTime) / 0.5f;
                    posDesc.Y = vecBottom.Y + 13;
                }
                else if (EntryTime <= 1f)
                {
                    // Entry fade: alpha runs from 0 at EntryTime 0.5 to 1 at 1, e.g. 0.75 gives
                    // 0.5, applied to the whiteboard, the quote, the main buttons and the back
                    // button.
                    float alpha = (EntryTime - 0.5f) / 0.5f;
                    ViewColor = Color.White * alpha;
                    mesAlpha = alpha;
                    btList.ForEach(delegate (ButtonTexture bt)
                    {
                        bt.Alpha = alpha;
                    });
                    btBack.Alpha = alpha;
                }
                else
                {
                    // Snaps every animated value to its resting place so no rounding error from
                    // the last frame remains, then leaves the entry phase.
                    isStarting = false;
                    vecTop.Y = 0;
                    posSeasonTitle.Y = vecTop.Y + 22;
                    vecBottom.Y = height;
                    posDesc.Y = vecBottom.Y + 13;
                    ViewColor = Color.White;                    

                    // A back press on the frame the entry ends starts the exit right away.
                    if (InputManager.IsBackPressed)
                    {
                        PressBack();
                    }
                }
            }
            else if (isExiting)
            {
                // Exit fade: PressBack set EntryTime to 1, so alpha = (1.5 - EntryTime) / 0.5
                // gives 1 at 1.0, 0.5 at 1.25 and 0 at 1.5.
                if (EntryTime <= 1.5f )
                {
                    float alpha = (1.5f - EntryTime) / 0.5f;
                    mesAlpha = alpha;
                    ViewColor = Color.White * alpha;
                    btList.ForEach(delegate (ButtonTexture bt)
                    {
                        bt.Alpha = alpha;
                    });
                    btBack.Alpha = alpha;
                }
                else
                {
                    ViewColor = Color.White * 0;
                    btList.ForEach(delegate (ButtonTexture bt)
                    {
                        bt.Visible = false;
                    });
                    btBack.Visible = false;
                    // Exit slide mirrors the entry: at EntryTime 1.75 the top bar is at -44 and
                    // the bottom bar at height + 28.
                    vecTop.Y = -recTop.Height * (EntryTime - 1.5f) / 0.5f;
                    posSeasonTitle.Y = vecTop.Y + 22;
                    vecBottom.Y = height + recBottom.Height * (EntryTime-1.5f) / 0.5f;
                    posDesc.Y = vecBottom.Y + 13;
                    // Closes the screen once the half-second slide-out has finished at EntryTime
                    // 2.
                    if (EntryTime >= 2)
                    {   
                        ExitScreen();
                    }
                }
            }
            else if (EnableTime > 0.2f)
            {
                if (InputManager.IsBackPressed)
                {
                    // Hands the back key to btBack so it goes through the button instead of
                    // calling PressBack directly.
                    btBack.PressButton();
                }
                reviewPanel.Update();
                if (ViewAccount)
                {
                    accountPanel.Update();
                }
                if(PopUpPanel != null)
                {
                    PopUpPanel.Update(Vector2.Zero, gameTime);
                }

                btNews.Update();
                atNew.Update(gameTime);
                btFull.Update();

                // Shows the marker only while the server status reports changed news.
                if (GameManager.ServerStatusManager.NewsChanged)
                {                    
                    atNew.Visible = true;
                }
                else
                {
                    atNew.Visible = false;
                }
            }
            // Runs in every phase after the branch above, so the back and main buttons keep
            // updating during the entry and exit animations.
            btBack.Update();
            btList.ForEach(delegate (ButtonTexture bt)
            {
                bt.Visible = true;
                bt.Update();
            });
        }

        void PressBack()
        {
            // Jumping EntryTime to 1 lines the exit timeline up with the end of the entry, so the
            // fade-out spans 1 to 1.5 and the slide-out 1.5 to 2.
            isExiting = true;
            EntryTime = 1;               
        }


        public override void Draw()
        {
            base.DrawPre();
            // The top and bottom bars are drawn at full colour and only slide; the whiteboard
            // between them is tinted with ViewColor so it fades.
            CacheManager.Draw("Share\\Top", vecTop, null, Color.White, SpriteEffects.None, GameManager.InputManager.ScaleDraw);
            CacheManager.Draw("Share\\WhiteBoard", posWhiteBoard, null, ViewColor, SpriteEffects.None, whiteScale);            
            CacheManager.Draw("Share\\Bottom", vecBottom, null, Color.White, SpriteEffects.None, GameManager.InputManager.ScaleDraw);
            
            CacheManager.DrawString(LightAncientL, "三国春秋传",posSeasonTitle, Color.White);
            CacheManager.DrawString(LightAncient, "之风云再起",posSeasonTitle+ new Vector2(295,28), Color.White);

            btList.ForEach(delegate (ButtonTexture bt)
            {                
                bt.Draw();
            });
            // The quote and its source share mesAlpha with the panels, so they fade in and out
            // with the buttons.
            if (GameManager.Session.Resolution == "1024*768")
            {
                CacheManager.Draw("MainMenu\\Line-Red2", new Vector2(30, 500),Color.White*mesAlpha);
                CacheManager.DrawString(LightAncient, mes, new Vector2(40, 525), Color.Black * mesAlpha);
                CacheManager.DrawString(LightAncient, author, new Vector2(600, 638), Color.Black * mesAlpha);
            }
            btBack.Draw();

            // Uses the same conditions as the idle branch of Update, so the panels and extra
            // buttons are drawn only while they can also receive input.
            if (!isStarting && !isExiting && EnableTime > 0.2f)
            {
                reviewPanel.Draw(Color.White * mesAlpha);
                if (ViewAccount)
                {
                    accountPanel.Draw(mesAlpha);
                }
                btFull.Draw();
                btNews.Draw();
                atNew.Draw();
            }
            // Drawn after everything except base.Draw so the popup appears above the menu whenever
            // one has been created.
            if (PopUpPanel != null)
            {
                PopUpPanel.Draw();
            }      
            base.Draw();
        }
    }
}
