/*
 * Asks the user for an export language in a modal dialog and returns it as an ExportLanguage
 * value. The constructor fills the combo box from the enum. PickLanguage blocks in ShowModal while
 * the Ok and Cancel handlers set the canceled flag and close. ExportLanguage.None stands for both
 * a cancel and a missing or invalid choice.
 */
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Views;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;

namespace RalmeNex.UI.Eto.Forms
{
    public class ExportLanguagePicker : BaseDialog, IExportLangagePickerView
    {
        #region UI Controls
        public Button Ok { get; set; }
        public Button Cancel { get; set; }
        public ComboBox LanguageSelection { get; set; }
        #endregion

        #region Member
        /// <summary>
        /// Set to true before each showing and cleared only by Ok; closing the window any other way leaves it true.
        /// </summary>
        private bool canceled = false;
        #endregion

        public ExportLanguagePicker()
        {
            XamlReader.Load<ExportLanguagePicker>(this);

            Title = Texte.PickLanguage;
            Ok.Text = Texte.OK;
            Cancel.Text = Texte.Cancel;

            // Each entry uses the localized text for display and the enum name as its key, so
            // PickLanguage can parse the key back. None is left out because it means no choice.
            foreach (ExportLanguage language in Enum.GetValues(typeof(ExportLanguage)))
            {
                if (language == ExportLanguage.None)
                    continue;
                LanguageSelection.Items.Add(GetLanguageText(language), language.ToString());
            }
        }

        public ExportLanguage PickLanguage()
        {
            canceled = true;
            ShowModal();

            if (canceled)
                return ExportLanguage.None;

            // With nothing selected the key is null, which TryParse rejects, so Ok without a
            // choice also yields None. Picking the Java entry stores the key "Java", which parses
            // to ExportLanguage.Java.
            if (!Enum.TryParse(LanguageSelection.SelectedKey, out ExportLanguage language))
                return ExportLanguage.None;

            return language;
        }

        public void Ok_Click(object sender, EventArgs args)
        {
            canceled = false;
            Close();
        }

        public void Cancel_Click(object sender, EventArgs args)
        {
            canceled = true;
            Close();
        }

        private string GetLanguageText(ExportLanguage language)
        {
            switch (language)
            {
                case ExportLanguage.CSharp:
                    return Texte.CSharp;
                case ExportLanguage.CSharp_Nunit:
                    return Texte.CSharp_Nunit;
                case ExportLanguage.CSharp_VSTest:
                    return Texte.CSharp_VSTest;
                case ExportLanguage.Java:
                    return Texte.Java;
                case ExportLanguage.Java_JUnit:
                    return Texte.Java_JUnit;
                case ExportLanguage.Java_TestNG:
                    return Texte.Java_TestNG;
                case ExportLanguage.Node_Mocha:
                    return Texte.Node_Mocha;
                case ExportLanguage.Python:
                    return Texte.Python;
                case ExportLanguage.Ruby:
                    return Texte.Ruby;
                // Any enum value not listed here gets an empty display text.
                default:
                    return String.Empty;
            }
        }
    }
}
