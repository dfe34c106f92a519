/*
 * Starts Selenium browser sessions for several browsers and drives them through one wrapper type.
 * DriverFactory picks a browser-specific start method from a driver name string. That method
 * builds the options, the proxy (a fixed address or a PAC script URL) and the driver service, then
 * hands the driver to RalmeNexWebDriver, which wraps it in an EventFiringWebDriver. Every
 * RalmeNexWebDriver operation acts on that one wrapped driver: navigation, window geometry,
 * screenshots, waits, alerts, element lookup across windows and a frame, pointer actions,
 * dropdowns, media control through JavaScript, and browser logs. Element lookup switches the
 * driver's current window and frame, so later calls run in whatever context the last lookup left
 * behind.
 */
using OpenQA.Selenium;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using OpenQA.Selenium.Support.Events;
using OpenQA.Selenium.Remote;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.Safari;
using OpenQA.Selenium.Edge;
using OpenQA.Selenium.IE;
using OpenQA.Selenium.Chromium;
using RalmeNex.Models;
using RalmeNex.Shared.Helper;
using RalmeNex.UI;

namespace RalmeNex.Selenium.General
{
    /// <summary>
    /// Names the media operations PerformMediaAction can run; each value maps to one JavaScript
    /// statement on the element.
    /// </summary>
    public enum MediaAction
    {
        Play,
        Pause,
        VolumeChange,
        RateChange,
        Seeked
    }

    /// <summary>
    /// Browser operations the rest of the program calls; RalmeNexWebDriver implements them over a
    /// single Selenium session.
    /// </summary>
    public interface IRalmeNexWebDriver
    {
        void Close();
        void Quit();
        void SetWindowSize(int width, int height);
        void GetWindowSize(out int width, out int height);
        void SetWindowPosition(int left, int top);
        void Navigate(string url);
        IReadOnlyCollection<string> WindowHandles { get; }
        object ExecuteScript(String js, params object[] args);
        Byte[] GetScreenshot();
        void CloseProcess();
        IWebDriver WebDriver { get; }

        void WaitForPageToLoad(TimeSpan? timeSpan = null);
        void SwitchToAlert(bool acceptAlert);
        void SaveScreenShot(string path);
        IWebElement FindElement(int windowId, int frameId, string selectorType, string selectorText);
        void MouseOut();
        void MouseOver(IWebElement element);
        void MouseUp(IWebElement element);
        void MouseDown(IWebElement element);
        void SelectFromDropDownByIndex(IWebElement element, int index);
        void SetAttribute(IWebElement element, string attribute, string value);
        void PerformMediaAction(IWebElement element, MediaAction mediaAction, double arg = 0);
        IReadOnlyCollection<LogEntry> GetLogEntries();
    }

    /// <summary>
    /// Holds one Selenium session and turns each operation into driver calls, Actions chains or
    /// injected JavaScript.
    /// </summary>
    public class RalmeNexWebDriver : IRalmeNexWebDriver
    {
        /// <summary>
        /// The EventFiringWebDriver created in the constructor, not the raw driver passed in; the
        /// WebDriver property returns this wrapper.
        /// </summary>
        internal IWebDriver webDriver;
        /// <summary>
        /// Id of the driver service process, or 0 when the one-argument constructor is used; only
        /// CloseProcess reads it.
        /// </summary>
        internal int processId;
        internal int currentFrameId = -1;

        /// <summary>
        /// For sessions whose driver service process id is not known, such as the IE, Safari,
        /// Firefox and remote drivers.
        /// </summary>
        public RalmeNexWebDriver(IWebDriver driver)  : this(driver, 0)
        {

        }
        public RalmeNexWebDriver(IWebDriver driver, int processId)
        {
            // The casts to IJavaScriptExecutor and ITakesScreenshot in the methods below are made
            // on this wrapper.
            webDriver = new EventFiringWebDriver(driver);
            this.processId = processId;
        }

        public IReadOnlyCollection<string> WindowHandles => webDriver.WindowHandles;
        public IWebDriver WebDriver => webDriver;

        public void Close()
        {
            webDriver.Close();
        }

        public void Navigate(string url)
        {
            webDriver.Navigate().GoToUrl(url);
        }

