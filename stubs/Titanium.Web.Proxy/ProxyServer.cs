// Stand-in for Titanium.Web.Proxy's ProxyServer and end points (not served on NuGet): an HTTP proxy that
// forwards plain HTTP requests (adding the Via header a proxy sends, RFC 9110 7.6.3) and tunnels CONNECT requests to the target, or through an upstream proxy when
// one is set. HTTPS is tunnelled as is, not decrypted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Titanium.Web.Proxy.Models;
using Titanium.Web.Proxy.Network;

namespace Titanium.Web.Proxy.Models
{
    public abstract class ProxyEndPoint
    {
        protected ProxyEndPoint(IPAddress ipAddress, int port, bool decryptSsl)
        {
            IpAddress = ipAddress;
            Port = port;
        }

        public IPAddress IpAddress { get; }

        /// <summary>The listening port; a requested port 0 is replaced by the one the system chose at Start.</summary>
        public int Port { get; internal set; }

        internal TcpListener Listener;
    }

    public class ExplicitProxyEndPoint : ProxyEndPoint
    {
        public ExplicitProxyEndPoint(IPAddress ipAddress, int port, bool decryptSsl = true) : base(ipAddress, port, decryptSsl)
        {
        }
    }

    public class ExternalProxy
    {
        public string HostName { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}

namespace Titanium.Web.Proxy
{
    public class ProxyServer : IDisposable
    {
        private readonly List<ProxyEndPoint> endPoints = new List<ProxyEndPoint>();
        private readonly HashSet<TcpClient> connections = new HashSet<TcpClient>();

        public ProxyServer(bool userTrustRootCertificate = true, bool machineTrustRootCertificate = false, bool trustRootCertificateAsAdmin = false)
        {
        }

        public CertificateManager CertificateManager { get; } = new CertificateManager();

        public bool ProxyRunning { get; private set; }

        /// <summary>Upstream proxy for plain HTTP requests; null sends them straight to the target.</summary>
        public ExternalProxy UpStreamHttpProxy { get; set; }

        /// <summary>Upstream proxy for CONNECT tunnels; null connects straight to the target.</summary>
        public ExternalProxy UpStreamHttpsProxy { get; set; }

        public void AddEndPoint(ProxyEndPoint endPoint)
        {
            endPoints.Add(endPoint);
            if (ProxyRunning)
                Listen(endPoint);
        }

        public void Start()
        {
            if (ProxyRunning)
                throw new Exception("Proxy is already running.");
            ProxyRunning = true;
            foreach (var endPoint in endPoints)
                Listen(endPoint);
        }

        public void Stop()
        {
            if (!ProxyRunning)
                return;
            ProxyRunning = false;
            foreach (var endPoint in endPoints)
                endPoint.Listener?.Stop();
            lock (connections)
            {
                foreach (var connection in connections)
                    connection.Close();
                connections.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Listen(ProxyEndPoint endPoint)
        {
            endPoint.Listener = new TcpListener(endPoint.IpAddress, endPoint.Port);
            endPoint.Listener.Start();
            endPoint.Port = ((IPEndPoint)endPoint.Listener.LocalEndpoint).Port;
            var listener = endPoint.Listener;
            Task.Run(async () =>
            {
                while (ProxyRunning)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync().ConfigureAwait(false); }
                    catch (Exception) { if (!ProxyRunning) return; continue; }
                    Task.Run(() => HandleClient(client));
                }
            });
        }

