/*
 * Message payload carrying a single IsBackground flag.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class BackgroundProcessToggle
    {
        public bool IsBackground { get; set; }
    }
}
