/*
 * Shows one test case as a name link with run, edit and delete buttons, and turns each click into
 * a parameterless event. A listener tells which case was meant from the sender, whose TestCase
 * property holds the case assigned to it.
 */
using RalmeNex.Resources;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;

namespace RalmeNex.UI.Eto.Controls
{
    public class TestCaseEntryControl : BasePanel, ITestCaseEntryView
    {
        #region View nodes

        public LinkButton Name { get; set; }
        public Label Status { get; set; }
        public Button Edit { get; set; }
        public Button Delete { get; set; }
        public Button Run { get; set; }
        #endregion

        #region Events
        public event EventHandler DeleteRequested;
        public event EventHandler EditRequested;
        public event EventHandler RunRequested;
        public event EventHandler DetailsRequested;

        #endregion

        #region Fields

        private TestCase testCase;
        public TestCase TestCase
        {
            get { return testCase; }
            set
            {
                testCase = value;
                // The setter reads value.Name at once, so a null case cannot be assigned; the
                // status text is cleared on every assignment.
                Name.Text = value.Name;
                Status.Text = string.Empty;
            }
        }
        #endregion

        #region Constructor

        public TestCaseEntryControl()
        {
            XamlReader.Load(this);

            // The name is drawn two points above its loaded size, in the same family but without
            // the bold used elsewhere.
            var bigfont = new Font(Name.Font.Family, Name.Font.Size + 2);
            Name.Font = bigfont;

            Run.Text = Texte.Run;
            Edit.Text = Texte.Edit;
            Delete.Text = Texte.Delete;
        }
        #endregion

        #region User Actions
        private void Run_Click(object sender, EventArgs args)
        {
            RunRequested?.Invoke(this, EventArgs.Empty);
        }
        private void Edit_Click(object sender, EventArgs args)
        {
            EditRequested?.Invoke(this, EventArgs.Empty);
        }
        private void Delete_Click(object sender, EventArgs args)
        {
            DeleteRequested?.Invoke(this, EventArgs.Empty);
        }
        private void Details_Click(object sender, EventArgs args)
        {
            // DetailsRequested is separate from EditRequested, so the listener can treat a details
            // request differently from an edit.
            DetailsRequested?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
