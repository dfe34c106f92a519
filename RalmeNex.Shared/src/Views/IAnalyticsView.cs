using RalmeNex.CustomEventArgs;
using RalmeNex.Models;
using System;
using System.Collections.Generic;

namespace RalmeNex.Views
{
    /// <summary>
    /// Represents a view used to analyze a website
    /// </summary>
    public interface IAnalyticsView : IView
    {
        /// <summary>
        /// The url to analyze
        /// </summary>
        String Url { get; set; }

        /// <summary>
        /// Updates the view with the newest history entry
        /// </summary>
        /// <param name="history">the history</param>
        void UpdateHistory(History history);

        /// <summary>
        /// Focuses the URL input
        /// </summary>
        void FocusUrl();

        /// <summary>
        /// Raised when the generation is started
        /// </summary>
        event EventHandler<AnalyticsTestEventArgs> GenerateAnalytics;

        /// <summary>
        /// Visibility on top is requested
        /// </summary>
        event EventHandler RequestVisiblity;

        /// <summary>
        /// Provides access to the browser selection
        /// </summary>
        /// <returns>an instance of the <see cref="IBrowserSelectionListView"/></returns>
        IBrowserSelectionListView GetBrowserSelectionListView();

        /// <summary>
        /// Gets the explain view of the screenshots
        /// </summary>
        /// <returns>an isntance of <see cref="IExplainView"/></returns>
        IExplainView GetExplainView();

        /// <summary>
        /// Populates the recent tests with the latest tests
        /// </summary>
        /// <param name="tests">the latest tests</param>
        void UpdateRecentAnalyticsTests(IList<AnalyticsTestModel> tests);
    }
}
