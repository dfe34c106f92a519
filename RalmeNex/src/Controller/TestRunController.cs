/*
 * Runs recorded browser test cases with Selenium and writes an XML report of the outcome. A run
 * request arrives over the message bus and stores the suite, and optionally a single test case.
 * The run starts either from the view or, for automatic runs, straight away. A BackgroundWorker
 * then loops over the selected browsers and test cases. For each test case it opens a fresh
 * browser through the BrowserManager, replays every step, closes the browser, and records both a
 * per-browser error message and a Testcase entry in the shared TestResults. When the worker
 * completes, the outcome goes to the view, the browsers are closed, and result.xml is written to
 * ResultPath.
 */
using RalmeNex.API;
using RalmeNex.API.Events;
using RalmeNex.API.Models;
using RalmeNex.Enums;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Selenium.General;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using RalmeNex.Helpers;
using RalmeNex.Devices;
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;

namespace RalmeNex.Controller
{
    /// <summary>
    /// Bridges the test-run view, the message bus and the browser manager. The fields below are
    /// written on the UI side and read by the worker thread during a run.
    /// </summary>
    public class TestRunController : BaseController
    {
        private ILog log = LogManager.GetLogger(typeof(TestRunController));

        private ITestRunView view;
        private BrowserSelectionListController browserSelectionListController;
        /// <summary>
        /// Browser launches, closes and status events all go through this manager. Calls pass this
        /// class's name as the calling type, and events are filtered by that same name.
        /// </summary>
        private BrowserManager manager = BrowserManager.GetBrowserManager();

        /// <summary>
        /// Outer key is the browser string and inner key is the test case; the value is the error
        /// text shown when the user selects that test case.
        /// </summary>
        private Dictionary<string, Dictionary<TestCase, string>> errorMap = new Dictionary<string, Dictionary<TestCase, string>>();

        private TestSuite suite;
        /// <summary>
        /// When null, the whole suite is run; otherwise only this test case is run against each
        /// browser.
        /// </summary>
        private TestCase test;
        /// <summary>
        /// A new worker is created for each run; cancellation reaches it only through CancelAsync
        /// and its CancellationPending flag.
        /// </summary>
        private BackgroundWorker testExecutionWorker;
        /// <summary>
        /// Rebuilt by View_RunRequested, filled by ExecuteTestCase on the worker thread, summarised
        /// at the end of DoWork, and serialized in testExecutionWorkerCompleted.
        /// </summary>
        private TestResults testResults;

        /// <summary>
        /// Set when the run starts and used at the end of DoWork to compute the suite duration in
        /// seconds.
        /// </summary>
        private DateTime testExecutionStarted;
        /// <summary>
        /// Becomes true once a RemoteControlEnabled message arrives and is never reset. While true,
        /// the close-after-run behaviour is suppressed.
        /// </summary>
        private bool remoteControlEnabled;

        /// <summary>
        /// Set only by an automatic run request. It makes the completed handler ask the program to
        /// close.
        /// </summary>
        private bool CloseAfterRun = false;
        /// <summary>
        /// Base folder for result.xml and for screenshots. RequestTestRun recomputes it for every
        /// request.
        /// </summary>
        private string ResultPath = string.Empty;

        /// <summary>
        /// The bus and view subscriptions made here stay in place for the controller's lifetime;
        /// nothing in this class unsubscribes them.
        /// </summary>
        public TestRunController(ITestRunView view)
            : base(view)
        {
            this.view = view;
            MessageBus.Bus<RequestTestRun>.Instance.MessageRecieved += RequestTestRun;
            Bus<RequestProgramClose>.Instance.MessageRecieved += RequestProgramClose;
            Bus<RemoteControlEnabled>.Instance.MessageRecieved += RemoteControlEnabled;

            view.RunRequested += View_RunRequested;
            view.CancelRequested += View_CancelRequested;
            view.TestCaseSelected += View_TestCaseSelected;

            // This list's selection is written back into the suite's TestBrowsers whenever the
            // user changes it.
            browserSelectionListController = new BrowserSelectionListController(view.GetBrowserSelectionListView(), true, BrowserCapability.DesktopMode);
            browserSelectionListController.BrowserSelectionUpdated += BrowserSelectionListController_BrowserSelectionUpdated;

            // This handler only updates the status text; waiting for a launched browser is handled
            // separately inside StartNewBrowser.
            manager.OnStatusChanged += Manager_OnStatusChanged;

        }

