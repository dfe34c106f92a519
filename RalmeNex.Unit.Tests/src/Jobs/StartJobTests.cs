using System;
using System.Diagnostics;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// Job: start the program as a user does, see the screen the refusing licence leads to, drive the
    /// views through the remote-control API, close it.
    /// </summary>
    [TestFixture]
    public class StartJobTests
    {
        [Test]
        public void PlainStart_ShowsLicenceScreen_CloseEndsTheProgram()
        {
            using (var program = ProgramHelper.Start(""))
            {
                // Never licensed: no edition and no update rights, so the updates-expired notice is the page shown.
                Assert.IsTrue(program.WaitForProperty("IUpdatesExpiredView/Visible", "true"), program.Output);
                Assert.IsNotNull(program.Get("AssertProperty/IMainView/Visible/true"));
                foreach (var view in new[] { "IRegisterTrialView", "ILicenseNotValidView", "ITrialExpiredView", "IWelcomeView", "IVMView" })
                    Assert.AreEqual(404, program.Status("AssertProperty/" + view + "/Visible/true"), view);
                Assert.IsNotNull(program.Get("AssertProperty/INavigationView/Live/Enabled/false"));
                Assert.IsNotNull(program.Get("AssertProperty/INavigationView/Settings/Enabled/true"));

                program.Get("Close", 5);
                Assert.IsTrue(program.Process.WaitForExit(20000), "still running after /Close");
                Assert.AreEqual(0, program.Process.ExitCode);
                string log = program.Log();
                StringAssert.Contains("Services started", log);
                StringAssert.Contains("Controllers started", log);
                StringAssert.Contains("ProgramVersionChanged", log);
                StringAssert.Contains("RequestProgramClose", log);
                StringAssert.Contains("Closed", log);
            }
        }

        [Test]
        public void RemoteControl_ClickTypeAndAssert_WrongExpectationsAnswer404()
        {
            using (var program = ProgramHelper.Start(""))
            {
                Assert.IsTrue(program.WaitForProperty("IUpdatesExpiredView/Visible", "true"), program.Output);
                // Nine controllers share IExplainView: one answer, none of them on the page shown.
                Assert.AreEqual(200, program.Status("AssertProperty/IExplainView/Visible/false"));
                Assert.AreEqual(404, program.Status("AssertProperty/IExplainView/Visible/true"));

                program.Get("Click/IUpdatesExpiredView/chkDonTShowAgain");
                Assert.AreEqual(200, program.Status("AssertProperty/IUpdatesExpiredView/chkDonTShowAgain/Checked/true"));
                program.Get("Click/IUpdatesExpiredView/BtnNoThanks");
                Assert.IsTrue(program.WaitForProperty("IUpdatesExpiredView/Visible", "false"));

                program.Get("Click/INavigationView/Settings");
                Assert.IsTrue(program.WaitForProperty("ISettingsView/Visible", "true"));
                program.Get("Type/ISettingsView/txtWidth?input=" + Uri.EscapeDataString("12 a"));
                program.Get("Type/ISettingsView/txtHeight?input=10");
                Assert.AreEqual(200, program.Status("AssertProperty/ISettingsView/txtWidth/Text/" + Uri.EscapeDataString("12 a")));
                Assert.AreEqual(404, program.Status("AssertProperty/ISettingsView/txtWidth/Text/12%20b"));
                program.Get("ClearMessageBox");
                program.Get("Click/ISettingsView/btnAdd");
                Assert.AreEqual(200, program.Status("AssertMessageBox"), "width is not a number");
                Assert.AreEqual(404, program.Status("AssertMessageBox"), "asked once, the message is gone");

                // No controller has an unknown view: the answer is 404, in bounded time.
                var watch = Stopwatch.StartNew();
                Assert.AreEqual(404, program.Status("AssertProperty/INoSuchView/Visible/true"));
                Assert.AreEqual(404, program.Status("AssertProperty/INoSuchView/txtWidth/Text/x"));
                Assert.Less(watch.Elapsed.TotalSeconds, 25);
                Assert.AreEqual(200, program.Status("AssertProperty/ISettingsView/Visible/true"), "still answering");
            }
        }
    }
}
