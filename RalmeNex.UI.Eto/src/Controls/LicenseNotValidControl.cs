/*
 * Shows the expired-license screen. After XamlReader.Load binds the markup's named controls to the
 * properties, the constructor styles and fills them, and ToggleIsSubscription picks one of two
 * text pairs. The two button handlers only raise OnContinue or OnEnterLicence for whatever listens
 * through ILicenseNotValidView. SetVisibility runs on the UI thread through
 * Application.Instance.Invoke and raises RequestVisiblity only when showing.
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
    public class LicenseNotValidControl : BaseScrollable, ILicenseNotValidView
    {

        public event EventHandler RequestVisiblity;
        public event EventHandler OnContinue;
        public event EventHandler OnEnterLicence;

        public Button BtnContinue { get; set; }
        public Button BtnNoThanks { get; set; }
        public Label TrialMessage { get; set; }
        public Label DaysLeft { get; set; }
        public LicenseNotValidControl()
        {
            // Must run first, because the label and button properties used below stay null until
            // the loaded markup assigns them.
            XamlReader.Load(this);
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac64)
                BackgroundColor = Colors.White;

            TrialMessage.TextColor = Colors.Red;
            // Keeps the markup's font family and size and only switches the style to bold.
            DaysLeft.Font = new Font(DaysLeft.Font.FamilyName, DaysLeft.Font.Size, FontStyle.Bold, FontDecoration.None);

            BtnContinue.Text = Texte.Renew_Now;
            BtnContinue.Font = new Font(BtnContinue.Font.FamilyName, BtnContinue.Font.Size, FontStyle.Bold, FontDecoration.None);

            BtnNoThanks.Text = Texte.Enter_Licence;

            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac64)
                BackgroundColor = Colors.White;
        }


        /// <summary>
        /// True picks the subscription message pair and false picks the on-premise pair; visibility
        /// and buttons are left unchanged.
        /// </summary>
        public void ToggleIsSubscription(bool isSubscription)
        {
            if (isSubscription)
            {
                this.TrialMessage.Text = Texte.Expired_Subscription;
                this.DaysLeft.Text = Texte.Expired_Renew_Subscription;
            }
            else
            {
                this.TrialMessage.Text = Texte.Expired_OnPremise;
                this.DaysLeft.Text = Texte.Expired_Renew_OnPremise;
            }
        }

        void BtnContinue_Click(object sender, EventArgs e)
        {
            OnContinue?.Invoke(this, EventArgs.Empty);
        }

        void BtnNoThanks_Click(object sender, EventArgs e)
        {
            OnEnterLicence?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoke blocks the caller until the UI thread has applied the change, so the control is
        /// already shown or hidden when this returns.
        /// </summary>
        public void SetVisibility(bool visible)
        {
            Application.Instance.Invoke(() =>
            {
                Visible = visible;
                if (visible)
                    RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
