/*
 * Checks that UpdatesExpiredController shows its view when a RequestUpdatesExpiredNotification
 * message is sent on the bus.
 */
#region Using Directives

using System;

using NUnit.Framework;
using Moq;

using RalmeNex.Controller;
using RalmeNex.Views;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;

#endregion

namespace RalmeNex.Unit.Tests.Controllers
{
    [TestFixture]
    public class UpdatesExpiredControllerTests
    {

        [Test]
        public void UpdatesExpiredNotificationTest()
        {
            Mock<IUpdatesExpiredView> m_Mock = new Mock<IUpdatesExpiredView>();

            UpdatesExpiredController m_UpdatesExpiredController = new UpdatesExpiredController(m_Mock.Object);

            Bus<RequestUpdatesExpiredNotification>.Instance.SendMessage(this, new RequestUpdatesExpiredNotification());
            // With no Times argument, Verify accepts one or more SetVisibility(true) calls made
            // while SendMessage ran.
            m_Mock.Verify(o => o.SetVisibility(true));
        }


    }
}