        private void RemoteControlEnabled(object sender, BusEventArgs<RemoteControlEnabled> e)
        {
            remoteControlEnabled = true;
        }

        private void Manager_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            // Status events for browsers opened by other calling types are ignored, so only
            // browsers launched by this controller change the status line.
            if (!e.CallingType.Equals(GetType().Name)) return;
            string status = string.Empty;
            switch (e.Status)
            {
                case BrowserStatus.Launching: status = RalmeNex.Resources.Texte.Launching; break;
                case BrowserStatus.Downloading: status = RalmeNex.Resources.Texte.Downloading; break;
                case BrowserStatus.Extracting: status = RalmeNex.Resources.Texte.Extracting; break;
                case BrowserStatus.Closing: status = RalmeNex.Resources.Texte.Closing; break;
            }
            // Statuses outside the four listed ones, such as Active or Error, leave status empty
            // and are not shown.
            if (!string.IsNullOrEmpty(status))
            {
                view.UpdateStatus(status, true);
            }
        }

        /// <summary>
        /// Requires suite to have been set by RequestTestRun, since the new browser list is written
        /// straight into its run configuration.
        /// </summary>
        private void BrowserSelectionListController_BrowserSelectionUpdated(object sender, EventArgs e)
        {
            List<string> browserStrings = new List<string>();

            foreach (var br in browserSelectionListController.GetBrowserSelectionSimple())
            {
                browserStrings.Add(br.browser);
            }
            suite.TestRunConfiguration.TestBrowsers = browserStrings;
            // A suite that has never been saved has an empty path and is only updated in memory;
            // otherwise a save request is sent to persist the new browser list.
            if (!string.IsNullOrEmpty(suite.Path)) Bus<SaveTestSuiteRequested>.Instance.SendMessage(this, new SaveTestSuiteRequested() { Suite = suite, Path = suite.Path });
        }

        /// <summary>
        /// Looks up the error text recorded for the selected browser and test case. When there is
        /// no entry, the generic no-errors text is shown instead. A passing test is stored with an
        /// empty message, so it does have an entry.
        /// </summary>
        void View_TestCaseSelected(object sender, TestCaseEventArgs e)
        {
            // Each run starts a new error map; before the first run it is empty.
            if (errorMap.ContainsKey(e.Browser))
            {
                if (errorMap[e.Browser].ContainsKey(e.TestCase))
                {
                    view.ShowTestCaseDetails(errorMap[e.Browser][e.TestCase]);
                    return;
                }
            }

            view.ShowTestCaseDetails(RalmeNex.Resources.Texte.No_Errors);
        }

        /// <summary>
        /// A program close request also stops any run in progress. This includes the close request
        /// that this class itself sends after an automatic run.
        /// </summary>
        private void RequestProgramClose(object sender, BusEventArgs<RequestProgramClose> e)
        {
            CancelTestRun();
        }

        void View_CancelRequested(object sender, EventArgs e)
        {
            CancelTestRun();
        }

        /// <summary>
        /// Cancelling is cooperative. The grid is told to close, the worker is flagged, and this
        /// controller's browsers are closed. The worker notices the flag at its next check, after
        /// the current browser or test case.
        /// </summary>
        void CancelTestRun()
        {
            Bus<RequestSeleniumGridClose>.Instance.SendMessage(this, new RequestSeleniumGridClose());
            // The worker is null only before the first run.
            if (testExecutionWorker != null) testExecutionWorker.CancelAsync();
            // Closing the browsers also raises Closed status events, which release a worker that
            // is blocked in StartNewBrowser.
            manager.CloseMyBrowsers(GetType().Name);
        }

        /// <summary>
        /// Completes the run: reports the outcome to the view, cleans up browsers, writes
        /// result.xml, and optionally closes the program.
        /// </summary>
        void testExecutionWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Bus<RequestSeleniumGridClose>.Instance.SendMessage(this, new RequestSeleniumGridClose());

            // A worker that threw, for example on a browser that never started, ends as a failed run.
            if (!e.Cancelled && e.Error == null)
            {
                // e.Result is read only here, when the run neither was cancelled nor threw,
                // because it holds the Boolean set at the end of DoWork.
                view.TestRunFinished((bool)e.Result);
            }
            else
            {
                view.TestRunFinished(false);
            }

