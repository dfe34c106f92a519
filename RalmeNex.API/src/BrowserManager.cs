/*
 * Keeps one shared manager that opens, downloads, resizes, screenshots and closes browser
 * instances, each identified by an integer ID. Open and download calls look up a
 * BrowserConfiguration, can point its download URLs at another server, reserve an ID from LastId
 * and do the slow work on a background thread, so the ID is returned before the instance exists.
 * Each instance's progress, status and screenshot events are re-raised through the manager's own
 * events. A Closed status leads to a check of whether the VirtualBox VM is still needed. For a
 * browser that runs in the VM and cannot run locally, the VM is restored, booted and given
 * Selenium hub and nodes first; while the VM boots, other launches wait on a lock.
 */
using System;
using RalmeNex.Devices;
using RalmeNex.API.Exceptions;
using RalmeNex.API.Events;
using System.Collections.Generic;
using RalmeNex.Enums;
using RalmeNex.Models;
using RalmeNex.VirtualBox;
using log4net;
using System.Threading;
using System.Net;
using RalmeNex.API.Models;
using System.Linq;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Enums;

namespace RalmeNex.API
{
    public class BrowserManager
    {
        ILog log;
        /// <summary>
        /// Set by StartVMIfNecessary before the boot finishes and cleared by CloseVMIfNecessary
        /// after it closes the VM; this flag, not a query of the VM, decides whether a close is
        /// tried.
        /// </summary>
        bool vmWasStarted = false;
        /// <summary>
        /// The one machine name used for every availability, start, IP, resolution and close call.
        /// </summary>
        const string vmName = "RalmeNexVM";
        /// <summary>
        /// Sent as a path segment in the hub and node start URLs to the VM's control service on
        /// port 23987.
        /// </summary>
        const string seleniumVersion = "3.9.0";
        /// <summary>
        /// Copied into each instance just before launch, so a change affects only later launches.
        /// </summary>
        public int VMProxyPort { get; set; }
        /// <summary>
        /// Passed to each new instance; StartNewBrowserInstance replaces it with true whenever an
        /// explicit proxy is given.
        /// </summary>
        public bool UseVMProxy { get; set; }
        /// <summary>
        /// Grid settings the nodes of Selenium launches take their session limits from.
        /// </summary>
        public RalmeNex.Shared.Models.SeleniumSettings SeleniumSettings { get; set; }

        /// <summary>
        /// Created on first need by a launch or by StartVMIfNecessary, and not created by either on
        /// Windows 10.
        /// </summary>
        VirtualBoxSDK virtualBox = null;
		/// <summary>
		/// Each open or download call takes the current value as its ID and then adds one, so IDs
		/// start at 0: three calls return 0, 1 and 2. Rejected calls to OpenBrowser consume no ID,
		/// but failed launches do.
		/// </summary>
		public int LastId = 0;

        public event EventHandler<ProgressChangedEventArgs> OnProgressChanged;
        /// <summary>
        /// Re-raised with the manager as sender, while the progress and status events pass the
        /// instance through as sender.
        /// </summary>
        public event EventHandler<ScreenshotCompletedEventArgs> OnScreenshotCompleted;
        /// <summary>
        /// Raised from the background thread started by GetLayoutData.
        /// </summary>
        public event EventHandler<LayoutEventDataArgs> OnLayoutData;
        /// <summary>
        /// Raised after the instance's own Status has been updated.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> OnStatusChanged;

        /// <summary>
        /// Copied into every instance this class creates, including the temporary one in
        /// IsDownloadNecessary.
        /// </summary>
        public string BrowserBasePath { get; set; }

        private static BrowserManager instance;
        /// <summary>
        /// The constructor is private, so this is the only way to get a manager; the instance is
        /// created on the first call and reused after that.
        /// </summary>
        public static BrowserManager GetBrowserManager()
        {
            if (instance == null)
            {
                instance = new BrowserManager();
            }
            return instance;
        }

        /// <summary>
        /// Added to and removed from under a lock, since launch threads add while callers close;
        /// GetBrowsers returns this live list, not a copy.
        /// </summary>
        IList<BrowserInstance> Renderers = new List<BrowserInstance>();

