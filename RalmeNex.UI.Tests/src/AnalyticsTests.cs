/*
 * Drives the application's analytics screen by remote control. One test fills in a URL and two
 * browsers, starts a run, and then reruns it from the recent-tests list. Another checks that
 * starting with no URL or an incomplete one raises a message box. A third starts a report purely
 * from command-line arguments and waits for the output file. Configuration files are deleted
 * before each test and the application is closed after it, so every launch begins from the same
 * state.
 */
using System.Threading;
using RalmeNex.UI.Tests.Helpers;
using NUnit.Framework;

namespace RalmeNex.UI.Tests
{
    [TestFixture]
    public class AnalyticsTests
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
        public void AnalyticsTestStart()
        {
            ApplicationHelper.LaunchApplication();
            // WaitForProperty returns false if the main view has not reported Visible as true
            // within TimeoutSec, which fails the assert before any click is sent.
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Click("INavigationView", "Analytics");
            RemoteHelper.Type("IAnalyticsView", "UrlBox", RemoteHelper.URL + "Browser/Analytics");
            // Both browsers go through the same BrowserBox control, Firefox first and then Chrome.
            RemoteHelper.Select("Analytics", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Select("Analytics", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestChrome());
            RemoteHelper.Click("IAnalyticsView", "StartTest");

            // This string matches any installed Chrome version.
            Assert.IsTrue(RemoteHelper.WaitForBrowser("Chrome/", TestSettingsHelper.TimeoutSec));

            // This wait's result is not asserted; it holds the test for up to twice the standard
            // timeout until the results view's update button becomes enabled.
            RemoteHelper.WaitForProperty("IAnalyticsResultsView", "btnUpdate", "Enabled", "true", TestSettingsHelper.TimeoutSec * 2);

            RemoteHelper.Click("INavigationView", "Analytics");
            // Browsers are cleared before the rerun is started from the recent-test list entry,
            // ahead of the second Chrome check.
            RemoteHelper.ClearBrowsers();
            RemoteHelper.WaitForProperty("IAnalyticsView", "Visible", "true", TestSettingsHelper.TimeoutSec * 2);
            RemoteHelper.Click("IAnalyticsView", "IRecentAnalyticsTestListEntryView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser("Chrome/", TestSettingsHelper.TimeoutSec));

            RemoteHelper.WaitForProperty("IAnalyticsResultsView", "btnUpdate", "Enabled", "true", TestSettingsHelper.TimeoutSec * 2);
        }

        [Test]
        public void AnalyticsTestValidation()
        {
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Analytics");
            // Clearing the message box before each StartTest click ties each WaitForMessageBox
            // check to that click.
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("IAnalyticsView", "StartTest");

            // The first click has no URL at all; the second follows typing only a base path and is
            // expected to be rejected with a message box as well.
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            RemoteHelper.Type("IAnalyticsView", "UrlBox", RemoteHelper.URL + "Browser");
            RemoteHelper.ClearMessageBox();

            RemoteHelper.Click("IAnalyticsView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));
        }
        
        [Test]
        public void TestPageAnalyticsCommandLine()
        {
            // GetTempFileName creates an empty file, so it is deleted at once; the path then
            // exists again only after the application has saved its report there.
            string outputfile = System.IO.Path.GetTempFileName();
            System.IO.File.Delete(outputfile);

            ApplicationHelper.LaunchApplication(@"-report -url:http://www.ralmenex.com/ReportingTest/index.html -browsers:" + BrowsersHelper.GetLatestChrome() + @"," + BrowsersHelper.GetLatestFirefox() + @",EDGE,IE11 -savetofile:" + outputfile);
            // Polls every 500 ms until the report file appears.
            while (!System.IO.File.Exists(outputfile))
            {
                Thread.Sleep(500);
            }

            Assert.IsTrue(System.IO.File.Exists(outputfile));
        }
    }

}
