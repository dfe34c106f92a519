/*
 * Shows one test case as an editable name above a vertical list of step rows, and turns the user's
 * row actions into events for whoever drives the view. DisplayTestCase fills TestStepsPanel with
 * TestStepControl rows, and each row's delete, edit, up and down requests reach the View_
 * handlers. Those handlers raise the matching Step event first and then make the same change in
 * the panel themselves. Editing swaps a row for a TestStepEditControl at the same index, and a
 * save or cancel on that edit control swaps a row back in.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Linq;
using RalmeNex.Resources;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using Eto.Serialization.Xaml;

namespace RalmeNex.UI.Eto.Controls
{
    public class TestCaseControl : BaseScrollable, ITestCaseView
    {
        #region View nodes

        public ExplainControl ExplainControl { get; set; }
        public TextBox Name { get; set; }
        public Button Back { get; set; }
        public Button Save { get; set; }
        public Button AddStep { get; set; }
        public Label TestStepsHeadline { get; set; }
        public StackLayout TestStepsPanel { get; set; }
        #endregion

        #region Fields   

        /// <summary>
        /// Reads the Name box's current text, so it includes typing not yet saved rather than the
        /// name last passed to DisplayTestCase.
        /// </summary>
        public string TestCaseName
        {
            get { return Name.Text; }
        }
        #endregion

        #region Events

        public event EventHandler RequestVisiblity;
        public event EventHandler RequestBack;
        public event EventHandler RequestSave;
        public event EventHandler RequestStepAdd;

        public event EventHandler<TestStepEventArgs> StepDeleteRequested;
        public event EventHandler<TestStepEventArgs> StepEditRequested;
        public event EventHandler<TestStepEventArgs> StepUpRequested;
        public event EventHandler<TestStepEventArgs> StepDownRequested;

        #endregion

        #region Constructor

        public TestCaseControl()
        {
            // Loads the markup for this control; the view-node properties are used right after
            // this call, so it has to come first.
            XamlReader.Load(this);

            // On the Web platform the background is left as it is; on every other platform it is
            // set to white.
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Web)
                BackgroundColor = Colors.White;

            this.ExplainControl.Headline = Texte.Test_Case;
            this.ExplainControl.ContentText = Texte.Test_Case_Explained;
            this.ExplainControl.IconFilename = "testmanager32";

            // One bold font four points above the name box's loaded size is shared by the name box
            // and the steps headline; a 10 point base gives 14 point bold.
            var bigfont = new Font(Name.Font.Family, Name.Font.Size + 4, FontStyle.Bold);

            Name.Font = bigfont;
            TestStepsHeadline.Font = bigfont;

            TestStepsHeadline.Text = Texte.Test_Steps;
            Back.Text = Texte.Back;
            Save.Text = Texte.Save;
            AddStep.Text = Texte.Add_Step;
        }

        #endregion

        #region Public methods and event handling
        public void SetVisibility(bool visible)
        {
            // Runs synchronously on the UI thread, so the caller waits until Visible has changed;
            // RequestVisiblity is raised only when showing, never when hiding.
            global::Eto.Forms.Application.Instance.Invoke(delegate
            {
                this.Visible = visible;
                if (visible) RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }
        public void DisplayTestCase(TestCase testCase)
        {
            Name.Text = testCase.Name;

            // The panel is cleared before it is rebuilt, so a second call replaces every row,
            // including any open edit control, instead of appending to them.
            TestStepsPanel.Items.Clear();
            foreach (var item in testCase.TestSteps)
            {
                    ITestStepView step = new TestStepControl();
                    step.Step = item;
                    // Rows that the save and cancel handlers rebuild later get the same four
                    // handlers, so they can still be moved, edited and deleted.
                    step.DeleteRequested += View_DeleteRequested;
                    step.EditRequested += View_EditRequested;
                    step.UpRequested += View_UpRequested;
                    step.DownRequested += View_DownRequested;

                    TestStepsPanel.Items.Add(new StackLayoutItem((Control)step, true));
            }
        }
        private void View_DownRequested(object sender, EventArgs e)
        {
            // Layout stays suspended for the whole handler, so the remove and insert below are
            // laid out once, at ResumeLayout.
            TestStepsPanel.SuspendLayout();
            var view = (ITestStepView)sender;
            // The event goes out before the panel changes and carries the step object, not an
            // index; the listener is left to update the model, while this code only moves the row.
            StepDownRequested?.Invoke(this, new TestStepEventArgs { Step = view.Step });

            // A row is found by comparing each item's control with the sender, so the sender must
            // be the row control itself; if nothing matches, nothing moves.
            var stepToMove = TestStepsPanel.Items.Where(o => o.Control.Equals(sender)).FirstOrDefault();

            if (stepToMove != null)
            {

                var oldIndex = TestStepsPanel.Items.IndexOf(stepToMove);
                // The last row cannot move down: with 3 rows, index 2 fails 2 < 2, while the row
                // at index 1 is removed and reinserted at 2.
                if (oldIndex < TestStepsPanel.Items.Count - 1)
                {
                    TestStepsPanel.Items.Remove(stepToMove);
                    var newIndex = oldIndex + 1;
                    TestStepsPanel.Items.Insert(newIndex, stepToMove);
                }
            }

            TestStepsPanel.ResumeLayout();
        }
        private void View_UpRequested(object sender, EventArgs e)
        {
            TestStepsPanel.SuspendLayout();
            var view = (ITestStepView)sender;
            StepUpRequested?.Invoke(this, new TestStepEventArgs { Step = view.Step });

            var stepToMove = TestStepsPanel.Items.Where(o => o.Control.Equals(sender)).FirstOrDefault();

            if (stepToMove != null)
            {

                var oldIndex = TestStepsPanel.Items.IndexOf(stepToMove);
                // The first row cannot move up; a row at index 2 is removed and reinserted at 1,
                // trading places with the row above it.
                if (oldIndex > 0)
                {
                    TestStepsPanel.Items.Remove(stepToMove);
                    var newIndex = oldIndex - 1;
                    TestStepsPanel.Items.Insert(newIndex, stepToMove);
                }
            }

            TestStepsPanel.ResumeLayout();
        }
        private void View_EditRequested(object sender, TestStepEventArgs e)
        {
            // No event is raised here; swapping in the edit control changes only the panel until
            // that control asks to save or cancel.
            TestStepsPanel.SuspendLayout();
            var view = (ITestStepView)sender;

            //remove the control in question and insert the edit view
            var stepToReplace = TestStepsPanel.Items.Where(o => o.Control.Equals(sender)).FirstOrDefault();

            if (stepToReplace != null)
            {

                // The index is taken before removal, so the edit control lands in the slot the row
                // held.
                var index = TestStepsPanel.Items.IndexOf(stepToReplace);
                TestStepsPanel.Items.Remove(stepToReplace);

                var editview = new TestStepEditControl();
                // The edit control holds the original step; cancel uses it to rebuild the row, and
                // save reports it as Step next to UpdatedStep.
                editview.TestStep = view.Step;
                editview.SaveRequested += EditView_SaveRequested;
                editview.CancelRequested += EditView_CancelRequested;
                TestStepsPanel.Items.Insert(index, (new StackLayoutItem(editview, true)));
            }

            TestStepsPanel.ResumeLayout();
        }
        private void EditView_CancelRequested(object sender, EventArgs e)
        {
            TestStepsPanel.SuspendLayout();
            var editview = (ITestStepEditView)sender;

            var stepToReplace = TestStepsPanel.Items.Where(o => o.Control.Equals(sender)).FirstOrDefault();

            if (stepToReplace != null)
            {

                var index = TestStepsPanel.Items.IndexOf(stepToReplace);
                TestStepsPanel.Items.Remove(stepToReplace);

                // A step added through AddStep_Click has no row to return to, so cancelling it
                // just drops the edit control; an existing step gets a fresh row with its
                // unchanged step at the old index.
                if (!editview.IsNewStep)
                {

                    var view = new TestStepControl();
                    view.Step = editview.TestStep;
                    view.UpRequested += View_UpRequested;
                    view.DownRequested += View_DownRequested;
                    view.DeleteRequested += View_DeleteRequested;
                    view.EditRequested += View_EditRequested;

                    TestStepsPanel.Items.Insert(index, (new StackLayoutItem(view, true)));
                }
            }


            TestStepsPanel.ResumeLayout();
        }
        private void EditView_SaveRequested(object sender, TestStepEventArgs e)
        {
            TestStepsPanel.SuspendLayout();
            var editview = (ITestStepEditView)sender;
            // Both the original and the edited step are sent, so the listener can match the
            // original; this also happens for a new step, before the panel swap.
            StepEditRequested?.Invoke(this, new TestStepEventArgs { Step = editview.TestStep, UpdatedStep = editview.UpdatedTestStep });

            var stepToReplace = TestStepsPanel.Items.Where(o => o.Control.Equals(sender)).FirstOrDefault();

            if (stepToReplace != null)
            {

                var index = TestStepsPanel.Items.IndexOf(stepToReplace);
                TestStepsPanel.Items.Remove(stepToReplace);

                var view = new TestStepControl();
                // The rebuilt row shows UpdatedTestStep, so the panel shows the edited values
                // while this control changes no model itself.
                view.Step = editview.UpdatedTestStep;
                view.UpRequested += View_UpRequested;
                view.DownRequested += View_DownRequested;
                view.DeleteRequested += View_DeleteRequested;
                view.EditRequested += View_EditRequested;

                TestStepsPanel.Items.Insert(index, (new StackLayoutItem(view, true)));
            }

            TestStepsPanel.ResumeLayout();
        }
        private void View_DeleteRequested(object sender, EventArgs e)
        {
            TestStepsPanel.SuspendLayout();
            var view = (ITestStepView)sender;
            // Raised before the row is removed; the row disappears whether or not any listener
            // acts on the event.
            StepDeleteRequested?.Invoke(this, new TestStepEventArgs { Step = view.Step });

            var stepToRemove = TestStepsPanel.Items.Where(o => o.Control.Equals(sender)).FirstOrDefault();

            if (stepToRemove != null)
                TestStepsPanel.Items.Remove(stepToRemove);

            TestStepsPanel.ResumeLayout();
        }
        #endregion

        #region User Actions
        private void Back_Click(object sender, EventArgs args)
        {
            RequestBack?.Invoke(this, EventArgs.Empty);
        }
        private void Save_Click(object sender, EventArgs args)
        {
            RequestSave?.Invoke(this, EventArgs.Empty);
        }
        private void AddStep_Click(object sender, EventArgs args)
        {
            // Appends a blank edit control, marked as new, to the end of the panel; no event goes
            // out until its save, which then runs through EditView_SaveRequested like any other
            // edit.
            ITestStepEditView view = new TestStepEditControl();
            view.IsNewStep = true;
            view.SaveRequested += EditView_SaveRequested;
            view.CancelRequested += EditView_CancelRequested;
            var item = new StackLayoutItem((Control)view, true);
            TestStepsPanel.Items.Add(item);
        }        
        #endregion

    }
}
