using RalmeNex.Devices;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Models;
using RalmeNex.Resources;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;
using System.Collections.Generic;

namespace RalmeNex.UI.Eto.Controls
{
    /// <summary>
    /// One entry in the recent screenshot test list, showing the URL with its resolution and a logo
    /// per browser configuration.
    /// </summary>
    public class RecentScreenshotTestListEntryControl : BasePanel, IRecentScreenshotTestListEntryView
    {
        private IList<BrowserConfiguration> browsers;
        private string url;
        /// <summary>Get or set the URL Label</summary>                 
        public Label URLLabel { get; set; }
                         
        /// <summary>Get or set the Browser Logo Layout</summary>                 
        public DynamicLayout BrowserLogos { get; set; }
                         
        /// <summary>Get or set the Start Test Button</summary>                 
        public Button StartTest { get; set; }
                                 
        /// <summary>Gets or sets the browser.</summary>                 
        public IList<BrowserConfiguration> Browser
        {
            get { return browsers; }
            set { 
                this.browsers = value;
                BrowserLogos.Clear();
                BrowserLogos.BeginVertical();
                BrowserLogos.BeginHorizontal();
                // Unlike the analytics entry, nothing here skips null items or a null list, so
                // either one throws partway through the rebuild.
                foreach (BrowserConfiguration browser in value)
                {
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
            // The resolution is read at the moment URL is set. ResolutionWidth and
            // ResolutionHeight must be assigned before URL, or the label shows stale values such
            // as "(0x0)". Changing them later does not refresh the text.
            set { this.url = value; URLLabel.Text = value + " (" + ResolutionWidth + "x" + ResolutionHeight + ")"; }
        }

        /// <summary>Gets or sets the width of the resolution.</summary>                 
        public int ResolutionWidth { get; set; }
                         
        /// <summary>Gets or sets the height of the resolution.</summary>                 
        public int ResolutionHeight { get; set; }

        /// <summary>Gets or sets a value indicating whether [full page screenshot].</summary>                 
        public bool FullPageScreenshot { get; set; }
                         
        /// <summary>Gets or sets the delay.</summary>
        public int DelayMS { get; set; }

        public event EventHandler TestStarted;

        public RecentScreenshotTestListEntryControl()
        {
            XamlReader.Load(this);

            // Set texts
            this.StartTest.Text = RalmeNex.Resources.Texte.Start_Test;

            // Set styles
            this.URLLabel.Font = new Font(this.URLLabel.Font.Family, this.URLLabel.Font.Size + 2, FontStyle.None, FontDecoration.None);
        }
        private void StartTest_Click(object sender, EventArgs e)
        {
            TestStarted?.Invoke(this, EventArgs.Empty);
        }
        
    }
}
