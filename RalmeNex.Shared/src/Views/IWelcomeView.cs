/*
 * Contract for a view exposing a selected NavigationItem, an explain subview and a button toggle.
 */
using RalmeNex.Enums;
using System;

namespace RalmeNex.Views
{
    public interface IWelcomeView : IView
    {
        NavigationItem SelectedItem { get; }

        IExplainView GetExplainView();

        void ToggleButtons(bool value);

        event EventHandler SelectionChanged;
        event EventHandler RequestVisiblity;
    }
}
