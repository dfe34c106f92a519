using System;

namespace RalmeNex.Views
{
    /// <summary>
    /// The script selection view
    /// </summary>
    public interface IScriptSelectionView : IView
    {
        /// <summary>
        /// Raised when the user clicks the start recording button
        /// </summary>
        event EventHandler<Shared.CustomEventArgs.ScriptRecordingRequested> RecordingStartRequested;
    }
}
