/*
 * Drives the desktop application's Live view end to end through RemoteHelper: each test launches
 * the application, opens the Live page, fills in a URL and browser choice, starts a live test and
 * asserts that a matching browser comes up. The setup and teardown pair bracket every test, so
 * each one starts with the configuration files deleted and ends with the application closed. Most
 * tests then close the running test and wait for the running-tests UI to hide again.
 * BrowsersHelper supplies the browser names and the marker strings that are passed to
 * WaitForBrowser. The Windows-only browser tests return early on other platforms, and NUnit
 * reports them as passed.
 */
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.UI.Tests.Helpers;
using NUnit.Framework;
using System;
using System.Threading;

namespace RalmeNex.UI.Tests
{
    /// <summary>
    /// Every test here opens with the same sequence: LaunchApplication with an empty argument
    /// string, an assert that IMainView becomes visible, then a click on the Live entry of
    /// INavigationView. The one exception is TestCommandline, which starts the test purely from
    /// arguments and never touches the UI.
    /// </summary>
    [TestFixture]
    public class LiveTestingTests
    {
        /// <summary>
        /// Runs before each test, so saved settings from an earlier test, such as the recent-tests
        /// list, cannot carry over.
        /// </summary>
        [SetUp]
        public void Setup()
        {
            CleanupHelper.DeleteConfigurationFiles();
        }

        /// <summary>
        /// Runs after each test, even when an assert has failed, so a failing test does not leave
        /// the application open for the next one. In TestCommandline it closes the second instance,
        /// because the first has already been closed inside the test.
        /// </summary>
        [TearDown]
        public void TearDown()
        {
            ApplicationHelper.Close();
        }

        /// <summary>
        /// Checks that Start refuses invalid input twice. First the URL box is empty, and then it
        /// holds RemoteHelper.URL plus "Browser" with no browser segment. Both attempts must raise
        /// a message box within TimeoutSec.
        /// </summary>
        [Test]
        public void LiveTestValidation()
        {
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Click("INavigationView", "Live");

            // The message box is cleared before each Start click. Without this, a message box left
            // over from before could satisfy the following WaitForMessageBox, and the check would
            // pass without Start having raised anything.
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Type("ILiveTestView", "UrlBox", "");
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));
            // The second case types its URL first and clears the message box only afterwards. What
            // matters is only that the clear comes before the Start click.
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser");
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Tests the recent-tests list by running the latest Firefox once and closing it. It then
        /// starts the same test again from the IRecentTestListEntryView entry, which the first run
        /// is expected to have produced in the freshly cleared configuration.
        /// </summary>
        [Test]
        public void LiveTestRecentTests()
        {
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Live");
            // The browser name from GetLatestFirefox goes both into the URL path and into the
            // BrowserBox selection. The marker passed later to WaitForBrowser comes from the
            // matching GetLatestFirefoxValidation.
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/" + BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestFirefoxValidation(), TestSettingsHelper.TimeoutSec));
            // RequestClose is clicked only after it reports Enabled as "true", so the click is
            // never sent to a disabled control while the test is still coming up.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            // The browsers are cleared before the second start, so the second WaitForBrowser call
            // has to see a browser from the restarted test rather than one left over from the
            // first run.
            RemoteHelper.ClearBrowsers();
            // This test waits on RunningTestsPanel becoming hidden before restarting, whereas the
            // other tests wait on RunningTestsHeadline.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsPanel", "Visible", "false", TestSettingsHelper.TimeoutSec));

            // Clicks StartTest on the recent entry, not on the main view. This shows the entry is
            // enough to restart with the same URL and browser.
            RemoteHelper.Click("ILiveTestView", "IRecentTestListEntryView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestFirefoxValidation(), TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Changes the resolution of a test that is already running, through the
        /// ResolutionSelectionControl inside the running entry. This differs from the
        /// resolution-selection view used before Start in the IE, Edge and Chrome tests.
        /// </summary>
        [Test]
        public void LiveTestChangeRunningResolutionTests()
        {
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Click("INavigationView", "Live");
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/" + BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestFirefoxValidation(), TestSettingsHelper.TimeoutSec));
            // The resolution control is selected only once it is enabled. Both this wait and the
            // browser wait must succeed before the selection is made.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "ResolutionSelectionControl", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Select("resolution", "IRunningTestListEntryView", "ResolutionSelectionControl", "1280x1024");
            // Fixed 3000 ms pause after selecting 1280x1024, before the close button is checked.
            // This gives the resolution change that long before the running test is closed.
            Thread.Sleep(3000);
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Minimal start and close cycle for the newest Firefox: set the URL and browser, start,
        /// and assert that the browser appears. Then close it and assert that the running-tests
        /// headline hides within TimeoutSec.
        /// </summary>
        [Test]
        public void TestFirefox()
        {
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Click("INavigationView", "Live");
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/" + BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestFirefoxValidation(), TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Repeats the full start and close cycle for each name from GetAllFirefox, in the order
        /// that method returns them. If it returns no names, the loop body never runs and the test
        /// passes after opening the Live page.
        /// </summary>
        [Test]
        public void TestLatest5Firefox()
        {
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Live");

            foreach (string browsermajor in BrowsersHelper.GetAllFirefox())
            {
                RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/" + browsermajor);
                RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", browsermajor);
                RemoteHelper.Click("ILiveTestView", "StartTest");
                // The validation marker is computed for each iteration with
                // GetFirefoxValidation(browsermajor), so each version is checked against its own
                // marker instead of the latest one.
                Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetFirefoxValidation(browsermajor), TestSettingsHelper.TimeoutSec));
                Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
                RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
                // Waiting for the headline to hide ends each iteration with no test running. The
                // next iteration's StartTest and the RequestClose lookup therefore apply to a
                // single running entry.
                Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
            }
        }

        /// <summary>
        /// Same cycle as TestFirefox, but every value comes from the LatestLegacyFirefox helpers:
        /// URL segment, BrowserBox choice and validation marker.
        /// </summary>
        [Test]
        public void TestLegacyFirefox()
        {
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Click("INavigationView", "Live");
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/" + BrowsersHelper.GetLatestLegacyFirefox());
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestLegacyFirefox());
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestLegacyFirefoxValidation(), TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Same cycle as TestFirefox for the newest Chrome, except that a 1280x1024 resolution is
        /// also chosen in IResolutionSelectionView before Start.
        /// </summary>
        [Test]
        public void TestChrome()
        {
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Live");
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/" + BrowsersHelper.GetLatestChrome());
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestChrome());
            // The resolution is selected after the browser and before StartTest, so it applies to
            // the test being started.
            RemoteHelper.Select("resolution", "IResolutionSelectionView", "ResolutionSelect", "1280x1024");
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestChromeValidation(), TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Chrome counterpart of TestLatest5Firefox. It cycles over GetAllChrome and checks each
        /// name against GetChromeValidation of that name.
        /// </summary>
        [Test]
        public void TestLatest5Chrome()
        {
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Live");

            foreach (string browsermajor in BrowsersHelper.GetAllChrome())
            {
                RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/" + browsermajor);
                RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", browsermajor);
                RemoteHelper.Click("ILiveTestView", "StartTest");
                Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetChromeValidation(browsermajor), TestSettingsHelper.TimeoutSec));
                Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
                RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
                Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
            }
        }

