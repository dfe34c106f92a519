/*
 * Event data for a screenshot test: the URL, the list of browser configurations, width and height,
 * whether to capture the full page, and a delay in milliseconds before capture.
 */
using RalmeNex.Devices;
using System;
using System.Collections.Generic;

namespace RalmeNex.CustomEventArgs
{
    public class ScreenshotTestEventArgs : EventArgs
    {
        public string URL { get; set; }

        public IList<BrowserConfiguration> Browser { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool FullPageScreenshot { get; set; }
        public int DelayMS { get; set; }
    }
}
