using System;
using System.Collections.Generic;
using System.Linq;
using RalmeNex.Reporting.Data.DataClasses;
using RalmeNex.Reporting.Data.Elements;
using RalmeNex.Reporting.Shared;
using HtmlAgilityPack;
using Newtonsoft.Json;

namespace RalmeNex.Reporting.Helper
{
    /// <summary>
    /// Reports browser-support problems for a single HTML node, using tag and attribute lookups
    /// keyed by support-data feature names.
    /// </summary>
    public class TagBrowserSupport : ITagBrowserSupport
    {
        private readonly IFileSystemAccess access;
        private readonly ICanIUseHelper caniUseDataHelper;
        private readonly IOverallHelper overallHelper;

        private Dictionary<string, string> tagToCaniuseMap = new Dictionary<string, string>();
        private string[] handledTags;

        public TagBrowserSupport(IFileSystemAccess access, ICanIUseHelper caniUseDataHelper, IOverallHelper overallHelper)
        {
            this.access = access;
            this.caniUseDataHelper = caniUseDataHelper;
            this.overallHelper = overallHelper;

            // Both mapping files are read and parsed once per instance, in the constructor, so a
            // missing or malformed file fails construction rather than a later check.
            this.tagToCaniuseMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(access.ReadFromFile("tagToCaniuseMap.json"));
            this.handledTags = JsonConvert.DeserializeObject<string[]>(access.ReadFromFile("handledTags.json"));
        }

        public List<Problem> GetTagSupport(Browser browser, HtmlNode node, Uri url)
        {
            List<Problem> result = new List<Problem>();

            // Tags absent from handledTags return an empty list at once, so their attributes are
            // never checked either, not even the global hidden and dataset ones.
            if (!handledTags.Contains(node.OriginalName.ToLower()))
            {
                return result;
            }

            // The returned data is not used below; support is looked up through overallHelper
            // instead.
            CanIUseData caniuse = this.caniUseDataHelper.GetCanIUseData();
            // A handled tag without a map entry skips the tag-level check but still goes on to the
            // attribute checks below.
            if (this.tagToCaniuseMap.ContainsKey(node.OriginalName.ToLower()))
            {
                string caniusekey = this.tagToCaniuseMap[node.OriginalName.ToLower()];
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, caniusekey);
                // y is fully support
                // n is not supported
                // a is partial support
                // p is polyfill available
                if (!supported.Equals("y"))
                {
                    Error error = new Error();
                    error.Category = ProblemCategories.Specs;
                    error.Line = node.Line;
                    error.LinePos = node.LinePosition;
                    // Keeps the snippet to 100 characters plus a "[...]" marker; a 250-character
                    // element becomes its first 100 characters followed by "[...]".
                    error.Source = node.OuterHtml.Length > 100 ? node.OuterHtml.Substring(0, 100) + "[...]" : node.OuterHtml;
                    // A null url gives an empty file name rather than an exception.
                    error.Filename = url == null ? string.Empty : url.AbsoluteUri;

                    // An "a" result gets the partial text, as in the attribute checks, and every
                    // other non-"y" result gets the not-supported text.
                    if (supported.Equals("a"))
                    {
                        error.Message = node.OriginalName + " tag is only partially supported by the browser.";
                    }
                    else
                    {
                        error.Message = node.OriginalName + " tag is not supported by the browser.";
                    }

                    // The tag link uses the feat anchor with the mapped key, while attribute links
                    // use a search anchor.
                    error.MoreInformationLink = "http://caniuse.com/#feat=" + caniusekey;

                    result.Add(error);
                }
            }

            result.AddRange(GetAttributesSupport(browser, node));

            return result;
        }

