using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Moq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using RalmeNex.Controller;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Models;
using RalmeNex.Views;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// A suite (.bts + &lt;suite&gt;/&lt;case&gt;.btc) of a local form page: run, exported, recorded into, edited.
    /// </summary>
    [TestFixture]
    public class TestManagerJobTests
    {
        private const string Form = "<html><body><input id=\"name\">" +
            "<select id=\"color\"><option>red</option><option>green</option><option>blue</option></select>" +
            "<button id=\"go\" onclick=\"document.getElementById('out').textContent='{0} '+document.getElementById('name').value+' in '+document.getElementById('color').value\">Go</button>" +
            "<div id=\"out\"></div></body></html>";

        [Test]
        public void RunTests_CommandLine_PassesThenFailsWithScreenshotAndRecordsVideo()
        {
            var pages = new Dictionary<string, string> { { "/index.html", string.Format(Form, "Hello") } };
            using (var site = new LocalSite(pages))
            {
                string suite = WriteSuite(site.Url), passed = TempFolder(), failed = TempFolder();
                using (var program = ProgramHelper.Start("-runtests:" + suite + " -browsers:CHROME81 -saveto:" + passed + " -record", "Enterprise", false))
                    Assert.IsTrue(program.Process.WaitForExit(240000), "still running\n" + program.Output);
                Assert.AreEqual("True", (string)Results(passed).Single().Attribute("success"));
                // The program waits for ffmpeg to finish the file before it ends.
                Assert.Greater(new FileInfo(Directory.GetFiles(Path.Combine(passed, "Videos"), "*.webm").Single()).Length, 0);

                pages["/index.html"] = string.Format(Form, "Hi");
                using (var program = ProgramHelper.Start("-runtests:" + suite + " -browsers:CHROME81 -saveto:" + failed, "Enterprise", false))
                    Assert.IsTrue(program.Process.WaitForExit(240000), "still running\n" + program.Output);
                var result = Results(failed).Single();
                Assert.AreEqual("False", (string)result.Attribute("success"));
                StringAssert.Contains(Texte.Text_Not_Found + " 'Hello Anna in blue'", result.Element("failure").Element("message").Value);
                Assert.AreEqual(1, Directory.GetFiles(Path.Combine(failed, "Screenshots"), "*.png").Length);

                // A browser that cannot start (no VM for it here) fails the run, which still ends.
                string notStarted = TempFolder();
                using (var program = ProgramHelper.Start("-runtests:" + suite + " -browsers:IE11 -saveto:" + notStarted, "Enterprise", false))
                    Assert.IsTrue(program.Process.WaitForExit(120000), "still running\n" + program.Output);
                Assert.AreEqual("False", (string)Results(notStarted).Single().Attribute("success"));
            }
        }

        [Test]
        public void Export_SuiteWithEveryStepType_CompilesInCSharpPythonAndJavaScript()
        {
            string[] types = { "mb_navigate", "mb_waitpageload", "mb_window_alert", "mb_window_confirm", "mb_screenshot", "mouseout", "mouseover", "mouseup", "MouseDown",
                "keypress", "keyup", "input", "click", "dblclick", "change", "play", "pause", "volumechange", "ratechange", "seeked", "mb_text_select", "mb_element_select" };
            var element = new TestElement { Document = new TestDocument { Index = -1, WindowId = 1 }, Selector = new TestSelector { SelectorType = "css", SelectorText = "#x" }, ElementType = "select" };
            var steps = types.Select(t => new TestStep { Type = t, ActionData = new TestActionData { Url = "http://127.0.0.1/", Response = "1", Element = element, Data = new TestActionDataData { Char = "ab", Value = "v", Index = 1 } },
                Response = new TestActionResponse { Text = "Hello", Selector = "#x", Index = -1 } }).ToList();
            var testSuite = new TestSuite { Name = "Suite", TestCases = new List<TestCase> { new TestCase { Name = "All steps", TestSteps = steps }, new TestCase { Name = "No steps", TestSteps = new List<TestStep>() } } };

            var view = new Mock<ITestSuiteView>();
            new TestSuiteController(view.Object);
            Bus<TestSuiteAvailable>.Instance.SendMessage(this, new TestSuiteAvailable { Suite = testSuite });
            string dir = TempFolder(), bin = ProgramHelper.ProgramFolder;
            var checks = new Dictionary<ExportLanguage, string>
            {
                { ExportLanguage.CSharp_Nunit, "mcs -target:library -out:{0}.dll -r:System.Drawing -r:\"" + Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "Facades", "netstandard.dll") + "\"" +
                    string.Concat(new[] { "WebDriver", "WebDriver.Support", "WebDriver.Support.WaitHelpers", "nunit.framework" }.Select(o => " -r:\"" + Path.Combine(bin, o + ".dll") + "\"")) + " {0}" },
                { ExportLanguage.Python, "python3 -m py_compile {0}" },
                { ExportLanguage.Node_Mocha, "node --check {0}" }
            };
            foreach (var check in checks)
            {
                string path = Path.Combine(dir, check.Key + "." + new RalmeNex.Services.TestCaseExportService(check.Key).GetExtension());
                view.Setup(o => o.PickExportLanguage()).Returns(check.Key);
                view.Setup(o => o.GetExportPath(out path, It.IsAny<string>())).Returns(true);
                view.Raise(o => o.ExportTestSuite += null, EventArgs.Empty);

                string command = string.Format(check.Value, path);
                if (command.StartsWith("mcs") && !File.Exists("/usr/bin/mcs"))
                    continue;
                var process = Process.Start(new ProcessStartInfo(command.Split(' ')[0], command.Substring(command.IndexOf(' ') + 1)) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.AreEqual(0, process.ExitCode, check.Key + ": " + output);
            }
        }

        [Test]
        public void Suite_RecordEditSaveReopen_ThroughTheViews()
        {
            using (var site = new LocalSite(new Dictionary<string, string> { { "/index.html", string.Format(Form, "Hello") } }))
            {
                string suite = WriteSuite(site.Url), folder = Path.Combine(Path.GetDirectoryName(suite), "Demo"), home = TempFolder();
                using (var program = ProgramHelper.Start("-suite:" + suite, "Enterprise", home: home))
                {
                    Assert.IsTrue(program.WaitForProperty("ITestSuiteView/Name/Text", "Demo"), program.Output);

                    program.Get("Click/ITestSuiteView/Record");
                    program.Get("Type/ITestRecorderView/TestName?input=Rec");
                    program.Get("Type/ITestRecorderView/Url?input=" + Uri.EscapeDataString(site.Url + "index.html"));
                    program.Get("Click/ITestRecorderView/StartRecording");
                    Assert.IsTrue(program.WaitFor(() => site.RequestCount("/index.html") > 0, 90), program.Output);
                    Thread.Sleep(3000);
                    foreach (string script in new[] {
                        "document.getElementById('name').click()",
                        "var e=document.getElementById('name'); 'Anna'.split('').forEach(function(c){ e.dispatchEvent(new KeyboardEvent('keypress',{key:c,bubbles:true})); e.value+=c; })",
                        "var s=document.getElementById('color'); s.selectedIndex=2; s.dispatchEvent(new Event('change',{bubbles:true}))",
                        "document.getElementById('go').click()",
                        "document.getElementById('ralmeNexValidateText').click()",
                        "var r=document.createRange(); r.selectNodeContents(document.getElementById('out')); getSelection().removeAllRanges(); getSelection().addRange(r); document.getElementById('out').dispatchEvent(new MouseEvent('mouseup',{bubbles:true}))" })
                    {
                        using (var client = new WebClient())
                            client.UploadValues("http://127.0.0.1:" + program.Port + "/ExecuteJavascript", new System.Collections.Specialized.NameValueCollection { { "script", script } });
                        Thread.Sleep(1500);
                    }
                    program.Get("Click/ITestRecorderView/StopRecording");
                    Assert.IsTrue(program.WaitForProperty("ITestSuiteView/Visible", "true"));

                    // Case1: first step deleted, the next moved down; saving the case saves the suite.
                    program.Get("Click/ITestSuiteView/ITestCaseEntryView/Edit");
                    Assert.IsTrue(program.WaitForProperty("ITestCaseView/Name/Text", "Case1"));
                    program.Get("Click/ITestCaseView/ITestStepView/DeleteStep");
                    program.Get("Click/ITestCaseView/ITestStepView/DownStep");
                    program.Get("Click/ITestCaseView/Save");
                    Assert.IsTrue(program.WaitFor(() => File.Exists(Path.Combine(folder, "Rec.btc")), 30));
                }

                CollectionAssert.AreEqual(new[] { "keypress", "click", "change", "click", "mb_text_select" }, StepTypes(Path.Combine(folder, "Case1.btc")));
                CollectionAssert.AreEqual(new[] { "mb_navigate", "click", "keypress", "change", "click", "mb_text_select" }, StepTypes(Path.Combine(folder, "Rec.btc")));
                StringAssert.Contains("\"char\":\"Anna\"", File.ReadAllText(Path.Combine(folder, "Rec.btc")));
                StringAssert.Contains("\"text\":\"Hello Anna in blue\"", File.ReadAllText(Path.Combine(folder, "Rec.btc")));

                using (var program = ProgramHelper.Start("-suite:" + suite, "Enterprise", home: home))
                {
                    Assert.IsTrue(program.WaitForProperty("ITestSuiteView/Name/Text", "Demo"), program.Output);
                    program.Get("Click/ITestSuiteView/ITestCaseEntryView/Edit");
                    Assert.IsTrue(program.WaitForProperty("ITestCaseView/ITestStepView/StepText/Text", Texte.step_sendKeysToElement + " 'Anna' " + Texte.By + " css '#name'"));
                }
            }
        }

        // Demo.bts and Demo/Case1.btc: the steps the recorder sends for the form page.
        private static string WriteSuite(string url)
        {
            string dir = TempFolder();
            Func<string, string, string, string> step = (type, selector, data) => "{\"action_class\":\"eventAction\",\"type\":\"" + type + "\",\"data\":{\"element\":{\"document\":{\"window_id\":1,\"index\":-1}," +
                "\"selector\":{\"type\":\"css\",\"selector\":\"" + selector + "\"},\"type\":\"" + (selector == "#color" ? "select" : "input-text") + "\"},\"data\":{" + data + "}}}";
            Directory.CreateDirectory(Path.Combine(dir, "Demo"));
            File.WriteAllText(Path.Combine(dir, "Demo.bts"), "{\"version\":\"1\",\"name\":\"Demo\",\"testRunConfiguration\":{\"testBrowsers\":[\"CHROME81\"]},\"testCases\":[\"Case1.btc\"]}");
            File.WriteAllText(Path.Combine(dir, "Demo", "Case1.btc"), "{\"id\":1,\"name\":\"Case1\",\"testSteps\":[" +
                "{\"action_class\":\"action\",\"type\":\"mb_navigate\",\"data\":{\"url\":\"" + url + "index.html\"}}," +
                step("click", "#name", "") + "," + step("keypress", "#name", "\"char\":\"Anna\"") + "," + step("change", "#color", "\"value\":\"blue\",\"index\":2") + "," + step("click", "#go", "") + "," +
                "{\"action_class\":\"apiResponse\",\"type\":\"mb_text_select\",\"response\":{\"text\":\"Hello Anna in blue\",\"selector\":\"#out\",\"index\":-1}}]}");
            return Path.Combine(dir, "Demo.bts");
        }

        private static List<XElement> Results(string dir)
        {
            return XDocument.Load(Path.Combine(dir, "result.xml")).Descendants("test-case").ToList();
        }

        private static string[] StepTypes(string file)
        {
            return JObject.Parse(File.ReadAllText(file))["testSteps"].Select(o => (string)o["type"]).ToArray();
        }

        private static string TempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralmenex-suite-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
