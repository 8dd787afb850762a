/*
 * Holds the shared Alpaca discovery values: the probe text, the UDP port, the reply key and the
 * IPv6 multicast group.
 */
using System.Text;

namespace FocusLynx.Alpaca.Discovery
{
    public static class Constants
    {
        public const string DiscoveryMessage = "alpacadiscovery1";
        public const int DiscoveryPort = 32227;
        public const string ResponseString = "alpacaport";
        public const string MulticastGroup = "ff12::00a1:9aca";

        public static byte[] Message { get { return Encoding.ASCII.GetBytes(DiscoveryMessage); } }
    }
}
