/*
 * Collects a start URL and a test name in a modal dialog. On Start it raises StartRecording
 * carrying both values and then closes; Cancel closes without raising anything.
 */
using RalmeNex.Resources;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;

namespace RalmeNex.UI.Eto.Forms
{
    public class ScriptCreationForm : BaseDialog, IScriptCreationView
    {
        #region UI Controls
        public Button Start { get; set; }
        public Button Cancel { get; set; }

        public Label lblTestUrl { get; set; }
        public TextBox txtTestUrl { get; set; }

        public Label lblTestName { get; set; }
        public TextBox txtTestName { get; set; }
        #endregion

        #region Properties
        public string TestUrl
        {
            get
            {
                return txtTestUrl.Text;
            }
        }

        public string TestName
        {
            get
            {
                return txtTestName.Text;
            }
        }
        #endregion

        #region Events
        public event EventHandler<ScriptRecordingRequested> StartRecording;
        #endregion

        public ScriptCreationForm()
        {
            XamlReader.Load<ScriptCreationForm>(this);

            Title = Texte.Record;
            Start.Text = Texte.Start;
            Cancel.Text = Texte.Cancel;
            lblTestUrl.Text = Texte.Start_Url;
            lblTestName.Text = Texte.Test_Name;

            // Builds one bold font one size larger than the URL label's font and shares it between
            // both labels; a label font of size 9 gives size 10.
            Font f = new Font(lblTestUrl.Font.Family, lblTestUrl.Font.Size + 1, FontStyle.Bold);
            lblTestUrl.Font = f;
            lblTestName.Font = f;
        }

        public void Start_Click(object sender, EventArgs args)
        {
            // The text is read from the boxes at click time and passed on unvalidated, so empty
            // strings reach subscribers as they are. With no subscriber the dialog still closes.
            StartRecording?.Invoke(this, new ScriptRecordingRequested
            {
                TestName = TestName,
                TestUrl = TestUrl
            });

            Close();
        }

        public void Cancel_Click(object sender, EventArgs args)
        {
            Close();
        }

        /// <summary>
        /// Explicit interface implementation that sends callers of IScriptCreationView to the
        /// dialog's own ShowModal.
        /// </summary>
        void IScriptCreationView.ShowModal() => ShowModal();
    }
}