        private BrowserManager() {
            this.log = LogManager.GetLogger(typeof(BrowserManager));
        }

        public IList<BrowserInstance> GetBrowsers()
        {
            return Renderers;
        }

        public IList<BrowserInstance> GetRunningBrowsers()
        {
            // Builds a new list of the instances whose IsRunning is true, so later changes to the
            // manager's list do not alter the result.
            return Renderers.Where(o => o.IsRunning).ToList();
        }

        public BrowserInstance GetBrowserById(int id)
        {
            // Returns null when no instance has this ID; null entries are skipped.
            lock (Renderers) return Renderers.Where(o => o != null && o.ID == id).FirstOrDefault();
        }

        /// <summary>
        /// Checks the configuration, reserves an ID and starts the launch on a background thread.
        /// The ID comes back at once, while progress, failure and readiness are reported later
        /// through the status and progress events.
        /// </summary>
        public int OpenBrowser(string callingType, string browser, ProxyConfiguration proxy, string startUrl, 
            int width, int height, Orientation orientation, bool showUI, double scalingFactor, 
            bool startWithoutWebdriver, int left = 1, int top = 1, string loadExtension = "", string remoteControlUrl = "")
        {
            BrowserConfiguration config = BrowserConfiguration.GetBrowserConfiguration(browser);

            // Test for remoteControlUrl and change all downloadUrls to that URL if necessary
            if (!string.IsNullOrEmpty(remoteControlUrl))
            {
                if (!string.IsNullOrEmpty(config.downloadUrl_linux))
                {
                    // The last path segment is appended to remoteControlUrl as it stands, so that
                    // URL needs its own trailing slash: a download path ending in /a/b/pkg.zip
                    // becomes remoteControlUrl + "pkg.zip".
                    Uri uri = new Uri(config.downloadUrl_linux);
                    config.downloadUrl_linux = remoteControlUrl + uri.Segments.Last();
                }
                if (!string.IsNullOrEmpty(config.downloadUrl_mac))
                {
                    Uri uri = new Uri(config.downloadUrl_mac);
                    config.downloadUrl_mac = remoteControlUrl + uri.Segments.Last();
                }
                if (!string.IsNullOrEmpty(config.downloadUrl_windows))
                {
                    Uri uri = new Uri(config.downloadUrl_windows);
                    config.downloadUrl_windows = remoteControlUrl + uri.Segments.Last();
                }
            }

            // This throws before LastId is read, so a rejected request uses up no ID.
            TestIfBrowserCanBeStarted ( config );

            int browserID = LastId; // as this is inside task, make copy of LastId
			LastId ++;
            // Exceptions thrown on this thread are not caught here and never reach the caller; a
            // missing VM is reported as an Error status.
            new System.Threading.Thread (() => StartNewBrowserInstance(callingType, browserID, config, proxy, startUrl, width, height, orientation, left, top, showUI, false, startWithoutWebdriver, scalingFactor, "", loadExtension)) { IsBackground = true }.Start();

            // The instance is added to the list only on the launch thread, so a lookup made right
            // away may not find it yet.
            return browserID;
		}

        /// <summary>
        /// Throws when the configuration is null or when an instance of the same browser is already
        /// downloading or extracting. Instances of that browser with any other status, including
        /// running, do not block a new launch.
        /// </summary>
        private void TestIfBrowserCanBeStarted(BrowserConfiguration config)
        {
            if (config == null)
            {
                throw new RalmeNexAPIException("Browser configuration not found!");
            }

            if (Renderers == null)
		    {
		    	Renderers = new List<BrowserInstance> ();
		    }

		    List<BrowserInstance> list = new List<BrowserInstance>( Renderers.Count + 2 );
		    list.AddRange( Renderers );

		    // Compares the browser names of the configurations, so two different configuration
		    // objects for the same browser still count as a duplicate.
		    if (list.Count(o => o.Browser.browser.Equals(config.browser) && (((o.Status == BrowserStatus.Downloading_Browser || o.Status == BrowserStatus.Extracting_Browser)))) > 0)
		    {
		        throw new BrowserDownloadingException("Browser " + config.browser + " is already downloading or extracting!");
		    }

		    if (config.isMobileBrowser)
		    {
		        return;
		    }

		    if (!config.runsInVM)
		    {
                return;
		    }
		    else
    		{
		        // The result is discarded here; only an exception from this call would stop the
		        // launch.
		        config.CanRunLocalVersion();
    		}
        }

