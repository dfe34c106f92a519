/*
 * Message type with no data; only its type carries meaning.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class ScreenRecordingStopRequested
    {
    }
}
