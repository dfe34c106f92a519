/*
 * Renders a site-analysis report and its problem lists into an A4 PDF on a background thread, then
 * reports the outcome. SavePDF stores the target path, the report and the open flag in fields. The
 * worker reads those fields and the four public problem collections, so all of them must be set
 * before the call and left unchanged until PDFDone fires. The worker writes a cover page and then
 * six numbered chapters: summary, HTML, CSS, console, resources and compatibility. Any exception
 * on the worker surfaces at completion as an error message on the bus; otherwise the file may be
 * opened, and PDFDone is raised either way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Reporting.Data.Elements;
using RalmeNex.Shared.Helper;
using iTextSharp.text;
using iTextSharp.text.pdf;
using RalmeNex.Resources;
using Font = iTextSharp.text.Font;

namespace RalmeNex.Helpers
{
    /// <summary>
    /// Handles one generation at a time, because the path, report and flag live in instance fields
    /// that both the running worker and its completion handler read.
    /// </summary>
    public class AnalyticsPDFHelper
    {
        #region Properties

        /// <summary>
        /// A flat list shown as the HTML chapter's table. Its Count is the HTML figure on the
        /// summary page, but it is not the source of the summary's headline total.
        /// </summary>
        public IList<Problem> HTMLProblemList { get; set; }
        /// <summary>
        /// Problems keyed by stylesheet resource. Entries with empty lists are skipped in the CSS
        /// chapter and add zero to the summary count.
        /// </summary>
        public IDictionary<Resource, List<Problem>> CSSProblemList { get; set; }
        /// <summary>
        /// Console entries, one table row each; their count is the JavaScript figure on the summary
        /// page.
        /// </summary>
        public IList<LogEntry> LogEntries { get; set; }
        /// <summary>
        /// Problems per resource for the resources chapter, summed for the summary page the same
        /// way as the CSS dictionary.
        /// </summary>
        public IDictionary<Resource, List<Problem>> ResourceProblemList { get; set; }

        #endregion
        #region Events

        /// <summary>
        /// Raised after the completion handler has finished, whether generation succeeded or
        /// failed, so listeners cannot tell the outcome from this event alone.
        /// </summary>
        public event EventHandler PDFDone;

        #endregion
        #region Methods

        /// <summary>
        /// Starts generation and returns at once; the PDF is not on disk until the worker finishes.
        /// The fields written here are the worker's only inputs besides the public collections,
        /// which is why they are stored before RunWorkerAsync.
        /// </summary>
        public void SavePDF(string filename, Report report, bool openFileAfterCreation)
        {
            this.filename = filename;
            lastReport = report;
            this.openFileAfterCreation = openFileAfterCreation;

            // A new worker per call, so each run has its own handler subscriptions; the handlers
            // are attached before RunWorkerAsync so the completion cannot be missed.
            BackgroundWorker generatorThread = new BackgroundWorker();
            generatorThread.DoWork += GeneratePDFWorker;
            generatorThread.RunWorkerCompleted += GeneratePDFComplete;
            generatorThread.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Any exception here, such as a null collection or a report
        /// without page reports, is caught by the BackgroundWorker and handed to
        /// GeneratePDFComplete as e.Error instead of ending the process.
        /// </summary>
        private void GeneratePDFWorker(object sender, DoWorkEventArgs e)
        {
            // Needed because the stream below uses FileMode.CreateNew, which throws if the file
            // already exists. A locked or read-only file makes this Delete throw instead, and that
            // also ends in the error message.
            if (File.Exists(filename)) File.Delete(filename);

            Document document = new Document(PageSize.A4);
            // GetInstance binds the writer to the document and the stream; content added later is
            // written through it, and the Close call further down finishes the file.
            PdfWriter pwriter = PdfWriter.GetInstance(document, new FileStream(filename, FileMode.CreateNew));
            // Open must come before every Add call below; iTextSharp refuses content for a
            // document that is not open.
            document.Open();
            // The %APP% placeholder in the localized headline becomes one of two product names
            // depending on PlatformHelper.IsMultibrowser; the cover repeats the same substitution.
            document.AddTitle(Texte.PDF_Headline.Replace("%APP%", PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex"));

            // The order of these calls is the order of the sections in the file: cover first, then
            // chapters numbered 1 to 6. Every Define method after the cover starts with NewPage,
            // so each chapter begins on its own page.
            DefineCover(document);
            DefineOverview(document);
            DefineHTML(document);
            DefineCSS(document);
            DefineConsole(document);
            DefineResources(document);
            DefineCompatibility(document);

            // Close flushes pending content and writes the closing PDF structure; without it the
            // file on disk is not a readable PDF.
            document.Close();
            // Only this success path sets a result; the completion handler treats a missing or
            // false result as failure.
            e.Result = true;
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context captured at RunWorkerAsync,
        /// so in a UI app it runs on the UI thread.
        /// </summary>
        private void GeneratePDFComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is checked first because reading e.Result after the worker threw raises an
            // exception, and the short-circuit prevents that read. Convert.ToBoolean turns a null
            // result into false. On success the path goes to Process.Start only when the open flag
            // was set.
            if (e.Error != null || Convert.ToBoolean(e.Result) == false)
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested
                {
                    ErrorTitle = Texte.Information,
                    ErrorText = Texte.Unable_To_Access_File
                });
            else if (openFileAfterCreation) Process.Start(filename);

            // The null check covers the case of no subscribers, where invoking the event would
            // throw NullReferenceException.
            if (PDFDone != null)
                PDFDone(this, new EventArgs());
        }

        #endregion
        #region Methods PDF

        /// <summary>
        /// Builds the first page: a bold 18-point headline with the product name and, on a second
        /// line, the analysed URL (empty when the report has no Url), followed by the creation
        /// date.
        /// </summary>
        private void DefineCover(Document document)
        {
            //Adding the title of the page
            Paragraph headline = new Paragraph(Texte.RalmeNex_Page_Analytics_for.Replace("%APP%", PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex") + "\n" + (lastReport.Url != null ? lastReport.Url.AbsoluteUri : ""));
            headline.Font.Size = 18;
            headline.Font.SetColor(0, 0, 0);
            headline.Font.SetStyle(Font.BOLD);
            // MillimetersToPoints converts at 72 points per inch: 30 mm gives about 85 points
            // above the headline and 80 mm about 227 points below, which pushes the date well down
            // the page.
            headline.SpacingBefore = Utilities.MillimetersToPoints(30);
            headline.SpacingAfter = Utilities.MillimetersToPoints(80);
            document.Add(headline);

            //Adding the date of creation
            Paragraph dateOfCreation = new Paragraph(Texte.Creation_date + " " + DateTime.Now.ToShortDateString());
            // The date uses the short date format of the current culture on the machine that
            // generates the file.
            document.Add(dateOfCreation);
        }

        /// <summary>
        /// Counts problems per category for chapter 1. The headline total comes from the report's
        /// page and browser reports, while the per-category lines come from the public collections
        /// and LogEntries, so the headline need not equal the sum of the lines.
        /// </summary>
        private void DefineOverview(Document document)
        {
            document.NewPage();

            // Sums every list in every page report, plus every list in every browser report of
            // those pages. Example: a page with Problems {a: 2 items, b: 1} and one browser report
            // with {a: 3} gives 2 + 1 + 3 = 6.
            int amountOfHTMLProblems = 0;
            foreach (PageReport pageReport in lastReport.PageReports)
            {
                foreach (KeyValuePair<Resource, List<Problem>> problemList in pageReport.Problems)
                {
                    amountOfHTMLProblems += problemList.Value.Count;
                }

                foreach (BrowserReport browserReport in pageReport.BrowserReports)
                {
                    foreach (KeyValuePair<Resource, List<Problem>> problemList in browserReport.Problems)
                    {
                        amountOfHTMLProblems += problemList.Value.Count;
                    }
                }
            }

            // Adds the lengths of all lists, so entries with empty lists contribute zero.
            int amountOfCSSProblems = 0;
            foreach (KeyValuePair<Resource, List<Problem>> problems in CSSProblemList)
            {
                amountOfCSSProblems += problems.Value.Count;
            }

            // Each console entry counts as one problem, whatever its level.
            int amountOfJSProblems = LogEntries.Count;

            int amountOfResourceProblems = 0;
            foreach (KeyValuePair<Resource, List<Problem>> problems in ResourceProblemList)
            {
                amountOfResourceProblems += problems.Value.Count;
            }

            int amountOfCompatProblems = 0;
            // Only the first page report is read, the same one DefineCompatibility draws from. An
            // empty PageReports list throws here, and the run ends with the error message.
            foreach (BrowserReport browserReport in lastReport.PageReports[0].BrowserReports)
            {
                foreach (KeyValuePair<Resource, List<Problem>> problems in browserReport.Problems)
                {
                    amountOfCompatProblems += problems.Value.Count;
                }
            }

            Paragraph headline = new Paragraph(Texte.Summary + " (" + amountOfHTMLProblems + ")");
            headline.Font.SetStyle(Font.BOLD);
            headline.Font.Size = 14;

            // The numbers 1 to 6 passed across the Define methods set the numbering iTextSharp
            // prints in front of each chapter title.
            Chapter overview = new Chapter(headline, 1);

            // Reuses the headline total as the number of potential issues found.
            Paragraph info = new Paragraph(Texte.The_url + " " + (lastReport.Url != null ? lastReport.Url.AbsoluteUri : "") + " " + Texte.has_been_analysed + " " + Convert.ToString(amountOfHTMLProblems) + " " + Texte.potential_issues_found + ":");
            info.SpacingAfter = 20;
            overview.Add(info);

            // The HTML figure here is HTMLProblemList.Count, not the headline total.
            Paragraph htmlVal = new Paragraph(Convert.ToString(HTMLProblemList.Count) + " " + Texte.Possible_HTML);
            overview.Add(htmlVal);

            Paragraph CSSVal = new Paragraph(Convert.ToString(amountOfCSSProblems) + " " + Texte.Possible_CSS);
            overview.Add(CSSVal);

            Paragraph JSVal = new Paragraph(Convert.ToString(amountOfJSProblems) + " " + Texte.Possible_JavaScript);
            overview.Add(JSVal);

            Paragraph resVal = new Paragraph(Convert.ToString(amountOfResourceProblems) + " " + Texte.Possible_Resources);
            overview.Add(resVal);

            Paragraph compatVal = new Paragraph(Convert.ToString(amountOfCompatProblems) + " " + Texte.Possible_Compatibility);
            overview.Add(compatVal);

            document.Add(overview);
        }

        /// <summary>
        /// Chapter 2 lists HTMLProblemList as a table of line, column and message, or shows a bold
        /// notice when the list is empty.
        /// </summary>
        private void DefineHTML(Document document)
        {
            document.NewPage();

            Paragraph headline = new Paragraph(Texte.HTML);
            headline.Font.SetStyle(Font.BOLD);
            headline.Font.Size = 16;
            headline.SpacingAfter = 20;

            Chapter htmlChapter = new Chapter(headline, 2);

            if (HTMLProblemList.Count == 0)
            {
                Paragraph infoLabel = new Paragraph(Texte.NoHTMLProblems);
                infoLabel.Font.SetStyle(Font.BOLD);
                htmlChapter.Add(infoLabel);
            }
            else
            {
                // Three columns of equal relative width. Cells fill row by row, so every problem
                // must add exactly three cells to keep later rows aligned. The three header cells
                // form the first row.
                PdfPTable table = new PdfPTable(3);
                table.HorizontalAlignment = Element.ALIGN_LEFT;

                table.AddCell(CreateHeaderCell(Texte.Line));
                table.AddCell(CreateHeaderCell(Texte.Column));
                table.AddCell(CreateHeaderCell(Texte.Message));

                foreach (Problem problem in HTMLProblemList)
                {
                    PdfPCell row1 = new PdfPCell(new Paragraph(Convert.ToString(problem.Line)));
                    row1.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                    table.AddCell(row1);

                    PdfPCell row2 = new PdfPCell(new Paragraph(Convert.ToString(problem.LinePos)));
                    row2.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                    table.AddCell(row2);

                    Paragraph message = new Paragraph(problem.Message);
                    message.Font.SetStyle(Font.BOLD);

                    Paragraph source = new Paragraph(problem.Source);

                    // The message cell stacks the bold message above the problem's source text; a
                    // cell filled through AddElement lays out each paragraph in turn.
                    PdfPCell row3 = new PdfPCell();
                    row3.AddElement(message);
                    row3.AddElement(source);

                    table.AddCell(row3);
                }

                htmlChapter.Add(table);
            }

            document.Add(htmlChapter);
        }

        /// <summary>
        /// Chapter 3 gives one heading and one table per stylesheet that has problems.
        /// </summary>
        private void DefineCSS(Document document)
        {
            document.NewPage();

            Paragraph headline = new Paragraph(Texte.CSS);
            headline.Font.SetStyle(Font.BOLD);
            headline.Font.Size = 16;
            headline.SpacingAfter = 20;

            Chapter cssChapter = new Chapter(headline, 3);

            // Testing Any with Count > 0 means that a dictionary with no entries, or with only
            // empty lists, shows the notice instead of an empty chapter.
            if (CSSProblemList.Any(p => p.Value.Count > 0) == false)
            {
                Paragraph infoLabel = new Paragraph(Texte.NoCssProblems);
                infoLabel.Font.SetStyle(Font.BOLD);
                cssChapter.Add(infoLabel);
            }
            else
            {
                foreach (KeyValuePair<Resource, List<Problem>> cssProblems in CSSProblemList)
                {
                    // Skipping empty lists keeps stylesheets without problems from getting a
                    // heading and a header-only table.
                    if (cssProblems.Value.Count == 0) continue;

                    // Every resource with problems needs a non-null Location, since its
                    // AbsoluteUri becomes the heading.
                    Paragraph cssSource = new Paragraph(cssProblems.Key.Location.AbsoluteUri);
                    cssSource.Font.Size = 14;
                    cssSource.Font.SetStyle(Font.BOLD);
                    cssSource.SpacingAfter = 20;
                    cssChapter.Add(cssSource);

                    PdfPTable table = new PdfPTable(3);
                    table.HorizontalAlignment = Element.ALIGN_LEFT;

                    table.AddCell(CreateHeaderCell(Texte.Line));
                    table.AddCell(CreateHeaderCell(Texte.Column));
                    table.AddCell(CreateHeaderCell(Texte.Message));

                    foreach (Problem problem in cssProblems.Value)
                    {
                        PdfPCell row1 = new PdfPCell(new Paragraph(Convert.ToString(problem.Line)));
                        row1.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                        table.AddCell(row1);

                        PdfPCell row2 = new PdfPCell(new Paragraph(Convert.ToString(problem.LinePos)));
                        row2.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                        table.AddCell(row2);

                        Paragraph message = new Paragraph(problem.Message);
                        message.Font.SetStyle(Font.BOLD);

                        Paragraph source = new Paragraph(problem.Source);

                        PdfPCell row3 = new PdfPCell();
                        row3.AddElement(message);
                        row3.AddElement(source);
                        table.AddCell(row3);
                    }

                    cssChapter.Add(table);
                }
            }

            document.Add(cssChapter);
        }

        /// <summary>
        /// Chapter 4 lists LogEntries under the analysed page's URL, since the entries used here
        /// carry no resource.
        /// </summary>
        private void DefineConsole(Document document)
        {
            document.NewPage();

            Paragraph headline = new Paragraph(Texte.Console);
            headline.Font.SetStyle(Font.BOLD);
            headline.Font.Size = 16;
            headline.SpacingAfter = 20;

            Chapter jsChapter = new Chapter(headline, 4);

            if (LogEntries.Count == 0)
            {
                Paragraph infoLabel = new Paragraph(Texte.NoJSProblems);
                infoLabel.Font.SetStyle(Font.BOLD);
                jsChapter.Add(infoLabel);
            }
            else
            {
                Paragraph jsPage = new Paragraph(lastReport.Url != null ? lastReport.Url.AbsoluteUri : "");
                jsPage.Font.Size = 14;
                jsPage.Font.SetStyle(Font.BOLD);
                jsPage.SpacingAfter = 20;
                jsChapter.Add(jsPage);

                // Two columns, timestamp and level-prefixed message; each entry adds exactly two
                // cells.
                PdfPTable table = new PdfPTable(2);
                table.HorizontalAlignment = Element.ALIGN_LEFT;

                table.AddCell(CreateHeaderCell(Texte.Time));
                table.AddCell(CreateHeaderCell(Texte.Message));

                foreach (LogEntry entry in LogEntries)
                {
                    // Date and time use the current culture's short formats, so seconds are not
                    // shown.
                    PdfPCell row1 = new PdfPCell(new Paragraph(entry.Timestamp.ToShortDateString() + " " + entry.Timestamp.ToShortTimeString()));
                    row1.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                    table.AddCell(row1);

                    // The level goes in parentheses with no space before the text: level Error and
                    // message "x is undefined" give "(Error)x is undefined".
                    PdfPCell row2 = new PdfPCell(new Paragraph("(" + entry.Level.ToString() + ")" + entry.Message));
                    row2.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                    table.AddCell(row2);

                }

                jsChapter.Add(table);
            }

            document.Add(jsChapter);
        }

        /// <summary>
        /// Chapter 5 uses the same per-resource layout and empty handling as the CSS chapter, fed
        /// from ResourceProblemList.
        /// </summary>
        private void DefineResources(Document document)
        {
            document.NewPage();

            Paragraph headline = new Paragraph(Texte.Resources);
            headline.Font.SetStyle(Font.BOLD);
            headline.Font.Size = 16;
            headline.SpacingAfter = 20;

            Chapter resourceChapter = new Chapter(headline, 5);

            // Same emptiness test as the CSS chapter: only entries with at least one problem
            // count.
            if (ResourceProblemList.Any(p => p.Value.Count > 0) == false)
            {
                Paragraph infoLabel = new Paragraph(Texte.NoResourceProblems);
                infoLabel.Font.SetStyle(Font.BOLD);
                resourceChapter.Add(infoLabel);
            }
            else
            {
                foreach (KeyValuePair<Resource, List<Problem>> problems in ResourceProblemList)
                {
                    if (problems.Value.Count == 0) continue;

                    Paragraph imageSource = new Paragraph(problems.Key.Location.AbsoluteUri);
                    imageSource.Font.Size = 14;
                    imageSource.Font.SetStyle(Font.BOLD);
                    imageSource.SpacingAfter = 20;
                    resourceChapter.Add(imageSource);

                    PdfPTable table = new PdfPTable(3);
                    table.HorizontalAlignment = Element.ALIGN_LEFT;

                    table.AddCell(CreateHeaderCell(Texte.Line));
                    table.AddCell(CreateHeaderCell(Texte.Column));
                    table.AddCell(CreateHeaderCell(Texte.Message));

                    foreach (Problem problem in problems.Value)
                    {
                        PdfPCell row1 = new PdfPCell(new Paragraph(Convert.ToString(problem.Line)));
                        row1.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                        table.AddCell(row1);

                        PdfPCell row2 = new PdfPCell(new Paragraph(Convert.ToString(problem.LinePos)));
                        row2.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                        table.AddCell(row2);

                        Paragraph message = new Paragraph(problem.Message);
                        message.Font.SetStyle(Font.BOLD);

                        Paragraph source = new Paragraph(problem.Source);

                        PdfPCell row3 = new PdfPCell();
                        row3.AddElement(message);
                        row3.AddElement(source);
                        table.AddCell(row3);
                    }

                    resourceChapter.Add(table);
                }
            }

            document.Add(resourceChapter);
        }

        /// <summary>
        /// Chapter 6 regroups the first page report's per-browser problems by resource. It then
        /// prints HTML resources, followed by CSS resources, each with one table listing every
        /// browser's problems. Resources of any other type are collected but not printed.
        /// </summary>
        private void DefineCompatibility(Document document)
        {
            document.NewPage();

            Paragraph headline = new Paragraph(Texte.Compatibility);
            headline.Font.SetStyle(Font.BOLD);
            headline.Font.Size = 16;
            headline.SpacingAfter = 20;

            Chapter compChapter = new Chapter(headline, 6);

            // Maps resource to browser to problems, the inverse of the browser-first layout of
            // BrowserReports.
            Dictionary<Resource, Dictionary<Browser, List<Problem>>> reorgCompatList = new Dictionary<Resource, Dictionary<Browser, List<Problem>>>();

            foreach (BrowserReport browserReport in lastReport.PageReports[0].BrowserReports)
            {
                foreach (KeyValuePair<Resource, List<Problem>> problems in browserReport.Problems)
                {
                    // The inner maps are created lazily: the first browser that reports a resource
                    // creates its map, and later browsers reuse it.
                    if (!reorgCompatList.ContainsKey(problems.Key))
                    {
                        reorgCompatList.Add(problems.Key, new Dictionary<Browser, List<Problem>>());
                    }

                    if (!reorgCompatList[problems.Key].ContainsKey(browserReport.Browser))
                    {
                        reorgCompatList[problems.Key].Add(browserReport.Browser, new List<Problem>());
                    }

                    // AddRange appends, so a resource and browser pair that appears more than once
                    // gets its problems concatenated. Example: browser X reporting resource a
                    // twice, with 2 and 1 problems, yields one list of 3.
                    reorgCompatList[problems.Key][browserReport.Browser].AddRange(problems.Value);
                }
            }

            // Pages are sorted by URL path only, so host and query play no part in the order.
            foreach (KeyValuePair<Resource, Dictionary<Browser, List<Problem>>> reorgProblems in reorgCompatList.Where(o => o.Key.ResourceType.Equals(Resource.Type.HTML)).OrderBy(o => o.Key.Location.AbsolutePath))
            {
                // Cleared by the first problem printed. A resource whose lists are all empty gets
                // its heading followed by the notice instead of the table.
                bool hasNoProblems = true;
                Paragraph pageSource = new Paragraph(reorgProblems.Key.Location.AbsoluteUri);
                pageSource.Font.Size = 14;
                pageSource.Font.SetStyle(Font.BOLD);
                pageSource.SpacingAfter = 20;
                compChapter.Add(pageSource);

                // Built before it is known whether any rows will follow, and dropped when none
                // were added.
                PdfPTable table = new PdfPTable(3);
                table.HorizontalAlignment = Element.ALIGN_LEFT;

                table.AddCell(CreateHeaderCell(Texte.Line));
                table.AddCell(CreateHeaderCell(Texte.Column));
                table.AddCell(CreateHeaderCell(Texte.Message));

                foreach (KeyValuePair<Browser, List<Problem>> compatProblems in reorgProblems.Value)
                {
                    foreach (Problem problem in compatProblems.Value)
                    {
                        hasNoProblems = false;
                        PdfPCell row1 = new PdfPCell(new Paragraph(Convert.ToString(problem.Line)));
                        row1.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                        table.AddCell(row1);

                        PdfPCell row2 = new PdfPCell(new Paragraph(Convert.ToString(problem.LinePos)));
                        row2.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                        table.AddCell(row2);

                        // The browser name prefixes each message so rows from different browsers
                        // in one table can be told apart. Rows come grouped by browser, in each
                        // list's stored order.
                        Paragraph message = new Paragraph(compatProblems.Key.BrowserName + ": ");
                        message.Add(new Chunk(problem.Message));
                        message.Font.SetStyle(Font.BOLD);

                        Paragraph source = new Paragraph(problem.Source);

                        PdfPCell row3 = new PdfPCell();
                        row3.AddElement(message);
                        row3.AddElement(source);
                        table.AddCell(row3);
                    }
                }

                if (hasNoProblems)
                {
                    Paragraph infoLabel = new Paragraph(Texte.NoHTMLProblems);
                    infoLabel.Font.SetStyle(Font.BOLD);
                    compChapter.Add(infoLabel);
                }
                else
                {
                    compChapter.Add(table);
                }
            }

            // CSS resources follow all HTML ones and are again sorted by path.
            foreach (KeyValuePair<Resource, Dictionary<Browser, List<Problem>>> reorgProblems in reorgCompatList.Where(o => o.Key.ResourceType.Equals(Resource.Type.CSS)).OrderBy(o => o.Key.Location.AbsolutePath))
            {
                bool hasNoProblems = true;
                Paragraph cssSource = new Paragraph(reorgProblems.Key.Location.AbsoluteUri);
                cssSource.Font.Size = 14;
                cssSource.Font.SetStyle(Font.BOLD);
                cssSource.SpacingAfter = 20;
                compChapter.Add(cssSource);

                PdfPTable table = new PdfPTable(3);
                table.HorizontalAlignment = Element.ALIGN_LEFT;

                table.AddCell(CreateHeaderCell(Texte.Line));
                table.AddCell(CreateHeaderCell(Texte.Column));
                table.AddCell(CreateHeaderCell(Texte.Message));

                foreach (KeyValuePair<Browser, List<Problem>> compatProblems in reorgProblems.Value)
                {
                    foreach (Problem problem in compatProblems.Value.OrderByDescending(o => o.Line))
                    {
                        hasNoProblems = false;
                        PdfPCell row1 = new PdfPCell(new Paragraph(Convert.ToString(problem.Line)));
                        row1.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                        table.AddCell(row1);

                        PdfPCell row2 = new PdfPCell(new Paragraph(Convert.ToString(problem.LinePos)));
                        row2.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                        table.AddCell(row2);

                        Paragraph message = new Paragraph(compatProblems.Key.BrowserName + ": ");
                        message.Add(new Chunk(problem.Message));
                        message.Font.SetStyle(Font.BOLD);

                        Paragraph source = new Paragraph(problem.Source);

                        PdfPCell row3 = new PdfPCell();
                        row3.AddElement(message);
                        row3.AddElement(source);
                        table.AddCell(row3);
                    }
                }

                // A CSS entry with no problems gets the CSS notice instead of the HTML one.
                if (hasNoProblems)
                {
                    Paragraph infoLabel = new Paragraph(Texte.NoCssProblems);
                    infoLabel.Font.SetStyle(Font.BOLD);
                    compChapter.Add(infoLabel);
                }
                else
                {
                    compChapter.Add(table);
                }
            }

            document.Add(compChapter);
        }

        /// <summary>
        /// Builds the shaded bold cell used for the header row of every table.
        /// </summary>
        private PdfPCell CreateHeaderCell(string text)
        {
            PdfPCell cell = new PdfPCell();
            Paragraph paragraph = new Paragraph(text);
            paragraph.Font.SetStyle(Font.BOLD);
            // RGB 211, 211, 211 gives a light gray background.
            cell.BackgroundColor = new BaseColor(211, 211, 211);
            cell.AddElement(paragraph);
            cell.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            return cell;
        }

        #endregion
        #region Members

        /// <summary>
        /// Written by SavePDF; read by the worker to create the file and by the completion handler
        /// to open it.
        /// </summary>
        private string filename;
        /// <summary>
        /// The report the cover, summary, console and compatibility sections draw from; it must
        /// have at least one page report.
        /// </summary>
        private Report lastReport;
        /// <summary>
        /// Read only on the success path of the completion handler.
        /// </summary>
        private bool openFileAfterCreation;
        #endregion
    }
}
