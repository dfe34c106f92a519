namespace RalmeNex.MessageBus.Messages
{
    /// <summary>
    /// Message type with no data; only its type carries meaning.
    /// </summary>
    public class ScreenshotTestFinished
    {
    }
}
