/*
 * Shared defaults: a ten-second timeout and the application name used in paths.
 */
namespace RalmeNex.UI.Tests.Helpers
{
    public static class TestSettingsHelper
    {
        public static int TimeoutSec = 10;
        public static string ApplicationName = "RalmeNex";
    }
}
