using RalmeNex.CustomEventArgs;
using System;


namespace RalmeNex.Views
{
    /// <summary>
    /// Help panel that offers video links and optional screen recording.
    /// </summary>
    public interface IExplainView : IView
    {
        /// <summary>
        /// Sets the headline of the text
        /// </summary>
        String Headline { set; }

        /// <summary>
        /// Sets the actual text
        /// </summary>
        String ContentText { set; }

        /// <summary>
        /// Sets the icon
        /// </summary>
        String IconFilename { set; }

        /// <summary>
        /// Sets the information for the video link
        /// </summary>
        /// <param name="title">Title of the link</param>
        /// <param name="link">URL</param>
        void SetVideo1Link(string title, string link);

        /// <summary>
        /// Sets the information for the video link
        /// </summary>
        /// <param name="title">Title of the link</param>
        /// <param name="link">URL</param>
        void SetVideo2Link(string title, string link);

        /// <summary>
        /// Toggles the availability of the screen recording
        /// </summary>
        /// <param name="available">false to disable, true to enable screen recording</param>
        void ScreenRecordingAvailable(bool available);

        /// <summary>
        /// Occurs when the user starts the recording
        /// </summary>
        event EventHandler<ScreenRecordingEventArgs> StartRecording;

        /// <summary>
        /// Occurs when the user stops the recording
        /// </summary>
        event EventHandler StopRecording;
    }
}
