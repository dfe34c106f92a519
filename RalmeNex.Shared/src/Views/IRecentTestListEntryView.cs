using System;


namespace RalmeNex.Views
{
    /// <summary>
    /// One row in the recent live tests list.
    /// </summary>
    public interface IRecentTestListEntryView : IView
    {
        String URL { get; set; }

        String Browser { get; set; }

        /// <summary>
        /// Write-only because it is only displayed.
        /// </summary>
        String BrowserName { set; }

        String Orientation { get; set; }

        int ResolutionWidth { get; set; }
        int ResolutionHeight { get; set; }

        String BrowserIconFilename { set; }

        /// <summary>
        /// Raised when the user wants to use the test again
        /// </summary>
        event EventHandler TestStarted;
    }
}
