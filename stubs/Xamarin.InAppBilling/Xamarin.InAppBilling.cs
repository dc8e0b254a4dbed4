// Stand-in for the Xamarin.InAppBilling component (Google Play billing) that InAppPayment.cs
// uses when the channel is "PlayStore". No Play store is reachable here: the connection comes
// up with no products on sale, nothing bought, and every purchase is answered as cancelled.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;

namespace Xamarin.InAppBilling
{
    public class Product
    {
        public string ProductId { get; set; }

        public string Price { get; set; }
    }

    public class Purchase
    {
        public string ProductId { get; set; }
    }

    public class InAppBillingHandler
    {
        /// <summary>
        /// Play's response code for a purchase the user did not complete.
        /// </summary>
        const int UserCanceled = 1;

        public event Action<int, object> OnGetProductsError;
        public event Action<object> OnInvalidOwnedItemsBundleReturned;
        public event Action<int, string> OnProductPurchasedError;
        public event Action<int, string> OnPurchaseConsumedError;
        public event Action<string> InAppBillingProcesingError;
        public event Action<int, Purchase, string, string> OnProductPurchased;

        public Task<IList<Product>> QueryInventoryAsync(List<string> skuList, string itemType)
        {
            return Task.FromResult<IList<Product>>(new List<Product>());
        }

        public void BuyProduct(Product product)
        {
            if (OnProductPurchasedError != null)
            {
                OnProductPurchasedError(UserCanceled, product != null ? product.ProductId : "");
            }
        }

        public IList<Purchase> GetPurchases(string itemType)
        {
            return new List<Purchase>();
        }

        public bool ConsumePurchase(Purchase purchase)
        {
            return false;
        }
    }

    public class InAppBillingServiceConnection
    {
        public event Action OnConnected;

        public InAppBillingHandler BillingHandler { get; private set; }

        public InAppBillingServiceConnection(Activity activity, string publicKey)
        {
            BillingHandler = new InAppBillingHandler();
        }

        public void Connect()
        {
            if (OnConnected != null)
            {
                OnConnected();
            }
        }

        public void Disconnect()
        {
        }
    }
}
