/*
 * Shows and drives a test run in an Eto view. The constructor loads the XAML layout, sets the
 * localized texts and a default recording folder, and binds the tree to treeItems.
 * DisplayTestSuite fills that tree with one node per browser, each holding test-case children, and
 * MarkTestCase and MarkBrowser later find those nodes by tag to swap their status images. The
 * Start button toggles isRunning, raising RunRequested or CancelRequested and locking or unlocking
 * the browser list and recording controls. TestRunFinished and StartedAutomatically set the same
 * running state from outside. Several members do their control work inside
 * Application.Instance.Invoke or AsyncInvoke on the UI thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalmeNex.Devices;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Models;
using RalmeNex.UI.Eto.Forms;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using Texte = RalmeNex.Resources.Texte;

namespace RalmeNex.UI.Eto.Controls
{
	public class TestRunControl : BaseScrollable, ITestRunView
	{
        /// <summary>
        /// Raised from SetVisibility, and only when the control is made visible.
        /// </summary>
        public event EventHandler RequestVisiblity;
        public ExplainControl ExplainControl { get; set; }
        public Label Headline { get; set; }
        public Button Start { get; set; }
        public Label StatusLabel { get; set; }
        public TreeView TestSuiteTree { get; set; }
        public TextBox TestResult { get; set; }
        public BrowserSelectionListControl BrowserSelectionListControl { get; set; }

        public CheckBox RecordScreenCheckbox { get; set; }
        public Label RecordScreenLabel { get; set; }
        public Button RecordScreenDirectoryChange { get; set; }
        public Label RecordScreenDirectoryPath { get; set; }

        public event EventHandler RunRequested;
        public event EventHandler CancelRequested;
        public event EventHandler<TestCaseEventArgs> TestCaseSelected;
        
        /// <summary>
        /// The tree's data source: top-level items are tagged with the browser string and their
        /// children with TestCase objects, and MarkTestCase, MarkBrowser and the selection handler
        /// depend on that layout.
        /// </summary>
        private TreeItemCollection treeItems = new TreeItemCollection();

        /// <summary>
        /// Decides whether a Start click cancels or starts a run, and whether UpdateStatus may
        /// change Start.Enabled.
        /// </summary>
        private bool isRunning = false;
        public TestRunControl()
		{
			// Must run before the property accesses below, which use the named controls that
			// loading the XAML assigns to this object's properties.
			XamlReader.Load(this);
			if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac64) 
				BackgroundColor = Colors.White;

			//1. display language texts
	        var titleFont = new Font(Headline.Font.Family, Headline.Font.Size + 4, FontStyle.Bold);
	        // The title uses the loaded font's family at 4 points larger and bold; for example, a
	        // 10 pt font becomes 14 pt bold.
	        Headline.Font = titleFont;
			Headline.Text = Texte.Run_Tests;
			Start.Text = Texte.Start;
	        ExplainControl.Headline = Resources.Texte.Run_Tests;
	        ExplainControl.ContentText = Resources.Texte.Run_Tests_Explained;
	        ExplainControl.IconFilename = "testmanager32";
	        StatusLabel.Text = Resources.Texte.Click_Run_To_Start;
            RecordScreenLabel.Text = Resources.Texte.Record_Screen;
            RecordScreenLabel.VerticalAlignment = VerticalAlignment.Center;
	        RecordScreenDirectoryPath.VerticalAlignment = VerticalAlignment.Center;
            RecordScreenDirectoryChange.Text = Texte.Select_Directory;
	        // The default recording folder is the user's Personal folder plus "MultiBrowser" or
	        // "RalmeNex", the same folder TestSuiteControl offers when saving.
	        RecordScreenDirectoryPath.Text = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex");


            //2. config the TreeView
            TestSuiteTree.DataStore = treeItems;

            //3. config browser selection view
            this.BrowserSelectionListControl.SetIdentifier("TestRunner");
        }

	    /// <summary>
	    /// For a test-case node, raises TestCaseSelected with that case and the browser taken from
	    /// the parent node's tag; selecting a browser node instead clears the details box.
	    /// </summary>
	    private void TestSuiteTree_SelectionChanged(object sender, EventArgs e)
        {
            var selectedItem = (TreeItem)TestSuiteTree.SelectedItem;
            if (selectedItem == null) return;

            if (selectedItem.Tag is TestCase)
            {
                var tc = (TestCase) selectedItem.Tag;
                // The parent of a test-case node is always a browser node, whose Tag is the raw
                // browser string set in CreateItemForBrowser.
                var browser = Convert.ToString(((TreeItem) selectedItem.Parent).Tag);
                TestCaseSelected?.Invoke(this, new TestCaseEventArgs(){Browser = browser, TestCase = tc});
            }
            else
            {
                TestResult.Text = string.Empty;
                return;
            }
        }

        public void SetVisibility(bool visible)
        {
            // AsyncInvoke queues the change on the UI thread and returns without waiting for it.
            Application.Instance.AsyncInvoke(() =>
            {
                Visible = visible;
                if (visible)
                    RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Displays a test suite & its according test cases in a tree view
        /// </summary>
        /// <param name="suite"></param>
        public void DisplayTestSuite(TestSuite suite, TestCase test)
        {
            // The tree is detached while the collection is cleared and refilled, then reattached
            // and refreshed.
            TestSuiteTree.DataStore = null; //unbind
            treeItems.Clear();
            // Builds one top-level node per browser in the run configuration; with two browsers
            // and a null test, every suite case appears twice, once under each browser.
            foreach (var b in suite.TestRunConfiguration.TestBrowsers)
            {
                treeItems.Add(CreateItemForBrowser(b, suite, test));
            }
            TestSuiteTree.DataStore = treeItems; //rebind
            TestSuiteTree.RefreshData();
        }

        /// <summary>
        /// Updates the status of a TestCase run
        /// </summary>
        /// <param name="status"></param>
        /// <param name="canClose"></param>
        public void UpdateStatus(string status, bool canClose)
        {
            try
            {
                // Invoke blocks until the UI thread has run the lambda; if it throws
                // InvalidOperationException or TaskCanceledException, the update is silently
                // dropped.
                Application.Instance.Invoke(() =>
                {
                    if (isRunning)
                    {
                        // During a run Start serves as the cancel button, so canClose decides
                        // whether it can be pressed; when idle the button is left alone.
                        Start.Enabled = canClose;
                    }

                    // A null or empty status keeps the current label text, so a caller can change
                    // only the button state.
                    if (!string.IsNullOrEmpty(status)) StatusLabel.Text = status;
                });
            }
            catch (InvalidOperationException)
            {
            }
            catch (TaskCanceledException) { }
        }

        /// <summary>
        /// Marks a TestCase as Success or Failed
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="test"></param>
        /// <param name="hasFailed"></param>
        public void MarkTestCase(string browser, TestCase test, bool hasFailed)
        {
            Application.Instance.Invoke(() =>
            {
                // First throws if no node matches, so browser must be one of the browsers passed
                // to DisplayTestSuite. The TestCase match uses Equals, which is reference equality
                // unless TestCase overrides it.
                var bItem = (TreeItem)treeItems.Where(o => ((TreeItem)o).Tag.Equals(browser)).First();
                TreeItem treeItem = (TreeItem)bItem.Children.Where(o => ((TreeItem)o).Tag.Equals(test)).First();
                
                if (hasFailed)
                {
                    treeItem.Image = ResourcesHelper.GetPngFromResourceFile("failed");
                }
                else
                {
                    treeItem.Image = ResourcesHelper.GetPngFromResourceFile("success");
                }

                // Refreshes the tree so the new image shows.
                TestSuiteTree.RefreshData();
            });
        }

        /// <summary>
        /// Marks a complete Browser as Success or Failed
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="hasFailed"></param>
        public void MarkBrowser(string browser, bool hasFailed)
        {
            Application.Instance.Invoke(() =>
            {
                var treeItem = (TreeItem)treeItems.Where(o => ((TreeItem)o).Tag.Equals(browser)).First();

                if (hasFailed)
                {
                    treeItem.Image = ResourcesHelper.GetPngFromResourceFile("failed");
                }
                else
                {
                    treeItem.Image = ResourcesHelper.GetPngFromResourceFile("success");
                }

                TestSuiteTree.RefreshData();
            });
        }

        #region PRIVATE HELPER

        /// <summary>
        /// Builds a browser node labelled with the configured display name but tagged with the raw
        /// browser string, expanded and showing the "waiting" image. With a null test it gets one
        /// child per suite case; otherwise it gets only the given test.
        /// </summary>
        private TreeItem CreateItemForBrowser(string browser, TestSuite suite, TestCase test)
        {
            var config = BrowserConfiguration.GetBrowserConfiguration(browser);
	        
            var config_item = new TreeItem
            {
                Text = config.name,
                Tag = browser,
				Expanded = true,
	           
                Image = ResourcesHelper.GetPngFromResourceFile("waiting")
            };

            if (test == null) //collect all tests for this browser
            {
                foreach (var tc in suite.TestCases)
                {
                    var test_item = new TreeItem
                    {
                        Text = tc.Name,
                        Tag = tc,
                        Image = ResourcesHelper.GetPngFromResourceFile("waiting")
                    };
                    config_item.Children.Add(test_item);
                }
            }
            else //only add the given test
            {
                var test_item = new TreeItem
                {
                    Text = test.Name,
                    Tag = test,
                    Image = ResourcesHelper.GetPngFromResourceFile("waiting")
                };
                config_item.Children.Add(test_item);
            }

            return config_item;
        }

        #endregion

        #region EVENT HANDLER

        /// <summary>
        /// Toggles between cancelling and starting. The run settings are disabled while running, so
        /// the browser choice and recording options cannot change during a run.
        /// </summary>
        private void Start_Click(object sender, EventArgs args)
        {
            if (isRunning)
            {
                CancelRequested?.Invoke(this, EventArgs.Empty);
                Start.Text = Texte.Run;
                StatusLabel.Text = Texte.Click_Run_To_Start;
                isRunning = false;
                BrowserSelectionListControl.Enabled = true;
                RecordScreenCheckbox.Enabled = true;
                RecordScreenDirectoryChange.Enabled = true;

            }
            else
            {
                RunRequested?.Invoke(this, EventArgs.Empty);
                Start.Text = Texte.Cancel;
                isRunning = true;
                BrowserSelectionListControl.Enabled = false;
                RecordScreenCheckbox.Enabled = false;
                RecordScreenDirectoryChange.Enabled = false;
                // Clears details left over from the previous run.
                TestResult.Text = string.Empty;
            }
        }
        /// <summary>
        /// Opens the folder picker at the current path; cancelling or returning an empty path keeps
        /// the old value.
        /// </summary>
        private void RecordScreenDirectory_Click(object sender, EventArgs args)
        {

            var dialog = new SelectFolderDialog();
            dialog.Directory = RecordScreenDirectoryPath.Text;
            var result = dialog.ShowDialog(this);
            if (result == DialogResult.Ok)
            {
                if (string.IsNullOrEmpty(dialog.Directory)) return;

                RecordScreenDirectoryPath.Text = dialog.Directory;
            }
        }

        #endregion

        #region UI VIEW METHOD

        public void ShowTestCaseDetails(string message)
        {
            TestResult.Text = message;
        }

        /// <summary>
        /// Resets the control to idle and then overwrites the status with Success or Failed. Unlike
        /// the Invoke-wrapped members, it sets the controls directly on the calling thread.
        /// </summary>
        public void TestRunFinished(bool success)
        {
            Start.Text = Texte.Start;
            isRunning = false;
            Start.Enabled = true;
            StatusLabel.Text = Texte.Click_Run_To_Start;
            BrowserSelectionListControl.Enabled = true;
            RecordScreenCheckbox.Enabled = true;
            RecordScreenDirectoryChange.Enabled = true;
            if (success)
            {
                StatusLabel.Text = Texte.Success;
            }
            else
            {
                StatusLabel.Text = Texte.Failed;
            }
        }

        public IBrowserSelectionListView GetBrowserSelectionListView()
        {
            return BrowserSelectionListControl;
        }

        public double GetScalingFactor()
        {
            // Returns the LogicalPixelSize of the screen that contains the control's location,
            // converted to screen coordinates, read on the UI thread.
            return Application.Instance.Invoke(() =>
            {
                var screen = Screen.FromPoint(PointToScreen(Location));
                return screen.LogicalPixelSize;
            });
        }

        /// <summary>
        /// Called to visualisy that this test was automatically started
        /// </summary>
        public void StartedAutomatically()
        {
            // Puts the control into the running state without raising RunRequested; unlike
            // Start_Click, it leaves the recording controls enabled and the details box unchanged.
            Start.Text = Texte.Cancel;
            isRunning = true;
            BrowserSelectionListControl.Enabled = false;
        }

        /// <summary>
        /// Reads and writes the checkbox on the UI thread. Checked is a nullable bool, so the
        /// getter's .Value throws if the checkbox holds null.
        /// </summary>
        public Boolean RecordScreen
        {
            get { return Application.Instance.Invoke(() =>
            {
               return RecordScreenCheckbox.Checked.Value;
            }); }
            set { Application.Instance.Invoke(() =>
            {
                RecordScreenCheckbox.Checked = value;
            }); }
        }

        /// <summary>
        /// The recording folder shown in the label, read and written on the UI thread; it starts at
        /// the constructor's default and changes through the folder dialog.
        /// </summary>
        public String RecordScreenDirectory
        {
            get { return Application.Instance.Invoke(() =>
            {
                return RecordScreenDirectoryPath.Text;
            }); }
            set
            {
                Application.Instance.Invoke(() =>
                {
                    RecordScreenDirectoryPath.Text = value;
                });
            }
        }

        #endregion
	}
}
