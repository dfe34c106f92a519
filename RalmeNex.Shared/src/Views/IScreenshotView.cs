using RalmeNex.CustomEventArgs;
using RalmeNex.Enums;
using RalmeNex.Models;
using System;
using System.Collections.Generic;

namespace RalmeNex.Views
{
    /// <summary>
    /// Represents a view used to generate screenshots and compare them
    /// </summary>
    public interface IScreenshotView : IView
    {
        /// <summary>
        /// Gets or sets the url to be used to generate the screenshots
        /// </summary>
        String Url { get; set; }

        /// <summary>
        /// Gets wether fullpage screenshots should be generated
        /// </summary>
        bool TakeFullPageScreenshots { get; }

        /// <summary>
        /// Gets the delay in miliseconds to wait before the screenshot is taken
        /// </summary>
        int DelayMS { get; }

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
        /// Raised when the screenshot generation should be started
        /// </summary>
        event EventHandler GenerateScreenshots;

        /// <summary>
        /// When visibilty on top is needed
        /// </summary>
        event EventHandler RequestVisiblity;

        /// <summary>
        /// Gets the browser selection view
        /// </summary>
        /// <returns>an instance of <see cref="IBrowserSelectionListView"/></returns>
        IBrowserSelectionListView GetBrowserSelectionListView();

        /// <summary>
        /// Gets the script selction view
        /// </summary>
        /// <returns>an instance of <see cref="IScriptSelectionView"/></returns>
        IScriptSelectionView GetScriptSelectionView();

        /// <summary>
        /// Gets the resolution view
        /// </summary>
        IResolutionSelectionView ResolutionSelectionView { get; }

        /// <summary>
        /// Gets the explain view
        /// </summary>
        /// <returns>an instance of <see cref="IExplainView"/></returns>
        IExplainView GetExplainView();

        /// <summary>
        /// Updates the recent screenshot tests with the latest given tests
        /// </summary>
        /// <param name="tests">the latest tests</param>
        /// <param name="mobileAllowed">If mobile devices are allowed to be used</param>
        void UpdateRecentScreenshotTests(IList<ScreenshotTestModel> tests, bool mobileAllowed);
    }
}
