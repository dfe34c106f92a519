/*
 * Modal dialog for editing Selenium hub or node settings, with one text box per setting. The
 * caller sets the typed properties, calls ShowModal(bool) and reads them back when it returns
 * true. Each numeric getter parses its text box and falls back to a fixed default on empty or
 * invalid text, so reading never throws for bad input. The port default depends on the hub flag
 * passed to ShowModal.
 */
namespace RalmeNex.UI.Eto.Forms
{
    using global::Eto.Drawing;
    using global::Eto.Forms;
    using global::Eto.Serialization.Xaml;

    using RalmeNex.Resources;
    using RalmeNex.Views;
    using System;

    public class SeleniumConfigurationForm : BaseDialog, ISeleniumConfigurationView
    {
        public Label Headline { get; set; }
        public Label HostLabel { get; set; }
        public Label PortLabel { get; set; }
        public Label BrowserTimeoutLabel { get; set; }
        public Label CleanUpCycleLabel { get; set; }
        public Label LogLabel { get; set; }
        public Label MaxSessionsLabel { get; set; }
        public Label NewSessionTimeoutLabel { get; set; }
        public Label SessionTimeoutLabel { get; set; }
        public Label MaxInstancesLabel { get; set; }
        public TextBox Host { get; set; }
        public TextBox Port { get; set; }
        public TextBox BrowserTimeout { get; set; }
        public TextBox CleanUpCycle { get; set; }
        public TextBox Log { get; set; }
        public TextBox MaxSessions { get; set; }
        public TextBox NewSessionTimeout { get; set; }
        public TextBox SessionTimeout { get; set; }
        public TextBox MaxInstances { get; set; }
        public Button OK { get; set; }
        public Button Cancel { get; set; }

        /// <summary>
        /// True only after OK. It is set to false on every ShowModal, so an earlier OK cannot carry
        /// over into a later call.
        /// </summary>
        private bool Result { get; set; }

        public string HostValue
        {
            get
            {
                if (string.IsNullOrEmpty(this.Host.Text))
                    return "localhost";
                else if (this.Host.Text.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                    return this.Host.Text.ToLower().Replace("http://", "");
                else
                    return this.Host.Text;
            }
            set { this.Host.Text = value; }
        }
        public int PortValue
        {
            // Default 4444 for a hub and 5555 otherwise. isHub is set only by ShowModal, so
            // reading before the first ShowModal(true) yields 5555 for empty text.
            get { return TryParseInt(this.Port.Text, isHub ? 4444 : 5555); }
            set { this.Port.Text = value.ToString(); }
        }

        public int BrowserTimeoutValue
        {
            get { return TryParseInt(this.BrowserTimeout.Text, 300); }
            set { this.BrowserTimeout.Text = value.ToString(); }
        }

        public int CleanUPCycleValue
        {
            get { return TryParseInt(this.CleanUpCycle.Text, 5000); }
            set { this.CleanUpCycle.Text = value.ToString(); }
        }

        public string LogValue
        {
            get { return this.Log.Text; }
            set { this.Log.Text = value; }
        }

        public int MaxSessionsValue
        {
            get { return TryParseInt(this.MaxSessions.Text, 1); }
            set { this.MaxSessions.Text = value.ToString(); }
        }

        public int NewSessionTimeoutValue
        {
            // -1 is the fallback when the box is empty or does not hold a whole number.
            get { return TryParseInt(this.NewSessionTimeout.Text, -1); }
            set { this.NewSessionTimeout.Text = value.ToString(); }
        }

        public int SessionTimeoutValue
        {
            get { return TryParseInt(this.SessionTimeout.Text, 1800); }
            set { this.SessionTimeout.Text = value.ToString(); }
        }

        public int MaxInstancesValue
        {
            get { return TryParseInt(this.MaxInstances.Text, 1); }
            set { this.MaxInstances.Text = value.ToString(); }
        }

        /// <summary>
        /// Decides only the port default, and keeps its value after the dialog closes.
        /// </summary>
        private bool isHub = false;

        public SeleniumConfigurationForm()
        {
            XamlReader.Load(this);
            // Headline keeps its font family and becomes two points larger and bold.
            this.Headline.Font = new Font(this.Headline.Font.FamilyName, this.Headline.Font.Size + 2, global::Eto.Drawing.FontStyle.Bold, global::Eto.Drawing.FontDecoration.None);
            this.Headline.Text = Texte.Selenium_Configuration;
            this.HostLabel.Text = Texte.Selenium_Host;
            this.PortLabel.Text = Texte.Selenium_Port;
            this.BrowserTimeoutLabel.Text = Texte.Selenium_BrowserTimeout;
            this.CleanUpCycleLabel.Text = Texte.Selenium_CleanUpCycle;
            this.LogLabel.Text = Texte.Selenium_Log;
            this.MaxSessionsLabel.Text = Texte.Selenium_MaxSessions;
            this.NewSessionTimeoutLabel.Text = Texte.Selenium_NewSessionTimeout;
            this.SessionTimeoutLabel.Text = Texte.Selenium_SessionTimeout;
            this.MaxInstancesLabel.Text = Texte.MaxInstances;

            this.Host.ToolTip = Texte.Selenium_Host_Tooltip;
            this.Port.ToolTip = Texte.Selenium_Port_Tooltip;
            this.BrowserTimeout.ToolTip = Texte.Selenium_BrowserTimeout_Tooltip;
            this.CleanUpCycle.ToolTip = Texte.Selenium_CleanUpCycle_Tooltip;
            this.Log.ToolTip = Texte.Selenium_Log_Tooltip;
            this.MaxSessions.ToolTip = Texte.Selenium_MaxSessions_Tooltip;
            this.NewSessionTimeout.ToolTip = Texte.Selenium_NewSessionTimeout_Tooltip;
            this.SessionTimeout.ToolTip = Texte.Selenium_SessionTimeout_Tooltip;
            this.MaxInstances.ToolTip = Texte.Selenium_MaxInstances_ToolTip;
            
            this.OK.Text = Texte.OK;
            this.Cancel.Text = Texte.Cancel;
        }

        /// <summary>
        /// Blocks until the dialog closes. Result is reset first, then set by the OK or Cancel
        /// handler and returned, so closing the window any other way reports false.
        /// </summary>
        public bool ShowModal(bool IsHub)
        {
            this.Result = false;
            isHub = IsHub;
            base.ShowModal();
            return this.Result;
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            this.Result = false;
            this.Close();
        }

        private void OK_Click(object sender, EventArgs e)
        {
            this.Result = true;
            this.Close();
        }

        /// <summary>
        /// int.TryParse accepts an optional sign and surrounding whitespace. Empty, null,
        /// non-numeric or out-of-range text such as "99999999999" returns the given default, e.g.
        /// "abc" with 300 gives 300.
        /// </summary>
        private int TryParseInt(string text, int value)
        {
            int re;
            if (int.TryParse(text, out re))
            {
                return re;
            }
            else
                return value;
        }

    }
}
