// Stand-in for the ASCOM Alpaca library's response types, which no package registry here
// serves. Only the types and constructors this program calls are written; each carries the
// Alpaca API's field names.
using System.Collections.Generic;

namespace ASCOM.Alpaca.Responses
{
    /// <summary>
    /// The fields every Alpaca answer carries.
    /// </summary>
    public abstract class Response
    {
        public uint ClientTransactionID { get; set; }

        public uint ServerTransactionID { get; set; }

        public int ErrorNumber { get; set; }

        public string ErrorMessage { get; set; } = string.Empty;
    }

    /// <summary>
    /// An answer whose Value is a list of integers.
    /// </summary>
    public class IntListResponse : Response
    {
        public IntListResponse(uint clientTransactionID, uint serverTransactionID, List<int> value)
        {
            ClientTransactionID = clientTransactionID;
            ServerTransactionID = serverTransactionID;
            Value = value;
        }

        public List<int> Value { get; set; }
    }

    /// <summary>
    /// The server's description, as management/v1/description gives it.
    /// </summary>
    public class AlpacaDeviceDescription
    {
        public AlpacaDeviceDescription(string serverName, string manufacturer, string manufacturerVersion, string location)
        {
            ServerName = serverName;
            Manufacturer = manufacturer;
            ManufacturerVersion = manufacturerVersion;
            Location = location;
        }

        public string ServerName { get; set; }

        public string Manufacturer { get; set; }

        public string ManufacturerVersion { get; set; }

        public string Location { get; set; }
    }

    public class AlpacaDescriptionResponse : Response
    {
        public AlpacaDescriptionResponse(uint clientTransactionID, uint serverTransactionID, AlpacaDeviceDescription value)
        {
            ClientTransactionID = clientTransactionID;
            ServerTransactionID = serverTransactionID;
            Value = value;
        }

        public AlpacaDeviceDescription Value { get; set; }
    }

    /// <summary>
    /// One device served here, as management/v1/configureddevices lists it.
    /// </summary>
    public class AlpacaConfiguredDevice
    {
        public AlpacaConfiguredDevice(string deviceName, string deviceType, int deviceNumber, string uniqueID)
        {
            DeviceName = deviceName;
            DeviceType = deviceType;
            DeviceNumber = deviceNumber;
            UniqueID = uniqueID;
        }

        public string DeviceName { get; set; }

        public string DeviceType { get; set; }

        public int DeviceNumber { get; set; }

        public string UniqueID { get; set; }
    }

    public class AlpacaConfiguredDevicesResponse : Response
    {
        public AlpacaConfiguredDevicesResponse(uint clientTransactionID, uint serverTransactionID, List<AlpacaConfiguredDevice> value)
        {
            ClientTransactionID = clientTransactionID;
            ServerTransactionID = serverTransactionID;
            Value = value;
        }

        public List<AlpacaConfiguredDevice> Value { get; set; }
    }
}
