namespace PurchaseModule.Fulfillment
{
    /// <summary>
    /// One product to be fulfilled.
    /// </summary>
    public interface IFulfillmentItem
    {
        string ProductId { get; }
        string OrderId { get; }
    }
}
