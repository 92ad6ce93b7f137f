/// <summary>
/// Holds a server URL and a list of product strings.
/// </summary>
public class AppSettings
{
    public string   ServerUrl;
    public string[] ProductList;
}
