/*
 * Message locating a control by View and Control, with Input text.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class RemoteControlTypeRequested
    {
        public string View { get; set; }
        public string Control { get; set; }
        public string Input { get; set; }
    }
}
