/*
 * Runs a screenshot test across a list of browsers and compares each page's layout against a base
 * browser. A NewScreenshotTestAvailable message builds one result view per browser, or two for a
 * mobile browser, sets each to WAITING and opens the first through BrowserManager. BrowserManager
 * events then move each view along: a RUNNING status asks for a screenshot, and a finished
 * screenshot is saved, cropped and thumbnailed before layout data is requested. Layout data starts
 * a background comparison and closes the browser, and its QUIT status opens the next WAITING view.
 * resultsViews and layoutData are shared by the handlers and the comparison threads;
 * comparisonLock keeps comparisons to one at a time.
 */
using RalmeNex.API;
using RalmeNex.API.Events;
using RalmeNex.API.Models;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Resources;
using RalmeNex.UI;
using RalmeNex.Views;
using Eto.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using RalmeNex.Shared.Models;
using System.Xml.Serialization;
using System.Xml;
using System.Diagnostics;

namespace RalmeNex.Controller
{
    /// <summary>
    /// Each BrowserManager handler first compares the event's CallingType with this class's name,
    /// which is the caller name passed to OpenBrowser, and ignores events that do not match.
    /// </summary>
    public class ScreenshotResultsController : BaseController
    {
        private static ILog log = LogManager.GetLogger(typeof(ScreenshotResultsController));
        private BrowserManager browserManager = BrowserManager.GetBrowserManager();
        private IScreenshotResultsView view;
        /// <summary>
        /// Holds the state of each result view for the current test and is replaced for every new
        /// test. Its first key becomes the default base view, and the first WAITING entry found is
        /// the one opened next.
        /// </summary>
        private IDictionary<IScreenshotResultView, ScreenshotState> resultsViews = new Dictionary<IScreenshotResultView, ScreenshotState>();
        /// <summary>
        /// Holds the node tables received per view. It is created in NewScreenshotTestAvailable and
        /// stays null until the first test begins. Because entries are added with Add, a second
        /// layout event for the same view would throw.
        /// </summary>
        private IDictionary<IScreenshotResultView, LayoutData> layoutData;
        private ScreenshotTestModel currentScreenshotTest;
        /// <summary>
        /// Thumbnail bounds: an image taller than wide is scaled to this height, and any other
        /// image is scaled to THUMB_WIDTH.
        /// </summary>
        private const int THUMB_HEIGHT = 300;
        private const int THUMB_WIDTH = 200;
        /// <summary>
        /// Only this many browsers are opened when a test starts. Each later browser is opened from
        /// the QUIT status of the one before it.
        /// </summary>
        private const int MAX_BROWSERS = 1;
        /// <summary>
        /// Default pixel tolerance passed to NodeIsEqualWith. A test's own Tolerance replaces it
        /// only when it lies between 1 and 998.
        /// </summary>
        private const int TOLERANCE_PX = 30;
        private TestResults testResults;
        private DateTime testExecutionStarted;
        /// <summary>
        /// Decides whether navigating to TAKE_SCREENSHOT shows the results view. It is set at test
        /// start and at test end, and cleared by a new test request.
        /// </summary>
        private bool resultsAvailable;
        /// <summary>
        /// While set, OpenNextBrowser does nothing, so QUIT events from a cancelled run open no
        /// more browsers.
        /// </summary>
        private bool canceled = false;
        /// <summary>
        /// The view every other view is compared against. It is the first view at test start and is
        /// replaced when the tolerance is changed.
        /// </summary>
        private IScreenshotResultView baseBrowser = null;
        private readonly object comparisonLock = new object();
        /// <summary>
        /// Makes sure the XML and HTML reports are written at most once per test; it is reset for
        /// each new test.
        /// </summary>
        private bool reportsWritten;

        /// <summary>
        /// Sets the starting tolerance, then subscribes to view events, bus messages and browser
        /// manager events for the whole lifetime of the controller.
        /// </summary>
        public ScreenshotResultsController(IScreenshotResultsView view) : base(view)
        {
            this.view = view;
            view.ToleranceValue = TOLERANCE_PX;
            view.ToleranceChanged += View_ToleranceChanged;
            view.NewTest += View_NewTest;

            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;
            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved += NewScreenshotTestAvailable;

            browserManager.OnScreenshotCompleted += BrowserManager_OnScreenshotCompleted;
            browserManager.OnStatusChanged += BrowserManager_OnStatusChanged;
            browserManager.OnProgressChanged += BrowserManager_OnProgressChanged;
            browserManager.OnLayoutData += BrowserManager_OnLayoutData;
        }

        /// <summary>
        /// Cancels the running test. Setting canceled keeps later QUIT handling from opening
        /// browsers, and clearing resultsAvailable hides the results when the navigation message
        /// that follows is handled.
        /// </summary>
        private void View_NewTest(object sender, EventArgs e)
        {
            resultsAvailable = false;
            canceled = true;
            browserManager.CloseVMIfNecessary();
            Bus<ScreenshotTestCanceled>.Instance.SendMessage(this, new ScreenshotTestCanceled());
            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged() { NavigationItem = Enums.NavigationItem.TAKE_SCREENSHOT });
        }

