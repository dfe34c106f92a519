/*
 * Plain data holder for a SOAP request's endpoint, XML body and action.
 */
namespace RalmeNex.VirtualBox.Messages
{
    public class SoapMessage
    {
        public string Uri { get; set; }
        public string ContentXml { get; set; }
        public string SoapAction { get; set; }
    }
}
