/*
 * A scrollable view that starts responsive screenshot tests. It offers a URL combo box filled from
 * the history, a table of browser checkboxes built by SetBrowserOptions, and group checkboxes that
 * tick subsets of that table. The start button and each recent-test entry raise
 * GenerateScreenshots with a URL and a browser list. The handlers share one layout in
 * BrowserSelection: each browser row holds a CheckBox in cell 0 whose Tag is its
 * ResponsiveTestBrowser, followed by a spacer row whose cell 0 is a Panel. SetVisibility posts its
 * work to the UI thread and raises RequestVisiblity when the view is shown.
 */
using RalmeNex.CustomEventArgs;
using RalmeNex.Models;
using RalmeNex.Resources;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Models;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using RalmeNex.Shared.Enums;

namespace RalmeNex.UI.Eto.Controls
{
    public class ResponsiveControl : BaseScrollable, IResponsiveView
    {

        // Explain Control
        public ExplainControl ExplainControl { get; set; }

        // Script Selection Control
        public ScriptSelectionControl ScriptSelectionControl { get; set; }

        // Label with Headline
        public Label HeadlineControl { get; set; }

        // Text field for url
        public ComboBox UrlBox { get; set; }

        // Button to open url from file
        public Button OpenFile { get; set; }

        // Button to start resposive screenshot test
        public Button StartTest { get; set; }

        // Label with Headline
        public Label RecentTestsHeadline { get; set; }

        // Panel with recent tests
        public StackLayout RecentTestsPanel { get; set; }

        // Label with Headline
        public Label BrowserSelectionHeadline { get; set; }

        // Table Layout of browser selection
        public TableLayout BrowserSelection { get; set; }

        // Select ALl Checkbox
        public CheckBox SelectAll { get; set; }

        // Select ALl Label
        public Label SelectAllLabel { get; set; }

        // Select desktop browsers
        public CheckBox SelectDesktop { get; set; }

        // Select desktop browsers
        public Label SelectDesktopLabel { get; set; }

        // Select iOS browsers
        public CheckBox SelectIOS { get; set; }

        // Select iOS browsers
        public Label SelectIOSLabel { get; set; }

        public Label SelectAndroidLabel { get; set; }

        public CheckBox SelectAndroid { get; set; }

        /// <summary>
        /// This reads and writes the combo box text directly. After a history pick it holds the
        /// shortened text, not the full URL kept in the item's Key.
        /// </summary>
        public string Url { get { return UrlBox.Text; } set { UrlBox.Text = value; } }

        /// <summary>
        /// Raised both by the start button, with the current checkbox selection, and by a
        /// recent-test entry, with that entry's saved list.
        /// </summary>
        public event EventHandler<ResponsiveTestEventArgs> GenerateScreenshots;

        /// <summary>
        /// Raised only from SetVisibility(true), after the view has been made visible.
        /// </summary>
        public event EventHandler RequestVisiblity;

        public ResponsiveControl()
        {
            // This builds the controls declared above from the markup. Every later line
            // dereferences them.
            XamlReader.Load(this);
            // On OSX the background is left at its default; on every other platform it is set to
            // white.
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.OSX) this.BackgroundColor = Colors.White;

            // Set texts
            this.HeadlineControl.Text = Texte.Start_New_Responsive_Test;
            // The headline becomes four points larger and bold.
            this.HeadlineControl.Font = new Font(this.HeadlineControl.Font.Family, this.HeadlineControl.Font.Size + 4, FontStyle.Bold, FontDecoration.None);

            // On Linux the URL box keeps its default font.
            if (!EtoEnvironment.Platform.IsLinux) this.UrlBox.Font = new Font(this.UrlBox.Font.Family, this.UrlBox.Font.Size + 2, FontStyle.None, FontDecoration.None);
            // The example URL is the initial text, so starting without typing sends it.
            this.UrlBox.Text = RalmeNex.Resources.Texte.Example_URL;

            this.StartTest.Text = Texte.Welcome_Start_Responsive;
            this.OpenFile.Image = ResourcesHelper.GetPngFromResourceFile("open_32");
            this.OpenFile.Style = "image-button";

            this.ExplainControl.Headline = (Texte.Responsive);
            this.ExplainControl.ContentText = (Texte.Responsive_Text);
            this.ExplainControl.IconFilename = ("responsive_32");

            // The size comes from the headline font after it was enlarged, so the two section
            // headlines are eight points above the original size. For example, a base size of 10
            // gives a headline of 14 and section headlines of 18.
            Font normalBoldFont = new Font(this.HeadlineControl.Font.Family, this.HeadlineControl.Font.Size + 4, FontStyle.Bold, FontDecoration.None);
            this.RecentTestsHeadline.Text = Texte.Recent_Responsive_Headline;
            this.RecentTestsHeadline.Font = normalBoldFont;
            this.BrowserSelectionHeadline.Font = normalBoldFont;
            this.BrowserSelectionHeadline.Text = Texte.Select_Browsers;
            this.SelectAllLabel.Text = Texte.Select_All;
            this.SelectDesktopLabel.Text = Texte.Select_Desktop;
            this.SelectIOSLabel.Text = Texte.Select_IOS;
            this.SelectAndroidLabel.Text = Texte.Select_Android;
        }

