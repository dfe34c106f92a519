/*
 * Drives the recording screen. Starting checks the name, the URL and that the name is unused in
 * the suite, then starts TestRecorderService, seeds a navigate step and opens a Chrome browser
 * tagged with this type's name. Recorded steps from the bus are filtered, keypresses merged, and
 * the result shown in the view and stored, while TestStepUpdated replaces the last stored step.
 * Recording stops from the view, a StopRecordingRequested message or program close: the browser is
 * closed, the service stopped and the case published as NewTestCaseAvailable before it is cleared.
 * It also forwards JavaScript to a running browser and history entries to the view.
 */
using RalmeNex.API;
using RalmeNex.API.Events;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Services;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using log4net;
using System;
using System.Globalization;
using System.Linq;

namespace RalmeNex.Controller
{
    public class TestRecorderController : BaseController
    {
        private ITestRecorderView view;
        private TestCase currentTestCase;
        BrowserManager manager = BrowserManager.GetBrowserManager();
        string recordingBrowser;
        private TestSuite suite;
        const int port = 24533;
        private ExplainController explainController;

        private bool isRecording = false;

        public TestRecorderController(ITestRecorderView view) : base(view)
        {
            this.view = view;

            // Among configurations whose key starts with "CHROME", picks the highest
            // canIUseVersion parsed as an invariant float, with unparsable values ranked as 0; for
            // example versions "80" and "81.5" select the 81.5 entry, and First throws if no
            // CHROME key exists.
            recordingBrowser = BrowserConfiguration.GetAllBrowserConfigurations().Where(o => o.Key.StartsWith("CHROME")).OrderByDescending(o => double.TryParse(o.Value.canIUseVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out double version) ? version : 0).First().Value.browser;
            explainController = new ExplainController(view.GetExplainView());

            Bus<RequestProgramClose>.Instance.MessageRecieved += ProgramCloseRequested;
            Bus<TestRecordRequested>.Instance.MessageRecieved += TestRecordRequested;
            Bus<TestStepRecorded>.Instance.MessageRecieved += TestStepRecorded;
            Bus<TestStepUpdated>.Instance.MessageRecieved += TestStepUpdated;
            Bus<StopRecordingRequested>.Instance.MessageRecieved += StopRecordingRequested;
            Bus<TestSuiteAvailable>.Instance.MessageRecieved += TestSuiteAvailable;
            Bus<ExecuteJavascriptRequested>.Instance.MessageRecieved += ExecuteJavascriptRequested;
            Bus<HistoryAvailable>.Instance.MessageRecieved += HistoryAvailable;

            view.StartRecordingRequested += View_StartRecordingRequested;
            view.StopRequested += View_StopRequested;
            view.StepDeleteRequested += View_StepDeleteRequested;

            manager.OnStatusChanged += Manager_OnStatusChanged;
        }


        private void HistoryAvailable(object sender, BusEventArgs<HistoryAvailable> e)
        {
            view.UpdateHistory(e.Message.History);
        }

        private void ExecuteJavascriptRequested(object sender, BusEventArgs<ExecuteJavascriptRequested> e)
        {
            // Targets the first entry of GetRunningBrowsers, which unlike status events is not
            // filtered by caller name.
            manager.GetRunningBrowsers()[0].WebDriver.ExecuteScript(e.Message.Script);
        }

        private void TestSuiteAvailable(object sender, BusEventArgs<TestSuiteAvailable> e)
        {
            this.suite = e.Message.Suite;
        }

        private void Manager_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!e.CallingType.Equals(GetType().Name))
                return;

