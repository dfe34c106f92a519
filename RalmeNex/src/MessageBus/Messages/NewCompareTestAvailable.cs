/*
 * Message carrying one CompareTestModel in a settable property.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class NewCompareTestAvailable
    {
        public CompareTestModel CompareTestModel { get; set; }
    }
}
