/*
 * Message carrying a result typed as object, so receivers must cast it.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class RemoteControlPropertyResult
    {
        public object Result { get; set; }
    }
}
