/*
 * Property bag of the shared feature shape; links and stats are never created here, so they start
 * null.
 */
using System.Collections.Generic;

namespace RalmeNex.Reporting.Data.DataClasses.ElementClasses
{
    public class WillChange
    {
        public string title { get; set; }
        public string description { get; set; }
        public string spec { get; set; }
        public List<Link> links { get; set; }
        public Stats stats { get; set; }
        public string notes { get; set; }
    }
}
