/*
 * Shows one recorded test step as a single bold line of text with edit, move-up, move-down and
 * delete buttons, and passes button clicks on to the host as events. Assigning Step rebuilds the
 * text at once through UpdateStepView. That method picks a localized phrase from Texte by the
 * step's Type string and appends the fields that type carries, such as a URL, key code or element
 * selector. The control never changes the step itself: editing, deleting and reordering are left
 * to subscribers of the four request events. EditAllowed lets the host hide the edit and move
 * buttons while the delete button stays as it is.
 */
using System;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using RalmeNex.Resources;
using Eto.Serialization.Xaml;

namespace RalmeNex.UI.Eto.Controls
{
    public class TestStepControl : BasePanel, ITestStepView
    {
        /// <summary>
        /// Backing field for Step; it stays null until a step is assigned, and the edit click
        /// handler reads it directly.
        /// </summary>
        private TestStep step = null;

        #region control

        /// <summary>
        /// These controls are assigned by XamlReader.Load in the constructor; until then they are
        /// null.
        /// </summary>
        public Label StepText { get; set; }

        public Button EditStep { get; set; }
        public Button UpStep { get; set; }
        public Button DownStep { get; set; }
        public Button DeleteStep { get; set; }

        #endregion control

        #region event handling

        /// <summary>
        /// Only editing carries the step in its arguments. The other three requests send
        /// EventArgs.Empty, so a handler has to identify the step through the sender, which is this
        /// control.
        /// </summary>
        public event EventHandler<TestStepEventArgs> EditRequested;
        public event EventHandler DeleteRequested;
        public event EventHandler UpRequested;
        public event EventHandler DownRequested;

        #endregion event handling

        #region data handling

        /// <summary>
        /// Setting this redraws the text immediately, so the value must not be null and must have a
        /// Type. There is no change check, so assigning the same step again simply rebuilds the
        /// text.
        /// </summary>
        public TestStep Step
        {
            get { return step; }
            set
            {
                step = value;
                UpdateStepView();
            }
        }

        /// <summary>
        /// Write-only switch: false hides the edit, up and down buttons, and true shows them again.
        /// The delete button is not touched.
        /// </summary>
        public bool EditAllowed
        {
            set
            {
                EditStep.Visible = value;
                UpStep.Visible = value;
                DownStep.Visible = value;
            }
        }

        #endregion data handling

        #region constructor & destructor

        public TestStepControl()
        {
            // Must run first: it creates the child controls and assigns StepText and the buttons,
            // which every following line dereferences.
            XamlReader.Load(this);

            EditStep.Image = ResourcesHelper.GetPngFromResourceFile("edit");
            DeleteStep.Image = ResourcesHelper.GetPngFromResourceFile("delete");
            UpStep.Image = ResourcesHelper.GetPngFromResourceFile("up");
            DownStep.Image = ResourcesHelper.GetPngFromResourceFile("down");

            EditStep.Style = "image-button";
            DeleteStep.Style = "image-button";
            UpStep.Style = "image-button";
            DownStep.Style = "image-button";

            EditStep.ToolTip = Texte.Edit;
            DeleteStep.ToolTip = Texte.Delete;
            UpStep.ToolTip = Texte.Up;
            DownStep.ToolTip = Texte.Down;

            // Builds a bold copy of the label's current font, keeping the family and size the
            // markup gave it.
            var fontNew = new Font(StepText.Font.Family, StepText.Font.Size, FontStyle.Bold, FontDecoration.None);
            StepText.Font = fontNew;
        }

        #endregion constructor & destructor

        #region updating view

