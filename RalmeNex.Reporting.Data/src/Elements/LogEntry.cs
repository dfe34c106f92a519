/*
 * One log message together with its timestamp and level.
 */
using System;

namespace RalmeNex.Reporting.Data.Elements {
    public class LogEntry {
        public DateTime Timestamp { get; set; }
        public LogLevel Level { get; set; }
        public string Message { get; set; }
    }
}
