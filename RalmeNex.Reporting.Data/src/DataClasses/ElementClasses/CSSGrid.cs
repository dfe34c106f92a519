/*
 * Feature entry from the css-grid key: descriptive text, reference links and support stats.
 */
using System.Collections.Generic;

namespace RalmeNex.Reporting.Data.DataClasses.ElementClasses {
    public class CSSGrid {
        public string title { get; set; }
        public string description { get; set; }
        public string spec { get; set; }
        public List<Link> links { get; set; }
        /// <summary>
        /// Null if the stats key is absent.
        /// </summary>
        public Stats stats { get; set; }
        public string notes { get; set; }
    }
}
