/*
 * Runs a page analysis for a single test and shows the results. A new-test message on the bus
 * opens a browser registered under this controller's type name. The browser manager's status event
 * then starts a BackgroundWorker that builds the report. While the report is being built, the
 * report generator's events put HTML, CSS, log and resource problems into the view and into
 * fields. The PDF export later reads those fields together with lastReport. The canceled flag is
 * set by a new-test request and cleared by the next test message; while it is set, a finished
 * report is dropped. Command-line runs save the PDF on their own and ask the program to close once
 * it is written or generation fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using RalmeNex.API;
using RalmeNex.API.Events;
using RalmeNex.API.Exceptions;
using RalmeNex.API.Models;
using RalmeNex.Devices;
using RalmeNex.Enums;
using log4net;
using OpenQA.Selenium;
using RalmeNex.Shared.Helper;
using RalmeNex.CustomEventArgs;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Resources;
using RalmeNex.Views;
using NReco.VideoConverter;
using OpenQA.Selenium.Firefox;
using RalmeNex.Reporting.Data.Elements;
using RalmeNex.Reporting;
using RalmeNex.Statistics;
using RalmeNex.Helpers;
using RalmeNex.UI.Helper;

namespace RalmeNex.Controller
{
    public class AnalyticsResultsController : BaseController
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AnalyticsResultsController));

        private IAnalyticsResultsView view;

        private ReportGenerator reportGenerator;

        /// <summary>
        /// The four lists below are overwritten by the report generator events and copied into each
        /// PDF helper. HTMLProblemList is flattened across resources, while the CSS and resource
        /// lists keep their per-resource grouping.
        /// </summary>
        private AnalyticsTestModel currentAnalyticsTestModel;
        private IList<Problem> HTMLProblemList;
        private IDictionary<Resource, List<Problem>> CSSProblemList;
        private IList<Reporting.Data.Elements.LogEntry> LogEntries;
        private IDictionary<Resource, List<Problem>> ResourceProblemList;

        /// <summary>
        /// Set only when a report finishes without error and the run was not canceled. It is
        /// cleared by a new-test request. While it is null, navigation keeps this view hidden.
        /// </summary>
        private Report lastReport;

        /// <summary>
        /// The manager is shared by all callers, so its status events arrive for other callers'
        /// browsers too and are filtered by calling type name.
        /// </summary>
        private BrowserManager browserManager = BrowserManager.GetBrowserManager();

        private bool canceled = false;

        public AnalyticsResultsController(IAnalyticsResultsView view) : base(view)
        {
            this.view = view;
            view.RefreshResults += View_RefreshResults;
            view.CreatePDF += View_CreatePDF;
            view.NewTest += View_NewTest;

            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved += NewAnalyticsTestAvailable;
            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;

            browserManager.OnStatusChanged += BrowserManager_OnStatusChanged;
        }

        /// <summary>
        /// Setting canceled makes a report that is still generating be discarded when it completes.
        /// Clearing lastReport hides this view on the navigation change sent just below.
        /// </summary>
        private void View_NewTest(object sender, EventArgs e)
        {
            canceled = true;
            lastReport = null;
            Bus<AnalyticsTestCanceled>.Instance.SendMessage(this, new AnalyticsTestCanceled());
            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged
            {
                NavigationItem = Enums.NavigationItem.Analytics
            });
        }

        private void View_CreatePDF(object sender, PDFEventArgs e)
        {
            GeneratePdfFromLastReport(e.FileName, true);
        }

        /// <summary>
        /// A new helper is created per call and gets the field values as they are at call time. Its
        /// PDFDone event leads to Helper_PDFDone. Command-line runs pass false so the file is not
        /// opened.
        /// </summary>
        private void GeneratePdfFromLastReport(string filename, bool openAfterCreation)
        {
            AnalyticsPDFHelper analyticsPDFHelper = new AnalyticsPDFHelper();
            analyticsPDFHelper.PDFDone += Helper_PDFDone;
            analyticsPDFHelper.HTMLProblemList = HTMLProblemList;
            analyticsPDFHelper.CSSProblemList = CSSProblemList;
            analyticsPDFHelper.LogEntries = LogEntries;
            analyticsPDFHelper.ResourceProblemList = ResourceProblemList;
            analyticsPDFHelper.SavePDF(filename, lastReport, openAfterCreation);
        }

        private void Helper_PDFDone(object sender, EventArgs e)
        { 
            view.PdfDone();

            // For a command-line run the program closes only after the PDF is written, not when
            // the report is shown.
            if (currentAnalyticsTestModel.FromCommandLine)
                Bus<RequestProgramClose>.Instance.SendMessage(this, new RequestProgramClose());
        }

        /// <summary>
        /// The current model is sent again on the bus, and this controller subscribes to that
        /// message itself. The whole run therefore restarts through NewAnalyticsTestAvailable: UI
        /// reset, new generator, new browser.
        /// </summary>
        private void View_RefreshResults(object sender, EventArgs e)
        {
            Bus<NewAnalyticsTestAvailable>.Instance.SendMessage(this, new NewAnalyticsTestAvailable
            { AnalyticsTestModel = currentAnalyticsTestModel });
        }

        private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            // The view is visible only when a report exists and the selected item is Analytics.
            // Without a report it stays hidden whatever item is chosen.
            if (lastReport != null)
                view.SetVisibility(e.Message.NavigationItem.Equals(Enums.NavigationItem.Analytics));
            else
                view.SetVisibility(false);
        }

        private void NewAnalyticsTestAvailable(object sender, BusEventArgs<NewAnalyticsTestAvailable> e)
        {
            // Stored before the null checks, so a message with no model or no browsers still
            // replaces the current model and a later refresh re-sends that one. A new test clears
            // the cancel of the last one.
            currentAnalyticsTestModel = e.Message.AnalyticsTestModel;
            canceled = false;

            if (currentAnalyticsTestModel == null || currentAnalyticsTestModel.Browsers == null)
                return;

            // The UI is reset using the number of browsers in the model before any results arrive.
            view.ResetUI(currentAnalyticsTestModel.Browsers.Length);
            view.Url = currentAnalyticsTestModel.Url;
            view.SetVisibility(true);

            // Each test gets a fresh generator with its own event handlers. The worker's DoWork
            // reads this field when it runs.
            reportGenerator = new ReportGenerator();
            reportGenerator.Proxy = ProxyHelper.GetProxy();
            reportGenerator.HostsToIgnore.AddRange(new List<string>());

            reportGenerator.HTMLResultsAvailable += ReportGenerator_HTMLResultsAvailable;
            reportGenerator.CSSResultsAvailable += ReportGenerator_CSSResultsAvailable;
            reportGenerator.LogEntriesAvailable += ReportGenerator_LogEntriesAvailable;
            reportGenerator.ResourceResultsAvailable += ReportGenerator_ResourceResultsAvailable;
            reportGenerator.NewBrowserResultsAvailable += ReportGenerator_NewBrowserResultsAvailable;

            try
            {
                // The type name is the caller id that BrowserManager_OnStatusChanged matches. The
                // open's outcome is reported through the status event, not through a return value.
                browserManager.OpenBrowser(GetType().Name, "CHROME81", ProxyHelper.GetCurrentProxyConfiguration(),
                    currentAnalyticsTestModel.Url, 1024, 768, Orientation.Landscape, true, 1.0, false);
            }
            catch (BrowserAlreadyRunningException ex)
            {
                // A browser still registered for this caller is closed and the open is retried
                // once. A second exception from the retry is not caught here.
                browserManager.CloseMyBrowsers(GetType().Name);

                browserManager.OpenBrowser(GetType().Name, "CHROME81", ProxyHelper.GetCurrentProxyConfiguration(),
                    currentAnalyticsTestModel.Url, 1024, 768, Orientation.Landscape, true, 1.0, false);
            }
            catch (BrowserDownloadingException ex)
            {
                // While the browser is still downloading, only an information message is shown and
                // no browser is opened by this call.
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorTitle = Texte.Information,
                    ErrorText = Texte.Browser_Still_Downloading
                });
            }
        }

        private void BrowserManager_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            // Status events for browsers opened by other callers are ignored.
            if (!e.CallingType.Equals(GetType().Name))
                return; 

            if (e.Status == BrowserStatus.Ready)
            {
                // The log entries are read from the WebDriver before this caller's browsers are
                // closed, since the driver is needed to fetch them.
                BrowserInstance myInstance = browserManager.GetBrowserById(e.BrowserID);
            
                var logEntries = myInstance.WebDriver.GetLogEntries();

                browserManager.CloseMyBrowsers(GetType().Name);

                BackgroundWorker reportGeneratorWorker = new BackgroundWorker();
                reportGeneratorWorker.RunWorkerCompleted += ReportGeneratorWorker_RunWorkerCompleted;
                reportGeneratorWorker.DoWork += ReportGeneratorWorker_DoWork;
                reportGeneratorWorker.RunWorkerAsync(logEntries);
            }
            else if(e.Status == BrowserStatus.Error)
            {
                // On a browser error the report is still generated, with null as the argument, so
                // DoWork builds it without browser log entries.
                BackgroundWorker reportGeneratorWorker = new BackgroundWorker();
                reportGeneratorWorker.RunWorkerCompleted += ReportGeneratorWorker_RunWorkerCompleted;
                reportGeneratorWorker.DoWork += ReportGeneratorWorker_DoWork;
                reportGeneratorWorker.RunWorkerAsync(null);
            }
        }



        /// <summary>
        /// Runs off the UI thread. Selenium log entries are converted into reporting entries, and
        /// the report is built from the current model's URL and browsers. An exception thrown here
        /// reaches the completion handler as e.Error.
        /// </summary>
        private void ReportGeneratorWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<Reporting.Data.Elements.LogEntry> logEntries = new List<Reporting.Data.Elements.LogEntry>();

            if (e.Argument != null)
            {
                IReadOnlyCollection<OpenQA.Selenium.LogEntry> seleniumEntries = (IReadOnlyCollection<OpenQA.Selenium.LogEntry>)e.Argument;

                foreach (OpenQA.Selenium.LogEntry item in seleniumEntries)
                {
                    Reporting.Data.Elements.LogEntry newEntry = new Reporting.Data.Elements.LogEntry();
                    newEntry.Message = item.Message;
                    newEntry.Timestamp = item.Timestamp;
                    // The level is cast by numeric value, so the two LogLevel enums must keep
                    // matching values.
                    newEntry.Level = (Reporting.Data.Elements.LogLevel)item.Level;

                    logEntries.Add(newEntry);
                }
            }

            e.Result = reportGenerator.GenerateReport(new Uri(currentAnalyticsTestModel.Url), currentAnalyticsTestModel.Browsers, 0, logEntries);
        }

        /// <summary>
        /// Returns at once if a new test was requested after this worker started, so a stale report
        /// never replaces the view or lastReport.
        /// </summary>
        private void ReportGeneratorWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (canceled)
                return;

            // A report that failed to build is shown as an error, and a command-line run ends.
            if (e.Error != null)
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorTitle = Texte.Information, ErrorText = e.Error.Message, CloseAfter = currentAnalyticsTestModel.FromCommandLine });
                return;
            }

            Report report = (Report)e.Result;

            // Progress is set to its maximum whatever number of partial-result events arrived
            // before completion.
            lastReport = report;
            view.ToggleUpdateButton(true);
            view.TogglePDFButton(true);
            view.ToggleSummaryButton(true);
            view.ToggleCompatibilityButton(true);
            view.ClearCompatibilityProblems();
            view.ShowCompatibilityProblems(report);
            view.ProgressValue = view.ProgressMax;

            //auto save from command line for quick jobs
            if (currentAnalyticsTestModel.FromCommandLine)
            {
                try
                {
                    // An existing file at the target path is deleted first. Any exception in this
                    // block is dropped, so the loading-finished message below is still sent.
                    if (File.Exists(currentAnalyticsTestModel.SaveToFile))
                        File.Delete(currentAnalyticsTestModel.SaveToFile);

                    GeneratePdfFromLastReport(currentAnalyticsTestModel.SaveToFile, false);
                }
                catch (Exception ex) { }
            }

            if (!canceled)
                Bus<AnalyticsTestLoadingFinished>.Instance.SendMessage(this, new AnalyticsTestLoadingFinished());
        }

        /// <summary>
        /// Each event advances progress by one, capped at ProgressMax so extra events cannot
        /// overflow the bar.
        /// </summary>
        private void ReportGenerator_NewBrowserResultsAvailable(object sender, BrowserUpdatedEventArgs e)
        {
            if (view.ProgressValue < view.ProgressMax)
                view.ProgressValue += 1;
        }

        /// <summary>
        /// The resource grid is cleared and refilled with the latest list, and the same list is
        /// stored for the PDF.
        /// </summary>
        private void ReportGenerator_ResourceResultsAvailable(object sender, ReportUpdatedEventArgs e)
        {
            view.ToggleResourcesButton(true);

            if (view.ProgressValue < view.ProgressMax)
                view.ProgressValue += 1;

            view.ClearResourceProblems();
            view.ShowResourceProblems(e.ProblemList);
            ResourceProblemList = e.ProblemList;
        }

        private void ReportGenerator_LogEntriesAvailable(object sender, LogEntriesUpdatedEventArgs e)
        {
            view.ToggleLogButton(true);

            if (view.ProgressValue < view.ProgressMax)
                view.ProgressValue += 1;

            view.ClearLogProblems();
            view.ShowLogProblems(e.LogEntries);
            LogEntries = e.LogEntries;
        }

        private void ReportGenerator_CSSResultsAvailable(object sender, ReportUpdatedEventArgs e)
        {
            view.ToggleCSSButton(true);

            if (view.ProgressValue < view.ProgressMax)
                view.ProgressValue += 1;

            view.ClearCSSProblems();
            view.ShowCSSProblems(e.ProblemList);
            CSSProblemList = e.ProblemList;
        }

        /// <summary>
        /// Each resource's problems are shown with that resource's content. All problems are also
        /// gathered into one flat list, which replaces HTMLProblemList for the PDF.
        /// </summary>
        private void ReportGenerator_HTMLResultsAvailable(object sender, ReportUpdatedEventArgs e)
        {
            view.ToggleHtmlButton(true);

            if (view.ProgressValue < view.ProgressMax)
                view.ProgressValue += 1;

            view.ClearHTMLProblems();

            List<Problem> htmlProblems = new List<Problem>();
            foreach (KeyValuePair<Resource, List<Problem>> keyValuePair in e.ProblemList)
            {
                view.ShowHTMLProblems(keyValuePair.Value, keyValuePair.Key.Content);
                htmlProblems.AddRange(keyValuePair.Value);
            }
            HTMLProblemList = htmlProblems;
        }
    }
}
