/*
 * Event data holding a URL and a list of browser configurations, both settable.
 */
using RalmeNex.Devices;
using System;
using System.Collections.Generic;

namespace RalmeNex.CustomEventArgs
{
    public class AnalyticsTestEventArgs : EventArgs
    {
        public string URL { get; set; }
        public IList<BrowserConfiguration> Browsers { get; set; }
    }
}
