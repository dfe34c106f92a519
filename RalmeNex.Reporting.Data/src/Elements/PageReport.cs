/*
 * Report for one page: its problems grouped by resource, its log entries, and the BrowserReports
 * added for it. Problems uses the same converter as in BrowserReport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace RalmeNex.Reporting.Data.Elements {
    public class PageReport {
        public Uri Url { get; set; }
        
        [JsonConverter(typeof(ResourceDictionaryConverter))]
        public IDictionary<Resource, List<Problem>> Problems { get; set; }

        public IList<LogEntry> LogEntries { get; set; }

        public IList<BrowserReport> BrowserReports { get; set; }

        /// <summary>
        /// LogEntries is not set here, so it stays null until assigned.
        /// </summary>
        public PageReport(Uri url) {
            this.Url = url;
            this.Problems = new Dictionary<Resource, List<Problem>>();
            this.BrowserReports = new List<BrowserReport>();
        }

        /// <summary>
        /// Last write wins for each resource; a key equal to an existing Resource replaces its
        /// list.
        /// </summary>
        public void AddProblems(IDictionary<Resource, List<Problem>> problems) {
            problems.ToList<KeyValuePair<Resource, List<Problem>>>().ForEach(new Action<KeyValuePair<Resource,List<Problem>>>(x => {
                this.Problems[x.Key] = x.Value;
            }));
        }

        /// <summary>
        /// Appends without checking for duplicates, so browser reports keep their call order.
        /// </summary>
        public void AddBrowserReport(BrowserReport browserReport) {
            this.BrowserReports.Add(browserReport);
        }
    }
}
