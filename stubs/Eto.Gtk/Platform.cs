// Headless stand-in for Eto's Gtk platform (Eto.Gtk): registers the handlers the project uses.
// Eto's Platform.Detect loads "Eto.GtkSharp.Platform, Eto.Gtk" on Linux, so `new Application()` picks this.
using Eto.Drawing;
using Eto.Forms;
using Eto.GtkSharp.Drawing;
using Eto.GtkSharp.Forms;
using Eto.GtkSharp.Forms.Controls;

namespace Eto.GtkSharp
{
    public class Platform : Eto.Platform
    {
        public override string ID => "gtk";
        public override bool IsGtk => true;
        public override bool IsDesktop => true;

        public Platform()
        {
            Add<Application.IHandler>(() => new ApplicationHandler());
            Add<Form.IHandler>(() => new FormHandler());
            Add<Dialog.IHandler>(() => new DialogHandler());
            Add<Panel.IHandler>(() => new PanelHandler());
            Add<Scrollable.IHandler>(() => new ScrollableHandler());
            Add<TableLayout.IHandler>(() => new TableLayoutHandler());
            Add<GroupBox.IHandler>(() => new GroupBoxHandler());
            Add<TabControl.IHandler>(() => new TabControlHandler());
            Add<TabPage.IHandler>(() => new TabPageHandler());
            Add<Label.IHandler>(() => new LabelHandler());
            Add<Button.IHandler>(() => new ButtonHandler());
            Add<LinkButton.IHandler>(() => new LinkButtonHandler());
            Add<CheckBox.IHandler>(() => new CheckBoxHandler());
            Add<RadioButton.IHandler>(() => new RadioButtonHandler());
            Add<TextBox.IHandler>(() => new TextBoxHandler());
            Add<PasswordBox.IHandler>(() => new PasswordBoxHandler());
            Add<TextArea.IHandler>(() => new TextAreaHandler());
            Add<ComboBox.IHandler>(() => new ComboBoxHandler());
            Add<ListBox.IHandler>(() => new ListBoxHandler());
            Add<ProgressBar.IHandler>(() => new ProgressBarHandler());
            Add<ImageView.IHandler>(() => new ImageViewHandler());
            Add<TreeView.IHandler>(() => new TreeViewHandler());
            Add<WebView.IHandler>(() => new WebViewHandler());
            Add<OpenFileDialog.IHandler>(() => new OpenFileDialogHandler());
            Add<SaveFileDialog.IHandler>(() => new SaveFileDialogHandler());
            Add<SelectFolderDialog.IHandler>(() => new SelectFolderDialogHandler());
            Add<MessageBox.IHandler>(() => new MessageBoxHandler());
            Add<Screen.IScreensHandler>(() => new ScreensHandler());
            Add<Screen.IHandler>(() => new ScreenHandler());
            Add<Bitmap.IHandler>(() => new BitmapHandler());
            Add<Font.IHandler>(() => new FontHandler());
            Add<FontFamily.IHandler>(() => new FontFamilyHandler());
        }
    }
}