        public void Quit()
        {
            webDriver.Quit();
        }

        public void SetWindowSize(int width, int height)
        {
            webDriver.Manage().Window.Size = new Size(width, height);
        }

        /// <summary>
        /// args reach the page as arguments[0], arguments[1] and so on, in the order given.
        /// </summary>
        public object ExecuteScript(string js, params object[] args)
        {
            var executor = (IJavaScriptExecutor)webDriver;
            return executor.ExecuteScript(js, args);
        }

        /// <summary>
        /// Returns the PNG bytes, or null on any exception, so callers must check for null before
        /// using the result.
        /// </summary>
        public byte[] GetScreenshot()
        {
            try
            {
                return ((ITakesScreenshot)webDriver).GetScreenshot().AsByteArray;
            }
            catch (Exception)
            {
                /*
                 * this can happen if your trying to take the screenshot of a page
                 * which doesnt allow its screen to be captured, or if its being covered
                 * 
                 * ( via another modal or window ).
                 */

                // we can still continue now that the error occurred.
                return null;
            }
        }

        /// <summary>
        /// Kills the process whose id was stored at construction. Any exception, for example when
        /// that process has already exited, is swallowed.
        /// </summary>
        public void CloseProcess()
        {
            try
            {
                System.Diagnostics.Process.GetProcessById(this.processId).Kill();
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        /// <summary>
        /// Only NotImplementedException is swallowed, so a driver that cannot move windows is
        /// tolerated; other driver errors still propagate.
        /// </summary>
        public void SetWindowPosition(int left, int top)
        {
            try
            {
                webDriver.Manage().Window.Position = new Point(left, top);
            }
            catch (System.NotImplementedException)
            {
                // do nothing
            }
        }

        public void GetWindowSize(out int width, out int height)
        {
            Size windowSize = webDriver.Manage().Window.Size;

            width = windowSize.Width;
            height = windowSize.Height;
        }

        /// <summary>
        /// Polls the page through JavaScript until document.readyState is "complete", compared
        /// without case. With no argument the limit is 30 seconds; WebDriverWait.Until throws a
        /// timeout exception once the limit passes.
        /// </summary>
        public void WaitForPageToLoad(TimeSpan? timeSpan = null)
        {
            if (timeSpan == null)
                timeSpan = TimeSpan.FromSeconds(30);

            var wait = new WebDriverWait(webDriver, timeSpan.Value);

            var javascript = webDriver as IJavaScriptExecutor;

            wait.Until(d => javascript.ExecuteScript("if (document.readyState) return document.readyState;").ToString().ToLower() == "complete");
        }

        /// <summary>
        /// Waits up to 5 seconds for an alert, then accepts it when acceptAlert is true and
        /// dismisses it otherwise. If no alert shows up in time, Until throws and neither branch
        /// runs.
        /// </summary>
        public void SwitchToAlert(bool acceptAlert)
        {
            var wait = new WebDriverWait(webDriver, TimeSpan.FromSeconds(5));
            wait.IgnoreExceptionTypes(typeof(NoAlertPresentException));
            wait.Until(ExpectedConditions.AlertIsPresent());
            
            var alert = webDriver.SwitchTo().Alert();

            if (acceptAlert)
                alert.Accept();
            else
                alert.Dismiss();
        }

        /// <summary>
        /// path is a folder: the file is named from DateTime.Now.Ticks plus ".png" and written
        /// there as PNG. Unlike GetScreenshot, a capture failure here is not caught.
        /// </summary>
        public void SaveScreenShot(string path)
        {
            Bitmap bitmap;
            using (var stream = new MemoryStream(((ITakesScreenshot)webDriver).GetScreenshot().AsByteArray))
            {
                // The image is copied into a new Bitmap inside the using block, so the bitmap can
                // still be used after the stream is disposed.
                bitmap = new Bitmap(Image.FromStream(stream));
            }

            bitmap?.Save(Path.Combine(path, DateTime.Now.Ticks + ".png"), ImageFormat.Png);
        }

        /// <summary>
        /// Looks for a visible element in the current window, after first switching to the frame
        /// with index frameId when frameId is 0 or more. It returns null when the lookup throws,
        /// including when the 10 second wait runs out, which is how FindElement knows to try the
        /// next window.
        /// </summary>
        private IWebElement FindElementInWindow(int frameId, string selectorType, string selectorText)
        {
            IWebElement element = null;
            try
            {
                if (frameId > -1)
                    webDriver.SwitchTo().Frame(frameId);
                var wait = new WebDriverWait(webDriver, TimeSpan.FromSeconds(10));

                // Maps the selector type string to a Selenium locator; each branch waits up to 10
                // seconds for the element to be present and visible.
                switch (selectorType)
                {
                    case "css":
                        element = wait.Until(ExpectedConditions.ElementIsVisible(By.CssSelector(selectorText)));
                        break;
                    case "id":
                        element = wait.Until(ExpectedConditions.ElementIsVisible(By.Id(selectorText)));
                        break;
                    case "name":
                        element = wait.Until(ExpectedConditions.ElementIsVisible(By.Name(selectorText)));
                        break;
                    case "class":
                        element = wait.Until(ExpectedConditions.ElementIsVisible(By.ClassName(selectorText)));
                        break;
                    case "link":
                        element = wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText(selectorText)));
                        break;
                    case "tag":
                        element = wait.Until(ExpectedConditions.ElementIsVisible(By.TagName(selectorText)));
                        break;
                    case "xpath":
                        element = wait.Until(ExpectedConditions.ElementIsVisible(By.XPath(selectorText)));
                        break;
                }
            }
            catch (Exception)
            {
                //do nothing
                return null;
            }
            ((IJavaScriptExecutor)webDriver).ExecuteScript("arguments[0].scrollIntoView(true);", element);
            // After scrolling the element to the top of the view, waits half a second before
            // returning it.
            Thread.Sleep(500);
            return element;
        }

