/*
 * Controls the welcome screen. Its visibility follows program-version and navigation messages, and
 * its buttons are enabled by the same version rules as the navigation bar. A button choice becomes
 * a NavigationItemChanged message unless the stored version forbids that item.
 */
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Views;
using System;
using System.Net.NetworkInformation;

namespace RalmeNex.Controller
{
    public class WelcomeController : BaseController
    {
        #region Private Fields

        private readonly IWelcomeView view;
        private readonly ExplainController explainController;
        /// <summary>
        /// The last ProgramVersion received; it keeps the enum's default value until the first
        /// ProgramVersionChanged arrives.
        /// </summary>
        private ProgramVersion version;

        #endregion Private Fields

        #region Public Constructors

        public WelcomeController(IWelcomeView view) : base(view)
        {
            this.view = view;

            this.explainController = new ExplainController(view.GetExplainView());
            this.view.SelectionChanged += View_SelectionChanged;

            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
        }

        #endregion Public Constructors

        #region Private Methods

        private void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {        
            version = e.Message.ProgramVersion;
            // Visibility and button state use different rules. Example: StandardTrial with 0 days
            // left and CanGetUpdates true leaves the view visible with its buttons disabled, while
            // Undefined or CanGetUpdates false hides the view and disables them.
            if(e.Message.ProgramVersion != ProgramVersion.Undefined && e.Message.CanGetUpdates)
                view.SetVisibility(true);
            else view.SetVisibility(false);

            if(e.Message.ProgramVersion == ProgramVersion.Undefined)
                view.ToggleButtons(false);
            else if((e.Message.ProgramVersion == ProgramVersion.StandardTrial || e.Message.ProgramVersion == ProgramVersion.PremiumTrial) && e.Message.TrialDaysLeft <= 0)
                view.ToggleButtons(false);
            else if(!e.Message.CanGetUpdates)
                view.ToggleButtons(false);
            else
                view.ToggleButtons(true);
        }

        //selection has changed, set new active view
        private void View_SelectionChanged(object sender, EventArgs e)
        {
            // Same gate as NavigationController: Simple rejects ScreenshotTests and LiveTest, and
            // Server accepts only ScreenshotTests and Settings. A rejected choice shows an error
            // and sends nothing.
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

            // An allowed choice is broadcast, and NavigationController then marks the item active
            // while this view hides through its own NavigationItemChanged handler.
            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged()
            {
                NavigationItem = view.SelectedItem
            });
        }

        //set the visibility of the view
        private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            // This runs for every NavigationItemChanged, so navigating anywhere but Welcome hides
            // the view. A later ProgramVersionChanged can show it again whatever item is current.
            this.view.SetVisibility(e.Message.NavigationItem.Equals(NavigationItem.Welcome));
        }

        #endregion Private Methods
    }
}
