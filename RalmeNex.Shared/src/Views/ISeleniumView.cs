using RalmeNex.Enums;
using RalmeNex.CustomEventArgs;
using RalmeNex.Shared.Models;
using System;

namespace RalmeNex.Views
{
    /// <summary>
    /// Screen that controls the local Selenium hub.
    /// </summary>
    public interface ISeleniumView : IView
    {
        /// <summary>
        /// Raised when the user wants to start the hub
        /// </summary>
        event EventHandler<EventArgs> StartHub;

        /// <summary>
        /// Raised when the user wants to stop the hub
        /// </summary>
        event EventHandler<EventArgs> StopHub;

        /// <summary>
        /// Raised when the user want visibility in front
        /// </summary>
        event EventHandler RequestVisiblity;

        /// <summary>
        /// Raised if the user updated the settings
        /// </summary>
        event EventHandler<SeleniumSettingsEventArgs> SettingsUpdated; 

        /// <summary>
        /// Sets the current status of the selenium server
        /// </summary>
        /// <param name="status">the current status</param>
        void SetStatus(String status, bool canClose, bool isRunning);

        /// <summary>
        /// Gets the browser selection view
        /// </summary>
        IBrowserSelectionListView GetBrowserSelectionListView();

        /// <summary>
        /// Updates the progress counters
        /// </summary>
        /// <param name="percent">Progress in percent</param>
        /// <param name="current">current value</param>
        /// <param name="total">total amount</param>
        void SetProgress(int percent, int current, int total);

        /// <summary>
        /// Updates the data source of the settings
        /// </summary>
        /// <param name="settings">The new settings</param>
        void UpdateSettings(SeleniumSettings settings);

        /// <summary>
        /// Gets the explain view for the selenium feature
        /// </summary>
        /// <returns>the explain view</returns>
        IExplainView GetExplainView();
    }
}
