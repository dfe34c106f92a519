using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Remote;
using RalmeNex.Resources;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// The Selenium grid of the Selenium screen (hub on the fixed port 4444, so these tests run one
    /// after another), its start checks, and the GridManager agent.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class SeleniumJobTests
    {
        [Test]
        public void GridFromScreenServesRemoteSessionAndStopEndsIt()
        {
            // Another run may still hold the hub port.
            Assert.IsTrue(Until(() => !Accepts(4444), 300), "port 4444 stays in use");
            using (var site = new LocalSite(new Dictionary<string, string> { { "/grid.html", "<html><head><title>Grid page</title></head></html>" } }))
            using (var program = ProgramHelper.Start("", "ServerAdmin"))
            {
                program.Get("Click/INavigationView/Selenium");
                Assert.IsTrue(program.WaitForProperty("ISeleniumView/Visible", "true"));
                program.Get("Select/Selenium/IBrowserSelectionView/BrowserBox/CHROME81");
                program.Get("Click/ISeleniumView/RequestStart");
                Assert.IsTrue(program.WaitForProperty("ISeleniumView/StatusLabel/Text", Texte.Running_Browsers, 180), program.Output);

                var driver = new RemoteWebDriver(new Uri("http://localhost:4444/wd/hub"), new ChromeOptions());
                driver.Navigate().GoToUrl(site.Url + "grid.html");
                Assert.AreEqual("Grid page", driver.Title);
                Assert.AreEqual(1, site.RequestCount("/grid.html"));

                // Stop while the session is still open: hub, node, driver and browser all end.
                var java = program.Descendants("java");
                var drivers = program.Descendants("chromedriver");
                var started = java.Concat(drivers).Concat(program.Descendants("chromium")).ToList();
                Assert.AreEqual(2, java.Count, "hub and node");
                Assert.IsNotEmpty(drivers);
                program.Get("Click/ISeleniumView/RequestStop");
                Assert.IsTrue(program.WaitForProperty("ISeleniumView/RequestStart/Visible", "true"));
                Assert.IsTrue(Until(() => !Accepts(4444) && !started.Any(ProgramHelper.Alive), 30), "left running: " + string.Join(", ", started.Where(ProgramHelper.Alive)));
            }
        }

        [Test]
        public void StartWithoutBrowserOrHubAddressIsRefused()
        {
            string dataHome;
            using (var program = ProgramHelper.Start("-selenium", "ServerAdmin"))
            {
                dataHome = program.DataHome;
                // No browser saved: -selenium shows the screen and the message.
                Assert.IsTrue(program.WaitForProperty("ISeleniumView/Visible", "true"));
                Assert.IsTrue(Until(() => program.Log().Contains(Texte.Select_At_Least_One_Browser), 30), program.Log());

                program.Get("Select/Selenium/IBrowserSelectionView/BrowserBox/CHROME81");
                program.Get("Click/ISeleniumView/Node");
                program.Get("Click/ISeleniumView/RequestStart");
                Assert.IsTrue(Until(() => program.Log().Contains(Texte.No_Hub_Specified), 30), program.Log());
                Assert.IsNotNull(program.Get("AssertProperty/ISeleniumView/RequestStart/Visible/true"));
                Assert.IsEmpty(program.Descendants("java"));
            }

            // The node mode saved above comes back with Node alone checked.
            using (var program = ProgramHelper.Start("-selenium", "ServerAdmin", dataHome: dataHome))
            {
                Assert.IsTrue(program.WaitForProperty("ISeleniumView/Node/Checked", "true"), program.Output);
                Assert.IsTrue(program.WaitForProperty("ISeleniumView/Hub/Checked", "false"));
            }
        }

        [Test]
        public void GridManagerAnswersAndReportsTheMissingJavaOfTheGuest()
        {
            Assert.IsTrue(Until(() => !Accepts(23987), 300), "port 23987 stays in use");
            var output = new StringBuilder();
            var info = new ProcessStartInfo("mono", "RalmeNex.GridManager.exe") { WorkingDirectory = ProgramHelper.ProgramFolder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                try
                {
                    string body = null;
                    Assert.IsTrue(Until(() => Request("/", out body) == 200 || process.HasExited, 60) && !process.HasExited, output.ToString());
                    Assert.AreEqual(500, Request("/Hub/Start/3.141.59", out body));
                    StringAssert.Contains("Win32Exception", body);
                    string command = @"c:\Program Files\Java\jre1.8.0_191\bin\java.exe -jar E:\Selenium\selenium-server-standalone-3.141.59.jar -role hub";
                    Assert.IsTrue(Until(() => { lock (output) return output.ToString().Contains(command); }, 10), output.ToString());
                }
                finally
                {
                    if (!process.HasExited)
                        process.Kill();
                    process.WaitForExit();
                }
            }
        }

        private static int Request(string path, out string body)
        {
            body = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://localhost:23987" + path);
                request.Timeout = 10000;
                using (var response = (HttpWebResponse)request.GetResponse())
                    return (int)response.StatusCode;
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                if (response == null)
                    return 0;
                using (var reader = new StreamReader(response.GetResponseStream()))
                    body = reader.ReadToEnd();
                return (int)response.StatusCode;
            }
        }

        private static bool Until(Func<bool> condition, int timeoutSeconds)
        {
            var end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(500);
            }
            return true;
        }

        private static bool Accepts(int port)
        {
            try
            {
                using (new TcpClient("localhost", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
