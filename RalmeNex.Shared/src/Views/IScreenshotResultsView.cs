using RalmeNex.CustomEventArgs;
using System;
using System.Collections.Generic;

namespace RalmeNex.Views
{
    /// <summary>
    /// Represents a view containing the resulting screenshots of comparisons made
    /// </summary>
    public interface IScreenshotResultsView : IView
    {
        /// <summary>
        /// Sets the max value of the progress bar
        /// </summary>
        /// <param name="max">the max value</param>
        void SetProgressMax(int max);

        /// <summary>
        /// Sets the value of the progress bar
        /// </summary>
        /// <param name="value">the new value</param>
        void SetProgressValue(int value);

        /// <summary>
        /// Resets the progress bar to "nothing finished"
        /// </summary>
        void ResetProgressValue();

        /// <summary>
        /// Adds a list of results controls to the view
        /// </summary>
        void AddResultControls(List<IScreenshotResultView> views);

        /// <summary>
        /// Removes all result controls
        /// </summary>
        void ClearResultControls();

        /// <summary>
        /// Sets and gets the picture's difference tolerance
        /// </summary>
        int ToleranceValue { get; set; }

        /// <summary>
        /// Gets and Sets the testes URL.
        /// </summary>
        String Url { get; set; }

        /// <summary>
        /// Creates an empty result control to fill and pass to AddResultControls.
        /// </summary>
        IScreenshotResultView CreateResultView();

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
        /// Toggles visibilty of the tolerance change button
        /// </summary>
        void ToggleToleranceUpdate(bool enabled);

        /// <summary>
        /// Sets the available Browsers
        /// </summary>
        /// <param name="browsers">the available browsers</param>
        /// <param name="baseBrowser">the browser version that has the "best" result</param>
        void SetBrowsers(String[] browsers, String baseBrowser);

        /// <summary>
        /// the default Baseline browser
        /// </summary>
        String GetBaseBrowser();

        /// <summary>
        /// Raised when visibility on top is requested
        /// </summary>
        event EventHandler RequestVisiblity;

        /// <summary>
        /// Raised, when the tolerance value changed
        /// </summary>
        event EventHandler ToleranceChanged;

        /// <summary>
        /// Raised if the user wants to start a new screenshot test.
        /// </summary>
        event EventHandler NewTest;
    }
}
