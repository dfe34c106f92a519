/*
 * Records traffic on the application's message bus to log4net. The constructor attaches one
 * handler per message type to each type's shared Bus<T>.Instance. From then on, each published
 * message of those types is written as a warning with its runtime type name, and for some types
 * one or two of its fields. The two public Log overloads let other code write to the same logger:
 * text alone as a warning, text with an exception as an error. Everything goes through the single
 * logger held in the log field.
 */
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using log4net;
using System;

namespace RalmeNex.Services
{
    public class LoggingService
    {
        /// <summary>
        /// API
        /// </summary>
        public LoggingService()
        {
            // Handlers attach to the singleton instance of each generic bus, so one instance of
            // this service sees messages from every publisher. Each further instance adds another
            // full set of handlers, so each message is logged once per instance. Nothing here
            // detaches them.
            Bus<BrowserConfigurationsAvailable>.Instance.MessageRecieved += BrowserConfigurationsAvailable;
            Bus<ErrorMessageRequested>.Instance.MessageRecieved += ErrorMessageRequested;
            Bus<HistoryAvailable>.Instance.MessageRecieved += HistoryAvailable;
            Bus<LicenseUpdateRequested>.Instance.MessageRecieved += LicenseUpdateRequested;
            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;
            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved += NewAnalyticsTestAvailable;
            Bus<NewCompareTestAvailable>.Instance.MessageRecieved += NewCompareTestAvailable;
            Bus<NewLiveTestAvailable>.Instance.MessageRecieved += NewLiveTestAvailable;
            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved += NewScreenshotTestAvailable;
            Bus<ProcessCommandLineArguments>.Instance.MessageRecieved += ProcessCommandLineArguments;
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
            // Messages of type RecentCompareTestsAvailable are routed to the handler named
            // RecentCompareTestAvailable.
            Bus<RecentCompareTestsAvailable>.Instance.MessageRecieved += RecentCompareTestAvailable;
            Bus<RecentLiveTestsAvailable>.Instance.MessageRecieved += RecentLiveTestsAvailable;
            Bus<RequestProgramClose>.Instance.MessageRecieved += RequestProgramClose;
            Bus<RequestUpdateCheck>.Instance.MessageRecieved += RequestUpdateCheck;
            Bus<RequestUpdatesExpiredNotification>.Instance.MessageRecieved += RequestUpdatesExpiredNotification;
            Bus<SettingsAvailable>.Instance.MessageRecieved += SettingsAvailable;
            Bus<SpeedDialBrowserChanged>.Instance.MessageRecieved += SpeedDialBrowserChanged;
            Bus<UpdateCheckResultsAvailable>.Instance.MessageRecieved += UpdateCheckResultsAvailable;
        }

        /// <summary>
        /// API
        /// </summary>
        /// <param name="message"></param>
        public void Log(string message)
        {
            // Free text goes out at Warn, the same level every bus handler below uses, so all of
            // this service's output passes or fails one threshold together.
            log.Warn(message);
        }

        /// <summary>
        /// API
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public void Log(string message, Exception ex)
        {
            // The exception is handed to log4net separately from the text, so the configured
            // layout decides how its details follow the message.
            log.Error(message, ex);
        }

        #region Bus Event Handler(s)

        private void ProcessCommandLineArguments(object sender, BusEventArgs<ProcessCommandLineArguments> e)
        {
            // Only the message's full type name is recorded; none of its content is.
            log.Warn(e.Message.GetType().ToString());
        }

        private void UpdateCheckResultsAvailable(object sender, BusEventArgs<UpdateCheckResultsAvailable> e)
        {
            // The bool prints as True or False after the type name.
            log.Warn($"{e.Message.GetType().ToString()}: UpdateAvailable? {e.Message.UpdateAvailable}");
        }

        private void SpeedDialBrowserChanged(object sender, BusEventArgs<SpeedDialBrowserChanged> e)
        {
            log.Warn(e.Message.GetType().ToString());
        }

        private void SettingsAvailable(object sender, BusEventArgs<SettingsAvailable> e)
        {
            log.Warn(e.Message.GetType().ToString());
        }

