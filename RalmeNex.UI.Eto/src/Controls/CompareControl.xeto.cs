/*
 * Runs the browser-compare screen in two states: setup and running. In setup the user enters a
 * URL, picks browsers and a resolution, or restarts a recent test. While a test runs, a panel
 * lists each launched browser with its status and progress. SetCompareTestRunning switches every
 * control between the two states. ShowPleaseWait disables input while browsers launch, and
 * RemoveCompareTest returns the screen to setup. Methods that wrap their work in AsyncInvoke may
 * be called from worker threads. UpdateHistory, UpdateRecentCompareTests, ShowPleaseWait and
 * FocusUrl change controls directly and must be called on the UI thread.
 */
using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Models;
using RalmeNex.Resources;
using RalmeNex.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Color = Eto.Drawing.Colors;
using Eto.Serialization.Xaml;

namespace RalmeNex.UI.Eto.Controls
{
    public class CompareControl : BaseScrollable, ICompareView
    {
        public BrowserSelectionListControl BrowserSelectionListControl { get; set; }
        public ResolutionSelectionControl ResolutionSelection { get; set; }
        public ExplainControl ExplainControl { get; set; }
        public Label HeadlineControl { get; set; }
        public ComboBox UrlBox { get; set; }
        public Button StartTest { get; set; }
        public Button EndTest { get; set; }
        public Label RecentTestsHeadline { get; set; }
        public Label BrowserSelectionHeadline { get; set; }
        public StackLayout RecentTestsPanel { get; set; }
        public Label RunningBrowsersHeadline { get; set; }
        public StackLayout RunningBrowsersPanel { get; set; }

        public event EventHandler TestEnded;
        public event EventHandler<CompareTestEventArgs> TestRestarted;
        public event EventHandler TestStarted;
        public event EventHandler RequestVisiblity;

        public IResolutionSelectionView ResolutionSelectionView
        {
            get
            {
                return ResolutionSelection;
            }
        }

        public string Url
        {
            get
            {
                ListItem selectedItem = UrlBox.SelectedValue as ListItem;
                return selectedItem != null && selectedItem.Text == UrlBox.Text ? selectedItem.Key : UrlBox.Text;
            }
            set
            {
                UrlBox.Text = value;
            }
        }

        public CompareControl()
        {
            XamlReader.Load(this);

            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.ipad_os) BackgroundColor = Color.White;

            ExplainControl.Headline = Texte.Compare;
            ExplainControl.ContentText = Texte.Compare_Text;
            ExplainControl.IconFilename = "compare_new_32";

            Font f = new Font(HeadlineControl.Font.Family, HeadlineControl.Font.Size + 4, FontStyle.Bold);
            HeadlineControl.Font = f;
            HeadlineControl.Text = Texte.Start_New_Browser_Compare;
            if (!global::Eto.EtoEnvironment.Platform.IsLinux)
            UrlBox.Font = new Font(UrlBox.Font.Family, UrlBox.Font.Size + 2);
            UrlBox.Text = Texte.Example_URL;
            StartTest.Text = Texte.Start_Test;
            EndTest.Text = Texte.End_Test;

            // This identifier ends up in the Tag of the inner browser combo box.
            BrowserSelectionListControl.SetIdentifier("Compare");

            RecentTestsHeadline.Text = Texte.Recent_Compare_Headline;
            RecentTestsHeadline.Font = f;
            BrowserSelectionHeadline.Text = Texte.Select_2_or_more;
            BrowserSelectionHeadline.Font = f;
            RunningBrowsersHeadline.Text = Texte.Running_Browsers;
            RunningBrowsersHeadline.Font = f;
            
        }

        public void FocusUrl()
        {
            UrlBox.Focus();
        }

        public double GetScalingFactor()
        {
            // Returns the logical pixel size of the screen under the control, or 1.0 when the
            // screen lookup throws InvalidOperationException.
            try
            {
                return Screen.FromPoint(PointToScreen(Location)).LogicalPixelSize;
            }
            catch (InvalidOperationException)
            {
                return 1.0;
            }
        }

