/*
 * Offers renewal of expired updates together with a don't-show-again option. The constructor sets
 * fixed texts and styles, and BtnContinue and BtnNoThanks raise OnContinue and OnCancel. The
 * listener reads DontShowMessageAgain to learn the checkbox state. SetVisibility switches Visible
 * synchronously on the UI thread and raises RequestVisiblity when showing.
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
    public class UpdatesExpiredControl : BaseScrollable, IUpdatesExpiredView
    {
        public Label TrialMessage { get; set; }
        public Label DaysLeft { get; set; }
        public CheckBox chkDonTShowAgain { get; set; }
        public Button BtnContinue { get; set; }
        public Button BtnNoThanks { get; set; }

        /// <summary>
        /// Checked is a nullable bool; this returns its Value, true when ticked and false when
        /// cleared.
        /// </summary>
        public bool DontShowMessageAgain
        {
			get { return chkDonTShowAgain.Checked.Value; }
        }

        public event EventHandler OnCancel;
        public event EventHandler OnContinue;
        public event EventHandler RequestVisiblity;

        public UpdatesExpiredControl()
        {
            XamlReader.Load(this);
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac64)
                BackgroundColor = Colors.White;

            TrialMessage.TextColor = Colors.Red;
            DaysLeft.Font = new Font(DaysLeft.Font.FamilyName, DaysLeft.Font.Size, FontStyle.Bold, FontDecoration.None);

            TrialMessage.Text = Texte.Updates_Expired_Text;
            DaysLeft.Text = Texte.Continue_Getting_Updates;

            chkDonTShowAgain.Text = Texte.Dont_Show_Again;

            BtnContinue.Text = Texte.Keep_Getting_Updates;
            BtnContinue.Font = new Font(BtnContinue.Font.FamilyName, BtnContinue.Font.Size, FontStyle.Bold, FontDecoration.None);

            BtnNoThanks.Text = Texte.No_Thanks;
        }

        void BtnContinue_Click(object sender, EventArgs e)
        {
            OnContinue?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only raises OnCancel and sends no checkbox state with it, so a listener that honors the
        /// option must read DontShowMessageAgain itself.
        /// </summary>
        void BtnNoThanks_Click(object sender, EventArgs e)
        {
            OnCancel?.Invoke(this, EventArgs.Empty);
        }

        public void SetVisibility(bool visible)
        {
            // Runs synchronously, so Visible is already set when RequestVisiblity subscribers run.
            Application.Instance.Invoke(() =>
            {
                Visible = visible;
                if (visible)
                    RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
