/*
 * Platform handler that builds products from master data and completes purchases locally, with no
 * store involved. Purchase wraps the product id in a one-item transaction and passes it to the
 * module's FinishFulfillment. This handler's FinishFulfillment reports Success for any transaction
 * it receives. Product lists are stored in the module's ProductManager, then reported as a
 * successful update followed by a successful init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PurchaseModule.Enum;
using PurchaseModule.Fulfillment;
using PurchaseModule.Log;
using PurchaseModule.Product;
using UnityEngine;

namespace PurchaseModule.Platform
{
    /// <summary>
    /// Platform handler for TORVATRA.
    /// </summary>
    public class TORVATRAHandler : IPlatformHandler
    {
        private readonly GameObject gameObject;
        private readonly Action<PurchaseResponse> fulfillmentCallback;

        private ProductManager ProductManager => PurchaseModuleManager.ProductManager;
        private IPurchaseResultListener PurchaseResultListener => PurchaseModuleManager.PurchaseResultListener;

        public TORVATRAHandler(GameObject gameObject, Action<PurchaseResponse> fulfillmentCallback)
        {
            // Only the callback is required; gameObject may be null, and PurchaseManager passes
            // null.
            if (fulfillmentCallback == null) throw new ArgumentNullException(nameof(fulfillmentCallback));

            this.gameObject = gameObject;
            this.fulfillmentCallback = fulfillmentCallback;
        }

        public void Init(IEnumerable<string> productList)
        {
            var list = productList.ToArray();

            // Load product information.
            UpdateProducts(list);
            // Mark initialization as done.
            PurchaseModuleManager.InitializeState = InitializeState.Done;
            // Success is reported unconditionally once the products are set.
            PurchaseResultListener.OnInitResult(InitResultCode.Success);
        }

        /// <summary>
        /// Registers product information.
        /// </summary>
        public void SetProduct(IEnumerable<ProductInfo> productList)
        {
            // Same sequence as Init: store the products, then report a successful update and a
            // successful init.
            ProductManager.Clear();
            ProductManager.SetProducts(productList);

            // Notify the product update result.
            PurchaseResultListener.OnUpdateProductsResults(UpdateProductResultCode.Success, productList);

            // Mark initialization as done.
            PurchaseModuleManager.InitializeState = InitializeState.Done;
            PurchaseResultListener.OnInitResult(InitResultCode.Success);
        }

        private void PurchaseKitLog(int type, string tag, string message)
        {
        }

        public void Purchase(string productId, string accountId)
        {
            var fulfillmentTransaction = new FulfillmentTransaction();
            // Only ProductId is set, so OrderId stays null.
            fulfillmentTransaction.FulfillmentItems.Add(new FulfillmentItem{ProductId = productId});
            PurchaseModuleManager.FinishFulfillment(fulfillmentTransaction);
        }


        public void FinishFulfillment(IFulfillmentTransaction fulfillmentTransaction)
        {
            PurchaseResultListener.OnPurchaseFinished(PurchaseResultCode.Success, fulfillmentTransaction);
        }

        public void Resume()
        {
        }

        /// <summary>
        /// Updates product information from the master data.
        /// </summary>
        public void UpdateProducts(IEnumerable<string> productList)
        {
			// The query is lazy: each enumeration calls CreateProduct again and builds new
			// ProductInfo objects.
			IEnumerable<ProductInfo> productInfos = productList.Select(id=>CreateProduct(id));
            ProductManager.Clear();
            ProductManager.SetProducts(productInfos);
			PurchaseResultListener.OnUpdateProductsResults(UpdateProductResultCode.Success, productInfos);
        }

		/// <summary>
		/// Create product
		/// </summary>
		private static ProductInfo CreateProduct(string productID)
		{
			var productGroup = Galvarex.MD.DShopBuyProductGroup.GetData(Galvarex.Home.CShopBilling.GetProductGroupID(productID));
			ProductInfo info = new ProductInfo();
			info.Id = productID;
			info.LocalizedTitle = productGroup.m_sProdGroupName;
			info.LocalizedDescription = productGroup.m_sProdAppealTxt;
			info.Currency = "JPY";
			// A currency quantity of 120 gives Price 120 and a LocalizedPrice of a backslash
			// followed by 120.
			info.Price = (double)productGroup.m_iCurrencyQuantity;
			info.LocalizedPrice = "\\" + info.Price.ToString();

			return info;
		}

        public void Reset(){}

        private class FulfillmentTransaction : IFulfillmentTransaction
        {
            /// <summary>
            /// These nested types carry only items and ids, so a consumer that casts to a different
            /// transaction type gets null.
            /// </summary>
            public List<IFulfillmentItem> FulfillmentItems { get; } = new List<IFulfillmentItem>();
        }

        private class FulfillmentItem : IFulfillmentItem
        {
            public string ProductId { get; set; }
            public string OrderId { get; set; }
        }
    }
}
