/*
 * Lists the features a browser supports; the names after SELENIUM are aliases that share the value
 * of a base member.
 */
namespace RalmeNex.Enums
{
    public enum BrowserCapability
    {
        REPORT,
        SCREENSHOT,
        LIVE,
        COMPARE,
        SELENIUM,
        Livetest = LIVE,
        Desktop = LIVE,
        DesktopMode = LIVE,
        Reporting = REPORT,
        Screenshots = SCREENSHOT,
        Compare = COMPARE,
        DesktopBrowser = COMPARE,
        SmartphoneBrowser = COMPARE,
        Selenium = SELENIUM,
        WebDriverLocal = SELENIUM,
        /// <summary>
        /// All has no initializer, so it takes the previous member's value plus one: WebDriverLocal
        /// is SELENIUM (4), so All is 5.
        /// </summary>
        All
    }
}
