/*
 * Recent-test row for a compare test. It shows the URL with the test resolution and one logo for
 * each known browser, and raises TestStarted when its Start button is clicked.
 */
using System;
using RalmeNex.CustomEventArgs;
using RalmeNex.Views;
using Eto.Forms;
using Eto.Drawing;
using Eto.Serialization.Xaml;
using RalmeNex.Devices;
using RalmeNex.Resources;
using RalmeNex.UI.Eto.Helper;

namespace RalmeNex.UI.Eto.Controls
{
    public class RecentCompareTestListEntryControl : BasePanel, IRecentCompareTestListEntryView
    {
        /// <summary>
        /// The backing fields keep the raw values, because the label and the layout hold only
        /// formatted output.
        /// </summary>
        private string[] browsers;
        private string url;

        public Label URLLabel { get; set; }
        public DynamicLayout BrowserLogos { get; set; }
        public Button StartTest { get; set; }

        public string[] Browsers
        {
            get
            {
                return browsers;
            }
            set
            {
                browsers = value;
                // Setting Browsers rebuilds the logo strip from scratch as a single horizontal
                // row. Null names, and names with no browser configuration, are skipped, so there
                // can be fewer logos than array entries.
                BrowserLogos.Clear();
                BrowserLogos.BeginVertical();
                BrowserLogos.BeginHorizontal();
                foreach (string browser in value)
                {
                    if (browser == null)
                        continue;

                    BrowserConfiguration bc = BrowserConfiguration.GetBrowserConfiguration(browser);
                    if (bc == null)
                        continue;

                    ImageView imgView = new ImageView();
                    imgView.Image = ResourcesHelper.GetPngFromResourceFile(bc.GetLogo());
                    imgView.ToolTip = bc.name;
                    BrowserLogos.Add(imgView);
                }

                BrowserLogos.EndHorizontal();
                BrowserLogos.EndVertical();
            }
        }

        public string Orientation
        {
            get;
            set;
        }

        public string URL
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
                // The label reads the resolution properties at the moment URL is set, so set
                // ResolutionWidth and ResolutionHeight first. Width 1280, height 720 and then URL
                // "shop/cart" gives "shop/cart (1280x720)".
                URLLabel.Text = value + " (" + ResolutionWidth + "x" + ResolutionHeight + ")";
            }
        }

        public int ResolutionWidth
        {
            get;
            set;
        }

        public int ResolutionHeight
        {
            get;
            set;
        }

        public event EventHandler TestStarted;

        public RecentCompareTestListEntryControl()
        {
            XamlReader.Load(this);
            StartTest.Text = Texte.Start_Test;
            // The URL label is drawn 2 points larger than its XAML font.
            URLLabel.Font = new Font(URLLabel.Font.Family, URLLabel.Font.Size + 2, FontStyle.None);
        }

        private void StartTest_Click(object sender, EventArgs e)
        {
            TestStarted?.Invoke(this, EventArgs.Empty);
        }
    }
}
