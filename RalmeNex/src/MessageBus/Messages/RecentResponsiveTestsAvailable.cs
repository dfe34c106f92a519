/*
 * Message payload holding a list of recent responsive test models.
 */
using RalmeNex.Models;
using System.Collections.Generic;

namespace RalmeNex.MessageBus.Messages
{
    public class RecentResponsiveTestsAvailable
    {
        public IList<ResponsiveTestModel> RecentResponsiveTests { get; set; }
    }
}
