/*
 * Stores title, description, spec and notes as strings beside a Link list and a Stats object.
 */
using System.Collections.Generic;

namespace RalmeNex.Reporting.Data.DataClasses.ElementClasses
{
    public class CSSTextshadow
    {

        public string title { get; set; }
        public string description { get; set; }
        public string spec { get; set; }
        public List<Link> links { get; set; }
        public Stats stats { get; set; }
        public string notes { get; set; }

        /// <summary>
        /// Empty constructor; nothing is initialized, so each property starts null.
        /// </summary>
        public CSSTextshadow()
        {
        }

    }
}
