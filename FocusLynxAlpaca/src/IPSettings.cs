/*
 * Holds an address, mask and gateway as strings, plus a DHCP flag.
 */
namespace FocusLynx.Alpaca {
    public class IPSettings {
        public string IPAddress { get; set; }
        public string Mask { get; set; }
        public string Gateway { get; set; }
        public bool DHCP { get; set; }
    }
}
