using System;
using System.Threading;
using Moq;
using NUnit.Framework;
using RalmeNex.Controller;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Views;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// Jobs: the licence screens with the refusing licence client, and the features each edition
    /// opens.
    /// </summary>
    [TestFixture]
    public class LicenceJobTests
    {
        [Test]
        public void PlainStart_LicenceScreens_KeepTheFeaturesLocked()
        {
            using (var program = ProgramHelper.Start(""))
            {
                Assert.IsTrue(program.WaitForProperty("IUpdatesExpiredView/Visible", "true"), program.Output);
                program.Get("Click/IUpdatesExpiredView/BtnNoThanks");

                // A new licence from the settings: the key is asked for again and still refused.
                program.Get("Click/INavigationView/Settings");
                Assert.IsTrue(program.WaitForProperty("ISettingsView/Visible", "true"));
                program.Get("Click/ISettingsView/BtnNewLicence");
                Assert.IsTrue(program.WaitForProperty("ILicenseNotValidView/Visible", "true"));
                Assert.AreEqual(200, program.Status("AssertProperty/INavigationView/Live/Enabled/false"));
            }
        }

        /// <summary>
        /// The key box is shown to trial users only (and on Linux the VM page covers it), so the
        /// register page's controller is driven here as the unit tests drive controllers.
        /// </summary>
        [Test]
        public void EnteredKey_IsRefused_WithTheCodesMessage()
        {
            var view = new Mock<IRegisterTrialView>();
            view.SetupProperty(o => o.UserInput, "  KEY-12345  ");
            new RegisterTrialController(view.Object);
            string message = null;
            bool licenceUpdated = false;
            EventHandler<BusEventArgs<ErrorMessageRequested>> shown = (s, e) => message = e.Message.ErrorText;
            EventHandler<BusEventArgs<LicenseUpdateRequested>> updated = (s, e) => licenceUpdated = true;
            Bus<ErrorMessageRequested>.Instance.MessageRecieved += shown;
            Bus<LicenseUpdateRequested>.Instance.MessageRecieved += updated;
            try
            {
                view.Raise(o => o.OnStart += null, EventArgs.Empty);
                for (int i = 0; i < 300 && message == null; i++)
                    Thread.Sleep(100);

                Assert.AreEqual(Texte.Invalid_License.Replace("%APP%", "ralmenex"), message);
                Assert.AreEqual("KEY-12345", view.Object.UserInput);
                Assert.IsFalse(licenceUpdated, "a refused key changes no licence");
                view.Verify(o => o.ToggleStartButton(false));
                view.Verify(o => o.ToggleStartButton(true));
            }
            finally
            {
                Bus<ErrorMessageRequested>.Instance.MessageRecieved -= shown;
                Bus<LicenseUpdateRequested>.Instance.MessageRecieved -= updated;
            }
        }

        [Test]
        public void Editions_OpenTheirFeatures()
        {
            using (var program = ProgramHelper.Start("", "Server"))
            {
                Assert.IsTrue(program.WaitForProperty("INavigationView/Live/Enabled", "true"), program.Output);
                program.Get("ClearMessageBox");
                program.Get("Click/INavigationView/Live");
                Assert.AreEqual(200, program.Status("AssertMessageBox"), "live tests are not in the server edition");
                Assert.AreEqual(404, program.Status("AssertProperty/ILiveTestView/Visible/true"));
                program.Get("Click/INavigationView/Screenshots");
                Assert.IsTrue(program.WaitForProperty("IScreenshotView/Visible", "true"));
            }
            using (var program = ProgramHelper.Start("", "Enterprise"))
            {
                Assert.IsTrue(program.WaitForProperty("INavigationView/Live/Enabled", "true"), program.Output);
                program.Get("ClearMessageBox");
                program.Get("Click/INavigationView/Live");
                Assert.IsTrue(program.WaitForProperty("ILiveTestView/Visible", "true"));
                Assert.AreEqual(404, program.Status("AssertMessageBox"));
            }
        }
    }
}
