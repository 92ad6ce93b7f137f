/*
 * Static front for the purchase module; callers poll its public flags instead of awaiting results.
 * Initialize gives the module a platform handler and a private listener, and the listener forwards
 * init, product-update and purchase-finished events to the private static handlers here. A
 * purchase goes from Purchase to the module and then to OnPurchaseFinished, which stores the
 * result code and, on success, writes the coin totals and drops kept responses.
 * FulfillmentCallback runs a separate path that calls the shop API before finishing fulfillment.
 * All state is static and shared.
 */
using PurchaseModule;
using PurchaseModule.Enum;
using PurchaseModule.Fulfillment;
using PurchaseModule.Product;
using PurchaseModule.Platform;
using PurchaseModule.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using Network.Actions;
using UnityEngine;

namespace Purchase
{
    public static class PurchaseManager
    {
		/// <summary>
		/// Polling flags: Purchase clears the purchase pair, and GetResultMessage and
		/// OnPurchaseSucceeded set them. UpdateProducts and its result handler own the product
		/// pair, and FulfillmentCallback owns the PAS pair.
		/// </summary>
		public static bool m_PurchaseFinish = false;
        public static bool m_bPurchaseSucceeded = false;
		public static bool m_bProductUpdating = false;
        public static bool m_bProductUpdateSuccess = false;
        public static bool m_bPasActionIsRunning = false;
        public static bool m_bPasActionIsSucceeded = false;

        /// <summary>
        /// Purchase responses kept until fulfillment is finished.
        /// </summary>
        public static readonly Dictionary<string, PurchaseResponse> PurchaseResponsesForDebug = new Dictionary<string, PurchaseResponse>();

        /// <summary>
        /// This callback is never cleared, so every later successful update result invokes it
        /// again.
        /// </summary>
        private static Action<IReadOnlyCollection<ProductInfo>> updateProductsCallback = null;

        /// <summary>
        /// Whether any kept purchase response exists.
        /// </summary>
        public static bool Consumable => PurchaseResponsesForDebug.Any();

        /// <summary>
        /// Whether initialization succeeded.
        /// </summary>
        public static bool IsInitSuccess() => m_InitResultCode == InitResultCode.Success;

        /// <summary>
        /// Whether the last purchase succeeded.
        /// </summary>
        public static bool IsPurchaseSuccess() => m_PurchaseResultCode == PurchaseResultCode.Success;

        /// <summary>
        /// Whether the last purchase was cancelled.
        /// </summary>
        public static bool IsPurchaseCancel() => m_PurchaseResultCode == PurchaseResultCode.Cancelled;

        /// <summary>
        /// Whether the last purchase was deferred.
        /// </summary>
        public static bool IsPurchaseDeferred() => m_PurchaseResultCode == PurchaseResultCode.Deferred;

        /// <summary>
        /// Initialization result.
        /// </summary>
        public static InitResultCode m_InitResultCode;

        /// <summary>
        /// Purchase result.
        /// </summary>
        public static PurchaseResultCode m_PurchaseResultCode;

        /// <summary>
        /// Last purchase response.
        /// </summary>
        public static PurchaseResponse m_PurchaseResponse;

		/// <summary>
		/// Whether the module is initialized.
		/// </summary>
		public static bool IsInitialized => PurchaseModuleManager.IsInitialized;

		/// <summary>
		/// Whether a purchase is running.
		/// </summary>
		public static bool IsPurchaseRunning => PurchaseModuleManager.IsPurchaseRunning;

		/// <summary>
		/// Gets product information.
		/// </summary>
		public static IReadOnlyCollection<ProductInfo> GetProducts(IEnumerable<string> productIds)
		{
			return PurchaseModuleManager.GetProducts(productIds);
		}

		/// <summary>
		/// Initializes.
		/// </summary>
		public static void Initialize(IEnumerable<string> productList)
		{
            // The handler gets FulfillmentCallback and no GameObject. OnInitResult stores every
            // init report, so IsInitSuccess reflects the latest one.
            PurchaseModuleManager.Init(new TORVATRAHandler(null, FulfillmentCallback), new PurchaseResultListener(), productList, Log.LogUtil.PurchaseLog);
        }

		/// <summary>
		/// Updates product information.
		/// </summary>
		public static void UpdateProducts(IEnumerable<string> productList, Action<IReadOnlyCollection<ProductInfo>> callback)
		{
			// The module is reset and the flags are set before the request, because the result may
			// arrive before UpdateProducts returns.
			PurchaseModuleManager.Reset();
			m_bProductUpdating = true;
			m_bProductUpdateSuccess = false;
			updateProductsCallback = callback;
			PurchaseModuleManager.UpdateProducts(productList);
		}