        private void RequestUpdatesExpiredNotification(object sender, BusEventArgs<RequestUpdatesExpiredNotification> e)
        {
            log.Warn(e.Message.GetType().ToString());
        }

        private void RequestUpdateCheck(object sender, BusEventArgs<RequestUpdateCheck> e)
        {
            log.Warn(e.Message.GetType().ToString());
        }

        private void RequestProgramClose(object sender, BusEventArgs<RequestProgramClose> e)
        {
            log.Warn(e.Message.GetType().ToString());
        }

        private void RecentLiveTestsAvailable(object sender, BusEventArgs<RecentLiveTestsAvailable> e)
        {
            log.Warn(e.Message.GetType().ToString());
        }

        private void RecentCompareTestAvailable(object sender, BusEventArgs<RecentCompareTestsAvailable> e)
        {
            log.Warn(e.Message.GetType().ToString());
        }

        private void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            // ProgramVersion is interpolated as is, so a null value leaves the text after the
            // colon empty.
            log.Warn($"{e.Message.GetType().ToString()}: {e.Message.ProgramVersion}");
        }

        private void NewScreenshotTestAvailable(object sender, BusEventArgs<NewScreenshotTestAvailable> e)
        {
            // Builds a comma list with a trailing comma. For example, browsers A and B give
            // "A,B,", so the line ends with "url - A,B,". An empty collection leaves nothing after
            // the dash. A null collection makes the foreach throw out of this handler.
            string browsers = string.Empty;
            foreach (var browser in e.Message.ScreenshotTestModel.Browsers)
            {
                browsers += browser + ",";
            }

            log.Warn($"{e.Message.GetType().ToString()}: {e.Message.ScreenshotTestModel.Url} - {browsers}");
        }

        private void NewLiveTestAvailable(object sender, BusEventArgs<NewLiveTestAvailable> e)
        {
            // Unlike the test handlers that take a browser list, a live test carries one browser,
            // logged before an arrow pointing at its URL.
            log.Warn($"{e.Message.GetType().ToString()}: {e.Message.LiveTestModel.Browser} -> {e.Message.LiveTestModel.Url}");
        }

        private void NewCompareTestAvailable(object sender, BusEventArgs<NewCompareTestAvailable> e)
        {
            // Same list building as the screenshot handler, with the same trailing comma and the
            // same behaviour on empty or null input.
            string browsers = string.Empty;
            foreach (var browser in e.Message.CompareTestModel.Browsers)
            {
                browsers += browser + ",";
            }

            log.Warn($"{e.Message.GetType().ToString()}: {e.Message.CompareTestModel.Url} - {browsers}");
        }

        private void NewAnalyticsTestAvailable(object sender, BusEventArgs<NewAnalyticsTestAvailable> e)
        {
            // Only the URL of the analytics test is recorded.
            log.Warn($"{e.Message.GetType().ToString()}: {e.Message.AnalyticsTestModel.Url}");
        }

        private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            // ToString is called directly on NavigationItem, so a null item throws here instead of
            // logging.
            log.Warn($"{e.Message.GetType().ToString()}: {e.Message.NavigationItem.ToString()}");
        }

        private void LicenseUpdateRequested(object sender, BusEventArgs<LicenseUpdateRequested> e)
        {
            log.Warn(e.Message.GetType().ToString());
        }

        private void HistoryAvailable(object sender, BusEventArgs<HistoryAvailable> e)
        {
            log.Warn(e.Message.GetType().ToString());
        }

        private void ErrorMessageRequested(object sender, BusEventArgs<ErrorMessageRequested> e)
        {
            // The error text is logged at Warn like every other bus message, not at Error as the
            // Log overload with an exception does.
            log.Warn($"{e.Message.GetType().ToString()}: {e.Message.ErrorText}");
        }

        private void BrowserConfigurationsAvailable(object sender, BusEventArgs<BrowserConfigurationsAvailable> e)
        {
            this.log.Warn(e.Message.GetType().ToString());
        }
        #endregion

        #region Members
        /// <summary>
        /// Field initializers run before the constructor body, so the logger exists before any
        /// handler can fire. There is one logger, named after this class.
        /// </summary>
        private ILog log = LogManager.GetLogger(typeof(LoggingService)); 
        #endregion
    }
}
