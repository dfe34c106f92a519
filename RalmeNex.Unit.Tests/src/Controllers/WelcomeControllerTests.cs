/*
 * Tests WelcomeController in both directions of the message bus. A SelectionChanged event from the
 * mocked view must publish NavigationItemChanged carrying the view's selected item, and an
 * incoming NavigationItemChanged message must hide the view.
 */
#region Using Directives

using System;
using System.Threading;

using NUnit.Framework;
using Moq;

using RalmeNex.Controller;
using RalmeNex.Views;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Enums;

#endregion

namespace RalmeNex.Unit.Tests.Controllers
{
    [TestFixture]
    public class WelcomeControllerTests
    {
        [Test]
        public void View_SelectionChangedTest()
        {
            Mock<IWelcomeView> m_Mock = new Mock<IWelcomeView>();

            Mock<IExplainView> m_ExplainView = new Mock<IExplainView>();
            // Gives the controller a mock explain view in place of the null Moq returns by
            // default.
            m_Mock.Setup(o => o.GetExplainView()).Returns(m_ExplainView.Object);
            WelcomeController m_WelcomeController = new WelcomeController(m_Mock.Object);

            
            ManualResetEvent m_Wait = new ManualResetEvent(false);

            EventHandler<BusEventArgs<NavigationItemChanged>> navigationItemChangedHandler = (o, e) =>
            {
                Assert.AreEqual(NavigationItem.News, e.Message.NavigationItem);
                m_Wait.Set();
            };

            Bus<NavigationItemChanged>.Instance.MessageRecieved += navigationItemChangedHandler;
            
            // The selected item is set before the event is raised, because the test expects the
            // controller to read it while handling SelectionChanged.
            m_Mock.Setup(o => o.SelectedItem).Returns(NavigationItem.News);

            m_Mock.Raise(o => o.SelectionChanged += null, new EventArgs());
            m_Wait.WaitOne();

            // Detaching keeps this handler, with its News assertion, off the shared bus for later
            // tests.
            Bus<NavigationItemChanged>.Instance.MessageRecieved -= navigationItemChangedHandler;
        }


        [Test]
        public void Instance_MessageRecieved()
        {
            Mock<IWelcomeView> m_Mock = new Mock<IWelcomeView>();

            Mock<IExplainView> m_ExplainView = new Mock<IExplainView>();
            m_Mock.Setup(o => o.GetExplainView()).Returns(m_ExplainView.Object);
            WelcomeController m_WelcomeController = new WelcomeController(m_Mock.Object);

            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged() { NavigationItem = NavigationItem.Updates });
            // Sending Updates must hide the welcome view. The check runs right after SendMessage,
            // so handling has to finish within that call.
            m_Mock.Verify(o => o.SetVisibility(false));
        }
    }
}
