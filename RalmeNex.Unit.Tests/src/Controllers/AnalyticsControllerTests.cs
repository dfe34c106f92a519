/*
 * Unit tests for AnalyticsController that drive it only through Moq mocks of its views and the
 * typed message bus. Each test builds the same mock graph: an analytics view that hands out a
 * browser selection list view (which hands out a browser selection view) and an explain view. The
 * controller is then built on that graph. Some tests send a bus message and verify what the
 * controller set on the view. Others raise a view event and block on a ManualResetEvent until the
 * controller publishes a reply on the bus, reached through the static Bus<T>.Instance.
 */
#region Using

using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using Moq;
using NUnit.Framework;

using RalmeNex.Views;
using RalmeNex.Enums;
using RalmeNex.Models;
using RalmeNex.Helpers;
using RalmeNex.Controller;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.CustomEventArgs;

#endregion

namespace RalmeNex.Unit.Tests.Controllers
{
    /// <summary>
    /// Every test repeats the mock wiring inline, so a change to the views the controller asks for
    /// must be made in each test.
    /// </summary>
    [TestFixture]
    public class AnalyticsControllerTests
    {
        [Test]
        public void NewCompareTestAvailableTest()
        {
            // Moq's default loose mocks return null for interface-typed getters, so the Setup
            // calls below are what give the controller real child view objects to work with.
            var analyticsViewMock = new Mock<IAnalyticsView>();
            var browserSelectionListMock = new Mock<IBrowserSelectionListView>();
            var browserSelectionViewMock = new Mock<IBrowserSelectionView>();

            browserSelectionListMock.Setup(o => o.GetBrowserSelectionView()).Returns(browserSelectionViewMock.Object);
            analyticsViewMock.Setup(o => o.GetBrowserSelectionListView()).Returns(browserSelectionListMock.Object);

            var explainViewMock = new Mock<IExplainView>();
            analyticsViewMock.Setup(o => o.GetExplainView()).Returns(explainViewMock.Object);

            // Built after the mocks are wired and before any message is sent, so whatever the
            // constructor reads from the view is already set up.
            var analyticsController = new AnalyticsController(analyticsViewMock.Object);

            // VerifySet runs right after SendMessage returns with no wait, so this test only
            // passes if the controller copies the model's Url onto the view before SendMessage
            // returns.
            Bus<NewCompareTestAvailable>.Instance.SendMessage(this, new NewCompareTestAvailable{ CompareTestModel = new CompareTestModel{ Url = "http://www.unit.tests"}});
            analyticsViewMock.VerifySet(o => { o.Url = "http://www.unit.tests"; });
        }

        [Test]
        public void NewAnalyticsTestAvailableTest()
        {
            var analyticsViewMock = new Mock<IAnalyticsView>();
            var browserSelectionListMock = new Mock<IBrowserSelectionListView>();
            var browserSelectionViewMock = new Mock<IBrowserSelectionView>();

            browserSelectionListMock.Setup(o => o.GetBrowserSelectionView()).Returns(browserSelectionViewMock.Object);
            analyticsViewMock.Setup(o => o.GetBrowserSelectionListView()).Returns(browserSelectionListMock.Object);

            var explainViewMock = new Mock<IExplainView>();
            analyticsViewMock.Setup(o => o.GetExplainView()).Returns(explainViewMock.Object);

            var analyticsController = new AnalyticsController(analyticsViewMock.Object);

            // Unlike the other model messages, this one also carries a one-entry Browsers array
            // alongside the Url.
            Bus<NewAnalyticsTestAvailable>.Instance.SendMessage(this, new NewAnalyticsTestAvailable{ AnalyticsTestModel = new AnalyticsTestModel{ Url = "http://www.unit.tests", Browsers = new [] {"CHROME65"} }});
            analyticsViewMock.VerifySet(o => { o.Url = "http://www.unit.tests"; });
        }

