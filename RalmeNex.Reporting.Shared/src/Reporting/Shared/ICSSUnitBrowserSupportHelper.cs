/*
 * Contract for finding browser support problems with the units in a CSS property.
 */
using System.Collections.Generic;
using RalmeNex.Reporting.Data.Elements;
using ExCSS;

namespace RalmeNex.Reporting.Shared
{
    public interface ICSSUnitBrowserSupportHelper
    {
        List<Problem> GetCSSUnitProblems(Browser browser, StyleRule rule, Property property, Resource resource);
    }
}
