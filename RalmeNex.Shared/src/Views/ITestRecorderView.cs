using RalmeNex.Enums;
using RalmeNex.Models;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using System;


namespace RalmeNex.Views
{
    /// <summary>
    /// Screen that records test steps from a browser session.
    /// </summary>
    public interface ITestRecorderView : IView
    {
        event EventHandler RequestVisiblity;

        /// <summary>
        /// Gets the Testname
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Gets the StartUrl
        /// </summary>
        String StartUrl { get; }

        /// <summary>
        /// Raised when the user wants to start the test recording
        /// </summary>
        event EventHandler StartRecordingRequested;

        /// <summary>
        /// Raised when the user wants to stop the test recording
        /// </summary>
        event EventHandler StopRequested;

        /// <summary>
        /// Raised when the user wants to delete one or more steps
        /// </summary>
        event EventHandler<TestStepEventArgs> StepDeleteRequested;

        /// <summary>
        /// Sets the status of the browser
        /// </summary>
        /// <param name="status">the status to set</param>
        void ToggleBrowserStatus(BrowserStatus status);

        /// <summary>
        /// Toggles the recording process
        /// </summary>
        /// <param name="isRecording">true if recording is started</param>
        void ToggleRecording(bool isRecording);

        /// <summary>
        /// Adds a step to the list
        /// </summary>
        /// <param name="step">The step</param>
        void AddStep(TestStep step);

        /// <summary>
        /// Updates the test step
        /// </summary>
        /// <param name="step">the step to update</param>
        void UpdateLastStep(TestStep step);

        /// <summary>
        /// Clears the view
        /// </summary>
        void Clear();

        /// <summary>
        /// Updates the view with the newest history entry
        /// </summary>
        /// <param name="history">the history</param>
        void UpdateHistory(History history);

        /// <summary>
        /// Provides an explain view
        /// </summary>
        IExplainView GetExplainView();
    }
}
