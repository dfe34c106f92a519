/*
 * XML-serializable settings for a Selenium hub or node, covering the hub address, host, port,
 * timeouts, session limits and browser list. XmlSerializer writes elements in ascending Order.
 * NewSessionTimeoutValue has Order 19, so it is written last, after MaxInstances.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RalmeNex.Shared.Models
{
    [XmlType]
    public class SeleniumSettings
    {
        [XmlElement(Order = 1)]
        public bool IsHub { get; set; }
        [XmlElement(Order = 2)]
        public string ConnectToHubAt { get; set; }
        [XmlElement(Order = 3)]
        public string HostValue { get; set; }
        [XmlElement(Order = 4)]
        public int PortValue { get; set; }
        [XmlElement(Order = 5)]
        public int BrowserTimeoutValue { get; set; }
        [XmlElement(Order = 6)]
        public int CleanUPCycleValue { get; set; }
        [XmlElement(Order = 7)]
        public string LogValue { get; set; }
        [XmlElement(Order = 8)]
        public int MaxSessionsValue { get; set; }
        [XmlElement(Order = 19)]
        public int NewSessionTimeoutValue { get; set; }
        [XmlElement(Order = 10)]
        public int SessionTimeoutValue { get; set; }
        /// <summary>
        /// Each entry is written as a repeated Browsers element, with no wrapper element.
        /// </summary>
        [XmlElement(Order = 11)]
        public List<string> Browsers { get; set; }
        [XmlElement(Order = 12)]
        public int MaxInstances { get; set; }
    }
}
