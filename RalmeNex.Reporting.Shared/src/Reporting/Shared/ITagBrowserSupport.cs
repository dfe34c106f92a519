/*
 * Contract that reports browser support problems for one HTML node on a page.
 */
using System;          
using HtmlAgilityPack;
using RalmeNex.Reporting.Data.Elements;
using System.Collections.Generic;

namespace RalmeNex.Reporting.Shared
{
    public interface ITagBrowserSupport
    {
        List<Problem> GetTagSupport(Browser browser, HtmlNode node, Uri url);
    }
}