        /// <summary>
        /// Picks the display text by Step.Type. Each case reads only the fields its type uses, so
        /// those nested objects (ActionData, Element, Selector, Data or Response) must be present
        /// for that type or the lookup throws. For example, a click step with selector type css and
        /// text #go becomes the step_clickElement phrase, then the By word, then css '#go'. Any
        /// type not listed falls to the default branch and is shown as Unknown: followed by the raw
        /// type.
        /// </summary>
        private void UpdateStepView()
        {
            switch (Step.Type)
            {
                case "mb_navigate":
                    StepText.Text = $"{Texte.step_get} {Step.ActionData.Url}";
                    break;

                case "mb_screenshot":
                    StepText.Text = $"{Texte.step_takeScreenshot}";
                    break;

                case "mb_text_select":
                    StepText.Text = $"{Texte.step_verifyText} '{Step.Response.Text}'";
                    break;

                case "mb_element_select":
                    StepText.Text = $"{Texte.step_verifyElement} '{Step.Response.Selector}'";
                    break;

                case "mb_waitpageload":
                    StepText.Text = $"{Texte.step_waitForPageLoad}";
                    break;

                case "focus":
                    StepText.Text = $"{Texte.step_focus} {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "blur":
                    StepText.Text = $"{Texte.step_blur} {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "keypress":
                    StepText.Text = $"{Texte.step_sendKeysToElement} '{Step.ActionData.Data.Char}' {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "keyup":
                    StepText.Text = $"{Texte.step_sendKeyCodeToElement} '{Step.ActionData.Data.KeyCode}' {Texte.To} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "input":
                    StepText.Text = $"{Texte.step_sendKeysToElement} '{Step.ActionData.Data.Value}' {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "click":
                    StepText.Text = $"{Texte.step_clickElement} {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "dblclick":
                    StepText.Text = $"{Texte.step_doubleClickElement} {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "change":
                    // An empty Value means the change was stored as an index, so the index is
                    // shown instead: Index 2 with an empty Value ends in the To word, then 2. The
                    // edit control stores change steps the same way.
                    if (String.IsNullOrEmpty(Step.ActionData.Data.Value))
                        StepText.Text = $"{Texte.step_change} {Texte.To} {Step.ActionData.Data.Index} {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    else
                        StepText.Text = $"{Texte.step_change} {Texte.To} {Step.ActionData.Data.Value} {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "play":
                    StepText.Text = $"{Texte.step_play} {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "pause":
                    StepText.Text = $"{Texte.step_pause} {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "volumechange":
                    StepText.Text = $"{Texte.step_volumeChange} {Texte.To} {Step.ActionData.Data.Volume} {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "seeked":
                    StepText.Text = $"{Texte.step_seeked} {Texte.To} {Step.ActionData.Data.CurrentTime} {Texte.By} {Step.ActionData.Element.Selector.SelectorType} '{Step.ActionData.Element.Selector.SelectorText}'";
                    break;

                case "mb_window_alert":
                    StepText.Text = $"{Texte.step_verifyAlertPresent}";
                    break;

                case "mb_window_confirm":
                    // A confirm step may carry no response text; then only the phrase is shown,
                    // without empty quotes.
                    if (String.IsNullOrEmpty(step.ActionData.Response))
                        StepText.Text = $"{Texte.step_verifyConfirm}";
                    else
                        StepText.Text = $"{Texte.step_verifyConfirm} '{step.ActionData.Response}'";
                    break;

                case "mb_window_open":
                StepText.Text = $"{Texte.step_window} '{Step.ActionData.WindowTitle}'";
                break;

                default:
                    StepText.Text = $"Unknown: {this.Step.Type}";
                    break;
            }
        }

        #endregion updating view

        /// <summary>
        /// These handlers are not subscribed in this class. When called, each only raises its
        /// matching event, and nothing happens if no one listens.
        /// </summary>
        void EditStep_Click(object sender, EventArgs args)
        {
            // Invoke the event with TestStepEventArgs
            EditRequested?.Invoke(this, new TestStepEventArgs { Step = step });
        }

        void DeleteStep_Click(object sender, EventArgs args)
        {
            // Invoke the event
            DeleteRequested?.Invoke(this, EventArgs.Empty);
        }

        void UpStep_Click(object sender, EventArgs args)
        {
            // Invoke the event
            UpRequested?.Invoke(this, EventArgs.Empty);
        }

        void DownStep_Click(object sender, EventArgs args)
        {
            // Invoke the event
            DownRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