        /// <summary>
        /// This sets every browser checkbox and the three group boxes to the Select All state.
        /// Layout is suspended so the table is laid out once rather than after each change.
        /// </summary>
        private void SelectAll_CheckedChanged(object sender, EventArgs e)
        {
            // Suspend layout
            BrowserSelection.SuspendLayout();

            // Select all browsers
            foreach (TableRow row in BrowserSelection.Rows)
            {
                // Only cell 0 is inspected. The exact-type test skips the spacer rows, whose cell
                // 0 is a Panel.
                var cell = row.Cells[0];
                if (cell.Control.GetType().Equals(typeof(CheckBox)))
                {
                    CheckBox checkBox = (CheckBox)cell.Control;
                    checkBox.Checked = SelectAll.Checked;
                }
            }

            // Select Desktop Browsers
            SelectDesktop.Checked = SelectAll.Checked;
            
            // Select iOS Browsers
            SelectIOS.Checked = SelectAll.Checked;

            // Select Android Browsers
            SelectAndroid.Checked = SelectAll.Checked;
            // resume layout
            BrowserSelection.ResumeLayout();
        }

        private void SelectDesktop_CheckedChanged(object sender, EventArgs e)
        {
            // Suspend layout
            BrowserSelection.SuspendLayout();

            // Select Desktop-Browsers
            foreach (TableRow row in BrowserSelection.Rows)
            {
                var cell = row.Cells[0];
                if (cell.Control.GetType().Equals(typeof(CheckBox)))
                {
                    CheckBox checkBox = (CheckBox)cell.Control;
                    // The Tag was set in SetBrowserOptions, so every CheckBox in cell 0 carries a
                    // ResponsiveTestBrowser.
                    ResponsiveTestBrowser browser = (ResponsiveTestBrowser)checkBox.Tag;
                    // A desktop browser is one whose Browser identifier starts with "CHROME"
                    // (case-sensitive). Its Name is not consulted.
                    if (browser.Browser.StartsWith("CHROME")) checkBox.Checked = SelectDesktop.Checked;
                }
            }

            // Resume layout
            BrowserSelection.ResumeLayout();

        }

        private void SelectIOS_CheckedChanged(object sender, EventArgs e)
        {
            // Suspend layout
            BrowserSelection.SuspendLayout();

            // Select IOS-Browsers
            foreach (TableRow row in BrowserSelection.Rows)
            {
                var cell = row.Cells[0];
                if (cell.Control.GetType().Equals(typeof(CheckBox)))
                {
                    CheckBox checkBox = (CheckBox)cell.Control;
                    ResponsiveTestBrowser browser = (ResponsiveTestBrowser)checkBox.Tag;
                    // iOS is matched on the display Name, case-sensitively. A CHROME entry whose
                    // Name contains iPhone is also toggled by the desktop box.
                    if (browser.Name.Contains("iPad") || browser.Name.Contains("iPhone"))
                    {
                        checkBox.Checked = SelectIOS.Checked;
                    }
                }
            }

            // Resume layout
            BrowserSelection.ResumeLayout();

        }

        private void SelectAndroid_CheckedChanged(object sender, EventArgs e)
        {
            // Suspend layout
            BrowserSelection.SuspendLayout();

            // Select Android-Browsers
            foreach (TableRow row in BrowserSelection.Rows)
            {
                var cell = row.Cells[0];
                if (cell.Control.GetType().Equals(typeof(CheckBox)))
                {
                    CheckBox checkBox = (CheckBox)cell.Control;
                    ResponsiveTestBrowser browser = (ResponsiveTestBrowser)checkBox.Tag;
                    // Android is whatever remains: not CHROME, not iPad or iPhone, and no "custom"
                    // in the name. A non-CHROME entry named "custom 800x600" belongs to no group
                    // and changes only through Select All.
                    if (!browser.Browser.StartsWith("CHROME") && !browser.Name.Contains("iPad") && !browser.Name.Contains("iPhone") && !browser.Name.Contains("custom"))
                    {
                        checkBox.Checked = SelectAndroid.Checked;
                    }
                }
            }

            // Resume layout
            BrowserSelection.ResumeLayout();

        }

        public void FocusUrl()
        {
            this.UrlBox.Focus();
        }

