using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using System;


namespace RalmeNex.Views
{
    /// <summary>
    /// Runs a test suite against the selected browsers and marks the results.
    /// </summary>
    public interface ITestRunView : IView
    {
        event EventHandler RequestVisiblity;
        /// <summary>
        /// Raised when the user wants to create a new test run
        /// </summary>
        event EventHandler RunRequested;

        /// <summary>
        /// Raise when the user wants to cancel this running test suite
        /// </summary>
        event EventHandler CancelRequested;

        /// <summary>
        /// Raised if a test case has been selected
        /// </summary>
        event EventHandler<TestCaseEventArgs> TestCaseSelected;
        /// <summary>
        /// Shows the suite, with the given test case selected.
        /// </summary>
        void DisplayTestSuite(TestSuite suite, TestCase test);
        void UpdateStatus(string status, bool canClose);
        /// <summary>
        /// Marks a test case as passed or failed for one browser.
        /// </summary>
        void MarkTestCase(string browser, TestCase test, bool hasFailed);
        void MarkBrowser(string browser, bool hasFailed);
        void ShowTestCaseDetails(string message);
        /// <summary>
        /// Raised in the view when the whole run ends.
        /// </summary>
        void TestRunFinished(bool success);

        /// <summary>
        /// Gets the browser selection view
        /// </summary>
        IBrowserSelectionListView GetBrowserSelectionListView();
        /// <summary>
        /// Screen scaling factor, used for the recording size.
        /// </summary>
        double GetScalingFactor();

        /// <summary>
        /// Gets or sets. If True, record the browser screen during test execution. (default false)
        /// </summary>
        bool RecordScreen { get; set; }

        /// <summary>
        /// Gets or sets the directory in which recordings should be saved
        /// </summary>
        String RecordScreenDirectory { get; set; }

        /// <summary>
        /// Shows a information, that the test was started automatically
        /// </summary>
        void StartedAutomatically();
    }
}
