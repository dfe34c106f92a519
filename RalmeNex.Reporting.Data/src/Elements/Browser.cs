/*
 * Identifies the browser that a BrowserReport was produced for, by its name fields and a version
 * string.
 */
namespace RalmeNex.Reporting.Data.Elements {
    public class Browser {
        public string BrowserName { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
