/*
 * Contract that checks a list of @font-face rules from one Uri against a browser.
 */
using System;
using ExCSS;
using RalmeNex.Reporting.Data.Elements;
using System.Collections.Generic;

namespace RalmeNex.Reporting.Shared
{
    public interface IFontFaceBrowserSupportHelper
    {
        List<Problem> GetFontFaceProblems(Browser browser, IList<IFontFaceRule> rules, Uri url);
    }
}
