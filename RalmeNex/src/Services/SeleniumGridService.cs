using RalmeNex.API;
using RalmeNex.API.Events;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Shared.Models;
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace RalmeNex.Services
{
    /// <summary>
    /// Runs the Selenium grid the Selenium screen asks for: starts a hub from the Selenium server
    /// in the Selenium folder (or joins the hub named in the settings) and opens every chosen
    /// browser as a node of it. Status and progress go back over the bus.
    /// </summary>
    public class SeleniumGridService
    {
        private static ILog log = LogManager.GetLogger(typeof(SeleniumGridService));
        private readonly BrowserManager browserManager = BrowserManager.GetBrowserManager();
        private readonly object gridLock = new object();
        private Process hubProcess;
        private bool gridRunning;
        private int nodesRequested;
        private int nodesRunning;

        public SeleniumGridService()
        {
            Bus<NewSeleniumGridRequested>.Instance.MessageRecieved += NewSeleniumGridRequested;
            Bus<RequestSeleniumGridClose>.Instance.MessageRecieved += RequestSeleniumGridClose;
            browserManager.OnStatusChanged += BrowserManager_OnStatusChanged;
            browserManager.OnProgressChanged += BrowserManager_OnProgressChanged;
        }

        private void NewSeleniumGridRequested(object sender, BusEventArgs<NewSeleniumGridRequested> e)
        {
            var settings = e.Message.SeleniumSettings;
            var remoteControlUrl = e.Message.RemoteControlUrl;
            lock (gridLock)
            {
                gridRunning = true;
                nodesRequested = settings.Browsers == null ? 0 : settings.Browsers.Count;
                nodesRunning = 0;
            }

            // The hub may take seconds to come up, so the start runs off the calling thread.
            new Thread(() => StartGrid(settings, remoteControlUrl)) { IsBackground = true }.Start();
        }

        private void StartGrid(SeleniumSettings settings, string remoteControlUrl)
        {
            string hubHost;
            int hubPort;
            try
            {
                if (settings.IsHub)
                {
                    hubHost = string.IsNullOrEmpty(settings.HostValue) ? "localhost" : settings.HostValue;
                    hubPort = settings.PortValue;
                    StartHub(settings, hubHost, hubPort);
                }
                else
                {
                    var hub = new Uri(settings.ConnectToHubAt.Contains("://") ? settings.ConnectToHubAt : "http://" + settings.ConnectToHubAt);
                    hubHost = hub.Host;
                    hubPort = hub.IsDefaultPort ? 4444 : hub.Port;
                }

                if (nodesRequested == 0 && gridRunning)
                    GridAvailable();

                browserManager.SeleniumSettings = settings;

                foreach (var browser in settings.Browsers ?? Enumerable.Empty<string>())
                    if (gridRunning)
                        browserManager.OpenSeleniumBrowser(GetType().Name, browser, ProxyHelper.GetCurrentProxyConfiguration(), hubHost, hubPort, remoteControlUrl);
            }
            catch (Exception ex)
            {
                log.Error("Selenium grid could not be started", ex);
                // A hub that ended because the grid was closed meanwhile is no error.
                if (!gridRunning)
                    return;
                StopGrid();
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorTitle = Texte.Information, ErrorText = ex.Message });
            }
        }

        private void StartHub(SeleniumSettings settings, string host, int port)
        {
            var seleniumFolder = BrowserInstance.SeleniumFolder;
            var jar = Path.Combine(seleniumFolder, BrowserInstance.SeleniumServerJar);
            var java = BrowserInstance.JavaExecutable;

            var arguments = "-jar \"" + jar + "\" -role hub -host " + host + " -port " + port
                + " -browserTimeout " + settings.BrowserTimeoutValue + " -timeout " + settings.SessionTimeoutValue
                + " -cleanUpCycle " + settings.CleanUPCycleValue + " -newSessionWaitTimeout " + settings.NewSessionTimeoutValue;
            if (!string.IsNullOrEmpty(settings.LogValue))
                arguments += " -log \"" + settings.LogValue + "\"";

            log.Info("Starting Selenium hub: " + java + " " + arguments);
            var process = new Process()
            {
                StartInfo = { FileName = java, Arguments = arguments, UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = seleniumFolder }
            };
            // A close requested meanwhile leaves nothing to start.
            lock (gridLock)
            {
                if (!gridRunning)
                    return;
                process.Start();
                hubProcess = process;
            }

            // The hub answers its status page once it accepts nodes.
            var status = "http://" + host + ":" + port + "/wd/hub/status";
            for (int i = 0; i < 120; i++)
            {
                if (process.HasExited)
                    throw new InvalidOperationException("The Selenium hub ended with exit code " + process.ExitCode);
                try
                {
                    var request = WebRequest.Create(status);
                    request.Proxy = null;
                    request.Timeout = 1000;
                    using (request.GetResponse())
                        return;
                }
                catch (WebException)
                {
                    Thread.Sleep(500);
                }
            }
            throw new TimeoutException("The Selenium hub did not answer at " + status);
        }

        private void GridAvailable()
        {
            Bus<SeleniumGridStatusChanged>.Instance.SendMessage(this, new SeleniumGridStatusChanged() { Status = Texte.Running_Browsers, CanClose = true, IsRunning = true });
            Bus<NewSeleniumGridAvailable>.Instance.SendMessage(this, new NewSeleniumGridAvailable());
        }

        private void BrowserManager_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            // Nodes that end with a closed grid are not reported.
            if (!GetType().Name.Equals(e.CallingType) || !gridRunning)
                return;

            switch (e.Status)
            {
                case BrowserStatus.PreparingDownload:
                case BrowserStatus.Downloading:
                    SendStatus(Texte.Downloading);
                    break;
                case BrowserStatus.Extracting:
                    SendStatus(Texte.Extracting);
                    break;
                case BrowserStatus.Launching:
                    SendStatus(Texte.Launching);
                    break;
                case BrowserStatus.Running:
                    bool allRunning;
                    lock (gridLock)
                        allRunning = ++nodesRunning == nodesRequested;
                    if (allRunning)
                        GridAvailable();
                    break;
                case BrowserStatus.Error:
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorTitle = Texte.Information, ErrorText = BrowserStatusErrorHelper.GetStatusText(e.Error, e.ErrorMessage) });
                    break;
            }
        }

        private void SendStatus(string status)
        {
            Bus<SeleniumGridStatusChanged>.Instance.SendMessage(this, new SeleniumGridStatusChanged() { Status = status, CanClose = true, IsRunning = true });
        }

        private void BrowserManager_OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (!GetType().Name.Equals(e.CallingType))
                return;

            Bus<SeleniumGridProgressChanged>.Instance.SendMessage(this, new SeleniumGridProgressChanged() { Percent = e.Percent, CurrentMB = e.CurrentMB, TotalMB = e.TotalMB });
        }

        private void RequestSeleniumGridClose(object sender, BusEventArgs<RequestSeleniumGridClose> e)
        {
            if (gridRunning)
                StopGrid();
        }

        private void StopGrid()
        {
            // Cleared first, so the start thread opens no further node.
            lock (gridLock)
                gridRunning = false;
            browserManager.CloseMyBrowsers(GetType().Name);
            lock (gridLock)
            {
                if (hubProcess != null && !hubProcess.HasExited)
                    hubProcess.Kill();
                hubProcess = null;
            }
            log.Info("Selenium grid stopped");
            Bus<SeleniumGridStatusChanged>.Instance.SendMessage(this, new SeleniumGridStatusChanged() { Status = string.Empty, CanClose = false, IsRunning = false });
        }
    }
}
