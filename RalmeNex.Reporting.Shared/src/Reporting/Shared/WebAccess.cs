/*
 * Downloads text or bytes with WebClient, creating and disposing a new client on each call and
 * routing it through the caller's proxy. DownloadString and DownloadData let network errors
 * propagate to the caller. DownloadStringSafely sends a browser-like User-Agent and turns any
 * failure into an empty string.
 */
using System;
using System.Net;

namespace RalmeNex.Reporting.Shared
{
    public class WebAccess : IWebAccess
    {
        public string DownloadString(Uri url, IWebProxy proxy)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Proxy = proxy;
                return wc.DownloadString(url);
            }
        }

        public string DownloadStringSafely(Uri url, IWebProxy proxy)
        {
            using (WebClient wc = new WebClient())
            {
                // Only the safe variant sets this header, since some servers may refuse clients
                // that lack a browser User-Agent.
                wc.Headers.Add(HttpRequestHeader.UserAgent, @"Mozilla/5.0 (Windows NT 6.2) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/39.0.2171.1875 Safari/537.36");
                wc.Proxy = proxy;
                try
                {
                    return wc.DownloadString(url);
                }
                catch (Exception)
                {
                    // Callers cannot tell a failed download from an empty page, because both come
                    // back as string.Empty.
                    return string.Empty;
                }
            }
        }

        public byte[] DownloadData(Uri url, IWebProxy proxy)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Proxy = proxy;
                return wc.DownloadData(url);
            }
        }
    }
}
