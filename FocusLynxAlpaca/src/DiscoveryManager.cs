/*
 * Collects the IPv4 and IPv6 unicast addresses of every network adapter that is up. It enumerates
 * the adapters again and builds a new list on each read of the property.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace FocusLynx.Alpaca {
    internal class DiscoveryManager {
        internal static List<IPAddress> AdapterAddress {
            get {
                var ipaddress = new List<IPAddress>();
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();


                foreach (NetworkInterface adapter in adapters) {
                    // Adapters that are down, testing or otherwise not up add no addresses.
                    if (adapter.OperationalStatus != OperationalStatus.Up) continue;
                    IPInterfaceProperties adapterProperties = adapter.GetIPProperties();

                    if (adapterProperties == null) continue;

                    UnicastIPAddressInformationCollection uniCast = adapterProperties.UnicastAddresses;

                    if (uniCast.Count <= 0) continue;

                    foreach (UnicastIPAddressInformation uni in uniCast)
                    {
                        // Only IPv4 and IPv6 addresses pass; any other address family is skipped.
                        if (uni.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork &&
                            uni.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
                            continue;

                        ipaddress.Add(uni.Address);
                    }

                }
                // With no qualifying adapter this is an empty list, not null.
                return ipaddress;
            }
        }



    }
}
