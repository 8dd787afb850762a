/*
 * Feeds reply lines straight to the library's parser types and checks the properties each one
 * fills. ConfigReply, StatusReply and HubInfoReply are internal and take parameters for the fields
 * a test varies. The cases cover signed and padded numbers, fallbacks for empty or non-numeric
 * values, replies that stop early, and how DataParser handles lines with no separator or a
 * repeated key.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Jalrobex.FocusLynx.Hub.HubDataTypes;
using TorriTor;
using Xunit;

namespace FocusLynx.Tests
{
    /// <summary>
    /// The hub's replies, written as the hub sends them (the lines between the header and END),
    /// read by the library's parsers.
    /// </summary>
    public class ReplyParserTests
    {
        /// <summary>
        /// Builds a mutable list so tests can edit or remove lines.
        /// </summary>
        private static List<string> Lines(params string[] lines) => new List<string>(lines);

        /// <summary>
        /// Index 9, counting from 0, is the TC Mode line, which the fallback test replaces; the
        /// coefficients are signed and zero-padded to test sign handling.
        /// </summary>
        internal static List<string> ConfigReply(string nickname = "Main Scope", string deviceType = "OA") => Lines(
            "Nickname = " + nickname, "Max Pos  = 125000", "Dev Typ  = " + deviceType, "TComp ON = 1",
            "TempCo A = +0086", "TempCo B = -0012", "TempCo C = +0000", "TempCo D = +0003", "TempCo E = -9999",
            "TC Mode  = C", "BLC En   = 1", "BLC Stps = 40", "LED Brt  = 75", "TC@Start = 0");

        [Fact]
        public void ConfigReplyFillsEveryField()
        {
            var config = new FocuserConfig(ConfigReply());

            Assert.Equal("Main Scope", config.Nickname);
            Assert.Equal(125000, config.MaxPosition);
            Assert.Equal("OA", config.DeviceType);
            Assert.True(config.TempCompEnabled);
            // Sign and zero padding are read as a number: +0086 gives 86 and -0012 gives -12.
            Assert.Equal(new[] { 86, -12, 0, 3, -9999 },
                new[] { config.TempCompA, config.TempCompB, config.TempCompC, config.TempCompD, config.TempCompE });
            Assert.Equal('C', config.TempCompMode);
            Assert.True(config.BacklashCompEnabled);
            Assert.Equal(40u, config.BacklashCompSteps);
            Assert.Equal(75, config.LedBrightness);
            // TC@Start = 0 reads as false, while the 1 flags above read as true.
            Assert.False(config.TempCompAtStart);
        }

        [Fact]
        public void ConfigReplyWithEmptyTypeAndModeFallsBack()
        {
            // Index 9 is the TC Mode line; its value is left empty.
            var lines = ConfigReply(deviceType: "");
            lines[9] = "TC Mode  = ";
            var config = new FocuserConfig(lines);

            Assert.Equal("ZZ", config.DeviceType);
            Assert.Equal('A', config.TempCompMode);
        }

        [Fact]
        public void ConfigReplyWithoutAKeyIsRefused()
        {
            var lines = ConfigReply();
            // Index 1 is Max Pos; with it gone the lookup yields null, as the DataParser test
            // shows for a missing key, and reading the number throws.
            lines.RemoveAt(1);
            Assert.ThrowsAny<ArgumentNullException>(() => new FocuserConfig(lines));
        }

        /// <summary>
        /// Temperature is passed as text so values that are not numbers can be tried.
        /// </summary>
        internal static List<string> StatusReply(string temperature = "21.5", int position = 1200, bool moving = false) => Lines(
            "Temp(C)  = " + temperature, "TmpProbe = 1", "Curr Pos = " + position, "Targ Pos = 5000",
            "IsMoving = " + (moving ? "1" : "0"), "IsHoming = 0", "IsHomed  = 1", "FFDetect = 0", "RemoteIO = 0",
            "Hnd Ctlr = 1", "Reverse  = 1");

        [Fact]
        public void StatusReplyFillsEveryField()
        {
            var status = new FocuserStatus(StatusReply(moving: true));

            Assert.Equal(21.5, status.CurrentTempC);
            Assert.True(status.TempProbeAttached);
            Assert.Equal(1200, status.CurrentPosSteps);
            Assert.Equal(5000, status.TargetPosSteps);
            Assert.True(status.IsMoving);
            Assert.False(status.IsHoming);
            Assert.True(status.IsHomed);
            Assert.False(status.FfDetected);
            Assert.False(status.RemoteInOutAttached);
            Assert.True(status.HandControlAttached);
            Assert.True(status.ReverseOn);
        }

        [Theory]
        [InlineData("NP", true)]
        [InlineData("junk", false)]
        public void StatusReplyWithoutATemperatureReadsBelowAbsoluteZero(string temperature, bool probeFlagKept)
        {
            // Both cases read -274; NP keeps the probe flag from TmpProbe = 1, while other text
            // clears it despite that line.
            var status = new FocuserStatus(StatusReply(temperature));

            Assert.Equal(-274.0, status.CurrentTempC);
            Assert.Equal(probeFlagKept, status.TempProbeAttached);
        }

        [Fact]
        public void TempCompReplyGivesInterceptsAndStepSizeInMicrons()
        {
            // Intercepts are signed six-digit values; StepSize 2159 reads as 2.159, so the raw
            // figure is divided by 1000, compared to six decimal places.
            var tempComp = new FocuserTempComp(Lines("TempIn A = +001500", "TempIn B = -001500", "TempIn C = +000000",
                "TempIn D = +032766", "TempIn E = -032766", "StepSize = 2159"));

            Assert.Equal(new[] { 1500, -1500, 0, 32766, -32766 },
                new[] { tempComp.TempIntA, tempComp.TempIntB, tempComp.TempIntC, tempComp.TempIntD, tempComp.TempIntE });
            Assert.Equal(2.159, tempComp.Stepsize, 6);
        }

        /// <summary>
        /// The connected form carries the Wi-Fi lines after WF Conn; the other ends there and also
        /// flips Sleeping and DHCPisOn.
        /// </summary>
        internal static List<string> HubInfoReply(bool wifiConnected = true) => wifiConnected
            ? Lines("Hub FVer = 2.7.0", "Sleeping = 0", "Wired IP = 192.168.0.50", "DHCPisOn = 0", "WF Atchd = 1",
                "WF Conn  = 1", "WF FVer  = 2.2.0", "WF FV OK = 1", "WF SSID  = Observatory Net", "WF IP    = 192.168.0.51",
                "WF SecMd = B", "WF SecKy = secretkey", "WF WepKI = 2")
            : Lines("Hub FVer = 2.7.0", "Sleeping = 1", "Wired IP = 192.168.0.50", "DHCPisOn = 1", "WF Atchd = 1",
                "WF Conn  = 0");

        [Fact]
        public void HubInfoWithWiFiConnectedReadsTheWiFiLines()
        {
            var info = new HubInfo(HubInfoReply());

            Assert.Equal(new Version(2, 7, 0), info.HubFirmwareVersion);
            Assert.False(info.IsInSleepMode);
            Assert.Equal(IPAddress.Parse("192.168.0.50"), info.WiredIPAddress);
            // IsDHCPOn is the opposite of the DHCPisOn digit: 0 here gives true, and 1 in the
            // other form gives false.
            Assert.True(info.IsDHCPOn);
            Assert.True(info.WiFiModuleAttached);
            Assert.True(info.WiFiModuleConnected);
            Assert.Equal(new Version(2, 2, 0), info.WiFiFirmwareVersion);
            Assert.True(info.WifiModFirmwareVersionOk);
            Assert.Equal("Observatory Net", info.WiFiNetworkSSID);
            Assert.Equal(IPAddress.Parse("192.168.0.51"), info.WiFiIPAddress);
            Assert.Equal("B", info.WiFiNetworkSecurityMode);
            Assert.Equal("secretkey", info.WiFiNetworkSecurityKey);
            Assert.Equal(2, info.WiFiNetworkWepKeyIndex);
        }

        [Fact]
        public void HubInfoWithoutWiFiConnectedStopsAfterTheConnectedLine()
        {
            var info = new HubInfo(HubInfoReply(wifiConnected: false));

            Assert.True(info.IsInSleepMode);
            Assert.False(info.IsDHCPOn);
            Assert.True(info.WiFiModuleAttached);
            Assert.False(info.WiFiModuleConnected);
            // With Wi-Fi not connected, later fields keep their defaults: the firmware check false
            // and the SSID empty.
            Assert.False(info.WifiModFirmwareVersionOk);
            Assert.Equal(string.Empty, info.WiFiNetworkSSID);
        }

        [Fact]
        public void HubInfoFromFirmwareBefore108HasNoDHCPLine()
        {
            // Firmware 1.0.7 sends no DHCPisOn line; IsDHCPOn is then true and the lines after it
            // are still read.
            var info = new HubInfo(Lines("Hub FVer = 1.0.7", "Sleeping = 0", "Wired IP = 10.0.0.2", "WF Atchd = 1", "WF Conn  = 0"));

            Assert.True(info.IsDHCPOn);
            Assert.True(info.WiFiModuleAttached);
        }

        /// <summary>
        /// Ten lines shared by both IP forms; any extra lines are appended after them.
        /// </summary>
        private static List<string> IPReply(params string[] extra)
        {
            var lines = Lines("Curr. IP = 192.168.0.50", "Cur Mask = 255.255.255.0", "Gateway  = 192.168.0.1",
                "Pri. DNS = 8.8.8.8", "Sec. DNS = 8.8.4.4", "Def. IP  = 169.254.1.1", "Def.Mask = 255.255.0.0",
                "DHCP  On = 1", "NetBIOS  = FOCUSHUB", "MAC Addr = 00:04:A3:11:22:33");
            lines.AddRange(extra);
            return lines;
        }

        [Fact]
        public void WiredAndWiFiIPRepliesFillTheSettings()
        {
            var wired = new HubIPSettings(IPReply());
            // The Wi-Fi form adds Config M; without that line the wired settings' Config stays
            // false.
            var wifi = new WiFiIPSettings(IPReply("Config M = 1"));

            // Both are read through the shared IPSettings type, so the common fields are checked
            // once for each.
            foreach (IPSettings settings in new IPSettings[] { wired, wifi })
            {
                Assert.Equal(IPAddress.Parse("192.168.0.50"), settings.IP);
                Assert.Equal(IPAddress.Parse("255.255.255.0"), settings.Mask);
                Assert.Equal(IPAddress.Parse("192.168.0.1"), settings.Gateway);
                Assert.Equal(IPAddress.Parse("8.8.8.8"), settings.DNS1);
                Assert.Equal(IPAddress.Parse("8.8.4.4"), settings.DNS2);
                Assert.Equal(IPAddress.Parse("169.254.1.1"), settings.StaticIP);
                Assert.Equal(IPAddress.Parse("255.255.0.0"), settings.StaticMask);
                Assert.True(settings.DHCP);
                Assert.Equal("FOCUSHUB", settings.NetBIOS);
                Assert.Equal("00:04:A3:11:22:33", settings.MAC);
            }
            Assert.False(wired.Config);
            Assert.True(wifi.Config);
        }

        [Fact]
        public void ScanReplyGivesOneNetworkWithoutCharactersXmlCannotHold()
        {
            var scan = new WiFiScan(Lines("SC Index = 1", "Scan  ID = 7", "NetCount = 3", "ScanSSID = Dome\u0001 Net",
                "Sec Mode = 5", "Net Type = 1", "Sig  Str = 42"));

            // SC Index, Scan ID and NetCount describe the scan; the other lines describe the one
            // network at that index.
            Assert.Equal(1, scan.CurrentNetworkIndex);
            Assert.Equal(7, scan.ScanID);
            Assert.Equal(3, scan.FoundNetworkCount);
            Assert.Equal("Dome Net", scan.IndexedNetworkSSID);
            Assert.Equal(5, scan.IndexedNetworkSecurityMode);
            Assert.Equal(1, scan.IndexedNetworkType);
            Assert.Equal(42, scan.IndexedNetworkSignalStrengh);
        }

        [Fact]
        public void VersionsReplyGivesBoardAndVersions()
        {
            // Each version line is read as a Version; Board ID stays text.
            var versions = new HubVersions(Lines("Board ID = ThirdLynx", "Main FWV = 2.7.1", "OneLynx  = 1.0.0",
                "WiFi FWV = 2.2.0", "Hand FWV = 1.1.0", "Web FWV  = 1.0.3", "Alpaca V = 1.0.0"));

            Assert.Equal("ThirdLynx", versions.BoardID);
            Assert.Equal(new Version(2, 7, 1), versions.HubFirmwareVersion);
            Assert.Equal(new Version(1, 0, 0), versions.OneLynxVersion);
            Assert.Equal(new Version(2, 2, 0), versions.WiFiVersion);
            Assert.Equal(new Version(1, 1, 0), versions.HandVersion);
            Assert.Equal(new Version(1, 0, 3), versions.WebVersion);
            Assert.Equal(new Version(1, 0, 0), versions.AlpacaVersion);
        }

        [Fact]
        public void DataParserRefusesARepeatedKeyAndSkipsLinesWithoutSeparator()
        {
            // A line without = is skipped, so CONFIG1 has no value, and in Nickname = A = B only
            // the part between the first and second = is kept, trimmed.
            var parser = new DataParser(Lines("CONFIG1", "Nickname = A = B"));
            Assert.Equal("A", parser.GetDataFromKey("Nickname"));
            Assert.Null(parser.GetDataFromKey("CONFIG1"));

            // A second Curr Pos throws KeyNotFoundException whose message holds the repeated line.
            var error = Assert.Throws<KeyNotFoundException>(() => new DataParser(Lines("Curr Pos = 1", "Curr Pos = 2")));
            Assert.Contains("Curr Pos = 2", error.Message);
        }
    }
}
