/*
 * Drives the application through its licence registration screen and checks, by polling remote UI
 * properties, which navigation entries are enabled before and after a key is entered. Each test
 * starts from a launch made after the licence and configuration files are deleted, so the tests
 * expect the registration view, with every navigation entry except Settings disabled. A test then
 * types a key from LicencesHelper into txtTrialKey, clicks btnStart, and asserts the views and
 * navigation state that follow. Some tests also click entries and expect a message box. TearDown
 * closes the application after every test, and one test restarts it partway through to check that
 * an expired trial is still shown after a relaunch.
 */
using System;
using NUnit.Framework;
using System.Security.Cryptography;
using OpenQA.Selenium;

using RalmeNex.UI.Tests.Helpers;

namespace RalmeNex.UI.Tests
{
    /// <summary>
    /// The fixture holds no fields. All state lives in the application under test and in the files
    /// on disk that SetUp removes, so tests share nothing in memory and depend only on the fresh
    /// launch each one receives.
    /// </summary>
    [TestFixture]
    public class _LicencingTests
    {
        /// <summary>
        /// Runs before each test. The order matters: deleting the files before launching means the
        /// application cannot read a licence left by an earlier test and skip the registration view
        /// that every test waits for at its start.
        /// </summary>
        [SetUp]
        public void Setup()
        {
            // Both the licence file and the configuration files are deleted, so no registration or
            // setting from a previous test carries over. This also removes whatever _TrialExpired
            // left on disk before the next test runs.
            CleanupHelper.DeleteLicenceFile();
            CleanupHelper.DeleteConfigurationFiles();

            // Launched only after the cleanup, so the application starts with no licence on disk.
            ApplicationHelper.LaunchApplication("");
        }

        /// <summary>
        /// Runs after each test, whether it passed or failed, so a failed assertion does not leave
        /// the application running when the next SetUp deletes files and launches again.
        /// </summary>
        [TearDown()]
        public void TearDown()
        {
            ApplicationHelper.Close();
        }

        /// <summary>
        /// Covers the trial path. Submitting without typing and submitting a refused key each
        /// produce a message box. Only the valid trial key closes the registration view, opens the
        /// welcome view and enables every navigation entry.
        /// </summary>
        [Test]
        public void _RegisterTrial()
        {
            // Unlike the other tests, this one first waits for IMainView to be visible rather than
            // IRegisterTrialView. Each WaitForProperty result is asserted, so a false return
            // within TestSettingsHelper.TimeoutSec fails the test at that line.
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // This overload names a control inside the view (here Live) before the property name.
            // Across the seven checks, only Settings is expected to be enabled while no licence is
            // present.
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));

            // Nothing has been typed yet, so this click submits the field as it is after launch,
            // and a message box is expected. The clear comes before the click so the following
            // wait is paired with this click; without it, a box from an earlier step could satisfy
            // the check.
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("IRegisterTrialView", "btnStart");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            // This key is expected to be refused: the test requires another message box after
            // clicking. The registration view must stay usable afterwards for the next Type call.
            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", "12345-12345-12345-12345-12345123456");
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("IRegisterTrialView", "btnStart");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            // The valid key comes from LicencesHelper rather than a literal. No message box is
            // cleared or awaited here; success is judged only by the views that follow.
            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", LicencesHelper.GetValidTrialKey());
            RemoteHelper.Click("IRegisterTrialView", "btnStart");
            
            // The registration view must hide and the welcome view must appear before the
            // navigation checks run.
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("IWelcomeView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // All seven entries must now report enabled. Settings is the one entry the tests
            // expect to be enabled in every state.
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }
        
