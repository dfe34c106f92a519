/*
 * Message payload holding a list of custom device models.
 */
using System.Collections.Generic;

namespace RalmeNex.MessageBus.Messages
{
    public class CustomDevicesAvailable
    {
        public IList<Shared.Models.CustomDevice> CustomDevices { get; set; }
    }
}
