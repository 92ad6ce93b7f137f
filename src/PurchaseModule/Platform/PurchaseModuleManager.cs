/*
 * Static front of the purchase module: Init stores the handler, listener and logger and moves
 * InitializeState to Running. Purchases are refused until something sets InitializeState to Done
 * through its public setter. Purchase sets IsPurchaseRunning before calling the handler, and only
 * FinishFulfillment, Reset or a new Init clear it. This enforces one purchase at a time. Refusals
 * are reported to the listener as result codes, not thrown.
 */
using System;
using System.Collections.Generic;
using PurchaseModule.Enum;
using PurchaseModule.Fulfillment;
using PurchaseModule.Log;
using PurchaseModule.Product;

namespace PurchaseModule.Platform
{
    /// <summary>
    /// Entry of the purchase module: holds the platform handler, the result listener and the
    /// known products, and passes each call to the handler. One purchase runs at a time.
    /// </summary>
    public static class PurchaseModuleManager
    {
        /// <summary>
        /// Seconds that must pass between two resumes of pending purchases.
        /// </summary>
        public static double ResumeIntervalSecond = 60;

        public static ProductManager ProductManager { get; } = new ProductManager();

        public static IPurchaseResultListener PurchaseResultListener { get; private set; }

        /// <summary>
        /// Init sets only Running; Purchase is accepted only once this is Done.
        /// </summary>
        public static InitializeState InitializeState { get; set; } = InitializeState.None;

        public static bool IsInitialized => InitializeState == InitializeState.Done;

        public static bool IsPurchaseRunning { get; private set; }

        private static IPlatformHandler handler;
        private static Action<LogLevel, string, string> logger;

        public static void Init(IPlatformHandler platformHandler, IPurchaseResultListener resultListener, IEnumerable<string> productList, Action<LogLevel, string, string> log)
        {
            // Handler and listener are required, but log may be null because Log calls it with ?.
            // .
            if (platformHandler == null) throw new ArgumentNullException(nameof(platformHandler));
            if (resultListener == null) throw new ArgumentNullException(nameof(resultListener));

            handler = platformHandler;
            PurchaseResultListener = resultListener;
            logger = log;
            // Re-running Init drops a purchase left running.
            IsPurchaseRunning = false;
            InitializeState = InitializeState.Running;
            Log(LogLevel.Info, "Init");
            handler.Init(productList);
        }

        public static IReadOnlyCollection<ProductInfo> GetProducts(IEnumerable<string> productIds)
        {
            return ProductManager.GetProducts(productIds);
        }

        public static void UpdateProducts(IEnumerable<string> productList)
        {
            // Before Init this does nothing and reports nothing to the listener.
            if (handler == null)
            {
                return;
            }
            handler.UpdateProducts(productList);
        }

        public static void Purchase(string productId, string accountId)
        {
            // The order of checks sets the result code: a call before Init gets Disabled even if a
            // purchase is running. Before Init the listener can be null, hence ?. here only.
            if (handler == null || !IsInitialized)
            {
                PurchaseResultListener?.OnPurchaseFinished(PurchaseResultCode.Disabled, null);
                return;
            }
            if (IsPurchaseRunning)
            {
                PurchaseResultListener.OnPurchaseFinished(PurchaseResultCode.AlreadyRunning, null);
                return;
            }
            // A product not found in ProductManager gets NoProduct and nothing is sent to the
            // handler.
            if (!ProductManager.Contains(productId))
            {
                PurchaseResultListener.OnPurchaseFinished(PurchaseResultCode.NoProduct, null);
                return;
            }
            Log(LogLevel.Info, "Purchase " + productId);
            // Set before the handler call, so a Purchase made during that call gets
            // AlreadyRunning.
            IsPurchaseRunning = true;
            handler.Purchase(productId, accountId);
        }

        public static void FinishFulfillment(IFulfillmentTransaction fulfillmentTransaction)
        {
            // Cleared first, so even an empty or rejected fulfillment lets the next purchase
            // start.
            IsPurchaseRunning = false;
            if (handler == null)
            {
                return;
            }
            // handler is non-null only after Init, which also set a non-null listener, so the
            // listener needs no null check here.
            if (fulfillmentTransaction == null || fulfillmentTransaction.FulfillmentItems.Count == 0)
            {
                PurchaseResultListener.OnPurchaseFinished(PurchaseResultCode.NoFulfillmentTransaction, fulfillmentTransaction);
                return;
            }
            Log(LogLevel.Info, "FinishFulfillment");
            handler.FinishFulfillment(fulfillmentTransaction);
        }

        public static void Resume()
        {
            handler?.Resume();
        }

        /// <summary>
        /// Drops a purchase left running, so another can start.
        /// </summary>
        public static void Reset()
        {
            // The flag is cleared even when no handler is set.
            IsPurchaseRunning = false;
            handler?.Reset();
        }

        private static void Log(LogLevel level, string message)
        {
            // Every entry is tagged with this class name as its second argument.
            logger?.Invoke(level, "PurchaseModuleManager", message);
        }
    }
}
