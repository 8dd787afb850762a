using System;
using System.Collections.Generic;
using System.Threading;
using Jalrobex.FocusLynx;
using Jalrobex.Interfaces;
using static Jalrobex.FocusLynx.Logging;
using CrossCOM.Utilities;
using FocusLynx.DataTypes;

using System.Linq;
using System.Globalization;

using System.Runtime;

namespace TorriTor
{
    /// <summary>
    /// This is the object that allows a program to control a focuser. This object also controls the connection to the
    /// hub that the focuser is attached to.
    /// </summary>
    public class Focuser : IFocuser
    {

        /// <summary>
        /// This is a GUID kept in hub settings storage per focuser number, so it stays the same
        /// across driver restarts.
        /// </summary>
        public string InstanceUUID { get; private set; }

        private FocuserNumber focuserNumber;

        private HubRev3 myHub;

        private const string NicknameKey = "Nickname-";

        /// <summary>
        /// This is the list reported by SupportedActions. Action decides what is actually handled.
        /// </summary>
        private static readonly IList<string> supportedActions = new List<String> {"RefreshConfigNow", "CenterDevice",
                                                                  "GetTempCoeffValue", "SetTempCoeffValue",
                                                                    "GetTempCoeffName", "SetTempCoeffName",
                                                                    "GetSelectedTempCompMode","SetTempCompMode",
                                                                    "GetTempComp","SetTempComp",
                                                                    "GetLEDBrightness","SetLEDBrightness",
                                                                    "GetDeviceType","SetDeviceType",
                                                                    "GetBacklashCompSteps","SetBacklashCompSteps",
                                                                    "GetFirmwareVersion","GetCOMPortName","ForceHubDisconnect",
                                                                    "GetConnectionType","SetTempCompAtStart",
                                                                    "GetTempCompAtStart","SetTempOffset",
                                                                    "GetTempOffset","ResetToDefaults","GetWiFiConnectionState",
                                                                    "GetWiFiAttachedState","GetWiFiFirmware","GetWiFiIPAddress",
                                                                    "GetWiFiNetworkName", "SetWiFiNetworkName", "GetWiFiSecurityType",
                                                                    "SetWiFiSecurityType", "SetWiFiSecurityKey", "GetWiFiWEPIndex",
                                                                    "SetWiFiWEPIndex", "WiFiPushChanges", "WiFiResetDefaults",
                                                                    "SaveIPSettings", "GetDHCPState","SetStepSize","SetMaxStep",
                                                                    "IsKeyPadConnected", "SetTempCompIntercept", "GetTempCompIntercept",
                                                                    "GetHubConnected", "SetCOMPortName","SetConnectionType",
                                                                    "GetIPAddress","GetHubIPData","GetWiFiIPData",
                                                                    "ResetWiredEthernet", "GetWiFiFirmwareOK", "GetControllerID","GetCanHome"};


        #region properties
        /// <summary>
        /// Config data is read regularly and stored in LastFocuserConfig.
        /// You should access the data this way.
        /// </summary>
        internal FocuserConfig LastFocuserConfig { get; private set; } = new FocuserConfig();


        /// <summary>
        /// Status data is read regularly and stored in LastFocuserStatus.
        /// You should access the data this way.
        /// </summary>
        internal FocuserStatus LastFocuserStatus { get; private set; } = new FocuserStatus();

        internal FocuserTempComp LastFocuserTempComp { get; private set; } = new FocuserTempComp();


        /// <summary>
        /// These are signalled only after a successful parse of the matching data, so a waiter
        /// wakes only on fresh data.
        /// </summary>
        internal AutoResetEvent ConfigReceivedEvent = new AutoResetEvent(false);
        internal AutoResetEvent StatusReceivedEvent = new AutoResetEvent(false);
        internal AutoResetEvent TempCompReceivedEvent = new AutoResetEvent(false);


        /// <summary>
        /// This counts failed parses in a row across all three data kinds. It is reset to 0 by any
        /// successful parse.
        /// </summary>
        private int FailCounter = 0;
        #endregion


        /// <summary>
        /// Constructed by the JalrobexHub object.
        /// </summary>
        /// <param name="n">0 or 1</param>
        /// <param name="hub"></param>
        internal Focuser(FocuserNumber n, HubRev3 hub)
        {
            focuserNumber = n;
            myHub = hub;
            Logger.LogMessage("Constructing Focuser class instance " + n.ToString(),LogEventLevel.Debug);
            string UUIDstring = "Focuser-" + FocuserNumber + "-UUID";
            // A failure to read storage is only logged, so construction never fails here and
            // InstanceUUID may stay null until the next block.
            try
            {
                InstanceUUID = myHub.SettingsStorage.GetSetting(UUIDstring);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(ex);
            }

            try
            {
                // A new GUID is made only when none is stored. It is saved under a key per focuser
                // number, so each connector keeps the same identity across runs.
                if ((InstanceUUID == null) || (InstanceUUID == string.Empty))
                {
                    InstanceUUID = Guid.NewGuid().ToString();
                    myHub.SettingsStorage.SetSetting(UUIDstring, InstanceUUID);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(ex);
            }

            try
            {
                // A missing stored nickname is ignored. The first config read fills it in.
                LastFocuserConfig.Nickname = myHub.SettingsStorage.GetSetting(NicknameKey + FocuserNumber);
            }
            catch
            { }

        }

        #region IFocuser Members


        public bool Absolute => true;
        /// <summary>
        /// True if backlash compensation is enabled.
        /// </summary>
        public bool BacklashCompEnabled {
            get
            {
                return LastFocuserConfig.BacklashCompEnabled;
            }
            set
            {
                SetBacklashCompEnabled(value);
            }
            }
        
        public UInt32 BacklashCompSteps
        {
            get
            {
                return LastFocuserConfig.BacklashCompSteps;
            }
            set
            {
                SetBacklashCompSteps(value);
            }
        }
        /// <summary>
        /// True if the focuser can reverse the direction of both the move commands and the position
        /// report. Use this to override the backlash procedure if necessary. This does not support
        /// the concept of overshooting and returning to the "Home position" that the Hub provides.
        /// The direction of movement is up to the focuser client.
        /// </summary>
        public bool CanReverse => !(DeviceType[0] == 'O'); // Jalrobex, Inc. auto-home focusers cannot accept the reverse command in their hardware.
        /// <summary>
        /// Link is an alias of Connected.
        /// </summary>
        public bool Link {
            get { return Connected; }
            set { Connected = value; }
            }
        public bool Connected {
            get
            {
                return myHub.IsHubConnected;
            }
            set
            {
                if (value)
                {
                    // The hub is connected or disconnected only when its state differs, so setting
                    // the same value twice has no effect. Both focusers share this hub, so
                    // disconnecting here disconnects the other focuser too.
                    if (!myHub.IsHubConnected)
                    {
                        myHub.ConnectHub();
                    }
                }
                else
                {
                    if (myHub.IsHubConnected)
                    {
                        myHub.DisconnectHub();
                    }
                }
            }

        }

        /// <summary>
        /// Get the description of the driver.
        /// </summary>
        public string Description => "This driver is written by Jalrobex, Inc. " +
            "It is intended to be used with Jalrobex, select Starlight, and select Radian focusers.";


        /// <summary>
        /// Gets the type of Jalrobex focuser that the driver is configured for. 
        /// Please use on of the known types listed in the specification contained with the documents
        /// in the command set.
        /// </summary>
        public string DeviceType
        {
            get
            {
                return LastFocuserConfig.DeviceType;
            }
            set
            {
                SetDeviceType(value);
            }
        }

        /// <summary>
        /// Get information about the driver.
        /// </summary>
        public string DriverInfo => ("This is a cross platform driver for Jalrobex FocusLynx, Thirdlynx, LSI, Startlight FocusBoss II and Radian focusers.");
        
        /// <summary>
        /// Get the name of this focuser.
        /// </summary>
        public string Name => "Radian Raptor";
        
        /// <summary>
        /// Get the driver version.
        /// </summary>
        public string DriverVersion => "3.0.0";

        /// <summary>
        /// Return "ONE" or "TWO", denotes which connector
        /// the focuser is attached to.
        /// </summary>
        public string FocuserNumber => focuserNumber.ToString();

        /// <summary>
        /// Return 2 or 3 depending on whether the driver is in the API version 2 or 3
        /// respectively. Currently we are only supporting version 3.
        /// </summary>
        public short InterfaceVersion => 3;

        /// <summary>
        /// Whether the focuser is absolute.
        /// The JalrobexHub.com accepts only absolute focusers.
        /// </summary>
        public bool IsAbsolute => true;

        /// <summary>
        /// See: IsHoming. The FocusLynx-8 hardware treats these two flags the same and do not provide them independently.
        /// </summary>
        public bool IsHomed => LastFocuserStatus.IsHomed;


        /// <summary>
        /// See: IsHomed. The FocusLynx-8 hardware treats these two flags the same and do not provide them independently.
        /// </summary>
        public bool IsHoming
        {
            get
            {
                VerifyConnected();
              return LastFocuserStatus.IsHoming;
            }
        }

        private void VerifyConnected()
        {
            if (!Connected) throw new Exception("The driver must be connected to read this.");
        }
        


        /// <summary>
        /// Used to ensure that the focuser is not asked to move when it is moving,
        /// or that temperature compensation is not turned on when it is moving.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                VerifyConnected();
                // Homing counts as moving, so callers that wait for IsMoving to clear also wait
                // out a homing run.
                return (LastFocuserStatus.IsMoving || (IsHoming));
            }
            private set
            {
                LastFocuserStatus.IsMoving = value;
            }
        }


