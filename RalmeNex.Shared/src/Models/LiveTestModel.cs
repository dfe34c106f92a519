/*
 * Describes one live test: the URL, the browser id, and the viewport width, height and orientation
 * as strings, plus runtime fields for status and progress counters. The constructor sets ID to -1
 * instead of the int default of 0.
 */
using RalmeNex.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace RalmeNex.Models
{
    [XmlType]
    public class LiveTestModel
    {
        [XmlElement(Order = 1)]
        public String Url { get; set; }

        [XmlElement(Order = 2)]
        public String Browser { get; set; }

        [XmlElement(Order = 3)]
        public String Width { get; set; }

        public int ID { get; set; }

        [XmlElement(Order = 4)]
        public String Height { get; set; }

        [XmlElement(Order = 5)]
        public String Orientation { get; set; }

        public BrowserStatus Status { get; set; }
        public int ProgressPercent { get; set; }
        public int ProgressTotal { get; set; }
        public int ProgressCurrent { get; set; }

        public LiveTestModel()
        {
            this.ID = -1;
        }
    }
}
