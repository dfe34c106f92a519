using RalmeNex.Shared.Models;
using System;
using System.Collections.Generic;

namespace RalmeNex.Views
{
    /// <summary>
    /// One row in the recent responsive tests list.
    /// </summary>
    public interface IRecentResponsiveTestListEntryView : IView
    {
        String URL { get; set; }
        List<ResponsiveTestBrowser> Browsers { get; set; }

        /// <summary>
        /// Raised when the user wants to use the test again
        /// </summary>
        event EventHandler TestStarted;
    }
}
