/*
 * Builds a black information panel with a headline, an icon, wrapped body text, documentation and
 * support links, two video links and buttons to start and stop screen recording. The constructor
 * loads the XAML layout first, which fills the control properties, and then restyles those
 * controls. The view-interface setters push text and an icon into the controls, and the video link
 * methods attach click handlers that open the given address. The start handler asks for a target
 * file and raises StartRecording with that file and the primary screen size, while
 * ScreenRecordingAvailable switches which of the two buttons is shown.
 */
using System;
using RalmeNex.CustomEventArgs;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using RalmeNex.Resources;
using RalmeNex.Shared.Helper;

namespace RalmeNex.UI.Eto.Controls
{
	public class ExplainControl : BasePanel, IExplainView
	{
		public Label HeadlineControl { get; set; }

		public Label ContentControl { get; set; }

		public ImageView IconControl { get; set; }

		public LinkButton linkDocumentation { get; set; }

		public LinkButton linkSupport { get; set; }

		public LinkButton linkVideo1 { get; set; }
		public LinkButton linkVideo2 { get; set; }

		public Button StartRecordingButton { get; set; }

		public Button StopRecordingButton { get; set; }

		public event EventHandler<ScreenRecordingEventArgs> StartRecording;

		public event EventHandler StopRecording;


		public ExplainControl()
		{
			// Must run first: it assigns the Label, ImageView, LinkButton and Button properties
			// from the layout, and every line after it dereferences them.
			XamlReader.Load( this );

			this.BackgroundColor = Colors.Black;

			// The font is rebuilt from the current family and size, so a 12-point default headline
			// becomes 17-point bold.
			HeadlineControl.Font = new Font(HeadlineControl.Font.Family, HeadlineControl.Font.Size + 5, FontStyle.Bold);
			HeadlineControl.TextColor = Colors.White;

			ContentControl.TextColor = Colors.White;
			ContentControl.Font = new Font(ContentControl.Font.Family, ContentControl.Font.Size + 2);
			ContentControl.Style = "Wrap";

			linkDocumentation.Text = Texte.Documentation;
			linkDocumentation.Click += (sender, e) =>
			{
				// The same choice between the two hosts recurs for support mail, the save folder
				// and the content text, keyed on PlatformHelper.IsMelraro.
				if(PlatformHelper.IsMelraro)
					this.OpenUrl("http://docs.melraro.example");
				else
					this.OpenUrl("http://docs.ralmenex.example");
			};
			linkDocumentation.TextColor = Colors.White;
			linkDocumentation.Font = new Font(linkDocumentation.Font.Family, linkDocumentation.Font.Size + 2);
			
			linkSupport.Text = Texte.Contact_Support;
			linkSupport.Click += (sender, e) =>
			{
                                if(PlatformHelper.IsMelraro)
					this.OpenUrl("mailto:support@melraro.example");
				else
					this.OpenUrl("mailto:support@ralmenex.example");
			};
			linkSupport.TextColor = Colors.White;
			linkSupport.Font = new Font(linkSupport.Font.Family, linkSupport.Font.Size + 2);

			StartRecordingButton.Text = Texte.Start_Screen_Recording;
			StopRecordingButton.Text = Texte.Stop_Screen_Recording;
		}

		#region IExplainView implementation
		public string Headline { set { HeadlineControl.Text = value; } }
		/// <summary>
		/// Takes a resource name without an extension, such as "live_32" as LiveTestControl passes
		/// it.
		/// </summary>
		public string IconFilename { set { IconControl.Image = ResourcesHelper.GetPngFromResourceFile (value); } }
		public string ContentText { 
			set{
				if (PlatformHelper.IsMelraro)
				{
					// Only the "ralmenex.com" domain is rewritten; other host text stays as is.
					value = value.Replace("ralmenex.com", "melraro.com");
				}
				ContentControl.Text = value; } }
		#endregion

		public void SetVideo1Link(string title, string link)
		{
			linkVideo1.Text = title;
			// The lambda captures link, so a click opens the address passed to this call.
			linkVideo1.Click += (sender, e) => {
				OpenUrl(link);
			};
		}
		public void SetVideo2Link(string title, string link)
		{
			linkVideo2.Text = title;
			linkVideo2.Click += (sender, e) => {
				OpenUrl(link);
			};
		}

		private void OpenUrl(string url)
		{
			// The web and mailto strings above are handed straight to Process.Start, which opens
			// them with whatever the system associates with them.
			System.Diagnostics.Process.Start(url);
		}

		public void StartRecording_Click(object sender, EventArgs e)
		{
			var saveFileDialog = new SaveFileDialog();
			saveFileDialog.Directory = new Uri(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), PlatformHelper.IsMelraro ? "MelraRo" : "RalmeNex"));
			saveFileDialog.FileName = "ScreenRecording.webm";

			// StartRecording is raised only when the dialog returns Ok. Cancelling does nothing.
			if(saveFileDialog.ShowDialog(this) == DialogResult.Ok)
			{
				var filename = saveFileDialog.FileName;
				
				// The check is case-sensitive, so "capture" becomes "capture.webm" and
				// "capture.WEBM" becomes "capture.WEBM.webm".
				if(!filename.EndsWith(".webm")) filename = filename + ".webm"; 
				
                
                StartRecording?.Invoke(this, new ScreenRecordingEventArgs
				{
					Filename = filename,
					Width = Convert.ToInt32(Screen.PrimaryScreen.Bounds.Width),
					Height = Convert.ToInt32(Screen.PrimaryScreen.Bounds.Height)
				});
			}
		}

		public void StopRecording_Click(object sender, EventArgs e)
		{
            StopRecording?.Invoke(this, e);
		}

		public void ScreenRecordingAvailable(bool available)
		{
			// The change is posted to the UI thread, so a recorder thread can call this method,
			// and the buttons change after the call returns.
			Application.Instance.AsyncInvoke(
				() =>
				{
					// Exactly one button is visible: true shows Start and hides Stop, false does
					// the reverse.
					StartRecordingButton.Visible = available;
					StopRecordingButton.Visible = !available;
				});
		}

	}
}
