/*
 * Stores history entries as a list of strings under one XML element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RalmeNex.Models
{
    [XmlType]
    public class History
    {
        [XmlElement(Order = 1)]
        public List<string> Items { get; set; }
    }
}
