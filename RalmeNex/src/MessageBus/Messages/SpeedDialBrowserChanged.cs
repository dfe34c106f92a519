/*
 * Message carrying a list of speed-dial strings in a settable property.
 */
using System.Collections.Generic;

namespace RalmeNex.MessageBus.Messages
{
    public class SpeedDialBrowserChanged
    {
        public IList<string> SpeedDials { get; set; }
    }
}
