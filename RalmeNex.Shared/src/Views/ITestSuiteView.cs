/*
 * Contract for a view that presents a test suite. It raises suite-level events and per-case events
 * carrying TestCaseEventArgs. It asks the user for save and export paths and for an export
 * language. It displays execution results for the whole suite and for single cases.
 */
using System;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using RalmeNex.Shared.Enums;

namespace RalmeNex.Views
{
    public interface ITestSuiteView : IView
    {
        event EventHandler RequestVisiblity;
        event EventHandler CloseTestSuite;
        event EventHandler RunCurrentTestSuite;
        event EventHandler RecordNewTestCase;
        event EventHandler SaveTestSuite;
        event EventHandler ExportTestSuite;

        event EventHandler<TestCaseEventArgs> EditTestCase;
        event EventHandler<TestCaseEventArgs> DeleteTestCase;
        event EventHandler<TestCaseEventArgs> RunTestCase;
        event EventHandler<TestCaseEventArgs> DetailsTestCase;
        
        string SuiteName { get; }

        /// <summary>
        /// The bool result tells whether an out path was obtained.
        /// </summary>
        bool GetSavePath(out string path);
        bool GetExportPath(out string path, string extension);

        void DisplayTestSuite(TestSuite suite);
        void SetTestSuiteStatus(TestExecutionResult result);
        /// <summary>
        /// Single cases are addressed by an int id.
        /// </summary>
        void SetTestCaseStatus(int id, TestExecutionResult result);
        ExportLanguage PickExportLanguage();
    }
}
