/*
 * Message payload holding a list of recent analytics test models.
 */
using RalmeNex.Models;
using System.Collections.Generic;

namespace RalmeNex.MessageBus.Messages
{
    public class RecentAnalyticsTestsAvailable
    {
        public IList<AnalyticsTestModel> RecentAnalyticsTests { get; set; }
    }
}
