using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using RalmeNex.API.Events;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.Models;
using RalmeNex.Selenium.General;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;

namespace RalmeNex.API
{
    /// <summary>
    /// One browser handed out by BrowserManager: downloads and extracts its package into
    /// BrowserBasePath/browsers/&lt;browser id&gt; when needed, launches it through DriverFactory and
    /// reports every step as a status event carrying ID and CallingType.
    /// </summary>
    public class BrowserInstance
    {
        ILog log;
        string startUrl;
        int width;
        int height;
        int left;
        int top;
        Orientation orientation;
        double scalingFactor;
        bool isRunning;
        bool closed;
        Process nodeProcess;
        readonly object closeLock = new object();

        public event EventHandler<ProgressChangedEventArgs> OnProgressChanged;
        public event EventHandler<StatusChangedEventArgs> OnStatusChanged;
        public event EventHandler<ScreenshotCompletedEventArgs> OnScreenshotCompleted;

        public BrowserConfiguration Browser { get; set; }
        public string BrowserBasePath { get; set; }
        public string CallingType { get; set; }
        public int ID { get; set; }
        public string HubUrl { get; set; }
        public RalmeNex.Shared.Models.SeleniumSettings SeleniumSettings { get; set; }
        public string LoadExtension { get; set; }
        public string VMIP { get; set; }
        public int VMProxyPort { get; set; }
        public BrowserStatus Status { get; set; }
        public IRalmeNexWebDriver WebDriver { get; private set; }

        public DateTime? DownloadStarted { get; private set; }
        public DateTime? DownloadFinished { get; private set; }
        public DateTime? ExtractStarted { get; private set; }
        public DateTime? ExtractFinished { get; private set; }
        public DateTime? LaunchStarted { get; private set; }
        public DateTime? LaunchFinished { get; private set; }

