/*
 * Holds one fulfilled product's order ID, granted coins and duplicate flag as settable properties.
 */
namespace Purchase {
	public class FulfillmentItem : PurchaseModule.Fulfillment.IFulfillmentItem {
		public string ProductId { get; set; }
		public string OrderId { get; set; }
		public int FreeCoin { get; set; }
		public int PaidCoin { get; set; }
		public bool IsDuplicated { get; set; }
	}
}
