/*
 * Message locating a control by View, SubView and Control strings and naming the Property wanted.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class RemoteControlPropertyRequested
    {
        public string View { get; set; }

        public string SubView { get; set; }

        public string Property { get; set; }

        public string Control { get; set; }
    }
}
