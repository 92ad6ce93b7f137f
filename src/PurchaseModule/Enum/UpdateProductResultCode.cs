namespace PurchaseModule.Enum
{
    /// <summary>
    /// Result of updating product information.
    /// </summary>
    public enum UpdateProductResultCode
    {
        Success,
        Failed,
    }
}
