/*
 * Tests TestSuiteController by sending TestSuiteAvailable bus messages and checking the effect on
 * a mocked ITestSuiteView. It also raises the view's DeleteTestCase event after a suite holding
 * one case has been published.
 */
using NUnit.Framework;
using RalmeNex.Controller;
using Moq;
using RalmeNex.Views;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Models;
using RalmeNex.Shared.CustomEventArgs;
using System.Collections.Generic;

namespace RalmeNex.Unit.Tests.Controllers
{
    [TestFixture]
    public class TestSuiteControllerTests
    {
        [Test]
        public void TestSuiteAvailableTest()
        {
            Mock<ITestSuiteView> view = new Mock<ITestSuiteView>();
            TestSuiteController controller = new TestSuiteController(view.Object);

            TestSuiteAvailable ts = new TestSuiteAvailable() { Suite = null };

            Bus<TestSuiteAvailable>.Instance.SendMessage(this, ts);
            // A null suite must hide the view, and the non-null suite sent next must show it
            // again.
            view.Verify(o => o.SetVisibility(false));

            ts = new TestSuiteAvailable() { Suite = new TestSuite() };

            Bus<TestSuiteAvailable>.Instance.SendMessage(this, ts);
            view.Verify(o => o.SetVisibility(true));
		}

        [Test]
        public void View_DeleteTestCase()
        {
            Mock<ITestSuiteView> view = new Mock<ITestSuiteView>();
            TestSuiteController controller = new TestSuiteController(view.Object);

            TestCase tc = new TestCase() { Id = 1 };
            TestSuite ts = new TestSuite() { Name = "test", TestCases = new List<TestCase>() };
            ts.TestCases.Add(tc);

            TestSuiteAvailable message = new TestSuiteAvailable() { Suite = ts };
            // The suite is published first, so the delete raised below refers to a case inside the
            // last suite the controller received.
            Bus<TestSuiteAvailable>.Instance.SendMessage(this, message);

            // Nothing is verified afterwards, so the test passes as long as handling the delete of
            // the case with Id 1 throws no exception.
            view.Raise(o => o.DeleteTestCase += null, new TestCaseEventArgs() { TestCase = tc });
        }
    }
}