        /// <summary>
        /// True while the launched browser still has a window; a browser closed by the user
        /// counts as not running. A Selenium node runs as long as its process.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                if (isRunning && nodeProcess != null)
                    return !nodeProcess.HasExited;
                if (!isRunning || WebDriver == null)
                    return false;
                try
                {
                    return WebDriver.WindowHandles.Count > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public BrowserInstance()
        {
        }

        public BrowserInstance(ILog log, string startUrl, int width, int height, int left, int top, Orientation orientation, double scalingFactor, bool useVMProxy)
        {
            this.log = log;
            this.startUrl = startUrl;
            this.width = width;
            this.height = height;
            this.left = left;
            this.top = top;
            this.orientation = orientation;
            this.scalingFactor = scalingFactor;
        }

        #region Paths

        static string ForPlatform(string windows, string mac, string linux)
        {
            switch (PlatformHelper.RunningPlatform())
            {
                case Platform.Windows:
                    return windows;
                case Platform.Mac:
                    return mac;
                default:
                    return linux;
            }
        }

        static string GetBrowserFolder(BrowserConfiguration config, string basePath)
        {
            return Path.Combine(basePath ?? string.Empty, "browsers", config.browser);
        }

        /// <summary>
        /// A relative path points into the extracted package, an absolute one at an installed
        /// file; empty when the entry names none for this platform or the file does not exist.
        /// </summary>
        static string GetPackageFile(BrowserConfiguration config, string basePath, string file)
        {
            if (string.IsNullOrEmpty(file))
                return string.Empty;
            string path = Path.Combine(GetBrowserFolder(config, basePath), file);
            return File.Exists(path) ? path : string.Empty;
        }

        public static string GetBrowserExecutablePath(BrowserConfiguration config, string basePath)
        {
            return GetPackageFile(config, basePath, ForPlatform(config.externalExecutable_windows, config.externalExecutable_mac, config.externalExecutable_linux));
        }

        static string GetDriverExecutablePath(BrowserConfiguration config, string basePath)
        {
            return GetPackageFile(config, basePath, ForPlatform(config.driverExecutable_windows, config.driverExecutable_mac, config.driverExecutable_linux));
        }

        public bool IsDownloadNecessary()
        {
            string url = ForPlatform(Browser.downloadUrl_windows, Browser.downloadUrl_mac, Browser.downloadUrl_linux);
            return !string.IsNullOrEmpty(url) && !Directory.Exists(GetBrowserFolder(Browser, BrowserBasePath));
        }

        #endregion

        #region Events

        void RaiseStatus(BrowserStatus status, ErrorCode error = default, string errorMessage = null)
        {
            Status = status;
            OnStatusChanged?.Invoke(this, new StatusChangedEventArgs() { BrowserID = ID, CallingType = CallingType, Status = status, Error = error, ErrorMessage = errorMessage });
        }

        void RaiseProgress(BrowserStatus status, long current, long total)
        {
            OnProgressChanged?.Invoke(this, new ProgressChangedEventArgs()
            {
                BrowserID = ID,
                CallingType = CallingType,
                Status = status,
                Percent = total > 0 ? (int)(current * 100 / total) : 0,
                CurrentMB = (int)(current / (1024 * 1024)),
                TotalMB = (int)(total / (1024 * 1024))
            });
        }

        #endregion

        #region Download

        /// <summary>
        /// Download only: ends with Ready once the package is extracted.
        /// </summary>
        public void DownloadBrowser(ProxyConfiguration proxy, bool sync)
        {
            try
            {
                DownloadAndExtract(proxy);
                if (!closed)
                    RaiseStatus(BrowserStatus.Ready);
            }
            catch (Exception e)
            {
                log?.Debug("Download of " + Browser.browser + " failed", e);
                if (!closed)
                    RaiseStatus(BrowserStatus.Error, ErrorCode.Download_Failed, e.Message);
            }
        }

        void DownloadAndExtract(ProxyConfiguration proxy)
        {
            string url = ForPlatform(Browser.downloadUrl_windows, Browser.downloadUrl_mac, Browser.downloadUrl_linux);
            string browsersFolder = Path.Combine(BrowserBasePath ?? string.Empty, "browsers");
            Directory.CreateDirectory(browsersFolder);
            // The package keeps the name it has on the server (e.g. Chrome58.zip), which is the
            // name the remote-control route serves it under.
            string package = Path.Combine(browsersFolder, new Uri(url).Segments.Last());
            string partial = package + ".part";

            RaiseStatus(BrowserStatus.PreparingDownload);
            DownloadStarted = DateTime.Now;
            RaiseStatus(BrowserStatus.Downloading);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (proxy != null && !string.IsNullOrEmpty(proxy.Address))
                request.Proxy = ProxyConfiguration.GetProxy(proxy);

            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(partial))
                {
                    long total = response.ContentLength;
                    long current = 0;
                    int lastPercent = -1;
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (closed)
                            throw new OperationCanceledException("Download of " + Browser.browser + " canceled");
                        output.Write(buffer, 0, read);
                        current += read;
                        int percent = total > 0 ? (int)(current * 100 / total) : 0;
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            RaiseProgress(BrowserStatus.Downloading, current, total);
                        }
                    }
                }
                if (File.Exists(package))
                    File.Delete(package);
                File.Move(partial, package);
            }
            finally
            {
                if (File.Exists(partial))
                    File.Delete(partial);
            }

            DownloadFinished = DateTime.Now;
            RaiseStatus(BrowserStatus.Downloaded);

            Extract(package);
        }

        [DllImport("libc", SetLastError = true)]
        static extern int chmod(string path, int mode);

        void Extract(string package)
        {
            ExtractStarted = DateTime.Now;
            RaiseStatus(BrowserStatus.Extracting);

            string target = GetBrowserFolder(Browser, BrowserBasePath);
            // Extracted beside the target and moved in when complete, so a half-extracted folder
            // never counts as an installed browser.
            string temp = Path.GetFullPath(target + ".extracting");
            if (Directory.Exists(temp))
                Directory.Delete(temp, true);
            Directory.CreateDirectory(temp);

            using (ZipArchive archive = ZipFile.OpenRead(package))
            {
                int count = archive.Entries.Count;
                int done = 0;
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (closed)
                        throw new OperationCanceledException("Extraction of " + Browser.browser + " canceled");

                    string destination = Path.GetFullPath(Path.Combine(temp, entry.FullName));
                    if (!destination.StartsWith(temp + Path.DirectorySeparatorChar))
                        continue;

                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(destination);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                        entry.ExtractToFile(destination, true);
                        // Zip keeps the Unix mode in the upper half of the external attributes;
                        // without it drivers and browsers lose their execute bit.
                        int mode = (entry.ExternalAttributes >> 16) & 0xFFF;
                        if (mode != 0 && PlatformHelper.RunningPlatform() != Platform.Windows)
                            chmod(destination, mode);
                    }
                    RaiseProgress(BrowserStatus.Extracting, ++done, count);
                }
            }

            if (Directory.Exists(target))
                Directory.Delete(target, true);
            Directory.Move(temp, target);

            ExtractFinished = DateTime.Now;
        }

        #endregion

        #region Launch

        public void Launch(ProxyConfiguration proxy, bool showUI, bool selenium)
        {
            ErrorCode error = ErrorCode.Download_Failed;
            try
            {
                if (IsDownloadNecessary())
                    DownloadAndExtract(proxy);

                error = ErrorCode.Webdriver_Error;
                LaunchStarted = DateTime.Now;
                RaiseStatus(BrowserStatus.Launching);

                if (selenium)
                {
                    // A VM browser joins the grid through the nodes BrowserManager started in the VM.
                    if (!Browser.runsInVM || Browser.CanRunLocalVersion())
                        StartSeleniumNode();
                    isRunning = true;
                    LaunchFinished = DateTime.Now;
                    if (!closed)
                        RaiseStatus(BrowserStatus.Running);
                    return;
                }

                if (Browser.WebDriver == "SafariDriver" && PlatformHelper.RunningPlatform() != Platform.Mac)
                {
                    error = ErrorCode.Safari_macos;
                    throw new RalmeNex.API.Exceptions.RalmeNexAPIException("Safari runs on macOS only");
                }

                string executable = GetBrowserExecutablePath(Browser, BrowserBasePath);
                string driver = GetDriverExecutablePath(Browser, BrowserBasePath);
                int version;
                int.TryParse(Browser.canIUseVersion, out version);

                IRalmeNexWebDriver webDriver;
                if (Browser.isMobileBrowser)
                {
                    // The catalogue's width and height are the landscape viewport; portrait swaps
                    // them (the screenshot crop reads them the same way).
                    bool portrait = orientation == Orientation.Portrait;
                    webDriver = DriverFactory.StartMobileWebDriver(Browser.WebDriver, proxy, executable, driver,
                        portrait ? Browser.height : Browser.width, portrait ? Browser.width : Browser.height, Browser.density, Browser.useragent, showUI);
                }
                else if (Browser.runsInVM && !Browser.CanRunLocalVersion())
                {
                    // The in-VM grid is addressed by the bare guest address.
                    webDriver = DriverFactory.StartWebDriver(Browser.WebDriver, proxy, VMIP, executable, driver, LoadExtension, startUrl, version, width, height, top, left, showUI);
                }
                else
                {
                    string driverName = Browser.runsInVM ? "InternetExplorerDriver" : Browser.WebDriver;
                    webDriver = DriverFactory.StartWebDriver(driverName, proxy, HubUrl, executable, driver, LoadExtension, startUrl, version, width, height, top, left, showUI);
                }

                if (webDriver == null)
                    throw new RalmeNex.API.Exceptions.RalmeNexAPIException("No web driver for " + Browser.browser + " (" + Browser.WebDriver + ")");

                lock (closeLock)
                {
                    WebDriver = webDriver;
                    if (closed)
                    {
                        QuitDriver();
                        return;
                    }
                }

                // A page that fails to load still leaves a running browser showing the error.
                try
                {
                    if (!string.IsNullOrEmpty(startUrl))
                        webDriver.Navigate(startUrl);
                }
                catch (OpenQA.Selenium.WebDriverException e)
                {
                    log?.Debug("Loading " + startUrl + " failed", e);
                }

                isRunning = true;
                LaunchFinished = DateTime.Now;
                if (!closed)
                    RaiseStatus(BrowserStatus.Running);
            }
            catch (Exception e)
            {
                if (closed && (e is OperationCanceledException))
                    return;
                log?.Debug("Launch of " + Browser.browser + " failed", e);
                RaiseStatus(BrowserStatus.Error, error, e.Message);
                throw;
            }
        }

        #endregion

        #region Selenium node

        /// <summary>
        /// The Selenium server the build copies into the Selenium folder beside the program.
        /// </summary>
        public const string SeleniumServerJar = "selenium-server-standalone-3.141.59.jar";

        public static string SeleniumFolder
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(BrowserInstance).Assembly.Location), "Selenium"); }
        }

        /// <summary>
        /// The Java runtime in the Selenium folder when there is one, else the one on the path.
        /// </summary>
        public static string JavaExecutable
        {
            get
            {
                string java = Path.Combine(SeleniumFolder, "jre", "bin", PlatformHelper.RunningPlatform() == Platform.Windows ? "java.exe" : "java");
                return File.Exists(java) ? java : "java";
            }
        }

        /// <summary>
        /// Runs a Selenium server node that offers this browser to the hub at HubUrl
        /// ("host:port") under the catalogue's browser name and version; returns once the hub has
        /// registered it.
        /// </summary>
        void StartSeleniumNode()
        {
            string browserName = Browser.canIUseBrowser;
            string driverProperty = null;
            string binaryCapability = null;
            switch (Browser.canIUseBrowser)
            {
                case "chrome":
                    driverProperty = "webdriver.chrome.driver";
                    binaryCapability = "chrome_binary";
                    break;
                case "firefox":
                    driverProperty = "webdriver.gecko.driver";
                    binaryCapability = "firefox_binary";
                    break;
                case "edge":
                    browserName = "MicrosoftEdge";
                    driverProperty = "webdriver.edge.driver";
                    break;
                case "ie":
                    browserName = "internet explorer";
                    driverProperty = "webdriver.ie.driver";
                    break;
            }

            string driver = GetDriverExecutablePath(Browser, BrowserBasePath);
            string executable = GetBrowserExecutablePath(Browser, BrowserBasePath);
            // Chromium does not start as root with its sandbox on, and a node hands the browser
            // no arguments of its own, so the node starts it through a wrapper that adds the flag.
            if (browserName == "chrome" && Environment.UserName == "root" && PlatformHelper.RunningPlatform() == Platform.Linux && !string.IsNullOrEmpty(executable))
            {
                string wrapper = Path.Combine(Path.GetTempPath(), "chromium-no-sandbox-" + Browser.browser);
                File.WriteAllText(wrapper, "#!/bin/sh\nexec \"" + executable + "\" --no-sandbox \"$@\"\n");
                chmod(wrapper, Convert.ToInt32("755", 8));
                executable = wrapper;
            }

            string capabilities = "browserName=" + browserName + ",version=" + Browser.canIUseVersion;
            if (binaryCapability != null && !string.IsNullOrEmpty(executable))
                capabilities += "," + binaryCapability + "=" + executable;
            if (SeleniumSettings != null && SeleniumSettings.MaxInstances > 0)
                capabilities += ",maxInstances=" + SeleniumSettings.MaxInstances;

            // A node of a hub on this machine is reached on the same loopback name.
            string hubHost = HubUrl.Substring(0, HubUrl.LastIndexOf(':'));
            string arguments = (driverProperty != null && !string.IsNullOrEmpty(driver) ? "-D" + driverProperty + "=\"" + driver + "\" " : "")
                + "-jar \"" + Path.Combine(SeleniumFolder, SeleniumServerJar) + "\" -role node -hub http://" + HubUrl + "/grid/register -port " + TCPPortHelper.FreeTcpPort()
                + (hubHost == "localhost" || hubHost.StartsWith("127.") ? " -host " + hubHost : "")
                + (SeleniumSettings != null && SeleniumSettings.MaxSessionsValue > 0 ? " -maxSession " + SeleniumSettings.MaxSessionsValue : "")
                + " -browser \"" + capabilities + "\"";

            var registered = new ManualResetEvent(false);
            var process = new Process()
            {
                StartInfo = { FileName = JavaExecutable, Arguments = arguments, UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = SeleniumFolder }
            };
            DataReceivedEventHandler output = (sender, e) =>
            {
                if (e.Data == null)
                    return;
                log?.Debug(Browser.browser + " node: " + e.Data);
                if (e.Data.Contains("The node is registered to the hub"))
                    registered.Set();
            };
            process.OutputDataReceived += output;
            process.ErrorDataReceived += output;

            log?.Info("Starting Selenium node: " + process.StartInfo.FileName + " " + arguments);
            lock (closeLock)
            {
                if (closed)
                    throw new OperationCanceledException("Launch of " + Browser.browser + " canceled");
                process.Start();
                nodeProcess = process;
            }
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // The node repeats its registration until the hub answers.
            for (int i = 0; !registered.WaitOne(500); i++)
            {
                if (closed)
                    throw new OperationCanceledException("Launch of " + Browser.browser + " canceled");
                if (process.HasExited)
                    throw new RalmeNex.API.Exceptions.RalmeNexAPIException("The Selenium node for " + Browser.browser + " ended with exit code " + process.ExitCode);
                if (i == 240)
                    throw new TimeoutException("The hub at " + HubUrl + " did not register the node for " + Browser.browser);
            }
        }

        /// <summary>
        /// Ends the node together with the drivers and browsers of sessions still open on it,
        /// which would outlive it otherwise (found through /proc where there is one).
        /// </summary>
        void StopSeleniumNode()
        {
            try
            {
                if (!nodeProcess.HasExited)
                {
                    var parents = new System.Collections.Generic.Dictionary<int, int>();
                    foreach (string folder in Directory.Exists("/proc") ? Directory.GetDirectories("/proc") : new string[0])
                    {
                        int id;
                        if (!int.TryParse(Path.GetFileName(folder), out id))
                            continue;
                        try
                        {
                            string stat = File.ReadAllText(Path.Combine(folder, "stat"));
                            parents[id] = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
                        }
                        catch (IOException) { }
                    }
                    var tree = new System.Collections.Generic.List<int> { nodeProcess.Id };
                    for (int i = 0; i < tree.Count; i++)
                        tree.AddRange(parents.Where(o => o.Value == tree[i]).Select(o => o.Key));

                    nodeProcess.Kill();
                    nodeProcess.WaitForExit(5000);
                    foreach (int id in tree.Skip(1))
                    {
                        try
                        {
                            Process.GetProcessById(id).Kill();
                        }
                        catch (ArgumentException) { }
                        catch (InvalidOperationException) { }
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                log?.Debug("Stopping the Selenium node of " + Browser?.browser + " failed", e);
            }
        }

        #endregion

        #region Running browser

        public void ChangeResolution(int width, int height, double scalingFactor)
        {
            this.width = width;
            this.height = height;
            this.scalingFactor = scalingFactor;
            WebDriver?.SetWindowSize(width, height);
        }

        /// <summary>
        /// PNG of the page at CSS pixels times the scaling factor (the override when above 0).
        /// Browsers marked for split screenshots are scrolled and stitched to the full page.
        /// </summary>
        public void GetScreenshot(double scalingFactorOverride)
        {
            double scale = scalingFactorOverride > 0 ? scalingFactorOverride : (scalingFactor > 0 ? scalingFactor : 1.0);
            byte[] screenshot = null;
            try
            {
                screenshot = Browser.supportsSplitScreenshots ? TakeStitchedScreenshot(scale) : ScaleScreenshot(WebDriver.GetScreenshot(), scale);
            }
            catch (Exception e)
            {
                log?.Debug("Screenshot of " + Browser.browser + " failed", e);
            }

            OnScreenshotCompleted?.Invoke(this, new ScreenshotCompletedEventArgs() { BrowserID = ID, CallingType = CallingType, Screenshot = screenshot });
        }

        double DevicePixelRatio()
        {
            object ratio = WebDriver.ExecuteScript("return window.devicePixelRatio || 1;");
            double value = Convert.ToDouble(ratio);
            return value > 0 ? value : 1.0;
        }

        byte[] ScaleScreenshot(byte[] png, double scale)
        {
            if (png == null)
                return null;
            double ratio = scale / DevicePixelRatio();
            if (Math.Abs(ratio - 1.0) < 0.001)
                return png;
            using (var source = new Bitmap(new MemoryStream(png)))
            using (var target = new Bitmap(Math.Max(1, (int)Math.Round(source.Width * ratio)), Math.Max(1, (int)Math.Round(source.Height * ratio))))
            {
                using (Graphics graphics = Graphics.FromImage(target))
                {
                    graphics.DrawImage(source, 0, 0, target.Width, target.Height);
                }
                using (var stream = new MemoryStream())
                {
                    target.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
        }

        const int maxPageHeight = 16384;

        byte[] TakeStitchedScreenshot(double scale)
        {
            var page = (System.Collections.Generic.IList<object>)WebDriver.ExecuteScript(
                "var d = document.documentElement, b = document.body || d;" +
                "return [Math.max(d.scrollHeight, b.scrollHeight), window.innerHeight, window.pageYOffset];");
            int pageHeight = Math.Min(Convert.ToInt32(page[0]), maxPageHeight);
            int viewportHeight = Convert.ToInt32(page[1]);
            int startOffset = Convert.ToInt32(page[2]);

            if (viewportHeight <= 0 || pageHeight <= viewportHeight)
                return ScaleScreenshot(WebDriver.GetScreenshot(), scale);

            double ratio = scale / DevicePixelRatio();
            Bitmap result = null;
            try
            {
                for (int y = 0; y < pageHeight; y += viewportHeight)
                {
                    int offset = Convert.ToInt32(WebDriver.ExecuteScript("window.scrollTo(0, arguments[0]); return window.pageYOffset;", y));
                    Thread.Sleep(100);
                    using (var shot = new Bitmap(new MemoryStream(WebDriver.GetScreenshot())))
                    {
                        // Output pixels per CSS pixel of the page; a zoomed-out mobile layout
                        // shows more CSS pixels than the screenshot has.
                        double pageScale = (double)shot.Height / viewportHeight * ratio;
                        if (result == null)
                            result = new Bitmap(Math.Max(1, (int)Math.Round(shot.Width * ratio)), Math.Max(1, (int)Math.Round(pageHeight * pageScale)));
                        using (Graphics graphics = Graphics.FromImage(result))
                        {
                            graphics.DrawImage(shot, 0, (int)Math.Round(offset * pageScale), (int)Math.Round(shot.Width * ratio), (int)Math.Round(shot.Height * ratio));
                        }
                    }
                }
                using (var stream = new MemoryStream())
                {
                    result.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
            finally
            {
                result?.Dispose();
                WebDriver.ExecuteScript("window.scrollTo(0, arguments[0]);", startOffset);
            }
        }

        /// <summary>
        /// Box (document coordinates), visibility and colours of every element below body, keyed
        /// by its tag/nth-child path; iframes, media, canvas and plug-ins are also listed as
        /// dynamic content.
        /// </summary>
        const string layoutScript = @"
var nodes = [], dynamic = [];
var skip = { SCRIPT: 1, STYLE: 1, NOSCRIPT: 1, TEMPLATE: 1, META: 1, LINK: 1, TITLE: 1, BR: 1 };
var dyn = { IFRAME: 1, VIDEO: 1, AUDIO: 1, CANVAS: 1, EMBED: 1, OBJECT: 1 };
function path(e) {
    var parts = [];
    for (; e && e.nodeType === 1 && e !== document.documentElement; e = e.parentNode) {
        var i = 1;
        for (var s = e.previousElementSibling; s; s = s.previousElementSibling) i++;
        parts.unshift(e.tagName.toLowerCase() + ':nth-child(' + i + ')');
    }
    return 'html>' + parts.join('>');
}
var all = document.body ? document.body.getElementsByTagName('*') : [];
for (var k = 0; k < all.length; k++) {
    var e = all[k];
    if (skip[e.tagName.toUpperCase()]) continue;
    var r = e.getBoundingClientRect(), st = window.getComputedStyle(e);
    var n = { w: Math.round(r.width), h: Math.round(r.height), x: Math.round(r.left + window.pageXOffset), y: Math.round(r.top + window.pageYOffset), p: path(e),
        visible: st.display !== 'none' && st.visibility !== 'hidden' && st.opacity !== '0' && r.width > 0 && r.height > 0,
        color: st.color, background: st.backgroundColor };
    nodes.push(n);
    if (dyn[e.tagName.toUpperCase()]) dynamic.push({ p: n.p, x: n.x, y: n.y, w: n.w, h: n.h });
}
return JSON.stringify({ nodes_table: nodes, dynamic_content_table: dynamic });";

        public LayoutData GetLayoutData()
        {
            try
            {
                return JsonConvert.DeserializeObject<LayoutData>((string)WebDriver.ExecuteScript(layoutScript));
            }
            catch (Exception e)
            {
                log?.Debug("Layout data of " + Browser.browser + " failed", e);
                RaiseStatus(BrowserStatus.Error, ErrorCode.LAYOUT_NOT_POSSIBLE, e.Message);
                return new LayoutData() { nodes_table = new System.Collections.Generic.List<NodesTable>(), dynamic_content_table = new System.Collections.Generic.List<object>() };
            }
        }

        void QuitDriver()
        {
            try
            {
                WebDriver.Quit();
            }
            catch (Exception e)
            {
                log?.Debug("Quit of " + Browser?.browser + " failed", e);
            }
            // Ends the driver service should Quit have left it behind.
            WebDriver.CloseProcess();
        }

        /// <summary>
        /// Stops a running download, quits the browser and its driver; Closing and Closed are
        /// raised once.
        /// </summary>
        public void Close()
        {
            lock (closeLock)
            {
                if (closed)
                    return;
                closed = true;
            }

            RaiseStatus(BrowserStatus.Closing);
            isRunning = false;
            if (WebDriver != null)
                QuitDriver();
            if (nodeProcess != null)
                StopSeleniumNode();
            RaiseStatus(BrowserStatus.Closed);
        }

        #endregion
    }
}
