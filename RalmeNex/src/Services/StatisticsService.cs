/*
 * Turns application bus messages into usage statistics. The constructor creates the statistics
 * backend, subscribes one handler per message type and then calls Start with the platform name.
 * From then on, each handler translates its message into one of these calls: TrackEvent,
 * TrackException, SetLicence, ToggleAutoSync or Stop. Event categories and event names are the
 * ToString text of two private enums, and most handlers ignore the message body.
 */
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Helper;
using RalmeNex.Statistics;
using System;

namespace RalmeNex.Services
{
    public class StatisticsService {
        /// <summary>
        /// Created in the constructor and afterwards used only from bus callbacks, which may run on
        /// whatever thread sent the message.
        /// </summary>
        private IStatistics statistics;

        /// <summary>
        /// Member names are sent as text via ToString, so renaming a member changes the reported
        /// category string.
        /// </summary>
        private enum EventCategories {
            Manual,
            Automation,
            BrowserUsage
        }

        /// <summary>
        /// Names are reported exactly as written, underscores included, e.g. "Run_Test" and
        /// "Record_Test".
        /// </summary>
        private enum EventTypes {
            Live,
            Compare,
            Screenshot,
            Analytics,
            Selenium,
            UseLocal,
            UseVM,
            Extract,
            Launch,
            Download,
            CreateVM,
            LaunchVM,
            Record_Test,
            Run_Test
        }

        /// <summary>
        /// Each instance subscribes anew, so two instances would report every event twice. The
        /// static buses hold delegates to this instance and so keep it alive.
        /// </summary>
        public StatisticsService() {
            statistics = new Statistics.Statistics();

            if (statistics != null) {
                Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
                Bus<ExceptionOccured>.Instance.MessageRecieved += ExceptionOccured;

                Bus<NewLiveTestAvailable>.Instance.MessageRecieved += NewLiveTestAvailable;
                Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved += NewScreenshotTestAvailable;
                Bus<NewCompareTestAvailable>.Instance.MessageRecieved += NewCompareTestAvailable;
                Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved += NewAnalyticsTestAvailable;
                Bus<NewSeleniumGridAvailable>.Instance.MessageRecieved += NewSeleniumGridAvailable;
                Bus<NewBrowserRunning>.Instance.MessageRecieved += NewBrowserRunning;
                Bus<TestRecordRequested>.Instance.MessageRecieved += TestRecordRequested;

                Bus<RequestTestRun>.Instance.MessageRecieved += TestRunRequested;

                Bus<RequestProgramClose>.Instance.MessageRecieved += ProgramCloseRequested;
                Bus<SettingsAvailable>.Instance.MessageRecieved += SettingsAvailable;

                // Start is called only after every handler is attached, and it receives the name
                // of the platform enum value.
                statistics.Start(PlatformHelper.RunningPlatform().ToString());

            }
        }
        private void SettingsAvailable(object sender, BusEventArgs<SettingsAvailable> e) {
            // The flag is inverted: DisableCommunication true turns auto-sync off, and false turns
            // it on.
            statistics.ToggleAutoSync(!e.Message.DisableCommunication);
        }

        private void ProgramCloseRequested(object sender, BusEventArgs<RequestProgramClose> e) {
            statistics.Stop(ProxyHelper.GetProxy());
        }

        private void TestRunRequested(object sender, BusEventArgs<RequestTestRun> e) {
            statistics.TrackEvent(EventCategories.Automation.ToString(), EventTypes.Run_Test.ToString());
        }

        private void TestRecordRequested(object sender, BusEventArgs<TestRecordRequested> e) {
            statistics.TrackEvent(EventCategories.Automation.ToString(), EventTypes.Record_Test.ToString());
        }

        private void NewBrowserRunning(object sender, BusEventArgs<NewBrowserRunning> e) {

            // Exactly one usage event is sent per message: UseLocal for a local browser and UseVM
            // otherwise, each with the browser name as label.
            if (e.Message.IsLocal)
                statistics.TrackEvent(EventCategories.BrowserUsage.ToString(), EventTypes.UseLocal.ToString(), e.Message.Browser);
            else
                statistics.TrackEvent(EventCategories.BrowserUsage.ToString(), EventTypes.UseVM.ToString(), e.Message.Browser);

            // Each timing is sent only when both its start and its finish are set; a finish 12.5 s
            // after start reports 12.5. Download, Extract and Launch are checked independently, so
            // one message yields one to four events.
            if (e.Message.DownloadStarted.HasValue && e.Message.DownloadFinished.HasValue)
                statistics.TrackEvent(EventCategories.BrowserUsage.ToString(), EventTypes.Download.ToString(), (e.Message.DownloadFinished.Value - e.Message.DownloadStarted.Value).TotalSeconds);

            if (e.Message.ExtractStarted.HasValue && e.Message.ExtractFinished.HasValue)
                statistics.TrackEvent(EventCategories.BrowserUsage.ToString(), EventTypes.Extract.ToString(), (e.Message.ExtractFinished.Value - e.Message.ExtractStarted.Value).TotalSeconds);

            if (e.Message.LaunchStarted.HasValue && e.Message.LaunchFinished.HasValue)
                statistics.TrackEvent(EventCategories.BrowserUsage.ToString(), EventTypes.Launch.ToString(), (e.Message.LaunchFinished.Value - e.Message.LaunchStarted.Value).TotalSeconds);

            
        }

        /// <summary>
        /// This handler and the four after it each record one Manual event named after the kind of
        /// item that became available, without reading the message.
        /// </summary>
        private void NewSeleniumGridAvailable(object sender, BusEventArgs<NewSeleniumGridAvailable> e) {
            statistics.TrackEvent(EventCategories.Manual.ToString(), EventTypes.Selenium.ToString());
        }

        private void NewAnalyticsTestAvailable(object sender, BusEventArgs<NewAnalyticsTestAvailable> e) {
            statistics.TrackEvent(EventCategories.Manual.ToString(), EventTypes.Analytics.ToString());
        }

        private void NewScreenshotTestAvailable(object sender, BusEventArgs<NewScreenshotTestAvailable> e) {
            statistics.TrackEvent(EventCategories.Manual.ToString(), EventTypes.Screenshot.ToString());
        }

        private void NewCompareTestAvailable(object sender, BusEventArgs<NewCompareTestAvailable> e) {
            statistics.TrackEvent(EventCategories.Manual.ToString(), EventTypes.Compare.ToString());
        }

        private void NewLiveTestAvailable(object sender, BusEventArgs<NewLiveTestAvailable> e) {
            statistics.TrackEvent(EventCategories.Manual.ToString(), EventTypes.Live.ToString());
        }

        private void ExceptionOccured(object sender, BusEventArgs<ExceptionOccured> e) {
            // Unlike the other handlers, this one goes through TrackException, adding the current
            // proxy to the exception details taken from the message.
            statistics.TrackException(e.Message.ClassName, e.Message.MethodName, e.Message.Exception, ProxyHelper.GetProxy(), e.Message.Log,e.Message.StackTrace);
        }

        private void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e) {
            statistics.SetLicence(e.Message.ProgramVersion, e.Message.LicenceKey, e.Message.VersionNumber);
        }
    }
}
