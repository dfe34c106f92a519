using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// A local web site for the job tests, on 127.0.0.1: serves the given pages (path → content) and
    /// records each request (path, user agent, whether it came through a proxy).
    /// </summary>
    public class LocalSite : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> pages;
        public readonly List<string> Requests = new List<string>();
        public string Url { get; private set; }
        /// <summary>
        /// Binary files by path (e.g. browser packages), each sent on a thread of its own. One named
        /// in SlowFiles is sent 16 KB every 100 ms: a download still running when the test acts.
        /// </summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly HashSet<string> SlowFiles = new HashSet<string>();

        public LocalSite(Dictionary<string, string> pages)
        {
            this.pages = pages;
            int port = ProgramHelper.FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string path = context.Request.Url.AbsolutePath;
                lock (Requests)
                    Requests.Add(path + " " + context.Request.UserAgent + (context.Request.Headers["Via"] != null || context.Request.RawUrl.StartsWith("http") ? " (proxy)" : ""));
                byte[] file;
                if (Files.TryGetValue(path, out file))
                {
                    bool slow = SlowFiles.Contains(path);
                    new Thread(() => SendFile(context, file, slow)) { IsBackground = true }.Start();
                    continue;
                }
                string content;
                context.Response.StatusCode = pages.TryGetValue(path, out content) ? 200 : 404;
                context.Response.ContentType = path.EndsWith(".css") ? "text/css" : path.EndsWith(".js") ? "application/javascript" : "text/html";
                byte[] body = Encoding.UTF8.GetBytes(content ?? "not found");
                try { context.Response.OutputStream.Write(body, 0, body.Length); context.Response.Close(); }
                catch (Exception) { }
            }
        }

        private static void SendFile(HttpListenerContext context, byte[] file, bool slow)
        {
            try
            {
                context.Response.ContentLength64 = file.Length;
                context.Response.KeepAlive = false;
                for (int i = 0; i < file.Length; i += 16384)
                {
                    context.Response.OutputStream.Write(file, i, Math.Min(16384, file.Length - i));
                    if (slow)
                        Thread.Sleep(100);
                }
                context.Response.Close();
            }
            catch (Exception) { context.Response.Abort(); }
        }

        public int RequestCount(string path)
        {
            lock (Requests)
                return Requests.FindAll(o => o.StartsWith(path + " ")).Count;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
