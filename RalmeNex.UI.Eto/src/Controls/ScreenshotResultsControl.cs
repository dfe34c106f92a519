/*
 * Lays out per-browser result views in a grid, together with an overall progress bar, a tolerance
 * field and a base-browser choice. Result views come from CreateResultView and are arranged by
 * AddResultControls. SetProgressValue tracks completion; when the bar reaches its maximum it sets
 * Done and enables the Refresh button and the base-browser box, which the constructor disables.
 * ToleranceUpdate_Click raises ToleranceChanged and btnNewTest_Click raises NewTest.
 * ToleranceValue and GetBaseBrowser return the chosen values.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Eto.Serialization.Xaml;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;
using Eto.Drawing;
using RalmeNex.Shared.Helper;
using System.Linq;

namespace RalmeNex.UI.Eto.Controls
{
	public class ScreenshotResultsControl : BaseScrollable, IScreenshotResultsView 
	{
		#region BindableProperties
		[XamlControl] public Label HeadlineUrl { get; set; }
		[XamlControl] public ProgressBar ProgressSum { get; set; }
		[XamlControl] public Panel ResultsPanel { get; set; }
		[XamlControl] public Label ToleranceLabel { get; set; }
		[XamlControl] public TextBox Tolerance { get; set; }
		[XamlControl] public Button ToleranceUpdate { get; set; }
		[XamlControl] public Label BaseBrowserLabel { get; set; }
		[XamlControl] public ComboBox BaseBrowserBox { get; set; }

		[XamlControl] public Button btnNewTest { get; set; }


		#endregion

		#region Properties
		/// <summary>
		/// Set to true by SetProgressValue once the bar's value equals its maximum.
		/// </summary>
		public bool Done {get; set;}

		public int ToleranceValue
		{
			get { 
				// Invoke runs the parse synchronously on the UI thread and returns its result to
				// the calling thread. "45" gives 45, while "-5", "0" or "abc" give 0.
				return Application.Instance.Invoke<int>(()=>
				{
					int tolerance = 0;
					if (Int32.TryParse(Tolerance.Text, out tolerance))
					{
						if (tolerance > 0 )
							return tolerance;
						else
							return 0;
					}
					else
						return 0;
				});
		    }
			set
			{
				Tolerance.Text = Convert.ToString(value);
			}
		}

		public string Url
		{ 
			get {return HeadlineUrl.Text; }
			set {
					HeadlineUrl.Text = value;
				}
		}

		#endregion

		#region IResultView implementation
		public event EventHandler RequestVisiblity;
		public event EventHandler ToleranceChanged;
		public event EventHandler NewTest;

		public ScreenshotResultsControl ()
		{
			XamlReader.Load (this);

			if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.GTK)
			BackgroundColor = Colors.White;

			HeadlineUrl.Font = new Font(HeadlineUrl.Font.Family, HeadlineUrl.Font.Size+4, FontStyle.Bold, FontDecoration.None);
			ToleranceLabel.TextAlignment = TextAlignment.Center;
			ToleranceLabel.Font = new Font(ToleranceLabel.Font.Family, ToleranceLabel.Font.Size+2, FontStyle.Bold, FontDecoration.None);
			ToleranceLabel.Text = Resources.Texte.Tolerance;
			// The default tolerance is 30, and at most three characters can be typed, so the
			// highest value is 999.
			Tolerance.Text = "30";
			Tolerance.MaxLength = 3;
			BaseBrowserLabel.TextAlignment = TextAlignment.Center;
			BaseBrowserLabel.Font = new Font(BaseBrowserLabel.Font.Family, BaseBrowserLabel.Font.Size+2, FontStyle.Bold, FontDecoration.None);
			BaseBrowserLabel.Text = Resources.Texte.Base_Screenshot;

			// Stays disabled until ToggleToleranceUpdate(true) runs after progress completes.
			BaseBrowserBox.Enabled = false;
			BaseBrowserBox.ReadOnly = true;

			ToleranceUpdate.Font = new Font(ToleranceUpdate.Font.Family, ToleranceUpdate.Font.Size+2, FontStyle.Bold, FontDecoration.None);
			ToleranceUpdate.Text = Resources.Texte.Refresh;
			ToleranceUpdate.Click += new EventHandler<EventArgs>(ToleranceUpdate_Click);


			btnNewTest.Font = new Font(btnNewTest.Font.Family, btnNewTest.Font.Size+2, FontStyle.Bold, FontDecoration.None);
			btnNewTest.Text = Resources.Texte.New_Test;

			Done = false;
		}

		void ToleranceUpdate_Click (object sender, EventArgs e)
		{
		   ToleranceChanged?.Invoke (this, EventArgs.Empty);
		}

		public void AddResultControls(List<IScreenshotResultView> views)
		{
			DynamicLayout table = new DynamicLayout();
			// Columns per row come from integer division of this control's width by the first
			// view's width. Example: a width of 1000 and views 300 wide give 3 per row.
			int currentXElement = Width / ((Control)views[0]).Width;
			// Starting the count at the column count makes the first view open the first row.
			int currentXElementCount = currentXElement;
			bool firstline = true;
			foreach(var view in views)
			{
				// When a row is full, the previous row is closed with an expanding empty cell and
				// a new group is begun. With 3 columns, 7 views give rows of 3, 3 and 1.
				if(currentXElementCount == currentXElement)
				{
					if(!firstline)
					{
						table.Add(null, true);
						table.EndHorizontal();
						table.EndVertical();
					}
					table.BeginVertical();
					table.BeginHorizontal();
					firstline = false;
					currentXElementCount = 0;
				}

				table.Add((Control)view);
				currentXElementCount++;
			}
			// Closes the last row, then adds a final group whose empty cell expands both ways,
			// keeping the rows packed at the top.
			table.Add(null, true);
			table.EndHorizontal();
			table.EndVertical();
			table.BeginVertical();
			table.BeginHorizontal();
			table.Add(null, true, true);
			table.EndHorizontal();
			table.EndVertical();
			ResultsPanel.Content = table;
		}

		public void ClearResultControls()
		{
			ResultsPanel.Content = null;
		}

		public IScreenshotResultView CreateResultView()
		{
			return new ScreenshotResultControl ();
		}

		public double GetScalingFactor()
		{
			// Uses the primary screen, unlike the height and width methods, which use the screen
			// at this control's Location.
			return Screen.PrimaryScreen.RealScale;
		}

		public int GetScreenHeight ()
		{
			Screen screen = Screen.FromPoint (Location);

			return Convert.ToInt32(screen.WorkingArea.Height);
		}

		public int GetScreenWidth ()
		{
			Screen screen = Screen.FromPoint (Location);

			return Convert.ToInt32(screen.WorkingArea.Width);
		}

		public void SetProgressMax (int max)
		{
			// Set directly, not through AsyncInvoke like the progress value setters.
			ProgressSum.MaxValue = max;
		}

		public void SetProgressValue(int value)
		{
			Application.Instance.AsyncInvoke(() => {
				// A value above MaxValue leaves the bar unchanged, but Done is still recomputed.
				// Example: with a maximum of 5, the value 5 sets Done and enables the controls,
				// and a later 6 keeps the bar at 5.
				if(!(ProgressSum.MaxValue < value))
					ProgressSum.Value = value;
				
				Done = (ProgressSum.Value == ProgressSum.MaxValue);
				if (Done) ToggleToleranceUpdate(true);
			});
		}

		public void ResetProgressValue()
		{
			Application.Instance.AsyncInvoke(() => {
				// Done is not reset here; it changes only on the next SetProgressValue.
				ProgressSum.Value = 0;
			});
		}	

		public void SetVisibility(bool visible)
		{
			Application.Instance.AsyncInvoke(() => {
				Visible = visible;
				if(visible) RequestVisiblity?.Invoke(this, EventArgs.Empty);
			});
		}

		public void ToggleToleranceUpdate(bool enabled)
		{
			Application.Instance.AsyncInvoke(() => {
				ToleranceUpdate.Enabled = enabled;
				BaseBrowserBox.Enabled = enabled;
			});
		}

		public void SetBrowsers(string[] browsers, string baseBrowser)
		{

			BaseBrowserBox.Items.Clear();
			// Stays -1 when baseBrowser is not in the list, so nothing is selected. A match also
			// puts that browser's name into the box text.
			int index = -1;
			foreach(string browser in browsers)
			{
				Devices.BrowserConfiguration cfg = Devices.BrowserConfiguration.GetBrowserConfiguration(browser);
				BaseBrowserBox.Items.Add(new ListItem() { Key = browser, Text = cfg.name});
				if(browser.Equals(baseBrowser))
				{
					BaseBrowserBox.Text = cfg.name;
					index =  BaseBrowserBox.Items.Count -1;
				}
			}
			BaseBrowserBox.SelectedIndex = index;
		}

		public string GetBaseBrowser()
		{
			// When no item is selected, the key of the first item whose display text equals the
			// box text is used instead.
			var key = BaseBrowserBox.SelectedKey;
			if (String.IsNullOrEmpty(key))
			{
				key = BaseBrowserBox.Items.Where(o => o.Text.Equals(BaseBrowserBox.Text)).First().Key;
			}

			return key;
		}
		#endregion
		private void btnNewTest_Click(object sender, EventArgs args)
		{
			NewTest?.Invoke(this, EventArgs.Empty);
		}
	}
}
