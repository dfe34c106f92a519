using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.Models;
using System;
using System.Collections.Generic;


namespace RalmeNex.Views
{
    /// <summary>
    /// Represents the results of a screenshot generation for one resolution and browser
    /// </summary>
    public interface IScreenshotResultView : IView
    {
        /// <summary>
        /// Name of the browser
        /// </summary>
        String BrowserName { get; set; }

        /// <summary>
        /// The browser configuration
        /// </summary>
        BrowserConfiguration BrowserConfig { get; set; }

        /// <summary>
        /// The resolution in the form of "Height x Width".
        /// </summary>
        String Resolution { get; set; }

        /// <summary>
        /// The name of the icon file
        /// </summary>
        String BrowserIconFilename { set; }

        /// <summary>
        /// Full file path to the thumbnail image
        /// </summary>
        String ThumbnailFilename { get; set; }

        /// <summary>
        /// Full file path to the actual screenshot. Clicking thumbnail opens this or details view.
        /// </summary>
        String FilePath { get; set; }

        /// <summary>
        /// Full file path to the screenshot base. Used in detail view to show difference to new screenshot.
        /// </summary>
        String BasePath { get; set; }

        /// <summary>
        /// The id of the browser. Used to update progress status
        /// </summary>
        int BrowserID { get; set; }

        /// <summary>
        /// Sets the status of this run
        /// </summary>
        /// <param name="status">the new status</param>
        void setStatus(BrowserStatus status);

        /// <summary>
        /// Sets the progress bar in percent
        /// </summary>
        /// <param name="percent">the new percent value</param>
        /// <param name="current">the image bytes currently downloaded</param>
        /// <param name="total">the total size of the image</param>
        void setProgress(int percent, int current, int total);


        /// <summary>
        /// Sets the difference value
        /// </summary>
        void setDifference(int difference);

        /// <summary>
        /// Sets the node comparison data for this result in one call.
        /// </summary>
        void setCompareData(
          List<NodesTable> missingBase,
          List<NodesTable> missingCompare,
          List<Delta> deltas
        );

        /// <summary>
        /// Nodes found in the compared page but not in the baseline.
        /// </summary>
        List<NodesTable> MissingBase { get; set; }

        /// <summary>
        /// Nodes found in the baseline but not in the compared page.
        /// </summary>
        List<NodesTable> MissingCompare { get; set; }

        /// <summary>
        /// Nodes present on both sides whose properties differ.
        /// </summary>
        List<Delta> Deltas { get; set; }
    }
}
