/*
 * Drives a two-focuser hub over a serial, wired-network or WiFi link. It builds one communicator
 * object for the chosen link, subscribes its own parse handlers and both Focuser objects' handlers
 * to that communicator's reply events, and caches each parsed reply for the properties to read.
 * Commands go out through SendCommand, which blocks on a per-command wait handle and counts
 * consecutive timeouts; ConnectHub instead sends a fixed query sequence and waits on
 * AutoResetEvents that the parse handlers set. Link type, port, address and controller choice
 * persist through an ISettingsProvider, and a timer-driven state machine pulls WiFi scan results
 * one network at a time.
 */
using Jalrobex.FocusLynx;
using Jalrobex.FocusLynx.Hub;
using Jalrobex.FocusLynx.Hub.HubDataTypes;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Threading;
using System.Timers;
using CrossCOM.Utilities;
using FocusLynx.DataTypes;
using Newtonsoft.Json;

namespace TorriTor
{
    public class HubRev3
    {
        public JsonDeviceTypes jsonDeviceTypes { get; set; }
        
        /// <summary>
        /// Shape used to deserialize the JSON value of the "Devices" key in ParseDeviceTypes: an
        /// object whose "devs" member is an array of designator strings.
        /// </summary>
        public class JsonDeviceTypes
        {
            public string[] devs { get; set; }
        }

        /// <summary>
        /// Profiles the hub reports it can drive. ParseDeviceTypes fills it from the device reply,
        /// and ConnectHub falls back to the full profile list when it is still empty after a
        /// successful handshake.
        /// </summary>
        public List<SelectableFocuser> AvailibleDevices { get; internal set; } = new List<SelectableFocuser>();

        #region Constants, fields, & Properties

        /// <summary>
        /// Keys under which the link type, COM port, IP address and controller ID are stored in
        /// SettingsStorage; the constructor and SetupFocuserCommunicator read them back.
        /// </summary>
        private const string pConnMeth = "ConnectionMethod";
        private const string pCOMPortName = "COM Port Name";
        private const string pIPAddress = "IP Address";
        /// <summary>
        /// TCP ports handed to the Ethernet communicator: the wired link uses the first and the
        /// WiFi link the second, with the same stored IP address.
        /// </summary>
        private const string pWiredEthPort = "9760";
        private const string pWiFiEthPort = "9761";
        private const string pControllerID = "ControllerID";
        internal const string NoDeviceType = "ZZ";
        /// <summary>
        /// Milliseconds SendCommand waits for a reply by default; ConnectHub uses it for the first
        /// handshake query and 4000 for the rest.
        /// </summary>
        internal const int CMD_RESPONSE_TIMEOUT = 2000;

        /// <summary>
        /// The single active link object. SetupFocuserCommunicator replaces it whenever the
        /// connection method changes or a network reconnect is tried, so other members must not
        /// keep their own reference to it.
        /// </summary>
        internal HubCommunicatorAsync focuserCommunicator;
        private ConnectionMethods connectionMethod = ConnectionMethods.Serial;

        internal ISettingsProvider SettingsStorage { get; private set; }

        /// <summary>
        /// Changing the method rebuilds the communicator, so it is refused while connected. A
        /// storage failure is only logged: the new method still takes effect for this session but
        /// will not be restored by the next constructor.
        /// </summary>
        public ConnectionMethods ConnectionMethod
        {
            get { return connectionMethod; }
            set
            {
                Logging.Logger.LogMessage($"Setting Connection method to {value.ToString()}", LogEventLevel.Info);
                // Returning early here avoids tearing down and rebuilding a communicator that
                // already matches the requested link.
                if (value == connectionMethod)
                {
                    Logging.Logger.LogMessage($"New connection method was same as current connection method. No action taken.", LogEventLevel.Info);
                    return;

                }

                if (focuserCommunicator.IsConnected) throw new InvalidOperationException("Focuser hub must be disconnected to change connection method.");
                connectionMethod = value;
                try
                {
                    SettingsStorage.SetSetting(pConnMeth, value.ToString());

                }
                catch (Exception ex)
                {

                    Logging.Logger.LogMessage(ex);
                }
                // Replaces the communicator with one for the new link and moves every reply-event
                // subscription over to it.
                SetupFocuserCommunicator();

            }
        }

        public Focuser Focuser1 { get; private set; }
        public Focuser Focuser2 { get; private set; }

        /// <summary>
        /// Reports false for the whole of ConnectHub, because Connecting is set then, and true
        /// while HandleConnectionTimeout is retrying, so callers see a network link as still
        /// present during reconnection attempts.
        /// </summary>
        public bool IsHubConnected
        {
            get
            {
                //Test to make sure we are ok to use this method
                if (focuserCommunicator == null) return false;

                //if we are supposed to be connecting return false
                if (Connecting)
                {
                    return false;
                }
                

                //If we are connected, or trying to reconnect return true
                return (focuserCommunicator.IsConnected || ReconnectInProgress);
            }
        }

        public bool Focuser1Connected { get; set; }
        public bool Focuser2Connected { get; set; }

        /// <summary>
        /// Set only for the duration of ConnectHub and cleared in its finally block, so it is false
        /// again whether the handshake succeeds or throws.
        /// </summary>
        private bool Connecting { get; set; } = false;

        public int InstanceID { get; private set; }

        /// <summary>
        /// The hub-wide LED level is read from focuser 1's cached configuration; SetLEDBrightness
        /// writes to the same place after a successful command.
        /// </summary>
        public int LedBrightness => Focuser1.LastFocuserConfig.LedBrightness;

        /// <summary>
        /// These read LastHubInfo, the snapshot built from the last hub-info reply, and send
        /// nothing. Before the first connect they return whatever a default-constructed HubInfo
        /// holds.
        /// </summary>
        public Version FirmwareVersion => LastHubInfo.HubFirmwareVersion;

        public bool IsInSleepMode => LastHubInfo.IsInSleepMode;
        public System.Net.IPAddress WiredIPAddress => LastHubInfo.WiredIPAddress;
        public bool WiFiModuleAttached => LastHubInfo.WiFiModuleAttached;
        public bool WiFiModuleConnected => LastHubInfo.WiFiModuleConnected;
        public Version WiFiFirmwareVersion => LastHubInfo.WiFiFirmwareVersion;
        public bool WiFiFirmwareVersionOk => LastHubInfo.WifiModFirmwareVersionOk;

        /// <summary>
        /// Reading returns the cached value, while assigning sends the new value to the hub
        /// immediately through SetWiFiNetworkSSID. The cache is not updated until the next hub-info
        /// reply.
        /// </summary>
        public string WiFiNetworkSSID
        {
            get
            {
                return LastHubInfo.WiFiNetworkSSID;
            }
            set
            {
                SetWiFiNetworkSSID(value);
            }
        }
        public System.Net.IPAddress WiFiIPAddress => LastHubInfo.WiFiIPAddress;

        public string WiFiNetworkSecurityMode
        {
            get { return LastHubInfo.WiFiNetworkSecurityMode; }
            set { SetWiFiNetworkSecurityMode(value); }
        }

