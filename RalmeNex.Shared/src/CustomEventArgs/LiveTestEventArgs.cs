/*
 * Event data for one live test: the URL, a single browser string, an integer ID, width, height and
 * orientation.
 */
using System;


namespace RalmeNex.CustomEventArgs
{
    public class LiveTestEventArgs : EventArgs
    {
        public string URL { get; set; }

        public string Browser { get; set; }
        public int ID { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Orientation { get; set; }
    }
}
