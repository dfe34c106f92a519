/*
 * Message with no fields; its type alone is the signal.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class TestSuiteSaved
    {
        public TestSuiteSaved()
        {
        }
    }
}
