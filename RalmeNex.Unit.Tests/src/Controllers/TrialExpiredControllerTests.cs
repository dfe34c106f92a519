/*
 * Tests TrialExpiredController through a mocked ITrialExpiredView and the shared message bus. One
 * test raises the view's OnEnterLicence event and waits for a LicenseUpdateRequested message. The
 * other publishes ProgramVersionChanged messages with different trial day counts and counts the
 * SetVisibility(true) calls that follow.
 */
#region Using Directives

using System;
using System.Threading;

using NUnit.Framework;
using Moq;

using RalmeNex.Controller;
using RalmeNex.Models;
using RalmeNex.Shared.Enums;
using RalmeNex.Views;

using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared;


#endregion

namespace RalmeNex.Unit.Tests.Controllers
{
    [TestFixture]
    public class TrialExpiredControllerTests
    {
        [Test]
        public void View_OnEnterLicenceTest()
        {
            Mock<ITrialExpiredView> m_Mock = new Mock<ITrialExpiredView>();
           

            TrialExpiredController m_TrialExpiredController = new TrialExpiredController(m_Mock.Object);
            ManualResetEvent m_Wait = new ManualResetEvent(false);
            // The handler only signals the wait event. It must be attached before the view event
            // is raised, or the published message would be missed.
            EventHandler<BusEventArgs<LicenseUpdateRequested>> updateSelectionHandler = (o, e) =>
            {
                m_Wait.Set();
            };
            Bus<LicenseUpdateRequested>.Instance.MessageRecieved += updateSelectionHandler;
            
            m_Mock.Raise(o => o.OnEnterLicence += null, new EventArgs());           
            // Waits with no timeout, so the test blocks until a LicenseUpdateRequested message
            // reaches the handler.
            m_Wait.WaitOne();

            // Bus instances are shared singletons, so the handler is detached to keep it from
            // firing during later tests.
            Bus<LicenseUpdateRequested>.Instance.MessageRecieved -= updateSelectionHandler;

            // With no Times argument, this passes if SetVisibility(false) was called at least
            // once.
            m_Mock.Verify(o => o.SetVisibility(false));
        }

        [Test]
        public void ProgramVersionChangedTest()
        {
            Mock<ITrialExpiredView> m_Mock = new Mock<ITrialExpiredView>();
            TrialExpiredController m_TrialExpiredController = new TrialExpiredController(m_Mock.Object);
            //test normal routine first
            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged() { ProgramVersion = ProgramVersion.PAID, TrialDaysLeft = GlobalConstants.DAYS_ALLOWED+1 });
            m_Mock.Verify(o => o.SetVisibility(true), Times.Never());
            //now start trial testing
            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged() { ProgramVersion = ProgramVersion.TRIAL, TrialDaysLeft = 1 });

            // One day left counts as not yet expired; zero and a negative count must show the
            // view.
            m_Mock.Verify(o => o.SetVisibility(true), Times.Never());

            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged() { ProgramVersion = ProgramVersion.TRIAL, TrialDaysLeft = 0 });
            m_Mock.Verify(o => o.SetVisibility(true), Times.Once());

            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged() { ProgramVersion = ProgramVersion.TRIAL, TrialDaysLeft = -7 });
            // Moq counts calls over the mock's whole life, so two calls means the zero-day message
            // and the minus-seven message each showed the view once.
            m_Mock.Verify(o => o.SetVisibility(true), Times.Exactly(2));
        }

    }
}
