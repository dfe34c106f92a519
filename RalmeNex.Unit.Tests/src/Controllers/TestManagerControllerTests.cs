/*
 * Checks TestManagerController against a mocked ITestManagerView. A TestSuiteAvailable message on
 * the bus should enable and show the view. The view's OpenTestSuite and CreateNewTestSuite events
 * should become LoadTestSuiteRequested and TestRecordRequested bus messages. The event tests
 * subscribe to the bus directly and block on a ManualResetEvent until the message arrives.
 */
using RalmeNex.Controller;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using Moq;
using NUnit.Framework;
using System;
using System.Threading;

namespace RalmeNex.Unit.Tests.Controllers
{
    [TestFixture]
    public class TestManagerControllerTests
    {
        [Test]
        public void TestSuiteAvailableTest()
        {
            Mock<ITestManagerView> view = new Mock<ITestManagerView>();
            TestManagerController controller = new TestManagerController(view.Object);

            // Even a null suite must lead the controller to enable and show the view.
            TestSuiteAvailable ts = new TestSuiteAvailable() { Suite = null };

            Bus<TestSuiteAvailable>.Instance.SendMessage(this, ts);
            view.Verify(o => o.SetEnabled(true));
            view.Verify(o => o.SetVisibility(true));

            ts = new TestSuiteAvailable() { Suite = new TestSuite() };

            Bus<TestSuiteAvailable>.Instance.SendMessage(this, ts);
            view.Verify(o => o.SetEnabled(true));
            // Times.Once counts every call on the mock, including the one from the null message,
            // so the non-null suite must not call SetVisibility(true) a second time.
            view.Verify(o => o.SetVisibility(true), Times.Once());
        }

        [Test]
        public void View_OpenTestSuite()
        {
            Mock<ITestManagerView> view = new Mock<ITestManagerView>();
            TestManagerController controller = new TestManagerController(view.Object);

            ManualResetEvent wait = new ManualResetEvent(false);

            EventHandler<BusEventArgs<LoadTestSuiteRequested>> handler = (o, e) =>
            {
                // The path from the view's event args must be carried into the bus message
                // unchanged.
                Assert.AreEqual(e.Message.Path, "test");
                wait.Set();
            };

            Bus<LoadTestSuiteRequested>.Instance.MessageRecieved += handler;

            view.Raise(o => o.OpenTestSuite += null, new TestSuiteEventArgs() { Path = "test" });

            wait.WaitOne();

            // Removing the handler from the shared bus instance keeps it from reacting to messages
            // sent by later tests.
            Bus<LoadTestSuiteRequested>.Instance.MessageRecieved -= handler;
        }

        [Test]
        public void View_CreateNewTestSuite()
        {
            Mock<ITestManagerView> view = new Mock<ITestManagerView>();
            TestManagerController controller = new TestManagerController(view.Object);

            ManualResetEvent wait = new ManualResetEvent(false);

            // Only the arrival of the message matters here; the handler checks nothing about its
            // content.
            EventHandler<BusEventArgs<TestRecordRequested>> handler = (o, e) =>
            {
                wait.Set();
            };

            Bus<TestRecordRequested>.Instance.MessageRecieved += handler;

            view.Raise(o => o.CreateNewTestSuite += null, EventArgs.Empty);

            wait.WaitOne();

            Bus<TestRecordRequested>.Instance.MessageRecieved -= handler;
        }
    }
}
