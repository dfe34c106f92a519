/*
 * Drives the browser comparison screen. It validates the chosen URL and browsers, starts an
 * internal proxy, then opens one browser per entry through the BrowserManager and hands the
 * resulting browser IDs to the view. A start request is published as a NewCompareTestAvailable bus
 * message, which this same controller handles: it saves the test to the recent list, stores it as
 * currentCompareTest and starts the proxy, and the proxy-started event then opens the browsers.
 * Status and progress events are filtered to browsers opened under this class's name, and an error
 * status ends the test. Other bus messages copy URLs from other test types into the view.
 */
using RalmeNex.API;
using RalmeNex.API.Exceptions;
using RalmeNex.CustomEventArgs;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Services;
using RalmeNex.Views;
using RalmeNex.Resources;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalmeNex.Controller
{
    public class CompareController : BaseController
    {
        //Variables
        private ICompareView view;
        private ExplainController explainController;

        /// <summary>
        /// Holds the enum's default value until a ProgramVersionChanged message arrives. It only
        /// decides the flag passed with the recent-tests list, which is true for any version other
        /// than Lite.
        /// </summary>
        private RalmeNex.Shared.Enums.ProgramVersion Version;

        private BrowserSelectionListController browserSelectionListController;
        private ResolutionSelectionController resolutionSelectionController;
        private InternalProxyService internalProxyService = new InternalProxyService();
        /// <summary>
        /// Set by NewCompareTestAvailable just before the proxy starts, and read when the proxy
        /// reports it has started, so the proxy-started handler depends on that order; each new
        /// test replaces it.
        /// </summary>
        private CompareTestModel currentCompareTest;
        /// <summary>
        /// Time of the last progress update passed to the view. It starts at construction, so
        /// progress events within the first second after that are dropped.
        /// </summary>
        private DateTime lastUpdate = DateTime.Now;
        /// <summary>
        /// Browsers opened through it are tagged with this class's name, which the status, progress
        /// and close calls below use to pick out this controller's browsers.
        /// </summary>
        private BrowserManager browserManager = BrowserManager.GetBrowserManager();

        private static ILog log = LogManager.GetLogger(typeof(CompareController));

        public CompareController(ICompareView view) : base(view)
        {
            this.view = view;
            this.explainController = new ExplainController(view.GetExplainView());

            // Replaces the process-wide certificate check used by ServicePointManager connections:
            // a server certificate is accepted only when validation reported no SSL policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
          {
              return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
          };

            // The browser list is limited to the desktop and smartphone capability flags combined
            // here.
            browserSelectionListController = new BrowserSelectionListController(view.GetBrowserSelectionListView(), true, RalmeNex.Enums.BrowserCapability.DesktopBrowser | RalmeNex.Enums.BrowserCapability.SmartphoneBrowser);
            resolutionSelectionController = new ResolutionSelectionController(view.ResolutionSelectionView);
            resolutionSelectionController.DefaultResolution = "1024x768";
            // The device orientation toggle is hidden here, but the selected mobile mode is still
            // read when a test starts.
            view.ResolutionSelectionView.ToggleDeviceOrientationVisibility(false);

            //Register for MessageBus
            Bus<NewLiveTestAvailable>.Instance.MessageRecieved += new EventHandler<BusEventArgs<NewLiveTestAvailable>>(NewLiveTestAvailable);
            Bus<HistoryAvailable>.Instance.MessageRecieved += new EventHandler<BusEventArgs<HistoryAvailable>>(HistoryAvailable);
            Bus<NavigationItemChanged>.Instance.MessageRecieved += new EventHandler<BusEventArgs<NavigationItemChanged>>(NavigationItemChanged);
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += new EventHandler<BusEventArgs<ProgramVersionChanged>>(ProgramVersionChanged);
            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved += new EventHandler<BusEventArgs<NewScreenshotTestAvailable>>(NewScreenshotTestAvailable);
            Bus<NewResponsiveTestAvailable>.Instance.MessageRecieved += new EventHandler<BusEventArgs<NewResponsiveTestAvailable>>(NewResponsiveTestAvailable);
            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved += new EventHandler<BusEventArgs<NewAnalyticsTestAvailable>>(NewAnalyticsTestAvailable);
            Bus<NewCompareTestAvailable>.Instance.MessageRecieved += new EventHandler<BusEventArgs<NewCompareTestAvailable>>(NewCompareTestAvailable);
            Bus<RecentCompareTestsAvailable>.Instance.MessageRecieved += new EventHandler<BusEventArgs<RecentCompareTestsAvailable>>(RecentCompareTestsAvailable);

            //Register events
            this.view.TestStarted += new EventHandler(View_TestStarted);
            this.view.TestEnded += new EventHandler(View_TestEnded);
            this.view.TestRestarted += new EventHandler<CompareTestEventArgs>(View_TestRestarted);
            this.browserManager.OnStatusChanged += new EventHandler<RalmeNex.API.Events.StatusChangedEventArgs>(BrowserManager_OnStatusChanged);
            this.browserManager.OnProgressChanged += new EventHandler<RalmeNex.API.Events.ProgressChangedEventArgs>(BrowserManager_OnProgressChanged);
            // Browsers are opened only from this event, so a test does not begin until
            // InternalProxyService.Start leads to the event being raised.
            this.internalProxyService.OnProxyStarted += new EventHandler(this.InternalProxyService_OnProxyStarted);
        }

        private void InternalProxyService_OnProxyStarted(object sender, EventArgs e)
        {
            //Start tests now
            Dictionary<string, int> IDs = new Dictionary<string, int>();
            List<Devices.BrowserConfiguration> configurations = new List<Devices.BrowserConfiguration>();
            // Each browser name is mapped to its configuration only to decide whether a virtual
            // machine is needed.
            foreach (string browser in this.currentCompareTest.Browsers)
            {
                configurations.Add(Devices.BrowserConfiguration.GetBrowserConfiguration(browser));
            }

            string remoteIP = string.Empty;

            // A VM is started only if at least one chosen browser runs in a VM and cannot run a
            // local version; otherwise remoteIP stays empty.
            if (configurations.Any(o => o.runsInVM && !o.CanRunLocalVersion()))
            {
                remoteIP = this.browserManager.StartVMIfNecessary(false, string.Empty);
            }

            // Browsers are opened in list order. An empty or null name stops the loop, so entries
            // after it are not opened.
            for (int i = 0; i < this.currentCompareTest.Browsers.Length; i++)
            {
                string currentBrowser = this.currentCompareTest.Browsers[i];
                if (string.IsNullOrEmpty(currentBrowser))
                {
                    break;
                }

                try
                {
                    int id = this.browserManager.OpenBrowser(this.GetType().Name, currentBrowser, new Models.ProxyConfiguration()
                    {
                        Address = string.IsNullOrEmpty(remoteIP) ? "127.0.0.1" : Shared.Helper.IPHelper.GetLocalIpAddress(remoteIP.Substring(0, remoteIP.LastIndexOf(".")) + "."),
                        Port = InternalProxyService.VMProxyPort
                    }, this.currentCompareTest.Url, Convert.ToInt32(this.currentCompareTest.Width), Convert.ToInt32(this.currentCompareTest.Height),
                    string.IsNullOrEmpty(this.currentCompareTest.Orientation) ? API.Orientation.Automatic : (Orientation)Enum.Parse(typeof(Orientation), this.currentCompareTest.Orientation),
                    true, this.view.GetScalingFactor(), true, 0, 0, string.Empty, this.RemoteControl);
                    // Maps each browser name to the ID returned by BrowserManager; the map reaches
                    // the view through the test model.
                    IDs.Add(currentBrowser, id);
                }
                catch (BrowserAlreadyRunningException)
                {
                    // One browser that is already running aborts the whole test. The message names
                    // that browser, View_TestEnded closes the browsers opened so far, and
                    // currentCompareTest.IDs is left unchanged.
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                    {
                        ErrorTitle = Texte.Information,
                        ErrorText = Texte.CannotRunBrowserTwice + Environment.NewLine + Environment.NewLine + currentBrowser
                    });

                    this.View_TestEnded(this, EventArgs.Empty);
                    return;
                }
            }
            this.currentCompareTest.IDs = IDs;
            this.view.SetCompareTest(this.currentCompareTest);
        }

        private void NewResponsiveTestAvailable(object sender, BusEventArgs<NewResponsiveTestAvailable> e)
        {
            this.view.Url = e.Message.ResponsiveTestModel.Url;
        }

        private void BrowserManager_OnProgressChanged(object sender, RalmeNex.API.Events.ProgressChangedEventArgs e)
        {
            // Events from browsers opened by other controllers carry a different calling type name
            // and are ignored.
            if (!e.CallingType.Equals(this.GetType().Name))
                return;

            // This throttles view updates to roughly one per second.
            if ((DateTime.Now - this.lastUpdate).TotalSeconds >= 1)
            {
                this.lastUpdate = DateTime.Now;
                this.view.UpdateRunningBrowser(e.BrowserID, e.TotalMB, e.CurrentMB);
            }
        }

        private void BrowserManager_OnStatusChanged(object sender, RalmeNex.API.Events.StatusChangedEventArgs e)
        {
            if (!e.CallingType.Equals(this.GetType().Name))
                return;

            // Every status reaches the view before any error handling.
            this.view.UpdateRunningBrowserStatus(e.BrowserID, e.Status);

            // Each listed error code shows an information message first. Any Error status, listed
            // or not, then ends the test.
            if (e.Status == RalmeNex.Enums.BrowserStatus.Error)
            {
                if (e.Error == RalmeNex.Enums.ErrorCode.VM_NOT_RUNNING)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                    {
                        ErrorText = Helpers.BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage),
                        ErrorTitle = Texte.Information
                    });

                    // If VirtualBox.exe sits in the application's executable folder it is
                    // launched; if the file is missing, nothing more happens.
                    var virtualBoxExe = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(UI.ApplicationWrapper.ExecutablePath()), "VirtualBox.exe");
                    if (System.IO.File.Exists(virtualBoxExe))
                        System.Diagnostics.Process.Start(virtualBoxExe);
                }

                else if (e.Error == RalmeNex.Enums.ErrorCode.SAFARI_MACOS)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                    {
                        ErrorText = Texte.Safari_MacOS,
                        ErrorTitle = Texte.Information
                    });
                }

                else if (e.Error == RalmeNex.Enums.ErrorCode.UNKNOWN_ERROR)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                    {
                        ErrorText = Helpers.BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage),
                        ErrorTitle = Texte.Information
                    });
                }

                else if (e.Error == Enums.ErrorCode.CHROME_ON_WINDOWS_RUNNING_UNDER_LINUX)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                    {
                        ErrorText = Helpers.BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage),
                        ErrorTitle = Texte.Information
                    });
                }

                this.View_TestEnded(this, EventArgs.Empty);
            }
            else if (e.Status == RalmeNex.Enums.BrowserStatus.StartingDownloading)
            {
                // The download explanation appears only once, because the flag set through
                // SettingsHelper makes later downloads skip it.
                if (!SettingsHelper.DownloadNotificationShown)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                    {
                        ErrorText = Texte.Download_Explained,
                        ErrorTitle = Texte.Information
                    });
                    SettingsHelper.DownloadNotificationShown = true;
                }
            }
        }


        private void View_TestEnded(object sender, EventArgs e)
        {
            // The bus message is sent on the calling thread. Closing the browsers and removing the
            // test from the view run on a background thread, so this method returns at once and
            // that thread does not keep the process alive at exit.
            Bus<CompareTestEnded>.Instance.SendMessage(this, new CompareTestEnded());
            System.Threading.Thread thread = new System.Threading.Thread(delegate ()
            {
                this.browserManager.CloseMyBrowsers(this.GetType().Name);
                this.view.RemoveCompareTest();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void View_TestRestarted(object sender, CompareTestEventArgs e)
        {
            // A restart skips ValidateTestParameters and takes the URL, browsers, size and
            // orientation from the event as they are.
            CompareTestModel compareTestModel = new CompareTestModel()
            {
                Url = e.URL,
                Browsers = e.Browser,
                Width = e.Width.ToString(),
                Height = e.Height.ToString(),
                Orientation = e.Orientation
            };

            // Makes the selection list match the restarted browsers.
            this.browserSelectionListController.SetBrowserSelectionSimple(e.Browser.ToList());

            // Publishing instead of starting directly sends the restart through
            // NewCompareTestAvailable, so it is recorded in the recent list like a new test.
            Bus<NewCompareTestAvailable>.Instance.SendMessage(this, new NewCompareTestAvailable()
            {
                CompareTestModel = compareTestModel
            });
        }

        private void RecentCompareTestsAvailable(object sender, BusEventArgs<RecentCompareTestsAvailable> e)
        {
            // The flag is true unless the program version is Lite.
            this.view.UpdateRecentCompareTests(e.Message.RecentCompareTests, !(this.Version == RalmeNex.Shared.Enums.ProgramVersion.Lite));
        }

        private void NewCompareTestAvailable(object sender, BusEventArgs<NewCompareTestAvailable> e)
        {
            // The test is added to the recent list before it starts, so it stays there even if
            // opening the browsers fails.
            RecentCompareTestsHelper.AddCompareTest(e.Message.CompareTestModel);
            this.view.UpdateRecentCompareTests(RecentCompareTestsHelper.GetCompareTests(), !(this.Version == RalmeNex.Shared.Enums.ProgramVersion.Lite));

            //Start test
            this.view.ShowPleaseWait();
            this.currentCompareTest = e.Message.CompareTestModel;
            this.internalProxyService.Start();
        }

        private void View_TestStarted(object sender, EventArgs e)
        {
            //Create test request and send to controller
            List<string> browsers = new List<string>();
            // Only the browser names go into the model; each is mapped back to a configuration
            // when the browsers are opened.
            foreach (Devices.BrowserConfiguration config in this.browserSelectionListController.GetBrowserSelectionSimple())
            {
                browsers.Add(config.browser);
            }

            if (ValidateTestParameters(browsers.ToArray()))
            {
                int height;
                int width;
                bool fullscreen;
                // Height comes before width in this call's parameter order.
                this.view.ResolutionSelectionView.GetSelectedResolution(out height, out width, out fullscreen);
                string mobileOrientationMode = this.view.ResolutionSelectionView.GetSelectedMobileMode();

                CompareTestModel testModel = new CompareTestModel()
                {
                    Url = this.view.Url,
                    Browsers = browsers.ToArray(),
                    Width = width.ToString(),
                    Height = height.ToString(),
                    Orientation = mobileOrientationMode
                };

                Bus<NewCompareTestAvailable>.Instance.SendMessage(this, new NewCompareTestAvailable()
                {
                    CompareTestModel = testModel
                });
            }
        }

        /// <summary>
        /// Checks the URL, then the browser count, then duplicates. It shows the first failure as
        /// an information message and returns false. Only if all checks pass does it write the
        /// normalised URL back to the view.
        /// </summary>
        private bool ValidateTestParameters(string[] browsers)
        {
            //Check URL
            string url = this.view.Url;
            // ValidateUrl may rewrite the URL through its out parameter. If the URL is invalid,
            // the URL field gets focus so it can be corrected.
            if (!URLValidationHelper.ValidateUrl(url, out url))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorText = Texte.Valid_URL_Error,
                    ErrorTitle = Texte.Information
                });

                this.view.FocusUrl();

                return false;
            }

            // The count includes duplicates and unknown names, so ["A","A"] passes this check and
            // fails the duplicate check below.
            if (browsers.Length < 2)
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorText = Texte.Select_At_Least_Two_Browser,
                    ErrorTitle = Texte.Information
                });

                return false;
            }


            List<Devices.BrowserConfiguration> configurations = new List<Devices.BrowserConfiguration>();

            foreach (string browser in browsers)
            {
                Devices.BrowserConfiguration configuration = Devices.BrowserConfiguration.GetBrowserConfiguration(browser);
                // Browser names with no configuration are skipped, so they never reach the
                // duplicate check.
                if (configuration == null)
                {
                    continue;
                }

                configurations.Add(Devices.BrowserConfiguration.GetBrowserConfiguration(browser));

                // A duplicate is caught at its first occurrence: in ["A","B","A"] the count for
                // "A" is already 2 at the first element.
                if (browsers.Count(o => o.Equals(browser)) > 1)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                    {
                        ErrorText = Texte.CannotRunBrowserTwice,
                        ErrorTitle = Texte.Information
                    });

                    return false;
                }
            }

            this.view.Url = url;
            this.view.Url = url;

            return true;
        }

        /// <summary>
        /// The URL of an analytics test started elsewhere is copied into the URL field here; the
        /// live, screenshot and responsive handlers do the same for their models.
        /// </summary>
        private void NewAnalyticsTestAvailable(object sender, BusEventArgs<NewAnalyticsTestAvailable> e)
        {
            this.view.Url = e.Message.AnalyticsTestModel.Url;
        }

        private void NewScreenshotTestAvailable(object sender, BusEventArgs<NewScreenshotTestAvailable> e)
        {
            this.view.Url = e.Message.ScreenshotTestModel.Url;
        }

        private void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            this.Version = e.Message.ProgramVersion;
        }

        private void HistoryAvailable(object sender, BusEventArgs<HistoryAvailable> e)
        {
            this.view.UpdateHistory(e.Message.History);
        }

        private void NewLiveTestAvailable(object sender, BusEventArgs<NewLiveTestAvailable> e)
        {
            this.view.Url = e.Message.LiveTestModel.Url;
        }

        private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            // Any navigation change closes this controller's browsers on a background thread,
            // whichever item was selected.
            System.Threading.Thread thread = new System.Threading.Thread(delegate ()
            {
                this.browserManager.CloseMyBrowsers(this.GetType().Name);
            });
            thread.IsBackground = true;
            thread.Start();

            // The view stays visible only while the Scan item is selected.
            this.view.SetVisibility(e.Message.NavigationItem.Equals(RalmeNex.Enums.NavigationItem.Scan));
        }
    }
}
