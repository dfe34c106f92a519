using RalmeNex.Devices;
using RalmeNex.Resources;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;
using System.Collections.Generic;

namespace RalmeNex.UI.Eto.Controls
{
    /// <summary>
    /// One entry in the recent responsive test list. Only the browser count is shown, not the
    /// individual browsers.
    /// </summary>
    public class RecentResponsiveTestListEntryControl : BasePanel, IRecentResponsiveTestListEntryView
    {
        private string url;
        private List<ResponsiveTestBrowser> browsers;
    
        /// <summary>Get or set the URL Label</summary>                 
        public Label URLLabel { get; set;}
                         
        /// <summary>Get or set the Browser Label</summary>                 
        public Label BrowserLabel { get; set;}
                         
        /// <summary>Get or set the Start Test Button</summary>                 
        public Button StartTest { get; set;}
                                 
        /// <summary>Gets or sets the URL.</summary>                 
        public string URL
        {
            get { return url; }
            set { this.url = value; URLLabel.Text = value; }
        }
                         
        /// <summary>Gets or sets the browsers.</summary>                 
        public List<ResponsiveTestBrowser> Browsers
        {
            get { return browsers; }
            // Three browsers give the label " (3 " + Texte.Browsers + ")". A null list throws here
            // after the field has already been stored.
            set { this.browsers = value; BrowserLabel.Text = " (" + value.Count + " " + Texte.Browsers + ")"; }
        }

        /// <summary>
        /// Raised when the start test button is pressed.
        /// </summary>
        public event EventHandler TestStarted;

        public RecentResponsiveTestListEntryControl()
        {
            XamlReader.Load(this);

            // Set texts
            this.StartTest.Text = RalmeNex.Resources.Texte.Start_Test;

            // Set styles
            this.URLLabel.Font = new Font(this.URLLabel.Font.Family, this.URLLabel.Font.Size + 2, FontStyle.None, FontDecoration.None);
            // Shares the URL label's enlarged font, so both labels read as one line of text.
            this.BrowserLabel.Font = URLLabel.Font;

        }

        private void StartTest_Click(object sender, EventArgs e)
        {
            this.TestStarted?.Invoke(this, EventArgs.Empty);
        }
    }
}
