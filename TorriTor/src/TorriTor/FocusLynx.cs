using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Linq;
using TorriTor;
using FocusLynx.DataTypes;

namespace TorriTor
{
    /// <summary>
    /// Different methods of communication 
    /// </summary>
    public enum ConnectionMethods
    {
        /// <summary>
        /// The hub has been connected to via a serial port.
        /// </summary>
        Serial,

        /// <summary>
        /// The hub has been connected to via an Ethernet connection.
        /// </summary>
        WiredEthernet,

        /// <summary>
        /// The hub has been connected to via an WiFi.
        /// </summary>
        WiFi
    }

    /// <summary>
    /// Contains information about the mode the hub is in
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// When in this mode the motors will go full speed but
        /// the torque exhibited by the motors will diminish as
        /// the speed increases. Most people will want to use this
        /// mode but there are some instances where the high torque
        /// mode is more useful.
        /// </summary>
        HiSpeed = 0,

        /// <summary>
        /// When in this mode the motors will have a constant torque
        /// across their full range but this comes at the expense of
        /// speed.
        /// </summary>
        HiTorque,

        /// <summary>
        /// The mode has not set correctly. More than likely the serial
        /// connection did not timeout and did not get an event or there is
        /// someone else connected to the device that is also watching
        /// the serial port receiver.
        /// </summary>
        None
    }

    /// <summary>
    /// Used to identify the batch the hub was made and possibly
    /// gives more information about what level of changes have
    /// been made to the unit.
    /// </summary>
    public enum MadeBy
    {
        /// <summary>
        /// This should never happen
        /// </summary>
        None,

        /// <summary>
        /// Made in house by the manufacturer
        /// </summary>
        Jalrobex,

        /// <summary>
        /// Made by the manufacturer for a partner company
        /// </summary>
        Starlight,

        /// <summary>
        /// Made to the DIY users
        /// </summary>
        HubOnly,

        /// <summary>
        /// Made by a third party for another company
        /// </summary>
        Radian
    }

    /// <summary>
    /// Used when getting connection information to identify
    /// the focuser.
    /// </summary>
    public enum FocuserNumber
    {
        /// <summary>
        /// Focuser one
        /// </summary>
        ONE = 1,

        /// <summary>
        /// Focuser two
        /// </summary>
        TWO = 2
    }

    /// <summary>
    /// These are the different Wi-Fi security
    /// modes that the interface board
    /// will accept.
    /// </summary>
    public enum SecurityModes
    {
        /// <summary>
        /// Specifies that the Wi-Fi hub is using
        /// no security. It is the same as
        /// having a Radio SHACK access point
        /// with the security turned off.
        /// </summary>
        Open = 0x41,

        /// <summary>
        /// Specifies that the Wi-FI hub is using
        /// Wi-Fi Protected Access 2 and
        /// the key is encrypted.
        /// </summary>
        WPA2 = 0x42,

        /// <summary>
        /// Specifies that the Wi-Fi hub is using
        /// Wi-Fi Protected Access and the key is
        /// as plan text.
        /// </summary>
        WPA2Key,

        /// <summary>
        /// Specifies that the Wi-Fi hub is using
        /// a 40 bit Wired Equivalent Privacy.
        /// </summary>
        WEP40,

        /// <summary>
        /// Specifies that the Wi-Fi hub is using
        /// a 104 bit Wired Equivalent Privacy.
        /// </summary>
        WEP104
    }

    /// <summary>
    /// Used to store the information returned from the CMD IP
    /// command. More than likely it will be deprecated.
    /// </summary>
    internal class HubInfo
    {
        /// <summary>
        /// Stores the version of the attached hubs
        /// firmware
        /// </summary>
        internal Version HubFirmwareVersion { get; set; } = new Version("0.0.0");

        /// <summary>
        /// Stores whether or not the hub is in sleep mode
        /// </summary>
        internal bool IsInSleepMode { get; set; } = true;

        /// <summary>
        /// Stores the internal IP address of the hub
        /// </summary>
        internal IPAddress WiredIPAddress { get; set; } = IPAddress.Parse("254.169.1.1");

        /// <summary>
        /// Stores the internal IP address of the Wi-Fi hubs
        /// Wi-Fi modules
        /// </summary>
        internal IPAddress WiFiIPAddress { get; set; } = IPAddress.Parse("254.169.1.1");

        /// <summary>
        /// Stores whether or not the DHCP server is turned on
        /// or off
        /// </summary>
        internal bool IsDHCPOn { get; set; } = true;

        /// <summary>
        /// Stores whether the Wi-Fi module is attached
        /// </summary>
        internal bool WiFiModuleAttached { get; set; } = false;

        /// <summary>
        /// Stores whether the Wi-Fi module is connected to a 
        /// network
        /// </summary>
        internal bool WiFiModuleConnected { get; set; } = false;

        /// <summary>
        /// Stores the firmware version of the Wi-Fi module
        /// </summary>
        internal Version WiFiFirmwareVersion { get; set; } = new Version(0, 0, 0, 0);

        /// <summary>
        /// Stores whether or not the Wi-Fi module supports all 
        /// the available commands.
        /// </summary>
        internal bool WifiModFirmwareVersionOk { get; set; } = false;

        /// <summary>
        /// Stores the network SSID that is connected to the
        /// Wi-Fi module
        /// </summary>
        internal string WiFiNetworkSSID { get; set; } = string.Empty;

        /// <summary>
        /// Stores the security mode that the connected
        /// Wi-Fi network is using.
        /// </summary>
        internal string WiFiNetworkSecurityMode { get; set; } = string.Empty;

        /// <summary>
        /// Stores the network key for the Wi-Fi network
        /// </summary>
        internal string WiFiNetworkSecurityKey { get; set; } = string.Empty;

        /// <summary>
        /// Stores the WEP Key index
        /// </summary>
        internal int WiFiNetworkWepKeyIndex { get; set; } = 0;

        /// <summary>
        /// Stores the time that the data was received from the hub.
        /// </summary>
        internal DateTime DataRevievedTime { get; set; } = DateTime.Now;

        /// <summary>
        /// Default Constructor
        /// </summary>
        internal HubInfo() { }

        /// <summary>
        /// Parsing constructor
        /// </summary>
        /// <param name="data">The CMD IP result without the ;CMD suffix</param>
        internal HubInfo(List<string> data)
        {
            // Each reply line carries an 11-character label ahead of its value, so every field is
            // read from index 11 on; a line shorter than 11 characters throws
            // ArgumentOutOfRangeException.
            int startIdx = 11;
            int i = 0;
            // A fixed invariant format so the WEP key index parses the same whatever the machine's
            // culture is.
            NumberFormatInfo provider = new NumberFormatInfo
            {
                NegativeSign = "-",
                PositiveSign = "+",
                NumberDecimalSeparator = ".",
                NumberGroupSeparator = ","
            };

            // Lines are read strictly in the order the hub sends them, and i only moves forward,
            // so any line added or removed in the reply shifts every field after it.
            // Version needs at least a major and minor part, so a value such as "1.0.8" works but
            // a bare "1" throws.
            HubFirmwareVersion = new Version(data[i++].Substring(startIdx));

            // Only "1" means asleep; any other text, including an empty value, reads as awake.
            IsInSleepMode = data[i++].Substring(startIdx) == "1";
            // A malformed address throws FormatException and aborts the whole parse.
            WiredIPAddress = IPAddress.Parse(data[i++].Substring(startIdx));

            //Firmware older than 1.0.8 doesn't send this line.
            if(HubFirmwareVersion >= new Version("1.0.8"))
            {
                // Here "0" is read as DHCP on, the reverse of the "1" = true rule the other flags
                // use.
                IsDHCPOn = data[i++].Substring(startIdx) == "0";
            }

            // This line's position depends on the version check above: on firmware below 1.0.8 it
            // is the fourth line, otherwise the fifth.
            WiFiModuleAttached = data[i++].Substring(startIdx) == "1";
            WiFiModuleConnected = data[i++].Substring(startIdx) == "1";

            // When the module is not connected the reply is taken to stop here, so the Wi-Fi
            // fields are reset to defaults rather than read; WiFiIPAddress keeps its earlier
            // value.
            if (!WiFiModuleConnected)
            {
                WiFiFirmwareVersion = new Version(0, 0, 0, 0);
                WifiModFirmwareVersionOk = false;
                WiFiNetworkSSID = string.Empty;
                WiFiNetworkSecurityMode = string.Empty;
                WiFiNetworkSecurityKey = string.Empty;
                WiFiNetworkWepKeyIndex = 0;
            }
            else
            {
                // The Wi-Fi module version is parsed the same way as the hub version and throws on
                // the same malformed input.
                WiFiFirmwareVersion = new Version(data[i++].Substring(startIdx));

                WifiModFirmwareVersionOk = data[i++].Substring(startIdx) == "1";

                // The SSID is kept exactly as sent, spaces included, because only the 11-character
                // label is cut off.
                WiFiNetworkSSID = data[i++].Substring(startIdx);
                WiFiIPAddress = IPAddress.Parse(data[i++].Substring(startIdx));
                WiFiNetworkSecurityMode = data[i++].Substring(startIdx);
                WiFiNetworkSecurityKey = data[i++].Substring(startIdx);
                // The last field is read with data[i] and not data[i++], since no later line is
                // read.
                WiFiNetworkWepKeyIndex = int.Parse(data[i].Substring(startIdx), provider);
            }

            // Set after parsing, so an exception partway through never produces an object with a
            // fresh timestamp.
            DataRevievedTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Used to store the results of the GETHIP command.
    /// </summary>
    public class HubIPSettings : IPSettings
    {
        /// <summary>
        /// Stores the time that the data was received from the hub.
        /// </summary>
        internal DateTime DataRevievedTime { get; set; } = DateTime.Now;

        /// <summary>
        /// Default Constructor
        /// </summary>
        internal HubIPSettings() { }

        /// <summary>
        /// Parsing constructor
        /// </summary>
        /// <param name="data">The results out the GETHIP command without the ; suffix.</param>
        internal HubIPSettings(List<string> data)
        {
            // The replies are "key = value" lines, and values are looked up by key, so line order
            // does not matter here, unlike the CMD IP parse.
            var dataParser = new DataParser(data, " = ");

            // Keys must match the hub's padded labels exactly, trailing and double spaces
            // included, such as "Gateway " and "DHCP  On".
            IP = IPAddress.Parse(dataParser.GetDataFromKey("Curr. IP"));
            Mask = IPAddress.Parse(dataParser.GetDataFromKey("Cur Mask"));
            Gateway = IPAddress.Parse(dataParser.GetDataFromKey("Gateway "));
            DNS1 = IPAddress.Parse(dataParser.GetDataFromKey("Pri. DNS"));
            DNS2 = IPAddress.Parse(dataParser.GetDataFromKey("Sec. DNS"));
            StaticIP = IPAddress.Parse(dataParser.GetDataFromKey("Def. IP "));
            StaticMask = IPAddress.Parse(dataParser.GetDataFromKey("Def.Mask"));
            // Only a value of 1 turns DHCP on; a value that is not a number makes Convert.ToInt32
            // throw FormatException.
            DHCP = (Convert.ToInt32(dataParser.GetDataFromKey("DHCP  On")) == 1);
            NetBIOS = dataParser.GetDataFromKey("NetBIOS ");
            MAC = dataParser.GetDataFromKey("MAC Addr");
            DataRevievedTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Used to store the results of the GETWIP command which is only
    /// valid if there is a valid Wi-Fi module connected to it.
    /// </summary>
    public class WiFiIPSettings : IPSettings
    {
        /// <summary>
        /// Stores the time that the data was received from the hub.
        /// </summary>
        internal DateTime DataRevievedTime { get; set; } = DateTime.Now;

        /// <summary>
        /// Default Constructor
        /// </summary>
        internal WiFiIPSettings() { }

        /// <summary>
        /// Parsing constructor.
        /// </summary>
        /// <param name="data">The results out the GETWIP command without the ; suffix.</param>
        internal WiFiIPSettings(List<string> data)
        {
            // Same keys and rules as the hub parse, plus the extra "Config M" line that only the
            // Wi-Fi reply has.
            var dataParser = new DataParser(data, " = ");

            IP = IPAddress.Parse(dataParser.GetDataFromKey("Curr. IP"));
            Mask = IPAddress.Parse(dataParser.GetDataFromKey("Cur Mask"));
            Gateway = IPAddress.Parse(dataParser.GetDataFromKey("Gateway "));
            DNS1 = IPAddress.Parse(dataParser.GetDataFromKey("Pri. DNS"));
            DNS2 = IPAddress.Parse(dataParser.GetDataFromKey("Sec. DNS"));
            StaticIP = IPAddress.Parse(dataParser.GetDataFromKey("Def. IP "));
            StaticMask = IPAddress.Parse(dataParser.GetDataFromKey("Def.Mask"));
            DHCP = (Convert.ToInt32(dataParser.GetDataFromKey("DHCP  On")) == 1);
            NetBIOS = dataParser.GetDataFromKey("NetBIOS ");
            MAC = dataParser.GetDataFromKey("MAC Addr");
            // As with DHCP, only 1 sets Config; any other number clears it.
            Config = (Convert.ToInt32(dataParser.GetDataFromKey("Config M")) == 1);
            DataRevievedTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Stores a Wi-Fi network found from a Wi-Ficommand
    /// </summary>
    public class WiFiScan : WiFiScanResult
    {
        /// <summary>
        /// Constructor
        /// </summary>
        internal WiFiScan() { }

        /// <summary>
        /// Parsing constructor
        /// </summary>
        /// <param name="data"></param>
        internal WiFiScan(List<string> data)
        {
            // One call returns a single network at index "SC Index" out of "NetCount" found, so a
            // full list needs one call per index.
            var dataParser = new DataParser(data, " = ");

            CurrentNetworkIndex = Convert.ToInt32(dataParser.GetDataFromKey("SC Index"));
            ScanID = Convert.ToInt32(dataParser.GetDataFromKey("Scan  ID"));
            FoundNetworkCount = Convert.ToInt32(dataParser.GetDataFromKey("NetCount"));
            // SSIDs come from nearby networks and may hold any byte, so characters that XML cannot
            // hold are dropped before the name is stored; the other fields are numbers and go
            // through Convert.ToInt32.
            IndexedNetworkSSID = RemoveTroublesomeCharacters(dataParser.GetDataFromKey("ScanSSID"));
            IndexedNetworkSecurityMode = Convert.ToInt32(dataParser.GetDataFromKey("Sec Mode"));
            IndexedNetworkType = Convert.ToInt32(dataParser.GetDataFromKey("Net Type"));
            IndexedNetworkSignalStrengh = Convert.ToInt32(dataParser.GetDataFromKey("Sig  Str"));

            DataRevievedTime = DateTime.Now;
        }

        /// <summary>
        /// This function checks each character in the string to see if it's
        /// XML compliant. Removing it if it's not.
        /// </summary>
        /// <param name="inString"></param>
        /// <returns></returns>
        private static string RemoveTroublesomeCharacters(string inString)
        {
            // Null is passed through as null rather than turned into an empty string.
            if (inString == null) return null;

            StringBuilder newString = new StringBuilder();
            char ch;

            // Each char is tested on its own, so both halves of a surrogate pair fail IsXmlChar
            // and are dropped, which removes characters outside the Basic Multilingual Plane.
            for (int i = 0; i < inString.Length; i++)
            {
                ch = inString[i];
                // keep only characters that are valid in XML
                if (System.Xml.XmlConvert.IsXmlChar(ch))
                {
                    newString.Append(ch);
                }
            }
            return newString.ToString();
        }

    }
}

namespace Jalrobex.FocusLynx
{
    /// <summary>
    /// The different types of controllers.
    /// </summary>
    public enum Controllers
    {
        /// <summary>
        /// Explicit values starting at 0, so casting a number to the enum gives the same member
        /// even if the order changes.
        /// </summary>
        FocusLynx = 0,
        LSI = 1,
        ThirdLynx = 2
    }

    /// <summary>
    /// The focusers that a hub can drive.
    /// </summary>
    public enum Focusers
    {
        /// <summary>
        /// Zero-based here, while FocuserNumber in TorriTor uses 1 and 2; converting between them
        /// needs an offset of one.
        /// </summary>
        Focuser1 = 0,
        Focuser2 = 1
    }

    /// <summary>
    /// Specifies the different capabilities
    /// that the different types of hubs can
    /// have.
    /// </summary>
    public interface IHubFeatures
    {
        /// <summary>
        /// Gets the controller type of the device.
        /// </summary>
        Controllers Controller { get; }

        /// <summary>
        /// Gets whether or not this hub uses Wi-Fi.
        /// </summary>
        bool SupportsWiFi { get; }

        /// <summary>
        /// Gets whether or not this hub uses Ethernet.
        /// </summary>
        bool SupportsEthernet { get; }

        /// <summary>
        /// Gets whether or not this hub has a hand controller.
        /// </summary>
        bool HandController { get; }

        /// <summary>
        /// Gets whether or not this hub supports a second focuser.
        /// </summary>
        bool SupportsFocuser2 { get; }
    }
}
