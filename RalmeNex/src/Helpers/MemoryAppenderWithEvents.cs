/*
 * Stores log4net events in memory and raises Updated after each one is appended.
 */
using log4net.Appender;
using log4net.Core;
using System;

namespace RalmeNex.Helpers
{
    public class MemoryAppenderWithEvents : MemoryAppender
    {
        public event EventHandler Updated;

        protected override void Append(LoggingEvent loggingEvent)
        {
            base.Append(loggingEvent);

            // Fired after base.Append, so handlers already see the new event.
            Updated?.Invoke(this, new EventArgs());
        }
    }
}
