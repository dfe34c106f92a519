/*
 * One finding, with its category, message, source text, file name, Line and LinePos position, and
 * a link string.
 */
namespace RalmeNex.Reporting.Data.Elements {
    public class Problem {
        public ProblemCategories Category { get; set; }
        public string Message { get; set; }
        public int Line { get; set; }
        public int LinePos { get; set; }
        public string Source { get; set; }
        public string Filename { get; set; }
        public string MoreInformationLink { get; set; }
    }
}
