/*
 * Calls that PurchaseModuleManager forwards to one store's implementation; the manager checks its
 * own state first, so Purchase and FinishFulfillment arrive only after those checks pass.
 */
using System.Collections.Generic;
using PurchaseModule.Fulfillment;

namespace PurchaseModule.Platform
{
    /// <summary>
    /// One platform's store, driven by PurchaseModuleManager.
    /// </summary>
    public interface IPlatformHandler
    {
        void Init(IEnumerable<string> productList);
        void UpdateProducts(IEnumerable<string> productList);
        void Purchase(string productId, string accountId);
        void FinishFulfillment(IFulfillmentTransaction fulfillmentTransaction);
        void Resume();
        void Reset();
    }
}
