/*
 * Runs the recorder screen: the user names a test and picks or types a start URL, starts
 * recording, and sees the latest recorded steps as rows. ToggleRecording switches between
 * NotRecordingLayout, which holds the setup fields, and RecordingLayout, which holds the step list
 * and stop button. ToggleBrowserStatus, ToggleRecording, AddStep and UpdateLastStep queue their
 * work onto the UI thread with AsyncInvoke and return before it is shown. Button clicks and row
 * deletions go back out as events.
 */
using RalmeNex.Enums;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Models;
using RalmeNex.Resources;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalmeNex.UI.Eto.Controls
{
    public class TestRecorderControl : BaseScrollable, ITestRecorderView
    {
        #region View nodes

        public ExplainControl ExplainControl { get; set; }
        public event EventHandler RequestVisiblity;
        public event EventHandler StartRecordingRequested;
        public event EventHandler StopRequested;
        public event EventHandler<TestStepEventArgs> StepDeleteRequested;

        public Label HeadlineControl { get; set; }
        public Label TestNameLabel { get; set; }
        public TextBox TestName { get; set; }
        public Label UrlLabel { get; set; }
        public ComboBox Url { get; set; }
        public Button StartRecording { get; set; }
        public TableLayout NotRecordingLayout { get; set; }
        public TableLayout RecordingLayout { get; set; }
        public Label RecordedStepsLabel { get; set; }
        public StackLayout RecordedStepsPanel { get; set; }
        public Button StopRecording { get; set; }
        #endregion

        #region Fields
        public string Name
        {
            // The name box is read live each time; ToggleRecording puts this text into the
            // headline.
            get { return TestName.Text; }
        }

        public string StartUrl
        {
            // A picked history entry shows its URL without the scheme but keeps the full URL as
            // Key, so Key is returned only while the box text still equals that entry's text; once
            // the user edits the text, the typed text is returned as it stands.
            get { ListItem selectedItem = Url.SelectedValue as ListItem; return selectedItem != null && selectedItem.Text == Url.Text ? selectedItem.Key : Url.Text; }
        }

        #endregion

        #region Constructor

        public TestRecorderControl()
        {
            XamlReader.Load(this);

            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Web)
                BackgroundColor = Colors.White;

            this.ExplainControl.Headline = Texte.Test_Recorder;
            this.ExplainControl.ContentText = Texte.Test_Recorder_Explained;
            this.ExplainControl.IconFilename = "testmanager32";

            var bigfont = new Font(HeadlineControl.Font.Family, HeadlineControl.Font.Size + 4, FontStyle.Bold);
            var midfont = new Font(TestNameLabel.Font.Family, TestNameLabel.Font.Size + 1, FontStyle.Bold);

            HeadlineControl.Font = bigfont;
            HeadlineControl.Text = Texte.Record_New_Test;

            TestNameLabel.Text = Texte.Test_Name;
            TestNameLabel.Font = midfont;

            UrlLabel.Text = Texte.Start_Url;
            UrlLabel.Font = midfont;
            
            // The URL box starts with example text rather than empty; Clear empties it.
            Url.Text = Texte.Example_URL;

            StartRecording.Text = Texte.Record;

            RecordedStepsLabel.Text = Texte.Recorded_Steps;
            RecordedStepsLabel.Font = midfont;

            StopRecording.Text = Texte.Stop_Recording;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Unlike the other public methods it makes no Application.Instance call; it resets the
        /// name, the URL text and the step rows, but not the layouts or the headline.
        /// </summary>
        public void Clear()
        {
            TestName.Text = string.Empty;
            Url.Text = string.Empty;
            RecordedStepsPanel.Items.Clear();
        }
        public void SetVisibility(bool visible)
        {
            global::Eto.Forms.Application.Instance.Invoke(delegate
            {
                this.Visible = visible;
                if (visible) RequestVisiblity?.Invoke(this, EventArgs.Empty);
                // The step list and stop button are hidden on every call, whether the view is
                // being shown or hidden.
                RecordingLayout.Visible = false;
            });
        }
        public void ToggleRecording(bool isRecording)
        {
            global::Eto.Forms.Application.Instance.AsyncInvoke(delegate
            {
                // Only stopping resets the button text, which ToggleBrowserStatus may have set to
                // a launch or download message; while recording, the button is disabled and its
                // text is left alone.
                if (!isRecording)
                {
                    StartRecording.Text = Texte.Record;
                }

                StartRecording.Enabled = !isRecording;
                NotRecordingLayout.Visible = !isRecording;
                RecordingLayout.Visible = isRecording;
                
                if (isRecording)
                {
                    // Name is read when this queued code runs on the UI thread, not when
                    // ToggleRecording was called.
                    HeadlineControl.Text = Texte.Recording + " " + Name;
                }
                else
                {
                    HeadlineControl.Text = Texte.Record_New_Test;
                }
            });
        }
        public void AddStep(TestStep step)
        {
            global::Eto.Forms.Application.Instance.AsyncInvoke(delegate
            {
                //ignore the focus and blur events
                if (step.Type.Equals("blur") || step.Type.Equals("focus"))
                    return;

                ITestStepView view = new TestStepControl();
                view.Step = step;
                // Recorded rows can be deleted but not edited, so only the delete handler is
                // wired.
                view.EditAllowed = false;
                view.DeleteRequested += View_DeleteRequested;

                var item = new StackLayoutItem((Control)view, true);
                RecordedStepsPanel.Items.Add(item);

                // At most ten rows are kept: adding the eleventh drops the oldest, so the panel
                // shows only the latest ten steps that are neither focus nor blur.
                if (RecordedStepsPanel.Items.Count > 10)
                    RecordedStepsPanel.Items.Remove(RecordedStepsPanel.Items.First());
            });
        }
        private void View_DeleteRequested(object sender, EventArgs e)
        {
            var view = (ITestStepView)sender;
            // Raised with the row's step before the row is removed from the panel.
            StepDeleteRequested?.Invoke(this, new TestStepEventArgs { Step = view.Step });

            var toremove = RecordedStepsPanel.Items.Where(o => o.Control.Equals(sender)).FirstOrDefault();

            if (toremove != null)
                RecordedStepsPanel.Items.Remove(toremove);
        }
        public void UpdateLastStep(TestStep step)
        {
            global::Eto.Forms.Application.Instance.AsyncInvoke(delegate
            {
                // Takes the last control in the panel and casts it to a step view; rows are added
                // only by AddStep, and an empty panel gives null, in which case nothing changes.
                var view = (ITestStepView)RecordedStepsPanel.Controls.LastOrDefault();
                if (view != null)
                {
                    view.Step = step;
                    // Removing the handler before adding it keeps exactly one delete subscription,
                    // however often the last row is updated.
                    view.DeleteRequested -= View_DeleteRequested;
                    view.DeleteRequested += View_DeleteRequested;
                }
                    
            });
        }

        private void StartRecording_Click(object sender, EventArgs args)
        {
            StartRecordingRequested?.Invoke(this, EventArgs.Empty);
        }

        private void StopRecording_Click(object sender, EventArgs args)
        {
            StopRequested?.Invoke(this, EventArgs.Empty);
        }

        public void ToggleBrowserStatus(BrowserStatus status)
        {
            global::Eto.Forms.Application.Instance.AsyncInvoke(delegate
            {
                // Every status disables the start button; statuses other than the three listed
                // leave its text unchanged, and ToggleRecording(false) enables it again.
                StartRecording.Enabled = false;

                switch (status)
                {
                    case BrowserStatus.Launching:
                        StartRecording.Text = Texte.Launching;
                        break;
                    case BrowserStatus.Downloading:
                        StartRecording.Text = Texte.Downloading;
                        break;
                    case BrowserStatus.Extracting:
                        StartRecording.Text = Texte.Extracting;
                        break;
                    default:
                        break;
                }
            });
        }

        public void UpdateHistory(History history)
        {
            List<string> items = new List<string>();
            items.AddRange(history.Items.ToArray());

            Url.Items.Clear();

            foreach (var item in items)
            {
                Url.Items.Add(new ListItem { Key = item, Text = item.Replace("http://", "").Replace("https://", "") });
            }
        }
        public IExplainView GetExplainView()
        {
            // Returns the ExplainControl through its interface, so callers can reach the
            // explanation panel without the concrete control type.
            return this.ExplainControl;
        }
        #endregion
    }
}
