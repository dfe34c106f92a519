using System;


namespace RalmeNex.Views
{
    /// <summary>
    /// One row in the recent compare tests list.
    /// </summary>
    public interface IRecentCompareTestListEntryView : IView
    {
        String URL { get; set; }
        String[] Browsers { get; set; }

        int ResolutionWidth { get; set; }
        int ResolutionHeight { get; set; }
        String Orientation { get; set; }

        /// <summary>
        /// Raised when the user wants to use the test again
        /// </summary>
        event EventHandler TestStarted;
    }
}
