/*
 * Shows one browser's responsive-test result as a tile with the browser logo and name, the
 * resolution, a status line and a screenshot thumbnail button. The constructor binds the named
 * child controls from XAML, and the view properties read or write those controls directly. Status
 * updates, progress updates and thumbnail loads are queued onto the UI thread, so callers on
 * worker threads can drive them, and currentStatus is only touched inside those queued actions.
 * Clicking the thumbnail opens a details window for FilePath and closes any window this tile
 * opened before.
 */
using System;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.UI.Eto.Forms;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using Resources = RalmeNex.Resources;

namespace RalmeNex.UI.Eto.Controls
{
    public class ResponsiveResultControl : BasePanel, IResponsiveResultView
    {
        /// <summary>
        /// Holds the last details window opened from this tile, so that the next click can close it
        /// first.
        /// </summary>
        private IResponsiveResultDetailsView details;

        /// <summary>
        /// Written by setStatus and read by GetCurrentStatusText, and both do so inside actions
        /// that run on the UI thread.
        /// </summary>
        private BrowserStatus currentStatus;
        private string thumbfilename;

        public ImageView BrowserLogo { get; set;  }

        public Label BrowserNameLabel { get; set;  }

        public ImageView ResolutionIcon { get; set;  }

        public Label ResolutionLabel { get; set; }

        public Button ThumbnailControl { get; set; }

        public Label StatusLabel { get; set; }

        #region IResponsiveResultView implementation
        public BrowserConfiguration BrowserConfig { get; set; }

        public string BrowserIconFilename
        {
            set
            {
                BrowserLogo.Image = Helper.ResourcesHelper.GetPngFromResourceFile(value);
            }
        }

        public int BrowserID { get; set; }

        public string BrowserName
        {
            get
            {
                return BrowserNameLabel.Text;
            }
            set
            {
                BrowserNameLabel.Text = value;
            }
        }

        public string FilePath { get; set; }

        public string BasePath { get; set; }

        public string Resolution
        {
            get
            {
                return ResolutionLabel.Text;
            }
            set
            {
                ResolutionLabel.Text = value;
            }
        }

        public string ThumbnailFilename
        {
            get
            {
                return thumbfilename;
            }
            set
            {
                thumbfilename = value;
                // The getter returns the new name at once, but the Bitmap is only loaded from that
                // path and shown later, when the queued action runs.
                Application.Instance.AsyncInvoke(() => 
                {
                    ThumbnailControl.Image = new Bitmap(value);
                    ThumbnailControl.ImagePosition = ButtonImagePosition.Overlay;
                });
            }
        }

        public ResponsiveResultControl() : base()
        {
            // Must run first, because it fills the named control properties that the following
            // lines dereference.
            XamlReader.Load(this);
            Padding = new Padding(0, 0, 25, 0);

            ResolutionIcon.Image = Helper.ResourcesHelper.GetPngFromResourceFile("resolution_32");

            // Rebuilds the font with the same family and size and only switches it to bold.
            BrowserNameLabel.Font = new Font(BrowserNameLabel.Font.Family, BrowserNameLabel.Font.Size, FontStyle.Bold, FontDecoration.None);
            ResolutionLabel.Font = new Font(ResolutionLabel.Font.Family, ResolutionLabel.Font.Size, FontStyle.Bold, FontDecoration.None);

            ThumbnailControl.Style = "image-button";
        }

        public void setProgress (int percent, int current, int total)
        {
            // A zero total returns at once and leaves the label as it was.
            if (total == 0)
                return;

            Application.Instance.AsyncInvoke(() =>
            {
                // Reads the status that is current when the action runs. For example, Downloading
                // with current 12 and total 40 gives the Downloading text followed by " (12MB /
                // 40MB)".
                StatusLabel.Text = $"{GetCurrentStatusText()} ({current}MB / {total}MB)";
            });
        }

        public void setStatus (BrowserStatus status)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                // The label becomes visible with the first status; setProgress never changes
                // visibility.
                StatusLabel.Visible = true;
                currentStatus = status;
                StatusLabel.Text = GetCurrentStatusText();
            });
        }
        #endregion

        private void ThumbnailControl_Click (object sender, EventArgs e)
        {
            // A click does nothing while no screenshot path is set.
            if (string.IsNullOrEmpty(FilePath)) return;
            if (this.details != null)
            {
                this.details.Close();
            }

            this.details = new ResponsiveResultDetailsForm();
            this.details.Browser = this.BrowserName;
            this.details.ScreenshotFilename = FilePath;
            this.details.Show();
        }

        private string GetCurrentStatusText()
        {
            switch (currentStatus)
            {
                case BrowserStatus.Downloading:
                    return Resources.Texte.Downloading;
                case BrowserStatus.Extracting:
                    return Resources.Texte.Extracting;
                case BrowserStatus.Launching:
                    return Resources.Texte.Launching;
                case BrowserStatus.Generating_Screenshot:
                    return Resources.Texte.Generating_Screenshot;
                case BrowserStatus.Closing:
                    return Resources.Texte.Closing;
                // Unknown and any value not listed above give an empty status line.
                case BrowserStatus.Unknown:
                default:
                    return string.Empty;
            }
        }

    }
}
