/*
 * Binds a listener to loopback port 0 so the OS assigns an unused port, reads that port, and stops
 * the listener. The port is free only at the moment of the check, so another process may take it
 * before the caller binds it.
 */
using System.Net;
using System.Net.Sockets;

namespace RalmeNex.Shared.Helper
{
    public static class TCPPortHelper
    {
        public static int FreeTcpPort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
