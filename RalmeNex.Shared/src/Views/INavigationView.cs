using RalmeNex.Enums;
using System;

namespace RalmeNex.Views
{
    public interface INavigationView : IView
    {
        /// <summary>
        /// Gets the currently selected item
        /// </summary>
        NavigationItem SelectedItem { get; }

        /// <summary>
        /// Raised if the user wants to change the category
        /// </summary>
        event EventHandler SelectionChanged;

        /// <summary>
        /// Enables or disables the navigation
        /// </summary>
        /// <param name="enabled">true to enable the navigation</param>
        void ToggleEnabled(bool enabled);

       /// <summary>
        /// Sets the active item
        /// </summary>
        /// <param name="item">the item to enable</param>
        void SetActive(NavigationItem item);
    }
}
