/*
 * Runs the main window's lifecycle and application startup through a typed message bus. The
 * constructor subscribes to the view's load and close events and to the program-version and
 * close-request bus messages. A user closing the window is turned into a close-request message,
 * and the handler for that message runs shutdown once: it asks the Selenium grid to close, closes
 * all browsers, saves the window placement, closes the view and then the application.
 * InitializeApplication publishes stored settings, browser data, recent tests, custom devices,
 * history and command-line arguments, then requests an update check.
 */
using RalmeNex.API;
using RalmeNex.Devices;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared;
using RalmeNex.UI;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;
using log4net;
using System;

namespace RalmeNex.Controller
{
    public class MainController : BaseController
    {
        private Views.IMainView view;
        /// <summary>
        /// Guards shutdown so it runs at most once, even when closing the view raises OnClose again
        /// during shutdown.
        /// </summary>
        private bool closeRequested = false;
        ILog log = LogManager.GetLogger(typeof(MainController));

        #region Constructor

        public MainController(Views.IMainView view) : base(view)
        {
            this.view = view;
            view.OnClose += View_OnClose;
            view.OnCustomLoad += View_OnLoad;
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
            Bus<RequestProgramClose>.Instance.MessageRecieved += RequestProgramClose;
        }

        #endregion
               
        #region Window Management
        
        private void View_OnLoad(object sender, EventArgs e)
        {
            // Restores the placement written by SaveWindowPosition; the argument order top, left,
            // width, height matches the out order of GetWindowPlacement.
            view.SetWindowPlacement(Helpers.SettingsHelper.WindowPosition_Top, Helpers.SettingsHelper.WindowPosition_Left, Helpers.SettingsHelper.WindowSize_Width, Helpers.SettingsHelper.WindowSize_Height);
        }

        private void RequestProgramClose(object sender, BusEventArgs<RequestProgramClose> e)
        {
            if(!closeRequested)
            {
                // Set before any other step so that the OnClose raised by view.Close() below finds
                // it true and does not publish a second close request.
                closeRequested = true;
                Bus<RequestSeleniumGridClose>.Instance.SendMessage(this, new RequestSeleniumGridClose());

				var manager = BrowserManager.GetBrowserManager();
				manager.CloseAllBrowsers();

				// An InvalidOperationException from saving or closing is swallowed so
				// ApplicationWrapper.Close still runs; if saving throws, view.Close is skipped.
				try
				{
					SaveWindowPosition();
					view.Close();
				}
				catch (InvalidOperationException) { }

				ApplicationWrapper.Close();
			}
		}

        /// <summary>
        /// Closing from the window goes through the bus instead of shutting down here, so
        /// RequestProgramClose does the work and other subscribers also see the request.
        /// </summary>
        void View_OnClose(object sender, EventArgs e)
        {
            if (!closeRequested)
            { 
                Bus<RequestProgramClose>.Instance.SendMessage(this, new RequestProgramClose());
            }
        }

        void SaveWindowPosition()
        {
            // Only height gets an initial value, but all four are out arguments and must be
            // assigned by GetWindowPlacement.
            int top, left, width, height = 0;
            view.GetWindowPlacement(out top, out left, out width, out height);

            Helpers.SettingsHelper.WindowPosition_Left = left;
            Helpers.SettingsHelper.WindowPosition_Top = top;
            Helpers.SettingsHelper.WindowSize_Width = width;
            Helpers.SettingsHelper.WindowSize_Height = height;

            // Persists the values so View_OnLoad can restore them on the next start.
            Helpers.SettingsHelper.SaveSettings();
        }

        #endregion
            
        #region Messages
            
        /// <summary>
        /// Builds the window title from the platform and the reported version: the platform picks
        /// the base title, and any MultiBrowser version forces the MultiBrowser title.
        /// </summary>
        void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            var title = Resources.Texte.Application_Title_RalmeNex;
            if (PlatformHelper.IsMultibrowser)
            {
                title = Resources.Texte.Application_Title_MultiBrowser;
            }

            switch (e.Message.ProgramVersion)
            {
                case Shared.Enums.ProgramVersion.MultiBrowser:
                case Shared.Enums.ProgramVersion.MultiBrowser_Analytics:
                case Shared.Enums.ProgramVersion.MultiBrowser_Compare:
                case Shared.Enums.ProgramVersion.MultiBrowser_Screenshots:
                case Shared.Enums.ProgramVersion.MultiBrowser_Trial:
                    title = Resources.Texte.Application_Title_MultiBrowser;
                    break;
            }