        public int GetScreenHeight()
        {
            // Takes the working area of the screen under the control and truncates it to whole
            // units. Unlike GetScalingFactor, this method catches no exceptions.
            return (int)Screen.FromPoint(PointToScreen(Location)).WorkingArea.Size.Height;
        }

        public int GetScreenWidth()
        {
            return (int)Screen.FromPoint(PointToScreen(Location)).WorkingArea.Size.Width;
        }

        public void RemoveCompareTest()
        {
            // Queued on the UI thread, it switches back to setup, which re-enables StartTest and
            // the input controls.
            Application.Instance.AsyncInvoke(() => {
                SetCompareTestRunning(false);
            });
        }

        public void SetCompareTest(CompareTestModel test)
        {
            // Switches to the running state and rebuilds the running panel from test.IDs. Each key
            // is a browser identifier and each value is a numeric browser id. Every entry starts
            // as INITIALISING with zero progress.
            Application.Instance.AsyncInvoke(() => {
                SetCompareTestRunning(true);
                RunningBrowsersPanel.Items.Clear();
                foreach (KeyValuePair<string, int> kvp in test.IDs)
                {
                    IRunningTestListEntryView stack = new RunningTestListEntryControl(true);
                    BrowserConfiguration config = BrowserConfiguration.GetBrowserConfiguration(kvp.Key);

                    // The numeric id, as a string, becomes the control ID that
                    // UpdateRunningBrowser and UpdateRunningBrowserStatus search for.
                    stack.ID = kvp.Value.ToString();
                    stack.BrowserIconFilename = config.GetLogo(false);
                    stack.BrowserName = config.name;
                    stack.Browser = config.browser;
                    stack.BrowserID = kvp.Value;
                    stack.IsMobile = config.isMobileBrowser;
                    stack.Status = BrowserStatus.INITIALISING;
                    stack.setProgress(0, 0, 0, false);

                    StackLayoutItem item = new StackLayoutItem((Control)stack, true);
                    stack.Tag = item;
                    RunningBrowsersPanel.Items.Add(item);
                }
            });
        }

