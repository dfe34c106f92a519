/*
 * Message whose only content is the Enabled boolean flag.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class RequestUIInactive
    {
        public bool Enabled { get; set; }
    }
}
