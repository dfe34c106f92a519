using System;
using System.Threading;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Services;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Services
{
    [TestFixture]
    public class InternalProxyServiceTests
    {
        private InternalProxyService service;

        /// <summary>
        /// This event is shared by Setup and the started handler. Resetting it after the wait
        /// re-arms it for the next test's Setup.
        /// </summary>
        private ManualResetEvent oSignalEvent = new ManualResetEvent(false);

        [SetUp]
        public void Setup()
        {
            service = new InternalProxyService();

            // The handler is attached before Start, so a started event raised during Start is not
            // missed.
            service.OnProxyStarted += Service_OnProxyStarted;
            service.Start();

            oSignalEvent.WaitOne();
            oSignalEvent.Reset();
        }

        private void Service_OnProxyStarted(object sender, EventArgs e)
        {
            oSignalEvent.Set();
        }

        [Test]
        public void Start_ListensOnVMProxyPort()
        {
            Assert.DoesNotThrow(() => new System.Net.Sockets.TcpClient("127.0.0.1", InternalProxyService.VMProxyPort).Close());
        }

        [TearDown]
        public void TearDown()
        {
            Bus<RequestProgramClose>.Instance.SendMessage(this, new RequestProgramClose());
        }
    }
}
