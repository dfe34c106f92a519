/*
 * Message carrying one History model in a settable property.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class HistoryAvailable
    {
        public History History { get; set; }
    }
}