        /// <summary>
        /// Recomputes every comparison against the base browser picked in the view and at the
        /// current tolerance. Tolerance updates in the view are turned off while this runs.
        /// </summary>
        private void View_ToleranceChanged(object sender, EventArgs e)
        {
            view.ToggleToleranceUpdate(false);

            string baseBrowserName = view.GetBaseBrowser();

            // Views are matched by the browser identifier in their configuration. Both views of a
            // mobile browser share one configuration, so the first matching entry is used.
            var baseEntry = resultsViews.Where(o => o.Key.BrowserConfig.browser.Equals(baseBrowserName)).FirstOrDefault();
            // A default KeyValuePair has a null key, so this detects that no view matched the
            // chosen name.
            if (baseEntry.Equals(default(KeyValuePair<IScreenshotResultView, ScreenshotState>)))
                return;

            baseBrowser = baseEntry.Key;

            // The base view is set to COMPARING along with every other view. The comparison loop
            // then finishes it with a difference of -1 and compares all the rest.
            for (var ct = 0; ct < resultsViews.Count; ct++)
            {
                var entry = resultsViews.ElementAt(ct);
                resultsViews[entry.Key] = ScreenshotState.COMPARING;
            }

            ComputeAllPossibleLayoutDifferences();

            view.ToggleToleranceUpdate(true);
        }

        /// <summary>
        /// Compares every COMPARING view against the base view's layout and marks it FINISHED. Once
        /// all views are finished in a command-line run, it writes the report files. If the base
        /// layout has not arrived yet, it returns at once and leaves views in COMPARING; the
        /// comparison started by the base view's own layout event then handles them all.
        /// </summary>
        private void ComputeAllPossibleLayoutDifferences()
        {

            // if we do not have results for baseBrowser then we cannot compare this
            if (!layoutData.ContainsKey(baseBrowser)) return;

            IScreenshotResultView baseBrowserView = baseBrowser;
            LayoutData baseData = layoutData[baseBrowserView];
            int tolerance = view.ToleranceValue;

            // Each pass of the loop must move one view out of COMPARING, or the loop never ends. A
            // view that has no layout data yet would be skipped with continue and picked again; a
            // view is set to COMPARING only once its data is there (the tolerance can be changed
            // only when every view is done).
            while (resultsViews.Any(o => o.Value == ScreenshotState.COMPARING))
            {
                // A fresh search is made on each pass, because MarkResultsViewDone changes the
                // dictionary inside the loop.
                var running = resultsViews.Where(o => o.Value == ScreenshotState.COMPARING).First();
                var resultsView = running.Key;

                LayoutData compareData;
                if (running.Key.Equals(baseBrowser))
                {
                    // A difference of -1 marks the base view, which is not compared with itself.
                    resultsView.setDifference(-1);
                    MarkResultsViewDone(resultsView);
                    continue;
                }
                else if (!layoutData.Keys.Contains(resultsView))
                    continue;
                else
                    compareData = layoutData[resultsView];

                CompareLayouts(baseData, compareData, resultsView, tolerance);
                MarkResultsViewDone(resultsView);
                // Gives each compared view the path of the base screenshot, so the two images can
                // be shown side by side.
                resultsView.BasePath = baseBrowserView.FilePath;
            }

            try
            {
                // Files are written once, only after every view is FINISHED, and only for
                // command-line runs. Comparisons started by layout data run one at a time, but
                // status events may still change the dictionary. An InvalidOperationException from
                // enumerating it is caught and the same check is run once more.
                if (!resultsViews.Any(o => o.Value != ScreenshotState.FINISHED))
                    if (currentScreenshotTest.FromCommandLine && !reportsWritten)
                    {
                        reportsWritten = true;
                        CreateResultsXML();
                        CreateHTMLReport();
                    }
            }
            catch (InvalidOperationException invalidEx)
            {
                if (!resultsViews.Any(o => o.Value != ScreenshotState.FINISHED))
                    if (currentScreenshotTest.FromCommandLine && !reportsWritten)
                    {
                        reportsWritten = true;
                        CreateResultsXML();
                        CreateHTMLReport();
                    }
            }

        }