        public void SetVisibility(bool visible)
        {
            // AsyncInvoke queues the work on the UI thread and returns at once, so callers may be
            // on any thread. The visibility change and the event happen later, on the UI thread.
            global::Eto.Forms.Application.Instance.AsyncInvoke(() =>
            {
                // Set IView-Visibility
                this.Visible = visible;

                // Trigger update on Responsive tab
                if (visible)  this.RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }

        public void UpdateHistory(History history)
        {
            // Get list of history items
            List<string> urls = new List<string>();
            // The loop below runs over this separate list, not over history.Items itself.
            urls.AddRange(history.Items.ToArray());
            
            // Clear combo box
            this.UrlBox.Items.Clear();
            
            // Update combo box items
            foreach (string url in urls)
            {
                this.UrlBox.Items.Add(new ListItem { Key = url, Text = url.Replace("http://", "").Replace("https://", "") });
            }
        }

        private void StartTest_Click(object sender, EventArgs e)
        {
            // The browser list can be empty if nothing is checked. The receiver must handle that
            // case.
            // A picked history item shows its URL without the scheme, so its stored Key is sent instead.
            ListItem selectedItem = UrlBox.SelectedValue as ListItem;
            string url = selectedItem != null && selectedItem.Text == UrlBox.Text ? selectedItem.Key : UrlBox.Text;
            this.GenerateScreenshots?.Invoke(this, new ResponsiveTestEventArgs { URL = url, Browsers = GetSelectedBrowsers() });
        }

        private void OpenFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filters.Add(new FileFilter("HTML", "html", "htm"));
            DialogResult result = fileDialog.ShowDialog(this);
            if (result == DialogResult.Ok)
            {
                // The chosen file's path becomes the text sent as the URL on start.
                this.UrlBox.Text = fileDialog.FileName;
            }
        }

        /// <summary>
        /// A null list leaves the old entries in place. An empty list clears the panel and hides
        /// the headline.
        /// </summary>
        public void UpdateRecentResponsiveTests(IList<ResponsiveTestModel> tests)
        {
            if (tests == null) return;

            // Remove recent tests
            this.RecentTestsPanel.Items.Clear();

            this.RecentTestsHeadline.Visible = tests.Count > 0;

            // Add new responsive tests
            foreach (ResponsiveTestModel test in tests)
            {
                IRecentResponsiveTestListEntryView entryView = new RecentResponsiveTestListEntryControl();
                entryView.URL = test.Url;
                // The entry gets its own list of the same browser objects, so later changes to the
                // model's list do not alter it.
                entryView.Browsers = new List<ResponsiveTestBrowser>(test.Browsers);
                entryView.TestStarted += EntryView_TestStarted;
                // The true argument expands the entry to fill the panel's width.
                this.RecentTestsPanel.Items.Add(new StackLayoutItem((Control)entryView, true));
            }
        }

        private void EntryView_TestStarted(object sender, EventArgs e)
        {
            // Set URL accordingly
            IRecentResponsiveTestListEntryView entryView = (IRecentResponsiveTestListEntryView)sender;
            // The URL is copied into the box for display. The event uses the entry's saved
            // browsers, ignoring the current checkboxes.
            this.UrlBox.Text = entryView.URL;
            this.GenerateScreenshots?.Invoke(this, new ResponsiveTestEventArgs { URL = entryView.URL, Browsers = entryView.Browsers });
        }

        /// <summary>
        /// The result follows table order, which is the order given to SetBrowserOptions. It is
        /// empty when nothing is checked or no rows exist.
        /// </summary>
        private List<ResponsiveTestBrowser> GetSelectedBrowsers()
        {
            List<ResponsiveTestBrowser> selectedBrowsers = new List<ResponsiveTestBrowser>();

            // Iterate through table to get selected browsers
            foreach (TableRow row in BrowserSelection.Rows)
            {
                var cell = row.Cells[0];
                if (cell.Control.GetType().Equals(typeof(CheckBox)))
                {
                    CheckBox checkBox = (CheckBox)cell.Control;
                    if (checkBox.Checked == true)
                    {
                        selectedBrowsers.Add((ResponsiveTestBrowser)checkBox.Tag);
                    }
                }
            }
            return selectedBrowsers;
        }

        /// <summary>
        /// Each browser adds two rows, so three browsers give six. A new checkbox starts in the
        /// Select All state, while the group boxes are not consulted.
        /// </summary>
        public void SetBrowserOptions(List<ResponsiveTestBrowser> browsers)
        {
            // Remove old rows
            this.BrowserSelection.Rows.Clear();

            // Add new rows
            foreach (ResponsiveTestBrowser browser in browsers)
            {
                TableRow row = new TableRow();

                TableCell checkboxCell = new TableCell();
                CheckBox checkBox = new CheckBox();
                checkBox.Tag = browser;
                checkBox.Checked = this.SelectAll.Checked;
                checkboxCell.Control = checkBox;

                TableCell nameCell = new TableCell();
                Label browserLabel = new Label();
                browserLabel.Text = "  " + browser.Name + " (" + browser.Resolution + ")";
                nameCell.Control = browserLabel;

                row.Cells.Add(checkboxCell);
                row.Cells.Add(nameCell);
                this.BrowserSelection.Rows.Add(row);

                // This spacer row adds five pixels between entries. Its cell 0 is a Panel, so
                // every checkbox loop skips it.
                TableRow emptyRow = new TableRow();
                TableCell emptyCell = new TableCell();
                Panel panel = new Panel();
                panel.Height = 5;
                emptyCell.Control = panel;
                emptyRow.Cells.Add(emptyCell);
                this.BrowserSelection.Rows.Add(emptyRow);
            }
        }

        /// <summary>
        /// Returns the explain panel created from the markup, whose texts the constructor set.
        /// </summary>
        public IExplainView GetExplainView()
        {
            return ExplainControl;
        }
    }
}
