/*
 * Contract for a view that edits one test step and reports the user's save or cancel choice
 * through events.
 */
using RalmeNex.Shared.CustomEventArgs;
using System;
using RalmeNex.Shared.Models;

namespace RalmeNex.Views
{
    public interface ITestStepEditView : IView
    {
        TestStep TestStep { set; get; }

        TestStep UpdatedTestStep { get; }

        bool IsNewStep { get; set; }

        event EventHandler<TestStepEventArgs> SaveRequested;
        event EventHandler CancelRequested;
    }
}
