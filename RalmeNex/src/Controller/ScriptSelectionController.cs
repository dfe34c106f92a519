/*
 * Records a browser session into a test case. When the view asks to start with a non-empty name
 * and a valid URL, it starts the recorder service, seeds the case with a navigate step and opens a
 * Chrome browser tagged with this controller's type name. Steps from the TestStepRecorded bus are
 * filtered and merged into the case while recording is on. When the manager reports that browser
 * closed, recording ends and the case is sent on the bus to be saved under the Scripts folder.
 * Starting must come before any step arrives, since the step handler reads currentTestCase without
 * a null check.
 */
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Services;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalmeNex.Controller
{
    public class ScriptSelectionController : BaseController
    {
        private IScriptSelectionView view;
        /// <summary>
        /// The shared browser manager raises status events for every browser, so the handler below
        /// filters them by caller name.
        /// </summary>
        private RalmeNex.API.BrowserManager manager = RalmeNex.API.BrowserManager.GetBrowserManager();
        /// <summary>
        /// Port handed to TestRecorderService.Start; TestRecorderController uses 24533.
        /// </summary>
        const int port = 24534;
        const string recordingBrowser = "CHROME81";
        private TestCase currentTestCase;
        private bool isRecording = false;
        /// <summary>
        /// Resolves to the Personal folder, then "MultiBrowser" or "RalmeNex" depending on
        /// PlatformHelper.IsMultibrowser, then "Scripts".
        /// </summary>
        string scriptsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Shared.Helper.PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex", "Scripts");

        public ScriptSelectionController(IScriptSelectionView view) : base(view)
        {
            this.view = view;

            view.RecordingStartRequested += View_RecordingStartRequested;
            Bus<TestStepRecorded>.Instance.MessageRecieved += TestStepRecorded;

            manager.OnStatusChanged += Manager_OnStatusChanged;
        }

        private void Manager_OnStatusChanged(object sender, RalmeNex.API.Events.StatusChangedEventArgs e)
        {
            // OpenBrowser below passes GetType().Name as the caller, so only browsers opened by
            // this controller reach the close handling.
            if (!e.CallingType.Equals(GetType().Name))
                return;

            if(e.Status == Enums.BrowserStatus.CLOSED)
            {
                isRecording = false;
                TestRecorderService.Stop();

                // currentTestCase is not cleared here, so it keeps the last recorded case after
                // sending.
                Bus<SaveTestCaseRequested>.Instance.SendMessage(this, new SaveTestCaseRequested()
                {
                    Path = scriptsPath,
                    TestCase = currentTestCase
                });
            }
        }

        private void View_RecordingStartRequested(object sender, ScriptRecordingRequested e)
        {
            string url = string.Empty;

            // Checks run in order, so an empty name is reported even when the URL is also invalid;
            // the url written by ValidateUrl is the one used for the navigate step and the
            // browser.
            if (string.IsNullOrEmpty(e.TestName))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorTitle = Resources.Texte.Information,
                    ErrorText = Resources.Texte.Please_Enter_Test_Name
                });
            }
            else if (!URLValidationHelper.ValidateUrl(e.TestUrl, out url))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorText = Resources.Texte.Valid_URL_Error,
                    ErrorTitle = Resources.Texte.Information
                });
            }
            else
            {
                // Set before the seed step is sent on the bus, because TestStepRecorded ignores
                // every step while this flag is false.
                isRecording = true;

                currentTestCase = new TestCase();
                currentTestCase.Name = e.TestName;
                currentTestCase.TestSteps = new List<TestStep>();

                TestRecorderService.Start(port);

                // The first step navigates to the validated URL, with Sequence 0.
                TestStep step = new TestStep()
                {
                    ActionClass = TestActionClass.BROWSER,
                    Sequence = 0,
                    Type = "mb_navigate",
                    ActionData = new TestActionData() { Url = url }
                };

                Bus<TestStepRecorded>.Instance.SendMessage(this, new TestStepRecorded()
                {
                    Step = step
                });


                // Opens the browser at 1024x768 in landscape with "RecorderExtension", tagged with
                // this type's name so status events find their way back here.
                manager.OpenBrowser(GetType().Name, recordingBrowser, ProxyHelper.GetCurrentProxyConfiguration(), url, 1024, 768, RalmeNex.API.Orientation.LANDSCAPE, true, 1.0, false, 1, 1, "RecorderExtension", "");
            }
        }

        private void TestStepRecorded(object sender, BusEventArgs<TestStepRecorded> e)
        {
            if (!isRecording)
                return;

            // Steps on elements whose selector starts with "#ralmeNex" or "#recorderDiv" belong to
            // the tool's own page elements and are not recorded.
            if (e.Message.Step.ActionData != null
                && e.Message.Step.ActionData.Element != null
                && e.Message.Step.ActionData.Element.Selector != null
                && !string.IsNullOrEmpty(e.Message.Step.ActionData.Element.Selector.SelectorText)
                && (e.Message.Step.ActionData.Element.Selector.SelectorText.StartsWith("#ralmeNex")
                || e.Message.Step.ActionData.Element.Selector.SelectorText.StartsWith("#recorderDiv")))
            {
                return;
            }

            // Focus and blur events are dropped entirely and never stored.
            if (e.Message.Step.Type.Equals("focus")
                || e.Message.Step.Type.Equals("blur"))
                return;

            // Consecutive keypresses on the same element collapse into one step; for example "a"
            // then "b" on one input leave a single keypress step with Char "ab".
            if (e.Message.Step.Type == "keypress")
            {
                var lastStep = currentTestCase.TestSteps.LastOrDefault();

                if (lastStep != null && lastStep.Type.Equals("keypress"))
                {
                    var lastTestElement = lastStep.ActionData.Element;
                    var newTestElement = e.Message.Step.ActionData.Element;

                    // An element counts as the same only when ElementType, SelectorType and
                    // SelectorText all match; otherwise the keypress falls through and is stored
                    // as a new step.
                    if (lastTestElement.ElementType.Equals(newTestElement.ElementType)
                        && lastTestElement.Selector.SelectorType.Equals(newTestElement.Selector.SelectorType)
                        && lastTestElement.Selector.SelectorText.Equals(newTestElement.Selector.SelectorText))
                    {
                        lastStep.ActionData.Data.Char += e.Message.Step.ActionData.Data.Char;
                        return;
                    }
                }
            }


            this.currentTestCase.TestSteps.Add(e.Message.Step);
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(TestRecorderController));
    }
}
