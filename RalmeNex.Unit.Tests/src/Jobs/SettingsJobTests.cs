using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net.Core;
using Moq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using RalmeNex.Controller;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Models;
using RalmeNex.Views;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// Jobs: settings kept in Settings.dat across a restart, download of all browsers with cancel,
    /// and the report of an unhandled exception.
    /// </summary>
    [TestFixture]
    public class SettingsJobTests
    {
        [Test]
        public void Settings_ChangedThroughTheViews_ComeBackAfterARestart()
        {
            string dataHome;
            using (var program = ProgramHelper.Start(""))
            {
                dataHome = program.DataHome;
                program.Get("Click/INavigationView/Settings");
                Assert.IsTrue(program.WaitForProperty("ISettingsView/Visible", "true"), program.Output);

                program.Get("Type/ISettingsView/txtWidth?input=800");
                program.Get("Type/ISettingsView/txtHeight?input=abc");
                program.Get("ClearMessageBox");
                program.Get("Click/ISettingsView/btnAdd");
                Assert.AreEqual(200, program.Status("AssertMessageBox"), "a height that is no number is refused");
                program.Get("Type/ISettingsView/txtHeight?input=600");
                program.Get("Click/ISettingsView/btnAdd");
                Assert.AreEqual(404, program.Status("AssertMessageBox"));

                foreach (var field in new[] { "txtAddress=http%3A%2F%2FProxy.Local", "txtPort=3128", "txtPassword=secret", "txtDeviceName=MyPhone", "txtDeviceWidth=400", "txtDeviceHeight=800", "txtDevicePixel=2", "txtDeviceAgent=MyAgent" })
                    program.Get("Type/ISettingsView/" + field.Replace("=", "?input="));
                foreach (var control in new[] { "rdProxy", "chkCheckForUpdates", "chkDisableCommunication", "chkUseVMProxy", "btnAddDevice" })
                    program.Get("Click/ISettingsView/" + control);
            }

            var settings = SerializerHelper.Deserialize<Settings>(File.ReadAllBytes(Path.Combine(dataHome, "RalmeNex", "Settings.dat")));
            Assert.IsTrue(settings.manualProxyConfiguration);
            Assert.AreEqual("proxy.local", settings.proxyAddress);
            Assert.AreEqual(3128, settings.proxyPort);
            Assert.IsFalse(settings.automaticUpdateCheck, "an unticked update check is kept");
            Assert.IsTrue(settings.disableCommunication);
            Assert.IsTrue(settings.useVMProxy);
            CollectionAssert.Contains(settings.resolutions, "800x600");

            // Licensed this time, so the browser lists are filled.
            using (var program = ProgramHelper.Start("", "Enterprise", dataHome: dataHome))
            {
                Assert.AreEqual(200, program.Status("AssertProperty/ISettingsView/txtAddress/Text/proxy.local"), program.Output);
                Assert.AreEqual(200, program.Status("AssertProperty/ISettingsView/chkCheckForUpdates/Checked/false"));

                program.Get("Select/resolution/IResolutionSelectionView/ResolutionSelect/800x600");
                Assert.AreEqual(200, program.Status("AssertProperty/ILiveTestView/IResolutionSelectionView/ResolutionSelect/SelectedKey/800x600"));
                program.Get("Select/IBrowserSelectionView/BrowserBox/MYPHONE");
                Assert.AreEqual(200, program.Status("AssertProperty/ILiveTestView/IBrowserSelectionView/BrowserBox/SelectedKey/MYPHONE"), "the custom device is a browser");
            }
        }

        [Test]
        public void DownloadAllBrowsers_FromALocalUrl_CancelStopsTheRunningDownload()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ralmenex-catalogue-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var site = new LocalSite(new Dictionary<string, string>()))
            {
                // A package the site does not have, an empty zip archive, then a package that is
                // still coming when the user cancels.
                site.Files["/one.zip"] = new byte[] { 0x50, 0x4B, 5, 6, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
                site.Files["/two.zip"] = new byte[2 * 1024 * 1024];
                site.SlowFiles.Add("/two.zip");

                // This run's catalogue (read from the working folder): this system's browsers come from the site.
                var catalogue = JObject.Parse(File.ReadAllText(Path.Combine(ProgramHelper.ProgramFolder, "devices_new.json")));
                var browsers = catalogue["configurations"].Where(o => (bool?)o["supportsLinux"] == true).ToList();
                for (int i = 0; i < browsers.Count; i++)
                    browsers[i]["downloadUrl_linux"] = site.Url + (i == 0 ? "missing.zip" : i == 1 ? "one.zip" : i == 2 ? "two.zip" : "more.zip");
                File.WriteAllText(Path.Combine(folder, "devices_new.json"), catalogue.ToString());

                using (var program = ProgramHelper.Start("", "Enterprise", workingDirectory: folder))
                {
                    string packages = Path.Combine(program.DataHome, "RalmeNex", "browsers");
                    program.Get("Click/INavigationView/Settings");
                    Assert.IsTrue(program.WaitForProperty("ISettingsView/Visible", "true"), program.Output);
                    program.Get("Click/ISettingsView/btnDownloadAllBrowsers");
                    Assert.IsTrue(program.WaitFor(() => site.RequestCount("/two.zip") == 1, 30), program.Output);
                    Assert.IsTrue(program.WaitForProperty("INavigationView/Live/Enabled", "false"), "the rest of the UI waits");
                    Assert.IsTrue(program.WaitFor(() => Directory.Exists(Path.Combine(packages, (string)browsers[1]["browser"])), 15), "the browser after the failed one is in place");

                    program.Get("Click/ISettingsView/btnDownloadAllBrowsers");
                    Assert.IsTrue(program.WaitForProperty("INavigationView/Live/Enabled", "true"), "cancel gives the UI back");
                    Assert.IsTrue(program.WaitFor(() => !Directory.EnumerateFiles(packages, "two.zip*").Any(), 15), "the canceled download leaves nothing");
                    Assert.AreEqual(200, program.Status("AssertProperty/ISettingsView/btnDownloadAllBrowsers/Text/" + Uri.EscapeDataString(Resources.Texte.Download_All_Browsers)));
                    System.Threading.Thread.Sleep(2000);
                    Assert.AreEqual(0, site.RequestCount("/more.zip"), "no further download starts");
                }
            }
            Directory.Delete(folder, true);
        }

        [Test]
        public void UnhandledException_ShowsTheReport_WithDetailsAndLog()
        {
            var view = new Mock<IUnhandeledExceptionView>();
            view.SetupGet(o => o.WhatAreYouDoing).Returns("Saving the settings");
            var details = new Mock<IExceptionDetailsView>();
            string shown = null;
            details.SetupSet(o => o.Message = It.IsAny<string>()).Callback<string>(m => shown = m);
            var controller = new UnhandeledExceptionController();
            controller.SetViews(view.Object, details.Object);
            controller.NewLogEntry(new[] { new LoggingEvent(new LoggingEventData { Message = "last step before the error", TimeStampUtc = DateTime.UtcNow, LoggerName = "Test", Level = Level.Info }) });
            ExceptionOccured reported = null;
            EventHandler<BusEventArgs<ExceptionOccured>> statistics = (s, e) => reported = e.Message;
            Bus<ExceptionOccured>.Instance.MessageRecieved += statistics;
            // The handler the controller hooked into the application domain, called as the runtime does.
            var handler = (UnhandledExceptionEventHandler)Delegate.CreateDelegate(typeof(UnhandledExceptionEventHandler), controller, "Application_Exception");
            try
            {
                try { throw new InvalidOperationException("forced"); }
                catch (InvalidOperationException e) { handler(AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(e, true)); }

                view.Verify(o => o.ShowAsDialog());
                Assert.IsNotNull(reported, "the statistics hear of it");
                Assert.AreEqual(GetType().FullName, reported.ClassName);
                StringAssert.Contains("last step before the error", reported.Log);
                StringAssert.Contains("Message: forced", reported.StackTrace);

                view.Raise(o => o.OnShowDetails += null, EventArgs.Empty);
                details.Verify(o => o.ShowAsDialog());
                StringAssert.Contains("Saving the settings", shown);
                StringAssert.Contains("InvalidOperationException", shown);
            }
            finally
            {
                AppDomain.CurrentDomain.UnhandledException -= handler;
                Bus<ExceptionOccured>.Instance.MessageRecieved -= statistics;
            }
        }
    }
}
