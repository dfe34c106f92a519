/*
 * Maps a JSON object keyed by Android version strings onto string properties through Newtonsoft
 * JsonProperty names, since keys such as "2.1" cannot be C# identifiers.
 */
using Newtonsoft.Json;

namespace RalmeNex.Reporting.Data.DataClasses.BrowserClasses
{
    public class Android
    {

        [JsonProperty("2.1")]
        public string Version21 { get; set; }

        [JsonProperty("2.2")]
        public string Version22 { get; set; }

        [JsonProperty("2.3")]
        public string Version23 { get; set; }

        [JsonProperty("3")]
        public string Version3 { get; set; }

        [JsonProperty("4")]
        public string Version4 { get; set; }

        [JsonProperty("4.1")]
        public string Version41 { get; set; }

        /// <summary>
        /// One key covers a range, so "4.2-4.3" must appear in the JSON exactly as written, hyphen
        /// included.
        /// </summary>
        [JsonProperty("4.2-4.3")]
        public string Version42And43 { get; set; }

        [JsonProperty("4.4")]
        public string Version44 { get; set; }

        [JsonProperty("4.4.3-4.4.4")]
        public string Version443And444 { get; set; }

        [JsonProperty("37")]
        public string Version37 { get; set; }
    }
}
