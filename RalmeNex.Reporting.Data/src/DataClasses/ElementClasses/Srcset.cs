/*
 * One feature record: four strings, a list of Link items and a Stats value, each null until
 * assigned.
 */
using System.Collections.Generic;

namespace RalmeNex.Reporting.Data.DataClasses.ElementClasses
{
    public class Srcset
    {
        public string title { get; set; }
        public string description { get; set; }
        public string spec { get; set; }
        public List<Link> links { get; set; }
        public Stats stats { get; set; }
        public string notes { get; set; }
    }
}
