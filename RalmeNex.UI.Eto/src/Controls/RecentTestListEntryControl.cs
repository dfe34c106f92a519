/*
 * Recent-test row for one browser. It shows the browser logo, a caption with the orientation or
 * the resolution, and a shortened URL, and raises TestStarted when its Start button is clicked.
 */
using System;
using RalmeNex.CustomEventArgs;
using RalmeNex.Views;
using Eto.Forms;
using Eto.Drawing;
using Eto.Serialization.Xaml;
using RalmeNex.Resources;
using RalmeNex.UI.Eto.Helper;

namespace RalmeNex.UI.Eto.Controls
{
    public class RecentTestListEntryControl : BasePanel, IRecentTestListEntryView
    {
        public string Browser 
        {
            get;
            set; 
        }

        /// <summary>
        /// Write-only: loads the named PNG resource straight into the logo.
        /// </summary>
        public string BrowserIconFilename 
        {
            set
            {
                BrowserLogo.Image = ResourcesHelper.GetPngFromResourceFile(value);
            }
        }

        public string BrowserName 
        {
            set 
            {
                // The caption is built once, when BrowserName is set, so Orientation and the
                // resolution must be set first. Name "Test" with an empty Orientation shows "Test
                // (1024x768)"; with Orientation "Landscape" it shows "Test (Landscape)".
                if(string.IsNullOrEmpty(Orientation))
                    BrowserNameLabel.Text = value + " (" + ResolutionWidth + "x" + ResolutionHeight + ")";
                else
                    BrowserNameLabel.Text = value + " (" + Orientation + ")";
            }
        }

        public string Orientation 
        {
            get;
            set;
        }

        public int ResolutionHeight 
        {
            get;
            set; 
        }

        public int ResolutionWidth 
        {
            get;
            set; 
        }

        public string URL 
        {
            get
            {
                // The getter returns the label text, which can be the shortened form rather than
                // the value that was set.
                return URLLabel.Text;
            }
            set
            {
                // URLs longer than 60 characters are cut to their first 59; a 75-character URL
                // shows 59.
                if (value.Length > 60)
                    URLLabel.Text = value.Substring(0, 59);
                else
                    URLLabel.Text = value; 
            }
        }

        public event EventHandler TestStarted;

        public Button StartTest {
            get;
            set;
        }

        public ImageView BrowserLogo {
            get;
            set;
        }

        public Label BrowserNameLabel {
            get;
            set;
        }

        public Label URLLabel {
            get;
            set;
        }

        public RecentTestListEntryControl()
        {
            XamlReader.Load(this);

            StartTest.Text = Texte.Start_Test;

            // Both labels are drawn 2 points larger than their XAML font.
            BrowserNameLabel.Font = new Font(BrowserNameLabel.Font.Family, BrowserNameLabel.Font.Size + 2, FontStyle.None);
            URLLabel.Font = new Font(URLLabel.Font.Family, URLLabel.Font.Size + 2, FontStyle.None);
        }

        private void StartTest_Click(object sender, EventArgs e)
        {
            TestStarted?.Invoke(this, EventArgs.Empty);
        }
    }
}
