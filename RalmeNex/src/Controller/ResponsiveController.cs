/*
 * Drives the responsive-test screen by relaying message-bus traffic to an IResponsiveView and
 * turning the view's GenerateScreenshots request into a new responsive test. The constructor wires
 * the view event and bus subscriptions. SettingsAvailable builds the browser and resolution
 * choices, and the other handlers copy the URL of a newly started test into the view or refresh
 * the history and recent-test lists. A shared resultsAvailable flag decides whether a navigation
 * change may show the view. Generating screenshots validates input, records history, picks a save
 * path and publishes NewResponsiveTestAvailable.
 */
using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.Models;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using Messages = RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RalmeNex.Controller
{
	public class ResponsiveController : BaseController
	{
		private IResponsiveView view;
		private ExplainController explainController;
		/// <summary>
		/// Set to true by NewResponsiveTestAvailable and ResponsiveTestFinished, and set to false
		/// by ResponsiveTestCanceled; while it is true, NavigationItemChanged keeps the view
		/// hidden.
		/// </summary>
		private bool resultsAvailable = false;
		//--------------------------------------------------------------------
		public ResponsiveController(IResponsiveView view)
			: base(view)
		{
			this.view = view;
			view.GenerateScreenshots += View_GenerateScreenshots;

			//pass explain view to explain controller
			explainController = new ExplainController(view.GetExplainView());

			//subscribe to messages
			Bus<Messages.NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;
			Bus<Messages.HistoryAvailable>.Instance.MessageRecieved += HistoryAvailable;
			// The live, screenshot, analytics and compare handlers only copy the test's URL, so
			// the URL box follows whichever test was started last.
			Bus<Messages.NewLiveTestAvailable>.Instance.MessageRecieved += NewLiveTestAvailable;
			Bus<Messages.NewScreenshotTestAvailable>.Instance.MessageRecieved += NewScreenshotTestAvailable;
			Bus<Messages.NewResponsiveTestAvailable>.Instance.MessageRecieved += NewResponsiveTestAvailable;
			Bus<Messages.NewAnalyticsTestAvailable>.Instance.MessageRecieved += NewAnalyticsTestAvailable;
			Bus<Messages.NewCompareTestAvailable>.Instance.MessageRecieved += NewCompareTestAvailable;
			Bus<Messages.RecentResponsiveTestsAvailable>.Instance.MessageRecieved += RecentResponsiveTestsAvailable;
			Bus<Messages.SettingsAvailable>.Instance.MessageRecieved += SettingsAvailable;
			Bus<Messages.ResponsiveTestCanceled>.Instance.MessageRecieved += ResponsiveTestCanceled;
			Bus<Messages.ResponsiveTestFinished>.Instance.MessageRecieved += ResponsiveTestFinished;
		}

		private void ResponsiveTestFinished(object sender, BusEventArgs<Messages.ResponsiveTestFinished> e)
		{
			resultsAvailable = true;
		}

		private void ResponsiveTestCanceled(object sender, BusEventArgs<Messages.ResponsiveTestCanceled> e)
		{
			resultsAvailable = false;
		}

		private void SettingsAvailable(object sender, BusEventArgs<Messages.SettingsAvailable> e)
		{
			// The list holds one entry per configured resolution for the highest Chrome version,
			// then a portrait and a landscape entry for each mobile configuration in key order;
			// for example, resolutions "1024x768" and "Fullscreen" plus two mobile devices give 1
			// + 4 = 5 entries. Chrome is chosen among keys starting with "CHROME", ranked by
			// canIUseVersion parsed with the invariant culture; an unparsable version ranks as 0,
			// and First throws if no such key exists.
			List<ResponsiveTestBrowser> responsiveTestBrowsers = new List<ResponsiveTestBrowser>();

			//add all responsive browsers from settings
			BrowserConfiguration latestBrowser = BrowserConfiguration.GetAllBrowserConfigurations()
				.Where(o => o.Key.StartsWith("CHROME"))
				.OrderByDescending(o => double.TryParse(o.Value.canIUseVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out double version) ? version : 0)
				.First()
				.Value;

			foreach (string resolution in e.Message.Resolutions)
			{
				// The comparison is exact and case-sensitive, so any other spelling of Fullscreen
				// becomes a normal resolution entry.
				if (resolution.Equals("Fullscreen"))
				{
					//fullscreen is not added as a browser option
				}
				else
				{
					responsiveTestBrowsers.Add(new ResponsiveTestBrowser()
					{
						Browser = latestBrowser.browser,
						Name = latestBrowser.name,
						Resolution = resolution
					});
				}
			}

			//add all mobile devices
			foreach (var configuration in BrowserConfiguration.GetAllBrowserConfigurations().Where(o => o.Value.isMobileBrowser).OrderBy(o => o.Key))
			{
				//add portrait version for each device
				responsiveTestBrowsers.Add(new ResponsiveTestBrowser()
				{
					Browser = configuration.Value.browser,
					Name = configuration.Value.name,
					Resolution = "Portrait"
				});

				//add landscape version for each device
				responsiveTestBrowsers.Add(new ResponsiveTestBrowser()
				{
					Browser = configuration.Value.browser,
					Name = configuration.Value.name,
					Resolution = "Landscape"
				});
			}

			//inform view about available browsers
			view.SetBrowserOptions(responsiveTestBrowsers);
		}

		private void NewResponsiveTestAvailable(object sender, BusEventArgs<Messages.NewResponsiveTestAvailable> e)
		{
			// A started responsive test counts as available results, so later navigation changes
			// keep the view hidden until the test is canceled.
			resultsAvailable = true;
			//update url
			view.Url = e.Message.ResponsiveTestModel.Url;
		}

		private void RecentResponsiveTestsAvailable(object sender, BusEventArgs<Messages.RecentResponsiveTestsAvailable> e)
		{
			view.UpdateRecentResponsiveTests(e.Message.RecentResponsiveTests);
		}

		private void NewCompareTestAvailable(object sender, BusEventArgs<Messages.NewCompareTestAvailable> e)
		{
			view.Url = e.Message.CompareTestModel.Url;
		}

		private void NewAnalyticsTestAvailable(object sender, BusEventArgs<Messages.NewAnalyticsTestAvailable> e)
		{
			view.Url = e.Message.AnalyticsTestModel.Url;
		}

		private void NewScreenshotTestAvailable(object sender, BusEventArgs<Messages.NewScreenshotTestAvailable> e)
		{
			view.Url = e.Message.ScreenshotTestModel.Url;
		}

		private void NewLiveTestAvailable(object sender, BusEventArgs<Messages.NewLiveTestAvailable> e)
		{
			view.Url = e.Message.LiveTestModel.Url;
		}

		private void HistoryAvailable(object sender, BusEventArgs<Messages.HistoryAvailable> e)
		{
			view.UpdateHistory(e.Message.History);
		}

		private void NavigationItemChanged(object sender, BusEventArgs<Messages.NavigationItemChanged> e)
		{
			// With results present, the view stays hidden whichever item is selected; otherwise it
			// is visible only for SPACE_BROWSING.
			if(resultsAvailable)
			{
				view.SetVisibility(false);
				return;
			}

			view.SetVisibility(e.Message.NavigationItem.Equals(NavigationItem.SPACE_BROWSING));
		}

		private void View_GenerateScreenshots(object sender, ResponsiveTestEventArgs eventArgs)
		{
			//check if url is valid
			string validatedUrl = string.Empty;
			// On success ValidateUrl supplies the normalized URL used from here on; on failure an
			// error is requested over the bus, focus returns to the URL box, and no test is
			// created.
			if (!URLValidationHelper.ValidateUrl(eventArgs.URL, out validatedUrl))
			{
				Bus<Messages.ErrorMessageRequested>.Instance.SendMessage(this, new Messages.ErrorMessageRequested()
				{
					ErrorText = Texte.Valid_URL_Error,
					ErrorTitle = Texte.Information,
				});

				//focus url text box
				view.FocusUrl();

				//search is invalid
				return;
			}

			//check if at least one browser is selected
			if(eventArgs.Browsers.Count == 0)
			{
				// An empty selection also aborts with an error message, but the focus is left
				// where it is.
				Bus<Messages.ErrorMessageRequested>.Instance.SendMessage(this, new Messages.ErrorMessageRequested()
				{
					ErrorText = Texte.Select_At_Least_One_Browser,
					ErrorTitle = Texte.Information,
				});

				//search is invalid
				return;
			}

			// The normalized URL is written back to the view, and view.Url is then read as the
			// source for the history entry and the test model.
			view.Url = validatedUrl;

			view.Url = validatedUrl;

			HistoryHelper.AddToHistory(view.Url);
			// Broadcasting the updated history lets every HistoryAvailable subscriber refresh its
			// list.
			Bus<Messages.HistoryAvailable>.Instance.SendMessage(this, new Messages.HistoryAvailable()
			{
				History = HistoryHelper.History,
			});

			// The folder name depends on the multibrowser flag, and the path always ends with a
			// separator; with a personal folder P it is P/RalmeNex/, and on macOS
			// P/Documents/RalmeNex/.
			string pathExtension = PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex";

			//use users documents folder for default save path
			string savePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + pathExtension + Path.DirectorySeparatorChar;

			//if its mac os use Documents folder
			if(PlatformHelper.RunningPlatform() == Shared.Enums.Platform.MAC_OS)
			{
				//root path at users home folder
				savePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) 
					+ Path.DirectorySeparatorChar
					+ "Documents"
					+ Path.DirectorySeparatorChar
					+ pathExtension
					+ Path.DirectorySeparatorChar;
			}

			//create test
			ResponsiveTestModel test = new ResponsiveTestModel()
			{
				Url = view.Url,
				SavePath = savePath,
				Browsers = eventArgs.Browsers.ToArray(),
			};

			//start tests
			Bus<Messages.NewResponsiveTestAvailable>.Instance.SendMessage(this, new Messages.NewResponsiveTestAvailable()
			{
				ResponsiveTestModel = test,
			});

			//to history
			RecentResponsiveTestsHelper.AddResponsiveTest(test);

			// The recent-tests list is refreshed directly from the helper, not through a bus
			// message, so it includes the test just added.
			view.UpdateRecentResponsiveTests(RecentResponsiveTestsHelper.GetResponsiveTests());

			//hide
			view.SetVisibility(false);
		}
	}
}
