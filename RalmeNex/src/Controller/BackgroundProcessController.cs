/*
 * Keeps a background-progress view in step with two message-bus channels: status messages update
 * its text and percent and hide it once work is done, and toggle messages show it only when
 * backgrounding is requested while work is still running. The view's foreground request is sent as
 * a toggle with IsBackground false on the same channel this controller listens to.
 */
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Views;

namespace RalmeNex.Controller
{
    public class BackgroundProcessController : BaseController
    {
        private IBackgroundProcessView view;
        /// <summary>
        /// Starts true, so a toggle that arrives before any status message keeps the view hidden.
        /// </summary>
        private bool done = true;

        public BackgroundProcessController(IBackgroundProcessView view) : base(view)
        {
            this.view = view;

            Bus<BackgroundProcessStatus>.Instance.MessageRecieved += BackgroundProcessStatus;
            Bus<BackgroundProcessToggle>.Instance.MessageRecieved += BackgroundProcessToggle;
            view.ForegroundRequested += View_ForegroundRequested;
        }

        private void View_ForegroundRequested(object sender, System.EventArgs e)
        {
            Bus<BackgroundProcessToggle>.Instance.SendMessage(this, new BackgroundProcessToggle { IsBackground = false });
        }

        private void BackgroundProcessToggle(object sender, BusEventArgs<BackgroundProcessToggle> e)
        {
            view.SetVisibility(e.Message.IsBackground && !done);
        }

        private void BackgroundProcessStatus(object sender, BusEventArgs<BackgroundProcessStatus> e)
        {
            view.SetStatus(e.Message.Status, e.Message.Percent);
            done = e.Message.Done;
            if (e.Message.Done)
            {
                view.SetVisibility(false);
            }
        }
    }
}
