/*
 * One user-defined device. BrowserConfiguration's createBrowserConfigurations turns each one into
 * a mobile entry keyed by its upper-cased Name, using Width, Height, PixelRatio and UserAgent.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace RalmeNex.Shared.Models
{
    [XmlType]
    public class CustomDevice
    {
        [XmlElement(Order = 0)]
        public string Name { get; set; }
        [XmlElement(Order = 1)]
        public int Width { get; set; }
        [XmlElement(Order = 2)]
        public int Height { get; set; }
        [XmlElement(Order = 3)]
        public double PixelRatio { get; set; }
        [XmlElement(Order = 4)]
        public string UserAgent { get; set; }
    }
}