        /// <summary>
        /// Get the maximum increment size.
        /// </summary>
        public Int32 MaxIncrement
        {
            get
            {
                VerifyConnected();
                return MaxStep;
            }
        }

        /// <summary>
        /// This is the maximum position vlaue. It is returned from the device
        /// and based on where the focuser is currently focused.
        /// </summary>
        public Int32 MaxPosition => LastFocuserConfig.MaxPosition;
        

        public int MaxStep
        {
            get
            {
                VerifyConnected();
                return MaxPosition;
            }
            // Writes are ignored. Use SetMaxStep to change the maximum position.
            set { }
        }


        /// <summary>
        /// The device nickname. Allows the user to set the nickname of the 
        /// Focuser. This will be reported in all user interfaces.
        /// The length of this string is validated to be between 1 and 16 chars,
        /// and the characters '&lt;' and '&gt;' are rejected. No other parsing is performed
        /// on this data, so values other than a simple text string may cause problems.
        /// </summary>
        public string Nickname
        {
            get
            {
                return LastFocuserConfig.Nickname;
            }
            set
            {
                SetDeviceNickname(value);
            }
        }

        /// <summary>
        /// The current position of the focuser in steps.
        /// It is retrieved from the hub.
        /// </summary>
        public Int32 Position
        {
            get
            {
                VerifyConnected();
                return LastFocuserStatus.CurrentPosSteps;
            }
        }

        /// <summary>
        /// Tells the caller if the remote in out is attached.
        /// </summary>
        public bool RemoteInOutAttached => LastFocuserStatus.RemoteInOutAttached;
        


        /// <summary>
        /// Reverses both the move command and the readback of the focuser.
        /// Please use this carefully as it will override the auto-home backlash procedure.
        /// Only valid on non-jalrobex model focusers.
        /// </summary>
        public bool Reverse
        {
            get
            {
                VerifyConnected();
                return LastFocuserStatus.ReverseOn;
            }
            set
            {
                VerifyConnected();
                string cmd = "";
                // The focuser number picks the F1 or F2 prefix. The flag is sent as "1" or "0".
                if (focuserNumber == TorriTor.FocuserNumber.ONE) cmd = "<F1REVERSE";
                else cmd = "<F2REVERSE";
                if (value) cmd += "1"; else cmd += "0";
                cmd += ">";
                myHub.SendCommand(cmd, CmdResponseOptions.SET, "setting Reverse");
            }
        }


        /// <summary>
        /// This is the step size of the focuser in microns. 
        /// </summary>
        public double StepSize
        {
            get
            {
                VerifyConnected();
                // Homing ('O') types always report the step size from their device-type profile.
                // For other types, the value read from the hub is used unless it is below 0.001,
                // which is treated as unset and also falls back to the profile.
                if (this.CanHome)
                {
                    return FocuserProfiles.GetStepSizeForType(LastFocuserConfig.DeviceType);
                }
                else
                {
                    if (LastFocuserTempComp.Stepsize < 0.001)
                    {
                        return FocuserProfiles.GetStepSizeForType(LastFocuserConfig.DeviceType);
                    }
                    else
                    {
                        return LastFocuserTempComp.Stepsize;
                    }
                }
            }
            set
            {
                // Differences of 0.001 microns or less are treated as equal, so setting the
                // current value sends no command. This matches the precision the hub stores.
                if (Math.Abs(value - StepSize) > 0.001)
                {
                    SetStepSize(value);
                }
            }
        }

        /// <summary>
        /// Get the supported actions as an enumerable list of strings.
        /// </summary>
        public IList<string> SupportedActions => supportedActions;

        /// <summary>
        /// The position that the motor is currently moving to, and will be
        /// at when it has been commanded to move.
        /// </summary>
        public Int32 TargetPosition
        {
            get
            {
                VerifyConnected();
                return LastFocuserStatus.TargetPosSteps;
            }
        }


        /// <summary>
        /// Whether temperature compensation is enabled.
        /// In the ASCOM model, interrogating this when the temp probe is absent gives an exception.
        /// Here, it will always give the current state, but only allow it to be set true if the probe
        /// is attached.
        /// </summary>
        public bool TempComp
        {
            get
            {
                VerifyConnected();
                return LastFocuserConfig.TempCompEnabled;
            }
            set
            {
                VerifyConnected();
                // Turning it on is refused when no temperature probe is attached, before anything
                // is sent to the hub; turning it off always goes through.
                if (value && !TempCompAvailable) throw new NotImplementedException("Temperature compensation is not available on this device");

                // change firmware value
                this.SetTempCompEnabled(value);

                // The cache is updated right after the command so reads match at once, before the
                // next config read replaces it.
                LastFocuserConfig.TempCompEnabled = value;
            }
        }


