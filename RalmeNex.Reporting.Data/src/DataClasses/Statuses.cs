/*
 * Label strings for spec status codes, one per code key in the JSON statuses object.
 */
namespace RalmeNex.Reporting.Data.DataClasses {
    public class Statuses {
        public string rec { get; set; }
        public string pr { get; set; }
        public string cr { get; set; }
        public string wd { get; set; }
        public string other { get; set; }
        public string unoff { get; set; }
    }
}
