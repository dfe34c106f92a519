/*
 * Shows one responsive-test screenshot in a maximized white window whose title is the browser
 * name. Controls come from XAML loaded in the constructor, and the view interface's Show goes
 * straight to the base form's Show.
 */
namespace RalmeNex.UI.Eto.Forms
{
    using global::Eto.Forms;
    using global::Eto.Serialization.Xaml;

    using global::Eto.Drawing;
    using RalmeNex.Resources;
    using RalmeNex.Views;

    public class ResponsiveResultDetailsForm : BaseForm, IResponsiveResultDetailsView
    {
        public ImageView ScreenshotImage { get; set; }
               

        private string screenshotFilename;
        /// <summary>
        /// Decodes the file into the image right away, so the path must name a readable image when
        /// it is assigned.
        /// </summary>
        public string ScreenshotFilename { set { ScreenshotImage.Image = new Bitmap(value); screenshotFilename = value; } }
               
        public string Browser
        {
            get { return base.Title; }
            set { base.Title = value;  }
        }

        public ResponsiveResultDetailsForm()
            : base()
        {
            XamlReader.Load(this);
            this.Maximize();

            this.BackgroundColor = Colors.White;
        }
        #region IResponsiveResultDetailsView

        void IResponsiveResultDetailsView.Show()
        {
            base.Show();
        }


        #endregion IResponsiveResultDetailsView
    }
}