        public string WiFiNetworkSecurityKey
        {
            get { return LastHubInfo.WiFiNetworkSecurityKey; }
            set { SetWiFiNetworkSecurityKey(value); }
        }

        public int WiFiNetworkWepKeyIndex
        {
            get { return LastHubInfo.WiFiNetworkWepKeyIndex; }
            set { SetWiFiNetworkWepKeyIndex(value); }
        }

        /// <summary>
        /// Checks run in order and the first failing one wins. For example, a module that is
        /// attached but reports an unsupported firmware returns the firmware message even if it is
        /// also not connected.
        /// </summary>
        public string WiFiStatus
        {
            get
            {
                if (!WiFiModuleAttached)
                {
                    return "WiFi Module Not Attached";
                }
                if (!WiFiFirmwareVersionOk)
                {
                    return "Incompatible Firmware Version";
                }
                if (!WiFiModuleConnected)
                {
                    return "Communication Problem";
                }
                return "Connected and Functioning Properly";
            }
        }

        /// <summary>
        /// The new name is stored on the current communicator and in settings, and is refused while
        /// connected. A storage failure is logged and the name still applies to this communicator.
        /// </summary>
        public string COMPortName
        {
            get { return focuserCommunicator.ComPortName; }
            set
            {
                if (focuserCommunicator.IsConnected) throw new InvalidOperationException("You cannot change the COM Port Name while the hub is connected.");
                Logging.Logger.LogMessage($"Setting COM Port to {value} and storing in profile.", LogEventLevel.Info);
                focuserCommunicator.ComPortName = value;
                try
                {
                    SettingsStorage.SetSetting(pCOMPortName, value);

                }
                catch (Exception ex)
                {

                    Logging.Logger.LogMessage(ex);
                }

            }
        }

        public bool DHCPOn => LastHubInfo.IsDHCPOn;

        /// <summary>
        /// Starts the scan state machine: it marks the state Scanning, records the start time and
        /// starts the 250 ms timer before sending the scan request. OnTimedEvent does nothing until
        /// five seconds have passed, which gives the module time to finish scanning before results
        /// are read.
        /// </summary>
        public void PerformWiFiScan()
        {
            if (!WiFiModuleAttached)
            {
                throw new Exception("The WiFi module must be attached in order to use the WiFi scanner.");
            }
            // With System.Version, a module reporting 1.0.9 is refused and 1.1.0 or anything later
            // passes.
            if (WiFiFirmwareVersion < new Version("1.1.0"))
            {
                throw new Exception(
                    "Your WiFi module firmware does not support the scanner feature. Please contact Jalrobex Support (support@company.example) for assistance upgrading.");
            }
            loadstate = NetworkLoadStates.Scanning;
            WiFiScanInProgress = true;
            ScanStartTime = DateTime.Now;
            ScanTimer.Start();
            // Results from an earlier scan are dropped so that the duplicate check and the count
            // check in LoadNextResult only see this scan.
            FoundNetworks.Clear();
            string cmd = "<F1WIFISCAN>";
            SendCommand(cmd, CmdResponseOptions.SET, "requesting a WiFi scan", CMD_RESPONSE_TIMEOUT);

        }

        /// <summary>
        /// Asks the hub to move its scan buffer to the next network. It blocks up to
        /// CMD_RESPONSE_TIMEOUT and goes through the shared timeout counting in HandleTimeoutEvent.
        /// </summary>
        public void AdvanceNetworkBuffer()
        {
            string cmd = "<F1LOADNET>";
            SendCommand(cmd, CmdResponseOptions.SET, "requesting loading the next scan into the buffer", CMD_RESPONSE_TIMEOUT);

        }

        /// <summary>
        /// Sends without a wait handle; completion is detected by ParseScanResponse clearing
        /// ScanLocked. The flag is set before sending so that a fast reply clearing it cannot be
        /// overwritten afterwards.
        /// </summary>
        public void GetTheBufferedNetwork()
        {
            string cmd = "<F1GETNET>";
            ScanLocked = true;
            focuserCommunicator.SendString(cmd, null);

        }

        #region IP Connections

        /// <summary>
        /// Reads and writes the address on the current communicator's endpoint. IPAddress.Parse
        /// throws FormatException for text that is not an address, before anything is stored.
        /// </summary>
        public string SavedIPAddress
        {
            get { return focuserCommunicator.EthernetEndPoint.Address.ToString(); }
            set
            {
                focuserCommunicator.EthernetEndPoint.Address = IPAddress.Parse(value);
                try
                {
                    SettingsStorage.SetSetting(pIPAddress, value);

                }
                catch (Exception ex)
                {

                    Logging.Logger.LogMessage(ex);
                }
            }
        }

        public string[] AvailibleSerialPorts
        {
            get { return SerialCommunicatorAsync.AvailibleConnectionStrings; }
        }

        /// <summary>
        /// Copies matching addresses while holding the lock on the shared discovery cache and
        /// returns the copy, so the caller can enumerate the result without the lock. A device is
        /// listed here only when its discovery message has the hub marker text and lacks the WiFi
        /// text.
        /// </summary>
        public List<string> AvailibleEthernetIPs
        {
            get
            {
                var ips = new List<string>();

                lock (NetworkDiscovery.CachedDevices)
                {
                    foreach (var cacheddevice in NetworkDiscovery.CachedDevices)
                    {
                        if (cacheddevice.Message.Contains("FOCUSLYNX") && !cacheddevice.Message.Contains("WIFI"))
                        {
                            ips.Add(cacheddevice.Address.ToString());
                        }
                    }
                }
                return ips;
            }
        }

        /// <summary>
        /// Lists devices whose discovery message has either of the two WiFi marker strings. A
        /// device is never listed both here and in AvailibleEthernetIPs, because that list excludes
        /// any message containing WIFI.
        /// </summary>
        public List<string> AvailibleWiFiIPs
        {
            get
            {
                var ips = new List<string>();

                lock (NetworkDiscovery.CachedDevices)
                {
                    foreach (var cacheddevice in NetworkDiscovery.CachedDevices)
                    {
                        if (cacheddevice.Message.Contains("OPTECWIFI") ||cacheddevice.Message.Contains("WIFIFOCUSLYNX"))
                        {
                            ips.Add(cacheddevice.Address.ToString());
                        }
                    }
                }
                return ips;
            }
        }

        #endregion


        #region WiFi Scan

        /// <summary>
        /// Runs on every 250 ms tick of ScanTimer. The first tick after the five-second mark moves
        /// from Scanning to Started by advancing the buffer; each later tick steps LoadNextResult
        /// once.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            //if scan was initiated more than 5 seconds ago, we? give up, a
            //assume it has timeed out, so read whatever is in the buffer.
            if (ScanStartTime.AddSeconds(5) < DateTime.Now)
            {
                if (WiFiScanInProgress)
                {
                    // The flag is cleared before the advance, which can block for up to two
                    // seconds, so ticks meanwhile do not advance the buffer again.
                    loadstate = NetworkLoadStates.Started;
                    WiFiScanInProgress = false;
                    AdvanceNetworkBuffer();
                }

                else
                {
                    // Each tick performs at most one state step, so a network takes about three
                    // ticks (Started, ScanLocked, LoadNext), or roughly 750 ms, once replies
                    // arrive promptly.
                    LoadNextResult();
                }
            }
        }


        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads, so two ticks can overlap;
        /// this lock keeps the state machine from being stepped by two threads at once.
        /// </summary>
        private object lockscan = new object();