            // Browsers are closed here as well as after each test case, so a run that ended by
            // cancel or exception leaves none open.
            manager.CloseMyBrowsers(GetType().Name);
            manager.CloseVMIfNecessary();

            try
            {
                if (!Directory.Exists(this.ResultPath))
                    Directory.CreateDirectory(this.ResultPath);

                // Any earlier result.xml is removed first, so a failed write leaves no stale
                // report behind.
                if (File.Exists(Path.Combine(ResultPath, @"result.xml")))
                    File.Delete(Path.Combine(ResultPath, @"result.xml"));

                // The results are serialized to a string first and then written to the file in
                // UTF-16, the encoding that the string's XML declaration names. If serialization
                // fails, only a debug log entry is left.
                XmlSerializer xsSubmit = new XmlSerializer(typeof(TestResults));
                using (var sww = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(sww))
                    {
                        xsSubmit.Serialize(writer, testResults);
                        File.WriteAllText(Path.Combine(ResultPath, @"result.xml"), sww.ToString(), System.Text.Encoding.Unicode);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug("Could not write results file to " + this.ResultPath, ex);
            }

            // Only automatic runs close the program, and never once remote control has been
            // enabled. Closing also reaches RequestProgramClose in this class.
            if (CloseAfterRun && !remoteControlEnabled)
            {
                Bus<RequestProgramClose>.Instance.SendMessage(this, new RequestProgramClose());
            }

        }

        /// <summary>
        /// Runs on the worker thread. It visits browsers in the order of TestBrowsers and runs one
        /// test case or all of them per browser. Each test case gets its own browser, opened before
        /// it runs and closed after it. The result marks whether every recorded test case passed.
        /// </summary>
        private void TestExecutionWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            log.Debug("Test Execution Triggered");

            foreach (string browser in suite.TestRunConfiguration.TestBrowsers)
            {
                // Cancellation is checked before each browser and after each test case, so a test
                // case that has started always finishes.
                if (testExecutionWorker.CancellationPending)
                {
                    break;
                }

                bool hasErrors = false;

                BrowserConfiguration config;
                int browserId;
                IRalmeNexWebDriver driver;

                // Single Test Run
                if (test != null)
                {
                    // When recording is on, each test case gets its own video, started before the
                    // browser opens and stopped after it closes.
                    if (view.RecordScreen)
                    {
                        Bus<ScreenRecordingStartRequested>.Instance.SendMessage(this, new ScreenRecordingStartRequested() { Filename = GenerateVideoFilename(browser, test.Name) });
                    }

                    StartNewBrowser(browser, out config, out browserId, out driver);

                    view.UpdateStatus(RalmeNex.Resources.Texte.Running_Test + test.Name, true);
                    log.Debug("Running test " + test.Name + " for " + browser);

                    string errorMessage;
                    // ExecuteTestCase returns true on success, so the negation makes
                    // executionFailed true when any step failed.
                    bool executionFailed = !ExecuteTestCase(driver, suite.TestRunConfiguration, config, test, out errorMessage);
                    // The browser is closed right after the test case, before its result is
                    // stored, so no browser outlives its test.
                    manager.CloseBrowser(browserId, true);

                    if (view.RecordScreen)
                    {
                        Bus<ScreenRecordingStopRequested>.Instance.SendMessage(this, new ScreenRecordingStopRequested());
                    }

                    // Only the first message per browser and test case is kept, so repeating the
                    // same test case does not overwrite it.
                    AddErrorToMap(browser, test, errorMessage);
                    view.MarkTestCase(browser, test, executionFailed);
                    // hasErrors collects failures across all test cases of this browser and
                    // decides how the browser is marked in the view.
                    hasErrors = hasErrors || executionFailed;
                }
                else // Suite Test Run
                {
                    // Steps in this branch match the single-test branch above, repeated for every
                    // test case of the suite in order.
                    foreach (TestCase tc in suite.TestCases)
                    {
                        if (view.RecordScreen)
                        {
                            Bus<ScreenRecordingStartRequested>.Instance.SendMessage(this, new ScreenRecordingStartRequested() { Filename = GenerateVideoFilename(browser, tc.Name) });
                        }

                        StartNewBrowser(browser, out config, out browserId, out driver);

                        view.UpdateStatus(RalmeNex.Resources.Texte.Running_Test + tc.Name, true);
                        log.Debug("Running test " + tc.Name + " for " + browser);

                        string errorMessage;
                        bool executionFailed = !ExecuteTestCase(driver, suite.TestRunConfiguration, config, tc, out errorMessage);
                        manager.CloseBrowser(browserId, true);

                        if (view.RecordScreen)
                        {
                            Bus<ScreenRecordingStopRequested>.Instance.SendMessage(this, new ScreenRecordingStopRequested());
                        }

                        AddErrorToMap(browser, tc, errorMessage);
                        view.MarkTestCase(browser, tc, executionFailed);
                        hasErrors = hasErrors || executionFailed;

                        if (testExecutionWorker.CancellationPending)
                        {
                            break;
                        }

                    }
                }

                // A browser is marked only after all of its test cases ran, or after the run
                // stopped early because of a cancel.
                view.MarkBrowser(browser, hasErrors);
            }

