/*
 * Panel, loaded from XAML, that shows a background process's progress and raises
 * ForegroundRequested when the mouse is released over it. SetStatus and SetVisibility move their
 * UI changes onto the UI thread.
 */
using System;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;
using Eto.Forms;
using RalmeNex.Resources;

namespace RalmeNex.UI.Eto.Controls
{
    public class BackgroundProcessControl : BasePanel, IBackgroundProcessView
    {
        public Label Status { get; set; }

        public event EventHandler ForegroundRequested;

        public BackgroundProcessControl()
        {
            global::Eto.Serialization.Xaml.XamlReader.Load(this);

            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac)
                BackgroundColor = global::Eto.Drawing.Colors.White;

            // Starts hidden, so only SetVisibility(true) shows it.
            Visible = false;
        }

        private void BackgroundProcessControl_MouseUp(object sender, MouseEventArgs e)
        {
            ForegroundRequested?.Invoke(this, EventArgs.Empty);
        }

        public void SetStatus(string message, int percent) => Application.Instance.Invoke(() =>
        {
            // Invoke blocks the caller until the label is updated; message "Copying" with percent
            // 40 reads "Copying (40%)".
            Status.Text = message + " (" + percent + "%)";
        });

        public void SetVisibility(bool visible) => Application.Instance.AsyncInvoke(() =>
        {
            Visible = visible;
        });
    }
}
