/*
 * Catches unhandled exceptions in the application domain, broadcasts them with their origin,
 * recent log lines and stack trace, and then shows an error dialog. From that dialog the user can
 * open a plain text report or send an HTML report through the mail client. The constructor hooks
 * the events with no view, and SetViews must supply the views before an exception arrives, because
 * the handler calls view directly. Log events are pushed in from outside through NewLogEntry and
 * are only turned into text when a report is built.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;
using log4net.Core;
using System.Text;

namespace RalmeNex.Controller
{
	public class UnhandeledExceptionController : BaseController
	{
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(UnhandeledExceptionController));

		private Exception currentException;
		private IUnhandeledExceptionView view;
		private IExceptionDetailsView detailsView;
        /// <summary>
        /// Holds the latest batch of log events given to NewLogEntry, or null if none has been
        /// given.
        /// </summary>
        private LoggingEvent[] LogContent;

		public UnhandeledExceptionController() :base(null)
		{
			AppDomain.CurrentDomain.UnhandledException += Application_Exception;
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
		}

		public void SetViews(IUnhandeledExceptionView view, IExceptionDetailsView detailsView)
		{
			this.view = view;
			this.detailsView = detailsView;

			view.OnShowDetails += View_OnShowDetails;
            view.OnSendEMailManually += View_OnSendEMailManually;
		}

        private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Logged from a pool thread: the runtime raises this event while it holds its loader
            // lock, and a log call here can wait for a thread that is logging and loading a class.
            var name = args.LoadedAssembly.FullName;
            System.Threading.ThreadPool.QueueUserWorkItem(o => log.Debug("AssemblyLoad: " + name));
        }

        public void NewLogEntry(LoggingEvent[] events)
        {
            // The batch replaces the earlier one and is not appended, so a report shows only the
            // events from the last call.
            this.LogContent = events;
        }

        private void View_OnSendEMailManually(object sender, EventArgs e)
        {
            view.Hide();
            try
            {
                // The mail body is the HTML report with spaces changed to %20, and the subject is
                // "Exception".
                var link = string.Format("mailto:{0}?Subject={1}&Body={2}", "support@vendor.example", "Exception", this.ExceptionToMessage(this.currentException, true).Replace(" ", "%20"));
                Process.Start(link);
            }
            catch (Exception)
            {
                // If the mail client can't be started, an information message is shown, with %APP%
                // replaced by the platform's app name, and the error dialog opens again.
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested { ErrorTitle = Texte.Information, ErrorText = Texte.Cannot_Sent_Error_Report.Replace("%APP%", PlatformHelper.IsMultibrowser ? "multibrowser" : "ralmenex") });
                view.ShowAsDialog();
            }
        }

		private void View_OnShowDetails(object sender, EventArgs e)
		{
			// The details dialog gets plain text with newlines, not the HTML form used for mail.
			detailsView.Message = ExceptionToMessage(currentException, false);
			detailsView.ShowAsDialog();
		}

		private void Application_Exception(object sender, UnhandledExceptionEventArgs e)
		{
            // ExceptionObject is typed as object, so it is cast to Exception.
            this.currentException = (Exception)e.ExceptionObject;
			
			var stackTrace = new StackTrace(currentException, true);
			// Frame 0 of an exception's stack trace is the method that threw, so the class and
			// method names come from there. The log part is HTML, and the stack trace part is
			// plain text.
			Bus<ExceptionOccured>.Instance.SendMessage(this, new ExceptionOccured { ClassName = stackTrace.GetFrame(0).GetMethod().DeclaringType.ToString(), MethodName = stackTrace.GetFrame(0).GetMethod().Name, Exception = currentException,Log = GenerateLog(), StackTrace = GenerateStacktrace(currentException, false) });

            view.ShowAsDialog();
		}

        private string GenerateLog()
        {
            var builder = new StringBuilder();
            // With no log events, an empty string is returned and no line breaks are added.
            if (this.LogContent != null && this.LogContent.Length > 0)
            {
                builder.Append("<br/><br/>");
                foreach (var loggingEvent in this.LogContent)
                {
                    // One HTML line per event: timestamp to milliseconds, thread in brackets,
                    // level, logger name, then the rendered message.
                    var value = loggingEvent.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss,fff") + " [" + loggingEvent.ThreadName + "] " + loggingEvent.Level + " " + loggingEvent.LoggerName + ": " + loggingEvent.RenderedMessage + "<br/>";
                    builder.Append(value);

                }
                builder.Append("<br/><br/>");
            }
            return builder.ToString();
        }

		private string ExceptionToMessage(Exception exception, bool isHTML)
		{
			// The one separator is used for every line, so the same builder serves both the mail
			// and the details dialog.
			var line = isHTML ? "<br/>" : Environment.NewLine;
			var message = "";

			message += "Action: " + line;
			// What the user was doing and the email come from the error dialog's fields as they
			// are when the report is built.
			message += view.WhatAreYouDoing + line + line;

			message += "Licence/EMail: " + line;
			message += view.EMail + line + line;

			message += "Version: " + line;
			message += Assembly.GetExecutingAssembly().GetName().Version + line + line;

			message += "Platform: " + line;
			message += view.GetPlatform() + line + line;

			message += GenerateStacktrace(exception, isHTML);

			return message;
		}

		private string GenerateStacktrace(Exception exception, bool isHTML)
		{
			var message = string.Empty;
			var line = isHTML ? "<br/>" : Environment.NewLine;

			if (exception != null)
			{
				message += "Type: " + exception.GetType().ToString() + line + line;
				if (exception.Message != null) message += "Message: " + exception.Message + line + line;
				if (exception.Source != null) message += "Source: " + exception.Source + line + line;
				if (exception.TargetSite != null) message += "Target: " + exception.TargetSite + line + line;
				// Windows line breaks in the trace are replaced with the chosen separator so that
				// the HTML form keeps its line breaks.
				if (exception.StackTrace != null) message += "StackTrace: " + exception.StackTrace.Replace("\r\n", line) + line + line;

				if (exception.GetType() != null) message += "Type: " + exception.GetType().ToString() + line + line;

				// Only the first inner exception is reported; deeper nested exceptions are not
				// followed.
				if (exception.InnerException != null)
				{
					message += "InnerException:";
					if (exception.InnerException.Message != null) message += "Message: " + exception.InnerException.Message + line + line;
					if (exception.InnerException.Source != null) message += "Source: " + exception.InnerException.Source + line + line;
					if (exception.InnerException.TargetSite != null) message += "Target: " + exception.InnerException.TargetSite + line + line;
					if (exception.InnerException.StackTrace != null) message += "StackTrace: " + exception.InnerException.StackTrace.Replace("\r\n", line) + line + line;
				}
			}

			return message;
		}
	}
}
