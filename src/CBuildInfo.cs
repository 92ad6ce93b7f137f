/// <summary>
/// Holds the build timestamp as a compile-time string constant.
/// </summary>
public class CBuildInfo
{
    public const string BUILD_TIMESTAMP = "2021/02/09 14:23";
}
