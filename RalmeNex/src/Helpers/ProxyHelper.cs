/*
 * Turns the proxy settings into either a plain configuration record or a live IWebProxy for web
 * requests. Both paths first check whether manual configuration is on. Without it,
 * GetCurrentProxyConfiguration returns null and GetProxy falls back to the system default proxy
 * with the current user's network credentials. The small accessor methods read SettingsHelper
 * directly, so each call sees the current settings.
 */
using System.Net;
using RalmeNex.Models;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using log4net;

namespace RalmeNex.Helpers
{
    public static class ProxyHelper
    {
        public static ProxyConfiguration GetCurrentProxyConfiguration()
        {
            ProxyConfiguration configuration = null;

            if (IsManualConfiguration())
            {
                configuration = new ProxyConfiguration();
                configuration.Address = ProxyUrl();
                configuration.Port = ProxyPort();
                configuration.ProxyScript = ProxyScript();
                // Credentials are copied only when both user name and password are non-empty;
                // otherwise both fields stay unset.
                if (HasProxyCredentials())
                {
                    configuration.Username = ProxyUsername();
                    configuration.Password = ProxyPassword();
                }
            }

            return configuration;
        }

        public static IWebProxy GetProxy()
        {
            //Default to IE system proxy
            IWebProxy proxySettings = WebRequest.DefaultWebProxy;

            // The null check keeps a missing default proxy from throwing when credentials are
            // assigned.
            if (proxySettings != null) proxySettings.Credentials = CredentialCache.DefaultNetworkCredentials;

            if (IsManualConfiguration())
            {
                try
                {
                    proxySettings = new WebProxy(ProxyAddress());

                    if (HasProxyCredentials())
                    {
                        proxySettings.Credentials = new NetworkCredential(ProxyUsername(), ProxyPassword());
                    }
                    else
                    {
                        proxySettings.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                }
                catch (System.UriFormatException)
                {
                    proxySettings = WebRequest.DefaultWebProxy;
                    if (proxySettings != null) proxySettings.Credentials = CredentialCache.DefaultNetworkCredentials;
                    return proxySettings;
                }
            }
            else
            {
                // On Linux, a default WebProxy with no address is returned as null, which means no
                // proxy is used.
                if (PlatformHelper.RunningPlatform() == Platform.Linux)
                {
                    var webProxy = proxySettings as WebProxy;
                    if (webProxy != null && webProxy.Address == null)
                        return null;
                }
                
            }

            return proxySettings;
        }
        public static bool HasProxyCredentials()
        {
            return !string.IsNullOrEmpty(ProxyUsername()) && !string.IsNullOrEmpty(ProxyPassword());
        }
        public static bool IsManualConfiguration()
        {
            return SettingsHelper.ManualProxyConfiguration;
        }
        public static string ProxyAddress()
        {
            var address = SettingsHelper.ProxyAddress;

            // A port of zero or less is left off, and the address is used as typed.
            if (SettingsHelper.ProxyPort > 0)
                address += ":" + SettingsHelper.ProxyPort;

            return address;
        }
        public static string ProxyUrl()
        {

            return SettingsHelper.ProxyAddress;

        }
        public static int ProxyPort()
        {
            return SettingsHelper.ProxyPort;
        }
        public static string ProxyScript()
        {
            return SettingsHelper.ProxyScript;
        }
        public static string ProxyUsername()
        {
            return SettingsHelper.ProxyUsername;
        }
        public static string ProxyPassword()
        {
            return SettingsHelper.ProxyPassword;
        }
    }
}
