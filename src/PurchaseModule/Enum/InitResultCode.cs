namespace PurchaseModule.Enum
{
    /// <summary>
    /// Result of initializing the purchase module.
    /// </summary>
    public enum InitResultCode
    {
        Success,
        Failed,
        Disabled,
    }
}
