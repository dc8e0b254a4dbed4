/*
 * Wraps Google Play in-app billing for the PlayStore channel and defers to InAppPaymentBase for
 * every other channel or pay mode. InitService opens a static connection whose OnConnected handler
 * wires the billing events, queries prices for playItems into _products and reloads owned
 * purchases. GetPrice and StorePay read _products, so they only work after that query finishes.
 * Ids starting with "credit" are consumed after purchase so they can be bought again, while other
 * ids are recorded through AddProduct. Silver credit lives in GameManager.Session.GameUser.Credit
 * and is only ever decreased here, then written to GameUser.jso.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Widget;
using Xamarin.InAppBilling;

namespace SanguoSeason
{
    /// <summary>
    /// List adapter over a caller-supplied purchase list; Items returns that same list, so items
    /// added through it show up in the indexer and in Count.
    /// </summary>
    public class PurchaseAdapter : BaseAdapter<Purchase>
    {
        private Android.App.Activity _context;
        private IList<Purchase> _purchases;

        public override Purchase this[int position]
        {
            get { return _purchases[position]; }
        }

        public IList<Purchase> Items
        {
            get { return _purchases; }
        }

        public override int Count
        {
            get { return _purchases.Count; }
        }

        public PurchaseAdapter(Android.App.Activity context, IList<Purchase> purchases)
        {
            _context = context;
            _purchases = purchases;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return convertView;
        }
    }
    public class InAppPayment : InAppPaymentBase
    {
        /// <summary>
        /// Store ids are in mixed case; they are lowered before the inventory query and every
        /// lookup lowers its id too, so matching against _products is by lowercase id.
        /// </summary>
        public static string[] playItems = new[] { "Credit6"
        , "HeroLiuBei", "SeaAdventure", "CustomGen", "CustomBattle", "CloudSave", "SouthChina", "YingXiongZhuLu", "JingZhouChiBi"
        , "GongChengLueDi", "NanZhengBeiZhan", "YingXiongManYi"};

		/// <summary>
		/// Static, so one connection is shared by all instances; InitService replaces it on each
		/// call, including calls made through Restore.
		/// </summary>
		public static InAppBillingServiceConnection _serviceConnection;
        static PurchaseAdapter _purchasesAdapter;
		static IList<Product> _products;

        public event EventHandler<EventArgs> OnPriceLoaded;
        public override void InitService()
        {
            if (SeasonBase.Current.Channel == "PlayStore")
            {
                try
                {
                    // Passes four key parts and an index array to Utilities.Security.Unify; its
                    // result is the key the billing connection is built with.
                    var publKey = Utilities.Security.Unify(new[]
					{
						"PLAY_LICENSE_KEY_PART_1",
						"PLAY_LICENSE_KEY_PART_2",
						"PLAY_LICENSE_KEY_PART_3",
						"PLAY_LICENSE_KEY_PART_4"}, new[] { 0, 1, 2, 3 });
                    _serviceConnection = new InAppBillingServiceConnection(Season.Activity1, publKey);
                    // All billing handlers are attached and the queries run inside this callback,
                    // so none of them touch BillingHandler before Connect has succeeded.
                    _serviceConnection.OnConnected += () =>
                    {
                        //Attach all handlers
                        _serviceConnection.BillingHandler.OnGetProductsError += (responseCode, ownedItems) =>
                        {
                            SanguoSeason.Tools.WebTools.PrintDebugView("Error getting products");
                        };
                        _serviceConnection.BillingHandler.OnInvalidOwnedItemsBundleReturned += (ownedItems) =>
                        {
                            SanguoSeason.Tools.WebTools.PrintDebugView("Invalid owned items bundle returned");
                        };
                        _serviceConnection.BillingHandler.OnProductPurchasedError += (responseCode, sku) =>
                        {
                            SanguoSeason.Tools.WebTools.PrintDebugView($"Error purchasing item {sku}");
                        };
                        _serviceConnection.BillingHandler.OnPurchaseConsumedError += (responseCode, token) =>
                        {
                            SanguoSeason.Tools.WebTools.PrintDebugView("Error consuming previous purchase");
                        };
                        _serviceConnection.BillingHandler.InAppBillingProcesingError += (message) =>
                        {
                            SanguoSeason.Tools.WebTools.PrintDebugView($"In app billing processing error {message}");
                        };
                        // Every purchased id is recorded with AddProduct; ids starting with
                        // lowercase "credit" are then also consumed so the same item can be bought
                        // again.
                        _serviceConnection.BillingHandler.OnProductPurchased += (response, purchase, purchaseData, purchaseSignature) =>
                        {
                            SanguoSeason.Tools.SeasonTools.SendErrMsg("支付返回" + purchase.ProductId, null);
                            InAppPaymentBase.Current.AddProduct(purchase.ProductId);
                            if (purchase.ProductId.StartsWith("credit"))
                            {
                                //允许商品可重复购买
                                ConsumeProduct(purchase);
                            }
                        };

                        // GetInventory is not awaited, so LoadPurchasedItems runs while the price
                        // query may still be pending; pricesLoaded stays false until that query
                        // returns a list.
                        GetInventory();
                        LoadPurchasedItems();

                    };

                    _serviceConnection.Connect();
                }
                catch (Exception ex)
                {
                    SanguoSeason.Tools.SeasonTools.SendErrMsg("InitService()", ex);
                }
            }
            else base.InitService();
        }

        //getprice only does UI work since query inventory has done it already
        public override string GetPrice(string id)
        {
            if (SeasonBase.Current.Channel == "PlayStore")
            {
                try
                {
                    // Returns the store price only once GetInventory has filled _products; until
                    // then, for an unknown id, or after an exception, the result is an empty
                    // string.
                    if (_products != null)
                    {
                        Product pr = _products.FirstOrDefault(p => p.ProductId == id.ToLower());
                        if (pr != null) return pr.Price;
                    }
                }
                catch (Exception exp)
                {
                    SanguoSeason.Tools.SeasonTools.SendErrMsg("GetPrice" + id.ToLower(), exp);
                }
            }
            else { return base.GetPrice(id); }
            return "";
        }
        public override string AddCredit(int number)
        {
            // Resets message so text from an earlier call isn't returned; an empty string on
            // return means the deduction succeeded.
            message = "";
            if (SeasonBase.Current.Channel == "PlayStore")
            {
                try
                {
                    int current = 0;
                    if (string.IsNullOrEmpty(GameManager.Session.GameUser.Credit))
                    {
                        GameManager.Session.GameUser.Credit = "0";
                    }
                    // On a failed parse current stays 0 and only a warning is logged, so any
                    // deduction then fails the check below.
                    if (!int.TryParse(GameManager.Session.GameUser.Credit, out current))
                    {
                        SanguoSeason.Tools.WebTools.TakeWarnMsg("用户银两解析失败:" + GameManager.Session.GameUser.Credit + " " + SeasonContracts.CommonTools.NullToString(GameManager.Session.GameUser.Credit),
                            "AddProduct:", null);
                    }
                    // Only deductions are accepted, and only if the balance stays non-negative:
                    // with current 100, number -30 saves 70, while number 5 returns
                    // "WrongNumber:100 5" and number -120 returns "WrongNumber:100 -120", leaving
                    // the balance unchanged.
                    if (current + number >= 0 && number < 0)
                    {
                        GameManager.Session.GameUser.Credit = (current + number).ToString();
                        // The new balance is persisted right away to GameUser.jso.
                        SanguoSeason.Tools.SimpleSerializer.SerializeJsonFile<SeasonContracts.GameUser>(GameManager.Session.GameUser, "GameUser.jso", true, true);
                    }
                    else
                    {
                        message = "WrongNumber:" + current + " " + number;
                    }
                }
                catch (Java.Lang.Exception exp)
                {
                    // Only Java.Lang.Exception is caught here; the message becomes "Error" and the
                    // failure is reported with the attempted amount.
                    message = "Error";
                    SanguoSeason.Tools.SeasonTools.SendErrMsg("ConsumeCredit:" + number, exp);
                }
            }
            else message = base.AddCredit(number);
            return message;
        }

        public override void PurchaseProduct(string action, string product, string silvers)
        {
            // Only the Common pay mode is handled here; BuyProduct goes to the store for
            // SanguoSeason and, in CreatorsSeason, only for ids starting with "SilverCoins", while
            // everything else falls to the base class.
            if (SeasonBase.Current.PayMode == PayMode.Common)
            {
                if (action == "BuyProduct") //consume after purchasing
                {
                    if (SeasonBase.Product == "SanguoSeason")
                    {
                        StorePay(product);
                    }
                    else if (SeasonBase.Product == "CreatorsSeason")
                    {
                        if (product.StartsWith("SilverCoins"))
                        {
                            StorePay(product);
                        }
                        else
                        {
                            base.PurchaseProduct(action, product, silvers);
                        }

                    }
                }
                else if (action == "BuyBattle")
                {
                    if (SeasonBase.Product == "SanguoSeason")
                    {
                        // Battle items are paid with silver: an unparseable silvers string leaves
                        // silver at 0, AddCredit(0) fails its negative-only check, and the item is
                        // not granted. With silvers "50" and credit 80, credit becomes 30 and
                        // AddProduct runs.
                        int silver = 0;
                        int.TryParse(silvers, out silver);
                        if (string.IsNullOrEmpty(AddCredit(0 - silver)))
                        {
                            AddProduct(product);
                        }
                    }
                    else if (SeasonBase.Product == "CreatorsSeason")
                    {
                        base.PurchaseProduct(action, product, silvers);
                    }
                }
            }
            else base.PurchaseProduct(action, product, silvers);
        }

        private void StorePay(string product)
        {
            try
            {
                //consume after purchasing
                if (_products != null)
                {
                    // Matches by lowercase id, like GetPrice; while _products is still null the
                    // purchase is not started.
                    Product pr = _products.FirstOrDefault(p => p.ProductId == product.ToLower());

                    _serviceConnection.BillingHandler.BuyProduct(pr);
                };
            }
            catch (Exception exp)
            {
                SanguoSeason.Tools.SeasonTools.SendErrMsg("InAppPayment.PurchaseProduct(product)" + product.ToLower(), exp);
            }
        }
        public override void Restore()
        {
            // Restoring on Play means reconnecting: the new connection's OnConnected handler
            // re-queries inventory and reloads owned purchases.
            if (SeasonBase.Current.Channel == "PlayStore")
                InitService();
            else
            {
                base.Restore();
            }
        }
        public static void RemoveObserver()
        {
            if (SeasonBase.Current.Channel == "PlayStore")
            {
                if (_serviceConnection != null) _serviceConnection.Disconnect();
            }
        }

        static async Task GetInventory()
        {
            // Cleared first so callers see prices as not loaded while the query runs; it stays
            // false if the query returns null.
            InAppPaymentBase.pricesLoaded = false;
            List<string> productIds = playItems.Select(pl => pl.ToLower()).ToList();
            //for querying sale information
            _products = await _serviceConnection.BillingHandler.QueryInventoryAsync(productIds, "inapp");

            if (_products == null) return;
            InAppPaymentBase.pricesLoaded = true;
        }


        /// <summary>
        ///确认商品被成功购买
        /// </summary>
        static void LoadPurchasedItems()
        {
            // The owned list is cleared and rebuilt only when GetPurchases returns a list; credit
            // purchases are consumed instead of recorded.
            var purchases = _serviceConnection.BillingHandler.GetPurchases("inapp");

            if (purchases != null)
            {
                InAppPaymentBase.ClearProducts();
                foreach (Purchase p in purchases)
                {
                    if (p.ProductId.StartsWith("credit"))
                    {
                        ConsumeProduct(p);
                    }
                    else
                    {
                        InAppPaymentBase.Current.AddProduct(p.ProductId);
                    }
                }
            }
        }


        public static void ConsumeProduct(Purchase purchase)
        {
            _serviceConnection.BillingHandler.ConsumePurchase(purchase);
        }

        static void UpdatePurchasedItems()
        {
            // Appends the current purchases to the adapter's list and refreshes it; without an
            // adapter nothing happens.
            var purchases = _serviceConnection.BillingHandler.GetPurchases("inapp");
            if (_purchasesAdapter != null)
            {
                foreach (var item in purchases)
                    _purchasesAdapter.Items.Add(item);
                _purchasesAdapter.NotifyDataSetChanged();
            }
        }
    }
}
