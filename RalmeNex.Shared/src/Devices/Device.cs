/*
 * Loads and caches a table of browser and device configurations keyed by browser id. The first
 * call to either static lookup runs createBrowserConfigurations. That method tries to download
 * devices_new.json into an application data folder, falling back to a file of that name in the
 * working directory when no downloaded copy exists. It keeps only entries whose minVersion is not
 * above the running assembly's version, then appends the user's custom devices, built on the
 * APPLE_IPHONE_8 entry. Each instance carries screen size, capability flags and per-OS executable
 * and download details, from which GetLogo and CanRunLocalVersion derive their results.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using RalmeNex.Shared.Helpers;
using System.Reflection;
using RalmeNex.Shared.Helper;
using log4net;

namespace RalmeNex.Devices
{

    public class BrowserConfiguration
    {
        /// <summary>
        /// Logger for this class; here it records a failed download at debug level.
        /// </summary>
        static ILog log = LogManager.GetLogger(typeof(BrowserConfiguration));

        /// <summary>
        /// Cache that stays null until the first lookup and is then filled once by
        /// createBrowserConfigurations. Keys are the browser ids exactly as read from the JSON,
        /// plus upper-cased custom device names. GetBrowserConfiguration upper-cases its query, so
        /// an id containing lower-case letters can only be found through
        /// GetAllBrowserConfigurations.
        /// </summary>
        static IDictionary<string, BrowserConfiguration> BrowserConfigurations;

        /// <summary>
        /// Returns the cached dictionary object itself, building it on the first call, so any
        /// change a caller makes to it is seen by every later lookup.
        /// </summary>
        public static IDictionary<string, BrowserConfiguration> GetAllBrowserConfigurations()
        {
            if (BrowserConfigurations == null)
            {
                createBrowserConfigurations();
            }
            return BrowserConfigurations;
        }

        



        /// <summary>
        /// Case-insensitive lookup: "apple_iphone_8" is searched as "APPLE_IPHONE_8". A null or
        /// empty id, or an id not in the table, returns null instead of throwing.
        /// </summary>
        public static BrowserConfiguration GetBrowserConfiguration(string browser)
        {
            if (string.IsNullOrEmpty(browser))
            {
                return null;
            }
            browser = browser.ToUpper();
            if (BrowserConfigurations == null)
            {
                createBrowserConfigurations();
            }
            return BrowserConfigurations.ContainsKey(browser) ? BrowserConfigurations[browser] : null;
        }

        /// <summary>
        /// Dictionary key for this entry; GetLogo also checks whether it starts with "IE".
        /// </summary>
        public string browser { get; set; }
        public string name { get; set; }
        public string manufacturer { get; set; }
        public string useragent { get; set; }
        public string type { get; set; }
        public string os { get; set; }
        public int osversion { get; set; }
        public bool isMobileBrowser { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        /// <summary>
        /// Device pixel ratio; for custom devices it comes from CustomDevice.PixelRatio.
        /// </summary>
        public double density { get; set; }
        /// <summary>
        /// CanRunLocalVersion compares this to "ie"; custom devices get "custom".
        /// </summary>
        public string canIUseBrowser { get; set; }
        public string canIUseVersion { get; set; }
        public bool supportsReporting { get; set; }
        public bool supportsScreenshots { get; set; }
        public bool supportsLiveTest { get; set; }
        public bool supportsCompare { get; set; }
        public bool supportsSelenium { get; set; }
        public bool supportsMac { get; set; }
        public bool supportsWindows { get; set; }
        public bool supportsLinux { get; set; }
        public bool runsInVM { get; set; }
        public string externalExecutable_windows { get; set; }
        public string externalExecutable_mac { get; set; }
        public string externalExecutable_linux { get; set; }
        public string driverExecutable_windows { get; set; }
        public string driverExecutable_mac { get; set; }
        public string driverExecutable_linux { get; set; }
        public string downloadUrl_windows { get; set; }
        public string downloadUrl_mac { get; set; }
        public string downloadUrl_linux { get; set; }
        public bool supportsDirectScreenshots { get; set; }
        public bool supportsSplitScreenshots { get; set; }
        public string WebDriver { get; set; }
        /// <summary>
        /// Only has an effect in CanRunLocalVersion, together with canIUseBrowser "ie" and a
        /// Windows host.
        /// </summary>
        public bool tryLocal { get; set; }
        public string minVersion { get; set; }
        public double downloadSize_windows { get; set; }
        public double downloadSize_linux { get; set; }
        public double downloadSize_mac { get; set; }



        /// <summary>
        /// Maps os and manufacturer to an image resource name, small by default or the 128x128
        /// variant when large is true. Matching is case-sensitive, so values such as "mac" and
        /// "Windows" must be spelled exactly. Custom devices get the Chrome images. On Windows the
        /// manufacturer decides, and Microsoft is split into IE or Edge by the browser id prefix.
        /// An unlisted Windows manufacturer, or an unlisted os, returns null. Example: os "Android"
        /// with large false gives "androidlogo".
        /// </summary>
        public string GetLogo(bool large = false)
        {

            if (os.Equals("custom"))
            {
                if (large)
                {
                    return "chrome_128x128";
                }
                else
                {
                    return "chromelogo";
                }
            }

            switch (os)
            {
                case "Windows":
                    switch (manufacturer)
                    {
                        case "Microsoft":
                            if (browser.StartsWith("IE"))
                            {
                                return large ? "internet_explorer_128x128" : "ielogo";
                            }
                            else
                            {
                                return large ? "edge_128x128" : "edge_32x32";
                            }
                        case "Mozilla":
                            return large ? "firefox_128x128" : "fflogo";
                        case "Google":
                            return large ? "chrome_128x128" : "chromelogo";
                        case "Apple":
                            return large ? "safari_128x128" : "safarilogo";
                        case "Opera":
                            return large ? "opera_128x128" : "operalogo";
                    }
                    break;
                case "BlackBerry":
                    return large ? "blackberry_128x128" : "blackberry";
                case "Android":
                    return large ? "android_128x128" : "androidlogo";
                case "iOS":
                    return large ? "ios_128x128" : "iphonelogo";
                case "WP":
                    return large ? "windows_phone_128x128" : "windowsphone";
                case "mac":
                    return large ? "safari_128x128" : "safarilogo";
            }

            return null;

        }

        /// <summary>
        /// Sets only the id; custom devices use this constructor and fill the remaining fields
        /// through an object initializer.
        /// </summary>
        public BrowserConfiguration(string browser)
        {
            this.browser = browser;
        }

        /// <summary>
        /// Json.NET uses this constructor when reading devices_new.json. The JSON keys deviceWidth,
        /// deviceHeight and pixelDensity feed width, height and density, and the other fields are
        /// set through their property setters afterwards.
        /// </summary>
        [JsonConstructor]
        public BrowserConfiguration(string browser, string name, bool isMobileBrowser, int deviceWidth, int deviceHeight, double pixelDensity)
        {
            this.browser = browser;
            this.name = name;
            this.isMobileBrowser = isMobileBrowser;
            this.height = deviceHeight;
            this.width = deviceWidth;
            this.density = pixelDensity;
        }

        

        static void createBrowserConfigurations()
        {
            // The dictionary is assigned before loading starts. Because of this, the
            // GetBrowserConfiguration call further down sees a non-null table and reads from it
            // instead of starting another build.
            BrowserConfigurations = new Dictionary<string, BrowserConfiguration>();

            string commonDataFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Hosts other than Windows use the per-user local application data folder instead of
            // the shared one.
            if (PlatformHelper.RunningPlatform() != RalmeNex.Shared.Enums.Platform.Windows)
            {
                commonDataFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }

            // Resolves to <data folder>/MultiBrowser/devices_new.json or <data
            // folder>/RalmeNex/devices_new.json, depending on PlatformHelper.IsMultibrowser.
            String lDevicesJSONfileName = commonDataFolder + System.IO.Path.DirectorySeparatorChar + (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex") + System.IO.Path.DirectorySeparatorChar + "devices_new.json";
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile("https://devices.example/devices_new.json", lDevicesJSONfileName);
                }
            }
            catch (WebException wex)
            {
                // A failed download is only logged; a copy left at the same path by an earlier
                // download, if any, is then read.
                log.Debug("Could not download devices_new.json", wex);
            }
            // Falls back to devices_new.json relative to the current working directory when
            // nothing exists at the data-folder path.
            if (!File.Exists(lDevicesJSONfileName))
            {
                lDevicesJSONfileName = "devices_new.json";
            }
            DevicesList devicesList = JsonConvert.DeserializeObject<DevicesList>(File.ReadAllText(lDevicesJSONfileName));

            // Version of the assembly containing this class, compared with each entry's
            // minVersion.
            Version versionToCheck = Assembly.GetExecutingAssembly().GetName().Version;

            foreach (BrowserConfiguration bc in devicesList.configurations)
            {
                Version browserMinVersion = new Version(bc.minVersion);
                if (versionToCheck >= browserMinVersion)
                {
                    // Add throws on a duplicate key, so browser ids in the JSON must be unique
                    // among the entries that pass the version check.
                    BrowserConfigurations.Add(bc.browser, bc);
                }
            }

            // The iPhone 8 entry supplies the driver, executable and download-URL fields for every
            // custom device, so it must have passed the version filter above.
            BrowserConfiguration customDeviceTemplate = GetBrowserConfiguration("APPLE_IPHONE_8");
            // Each custom device becomes a mobile Chrome-driven entry keyed by its upper-cased
            // name. Add throws if that name matches an existing id or another custom name that
            // differs only in case.
            foreach (Shared.Models.CustomDevice custom in CustomDevicesHelper.GetCustomDevices())
            {
                BrowserConfigurations.Add(custom.Name.ToUpper(), new BrowserConfiguration(custom.Name.ToUpper())
                {
                    density = custom.PixelRatio,
                    height = custom.Height,
                    width = custom.Width,
                    isMobileBrowser = true,
                    name = custom.Name,
                    runsInVM = false,
                    supportsCompare = true,
                    supportsLinux = true,
                    supportsLiveTest = true,
                    supportsMac = true,
                    supportsScreenshots = true,
                    supportsSplitScreenshots = true,
                    supportsWindows = true,
                    useragent = custom.UserAgent,
                    os = "custom",
                    manufacturer = "[Custom]",
                    canIUseBrowser = "custom",
                    canIUseVersion = "0",
                    downloadUrl_linux = customDeviceTemplate.downloadUrl_linux,
                    downloadUrl_mac = customDeviceTemplate.downloadUrl_mac,
                    downloadUrl_windows = customDeviceTemplate.downloadUrl_windows,
                    driverExecutable_linux = customDeviceTemplate.driverExecutable_linux,
                    driverExecutable_mac = customDeviceTemplate.driverExecutable_mac,
                    driverExecutable_windows = customDeviceTemplate.driverExecutable_windows,
                    externalExecutable_linux = customDeviceTemplate.externalExecutable_linux,
                    externalExecutable_mac = customDeviceTemplate.externalExecutable_mac,
                    externalExecutable_windows = customDeviceTemplate.externalExecutable_windows,
                    WebDriver = "ChromeDriver"
                });
            }

            

        }



        /// <summary>
        /// True only when tryLocal is set, canIUseBrowser is exactly "ie" and the host is Windows;
        /// every other combination returns false.
        /// </summary>
        public bool CanRunLocalVersion()
        {
            if (tryLocal && canIUseBrowser.Equals("ie") && PlatformHelper.RunningPlatform() == RalmeNex.Shared.Enums.Platform.Windows)
            {
                return true;
            }
            return false;
        }



    }

    /// <summary>
    /// Root object of devices_new.json; its configurations array is turned into
    /// BrowserConfiguration entries through the JsonConstructor overload.
    /// </summary>
    public class DevicesList
    {
        public List<BrowserConfiguration> configurations { get; set; }
    }

}
