using RalmeNex.Shared.CustomEventArgs;
using System;


namespace RalmeNex.Views
{
    /// <summary>
    /// Dialog that asks for a test name and URL before recording starts.
    /// </summary>
    public interface IScriptCreationView
    {
        /// <summary>
        /// Shows the view as modal dialog
        /// </summary>
        void ShowModal();

        /// <summary>
        /// The test url
        /// </summary>
        String TestUrl { get; }
        /// <summary>
        /// Name under which the recorded test is saved.
        /// </summary>
        String TestName { get; }

        /// <summary>
        /// Raised with the recording request when the user confirms.
        /// </summary>
        event EventHandler<ScriptRecordingRequested> StartRecording;
    }
}
