using RalmeNex.CustomEventArgs;
using RalmeNex.Enums;
using System;
using System.Collections.Generic;

namespace RalmeNex.Views
{
    /// <summary>
    /// One row for a running browser in the live test list.
    /// </summary>
    public interface IRunningTestListEntryView : IView
    {
        /// <summary>
        /// Gets or sets the current status of this run
        /// </summary>
        BrowserStatus Status { set; }

        /// <summary>
        /// the browser identifier
        /// </summary>
        String Browser { get; set; }

        /// <summary>
        /// the browser name
        /// </summary>
        String BrowserName { set; }

        /// <summary>
        /// The id of the browser that is bounded to this entry
        /// </summary>
        int BrowserID { get; set; }

        /// <summary>
        /// The id of this entry
        /// </summary>
        String ID { get; set; }

        /// <summary>
        /// A object to hold a custom informations, just stored inside the view
        /// </summary>
        object Tag { get; set; }
         

        /// <summary>
        /// The name of the icon
        /// </summary>
        String BrowserIconFilename { set; }

        /// <summary>
        /// True if the browser is mobile
        /// </summary>
        bool IsMobile { set; }

        /// <summary>
        /// Sets the list of available resolutions
        /// </summary>
        void setResolutions(List<String> resolutions);

        /// <summary>
        /// Sets the selected resolution
        /// </summary>
        void setSelectedResolution(String resolution);

        /// <summary>
        /// Sets the progress bar in percent
        /// </summary>
        /// <param name="percent">the new percent value</param>
        /// <param name="current">the image bytes currently downloaded</param>
        /// <param name="total">the total size of the image</param>
        /// <param name="clearLabel">true if the label should be cleared (defaults to false)</param>
        void setProgress(int percent, int current, int total, bool clearLabel = false);

        /// <summary>
        /// Raised if the resolution has been changed for this entry
        /// </summary>
        event EventHandler<ResolutionChangedEventArgs> ResolutionChanged;

        /// <summary>
        /// Raised if this run should be ended.
        /// </summary>
        event EventHandler EndTestRequested;
    }
}
