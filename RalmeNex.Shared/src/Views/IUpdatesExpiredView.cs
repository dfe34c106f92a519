/*
 * Contract for a view offering continue or cancel, with a flag that callers read.
 */
using System;

namespace RalmeNex.Views
{
    public interface IUpdatesExpiredView : IView
    {
        bool DontShowMessageAgain { get; }

        event EventHandler OnContinue;
        event EventHandler OnCancel;
        event EventHandler RequestVisiblity;
    }
}
