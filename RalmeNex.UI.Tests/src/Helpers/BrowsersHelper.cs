/*
 * Picks browser configurations for UI tests from the catalogue that
 * BrowserConfiguration.GetAllBrowserConfigurations returns, keyed by canIUseBrowser family
 * ("firefox", "chrome", "ie", "edge", "opera"). The list methods keep the entries whose support
 * flag matches the platform PlatformHelper reports, and the "latest" methods take the top entry of
 * a family. The "Validation" methods turn a configuration's canIUseVersion into a prefixed version
 * string such as "Firefox/52". Every method queries the catalogue afresh and keeps no state. Some
 * methods rank versions with VersionKey and others by plain string order, so the two can pick
 * different entries as newest.
 */
using RalmeNex.Devices;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RalmeNex.UI.Tests.Helpers
{
    public static class BrowsersHelper
    {
        /// <summary>
        /// Returns the browser name of the entry chosen by GetLatestFirefoxConfiguration, so it
        /// throws when that method throws.
        /// </summary>
        public static string GetLatestFirefox()
        {
            return GetLatestFirefoxConfiguration().browser;
        }

        public static string[] GetAllFirefox()
        {
            List<string> browsers = new List<string>();
            // Versions are compared by numeric value, so "10" sorts above "9"; the order is newest first.
            IOrderedEnumerable<KeyValuePair<string, BrowserConfiguration>> filteredOrder = BrowserConfiguration.GetAllBrowserConfigurations()
                                                                                                               .Where(o => o.Value.canIUseBrowser.Equals("firefox"))
                                                                                                               .OrderByDescending(o => VersionKey(o.Value.canIUseVersion)).ThenByDescending(o => o.Value.canIUseVersion);

            // Take runs before the platform check, so the result has at most five names and fewer
            // when some of the top five are unsupported on this machine; older supported entries
            // are not pulled in to make up the count.
            foreach (KeyValuePair<string, BrowserConfiguration> configuration in filteredOrder.Take(5 /* Some tests can take looooong time, so we shall restrict to 5 for references. */))
            {
                // A platform value other than Windows, Linux or Mac matches no case, so the entry
                // is added without any support check.
                switch (PlatformHelper.RunningPlatform())
                {
                    case Platform.Windows:
                        if (!configuration.Value.supportsWindows)
                            continue;
                        break;
                    case Platform.Linux:
                        if (!configuration.Value.supportsLinux)
                            continue;
                        break;
                    case Platform.Mac:
                        if (!configuration.Value.supportsMac)
                            continue;
                        break;
                }
                browsers.Add(configuration.Value.browser);
            }
            return browsers.ToArray();
        }

        /// <summary>
        /// Unlike GetAllFirefox, this ranks by plain string comparison, so "9" sorts above "10" and
        /// the five taken may not be the five highest numbers.
        /// </summary>
        public static string[] GetAllFirefoxSelenium()
        {
            List<string> browsers = new List<string>();
            IOrderedEnumerable<KeyValuePair<string, BrowserConfiguration>> filteredOrder = BrowserConfiguration.GetAllBrowserConfigurations()
                                                                                                               .Where(o => o.Value.canIUseBrowser.Equals("firefox"))
                                                                                                               .OrderByDescending(o => o.Value.canIUseVersion);

            foreach (KeyValuePair<string, BrowserConfiguration> configuration in filteredOrder.Take(5 /* Some tests can take looooong time, so we shall restrict to 5 for references. */))
            {
                // Selenium support is checked after Take(5), so entries without it shrink the
                // result and are not replaced by later ones.
                if (!configuration.Value.supportsSelenium) continue;

                switch (PlatformHelper.RunningPlatform())
                {
                    case Platform.Windows:
                        if (!configuration.Value.supportsWindows)
                            continue;
                        break;
                    case Platform.Linux:
                        if (!configuration.Value.supportsLinux)
                            continue;
                        break;
                    case Platform.Mac:
                        if (!configuration.Value.supportsMac)
                            continue;
                        break;
                }
                browsers.Add(configuration.Value.browser);
            }
            return browsers.ToArray();
        }

        /// <summary>
        /// Same steps as GetAllFirefoxSelenium without the Selenium check: string-ordered "chrome"
        /// entries, first five, then the platform filter.
        /// </summary>
        public static string[] GetAllChrome()
        {
            List<string> browsers = new List<string>();
            IOrderedEnumerable<KeyValuePair<string, BrowserConfiguration>> filteredOrder = BrowserConfiguration.GetAllBrowserConfigurations()
                                                                                                               .Where(o => o.Value.canIUseBrowser.Equals("chrome"))
                                                                                                               .OrderByDescending(o => o.Value.canIUseVersion);

            foreach (KeyValuePair<string, BrowserConfiguration> configuration in filteredOrder.Take(5 /* Some tests can take looooong time, so we shall restrict to 5 for references. */))
            {
                switch (PlatformHelper.RunningPlatform())
                {
                    case Platform.Windows:
                        if (!configuration.Value.supportsWindows)
                            continue;
                        break;
                    case Platform.Linux:
                        if (!configuration.Value.supportsLinux)
                            continue;
                        break;
                    case Platform.Mac:
                        if (!configuration.Value.supportsMac)
                            continue;
                        break;
                }
                browsers.Add(configuration.Value.browser);
            }
            return browsers.ToArray();
        }

        /// <summary>
        /// Takes no Take limit, so every "ie" entry supported on the running platform is returned,
        /// ordered by string comparison of canIUseVersion.
        /// </summary>
        public static string[] GetAllIE()
        {
            List<string> browsers = new List<string>();
            IOrderedEnumerable<KeyValuePair<string, BrowserConfiguration>> filteredOrder = BrowserConfiguration.GetAllBrowserConfigurations()
                                                                                                               .Where(o => o.Value.canIUseBrowser.Equals("ie"))
                                                                                                               .OrderByDescending(o => o.Value.canIUseVersion);

            foreach (KeyValuePair<string, BrowserConfiguration> configuration in filteredOrder)
            {
                switch (PlatformHelper.RunningPlatform())
                {
                    case Platform.Windows:
                        if (!configuration.Value.supportsWindows)
                            continue;
                        break;
                    case Platform.Linux:
                        if (!configuration.Value.supportsLinux)
                            continue;
                        break;
                    case Platform.Mac:
                        if (!configuration.Value.supportsMac)
                            continue;
                        break;
                }
                browsers.Add(configuration.Value.browser);
            }
            return browsers.ToArray();
        }

        /// <summary>
        /// Returns whole BrowserConfiguration objects, not browser names, for every "edge" entry
        /// that passes the platform filter, with no count limit.
        /// </summary>
        public static BrowserConfiguration[] GetAllEdge()
        {
            List<BrowserConfiguration> browsers = new List<BrowserConfiguration>();
            IOrderedEnumerable<KeyValuePair<string, BrowserConfiguration>> filteredOrder = BrowserConfiguration.GetAllBrowserConfigurations()
                                                                                                               .Where(o => o.Value.canIUseBrowser.Equals("edge"))
                                                                                                               .OrderByDescending(o => o.Value.canIUseVersion);

            foreach (KeyValuePair<string, BrowserConfiguration> configuration in filteredOrder)
            {
                switch (PlatformHelper.RunningPlatform())
                {
                    case Platform.Windows:
                        if (!configuration.Value.supportsWindows)
                            continue;
                        break;
                    case Platform.Linux:
                        if (!configuration.Value.supportsLinux)
                            continue;
                        break;
                    case Platform.Mac:
                        if (!configuration.Value.supportsMac)
                            continue;
                        break;
                }
                browsers.Add(configuration.Value);
            }
            return browsers.ToArray();
        }

        /// <summary>
        /// The primary key is VersionKey's numeric value; entries that tie on it, including every
        /// unparsable version scored 0, are then ordered by descending version text. For example
        /// "52.0" and "52" both score 52 and "52.0" wins on text. First throws
        /// InvalidOperationException when no "firefox" entry exists.
        /// </summary>
        public static BrowserConfiguration GetLatestFirefoxConfiguration()
        {
            return BrowserConfiguration.GetAllBrowserConfigurations()
                .Where(o => o.Value.canIUseBrowser.Equals("firefox"))
                .OrderByDescending(o => VersionKey(o.Value.canIUseVersion)).ThenByDescending(o => o.Value.canIUseVersion).First().Value;
        }

        public static string GetLatestLegacyFirefox()
        {
            return GetLatestLegacyFirefoxConfiguration().browser;
        }

        /// <summary>
        /// Keeps only Firefox entries whose WebDriver is exactly "FirefoxDriver" and ranks them by
        /// string order of the version, without VersionKey. First throws if none match.
        /// </summary>
        public static BrowserConfiguration GetLatestLegacyFirefoxConfiguration()
        {
            return BrowserConfiguration.GetAllBrowserConfigurations()
                .Where(o => o.Value.canIUseBrowser.Equals("firefox") && o.Value.WebDriver.Equals("FirefoxDriver") /* WebDriverBackedSelenium crashes on FirefoxDriverProfile for newer versions */)
                .OrderByDescending(o => o.Value.canIUseVersion).First().Value;
        }

        /// <summary>
        /// Returns the browser name from GetLatestChromeConfiguration.
        /// </summary>
        public static string GetLatestChrome()
        {
            return GetLatestChromeConfiguration().browser;
        }

        /// <summary>
        /// Returns the browser name from GetLatestOperaConfiguration.
        /// </summary>
        public static string GetLatestOpera()
        {
            return GetLatestOperaConfiguration().browser;
        }

        /// <summary>
        /// Same numeric-then-text ranking as GetLatestFirefoxConfiguration, over "chrome" entries.
        /// Throws if there are none.
        /// </summary>
        public static BrowserConfiguration GetLatestChromeConfiguration()
        {
            return BrowserConfiguration.GetAllBrowserConfigurations()
                .Where(o => o.Value.canIUseBrowser.Equals("chrome"))
                .OrderByDescending(o => VersionKey(o.Value.canIUseVersion)).ThenByDescending(o => o.Value.canIUseVersion).First().Value;
        }

        /// <summary>
        /// Same ranking over "opera" entries. First throws when the catalogue has no Opera entry.
        /// </summary>
        public static BrowserConfiguration GetLatestOperaConfiguration()
        {
            return BrowserConfiguration.GetAllBrowserConfigurations()
                .Where(o => o.Value.canIUseBrowser.Equals("opera"))
                .OrderByDescending(o => VersionKey(o.Value.canIUseVersion)).ThenByDescending(o => o.Value.canIUseVersion).First().Value;
        }

        /// <summary>
        /// Repeats the query of GetLatestFirefoxConfiguration and prefixes its version, so a newest
        /// version of "52" gives "Firefox/52".
        /// </summary>
        public static string GetLatestFirefoxValidation()
        {
            var firefoxConfiguration = BrowserConfiguration.GetAllBrowserConfigurations()
                .Where(o => o.Value.canIUseBrowser.Equals("firefox"))
                .OrderByDescending(o => VersionKey(o.Value.canIUseVersion)).ThenByDescending(o => o.Value.canIUseVersion).First().Value;
            return "Firefox/" + firefoxConfiguration.canIUseVersion;
        }

        /// <summary>
        /// Reads canIUseVersion from the single configuration that
        /// BrowserConfiguration.GetBrowserConfiguration returns for the given name.
        /// </summary>
        public static string GetVersion(string browser)
        {
            return BrowserConfiguration.GetBrowserConfiguration(browser).canIUseVersion;
        }

        /// <summary>
        /// Finds the entry by its browser name, not by family. Single throws unless exactly one
        /// entry has that name, and the "Firefox/" prefix is added whatever family the entry
        /// belongs to.
        /// </summary>
        public static string GetFirefoxValidation(string browser)
        {
            var firefoxConfiguration = BrowserConfiguration.GetAllBrowserConfigurations()
                .Where(o => o.Value.browser.Equals(browser))
                .Single().Value;
            return "Firefox/" + firefoxConfiguration.canIUseVersion;
        }

        /// <summary>
        /// Uses the WebDriver-filtered, string-ordered pick of GetLatestLegacyFirefoxConfiguration,
        /// so the version can differ from GetLatestFirefoxValidation's.
        /// </summary>
        public static string GetLatestLegacyFirefoxValidation()
        {
            var firefoxConfiguration = GetLatestLegacyFirefoxConfiguration();
            return "Firefox/" + firefoxConfiguration.canIUseVersion;
        }

        /// <summary>
        /// Ranks "chrome" entries numerically with a text tie-break and prefixes the top one's
        /// version, for example "Chrome/60".
        /// </summary>
        public static string GetLatestChromeValidation()
        {
            var chromeConfiguration = BrowserConfiguration.GetAllBrowserConfigurations()
                                    .Where(o => o.Value.canIUseBrowser.Equals("chrome"))
                                    .OrderByDescending(o => VersionKey(o.Value.canIUseVersion)).ThenByDescending(o => o.Value.canIUseVersion)
                                    .First().Value;
            return "Chrome/" + chromeConfiguration.canIUseVersion;
        }

        /// <summary>
        /// Looks up one entry by browser name. Single throws on zero or several matches. The
        /// version is prefixed with "Chrome/".
        /// </summary>
        public static string GetChromeValidation(string browser)
        {
            var chromeConfiguration = BrowserConfiguration.GetAllBrowserConfigurations()
                                                          .Where(o => o.Value.browser.Equals(browser))
                                                          .Single().Value;
            return "Chrome/" + chromeConfiguration.canIUseVersion;
        }

        /// <summary>
        /// Maps an IE entry's version to a fixed string. The entry is found by browser name and
        /// must be unique, or Single throws.
        /// </summary>
        public static string GetIEValidation(string browser)
        {
            var ieConfiguration = BrowserConfiguration.GetAllBrowserConfigurations()
                                                      .Where(o => o.Value.browser.Equals(browser))
                                                      .Single();
            switch(ieConfiguration.Value.canIUseVersion)
            {
                case "8": return "MSIE 8";
                case "9": return "MSIE 9";
                case "10": return "MSIE 10";
                // "11" and every version not listed above, such as "7" or an empty string, give
                // "rv:11".
                case "11": default: return "rv:11";
            }
        }

        /// <summary>
        /// Uses the same ranking as GetLatestOperaConfiguration and returns "OPR/" plus the
        /// version, for example "OPR/45".
        /// </summary>
        public static string GetLatestOperaValidation()
        {
            var operaConfiguration = BrowserConfiguration.GetAllBrowserConfigurations()
                .Where(o => o.Value.canIUseBrowser.Equals("opera"))
                .OrderByDescending(o => VersionKey(o.Value.canIUseVersion)).ThenByDescending(o => o.Value.canIUseVersion).First().Value;
            return "OPR/" + operaConfiguration.canIUseVersion;
        }

        /// <summary>
        /// Turns a version string into a sort key: a parsable number gives its value, and anything
        /// else gives 0 and so ranks below every positive version.
        /// </summary>
        private static double VersionKey(string version)
        {
            double value;
            // InvariantCulture makes "10.5" parse as 10.5 whatever the machine's locale.
            // NumberStyles.Float also accepts surrounding whitespace, a sign and an exponent. A
            // null or text version such as "TP" fails to parse and yields 0.
            return double.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
