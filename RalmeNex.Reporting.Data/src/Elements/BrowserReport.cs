/*
 * Collects the problems found for one URL in one browser, grouped by resource. Problems is
 * serialized through ResourceDictionaryConverter, which writes Resource keys in their ToString
 * form and parses them back when reading.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace RalmeNex.Reporting.Data.Elements {
    public class BrowserReport {
        public Uri Url { get; set; }
        public Browser Browser { get; set; }
        
        [JsonConverter(typeof(ResourceDictionaryConverter))]
        public Dictionary<Resource, List<Problem>> Problems { get; private set; }

        public BrowserReport(Uri url, Browser browser) {
            this.Url = url;
            this.Browser = browser;
            this.Problems = new Dictionary<Resource,List<Problem>>();
        }

        /// <summary>
        /// Copies each pair by reference; a key equal to an existing one (same Location string)
        /// replaces that list instead of merging. A null argument throws.
        /// </summary>
        public void AddProblems(IDictionary<Resource, List<Problem>> problems) {
            problems.ToList<KeyValuePair<Resource, List<Problem>>>().ForEach(new Action<KeyValuePair<Resource,List<Problem>>>(x => {
                this.Problems[x.Key] = x.Value;
            }));
        }
    }
}
