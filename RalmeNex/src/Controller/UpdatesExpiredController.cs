/*
 * Runs the updates-expired notice. A RequestUpdatesExpiredNotification message shows the notice,
 * and both of its buttons first store the view's do-not-show-again choice in
 * SettingsHelper.HideUpdateReminder and then hide it. Continue also opens an upgrade page tagged
 * with the first non-empty network hardware address.
 */
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Views;
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace RalmeNex.Controller
{
    public class UpdatesExpiredController : BaseController
    {
        #region Private Fields

        private readonly IUpdatesExpiredView view;

        #endregion Private Fields

        #region Public Constructors

        public UpdatesExpiredController(IUpdatesExpiredView view) : base(view)
        {
            this.view = view;

            view.OnContinue += View_OnContinue;
            view.OnCancel += View_OnCancel;

            Bus<RequestUpdatesExpiredNotification>.Instance.MessageRecieved += UpdatesExpiredNotification;
        }

        #endregion Public Constructors

        #region Private Methods

        private void View_OnClose(object sender, EventArgs e)
        {
            this.SaveDontShowAgain();
        }

        private void SaveDontShowAgain()
        {
            // Copies the checkbox state as it is at the moment of the click, whichever button was
            // pressed.
            SettingsHelper.HideUpdateReminder = view.DontShowMessageAgain;
        }

        /// <summary>
        /// Shows the view on every request; this handler does not read HideUpdateReminder.
        /// </summary>
        private void UpdatesExpiredNotification(object sender, BusEventArgs<RequestUpdatesExpiredNotification> e)
        {
            view.SetVisibility(true);
        }

        private void View_OnCancel(object sender, EventArgs e)
        {
            SaveDontShowAgain();
            view.SetVisibility(false);
        }

        private void View_OnContinue(object sender, EventArgs e)
        {
            SaveDontShowAgain();

            var cmpMAC = String.Empty;

            // Same address lookup as the purchase flow: the first interface with a non-empty
            // address, otherwise an empty value in the query.
            foreach(NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                cmpMAC = nic.GetPhysicalAddress().ToString();
                if(!String.IsNullOrEmpty(cmpMAC))
                    break;
            }

            Process.Start("https://www.vendor-shop.example/Upgrade?mg=" + cmpMAC);
            view.SetVisibility(false);
        }
        #endregion Private Methods
    }
}