        /// <summary>
        /// Adds one test case per view to testResults and writes them as result.xml in the save
        /// folder. A view fails when the sum of its deltas, missing-base and missing-compare
        /// entries is above zero. For example, 2 deltas and 1 missing base element give 3, so the
        /// result is Failure with a message holding 3 and the layout-differences text.
        /// </summary>
        private void CreateResultsXML()
        {
            foreach (KeyValuePair<IScreenshotResultView, ScreenshotState> keyValuePair in resultsViews)
            {
                Testcase tc = new Testcase() { Name = keyValuePair.Key.BrowserConfig.name, Executed = "True" };
                int nbTotalDiff = (keyValuePair.Key.Deltas?.Count ?? 0) + (keyValuePair.Key.MissingBase?.Count ?? 0) + (keyValuePair.Key.MissingCompare?.Count ?? 0);
                tc.Result = nbTotalDiff > 0 ? "Failure" : "Success";
                tc.Success = nbTotalDiff > 0 ? "False" : "True";
                tc.Asserts = "1";
                // Each test case's time is the time elapsed since the test started, measured when
                // the case is built. It is not a time per browser.
                TimeSpan tsExecutionTime = DateTime.Now - testExecutionStarted;
                tc.Time = tsExecutionTime.TotalSeconds.ToString();
                if (nbTotalDiff > 0)
                    tc.Failure = new Failure() { Message = "<![CDATA[  " + nbTotalDiff + " " + Texte.Layout_Differences + "]]>", Stacktrace = string.Empty };
                testResults.Testsuite.Results.Testcase.Add(tc);
            }

            TimeSpan tsEndPointTime = DateTime.Now - testExecutionStarted;

            // Errors counts the failed test cases, while Failures and the other counters are fixed
            // at "0".
            testResults.Errors = testResults.Testsuite.Results.Testcase.Where(o => o.Success.Equals("False")).Count().ToString();
            testResults.Failures = "0";
            testResults.Notrun = "0";
            testResults.Inconclusive = "0";
            testResults.Ignored = "0";
            testResults.Skipped = "0";
            testResults.Invalid = "0";

            // The suite fails as soon as any single test case has Success set to "False".
            testResults.Testsuite.Result = testResults.Testsuite.Results.Testcase.Where(o => o.Success.Equals("False")).Count() > 0 ? "Failure" : "Success";
            testResults.Testsuite.Success = testResults.Testsuite.Result.Equals("Success") ? "True" : "False";
            testResults.Testsuite.Time = tsEndPointTime.TotalSeconds.ToString();

            try
            {
                // An existing result.xml in the save folder is replaced, written in UTF-16 as its XML
                // declaration says. Any failure while writing is only logged at debug level.
                if (File.Exists(Path.Combine(currentScreenshotTest.SavePath, "result.xml")))
                    File.Delete(Path.Combine(currentScreenshotTest.SavePath, "result.xml"));

                // The serializer writes into a StringWriter, whose encoding is UTF-16. The file is
                // then written with Encoding.Unicode to match.
                XmlSerializer serializer = new XmlSerializer(typeof(TestResults));
                using (StringWriter textWriter = new StringWriter())
                {
                    using (XmlWriter xmlWriter = XmlWriter.Create(textWriter))
                    {
                        serializer.Serialize(xmlWriter, testResults);
                        File.WriteAllText(Path.Combine(currentScreenshotTest.SavePath, "result.xml"), textWriter.ToString(), System.Text.Encoding.Unicode);
                    }
                }
            }
            catch (Exception e)
            {
                log.Debug("Could not write results file to " + currentScreenshotTest.SavePath, e);
            }
        }

        /// <summary>
        /// Builds an HTML report in a new folder under the save path. The report holds copies of
        /// each screenshot and thumbnail, one differences page per view and an index page listing
        /// all views. The pages are filled in from template files with %NAME% placeholders. When
        /// done, it asks for the program to close, since it runs only for command-line tests.
        /// </summary>
        private void CreateHTMLReport()
        {
            // Because the folder name uses the current tick count, each report gets its own
            // folder, and the File.Copy calls below do not run into existing files.
            string reportFolderPath = Path.Combine(currentScreenshotTest.SavePath, "report_" + DateTime.Now.Ticks.ToString());
            Directory.CreateDirectory(reportFolderPath);
            Directory.CreateDirectory(Path.Combine(reportFolderPath, "img"));
            Directory.CreateDirectory(Path.Combine(reportFolderPath, "img", "thumbnails"));

            // Template files are read by relative path, so they are looked up in the process's
            // current working directory.
            string htmlReport = File.ReadAllText("report.html");
            htmlReport = htmlReport.Replace("%DATE%", DateTime.Now.ToShortDateString());
            htmlReport = htmlReport.Replace("%TIME%", DateTime.Now.ToShortTimeString());

            Directory.CreateDirectory(Path.Combine(reportFolderPath, "differences"));

            string listItemBase = File.ReadAllText("report-list-item.html");
            string listItemView = string.Empty;

            string differencesView = File.ReadAllText("differences.html");

            // The counter starts at 1 and numbers img, thumb and diff files together. Through
            // %COUNTER%, a list item, its images and its differences page share one number.
            int counter = 1;
            foreach(KeyValuePair<IScreenshotResultView, ScreenshotState> resultView in resultsViews)
            {
                File.Copy(resultView.Key.FilePath, Path.Combine(reportFolderPath, "img", "img" + counter + ".png"));
                File.Copy(resultView.Key.ThumbnailFilename, Path.Combine(reportFolderPath, "img", "thumbnails", "thumb" + counter + ".png"));

                // This is the same total used for the XML test case: deltas plus elements missing
                // on either side.
                int nbDifferences = (resultView.Key.MissingBase == null ? 0 : resultView.Key.MissingBase.Count) +
                    (resultView.Key.MissingCompare == null ? 0 : resultView.Key.MissingCompare.Count) +
                    (resultView.Key.Deltas == null ? 0 : resultView.Key.Deltas.Count);

                string differencesPage = differencesView.Replace("%BROWSER%", resultView.Key.BrowserConfig.name).Replace("%RESOLUTION%", currentScreenshotTest.Width + "x" + currentScreenshotTest.Height).Replace("%COUNTER%", counter.ToString()).Replace("%DIFFERENCES%", nbDifferences.ToString());
                string differenceItemBase = File.ReadAllText("difference-item.html");
                string differenceItemView = string.Empty;

                // A view with no Deltas list, such as the base view, gets a plain "0 differences"
                // text instead of items.
                if (resultView.Key.Deltas == null)
                {
                    differenceItemView = "0 " + Texte.Layout_Differences;
                }
                else
                {
                    foreach (Delta resultDelta in resultView.Key.Deltas)
                    {
                        // Builds a call with the compare rectangle first and the base rectangle
                        // second. For example, X=10, Y=20, Width=100, Height=30 with a base of 12,
                        // 20, 100, 30 gives "markOnImages(this, 10,20,100,30,12,20,100,30);".
                        string onclickMethod = "markOnImages(this, " + resultDelta.X + "," + resultDelta.Y + "," + resultDelta.Width + "," + resultDelta.Height + "," + resultDelta.baseX + "," + resultDelta.baseY +
                            "," + resultDelta.baseWidth + "," + resultDelta.baseHeight + ");";
                        // The delta text is HTML-encoded before it goes into the template, while
                        // the onclick call is inserted as it is.
                        differenceItemView += differenceItemBase.Replace("%TEXT%", System.Net.WebUtility.HtmlEncode(resultDelta.GetText())).Replace("%ONCLICK%", onclickMethod);
                    }

                    foreach (NodesTable item in resultView.Key.MissingBase)
                    {
                        // Items for missing elements show only the selector and no position data,
                        // since there is no rectangle on both sides.
                        differenceItemView += differenceItemBase.Replace("%TEXT%", System.Net.WebUtility.HtmlEncode(Texte.Element_Not_Found + " (" + item.p + ")"));
                    }

                    foreach (NodesTable item in resultView.Key.MissingCompare)
                    {
                        differenceItemView += differenceItemBase.Replace("%TEXT%", System.Net.WebUtility.HtmlEncode(Texte.Element_Not_Found + " (" + item.p + ")"));
                    }
                }

                File.WriteAllText(Path.Combine(reportFolderPath, "differences", "diff" + counter + ".html"), differencesPage.Replace("%ITEMS%", differenceItemView));

                listItemView += listItemBase.Replace("%BROWSER%", resultView.Key.BrowserConfig.name).Replace("%RESOLUTION%", currentScreenshotTest.Width + "x" + currentScreenshotTest.Height).Replace("%COUNTER%", counter.ToString()).Replace("%DIFFERENCES%", nbDifferences.ToString());

                counter++;
            }

            File.WriteAllText(Path.Combine(reportFolderPath, "index.html"), htmlReport.Replace("%ITEMS%", listItemView));

            // Program close is requested only after index.html has been written.
            Bus<RequestProgramClose>.Instance.SendMessage(this, new RequestProgramClose());
        }

