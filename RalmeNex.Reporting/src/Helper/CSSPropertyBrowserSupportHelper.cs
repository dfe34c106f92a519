/*
 * Reports CSS browser-support problems one property at a time. The constructor loads a JSON map
 * from CSS property names to Can I Use feature tags. GetCSSPropertyProblems looks the property up
 * and asks the overall helper for the support code of the given browser and version. For "n", "a"
 * or "p" it builds one Error through GenerateErrorMessage. That error takes its line from a scan
 * of the resource text starting at the rule's start line, and its information link from the tag
 * after AddDashesToTag rewrites it into the site's feature id.
 */
using RalmeNex.Reporting.Data.Elements;
using RalmeNex.Reporting.Shared;
using ExCSS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RalmeNex.Reporting.Helper
{
    public class CSSPropertyBrowserSupportHelper : ICSSPropertyBrowserSupportHelper
    {
        private readonly IFileSystemAccess access;
        private readonly IOverallHelper overallHelper;

        /// <summary>
        /// Keys are property names as they appear in the stylesheet and values are feature tags; a
        /// property missing from the map yields an empty list.
        /// </summary>
        public IDictionary<string, string> propertyToCanIUseMap { get; set; }

        public CSSPropertyBrowserSupportHelper(IFileSystemAccess access, IOverallHelper overallHelper)
        {
            // The map is read through the injected access argument before the fields are assigned;
            // malformed JSON makes construction throw.
            propertyToCanIUseMap = JsonConvert.DeserializeObject<IDictionary<string, string>>(access.ReadFromFile("propertyToCanIUseMap.json"));
            this.access = access;
            this.overallHelper = overallHelper;
        }

        public List<Problem> GetCSSPropertyProblems(Browser browser, StyleRule rule, Property property, Resource resource)
        {
            List<Problem> result = new List<Problem>();

            string propertyName = property.Name;

            if (propertyToCanIUseMap.ContainsKey(propertyName))
            {
                string tag = propertyToCanIUseMap[propertyName];
                // The helper returns only the first letter code of the stored value, and it falls
                // back to "y" when the lookup fails, so an unknown tag, browser or version reports
                // nothing.
                string support = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, tag);

                // Only the codes "y", "n", "a" (partial) and "p" are handled. Any other value
                // returns an empty list, just as "y" does.
                if (support.Equals("y"))
                {
                    return result;
                }
                else if (support.Equals("n"))
                {
                    GenerateErrorMessage(rule, result, "This property is not supported by this browser: ", propertyName, resource.Content, resource.Location.AbsoluteUri, tag);
                }
                else if (support.Equals("a") || support.Equals("p"))
                {
                    GenerateErrorMessage(rule, result, "This property is only partially supported by this browser: ", propertyName, resource.Content, resource.Location.AbsoluteUri, tag);
                }
            }

            return result;
        }

        public static void GenerateErrorMessage(StyleRule rule, List<Problem> result, string message, string property, string content, string filename, string tag)
        {
            Error error = new Error();
            error.Category = ProblemCategories.CSS3;
            // Line numbers are 1-based: the scan starts at the rule's start line and picks the
            // first line that names the property.
            error.Line = GetPropertyLine(content, rule.StylesheetText.Range.Start.Line, property);
            // The column is the rule's start column, not the property's.
            error.LinePos = rule.StylesheetText.Range.Start.Column;
            // Source holds the whole rule's CSS text, not just the one declaration.
            error.Source = rule.ToCss();
            error.Message = message + property;
            error.Filename = filename;
            // Tags that differ from the site's feature id are rewritten, for example "cssgrid"
            // becomes "css-grid"; any other tag passes through unchanged.
            tag = AddDashesToTag(tag);
            error.MoreInformationLink = "http://caniuse.com/#feat=" + tag;
            result.Add(error);
        }

        private static string AddDashesToTag(string tag)
        {
            switch (tag)
            {
                case "cssfilter":
                    return "css-filters";
                case "cssmask":
                    return "css-masks";
                case "backgroundimgopts":
                    return "background-img-opts";
                case "borderimage":
                    return "border-image";
                case "borderradius":
                    return "border-radius";
                case "css3boxsizing":
                    return "css3-boxsizing";
                case "css3color":
                    return "css3-colors";
                case "css3cursorsnewer":
                    return "css3-cursors-newer";
                case "cssanimation":
                    return "css-animation";
                case "cssbackgroundblendmode":
                    return "css-backgroundblendmode";
                case "cssboxshadow":
                    return "css-boxshadow";
                case "cssclippath":
                    return "css-clip-path";
                case "cssfontstretch":
                    return "css-font-stretch";
                case "cssgradients":
                    return "css-gradients";
                case "cssgrid":
                    return "css-grid";
                case "csshyphens":
                    return "css-hyphens";
                case "cssimageorientation":
                    return "css-image-orientation";
                case "cssresize":
                    return "css-resize";
                case "cssshapes":
                    return "css-shapes";
                case "csstextshadow":
                    return "css-textshadow";
                case "csstouchaction":
                    return "css-touch-action";
                case "csstransitions":
                    return "css-transitions";
                case "textdecoration":
                    return "text-decoration";
                case "textsizeadjust":
                    return "text-size-adjust";
                default:
                    return tag;
            }
        }
        
        private static int GetPropertyLine(string content, int lineNo, string property)
        {
            string[] lines = content.Split('\n');

            for (int i = lineNo - 1; i < lines.Length; i++)
            {
                if (lines[i].IndexOf(property, StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    return i + 1;
                }
            }

            return lineNo;
        }
    }
}