        /// <summary>
        /// Visits each window handle in the order WindowHandles returns them and stops at the first
        /// window where FindElementInWindow finds the element. Each window that misses can take up
        /// to 10 seconds, so a match in the third of three windows can take about 20 seconds before
        /// the search there starts.
        /// </summary>
        public IWebElement FindElement(int windowId, int frameId, string selectorType, string selectorText)
        {
            var windowArray = webDriver.WindowHandles;
            IWebElement foundElement = null;
            foreach (string handle in windowArray)
            {
                // The switch stays in effect after return, so the driver is left focused on the
                // window where the element was found.
                webDriver.SwitchTo().Window(handle);
                foundElement = FindElementInWindow(frameId, selectorType, selectorText);
                if (foundElement != null)
                    return foundElement;
            }
            // Reached only when every window returned null; the message carries the selector type
            // and text.
            throw new NoSuchElementException("Element not found: " + selectorType + " " + selectorText);
        }

        public void MouseOut()
        {
            // Moves the pointer to the top-left corner of the viewport, away from the hovered
            // element.
            var move = new Actions(webDriver).MoveToLocation(0, 0);
            move.Build().Perform();
        }

        public void MouseOver(IWebElement element)
        {
            var move = new Actions(webDriver).MoveToElement(element);
            move.Build().Perform();
        }

        /// <summary>
        /// Releases the mouse button over the element; it is paired with MouseDown to finish a
        /// press-and-hold.
        /// </summary>
        public void MouseUp(IWebElement element)
        {
            var move = new Actions(webDriver).Release(element);
            move.Build().Perform();
        }

        /// <summary>
        /// Presses and holds the left button on the element until MouseUp or another action
        /// releases it.
        /// </summary>
        public void MouseDown(IWebElement element)
        {
            var holdClick = new Actions(webDriver).ClickAndHold(element);
            holdClick.Build().Perform();
        }

        /// <summary>
        /// index is zero-based in both branches.
        /// </summary>
        public void SelectFromDropDownByIndex(IWebElement element, int index)
        {
            // GetAttribute gives null when the select has no multiple attribute, so any non-null
            // value marks a multi-select.
            if (element.GetAttribute("multiple") != null)
            {
                // Try to manually click the multi-select dropdowns
                var options = element.FindElements(By.TagName("option"));

                // For a multi-select with option children, the option at that index is clicked
                // directly; an index at or past the option count throws. When no option child is
                // found, it falls back to SelectElement.
                if (options.Count > 0)
                {
                    options[index].Click();
                    return;
                }

                var selector = new SelectElement(element);
                selector.SelectByIndex(index);

            }
            else
            {
                // Single-select lists always go through SelectElement.
                var selector = new SelectElement(element);
                selector.SelectByIndex(index);
            }
            
        }

