/*
 * Fetches a resource over the web through IWebAccess and reports success as a bool, with any text
 * in the out parameter. Text downloads can be reformatted by the prettifier before they are
 * returned.
 */
using RalmeNex.Reporting.Shared;
using RalmeNex.Shared.Interfaces;
using System;
using System.Net;

namespace RalmeNex.Reporting.Helper
{
    public class ResourceHelper : IResourceHelper
    {
        private readonly IWebAccess webAccess;
        private readonly IPrettifier prettier;

        public ResourceHelper(IWebAccess webAccess, IPrettifier prettier)
        {
            this.webAccess = webAccess;
            this.prettier = prettier;
        }

        public bool Fetch(out string Content, bool isData, Uri Location, bool prettifyCSS, bool prettifyJS, IWebProxy Proxy)
        {
            Content = "";

            // A null location counts as success with empty content.
            if (Location == null)
            {
                return true;
            }

            try
            {
                if (isData)
                {
                    webAccess.DownloadData(Location, Proxy);
                }
                else
                {
                    Content = webAccess.DownloadString(Location, Proxy);

                    // CSS prettifying takes precedence when both flags are set.
                    if (prettifyCSS)
                    {
                        Content = prettier.PrettifyCSS(Content);
                    }
                    else if (prettifyJS)
                    {
                        Content = prettier.PrettifyJS(Content);
                    }
                }

                return true;
            }
            catch (WebException)
            {
                // Only a WebException becomes false; any other exception propagates to the caller.
                return false;
            }
        }
    }
}
