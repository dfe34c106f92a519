using System;



namespace RalmeNex.Views
{
    /// <summary>
    /// Trial registration screen.
    /// </summary>
    public interface IRegisterTrialView : IView
    {
        /// <summary>
        /// Raised when the user wants to start the trial
        /// </summary>
        event EventHandler OnStart;
        /// <summary>
        /// Raised when the user wants to buy now
        /// </summary>
        event EventHandler OnBuy;

        /// <summary>
        /// Raise when the view request to become visible and in front
        /// </summary>
        event EventHandler RequestVisiblity;

        /// <summary>
        /// Raised when the user asks for a trial licence.
        /// </summary>
        event EventHandler OnRequestTrial;
        /// <summary>
        /// Gets the user input
        /// </summary>
        String UserInput { get; set; }

        /// <summary>
        /// Toggles the enabled state of the button
        /// </summary>
        void ToggleStartButton(bool enabled);

        /// <summary>
        /// Focuses the Licnce TextBox
        /// </summary>
        void FocusLicence();
    }
}