        [Test]
        public void NewScreenshotTestAvailableTest()
        {
            var analyticsViewMock = new Mock<IAnalyticsView>();
            var browserSelectionListMock = new Mock<IBrowserSelectionListView>();
            var browserSelectionViewMock = new Mock<IBrowserSelectionView>();

            browserSelectionListMock.Setup(o => o.GetBrowserSelectionView()).Returns(browserSelectionViewMock.Object);
            analyticsViewMock.Setup(o => o.GetBrowserSelectionListView()).Returns(browserSelectionListMock.Object);

            var explainViewMock = new Mock<IExplainView>();
            analyticsViewMock.Setup(o => o.GetExplainView()).Returns(explainViewMock.Object);

            var analyticsController = new AnalyticsController(analyticsViewMock.Object);

            Bus<NewScreenshotTestAvailable>.Instance.SendMessage(this, new NewScreenshotTestAvailable{ ScreenshotTestModel = new ScreenshotTestModel{ Url = "http://www.unit.tests"}});
            analyticsViewMock.VerifySet(o => { o.Url = "http://www.unit.tests"; });
        }

        [Test]
        public void NewLiveTestAvailableTest()
        {
            var analyticsViewMock = new Mock<IAnalyticsView>();
            var browserSelectionListMock = new Mock<IBrowserSelectionListView>();
            var browserSelectionViewMock = new Mock<IBrowserSelectionView>();

            browserSelectionListMock.Setup(o => o.GetBrowserSelectionView()).Returns(browserSelectionViewMock.Object);
            analyticsViewMock.Setup(o => o.GetBrowserSelectionListView()).Returns(browserSelectionListMock.Object);

            var explainViewMock = new Mock<IExplainView>();
            analyticsViewMock.Setup(o => o.GetExplainView()).Returns(explainViewMock.Object);

            var analyticsController = new AnalyticsController(analyticsViewMock.Object);

            Bus<NewLiveTestAvailable>.Instance.SendMessage(this, new NewLiveTestAvailable{ LiveTestModel = new LiveTestModel{ Url = "http://www.unit.tests"}});
            analyticsViewMock.VerifySet(o => { o.Url = "http://www.unit.tests"; });
        }

        [Test]
        public void HistoryAvailableTest()
        {
            var analyticsViewMock = new Mock<IAnalyticsView>();
            var browserSelectionListMock = new Mock<IBrowserSelectionListView>();
            var browserSelectionViewMock = new Mock<IBrowserSelectionView>();

            browserSelectionListMock.Setup(o => o.GetBrowserSelectionView()).Returns(browserSelectionViewMock.Object);
            analyticsViewMock.Setup(o => o.GetBrowserSelectionListView()).Returns(browserSelectionListMock.Object);

            var explainViewMock = new Mock<IExplainView>();
            analyticsViewMock.Setup(o => o.GetExplainView()).Returns(explainViewMock.Object);

            var analyticsController = new AnalyticsController(analyticsViewMock.Object);

            // An empty Items list is enough. The Verify below checks that UpdateHistory received
            // this same history object.
            var history = new History { Items = new List<string>() };

            Bus<HistoryAvailable>.Instance.SendMessage(this, new HistoryAvailable{ History = history});

            analyticsViewMock.Verify(o => o.UpdateHistory(history));
        }

        [Test]
        public void NavigationItemChangedTest()
        {
            var analyticsViewMock = new Mock<IAnalyticsView>();
            var browserSelectionListMock = new Mock<IBrowserSelectionListView>();
            var browserSelectionViewMock = new Mock<IBrowserSelectionView>();

            browserSelectionListMock.Setup(o => o.GetBrowserSelectionView()).Returns(browserSelectionViewMock.Object);
            analyticsViewMock.Setup(o => o.GetBrowserSelectionListView()).Returns(browserSelectionListMock.Object);

            var explainViewMock = new Mock<IExplainView>();
            analyticsViewMock.Setup(o => o.GetExplainView()).Returns(explainViewMock.Object);

            var analyticsController = new AnalyticsController(analyticsViewMock.Object);

            // Switching to another navigation item should hide the analytics view, and switching
            // back to Analytics should show it again. The second Verify depends on the first
            // message having been handled.
            Bus<NavigationItemChanged>.Instance.SendMessage(this,
                new NavigationItemChanged { NavigationItem = NavigationItem.Screenshot });

            analyticsViewMock.Verify(o => o.SetVisibility(false));

            Bus<NavigationItemChanged>.Instance.SendMessage(this,
                new NavigationItemChanged { NavigationItem = NavigationItem.Analytics });

            analyticsViewMock.Verify(o => o.SetVisibility(true));
        }

