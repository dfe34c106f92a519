/*
 * Message carrying one LiveTestModel in a settable property.
 */
using RalmeNex.Models;

namespace RalmeNex.MessageBus.Messages
{
    public class NewLiveTestAvailable
    {
        public LiveTestModel LiveTestModel { get; set; }
    }
}
