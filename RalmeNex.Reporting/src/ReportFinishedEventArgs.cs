/*
 * Event data with a report whose public setter lets any code assign it after construction.
 */
using RalmeNex.Reporting.Data.Elements;
using System;

namespace RalmeNex.Reporting
{
    public class ReportFinishedEventArgs : EventArgs
    {
        public Report Report { get; set; }
    }
}
