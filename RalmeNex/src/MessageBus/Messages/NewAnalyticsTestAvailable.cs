/*
 * Message carrying one AnalyticsTestModel in a settable property.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class NewAnalyticsTestAvailable
    {
        public AnalyticsTestModel AnalyticsTestModel { get; set; }
    }
}
