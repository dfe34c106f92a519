/*
 * Shows a test suite as an editable name plus a list of test-case entries in an Eto view. The
 * constructor loads the XAML layout and sets localized texts. DisplayTestSuite rebuilds the list
 * with one TestCaseEntryControl per case and subscribes to its edit, delete, run and details
 * requests, passing each on as this control's TestCaseEventArgs event with the entry's TestCase.
 * Button clicks are passed on as parameterless events. GetSavePath and GetExportPath ask the user
 * for target files, and PickExportLanguage asks for an export language.
 */
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Models;
using RalmeNex.UI.Eto.Forms;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;
using System.IO;
using Texte = RalmeNex.Resources.Texte;

namespace RalmeNex.UI.Eto.Controls
{
    public class TestSuiteControl : BaseScrollable, ITestSuiteView
    {
        public event EventHandler RequestVisiblity;
        public ExplainControl ExplainControl { get; set; }
        public TextBox Name { get; set; }
        public Button Save { get; set; }
        public Button Close { get; set; }
        public Button Run { get; set; }
        public Button Export { get; set; }
        public Label TestsHeadline { get; set; }
        public Button Record { get; set; }
        public StackLayout TestCases { get; set; }
        /// <summary>
        /// Reads the name box as it is now, so edits made after DisplayTestSuite are included.
        /// </summary>
        public string SuiteName { get { return Name.Text; } }

        public event EventHandler CloseTestSuite;
        public event EventHandler RunCurrentTestSuite;
        public event EventHandler RecordNewTestCase;
        public event EventHandler SaveTestSuite;
        public event EventHandler ExportTestSuite;
        public event EventHandler<TestCaseEventArgs> EditTestCase;
        public event EventHandler<TestCaseEventArgs> DeleteTestCase;
        public event EventHandler<TestCaseEventArgs> RunTestCase;
        public event EventHandler<TestCaseEventArgs> DetailsTestCase;

        public TestSuiteControl()
        {
            // Must run first, because the named controls used below are assigned to this object's
            // properties when the XAML loads.
            XamlReader.Load(this);
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac64) 
                BackgroundColor = Colors.White;

            //1. display language texts
            var titleFont = new Font(Name.Font.Family, Name.Font.Size + 4, FontStyle.Bold);
            // One font object, 4 points larger and bold, is shared by the name box and the tests
            // headline.
            Name.Font = titleFont;
            TestsHeadline.Font = titleFont;
            TestsHeadline.Text = Texte.Suite_Tests;
            Save.Text = Texte.Save;
            Close.Text = Texte.Close;
            Run.Text = Texte.Run;
            Record.Text = Texte.Record_New_Test;
            Export.Text = Texte.Export;
            ExplainControl.Headline = Resources.Texte.Test_Suite;
            ExplainControl.ContentText = Resources.Texte.Test_Suite_Explained;
            ExplainControl.IconFilename = "testmanager32";
        }