        [Test]
        public void View_GenerateAnalytics_InvalidUrl_Test()
        {
            var analyticsViewMock = new Mock<IAnalyticsView>();
            var browserSelectionListMock = new Mock<IBrowserSelectionListView>();
            var browserSelectionViewMock = new Mock<IBrowserSelectionView>();

            browserSelectionListMock.Setup(o => o.GetBrowserSelectionView()).Returns(browserSelectionViewMock.Object);
            analyticsViewMock.Setup(o => o.GetBrowserSelectionListView()).Returns(browserSelectionListMock.Object);

            var explainViewMock = new Mock<IExplainView>();
            analyticsViewMock.Setup(o => o.GetExplainView()).Returns(explainViewMock.Object);
            // "not an url" is both the view's Url and the event's URL, so the controller sees an
            // invalid address whichever one it reads.
            analyticsViewMock.Setup(o => o.Url).Returns("not an url");

            var analyticsController = new AnalyticsController(analyticsViewMock.Object);

            // The controller's error reply arrives through a bus handler, so the test blocks on
            // this event until the handler signals it. WaitOne has no timeout, so if no
            // ErrorMessageRequested is ever published the test hangs rather than fails.
            var wait = new ManualResetEvent(false);

            EventHandler<BusEventArgs<ErrorMessageRequested>> eventHandler = (o, e) =>
            {
                Assert.IsNotNull(e.Message.ErrorText);
                wait.Set();
            };

            // Subscribed before the event is raised, so the error message cannot be published
            // before anyone is listening.
            Bus<ErrorMessageRequested>.Instance.MessageRecieved += eventHandler;

            // Raising with "+= null" is Moq's way of naming which event to fire. The args carry
            // the invalid URL and an empty browser list.
            analyticsViewMock.Raise(o => o.GenerateAnalytics += null, new AnalyticsTestEventArgs{ URL = "not an url", Browsers = new List<RalmeNex.Devices.BrowserConfiguration> ()});

            wait.WaitOne();

            // Bus instances outlive the test, so the handler is removed here to stop it from
            // firing, and touching this test's ManualResetEvent, in later tests.
            Bus<ErrorMessageRequested>.Instance.MessageRecieved -= eventHandler;

            // After reporting the error, the controller is expected to move focus back to the URL
            // field.
            analyticsViewMock.Verify(o => o.FocusUrl());
        }

        [Test]
        public void View_GenerateAnalytics_NoBrowsers_Test()
        {
            var analyticsViewMock = new Mock<IAnalyticsView>();
            var browserSelectionListMock = new Mock<IBrowserSelectionListView>();
            var browserSelectionViewMock = new Mock<IBrowserSelectionView>();

            browserSelectionListMock.Setup(o => o.GetBrowserSelectionView()).Returns(browserSelectionViewMock.Object);
            analyticsViewMock.Setup(o => o.GetBrowserSelectionListView()).Returns(browserSelectionListMock.Object);

            var explainViewMock = new Mock<IExplainView>();
            analyticsViewMock.Setup(o => o.GetExplainView()).Returns(explainViewMock.Object);
            // The view's Url is valid here, but the raised event still carries "not an url" and no
            // browsers. The test only checks that an error text is published and that focus goes
            // to the URL exactly once.
            analyticsViewMock.Setup(o => o.Url).Returns("http://www.testsite.example");

            var analyticsController = new AnalyticsController(analyticsViewMock.Object);

            var wait = new ManualResetEvent(false);

            EventHandler<BusEventArgs<ErrorMessageRequested>> eventHandler = (o, e) =>
            {
                Assert.IsNotNull(e.Message.ErrorText);
                wait.Set();
            };

            Bus<ErrorMessageRequested>.Instance.MessageRecieved += eventHandler;

            analyticsViewMock.Raise(o => o.GenerateAnalytics += null, new AnalyticsTestEventArgs{ URL = "not an url", Browsers = new List<RalmeNex.Devices.BrowserConfiguration> ()});

            wait.WaitOne();

            Bus<ErrorMessageRequested>.Instance.MessageRecieved -= eventHandler;

            // Times.Once makes this stricter than the invalid-URL test: a second FocusUrl call
            // from the same request would fail it.
            analyticsViewMock.Verify(o => o.FocusUrl(), Times.Once);
        }

