/*
 * Drives the RalmeNex desktop application end to end to check its Selenium hub feature. Before
 * each test, saved configuration files are deleted. Each test then launches the application, opens
 * the Selenium view, selects browsers in the browser box and clicks RequestStart, waiting until
 * the RequestStop control is visible and enabled. Most tests then open RemoteWebDriver sessions
 * against the local hub, load a page and assert on its title, a user-agent element or the page
 * source. They finish by clicking RequestStop and waiting for RequestStart to return, and TearDown
 * closes the application after each test.
 */
using RalmeNex.Devices;
using RalmeNex.UI.Tests.Helpers;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.IE;
using OpenQA.Selenium.Remote;
using OpenQA.Selenium.Safari;
using OpenQA.Selenium.Support.UI;
using System;
using System.Threading;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using OpenQA.Selenium.Edge;
using Platform = RalmeNex.Shared.Enums.Platform;

namespace RalmeNex.UI.Tests
{
    /// <summary>
    /// NUnit runs Setup before and TearDown after each test, so every test starts from a
    /// launched-fresh application with no saved settings.
    /// </summary>
    [TestFixture]
    public class SeleniumTests
    {
        /// <summary>
        /// Deleting the configuration files means no browser selection survives from an earlier
        /// test; TestHubWithoutBrowsers depends on this to start the hub with nothing selected.
        /// </summary>
        [SetUp]
        public void Setup()
        {
            CleanupHelper.DeleteConfigurationFiles();
        }

        /// <summary>
        /// NUnit runs this even when an assertion fails, so the application is shut down after a
        /// failed test as well as a passing one.
        /// </summary>
        [TearDown]
        public void TearDown()
        {
            ApplicationHelper.Close();
        }

