/*
 * Modal error-report dialog that asks the user what they were doing and for an e-mail address. It
 * hands the Send and details actions to subscribers through events. Its text getters and
 * ShowAsDialog marshal onto the UI thread, so a handler running on another thread can show the
 * dialog and read the answers.
 */
namespace RalmeNex.UI.Eto.Forms
{
    using global::Eto.Forms;
    using global::Eto.Serialization.Xaml;

    using RalmeNex.Resources;
    using RalmeNex.Views;
    using System;

    public class UnhandeledExceptionForm: BaseDialog, IUnhandeledExceptionView
    {
        public TextArea txtWhatDoing { get; set; }
        public TextBox txtEmail { get; set; }
        public Button btnSend { get; set; }
        public Button btnDont { get; set; }
        public Label label1 { get; set; }
        public Label label2 { get; set; }
        public Label label3 { get; set; }
        public LinkButton lblReportDetails { get; set; }
        public Label label5 { get; set; }
        public Label label6 { get; set; }

        /// <summary>
        /// Invoke runs the read on the UI thread and returns its value, so these getters work from
        /// any thread.
        /// </summary>
        public string WhatAreYouDoing { get { return Application.Instance.Invoke<string>(delegate { return this.txtWhatDoing.Text; }); } }
        public string EMail { get { return Application.Instance.Invoke<string>(delegate { return this.txtEmail.Text; }); } }

        public event EventHandler<EventArgs> OnShowDetails;
        public event EventHandler<EventArgs> OnSendEMailManually;

        public UnhandeledExceptionForm()
        {
            XamlReader.Load(this);

            this.Title = Texte.Error_encountered;            
            this.label1.Font = new global::Eto.Drawing.Font(label1.Font.Family, label1.Font.Size, global::Eto.Drawing.FontStyle.Bold, global::Eto.Drawing.FontDecoration.None);

            this.label1.Text = Texte.Has_encountered_error;
            this.label2.Text = Texte.Please_tell_us;
            this.label3.Text = Texte.Created_Error_Report;
            this.lblReportDetails.Text = Texte.See_Details;
            this.label5.Text = Texte.What_were_you_doing;
            this.label6.Text = Texte.Your_EMail;

            this.btnSend.Text = Texte.Send;
            this.btnDont.Text = Texte.Dont_Send;
        }

        public new void Hide()
        {
            // Hides by clearing Visible instead of calling Close.
            base.Visible = false;
        }

        /// <summary>
        /// Shown on the UI thread, also for an exception raised on a worker thread, which waits
        /// until the dialog is closed.
        /// </summary>
        public void ShowAsDialog()
        {
            Application.Instance.Invoke(() => ShowModal());
        }

        private void btnDont_Click(object sender, EventArgs e)
        {
            // Choosing not to send only closes the dialog, without raising any event.
            Close();
        }

        private void lblReportDetails_Click(object sender, EventArgs e)
        {
            // Raised only when someone has subscribed, and the dialog stays open.
            if (OnShowDetails != null)
                OnShowDetails(this, EventArgs.Empty);
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // The dialog is not closed here, so any subscriber decides what happens next.
            if (OnSendEMailManually != null)
                OnSendEMailManually(this, EventArgs.Empty);
        }

        public string GetPlatform()
        {
            // Returns the text form of the Eto platform this dialog runs on.
            return Platform.ToString();
        }
    }

    
}
