/*
 * Binds JSON keys "7" and "10" to string properties; missing keys leave null.
 */
using Newtonsoft.Json;

namespace RalmeNex.Reporting.Data.DataClasses.BrowserClasses
{
    public class BlackBerry
    {
        [JsonProperty("7")]
        public string Version7 { get; set; }

        [JsonProperty("10")]
        public string Version10 { get; set; }
    }
}
