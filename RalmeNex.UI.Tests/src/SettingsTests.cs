/*
 * UI tests for the settings page. Each one starts after the configuration files are deleted,
 * closes the application in TearDown, launches it with no arguments, waits for the main view and
 * opens Settings. Results are checked through message boxes and view visibility, or, in the proxy
 * test, by closing the application and reading the stored values back through SettingsHelper and
 * ProxyHelper.
 */
using RalmeNex.Helpers;
using RalmeNex.UI.Tests.Helpers;
using NUnit.Framework;
using System;
using System.IO;

namespace RalmeNex.UI.Tests
{
    [TestFixture]
    public class SettingsTests
    {
        [SetUp]
        public void Setup()
        {
            CleanupHelper.DeleteConfigurationFiles();
        }

        [TearDown]
        public void TearDown()
        {
            ApplicationHelper.Close();
        }
        
        [Test]
        public void UpdateCheckTest()
        {
            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Settings");

            // Clearing first makes the wait succeed only on a message box raised by the update
            // check itself.
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("ISettingsView", "BtnCheckForUpdate");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));
        }

        [Test]
        public void AddResolutionTest()
        {
            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Settings");

            RemoteHelper.ClearMessageBox();
            // The first three clicks must each be rejected with a message box: both fields empty,
            // then only a width of 456, then a non-numeric height.
            RemoteHelper.Click("ISettingsView", "btnAdd");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            RemoteHelper.Type("ISettingsView", "txtWidth", "456");
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("ISettingsView", "btnAdd");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            RemoteHelper.Type("ISettingsView", "txtHeight", "hallo");
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("ISettingsView", "btnAdd");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            // The last attempt, 456 by 123, is the valid case, and no message box is expected for
            // it.
            RemoteHelper.Type("ISettingsView", "txtHeight", "123");
            RemoteHelper.Click("ISettingsView", "btnAdd");
        }
        
        [Test]
        public void EnterNewLicenceTest()
        {
            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Settings");

            RemoteHelper.Click("ISettingsView", "BtnNewLicence");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // The licence text comes from LicencesHelper; btnStart must hide the register view and
            // leave the main view visible.
            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", LicencesHelper.GetValidProfessionalLicence());
            RemoteHelper.Click("IRegisterTrialView", "btnStart");
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
        }
        
        [Test]
        public void ProxySettingsTest()
        {
            ApplicationHelper.LaunchApplication("");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            RemoteHelper.Click("INavigationView", "Settings");

            RemoteHelper.Type("ISettingsView", "txtAddress", "http://localhost");
            RemoteHelper.Type("ISettingsView", "txtPort", "8080");
            RemoteHelper.Type("ISettingsView", "txtUsername", "Username");
            RemoteHelper.Type("ISettingsView", "txtPassword", "Password");
            // rdProxy is clicked after the fields are filled, and ManualProxyConfiguration must
            // read true afterwards.
            RemoteHelper.Click("ISettingsView", "rdProxy");
            // The application is closed before the stored settings are read, so the asserts see
            // the values it left after exiting.
            ApplicationHelper.Close();

            Assert.IsTrue(SettingsHelper.ManualProxyConfiguration);
            Assert.AreEqual(SettingsHelper.ProxyAddress, "localhost");
            Assert.AreEqual(SettingsHelper.ProxyPort, 8080);
            Assert.AreEqual(SettingsHelper.ProxyUsername, "Username");
            Assert.AreEqual(SettingsHelper.ProxyPassword, "Password");

            // ProxyHelper must return the same four values that SettingsHelper reports.
            var proxy = RalmeNex.Helpers.ProxyHelper.GetCurrentProxyConfiguration();
            Assert.AreEqual(proxy.Address, "localhost");
            Assert.AreEqual(proxy.Port, 8080);
            Assert.AreEqual(proxy.Username, "Username");
            Assert.AreEqual(proxy.Password, "Password");

            // The settings file under LocalApplicationData and the application's folder is
            // deleted, so the typed proxy credentials do not stay behind after the test.
            var settingsFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + TestSettingsHelper.ApplicationName + Path.DirectorySeparatorChar + "Settings.dat";
            if (File.Exists(settingsFile))
                File.Delete(settingsFile);
        }
    }
}
