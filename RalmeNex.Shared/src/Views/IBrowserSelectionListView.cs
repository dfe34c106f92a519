using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using System;
using System.Collections.Generic;


namespace RalmeNex.Views
{
    /// <summary>
    /// Browser list with save and load of selections, used by several test screens.
    /// </summary>
    public interface IBrowserSelectionListView : IView
    {
        /// <summary>
        /// Gets the instance of the browser selecton view
        /// </summary>
        /// <returns>the instance of the browser selection view</returns>
        IBrowserSelectionView GetBrowserSelectionView();


        /// <summary>
        /// Gets or sets the default path for the selection
        /// </summary>
        string DefaultPath { get; set; }

        /// <summary>
        /// Restricts the selection to only one browser / window
        /// </summary>
        bool SimpleMode { get; set; }


        /// <summary>
        /// Updates the listbox of browsers
        /// </summary>
        /// <param name="browsers">The new browsers</param>
        /// <param name="resolutionList">A list of resolutions. Set it to null if resolutions should not be displayed</param>
        void UpdateBrowsersListBox(IDictionary<BrowserConfiguration, String> browsers, List<string> resolutionList);

        /// <summary>
        /// Raised when the last browsers are requested
        /// </summary>
        event EventHandler LoadLastBrowsers;

        /// <summary>
        /// Raised when the current selection should be saved to file
        /// </summary>
        event EventHandler SaveBrowsersToFile;

        /// <summary>
        /// Raised when stored browsers should be load from file
        /// </summary>
        event EventHandler LoadBrowsersFromFile;

        /// <summary>
        /// Raised when the selection should be cleared
        /// </summary>
        event EventHandler ClearBrowsers;

        /// <summary>
        /// Raised when a browser should be removed from the selection
        /// </summary>
        event EventHandler<BrowserEventArgs> RemoveBrowser;

        /// <summary>
        /// Raised when a resolution is changed
        /// </summary>
        event EventHandler<BrowserEventArgs> ChangeBrowserResolution;

        /// <summary>
        /// Opens a save dialog and returns the path
        /// </summary>
        /// <returns>The path or null</returns>
        string GetSavePath();

        /// <summary>
        /// Opens a open dialog and returns the path
        /// </summary>
        /// <returns>The path or null</returns>
        string GetOpenPath();

        /// <summary>
        /// Sets a new identifier
        /// </summary>
        /// <param name="identifier">the identifier to set</param>
        void SetIdentifier(String identifier);
    }
}
