/*
 * Entry filled from Data's autofocus key, which needs no attribute because the key and the
 * property name agree.
 */
using RalmeNex.Reporting.Data.DataClasses;
using System.Collections.Generic;

namespace RalmeNex.Reporting.Data.DataClasses.ElementClasses {
    public class Autofocus {
        public string title { get; set; }
        public string description { get; set; }
        public string spec { get; set; }
        /// <summary>
        /// Each element deserializes into a Link with a url and a title.
        /// </summary>
        public List<Link> links { get; set; }
        public Stats stats { get; set; }
        public string notes { get; set; }
    }
}
