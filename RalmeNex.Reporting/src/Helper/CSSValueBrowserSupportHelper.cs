using System;
using System.Collections.Generic;
using System.Linq;

using RalmeNex.Reporting.Data.Elements;
using RalmeNex.Reporting.Shared;
using ExCSS;
using RalmeNex.Shared.Interfaces;

namespace RalmeNex.Reporting.Helper
{
    public class CSSValueBrowserSupportHelper : ICSSValueBrowserSupportHelper
    {
        private readonly IOverallHelper overallHelper;

        public CSSValueBrowserSupportHelper(IOverallHelper overallHelper)
        {
            this.overallHelper = overallHelper;
        }



        /// <summary>
        /// The checks are independent, so one value can yield several errors.
        /// "linear-gradient(rgba(0,0,0,.5),#fff)" reports both color and gradient problems. The
        /// lookup keys ("css3color") differ from the link tags ("css3-color").
        /// </summary>
        public List<Problem> GetCSSValueProblems(Browser browser, ExCSS.StyleRule rule, ExCSS.Property property, Resource resource)
        {
            
            List<Problem> result = new List<Problem>();

            var term = property.Original;

            if (term == null)
            {
                return result;
            }
            String currentValue = term.ToString();

            //Handle HSL, HSLA, RGBA color methods
            if (currentValue.Contains("hsl(") || currentValue.Contains("rgba(") || currentValue.Contains("hsla("))
            {
                string value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "css3color");
                if (!value.Equals("y"))
                {
                    GenerateErrorMessage(rule, result, currentValue, resource.Content, resource.Location.AbsoluteUri, "css3-color", value.Equals("a"));
                }
            }

            //Handle CSS Grid
            if (property.Name.Equals("display") && currentValue.Equals("grid"))
            {
                string value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "cssgrid");
                if (!value.Equals("y"))
                {
                    GenerateErrorMessage(rule, result, currentValue, resource.Content, resource.Location.AbsoluteUri, "css-grid", value.Equals("a"));
                }
            }

            if (property.Name.Equals("display"))
            {
                if (currentValue.Equals("flex") || currentValue.Equals("inline-flex"))
                {
                    string value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "flexbox");
                    if (!value.Equals("y"))
                    {
                        GenerateErrorMessage(rule, result, currentValue, resource.Content, resource.Location.AbsoluteUri, "flexbox", value.Equals("a"));
                    }
                }
            }

            if (property.Name.Equals("cursor"))
            {
                if (currentValue.Equals("zoom-in") || currentValue.Equals("zoom-out"))
                {
                    string value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "css3cursorsnewer");
                    if (!value.Equals("y"))
                    {
                        GenerateErrorMessage(rule, result, currentValue, resource.Content, resource.Location.AbsoluteUri, "css3-cursors-newer", value.Equals("a"));
                    }
                }
            }

            //Handle calc
            if (currentValue.Contains("calc"))
            {
                string value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "calc");
                if (!value.Equals("y"))
                {
                    GenerateErrorMessage(rule, result, currentValue, resource.Content, resource.Location.AbsoluteUri, "calc", value.Equals("a"));
                }
            }
            if (currentValue.Contains("linear-gradient") || currentValue.Contains("radial-gradient"))
            {
                string value = overallHelper.GetCanIUseSupportedDynamic(browser.Name, browser.Version, "cssgradients");
                if (!value.Equals("y"))
                {
                    GenerateErrorMessage(rule, result, currentValue, resource.Content, resource.Location.AbsoluteUri, "css-gradients", value.Equals("a"));
                }
            }

            
            return result;
        }


        private static void GenerateErrorMessage(ExCSS.StyleRule rule, List<Problem> result, String value, String content, String filename, String tag, bool partial)
        {
            Error error = new Error();
            error.Category = ProblemCategories.CSS;
            error.Line = GetValueLine(content, rule.StylesheetText.Range.Start.Line, value);
            error.LinePos = rule.StylesheetText.Range.Start.Column;
            error.Source =rule.ToCss();
                
            if (partial)
            {
                error.Message = "This value is only partially supported by this browser: " + value;
            }
            else
            {
                error.Message = "This value is not supported by this browser: " + value;
            }
            error.Filename = filename;
            error.MoreInformationLink = "http://caniuse.com/#feat=" + tag;
            result.Add(error);
        }

        /// <summary>
        /// The value is searched as one string. A value the stylesheet spreads over several lines
        /// is never found on a single line, so the rule's own line is returned.
        /// </summary>
        private static int GetValueLine(String content, int lineNo, String values)
        {
            String[] split = content.Split('\n');
            for (int i = lineNo - 1; i < split.Length; i++)
            {
                String currentLine = split[i];
                if (currentLine.IndexOf(values, StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    return i + 1;
                }
            }
            return lineNo;
        }
    }
}