        /// <summary>
        /// True if the driver has been configured to initiate a temperature compensation
        /// adjustment upon power up.
        /// </summary>
        public bool TempCompAtStart {
            get
            {
                return LastFocuserConfig.TempCompAtStart;
            }
            set
            {
                SetTempCompAtStart(value); 
            }
        }

        /// <summary>
        /// This is true if a temperature probe is attached. You cannot activate temperature
        /// compensation without a temperature probe attached.
        /// </summary>
        public bool TempCompAvailable
        {
            get
            {
                VerifyConnected();
                return TempProbeAttached;
            }
        }


        /// <summary>
        /// This is the current temperature compensation mode. Values A-E are valid.
        /// It can either be set from this API, or from a physical switch or the keypad, or the
        /// legacy software, but regardless, this value reports it.
        /// </summary>
        public char TempCompMode
        {
            get
            {
                return LastFocuserConfig.TempCompMode;
            }
        }


        /// <summary>
        /// Sets the temperature compensation mode as though you flipped a toggle switch on the device.
        /// Modes A-E. Use the GetTempCoeffName method for an explanation of the names of each mode.
        /// 
        /// This driver issues the command to change the mode on the hardware.
        /// 
        /// The corresponding action name is: SetTempCompMode
        /// </summary>
        /// <param name="mode"></param>
        public void SetTempCompMode(char mode)
        {
            if (mode < 'A' || mode > 'E') throw new ArgumentOutOfRangeException("SetTempCompMode expects a mode between 'A' and 'E'. Received parameter = " + mode);
            // This is the same mode range check as the mode readers, then one command such as
            // "<F2SCTMC>".
            string command = (focuserNumber == TorriTor.FocuserNumber.ONE) ? ("<F1SCTM" + mode + ">") : ("<F2SCTM" + mode + ">");
            myHub.SendCommand(command, CmdResponseOptions.SET, "setting temp comp mode");
        }

        /// <summary>
        /// This reports the current temperature (in degrees C) as reported by the driver.
        /// If an offset is enabled, this value will be different than the measured temperature.
        /// </summary>
        public double Temperature
        {
            get
            {
                VerifyConnected();
                if (TempCompAvailable)
                    return LastFocuserStatus.CurrentTempC + TemperatureOffset;
                else throw new NotImplementedException("Cannot read temperature without temperature probe attached.");
            }
        }

        /// <summary>
        /// True if the temperature probe is attached.
        /// </summary>
        private bool TempProbeAttached => LastFocuserStatus.TempProbeAttached;

        /// <summary>
        /// Get the available device types for this hub. Intended for use with JalrobexHub.com.EXE
        /// </summary>
        public List<SelectableFocuser> DeviceTypes
        {
            get
            {
                // On ThirdLynx controllers, the FD/FF and FA/FB types are given motor-oriented
                // display names while keeping their default and subtypes. All other types, and all
                // other controllers, pass through unchanged.
                if (this.myHub.HubController.Controller == Controllers.ThirdLynx)
                {
                    List<SelectableFocuser> myList = new List<SelectableFocuser>();
                    foreach (SelectableFocuser s in myHub.AvailibleDevices)
                    {
                        if (s.Default.Designator == "FD" || s.Default.Designator == "FF")
                        {
                            myList.Add(new SelectableFocuser("DirectSync Motor", s.Default, s.SubTypes, "Motor type for the Jalrobex X model DirecSync focusers"));
                        }
                        else if (s.Default.Designator == "FA" || s.Default.Designator == "FB")
                        {
                            myList.Add(new SelectableFocuser("QuickSync Motor", s.Default, s.SubTypes, "Motor type for the Jalrobex X model QuickSync focusers"));
                        }
                        else
                        {
                            myList.Add(s);
                        }
                    }
                    return myList;
                }
                else return myHub.AvailibleDevices; 
            }
        }




