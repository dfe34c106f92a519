/*
 * Shows the start view for creating or opening a test suite while no suite is loaded, and builds a
 * default suite when a recorded test case arrives with none loaded. The controller tracks the
 * current suite only through TestSuiteAvailable messages, so it learns of loads, new suites and
 * closes from the bus. Opening disables the view and sends LoadTestSuiteRequested, and the next
 * TestSuiteAvailable enables it again. Creating only requests a recording, and the suite is made
 * once the first test case comes back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using RalmeNex.Devices;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Shared;
using RalmeNex.Shared.CustomEventArgs;
using RalmeNex.Shared.Models;
using RalmeNex.Views;

namespace RalmeNex.Controller
{
	public class TestManagerController : BaseController
	{
		private ITestManagerView view;
		private TestSuite currentSuite;

		public TestManagerController(ITestManagerView view) : base(view)
		{
			this.view = view;

			Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;
			Bus<TestSuiteAvailable>.Instance.MessageRecieved += TestSuiteAvailable;
			Bus<NewTestCaseAvailable>.Instance.MessageRecieved += NewTestCaseAvailable;

			view.CreateNewTestSuite += View_CreateNewTestSuite;
			view.OpenTestSuite += View_OpenTestSuite;
		}

		private void NewTestCaseAvailable(object sender, BusEventArgs<NewTestCaseAvailable> e)
		{
			// The first recorded case creates the suite, and later cases are added to the same
			// one.
			if (currentSuite == null)
			{
				currentSuite = CreateNewTestSuite();
			}

			currentSuite.TestCases.Add(e.Message.TestCase);
            // Broadcasting the suite is how TestSuiteController receives it and shows it in its
            // own view.
            Bus<TestSuiteAvailable>.Instance.SendMessage(this, new TestSuiteAvailable { Suite = currentSuite });
		}

		private void TestSuiteAvailable(object sender, BusEventArgs<TestSuiteAvailable> e)
		{
			view.SetEnabled(true);
			currentSuite = e.Message.Suite;
			// Only a null suite, sent on close, makes the view visible here; a loaded suite leaves
			// its visibility unchanged.
			if(currentSuite == null)view.SetVisibility(true);
		}

		private void View_OpenTestSuite(object sender, TestSuiteEventArgs e)
		{
			view.SetEnabled(false);
			Bus<LoadTestSuiteRequested>.Instance.SendMessage(this, new LoadTestSuiteRequested { Path = e.Path });
		}

		private void View_CreateNewTestSuite(object sender, EventArgs e)
		{
			Bus<TestRecordRequested>.Instance.SendMessage(this, new TestRecordRequested());
		}

		private TestSuite CreateNewTestSuite()
		{
			var config = new TestRunConfiguration
			{
				TestBrowsers = new System.Collections.Generic.List<string>()
			};

			// Of the browser configurations whose canIUseBrowser is "chrome", the one with the
			// highest parsed version wins, and an unparsable version counts as 0: versions "96"
			// and "abc" give the "96" entry. If none match, First throws.
			config.TestBrowsers.Add(BrowserConfiguration.GetAllBrowserConfigurations().Where(o => o.Value.canIUseBrowser.Equals("chrome")).OrderByDescending(o => double.TryParse(o.Value.canIUseVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out double version) ? version : 0).First().Value.browser);
			
			return new TestSuite
			{
				Name = Texte.New_Test_Suite,
				Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
				TestCases = new System.Collections.Generic.List<TestCase>(),
				TestRunConfiguration = config
			};
		}

		private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
		{
			// Visible only on the edit view and only while no suite is loaded, the reverse of the
			// suite view's rule.
			view.SetVisibility(e.Message.NavigationItem.Equals(Enums.NavigationItem.EditView) && currentSuite == null);
		}
	}
}
