/*
 * Runs the live-test screen. A test the user starts in the view, or a restart of one, is published
 * as a NewLiveTestAvailable bus message. This same class handles that message by opening a browser
 * through the shared BrowserManager and keeping the test's model in currentLiveTests. Status and
 * progress events from BrowserManager update those models and redraw the running list. A
 * one-second timer closes tests whose browser has stopped. Other bus messages prefill the URL
 * field and supply history, recent tests, resolutions and the program version.
 */
using RalmeNex.API;
using RalmeNex.API.Events;
using RalmeNex.API.Exceptions;
using RalmeNex.API.Models;
using RalmeNex.CustomEventArgs;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Resources;
using RalmeNex.Services;
using RalmeNex.UI;
using RalmeNex.Views;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using RalmeNex.Shared.Enums;
using RalmeNex.Devices;
using log4net;

namespace RalmeNex.Controller
{
    /// <summary>
    /// Built once per view. The constructor subscribes it to view events, bus messages and
    /// BrowserManager events, and starts the polling timer.
    /// </summary>
    public class LiveTestController : BaseController
    {
        /// <summary>
        /// Source of the URL, browser and resolution inputs, and target of every redraw.
        /// </summary>
        private ILiveTestView view;
        private static ILog log = LogManager.GetLogger(typeof(LiveTestController));

        /// <summary>
        /// Set only by SettingsAvailable, so it is null until that message arrives. It is passed
        /// unchanged to each UpdateRunningLiveTests call.
        /// </summary>
        private List<string> resolutions;
        private BrowserSelectionController browserSelectionController;
        private ResolutionSelectionController resolutionSelectionController;
        private ExplainController explainController;
        private LoggingService loggingService;

        /// <summary>
        /// Holds models for tests opened by this controller. A model is added just before
        /// OpenBrowser and removed on Closed status or when a start throws
        /// BrowserAlreadyRunningException or BrowserDownloadingException. It is touched by view and
        /// bus handlers, by BrowserManager events and by the timer's Elapsed handler.
        /// </summary>
        private IList<LiveTestModel> currentLiveTests = new List<LiveTestModel>();

        /// <summary>
        /// Shared manager instance; its events carry a CallingType, and this controller acts only
        /// on events whose CallingType equals its own class name, the same name it passes to
        /// OpenBrowser.
        /// </summary>
        private BrowserManager browserManager = BrowserManager.GetBrowserManager();
        /// <summary>
        /// Stays TMExpired until a ProgramVersionChanged message arrives; it decides the flag
        /// passed with every recent-tests update.
        /// </summary>
        private ProgramVersion Version = ProgramVersion.TMExpired;

        /// <summary>
        /// A System.Timers.Timer, so Elapsed runs on a thread-pool thread rather than the UI
        /// thread.
        /// </summary>
        Timer runningLiveTestsTimer = new Timer();

