/*
 * Connects a settings view to the application's message bus, the browser manager and the
 * custom-device helper. Each view event copies edited values into SettingsHelper, and
 * SaveSettingChanges then broadcasts a SettingsAvailable snapshot; incoming SettingsAvailable
 * messages push values back into the view and the browser manager. "Download all browsers" runs as
 * a chain: it picks the configurations for the running platform, disables the UI, and
 * DownloadNextBrowser starts one download at a time. The chain moves on when the browser manager
 * reports completion or an error for the current ID, and re-enables the UI once the index passes
 * the end. Browser manager events are filtered by this class's type name, so the controller
 * handles only downloads it started itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalmeNex.API;
using RalmeNex.API.Events;
using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.UI;
using RalmeNex.VirtualBox;
using log4net;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using RalmeNex.Resources;
using RalmeNex.Views;
using RalmeNex.Shared.Helpers;

namespace RalmeNex.Controller
{
    /// <summary>
    /// Holds the state of one bulk download chain and one pending update check. It also owns the
    /// ExplainController built from the view's explain view.
    /// </summary>
    public class SettingsController : BaseController
    {
        ISettingsView view;

        /// <summary>
        /// Download, closing, base path and VM proxy calls all go through this instance. Two
        /// handlers fetch the manager again with GetBrowserManager when they write settings.
        /// </summary>
        BrowserManager browserManager = BrowserManager.GetBrowserManager();

        /// <summary>
        /// Index into browsersToDownload. A new chain sets it to -1, so the first increment in
        /// DownloadNextBrowser lands on 0.
        /// </summary>
        int currentDownloadBrowser;
        BrowserConfiguration[] browsersToDownload;
        /// <summary>
        /// Time of the last progress update sent to the view. It starts at DateTime.MinValue, so
        /// the first progress event always passes the one-second throttle.
        /// </summary>
        DateTime lastUpdate;
        /// <summary>
        /// ID returned by DownloadBrowser for the running download. Error events are matched
        /// against it, and cancelling closes it.
        /// </summary>
        int currentDownloadBrowserID;
        ExplainController explainController;

        /// <summary>
        /// True only between a user-pressed update check and a "no update" result. It stops
        /// automatic checks from showing the "no update available" message.
        /// </summary>
        bool isSearchingForUpdate = false;


        /// <summary>
        /// Wires every view event and bus message to its handler, then subscribes to browser
        /// manager and custom-device changes.
        /// </summary>
        public SettingsController(ISettingsView view) : base(view)
        {
            this.view = view;

            explainController = new ExplainController(view.GetExplainView());

            view.CheckForUpdate += View_CheckForUpdate;
            view.NewLicence += View_NewLicence;
            view.OpenLogFileFolder += View_OpenLogFileFolder;
            view.ProxyChanged += View_ProxyChanged;
            view.ResolutionsChanged += View_ResolutionsChanged;
            view.DisableCommunicationChanged += View_DisableCommunicationChanged;
            view.AutomaticUpdatedChanged += View_AutomaticUpdatedChanged;
            view.ErrorMessageRequested += View_ErrorMessageRequested;
            view.DeleteVirtualMachines += View_DeleteVirtualMachines;
            view.BrowserPathChanged += View_BrowserPathChanged;
            view.UseVMProxyChanged += View_UseVMProxyChanged;
            view.DownloadAllBrowsers += View_DownloadAllBrowsers;
            view.CancelDownload += View_CancelDownload;
            view.DeviceAdded += View_DeviceAdded;
            view.DeviceRemoved += View_DeviceRemoved;

            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;
            Bus<SettingsAvailable>.Instance.MessageRecieved += SettingsAvailable;
            Bus<UpdateCheckResultsAvailable>.Instance.MessageRecieved += UpdateCheckResultsAvailable;
            Bus<CustomDevicesAvailable>.Instance.MessageRecieved += CustomDevicesAvailable;

            this.browserManager.OnStatusChanged += BrowserManager_OnStatusChanged;
            this.browserManager.OnProgressChanged += BrowserManager_OnProgressChanged;
            CustomDevicesHelper.OnChanged += CustomDevicesHelper_OnChanged;
        }

        /// <summary>
        /// Broadcasts the full current list rather than the change alone, so every subscriber,
        /// including this controller, can replace its list outright.
        /// </summary>
        private void CustomDevicesHelper_OnChanged(object sender, EventArgs e)
        {
            Bus<CustomDevicesAvailable>.Instance.SendMessage(this, new CustomDevicesAvailable() { CustomDevices = CustomDevicesHelper.GetCustomDevices() });
        }

        /// <summary>
        /// Only the helper is changed here. The view's list is refreshed through the
        /// CustomDevicesAvailable message that CustomDevicesHelper_OnChanged sends.
        /// </summary>
        private void View_DeviceRemoved(object sender, DeviceEventArgs e)
        {
            CustomDevicesHelper.RemoveCustomDevice(e.Device);
        }

        private void View_DeviceAdded(object sender, DeviceEventArgs e)
        {
            CustomDevicesHelper.AddCustomDevice(e.Device);
        }

        /// <summary>
        /// Replaces the view's custom device list with the list carried by the message.
        /// </summary>
        void CustomDevicesAvailable(object sender, BusEventArgs<CustomDevicesAvailable> e)
        {
            view.UpdateCustomDevices(e.Message.CustomDevices);
        }

        void View_CancelDownload(object sender, EventArgs e)
        {
            // Moving the index to the end of the list makes the DownloadNextBrowser call below
            // take the finishing branch, which re-enables the UI, instead of starting another
            // download.
            this.currentDownloadBrowser = this.browsersToDownload.Count();
            // The false argument is passed through unchanged to CloseBrowser for the download
            // being cancelled.
            this.browserManager.CloseBrowser(this.currentDownloadBrowserID, false);
            this.DownloadNextBrowser();
        }

        /// <summary>
        /// Ignores progress from downloads that other callers started. It forwards at most one
        /// update per second: events 0.3 s, 0.8 s and 1.2 s after the last shown update give one
        /// view update, at 1.2 s.
        /// </summary>
        void BrowserManager_OnProgressChanged(object sender, RalmeNex.API.Events.ProgressChangedEventArgs e)
        {
            if (!e.CallingType.Equals(this.GetType().Name))
                return;
            
            if ((DateTime.Now - this.lastUpdate).TotalSeconds >= 1)
            {
                this.lastUpdate = DateTime.Now;
                view.SetProgress(e.Percent, e.TotalMB, e.CurrentMB);
            }
        }

        /// <summary>
        /// Handles only events tagged with this class's name. When a browser closes, it maps four
        /// error codes to an information message, and download states drive the status label or the
        /// chain.
        /// </summary>
        void BrowserManager_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!e.CallingType.Equals(this.GetType().Name))
                return;
            
            if (e.Status == BrowserStatus.Closed)
            {
                if (e.Error == ErrorCode.IIS_Installed)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                        {
                            ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage),
                            ErrorTitle = Texte.Information
                        });

                    // VirtualBox.exe is looked for next to the application's own executable. It is
                    // only started if that file exists.
                    string virtualBoxGUI = Path.Combine(Path.GetDirectoryName(ApplicationWrapper.ExecutablePath()), "VirtualBox.exe");

                    if (File.Exists(virtualBoxGUI))
                    
                        System.Diagnostics.Process.Start(virtualBoxGUI);
                }
                else if (e.Error == ErrorCode.VM_Not_Found)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                    {
                        ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage),
                        ErrorTitle = Texte.Information
                    });
                }
                else if (e.Error == ErrorCode.OK)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                    {
                        ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage),
                        ErrorTitle = Texte.Information
                    });
                }
                else if (e.Error == ErrorCode.VirtualBox_Not_Installed)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                    {
                        ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage),
                        ErrorTitle = Texte.Information
                    });
                }
            }
            else if (e.Status == BrowserStatus.PreparingDownload)
                view.SetDownloadStatus(e.Status);
            else if (e.Status == BrowserStatus.Downloading)
                view.SetDownloadStatus(e.Status);
            // A failed download of the current browser moves the chain on as well, so it still
            // reaches its end.
            else if (e.Status == BrowserStatus.DownloadComplete || (e.Status == BrowserStatus.Error && e.BrowserID == this.currentDownloadBrowserID))
                this.DownloadNextBrowser();
        }

        /// <summary>
        /// Shows an information message first, then disables the UI until DownloadNextBrowser
        /// reaches the end of the list.
        /// </summary>
        void View_DownloadAllBrowsers(object sender, EventArgs e)
        {
            Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
            {
                ErrorTitle = Texte.Information,
                ErrorText = Texte.Download_All_Browsers_Information
            });

            Bus<RequestUIInactive>.Instance.SendMessage(this, new RequestUIInactive
            {
                Enabled = false
            });

            List<BrowserConfiguration> devices = null;

            // Only configurations flagged as supported on the current platform are queued.
            switch (PlatformHelper.RunningPlatform())
            {
                case Platform.Windows:
                    devices = BrowserConfiguration.GetAllBrowserConfigurations().Values.Where(o => o.supportsWindows).ToList();
                    break;
                case Platform.Mac:
                    devices = BrowserConfiguration.GetAllBrowserConfigurations().Values.Where(o => o.supportsMac).ToList();
                    break;
                case Platform.Linux:
                    devices = BrowserConfiguration.GetAllBrowserConfigurations().Values.Where(o => o.supportsLinux).ToList();
                    break;
            }

            this.browsersToDownload = devices.ToArray();

            // Resets the chain so the first DownloadNextBrowser call starts with element 0.
            this.currentDownloadBrowser = -1;
            this.DownloadNextBrowser();
        }

        /// <summary>
        /// Advances the index and either starts the next download or ends the chain. With three
        /// browsers, the calls reach indexes 0, 1 and 2, and the fourth call reaches 3, where 3
        /// &lt;= 3 ends the chain. An empty list ends it on the first call.
        /// </summary>
        void DownloadNextBrowser()
        {
            this.currentDownloadBrowser++;

            if (this.browsersToDownload.Count() <= this.currentDownloadBrowser)
            {
                // Ending the chain re-enables the UI and clears the status text.
                Bus<RequestUIInactive>.Instance.SendMessage(this, new RequestUIInactive
                {
                    Enabled = true
                });

                view.SetDownloadStatus(string.Empty);
                return;
            }

            view.SetDownloadStatus(this.browsersToDownload[this.currentDownloadBrowser].name);
            // Passing this class's name as the calling type is what lets the progress and status
            // filters recognise this download.
            this.currentDownloadBrowserID = browserManager.DownloadBrowser(this.GetType().Name, this.browsersToDownload[this.currentDownloadBrowser].browser, ProxyHelper.GetCurrentProxyConfiguration());
        }

        /// <summary>
        /// The value goes to the browser manager as well as SettingsHelper, so it takes effect
        /// before the settings broadcast arrives.
        /// </summary>
        void View_UseVMProxyChanged(object sender, EventArgs e)
        {
            SettingsHelper.UseVMProxy = view.UseVMProxy;
            BrowserManager.GetBrowserManager().UseVMProxy = view.UseVMProxy;

            this.SaveSettingChanges();
        }

        /// <summary>
        /// Stores the new browser path, then moves the VirtualBox machines folder to it. On Windows
        /// 10 the VirtualBox step is skipped.
        /// </summary>
        void View_BrowserPathChanged(object sender, EventArgs e)
        {
            SettingsHelper.BrowsersPath = view.BrowserPath;
            BrowserManager.GetBrowserManager().BrowserBasePath = view.BrowserPath;
            this.SaveSettingChanges();

            try
            {
                if (PlatformHelper.IsWindows10())
                    return;

                var sdk = new VirtualBoxSDK();
                sdk.ChangeMachinesPath(view.BrowserPath);
                // Logs off from the VirtualBox session opened by the SDK object above.
                sdk.Logoff();
            }
            catch (FileNotFoundException fnf)
            {                
                // A missing VirtualBox installation shows up as a FileNotFoundException, and its
                // message is appended to the text shown to the user.
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorTitle = Texte.Information,
                    ErrorText = Texte.VirtualBox_Not_Found + Environment.NewLine + Environment.NewLine + fnf.Message
                });
            }
        }

        /// <summary>
        /// The delete button stays disabled until the completion handler switches it back on.
        /// </summary>
        void View_DeleteVirtualMachines(object sender, EventArgs e)
        {
            view.ToggleVMDeleteButton(false);

            BackgroundWorker deleteWorker = new BackgroundWorker();
            deleteWorker.DoWork += DeleteWorker_DoWork;
            deleteWorker.RunWorkerCompleted += DeleteWorker_RunWorkerCompleted;
            deleteWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs after DoWork returns and re-enables the delete button.
        /// </summary>
        void DeleteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
            {
                ErrorText = Texte.Delete_Successfully,
                ErrorTitle = Texte.Information
            });

            view.ToggleVMDeleteButton(true);
        }

        /// <summary>
        /// Runs on a background thread and does nothing on Windows 10. The VM with this fixed name
        /// is deleted only if VirtualBox reports it as available.
        /// </summary>
        void DeleteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (PlatformHelper.IsWindows10())
                return;

            var sdk = new VirtualBoxSDK();

            if (sdk.IsVMAvailable("RalmeNexVM"))
            {
                sdk.DeleteVM("RalmeNexVM");
            }

            sdk.Logoff();
        }

        /// <summary>
        /// Forwards a view error to the bus unchanged, so one shared handler shows every error
        /// dialog.
        /// </summary>
        void View_ErrorMessageRequested(object sender, ErrorMessageEventArgs e)
        {
            Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
            {
                ErrorTitle = e.ErrorTitle,
                ErrorText = e.ErrorText
            });
        }

        /// <summary>
        /// Re-enables the check button on every result. The "no update" message is shown only when
        /// the user started the check.
        /// </summary>
        void UpdateCheckResultsAvailable(object sender, BusEventArgs<UpdateCheckResultsAvailable> e)
        {
            view.ToggleCheckForUpdateButton(true);
            
            if (!e.Message.UpdateAvailable && isSearchingForUpdate)
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorTitle = Texte.Information,
                    ErrorText = Texte.No_update_available
                });

                isSearchingForUpdate = false;
            }
        }

        void View_AutomaticUpdatedChanged(object sender, EventArgs e)
        {
            SettingsHelper.AutomaticUpdateCheck = view.AutomatedUpdates;
            SaveSettingChanges();
        }

        void View_DisableCommunicationChanged(object sender, EventArgs e)
        {
            SettingsHelper.DisableCommunication = view.DisableCommunication;
            SaveSettingChanges();
        }

        void View_ResolutionsChanged(object sender, EventArgs e)
        {
            SettingsHelper.Resolutions = view.Resolutions;
            SaveSettingChanges();
        }

        void View_ProxyChanged(object sender, EventArgs e)
        {
            string address = view.ProxyAddress;

            if (!string.IsNullOrEmpty(address))
            {
                address = address.ToLower().Replace("http://", "");
            }

            SettingsHelper.ManualProxyConfiguration = view.ManualProxy;
            SettingsHelper.ProxyAddress = address;
            SettingsHelper.ProxyPassword = view.ProxyPassword;
            SettingsHelper.ProxyPort = view.ProxyPort;
            SettingsHelper.ProxyUsername = view.ProxyUsername;
            SettingsHelper.ProxyScript = view.ProxyScript;
            SaveSettingChanges();
        }

        /// <summary>
        /// Builds the snapshot from SettingsHelper rather than the view, so values set by every
        /// handler are included, not only the one that just changed.
        /// </summary>
        void SaveSettingChanges()
        {
            Bus<SettingsAvailable>.Instance.SendMessage(this, new SettingsAvailable()
                {
                    ManualProxy = SettingsHelper.ManualProxyConfiguration,
                    ProxyAddress = SettingsHelper.ProxyAddress,
                    ProxyPort = SettingsHelper.ProxyPort,
                    ProxyPassword = SettingsHelper.ProxyPassword,
                    ProxyUsername = SettingsHelper.ProxyUsername,
                    Resolutions = SettingsHelper.Resolutions,
                    AutomaticUpdated = SettingsHelper.AutomaticUpdateCheck,
                    DisableCommunication = SettingsHelper.DisableCommunication,
                    BrowserPath = SettingsHelper.BrowsersPath,
                    ProxyScript = SettingsHelper.ProxyScript,
                    UseVMProxy = SettingsHelper.UseVMProxy
                });
        }

        void View_OpenLogFileFolder(object sender, EventArgs e)
        {
            var applicationName = PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex";
            // The folder is under local application data and named after the product variant, so
            // MultiBrowser and RalmeNex keep separate logs.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + applicationName + Path.DirectorySeparatorChar + "Logfiles";

            // Opens the log folder through the operating system shell.
            System.Diagnostics.Process.Start(path);
        }

        /// <summary>
        /// Fills the view and also sets the browser manager's base path and VM proxy flag, so
        /// downloads use the broadcast values.
        /// </summary>
        void SettingsAvailable(object sender, BusEventArgs<SettingsAvailable> e)
        {
            view.ManualProxy = e.Message.ManualProxy;
            view.ProxyAddress = e.Message.ProxyAddress;
            view.ProxyScript = e.Message.ProxyScript;
            view.ProxyUsername = e.Message.ProxyUsername;
            view.ProxyPassword = e.Message.ProxyPassword;
            view.ProxyPort = e.Message.ProxyPort;
            view.Resolutions = e.Message.Resolutions;
            view.DisableCommunication = e.Message.DisableCommunication;
            view.AutomatedUpdates = e.Message.AutomaticUpdated;
            view.BrowserPath = e.Message.BrowserPath;
            view.UseVMProxy = e.Message.UseVMProxy;
            browserManager.BrowserBasePath = e.Message.BrowserPath;
            browserManager.UseVMProxy = e.Message.UseVMProxy;
        }

        /// <summary>
        /// Deletes the stored install key and then asks for a license update. The key file sits
        /// under common application data on Windows and under local application data on other
        /// platforms.
        /// </summary>
        void View_NewLicence(object sender, EventArgs e)
        {
            var applicationName = PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex";
            string key = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + applicationName + Path.DirectorySeparatorChar + "InstallKey.xml";

            if (PlatformHelper.RunningPlatform() != Platform.Windows)
            {
                key = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + applicationName + Path.DirectorySeparatorChar + "InstallKey.xml";
            }

            if (File.Exists(key))
            {
                File.Delete(key);
            }

            Bus<LicenseUpdateRequested>.Instance.SendMessage(this, new LicenseUpdateRequested());
        }

        /// <summary>
        /// The flag is set before the request is sent, so the result handler can tell that the
        /// check was user-triggered.
        /// </summary>
        void View_CheckForUpdate(object sender, EventArgs e)
        {
            isSearchingForUpdate = true;
            Bus<RequestUpdateCheck>.Instance.SendMessage(this, new RequestUpdateCheck());

            view.ToggleCheckForUpdateButton(false);
        }

        /// <summary>
        /// The settings view is visible only while the Settings navigation item is selected.
        /// </summary>
        void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            this.view.SetVisibility(e.Message.NavigationItem == NavigationItem.Settings ? true : false);
        }
       
        static ILog log = LogManager.GetLogger(typeof(SettingsController));
    }
}
