namespace PurchaseModule.Log
{
    /// <summary>
    /// Level of a purchase module log entry; its name is sent as "log_level".
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
    }
}
