/*
 * Contract for a view that shows one test step and raises edit, delete and move-up or move-down
 * requests as events.
 */
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using System;

namespace RalmeNex.Views
{
    public interface ITestStepView : IView
    {
        TestStep Step { set; get; }

        /// <summary>
        /// Write-only, so callers cannot read the current setting back.
        /// </summary>
        bool EditAllowed { set; }

        event EventHandler<TestStepEventArgs> EditRequested;
        event EventHandler DeleteRequested;
        event EventHandler UpRequested;
        event EventHandler DownRequested;
    }
}
