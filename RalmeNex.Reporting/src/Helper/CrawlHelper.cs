/*
 * Crawls a site from BaseUrl, caching each page's HTML by URL, and pulls stylesheet, script and
 * image resources out of cached pages. CrawlSubPages starts a recursive CrawlUrl that downloads
 * each page, stores its source in Documents, and collects same-host links into SubPages until
 * MaxSubpages is reached. GetDocumentForUrl and GetSourceForUrl read the same Documents cache, so
 * pages fetched during the crawl are not downloaded again when ParseDocumentForResources runs.
 * Relative references are made absolute by GenerateAbsoluteUrl, and script and stylesheet URLs
 * that start with a prefix in HostsToIgnore are dropped. CrawlUrl reads BaseUrl, Proxy and
 * MaxSubpages, so set these before crawling.
 */
using ExCSS;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;

using RalmeNex.Reporting.Data.Elements;
using RalmeNex.Reporting.Shared;
using System.Text;
using System.Net;

namespace RalmeNex.Reporting.Helper
{
    public class CrawlHelper : ICrawlHelper
    {
        private readonly IHtmlAgilityHelper agilityHelper;
        private readonly IWebAccess webAccess;
        private readonly IResourceHelper resourceHelper;
        /// <summary>
        /// Every URL passed to CrawlUrl, used to avoid crawling a page twice. ClearCache does not
        /// reset it.
        /// </summary>
        private IList<Uri> CrawledPages = new List<Uri>();
        /// <summary>
        /// Compared with StartsWith against full absolute URLs, so an entry only matches when it
        /// includes the scheme as well.
        /// </summary>
        private IList<string> HostsToIgnore = new List<String>();

        public Uri BaseUrl { get; set; }
        public IWebProxy Proxy { get; set; }
        public List<Uri> SubPages { get; set; }
        /// <summary>
        /// Raw page source keyed by URL, shared by the crawl and by the lookup methods.
        /// </summary>
        public IDictionary<Uri, string> Documents { get; set; }
        /// <summary>
        /// Zero makes CrawlUrl store BaseUrl and then stop without collecting any links.
        /// </summary>
        public int MaxSubpages { get; set; }

        public CrawlHelper(IHtmlAgilityHelper agilityHelper, IWebAccess webAccess, IResourceHelper resourceHelper)
        {
            this.agilityHelper = agilityHelper;
            this.webAccess = webAccess;
            this.resourceHelper = resourceHelper;
            SubPages = new List<Uri>();
            Documents = new Dictionary<Uri, string>();
        }

        public void SetBaseUri(Uri url)
        {
            BaseUrl = url;
        }

        public void SetHostsToIgnore(List<string> HostsToIgnore)
        {
            this.HostsToIgnore = HostsToIgnore;
        }

        public void AddToDocuments(Uri url, string pageSource)
        {
            // Dictionary.Add throws if url is already cached.
            Documents.Add(url, pageSource);
        }

        public void SetMaxSubpages(int maxPages)
        {
            MaxSubpages = maxPages;
        }

        public void CrawlSubPages()
        {
            CrawlUrl(BaseUrl);
        }

        public List<Uri> GetSubPages()
        {
            return SubPages;
        }

        public List<Resource> ParseDocumentForResources(Uri url)
        {
            List<Resource> resources = GetStyleSheets(url);
            resources.AddRange(GetJavascripts(url));
            resources.AddRange(GetImages(url));
            return resources;
        }

        /// <summary>
        /// Parses a new HtmlDocument from the cached text on every call. On a cache miss it
        /// downloads through Proxy and caches the raw text.
        /// </summary>
        public HtmlDocument GetDocumentForUrl(Uri url)
        {
            if (Documents.ContainsKey(url))
            {
                return agilityHelper.LoadHTML(Documents[url]);
            }
            string document = webAccess.DownloadStringSafely(url, Proxy);
            HtmlDocument htmlDocument = agilityHelper.LoadHTML(document);
            Documents.Add(url, document);
            return htmlDocument;

        }

        public string GetSourceForUrl(Uri url)
        {
            if (Documents.ContainsKey(url))
            {
                return Documents[url];
            }
            string document = webAccess.DownloadStringSafely(url, Proxy);
            Documents.Add(url, document);
            return document;
        }

        public void ClearCache()
        {
            // Only the page cache is emptied; SubPages and CrawledPages keep their contents.
            Documents.Clear();
        }

