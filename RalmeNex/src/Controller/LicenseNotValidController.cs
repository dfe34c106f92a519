/*
 * Shows a license prompt when a version message reports that updates are no longer allowed, and
 * handles the prompt's two buttons. The version handler stores the subscription flag that Continue
 * later reads to choose between the buy page and the upgrade page. Entering a licence deletes the
 * stored install key file, requests a license update over the bus and hides the prompt.
 */
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace RalmeNex.Controller
{
    public class LicenseNotValidController : BaseController
    {
        private ILicenseNotValidView view;
        /// <summary>
        /// Set by each version message that is neither Enterprise nor MSP, and false until the
        /// first such message arrives.
        /// </summary>
        private bool IsSubscription;

        public LicenseNotValidController(ILicenseNotValidView view) : base(view)
        {
            this.view = view;
            view.OnContinue += View_OnContinue;
            view.OnEnterLicence += View_OnEnterLicence;
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
        }

        void View_OnEnterLicence(object sender, EventArgs e)
        {
            // The key file sits under LocalApplicationData on non-Windows systems and under
            // CommonApplicationData on Windows, in a MultiBrowser or RalmeNex subfolder, e.g.
            // …/RalmeNex/InstallKey.xml.
            string installKeypath = string.Empty;
            string appFolder = PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex";
            if (PlatformHelper.RunningPlatform() != Platform.Windows)
            {
                installKeypath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar.ToString() + appFolder + Path.DirectorySeparatorChar.ToString() + "InstallKey.xml";
            }
            else
            {
                installKeypath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar.ToString() + appFolder + Path.DirectorySeparatorChar.ToString() + "InstallKey.xml";
            }
            if (File.Exists(installKeypath))
            {
                File.Delete(installKeypath);
            }
            Bus<LicenseUpdateRequested>.Instance.SendMessage(this, new LicenseUpdateRequested());

            this.view.SetVisibility(false);
        }

        void View_OnContinue(object sender, EventArgs e)
        {
            string mg = string.Empty;
            // Takes the physical address of the first interface that reports a non-empty one; if
            // none does, mg ends up empty and the page opens with an empty parameter.
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                mg = n.GetPhysicalAddress().ToString();
                if (!string.IsNullOrEmpty(mg))
                {
                    break;
                }
            }

            if (IsSubscription)
            {
                System.Diagnostics.Process.Start("https://www.vendor-site.example/Buy?mg=" + mg);
            }
            else
            {
                System.Diagnostics.Process.Start("https://www.vendor-site.example/Upgrade?mg=" + mg);
            }
        }

        void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            if (e.Message.ProgramVersion == ProgramVersion.Enterprise || e.Message.ProgramVersion == ProgramVersion.MSP)
                return;

            // Both parts of the condition below require CanGetUpdates to be false, so the prompt
            // shows whenever updates are not allowed, with the view switched to the matching
            // subscription variant; when CanGetUpdates is true the prompt is left as it is.
            IsSubscription = e.Message.IsSubscription;
            //Stop if license is valid, else show window
            if ((e.Message.IsSubscription && e.Message.CanGetUpdates == false) || (e.Message.IsSubscription == false && e.Message.CanGetUpdates == false))
            {
                this.view.ToggleIsSubscription(e.Message.IsSubscription);
                this.view.SetVisibility(true);
            }
        }
    }
}