        /// <summary>
        /// Checks the key from GetManualKey. After registration all entries report enabled, yet
        /// clicking Selenium or TestManager is expected to raise a message box. So the Enabled
        /// property alone does not show what this licence allows.
        /// </summary>
        [Test]
        public void _RegisterManualVersion()
        {
            // From this test on, each test begins by waiting for the registration view itself,
            // which is the state SetUp's file deletion is expected to produce.
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));

            // Cleared before typing. No box is awaited until the Selenium click further down, so
            // this clear is what ties that later wait to the Selenium click.
            RemoteHelper.ClearMessageBox();

            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", LicencesHelper.GetManualKey());
            RemoteHelper.Click("IRegisterTrialView", "btnStart");

            // Only the registration view hiding is checked here; unlike the trial test, no welcome
            // or main view is required before the navigation checks.
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));

            // Clicking an enabled entry still produces a message box for this licence. The test
            // treats that box as the expected outcome, not as a failure.
            RemoteHelper.Click("INavigationView", "Selenium");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            // A second clear is needed before the TestManager click; otherwise the box from the
            // Selenium click could satisfy the next wait.
            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("INavigationView", "TestManager");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Checks the key from GetValidServerKey. After registration the main view and the Selenium
        /// view are shown. Clicking Live, Compare, Screenshots or Analytics each raises a message
        /// box, although every entry reports enabled.
        /// </summary>
        [Test]
        public void _RegisterServerVersion()
        {
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            // Cleared before the key is submitted, so the message box expected after the Live
            // click is the first one seen after this point.
            RemoteHelper.ClearMessageBox();

            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", LicencesHelper.GetValidServerKey());
            RemoteHelper.Click("IRegisterTrialView", "btnStart");

            // Three views are checked in order: the registration view hides, the main view shows,
            // and the Selenium view shows without any click on the Selenium entry.
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("IMainView", "Visible", "true", TestSettingsHelper.TimeoutSec));
            // The Selenium view opening by itself is part of the expected outcome for this key.
            // The other valid-licence tests do not check which view opens after registration.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ISeleniumView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));

            // Each of the four entries is clicked in turn, with a clear between clicks. Adding
            // another entry here needs the same clear, click and wait sequence.
            RemoteHelper.Click("INavigationView", "Live");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("INavigationView", "Compare");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("INavigationView", "Screenshots");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            RemoteHelper.ClearMessageBox();
            RemoteHelper.Click("INavigationView", "Analytics");
            Assert.IsTrue(RemoteHelper.WaitForMessageBox(TestSettingsHelper.TimeoutSec));

            // The last box is cleared before the test ends, so no dialog is left open when
            // TearDown closes the application.
            RemoteHelper.ClearMessageBox();
        }

        /// <summary>
        /// Professional licence. The only expected effects are the registration view hiding and all
        /// seven entries becoming enabled; nothing after that is checked.
        /// </summary>
        [Test]
        public void _RegisterValidProfessionalLicence()
        {
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));

            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", LicencesHelper.GetValidProfessionalLicence());
            RemoteHelper.Click("IRegisterTrialView", "btnStart");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Same steps and checks as the professional test. The two differ only in which
        /// LicencesHelper method supplies the key.
        /// </summary>
        [Test]
        public void RegisterValidStudioLicence()
        {
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            
            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", LicencesHelper.GetValidStudioLicence());
            RemoteHelper.Click("IRegisterTrialView", "btnStart");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "false", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Same before-and-after checks for the multi-browser professional key. No entries are
        /// clicked, so any feature limits of this licence are not covered.
        /// </summary>
        [Test]
        public void RegisterValidMultiBrowserProfessionalLicence()
        {
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            
            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", LicencesHelper.GetValidMultiBrowserProfessionalLicence());
            RemoteHelper.Click("IRegisterTrialView", "btnStart");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "false", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// Same pattern for the multi-browser standard key. Only the enabled state of the entries
        /// is compared, so any key that hides the registration view and enables all seven entries
        /// passes.
        /// </summary>
        [Test]
        public void RegisterValidMultiBrowserStandardLicence()
        {
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            
            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", LicencesHelper.GetValidMultiBrowserStandardLicence());
            RemoteHelper.Click("IRegisterTrialView", "btnStart");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "false", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// The key from GetValidOfflineLicence is expected to give the same result as the other
        /// valid licences: the registration view hides and all seven entries are enabled.
        /// </summary>
        [Test]
        public void _RegisterValidOfflineLicence()
        {
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            
            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", LicencesHelper.GetValidOfflineLicence());
            RemoteHelper.Click("IRegisterTrialView", "btnStart");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "false", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// The registration view accepts an expired subscription key and hides, but the application
        /// then shows ILicenseNotValidView. The navigation returns to the locked state, with only
        /// Settings enabled.
        /// </summary>
        [Test]
        public void _RegisterExpiredSubscription()
        {
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            
            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", LicencesHelper.GetExpiredKey());
            RemoteHelper.Click("IRegisterTrialView", "btnStart");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "false", TestSettingsHelper.TimeoutSec));
            // The refusal shows as this view, not as a message box, so this test uses neither
            // ClearMessageBox nor WaitForMessageBox.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ILicenseNotValidView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // These are the same seven checks made before registration, now expecting the
            // unlicensed state to remain after the key is refused.
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
        }

        /// <summary>
        /// An expired trial key leads to ITrialExpiredView. The test then restarts the application
        /// and expects that view again, which shows the expired state is kept across launches.
        /// </summary>
        [Test]
        public void _TrialExpired()
        {
            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Live", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Compare", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Screenshots", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Analytics", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "TestManager", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Selenium", "Enabled", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("INavigationView", "Settings", "Enabled", "true", TestSettingsHelper.TimeoutSec));
            
            // Submitted like any other key. The expected result is ITrialExpiredView, a different
            // view from the ILicenseNotValidView shown for an expired subscription.
            RemoteHelper.Type("IRegisterTrialView", "txtTrialKey", LicencesHelper.GetExpiredTrialKey());
            RemoteHelper.Click("IRegisterTrialView", "btnStart");

            Assert.IsTrue(RemoteHelper.WaitForProperty("IRegisterTrialView", "Visible", "false", TestSettingsHelper.TimeoutSec));
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITrialExpiredView", "Visible", "true", TestSettingsHelper.TimeoutSec));

            // Restarting here does not run SetUp, so nothing this run left on disk is deleted. The
            // relaunch therefore starts from whatever the first instance stored.
            ApplicationHelper.Close();
            ApplicationHelper.LaunchApplication("");

            // After the relaunch the test does not wait for the registration view; the expired
            // view is expected to appear directly. TearDown then closes this second instance.
            Assert.IsTrue(RemoteHelper.WaitForProperty("ITrialExpiredView", "Visible", "true", TestSettingsHelper.TimeoutSec));
        }
    }
}
