/*
 * Tests how the licence-not-valid controller reacts to its view and to bus messages, using a
 * mocked view. One test raises the view's enter-licence event, waits for a LicenseUpdateRequested
 * message on the bus, and then checks that the view was hidden. The other test sends
 * ProgramVersionChanged messages and checks when the view is shown and how the subscription flag
 * is passed on. Handlers attach to the static Bus<T>.Instance, which every test shares, so each
 * test removes its handler after waiting.
 */
using System.Threading;
using RalmeNex.Controller;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Enums;
using RalmeNex.Views;
using Moq;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Controllers
{
    [TestFixture]
    public class LicenceNotValidControllerTests
    {
        [Test]
        public void View_OnEnterLicenceTest()
        {
            var mockview = new Mock<ILicenseNotValidView>();
            var c = new LicenseNotValidController(mockview.Object);

            var wait = new ManualResetEvent(false);
            System.EventHandler<BusEventArgs<LicenseUpdateRequested>> handler = (o, e) => { wait.Set(); };
            Bus<LicenseUpdateRequested>.Instance.MessageRecieved += handler;

            mockview.Raise(o => o.OnEnterLicence += null, new System.EventArgs());

            // Blocks with no timeout until the bus handler runs, so the Verify below runs only
            // after the message has been delivered.
            wait.WaitOne();
            // Detaches the handler so that the shared static bus keeps no reference to this test's
            // wait handle.
            Bus<LicenseUpdateRequested>.Instance.MessageRecieved -= handler;

            mockview.Verify(o => o.SetVisibility(false));
        }

        [Test]
        public void ProgramVersionChangedTest()
        {
            var mockview = new Mock<ILicenseNotValidView>();
            var c = new LicenseNotValidController(mockview.Object);

            Bus<ProgramVersionChanged>.Instance.SendMessage(this,
                new ProgramVersionChanged(ProgramVersion.STANDALONE)
                {
                    ProgramVersion = ProgramVersion.ULTIMATE
                });
            // An ULTIMATE version must not show the view.
            mockview.Verify(o => o.SetVisibility(true), Times.Never);

            Bus<ProgramVersionChanged>.Instance.SendMessage(this,
                new ProgramVersionChanged(ProgramVersion.STANDALONE)
                {
                    ProgramVersion = ProgramVersion.TRIAL,
                    IsSubscription = true,
                    CanGetUpdates = false
                });
            // A TRIAL version shows the view and passes the message's IsSubscription value to the
            // view.
            mockview.Verify(o => o.SetVisibility(true));
            mockview.Verify(o => o.ToggleIsSubscription(true));

            Bus<ProgramVersionChanged>.Instance.SendMessage(this,
                new ProgramVersionChanged(ProgramVersion.STANDALONE)
                {
                    ProgramVersion = ProgramVersion.TRIAL,
                    IsSubscription = false,
                    CanGetUpdates = false
                });
            // Moq's default Verify counts any earlier call, so the call from the previous message
            // also matches here; only ToggleIsSubscription(false) tells this case apart.
            mockview.Verify(o => o.SetVisibility(true));
            mockview.Verify(o => o.ToggleIsSubscription(false));
        }
    }
}
