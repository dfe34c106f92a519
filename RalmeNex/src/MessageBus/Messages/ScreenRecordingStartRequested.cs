/*
 * Message payload with a file name and a width and height.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class ScreenRecordingStartRequested
    {
        public string Filename { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
