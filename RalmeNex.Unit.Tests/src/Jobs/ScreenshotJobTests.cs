using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NUnit.Framework;
using RalmeNex.Resources;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// Screenshots with layout comparison (command line and view) and responsive screenshots, in
    /// a desktop Chrome and an emulated phone, of a local page whose media query changes its
    /// layout below 700 px: the nav grows by 40 px, the side bar hides and the box widens.
    /// </summary>
    [TestFixture]
    public class ScreenshotJobTests
    {
        private static readonly Dictionary<string, string> Pages = new Dictionary<string, string>
        {
            { "/index.html", "<!DOCTYPE html><html><head><meta name=\"viewport\" content=\"width=device-width\"><style>" +
                "body{margin:0;min-height:1600px} #nav{height:60px} #side{width:200px;height:50px} #box{width:300px;height:200px}" +
                "@media (max-width:700px){#nav{height:100px} #side{display:none} #box{width:90%}}</style></head>" +
                "<body><div id=\"nav\"><a href=\"page2.html\">Page 2</a></div><div id=\"side\">Side</div><div id=\"box\">Box</div></body></html>" },
            { "/page2.html", "<html><body><h1>Page 2</h1><a href=\"index.html\">Home</a></body></html>" }
        };

        [Test]
        public void Screenshot_CommandLine_WritesImagesReportAndResultThenExits()
        {
            string dir = TempFolder();
            using (var site = new LocalSite(Pages))
            using (var program = ProgramHelper.Start("-screenshot -url:" + site.Url + "index.html -browsers:CHROME81,APPLE_IPHONE_8 -resolution:1280x800 -snip -saveto:" + dir, "Enterprise", false))
            {
                Assert.IsTrue(program.Process.WaitForExit(240000), "still running\n" + program.Output);

                Assert.AreEqual("1280x800", PngSize(Directory.GetFiles(dir, "CHROME81 1280x800 *.png").Single()));
                // Landscape and portrait of the phone, each in a file of its own.
                Assert.AreEqual("667x375", PngSize(Directory.GetFiles(dir, "APPLE_IPHONE_8 Landscape *.png").Single()));
                Assert.AreEqual("375x667", PngSize(Directory.GetFiles(dir, "APPLE_IPHONE_8 Portrait *.png").Single()));
                Assert.IsTrue(site.Requests.Any(o => o.StartsWith("/index.html ") && o.Contains("iPhone")), string.Join("\n", site.Requests));

                // The file is read as a file, in the encoding its declaration names.
                var cases = XDocument.Load(Path.Combine(dir, "result.xml")).Descendants("test-case").ToList();
                Assert.AreEqual(new[] { "Chrome 81", "Apple iPhone 8", "Apple iPhone 8" }, cases.Select(o => (string)o.Attribute("name")).ToArray());
                Assert.AreEqual("True", (string)cases[0].Attribute("success"));
                foreach (var phoneCase in cases.Skip(1))
                    StringAssert.Contains("3 " + Texte.Layout_Differences, phoneCase.Element("failure").Element("message").Value);

                string report = Directory.GetDirectories(dir, "report_*").Single();
                StringAssert.Contains("3 differences", File.ReadAllText(Path.Combine(report, "index.html")));
                StringAssert.Contains("markOnImages(this,", File.ReadAllText(Path.Combine(report, "differences", "diff2.html")));
                Assert.AreEqual(3, Directory.GetFiles(Path.Combine(report, "img"), "img*.png").Length);
            }

            // One file name for several views: each view's image gets the browser and the resolution.
            string folder = TempFolder();
            using (var site = new LocalSite(Pages))
            using (var program = ProgramHelper.Start("-screenshot -url:" + site.Url + "index.html -browsers:CHROME81,APPLE_IPHONE_8 -resolution:1280x800 -snip -saveto:" + folder + " -savetofile:" + Path.Combine(folder, "shot.png"), "Enterprise", false))
            {
                Assert.IsTrue(program.Process.WaitForExit(240000), "still running\n" + program.Output);
                Assert.AreEqual(new[] { "1280x800", "667x375", "375x667" }, new[] { "CHROME81 1280x800", "APPLE_IPHONE_8 Landscape", "APPLE_IPHONE_8 Portrait" }.Select(o => PngSize(Path.Combine(folder, "shot " + o + ".png"))).ToArray());
            }
        }

        [Test]
        public void Screenshot_FromView_ShowsTilesAndRecomputesDifferences()
        {
            string home = TempFolder();
            using (var site = new LocalSite(Pages))
            using (var program = ProgramHelper.Start("", "Enterprise", home: home))
            {
                program.Get("Click/INavigationView/Screenshots");
                program.Get("Type/IScreenshotView/UrlBox?input=" + Uri.EscapeDataString(site.Url + "index.html"));
                program.Get("Select/Screenshots/IBrowserSelectionView/BrowserBox/CHROME81");
                program.Get("Select/Screenshots/IBrowserSelectionView/BrowserBox/APPLE_IPHONE_8");
                program.Get("Click/IScreenshotView/StartTest");

                // One tile for Chrome, two for the phone (landscape, portrait); the first is the base.
                Assert.IsTrue(program.WaitForProperty("IScreenshotResultsView/Done", "true", 240), program.Output);
                Assert.IsTrue(program.WaitForProperty("IScreenshotResultsView/ProgressSum/MaxValue", "3"));
                Assert.IsTrue(program.WaitForProperty("IScreenshotResultsView/IScreenshotResultView/DifferencesLabel/Text", Texte.Base_Screenshot));

                // With the phone as base, Chrome's tile counts nav, side bar and box; a tolerance
                // of 999 px leaves only the hidden side bar.
                program.Get("Select/IScreenshotResultsView/BaseBrowserBox/APPLE_IPHONE_8");
                program.Get("Click/IScreenshotResultsView/ToleranceUpdate");
                Assert.IsTrue(program.WaitForProperty("IScreenshotResultsView/IScreenshotResultView/DifferencesLabel/Text", "3 " + Texte.Layout_Differences));
                program.Get("Type/IScreenshotResultsView/Tolerance?input=999");
                program.Get("Click/IScreenshotResultsView/ToleranceUpdate");
                Assert.IsTrue(program.WaitForProperty("IScreenshotResultsView/IScreenshotResultView/DifferencesLabel/Text", "1 " + Texte.Layout_Differences));

                // The details form opens from the tile's thumbnail.
                Assert.IsNotNull(program.Get("Click/IScreenshotResultsView/IScreenshotResultView/ThumbnailControl"), program.Output);
                Assert.AreEqual(1, Directory.GetFiles(Path.Combine(home, "RalmeNex"), "CHROME81 *.png").Length);
                Assert.IsNotEmpty(Directory.GetFiles(Path.Combine(home, "RalmeNex"), "APPLE_IPHONE_8 *.png"));

                // The address picked from the history (shown without its scheme) is run as stored.
                int requests = site.RequestCount("/index.html");
                program.Get("Click/IScreenshotResultsView/btnNewTest");
                program.Get("Select/IScreenshotView/UrlBox/" + Uri.EscapeDataString(site.Url + "index.html"));
                Assert.IsTrue(program.WaitForProperty("IScreenshotView/UrlBox/Text", site.Url.Substring("http://".Length) + "index.html"));
                program.Get("Click/IScreenshotView/StartTest");
                Assert.IsTrue(program.WaitFor(() => site.RequestCount("/index.html") > requests, 90), program.Output);
            }
        }

        [Test]
        public void Responsive_CommandLine_OneImagePerOptionThenExits()
        {
            string dir = TempFolder();
            using (var site = new LocalSite(Pages))
            using (var program = ProgramHelper.Start("-responsive -url:" + site.Url + "index.html -saveto:" + dir, "Enterprise", false))
            {
                // The program closes only after the run has sent ResponsiveTestFinished.
                Assert.IsTrue(program.Process.WaitForExit(400000), "still running\n" + program.Output);

                // "<browser> <resolution or orientation> <time>.png": the newest Chrome at every
                // configured resolution and each phone both ways, each option once.
                var shots = Directory.GetFiles(dir, "*.png").ToDictionary(o => string.Join(" ", Path.GetFileName(o).Split(' ').Take(2)), PngSize);
                Assert.AreEqual(Directory.GetFiles(dir, "*.png").Length, shots.Count);
                CollectionAssert.IsSubsetOf(new[] { "CHROME81 1280x800", "APPLE_IPHONE_8 Portrait", "APPLE_IPHONE_8 Landscape" }, shots.Keys);
                foreach (var shot in shots.Where(o => o.Key.StartsWith("CHROME81 ")))
                    StringAssert.StartsWith(shot.Key.Split(' ', 'x')[1] + "x", shot.Value);
                StringAssert.StartsWith("375x", shots["APPLE_IPHONE_8 Portrait"]);
                StringAssert.StartsWith("667x", shots["APPLE_IPHONE_8 Landscape"]);
            }
        }

        [Test]
        public void ScreenshotAndResponsive_Validation_ShowsMessagesAndOpensNothing()
        {
            using (var site = new LocalSite(Pages))
            using (var program = ProgramHelper.Start("", "Enterprise"))
            {
                // On each screen: an empty URL, then a valid URL with no browser chosen.
                foreach (var screen in new[] { "Screenshot", "Responsive" })
                {
                    program.Get("Click/INavigationView/" + (screen == "Screenshot" ? "Screenshots" : screen));
                    foreach (var url in new[] { "", site.Url + "index.html" })
                    {
                        program.Get("ClearMessageBox");
                        program.Get("Type/I" + screen + "View/UrlBox?input=" + Uri.EscapeDataString(url));
                        program.Get("Click/I" + screen + "View/StartTest");
                        Assert.IsTrue(program.WaitFor(() => program.Get("AssertMessageBox") != null, 20), screen + ": no message for '" + url + "'");
                    }
                }
                string log = program.Log();
                Assert.AreEqual(2, Count(log, "ErrorMessageRequested: " + Texte.Valid_URL_Error), log);
                Assert.AreEqual(2, Count(log, "ErrorMessageRequested: " + Texte.Select_At_Least_One_Browser), log);
                Assert.AreEqual(0, site.Requests.Count);
            }
        }

        private static string TempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralmenex-shots-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// "WIDTHxHEIGHT" from the PNG header.
        /// </summary>
        private static string PngSize(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            Func<int, int> int32 = o => (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];
            return int32(16) + "x" + int32(20);
        }

        private static int Count(string text, string part)
        {
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }
    }
}
