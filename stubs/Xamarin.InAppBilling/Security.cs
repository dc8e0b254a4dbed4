// Stand-in for the key helper of the Xamarin.InAppBilling component, in the namespace where
// InAppPayment.cs looks for it (Utilities.Security).
using System.Linq;

namespace SanguoSeason.Utilities
{
    public static class Security
    {
        /// <summary>
        /// Joins the parts of the store key in the given order.
        /// </summary>
        public static string Unify(string[] element, int[] order)
        {
            return string.Concat(order.Select(index => element[index]));
        }
    }
}