            // LOADED switches the view into recording mode; every other status is only shown as
            // browser status.
            if (e.Status == Enums.BrowserStatus.LOADED)
                view.ToggleRecording(true);
            else
                view.ToggleBrowserStatus(e.Status);
        }

        private void View_StepDeleteRequested(object sender, TestStepEventArgs e)
        {
            // Null-conditional because currentTestCase is null outside a recording.
            this.currentTestCase?.TestSteps.Remove(e.Step);
        }

        private void ProgramCloseRequested(object sender, BusEventArgs<RequestProgramClose> e)
        {
            StopRecording();
        }


        private void View_StopRequested(object sender, EventArgs e)
        {
            StopRecording();
        }

        private void StopRecordingRequested(object sender, BusEventArgs<StopRecordingRequested> e)
        {
            StopRecording();
        }

        /// <summary>
        /// Shared by all three stop triggers; the isRecording guard turns repeated calls into
        /// no-ops, for example a program close after the user already stopped.
        /// </summary>
        private void StopRecording()
        {
            if (!isRecording)
                return;

            // Closes only the browsers opened under this type's name before stopping the service
            // and publishing the case.
            manager.CloseMyBrowsers(GetType().Name);

            TestRecorderService.Stop();

            view.ToggleRecording(false);
            if (this.currentTestCase != null)
                Bus<NewTestCaseAvailable>.Instance.SendMessage(this, new NewTestCaseAvailable()
                {
                    TestCase = this.currentTestCase
                });

            // Cleared so later delete requests and the next start begin from no case.
            this.currentTestCase = null;
            isRecording = false;
        }

        private void TestStepUpdated(object sender, BusEventArgs<TestStepUpdated> e)
        {
            view.UpdateLastStep(e.Message.Step);
            // Expects an active recording with at least one stored step: with an empty list
            // lastIndex is -1 and the indexer throws.
            int lastIndex = currentTestCase.TestSteps.Count - 1;

            currentTestCase.TestSteps[lastIndex] = e.Message.Step;

        }

        private void TestStepRecorded(object sender, BusEventArgs<TestStepRecorded> e)
        {
            if (!isRecording)
                return;

            // Selectors beginning with "#ralmeNex" or "#recorderDiv" mark the recorder's own page
            // elements, and those steps are discarded.
            if (e.Message.Step.ActionData != null
                && e.Message.Step.ActionData.Element != null
                && e.Message.Step.ActionData.Element.Selector != null
                && !string.IsNullOrEmpty(e.Message.Step.ActionData.Element.Selector.SelectorText)
                && (e.Message.Step.ActionData.Element.Selector.SelectorText.StartsWith("#ralmeNex")
                || e.Message.Step.ActionData.Element.Selector.SelectorText.StartsWith("#recorderDiv")))
            {
                return;
            }

            if (e.Message.Step.Type.Equals("focus")
                || e.Message.Step.Type.Equals("blur"))
                return;

            // Merges a keypress into the previous keypress step when ElementType, SelectorType and
            // SelectorText all match; for example "a" then "b" on one field become one stored step
            // with Char "ab".
            if (e.Message.Step.Type == "keypress")
            {
                var lastStep = currentTestCase.TestSteps.LastOrDefault();

                if (lastStep != null && lastStep.Type.Equals("keypress"))
                {
                    var lastTestElement = lastStep.ActionData.Element;
                    var newTestElement = e.Message.Step.ActionData.Element;

                    if (lastTestElement.ElementType.Equals(newTestElement.ElementType)
                        && lastTestElement.Selector.SelectorType.Equals(newTestElement.Selector.SelectorType)
                        && lastTestElement.Selector.SelectorText.Equals(newTestElement.Selector.SelectorText))
                    {
                        lastStep.ActionData.Data.Char += e.Message.Step.ActionData.Data.Char;
                        // The view still receives each keypress as its own step, while the stored
                        // case holds only the merged one.
                        view.AddStep(e.Message.Step);
                        return;
                    }
                }
            }

            view.AddStep(e.Message.Step);
            this.currentTestCase.TestSteps.Add(e.Message.Step);
        }

        private void View_StartRecordingRequested(object sender, EventArgs e)
        {
            string url = view.StartUrl;

            // Errors are checked in order (empty name, invalid URL, then duplicate name in the
            // current suite), and only the first failure is reported.
            if (string.IsNullOrEmpty(view.Name))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorTitle = Texte.Information,
                    ErrorText = Texte.Please_Enter_Test_Name
                });
            }
            else if (!URLValidationHelper.ValidateUrl(url, out url))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorText = Texte.Valid_URL_Error,
                    ErrorTitle = Texte.Information
                });
            }
            else if (suite != null && suite.TestCases != null && suite.TestCases.Any(o => o.Name.Equals(view.Name)))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorText = Texte.Test_Case_Exists,
                    ErrorTitle = Texte.Information
                });
            }
            else
            {
                // Set before the seed step is sent, because TestStepRecorded drops steps while
                // this flag is false.
                isRecording = true;
                TestRecorderService.Start(port);

                // The view shows LOADING until the manager reports LOADED for this controller's
                // browser.
                view.ToggleBrowserStatus(Enums.BrowserStatus.LOADING);

                // The new case gets Id -1 and the view's name, and starts with an empty step list
                // that the seed step joins first.
                this.currentTestCase = new TestCase();
                this.currentTestCase.Id = -1;
                this.currentTestCase.Name = view.Name;
                this.currentTestCase.TestSteps = new System.Collections.Generic.List<TestStep>();

                TestStep step = new TestStep()
                {
                    ActionClass = Shared.Models.TestActionClass.BROWSER,
                    Sequence = 0,
                    Type = "mb_navigate",
                    ActionData = new TestActionData() { Url = url }
                };

                Bus<TestStepRecorded>.Instance.SendMessage(this, new TestStepRecorded()
                {
                    Step = step
                });



                // The browser is opened last, at 1024x768 landscape with "RecorderExtension",
                // using the validated URL and the Chrome chosen in the constructor.
                this.manager.OpenBrowser(GetType().Name, this.recordingBrowser, ProxyHelper.GetCurrentProxyConfiguration(), url, 1024, 768, RalmeNex.API.Orientation.LANDSCAPE, true, 1.0, false, 1, 1, "RecorderExtension", "");
            }
        }

        /// <summary>
        /// Only clears and shows the view; recording starts later through the view's start request.
        /// </summary>
        private void TestRecordRequested(object sender, BusEventArgs<TestRecordRequested> e)
        {
            view.Clear();
            view.SetVisibility(true);
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(TestRecorderController));
    }
}
