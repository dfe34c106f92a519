/*
 * Event data for restarting a compare test: the URL, several browser strings, width, height and
 * orientation.
 */
using System;

namespace RalmeNex.CustomEventArgs
{
    public class CompareTestEventArgs : EventArgs
    {
        public string URL { get; set; }

        public string[] Browser { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Orientation { get; set; }
    }
}