        /// <summary>
        /// Runs the action as JavaScript on the media element. Play and Pause ignore arg; the other
        /// three assign arg to a media property.
        /// </summary>
        public void PerformMediaAction(IWebElement element, MediaAction mediaAction, double arg = 0)
        {
            // This should suffice for WCAG 2.0 requirements

            var js = (IJavaScriptExecutor) webDriver;

            switch (mediaAction)
            {
                case MediaAction.Play:
                    js.ExecuteScript("arguments[0].play()", element);
                    break;
                case MediaAction.Pause:
                    js.ExecuteScript("arguments[0].pause()", element);
                    break;
                case MediaAction.VolumeChange:
                    // The value is assigned directly to the media property as a number.
                    js.ExecuteScript("arguments[0].volume = arguments[1]", element, arg);
                    break;
                // playbackRate is a multiplier: arg 2 plays twice as fast, 0.5 at half speed.
                case MediaAction.RateChange:
                    js.ExecuteScript("arguments[0].playbackRate = arguments[1]", element, arg);
                    break;
                // currentTime is in seconds: arg 12.5 jumps playback to 12.5 seconds.
                case MediaAction.Seeked:
                    js.ExecuteScript("arguments[0].currentTime = arguments[1]", element, arg);
                    break;
            }
        }

        /// <summary>
        /// Sets the DOM attribute through JavaScript, so it works for attributes that have no
        /// Selenium setter; the value is always passed as a string.
        /// </summary>
        public void SetAttribute(IWebElement element, string attribute, string value)
        {
            var js = (IJavaScriptExecutor) webDriver;
            js.ExecuteScript("arguments[0].setAttribute(arguments[1], arguments[2])", element, attribute, value);
        }

        public IReadOnlyCollection<LogEntry> GetLogEntries()
        {
            IAlert alert = null;
            while (alert != null)
                alert = ExpectedConditions.AlertIsPresent().Invoke(webDriver);

            // Returns the browser console log entries through Selenium's log interface.
            return webDriver.Manage().Logs.GetLog(LogType.Browser);
        }

    }

    /// <summary>
    /// Builds and starts a configured driver for a browser named by a string, wrapped as
    /// IRalmeNexWebDriver.
    /// </summary>
    public static class DriverFactory
    {
        /// <summary>
        /// Sets up Chromium mobile emulation with the given user agent, size and pixel ratio. Only
        /// "ChromeDriver" is supported; any other name returns null.
        /// </summary>
        public static IRalmeNexWebDriver StartMobileWebDriver(string driver, ProxyConfiguration proxy, string binaryExecutable, string driverExecutable, int width, int height, double pixelRatio, string userAgent, bool showUI)
        {
            // Create mobile settings
            var mobileSettings = new ChromiumMobileEmulationDeviceSettings(userAgent);
            mobileSettings.Width = width;
            mobileSettings.Height = height;
            mobileSettings.PixelRatio = pixelRatio;

            // The -1 values for size and position do nothing here: StartChromeDriver skips the
            // window arguments whenever mobile emulation settings are present.
            if (driver == "ChromeDriver")
                return StartChromeDriver(proxy, binaryExecutable, driverExecutable, mobileSettings, "", -1, -1,-1,-1,showUI);
            return null;
        }

