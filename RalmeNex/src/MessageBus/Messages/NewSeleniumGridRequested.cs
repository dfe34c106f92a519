/*
 * Message payload with selenium settings and a remote control URL.
 */
using RalmeNex.Shared.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class NewSeleniumGridRequested
    {
        public SeleniumSettings SeleniumSettings { get; set; }
        public string RemoteControlUrl { get; set; }
    }
}
