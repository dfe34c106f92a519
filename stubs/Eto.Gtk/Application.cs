// Headless stand-in for Eto's Gtk platform: the application (a UI-thread loop fed by a blocking queue),
// message boxes, file/folder dialogs and the screen.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.GtkSharp.Forms
{
    public class ApplicationHandler : WidgetHandler<Application>, Application.IHandler
    {
        public static ApplicationHandler Instance { get; private set; }
        readonly Thread ui = Thread.CurrentThread;
        readonly Queue<Action> queue = new Queue<Action>();
        volatile bool quit;
        Exception reported;

        public ApplicationHandler() { Instance = this; }

        Application.ICallback Cb => (Application.ICallback)Callback;
        public bool IsUIThread => Thread.CurrentThread == ui;
        public bool Quitting => quit;
        /// <summary>The control holding the keyboard focus.</summary>
        public static Control Focused { get; set; }

        /// <summary>Runs queued actions on the UI thread until <paramref name="done"/> holds (main loop and modal loops).</summary>
        public void Pump(Func<bool> done)
        {
            while (true)
            {
                Action action;
                lock (queue)
                {
                    while (queue.Count == 0 && !done()) Monitor.Wait(queue);
                    if (done()) return;
                    action = queue.Dequeue();
                }
                Execute(action);
            }
        }

        void Execute(Action action)
        {
            try { action(); }
            catch (Exception ex)
            {
                if (ex != reported) { reported = ex; Cb.OnUnhandledException(Widget, new UnhandledExceptionEventArgs(ex, true)); }
                throw;
            }
        }

        public void Wake() { lock (queue) Monitor.PulseAll(queue); }

        public void Run()
        {
            quit = false;
            Cb.OnInitialized(Widget, EventArgs.Empty);
            Pump(() => quit);
        }

        public void Quit()
        {
            // As on Gtk, quitting closes the open main form first (its Closing may cancel); closing it quits again.
            if (Widget.MainForm?.Visible == true) { Widget.MainForm.Close(); return; }
            var e = new CancelEventArgs();
            Cb.OnTerminating(Widget, e);
            if (e.Cancel) return;
            quit = true;
            Wake();
        }

        public void Invoke(Action action)
        {
            if (IsUIThread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                AsyncInvoke(() => { try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void AsyncInvoke(Action action) { lock (queue) { queue.Enqueue(action); Monitor.PulseAll(queue); } }

        public void RunIteration()
        {
            while (true)
            {
                Action action;
                lock (queue) { if (queue.Count == 0) return; action = queue.Dequeue(); }
                Execute(action);
            }
        }

        public void Attach(object context) { }
        public void Open(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        public void OnMainFormChanged() { }
        public void Restart() => throw new NotSupportedException("Restart is not available in the headless platform");
        public bool QuitIsSupported => true;
        public Keys CommonModifier => Keys.Control;
        public Keys AlternateModifier => Keys.Alt;
        public string BadgeLabel { get; set; }
        public bool IsActive => true;
        public Theme Theme { get; set; }
    }

    public class MessageBoxHandler : MessageBox.IHandler
    {
        public string Text { get; set; }
        public string Caption { get; set; }
        public MessageBoxType Type { get; set; }
        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxDefaultButton DefaultButton { get; set; }

        // Nobody is there to read it: the text is logged and the box is accepted at once.
        public DialogResult ShowDialog(Control parent)
        {
            Log.Write($"MessageBox [{Type}] {Caption}: {Text}");
            return Buttons == MessageBoxButtons.YesNo || Buttons == MessageBoxButtons.YesNoCancel ? DialogResult.Yes : DialogResult.Ok;
        }
    }

    static class Log
    {
        public static void Write(string text) { Console.WriteLine(text); Trace.WriteLine(text); }
    }

    public abstract class FileDialogHandler<TWidget> : WidgetHandler<TWidget>, FileDialog.IHandler where TWidget : FileDialog
    {
        readonly List<FileFilter> filters = new List<FileFilter>();
        public void InsertFilter(int index, FileFilter filter) => filters.Insert(index, filter);
        public void RemoveFilter(int index) => filters.RemoveAt(index);
        public void ClearFilters() => filters.Clear();
        public string FileName { get; set; }
        public int CurrentFilterIndex { get; set; }
        public bool CheckFileExists { get; set; }
        public string Title { get; set; }
        public Uri Directory { get; set; }

        // Answers as a user who accepts the preset name (in the preset folder); with no name preset, Cancel.
        public DialogResult ShowDialog(Window parent)
        {
            if (string.IsNullOrEmpty(FileName)) { Log.Write($"{GetType().Name}: no file name given, cancelled"); return DialogResult.Cancel; }
            if (!Path.IsPathRooted(FileName) && Directory != null) FileName = Path.Combine(Directory.LocalPath, FileName);
            if (CheckFileExists && !File.Exists(FileName)) { Log.Write($"{GetType().Name}: {FileName} does not exist, cancelled"); return DialogResult.Cancel; }
            Log.Write($"{GetType().Name}: {FileName}");
            return DialogResult.Ok;
        }
    }

    public class OpenFileDialogHandler : FileDialogHandler<OpenFileDialog>, OpenFileDialog.IHandler
    {
        public OpenFileDialogHandler() { CheckFileExists = true; }
        public bool MultiSelect { get; set; }
        public IEnumerable<string> Filenames => string.IsNullOrEmpty(FileName) ? Enumerable.Empty<string>() : new[] { FileName };
    }

    public class SaveFileDialogHandler : FileDialogHandler<SaveFileDialog>, SaveFileDialog.IHandler { }

    public class SelectFolderDialogHandler : WidgetHandler<SelectFolderDialog>, SelectFolderDialog.IHandler
    {
        public string Title { get; set; }
        public string Directory { get; set; }

        public DialogResult ShowDialog(Window parent)
        {
            Log.Write($"SelectFolderDialog: {Directory ?? "no folder given, cancelled"}");
            return string.IsNullOrEmpty(Directory) ? DialogResult.Cancel : DialogResult.Ok;
        }
    }

    /// <summary>One fixed 1920x1080 screen.</summary>
    public class ScreenHandler : WidgetHandler<Screen>, Screen.IHandler
    {
        public Image GetImage(RectangleF rect) => new Bitmap((int)rect.Width, (int)rect.Height, PixelFormat.Format32bppRgb);
        public float Scale => 1f;
        public float RealScale => 1f;
        public int BitsPerPixel => 24;
        public RectangleF Bounds => new RectangleF(0, 0, 1920, 1080);
        public RectangleF WorkingArea => Bounds;
        public bool IsPrimary => true;
    }

    public class ScreensHandler : Screen.IScreensHandler
    {
        Screen primary;
        public Screen PrimaryScreen => primary ?? (primary = new Screen(new ScreenHandler()));
        public IEnumerable<Screen> Screens { get { yield return PrimaryScreen; } }
    }
}
