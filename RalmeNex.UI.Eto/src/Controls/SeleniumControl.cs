/*
 * Drives the Selenium page, which offers explanatory steps, a choice between running as hub or
 * node, the node's hub address, a configuration dialog, a browser selection, and start and stop
 * buttons. The page keeps one settings object, which UpdateSettings supplies. Each user change
 * (the radio pair, the address text or an accepted configuration dialog) writes into that object
 * and raises SettingsUpdated with it. Start and stop only raise StartHub and StopHub, and the
 * owner reports back through SetStatus, which swaps the buttons and locks the inputs while
 * running. UpdateSettings must run before any of those user handlers, because they dereference
 * settings.
 */
using System;
using RalmeNex.CustomEventArgs;
using RalmeNex.Enums;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Models;
using RalmeNex.UI.Eto.Forms;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using Resources = RalmeNex.Resources;

namespace RalmeNex.UI.Eto.Controls
{
    public class SeleniumControl : BaseScrollable, ISeleniumView
    {
        public event EventHandler<EventArgs> StartHub;
        public event EventHandler<EventArgs> StopHub;
        public event EventHandler RequestVisiblity;
        public event EventHandler<SeleniumSettingsEventArgs> SettingsUpdated;

        #region ISeleniumView implementation

        public ExplainControl ExplainControl { get; set; }

        // SeleniumControl Properties

        public Button RequestStart { get; set; }
        public Button RequestStop { get; set; }

        public Label Step1 { get; set; }
        public Label Step2 { get; set; }
        public Label Step3 { get; set; }
        public Label Step4 { get; set; }

        public Label Step1Explain { get; set; }
        public Label Step2Explain { get; set; }
        public Label Step3Explain { get; set; }
        public Label Step4Explain { get; set; }

        public Label StatusLabel { get; set; }

        public Button ShowCode { get; set; }

        public Label RunAs { get; set; }
        public RadioButton Hub { get; set; }
        public RadioButton Node { get; set; }

        public TextBox NodeConnectTo { get; set; }

        public Button Configuration { get; set; }

        public BrowserSelectionListControl BrowserSelectionListControl { get; set; }

        public Panel HubParent { get; set; }
        public Panel NodeParent { get; set; }

        public SeleniumControl():base()
        {
            XamlReader.Load(this);

            // On Android the background colour is left as it is.
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Android)
                BackgroundColor = Colors.White;

            ExplainControl.Headline = Resources.Texte.Selenium;
            ExplainControl.ContentText = Resources.Texte.Selenium_Text;
            ExplainControl.IconFilename = "selenium_32_neu";

            Step1.Text = Resources.Texte.Selenium_Step1;
            Step1.Font = new Font(Step1.Font.Family, Step1.Font.Size + 4, FontStyle.Bold, FontDecoration.None);
            Step2.Text = Resources.Texte.Selenium_Step2;
            Step2.Font = new Font(Step2.Font.Family, Step2.Font.Size + 4, FontStyle.Bold, FontDecoration.None);
            Step3.Text = Resources.Texte.Selenium_Step3;
            Step3.Font = new Font(Step3.Font.Family, Step3.Font.Size + 4, FontStyle.Bold, FontDecoration.None);
            Step4.Text = Resources.Texte.Selenium_Step4;
            Step4.Font = new Font(Step4.Font.Family, Step4.Font.Size + 4, FontStyle.Bold, FontDecoration.None);

            Step1Explain.Text = Resources.Texte.Selenium_Step1_Explain;
            Step2Explain.Text = Resources.Texte.Selenium_Step2_Explain;
            Step3Explain.Text = Resources.Texte.Selenium_Step3_Explain;
            Step4Explain.Text = Resources.Texte.Selenium_Step4_Explain;

            RunAs.Text = Resources.Texte.RunAs;
            // The radio buttons are built here rather than in XAML and placed in the XAML-bound
            // host panels. They are built without a shared controller, so the two CheckedChanged
            // handlers keep them mutually exclusive.
            Hub = new RadioButton();
            Hub.Text = Resources.Texte.Grid;
            HubParent.Content = Hub;
            Node = new RadioButton();
            Node.Text = Resources.Texte.Node;
            NodeParent.Content = Node;

            Hub.CheckedChanged += Hub_CheckedChanged;
            Node.CheckedChanged += Node_CheckedChanged;

            StatusLabel.Font = new Font(StatusLabel.Font.Family, StatusLabel.Font.Size + 2, FontStyle.None, FontDecoration.None);

            RequestStart.Text = Resources.Texte.Selenium_Start;
            RequestStop.Text = Resources.Texte.Selenium_Stop;
            // Only the start button shows until SetStatus reports a running state.
            RequestStop.Visible = false;

            ShowCode.Text = Resources.Texte.SeleniumCode;

            Configuration.Text = Resources.Texte.Configuration;

            this.BrowserSelectionListControl.SetIdentifier("Selenium");
        }

        private void Node_CheckedChanged(object sender, EventArgs e)
        {
            // Both handlers are detached while the other button is set, so that change does not
            // call back into these handlers and bounce between them; they are reattached at the
            // end.
            Hub.CheckedChanged -= Hub_CheckedChanged;
            Node.CheckedChanged -= Node_CheckedChanged;
            // Sets Hub to the opposite of Node's state, so the pair always stays opposite.
            Hub.Checked = !(Node.Checked);
            // A checked Node means the page is not running as hub.
            settings.IsHub = !(Node.Checked);
            SettingsUpdated?.Invoke(this, new SeleniumSettingsEventArgs { Settings = this.settings });
            Hub.CheckedChanged += Hub_CheckedChanged;
            Node.CheckedChanged += Node_CheckedChanged;
        }