        [Test]
        public void View_GenerateAnalyticsTest()
        {
            var analyticsViewMock = new Mock<IAnalyticsView>();
            var browserSelectionListMock = new Mock<IBrowserSelectionListView>();
            var browserSelectionViewMock = new Mock<IBrowserSelectionView>();

            browserSelectionListMock.Setup(o => o.GetBrowserSelectionView()).Returns(browserSelectionViewMock.Object);
            // Path.GetTempFileName creates an empty file on disk and returns its path, so
            // DefaultPath points at a real, existing file.
            browserSelectionListMock.Setup(o => o.DefaultPath).Returns(Path.GetTempFileName());
            analyticsViewMock.Setup(o => o.GetBrowserSelectionListView()).Returns(browserSelectionListMock.Object);

            var explainViewMock = new Mock<IExplainView>();
            analyticsViewMock.Setup(o => o.GetExplainView()).Returns(explainViewMock.Object);
            analyticsViewMock.Setup(o => o.Url).Returns("http://www.testsite.example");

            // HistoryHelper.History is shared state, so it is reset to an empty history here so
            // that earlier tests cannot affect what the controller records.
            HistoryHelper.History = new History();
            HistoryHelper.History.Items = new List<string>();

            AnalyticsController analyticsController = new AnalyticsController(analyticsViewMock.Object);

            var cConfig1 = new RalmeNex.Devices.BrowserConfiguration("CHROME55");
            var cConfig2 = new RalmeNex.Devices.BrowserConfiguration("IE11");

            // Two selection events pick CHROME55 and then IE11. These are what the controller
            // later turns into the model's two browsers, since the GenerateAnalytics args below
            // pass Browsers as null.
            browserSelectionViewMock.Raise(o => o.BrowserSelectionChanged += null, new BrowserEventArgs{ Config = cConfig1});
            browserSelectionViewMock.Raise(o => o.BrowserSelectionChanged += null, new BrowserEventArgs{ Config = cConfig2});

            var wait = new ManualResetEvent(false);

            // The assertions run inside the bus handler, before wait.Set(), so they check the
            // published model at the moment the controller sends it.
            EventHandler<BusEventArgs<NewAnalyticsTestAvailable>> eventHandler = (o, e) =>
            {
                Assert.AreEqual(e.Message.AnalyticsTestModel.Url, "http://www.testsite.example");
                // The expected count of 2 follows from the two selection events above, one per
                // browser configuration.
                Assert.AreEqual(e.Message.AnalyticsTestModel.Browsers.Length, 2);
                wait.Set();
            };

            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved += eventHandler;

            // A valid URL with Browsers null. On success the controller publishes
            // NewAnalyticsTestAvailable, which the handler above is waiting for.
            analyticsViewMock.Raise(o => o.GenerateAnalytics += null, new AnalyticsTestEventArgs{ URL = "http://www.testsite.example", Browsers = null});

            wait.WaitOne();

            // Detached before the Verify calls so that a Verify failure cannot leave this handler
            // attached to the bus.
            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved -= eventHandler;
            // The view ends up with the generated test's Url set again and is hidden through
            // SetVisibility(false).
            analyticsViewMock.VerifySet(o => { o.Url = "http://www.testsite.example"; });

            analyticsViewMock.Verify(o => o.SetVisibility(false));
        }
    }
}
