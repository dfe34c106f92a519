/*
 * Binds JSON keys "12" and "13" to string properties via JsonProperty names.
 */
using Newtonsoft.Json;

namespace RalmeNex.Reporting.Data.DataClasses.BrowserClasses
{
    public class Edge
    {

        [JsonProperty("12")]
        public string Version12 { get; set; }

        [JsonProperty("13")]
        public string Version13 { get; set; }
    }
}
