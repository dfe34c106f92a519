using System;
using System.Collections.Generic;

using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using RalmeNex.Models;
using RalmeNex.Resources;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;

namespace RalmeNex.UI.Eto.Controls
{
	/// <summary>
	/// Input page of the page analytics report: address, browsers and the recent analytics tests.
	/// </summary>
	public class AnalyticsControl : BaseScrollable, IAnalyticsView
	{
		public ExplainControl ExplainControl { get; set; }
		public Label HeadlineControl { get; set; }
		public ComboBox UrlBox { get; set; }
		public Button StartTest { get; set; }
		public BrowserSelectionListControl BrowserSelectionListControl { get; set; }
		public StackLayout RecentTestsPanel { get; set; }

		public string Url
		{
			get { ListItem selectedItem = UrlBox.SelectedValue as ListItem; return selectedItem != null && selectedItem.Text == UrlBox.Text ? selectedItem.Key : UrlBox.Text; }
			set { UrlBox.Text = value; }
		}

		public event EventHandler<AnalyticsTestEventArgs> GenerateAnalytics;
		public event EventHandler RequestVisiblity;

		public AnalyticsControl()
		{
			XamlReader.Load(this);

			if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac)
				BackgroundColor = Colors.White;

			HeadlineControl.Text = Texte.Page_Analytics_Report;
			HeadlineControl.Font = new Font(HeadlineControl.Font.Family, HeadlineControl.Font.Size + 4, FontStyle.Bold,
				FontDecoration.None);
			UrlBox.Text = Texte.Example_URL;
			StartTest.Text = Texte.Welcome_Start_Analytics;
			ExplainControl.Headline = Texte.Analytics;
			ExplainControl.ContentText = Texte.Welcome_Analytics_Explain;
			ExplainControl.IconFilename = "report_32";

			BrowserSelectionListControl.SetIdentifier("Analytics");
		}

		public void FocusUrl()
		{
			UrlBox.Focus();
		}

		public IBrowserSelectionListView GetBrowserSelectionListView()
		{
			return BrowserSelectionListControl;
		}

		public IExplainView GetExplainView()
		{
			return ExplainControl;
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

		public void UpdateHistory(History history)
		{
			var items = new List<string>(history.Items.ToArray());
			UrlBox.Items.Clear();
			foreach (var item in items)
				UrlBox.Items.Add(new ListItem { Key = item, Text = item.Replace("http://", "").Replace("https://", "") });
		}

		public void UpdateRecentAnalyticsTests(IList<AnalyticsTestModel> tests)
		{
			if (tests == null)
				return;
			Application.Instance.AsyncInvoke(() =>
			{
				RecentTestsPanel.Items.Clear();
				foreach (var test in tests)
				{
					IRecentAnalyticsTestListEntryView entryView = new RecentAnalyticsTestListEntryControl();
					entryView.Browsers = test.Browsers ?? new string[0];
					entryView.URL = test.Url;
					entryView.TestStarted += EntryView_TestStarted;
					RecentTestsPanel.Items.Add(new StackLayoutItem(entryView as Control, true));
				}
			});
		}

		private void StartTest_Click(object sender, EventArgs e)
		{
			// No browsers in the arguments: the controller takes the current browser selection.
			GenerateAnalytics?.Invoke(this, new AnalyticsTestEventArgs { URL = Url });
		}

		private void EntryView_TestStarted(object sender, EventArgs e)
		{
			var entryView = (IRecentAnalyticsTestListEntryView)sender;
			UrlBox.Text = entryView.URL;
			var browsers = new List<BrowserConfiguration>();
			foreach (var browser in entryView.Browsers)
			{
				var config = BrowserConfiguration.GetBrowserConfiguration(browser);
				if (config != null)
					browsers.Add(config);
			}
			GenerateAnalytics?.Invoke(this, new AnalyticsTestEventArgs { URL = entryView.URL, Browsers = browsers });
		}
	}
}
