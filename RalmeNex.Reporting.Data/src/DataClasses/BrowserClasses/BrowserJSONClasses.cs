/*
 * Holds per-browser version tables read from JSON with Newtonsoft.Json, one class per browser and
 * one string property per version key. The JSON keys are version numbers or ranges such as
 * "4.0-4.1", which are not valid C# identifiers, so each property carries a JsonProperty attribute
 * naming its exact key. Under the default settings, deserialization ignores any key that has no
 * matching attribute, and a property whose key is absent stays null. The classes hold no logic,
 * and what each string value means is left to the code that reads them.
 */
using Newtonsoft.Json;

namespace RalmeNex.Reporting.Data.DataClasses.BrowserClasses
{
    /// <summary>
    /// Version keys run from "5.5" to "11". A key written as "11.0" would not match "11" and would
    /// be skipped.
    /// </summary>
    public class IE
    {
        [JsonProperty("5.5")]
        public string Version55 { get; set; }
        [JsonProperty("6")]
        public string Version6 { get; set; }
        [JsonProperty("7")]
        public string Version7 { get; set; }
        [JsonProperty("8")]
        public string Version8 { get; set; }
        [JsonProperty("9")]
        public string Version9 { get; set; }
        [JsonProperty("10")]
        public string Version10 { get; set; }
        [JsonProperty("11")]
        public string Version11 { get; set; }
    }

    /// <summary>
    /// Only the "10" and "11" keys are mapped, and any other version in the JSON object is dropped.
    /// </summary>
    public class IEMobile
    {
        [JsonProperty("10")]
        public string Version10 { get; set; }
        [JsonProperty("11")]
        public string Version11 { get; set; }
    }
    
    public class IOSSafari
    {

        [JsonProperty("3.2")]
        public string Version32 { get; set; }
        /// <summary>
        /// Range keys must match the JSON text character for character, including the hyphen and
        /// the ".0" in "4.0-4.1".
        /// </summary>
        [JsonProperty("4.0-4.1")]
        public string Version40And41 { get; set; }
        [JsonProperty("4.2-4.3")]
        public string Version42And43 { get; set; }
        [JsonProperty("5.0-5.1")]
        public string Version50And51 { get; set; }
        [JsonProperty("6.0-6.1")]
        public string Version60And61 { get; set; }
        [JsonProperty("7.0-7.1")]
        public string Version70And71 { get; set; }
        [JsonProperty("8")]
        public string Version8 { get; set; }
        /// <summary>
        /// This property receives the whole "8.1-8.4" range key, while the separate "8" key above
        /// goes to Version8.
        /// </summary>
        [JsonProperty("8.1-8.4")]
        public string Version81 { get; set; }
        [JsonProperty("9")]
        public string Version9 { get; set; }
    }

    public class Opera
    {
        [JsonProperty("9")]
        public string Version9 { get; set; }
        [JsonProperty("9.5-9.6")]
        public string Version95And96 { get; set; }
        [JsonProperty("10.0-10.1")]
        public string Version10And101 { get; set; }
        [JsonProperty("10.5")]
        public string Version105 { get; set; }
        [JsonProperty("10.6")]
        public string Version106 { get; set; }
        [JsonProperty("11")]
        public string Version11 { get; set; }
        [JsonProperty("11.1")]
        public string Version111 { get; set; }
        [JsonProperty("11.5")]
        public string Version115 { get; set; }
        [JsonProperty("11.6")]
        public string Version116 { get; set; }
            [JsonProperty("12")]
        public string Version12 { get; set; }
        [JsonProperty("12.1")]
        public string Version121 { get; set; }
        /// <summary>
        /// The keys jump from "12.1" to "15", so values under "13" or "14" would not be captured.
        /// </summary>
        [JsonProperty("15")]
        public string Version15 { get; set; }
        [JsonProperty("16")]
        public string Version16 { get; set; }
        [JsonProperty("17")]
        public string Version17 { get; set; }
        [JsonProperty("18")]
        public string Version18 { get; set; }
        [JsonProperty("19")]
        public string Version19 { get; set; }
        [JsonProperty("20")]
        public string Version20 { get; set; }
        [JsonProperty("21")]
        public string Version21 { get; set; }
        [JsonProperty("22")]
        public string Version22 { get; set; }
        [JsonProperty("23")]
        public string Version23 { get; set; }
        [JsonProperty("24")]
        public string Version24 { get; set; }
        [JsonProperty("25")]
        public string Version25 { get; set; }
        [JsonProperty("26")]
        public string Version26 { get; set; }
        [JsonProperty("27")]
        public string Version27 { get; set; }
        [JsonProperty("28")]
        public string Version28 { get; set; }
        [JsonProperty("29")]
        public string Version29 { get; set; }
        [JsonProperty("30")]
        public string Version30 { get; set; }
        [JsonProperty("31")]
        public string Version31 { get; set; }
        [JsonProperty("32")]
        public string Version32 { get; set; }
        [JsonProperty("33")]
        public string Version33 { get; set; }
        [JsonProperty("34")]
        public string Version34 { get; set; }
    }

    /// <summary>
    /// Desktop Safari keys mix whole numbers and point releases, so "5" and "5.1" land in Version5
    /// and Version51 respectively.
    /// </summary>
    public class Safari
    {
        [JsonProperty("3.1")]
        public string Version31 { get; set; }
        [JsonProperty("3.2")]
        public string Version32 { get; set; }
        [JsonProperty("4")]
        public string Version4 { get; set; }
        [JsonProperty("5")]
        public string Version5 { get; set; }
        [JsonProperty("5.1")]
        public string Version51 { get; set; }
        [JsonProperty("6")]
        public string Version6 { get; set; }
        [JsonProperty("6.1")]
        public string Version61 { get; set; }
        [JsonProperty("7")]
        public string Version7 { get; set; }
        [JsonProperty("7.1")]
        public string Version71 { get; set; }
        [JsonProperty("8")]
        public string Version8 { get; set; }
        /// <summary>
        /// The highest Safari key mapped is "9", and later version keys in the JSON are ignored.
        /// </summary>
        [JsonProperty("9")]
        public string Version9 { get; set; }
    }


}
