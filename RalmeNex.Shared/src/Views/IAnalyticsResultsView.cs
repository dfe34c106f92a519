using System;
using System.Collections.Generic;
using RalmeNex.CustomEventArgs;
using RalmeNex.Models;
using RalmeNex.Reporting.Data;
using RalmeNex.Reporting.Data.Elements;

namespace RalmeNex.Views
{
    /// <summary>
    /// Results screen of an analytics run; each area has its own clear and show calls.
    /// </summary>
    public interface IAnalyticsResultsView : IView
    {
        /// <summary>
        /// Each toggle enables or disables the button that opens the matching result area.
        /// </summary>
        void ToggleHtmlButton(bool enabled);
        void ToggleCSSButton(bool enabled);
        void ToggleLogButton(bool enabled);
        void ToggleResourcesButton(bool enabled);
        void ToggleCompatibilityButton(bool enabled);
        void ToggleUpdateButton(bool enabled);
        void TogglePDFButton(bool enabled);
        void ToggleSummaryButton(bool enabled);

        /// <summary>
        /// Sets the url of the test.
        /// </summary>
        String Url { set; }

        /// <summary>
        /// Gets or sets the progress' max value
        /// </summary>
        int ProgressMax { get; set; }

        /// <summary>
        /// Gets or sets the progress' value
        /// </summary>
        int ProgressValue { get; set; }

        /// <summary>
        /// Clears the displayed element problems.
        /// </summary>
        void ClearHTMLProblems();

        /// <summary>
        /// Clears the displayed css problems.
        /// </summary>
        void ClearCSSProblems();

        /// <summary>
        /// Clears the displayed script problems.
        /// </summary>
        void ClearLogProblems();

        /// <summary>
        /// Clears the displayed resource problems.
        /// </summary>
        void ClearResourceProblems();

        /// <summary>
        /// Clears the compatibility checks.
        /// </summary>
        void ClearCompatibilityProblems();

        /// <summary>
        /// Displays the element problems
        /// </summary>
        /// <param name="problems">the list of problems to displayed.</param>
        void ShowHTMLProblems(List<Problem> problems, String content);

        /// <summary>
        /// Displays the css problems
        /// </summary>
        /// <param name="problemsList">The dictionary that holds the problems, the keys are the affected <see cref="Resource"/></param>
        void ShowCSSProblems(IDictionary<Resource, List<Problem>> problemsList);

        /// <summary>
        /// Displays the script problems
        /// </summary>
        /// <param name="logEntries">the list of log entries to display</param>
        void ShowLogProblems(IList<LogEntry> logEntries);

        /// <summary>
        /// Displays the resource problems
        /// </summary>
        /// <param name="problemList">The dictionary that holds the problems, the keys are the affected <see cref="Resource"/></param>
        void ShowResourceProblems(IDictionary<Resource,
          List<Problem>> problemList);

        /// <summary>
        /// Displays the compatibility problems
        /// </summary>
        /// <param name="report">the report to display the compatibility chceks</param>
        void ShowCompatibilityProblems(Report report);

        /// <summary>
        /// Clears all Data
        /// </summary>
        void ResetUI(int browserCount);

        /// <summary>
        /// Changes the pdf button text back and re-enables it
        /// </summary>
        void PdfDone();

        /// <summary>
        /// Raised when the user clicks the redo test button
        /// </summary>
        event EventHandler RefreshResults;

        /// <summary>
        /// Raised when the pdf button is pressed and the report is not yet created
        /// </summary>
        event EventHandler<PDFEventArgs> CreatePDF;

        /// <summary>
        /// Raised when the view needs to be visible
        /// </summary>
        event EventHandler RequestVisiblity;

        /// <summary>
        /// Raised when the users wants to create a new test
        /// </summary>
        event EventHandler NewTest;
    }
}
