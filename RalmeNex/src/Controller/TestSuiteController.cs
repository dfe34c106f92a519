/*
 * Runs the edit view of the loaded test suite. It turns the view's commands into bus messages for
 * running, showing, recording, saving and loading, and it writes exports to disk itself. The
 * current suite is set only by TestSuiteAvailable, and most handlers read it without a null check,
 * so they expect a suite to be loaded. The save path is asked for once and then kept on the suite.
 * Closing saves first and then broadcasts a null suite, which hides this view and shows the start
 * view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RalmeNex.Devices;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Services;
using RalmeNex.Shared;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using RalmeNex.Views;

namespace RalmeNex.Controller
{
	public class TestSuiteController : BaseController
	{
		private ITestSuiteView view;
		private TestSuite currentSuite;

		public TestSuiteController(ITestSuiteView view) : base(view)
		{
			this.view = view;

			Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;
			Bus<TestSuiteAvailable>.Instance.MessageRecieved += TestSuiteAvailable;
			Bus<TestCaseUpdated>.Instance.MessageRecieved += TestCaseUpdated;

			view.SaveTestSuite += View_SaveTestSuite;
			view.CloseTestSuite += View_CloseTestSuite;

			view.DeleteTestCase += View_DeleteTestCase;
			view.DetailsTestCase += View_DetailsTestCase;
			view.EditTestCase += View_EditTestCase;
			view.RecordNewTestCase += View_RecordNewTestCase;
			view.ExportTestSuite += View_ExportTestSuite;
			view.RunCurrentTestSuite += View_RunCurrentTestSuite;
			view.RunTestCase += View_RunTestCase;
		}

		private void View_RunTestCase(object sender, TestCaseEventArgs e)
		{
			// Setting TestCase runs one case; leaving it unset, as the next handler does, runs the
			// whole suite.
			Bus<RequestTestRun>.Instance.SendMessage(this, new RequestTestRun { TestCase = e.TestCase, TestSuite = currentSuite });
		}

		private void View_RunCurrentTestSuite(object sender, EventArgs e)
		{
			Bus<RequestTestRun>.Instance.SendMessage(this, new RequestTestRun { TestSuite = currentSuite });
		}

		private void View_ExportTestSuite(object sender, EventArgs e)
		{
			var language = view.PickExportLanguage();
			// None means no language was picked, so nothing is built or written.
			if (language == Shared.Enums.ExportLanguage.None)
				return;

			var exportContent = new StringBuilder();
			var exportService = new TestCaseExportService(language);

			string path;
			// The service's extension goes to the path dialog, and a false return cancels the
			// export.
			if (!view.GetExportPath(out path, exportService.GetExtension()))
				return;

			// The file is the service's start text, one block per test case in suite order, then
			// the end text.
			exportContent.Append(exportService.GetStart(currentSuite));

			foreach (var tCase in currentSuite.TestCases)
			{
				exportContent.Append(exportService.ExportTestCase(tCase));
			}

			exportContent.Append(exportService.GetEnd());

			if (File.Exists(path))
				File.Delete(path);

			File.WriteAllText(path, exportContent.ToString());
			// The success notice goes through the error message channel with an Information title.
			Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested { ErrorText = Texte.Export_Success, ErrorTitle = Texte.Information });
		}

		private void TestCaseUpdated(object sender, BusEventArgs<TestCaseUpdated> e)
		{
			// IndexOf finds the entry by the test case's equality, and the updated object takes
			// its place. The suite is then saved, which may ask for a path, and shown again.
			currentSuite.TestCases[currentSuite.TestCases.IndexOf(e.Message.TestCase)] = e.Message.TestCase;
			View_SaveTestSuite(this, EventArgs.Empty);
			view.DisplayTestSuite(currentSuite);
		}

		private void View_EditTestCase(object sender, TestCaseEventArgs e)
		{
			Bus<ShowTestCase>.Instance.SendMessage(this, new ShowTestCase { TestCase = e.TestCase });
		}

		private void View_DetailsTestCase(object sender, TestCaseEventArgs e)
		{
			Bus<ShowTestCase>.Instance.SendMessage(this, new ShowTestCase { TestCase = e.TestCase });
		}

		private void View_RecordNewTestCase(object sender, EventArgs e)
		{
			Bus<TestRecordRequested>.Instance.SendMessage(this, new TestRecordRequested());
		}

		private void View_DeleteTestCase(object sender, TestCaseEventArgs e)
		{
			// Returns null, and so nothing is removed, when no case in the suite equals the one
			// from the view.
			var testCase = currentSuite.TestCases.Where(o => o.Equals(e.TestCase)).FirstOrDefault();
			if (testCase == null) return;

			currentSuite.TestCases.Remove(testCase);
			// Takes the name from the view so that redisplaying the suite keeps a name the user
			// has typed but not saved.
			currentSuite.Name = view.SuiteName;

			view.DisplayTestSuite(currentSuite);
		}

		private void View_CloseTestSuite(object sender, EventArgs e)
		{
			// If the user cancels the save path dialog, the save is skipped but the suite is still
			// closed.
			View_SaveTestSuite(sender, e);
			Bus<TestSuiteAvailable>.Instance.SendMessage(this, new TestSuiteAvailable { Suite = null });
		}

		private void View_SaveTestSuite(object sender, EventArgs e)
		{
			// A suite with no path asks for one, and cancelling ends the save before any message
			// is sent.
			if (string.IsNullOrEmpty(currentSuite.Path))
			{
				string path;
				if (view.GetSavePath(out path))
					currentSuite.Path = path;
				else
					return;
			}

			// The name is taken from the view before saving so that an edited name is written.
			currentSuite.Name = view.SuiteName;
			Bus<SaveTestSuiteRequested>.Instance.SendMessage(this, new SaveTestSuiteRequested { Suite = currentSuite, Path = currentSuite.Path });
		}

		private void TestSuiteAvailable(object sender, BusEventArgs<TestSuiteAvailable> e)
		{
			currentSuite = e.Message.Suite;
			if (currentSuite != null)
			{
				view.DisplayTestSuite(currentSuite);
				view.SetVisibility(true);
			}
			else
			{
				view.SetVisibility(false);
			}

			// Load options can ask for an automatic run, and the result path and video flag are
			// passed on with it.
			if (e.Message.RunAfterLoad)
			{
				Bus<RequestTestRun>.Instance.SendMessage(this, new RequestTestRun { TestSuite = currentSuite, RunAutomatically = true, ResultPath = e.Message.ResultPath, RecordVideo = e.Message.RecordVideo });
			}
		}

		private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
		{
			// Visible only on the edit view and only while a suite is loaded.
			view.SetVisibility(e.Message.NavigationItem.Equals(Enums.NavigationItem.EditView) && currentSuite != null);
		}
	}
}
