// Headless stand-in for Eto's Gtk platform: text, button, list, tree, progress, image and web controls.
// Setting state from the program raises the same change events a real toolkit raises.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.GtkSharp.Forms.Controls
{
    public abstract class TextControlHandler<TControl, TWidget, TCallback> : ControlHandler<TControl, TWidget, TCallback>, TextControl.IHandler, CommonControl.IHandler
        where TWidget : TextControl where TControl : class, new()
    {
        public virtual string Text
        {
            get => Get("");
            set { if (Change(value ?? "", "")) ((TextControl.ICallback)Callback).OnTextChanged(Widget, EventArgs.Empty); }
        }
        public Color TextColor { get => Get(Colors.Black); set => Put(value); }
        public Font Font { get => Get<Font>() ?? (Font = new Font(SystemFont.Default)); set => Put(value); }
        public bool UseMnemonic { get => Get(true); set => Put(value); }
        public bool AlwaysShowMnemonic { get => Get<bool>(); set => Put(value); }
    }

    /// <summary>The label's native object: the Gtk label settings a style may change.</summary>
    public class EtoLabel
    {
        public int MaxWidthChars { get; set; } = -1;
    }

    public class LabelHandler : TextControlHandler<EtoLabel, Label, TextControl.ICallback>, Label.IHandler
    {
        public TextAlignment TextAlignment { get => Get(TextAlignment.Left); set => Put(value); }
        public VerticalAlignment VerticalAlignment { get => Get(VerticalAlignment.Top); set => Put(value); }
        public WrapMode Wrap { get => Get(WrapMode.Word); set => Put(value); }
        public TextTrimming Trimming { get => Get(TextTrimming.None); set => Put(value); }
    }

    public class ButtonHandler : TextControlHandler<object, Button, Button.ICallback>, Button.IHandler
    {
        public Image Image { get => Get<Image>(); set => Put(value); }
        public ButtonImagePosition ImagePosition { get => Get(ButtonImagePosition.Left); set => Put(value); }
        public bool ImageNextToText { get => Get(true); set => Put(value); }
        public Size MinimumSize { get => Get<Size>(); set => Put(value); }
    }

    public class LinkButtonHandler : TextControlHandler<object, LinkButton, LinkButton.ICallback>, LinkButton.IHandler
    {
        public Color DisabledTextColor { get => Get(Colors.Gray); set => Put(value); }
        public WrapMode Wrap { get => Get(WrapMode.Word); set => Put(value); }
        public TextTrimming Trimming { get => Get(TextTrimming.None); set => Put(value); }
    }

    public class CheckBoxHandler : TextControlHandler<object, CheckBox, CheckBox.ICallback>, CheckBox.IHandler
    {
        public bool? Checked { get => Get<bool?>(false); set { if (Change(value, false)) Callback.OnCheckedChanged(Widget, EventArgs.Empty); } }
        public bool ThreeState { get => Get<bool>(); set => Put(value); }
    }

    /// <summary>Radio buttons made with the same controller form a group: checking one unchecks the others.</summary>
    public class RadioButtonHandler : TextControlHandler<object, RadioButton, RadioButton.ICallback>, RadioButton.IHandler
    {
        List<RadioButtonHandler> group;
        List<RadioButtonHandler> Group => group ?? (group = new List<RadioButtonHandler> { this });

        public void Create(RadioButton controller)
        {
            group = controller == null ? new List<RadioButtonHandler>() : ((RadioButtonHandler)controller.Handler).Group;
            group.Add(this);
        }

        public bool Checked
        {
            get => Get<bool>();
            set
            {
                if (value) foreach (var other in Group.Where(o => o != this && o.Checked).ToList()) other.Checked = false;
                if (Change(value)) Callback.OnCheckedChanged(Widget, EventArgs.Empty);
            }
        }
    }

    public class TextBoxHandler : TextControlHandler<object, TextBox, TextBox.ICallback>, TextBox.IHandler
    {
        public override string Text
        {
            get => base.Text;
            set => base.Text = MaxLength > 0 && value != null && value.Length > MaxLength ? value.Substring(0, MaxLength) : value;
        }
        public bool ReadOnly { get => Get<bool>(); set => Put(value); }
        public int MaxLength { get => Get<int>(); set => Put(value); }
        public string PlaceholderText { get => Get<string>(); set => Put(value); }
        public int CaretIndex { get => Get<int>(); set => Put(value); }
        public Range<int> Selection { get => Get(new Range<int>(0, -1)); set => Put(value); }
        public bool ShowBorder { get => Get(true); set => Put(value); }
        public TextAlignment TextAlignment { get => Get(TextAlignment.Left); set => Put(value); }
        public AutoSelectMode AutoSelectMode { get => Get(AutoSelectMode.OnFocus); set => Put(value); }
        public bool AlwaysShowSelection { get => Get<bool>(); set => Put(value); }
        public void SelectAll() => Selection = new Range<int>(0, Text.Length - 1);
        public int GetCharacterIndex(PointF location) => -1;
    }

    public class PasswordBoxHandler : TextControlHandler<object, PasswordBox, TextControl.ICallback>, PasswordBox.IHandler
    {
        public bool ReadOnly { get => Get<bool>(); set => Put(value); }
        public int MaxLength { get => Get<int>(); set => Put(value); }
        public char PasswordChar { get => Get('\u2022'); set => Put(value); }
    }

    public class TextAreaHandler : TextControlHandler<object, TextArea, TextArea.ICallback>, TextArea.IHandler
    {
        public void Append(string text, bool scrollToCursor) => Text += text;
        public void SelectAll() => Selection = new Range<int>(0, Text.Length - 1);
        public void ScrollTo(Range<int> range) { }
        public void ScrollToStart() { }
        public void ScrollToEnd() { }
        public bool ReadOnly { get => Get<bool>(); set => Put(value); }
        public bool Wrap { get => Get(true); set => Put(value); }
        public string SelectedText
        {
            get { var s = Selection; int n = s.End - s.Start + 1; return n > 0 && s.Start + n <= Text.Length ? Text.Substring(s.Start, n) : ""; }
            set
            {
                var s = Selection; var t = Text;
                int start = Math.Min(Math.Max(s.Start, 0), t.Length), n = Math.Max(0, Math.Min(s.End - s.Start + 1, t.Length - start));
                Text = t.Remove(start, n).Insert(start, value ?? "");
            }
        }
        public Range<int> Selection
        {
            get => Get(new Range<int>(0, -1));
            set { if (Change(value, new Range<int>(0, -1))) Callback.OnSelectionChanged(Widget, EventArgs.Empty); }
        }
        public int CaretIndex { get => Get<int>(); set { if (Change(value)) Callback.OnCaretIndexChanged(Widget, EventArgs.Empty); } }
        public bool AcceptsTab { get => Get(true); set => Put(value); }
        public bool AcceptsReturn { get => Get(true); set => Put(value); }
        public TextReplacements TextReplacements { get => Get(TextReplacements.None); set => Put(value); }
        public TextReplacements SupportedTextReplacements => TextReplacements.None;
        public TextAlignment TextAlignment { get => Get(TextAlignment.Left); set => Put(value); }
        public bool SpellCheck { get => Get<bool>(); set => Put(value); }
        public bool SpellCheckIsSupported => false;
        public BorderType Border { get => Get(BorderType.Bezel); set => Put(value); }
        public int TextLength => Text.Length;
    }

    /// <summary>ComboBox/ListBox: the selection follows the DataStore (cleared on Reset or when its item is removed).</summary>
    public abstract class ListHandler<TWidget, TCallback> : ControlHandler<object, TWidget, TCallback>, ListControl.IHandler
        where TWidget : ListControl
    {
        IEnumerable<object> store;
        protected int selected = -1;

        public IEnumerable<object> DataStore
        {
            get => store;
            set
            {
                if (store is INotifyCollectionChanged old) old.CollectionChanged -= StoreChanged;
                store = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += StoreChanged;
                Select(-1);
            }
        }

        void StoreChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset) Select(-1);
            else if (e.Action == NotifyCollectionChangedAction.Add && selected >= 0 && e.NewStartingIndex >= 0 && e.NewStartingIndex <= selected) selected += e.NewItems.Count;
            else if (e.Action == NotifyCollectionChangedAction.Remove && selected >= e.OldStartingIndex + e.OldItems.Count) selected -= e.OldItems.Count;
            else if (e.Action == NotifyCollectionChangedAction.Remove && selected >= e.OldStartingIndex) Select(-1);
        }

        protected string ItemText(int index) => index < 0 || store == null ? null : Widget.ItemTextBinding?.GetValue(store.ElementAtOrDefault(index));

        protected void Select(int index)
        {
            if (index >= (store?.Count() ?? 0)) index = -1;
            if (index == selected) return;
            selected = index;
            OnSelected();
            ((ListControl.ICallback)Callback).OnSelectedIndexChanged(Widget, EventArgs.Empty);
        }
        protected virtual void OnSelected() { }

        public int SelectedIndex { get => selected; set => Select(value); }
        public Font Font { get => Get<Font>() ?? (Font = new Font(SystemFont.Default)); set => Put(value); }
        public Color TextColor { get => Get(Colors.Black); set => Put(value); }
        public IIndirectBinding<string> ItemTextBinding { get => Get<IIndirectBinding<string>>(); set => Put(value); }
        public IIndirectBinding<string> ItemKeyBinding { get => Get<IIndirectBinding<string>>(); set => Put(value); }
    }

    /// <summary>An editable combo box: choosing an item puts its text in the entry; typing other text leaves no item chosen.</summary>
    public class ComboBoxHandler : ListHandler<ComboBox, ComboBox.ICallback>, ComboBox.IHandler
    {
        string text = "";

        protected override void OnSelected() { if (selected >= 0) Text = ItemText(selected); }

        public string Text
        {
            get => text;
            set
            {
                value = value ?? "";
                if (value == text) return;
                text = value;
                Callback.OnTextChanged(Widget, EventArgs.Empty);
                if (selected >= 0 && (ItemText(selected) ?? "") != text) Select(-1);
            }
        }
        public bool ReadOnly { get => Get<bool>(); set => Put(value); }
        public bool AutoComplete { get => Get<bool>(); set => Put(value); }
        public bool ShowBorder { get => Get(true); set => Put(value); }
    }

    public class ListBoxHandler : ListHandler<ListBox, ListBox.ICallback>, ListBox.IHandler
    {
        public BorderType Border { get => Get(BorderType.Bezel); set => Put(value); }
        public IIndirectBinding<Image> ItemImageBinding { get => Get<IIndirectBinding<Image>>(); set => Put(value); }
    }

    public class ProgressBarHandler : ControlHandler<object, ProgressBar, Control.ICallback>, ProgressBar.IHandler
    {
        public int MinValue { get => Get(0); set => Put(value); }
        public int MaxValue { get => Get(100); set => Put(value); }
        public int Value { get => Get(0); set => Put(value); }
        public bool Indeterminate { get => Get<bool>(); set => Put(value); }
    }

    public class ImageViewHandler : ControlHandler<object, ImageView, Control.ICallback>, ImageView.IHandler
    {
        public Image Image { get => Get<Image>(); set => Put(value); }
    }

    public class TreeViewHandler : ControlHandler<object, TreeView, TreeView.ICallback>, TreeView.IHandler
    {
        ITreeStore store;
        ITreeItem selected;

        public ITreeStore DataStore { get => store; set { store = value; SelectedItem = null; } }
        public ITreeItem SelectedItem
        {
            get => selected;
            set { if (selected == value) return; selected = value; Callback.OnSelectionChanged(Widget, EventArgs.Empty); }
        }
        static bool Contains(IDataStore<ITreeItem> items, ITreeItem item)
        {
            for (int i = 0; items != null && i < items.Count; i++)
                if (items[i] == item || Contains(items[i], item)) return true;
            return false;
        }
        // The tree is re-read from the store; a selected item that is gone is no longer selected.
        public void RefreshData() { if (selected != null && !Contains(store, selected)) SelectedItem = null; }
        public void RefreshItem(ITreeItem item) { }
        public ITreeItem GetNodeAt(PointF point) => null;
        public bool LabelEdit { get => Get<bool>(); set => Put(value); }
        public Color TextColor { get => Get(Colors.Black); set => Put(value); }
    }

    /// <summary>Keeps the page (URL, or HTML given with LoadHtml) and its history; load events fire on the UI loop. No script engine.</summary>
    public class WebViewHandler : ControlHandler<object, WebView, WebView.ICallback>, WebView.IHandler
    {
        readonly List<KeyValuePair<Uri, string>> history = new List<KeyValuePair<Uri, string>>();
        int position = -1;

        void Navigate(Uri uri, string html, int to = -1)
        {
            var loading = new WebViewLoadingEventArgs(uri, true);
            Callback.OnDocumentLoading(Widget, loading);
            if (loading.Cancel) return;
            if (to < 0)
            {
                history.RemoveRange(position + 1, history.Count - position - 1);
                history.Add(new KeyValuePair<Uri, string>(uri, html));
                to = history.Count - 1;
            }
            position = to;
            var title = DocumentTitle;
            ApplicationHandler.Instance.AsyncInvoke(() =>
            {
                Callback.OnNavigated(Widget, new WebViewLoadedEventArgs(uri));
                Callback.OnDocumentTitleChanged(Widget, new WebViewTitleEventArgs(title));
                Callback.OnDocumentLoaded(Widget, new WebViewLoadedEventArgs(uri));
            });
        }

        public Uri Url { get => position < 0 ? null : history[position].Key; set => Navigate(value, null); }
        public void LoadHtml(string html, Uri baseUri) => Navigate(baseUri ?? new Uri("about:blank"), html);
        public string DocumentTitle
        {
            get
            {
                var html = position < 0 ? null : history[position].Value;
                var m = html == null ? null : Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return m != null && m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value.Trim()) : "";
            }
        }
        public bool CanGoBack => position > 0;
        public bool CanGoForward => position < history.Count - 1;
        public void GoBack() { if (CanGoBack) Navigate(history[position - 1].Key, history[position - 1].Value, position - 1); }
        public void GoForward() { if (CanGoForward) Navigate(history[position + 1].Key, history[position + 1].Value, position + 1); }
        public void Reload() { if (position >= 0) Navigate(history[position].Key, history[position].Value, position); }
        public void Stop() { }
        public string ExecuteScript(string script) => null;
        public Task<string> ExecuteScriptAsync(string script) => Task.FromResult<string>(null);
        public void ShowPrintDialog() { }
        public bool BrowserContextMenuEnabled { get => Get(true); set => Put(value); }
    }
}
