/*
 * Drives CommandLineService only through the static message bus. Each test creates a service and
 * sends a ProgramVersionChanged that ends at Professional. It then subscribes to the result
 * message it expects, sends an argument array and blocks until the handler has asserted on the
 * parsed model. The -start argument yields a live test, -screenshot a screenshot test and -report
 * an analytics test, each in a one-browser and a two-browser form.
 */
using System;
using System.Linq;
using System.Threading;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Services;
using RalmeNex.Shared.Enums;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Services
{
    [TestFixture]
    public class CommandLineServiceTests
    {
        [Test]
        public void LaunchCommandlineTest()
        {
            // Nothing keeps a reference to the instance, so it can respond only through bus
            // subscriptions it makes when it is constructed.
            new CommandLineService();
            // This is sent before the arguments, so the service holds the Professional version
            // when it parses them. The message is built with Standard, and its ProgramVersion
            // property is then set to Professional.
            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged(ProgramVersion.Standard) { ProgramVersion = ProgramVersion.Professional });

            // The asserts run inside the bus handler. This event has no timeout, so the test
            // blocks until that handler sets it.
            ManualResetEvent wait = new ManualResetEvent(false);

            EventHandler<BusEventArgs<NewLiveTestAvailable>> onMessage = (o, e) =>
            {
                // The URL comes back exactly as given, without the trailing slash that the report
                // tests expect.
                Assert.AreEqual("http://www.ralmenex.com", e.Message.LiveTestModel.Url);
                Assert.AreEqual("CHROME55", e.Message.LiveTestModel.Browser);
                // -resolution:1024x768 is split at the x, giving Width "1024" and Height "768" as
                // strings.
                Assert.AreEqual("1024", e.Message.LiveTestModel.Width);
                Assert.AreEqual("768", e.Message.LiveTestModel.Height);

                wait.Set();
            };

            // Subscribing before sending makes sure a handler exists if the bus delivers the
            // result message straight away.
            Bus<NewLiveTestAvailable>.Instance.MessageRecieved += onMessage;
            Bus<ProcessCommandLineArguments>.Instance.SendMessage(this, new ProcessCommandLineArguments()
            {
                CommandLineArgs = new string[] { "", "-start", "-url:http://www.ralmenex.com", "-browser:CHROME55", "-resolution:1024x768" }
            });

            wait.WaitOne();

            // Bus instances are static, so a handler left attached would also fire on messages
            // sent by later tests.
            Bus<NewLiveTestAvailable>.Instance.MessageRecieved -= onMessage;

        }

        [Test]
        public void ScreenshotCommandlineSimpleTest()
        {
            new CommandLineService();
            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged(ProgramVersion.Standard) { ProgramVersion = ProgramVersion.Professional });

            ManualResetEvent wait = new ManualResetEvent(false);

            EventHandler<BusEventArgs<NewScreenshotTestAvailable>> onMessage = (o, e) =>
            {
                Assert.AreEqual("http://www.ralmenex.com", e.Message.ScreenshotTestModel.Url);
                // A single -browser argument yields one browser.
                Assert.AreEqual(1, e.Message.ScreenshotTestModel.Browsers.Count());
                // -delay:2555 becomes DelayMS 2555.
                Assert.AreEqual(2555, e.Message.ScreenshotTestModel.DelayMS);
                // -snip turns FullPageHeight off. The next test has no -snip and expects it on.
                Assert.AreEqual(false, e.Message.ScreenshotTestModel.FullPageHeight);
                // Both paths are lowercased, so a difference only in casing of the current
                // directory does not fail the check.
                Assert.AreEqual(System.IO.Directory.GetCurrentDirectory().ToLower(), e.Message.ScreenshotTestModel.SavePath.ToLower());
                wait.Set();
            };

            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved += onMessage;
            Bus<ProcessCommandLineArguments>.Instance.SendMessage(this, new ProcessCommandLineArguments()
            {
                CommandLineArgs = new string[] { "", "-screenshot", "-url:http://www.ralmenex.com", "-browser:CHROME55", "-resolution:1024x768", "-saveto:"+System.IO.Directory.GetCurrentDirectory(), "-snip", "-delay:2555" }
            });

            wait.WaitOne();

            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved -= onMessage;
        }


        [Test]
        public void ScreenshotCommandlineComplicatedTest()
        {
            new CommandLineService();
            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged(ProgramVersion.Standard) { ProgramVersion = ProgramVersion.Professional });

            ManualResetEvent wait = new ManualResetEvent(false);

            EventHandler<BusEventArgs<NewScreenshotTestAvailable>> onMessage = (o, e) =>
            {
                Assert.AreEqual("http://www.ralmenex.com", e.Message.ScreenshotTestModel.Url);
                // -browsers:CHROME55,IE11 is split at the comma into two browsers.
                Assert.AreEqual(2, e.Message.ScreenshotTestModel.Browsers.Count());
                // With no -delay argument, DelayMS is 0.
                Assert.AreEqual(0, e.Message.ScreenshotTestModel.DelayMS);
                Assert.AreEqual(true, e.Message.ScreenshotTestModel.FullPageHeight);
                // -savetofile fills SaveToFile, while -saveto in the test above fills SavePath.
                Assert.AreEqual(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory().ToLower(), "test.png"), e.Message.ScreenshotTestModel.SaveToFile.ToLower());
                wait.Set();
            };

            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved += onMessage;
            Bus<ProcessCommandLineArguments>.Instance.SendMessage(this, new ProcessCommandLineArguments()
            {
                CommandLineArgs = new string[] { "", "-screenshot", "-url:http://www.ralmenex.com", "-browsers:CHROME55,IE11", "-resolution:1024x768", "-savetofile:"+System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(),"test.png")}
            });

            wait.WaitOne();

            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved -= onMessage;
        }

        [Test]
        public void ReportCommandlineSimpleTest()
        {
            new CommandLineService();
            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged(ProgramVersion.Standard) { ProgramVersion = ProgramVersion.Professional });

            ManualResetEvent wait = new ManualResetEvent(false);

            EventHandler<BusEventArgs<NewAnalyticsTestAvailable>> onMessage = (o, e) =>
            {
                // The report path gives the URL with a trailing slash added, unlike the live and
                // screenshot tests.
                Assert.AreEqual("http://www.ralmenex.com/", e.Message.AnalyticsTestModel.Url);
                // Browsers is an array on the analytics model, so Length is used, whereas the
                // screenshot model uses Count().
                Assert.AreEqual(1, e.Message.AnalyticsTestModel.Browsers.Length);
                wait.Set();
            };

            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved += onMessage;
            Bus<ProcessCommandLineArguments>.Instance.SendMessage(this, new ProcessCommandLineArguments()
            {
                CommandLineArgs = new string[] { "", "-report", "-url:http://www.ralmenex.com", "-browser:CHROME55", "-resolution:1024x768" }
            });

            wait.WaitOne();

            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved -= onMessage;
        }

        [Test]
        public void ReportCommandlineComplicatedTest()
        {
            new CommandLineService();
            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged(ProgramVersion.Standard) { ProgramVersion = ProgramVersion.Professional });

            ManualResetEvent wait = new ManualResetEvent(false);

            EventHandler<BusEventArgs<NewAnalyticsTestAvailable>> onMessage = (o, e) =>
            {
                Assert.AreEqual("http://www.ralmenex.com/", e.Message.AnalyticsTestModel.Url);
                Assert.AreEqual(2, e.Message.AnalyticsTestModel.Browsers.Length);
                // The full .pdf path given with -savetofile comes back in SaveToFile, compared
                // lowercased.
                Assert.AreEqual(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory().ToLower(), "test.pdf"), e.Message.AnalyticsTestModel.SaveToFile.ToLower());
                wait.Set();
            };

            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved += onMessage;
            Bus<ProcessCommandLineArguments>.Instance.SendMessage(this, new ProcessCommandLineArguments()
            {
                CommandLineArgs = new string[] { "", "-report", "-url:http://www.ralmenex.com", "-browsers:CHROME55,IE11", "-resolution:1024x768", "-savetofile:"+System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(),"test.pdf")}
            });

            wait.WaitOne();

            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved -= onMessage;
        }
    }
}
