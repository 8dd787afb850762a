/*
 * Answers Alpaca discovery probes over UDP so that clients can find the HTTP port of this server.
 * The constructor opens IPv4 and/or IPv6 listeners on the discovery port. Each listener starts an
 * asynchronous receive that calls ReceiveCallback. That callback checks the sender against the
 * ServerSettings access flags, replies with the port as JSON, and then always schedules the next
 * receive on the same client. IsLocalIpAddress is used to sort senders into local and remote.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Serilog;

namespace FocusLynx.Alpaca.Discovery
{
    public class Server
    {
        private readonly int port;

        public Server(int AlpacaPort, bool IPv4 = true, bool IPv6 = true)
        {
            // The port is stored before any listener starts, because a receive callback could fire
            // as soon as a listener is bound and then reads this field.
            port = AlpacaPort;
            if (!IPv4 && !IPv6)
            {
                throw new ArgumentException("You must search on one or more protocol types.");
            }

            if (IPv4)
            {
                InitIPv4();
            }

            if (IPv6)
            {
                InitIPv6();
            }
        }

        /// <summary>
        /// One socket bound to every IPv4 address on the discovery port receives both broadcast and
        /// unicast probes.
        /// </summary>
        private void InitIPv4()
        {
            UdpClient server = new UdpClient();
            // The reuse options must be set before Bind; with them, other processes can listen on
            // the same discovery port at the same time.
            server.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            server.EnableBroadcast = true;
            server.MulticastLoopback = false;
            server.ExclusiveAddressUse = false;
            server.Client.Bind(new IPEndPoint(IPAddress.Any, Constants.DiscoveryPort));
            server.BeginReceive(new AsyncCallback(ReceiveCallback), server);
        }

        private void InitIPv6()
        {
            // On Windows a separate client is bound to each qualifying IPv6 address. On other
            // platforms a single client is bound to IPv6Any and joins the group on interface index
            // 0, which lets the OS choose the interface.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
                List<UdpClient> clients = new List<UdpClient>();
                foreach (NetworkInterface network in networks)
                {
                    if (network.OperationalStatus != OperationalStatus.Up)
                    {
                        continue;
                    }

                    if (network.Supports(NetworkInterfaceComponent.IPv6) && network.SupportsMulticast)
                    {
                        IPInterfaceProperties properties = network.GetIPProperties();
                        if (properties == null)
                        {
                            continue;
                        }

                        UnicastIPAddressInformationCollection unicasts = properties.UnicastAddresses;
                        if (unicasts.Count > 0)
                        {
                            foreach (UnicastIPAddressInformation unicast in unicasts)
                            {
                                if (unicast.Address.AddressFamily != AddressFamily.InterNetworkV6)
                                {
                                    continue;
                                }

                                // Only link-local addresses and the ::1 loopback address pass this
                                // test; global and site addresses are skipped.
                                if (!unicast.Address.IsIPv6LinkLocal && !unicast.Address.Equals(IPAddress.Parse("::1")))
                                {
                                    continue;
                                }

                                // The interface index tells JoinMulticastGroup which adapter
                                // should join the group.
                                clients.Add(NewClient(unicast.Address, properties.GetIPv6Properties().Index));
                            }
                        }
                    }
                }
            }
            else
            {
                NewClient(IPAddress.IPv6Any, 0);
            }
        }

        private UdpClient NewClient(IPAddress host, int index)
        {
            UdpClient server = new UdpClient(AddressFamily.InterNetworkV6);
            server.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            server.ExclusiveAddressUse = false;
            server.Client.Bind(new IPEndPoint(host, Constants.DiscoveryPort));
            // Joining the multicast group lets IPv6 clients reach the server with a multicast
            // probe, since IPv6 has no broadcast.
            server.JoinMulticastGroup(index, IPAddress.Parse(Constants.MulticastGroup));
            server.BeginReceive(new AsyncCallback(ReceiveCallback), server);
            return server;
        }

        /// <summary>
        /// Handles one datagram. Every exception is logged and not rethrown, and the finally block
        /// re-arms the receive, so discovery keeps running after a bad packet.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            UdpClient u = null;
            try
            {
                u = (UdpClient)ar.AsyncState;

                if (ServerSettings.Default.AllowDiscovery)
                {
                    // EndReceive overwrites this endpoint with the sender's address, and the reply
                    // is sent back to that address.
                    IPEndPoint e = new IPEndPoint(IPAddress.Any, Constants.DiscoveryPort);
                    string request = Encoding.ASCII.GetString(u.EndReceive(ar, ref e));
                    // This is a substring match, so a probe that carries extra text around the
                    // discovery message is still answered.
                    if (request.Contains(Constants.DiscoveryMessage))
                    {
                        bool allowed = false;
                        // Loopback senders are always answered. Addresses that IsLocalIpAddress
                        // accepts are blocked only by LocalRespondOnlyToLocalHost. Every other
                        // sender needs AllowRemoteAccess.
                        if (IPAddress.IsLoopback(e.Address))
                        {
                            // requested from local host so allow
                            allowed = true;
                        }
                        else if (IsLocalIpAddress(e.Address.ToString()))
                        {
                            // requested from the local network
                            if (!ServerSettings.Default.LocalRespondOnlyToLocalHost)
                            {
                                allowed = true;
                            }
                        }
                        else
                        {
                            // only respond if allowed to respond out of the local network
                            if (ServerSettings.Default.AllowRemoteAccess)
                            {
                                allowed = true;
                            }
                        }

                        if (allowed)
                        {
                            Log.Information($"Received a discovery packet from {e.Address} at {DateTime.Now}");
                            // Send a response back to the client
                            var resp = Encoding.ASCII.GetBytes($"{{\"alpacaport\": {port}}}");
                            u.Send(resp, resp.Length, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("{Text:l}", e.Message);
                // must keep discovery active.
            }
            finally
            {
                try
                {
                    // Schedule the next receive operation once reading is done
                    u.BeginReceive(new AsyncCallback(ReceiveCallback), u);
                }
                catch (Exception e)
                {
                    Log.Error("{Text:l}", e.Message);
                }
            }
        }

        /// <summary>
        /// Returns true if any address that the host string resolves to is a loopback address or
        /// one of this machine's own addresses. Any exception, for example a failed DNS lookup,
        /// gives false, so such a sender is treated as remote.
        /// </summary>
        internal static bool IsLocalIpAddress(string host)
        {
            try
            { // get host IP addresses
                IPAddress[] hostIPs = Dns.GetHostAddresses(host);
                // get local IP addresses
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // test if any host IP equals to any local IP or to localhost
                foreach (IPAddress hostIP in hostIPs)
                {
                    // is localhost
                    if (IPAddress.IsLoopback(hostIP)) return true;
                    // is local address
                    foreach (IPAddress localIP in localIPs)
                    {
                        if (hostIP.Equals(localIP)) return true;
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
