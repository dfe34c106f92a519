/*
 * One reference link of a feature entry: its target url and its label.
 */
namespace RalmeNex.Reporting.Data.DataClasses {
    public class Link {
        public string url { get; set; }
        public string title { get; set; }
    }
}
