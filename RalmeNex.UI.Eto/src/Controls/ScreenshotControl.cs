/*
 * Collects the settings for a screenshot test (URL, delay, full-page flag, browser, script and
 * resolution selections) from a XAML layout, and raises GenerateScreenshots when a test is
 * started. The constructor loads the XAML before anything else, so every [XamlControl] property is
 * filled before it sets texts, fonts and images. UpdateHistory fills the URL combo box with
 * earlier URLs. UpdateRecentScreenshotTests builds one entry control per past test. Starting an
 * entry copies its URL into the box and raises GenerateScreenshots with a ScreenshotTestEventArgs
 * holding that entry's settings, while StartTest_Click passes EventArgs.Empty.
 */
using System;
using System.Collections.Generic;

using RalmeNex.CustomEventArgs;
using RalmeNex.Shared.Helper;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;

namespace RalmeNex.UI.Eto.Controls
{
	public class ScreenshotControl : BaseScrollable, IScreenshotView
	{
		[XamlControl] public ExplainControl ExplainControl { get; set; }
		
		[XamlControl] public Label HeadlineControl { get; set; }
		[XamlControl] public Label DelayLabel { get; set; }
		[XamlControl] public ComboBox UrlBox { get; set; }
		[XamlControl] public Button OpenFile { get; set; }
		[XamlControl] public Button StartTest { get; set; }
		[XamlControl] public CheckBox FullPageScreenshots { get; set; }
		[XamlControl] public TextBox Delay { get; set; }
		
		[XamlControl] public BrowserSelectionListControl BrowserSelectionListControl { get; set; }
		
		[XamlControl] public ScriptSelectionControl ScriptSelectionControl { get; set; }
		
		[XamlControl] public ResolutionSelectionControl ResolutionSelection { get; set; }

		[XamlControl] public Label RecentTestsHeadline { get; set; }
		[XamlControl] public StackLayout RecentTestsPanel { get; set; }
		
		public bool TakeFullPageScreenshots
		{
			get { return FullPageScreenshots.Checked.Value; }
		}
		
		public string Url
		{
			get { ListItem selectedItem = UrlBox.SelectedValue as ListItem; return selectedItem != null && selectedItem.Text == UrlBox.Text ? selectedItem.Key : UrlBox.Text; }
			set { UrlBox.Text = value; }
		}

		public int DelayMS
		{
			// The field holds seconds and is turned into milliseconds, so "3" gives 3000.
			// Non-numeric text such as "" or "abc" throws FormatException inside Convert, and the
			// getter then returns 0.
			get { try {return Convert.ToInt32(Delay.Text) * 1000;}
				catch (FormatException) { return 0; }
			}
		}
		
		public event EventHandler GenerateScreenshots;
		public event EventHandler RequestVisiblity;

		public IResolutionSelectionView ResolutionSelectionView
		{
			get { return ResolutionSelection; }
		}

		public ScreenshotControl()
		{
			// Must run first, because it assigns the [XamlControl] properties that every following
			// line dereferences.
			XamlReader.Load(this);

			// Only non-GTK platforms get a white background; on GTK the background is left as it
			// is.
			if (PlatformHelper.RunningPlatform() !=  Shared.Enums.Platform.GTK)
				BackgroundColor = Colors.White;

			HeadlineControl.Text = Resources.Texte.Start_New_Screenshot_Test;
			HeadlineControl.Font = new Font(HeadlineControl.Font.Family, HeadlineControl.Font.Size + 4, FontStyle.Bold,
				FontDecoration.None);
			// On Linux the URL box keeps its default font; elsewhere the font is enlarged by two.
			if (!global::Eto.EtoEnvironment.Platform.IsLinux)
				UrlBox.Font = new Font(UrlBox.Font.Family, UrlBox.Font.Size + 2, FontStyle.None, FontDecoration.None);
			UrlBox.Text = Resources.Texte.Example_URL;
			StartTest.Text = Resources.Texte.Welcome_Start_Screenshots;
			OpenFile.Image = ResourcesHelper.GetPngFromResourceFile("open_32");
			OpenFile.Style = "image-button";
			FullPageScreenshots.Text = Resources.Texte.Full_Page_Only;
			ExplainControl.Headline = Resources.Texte.Screenshots;
			ExplainControl.ContentText = Resources.Texte.Screenshots_Text;
			ExplainControl.IconFilename = "screenshots_32";
			DelayLabel.Text = Resources.Texte.Delay;

			// Built from the headline's font with the same +4 size and bold style, so both
			// headlines match.
			Font SmallHeadline = new Font(HeadlineControl.Font.Family, HeadlineControl.Font.Size + 4,
				FontStyle.Bold,
				FontDecoration.None);
			RecentTestsHeadline.Text = Resources.Texte.Recent_Screenshot_Headline;
			RecentTestsHeadline.Font = SmallHeadline;
			
			
			BrowserSelectionListControl.SetIdentifier("Screenshots");
		}

