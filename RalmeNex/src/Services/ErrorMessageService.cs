/*
 * Shows requested error messages to the user unless remote control has been switched on. The text
 * of each request is kept in a static property either way. A request marked CloseAfter waits for
 * the user before asking the program to close.
 */
namespace RalmeNex.Services
{
    using RalmeNex.MessageBus;
    using RalmeNex.MessageBus.Messages;
    using RalmeNex.UI.Helper;

    /// <summary>
    /// This class is used to show messages to the user
    /// </summary>
    public class ErrorMessageService
    {
        public static string LastMessage { get; set; }

        /// <summary>
        /// Set once a RemoteControlEnabled message arrives and never reset, so from then on no
        /// message boxes appear.
        /// </summary>
        private bool remoteControlEnabled = false;

        public ErrorMessageService()
        {
            Bus<ErrorMessageRequested>.Instance.MessageRecieved += ErrorMessageRequested;
            Bus<RemoteControlEnabled>.Instance.MessageRecieved += RemoteControlEnabled;
        }

        private void RemoteControlEnabled(object sender, BusEventArgs<RemoteControlEnabled> e)
        {
            remoteControlEnabled = true;
        }

        private void ErrorMessageRequested(object sender, BusEventArgs<ErrorMessageRequested> e)
        {
            // Stored before the remote check, so it holds the latest text even when no box is
            // shown.
            LastMessage = e.Message.ErrorText;

            if (!remoteControlEnabled)
            {
                if (e.Message.CloseAfter)
                {
                    MessageBoxHelper.ShowBlockingInformationMessageBox(e.Message.ErrorText, e.Message.ErrorTitle);
                    // After messagebox call, shutdown program
                    Bus<RequestProgramClose>.Instance.SendMessage(this, new RequestProgramClose());
                }
                else
                    MessageBoxHelper.ShowInformationMessageBox(e.Message.ErrorText, e.Message.ErrorTitle);
            }
        }
    }
}