        /// <summary>
        /// Stepped state machine: Started requests the buffered network, ScanLocked waits until the
        /// reply arrives, and LoadNext either advances to the next network or finishes. The timer
        /// is stopped on entry and restarted at the end unless the state is Finished, so a slow
        /// step cannot queue extra ticks behind it.
        /// </summary>
        private void LoadNextResult()
        {
            ScanTimer.Stop();
            lock (lockscan)
            {
                switch (loadstate)
                {
                    case NetworkLoadStates.Started:
                        GetTheBufferedNetwork();
                        loadstate = NetworkLoadStates.ScanLocked;
                        break;
                    // While ScanLocked is still true the reply has not arrived, and the state is
                    // left unchanged so the next tick checks again.
                    case NetworkLoadStates.ScanLocked:
                        if (!ScanLocked)
                        {
                            //means we retrieved a network

                            //check to see if the total count is zero
                            if (LastWiFiScanResult.FoundNetworkCount == 0)
                            {
                                loadstate = NetworkLoadStates.Finished;
                                ScanTimer.Stop();
                                // No network was found, so the empty reply is not listed.
                                break;
                            }

                            //now see if we have found a duplicate network
                            if (!FoundNetworks.Where(v => v.CurrentNetworkIndex == LastWiFiScanResult.CurrentNetworkIndex).Any())
                            {//means we did not find a match, so add to the list
                                FoundNetworks.Add(LastWiFiScanResult);
                                //note how many total networks since this is the first item in the response
                                foundNetworkCount = LastWiFiScanResult.FoundNetworkCount;
                            }

                            //go to next
                            loadstate = NetworkLoadStates.LoadNext;

                        }
                        break;
                    // For example, with a reported count of 3 and two networks stored, 2 < 3
                    // advances the buffer and returns to Started; after the third network is
                    // stored, 3 < 3 is false and the scan finishes.
                    case NetworkLoadStates.LoadNext:

                        //check the buffer to see if we have accounted for all the networks
                        if (FoundNetworks.Count < foundNetworkCount)
                        {


                            //if so, advance the next
                            AdvanceNetworkBuffer();

                            loadstate = NetworkLoadStates.Started;
                        }
                        else
                        {
                            loadstate = NetworkLoadStates.Finished;
                            ScanTimer.Stop();
                        }


                        break;
                    case NetworkLoadStates.Finished:
                        break;
                }

            }
            if (loadstate != NetworkLoadStates.Finished)
            {
                ScanTimer.Start();
            }
        }

        /// <summary>
        /// Polling interval for the scan state machine. AutoReset keeps it firing until
        /// LoadNextResult stops it on Finished.
        /// </summary>
        System.Timers.Timer ScanTimer = new System.Timers.Timer { Interval = 250, AutoReset = true };

        /// <summary>
        /// Starts as Finished, so WiFiScanComplete reads true before any scan has been requested.
        /// </summary>
        private NetworkLoadStates loadstate = NetworkLoadStates.Finished;
        private DateTime ScanStartTime { get; set; }
        private bool WiFiScanInProgress { get; set; }
        /// <summary>
        /// Total network count reported by the current scan, written from LoadNextResult when a
        /// network is added and read by the LoadNext step. It is declared volatile because the
        /// timer steps run on pool threads.
        /// </summary>
        private volatile int foundNetworkCount = 99;

        public bool WiFiScanComplete
        {
            get { return (loadstate == NetworkLoadStates.Finished); }
        }

        /// <summary>
        /// Networks collected by the current scan. It is cleared by PerformWiFiScan and appended to
        /// from timer threads under lockscan.
        /// </summary>
        public List<WiFiScan> FoundNetworks = new List<WiFiScan>();

        #endregion

        #region Testing Stuff

        public void ClearSettings()
        {
            SettingsStorage.Clear();
        }

        #endregion
        
        /// <summary>
        /// Capability object for the connected controller type. SetControllerID replaces it from
        /// the stored ID at construction and from the board ID the hub reports during ConnectHub.
        /// </summary>
        public IHubFeatures HubController { get; private set; } = new FocusLynxClassic();

        #endregion

        #region Events
        /// <summary>
        /// Each handle is set by the matching parse handler when its reply arrives and is waited on
        /// by ConnectHub. AutoResetEvent clears itself after releasing one wait, so every query
        /// needs a fresh reply.
        /// </summary>
        private readonly AutoResetEvent hubInfoReceivedEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent scanReceivedEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent wiFiSettingsReceivedEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent wiredSettingsReceivedEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent deviceTypesReceivedEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent hubVersionReceivedEvent = new AutoResetEvent(false);
        #endregion

        #region hub statuses and settings
        /// <summary>
        /// Last parsed replies. Each parse handler swaps in a whole new object rather than changing
        /// fields, so a reader sees either the old snapshot or the new one.
        /// </summary>
        internal HubInfo LastHubInfo { get; private set; } = new HubInfo();
        public WiFiScan LastWiFiScanResult { get; private set; } = new WiFiScan();
        public WiFiIPSettings LastWiFiIPSettings { get; private set; } = new WiFiIPSettings();
        public HubIPSettings LastHubIPSettings { get; private set; } = new HubIPSettings();
        public List<string> DeviceTypes { get; private set; } = new List<string>();
        #endregion

        /// <summary>
        /// True from the moment GetTheBufferedNetwork sends its request until ParseScanResponse
        /// stores the reply.
        /// </summary>
        public bool ScanLocked { get; private set; } = false;

        #region timeout & error handling

