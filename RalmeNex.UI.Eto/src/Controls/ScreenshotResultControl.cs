/*
 * Shows one browser's screenshot result: logo, name, resolution, a thumbnail button, a status line
 * and a layout-difference count. The status, progress, difference and thumbnail setters queue
 * their UI changes with Application.Instance.AsyncInvoke, so they can be called from worker
 * threads. setStatus stores currentStatus, and GetCurrentStatusText turns it into a localized text
 * that setProgress reuses. Clicking the thumbnail opens a details form built from FilePath,
 * BasePath and the data stored by setCompareData, closing the form this control opened before.
 */
using System;
using System.Collections.Generic;

using Eto.Serialization.Xaml;
using Eto.Forms;
using Eto.Drawing;

using RalmeNex.Views;
using RalmeNex.Enums;
using RalmeNex.Models;
using RalmeNex.Devices;
using RalmeNex.UI.Eto.Forms;
using RalmeNex.UI.Eto.Helper;

namespace RalmeNex.UI.Eto.Controls
{
	public class ScreenshotResultControl : BasePanel, IScreenshotResultView
	{
		[XamlControl] public ImageView BrowserLogo { get; set; }
		[XamlControl] public Label BrowserNameLabel { get; set; }
		[XamlControl] public ImageView ResolutionIcon { get; set; }
		[XamlControl] public Label ResolutionLabel { get; set; }
		[XamlControl] public Button ThumbnailControl { get; set; }
		[XamlControl] public Label StatusLabel { get; set; }
		[XamlControl] public Label DifferencesLabel { get; set; }

        /// <summary>
        /// The details form last opened from this control; it is closed and replaced on every
        /// thumbnail click.
        /// </summary>
        private IScreenshotResultDetailsView details;

		/// <summary>
		/// Written only inside setStatus's UI-thread callback, and read when building the status
		/// text.
		/// </summary>
		private BrowserStatus currentStatus;
		private string thumbfilename;


		public string BrowserIconFilename 
		{
			set {
				// The value is a resource name handed to ResourcesHelper, not a file path; the
				// property has no getter.
				BrowserLogo.Image = ResourcesHelper.GetPngFromResourceFile(value);
				}
		}
		public int BrowserID { get; set;}
		public string BrowserName
		{
			get { return BrowserNameLabel.Text; }
			set { BrowserNameLabel.Text = value; }
		}
        public string FilePath { get; set; }
        public string BasePath { get; set; }
		public string Resolution
		{
			get { return ResolutionLabel.Text; }
			set { ResolutionLabel.Text = value; }
		}

		public string ThumbnailFilename
		{
			get {return thumbfilename; }
			set { 				
				// The name is stored at once, so the getter returns it even before the queued
				// bitmap load has run on the UI thread.
				thumbfilename = value;
				
				Application.Instance.AsyncInvoke(() =>
				{
					ThumbnailControl.Image = new Bitmap(value);
					ThumbnailControl.ImagePosition = ButtonImagePosition.Overlay;
				});
			}
		}

		public BrowserConfiguration BrowserConfig { get; set; }

        public List<NodesTable> MissingBase { get; set; }
        public List<NodesTable> MissingCompare { get; set; }
        public List<Delta> Deltas { get; set; }

		public ScreenshotResultControl()
		{
			XamlReader.Load(this);
			// The 25-unit right padding spaces neighbouring result panels apart in the grid.
			Padding = new Padding(0,0,25,0);
			ResolutionIcon.Image = ResourcesHelper.GetPngFromResourceFile("resolution_32");

			BrowserNameLabel.Font = new Font(BrowserNameLabel.Font.Family, BrowserNameLabel.Font.Size, FontStyle.Bold, FontDecoration.None);
			ResolutionLabel.Font = new Font(ResolutionLabel.Font.Family, ResolutionLabel.Font.Size, FontStyle.Bold, FontDecoration.None);
			DifferencesLabel.Font = new Font(DifferencesLabel.Font.Family, DifferencesLabel.Font.Size, FontStyle.Bold, FontDecoration.None);
			
			ThumbnailControl.Style = "image-button";
		}

		#region IScreenshotResultView implementation

		public void setProgress(int percent, int current, int total)
		{
			// A total of 0 skips the update. Otherwise the text combines the current status and
			// the sizes, for example the downloading text followed by " (12MB / 80MB)" for current
			// 12 and total 80. The percent argument does not appear in the text.
			if (total== 0) return;
			
			Application.Instance.AsyncInvoke(() => {
				StatusLabel.Text = GetCurrentStatusText()+" ("+current+"MB / "+total+"MB)";
			});
		}

		public void setStatus(BrowserStatus status)
		{
			Application.Instance.AsyncInvoke(() => {
				StatusLabel.Visible = true;
				currentStatus = status;
				StatusLabel.Text = GetCurrentStatusText();
			});
		}

		void ThumbnailControl_Click(object sender, EventArgs e)
		{
			// Without a screenshot path the click does nothing. The previous form is closed first,
			// so each control keeps at most one form open.
			if (String.IsNullOrEmpty(FilePath)) return;
			
			if(details != null)
			{
				details.Close();
			}
			
			details  = new ScreenshotResultDetailsForm();
			details.Browser = BrowserName;
			details.ScreenshotFilename = FilePath;
            details.BaseFilename = BasePath;
            // If setCompareData was never called, these three values are still null when handed to
            // the form.
            details.SetCompareData(MissingBase, MissingCompare, Deltas);
            details.Show();
		}

		private string GetCurrentStatusText()
		{
			// Statuses not listed here give an empty string, so the label stays visible but blank.
			switch (currentStatus)
			{

			case BrowserStatus.DOWNLOADING:
				return Resources.Texte.Downloading;
			case BrowserStatus.EXTRACTING:
				return Resources.Texte.Extracting;
			case BrowserStatus.LAUNCHING:
				return Resources.Texte.Launching;
			case BrowserStatus.SCREENSHOT:
				return Resources.Texte.Generating_Screenshot;
			case BrowserStatus.CLOSING:
				return Resources.Texte.Closing;
			default:
				return String.Empty;
			}
		}

		public void setDifference(int difference)
		{
			Application.Instance.AsyncInvoke(() => {
				// -1 marks the base screenshot and shows a gray label. Any other value shows the
				// count: 0 is green, 1 to 9 is orange, and 10 or more is red. Other negative
				// numbers also fall into the red branch.
				if (difference == -1)
				{
					DifferencesLabel.Text = Resources.Texte.Base_Screenshot;
					DifferencesLabel.TextColor = Colors.Gray;
				}
				else
				{
					DifferencesLabel.Text = difference+" "+Resources.Texte.Layout_Differences;
					if(difference == 0) {
						DifferencesLabel.TextColor = Colors.Green;
					} else if (difference > 0 && difference < 10) {
						DifferencesLabel.TextColor = Colors.Orange;
					} else {
						DifferencesLabel.TextColor = Colors.Red;
					}
				}
			});
		}

        /// <summary>
        /// Only stores the lists; they take effect at the next thumbnail click and the labels are
        /// not changed.
        /// </summary>
        public void setCompareData(List<NodesTable> missingBase, List<NodesTable> missingCompare, List<Delta> deltas)
        {
            MissingBase = missingBase;
            MissingCompare = missingCompare;
            Deltas = deltas;
        }
		#endregion
	}
}
