/*
 * Plain data holders. SelectableFocuser groups a description, a default FocuserType, its subtypes
 * and a tooltip for choosing a focuser. FocuserType describes one focuser model: designator, step
 * size, maker and power mode. IPSettings holds a network configuration, and WiFiScanResult holds
 * one entry of a WiFi scan. The only logic is SupportLevelString, which maps the maker to display
 * text.
 */
using System.Net;
using Jalrobex.FocusLynx.Hub.HubDataTypes;
using Newtonsoft.Json;

namespace TorriTor
{
    public class SelectableFocuser
    {
        public string Description { get; internal set; }
        public FocuserType Default { get; private set; }
        public System.Collections.Generic.List<FocuserType> SubTypes { get; private set; }
        public string ToolTip { get; internal set; }

        /// <summary>
        /// The list reference is stored as given, so later changes to the caller's list show up in
        /// SubTypes.
        /// </summary>
        public SelectableFocuser(string _description, FocuserType _default, System.Collections.Generic.List<FocuserType> _types, string _tooltip)
        {
            Description = _description;
            Default = _default;
            SubTypes = _types;
            ToolTip = _tooltip;
        }
    }

    public class FocuserType
    {
        public FocuserType(){}    //  for serialization

        /// <summary>
        /// When omitted, Support and PowerMode both default to None.
        /// </summary>
        public FocuserType(string _designator, string _description, double _stepSize, string _longDescription, MadeBy _level = MadeBy.None, Mode _mode = Mode.None)
        {
            Designator = _designator;
            Description = _description;
            StepSize = _stepSize;
            LongDescription = _longDescription;
            Support = _level;
            PowerMode = _mode;
        }

        public string Designator { get; set; }

        public string Description { get; set; }

        public double StepSize { get; set; }

        public string LongDescription { get; set; }

        public MadeBy Support { get; set; }

        /// <summary>
        /// The private setter means only the constructor gives it a value; the parameterless
        /// constructor leaves it at its default.
        /// </summary>
        public Mode PowerMode { get; private set; }

        /// <summary>
        /// Maps Support to display text; None and any value not listed here both give "None".
        /// </summary>
        public string SupportLevelString {
            get{
                switch (Support)
                {
                    case MadeBy.Jalrobex:
                        return "Jalrobex, Inc.";
                    case MadeBy.Starlight:
                        return "Starlight Instruments";
                    case MadeBy.HubOnly:
                        return "Jalrobex, Hub Only";
                    default:            // includes None
                        break ;
                }
                return "None";
            }
    }
    }

    public class IPSettings
    {
        /// <summary>
        /// Every address property starts from the same parsed default and DHCP starts enabled, so a
        /// fresh object is complete before anything is filled in.
        /// </summary>
        public IPAddress IP { get; set; } = IPAddress.Parse("254.169.1.1");
        public IPAddress Mask { get; set; } = IPAddress.Parse("254.169.1.1");
        public IPAddress Gateway { get; set; } = IPAddress.Parse("254.169.1.1");
        public IPAddress DNS1 { get; set; } = IPAddress.Parse("254.169.1.1");
        public IPAddress DNS2 { get; set; } = IPAddress.Parse("254.169.1.1");
        public IPAddress StaticIP { get; set; } = IPAddress.Parse("254.169.1.1");
        public IPAddress StaticMask { get; set; } = IPAddress.Parse("254.169.1.1");

        public bool DHCP { get; set; } = true;
        public string NetBIOS { get; set; } = string.Empty;
        public string MAC { get; set; } = string.Empty;
        public bool Config { get; set; } = false;
    }

    public class WiFiScanResult
    {
        /// <summary>
        /// Versions are kept as strings here, unlike HubVersions, which parses them into Version
        /// objects.
        /// </summary>
        public string HubFirmwareVersion { get; set; } = "0.0.0";
        public string WiFiFirmwareVersion { get; set; } = "0.0.0";
        public int CurrentNetworkIndex { get; set; } = 0;
        public int ScanID { get; set; } = 0;
        public int FoundNetworkCount { get; set; } = 0;
        public string IndexedNetworkSSID { get; set; } = string.Empty;
        public int IndexedNetworkSecurityMode { get; set; } = 0;
        public int IndexedNetworkType { get; set; } = 0;
        public int IndexedNetworkSignalStrengh { get; set; } = 0;
        /// <summary>
        /// Set when the object is created.
        /// </summary>
        public System.DateTime DataRevievedTime { get; set; } = System.DateTime.Now;        
    }
}
