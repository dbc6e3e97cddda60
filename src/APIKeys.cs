/// <summary>
/// Exposes the analytics username and password as public compile-time string constants.
/// </summary>
public static class APIKeys
{
    public const string ANALYTICS_USERNAME = "<ANALYTICS_USERNAME>";
    public const string ANALYTICS_PASSWORD = "<ANALYTICS_PASSWORD>";
}
