/*
 * Message locating a control by View and Control, with a Value and an Identifier string.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class RemoteControlSelectRequested
    {
        public string View { get; set; }
        public string Control { get; set; }

        public string Value { get; set; }

        public string Identifier { get; set; }
    }
}
