/*
 * Two UI tests run a live browser test through a local proxy, one for the latest Chrome build and
 * one for the latest Firefox build. Each test starts a proxy on a free TCP port and launches the
 * application with no arguments. It then types localhost and that port into the settings view and
 * picks the proxy option. Next it starts a live test of the browser-specific URL, waits for the
 * browser, closes the running test and waits until none is shown. Setup calls
 * DeleteConfigurationFiles before each test and TearDown closes the application after it.
 */
using System;
using System.Linq;
using RalmeNex.UI.Tests.Helpers;
using NUnit.Framework;

namespace RalmeNex.UI.Tests
{
    [TestFixture]
    public class ProxyTests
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
        public void LiveTestProxyChrome()
        {
            // The port is picked at run time and used twice: to start the proxy and as the text
            // typed into txtPort, so both always agree.
            int proxyPort = RemoteHelper.FreeTcpPort();

            // The proxy is started before the application launches, so it is listening before any
            // live test traffic is sent through it.
            ProxyHelper.StartProxy(proxyPort);

            // An empty argument string starts the application without the command-line flags used
            // in the responsive command-line test.
            ApplicationHelper.LaunchApplication("");

            // Every later UI step needs the main view, so the test fails here if it is not visible
            // within TimeoutSec.
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // Network Configuration
            RemoteHelper.Click("INavigationView", "Settings");
            RemoteHelper.Type("ISettingsView", "txtAddress", "localhost");
            RemoteHelper.Type("ISettingsView", "txtPort", proxyPort.ToString());
            // rdProxy is clicked after address and port are filled, so proxy mode is chosen with
            // both values already entered.
            RemoteHelper.Click("ISettingsView", "rdProxy");

            // Start
            RemoteHelper.Click("INavigationView", "Live");
            // The URL path ends with the same browser identifier that is selected on the next
            // line, so the page and the chosen browser match.
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/" + BrowsersHelper.GetLatestChrome());
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestChrome());
            RemoteHelper.Click("ILiveTestView", "StartTest");
            // The validation value returned by BrowsersHelper is what WaitForBrowser checks to
            // confirm that the selected browser reached the URL.
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestChromeValidation(), TestSettingsHelper.TimeoutSec));
            // The close button of the running-test entry is clicked only after its Enabled
            // property reports true.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            // The running-tests headline turning invisible is taken as the point where no live
            // test remains, before the proxy is stopped.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
            ProxyHelper.StopProxy();

            // Builds LocalApplicationData, then ApplicationName, then Settings.dat with the
            // platform separator, and deletes that file if it exists, so the proxy settings saved
            // by this test are removed.
            string file = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar + TestSettingsHelper.ApplicationName + System.IO.Path.DirectorySeparatorChar + "Settings.dat";
            if (System.IO.File.Exists(file))
            {
                System.IO.File.Delete(file);
            }
        }

        /// <summary>
        /// Same steps as the Chrome test, but with the latest Firefox identifier and its validation
        /// value.
        /// </summary>
        [Test]
        public void LiveTestProxyFirefox()
        {
            int proxyPort = RemoteHelper.FreeTcpPort();

            ProxyHelper.StartProxy(proxyPort);

            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // Network Configuration
            RemoteHelper.Click("INavigationView", "Settings");
            RemoteHelper.Type("ISettingsView", "txtAddress", "localhost");
            RemoteHelper.Type("ISettingsView", "txtPort", proxyPort.ToString());
            RemoteHelper.Click("ISettingsView", "rdProxy");

            // Start
            RemoteHelper.Click("INavigationView", "Live");
            RemoteHelper.Type("ILiveTestView", "UrlBox", RemoteHelper.URL + "Browser/" + BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Select("live", "IBrowserSelectionView", "BrowserBox", BrowsersHelper.GetLatestFirefox());
            RemoteHelper.Click("ILiveTestView", "StartTest");
            Assert.IsTrue(RemoteHelper.WaitForBrowser(BrowsersHelper.GetLatestFirefoxValidation(), TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "IRunningTestListEntryView", "RequestClose", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("ILiveTestView", "IRunningTestListEntryView", "RequestClose");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILiveTestView", "RunningTestsHeadline", "Visible", "false", TestSettingsHelper.TimeoutSec));
            ProxyHelper.StopProxy();

            string file = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar + TestSettingsHelper.ApplicationName + System.IO.Path.DirectorySeparatorChar + "Settings.dat";
            if (System.IO.File.Exists(file))
            {
                System.IO.File.Delete(file);
            }
        }
    }
}