        /// <summary>
        /// IE11 start and close cycle at 1280x1024 with hard-coded names: "IE11" for the URL
        /// segment and the BrowserBox, and "rv:11" as the WaitForBrowser marker.
        /// </summary>
        [Test]
        public void TestIE11()
        {
            // On any platform other than Windows the method returns before launching anything. No
            // assert runs, so NUnit records a pass rather than a skip.
            if (PlatformHelper.RunningPlatform() != Platform.Windows)
                return;
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Click("INavigationView", "Live");
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/IE11");
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", "IE11");
            RemoteHelper.Select("resolution", "IResolutionSelectionView", "ResolutionSelect", "1280x1024");
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser("rv:11", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            // The headline wait here takes the literal 180 instead of
            // TestSettingsHelper.TimeoutSec, the same value used by the IE8, IE9 and IE10 tests.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", 180));
        }

        /// <summary>
        /// IE8 cycle. The browser wait allows six times TimeoutSec, so a TimeoutSec of 30 would
        /// give 180, and the headline wait is fixed at 180.
        /// </summary>
        [Test]
        public void TestIE8()
        {
            if (PlatformHelper.RunningPlatform() != Platform.Windows)
                return;
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Click("INavigationView", "Live");
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/IE8");
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", "IE8");
            RemoteHelper.Select("resolution", "IResolutionSelectionView", "ResolutionSelect", "1280x1024");
            RemoteHelper.Click("ILiveTestView", "StartTest");
            // "MSIE 8.0" is the marker the started browser must match for this assert to pass.
            Assert.IsTrue(RemoteHelper.WaitForBrowser("MSIE 8.0", TestSettingsHelper.TimeoutSec * 6));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", 180));
        }

        /// <summary>
        /// IE9 cycle with the same pattern and timeouts as TestIE8. Only the name "IE9" and the
        /// marker "MSIE 9.0" differ.
        /// </summary>
        [Test]
        public void TestIE9()
        {
            if (PlatformHelper.RunningPlatform() != Platform.Windows)
                return;
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Click("INavigationView", "Live");
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/IE9");
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", "IE9");
            RemoteHelper.Select("resolution", "IResolutionSelectionView", "ResolutionSelect", "1280x1024");
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser("MSIE 9.0", TestSettingsHelper.TimeoutSec * 6));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", 180));
        }

