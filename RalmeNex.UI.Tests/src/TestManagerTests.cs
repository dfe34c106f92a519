/*
 * Exercises the test-manager features: recording a test in a browser, loading a saved suite passed
 * on the command line, running it from the UI, and running suites without clicks from command-line
 * arguments with results saved to a temp folder. Run tests follow the Start button, whose text
 * becomes Cancel while a run is active and returns to Start when it ends, and then check the
 * status label for Success. Command-line runs also require result.xml in the output folder, and
 * two of them require that it contains success="True".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using RalmeNex.UI.Tests.Helpers;
using NUnit.Framework;

namespace RalmeNex.UI.Tests
{
    [TestFixture]
    public class TestManagerTests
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
        public void TestRecording()
        {
            ApplicationHelper.LaunchApplication();
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "TestManager");
            RemoteHelper.Click("ITestManagerView", "RecordTest");
            // The first StartRecording click has neither a name nor a URL and must raise a message
            // box; after the name is typed, the second still lacks a URL and must raise another.
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("ITestRecorderView", "StartRecording");

            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            RemoteHelper.Type("ITestRecorderView", "TestName", "Test");
            RemoteHelper.ClearMessageBox();

            RemoteHelper.Click("ITestRecorderView", "StartRecording");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            // With both name and URL set, the next StartRecording click is expected to start
            // recording rather than raise a message box.
            RemoteHelper.Type("ITestRecorderView", "Url", @"https://www.recorder-site.example/mb_aft_rec_web/");

            RemoteHelper.Click("ITestRecorderView", "StartRecording");

            // A fixed 20-second pause gives the browser time to open and load the page before
            // script events are fired into it.
            Thread.Sleep(TimeSpan.FromSeconds(20));

            // Focus and then blur on the text input, each followed by a one-second pause before
            // the next event is fired.
            RemoteHelper.FireJSEvent("focus", "document.getElementById('input-text')");
            Thread.Sleep(TimeSpan.FromSeconds(1));

            RemoteHelper.FireJSEvent("blur", "document.getElementById('input-text')");
            Thread.Sleep(TimeSpan.FromSeconds(1));

            // querySelectorAll returns a list even for one match, so [0] takes the first element
            // found by this CSS path.
            RemoteHelper.FireJSEvent("click", "document.querySelectorAll('#content > FORM:nth-child(1) > SECTION:nth-child(1) > FIELDSET:nth-child(2) > DIV:nth-child(21) > INPUT:nth-child(3)')[0]");
            Thread.Sleep(TimeSpan.FromSeconds(1));
            //Take a screenshot
            RemoteHelper.FireJSEvent("click", "document.getElementById('ralmeNexAddScreenshot')");
            Thread.Sleep(TimeSpan.FromSeconds(1));

            // After recording stops, the test expects the suite view to open under the default
            // name New Test Suite.
            RemoteHelper.Click("ITestRecorderView", "StopRecording");

            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestSuiteView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            // This five-argument form of WaitForProperty names a control inside the view (here
            // Name) before the property and the expected value.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestSuiteView", "Name", "Text", "New Test Suite", TestSettingsHelper.TimeoutSec));
        }

        [Test]
        public void TestLoadingSuite()
        {
            string suite = @"c:\ralmenex-application\RalmeNex\bin\Debug\Suites\Test Suite.bts";
            // The suite path contains a space, so it is wrapped in quotes inside the argument; the
            // doubled quotes in the verbatim string each produce one literal quote character.
            ApplicationHelper.LaunchApplication(@"-suite:""" + suite + "\"");
            
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestSuiteView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestSuiteView", "Name", "Text", "Test Suite", TestSettingsHelper.TimeoutSec));
        }

        [Test]
        public void TestRunningSuite()
        {
            string suite = @"c:\ralmenex-application\RalmeNex\bin\Debug\Suites\Test Suite.bts";
            ApplicationHelper.LaunchApplication(@"-suite:""" + suite + "\"");

            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestSuiteView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestSuiteView", "Name", "Text", "Test Suite", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Click("ITestSuiteView", "Run");
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Click("ITestRunView", "Start");
            // Once the run starts, the Start button stays enabled and its text turns to Cancel;
            // the wait after that allows up to 120 seconds for it to read Start again, which marks
            // the end of the run.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Start", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Start", "Text", "Cancel", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Start", "Text", "Start", 120));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "StatusLabel", "Text", "Success", TestSettingsHelper.TimeoutSec));          
        }

        [Test]
        public void TestRunningSuiteCommandline()
        {
            string suite = @"c:\ralmenex-application\RalmeNex\bin\Debug\Suites\Test Suite.bts";
            // The output folder is in the temp path and named after the application; it is deleted
            // with all its contents before the run, so any result.xml found afterwards can only
            // come from this run.
            string outputdir = Path.Combine(Path.GetTempPath(), TestSettingsHelper.ApplicationName);

            if (Directory.Exists(outputdir))
            {
                Directory.Delete(outputdir, true);
            }

            // Builds arguments of the form -runtests:"suite" -browsers:chrome -saveto:"folder",
            // quoting both paths in case they contain spaces.
            ApplicationHelper.LaunchApplication(@"-runtests:""" + suite + @""" -browsers:" + BrowsersHelper.GetLatestChrome() + @" -saveto:""" + outputdir + "\"");

            // No click is sent here: the test expects the -runtests argument alone to open the run
            // view and start the run.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Start", "Text", "Cancel", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Start", "Text", "Start", 120));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "StatusLabel", "Text", "Success", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(File.Exists(Path.Combine(outputdir, "result.xml")));
        }

        [Test]
        public void TestTextValidationIFrames()
        {
            string suite = @"c:\ralmenex-application\RalmeNex\bin\Debug\Suites\TextValidationSuite.bts";
            string outputdir = Path.Combine(Path.GetTempPath(), TestSettingsHelper.ApplicationName);

            if (Directory.Exists(outputdir))
            {
                Directory.Delete(outputdir, true);
            }

            // Same flow as the single-browser command-line run, but with a different suite and
            // with Chrome and Firefox given as a comma-separated list.
            ApplicationHelper.LaunchApplication(@"-runtests:""" + suite + @""" -browsers:" + BrowsersHelper.GetLatestChrome() + @"," + BrowsersHelper.GetLatestFirefox() + @" -saveto:""" + outputdir + "\"");

            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Start", "Text", "Cancel", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Start", "Text", "Start", 120));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "StatusLabel", "Text", "Success", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(File.Exists(Path.Combine(outputdir, "result.xml")));

            // This is a plain substring search of the file's text, not an XML parse, so any
            // occurrence of success="True" passes.
            Assert.IsTrue(File.ReadAllText(Path.Combine(outputdir, "result.xml")).Contains(@"success=""True"""));
        }

        [Test]
        public void TestEnterKey()
        {
            string suite = @"c:\ralmenex-application\RalmeNex\bin\Debug\Suites\EnterKey.bts";
            string outputdir = Path.Combine(Path.GetTempPath(), TestSettingsHelper.ApplicationName);

            if (Directory.Exists(outputdir))
            {
                Directory.Delete(outputdir, true);
            }

            // Runs the EnterKey suite in both browsers with the same checks as the iframe
            // text-validation test.
            ApplicationHelper.LaunchApplication(@"-runtests:""" + suite + @""" -browsers:" + BrowsersHelper.GetLatestChrome() + @"," + BrowsersHelper.GetLatestFirefox() + @" -saveto:""" + outputdir + "\"");

            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Start", "Text", "Cancel", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "Start", "Text", "Start", 120));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITestRunView", "StatusLabel", "Text", "Success", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(File.Exists(Path.Combine(outputdir, "result.xml")));

            Assert.IsTrue(File.ReadAllText(Path.Combine(outputdir, "result.xml")).Contains(@"success=""True"""));
        }

    }

}
