/*
 * Lists of names grouped under five category keys, each filled from the JSON key of the same name.
 */
using System.Collections.Generic;

namespace RalmeNex.Reporting.Data.DataClasses {
    public class Cats {
        public List<string> CSS { get; set; }
        public List<string> HTML5 { get; set; }
        /// <summary>
        /// The JSON key contains a space, so the attribute maps it onto a valid C# name.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("JS API")]
        public List<string> JSAPI { get; set; }
        public List<string> Other { get; set; }
        public List<string> SVG { get; set; }
    }
}
