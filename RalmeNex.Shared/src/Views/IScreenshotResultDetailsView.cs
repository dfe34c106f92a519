using System;
using System.Collections.Generic;
using RalmeNex.Models;

namespace RalmeNex.Views
{
    /// <summary>
    /// Represents a view that shows the differences of a screenshot to its baseline
    /// </summary>
    public interface IScreenshotResultDetailsView : IView
    {
        /// <summary>
        /// Opens the details window.
        /// </summary>
        void Show();
        void Close();

        /// <summary>
        /// Sets the screenshot images
        /// </summary>
        String ScreenshotFilename { set; }

        /// <summary>
        /// Sets the base image
        /// </summary>
        String BaseFilename { set; }

        /// <summary>
        /// Gets or sets the browser information
        /// </summary>
        String Browser { get; set; }

        /// <summary>
        /// Fills the lists of nodes missing on either side and the property deltas.
        /// </summary>
        void SetCompareData(List<NodesTable> missingBase, List<NodesTable> missingCompare, List<Delta> deltas);
    }
}
