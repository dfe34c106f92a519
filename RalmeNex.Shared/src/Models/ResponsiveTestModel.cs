/*
 * Describes a responsive test: the URL, the browser and resolution pairs to capture, an output
 * path, and whether the run was started from the command line.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using RalmeNex.Shared.Models;

namespace RalmeNex.Models
{
    [XmlType]
    public class ResponsiveTestModel
    {
        [XmlElement(Order = 1)]
        public String Url { get; set; }

        [XmlElement(Order = 2)]
        public ResponsiveTestBrowser[] Browsers { get; set; }

        public String SavePath { get; set; }

        public Boolean FromCommandLine { get; set; }
    }
}