        /// <summary>
        /// Dispatches on the driver name. An unknown name returns null straight from the default
        /// branch, without reaching the page load timeout below.
        /// </summary>
        public static IRalmeNexWebDriver StartWebDriver(string driver, ProxyConfiguration proxy, string hubUrl, string binaryExecutable, string driverExecutable, string loadExtension, string initialUrl, int browserVersion, int width, int height, int top, int left, bool showUI)
        {
            IRalmeNexWebDriver ralmeNexDriver = null;

            switch(driver)
            {
                case "ChromeDriver":
                    ralmeNexDriver = StartChromeDriver(proxy, binaryExecutable, driverExecutable, null, loadExtension, width, height, left,top, showUI);
                    break;
                case "FirefoxDriver":
                    ralmeNexDriver = StartFirefoxDriver(proxy, binaryExecutable, driverExecutable);            
                    break;
                case "FirefoxDriverNew":
                    ralmeNexDriver = StartFirefoxDriverNew(proxy, binaryExecutable, driverExecutable, showUI);
                    break;
                case "SafariDriver":
                    ralmeNexDriver = StartSafariDriver(proxy);                    
                    break;
                case "RemoteEdgeWebDriver":
                    ralmeNexDriver = StartRemoteWebDriver(proxy, hubUrl, "edge", initialUrl, browserVersion);
                    break;
                case "RemoteIEWebDriver":
                    ralmeNexDriver = StartRemoteWebDriver(proxy, hubUrl, "ie", initialUrl, browserVersion);
                    break;
                case "InternetExplorerDriver":
                    ralmeNexDriver = StartIELocalDriver(driverExecutable,proxy,initialUrl, browserVersion);
                    break;
                case "EdgeDriver":
                    ralmeNexDriver = StartEdgeDriver(binaryExecutable, driverExecutable, proxy);
                    break;
                default:
                    return null;
            }
            // Each driver created here gets a page load timeout of five minutes.
            ralmeNexDriver.WebDriver.Manage().Timeouts().PageLoad = TimeSpan.FromMinutes(5.0);   
            return ralmeNexDriver;
        }

        /// <summary>
        /// Starts a local Internet Explorer driver through a service built from the directory and
        /// file name of driverExecutable.
        /// </summary>
        static IRalmeNexWebDriver StartIELocalDriver(string driverExecutable, ProxyConfiguration proxy, string initialUrl, int ieVersion)
        {
            var options = new InternetExplorerOptions
            {
                IgnoreZoomLevel = true,
                EnableNativeEvents = true,
                IntroduceInstabilityByIgnoringProtectedModeSettings = true,
                EnsureCleanSession = true,
            };
            if (driverExecutable.StartsWith("IEDriverServer"))
                options.EnsureCleanSession = true;

            if (proxy != null)
            {
                var proxySettings = new OpenQA.Selenium.Proxy();

                // With no PAC script, the same proxy string is used for HTTP, SSL, FTP and SOCKS
                // traffic; with a script, IE is pointed at the PAC URL instead.
                if (String.IsNullOrEmpty(proxy.ProxyScript))
                {
                    // Point IE to default proxy
                    proxySettings.HttpProxy = proxy.GetProxyAsString(false, false);
                    proxySettings.SslProxy = proxy.GetProxyAsString(false, false);
                    proxySettings.IsAutoDetect = false;
                    proxySettings.Kind = ProxyKind.Manual;
                    proxySettings.FtpProxy = proxy.GetProxyAsString(false, false);
                    proxySettings.SocksProxy = proxy.GetProxyAsString(false, false);
                }
                else
                {
                    proxySettings.ProxyAutoConfigUrl = proxy.ProxyScript;
                    proxySettings.Kind = ProxyKind.ProxyAutoConfigure;
                }

                options.Proxy = proxySettings;
                // Applies the proxy to this IE process only, rather than to the system-wide
                // settings.
                options.UsePerProcessProxy = true;
            }

            // Trace-level driver logging is written to the log file set below.
            var service = InternetExplorerDriverService.CreateDefaultService(Path.GetDirectoryName(driverExecutable), Path.GetFileName(driverExecutable));
            service.HideCommandPromptWindow = true;
            service.LoggingLevel = InternetExplorerDriverLogLevel.Trace;
            // The log path sits under the local application data folder, in a subfolder chosen by
            // PlatformHelper.IsMultibrowser, for example ...\RalmeNex\Logfiles\IEDriver.log.
            service.LogFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex") + Path.DirectorySeparatorChar + "Logfiles" + Path.DirectorySeparatorChar + "IEDriver.log";

            return new RalmeNexWebDriver(new InternetExplorerDriver(service, options));
        }

