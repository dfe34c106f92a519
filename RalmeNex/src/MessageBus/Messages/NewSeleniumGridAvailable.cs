/*
 * Message with no fields; receiving the type is the whole signal.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class NewSeleniumGridAvailable
    {
        public NewSeleniumGridAvailable()
        {
        }
    }
}
