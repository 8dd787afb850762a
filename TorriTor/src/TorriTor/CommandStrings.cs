/*
 * Gathers the fixed command words for the hub in one static class as string constants, grouped
 * into queries, settings and actions, so callers share one spelling of each. System is imported
 * for the Obsolete attribute, which keeps retired commands compiling while warning any code that
 * still uses them and naming the replacement.
 */
using System;

namespace TorriTor
{
    /// <summary>
    /// Each member is const, so its text is embedded wherever it is used, and a change to a value
    /// reaches callers only when they are rebuilt.
    /// </summary>
    internal static class CommandStrings
    {
        #region Gets

        internal const string GetHello = "HELLO";
        internal const string GetConfiguration = "GETCONFIG";
        internal const string GetStatus = "GETSTATUS";
        internal const string GetHubInfo = "GETHUBINFO";
        internal const string GetDiagnostic = "DIAG";

        /// <summary>
        /// These three queries still compile because Obsolete without the error flag only warns;
        /// the attribute message points new code to GetHubIPReport.
        /// </summary>
        [Obsolete("This has been replaced by the GetHubIPReport command")]
        internal const string GetIPBlock = "GIPH";

        [Obsolete("This has been replaced by the GetHubIPReport command")]
        internal const string GetMaskBlock = "GMVH";

        [Obsolete("This has been replaced by the GetHubIPReport command")]
        internal const string GetDHCPState = "GAIP";

        /// <summary>
        /// These queries use a GET prefix plus a three-letter code, unlike the obsolete four-letter
        /// queries above.
        /// </summary>
        internal const string GetTemperatureCompensationReport = "GETTCI";
        internal const string GetFoundWiFiNetwork = "GETNET";
        internal const string GetHubIPReport = "GETHIP";
        internal const string GetWiFiIPReport = "GETWIP";
        internal const string GetPendingIPReport = "GETPIP";
        internal const string GetHandControlSettings = "GETHCS";
        #endregion

        #region Sets

        /// <summary>
        /// The setters from SetDeviceType to SetCurrentPosition share the SC prefix, and the four
        /// Wi-Fi credential setters below share SW.
        /// </summary>
        internal const string SetDeviceType = "SCDT";
        internal const string SetTemperatureCoefficient = "SCTC";
        internal const string SetTemperatureCompensationMode = "SCTM";
        internal const string SetTemperatureCompensationEnabled = "SCTE";
        internal const string SetTemperatureCompensationAtStart = "SCTS";
        internal const string SetDeviceNickname = "SCNN";
        internal const string SetBacklashCompensationSteps = "SCBS";
        internal const string SetBacklashCompensationEnabled = "SCBE";
        internal const string SetLEDBrightness = "SCLB";
        internal const string SetCurrentPosition = "SCCP";

        internal const string SetWiFiSSID = "SWSS";
        internal const string SetWiFiSecurityMode = "SWSM";
        internal const string SetWiFiSecurityKey = "SWSK";
        internal const string SetWiFiSecurityKeyIndex = "SWWI";

        /// <summary>
        /// The obsolete hub address setters correspond to SetHubIPAddress, SetHubDHCP and
        /// SetHubMask further down, where one DHCP constant replaces the separate on and off
        /// strings.
        /// </summary>
        [Obsolete("This has been replaced by the Set Hub IP command")]
        internal const string SetHubIPBlock = "SIPH";

        [Obsolete("This has been replaced by the Set Hub DHCP command")]
        internal const string SetHubDHCPOff = "SAIPSOFF";

        [Obsolete("This has been replaced by the Set Hub DHCP command")]
        internal const string SetHubDHCPOn = "SAIPSON";

        [Obsolete("This has been replaced by the Set Hub Mask command")]
        internal const string SetHubMaskBlock = "SMVH";
        /// <summary>
        /// From here the setters use a SET prefix with a three-letter code; SETWIP to SETWSD cover
        /// Wi-Fi addressing and SETSIP to SETHSD hub addressing, matching the GETWIP and GETHIP
        /// reports.
        /// </summary>
        internal const string SetReverse = "REVERSE";
        internal const string SetMaximumPosition = "SETMAX";
        internal const string SetTempCompIntercept = "SETINT";
        internal const string SetFocuserStepSize = "SETFSS";
        internal const string SetWiFiIPAddress = "SETWIP";
        internal const string SetWiFiMask = "SETWSM";
        internal const string SetWiFiGateway = "SETWSG";
        internal const string SetWiFiDHCP = "SETWSD";
        internal const string SetHubIPAddress = "SETSIP";
        internal const string SetHubMask = "SETHSM";
        internal const string SetHubGateway = "SETHSG";
        internal const string SetHubDHCP = "SETHSD";
        internal const string SetHandControlScreen = "SETHSS";
        #endregion

        #region Commands

        internal const string Halt = "HALT";
        internal const string Home = "HOME";
        internal const string Center = "CENTER";
        internal const string MoveIn1 = "M1I";
        internal const string MoveOut1 = "M1O";
        internal const string MoveOut = "MOR";
        internal const string MoveIn = "MIR";
        internal const string MoveAbsolute = "MA";
        internal const string EndRelativeMove = "ERM";
        /// <summary>
        /// Sleep and Wake stay defined even though their Obsolete message says they currently do
        /// nothing, so code using them compiles with a warning.
        /// </summary>
        [Obsolete("This currently does nothing")]
        internal const string Sleep = "SLEEP";
        [Obsolete("This currently does nothing")]
        internal const string Wake = "WAKE";
        internal const string ResetSettings = "RESET";

        internal const string PushPendingWiFiSettings = "SWPS";
        internal const string RebootWiFiBoard = "WIFIRESET";
        internal const string ResetWiFiBoardSettings = "WIFIDEFAULTS";
        /// <summary>
        /// SavePendingHubIPSettingsOld is superseded by SaveHubIPSettings below.
        /// </summary>
        [Obsolete("This has been replaced by the Save Hub IP command")]
        internal const string SavePendingHubIPSettingsOld = "SIPS";

        internal const string PerformWiFiScan = "WIFISCAN";
        internal const string LoadTheNextNetworkIntoBuffer = "LOADNET";
        internal const string RebootHub = "REBOOT";
        internal const string SaveWiFiIPSettings = "SAVEWF";
        internal const string SaveHubIPSettings = "SAVEIP";
        internal const string ResetHubIPSettings = "SIPRST";
        #endregion

    }
}