        public LiveTestController(ILiveTestView view, LoggingService loggingService) : base(view)
        {
            this.view = view;
            this.loggingService = loggingService;

            browserSelectionController = new BrowserSelectionController(view.BrowserSelectionView, BrowserCapability.Desktop);
            resolutionSelectionController = new ResolutionSelectionController(view.ResolutionSelectionView);
            // Resolution preselected in the resolution control, given as a width-x-height string.
            resolutionSelectionController.DefaultResolution = "1024x768";
            explainController = new ExplainController(view.GetExplainView());

            //Events
            browserSelectionController.BrowserSelectionChanged += BrowserSelectionController_BrowserSelectionChanged;

            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;

            // This controller both publishes and consumes NewLiveTestAvailable, so every test
            // start goes through the bus.
            Bus<NewLiveTestAvailable>.Instance.MessageRecieved += NewLiveTestAvailable;
            Bus<RecentLiveTestsAvailable>.Instance.MessageRecieved += RecentLiveTestAvailable;
            Bus<HistoryAvailable>.Instance.MessageRecieved += HistoryAvailable;
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgrammVersionChanged;
            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved += NewScreenshotTestAvailable;
            Bus<NewResponsiveTestAvailable>.Instance.MessageRecieved += NewResponsiveTestAvailable;
            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved += NewAnalyticsTestAvailable;
            Bus<NewCompareTestAvailable>.Instance.MessageRecieved += NewCompareTestAvailable;

            Bus<SettingsAvailable>.Instance.MessageRecieved += SettingsAvailable;

            this.view.TestStarted += View_TestStarted;
            this.view.TestRestarted += View_TestRestarted;
            this.view.CloseTest += View_CloseTest;
            this.view.ResolutionChanged += View_ResolutionChanged;
            Bus<RemoteControlSelectRequested>.Instance.MessageRecieved += RunningTestSelectRequested;

            browserManager.OnStatusChanged += BrowserManager_OnStatusChanged;
            browserManager.OnProgressChanged += BrowserManager_OnProgressChanged;

            // 1000 ms between polls; setting Enabled on the next lines starts it, so the first
            // poll comes about one second after construction.
            runningLiveTestsTimer.Interval = 1000;
            runningLiveTestsTimer.Elapsed += RunningLiveTestsTimer_Elapsed;
            runningLiveTestsTimer.Enabled = true;
        }

        /// <summary>
        /// Copies the URL of a responsive test into the URL field; the compare, analytics and
        /// screenshot handlers below do the same for their models.
        /// </summary>
        private void NewResponsiveTestAvailable(object sender, BusEventArgs<NewResponsiveTestAvailable> e)
        {
            view.URL = e.Message.ResponsiveTestModel.Url;
        }

        /// <summary>
        /// Handle the event of a changed download progress
        /// </summary>
        /// <param name="sender">sender of this event</param>
        /// <param name="e">the event args</param>
        private void BrowserManager_OnProgressChanged(object sender, RalmeNex.API.Events.ProgressChangedEventArgs e)
        {
            // Progress for browsers opened by other callers of the shared manager is ignored.
            if (!e.CallingType.Equals(this.GetType().Name)) return;

            LiveTestModel liveTestToUpdate = currentLiveTests.Where(o => o.ID.Equals(e.BrowserID)).FirstOrDefault();

            if (liveTestToUpdate == null) return;

            // All four progress values are stored on the model even when the redraw below is
            // skipped.
            liveTestToUpdate.Status = e.Status;
            liveTestToUpdate.ProgressPercent = e.Percent;
            liveTestToUpdate.ProgressTotal = e.TotalMB;
            liveTestToUpdate.ProgressCurrent = e.CurrentMB;

            // Progress events can arrive many times a second; the view is redrawn at most about
            // once per second, while the model fields above are always updated so the next redraw
            // shows the latest values.
            if ((DateTime.Now - lastUpdate).TotalSeconds < 1)
                return;
            else
                lastUpdate = DateTime.Now;
            // The whole list is redrawn, not just the changed entry.
            view.UpdateRunningLiveTests(currentLiveTests, resolutions);
        }

        /// <summary>
        /// Handle the event of a changed browsers status
        /// </summary>
        /// <param name="sender">sender of this event</param>
        /// <param name="e">the event args</param>
        private void BrowserManager_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            // Same caller filter as for progress events.
            if (!e.CallingType.Equals(this.GetType().Name)) return;

            // Null entries in the list are skipped.
            LiveTestModel liveTestToUpdate = currentLiveTests.Where(o => o != null && o.ID.Equals(e.BrowserID)).FirstOrDefault();

            if (liveTestToUpdate == null)
            {
                // An ID with no matching model is only logged; nothing else changes.
                loggingService.Log(e.BrowserID + "  not found");
                return;
            }
            liveTestToUpdate.Status = e.Status;
            
