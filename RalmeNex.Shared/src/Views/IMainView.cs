using System;


namespace RalmeNex.Views
{
    /// <summary>
    /// Main window that owns one instance of every screen control.
    /// </summary>
    public interface IMainView : IView
    {
        /// <summary>
        /// Sets the text end of "RalmeNex - "
        /// </summary>
        /// <param name="title">the title to set</param>
        void SetTitle(String title);

        /// <summary>
        /// Closes the complete program
        /// </summary>
        void Close();

        /// <summary>
        /// Raised when the application gets closed by the user
        /// </summary>
        event EventHandler OnClose;

        /// <summary>
        /// Raised when the form is completely loaded and painted for the first time (after the splashscreen)
        /// </summary>
        event EventHandler<EventArgs> OnCustomLoad;

        /// <summary>
        /// Gets the instance of the navigation control
        /// </summary>
        INavigationView NavigationControl { get; }

        /// <summary>
        /// Gets the instance of the welcome screen control
        /// </summary>
        IWelcomeView WelcomeControl { get; }

        /// <summary>
        /// Gets the instance of the live test control
        /// </summary>
        ILiveTestView LiveTestControl { get; }

        /// <summary>
        /// Gets the instance of the compare control
        /// </summary>
        ICompareView CompareControl { get; }

        /// <summary>
        /// Gets the instance of the analyics view
        /// </summary>
        IAnalyticsView AnalyticsControl { get; }

        /// <summary>
        /// Gets the instance of the testing tool
        /// </summary>
        ITestManagerView TestManagerControl { get; }

        /// <summary>
        /// Gets the instance of the test suite view
        /// </summary>
        ITestSuiteView TestSuiteControl { get; }

        /// <summary>
        /// Gets the instance of the test case view
        /// </summary>
        ITestCaseView TestCaseControl { get; }

        /// <summary>
        /// Gets the instance of the test recorder view
        /// </summary>
        ITestRecorderView TestRecorderControl { get; }

        /// <summary>
        /// Gets the instance of the screenshot view
        /// </summary>
        IScreenshotView ScreenshotControl { get; }

        /// <summary>
        /// Gets the instance of the responsive test view
        /// </summary>
        IResponsiveView ResponsiveControl { get; }

        /// <summary>
        /// Gets the instance of the responsive test results view
        /// </summary>
        IResponsiveResultsView ResponsiveResultsControl { get; }

        /// <summary>
        /// Gets the instance of the settings view
        /// </summary>
        ISettingsView SettingsControl { get; }

        /// <summary>
        /// Gets the instance of the screenshot results view
        /// </summary>
        IScreenshotResultsView ScreenshotResultsControl { get; }

        /// <summary>
        /// Gets the instance of the analytics results view
        /// </summary>
        IAnalyticsResultsView AnalyticsResultsControl { get; }

        /// <summary>
        /// Gets the instance of the selenium control
        /// </summary>
        ISeleniumView SeleniumControl { get; }

        /// <summary>
        /// Gets the instance of the test run control
        /// </summary>
        ITestRunView TestRunControl { get; }

        /// <summary>
        /// Gets the instance of the register trial view
        /// </summary>
        IRegisterTrialView RegisterTrialControl { get; }

        /// <summary>
        /// Gets the instance of the trial expired view
        /// </summary>
        ITrialExpiredView TrialExpiredControl { get; }

        /// <summary>
        /// Gets the instance of the updates expired view
        /// </summary>
        IUpdatesExpiredView UpdatesExpiredControl { get; }

        /// <summary>
        /// Gets the instance of the licence not valid view
        /// </summary>
        ILicenseNotValidView LicenceNotValidControl { get; }

        /// <summary>
        /// Gets the instance of the VM control
        /// </summary>
        IVMView VMControl { get; }

        /// <summary>
        /// Gets the instance of the background process view
        /// </summary>
        IBackgroundProcessView BackgroundProcessControl { get; }

        /// <summary>
        /// Sets placement of the window
        /// </summary>
        void SetWindowPlacement(int top, int left, int width, int height);

        /// <summary>
        /// Gets the placement of the window
        /// </summary>
        void GetWindowPlacement(out int top, out int left, out int width, out int height);
    }
}
