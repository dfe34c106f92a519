/*
 * Displays the progress of a setup step. SetStatus pushes a message and a percentage into the
 * status label and progress bar on the UI thread, and the RunInBackground button raises
 * RunInBackgroundRequested. SetVisibility shows or hides the control and raises RequestVisiblity
 * when showing it.
 */
using System;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;

namespace RalmeNex.UI.Eto.Controls
{
    public class VMControl : BaseScrollable, IVMView
    {
        public event EventHandler RequestVisiblity;
        public event EventHandler RunInBackgroundRequested;
        public Label Headline {get;set;}
        public Label Description {get;set;}
        public Label Status{get;set;}
        public ProgressBar ProgressBar{get;set;}
        public Button RunInBackground {get;set;}

        public VMControl()
        {
            XamlReader.Load(this);
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac64)
                BackgroundColor = Colors.White;

            // Headline becomes two points larger than its markup size and bold; Status below gets
            // one point more, also bold.
            var font = new Font(Headline.Font.Family, Headline.Font.Size + 2, FontStyle.Bold, FontDecoration.None);
            Headline.Font= font;

            Headline.Text=Texte.FinalSystemSetup;
            Description.Text= Texte.SystemSetupDescription;
            Status.Font = new Font(Status.Font.Family, Status.Font.Size + 1, FontStyle.Bold, FontDecoration.None);

            RunInBackground.Text=Texte.RunInBackground;
            // With a maximum of 100, the percent passed to SetStatus maps straight onto the bar:
            // 45 fills 45 of 100 units.
            ProgressBar.MaxValue=100;
        }

        #region Public Interface

        public void SetVisibility(bool visible)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                Visible = visible;
                if (visible)
                    RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }


        public void SetStatus(string message, int percent)
        {
            // Unlike SetVisibility, which queues with AsyncInvoke, this blocks the calling thread
            // until the label and bar are updated.
            Application.Instance.Invoke(() =>
            {
                Status.Text=message;
                ProgressBar.Value=percent;
            });
        }


        #endregion

        #region Controls Events
        void RunInBackground_Click(object sender, EventArgs args)
        {
            RunInBackgroundRequested?.Invoke(this, EventArgs.Empty);
        }


        #endregion
    }
}
