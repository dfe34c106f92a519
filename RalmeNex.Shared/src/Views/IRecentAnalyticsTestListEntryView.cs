using System;


namespace RalmeNex.Views
{
    /// <summary>
    /// One row in the recent analytics tests list.
    /// </summary>
    public interface IRecentAnalyticsTestListEntryView : IView
    {
        String URL { get; set; }
        String[] Browsers { get; set; }

        /// <summary>
        /// Raised when the user wants to use the test again
        /// </summary>
        event EventHandler TestStarted;
    }
}
