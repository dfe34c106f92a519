/*
 * Checks one CSS property value against browser support data for rem and viewport units, and turns
 * each unit that is unsupported or only partly supported into an Error. GetCSSUnitProblems picks
 * the unit from the value's suffix and asks the injected IOverallHelper for a support code. On any
 * code other than "y" it calls GenerateErrorMessage, which builds the Error and uses GetUnitLine
 * to find the line where the value appears in the resource text.
 */
using System;
using System.Collections.Generic;

using RalmeNex.Reporting.Data.Elements;
using RalmeNex.Reporting.Shared;
using ExCSS;

namespace RalmeNex.Reporting.Helper
{
    public class CSSUnitBrowserSupportHelper : ICSSUnitBrowserSupportHelper
    {
        private readonly IOverallHelper overallHelper;

        public CSSUnitBrowserSupportHelper(IOverallHelper overallHelper)
        {
            this.overallHelper = overallHelper;
        }

        /// <summary>
        /// Returns an empty list when the property has no original term, or when its value ends in
        /// none of the checked units. Quotes are removed before the suffix tests, so '2rem' is
        /// treated as 2rem. At most one branch runs for each value. The suffix tests are
        /// case-sensitive, so 2REM matches none of them.
        /// </summary>
        public List<Problem> GetCSSUnitProblems(Browser browser, ExCSS.StyleRule rule, ExCSS.Property property, Resource resource)
        {
            List<Problem> result = new List<Problem>();
            
            var term = property.Original;

            if (term == null)
            {
                return result;
            }
            String currentValue = term.ToString();
            currentValue = currentValue.Replace("'", "");

            if (currentValue.EndsWith("rem"))
            {
                string value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "rem");
                // "y" means fully supported. "a" is reported as partial. Any other value is
                // reported as unsupported.
                if (!value.Equals("y"))
                {
                    GenerateErrorMessage(rule, result, currentValue, resource.Content, resource.Location.AbsoluteUri, "rem", value.Equals("a"));
                }
            }
            else if (currentValue.EndsWith("vw"))
            {
                // The vw, vh, vmin and vmax branches all use the "viewportunits" tag, so they
                // share one support lookup and one information link.
                string value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "viewportunits");
                if (!value.Equals("y"))
                {
                    GenerateErrorMessage(rule, result, currentValue, resource.Content, resource.Location.AbsoluteUri, "viewportunits", value.Equals("a"));
                }
            }
            else if (currentValue.EndsWith("vh"))
            {
                string value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "viewportunits");
                if (!value.Equals("y"))
                {
                    GenerateErrorMessage(rule, result, currentValue, resource.Content, resource.Location.AbsoluteUri, "viewportunits", value.Equals("a"));
                }
            }
            else if (currentValue.EndsWith("vmin"))
            {
                string value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "viewportunits");
                if (!value.Equals("y"))
                {
                    GenerateErrorMessage(rule, result, currentValue, resource.Content, resource.Location.AbsoluteUri, "viewportunits", value.Equals("a"));
                }
            }
            else if (currentValue.EndsWith("vmax"))
            {
                string value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "viewportunits");
                if (!value.Equals("y"))
                {
                    GenerateErrorMessage(rule, result, currentValue, resource.Content, resource.Location.AbsoluteUri, "viewportunits", value.Equals("a"));
                }
            }
            return result;
        }

        /// <summary>
        /// Adds exactly one Error to result. The partial flag picks the message wording, and tag
        /// becomes the fragment of the information link.
        /// </summary>
        private static void GenerateErrorMessage(ExCSS.StyleRule rule, List<Problem> result, String unit, String content, String filename, String tag, bool partial)
        {
            Error error = new Error();
            error.Category = ProblemCategories.CSS;
            // The column comes from the rule's start, but the line is refined by searching the
            // resource content for the value text.
            error.Line = GetUnitLine(content, rule.StylesheetText.Range.Start.Line, unit);
            error.LinePos = rule.StylesheetText.Range.Start.Column;
            error.Source = rule.ToCss();
            if (partial)
            {
                error.Message = "This unit is only partially supported by this browser: " + unit;
            }
            else
            {
                error.Message = "This unit is not supported by this browser: " + unit;
            }
            error.Filename = filename;
            error.MoreInformationLink = "http://caniuse.com/#feat=" + tag;
            result.Add(error);
        }

        private static int GetUnitLine(String content, int lineNo, String unit)
        {
            String[] split = content.Split('\n');
            for (int i = lineNo - 1; i < split.Length; i++)
            {
                String currentLine = split[i];
                if (currentLine.IndexOf(unit, StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    return i + 1;
                }
            }
            return lineNo;
        }
    }
}
