/*
 * Checks that UpdateAvailableController passes the version string from an
 * UpdateCheckResultsAvailable bus message to the view's ShowUpdate.
 */
#region Using Directives

using System;

using NUnit.Framework;
using Moq;

using RalmeNex.Controller;
using RalmeNex.Models;
using RalmeNex.Views;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;

#endregion

namespace RalmeNex.Unit.Tests.Controllers
{
    [TestFixture]
    public class UpdateAvailableControllerTests
    {
        [Test]
        public void UpdateCheckResultsAvailableTest()
        {
            Mock<IUpdateAvailableView> m_Mock = new Mock<IUpdateAvailableView>();
            UpdateAvailableController m_UpdateAvailableController = new UpdateAvailableController(m_Mock.Object);         

            Bus<UpdateCheckResultsAvailable>.Instance.SendMessage(this, new UpdateCheckResultsAvailable() { NewVersion = "9.0.0.0", UpdateAvailable = true });
            // Runs directly after SendMessage, so it expects the controller to handle the message
            // within that call. It requires exactly one ShowUpdate call with the same string.
            m_Mock.Verify(o => o.ShowUpdate("9.0.0.0"), Times.Once());
        }
    }
}
