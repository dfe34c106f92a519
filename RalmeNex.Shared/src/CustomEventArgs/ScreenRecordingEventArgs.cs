/*
 * Event data for starting a screen recording: the file name, width and height.
 */
using System;


namespace RalmeNex.CustomEventArgs
{
    public class ScreenRecordingEventArgs : EventArgs
    {
        public string Filename { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
