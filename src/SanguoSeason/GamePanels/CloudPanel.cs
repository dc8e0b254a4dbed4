/*
 * Shows a cloud-sync button with a status label under it and, while syncing, a progress bar on a
 * second button. Pressing either button runs one handler. If SummaryManager reports that a login
 * is needed, it opens an account screen and presses again after login. Otherwise it creates a sync
 * panel and hands it to the topmost screen when that is a general, save or battle screen. Label,
 * bar and button positions all derive from posCloud, which stays zero until SetPosition matches a
 * resolution.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.GameScreens;
using SanguoSeason.GameObjects.GameData;

namespace SanguoSeason.GamePanels
{
    public class CloudPanel
    {
        ButtonTexture btCloud;
        ButtonTexture btProgress;

        /// <summary>
        /// Top-left anchor for both buttons and every string drawn in Draw; set only by
        /// SetPosition.
        /// </summary>
        Vector2 posCloud;

        public CloudPanel()
        {
            //云同步
            btCloud = new ButtonTexture(@"MainMenu\Cloud", "Cloud", new Vector2(1f, 0), null);
            // The status is read on every press, so the branch taken depends on the status at that
            // moment, not at construction.
            btCloud.OnButtonPress += new ButtonPressEventHandler(delegate(object sender, ButtonPressEventArgs e)
            {
                if (SummaryManager.CurrentCloudStatus == CloudStatus.NeedLogin)
                {
                    AccountGameScreen accountScreen = new AccountGameScreen();
                    // After login the account screen closes and the cloud button is pressed again,
                    // which reruns this handler with whatever status SummaryManager then reports.
                    accountScreen.AfterLogin += new ButtonPressEventHandler(delegate(object sender0, ButtonPressEventArgs e0)
                    {
                        accountScreen.ExitScreen();
                        this.btCloud.PressButton();
                    });
                    CoreGame.Current.ScreenManager.AddScreen(accountScreen);
                }
                else
                {
                    //新建云同步窗口
                    CloudSyncPanel cloudSyncPanel = new CloudSyncPanel();
                    GameScreen lastScreen = CoreGame.Current.ScreenManager.Screens.Last();
                    // Only these three screen types take the panel; for any other topmost screen
                    // no screen is given the new panel.
                    if (lastScreen is GeneralGameScreen)
                    {
                        cloudSyncPanel.categoryTitle = string.Format("云端同步({0})", "武将");
                        ((GeneralGameScreen)lastScreen).cloudSyncPanel = cloudSyncPanel;
                    }
                    else if (lastScreen is SaveGameScreen)
                    {
                        cloudSyncPanel.categoryTitle = string.Format("云端同步({0})", "进度");
                        ((SaveGameScreen)lastScreen).cloudSyncPanel = cloudSyncPanel;
                    }
                    else if (lastScreen is BattleGameScreen)
                    {
                        cloudSyncPanel.categoryTitle = string.Format("云端同步({0})", "战役");
                        ((BattleGameScreen)lastScreen).cloudSyncPanel = cloudSyncPanel;
                    }
                }
            });

            //云存档进度
            btProgress = new ButtonTexture(@"MainMenu\CloudProgress", "CloudProgress", new Vector2(1f, 0), null);
            // Forwards to btCloud so both buttons act as one control.
            btProgress.OnButtonPress += new ButtonPressEventHandler(delegate(object sender, ButtonPressEventArgs e)
            {
                btCloud.PressButton();
            });
        }

        /// <summary>
        /// Only four resolution strings are matched; any other value leaves posCloud unchanged, yet
        /// the buttons are still repositioned from it.
        /// </summary>
        public void SetPosition()
        {
            if (Session.Resolution == "800*480")
            {
                posCloud = new Vector2(697, 15);
            }
            else if (Session.Resolution == "960*640")
            {
                posCloud = new Vector2(697, 15);
            }
            else if (Session.Resolution == "1136*640")
            {
                // The 1136 layout uses the 960 anchor moved 146 pixels right, giving (843, 15).
                Vector2 offX = new Vector2(146, 0);
                posCloud = new Vector2(697, 15) + offX;
            }
            else if (Session.Resolution == "1024*768")
            {
                posCloud = new Vector2(882, 25);
            }

            // With the 800*480 anchor (697, 15), the cloud button lands at (697, 17) and the
            // progress button at (703, 75).
            btCloud.Position = posCloud + new Vector2(0, 2);
            btProgress.Position = posCloud + new Vector2(6, 60);
        }

        public void Update()
        {
            this.btCloud.Update();
            this.btProgress.Update();

            // Both checks run after both buttons have updated, so hovering either one lights up
            // both; the second check also sees the MouseOver just set by the first.
            if (btCloud.MouseOver || btCloud.Selected)
            {
                btProgress.MouseOver = true;
            }
            if (btProgress.MouseOver || btProgress.Selected)
            {
                btCloud.MouseOver = true;
            }
        }

        public void Draw(float alpha)
        {
            this.btCloud.Draw();
            this.btProgress.Draw();

            int width = 0;
            // Visibility is reset on every call after both buttons have already drawn, and only
            // the Working branch sets it back to true.
            btProgress.Visible = false;
            if (SummaryManager.CurrentCloudStatus == CloudStatus.NeedLogin)
            {
                //未登陆
                CacheManager.DrawString(CoreGame.Current.LightAncient, "未登陆",
                posCloud + new Vector2(19, 28), (btCloud.MouseOver || btCloud.Selected) ? Color.DarkOrange : Color.White, 0, Vector2.Zero,
                0.7f, SpriteEffects.None, 0, false, false);
            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.Free ||
             SummaryManager.CurrentCloudStatus == CloudStatus.CloudSave)
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "未同步",
                    posCloud + new Vector2(19, 28), (btCloud.MouseOver || btCloud.Selected) ? Color.DarkOrange : Color.White, 0, Vector2.Zero,
                    0.7f, SpriteEffects.None, 0, false, false);
            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.Prepare)
            {
                //连线中
                CacheManager.DrawString(CoreGame.Current.LightAncient, "连线中",
                    posCloud + new Vector2(19, 28), (btCloud.MouseOver || btCloud.Selected) ? Color.DarkOrange : Color.White, 0, Vector2.Zero,
                    0.7f, SpriteEffects.None, 0, false, false);
            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.LocalReady ||
                 SummaryManager.CurrentCloudStatus == CloudStatus.ServerReady ||
                 SummaryManager.CurrentCloudStatus == CloudStatus.LocalServerReady)
            {
                //存档比较
                CacheManager.DrawString(CoreGame.Current.LightAncient, "待同步",
                    posCloud + new Vector2(19, 28), (btCloud.MouseOver || btCloud.Selected) ? Color.DarkOrange : Color.White, 0, Vector2.Zero,
                    0.7f, SpriteEffects.None, 0, false, false);
            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.Already)
            {
                //完成
                CacheManager.DrawString(CoreGame.Current.LightAncient, "已同步",
                    posCloud + new Vector2(19, 28), (btCloud.MouseOver || btCloud.Selected) ? Color.DarkOrange : Color.White, 0, Vector2.Zero,
                    0.7f, SpriteEffects.None, 0, false, false);
            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.Working)
            {
                // Progress comes from the first parameter string of the season task; a missing
                // task, missing array or empty array leaves width at zero.
                if (SummaryManager.GeneralSeasonTask != null &&
                    SummaryManager.GeneralSeasonTask.ParamArray != null &&
                    SummaryManager.GeneralSeasonTask.ParamArray.Length > 0)
                {
                    //工作中
                    int cloudProgress = 0;
                    // A string that does not parse leaves cloudProgress at zero, so the bar is
                    // empty.
                    int.TryParse(SummaryManager.GeneralSeasonTask.ParamArray[0], out cloudProgress);
                    // Scales a percentage to a 78-pixel bar with integer division: 50 gives
                    // 78*50/100 = 39, and 1 gives 0.
                    width = (52 + 26) * cloudProgress / 100;
                }
                //进度条
                btProgress.Visible = true;
                // The fill starts 3 pixels inside the progress button's top-left corner and is 6
                // pixels tall.
                CacheManager.Draw(@"MainMenu\CloudDot1", new Rectangle(Convert.ToInt32(btProgress.Position.X + 3),
                    Convert.ToInt32(btProgress.Position.Y + 3), width, 6), Color.White);

                CacheManager.DrawString(CoreGame.Current.LightAncient, "1/5",
                    posCloud + new Vector2(30, 18), (btCloud.MouseOver || btCloud.Selected) ? Color.DarkOrange : Color.White, 0, Vector2.Zero,
                    0.7f, SpriteEffects.None, 0, false, false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "工作中",
                    posCloud + new Vector2(19, 35), (btCloud.MouseOver || btCloud.Selected) ? Color.DarkOrange : Color.White, 0, Vector2.Zero,
                    0.7f, SpriteEffects.None, 0, false, false);
            }
        }
    }
}
