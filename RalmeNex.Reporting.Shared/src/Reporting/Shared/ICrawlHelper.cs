/*
 * Contract for a sub-page crawler that is set up with a base Uri, a proxy, a page limit and hosts
 * to ignore. Page sources live in Documents keyed by Uri. Per-Uri methods return the parsed
 * document, the raw source or the list of resources.
 */
using System;
using System.Collections.Generic;
using System.Net;
using RalmeNex.Reporting.Data.Elements;
using HtmlAgilityPack;

namespace RalmeNex.Reporting.Shared
{
    public interface ICrawlHelper
    {
        void CrawlSubPages();
        void SetBaseUri(Uri url);
        void SetProxy(IWebProxy Proxy);
        void SetMaxSubpages(int maxPages);
        void SetHostsToIgnore(List<string> HostsToIgnore);
        void AddToDocuments(Uri url, string pageSource);

        IDictionary<Uri, string> Documents { get; set; }
        List<Uri> SubPages { get; set; }

        void ClearCache();

        List<Uri> GetSubPages();
        List<Resource> ParseDocumentForResources(Uri url);

        HtmlDocument GetDocumentForUrl(Uri url);
        string GetSourceForUrl(Uri url);
    }
}