        private void Hub_CheckedChanged(object sender, EventArgs e)
        {
            Hub.CheckedChanged -= Hub_CheckedChanged;
            Node.CheckedChanged -= Node_CheckedChanged;
            Node.Checked = !(Hub.Checked);
            settings.IsHub = (Hub.Checked);
            SettingsUpdated?.Invoke(this, new SeleniumSettingsEventArgs { Settings = this.settings });
            Hub.CheckedChanged += Hub_CheckedChanged;
            Node.CheckedChanged += Node_CheckedChanged;
        }

        /// <summary>
        /// Holds the text of the latest SetStatus, which SetProgress reuses as the prefix for its
        /// size counts.
        /// </summary>
        private string lastStatus;

        public void SetProgress (int percent, int current, int total)
        {
            if (total == 0)
                return;

            Application.Instance.AsyncInvoke(() =>
            {
                // For example, status text S with current 5 and total 20 shows "S (5MB / 20MB)".
                StatusLabel.Text = $"{lastStatus} ({current}MB / {total}MB)";
            });
        }

        public void SetStatus (string status, bool canClose, bool isRunning)
        {
            // Invoke waits until the UI thread has applied the change, unlike the queued calls
            // elsewhere, so lastStatus and the controls are updated before this method returns.
            Application.Instance.Invoke(() =>
            {
                lastStatus = status;

                StatusLabel.Text = status;
                RequestStop.Enabled = canClose;
                // While running, only stop is shown, enabled as canClose says, and the mode,
                // address, configuration and browser inputs stay disabled until a status with
                // isRunning false arrives.
                RequestStop.Visible = isRunning;
                RequestStart.Visible = !isRunning;
                Configuration.Enabled = !isRunning;
                Hub.Enabled = !isRunning;
                Node.Enabled = !isRunning;
                NodeConnectTo.Enabled = !isRunning;
                BrowserSelectionListControl.Enabled = !isRunning;
            });
        }

        public void SetVisibility(bool visible)
        {
            Application.Instance.AsyncInvoke(()=>
            {
                Visible = visible;
                if (visible)
                    this.RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }

        #endregion

        private void RequestStop_Click(object sender, EventArgs e)
        {
            this.StopHub?.Invoke(this, EventArgs.Empty);
        }

        private void RequestStart_Click(object sender, EventArgs e)
        {
            this.StartHub?.Invoke(this, EventArgs.Empty);
        }

        private void ShowCode_Click(object sender, EventArgs e)
        {
            // Each click opens a new code window without blocking the page.
            var codeForm = new SeleniumCodeForm();
            codeForm.Show();
        }

        private void Configuration_Click(object sender, EventArgs e)
        {
            ISeleniumConfigurationView form = new SeleniumConfigurationForm();
            // The dialog starts with a copy of each current setting, and ShowModal receives the
            // current mode.
            form.BrowserTimeoutValue = settings.BrowserTimeoutValue;
            form.CleanUPCycleValue = settings.CleanUPCycleValue;
            form.HostValue = settings.HostValue;
            form.LogValue = settings.LogValue;
            form.MaxSessionsValue = settings.MaxSessionsValue;
            form.NewSessionTimeoutValue = settings.NewSessionTimeoutValue;
            form.PortValue = settings.PortValue;
            form.SessionTimeoutValue = settings.SessionTimeoutValue;
            form.MaxInstancesValue = settings.MaxInstances;
            // Settings change only when ShowModal returns true. Otherwise nothing is written back
            // and no event is raised. On accept, the mode and hub address come from this page's
            // own controls and MaxInstances comes from the dialog.
            if (form.ShowModal(settings.IsHub))
            {
                settings.BrowserTimeoutValue = form.BrowserTimeoutValue;
                settings.CleanUPCycleValue = form.CleanUPCycleValue;
                settings.HostValue = form.HostValue;
                settings.LogValue = form.LogValue;
                settings.MaxSessionsValue = form.MaxSessionsValue;
                settings.NewSessionTimeoutValue = form.NewSessionTimeoutValue;
                settings.PortValue = form.PortValue;
                settings.SessionTimeoutValue = form.SessionTimeoutValue;

                settings.IsHub = Hub.Checked;
                settings.ConnectToHubAt = NodeConnectTo.Text;
                settings.MaxInstances = form.MaxInstancesValue;

                SettingsUpdated?.Invoke(this, new SeleniumSettingsEventArgs { Settings = this.settings });
            }
        }

        private SeleniumSettings settings;
        public void UpdateSettings(SeleniumSettings settings)
        {
            // Assigned before the radio buttons are touched, because setting Checked can fire
            // their change handlers, which read and write settings and raise SettingsUpdated.
            this.settings = settings;
            Hub.Checked = settings.IsHub;
            Node.Checked = !settings.IsHub;
            NodeConnectTo.Text = settings.ConnectToHubAt;
        }

        private void ConnectTo_TextChanged(object sender, EventArgs e)
        {
            if (NodeConnectTo.Text.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
            {
                NodeConnectTo.Text = NodeConnectTo.Text.Replace("http://", "");
            }

            // Each edit goes straight into settings and is announced at once, without waiting for
            // the configuration dialog.
            settings.ConnectToHubAt = NodeConnectTo.Text;
            SettingsUpdated?.Invoke(this, new SeleniumSettingsEventArgs { Settings = this.settings });
        }

        /// <summary>
        /// Hands out the child controls through their view interfaces, so the owner can drive them
        /// without knowing the concrete controls.
        /// </summary>
        public IBrowserSelectionListView GetBrowserSelectionListView()
        {
            return this.BrowserSelectionListControl;
        }

        public IExplainView GetExplainView()
        {
            return this.ExplainControl;
        }
    }
}
