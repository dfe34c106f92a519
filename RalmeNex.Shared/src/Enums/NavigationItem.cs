/*
 * Navigation targets valued 0 to 10 by position (WELCOME is 0, Updates is 10); every name after
 * Updates is an alias of one of these eleven.
 */
namespace RalmeNex.Enums
{
    public enum NavigationItem {
        WELCOME,
        LIVE,
        COMPARE,
        SCREENSHOTS,
        RESPONSIVE,
        ANALYTICS,
        TEST_MANAGER,
        SELENIUM,
        SETTINGS,
        News,
        Updates,
        /// <summary>
        /// A switch can use only one name per value, because two case labels with the same constant
        /// do not compile.
        /// </summary>
        Welcome = WELCOME,
        Default = WELCOME,
        Live = LIVE,
        LiveTest = LIVE,
        Testing = LIVE,
        Compare = COMPARE,
        Comparison = COMPARE,
        Scan = COMPARE,
        Screenshot = SCREENSHOTS,
        Screenshots = SCREENSHOTS,
        ScreenshotTests = SCREENSHOTS,
        TAKE_SCREENSHOT = SCREENSHOTS,
        /// <summary>
        /// History has value 3, the same as SCREENSHOTS, so it selects the same item.
        /// </summary>
        History = SCREENSHOTS,
        Responsive = RESPONSIVE,
        SPACE_BROWSING = RESPONSIVE,
        Analytics = ANALYTICS,
        Tests = ANALYTICS,
        TestManager = TEST_MANAGER,
        EditView = TEST_MANAGER,
        TESTSUITE = TEST_MANAGER,
        Selenium = SELENIUM,
        SeleniumGrid = SELENIUM,
        Settings = SETTINGS
    }
}
