/*
 * Lets a trial user enter a license key, checks it on a background thread and, on success,
 * announces the new license over the message bus. Start trims the key, disables the button and
 * runs worker_DoWork, which stores the key locally and falls back to server validation.
 * worker_RunWorkerCompleted then either shows an error or starts a second worker that reports the
 * key to the vendor site, and sends the license and tracking messages. The view is visible only
 * while the program version is Trial.
 */
namespace RalmeNex.Controller
{
    using log4net;
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Net.NetworkInformation;
    using Views;
    using RalmeNex.MessageBus.Messages;
    using RalmeNex.Enums;
    using RalmeNex.Helpers;
    using System.IO;
    using LomaCons.InstallKey.ClientSide;
    using Shared.Helper;
    using Resources;
    using MessageBus;
    using Shared.Enums;

    public class RegisterTrialController : BaseController
    {
        private ILog log = LogManager.GetLogger(typeof(RegisterTrialController));
        private IRegisterTrialView view;

        public RegisterTrialController(IRegisterTrialView view) : base(view)
        {
            this.view = view;
            this.view.OnStart += View_OnStart;
            this.view.OnBuy += View_OnBuy;
            this.view.OnRequestTrial += View_OnRequestTrial;
            // This is a process-wide ServicePointManager setting, so it affects every later HTTP
            // request in the process, not only this controller's.
            ServicePointManager.Expect100Continue = false;

            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
        }

        void View_OnRequestTrial(object sender, EventArgs e)
        {
            // If the browser cannot be launched, the user is shown the trial address to open by
            // hand instead.
            try
            {
                if (PlatformHelper.IsMultibrowser)
                {
                    System.Diagnostics.Process.Start("https://sites.fastspring.com/example-vendor/product/example-professional-trial");
                }
                else
                {
                    System.Diagnostics.Process.Start("https://www.vendor-site.example/Try?request=true&os=" + PlatformHelper.RunningPlatform().ToString());
                }
            }
            catch (Exception)
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested
                {
                    ErrorTitle = Texte.Information,
                    ErrorText = Texte.Request_Trial_Manually.Replace("%URL%", PlatformHelper.IsMultibrowser ? "https://www.product-site.example" : "https://www.vendor-site.example/Try")
                });
            }
        }

        void View_OnBuy(object sender, EventArgs e)
        {
            string mg = string.Empty;
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                mg = n.GetPhysicalAddress().ToString();
                if (!string.IsNullOrEmpty(mg))
                {
                    break;
                }
            }

            if (PlatformHelper.IsMultibrowser)
            {
                System.Diagnostics.Process.Start("https://www.product-site.example/Licenses/Purchase");
            }
            else
            {
                System.Diagnostics.Process.Start("https://vendor-site.example/buy/");
            }
        }

        void View_OnStart(object sender, EventArgs e)
        {
            // TrimStart and TrimEnd with an empty array strip leading and trailing whitespace; the
            // result is written back so that both workers receive the trimmed key.
            this.view.UserInput = this.view.UserInput.TrimStart(new char[0]);
            this.view.UserInput = this.view.UserInput.TrimEnd(new char[0]);
            // Re-enabled in worker_RunWorkerCompleted on either outcome, which prevents a second
            // start while validation runs.
            this.view.ToggleStartButton(false);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += this.worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            worker.RunWorkerAsync(this.view.UserInput);
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Result holds the ValidationResult set by worker_DoWork; Invalid_Code and
            // No_Connection both lead to the same invalid-license message.
            if (((ValidationResult)e.Result).Equals(ValidationResult.OK))
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += SuccessWorker_DoWork;
                // The key is handed over as the worker argument before UserInput is cleared below,
                // so the follow-up worker still receives it.
                worker.RunWorkerAsync(view.UserInput);

                Bus<LicenseUpdateRequested>.Instance.SendMessage(this, new LicenseUpdateRequested());
                Bus<MixpanelTrackEvent>.Instance.SendMessage(this, new MixpanelTrackEvent() { Event = "Registered License" });
                Bus<MixpanelTrackEvent>.Instance.SendMessage(this, new MixpanelTrackEvent() { Event = "Application Startup" });
                this.view.ToggleStartButton(true);
                this.view.UserInput = string.Empty;
            }
            else
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorText = Texte.Invalid_License.Replace("%APP%", PlatformHelper.IsMultibrowser ? "multibrowser" : "ralmenex"),
                    ErrorTitle = Texte.Information
                });
                this.view.ToggleStartButton(true);
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Builds the same per-platform folder that holds InstallKey.xml and creates it if it
            // is missing, before the license object persists anything.
            string installKeyPath = string.Empty;
            var appFolder = PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex";
            if (PlatformHelper.RunningPlatform() != Platform.Windows)
            {
                installKeyPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar.ToString() + appFolder;
            }
            else
            {
                installKeyPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar.ToString() + appFolder;
            }

            if (!Directory.Exists(installKeyPath))
            {
                Directory.CreateDirectory(installKeyPath);
            }

            ClientLicense license = new ClientLicense();
            // The surety derived from the key is persisted locally first; if that alone makes the
            // license valid, no server call is made.
            string surety = license.PrivateGetUnvalidatedSurety(Convert.ToString(e.Argument));
            license.PersistLocalSurety(surety);
            if (license.IsLicensed)
            {
                e.Result = ValidationResult.OK;
                return;
            }

            try
            {
                string response = string.Empty;
                // Otherwise the server decides, reached through the configured proxy. A rejection
                // is logged with the server's response, a WebException counts as no connection,
                // and other exceptions are not caught here.
                if (license.ValidateAgainstServer(Convert.ToString(e.Argument), ProxyHelper.GetProxy(), out response))
                {
                    e.Result = ValidationResult.OK;
                    return;
                }

                e.Result = ValidationResult.Invalid_Code;
                log.Warn("Licence Invalid, server response: " + response);
            }
            catch (WebException argumentException)
            {
                e.Result = ValidationResult.No_Connection;
                log.Warn("Could not connect to validation server!", argumentException);
            }
        }

        private void SuccessWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // No requests are sent when communication is disabled in settings, and any failure in
            // the two requests below is ignored.
            if (SettingsHelper.DisableCommunication) { return; }

            try
            {
                // mg is the physical address of the first interface that reports a non-empty one,
                // or empty if none does. The first request links mg to the key, and the second
                // sends mg alone.
                string mg = string.Empty;
                foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                {
                    mg = n.GetPhysicalAddress().ToString();
                    if (!string.IsNullOrEmpty(mg))
                    {
                        break;
                    }
                }

                using (WebClient setMgClient = new WebClient())
                {
                    setMgClient.DownloadString("https://www.vendor-site.example/Try/SetMGForTrial?mg=" + mg + "&key=" + e.Argument.ToString());
                }

                using (WebClient registeredTrialClient = new WebClient())
                {
                    registeredTrialClient.DownloadString("https://www.vendor-site.example/Try/Registered?mg=" + mg);
                }
            }
            catch (Exception) { }
        }

        void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            // Only the Trial version shows the registration view; every other version hides it.
            if (e.Message.ProgramVersion == ProgramVersion.Trial)
            {
                this.view.SetVisibility(true);
            }
            else
            {
                this.view.SetVisibility(false);
            }
        }
    }
}
