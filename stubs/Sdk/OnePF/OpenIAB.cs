// Stand-in for the OpenIAB billing plug-in: the store answers unpaid unless a test allows one purchase.
using System.Collections.Generic;

namespace OnePF
{
    public static class OpenIAB
    {
        // Set only by a test; the next purchase consumes it and succeeds.
        public static bool nextPurchaseSucceeds;

        internal static readonly List<Purchase> owned = new List<Purchase>();

        // For tests: forgets the owned purchases, the queued answers and the flag.
        public static void Reset()
        {
            owned.Clear();
            OpenIABEventManager.queue.Clear();
            nextPurchaseSucceeds = false;
        }

        public static void init(Options options)
        {
            OpenIABEventManager.AnswerSupported();
        }

        public static void queryInventory(string[] skus)
        {
            OpenIABEventManager.AnswerInventory(new Inventory(owned));
        }

        public static void purchaseProduct(string sku, string payload)
        {
            if (!nextPurchaseSucceeds)
            {
                OpenIABEventManager.AnswerPurchaseFailed(-1, "unpaid: no store here");
                return;
            }
            nextPurchaseSucceeds = false;
            var purchase = new Purchase { Sku = sku, PurchaseState = 0 };
            owned.Add(purchase);
            OpenIABEventManager.AnswerPurchased(purchase);
        }

        public static void consumeProduct(Purchase purchase)
        {
            if (owned.Remove(purchase))
            {
                OpenIABEventManager.AnswerConsumed(purchase);
            }
            else
            {
                OpenIABEventManager.AnswerConsumeFailed("not owned: " + purchase.Sku);
            }
        }
    }

    public static class OpenIAB_Android
    {
        public const string STORE_GOOGLE = "com.google.play";
    }
}
