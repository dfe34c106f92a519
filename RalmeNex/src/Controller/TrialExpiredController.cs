/*
 * Handles the expired-trial screen. It shows itself when a ProgramVersionChanged message reports a
 * Standard or Premium trial with no days left. From there it can open a purchase page in the
 * browser tagged with a network hardware address, or remove the stored install key file, ask for a
 * license update and hide.
 */
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;

namespace RalmeNex.Controller
{
    public class TrialExpiredController : BaseController
    {
        #region Private Fields

        private readonly ITrialExpiredView view;

        #endregion Private Fields

        #region Public Constructors

        public TrialExpiredController(ITrialExpiredView view) : base(view)
        {
            this.view = view;
            view.OnBuy += View_OnBuy;
            view.OnEnterLicence += View_OnEnterLicence;
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
        }

        #endregion Public Constructors

        #region Private Methods

        private void View_OnEnterLicence(object sender, EventArgs e)
        {
            // The key file path depends on two choices: the folder name, picked by
            // PlatformHelper.IsMultibrowser, and the base folder, which is CommonApplicationData
            // on Windows and LocalApplicationData on every other platform. Example: on a
            // non-Windows platform the first path is replaced by the LocalApplicationData form.
            string path = PlatformHelper.IsMultibrowser ?
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + "MultiBrowser" + Path.DirectorySeparatorChar + "InstallKey.xml"
            :
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + "RalmeNex" + Path.DirectorySeparatorChar + "InstallKey.xml";

            if(PlatformHelper.RunningPlatform() != Platform.Windows)
            {
                path = PlatformHelper.IsMultibrowser ?
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "MultiBrowser" + Path.DirectorySeparatorChar + "InstallKey.xml"
                    :
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "RalmeNex" + Path.DirectorySeparatorChar + "InstallKey.xml";
            }

            // The existing key file is removed before LicenseUpdateRequested is sent and the view
            // hides.
            if(File.Exists(path))
            {
                File.Delete(path);
            }

            Bus<LicenseUpdateRequested>.Instance.SendMessage(this, new LicenseUpdateRequested());
            view.SetVisibility(false);
        }

        private void View_OnBuy(object sender, EventArgs e)
        {
            var cmpMAC = String.Empty;

            // Takes the first interface whose physical address prints as a non-empty string. If no
            // interface has one, the query value stays empty.
            foreach(NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                cmpMAC = nic.GetPhysicalAddress().ToString();
                if(!String.IsNullOrEmpty(cmpMAC))
                    break;
            }

            // The address found above is appended as the mg query value of the opened page.
            Process.Start("https://www.vendor-shop.example/Buy/FromTrial?mg=" + cmpMAC);
        }

        private void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            // This handler only ever shows the view. A later message reporting days left or
            // another version does not hide it; only the licence button path hides it.
            if((e.Message.ProgramVersion == ProgramVersion.StandardTrial || e.Message.ProgramVersion == ProgramVersion.PremiumTrial) && e.Message.TrialDaysLeft <= 0)
                view.SetVisibility(true);
        }
        #endregion Private Methods
    }
}
