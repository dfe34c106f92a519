/*
 * Support data for one feature, with one property per browser key of the JSON stats object, each
 * typed by its own browser class.
 */
using RalmeNex.Reporting.Data.DataClasses.BrowserClasses;

namespace RalmeNex.Reporting.Data.DataClasses {
    public class Stats {
        public IE ie { get; set; }
        public Firefox firefox { get; set; }
        public Chrome chrome { get; set; }
        public Safari safari { get; set; }
        public Opera opera { get; set; }
        /// <summary>
        /// The names with underscores, such as ios_saf, match the JSON keys exactly, so they need
        /// no attribute.
        /// </summary>
        public IOSSafari ios_saf { get; set; }
        public Android android { get; set; }
        public IEMobile ie_mob { get; set; }
        /// <summary>
        /// The "bb" key fills the BlackBerry data.
        /// </summary>
        public BlackBerry bb { get; set; }
        public Edge edge { get; set; }
        public AndroidChrome and_chr { get; set; }
    }
}
