/*
 * Message class with no fields, so only its type carries information.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class ScreenshotTestLoadingFinished
    {
         public ScreenshotTestLoadingFinished() {  } 
    }
}
