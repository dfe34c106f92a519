using System;


namespace RalmeNex.Views
{
    /// <summary>
    /// Shown while a screenshot runs in the background.
    /// </summary>
    public interface IBackgroundProcessView : IView
    {
        /// <summary>
        /// User clicked on stop or screenshot was not requested by him
        /// </summary>
        event EventHandler ForegroundRequested;
        /// <summary>
        /// Update the status for the current screenshot
        /// </summary>
        /// <param name="message">the message to show</param>
        /// <param name="percent">the percent of progress</param>
        void SetStatus(string message, int percent);
    }
}
