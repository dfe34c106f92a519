/*
 * Tests that the navigation controller updates its mocked view from bus messages, and that a
 * selection change in the view is published as a NavigationItemChanged message. Tests that only
 * send messages verify the view straight after SendMessage without waiting. The selection test
 * subscribes to the shared static bus, waits on a reset event for delivery, and then unsubscribes.
 */
using System.Threading;
using RalmeNex.Controller;
using RalmeNex.Enums;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Views;
using Moq;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Controllers
{
    [TestFixture]
    public class NavigationContollerTests
    {
        [Test]
        public void RequestUIInactiveTest()
        {
            var mockview = new Mock<INavigationView>();
            var c = new NavigationController(mockview.Object);
            // No wait follows, so this test relies on the controller having handled the message by
            // the time SendMessage returns.
            Bus<RequestUIInactive>.Instance.SendMessage(this, new RequestUIInactive()
            {
                Enabled = true
            });

            mockview.Verify(o => o.ToggleEnabled(true));

            Bus<RequestUIInactive>.Instance.SendMessage(this, new RequestUIInactive()
            {
                Enabled = false
            });

            // The Enabled flag is passed to ToggleEnabled unchanged, for both true and false.
            mockview.Verify(o => o.ToggleEnabled(false));
        }

        [Test]
        public void NewAnalyticsTestAvailableTest()
        {
            var mockview = new Mock<INavigationView>();
            var c = new NavigationController(mockview.Object);
            Bus<NewAnalyticsTestAvailable>.Instance.SendMessage(this, new NewAnalyticsTestAvailable()
            {
                AnalyticsTestModel = new AnalyticsTestModel()
                {
                    Url = "http://www.test.de",
                    Browsers = new string[] { "CHROME65" }
                }
            });

            // A new analytics test makes the view mark Analytics as active; the URL and browser
            // only fill the model.
            mockview.Verify(o => o.SetActive(NavigationItem.Analytics));
        }

        [Test]
        public void NavigationItemChangedTest()
        {
            var mockview = new Mock<INavigationView>();
            var c = new NavigationController(mockview.Object);
            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged()
            {
                NavigationItem = NavigationItem.Screenshots
            });

            // The item carried by the message is the one set active on the view.
            mockview.Verify(o => o.SetActive(NavigationItem.Screenshots));
        }

        [Test]
        public void View_SelectionChangedTest()
        {
            var mockview = new Mock<INavigationView>();
            var c = new NavigationController(mockview.Object);

            var wait = new ManualResetEvent(false);
            System.EventHandler<BusEventArgs<NavigationItemChanged>> handler = (o, e) =>
            {
                // The published message must carry the item that the mocked view reports as
                // selected.
                Assert.AreEqual(NavigationItem.Settings, e.Message.NavigationItem);
                wait.Set();
            };
            Bus<NavigationItemChanged>.Instance.MessageRecieved += handler;

            // This must be set up before the event is raised; otherwise the mock returns the
            // enum's default value, and the assertion in the handler fails.
            mockview.Setup(o => o.SelectedItem).Returns(NavigationItem.Settings);
            mockview.Raise(o => o.SelectionChanged += null, new System.EventArgs());

            // Blocks until the handler has run, with no timeout.
            wait.WaitOne();
            Bus<NavigationItemChanged>.Instance.MessageRecieved -= handler;
        }
    }
}
