// Stand-in for vtortola.WebSockets (not served on NuGet; Mono's HttpListener has no WebSockets): an RFC 6455
// server on a TcpListener with the opening handshake, text/binary messages (masked, fragmented, extended
// lengths), ping/pong and the closing handshake, as RalmeNex's test recorder calls it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace vtortola.WebSockets
{
    public class WebSocketListenerOptions
    {
        /// <summary>Kept only: the caller sets an infinite timeout, so no pings are sent.</summary>
        public TimeSpan PingTimeout { get; set; } = TimeSpan.FromSeconds(5);
    }

    public abstract class WebSocketFactory
    {
        public abstract short Version { get; }
    }

    public class WebSocketFactoryRfc6455 : WebSocketFactory
    {
        public override short Version { get { return 13; } }
    }

    public class WebSocketFactoryCollection
    {
        internal readonly List<WebSocketFactory> Factories = new List<WebSocketFactory>();

        public void RegisterStandard(WebSocketFactory factory)
        {
            Factories.Add(factory);
        }
    }

    public class WebSocketListener
    {
        private const string Rfc6455Guid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private readonly TcpListener listener;
        private readonly ConcurrentQueue<WebSocket> accepted = new ConcurrentQueue<WebSocket>();
        private readonly SemaphoreSlim acceptedCount = new SemaphoreSlim(0);

        public WebSocketFactoryCollection Standards { get; } = new WebSocketFactoryCollection();

        public WebSocketListener(IPEndPoint endpoint, WebSocketListenerOptions options)
        {
            this.listener = new TcpListener(endpoint);
        }

        public Task StartAsync()
        {
            listener.Start();
            Task.Run(AcceptLoop);
            return Task.FromResult(true);
        }

        public void Stop()
        {
            listener.Stop();
        }

        /// <summary>Waits for the next client that completed the opening handshake.</summary>
        public async Task<WebSocket> AcceptWebSocketAsync(CancellationToken token)
        {
            await acceptedCount.WaitAsync(token).ConfigureAwait(false);
            WebSocket ws;
            accepted.TryDequeue(out ws);
            return ws;
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync().ConfigureAwait(false); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { if (listener.Server == null || !listener.Server.IsBound) return; continue; }
                Task.Run(() => Negotiate(client));
            }
        }

        private async Task Negotiate(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var headers = await ReadRequestHeaders(stream).ConfigureAwait(false);
                string key, version, upgrade;
                headers.TryGetValue("Sec-WebSocket-Key", out key);
                headers.TryGetValue("Sec-WebSocket-Version", out version);
                headers.TryGetValue("Upgrade", out upgrade);
                bool supported = Standards.Factories.Exists(f => f.Version.ToString() == (version ?? "").Trim());

                string reply;
                if (key == null || upgrade == null || upgrade.Trim().ToLowerInvariant() != "websocket")
                    reply = "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                else if (!supported)
                    reply = "HTTP/1.1 426 Upgrade Required\r\nSec-WebSocket-Version: 13\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                else
                {
                    string accept;
                    using (var sha1 = SHA1.Create())
                        accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key.Trim() + Rfc6455Guid)));
                    reply = "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n";
                }

                byte[] bytes = Encoding.ASCII.GetBytes(reply);
                await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                if (!reply.StartsWith("HTTP/1.1 101"))
                {
                    client.Close();
                    return;
                }

                accepted.Enqueue(new WebSocket(client));
                acceptedCount.Release();
            }
            catch (Exception)
            {
                client.Close();
            }
        }

        /// <summary>Reads the request line and headers up to the blank line (byte by byte, so no frame data is consumed).</summary>
        private static async Task<Dictionary<string, string>> ReadRequestHeaders(Stream stream)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var raw = new List<byte>();
            var one = new byte[1];
            while (raw.Count < 16384)
            {
                if (await stream.ReadAsync(one, 0, 1).ConfigureAwait(false) == 0)
                    throw new IOException("Connection closed during the handshake.");
                raw.Add(one[0]);
                int n = raw.Count;
                if (n >= 4 && raw[n - 4] == '\r' && raw[n - 3] == '\n' && raw[n - 2] == '\r' && raw[n - 1] == '\n')
                    break;
            }
            string[] lines = Encoding.ASCII.GetString(raw.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                    headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            return headers;
        }
    }

    public class WebSocket : IDisposable
    {
        private const int OpContinuation = 0, OpText = 1, OpBinary = 2, OpClose = 8, OpPing = 9, OpPong = 10;

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly object writeLock = new object();
        private volatile bool connected = true;

        internal WebSocket(TcpClient client)
        {
            this.client = client;
            this.stream = client.GetStream();
        }

        public bool IsConnected
        {
            get { return connected; }
        }

        /// <summary>
        /// Reads the next whole message (its fragments joined) as UTF-8 text. Pings are answered on the way.
        /// Returns null when the peer closes the connection.
        /// </summary>
        public async Task<string> ReadStringAsync(CancellationToken token)
        {
            var message = new MemoryStream();
            while (connected)
            {
                byte[] head = await ReadExactly(2, token).ConfigureAwait(false);
                if (head == null)
                    break;
                bool fin = (head[0] & 0x80) != 0;
                int opcode = head[0] & 0x0F;
                bool masked = (head[1] & 0x80) != 0;
                long length = head[1] & 0x7F;
                if (length == 126)
                {
                    byte[] ext = await ReadExactly(2, token).ConfigureAwait(false);
                    if (ext == null) break;
                    length = (ext[0] << 8) | ext[1];
                }
                else if (length == 127)
                {
                    byte[] ext = await ReadExactly(8, token).ConfigureAwait(false);
                    if (ext == null) break;
                    length = 0;
                    for (int i = 0; i < 8; i++)
                        length = (length << 8) | ext[i];
                }
                byte[] mask = masked ? await ReadExactly(4, token).ConfigureAwait(false) : null;
                byte[] payload = await ReadExactly(checked((int)length), token).ConfigureAwait(false);
                if (payload == null || (masked && mask == null))
                    break;
                if (masked)
                    for (int i = 0; i < payload.Length; i++)
                        payload[i] ^= mask[i % 4];

                switch (opcode)
                {
                    case OpPing:
                        WriteFrame(OpPong, payload);
                        continue;
                    case OpPong:
                        continue;
                    case OpClose:
                        // Echo the status code back, as the closing handshake asks, then end the connection.
                        WriteFrame(OpClose, payload.Length >= 2 ? new[] { payload[0], payload[1] } : new byte[0]);
                        Disconnect();
                        return null;
                    case OpText:
                    case OpBinary:
                    case OpContinuation:
                        message.Write(payload, 0, payload.Length);
                        if (fin)
                            return Encoding.UTF8.GetString(message.ToArray());
                        continue;
                    default:
                        Close();
                        return null;
                }
            }
            Disconnect();
            return null;
        }

        /// <summary>Sends a normal-closure frame (1000) and closes the connection.</summary>
        public void Close()
        {
            if (connected)
            {
                try { WriteFrame(OpClose, new byte[] { 0x03, 0xE8 }); } catch (Exception) { }
            }
            Disconnect();
        }

        public void Dispose()
        {
            Disconnect();
        }

        private void Disconnect()
        {
            connected = false;
            client.Close();
        }

        /// <summary>Server frames are sent unmasked and unfragmented.</summary>
        private void WriteFrame(int opcode, byte[] payload)
        {
            var frame = new MemoryStream();
            frame.WriteByte((byte)(0x80 | opcode));
            if (payload.Length < 126)
                frame.WriteByte((byte)payload.Length);
            else if (payload.Length <= ushort.MaxValue)
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(127);
                for (int i = 7; i >= 0; i--)
                    frame.WriteByte((byte)((long)payload.Length >> (8 * i)));
            }
            frame.Write(payload, 0, payload.Length);
            lock (writeLock)
                stream.Write(frame.ToArray(), 0, (int)frame.Length);
        }

        private async Task<byte[]> ReadExactly(int count, CancellationToken token)
        {
            var buffer = new byte[count];
            int read = 0;
            try
            {
                while (read < count)
                {
                    int n = await stream.ReadAsync(buffer, read, count - read, token).ConfigureAwait(false);
                    if (n == 0)
                        return null;
                    read += n;
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
            return buffer;
        }
    }
}