        /// <summary>
        /// Keeps script elements that have a non-empty src and whose type does not contain "image".
        /// Malformed URLs are skipped silently.
        /// </summary>
        private List<Resource> GetJavascripts(Uri Url)
        {
            List<Resource> javascripts = new List<Resource>();
            HtmlDocument document = GetDocumentForUrl(Url);
            var nodes = document.DocumentNode.SelectNodes("//script");
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    if (node.HasAttributes)
                    {                        
                        string src = node.GetAttributeValue("src", string.Empty);
                        string type = node.GetAttributeValue("type", string.Empty);
                        if (!string.IsNullOrEmpty(src) && !type.Contains("image"))
                        {
                            var absoluteUrl = GenerateAbsoluteUrl(Url, src);
                            try
                            {
                                if (!IsIgnoredHost(absoluteUrl))
                                {
                                    javascripts.Add(new Resource(Resource.Type.Javascript, new Uri(absoluteUrl)));
                                }
                            }
                            catch (UriFormatException)
                            {
                            }
                        }
                    }
                }
            }
            return javascripts;
        }

        /// <summary>
        /// Takes link elements that have an href, a type not containing "image", and a rel that
        /// contains "stylesheet" or is empty.
        /// </summary>
        private List<Resource> GetStyleSheets(Uri Url)
        {
            List<Resource> styleSheets = new List<Resource>();
            HtmlDocument document = GetDocumentForUrl(Url);
            var nodes = document.DocumentNode.SelectNodes("//link");
            if (nodes != null)
            {
                foreach (HtmlNode node in nodes)
                {
                    if (node.HasAttributes)
                    {
                        string href = node.GetAttributeValue("href", string.Empty);
                        string type = node.GetAttributeValue("type", string.Empty);
                        string rel = node.GetAttributeValue("rel", string.Empty);
                        if (!string.IsNullOrEmpty(href) && !type.Contains("image"))
                        {
                            if (rel.Contains("stylesheet") || string.IsNullOrEmpty(rel))
                            {
                                styleSheets.AddRange(GenerateCSSResources(Url, href));
                            }
                        }
                    }
                }
            }
            return styleSheets;
        }

        private List<Resource> GenerateCSSResources(Uri url, string href)
        {
            List<Resource> resources = new List<Resource>();
            string absoluteUrl = GenerateAbsoluteUrl(url, href);
            if (IsIgnoredHost(absoluteUrl))
            {
                return resources;
            }

            try
            {
                Resource resource = new Resource(Resource.Type.CSS, new Uri(absoluteUrl));
                resources.Add(resource);

                string content = resource.Content;
                if (string.IsNullOrEmpty(content))
                {
                    // The three flags come from the resource type; for this CSS resource only the
                    // CSS flag is true.
                    if (!resourceHelper.Fetch(out content, resource.ResourceType.Equals(Resource.Type.FONT), resource.Location, resource.ResourceType.Equals(Resource.Type.CSS), resource.ResourceType.Equals(Resource.Type.Javascript), Proxy))
                    {
                        return resources;
                    }
                    resource.Content = content;
                }

                StylesheetParser parser = new StylesheetParser(true, true, true, true);

                foreach (var importRule in parser.Parse(resource.Content).ImportRules)
                {
                    resources.AddRange(GenerateCSSResources(resource.Location, importRule.Href));
                }
            }
            catch (UriFormatException)
            {
                return resources;
            }


            return resources;
        }

        private List<Resource> GetFonts(Uri Url, List<Resource> currentResources)
        {
            List<Resource> fonts = new List<Resource>();

            foreach (Resource resource in currentResources)
            {
                if (resource.ResourceType == Resource.Type.CSS)
                {
                    string content = resource.Content;
                    if (string.IsNullOrEmpty(content))
                    {
                        resourceHelper.Fetch(out content, resource.ResourceType.Equals(Resource.Type.FONT), resource.Location, resource.ResourceType.Equals(Resource.Type.CSS), resource.ResourceType.Equals(Resource.Type.Javascript), Proxy);
                        if (string.IsNullOrEmpty(content))
                        {
                            continue;
                        }
                        resource.Content = content;
                    }
                    resource.Content = content;
                    foreach (var fontDirective in new StylesheetParser(true, true, true, true).Parse(resource.Content).FontfaceSetRules)
                    {
                        if (fontDirective != null)
                        {
                            if (fontDirective.Source != null)
                            {
                                string src = fontDirective.Source;
                                if (src.Contains("url("))
                                {
                                    string[] allFontFormats = src.Split(',');
                                    foreach (string currentFontSrc in allFontFormats)
                                    {
                                        if (currentFontSrc.Contains("url("))
                                        {
                                            string url = currentFontSrc;
                                            url = url.Replace("url(", "");
                                            if (!url.StartsWith("data:"))
                                            {
                                                // Cuts at the first ")", so url(fonts/a.woff)
                                                // format("woff") becomes fonts/a.woff.
                                                url = url.Substring(0, url.IndexOf(")"));
                                                url = GenerateAbsoluteUrl(Url, url);

                                                try
                                                {
                                                    if (!IsIgnoredHost(currentFontSrc))
                                                    {
                                                        fonts.Add(new Resource(Resource.Type.FONT, new Uri(url)));
                                                    }
                                                }
                                                catch (UriFormatException)
                                                {
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }

            return fonts;
        }

        /// <summary>
        /// Unlike scripts and stylesheets, images are kept whatever their host. Empty src values
        /// and data: URIs are skipped.
        /// </summary>
        private List<Resource> GetImages(Uri Url)
        {
            List<Resource> images = new List<Resource>();
            HtmlDocument document = GetDocumentForUrl(Url);
            var nodes = document.DocumentNode.SelectNodes("//img");
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    if (node.HasAttributes)
                    {
                        string src = node.GetAttributeValue("src", string.Empty);
                        if (!src.StartsWith("data:", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(src))
                        {
                            var absoluteUrl = GenerateAbsoluteUrl(Url, src);
                            try
                            {
                                images.Add(new Resource(Resource.Type.IMAGE, new Uri(absoluteUrl)));
                            }
                            catch (UriFormatException)
                            {
                            }
                        }
                    }
                }
            }
            return images;
        }

        /// <summary>
        /// Resolves href against the page URL, choosing a case by its prefix. A scheme-relative
        /// "//" is given Url's scheme, and anything that then starts with "http" (any case) is
        /// returned unchanged.
        /// </summary>
        private static string GenerateAbsoluteUrl(Uri Url, string href)
        {
            string baseUrl = string.Empty;
            baseUrl = Url.GetLeftPart(UriPartial.Authority);

            string absoluteUrl = "";
            if (href.StartsWith("//"))
            {
                //relative to scheme, can be used in CDNs
                href = Url.Scheme + ":" + href;
            }
            if (href.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {// it is definitely a fully qualified url. do nothing
                absoluteUrl = href;
            }
            else if (href.StartsWith("./"))
            { // the easy one. remove the ./ and concatenate the strings
                // A page URL that ends in a folder keeps all its segments; one that ends in a file
                // name drops that name.
                int depth = Url.AbsolutePath.EndsWith("/") ? 0 : 1;
                while (href.StartsWith("./"))
                {
                    absoluteUrl = baseUrl;
                    for (int i = 0; i < Url.Segments.Length - depth; i++)
                    {
                        absoluteUrl = absoluteUrl + Url.Segments[i];
                    }
                    absoluteUrl = absoluteUrl + href.Substring(2);
                    href = href.Substring(2);
                    depth++;
                }
            }
            else if (href.StartsWith("../"))
            {// need to determine the level to go up.
                // Each further leading "../" rebuilds the prefix from one segment fewer of
                // Url.Segments; a page URL that ends in a file name drops that name first.
                int depth = Url.AbsolutePath.EndsWith("/") ? 1 : 2;
                while (href.StartsWith("../"))
                {
                    absoluteUrl = baseUrl;
                    for (int i = 0; i < Url.Segments.Length - depth; i++)
                    {
                        absoluteUrl = absoluteUrl + Url.Segments[i];
                    }
                    if (!absoluteUrl.EndsWith("/"))
                    {
                        absoluteUrl = absoluteUrl + "/";
                    }
                    absoluteUrl = absoluteUrl + href.Substring(3);
                    href = href.Substring(3);
                    depth++;
                }
            }
            else if (href.StartsWith("/"))
            {
                if (baseUrl.EndsWith("/"))
                {
                    baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);
                }
                absoluteUrl = baseUrl;
                absoluteUrl = baseUrl + href;
            }
            else
            { // situation for href="test/test.html"
                absoluteUrl = Url.AbsoluteUri;
                if (!absoluteUrl.EndsWith("/"))
                {
                    absoluteUrl = absoluteUrl.Substring(0, absoluteUrl.LastIndexOf("/") + 1);
                }
                if (!absoluteUrl.EndsWith("/"))
                {
                    absoluteUrl = absoluteUrl + "/";
                }
                absoluteUrl = absoluteUrl + href;
            }
            return absoluteUrl;
        }

        /// <summary>
        /// Joins the inner text of every script element with no separator, and returns an empty
        /// string when there are none.
        /// </summary>
        private string GetInlineJS(Uri url)
        {
            StringBuilder sb = new StringBuilder();

            HtmlDocument document = GetDocumentForUrl(url);
            var nodes = document.DocumentNode.SelectNodes("//script");
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    sb.Append(node.InnerText);
                }
                return sb.ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Same as GetInlineJS, but for style elements.
        /// </summary>
        private string GetInlineStyles(Uri url)
        {
            StringBuilder sb = new StringBuilder();

            HtmlDocument document = GetDocumentForUrl(url);
            var nodes = document.DocumentNode.SelectNodes("//style");
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                   sb.Append(node.InnerText);
                }
                return sb.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Marks url as crawled and always downloads it, but caches the source only when the URL is
        /// not already cached. It then collects same-host links and recurses into each one not
        /// crawled yet, stopping whenever SubPages reaches MaxSubpages.
        /// </summary>
        private void CrawlUrl(Uri url)
        {
            CrawledPages.Add(url);
            string pageSource = webAccess.DownloadStringSafely(url, Proxy);
            HtmlDocument document = agilityHelper.LoadHTML(pageSource);

            if (!Documents.ContainsKey(url))
            {
                Documents.Add(url, pageSource);
            }
            if(MaxSubpages == 0)
            {
                return;
            }

            try
            {
                // SelectNodes returns null when the page has no links. The resulting
                // NullReferenceException is caught, so such pages go straight on to the recursion
                // step.
                foreach (HtmlNode link in document.DocumentNode.SelectNodes("//a[@href]"))
                {
                    string href = link.Attributes["href"].Value;

                    // Skips javascript: and mailto: links and the listed file endings; these
                    // checks are case-sensitive.
                    if (!href.Contains("javascript:") && !href.Contains("mailto:") && !href.EndsWith(".exe") && !href.EndsWith(".jpg") && !href.EndsWith(".png") && !href.EndsWith(".gif")
                        && !href.EndsWith(".pdf"))
                    {
                        // remove slashes at the end of uri
                        if (href.EndsWith("/"))
                        {
                            href = href.Substring(0, href.Length - 1);
                        }
                        if (!href.StartsWith("http://") && !href.StartsWith("https://"))
                        {
                            if (href.StartsWith("/"))
                            {
                                // Root-relative links take the current page's host and port and
                                // BaseUrl's scheme.
                                href = BaseUrl.Scheme + "://" + url.Authority + href;
                            }
                            else if (href.StartsWith("www."))
                            {
                                href = BaseUrl.Scheme + "://" + href;
                            }
                            else if (href.StartsWith(BaseUrl.Host.Replace("www.", "")))
                            {
                                href = BaseUrl.Scheme + "://www." + href;
                            }
                            else
                            {
                                // Other relative links are resolved from the host root, not the
                                // page's folder, so "p/q" on /a/b becomes /p/q.
                                href = BaseUrl.Scheme + "://" + url.Authority + "/" + href;
                            }
                        }
                        Uri href_uri;
                        try
                        {
                            href_uri = new Uri(href);
                            // Links to any other host, or ones that cannot be parsed, are dropped.
                            if (!href_uri.Host.Equals(url.Host))
                            {
                                continue;
                            }
                        }
                        catch (UriFormatException)
                        {
                            continue;
                        }

                        // Duplicates are found by Uri equality. Reaching the limit here returns at
                        // once, which also skips recursion from this page.
                        if (!SubPages.Contains(href_uri))
                        {
                            SubPages.Add(href_uri);
                            if (SubPages.Count >= MaxSubpages)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            catch (NullReferenceException)
            {
            }
            // Iterates over a copy, because the recursive calls add to SubPages. The limit is
            // checked again after each child crawl.
            foreach (Uri subUrl in SubPages.ToList())
            {
                if (!CrawledPages.Contains(subUrl))
                {
                    CrawlUrl(subUrl);
                    if (SubPages.Count >= MaxSubpages)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the URL begins with any listed prefix, using a case-sensitive
        /// comparison. An empty list ignores nothing.
        /// </summary>
        private bool IsIgnoredHost(String absoluteUrl)
        {
            foreach(var ignoredHosts in HostsToIgnore)
            {
                if(absoluteUrl.StartsWith(ignoredHosts))
                {
                    return true;
                }
            }
            return false;
        }

        public void SetProxy(IWebProxy Proxy)
        {
            // Used by every later download and fetch.
            this.Proxy = Proxy;
        }
    }
}
