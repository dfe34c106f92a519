using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using NUnit.Framework;
using Titanium.Web.Proxy;
using Titanium.Web.Proxy.Models;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// Compare in two browsers through the internal proxy, a manual proxy from the settings, and the
    /// compare view's validation messages.
    /// </summary>
    [TestFixture]
    public class CompareJobTests
    {
        private static readonly Dictionary<string, string> Pages = new Dictionary<string, string> { { "/page", "<html><body><h1>Compare</h1></body></html>" } };

        [Test]
        public void Compare_TwoBrowsersThroughInternalProxy_EndClosesThem()
        {
            using (var site = new LocalSite(Pages))
            using (var program = ProgramHelper.Start("", "Enterprise"))
            {
                program.Get("Click/INavigationView/Compare");
                program.Get("Type/ICompareView/UrlBox?input=" + Uri.EscapeDataString(site.Url + "page"));
                program.Get("Select/Compare/IBrowserSelectionView/BrowserBox/CHROME81");
                program.Get("Select/Compare/IBrowserSelectionView/BrowserBox/APPLE_IPHONE_8");
                program.Get("Click/ICompareView/StartTest");

                // One request per browser, each forwarded by the proxy (Via): the desktop and the phone user agent.
                Assert.IsTrue(program.WaitFor(() => Proxied(site, "/page", "X11") && Proxied(site, "/page", "iPhone"), 120), string.Join("\n", site.Requests));
                Assert.IsTrue(program.WaitForProperty("ICompareView/IRunningTestListEntryView/StatusLabel/Text", "Chrome 81", 60));
                Assert.IsTrue(program.WaitForProperty("ICompareView/RecentTestsHeadline/Visible", "true"));
                StringAssert.Contains(site.Url + "page", File.ReadAllText(Path.Combine(program.DataHome, "RalmeNex", "RecentCompareTests2.dat")));
                Assert.AreEqual(2, program.Descendants("chromedriver").Count);

                program.Get("Click/ICompareView/EndTest");
                Assert.IsTrue(program.WaitForProperty("ICompareView/StartTest/Visible", "true", 60));
                Assert.IsTrue(program.WaitFor(() => program.Descendants("chrom").Count == 0, 60), "browsers left running");
            }
        }

        [Test]
        public void LiveTest_ManualProxyInSettings_CarriesBrowserTraffic()
        {
            var proxy = new ProxyServer();
            var endPoint = new ExplicitProxyEndPoint(IPAddress.Loopback, 0, false);
            proxy.AddEndPoint(endPoint);
            proxy.Start();
            using (var site = new LocalSite(Pages))
            using (var program = ProgramHelper.Start("", "Enterprise"))
            {
                program.Get("Click/INavigationView/Settings");
                program.Get("Type/ISettingsView/txtAddress?input=localhost");
                program.Get("Type/ISettingsView/txtPort?input=" + endPoint.Port);
                program.Get("Click/ISettingsView/rdProxy");

                program.Get("Click/INavigationView/Live");
                program.Get("Type/ILiveTestView/UrlBox?input=" + Uri.EscapeDataString(site.Url + "page"));
                program.Get("Select/live/IBrowserSelectionView/BrowserBox/CHROME81");
                program.Get("Click/ILiveTestView/StartTest");

                Assert.IsTrue(program.WaitFor(() => Proxied(site, "/page", "X11"), 120), string.Join("\n", site.Requests));
                program.Get("Click/ILiveTestView/IRunningTestListEntryView/RequestClose");
                Assert.IsTrue(program.WaitFor(() => program.Descendants("chrom").Count == 0, 60), "browser left running");
            }
            proxy.Stop();
        }

        [Test]
        public void Compare_Validation_ShowsMessagesAndOpensNothing()
        {
            using (var site = new LocalSite(Pages))
            using (var program = ProgramHelper.Start("", "Enterprise"))
            {
                program.Get("Click/INavigationView/Compare");
                program.Get("ClearMessageBox");
                // An empty URL, a URL that is no URI, then a valid URL with a single browser.
                foreach (var url in new[] { "", "not a url", site.Url + "page" })
                {
                    program.Get("Type/ICompareView/UrlBox?input=" + Uri.EscapeDataString(url));
                    if (url.StartsWith("http"))
                        program.Get("Select/Compare/IBrowserSelectionView/BrowserBox/CHROME81");
                    program.Get("Click/ICompareView/StartTest");
                    Assert.IsTrue(program.WaitFor(() => program.Get("AssertMessageBox") != null, 20), "no message for '" + url + "'");
                }
                Assert.IsTrue(program.WaitForProperty("ICompareView/StartTest/Enabled", "true"));
                Assert.AreEqual(0, site.Requests.Count);
            }
        }

        private static bool Proxied(LocalSite site, string path, string userAgent)
        {
            lock (site.Requests)
                return site.Requests.Any(o => o.StartsWith(path + " ") && o.Contains(userAgent) && o.EndsWith("(proxy)"));
        }
    }
}
