/*
 * Message with an error's title and text plus a CloseAfter flag.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class ErrorMessageRequested
    {
        public string ErrorText { get; set; }

        public string ErrorTitle { get; set; }

        public bool CloseAfter { get; set; }
    }
}
