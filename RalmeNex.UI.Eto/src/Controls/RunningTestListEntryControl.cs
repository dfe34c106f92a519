/*
 * One row for each running browser. It shows an icon and status text, a download progress bar, a
 * resolution picker and a close button. The Status setter drives most of the display and reads the
 * icon and name stored earlier by BrowserIconFilename and BrowserName, so those must be set first.
 * Picks made in the embedded ResolutionSelectionControl are passed on as ResolutionChanged, tagged
 * with BrowserID, and the close button raises EndTestRequested.
 */
using System;
using System.Collections.Generic;
using RalmeNex.CustomEventArgs;
using RalmeNex.Enums;
using RalmeNex.Views;
using Eto.Forms;
using Eto.Drawing;
using Eto.Serialization.Xaml;
using RalmeNex.Resources;
using RalmeNex.UI.Eto.Helper;

namespace RalmeNex.UI.Eto.Controls
{
    public class RunningTestListEntryControl : BasePanel, IRunningTestListEntryView
    {
        private string browserName;
        private Image browserIcon;
        private BrowserStatus status;

        public string Browser
        {
            get;
            set; 
        }

        public string BrowserIconFilename
        {
            set
            {
                browserIcon = ResourcesHelper.GetPngFromResourceFile(value);
            }
        }

        public string BrowserName
        {
            set 
            {
                browserName = value; 
            }
        }

        public bool IsMobile
        {
            set
            {
                // First resets to the resolution box. Then, for a mobile browser, it swaps in the
                // orientation box and hides the resolution box; desktop browsers keep the
                // resolution box.
                ResolutionSelectionControl.ToggleDeviceOrientationVisibility(false);
                ResolutionSelectionControl.ToggleResolutionSelectionVisibility(!value);
            }
        }

        public BrowserStatus Status
        {
            set
            {
                status = value;
                // Every status change re-enables the close button that RequestClose_Click
                // disables.
                RequestClose.Enabled = true;
                ResolutionSelectionControl.Enabled = value.Equals(BrowserStatus.Running);
                // The bar shows only while downloading or unzipping, and unzipping fixes it at 50.
                ProgressBar.Visible = value.Equals(BrowserStatus.Downloading) || value.Equals(BrowserStatus.Unzipping);
                StatusLogo.Image = browserIcon;

                if (value.Equals(BrowserStatus.Unzipping))
                {
                    ProgressBar.Value = 50;
                }

                if (value.Equals(BrowserStatus.Running))
                {
                    StatusLabel.Text = browserName;

                    ResolutionSelectionControl.IsEnabled = true;
                }
                else
                {
                    // A status with no case here leaves the previous label text in place.
                    switch (value)
                    {
                        case BrowserStatus.Launching:
                            StatusLabel.Text = Texte.Launching;
                            break;
                        case BrowserStatus.Downloading:
                            StatusLabel.Text = Texte.Downloading;
                            break;
                        case BrowserStatus.Unzipping:
                            StatusLabel.Text = Texte.Extracting;
                            break;
                        case BrowserStatus.Closing:
                            StatusLabel.Text = Texte.Closing;
                            break;
                    }
                }
            }
        }

        public int BrowserID {
            get;
            set;
        }

        public event EventHandler EndTestRequested;
        public event EventHandler<ResolutionChangedEventArgs> ResolutionChanged;

        public ImageView StatusLogo
        {
            get;
            set;
        }

        public Label StatusLabel
        {
            get;
            set;
        }

        public ProgressBar ProgressBar
        {
            get;
            set;
        }

        public ResolutionSelectionControl ResolutionSelectionControl
        {
            get;
            set;
        }

        public Button RequestClose
        {
            get;
            set;
        }

        /// <summary>
        /// hideControls hides both the resolution picker and the close button, leaving a
        /// display-only row. The picker stays disabled until the status becomes Running.
        /// </summary>
        public RunningTestListEntryControl(bool hideControls = false)
        {
            XamlReader.Load(this);
            RequestClose.Text = Texte.Close;
            StatusLabel.Font = new Font(StatusLabel.Font.Family, StatusLabel.Font.Size + 2, FontStyle.None);

            ResolutionSelectionControl.ResolutionChanged += ResolutionSelectionControl_ResolutionChanged;
            ResolutionSelectionControl.IsEnabled = false;

            ResolutionSelectionControl.Visible = !hideControls;
            RequestClose.Visible = !hideControls;
        }

        public void setProgress(int percent, int current, int total, bool clearLabel = false)
        {
            // The value is stored even while the bar is hidden. The label changes only when the
            // bar is shown and total is not zero.
            ProgressBar.Value = percent;

            if (!ProgressBar.Visible)
                return;

            if (total == 0)
                return;

            // Reassigning the saved status rewrites the base label text before the size suffix is
            // added. Without clearLabel, the suffix is appended to whatever the label already
            // holds. Downloading at 12 of 80 gives the downloading text followed by " (12MB /
            // 80MB)".
            if (clearLabel)
            {
                StatusLabel.Text = string.Empty;
                Status = status;
            }

            StatusLabel.Text += " (" + current + "MB / " + total + "MB)";
        }

        public void setResolutions(List<string> resolutions)
        {
            // Old entries are dropped, then the new ones are added in list order.
            this.ResolutionSelectionControl.Clear();

            foreach (string resolution in resolutions)
            {
                this.ResolutionSelectionControl.AddResolution(resolution);
            }
        }

        public void setSelectedResolution(string resolution)
        {
            this.ResolutionSelectionControl.SetSelectedResolution(resolution);
        }

        void ResolutionSelectionControl_ResolutionChanged(object sender, ResolutionChangedEventArgs e)
        {
            // The picker's event args are reused and stamped with this row's BrowserID, so
            // listeners can tell the rows apart.
            e.ID = BrowserID;
            ResolutionChanged?.Invoke(this, e);
        }

        private void RequestClose_Click(object sender, EventArgs e)
        {
            // The button is disabled before the event is raised, so further clicks raise no more
            // requests until the next Status assignment re-enables it.
            RequestClose.Enabled = false;
            EndTestRequested.Invoke(this, EventArgs.Empty);
        }
    }
}
