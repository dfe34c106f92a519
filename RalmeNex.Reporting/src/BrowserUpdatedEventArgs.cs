/*
 * Event data carrying a browser report, which only the constructor sets and handlers can read but
 * not replace.
 */
using RalmeNex.Reporting.Data.Elements;
using System;

namespace RalmeNex.Reporting
{
    public class BrowserUpdatedEventArgs : EventArgs
    {
        public BrowserReport Report { get; private set; }

        public BrowserUpdatedEventArgs(BrowserReport report)
        {
            Report = report;
        }
    }
}
