/*
 * Tests ScreenshotsController by giving it a graph of mocked views and driving it from two sides.
 * Inbound tests publish one message type on the static Bus<T> and then check the calls the
 * controller made on the IScreenshotView mock, such as setting Url, UpdateHistory or
 * SetVisibility. Outbound tests raise the view's GenerateScreenshots event, then block on a
 * ManualResetEvent until a bus handler receives the message the controller publishes in reply.
 * Each handler is attached before the event is raised and detached after the wait, because
 * Bus<T>.Instance is shared and outlives a single test.
 */
namespace RalmeNex.Unit.Tests.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using RalmeNex.Controller;
    using RalmeNex.CustomEventArgs;
    using RalmeNex.Devices;
    using RalmeNex.Helpers;
    using RalmeNex.Models;
    using RalmeNex.MessageBus;
    using RalmeNex.MessageBus.Messages;
    using RalmeNex.Views;

    using Moq;

    using NUnit.Framework;

    [TestFixture]
    public class ScreenshotControllerTests
    {
        /// <summary>
        /// Checks that a compare test published on the bus leads the controller to copy the model's
        /// Url onto the view.
        /// </summary>
        [Test]
        public void NewCompareTestAvailableTest()
        {
            // Moq returns this same browser selection mock on every call to
            // GetBrowserSelectionView, so events raised on it later reach whatever the controller
            // attached to it.
            var mockBrowserSelectionView = new Mock<IBrowserSelectionView>();
            var mockBrowserSelectionListView = new Mock<IBrowserSelectionListView>();
            mockBrowserSelectionListView.Setup(o => o.GetBrowserSelectionView()).Returns(mockBrowserSelectionView.Object);
            var mockView = new Mock<IScreenshotView>();
            mockView.Setup(o => o.GetBrowserSelectionListView()).Returns(mockBrowserSelectionListView.Object);

            // Every test sets up the full view graph: browser list, resolution, explain and script
            // selection views.
            // The controller's constructor reads these from the view, so none of them can be left
            // out.
            var height = 768;
            var width = 1024;
            var fullscreen = false;

            var mockResolutionSelectionView = new Mock<IResolutionSelectionView>();
            // Moq records the current values of the out variables in this setup, so every call to
            // GetSelectedResolution assigns 1024, 768 and false to the caller's out arguments.
            mockResolutionSelectionView.Setup(o => o.GetSelectedResolution(out width, out height, out fullscreen));
            mockView.Setup(o => o.ResolutionSelectionView).Returns(mockResolutionSelectionView.Object);

            var mockExplainView = new Mock<IExplainView>();
            mockView.Setup(o => o.GetExplainView()).Returns(mockExplainView.Object);
            // An unconfigured, loose script selection mock is returned, so any member the
            // controller reads from it yields Moq's default value.
            mockView.Setup(o => o.GetScriptSelectionView()).Returns(new Mock<IScriptSelectionView>().Object);

            // Nothing is called on the controller after this line, so the test depends only on
            // what construction set up against the view and the bus.
            var controller = new ScreenshotsController(mockView.Object);

            // The message is sent only after the controller exists, so the check below can see its
            // reaction.
            Bus<NewCompareTestAvailable>.Instance.SendMessage(this, new NewCompareTestAvailable { CompareTestModel = new CompareTestModel { Url = "http://www.unit.tests" } });

            // VerifySet passes if the Url setter was called at least once with exactly this
            // string, at any point during the mock's lifetime.
            mockView.VerifySet(o =>
                {
                    o.Url = "http://www.unit.tests";
                });
        }

        /// <summary>
        /// Same check as the compare case, for an analytics test message.
        /// </summary>
        [Test]
        public void NewAnalyticsTestAvailableTest()
        {
            var mockBrowserSelectionView = new Mock<IBrowserSelectionView>();
            var mockBrowserSelectionListView = new Mock<IBrowserSelectionListView>();
            mockBrowserSelectionListView.Setup(o => o.GetBrowserSelectionView()).Returns(mockBrowserSelectionView.Object);
            var mockView = new Mock<IScreenshotView>();
            mockView.Setup(o => o.GetBrowserSelectionListView()).Returns(mockBrowserSelectionListView.Object);

            var height = 768;
            var width = 1024;
            var fullscreen = false;

            var mockResolutionSelectionView = new Mock<IResolutionSelectionView>();
            mockResolutionSelectionView.Setup(o => o.GetSelectedResolution(out width, out height, out fullscreen));
            mockView.Setup(o => o.ResolutionSelectionView).Returns(mockResolutionSelectionView.Object);

            var mockExplainView = new Mock<IExplainView>();
            mockView.Setup(o => o.GetExplainView()).Returns(mockExplainView.Object);
            mockView.Setup(o => o.GetScriptSelectionView()).Returns(new Mock<IScriptSelectionView>().Object);

            var controller = new ScreenshotsController(mockView.Object);

            // The model also carries a browser list with one entry, but only the Url that reaches
            // the view is asserted.
            Bus<NewAnalyticsTestAvailable>.Instance.SendMessage(this, new NewAnalyticsTestAvailable { AnalyticsTestModel = new AnalyticsTestModel { Url = "http://www.unit.tests", Browsers = new[] { "CHROME65" } } });

            mockView.VerifySet(o =>
            {
                o.Url = "http://www.unit.tests";
            });
        }

        /// <summary>
        /// Same check for a screenshot test message, the type the generation test below expects the
        /// controller to publish.
        /// </summary>
        [Test]
        public void NewScreenshotTestAvailableTest()
        {
            var mockBrowserSelectionView = new Mock<IBrowserSelectionView>();
            var mockBrowserSelectionListView = new Mock<IBrowserSelectionListView>();
            mockBrowserSelectionListView.Setup(o => o.GetBrowserSelectionView()).Returns(mockBrowserSelectionView.Object);
            var mockView = new Mock<IScreenshotView>();
            mockView.Setup(o => o.GetBrowserSelectionListView()).Returns(mockBrowserSelectionListView.Object);

            var height = 768;
            var width = 1024;
            var fullscreen = false;

            var mockResolutionSelectionView = new Mock<IResolutionSelectionView>();
            mockResolutionSelectionView.Setup(o => o.GetSelectedResolution(out width, out height, out fullscreen));
            mockView.Setup(o => o.ResolutionSelectionView).Returns(mockResolutionSelectionView.Object);

            var mockExplainView = new Mock<IExplainView>();
            mockView.Setup(o => o.GetExplainView()).Returns(mockExplainView.Object);
            mockView.Setup(o => o.GetScriptSelectionView()).Returns(new Mock<IScriptSelectionView>().Object);

            var controller = new ScreenshotsController(mockView.Object);

            Bus<NewScreenshotTestAvailable>.Instance.SendMessage(this, new NewScreenshotTestAvailable { ScreenshotTestModel = new ScreenshotTestModel { Url = "http://www.unit.tests" } });

            mockView.VerifySet(o =>
                {
                    o.Url = "http://www.unit.tests";
                });
        }

        /// <summary>
        /// Same check for a live test message.
        /// </summary>
        [Test]
        public void NewLiveTestAvailableTest()
        {
            var mockBrowserSelectionView = new Mock<IBrowserSelectionView>();
            var mockBrowserSelectionListView = new Mock<IBrowserSelectionListView>();
            mockBrowserSelectionListView.Setup(o => o.GetBrowserSelectionView()).Returns(mockBrowserSelectionView.Object);
            var mockView = new Mock<IScreenshotView>();
            mockView.Setup(o => o.GetBrowserSelectionListView()).Returns(mockBrowserSelectionListView.Object);

            var height = 768;
            var width = 1024;
            var fullscreen = false;

            var mockResolutionSelectionView = new Mock<IResolutionSelectionView>();
            mockResolutionSelectionView.Setup(o => o.GetSelectedResolution(out width, out height, out fullscreen));
            mockView.Setup(o => o.ResolutionSelectionView).Returns(mockResolutionSelectionView.Object);

            var mockExplainView = new Mock<IExplainView>();
            mockView.Setup(o => o.GetExplainView()).Returns(mockExplainView.Object);
            mockView.Setup(o => o.GetScriptSelectionView()).Returns(new Mock<IScriptSelectionView>().Object);

            var controller = new ScreenshotsController(mockView.Object);

            Bus<NewLiveTestAvailable>.Instance.SendMessage(this, new NewLiveTestAvailable { LiveTestModel = new LiveTestModel { Url = "http://www.unit.tests" } });

            mockView.VerifySet(o =>
            {
                o.Url = "http://www.unit.tests";
            });
        }

        /// <summary>
        /// Checks that published history is passed on to the view unchanged.
        /// </summary>
        [Test]
        public void HistoryAvailableTest()
        {
            var mockBrowserSelectionView = new Mock<IBrowserSelectionView>();
            var mockBrowserSelectionListView = new Mock<IBrowserSelectionListView>();
            mockBrowserSelectionListView.Setup(o => o.GetBrowserSelectionView()).Returns(mockBrowserSelectionView.Object);
            var mockView = new Mock<IScreenshotView>();
            mockView.Setup(o => o.GetBrowserSelectionListView()).Returns(mockBrowserSelectionListView.Object);

            var height = 768;
            var width = 1024;
            var fullscreen = false;

            var mockResolutionSelectionView = new Mock<IResolutionSelectionView>();
            mockResolutionSelectionView.Setup(o => o.GetSelectedResolution(out width, out height, out fullscreen));
            mockView.Setup(o => o.ResolutionSelectionView).Returns(mockResolutionSelectionView.Object);

            var mockExplainView = new Mock<IExplainView>();
            mockView.Setup(o => o.GetExplainView()).Returns(mockExplainView.Object);
            mockView.Setup(o => o.GetScriptSelectionView()).Returns(new Mock<IScriptSelectionView>().Object);

            var controller = new ScreenshotsController(mockView.Object);

            // An empty item list is enough, because the test checks only that the history object
            // is forwarded, not its contents.
            var history = new History { Items = new List<string>() };

            Bus<HistoryAvailable>.Instance.SendMessage(this, new HistoryAvailable { History = history });

            // Passes if UpdateHistory was called with an argument equal to this history object.
            mockView.Verify(o => o.UpdateHistory(history));
        }

        /// <summary>
        /// Checks that navigation changes toggle the view: Compare hides it and History shows it.
        /// </summary>
        [Test]
        public void NavigationItemChangedTest()
        {
            var mockBrowserSelectionView = new Mock<IBrowserSelectionView>();
            var mockBrowserSelectionListView = new Mock<IBrowserSelectionListView>();
            mockBrowserSelectionListView.Setup(o => o.GetBrowserSelectionView()).Returns(mockBrowserSelectionView.Object);
            var mockView = new Mock<IScreenshotView>();
            mockView.Setup(o => o.GetBrowserSelectionListView()).Returns(mockBrowserSelectionListView.Object);

            var height = 768;
            var width = 1024;
            var fullscreen = false;

            var mockResolutionSelectionView = new Mock<IResolutionSelectionView>();
            mockResolutionSelectionView.Setup(o => o.GetSelectedResolution(out width, out height, out fullscreen));
            mockView.Setup(o => o.ResolutionSelectionView).Returns(mockResolutionSelectionView.Object);

            var mockExplainView = new Mock<IExplainView>();
            mockView.Setup(o => o.GetExplainView()).Returns(mockExplainView.Object);
            mockView.Setup(o => o.GetScriptSelectionView()).Returns(new Mock<IScriptSelectionView>().Object);

            var controller = new ScreenshotsController(mockView.Object);

            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged { NavigationItem = Enums.NavigationItem.Compare });
            // Verify checks the call history so far, so this passes once SetVisibility(false) has
            // happened after the Compare message.
            mockView.Verify(o => o.SetVisibility(false));

            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged { NavigationItem = Enums.NavigationItem.History });
            // Verify counts every call since the mock was created, so this line proves only that
            // SetVisibility(true) happened at some point, not that it followed the History
            // message.
            mockView.Verify(o => o.SetVisibility(true));
        }

        /// <summary>
        /// Checks that generating with an unparsable Url publishes an error message and moves focus
        /// to the Url field.
        /// </summary>
        [Test]
        public void View_GenerateScreenshots_InvalidUrl_Test()
        {
            var mockBrowserSelectionView = new Mock<IBrowserSelectionView>();
            var mockBrowserSelectionListView = new Mock<IBrowserSelectionListView>();
            mockBrowserSelectionListView.Setup(o => o.GetBrowserSelectionView()).Returns(mockBrowserSelectionView.Object);
            var mockView = new Mock<IScreenshotView>();
            mockView.Setup(o => o.GetBrowserSelectionListView()).Returns(mockBrowserSelectionListView.Object);

            var height = 768;
            var width = 1024;
            var fullscreen = false;

            var mockResolutionSelectionView = new Mock<IResolutionSelectionView>();
            mockResolutionSelectionView.Setup(o => o.GetSelectedResolution(out width, out height, out fullscreen));
            mockView.Setup(o => o.ResolutionSelectionView).Returns(mockResolutionSelectionView.Object);

            var mockExplainView = new Mock<IExplainView>();
            mockView.Setup(o => o.GetExplainView()).Returns(mockExplainView.Object);
            mockView.Setup(o => o.GetScriptSelectionView()).Returns(new Mock<IScriptSelectionView>().Object);
            // Every read of the view's Url returns this text, which has no scheme and so cannot be
            // read as an absolute address.
            mockView.Setup(o => o.Url).Returns("not an url");

            var controller = new ScreenshotsController(mockView.Object);

            // Starts unsignalled; only the handler below sets it, so the test goes on only after
            // an error message has arrived.
            var wait = new ManualResetEvent(false);

            // Local function used as the bus handler; it asserts that the error carries text
            // before it releases the waiting test.
            void Method(object o, BusEventArgs<ErrorMessageRequested> e)
            {
                Assert.IsNotNull(e.Message.ErrorText);
                wait.Set();
            }

            // Subscribed before the event is raised so an error published during the raise is not
            // missed.
            Bus<ErrorMessageRequested>.Instance.MessageRecieved += Method;
            // In Moq the "+= null" lambda only names which event to raise; the handler the
            // controller attached receives the EventArgs.
            mockView.Raise(o => o.GenerateScreenshots += null, new EventArgs());

            // WaitOne has no timeout, so the test goes on only once the handler has run.
            wait.WaitOne();
            // Removed so the handler, holding this test's wait handle, is not called by error
            // messages from later tests on the same static bus.
            Bus<ErrorMessageRequested>.Instance.MessageRecieved -= Method;

            // With a bad Url the controller must also call FocusUrl.
            mockView.Verify(o => o.FocusUrl());
        }

        /// <summary>
        /// Checks that a valid Url with no selected browsers still publishes an error, but leaves
        /// focus alone.
        /// </summary>
        [Test]
        public void View_GenerateScreenshots_NoBrowsers_Test()
        {
            var mockBrowserSelectionView = new Mock<IBrowserSelectionView>();
            var mockBrowserSelectionListView = new Mock<IBrowserSelectionListView>();
            mockBrowserSelectionListView.Setup(o => o.GetBrowserSelectionView()).Returns(mockBrowserSelectionView.Object);
            var mockView = new Mock<IScreenshotView>();
            mockView.Setup(o => o.GetBrowserSelectionListView()).Returns(mockBrowserSelectionListView.Object);

            var height = 768;
            var width = 1024;
            var fullscreen = false;

            var mockResolutionSelectionView = new Mock<IResolutionSelectionView>();
            mockResolutionSelectionView.Setup(o => o.GetSelectedResolution(out width, out height, out fullscreen));
            mockView.Setup(o => o.ResolutionSelectionView).Returns(mockResolutionSelectionView.Object);

            var mockExplainView = new Mock<IExplainView>();
            mockView.Setup(o => o.GetExplainView()).Returns(mockExplainView.Object);
            mockView.Setup(o => o.GetScriptSelectionView()).Returns(new Mock<IScriptSelectionView>().Object);
            // A well-formed Url, while no BrowserSelectionChanged event is raised, leaves the
            // controller with no browsers when generation starts.
            mockView.Setup(o => o.Url).Returns("http://www.shots.example");

            var controller = new ScreenshotsController(mockView.Object);

            var wait = new ManualResetEvent(false);

            void Method(object o, BusEventArgs<ErrorMessageRequested> e)
            {
                Assert.IsNotNull(e.Message.ErrorText);
                wait.Set();
            }

            Bus<ErrorMessageRequested>.Instance.MessageRecieved += Method;
            mockView.Raise(o => o.GenerateScreenshots += null, new EventArgs());

            wait.WaitOne();
            Bus<ErrorMessageRequested>.Instance.MessageRecieved -= Method;

            // Unlike the invalid-Url case, the error here is not about the Url, so FocusUrl must
            // not be called at all.
            mockView.Verify(o => o.FocusUrl(), Times.Never);
        }

        /// <summary>
        /// End-to-end path: select two browsers, trigger generation, and expect a screenshot test
        /// model on the bus with the Url and both browsers.
        /// </summary>
        [Test]
        public void View_GenerateScreenshotsTest()
        {
            var mockBrowserSelectionView = new Mock<IBrowserSelectionView>();
            var mockBrowserSelectionListView = new Mock<IBrowserSelectionListView>();
            mockBrowserSelectionListView.Setup(o => o.GetBrowserSelectionView()).Returns(mockBrowserSelectionView.Object);
            // Path.GetTempFileName creates an empty file on disk and returns its path, so
            // DefaultPath points at a file that exists.
            mockBrowserSelectionListView.Setup(o => o.DefaultPath).Returns(Path.GetTempFileName());
            var mockView = new Mock<IScreenshotView>();
            mockView.Setup(o => o.GetBrowserSelectionListView()).Returns(mockBrowserSelectionListView.Object);

            var height = 768;
            var width = 1024;
            var fullscreen = false;

            var mockResolutionSelectionView = new Mock<IResolutionSelectionView>();
            mockResolutionSelectionView.Setup(o => o.GetSelectedResolution(out width, out height, out fullscreen));
            mockView.Setup(o => o.ResolutionSelectionView).Returns(mockResolutionSelectionView.Object);

            var mockExplainView = new Mock<IExplainView>();
            mockView.Setup(o => o.GetExplainView()).Returns(mockExplainView.Object);
            mockView.Setup(o => o.GetScriptSelectionView()).Returns(new Mock<IScriptSelectionView>().Object);
            mockView.Setup(o => o.Url).Returns("http://www.shots.example");

            // The static history is set to an empty list before the controller is built, so
            // whatever reads HistoryHelper.History during this test sees a known starting state.
            HistoryHelper.History = new History { Items = new List<string>() };

            var controller = new ScreenshotsController(mockView.Object);

            var browserConfigurationChrome = new BrowserConfiguration("CHROME55");
            var browserConfigurationIe = new BrowserConfiguration("IE11");

            // Raised on the shared browser selection mock, which is how the controller learns of a
            // selection; Chrome first, with a 1024x768 resolution.
            mockBrowserSelectionView.Raise(
                o => o.BrowserSelectionChanged += null,
                new BrowserEventArgs { Config = browserConfigurationChrome, Resolution = "1024x768" });

            // A second, different browser with the same resolution; together with the first this
            // should make a list of 2 browsers in the published model.
            mockBrowserSelectionView.Raise(
                o => o.BrowserSelectionChanged += null,
                new BrowserEventArgs { Config = browserConfigurationIe, Resolution = "1024x768" });

            var wait = new ManualResetEvent(false);

            // Checks the published model: its Url matches the view's Url, and its Browsers holds
            // the two selections made above, CHROME55 and IE11, giving a count of 2.
            void Method(object o, BusEventArgs<NewScreenshotTestAvailable> e)
            {
                Assert.AreEqual(e.Message.ScreenshotTestModel.Url, "http://www.shots.example");
                Assert.AreEqual(e.Message.ScreenshotTestModel.Browsers.Count(), 2);

                wait.Set();
            }

            // Attached before generation starts so the screenshot test message published in reply
            // is caught.
            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved += Method;
            mockView.Raise(o => o.GenerateScreenshots += null, new EventArgs());
            // Blocks until the handler has checked the model and signalled the event.
            wait.WaitOne();
            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved -= Method;

            // After generation, the Url setter must also have been called with the same address.
            mockView.VerifySet(o =>
            {
                o.Url = "http://www.shots.example";
            });

            // Generation must also hide the view through SetVisibility(false).
            mockView.Verify(o => o.SetVisibility(false));
        }
    }
}
