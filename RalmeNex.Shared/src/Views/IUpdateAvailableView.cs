/*
 * Contract for a view that shows a given version string and raises an install event.
 */
using System;

namespace RalmeNex.Views
{
    public interface IUpdateAvailableView : IView
    {
        void ShowUpdate(string latestVersion);

        event EventHandler OnInstall;

        void Hide();
    }
}
