/*
 * Message carrying a list of CompareTestModel entries in a settable property.
 */
using RalmeNex.Models;
using System.Collections.Generic;

namespace RalmeNex.MessageBus.Messages
{
    public class RecentCompareTestsAvailable
    {
        public IList<CompareTestModel> RecentCompareTests { get; set; }
    }
}