            loggingService.Log(liveTestToUpdate.ID + " Status: "+ e.Status);
            // show error messages
            if (e.Status == BrowserStatus.Closed)
            {
                // A closed browser leaves both the tracked list and the view's running entries.
                if (currentLiveTests.Contains(liveTestToUpdate)) currentLiveTests.Remove(liveTestToUpdate);
                view.RemoveRunningLiveTest(liveTestToUpdate.ID);
            }
            else if (e.Status == BrowserStatus.RunningWithError)
            {
                // For a corrupted installation the message is shown first, then VirtualBox.exe is
                // launched if it sits in the application's executable directory.
                if (e.Error == ErrorCode.InstallationCorrupted)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage), ErrorTitle = Texte.Information });

                    // Path is the directory of ApplicationWrapper.ExecutablePath() joined with
                    // "VirtualBox.exe".
                    string virtualboxExe = Path.Combine(Path.GetDirectoryName(ApplicationWrapper.ExecutablePath()), "VirtualBox.exe");

                    if (File.Exists(virtualboxExe))
                        Process.Start(virtualboxExe);
                }   
                else if (e.Error == ErrorCode.InstallationCorruptedWarnOnly)
                {
                    // This code and the next two show the same kind of message with no further
                    // action; any other error code shows nothing and only reaches the redraw
                    // below.
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage), ErrorTitle = Texte.Information });
                }
                else if (e.Error == ErrorCode.NoNetworkAccess)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage), ErrorTitle = Texte.Information });
                }
                else if (e.Error == ErrorCode.Internal)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage), ErrorTitle = Texte.Information });
                }
            }
            else if (e.Status == BrowserStatus.Downloading)
            {
                // The download explanation appears at most once, since the flag is stored through
                // SettingsHelper once shown.
                if(!SettingsHelper.DownloadNotificationShown)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = Texte.Download_Explained, ErrorTitle = Texte.Information });
                    SettingsHelper.DownloadNotificationShown = true;
                }
            }
            // A browser that reports Running is announced on the bus with its download, extract
            // and launch start and end times.
            if(e.Status == BrowserStatus.Running)
            {
                BrowserInstance instance = browserManager.GetBrowserById(liveTestToUpdate.ID);

                // With no instance found, the method returns before the final redraw.
                if (instance == null) return;

                // IsLocal is true when the browser does not run in a VM or tryLocal is off; only
                // when runsInVM and tryLocal are both true does CanRunLocalVersion() decide.
                Bus<NewBrowserRunning>.Instance.SendMessage(this, new NewBrowserRunning()
                {
                    Browser = instance.Browser.browser,
                    IsLocal = !instance.Browser.runsInVM || !instance.Browser.tryLocal ? true : instance.Browser.CanRunLocalVersion(),
                    DownloadFinished = instance.DownloadFinished,
                    DownloadStarted = instance.DownloadStarted,
                    ExtractFinished = instance.ExtractFinished,
                    ExtractStarted = instance.ExtractStarted,
                    LaunchFinished = instance.LaunchFinished,
                    LaunchStarted = instance.LaunchStarted
                });
            }
            // Reached for every status except Running without an instance, so a Closed entry is
            // also removed from the redraw.
            view.UpdateRunningLiveTests(currentLiveTests, resolutions);
        }

        /// <summary>
        /// The running entries are sub-views of this view without a controller of their own, so a
        /// remote select for them goes to the first running entry, as sub-view clicks do.
        /// </summary>
        private void RunningTestSelectRequested(object sender, BusEventArgs<RemoteControlSelectRequested> e)
        {
            // Requests addressed to any other view name are ignored, and nothing happens while
            // RunningTestView is null.
            if (e.Message.View == nameof(IRunningTestListEntryView))
                view.RunningTestView?.SimulateSelect(e.Message.Identifier, e.Message.Control, e.Message.Value);
        }

        /// <summary>
        /// Applies a new size to a running test: the model is updated first, then the manager is
        /// asked to resize.
        /// </summary>
        private void View_ResolutionChanged(object sender, ResolutionChangedEventArgs e)
        {
            LiveTestModel liveTestToUpdate = currentLiveTests.Where(o => o.ID.Equals(e.ID)).FirstOrDefault();
            if (liveTestToUpdate == null) return;

            // Width and height are kept as strings on the model, like every other width and height
            // in this class.
            liveTestToUpdate.Width = Convert.ToString(e.Width);
            liveTestToUpdate.Height = Convert.ToString(e.Height);
            try
            {
                // Not running and not found are swallowed; the model still keeps the new size.
                browserManager.ChangeResolution(e.ID, e.Width, e.Height, view.GetScalingFactor());
            }
            catch (BrowserNotRunningException)
            {
                // just ignore it here
            }
            catch (BrowserNotFoundException)
            {
                // just ignore it here
            }
        }

        /// <summary>
        /// Handle the event of a changed browser selection
        /// </summary>
        /// <param name="sender">sender of this event</param>
        /// <param name="e">the event args</param>
        private void BrowserSelectionController_BrowserSelectionChanged(object sender, BrowserEventArgs e)
        {
            // A mobile browser shows the orientation choice and hides the resolution list; a
            // desktop browser gets the reverse.
            view.ResolutionSelectionView.ToggleDeviceOrientationVisibility(e.Config.isMobileBrowser);
            view.ResolutionSelectionView.ToggleResolutionSelectionVisibility(!e.Config.isMobileBrowser);
        }

        private void SettingsAvailable(object sender, BusEventArgs<SettingsAvailable> e)
        {
            // Replaces the list used by all later redraws.
            resolutions = e.Message.Resolutions;
        }

        /// <summary>
        /// Shared timestamp for the progress throttle. Starting at construction time means progress
        /// events in the first second redraw nothing; for example, one arriving 0.4 s after
        /// construction only updates its model.
        /// </summary>
        private DateTime lastUpdate = DateTime.Now;
        /// <summary>
        /// Polls once per second for tests whose browser stopped without a Closed status reaching
        /// this controller.
        /// </summary>
        private void RunningLiveTestsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped during the pass so a slow pass cannot overlap the next tick; it
            // is restarted at the end.
            runningLiveTestsTimer.Enabled = false;


            // Only models with Running status are checked. A stale one is closed with the same
            // false argument used for user closes, and it leaves the list only through the Closed
            // status handler, not here.
            for (int i = 0; i < currentLiveTests.Count; i++)
            {
                if (currentLiveTests[i].Status == BrowserStatus.Running) // check if browser is not longer running
                {
                    if (!browserManager.IsBrowserRunning(currentLiveTests[i].ID)) 
                    {
                        // close it correctly
                        browserManager.CloseBrowser(currentLiveTests[i].ID, false);
                    }
                }
            }

            // The running list is redrawn on every tick, whether or not anything changed.
            view.UpdateRunningLiveTests(currentLiveTests, resolutions);
            runningLiveTestsTimer.Enabled = true;
        }

        private void NewCompareTestAvailable(object sender, BusEventArgs<NewCompareTestAvailable> e)
        {
            view.URL = e.Message.CompareTestModel.Url;
        }

        private void NewAnalyticsTestAvailable(object sender, BusEventArgs<NewAnalyticsTestAvailable> e)
        {
            view.URL = e.Message.AnalyticsTestModel.Url;
        }

        /// <summary>
        /// The screenshot test's URL prefills the field, as with the other test types.
        /// </summary>
        private void NewScreenshotTestAvailable(object sender, BusEventArgs<NewScreenshotTestAvailable> e)
        {
            view.URL = e.Message.ScreenshotTestModel.Url;
        }

        private void ProgrammVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            // Only stored here; it is read later when recent tests are shown.
            Version = e.Message.ProgramVersion;
        }

        private void HistoryAvailable(object sender, BusEventArgs<HistoryAvailable> e)
        {
            view.UpdateHistory(e.Message.History);
        }

        private void RecentLiveTestAvailable(object sender, BusEventArgs<RecentLiveTestsAvailable> e)
        {
            // The flag is true for every version except TMExtended.
            view.UpdateRecentLiveTests(e.Message.RecentLiveTests, Version != ProgramVersion.TMExtended);
        }

        /// <summary>
        /// Restart starts a second browser through the normal start path: the selection control
        /// shows the browser again and a new model with the view's URL and the event's size is
        /// published. The old browser is not closed here.
        /// </summary>
        private void View_TestRestarted(object sender, LiveTestEventArgs e)
        {
            browserSelectionController.SetSelectedBrowser(e.Browser);

            LiveTestModel newTest = new LiveTestModel()
            {
                Url = view.URL,
                Browser = e.Browser,
                Width = e.Width.ToString(),
                Height = e.Height.ToString(),
                Orientation = e.Orientation
            };

            Bus<NewLiveTestAvailable>.Instance.SendMessage(this, new NewLiveTestAvailable()
            {
                LiveTestModel = newTest
            });
        }

        /// <summary>
        /// Closing runs on a BackgroundWorker, so CloseBrowser does not block the thread that
        /// raised the view event.
        /// </summary>
        private void View_CloseTest(object sender, LiveTestEventArgs e)
        {
            BackgroundWorker closeBrowserWorker = new BackgroundWorker();
            closeBrowserWorker.DoWork += new DoWorkEventHandler(CloseBrowserWorker_DoWork);
            closeBrowserWorker.RunWorkerAsync(e);
        }

        private void CloseBrowserWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LiveTestEventArgs args = (LiveTestEventArgs)e.Argument;

            // The list and view are updated afterwards by the Closed status handler, not here.
            browserManager.CloseBrowser(args.ID, false);
        }

        /// <summary>
        /// Resets the view for a new test, then either only fills the URL field or opens a browser
        /// and records the test.
        /// </summary>
        private void NewLiveTestAvailable(object sender, BusEventArgs<NewLiveTestAvailable> e)
        {
            try
            {
                view.BrowserSelectionView.ResetSelection();

                view.FocusUrl();

                view.ResolutionSelectionView.ToggleDeviceOrientationVisibility(false);
                view.ResolutionSelectionView.ToggleResolutionSelectionVisibility(true);

                view.SetVisibility(true);

                // A model without a browser only prefills the URL; nothing is tracked or opened.
                if (String.IsNullOrEmpty(e.Message.LiveTestModel.Browser))
                {
                    view.URL = e.Message.LiveTestModel.Url;
                    return;
                }

                // The address comes from the message (the view's text for a test started there,
                // the -url: value from the command line). When validation fails, the unvalidated
                // value is still passed on.
                string URL = e.Message.LiveTestModel.Url;
                if (URLValidationHelper.ValidateUrl(URL, out URL))
                {
                    view.URL = URL;
                }

                e.Message.LiveTestModel.Url = URL;
                // Marked Starting before the model enters the list, so the timer does not treat it
                // as Running.
                e.Message.LiveTestModel.Status = BrowserStatus.Starting;

                // Added before OpenBrowser so a start failure caught below can remove it again;
                // its ID is only set once OpenBrowser returns.
                currentLiveTests.Add(e.Message.LiveTestModel);
                // The class name is passed as the calling type so later events come back here.
                // Width and height strings are parsed with Convert.ToInt32, and an empty
                // orientation means portrait, otherwise it is parsed by name. A mobile start from
                // the view sends "0" for both sizes plus the chosen orientation.
                e.Message.LiveTestModel.ID = browserManager.OpenBrowser(this.GetType().Name, e.Message.LiveTestModel.Browser, ProxyHelper.GetCurrentProxyConfiguration(), e.Message.LiveTestModel.Url,
                    Convert.ToInt32(e.Message.LiveTestModel.Width), Convert.ToInt32(e.Message.LiveTestModel.Height), String.IsNullOrEmpty(e.Message.LiveTestModel.Orientation) ? Orientation.portrait : (Orientation)Enum.Parse(typeof(Orientation), e.Message.LiveTestModel.Orientation),
                    true, view.GetScalingFactor(), true, 1, 1, string.Empty, RemoteControl);

                // The test is saved as recent and the recent list is redrawn; this flag is true
                // only when the version is neither TMExpired nor TMExtended.
                RecentLiveTestsHelper.AddLiveTest(e.Message.LiveTestModel);
                view.UpdateRecentLiveTests(RecentLiveTestsHelper.GetLiveTests(), Version != ProgramVersion.TMExpired && Version != ProgramVersion.TMExtended);
            }
            catch (BrowserAlreadyRunningException)
            {
                // A second start of an already running browser shows a message and drops the new
                // model.
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorTitle = Texte.Information, ErrorText = Texte.CannotRunBrowserTwice });
                currentLiveTests.Remove(e.Message.LiveTestModel);
            }
            catch (BrowserDownloadingException)
            {
                // A start while the browser is still downloading shows a message and drops the new
                // model in the same way.
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorTitle = Texte.Information, ErrorText = Texte.BrowserIsDownloading });
                currentLiveTests.Remove(e.Message.LiveTestModel);
            }
        }

        /// <summary>
        /// Starts a test from the view's inputs once they pass validation. Mobile browsers use the
        /// selected orientation with a size of 0x0; others use the selected resolution with no
        /// orientation.
        /// </summary>
        private void View_TestStarted(object sender, EventArgs e)
        {
            if (ValidateTestParameters())
            {
                int height = 0;
                int width = 0;
                bool fullscreen = false;
                string orientation = string.Empty;

                BrowserConfiguration config = BrowserConfiguration.GetBrowserConfiguration(view.Browser);
                if(config.isMobileBrowser)
                {
                    orientation = view.ResolutionSelectionView.GetSelectedMobileMode();
                } else
                {
                    // Height comes out first and width second; the fullscreen flag is read but not
                    // passed on.
                    view.ResolutionSelectionView.GetSelectedResolution(out height, out width, out fullscreen);
                }
                LiveTestModel liveTest = new LiveTestModel()
                {
                    Url = view.URL,
                    Browser = view.Browser,
                    Width = width.ToString(),
                    Height = height.ToString(),
                    Orientation = orientation
                };

                Bus<NewLiveTestAvailable>.Instance.SendMessage(this, new NewLiveTestAvailable()
                {
                    LiveTestModel = liveTest
                });

                // The URL goes into history after the start message is sent, and the updated
                // history is broadcast for the view.
                HistoryHelper.AddToHistory(liveTest.Url);
                Bus<HistoryAvailable>.Instance.SendMessage(this, new HistoryAvailable() { History = HistoryHelper.History });
            }
        }

        /// <summary>
        /// Validates the test parameters
        /// </summary>
        /// <returns>true if the parameters are okay</returns>
        private bool ValidateTestParameters()
        {
            // Checks, in order, that the URL is valid, that a browser is chosen and that the
            // chosen browser is not disabled. Each failure shows a message and returns false
            // without checking further.
            string URL = view.URL;
           
            Type t = view.URL.GetType();
            if (!URLValidationHelper.ValidateUrl(URL, out URL))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = Texte.Valid_URL_Error, ErrorTitle = Texte.Information });
                view.FocusUrl();
                return false;
            }

            if (String.IsNullOrEmpty(view.Browser))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = Texte.Valid_Browser_Error, ErrorTitle = Texte.Information });
                view.FocusBrowserSelection();
                return false;
            }

            // A browser value ending in "Disabled" is refused; the message has %Browser% replaced
            // by the view's display name.
            if (view.Browser.EndsWith("Disabled"))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = Texte.IE_Disabled_Message.Replace("%Browser%", view.BrowserName), ErrorTitle = Texte.Information });
                return false;
            }
            // On success the normalised URL from ValidateUrl replaces the view's text.
            view.URL = URL;


            view.URL = URL;
            return true;
        }

        /// <summary>
        /// Handle the event of a changed navigation item
        /// </summary>
        /// <param name="sender">sender of this event</param>
        /// <param name="e">the event args</param>
        private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            // The view is shown only while the Testing navigation item is selected and hidden for
            // every other item.
            view.SetVisibility(e.Message.NavigationItem.Equals(NavigationItem.Testing));
        }
    }
}
