/*
 * Message payload carrying the name of one event to track.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class MixpanelTrackEvent
    {
        public string Event { get; set; }
    }
}
