/*
 * Start page of the test manager: it offers recording a new test or loading a saved suite, and
 * raises CreateNewTestSuite or OpenTestSuite for the listener to act on. The constructor loads the
 * markup, then sets the fonts and the localized texts. SetVisibility and SetEnabled both apply
 * their changes through Application.Instance on the UI thread, the first waiting for the change
 * and the second not.
 */
using RalmeNex.Shared.Helper;
using RalmeNex.Resources;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;
using RalmeNex.Shared.Enums;

namespace RalmeNex.UI.Eto.Controls
{
    public class TestManagerControl : BaseScrollable, ITestManagerView
    {
        #region View nodes

        public ExplainControl ExplainControl { get; set; }
        public event EventHandler RequestVisiblity;

        public Label HeadlineControl { get; set; }
        public Label SubHeadlineControl { get; set; }
        public Label OrControl { get; set; }
        public Button RecordTest { get; set; }
        public Button LoadSuiteButton { get; set; }

        #endregion
        #region Events

        public event EventHandler<TestSuiteEventArgs> OpenTestSuite;
        public event EventHandler CreateNewTestSuite;
        #endregion

        #region Constructor

        public TestManagerControl()
        {
            XamlReader.Load(this);

            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Web)
                BackgroundColor = Colors.White;

            // The headline and the "or" label share a bold font four points above the headline's
            // loaded size; the subheadline gets a bold font one point above its own size.
            var bigfont = new Font(HeadlineControl.Font.Family, HeadlineControl.Font.Size + 4, FontStyle.Bold);
            var midfont = new Font(SubHeadlineControl.Font.Family, SubHeadlineControl.Font.Size + 1, FontStyle.Bold);

            HeadlineControl.Font = bigfont;
            HeadlineControl.Text = Texte.Create_Or_Load_Suite;

            SubHeadlineControl.Font = midfont;
            SubHeadlineControl.Text = Texte.TestManager_SubHeader;

            OrControl.Font = bigfont;
            OrControl.Text = Texte.Or;

            RecordTest.Text = Texte.Record_New_Test;
            LoadSuiteButton.Text = Texte.Load_Suite;

            this.ExplainControl.Headline = Texte.Welcome_TestManager;
            this.ExplainControl.ContentText = Texte.TestManager_Explained;
            this.ExplainControl.IconFilename = "testmanager32";
        }
        #endregion

        #region Public methods

        public void SetVisibility(bool visible)
        {
            // Blocks until the UI thread has applied the change; RequestVisiblity fires only when
            // the view becomes visible.
            global::Eto.Forms.Application.Instance.Invoke(delegate
            {
                this.Visible = visible;
                if (visible) RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }
        #endregion

        #region User actions
        void RecordTest_Click(object sender, EventArgs e)
        {
            // RecordTest_Click and CreateSuite_Click both raise CreateNewTestSuite, so either
            // button starts the same flow.
            CreateNewTestSuite?.Invoke(this, EventArgs.Empty);
        }

        void LoadSuite_Click(object sender, EventArgs e)
        {
            // Single-file picker limited to the suite extension; nothing is raised if the user
            // cancels, and the chosen path is passed on without being read here.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.MultiSelect = false;
            dlg.Filters.Add(new FileFilter("RalmeNex Test Suite", "bts"));

            var result = dlg.ShowDialog(this);
            if (result == DialogResult.Ok)
            {
                OpenTestSuite?.Invoke(this, new TestSuiteEventArgs { Path = dlg.FileName });
            }
        }

        public void SetEnabled(bool enabled)
        {
            // Unlike SetVisibility, this queues the change and returns at once, so the buttons can
            // still be in their old state right after the call.
            global::Eto.Forms.Application.Instance.AsyncInvoke(delegate
            {
                RecordTest.Enabled = enabled;
                LoadSuiteButton.Enabled = enabled;
            });
        }

        void CreateSuite_Click(object sender, EventArgs e)
        {
            CreateNewTestSuite?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
