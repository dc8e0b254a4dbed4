// Stand-in for the app store that the desktop build buys packs from. No store is reachable here:
// every purchase comes back unpaid and a restore finds nothing bought.
namespace SanguoSeason
{
    public static class StoreService
    {
        /// <summary>
        /// True when the store took payment for the product.
        /// </summary>
        public static bool RequestProductPurchase(string productId)
        {
            return false;
        }

        public static string[] GetPurchasedProducts()
        {
            return new string[0];
        }
    }
}
