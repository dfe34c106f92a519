/*
 * Lets the user pick a script to run before a test, or record a new one. The record button opens a
 * modal script-creation form and subscribes to it, creating a new form on every click. When that
 * form asks to start recording, the control raises RecordingStartRequested with the test name and
 * URL copied into new arguments, so subscribers see this control as the sender.
 */
using RalmeNex.Resources;
using RalmeNex.Views;
using RalmeNex.Shared.CustomEventArgs;
using System;
using Eto.Forms;
using Eto.Drawing;

namespace RalmeNex.UI.Eto.Controls
{
    public class ScriptSelectionControl : BasePanel, IScriptSelectionView
    {
        public event EventHandler<ScriptRecordingRequested> RecordingStartRequested;

        public ComboBox ScriptSelectionBox { get; set; }
        public Label OrLabel { get; set; }
        public Button RecordScriptButton { get; set; }
        public Label Headline { get; set; }

        public ScriptSelectionControl()
        {
            global::Eto.Serialization.Xaml.XamlReader.Load(this);
            // The enlarged bold font is shared by the "or" label and the script box.
            Font f = new Font(OrLabel.Font.Family, OrLabel.Font.Size + 3, FontStyle.Bold);
            OrLabel.Text = Texte.Or;
            OrLabel.Font = f;

            RecordScriptButton.Text = Texte.Record_Script;

            Headline.Text = Texte.Run_Script_Before_Test;
            Headline.Font = new Font(Headline.Font.Family, Headline.Font.Size + 2, FontStyle.Bold);

            ScriptSelectionBox.Font = f;
            ScriptSelectionBox.Text = Texte.Select_Script;
        }

        public void RecordScriptButton_Click(object sender, EventArgs args)
        {
            IScriptCreationView view = new Forms.ScriptCreationForm();
            view.StartRecording += View_StartRecording;
            // ShowModal blocks until the form closes, and the recording request can arrive while
            // it is open.
            view.ShowModal();
        }

        private void View_StartRecording(object sender, Shared.CustomEventArgs.ScriptRecordingRequested e)
        {
            RecordingStartRequested?.Invoke(this, new Shared.CustomEventArgs.ScriptRecordingRequested
            {
                TestName = e.TestName,
                TestUrl = e.TestUrl
            });
        }
    }
}
