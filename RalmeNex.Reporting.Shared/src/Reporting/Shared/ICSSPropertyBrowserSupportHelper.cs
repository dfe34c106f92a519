/*
 * Contract for checking a style rule's CSS property against a browser and returning problems, plus
 * a settable map from property names to strings.
 */
using RalmeNex.Reporting.Data.Elements;
using ExCSS;
using System.Collections.Generic;

namespace RalmeNex.Reporting.Shared
{
    public interface ICSSPropertyBrowserSupportHelper
    {
        List<Problem> GetCSSPropertyProblems(Browser browser, StyleRule rule, Property property, Resource resource);
        IDictionary<string, string> propertyToCanIUseMap { get; set; }
    }
}
