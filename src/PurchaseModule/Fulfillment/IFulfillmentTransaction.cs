using System.Collections.Generic;

namespace PurchaseModule.Fulfillment
{
    /// <summary>
    /// The products fulfilled together.
    /// </summary>
    public interface IFulfillmentTransaction
    {
        List<IFulfillmentItem> FulfillmentItems { get; }
    }
}
