using System;
using System.Net;
using System.Net.Sockets;

namespace quaviVan.Utils.HelperFunctions
{
    /// <summary>
    /// Network helper functions
    /// </summary>
    internal static class NetworkFunctions
    {
        /// <summary>
        /// Gets the (first) IPv4 address of this host
        /// </summary>
        /// <returns>local IPv4 address</returns>
        /// <exception cref="InvalidOperationException">the host has no IPv4 address</exception>
        internal static IPAddress GetLocalIPAddress()
        {
            // Returns the first IPv4 address in the order DNS lists them, skipping IPv6. On a host
            // with several interfaces this need not be the one on a given network.
            foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address;
                }
            }
            throw new InvalidOperationException("No IPv4 address found for this host");
        }
    }
}
