/*
 * Reads the JSON keys "39" and "45" into two string properties; absent keys stay null.
 */
using Newtonsoft.Json;

namespace RalmeNex.Reporting.Data.DataClasses.BrowserClasses
{
    public class AndroidChrome
    {

        [JsonProperty("39")]
        public string Version39 { get; set; }

        [JsonProperty("45")]
        public string Version45 { get; set; }
    }
}
