/*
 * Reports an Error for each @font-face rule whose src mentions .eot or .woff when the support
 * lookup for that format returns anything other than "y". The two checks are independent, so a
 * rule listing both formats can yield two errors. Each Error carries the rule's start line and
 * column, its src text and the stylesheet URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalmeNex.Reporting.Data.Elements;
using RalmeNex.Reporting.Shared;

namespace RalmeNex.Reporting.Helper
{
    public class FontFaceBrowserSupportHelper : IFontFaceBrowserSupportHelper
    {
        private readonly IOverallHelper overallHelper;
        public FontFaceBrowserSupportHelper(IOverallHelper overallHelper)
        {
            this.overallHelper = overallHelper;
        }

        /// <summary>
        /// Rules with a null Source are skipped, and an empty rule list gives an empty result.
        /// Matching lowercases the src, and ".woff" also matches ".woff2". A partial code such as
        /// "a" is reported the same way as no support.
        /// </summary>
        public List<Problem> GetFontFaceProblems(Browser browser, IList<ExCSS.IFontFaceRule> rules, Uri url)
        {
            List<Problem> result = new List<Problem>();
            foreach (ExCSS.IFontFaceRule rule in rules)
            {
                if (rule.Source != null)
                {
                    if (rule.Source.ToLower().Contains(".eot"))
                    {
                        String value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "eot");
                        if (!value.Equals("y"))
                        {
                            Error error = new Error();
                            error.Category = ProblemCategories.CSS;
                            error.Line = rule.StylesheetText.Range.Start.Line;
                            error.LinePos = rule.StylesheetText.Range.Start.Column;
                            error.Source = rule.Source;
                            error.Message = "This font format is not supported by this browser.";
                            error.Filename = url.AbsoluteUri;
                            result.Add(error);
                        }
                    }
                    if (rule.Source.ToLower().Contains(".woff"))
                    {
                        String value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "woff");
                        if (!value.Equals("y"))
                        {
                            Error error = new Error();
                            error.Category = ProblemCategories.CSS;
                            error.Line = rule.StylesheetText.Range.Start.Line;
                            error.LinePos = rule.StylesheetText.Range.Start.Column;
                            error.Source = rule.Source;
                            error.Message = "This font format is not supported by this browser.";
                            error.Filename = url.AbsoluteUri;
                            result.Add(error);
                        }
                    }
                }

            }
            return result;
        }
    }
}
