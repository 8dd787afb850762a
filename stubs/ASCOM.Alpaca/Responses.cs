// Stand-in for the ASCOM Alpaca library's response types, which no package registry here
// serves. Only the types and constructors this program calls are written; each field carries the
// Alpaca API's name, whatever naming the host's JSON options give.
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ASCOM.Alpaca.Responses
{
    /// <summary>
    /// The fields every Alpaca answer carries.
    /// </summary>
    public abstract class Response
    {
        [JsonPropertyName("ClientTransactionID")]
        public uint ClientTransactionID { get; set; }

        [JsonPropertyName("ServerTransactionID")]
        public uint ServerTransactionID { get; set; }

        [JsonPropertyName("ErrorNumber")]
        public int ErrorNumber { get; set; }

        [JsonPropertyName("ErrorMessage")]
        public string ErrorMessage { get; set; } = string.Empty;
    }

    /// <summary>
    /// An answer that carries no value, such as that of a command or of an error.
    /// </summary>
    public class MethodResponse : Response
    {
    }

    /// <summary>
    /// An answer that carries a value.
    /// </summary>
    public abstract class ValueResponse<T> : Response
    {
        protected ValueResponse()
        {
        }

        protected ValueResponse(uint clientTransactionID, uint serverTransactionID, T value)
        {
            ClientTransactionID = clientTransactionID;
            ServerTransactionID = serverTransactionID;
            Value = value;
        }

        [JsonPropertyName("Value")]
        public T Value { get; set; }
    }

    public class BoolResponse : ValueResponse<bool>
    {
    }

    public class IntResponse : ValueResponse<int>
    {
    }

    public class DoubleResponse : ValueResponse<double>
    {
    }

    public class StringResponse : ValueResponse<string>
    {
    }

    public class StringListResponse : ValueResponse<IList<string>>
    {
    }

    /// <summary>
    /// An answer whose Value is a list of integers.
    /// </summary>
    public class IntListResponse : ValueResponse<List<int>>
    {
        public IntListResponse(uint clientTransactionID, uint serverTransactionID, List<int> value)
            : base(clientTransactionID, serverTransactionID, value)
        {
        }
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

        [JsonPropertyName("ServerName")]
        public string ServerName { get; set; }

        [JsonPropertyName("Manufacturer")]
        public string Manufacturer { get; set; }

        [JsonPropertyName("ManufacturerVersion")]
        public string ManufacturerVersion { get; set; }

        [JsonPropertyName("Location")]
        public string Location { get; set; }
    }

    public class AlpacaDescriptionResponse : ValueResponse<AlpacaDeviceDescription>
    {
        public AlpacaDescriptionResponse(uint clientTransactionID, uint serverTransactionID, AlpacaDeviceDescription value)
            : base(clientTransactionID, serverTransactionID, value)
        {
        }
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

        [JsonPropertyName("DeviceName")]
        public string DeviceName { get; set; }

        [JsonPropertyName("DeviceType")]
        public string DeviceType { get; set; }

        [JsonPropertyName("DeviceNumber")]
        public int DeviceNumber { get; set; }

        [JsonPropertyName("UniqueID")]
        public string UniqueID { get; set; }
    }

    public class AlpacaConfiguredDevicesResponse : ValueResponse<List<AlpacaConfiguredDevice>>
    {
        public AlpacaConfiguredDevicesResponse(uint clientTransactionID, uint serverTransactionID, List<AlpacaConfiguredDevice> value)
            : base(clientTransactionID, serverTransactionID, value)
        {
        }
    }
}
