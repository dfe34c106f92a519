using RalmeNex.Shared.CustomEventArgs;
using System;


namespace RalmeNex.Views
{
    /// <summary>
    /// Entry screen of the test manager.
    /// </summary>
    public interface ITestManagerView : IView
    {
        /// <summary>
        /// Visibiilty on top is requested
        /// </summary>
        event EventHandler RequestVisiblity;

        /// <summary>
        /// Raised when the user wants to open a test suite
        /// </summary>
        event EventHandler<TestSuiteEventArgs> OpenTestSuite;

        /// <summary>
        /// Raised when the user wants to create a new test suite
        /// </summary>
        event EventHandler CreateNewTestSuite;

        /// <summary>
        /// Enables or disables the whole screen.
        /// </summary>
        void SetEnabled(bool enabled);
    }
}