        /// <summary>
        /// First line of the most recent firmware error reply. HandleTimeoutEvent or
        /// HandleConnectionFailureReport consumes it and resets it to empty, and ConnectHub also
        /// clears it before the handshake.
        /// </summary>
        private volatile string errorCodeReceived = "";
        /// <summary>
        /// Consecutive timeouts seen by HandleTimeoutEvent; ClearTimeoutCount resets it after every
        /// successful reply.
        /// </summary>
        private volatile int timeoutCounter = 0;
        internal bool ReconnectInProgress { get; private set; } = false;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// device/instance constructor
        /// </summary>
        /// <param name="instanceID">instance, zero if single device</param>
        /// <param name="provider">settings provider</param>
        /// <param name="logger">logging provider</param>
        public HubRev3(int instanceID = 0, ISettingsProvider provider = null, ILoggingProvider logger = null)
        {
            // When no provider or logger is passed, an in-memory settings store and a console
            // logger are used instead.
            InstanceID = instanceID;
            
            
            if (provider ==null)
            {
                provider = new InternalDictionaySettings();
            }

            if (logger == null)
            {
                logger = new ConsoleLoggingProvider();
            }
            
            SettingsStorage = provider;

            Logging.Logger.LogMessage($"Constructing device {InstanceID} class.", LogEventLevel.Info);

            // An absent link-type setting means Serial. A stored value is parsed by name with
            // Enum.Parse, which throws for a name that is not a ConnectionMethods member, matching
            // the ToString form the setter writes.
            string savedConnMeth = SettingsStorage.GetSetting(pConnMeth);
            try
            {
                // The stored controller ID is applied without writing it back, and a missing value
                // falls back to the default name given here. Any exception is swallowed, so the
                // controller stays at its initial value.
                SetControllerID(SettingsStorage.GetSetting(pControllerID, "ThirdLynx"), save: false);
            }
            catch
            {
            }
            
            if (String.IsNullOrEmpty(savedConnMeth))
            {
                connectionMethod = ConnectionMethods.Serial;
            }
            else
            {
                this.connectionMethod = (ConnectionMethods)Enum.Parse(typeof(ConnectionMethods), savedConnMeth ?? ConnectionMethods.Serial.ToString());
            }
            
            
            // Both focusers must exist before SetupFocuserCommunicator, because that method
            // subscribes their parse handlers to the communicator's events.
            Focuser1 = new Focuser(FocuserNumber.ONE, hub: this);
            Focuser2 = new Focuser(FocuserNumber.TWO, hub: this);

            SetupFocuserCommunicator();

            // Subscribed once here; PerformWiFiScan and LoadNextResult only start and stop the
            // timer.
            ScanTimer.Elapsed += OnTimedEvent;
            
            //kick off the network scan
            try
            {
                // Starts background device discovery, whose cache feeds AvailibleEthernetIPs and
                // AvailibleWiFiIPs. A failure is logged and construction continues.
                new NetworkDiscovery();
            }
            catch (Exception exception)
            {
                Logging.Logger.LogMessage(exception);
            }
            
        }

        /// <summary>
        /// Tears down any existing communicator and builds a fresh one for ConnectionMethod, then
        /// subscribes every reply handler of the hub and both focusers. Handlers are removed before
        /// the old link is disconnected so it cannot deliver more replies into this hub, and
        /// failures in either teardown step are ignored so that the rebuild always runs.
        /// </summary>
        private void SetupFocuserCommunicator()
        {

            try
            {
                if (focuserCommunicator != null)
                {
                    focuserCommunicator.HubInfoReceived -= ParseHubInfo;
                    focuserCommunicator.WiFiIPSettingsReceived -= ParseWiFiIPSettings;
                    focuserCommunicator.WiredIPSettingsReceived -= ParseHubIPSettings;
                    focuserCommunicator.ScanResultReceived -= ParseScanResponse;
                    focuserCommunicator.FirmwareErrorOccurred -= FocuserCommunicator_FirmwareErrorOccurred;
                    focuserCommunicator.DeviceTypesRecieved -= ParseDeviceTypes;
                    focuserCommunicator.VersionDataRecieved -= ParseHubVersionData;

                    focuserCommunicator.Config1Received -= Focuser1.ParseConfigData;
                    focuserCommunicator.Config2Received -= Focuser2.ParseConfigData;
                    focuserCommunicator.Status1Received -= Focuser1.ParseStatusData;
                    focuserCommunicator.Status2Received -= Focuser2.ParseStatusData;
                    focuserCommunicator.TempComp1Received -= Focuser1.ParseTempCompData;
                    focuserCommunicator.TempComp2Received -= Focuser2.ParseTempCompData;
                    Logging.Logger.LogMessage($"Successfully removed event listeners for device {InstanceID}", LogEventLevel.Info);
                }

            }
            catch
            { }

            try
            {
                if (focuserCommunicator != null) focuserCommunicator.DisconnectAndNullify();
                focuserCommunicator = null;
            }
            catch
            {

            }



            // The fallbacks apply only when the stored value is null, so an empty stored string is
            // passed through unchanged.
            string comPort = SettingsStorage.GetSetting(pCOMPortName) ?? "COM1";
            string ipAddr = SettingsStorage.GetSetting(pIPAddress) ?? "192.168.1.100";

            // Any method other than the two network cases, including Serial, gets a serial
            // communicator.
            switch (ConnectionMethod)
            {
                default:
                    focuserCommunicator = new SerialCommunicatorAsync(comPort, Logging.Logger);
                    break;
                case ConnectionMethods.WiredEthernet:
                    focuserCommunicator = new EthernetCommunicatorAsync(ipAddr, pWiredEthPort, Logging.Logger);
                    break;
                case ConnectionMethods.WiFi:
                    focuserCommunicator = new EthernetCommunicatorAsync(ipAddr, pWiFiEthPort, Logging.Logger);
                    break;
            }
            
            focuserCommunicator.HubInfoReceived += ParseHubInfo;
            focuserCommunicator.WiFiIPSettingsReceived += ParseWiFiIPSettings;
            focuserCommunicator.WiredIPSettingsReceived += ParseHubIPSettings;
            focuserCommunicator.ScanResultReceived += ParseScanResponse;
            focuserCommunicator.FirmwareErrorOccurred += FocuserCommunicator_FirmwareErrorOccurred;
            focuserCommunicator.DeviceTypesRecieved += ParseDeviceTypes;
            focuserCommunicator.VersionDataRecieved += ParseHubVersionData;
            focuserCommunicator.Config1Received += Focuser1.ParseConfigData;
            focuserCommunicator.Config2Received += Focuser2.ParseConfigData;
            focuserCommunicator.Status1Received += Focuser1.ParseStatusData;
            focuserCommunicator.Status2Received += Focuser2.ParseStatusData;
            focuserCommunicator.TempComp1Received += Focuser1.ParseTempCompData;
            focuserCommunicator.TempComp2Received += Focuser2.ParseTempCompData;

            Logging.Logger.LogMessage($"Successfully added event listeners for device {InstanceID}", LogEventLevel.Info);
        }

        #endregion

        #region Methods
        #region Private Methods

        /// <summary>
        /// A pending firmware error takes priority: it is consumed and thrown immediately.
        /// Otherwise the post-increment lets calls pass while the count before incrementing is
        /// below 10. Trace: counts 0 through 9 return, and the eleventh consecutive timeout sees 10
        /// &lt; 10 false, disconnects and throws.
        /// </summary>
        internal void HandleTimeoutEvent()
        {

            Logging.Logger.LogMessage($"A timeout event occurred.", LogEventLevel.Major);

            if (errorCodeReceived != string.Empty)
            {
                string er = errorCodeReceived;
                errorCodeReceived = string.Empty;
                throw new InvalidOperationException("The device returned the following error in response to a received command. " + er);
            }

            if (timeoutCounter++ < 10) return; //if we have not exceeded our max timeouts, just ignore it for now

            //Force disconnection...
            focuserCommunicator.DisconnectAndNullify();
            throw new InvalidOperationException("Unable to communicate with device. The device has exceeded the maximum number of allowed consecutive timeouts. Please check your cables to ensure a good clean connection. If the problem continues please contact Jalrobex Technical Support.");
        }

