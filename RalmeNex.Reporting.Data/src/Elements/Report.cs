/*
 * Top of the report tree: a URL and its page reports, kept in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace RalmeNex.Reporting.Data.Elements {
    public class Report {
        public Uri Url { get; set; }
        public List<PageReport> PageReports { get; set; }

        public Report(Uri url) {
            this.PageReports = new List<PageReport>();
            this.Url = url;
        }

        public void AddPageReport(PageReport pageReport) {
            this.PageReports.Add(pageReport);
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made by callers alter the report.
        /// </summary>
        public List<PageReport> GetPageReports() {
            return this.PageReports;
        }
    }
}
