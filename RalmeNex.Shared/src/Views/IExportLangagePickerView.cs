using RalmeNex.Shared.Enums;


namespace RalmeNex.Views
{
    /// <summary>
    /// PickLanguage blocks until the user has chosen a language.
    /// </summary>
    public interface IExportLangagePickerView : IView
    {
        /// <summary>
        /// Shows the view and provides a language as soon the user told it so.
        /// </summary>
        ExportLanguage PickLanguage();
    }
}
