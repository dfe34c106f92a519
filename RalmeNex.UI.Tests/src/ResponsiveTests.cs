/*
 * UI tests for the application's Responsive view, each started after Setup calls
 * DeleteConfigurationFiles and ended by TearDown closing the application. TestValidation expects a
 * message box first for an empty URL and then after clicking SelectAll, which its own comment
 * treats as leaving no browsers. The run tests type a URL, click SelectAll and then SelectDesktop
 * twice, start the test and wait for the browser or a results view. Variants start the run from
 * command-line flags, delete the Chrome browser folder first, or rerun a test from the
 * recent-tests list.
 */
using System;
using RalmeNex.UI.Tests.Helpers;
using NUnit.Framework;

namespace RalmeNex.UI.Tests
{
    [TestFixture]
    public class ResponsiveTests
    {
        [SetUp]
        public void Setup()
        {
            CleanupHelper.DeleteConfigurationFiles();
        }

        [TearDown]
        public void TearDown()
        {
            ApplicationHelper.Close();
        }

        [Test]
        public void TestValidation()
        {
            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Responsive");
            // Clearing before the first StartTest means the following WaitForMessageBox can
            // succeed only on a box raised by this validation.
            RemoteHelper.ClearMessageBox();

            // Invalid URL
            RemoteHelper.Type("IResponsiveView", "UrlBox", "");
            RemoteHelper.Click("IResponsiveView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            // No Browsers
            RemoteHelper.Type("IResponsiveView", "UrlBox", RemoteHelper.URL + "Browser");
            // Cleared again so the second wait detects a new box rather than the one left by the
            // empty-URL check.
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("IResponsiveView", "SelectAll");
            RemoteHelper.Click("IResponsiveView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));
        }

        [Test]
        public void TestResponsive()
        {
            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Responsive");
            RemoteHelper.Type("IResponsiveView", "UrlBox", RemoteHelper.URL + "Browser/" + BrowsersHelper.GetLatestChrome());
            // The SelectAll, SelectDesktop, SelectDesktop sequence is repeated in each run test,
            // so every run starts from the same browser selection.
            RemoteHelper.Click("IResponsiveView", "SelectAll");
            RemoteHelper.Click("IResponsiveView", "SelectDesktop");
            RemoteHelper.Click("IResponsiveView", "SelectDesktop");
            RemoteHelper.Click("IResponsiveView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestChromeValidation(), TestSettingsHelper.TimeoutSec));
            // The result of this wait is not asserted, so the test's outcome rests on the
            // WaitForBrowser assertion above.
            RemoteHelper.WaitForProperty("IResponsiveResultsView", "Done", "true", TestSettingsHelper.TimeoutSec);
        }

        [Test]
        public void TestDownloadBrowser()
        {
            // Running chromedriver and chrome processes are closed before the Chrome browser
            // folder is deleted.
            TestSetup.CloseProcessesByName("chromedriver");
            TestSetup.CloseProcessesByName("chrome");

            CleanupHelper.DeleteBrowserFolder(BrowsersHelper.GetLatestChrome());

            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Responsive");
            RemoteHelper.Type("IResponsiveView", "UrlBox", RemoteHelper.URL + "Browser/" + BrowsersHelper.GetLatestChrome());
            RemoteHelper.Click("IResponsiveView", "SelectAll");
            RemoteHelper.Click("IResponsiveView", "SelectDesktop");
            RemoteHelper.Click("IResponsiveView", "SelectDesktop");
            RemoteHelper.Click("IResponsiveView", "StartTest");
            // Waits 120 seconds instead of TimeoutSec, because this run starts with the Chrome
            // folder removed above.
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestChromeValidation(), 120));
            RemoteHelper.WaitForProperty("IScreenshotResultsView", "Done", "true", TestSettingsHelper.TimeoutSec);
        }

        [Test]
        public void TestResponsiveCommandline()
        {
            int remotePort = RemoteHelper.FreeTcpPort();
            ApplicationHelper.LaunchApplication("-responsive -url:http://127.0.0.1:" + remotePort + "/Browser/" + BrowsersHelper.GetLatestChrome());

            // There is no main-view check before this wait, and the timeout is TimeoutSec * 6.
            // With TimeoutSec at 10 that is 60 seconds.
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestChromeValidation(), TestSettingsHelper.TimeoutSec * 6));
        }

        [Test]
        public void TestRecentTests()
        {
            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Responsive");
            RemoteHelper.Type("IResponsiveView", "UrlBox", "https://www.example.com");
            RemoteHelper.Click("IResponsiveView", "SelectAll");
            RemoteHelper.Click("IResponsiveView", "SelectDesktop");
            RemoteHelper.Click("IResponsiveView", "SelectDesktop");
            RemoteHelper.Click("IResponsiveView", "StartTest");
            RemoteHelper.WaitForProperty("IScreenshotResultsView", "Done", "true", TestSettingsHelper.TimeoutSec);
            // Going back to the Responsive view lists the run just finished as a recent entry. Its
            // StartTest button starts that run again, which is then awaited on the same results
            // view.
            RemoteHelper.Click("INavigationView", "Responsive");
            RemoteHelper.Click("IResponsiveView", "IRecentResponsiveTestListEntryView", "StartTest");
            RemoteHelper.WaitForProperty("IScreenshotResultsView", "Done", "true", TestSettingsHelper.TimeoutSec);
        }
    }
}
