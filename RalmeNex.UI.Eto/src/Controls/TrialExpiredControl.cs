/*
 * Shows the trial-expired screen with fixed red, bold expiry text and two actions whose handlers
 * raise OnBuy and OnEnterLicence for the listener behind ITrialExpiredView. SetVisibility applies
 * Visible synchronously on the UI thread and raises RequestVisiblity only when showing.
 */
using System;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using RalmeNex.UI.Eto.Helper;

namespace RalmeNex.UI.Eto.Controls
{
    public class TrialExpiredControl : BaseScrollable, ITrialExpiredView
    {
        public Label DaysLeft { get; set; }
        public Button BtnLicense { get; set; }
        public Button BtnBuy { get; set; }

        public event EventHandler OnBuy;
        public event EventHandler RequestVisiblity;
        public event EventHandler OnEnterLicence;


        public TrialExpiredControl()
        {
            // Must precede the setup below, which dereferences the controls the loaded markup
            // assigns.
            XamlReader.Load(this);
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac64)
                BackgroundColor = Colors.White;

            DaysLeft.Text = Texte.Trial_Expired;
            DaysLeft.TextColor = Colors.Red;
            // Keeps the markup's family and size and only makes the expiry text bold.
            DaysLeft.Font = new Font(DaysLeft.Font.FamilyName, DaysLeft.Font.Size, FontStyle.Bold, FontDecoration.None);

            BtnLicense.Text = Texte.Enter_Licence;

            BtnBuy.Text = Texte.Buy_Now;
            BtnBuy.Font = new Font(BtnBuy.Font.FamilyName, BtnBuy.Font.Size, FontStyle.Bold, FontDecoration.None);
        }

        void BtnBuy_Click(object sender, EventArgs e)
        {
            OnBuy?.Invoke(this, EventArgs.Empty);
        }

        void BtnLicense_Click(object sender, EventArgs e)
        {
            OnEnterLicence?.Invoke(this, EventArgs.Empty);
        }

        public void SetVisibility(bool visible)
        {
            // Invoke waits for the UI thread, so a caller on another thread blocks until the
            // change and any RequestVisiblity handlers finish.
            Application.Instance.Invoke(() =>
            {
                Visible = visible;
                if (visible)
                    RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
