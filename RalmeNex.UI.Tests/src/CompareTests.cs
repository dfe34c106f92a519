using RalmeNex.UI.Tests.Helpers;
using NUnit.Framework;

namespace RalmeNex.UI.Tests
{
    [TestFixture]
    internal class CompareTests
    {
        #region Setup

        [SetUp]
        public void Setup()
        {
            // Removes saved configuration before each test so that no earlier selections or recent
            // tests carry over.
            CleanupHelper.DeleteConfigurationFiles();
        }

        #endregion Setup

        #region Tear down

        [TearDown]
        public void TearDown()
        {
            // Closes the application after every test, including failed ones, so the next launch
            // starts fresh.
            ApplicationHelper.Close();
        }

        #endregion Tear down

        #region Tests

        [Test]
        public void CompareTestValidation()
        {
            //Run UI and wait for it to load
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            //Select Compare
            RemoteHelper.Click("INavigationView", "Compare");
            RemoteHelper.ClearMessageBox();

            RemoteHelper.Type("ICompareView", "UrlBox", "");  //Type empty url
            RemoteHelper.Click("ICompareView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));  //Expect Messagebox - URL should not be empty

            // The URL is filled in this time so that the only missing input is the browser
            // selection, and the second message box can only come from that check.
            RemoteHelper.Type("ICompareView", "UrlBox", RemoteHelper.URL + "Browser");  //Type url, but leave empty browser selection
            // Clears the first message box, or WaitForMessageBox could return true for the old
            // one.
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("ICompareView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));  //Expect Messagebox - Browsers should not be empty
        }

        [Test]
        public void CompareTestStart()
        {
            //Run UI and wait for it to load
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            //Select Compare
            RemoteHelper.Click("INavigationView", "Compare");
            RemoteHelper.Type("ICompareView", "UrlBox", RemoteHelper.URL + "Browser/COMPARE");
            // Each Select adds one browser, giving the two-browser comparison that the later waits
            // expect.
            RemoteHelper.Select("Compare", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestFirefox());  //Select Firefox
            RemoteHelper.Select("Compare", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestChrome());  //Select Chrome
            RemoteHelper.Click("ICompareView", "StartTest");

            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestChromeValidation(), TestSettingsHelper.TimeoutSec)); //Wait for Chrome
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestFirefoxValidation(), TestSettingsHelper.TimeoutSec)); //Wait for Firefox

            // The EndTest button appears only once the comparison is running, so clicking it
            // before both waits pass could miss the button; the result is not asserted, so a
            // timeout here surfaces as a failed click.
            RemoteHelper.WaitForProperty("ICompareView", "EndTest", "Visible", "true", TestSettingsHelper.TimeoutSec * 2);  //Wait for the Compare to be in progress
            RemoteHelper.WaitForProperty("ICompareView", "EndTest", "Enabled", "true", TestSettingsHelper.TimeoutSec * 2);  //Wait for the Compare to be in progress

            RemoteHelper.Click("ICompareView", "EndTest");  //End compare
            // Closes the browser windows left by the first run so the rerun's WaitForBrowser
            // checks match the new windows and not the old ones.
            RemoteHelper.ClearBrowsers();

            RemoteHelper.WaitForProperty("ICompareView", "StartTest", "Visible", "true", TestSettingsHelper.TimeoutSec * 2);  //Wait for the Compare to end
            RemoteHelper.WaitForProperty("ICompareView", "StartTest", "Enabled", "true", TestSettingsHelper.TimeoutSec * 2);  //Wait for the Compare to end

            // Reruns the comparison from the recent-test list entry created by the first run,
            // which holds the same URL and both browsers; it exists only because this test ran a
            // comparison first.
            RemoteHelper.Click("ICompareView", "IRecentCompareTestListEntryView", "StartTest");  //Start Recent test
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestChromeValidation(), TestSettingsHelper.TimeoutSec)); //Wait for Chrome
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestFirefoxValidation(), TestSettingsHelper.TimeoutSec)); //Wait for Firefox

            RemoteHelper.WaitForProperty("ICompareView", "EndTest", "Visible", "true", TestSettingsHelper.TimeoutSec * 2);  //Wait for the Compare to be in progress
            RemoteHelper.WaitForProperty("ICompareView", "EndTest", "Enabled", "true", TestSettingsHelper.TimeoutSec * 2);  //Wait for the Compare to be in progress

            RemoteHelper.Click("ICompareView", "EndTest");  //End compare

            RemoteHelper.WaitForProperty("ICompareView", "StartTest", "Visible", "true", TestSettingsHelper.TimeoutSec * 2);  //Wait for the Compare to end
            RemoteHelper.WaitForProperty("ICompareView", "StartTest", "Enabled", "true", TestSettingsHelper.TimeoutSec * 2);  //Wait for the Compare to end
        }

        [Test]
        public void TestBrowserDownload()
        {
            //Close ChromeDriver
            TestSetup.CloseProcessesByName("chromedriver");

            //Delete browser folder
            CleanupHelper.DeleteBrowserFolder("CHROME58");

            //Run UI and wait for it to load
            ApplicationHelper.LaunchApplication("");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            //Select Compare
            
            RemoteHelper.Click("INavigationView", "Compare");
            RemoteHelper.Type("ICompareView", "UrlBox", RemoteHelper.URL + "Browser/COMPARE");
            RemoteHelper.Select("Compare", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestFirefox());
            // This version is picked because its folder was deleted above, which forces the
            // application to download it before it can start.
            RemoteHelper.Select("Compare", "IBrowserSelectionView", "BrowserBox", "CHROME58");  //Select Chrome version that has to be downloaded
            RemoteHelper.Click("ICompareView", "StartTest");

            // Uses a fixed 120 seconds instead of TimeoutSec because the Chrome download has to
            // finish before the browsers open.
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestFirefoxValidation(), 120)); //Wait for Firefox
            Assert.IsTrue(RemoteHelper.WaitForBrowser("Chrome/58", 120)); //Wait for Chrome

            RemoteHelper.WaitForProperty("ICompareView", "EndTest", "Visible", "true", TestSettingsHelper.TimeoutSec * 2);  //Wait for the Compare to be in progress
            RemoteHelper.WaitForProperty("ICompareView", "EndTest", "Enabled", "true", TestSettingsHelper.TimeoutSec * 2);  //Wait for the Compare to be in progress
            RemoteHelper.Click("ICompareView", "EndTest");  //End compare
        }

        #endregion Tests
    }
}
