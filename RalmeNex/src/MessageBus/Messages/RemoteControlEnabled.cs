/*
 * Message whose only content is a single Url string.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class RemoteControlEnabled
    {
        public string Url { get; set; }
    }
}
