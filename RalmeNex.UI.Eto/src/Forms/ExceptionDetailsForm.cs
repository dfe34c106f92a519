/*
 * Shows exception text in a modal dialog whose layout the constructor loads from XAML. Message is
 * write-only and copies into MessageArea, so it can be set only after that load has filled the
 * property.
 */
using RalmeNex.Resources;
using RalmeNex.Views;
using Eto.Forms;
using Eto.Serialization.Xaml;

namespace RalmeNex.UI.Eto.Forms
{
    public class ExceptionDetailsForm : BaseDialog, IExceptionDetailsView
    {
        #region UI Controls
        public TextArea MessageArea { get; set; }
        #endregion

        #region Properties
        public string Message
        {
            set
            {
                MessageArea.Text = value;
            }
        }
        #endregion

        public ExceptionDetailsForm()
        {
            XamlReader.Load<ExceptionDetailsForm>(this);
            Title = Texte.Exception_Details;
        }

        public void ShowAsDialog()
        {
            ShowModal();
        }
    }
}