        /// <summary>
        /// Matches nodes between the two layouts by their selector p. For example, if the base has
        /// selectors A and B and the compare layout has B and C, then A goes to missingBase and C
        /// to missingCompare. Only B is checked with NodeIsEqualWith, and it becomes a Delta if it
        /// differs beyond the tolerance. Results are passed to the view.
        /// </summary>
        private void CompareLayouts(LayoutData baseData, LayoutData compareData, IScreenshotResultView view, int tolerance)
        {
            List<NodesTable> compareDataNodes = compareData.nodes_table;
            List<NodesTable> baseDataNodes = baseData.nodes_table;

            List<NodesTable> missingBase = new List<NodesTable>();
            List<NodesTable> missingCompare = new List<NodesTable>();
            List<Delta> deltas = new List<Delta>();

            #region Check for Missing Base Elements

            // Check for Missing Base Elements
            foreach (NodesTable baseNode in baseDataNodes)
            {
                if (!compareDataNodes.Any(o => o.p.Equals(baseNode.p)))
                {
                    missingBase.Add(baseNode);
                }
            }

            #endregion

            #region Check for Missing Compare Elements

            // Check for Missing Compare Elements
            foreach (NodesTable compareNode in compareDataNodes)
            {
                if (!baseDataNodes.Any(o => o.p.Equals(compareNode.p)))
                {
                    missingCompare.Add(compareNode);
                }
            }

            #endregion

            #region Check for Differences

            // Check For Differences
            foreach (NodesTable compareNode in compareDataNodes)
            {
                // When a selector appears more than once in the base, only its first node is used
                // for the comparison.
                NodesTable baseNode = baseDataNodes.Where(o => o.p.Equals(compareNode.p)).FirstOrDefault();
                if (baseNode == null)
                    continue;

                // NodeIsEqualWith returns the list of reasons for a mismatch, and that list is
                // stored on the Delta.
                if (!compareNode.NodeIsEqualWith(baseNode, tolerance, out List<NodeMissReason> reasons))
                {
                    Delta delta = new Delta()
                    {
                        baseHeight = baseNode.h,
                        baseWidth = baseNode.w,
                        baseX = baseNode.x,
                        baseY = baseNode.y,
                        Height = compareNode.h,
                        Width = compareNode.w,
                        X = compareNode.x,
                        Y = compareNode.y,
                        color = compareNode.color,
                        background = compareNode.background,
                        baseBackground = baseNode.background,
                        baseColor = baseNode.color,
                        Selector = compareNode.p,
                        baseVisible = baseNode.visible,
                        Visible = compareNode.visible,
                        Reasons = reasons
                    };

                    deltas.Add(delta);
                }
            }
            #endregion

            // The count shown is the sum of all three lists. For example, 1 missing, 0 extra and 2
            // deltas give 3.
            view.setDifference(missingCompare.Count + missingBase.Count + deltas.Count);
            view.setCompareData(missingCompare, missingBase, deltas);
        }

        #region BrowserManager Events

