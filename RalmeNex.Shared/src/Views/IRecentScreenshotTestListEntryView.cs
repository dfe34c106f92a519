using RalmeNex.Devices;
using System;
using System.Collections.Generic;


namespace RalmeNex.Views
{
    /// <summary>
    /// One row in the recent screenshot tests list; the fields match ScreenshotTestEventArgs.
    /// </summary>
    public interface IRecentScreenshotTestListEntryView : IView
    {
        String URL { get; set; }
        IList<BrowserConfiguration> Browser { get; set; }

        int ResolutionWidth { get; set; }
        int ResolutionHeight { get; set; }
        bool FullPageScreenshot { get; set; }
        int DelayMS { get; set; }

        /// <summary>
        /// Raised when the user wants to use the test again
        /// </summary>
        event EventHandler TestStarted;
    }
}
