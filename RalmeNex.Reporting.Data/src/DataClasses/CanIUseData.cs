/*
 * Root object that a JSON document deserializes into: status labels, category lists, an updated
 * number and per-feature entries.
 */
using RalmeNex.Reporting.Data.DataClasses.BrowserClasses;

namespace RalmeNex.Reporting.Data.DataClasses {
    public class CanIUseData {
        public Statuses statuses { get; set; }
        public Cats cats { get; set; }
        public int updated { get; set; }
        public Data data { get; set; }
    }
}