        /// <summary>
        /// IE10 cycle with the same pattern and timeouts as TestIE8, using "IE10" and the marker
        /// "MSIE 10.0".
        /// </summary>
        [Test]
        public void TestIE10()
        {
            if (PlatformHelper.RunningPlatform() != Platform.Windows)
                return;
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Live");
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/IE10");
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", "IE10");
            RemoteHelper.Select("resolution", "IResolutionSelectionView", "ResolutionSelect", "1280x1024");
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser("MSIE 10.0", TestSettingsHelper.TimeoutSec * 6));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", 180));
        }

        /// <summary>
        /// Edge cycle whose browser name and marker both come from the installed Edge version
        /// reported by PlatformHelper.
        /// </summary>
        [Test]
        public void TestEDGE()
        {
            // Skips, and passes, when not on Windows or when EdgeVersion returns -1. The
            // short-circuit means EdgeVersion is only called on Windows.
            if (PlatformHelper.RunningPlatform() != Platform.Windows || PlatformHelper.EdgeVersion() == -1)
                return;
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Click("INavigationView", "Live");
            // EdgeVersion is read again at each use rather than stored. For example, a result of
            // 15 makes the URL segment and BrowserBox value "EDGE15" and the WaitForBrowser marker
            // "Edge/15".
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/EDGE" + PlatformHelper.EdgeVersion());
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", "EDGE" + PlatformHelper.EdgeVersion());
            RemoteHelper.Select("resolution", "IResolutionSelectionView", "ResolutionSelect", "1280x1024");
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser("Edge/" + PlatformHelper.EdgeVersion(), TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Mobile cycle. The URL segment is "MOBILE", the BrowserBox choice is "APPLE_IPHONE_7",
        /// and the browser is expected to match "iPhone".
        /// </summary>
        [Test]
        public void TestMobile()
        {
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Live");
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/MOBILE");
            // The Select calls pass different first arguments, "live", "resolution" and "mobile".
            // This one picks the device, and the next sets MobileModeSelect to Portrait through
            // the resolution view.
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", "APPLE_IPHONE_7");
            RemoteHelper.Select("mobile", "IResolutionSelectionView", "MobileModeSelect", "Portrait");
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser("iPhone", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Starts a test purely from command-line arguments, twice: first with a resolution
        /// argument and then without one. Each time it asserts that the latest Chrome appears
        /// within six times TimeoutSec.
        /// </summary>
        [Test]
        public void TestCommandline()
        {
            int port = RemoteHelper.FreeTcpPort();
            // The arguments are -start, -url, -browser and -resolution:1024x768. The test never
            // waits for IMainView, because the assertion is only about the browser.
            ApplicationHelper.LaunchApplication("-start -url:http://127.0.0.1:" + port + "/Browser/" + BrowsersHelper.GetLatestChrome() + " -browser:" + BrowsersHelper.GetLatestChrome() + " -resolution:1024x768");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestChromeValidation(), TestSettingsHelper.TimeoutSec * 6));
            // The first instance is closed by the test itself before relaunching. A fresh port is
            // fetched for the second URL.
            ApplicationHelper.Close();
            port = RemoteHelper.FreeTcpPort();
            // The second launch drops -resolution, which checks that -start works with only -url
            // and -browser.
            ApplicationHelper.LaunchApplication("-start -url:http://127.0.0.1:" + port + "/Browser/" + BrowsersHelper.GetLatestChrome() + " -browser:" + BrowsersHelper.GetLatestChrome());
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestChromeValidation(), TestSettingsHelper.TimeoutSec * 6));
        }

        /// <summary>
        /// Starts a CHROME58 test after deleting that browser's folder and asserts that a browser
        /// matching "Chrome/58" still appears. The timeout is widened to 120 for the run that
        /// begins without the folder.
        /// </summary>
        [Test]
        public void TestBrowserDownload()
        {
            // Both process names are closed before the folder is deleted, so none of them is still
            // running while CHROME58 is removed.
            TestSetup.CloseProcessesByName("chromedriver");
            TestSetup.CloseProcessesByName("chrome");
            CleanupHelper.DeleteBrowserFolder("CHROME58");
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Live");
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/CHROME58");
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", "CHROME58");
            RemoteHelper.Click("ILiveTestView", "StartTest");
            // The literal 120 replaces TimeoutSec only for this browser wait. The close and
            // headline waits that follow use the usual TimeoutSec.
            Assert.IsTrue(RemoteHelper.WaitForBrowser("Chrome/58", 120));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
        }
    }
}
