/*
 * Hosts the main window: one panel that shows a single child view at a time, with the views
 * exposed to callers through view interfaces. The constructor loads the XAML layout, creates the
 * child views, subscribes to each view's RequestVisiblity event and shows the welcome view. A view
 * that raises the event becomes the panel's content and replaces the previous one. Load and
 * Closing are relayed as OnCustomLoad and OnClose, and the placement methods let callers save and
 * restore the window's position and size.
 */
using RalmeNex.UI.Eto.Controls;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;
using System.ComponentModel;

namespace RalmeNex.UI.Eto.Forms
{
    public class MainForm : BaseForm, IMainView
    {
        #region UI Controls
        /// <summary>
        /// The constructor replaces these with new instances after the XAML load. The exceptions
        /// are navigationControl, backgroundProcessControl and MainPanel, which keep whatever the
        /// load assigned.
        /// </summary>
        public NavigationControl navigationControl { get; set; }
        public WelcomeControl welcomeControl { get; set; }
        public LiveTestControl liveTestControl { get; set; }
        public CompareControl compareControl { get; set; }
        public ResponsiveControl responsiveControl { get; set; }
        public ResponsiveResultsControl responsiveResultsControl { get; set; }
        public AnalyticsControl analyticsControl { get; set; }
        public TestSuiteControl testSuiteControl { get; set; }
        public TestCaseControl testCaseControl { get; set; }
        public TestRecorderControl testRecorderControl { get; set; }
        public TestManagerControl testManagerControl { get; set; }
        public ScreenshotControl screenshotControl { get; set; }
        public SettingsControl settingsControl { get; set; }
        public ScreenshotResultsControl screenshotResultsControl { get; set; }
        public AnalyticsResultsControl analyticsResultsControl { get; set; }
        public SeleniumControl seleniumControl { get; set; }
        public TestRunControl testRunControl { get; set; }
        public RegisterTrialControl registerTrialControl { get; set; }
        public TrialExpiredControl trialExpiredControl { get; set; }
        public UpdatesExpiredControl updatesExpiredControl { get; set; }
        public LicenseNotValidControl licenseNotValidControl { get; set; }
        public VMControl vmControl { get; set; }
        public BackgroundProcessControl backgroundProcessControl { get; set; }
        public Panel MainPanel { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// Both events are raised with the form as sender and EventArgs.Empty.
        /// </summary>
        public event EventHandler OnClose;
        public event EventHandler<EventArgs> OnCustomLoad;
        #endregion

        #region Properties
        /// <summary>
        /// Each interface property returns the field's current value. Nothing is cached, so
        /// reassigning a field changes what callers get from then on.
        /// </summary>
        public IAnalyticsView AnalyticsControl
        {
            get
            {
                return analyticsControl;
            }
        }
        public IAnalyticsResultsView AnalyticsResultsControl
        {
            get
            {
                return analyticsResultsControl;
            }
        }
        public ICompareView CompareControl
        {
            get
            {
                return compareControl;
            }
        }
        public IResponsiveView ResponsiveControl
        {
            get
            {
                return responsiveControl;
            }
        }
        public IResponsiveResultsView ResponsiveResultsControl
        {
            get
            {
                return responsiveResultsControl;
            }
        }
        public ILiveTestView LiveTestControl
        {
            get
            {
                return liveTestControl;
            }
        }
        public INavigationView NavigationControl
        {
            get
            {
                return navigationControl;
            }
        }
        public IScreenshotView ScreenshotControl
        {
            get
            {
                return screenshotControl;
            }
        }
        public IScreenshotResultsView ScreenshotResultsControl
        {
            get
            {
                return screenshotResultsControl;
            }
        }
        public ISeleniumView SeleniumControl
        {
            get
            {
                return seleniumControl;
            }
        }
        public ISettingsView SettingsControl
        {
            get
            {
                return settingsControl;
            }
        }
        public IWelcomeView WelcomeControl
        {
            get
            {
                return welcomeControl;
            }
        }
        public ITestManagerView TestManagerControl
        {
            get
            {
                return testManagerControl;
            }
        }
        public ITestCaseView TestCaseControl
        {
            get
            {
                return testCaseControl;
            }
        }
        public ITestSuiteView TestSuiteControl
        {
            get
            {
                return testSuiteControl;
            }
        }
        public ITestRecorderView TestRecorderControl
        {
            get
            {
                return testRecorderControl;
            }
        }
        public ITestRunView TestRunControl
        {
            get
            {
                return testRunControl;
            }
        }
        public IRegisterTrialView RegisterTrialControl
        {
            get
            {
                return registerTrialControl;
            }
        }
        public ITrialExpiredView TrialExpiredControl
        {
            get
            {
                return trialExpiredControl;
            }
        }
        public IUpdatesExpiredView UpdatesExpiredControl
        {
            get
            {
                return updatesExpiredControl;
            }
        }
        public ILicenseNotValidView LicenceNotValidControl
        {
            get
            {
                return licenseNotValidControl;
            }
        }
        public IVMView VMControl
        {
            get
            {
                return vmControl;
            }
        }
        public IBackgroundProcessView BackgroundProcessControl
        {
            get
            {
                return backgroundProcessControl;
            }
        }
        #endregion

        public MainForm()
        {
            // This must run first: SetMainControl at the end of the constructor needs MainPanel to
            // be set.
            XamlReader.Load<MainForm>(this);

            // Whatever the XAML load put into these properties is replaced here, so the interface
            // properties and the panel refer to these new instances.
            welcomeControl = new WelcomeControl();
            liveTestControl = new LiveTestControl();
            compareControl = new CompareControl();
            analyticsControl = new AnalyticsControl();
            testManagerControl = new TestManagerControl();
            testSuiteControl = new TestSuiteControl();
            testCaseControl = new TestCaseControl();
            screenshotControl = new ScreenshotControl();
            settingsControl = new SettingsControl();
            screenshotResultsControl = new ScreenshotResultsControl();
            analyticsResultsControl = new AnalyticsResultsControl();
            responsiveControl = new ResponsiveControl();
            responsiveResultsControl = new ResponsiveResultsControl();
            seleniumControl = new SeleniumControl();
            testRecorderControl = new TestRecorderControl();
            testRunControl = new TestRunControl();
            registerTrialControl = new RegisterTrialControl();
            trialExpiredControl = new TrialExpiredControl();
            updatesExpiredControl = new UpdatesExpiredControl();
            licenseNotValidControl = new LicenseNotValidControl();
            vmControl = new VMControl();

            // Subscription goes through the interface properties, so it must follow the
            // assignments above. Done earlier, it would attach to the previous instance, or throw
            // on null.
            WelcomeControl.RequestVisiblity += Control_RequestVisiblity;
            LiveTestControl.RequestVisiblity += Control_RequestVisiblity;
            CompareControl.RequestVisiblity += Control_RequestVisiblity;
            AnalyticsControl.RequestVisiblity += Control_RequestVisiblity;
            ScreenshotControl.RequestVisiblity += Control_RequestVisiblity;
            SettingsControl.RequestVisiblity += Control_RequestVisiblity;
            ScreenshotResultsControl.RequestVisiblity += Control_RequestVisiblity;
            ResponsiveControl.RequestVisiblity += Control_RequestVisiblity;
            ResponsiveResultsControl.RequestVisiblity += Control_RequestVisiblity;
            AnalyticsResultsControl.RequestVisiblity += Control_RequestVisiblity;
            SeleniumControl.RequestVisiblity += Control_RequestVisiblity;
            TestManagerControl.RequestVisiblity += Control_RequestVisiblity;
            TestCaseControl.RequestVisiblity += Control_RequestVisiblity;
            TestSuiteControl.RequestVisiblity += Control_RequestVisiblity;
            TestRecorderControl.RequestVisiblity += Control_RequestVisiblity;
            TestRunControl.RequestVisiblity += Control_RequestVisiblity;
            RegisterTrialControl.RequestVisiblity += Control_RequestVisiblity;
            TrialExpiredControl.RequestVisiblity += Control_RequestVisiblity;
            UpdatesExpiredControl.RequestVisiblity += Control_RequestVisiblity;
            LicenceNotValidControl.RequestVisiblity += Control_RequestVisiblity;
            VMControl.RequestVisiblity += Control_RequestVisiblity;

            // The welcome view stays in the panel until some child view requests visibility.
            SetMainControl(welcomeControl);
        }

        /// <summary>
        /// The sender must be the view's own Control, since it becomes the panel content. A sender
        /// of any other type makes the cast throw.
        /// </summary>
        private void Control_RequestVisiblity(object sender, EventArgs e)
        {
            SetMainControl((Control)sender);
        }

        /// <summary>
        /// Setting Content replaces the whole panel content, so only the most recent requesting
        /// view is visible.
        /// </summary>
        private void SetMainControl(Control control)
        {
            MainPanel.Content = control;
        }

        /// <summary>
        /// Relays the window's load to OnCustomLoad. With no subscriber nothing happens.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            OnCustomLoad?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handlers get EventArgs.Empty instead of the CancelEventArgs, so they cannot cancel the
        /// close.
        /// </summary>
        private void MainForm_Closing(object sender, CancelEventArgs e)
        {
            OnClose?.Invoke(this, EventArgs.Empty);
        }

        public void SetTitle(string title)
        {
            Title = title;
        }

        /// <summary>
        /// An InvalidOperationException from setting Visible is swallowed, and the caller is not
        /// told.
        /// </summary>
        public void SetVisibility(bool visible)
        {
            try {
                Visible = visible;
            }
            catch (InvalidOperationException) { }
        }
        /// <summary>
        /// The point is built with top as X and left as Y, and it is applied only if it falls
        /// inside some screen's bounds; otherwise the window keeps its current location. For
        /// example, a placement saved at 1900,100 on a screen that is no longer attached matches no
        /// bounds, so only the size is applied. Size is set in every case.
        /// </summary>
        public void SetWindowPlacement(int top, int left, int width, int height)
        {
            Point p = new Point(top, left);

            foreach (Screen s in Screen.Screens)
            {
                if (s.Bounds.Contains(p))
                {
                    Location = p;
                    break;
                }
            }

            Size = new Size(width, height);
        }

        /// <summary>
        /// Reads Location and Size in two separate Invoke calls on the UI thread. It returns X as
        /// top and Y as left, the same pairing SetWindowPlacement uses, so feeding its output back
        /// in restores the same point.
        /// </summary>
        public void GetWindowPlacement(out int top, out int left, out int width, out int height)
        {
            Point p = Application.Instance.Invoke(() =>
            {
               return Location;
            });
            top = p.X;
            left = p.Y;

            Size s = Application.Instance.Invoke(() =>
            {
               return Size;
            });
            width = s.Width;
            height = s.Height;
        }
    }
}
