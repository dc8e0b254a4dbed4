/*
 * Shows the cloud-sync state held in SummaryManager and lets the player download the server copy
 * or upload the local one. Each banner press saves the current status in PreCloudStatus, marks the
 * status Working and runs the SummaryManager transfer on a SeasonTask, restoring the saved status
 * if the transfer throws. Every frame, Update derives the notice text, the confirm label and the
 * banner enablement from CurrentCloudStatus, and Draw renders the matching view. Depending on the
 * status, the confirm button closes the panel, opens SeasonGameScreen or re-checks with
 * InitCloudStatus(true). Exit clears the panel reference on whichever of the general, save or
 * battle screens is current.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;

namespace SanguoSeason.GamePanels.ContentPanels
{
    public class CloudSyncPanel : ViewPanelBase
    {
        #region Fields

        private ButtonTexture btConfirm;
        /// <summary>
        /// Index 0 is the download banner and index 1 is the upload banner. Update, SetPositions
        /// and Draw all rely on this order.
        /// </summary>
        private List<ButtonTexture> btBannerList = new List<ButtonTexture>();
        /// <summary>
        /// Drawn at the lower right when non-empty. While it is empty, the connection notice taken
        /// from SummaryMessage is shown instead.
        /// </summary>
        private string mes = "";
        /// <summary>
        /// Notice text for the current status. Update clears it every frame, so text from a
        /// previous status never lingers.
        /// </summary>
        string words = "";
        #endregion
        #region Constructors

        public CloudSyncPanel()
        {
            base.categoryPic = "MainMenu\\CloudSync";
            base.categoryTitle = "云端同步";
            base.categoryDesc = "";

            btBannerList.Clear();
            Season.picStatus = "";

            ButtonTexture bt;
            // The download banner pulls the server copy through SummaryServerDownload.
            bt = new ButtonTexture("MainMenu\\SelectBanner", "SelectBanner");
            bt.ID = "CloudDown";
            bt.ViewText = "读取自云端";
            bt.ViewTextPos = new Vector2(30, 3);
            bt.OnButtonPress += (sender, e) =>
            {
                // The status before the transfer is kept in PreCloudStatus, so a failed transfer
                // can return to it.
                SummaryManager.PreCloudStatus = SummaryManager.CurrentCloudStatus;
                SummaryManager.CurrentCloudStatus = CloudStatus.Working;
                                        // The transfer runs off the UI thread. Only an exception
                                        // restores the earlier status; any other outcome is left
                                        // for SummaryManager to set.
                                        new SeasonTask(() =>
                                        {
                                            try
                                            {
                                                SummaryManager.SummaryServerDownload(
                                                );
                                            }
                                            catch (Exception)
                                            {
                                                SummaryManager.CurrentCloudStatus = SummaryManager.PreCloudStatus;
                                            }
                                        }).Start();
            };
            btBannerList.Add(bt);
            // The upload banner follows the same pattern, sending the local copy through
            // SummaryLocalUpload.
            bt = new ButtonTexture("MainMenu\\SelectBanner", "SelectBanner");
            bt.ID = "CloudUp";
            bt.ViewText = "保存至云端";
            bt.ViewTextPos = new Vector2(30, 3);
            bt.OnButtonPress += (sender, e) =>
            {
                SummaryManager.PreCloudStatus = SummaryManager.CurrentCloudStatus;
                SummaryManager.CurrentCloudStatus = CloudStatus.Working;
                                        new SeasonTask(() =>
                                        {
                                            try
                                            {
                                                SummaryManager.SummaryLocalUpload(
                                                );
                                            }
                                            catch (Exception)
                                            {
                                                SummaryManager.CurrentCloudStatus = SummaryManager.PreCloudStatus;
                                            }
                                        }).Start();
            };
            btBannerList.Add(bt);

            btConfirm = new ButtonTexture("Share\\Button2", "Button2", Vector2.Zero);
            btConfirm.ViewText = "确认返回";
            btConfirm.ViewTextPos = new Vector2(15, 0);
            btConfirm.ViewTextColor1 = SeasonColor.ShadowBlack;
            btConfirm.ViewTextColor2 = Color.White;
            // The action depends on the status when the button is pressed: Unavailable closes the
            // panel, CloudSave opens the store screen, and Prepare, the three ready states and
            // Already trigger a re-check. Working and Error do nothing.
            btConfirm.OnButtonPress += (sender0, e0) =>
            {

                if (SummaryManager.CurrentCloudStatus==CloudStatus.Unavailable)
                {
                    Exit();

                }
                else if (SummaryManager.CurrentCloudStatus == CloudStatus.Prepare)
                {

                    SummaryManager.InitCloudStatus(true);
                }
                else if (SummaryManager.CurrentCloudStatus == CloudStatus.CloudSave)
                {
                    // Adds SeasonGameScreen on top of the current screens, where the CloudSave
                    // notice asks the player to enable cloud saving.
                    CoreGame.Current.ScreenManager.AddScreen(new GameScreens.SeasonGameScreen());

                }
                else if (SummaryManager.CurrentCloudStatus == CloudStatus.LocalReady ||
                SummaryManager.CurrentCloudStatus == CloudStatus.ServerReady ||
                SummaryManager.CurrentCloudStatus == CloudStatus.LocalServerReady)
                {

                    // The ready states re-query both sides through InitCloudStatus(true), so the
                    // enabled banners match the current local and server data.
                    SummaryManager.InitCloudStatus(true);
                }
                else if (SummaryManager.CurrentCloudStatus == CloudStatus.Already)
                {
                    SummaryManager.InitCloudStatus(true);
                }


            };


            #region Main

            OnExitPanel += (sender, e) =>
            {

            };
            #endregion
            // The controls are placed relative to the panel Position that base.SetPositions
            // computes.
            SetPositions();






        }
        #endregion
        #region Methods

        public override void SetPositions()
        {
            base.SetPositions();

            foreach (var bt in btBannerList)
            {
                var i = btBannerList.IndexOf(bt);
                // Banners stack 50 apart: index 0 sits at Position + (113, 86) and index 1 at
                // Position + (113, 136).
                bt.Position = Position + new Vector2(113, 86 + i * 50);
                // Every call moves the text another 80 to the right. After the constructor's
                // single call, the (30, 3) set earlier becomes (110, 3).
                bt.ViewTextPos = bt.ViewTextPos + new Vector2(80, 0);
            }
            // The confirm button sits near the bottom of the panel, below both banners.
            btConfirm.Position = Position + new Vector2(210, 355);


        }

        public override void Update(Vector2 pos, float elapsed)
        {
            words = "";
            btConfirm.ViewText = "确认返回";
            // The confirm button is disabled only while SummaryMessage reads "Loading", so a
            // refresh cannot start during a connection.
            btConfirm.Enable =  SummaryManager.SummaryMessage != "Loading";
            if (SummaryManager.CurrentCloudStatus==CloudStatus.Unavailable)
            {

            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.CloudSave)
            {
                words = "请先进入春秋商城，开启『云端保存与分享』，以开始同步。";
                btConfirm.ViewText = "前往开启";

            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.Prepare)
            {
                btConfirm.ViewText = "刷新状态";
           }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.LocalReady ||
            SummaryManager.CurrentCloudStatus == CloudStatus.ServerReady ||
            SummaryManager.CurrentCloudStatus == CloudStatus.LocalServerReady)
            {
                btConfirm.ViewText = "刷新状态";
                // LocalReady disables download and ServerReady disables upload. Both are
                // re-enabled only under LocalServerReady, so otherwise a banner keeps its last
                // Enable value.
                if (SummaryManager.CurrentCloudStatus == CloudStatus.LocalReady)
                    btBannerList[0].Enable = false;
                else if (SummaryManager.CurrentCloudStatus == CloudStatus.ServerReady)
                    btBannerList[1].Enable = false;
                else
                    btBannerList[0].Enable = btBannerList[1].Enable = true;

                // Banners receive input only in the three ready states, the same states in which
                // Draw shows them.
                btBannerList.ForEach((bt) => { bt.Update(); });

            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.Already)
            {
                words = "本地与云端数据已保持一致。";
                btConfirm.ViewText = "刷新状态";
            }

            btConfirm.Update();

            base.Update(pos, elapsed);
        }

        public override void Draw()
        {
            base.Draw();
            if (SummaryManager.CurrentCloudStatus == CloudStatus.Unavailable)
            {

            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.CloudSave)
            {


            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.Prepare)
            {
                // In Prepare, a fetching notice is drawn where the first banner would be.
                CacheManager.DrawString(CoreGame.Current.LightAncient, "获取云端数据中……".SplitLineString(16), btBannerList[0].Position + new Vector2(-58, 15), Color.Black);
            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.LocalReady ||
            SummaryManager.CurrentCloudStatus == CloudStatus.ServerReady ||
            SummaryManager.CurrentCloudStatus == CloudStatus.LocalServerReady)
            {
                btBannerList.ForEach((bt) =>
                {
                    // Draws the banner number (1 or 2) at the left of each banner, then an icon
                    // whose asset name is the banner's ID.
                    CacheManager.DrawString(CoreGame.Current.LightAncient, (btBannerList.IndexOf(bt) + 1).ToString(), bt.Position + new Vector2(15, 3), SeasonColor.DarkRed);
                    bt.Draw();
                    CacheManager.Draw("MainMenu\\" + bt.ID, bt.ID, bt.Position + new Vector2(40, 0), Color.White);

                });
                   // Local and server status texts are split with SplitLineString(25) and drawn at
                   // scale 0.8, 60 pixels apart.
                   CacheManager.DrawString(CoreGame.Current.LightAncient, SummaryManager.GetCurrentLocalStatus().SplitLineString(25), Position + new Vector2(20, 200), Color.Black, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                CacheManager.DrawString(CoreGame.Current.LightAncient, SummaryManager.GetCurrentServerStatus().SplitLineString(25), Position + new Vector2(20, 260), Color.Black, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);

            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.Working)
            {
                var message = "";
                // Progress comes from the task that matches CurrentCloudStatusScene and shows the
                // first element of its ParamArray. The message stays empty when that task or its
                // parameters are missing.
                if (SummaryManager.CurrentCloudStatusScene == CloudStatusScene.General)
                {
                    if (SummaryManager.GeneralSeasonTask != null && SummaryManager.GeneralSeasonTask.ParamArray != null && SummaryManager.GeneralSeasonTask.ParamArray.Length > 0)
                        message = $"进度 {SummaryManager.GeneralSeasonTask.ParamArray[0].ToString()}";
                }
                else if (SummaryManager.CurrentCloudStatusScene == CloudStatusScene.Save)
                {
                    if (SummaryManager.SaveSeasonTask != null && SummaryManager.SaveSeasonTask.ParamArray != null && SummaryManager.SaveSeasonTask.ParamArray.Length > 0)
                        message = $"进度 {SummaryManager.SaveSeasonTask.ParamArray[0].ToString()}";

                }
                else if (SummaryManager.CurrentCloudStatusScene == CloudStatusScene.Battle)
                {
                    if (SummaryManager.BattleSeasonTask != null && SummaryManager.BattleSeasonTask.ParamArray != null && SummaryManager.BattleSeasonTask.ParamArray.Length > 0)
                        message = $"进度 {SummaryManager.BattleSeasonTask.ParamArray[0].ToString()}";

                }
                CacheManager.DrawString(CoreGame.Current.LightAncient, message, Position + new Vector2(20, 130), SeasonColor.DarkRed);
            }
            else if (SummaryManager.CurrentCloudStatus == CloudStatus.Error)
            {

            }


            btConfirm.Draw();

            // The status notice set in Update is wrapped at 20 and drawn in dark red at scale 0.8.
            if (!string.IsNullOrEmpty(words))
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, words.SplitLineString(20), Position + new Vector2(50, 110), SeasonColor.DarkRed, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);

            }

            // While mes is empty, SummaryMessage values "Loading" and "Error" show a connecting or
            // retry notice. Any other value shows nothing.
            if (!string.IsNullOrEmpty(mes))
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, mes, Position + new Vector2(300, 360), SeasonColor.DarkRed);

            }
            else
                if (SummaryManager.SummaryMessage == "Loading")
                CacheManager.DrawString(CoreGame.Current.LightAncient, "连线中，请稍候……", Position + new Vector2(45, 300), SeasonColor.DarkRed, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            else
if ( SummaryManager.SummaryMessage == "Error")
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "连线出错，请稍候重试……", Position + new Vector2(45, 300), SeasonColor.DarkRed, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);

        }




        public override void Exit()
        {
            // Only the first non-null screen is cleared, checked in the order general, save,
            // battle.
            if (GeneralGameScreen.Current != null)
            {
                GeneralGameScreen.Current.cloudSyncPanel = null;
            }
           else  if (SaveGameScreen.Current != null)
            {
                SaveGameScreen.Current.cloudSyncPanel = null;
            }
           else  if (BattleGameScreen.Current != null)
            {
                BattleGameScreen.Current.cloudSyncPanel = null;
            }

            // base.Exit runs only after the owning screen's reference has been cleared.
            base.Exit();
        }


        #endregion
    }
}
