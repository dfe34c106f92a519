/*
 * Drives the running application through RemoteHelper calls that name a view interface and a
 * control, testing the screenshot feature both from its screen and from command-line arguments.
 * Setup deletes the configuration files before every test and TearDown closes the application
 * afterwards, so each launch starts without saved configuration. Interactive tests follow one
 * order: launch with no arguments, wait for the main view to be visible, open the Screenshots
 * page, fill fields, start, then wait for a browser or the results view. Command-line tests skip
 * the UI and check the browser or the report files the launch produces.
 */
using RalmeNex.Shared;
using RalmeNex.UI.Tests.Helpers;
using NUnit.Framework;
using System;
using System.IO;

namespace RalmeNex.UI.Tests
{
    [TestFixture]
    public class ScreenshotTests
    {
        /// <summary>
        /// Runs before every test, so configuration saved by an earlier test does not change how
        /// the next launch behaves.
        /// </summary>
        [SetUp]
        public void Setup()
        {
            CleanupHelper.DeleteConfigurationFiles();
        }

        [TearDown]
        public void TearDown()
        {
            // NUnit runs TearDown even when an assertion fails, so a failed test does not leave
            // the application running into the next one.
            ApplicationHelper.Close();
        }

        [Test]
        public void TestValidation()
        {
            // An empty argument string opens the interactive window, unlike the command-line
            // tests, which pass -screenshot.
            ApplicationHelper.LaunchApplication("");

            // Navigation waits for the main view to be visible, because clicks sent before the
            // window is shown would have no target.
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Screenshots");

            RemoteHelper.Type("IScreenshotView", "UrlBox", "");
            // Clearing first means the following wait succeeds only on a message box raised by
            // this click, not one left from an earlier step.
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("IScreenshotView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            // The second case uses a non-empty URL with no browser chosen in this test, and it
            // must still be rejected with a message box.
            RemoteHelper.Type("IScreenshotView", "UrlBox", RemoteHelper.URL + "Browser");
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("IScreenshotView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));
        }
        [Test]
        public void TestFullPageScreenshots()
        {
            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Screenshots");

            var browser = BrowsersHelper.GetLatestFirefox();

            // The page path ends with the browser id, and WaitForBrowser is later given the
            // matching Firefox validation value, so the assertion passes only once that browser
            // has loaded this URL.
            RemoteHelper.Type("IScreenshotView", "UrlBox", RemoteHelper.URL + "Browser/" + browser);
            RemoteHelper.Type("IScreenshotView", "Delay", "3");
            RemoteHelper.Select("Screenshots", "IBrowserSelectionView", "BrowserBox", browser);
            RemoteHelper.Click("IScreenshotView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestFirefoxValidation(), TestSettingsHelper.TimeoutSec));
            // The result is not asserted; the call only blocks for up to TimeoutSec until the
            // results view reports Done, before TearDown closes the application.
            RemoteHelper.WaitForProperty("IScreenshotResultsView", "Done", "true", TestSettingsHelper.TimeoutSec);
        }
        [Test]
        public void TestNormalScreenshots()
        {
            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Screenshots");

            var browser = BrowsersHelper.GetLatestFirefox();

            RemoteHelper.Type("IScreenshotView", "UrlBox", RemoteHelper.URL + "Browser/" + browser);
            RemoteHelper.Select("Screenshots", "IBrowserSelectionView", "BrowserBox", browser);
            // Clicking FullPageScreenshots is the only step that differs from the previous test,
            // apart from not typing a Delay.
            RemoteHelper.Click("IScreenshotView", "FullPageScreenshots");
            RemoteHelper.Click("IScreenshotView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestFirefoxValidation(), TestSettingsHelper.TimeoutSec));
            RemoteHelper.WaitForProperty("IScreenshotResultsView", "Done", "true", TestSettingsHelper.TimeoutSec);
        }


        [Test]
        public void TestDownloadBrowser()
        {
            // Chrome and chromedriver are ended first so that no running process holds files in
            // the CHROME58 folder when it is deleted, and the run starts without that folder.
            TestSetup.CloseProcessesByName("chromedriver");
            TestSetup.CloseProcessesByName("chrome");
            CleanupHelper.DeleteBrowserFolder("CHROME58");

            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Screenshots");

            RemoteHelper.Type("IScreenshotView", "UrlBox", RemoteHelper.URL + "Browser/CHROME58");
            RemoteHelper.Select("Screenshots", "IBrowserSelectionView", "BrowserBox", "CHROME58");
            RemoteHelper.Click("IScreenshotView", "StartTest");
            // The wait is a fixed 120 seconds instead of TimeoutSec, which leaves time for the
            // browser to be obtained before it reports Chrome/58.
            Assert.IsTrue(RemoteHelper.WaitForBrowser("Chrome/58", 120));
            RemoteHelper.WaitForProperty("IScreenshotResultsView", "Done", "true", TestSettingsHelper.TimeoutSec);
        }
        [Test]
        public void TestScreenshotsCommandline()
        {
            // The URL's port comes from FreeTcpPort; the wait is six times TimeoutSec, for example
            // 60 seconds when TimeoutSec is 10.
            var port = RemoteHelper.FreeTcpPort();

            ApplicationHelper.LaunchApplication("-screenshot -url:http://127.0.0.1:" + port + "/Browser/" + BrowsersHelper.GetLatestChrome() + " -browser:" + BrowsersHelper.GetLatestChrome() + " -resolution:1024x768");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestChromeValidation(), TestSettingsHelper.TimeoutSec*6));
        }
        /// <summary>
        /// Screenshots one page in two browsers, then compares their layouts with Chrome as the
        /// base. At the default tolerance the label must read 1 difference, and at tolerance 999 it
        /// must read 0.
        /// </summary>
        [Test]
        public void TestLayoutComparison()
        {
            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Screenshots");

            RemoteHelper.Type("IScreenshotView", "UrlBox", "https://www.testsite.example/ReportingTest/layouttest.html");
            RemoteHelper.Select("Screenshots", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Select("Screenshots", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestChrome());
            RemoteHelper.Click("IScreenshotView", "StartTest");
            RemoteHelper.WaitForProperty("IScreenshotResultsView", "Done", "true", TestSettingsHelper.TimeoutSec);
            // The base browser box is used only once it is enabled, and waiting for it to be
            // enabled again after each ToleranceUpdate marks the recomputed result.
            RemoteHelper.WaitForProperty("IScreenshotResultsView", "BaseBrowserBox", "Enabled", "true", TestSettingsHelper.TimeoutSec);
            RemoteHelper.Select("IScreenshotResultsView", "BaseBrowserBox", BrowsersHelper.GetLatestChrome());
            RemoteHelper.Click("IScreenshotResultsView", "ToleranceUpdate");
            RemoteHelper.WaitForProperty("IScreenshotResultsView", "BaseBrowserBox", "Enabled", "true", TestSettingsHelper.TimeoutSec);
            Assert.IsTrue(RemoteHelper.WaitForProperty("IScreenshotResultsView", "IScreenshotResultView", "DifferencesLabel", "1 Layout Differences", TestSettingsHelper.TimeoutSec));
            // A tolerance of 999 is large enough to absorb the single difference counted at the
            // default tolerance.
            RemoteHelper.Type("IScreenshotResultsView", "Tolerance", "999");
            RemoteHelper.Click("IScreenshotResultsView", "ToleranceUpdate");
            RemoteHelper.WaitForProperty("IScreenshotResultsView", "BaseBrowserBox", "Enabled", "true", TestSettingsHelper.TimeoutSec);
            Assert.IsTrue(RemoteHelper.WaitForProperty("IScreenshotResultsView", "IScreenshotResultView", "DifferencesLabel", "0 Layout Differences", TestSettingsHelper.TimeoutSec));
        }
        [Test]
        public void TestLayoutComparisonCommandline()
        {
            // The old report folder is removed so the checks below cannot pass on output left by
            // an earlier run.
            var directory = Path.Combine(Path.GetTempPath(), "report");
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);

            // One command line passes two browsers separated by a comma, a resolution, a quoted
            // output folder and a tolerance of 20.
            ApplicationHelper.LaunchApplication("-screenshot -url:https://www.testsite.example/ReportingTest/layouttest.html -browsers:" + BrowsersHelper.GetLatestChrome() + "," + BrowsersHelper.GetLatestFirefox() + " -resolution:1024x768 -saveto:\"" + directory + "\" -tolerance:20");
            // Polls every 100 ms until the run writes result.xml into the output folder.
            while (!File.Exists(Path.Combine(directory, "result.xml")))
                System.Threading.Thread.Sleep(100);

            Assert.IsTrue(File.Exists(Path.Combine(directory, "result.xml")));
            // At least one HTML file must exist anywhere under the output folder, including its
            // subfolders.
            Assert.IsTrue(new DirectoryInfo(directory).GetFiles("*.html", SearchOption.AllDirectories).Length > 0);
        }


        /// <summary>
        /// Runs one comparison, then starts it again from the recent-tests list on the Screenshots
        /// page and expects the results view to open again.
        /// </summary>
        [Test]
        public void TestRecentTests()
        {
            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Screenshots");

            RemoteHelper.Type("IScreenshotView", "UrlBox", "https://www.testsite.example/ReportingTest/layouttest.html");
            RemoteHelper.Select("Screenshots", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Select("Screenshots", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestChrome());
            RemoteHelper.Click("IScreenshotView", "StartTest");
            RemoteHelper.WaitForProperty("IScreenshotResultsView", "BaseBrowserBox", "Enabled", "true", TestSettingsHelper.TimeoutSec);

            // Clicking Screenshots again returns to the start page, where the finished run appears
            // as a recent entry.
            RemoteHelper.Click("INavigationView", "Screenshots");
            // The three-name Click targets the StartTest control inside a recent-test entry view
            // nested in IScreenshotView.
            RemoteHelper.Click("IScreenshotView", "IRecentScreenshotTestListEntryView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IScreenshotResultsView", "BaseBrowserBox", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }
    }
}
