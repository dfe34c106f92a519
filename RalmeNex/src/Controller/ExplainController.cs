/*
 * Bridges the explain view and the screen-recording message channels: the view's start and stop
 * events are forwarded as bus requests, and a start request carries the file name and size. The
 * controller also listens on both channels, so any start request, from this view or another
 * sender, disables the view's recording option, and any stop request enables it again.
 */
using System;
using RalmeNex.CustomEventArgs;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;

namespace RalmeNex.Controller
{
    public class ExplainController : BaseController
    {
        private IExplainView view;

        public ExplainController(IExplainView view) : base(view)
        {
            this.view = view;

            Bus<ScreenRecordingStartRequested>.Instance.MessageRecieved += ScreenRecordingStartRequested;
            Bus<ScreenRecordingStopRequested>.Instance.MessageRecieved += ScreenRecordingStopRequested;
            view.StartRecording += View_StartRecording;
            view.StopRecording += View_StopRecording;
        }

        private void View_StopRecording(object sender, EventArgs e)
        {
            Bus<ScreenRecordingStopRequested>.Instance.SendMessage(this, new ScreenRecordingStopRequested());
        }

        private void View_StartRecording(object sender, ScreenRecordingEventArgs e)
        {
            Bus<ScreenRecordingStartRequested>.Instance.SendMessage(this, new ScreenRecordingStartRequested { Filename = e.Filename, Width = e.Width, Height = e.Height });
        }

        private void ScreenRecordingStopRequested(object sender, BusEventArgs<ScreenRecordingStopRequested> e)
        {
            // The option comes back as soon as a stop is requested, not when the recording has
            // actually ended.
            view.ScreenRecordingAvailable(true);
        }

        private void ScreenRecordingStartRequested(object sender, BusEventArgs<ScreenRecordingStartRequested> e)
        {
            view.ScreenRecordingAvailable(false);
        }
    }
}
