// Stand-in for the app store's billing (UnityEngine.Purchasing), which the game's own
// IAPurchaser calls. It answers unpaid: every purchase fails, unless a test's own call sets
// Store.Pays.
using System;

namespace UnityEngine.Purchasing
{
    public static class Store
    {
        /// <summary>Whether purchases go through; only a test's own call sets it.</summary>
        public static bool Pays;

        public static void Purchase(string productId, Action<string> onPurchased, Action<string> onFailed)
        {
            if (Pays) onPurchased(productId);
            else onFailed(productId);
        }
    }
}