        /// <summary>
        /// Starts a local Safari driver; the proxy, if given, is a fixed HTTP and SSL address or a
        /// PAC script URL.
        /// </summary>
        static IRalmeNexWebDriver StartSafariDriver(ProxyConfiguration proxy)
        {
            var options = new SafariOptions();
            if (proxy != null)
            {
                var proxySettings = new OpenQA.Selenium.Proxy();
                if (String.IsNullOrEmpty(proxy.ProxyScript))
                {
                    proxySettings.HttpProxy = proxy.GetProxyAsString(false, false);
                    proxySettings.SslProxy = proxy.GetProxyAsString(false, false);
                }
                else
                {
                    proxySettings.Kind = ProxyKind.ProxyAutoConfigure;
                    proxySettings.ProxyAutoConfigUrl = proxy.ProxyScript;
                }
                options.Proxy = proxySettings;
            }

            return new RalmeNexWebDriver(new SafariDriver(options));
        }

        static IRalmeNexWebDriver StartRemoteWebDriver(ProxyConfiguration proxy, string hubUrl, string browserCapabilities, string initialUrl, int version)
        {
            IWebDriver webDriver;
            switch(browserCapabilities)
            {
                case "edge":
                    var options = new EdgeOptions();                                   
                    webDriver = new RemoteWebDriver(new Uri("http://" + hubUrl + ":4444/wd/hub"), options);
                    break;
                case "ie":
                // "ie" and any unrecognized capability name both use these Internet Explorer
                // options.
                default:
                var ieOptions = new InternetExplorerOptions
                {
                    EnsureCleanSession = true,
                    IgnoreZoomLevel = true,
                    IntroduceInstabilityByIgnoringProtectedModeSettings = true,
                    InitialBrowserUrl = initialUrl,
                    BrowserVersion = version.ToString(),
                };
                // Asks the remote session to accept certificates it would otherwise reject;
                // version 11, for example, is sent as browser version "11".
                ieOptions.AddAdditionalOption("acceptInsecureCerts", true);

                // http://stackoverflow.com/questions/32682379/c-sharp-selenium-ie-disable-protected-mode
                webDriver = new RemoteWebDriver(new Uri("http://" + hubUrl + ":4444/wd/hub"), ieOptions);
                break;
            }

            return new RalmeNexWebDriver(webDriver);
        }

