/*
 * Keeps the navigation bar and the bus in step. A user selection becomes a NavigationItemChanged
 * message unless the program version forbids that item, and each NavigationItemChanged or
 * NewAnalyticsTestAvailable message marks the matching item active. The version from the last
 * ProgramVersionChanged message drives both that gate and whether the bar is enabled. A
 * RequestUIInactive message can override the enabled state until the next version message arrives.
 */
using RalmeNex.Enums;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Views;
using System;

namespace RalmeNex.Controller
{
    public class NavigationController : BaseController
    {
        #region Private Fields

        private readonly INavigationView view;
        /// <summary>
        /// Holds the enum's default value until the first ProgramVersionChanged arrives;
        /// View_SelectionChanged reads it to decide which items are allowed.
        /// </summary>
        private ProgramVersion version;
        private int clickbase;
        private int current_clicks = 0;
        #endregion Private Fields

        #region Public Constructors

        public NavigationController(INavigationView view) : base(view)
        {
            this.view = view;
            this.view.SelectionChanged += View_SelectionChanged;
            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;
            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved += NewAnalyticsTestAvailable;
            Bus<RequestUIInactive>.Instance.MessageRecieved += RequestUIInactive;
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
        }

        #endregion Public Constructors

        #region Private Methods

        private void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            version = e.Message.ProgramVersion;
            // The bar is disabled for Undefined, for a Standard or Premium trial with
            // TrialDaysLeft at or below zero, or when CanGetUpdates is false; only a version that
            // passes all three checks enables it. Example: PremiumTrial with 3 days left and
            // CanGetUpdates true enables the bar, but with 0 days it stays disabled.
            if(e.Message.ProgramVersion == ProgramVersion.Undefined)
                view.ToggleEnabled(false);
            else if((e.Message.ProgramVersion == ProgramVersion.StandardTrial || e.Message.ProgramVersion == ProgramVersion.PremiumTrial) && e.Message.TrialDaysLeft <= 0)
                view.ToggleEnabled(false);
            else if(!e.Message.CanGetUpdates)
                view.ToggleEnabled(false);
            else
                view.ToggleEnabled(true);
        }

        private void RequestUIInactive(object sender, BusEventArgs<RequestUIInactive> e)
        {
            // Enabled is passed straight through, so whichever of this message and
            // ProgramVersionChanged arrives last decides whether the bar is enabled.
            view.ToggleEnabled(e.Message.Enabled);
        }

        private void NewAnalyticsTestAvailable(object sender, BusEventArgs<NewAnalyticsTestAvailable> e)
        {
            // A newly announced analytics test moves the highlight to Tests without sending a
            // NavigationItemChanged message.
            this.view.SetActive(NavigationItem.Tests);
        }

        //navigationitem has changed - select appropriate view
        private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            // This controller listens for its own message type, so the highlight follows
            // navigation sent from anywhere, including the welcome screen.
            this.view.SetActive(e.Message.NavigationItem);
        }

        //selection changed - send messages to prepare views
        private void View_SelectionChanged(object sender, EventArgs e)
        {
            // Simple blocks only ScreenshotTests and LiveTest, while Server allows only
            // ScreenshotTests and Settings. A blocked choice shows an error and sends no
            // navigation message, so other views stay as they were; WelcomeController applies the
            // same rules.
            if(version == ProgramVersion.Simple && (view.SelectedItem == NavigationItem.ScreenshotTests || view.SelectedItem == NavigationItem.LiveTest))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorTitle = Texte.Information,
                    ErrorText = Texte.Only_Available_In_Studio
                });
                return;
            }

            if(version == ProgramVersion.Server && (view.SelectedItem != NavigationItem.ScreenshotTests && view.SelectedItem != NavigationItem.Settings))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorTitle = Texte.Information,
                    ErrorText = Texte.Not_Available_In_Server
                });
                return;
            }

            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged()
            {
                NavigationItem = view.SelectedItem
            });
        }

        #endregion Private Methods

    }
}
