/*
 * Message locating a control by View, SubView and Control strings.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class RemoteControlClickRequested
    {
        public string View { get; set; }

        public string SubView { get; set; }

        public string Control { get; set; }
    }
}
