namespace RalmeNex.Enums
{
    /// <summary>
    /// Screens reachable from the navigation control.
    /// </summary>
    public enum NavigationItem {
        WELCOME,
        LIVE,
        COMPARE,
        SCREENSHOTS,
        RESPONSIVE,
        ANALYTICS,
        TEST_MANAGER,
        SELENIUM,
        SETTINGS
    }
}
