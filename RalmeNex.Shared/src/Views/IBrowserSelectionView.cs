using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using System;

namespace RalmeNex.Views
{
    /// <summary>
    /// Picks one browser; SetSeperator only takes effect when items are added sorted.
    /// </summary>
    public interface IBrowserSelectionView : IView
    {
        /// <summary>
        /// Clear all browsers in selection
        /// </summary>
        void Clear();

        /// <summary>
        /// Adds a browser to the view
        /// </summary>
        /// <param name="configuration">The browser configuration</param>
        /// <param name="vmAvailable">true if the browsers vm is already on this system</param>
        void AddItem(BrowserConfiguration configuration, bool vmAvailable);

        /// <summary>
        /// Sets the position of the seperator line. Only effetive if the browsers are added sorted.
        /// </summary>
        /// <param name="position">The index of the browser after the seperator</param>
        void SetSeperator(int position);

        /// <summary>
        /// Gets the string representing the selected Browser
        /// </summary>
        String Browser
        {
            // Identifier of the selected browser.
            get;
        }

        /// <summary>
        /// Gets the string representing the selected Browser
        /// </summary>
        String BrowserName
        {
            // Display name of the selected browser.
            get;
        }


        /// <summary>
        /// Selects one item by its browser name
        /// <param name="browser">The browser name of the item that should be selected</param>
        /// </summary>
        void SelectBrowser(String browser);

        /// <summary>
        /// Resets the selection of items in the list
        /// </summary>
        void ResetSelection();

        /// <summary>
        /// Extracts the identifier from the selected browser
        /// </summary>
        /// <param name="identifier">The identifier to strip from the browser identifier</param>
        void SetIdentifier(String identifier);

        /// <summary>
        /// Raised when the selection changes
        /// </summary>
        event EventHandler<BrowserEventArgs> BrowserSelectionChanged;
    }
}
