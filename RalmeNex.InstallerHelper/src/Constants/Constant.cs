using RalmeNex.Shared.Helper;

namespace RalmeNex.Constants
{
    public class Constant
    {
        public static string HistoryFilename = "History.dat";
        public static string SettingsFolderName = PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex";
        public static string LicenseKeyFilename = "InstallKey.xml";
    }
}