        /// <summary>
        /// These are the action supported by JalrobexHub.com
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="actionParameters"></param>
        /// <returns></returns>
        public string Action(string actionName, string actionParameters)
        {
            // Set actions that do not return early give back this empty string.
            string result = "";
            switch (actionName)
            {
                case "RefreshConfigNow":
                    VerifyConnected();
                    RefreshConfigNow();
                    break;

                case "CenterDevice":
                    VerifyConnected();
                    Center();
                    break;

                case "GetNickname":
                    return this.Nickname;


                case "GetTempCoeffValue":
                    VerifyConnected();
                    try
                    {
                        // An empty parameter throws IndexOutOfRangeException on the first
                        // character, which is turned into an ArgumentOutOfRangeException.
                        char mode = actionParameters[0];
                        result = GetTempCoeffValue(mode).ToString();
                    }
                    catch (IndexOutOfRangeException)
                    {
                        throw new ArgumentOutOfRangeException("Action: GetTempCoeffValue expects a char parameter 'A' through 'E' received: " + actionParameters);
                    }
                    break;

                case "SetTempCoeffValue":
                    VerifyConnected();
                    // param passed is the temp coefficient char then a | delimiter then the new value.
                    string[] parameters = actionParameters.Split('|');
                    if (parameters.Length != 2)
                    {
                        throw new ArgumentOutOfRangeException("The SetTempCoeffValue action requires exactly two parameters for (1)Mode and (2)New Value delimited by the | character." + parameters.Length + " parameters were received.");
                    }
                    else
                    {
                        char coeff = parameters[0][0];
                        if (!int.TryParse(parameters[1], out int val)) throw new FormatException("The SetTempCoeffvalue action expects a valid integer for its second parameter. " + parameters[1] + " was received");
                        this.SetTempCoeff(coeff, val);
                    }
                    break;

                case "GetTempCoeffName":
                    VerifyConnected();
                    try
                    {
                        char mode = actionParameters[0];
                        result = this.GetTempCoeffName(mode);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        throw new ArgumentOutOfRangeException("Action: GetTempCoeffName expects an index parameter 'A' through 'E' received: " + actionParameters);
                    }
                    break;

                case "SetTempCoeffName":
                    VerifyConnected();
                    // param passed is the index char then a | delimiter then the text to name it.
                    string[] nameParameters = actionParameters.Split('|');
                    if (nameParameters.Length != 2)
                    {
                        throw new ArgumentOutOfRangeException("The SetTempCoeffName action requires exactly two parameters for (1)Mode and (2)New Name delimited by the | character." + nameParameters.Length + " parameters were received.");
                    }
                    else
                    {
                        char index = nameParameters[0][0];
                        this.SetTempCoeffName(index, nameParameters[1]);

                    }
                    break;

                case "SetTempOffset":
                    VerifyConnected();
                    // The offset is parsed with the invariant culture, so "1.5" is expected
                    // whatever the system locale.
                    this.TemperatureOffset = double.Parse(actionParameters, CultureInfo.InvariantCulture);
                    break;

                case "GetTempOffset":
                    VerifyConnected();
                    return this.TemperatureOffset.ToString();

                case "GetSelectedTempCompMode":
                    VerifyConnected();
                    return this.TempCompMode.ToString();

                case "SetTempCompMode":
                    VerifyConnected();
                    this.SetTempCompMode(actionParameters[0]);
                    break;

                case "GetDeviceType":
                    VerifyConnected();
                    return this.DeviceType.ToString();

                case "SetDeviceType":
                    VerifyConnected();
                    // Only the first two characters are used, so "OAxyz" sets "OA". A parameter
                    // shorter than two characters throws.
                    this.DeviceType = actionParameters.Substring(0, 2); // only 2 chars.
                    break;

                case "GetTempComp":
                    VerifyConnected();
                    return this.TempComp.ToString();

                case "SetTempComp":
                    VerifyConnected();
                    // Only the exact text "True" turns compensation on. Any other text, including
                    // "true", turns it off.
                    if (actionParameters == true.ToString()) this.TempComp = true; else this.TempComp = false;
                    break;

                case "GetBacklashCompSteps":
                    {
                        VerifyConnected();
                        return this.BacklashCompSteps.ToString();
                    }

                case "SetBacklashCompSteps":
                    {
                        VerifyConnected();
                        uint steps=0;
                        try
                        {
                            steps = uint.Parse(actionParameters);
                        }
                        catch
                        {
                            throw new ArgumentOutOfRangeException("Error parsing steps parameter in SetBacklashCompSteps action. Value received = " + actionParameters);
                        }

                        this.BacklashCompSteps = steps;
                        break;
                    }

                case "GetBacklashCompEnabled":
                    VerifyConnected();
                    return this.BacklashCompEnabled.ToString();

                case "SetBacklashCompEnabled":
                    VerifyConnected();
                    // This uses the same exact "True" match as SetTempComp. Anything else disables
                    // it.
                    if (actionParameters == true.ToString()) this.BacklashCompEnabled = true; else this.BacklashCompEnabled = false;
                    break;

                case "GetFirmwareVersion":
                    VerifyConnected();
                    return myHub.FirmwareVersion.ToString();

                case "GetCOMPortName":
                    result = myHub.COMPortName;
                    break;

                case "ForceHubDisconnect":
                    myHub.DisconnectHub();
                    break;

                case "GetConnectionType":
                    result = myHub.ConnectionMethod.ToString();
                    break;

                case "GetTempCompAtStart":
                    VerifyConnected();
                    result = this.TempCompAtStart.ToString();
                    break;

                case "SetTempCompAtStart":
                    VerifyConnected();
                    // bool.Parse ignores case but throws on anything other than true or false.
                    this.TempCompAtStart = bool.Parse(actionParameters);
                    break;

                case "SyncPosition":
                    VerifyConnected();
                    Sync(Int32.Parse(actionParameters));
                    break;

                case "ResetToDefaults":
                    VerifyConnected();
                    ResetDefaults();
                    break;

                case "GetWiFiConnectionState":
                    VerifyConnected();
                    result = myHub.WiFiModuleConnected.ToString();
                    break;

                case "GetWiFiFirmwareOK":
                    VerifyConnected();
                    result = myHub.WiFiFirmwareVersionOk.ToString();
                    break;

                case "GetWiFiAttachedState":
                    VerifyConnected();
                    result = myHub.WiFiModuleAttached.ToString();
                    break;

                case "GetWiFiFirmware":
                    result = myHub.WiFiFirmwareVersion.ToString();
                    break;

                case "GetWiFiIPAddress":
                    result = myHub.WiFiIPAddress.ToString();
                    break;

                case "GetWiFiNetworkName":
                    result = myHub.WiFiNetworkSSID;
                    break;

                case "SetWiFiNetworkName":
                    myHub.WiFiNetworkSSID = actionParameters;
                    break;

                case "GetWiFiSecurityType":
                    result = myHub.WiFiNetworkSecurityMode;
                    break;

                case "SetWiFiSecurityType":
                    myHub.WiFiNetworkSecurityMode = actionParameters;
                    break;

                case "SetWiFiSecurityKey":
                    myHub.WiFiNetworkSecurityKey = actionParameters;
                    break;

                case "GetWiFiWEPIndex":
                    // Given counting from 1, as SetWiFiWEPIndex takes it.
                    result = (myHub.WiFiNetworkWepKeyIndex + 1).ToString();
                    break;

                case "SetWiFiWEPIndex":
                    // The index is given counting from 1 and stored counting from 0, so "1"
                    // becomes 0.
                    myHub.WiFiNetworkWepKeyIndex = int.Parse(actionParameters)-1;
                    break;

                case "WiFiPushChanges":
                    VerifyConnected();
                    myHub.WiFiPushChanges();
                    break;

                case "WiFiResetDefaults":
                    VerifyConnected();
                    myHub.WiFiResetDefaults();
                    break;

                case "SaveIPSettings":
                    VerifyConnected();
                    myHub.SaveIPSettings();
                    break;

                case "GetDHCPState":
                    VerifyConnected();
                    return myHub.DHCPOn.ToString();

                case "IsKeyPadConnected":
                    VerifyConnected();
                    result = RemoteInOutAttached.ToString();
                    break;

                case "SetStepSize":
                    VerifyConnected();
                    this.StepSize = Convert.ToDouble(actionParameters);
                    break;

                case "SetMaxStep":
                    SetMaxStep(Convert.ToInt32(actionParameters));
                    // The config is refreshed right after setting the maximum so MaxPosition and
                    // the move clamp use the new value.
                    RefreshConfigNow();
                    break;

                case "GetTempCompIntercept":
                    VerifyConnected();
                    try
                    {
                        char mode = actionParameters[0];
                        result = GetTempCompIntercept(mode).ToString();
                    }
                    catch (IndexOutOfRangeException)
                    {
                        throw new ArgumentOutOfRangeException("Action: GetTempCoeffValue expects a char parameter 'A' through 'E' received: " + actionParameters);
                    }
                    break;

                case "SetTempCompIntercept":
                    VerifyConnected();
                    // param passed is the temp coefficient char then a | delimiter then the new value.
                    string[] interceptParameters = actionParameters.Split('|');
                    if (interceptParameters.Length != 2)
                    {
                        throw new ArgumentOutOfRangeException("The SetTempCoeffValue action requires exactly two parameters for (1)Mode and (2)New Value delimited by the | character." + interceptParameters.Length + " parameters were received.");
                    }
                    else
                    {
                        char coeff = interceptParameters[0][0];
                        if (!int.TryParse(interceptParameters[1], out int val)) throw new ArgumentOutOfRangeException("The SetTempCoeffvalue action expects a valid integer for its second parameter. " + interceptParameters[1] + " was received");
                        this.SetTempCompIntercept(coeff, val);
                    }
                    break;

                case "GetHubConnected":
                    return Connected.ToString(); 

                case "SetCOMPortName":
                    this.myHub.COMPortName = actionParameters;
                    break;

                case "SetConnectionType":
                    // The name must match a ConnectionMethods member exactly. Otherwise Enum.Parse
                    // throws.
                    this.myHub.ConnectionMethod = (ConnectionMethods)Enum.Parse(typeof(ConnectionMethods), actionParameters);
                    break;

                case "GetIPAddress":
                    return this.myHub.WiredIPAddress.ToString();

                case "ResetWiredEthernet":
                    myHub.ResetWiredEthernet();
                    break;

                case "GetControllerID":
                    result = this.myHub.HubController.Controller.ToString();
                    break;

                case "GetCanHome":
                    return CanHome.ToString();

                case "SetReverse":
                    VerifyConnected();
                    // Only "0" turns reverse off. Any other text turns it on.
                    if (actionParameters == "0") this.Reverse = false; else this.Reverse = true;
                    break;

                case "GetReverse":
                    VerifyConnected();
                    return this.Reverse.ToString();

                case "HomeDevice":
                    // Home checks the connection itself, so no separate check is needed here.
                    Home();
                    return "";

                case "GetIsHomed":
                    VerifyConnected();
                    return this.IsHomed.ToString();

                case "GetIsHoming":
                    VerifyConnected();
                    return this.IsHoming.ToString();

                // The names checked here include some not listed in SupportedActions, such as
                // HomeDevice and SyncPosition, and not every listed name has a case.
                default:
                    throw new ArgumentException("The requested action (" + actionName + ") is not supported by this driver.");
            }
            return result;
        }