		public void FocusUrl()
		{
			UrlBox.Focus();
		}
		
		public IBrowserSelectionListView GetBrowserSelectionListView()
		{
			return BrowserSelectionListControl;
		}
	
		public IScriptSelectionView GetScriptSelectionView()
		{
			return ScriptSelectionControl;
		}

		public void SetVisibility(bool visible)
		{
			// The change is queued on the UI thread, so this method can be called from any thread.
			// RequestVisiblity fires only when showing, and only after Visible has been set.
			Application.Instance.AsyncInvoke(() =>
			{
				Visible = visible;
				if (visible)
					RequestVisiblity?.Invoke(this, EventArgs.Empty);
			});
		}

		public void UpdateHistory(RalmeNex.Models.History history)
		{

			var items=new List<string>();
			items.AddRange(history.Items.ToArray());

			UrlBox.Items.Clear();

			foreach(var item in items)
			{
				UrlBox.Items.Add(new ListItem { Key = item, Text = item.Replace("http://","").Replace("https://","")});
			}
		}

		private void StartTest_Click(object sender, EventArgs e)
		{
			GenerateScreenshots?.Invoke(this, EventArgs.Empty);
		}

		private void OpenFile_Click(object sender, EventArgs e)
		{
			// Only HTML files are offered. On Ok the chosen path becomes plain text in the URL
			// box, not a list item, so Url returns the path itself.
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filters.Add(new FileFilter("HTML", "html", "htm"));
			DialogResult result = dlg.ShowDialog(this);
			if (result == DialogResult.Ok)
			{
				UrlBox.Text = dlg.FileName;
			}
		}

		public void UpdateRecentScreenshotTests(IList<Models.ScreenshotTestModel> tests, bool mobileAllowed)
		{
			// A null list leaves the panel and its headline as they were. An empty list clears the
			// panel and hides the headline.
			if(tests == null)
				return;
			
			RecentTestsPanel.Items.Clear();

			RecentTestsHeadline.Visible = tests.Count > 0;
			
			foreach (var test in tests)
			{
				IList<Devices.BrowserConfiguration> browsers = new List<Devices.BrowserConfiguration>();
				// A browser is skipped if its name is empty, if GetBrowserConfiguration returns
				// null for it, or if it is mobile while mobileAllowed is false. An entry can
				// therefore end up with an empty browser list.
				foreach (string browser in test.Browsers)
				{
					if (String.IsNullOrEmpty(browser))
					{
						continue;
					}

					Devices.BrowserConfiguration currentBrowser = Devices.BrowserConfiguration.GetBrowserConfiguration(browser);

					if (currentBrowser == null)
					{
						continue;
					}

					if (currentBrowser.isMobileBrowser && !mobileAllowed)
					{
						continue;
					}
					browsers.Add(currentBrowser);
				}

				IRecentScreenshotTestListEntryView entryView = new RecentScreenshotTestListEntryControl();
				entryView.Browser = browsers;
				entryView.ResolutionWidth = Convert.ToInt32(test.Width);
				entryView.ResolutionHeight = Convert.ToInt32(test.Height);
				entryView.URL = test.Url;
				entryView.FullPageScreenshot = test.FullPageHeight;
				entryView.DelayMS = test.DelayMS;
				// Every entry routes its start request to EntryView_TestStarted, which reads the
				// settings back from the sender.
				entryView.TestStarted += EntryView_TestStarted;
				
				RecentTestsPanel.Items.Add(new StackLayoutItem(entryView as Control, true));
			}
		}

		private void EntryView_TestStarted(object sender, EventArgs e)
		{
			// The sender is the entry that was started. Its URL is shown in the box, and the event
			// args carry that entry's browsers, size, full-page flag and delay instead of the
			// form's current fields.
			IRecentScreenshotTestListEntryView entryView = (IRecentScreenshotTestListEntryView)sender;
			UrlBox.Text = entryView.URL;
			GenerateScreenshots?.Invoke(this, new ScreenshotTestEventArgs{URL = entryView.URL, Browser = entryView.Browser, Width = entryView.ResolutionWidth, Height = entryView.ResolutionHeight,  FullPageScreenshot = entryView.FullPageScreenshot, DelayMS = entryView.DelayMS});
		}


		#region IExplainView Implementation
		public IExplainView GetExplainView()
		{
			return ExplainControl;
		}
		#endregion
	}
}