        /// <summary>
        /// Sends a string and blocks until the response event returns
        /// </summary>
        /// <param name="cmd">The command to send</param>
        /// <param name="resp">The type of command - SET or GET</param>
        /// <param name="purpose">The purpose of the command for better understanding</param>
        /// <param name="responseTimeout">The response time out</param>
        internal void SendCommand(string cmd, CmdResponseOptions resp, string purpose, int responseTimeout = CMD_RESPONSE_TIMEOUT)
        {
            // The wait handle is passed to the communicator with the request, and its wait ends
            // when a reply signals it. On timeout the handle is marked as timed out before
            // HandleTimeoutEvent, which may throw.
            FocuserManualResetEvent waiter = new FocuserManualResetEvent(resp);
            focuserCommunicator.SendString(cmd, waiter);
            if (waiter.WaitOne(responseTimeout)) ClearTimeoutCount();
            else { waiter.SetTimeoutOccurred(); HandleTimeoutEvent(); }
        }

        /// <summary>
        /// With no handle this sends and returns at once, with no timeout check; with a handle it
        /// waits CMD_RESPONSE_TIMEOUT and applies the same timeout handling as the other overload.
        /// </summary>
        internal void SendCommand(string cmd, FocuserManualResetEvent responseEvent = null)
        {
            focuserCommunicator.SendString(cmd, responseEvent);
            if (responseEvent != null)
            {
                if (responseEvent.WaitOne(CMD_RESPONSE_TIMEOUT)) ClearTimeoutCount();
                else { responseEvent.SetTimeoutOccurred(); HandleTimeoutEvent(); }
            }

        }

        private void ParseHubInfo(object sender, EventArgs e)
        {
            Logging.Logger.LogMessage("Parsing HubInfo data", LogEventLevel.Debug);
            // Reply handlers receive the raw lines of one response and parse them into a new
            // snapshot object.
            var lines = (e as FocuserDataReceivedEventArgs).ReceivedLines;
            LastHubInfo = new HubInfo(lines);
            hubInfoReceivedEvent.Set();

        }


        private void ParseScanResponse(object sender, EventArgs e)
        {
            var lines = (e as FocuserDataReceivedEventArgs).ReceivedLines;
            LastWiFiScanResult = new WiFiScan(lines);
            // Clearing this flag is what lets the ScanLocked step of LoadNextResult accept the
            // reply.
            ScanLocked = false;
            scanReceivedEvent.Set();
        }

        private void ParseWiFiIPSettings(object sender, EventArgs e)
        {
            var lines = (e as FocuserDataReceivedEventArgs).ReceivedLines;
            LastWiFiIPSettings = new WiFiIPSettings(lines);
            wiFiSettingsReceivedEvent.Set();
        }


        private void ParseHubIPSettings(object sender, EventArgs e)
        {
            var lines = (e as FocuserDataReceivedEventArgs).ReceivedLines;
            LastHubIPSettings = new HubIPSettings(lines);
            wiredSettingsReceivedEvent.Set();
        }

        /// <summary>
        /// Reads the "Devices" value as JSON, records every designator in DeviceTypes, and adds
        /// each matching profile once to AvailibleDevices. If no designator matches a profile, the
        /// whole profile list is used.
        /// </summary>
        private void ParseDeviceTypes(object sender, EventArgs e)
        {
            var lines = (e as FocuserDataReceivedEventArgs).ReceivedLines;

            try
            {

                var dp = new DataParser(lines, " = ");
                var devs = dp.GetDataFromKey("Devices");
                
                
                JsonDeviceTypes t = JsonConvert.DeserializeObject<JsonDeviceTypes>(devs);
                AvailibleDevices.Clear();
                DeviceTypes.Clear();
                
                foreach (var s in t.devs)
                {
                    DeviceTypes.Add(s);

                    // Designators without a profile are still kept in DeviceTypes but produce no
                    // entry in AvailibleDevices; a designator listed twice yields only one profile
                    // entry.
                    if (FocuserProfiles.Focusers.Any(foc => foc.Default.Designator == s))
                    {
                        if (!AvailibleDevices.Any(foc => foc.Default.Designator == s))
                        {
                            SelectableFocuser f = FocuserProfiles.Focusers.First(foc => foc.Default.Designator == s);
                            AvailibleDevices.Add(f);
                        }
                        
                    }
                        
                }
                
                if (AvailibleDevices.Count == 0)
                {
                    AvailibleDevices = FocuserProfiles.Focusers;
                }
            }
            catch (Exception exception)
            {
                Logging.Logger.LogMessage(exception);
                // Returning here skips setting the event, so a reply that fails to parse during
                // ConnectHub ends as a timeout on the device-types query.
                return;
            }
            deviceTypesReceivedEvent.Set();
        }

        /// <summary>
        /// Applies the board ID from the version reply as the controller type and saves it, then
        /// releases ConnectHub's wait.
        /// </summary>
        private void ParseHubVersionData(object sender, EventArgs e)
        {
            var lines = (e as FocuserDataReceivedEventArgs).ReceivedLines;
            var ver = new HubVersions(lines);
            
            SetControllerID(ver.BoardID);

            hubVersionReceivedEvent.Set();
        }

        /// <summary>
        /// Maps exact IDs to the two named controller classes and anything else, including null or
        /// empty, to the classic controller. With save set, the controller's own name is written,
        /// so an unknown ID is stored as the classic name.
        /// </summary>
        private void SetControllerID(string id, bool save = true)
        {
            if (string.IsNullOrEmpty(id))
            {
                HubController = new FocusLynxClassic();
            }

            if (id == "LSI")
            {
                HubController = new LSI();
            }
            else if (id == "ThirdLynx")
            {
                HubController = new ThirdLynx();
            }
            else
            {
                HubController = new FocusLynxClassic();
            }

            if (save)
            {
                try
                {
                    SettingsStorage.SetSetting(pControllerID, HubController.Controller.ToString());

                }
                catch (Exception exception)
                {
                    Logging.Logger.LogMessage(exception);
                }
            }
        }


        /// <summary>
        /// Resets both the communicator's counter and this hub's counter, so a single successful
        /// reply restarts the count toward the limit in HandleTimeoutEvent.
        /// </summary>
        internal void ClearTimeoutCount()
        {
            focuserCommunicator.TimeoutCounter = 0;
            timeoutCounter = 0;
        }

