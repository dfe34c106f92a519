/*
 * Edits one test step inline: the user picks an action type, an input value and an element
 * selector, then saves or cancels. Assigning TestStep fills the fields through UpdateView.
 * UpdatedTestStep reads the fields back into a new TestStep each time it is read, cloned from the
 * original or built fresh when there was none. UpdateVisibility shows only the fields the chosen
 * type uses; it runs when a step is loaded and from the action selection handler. Saving raises
 * SaveRequested with both the original and the rebuilt step, so the host decides what to do with
 * them; cancelling only raises CancelRequested.
 */
using System;
using System.Linq;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using RalmeNex.Resources;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;

namespace RalmeNex.UI.Eto.Controls
{
    public class TestStepEditControl : BasePanel, ITestStepEditView
    {
        /// <summary>
        /// Step being edited; null means none was assigned, and UpdatedTestStep then builds a new
        /// user action with sequence 0.
        /// </summary>
        private TestStep step = null;
        public ComboBox ActionBox { get; set; }
        public Label LabelTo { get; set; }
        public TextBox TextInputBox { get; set; }
        public Label LabelBy { get; set; }
        public ComboBox SelectorTypeBox { get; set; }
        public TextBox SelectorText { get; set; }
        public Button SaveStep { get; set; }
        public Button CancelStep { get; set; }

        public event EventHandler<TestStepEventArgs> SaveRequested;
        public event EventHandler CancelRequested;
        public bool IsNewStep { get; set; }

