/*
 * Message payload with a status text, a percent value and a done flag.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class BackgroundProcessStatus
    {
        public string Status { get; set; }
        public int Percent { get; set; }
        public bool Done { get; set; }
    }
}
