/*
 * Contract for finding browser support problems with a CSS property's value in a style rule.
 */
using System.Collections.Generic;
using RalmeNex.Reporting.Data.Elements;
using ExCSS;

namespace RalmeNex.Shared.Interfaces
{
    public interface ICSSValueBrowserSupportHelper
    {
        List<Problem> GetCSSValueProblems(Browser browser, StyleRule rule, Property property, Resource resource);
    }
}
