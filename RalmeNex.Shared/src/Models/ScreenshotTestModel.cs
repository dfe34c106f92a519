/*
 * Parameters for a screenshot run: the URL and browser ids, whether to capture the full page
 * height, a delay in milliseconds, and viewport height and width as strings. It also holds an
 * output path or file, whether the run came from the command line, and a tolerance value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace RalmeNex.Models
{
    [XmlType]
    public class ScreenshotTestModel
    {
        [XmlElement(Order = 1)]
        public String Url { get; set; }

        [XmlElement(Order = 2)]
        public String[] Browsers { get; set; }
        
        [XmlElement(Order = 3)]
        public Boolean FullPageHeight { get; set; }

        [XmlElement(Order = 4)]
        public Int32 DelayMS { get; set; }

        [XmlElement(Order = 5)]
        public String Height { get; set; }

        [XmlElement(Order = 6)]
        public String Width { get; set; }
        
        public String SavePath { get; set; }

        public String SaveToFile { get; set; }

        public Boolean FromCommandLine { get; set; }


        public Int32 Tolerance { get; set; }
    }
}
