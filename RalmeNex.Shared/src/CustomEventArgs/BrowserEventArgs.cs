/*
 * Event data that pairs a browser configuration with a resolution string for browser selection
 * events.
 */
using RalmeNex.Devices;
using System;


namespace RalmeNex.CustomEventArgs
{
    public class BrowserEventArgs : EventArgs
    {
        public BrowserConfiguration Config { get; set; }
        public string Resolution { get; set; }
    }
}
