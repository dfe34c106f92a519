/*
 * Binds a JSON object keyed by Firefox version numbers to string properties, one per key, using
 * Newtonsoft JsonProperty names. Keys run "2", "3", "3.5", "3.6", then every whole number from "4"
 * to "44". A key with no matching attribute is not stored, and a matching key that is absent
 * leaves its property null.
 */
using Newtonsoft.Json;

namespace RalmeNex.Reporting.Data.DataClasses.BrowserClasses
{
    public class Firefox
    {
        /// <summary>
        /// Lowest version mapped; a C# name cannot start with a digit, so the key lives only in the
        /// attribute.
        /// </summary>
        [JsonProperty("2")]
        public string Version2 { get; set; }

        [JsonProperty("3")]
        public string Version3 { get; set; }

        /// <summary>
        /// The dot in "3.5" cannot appear in an identifier, so the property spells it as Point; the
        /// key must keep the dot.
        /// </summary>
        [JsonProperty("3.5")]
        public string Version3Point5 { get; set; }

        /// <summary>
        /// Like 3.5, "3.6" is a separate key from "3", since matching is by the whole string.
        /// </summary>
        [JsonProperty("3.6")]
        public string Version3Point6 { get; set; }

        /// <summary>
        /// From here on each whole version has its own key with no decimal part.
        /// </summary>
        [JsonProperty("4")]
        public string Version4 { get; set; }

        [JsonProperty("5")]
        public string Version5 { get; set; }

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

        [JsonProperty("12")]
        public string Version12 { get; set; }

        [JsonProperty("13")]
        public string Version13 { get; set; }

        [JsonProperty("14")]
        public string Version14 { get; set; }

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

        /// <summary>
        /// Values arrive as raw strings and are stored unparsed, so any text the JSON holds here is
        /// kept as is.
        /// </summary>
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

        [JsonProperty("35")]
        public string Version35 { get; set; }

        [JsonProperty("36")]
        public string Version36 { get; set; }

        [JsonProperty("37")]
        public string Version37 { get; set; }

        [JsonProperty("38")]
        public string Version38 { get; set; }

        [JsonProperty("39")]
        public string Version39 { get; set; }

        [JsonProperty("40")]
        public string Version40 { get; set; }

        [JsonProperty("41")]
        public string Version41 { get; set; }

        [JsonProperty("42")]
        public string Version42 { get; set; }

        [JsonProperty("43")]
        public string Version43 { get; set; }

        /// <summary>
        /// Highest version mapped; later keys need a new property with a matching attribute before
        /// they are read.
        /// </summary>
        [JsonProperty("44")]
        public string Version44 { get; set; }
    }
}