        /// <summary>
        /// Runs the checks shared by all tags first, then the tag-specific checks, all adding to
        /// one list.
        /// </summary>
        private List<Problem> GetAttributesSupport(Browser browser, HtmlNode node)
        {
            List<Problem> result = new List<Problem>();

            TestAnyTagAttributes(browser, node, result);

            switch(node.OriginalName.ToLower())
            {
                case "video":
                    TestVideoTagAttributes(browser, node, result);
                    break;
                // A source element can sit inside either video or audio, so both media-format
                // checks run against its src.
                case "source":
                    TestVideoTagAttributes(browser, node, result);
                    TestAudioTagAttributes(browser, node, result);
                    break;
                case "audio":
                    TestAudioTagAttributes(browser, node, result);
                    break;
                case "track":
                    TestTrackTagAttributes(browser, node, result);
                    break;
                case "form":
                    TestFormTagAttributes(browser, node, result);
                    break;
                case "input":
                    TestInputTagAttributes(browser, node, result);
                    break;
                case "textarea":
                    TestTextareaTagAttributes(browser, node, result);
                    break;
                case "object":
                    TestObjectOrEmbedTagAttributes(browser, node, result);
                    break;
                case "embed":
                    TestObjectOrEmbedTagAttributes(browser, node, result);
                    break;
                case "img":
                    TestImgTagAttributes(browser, node, result);
                    break;
                case "script":
                    TestScriptTagAttributes(browser, node, result);
                    break;
                case "iframe":
                    TestIframeTagAttributes(browser, node, result);
                    break;
                case "a":
                    TestATagAttributes(browser, node, result);
                    break;
                case "mask":
                    TestMaskTagAttributes(browser, node, result);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Checks attributes that are valid on any element; presence alone triggers the lookup,
        /// whatever the value.
        /// </summary>
        private void TestAnyTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "hidden"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "hidden");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "hidden", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "dataset"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "dataset");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "dataset", supported.Equals("a"));
                }
            }
        }

        private void TestIframeTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "sandbox"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "iframesandbox");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "sandbox", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "seamless"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "iframeseamless");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "seamless", supported.Equals("a"));
                }
            }
        }

        private void TestScriptTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "async"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "scriptasync");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "async", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "defer"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "scriptdefer");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "defer", supported.Equals("a"));
                }
            }
        }

        /// <summary>
        /// Only a lower-case ".svg" ending matches, because this src is not lower-cased first as
        /// the media checks do. The error names the src value itself, not the attribute.
        /// </summary>
        private void TestImgTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "src"))
            {
                // The attribute is known to exist here, but its Value can still be empty, which
                // simply fails the EndsWith test.
                string value = node.Attributes["src"].Value;
                if (value.EndsWith(".svg"))
                {
                    string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "svgimg");
                    if (!supported.Equals("y"))
                    {
                        GenerateAttributeError(node, result, value, supported.Equals("a"));
                    }
                }
            }

            if (IsAttributeAvailable(node, "srcset"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "srcset");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "srcset", supported.Equals("a"));
                }
            }
        }

        private void TestObjectOrEmbedTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "data"))
            {
                string value = node.Attributes["data"].Value;
                // Matches both an .svg file name and values holding "/svg", as in an image/svg
                // MIME-like path.
                if (value.EndsWith(".svg") || value.Contains("/svg"))
                {
                    string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "svg");
                    if (!supported.Equals("y"))
                    {
                        GenerateAttributeError(node, result, value, supported.Equals("a"));
                    }
                }
            }
        }

        private void TestInputTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "required"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "formvalidation");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "required", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "max-length"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "formvalidation");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "max-length", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "pattern"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "formvalidation");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "pattern", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "placeholder"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "inputplaceholder");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "placeholder", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "multiple"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "inputfilemultiple");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "multiple", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "spellcheck"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "spellcheckattribute");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "spellcheck", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "autofocus"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "autofocus");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "autofocus", supported.Equals("a"));
                }
            }

            // Only one type value can match, so at most one type error is added per input.
            // Comparison is case-sensitive, so "Date" is not checked.
            if (IsAttributeAvailable(node, "type"))
            {
                string value = node.Attributes["type"].Value;
                if (value == "range")
                {
                    string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "inputrange");
                    if (!supported.Equals("y"))
                    {
                        GenerateAttributeError(node, result, "range", supported.Equals("a"));
                    }
                }
                else if(value == "date" || value == "time")
                {
                    string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "inputdatetime");
                    if (!supported.Equals("y"))
                    {
                        // Date and time share one support key; the message names whichever value
                        // was found.
                        GenerateAttributeError(node, result, value, supported.Equals("a"));
                    }
                }
                else if(value == "color")
                {
                    string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "inputcolor");
                    if (!supported.Equals("y"))
                    {
                        GenerateAttributeError(node, result, "color", supported.Equals("a"));
                    }
                }
                else if (value == "number")
                {
                    string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "inputnumber");
                    if (!supported.Equals("y"))
                    {
                        GenerateAttributeError(node, result, "number", supported.Equals("a"));
                    }
                }
            }
        }

        private void TestTextareaTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "required"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "formvalidation");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "required", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "max-length"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "formvalidation");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "max-length", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "pattern"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "formvalidation");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "pattern", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "spellcheck"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "spellcheckattribute");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "spellcheck", supported.Equals("a"));
                }
            }

            if (IsAttributeAvailable(node, "autofocus"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "autofocus");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "autofocus", supported.Equals("a"));
                }
            }
        }

        private void TestFormTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "novalidate"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "formvalidation");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "novalidate", supported.Equals("a"));
                }
            }
        }

        /// <summary>
        /// src is lower-cased before the extension test so ".MP4" and ".mp4" are treated alike; the
        /// error then shows the lower-cased value.
        /// </summary>
        private void TestVideoTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "src"))
            {
                string value = node.Attributes["src"].Value;
                // An empty src is skipped instead of being looked up.
                if (!string.IsNullOrEmpty(value))
                {
                    value = value.ToLower();
                    if (value.EndsWith(".webm"))
                    {
                        string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "webm");
                        if (!supported.Equals("y"))
                        {
                            GenerateAttributeError(node, result, value, supported.Equals("a"));
                        }
                    }
                    else if (value.EndsWith(".ogv") || value.EndsWith(".ogg"))
                    {
                        string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "ogv");
                        if (!supported.Equals("y"))
                        {
                            GenerateAttributeError(node, result, value, supported.Equals("a"));
                        }
                    }
                    else if(value.EndsWith(".mv4") || value.EndsWith(".mp4"))
                    {
                        string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "mpeg4");
                        if (!supported.Equals("y"))
                        {
                            GenerateAttributeError(node, result, value, supported.Equals("a"));
                        }
                    }
                }
            }
        }

        private void TestAudioTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "src"))
            {
                string value = node.Attributes["src"].Value;
                if (!string.IsNullOrEmpty(value))
                {
                    value = value.ToLower();
                    if (value.EndsWith(".opus"))
                    {
                        string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "opus");
                        if (!supported.Equals("y"))
                        {
                            GenerateAttributeError(node, result, value, supported.Equals("a"));
                        }
                    }
                }
            }
        }

        private void TestTrackTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "src"))
            {
                string value = node.Attributes["src"].Value;
                if (!string.IsNullOrEmpty(value))
                {
                    value = value.ToLower();
                    if (value.EndsWith(".vtt"))
                    {
                        string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "webvtt");
                        if (!supported.Equals("y"))
                        {
                            GenerateAttributeError(node, result, value, supported.Equals("a"));
                        }
                    }
                }
            }
        }

        private void TestATagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "download"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "download");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "download", supported.Equals("a"));
                }
            }
        }

        private void TestMaskTagAttributes(Browser browser, HtmlNode node, List<Problem> result)
        {
            if (IsAttributeAvailable(node, "mask-type"))
            {
                string supported = this.overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "cssmask");
                if (!supported.Equals("y"))
                {
                    GenerateAttributeError(node, result, "mask-type", supported.Equals("a"));
                }
            }
        }

        /// <summary>
        /// True when the attribute is present, even with an empty value such as a bare async.
        /// </summary>
        private static bool IsAttributeAvailable(HtmlNode node, string attribute)
        {
            return node.Attributes[attribute] != null;
        }

        /// <summary>
        /// Builds one attribute error. Unlike tag errors, no Filename is set here, so the caller
        /// cannot take it from this object.
        /// </summary>
        private static void GenerateAttributeError(HtmlNode node, List<Problem> result, string attribute, bool partial)
        {
            Error error = new Error();
            error.Category = ProblemCategories.Specs;
            error.Line = node.Line;
            error.LinePos = node.LinePosition;
            error.Source = node.OuterHtml.Length > 100 ? node.OuterHtml.Substring(0, 100) + "[...]" : node.OuterHtml;
            if (partial)
            {
                error.Message = "This attribute is only partially supported by this browser: " + attribute;
            }
            else
            {
                error.Message = "This attribute is not supported by this browser: " + attribute;
            }

            // The search anchor uses the reported text, which for media checks is the full src
            // value rather than a feature key.
            error.MoreInformationLink = "http://caniuse.com/#search=" + attribute;

            result.Add(error);
        }
    }
}
