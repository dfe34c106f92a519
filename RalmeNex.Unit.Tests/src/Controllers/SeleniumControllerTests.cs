/*
 * Checks how SeleniumController shows its view as ProgramVersionChanged messages arrive on the
 * shared message bus. The test builds a mocked view tree, constructs the controller over it,
 * publishes two messages and counts SetVisibility(true) calls after each one.
 */
#region Using Directives

using System;

using NUnit.Framework;
using Moq;

using RalmeNex.Controller;
using RalmeNex.Models;
using RalmeNex.Shared.Enums;
using RalmeNex.Views;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Helpers;
using RalmeNex.Shared;





#endregion

namespace RalmeNex.Unit.Tests.Controllers
{
    [TestFixture]
    public class SeleniumControllerTests
    {

        [Test]
        public void ProgramVersionChangedTest()
        {
            Mock<ISeleniumView> m_Mock = new Mock<ISeleniumView>();

            Mock<IBrowserSelectionView> m_BrowserSelection = new Mock<IBrowserSelectionView>();
            Mock<IBrowserSelectionListView> m_SelectionListView = new Mock<IBrowserSelectionListView>();
            // The nested getters return child mocks, so the controller gets mock objects instead
            // of the null that a default Moq mock returns for these views.
            m_SelectionListView.Setup(o => o.GetBrowserSelectionView()).Returns(m_BrowserSelection.Object);
            m_Mock.Setup(o => o.GetBrowserSelectionListView()).Returns(m_SelectionListView.Object);

            Mock<IExplainView> m_Explain = new Mock<IExplainView>();
            m_Mock.Setup(o => o.GetExplainView()).Returns(m_Explain.Object);


            SeleniumController m_SeleniumController = new SeleniumController(m_Mock.Object);
            //prove no view state change with 7 days
            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged() { ProgramVersion = ProgramVersion.Version5, TrialDaysLeft = 7 });
            // With seven trial days left the view must stay hidden; the next message, for the
            // ServerAdmin edition, must show it exactly once.
            m_Mock.Verify(o => o.SetVisibility(true), Times.Never());

            // Verify runs right after SendMessage, so the test expects the message to be handled
            // before SendMessage returns. Times.Once counts every call so far, so the earlier
            // message must not have added one.
            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged() { ProgramVersion = ProgramVersion.ServerAdmin, TrialDaysLeft = 2 });
            m_Mock.Verify(o => o.SetVisibility(true), Times.Once());

        }
    }
}
