/*
 * Describes a compare run: the URL, the browser ids to compare, a map from string keys to integer
 * ids, and the viewport width, height and orientation, all kept as strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace RalmeNex.Models
{
    [XmlType]
    public class CompareTestModel
    {
        [XmlElement(Order = 1)]
        public String Url { get; set; }

        [XmlElement(Order = 2)]
        public String[] Browsers { get; set; }
        public Dictionary<String, int> IDs { get; set; }
        
        [XmlElement(Order = 3)]
        public String Width { get; set; }

        [XmlElement(Order = 4)]
        public String Height { get; set; }

        [XmlElement(Order = 5)]
        public String Orientation { get; set; }
    }
}
