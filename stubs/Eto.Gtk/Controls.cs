// Headless stand-in for Eto's Gtk platform: the common control base, containers, layouts and windows.
// Widgets keep their state; events are raised through Eto's callbacks when the program acts on them.
using System;
using System.Collections.Generic;
using CancelEventArgs = System.ComponentModel.CancelEventArgs;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.GtkSharp.Forms
{
    /// <summary>Base of every control handler: a property bag plus the Control.IHandler members.</summary>
    public abstract class ControlHandler<TControl, TWidget, TCallback> : WidgetHandler<TControl, TWidget, TCallback>, Control.IHandler
        where TWidget : Control where TControl : class, new()
    {
        readonly Dictionary<string, object> bag = new Dictionary<string, object>();
        Size size = new Size(-1, -1);

        protected override TControl CreateControl() => new TControl();
        protected T Get<T>(T def = default, [CallerMemberName] string name = null) => bag.TryGetValue(name, out var v) ? (T)v : def;
        protected void Put(object value, [CallerMemberName] string name = null) => bag[name] = value;
        /// <summary>Stores the value and tells whether it differs from the previous one.</summary>
        protected bool Change<T>(T value, T def = default, [CallerMemberName] string name = null)
        {
            var old = Get(def, name);
            bag[name] = value;
            return !Equals(old, value);
        }
        protected Control.ICallback ControlCallback => (Control.ICallback)Callback;

        // Size: a dimension set by the program is kept; an unset one follows the parent (controls fill their cell).
        protected virtual Size FallbackSize => Widget.Parent?.Size ?? new Size(1, 1);
        public virtual Size Size
        {
            get { var auto = size.Width < 0 || size.Height < 0 ? FallbackSize : Size.Empty; return new Size(size.Width >= 0 ? size.Width : auto.Width, size.Height >= 0 ? size.Height : auto.Height); }
            set { if (size == value) return; size = value; ControlCallback.OnSizeChanged(Widget, EventArgs.Empty); }
        }
        public int Width { get => Size.Width; set => Size = new Size(value, size.Height); }
        public int Height { get => Size.Height; set => Size = new Size(size.Width, value); }
        public Color BackgroundColor { get => Get<Color>(); set => Put(value); }
        public bool Enabled { get => Get(true); set { if (Change(value, true)) ControlCallback.OnEnabledChanged(Widget, EventArgs.Empty); } }
        // Visible as the user sees it (Eto: "visible to the user"): it, and each container up to a shown window, is visible.
        public virtual bool Visible { get => Get(true) && (Widget is Window || Widget.Parent?.Visible == true); set { if (Change(value, true) && value && Widget.Loaded) ControlCallback.OnShown(Widget, EventArgs.Empty); } }
        public virtual Point Location { get => Get<Point>(); set => Put(value); }
        public string ToolTip { get => Get<string>(); set => Put(value); }
        public Cursor Cursor { get => Get<Cursor>(); set => Put(value); }
        public int TabIndex { get => Get<int>(); set => Put(value); }
        public bool TabStop { get => Get(true); set => Put(value); }
        public bool AllowDrop { get => Get<bool>(); set => Put(value); }
        public ContextMenu ContextMenu { get => Get<ContextMenu>(); set => Put(value); }
        public bool HasFocus => ApplicationHandler.Focused == Widget;
        public bool IsMouseCaptured => false;
        public IEnumerable<string> SupportedPlatformCommands => Enumerable.Empty<string>();
        public IEnumerable<Control> VisualControls => Enumerable.Empty<Control>();

        /// <summary>Moves the keyboard focus here: the previous holder gets LostFocus, this one GotFocus.</summary>
        public void Focus()
        {
            var old = ApplicationHandler.Focused;
            if (old == Widget) return;
            ApplicationHandler.Focused = Widget;
            if (old != null) ((Control.ICallback)((ICallbackSource)old).Callback).OnLostFocus(old, EventArgs.Empty);
            ControlCallback.OnGotFocus(Widget, EventArgs.Empty);
        }

        public PointF PointToScreen(PointF point)
        {
            var window = Widget as Window ?? Widget.ParentWindow;
            return window == null ? point : new PointF(point.X + window.Location.X, point.Y + window.Location.Y);
        }
        public PointF PointFromScreen(PointF point)
        {
            var origin = PointToScreen(PointF.Empty);
            return new PointF(point.X - origin.X, point.Y - origin.Y);
        }
        public SizeF GetPreferredSize(SizeF availableSize) => Size;
        public void Invalidate(bool invalidateChildren) { }
        public void Invalidate(Rectangle rect, bool invalidateChildren) { }
        public void SuspendLayout() { }
        public void ResumeLayout() { }
        public void UpdateLayout() { }
        public virtual void OnPreLoad(EventArgs e) { }
        public virtual void OnLoad(EventArgs e) { }
        public virtual void OnLoadComplete(EventArgs e) { }
        public virtual void OnUnLoad(EventArgs e) { }
        public void SetParent(Container oldParent, Container newParent) { }
        public void MapPlatformCommand(string systemCommand, Command command) { }
        public void DoDragDrop(DataObject data, DragEffects allowedEffects, Image image, PointF cursorOffset) { }
        public Window GetNativeParentWindow() => null; // Control.ParentWindow asks here only when no Window is above the control
        public bool CaptureMouse() => false;
        public void ReleaseMouseCapture() { }
        public void AddGesture(Gesture item) { }
        public void ClearGestures() { }
        public void RemoveGesture(Gesture item) { }
    }

    public abstract class ContainerHandler<TWidget, TCallback> : ControlHandler<object, TWidget, TCallback>, Container.IHandler where TWidget : Container
    {
        public Size ClientSize { get => Size; set => Size = value; }
        public bool RecurseToChildren => true;
    }

    public abstract class PanelHandler<TWidget, TCallback> : ContainerHandler<TWidget, TCallback>, Panel.IHandler where TWidget : Panel
    {
        public Control Content { get => Get<Control>(); set => Put(value); }
        public Padding Padding { get => Get<Padding>(); set => Put(value); }
        public Size MinimumSize { get => Get<Size>(); set => Put(value); }
    }

    /// <summary>Panel, and with it StackLayout and DynamicLayout (Eto builds those from Panel and TableLayout).</summary>
    public class PanelHandler : PanelHandler<Panel, Control.ICallback> { }

    public class GroupBoxHandler : PanelHandler<GroupBox, Control.ICallback>, GroupBox.IHandler
    {
        public Font Font { get => Get<Font>() ?? (Font = new Font(SystemFont.Bold)); set => Put(value); }
        public string Text { get => Get(""); set => Put(value ?? ""); }
        public Color TextColor { get => Get(Colors.Black); set => Put(value); }
    }

    public class ScrollableHandler : PanelHandler<Scrollable, Scrollable.ICallback>, Scrollable.IHandler
    {
        public void UpdateScrollSizes() { }
        public Point ScrollPosition
        {
            get => Get<Point>();
            set { if (Change(value)) Callback.OnScroll(Widget, new ScrollEventArgs(value)); }
        }
        public Size ScrollSize { get => Get(Content?.Size ?? Size); set => Put(value); }
        public BorderType Border { get => Get(BorderType.Bezel); set => Put(value); }
        public Rectangle VisibleRect => new Rectangle(ScrollPosition, Size);
        public bool ExpandContentWidth { get => Get(true); set => Put(value); }
        public bool ExpandContentHeight { get => Get(true); set => Put(value); }
        public float MinimumZoom { get => Get(1f); set => Put(value); }
        public float MaximumZoom { get => Get(1f); set => Put(value); }
        public float Zoom { get => Get(1f); set => Put(value); }
    }

    public class TableLayoutHandler : ContainerHandler<TableLayout, Control.ICallback>, TableLayout.IHandler
    {
        bool[] columnScale = new bool[0], rowScale = new bool[0];
        public void CreateControl(int columns, int rows) { columnScale = new bool[columns]; rowScale = new bool[rows]; }
        public bool GetColumnScale(int column) => columnScale[column];
        public void SetColumnScale(int column, bool scale) => columnScale[column] = scale;
        public bool GetRowScale(int row) => rowScale[row];
        public void SetRowScale(int row, bool scale) => rowScale[row] = scale;
        public Size Spacing { get => Get<Size>(); set => Put(value); }
        public Padding Padding { get => Get<Padding>(); set => Put(value); }
        public void Update() { }
        // Eto keeps the cells itself (TableLayout.Rows); nothing is drawn.
        public void Add(Control control, int x, int y) { }
        public void Move(Control control, int x, int y) { }
        public void Remove(Control control) { }
    }

    public class TabPageHandler : PanelHandler<TabPage, Control.ICallback>, TabPage.IHandler
    {
        public string Text { get => Get(""); set => Put(value ?? ""); }
        public Image Image { get => Get<Image>(); set => Put(value); }
    }

    public class TabControlHandler : ContainerHandler<TabControl, TabControl.ICallback>, TabControl.IHandler
    {
        readonly List<TabPage> pages = new List<TabPage>();
        int selected = -1;

        void Select(int index, bool always = false)
        {
            if (index == selected && !always) return;
            selected = index;
            Callback.OnSelectedIndexChanged(Widget, EventArgs.Empty);
        }
        public int SelectedIndex { get => selected; set => Select(value); }
        public void InsertTab(int index, TabPage page)
        {
            pages.Insert(index, page);
            if (selected < 0) Select(0);
            else if (index <= selected) selected++;
        }
        public void RemoveTab(int index, TabPage page)
        {
            pages.RemoveAt(index);
            if (index == selected) Select(pages.Count == 0 ? -1 : Math.Min(index, pages.Count - 1), true);
            else if (index < selected) selected--;
        }
        public void ClearTabs() { pages.Clear(); Select(-1); }
        public DockPosition TabPosition { get => Get(DockPosition.Top); set => Put(value); }
    }

    /// <summary>Windows start hidden; Show makes them visible (Shown), Close asks Closing, hides and raises Closed.</summary>
    public abstract class WindowHandler<TWidget> : PanelHandler<TWidget, Window.ICallback>, Window.IHandler where TWidget : Window
    {
        protected bool closed;
        Rectangle restore;
        TaskCompletionSource<bool> modal;

        protected WindowHandler() { Put(false, nameof(Visible)); }
        protected ApplicationHandler App => ApplicationHandler.Instance;
        protected override Size FallbackSize => MinimumSize.Width > 0 ? MinimumSize : new Size(1024, 768);

        protected void ShowWindow()
        {
            closed = false;
            Visible = true;
        }

        public void Close()
        {
            if (closed) return;
            var e = new CancelEventArgs();
            Callback.OnClosing(Widget, e);
            // A Closing handler may have closed the window itself.
            if (e.Cancel || closed) return;
            closed = true;
            Put(false, nameof(Visible));
            Callback.OnClosed(Widget, EventArgs.Empty);
            modal?.TrySetResult(true);
            App?.Wake();
            // As on Linux, closing the main form ends the application.
            if (Widget is Form && Application.Instance?.MainForm == Widget) Application.Instance.Quit();
        }

        protected Task ModalTask() => (modal = new TaskCompletionSource<bool>()).Task;

        public override Point Location
        {
            get => base.Location;
            set { if (base.Location == value) return; base.Location = value; Callback.OnLocationChanged(Widget, EventArgs.Empty); }
        }
        public Rectangle Bounds { get => new Rectangle(Location, Size); set { Location = value.Location; Size = value.Size; } }
        public WindowState WindowState
        {
            get => Get(WindowState.Normal);
            set
            {
                var old = WindowState;
                if (old == value) return;
                if (old == WindowState.Normal) restore = Bounds;
                Put(value);
                if (value == WindowState.Maximized) Bounds = Rectangle.Round(Screen.WorkingArea);
                else if (value == WindowState.Normal) Bounds = restore;
                Callback.OnWindowStateChanged(Widget, EventArgs.Empty);
            }
        }
        public Rectangle RestoreBounds => WindowState == WindowState.Normal ? Bounds : restore;
        public void BringToFront() { }
        public void SendToBack() { }
        public void SetOwner(Window owner) => Put(owner, "Owner");
        public ToolBar ToolBar { get => Get<ToolBar>(); set => Put(value); }
        public double Opacity { get => Get(1.0); set => Put(value); }
        public string Title { get => Get(""); set => Put(value ?? ""); }
        public Screen Screen => Screen.PrimaryScreen;
        public MenuBar Menu { get => Get<MenuBar>(); set => Put(value); }
        public Icon Icon { get => Get<Icon>(); set => Put(value); }
        public bool Resizable { get => Get(true); set => Put(value); }
        public bool Maximizable { get => Get(true); set => Put(value); }
        public bool Minimizable { get => Get(true); set => Put(value); }
        public bool Closeable { get => Get(true); set => Put(value); }
        public bool ShowInTaskbar { get => Get(true); set => Put(value); }
        public bool Topmost { get => Get<bool>(); set => Put(value); }
        public WindowStyle WindowStyle { get => Get(WindowStyle.Default); set => Put(value); }
        public float LogicalPixelSize => 1f;
        public bool MovableByWindowBackground { get => Get<bool>(); set => Put(value); }
        public bool AutoSize { get => Get<bool>(); set => Put(value); }
    }

    public class FormHandler : WindowHandler<Form>, Form.IHandler
    {
        public void Show() => ShowWindow();
        public bool ShowActivated { get => Get(true); set => Put(value); }
        public bool CanFocus { get => Get(true); set => Put(value); }
    }

    public class DialogHandler : WindowHandler<Dialog>, Dialog.IHandler
    {
        readonly List<Button> positive = new List<Button>(), negative = new List<Button>();

        /// <summary>Shows the dialog and runs a nested loop on the UI queue until it is closed (or the application quits).</summary>
        public void ShowModal()
        {
            ModalTask();
            ShowWindow();
            App.Pump(() => closed || App.Quitting);
        }
        public Task ShowModalAsync()
        {
            var task = ModalTask();
            ShowWindow();
            return task;
        }
        public DialogDisplayMode DisplayMode { get => Get(DialogDisplayMode.Default); set => Put(value); }
        public Button DefaultButton { get => Get<Button>(); set => Put(value); }
        public Button AbortButton { get => Get<Button>(); set => Put(value); }
        public void InsertDialogButton(bool positiveButton, int index, Button item) => (positiveButton ? positive : negative).Insert(index, item);
        public void RemoveDialogButton(bool positiveButton, int index, Button item) => (positiveButton ? positive : negative).RemoveAt(index);
    }
}
