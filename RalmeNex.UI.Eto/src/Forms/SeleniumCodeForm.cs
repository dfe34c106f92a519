/*
 * Shows Selenium example code for several languages. After loading the XAML layout, the
 * constructor sets the title, the headline, an explanation and one text area per language from
 * resource strings, and nothing changes them afterwards.
 */
namespace RalmeNex.UI.Eto.Forms
{
    using global::Eto.Forms;
    using global::Eto.Serialization.Xaml;

    using RalmeNex.Resources;

    public class SeleniumCodeForm : BaseForm 
    {
        public Label Headline { get; set; }
        public Label Explain { get; set; }
        public TextArea JavaCode { get; set; }
        public TextArea CSharpCode { get; set; }
        public TextArea PythonCode { get; set; }
        public TextArea JavaScriptCode { get; set; }
        public TextArea RubyCode { get; set; }


        public SeleniumCodeForm()
        {
            XamlReader.Load(this);

            base.Title = Texte.SeleniumCode;
            this.Headline.Text = Texte.SeleniumCode;
            // The headline keeps its font family and grows four points, in bold.
            Headline.Font = new global::Eto.Drawing.Font(Headline.Font.Family, Headline.Font.Size + 4, global::Eto.Drawing.FontStyle.Bold, global::Eto.Drawing.FontDecoration.None);

            Explain.Text = Texte.Selenium_Step3_Explain;

            JavaCode.Text = Texte.JavaExample;
            CSharpCode.Text = Texte.CSharpExample;
            PythonCode.Text = Texte.PythonExample;
            RubyCode.Text = Texte.RubyExample;
            JavaScriptCode.Text = Texte.JavaScriptExample;
        }
    }
}
