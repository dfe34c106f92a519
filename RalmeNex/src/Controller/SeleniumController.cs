/*
 * Connects the Selenium grid screen to the rest of the program through the message bus and the
 * shared settings held by SeleniumSettingsHelper. Grid status and download progress messages are
 * passed straight to the view, and navigation or program-version messages decide whether the view
 * is shown. Every settings change, from the view or from the browser list, is written back to the
 * shared settings and saved at once. Starting checks and corrects the settings, then asks for a
 * new grid by message; stopping only sends a close request.
 */
using System;
using System.Collections.Generic;
using RalmeNex.Controller;
using RalmeNex.CustomEventArgs;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Models;
using RalmeNex.Views;


namespace RalmeNex.Controller
{
    public class SeleniumController : BaseController
    {
        /// <summary>
        /// The view is kept so bus handlers, which arrive without it, can update the screen.
        /// </summary>
        private ISeleniumView view;
        private BrowserSelectionListController browserSelectionListController;
        private ExplainController explainController;

        /// <summary>
        /// Handlers are attached before the stored settings are loaded and pushed into the browser
        /// list and the view.
        /// </summary>
        public SeleniumController(ISeleniumView view)
            : base(view)
        {
            this.view = view;

            //Create view controllers
            browserSelectionListController = new BrowserSelectionListController(view.GetBrowserSelectionListView(), true, BrowserCapability.WebDriverLocal);
            browserSelectionListController.BrowserSelectionUpdated += BrowserSelectionListController_BrowserSelectionUpdated;

            explainController = new ExplainController(view.GetExplainView());

            //Register to messages
            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;
            Bus<StartSeleniumRequested>.Instance.MessageRecieved += StartSeleniumRequested;
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
            Bus<SeleniumGridStatusChanged>.Instance.MessageRecieved += SeleniumGridStatusChanged;
            Bus<SeleniumGridProgressChanged>.Instance.MessageRecieved += SeleniumGridProgressChanged;


            //Register to view events
            this.view.StartHub += View_Start;
            this.view.StopHub += View_Stop;
            this.view.SettingsUpdated += View_SettingsUpdated;


            //Load settings
            SeleniumSettingsHelper.LoadSeleniumSettings();
            browserSelectionListController.SetBrowserSelectionSimple(SeleniumSettingsHelper.SeleniumSettings.Browsers);
            view.UpdateSettings(SeleniumSettingsHelper.SeleniumSettings);
        }

        private void SeleniumGridProgressChanged(object sender, BusEventArgs<SeleniumGridProgressChanged> e)
        {
            // Size and percent values are shown without checks or conversion.
            view.SetProgress(e.Message.Percent, e.Message.CurrentMB, e.Message.TotalMB);
        }

        private void SeleniumGridStatusChanged(object sender, BusEventArgs<SeleniumGridStatusChanged> e)
        {
            // The view's status follows these messages, including the answers to start and close
            // requests.
            view.SetStatus(e.Message.Status, e.Message.CanClose, e.Message.IsRunning);
        }

        private void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            // Only ServerAdmin shows the view here; any other version leaves its visibility as it
            // is.
            if (e.Message.ProgramVersion == ProgramVersion.ServerAdmin)
                view.SetVisibility(true);
        }

        /// <summary>
        /// Rebuilds the stored browser list from the list controller's current selection and
        /// replaces the old list entirely before saving.
        /// </summary>
        private void BrowserSelectionListController_BrowserSelectionUpdated(object sender, EventArgs e)
        {
            var browsers = new List<string>();
            foreach (var browser in browserSelectionListController.GetBrowserSelectionSimple())
                browsers.Add(browser.browser);

            SeleniumSettingsHelper.SeleniumSettings.Browsers = browsers;
            SeleniumSettingsHelper.SaveSeleniumSettings();
        }

        void View_SettingsUpdated(object sender, SeleniumSettingsEventArgs e)
        {
            // The view's settings object replaces the shared one as a whole rather than being
            // merged field by field.
            SeleniumSettingsHelper.SeleniumSettings = e.Settings;
            SeleniumSettingsHelper.SaveSeleniumSettings();
        }

        void View_Start(object sender, EventArgs e)
        {
            var seleniumSettings = SeleniumSettingsHelper.SeleniumSettings;

            //Check selections
            if (seleniumSettings.Browsers == null || seleniumSettings.Browsers.Count == 0)
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorTitle = RalmeNex.Resources.Texte.Information,
                    ErrorText = RalmeNex.Resources.Texte.Select_At_Least_One_Browser
                });
            }
            else if (!seleniumSettings.IsHub && string.IsNullOrEmpty(seleniumSettings.ConnectToHubAt))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorTitle = RalmeNex.Resources.Texte.Information,
                    ErrorText = RalmeNex.Resources.Texte.No_Hub_Specified
                });
            }
            else if ((seleniumSettings.Browsers == null || seleniumSettings.Browsers.Count == 0) && !seleniumSettings.IsHub)
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorTitle = RalmeNex.Resources.Texte.Information,
                    ErrorText = RalmeNex.Resources.Texte.Select_At_Least_One_Browser
                });
            }
            else
            {
                //Check entries
                if (seleniumSettings.BrowserTimeoutValue < 60 && seleniumSettings.BrowserTimeoutValue > 0)
                    seleniumSettings.BrowserTimeoutValue = 0;

                // Session counts below one are raised to one, so 0 or -3 become 1.
                if (seleniumSettings.MaxSessionsValue < 1)
                    seleniumSettings.MaxSessionsValue = 1;

                // The status is set to loading, with closing disabled and running marked true,
                // before the request is sent.
                view.SetStatus(RalmeNex.Resources.Texte.Loading, false, true);
                SeleniumSettingsHelper.SaveSeleniumSettings();

                Bus<NewSeleniumGridRequested>.Instance.SendMessage(this, new NewSeleniumGridRequested()
                {
                    SeleniumSettings = SeleniumSettingsHelper.SeleniumSettings,
                    RemoteControlUrl = RemoteControl
                });
            }
        }

        /// <summary>
        /// Switches navigation to the Selenium grid, which shows this view through the
        /// NavigationItemChanged handler, then runs the same checks as the start button.
        /// </summary>
        void StartSeleniumRequested(object sender, BusEventArgs<StartSeleniumRequested> e)
        {
            // Change view to selenium grid and start
            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged()
            {
                NavigationItem = NavigationItem.SeleniumGrid
            });
            View_Start(this, EventArgs.Empty);
        }

        void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            // Any navigation item other than SeleniumGrid hides the view.
            view.SetVisibility(e.Message.NavigationItem.Equals(NavigationItem.SeleniumGrid));
        }


        void View_Stop(object sender, EventArgs e)
        {
            // Only a close request is sent; the view's status changes later through the grid
            // status messages.
            Bus<RequestSeleniumGridClose>.Instance.SendMessage(this, new RequestSeleniumGridClose());
        }
    }
}
