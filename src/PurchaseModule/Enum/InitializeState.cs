namespace PurchaseModule.Enum
{
    /// <summary>
    /// Initialization progress of the purchase module.
    /// </summary>
    public enum InitializeState
    {
        None,
        Running,
        Done,
    }
}
