/*
 * Shows the screen for starting live browser tests: a URL box with history, browser and resolution
 * pickers, an embedded explain panel, a list of running tests and a list of recent tests. User
 * actions arrive through button handlers and per-entry events and leave as this control's events
 * (TestStarted, TestRestarted, CloseTest, ResolutionChanged). The other side pushes state back
 * through UpdateHistory, UpdateRunningLiveTests, UpdateRecentLiveTests and RemoveRunningLiveTest.
 * All of these except UpdateHistory marshal onto the UI thread with AsyncInvoke. Running entries
 * are matched to models by their ID string, so repeated updates reuse existing entry controls
 * instead of rebuilding them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using RalmeNex.Models;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using RalmeNex.Resources;

namespace RalmeNex.UI.Eto.Controls
{
	public class LiveTestControl : BaseScrollable, ILiveTestView
	{
		public BrowserSelectionControl browserSelectionControl { get; set; }
		public ResolutionSelectionControl resolutionSelectionControl { get; set; }
		public ExplainControl ExplainControl { get; set; }
		public Label HeadlineControl { get; set; }
		public ComboBox UrlBox { get; set; }

		public Button StartTest { get; set; }
		public Button OpenFile { get; set; }

		public Label RunningTestsHeadline { get; set; }
		public StackLayout RunningTestsPanel { get; set; }

		public Label RecentTestsHeadline { get; set; }
		public StackLayout RecentTestsPanel { get; set; }

		public string Browser => this.BrowserSelectionView.Browser;
		public string BrowserName => this.browserSelectionControl.BrowserName;

		public IBrowserSelectionView BrowserSelectionView => this.browserSelectionControl;
		public IResolutionSelectionView ResolutionSelectionView => this.resolutionSelectionControl;
		/// <summary>
		/// Invoke runs synchronously on the UI thread and returns the first running-test entry, or
		/// null when the panel holds none.
		/// </summary>
		public IRunningTestListEntryView RunningTestView => Application.Instance.Invoke(() => this.RunningTestsPanel.Controls.OfType<IRunningTestListEntryView>().FirstOrDefault());

		public string URL
		{
			// A history item's Key keeps the full address and its Text drops the scheme. If the
			// box still shows the selected item's Text, the Key is returned. Once the user edits
			// the text, the typed text is returned instead.
			get { ListItem selectedItem = UrlBox.SelectedValue as ListItem; return selectedItem != null && selectedItem.Text == UrlBox.Text ? selectedItem.Key : UrlBox.Text; }
			set { UrlBox.Text = value; }
		}

		public event EventHandler<LiveTestEventArgs> CloseTest;
		public event EventHandler<ResolutionChangedEventArgs> ResolutionChanged;
		public event EventHandler<LiveTestEventArgs> TestRestarted;
		public event EventHandler TestStarted;
		public event EventHandler RequestVisiblity;

		public LiveTestControl()
		{
			XamlReader.Load( this );
			// Mac64 keeps the platform's default background.
			if(PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac64)
				BackgroundColor = Colors.White;

			this.ExplainControl.Headline = Texte.Live;
			this.ExplainControl.ContentText = Texte.Live_Text;
			this.ExplainControl.IconFilename = "live_32";

			RunningTestsHeadline.Visible = false;
			RunningTestsPanel.Visible = false;

			// One bold font, 4 points above the headline's default, is shared by all three
			// headlines.
			var headlineFont = new Font (HeadlineControl.Font.Family, HeadlineControl.Font.Size + 4, FontStyle.Bold);
			HeadlineControl.Font = headlineFont;
			HeadlineControl.Text = Texte.Start_New_Live_Test;

                        // The URL box font is enlarged on every platform except Linux.
                        if(!global::Eto.EtoEnvironment.Platform.IsLinux) UrlBox.Font = new Font(UrlBox.Font.Family, UrlBox.Font.Size + 2);
			UrlBox.Text = Texte.Example_URL;

			StartTest.Text = Texte.Start_Test;

			OpenFile.Image = ResourcesHelper.GetPngFromResourceFile("open_32");
			OpenFile.Style = "image-button";

			RunningTestsHeadline.Font = headlineFont;
			RunningTestsHeadline.Text = Texte.Running_Live_Tests;

			RecentTestsHeadline.Font = headlineFont;
			RecentTestsHeadline.Text = Texte.Recent_Live_Tests;

			this.resolutionSelectionControl.ToggleDeviceOrientationVisibility(false);
			this.browserSelectionControl.SetIdentifier("live");
		}

		public void FocusBrowserSelection()
		{
			this.browserSelectionControl.Focus();
		}

		public void FocusUrl()
		{
			this.UrlBox.Focus();
		}

		public double GetScalingFactor()
		{
			var screen = Screen.FromPoint(PointToScreen(this.Location));
			return screen.LogicalPixelSize;
		}

		public void SetVisibility(bool visible)
		{
			Application.Instance.AsyncInvoke(() =>
			{
				this.Visible = visible;
				if(visible)
					this.RequestVisiblity?.Invoke(this, EventArgs.Empty);
			});
		}

		public void UpdateHistory(History history)
		{
			var urls = new List<string>();
			// The history items are copied into a local list before the combo box is cleared and
			// refilled.
			urls.AddRange(history.Items.ToArray());

			UrlBox.Items.Clear();
			foreach(var url in urls)
			{
				UrlBox.Items.Add(new ListItem { Key = url, Text = url.Replace("http://", "").Replace("https://", "") });
			}
		}

		public void UpdateRecentLiveTests(IList<LiveTestModel> liveTests, bool mobileAllowed)
		{
			Application.Instance.AsyncInvoke(() =>
			{
				// Layout is suspended while the list is rebuilt from scratch and resumed once at
				// the end, so it is recalculated once rather than per entry.
				RecentTestsPanel.SuspendLayout();

				RecentTestsPanel.Items.Clear();
				// Visibility follows the count passed in, so the headline shows even if every
				// entry is skipped below.
				RecentTestsHeadline.Visible = liveTests.Count > 0;
				foreach(var liveTest in liveTests)
				{
					var browserConfiguration = BrowserConfiguration.GetBrowserConfiguration(liveTest.Browser);
					// Entries are skipped for unknown browsers, and for mobile browsers when
					// mobileAllowed is false.
					if(browserConfiguration == null || (browserConfiguration.isMobileBrowser && !mobileAllowed)) continue;
					IRecentTestListEntryView entryView = new RecentTestListEntryControl();
					entryView.BrowserIconFilename = browserConfiguration.GetLogo(false);
					entryView.URL = liveTest.Url;
					entryView.Browser = liveTest.Browser;
					entryView.ResolutionHeight = Convert.ToInt32(liveTest.Height);
					entryView.ResolutionWidth = Convert.ToInt32(liveTest.Width);
					entryView.Orientation = liveTest.Orientation;
					entryView.BrowserName = browserConfiguration.name;
					// Clicking an entry restarts its test through EntryView_TestStarted.
					entryView.TestStarted += EntryView_TestStarted;
					RecentTestsPanel.Items.Add(new StackLayoutItem((Control)entryView, true));
				}

				RecentTestsPanel.ResumeLayout();
			});
		}

		private void EntryView_TestStarted(object sender, EventArgs e)
		{
			var entryView = (IRecentTestListEntryView)sender;
			// The URL box is set to the entry's address, and the event carries all of the entry's
			// saved settings.
			this.UrlBox.Text = entryView.URL;
			TestRestarted.Invoke(this, new LiveTestEventArgs
			{
				URL = entryView.URL,
				Browser = entryView.Browser,
				Width = entryView.ResolutionWidth,
				Height = entryView.ResolutionHeight,
				Orientation = entryView.Orientation
			});
		}

		public void UpdateRunningLiveTests(IList<LiveTestModel> liveTests, List<string> resolutions)
		{
			// A copy taken now, so the caller's list can change while this waits for and runs on the
			// UI thread.
			var tests = liveTests.ToList();
			// The UI update runs on the UI thread over the copied list.
			Application.Instance.AsyncInvoke(() =>
			{
				SuspendLayout();

				RunningTestsHeadline.Visible = tests.Count != 0;

				foreach(var liveTest in tests)
				{
					var browserConfiguration = BrowserConfiguration.GetBrowserConfiguration(liveTest.Browser);
					if(browserConfiguration == null) continue;
					// An existing entry is found by comparing its control ID with the test ID as a
					// string. Otherwise a new entry is built and wired up.
					var existingControl = this.RunningTestsPanel.Controls.Where(o => o.ID.Equals(liveTest.ID.ToString())).FirstOrDefault();
					IRunningTestListEntryView entryView;
					if(existingControl == null)
					{
						entryView = new RunningTestListEntryControl(false);
						entryView.ID = liveTest.ID.ToString();
						entryView.BrowserIconFilename = browserConfiguration.GetLogo(false);
						entryView.BrowserName = browserConfiguration.name;
						entryView.Browser = liveTest.Browser;
						entryView.BrowserID = liveTest.ID;
						entryView.EndTestRequested += RunningView_EndTestRequested;
						entryView.ResolutionChanged += RunningView_ResolutionChanged;
						entryView.setResolutions(resolutions);
						entryView.IsMobile = browserConfiguration.isMobileBrowser;
						var stackLayoutItem = new StackLayoutItem((Control)entryView, true);
						// The StackLayoutItem is kept in Tag so that RemoveRunningLiveTest can
						// remove the entry from Items.
						entryView.Tag = stackLayoutItem;
						this.RunningTestsPanel.Items.Add(stackLayoutItem);
					}
					else
					{
						entryView = (RunningTestListEntryControl)existingControl;
					}
					// Status and progress are refreshed for both new and reused entries on every
					// update.
					entryView.Status = liveTest.Status;
					entryView.setProgress(liveTest.ProgressPercent, liveTest.ProgressCurrent, liveTest.ProgressTotal, false);
					// For example, width 1024 and height 768 give "1024x768". A size missing from
					// the offered list selects "Fullscreen".
					var resolution = $"{liveTest.Width}x{liveTest.Height}";
					if(resolutions.Contains(resolution))
					{
						entryView.setSelectedResolution(resolution);
					}
					else
					{
						entryView.setSelectedResolution("Fullscreen");
					}
				}

				// The controls are copied to a list because entries are removed while looping.
				var controls = this.RunningTestsPanel.Controls.ToList();

				foreach(var control in controls)
				{
					// An entry is kept only if its ID matches a test in this update. Every other
					// entry is removed.
					if(tests.Any(o => o.ID == Convert.ToInt32(control.ID)))
					{
						continue;
					}
					//Remove
					this.RunningTestsPanel.Remove(control);
				}

                // Panel and headline visibility are recomputed after removals and replace the
                // headline value set earlier in this method.
                this.RunningTestsPanel.Visible = this.RunningTestsPanel.Controls.Any();
                this.RunningTestsHeadline.Visible = this.RunningTestsPanel.Controls.Any();
                
					
					
				this.Invalidate();
				ResumeLayout();
			});
		}

		private void RunningView_ResolutionChanged(object sender, ResolutionChangedEventArgs e)
		{
			var entryView = (IRunningTestListEntryView)sender;
			ResolutionChanged?.Invoke(this, e);
		}

		private void RunningView_EndTestRequested(object sender, EventArgs e)
		{
			var entryView = (IRunningTestListEntryView)sender;
			// Only the browser ID is sent; the listener identifies the test from it.
			CloseTest.Invoke(this, new LiveTestEventArgs
			{
				ID = entryView.BrowserID
			});
		}

		private void Start_Test(object sender, EventArgs args)
		{
			TestStarted?.Invoke(this, EventArgs.Empty);
		}

		private void OpenFile_Click(object sender, EventArgs e)
		{
			var dialog = new OpenFileDialog();
			// Only .html and .htm files are offered.
			dialog.Filters.Add(new FileFilter("HTML", "html", "htm"));
			DialogResult result = dialog.ShowDialog(this);
			if(result == DialogResult.Ok)
			{
				// The chosen file path goes into the URL box, so the URL getter returns that path
				// as typed text.
				this.UrlBox.Text = dialog.FileName;
			}
		}

		public void RemoveRunningLiveTest(int id)
		{
			Application.Instance.AsyncInvoke(() =>
			{
				// An entry is looked up by ID string and removed through the StackLayoutItem
				// stored in its Tag. An unknown id is ignored.
				var existingControl = this.RunningTestsPanel.Controls.Where(o => o.ID.Equals(id.ToString())).FirstOrDefault();
				if(existingControl != null)
					this.RunningTestsPanel.Items.Remove((StackLayoutItem)existingControl.Tag);
			});
		}

		public IExplainView GetExplainView()
		{
			return this.ExplainControl;
		}
	}
}