        public void SetVisibility(bool visible)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                Visible = visible;
                if (visible)
                    RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }

        public void DisplayTestSuite(TestSuite suite)
        {
            // Queued on the UI thread; the method returns before the list is rebuilt.
            Application.Instance.AsyncInvoke(() =>
            {
                Name.Text = suite.Name;
                // The list is cleared before the null check, so a suite with null TestCases shows
                // its name and an empty list.
                TestCases.Items.Clear();

                if (suite.TestCases == null) return;
                foreach (var tc in suite.TestCases)
                {
                    // Each new entry's requests are routed through the handlers below, which pass
                    // them on with the entry's TestCase.
                    ITestCaseEntryView entryView = new TestCaseEntryControl();
                    entryView.TestCase = tc;
                    entryView.EditRequested += EntryView_EditRequested;
                    entryView.DeleteRequested += EntryView_DeleteRequested;
                    entryView.RunRequested += EntryView_RunRequested;
                    entryView.DetailsRequested += EntryView_DetailsRequested;
                    // The entry is cast to an Eto Control for layout; the true argument lets it
                    // expand across the stack.
                    var item = new StackLayoutItem((Control)entryView, true);
                    TestCases.Items.Add(item);
                }
            });
        }

        /// <summary>
        /// Shows a filepicker to retrieve the path where to save the suite
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Boolean GetSavePath(out String path)
        {
            // Opens in the same Personal subfolder used for recordings and proposes the current
            // name plus ".bts", for example "Login" becomes "Login.bts". On cancel, path is empty
            // and the result is false.
            var dialog = new SaveFileDialog();
            dialog.Filters.Add(new FileFilter("RalmeNex Test Suite", "bts"));
            dialog.Directory =
                new Uri(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex"));
            dialog.FileName = Name.Text + ".bts";
            if (dialog.ShowDialog(this) == DialogResult.Ok)
            {
                path = dialog.FileName;
                // The suffix check is case-sensitive, so "suite" becomes "suite.bts" but
                // "suite.BTS" becomes "suite.BTS.bts".
                if (!path.EndsWith(".bts"))
                    path += ".bts";
                return true;
            }
            path = string.Empty;
            return false;
        }

        /// <summary>
        /// Shows a filepicker to retrieve the path where to save the export
        /// </summary>
        /// <param name="path"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public Boolean GetExportPath(out String path, String extension)
        {
            // extension is given without a dot, since one is added here; with "cs" the proposed
            // name is "Suite.cs", and a chosen "out" becomes "out.cs".
            var dialog = new SaveFileDialog();
            dialog.Filters.Add(new FileFilter("File", extension));
            dialog.Directory =
                new Uri(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex"));
            dialog.FileName = "Suite." + extension;
            if (dialog.ShowDialog(this) == DialogResult.Ok)
            {
                path = dialog.FileName;
                if (!path.EndsWith("." + extension))
                    path += "." + extension;
                return true;
            }
            path = string.Empty;
            return false;
        }


        #region EVENT HANDLER

        /// <summary>
        /// sender is the TestCaseEntryControl these handlers were attached to in DisplayTestSuite;
        /// the handlers for delete, edit and details below pass on their requests the same way.
        /// </summary>
        private void EntryView_RunRequested(object sender, EventArgs e)
        {
            var view = (ITestCaseEntryView)sender;
            RunTestCase?.Invoke(this, new TestCaseEventArgs() { TestCase = view.TestCase });
        }

        private void EntryView_DeleteRequested(object sender, EventArgs e)
        {
            var view = (ITestCaseEntryView)sender;
            DeleteTestCase?.Invoke(this, new TestCaseEventArgs() { TestCase = view.TestCase });
        }

        private void EntryView_EditRequested(object sender, EventArgs e)
        {
            var view = (ITestCaseEntryView)sender;
            EditTestCase?.Invoke(this, new TestCaseEventArgs() { TestCase = view.TestCase });
        }

        private void EntryView_DetailsRequested(object sender, EventArgs e)
        {
            var view = (ITestCaseEntryView)sender;
            DetailsTestCase?.Invoke(this, new TestCaseEventArgs() { TestCase = view.TestCase });
        }

        public void SetTestSuiteStatus(TestExecutionResult result)
        {
        }

        public void SetTestCaseStatus(Int32 id, TestExecutionResult result)
        {
        }

        private void Save_Click(object sender, EventArgs args)
        {
            SaveTestSuite?.Invoke(this, EventArgs.Empty);
        }

        private void Close_Click(object sender, EventArgs args)
        {
            CloseTestSuite?.Invoke(this, EventArgs.Empty);
        }

        private void Run_Click(object sender, EventArgs args)
        {
            RunCurrentTestSuite?.Invoke(this, EventArgs.Empty);
        }

        private void Record_Click(object sender, EventArgs args)
        {
            RecordNewTestCase?.Invoke(this, EventArgs.Empty);
        }

        private void Export_Click(object sender, EventArgs args)
        {
            ExportTestSuite?.Invoke(this, EventArgs.Empty);
        }

        public ExportLanguage PickExportLanguage()
        {
            // A new picker is created on each call, and its PickLanguage result is returned.
            IExportLangagePickerView view = new Forms.ExportLanguagePicker();
            return view.PickLanguage();
        }

        #endregion
    }
}
