/*
 * Message with no fields; the type itself is the request.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class LicenseUpdateRequested
    {
        public LicenseUpdateRequested()
        {
        }
    }
}
