/*
 * Message payload holding a list of recent screenshot test models.
 */
using RalmeNex.Models;
using System.Collections.Generic;

namespace RalmeNex.MessageBus.Messages
{
    public class RecentScreenshotTestsAvailable
    {
        public IList<ScreenshotTestModel> RecentScreenshotTests { get; set; }
    }
}
