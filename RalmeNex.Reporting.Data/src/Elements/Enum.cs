/*
 * Enums for report problem categories and logging thresholds.
 */
namespace RalmeNex.Reporting.Data.Elements
{

    public enum ProblemCategories
    {
        FourOFour,
        HTMLParse,
        CSSParse,
        JSParse,
        HTMLCompatibility,
        CSSCompatibility,
        /// <summary>
        /// Aliases reuse existing values, so Resource equals FourOFour (0) and CSS3 equals
        /// CSSCompatibility (5).
        /// </summary>
        Resource = FourOFour,
        HTML = HTMLParse,
        CSS = CSSParse,
        CSS3 = CSSCompatibility,
        Specs = HTMLCompatibility
    }

    public enum LogLevel
    {
        All,
        Debug,
        Info,
        Warning,
        Severe,
        Off
    }
}
