/*
 * Shows the results of a page analysis in an Eto scrollable view: a summary panel plus HTML, CSS,
 * console log, resource and browser compatibility panels, with one button per panel that switches
 * between them through TogglePanels. Outside code drives it through the view interface: ResetUI
 * puts every count back to "?" and disables the buttons, then the Show methods fill each panel and
 * write its count onto the button and the summary label, and the Toggle methods enable buttons
 * again. Most public methods queue their work with Application.Instance.AsyncInvoke so they can be
 * called off the UI thread, while ResetUI and the click handlers touch controls directly. Flagged
 * source lines are rendered as HTML pages in WebViews, each showing a window of up to eleven lines
 * around the problem, with the SyntaxHighlighter scripts highlighting the flagged line. User
 * actions leave the control through the CreatePDF, RefreshResults, NewTest and RequestVisiblity
 * events.
 */
using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using RalmeNex.Reporting.Data.Elements;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RalmeNex.UI.Eto.Controls
{
    /// <summary>
    /// The control properties below are filled by XamlReader.Load in the constructor, so they are
    /// null before that call and each name has to match an element in the markup loaded for this
    /// class.
    /// </summary>
    public class AnalyticsResultsControl : BaseScrollable, IAnalyticsResultsView
    {
        public Label LabelUrl { get; set; }
        public Label lblNoCompatibilityProblemsLabelUrl { get; set; }
        public ProgressBar progressBar { get; set; }
        public Button btnPDF { get; set; }
        public Button btnUpdate { get; set; }
        public Button btnSummary { get; set; }
        public Button btnHtml { get; set; }
        public Button btnCSS { get; set; }
        public Button btnLogEntries { get; set; }
        public Button btnResources { get; set; }
        public Button btnCompatibility { get; set; }

        public Panel panelSummary { get; set; }
        public Label SummaryHeadline { get; set; }
        public ImageView picHTML { get; set; }
        public Label lblHTMLSummary { get; set; }
        public Label PossibleHTML { get; set; }
        public ImageView picCSS { get; set; }
        public Label lblCSSSummary { get; set; }
        public Label PossibleCSS { get; set; }
        public ImageView picLogEntry { get; set; }
        public Label lblLogEntrySummary { get; set; }
        public Label PossibleLogEntry { get; set; }
        public ImageView picResources { get; set; }
        public Label lblResourcesSummary { get; set; }
        public Label PossibleResource { get; set; }
        public ImageView picCompatiblity { get; set; }
        public Label lblCompatibilitySummary { get; set; }
        public Label PossibleCompatibility { get; set; }

        public StackLayout panelHtml { get; set; }
        public Label lblNoHtmlProblems { get; set; }

        public StackLayout panelCSS { get; set; }
        public Label lblNoCSSProblems { get; set; }

        public StackLayout panelLogEntries { get; set; }
        public Label lblNoLogEntriesProblems { get; set; }

        public StackLayout panelResources { get; set; }
        public Label lblNoResourceProblems { get; set; }

        public StackLayout panelCompatibility { get; set; }
        public Label lblNoCompatibilityProblems { get; set; }
        public TabControl tabBrowsers { get; set; }

        public Label CompatibilityDataLabel { get; set; }
        public Button btnNewTest { get; set; }

        /// <summary>
        /// The getter uses Invoke, which blocks until the UI thread returns the value. The setter
        /// uses AsyncInvoke, which only queues the change, so reading right after a set from a
        /// background thread can still return the old value.
        /// </summary>
        public int ProgressMax { get { return Application.Instance.Invoke(() => progressBar.MaxValue); } set { Application.Instance.AsyncInvoke(() => progressBar.MaxValue = value); } }

        public int ProgressValue { get { return Application.Instance.Invoke(() => progressBar.Value); } set { Application.Instance.AsyncInvoke(() => progressBar.Value = value); } }

        /// <summary>
        /// The property is write-only and sets the headline label. Text longer than 60 characters
        /// is cut to its first 59, so a 75-character address shows 59 characters and one of exactly
        /// 60 stays whole.
        /// </summary>
        public string Url
        {
            set
            {
                if (value.Length > 60)
                    LabelUrl.Text = value.Substring(0, 59);
                else
                    LabelUrl.Text = value;
            }
        }

        /// <summary>
        /// Raised by btnPDF_Click with the file name picked in the save dialog. The PDF button then
        /// stays disabled and labelled as generating until PdfDone runs.
        /// </summary>
        public event EventHandler<PDFEventArgs> CreatePDF;
        public event EventHandler RefreshResults;
        /// <summary>
        /// Raised by SetVisibility on the UI thread, and only when the control is being shown.
        /// </summary>
        public event EventHandler RequestVisiblity;

        public event EventHandler NewTest;


        public AnalyticsResultsControl()
        {
            // Binds the markup to this instance and assigns the named controls to the properties
            // above. Every later line in the constructor depends on this having run.
            XamlReader.Load(this);
            // On Mac64 the background is left at the platform default. Every other platform gets
            // white.
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac64)
                this.BackgroundColor = Colors.White;

            btnPDF.Text = Texte.Save_PDF;
            btnUpdate.Text = Texte.Refresh;
            btnNewTest.Text = Texte.New_Test;
            // The URL headline is drawn bold and four points larger than its markup font.
            var font = new Font(LabelUrl.Font.Family, LabelUrl.Font.Size + 4, FontStyle.Bold);
            LabelUrl.Font = font;

            btnSummary.Text = Texte.Summary;
            btnHtml.Text = Texte.HTML;
            btnCSS.Text = Texte.CSS;
            btnLogEntries.Text = Texte.LogEntries;
            btnResources.Text = Texte.Resources;
            btnCompatibility.Text = Texte.Compatibility;

            // Icons are looked up by resource name. The summary panel uses the "-small" variants
            // of the same names further down.
            btnSummary.Image = ResourcesHelper.GetPngFromResourceFile("summary-icon");
            btnHtml.Image = ResourcesHelper.GetPngFromResourceFile("html-icon");
            btnCSS.Image = ResourcesHelper.GetPngFromResourceFile("css-icon");
            btnLogEntries.Image = ResourcesHelper.GetPngFromResourceFile("console-icon");
            btnResources.Image = ResourcesHelper.GetPngFromResourceFile("Downloads-icon");
            btnCompatibility.Image = ResourcesHelper.GetPngFromResourceFile("browsers-icon");

            // The named style is applied to each of the six panel buttons.
            btnSummary.Style = "image-button";
            btnHtml.Style = "image-button";
            btnCSS.Style = "image-button";
            btnLogEntries.Style = "image-button";
            btnResources.Style = "image-button";
            btnCompatibility.Style = "image-button";

            CompatibilityDataLabel.Text = Texte.CanIUse;

            this.SummaryHeadline.Font = new Font(this.SummaryHeadline.Font.Family, this.SummaryHeadline.Font.Size + 4, FontStyle.Bold);
            this.SummaryHeadline.Text = Texte.Summary;
            this.PossibleHTML.Text = Texte.Possible_HTML;
            this.PossibleCompatibility.Text = Texte.Possible_Compatibility;
            this.PossibleCSS.Text = Texte.Possible_CSS;
            this.PossibleLogEntry.Text = Texte.Possible_JavaScript;
            this.PossibleResource.Text = Texte.Possible_Resources;

            // The first line enlarges lblNoCompatibilityProblems by 2, and the next four lines
            // take that already enlarged font as their base. With a markup size of 10, the
            // compatibility label ends at 12 bold and the other four labels at 14 bold.
            this.lblNoCompatibilityProblems.Font = new Font(this.lblNoCompatibilityProblems.Font.Family, this.lblNoCompatibilityProblems.Font.Size + 2, FontStyle.Bold);
            this.lblNoCSSProblems.Font = new Font(this.lblNoCompatibilityProblems.Font.Family, this.lblNoCompatibilityProblems.Font.Size + 2, FontStyle.Bold);
            this.lblNoHtmlProblems.Font = new Font(this.lblNoCompatibilityProblems.Font.Family, this.lblNoCompatibilityProblems.Font.Size + 2, FontStyle.Bold);
            this.lblNoLogEntriesProblems.Font = new Font(this.lblNoCompatibilityProblems.Font.Family, this.lblNoCompatibilityProblems.Font.Size + 2, FontStyle.Bold);
            this.lblNoResourceProblems.Font = new Font(this.lblNoCompatibilityProblems.Font.Family, this.lblNoCompatibilityProblems.Font.Size + 2, FontStyle.Bold);

            this.lblNoCompatibilityProblems.Text = Texte.NoCompatiblityProblems;
            this.lblNoCSSProblems.Text = Texte.NoCssProblems;
            this.lblNoHtmlProblems.Text = Texte.NoHTMLProblems;
            this.lblNoLogEntriesProblems.Text = Texte.NoJSProblems;
            this.lblNoResourceProblems.Text = Texte.NoResourceProblems;

            this.picHTML.Image = ResourcesHelper.GetPngFromResourceFile("html-icon-small");
            this.picCompatiblity.Image = ResourcesHelper.GetPngFromResourceFile("browsers-icon-small");
            this.picCSS.Image = ResourcesHelper.GetPngFromResourceFile("css-icon-small");
            this.picLogEntry.Image = ResourcesHelper.GetPngFromResourceFile("console-icon-small");
            this.picResources.Image = ResourcesHelper.GetPngFromResourceFile("Downloads-icon-small");
        }
        
        /// <summary>
        /// Removes every browser tab. ShowCompatibilityProblems only adds pages, so tabs from an
        /// earlier run stay visible unless this is queued first.
        /// </summary>
        public void ClearCompatibilityProblems()
        {
            Application.Instance.AsyncInvoke(() =>
            {
                this.tabBrowsers.Pages.Clear();
            });
        }

        /// <summary>
        /// Empties the CSS panel, including the tab control or "no problems" label that
        /// ShowCSSProblems added. Without it, a second call to that method stacks a second set
        /// below the first.
        /// </summary>
        public void ClearCSSProblems()
        {
            Application.Instance.AsyncInvoke(() =>
            {
                this.panelCSS.Items.Clear();
            });
        }

        public void ClearHTMLProblems()
        {
            Application.Instance.AsyncInvoke(() =>
            {
                this.panelHtml.Items.Clear();
            });
        }

        public void ClearLogProblems()
        {
            Application.Instance.AsyncInvoke(() =>
            {
                this.panelLogEntries.Items.Clear();
            });
        }

        public void ClearResourceProblems()
        {
            Application.Instance.AsyncInvoke(() =>
            {
                this.panelResources.Items.Clear();
            });
        }
        
        /// <summary>
        /// Undoes the state btnPDF_Click sets after raising CreatePDF, restoring the button label
        /// and making the button clickable again.
        /// </summary>
        public void PdfDone()
        {
            Application.Instance.AsyncInvoke(() =>
            {
                this.btnPDF.Text = Texte.Save_PDF;
                this.btnPDF.Enabled = true;
            });
        }

        /// <summary>
        /// Unlike most methods here, this sets controls directly instead of queueing the changes,
        /// so it has to be called on the UI thread.
        /// </summary>
        public void ResetUI(int browserCount)
        {
            this.progressBar.Value = 0;
            // The bar gets four fixed steps plus one per browser, so three browsers give a maximum
            // of 7. ShowResourceProblems advances the bar by one.
            this.progressBar.MaxValue = 4 + browserCount;
            // TogglePanels shows the summary and enables every panel button, so the disabling
            // lines that follow must come after this call or the buttons would stay enabled.
            TogglePanels(panelSummary, btnSummary);
            this.btnCompatibility.Enabled = false;
            this.btnSummary.Enabled = false;
            this.btnHtml.Enabled = false;
            this.btnCSS.Enabled = false;
            this.btnLogEntries.Enabled = false;
            this.btnResources.Enabled = false;
            // "(?)" marks each count as pending until the matching Show method replaces it with a
            // number. The summary button gets a blank second line so all the buttons keep two
            // lines of text.
            this.btnCompatibility.Text = Texte.Compatibility + Environment.NewLine + @"(?)";
            this.btnSummary.Text = Texte.Summary + Environment.NewLine + @" ";
            this.btnHtml.Text = Texte.HTML + Environment.NewLine + @"(?)";
            this.btnCSS.Text = Texte.CSS + Environment.NewLine + @"(?)";
            this.btnResources.Text = Texte.Resources + Environment.NewLine + @"(?)";
            this.btnLogEntries.Text = Texte.Console + Environment.NewLine + @"(?)";
            this.lblCompatibilitySummary.Text = @"?";
            this.lblHTMLSummary.Text = @"?";
            this.lblCSSSummary.Text = @"?";
            this.lblLogEntrySummary.Text = @"?";
            this.lblResourcesSummary.Text = @"?";
            this.btnPDF.Enabled = false;
            this.btnUpdate.Enabled = false;
        }

        /// <summary>
        /// Runs on the UI thread. RequestVisiblity is raised only after Visible has been set to
        /// true.
        /// </summary>
        public void SetVisibility(bool visible)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                this.Visible = visible;
                if (visible)
                    RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Builds one browser tab for each resource and browser pair that has at least one problem,
        /// with HTML resources first and CSS resources second. It then writes the total count to
        /// the compatibility button and the summary label.
        /// </summary>
        public void ShowCompatibilityProblems(Report report)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                // Groups problems as resource, then browser, then list. If the same resource and
                // browser appear in more than one browser report, their problems are merged into
                // one list by AddRange.
                var browserLists = new Dictionary<Resource, Dictionary<Browser, List<Problem>>>();
                int problemCount = 0;
                // Only the first page report is read, so the report must hold at least one page.
                foreach (var browserReport in report.PageReports[0].BrowserReports)
                {
                    foreach (var problemBrowsers in browserReport.Problems)
                    {
                        if (!browserLists.ContainsKey(problemBrowsers.Key))
                        {
                            browserLists.Add(problemBrowsers.Key, new Dictionary<Browser, List<Problem>>());
                        }
                        if (!browserLists[problemBrowsers.Key].ContainsKey(browserReport.Browser))
                        {
                            browserLists[problemBrowsers.Key].Add(browserReport.Browser, new List<Problem>());
                        }
                        browserLists[problemBrowsers.Key][browserReport.Browser].AddRange(problemBrowsers.Value);
                    }
                }
                // HTML resources are shown in order of absolute path. CSS resources are handled in
                // the second pass below, and resources of any other type get no tab.
                foreach (var item in
                    browserLists.Where(o => o.Key.ResourceType.Equals(Resource.Type.HTML))
                        .OrderBy(o => o.Key.Location.AbsolutePath))
                {
                    foreach (var browserList in item.Value)
                    {
                        var tabResult = new TabPage();
                        int browserListProblemCount = 0;
                        // The page is added before its content is built and is removed again
                        // further down if it ends up with no problems.
                        tabBrowsers.Pages.Add(tabResult);
                        var webview = new WebView();
                        tabResult.Content = webview;
                        // Supplies the display name, the manufacturer for mobile browsers and the
                        // short browser name used in the tab title.
                        var browserConfig = BrowserConfiguration.GetBrowserConfiguration(browserList.Key.BrowserName);

                        var html = new StringBuilder();
                        // The escaped text is written back to the shared Resource, so every later
                        // reader of Content sees &lt;. Running this again for the next browser
                        // changes nothing, because &lt; contains no "<".
                        item.Key.Content = item.Key.Content.Replace("<", "&lt;");
                        IList<string> content =
                            item.Key.Content.Split(new[] { "\r\n", "\r", "\n" },
                                StringSplitOptions.None);
                        foreach (var problem in browserList.Value)
                        {
                            browserListProblemCount++;
                            var start = problem.Line - 5 > 0 ? problem.Line - 5 : 1;
                            // The window end is inclusive in the loop below and is capped at the
                            // last line. For example, with 100 split entries and a problem on line
                            // 20, end is 25 and lines 15 to 25 are written. With a problem on line
                            // 98, end is 100.
                            var end = problem.Line + 5 < content.Count ? problem.Line + 5 : content.Count;
                            // first-line makes the highlighter number the snippet from start
                            // instead of 1, and highlight marks the problem line within it.
                            html.Append("<pre class=\"brush: html;first-line:" + start + ";highlight:[" + problem.Line +
                                        "]\">");

                            for (int i = start; i <= end; i++)
                            {
                                if (problem.Line == i)
                                {
                                    // Problem lines are 1-based while the list is 0-based, so line
                                    // i is read from index i - 1.
                                    html.Append(content[i - 1]);
                                    html.Append(Environment.NewLine);

                                    // The browser's message is placed after the flagged line as an
                                    // HTML comment, so the highlighter renders it in comment
                                    // style. EscapeMarkup keeps "<" in the message from being read
                                    // as markup.
                                    html.Append(@"<!-- ");

                                    // For mobile browsers the manufacturer is added in front of
                                    // the name so devices that share a browser name can be told
                                    // apart.
                                    if (browserConfig.isMobileBrowser)
                                    {
                                        html.Append(browserConfig.manufacturer + @" " + browserConfig.name + @": Line: " +
                                                    problem.Line + @", " + EscapeMarkup(problem.Message));
                                    }
                                    else
                                    {
                                        html.Append(browserConfig.name + @": Line: " + problem.Line + @", " + EscapeMarkup(problem.Message));
                                    }
                                    html.Append(@"-->");
                                    html.Append(Environment.NewLine);
                                }
                                else
                                {
                                    html.Append(content[i - 1]);
                                    html.Append(Environment.NewLine);
                                }
                            }
                            html.Append("</pre><hr/>");
                        }
                        // The closing script turns off the highlighter toolbar and styles every
                        // pre block on the page once the page loads.
                        html.Append(
                            "</pre><script type=\"text/javascript\">SyntaxHighlighter.defaults.toolbar = false;SyntaxHighlighter.all()</script></body></html>");
                        webview.LoadHtml(
                            "<!DOCTYPE html><html><head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"><link href=\"http://alexgorbatchev.com/pub/sh/current/styles/shThemeDefault.css\" rel=\"stylesheet\" type=\"text/css\" /><script src=\"http://alexgorbatchev.com/pub/sh/current/scripts/shCore.js\" type=\"text/javascript\"></script><script src=\"http://alexgorbatchev.com/pub/sh/current/scripts/shBrushXml.js\" type=\"text/javascript\"></script></head><body>" +
                            html);
                        // The title is the last path segment, the browser name and the count, for
                        // example "index.html: Chrome (3)".
                        tabResult.Text = item.Key.Location.Segments.Last() + @": " + browserConfig.browser + @" (" +
                                         browserListProblemCount + @")";
                        problemCount += browserListProblemCount;
                        // The count goes up once per problem, so it is zero only when this
                        // browser's problem list is empty.
                        if (browserListProblemCount == 0)
                            tabBrowsers.Pages.Remove(tabResult);
                    }
                }
                foreach (var item in browserLists.Where(o => o.Key.ResourceType.Equals(Resource.Type.CSS)).OrderBy(o => o.Key.Location.AbsolutePath))
                {
                    foreach (var browserList in item.Value)
                    {
                        var tabResult = new TabPage();
                        int browserListProblemCount = 0;
                        tabBrowsers.Pages.Add(tabResult);
                        var webview = new WebView();
                        tabResult.Content = webview;
                        var browserConfig = BrowserConfiguration.GetBrowserConfiguration(browserList.Key.BrowserName);

                        var html = new StringBuilder();
                        item.Key.Content = item.Key.Content.Replace("<", "&lt;");
                        IList<string> content =
                            item.Key.Content.Split(new[] { "\r\n", "\r", "\n" },
                                StringSplitOptions.None);
                        foreach (var problem in browserList.Value)
                        {
                            browserListProblemCount++;
                            var start = problem.Line - 5 > 0 ? problem.Line - 5 : 1;
                            var end = problem.Line + 5 < content.Count ? problem.Line + 5 : content.Count;
                            html.Append("<pre class=\"brush: css;first-line:" + start + ";highlight:[" + problem.Line + "]\">");

                            for (int i = start; i <= end; i++)
                            {
                                if (problem.Line == i)
                                {
                                    html.Append(content[i - 1]);
                                    html.Append(Environment.NewLine);

                                    // A CSS comment is used so the highlighter renders the message
                                    // as a comment inside CSS code.
                                    html.Append(@"/* ");

                                    if (browserConfig.isMobileBrowser)
                                    {
                                        html.Append(browserConfig.manufacturer + @" " + browserConfig.name + @": Line: " +
                                                    problem.Line + @", " + EscapeMarkup(problem.Message));
                                    }
                                    else
                                    {
                                        html.Append(browserConfig.name + @": Line: " + problem.Line + @", " + EscapeMarkup(problem.Message));
                                    }
                                    html.Append(@"*/");
                                    html.Append(Environment.NewLine);
                                }
                                else
                                {
                                    html.Append(content[i - 1]);
                                    html.Append(Environment.NewLine);
                                }
                            }
                            html.Append("</pre><hr/>");
                        }
                        html.Append(
                            "</pre><script type=\"text/javascript\">SyntaxHighlighter.defaults.toolbar = false;SyntaxHighlighter.all()</script></body></html>");
                        webview.LoadHtml(
                            "<!DOCTYPE html><html><head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"><link href=\"http://alexgorbatchev.com/pub/sh/current/styles/shThemeDefault.css\" rel=\"stylesheet\" type=\"text/css\" /><script src=\"http://alexgorbatchev.com/pub/sh/current/scripts/shCore.js\" type=\"text/javascript\"></script><script src=\"http://alexgorbatchev.com/pub/sh/current/scripts/shBrushCss.js\" type=\"text/javascript\"></script></head><body>" +
                            html);
                        tabResult.Text = item.Key.Location.Segments.Last() + @": " + browserConfig.browser + @" (" +
                                         browserListProblemCount + @")";
                        problemCount += browserListProblemCount;
                        if (browserListProblemCount == 0)
                            tabBrowsers.Pages.Remove(tabResult);
                    }
                }
                // Exactly one of the "no problems" label and the tab control is visible, depending
                // on whether any problem was found.
                lblNoCompatibilityProblems.Visible = problemCount == 0;
                tabBrowsers.Visible = problemCount > 0;
                btnCompatibility.Text = Texte.Compatibility + Environment.NewLine + @"(" + problemCount + @")";
                lblCompatibilitySummary.Text = problemCount.ToString();
                // The tab control is sized to its grandparent's height so the WebViews fill the
                // panel instead of collapsing.
                this.tabBrowsers.Height = this.tabBrowsers.Parent.Parent.Height;
            });
        }

        /// <summary>
        /// Adds one tab control with one tab per resource that has problems. If no resource has any
        /// problems, it shows the "no problems" label and zero counts.
        /// </summary>
        public void ShowCSSProblems(IDictionary<Resource, List<Problem>> problemsList)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                // A dictionary that is empty, or in which every list is empty, takes the else
                // branch.
                if (problemsList.Any(o => o.Value.Count > 0))
                {
                    int problemCount = 0;
                    // A new tab control is created on every call, which is why ClearCSSProblems
                    // has to run before a repeat.
                    var tabbedControl = new TabControl();
                    panelCSS.Items.Add(new StackLayoutItem(tabbedControl, HorizontalAlignment.Stretch, true));
                    foreach (var problemList in problemsList)
                    {
                        if (problemList.Value.Count > 0)
                        {
                            problemCount += problemList.Value.Count;
                            var tab1 = new TabPage();
                            // The title is the file name and its problem count, for example
                            // "site.css (4)".
                            tab1.Text = problemList.Key.Location.Segments.Last() + @" (" + problemList.Value.Count + @")";
                            tabbedControl.Pages.Add(tab1);
                            // Null content is replaced with an empty string so the escape and
                            // split below work. It then splits into a single empty line, and the
                            // window end is clipped to 1.
                            if (string.IsNullOrEmpty(problemList.Key.Content))
                                problemList.Key.Content = string.Empty;

                            var webview = new WebView();
                            tab1.Content = webview;

                            var html = new StringBuilder();
                            problemList.Key.Content = problemList.Key.Content.Replace("<", "&lt;");
                            IList<string> content =
                                problemList.Key.Content.Split(new[] {"\r\n", "\r", "\n"},
                                    StringSplitOptions.None);
                            foreach (var problem in problemList.Value)
                            {
                                var start = problem.Line - 5 > 0 ? problem.Line - 5 : 1;
                                var end = problem.Line + 5 < content.Count ? problem.Line + 5 : content.Count;
                                html.Append("<pre class=\"brush: css;first-line:" + start + ";highlight:[" + problem.Line +
                                            "]\">");

                                for (int i = start; i <= end; i++)
                                {
                                    if (problem.Line == i)
                                    {
                                        html.Append(content[i - 1]);
                                        html.Append(Environment.NewLine);

                                        // Unlike the compatibility view, the note carries only the
                                        // line number and message, with no browser name.
                                        html.Append(@"/*");
                                        html.Append("Line: ");
                                        html.Append(problem.Line);
                                        html.Append(", ");
                                        html.Append(EscapeMarkup(problem.Message));
                                        html.Append(@"*/");
                                        html.Append(Environment.NewLine);
                                    }
                                    else
                                    {
                                        html.Append(content[i - 1]);
                                        html.Append(Environment.NewLine);
                                    }
                                }
                                html.Append("</pre><hr/>");
                            }
                            html.Append(
                                "</pre><script type=\"text/javascript\">SyntaxHighlighter.defaults.toolbar = false;SyntaxHighlighter.all()</script></body></html>");
                            webview.LoadHtml(
                                "<!DOCTYPE html><html><head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"><link href=\"http://alexgorbatchev.com/pub/sh/current/styles/shThemeDefault.css\" rel=\"stylesheet\" type=\"text/css\" /><script src=\"http://alexgorbatchev.com/pub/sh/current/scripts/shCore.js\" type=\"text/javascript\"></script><script src=\"http://alexgorbatchev.com/pub/sh/current/scripts/shBrushCss.js\" type=\"text/javascript\"></script></head><body>" +
                                html);
                            // Each WebView is given the height of the CSS panel's parent so the
                            // page gets a usable size inside the tab.
                            webview.Height = panelCSS.Parent.Height;
                        }
                    }
                    btnCSS.Text = Texte.CSS + Environment.NewLine + @"(" + problemCount.ToString() + @")";
                    lblCSSSummary.Text = problemCount.ToString();
                }
                else
                {
                    // The "no problems" label is added into the panel here. If the panel is not
                    // cleared first, the label is added again on every call.
                    btnCSS.Text = Texte.CSS + Environment.NewLine + @"(0)";
                    lblCSSSummary.Text = @"0";
                    panelCSS.Items.Add(new StackLayoutItem(lblNoCSSProblems, HorizontalAlignment.Stretch, true));
                    lblNoCSSProblems.Visible = true;
                }
            });
        }

        /// <summary>
        /// Shows all HTML problems against a single document in one WebView. An empty list adds the
        /// "no problems" label and sets zero counts.
        /// </summary>
        public void ShowHTMLProblems(List<Problem> problems, string content)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                if (problems.Count == 0)
                {
                    btnHtml.Text = Texte.HTML + Environment.NewLine + @"(0)";
                    lblHTMLSummary.Text = @"0";
                    panelHtml.Items.Add(new StackLayoutItem(lblNoHtmlProblems, HorizontalAlignment.Stretch, true));
                    lblNoHtmlProblems.Visible = true;
                }
                else
                {
                    int problemCount = 0;
                    if (problems.Count > 0)
                    {
                        problemCount += problems.Count;
                        var webview = new WebView();
                        panelHtml.Items.Add(new StackLayoutItem(webview, true));

                        var html = new StringBuilder();
                        // Only the parameter is reassigned here, so the caller's string is not
                        // changed, unlike the Resource content in the other methods.
                        content = content.Replace("<", "&lt;");
                        IList<string> contentList =
                            content.Split(new[] { "\r\n", "\r", "\n" },
                                StringSplitOptions.None);
                        foreach (var problem in problems)
                        {
                            var start = problem.Line - 5 > 0 ? problem.Line - 5 : 1;
                            var end = problem.Line + 5 < contentList.Count ? problem.Line + 5 : contentList.Count;
                            html.Append("<pre class=\"brush: html;first-line:" + start + ";highlight:[" + problem.Line +
                                        "]\">");

                            for (int i = start; i <= end; i++)
                            {
                                if (problem.Line == i)
                                {
                                    html.Append(contentList[i - 1]);
                                    html.Append(Environment.NewLine);
                                    html.Append(@"<!--");
                                    html.Append("Line: ");
                                    html.Append(problem.Line);
                                    html.Append(", ");
                                    html.Append(EscapeMarkup(problem.Message));
                                    html.Append(@"-->");
                                    html.Append(Environment.NewLine);
                                }
                                else
                                {
                                    html.Append(contentList[i - 1]);
                                    html.Append(Environment.NewLine);
                                }
                            }
                            html.Append("</pre><hr/>");
                        }
                        html.Append(
                            "<script type=\"text/javascript\">SyntaxHighlighter.defaults.toolbar = false;SyntaxHighlighter.all()</script></body></html>");
                        // The second argument is the base address for the loaded page, which
                        // relative references inside it resolve against.
                        webview.LoadHtml(
                            "<!DOCTYPE html><html><head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"><link href=\"http://alexgorbatchev.com/pub/sh/current/styles/shThemeDefault.css\" rel=\"stylesheet\" type=\"text/css\" /><script src=\"http://alexgorbatchev.com/pub/sh/current/scripts/shCore.js\" type=\"text/javascript\"></script><script src=\"http://alexgorbatchev.com/pub/sh/current/scripts/shBrushXml.js\" type=\"text/javascript\"></script></head><body>" +
                            html, new Uri(@"http://www.ralmenex.com"));
                        // The view takes the height of the HTML panel's parent.
                        webview.Height = panelHtml.Parent.Height;
                    }
                    btnHtml.Text = Texte.HTML + Environment.NewLine + @"(" + problemCount.ToString() + @")";
                    lblHTMLSummary.Text = problemCount.ToString();
                }
            });
        }

        /// <summary>
        /// Lists console log entries oldest first, one line item each. An empty list shows the "no
        /// problems" label instead.
        /// </summary>
        public void ShowLogProblems(IList<LogEntry> logEntries)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                if (logEntries.Count == 0)
                {
                    // The orientation is switched to suit the content: horizontal for the single
                    // label, vertical for a list of entries.
                    panelLogEntries.Orientation = Orientation.Horizontal;
                    btnLogEntries.Text = Texte.Console + Environment.NewLine + @"(0)";
                    lblLogEntrySummary.Text = @"0";
                    panelLogEntries.Items.Add(new StackLayoutItem(this.lblNoLogEntriesProblems, HorizontalAlignment.Stretch, true));
                    lblNoLogEntriesProblems.Visible = true;
                }
                else
                {
                    // Only the non-empty branch clears the panel first. The empty branch adds the
                    // label on top of whatever the panel already holds.
                    panelLogEntries.Items.Clear();
                    panelLogEntries.Orientation = Orientation.Vertical;
                    // Sorting by Timestamp puts the entries in the order they were logged,
                    // whatever order the list arrived in.
                    foreach (var logEntry in logEntries.OrderBy(o => o.Timestamp))
                    {
                        // Only the message and a warning flag come from the entry. The flag is
                        // true only for the Warning level, and the other arguments are empty or
                        // zero.
                        var logEntryItem = new AnalyticsResultLineItem(logEntry.Message, string.Empty, 0, 0, string.Empty, (logEntry.Level == LogLevel.Warning));
                        panelLogEntries.Items.Add(new StackLayoutItem(logEntryItem, true));
                    }
                    btnLogEntries.Text = Texte.Console + Environment.NewLine + @"(" + logEntries.Count.ToString() + @")";
                    lblLogEntrySummary.Text = logEntries.Count.ToString();
                }
            });
        }

        /// <summary>
        /// Shows one line item per resource that has problems. This method also enables the
        /// resources button and advances the progress bar.
        /// </summary>
        public void ShowResourceProblems(IDictionary<Resource, List<Problem>> problemList)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                // The count is the number of dictionary entries, including resources whose list is
                // empty. Three resources with one problem between them show (3).
                btnResources.Text = Texte.Resources + Environment.NewLine + @"(" + problemList.Count + @")";
                lblResourcesSummary.Text = problemList.Count.ToString();
                btnResources.Enabled = true;
                // The bar never goes past the maximum that ResetUI set.
                if (progressBar.Value < progressBar.MaxValue)
                    progressBar.Value += 1;

                // If every list is empty, or there are none, the panel is not cleared and the
                // label is added to it.
                if (!problemList.Any(o => o.Value.Count > 0))
                {
                    panelResources.Orientation = Orientation.Horizontal;
                    panelResources.Items.Add(new StackLayoutItem(lblNoResourceProblems, HorizontalAlignment.Stretch, true));
                    lblNoResourceProblems.Visible = true;
                }
                else
                {
                    panelResources.Items.Clear();
                    panelResources.Orientation = Orientation.Vertical;
                    foreach (var item in problemList)
                    {
                        if (item.Value.Count == 0)
                        {
                            continue;

                        }
                        else
                        {
                            // Only the first problem of each resource is turned into a line item.
                            var resourceItem = new AnalyticsResultLineItem(item.Value[0]);
                            panelResources.Items.Add(new StackLayoutItem(resourceItem, true));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Each Toggle method only queues a change to its button's Enabled state, so the change
        /// takes effect after any earlier queued updates.
        /// </summary>
        public void ToggleCompatibilityButton(bool enabled)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                btnCompatibility.Enabled = enabled;
            });
        }

        public void ToggleCSSButton(bool enabled)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                btnCSS.Enabled = enabled;
            });
        }

        public void ToggleHtmlButton(bool enabled)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                btnHtml.Enabled = enabled;
            });
        }

        public void ToggleLogButton(bool enabled)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                btnLogEntries.Enabled = enabled;
            });
        }

        public void TogglePDFButton(bool enabled)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                btnPDF.Enabled = enabled;
            });
        }

        public void ToggleResourcesButton(bool enabled)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                btnResources.Enabled = enabled;
            });
        }

        public void ToggleSummaryButton(bool enabled)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                btnSummary.Enabled = enabled;
            });
        }

        public void ToggleUpdateButton(bool enabled)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                btnUpdate.Enabled = enabled;
            });
        }

        /// <summary>
        /// Only "&lt;" is escaped. A null message gives null, which StringBuilder.Append writes as
        /// nothing.
        /// </summary>
        private static string EscapeMarkup(string text)
        {
            return text?.Replace("<", "&lt;");
        }
        #region events

        /// <summary>
        /// Raises RefreshResults without changing any state itself.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            RefreshResults?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows only the given panel and disables only its button, so the disabled button marks
        /// the panel on screen. All six panels are hidden and all six buttons enabled first, so the
        /// previous selection is always undone.
        /// </summary>
        private void TogglePanels(Panel panel, Button button)
        {
            panelHtml.Visible = false;
            panelCSS.Visible = false;
            panelLogEntries.Visible = false;
            panelResources.Visible = false;
            panelSummary.Visible = false;
            panelCompatibility.Visible = false;

            btnHtml.Enabled = true;
            btnCSS.Enabled = true;
            btnSummary.Enabled = true;
            btnLogEntries.Enabled = true;
            btnResources.Enabled = true;
            btnCompatibility.Enabled = true;

            panel.Visible = true;
            button.Enabled = false;
        }

        private void btnSummary_Click(object sender, EventArgs e)
        {
            TogglePanels(panelSummary, btnSummary);
        }

        private void btnHtml_Click(object sender, EventArgs e)
        {
            TogglePanels(panelHtml, btnHtml);
        }

        private void btnCSS_Click(object sender, EventArgs e)
        {
            TogglePanels(panelCSS, btnCSS);
        }

        private void btnLogEntries_Click(object sender, EventArgs e)
        {
            TogglePanels(panelLogEntries, btnLogEntries);
        }

        private void btnResources_Click(object sender, EventArgs e)
        {
            TogglePanels(panelResources, btnResources);
        }

        private void btnCompatibility_Click(object sender, EventArgs e)
        {
            TogglePanels(panelCompatibility, btnCompatibility);
        }

        private void btnPDF_Click(object sender, EventArgs e)
        {
           
            var dialog = new SaveFileDialog();
            dialog.Filters.Add(new FileFilter("PDF", new[] { "pdf" }));
            // The dialog starts in a subfolder of the user's personal folder, and the folder name
            // depends on PlatformHelper.IsMultibrowser.
            dialog.Directory = new Uri(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex"));
            // Ticks from the current time keep the default name different for each save.
            dialog.FileName = Texte.Page_Analytics_Report + DateTime.Now.Ticks + @".pdf";

            // Nothing is raised and the button is left as it was if the dialog is cancelled.
            if (dialog.ShowDialog(this) == DialogResult.Ok)
            {
                // The event is raised before the button changes. A PdfDone call made while the
                // event is handled only queues its restore, which then runs after the two lines
                // below.
                CreatePDF?.Invoke(this, new PDFEventArgs() { FileName = dialog.FileName });
                this.btnPDF.Text = Texte.Generating;
                this.btnPDF.Enabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Raises NewTest without changing any state itself.
        /// </summary>
        private void btnNewTest_Click(object sender, EventArgs e)
        {
            NewTest?.Invoke(this, EventArgs.Empty);
        }
    }
}