        /// <summary>
        /// Starts a local Chrome driver. The -1 defaults for size and position mean not set; showUI
        /// false adds headless mode.
        /// </summary>
        static IRalmeNexWebDriver StartChromeDriver(ProxyConfiguration proxy, string browserExecutable, string driverExecutable, ChromiumMobileEmulationDeviceSettings mobileSettings = null, string loadExtension = "", int width = -1, int height = -1, int left = -1, int top = -1, bool showUI = true)
        {
            var options = new ChromeOptions();
            options.AddArgument("--ignore-certificate-errors");
            options.AddArgument("--hide-scrollbars");
            options.AddArgument("--disable-infobars");
            // Chromium does not start as root with its sandbox on.
            if (Environment.UserName == "root")
                options.AddArgument("--no-sandbox");


            // In headless mode, Chrome renders as windowless.
            if (showUI == false)
                options.AddArgument("--headless");

            // Window arguments are added only without mobile emulation. Size needs both values
            // above 0 and position needs both at 0 or more, so left 0 and top 0 give
            // "--window-position=0,0", while width -1 leaves out the size argument.
            if (mobileSettings == null)
            {
                if (width > 0 && height > 0)
                    options.AddArgument("--window-size=" + width + "," + height);
                if (top >= 0 && left >= 0)
                    options.AddArgument("--window-position=" + left + "," + top);
            }

            if (!String.IsNullOrEmpty(loadExtension))
            {
                string loadExtensionPath = string.Empty;

                // A relative extension path is resolved against the executable's folder on Windows
                // and against the current directory on Mac and Linux; for any other platform value
                // the path stays empty.
                switch (PlatformHelper.RunningPlatform())
                {
                    case Shared.Enums.Platform.Windows:
                        loadExtensionPath = Path.Combine(Path.GetDirectoryName(ApplicationWrapper.ExecutablePath()), loadExtension);
                        break;
                    case Shared.Enums.Platform.Mac:
                        loadExtensionPath = Path.Combine(Directory.GetCurrentDirectory(), loadExtension);
                        break;
                    case Shared.Enums.Platform.Linux:
                        loadExtensionPath = Path.Combine(Directory.GetCurrentDirectory(), loadExtension);
                        break;
                }
                options.AddArgument("--load-extension=" + loadExtensionPath);
            }

            if (proxy != null)
            {
                var proxySettings = new OpenQA.Selenium.Proxy();
                if (String.IsNullOrEmpty(proxy.ProxyScript))
                {
                    // Point Chrome to default proxy
                    proxySettings.HttpProxy = proxy.GetProxyAsString(false, false);
                    proxySettings.SslProxy = proxy.GetProxyAsString(false, false);
                    // Chromium sends loopback addresses past any proxy; a proxy on this machine reaches them, so they go through it too.
                    if (proxy.Address == "localhost" || (System.Net.IPAddress.TryParse(proxy.Address, out System.Net.IPAddress address) && System.Net.IPAddress.IsLoopback(address)))
                        proxySettings.AddBypassAddress("<-loopback>");
                }
                else
                {
                    // Use custom proxy
                    proxySettings.Kind = ProxyKind.ProxyAutoConfigure;
                    proxySettings.ProxyAutoConfigUrl = proxy.ProxyScript;
                }


                options.Proxy = proxySettings;
            }

            // The emulation settings from StartMobileWebDriver are applied here.
            if (mobileSettings != null)
                options.EnableMobileEmulation(mobileSettings);

            options.BinaryLocation = browserExecutable;

            // The service uses the default driver file name in the folder taken from
            // driverExecutable.
            var chromeDriverService = ChromeDriverService.CreateDefaultService(Path.GetDirectoryName(driverExecutable));
            chromeDriverService.HideCommandPromptWindow = true;
            var driver = new ChromeDriver(chromeDriverService, options);
            // Read after the ChromeDriver constructor, which starts the service; this id is what
            // CloseProcess later kills.
            var processId = chromeDriverService.ProcessId;

            return new RalmeNexWebDriver(driver, processId);
        }

        /// <summary>
        /// Starts a local Edge driver with certificate errors ignored, a fixed proxy address or PAC
        /// script, and the given browser binary.
        /// </summary>
        static IRalmeNexWebDriver StartEdgeDriver(string browserExecutable, string driverExecutable, ProxyConfiguration proxy)
        {
            var options = new EdgeOptions();
            options.AddArgument("--ignore-certificate-errors");
            if (proxy != null)
            {
                var proxySettings = new OpenQA.Selenium.Proxy();
                if (String.IsNullOrEmpty(proxy.ProxyScript))
                {
                    // Point EdgeDriver to default proxy
                    proxySettings.HttpProxy = proxy.GetProxyAsString(false, false);
                    proxySettings.SslProxy = proxy.GetProxyAsString(false, false);
                }
                else
                {
                    // Use custom proxy
                    proxySettings.Kind = ProxyKind.ProxyAutoConfigure;
                    proxySettings.ProxyAutoConfigUrl = proxy.ProxyScript;
                }

                options.Proxy = proxySettings;
            }

            options.BinaryLocation = browserExecutable;

            // Unlike Chrome, both the folder and the file name of driverExecutable are passed to
            // the service.
            var edgeDriverService = EdgeDriverService.CreateDefaultService(Path.GetDirectoryName(driverExecutable), Path.GetFileName(driverExecutable));
            edgeDriverService.HideCommandPromptWindow = true;
            
            var driver = new EdgeDriver(edgeDriverService, options);

            // Read after the EdgeDriver constructor has started the service, for use by
            // CloseProcess.
            var processId = edgeDriverService.ProcessId;

            return new RalmeNexWebDriver(driver, processId);
        }

