/*
 * Carries the target URL and browser ids for an analytics run, plus whether it came from the
 * command line and an optional output file path.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace RalmeNex.Models
{
    [XmlType]
    public class AnalyticsTestModel
    {
        [XmlElement(Order = 1)]
        public String Url { get; set; }

        [XmlElement(Order = 2)]
        public String[] Browsers { get; set; }
        
        public bool FromCommandLine { get; set; }

        public String SaveToFile { get; set; }
    }
}
