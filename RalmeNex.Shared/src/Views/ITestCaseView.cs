using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using System;


namespace RalmeNex.Views
{
    /// <summary>
    /// Editor for one test case.
    /// </summary>
    public interface ITestCaseView : IView
    {
        /// <summary>
        /// Fills the editor with the given test case.
        /// </summary>
        void DisplayTestCase(TestCase testCase);

        String TestCaseName { get; }

        event EventHandler RequestVisiblity;

        /// <summary>
        /// Raised when the user requests to go back to the test suite
        /// </summary>
        event EventHandler RequestBack;

        /// <summary>
        /// Raised when the view wants to be saved
        /// </summary>
        event EventHandler RequestSave;

        /// <summary>
        /// raised when the user wants to add a new step
        /// </summary>
        event EventHandler RequestStepAdd;

        /// <summary>
        /// Step events carry the affected step.
        /// </summary>
        event EventHandler<TestStepEventArgs> StepDeleteRequested;

        event EventHandler<TestStepEventArgs> StepUpRequested;

        event EventHandler<TestStepEventArgs> StepDownRequested;

        event EventHandler<TestStepEventArgs> StepEditRequested;

    }
}
