namespace PurchaseModule.Enum
{
    /// <summary>
    /// Result of a purchase. The module's own codes (Success ... AlreadyRunning) and the codes of
    /// the store purchase run (Succeeded ... IntervalHasNotPassed, SUCCESS, ITEM_ALREADY_OWNED).
    /// </summary>
    public enum PurchaseResultCode
    {
        Success,
        Disabled,
        UnknownError,
        Cancelled,
        AlreadyPurchased,
        Deferred,
        Pending,
        NoPurchased,
        NoProduct,
        NoFulfillmentTransaction,
        AlreadyRunning,

        Succeeded,
        InvalidProdcutId,
        ProcessFailed,
        ServerVerificationFailed,
        IntervalHasNotPassed,

        SUCCESS,
        ITEM_ALREADY_OWNED,
    }
}