		/// <summary>
		/// Purchase.
		/// </summary>
		public static void Purchase(string productId, string accountId)
		{
            // Reset state.
			m_bPasActionIsSucceeded = false;
			// m_PurchaseResultCode is not reset and keeps the previous result until
			// GetResultMessage overwrites it, so read it only after m_PurchaseFinish turns true.
			m_bPurchaseSucceeded = false;
			m_PurchaseFinish = false;

            // Purchase.
            PurchaseModuleManager.Purchase(productId, accountId);
		}

        /// <summary>
        /// Finishes fulfillment of the kept purchase responses.
        /// </summary>
        public static void Consume()
        {
            // The coin totals start from the current repository values. OnPurchaseSucceeded later
            // writes a transaction's totals back and saves them.
            var transaction = new FulfillmentTransaction
            {
                PaidCoin = Repository.CoinRepository.PaidCoin,
                FreeCoin = Repository.CoinRepository.FreeCoin,
                CommonCoin = Repository.CoinRepository.CommonCoin,
            };

            // Every kept response id is included, so a successful finish lets OnPurchaseSucceeded
            // remove them all.
            transaction.Ids.AddRange(PurchaseResponsesForDebug.Select(x => x.Key));
            // Receipts from all kept responses are flattened, and duplicate ProductId and OrderId
            // pairs collapse through anonymous-type value equality. For example, two responses
            // that both hold (p1, o1), plus one that holds (p2, o2), give two items.
            var products = PurchaseResponsesForDebug.SelectMany(x => x.Value.Receipts.Select(y => new {y.ProductId, y.OrderId})).Distinct();

            transaction.FulfillmentItems.AddRange(products.Select(x => new FulfillmentItem { ProductId = x.ProductId, OrderId = x.OrderId }));
           
            PurchaseModuleManager.FinishFulfillment(transaction);
        }

        public static void Resume()
        {
            PurchaseModuleManager.Resume();
        }
        
        private static void OnPurchaseSucceeded(IFulfillmentTransaction fulfillmentTransaction)
        {
            // The cast yields null for any other transaction type, including the handler's own
            // nested one. In that case the coin lines print empty values and no coins are saved or
            // responses removed, but m_bPurchaseSucceeded is still set.
            var transaction = fulfillmentTransaction as FulfillmentTransaction;
            var sb = new StringBuilder("購入しました。");
            sb.AppendLine();
            sb.AppendLine();
            var successList = new List<string>();
            var failureList = new List<string>();
            foreach (var item in fulfillmentTransaction.FulfillmentItems)
            {
                // Items flagged IsDuplicated go under the duplicate heading; items of any other
                // item type count as successes.
                if ((item as FulfillmentItem)?.IsDuplicated ?? false)
                {
                    failureList.Add(item.ProductId);
                }
                else
                {
                    successList.Add(item.ProductId);
                }
            }

            sb.AppendLine("成功:");
            sb.AppendLine(string.Join(Environment.NewLine, successList.Select(x => "   " + x)));    
            sb.AppendLine();
            sb.AppendLine("重複:");
            sb.AppendLine(string.Join(Environment.NewLine, failureList.Select(x => "   " + x)));    
            
            sb.AppendLine();
            sb.AppendLine(string.Format("CommonCoin={0}", transaction?.CommonCoin));
            sb.AppendLine(string.Format("FreeCoin={0}", transaction?.FreeCoin));
            sb.AppendLine(string.Format("PaidCoin={0}", transaction?.PaidCoin));
            
            if (transaction != null)
            {
                // The transaction's totals replace the repository values outright rather than
                // adding to them.
                Repository.CoinRepository.PaidCoin = transaction.PaidCoin;
                Repository.CoinRepository.FreeCoin = transaction.FreeCoin;
                Repository.CoinRepository.CommonCoin = transaction.CommonCoin;
                Repository.CoinRepository.Save();
                // Ids that are not kept, or that appear twice, are skipped without error.
                foreach (var id in transaction.Ids)
                {
                    if (PurchaseResponsesForDebug.ContainsKey(id))
                    {
                        PurchaseResponsesForDebug.Remove(id);
                    }
                }
            }

            m_bPurchaseSucceeded = true;
        }

