/*
 * Checks a platform-specific text file on the web for a newer program version and publishes the
 * result on the message bus. Licence details arrive in ProgramVersionChanged messages and are kept
 * in three fields, which decide whether an expired-updates reminder is sent first. A
 * RequestUpdateCheck message starts the check, which downloads on a BackgroundWorker and posts
 * UpdateCheckResultsAvailable from its completion handler.
 */
using System;
using System.ComponentModel;
using System.Net;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using log4net;
using log4net.Repository.Hierarchy;

namespace RalmeNex.Helpers
{
    public class UpdateService
    {
        /// <summary>
        /// These defaults hold until the first ProgramVersionChanged message, so a check before
        /// then treats updates as not allowed and sends the reminder.
        /// </summary>
        bool canDownloadUpdates = false;
        bool isExpiredTrial = false;
        bool isSubscription = false;

        public UpdateService()
        {
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
            Bus<RequestUpdateCheck>.Instance.MessageRecieved += RequestUpdateCheck;
        }

        private void RequestUpdateCheck(object sender, BusEventArgs<RequestUpdateCheck> e)
        {
            CheckForUpdate();
        }

        private void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            canDownloadUpdates = e.Message.CanDownloadUpdates;
            // A trial counts as expired once its days left reach zero or below: a trial with 0
            // days left is expired, one with 1 is not.
            isExpiredTrial = (e.Message.ProgramVersion == ProgramVersion.Trial ||
                             e.Message.ProgramVersion == ProgramVersion.SubscriptionTrial) && !(e.Message.TrialDaysLeft > 0);
            isSubscription = e.Message.IsSubscription;
        }
        private void CheckForUpdate()
        {
            // Turning off communication stops both the reminder and the download.
            if(SettingsHelper.DisableCommunication)
                return;

            if (!SettingsHelper.HideUpdateReminder)
            {
                // When updates are not allowed, only licences that are neither expired trials nor
                // subscriptions get the reminder.
                if (!canDownloadUpdates)
                {
                    if(!isExpiredTrial && !isSubscription)
                        Bus<RequestUpdatesExpiredNotification>.Instance.SendMessage(this, new RequestUpdatesExpiredNotification());
                }
            }
            // The reminder above does not depend on this setting; only the download does.
            if (!SettingsHelper.AutomaticUpdateCheck) return;

            // The worker runs the download off the calling thread; where RunWorkerCompleted is
            // raised depends on the synchronization context of the thread that started it.
            var checkForUpdateWorker = new BackgroundWorker();
            checkForUpdateWorker.DoWork += checkForUpdateWorker_DoWork;
            checkForUpdateWorker.RunWorkerCompleted += checkForUpdateWorker_RunWorkerCompleted;
            checkForUpdateWorker.RunWorkerAsync();
        }

        private void checkForUpdateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On an unlisted platform DoWork sets no result, so this is null and a null message is
            // sent. An answer that could not be read counts as no update available.
            var results = e.Error == null ? (UpdateCheckResultsAvailable)e.Result : new UpdateCheckResultsAvailable();
            Bus<UpdateCheckResultsAvailable>.Instance.SendMessage(this, results);
        }

        private void checkForUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            switch (PlatformHelper.RunningPlatform())
            {
                case Platform.Windows:
                    e.Result = CheckForUpdateManually(PlatformHelper.IsMultibrowser ? "https://www.sister.example/Updater/windows/windows.txt" : "https://www.vendor.example/Updater/windows/windows.txt");
                    break;
                case Platform.Linux:
                    e.Result = CheckForUpdateManually(PlatformHelper.IsMultibrowser ? "https://www.sister.example/Updater/linux64/linux64.txt" : "https://www.vendor.example/Updater/linux64/linux64.txt");
                    break;
                case Platform.Mac:
                    e.Result = CheckForUpdateManually(PlatformHelper.IsMultibrowser ? "https://www.sister.example/Updater/macos/macos.txt" : "https://www.vendor.example/Updater/macos/macos.txt");
                    break;
            }
        }

        private UpdateCheckResultsAvailable CheckForUpdateManually(string url)
        {
            var result = new UpdateCheckResultsAvailable();
            using (var webClient = new WebClient())
            {
                // Uses the same proxy choice as the rest of the program, including a null proxy on
                // Linux when none is set.
                webClient.Proxy = ProxyHelper.GetProxy();

                string newVersionText = string.Empty;

                try
                {
                    // Any download failure, such as a network or proxy error, is reported as no
                    // update.
                    newVersionText = webClient.DownloadString(new Uri(url));
                }
                catch (Exception)
                {
                    result.UpdateAvailable = false;
                    return result;
                }

                // The file is expected as "version|download address"; a missing second part or bad
                // version text throws here, outside the try, and the check ends without an update.
                var versionInfo = newVersionText.Split('|');
                var currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                var newVersion = new Version(versionInfo[0]);

                if (newVersion > currentVersion)
                {
                    result.CurrentVersion = currentVersion.ToString();
                    result.NewVersion = newVersion.ToString();
                    result.UpdateUrl = versionInfo[1];
                    result.UpdateAvailable = true;
                }
                else result.UpdateAvailable = false;
            }
            return result;
        }
    }
}