        /// <summary>
        /// Stores the layout data of a finished browser and marks its view. The base view is marked
        /// FINISHED with -1, and any other view is set to COMPARING. It then starts a comparison on
        /// a background thread and closes the browser; closing leads to the QUIT status that opens
        /// the next browser.
        /// </summary>
        private void BrowserManager_OnLayoutData(object sender, LayoutEventDataArgs e)
        {
            if (!e.CallingType.Equals(GetType().Name))
                return;

            IScreenshotResultView resultView = resultsViews.Where(o => o.Key.BrowserID == e.BrowserID).First().Key;

            // Adding data and changing state under the lock keeps this from happening in the
            // middle of a running comparison.
            lock (comparisonLock)
            {
                // Add BrowserData
                layoutData.Add(resultView, e.LayoutData);

                // If it is the baseBrowser we are done here
                if (resultView.Equals(baseBrowser))
                {
                    resultView.setDifference(-1);
                    MarkResultsViewDone(resultView);
                }
                else // Mark view that it's has all information and the compare process should start
                    resultsViews[resultView] = ScreenshotState.COMPARING;
            }

            // Comparison runs on a background thread so that the event handler can return and
            // close the browser at once. One comparison runs at a time.
            Thread thread = new Thread(() =>
            {
                // The thread takes the same lock, so it waits until any earlier comparison has
                // finished.
                lock (comparisonLock) ComputeAllPossibleLayoutDifferences();
            });
            thread.IsBackground = true;
            thread.Start();

            // Close browser
            browserManager.CloseBrowser(e.BrowserID, true);
        }

        /// <summary>
        /// A view that is not found leaves FirstOrDefault returning a pair with a null key, and the
        /// update is then skipped.
        /// </summary>
        private void BrowserManager_OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (!e.CallingType.Equals(GetType().Name))
                return;

            IScreenshotResultView resultView = resultsViews.Where(o => o.Key.BrowserID == e.BrowserID).FirstOrDefault().Key;

            if (resultView == null)
                return;

