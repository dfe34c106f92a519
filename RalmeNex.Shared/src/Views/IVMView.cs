/*
 * Contract for a view that shows a status message with a percentage and raises a run-in-background
 * request.
 */
using System;

namespace RalmeNex.Views
{
    public interface IVMView :IView
    {
        event EventHandler RequestVisiblity;

        event EventHandler RunInBackgroundRequested;

        void SetStatus(string message, int percent);
    }
}