        #region data handling
        public TestStep TestStep
        {
            get { return this.step; }
            set
            {
                this.step = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Rebuilt from the current field values on every read, so two reads give two separate
        /// objects. The original step is cloned, not changed, and any missing ActionData, Element,
        /// Selector or Data is created so the assignments below never hit null. Selector type and
        /// text are always written, even for types whose selector fields are hidden.
        /// </summary>
        public TestStep UpdatedTestStep
        {
            get
            {
                TestStep test = new TestStep();
                if (this.step == null)
                {
                    test.ActionClass = TestActionClass.UserAction;
                    test.Sequence = 0;
                }
                else
                {
                    test = (TestStep)this.step.Clone();
                }
                // The Type comes from the combo box's key, such as click, not from its visible
                // localized text.
                test.Type = this.ActionBox.SelectedKey;

                if (test.ActionData == null)
                    test.ActionData = new TestActionData();
                if (test.ActionData.Element == null)
                    test.ActionData.Element = new TestElement();
                if (test.ActionData.Element.Selector == null)
                    test.ActionData.Element.Selector = new TestSelector();
                if (test.ActionData.Data == null)
                    test.ActionData.Data = new TestActionDataData();

                test.ActionData.Element.Selector.SelectorType = this.SelectorTypeBox.SelectedKey;
                test.ActionData.Element.Selector.SelectorText = this.SelectorText.Text;
                // For keyup the input is a number. For every other type, including the navigate
                // and verify types, the raw input also goes into Data.Char before the branches
                // below set their own fields.
                if (test.Type == "keyup")
                {
                    int intSelection = 0;
                    // parse text input for keycode and if not possible take 13 (universal value for Return)
                    if (Int32.TryParse(this.TextInputBox.Text, out intSelection))
                    {
                        test.ActionData.Data.KeyCode = intSelection;
                    }
                    else
                    {
                        test.ActionData.Data.KeyCode = 13;
                    }
                }
                else
                {
                    test.ActionData.Data.Char = this.TextInputBox.Text;
                }

                // Verify steps get a fresh Response holding only the selector or the text, so any
                // other Response content from the cloned step is dropped.
                if (test.Type == "mb_element_select")
                {
                    test.Response = new TestActionResponse();
                    test.Response.Selector = this.TextInputBox.Text;
                }
                else if (test.Type == "mb_text_select")
                {
                    test.Response = new TestActionResponse();
                    test.Response.Text = this.TextInputBox.Text;
                }
                else if (test.Type == "mb_navigate")
                {
                    test.ActionData.Url = this.TextInputBox.Text;
                }
                else if (test.Type == "change")
                {
                    // A whole number is read as an option index and Value is cleared, which is how
                    // both views tell the two apart. For example, 2 gives Index 2 and an empty
                    // Value, while Berlin gives Value Berlin and leaves Index as it was.
                    int intSelection = 0;

                    if (Int32.TryParse(this.TextInputBox.Text, out intSelection))
                    {
                        test.ActionData.Data.Index = intSelection;
                        test.ActionData.Data.Value = String.Empty;
                    }
                    else
                    {
                        test.ActionData.Data.Value = this.TextInputBox.Text;
                    }
                }
                else if (test.Type == "seeked")
                {
                    double doubleInput = 0;
                    // Double.TryParse uses the current culture, so whether 1.5 or 1,5 is accepted
                    // depends on the machine's settings; anything unparsable, including an empty
                    // box, saves 0.0.
                    test.ActionData.Data.CurrentTime = Double.TryParse(this.TextInputBox.Text, out doubleInput) ? doubleInput : 0.0;
                }
                else if (test.Type == "volumechange")
                {
                    double doubleInput = 0;
                    test.ActionData.Data.Volume = Double.TryParse(this.TextInputBox.Text, out doubleInput) ? doubleInput : 0.0;
                }

                return test;
            }
        }

        #endregion data handling

        #region constructor & destructor

        /// <summary>
        /// XamlReader.Load must come first, since it assigns the controls used below. One bold
        /// font, five points larger than the label's own, is shared by the labels, boxes and
        /// inputs.
        /// </summary>
        public TestStepEditControl()
        {
            XamlReader.Load(this);
            //add translation
            var fontNew = new Font(LabelTo.Font.Family, LabelTo.Font.Size + 5, FontStyle.Bold, FontDecoration.None);
            LabelTo.Font = fontNew;
            LabelTo.Text = Texte.To;
            LabelBy.Font = fontNew;
            LabelBy.Text = Texte.By;
            ActionBox.Font = fontNew;
            SelectorTypeBox.Font = fontNew;
            TextInputBox.Font = fontNew;
            SelectorText.Font = fontNew;
            SelectorTypeBox.Font = fontNew;

            SaveStep.Image = ResourcesHelper.GetPngFromResourceFile("save");
            SaveStep.ToolTip = Texte.Save;
            SaveStep.Style = "image-button";
            CancelStep.Image = ResourcesHelper.GetPngFromResourceFile("cancelstep");
            CancelStep.ToolTip = Texte.Cancel;
            CancelStep.Style = "image-button";


            // The keys are what gets saved into SelectorType; the texts are only labels. The
            // default key is id.
            SelectorTypeBox.Items.Add(new ListItem() { Key = "id", Text = "ID" });
            SelectorTypeBox.Items.Add(new ListItem() { Key = "css", Text = "CSS" });
            SelectorTypeBox.Items.Add(new ListItem() { Key = "name", Text = "Name" });
            SelectorTypeBox.Items.Add(new ListItem() { Key = "class", Text = "ClassName" });
            SelectorTypeBox.Items.Add(new ListItem() { Key = "link", Text = "Link" });
            SelectorTypeBox.Items.Add(new ListItem() { Key = "tag", Text = "Tag" });
            SelectorTypeBox.Items.Add(new ListItem() { Key = "xpath", Text = "XPath" });
            SelectorTypeBox.SelectedKey = "id";

            // Only these thirteen types can be chosen here. Types such as focus, blur, input or
            // the window checks can be shown by the step view but are not offered in this list.
            ActionBox.Items.Add(new ListItem() { Key = "mb_navigate", Text = Texte.step_get });
            ActionBox.Items.Add(new ListItem() { Key = "click", Text = Texte.step_clickElement });
            ActionBox.Items.Add(new ListItem() { Key = "dblclick", Text = Texte.step_doubleClickElement });
            ActionBox.Items.Add(new ListItem() { Key = "keypress", Text = Texte.step_sendKeysToElement });
            ActionBox.Items.Add(new ListItem() { Key = "keyup", Text = Texte.step_sendKeyCodeToElement });
            ActionBox.Items.Add(new ListItem() { Key = "change", Text = Texte.step_change });
            ActionBox.Items.Add(new ListItem() { Key = "play", Text = Texte.step_play });
            ActionBox.Items.Add(new ListItem() { Key = "pause", Text = Texte.step_pause });
            ActionBox.Items.Add(new ListItem() { Key = "volumechange", Text = Texte.step_volumeChange });
            ActionBox.Items.Add(new ListItem() { Key = "seeked", Text = Texte.step_seeked });
            ActionBox.Items.Add(new ListItem() { Key = "mb_screenshot", Text = Texte.step_takeScreenshot });
            ActionBox.Items.Add(new ListItem() { Key = "mb_text_select", Text = Texte.step_verifyText });
            ActionBox.Items.Add(new ListItem() { Key = "mb_element_select", Text = Texte.step_verifyElement });

            // Visibility is applied directly for the default action so the first layout matches it
            // without depending on a selection change event.
            ActionBox.SelectedKey = "click";
            UpdateVisibility("click");
        }

        #endregion constructor & destructor

        #region event handling
        /// <summary>
        /// Passes the step as loaded (null if none was assigned) next to the rebuilt one.
        /// UpdatedTestStep is evaluated here, at click time.
        /// </summary>
        public void SaveStep_Click(object sender, EventArgs args)
        {
            SaveRequested?.Invoke(this, new TestStepEventArgs { Step = this.step, UpdatedStep = this.UpdatedTestStep });
        }

        public void CancelStep_Click(object sender, EventArgs args)
        {
            CancelRequested?.Invoke(this, EventArgs.Empty);
        }
        #endregion event handling

        #region updating view
        /// <summary>
        /// Expects step to be non-null with a Type. The input box first shows KeyCode for keyup or
        /// Char otherwise, then the type-specific branches overwrite it; a keyup step with KeyCode
        /// 13 shows 13. The verify branches read Response without a null check, so those steps need
        /// one.
        /// </summary>
        private void UpdateView()
        {
            ActionBox.SelectedKey = step.Type;
            this.UpdateVisibility(this.TestStep.Type);

            if (this.TestStep.ActionData != null && this.TestStep.ActionData.Data != null)
            {
                if (this.TestStep.Type.Equals("keyup"))
                {
                    this.TextInputBox.Text = this.TestStep.ActionData.Data.KeyCode.ToString();
                }
                else
                {
                    this.TextInputBox.Text = this.TestStep.ActionData.Data.Char;
                }
            } 

            if (this.TestStep.Type == "mb_element_select")
            {
                this.TextInputBox.Text = this.TestStep.Response.Selector;
            }
            else if (this.TestStep.Type == "mb_text_select")
            {
                this.TextInputBox.Text = this.TestStep.Response.Text;
            }
            else if (this.TestStep.Type == "mb_navigate")
            {
                this.TextInputBox.Text = this.TestStep.ActionData.Url;
            }
            else if (this.TestStep.Type == "change")
            {
                // Mirrors the save logic: an empty Value shows the index as text; otherwise the
                // value itself is shown.
                this.TextInputBox.Text = (String.IsNullOrEmpty(this.TestStep.ActionData.Data.Value)) ? Convert.ToString(this.TestStep.ActionData.Data.Index) : this.TestStep.ActionData.Data.Value;
            }
            else if (this.TestStep.Type == "seeked")
            {
                this.TextInputBox.Text = Convert.ToString(this.TestStep.ActionData.Data.CurrentTime);
            }
            else if (this.TestStep.Type == "volumechange")
            {
                this.TextInputBox.Text = Convert.ToString(this.TestStep.ActionData.Data.Volume);
            }

            // Selector fields are copied only when the whole chain exists; otherwise they keep
            // whatever the previous step or the default id left there.
            if (this.TestStep.ActionData != null && this.TestStep.ActionData.Element != null && this.TestStep.ActionData.Element.Selector != null)
            {
                this.SelectorTypeBox.SelectedKey = this.TestStep.ActionData.Element.Selector.SelectorType;
                this.SelectorText.Text = this.TestStep.ActionData.Element.Selector.SelectorText;
            }
        }

        /// <summary>
        /// All fields are made visible first, so switching away from a type that hid some brings
        /// them back; the cases then hide what a type does not use. Types not listed, such as
        /// keypress, keyup, change, volumechange and seeked, show every field.
        /// </summary>
        private void UpdateVisibility(string testType)
        {
            this.ActionBox.Visible = true;
            this.TextInputBox.Visible = true;
            this.LabelBy.Visible = true;
            this.LabelTo.Visible = true;
            this.SelectorTypeBox.Visible = true;
            this.SelectorText.Visible = true;

            // The input box is disabled for keyup, so its text cannot be typed here. A keyup step
            // saved with an empty or non-numeric box gets key code 13 from the fallback in
            // UpdatedTestStep.
            this.TextInputBox.Enabled = !testType.Equals("keyup");

            switch (testType)
            {
                case "click":
                case "dblclick":
                case "play":
                case "pause":
                    this.LabelTo.Visible = false;
                    this.TextInputBox.Visible = false;
                    break;
                case "mb_navigate":
                    this.LabelBy.Visible = false;
                    this.SelectorText.Visible = false;
                    this.SelectorTypeBox.Visible = false;
                    break;
                case "mb_screenshot":
                    this.LabelBy.Visible = false;
                    this.SelectorText.Visible = false;
                    this.SelectorTypeBox.Visible = false;
                    this.LabelTo.Visible = false;
                    this.TextInputBox.Visible = false;
                    break;
                case "mb_text_select":
                case "mb_element_select":
                    this.LabelBy.Visible = false;
                    this.SelectorText.Visible = false;
                    this.SelectorTypeBox.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Not subscribed in this class; when called, it only changes which fields show and leaves
        /// their contents alone.
        /// </summary>
        private void ActionBox_SelectedKeyChanged(object sender, EventArgs args)
        {
            this.UpdateVisibility(this.ActionBox.SelectedKey);
        }
        #endregion updating view
    }
}
