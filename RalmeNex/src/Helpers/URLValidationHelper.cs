/*
 * Normalizes a typed address and reports whether it forms a usable absolute URI; the normalized
 * text is returned through fixedUrl even when the result is false.
 */
using System;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;

namespace RalmeNex.Helpers
{
    public class URLValidationHelper
    {
        public static bool ValidateUrl(string url, out string fixedUrl)
        {
            if (url != null) url = url.Trim();

            if (String.IsNullOrEmpty(url))
            {
                fixedUrl = string.Empty;
                return false;
            }

            if(PlatformHelper.RunningPlatform() == Platform.Windows)
            {
                if (url.Contains("\\") == false)
                    if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                        url = "http://" + url;
            }
            else
            {
                if (url.StartsWith("/") == false)
                    if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                        url = "https://" + url;
            }

            // Undoes the http or https prefix added above so about: pages stay as typed.
            if (url.Contains("about:")) url = url.Replace("http://", "").Replace("https://", "");

            try
            {
                var uri = new Uri(url);
                fixedUrl = uri.ToString();

                // A file URI is accepted even when its text is not a well-formed absolute URI
                // string.
                if (!Uri.IsWellFormedUriString(url, UriKind.Absolute) && !uri.IsFile)
                {
                    return false;
                }
            }
            catch (UriFormatException)
            {
                fixedUrl = url;
                return false;
            }


            return true;
        }
    }
}
