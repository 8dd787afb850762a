/*
 * Declares what a hub connection must offer: connecting and disconnecting, a connected flag,
 * sending strings with or without a response event, and a timeout event.
 */
namespace FocusLynx.DataTypes
{
    internal interface ICommunicatorAsync
    {
        event ConnectionTimeoutHandler ConnectionTimeout;

        int TimeoutCounter { get; set; }

        void CreateAndConnect();

        bool IsConnected { get; }

        void DisconnectAndNullify();

        void SendCmdString(string s);

        void SendString(string p, FocuserManualResetEvent responseEvent);

        bool AutoRefreshDeviceInfo { get; set; }

        string[] AvailibleConnectionStrings { get; }

    }
}
