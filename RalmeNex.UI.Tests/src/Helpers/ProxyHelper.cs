using System.Net;
using System.Threading;
using Titanium.Web.Proxy;
using Titanium.Web.Proxy.Models;

namespace RalmeNex.UI.Tests.Helpers
{
    public static class ProxyHelper
    {
        static Thread proxyThread;
        static ProxyServer proxyServer;

        /// <summary>
        /// Runs the proxy on its own thread, which sleeps in a loop until StopProxy stops and
        /// disposes the server. Calling this twice replaces the stored thread, and the first one can then no
        /// longer be stopped through StopProxy.
        /// </summary>
        public static void StartProxy(int port)
        {
            proxyThread = new Thread(() =>
            {
                proxyServer = new ProxyServer(true, false, false);
                // Listens on all interfaces at the given port.
                var explicitEndPoint = new ExplicitProxyEndPoint(IPAddress.Any, port, true);

                proxyServer.AddEndPoint(explicitEndPoint);
                proxyServer.Start();

                while (true)
                    Thread.Sleep(1000);
            });
            // A background thread does not keep the test process alive after the tests finish.
            proxyThread.IsBackground = true;
            proxyThread.Start();
        }

        public static void StopProxy()
        {
            // Throws a NullReferenceException if StartProxy was never called.
            proxyServer?.Stop();
            proxyServer?.Dispose();
            proxyThread.Abort();
        }
    }
}
