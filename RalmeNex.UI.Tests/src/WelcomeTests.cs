/*
 * Checks the selectors on the welcome screen. Each test launches the application, waits for the
 * main view to become visible, clicks one welcome-view control and asserts that the matching view
 * becomes visible within TimeoutSec. Configuration files are deleted before each test and the
 * application is closed after it, so no test depends on state left by another.
 */
using RalmeNex.UI.Tests.Helpers;
using NUnit.Framework;

namespace RalmeNex.UI.Tests
{
    [TestFixture]
    public class WelcomeTests
    {
        [SetUp]
        public void Setup()
        {
            CleanupHelper.DeleteConfigurationFiles();
        }

        [TearDown]
        public void TearDown()
        {
            // NUnit still runs TearDown when a test's assertion fails, so the application is
            // closed before the next test launches it again.
            ApplicationHelper.Close();
        }

        [Test]
        public void TestLiveButton()
        {
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            // View and control names are passed as plain strings, so a control renamed in the
            // application is not caught at compile time; it only shows up when the test runs.
            RemoteHelper.Click("IWelcomeView", "LiveTestSelect");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "Visible", "true", TestSettingsHelper.TimeoutSec));
        }

        [Test]
        public void TestAnalyticsButton()
        {
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("IWelcomeView", "AnalyticsSelect");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IAnalyticsView", "Visible", "true", TestSettingsHelper.TimeoutSec));
        }

        [Test]
        public void TestManagerButton()
        {
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            // ITestManagerView is also the view whose RecordTest control the recording test clicks
            // after choosing TestManager from the navigation view.
            RemoteHelper.Click("IWelcomeView", "TestManagerSelect");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestManagerView", "Visible", "true", TestSettingsHelper.TimeoutSec));
        }

        [Test]
        public void TestCompareButton()
        {
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("IWelcomeView", "CompareSelect");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ICompareView", "Visible", "true", TestSettingsHelper.TimeoutSec));
        }

        [Test]
        public void TestScreenshotButton()
        {
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("IWelcomeView", "ScreenshotsSelect");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IScreenshotView", "Visible", "true", TestSettingsHelper.TimeoutSec));
        }

        [Test]
        public void TestResponsiveButton()
        {
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("IWelcomeView", "ResponsiveSelect");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IResponsiveView", "Visible", "true", TestSettingsHelper.TimeoutSec));
        }

        [Test]
        public void TestTestRecorderButton()
        {
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            // Clicks the same TestManagerSelect control and checks the same ITestManagerView as
            // TestManagerButton.
            RemoteHelper.Click("IWelcomeView", "TestManagerSelect");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestManagerView", "Visible", "true", TestSettingsHelper.TimeoutSec));
        }

        [Test]
        public void TestSeleniumButton()
        {
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("IWelcomeView", "SeleniumSelect");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "Visible", "true", TestSettingsHelper.TimeoutSec));
        }

    }

}
