/*
 * Message carrying browser configurations in a dictionary keyed by string.
 */
using RalmeNex.Devices;
using System.Collections.Generic;

namespace RalmeNex.MessageBus.Messages
{
    public class BrowserConfigurationsAvailable
    {
        public IDictionary<string, BrowserConfiguration> BrowserConfigurations { get; set; }
    }
}
