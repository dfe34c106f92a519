/*
 * Message carrying a list of LiveTestModel entries in a settable property.
 */
using RalmeNex.Models;
using System.Collections.Generic;

namespace RalmeNex.MessageBus.Messages
{
    public class RecentLiveTestsAvailable
    {
        public IList<LiveTestModel> RecentLiveTests { get; set; }
    }
}