        /// <summary>
        /// Starts the hub with the latest Firefox and Chrome, plus IE11 and EDGE17 on Windows with
        /// Edge present, and checks that one session per browser can load a page with a non-empty
        /// title.
        /// </summary>
        [Test]
        public void TestHub()
        {
            ApplicationHelper.LaunchApplication();
            // Each test waits for the main view, clicks the Selenium entry in the navigation view,
            // and then waits for the Selenium view. Browser selection only happens after the
            // Selenium view is visible, so the browser box exists when it is used.
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Selenium");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // Select four browsers from the list
            RemoteHelper.Select("Selenium", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Select("Selenium", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestChrome());
            // The IE and Edge entries are only added on Windows when EdgeVersion returns a value
            // above -1. A result of -1 or lower leaves both out of the selection.
            if (PlatformHelper.RunningPlatform() == Platform.Win && PlatformHelper.EdgeVersion() > -1)
            {
                RemoteHelper.Select("Selenium", "IBrowserSelectionView", "BrowserBox", "IE11");
                RemoteHelper.Select("Selenium", "IBrowserSelectionView", "BrowserBox", "EDGE17");
            }

            // Request the hub server to start
            RemoteHelper.Click("ISeleniumView", "RequestStart");
            // The hub is treated as running once the RequestStop control is both visible and
            // enabled. Each wait returns false after TestSettingsHelper.TimeoutSec, which fails
            // the assertion.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            // After the stop control becomes usable, this fixed ten-second pause is the only
            // further wait before the first client session connects to the hub.
            Thread.Sleep(10000);

            // Launch the client to test the configured browsers using the framework
            Uri hubServer = new Uri("http://localhost:4444/wd/hub");
            // The options carry no browser version, so the hub is asked for any Chrome it offers.
            // A non-empty page title is the only success check.
            ICapabilities capabilities = new ChromeOptions().ToCapabilities();
            RemoteWebDriver driver = new RemoteWebDriver(hubServer, capabilities);
            driver.Navigate().GoToUrl("http://www.google.com");
            Assert.IsFalse(string.IsNullOrEmpty(driver.Title));
            // Quitting ends the remote session so the hub node is free for the next browser's
            // session.
            driver.Quit();

            capabilities = new FirefoxOptions().ToCapabilities();
            driver = new RemoteWebDriver(hubServer, capabilities);
            driver.Navigate().GoToUrl("http://www.google.com");
            Assert.IsFalse(string.IsNullOrEmpty(driver.Title));
            driver.Quit();

            // The IE session runs on any Windows machine, but the Edge session inside it
            // additionally needs EdgeVersion above -1. This matches the condition used when the
            // browsers were selected.
            if (PlatformHelper.RunningPlatform() == Platform.Win)
            {
                // Setting IgnoreZoomLevel stops the IE driver from refusing a session when the
                // browser zoom is not at 100 percent.
                capabilities = (new InternetExplorerOptions() { IgnoreZoomLevel = true }).ToCapabilities();
                driver = new RemoteWebDriver(hubServer, capabilities);
                driver.Navigate().GoToUrl("http://www.google.com");
                Assert.IsFalse(string.IsNullOrEmpty(driver.Title));
                driver.Quit();

                if (PlatformHelper.EdgeVersion() > -1)
                {
                    capabilities = new EdgeOptions().ToCapabilities();
                    driver = new RemoteWebDriver(hubServer, capabilities);
                    driver.Navigate().GoToUrl("http://www.google.com");
                    Assert.IsFalse(string.IsNullOrEmpty(driver.Title));
                    driver.Quit();
                }


            }

            
            // Request the hub server to stop
            RemoteHelper.Click("ISeleniumView", "RequestStop");
            // Waiting for RequestStart to be visible and enabled again confirms the hub has
            // stopped before TearDown closes the application.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Selects every Firefox entry from BrowsersHelper.GetAllFirefox. It then opens one session
        /// per entry from GetAllFirefoxSelenium, each pinned to that entry's version, and checks
        /// the reported user agent.
        /// </summary>
        [Test]
        public void TestLatest5Firefox()
        {
            // Launch RalmeNex in Selenium mode
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Selenium");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // Select all browsers from the list
            foreach (string browser in BrowsersHelper.GetAllFirefox())
            {
                // Each Select call adds one entry to the browser box, so all listed Firefox builds
                // are configured when the hub starts.
                RemoteHelper.Select("Selenium", "IBrowserSelectionView", "BrowserBox", browser);
            }

            // Request the hub server to start
            RemoteHelper.Click("ISeleniumView", "RequestStart");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Thread.Sleep(10000);

            // Launch the client to test the configured browsers using the framework
            Uri hubServer = new Uri("http://localhost:4444/wd/hub");
            // Client sessions are driven from GetAllFirefoxSelenium, which is a separate list from
            // the GetAllFirefox list used for selection above.
            foreach (string browser in BrowsersHelper.GetAllFirefoxSelenium())
            {
                var caps = RalmeNex.Devices.BrowserConfiguration.GetBrowserConfiguration(browser);
                var capabilities = new FirefoxOptions();
                // BrowserVersion is sent with the capability request, so the hub must match a node
                // offering that exact version rather than any Firefox.
                capabilities.BrowserVersion = BrowsersHelper.GetVersion(browser);
                IWebDriver driver = new RemoteWebDriver(hubServer, capabilities);
                driver.Navigate().GoToUrl("https://browserinfo.example/pages/browser_info");

                // WebDriverWait polls for up to 30 seconds. By default it ignores
                // NotFoundException, so a missing element while the page loads counts as not ready
                // yet. On timeout it throws and the test fails.
                WebDriverWait wait = new WebDriverWait(driver, TimeSpan.FromSeconds(30));
                wait.Until(o => !String.IsNullOrEmpty(driver.FindElement(By.Id("binfo-val-brwua")).Text));
                // Passes when the element's text contains the expected substring from
                // GetFirefoxValidation for this entry. A session on a different version would fail
                // here.
                Assert.IsTrue(driver.FindElement(By.Id("binfo-val-brwua")).Text.Contains(BrowsersHelper.GetFirefoxValidation(browser)));
                driver.Quit();
            }

            // Request the hub server to stop
            RemoteHelper.Click("ISeleniumView", "RequestStop");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Same flow as the Firefox test, but GetAllChrome is used both for selecting browsers and
        /// for the per-version sessions, so every configured Chrome build gets a session.
        /// </summary>
        [Test]
        public void TestLatest5Chrome()
        {
            // Launch RalmeNex in Selenium mode
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Selenium");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // Select all browsers from the list
            foreach (string browser in BrowsersHelper.GetAllChrome())
            {
                RemoteHelper.Select("Selenium", "IBrowserSelectionView", "BrowserBox", browser);
            }

            // Request the hub server to start
            RemoteHelper.Click("ISeleniumView", "RequestStart");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Thread.Sleep(10000);

            // Launch the client to test the configured browsers using the framework
            Uri hubServer = new Uri("http://localhost:4444/wd/hub");
            foreach (string browser in BrowsersHelper.GetAllChrome())
            {
                var capabilities = new ChromeOptions();
                capabilities.BrowserVersion = BrowsersHelper.GetVersion(browser);
                IWebDriver driver = new RemoteWebDriver(hubServer, capabilities);
                driver.Navigate().GoToUrl("https://browserinfo.example/pages/browser_info");

                WebDriverWait wait = new WebDriverWait(driver, TimeSpan.FromSeconds(30));
                wait.Until(o => !String.IsNullOrEmpty(driver.FindElement(By.Id("binfo-val-brwua")).Text));
                // The user-agent text must contain the substring from GetChromeValidation for the
                // entry. This proves the hub routed the request to the requested version.
                Assert.IsTrue(driver.FindElement(By.Id("binfo-val-brwua")).Text.Contains(BrowsersHelper.GetChromeValidation(browser)));
                driver.Quit();
            }

            // Request the hub server to stop
            RemoteHelper.Click("ISeleniumView", "RequestStop");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Runs only on Windows. On other platforms it returns before launching anything, which
        /// NUnit reports as a pass.
        /// </summary>
        [Test]
        public void TestAllIE()
        {
            if (PlatformHelper.RunningPlatform() != Platform.Win)
                return;
            // Launch RalmeNex in Selenium mode
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Selenium");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // Select all browsers from the list
            foreach (string browser in BrowsersHelper.GetAllIE())
            {
                RemoteHelper.Select("Selenium", "IBrowserSelectionView", "BrowserBox", browser);
            }

            // Request the hub server to start
            RemoteHelper.Click("ISeleniumView", "RequestStart");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Thread.Sleep(10000);

            // Launch the client to test the configured browsers using the framework
            Uri hubServer = new Uri("http://localhost:4444/wd/hub");
            foreach (string browser in BrowsersHelper.GetAllIE())
            {
                var caps = RalmeNex.Devices.BrowserConfiguration.GetBrowserConfiguration(browser);
                // Each IE session ignores zoom level as in TestHub and is pinned to the version
                // from GetVersion for that entry.
                var capabilities = new InternetExplorerOptions(){IgnoreZoomLevel = true};
     
                capabilities.BrowserVersion = BrowsersHelper.GetVersion(browser);
                RemoteWebDriver driver = new RemoteWebDriver(hubServer, capabilities);
                driver.Navigate().GoToUrl("http://www.useragentstring.com/");
                // Unlike the Firefox and Chrome tests, there is no explicit wait here. The check
                // relies on navigation returning after the page loads and then searches the whole
                // page source for GetIEValidation's string.
                Assert.IsTrue(driver.PageSource.Contains(BrowsersHelper.GetIEValidation(browser)));
                driver.Quit();
            }

            // Request the hub server to stop
            RemoteHelper.Click("ISeleniumView", "RequestStop");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Enabled", "true", TestSettingsHelper.TimeoutSec));

            
        }

        /// <summary>
        /// Kills running chromedriver and chrome processes and deletes the local CHROME58 folder.
        /// As a result, that browser is absent on disk when the hub starts with it selected; the
        /// test then only checks that a Chrome session loads a page.
        /// </summary>
        [Test]
        public void TestDownloadBrowser()
        {
            // Processes must be closed before the folder is deleted, since running files inside it
            // could block deletion.
            TestSetup.CloseProcessesByName("chromedriver");
            TestSetup.CloseProcessesByName("chrome");
            CleanupHelper.DeleteBrowserFolder("CHROME58");
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Selenium");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // Select the old chrome browser
            RemoteHelper.Select("Selenium", "IBrowserSelectionView", "BrowserBox", "CHROME58");

            // Request the hub server to start
            RemoteHelper.Click("ISeleniumView", "RequestStart");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Thread.Sleep(10000);

            Uri hubServer = new Uri("http://localhost:4444/wd/hub");
            ICapabilities capabilities = new ChromeOptions().ToCapabilities();
            RemoteWebDriver driver = new RemoteWebDriver(hubServer, capabilities);
            driver.Navigate().GoToUrl("http://www.google.com");
            Assert.IsFalse(string.IsNullOrEmpty(driver.Title));
            driver.Quit();

            // Request the hub server to stop
            RemoteHelper.Click("ISeleniumView", "RequestStop");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Makes a selection in a normal launch, closes the application so the selection is saved,
        /// and relaunches with -selenium. It then expects the hub to be running without any click
        /// on RequestStart.
        /// </summary>
        [Test]
        public void TestCommandline()
        {
            // For the first launch, update the settings
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Selenium");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // Select the browsers to launch
            RemoteHelper.Select("Selenium", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Select("Selenium", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestChrome());

            // Exit the application
            ApplicationHelper.Close();

            // Launch RalmeNex in Selenium mode
            ApplicationHelper.LaunchApplication("-selenium");
            // No navigation click or start request happens after this launch. The stop control
            // being visible and enabled shows the hub was started from the command-line flag using
            // the saved selection.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Thread.Sleep(10000);

            // Launch the client to test the configured browsers using the framework
            Uri hubServer = new Uri("http://localhost:4444/wd/hub");
            ICapabilities capabilities = new ChromeOptions().ToCapabilities();
            RemoteWebDriver driver = new RemoteWebDriver(hubServer, capabilities);
            driver.Navigate().GoToUrl("http://www.google.com");
            Assert.IsFalse(string.IsNullOrEmpty(driver.Title));
            driver.Quit();

            capabilities = new FirefoxOptions().ToCapabilities();
            driver = new RemoteWebDriver(hubServer, capabilities);
            driver.Navigate().GoToUrl("http://www.google.com");
            Assert.IsFalse(string.IsNullOrEmpty(driver.Title));
            driver.Quit();

            // Request the hub server to stop
            RemoteHelper.Click("ISeleniumView", "RequestStop");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            
        }

        /// <summary>
        /// Runs only on macOS and returns early elsewhere. It selects SAFARIMACOS and checks that
        /// one Safari session through the hub loads a page with a title.
        /// </summary>
        [Test]
        public void TestSafariMac()
        {
            if (PlatformHelper.RunningPlatform() != Platform.Mac)
                return;
            // Launch RalmeNex
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Selenium");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // Select the browsers to launch
            RemoteHelper.Select("Selenium", "IBrowserSelectionView", "BrowserBox", "SAFARIMACOS");

            // Request the hub server to start
            RemoteHelper.Click("ISeleniumView", "RequestStart");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStop", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Thread.Sleep(10000);

            // Launch the client to test the configured browsers using the framework
            Uri hubServer = new Uri("http://localhost:4444/wd/hub");
            ICapabilities capabilities = (new SafariOptions()).ToCapabilities();
            RemoteWebDriver driver = new RemoteWebDriver(hubServer, capabilities);
            driver.Navigate().GoToUrl("http://www.google.com");
            Assert.IsFalse(string.IsNullOrEmpty(driver.Title));
            driver.Quit();

            // Request the hub server to stop
            RemoteHelper.Click("ISeleniumView", "RequestStop");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "RequestStart", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            
        }

        /// <summary>
        /// Because Setup deleted the configuration, no browser is selected. Clicking RequestStart
        /// is expected to raise a message box instead of starting the hub.
        /// </summary>
        [Test]
        public void TestHubWithoutBrowsers()
        {
            // Launch RalmeNex in Selenium mode
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Selenium");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // Clear existing incoming messages
            RemoteHelper.ClearMessageBox();

            // Request the hub server to start
            RemoteHelper.Click("ISeleniumView", "RequestStart");

            // Check whether an error message is expected
            RemoteHelper.AssertMessageBox();
        }
    }
}
