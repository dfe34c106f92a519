/*
 * Sets up and runs an Eto application, creates its forms, and sends message boxes to the UI
 * thread. ApplicationWrapper keeps the application and the main form in static fields. Initialize
 * or InitializeMac must run first, to register styles and create the application, and
 * CreateMainForm must run before Run, which hands the stored form to the application. Close and
 * the message-box helpers go through GApplication.Instance rather than the stored field. Only
 * ShowBlockingInformationMessageBox waits for its dialog to close.
 */
using System;
using System.IO;
using System.Reflection;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.UI.Eto.Forms;
using RalmeNex.Views;
using Eto.Forms;
using GApplication = Eto.Forms.Application;
using EtoPlatform = Eto.Platforms;
using Style = Eto.Style;
using Eto.Drawing;

namespace RalmeNex.UI
{
    /// <summary>
    /// This class is a wrapper for UI specific Eto implementation.
    /// </summary>
    public static class ApplicationWrapper
    {
        #region Windows

        /// <summary>
        /// Set by Initialize or InitializeMac and read only by Run, so one of those must be called
        /// first.
        /// </summary>
        private static GApplication app;

        /// <summary>
        /// Set only by CreateMainForm and passed to the application by Run.
        /// </summary>
        private static Form mainForm;

        /// <summary>
        /// Initialize an Eto application.
        /// </summary>
        public static void Initialize()
        {
            // Styles are registered before the application is created, so they are in place before
            // any control is built.
            InitializeStyles();
            app = new GApplication();
        }

        private static void InitializeStyles()
        {
            // Gtk labels with the "Wrap" style are capped at 25 characters wide, Mac gets no
            // styles at all, and every other platform gets the button colours below.
            if (PlatformHelper.RunningPlatform() == Platform.Gtk)
            {
                Style.Add<global::Eto.GtkSharp.Forms.Controls.LabelHandler>("Wrap", h => h.Control.MaxWidthChars = 25);
            }
            else if (PlatformHelper.RunningPlatform() == Platform.Mac)
            {
                return;
            }
            else
            {
                // A null style name gives the default look for buttons that name no other style.
                Style.Add<Button>(null, h => { h.BackgroundColor = Colors.DarkGreen; h.TextColor = Colors.White; });

                Style.Add<Button>("image-button", h => { h.BackgroundColor = Colors.White; h.TextColor = Colors.Black; });

                // Each "nav-" style colours one navigation button, and "nav-selected" switches a
                // button to dark grey.
                Style.Add<Button>("nav-live", h => { h.BackgroundColor = Colors.DarkTurquoise; h.TextColor = Colors.White; });
                Style.Add<Button>("nav-compare", h => { h.BackgroundColor = Colors.Black; h.TextColor = Colors.White; });
                Style.Add<Button>("nav-screenshots", h => { h.BackgroundColor = Colors.DarkOrange; h.TextColor = Colors.White; });
                Style.Add<Button>("nav-responsive", h => { h.BackgroundColor = Colors.DarkKhaki; h.TextColor = Colors.White; });
                Style.Add<Button>("nav-testmanager", h => { h.BackgroundColor = Colors.SaddleBrown; h.TextColor = Colors.White; });
                Style.Add<Button>("nav-analytics", h => { h.BackgroundColor = Colors.DarkBlue; h.TextColor = Colors.White; });
                Style.Add<Button>("nav-selenium", h => { h.BackgroundColor = Colors.DarkRed; h.TextColor = Colors.White; });
                Style.Add<Button>("nav-settings", h => { h.BackgroundColor = Colors.DarkGreen; h.TextColor = Colors.White; });

                Style.Add<Button>("nav-selected", h => { h.BackgroundColor = Colors.DarkGray; h.TextColor = Colors.White; });
            }
        }

        /// <summary>
        /// Initialize an Eto application for Mac.
        /// </summary>
        public static void InitializeMac()
        {
            InitializeStyles();
            // Same style setup as Initialize, but the application is bound to the Mac64
            // platform.
            app = new GApplication(EtoPlatform.Mac64);
        }

        public static IMainView CreateMainForm()
        {
            mainForm = new MainForm();
            return (IMainView)mainForm;
        }

        public static IExceptionDetailsView CreateExceptionDetailsForm()
        {
            return new ExceptionDetailsForm();
        }

        public static IUpdateAvailableView CreateUpdateAvailableForm()
        {
            return new UpdateAvailableForm();
        }

        public static void Run()
        {
            app.Run(mainForm);
        }

        public static string ExecutablePath()
        {
            return Path.GetDirectoryName(Path.Combine(Assembly.GetEntryAssembly().Location, "RalmeNex.exe"));
        }

        public static IUnhandeledExceptionView CreateUnhandeledExceptionForm()
        {
            return new UnhandeledExceptionForm();
        }

        public static void Close()
        {
            // Does nothing if no application exists. The quit is queued with AsyncInvoke, so the
            // caller returns at once instead of waiting for the UI thread.
            if (GApplication.Instance != null)
                GApplication.Instance.AsyncInvoke(() => {
                    try
                    {
                        // An InvalidOperationException from Quit is swallowed, so a failed quit
                        // never reaches the queued callback's caller.
                        GApplication.Instance.Quit();
                    }
                    catch (InvalidOperationException) { }
                });
        }
        #endregion
    }
}

namespace RalmeNex.UI.Helper
{
    /// <summary>
    /// Helper class for showing a message box
    /// </summary>
    public static class MessageBoxHelper
    {
        /// <summary>
        /// Shows an error message box with a custom title.
        /// </summary>
        /// <param name="content">Content of the message box.</param>
        /// <param name="title">Custom title of the message box.</param>
        public static void ShowErrorMessageBox(string content, string title)
        {
            // AsyncInvoke queues the dialog on the UI thread and returns at once, so callers on
            // any thread are never held up by the modal box.
            GApplication.Instance.AsyncInvoke(() =>
            {
                MessageBox.Show(content, title, MessageBoxType.Error);
            });
        }

        public static void ShowInformationMessageBox(string content, string title)
        {
            GApplication.Instance.AsyncInvoke(() =>
            {
                MessageBox.Show(content, title, MessageBoxType.Information);
            });
        }

        public static void ShowBlockingInformationMessageBox(string content, string title)
        {
            // Invoke runs the modal box on the UI thread and holds the caller until the user
            // dismisses it.
            GApplication.Instance.Invoke(() =>
            {
                MessageBox.Show(content, title, MessageBoxType.Information);
            });
        }
    }
}
