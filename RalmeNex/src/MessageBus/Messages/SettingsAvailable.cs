/*
 * Message carrying settings: proxy mode, address, port, credentials and script, a resolution list,
 * communication and update flags, a browser path, and a VM proxy flag.
 */
using System.Collections.Generic;

namespace RalmeNex.MessageBus.Messages
{
    public class SettingsAvailable
    {
        public bool ManualProxy { get; set; }

        public string ProxyAddress { get; set; }

        public int ProxyPort { get; set; }

        public string ProxyUsername { get; set; }

        public string ProxyPassword { get; set; }

        public List<string> Resolutions { get; set; }

        public bool DisableCommunication { get; set; }

        public bool AutomaticUpdated { get; set; }

        public string BrowserPath { get; set; }

        public string ProxyScript { get; set; }

        public bool UseVMProxy { get; set; }
    }
}
