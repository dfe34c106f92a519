/*
 * Message payload with a percent value and current and total megabytes.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class SeleniumGridProgressChanged
    {
        public int Percent { get; set; }
        public int CurrentMB { get; set; }
        public int TotalMB { get; set; }
    }
}