        private static void FulfillmentCallback(PurchaseResponse purchaseResponse)
        {
            // This flag is cleared only by the three callbacks below, so it stays true if none of
            // them runs.
            m_bPasActionIsRunning = true;
            Debug.Log("FulfillmentCallback");
                // This id keys the kept response and is later added to the finished transaction's
                // Ids, so OnPurchaseSucceeded can remove that entry.
                string id = Guid.NewGuid().ToString();
                // StartCoroutine runs Fulfill up to its first yield before returning, so a failure
                // reported at once reaches the failure callback before the response is stored
                // below.
                Manager.SystemManager.StartCoroutine(Network.Actions.PasActions.Fulfill(purchaseResponse,
                    fulfillmentTransaction =>
                    {
                        Debug.Log("fulfill succeeded.");

                        // Call the shop API after the purchase has been granted.
                        _ReqApiShopExec(fulfillmentTransaction, 
                                        () =>
                                        {
                                            // This runs once per item whose shop call succeeds, so
                                            // a transaction with several items adds the id and
                                            // finishes fulfillment several times.
                                            fulfillmentTransaction.Ids.Add(id);
                                            PurchaseModuleManager.FinishFulfillment(fulfillmentTransaction);
                                            m_bPasActionIsRunning = false;
                                            m_bPasActionIsSucceeded = true;
                                        },
                                        () =>
                                        {
                                            m_bPasActionIsRunning = false;
                                            m_bPasActionIsSucceeded = false;
                                        }
                                        );
                       
                    },
                    () =>
                    {
                        // After a failure the response is still stored under its id, so Consumable
                        // becomes true and Consume can finish it later.
                        PurchaseModuleManager.Reset();
                        m_bPasActionIsRunning = false;
                        m_bPasActionIsSucceeded = false;
                    }));
                // The response is kept whatever the outcome, and it replaces m_PurchaseResponse as
                // the latest one.
                PurchaseResponsesForDebug.Add(id, purchaseResponse);
                m_PurchaseResponse = purchaseResponse;
        }
        
        private static void OnInitResult(InitResultCode resultCode) => m_InitResultCode = resultCode;
        private static void OnUpdateProductsResults(UpdateProductResultCode updateProductResultCode, IEnumerable<ProductInfo> products)
        {
	        if (updateProductResultCode == UpdateProductResultCode.Success)
	        {
		        // The products are materialized once, so the log and the callback see the same
		        // list.
		        var productInfos = products.ToList();
		        UnityEngine.Debug.Log($"update products succeeded - resultCode:{updateProductResultCode}{Environment.NewLine}" +
		                              string.Join(Environment.NewLine, productInfos.Select((x, i) => string.Join(Environment.NewLine,$"  [{i:000}] {x.Id}", $"    Currency: {x.Currency}", $"    Price: {x.Price}", $"    LocalizedPrice: {x.LocalizedPrice}", $"    LocalizedTitle: {x.LocalizedTitle}", $"    LocalizedDescription: {x.LocalizedDescription}")))
		                                    );

		        // The callback runs before m_bProductUpdateSuccess is set, so inside it the flag
		        // still reads false.
		        updateProductsCallback?.Invoke(productInfos);
                m_bProductUpdateSuccess = true;
	        }
	        else
	        {
		        m_bProductUpdateSuccess = false;
	        }

            // This is cleared on both branches after the success flag, so once it reads false,
            // m_bProductUpdateSuccess is already final.
            m_bProductUpdating = false;
        }
        
        private static void OnPurchaseFinished(PurchaseResultCode purchaseResultCode, IFulfillmentTransaction fulfillmentTransaction)
        {
            // Called first so that the result code and m_PurchaseFinish are stored for every
            // outcome.
            var resultMessage = GetResultMessage(purchaseResultCode);

            if (purchaseResultCode != PurchaseResultCode.Success)
            {
                // A failure shows an OK dialog with a system message and the code's message, and
                // skips OnPurchaseSucceeded, so coins and kept responses stay unchanged.
                string message = Galvarex.MD.DSystemMessage.GetMessage("M0001_08");

                new Galvarex.Game.CDialog(
				    Galvarex.Game.CDialog.EType.OK, 
				    message, 
				    GetResultMessage(purchaseResultCode), null
			    );

                return;
            }
            
            OnPurchaseSucceeded(fulfillmentTransaction);
        }

        /// <summary>
        /// Gets the purchase result message and stores the result.
        /// </summary>
        private static string GetResultMessage(PurchaseResultCode purchaseResultCode)
        {
         	// Store the result.
            m_PurchaseResultCode = purchaseResultCode;
            // Set for every result code, success or not.
            m_PurchaseFinish = true;
         	// Return the message.
            return _GetResultMessage(purchaseResultCode);
        }

		/// <summary>
		/// Gets the purchase result message.
		/// </summary>
		public static string _GetResultMessage(PurchaseResultCode purchaseResultCode)
		{
			// Codes that are not listed fall through to an empty message.
			switch (purchaseResultCode)
			{
				case PurchaseResultCode.Success:
					return "購入が成功しました。";
				case PurchaseResultCode.Disabled:  
					return "プラットフォームの課金が無効です。";
				case PurchaseResultCode.UnknownError:  
					return "商品の購入に失敗しました。\n接続状態をご確認ください。";
				case PurchaseResultCode.Cancelled:  
					return "購入をキャンセルしました。";
				case PurchaseResultCode.AlreadyPurchased:  
					return "すでに購入済みです。";
				case PurchaseResultCode.Deferred:  
					return "購入依頼中です。";
				case PurchaseResultCode.Pending:  
					return "保留中です。";
				case PurchaseResultCode.NoPurchased:  
					return "復元可能なアイテムがありません。";
				case PurchaseResultCode.NoProduct:  
					return "存在しない商品です。";
				case PurchaseResultCode.NoFulfillmentTransaction:  
					return "Orderが空です。";
				case PurchaseResultCode.AlreadyRunning:
					return "購入処理中です。";
			}

            return "";
		}

