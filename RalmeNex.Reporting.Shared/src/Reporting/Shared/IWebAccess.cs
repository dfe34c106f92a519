/*
 * Contract for downloading text or bytes from a Uri through a given proxy.
 */
using System;
using System.Net;

namespace RalmeNex.Reporting.Shared
{
    public interface IWebAccess
    {
        string DownloadStringSafely(Uri url, IWebProxy proxy);
        string DownloadString(Uri url, IWebProxy proxy);
        byte[] DownloadData(Uri url, IWebProxy proxy);
    }
}
