/*
 * Callbacks that carry the purchase module's results back to the game.
 */
using System.Collections.Generic;
using PurchaseModule.Enum;
using PurchaseModule.Fulfillment;
using PurchaseModule.Product;

namespace PurchaseModule.Platform
{
    /// <summary>
    /// Receives the results of the purchase module.
    /// </summary>
    public interface IPurchaseResultListener
    {
        void OnInitResult(InitResultCode resultCode);
        void OnUpdateProductsResults(UpdateProductResultCode productResultCode, IEnumerable<ProductInfo> products);
        /// <summary>
        /// PurchaseModuleManager itself calls this with a null transaction when it refuses a
        /// purchase before the handler is reached.
        /// </summary>
        void OnPurchaseFinished(PurchaseResultCode purchaseResultCode, IFulfillmentTransaction fulfillmentTransaction);
    }
}
