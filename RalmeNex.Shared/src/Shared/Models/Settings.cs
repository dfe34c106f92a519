/*
 * Application settings kept as public fields for XmlSerializer. The serializer creates the object
 * before setting the elements it finds, so field initializers act as defaults for any missing
 * element. Elements are written in ascending Order, and values 14 to 20 are unused.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RalmeNex.Shared.Models
{
    [XmlType]
    public class Settings
    {
        [XmlElement(Order = 1)]
        public string proxyAddress = string.Empty;
        /// <summary>
        /// Defaults to 80 when absent.
        /// </summary>
        [XmlElement(Order = 2)]
        public int proxyPort = 80;
        [XmlElement(Order = 3)]
        public string proxyUsername = string.Empty;
        [XmlElement(Order = 4)]
        public string proxyPassword = string.Empty;
        [XmlElement(Order = 5)]
        public bool manualProxyConfiguration = false; // Applies manual proxy configuration values, if true
        [XmlElement(Order = 6)]
        public bool hideUpdateReminder = false;       // Disables update reminder at start, if true
        [XmlElement(Order = 7)]
        public bool disableCommunication = false;
        /// <summary>
        /// Each resolution is written as a repeated resolutions element.
        /// </summary>
        [XmlElement(Order = 8)]
        public List<string> resolutions = new List<string>();
        /// <summary>
        /// XmlSerializer omits a value equal to DefaultValue, so true is never written. When the
        /// element is absent on load, the initializer restores true.
        /// </summary>
        [XmlElement(Order = 9)]
        [System.ComponentModel.DefaultValue(true)]
        public bool automaticUpdateCheck = true;            // Check for update at start of the tool, if true
        [XmlElement(Order = 10)]
        public int windowPosition_Left = 0;
        [XmlElement(Order = 11)]
        public int windowPosition_Top = 0;
        [XmlElement(Order = 12)]
        public int windowSize_Width = 1280;
        [XmlElement(Order = 13)]
        public int windowSize_Height = 768;
        [XmlElement(Order = 21)]
        public bool downloadNotificationShown = false;
        /// <summary>
        /// These fields have no initializer, so an absent element leaves them null or false.
        /// </summary>
        [XmlElement(Order = 22)]
        public string browsersPath;
        [XmlElement(Order = 23)]
        public bool useVMProxy;
        [XmlElement(Order = 24)]
        public string proxyScript;
    }
}
