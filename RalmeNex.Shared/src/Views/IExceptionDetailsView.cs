namespace RalmeNex.Views
{
    /// <summary>
    /// Dialog that shows exception details.
    /// </summary>
    public interface IExceptionDetailsView : IView
    {
        /// <summary>
        /// Sets the message to show
        /// </summary>
        string Message { set; }

        /// <summary>
        /// Shows the view as dialog
        /// </summary>
        void ShowAsDialog();
    }
}