        #region PAS
        /// <summary>
        /// Runs the shop API for each fulfilled item.
        /// </summary>
        private static void _ReqApiShopExec(
            FulfillmentTransaction fulfillmentTransaction,
            Action onSucceeded,
            Action onFailure
            )
        {
            // Each item is handled on its own: a matched product group starts its own shop
            // coroutine, and an unmatched one calls onFailure at once. Both callbacks can
            // therefore run for one transaction, and an empty item list runs neither.
            foreach (IFulfillmentItem fulfillmentItem in fulfillmentTransaction.FulfillmentItems)
            {
                // Look up the product group of the item.
                Debug.Log("_ReqApiShopExec");

                // All product groups are loaded again for every item, and the first group whose
                // product ID matches is used.
                Dictionary<string, Galvarex.MD.DShopBuyProductGroupData> shopBuyProductGroups = Galvarex.MD.DShopBuyProductGroup.GetDataAll();
                string product_group_id = "";

                foreach (KeyValuePair<string, Galvarex.MD.DShopBuyProductGroupData> var in shopBuyProductGroups)
                {
                    if (var.Value.GetProductID() == fulfillmentItem.ProductId)
                    {
                        Debug.Log("find product group id: " + var.Key);
                        product_group_id = var.Key;
                        break;
                    }
                }

                // An empty id means no group matched this item's product.
                if (!String.IsNullOrEmpty(product_group_id))
                {
                    Manager.SystemManager.StartCoroutine(_ApiShopExec(product_group_id, onSucceeded, onFailure));
                }
                else
                {
                    Debug.Log("product group id not found.[" + fulfillmentItem.ProductId + "]");
                    if (onFailure != null)
                        onFailure();
                }
            }
        }


        /// <summary>
        /// Gets the shop ID for a product group.
        /// </summary>
        public static string GetShopID(string product_group_id)
        {
            // Returns the id of the first shop whose buy-product-group list contains the group, or
            // an empty id when none does.
            Dictionary<string, Galvarex.MD.DShopSettingData> shops = Galvarex.MD.DShopSetting.GetData();

            foreach (KeyValuePair<string, Galvarex.MD.DShopSettingData> var in shops)
            {
                if (Array.IndexOf(var.Value.m_sBuyProductGroup, product_group_id) >= 0)
                {
                    return var.Value.m_sID;
                }
            }
            return "";
        }

        /// <summary>
        /// Runs the shop API request.
        /// </summary>
        private static IEnumerator _ApiShopExec(string product_group_id, Action onSucceeded, Action onFailure)
        {
            // Wait while busy.
            yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);

            // Waiting first keeps this call from overlapping a request already in flight on the
            // shared request object.
            Galvarex.Network.CNetworkRequest.ReqApiShopExec(GetShopID(product_group_id), product_group_id, 1);

            // The outcome is read from the same shared status fields once connecting stops.
            yield return new WaitWhile(() => Galvarex.Network.CNetworkRequest.isStatusConnecting);

            if (Galvarex.Network.CNetworkRequest.isStatusError)
            {
                // Error SHO_401 is reported as success and SHO_400 as failure; any other error
                // code invokes neither callback.
                if (Galvarex.Network.CNetworkRequest.errorCode == "SHO_401")
                {
                    onSucceeded?.Invoke();
                }
                else if (Galvarex.Network.CNetworkRequest.errorCode == "SHO_400")
                {
                    onFailure?.Invoke();
                }
            }
            else
            {
                onSucceeded?.Invoke();
            }
        }
        #endregion

        /// <summary>
        /// Adapts the module's listener interface to the private static handlers, which is how
        /// results reach the shared flags.
        /// </summary>
        private class PurchaseResultListener : IPurchaseResultListener
        {
            public void OnInitResult(InitResultCode resultCode)
            {
                PurchaseManager.OnInitResult(resultCode);
            }

            public void OnUpdateProductsResults(UpdateProductResultCode productResultCode, IEnumerable<ProductInfo> products)
            {
                PurchaseManager.OnUpdateProductsResults(productResultCode, products);
            }

            public void OnPurchaseFinished(PurchaseResultCode purchaseResultCode, IFulfillmentTransaction fulfillmentTransaction)
            {
                PurchaseManager.OnPurchaseFinished(purchaseResultCode, fulfillmentTransaction);
            }
        }
    }
}
