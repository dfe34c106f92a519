using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NUnit.Framework;
using RalmeNex.Resources;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// The page compatibility report: a local page with features old browsers lack, a stylesheet
    /// one folder up with a stray brace, a missing image, an HTML slip and a console error, checked
    /// for old IEs and a current Chrome.
    /// </summary>
    [TestFixture]
    public class AnalyticsJobTests
    {
        private static readonly Dictionary<string, string> Pages = new Dictionary<string, string>
        {
            { "/pages/index.html", "<!DOCTYPE html>\n<html>\n<head>\n<link rel=\"stylesheet\" href=\"../style.css\">\n</head>\n<body>\n" +
                "<section></section>\n<canvas width=\"10\" height=\"10\"></canvas>\n<video src=\"movie.mp4\" controls></video>\n<img src=\"missing.png\">\n" +
                "<div><p>text</span></div>\n<script>console.error(\"boom from page\");</script>\n</body>\n</html>\n" },
            { "/style.css", "@font-face { font-family: \"A\"; src: url(\"a.woff\") format(\"woff\"); }\n" +
                ".box {\n  display: flex;\n  font-size: 1.5rem;\n}\n}\n" }
        };

        [Test]
        public void ReportFromCommandLineWritesPdfAndCloses()
        {
            string pdf = Path.Combine(Path.GetTempPath(), "ralmenex-report-" + Guid.NewGuid().ToString("N") + ".pdf");
            using (var site = new LocalSite(Pages))
            using (var program = ProgramHelper.Start("-report -url:" + site.Url + "pages/index.html -browsers:IE7,IE11,CHROME81 -savetofile:" + pdf, "Enterprise", false))
            {
                Assert.IsTrue(program.Process.WaitForExit(180000), "the program did not close:\n" + program.Output);
                Assert.IsTrue(File.Exists(pdf), program.Output);

                var reader = new iTextSharp.text.pdf.PdfReader(pdf);
                var text = new StringBuilder();
                for (int page = 1; page <= reader.NumberOfPages; page++)
                    text.Append(Encoding.GetEncoding(1252).GetString(reader.GetPageContent(page)));
                reader.Close();
                File.Delete(pdf);

                string content = text.ToString();
                foreach (string chapter in new[] { Texte.HTML, Texte.CSS, Texte.Console, Texte.Resources, Texte.Compatibility })
                    StringAssert.Contains("(" + chapter + ")", content);
                // Table cells wrap their text, so only short words are looked for.
                StringAssert.Contains("(Start tag <span>", content);
                StringAssert.Contains("Failed to load resource", content);
                StringAssert.Contains("missing.png", content);
                // The CSS chapter's row: line 6, column 1, the parser's message.
                StringAssert.IsMatch(@"\(6\)Tj[^()]+\(1\)Tj[^()]+\(Unexpected token,", content);
                StringAssert.Contains("(IE7: ", content);
                // IE11 supports <section> and flex in part.
                StringAssert.Contains("(only partially)Tj", content);
                StringAssert.Contains("(partially supported by)Tj", content);
                StringAssert.DoesNotContain("CHROME81: ", content);
            }
        }

        [Test]
        public void ReportFromViewListsMoreProblemsForOldBrowser()
        {
            using (var site = new LocalSite(Pages))
            using (var program = ProgramHelper.Start("", "Enterprise"))
            {
                program.Get("Click/INavigationView/Analytics");
                program.Get("Type/IAnalyticsView/UrlBox?input=" + Uri.EscapeDataString(site.Url + "pages/index.html"));

                RunReport(program, "CHROME81");
                Assert.IsTrue(program.WaitForProperty("IAnalyticsResultsView/lblCompatibilitySummary/Text", "0"));
                Assert.IsTrue(program.WaitForProperty("IAnalyticsResultsView/lblHTMLSummary/Text", "1"));
                Assert.IsTrue(program.WaitForProperty("IAnalyticsResultsView/lblCSSSummary/Text", "1"), "only the stray brace");
                Assert.IsTrue(program.WaitForProperty("IAnalyticsResultsView/lblResourcesSummary/Text", "1"));
                Assert.AreEqual(404, program.Status("AssertProperty/IAnalyticsResultsView/lblLogEntrySummary/Text/0"), "console entries");

                program.Get("Click/IAnalyticsResultsView/btnNewTest");
                program.Get("Click/IAnalyticsView/IBrowserSelectionListView/btnClear");
                RunReport(program, "IE7");
                Assert.AreEqual(404, program.Status("AssertProperty/IAnalyticsResultsView/lblCompatibilitySummary/Text/0"), "no problems for IE7");
                Assert.AreEqual(404, program.Status("AssertProperty/IAnalyticsResultsView/lblCompatibilitySummary/Text/%3F"));
            }
        }

        [Test]
        public void NewTestWhileTheReportIsBuiltDropsThatReport()
        {
            using (var site = new LocalSite(new Dictionary<string, string> { { "/slow.html", "<html><body><img src=\"slow.png\"></body></html>" } }))
            using (var program = ProgramHelper.Start("", "Enterprise"))
            {
                site.Files["/slow.png"] = new byte[16384 * 60];
                site.SlowFiles.Add("/slow.png");
                program.Get("Click/INavigationView/Analytics");
                program.Get("Type/IAnalyticsView/UrlBox?input=" + Uri.EscapeDataString(site.Url + "slow.html"));
                program.Get("Select/Analytics/IBrowserSelectionView/BrowserBox/CHROME81");
                program.Get("Click/IAnalyticsView/StartTest");
                // The browser's request, then the report's own: the report is being built.
                Assert.IsTrue(program.WaitFor(() => site.RequestCount("/slow.png") == 2, 90), program.Output);
                program.Get("Click/IAnalyticsResultsView/btnNewTest");
                System.Threading.Thread.Sleep(10000);
                Assert.AreEqual(200, program.Status("AssertProperty/IAnalyticsResultsView/btnPDF/Enabled/false"), "the dropped report is not shown");
            }
        }

        [Test]
        public void EmptyUrlOrNoBrowserIsRefused()
        {
            using (var site = new LocalSite(Pages))
            using (var program = ProgramHelper.Start("", "Enterprise"))
            {
                program.Get("Click/INavigationView/Analytics");
                program.Get("Type/IAnalyticsView/UrlBox?input=");
                program.Get("ClearMessageBox");
                program.Get("Click/IAnalyticsView/StartTest");
                Assert.AreEqual(200, program.Status("AssertMessageBox"), "empty URL");

                program.Get("Type/IAnalyticsView/UrlBox?input=" + Uri.EscapeDataString(site.Url + "pages/index.html"));
                program.Get("ClearMessageBox");
                program.Get("Click/IAnalyticsView/StartTest");
                Assert.AreEqual(200, program.Status("AssertMessageBox"), "no browser");

                Assert.AreEqual(200, program.Status("AssertProperty/IAnalyticsResultsView/Visible/false"));
                Assert.AreEqual(0, site.Requests.Count);
            }
        }

        /// <summary>
        /// Picks the browser (the list fills once the catalogue is in), starts the report and waits
        /// until the results page has it.
        /// </summary>
        private static void RunReport(ProgramHelper program, string browser)
        {
            Assert.IsTrue(program.WaitFor(() =>
            {
                program.Get("Select/Analytics/IBrowserSelectionView/BrowserBox/" + browser);
                program.Get("ClearMessageBox");
                program.Get("Click/IAnalyticsView/StartTest");
                return program.Status("AssertMessageBox") == 404;
            }, 60), "the report did not start");
            Assert.IsTrue(program.WaitForProperty("IAnalyticsResultsView/btnUpdate/Enabled", "true", 180), program.Output);
        }
    }
}
