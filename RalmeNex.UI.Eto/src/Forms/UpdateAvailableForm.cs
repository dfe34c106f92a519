/*
 * Window that announces a newer version, shows its release notes in a web view and raises
 * OnInstall when the user picks Install. Cancel only hides it. ShowUpdate shows the window, then
 * fills in the version and loads the notes. On Shown, the window is centred on the screen it
 * opened on.
 */
using System;

namespace RalmeNex.UI.Eto.Forms
{
    using global::Eto.Forms;
    using global::Eto.Serialization.Xaml;
    using global::Eto.Drawing;
    using RalmeNex.Resources;
    using RalmeNex.Views;

    public class UpdateAvailableForm : BaseForm, IUpdateAvailableView
    {
        public Label NewVersionAvailable { get; set; }
        public Label NewVersion { get; set; }
        public Label WhatIsNew { get; set; }
        public Button BtnInstall { get; set; }
        public Button BtnCancel { get; set; }
        public WebView ReleaseNotes { get; set; }
        
        public UpdateAvailableForm()
            : base()
        {
            XamlReader.Load(this);

            this.Title = Texte.CheckForUpdates;
            this.NewVersionAvailable.Text = Texte.NewVersionAvailable;
            this.NewVersion.Font = new Font(NewVersion.Font.Family, NewVersion.Font.Size, FontStyle.Bold, FontDecoration.None);
            this.BtnInstall.Text = Texte.Install;
            this.BtnInstall.Font = new Font(this.BtnInstall.Font.Family, this.BtnInstall.Font.Size, FontStyle.Bold, FontDecoration.None);
            this.BtnCancel.Text = Texte.Cancel;
            this.WhatIsNew.Text = Texte.WhatIsNew;
        }

        public event EventHandler OnInstall;
               
        private void BtnInstall_Click(object sender, EventArgs e)
        {
            if (OnInstall != null)
                OnInstall(this, EventArgs.Empty);
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Cancel hides the window without raising any event.
            this.Visible = false;
        }

        private void Form_Shown(object sender, EventArgs e)
        {
            var myScreen = Screen.FromPoint(this.Location);
            // Example: a working area centred at (960, 540) and a 400 x 300 window give the
            // top-left point (760, 390).
            this.Location = new Point(Convert.ToInt32(myScreen.WorkingArea.Center.X - this.Width / 2), Convert.ToInt32(myScreen.WorkingArea.Center.Y - this.Height / 2));
        }

        public void ShowUpdate(string latestVersion)
        {
            this.Show();
            NewVersion.Text = latestVersion;
            // The notes page is reloaded each time an update is shown.
            ReleaseNotes.Url = new Uri("https://vendor.example/support/releasenotes/");
        }

        public new void Hide()
        {
            // Unlike Cancel, Hide closes the window.
            Close();
        }
    }
}
