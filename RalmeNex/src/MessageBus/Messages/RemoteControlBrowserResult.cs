/*
 * Message pairing a result string with a user agent string.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class RemoteControlBrowserResult
    {
        public string Result { get; set; }

        public string UserAgent { get; set; }
    }
}
