// Stands in for the platform's billing service (the app store selling the real-money products): lists them, answers every purchase unpaid unless a test's own MarkPaid call paid it.
using System.Collections.Generic;

namespace Billing
{
    public class BillingProduct
    {
        public string ID;
        public string Title;
        public string Description;
        public string Price;
    }

    public static class BillingService
    {
        public static readonly List<BillingProduct> Products = new List<BillingProduct>
        {
            new BillingProduct { ID = "coins.small", Title = "Pouch of Coins", Description = "1,000 coins", Price = "$0.99" },
            new BillingProduct { ID = "coins.large", Title = "Chest of Coins", Description = "6,000 coins", Price = "$4.99" },
        };

        // The purchases asked for, in order (what a test looks at to see the store was reached).
        public static readonly List<string> Requests = new List<string>();

        private static readonly HashSet<string> _paid = new HashSet<string>();

        // For tests only: the next purchase of this product is answered paid.
        public static void MarkPaid(string productID)
        {
            _paid.Add(productID);
        }

        // True when the purchase was paid.
        public static bool Purchase(string productID)
        {
            Requests.Add(productID);
            return _paid.Remove(productID);
        }
    }
}