        #endregion

        /// <summary>
        /// Returns the firmware version for the device,
        /// which is created by concatonating the firmware version
        /// for the main board and the bridge board.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                // When disconnected, "0.0.0" is returned instead of asking the hub.
                if (Connected)
                {
                    return myHub.FirmwareVersion.ToString();
                }
                else return "0.0.0";
            }
        }


        #region IDevice Members

        #endregion

        #region public Focuser Methods

        /// <summary>
        /// This only works on Jalrobex Inc. hardware. Centers the focuser such that
        /// an equal number of steps are possible to the end positions.
        /// </summary>
        public void Center()
        {
            if (DeviceType == FocuserProfiles.NoDeviceType) throw new InvalidOperationException("Cannot move with an unknown device type. Set your device type in the Setup Dialog");
            string command = (focuserNumber == TorriTor.FocuserNumber.ONE) ? "<F1CENTER>" : "<F2CENTER>";
            try
            {
                FocuserManualResetEvent manualResetEvent = new FocuserManualResetEvent(CmdResponseOptions.M);
                myHub.SendCommand(command, manualResetEvent);
                // This uses the same 2000 ms acknowledgement pattern as MoveAbsolute. A timeout is
                // passed to the hub and does not throw here.
                if (manualResetEvent.WaitOne(HubRev3.CMD_RESPONSE_TIMEOUT))
                {
                    myHub.ClearTimeoutCount();
                }
                else
                {
                    manualResetEvent.SetTimeoutOccurred();
                    myHub.HandleTimeoutEvent();
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Not implemented. Use the action messages.
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="Raw"></param>
        public void CommandBlind(string Command, bool Raw = false)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="Raw"></param>
        /// <returns></returns>
        public bool CommandBool(string Command, bool Raw = false)
        {
            throw new NotImplementedException();
        }
        public string CommandString(string Command, bool Raw = false)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// This resets the device to factory defaults and restarts the device. You can consult the 
        /// documetnation to determine exactly what the factory defaults are.
        /// </summary>
        public void ResetDefaults()
        {
            string command = (focuserNumber == TorriTor.FocuserNumber.ONE) ? "<F1RESET>" : "<F2RESET>";
            myHub.SendCommand(command, CmdResponseOptions.SET, "Resetting to factory defaults");
            // The temperature offset and mode names live only in local settings storage, not in
            // the hub, so the firmware reset does not touch them and they are reset here.
            this.TemperatureOffset = 0;
            this.SetTempCoeffName('A', "Mode A");
            this.SetTempCoeffName('B', "Mode B");
            this.SetTempCoeffName('C', "Mode C");
            this.SetTempCoeffName('D', "Mode D");
            this.SetTempCoeffName('E', "Mode E");

            // After the reset, all three cached views (config, temperature-compensation data and
            // status) are requested again so the cached values match the defaults.
            this.RefreshConfigNow();
            this.RefreshTCINow();
            this.RefreshStatusNow();
        }


        /// <summary>
        /// Returns the name of the temp coefficient at the given mode index.
        /// </summary>
        /// <param name="index">'A','B','C','D', or 'E'</param>
        /// <returns></returns>
        public string GetTempCoeffName(char index)
        {
            if (index < 'A' || index > 'E')
            {
                throw new ArgumentOutOfRangeException("GetTempCoeffName requires a mode parameter between 'A' and 'E'. Received a value of " + index);
            }
            string name;
            // The storage key includes the focuser number, so each connector keeps its own five
            // mode names.
            name = myHub.SettingsStorage.GetSetting("Focuser-" + focuserNumber.ToString() + " Temp Coefficient Name " + index);
            // A mode that was never named reads as "Mode " plus its letter, for example "Mode C",
            // which matches what ResetDefaults writes.
            if (name == null)
            {
                name = "Mode " + index;
            }
            return name;
        }

        /// <summary>
        /// Returns the temperature coefficient as an int at a given mode index.
        /// </summary>
        /// <param name="index">'A','B','C','D',or 'E'</param>
        /// <returns></returns>
        public int GetTempCoeffValue(char index)
        {
            if (index < 'A' || index > 'E') throw new ArgumentOutOfRangeException("The temperature compensation mode must be between 'A' and 'E'. Mode given = " + index);
            int returnvalue = 0;
            // The range check above guarantees one of the five cases matches, so the 0 initial
            // value is never returned for a valid mode.
            switch (index)
            {
                case 'A':
                    returnvalue = LastFocuserConfig.TempCompA;
                    break;
                case 'B':
                    returnvalue = LastFocuserConfig.TempCompB;
                    break;
                case 'C':
                    returnvalue = LastFocuserConfig.TempCompC;
                    break;
                case 'D':
                    returnvalue = LastFocuserConfig.TempCompD;
                    break;
                case 'E':
                    returnvalue = LastFocuserConfig.TempCompE;
                    break;
            }
            return returnvalue;
        }

        /// <summary>
        /// Returns the New FocusLynx functionality TempComp+/-@0 X.X microns/degree temperature
        /// compensation intercept  											
        /// </summary>
        /// <param name="index">'A','B','C','D',or 'E'</param>
        /// <returns></returns>
        public int GetTempCompIntercept(char index)
        {
            if (index < 'A' || index > 'E') throw new ArgumentOutOfRangeException("The temperature compensation mode must be between 'A' and 'E'. Mode given = " + index);
            int returnvalue = 0;
            switch (index)
            {
                case 'A':
                    returnvalue = LastFocuserTempComp.TempIntA;
                    break;
                case 'B':
                    returnvalue = LastFocuserTempComp.TempIntB;
                    break;
                case 'C':
                    returnvalue = LastFocuserTempComp.TempIntC;
                    break;
                case 'D':
                    returnvalue = LastFocuserTempComp.TempIntD;
                    break;
                case 'E':
                    returnvalue = LastFocuserTempComp.TempIntE;
                    break;
            }
            return returnvalue;
        }


        /// <summary>
        /// Returns the temperature offset in degrees celcius.
        /// The temperature offset is added to the measured
        /// temperature to know the driver temperature.
        /// </summary>
        public double TemperatureOffset
        {
            get
            {
                double returnValue;
                try
                {
                    // Keep this setting private since it doesn't affect the hardware.
                    double value = double.Parse(myHub.SettingsStorage.GetSetting("Focuser-" + focuserNumber.ToString()+" Temp Offset"),CultureInfo.InvariantCulture);
                    // Values over 9999 are still returned. They are only logged.
                    if(value> 9999)
                    {
                        Logger.LogMessage("Very large temperature offset loaded", LogEventLevel.Debug);
                    }
                    returnValue = value;
                }
                catch
                {
                    // A missing or unparsable stored offset is written back as 0, so later reads
                    // find a valid value. Writing 0 passes the setter's -10 to 10 check.
                    TemperatureOffset = 0;
                    returnValue = 0;
                }
                return returnValue;
            }
            set
            {
                // The offset must be between -10 and 10 degrees C. It is stored with the invariant
                // culture so it reads back the same under any locale.
                if (value < -10 || value > 10) throw new ArgumentOutOfRangeException("SetTempOffset requires a number between -10 and 10." + value + " was received.");
                try
                {
                    myHub.SettingsStorage.SetSetting("Focuser-" + focuserNumber.ToString() +" Temp Offset", value.ToString(CultureInfo.InvariantCulture));
                }
                catch(Exception ex)
                {
                    // A failed save is logged but not rethrown, so the setter returns normally
                    // even if nothing was stored.
                    Logger.LogMessage(ex);
                }
            }
        }


        /// <summary>
        /// Determines whether or not this focuser supports the homing feature. This is
        /// an Jalrobex, Inc. hardware feature.
        /// </summary>
        public bool CanHome {
            get
            {
                VerifyConnected();
                // Homing support depends only on the first letter of the cached device type. 'O'
                // types can home, and CanReverse is its opposite.
                return LastFocuserConfig.DeviceType[0] == 'O';
            }
            }

        /// <summary>
        /// Issues a halt command.
        /// </summary>
        public void Halt()
        {
            VerifyConnected();
            string command = (focuserNumber == TorriTor.FocuserNumber.ONE) ? "<F1HALT>" : "<F2HALT>";
            try
            {
                FocuserManualResetEvent manualResetEvent= new FocuserManualResetEvent(CmdResponseOptions.HALTED);
                myHub.SendCommand(command, manualResetEvent);
                // A halt is acknowledged with a HALTED response. A missing acknowledgement within
                // 2000 ms is counted as a hub timeout, not an error.
                if (manualResetEvent.WaitOne(HubRev3.CMD_RESPONSE_TIMEOUT))
                {
                    myHub.ClearTimeoutCount();
                }
                else
                {
                    manualResetEvent.SetTimeoutOccurred();
                    myHub.HandleTimeoutEvent();
                }

            }
            catch
            {
                throw;
            }
        }



        /// <summary>
        /// Moves the focuser to a home position. This is an Jalrobex, Inc. hardware feature.
        /// </summary>
        public void Home()
        {
            VerifyConnected();
            string command = focuserNumber == TorriTor.FocuserNumber.ONE ? "<F1HOME>" : "<F2HOME>";
            try
            {
                    FocuserManualResetEvent manualResetEvent = new FocuserManualResetEvent(CmdResponseOptions.H);
                    myHub.SendCommand(command, manualResetEvent);
                    // Only the acknowledgement of the home command is awaited, not the end of
                    // homing. Use IsHoming or IsHomed to follow progress.
                    if (manualResetEvent.WaitOne(HubRev3.CMD_RESPONSE_TIMEOUT))
                    {
                        myHub.ClearTimeoutCount();
                    }
                    else
                    {
                        manualResetEvent.SetTimeoutOccurred();
                        myHub.HandleTimeoutEvent();
                    }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Moves the focuser to the given absolute position. Positions above the
        /// maximum position are limited to the maximum position.
        /// </summary>
        /// <param name="Position"></param>
        public void Move(int Position)
        {
            VerifyConnected();
            MoveAbsolute(Position);
        }

        #endregion
        #region private Focuser Methods

        private void MoveAbsolute(int newPos)
        {
            // Targets outside 0..MaxPosition are clamped rather than rejected, so a move to 200000
            // with a maximum of 125000 goes to 125000, and a move to -5 goes to 0.
            if (newPos > MaxPosition)
            {
                newPos = MaxPosition;
            }
            if (newPos < 0)
            {
                newPos = 0;
            }

            // "ZZ" is the unknown device type. Moving is refused until a real type is set.
            if (DeviceType == FocuserProfiles.NoDeviceType) throw new InvalidOperationException("Cannot move with an unknown device type. Set your device type in the Setup Dialog");
            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1MA";
            else command = "<F2MA";
            // The position is padded to six digits, for example 1234 becomes "<F1MA001234>".
            command += newPos.ToString().PadLeft(6, '0');
            command += ">";
            try
            {
                Logger.LogMessage("Sending Move Absolute Command " + command, LogEventLevel.Debug);
                FocuserManualResetEvent manualResetEvent = new FocuserManualResetEvent(CmdResponseOptions.M);
                myHub.SendCommand(command, manualResetEvent);
                // This waits up to 2000 ms for the move acknowledgement. On success the hub's
                // timeout count is cleared. On failure the event is marked as timed out and the
                // hub handles the timeout, and IsMoving is left unchanged.
                if (manualResetEvent.WaitOne(HubRev3.CMD_RESPONSE_TIMEOUT))
                {
                    myHub.ClearTimeoutCount();
                    // This is set only after the hub acknowledges the move. It makes IsMoving read
                    // true at once instead of waiting for the next status update, which replaces
                    // LastFocuserStatus and with it this flag.
                    this.IsMoving = true; //set until we get an update
                }
                else
                {
                    manualResetEvent.SetTimeoutOccurred();
                    myHub.HandleTimeoutEvent();
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Issues the command to read the hardware configuration immediately.
        /// Focuser config is normally read in a normal operation cycle, but if needed, you
        /// can call this to refresh it.
        /// </summary>
        public void RefreshConfigNow()
        {
            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1GETCONFIG>";
            else command = "<F2GETCONFIG>";
            myHub.SendCommand(command);
        }

        internal void RefreshStatusNow()
        {
            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1GETSTATUS>";
            else command = "<F2GETSTATUS>";
            myHub.SendCommand(command);
        }

        private void RefreshTCINow()
        {
            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1GETTCI>";
            else command = "<F2GETTCI>";
            myHub.SendCommand(command);
        }

        /// <summary>
        /// User requested sync to an arbitrary position.
        /// </summary>
        /// <param name="newPos"></param>
        public void Sync(int newPos)
        {
            // Firmware versions prior to 3.0.0 requires that the Home position be the zero position.
            // As of 3.0.0, the hub may have a configuration where Home is not the zero point. Therefore
            // the Hub now understands directionality so we don't need to compute this here. If we find
            // an old hub, here we provide a work-around to maintain back ward compatibility. This is a
            // good way to do this because this is the only occurrence of Reverse mode being referenced
            // by this driver. Even the ASCOM drivers do not contain this "Reverse" feature originally. It
            // was added here to invert the coordinates to match the firmware functionality.
            if (this.myHub.HubController.Controller == Controllers.FocusLynx
                && this.myHub.LastHubInfo.HubFirmwareVersion < new Version(3, 0, 0))
            {
                if (this.Reverse)
                {
                    newPos = this.MaxPosition - newPos;
                }
            }

            // The range check runs after any mirroring, so it tests the value that is actually
            // sent against the cached MaxPosition.
            if ((newPos < 0) || (newPos > this.LastFocuserConfig.MaxPosition))
            {
                throw new ArgumentOutOfRangeException("The requested position (" + newPos + ") is outside of the acceptable range( 0 - " + this.LastFocuserConfig.MaxPosition + ")");
            }
            Logger.LogMessage("Syncing focuser position to " + newPos, LogEventLevel.Debug);
            
            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1SCCP";
            else command = "<F2SCCP";
            // This is always six digits, so 42 is sent as "<F1SCCP000042>".
            command += newPos.ToString("000000");
            command += ">";
            myHub.SendCommand(command, CmdResponseOptions.SET, "setting current position");
        }

        /// <summary>
        /// Sets the max step value in the firmware. This is the maximum position of the device.
        /// </summary>
        /// <param name="newMax">The integer position of the focuser.</param>
        public void SetMaxStep(int newMax)
        {
            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1SETMAX";
            else command = "<F2SETMAX";
            command += newMax.ToString().PadLeft(6, '0');
            command += ">";
            myHub.SendCommand(command, CmdResponseOptions.SET, "setting MaxStep");
        }

        /// <summary>
        /// Creates or replaces the text used to name a mode at a given mode index.
        /// This is only specific to the software running in the hub.
        /// The values are not meaningful for this driver.
        /// </summary>
        /// <param name="mode">'A','B','C','D',or 'E'</param>
        /// <param name="newName">A string name up to 10 characters.</param>
        public void SetTempCoeffName(char mode, string newName)
        {
            if (mode < 'A' || mode > 'E') throw new ArgumentOutOfRangeException("SetTempCoeffName requires a mode parameter between 'A' and 'E'. " + mode + " was received.");
            try
            {
                myHub.SettingsStorage.SetSetting("Focuser-" + focuserNumber.ToString() + " Temp Coefficient Name " + mode, newName);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(ex);
                // Unlike the offset setter, a storage failure is rethrown here after logging.
                // ResetDefaults therefore stops at the first name it cannot save.
                throw;  
            }
        }


        /// <summary>
        /// Sets a temperature coefficient value at a given mode index.
        /// This is only specific to the software running in the hub,
        /// <param name="mode">'A','B','C','D',or 'E'</param>
        /// <param name="value">an integer value between -9999 and +9999</param>
        /// </summary>
        public void SetTempCoeff(char mode, int value)
        {
            if (mode < 'A' || mode > 'E') throw new ArgumentOutOfRangeException("SetTempCoeffValue requires a mode parameter between 'A' and 'E'. " + mode + " was received.");
            // Four digits with a sign is the widest value the command carries, hence the range
            // -9999 to 9999.
            if (value < -9999 || value > 9999) throw new ArgumentOutOfRangeException("SetTempCoeffValue requires a new value between -9999 and 9999. " + value + " was received.");
            string command;
            if (this.focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1SCTC" + mode;
            else command = "<F2SCTC" + mode;
            // The sign is sent as its own character and the magnitude is padded to four digits.
            // For example, -86 on mode A becomes "<F1SCTCA-0086>".
            if (value < 0) command += '-'; else command += '+';
            if (value < 0) value *= -1;
            command += value.ToString().PadLeft(4, '0');
            command += ">";
            myHub.SendCommand(command, CmdResponseOptions.SET, "setting Temp Coefficient Value");
        }
        

        /// <summary>
        /// Sets the temperature compensation intercept (the focuser position at 0C) for a mode,
        /// as long as the value is in [-32766, 32766].
        /// 
        /// The purpose of the intercept setting here is to allow an offset from 0 to be applied to the temperature
        /// compensation equation. This is needed for the Temperature at Start autofocus process where a history of this 
        /// setting is used to adjust the focus automatically when the driver is started.
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="value"></param>
        public void SetTempCompIntercept(char mode, int value)
        {
            if (mode < 'A' || mode > 'E') throw new ArgumentOutOfRangeException("SetTempCoeffValue requires a mode parameter between 'A' and 'E'. " + mode + " was received.");

            // Values from -32766 to 32766 are accepted. Anything outside that range is rejected
            // before any command is sent.
            if(value < -32766 || value > 32766)
            {
                throw new ArgumentOutOfRangeException("In order for Temperature Compensation at Start auto focus feature to function the intercept (the focuser position at 0C) must fall between -32766 and 32766. Regular temperature compensation is unaffected. The intercept value of " + value + " was received.");
            }

            string command;
            if (this.focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1SETINT" + mode;
            else command = "<F2SETINT" + mode;
            // As in SetTempCoeff, but padded to six digits. For example, -1500 on mode B becomes
            // "<F1SETINTB-001500>".
            if (value < 0) command += '-'; else command += '+';
            if (value < 0) value *= -1;
            command += value.ToString().PadLeft(6, '0');
            command += ">";
            myHub.SendCommand(command, CmdResponseOptions.SET, "setting Temp Comp Intercept Value");
        }


        /// <summary>
        /// This method should be visible only in the ASCOM view. Use the TorriTor.exe to
        /// show the custom driver dialog for the FocusLynx hardware.
        /// </summary>
        public void SetupDialog()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region "Event Handlers"
        /// <summary>
        /// Deals with incoming config data. Be sure to handle exceptions in this method closely.
        /// </summary>
        internal void ParseConfigData(object sender, EventArgs e)
        {
            List<string> dataLines = ((FocuserDataReceivedEventArgs)e).ReceivedLines;
            try
            {
                FocuserConfig newConfig = new FocuserConfig(dataLines);
                try
                {
                    // This is compared before LastFocuserConfig is replaced, so the nickname
                    // reported by the hub is copied into local storage only when it changes. The
                    // constructor reads that stored copy back so a name shows before the first
                    // config arrives.
                    if (this.LastFocuserConfig.Nickname != newConfig.Nickname)
                    {
                        myHub.SettingsStorage.SetSetting(NicknameKey + this.FocuserNumber, newConfig.Nickname);
                    }
                }
                catch
                { }
                LastFocuserConfig = newConfig;
            }
            catch(Exception ex)
            {
                Logger.LogMessage(ex);
                if (ex.Message.Contains("Parsing error. Incorrect data format.")||
                    ex is FormatException||
                    ex is ArgumentNullException||
                    ex is NullReferenceException
                    )
                {
                    // FailCounter is shared by the config, status and temperature-compensation
                    // parsers. Any successful parse resets it. The first four failures in a row
                    // are logged and dropped, and the fifth is rethrown to the caller that raised
                    // the event.
                    if (++FailCounter > 4) throw;
                    return;
                }
                else throw;
            }
            // This is reached only after a good parse. Waiters on ConfigReceivedEvent are released
            // only when LastFocuserConfig really holds fresh data.
            FailCounter = 0;
            ConfigReceivedEvent.Set();
        }

        /// <summary>
        /// Deals with incoming status data. Be sure to handle exceptions in this method closely.
        /// </summary>
        internal void ParseStatusData(object sender, EventArgs e)
        {
            List<string> dataLines = ((FocuserDataReceivedEventArgs)e).ReceivedLines;

            try
            {
                LastFocuserStatus = new FocuserStatus(dataLines);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(ex);
                if (ex.Message.Contains("Parsing error. Incorrect data format.")||
                    ex is FormatException || 
                    ex is ArgumentNullException||
                    ex is NullReferenceException
                    )
                {
                    if (++FailCounter > 4) throw;
                    return;
                }
                else throw;
            }
            FailCounter = 0;
            StatusReceivedEvent.Set();
        }

        /// <summary>
        /// Handles incoming temperature compensation data. Be sure to handle exceptions in this method closely.
        /// </summary>
        internal void ParseTempCompData(object sender, EventArgs e)
        {
            List<string> dataLines = ((FocuserDataReceivedEventArgs)e).ReceivedLines;

            try
            {
                LastFocuserTempComp = new FocuserTempComp(dataLines);
            }
            catch(Exception ex)
            {
                Logger.LogMessage(ex);
                // Unlike the config and status parsers, a FormatException is not in this list, so
                // it is rethrown at once without counting toward the five-failure limit.
                if (ex.Message.Contains("Parsing error. Incorrect data format.")||
                    ex is ArgumentNullException||    
                    ex is NullReferenceException
                    
                    )
                {
                    if (++FailCounter > 4) throw;
                    return;
                }
                else throw;

            }
            FailCounter = 0;
            this.TempCompReceivedEvent.Set();
        }
        #endregion

        #region "Private"

        private void SetBacklashCompEnabled(bool enable)
        {
            // If the cached value already matches, nothing is sent, so repeated writes cost no hub
            // traffic. This relies on LastFocuserConfig being current.
            if(enable==LastFocuserConfig.BacklashCompEnabled) return;

            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1SCBE";
            else command = "<F2SCBE";

            if (enable) command += "1>"; else command += "0>";
            myHub.SendCommand(command, CmdResponseOptions.SET, "setting backlash compensation enabled flag");
        }

        private void SetBacklashCompSteps(uint newValue)
        {
            if (newValue == LastFocuserConfig.BacklashCompSteps) return;
            // Backlash steps must be from 0 to 255. The "00" format gives at least two digits, so
            // 5 becomes "05" and 120 stays "120".
            if (newValue > 255) throw new ArgumentOutOfRangeException(newValue + " is out of range. Backlash comp steps must be between 0 and 255");

            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1SCBS";
            else command = "<F2SCBS";

            command += newValue.ToString("00");
            command += ">";
            myHub.SendCommand(command, CmdResponseOptions.SET, "setting backlash compensation steps");
        }

        private void SetDeviceNickname(string newName)
        {
            // The nickname must be 1 to 16 characters. '<' and '>' are refused because they start
            // and end every command frame.
            if (newName.Length > 16) throw new ArgumentException("The device nickname must be less than or equal to 16 characters in length.");
            if (newName.Length < 1) throw new ArgumentException("The device nickname must be at least one character in length.");
            if (newName.Contains("<") || newName.Contains(">")) throw new ArgumentException("The device nickname cannot contain the characters '<' or '>'.");
            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1SCNN";
            else command = "<F2SCNN";
            command += newName;
            command += ">";
            myHub.SendCommand(command, CmdResponseOptions.SET, "setting device nickname");
        }

        
        private void SetDeviceType(string newType)
        {
            // Only the first character is checked against the known family letters. The string is
            // sent as given, and 'Z' gives the unknown "ZZ" type that blocks moves.
            if (newType[0] != 'O' && newType[0] != 'F' && newType[0] != 'R' && newType[0] != 'S' && newType[0] != 'T' && newType[0] != 'Z') throw new ArgumentException("Invalid Device Type");
            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1SCDT";
            else command = "<F2SCDT";
            command += newType;
            command += ">";
            myHub.SendCommand(command, CmdResponseOptions.SET, "setting device type");
        }


        /// <summary>
        /// Sets the current stepsize value in firmware.
        /// This allows you to have a "calibrated" step size
        /// and it will be know to the hardware and correctly report its position in microns whenever it needs to be.
        /// 
        /// The maximum step size allowed is 65.535, and it will be rounded to 3 decimal places of precision.
        /// </summary>
        /// <param name="newStepSize">The value of the step size in microns.</param>
        private void SetStepSize(double newStepSize)
        {
            // The firmware takes the step size as an unsigned 16-bit count of thousandths of a
            // micron, so 65.535 microns (65535) is the largest value that fits.
            if ((newStepSize * 1000) > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException("The maximum allowed step size is 65.535 microns. Received value of " + newStepSize);
            }

            // round to the nearest step, ie multiply out to get an int.
            ushort stepSize = Convert.ToUInt16(newStepSize * 1000);
            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1SETFSS";
            else command = "<F2SETFSS";
            // This pads to five digits, so 500 (0.5 microns) is sent as "<F1SETFSS00500>".
            command += stepSize.ToString().PadLeft(5, '0');
            command += ">";
            myHub.SendCommand(command, CmdResponseOptions.SET, "setting StepSize Value");
            RefreshTCINow();
        }


        /// <summary>
        /// Configures the device to automatically compensate for temperature at power on.
        /// </summary>
        /// <param name="enabled"></param>
        private void SetTempCompAtStart(bool enabled)
        {
            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1SCTS";
            else command = "<F2SCTS";
            if (enabled) command += "1>"; else command += "0>";
            myHub.SendCommand(command, CmdResponseOptions.SET, "settings temp comp at start flag");
        }

        /// <summary>
        /// This actually turns on the temperature compensation feature at the
        /// hardware level.
        /// </summary>
        /// <param name="enabled"></param>
        private void SetTempCompEnabled(bool enabled)
        {
            // Turning compensation off is always allowed. Turning it on needs a known device type.
            if ((DeviceType == FocuserProfiles.NoDeviceType) & enabled) throw new InvalidOperationException("Cannot turn temperature compensation on with an unknown device type. Set your device type in the Setup Dialog");
            string command;
            if (focuserNumber == TorriTor.FocuserNumber.ONE) command = "<F1SCTE";
            else command = "<F2SCTE";
            if (enabled) command += "1>"; else command += "0>";
            myHub.SendCommand(command, CmdResponseOptions.SET, "setting temp comp enabled flag");
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Dispose holds no resources of its own. The flag only makes repeated calls harmless.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls
    

        /// <summary>
        /// The finalizer calls Dispose(false), which only sets the flag.
        /// </summary>
        ~Focuser()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
         }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                
                }
                disposedValue = true;
            }
        }


        #endregion


       
    }

}
