/*
 * Event data for a resolution change: height, width, a fullscreen flag and an integer ID.
 */
using System;


namespace RalmeNex.CustomEventArgs
{
    public class ResolutionChangedEventArgs : EventArgs
    {
        public int Height { get; set; }
        public int Width { get; set; }
        public bool IsFullscreen { get; set; }
        public int ID { get; set; }
    }
}
