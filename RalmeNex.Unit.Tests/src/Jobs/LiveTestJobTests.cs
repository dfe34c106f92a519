using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// The live test: a real chromium opened from the view and from -start, the running entry,
    /// closing (by the user in the app, by the user in the browser: the 1-second reaper), recent
    /// tests and history, validation, and a browser package downloaded, extracted and launched.
    /// </summary>
    [TestFixture]
    public class LiveTestJobTests
    {
        // The page reports its window size every second as a request the site records.
        private const string Page = "<html><body>live<script>function r(){new Image().src='/size/'+outerWidth+'x'+outerHeight+'?'+Math.random();}r();setInterval(r,1000);</script></body></html>";

        private static LocalSite Site()
        {
            return new LocalSite(new Dictionary<string, string> { { "/live", Page }, { "/cli", Page }, { "/pkg", Page } });
        }

        [Test]
        public void FromTheView_OpensChromiumAtTheResolution_ResizesIt_CloseEndsIt()
        {
            using (var site = Site())
            using (var program = ProgramHelper.Start("", "Enterprise"))
            {
                program.Get("Click/INavigationView/Live");
                program.Get("Type/ILiveTestView/UrlBox?input=" + Uri.EscapeDataString(site.Url + "live"));
                program.Get("Select/live/IBrowserSelectionView/BrowserBox/CHROME81");
                program.Get("Select/resolution/IResolutionSelectionView/ResolutionSelect/1280x1024");
                program.Get("Click/ILiveTestView/StartTest");

                Assert.IsTrue(program.WaitFor(() => Seen(site, "/live ", "Chrome/") && Seen(site, "/size/1280x1024 ", "Chrome/"), 120), string.Join("\n", site.Requests) + program.Output);
                Assert.IsTrue(program.WaitForProperty("ILiveTestView/IRunningTestListEntryView/ResolutionSelectionControl/Enabled", "true", 60), "Running");
                Assert.IsTrue(program.WaitForProperty("ILiveTestView/IRunningTestListEntryView/StatusLabel/Text", "Chrome 81"));
                // The user picks another resolution in the running entry: the open browser resizes.
                program.Get("Select/resolution/IRunningTestListEntryView/ResolutionSelectionControl/1024x768");
                Assert.IsTrue(program.WaitFor(() => Seen(site, "/size/1024x768 ", "Chrome/"), 60), string.Join("\n", site.Requests));
                Assert.IsTrue(program.WaitForProperty("ILiveTestView/RecentTestsHeadline/Visible", "true"));
                StringAssert.Contains(site.Url + "live", File.ReadAllText(Path.Combine(program.DataHome, "RalmeNex", "RecentLiveTests2.dat")));
                StringAssert.Contains(site.Url + "live", File.ReadAllText(Path.Combine(program.DataHome, "RalmeNex", "History.dat")));

                var browsers = program.Descendants("chrom");
                Assert.IsTrue(browsers.Count >= 2, "chromedriver and chromium");
                program.Get("Click/ILiveTestView/IRunningTestListEntryView/RequestClose");
                Assert.IsTrue(program.WaitForProperty("ILiveTestView/RunningTestsPanel/Visible", "false", 60));
                Assert.IsTrue(program.WaitFor(() => !browsers.Any(ProgramHelper.Alive), 60), "browser processes left running");
            }
        }

        [Test]
        public void FromTheCommandLine_ClosedInTheBrowser_ReapedThenRestartedFromRecent()
        {
            using (var site = Site())
            using (var program = ProgramHelper.Start("-start -url:" + site.Url + "cli -browser:chrome81 -resolution:1024x768", "Enterprise"))
            {
                Assert.IsTrue(program.WaitFor(() => Seen(site, "/size/1024x768 ", "Chrome/"), 120), string.Join("\n", site.Requests) + program.Output);
                Assert.IsTrue(program.WaitForProperty("ILiveTestView/IRunningTestListEntryView/ResolutionSelectionControl/Enabled", "true", 60), "Running");
                Assert.IsTrue(program.WaitForProperty("ILiveTestView/UrlBox/Text", site.Url + "cli"));

                // The user closes the browser window: the program notices within its 1-second check.
                var browsers = program.Descendants("chrom");
                var drivers = program.Descendants("chromedriver");
                int chromium = program.Descendants("chromium").First(o => drivers.Contains(Parent(o)));
                System.Diagnostics.Process.Start("kill", chromium.ToString()).WaitForExit();
                Assert.IsTrue(program.WaitForProperty("ILiveTestView/RunningTestsPanel/Visible", "false", 60));
                Assert.IsTrue(program.WaitFor(() => !browsers.Any(ProgramHelper.Alive), 60), "browser processes left running");

                int before = site.RequestCount("/cli");
                program.Get("Click/ILiveTestView/IRecentTestListEntryView/StartTest");
                Assert.IsTrue(program.WaitFor(() => site.RequestCount("/cli") > before, 120), program.Output);
                Assert.IsTrue(program.WaitForProperty("ILiveTestView/IRunningTestListEntryView/ResolutionSelectionControl/Enabled", "true", 60), "Running again");
                browsers = program.Descendants("chrom");
                program.Get("Click/ILiveTestView/IRunningTestListEntryView/RequestClose");
                Assert.IsTrue(program.WaitFor(() => !browsers.Any(ProgramHelper.Alive), 60), "browser processes left running");
            }
        }

        [Test]
        public void Validation_BadUrlAndNoBrowser_GiveTheirMessages()
        {
            using (var site = Site())
            using (var program = ProgramHelper.Start("", "Enterprise"))
            {
                program.Get("Click/INavigationView/Live");
                program.Get("Type/ILiveTestView/UrlBox?input=");
                program.Get("Click/ILiveTestView/StartTest");
                Assert.IsTrue(program.WaitFor(() => program.Log().Contains("ErrorMessageRequested: " + Resources.Texte.Valid_URL_Error), 20), "bad url");
                program.Get("Type/ILiveTestView/UrlBox?input=" + Uri.EscapeDataString(site.Url + "live"));
                program.Get("Click/ILiveTestView/StartTest");
                Assert.IsTrue(program.WaitFor(() => program.Log().Contains("ErrorMessageRequested: " + Resources.Texte.Valid_Browser_Error), 20), "no browser");
                Assert.AreEqual(200, program.Status("AssertProperty/ILiveTestView/RunningTestsPanel/Visible/false"));
                Assert.AreEqual(0, site.Requests.Count);
            }
        }

        [Test]
        public void BrowserPackage_IsDownloadedExtractedAndLaunched()
        {
            string dataHome = Path.Combine(Path.GetTempPath(), "ralmenex-job-" + Guid.NewGuid().ToString("N"));
            string folder = dataHome + "-cwd";
            string browsers = Path.Combine(dataHome, "RalmeNex", "browsers");
            Directory.CreateDirectory(browsers);
            Directory.CreateDirectory(folder);
            try
            {
                using (var site = Site())
                {
                    // A catalogue whose CHROME58 has a Linux package; with the remote control on, the
                    // program fetches it from its own /Chrome58.zip route, which serves it from the
                    // browsers folder. The package's chrome and driver hand on to the installed ones.
                    var catalogue = JObject.Parse(File.ReadAllText(Path.Combine(ProgramHelper.ProgramFolder, "devices_new.json")));
                    var entry = catalogue["configurations"].First(o => (string)o["browser"] == "CHROME58");
                    entry["downloadUrl_linux"] = site.Url + "Chrome58.zip";
                    entry["externalExecutable_linux"] = "chrome";
                    entry["driverExecutable_linux"] = "chromedriver";
                    File.WriteAllText(Path.Combine(folder, "devices_new.json"), catalogue.ToString());
                    using (var zip = ZipFile.Open(Path.Combine(browsers, "Chrome58.zip"), ZipArchiveMode.Create))
                    {
                        Script(zip, "chrome", "exec /usr/bin/chromium \"$@\" --user-agent=\"Mozilla/5.0 (X11; Linux) Chrome/58.0.3029.110 Safari/537.36\"");
                        Script(zip, "chromedriver", "exec /usr/bin/chromedriver \"$@\"");
                    }

                    using (var program = ProgramHelper.Start("-start -url:" + site.Url + "pkg -browser:CHROME58", "Enterprise", dataHome: dataHome, workingDirectory: folder))
                    {
                        Assert.IsTrue(program.WaitFor(() => Seen(site, "/pkg ", "Chrome/58."), 180), string.Join("\n", site.Requests) + program.Output);
                        Assert.IsTrue(File.Exists(Path.Combine(browsers, "CHROME58", "chrome")));
                        Assert.IsTrue(program.WaitForProperty("ILiveTestView/IRunningTestListEntryView/StatusLabel/Text", "Chrome 58", 60));
                        var processes = program.Descendants("chrom");
                        program.Get("Click/ILiveTestView/IRunningTestListEntryView/RequestClose");
                        Assert.IsTrue(program.WaitFor(() => !processes.Any(ProgramHelper.Alive), 60), "browser processes left running");
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static void Script(ZipArchive zip, string name, string command)
        {
            var entry = zip.CreateEntry(name);
            entry.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
            using (var stream = entry.Open())
            {
                byte[] text = Encoding.ASCII.GetBytes("#!/bin/sh\n" + command + "\n");
                stream.Write(text, 0, text.Length);
            }
        }

        private static bool Seen(LocalSite site, string pathAndSpace, string userAgent)
        {
            lock (site.Requests)
                return site.Requests.Any(o => o.StartsWith(pathAndSpace) && o.Contains(userAgent));
        }

        private static int Parent(int pid)
        {
            try { return int.Parse(File.ReadAllText("/proc/" + pid + "/stat").Split(')')[1].Trim().Split(' ')[1]); }
            catch (IOException) { return 0; }
        }
    }
}
