// Starts the hub stand-in (see StandInHub.cs) at the address given, 127.0.0.1 when none is.
// Two stand-ins on two loopback addresses make two hubs.
using System;
using System.Net;
using System.Threading;

namespace HubStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            using var hub = new StandInHub(address);
            hub.Start();
            Console.WriteLine($"Hub stand-in at {address}: TCP {StandInHub.WiredPort} (wired), {StandInHub.WiFiPort} (WiFi), UDP {StandInHub.DiscoveryPort} (discovery)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
