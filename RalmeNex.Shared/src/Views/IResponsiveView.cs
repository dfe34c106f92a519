using RalmeNex.CustomEventArgs;
using RalmeNex.Models;
using RalmeNex.Shared.Models;
using System;
using System.Collections.Generic;

namespace RalmeNex.Views
{
    /// <summary>
    /// Start screen of a responsive test.
    /// </summary>
    public interface IResponsiveView : IView
    {
        String Url { get; set; }

        /// <summary>
        /// Updates the view with the newest history entry.
        /// </summary>
        void UpdateHistory(History history);
        void FocusUrl();

        /// <summary>
        /// Raised with the URL and chosen browsers to start a test.
        /// </summary>
        event EventHandler<ResponsiveTestEventArgs> GenerateScreenshots;

        /// <summary>
        /// Visibility on top is requested
        /// </summary>
        event EventHandler RequestVisiblity;

        /// <summary>
        /// Shows the available options of browsers.
        /// </summary>
        /// <param name="browsers">the browsers</param>
        void SetBrowserOptions(List<ResponsiveTestBrowser> browsers);

        /// <summary>
        /// Gets the new explain view
        /// </summary>
        IExplainView GetExplainView();

        /// <summary>
        /// Updates the view
        /// </summary>
        /// <param name="tests">the latest responsive tests</param>
        void UpdateRecentResponsiveTests(IList<ResponsiveTestModel> tests);
    }
}
