/*
 * Event data holding a list of log entries; the constructor stores the list reference itself, not
 * a copy.
 */
using RalmeNex.Reporting.Data.Elements;
using System;
using System.Collections.Generic;

namespace RalmeNex.Reporting
{
    public class LogEntriesUpdatedEventArgs : EventArgs
    {
        public IList<LogEntry> LogEntries { get; private set; }

        public LogEntriesUpdatedEventArgs(IList<LogEntry> logEntries)
        {
            LogEntries = logEntries;   
        }
    }
}