        public void SetVisibility(bool visible)
        {
            Application.Instance.AsyncInvoke(() => {
                this.Visible = visible;
                // RequestVisiblity is raised only when the control is shown, not when it is
                // hidden.
                if (visible) RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }

        public void UpdateHistory(History history)
        {
            List<string> urls = new List<string>();
            urls.AddRange(history.Items.ToArray());
            UrlBox.Items.Clear();
            foreach (var item in urls)
            {
                UrlBox.Items.Add(new ListItem
                {
                    Key = item,
                    Text = item.Replace("http://", "").Replace("https://", "")
                });
            }
        }

        public void UpdateRecentCompareTests(IList<CompareTestModel> compareTests, bool mobileAllowed)
        {
            // A null list leaves the panel unchanged, while an empty list clears it and hides the
            // headline.
            if (compareTests == null) return;
            RecentTestsPanel.Items.Clear();
            RecentTestsHeadline.Visible = compareTests.Count > 0;
            foreach (var history in compareTests)
            {
                // The array keeps the length of the saved list, and skipped slots stay null, so
                // positions match the history. For example, ["a", "", "m"] where m is mobile and
                // mobileAllowed is false becomes ["a", null, null]. Unknown browsers are also left
                // null.
                var browsers = new string[history.Browsers.Length];
                for (var i = 0; i < history.Browsers.Length; i++)
                {
                    var brw = history.Browsers[i];
                    if (string.IsNullOrEmpty(brw)) continue;

                    var config = BrowserConfiguration.GetBrowserConfiguration(brw);
                    if (config == null) continue;
                    if (config.isMobileBrowser && !mobileAllowed) continue;
                    browsers[i] = brw;                    
                }

                IRecentCompareTestListEntryView view = new RecentCompareTestListEntryControl();
                view.Browsers = browsers;
                view.Orientation = history.Orientation;
                view.ResolutionWidth = Convert.ToInt32(history.Width);
                view.ResolutionHeight = Convert.ToInt32(history.Height);
                view.URL = history.Url;
                view.TestStarted += EntryView_TestStarted;

                RecentTestsPanel.Items.Add(new StackLayoutItem((Control)view, true));
            }
        }

        
        private void StartTest_Click(object sender, EventArgs e)
        {
            TestStarted?.Invoke(this, EventArgs.Empty);
        }

        private void EndTest_Click(object sender, EventArgs e)
        {
            // Disabling EndTest right away stops repeated clicks before the subscriber reacts.
            // SetCompareTestRunning enables it again.
            EndTest.Enabled = false;
            StartTest.Enabled = true;
            StartTest.Text = Texte.Start_Test;

            TestEnded?.Invoke(this, EventArgs.Empty);
        }

        private void SetCompareTestRunning(bool isRunning)
        {
            // Only the return to setup restores StartTest. When running, StartTest is hidden
            // instead. EndTest is reset on every call, which undoes the disabled state left by
            // EndTest_Click.
            if (!isRunning)
            {
                StartTest.Text = Texte.Start_Test;
                StartTest.Enabled = true;
            }
            BrowserSelectionListControl.Visible = !isRunning;
            BrowserSelectionHeadline.Visible = !isRunning;
            RunningBrowsersHeadline.Visible = isRunning;
            RunningBrowsersPanel.Visible = isRunning;
            UrlBox.Enabled = !isRunning;
            StartTest.Visible = !isRunning;
            EndTest.Visible = isRunning;
            ResolutionSelection.Enabled = !isRunning;
            RecentTestsPanel.Enabled = !isRunning;
            EndTest.Enabled = true;
            EndTest.Text = Texte.End_Test;
        }

        private void EntryView_TestStarted(object sender, EventArgs e)
        {
            var view = (IRecentCompareTestListEntryView)sender;
            // Copies the saved URL into the box so Url returns it, then raises TestRestarted with
            // the stored browsers, resolution and orientation.
            UrlBox.Text = view.URL;

            TestRestarted?.Invoke(this, new CompareTestEventArgs {
                URL = view.URL,
                Browser = view.Browsers,
                Width = view.ResolutionWidth,
                Height = view.ResolutionHeight,
                Orientation = view.Orientation
            });
        }

        public void ShowPleaseWait()
        {
            // These controls stay disabled until SetCompareTestRunning runs. Switching back to
            // setup restores all of them, while the running state hides StartTest.
            StartTest.Enabled = false;
            StartTest.Text = Texte.Launching;
            UrlBox.Enabled = false;
            ResolutionSelection.Enabled = false;
            RecentTestsPanel.Enabled = false;
        }

        public IBrowserSelectionListView GetBrowserSelectionListView()
        {
            return BrowserSelectionListControl;
        }

        public void UpdateRunningBrowser(int id, int progressTotal, int progressCurrent)
        {
            Application.Instance.AsyncInvoke(() => {
                // Updates for an id that has no entry in the running panel are ignored.
                Control c = RunningBrowsersPanel.Controls.Where(o => o.ID.Equals(id.ToString())).FirstOrDefault();
                if (c == null) return;
                IRunningTestListEntryView view = (IRunningTestListEntryView)c;

                int currentProgress = 0;

                // Works out a percentage rounded with decimal Math.Round, which rounds halves to
                // even. For example, 1 of 3 gives 33, 2 of 3 gives 67 and 1 of 8 gives 12. A total
                // of zero shows 0 and avoids dividing by zero.
                if (progressTotal > 0)
                    currentProgress = Convert.ToInt32(Math.Round(
                        decimal.Divide((progressCurrent * 100), progressTotal)
                    , 0));

                view.setProgress(currentProgress, progressCurrent, progressTotal, true);
            });
        }

        public void UpdateRunningBrowserStatus(int id, BrowserStatus status)
        {
            Application.Instance.AsyncInvoke(() => {
                // Looks up the entry by the same string ID as UpdateRunningBrowser, and ignores
                // ids it does not find.
                Control c = RunningBrowsersPanel.Controls.Where(o => o.ID.Equals(id.ToString())).FirstOrDefault();
                if (c == null) return;
                IRunningTestListEntryView view = (IRunningTestListEntryView)c;
                view.Status = status;
            });
        }

        public IExplainView GetExplainView()
        {
            return ExplainControl;
        }
    }
}
