/*
 * Picks one IPv4 address of this machine and returns it only when its text starts with startsWith,
 * otherwise an empty string. Only interfaces that are up and have a gateway are scanned, and
 * loopback and non-IPv4 addresses are skipped. A DNS-eligible DHCP address ends the search at
 * once. Without one, the first DNS-eligible non-DHCP address is kept as fallback, and failing that
 * the first non-eligible address.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace RalmeNex.Shared.Helper
{
    public class IPHelper
    {
        public static string GetLocalIpAddress(string startsWith)
        {
            UnicastIPAddressInformation mostSuitableIp = null;

            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var network in networkInterfaces)
            {
                if (network.OperationalStatus != OperationalStatus.Up)
                    continue;

                var properties = network.GetIPProperties();

                if (properties.GatewayAddresses.Count == 0)
                    continue;

                foreach (var address in properties.UnicastAddresses)
                {
                    if (address.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                        continue;

                    if (IPAddress.IsLoopback(address.Address))
                        continue;

                    if (!address.IsDnsEligible)
                    {
                        if (mostSuitableIp == null)
                            mostSuitableIp = address;
                        continue;
                    }

                    // The best IP is the IP got from DHCP server
                    if (address.PrefixOrigin != PrefixOrigin.Dhcp)
                    {
                        // An eligible address replaces a non-eligible fallback, but never an
                        // earlier eligible one.
                        if (mostSuitableIp == null || !mostSuitableIp.IsDnsEligible)
                        {
                            mostSuitableIp = address;
                        }
                        continue;
                    }

                    // The first DHCP address is chosen at once and gets the same startsWith check.
                    string dhcpResult = address.Address.ToString();
                    return dhcpResult.StartsWith(startsWith) ? dhcpResult : string.Empty;
                }
            }

            string result = mostSuitableIp != null ? mostSuitableIp.Address.ToString() : String.Empty;
            // An empty startsWith accepts any chosen address. With no candidate at all, the result
            // is an empty string.
            return result.StartsWith(startsWith) ? result : string.Empty;
        }
    }
}