        private void ClearCommErrors()
        {
            Logging.Logger.LogMessage($"Device {InstanceID} - Clearing communication error count", LogEventLevel.Verbose);

            ClearTimeoutCount();
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Captures any data from the device that might indicate an error has occured
        /// </summary>
        private void FocuserCommunicator_FirmwareErrorOccurred(object sender, EventArgs e)
        {

            // Only the first reply line is kept; the next command's timeout handling turns it into
            // an exception.
            var lines = (e as FocuserDataReceivedEventArgs).ReceivedLines;
            errorCodeReceived = lines[0];
            Logging.Logger.LogMessage($"Device {InstanceID} - errorCodeReceved field set to: " + errorCodeReceived, LogEventLevel.Major);
        }

        /// <summary>
        /// Attempts to establish connecton to hardware device using configured connection method
        /// </summary>
        /// <returns>true if connected</returns>
        public bool ConnectHub()
        {
            Logging.Logger.LogMessage($"Device {InstanceID} - Beginning Connection Sequence", LogEventLevel.Info);
            // Connecting stays true until the finally block, so IsHubConnected reports false
            // throughout the handshake.
            Connecting = true;
            FocuserProfiles.InitLists();
            ClearCommErrors();
            // Resetting every handle first stops a signal left over from an earlier session from
            // satisfying a wait below.
            Focuser1.ConfigReceivedEvent.Reset();
            Focuser2.ConfigReceivedEvent.Reset();
            Focuser1.StatusReceivedEvent.Reset();
            Focuser2.StatusReceivedEvent.Reset();
            Focuser1.TempCompReceivedEvent.Reset();
            Focuser2.TempCompReceivedEvent.Reset();
            hubInfoReceivedEvent.Reset();
            wiFiSettingsReceivedEvent.Reset();
            wiredSettingsReceivedEvent.Reset();
            deviceTypesReceivedEvent.Reset();
            focuserCommunicator.CreateAndConnect();
            // Removing before adding keeps repeated connects on the same communicator from
            // stacking duplicate ConnectionTimeout handlers.
            focuserCommunicator.ConnectionTimeout -= HandleConnectionTimeout; focuserCommunicator.ConnectionTimeout += HandleConnectionTimeout;
            errorCodeReceived = String.Empty;

            // Commands may be spaced 50 ms apart during the handshake; the finally block restores
            // 100 ms whether or not it succeeds.
            focuserCommunicator.MIN_MS_BETWEEN_CMDS = 50;
            try
            {
                // Each query is sent without a wait handle, and the matching parse handler's event
                // is waited on instead. Any miss goes to HandleConnectionFailureReport, which
                // always throws, so the first failing query ends the sequence.
                focuserCommunicator.SendString("<F1GETCONFIG>", null);
                if (!Focuser1.ConfigReceivedEvent.WaitOne(CMD_RESPONSE_TIMEOUT))
                {
                    HandleConnectionFailureReport("<F1GETCONFIG>");
                }
                focuserCommunicator.SendString("<F2GETCONFIG>", null);
                if (!Focuser2.ConfigReceivedEvent.WaitOne(4000))
                {
                    HandleConnectionFailureReport("<F2GETCONFIG>");
                }
                focuserCommunicator.SendString("<F1GETSTATUS>", null);
                if (!Focuser1.StatusReceivedEvent.WaitOne(4000))
                {
                    HandleConnectionFailureReport("<F1GETSTATUS>");
                }
                focuserCommunicator.SendString("<F2GETSTATUS>", null);
                if (!Focuser2.StatusReceivedEvent.WaitOne(4000))
                {
                    HandleConnectionFailureReport("<F2GETSTATUS>");
                }
                focuserCommunicator.SendString("<FHGETHUBINFO>", null);
                if (!hubInfoReceivedEvent.WaitOne(4000))
                {
                    HandleConnectionFailureReport("<FHGETHUBINFO>");
                }
                if (LastHubInfo.HubFirmwareVersion.Major != 1 && !(LastHubInfo.HubFirmwareVersion.Major < 2))
                { //seen errors where LastHubInfo.HubFirmwareVersion.Major == 0
                    //1.1.0.6 reports the major version to be 1, which does not support TCI
                    //1.1.x should be the same, but when we increment we would know we are ok to read TCI info.
                    focuserCommunicator.SendString("<F1GETTCI>", null);
                    if (!Focuser1.TempCompReceivedEvent.WaitOne(4000))
                    {
                        HandleConnectionFailureReport("<F1GETTCI>");
                    }
                    focuserCommunicator.SendString("<F2GETTCI>", null);
                    if (!Focuser2.TempCompReceivedEvent.WaitOne(4000))
                    {
                        HandleConnectionFailureReport("<F2GETTCI>");
                    }
                }
                if (LastHubInfo.HubFirmwareVersion >= new Version("2.2.4"))
                {
                    focuserCommunicator.SendString("<FHGETWIP>", null);
                    if (!wiFiSettingsReceivedEvent.WaitOne(4000))
                    {
                        HandleConnectionFailureReport("<FHGETWIP>");
                    }

                    focuserCommunicator.SendString("<FHGETHIP>", null);
                    if (!wiredSettingsReceivedEvent.WaitOne(4000))
                    {
                        HandleConnectionFailureReport("<FHGETHIP>");
                    }


                }
                // Hubs from 2.7.0 on report device types and a board ID, and the board ID then
                // selects the controller. Older hubs are fixed to the classic controller, and that
                // choice is saved.
                if (LastHubInfo.HubFirmwareVersion >= new Version("2.7.0"))
                {


                    focuserCommunicator.SendString("<F1GETDEV>", null);
                    if (!deviceTypesReceivedEvent.WaitOne(4000))
                    {
                        HandleConnectionFailureReport("<F1GETDEV>");
                    }

                    focuserCommunicator.SendString("<FHGETVER>", null);
                    if (!hubVersionReceivedEvent.WaitOne(4000))
                    {
                        HandleConnectionFailureReport("<FHGETVER>");
                    }
                    
                }
                else
                {
                    HubController = new FocusLynxClassic();
                    SetControllerID(HubController.Controller.ToString(), save: true);

                }
                
                

            }
            catch (Exception ex)
            {
                // The link is dropped before rethrowing, so a failed handshake never leaves a
                // half-configured connection open.
                focuserCommunicator.DisconnectAndNullify();
                Logging.Logger.LogMessage($"Device {InstanceID} - Error receiving status and configuration information from device while attempting to connect." + System.Environment.NewLine + ex.Message, LogEventLevel.Error);
                throw;

            }
            finally
            {
                focuserCommunicator.MIN_MS_BETWEEN_CMDS = 100;
                Connecting = false;
            }

            Logging.Logger.LogMessage($"Device {InstanceID} - Connection sequence completed successfully!", LogEventLevel.Info);

            // Periodic refresh starts only after the whole handshake has succeeded.
            focuserCommunicator.AutoRefreshDeviceInfo = true;
            // When no device list was built during the handshake, the full profile list is used.
            // Profiles with an RT subtype are removed unless the controller is the one named in
            // the comparison.
            if (AvailibleDevices.Count == 0)
            {
                AvailibleDevices = FocuserProfiles.Focusers;
                if (AvailibleDevices.Any() && HubController.Controller != Controllers.ThirdLynx)
                    AvailibleDevices.RemoveAll(o => o.SubTypes.Any(s => s.Designator== "RT"));
            }

            // ConnectHub either returns true or throws; on success it clears the reconnect flag
            // that HandleConnectionTimeout set.
            ReconnectInProgress = false;
            return true;

        }

        /// <summary>
        /// Always throws. A pending error reply is consumed first: one containing the "ERROR ID ="
        /// pattern yields the wrong-device message, other error text yields the firmware message,
        /// and no error at all yields a TimeoutException naming the command that went unanswered.
        /// </summary>
        private void HandleConnectionFailureReport(string command)
        {
            if (errorCodeReceived != string.Empty)
            {
                string er = errorCodeReceived;
                errorCodeReceived = string.Empty;
                if (er.Contains("ERROR ID ="))
                {
                    throw new InvalidOperationException("Received a Gemini style error code in response to a FocusLynx command. Are you connected to a FocusLynx?");
                }
                throw new InvalidOperationException($"Received an error code to command {command} while connecting. The error code is: {er}. This could mean that the Firmware is out of date.");
            }
            throw new TimeoutException($"Timed out waiting for {command} while trying to connect. This likely means that the device connection method is incorrect or a physical connection has an issue.");
        }

        /// <summary>
        /// Shuts down the connection to the hardware device
        /// </summary>
        public void DisconnectHub()
        {

            Logging.Logger.LogMessage($"Disconnection from device {InstanceID} via command at: {DateTime.Now}", LogEventLevel.Info);
            focuserCommunicator.DisconnectAndNullify();

        }

        /// <summary>
        /// Raised by the communicator when the link drops. Serial links are not retried. Network
        /// links get up to 15 attempts, each rebuilding the communicator and rerunning the full
        /// handshake, with a 3-second pause after each failure.
        /// </summary>
        private void HandleConnectionTimeout()
        {
            if (ConnectionMethod == ConnectionMethods.Serial)
            {
                //There's nothing to do here. If we lose connection over USB there's not much chance we will recover

                Logging.Logger.LogMessage($"Connection Dropped for device {InstanceID}, not retrying for serial connection", LogEventLevel.Error);
            }
            else
            {
                // Keeps IsHubConnected true between attempts; during each attempt ConnectHub's
                // Connecting flag makes it read false.
                ReconnectInProgress = true;
                int retry;
                for (retry = 0; retry < 15; retry++)
                {
                    Logging.Logger.LogMessage($"Connection Dropped for {InstanceID}, Retry attempt: " + (retry + 1), LogEventLevel.Error);
                    // Connection dropped, try to reconnect
                    try
                    {
                        // A fresh communicator is built for every attempt, because the previous
                        // one was disconnected by the failed handshake or by the drop itself.
                        SetupFocuserCommunicator();
                        if (ConnectHub())
                        {
                            break;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(3000); // wait 3 seconds so we don't try quite as often
                        }
                    }
                    catch (Exception ex)
                    {
                        // We just couldn't reconnect - usually because the driver is gone. The
                        // failure is logged and the next try waits 3 seconds as well.
                        Logging.Logger.LogMessage(ex);
                        System.Threading.Thread.Sleep(3000);
                    }
                }
                // The counter reaches 15 only when the loop ran out without a break, which means
                // every attempt failed.
                if (retry == 15)
                    Logging.Logger.LogMessage($"Device {InstanceID} - Could not reconnect after {retry} attempts", LogEventLevel.Error);
                ReconnectInProgress = false;
            }
        }
        #endregion

        #endregion

        #region Helpers
        /// <summary>
        /// Turns a security-mode letter into a display name; these are the same five letters
        /// SetWiFiNetworkSecurityMode accepts, and any other character gives "Unknown mode".
        /// </summary>
        public string GetWiFiMode(char mode)
        {
            switch (mode)
            {
                case 'A':
                    return "Open (No Security)";

                case 'B':
                    return "WPA/2";

                case 'C':
                    return "WPA/2 With Key";

                case 'D':
                    return "WEP-40";

                case 'E':
                    return "WEP-104";

            }

            return "Unknown mode";

        }

        /// <summary>
        /// Turns a numeric security code from a scan result into a short display name; codes 5, 9
        /// and 13 all read as WPA, and any other code gives "Unknown".
        /// </summary>
        public string GetWiFiScanMode(int mode)
        {
            switch (mode)
            {

                case 0:
                    return "Open";
                case 1:
                    return "WEP";
                case 5:
                case 9:
                case 13:
                    return "WPA";
            }
            return "Unknown";
        }

        /// <summary>
        /// Converts a scan result's numeric code into the letter used when setting the security
        /// mode. Unlisted codes also map to 'B', so code 3 yields 'B' here while GetWiFiScanMode(3)
        /// yields "Unknown".
        /// </summary>
        public char GetScanSecurityMode(int mode)
        {
            //A = Open (No Security)
            //B = WPA / 2
            //C = WPA / 2 with key
            //D = WEP - 40
            //E = WEP - 104

            switch (mode)
            {

                case 0:
                    return 'A';
                case 1:
                    return 'E';
                case 5:
                case 9:
                case 13:
                    return 'B';
            }
            return 'B';
        }
        #endregion

        #region Settings Writers
        /// <summary>
        /// Sends a 1 to 64 character key in up to four commands of 16 characters, numbered 0 to 3.
        /// Trace for a 40-character key: chunk 0 gets characters 0–15, chunk 1 gets 16–31 because
        /// 40 is not below 32, chunk 2 gets the remaining 8, and no chunk 3 is sent.
        /// </summary>
        public void SetWiFiNetworkSecurityKey(string key)
        {

            // A null key throws NullReferenceException here before the range check can report
            // anything.
            if (key.Length < 1 || key.Length > 64)
            {
                throw new ArgumentOutOfRangeException("The requested key (" + key + ") is out of the acceptable range of 1 to 64 characters.");
            }

            string cmd;

            cmd = "<FHSWSK0";
            if (key.Length < 17) //means we need to pad if shorter
            {
                cmd += key;
                cmd += ">";
            }
            else
            {
                cmd += key.Substring(0, 16);
                cmd += ">";
            }
            SendCommand(cmd, CmdResponseOptions.SET, "setting WiFi security key", CMD_RESPONSE_TIMEOUT);

            if (key.Length > 16)
            {
                cmd = "<FHSWSK1";
                if (key.Length < 32) //means we need to pad if shorter
                {
                    cmd += key.Substring(16);
                    cmd += ">";
                }
                else
                {
                    cmd += key.Substring(16, 16);
                    cmd += ">";
                }
                SendCommand(cmd, CmdResponseOptions.SET, "setting WiFi security key", CMD_RESPONSE_TIMEOUT);
            }

            if (key.Length > 32)
            {
                cmd = "<FHSWSK2";
                if (key.Length < 48) //means we need to pad if shorter
                {
                    cmd += key.Substring(32);
                    cmd += ">";
                }
                else
                {
                    cmd += key.Substring(32, 16);
                    cmd += ">";
                }
                SendCommand(cmd, CmdResponseOptions.SET, "setting WiFi security key", CMD_RESPONSE_TIMEOUT);
            }

            // At this point the key is 49 to 64 characters long, so Substring(48) never exceeds 16
            // characters.
            if (key.Length > 48)
            {
                cmd = "<FHSWSK3";
                cmd += key.Substring(48);
                cmd += ">";
                SendCommand(cmd, CmdResponseOptions.SET, "setting WiFi security key", CMD_RESPONSE_TIMEOUT);
            }

        }

        public void SetWiFiNetworkWepKeyIndex(int index)
        {

            // The index is sent as a single digit, so only 0 to 3 are accepted.
            if (index < 0 || index > 3)
            {
                throw new ArgumentOutOfRangeException("The requested WEP Key Index (" + index + ") is not valid.");
            }

            string cmd;

            cmd = "<FHSWWI";
            cmd += index.ToString("0");
            cmd += ">";
            SendCommand(cmd, CmdResponseOptions.SET, "setting WiFi WEP key index", CMD_RESPONSE_TIMEOUT);

        }

        public void SetWiFiNetworkSecurityMode(string mode)
        {

            // The comparison is exact, so lowercase letters or longer strings are rejected.
            if (mode != "A" && mode != "B" && mode != "C" && mode != "D" && mode != "E")
            {
                throw new ArgumentOutOfRangeException("The requested security mode (" + mode + ") is not available.");
            }

            string cmd;
            cmd = "<FHSWSM";
            cmd += mode;
            cmd += ">";
            SendCommand(cmd, CmdResponseOptions.SET, "setting WiFi security mode", CMD_RESPONSE_TIMEOUT);

        }

        /// <summary>
        /// Sends a 1 to 32 character SSID in at most two commands of 16. For a 20-character SSID,
        /// chunk 0 carries the first 16 characters and chunk 1 the remaining 4.
        /// </summary>
        public void SetWiFiNetworkSSID(string newSSID)
        {

            if (newSSID.Length < 1 || newSSID.Length > 32)
            {
                throw new ArgumentOutOfRangeException("The requested SSID (" + newSSID + ") is out of the acceptable range of 1 to 32 characters.");
            }


            // SSID is up to 32 characters, sent in two sections of 16

            string cmd;

            cmd = "<FHSWSS0";
            if (newSSID.Length < 17) //means we need to pad if shorter
            {
                cmd += newSSID;
                cmd += ">";
            }
            else
            {
                cmd += newSSID.Substring(0, 16);
                cmd += ">";
            }
            SendCommand(cmd, CmdResponseOptions.SET, "setting WiFi SSID", CMD_RESPONSE_TIMEOUT);

            // Only SSIDs longer than 16 characters need a second chunk, and the length check above
            // caps it at 16 characters.
            if (newSSID.Length > 16)
            {
                cmd = "<FHSWSS1";
                cmd += newSSID.Substring(16);
                cmd += ">";
                SendCommand(cmd, CmdResponseOptions.SET, "setting WiFi SSID", CMD_RESPONSE_TIMEOUT);
            }

        }

        /// <summary>
        /// Sends the push command and waits for its acknowledgement, with the usual timeout
        /// counting.
        /// </summary>
        public void WiFiPushChanges()
        {
            string cmd = "<FHSWPS>";
            SendCommand(cmd, CmdResponseOptions.SET, "pushing WiFi changes", CMD_RESPONSE_TIMEOUT);
        }

        public void WiFiResetDefaults()
        {
            string cmd = "<FHWIFIDEFAULTS>";
            SendCommand(cmd, CmdResponseOptions.SET, "resetting WiFi defaults", CMD_RESPONSE_TIMEOUT);

        }

        /// <summary>
        /// Accepts 0 to 100 and skips the command when the value equals the cached one. The value
        /// is zero-padded to three digits, so 7 is sent as 007.
        /// </summary>
        public void SetLEDBrightness(int newVal)
        {
            if (newVal < 0)
            {
                throw new ArgumentOutOfRangeException(newVal + " is out of range. LED Brightness must be greater than zero");
            }
            if (newVal > 100)
            {
                throw new ArgumentOutOfRangeException(newVal + " is out of range. LED Brightness must be less than or equal to 100");

            }
            if (newVal == Focuser1.LastFocuserConfig.LedBrightness) return;
            var cmd = "<FHSCLB" + newVal.ToString("000") + ">";
            SendCommand(cmd, CmdResponseOptions.SET, "setting LED Brightness", CMD_RESPONSE_TIMEOUT);
            // The cache is updated only if SendCommand returns. A timeout that HandleTimeoutEvent
            // ignores still returns, so the cache can change without a confirmed reply.
            Focuser1.LastFocuserConfig.LedBrightness = newVal;
            

        }

        /// <summary>
        /// Builds the command from the given code and the address's dotted text, then waits for a
        /// SET reply through the handle-taking SendCommand overload.
        /// </summary>
        internal void SetIPValue(string command, IPAddress IP)
        {
            FocuserManualResetEvent m = new FocuserManualResetEvent(CmdResponseOptions.SET);
            SendCommand("<FH" + command + IP.ToString() + ">", m);
        }

        /// <summary>
        /// The flag is sent as 1 for on and 0 for off, with the same wait and timeout handling as
        /// SetIPValue.
        /// </summary>
        internal void SetDHCPValue(string command, bool on)
        {
            FocuserManualResetEvent m = new FocuserManualResetEvent(CmdResponseOptions.SET);
            string v = (on) ? "1" : "0";
            SendCommand("<FH" + command + v + ">", m);
        }

        /// <summary>
        /// Sends the save command and waits for its reply with the same timeout handling as
        /// SendCommand.
        /// </summary>
        public void SaveIPSettings()
        {
            string cmd = $"<F1SIPS>";

            Logging.Logger.LogMessage("Saving new IP settings" + cmd, LogEventLevel.Info);

            FocuserManualResetEvent m = new FocuserManualResetEvent(CmdResponseOptions.SET);
            focuserCommunicator.SendString(cmd, m);
            if (m.WaitOne(CMD_RESPONSE_TIMEOUT)) ClearTimeoutCount();
            else { m.SetTimeoutOccurred(); HandleTimeoutEvent(); }
        }

        public void ResetWiredEthernet()
        {
            string cmd;
            cmd = $"<FHSIPRST>";

            // Passing no handle makes this fire-and-forget, with no timeout check.
            SendCommand(cmd, responseEvent: null);
        }

        /// <summary>
        /// Each address and the DHCP flag are set with a confirmed reply; the save is then sent
        /// without waiting, and the hub is disconnected so the caller reconnects using the new
        /// settings.
        /// </summary>
        public void ConfigureHubIPSettings(IPAddress staticIP, IPAddress staticMask, IPAddress staticGateway,
            bool staticDHCPon)
        {
            SetIPValue("SETSIP", staticIP);
            SetIPValue("SETHSM", staticMask);
            SetIPValue("SETHSG", staticGateway);
            SetDHCPValue("SETHSD", staticDHCPon);
            SendCommand("<FHSAVEIP>", responseEvent: null);
            //We need to reconnect now.
            DisconnectHub();
        }

        /// <summary>
        /// Same sequence as ConfigureHubIPSettings with the WiFi codes, except that the link is
        /// left connected after the save is sent.
        /// </summary>
        public void ConfigureWiFiIPSettings(
            IPAddress staticIP,
            IPAddress staticMask,
            IPAddress staticGateway,
            bool staticDHCPon)
        {
            SetIPValue("SETWIP", staticIP);
            SetIPValue("SETWSM", staticMask);
            SetIPValue("SETWSG", staticGateway);
            SetDHCPValue("SETWSD", staticDHCPon);
            SendCommand("<FHSAVEWF>", responseEvent: null);
        }
        #endregion
    }
}