            resultView.setStatus(e.Status);
            resultView.setProgress(e.Percent, e.CurrentMB, e.TotalMB);
        }

        /// <summary>
        /// Acts on a browser's status. RUNNING takes the screenshot. ERROR shows a message chosen
        /// by error code. DOWNLOAD_WEBDRIVER shows a notice once. QUIT opens the next WAITING view,
        /// or ends the test when no views are left to open.
        /// </summary>
        private void BrowserManager_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!e.CallingType.Equals(GetType().Name))
                return;

            if (!resultsViews.Any(o => o.Key.BrowserID == e.BrowserID))
                return;

            IScreenshotResultView resultView = resultsViews.Where(o => o.Key.BrowserID == e.BrowserID).First().Key;
            resultView.setStatus(e.Status);

            // Desktop browsers pass a scaling factor of 0. Mobile browsers use the factor reported
            // by the view.
            double scalingFactor = 0;
            if (resultView.BrowserConfig.isMobileBrowser)
            {
                scalingFactor = view.GetScalingFactor();
            }

            switch (e.Status)
            {
                case BrowserStatus.RUNNING:
                    // Get Screenshot
                    browserManager.GetScreenshot(e.BrowserID, scalingFactor, currentScreenshotTest.DelayMS);
                    break;
                case BrowserStatus.ERROR:
                    if (e.Error == ErrorCode.VIRTUALBOX_CONNECTION_ERROR)
                    {
                        Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage), ErrorTitle = Texte.Information });

                        // For a VirtualBox connection error, VirtualBox.exe is started, but only
                        // if it exists in the application's executable folder.
                        string virtualBox = Path.Combine(Path.GetDirectoryName(ApplicationWrapper.ExecutablePath()), "VirtualBox.exe");
                        if (File.Exists(virtualBox))
                            System.Diagnostics.Process.Start(virtualBox);
                    }
                    else if (e.Error == ErrorCode.SAFARI_OS_MACOS)
                    {
                        Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = Texte.Safari_MacOS, ErrorTitle = Texte.Information });
                    }
                    else if (e.Error == ErrorCode.LAYOUT_NOT_POSSIBLE)
                    {
                        Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage), ErrorTitle = Texte.Information });
                    }
                    else if (e.Error == ErrorCode.LAYOUT_NOT_SUPPORTED)
                    {
                        Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage), ErrorTitle = Texte.Information });
                    }
                    break;
                case BrowserStatus.DOWNLOAD_WEBDRIVER:
                    // The stored setting ensures the download notice is shown only once, not once
                    // per test.
                    if (!SettingsHelper.DownloadNotificationShown)
                    {
                        Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = Texte.Download_Explained, ErrorTitle = Texte.Information });
                        SettingsHelper.DownloadNotificationShown = true;
                    }
                    break;
                case BrowserStatus.QUIT:
                    // When a browser that needs the VM quits, the next WAITING view that also
                    // needs the VM is preferred. Otherwise any WAITING view is opened, and when
                    // none is left the VM is closed and the test is reported finished.
                    if (!resultView.BrowserConfig.CanRunLocalVersion() && resultView.BrowserConfig.runsInVM)
                    {
                        if (resultsViews.Any(o => o.Key.BrowserConfig.runsInVM && !o.Key.BrowserConfig.CanRunLocalVersion() && o.Value == ScreenshotState.WAITING))
                        {
                            KeyValuePair<IScreenshotResultView, ScreenshotState> item = resultsViews.Where(o => o.Key.BrowserConfig.runsInVM && !o.Key.BrowserConfig.CanRunLocalVersion() && o.Value == ScreenshotState.WAITING).First();
                            OpenNextBrowser(item);
                        }
                        else
                        {
                            if (resultsViews.Any(o => o.Value == ScreenshotState.WAITING))
                            {
                                KeyValuePair<IScreenshotResultView, ScreenshotState> nextItem = resultsViews.Where(o => o.Value == ScreenshotState.WAITING).First();
                                OpenNextBrowser(nextItem);
                            }
                            else
                            {
                                // Test end: results become visible again and
                                // ScreenshotTestFinished is broadcast. Comparisons may still be
                                // running on their background threads at this point.
                                resultsAvailable = true;
                                browserManager.CloseVMIfNecessary();
                                Bus<ScreenshotTestFinished>.Instance.SendMessage(this, new ScreenshotTestFinished());
                            }
                        }
                    }
                    else
                    {
                        if (resultsViews.Any(o => o.Value == ScreenshotState.WAITING))
                        {
                            KeyValuePair<IScreenshotResultView, ScreenshotState> runningItem = resultsViews.Where(o => o.Value == ScreenshotState.WAITING).First();
                            // If the next waiting view needs the VM while a VM-only view is still
                            // RUNNING, the test is reported finished here and no browser is
                            // opened.
                            if (runningItem.Key.BrowserConfig.runsInVM && !runningItem.Key.BrowserConfig.CanRunLocalVersion())
                            {
                                if (resultsViews.Any(o => o.Value == ScreenshotState.RUNNING && o.Key.BrowserConfig.runsInVM && !o.Key.BrowserConfig.CanRunLocalVersion()))
                                {
                                    resultsAvailable = true;
                                    browserManager.CloseVMIfNecessary();
                                    Bus<ScreenshotTestFinished>.Instance.SendMessage(this, new ScreenshotTestFinished());
                                    return;
                                }
                            }

                            OpenNextBrowser(runningItem);
                        }
                        else
                        {
                            resultsAvailable = true;
                            browserManager.CloseVMIfNecessary();
                            Bus<ScreenshotTestFinished>.Instance.SendMessage(this, new ScreenshotTestFinished());
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Saves the screenshot on a worker thread, waits for it to finish, then asks for the
        /// layout data of the same browser.
        /// </summary>
        private void BrowserManager_OnScreenshotCompleted(object sender, ScreenshotCompletedEventArgs e)
        {
            if (!e.CallingType.Equals(GetType().Name))
                return;

            // The browser instance is looked up before the thread starts, and the thread receives
            // both it and the view through its closure.
            BrowserInstance browserInstance = browserManager.GetBrowserById(e.BrowserID);
            IScreenshotResultView resultView = resultsViews.Where(o => o.Key.BrowserID == e.BrowserID).First().Key;

            CreateScreenshotSavePath();

            Thread screenshotTask = new Thread(() => { SaveAndCropScreenshot(e.Screenshot, browserInstance, resultView); });
            screenshotTask.IsBackground = true;
            screenshotTask.Start();

            // Layout data is requested once the screenshot is saved, since the comparison and the
            // report need the FilePath that the save sets.
            screenshotTask.Join();
            browserManager.GetLayoutData(e.BrowserID);
        }

        #endregion

        /// <summary>
        /// Writes the screenshot to disk, cropped to the target height unless FullPageHeight is
        /// set. It then makes a thumbnail in a temp file and sets ThumbnailFilename and FilePath on
        /// the view. FilePath is set last, and it is what the comparison and the report use.
        /// </summary>
        private void SaveAndCropScreenshot(byte[] Screenshot, BrowserInstance instance, IScreenshotResultView view)
        {
            // With SavePath "out", browser "firefox" and resolution "1024x768", this gives
            // "out/firefox 1024x768 " followed by the time in yyyy-MM-dd-HH-mm-ss and then ".png".
            string savepath = currentScreenshotTest.SavePath + Path.DirectorySeparatorChar + instance.Browser.browser + " " + view.Resolution + " " + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png";

            // SaveToFile, when set, replaces the generated name, which is made of the browser name,
            // the view's resolution and the current time. With more than one view, each file gets
            // the browser name and the resolution before the extension.
            if (!string.IsNullOrEmpty(currentScreenshotTest.SaveToFile))
                savepath = resultsViews.Count == 1 ? currentScreenshotTest.SaveToFile : Path.ChangeExtension(currentScreenshotTest.SaveToFile, null) + " " + instance.Browser.browser + " " + view.Resolution + Path.GetExtension(currentScreenshotTest.SaveToFile);

            if (!currentScreenshotTest.FullPageHeight)
            {
                Bitmap source = null;
                try
                {
                    // Bytes that Bitmap cannot decode raise an ArgumentException and are replaced
                    // by a blank 100x100 image, so the save and thumbnail steps still run.
                    source = new Bitmap(Screenshot);
                }
                catch (ArgumentException)
                {
                    source = new Bitmap(100, 100, PixelFormat.Format24bppRgb);
                }

                if (source == null)
                {
                    source = new Bitmap(100, 100, PixelFormat.Format24bppRgb);
                }

                // Set Parameters
                int width = 0;
                int height = 0;
                string resolution = view.Resolution;
                // The target height depends on the resolution text. Fullscreen or empty uses the
                // screen size. Landscape uses the configured height times the scaling factor.
                // Portrait swaps width and height. Anything else is parsed as "WxH".
                if (resolution.Equals("Fullscreen") || string.IsNullOrEmpty(resolution))
                {
                    height = this.view.GetScreenHeight();
                    width = this.view.GetScreenWidth();
                }
                else if (resolution.Equals("Landscape"))
                {
                    double scale = this.view.GetScalingFactor();
                    height = Convert.ToInt32(view.BrowserConfig.height * scale);
                    width = Convert.ToInt32(view.BrowserConfig.width * scale);
                }
                else if (resolution.Equals("Portrait"))
                {
                    double scale = this.view.GetScalingFactor();
                    height = Convert.ToInt32(view.BrowserConfig.width * scale);
                    width = Convert.ToInt32(view.BrowserConfig.height * scale);
                }
                else
                {
                    // For "1280x800", the text after the x gives a height of 800 and the text
                    // before it gives a width of 1280.
                    height = Convert.ToInt32(resolution.Substring(resolution.IndexOf("x") + 1));
                    width = Convert.ToInt32(resolution.Substring(0, resolution.IndexOf("x")));
                }

                // Leider kann das Bild nur nach unten geschnitten werden, wenn man
                // die linke obere Ecke nicht verändert.
                var image = source.Clone(new Rectangle(0, 0, source.Width, (height > source.Height ? source.Height : height)));
                using (var s = new MemoryStream())
                {
                    image.Save(s, ImageFormat.Png);
                    image.Dispose();
                    source.Dispose();

                    // The screenshot bytes are replaced with the cropped PNG, so both the file and
                    // the thumbnail below use the cropped image.
                    Screenshot = s.ToArray();
                }
            }

            // Maybe another process is locking the previous file
            try
            {
                File.WriteAllBytes(savepath, Screenshot);
            }
            catch (Exception e)
            {
                // If writing to the chosen path fails, the image goes to a new temp file instead,
                // and FilePath points there.
                savepath = Path.GetTempFileName();
                File.WriteAllBytes(savepath, Screenshot);
            }

            // Neues Image mit Thumbnail Size und Pfad setzen
            Bitmap newBitmap = new Bitmap(Screenshot);
            int tempHeight = 0;
            int tempWidth = 0;

            // Keeps the aspect ratio within the thumbnail bounds. For example, 1280x800 gives
            // width 200 and height 800/1280*200 = 125. For 800x1280, height is 300 and width is
            // 187.5, which Convert.ToInt32 rounds to 188.
            if (newBitmap.Height > newBitmap.Width)
            {
                tempHeight = THUMB_HEIGHT;
                float division = ((float)newBitmap.Width / (float)newBitmap.Height);
                float tempWidthF = division * tempHeight;
                tempWidth = Convert.ToInt32(tempWidthF);
            }
            else
            {
                tempWidth = THUMB_WIDTH;
                float division = ((float)newBitmap.Height / (float)newBitmap.Width);
                float tempHeightF = division * tempWidth;
                tempHeight = Convert.ToInt32(tempHeightF);
            }

            string thumbPath = Path.GetTempFileName();
            Bitmap image2 = new Bitmap(newBitmap, tempWidth, tempHeight, ImageInterpolation.High);
            image2.Save(thumbPath, ImageFormat.Png);
            image2.Dispose();

            view.ThumbnailFilename = thumbPath;
            view.FilePath = savepath;
        }

        /// <summary>
        /// Creates the save folder if needed. Any error is ignored; if the folder is then missing,
        /// writing the screenshot fails and falls back to a temp file.
        /// </summary>
        private void CreateScreenshotSavePath()
        {
            if (!Directory.Exists(currentScreenshotTest.SavePath))
            {
                try
                {
                    Directory.CreateDirectory(currentScreenshotTest.SavePath);
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Progress is set to the number of FINISHED views, against the maximum set to the view
        /// count at test start.
        /// </summary>
        private void MarkResultsViewDone(IScreenshotResultView resultView)
        {
            resultsViews[resultView] = ScreenshotState.FINISHED;
            view.SetProgressValue(resultsViews.Where(o => o.Value == ScreenshotState.FINISHED).Count());
        }

        /// <summary>
        /// Starts a new test. It resets state and the view, builds one WAITING result view per
        /// known browser, makes the first view the base, prepares the XML result skeleton and opens
        /// the first browser.
        /// </summary>
        private void NewScreenshotTestAvailable(object sender, BusEventArgs<NewScreenshotTestAvailable> e)
        {
            canceled = false;
            resultsAvailable = true;
            view.SetVisibility(true);
            view.ClearResultControls();

            currentScreenshotTest = e.Message.ScreenshotTestModel;

            view.Url = currentScreenshotTest.Url;

            // Only a tolerance between 1 and 998 replaces the current value; anything else keeps
            // it.
            if (currentScreenshotTest.Tolerance > 0 && currentScreenshotTest.Tolerance < 999)
                view.ToleranceValue = currentScreenshotTest.Tolerance;

            view.ResetProgressValue();

            // A fresh dictionary is made for each test, so state and layout data from an earlier
            // run are not carried over.
            resultsViews = new Dictionary<IScreenshotResultView, ScreenshotState>();
            layoutData = new Dictionary<IScreenshotResultView, LayoutData>();
            reportsWritten = false;

            foreach (string browser in currentScreenshotTest.Browsers)
            {
                BrowserConfiguration browserConfig = BrowserConfiguration.GetBrowserConfiguration(browser);

                // Browser names with no known configuration are skipped and get no view.
                if (browserConfig == null)
                {
                    continue;
                }

                IScreenshotResultView resultView = view.CreateResultView();
                resultView.BrowserName = browserConfig.name;
                resultView.BrowserIconFilename = browserConfig.GetLogo(false);
                // A mobile browser gets two views, landscape and portrait, with the same
                // configuration.
                resultView.Resolution = browserConfig.isMobileBrowser ? "Landscape" : currentScreenshotTest.Width + "x" + currentScreenshotTest.Height;
                resultView.BrowserConfig = browserConfig;
                resultsViews.Add(resultView, ScreenshotState.WAITING);

                if (browserConfig.isMobileBrowser)
                {
                    IScreenshotResultView mobileResultView = view.CreateResultView();
                    // The portrait view shows the configuration's canIUseVersion instead of its
                    // name, which tells it apart from the landscape view.
                    mobileResultView.BrowserName = browserConfig.canIUseVersion;
                    mobileResultView.BrowserIconFilename = browserConfig.GetLogo(false);
                    mobileResultView.Resolution = "Portrait";
                    mobileResultView.BrowserConfig = browserConfig;
                    resultsViews.Add(mobileResultView, ScreenshotState.WAITING);
                }
            }

            view.SetProgressMax(resultsViews.Count);
            view.AddResultControls(resultsViews.Keys.ToList());
            // The first view created becomes the base browser and is preselected in the view.
            baseBrowser = resultsViews.Keys.First();
            view.SetBrowsers(currentScreenshotTest.Browsers, baseBrowser.BrowserConfig.browser);

            testResults = new TestResults();
            testResults.Name = "RalmeNex Screenshot Test";
            testResults.Total = resultsViews.Count.ToString();

            testExecutionStarted = DateTime.Now;
            // Date and time parts are not zero-padded. For example, 9:05:03 is written as 9:5:3.
            testResults.Date = testExecutionStarted.Year + "-" + testExecutionStarted.Month + "-" + testExecutionStarted.Day;
            testResults.Time = testExecutionStarted.Hour + ":" + testExecutionStarted.Minute + ":" + testExecutionStarted.Second;

            // Env
            testResults.Environment = new TestEnvironment() { Ralmenexversion = Assembly.GetExecutingAssembly().GetName().Version.ToString() };

            // Cultureinfo
            testResults.Cultureinfo = new Cultureinfo() { Currentculture = "en-US", Currentuiculture = "en-US" };

            // Testsuite
            testResults.Testsuite = new Testsuite()
            {
                Type = "Test Project",
                Name = "RalmeNex Visual Tests",
                Executed = "True",
                Results = new Results() { Testcase = new List<Testcase>() }
            };

            bool vboxConnectionFound = false;
            int counter = 0;

            // With MAX_BROWSERS at 1, this opens the first WAITING view and breaks. The
            // vboxConnectionFound check only comes into play with a higher limit, where it keeps a
            // second VM-only browser from starting here.
            for(int i = 0; i < resultsViews.Count; i++)
            {
                var item = resultsViews.ElementAt(i);

                if (item.Value == ScreenshotState.WAITING)
                {
                    if (item.Key.BrowserConfig.runsInVM && !item.Key.BrowserConfig.CanRunLocalVersion() && vboxConnectionFound)
                        continue;

                    OpenNextBrowser(item);

                    counter++;
                    if (counter >= MAX_BROWSERS)
                        break;

                    // We have a hugh limitation: If we are running Windows 7 (-> use local version) as well as Windows 10 (-> use virtual box version), we need to start
                    // the virtual box browser for windows ten first and wait for this browser to finish starting. Otherwise the runtime is horrific because we
                    // try to start more than one browser at once
                    if (item.Key.BrowserConfig.runsInVM && !item.Key.BrowserConfig.CanRunLocalVersion())
                        vboxConnectionFound = true;
                }
            }
        }

        /// <summary>
        /// The results view is shown only on the TAKE_SCREENSHOT page, and only while results are
        /// available.
        /// </summary>
        private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            if(resultsAvailable)
                view.SetVisibility(e.Message.NavigationItem.Equals(Enums.NavigationItem.TAKE_SCREENSHOT));
            else
                view.SetVisibility(false);
        }

        /// <summary>
        /// Marks the view RUNNING and opens its browser with the test's URL and size. It stores the
        /// returned BrowserID, which all later events for this view are matched by.
        /// </summary>
        private void OpenNextBrowser(KeyValuePair<IScreenshotResultView, ScreenshotState> item)
        {
            if (canceled)
                return;

            // Only a view whose resolution is "Portrait" is opened in portrait orientation. Every
            // other view, including desktop views, uses landscape.
            Orientation orientation = Orientation.LANDSCAPE;
            if (item.Key.Resolution.Equals("Portrait"))
                orientation = Orientation.PORTRAIT;

            resultsViews[item.Key] = ScreenshotState.RUNNING;

            item.Key.BrowserID = browserManager.OpenBrowser(
               GetType().Name,
               item.Key.BrowserConfig.browser,
               ProxyHelper.GetCurrentProxyConfiguration(),
               currentScreenshotTest.Url,
               Convert.ToInt32(currentScreenshotTest.Width),
               Convert.ToInt32(currentScreenshotTest.Height),
               orientation,
               false,
               view.GetScalingFactor(),
               false,
               1,
               1,
               string.Empty,
               RemoteControl
            );
        }
    }
}
