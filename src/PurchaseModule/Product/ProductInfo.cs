/*
 * Holds a numeric Price with its Currency and a ready-to-show LocalizedPrice; nothing here checks
 * that they agree.
 */
namespace PurchaseModule.Product
{
    /// <summary>
    /// Store information of one product.
    /// </summary>
    public class ProductInfo
    {
        public string Id { get; set; }
        public string LocalizedTitle { get; set; }
        public string LocalizedDescription { get; set; }
        public string Currency { get; set; }
        public double Price { get; set; }
        public string LocalizedPrice { get; set; }
    }
}
