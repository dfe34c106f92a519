using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using Titanium.Web.Proxy;
using Titanium.Web.Proxy.Models;
using log4net;
using System;
using System.Net;

namespace RalmeNex.Services
{
    /// <summary>
    /// Local HTTP proxy (CONNECT tunnels for HTTPS) the compare browsers go through. It forwards
    /// through the manually configured proxy when there is one and stops when the program closes.
    /// </summary>
    public class InternalProxyService
    {
        private static ILog log = LogManager.GetLogger(typeof(InternalProxyService));
        private readonly object startLock = new object();
        private ProxyServer proxyServer;

        /// <summary>
        /// Port the proxy listens on, on every interface, so browsers in the VM reach it too.
        /// </summary>
        public static int VMProxyPort { get; private set; }

        public event EventHandler OnProxyStarted;

        public InternalProxyService()
        {
            Bus<RequestProgramClose>.Instance.MessageRecieved += RequestProgramClose;
        }

        /// <summary>
        /// Starts the proxy on a free port unless it runs already, then raises OnProxyStarted.
        /// </summary>
        public void Start()
        {
            lock (startLock)
            {
                if (proxyServer == null)
                {
                    var server = new ProxyServer();
                    var configuration = ProxyHelper.GetCurrentProxyConfiguration();
                    if (configuration != null && !string.IsNullOrEmpty(configuration.Address))
                    {
                        var upstream = new ExternalProxy() { HostName = configuration.Address, Port = configuration.Port > 0 ? configuration.Port : 80, UserName = configuration.Username, Password = configuration.Password };
                        server.UpStreamHttpProxy = upstream;
                        server.UpStreamHttpsProxy = upstream;
                    }

                    var endPoint = new ExplicitProxyEndPoint(IPAddress.Any, 0, false);
                    server.AddEndPoint(endPoint);
                    server.Start();
                    VMProxyPort = endPoint.Port;
                    proxyServer = server;
                    log.Info("Internal proxy listening on port " + VMProxyPort);
                }
            }

            OnProxyStarted?.Invoke(this, EventArgs.Empty);
        }

        private void RequestProgramClose(object sender, BusEventArgs<RequestProgramClose> e)
        {
            lock (startLock)
            {
                if (proxyServer != null)
                {
                    proxyServer.Stop();
                    proxyServer = null;
                }
            }
        }
    }
}
