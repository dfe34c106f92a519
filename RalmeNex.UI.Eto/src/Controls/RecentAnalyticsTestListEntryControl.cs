/*
 * A list entry for a recent analytics test: it shows the test's URL and a row of logos for the
 * browsers it used, and its start button raises TestStarted. XamlReader.Load in the constructor
 * creates URLLabel, BrowserLogos and StartTest, so it must run before any setter touches them.
 */
using RalmeNex.Devices;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Models;
using RalmeNex.Resources;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;

namespace RalmeNex.UI.Eto.Controls
{
    public class RecentAnalyticsTestListEntryControl : BasePanel, IRecentAnalyticsTestListEntryView
    {
        private string[] browsers;
        private string url;
    
        /// <summary>Get or set the URL Label</summary>                 
        public Label URLLabel { get; set; }
                         
        /// <summary>Get or set the Browsers Logo Layout</summary>                 
        public DynamicLayout BrowserLogos { get; set; }
                         
        /// <summary>Get or set the Start Test Button</summary>                 
        public Button StartTest { get; set; }
                                 
        /// <summary>Gets or sets the browsers.</summary>                 
        public string[] Browsers
        {
            get { return browsers; }
            set {
                // The array is stored as given, before the logos are rebuilt. Entries that are
                // null or that GetBrowserConfiguration cannot resolve get no logo but stay in the
                // array. For example, with ["a", null, "b"] and "b" unresolved, one logo is shown
                // while the getter still returns three entries.
                this.browsers = value;
                // Clearing first means that a second assignment replaces the logo row instead of
                // adding to it.
                BrowserLogos.Clear();
                BrowserLogos.BeginVertical();
                BrowserLogos.BeginHorizontal();
                foreach (string b in value)
                {
                    if (b == null) continue;
                    BrowserConfiguration browser = BrowserConfiguration.GetBrowserConfiguration(b);
                    if (browser == null) continue;
                    ImageView imageView = new ImageView();
                    imageView.Image = ResourcesHelper.GetPngFromResourceFile(browser.GetLogo(false));
                    imageView.ToolTip = browser.name;
                    BrowserLogos.Add(imageView);
                }
                BrowserLogos.EndHorizontal();
                BrowserLogos.EndVertical();
            }
        }
        /// <summary>Gets or sets the URL.</summary>                 
        public string URL
        {
            get { return url; }
            set { this.url = value; URLLabel.Text = value; }
        }
                                         
        /// <summary>
        /// Raised when a test was started
        /// </summary>
        public event EventHandler TestStarted;

        public RecentAnalyticsTestListEntryControl()
        {
            // This fills the public controls from the markup. Every statement after it, and the
            // URL and Browsers setters, would dereference null without it.
            XamlReader.Load(this);

            // Set texts
            this.StartTest.Text = Texte.Start_Test;

            // Set styles
            this.URLLabel.Font = new Font(this.URLLabel.Font.Family, this.URLLabel.Font.Size + 2, FontStyle.None, FontDecoration.None);
        }
        private void StartTest_Click(object sender, EventArgs e)
        {
            // The sender is this control, so a listener can read its URL and Browsers.
            TestStarted?.Invoke(this, EventArgs.Empty);
        }
    }
}
