/*
 * Pairs a browser id with a resolution and a display name for a responsive test.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace RalmeNex.Shared.Models
{
    [XmlType]
    public class ResponsiveTestBrowser
    {
        [XmlElement(Order = 1)]
        public String Browser { get; set; }

        [XmlElement(Order = 2)]
        public string Resolution { get; set; }
        
        [XmlElement(Order = 3)]
        public string Name { get; set; }

        /// <summary>
        /// Two entries are equal when Browser and Resolution match exactly; Name is ignored, so
        /// entries that differ only in display name count as equal. The argument is cast directly,
        /// so it must be a ResponsiveTestBrowser.
        /// </summary>
        public override bool Equals(object obj)
        {
            ResponsiveTestBrowser other = (ResponsiveTestBrowser)obj;
            if (other.Browser.Equals(this.Browser) && other.Resolution.Equals(this.Resolution))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
