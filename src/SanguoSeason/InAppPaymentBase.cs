using System;
using System.Linq;
using SanguoSeason.GameManager;
using SanguoSeason.Tools;
using SeasonContracts;

namespace SanguoSeason
{
    /// <summary>
    /// Packs and silver. Owned packs and the silver balance are those of Session.GameUser; silver
    /// is spent through the server, packs are bought from the platform's store (StoreService).
    /// </summary>
    public class InAppPaymentBase
    {
        static readonly InAppPaymentBase current = new InAppPayment();

        public static InAppPaymentBase Current
        {
            get { return current; }
        }

        public static bool pricesLoaded = false;

        /// <summary>
        /// State of the last purchase: the loading text while it runs, then a code for TransMessage.
        /// </summary>
        public static string message = "";

        const string Loading = "信息调取中，请稍候……";

        public event EventHandler OnProductPurchased;

        public static void ClearProducts()
        {
            Session.GameUser.Products = "";
        }

        /// <summary>
        /// Takes up the packs the store already knows as bought. Prices come with the server status.
        /// </summary>
        public virtual void InitService()
        {
            foreach (string product in StoreService.GetPurchasedProducts())
            {
                AddProduct(product);
            }
        }

        public bool ContainProduct(string id)
        {
            GamePay gamePay = null;
            return ContainProduct(id, ref gamePay);
        }

        /// <summary>
        /// Whether the pack is owned; gamePay receives its description (the server's first, else
        /// the game data's) either way.
        /// </summary>
        public bool ContainProduct(string id, ref GamePay gamePay)
        {
            gamePay = null;
            if (ServerStatusManager.Current != null && ServerStatusManager.Current.GamePayList != null)
            {
                gamePay = ServerStatusManager.Current.GamePayList.FirstOrDefault(gp => gp.ID == id);
            }
            if (gamePay == null && Session.GameData != null && Session.GameData.GamePayList != null)
            {
                gamePay = Session.GameData.GamePayList.FirstOrDefault(gp => gp.ID == id);
            }
            if (Session.GameUser == null || string.IsNullOrEmpty(Session.GameUser.Products) || string.IsNullOrEmpty(id))
            {
                return false;
            }
            return Session.GameUser.Products.Split(',').Any(pr => string.Equals(pr.Trim(), id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The same for callers that pass out; outForm only tells it apart from the ref form.
        /// </summary>
        public bool ContainProduct(string id, out GamePay gamePay, bool outForm = true)
        {
            gamePay = null;
            return ContainProduct(id, ref gamePay);
        }

        public void AddProduct(string id)
        {
            if (!ContainProduct(id))
            {
                Session.GameUser.Products = string.IsNullOrEmpty(Session.GameUser.Products) ? id : Session.GameUser.Products + "," + id;
            }
            SimpleSerializer.SerializeJsonFile<GameUser>(Session.GameUser, "GameUser.jso", true, true);
            if (OnProductPurchased != null)
            {
                OnProductPurchased(this, EventArgs.Empty);
            }
        }

        public virtual string GetPrice(string id)
        {
            ServerStatus status = ServerStatusManager.Current;
            if (status != null && status.GamePayList != null)
            {
                GamePay pay = status.GamePayList.FirstOrDefault(gp => gp.ID == id);
                if (pay != null)
                {
                    return pay.Price ?? "";
                }
            }
            if (status != null && status.GamePriceList != null)
            {
                GamePrice price = status.GamePriceList.FirstOrDefault(gp => gp.Item == id);
                if (price != null)
                {
                    return price.Price ?? "";
                }
            }
            if (Session.GameData != null && Session.GameData.GamePayList != null)
            {
                GamePay pay = Session.GameData.GamePayList.FirstOrDefault(gp => gp.ID == id);
                if (pay != null)
                {
                    return pay.Price ?? "";
                }
            }
            return "";
        }

        public string GetCredit()
        {
            if (Session.GameUser == null || string.IsNullOrEmpty(Session.GameUser.Credit))
            {
                return "0";
            }
            return Session.GameUser.Credit;
        }

        /// <summary>
        /// Spends silver (number is negative) from the account on the server. "" on success, else
        /// the reason.
        /// </summary>
        public virtual string AddCredit(int number)
        {
            if (number >= 0)
            {
                return "WrongNumber:" + GetCredit() + " " + number;
            }
            string status = "", warn = "";
            GameUser user = SeasonTools.GameUserAction(new GameUser()
            {
                Action = GameUserAction.ConsumeCredit.ToString(),
                UserIdentity = SeasonTools.GetUserIdentity(),
                PassWord = Session.GameUser.PassWord,
                Credit = (0 - number).ToString()
            }, ref status, ref warn);
            if (user == null)
            {
                return string.IsNullOrEmpty(status) ? "Error" : status;
            }
            GameUserManager.SaveGameUser(user);
            return "";
        }

        /// <summary>
        /// BuyBattle pays a market battle with the account's silver on the server; any other action
        /// buys the pack from the store.
        /// </summary>
        public virtual void PurchaseProduct(string action, string product, string silvers)
        {
            message = Loading;
            new SeasonTask(() =>
            {
                try
                {
                    if (action == GameUserAction.BuyBattle.ToString())
                    {
                        string status = "", warn = "";
                        GameUser user = SeasonTools.GameUserAction(new GameUser()
                        {
                            Action = action,
                            UserIdentity = SeasonTools.GetUserIdentity(),
                            PassWord = Session.GameUser.PassWord,
                            Products = product,
                            Credit = silvers
                        }, ref status, ref warn);
                        if (user == null)
                        {
                            message = string.IsNullOrEmpty(status) ? "Error" : status;
                            return;
                        }
                        GameUserManager.SaveGameUser(user);
                        message = "Success";
                        if (OnProductPurchased != null)
                        {
                            OnProductPurchased(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        StorePurchase(product);
                    }
                }
                catch (Exception ex)
                {
                    message = "Error";
                    SeasonTools.SendErrMsg("PurchaseProduct:" + product, ex);
                }
            }).Start();
        }

        /// <summary>
        /// Loads the prices and payments again and takes up what the store knows as bought.
        /// </summary>
        public virtual void Restore()
        {
            pricesLoaded = false;
            new SeasonTask(() =>
            {
                ServerStatusManager.RequestServer();
                InitService();
            }).Start();
        }

        public string TransMessage(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return "";
            }
            if (code == "Success")
            {
                return "恭喜，购买成功，谢谢！";
            }
            if (code == "Cancelled")
            {
                return "购买未完成，商店未收到付款。";
            }
            if (code == "NotEnoughUserCredit")
            {
                return "银两不足，请先获取白银。";
            }
            if (code == "Error")
            {
                return "购买出错，请检查网络后重试。";
            }
            if (code.StartsWith("WrongNumber"))
            {
                return "银两数目有误。";
            }
            return WordTools.TransStatusWords(code);
        }

        /// <summary>
        /// Buys a pack from the store and then calls done.
        /// </summary>
        public void BeginPay(string store, string product, EventHandler done)
        {
            message = Loading;
            new SeasonTask(() =>
            {
                StorePurchase(product);
                if (done != null)
                {
                    done(this, EventArgs.Empty);
                }
            }).Start();
        }

        public void ClearProductPurchased()
        {
            OnProductPurchased = null;
        }

        void StorePurchase(string product)
        {
            if (StoreService.RequestProductPurchase(product))
            {
                AddProduct(product);
                message = "Success";
            }
            else
            {
                message = "Cancelled";
            }
        }
    }
}
