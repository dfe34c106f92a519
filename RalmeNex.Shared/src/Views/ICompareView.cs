using RalmeNex.CustomEventArgs;
using RalmeNex.Enums;
using RalmeNex.Models;
using System;
using System.Collections.Generic;

namespace RalmeNex.Views
{
    /// <summary>
    /// Represents a view used to compare two or more websites
    /// </summary>
    public interface ICompareView : IView
    {
        /// <summary>
        /// URL to compare across the selected browsers.
        /// </summary>
        String Url { get; set; }

        /// <summary>
        /// Provides access to the browser selection
        /// </summary>
        /// <returns>an instance of the <see cref="IBrowserSelectionListView"/></returns>
        IBrowserSelectionListView GetBrowserSelectionListView();

        /// <summary>
        /// Provides access to the resolution view.
        /// </summary>
        IResolutionSelectionView ResolutionSelectionView { get; }

        /// <summary>
        /// Gets the explain view for the compare view
        /// </summary>
        /// <returns>an instance of <see cref="IExplainView"/></returns>
        IExplainView GetExplainView();

        /// <summary>
        /// Populates the recent tests with the latest tests
        /// </summary>
        /// <param name="compareTests">the latest compare tests</param>
        /// <param name="mobileAllowed">If mobile devices are allowed</param>
        void UpdateRecentCompareTests(IList<CompareTestModel> compareTests, bool mobileAllowed);

        /// <summary>
        /// Updates the status of an browser that is running
        /// </summary>
        /// <param name="id">the id of the browser</param>
        /// <param name="progressTotal">the progress</param>
        /// <param name="progressCurrent">the current value</param>
        void UpdateRunningBrowser(int id, int progressTotal, int progressCurrent);

        /// <summary>
        /// Updates the status of a browser
        /// </summary>
        /// <param name="id">the id of the browser</param>
        /// <param name="status">the new status</param>
        void UpdateRunningBrowserStatus(int id, BrowserStatus status);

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
        /// Prefills the controls with the data of the given test.
        /// </summary>
        /// <param name="test">the test</param>
        void SetCompareTest(CompareTestModel test);

        /// <summary>
        /// Clears the prefilled test set through SetCompareTest.
        /// </summary>
        void RemoveCompareTest();

        /// <summary>
        /// Raised when the test should be (re)started
        /// </summary>
        event EventHandler TestStarted;

        /// <summary>
        /// Raised when the test should end (before completion!)
        /// </summary>
        event EventHandler TestEnded;

        /// <summary>
        /// Raised when a test should be restarted via the recent list
        /// </summary>
        event EventHandler<CompareTestEventArgs> TestRestarted;

        /// <summary>
        /// Visibility on top is requested
        /// </summary>
        event EventHandler RequestVisiblity;

        /// <summary>
        /// Gets the maximum width of the testable screen
        /// </summary>
        int GetScreenWidth();

        /// <summary>
        /// Gets the maximum heght of the testable screen
        /// </summary>
        int GetScreenHeight();

        /// <summary>
        /// Gets the scaling factor of the screen
        /// </summary>
        /// <returns>The current scaling factor</returns>
        double GetScalingFactor();

        /// <summary>
        /// Shows a Please wait label
        /// </summary>
        void ShowPleaseWait();
    }
}
