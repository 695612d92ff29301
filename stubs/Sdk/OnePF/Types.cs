// Stand-in for the OpenIAB billing plug-in: its data types.
using System.Collections.Generic;

namespace OnePF
{
    public enum OptionsVerifyMode { VERIFY_ONLY_KNOWN }

    public enum SearchStrategy { INSTALLER_THEN_BEST_FIT }

    public class Options
    {
        public bool checkInventory = true;
        public OptionsVerifyMode verifyMode;
        public SearchStrategy storeSearchStrategy;
        public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
    }

    /// <summary>
    /// This purchase carries only Sku and PurchaseState, while the plug-in's purchase also holds
    /// the order id, token, signature and developer payload.
    /// </summary>
    public class Purchase
    {
        public string Sku { get; set; }
        public int PurchaseState { get; set; }
    }

    public class Inventory
    {
        readonly List<Purchase> purchases;

        internal Inventory(IEnumerable<Purchase> purchases)
        {
            this.purchases = new List<Purchase>(purchases);
        }

        public Purchase GetPurchase(string sku)
        {
            return purchases.Find(p => p.Sku == sku);
        }

        public override string ToString()
        {
            return "{purchases: [" + string.Join(", ", purchases.ConvertAll(p => p.Sku)) + "]}";
        }
    }
}
