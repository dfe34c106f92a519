/*
 * Holds a feature entry of four strings, a Link list and a Stats object.
 */
using System.Collections.Generic;

namespace RalmeNex.Reporting.Data.DataClasses.ElementClasses
{
    public class CSSResize
    {

        public string title { get; set; }
        public string description { get; set; }
        public string spec { get; set; }
        public List<Link> links { get; set; }
        public Stats stats { get; set; }
        public string notes { get; set; }

        /// <summary>
        /// Empty constructor; links and stats stay null here.
        /// </summary>
        public CSSResize()
        {
        }

    }
}
