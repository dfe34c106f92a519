/*
 * Message payload with a status text and close and running flags.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class SeleniumGridStatusChanged
    {
        public string Status { get; set; }
        public bool CanClose { get; set; }
        public bool IsRunning { get; set; }
    }
}