        /// <summary>
        /// Starts Firefox with a profile that accepts untrusted certificates and a proxy set
        /// through the options; commands time out after two minutes.
        /// </summary>
        static IRalmeNexWebDriver StartFirefoxDriver(ProxyConfiguration proxy, string browserExecutable, string driverExecutable)
        {
            var profile = new FirefoxProfile();
            profile.SetPreference("AcceptUntrustedCertificates", true);
            profile.SetPreference("AssumeUntrustedCertificateIssuer", true);

            var firefoxOptions = new FirefoxOptions();
            firefoxOptions.BrowserExecutableLocation = browserExecutable;
            firefoxOptions.Profile = profile;

            if (proxy != null)
            {
                var proxySettings = new OpenQA.Selenium.Proxy();
                if (String.IsNullOrEmpty(proxy.ProxyScript))
                {
                    proxySettings.HttpProxy = proxy.GetProxyAsString(false, false);
                    proxySettings.SslProxy = proxy.GetProxyAsString(false, false);
                }
                else
                {
                    proxySettings.ProxyAutoConfigUrl = proxy.ProxyScript;
                    proxySettings.Kind = ProxyKind.ProxyAutoConfigure;
                }
                firefoxOptions.Proxy = proxySettings;
            }
            
            var firefoxService = FirefoxDriverService.CreateDefaultService(Path.GetDirectoryName(driverExecutable));
            // The session is wrapped without a process id, so CloseProcess has nothing real to
            // kill for it.
            return new RalmeNexWebDriver(new FirefoxDriver(firefoxService, firefoxOptions, TimeSpan.FromMinutes(2.0)));
        }

        /// <summary>
        /// Starts Firefox with the proxy written into profile preferences rather than the options,
        /// plus acceptInsecureCerts and optional headless mode.
        /// </summary>
        static IRalmeNexWebDriver StartFirefoxDriverNew(ProxyConfiguration proxy, string browserExecutable, string driverExecutable, bool showUI)
        {
            var profile = new FirefoxProfile();
            profile.SetPreference("AcceptUntrustedCertificates", true);
            profile.SetPreference("AssumeUntrustedCertificateIssuer", true);

            var firefoxOptions = new FirefoxOptions();
            firefoxOptions.BrowserExecutableLocation = browserExecutable;
            firefoxOptions.Profile = profile;
            // Requests acceptance of insecure certificates as a session capability, in addition to
            // the profile preferences above.
            firefoxOptions.AddAdditionalOption("acceptInsecureCerts", true);
            if (showUI == false)
                firefoxOptions.AddArgument("--headless");

            if (proxy != null)
            {
                var proxySettings = new OpenQA.Selenium.Proxy();
                if (String.IsNullOrEmpty(proxy.ProxyScript))
                {
                    proxySettings.HttpProxy = proxy.GetProxyAsString(false, false);
                    proxySettings.SslProxy = proxy.GetProxyAsString(false, false);

                    var httpProxy = proxySettings.HttpProxy.Split(':');
                    // Edit the Mozilla profile directly
                    profile.SetPreference("network.proxy.type", 1);
                    // network.proxy.type 1 selects manual proxy settings, so the host and port
                    // preferences here take effect.
                    profile.SetPreference("network.proxy.http", httpProxy[0]);
                    profile.SetPreference("network.proxy.http_port", Convert.ToInt32(httpProxy[1]));
                    var sslProxy = proxySettings.SslProxy.Split(':');
                    profile.SetPreference("network.proxy.ssl", sslProxy[0]);
                    profile.SetPreference("network.proxy.ssl_port", Convert.ToInt32(sslProxy[1]));


                }
                else
                {

                    // Using Proxy from options fails, so we edit the Mozilla profile directly
                    profile.SetPreference("network.proxy.type", 2);
                    // Type 2 tells Firefox to load its proxy rules from this PAC URL.
                    profile.SetPreference("network.proxy.autoconfig_url", proxy.ProxyScript);                    
                }
            }

            var firefoxService = FirefoxDriverService.CreateDefaultService(Path.GetDirectoryName(driverExecutable));
            firefoxService.HideCommandPromptWindow = true;
            // Hides the driver's console window, which StartFirefoxDriver does not do; commands
            // time out after two minutes.
            return new RalmeNexWebDriver(new FirefoxDriver(firefoxService, firefoxOptions, TimeSpan.FromMinutes(2.0)));
        }
    }
}
