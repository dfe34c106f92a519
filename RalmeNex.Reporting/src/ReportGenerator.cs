/*
 * Builds a browser-compatibility report for a web page and the subpages found by crawling from it.
 * GenerateReport configures and runs the crawler, turns the requested browser names into Browser
 * objects, and builds one page report per page. For each page it first collects resource problems:
 * HTML parse errors, resources that could not be loaded, and CSS parse errors. It then builds one
 * browser report per browser from tag checks and CSS unit, property, value and font-face checks.
 * Partial results go out through the events as they are produced, and every helper comes from a
 * Ninject kernel.
 */
using RalmeNex.Devices;
using RalmeNex.Reporting.Caniuse;
using RalmeNex.Reporting.Data.Elements;
using RalmeNex.Reporting.Helper;
using RalmeNex.Reporting.Shared;
using RalmeNex.Shared.Interfaces;
using ExCSS;
using HtmlAgilityPack;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace RalmeNex.Reporting
{
    public class ReportGenerator
    {
        /// <summary>
        /// Checks each HTML element against a browser; used for the crawled pages and for raw
        /// source passed to GetHTMLCompatibilityProblems.
        /// </summary>
        private readonly ITagBrowserSupport tagBrowserSupport;
        private readonly ICSSPropertyBrowserSupportHelper cssPropertyBrowserSupport;
        /// <summary>
        /// Holds the crawl state (base URI, subpages, fetched documents and sources) that every
        /// per-page method reads back by URL.
        /// </summary>
        private readonly ICrawlHelper crawler;
        private readonly IResourceHelper resourceHelper;
        private readonly IFontFaceBrowserSupportHelper fontFaceHelper;
        private readonly ICSSUnitBrowserSupportHelper cSSUnitBrowserSupportHelper;
        private readonly ICSSValueBrowserSupportHelper cSSValueBrowserSupportHelper;

        public event EventHandler<ReportUpdatedEventArgs> HTMLResultsAvailable;
        public event EventHandler<ReportUpdatedEventArgs> CSSResultsAvailable;
        public event EventHandler<LogEntriesUpdatedEventArgs> LogEntriesAvailable;
        public event EventHandler<ReportUpdatedEventArgs> ResourceResultsAvailable;
        public event EventHandler<BrowserUpdatedEventArgs> NewBrowserResultsAvailable;
        /// <summary>
        /// Passed to the crawler before each crawl, so changes made before GenerateReport apply to
        /// that run.
        /// </summary>
        public List<string> HostsToIgnore { get; private set; }
        /// <summary>
        /// Given to the crawler and to every resource fetch; null is passed through unchanged.
        /// </summary>
        public IWebProxy Proxy { get; set; }


        /// <summary>
        /// Initialize the report generator with default values (not recommended).
        /// </summary>
        public ReportGenerator()
        {
            // The kernel is local and dropped after the helpers below are resolved. Each Get names
            // a concrete class, and Ninject builds it by resolving its constructor parameters
            // through these interface bindings.
            IKernel kernel = new StandardKernel();

            // Bind tag browser support dependencies
            kernel.Bind<ITagBrowserSupport>().To<TagBrowserSupport>();

            // Bind helper dependencies
            kernel.Bind<IFileSystemAccess>().To<FileSystemAccess>();
            kernel.Bind<IWebAccess>().To<WebAccess>();
            kernel.Bind<ICanIUseHelper>().To<CanIUseHelper>();
            kernel.Bind<ICrawlHelper>().To<CrawlHelper>();
            kernel.Bind<ICSSPropertyBrowserSupportHelper>().To<CSSPropertyBrowserSupportHelper>();
            kernel.Bind<ICSSUnitBrowserSupportHelper>().To<CSSUnitBrowserSupportHelper>();
            kernel.Bind<ICSSValueBrowserSupportHelper>().To<CSSValueBrowserSupportHelper>();
            kernel.Bind<IFontFaceBrowserSupportHelper>().To<FontFaceBrowserSupportHelper>();
            kernel.Bind<IHtmlAgilityHelper>().To<HtmlAgilityHelper>();
            kernel.Bind<IOverallHelper>().To<OverallHelper>();
            kernel.Bind<IPrettifier>().To<Prettifier>();
            kernel.Bind<IResourceHelper>().To<ResourceHelper>();

            tagBrowserSupport = kernel.Get<TagBrowserSupport>();
            cssPropertyBrowserSupport = kernel.Get<CSSPropertyBrowserSupportHelper>();
            crawler = kernel.Get<CrawlHelper>();
            resourceHelper = kernel.Get<ResourceHelper>();
            fontFaceHelper = kernel.Get<FontFaceBrowserSupportHelper>();
            cSSUnitBrowserSupportHelper = kernel.Get<CSSUnitBrowserSupportHelper>();
            cSSValueBrowserSupportHelper = kernel.Get<CSSValueBrowserSupportHelper>();

            this.HostsToIgnore = new List<string>();
        }


        /// <summary>
        /// The caller's kernel must be able to build each concrete helper class requested below,
        /// including whatever their constructors take; no bindings are added here.
        /// </summary>
        public ReportGenerator(IKernel kernel)
        {
            this.tagBrowserSupport = kernel.Get<TagBrowserSupport>();
            this.cssPropertyBrowserSupport = kernel.Get<CSSPropertyBrowserSupportHelper>();
            this.crawler = kernel.Get<CrawlHelper>();
            this.resourceHelper = kernel.Get<ResourceHelper>();
            this.fontFaceHelper = kernel.Get<FontFaceBrowserSupportHelper>();
            this.cSSUnitBrowserSupportHelper = kernel.Get<CSSUnitBrowserSupportHelper>();
            this.cSSValueBrowserSupportHelper = kernel.Get<CSSValueBrowserSupportHelper>();

            this.HostsToIgnore = new List<string>();
        }


        /// <summary>
        /// Generates the compatibility report for the given URL. The method parses all used resources and tests the HTML and CSS for compatibility issues in the given list of browsers. 
        /// </summary>
        /// <param name="url">URI to the webpage.</param>
        /// <param name="browsers">List of browsers in which the webpage shall be tested.</param>
        /// <returns>The report listing problems that occurred in the given browsers for the given URL.</returns>
        public Report GenerateReport(Uri url, string[] browsers, int subpages, List<LogEntry> logEntries)
        {
            Report report = new Report(url);
            // All crawler settings are applied before CrawlSubPages so the crawl runs with this
            // call's proxy, base URI, subpage limit and ignored hosts rather than those of an
            // earlier call.
            this.crawler.SetProxy(this.Proxy);
            this.crawler.ClearCache();
            this.crawler.SetBaseUri(url);
            this.crawler.SetMaxSubpages(subpages);
            this.crawler.SetHostsToIgnore(this.HostsToIgnore);
            this.crawler.CrawlSubPages();

            List<Browser> browserList = new List<Browser>();

            foreach (string browser in browsers)
            {
                // A name with no configuration yields null and is skipped without a problem being
                // recorded. If no name matches, each page report holds only resource problems and
                // no browser reports.
                var config = BrowserConfiguration.GetBrowserConfiguration(browser);

                if (config != null)
                {
                    browserList.Add(new Browser()
                    {
                        Name = config.canIUseBrowser,
                        Version = config.canIUseVersion,
                        BrowserName = config.browser
                    });
                }
            }

            // first generate report for the user-requested URL
            var pageReport = this.GeneratePageReport(url, browserList, logEntries);
            report.AddPageReport(pageReport);

            // generate page reports for each subpage
            foreach (Uri subPageUrl in this.crawler.GetSubPages())
            {
                // Only the requested page gets the caller's log entries; each subpage gets a fresh
                // empty list, so LogEntriesAvailable fires with an empty list for it.
                var subPageReport = this.GeneratePageReport(subPageUrl, browserList, new List<LogEntry>());
                report.AddPageReport(subPageReport);
            }

            return report;
        }


        /// <summary>
        /// Works on a source string instead of a crawled page, so no crawler state is involved.
        /// Every element node at any depth is checked; text and comment nodes are not. Null is
        /// passed as the URL because there is no page address.
        /// </summary>
        public List<Problem> GetHTMLCompatibilityProblems(Browser browser, string pageSource)
        {
            List<Problem> result = new List<Problem>();
            HtmlDocument html = new HtmlDocument();
            html.LoadHtml(pageSource);

            foreach (HtmlNode node in html.DocumentNode.Descendants())
            {
                if (node.NodeType == HtmlNodeType.Element)
                {
                    result.AddRange(this.tagBrowserSupport.GetTagSupport(browser, node, null));
                }
            }

            return result;
        }


        public List<Problem> GetCSSCompatibilityProblems(Browser browser, string pageSource)
        {
            List<Problem> result = new List<Problem>();

            // The parsed sheet is only walked, and the Resource below wraps the same source text
            // so the helpers get the Resource argument their signatures require.
            Stylesheet ss = new StylesheetParser(true, true, true, true).Parse(pageSource);
            Resource resource = new Resource(Resource.Type.STYLESHEET, new Uri("http://www.example.com"));

            resource.Content = pageSource;
            // Only StyleRule entries are checked, so at-rules are left out. Each declaration goes
            // through the unit, property and value checks in that order, and their problems are
            // appended in the same order.
            foreach (StyleRule sr in ss.StyleRules.OfType<StyleRule>())
            {
                foreach (Property p in sr.Style.Declarations)
                {
                    result.AddRange(this.cSSUnitBrowserSupportHelper.GetCSSUnitProblems(browser, sr, p, resource));
                    result.AddRange(this.cssPropertyBrowserSupport.GetCSSPropertyProblems(browser, sr, p, resource));
                    result.AddRange(this.cSSValueBrowserSupportHelper.GetCSSValueProblems(browser, sr, p, resource));
                }
            }

            return result;
        }


        /// <summary>
        /// Generates a report for one page.
        /// </summary>
        /// <param name="url">The URL to parse.</param>
        /// <param name="browsers">List of browsers for which a report shall be created.</param>
        /// <returns></returns>
        private PageReport GeneratePageReport(Uri url, IList<Browser> browsers, IList<LogEntry> logEntries)
        {
            PageReport rep = new PageReport(url);
            rep.LogEntries = logEntries;
            // The log event fires before any resource or browser work, so listeners see the log
            // entries first.
            LogEntriesAvailable?.Invoke(this, new LogEntriesUpdatedEventArgs(logEntries));
            // Resource problems are added to the page once, while the tag and CSS problems are
            // added per browser in the loop below.
            rep.AddProblems(this.GetResourceProblems(url));

            foreach (Browser browser in browsers)
            {
                rep.AddBrowserReport(this.GetBrowserReport(url, browser));
            }

            return rep;
        }


        /// <summary>
        /// Checks if resources are available and if they do not cause parse errors.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private Dictionary<Resource, List<Problem>> GetResourceProblems(Uri url)
        {
            Dictionary<Resource, List<Problem>> result = new Dictionary<Resource, List<Problem>>();

            // Seeds the result with the page's own entry from the HTML parse check. That entry is
            // reported through HTMLResultsAvailable and fits neither filter at the end of this
            // method.
            this.GetHTMLParseProblems(url).ToList().ForEach(x => result[x.Key] = x.Value);

            foreach (Resource r in this.crawler.ParseDocumentForResources(url))
            {
                string content = r.Content;
                // Content the crawler already supplied is used as it is; only empty or null
                // content triggers a fetch. The three flags tell Fetch whether the resource is an
                // image, a stylesheet or a frame.
                if (string.IsNullOrEmpty(content))
                {
                    if (!this.resourceHelper.Fetch(out content, r.ResourceType.Equals(Resource.Type.IMAGE), r.Location, r.ResourceType.Equals(Resource.Type.STYLESHEET), r.ResourceType.Equals(Resource.Type.FRAME), this.Proxy))
                    {
                        // resource could not be found
                        Error e = new Error();
                        e.Category = ProblemCategories.Resource;
                        e.Message = "The resource could not be loaded.";
                        // The original location string is kept, so a relative reference is
                        // reported as written.
                        e.Filename = r.Location.OriginalString;
                        if (!result.ContainsKey(r))
                        {
                            result.Add(r, new List<Problem>());
                        }
                        result[r].Add(e);
                        continue;
                    }
                    else
                    {
                        // The fetched text is stored on the resource object itself, so the
                        // stylesheet parse below and later readers of this object see it.
                        r.Content = content;
                    }
                }

                // parse css files as well
                if (r.ResourceType == Resource.Type.STYLESHEET)
                {
                    // Assignment rather than Add, so the parse result replaces any list already
                    // stored under an equal key, including an earlier load error.
                    List<Problem> p = this.GetCSSParseProblems(r);
                    result[r] = p;
                }
            }

            // Listeners get two filtered views of the same result: plain files, images and frames
            // here, and stylesheets below. The surveyed page entry is in neither view.
            this.ResourceResultsAvailable?.Invoke(this, new ReportUpdatedEventArgs(
                result.Where(o => o.Key.ResourceType.Equals(Resource.Type.FILE) || o.Key.ResourceType.Equals(Resource.Type.IMAGE) || o.Key.ResourceType.Equals(Resource.Type.FRAME)).ToDictionary(dict => dict.Key, dict => dict.Value)));
                
            // report only stylesheet problems
            this.CSSResultsAvailable?.Invoke(this, new ReportUpdatedEventArgs(
                result.Where(o => o.Key.ResourceType.Equals(Resource.Type.STYLESHEET)).ToDictionary(dict => dict.Key, dict => dict.Value)));

            return result;
        }

        private Dictionary<Resource, List<Problem>> GetHTMLParseProblems(Uri url)
        {
            // Both the parsed document and the raw source come from the crawler's state for this
            // URL, so the crawl must already have fetched it.
            HtmlAgilityPack.HtmlDocument htmlFile = this.crawler.GetDocumentForUrl(url);

            Dictionary<Resource, List<Problem>> result = new Dictionary<Resource, List<Problem>>();

            Resource surveyedDocument = new Resource(Resource.Type.SURVEYED, url);
            surveyedDocument.Content = this.crawler.GetSourceForUrl(url);

            // The page entry is added even when there are no parse errors, so every HTML result
            // contains the page with a possibly empty list.
            result.Add(surveyedDocument, new List<Problem>());

            if (htmlFile.ParseErrors.Any())
            {
                foreach (HtmlParseError hpe in htmlFile.ParseErrors)
                {
                    Error e = new Error();
                    e.Message = hpe.Reason;
                    e.Category = ProblemCategories.HTML;
                    e.Line = hpe.Line;
                    e.LinePos = hpe.LinePosition;
                    e.Source = hpe.SourceText;
                    e.Filename = url.AbsolutePath;

                    result[surveyedDocument].Add(e);
                }
            }

            // The event carries the same dictionary instance that is returned and then merged into
            // the resource results.
            this.HTMLResultsAvailable?.Invoke(this, new ReportUpdatedEventArgs(result));
            return result;
        }


        private List<Problem> GetCSSParseProblems(Resource resource)
        {
            List<Problem> result = new List<Problem>();

            // NUglify minifies the text only to collect its error list. Entries with IsError false
            // are dropped, so warnings never become problems.
            foreach (NUglify.UglifyError uglifyError in NUglify.Uglify.Css(resource.Content).Errors.Where(o => o.IsError))
            {
                Error e = new Error();
                e.Category = ProblemCategories.CSS;
                e.Line = uglifyError.StartLine;
                e.LinePos = uglifyError.StartColumn;
                e.Message = uglifyError.Message;
                e.Filename = resource.Location.OriginalString;
                result.Add(e);
            }

            return result;
        }


        private Resource GetResourceForLineNumber(int line, Dictionary<Resource, int[]> linePositions)
        {
            var result = linePositions.Where(o => o.Value[0] <= line && o.Value[1] >= line).FirstOrDefault();

            // FirstOrDefault gives a pair with a null key and value when nothing matches, and
            // comparing with that default pair detects the empty case.
            if (result.Equals(default(KeyValuePair<Resource, int[]>)))
            {
                return null;
            }
            else
            {
                return result.Key;
            }
        }


        private int GetRelativeLineNumber(int line, Dictionary<Resource, int[]> linePositions)
        {
            var result = linePositions.Where(o => o.Value[0] <= line && o.Value[1] >= line).FirstOrDefault();

            if (result.Equals(default(KeyValuePair<Resource, int[]>)))
            {
                return line;
            }
            else
            {
                return line - result.Value[0];
            }
        }


        private BrowserReport GetBrowserReport(Uri url, Browser browser)
        {
            BrowserReport report = new BrowserReport(url, browser);

            // HTML problems are added before CSS problems. The event below fires only after both
            // are in, so listeners get a complete browser report.
            report.AddProblems(this.GetBrowserHTMLProblems(url, browser));
            report.AddProblems(this.GetBrowserCSSProblems(url, browser));

            if (this.NewBrowserResultsAvailable != null)
            {
                this.NewBrowserResultsAvailable(this, new BrowserUpdatedEventArgs(report));
            }

            return report;
        }

        private Dictionary<Resource, List<Problem>> GetBrowserHTMLProblems(Uri url, Browser browser)
        {
            Dictionary<Resource, List<Problem>> result = new Dictionary<Resource, List<Problem>>();

            Resource surveyedDocument = new Resource(Resource.Type.SURVEYED, url);

            // The page is read back from the crawler rather than fetched again, so tag checks here
            // see the same document that the parse check used.
            HtmlAgilityPack.HtmlDocument htmlFile = this.crawler.GetDocumentForUrl(url);
            surveyedDocument.Content = this.crawler.GetSourceForUrl(url);

            result.Add(surveyedDocument, new List<Problem>());

            foreach (HtmlNode node in htmlFile.DocumentNode.Descendants())
            {
                if (node.NodeType == HtmlNodeType.Element)
                {
                    // Unlike GetHTMLCompatibilityProblems, the page URL is passed through to the
                    // tag check.
                    result[surveyedDocument].AddRange(this.tagBrowserSupport.GetTagSupport(browser, node, url));
                }
            }

            return result;
        }


        private Dictionary<Resource, List<Problem>> GetBrowserCSSProblems(Uri url, Browser browser)
        {
            Dictionary<Resource, List<Problem>> result = new Dictionary<Resource, List<Problem>>();

            // Resources are listed again from the crawler for every browser. Only stylesheets with
            // content get an entry, so images, frames and other files never appear in this result.
            foreach (Resource resource in this.crawler.ParseDocumentForResources(url))
            {
                if (!String.IsNullOrEmpty(resource.Content))
                {
                    string content = resource.Content;

                    // Always false here, because the enclosing if already requires non-empty content. This
                    // fetch branch never runs, so a resource that was not fetched and stored
                    // earlier is skipped rather than fetched.
                    if (String.IsNullOrEmpty(content))
                    {
                        // fetch the parsed resource from the webserver
                        if (!this.resourceHelper.Fetch(out content, resource.ResourceType.Equals(Resource.Type.IMAGE), resource.Location, resource.ResourceType.Equals(Resource.Type.STYLESHEET), resource.ResourceType.Equals(Resource.Type.FRAME), this.Proxy))
                        {
                            // can't fetch
                            continue;
                        }
                        else
                        {
                            resource.Content = content;
                        }
                    }

                    // For all resource types, check the source for unsupported HTML/CSS/File features (will be read from canIUse data)
                    if (resource.ResourceType == Resource.Type.STYLESHEET)
                    {
                        // CSS parsing
                        Stylesheet ss = new StylesheetParser(true, true, true, true).Parse(resource.Content);

                        #region FontFace Rules

                        // The font-face problems create the list that the style-rule loop below appends to. If
                        // the same resource appears twice, the second pass keeps the first list
                        // and adds its rule problems to it again.
                        if (!result.ContainsKey(resource))
                        {
                            // The font-face problems become the list that the style-rule checks
                            // below append to, so for each stylesheet the font-face problems come
                            // first.
                            result.Add(resource, this.fontFaceHelper.GetFontFaceProblems(browser, ss.FontfaceSetRules.ToList(), resource.Location));
                        }

                        #endregion

                        #region StyleRules

                        // Each declaration of each style rule goes through the unit, property and
                        // value checks in that order. Their problems are appended to this
                        // stylesheet's list.
                        foreach (StyleRule sr in ss.StyleRules.OfType<StyleRule>())
                        {
                            foreach (Property p in sr.Style.Declarations)
                            {
                                result[resource].AddRange(this.cSSUnitBrowserSupportHelper.GetCSSUnitProblems(browser, sr, p, resource));
                                result[resource].AddRange(this.cssPropertyBrowserSupport.GetCSSPropertyProblems(browser, sr, p, resource));
                                result[resource].AddRange(this.cSSValueBrowserSupportHelper.GetCSSValueProblems(browser, sr, p, resource));
                            }
                        }

                        #endregion
                    }
                } // if
            } // foreach resource

            // Stylesheets with no problems are still present with an empty list.
            return result;
        }
    }
}
