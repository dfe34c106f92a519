/*
 * Message with no fields; its type alone is the request.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class StartSeleniumRequested
    {
        public StartSeleniumRequested()
        {
        }
    }
}
