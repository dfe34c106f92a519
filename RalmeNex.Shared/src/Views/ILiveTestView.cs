using RalmeNex.CustomEventArgs;
using RalmeNex.Models;
using System;
using System.Collections.Generic;

namespace RalmeNex.Views
{
    /// <summary>
    /// Represents a view used to launch tests of a website in a live environment
    /// </summary>
    public interface ILiveTestView : IView
    {
        /// <summary>
        /// URL opened in the live test.
        /// </summary>
        String URL { get; set; }

        /// <summary>
        /// Identifier of the selected browser.
        /// </summary>
        String Browser { get; }
        /// <summary>
        /// Display name of the selected browser.
        /// </summary>
        String BrowserName { get; }

        /// <summary>
        /// Raised when the test should be started (via the bigButton)
        /// </summary>
        event EventHandler TestStarted;

        /// <summary>
        /// Gets the explain view for the live tests
        /// </summary>
        /// <returns>an instance of <see cref="IExplainView"/></returns>
        IExplainView GetExplainView();

        /// <summary>
        /// Raised when a test should be restarted via the recent list
        /// </summary>
        event EventHandler<LiveTestEventArgs> TestRestarted;

        /// <summary>
        /// Raised when the test should be closed
        /// </summary>
        event EventHandler<LiveTestEventArgs> CloseTest;

        /// <summary>
        /// When visibilty on top is needed
        /// </summary>
        event EventHandler RequestVisiblity;

        /// <summary>
        /// mobileAllowed decides whether mobile entries in the recent list can be started.
        /// </summary>
        void UpdateRecentLiveTests(IList<LiveTestModel> liveTests, bool mobileAllowed);

        /// <summary>
        /// Resolutions fill the selector of each running entry.
        /// </summary>
        void UpdateRunningLiveTests(IList<LiveTestModel> liveTests, List<string> resolutions);

        /// <summary>
        /// Removes the running entry with the given id.
        /// </summary>
        void RemoveRunningLiveTest(int id);

        /// <summary>
        /// When the resolution changed
        /// </summary>
        event EventHandler<ResolutionChangedEventArgs> ResolutionChanged;

        /// <summary>
        /// Provides an instance of the browser selection view
        /// </summary>
        IBrowserSelectionView BrowserSelectionView { get; }

        /// <summary>
        /// Provides the instance of the resolution selection view
        /// </summary>
        IResolutionSelectionView ResolutionSelectionView { get; }

        /// <summary>
        /// The first running test entry, or null while none runs
        /// </summary>
        IRunningTestListEntryView RunningTestView { get; }

        /// <summary>
        /// Updates the view with the newest history entry
        /// </summary>
        /// <param name="history">the history</param>
        void UpdateHistory(History history);

        /// <summary>
        /// Focuses the browser selection input
        /// </summary>
        void FocusBrowserSelection();

        /// <summary>
        /// Focuses the URL input
        /// </summary>
        void FocusUrl();

        /// <summary>
        /// Gets the scaling factor of the screen
        /// </summary>
        /// <returns>The current scaling factor</returns>
        double GetScalingFactor();
    }
}
