/*
 * Keeps the program's licence state and publishes it as a ProgramVersionChanged message. The
 * constructor records the assembly file's write time as the build time and subscribes to licence
 * update requests. InitializeLicenseService validates an unlicensed install against the server and
 * then publishes. An update request instead replaces the license object and publishes again. Each
 * message carries the previous licensed version, the trial days left and the update rights.
 */
using RalmeNex.MessageBus.Messages;
using LomaCons.InstallKey.ClientSide;
using System;
using System.Linq;

namespace RalmeNex.Services
{
    using MessageBus;
    using Shared.Enums;
    using System.Reflection;

    /// <summary>
    /// This class is used to check the license from server
    /// </summary>
    public class LicenseService
    {
        /// <summary>
        /// Holds the last version that was not NotLicenced; it is passed along as the old version
        /// in each message.
        /// </summary>
        private ProgramVersion oldVersion = ProgramVersion.NotLicenced;

        public LicenseService()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var fileInfo = new System.IO.FileInfo(assembly.Location);
            // The build time is the assembly file's last write time, in UTC.
            BuildTime = fileInfo.LastWriteTimeUtc;

            Bus<LicenseUpdateRequested>.Instance.MessageRecieved += LicenseUpdateRequested;
        }

        private void LicenseUpdateRequested(object sender, BusEventArgs<LicenseUpdateRequested> e)
        {
            // A fresh license object is created, and its state is then published.
            ClientLicense = new ClientLicense();

            SendChangedMessage();
        }

        public void InitializeLicenseService()
        {
            UpdateLicenseFromServer();
            
            // Publishing after the server check lets listeners such as CommandLineService see the
            // result.
            SendChangedMessage();
        }

        private ClientLicense ClientLicense = new ClientLicense();

        public string GetLicenseKey()
        {
            try
            {
                // Any exception while reading the key gives an empty string instead.
                return ClientLicense.InstallKey;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        
        private void SendChangedMessage()
        {
            // For subscriptions, CanGetUpdates holds while now is not past the update-till date.
            // Otherwise, the date one month before the build time must not be past it: a build two
            // months after that date gives false, and half a month after gives true.
            // CanDownloadUpdates only compares now with the update-till date.
            Bus<ProgramVersionChanged>.Instance.SendMessage(this, new ProgramVersionChanged(oldVersion) { ProgramVersion = ClientLicense.GetVersion(), VersionNumber = Assembly.GetExecutingAssembly().GetName().Version.Major + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor + "." + Assembly.GetExecutingAssembly().GetName().Version.Build, TrialDaysLeft = TrialDaysLeft(), IsSubscription = ClientLicense.IsSubscription(), CanGetUpdates = ClientLicense.IsSubscription() ? DateTime.Now.CompareTo(ClientLicense.GetUpdateTill()) <= 0 : BuildTime.AddMonths(-1).CompareTo(ClientLicense.GetUpdateTill()) <= 0, CanDownloadUpdates = DateTime.Now.CompareTo(ClientLicense.GetUpdateTill()) <= 0,  LicenceKey = ClientLicense.InstallKey});
            // Set this as old version

            if (ClientLicense.GetVersion() != ProgramVersion.NotLicenced)
                oldVersion = ClientLicense.GetVersion();
        }
        
        /// <summary>
        /// Calculates the number of days left for trial version
        /// </summary>
        /// <returns></returns>
        private int TrialDaysLeft()
        {
            // Days between now and the update-till date, truncated toward zero: 36 hours left
            // gives 1, and 12 hours past gives 0, which CommandLineService still counts as a
            // usable trial.
            var now = new TimeSpan(DateTime.Now.Ticks);
            var date = new TimeSpan(ClientLicense.GetUpdateTill().Ticks);

            var difference = date.Subtract(now);

            return difference.Days;
        }

        // Build date of the program
        private DateTime BuildTime;

        private void UpdateLicenseFromServer()
        {
            try
            {
                // The per-user folder is created first; the platform check then picks the folder
                // actually used, and that one is created too.
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string path = folder + System.IO.Path.DirectorySeparatorChar + (Shared.Helper.PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex");

                // Create Folder if not existing
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            
                // Windows uses the shared application-data folder; the others use the
                // per-user one.
                if(Shared.Helper.PlatformHelper.RunningPlatform() != Platform.Windows) {
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    path = folder + System.IO.Path.DirectorySeparatorChar + (Shared.Helper.PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex");
                } else {
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    path = folder + System.IO.Path.DirectorySeparatorChar + (Shared.Helper.PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex");
                }
                // Ensure, folder is existing
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                // Installs that are already licensed skip the server check.
                if (ClientLicense.IsLicensed)
                {
                    return;
                }

                try
                {
                    string status = String.Empty;

                    ClientLicense.ValidateAgainstServer(ClientLicense.InstallKey, Helpers.ProxyHelper.GetProxy(), out status);
                }
                catch (System.Net.WebException webEx)
                {

                    // A failed request with no response is ignored; only a proxy authentication
                    // header leads to a message for the user.
                    if (webEx.Response == null) return;
                    var auth = webEx.Response.Headers[System.Net.HttpResponseHeader.ProxyAuthenticate];
                    if (!string.IsNullOrEmpty(auth))
                    {
                        Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = Resources.Texte.No_Internet, ErrorTitle = Resources.Texte.Information });
                    }

                }
            }
            catch (LomaCons.InstallKey.Common.NotLicensedException)
            { }
        }

        private bool CanGetUpdates()
        {
            // True when the update-till date is later than the build time.
            return ClientLicense.GetUpdateTill() > BuildTime;
        }
    }
}