        /// <summary>
        /// Starts the browser as a Selenium node with a fixed 1024x768 landscape window and a
        /// visible UI. The reserved ID is not returned, so callers can follow this instance only
        /// through the events.
        /// </summary>
        public void OpenSeleniumBrowser(string callingType, string browser, ProxyConfiguration proxy, string hubUrl, int port, string remoteControlUrl = "")
        {
            BrowserConfiguration config = BrowserConfiguration.GetBrowserConfiguration(browser);

            // Test for remoteControlUrl and change all downloadUrls to that URL if necessary
            if (!string.IsNullOrEmpty(remoteControlUrl))
            {
                if (!string.IsNullOrEmpty(config.downloadUrl_linux))
                {
                    Uri uri = new Uri(config.downloadUrl_linux);
                    config.downloadUrl_linux = remoteControlUrl + uri.Segments.Last();
                }
                if (!string.IsNullOrEmpty(config.downloadUrl_mac))
                {
                    Uri uri = new Uri(config.downloadUrl_mac);
                    config.downloadUrl_mac = remoteControlUrl + uri.Segments.Last();
                }
                if (!string.IsNullOrEmpty(config.downloadUrl_windows))
                {
                    Uri uri = new Uri(config.downloadUrl_windows);
                    config.downloadUrl_windows = remoteControlUrl + uri.Segments.Last();
                }
            }

            TestIfBrowserCanBeStarted(config);

            int browserID = LastId; // as this is inside task, make copy of LastId
            LastId++;
            // The hub address is joined as host:port: a hubUrl of "localhost" with port 4444 gives
            // "localhost:4444", which StartVMIfNecessary splits again at the last colon.
            new System.Threading.Thread(() => StartNewBrowserInstance(callingType, browserID, config, proxy, "", 1024, 768, Orientation.Landscape, 1, 1, true, true, false, 1, hubUrl + ":" + port, "")) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Registers a zero-sized instance with the progress and status handlers so the download
        /// can be followed by its ID, then downloads on a background thread. The duplicate-download
        /// check in TestIfBrowserCanBeStarted is not applied here.
        /// </summary>
        public int DownloadBrowser(string callingType, string browser, ProxyConfiguration proxy)
        {
            BrowserConfiguration config = BrowserConfiguration.GetBrowserConfiguration(browser);

            int browserID = LastId; // as this is inside task, make copy of LastId
            LastId++;

            BrowserInstance renderer = new BrowserInstance(log, "", 0, 0, 0, 0, Orientation.Landscape, 1.0, UseVMProxy);
            renderer.Browser = config;
            renderer.BrowserBasePath = BrowserBasePath;
            renderer.CallingType = callingType;
            renderer.OnProgressChanged += Renderer_OnProgressChanged;
            renderer.OnStatusChanged += Renderer_OnStatusChanged;
            renderer.ID = browserID;
            lock (Renderers) Renderers.Add(renderer);

            new System.Threading.Thread(() => renderer.DownloadBrowser(proxy, false)) { IsBackground = true }.Start();

            return browserID;
        }

        /// <summary>
        /// Downloads on the calling thread and returns only when the download is done. The instance
        /// is not added to the list and gets no handlers, so the manager raises no events for it
        /// and GetBrowserById cannot find the returned ID.
        /// </summary>
        public int DownloadBrowserSync(string callingType, string browser, ProxyConfiguration proxy)
        {
            BrowserConfiguration config = BrowserConfiguration.GetBrowserConfiguration(browser);

            int browserID = LastId;
            LastId++;

            BrowserInstance renderer = new BrowserInstance(log, "", 0, 0, 0, 0, Orientation.Landscape, 1.0, UseVMProxy);
            renderer.Browser = config;
            renderer.BrowserBasePath = BrowserBasePath;
            renderer.CallingType = callingType;
            renderer.ID = browserID;
            renderer.DownloadBrowser(proxy, true);

            return browserID;
        }

        /// <summary>
        /// Returns false only when the current platform has an external executable configured and
        /// no executable path can be found under BrowserBasePath. On any other platform, or when no
        /// external executable is configured, the result is true.
        /// </summary>
        public bool IsBrowserAvailable(string browser)
        {
            BrowserConfiguration config = BrowserConfiguration.GetBrowserConfiguration(browser);

            bool hasExternalExecutable = false;

            switch (PlatformHelper.RunningPlatform())
            {
                case Platform.Windows:
                    hasExternalExecutable = !string.IsNullOrEmpty(config.externalExecutable_windows);
                    break;
                case Platform.Mac:
                    hasExternalExecutable = !string.IsNullOrEmpty(config.externalExecutable_mac);
                    break;
                case Platform.Linux:
                    hasExternalExecutable = !string.IsNullOrEmpty(config.externalExecutable_linux);
                    break;
                default:
                    break;
            }

            if (hasExternalExecutable && string.IsNullOrEmpty(BrowserInstance.GetBrowserExecutablePath(config, BrowserBasePath)))
            {
                return false;
            }

            return true;
        }

        public bool IsBrowserRunning(int ID)
        {
            // A missing ID gives false rather than an exception.
            return Renderers.Where(o => o.ID == ID).FirstOrDefault()?.IsRunning ?? false;
        }

        /// <summary>
        /// Runs on the background launch thread. Each failure is reported through the instance's
        /// status events, not by throwing to the caller.
        /// </summary>
        private void StartNewBrowserInstance(string callingType, int ID, BrowserConfiguration config, ProxyConfiguration proxy, 
            string startUrl, int width, int height, Orientation orientation, int left, int top, bool showUI, 
            bool selenium, bool startWithoutWebdriver, double scalingFactor, string hubUrl = "", string loadExtension = "")
        {
            // VirtualBox is only needed for a browser that runs in the VM. It is not created on
            // Windows 10, so the VM path below would dereference null there.
            if (virtualBox == null && !PlatformHelper.IsWindows10() && config.runsInVM && !config.CanRunLocalVersion())
            {
                virtualBox = new VirtualBoxSDK();
            }

            // Any explicit proxy turns on the instance's VM-proxy flag, whatever UseVMProxy is set
            // to.
            BrowserInstance renderer = new BrowserInstance( log, startUrl, width, height, left, top, orientation, scalingFactor, (proxy != null ? true : UseVMProxy));
            renderer.Browser = config;
            renderer.BrowserBasePath = BrowserBasePath;
            renderer.CallingType = callingType;
            renderer.HubUrl = hubUrl;
            renderer.SeleniumSettings = SeleniumSettings;
            renderer.LoadExtension = loadExtension;
            renderer.OnProgressChanged += Renderer_OnProgressChanged;
            renderer.OnScreenshotCompleted += renderer_OnScreenshotCompleted;
            renderer.OnStatusChanged += Renderer_OnStatusChanged;
            // Added before any VM work, so the instance is already listed while the VM is being
            // prepared.
            lock (Renderers) Renderers.Add(renderer);

            if (config.runsInVM)
            {
                if (!config.CanRunLocalVersion())
                {
                    if (!virtualBox.IsVMAvailable(vmName))
                    {
                        // This runs on the launch thread, so the caller learns of the missing VM
                        // through an Error status; the instance then closes as after a failed launch.
                        renderer.ID = ID;
                        Renderer_OnStatusChanged(renderer, new StatusChangedEventArgs() { BrowserID = ID, CallingType = callingType, Status = BrowserStatus.Error, Error = ErrorCode.VM_Not_Found, ErrorMessage = "Virtual Machine is not yet available!" });
                        renderer.Close();
                        return;
                    }
                    else if (!virtualBox.IsVMRunning(vmName))
                    {
                        // vmWasStarted, checked and set under the lock, stops concurrent launches
                        // from restoring and starting the VM again while it is still booting.
                        lock (virtualBox)
                        {
                            if (!vmWasStarted)
                            {
                                StartVMIfNecessary(selenium, hubUrl);
                            }
                        }
                    }

                    // This line is reached after StartVMIfNecessary returns, and that method waits
                    // until the VM's control service answers, so the address read here belongs to
                    // a booted VM.
                    renderer.VMIP = virtualBox.GetIP(vmName);
                }
            }

            renderer.VMProxyPort = this.VMProxyPort;
            // The ID is set only here or on the missing-VM path, so a lookup by ID may not find
            // this instance while the VM is being prepared.
            renderer.ID = ID;

            try
            {
                renderer.Launch(proxy, showUI, selenium);
            }
            catch (Exception e)
            {
                // The instance has raised its Error status already.
                log.Debug("Failed to launch instance ", e);
                // Closing on another thread lets the launch thread end without waiting for the
                // shutdown.
                new System.Threading.Thread(() => renderer.Close()) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Always restores the "Install" snapshot and boots the VM; deciding whether that is needed
        /// is left to the caller. It polls the control service on port 23987 every 250 ms until a
        /// request succeeds, then sets up the hub and five browser nodes and returns the VM's IP
        /// address.
        /// </summary>
        public string StartVMIfNecessary(bool selenium, string hubUrl)
        {
            if (virtualBox == null && !PlatformHelper.IsWindows10())
            {
                virtualBox = new VirtualBoxSDK();
            }

            // Set before the long boot so that concurrent launches see it and skip a second start.
            vmWasStarted = true;
            #region Reset + Start VM

            virtualBox.RestoreSnapshot(vmName, "Install");
            virtualBox.StartVMAndWaitForReadyState(vmName, true);
            virtualBox.WaitForDesktopAvailable();
            string ip = virtualBox.GetIP(vmName);

            bool vmIsReady = false;

            while (!vmIsReady)
            {
                using (WebClient http = new WebClient())
                {
                    try
                    {
                        http.DownloadString("http://" + ip + ":23987/");
                        vmIsReady = true;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(250);
                    }
                }
            }
            #endregion

            string hubString = "none";

            if (selenium)
            {
                // Add port to Integrated HUB
                string port = hubUrl.Substring(hubUrl.LastIndexOf(":") + 1);

                // Replace localhost with external IP address
                if (hubUrl.StartsWith("localhost") || hubUrl.StartsWith("127.0.0.1"))
                {
                    // A loopback hub cannot be reached from inside the VM, so a local address is
                    // looked up on the VM's network. For a VM address a.b.c.d, the prefix "a.b.c."
                    // is passed in, and the port is added back after the result.
                    hubUrl = IPHelper.GetLocalIpAddress(ip.Substring(0, ip.LastIndexOf(".")) + ".") + ":" + port;
                }

                hubString = hubUrl;
            }
            else
            {
                // Without an external hub, the hub runs inside the VM and the node URLs carry the
                // literal segment "none".
                StartVMHub();
            }

            StartVMNode(hubString, "ie", "MB_IE8_4.exe", "internet explorer", "8");
            StartVMNode(hubString, "ie", "MB_IE9_4.exe", "internet explorer", "9");
            StartVMNode(hubString, "ie", "MB_IE10_4.exe", "internet explorer", "10");
            StartVMNode(hubString, "ie", "MB_IE11_4.exe", "internet explorer", "11");
            StartVMNode(hubString, "edge", "MicrosoftWebDriver.exe", "MicrosoftEdge", "17");

            // In Selenium mode the grid belongs to an external hub, so this starts as true and the
            // wait below is skipped. Otherwise the VM's grid console on port 4444 is polled every
            // 250 ms until all five node descriptions appear in it.
            bool nodesAreReady = selenium;

            while (!nodesAreReady)
            {
                using (WebClient http = new WebClient())
                {
                    try
                    {
                        string nodesString = http.DownloadString("http://" + ip + ":4444/grid/console");
                        nodesAreReady = nodesString.Contains("browserName=internet explorer, platformName=WIN10, version=11") &&
                            nodesString.Contains("browserName=internet explorer, platformName=WIN10, version=9") &&
                            nodesString.Contains("browserName=internet explorer, platformName=WIN10, version=10") &&
                            nodesString.Contains("browserName=MicrosoftEdge, platformName=WIN10") &&
                            nodesString.Contains("browserName=internet explorer, platformName=WIN10, version=8");
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(250);
                    }
                }
            }

            // Returns the address read right after boot, which the loops above used for their
            // requests.
            return ip;
        }

        private void StartVMHub()
        {
            using (WebClient http = new WebClient())
            {
                string ip = virtualBox.GetIP(vmName);

                http.DownloadString("http://" + ip + ":23987/Hub/Start/" + seleniumVersion);
            }
        }

        /// <summary>
        /// Builds a path of the form /Node/Start/version/hub/driverType/driver/browser/version. A
        /// non-empty response is treated as an error text and only logged; it is not thrown.
        /// </summary>
        private void StartVMNode(string hubUrl, string driverType, string driver, string browser, string version)
        {
            using (WebClient http = new WebClient())
            {
                string ip = virtualBox.GetIP(vmName);
                string urlToCall = "http://" + ip + ":23987/Node/Start/" + seleniumVersion + "/" + hubUrl + "/" + driverType + "/" + driver + "/" + browser + "/" + version;

                string response = http.DownloadString(urlToCall);

                if (!string.IsNullOrEmpty(response))
                {
                    log.Debug("Error starting VMNode: " + response);
                }
            }
        }

        /// <summary>
        /// TestBrowserID throws unless the instance exists and is running. The instance is resized
        /// first, and then the VM display as well when the browser runs in the VM.
        /// </summary>
        public void ChangeResolution(int browserID, int width, int height, double scalingFactor)
        {
            TestBrowserID(browserID);

            BrowserInstance renderer = GetRendererById(browserID);

            renderer.ChangeResolution(width, height, scalingFactor);

            if (renderer.Browser.runsInVM)
            {
                if (!renderer.Browser.CanRunLocalVersion())
                {
                    virtualBox.SetResolution(width, height);
                }
            }
        }

        /// <summary>
        /// Does not check the ID, so an unknown ID does nothing at all. A delay above 10000 ms is
        /// not shortened to the limit; the sleep is skipped, so 15000 takes the shot at once. The
        /// result arrives through OnScreenshotCompleted.
        /// </summary>
        public void GetScreenshot(int browserID, double scalingFactorOverride, int delayMS)
        {
            BrowserInstance instance = GetRendererById(browserID);

            new System.Threading.Thread(() =>
            {
                if (delayMS <= 10000) // Don't allow delays higher than 10 seconds. Will block the thread with current architecture!
                {
                    Thread.Sleep(delayMS); // wait so that animation starts        
                }
                instance?.GetScreenshot(scalingFactorOverride);
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// An unknown ID returns without raising OnLayoutData. Otherwise the event carries the
        /// instance's CallingType and is raised from the background thread.
        /// </summary>
        public void GetLayoutData(int browserID)
        {
            BrowserInstance instance = GetRendererById(browserID);

            if (instance == null)
            {
                return;
            }

            new System.Threading.Thread(() =>
            {
                LayoutData layoutData = instance.GetLayoutData();

                OnLayoutData?.Invoke(this, new LayoutEventDataArgs() { BrowserID = browserID, LayoutData = layoutData, CallingType = instance.CallingType });
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Uses a temporary instance that is never added to the list, only to ask whether this
        /// configuration still needs a download.
        /// </summary>
        public bool IsDownloadNecessary( BrowserConfiguration config )
        {
            BrowserInstance renderer = new BrowserInstance();
            renderer.Browser = config;
            renderer.BrowserBasePath = BrowserBasePath;
            return renderer.IsDownloadNecessary();
        }

        /// <summary>
        /// The entry is removed even when the lookup found nothing; removing null from the list
        /// only returns false. Pass keepVMOpen to skip the VM shutdown check, for example when
        /// another browser will open soon.
        /// </summary>
        public void CloseBrowser(int browserID, bool keepVMOpen = false)
        {
            try
            {
                BrowserInstance renderer = GetRendererById(browserID);
                if (renderer != null)
                {
                    renderer.Close();
                }
                lock (Renderers) Renderers.Remove(renderer);
            }
            catch (BrowserNotFoundException) { }
            if (!keepVMOpen)
            {
                CloseVMIfNecessary();
            }
        }

        /// <summary>
        /// Closes every instance, then empties the list. The VM check that follows sees no
        /// instances, so a VM this class started is closed.
        /// </summary>
        public void CloseAllBrowsers()
        {
            if (Renderers == null)
		    {
                return;
            }

            for (int i = 0; i < Renderers.Count; i++)
			{
                if (Renderers[i] != null)
                {
                    Renderers[i].Close();
                }
			}

            Renderers.Clear();

            CloseVMIfNecessary();
        }

		/// <summary>
		/// Works on a filtered copy so that each instance can be removed from the live list while
		/// the loop runs. Browsers with another CallingType are left open.
		/// </summary>
		public void CloseMyBrowsers(string callingType)
		{
			if (Renderers == null)
		    {
                return;
            }

            var list = Renderers.Where(o => o.CallingType.Equals(callingType)).ToList();

            foreach (BrowserInstance item in list)
            {
				if (item != null)
                {
					item.Close();
					lock (Renderers) Renderers.Remove(item);
                }
            }

            CloseVMIfNecessary();
		}

        /// <summary>
        /// Closes the VM only when it was started and no listed instance that is neither Closing
        /// nor Closed still needs it. A VirtualBoxException is ignored, and the flag is cleared
        /// either way.
        /// </summary>
        public void CloseVMIfNecessary()
        {
            if (vmWasStarted)
            {
                if (Renderers == null
                    || !Renderers.Any(o => !(o.Status == BrowserStatus.Closing || o.Status == BrowserStatus.Closed) && o.Browser.runsInVM && !o.Browser.CanRunLocalVersion()) )
                {
                    try
                    {
                        virtualBox.CloseVM(vmName);
                    }
                    catch (VirtualBoxException)
                    {
                    }

                    vmWasStarted = false;
                }
            }
        }

        /// <summary>
        /// The status is stored on the instance before the VM check, so the instance that just
        /// reported Closed no longer counts as needing the VM.
        /// </summary>
        private void Renderer_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            ((BrowserInstance)sender).Status = e.Status;
            if (e.Status == Enums.BrowserStatus.Closed)
            {
                CloseVMIfNecessary();
            }

            if (OnStatusChanged != null)
            {
                OnStatusChanged(sender, e);
            }
        }

        /// <summary>
        /// Throws BrowserNotFoundException for a negative or unknown ID, and
        /// BrowserNotRunningException when the instance exists but is no longer running.
        /// </summary>
        private void TestBrowserID(int browserID)
        {
            if (browserID < 0)
            {
                throw new BrowserNotFoundException("Browser with the ID " + browserID + " not found!");
            }

            var renderer = GetRendererById(browserID);
            if (renderer == null)
            {
                throw new BrowserNotFoundException("Browser with the ID " + browserID + " not found!");
            }
            else
            {
                if (!renderer.IsRunning)
                {
                    throw new BrowserNotRunningException("Browser with the ID " + browserID + " has already been closed!");
                }
            }
        }

        private void renderer_OnScreenshotCompleted(object sender, ScreenshotCompletedEventArgs e)
        {
            if (OnScreenshotCompleted != null)
            {
                OnScreenshotCompleted(this, e);
            }
        }

        void Renderer_OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (OnProgressChanged != null)
            {
                OnProgressChanged(sender, e);
            }
        }

        /// <summary>
        /// Returns null when no instance matches; callers other than TestBrowserID must handle that
        /// themselves.
        /// </summary>
        private BrowserInstance GetRendererById(int id)
        {
            lock (Renderers) return Renderers.Where(o => o != null && o.ID.Equals(id)).FirstOrDefault();
        }
    }
}