        private async Task HandleClient(TcpClient client)
        {
            TcpClient server = null;
            Track(client, true);
            try
            {
                var clientStream = client.GetStream();
                List<string> head = await ReadHead(clientStream).ConfigureAwait(false);
                if (head == null || head.Count == 0)
                    return;
                string[] requestLine = head[0].Split(' ');
                if (requestLine.Length < 3)
                    return;
                string method = requestLine[0], target = requestLine[1], version = requestLine[2];

                if (method.Equals("CONNECT", StringComparison.OrdinalIgnoreCase))
                {
                    // target is host:port
                    var upstream = UpStreamHttpsProxy;
                    int colon = target.LastIndexOf(':');
                    server = Track(new TcpClient(), true);
                    if (upstream == null)
                        await server.ConnectAsync(target.Substring(0, colon).Trim('[', ']'), int.Parse(target.Substring(colon + 1))).ConfigureAwait(false);
                    else
                    {
                        await server.ConnectAsync(upstream.HostName, upstream.Port).ConfigureAwait(false);
                        await Send(server.GetStream(), "CONNECT " + target + " " + version + "\r\nHost: " + target + "\r\n" + ProxyAuthorization(upstream) + "\r\n").ConfigureAwait(false);
                        List<string> answer = await ReadHead(server.GetStream()).ConfigureAwait(false);
                        if (answer == null || answer.Count == 0 || answer[0].Split(' ').Length < 2 || answer[0].Split(' ')[1] != "200")
                        {
                            await Send(clientStream, (answer != null && answer.Count > 0 ? answer[0] : "HTTP/1.1 502 Bad Gateway") + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n").ConfigureAwait(false);
                            return;
                        }
                    }
                    await Send(clientStream, version + " 200 Connection established\r\n\r\n").ConfigureAwait(false);
                }
                else
                {
                    Uri uri;
                    if (!Uri.TryCreate(target, UriKind.Absolute, out uri))
                    {
                        await Send(clientStream, "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n").ConfigureAwait(false);
                        return;
                    }
                    var upstream = UpStreamHttpProxy;
                    server = Track(new TcpClient(), true);
                    if (upstream == null)
                        await server.ConnectAsync(uri.DnsSafeHost, uri.Port).ConfigureAwait(false);
                    else
                        await server.ConnectAsync(upstream.HostName, upstream.Port).ConfigureAwait(false);

                    // One request per connection: the target is asked to close after its answer.
                    var request = new StringBuilder();
                    request.Append(method).Append(' ').Append(upstream == null ? uri.PathAndQuery : target).Append(' ').Append(version).Append("\r\n");
                    for (int i = 1; i < head.Count; i++)
                    {
                        string name = head[i].Split(':')[0].Trim();
                        if (!name.Equals("Proxy-Connection", StringComparison.OrdinalIgnoreCase) && !name.Equals("Connection", StringComparison.OrdinalIgnoreCase)
                            && !name.Equals("Keep-Alive", StringComparison.OrdinalIgnoreCase) && !name.Equals("Proxy-Authorization", StringComparison.OrdinalIgnoreCase))
                            request.Append(head[i]).Append("\r\n");
                    }
                    request.Append("Via: ").Append(version.Substring(version.IndexOf('/') + 1)).Append(" Titanium.Web.Proxy\r\n");
                    request.Append("Connection: close\r\n");
                    if (upstream != null)
                        request.Append(ProxyAuthorization(upstream));
                    request.Append("\r\n");
                    await Send(server.GetStream(), request.ToString()).ConfigureAwait(false);
                }

                // Whatever follows (a request body, or the whole tunnelled conversation) is copied both ways.
                var toServer = clientStream.CopyToAsync(server.GetStream());
                var toClient = server.GetStream().CopyToAsync(clientStream);
                await Task.WhenAny(toServer, toClient).ConfigureAwait(false);
            }
            catch (Exception)
            {
                if (server == null || !server.Connected)
                {
                    try { await Send(client.GetStream(), "HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n").ConfigureAwait(false); }
                    catch (Exception) { }
                }
            }
            finally
            {
                if (server != null)
                    Track(server, false).Close();
                Track(client, false).Close();
            }
        }

        private TcpClient Track(TcpClient connection, bool add)
        {
            lock (connections)
            {
                if (add)
                    connections.Add(connection);
                else
                    connections.Remove(connection);
            }
            return connection;
        }

        private static string ProxyAuthorization(ExternalProxy upstream)
        {
            if (string.IsNullOrEmpty(upstream.UserName))
                return string.Empty;
            return "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(upstream.UserName + ":" + upstream.Password)) + "\r\n";
        }

        private static Task Send(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }

        /// <summary>Reads the start line and header lines up to the blank line; null when the connection ends first.</summary>
        private static async Task<List<string>> ReadHead(Stream stream)
        {
            var lines = new List<string>();
            var line = new List<byte>();
            var one = new byte[1];
            while (await stream.ReadAsync(one, 0, 1).ConfigureAwait(false) == 1)
            {
                if (one[0] != '\n')
                {
                    if (one[0] != '\r')
                        line.Add(one[0]);
                    continue;
                }
                if (line.Count == 0)
                    return lines;
                lines.Add(Encoding.ASCII.GetString(line.ToArray()));
                line.Clear();
            }
            return null;
        }
    }
}
