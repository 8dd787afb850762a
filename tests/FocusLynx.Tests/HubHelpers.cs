using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using HubStandIn;
using TorriTor;

namespace FocusLynx.Tests
{
    /// <summary>
    /// The hub stand-in the tests talk to, started once at 127.0.0.1, and the steps every hub
    /// test takes: a hub linked to it, a serial port bridged to it, waiting for a reply.
    /// </summary>
    internal static class HubHelpers
    {
        internal const string Address = "127.0.0.1";

        private static readonly Lazy<StandInHub> standIn = new Lazy<StandInHub>(() =>
        {
            var hub = new StandInHub(IPAddress.Parse(Address));
            hub.Start();
            return hub;
        });

        internal static StandInHub StandIn => standIn.Value;

        /// <summary>
        /// A hub with its settings in memory, connected to the stand-in over the given link.
        /// </summary>
        internal static HubRev3 ConnectedHub(ConnectionMethods method = ConnectionMethods.WiredEthernet, string comPort = null)
        {
            _ = StandIn;
            var hub = new HubRev3();
            hub.SavedIPAddress = Address;
            if (comPort != null) hub.COMPortName = comPort;
            hub.ConnectionMethod = method;
            hub.ConnectHub();
            return hub;
        }

        /// <summary>
        /// Bridges a pty to the stand-in's wired port with socat and gives the pty's name; the
        /// bridge ends when the process is killed.
        /// </summary>
        internal static Process SerialBridge(out string portName)
        {
            _ = StandIn;
            var link = Path.Combine(Path.GetTempPath(), "ttyFL" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var socat = Process.Start("socat", $"pty,link={link},raw,echo=0 tcp:{Address}:{StandInHub.WiredPort}");
            Until(() => File.Exists(link), "the pty");
            portName = link;
            return socat;
        }

        /// <summary>
        /// Waits until the condition holds, as the hub's replies arrive, and fails after the time
        /// given.
        /// </summary>
        internal static void Until(Func<bool> condition, string what, int seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }
    }
}
