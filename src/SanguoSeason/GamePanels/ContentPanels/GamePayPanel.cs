/*
 * Shows one in-app payment item and a buy button whose label and behaviour depend on the global
 * pay mode, login state and whether the item is already owned. The constructor copies the item's
 * category picture, title and description into the base panel and wires the button; pressing it
 * either sends the user to the account screen, closes the panel or starts a purchase. Update reads
 * the shared InAppPaymentBase.message every frame, re-enables the button once that message is no
 * longer the loading text, and relabels the button. Exit empties the screen's static GamePayPanel
 * slot.
 */
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SeasonContracts;
namespace SanguoSeason.GamePanels.ContentPanels
{
    public class GamePayPanel : ViewPanelBase
    {
        ButtonTexture btBuy;
        public GamePay gamePay;//游戏充值数据
        private bool preBuy = false;//先前是否购买
        public GamePayPanel(GamePay pay)
        {
            gamePay = pay;

            // Resets the shared purchase message, so Update starts from an empty message rather
            // than text left by an earlier purchase.
            InAppPaymentBase.message = "";
            if (gamePay != null)
            {
                categoryPic = "MainMenu\\" + gamePay.Category;
                categoryTitle = gamePay.Title;
                categoryDesc = gamePay.Desc;
            }
            SetPositions();
            btBuy = new ButtonTexture("Share\\Button2", "Button2", Position + new Vector2(211, 360))
            {
                ID = pay.ID,
                ViewText = pay.Price,
                ViewTextScale = 0.8f,
                ViewTextPos = new Vector2(43, 3),
                ViewTextColor1 = Color.Black
            };
            btBuy.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
            {
                // Login is required when PayMode is neither Normal nor Pay, and in Pay mode only
                // for "Credit6"; without a user that has info, the account screen is pushed and
                // nothing else happens.
                if (SeasonBase.Current.PayMode != PayMode.Normal)
                {
                    if (SeasonBase.Current.PayMode != PayMode.Pay || gamePay.ID == "Credit6")
                    {
                        if (Session.GameUser == null || !Session.GameUser.HasUserInfo(true))
                        {
                            CoreGame.Current.ScreenManager.AddScreen(new GameScreens.AccountGameScreen());
                            return;
                        }
                    }
                }
                string userPayID = (sender as ButtonTexture).ID;

                // Treated as already bought: in Pay mode every item except "Credit6", otherwise
                // whatever ContainProduct reports owned. Such a press just closes the panel,
                // matching the "关闭本页" (close this page) label set in Update.
                if ((SeasonBase.Current.PayMode == PayMode.Pay && gamePay.ID != "Credit6") ||
                    (SeasonBase.Current.PayMode != PayMode.Pay && InAppPaymentBase.Current.ContainProduct(userPayID)))
                {
                    this.Exit();
                    return;
                }
                // Stays disabled until Update sees a message other than the loading text.
                btBuy.Enable = false;
                InAppPaymentBase.Current.PurchaseProduct(GameUserAction.BuyProduct.ToString(), userPayID, null);

            };
        }
        public override void Update(Vector2 pos, float elapsed)
        {
            btBuy.Update();
            message = InAppPaymentBase.Current.TransMessage(InAppPaymentBase.message);
            //先记录下购买状态
            bool nowBuy = (SeasonBase.Current.PayMode == PayMode.Pay || InAppPaymentBase.Current.ContainProduct(gamePay.ID));
            //当之前未购买到本地购买成功，发送购买成功提示
            if (!preBuy && nowBuy && gamePay.ID != "Credit6" && message == "信息调取中，请稍候……")
            {
                // Replaces the loading text ("retrieving information, please wait") with a success
                // message once the item counts as bought, so the button is re-enabled below on the
                // same frame.
                message = "恭喜，购买成功，谢谢！";
            }
            // Any other message, including the success text above, re-enables the button.
            if (message != "信息调取中，请稍候……")
            {
                btBuy.Enable = true;
            }
            // Same mode test as the press handler's login gate, but without the "Credit6" case.
            if (SeasonBase.Current.PayMode != PayMode.Normal && SeasonBase.Current.PayMode != PayMode.Pay &&
                (Session.GameUser == null || !Session.GameUser.HasUserInfo(true)))
            {
                btBuy.ViewText = "需先登陆";
                btBuy.ViewTextPos = new Vector2(25, 3);
            }
            else
            {
                if (nowBuy && gamePay.ID != "Credit6")
                {
                    btBuy.ViewText = "关闭本页";
                }
                else
                {
                    // An empty price from the store shows "无效项目" (invalid item) instead.
                    string price = InAppPaymentBase.Current.GetPrice(gamePay.ID);
                    if (!string.IsNullOrEmpty(price))
                    {
                        btBuy.ViewText = price;
                    }
                    else
                    {
                        btBuy.ViewText = "无效项目";
                    }
                }
                // Fixed word labels use LightAncient at x 25; a price containing "两" moves to x 45
                // to clear the icon Draw puts at offset (8, 2); any other price uses LightAncientM
                // at x 3.
                if (btBuy.ViewText == "了解详情" || btBuy.ViewText == "无效项目" || btBuy.ViewText == "加载中.." || btBuy.ViewText == "关闭本页" || btBuy.ViewText == "需先登陆")
                {
                    btBuy.ViewFont = CoreGame.Current.LightAncient;
                    btBuy.ViewTextPos = new Vector2(25, 3);
                }
                else if (btBuy.ViewText.Contains("两"))
                {
                    btBuy.ViewFont = CoreGame.Current.LightAncient;
                    btBuy.ViewTextPos = new Vector2(45, 3);
                }
                else
                {
                    btBuy.ViewFont = CoreGame.Current.LightAncientM;
                    btBuy.ViewTextPos = new Vector2(3, 3);
                }
            }
            base.Update(pos, elapsed);
        }
        public override void Draw()
        {
            base.Draw();
            btBuy.Draw();
            // The icon is scaled 0.8 by 0.6 and faded by aoe together with the panel.
            if (btBuy.ViewText.Contains("两"))
            {
                CacheManager.Draw("MainMenu\\Yuan", "Yuan", btBuy.Position + new Vector2(8, 2), Color.White * aoe, new Vector2(0.8f, 0.6f));
            }
        }
        public override void Exit()
        {
            base.Exit();
            GameScreens.SeasonGameScreen.GamePayPanel = null;
        }
    }
}
