/*
 * Builds HtmlAgilityPack documents in two ways: by fetching a page from its absolute Uri over the
 * web, or by parsing HTML text already in memory.
 */
using System;
using HtmlAgilityPack;

namespace RalmeNex.Reporting.Shared
{
    public class HtmlAgilityHelper : IHtmlAgilityHelper
    {
        public HtmlDocument LoadDocument(Uri uri)
        {
            HtmlWeb hw = new HtmlWeb();
            return hw.Load(uri.AbsoluteUri);
        }
        public HtmlDocument LoadHTML(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            return doc;
        }
    }
}
