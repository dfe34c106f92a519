/*
 * Message with no fields; its type alone is the request.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class TestRecordRequested
    {
        public TestRecordRequested()
        {

        }
    }
     
}
