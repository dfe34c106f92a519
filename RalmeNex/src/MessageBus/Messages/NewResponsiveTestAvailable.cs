/*
 * Message payload wrapping a single responsive test model.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class NewResponsiveTestAvailable
    {
        public ResponsiveTestModel ResponsiveTestModel { get; set; }
    }
}
