/*
 * Message payload carrying a single Available flag.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class VMStatusChanged
    {
        public bool Available { get; set; }
    }
}
