/*
 * Collects a trial or license key from the user and turns each action into an event. The buy link
 * raises OnBuy, the request-trial button raises OnRequestTrial, and both the start button and
 * Enter in the key box raise OnStart. The listener reads or resets the entered text through
 * UserInput. It can also disable the start button, focus the key box, and show or hide the
 * control, where showing also raises RequestVisiblity.
 */
using Eto.Serialization.Xaml;
using System;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using RalmeNex.UI.Eto.Helper;

namespace RalmeNex.UI.Eto.Controls
{
    public class RegisterTrialControl : BaseScrollable, IRegisterTrialView
    {
        public Label HeadlineLabel { get; set; }
        public TextBox txtTrialKey { get; set; }
        public Button btnStart { get; set; }
        public Button btnRequestTrial { get; set; }
        public LinkButton linkBuy { get; set; }

        public event EventHandler OnBuy;
        public event EventHandler OnRequestTrial;
        public event EventHandler OnStart;
        public event EventHandler RequestVisiblity;

        /// <summary>
        /// Reads and writes the key box text directly; no trimming or validation happens here.
        /// </summary>
        public string UserInput
        {
            get { return txtTrialKey.Text; }
            set { txtTrialKey.Text = value; }
        }

        public RegisterTrialControl()
        {
            XamlReader.Load(this);
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac64)
                BackgroundColor = Colors.White;
            linkBuy.Text = Texte.Buy_A_Licence;

            HeadlineLabel.Font = new Font(HeadlineLabel.Font.FamilyName, HeadlineLabel.Font.Size + 8, FontStyle.Bold, FontDecoration.None);
            HeadlineLabel.Text = Texte.Register_Headline_Key;

            txtTrialKey.PlaceholderText = Texte.EMail_or_Licence;

            btnStart.Font = new Font(btnStart.Font.FamilyName, btnStart.Font.Size + 2, FontStyle.Bold, FontDecoration.None);

            btnStart.Text = Texte.Register_Key_Start;

            // Derives from btnStart's font after btnStart was already enlarged, so with an
            // original size of 10, btnStart becomes 12 and btnRequestTrial 14, without bold.
            btnRequestTrial.Font = new Font(btnStart.Font.FamilyName, btnStart.Font.Size + 2, FontStyle.None, FontDecoration.None);
            btnRequestTrial.Text = Texte.Request_Trial_Key;
        }

        void LinkBuy_Click(object sender, EventArgs e)
        {
            OnBuy?.Invoke(this, EventArgs.Empty);
        }

        void TxtTrialKey_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Keys.Enter) {
                // Calls the start handler directly, so Enter raises OnStart even while
                // ToggleStartButton has disabled btnStart.
                BtnStart_Click(this, EventArgs.Empty);
            }
        }

        void BtnStart_Click(object sender, EventArgs e)
        {
            OnStart?.Invoke(this, EventArgs.Empty);
        }

        void BtnTrial_Click(object sender, EventArgs e)
        {
            OnRequestTrial?.Invoke(this, EventArgs.Empty);
        }

        public void ToggleStartButton(bool enabled)
        {
            this.btnStart.Enabled = enabled;
        }

        public void FocusLicence()
        {
            this.txtTrialKey.Focus();
        }

        public void SetVisibility(bool visible)
        {
            // AsyncInvoke queues the change on the UI thread and returns at once, so Visible may
            // not yet be updated when this method returns.
            Application.Instance.AsyncInvoke(() =>
            {
                Visible = visible;
                if (visible)
                    RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