            #region Env

            // Measured from when the run was requested, so browser launch time is included.
            double duration = (DateTime.Now - testExecutionStarted).TotalSeconds;
            // Errors is the number of recorded test cases whose Success is "False". For example, 2
            // failures out of 6 entries gives "2".
            testResults.Errors = testResults.Testsuite.Results.Testcase.Count(o => o.Success.Equals("False")).ToString();
            // The remaining counters are written as fixed "0" values.
            testResults.Failures = "0";
            testResults.Notrun = "0";
            testResults.Inconclusive = "0";
            testResults.Ignored = "0";
            testResults.Skipped = "0";
            testResults.Invalid = "0";

            // The suite result is "Failure" if at least one recorded test case failed. With no
            // recorded test cases it is "Success".
            testResults.Testsuite.Result = testResults.Testsuite.Results.Testcase.Count(o => o.Success.Equals("False")) > 0 ? "Failure" : "Success";

            testResults.Testsuite.Success = testResults.Testsuite.Result.Equals("Success") ? "True" : "False";
            testResults.Testsuite.Time = duration.ToString();

            // Setting e.Cancel makes the completed handler see Cancelled and report the run as
            // failed, whatever the results were.
            e.Cancel = testExecutionWorker.CancellationPending;
            e.Result = testResults.Testsuite.Result.Equals("Success");
            #endregion
        }

        /// <summary>
        /// Builds the path
        /// &lt;RecordScreenDirectory&gt;/Videos/&lt;timestamp&gt;_&lt;browser&gt;_&lt;test&gt;.webm.
        /// The timestamp uses day, month, year, 12-hour hour, minutes and seconds.
        /// </summary>
        private string GenerateVideoFilename(string browser, string testName)
        {
            return Path.Combine(view.RecordScreenDirectory, "Videos", DateTime.Now.ToString("ddMMyyyyhhmmss") + "_" + browser + "_" + testName + ".webm");
        }

        /// <summary>
        /// Launches a browser for this controller and blocks until the manager reports it Active,
        /// Error or Closed. It then returns the browser's configuration, its manager id and its
        /// driver.
        /// </summary>
        void StartNewBrowser(string browser, out BrowserConfiguration config, out int id, out IRalmeNexWebDriver webdriver)
        {
            // The configuration is looked up from the browser string and is later used for the
            // Firefox timeout check and for test case naming.
            config = BrowserConfiguration.GetBrowserConfiguration(browser);
            ManualResetEvent wait = new ManualResetEvent(false);
            // The handler is attached before OpenBrowser is called so that an Active status raised
            // during the call is not missed. Only this controller's browser counts, and an Error or
            // Closed status (a failed launch, or a cancel closing it) ends the wait as well.
            EventHandler<StatusChangedEventArgs> handler = (o, args) =>
            {
                if (args.CallingType == GetType().Name && (args.Status == BrowserStatus.Active || args.Status == BrowserStatus.Error || args.Status == BrowserStatus.Closed)) wait.Set();
            };
            manager.OnStatusChanged += handler;
            // Opens the browser on about:blank at 1024 by 768 in portrait, using the current proxy
            // settings and the view's scaling factor.
            id = manager.OpenBrowser(GetType().Name, browser, ProxyHelper.GetCurrentProxyConfiguration(), "about:blank", 1024, 768, Orientation.PORTRAIT, true, view.GetScalingFactor(), false, 1, 1, "", "");

            // This blocks the worker thread until the browser reports Active, Error or Closed.
            wait.WaitOne();
            manager.OnStatusChanged -= handler;

            // The driver is fetched even when the wait ended on Error or Closed; in that case the
            // later driver calls throw and the test case fails inside ExecuteTestCase.
            BrowserInstance instance = manager.GetBrowserById(id);
            webdriver = instance.WebDriver;
        }

        /// <summary>
        /// Creates the inner dictionary for a browser on first use. A second call for the same
        /// browser and test case is ignored, so the first message wins.
        /// </summary>
        void AddErrorToMap(string browser, TestCase test, string error)
        {
            if (!errorMap.ContainsKey(browser))
            {
                errorMap.Add(browser, new Dictionary<TestCase, string>());
            }

            if (!errorMap[browser].ContainsKey(test))
            {
                errorMap[browser].Add(test, error);
            }
        }

        /// <summary>
        /// Replays one test case on an open driver and appends a Testcase entry to testResults. It
        /// returns false on the first failing step, with errorMessage holding that step's message.
        /// The entry is named &lt;test&gt;_&lt;browser&gt; and its time includes setup and cookie
        /// cleanup.
        /// </summary>
        private bool ExecuteTestCase(IRalmeNexWebDriver webdriver, TestRunConfiguration configuration, BrowserConfiguration browser, TestCase test, out string errorMessage)
        {
            errorMessage = string.Empty;

            DateTime testStart = DateTime.Now;

            try
            {
                // A setup failure here is logged and its message kept in errorMessage. The steps
                // still run, and only their outcome decides testSucceed.
                webdriver.WebDriver.Manage().Window.Maximize();

                // The asynchronous script timeout of 10 seconds is set for every browser except
                // those whose canIUse name is firefox with version 48, 49 or 50.
                if (!(browser.canIUseBrowser.Equals("firefox") && (browser.canIUseVersion.Equals("50") || browser.canIUseVersion.Equals("49") || browser.canIUseVersion.Equals("48"))))
                    webdriver.WebDriver.Manage().Timeouts().AsynchronousJavaScript = TimeSpan.FromSeconds(10);
            }
            catch (Exception ex)
            {
                log.Error("Failed to use webdriver!", ex);
                errorMessage = ex.Message;

                try
                {
                    webdriver.WebDriver.Manage().Cookies.DeleteAllCookies();
                }
                catch (Exception cookieEx)
                {
                    log.Error("Failed to close browser!", cookieEx);
                }
            }

            // The report entry is created even when setup failed, so every executed test case
            // appears in result.xml.
            Testcase testCase = new Testcase()
            {
                Name = test.Name + "_" + browser.browser,
                Executed = "True"
            };

            var testSucceed = true;

            // Steps run in recorded order, and the loop stops at the first failing step.
            foreach (TestStep step in test.TestSteps)
            {
                view.UpdateStatus(RalmeNex.Resources.Texte.Executing + " " + test.Name, true);

                string stepError;
                // The step's message replaces any earlier setup message, so the reported error is
                // the failing step's.
                if (!ExecuteTestStep(webdriver, test, browser.browser, step, out stepError))
                {
                    errorMessage = stepError;
                    testSucceed = false;

                    // On failure a screenshot named <browser>_<test>_<ticks>.png is saved under
                    // ResultPath/Screenshots. Any error while taking or saving it is swallowed so
                    // the result is still recorded.
                    try
                    {
                        ITakesScreenshot screenshotDriver = (ITakesScreenshot)webdriver.WebDriver;
                        Screenshot screenshot = screenshotDriver.GetScreenshot();
                        string screenshotDirectory = Path.Combine(ResultPath, "Screenshots");
                        if (!Directory.Exists(screenshotDirectory)) Directory.CreateDirectory(screenshotDirectory);
                        screenshot.SaveAsFile(Path.Combine(screenshotDirectory, browser.browser + "_" + test.Name + "_" + DateTime.Now.Ticks + ".png"));
                    }
                    catch (Exception)
                    {
                    }

                    break;
                }
            }

            // Cookies are cleared after every test case, whether it passed or failed.
            try
            {
                webdriver.WebDriver.Manage().Cookies.DeleteAllCookies();
            }
            catch (Exception ex)
            {
                log.Error("Failed to close browser!", ex);
            }

            testCase.Result = testSucceed ? "Success" : "Failure";
            testCase.Success = testSucceed ? "True" : "False";
            // Asserts counts the validator steps, of type mb_text_select or mb_element_select,
            // whether or not they ran.
            testCase.Asserts = test.TestSteps.Count(o => o.Type.Equals("mb_text_select") || o.Type.Equals("mb_element_select")).ToString();

            TimeSpan elapsedTime = DateTime.Now - testStart;

            // Seconds as a double formatted with the current culture, for example "3.5" for three
            // and a half seconds.
            testCase.Time = elapsedTime.TotalSeconds.ToString();

            // Only failed test cases get a Failure element; its message is the failing step's text
            // wrapped in CDATA markers.
            if (!testSucceed)
            {
                testCase.Failure = new Failure()
                {
                    Message = "<![CDATA[  " + errorMessage + "]]>",
                    Stacktrace = string.Empty
                };
            }

            // Appended while the worker runs; the summary at the end of DoWork counts these
            // entries.
            testResults.Testsuite.Results.Testcase.Add(testCase);

            return testSucceed;
        }

        /// <summary>
        /// Dispatches on the recorded step type. It returns true with an empty message on success,
        /// and false with a message when a validator finds nothing or any call throws. An unknown
        /// step type matches no case and counts as success.
        /// </summary>
        private bool ExecuteTestStep(IRalmeNexWebDriver driver, TestCase testCase, string browser, TestStep step, out string errorMessage)
        {
            log.Debug("ExecuteTestStep " + step.Type);
            view.UpdateStatus(RalmeNex.Resources.Texte.Executing + " " + step.Type, true);

            try
            {
                switch (step.Type)
                {
                    // Navigation waits for the page to load before the next step, so element
                    // lookups run against the new page.
                    case "mb_navigate":
                        driver.WebDriver.Navigate().GoToUrl(step.ActionData.Url);

                        driver.WaitForPageToLoad();
                        break;
                    case "mb_waitpageload":
                        driver.WaitForPageToLoad();
                        break;
                    case "mb_window_alert":
                        // An alert is always answered positively; a confirm uses the recorded
                        // response, where "1" means accept.
                        driver.SwitchToAlert(true);
                        break;
                    case "mb_window_confirm":
                        driver.SwitchToAlert(step.ActionData.Response.Equals("1"));
                        break;
                    // These five step types share the screenshot branch, so each of them saves a
                    // screenshot into ResultPath/Screenshots.
                    case "mb_window_prompt":
                    case "mb_window_open":
                    case "mb_window_close":
                    case "mb_selector_change":
                    case "mb_screenshot":
                        string screenshotDirectory = Path.Combine(ResultPath, "Screenshots");
                        if (!Directory.Exists(screenshotDirectory)) Directory.CreateDirectory(screenshotDirectory);

                        driver.SaveScreenShot(screenshotDirectory);
                        break;
                    case "mouseout":
                        driver.MouseOut();
                        break;
                    case "mouseover":
                        // Each element step locates its target by window id, document index,
                        // selector type and selector text; a lookup that throws ends in the catch
                        // below as a failed step.
                        IWebElement elementMouseOver = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        driver.MouseOver(elementMouseOver);
                        break;
                    case "mouseup":
                        IWebElement elementMouseUp = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        driver.MouseUp(elementMouseUp);
                        break;
                    case "MouseDown":
                        IWebElement elementMouseDown = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        driver.MouseDown(elementMouseDown);
                        break;
                    // Focus and blur steps are accepted but trigger no browser action.
                    case "focus":
                        break;
                    case "blur":
                        break;
                    case "keypress":
                        IWebElement keypressElement = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);

                        // A keypress with no recorded character is skipped without error.
                        if (!String.IsNullOrEmpty(step.ActionData.Data.Char))
                            keypressElement.SendKeys(step.ActionData.Data.Char);
                        break;
                    case "input":
                        IWebElement inputElement = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        inputElement.SendKeys(step.ActionData.Data.Value);
                        break;
                    case "keyup":
                        IWebElement keyupElement = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        // Only key code 13 sends Enter; every other recorded key code sends
                        // Backspace.
                        keyupElement.SendKeys(
                            step.ActionData.Data.KeyCode == 13
                            ? Keys.Enter
                            : Keys.Backspace);

                        break;
                    case "click":
                        IWebElement clickElement = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        clickElement.Click();
                        break;
                    case "dblclick":
                        IWebElement dblClickElement = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        // A double click goes through the Selenium Actions API, because
                        // IWebElement has no double-click method.
                        Actions dblClick = new Actions(driver.WebDriver);
                        dblClick.DoubleClick(dblClickElement).Build().Perform();
                        break;
                    case "change":
                        IWebElement changeElement = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);

                        // How a change is replayed depends on the element type: a select chooses
                        // by index, radio and checkbox inputs are clicked, file inputs do nothing,
                        // and anything else receives the recorded value as keystrokes.
                        switch (step.ActionData.Element.ElementType)
                        {
                            case "select":
                                driver.SelectFromDropDownByIndex(changeElement, step.ActionData.Data.Index);
                                break;
                            case "input-file":
                                break;
                            case "input-radio":
                                changeElement.Click();
                                break;
                            case "input-checkbox":
                                changeElement.Click();
                                break;
                            default:
                                changeElement.SendKeys(step.ActionData.Data.Value);
                                break;
                        }

                        break;
                    //MediaControl
                    case "play":
                        IWebElement mediaControlPlayElement = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        driver.PerformMediaAction(mediaControlPlayElement, MediaAction.Play, 0d);
                        break;
                    case "pause":
                        IWebElement mediaControlPauseElement = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        driver.PerformMediaAction(mediaControlPauseElement, MediaAction.Pause, 0d);
                        break;
                    case "volumechange":
                        IWebElement mediaControlVolumechangeElement = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        driver.PerformMediaAction(mediaControlVolumechangeElement, MediaAction.VolumeChange, step.ActionData.Data.Volume);
                        break;
                    case "ratechange":
                        IWebElement mediaControlRatechangeElement = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        driver.PerformMediaAction(mediaControlRatechangeElement, MediaAction.RateChange, step.ActionData.Data.PlaybackRate);
                        break;
                    case "seeked":
                        IWebElement mediaControlSeekedElement = driver.FindElement(step.ActionData.Element.Document.WindowId, step.ActionData.Element.Document.Index, step.ActionData.Element.Selector.SelectorType, step.ActionData.Element.Selector.SelectorText);
                        driver.PerformMediaAction(mediaControlSeekedElement, MediaAction.Seeked, step.ActionData.Data.CurrentTime);
                        break;
                    //Validators   
                    case "mb_text_select":
                        // A non-negative response index switches into the frame at that index; -1
                        // or lower returns to the top-level document.
                        if (step.Response.Index > -1)
                        {
                            driver.WebDriver.SwitchTo().Frame(step.Response.Index);
                        }
                        else
                        {
                            driver.WebDriver.SwitchTo().DefaultContent();
                        }

                        // Searches every element below body whose text contains the expected text.
                        // Both sides are lower-cased, with translate applied to the page text and
                        // ToLower to the expected text, so for A–Z the match ignores case.
                        // ToXPathLiteral quotes the text so that quotes inside it do not break the
                        // expression.
                        var textSelectResult = driver.WebDriver.FindElements(By.XPath("/html/body//*[contains(translate(.,'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')," + ToXPathLiteral(step.Response.Text.ToLower()) + ")]"));

                        // Any match, even one in a nested element, is enough for the validator to
                        // pass.
                        if (textSelectResult.Count == 0)
                        {
                            errorMessage = RalmeNex.Resources.Texte.Text_Not_Found + " '" + step.Response.Text + "'";
                            return false;
                        }

                        break;
                    case "mb_element_select":
                        // The element validator passes when the CSS selector matches at least one
                        // element in the current frame or document.
                        var elementSelectResult = driver.WebDriver.FindElements(By.CssSelector(step.Response.Selector));

                        if (elementSelectResult.Count == 0)
                        {
                            errorMessage = RalmeNex.Resources.Texte.Element_Not_Found + " '" + step.Response.Selector + "'";
                            return false;
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                log.Error("Error executing step", exc);
                // Any exception thrown by a step, such as an element not found, becomes a failed
                // step whose message names the step type followed by the exception text.
                errorMessage = "Failed to " + step.Type + " because: " + Environment.NewLine + exc.Message;
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Turns a string into an XPath string literal. Single quotes are used when the text has
        /// none, double quotes when it has no double quote, and otherwise concat joins pieces with
        /// each single quote written as "'". For example, a'b"c becomes concat('a',"'",'b"c').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            // Each single quote closes the current literal, adds a double-quoted single quote, and
            // opens a new literal.
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }


        /// <summary>
        /// Starts a run: resets the error map and the report header, shows the suite in the view,
        /// and starts a new background worker. It relies on RequestTestRun having set suite and
        /// test.
        /// </summary>
        void View_RunRequested(object sender, EventArgs e)
        {
            errorMap = new Dictionary<string, Dictionary<TestCase, string>>();
            testResults = new TestResults();

            testResults.Name = suite.Path;
            // Total is the number of test cases times the number of browsers; for example, 4 test
            // cases on 3 browsers gives "12".
            testResults.Total = (suite.TestCases.Count * suite.TestRunConfiguration.TestBrowsers.Count).ToString();
            testExecutionStarted = DateTime.Now;
            // Date and time parts are joined without zero padding; for example, hour 9, minute 5
            // and second 7 give "9:5:7".
            testResults.Date = testExecutionStarted.Year + "-" + testExecutionStarted.Month + "-" + testExecutionStarted.Day;
            testResults.Time = testExecutionStarted.Hour + ":" + testExecutionStarted.Minute + ":" + testExecutionStarted.Second;
            testResults.Environment = new TestEnvironment()
            {
                Ralmenexversion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
            };

            // The culture fields are always written as en-US, whatever the current culture is.
            testResults.Cultureinfo = new Cultureinfo()
            {
                Currentculture = "en-US",
                Currentuiculture = "en-US"
            };
            testResults.Testsuite = new Testsuite()
            {
                Type = "Test Project",
                Name = suite.Name,
                Executed = "True"
            };
            testResults.Testsuite.Results = new Results()
            {
                Testcase = new List<Testcase>()
            };


            // The view gets the suite and the optional single test case before the worker starts,
            // so it can list the rows that MarkTestCase and MarkBrowser later update.
            view.DisplayTestSuite(suite, test);

            testExecutionWorker = new BackgroundWorker();
            testExecutionWorker.DoWork += new DoWorkEventHandler(TestExecutionWorker_DoWork);
            // Cancellation support must be enabled, or CancelAsync in CancelTestRun would throw.
            testExecutionWorker.WorkerSupportsCancellation = true;
            testExecutionWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(testExecutionWorkerCompleted);
            testExecutionWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Handles a run request from the bus: stores the suite and the optional test case, loads
        /// the browser selection, and shows the view. An automatic request also sets up the result
        /// folders and recording, then starts the run at once.
        /// </summary>
        private void RequestTestRun(object sender, BusEventArgs<RequestTestRun> e)
        {
            suite = e.Message.TestSuite;
            test = e.Message.TestCase;

            // The browser list is loaded from the suite's own configuration; later user changes
            // flow back through BrowserSelectionUpdated.
            browserSelectionListController.SetBrowserSelectionSimple(e.Message.TestSuite.TestRunConfiguration.TestBrowsers);

            view.SetVisibility(true);

            // The default result folder name depends on the platform flag: MultiBrowser or
            // RalmeNex under the user's Personal folder.
            string appPath = (PlatformHelper.IsMultibrowser) ? "MultiBrowser" : "RalmeNex";

            ResultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), appPath);
            // A manual request only shows the view and waits for the user to start the run.
            if (e.Message.RunAutomatically)
            {
                if (!String.IsNullOrEmpty(e.Message.ResultPath))
                    ResultPath = e.Message.ResultPath;

                if (!Directory.Exists(ResultPath))
                    Directory.CreateDirectory(ResultPath);

                view.RecordScreen = e.Message.RecordVideo;
                view.RecordScreenDirectory = ResultPath;

                if (!Directory.Exists(Path.Combine(ResultPath, "Screenshots")))
                    Directory.CreateDirectory(Path.Combine(ResultPath, "Screenshots"));

                // Once set, the flag stays true for every later run of this controller.
                CloseAfterRun = true;
                view.StartedAutomatically();
                // Starts the run directly, as if the user had pressed run in the view.
                View_RunRequested(this, EventArgs.Empty);
            }
        }
    }
}
