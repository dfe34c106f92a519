/*
 * Holds proxy settings and turns them into either an IWebProxy or a proxy string. GetProxy starts
 * from the system default proxy with the current user's credentials. When a configuration is
 * given, it replaces that with a WebProxy built from Address and Port, using the stored username
 * and password only when both are set. GetProxyAsString builds the same host:port text and can
 * prefix credentials in URL form.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Xml.Serialization;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Enums;
using log4net;

namespace RalmeNex.Models
{
    [XmlType]
    public class ProxyConfiguration
    {
        [XmlElement(Order = 1)]
        public string Address { get; set; }

        [XmlElement(Order = 2)]
        public Int32 Port { get; set; }

        [XmlElement(Order = 3)]
        public String Username { get; set; }

        [XmlElement(Order = 4)]
        public String Password { get; set; }

        [XmlElement(Order = 5)]
        public String ProxyScript { get; set; }

        /// <summary>
        /// With no configuration, returns the default proxy, or null on Linux when the default is a
        /// WebProxy without an address. With a configuration, an address that WebProxy rejects as a
        /// malformed URI falls back to the default proxy. Example: Address "proxy.local" with Port
        /// 8080 is passed to WebProxy as "proxy.local:8080", while Port 0 leaves the address as
        /// given.
        /// </summary>
        public static IWebProxy GetProxy(ProxyConfiguration configuration)
        {
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            if (proxy != null)
            {
                proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            }

            // On Linux a default WebProxy without an address means no system proxy is set.
            if (configuration == null && PlatformHelper.RunningPlatform() == Platform.Linux && proxy is WebProxy && ((WebProxy)proxy).Address == null)
            {
                return null;
            }

            if (configuration != null)
            {
                try {
                    string address = configuration.Address;
                    if (configuration.Port > 0)
                    {
                        address = address + ":" + configuration.Port;
                    }
                    proxy = new WebProxy(address);

                    // Stored credentials are used only when both username and password are
                    // non-empty; otherwise the current user's default network credentials apply.
                    if (!String.IsNullOrEmpty(configuration.Username) && !String.IsNullOrEmpty(configuration.Password))
                    {
                        proxy.Credentials = new NetworkCredential(configuration.Username, configuration.Password);
                    }
                    else
                    {
                        proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                }
                catch (UriFormatException)
                {
                    // Malformed address: fall back to the system default proxy with default
                    // credentials.
                    proxy = WebRequest.DefaultWebProxy;
                    if (proxy != null)
                    {
                        proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                    return proxy;
                }
            }
            return proxy;
        }

        public string GetProxyAsString(Boolean includeAuthentification, Boolean includeDefaultAuth = false)
        {
            string proxy = this.Address;
            if (this.Port > 0)
            {
                proxy = proxy + ":" + this.Port;
            }

            if (!String.IsNullOrEmpty(Username) && !String.IsNullOrEmpty(Password) && includeAuthentification)
            {
                proxy = "http://" + this.Username + ":" + this.Password + "@" + proxy.Replace("http://", "");
            }
            else if (includeDefaultAuth)
            {
                NetworkCredential cred = CredentialCache.DefaultNetworkCredentials;
                // Default credentials are added only when both user name and password are
                // available; otherwise the string stays without credentials.
                if (!String.IsNullOrEmpty(cred.UserName) && !String.IsNullOrEmpty(cred.Password))
                {
                    if (String.IsNullOrEmpty(cred.Domain))
                    {
                        proxy = "http://" + cred.UserName + ":" + cred.Password + "@" + proxy.Replace("http://", "");
                    }
                    else
                    {
                        proxy = "http://" + cred.Domain + "%5C" + cred.UserName + ":" + cred.Password + "@" + proxy.Replace("http://", "");
                    }
                    
                }
            }
            
            return proxy;
        }
    }
}
