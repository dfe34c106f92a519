using RalmeNex.CustomEventArgs;
using System;
using System.Collections.Generic;

namespace RalmeNex.Views
{
    /// <summary>
    /// Results screen of a responsive test.
    /// </summary>
    public interface IResponsiveResultsView : IView
    {
        /// <summary>
        /// Sets the max value of the progress bar
        /// </summary>
        /// <param name="max">the max value</param>
        void SetProgressMax(int max);

        /// <summary>
        /// Sets the value of the progress bar.
        /// </summary>
        /// <param name="value">the new value</param>
        void SetProgressValue(int value);

        /// <summary>
        /// Resets the progress bar to nothing finished.
        /// </summary>
        void ResetProgressValue();

        /// <summary>
        /// Adds result controls to the list.
        /// </summary>
        /// <param name="views">the new views</param>
        void AddResultControls(List<IResponsiveResultView> views);

        /// <summary>
        /// Screen scaling factor, used to size the result images.
        /// </summary>
        double GetScalingFactor();
        /// <summary>
        /// Removes all result controls.
        /// </summary>
        void ClearResultControls();

        /// <summary>
        /// Gets and Sets the testes URL.
        /// </summary>
        String Url { get; set; }

        /// <summary>
        /// Creates an empty result control to fill and pass to AddResultControls.
        /// </summary>
        IResponsiveResultView CreateResultView();

        /// <summary>
        /// Raised when visibility on top is requestet
        /// </summary>
        event EventHandler RequestVisiblity;

        /// <summary>
        /// Raised when the user requested a new test
        /// </summary>
        event EventHandler NewTest;
    }
}
