/*
 * Message carrying one ScreenshotTestModel in a settable property.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class NewScreenshotTestAvailable
    {
        public ScreenshotTestModel ScreenshotTestModel { get; set; }
    }
}
