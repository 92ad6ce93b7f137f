/*
 * Holds a fulfillment transaction's resulting coin totals, and creates its ID and item lists
 * empty, so callers can add to them at once.
 */
using System.Collections.Generic;

namespace Purchase {
    public class FulfillmentTransaction : PurchaseModule.Fulfillment.IFulfillmentTransaction{
        public List<string> Ids { get; } = new List<string>();
        public int CommonCoin{ get; set; }
        public int FreeCoin { get; set; }
        public int PaidCoin { get; set; }
        public List<PurchaseModule.Fulfillment.IFulfillmentItem> FulfillmentItems { get; } = new List<PurchaseModule.Fulfillment.IFulfillmentItem>();
    }
}
