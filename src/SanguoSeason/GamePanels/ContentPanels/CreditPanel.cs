/*
 * Lets the player move in-app credit into the current game's country budget, turning the amount
 * into saved progress. The constructor builds a number picker and buttons, and the confirm button
 * stores the chosen amount in static nowNumber and sets status to "Start". Each Update calls
 * ProcessCredit, which advances a string state machine one step per frame: verify the user, add
 * the amount to the budget and save to a slot, then deduct the credit, and finally show a popup
 * and return status to "". The verification and deduction steps run on background tasks that write
 * status and mes, which a later frame picks up. While status is not empty, the panel's buttons and
 * the current ControlPanel are disabled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.Tools;
using SeasonContracts;
using System;

namespace SanguoSeason.GamePanels.ContentPanels {
    public class CreditPanel : MainContentPanel {

        #region Variable

        public Texture2D avatar;
        /// <summary>
        /// Number picker for the amount to add; its min, max and allowed bounds are set again on
        /// every Update.
        /// </summary>
        NumericSetTexture nsTexture;
        ButtonTexture btSetMin;
        ButtonTexture btSetMax;
        ButtonTexture btBuy;

        /// <summary>
        /// 确定添加
        /// </summary>
        private ButtonTexture btConfirm;
        private string talk = "";
        /// <summary>
        /// Step of the credit flow; "" means idle. Other values set here are Start, VerifyWeb,
        /// VerifyWebSuccess, SaveFailure, SaveSuccess, AddCredit, EndSuccess and EndFailure. It is
        /// static so the background tasks and the static ProcessCredit can share it.
        /// </summary>
        public static string status = "";

        /// <summary>
        /// 信息
        /// </summary>
        public static string message = "";

        /// <summary>
        /// 将要添加的数量
        /// </summary>
        public static int nowNumber = 0;

        /// <summary>
        /// 保存发生的新的进度
        /// </summary>
        public static int index = 0;

        /// <summary>
        /// 需要通知用户的消息
        /// </summary>
        public static string[] mes = null;

        #endregion Variable

        #region Construct

        /// <summary>
        /// The picker starts at 0 with min and max of 0; usable bounds arrive on the first Update.
        /// </summary>
        public CreditPanel() {
            base.SetPositions();

            talk = "随着时间流逝，银两逐渐集中于君王之手，也可直接购买以补充军需，加快进度。";

            int value = 0;
            int minValue = 0, maxValue=0;

            nsTexture = new NumericSetTexture(value, minValue, maxValue, 0, ContentPanel.backPos + new Vector2(160, 205), false);

            btSetMin = new ButtonTexture("Share\\Button-Light", "Button-Light", ContentPanel.backPos + new Vector2(167, 298)) {
                ViewText = "最小", ViewTextPos = new Vector2(15, 0),
                ViewTextColor1 = SeasonColor.ShadowBlack,ViewTextColor2=Color.White
            };
            btSetMin.OnButtonPress += (sender, e) => {
                nsTexture.NowNumber = 0;
            };
            btSetMax = new ButtonTexture("Share\\Button-Light", "Button-Light", ContentPanel.backPos + new Vector2(410, 298)) {
                ViewText = "最大", ViewTextPos = new Vector2(15, 0),
                ViewTextColor1 = SeasonColor.ShadowBlack, ViewTextColor2 = Color.White
            };
            // Caps at the smaller of MaxNumber and available credit: with MaxNumber 5000, credit
            // 1200 gives 1200 and credit 8000 gives 5000.
            btSetMax.OnButtonPress += (sender, e) => {
                nsTexture.NowNumber = nsTexture.MaxNumber < nsTexture.AllowNumber
                    ? nsTexture.MaxNumber : nsTexture.AllowNumber;
            };

            btBuy = new ButtonTexture("Share\\Button-Light", "Button-Light", ContentPanel.backPos + new Vector2(415, 152), null) {
                Name = "点击购买", ViewTextPos = new Vector2(0, 3),
                ViewTextColor1 = Color.White
            };
            
            // Opens the account screen when the product is "CreatorsSeason", otherwise the season
            // screen, pushing either onto the ScreenManager.
            btBuy.OnButtonPress += (sender, e) => {
                if (SeasonBase.Product == "CreatorsSeason") {
                    AccountGameScreen screen = new AccountGameScreen();
                    screen.AfterExiting += new EventHandler(delegate(Object sender1, EventArgs e1) {

                    });
                    CoreGame.Current.ScreenManager.AddScreen(screen);
                } else {
                    SeasonGameScreen screen = new SeasonGameScreen();
                    screen.AfterExiting += new EventHandler(delegate(Object sender1, EventArgs e1) {

                    });
                    CoreGame.Current.ScreenManager.AddScreen(screen);
                }
            };
            btConfirm = new ButtonTexture("Share\\Button", "Button", ContentPanel.backPos + new Vector2(104, 370), null) {
                ViewText = "确定添加", ViewTextPos = new Vector2(5, 5),
                ViewTextColor1 = Color.Black
            };
            // A positive amount starts the flow by setting status to "Start", which the next
            // Update passes to ProcessCredit; zero just closes the panel.
            btConfirm.OnButtonPress += (sender, e) => {
                nowNumber = nsTexture.NowNumber.Value;
                if (nowNumber > 0) {
                    status = "Start";
                    message = "信息调取中，请稍候....";
                } else
                    ExitView();
            };

        }

        public override void SetPositions() {
            float viewWidth = Session.Resolution == "800*480" ? 800 : 960;
            base.SetPositions();
        }

        #endregion Construct

        #region Procedures

        /// <summary>
        /// Each call handles only the branch matching the current status. VerifyWeb and AddCredit
        /// match no branch, so while a background task runs, further calls do nothing until the
        /// task sets the next status.
        /// </summary>
        public static void ProcessCredit() {
            if (status == "Start") {
                status = "VerifyWeb";
                // Domestic pay mode skips online verification and goes straight to saving.
                if (SeasonBase.Current.PayMode == SeasonPayModeType.Domestic) {
                    status = "VerifyWebSuccess";
                } else {
                    // Auto-login on a background task with the stored password; a returned user is
                    // saved locally and advances the flow, while a null result or an exception
                    // ends in failure with a message.
                    new SeasonTask(() => {
                        try {
                            string sessionID = "";
                            string state = "";
                            GameUser newUser = Tools.SeasonTools.GameUserAction(new GameUser {
                                Action = GameUserAction.LoginAuto.ToString(),
                                UserIdentity = Tools.SeasonTools.GetUserIdentity(),
                                PassWord = CommonTools.NullToString(Session.GameUser.PassWord)
                            }, ref sessionID, ref state);
                            if (newUser != null) {
                                GameUserManager.SaveGameUser(newUser);
                                status = "VerifyWebSuccess";
                            } else {
                                status = "EndFailure";
                                mes = new string[] { "用户验证失败，请检查网络或稍候重试。" };
                            } 
                        } catch (Exception ex) {
                            status = "EndFailure";
                            mes = new string[] { "用户验证失败，请检查网络或稍候重试。" };
                        }
                    }).Start();
                }
            } else if (status == "VerifyWebSuccess") {
                // Preset to SaveFailure so every path below that does not reach SaveSuccess takes
                // back the budget increase.
                status = "SaveFailure";
                // The budget is raised before saving so the saved file already holds the added
                // amount.
                Session.Singleton.GameDataExpand.Country.Budget += nowNumber;//先增加，方便保存
                string gameName = Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.General ? "英雄" : "战役";
                index = Session.GetLastEmptySaveIndex();
                // Only saves when the returned index is above 1, writing slot index - 1: an index
                // of 3 saves slot 2. Otherwise the message reports that this mode's slots are
                // full.
                if (index > 1) {
                    try {
                        Session.Save(index - 1, true);
                        mes = new string[] { string.Format("添加成功！为保障玩家利益，避免银两丢失，已将当前进度保存，{0}模式第{1}项，若后续有问题请加载此进度。", gameName, index) };
                        status = "SaveSuccess";
                    } catch (Exception ex) {
                        mes = new string[] { "为保障玩家利益，需要保存进度，然进度保存出错，请考虑过会再来添加银两。" };
                        Tools.SeasonTools.SendErrMsg("Session.Save" + index, ex);
                    }
                } else {
                    mes = new string[] { string.Format("为保障玩家利益，需要保存进度，然{0}模式进度已满，请删除多余进度后再来尝试添加银两。", gameName) };
                }
                if (status == "SaveFailure") {
                    Session.Singleton.GameDataExpand.Country.Budget -= nowNumber;
                    status = "EndFailure";
                }
            } else if (status == "SaveSuccess") {
                // 扣取储蓄
                status = "AddCredit";
                // Deducts credit by passing the negative amount to AddCredit; a null or empty
                // result means success.
                new SeasonTask(() => {
                    try {
                        string result = InAppPaymentBase.Current.AddCredit(0 - nowNumber);
                        if (string.IsNullOrEmpty(result)) {
                            status = "EndSuccess";
                        } else {
                            // On a non-empty result the budget is lowered again and the save's
                            // files are deleted: GameType General with index 3 gives
                            // General-3.jso, General-3.bin and General-3.jpg.
                            Session.Singleton.GameDataExpand.Country.Budget -= nowNumber;//回滚
                            string fileName = Session.Singleton.GameDataExpand.GameType + "-" + index + ".jso";
                            string featureFile = fileName.Replace(".jso", ".bin");
                            string pictureFile = Session.Singleton.GameDataExpand.GameType + "-" + index + ".jpg";
                            SeasonBase.Current.DelUserFiles(new string[] { fileName, featureFile, pictureFile });
                            mes = new string[] { ("消耗银两失败，请检查网络连接！") };
                            status = "EndFailure";
                        }
                    } catch (Exception ex) {
                        mes = new string[] { "消耗银两失败，请检查网络连接！" };
                        status = "EndFailure";
                    }
                }).Start();

            } else if (status == "EndSuccess" || status == "EndFailure") {
                message = "";
                if (mes != null && mes.Length > 0) {
                    PopUpPanel popPanel = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, mes, new string[] { "Navy Commander" });
                    popPanel.AfterExiting += new EventHandler(delegate(Object sender1, EventArgs e1) {
                        if (status == "EndSuccess") {
                            ExitView();
                        }
                    });
                    if (CityViewScreen.Current != null) {
                        CityViewScreen.Current.PopUpPanel = popPanel;
                    } else if (MainGameScreen.Current != null) {
                        MainGameScreen.Current.PopUpPanel = popPanel;
                    }
                }
                status = "";
            }
        }

        #endregion Procedures

        #region Override

        /// <summary>
        /// ProcessCredit runs first so the enable flags below reflect the step just taken.
        /// </summary>
        public override void Update(Vector2 pos, float elapsed) {
            ProcessCredit();

            // The close, buy, min and max buttons work only while no credit flow is in progress.
            btCloseView.Enable = btBuy.Enable = btSetMin.Enable = btSetMax.Enable = status == "";
            // Confirm is enabled only when no message is shown or the message equals that literal
            // text.
            if (string.IsNullOrEmpty(message) || message == "添加成功！") {
                btConfirm.Enable = true;
            } else {
                btConfirm.Enable = false;
            }
            if (ControlPanel.Current != null) {
                ControlPanel.Current.Enable = status == "";
            }

            nsTexture.MinNumber = 0;
            nsTexture.MaxNumber = 5000;
            // Allowed amount is the current credit, parsed from the string GetCredit returns;
            // int.Parse throws if that string is not an integer.
            nsTexture.AllowNumber = int.Parse(InAppPaymentBase.Current.GetCredit());
            int value = nsTexture.NowNumber.Value;
            // Local index passed by ref to the picker; it is separate from the static save-slot
            // index.
            int index = 0;
            nsTexture.Update(Vector2.Zero, ref index);

            btSetMin.Update(); btSetMax.Update(); btBuy.Update(); btConfirm.Update();

            base.Update(pos, elapsed);
        }

        /// <summary>
        /// Draws back to front: base panel, frames, minister avatar and names, dialogue, picker,
        /// buttons, texts, then DrawAfter on top.
        /// </summary>
        public override void Draw() {
            base.Draw();
            CacheManager.Draw("MainGame\\GeneralBorder", ContentPanel.backPos + new Vector2(22, 12), tranColor);
            CacheManager.Draw("MainGame\\ContentPanel", ContentPanel.backPos + new Vector2(16, 192), tranColor);

            #region 城主(内政官)
            // Uses the country's PremierMinister, or "Civilian" when that is null, for the avatar
            // and name.
            string pmId = CommonTools.NullToString(Session.Singleton.GameDataExpand.Country.PremierMinister, "Civilian");
            // Avatar fades in with tranTime / 0.5 as its alpha.
            CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(pmId, Session.Singleton.GameDataExpand),
                ContentPanel.backPos + new Vector2(25, 16) + new Vector2(-3, -3), tranTime/0.5f, 1.1f);

            CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(pmId),
                  ContentPanel.backPos + new Vector2(22, 128), tranColor, false);
            GameObjects.GameData.General pmModel = CountryManager.GetGeneral(pmId);
            // The courtesy name line is drawn only when the general is found and has a non-empty
            // NameStyle.
            if (pmModel != null && !string.IsNullOrEmpty(pmModel.NameStyle))
                CacheManager.DrawString(CoreGame.Current.LightAncient, "字" + pmModel.NameStyle,
                            ContentPanel.backPos + new Vector2(22, 155), tranColor, false);
            #endregion 城主
            #region 内政对话
            CacheManager.Draw("MainGame\\GeneralTalk", ContentPanel.backPos + new Vector2(124, 12), tranColor);
            // Dialogue text is wrapped into lines of 14 characters and fades like the avatar.
            CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.SplitLineString(talk, 14),
                 ContentPanel.backPos + new Vector2(138, 18), Color.Black * (tranTime/0.5f), false);
            #endregion
            CacheManager.Draw("MainMenu\\Yuan", "Yuan", ContentPanel.backPos + new Vector2(100, 205), Color.White);
            nsTexture.Draw(tranAlpha);
            btSetMin.Alpha = btSetMax.Alpha = tranAlpha;
            btSetMin.Draw();
            btSetMax.Draw();
            CacheManager.DrawString(CoreGame.Current.LightAncient, "当前可用银两" + InAppPaymentBase.Current.GetCredit()+"两", 
                ContentPanel.backPos + new Vector2(100, 152), SeasonColor.DarkRed * tranAlpha, false);
            btBuy.Draw();
            CacheManager.DrawString(CoreGame.Current.LightAncient, btBuy.Name, btBuy.Position + new Vector2(0, 3),
                (btBuy.MouseOver ? Color.White : Color.White), 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f, false);
            btConfirm.Draw();

            // The progress message set by the confirm button is drawn in red until the end step
            // clears it.
            if (!string.IsNullOrEmpty(message)) {
                CacheManager.DrawString(CoreGame.Current.LightAncient, message,
                  ContentPanel.backPos + new Vector2(260, 378), Color.Red * tranAlpha, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f,false);
            }

            CacheManager.DrawString(CoreGame.Current.LightAncient, "添加后的银两，不可再用于其它进度。", 
                ContentPanel.backPos + new Vector2(100, 420), Color.Black * tranAlpha, 0f, Vector2.Zero, 0.8f, 
                SpriteEffects.None, 0f,false);
            DrawAfter();
        }

        /// <summary>
        /// Static so the confirm button and the popup's exit handler can close the panel. It clears
        /// the panel reference and main view on CityViewScreen if present, otherwise on
        /// MainGameScreen.
        /// </summary>
        public static void ExitView() {
            if (CityViewScreen.Current != null) {
                CityViewScreen.Current.creditPanel = null;
                CityViewScreen.Current.MainContentView = MainContentView.None;
            } else if (MainGameScreen.Current != null) {
                MainGameScreen.Current.creditPanel = null;
                MainGameScreen.Current.MainContentView = MainContentView.None;
            }
        }

        /// <summary>
        /// Only MainGameScreen's reference is cleared here; the view state is left unchanged.
        /// </summary>
        public override void Exit() {
            base.Exit();
            if (MainGameScreen.Current != null) {
                MainGameScreen.Current.creditPanel = null;
            }
        }

        #endregion Override
    }
}
