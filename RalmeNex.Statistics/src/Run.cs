/*
 * One program session: its start and end times and its tracked events.
 */
using System;
using System.Collections.Generic;

namespace RalmeNex.Statistics
{
    public class Run
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public List<UsageEvent> UsageEvent { get; set; }
    }
}
