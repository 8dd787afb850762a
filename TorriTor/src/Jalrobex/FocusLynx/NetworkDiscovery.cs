/*
 * Finds hubs on the local networks by broadcasting a fixed text to UDP port 30303 on every up IPv4
 * interface's subnet broadcast address. Replies arrive on one static socket bound to an ephemeral
 * port; each new address-and-text pair is added to a static cache, and every reply is passed to
 * the callback. Constructing an instance replaces that socket, so only the newest instance's
 * callback hears replies, including those to a later Search, which rebroadcasts through that
 * socket after clearing the cache.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Jalrobex.FocusLynx
{
    public class DiscoveredDevice
    {
        public IPAddress Address { get; private set; }
        public string Message { get; private set; }

        public DiscoveredDevice(IPAddress address, string message)
        {
            Address = address;
            Message = message;
        }

        /// <summary>
        /// Two devices are equal when their address text and reply text match and their runtime
        /// types are the same; List.Contains relies on this to keep duplicates out of the cache.
        /// </summary>
        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            else
            {
                var other = (DiscoveredDevice)obj;
                return Address.ToString() == other.Address.ToString() && Message == other.Message;
            }
        } 
    }

    public class NetworkDiscovery
    {
        /// <summary>
        /// Replies containing this text are treated as echoes of the request and skipped.
        /// </summary>
        private const string DiscoveryMessage = "Discovery: Who is out there?";
        private const int DiscoveryPort = 30303;
        private readonly Action<DiscoveredDevice> callbackFunction;

        public static List<DiscoveredDevice> CachedDevices { get; } = new List<DiscoveredDevice>();
        private static UdpClient cachedClient;

        public NetworkDiscovery(Action<DiscoveredDevice> callback)
        {
            callbackFunction = callback;

            // The socket of the instance before is closed, which also ends its pending receive.
            cachedClient?.Close();
            cachedClient = new UdpClient();
            cachedClient.EnableBroadcast = true;
            cachedClient.MulticastLoopback = false;
            // Port 0 lets the system pick a free local port, and replies come back to it.
            cachedClient.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
            cachedClient.BeginReceive(ReceiveCallback, cachedClient);
            
            SendDiscoveryMessage(Encoding.ASCII.GetBytes(DiscoveryMessage));
        }

        /// <summary>
        /// Same as the other constructor, without a callback, so replies only fill the cache.
        /// </summary>
        public NetworkDiscovery()
        {
            cachedClient?.Close();
            cachedClient = new UdpClient();
            cachedClient.EnableBroadcast = true;
            cachedClient.MulticastLoopback = false;
            cachedClient.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
            cachedClient.BeginReceive(ReceiveCallback, cachedClient);

            SendDiscoveryMessage(Encoding.ASCII.GetBytes(DiscoveryMessage));
        }

        /// <summary>
        /// Sends the message once for each IPv4 unicast address on each interface that is up, so a
        /// machine on two subnets broadcasts on both.
        /// </summary>
        private static void SendDiscoveryMessage(byte[] message)
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in interfaces)
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                    continue;

                if (!networkInterface.Supports(NetworkInterfaceComponent.IPv4))
                    continue;

                var properties = networkInterface.GetIPProperties();
                if (properties == null)
                    continue;

                var uniCastCollection = properties.UnicastAddresses;
                if (uniCastCollection.Count > 0)
                {
                    foreach (var address in uniCastCollection)
                    {
                        if (address.Address.AddressFamily != AddressFamily.InterNetwork)
                            continue;

                        // ReSharper disable once AssignNullToNotNullAttribute
                        cachedClient.Send(message, message.Length, new IPEndPoint(GetBroadcastAddress(address.Address, address.IPv4Mask ?? IPAddress.Parse("255.0.0.0")), DiscoveryPort));
                    }
                }
            }
        }

        private static IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// EndReceive fills remoteEp with the sender. The next receive is started before the reply
        /// is handled, so replies that arrive meanwhile are not missed. An exception other than
        /// SocketException, such as from a socket already closed by a newer instance, ends the
        /// receive loop.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                var u = (UdpClient)ar.AsyncState;
                var remoteEp = new IPEndPoint(IPAddress.Any, DiscoveryPort);
                var response = Encoding.ASCII.GetString(u.EndReceive(ar, ref remoteEp));
                u.BeginReceive(ReceiveCallback, u);

                if (!response.Contains(DiscoveryMessage))
                {
                    var newDevice = new DiscoveredDevice(remoteEp.Address, response);
                    // The cache is shared with the callers' threads, so every use of it locks it.
                    lock (CachedDevices)
                    {
                        if (!CachedDevices.Contains(newDevice))
                        {
                            CachedDevices.Add(newDevice);
                        }
                    }
                    // The callback runs for every reply, including ones already in the cache.
                    callbackFunction?.Invoke(new DiscoveredDevice(remoteEp.Address, response));
                }
            }
            catch (SocketException)
            {
                // A failed receive, such as a reset reported for an earlier send, ends only this
                // receive: the next one is still started.
                try { ((UdpClient)ar.AsyncState).BeginReceive(ReceiveCallback, ar.AsyncState); }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Clears the cache, then broadcasts again through the socket of the most recently
        /// constructed instance, so an instance must exist first.
        /// </summary>
        public static void Search()
        {
            lock (CachedDevices) CachedDevices.Clear();
            SendDiscoveryMessage(Encoding.ASCII.GetBytes(DiscoveryMessage));
        }
        
        /// <summary>
        /// Clears search Cache for results (devices found)
        /// </summary>
        public void ClearCache()
        {
            lock (CachedDevices) CachedDevices.Clear();
        }
    }
}
