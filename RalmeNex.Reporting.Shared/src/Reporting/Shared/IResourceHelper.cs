/*
 * Contract that fetches a resource, reports success, and can prettify CSS or JavaScript content.
 */
using System;
using System.Net;

namespace RalmeNex.Reporting.Shared
{
    public interface IResourceHelper
    {
        bool Fetch(out string Content, bool isData, Uri Location, bool prettifyCSS, bool prettifyJS, IWebProxy Proxy);
    }
}
