using System;

namespace RalmeNex.Views
{
    /// <summary>
    /// Represents a view that shows the differences of a screenshot to its baseline
    /// </summary>
    public interface IResponsiveResultDetailsView : IView
    {
        /// <summary>
        /// Opens the details window.
        /// </summary>
        void Show();
        void Close();

        /// <summary>
        /// Path of the screenshot to show.
        /// </summary>
        String ScreenshotFilename { set; }

        /// <summary>
        /// The browser name in the format of <code>family;arguments;name;resultupdateidentifier</code>
        /// </summary>
        String Browser { get; set; }
    }
}