            if (e.Message.ProgramVersion == Shared.Enums.ProgramVersion.RalmeNex_Trial || e.Message.ProgramVersion == Shared.Enums.ProgramVersion.MultiBrowser_Trial)
            {
                // Because the left operand is already a string, each char is appended as text
                // rather than summed as a number, giving "Title (1.0) <trial text> - 5 <days
                // text>" for 5 days left.
                view.SetTitle(title + ' ' + '(' + e.Message.VersionNumber + ')' + ' ' + Resources.Texte.Trial_Licence + " - " + e.Message.TrialDaysLeft + " " + Resources.Texte.Days_Left);
            }
            else
            {
                // The enum name is shown with any "MultiBrowser_" prefix removed, so
                // MultiBrowser_Compare with version 2.1 gives "<MultiBrowser title> (2.1)
                // Compare"; RalmeNex values keep their full name.
                view.SetTitle(title + ' ' + '(' + e.Message.VersionNumber + ')' + ' ' + e.Message.ProgramVersion.ToString().Replace("MultiBrowser_", ""));
            }
        }

        public Views.IView GetView()
        {
            return view;
        }

        public void InitializeApplication(string[] args)
        {
            Bus<MixpanelTrackEvent>.Instance.SendMessage(this, new MixpanelTrackEvent() { Event = "Application Startup" });

            Bus<SettingsAvailable>.Instance.SendMessage(this, new SettingsAvailable()
            {
                ManualProxy = Helpers.SettingsHelper.ManualProxyConfiguration,
                ProxyAddress = Helpers.SettingsHelper.ProxyAddress,
                ProxyPort = Helpers.SettingsHelper.ProxyPort,
                ProxyPassword = Helpers.SettingsHelper.ProxyPassword,
                ProxyUsername = Helpers.SettingsHelper.ProxyUsername,
                Resolutions = Helpers.SettingsHelper.Resolutions,
                AutomaticUpdated = Helpers.SettingsHelper.AutomaticUpdateCheck,
                DisableCommunication = Helpers.SettingsHelper.DisableCommunication,
                BrowserPath = Helpers.SettingsHelper.BrowsersPath,
                UseVMProxy = Helpers.SettingsHelper.UseVMProxy,
                ProxyScript = Helpers.SettingsHelper.ProxyScript
            });

            Bus<SpeedDialBrowserChanged>.Instance.SendMessage(this, new SpeedDialBrowserChanged() { SpeedDials = Helpers.SpeedDialHelper.GetSpeedDialBrowsers(10) });
            Bus<BrowserConfigurationsAvailable>.Instance.SendMessage(this, new BrowserConfigurationsAvailable() { BrowserConfigurations = BrowserConfiguration.GetAllBrowserConfigurations() });
            
            // Recent Tests
            Bus<RecentLiveTestsAvailable>.Instance.SendMessage(this, new RecentLiveTestsAvailable() { RecentLiveTests = RecentLiveTestsHelper.GetLiveTests() });
            Bus<RecentCompareTestsAvailable>.Instance.SendMessage(this, new RecentCompareTestsAvailable() { RecentCompareTests = RecentCompareTestsHelper.GetCompareTests() });
            Bus<RecentScreenshotTestsAvailable>.Instance.SendMessage(this, new RecentScreenshotTestsAvailable() { RecentScreenshotTests = RecentScreenshotTestsHelper.GetScreenshotTests() });
            Bus<RecentResponsiveTestsAvailable>.Instance.SendMessage(this, new RecentResponsiveTestsAvailable() { RecentResponsiveTests = RecentResponsiveTestsHelper.GetResponsiveTests() });
            Bus<RecentAnalyticsTestsAvailable>.Instance.SendMessage(this, new RecentAnalyticsTestsAvailable() { RecentAnalyticsTests = RecentAnalyticsTestsHelper.GetAnalyticsTests() });

            Bus<CustomDevicesAvailable>.Instance.SendMessage(this, new CustomDevicesAvailable() { CustomDevices = Shared.Helpers.CustomDevicesHelper.GetCustomDevices() });
            Bus<HistoryAvailable>.Instance.SendMessage(this, new HistoryAvailable() { History = HistoryHelper.LoadHistory() });

            // Environment.GetCommandLineArgs puts the executable path first, while on macOS the
            // args passed in by the caller are forwarded.
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac_OS)
            {
                Bus<ProcessCommandLineArguments>.Instance.SendMessage(this, new ProcessCommandLineArguments() { CommandLineArgs = Environment.GetCommandLineArgs() });
            }
            else
            {
                Bus<ProcessCommandLineArguments>.Instance.SendMessage(this, new ProcessCommandLineArguments() { CommandLineArgs = args });
            }
            
            // Sent last, after the settings message that carries the automatic-update flag has
            // been published.
            Bus<RequestUpdateCheck>.Instance.SendMessage(this, new RequestUpdateCheck());
        }

        #endregion
    }
}
