namespace RalmeNex.Enums
{
    /// <summary>
    /// Features a browser can take part in.
    /// </summary>
    public enum BrowserCapability
    {
        REPORT,
        SCREENSHOT,
        LIVE,
        COMPARE,
        SELENIUM
    }
}
